/*
 * Central reporting point built on static state. It forwards messages and questions to a pluggable
 * MessageProcessor, appends timestamped entries to a debug file and mails reports over SMTP.
 * Initialize sets the file path and creates the write mutex; before it is called, Write uses the
 * default path without locking. Show, Question, Debug, Write and SendMail catch the exceptions of
 * their work, so a missing processor, file or mail server makes them do nothing or return false.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;
internal class CDebug
{
    /// <summary>
    /// Receiver for user-facing output; each call reaches it only when m_pMessageProcessor is set.
    /// </summary>
    public interface MessageProcessor
    {
        void Show(string sMessage, int iType, CallBack pCallBackFunction);

        void Show(string sMessage, int iType);

        void Question(string sMessage, int iType, [MarshalAs(UnmanagedType.U1)] bool bDefault, ParameterizedCallBack pNegativeCallBackFunction, ParameterizedCallBack pPositiveCallBackFunction, object[] aArguments);

        void Question(string sMessage, int iType, [MarshalAs(UnmanagedType.U1)] bool bDefault, CallBack pNegativeCallBackFunction, CallBack pPositiveCallBackFunction);

        [return: MarshalAs(UnmanagedType.U1)]
        bool Question(string sMessage, int iType, [MarshalAs(UnmanagedType.U1)] bool bDefault);

        void Debug(string sMessage);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool ParameterizedCallBack(object[] aArguments);

    public delegate void CallBack();

    /// <summary>
    /// Type codes passed as iType to Show and Question; how each is shown is up to the
    /// MessageProcessor.
    /// </summary>
    public static int Error = 1;

    public static int Warning = 2;

    public static int Notice = 3;

    /// <summary>
    /// When set, appended in brackets after the timestamp of each file entry and each mail body.
    /// </summary>
    public static string m_sAdditionals;

    public static readonly Dictionary<int, string> m_pMessages = new Dictionary<int, string>();

    public static string m_sMailServer;

    /// <summary>
    /// ValueType so that null means unset; SendMail then stores and uses port 25.
    /// </summary>
    public static ValueType m_iMailPort;

    public static string m_sMailUsername;

    public static string m_sMailPassword;

    public static string m_sMailDomain;

    public static string m_sMailFrom;

    public static string m_sMailTo;

    /// <summary>
    /// When true, Debug also appends each message to the debug file.
    /// </summary>
    public static bool m_bDebugToFile;

    public static MessageProcessor m_pMessageProcessor = null;

    /// <summary>
    /// Null until Initialize. It is an unnamed Mutex, so it orders writes only between threads of
    /// this process.
    /// </summary>
    public static Mutex m_pWriteMutex = null;

    public static Mutex m_pSequenceMutex = new Mutex();

    public static bool m_bInitialized = false;

    /// <summary>
    /// Default path in the application's base directory, replaced by Initialize.
    /// </summary>
    private static string m_sFile = "" + AppDomain.CurrentDomain.BaseDirectory + "/debug.txt";

    public static int m_iSequence = 0;

    public static void Initialize(string sDebugFile)
    {
        m_sFile = sDebugFile;
        m_pWriteMutex = new Mutex();
        m_bInitialized = true;
    }

    public static void Question(string sMessage, int iType, [MarshalAs(UnmanagedType.U1)] bool bDefault, ParameterizedCallBack pNegativeCallBackFunction, ParameterizedCallBack pPositiveCallBackFunction, object[] aArguments)
    {
        try
        {
            if (m_pMessageProcessor != null)
            {
                m_pMessageProcessor.Question(sMessage, iType, bDefault, pNegativeCallBackFunction, pPositiveCallBackFunction, aArguments);
            }
        }
        catch (Exception)
        {
        }
    }

    public static void Question(string sMessage, int iType, [MarshalAs(UnmanagedType.U1)] bool bDefault, CallBack pNegativeCallBackFunction, CallBack pPositiveCallBackFunction)
    {
        try
        {
            if (m_pMessageProcessor != null)
            {
                m_pMessageProcessor.Question(sMessage, iType, bDefault, pNegativeCallBackFunction, pPositiveCallBackFunction);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Returns false when no processor is set or it throws, whatever bDefault is.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool Question(string sMessage, int iType, [MarshalAs(UnmanagedType.U1)] bool bDefault)
    {
        try
        {
            if (m_pMessageProcessor != null)
            {
                return m_pMessageProcessor.Question(sMessage, iType, bDefault);
            }
        }
        catch (Exception)
        {
        }

        return false;
    }

    public static void Show(string sMessage, int iType, CallBack pCallBackFunction)
    {
        try
        {
            if (m_pMessageProcessor != null)
            {
                m_pMessageProcessor.Show(sMessage, iType, pCallBackFunction);
            }
        }
        catch (Exception)
        {
        }
    }

    public static void Show(string sMessage, int iType)
    {
        try
        {
            if (m_pMessageProcessor != null)
            {
                m_pMessageProcessor.Show(sMessage, iType);
            }
        }
        catch (Exception)
        {
        }
    }

    public static void Write(string sMessage)
    {
        try
        {
            if (m_sFile == null)
            {
                Debug("CDebug::Write: Warning, m_sFile is empty. Debug file will not be written.");
                return;
            }

            if (m_pWriteMutex != null)
            {
                m_pWriteMutex.WaitOne();
            }

            DateTime now = DateTime.Now;
            // Opened in append mode on each call, creating the file if needed, and closed before
            // the mutex is released.
            TextWriter textWriter = new StreamWriter(m_sFile, append: true);
            textWriter.Write("---------------------------------------------------------------------------------------------------\r\n");
            // Milliseconds are padded to four digits, so 7 ms is written as 0007.
            textWriter.Write(string.Format("[System: {0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}.{6:0000}]", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond));
            if (m_sAdditionals != null)
            {
                textWriter.Write(" [" + m_sAdditionals + "]");
            }

            textWriter.Write("\r\n");
            textWriter.Write("" + sMessage + "\r\n");
            textWriter.Close();
            if (m_pWriteMutex != null)
            {
                m_pWriteMutex.ReleaseMutex();
            }
        }
        catch (Exception ex)
        {
            // The failure goes to the processor's Debug directly rather than to CDebug.Debug,
            // which could call Write again.
            try
            {
                if (m_pMessageProcessor != null)
                {
                    m_pMessageProcessor.Debug("CDebug::Write: Unable to write debug file.  [" + ex.Message + "]");
                }
            }
            catch (Exception)
            {
            }
            if (m_pWriteMutex != null)
            {
                m_pWriteMutex.ReleaseMutex();
            }
        }
    }

    public static void Debug(string sMessage)
    {
        try
        {
            if (m_pMessageProcessor != null)
            {
                m_pMessageProcessor.Debug(sMessage);
            }

            if (m_bDebugToFile)
            {
                Write(sMessage);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Returns the counter before incrementing it, so the first call yields 0 and the next 1; the
    /// mutex keeps two threads from getting the same number.
    /// </summary>
    public static int GetSequence()
    {
        m_pSequenceMutex.WaitOne();
        int iSequence = m_iSequence;
        m_iSequence++;
        m_pSequenceMutex.ReleaseMutex();
        return iSequence;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool SendMail(string sSubject, string sMessage)
    {
        StringBuilder stringBuilder;
        SmtpClient smtpClient;
        try
        {
            // Server, sender and recipient are required; if any is missing, no mail is attempted
            // and false is returned.
            if (m_sMailServer == null || m_sMailServer.Equals("") || m_sMailFrom == null || m_sMailFrom.Equals("") || m_sMailTo == null || m_sMailTo.Equals(""))
            {
                return false;
            }

            if (m_iMailPort == null)
            {
                m_iMailPort = 25;
            }

            smtpClient = new SmtpClient(m_sMailServer, (int)m_iMailPort);
            // Credentials are set only when a username is given; the domain form is used when
            // m_sMailDomain is also set.
            if (m_sMailUsername != null && !m_sMailUsername.Equals(""))
            {
                if (m_sMailDomain != null && !m_sMailDomain.Equals(""))
                {
                    smtpClient.Credentials = new NetworkCredential(m_sMailUsername, m_sMailPassword, m_sMailDomain);
                }
                else
                {
                    smtpClient.Credentials = new NetworkCredential(m_sMailUsername, m_sMailPassword);
                }
            }

            stringBuilder = new StringBuilder();
            DateTime now = DateTime.Now;
            // The timestamp here uses DateTime's default string form, unlike the fixed format in
            // Write.
            stringBuilder.Append("[System: " + now + "]");
            if (m_sAdditionals != null)
            {
                stringBuilder.Append(" [" + m_sAdditionals + "]");
            }

            stringBuilder.Append("\r\n");
            stringBuilder.Append(sMessage);
            smtpClient.Send(m_sMailFrom, m_sMailTo, sSubject, stringBuilder.ToString());
            return true;
        }
        catch (Exception)
        {
            // Any send failure gives false, so callers learn only whether the mail went out.
            return false;
        }
    }
}
