/*
 * Cancels a numeric barcode in external access-control systems by sending an XML request over TCP
 * and checking the error code in the XML reply. The outer StornoBarcode reads each system's
 * options, sets m_bLog and calls CGantner.StornoBarcode or CMetra.StornoBarcode. Each of those
 * builds the request for its protocol and passes it to its own Send. Each Send keeps one static
 * stream per class, reused while calls come within 10 seconds. It writes the request as ASCII and
 * reads the reply byte by byte up to the closing tag of the root element. Every failure leaves its
 * reason in the shared m_sLastError.
 */
using System;
using System.Data;
using System.Text;
using System.Runtime.InteropServices;
internal partial class CAccessControl
{
    public class TEntry
    {
        public string m_sCipher;

        /// <summary>
        /// Typed ValueType so it can be null or hold a boxed value; reading it needs a cast, as
        /// Send does with m_pNetworkStreamLastUsed.
        /// </summary>
        public ValueType m_pDateFrom;

        public ValueType m_pDateTo;
    }

    public partial class CMetra
    {
        /// <summary>
        /// One stream shared by every CMetra call: opened on demand in Send, reused across calls,
        /// and dropped after idling or after any exception.
        /// </summary>
        private static System.Net.Sockets.NetworkStream m_pNetworkStream;

        /// <summary>
        /// Boxed DateTime of the latest Send, or null before the first connection and after an
        /// exception; null forces a new connection on the next Send.
        /// </summary>
        private static ValueType m_pNetworkStreamLastUsed;

