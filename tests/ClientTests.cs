/*
 * Drives the client in this process through its menu, the countries page and its dialog, then
 * checks that the change reaches the service's data file. It also checks that bad credentials or
 * an unreachable address come back as null with an error text. The helpers share static CManager
 * state: Send and CreateSession report failure as null plus a text in CManager.m_sLastError, so
 * the tests clear that field before each call. SubmitCountry waits for the dialog the page opens,
 * fills and confirms it, then waits for it to close. GridRow and GetCountry then read the result
 * back, from the grid and from a second service.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The client's start-up, login and first page, run in this process against the service stand-in.
[Collection("Main")]
public class ClientTests : MainTests
{

    public ClientTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// The exact text CManager.m_sLastError must hold after each of the two refused logins in
    /// WrongPasswordAndUnreachableServiceGiveNull.
    /// </summary>
    const string LOGIN_ERROR = "Napačno uporabniško ime ali geslo.";

    static string Address(int iPort) { return "http://127.0.0.1:" + iPort; }

    /// <summary>
    /// Sends one GetCountries packet carrying sCountry to the service behind pSession and returns
    /// the first Country element of the reply, or null when the reply's Packet has none; a null
    /// reply fails the test instead of returning.
    /// </summary>
    static XmlElement GetCountry(TSession pSession, string sCountry)
    {
        CCommunicationDocument pPacket = new CCommunicationDocument();
        XmlElement pGet = pPacket.CreateElement("GetCountries");
        pGet.SetAttribute("sCountry", sCountry);
        pPacket["Packet"].AppendChild(pGet);
        // Send returns an object, so the as-cast gives null both for a failed send and for a reply
        // of another type, and the next assert turns either into a failure.
        CCommunicationDocument pResult = CManager.Send(pSession, pPacket, 5000, 5000, 5000, false, false, false, false) as CCommunicationDocument;
        Assert.NotNull(pResult);
        return pResult["Packet"]["Country"];
    }

    /// <summary>
    /// Returns { code, title } from the first grid row whose sCountry cell equals sCountry, or null
    /// when there is none; a cell whose value is not a string never matches, because the as-cast
    /// yields null.
    /// </summary>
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
        MainSession.WaitFor(() => MainSession.Shown(CWndAddCountry.m_pInstance), "country dialog");
        CWndAddCountry pDialog = CWndAddCountry.m_pInstance;
        // Waits until the country list holds entries before its value is touched.
        MainSession.WaitFor(() => MainSession.On(pDialog, () => pDialog.m_pCountry.Items.Count > 0), "countries in the dialog");
        MainSession.On(pDialog, () =>
        {
            // A disabled list is left as the dialog set it, and the next assert then requires that
            // it already shows sCountry, as on the update with F2.
            if (pDialog.m_pCountry.Enabled)
                pDialog.m_pCountry.m_pValue = sCountry;
            Assert.Equal(sCountry, pDialog.m_pCountry.m_pValue);
            // sShownTitle is the title the test expects the dialog to propose: the country's
            // default name for a new entry, the stored title for an update.
            Assert.Equal(sShownTitle, pDialog.m_pTitle.m_pValue);
            pDialog.m_pTitle.m_pValue = sTitle;
            // Every shortcut button whose data is the F12 key is submitted; buttons carrying other
            // data, or data that is not a Keys value, are skipped.
            foreach (CButton pButton in pDialog.m_aShortcutsButtons)
                if (pButton.m_pData is Keys && (Keys)pButton.m_pData == Keys.F12)
                    pButton.RaiseSubmit();
            return true;
        });
        // Waiting for the close keeps the caller from polling the grid while the dialog is still
        // finishing.
        MainSession.WaitFor(() => !MainSession.Shown(pDialog), "country dialog closed");
    }

    [Fact]
    public void MainLogsInShowsMenuAndCountriesJobPersists()
    {
        // a) start-up and login: the menu has its groups, the status bar shows the user
        CWndManager pWnd = m_pMain.Window;
        m_pMain.On(() =>
        {
            // The groups are compared by item Name and in order, and only the first five positions
            // are checked.
            Assert.Equal(new[] { "Program", "Cashier", "Registries", "Stock", "Settings" }, new[] { pWnd.m_pMenu.Items[0].Name, pWnd.m_pMenu.Items[1].Name, pWnd.m_pMenu.Items[2].Name, pWnd.m_pMenu.Items[3].Name, pWnd.m_pMenu.Items[4].Name });
            foreach (ToolStripMenuItem pGroup in pWnd.m_pMenu.Items)
                Assert.NotEmpty(pGroup.DropDownItems);
            // The status bar shows the user's display name while the session holds the login name.
            Assert.Equal("Administrator", (pWnd.m_pLayout["pUsername"].Label as Label).Text);
            Assert.Equal("admin", CManager.m_pSession.m_sUsername);
            return true;
        });

        // b) countries from the menu: add with the toolbar's Add, then update with F2
        CPageCountries pPage = Assert.IsType<CPageCountries>(m_pMain.OpenMenu("Registries", "Države"));
        // AD must be absent before the add, so the row found afterwards can only come from this
        // test.
        Assert.Null(m_pMain.On(() => GridRow(pPage, "AD")));
        m_pMain.Toolbar("Add");
        SubmitCountry("AD", "Andora", "Andora (AD)");
        // Polled, because the list is refreshed only after the dialog has closed.
        MainSession.WaitFor(() => m_pMain.On(() => GridRow(pPage, "AD") != null), "new country in the list");
        Assert.Equal("Andora (AD)", m_pMain.On(() => GridRow(pPage, "AD"))[1]);

        // F2 reopens the dialog for the page's current row, which the test expects to be the AD
        // row just added.
        m_pMain.Key(Keys.F2);
        SubmitCountry("AD", "Andora (AD)", "Kneževina Andora");
        MainSession.WaitFor(() => m_pMain.On(() => GridRow(pPage, "AD")[1] == "Kneževina Andora"), "updated country in the list");

        // the change is in the service's data file: a new stand-in started on it returns it
        string sCopy = StandIns.TempFolder("wrxdata");
        int iPort = StandIns.FreePort();
        Process pService = null;
        try
        {
            // The main session's data file is copied rather than shared, and the finally block
            // deletes the copy.
            File.Copy(Path.Combine(m_pMain.m_sData, "Data.xml"), Path.Combine(sCopy, "Data.xml"));
            pService = StandIns.StartService(sCopy, iPort);
            // A fresh session against the copy, so the title is read from the file and not from
            // the running service.
            TSession pSession = CManager.CreateSession(Address(iPort), "pos1", "pos1pass", "admin", "admin", false);
            Assert.NotNull(pSession);
            Assert.Equal("Kneževina Andora", GetCountry(pSession, "AD").GetAttribute("sTitle"));
        }
        finally
        {
            // pService is still null if the copy or the start threw before it was set.
            StandIns.Stop(pService);
            StandIns.Delete(sCopy);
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
            // m_sLastError is static and outlives each call, so it is cleared first; otherwise a
            // text left by an earlier call could satisfy the assert.
            CManager.m_sLastError = null;
            Assert.Null(CManager.CreateSession(Address(iPort), "pos1", "pos1pass", "admin", "wrong", false));
            Assert.Equal(LOGIN_ERROR, CManager.m_sLastError);

            CManager.m_sLastError = null;
            Assert.Null(CManager.CreateSession(Address(iPort), "pos1", "wrong", "admin", "admin", false));
            Assert.Equal(LOGIN_ERROR, CManager.m_sLastError);

            // A session made by hand with only an address, on a port FreePort reported free and
            // where no service was started.
            TSession pNowhere = new TSession();
            pNowhere.m_sAddress = Address(StandIns.FreePort());
            CManager.m_sLastError = null;
            CCommunicationDocument pPacket = new CCommunicationDocument();
            pPacket["Packet"].AppendChild(pPacket.CreateElement("GetCountries"));
            // The failed connection comes back as null within the given waits with a non-empty
            // error text; the exact text is not checked.
            Assert.Null(CManager.Send(pNowhere, pPacket, 3000, 3000, 3000, false, false, false, false));
            Assert.False(string.IsNullOrEmpty(CManager.m_sLastError));
        }
        finally
        {
            StandIns.Stop(pService);
            StandIns.Delete(sData);
            // debug.txt in StandIns.Bin is deleted as well; File.Delete does nothing when the file
            // is absent.
            File.Delete(Path.Combine(StandIns.Bin, "debug.txt"));
        }
    }
}
