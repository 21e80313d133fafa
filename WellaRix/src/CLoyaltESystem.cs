/*
 * Talks to a loyalty-card web service and to a smart-card reader. Three public calls each build an
 * LGRequest XML document stamped with date, time and an XOR checksum, post it through Send to a
 * path under the configured server address, and turn the LGResponse into a TCardData, TTransaction
 * or TCancellation result. That result's m_bError stays true unless every step succeeds.
 * InitializeSmartCard owns the single static CSmartCard and wires its insert and remove events to
 * OnCardInserted and OnCardRemoved. On insertion the card is read for a project code and card
 * number, subscribers supply the expected project settings through CardProjectSettings, and the
 * card data fetched from the server is handed out through CardDataReceived. All state is static,
 * so one reader and one logging switch serve the whole process.
 */
using System;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data.SqlClient;

internal class CLoyaltESystem
{
    #region Classes
    /// <summary>
    /// Result of Cancellation: m_bError starts true with code -1 and only becomes false, with code
    /// 0, when the server confirms the same transaction id.
    /// </summary>
    public class TCancellation
    {
        public int m_iErrorCode = 0;
        public bool m_bError = false;
        public string m_sErrorMessage = null;
    }
    #endregion



    #region Delegates
    /// <summary>
    /// Matches CardData's signature so that CardDataAsync can run it through BeginInvoke on a
    /// thread-pool thread.
    /// </summary>
    private delegate CLoyaltESystem.TCardData CardDataDelegate(string sProjectCode, string sProjectPassword, ValueType iCardNumber, string sBarcode);
    #endregion



    #region Public static structures
    /// <summary>
    /// Picks the request type in Transaction: Add sends "4" and Subtract sends "5".
    /// </summary>
    public enum TransactionType
    {
        Subtract = 0,
        Add = 1
    }

    /// <summary>
    /// Filled by CardData from the server reply. The ValueType fields carry a boxed DateTime or
    /// int, or stay null when the server sent an empty value. When m_bError is true, only the
    /// fields set before the failing step are meaningful; m_bCustomerEmpty true also comes with
    /// m_bError true, with the card fields filled but no customer fields.
    /// </summary>
    public struct TCardData
    {
        public bool             m_bError;
        public int              m_iErrorCode;
        public string           m_sErrorMessage;
        public string           m_sProjectCode;
        public int              m_iCardNumber;
        public CardType         m_iCardType;
        public CurrencyDisplay  m_iCurrencyDisplay;
        public bool             m_bInBlacklist;
        /// <summary>
        /// Balance in whole units: the server's integer BALANCE divided by 100, so "1250" becomes
        /// 12.50.
        /// </summary>
        public decimal          m_iBalance;
        /// <summary>
        /// First and last visit as boxed DateTime values, or null when the server sent an empty
        /// stamp.
        /// </summary>
        public ValueType        m_pFirstTransaction;
        public ValueType        m_pLastTransaction;
        public int              m_iNumberTransactions;
        public bool             m_bCustomerEmpty;
        public int              m_iCustomerId;
        public string           m_sLastName;
        public string           m_sFirstName;
        public string           m_sFirstLetters;
        public string           m_sNameAddition;
        public Gender           m_iGender;
        public ValueType        m_pDateOfBirth;
        public string           m_sStreet;
        /// <summary>
        /// Boxed int parsed from STREETNBR, or null when that element was empty.
        /// </summary>
        public ValueType        m_iHouseNumber;
        public string           m_sHouseNumberAddition;
        public string           m_sPostalCode;
        public string           m_sCity;
        public string           m_sCountry;
        public string           m_sPhone;
        public string           m_sMobile;
        public string           m_sEmailAddress;
        public bool             m_bInMailingList;
        public string           m_sReference;
        public ValueType        m_iDiscount;
    }

    /// <summary>
    /// m_iOldBalance is the balance from the card lookup done before posting, and m_iNewBalance is
    /// the server's BALANCE afterwards, both divided by 100; m_pCardData holds that lookup.
    /// </summary>
    public struct TTransaction
    {
        public int              m_iErrorCode;
        public bool             m_bError;
        public string           m_sErrorMessage;
        public int              m_iTransactionId;
        public decimal          m_iOldBalance;
        public decimal          m_iNewBalance;
        public decimal          m_iTransactionPoints;
        public TCardData        m_pCardData;
    }
    #endregion

    #region Public static enumerators
    /// <summary>
    /// Filled by casting the server's ID__GENDER straight to this enum, so a number outside 0–2 is
    /// kept as an unnamed value.
    /// </summary>
    public enum Gender
    {
        Unknown = 0,
        Male    = 1,
        Female  = 2
    }

    public enum CurrencyDisplay
    {
        Unknown     = -1,
        Points      = 0,
        Currency    = 1
    }

    /// <summary>
    /// CardData maps server codes 0 and 1 to LoyaltyCard, 2–4 to the matching member, and anything
    /// else to Unknown.
    /// </summary>
    public enum CardType
    {
        Unknown         = -1,
        LoyaltyCard     = 1,
        GiftCard        = 2,
        PrepaidCard     = 3,
        DiscountCard    = 4
    }
    #endregion



    #region Public static fields
    /// <summary>
    /// When true, Send writes each request, reply and failure (with ping results) through
    /// CDebug.Write, and the card insert and remove handlers write their messages there too;
    /// CDebug.Debug is called either way.
    /// </summary>
    public static bool m_bLog = false;
    #endregion

    #region Private static fields
    /// <summary>
    /// The one reader connection, created by InitializeSmartCard and released by Die; null when
    /// none is open or the last attempt to open one failed.
    /// </summary>
    private static CSmartCard m_pSmartCard = null;
    /// <summary>
    /// Set only when InitializeSmartCard fails to create the reader, and never cleared by this
    /// class.
    /// </summary>
    private static string p_sLastError = null;
    #endregion

    #region Private static properties
    /// <summary>
    /// Name of the reader in use, or null without a reader; InitializeSmartCard compares it to
    /// decide whether the current reader can be kept.
    /// </summary>
    private static string m_sReaderName
    {
        get { return (m_pSmartCard == null) ? null : m_pSmartCard.m_sReader; }
    }
    #endregion

    #region Public static properties
    public static string m_sLastError
    {
        get { string sLastError = p_sLastError; return sLastError; }
    }

    /// <summary>
    /// Write-only: the path is handed to CDebug.Initialize, which sets up where the log output
    /// goes.
    /// </summary>
    public static string m_sLogFile  
    {
        set { CDebug.Initialize(value); }
    }

    /// <summary>
    /// Reports false without a reader, and also when asking the reader throws, so callers never get
    /// an exception from this property.
    /// </summary>
    public static bool m_bCardInserted
    {
        get
        {
            try
            {
                if (m_pSmartCard == null) { return false; }
                return m_pSmartCard.m_bCardInserted;
            }
            catch (Exception pException)
            {
                CDebug.Debug(pException.Message);
                return false;
            }
        }
    }
    #endregion

    #region Private static methods
    /// <summary>
    /// Checksum sent in _CheckSum: XORs the low byte of every character and writes the result as
    /// three decimal digits. bytCnt starts with the first character and the loop XORs it in again,
    /// so that character cancels out; for "AB" the steps are 65, 65^65=0, 0^66=66, giving "066".
    /// The result always lies between "000" and "255"; null or empty input gives null.
    /// </summary>
    private static string getCheckNumber(string anInput)
    {
        if (anInput == null) { return null; }
        if (anInput.Length == 0) { return null; }

        string sResult = "";
        int i;

        byte bytCnt = (byte)anInput[0];
        for (i = 0; i < anInput.Length; i++)
        {
            // Casting a char to byte keeps only its low eight bits, so characters above 255
            // contribute just those bits.
            byte bytInc = (byte)anInput[i];
            bytCnt = (byte)(bytCnt ^ bytInc);
        }

        sResult = bytCnt.ToString();
        // Left-pads to exactly three digits, so 7 becomes "007".
        while (sResult.Length < 3) { sResult = "0" + sResult; }
        return sResult;
    }