        /// <summary>
        /// Returns true only when the reply carries errorcode 0; a non-numeric code fails before
        /// any connection is opened.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool StornoBarcode(string sAddress, string sBarcode)
        {
            string sMessage;
            try
            {
                if (!CValidators.IsInteger(sBarcode, false))
                {
                    m_sLastError = "Code is not numeric.";
                    return false;
                }

                StringBuilder stringBuilder = new StringBuilder();
                // The card element carries TranslateCard(sBarcode), not the raw barcode; header
                // name and version are fixed.
                stringBuilder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><package><header><name>TicketsErase</name><version>1.0</version></header><parameters><card>" + TranslateCard(sBarcode) + "</card></parameters><userdata>xyz</userdata></package>");
                int iErrorCode = -1;
                // With bReadResponse true, every null return from Send has already set
                // m_sLastError, so nothing more is set here.
                System.Xml.XmlDocument xmlDocument = Send(sAddress, stringBuilder.ToString(), ref iErrorCode, true);
                if (xmlDocument == null || iErrorCode != 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged to the debug output and the debug file and mailed,
                // with both the exception's stack trace and the current one.
                sMessage = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                m_sLastError = ex.Message;
                return false;
            }
        }

        private static string TranslateCard(string sBarcode)
        {
            // Fixed 8-character prefix followed by sBarcode as formatted by CFormat.Format with
            // alignment CFormat.Right, fill "0" and width 28.
            string sCard = "00090011" + CFormat.Format(sBarcode, CFormat.Right, "0", 28);
            return sCard;
        }

        /// <summary>
        /// Same connection handling as CGantner.Send, on the Metra port 6771 when the address has
        /// no ":port" part. The reply is a package like the request, read up to its closing
        /// </package> tag, with package/result/errorcode (0 = done) and errormessage.
        /// </summary>
        private static System.Xml.XmlDocument Send(string sAddress, string sRequest, ref int iErrorCode, [MarshalAs(UnmanagedType.U1)] bool bReadResponse)
        {
            string sMessage;
            try
            {
                // A stream idle for more than 10 seconds is closed, which also closes its socket,
                // and a new connection is made.
                if (m_pNetworkStreamLastUsed == null || (DateTime.Now - (DateTime)m_pNetworkStreamLastUsed).TotalSeconds > 10.0)
                {
                    if (m_pNetworkStream != null)
                    {
                        m_pNetworkStream.Close();
                    }

                    m_pNetworkStream = null;
                }

                if (m_pNetworkStream == null)
                {
                    // The address is only checked, split and used when a new connection is needed;
                    // while a stream is open sAddress is ignored, so a changed address takes
                    // effect only after the idle timeout or an error.
                    if (sAddress == null || sAddress.Equals(""))
                    {
                        m_sLastError = "Address not set.";
                        return null;
                    }

                    // Address is "host" or "host:port": "host:7000" connects to port 7000, "host"
                    // alone to 6771. A non-numeric port makes int.Parse throw, handled by the
                    // general catch below.
                    string[] aParts = sAddress.Split(new char[1] { ':' });
                    int port = 6771;
                    if (aParts.Length >= 2)
                    {
                        port = int.Parse(aParts[1]);
                    }

                    System.Net.Sockets.TcpClient tcpClient = new System.Net.Sockets.TcpClient();
                    tcpClient.Connect(aParts[0], port);
                    m_pNetworkStream = tcpClient.GetStream();
                    // A ReadByte that waits more than 5000 ms throws an IOException, which the
                    // general catch handles by dropping the stream.
                    m_pNetworkStream.ReadTimeout = 5000;
                }

                // Stamped before writing, so the 10-second window runs from the start of the
                // latest Send.
                m_pNetworkStreamLastUsed = DateTime.Now;
                // A null or empty request sends nothing but can still read a reply.
                if (sRequest != null && !sRequest.Equals(""))
                {
                    if (m_bLog)
                    {
                        sMessage = "CAccessControl: Sending request [" + sRequest + "]";
                        CDebug.Debug(sMessage);
                        CDebug.Write(sMessage);
                    }

                    // ASCII encoding turns any non-ASCII character into '?'.
                    byte[] bytes = System.Text.Encoding.ASCII.GetBytes(sRequest);
                    m_pNetworkStream.Write(bytes, 0, bytes.Length);
                }

                // Without a reply, null is returned and iErrorCode and m_sLastError are left
                // untouched.
                if (!bReadResponse)
                {
                    return null;
                }

                // Bytes are read one at a time until the closing </package> tag or end of stream.
                StringBuilder stringBuilder = new StringBuilder();
                // stringBuilder2 holds the tag name after "</" and is dropped as soon as it stops
                // being a prefix of sEndOfResponse. For "</result>" the 'r' already fails and
                // tracking stops. For "</package>" it reaches "package", and the '>' ends the loop
                // with that '>' already in stringBuilder.
                StringBuilder stringBuilder2 = null;
                char cPrevChar = '\0';
                string sEndOfResponse = "package";
                while (true)
                {
                    int iByte = m_pNetworkStream.ReadByte();
                    // End of stream also ends the read; a reply cut short then fails in LoadXml
                    // and goes to the general catch.
                    if (iByte == -1)
                    {
                        break;
                    }

                    // Each byte becomes one char, so bytes above 127 are not decoded as UTF-8.
                    char cChar = (char)iByte;
                    stringBuilder.Append(cChar);
                    if (cChar == '/' && cPrevChar == '<')
                    {
                        stringBuilder2 = new StringBuilder();
                    }
                    else if (cChar == '>')
                    {
                        if (stringBuilder2 != null && stringBuilder2.ToString() == sEndOfResponse)
                        {
                            break;
                        }

                        stringBuilder2 = null;
                    }
                    else if (stringBuilder2 != null)
                    {
                        stringBuilder2.Append(cChar);
                        if (!sEndOfResponse.StartsWith(stringBuilder2.ToString()))
                        {
                            stringBuilder2 = null;
                        }
                    }

                    cPrevChar = cChar;
                }

                string sResponse = stringBuilder.ToString();
                if (m_bLog)
                {
                    sMessage = "CAccessControl: Received response [" + sResponse + "]";
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                }

                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.LoadXml(sResponse);
                // A missing package, result or errorcode element makes the indexer return null and
                // the InnerText access throw, which the general catch handles.
                iErrorCode = int.Parse(xmlDocument["package"]["result"]["errorcode"].InnerText);
                if (iErrorCode != 0)
                {
                    m_sLastError = xmlDocument["package"]["result"]["errormessage"].InnerText;
                    return null;
                }

                return xmlDocument;
            }
            catch (System.Net.Sockets.SocketException ex2)
            {
                m_pNetworkStream = null;
                m_pNetworkStreamLastUsed = null;
                m_sLastError = ex2.Message;
                return null;
            }
            catch (Exception ex)
            {
                m_pNetworkStream = null;
                m_pNetworkStreamLastUsed = null;
                sMessage = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                m_sLastError = ex.Message;
                return null;
            }
        }
    }

