/*
 * Starts a Quartz scheduler that runs WhatsAppPushJob at once and then every 10 seconds. It also
 * holds Logger, the shared file logger used by the entry point and the job. Logger is a lazily
 * created singleton guarded by a lock. Each Log call opens the day's file, writes one line and
 * closes it.
 */
using System;
using Quartz;
using Quartz.Impl;
using System.IO;

using System.Net.Mail;
using DataAccessLayer;


namespace WhatsAppPushSchedular
{
    public class JobScheduler
    {
        public static void Start()
        {
            // Result blocks until the default scheduler has been built.
            IScheduler scheduler = StdSchedulerFactory.GetDefaultScheduler().Result;
            scheduler.Start();

            // define the job and tie it to our WhatsAppPushJob class
            IJobDetail job = JobBuilder.Create<WhatsAppPushJob>()
                .Build();

            // Trigger the job to run now, and then every 10 seconds
            ITrigger trigger = TriggerBuilder.Create()
              .WithIdentity("trigger1", "group1")
              .StartNow()
              .WithSimpleSchedule(x => x
                  .WithIntervalInSeconds(10)
                  .RepeatForever())
              .Build();

            // The trigger has the fixed identity trigger1/group1, so calling Start twice in one
            // scheduler would try to register that same key again.
            scheduler.ScheduleJob(job, trigger);


        }

       
    }

    public sealed class Logger
    {
        private static Logger logInstance = null;
        private static readonly object padlock = new object();

        public bool IsTrackActive = false;
        
        Logger()
        {

        }

        public static Logger GetInstance
        {
            get
            {
                // The lock makes the null check and the creation one step, so concurrent first
                // callers all receive the same instance.
                lock (padlock)
                {
                    if (logInstance == null)
                    {
                        logInstance = new Logger();
                    }
                    return logInstance;
                }
            }
        }



        /// <summary>
        /// method to log data in a file in a date wise manner.
        /// </summary>
        /// <param name="logType">type of the log.</param>
        /// <param name="strContent">content data.</param>
        public void Log(LogType logType, string strContent)
        {
            // The file name is the current date as yyyy-MM-dd followed by
            // WhatsAppLogSchedular.log, so each day gets a new file; the WhatsAppLog folder is not
            // created here and must already exist.
            String mPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WhatsAppLog",
            string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "WhatsAppLogSchedular.log");
            // hh is the 12-hour clock, so morning and evening entries show the same hour.
            String strLog = string.Format("{0:yyyy-MM-dd hh:mm:ss} __ {1}", DateTime.Now, logType.ToString() + " : " + strContent);

            // Both branches write the same single line; the first call of the day creates the
            // file.
            if (!System.IO.File.Exists(mPath))
            {
                using (StreamWriter stw = System.IO.File.CreateText(mPath))
                {
                    stw.WriteLine(strLog);
                }
            }
            else
            {
                using (StreamWriter stw = System.IO.File.AppendText(mPath))
                {
                    stw.WriteLine(strLog);
                }
            }
        }
    }
}
