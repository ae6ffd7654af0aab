/*
 * Hosts the push job as a service whose start hook starts the job scheduler.
 */
using System.ServiceProcess;

namespace WhatsAppPushSchedular
{
    public class WhatsAppPushSched : ServiceBase
    {
        public WhatsAppPushSched()
        {
            ServiceName = "WhatsAppPushSched";
        }

        protected override void OnStart(string[] args)
        {
            JobScheduler.Start();
        }
    }
}