    /// <summary>
    /// Gantner variant of the same exchange: a gatwriter clearcard request, default port 33061, and
    /// a reply closed by &lt;/gatwriter&gt; whose gatwriter/response/errorcode is 0 on success.
    /// </summary>
    public class CGantner
    {
        /// <summary>
        /// Separate from the CMetra statics, so each system keeps its own connection and idle
        /// timer.
        /// </summary>
        private static System.Net.Sockets.NetworkStream m_pNetworkStream;

        private static ValueType m_pNetworkStreamLastUsed;

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool StornoBarcode(string sAddress, string sBarcode)
        {
            string sMessage;
            try
            {
                if (!CValidators.IsInteger(sBarcode, false))
                {
                    m_sLastError = "Code is not numeric.";
                    return false;
                }

                StringBuilder stringBuilder = new StringBuilder();
                // sBarcode goes into uid unchanged; it has already passed the numeric check.
                stringBuilder.Append("<gatwriter><request id=\"clearcard\"><uid>" + sBarcode + "</uid><mid>BR8</mid></request></gatwriter>");
                int iErrorCode = -1;
                System.Xml.XmlDocument xmlDocument = Send(sAddress, stringBuilder.ToString(), ref iErrorCode, true);
                if (xmlDocument == null || iErrorCode != 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                sMessage = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                m_sLastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the parsed reply only when errorcode is 0. Otherwise it returns null with
        /// m_sLastError set, except when bReadResponse is false, where null comes back without it.
        /// </summary>
        private static System.Xml.XmlDocument Send(string sAddress, string sRequest, ref int iErrorCode, [MarshalAs(UnmanagedType.U1)] bool bReadResponse)
        {
            string sAddress2;
            string[] aParts;
            int port;
            string sMessage;
            char[] seperator;
            System.Xml.XmlDocument xmlDocument;
            System.Net.Sockets.TcpClient tcpClient;
            byte[] bytes;
            StringBuilder stringBuilder;
            StringBuilder stringBuilder2;
            string sResponse;
            int iByte;
            char cChar;
            char cPrevChar;
            string sBuffer;
            string sEndOfResponse;
            try
            {
                // A stream idle for more than 10 seconds is dropped and a new connection is made.
                // The old stream is closed, which also closes its socket.
                if (m_pNetworkStreamLastUsed == null || (DateTime.Now - (DateTime)m_pNetworkStreamLastUsed).TotalSeconds > 10.0)
                {
                    if (m_pNetworkStream != null)
                    {
                        m_pNetworkStream.Close();
                    }

                    m_pNetworkStream = null;
                }

                // Reached after the idle check, so a null stream here means first use, an idle
                // timeout, or a reset by an earlier exception.
                if (m_pNetworkStream == null)
                {
                    if (sAddress == null || sAddress.Equals(""))
                    {
                        m_sLastError = "Address not set.";
                        return null;
                    }

                    seperator = new char[1] { ':' };
                    aParts = sAddress.Split(seperator);
                    sAddress2 = aParts[0];
                    // Default Gantner port when sAddress has no ":port" part.
                    port = 33061;
                    if (aParts.Length >= 2)
                    {
                        port = int.Parse(aParts[1]);
                    }

                    tcpClient = new System.Net.Sockets.TcpClient();
                    tcpClient.Connect(sAddress2, port);
                    m_pNetworkStream = tcpClient.GetStream();
                    m_pNetworkStream.ReadTimeout = 5000;
                }

                m_pNetworkStreamLastUsed = DateTime.Now;
                if (sRequest != null && !sRequest.Equals(""))
                {
                    if (m_bLog)
                    {
                        sMessage = "CAccessControl: Sending request [" + sRequest + "]";
                        CDebug.Debug(sMessage);
                        CDebug.Write(sMessage);
                    }

                    bytes = System.Text.Encoding.ASCII.GetBytes(sRequest);
                    m_pNetworkStream.Write(bytes, 0, bytes.Length);
                }

                if (!bReadResponse)
                {
                    return null;
                }

                stringBuilder = new StringBuilder();
                stringBuilder2 = null;
                cPrevChar = '\0';
                // Reading stops at the closing </gatwriter> tag; other closing tags are only
                // appended.
                sEndOfResponse = "gatwriter";
                while (true)
                {
                    iByte = m_pNetworkStream.ReadByte();
                    if (iByte == -1)
                    {
                        break;
                    }

                    cChar = (char)iByte;
                    stringBuilder.Append(cChar);
                    if (cChar == '/' && cPrevChar == '<')
                    {
                        stringBuilder2 = new StringBuilder();
                    }
                    else if (cChar == '>')
                    {
                        if (stringBuilder2 != null && stringBuilder2.ToString() == sEndOfResponse)
                        {
                            break;
                        }

                        stringBuilder2 = null;
                    }
                    else if (stringBuilder2 != null)
                    {
                        stringBuilder2.Append(cChar);
                        sBuffer = stringBuilder2.ToString();
                        if (!sEndOfResponse.StartsWith(sBuffer))
                        {
                            stringBuilder2 = null;
                        }
                    }

                    cPrevChar = cChar;
                }

                sResponse = stringBuilder.ToString();
                if (m_bLog)
                {
                    sMessage = "CAccessControl: Received response [" + sResponse + "]";
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                }

                xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.LoadXml(sResponse);
                // The result path is gatwriter/response, not package/result as for Metra.
                iErrorCode = int.Parse(xmlDocument["gatwriter"]["response"]["errorcode"].InnerText);
                if (iErrorCode != 0)
                {
                    m_sLastError = xmlDocument["gatwriter"]["response"]["errormessage"].InnerText;
                    return null;
                }

                return xmlDocument;
            }
            catch (System.Net.Sockets.SocketException ex2)
            {
                m_pNetworkStream = null;
                m_pNetworkStreamLastUsed = null;
                m_sLastError = ex2.Message;
                return null;
            }
            catch (Exception ex)
            {
                m_pNetworkStream = null;
                m_pNetworkStreamLastUsed = null;
                sMessage = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                m_sLastError = ex.Message;
                return null;
            }
        }
    }

    /// <summary>
    /// Cancels sBarcode in each access-control system switched on in Options/AccessControl
    /// (CPageAccessControl), at its address and with its log flag. False, with m_sLastError set,
    /// when none is switched on or one of them fails.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool StornoBarcode(string sBarcode)
    {
        string sMessage;
        try
        {
            // True once at least one enabled system has succeeded; stays false when no system is
            // enabled.
            bool bSent = false;
            // Systems run in this order and the loop stops at the first failure. If Gantner fails,
            // Metra is not tried. If Gantner succeeds but Metra fails, false is returned although
            // the Gantner request has already gone through.
            foreach (string sSystem in new string[] { "Gantner", "Metra" })
            {
                // A missing Options/AccessControl/<system> element makes the indexer return null
                // and GetAttribute throw, which the catch below reports.
                System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["AccessControl"][sSystem];
                object bEnabled = CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bEnabled"));
                // A null result from CXml.XmlToObj counts as off, the same as false.
                if (bEnabled == null || !(bool)bEnabled)
                {
                    continue;
                }

                object bLog = CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bLog"));
                // m_bLog is shared, so after the loop it keeps the value of the last enabled
                // system.
                m_bLog = bLog != null && (bool)bLog;
                string sAddress = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sAddress")) as string;
                bool bResult = sSystem == "Gantner" ? CGantner.StornoBarcode(sAddress, sBarcode) : CMetra.StornoBarcode(sAddress, sBarcode);
                if (!bResult)
                {
                    return false;
                }

                bSent = true;
            }

            if (!bSent)
            {
                // Localized message for the case of no enabled system, with a built-in fallback
                // text.
                m_sLastError = CTranslator.Translate("AccessControl_NOSYSTEM", "Kontrola pristopa ni vklopljena.");
            }

            return bSent;
        }
        catch (Exception ex)
        {
            sMessage = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            m_sLastError = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Set by every failing path in this class and never cleared on success, so it is meaningful
    /// only right after a false or null result.
    /// </summary>
    public static string m_sLastError;

    public static System.Random m_pRandom = new System.Random();

    /// <summary>
    /// When true, Send writes each request and reply to the debug output and the debug file.
    /// </summary>
    public static bool m_bLog;
}
