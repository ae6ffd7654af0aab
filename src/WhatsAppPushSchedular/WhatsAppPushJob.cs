/*
 * Each Quartz run loads pending enquiries from the data layer and POSTs each row's URL plus
 * Parameters. A send is recorded in the WhatsApp log table only when the reply's first line reads
 * SUCCESS, ignoring case and surrounding spaces. Any other reply, or an exception for that row,
 * sends a failure email and moves on to the next row. A failure while loading the data set is only
 * logged. DisallowConcurrentExecution stops a new 10-second firing from starting while the
 * previous run is still busy.
 */
using System;
using System.Data;
using Quartz;
using Quartz.Impl;
using System.Net;
using System.IO;

using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using DataAccessLayer;


namespace WhatsAppPushSchedular
{
    [DisallowConcurrentExecution]
    public class WhatsAppPushJob : IJob
    {
        public Task Execute(IJobExecutionContext context)
        {
            Logger log = Logger.GetInstance;
            log.Log(LogType.Message, "Execute method called" + DateTime.Now.ToString());
            EventTransactionDL mEventTransactionDL = new EventTransactionDL();

            DataSet mDataSet = new DataSet();

            String strMessageForMail;
            strMessageForMail = "";
            try
            {
                // Only table 0 is read; a result with no tables throws here and ends the run in
                // the outer catch.
                mDataSet = mEventTransactionDL.GetEnquiriesSendToWhatsAppV1();
                log.Log(LogType.Message, "Data:-" + mDataSet.Tables[0].Rows.Count.ToString());

                foreach (DataRow mDataRow in mDataSet.Tables[0].Rows)
                {
                    // These conversions sit outside the per-row try, so a blank or non-numeric id
                    // stops the whole loop, not just this row.
                    int mEnquiry_id = Convert.ToInt32(mDataRow["Enquiry_id"].ToString());
                    int mApproach_Id = Convert.ToInt32(mDataRow["Approach_Id"].ToString());
                    String mURL = mDataRow["URL"].ToString();
                    String mParameters = mDataRow["Parameters"].ToString();

                    String Strmessage = "";
                    try
                    {
                        // URL and Parameters are joined as they are, so Parameters must already
                        // carry its own separator and encoding.
                        Strmessage = MakeWebRequest(mURL + mParameters);
                        log.Log(LogType.Message, "Response :-" + " EnquiryId : " + mEnquiry_id + " Message:" + Strmessage);

                        // For example, " success " counts as sent. A null first line throws here,
                        // so it goes to the catch and triggers an email.
                        if (Strmessage.ToUpper().Trim() == "SUCCESS")
                        {
                            mEventTransactionDL.Enquiry_InsertWhatsAppLog(mEnquiry_id, mApproach_Id);
                            log.Log(LogType.Message, "Message Send Successfully");
                        }
                        else
                        {
                            log.Log(LogType.Message, "Message Not Sent");

                            // The text after "with URL" is the response line, not the request URL.
                            strMessageForMail = "Message Not Sent For Enquiry Id " + mEnquiry_id.ToString() + " on " + System.DateTime.Now.ToString("dd-MMM-yyyy hh:mm:ss") + " \n with URL : " + Strmessage;
                            SendEmail(mEnquiry_id, Strmessage, strMessageForMail);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Log(LogType.Exception, "Exception : " + ex.Message);
                        // If the request itself threw, Strmessage is still empty, because it is
                        // only assigned when MakeWebRequest returns.
                        strMessageForMail = "Error while sending the message For Enquiry Id " + mEnquiry_id.ToString() + " on " + System.DateTime.Now.ToString("dd-MMM-yyyy hh:mm:ss") + " \n with URL : " + Strmessage;
                        strMessageForMail += "\n Error is : " + ex.Message;
                        SendEmail(mEnquiry_id, Strmessage, strMessageForMail);
                    }
                }

            }
            catch (Exception ex)
            {

                // The run still returns a completed task, so Quartz fires the next run on
                // schedule.
                log.Log(LogType.Message, "Service Exception :" + ex.Message);
            }
            return Task.CompletedTask;

        }

        /// <summary>
        /// POSTs an empty form body to the full URL and returns only the first response line, or
        /// null for an empty body. GetResponse throws a WebException for error HTTP statuses, and
        /// the caller turns that into a failure email.
        /// </summary>
        public static string MakeWebRequest(string strURL)
        {
            string strbuild = "";

            StreamWriter myWriter = null;
            HttpWebRequest objRequest = null;
            string ResponseBody = null;

            objRequest = (HttpWebRequest)WebRequest.Create(strURL);
            objRequest.Method = "POST";
            objRequest.ContentType = "application/x-www-form-urlencoded";
            // Writing the empty body and closing the stream finishes the request before the
            // response is requested.
            myWriter = new StreamWriter(objRequest.GetRequestStream());
            myWriter.Write(strbuild);
            myWriter.Close();

            HttpWebResponse objResponse = null;
            objResponse = (HttpWebResponse)objRequest.GetResponse();

            StreamReader reader = new StreamReader(objResponse.GetResponseStream());
            ResponseBody = reader.ReadLine();
            reader.Close();

            return ResponseBody;
        }

        /// <summary>
        /// Sends one alert email per failed enquiry, with mBody as the body. Errors are logged and
        /// swallowed, so a mail failure never breaks the caller's loop.
        /// </summary>
        public void SendEmail(int Enquiry_Id, string Strmessage, string mBody)
        {
            Logger log = Logger.GetInstance;
            try
            {
                log.Log(LogType.Info, "Start Email");

                String mFrom_Email = "support@mailer.example";
                String mTo_Email = "support@mailer.example";
                String mTo_CC_Email = WhatsAppSchedular.EmailConstants.Email_To;



                MailMessage mMessage = new MailMessage(mFrom_Email, mTo_Email);
                mMessage.Subject = "WhatsApp Integrtion Failure For Enquiry Id " + Enquiry_Id.ToString();
                mMessage.Body = mBody;

                // CC.Add splits the comma-separated Email_To list into separate addresses.
                mMessage.CC.Add(mTo_CC_Email);

                mMessage.BodyEncoding = System.Text.Encoding.UTF8;
                mMessage.IsBodyHtml = true;


                // The host comes from configuration. Plain SMTP on port 25 with SSL off,
                // authenticating with the EmailConstants account and password.
                SmtpClient mSmtpClient = new SmtpClient(WhatsAppSchedular.EmailConstants.Server_Name, WhatsAppSchedular.EmailConstants.Server_Port);
                System.Net.NetworkCredential mNetworkCredential = new System.Net.NetworkCredential(WhatsAppSchedular.EmailConstants.Email_Id, WhatsAppSchedular.EmailConstants.Password);

                mSmtpClient.EnableSsl = false;
                mSmtpClient.UseDefaultCredentials = false;
                mSmtpClient.Credentials = mNetworkCredential;

                mSmtpClient.Send(mMessage);//sending Email
                log.Log(LogType.Message, "Email Sent Successfully");
            }
            catch (Exception ex)
            {
                log.Log(LogType.Exception, "Exception : " + ex.Message);
            }

        }
    }

    public class WhatsAppLeadDetails
    {
        public String apikey { get; set; }
        public String name { get; set; }
        public String mobile { get; set; }
        public String email { get; set; }
        public String project { get; set; }
        public String budget { get; set; }
        public String bhk { get; set; }
        public String location { get; set; }
        public String source { get; set; }
        public String generated_on { get; set; }
        public String comments { get; set; }
        public String executive { get; set; }
    }
}
