using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The client's start-up, login and first page, run in this process against the service stand-in.
public class ClientTests
{
    const string LOGIN_ERROR = "Napačno uporabniško ime ali geslo.";

    static string Options(int iPort)
    {
        return "<?xml version=\"1.0\" encoding=\"utf-8\"?><Options><Manager sServiceAddress=\"http://127.0.0.1:" + iPort +
            "\" sUsername=\"pos1\" sPassword=\"pos1pass\" sLanguage=\"SL\" /></Options>";
    }

    static string Address(int iPort) { return "http://127.0.0.1:" + iPort; }

    static void WaitFor(Func<bool> pCondition, string sWhat)
    {
        for (int i = 0; i < 600; i++)
        {
            try
            {
                if (pCondition())
                    return;
            }
            catch (InvalidOperationException) { }
            Thread.Sleep(100);
        }
        string sDebug = Path.Combine(StandIns.Bin, "debug.txt");
        throw new TimeoutException(sWhat + (File.Exists(sDebug) ? "\n" + File.ReadAllText(sDebug) : ""));
    }

    static T On<T>(Control pControl, Func<T> pFunction)
    {
        return (T)pControl.Invoke(pFunction);
    }

    static bool Shown(Form pForm)
    {
        return pForm != null && pForm.IsHandleCreated && On(pForm, () => pForm.Visible);
    }

    static XmlElement GetCountry(TSession pSession, string sCountry)
    {
        CCommunicationDocument pPacket = new CCommunicationDocument();
        XmlElement pGet = pPacket.CreateElement("GetCountries");
        pGet.SetAttribute("sCountry", sCountry);
        pPacket["Packet"].AppendChild(pGet);
        CCommunicationDocument pResult = CManager.Send(pSession, pPacket, 5000, 5000, 5000, false, false, false, false) as CCommunicationDocument;
        Assert.NotNull(pResult);
        return pResult["Packet"]["Country"];
    }

    static string[] GridRow(CPageCountries pPage, string sCountry)
    {
        foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
            if (pRow.Cells["sCountry"].Value as string == sCountry)
                return new[] { sCountry, pRow.Cells["sTitle"].Value as string };
        return null;
    }

    // Checks the title the shown country dialog offers, enters another and confirms it with the
    // dialog's "potrdi" (F12) button.
    static void SubmitCountry(string sCountry, string sShownTitle, string sTitle)
    {
        // the dialog is made by the page on the window's thread
        WaitFor(() => Shown(CWndAddCountry.m_pInstance), "country dialog");
        CWndAddCountry pDialog = CWndAddCountry.m_pInstance;
        WaitFor(() => On(pDialog, () => pDialog.m_pCountry.Items.Count > 0), "countries in the dialog");
        On(pDialog, () =>
        {
            if (pDialog.m_pCountry.Enabled)
                pDialog.m_pCountry.m_pValue = sCountry;
            Assert.Equal(sCountry, pDialog.m_pCountry.m_pValue);
            Assert.Equal(sShownTitle, pDialog.m_pTitle.m_pValue);
            pDialog.m_pTitle.m_pValue = sTitle;
            foreach (CButton pButton in pDialog.m_aShortcutsButtons)
                if (pButton.m_pData is Keys && (Keys)pButton.m_pData == Keys.F12)
                    pButton.RaiseSubmit();
            return true;
        });
        WaitFor(() => !Shown(pDialog), "country dialog closed");
    }

