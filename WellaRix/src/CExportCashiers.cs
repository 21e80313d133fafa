/*
 * Checks whether a cash register's configured connection can be opened. It reads the connection
 * type and its parameters from the settings element, opens either a serial port or a TCP
 * connection once, and closes it again. Failures return false and leave the reason in the static
 * m_sLastError, which every call clears first and all callers share.
 */
using System;
using System.Management;
using System.IO.Ports;

class CExportCashiers
{
    /// <summary>
    /// Reason for the last failed Test, either a translated message or an exception's message, and
    /// null after a success. Because it is static, concurrent calls overwrite each other's value.
    /// </summary>
    public static string m_sLastError;

    /// <summary>
    /// Values start at 1. The settings combos use a null item, not 0, for "nothing chosen".
    /// </summary>
    public enum Type
    {
        Quorion = 1
    }

    public enum ConnectionType
    {
        Serial = 1,
        Tcp = 2
    }

    public enum TransactionType
    {
        Test = 1,
        SendRegistry = 2,
        ImportDocuments = 3
    }

    /// <summary>
    /// Connection test of the "Test povezave" button: opens the connection the register's
    /// settings name (serial port with its parameters, or TCP to sAddress "host:port") and closes
    /// it again. On failure the reason is left in m_sLastError and false is returned.
    /// </summary>
    public static bool Test(System.Xml.XmlElement pSettings)
    {
        try
        {
            m_sLastError = null;

            // The connection type is stored as the enum's integer value (1 serial, 2 TCP). The
            // is-int checks send a missing or unconvertible attribute to the "no connection type"
            // error below.
            object pConnectionType = CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iConnectionType"));
            if (pConnectionType is int && (int)pConnectionType == (int)ConnectionType.Serial)
            {
                string sPortName = CXml.XmlToObj(typeof(string), pSettings.GetAttribute("sPortName")) as string;
                // A missing or empty port name fails before any SerialPort is created.
                if (sPortName == null || sPortName.Equals(""))
                {
                    m_sLastError = CTranslator.Translate("ExportCashiers_PORT", "Serijski port ni izbran.");
                    return false;
                }

                SerialPort pPort = new SerialPort(sPortName);
                // Each serial parameter falls back to a default (9600 baud, 8 data bits, no
                // parity, no handshake, one stop bit) when its attribute does not convert to an
                // int. Stored numbers are cast straight to the enums.
                pPort.BaudRate = (CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iBaudRate")) as int?) ?? 9600;
                pPort.DataBits = (CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iDataBits")) as int?) ?? 8;
                pPort.Parity = (Parity)((CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iParity")) as int?) ?? (int)Parity.None);
                pPort.Handshake = (Handshake)((CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iHandshake")) as int?) ?? (int)Handshake.None);
                pPort.StopBits = (StopBits)((CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iStopBits")) as int?) ?? (int)StopBits.One);
                try
                {
                    pPort.Open();
                }
                catch (Exception pException)
                {
                    m_sLastError = pException.Message;
                    return false;
                }
                // Opening the port is the whole test; no data is exchanged.
                pPort.Close();
                return true;
            }

            if (pConnectionType is int && (int)pConnectionType == (int)ConnectionType.Tcp)
            {
                string sAddress = CXml.XmlToObj(typeof(string), pSettings.GetAttribute("sAddress")) as string;
                // A null address becomes an empty array, which fails the two-part check below with
                // the same message.
                string[] aParts = sAddress == null ? new string[0] : sAddress.Split(':');
                int iPort;
                if (aParts.Length != 2 || aParts[0].Equals("") || !int.TryParse(aParts[1], out iPort))
                {
                    m_sLastError = CTranslator.Translate("ExportCashiers_ADDRESS", "Naslov mora biti oblike naslov:vrata.");
                    return false;
                }

                System.Net.Sockets.TcpClient pClient = new System.Net.Sockets.TcpClient();
                try
                {
                    pClient.Connect(aParts[0], iPort);
                }
                catch (Exception pException)
                {
                    m_sLastError = pException.Message;
                    return false;
                }
                finally
                {
                    // Runs on both success and failure, so the client is always closed before
                    // returning.
                    pClient.Close();
                }
                return true;
            }

            // Reached for any other or missing connection type; control then falls through to the
            // final return false.
            m_sLastError = CTranslator.Translate("ExportCashiers_CONNECTIONTYPE", "Vrsta povezave ni izbrana.");
        }
        catch (Exception exc) { m_sLastError = exc.Message; string sStackTrace = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace; CDebug.Debug(sStackTrace); CDebug.Write(sStackTrace); }
        // Also reached after an unexpected exception, whose message and both stack traces were
        // written to the debug log.
        return false;
    }
}