    /// <summary>
    /// Maps text to the server's form: spaces become underscores, and each listed letter becomes a
    /// two-character string built from a UTF-8 byte pair. Null and empty strings pass through
    /// unchanged. CharsServerToClient applies the same pairs in reverse.
    /// </summary>
    private static string CharsClientToServer(string sValue)
    {
        if ((sValue != null) && (!sValue.Equals("")))
        {
            sValue = sValue.Replace(" ", "_");
            sValue = sValue.Replace("š", Encoding.UTF8.GetString(new byte[] { 0xC2, 0xB9 }));
            sValue = sValue.Replace("đ", Encoding.UTF8.GetString(new byte[] { 0xC3, 0xB0 }));
            sValue = sValue.Replace("č", Encoding.UTF8.GetString(new byte[] { 0xC3, 0xA8 }));
            sValue = sValue.Replace("ć", Encoding.UTF8.GetString(new byte[] { 0xC3, 0xA6 }));
            sValue = sValue.Replace("ž", Encoding.UTF8.GetString(new byte[] { 0xC2, 0xBE }));
            sValue = sValue.Replace("Š", Encoding.UTF8.GetString(new byte[] { 0xC2, 0xA9 }));
            sValue = sValue.Replace("Đ", Encoding.UTF8.GetString(new byte[] { 0xC3, 0x90 }));
            sValue = sValue.Replace("Č", Encoding.UTF8.GetString(new byte[] { 0xC3, 0x88 }));
            sValue = sValue.Replace("Ć", Encoding.UTF8.GetString(new byte[] { 0xC3, 0x86 }));
            sValue = sValue.Replace("Ž", Encoding.UTF8.GetString(new byte[] { 0xC2, 0xAE }));
        }

        return sValue;
    }
    /// <summary>
    /// Undoes the server's form on the text fields read by CardData: underscores become spaces,
    /// then each two-character pair becomes its letter. Any underscore stored on the server
    /// therefore also comes back as a space. Null and empty strings are returned unchanged.
    /// </summary>
    private static string CharsServerToClient(string sValue)
    {
        if ((sValue != null) && (!sValue.Equals("")))
        {
            sValue = sValue.Replace("_", " ");
            sValue = sValue.Replace(Encoding.UTF8.GetString(new byte[] { 0xC2, 0xB9 }), "š");
            sValue = sValue.Replace(Encoding.UTF8.GetString(new byte[] { 0xC3, 0xB0 }), "đ");
            sValue = sValue.Replace(Encoding.UTF8.GetString(new byte[] { 0xC3, 0xA8 }), "č");
            sValue = sValue.Replace(Encoding.UTF8.GetString(new byte[] { 0xC3, 0xA6 }), "ć");
            sValue = sValue.Replace(Encoding.UTF8.GetString(new byte[] { 0xC2, 0xBE }), "ž");
            sValue = sValue.Replace(Encoding.UTF8.GetString(new byte[] { 0xC2, 0xA9 }), "Š");
            sValue = sValue.Replace(Encoding.UTF8.GetString(new byte[] { 0xC3, 0x90 }), "Đ");
            sValue = sValue.Replace(Encoding.UTF8.GetString(new byte[] { 0xC3, 0x88 }), "Č");
            sValue = sValue.Replace(Encoding.UTF8.GetString(new byte[] { 0xC3, 0x86 }), "Ć");
            sValue = sValue.Replace(Encoding.UTF8.GetString(new byte[] { 0xC2, 0xAE }), "Ž");
        }

        return sValue;
    }

