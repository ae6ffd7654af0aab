-- The enquiries queued for WhatsApp, and the log of those sent (EventTransactionDL).
CREATE TABLE IF NOT EXISTS Enquiry_WhatsAppQueue (
    Enquiry_id INT NOT NULL,
    Approach_Id INT NOT NULL,
    URL VARCHAR(500) NOT NULL,
    Parameters VARCHAR(2000) NOT NULL,
    PRIMARY KEY (Enquiry_id, Approach_Id)
);

CREATE TABLE IF NOT EXISTS Enquiry_WhatsAppLog (
    Enquiry_id INT NOT NULL,
    Approach_Id INT NOT NULL,
    Sent_On DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
