/*
 * Integration tests that drive the WhatsApp push job against a live database, an HTTP gateway and
 * a mail server's Maildir. Before each test, the queue and log tables and the delivered mail are
 * emptied. Each test queues enquiries under approach 7, runs the job directly or through
 * mono-service, and then checks which enquiries reached the sent log and which produced a failure
 * mail.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MySqlConnector;
using Xunit;

// The tests share one database, gateway stand-in and mail server: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WhatsAppPushSchedular.Tests
{
    // Needs what .ci/run starts: MariaDB with the schema, stubs/whatsapp_gateway.py 8090, aiosmtpd with Maildir /tmp/whatsapp-mail.
    public class WhatsAppPushJobTests
    {
        const string Gateway = "http://127.0.0.1:8090/send?";
        const string MailDir = "/tmp/whatsapp-mail/new";
        /// <summary>
        /// Today's job log under the test base directory; RunJob reads only the text appended after
        /// its start.
        /// </summary>
        static readonly string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WhatsAppLog",
            string.Format("{0:yyyy-MM-dd}", DateTime.Now) + "WhatsAppLogSchedular.log");

        /// <summary>
        /// xUnit builds a fresh instance for every test, so this cleanup runs before each one.
        /// </summary>
        public WhatsAppPushJobTests()
        {
            Sql("DELETE FROM Enquiry_WhatsAppQueue; DELETE FROM Enquiry_WhatsAppLog");
            foreach (string mail in Directory.GetFiles(MailDir)) File.Delete(mail);
        }

        /// <summary>
        /// Returns the first column of the first row; for DELETE or INSERT, ExecuteScalar gives
        /// null, which Convert.ToInt64 turns into 0.
        /// </summary>
        static long Sql(string command)
        {
            using (var connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["WhatsAppPush"].ConnectionString))
            using (var sql = new MySqlCommand(command, connection))
            {
                connection.Open();
                return Convert.ToInt64(sql.ExecuteScalar());
            }
        }

        static void Queue(int enquiryId, string url, string parameters)
        {
            // The insert is positional, so it relies on the table's columns being ordered as
            // enquiry, approach, URL, parameters.
            Sql($"INSERT INTO Enquiry_WhatsAppQueue VALUES ({enquiryId}, 7, '{url}', '{parameters}')");
        }

        // runs the job once, as the scheduler does, and returns what it logged
        static async Task<string> RunJob()
        {
            // Offset into an existing log: if today's file already holds 500 characters, only text
            // from index 500 on is returned.
            int start = File.Exists(LogFile) ? File.ReadAllText(LogFile).Length : 0;
            // Runs the job with a null context.
            await new WhatsAppPushJob().Execute(null);
            return File.ReadAllText(LogFile).Substring(start);
        }

        [Fact]
        public async Task PushesGoodEnquiriesOnceAndMailsSupportForTheBadOne()
        {
            Queue(101, Gateway, "apikey=k&name=Asha&mobile=9876543210&email=asha@x.example");
            Queue(102, Gateway, "apikey=k&name=Ravi&mobile=9123456780");
            // The empty mobile value is the case expected to fail and be mailed to support.
            Queue(103, Gateway, "apikey=k&name=Nobody&mobile=");

            await RunJob();

            Assert.Equal(2, Sql("SELECT COUNT(*) FROM Enquiry_WhatsAppLog WHERE Enquiry_id IN (101, 102) AND Approach_Id = 7"));
            Assert.Equal(0, Sql("SELECT COUNT(*) FROM Enquiry_WhatsAppLog WHERE Enquiry_id = 103"));
            // Single requires exactly one mail, so the two good enquiries must produce none.
            string mail = File.ReadAllText(Directory.GetFiles(MailDir).Single());
            Assert.Contains("Subject: WhatsApp Integrtion Failure For Enquiry Id 103", mail);
            Assert.Contains("Cc: alerts1@realty.example, alerts2@realty.example", mail);
            // Takes the body after the first blank line and decodes it from base64.
            string body = Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(mail.IndexOf("\n\n") + 2)));
            Assert.Contains("FAILED: no mobile number given for Nobody", body);

            // the next run finds only the bad enquiry left
            Assert.Contains("Data:-1", await RunJob());
            // The count stays at two, so 101 and 102 are not sent twice.
            Assert.Equal(2, Sql("SELECT COUNT(*) FROM Enquiry_WhatsAppLog"));
        }

        [Fact]
        public async Task GatewayOutOfReachForOneEnquiryMailsSupportAndGoesOnToTheNext()
        {
            // Port 1 gives an unreachable gateway for 201, while 202 still must be pushed.
            Queue(201, "http://127.0.0.1:1/send?", "apikey=k&name=Asha&mobile=9876543210");
            Queue(202, Gateway, "apikey=k&name=Ravi&mobile=9123456780");

            await RunJob();

            Assert.Equal(0, Sql("SELECT COUNT(*) FROM Enquiry_WhatsAppLog WHERE Enquiry_id = 201"));
            Assert.Equal(1, Sql("SELECT COUNT(*) FROM Enquiry_WhatsAppLog WHERE Enquiry_id = 202"));
            Assert.Contains("Subject: WhatsApp Integrtion Failure For Enquiry Id 201", File.ReadAllText(Directory.GetFiles(MailDir).Single()));
        }

        [Fact]
        public void ServiceUnderMonoServicePushesTheQueuedEnquiry()
        {
            Queue(301, Gateway, "apikey=k&name=Asha&mobile=9876543210");
            // --no-daemon keeps the service in the foreground, so this process can be killed
            // afterwards.
            Process service = Process.Start(new ProcessStartInfo("mono-service", "--no-daemon WhatsAppPushSchedular.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false
            });
            try
            {
                // Polls up to 60 times at 500 ms, which is about 30 seconds, until the enquiry is
                // logged.
                for (int i = 0; i < 60 && Sql("SELECT COUNT(*) FROM Enquiry_WhatsAppLog WHERE Enquiry_id = 301") == 0; i++)
                    Thread.Sleep(500);
                Assert.Equal(1, Sql("SELECT COUNT(*) FROM Enquiry_WhatsAppLog WHERE Enquiry_id = 301"));
            }
            finally
            {
                // SIGTERM stops the service; the service must then exit within 10 seconds.
                Process.Start("kill", "-TERM " + service.Id).WaitForExit();
                Assert.True(service.WaitForExit(10000));
            }
        }
    }
}