    // The Loyalt.e server's address: Options/LoyaltESystem sAddress, else the published one.
    private static string Address(string sPath)
    {
        // COptions.m_pOptions["Options"]["LoyaltESystem"] is null when the section is missing,
        // which leaves sAddress null and the built-in address in use.
        string sAddress = null;
        XmlElement pOptions = COptions.m_pOptions["Options"]["LoyaltESystem"];
        if (pOptions != null) { sAddress = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sAddress")) as string; }
        if ((sAddress == null) || (sAddress.Length == 0)) { sAddress = "http://www.loyaltymanager.nl"; }
        // Trailing slashes are trimmed so that joining with a path starting with '/' yields
        // exactly one slash, even when the configured address ends in '/'.
        return sAddress.TrimEnd(new char[] { '/' }) + sPath;
    }

    /// <summary>
    /// Posts the XML document to sUrl and returns the parsed reply, or null on any failure: a
    /// network exception, a reply whose content type is not text/html, or a body that does not load
    /// as XML. Callers treat null as a communication error. The request is built fresh on every
    /// call, and the only shared state it reads is the m_bLog switch.
    /// </summary>
    private static XmlDocument Send(string sUrl, XmlDocument pDocument)
    {
        StringBuilder pLog = null;
        try
        {
            // Create log
            if (m_bLog)
            {
                // pLog is only created here, so every later append sits behind the same m_bLog
                // check.
                pLog = new StringBuilder();
                pLog.Append("CLoyaltESystem POST " + sUrl + ":\r\n");
                pLog.Append(CXml.Beauty(pDocument) + "\r\n\r\n");
            }

            // Create web request
            CHttpWebRequest pRequest;
            pRequest = CHttpWebRequest.Create(sUrl);
            pRequest.Method = "POST";
            // Timeouts in milliseconds: five seconds to connect, ten to send headers and body, and
            // ten for each buffer read from the reply.
            pRequest.m_iTimeoutConnection = 5000;
            pRequest.m_iTimeoutSendHeaderAndContent = 10000;
            pRequest.m_iTimeoutReceiveOneBuffer = 10000;
            pRequest.ContentType = "text/xml";
            pRequest.Proxy = new System.Net.WebProxy();
            pRequest.SendChunked = false;
            pRequest.SendGZipEncoded = false;
            pRequest.AcceptGZipEncoding = true;
            pRequest.TransmissionWarranty = false;

            // Send request
            System.IO.Stream pRequestStream = pRequest.GetRequestStream();
            // The body is the document's InnerXml encoded as UTF-8 and written in one piece, since
            // chunked sending is switched off above.
            byte[] anBuffer = System.Text.Encoding.UTF8.GetBytes(pDocument.InnerXml);
            pRequestStream.Write(anBuffer, 0, anBuffer.Length);
            pRequestStream.Close();

            // Receive response
            CHttpWebResponse pHttpWebResponse = pRequest.GetResponse();
            System.IO.Stream pResponseStream = pHttpWebResponse.GetResponseStream();
            // Parameters after ';', such as a charset, are dropped, so "text/html; charset=utf-8"
            // compares as "text/html".
            string sContentType = pHttpWebResponse.ContentType.Split(new char[] { ';' })[0].Trim();

            // Process response
            if (sContentType == "text/html")
            {
                XmlReader pReader = new XmlTextReader(pResponseStream);
                {
                    try
                    {
                        XmlDocument pLoadDocument = new XmlDocument();
                        // A body that is not well-formed XML throws here and ends in the catch
                        // just below, which returns null.
                        pLoadDocument.Load(pReader);
                        if (m_bLog)
                        {
                            pLog.Append("ANSWER:\r\n");
                            pLog.Append(CXml.Beauty(pLoadDocument) + "\r\n");
                            CDebug.Write(pLog.ToString());
                        }

                        return pLoadDocument;
                    }
                    catch (Exception pException)
                    {
                        if (m_bLog)
                        {
                            pLog.Append("ANSWER: Error loading XML document. [" + pException.Message + "]\r\n");
                            CDebug.Write(pLog.ToString());
                        }
                        return null;
                    }
                }
            }
            else
            {
                if (m_bLog)
                {
                    pLog.Append("ANSWER: Error, unknown content type received from server.\r\n");
                    CDebug.Write(pLog.ToString());
                }
                return null;
            }
        }
        catch (Exception pException)
        {
            // Return error result
            if (m_bLog)
            {
                pLog.Append("ANSWER: Error with exception. [" + pException.Message + "]\r\n");
                // Each ping waits up to 2000 ms, so this diagnostic pass can add about ten seconds
                // before null reaches the caller.
                int iTimeout = 2000;
                // With logging on, each of these fixed hosts is pinged after a failure, and its
                // round-trip time or failure is written to the log, recording how far the network
                // reaches.
                string[] anHosts = new string[] { "www.loyaltymanager.nl", "www.google.com", "www.arnes.si", "193.2.1.87", "www.siol.net" };
                for (int iIndex = 0; iIndex < anHosts.Length; iIndex++)
                {
                    string sHost = anHosts[iIndex];
                    string sResult;
                    try
                    {
                        System.Net.NetworkInformation.Ping pPing = new System.Net.NetworkInformation.Ping();
                        System.Net.NetworkInformation.PingReply pPingReply = pPing.Send(sHost, iTimeout);
                        if (pPingReply.Status == System.Net.NetworkInformation.IPStatus.Success) { sResult = pPingReply.RoundtripTime + "ms"; }
                        else { sResult = "Failed"; }
                        pLog.Append("PING " + sHost + ": " + sResult + "\r\n");
                    }
                    catch (Exception pLocalException) { pLog.Append("PING " + sHost + ": Failed with exception. [" + pLocalException.Message + "]\r\n"); }
                }
                CDebug.Write(pLog.ToString());
            }
            return null;
        }
    }

    #endregion



    #region Public static methods
    /// <summary>
    /// Returns whatever CSmartCard.ListReaders reports; a name from this list is what
    /// InitializeSmartCard expects.
    /// </summary>
    public static string[] ListReaders()
    {
        string[] anReaders = CSmartCard.ListReaders();
        return anReaders;
    }

    /// <summary>
    /// Keeps the existing reader when it is running and has the same name. Otherwise Die releases
    /// the old one, and a new CSmartCard is opened in shared mode with protocol T0 and its insert
    /// and remove events hooked. When opening fails it returns false and stores the exception
    /// message for m_sLastError, and m_pSmartCard stays null because Die cleared it before the
    /// constructor threw.
    /// </summary>
    public static bool InitializeSmartCard(string sReaderName)
    {
        if ((m_pSmartCard != null) && (m_pSmartCard.m_iStatus == CSmartCard.Status.Running) && (m_sReaderName == sReaderName))
        {
            // Smart card is already initialized. Status is OK. Reader is the same.
            return true;
        }
        else
        {
            // First remove event listeners
            Die();

            // Initialize smart card
            try
            {
                // Events are hooked only after the constructor returns, so a failing constructor
                // leaves no handlers attached.
                m_pSmartCard = new CSmartCard(sReaderName, CSmartCard.ShareMode.Shared, CSmartCard.Protocol.T0, true);
                m_pSmartCard.CardInserted += new System.EventHandler(OnCardInserted);
                m_pSmartCard.CardRemoved += new System.EventHandler(OnCardRemoved);
                return true;
            }
            catch (Exception pException)
            {
                p_sLastError = pException.Message;
                return false;
            }
        }
    }

    /// <summary>
    /// Runs the whole insertion path by hand, including reading the card and raising
    /// CardDataReceived. Without a reader, OnCardInserted's own catch reports the failure through
    /// CardDataReceived.
    /// </summary>
    public static void RaiseOnCardInserted()
    {
        // Raise event simulating card inserted, if somehow event did not raise after inicialization.
        try { OnCardInserted(null, null); }
        catch (Exception pException) { CDebug.Debug(pException.Message); }
    }

    /// <summary>
    /// Unhooks both handlers, stops the reader and clears m_pSmartCard. It does nothing without a
    /// reader and swallows any exception, so it can be called at any time.
    /// </summary>
    public static void Die()
    {
        try
        {
            if (m_pSmartCard != null)
            {
                // Removing a freshly created delegate works because delegates compare equal when
                // they point to the same method and target.
                m_pSmartCard.CardInserted -= new System.EventHandler(OnCardInserted);
                m_pSmartCard.CardRemoved -= new System.EventHandler(OnCardRemoved);
                m_pSmartCard.Die();
                m_pSmartCard = null;
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Asks the server for a card's details by card number or barcode (request type "1") and fills
    /// a TCardData. The result starts as an error with code -1 and a generic message; each failing
    /// step returns early with its own message. Only a complete reply that includes a customer ends
    /// with m_bError false and code 0. Exceptions, including malformed numbers or missing elements
    /// in the reply, become an error result with the exception text appended.
    /// </summary>
    public static CLoyaltESystem.TCardData CardData(string sProjectCode, string sProjectPassword, ValueType iCardNumber, string sBarcode)
    {
        CLoyaltESystem.TCardData pResult = new CLoyaltESystem.TCardData();
        try
        {
            pResult.m_bError = true;
            pResult.m_iErrorCode = -1;
            pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50211D4A", "Neznana napaka.");

            // The same request source goes into every request and into every checksum.
            string sRequestSource = "POSCALRILIN";
            string sRequestType = "1"; //cardinformation
            // The date is sent as dd-MM-yyyy and the time as HH:mm; the checksum input uses the
            // same digits without separators, as ddMMyyyyHHmm.
            string sDate = String.Format("{0:00}-{1:00}-{2:0000}", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year);
            string sTime = String.Format("{0:00}:{1:00}", DateTime.Now.Hour, DateTime.Now.Minute);
            string sCheckSumResult = "";
            // The checksum covers source, request type, project code, password, date and time,
            // concatenated in this order; the card fields are not part of it.
            string sCheckSumInput = sRequestSource + sRequestType + sProjectCode + sProjectPassword + sDate.Replace("-", "") + sTime.Replace(":", "");
            sCheckSumResult = getCheckNumber(sCheckSumInput);

            XmlDocument pSend = new XmlDocument();
            // Values are pasted into the markup without escaping, so a value containing '<' or '&'
            // makes LoadXml throw, which ends in the catch at the bottom. A null iCardNumber or
            // sBarcode yields an empty element.
            pSend.LoadXml(
                    "<LGRequest>" +
                        "<_RequestSource>" + sRequestSource + "</_RequestSource>" +
                        "<_RequestType>" + sRequestType + "</_RequestType>" +
                        "<_Projectcode>" + sProjectCode + "</_Projectcode>" +
                        "<_Password>" + sProjectPassword + "</_Password>" +
                        "<_Date>" + sDate + "</_Date>" +
                        "<_Time>" + sTime + "</_Time>" +
                        "<_CheckSum>" + sCheckSumResult + "</_CheckSum>" +
                        "<CardCode>" + sBarcode + "</CardCode>" +
                        "<CardNbr>" + iCardNumber + "</CardNbr>" +
                    "</LGRequest>"
                );
            // Send returns null for any transport or parse failure, which is handled right below.
            XmlDocument pReceive = Send(Address("/Webservices/Account/Account.dll"), pSend);

            if (pReceive == null)
            {
                pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "501FEF6B", "Napaka v komunikaciji s strežnikom.");
                return pResult;
            }
            if (pReceive["LGResponse"] == null)
            {
                pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50212AC4", "Neznan odgovor strežnika.");
                return pResult;
            }

            XmlElement pRoot = pReceive["LGResponse"];
            // An Error element means the server refused the request. Its number is kept in
            // m_iErrorCode and mapped to a message, some translated and some fixed English, and
            // unlisted numbers get a generic text.
            if (pRoot["Error"] != null)
            {
                // A non-numeric Error text throws here and ends in the catch below.
                int iErrorCode = Convert.ToInt32(pRoot["Error"].InnerText);
                pResult.m_iErrorCode = iErrorCode;
                if (iErrorCode == 101) { pResult.m_sErrorMessage = "XML error in request content"; }
                else if (iErrorCode == 102) { pResult.m_sErrorMessage = "_Date and/or _Time incorrect"; }
                else if (iErrorCode == 103) { pResult.m_sErrorMessage = "_CheckSum incorrect"; }
                else if (iErrorCode == 104) { pResult.m_sErrorMessage = "_RequestType incorrect"; }
                else if (iErrorCode == 105) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50378BE0", "Napačna koda projekta."); }
                else if (iErrorCode == 106) { pResult.m_sErrorMessage = "Database cannot be opened"; }
                else if (iErrorCode == 107) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50378BCE", "Napačna koda."); }
                else if (iErrorCode == 108) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50213164", "Koda kartice ne obstaja v bazi."); }
                else if (iErrorCode == 109) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "5021313A", "Številka kartice ne obstaja v bazi."); }
                else if (iErrorCode == 110) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50213155", "Kartica je blokirana."); }
                else if (iErrorCode == 111) { pResult.m_sErrorMessage = "SQL error (should not occur)"; }
                else if (iErrorCode == 112) { pResult.m_sErrorMessage = "More than 1 record found"; }
                else if (iErrorCode == 150) { pResult.m_sErrorMessage = "Unknown error or bad request"; }
                else { pResult.m_sErrorMessage = "Unknown error."; }
                return pResult;
            }

            // Without CARDID or CARDTYPE the reply is taken as "no such card", keeping code -1.
            if (pRoot["CARDID"] == null || pRoot["CARDTYPE"] == null)
            {
                pResult.m_sErrorMessage = "No card exist with specified card number.";
                return pResult;
            }

            pResult.m_sProjectCode = sProjectCode;
            // Elements read below through .InnerText with no null check throw
            // NullReferenceException when absent, and the outer catch turns that into an error
            // result.
            pResult.m_iCardNumber = Convert.ToInt32(pRoot["CARDNBR"].InnerText);
            int iCardType = Convert.ToInt32(pRoot["CARDTYPE"].InnerText);
            {
                     if (iCardType == 0) { pResult.m_iCardType = CardType.LoyaltyCard; }
                else if (iCardType == 1) { pResult.m_iCardType = CardType.LoyaltyCard; }
                else if (iCardType == 2) { pResult.m_iCardType = CardType.GiftCard; }
                else if (iCardType == 3) { pResult.m_iCardType = CardType.PrepaidCard; }
                else if (iCardType == 4) { pResult.m_iCardType = CardType.DiscountCard; }
                else { pResult.m_iCardType = CardType.Unknown; }
            }
            // Any text other than "0" counts as blacklisted.
            pResult.m_bInBlacklist = (pRoot["INBLACKLIST"].InnerText == "0") ? false : true;
            decimal iTenBase = 100;
            // BALANCE is an integer count of hundredths; Convert.ToInt32 rejects fractions, and
            // dividing by 100 turns 1250 into 12.50.
            decimal iBalanceServer = Convert.ToInt32(pRoot["BALANCE"].InnerText);
            decimal iBalanceClient = iBalanceServer / iTenBase;
            pResult.m_iBalance = iBalanceClient;

            // Visit stamps read as dd-MM-yyyy, optionally followed by '_' and HH:mm:ss. Without
            // the time part the time of day is 00:00:00, and a time part with fewer than three
            // fields throws and becomes an error result.
            if ((pRoot["FIRSTVISIT"].InnerText != null) && (!pRoot["FIRSTVISIT"].InnerText.Equals("")))
            {
                string[] anDateSeparatedByHour = pRoot["FIRSTVISIT"].InnerText.Split(new char[] { '_' });
                string[] anDate = anDateSeparatedByHour[0].Split(new char[] { '-' });
                string[] anTime = (anDateSeparatedByHour.Length >= 2) ? anDateSeparatedByHour[1].Split(new char[] { ':' }) : null;
                int iDay = Convert.ToInt32(anDate[0].Trim());
                int iMonth = Convert.ToInt32(anDate[1].Trim());
                int iYear = Convert.ToInt32(anDate[2].Trim());
                int iHour = (anTime != null) ? Convert.ToInt32(anTime[0].Trim()) : 0;
                int iMinute = (anTime != null) ? Convert.ToInt32(anTime[1].Trim()) : 0;
                int iSecond = (anTime != null) ? Convert.ToInt32(anTime[2].Trim()) : 0;
                DateTime pFisrtTransaction = new DateTime(iYear, iMonth, iDay, iHour, iMinute, iSecond);
                pResult.m_pFirstTransaction = pFisrtTransaction;
            }

            // Parsed the same way as FIRSTVISIT, for the most recent visit.
            if ((pRoot["LASTVISIT"].InnerText != null) && (!pRoot["LASTVISIT"].InnerText.Equals("")))
            {
                string[] anDateSeparatedByHour_1 = pRoot["LASTVISIT"].InnerText.Split(new char[] { '_' });
                string[] anDate_1 = anDateSeparatedByHour_1[0].Split(new char[] { '-' });
                string[] anTime_1 = (anDateSeparatedByHour_1.Length >= 2) ? anDateSeparatedByHour_1[1].Split(new char[] { ':' }) : null;
                int iDay_1 = Convert.ToInt32(anDate_1[0].Trim());
                int iMonth_1 = Convert.ToInt32(anDate_1[1].Trim());
                int iYear_1 = Convert.ToInt32(anDate_1[2].Trim());
                int iHour_1 = (anTime_1 != null) ? Convert.ToInt32(anTime_1[0].Trim()) : 0;
                int iMinute_1 = (anTime_1 != null) ? Convert.ToInt32(anTime_1[1].Trim()) : 0;
                int iSecond_1 = (anTime_1 != null) ? Convert.ToInt32(anTime_1[2].Trim()) : 0;
                DateTime pLastTransaction = new DateTime(iYear_1, iMonth_1, iDay_1, iHour_1, iMinute_1, iSecond_1);
                pResult.m_pLastTransaction = pLastTransaction;
            }

            // Everything above is card data; the fields from here on need a linked customer.
            pResult.m_iNumberTransactions = Convert.ToInt32(pRoot["NBRTRANSACTIONS"].InnerText);
            // A card without a customer returns here with m_bCustomerEmpty true but m_bError still
            // true and code -1, so callers must check m_bCustomerEmpty to tell this case from a
            // real failure.
            if (pRoot["CUSTOMERID"] == null || pRoot["CUSTOMERID"].InnerText == null || pRoot["CUSTOMERID"].InnerText.Equals(""))
            {
                pResult.m_bCustomerEmpty = true;
                pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50213219", "Kartica ni vezana na stranko.");
                return pResult;
            }
            pResult.m_iCustomerId = Convert.ToInt32(pRoot["CUSTOMERID"].InnerText);
            pResult.m_sLastName = CharsServerToClient(pRoot["NAME"].InnerText);
            pResult.m_sFirstName = CharsServerToClient(pRoot["FIRSTNAME"].InnerText);
            pResult.m_sFirstLetters = CharsServerToClient(pRoot["FIRSTLETTERS"].InnerText);
            pResult.m_sNameAddition = CharsServerToClient(pRoot["NAMEADD"].InnerText);
            // Unchecked cast: the number is stored even when Gender has no member for it.
            pResult.m_iGender = (Gender)Convert.ToInt32(pRoot["ID__GENDER"].InnerText);

            // The birth date is dd-MM-yyyy with no time part.
            if ((pRoot["DATE_BIRTH"].InnerText != null) && (!pRoot["DATE_BIRTH"].InnerText.Equals("")))
            {
                string[] anDate_2 = pRoot["DATE_BIRTH"].InnerText.Split(new char[] { '-' });
                int iDay_2 = Convert.ToInt32(anDate_2[0].Trim());
                int iMonth_2 = Convert.ToInt32(anDate_2[1].Trim());
                int iYear_2 = Convert.ToInt32(anDate_2[2].Trim());
                DateTime pDateOfBirth = new DateTime(iYear_2, iMonth_2, iDay_2);
                pResult.m_pDateOfBirth = pDateOfBirth;
            }

            pResult.m_sStreet = CharsServerToClient(pRoot["STREET"].InnerText);
            // The house number is optional; when empty, m_iHouseNumber stays null.
            if ((pRoot["STREETNBR"].InnerText != null) && (!pRoot["STREETNBR"].InnerText.Equals("")))
            {
                pResult.m_iHouseNumber = Convert.ToInt32(pRoot["STREETNBR"].InnerText.Trim());
            }
            pResult.m_sHouseNumberAddition = CharsServerToClient(pRoot["STREETNBRADD"].InnerText);
            pResult.m_sPostalCode = CharsServerToClient(pRoot["POSTCODE"].InnerText);
            pResult.m_sCity = CharsServerToClient(pRoot["CITY"].InnerText);
            pResult.m_sCountry = CharsServerToClient(pRoot["COUNTRY"].InnerText);
            pResult.m_sPhone = CharsServerToClient(pRoot["PHONE"].InnerText);
            pResult.m_sMobile = CharsServerToClient(pRoot["MOBILE"].InnerText);
            pResult.m_sEmailAddress = CharsServerToClient(pRoot["EMAILADDRESS"].InnerText);
            // Only the exact text "1" means the customer is on the mailing list.
            pResult.m_bInMailingList = (pRoot["CH_MAILING"].InnerText == "1") ? true : false;
            pResult.m_sReference = CharsServerToClient(pRoot["REFERENCE"].InnerText);

            // Reached only when every field parsed; this is the one path that clears the error.
            pResult.m_iErrorCode = 0;
            pResult.m_bError = false;
        }
        catch (Exception pException)
        {
            pResult.m_iErrorCode = -1;
            // Keeps code -1 and adds the exception text in brackets after the translated message.
            pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50211D00", "Neveljaven odgovor strežnika.") + " [" + pException.Message + "]";
        }
        return pResult;
    }

    /// <summary>
    /// Runs CardData on a thread-pool thread and pumps the window message loop while waiting, so
    /// the UI keeps responding. After 5000 ms without completion it returns code -5 with a timeout
    /// message; the background call is left running and its result is discarded. Otherwise it
    /// returns CardData's own result unchanged.
    /// </summary>
    public static CLoyaltESystem.TCardData CardDataAsync(string sProjectCode, string sProjectPassword, ValueType iCardNumber, string sBarcode)
    {
        CLoyaltESystem.TCardData pResult = new CLoyaltESystem.TCardData();

        CLoyaltESystem.CardDataDelegate pDelegate = new CLoyaltESystem.CardDataDelegate(CLoyaltESystem.CardData);
        IAsyncResult pAsyncResult = pDelegate.BeginInvoke(sProjectCode, sProjectPassword, iCardNumber, sBarcode, null, null);
        
        bool bTimeout = false;
        // pTo is the start time; the loop gives up once five seconds have passed since it.
        DateTime pTo = DateTime.Now;
        while (true)
        {
            if (pAsyncResult.IsCompleted) { break; }

            DateTime pNow = DateTime.Now;
            if (pTo.AddMilliseconds(5000) < pNow)
            {
                bTimeout = true;
                break;
            }

            // DoEvents processes pending window messages, so other UI event handlers can run
            // during the wait; the loop polls without sleeping.
            Application.DoEvents();
        }

        if (bTimeout)
        {
            pResult.m_bError = true;
            pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "4DBFECD5", "Čas čakanja na odgovor je potekel.");
            pResult.m_iErrorCode = -5;
            return pResult;
        }
        else
        {
            // EndInvoke returns CardData's result, or rethrows an exception that CardData let
            // escape.
            CLoyaltESystem.TCardData pReceive = pDelegate.EndInvoke(pAsyncResult);
            return pReceive;
        }
    }

