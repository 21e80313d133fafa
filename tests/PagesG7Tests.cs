/*
 * Checks the services page and the price list titles page of the running program. The services
 * test adds and renames a service through CWndAddService, ticking the first office for syncing,
 * and compares the page's list with what the service reports. SubmitService does the dialog part
 * and ServiceRow finds a row by title. The price list test writes two titles, then reads them back
 * both from the options file and by reloading the page.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Pages of group g7 opened from the main menu of the running program (MainSession).
[Collection("Main")]
public class PagesG7Tests : MainTests
{

    public PagesG7Tests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Reads grid rows directly, so callers run it through m_pMain.On; the as string cast means a
    /// null or non-string title cell never matches.
    /// </summary>
    static DataGridViewRow ServiceRow(CPageServices pPage, string sTitle)
    {
        foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
            if (pRow.Cells["sTitle"].Value as string == sTitle)
                return pRow;
        return null;
    }

    // Fills the shown service dialog and confirms it with its "potrdi" (F12) button.
    static void SubmitService(string sShownTitle, string sTitle, string sUsername, string sPassword)
    {
        // The dialog is taken from its static instance only after it shows, so a stale or unset
        // instance is never filled.
        MainSession.WaitFor(() => MainSession.Shown(CWndAddService.m_pInstance), "service dialog");
        CWndAddService pDialog = CWndAddService.m_pInstance;
        // Row 0 of the offices grid is read and ticked below, so the wait lasts until the dialog
        // has filled it.
        MainSession.WaitFor(() => MainSession.On(pDialog, () => pDialog.m_pSyncOffices.Rows.Count > 0), "offices in the service dialog");
        MainSession.On(pDialog, () =>
        {
            // sShownTitle is "" when adding and the old title when editing, so this also proves
            // that F2 opened the chosen row.
            Assert.Equal(sShownTitle, pDialog.m_pTitle.m_pValue as string);
            Assert.Equal("Poslovalnica 1", pDialog.m_pSyncOffices.Rows[0].Cells["sOfficeTitle"].Value);
            Assert.Equal("Podjetje d.o.o.", pDialog.m_pSyncOffices.Rows[0].Cells["sCompanyTitle"].Value);
            pDialog.m_pTitle.m_pValue = sTitle;
            pDialog.m_pUsername.m_pValue = sUsername;
            pDialog.m_pPassword.m_pValue = sPassword;
            pDialog.m_pSyncOffices.Rows[0].Cells["bSync"].Value = true;
            return true;
        });
        MainSession.SubmitShortcut(pDialog, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pDialog), "service dialog closed");
    }

    [Fact]
    public void ServicesAddAndUpdateReachTheService()
    {
        CPageServices pPage = Assert.IsType<CPageServices>(m_pMain.OpenMenu("Settings", "Servisi"));
        // the page's own reloads (InitializePage after each save) are what is checked here; the
        // 2-second auto refresh would keep polling while later tests run, so it is switched off
        m_pMain.On(() => pPage.m_pAutoRefresh.Checked = false);
        Assert.Null(m_pMain.On(() => ServiceRow(pPage, "Servis Maribor")));

        m_pMain.Toolbar("Add");
        SubmitService("", "Servis Maribor", "mb", "geslo");
        MainSession.WaitFor(() => m_pMain.On(() => ServiceRow(pPage, "Servis Maribor") != null), "new service in the list");
        Assert.Equal("mb", m_pMain.On(() => ServiceRow(pPage, "Servis Maribor").Cells["sUsername"].Value));

        // The current cell is put on the added row so that F2 edits it.
        m_pMain.On(() => pPage.m_pDataGrid.CurrentCell = pPage.m_pDataGrid["sTitle", ServiceRow(pPage, "Servis Maribor").Index]);
        m_pMain.Key(Keys.F2);
        SubmitService("Servis Maribor", "Servis Maribor 2", "mb2", "geslo2");
        MainSession.WaitFor(() => m_pMain.On(() => ServiceRow(pPage, "Servis Maribor 2") != null), "updated service in the list");
        // The old title is gone from the list, so the save renamed the row instead of adding
        // another.
        Assert.Null(m_pMain.On(() => ServiceRow(pPage, "Servis Maribor")));

        // sTitle filters the reply; SelectSingleNode gives null when no service has that title,
        // which the next assert catches.
        XmlElement pService = m_pMain.Send("<GetServices sTitle=\"Servis Maribor 2\"/>").SelectSingleNode("Services/Service") as XmlElement;
        Assert.NotNull(pService);
        Assert.Equal("mb2", pService.GetAttribute("sUsername"));
        Assert.Equal("geslo2", pService.GetAttribute("sPassword"));
        // The office ticked in the dialog is stored as an Office child with id 1.
        Assert.Equal("1", (pService.SelectSingleNode("Office") as XmlElement).GetAttribute("iOffice"));
        // Only one service exists in all, which also shows that the edit did not add a second one.
        Assert.Single(m_pMain.Send("<GetServices/>").SelectNodes("Services/Service"));
    }

    [Fact]
    public void PriceListTitlesAreKeptInTheOptions()
    {
        CPagePriceLists pPage = Assert.IsType<CPagePriceLists>(m_pMain.OpenMenu("Settings", "Posebni ceniki"));
        m_pMain.On(() =>
        {
            (pPage.m_pPriceListsTitles["sPriceListTitle2"] as CTextBox).m_pValue = "Veleprodaja";
            (pPage.m_pValuesTitles["sValueTitle3"] as CTextBox).m_pValue = "Cena za člane";
            return true;
        });

        // written to the options file at once
        XmlDocument pOptions = new XmlDocument();
        // The options file is read from StandIns.Bin, the folder the program runs from.
        pOptions.Load(Path.Combine(StandIns.Bin, "WellaRix.xml"));
        Assert.Equal("Veleprodaja", (pOptions.SelectSingleNode("Options/PriceLists/PriceListsTitles") as XmlElement).GetAttribute("sPriceListTitle2"));
        Assert.Equal("Cena za člane", (pOptions.SelectSingleNode("Options/PriceLists/ValuesTitles") as XmlElement).GetAttribute("sValueTitle3"));

        // and shown again when the page is loaded anew
        m_pMain.On(() =>
        {
            (pPage.m_pPriceListsTitles["sPriceListTitle2"] as CTextBox).m_bEventsDisabled = true;
            (pPage.m_pPriceListsTitles["sPriceListTitle2"] as CTextBox).m_pValue = "";
            (pPage.m_pPriceListsTitles["sPriceListTitle2"] as CTextBox).m_bEventsDisabled = false;
            // The box was cleared with events disabled, so the empty value was not written back,
            // and InitializePage has to restore the title from the options.
            pPage.InitializePage();
            Assert.Equal("Veleprodaja", (pPage.m_pPriceListsTitles["sPriceListTitle2"] as CTextBox).m_pValue);
            return true;
        });
    }
}
