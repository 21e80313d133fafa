/*
 * Runs a command-line bridge that drives a customer display through CDisplay, taking the port,
 * display type and optional driver as --key=value arguments. After the display is initialized, it
 * polls a TSDisplay.send file in the program's base directory every 10 ms and treats the file's
 * first byte as a command. Command 0 sends the remaining bytes to the display and then deletes the
 * file; command 1 deletes the file and ends the loop, after which the display is shut down with
 * Die. CSyntax holds object-conversion helpers, CSystem holds a target-OS flag, and CDebug routes
 * messages to an optional processor, appends to a debug file and sends mail over SMTP.
 */
using System;

internal class Module
{
    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    public extern static int LoadLibrary([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]string lpLibFileName);
    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    public extern static IntPtr GetProcAddress(int hModule, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]string lpProcName);
    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    public extern static bool FreeLibrary(int hModule);
    /// <summary>
    /// Returns 1 on a usage error, an unknown type, a failed initialization or a failed display
    /// write, and 0 only after a stop command.
    /// </summary>
    static internal int Main(string[] aArgs)
    {
        System.Collections.Generic.Dictionary<string, string> dArguments = new System.Collections.Generic.Dictionary<string, string> ();
        if (aArgs != null)
        {
            for (int i = 0; i < aArgs.Length; i++)
            {
                string sArgument = aArgs[i];
                // Leading and trailing dashes are both stripped, so "--portname=COM3" becomes
                // "portname=COM3", and a value ending in '-' loses that dash too.
                sArgument = sArgument.Trim (new char[] { '-' });
                // The split makes at most two parts, so a value may itself contain '=':
                // "driver=a=b" gives key "driver" and value "a=b".
                string[] aSplit = sArgument.Split(new char[] { '=' }, 2);
                // Only keys are lowercased; values keep their case, and the type is later compared
                // case-sensitively, so "posiflexpd" is rejected.
                string sKey = aSplit[0].ToLower();
                // An argument without '=' still registers its key with a null value, so
                // "--portname" alone passes the presence check below with a null port name.
                string sValue = aSplit.Length == 2 ? aSplit[1] : null;
                // A repeated key overwrites the earlier value, so the last occurrence wins.
                dArguments[sKey] = sValue;
            }
        }

        // A driver is required only when the type is exactly PosiflexPD; PartnerCD7220 may run
        // without one.
        if (!dArguments.ContainsKey ("portname") || !dArguments.ContainsKey ("type") || (dArguments.ContainsKey ("type") && dArguments["type"] == "PosiflexPD" && !dArguments.ContainsKey ("driver")))
        {
            Console.WriteLine ("Usage: display.exe");
            Console.WriteLine ("\t--portname=<portname>");
            Console.WriteLine ("\t--type=<type>");
            Console.WriteLine ("\t--driver=<driver>");

            return 1;
        }
    
        string sPortName = dArguments["portname"];
        string sType = dArguments["type"];
        string sDriver = dArguments.ContainsKey("driver") ? dArguments["driver"] : null;

        CDisplay.Type eType = CDisplay.Type.Unknown;
        if (sType == "PosiflexPD")
            eType = CDisplay.Type.PosiflexPD;
        else if (sType == "PartnerCD7220")
            eType = CDisplay.Type.PartnerCD7220;
        else
        {
            Console.WriteLine("Unknown display type.");
            return 1;
        }

        CDisplay pDisplay = new CDisplay();
        // On failure, the reason is read from m_sLastError rather than from an exception.
        if (!pDisplay.Initialize(sPortName, eType, sDriver, 20, 2))
        {
            Console.WriteLine(pDisplay.m_sLastError);
            return 1;
        }

        string sExchangeFile = AppDomain.CurrentDomain.BaseDirectory + "/TSDisplay.send";
        while (true)
        {
            // The 10 ms sleep keeps the infinite poll from spinning a CPU core.
            System.Threading.Thread.Sleep(10);

            if (System.IO.File.Exists (sExchangeFile))
            {
                byte[] aContent = null;
                // A read that throws, for example while another process still holds the file,
                // skips this round and retries on the next poll, leaving the file in place.
                try
                {
                    aContent = System.IO.File.ReadAllBytes(sExchangeFile);
                }
                catch (Exception)
                {
                    continue;
                }

                // An empty file passes no command and is not deleted, so it is re-read on every
                // poll.
                if (aContent != null && aContent.Length >= 1)
                {
                    byte bCommand = aContent[0];
                    // Only command bytes 0 and 1 are acted on; any other first byte leaves the
                    // file untouched.
                    if (bCommand == 0)
                    {
                        // A command-0 file with no payload is neither displayed nor deleted.
                        if (aContent.Length > 1)
                        {
                            // The payload is everything after the command byte: a 5-byte file
                            // yields 4 display bytes copied from index 1.
                            byte[] aDisplayContent = new byte[aContent.Length - 1];
                            Array.Copy(aContent, 1, aDisplayContent, 0, aContent.Length - 1);
                            if (!pDisplay.Display(aDisplayContent))
                            {
                                // Die is called before printing the error, so the display is shut
                                // down on this failure path as well as after a normal stop.
                                pDisplay.Die();
                                Console.WriteLine(pDisplay.m_sLastError);
                                return 1;
                            }

                            // The file is deleted only after a successful Display, so a file that
                            // still exists has not yet been shown; a failed delete is ignored, and
                            // the same content would be displayed again on the next poll.
                            try
                            {
                                System.IO.File.Delete(sExchangeFile);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else if (bCommand == 1)
                    {
                        try
                        {
                            System.IO.File.Delete(sExchangeFile);
                        }
                        catch (Exception)
                        {
                        }
                        // Leaving the loop here is the only way to reach the normal shutdown and
                        // exit code 0.
                        break;
                    }
                }
            }
        }

        pDisplay.Die();

        return 0;
    }
}
/// <summary>
/// Provides static helpers that turn loosely typed objects, such as database values, into typed
/// values with different null handling.
/// </summary>
internal class CSyntax
{
    static public bool IsEmpty(object pObject)
    {
        // A non-string object never equals "", so only null or the empty string count as empty.
        return (pObject == null || pObject.Equals(""));
    }
    static public bool IsNull(object pObject)
    {
        // Treats both a null reference and DBNull.Value as null.
        return (pObject == null || pObject.Equals(DBNull.Value));
    }

    static public string ObjToString(object pObject)
    {
        // Returns null for DBNull, and also for any non-string object, because of the as cast.
        return IsNull(pObject) ? null : pObject as string;
    }
    static public Int16? ObjToPInt16(object pObject)
    {
        // The P variants map null to an empty nullable, but the unboxing cast needs the exact
        // boxed type: a boxed Int32 passed here throws InvalidCastException, and so does DBNull.
        return pObject == null ? new Int16?() : (Int16)pObject;
    }
    static public Int32? ObjToPInt32(object pObject)
    {
        return pObject == null ? new Int32?() : (Int32)pObject;
    }
    static public Int64? ObjToPInt64(object pObject)
    {
        return pObject == null ? new Int64?() : (Int64)pObject;
    }
    static public decimal? ObjToPDecimal(object pObject)
    {
        return pObject == null ? new decimal?() : (decimal)pObject;
    }
    static public byte? ObjToPByte(object pObject)
    {
        return pObject == null ? new byte?() : (byte)pObject;
    }
    static public char? ObjToPChar(object pObject)
    {
        return pObject == null ? new char?() : (char)pObject;
    }
    static public double? ObjToPDouble(object pObject)
    {
        return pObject == null ? new double?() : (double)pObject;
    }
    static public bool? ObjToPBoolean(object pObject)
    {
        return pObject == null ? new bool?() : (bool)pObject;
    }
    static public DateTime? ObjToPDateTime(object pObject)
    {
        return pObject == null ? new DateTime?() : (DateTime)pObject;
    }

    /// <summary>
    /// The N variants map null to zero or false instead of an empty nullable, with the same
    /// exact-type unboxing rule.
    /// </summary>
    static public Int32 ObjToNInt32(object pObject)
    {
        return pObject == null ? 0 : (Int32)pObject;
    }
    static public decimal ObjToNDecimal(object pObject)
    {
        return pObject == null ? 0 : (decimal)pObject;
    }
    static public bool ObjToNBoolean(object pObject)
    {
        return pObject == null ? false : (bool)pObject;
    }
    static public byte ObjToNByte(object pObject)
    {
        return pObject == null ? (byte)0 : (byte)pObject;
    }
    static public Int64 ObjToNInt64(object pObject)
    {
        return pObject == null ? 0 : (Int64)pObject;
    }

    /// <summary>
    /// This group has no null check, so null throws NullReferenceException and a wrongly typed
    /// value throws InvalidCastException.
    /// </summary>
    static public Int32 ObjToInt32(object pObject)
    {
        return (Int32)pObject;
    }
    static public decimal ObjToDecimal(object pObject)
    {
        return (decimal)pObject;
    }
    static public DateTime ObjToDateTime(object pObject)
    {
        return (DateTime)pObject;
    }
    static public bool ObjToBoolean(object pObject)
    {
        return (bool)pObject;
    }
    static public byte[] ObjToByteArray(object pObject)
    {
        // Returns null for anything that is not a byte array instead of throwing.
        return pObject as byte[];
    }

    static public string Nbsp(object pValue)
    {
        // Null or an empty string becomes the HTML non-breaking-space entity; any other value uses
        // its ToString.
        return (pValue == null || pValue.Equals("")) ? "&nbsp;" : pValue.ToString();
    }
}
internal class CSystem
{
    /// <summary>
    /// Starts as Unknown; nothing in this class assigns it.
    /// </summary>
    static public OS Target = OS.Unknown;

    public enum OS
    {
        Unknown = 0,
        Windows = 1,
        Mono = 2
    }
}
/// <summary>
/// Centralizes diagnostics: every user-facing call goes through the optional m_pMessageProcessor
/// and swallows its exceptions, while Write and SendMail handle the file and mail output
/// themselves.
/// </summary>
internal class CDebug
{
    static public readonly System.Collections.Generic.Dictionary<int, string> m_pMessages = new System.Collections.Generic.Dictionary<int, string>();
    /// <summary>
    /// Default debug file next to the executable; Initialize replaces it.
    /// </summary>
    static private string m_sFile = AppDomain.CurrentDomain.BaseDirectory + "/debug.txt";
    static public string m_sAdditionals = null;

    /// <summary>
    /// Message type codes passed as iType to Show and Question.
    /// </summary>
    static public int Error = 1;
    static public int Warning = 2;
    static public int Notice = 3;

    static public string m_sMailServer = null;
    static public int? m_iMailPort = null;
    static public string m_sMailUsername = null;
    static public string m_sMailPassword = null;
    static public string m_sMailDomain = null;
    static public string m_sMailFrom = null;
    static public string m_sMailTo = null;

    /// <summary>
    /// Callers plug in a UI by assigning an implementation to m_pMessageProcessor; while it is
    /// null, all forwarding methods do nothing.
    /// </summary>
    public interface MessageProcessor
    {
        void Show(string sMessage, int iType, CallBack pCallBackFunction);
        void Show(string sMessage, int iType);

        void Question(string sMessage, int iType, bool bDefault, ParameterizedCallBack pNegativeCallBackFunction, ParameterizedCallBack pPositiveCallBackFunction, object[] aArguments);
        void Question(string sMessage, int iType, bool bDefault, CallBack pNegativeCallBackFunction, CallBack pPositiveCallBackFunction);
        bool Question(string sMessage, int iType, bool bDefault);

        void Debug(string sMessage);
    }
    static public MessageProcessor m_pMessageProcessor = null;

    /// <summary>
    /// Until this runs, m_pWriteMutex is null and Write appends without locking; the mutex is
    /// unnamed, so it serializes writers only within this process.
    /// </summary>
    static public void Initialize(string sDebugFile)
    {
        m_sFile = sDebugFile;
        m_pWriteMutex = new System.Threading.Mutex();
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public delegate bool ParameterizedCallBack(object[] aArguments);
    public delegate void CallBack();

    static public void Question(string sMessage, int iType, bool bDefault, ParameterizedCallBack pNegativeCallBackFunction, ParameterizedCallBack pPositiveCallBackFunction, object[] aArguments)
    {
        try
        {
            if (m_pMessageProcessor != null)
                m_pMessageProcessor.Question(sMessage, iType, bDefault, pNegativeCallBackFunction, pPositiveCallBackFunction, aArguments);
        }
        catch (Exception)
        {
        }
    }
    static public void Question(string sMessage, int iType, bool bDefault, CallBack pNegativeCallBackFunction, CallBack pPositiveCallBackFunction)
    {
        try
        {
            if (m_pMessageProcessor != null)
                m_pMessageProcessor.Question(sMessage, iType, bDefault, pNegativeCallBackFunction, pPositiveCallBackFunction);
        }
        catch (Exception)
        {
        }
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    static public bool Question(string sMessage, int iType, bool bDefault)
    {
        try
        {
            if (m_pMessageProcessor != null)
                return m_pMessageProcessor.Question(sMessage, iType, bDefault);
        }
        catch (Exception)
        {
        }
        return false;
    }

    static public void Show(string sMessage, int iType, CallBack pCallBackFunction)
    {
        try
        {
            if (m_pMessageProcessor != null)
                m_pMessageProcessor.Show(sMessage, iType, pCallBackFunction);
        }
        catch (Exception)
        {
        }
    }
    static public void Show(string sMessage, int iType)
    {
        try
        {
            if (m_pMessageProcessor != null)
                m_pMessageProcessor.Show(sMessage, iType);
        }
        catch (Exception)
        {
        }
    }

    static public System.Threading.Mutex m_pWriteMutex = null;

    /// <summary>
    /// Appends a block to the debug file: a separator line, a timestamp with the optional
    /// m_sAdditionals tag, then the message, each ending in CRLF.
    /// </summary>
    static public void Write(string sMessage)
    {
        try
        {
            // A null path is reported through Debug, which is itself silent when no processor is
            // set.
            if (m_sFile == null)
            {
                Debug("CDebug::Write: Warning, m_sFile is empty. Debug file will not be written.");
                return;
            }

            if (m_pWriteMutex != null)
                m_pWriteMutex.WaitOne();

            DateTime dNow = DateTime.Now;

            // The true argument opens the file for appending and creates it if it does not exist.
            System.IO.TextWriter pWriter = new System.IO.StreamWriter(m_sFile, true);
            {
                pWriter.Write("---------------------------------------------------------------------------------------------------\r\n");
                // Milliseconds are padded to four digits, so 45 ms is written as "0045".
                pWriter.Write(string.Format("[System: {0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}.{6:0000}]", dNow.Year, dNow.Month, dNow.Day, dNow.Hour, dNow.Minute, dNow.Second, dNow.Millisecond));
                if (m_sAdditionals != null)
                    pWriter.Write(" [" + m_sAdditionals + "]");
                pWriter.Write("\r\n");
                pWriter.Write(sMessage + "\r\n");
                pWriter.Close();
            }

            if (m_pWriteMutex != null)
                m_pWriteMutex.ReleaseMutex();
        }
        catch (Exception e)
        {
            // Errors are reported through Debug instead of being rethrown, and the mutex taken
            // above is released here as well.
            Debug("CDebug::Write: Unable to write debug file. " + " [" + e.Message + "]");

            if (m_pWriteMutex != null)
                m_pWriteMutex.ReleaseMutex();
        }
    }

    static public void Debug(string sMessage)
    {
        try
        {
            if (m_pMessageProcessor != null)
                m_pMessageProcessor.Debug(sMessage);
        }
        catch (Exception)
        {
        }
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    static public bool SendMail(string sSubject, string sMessage)
    {
        try
        {
            if (m_sMailServer == null || m_sMailServer.Equals("") ||
                m_sMailFrom == null || m_sMailFrom.Equals("") ||
                m_sMailTo == null || m_sMailTo.Equals(""))
            {
                return false;
            }

            // When no port is set, 25 is used and stored back into m_iMailPort, so it persists for
            // later calls.
            if (m_iMailPort == null)
                m_iMailPort = 25;

            System.Net.Mail.SmtpClient pEmail = new System.Net.Mail.SmtpClient(m_sMailServer, (int)m_iMailPort);
            // Credentials are attached only when a username is set, and the domain overload is
            // used only when a domain is also set.
            if (m_sMailUsername != null && !m_sMailUsername.Equals(""))
            {
                if (m_sMailDomain != null && !m_sMailDomain.Equals(""))
                    pEmail.Credentials = new System.Net.NetworkCredential(m_sMailUsername, m_sMailPassword, m_sMailDomain);
                else
                    pEmail.Credentials = new System.Net.NetworkCredential(m_sMailUsername, m_sMailPassword);
            }

            System.Text.StringBuilder pBuilder = new System.Text.StringBuilder();
            {
                DateTime dNow = DateTime.Now;
                // The timestamp uses DateTime's default ToString, so its format depends on the
                // current culture, unlike the fixed format in Write.
                pBuilder.Append("[System: " + dNow + "]");
                if (m_sAdditionals != null)
                    pBuilder.Append(" [" + m_sAdditionals + "]");

                pBuilder.Append("\r\n");
                pBuilder.Append(sMessage);
            }

            pEmail.Send(m_sMailFrom, m_sMailTo, sSubject, pBuilder.ToString());
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
