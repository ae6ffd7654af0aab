/*
 * Static SMTP settings for the failure alert email: sender account and password as credentials,
 * server host from the Server_Name app setting, port, and comma-separated CC list.
 */
namespace WhatsAppSchedular
{
    public class EmailConstants
    {
        public static string Email_Id = "support@mailer.example";
        public static string Subject = "Test Subject";
        public static string Server_Name = System.Configuration.ConfigurationManager.AppSettings["Server_Name"];
        public static int Server_Port = 25;
        public static string Password = "<SMTP_PASSWORD>";
        public static string Email_To = "alerts1@realty.example,alerts2@realty.example";
      
    }
}
