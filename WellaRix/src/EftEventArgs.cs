using System;

class EftEventArgs : EventArgs
{
    /// <summary>
    /// Every event carries a new Response, filled by CEft before the event is raised.
    /// </summary>
    public Response m_pResponse = new Response();

    public class Response
    {
        public EftType m_iType;
        public EftStatus m_iStatus;
        public string m_sMessage;
        /// <summary>
        /// Set on a Successful transaction: the amount, the card, the company (as text and as
        /// EftCompany), the flag and number (the number a later void passes), the date, the
        /// authorization code, the merchant and, from Xenta, the slips' text.
        /// </summary>
        public decimal m_iAmount;
        public string m_sCardNumber;
        public DateTime m_pCardExpiration;
        public string m_sCompany;
        public EftCompany m_iCompany;
        public EftTransactionFlag m_iTransactionFlag;
        public int m_iTransactionNumber;
        public DateTime m_pTransactionDate;
        public string m_sAuthorizationCode;
        public string m_sMerchantName;
        public string m_sMerchantAddress;
        public string m_sReceipt;
    }
}
