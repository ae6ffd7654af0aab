using System.Configuration;
using System.Data;
using MySqlConnector;

namespace DataAccessLayer
{
    public class EventTransactionDL
    {
        /// <summary>
        /// Read when the instance is built, so construction throws if there is no "WhatsAppPush"
        /// entry.
        /// </summary>
        private readonly string mConnectionString = ConfigurationManager.ConnectionStrings["WhatsAppPush"].ConnectionString;

        /// <summary>
        /// the enquiries queued for WhatsApp that are not yet in the log of those sent.
        /// </summary>
        public DataSet GetEnquiriesSendToWhatsAppV1()
        {
            DataSet mDataSet = new DataSet();
            // A queued row comes back on every call until a log row with the same Enquiry_id and
            // Approach_Id exists.
            using (MySqlDataAdapter mAdapter = new MySqlDataAdapter(
                "SELECT q.Enquiry_id, q.Approach_Id, q.URL, q.Parameters FROM Enquiry_WhatsAppQueue q" +
                " WHERE NOT EXISTS (SELECT 1 FROM Enquiry_WhatsAppLog l WHERE l.Enquiry_id = q.Enquiry_id AND l.Approach_Id = q.Approach_Id)",
                mConnectionString))
            {
                mAdapter.Fill(mDataSet);
            }
            return mDataSet;
        }

        /// <summary>
        /// records the enquiry and approach as sent; returns the count of rows inserted.
        /// </summary>
        public int Enquiry_InsertWhatsAppLog(int Enquiry_id, int Approach_Id)
        {
            using (MySqlConnection mConnection = new MySqlConnection(mConnectionString))
            using (MySqlCommand mCommand = new MySqlCommand("INSERT INTO Enquiry_WhatsAppLog (Enquiry_id, Approach_Id) VALUES (@Enquiry_id, @Approach_Id)", mConnection))
            {
                mCommand.Parameters.AddWithValue("@Enquiry_id", Enquiry_id);
                mCommand.Parameters.AddWithValue("@Approach_Id", Approach_Id);
                mConnection.Open();
                // This insert is what drops the pair from the next GetEnquiriesSendToWhatsAppV1
                // result.
                return mCommand.ExecuteNonQuery();
            }
        }
    }
}
