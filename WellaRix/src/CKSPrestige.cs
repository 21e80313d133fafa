/*
 * Exchanges XML documents with a KS Prestige service over HTTP for cashier requests: the item
 * group list, a card lookup and a payment against a card. CreateDocument builds an empty document
 * with a KS_Prestige root. ItemGroups, Login and Payment each append one request element carrying
 * the cashier's credentials. Send posts the document to an address split into scheme, host and
 * port, and returns the parsed XML reply. ReadAnswer turns the reply element with the request's
 * name into an Answer. Send stores its failure text in the shared static m_sLastError, and callers
 * show it when Send returns null.
 */
using System;
using System.Xml;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.IO;

class CKSPrestige : IDisposable
{
  /// <summary>
  /// Holds the message of the last exception Send caught, shared by every caller. It is only
  /// assigned in Send's catch and never cleared, so after a null result that Send returned without
  /// an exception it still holds an earlier message.
  /// </summary>
  public static string m_sLastError;

    /// <summary>
    /// Filled by ReadAnswer from a single reply element; each scalar field comes from the attribute
    /// with the field's name minus the m_ prefix.
    /// </summary>
    public class Answer
    {
        public Error m_iErrorCode;
		public string m_sErrorMessage;
		public DocumentType m_iDocumentType;
        public string m_sRegisterNumber;
		public string m_sCardNumber;
        public string m_sTitle;
		public string m_sCompanyCipher;
        public string m_sSifraSTRM;
        public string m_sNazivSTRM;
        public CardType m_iCardType;
		public decimal m_iState;
        public Regime m_iRegime;
		public decimal m_iLimit;
		public decimal m_iAvailable;
		/// <summary>
		/// Text of each Message child of the reply element, in document order.
		/// </summary>
		public readonly List<string> m_aMessages = new List<string>();
        public XmlDocument m_pOriginalDocument;
        /// <summary>
        /// Maps each ItemGroup child's sItemGroup to its iRegime; a repeated sItemGroup keeps the
        /// last value, and a missing iRegime gives Unknown.
        /// </summary>
        public readonly Dictionary<string, Regime> m_pItemGroups = new Dictionary<string, Regime>();
    };

    public enum Error
    {
        Successful = 0,
        Error = 1,
    };

	public enum DocumentType
	{
		Receipt = 0,
		PackingList = 1,
		OriginalReceipt = 2,
	};

	public enum CardType
    {
		Normalna = 0,
        SoldetorReprezentancna = 1,
		SoldetorKomitentska = 2,
	};

    public enum Regime
    {
        Unknown = 0,
        Spend = 1,
        Credit = 2,
        SpendAndCredit = 3,
    };

	/// <summary>
	/// Sent as its integer value in Payment's iOffline attribute, so Online is 1 and Offline is 0
	/// on the wire.
	/// </summary>
	public enum Offline
    {
        Online = 1,
        Offline = 0,
    };

    /// <summary>
    /// Sent as its integer value in Payment's iStorno attribute.
    /// </summary>
    public enum Storno
    {
        Normal = 0,
        Storno = 1,
    };

    /// <summary>
    /// One entry becomes one Item child of the Racun request, carrying sItemGroup and iTotal.
    /// </summary>
    public class ItemsRequest
    {
        public string m_sItemGroup;
        public decimal m_iTotal;
    };

