// Stands in for the SMTP server that WellaRix.exe sends e-mail through (Options/SendMail, page
// Nastavitve/E-mail, window CWndSendMail). It speaks plain SMTP (RFC 5321: HELO/EHLO, MAIL,
// RCPT, DATA, RSET, NOOP, QUIT; no TLS, no AUTH) on 127.0.0.1 and keeps every message it accepts
// as a file in a folder, as a local delivery would: the message as received, after the lines
// "Return-Path: <sender>" and one "Delivered-To: <recipient>" per recipient.
//
// Usage: mono Smtp.exe --port=2525 --mail=<folder> [--refuse=<address>]...
//
//   --mail    the folder that receives the messages, named 1.eml, 2.eml, ... in the order they
//             arrive (written to a temporary name first, so a reader never sees half a message).
//   --refuse  a recipient the server does not know: RCPT TO:<address> is answered
//             "550 5.1.1 mailbox unavailable" (may be given several times).
//
// Every command is logged to stdout as "<client> <command> -> <reply code>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

class CSmtp
{
    static string m_sFolder;
    static readonly List<string> m_aRefused = new List<string>();
    static int m_iMessage = 0;
    static readonly object m_pLock = new object();

    static int Main(string[] aArguments)
    {
        int iPort = 2525;
        foreach (string sArgument in aArguments)
        {
            if (sArgument.StartsWith("--port=")) iPort = int.Parse(sArgument.Substring(7), CultureInfo.InvariantCulture);
            else if (sArgument.StartsWith("--mail=")) m_sFolder = sArgument.Substring(7);
            else if (sArgument.StartsWith("--refuse=")) m_aRefused.Add(sArgument.Substring(9).ToLowerInvariant());
            else { Console.Error.WriteLine("Unknown argument " + sArgument); return 2; }
        }
        if (m_sFolder == null)
        {
            Console.Error.WriteLine("Usage: Smtp.exe --port=N --mail=<folder> [--refuse=<address>]...");
            return 2;
        }
        Directory.CreateDirectory(m_sFolder);

        TcpListener pListener = new TcpListener(IPAddress.Loopback, iPort);
        pListener.Start();
        Console.WriteLine("Smtp stand-in listening on 127.0.0.1:{0}", iPort);
        Console.Out.Flush();

        while (true)
        {
            TcpClient pClient = pListener.AcceptTcpClient();
            Thread pThread = new Thread(() => Session(pClient));
            pThread.IsBackground = true;
            pThread.Start();
        }
    }

    static void Session(TcpClient pClient)
    {
        string sClient = pClient.Client.RemoteEndPoint.ToString();
        try
        {
            using (pClient)
            using (NetworkStream pStream = pClient.GetStream())
            {
                // Lines are read as Latin-1, which keeps every byte as it came (8BITMIME bodies).
                Encoding pEncoding = Encoding.GetEncoding(28591);
                StreamReader pReader = new StreamReader(pStream, pEncoding);
                StreamWriter pWriter = new StreamWriter(pStream, pEncoding);
                pWriter.NewLine = "\r\n";
                pWriter.AutoFlush = true;

                pWriter.WriteLine("220 127.0.0.1 ESMTP stand-in");
                string sFrom = null;
                List<string> aTo = new List<string>();
                string sLine;
                while ((sLine = pReader.ReadLine()) != null)
                {
                    string sCommand = sLine.Length >= 4 ? sLine.Substring(0, 4).ToUpperInvariant() : sLine.ToUpperInvariant();
                    string sReply;
                    if (sCommand == "HELO")
                        sReply = "250 127.0.0.1";
                    else if (sCommand == "EHLO")
                    {
                        pWriter.WriteLine("250-127.0.0.1");
                        pWriter.WriteLine("250-8BITMIME");
                        sReply = "250 SIZE 10485760";
                    }
                    else if (sCommand == "MAIL")
                    {
                        sFrom = Address(sLine);
                        aTo.Clear();
                        sReply = sFrom == null ? "501 5.5.4 syntax: MAIL FROM:<address>" : "250 2.1.0 ok";
                    }
                    else if (sCommand == "RCPT")
                    {
                        string sTo = Address(sLine);
                        if (sFrom == null)
                            sReply = "503 5.5.1 MAIL first";
                        else if (sTo == null || sTo.Equals(""))
                            sReply = "501 5.5.4 syntax: RCPT TO:<address>";
                        else if (m_aRefused.Contains(sTo.ToLowerInvariant()))
                            sReply = "550 5.1.1 <" + sTo + ">: mailbox unavailable";
                        else
                        {
                            aTo.Add(sTo);
                            sReply = "250 2.1.5 ok";
                        }
                    }
                    else if (sCommand == "DATA")
                    {
                        if (sFrom == null || aTo.Count == 0)
                            sReply = "503 5.5.1 no valid recipients";
                        else
                        {
                            pWriter.WriteLine("354 end data with <CR><LF>.<CR><LF>");
                            StringBuilder pMessage = new StringBuilder();
                            pMessage.Append("Return-Path: <" + sFrom + ">\r\n");
                            foreach (string sTo in aTo)
                                pMessage.Append("Delivered-To: " + sTo + "\r\n");
                            while ((sLine = pReader.ReadLine()) != null && sLine != ".")
                            {
                                // dot-stuffing (RFC 5321 4.5.2)
                                if (sLine.StartsWith(".")) sLine = sLine.Substring(1);
                                pMessage.Append(sLine + "\r\n");
                            }
                            if (sLine == null) break;
                            int iMessage = Store(pMessage.ToString(), pEncoding);
                            sReply = "250 2.0.0 ok: queued as " + iMessage;
                            sFrom = null;
                            aTo.Clear();
                        }
                    }
                    else if (sCommand == "RSET")
                    {
                        sFrom = null;
                        aTo.Clear();
                        sReply = "250 2.0.0 ok";
                    }
                    else if (sCommand == "NOOP")
                        sReply = "250 2.0.0 ok";
                    else if (sCommand == "QUIT")
                    {
                        pWriter.WriteLine("221 2.0.0 bye");
                        Console.WriteLine("{0} QUIT -> 221", sClient);
                        break;
                    }
                    else
                        sReply = "502 5.5.2 command not implemented";

                    pWriter.WriteLine(sReply);
                    Console.WriteLine("{0} {1} -> {2}", sClient, sCommand, sReply.Substring(0, 3));
                    Console.Out.Flush();
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("{0} ended: {1}", sClient, e.Message);
        }
    }

    // The address between < and > of "MAIL FROM:<a@b> SIZE=..." or "RCPT TO:<a@b>"; null when the
    // command has no <...>.
    static string Address(string sLine)
    {
        int iStart = sLine.IndexOf('<');
        int iEnd = iStart < 0 ? -1 : sLine.IndexOf('>', iStart);
        if (iStart < 0 || iEnd < 0) return null;
        return sLine.Substring(iStart + 1, iEnd - iStart - 1).Trim();
    }

    static int Store(string sMessage, Encoding pEncoding)
    {
        lock (m_pLock)
        {
            m_iMessage++;
            string sFile = Path.Combine(m_sFolder, m_iMessage.ToString(CultureInfo.InvariantCulture) + ".eml");
            File.WriteAllBytes(sFile + ".tmp", pEncoding.GetBytes(sMessage));
            File.Move(sFile + ".tmp", sFile);
            return m_iMessage;
        }
    }
}
