/*
 * Windows service entry point: logs a start message through the shared Logger, then runs
 * WhatsAppPushSched as the only hosted service.
 */
using System;
using System.ServiceProcess;

namespace WhatsAppPushSchedular
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            Logger log = Logger.GetInstance;
            log.Log(LogType.Message, "Service Start method called" + DateTime.Now.ToString());

            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new WhatsAppPushSched() 
			};
            // Run blocks until the service control manager stops the service.
            ServiceBase.Run(ServicesToRun);
        }
    }


}