    public CKSPrestige()
    {
        string sError;
        try
        {
        }
        catch (Exception err)
        {
            sError = err.Message +
              "(" + err.StackTrace + ")" +
              "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    void ef()
    {
        string sError;
        try
        {
        }
        catch (Exception err)
        {
            sError = err.Message +
              "(" + err.StackTrace + ")" +
              "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Cleanup through ef runs only on the disposing path, which Dispose() takes with true.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Release other references
            ef();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Every request builder indexes pDocument["KS_Prestige"], so the root must keep this name. If
    /// building fails, the error is reported through CDebug and null is returned.
    /// </summary>
    public static XmlDocument CreateDocument()
    {
        XmlDocument pResult = null;
        string sError;

        try
        {
            pResult = new XmlDocument();

            XmlDeclaration xmldecl;
            xmldecl = pResult.CreateXmlDeclaration("1.0", "utf-8", null);
            pResult.AppendChild(xmldecl);

            XmlElement pRoot = pResult.CreateElement("KS_Prestige");
            pResult.AppendChild(pRoot);
        }
        catch (Exception err)
        {
            sError = err.Message +
              "(" + err.StackTrace + ")" +
              "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }

        return pResult;
    }

    public static XmlDocument Send(string sAddress, XmlDocument pDocument, bool bAlert)
    {
        CHttpWebRequest pRequest;
        int i;
        int iPort;
		XmlDocument pResult = null;
		string sError, sErrorMessage;

		try
		{
			string sProtocol = "http";
			iPort = 25000;
			string sIp = "127.0.0.1";

			if (sAddress != null)
			{
				// Izluscimo crko
				int iProtocol = sAddress.IndexOf("://");
				if (iProtocol >= 0)
				{
					sProtocol = sAddress.Substring(0, iProtocol).ToLower();
					// The scheme is lowercased before this check, so "HTTPS" is accepted. Any
					// other scheme returns null without setting m_sLastError.
					if (sProtocol != "http" && sProtocol != "https")
					{
						return null;
					}
					sAddress = sAddress.Remove(0, iProtocol + "://".Length);
				}

				// Izluscimo port
				if (iProtocol >= 0)
				{
					// Finds the first colon after the scheme is removed, so the port text is
					// everything after it.
					i = sAddress.IndexOf(":");
				}
				else
				{
					i = sAddress.IndexOf(":");
				}
				if (i >= 0)
				{
					try
					{
						string sPort = sAddress.Substring(i + 1);
						// The whole remainder must parse as an int. For example, "host:80/" fails,
						// and Send returns null without setting m_sLastError.
						iPort = int.Parse(sPort);
					}
					catch (Exception err)
					{
						return null;
					}
					sAddress = sAddress.Substring(0, i);
				}

				// Izluscimo IP
				sIp = sAddress;
			}

            pRequest = CHttpWebRequest.Create(string.Format("{0}://{1}:{2}/", sProtocol, sIp, iPort));
			pRequest.Method = "POST";
			pRequest.m_iTimeoutConnection = 5000;
			pRequest.m_iTimeoutSendHeaderAndContent = 10000;
			pRequest.m_iTimeoutReceiveOneBuffer = 10000;
			pRequest.ContentType = "text/xml";
            pRequest.Proxy = new WebProxy();
			pRequest.SendChunked = false;
			pRequest.SendGZipEncoded = false;
			pRequest.AcceptGZipEncoding = true;
			pRequest.TransmissionWarranty = true;

            // Send request
			Stream requestStream = pRequest.GetRequestStream();
			// The document is written as UTF-8 to match the declaration from CreateDocument.
			// Closing the XmlTextWriter also closes the request stream, which ends the body before
			// GetResponse.
			XmlTextWriter pWriter = new XmlTextWriter(requestStream, Encoding.UTF8);
			pDocument.Save(pWriter);
			pWriter.Close();

			// Preberi vsebino
			CHttpWebResponse pResponse = pRequest.GetResponse();
			requestStream = pResponse.GetResponseStream();
			char[] aSeparator = new char[] { ';' };
			// Drops media-type parameters, so "text/xml; charset=utf-8" becomes "text/xml". Any
			// other type, compared case-sensitively, leaves pResult null with no error recorded.
			string sType = pResponse.ContentType.Split(aSeparator)[0].Trim();

			// Preveri ce je text/xml
			if (sType == "text/xml")
			{
				// Preberi xml
				XmlReader pTextReader = new XmlTextReader(requestStream);
				XmlDocument pDocument2 = new XmlDocument();
				pDocument2.Load(pTextReader);
				pResult = pDocument2;
			}
			return pResult;
        }
        catch (Exception err)
        {
			// Only the message is kept. With bAlert false, as every caller here passes, nothing is
			// shown at this point and the caller does the reporting.
			sError = err.Message;
			m_sLastError = sError;
			if (bAlert)
			{
				CDebug.Show(sError, CDebug.Error);
			}
        }
        return null;
    }

    /// <summary>
    /// Sends a VrsteArtiklov request with the cashier's credentials and returns the element at
    /// KS_Prestige/VrsteArtiklov/VrsteArtiklov, still attached to the reply document.
    /// </summary>
    public static XmlElement ItemGroups(string sAddress, string sApplication, string sCashierUsername, string sCashierPassword, int iCashierNumber)
    {
        XmlDocument pConsole2Document;
        string sError;
        XmlElement pResult = null;

        try
        {
            pConsole2Document = CreateDocument();
            XmlElement pElement = pConsole2Document["KS_Prestige"].AppendChild(pConsole2Document.CreateElement("VrsteArtiklov")) as XmlElement;
            pElement.SetAttribute("Aplikacija", CXml.ObjToXml(sApplication));
            pElement.SetAttribute("BlagUpo", CXml.ObjToXml(sCashierUsername));
            pElement.SetAttribute("BlagGeslo", CXml.ObjToXml(sCashierPassword));
            pElement.SetAttribute("StBlagajna", CXml.ObjToXml(iCashierNumber));

            // Posljemo
            XmlDocument pResultDocument = Send(sAddress, pConsole2Document, false);
            if (pResultDocument == null)
            {
                CDebug.Show("Napaka pri povezavi na KS Prestige servis." + "\r\n\r\n" +
                    "Opis napake" + ": " + m_sLastError, CDebug.Error);
                return null;
            }
            try
            {
                // If an outer level is missing, the indexer returns null and the next index
                // throws, which returns null silently. If only the innermost level is missing,
                // null comes back without an exception.
                pResult = pResultDocument["KS_Prestige"]["VrsteArtiklov"]["VrsteArtiklov"];
            }
            catch (Exception err)
            {
                return null;
            }
        }
        catch (Exception err)
        {
            sError = err.Message +
              "(" + err.StackTrace + ")" +
              "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }

        return pResult;
    }

    /// <summary>
    /// The request element sName under KS_Prestige with the cashier's credentials (as ItemGroups
    /// sends them) and the card number.
    /// </summary>
    private static XmlElement CreateRequest(XmlDocument pDocument, string sName, string sApplication, string sCashierUsername, string sCashierPassword, int iCashierNumber, string sCardNumber)
    {
        // The card number attribute is literally named sCardNumber, unlike the Slovene names of
        // the credential attributes.
        XmlElement pElement = pDocument["KS_Prestige"].AppendChild(pDocument.CreateElement(sName)) as XmlElement;
        pElement.SetAttribute("Aplikacija", CXml.ObjToXml(sApplication));
        pElement.SetAttribute("BlagUpo", CXml.ObjToXml(sCashierUsername));
        pElement.SetAttribute("BlagGeslo", CXml.ObjToXml(sCashierPassword));
        pElement.SetAttribute("StBlagajna", CXml.ObjToXml(iCashierNumber));
        pElement.SetAttribute("sCardNumber", CXml.ObjToXml(sCardNumber));
        return pElement;
    }

    /// <summary>
    /// The Answer read from the reply's element sName (its attributes named after the Answer's
    /// fields, Message and ItemGroup children); null, with the reason shown, when KS Prestige can't
    /// be reached or its reply has no such element.
    /// </summary>
    private static Answer ReadAnswer(XmlDocument pResultDocument, string sName)
    {
        if (pResultDocument == null)
        {
            CDebug.Show("Napaka pri povezavi na KS Prestige servis." + "\r\n\r\n" +
                "Opis napake" + ": " + m_sLastError, CDebug.Error);
            return null;
        }
        // The root is checked first so a reply without KS_Prestige is reported instead of throwing
        // on the second indexer.
        XmlElement pElement = pResultDocument["KS_Prestige"] == null ? null : pResultDocument["KS_Prestige"][sName];
        if (pElement == null)
        {
            CDebug.Show("Napaka pri povezavi na KS Prestige servis.", CDebug.Error);
            return null;
        }
        Answer pAnswer = new Answer();
        pAnswer.m_pOriginalDocument = pResultDocument;
        // A reply without a readable iErrorCode counts as Error, not Successful. Integers outside
        // the enum pass through the cast unchanged.
        pAnswer.m_iErrorCode = (Error)((CXml.XmlToObj(typeof(int), pElement.GetAttribute("iErrorCode")) as int?) ?? (int)Error.Error);
        pAnswer.m_sErrorMessage = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sErrorMessage")) as string;
        // Missing enum and decimal attributes fall back to 0, so a reply without iLimit reads as a
        // limit of 0 rather than failing.
        pAnswer.m_iDocumentType = (DocumentType)((CXml.XmlToObj(typeof(int), pElement.GetAttribute("iDocumentType")) as int?) ?? 0);
        pAnswer.m_sRegisterNumber = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sRegisterNumber")) as string;
        pAnswer.m_sCardNumber = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sCardNumber")) as string;
        pAnswer.m_sTitle = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string;
        pAnswer.m_sCompanyCipher = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sCompanyCipher")) as string;
        pAnswer.m_sSifraSTRM = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sSifraSTRM")) as string;
        pAnswer.m_sNazivSTRM = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sNazivSTRM")) as string;
        pAnswer.m_iCardType = (CardType)((CXml.XmlToObj(typeof(int), pElement.GetAttribute("iCardType")) as int?) ?? 0);
        pAnswer.m_iState = (CXml.XmlToObj(typeof(decimal), pElement.GetAttribute("iState")) as decimal?) ?? 0;
        pAnswer.m_iRegime = (Regime)((CXml.XmlToObj(typeof(int), pElement.GetAttribute("iRegime")) as int?) ?? 0);
        pAnswer.m_iLimit = (CXml.XmlToObj(typeof(decimal), pElement.GetAttribute("iLimit")) as decimal?) ?? 0;
        pAnswer.m_iAvailable = (CXml.XmlToObj(typeof(decimal), pElement.GetAttribute("iAvailable")) as decimal?) ?? 0;
        // Only element children named Message or ItemGroup are read; text, comments and other
        // elements are skipped.
        foreach (XmlNode pNode in pElement.ChildNodes)
        {
            XmlElement pChild = pNode as XmlElement;
            if (pChild != null && pChild.Name == "Message")
                pAnswer.m_aMessages.Add(pChild.InnerText);
            else if (pChild != null && pChild.Name == "ItemGroup")
                pAnswer.m_pItemGroups[pChild.GetAttribute("sItemGroup")] = (Regime)((CXml.XmlToObj(typeof(int), pChild.GetAttribute("iRegime")) as int?) ?? 0);
        }
        return pAnswer;
    }

    /// <summary>
    /// The customer's card (Kartica): its owner, regime, limit, what is available and the item
    /// groups with their regimes. Null when KS Prestige can't be reached (reported).
    /// </summary>
    public static Answer Login(string sAddress, string sApplication, string sCashierUsername, string sCashierPassword, int iCashierNumber, string sCardNumber)
    {
        string sError;
        try
        {
            XmlDocument pDocument = CreateDocument();
            CreateRequest(pDocument, "Kartica", sApplication, sCashierUsername, sCashierPassword, iCashierNumber, sCardNumber);
            // The reply must contain a Kartica element under KS_Prestige, or ReadAnswer reports a
            // connection error and returns null.
            return ReadAnswer(Send(sAddress, pDocument, false), "Kartica");
        }
        catch (Exception err)
        {
            sError = err.Message +
              "(" + err.StackTrace + ")" +
              "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        return null;
    }

    /// <summary>
    /// A document paid with the card's credit (Racun): the totals per item group (ItemsRequest),
    /// the document's type, storno and offline flags. The answer carries the card's state after
    /// it; null when KS Prestige can't be reached (reported).
    /// </summary>
    public static Answer Payment(string sAddress, string sApplication, string sCashierUsername, string sCashierPassword, int iCashierNumber, string sCardNumber, DocumentType iDocumentType, Storno iStorno, Offline iOffline, List<ItemsRequest> aItems)
    {
        string sError;
        try
        {
            XmlDocument pDocument = CreateDocument();
            XmlElement pElement = CreateRequest(pDocument, "Racun", sApplication, sCashierUsername, sCashierPassword, iCashierNumber, sCardNumber);
            // The enum values are sent as their integers; for example, OriginalReceipt is sent as
            // 2.
            pElement.SetAttribute("iDocumentType", CXml.ObjToXml((int)iDocumentType));
            pElement.SetAttribute("iStorno", CXml.ObjToXml((int)iStorno));
            pElement.SetAttribute("iOffline", CXml.ObjToXml((int)iOffline));
            // Items are written in list order. An empty list sends a Racun with no Item children,
            // and a null list throws into the catch below, which reports it and returns null.
            foreach (ItemsRequest pItem in aItems)
            {
                XmlElement pXmlItem = pElement.AppendChild(pDocument.CreateElement("Item")) as XmlElement;
                pXmlItem.SetAttribute("sItemGroup", CXml.ObjToXml(pItem.m_sItemGroup));
                pXmlItem.SetAttribute("iTotal", CXml.ObjToXml(pItem.m_iTotal));
            }
            // The reply is read from its Racun element, which must match the request's name.
            return ReadAnswer(Send(sAddress, pDocument, false), "Racun");
        }
        catch (Exception err)
        {
            sError = err.Message +
              "(" + err.StackTrace + ")" +
              "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        return null;
    }
}
