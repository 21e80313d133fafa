/*
 * Builds XML requests for Relax Prestige, posts them over HTTP or HTTPS and turns the XML reply
 * into Answer and CreditItem objects. CustomersCredit asks CreateDocument for a document with a
 * Relax_Prestige root and adds its request element with attributes. Send then parses the address,
 * posts the document and returns the reply document or null. CustomersCredit reads the matching
 * element of the reply into an Answer. Exceptions that reach an outer catch are passed as one text
 * report to four CDebug calls, and the method then returns null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

class CRelaxPrestige : IDisposable
{
    public CRelaxPrestige()
    {
        string sStack;

        try
        {
        }
        catch (Exception pException)
        {
            sStack = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStack);
            CDebug.Write(sStack);

            CDebug.SendMail("Debug report", sStack);

            CDebug.Show(sStack, CDebug.Error);
        }
    }

    /// <summary>
    /// Successful is 0, so an Answer whose code is never set reads as Successful.
    /// </summary>
    public enum Error
    {
        Error = 1,
        Successful = 0,
    }

    /// <summary>
    /// The result of one CustomersCredit call, filled from the reply's CustomersCredit element and
    /// its CreditItem children.
    /// </summary>
    public class Answer
    {
        public Error m_iErrorCode;
        public string m_sErrorMessage;
        public List<CreditItem> m_aCreditItems;
        public XmlDocument m_pOriginalDocument;
        /// <summary>
        /// The customer and partner ids are boxed values, so null stands for no value rather than
        /// zero.
        /// </summary>
        public ValueType m_iCustomer1;
        public ValueType m_iCustomer2;
        public ValueType m_iPartner;
        public string m_sCustomerCipher;
        public string m_sCustomerTitle;
    }

    /// <summary>
    /// One CreditItem element of a reply; numeric fields left unread become 0, and bool fields
    /// become false.
    /// </summary>
    public class CreditItem
    {
        public int m_iCreditId;
        public int m_iItem;
        public decimal m_iAmount;
        public decimal m_iValue;
        public decimal m_iDiscount;
        public ValueType m_pExpirity;
        public bool m_bPayed;
        public bool m_bDecimal;
        public bool m_bValueItem;
        public string m_sTitle;
        /// <summary>
        /// The reference is fixed, so its entries are added and removed in place.
        /// </summary>
        public readonly Dictionary<int, bool> m_pAllowedItems = new Dictionary<int, bool>();
    }

    public class TransactionItem
    {
        public int m_iCreditId;
        public int m_iItem;
        public decimal m_iAmount;
    }

    public class Document
    {
        public int m_iCreditId;
        public int m_iComputer;
        public int m_iSequence;
    }

    private void ReleaseResources()
    {
        string sStack;

        try
        {
        }
        catch (Exception pException)
        {
            sStack = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStack);
            CDebug.Write(sStack);

            CDebug.SendMail("Debug report", sStack);

            CDebug.Show(sStack, CDebug.Error);
        }
    }

    /// <summary>
    /// Every request is appended under this Relax_Prestige root, and replies are looked up under
    /// the same root name. If a step fails after the XmlDocument exists, the partly built document
    /// is still returned.
    /// </summary>
    public static XmlDocument CreateDocument()
    {
        XmlDocument pDocument = null;
        string sStack;

        try
        {
            pDocument = new XmlDocument();
            XmlElement p;
            XmlDeclaration pDeclaration = pDocument.CreateXmlDeclaration("1.0", "utf-8", null);
            pDocument.AppendChild(pDeclaration);

            p = pDocument.CreateElement("Relax_Prestige");
            pDocument.AppendChild(p);
        }
        catch (Exception pException)
        {
            sStack = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStack);
            CDebug.Write(sStack);

            CDebug.SendMail("Debug report", sStack);

            CDebug.Show(sStack, CDebug.Error);
        }
        return pDocument;
    }

    /// <summary>
    /// Posts the document and returns the parsed XML reply. It returns null for a scheme other than
    /// http or https, an unreadable port, any send or parse failure, or a reply that is not
    /// text/xml. Only errors outside the inner handlers are logged, mailed and shown.
    /// </summary>
    public static XmlDocument Send(string sAddress, XmlDocument pDocument)
    {
        CHttpWebRequest pRequest;
        XmlDocument pResult;
        string sStack;
        int iPos;

        try
        {
            int iPortPos;
            // These defaults hold when sAddress is null, and the scheme and port defaults hold for
            // any part the address leaves out.
            string sScheme = "http";
            string sHost = "127.0.0.1";
            int iPort = 23000;

            if (sAddress != null)
            {
                iPos = sAddress.IndexOf("://");

                if (iPos >= 0)
                {
                    sScheme = sAddress.Substring(0, iPos).ToLower();

                    if (sScheme != "http" && sScheme != "https")
                    {
                        // A scheme such as "ftp" ends the call before any request is built.
                        return null;
                    }
                    sAddress = sAddress.Remove(0, iPos + "://".Length);
                }
                if (iPos >= 0)
                {
                    iPortPos = sAddress.IndexOf(":", 0);
                }
                else
                {
                    iPortPos = sAddress.IndexOf(":");
                }
                if (iPortPos >= 0)
                {
                    try
                    {
                        // Everything after the first colon must be an integer. For "host:8080" the
                        // port is 8080, but "host:80/x" fails to parse and the method returns
                        // null.
                        string t = sAddress.Substring(iPortPos + 1);

                        iPort = int.Parse(t);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                    // For "h:443" the host becomes "h" and the port 443; with no colon, the whole
                    // remainder is the host and the default port stays.
                    sAddress = sAddress.Substring(0, iPortPos);
                }
                sHost = sAddress;
            }

            pRequest = CHttpWebRequest.Create(String.Format("{0}://{1}:{2}/", sScheme, sHost, iPort));
            pRequest.Method = "POST";
            pRequest.m_iTimeoutConnection = 5000;
            pRequest.m_iTimeoutSendHeaderAndContent = 10000;
            pRequest.m_iTimeoutReceiveOneBuffer = 10000;
            pRequest.ContentType = "text/xml";
            // An empty WebProxy carries no proxy address.
            pRequest.Proxy = new System.Net.WebProxy();
            pRequest.SendChunked = false;
            pRequest.SendGZipEncoded = false;
            pRequest.AcceptGZipEncoding = true;
            pRequest.TransmissionWarranty = false;

            try
            {
                // The body must be fully written and the writer closed before GetResponse, or the
                // request would go out incomplete.
                XmlTextWriter pSaveHandler = new XmlTextWriter(pRequest.GetRequestStream(), Encoding.UTF8);
                pDocument.Save(pSaveHandler);
                pSaveHandler.Close();

                // A failure while writing the body, connecting or reading the reply is caught
                // below and gives null with no report.
                CHttpWebResponse pResponse = pRequest.GetResponse();
                System.IO.Stream pInputStream = pResponse.GetResponseStream();
                try
                {
                    char[] delimiters = { ';' };
                    // Parameters are dropped before the comparison, so "text/xml; charset=utf-8"
                    // becomes "text/xml".
                    string sContentType = pResponse.ContentType.Split(delimiters)[0].Trim();
                    // A reply of any other content type leaves the try without returning and
                    // reaches the null return at the end.
                    if (sContentType == "text/xml")
                    {
                        XmlTextReader pReader = new XmlTextReader(pInputStream);
                        // With no resolver, the reader fetches nothing the reply references, such as
                        // an external DTD.
                        pReader.XmlResolver = null;
                        try
                        {
                            XmlDocument pDocumentResult = new XmlDocument();
                            pDocumentResult.Load(pReader);
                            return pDocumentResult;
                        }
                        catch (Exception)
                        {
                            // A reply that is not well-formed XML gives null with no report.
                            return null;
                        }
                        finally
                        {
                            // Runs after both the return of the document and the return of null,
                            // so the reader is closed on each path.
                            pReader.Close();
                        }
                    }
                }
                finally
                {
                    // A finally block runs on return, so the stream and response are released even
                    // when a document was returned above.
                    pInputStream.Close();
                    pResponse.Dispose();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        catch (Exception pException)
        {
            // The report holds the message, the exception trace in parentheses, and then the
            // current call stack.
            sStack = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStack);
            CDebug.Write(sStack);

            CDebug.SendMail("Debug report", sStack);

            CDebug.Show(sStack, CDebug.Error);
        }
        // Reached after a non-XML reply or after the outer catch has reported an error.
        pResult = null;
        return pResult;
    }

    /// <summary>
    /// Resources are released only when Dispose is called explicitly.
    /// </summary>
    protected virtual void Dispose(bool bExplicit)
    {
        // A virtual override can add its own release steps and call this one for ReleaseResources.
        if (bExplicit)
        {
            ReleaseResources();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The customer's credit (CustomersCredit) for the customer's ids: its credit items with the
    /// items each may be used for. Null when Relax Prestige can't be reached; an Answer with the
    /// error code and message when it refused.
    /// </summary>
    public static Answer CustomersCredit(string sAddress, string sApplication, string sCashierUsername, string sCashierPassword, ValueType iCashierNumber, ValueType iCustomer1, ValueType iCustomer2)
    {
        string sStack;

        try
        {
            // If CreateDocument gives back null, the next line throws; the catch below reports it
            // and the method returns null.
            XmlDocument pDocument = CreateDocument();
            XmlElement pElement = pDocument["Relax_Prestige"].AppendChild(pDocument.CreateElement("CustomersCredit")) as XmlElement;
            // The attribute names are what the server receives, so renaming one changes the
            // request.
            pElement.SetAttribute("Aplikacija", CXml.ObjToXml(sApplication));
            pElement.SetAttribute("BlagUpo", CXml.ObjToXml(sCashierUsername));
            pElement.SetAttribute("BlagGeslo", CXml.ObjToXml(sCashierPassword));
            pElement.SetAttribute("StBlagajna", CXml.ObjToXml(iCashierNumber));
            pElement.SetAttribute("iCustomer1", CXml.ObjToXml(iCustomer1));
            pElement.SetAttribute("iCustomer2", CXml.ObjToXml(iCustomer2));

            XmlDocument pResult = Send(sAddress, pDocument);
            // Null means no reply, no root or no CustomersCredit element, and all three make the
            // method return null.
            XmlElement pXmlAnswer = pResult == null || pResult["Relax_Prestige"] == null ? null : pResult["Relax_Prestige"]["CustomersCredit"];
            if (pXmlAnswer == null)
            {
                return null;
            }
            Answer pAnswer = new Answer();
            // The whole reply is kept, so callers can read attributes this method does not map.
            pAnswer.m_pOriginalDocument = pResult;
            // When the conversion yields no int, the code falls back to Error, so a reply without
            // a readable code is not taken as Successful.
            pAnswer.m_iErrorCode = (Error)((CXml.XmlToObj(typeof(int), pXmlAnswer.GetAttribute("iErrorCode")) as int?) ?? (int)Error.Error);
            pAnswer.m_sErrorMessage = CXml.XmlToObj(typeof(string), pXmlAnswer.GetAttribute("sErrorMessage")) as string;
            // The customer ids are copied from the arguments, not read from the reply.
            pAnswer.m_iCustomer1 = iCustomer1;
            pAnswer.m_iCustomer2 = iCustomer2;
            // The partner stays null when the attribute yields no int.
            pAnswer.m_iPartner = CXml.XmlToObj(typeof(int), pXmlAnswer.GetAttribute("iPartner")) as ValueType;
            pAnswer.m_sCustomerCipher = CXml.XmlToObj(typeof(string), pXmlAnswer.GetAttribute("sCustomerCipher")) as string;
            pAnswer.m_sCustomerTitle = CXml.XmlToObj(typeof(string), pXmlAnswer.GetAttribute("sCustomerTitle")) as string;
            pAnswer.m_aCreditItems = new List<CreditItem>();
            // SelectNodes("CreditItem") matches only direct child elements of that name, in
            // document order, so the cast to XmlElement holds for each node.
            foreach (XmlNode pNode in pXmlAnswer.SelectNodes("CreditItem"))
            {
                XmlElement pXmlItem = (XmlElement)pNode;
                CreditItem pItem = new CreditItem();
                pItem.m_iCreditId = (CXml.XmlToObj(typeof(int), pXmlItem.GetAttribute("iCreditId")) as int?) ?? 0;
                pItem.m_iItem = (CXml.XmlToObj(typeof(int), pXmlItem.GetAttribute("iItem")) as int?) ?? 0;
                pItem.m_iAmount = (CXml.XmlToObj(typeof(decimal), pXmlItem.GetAttribute("iAmount")) as decimal?) ?? 0;
                pItem.m_iValue = (CXml.XmlToObj(typeof(decimal), pXmlItem.GetAttribute("iValue")) as decimal?) ?? 0;
                pItem.m_iDiscount = (CXml.XmlToObj(typeof(decimal), pXmlItem.GetAttribute("iDiscount")) as decimal?) ?? 0;
                // The expiry stays null unless the conversion gives a DateTime.
                pItem.m_pExpirity = CXml.XmlToObj(typeof(DateTime), pXmlItem.GetAttribute("pExpirity")) as ValueType;
                // Only a converted true sets the flag, so a missing or unreadable value gives
                // false.
                pItem.m_bPayed = CXml.XmlToObj(typeof(bool), pXmlItem.GetAttribute("bPayed")) as bool? == true;
                pItem.m_bDecimal = CXml.XmlToObj(typeof(bool), pXmlItem.GetAttribute("bDecimal")) as bool? == true;
                pItem.m_bValueItem = CXml.XmlToObj(typeof(bool), pXmlItem.GetAttribute("bValueItem")) as bool? == true;
                pItem.m_sTitle = CXml.XmlToObj(typeof(string), pXmlItem.GetAttribute("sTitle")) as string;
                // Allowed item ids become dictionary keys, so a repeated id is stored once. An
                // entry whose iItem gives no int is skipped.
                foreach (XmlNode pAllowed in pXmlItem.SelectNodes("AllowedItem"))
                {
                    int? iAllowed = CXml.XmlToObj(typeof(int), ((XmlElement)pAllowed).GetAttribute("iItem")) as int?;
                    if (iAllowed != null)
                    {
                        pItem.m_pAllowedItems[iAllowed.Value] = true;
                    }
                }
                pAnswer.m_aCreditItems.Add(pItem);
            }
            return pAnswer;
        }
        catch (Exception pException)
        {
            // An exception thrown while building the request or reading the reply is reported
            // here, and the method returns null. A refused request still returns an Answer,
            // because the server's refusal arrives as an error code in the reply.
            sStack = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStack);
            CDebug.Write(sStack);

            CDebug.SendMail("Debug report", sStack);

            CDebug.Show(sStack, CDebug.Error);
        }
        return null;
    }
}
