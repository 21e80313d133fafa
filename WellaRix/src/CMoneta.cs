/*
 * Wraps a SOAP payment client for paying, looking up, cancelling and reversing transactions. Each
 * public call sends the stored PIN with its arguments to CMonetaSoapClient and takes the first
 * element of the returned object array as an array of XML nodes. It then copies the nodes it
 * recognises, matched by element name, into a new result object of the matching nested type.
 * Errors reported by the server arrive as ErrorCode and ErrorDescription fields on those objects,
 * not as exceptions. Malformed numbers, dates or GUID strings throw from the parse calls. The PIN
 * and the SOAP client are set once in the constructor and shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;

class CMoneta : IDisposable
{
    /// <summary>
    /// Filled by LogIn. Fields whose nodes are absent keep their defaults: m_iPid and m_iErrorCode
    /// stay 0 and the strings stay null.
    /// </summary>
    public class TLogIn
    {
        public int m_iPid = 0;
        public string m_sMid;
        public string m_sCustomName;
        public string m_sName;
        public int m_iErrorCode = 0;
        public string m_sErrorDescription;
    };
    /// <summary>
    /// Filled by GetToken. m_pValidUntil stays DateTime.MinValue, the value of new DateTime(), when
    /// the response has no ValidUntil node.
    /// </summary>
    public class TToken
    {
        public string m_sToken;
        public string m_sTransactionId;
        public DateTime m_pValidUntil = new DateTime();
        public int m_iErrorCode = 0;
        public string m_sErrorDescription;
    };
    public class TTransactionList
    {
        /// <summary>
        /// One entry is made for each Transactions element inside the response's List node. When
        /// the Status node is missing, m_iStatus stays 0, which is not a named Status member.
        /// </summary>
        public class TTransaction
        {
            public string m_sTransactionId;
            public Status m_iStatus;
            public string m_sTokenId;
            public decimal m_iAmount = 0;
            public string m_sReferenceId;
            public string m_sExtReferenceId;
            public DateTime m_pLastAccess = new DateTime();
            public int m_iErrorCode = 0;
            public string m_sErrorDescription;
        };
        /// <summary>
        /// readonly fixes only the list reference. GetTransactionList appends entries to it in the
        /// order the server sends them.
        /// </summary>
        public readonly List<TTransaction> m_aTransactions = new List<TTransaction>();
        public int m_iErrorCode = 0;
        public string m_sErrorDescription;
    };
    /// <summary>
    /// Filled by GetTransactionStatus. When their nodes are absent, the numeric fields stay 0 and
    /// m_pLastAccess stays DateTime.MinValue.
    /// </summary>
    public class TTransactionStatus
    {
        public string m_sTransactionId;
        public Status m_iStatus;
        public string m_sReferenceId;
        public string m_sExtReferenceId;
        public int m_iErrorCode = 0;
        public string m_sErrorDescription;
        public decimal m_iAmount = 0;
        public string m_sVcn;
        public string m_sMpCode;
        public string m_sCardType;
        public int m_iSerialNumber = 0;
        public DateTime m_pLastAccess = new DateTime();
        public string m_sIssuerName;
        public string m_sAcquirerName;
        public int m_iTid = 0;
    };
    /// <summary>
    /// Shared by CancelTransaction and Reverse. m_iStatus keeps the raw integer from the server
    /// instead of a Status value.
    /// </summary>
    public class TTransactionCancellation
    {
        public int m_iStatus;
        public string m_sTransactionId;
        public int m_iErrorCode = 0;
        public string m_sErrorDescription;
    };
    

    /// <summary>
    /// Casting any integer to Status succeeds, so a code not listed here becomes an unnamed enum
    /// value rather than an error.
    /// </summary>
    public enum Status
    {
	Unknown = -1,
	InProgress = 1,
	WaitingForApproval = 2,
	Completed = 3,
	Problematic = 6,
	Canceled = 7,
	Expired = 8,
	ExpiredFailed = 9,
	Created = 11,
	Failed = 13,
	Reversed = 14,
	Confirmed = 15,
	TokenConfirmed = 16,
	// The names the payment window (CWndMoneta) reads the same codes by: a created transaction is
	// prepared and a confirmed token waits for its entry; an expired-and-failed one is not
	// confirmed, and a reversed one is a failure.
	Prepared = Created,
	WaitForApproval = TokenConfirmed,
	NotConfirmed = ExpiredFailed,
	Failure = Reversed,
    };

    public string m_sPin;
    public CCert m_pCert;

    private CMonetaSoapClient m_pSoapClient;
    

    /// <summary>
    /// A null or empty PIN is stored as null, so every call then passes null instead of an empty
    /// string. sCertificate and bTesting go only to the SOAP client, and m_pCert starts as a new
    /// CCert not built from them.
    /// </summary>
    public CMoneta(string sCertificate, string sPin, bool bTesting)
    {
        m_pCert = new CCert();
        if((null != sPin) && (!sPin.Equals("")))
        {
            m_sPin = sPin;
        }
        else
        {
            m_sPin = null;
        }
        m_pSoapClient = new CMonetaSoapClient(sCertificate, bTesting);
    }
    private void ReleaseResources()
    {
    }
    public TLogIn LogIn()
    {
        TLogIn pResult = new TLogIn();
        // The first element of the response must be an XmlNode array. If it is anything else, the
        // as cast yields null and reading aList.Length throws NullReferenceException.
        object[] aResult = m_pSoapClient.LogIn(m_sPin) as object[];
        XmlNode[] aList = aResult[0] as XmlNode[];
        // Nodes are matched by name in any order, and a repeated name overwrites the earlier
        // value. Int32.Parse throws FormatException on non-numeric Pid or ErrorCode text.
        for(int i=0; i<aList.Length; i++)
        {
            if(aList[i].Name == "Pid")
                pResult.m_iPid = Int32.Parse(aList[i].InnerText);
            if(aList[i].Name == "Mid")
                pResult.m_sMid = aList[i].InnerText;
            if(aList[i].Name == "CustomName")
                pResult.m_sCustomName = aList[i].InnerText;
            if(aList[i].Name == "Name")
                pResult.m_sName = aList[i].InnerText;
            if(aList[i].Name == "ErrorCode")
                pResult.m_iErrorCode = Int32.Parse(aList[i].InnerText);
            if(aList[i].Name == "ErrorDescription")
                pResult.m_sErrorDescription = aList[i].InnerText;
        }
        return pResult;
    }
    public TToken GetToken(decimal iValue)
    {
        // The amount is sent as text with two decimals in a fixed culture, plus the currency
        // suffix. For example, 12.5 becomes "12.50 EUR", and N2 rounds extra digits, so 3.456 goes
        // out as "3.46 EUR".
        string sValue = iValue.ToString("N2", new CultureInfo(1033)) + " EUR";
        TToken pResult = new TToken();
        object[] aResult = m_pSoapClient.GetToken(m_sPin, sValue, "", false, 0) as object[];
        XmlNode[] aList = aResult[0] as XmlNode[];
        for(int i=0; i<aList.Length; i++)
        {
            if(aList[i].Name == "Token")
                pResult.m_sToken = aList[i].InnerText;
            if(aList[i].Name == "TransactionId")
                pResult.m_sTransactionId = aList[i].InnerText;
            if(aList[i].Name == "ValidUntil")
            {
                // DateTime.Parse uses the current thread culture, so the ValidUntil text must be
                // in a form that culture accepts. The same holds for LastAccess further down.
                DateTime pValidUntil = DateTime.Parse(aList[i].InnerText);
                pResult.m_pValidUntil = pValidUntil;
            }
            if(aList[i].Name == "ErrorCode")
                pResult.m_iErrorCode = Int32.Parse(aList[i].InnerText);
            if(aList[i].Name == "ErrorDescription")
                pResult.m_sErrorDescription = aList[i].InnerText;
        }
        return pResult;
    }
    public TTransactionList GetTransactionList(DateTime pDateTime)
    {
        TTransactionList pResult = new TTransactionList();
        // The date goes out as day.month.year, with day and month padded to two digits and the
        // year to four. Only the date part of pDateTime is used; its time of day is dropped.
        object[] aResult = m_pSoapClient.GetTransactionList(m_sPin, String.Format("{2:00}.{1:00}.{0:0000}", pDateTime.Year, pDateTime.Month, pDateTime.Day)) as object[];
        XmlNode[] aList = aResult[0] as XmlNode[];
        for(int i = 0; i < aList.Length; i++)
        {
            if(aList[i].Name == "ErrorCode")
                pResult.m_iErrorCode = Int32.Parse(aList[i].InnerText);
            if(aList[i].Name == "ErrorDescription")
                pResult.m_sErrorDescription = aList[i].InnerText;
            // Only the List node holds transactions. Each of its children named Transactions
            // yields one entry, and any other children are skipped.
            if(aList[i].Name == "List")
            {
                XmlElement pList = aList[i] as XmlElement;
                for(int j = 0; j < pList.ChildNodes.Count; j++)
                {
                    if (pList.ChildNodes[j].Name != "Transactions")
                        continue;
                    XmlNode pTransaction = pList.ChildNodes[j];
                    TTransactionList.TTransaction pData = new TTransactionList.TTransaction();
                    for(int k = 0; k < pTransaction.ChildNodes.Count; k++)
                    {
                        string sNodeName = pTransaction.ChildNodes[k].Name;
                        string sNodeValue = pTransaction.ChildNodes[k].InnerText;
                        if (sNodeName == "TransactionId")
                            pData.m_sTransactionId = sNodeValue;
                        else if(sNodeName == "TokenId")
                            pData.m_sTokenId = sNodeValue;
                        else if(sNodeName == "ReferenceId")
                            pData.m_sReferenceId = sNodeValue;
                        else if(sNodeName == "ExtReferenceId")
                            pData.m_sExtReferenceId = sNodeValue;
                        else if(sNodeName == "Amount")
                        {
                            // Amount text is a number, a space and a currency, e.g. "12.50 EUR".
                            // Only the part before the first space is parsed, with en-US rules,
                            // which gives 12.50.
                            string[] aParts = sNodeValue.Split(' ');
                            decimal iAmount = decimal.Parse(aParts[0], new CultureInfo("en-US"));
                            pData.m_iAmount = iAmount;
                        }
                        else if(sNodeName == "LastAccess")
                        {
                            DateTime pLastAccess = DateTime.Parse(sNodeValue);
                            pData.m_pLastAccess = pLastAccess;
                        }
                        else if (sNodeName == "ErrorCode")
                            pData.m_iErrorCode = Int32.Parse(sNodeValue);
                        else if (sNodeName == "Status")
                            pData.m_iStatus = (Status) Int32.Parse(sNodeValue);
                    }
                    // The entry is added even if none of its child nodes matched, and then every
                    // field keeps its default.
                    pResult.m_aTransactions.Add(pData);
                }
            }
        }
        return pResult;
    }

    public TTransactionStatus GetTransactionStatus(string sTransactionId)
    {
        TTransactionStatus pResult = new TTransactionStatus();
        // The id must be a valid GUID string. Otherwise the Guid constructor throws
        // FormatException before any request is sent.
        Guid pTransactionId = new Guid(sTransactionId);
        object[] aResult = m_pSoapClient.GetTransactionStatus(m_sPin, pTransactionId) as object[];
        XmlNode[] aList = aResult[0] as XmlNode[];
        // Unlike LogIn and GetToken, the names are tested in one else-if chain, so only names that
        // match nothing reach the final branch.
        for(int i=0; i<aList.Length; i++)
        {
            if(aList[i].Name == "Status")
                pResult.m_iStatus = (Status) Int32.Parse(aList[i].InnerText);
            else if(aList[i].Name == "TransactionId")
                pResult.m_sTransactionId = aList[i].InnerText;
            else if(aList[i].Name == "ReferenceId")
                pResult.m_sReferenceId = aList[i].InnerText;
            else if(aList[i].Name == "ExtReferenceId")
                pResult.m_sExtReferenceId = aList[i].InnerText;
            else if(aList[i].Name == "ErrorCode")
                pResult.m_iErrorCode = Int32.Parse(aList[i].InnerText);
            else if(aList[i].Name == "ErrorDescription")
                pResult.m_sErrorDescription = aList[i].InnerText;
            else if(aList[i].Name == "Amount")
            {
                // Same amount format as in GetTransactionList: the currency after the space is
                // dropped and the number is parsed with en-US rules.
                string[] aParts = aList[i].InnerText.Split(' ');
                decimal iAmount = decimal.Parse(aParts[0], new CultureInfo("en-US"));
                pResult.m_iAmount = iAmount;
            }
            else if(aList[i].Name == "VCN")
                pResult.m_sVcn = aList[i].InnerText;
            else if(aList[i].Name == "MPCode")
                pResult.m_sMpCode = aList[i].InnerText;
            else if(aList[i].Name == "CardType")
                pResult.m_sCardType = aList[i].InnerText;
            else if(aList[i].Name == "SerialNumber")
                pResult.m_iSerialNumber = Int32.Parse(aList[i].InnerText);
            else if(aList[i].Name == "LastAccess")
            {
                DateTime pLastAccess = DateTime.Parse(aList[i].InnerText);
                pResult.m_pLastAccess = pLastAccess;
            }
            else if(aList[i].Name == "IssuerName")
                pResult.m_sIssuerName = aList[i].InnerText;
            else if(aList[i].Name == "AcquirerName")
                pResult.m_sAcquirerName = aList[i].InnerText;
            else if(aList[i].Name == "TID")
                pResult.m_iTid = Int32.Parse(aList[i].InnerText);
            else
            {
                // Unmatched names are passed to CDebug.Debug with the node name and otherwise
                // ignored. Because of this, an extra field in the response does not stop the
                // parse.
                CDebug.Debug("CMoneta: Unknown node received from server [" + aList[i].Name + "]");
            }
        }
        return pResult;
    }

    public TTransactionCancellation CancelTransaction(string sTransactionId)
    {
        TTransactionCancellation pResult = new TTransactionCancellation();
        // Same GUID requirement as in GetTransactionStatus: an invalid id throws here, before the
        // cancel request goes out.
        Guid pTransactionId = new Guid(sTransactionId);
        object[] aResult = m_pSoapClient.CancelTransaction(m_sPin, pTransactionId) as object[];
        XmlNode[] aList = aResult[0] as XmlNode[];
        for(int i=0; i<aList.Length; i++)
        {
            if(aList[i].Name == "Status")
                pResult.m_iStatus = Int32.Parse(aList[i].InnerText);
            if(aList[i].Name == "TransactionId")
                pResult.m_sTransactionId = aList[i].InnerText;
            if(aList[i].Name == "ErrorCode")
                pResult.m_iErrorCode = Int32.Parse(aList[i].InnerText);
            if(aList[i].Name == "ErrorDescription")
                pResult.m_sErrorDescription = aList[i].InnerText;
        }
        return pResult;
    }

    /// <summary>
    /// Sends sReferenceId unchanged, so no GUID check happens locally. The result reuses
    /// TTransactionCancellation and is read node by node exactly as in CancelTransaction.
    /// </summary>
    public TTransactionCancellation Reverse(string sReferenceId)
    {
        TTransactionCancellation pResult = new TTransactionCancellation();
        object[] aResult = m_pSoapClient.Reverse(m_sPin, sReferenceId) as object[];
        XmlNode[] aList = aResult[0] as XmlNode[];
        for(int i = 0; i < aList.Length; i++)
        {
            if(aList[i].Name == "Status")
                pResult.m_iStatus = Int32.Parse(aList[i].InnerText);
            if(aList[i].Name == "TransactionId")
                pResult.m_sTransactionId = aList[i].InnerText;
            if(aList[i].Name == "ErrorCode")
                pResult.m_iErrorCode = Int32.Parse(aList[i].InnerText);
            if(aList[i].Name == "ErrorDescription")
                pResult.m_sErrorDescription = aList[i].InnerText;
        }
        return pResult;
    }

    public void Dispose()
    {
        // Runs the dispose path with bDisposing true, then suppresses finalization. CMoneta
        // declares no finalizer, so the suppress call only matters for a subclass that adds one.
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Overridable by subclasses. ReleaseResources runs only on the explicit Dispose path, where
    /// bDisposing is true.
    /// </summary>
    protected virtual void Dispose(bool bDisposing)
    {
        if(bDisposing)
        {
            ReleaseResources();
        }
    }
}
