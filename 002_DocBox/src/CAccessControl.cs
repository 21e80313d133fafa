using System;
using System.Data;
using System.Text;
using System.Runtime.InteropServices;
internal partial class CAccessControl
{
    public class TEntry
    {
        public string m_sCipher;

        public ValueType m_pDateFrom;

        public ValueType m_pDateTo;
    }

    public partial class CMetra
    {
        private static System.Net.Sockets.NetworkStream m_pNetworkStream;

        private static ValueType m_pNetworkStreamLastUsed;

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool StornoBarcode(string sAddress, string sBarcode)
        {
            string sMessage;
            try
            {
                // Only numeric codes are sent, and the value is embedded unescaped in the XML.
                if (!CValidators.IsInteger(sBarcode, false))
                {
                    m_sLastError = "Code is not numeric.";
                    return false;
                }

                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><package><header><name>TicketsErase</name><version>1.0</version></header><parameters><card>" + TranslateCard(sBarcode) + "</card></parameters><userdata>xyz</userdata></package>");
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
        /// The card field is the fixed prefix followed by the barcode formatted by CFormat.Format.
        /// </summary>
        private static string TranslateCard(string sBarcode)
        {
            string sCard = "00090011" + CFormat.Format(sBarcode, CFormat.Right, "0", 28);
            return sCard;
        }
    }

    public class CGantner
    {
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
        /// A single connection per class is reused across calls. It returns the parsed reply only
        /// when errorcode is 0, and null otherwise, with m_sLastError set.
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
                // The old stream is only dereferenced, not closed.
                if (m_pNetworkStreamLastUsed == null || (DateTime.Now - (DateTime)m_pNetworkStreamLastUsed).TotalSeconds > 10.0)
                {
                    m_pNetworkStream = null;
                }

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
                    // The port defaults to 33061 when the address has no ":port" part. A
                    // non-numeric port makes int.Parse throw, which is handled by the generic
                    // catch.
                    port = 33061;
                    if (aParts.Length >= 2)
                    {
                        port = int.Parse(aParts[1]);
                    }

                    tcpClient = new System.Net.Sockets.TcpClient();
                    tcpClient.Connect(sAddress2, port);
                    m_pNetworkStream = tcpClient.GetStream();
                    // A read that waits more than 5 seconds throws IOException. That lands in the
                    // generic catch, which resets the connection.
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

                    // ASCII encoding replaces any non-ASCII character with '?'.
                    bytes = System.Text.Encoding.ASCII.GetBytes(sRequest);
                    m_pNetworkStream.Write(bytes, 0, bytes.Length);
                }

                // Without reading, the result is null even when the write succeeded, and
                // iErrorCode keeps the caller's value.
                if (!bReadResponse)
                {
                    return null;
                }

                stringBuilder = new StringBuilder();
                stringBuilder2 = null;
                cPrevChar = '\0';
                sEndOfResponse = "gatwriter";
                // Bytes are read one at a time until the closing </gatwriter> tag or end of
                // stream. Nothing after that tag is consumed, so it stays in the reused stream.
                while (true)
                {
                    iByte = m_pNetworkStream.ReadByte();
                    if (iByte == -1)
                    {
                        break;
                    }

                    // Each byte becomes one char, so multi-byte UTF-8 in the reply is not decoded.
                    cChar = (char)iByte;
                    stringBuilder.Append(cChar);
                    // "</" starts collecting a closing tag name. Collection stops as soon as the
                    // name stops matching a prefix of sEndOfResponse.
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
                // A reply without gatwriter/response/errorcode throws NullReferenceException, and
                // a non-numeric code throws FormatException. Both reset the connection.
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
    /// Shared by CMetra and CGantner, so it holds whichever failure happened most recently.
    /// </summary>
    public static string m_sLastError;

    public static System.Random m_pRandom = new System.Random();

    /// <summary>
    /// When set, full requests and replies, including barcodes, go to the debug output and file.
    /// </summary>
    public static bool m_bLog;
}