    /// <summary>
    /// Adds to or subtracts from a card's balance. It first calls CardData to get the current
    /// balance and customer id, then posts them with the amount to the transaction service. Amount
    /// and balance are sent as integer hundredths. The result keeps m_bError true and code -1 on
    /// any failure; only a reply with TRANSACTIONID and BALANCE clears it.
    /// </summary>
    public static CLoyaltESystem.TTransaction Transaction(string sProjectCode, string sProjectPassword, string sActivationCode, string sTerminal, int iCardNumber, decimal iSum, TransactionType iTransactionType)
    {
        int iTenBase = 100;
        CLoyaltESystem.TTransaction pResult = new CLoyaltESystem.TTransaction();
        try
        {
            pResult.m_bError = true;
            pResult.m_iErrorCode = -1;
            pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50211D4A", "Neznana napaka.");

            // Any CardData failure stops here with its code and message. This includes a card with
            // no linked customer, since that case also reports m_bError.
            CLoyaltESystem.TCardData pCardInformation = CLoyaltESystem.CardData(sProjectCode, sProjectPassword, iCardNumber, null);
            if (pCardInformation.m_bError)
            {
                pResult.m_iErrorCode = pCardInformation.m_iErrorCode;
                pResult.m_sErrorMessage = pCardInformation.m_sErrorMessage;
                return pResult;
            }
            {
                pResult.m_pCardData = pCardInformation;
                pResult.m_iOldBalance = pCardInformation.m_iBalance;
            }

            string sRequestSource = "POSCALRILIN";
            string sRequestType = null;
            // The request type also feeds the checksum, so it has to be chosen before the checksum
            // is built.
            if (iTransactionType == TransactionType.Add) { sRequestType = "4"; }
            else if (iTransactionType == TransactionType.Subtract) { sRequestType = "5"; }

            // Date and time are formatted as in CardData, so the checksum input follows the same
            // rules.
            string sDate = String.Format("{0:00}-{1:00}-{2:0000}", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year);
            string sTime = String.Format("{0:00}:{1:00}", DateTime.Now.Hour, DateTime.Now.Minute);
            string sCheckSumInput = "";
            string sCheckSumResult = "";
            // CardCode is always sent empty; the card is identified by CardNbr alone.
            string sCardCode = "";
            sCheckSumInput = sRequestSource + sRequestType + sProjectCode + sProjectPassword + sDate.Replace("-", "") + sTime.Replace(":", "");
            sCheckSumResult = getCheckNumber(sCheckSumInput);
            XmlDocument pSend = new XmlDocument();
            // Amounts go to the server as integer hundredths: 12.345 becomes 1234.5, and the (int)
            // cast below truncates it to 1234.
            decimal iValue = iSum * iTenBase;
            // The balance from the lookup is echoed back in Balance; the message mapped for code
            // 115 below covers a balance that doesn't match the server's value.
            decimal iBalance = pCardInformation.m_iBalance * iTenBase;
            pSend.LoadXml(
                "<LGRequest>" +
                    "<_RequestSource>" + sRequestSource + "</_RequestSource>" +
                    "<_RequestType>" + sRequestType + "</_RequestType>" +
                    "<_Projectcode>" + sProjectCode + "</_Projectcode>" +
                    "<_Password>" + sProjectPassword + "</_Password>" +
                    "<_Date>" + sDate + "</_Date>" +
                    "<_Time>" + sTime + "</_Time>" +
                    "<_CheckSum>" + sCheckSumResult + "</_CheckSum>" +
                    "<Terminal>" + sTerminal + "</Terminal>" +
                    "<ActivationCode>" + sActivationCode + "</ActivationCode>" +
                    "<CardCode>" + sCardCode + "</CardCode>" +
                    "<CardNbr>" + iCardNumber + "</CardNbr>" +
                    "<Balance>" + ((int)iBalance) + "</Balance>" +
                    "<Value>" + ((int)iValue) + "</Value>" +
                    "<Id__Customer>" + pCardInformation.m_iCustomerId + "</Id__Customer>" +
                "</LGRequest>"
            );
            XmlDocument pReceive = CLoyaltESystem.Send(Address("/Webservices/Transact/Transact.dll"), pSend);

            if (pReceive == null)
            {
                pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "501FEF6B", "Napaka v komunikaciji s strežnikom.");
                return pResult;
            }

            if (pReceive["LGResponse"] == null)
            {
                pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50212AC4", "Neznan odgovor strežnika.");
                return pResult;
            }

            XmlElement pRoot = pReceive["LGResponse"];
            // On a server refusal the code is written into m_pCardData.m_iErrorCode while
            // pResult.m_iErrorCode stays -1; the mapped message goes to m_sErrorMessage.
            if (pRoot["Error"] != null)
            {
                int iErrorCode = Convert.ToInt32(pRoot["Error"].InnerText);
                pCardInformation.m_iErrorCode = iErrorCode;
                pResult.m_pCardData.m_iErrorCode = iErrorCode;
                if (iErrorCode == 101) { pResult.m_sErrorMessage = "XML error in request content"; }
                else if (iErrorCode == 102) { pResult.m_sErrorMessage = "_Date and/or _Time incorrect"; }
                else if (iErrorCode == 103) { pResult.m_sErrorMessage = "_CheckSum incorrect"; }
                else if (iErrorCode == 104) { pResult.m_sErrorMessage = "_RequestType incorrect"; }
                else if (iErrorCode == 105) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50378CF3", "Koda projekta ne obstaja."); }
                else if (iErrorCode == 106) { pResult.m_sErrorMessage = "Database cannot be opened "; }
                else if (iErrorCode == 107) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50378C81", "Napačna koda."); }
                else if (iErrorCode == 108) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50378C92", "Napačna aktivacijska koda."); }
                else if (iErrorCode == 109) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50378CA2", "Terminal ne obstaja ali pa ni zvezan na organizacijo."); }
                else if (iErrorCode == 110) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50378CAD", "Napačna barkoda."); }
                else if (iErrorCode == 111) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50378CB9", "Napačna številka kartice."); }
                else if (iErrorCode == 112) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50378CC8", "Kartica je blokirana."); }
                else if (iErrorCode == 113) { pResult.m_sErrorMessage = "Id__Customer does not match value in database"; }
                else if (iErrorCode == 114) { pResult.m_sErrorMessage = "Id__Customer is empty but has a value in database"; }
                else if (iErrorCode == 115) { pResult.m_sErrorMessage = "Balance does not match value in database"; }
                else if (iErrorCode == 116) { pResult.m_sErrorMessage = "Balance < 0"; }
                else if (iErrorCode == 117) { pResult.m_sErrorMessage = "Value is < 1 or not an integer value"; }
                else if (iErrorCode == 118) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50212D16", "Na voljo ni dovolj dobroimetja."); }
                else if (iErrorCode == 119) { pResult.m_sErrorMessage = "RequestType 4 not allowed for card type 5"; }
                else if (iErrorCode == 120) { pResult.m_sErrorMessage = "Card type 5 cannot be used at organization "; }
                else if (iErrorCode == 121) { pResult.m_sErrorMessage = "Loyalty reward calculation is not defined in database"; }
                else if (iErrorCode == 122) { pResult.m_sErrorMessage = "SQL error (should not occur) "; }
                else if (iErrorCode == 123) { pResult.m_sErrorMessage = "Transaction does not bring any bonus (input too small to get a bonus)"; }
                else if (iErrorCode == 124) { pResult.m_sErrorMessage = "Error updating transaction data"; }
                else if (iErrorCode == 125) { pResult.m_sErrorMessage = "Error updating card data"; }
                else if (iErrorCode == 126) { pResult.m_sErrorMessage = "Error updating organization data"; }
                else if (iErrorCode == 127) { pResult.m_sErrorMessage = "Error updating terminal data"; }
                else if (iErrorCode == 128) { pResult.m_sErrorMessage = "Error committing transaction to database"; }
                else if (iErrorCode == 129) { pResult.m_sErrorMessage = "Subtracting: Balance < required balance"; }
                else if (iErrorCode == 150) { pResult.m_sErrorMessage = "Unknown error or bad request"; }
                else { pResult.m_sErrorMessage = "Unknown error."; }
                return pResult;
            }

            // A successful reply must carry TRANSACTIONID and BALANCE; a missing element throws
            // and ends in the catch below.
            pResult.m_iTransactionId = Convert.ToInt32(pRoot["TRANSACTIONID"].InnerText);
            pResult.m_iOldBalance = pCardInformation.m_iBalance;
            decimal iTenBase2 = 100;
            // New balance in hundredths from the server, scaled as in CardData: 875 becomes 8.75.
            decimal iBalanceServer = Convert.ToInt32(pRoot["BALANCE"].InnerText);
            decimal iBalanceClient = iBalanceServer / iTenBase2;
            pResult.m_iNewBalance = iBalanceClient;
            pResult.m_iErrorCode = 0;
            pResult.m_bError = false;
            return pResult;
        }
        catch (Exception pException)
        {
            // Only the bare exception text is reported here, whereas CardData puts a translated
            // message in front of it.
            pResult.m_sErrorMessage = pException.Message;
            pResult.m_iErrorCode = -1;
            return pResult;
        }
    }

    /// <summary>
    /// Cancels an earlier transaction by card number and transaction id. It follows the same
    /// request pattern as CardData, with its own table of error codes, and succeeds only when the
    /// reply echoes the same TRANSACTIONID.
    /// </summary>
    public static CLoyaltESystem.TCancellation Cancellation(string sProjectCode, string sProjectPassword, int iCardNumber, int iTransactionId)
    {
        CLoyaltESystem.TCancellation pResult = null;
        try
        {
            pResult = new CLoyaltESystem.TCancellation();
            pResult.m_bError = true;
            pResult.m_iErrorCode = -1;
            pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50211D4A", "Neznana napaka.");

            string sRequestSource = "POSCALRILIN";
            string sRequestType = "1";
            string sDate = String.Format("{0:00}-{1:00}-{2:0000}", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year);
            string sTime = String.Format("{0:00}:{1:00}", DateTime.Now.Hour, DateTime.Now.Minute);
            string sCheckSumInput = sRequestSource + sRequestType + sProjectCode + sProjectPassword + sDate.Replace("-", "") + sTime.Replace(":", "");
            string sCheckSumResult = getCheckNumber(sCheckSumInput);
            XmlDocument pSend = new XmlDocument();
            pSend.LoadXml(
                "<LGRequest>" +
                    "<_RequestSource>" + sRequestSource + "</_RequestSource>" +
                    "<_RequestType>" + sRequestType + "</_RequestType>" +
                    "<_Projectcode>" + sProjectCode + "</_Projectcode>" +
                    "<_Password>" + sProjectPassword + "</_Password>" +
                    "<_Date>" + sDate + "</_Date>" +
                    "<_Time>" + sTime + "</_Time>" +
                    "<_CheckSum>" + sCheckSumResult + "</_CheckSum>" +
                    "<CardNbr>" + iCardNumber + "</CardNbr>" +
                    "<TransactionId>" + iTransactionId + "</TransactionId>" +
                "</LGRequest>"
            );
            XmlDocument pReceive = CLoyaltESystem.Send(Address("/Webservices/CancelTransaction/CancelTransaction.dll"), pSend);

            if (pReceive == null)
            {
                pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "501FEF6B", "Napaka v komunikaciji s strežnikom.");
                return pResult;
            }

            if (pReceive["LGResponse"] == null)
            {
                pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50212AC4", "Neznan odgovor strežnika.");
                return pResult;
            }

            XmlElement pRoot = pReceive["LGResponse"];
            // A refusal keeps the server's number in m_iErrorCode, with codes 101–113 mapped to
            // messages and anything else getting a generic text.
            if (pRoot["Error"] != null)
            {
                int iErrorCode = Convert.ToInt32(pRoot["Error"].InnerText);
                pResult.m_iErrorCode = iErrorCode;
                if (iErrorCode == 101) { pResult.m_sErrorMessage = "XML error in request content "; }
                else if (iErrorCode == 102) { pResult.m_sErrorMessage = "_Date and/or _Time incorrect"; }
                else if (iErrorCode == 103) { pResult.m_sErrorMessage = "_CheckSum incorrect"; }
                else if (iErrorCode == 104) { pResult.m_sErrorMessage = "_RequestType incorrect"; }
                else if (iErrorCode == 105) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50378C4D", "Napačna koda projekta."); }
                else if (iErrorCode == 106) { pResult.m_sErrorMessage = "Database cannot be opened "; }
                else if (iErrorCode == 107) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50378C4B", "Napačna koda."); }
                else if (iErrorCode == 108) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50378C45", "Koda kartice aoi transakcija ne obstaja v bazi."); }
                else if (iErrorCode == 109) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50378C57", "Koda kartice aoi transakcija ne obstaja v bazi."); }
                else if (iErrorCode == 110) { pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50378C64", "Transakcija je bila že stornirana."); }
                else if (iErrorCode == 111) { pResult.m_sErrorMessage = "Error updating transaction table"; }
                else if (iErrorCode == 112) { pResult.m_sErrorMessage = "Error committing data to database"; }
                else if (iErrorCode == 113) { pResult.m_sErrorMessage = "Unknown error or bad request"; }
                else { pResult.m_sErrorMessage = "Unknown error."; }
                return pResult;
            }

            int iTransactionIdReceived = Convert.ToInt32(pRoot["TRANSACTIONID"].InnerText);
            // A reply naming a different transaction counts as a failure with code -1, even though
            // it has no Error element.
            if (iTransactionIdReceived != iTransactionId)
            {
                pResult.m_iErrorCode = -1;
                pResult.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "50212940", "Neznana napaka pri stornaciji transakcije.");
                return pResult;
            }

            pResult.m_bError = false;
            pResult.m_iErrorCode = 0;
            return pResult;
        }
        catch (Exception pException)
        {
            // Exceptions, such as a missing or non-numeric TRANSACTIONID, end here with code -1
            // and the exception text.
            pResult.m_sErrorMessage = pException.Message;
            pResult.m_iErrorCode = -1;
            return pResult;
        }
    }
    #endregion



    #region Events
    /// <summary>
    /// Passed to CardProjectSettings subscribers during a card insertion. They fill in the project
    /// code and password, which OnCardInserted checks against the card and sends to the server.
    /// </summary>
    public class CardProjectSettingsEventArgs : CancelEventArgs
    {
        public string m_sProjectCode = null;
        public string m_sProjectPassword = null;
    }

    /// <summary>
    /// Carries the outcome of a card insertion: every failure sets m_pCardData.m_bError and a
    /// message, and success carries CardDataAsync's result.
    /// </summary>
    public class CardDataEventArgs : EventArgs
    {
        public CLoyaltESystem.TCardData m_pCardData;
    }

    public delegate void CardProjectSettingsEventHandler(object p0, CLoyaltESystem.CardProjectSettingsEventArgs p1);
    public delegate void CardDataEventHandler(object p0, CLoyaltESystem.CardDataEventArgs p1);

    /// <summary>
    /// CardInserted lets subscribers stop the card from being read by setting Cancel; CardRemoved
    /// passes the reader's removal event on.
    /// </summary>
    public static event CancelEventHandler     CardInserted;
    public static event EventHandler           CardRemoved;
    /// <summary>
    /// CardProjectSettings is raised synchronously partway through OnCardInserted and must supply
    /// the project code, since a null code never matches the card. CardDataReceived fires for every
    /// insertion that wasn't cancelled, carrying either data or an error.
    /// </summary>
    public static event CardProjectSettingsEventHandler CardProjectSettings;
    public static event CardDataEventHandler   CardDataReceived;

    /// <summary>
    /// The handler is copied to a local first, so a subscriber removed between the check and the
    /// call cannot turn it into a call on null; the other three raisers follow the same pattern.
    /// </summary>
    protected static void RaiseCardInserted(object pSender, CancelEventArgs pArgs)
    {
        CancelEventHandler pHandler = CardInserted;
        if (pHandler != null) { pHandler(pSender, pArgs); }
    }

    protected static void RaiseCardProjectSettings(object pSender, CLoyaltESystem.CardProjectSettingsEventArgs pArgs)
    {
        CardProjectSettingsEventHandler pHandler = CardProjectSettings;
        if (pHandler != null) { pHandler(pSender, pArgs); }
    }

    protected static void RaiseCardDataReceived(object pSender, CLoyaltESystem.CardDataEventArgs pArgs)
    {
        CardDataEventHandler pHandler = CardDataReceived;
        if (pHandler != null) { pHandler(pSender, pArgs); }
    }

    protected static void RaiseCardRemoved(object pSender, EventArgs pArgs)
    {
        EventHandler pHandler = CardRemoved;
        if (pHandler != null) { pHandler(pSender, pArgs); }
    }

    /// <summary>
    /// Handles the reader's insertion event and RaiseOnCardInserted. It asks CardInserted
    /// subscribers first, then connects, reads the card, checks length and status, compares the
    /// project code with the one subscribers supply, parses the card number and disconnects.
    /// Finally it fetches the data from the server and raises CardDataReceived. Each failure logs a
    /// message and raises CardDataReceived with m_bError true instead of throwing, and every event
    /// is raised with a null sender.
    /// </summary>
    private static void OnCardInserted(object a, EventArgs b)
    {
        try
        {
            string sMessageStart = "CLoyaltESystem: Card inserted.";
            CDebug.Debug(sMessageStart);
            if (m_bLog) { CDebug.Write(sMessageStart); }

            // If any CardInserted subscriber sets Cancel, the handler stops before the card is
            // touched, and no CardDataReceived follows.
            CancelEventArgs pArgsInitial = new CancelEventArgs();
            CLoyaltESystem.RaiseCardInserted(null, pArgsInitial);
            if (pArgsInitial.Cancel)
            {
                string sMessageCancelInitial = "CLoyaltESystem: Card inserted event aborted programmaticaly.";
                CDebug.Debug(sMessageCancelInitial);
                if (m_bLog) { CDebug.Write(sMessageCancelInitial); }
                return;
            }

            // When the connection fails, the reader's m_sLastError gives the reason in the log,
            // and the card is not read.
            if (!m_pSmartCard.Connect())
            {
                string sMessageError = "CLoyaltESystem: Error connecting to card. [" + m_pSmartCard.m_sLastError + "]";
                CDebug.Debug(sMessageError);
                if (m_bLog) { CDebug.Write(sMessageError); }
                CLoyaltESystem.CardDataEventArgs pEventArgs = new CLoyaltESystem.CardDataEventArgs();
                pEventArgs.m_pCardData.m_bError = true;
                pEventArgs.m_pCardData.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "5034EA8C", "Napaka pri povezavi na kartico.");
                CLoyaltESystem.RaiseCardDataReceived(null, pEventArgs);
                return;
            }

            CSmartCard.Response pResponse;
            // The reply's m_sData text is what the fixed offsets below index into.
            pResponse = m_pSmartCard.Transmit(0xFF, 0xB0, 0x00, 0x00, null, 61);
            if (pResponse.m_iStatus == CSmartCard.Response.Error)
            {
                string sMessageError = "CLoyaltESystem: Error transmitting data to card. [" + m_pSmartCard.m_sLastError + "]";
                CDebug.Debug(sMessageError);
                if (m_bLog) { CDebug.Write(sMessageError); }
                CLoyaltESystem.CardDataEventArgs pEventArgs = new CLoyaltESystem.CardDataEventArgs();
                pEventArgs.m_pCardData.m_bError = true;
                pEventArgs.m_pCardData.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "5034EA8C", "Napaka pri branju kartice.");
                CLoyaltESystem.RaiseCardDataReceived(null, pEventArgs);
                return;
            }

            string sData = pResponse.m_sData;
            // At least 126 characters are needed because the status is read from offsets 122–125
            // below.
            if (sData.Length < 126)
            {
                string sMessageError = "CLoyaltESystem: Error reading data from card. Data not length enough. [" + sData + "]";
                CDebug.Debug(sMessageError);
                if (m_bLog) { CDebug.Write(sMessageError); }
                CLoyaltESystem.CardDataEventArgs pEventArgs = new CLoyaltESystem.CardDataEventArgs();
                pEventArgs.m_pCardData.m_bError = true;
                pEventArgs.m_pCardData.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "5034EA8C", "Napaka pri branju kartice.");
                CLoyaltESystem.RaiseCardDataReceived(null, pEventArgs);
                return;
            }

            // Characters 122–125 must read exactly "9000"; anything else is treated as a failed
            // read.
            string sResult = sData.Substring(122, 4);
            if (sResult != "9000")
            {
                string sMessageError = "CLoyaltESystem: Error reading data from card. Expected result [9000], but received [" + sResult + "]. Data [" + sData + "]";
                CDebug.Debug(sMessageError);
                if (m_bLog) { CDebug.Write(sMessageError); }
                CLoyaltESystem.CardDataEventArgs pEventArgs = new CLoyaltESystem.CardDataEventArgs();
                pEventArgs.m_pCardData.m_bError = true;
                pEventArgs.m_pCardData.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "5034EA8C", "Napaka pri branju kartice.");
                CLoyaltESystem.RaiseCardDataReceived(null, pEventArgs);
                return;
            }

            // The project code is the six characters from offset 100, and the card number the six
            // from offset 82.
            string sProjectCodeReceived = sData.Substring(100, 6);
            string sStringCardNumber = sData.Substring(82, 6);            

            CLoyaltESystem.CardProjectSettingsEventArgs pEventArgsProjectSettings = new CLoyaltESystem.CardProjectSettingsEventArgs();
            CLoyaltESystem.RaiseCardProjectSettings(null, pEventArgsProjectSettings);
            // The comparison is exact and case-sensitive; when no subscriber sets m_sProjectCode
            // it is null and never equals the six characters read.
            if (pEventArgsProjectSettings.m_sProjectCode != sProjectCodeReceived)
            {
                string sMessageError = "CLoyaltESystem: Invalid project code read from card. Expected [" + pEventArgsProjectSettings.m_sProjectCode + "], but received [" + sProjectCodeReceived + "]. Data [" + sData + "]";
                CDebug.Debug(sMessageError);
                if (m_bLog) { CDebug.Write(sMessageError); }
                CLoyaltESystem.CardDataEventArgs pEventArgs = new CLoyaltESystem.CardDataEventArgs();
                pEventArgs.m_pCardData.m_bError = true;
                pEventArgs.m_pCardData.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "5034EB06", "Neveljavna koda projekta.");
                CLoyaltESystem.RaiseCardDataReceived(null, pEventArgs);
                return;
            }

            // A non-numeric card number fails Convert.ToInt32 and is reported as a read error; a
            // numeric one such as "001234" becomes 1234.
            int iCardNumber = -1;
            try
            { 
                iCardNumber = Convert.ToInt32(sStringCardNumber); 
            }
            catch (Exception)
            {
                string sMessageError = "CLoyaltESystem: Invalid card number read from card [" + sStringCardNumber + "]. Data [" + sData + "]";
                CDebug.Debug(sMessageError);
                if (m_bLog) { CDebug.Write(sMessageError); }
                CLoyaltESystem.CardDataEventArgs pEventArgs = new CLoyaltESystem.CardDataEventArgs();
                pEventArgs.m_pCardData.m_bError = true;
                pEventArgs.m_pCardData.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "5034EB1F", "Napaka pri branju kartice.");
                CLoyaltESystem.RaiseCardDataReceived(null, pEventArgs);
                return;
            }

            // A failed disconnect is only logged; processing still goes on to the server lookup.
            if (!m_pSmartCard.Disconnect(CSmartCard.DisconnectType.Reset))
            {
                string sMessageError = "CLoyaltESystem: Error disconnecting from card. [" + m_pSmartCard.m_sLastError + "]";
                CDebug.Debug(sMessageError);
                if (m_bLog) { CDebug.Write(sMessageError); }
            }

            string sMessageSuccess = "CLoyaltESystem: Got response from card. Project code [" + sProjectCodeReceived + "] Card number [" + iCardNumber + "] Data [" + sData + "]";
            CDebug.Debug(sMessageSuccess);
            if (m_bLog) { CDebug.Write(sMessageSuccess); }
            
            CLoyaltESystem.CardDataEventArgs pEventArgs2 = new CLoyaltESystem.CardDataEventArgs();

            // Waits up to five seconds for the server while pumping messages; a timeout reaches
            // subscribers as code -5 in the card data.
            CLoyaltESystem.TCardData pCardData = CLoyaltESystem.CardDataAsync(pEventArgsProjectSettings.m_sProjectCode, pEventArgsProjectSettings.m_sProjectPassword, iCardNumber, null);

            pEventArgs2.m_pCardData = pCardData;
            CLoyaltESystem.RaiseCardDataReceived(null, pEventArgs2);
        }
        catch (Exception pException)
        {
            string sMessageError = "CLoyaltESystem: Unknown error. [" + pException.Message + "]";
            CDebug.Debug(sMessageError);
            if (m_bLog) { CDebug.Write(sMessageError); }
            CLoyaltESystem.CardDataEventArgs pEventArgs = new CLoyaltESystem.CardDataEventArgs();
            pEventArgs.m_pCardData.m_bError = true;
            pEventArgs.m_pCardData.m_sErrorMessage = CTranslator.Translate("AOLoyaltESystem" + "_" + "5034ECBA", "Neznana napaka.");
            CLoyaltESystem.RaiseCardDataReceived(null, pEventArgs);
        }
    }

    /// <summary>
    /// Logs the removal and passes it on through CardRemoved; exceptions, including any thrown by
    /// subscribers, are swallowed.
    /// </summary>
    private static void OnCardRemoved(object a, EventArgs b)
    {
        try
        {
            string sMessageStart = "CLoyaltESystem: Card removed.";
            CDebug.Debug(sMessageStart);
            if (m_bLog) { CDebug.Write(sMessageStart); }

            RaiseCardRemoved(null, new System.EventArgs());
        }
        catch (Exception) { }
    }
    #endregion
}