    [Fact]
    public void MainLogsInShowsMenuAndCountriesJobPersists()
    {
        string sData = StandIns.TempFolder("wrxdata");
        string sOptions = Path.Combine(StandIns.Bin, "WellaRix.xml");
        int iPort = StandIns.FreePort();
        Process pService = StandIns.StartService(sData, iPort);
        Thread pThread = null;
        try
        {
            File.WriteAllText(sOptions, Options(iPort));
            int iExitCode = -1;
            pThread = new Thread(() => iExitCode = CManager.Main(new[] { "--username=admin", "--password=admin" }));
            pThread.SetApartmentState(ApartmentState.STA);
            pThread.IsBackground = true;
            pThread.Start();

            // a) start-up and login: the menu has its groups, the status bar shows the user
            WaitFor(() => !pThread.IsAlive || Shown(CWndManager.m_pInstance), "main window");
            Assert.True(pThread.IsAlive, "Main ended with " + iExitCode);
            CWndManager pWnd = CWndManager.m_pInstance;
            On(pWnd, () =>
            {
                Assert.Equal(new[] { "Program", "Registries", "Settings" }, new[] { pWnd.m_pMenu.Items[0].Name, pWnd.m_pMenu.Items[1].Name, pWnd.m_pMenu.Items[2].Name });
                foreach (ToolStripMenuItem pGroup in pWnd.m_pMenu.Items)
                    Assert.NotEmpty(pGroup.DropDownItems);
                Assert.Equal("Administrator", (pWnd.m_pLayout["pUsername"].Label as Label).Text);
                Assert.Equal("admin", CManager.m_pSession.m_sUsername);
                // Countries from the menu
                ((ToolStripMenuItem)pWnd.m_pMenu.Items[1]).DropDownItems[0].PerformClick();
                Assert.Same(CPageCountries.m_pInstance, pWnd.m_pTabControl.SelectedPage);
                Assert.Empty(CPageCountries.m_pInstance.m_pDataGrid.Rows);
                return true;
            });
            CPageCountries pPage = CPageCountries.m_pInstance;

            // b) countries: add with the toolbar's Add, then update with F2
            pWnd.BeginInvoke((Action)(() => pWnd.OnSubmit(pWnd.m_pToolbarButtons.Controls["Add"], EventArgs.Empty)));
            SubmitCountry("AD", "Andora", "Andora (AD)");
            WaitFor(() => On(pWnd, () => GridRow(pPage, "AD") != null), "new country in the list");
            Assert.Equal("Andora (AD)", On(pWnd, () => GridRow(pPage, "AD"))[1]);

            pWnd.BeginInvoke((Action)(() => pWnd.ForceOnKeyDown(new KeyEventArgs(Keys.F2))));
            SubmitCountry("AD", "Andora (AD)", "Kneževina Andora");
            WaitFor(() => On(pWnd, () => GridRow(pPage, "AD")[1] == "Kneževina Andora"), "updated country in the list");

            // closing the window ends Main with 0
            pWnd.BeginInvoke((Action)(() => pWnd.Close()));
            Assert.True(pThread.Join(30000), "Main did not end");
            Assert.Equal(0, iExitCode);

            // the change is kept by the service across its restart
            StandIns.Stop(pService);
            iPort = StandIns.FreePort();
            pService = StandIns.StartService(sData, iPort);
            TSession pSession = CManager.CreateSession(Address(iPort), "pos1", "pos1pass", "admin", "admin", false);
            Assert.NotNull(pSession);
            Assert.Equal("Kneževina Andora", GetCountry(pSession, "AD").GetAttribute("sTitle"));
        }
        finally
        {
            if (pThread != null && pThread.IsAlive && CWndManager.m_pInstance != null && CWndManager.m_pInstance.IsHandleCreated)
                CWndManager.m_pInstance.BeginInvoke((Action)(() => CManager.Die(true)));
            StandIns.Stop(pService);
            StandIns.Delete(sData);
            File.Delete(sOptions);
            File.Delete(Path.Combine(StandIns.Bin, "debug.txt"));
        }
    }

    [Fact]
    public void WrongPasswordAndUnreachableServiceGiveNull()
    {
        string sData = StandIns.TempFolder("wrxdata");
        int iPort = StandIns.FreePort();
        Process pService = StandIns.StartService(sData, iPort);
        try
        {
            CManager.m_sLastError = null;
            Assert.Null(CManager.CreateSession(Address(iPort), "pos1", "pos1pass", "admin", "wrong", false));
            Assert.Equal(LOGIN_ERROR, CManager.m_sLastError);

            CManager.m_sLastError = null;
            Assert.Null(CManager.CreateSession(Address(iPort), "pos1", "wrong", "admin", "admin", false));
            Assert.Equal(LOGIN_ERROR, CManager.m_sLastError);

            TSession pNowhere = new TSession();
            pNowhere.m_sAddress = Address(StandIns.FreePort());
            CManager.m_sLastError = null;
            CCommunicationDocument pPacket = new CCommunicationDocument();
            pPacket["Packet"].AppendChild(pPacket.CreateElement("GetCountries"));
            Assert.Null(CManager.Send(pNowhere, pPacket, 3000, 3000, 3000, false, false, false, false));
            Assert.False(string.IsNullOrEmpty(CManager.m_sLastError));
        }
        finally
        {
            StandIns.Stop(pService);
            StandIns.Delete(sData);
            File.Delete(Path.Combine(StandIns.Bin, "debug.txt"));
        }
    }
}
