using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The e-mail settings page (Nastavitve/E-mail): the SMTP settings and the templates are kept in
// WellaRix.xml, and its test mail goes through the internal client (CWndSendMail) to the SMTP
// stand-in (stubs/Smtp), which keeps each message in a folder.
[Collection("Main")]
public class MailTests : MainTests
{

    public MailTests(MainSession pMain) : base(pMain)
    {
    }

    // The SMTP stand-in on a free port, keeping the messages in a new folder; refuses sRefused.
    static void WithSmtp(string sRefused, Action<int, string> pTest)
    {
        int iPort = StandIns.FreePort();
        string sMail = StandIns.TempFolder("wrxmail");
        ProcessStartInfo pInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(StandIns.Root, "stubs/Smtp/bin", Path.GetFileName(Path.GetDirectoryName(StandIns.Bin.TrimEnd('/'))), "net48/Smtp.exe") +
            "\" --port=" + iPort + " --mail=\"" + sMail + "\" --refuse=" + sRefused);
        pInfo.UseShellExecute = false;
        pInfo.RedirectStandardOutput = true;
        Process pSmtp = null;
        try
        {
            pSmtp = Process.Start(pInfo);
            string sLine = pSmtp.StandardOutput.ReadLine();
            Assert.True(sLine != null && sLine.Contains("listening on"), "smtp stand-in: " + sLine);
            // the log is read on, so that the stand-in never blocks on a full pipe
            pSmtp.StandardOutput.ReadToEndAsync();
            pTest(iPort, sMail);
        }
        finally
        {
            StandIns.Stop(pSmtp);
            StandIns.Delete(sMail);
        }
    }

    // Opens the page and fills in the internal client with the stand-in on iPort, as a user would.
    CPageEmailSettings Settings(int iPort)
    {
        CPageEmailSettings pPage = Assert.IsType<CPageEmailSettings>(m_pMain.OpenMenu("Settings", "E-mail"));
        MainSession.On(pPage, () =>
        {
            pPage.m_pClientType.m_pValue = 2;
            pPage.m_pAddress.m_pValue = "127.0.0.1";
            pPage.m_pPort.m_pValue = iPort;
            pPage.m_pSsl.Checked = false;
            pPage.m_pSender.m_pValue = "Trgovina Šmarje";
            pPage.m_pFrom.m_pValue = "blagajna@trgovina.example";
            return true;
        });
        return pPage;
    }

    static XmlElement Options(string sElement)
    {
        // The program may be writing the file at that moment: read it once it is whole.
        XmlDocument pOptions = new XmlDocument();
        MainSession.WaitFor(() => { try { pOptions.Load(Path.Combine(StandIns.Bin, "WellaRix.xml")); return true; } catch (XmlException) { return false; } }, "options file");
        return pOptions["Options"][sElement];
    }

    // Waits for the shared input window, types sValue and confirms it.
    static void Input(string sValue)
    {
        MainSession.WaitFor(() => MainSession.Shown(CWndInput.m_pInstance), "input window");
        CWndInput pInput = CWndInput.m_pInstance;
        MainSession.On(pInput, () => { pInput.m_pInput.m_pValue = sValue; pInput.Submit(); return true; });
        MainSession.WaitFor(() => !MainSession.Shown(pInput), "input window closed");
    }

    // Presses "pošlji testni e-mail" and waits for the mail window with the test message.
    CWndSendMail TestMail(CPageEmailSettings pPage)
    {
        pPage.BeginInvoke((Action)(() => pPage.m_pTest.RaiseSubmit()));
        MainSession.WaitFor(() => MainSession.Shown(CWndSendMail.m_pInstance), "mail window");
        CWndSendMail pWnd = CWndSendMail.m_pInstance;
        Assert.Equal("Test", MainSession.On(pWnd, () => pWnd.m_pSubject.m_pValue));
        Assert.Equal("blagajna@trgovina.example", MainSession.On(pWnd, () => pWnd.m_pFrom.Text));
        return pWnd;
    }

    static void Press(CWindow pForm, Keys eKey)
    {
        pForm.BeginInvoke((Action)(() => pForm.ForceOnKeyDown(new KeyEventArgs(eKey))));
    }

    // Waits for the message box the window's thread shows, closes it and returns its text.
    string CloseMessageBox(string sWhat)
    {
        Form pBox = null;
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name.Contains("MessageBox") && pForm.Visible)
                    return pForm;
            return (Form)null;
        })) != null, sWhat);
        // Mono's message box draws its text itself (field msgbox_text)
        System.Reflection.FieldInfo pField = pBox.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        string sText = m_pMain.On(() => pField == null ? pBox.Text : pField.GetValue(pBox) as string);
        m_pMain.On(() => { pBox.Close(); return true; });
        MainSession.WaitFor(() => m_pMain.On(() => !pBox.Visible), sWhat + " closed");
        return sText;
    }

    // A header of the stored message, its encoded words (=?utf-8?Q?...?=, =?utf-8?B?...?=) decoded.
    static string Header(string sMessage, string sName)
    {
        Match pHeader = Regex.Match(sMessage, "^" + sName + ": (.*(?:\r\n[ \t].*)*)", RegexOptions.Multiline);
        Assert.True(pHeader.Success, sName + " in\n" + sMessage);
        string sValue = Regex.Replace(pHeader.Groups[1].Value.TrimEnd('\r'), "\r\n[ \t]", "");
        return Regex.Replace(sValue, @"=\?utf-8\?([QB])\?(.*?)\?=", m =>
        {
            if (m.Groups[1].Value.ToUpper() == "B")
                return Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[2].Value));
            string sWord = m.Groups[2].Value;
            MemoryStream pBytes = new MemoryStream();
            for (int i = 0; i < sWord.Length; i++)
                if (sWord[i] == '=') { pBytes.WriteByte(Convert.ToByte(sWord.Substring(i + 1, 2), 16)); i += 2; }
                else pBytes.WriteByte(sWord[i] == '_' ? (byte)' ' : (byte)sWord[i]);
            return Encoding.UTF8.GetString(pBytes.ToArray());
        }, RegexOptions.IgnoreCase);
    }

    [Fact]
    public void EmailPageSavesSettingsAndTemplates()
    {
        CPageEmailSettings pPage = Settings(2525);
        XmlElement pSendMail = Options("SendMail");
        Assert.Equal("2", pSendMail.GetAttribute("iClientType"));
        Assert.Equal("127.0.0.1", pSendMail.GetAttribute("sMailServer"));
        Assert.Equal("2525", pSendMail.GetAttribute("iMailPort"));
        Assert.Equal("blagajna@trgovina.example", pSendMail.GetAttribute("sMailFrom"));
        Assert.Equal("Trgovina Šmarje", pSendMail.GetAttribute("sMailSender"));
        Assert.True(MainSession.On(pPage, () => pPage.m_pLayout["pAddressContainer"].m_bVisible));

        // F1 adds a template by its title, "uredi zadevo" gives it a subject
        m_pMain.Key(Keys.F1);
        Input("Račun");
        MainSession.WaitFor(() => MainSession.On(pPage, () => pPage.m_pTemplates.Rows.Count == 1), "template in the grid");
        MainSession.On(pPage, () => { pPage.m_pTemplates.CurrentCell = pPage.m_pTemplates.Rows[0].Cells["sTitle"]; return true; });
        pPage.BeginInvoke((Action)(() => pPage.m_pSubject.RaiseSubmit()));
        Input("Vaš račun");
        // the page stores the subject once the input window has given it back
        MainSession.WaitFor(() => Options("MailTemplates")["MailTemplate"].GetAttribute("sSubject") != "", "subject stored");
        XmlElement pTemplate = Options("MailTemplates")["MailTemplate"];
        Assert.Equal("Račun", pTemplate.GetAttribute("sTitle"));
        Assert.Equal("Vaš račun", pTemplate.GetAttribute("sSubject"));

        // the page shows what is stored when it is opened again
        MainSession.On(pPage, () => { pPage.m_pAddress.m_pValue = ""; pPage.InitializePage(); return true; });
        Assert.Equal("", MainSession.On(pPage, () => pPage.m_pAddress.m_pValue));
        Assert.Equal("Vaš račun", MainSession.On(pPage, () => pPage.m_pTemplates.Rows[0].Cells["sSubject"].Value));
    }

    [Fact]
    public void TestMailGoesThroughSmtpServer()
    {
        WithSmtp("nobody@kupec.example", delegate (int iPort, string sMail)
        {
            CWndSendMail pWnd = TestMail(Settings(iPort));
            MainSession.On(pWnd, () => { ((CWndSendMail.TRecipient)pWnd.m_pRecipients[0]).m_pRecipient.m_pValue = "kupec@kupec.example"; return true; });
            Press(pWnd, Keys.F12);
            MainSession.WaitFor(() => !MainSession.Shown(pWnd), "mail window closed");

            string sFile = Path.Combine(sMail, "1.eml");
            MainSession.WaitFor(() => File.Exists(sFile), "message at the smtp stand-in");
            string sMessage = File.ReadAllText(sFile, Encoding.GetEncoding(28591));
            Assert.Equal("kupec@kupec.example", Header(sMessage, "Delivered-To"));
            Assert.Equal("<blagajna@trgovina.example>", Header(sMessage, "Return-Path"));
            Assert.Equal("\"Trgovina Šmarje\" <blagajna@trgovina.example>", Header(sMessage, "From"));
            Assert.Equal("Test", Header(sMessage, "Subject"));
            string sBody = sMessage.Substring(sMessage.IndexOf("\r\n\r\n") + 4).Trim();
            if (Header(sMessage, "Content-Transfer-Encoding") == "base64")
                sBody = Encoding.UTF8.GetString(Convert.FromBase64String(sBody));
            Assert.Equal("Testno sporočilo", sBody);
        });
    }

    [Fact]
    public void TestMailErrors()
    {
        WithSmtp("nobody@kupec.example", delegate (int iPort, string sMail)
        {
            CWndSendMail pWnd = TestMail(Settings(iPort));

            // no recipient
            Press(pWnd, Keys.F12);
            Assert.Contains("Prejemnik ni vpisan.", CloseMessageBox("no recipient"));
            Assert.True(MainSession.Shown(pWnd));

            // a recipient the server refuses
            MainSession.On(pWnd, () => { ((CWndSendMail.TRecipient)pWnd.m_pRecipients[0]).m_pRecipient.m_pValue = "nobody@kupec.example"; return true; });
            Press(pWnd, Keys.F12);
            Assert.Contains("Napaka pri pošiljanju e-maila.", CloseMessageBox("recipient refused"));
            Assert.True(MainSession.Shown(pWnd));
            Assert.Empty(Directory.GetFiles(sMail));

            Press(pWnd, Keys.Escape);
            MainSession.WaitFor(() => !MainSession.Shown(pWnd), "mail window closed");
        });

        // no SMTP server at that port
        CWndSendMail pWnd2 = TestMail(Settings(StandIns.FreePort()));
        MainSession.On(pWnd2, () => { ((CWndSendMail.TRecipient)pWnd2.m_pRecipients[0]).m_pRecipient.m_pValue = "kupec@kupec.example"; return true; });
        Press(pWnd2, Keys.F12);
        Assert.Contains("Napaka pri pošiljanju e-maila.", CloseMessageBox("no server"));
        Press(pWnd2, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pWnd2), "mail window closed");
    }
}
