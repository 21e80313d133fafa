/*
 * Checks the companies and offices registry pages by adding and updating a row through each dialog
 * while a service-user session is current, then reading the stored record back from the service.
 * AsServiceUser swaps CManager.m_pSession for the duration of the test and always restores the
 * admin's session. Open hooks the dialog's Load event before showing it, so fields are set only
 * after loading. Submit confirms with F12 and waits for the close. Cell and KeyOf read the grid by
 * key or by title inside On. The same dialog instance is reused for both add and update.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Companies and offices (group g4): list, add and update through the dialogs, as the service user,
// who alone may change a company's title, status and country or an office's company and modules.
[Collection("Main")]
public class PagesG4Tests : MainTests
{

    public PagesG4Tests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Gives the value of sColumn in the first row whose key cell equals pKey, or null. Equals
    /// compares boxed values, so an int key matches only an int cell.
    /// </summary>
    static object Cell(CDataGridView pGrid, string sKeyColumn, object pKey, string sColumn)
    {
        foreach (DataGridViewRow pRow in pGrid.Rows)
            if (pKey.Equals(pRow.Cells[sKeyColumn].Value))
                return pRow.Cells[sColumn].Value;
        return null;
    }

    /// <summary>
    /// Gives the key of the first row titled sTitle, or null. The cast throws if the key cell does
    /// not hold an int.
    /// </summary>
    static int? KeyOf(CDataGridView pGrid, string sKeyColumn, string sTitle)
    {
        foreach (DataGridViewRow pRow in pGrid.Rows)
            if (pRow.Cells["sTitle"].Value as string == sTitle)
                return (int)pRow.Cells[sKeyColumn].Value;
        return null;
    }

    // Runs pAction with a service user's session as the client's session, then logs the admin back.
    void AsServiceUser(Action pAction)
    {
        TSession pAdmin = CManager.m_pSession;
        // Opens a second session for the service account. The asserts require that it exists and
        // is flagged as the service user before it replaces the current one.
        TSession pService = CManager.CreateServiceSession("service", "service", false);
        Assert.NotNull(pService);
        Assert.True(pService.m_bServiceUser);
        CManager.m_pSession = pService;
        // The finally restores the admin even when an assertion inside pAction fails, so later
        // tests in the shared collection run as admin.
        try { pAction(); }
        finally { CManager.m_pSession = pAdmin; }
    }

    // Opens pDialog with pOpen and waits until its Load handlers (which fill it) have run: under
    // Mono the form is already Visible before its Load event.
    T Open<T>(T pDialog, Action pOpen) where T : CWindow
    {
        // The handler is attached on the UI thread before pOpen shows the dialog, so the Load
        // event cannot be missed. Because it removes itself, reopening the same instance adds
        // exactly one fresh handler each time.
        System.Threading.ManualResetEventSlim pLoaded = new System.Threading.ManualResetEventSlim();
        EventHandler pHandler = null;
        pHandler = delegate { pDialog.Load -= pHandler; pLoaded.Set(); };
        m_pMain.On(() => { pDialog.Load += pHandler; return true; });
        pOpen();
        // Allows the load 60000 ms. A timeout fails the test with the dialog's type name.
        Assert.True(pLoaded.Wait(60000), typeof(T).Name + " loaded");
        MainSession.WaitFor(() => MainSession.Shown(pDialog), typeof(T).Name);
        return pDialog;
    }

    static void Submit(CWindow pDialog)
    {
        MainSession.SubmitShortcut(pDialog, Keys.F12);
        // The type name comes from the runtime type, since the parameter is declared as CWindow.
        MainSession.WaitFor(() => !MainSession.Shown(pDialog), pDialog.GetType().Name + " closed");
    }

    [Fact]
    public void CompaniesAddUpdateStored()
    {
        // Adds the country only when the service lacks it, so a rerun on the same data creates no
        // duplicate.
        if (m_pMain.Send("<GetCountries sCountry=\"SI\"/>")["Country"] == null)
            m_pMain.Send("<AddCountry sCountry=\"SI\" sTitle=\"Slovenija\"/>");
        CPageCompanies pPage = (CPageCompanies)m_pMain.OpenMenu("Registries", "Podjetja");
        CDataGridView pGrid = pPage.m_pDataGrid;
        // The seeded company, key 1, is listed before anything is added.
        Assert.Equal("Podjetje d.o.o.", m_pMain.On(() => Cell(pGrid, "iCompany", 1, "sTitle")));

        AsServiceUser(() =>
        {
            // Instance is read on the UI thread, and the toolbar click comes only after the Load
            // handler is hooked on that instance.
            CWndAddCompany pDialog = Open(m_pMain.On(() => CWndAddCompany.Instance), () => m_pMain.Toolbar("Add"));
            MainSession.On(pDialog, () =>
            {
                // For the service user the title is enabled, and a new dialog holds no company key
                // yet.
                Assert.True(pDialog.m_pTitle.Enabled);
                Assert.Null(pDialog.m_iCompany);
                pDialog.m_pTitle.m_pValue = "Trgovina G4 d.o.o.";
                pDialog.m_pStatus.m_pValue = 1;
                pDialog.m_pCountry.m_pValue = "SI";
                Assert.Equal("SI", pDialog.m_pCountry.m_pValue);
                pDialog.m_pId.m_pValue = "87654321";
                pDialog.m_pAddress.m_pValue = "Glavna 4";
                (pDialog.m_pModules["TS_ExchangeRates"] as CCheckBox).Checked = true;
                return true;
            });
            Submit(pDialog);
            MainSession.WaitFor(() => m_pMain.On(() => KeyOf(pGrid, "iCompany", "Trgovina G4 d.o.o.") != null), "new company in the list");
            // The key assigned by the service, read once the row is listed and then reused for
            // selecting, comparing and querying.
            int iCompany = m_pMain.On(() => KeyOf(pGrid, "iCompany", "Trgovina G4 d.o.o.").Value);
            Assert.Equal(1, m_pMain.On(() => Cell(pGrid, "iCompany", iCompany, "iStatus")));

            // Makes the new company current so that F2 opens it for update.
            m_pMain.On(() => { pPage.SelectCompany(iCompany); return true; });
            Open(pDialog, () => m_pMain.Key(Keys.F2));
            MainSession.On(pDialog, () =>
            {
                Assert.Equal("Glavna 4", pDialog.m_pAddress.m_pValue);
                // The module checked on add must be loaded back into its checkbox.
                Assert.True((pDialog.m_pModules["TS_ExchangeRates"] as CCheckBox).Checked);
                pDialog.m_pTitle.m_pValue = "Trgovina G4 2 d.o.o.";
                pDialog.m_pCity.m_pValue = "Ljubljana";
                return true;
            });
            Submit(pDialog);
            MainSession.WaitFor(() => m_pMain.On(() => Cell(pGrid, "iCompany", iCompany, "sTitle") as string == "Trgovina G4 2 d.o.o."), "updated company in the list");

            XmlElement pCompany = m_pMain.Send("<GetCompanies iCompany=\"" + iCompany + "\"/>")["Company"];
            Assert.Equal("Trgovina G4 2 d.o.o.", pCompany.GetAttribute("sTitle"));
            Assert.Equal("SI", pCompany.GetAttribute("sCountry"));
            Assert.Equal("Ljubljana", pCompany.GetAttribute("sCity"));
            // The stored company also carries a quotes header whose text holds the $COMPANYTITLE
            // placeholder, which this dialog never set.
            Assert.Contains("$COMPANYTITLE", pCompany["Quotes"]["Header"].GetAttribute("sNormal"));
            Assert.NotNull(pCompany.SelectSingleNode("Modules/Module[@sModule='TS_ExchangeRates']"));
            // TS_Rps is always on; whether a module works is still the licence's answer
            Assert.NotNull(pCompany.SelectSingleNode("Modules/Module[@sModule='TS_Rps']"));
            // Being stored in the module list is not enough for HasModule to return true for this
            // company.
            Assert.False(CCommon.HasModule("TS_ExchangeRates", pCompany));
        });
    }

    [Fact]
    public void OfficesAddUpdateStored()
    {
        CPageOffices pPage = (CPageOffices)m_pMain.OpenMenu("Registries", "Poslovalnice");
        CDataGridView pGrid = pPage.m_pDataGrid;
        // The seeded office, key 1, is listed with the seeded company's title.
        Assert.Equal("Poslovalnica 1", m_pMain.On(() => Cell(pGrid, "iOffice", 1, "sTitle")));
        Assert.Equal("Podjetje d.o.o.", m_pMain.On(() => Cell(pGrid, "iOffice", 1, "sCompany")));

        AsServiceUser(() =>
        {
            CWndAddOffice pDialog = Open(m_pMain.On(() => CWndAddOffice.Instance), () => m_pMain.Toolbar("Add"));
            MainSession.On(pDialog, () =>
            {
                // The company combo must be enabled in this session before it is set.
                Assert.True(pDialog.m_pCompany.Enabled);
                pDialog.m_pCompany.m_pValue = 1;
                pDialog.m_pTitle.m_pValue = "Poslovalnica G4";
                pDialog.m_pWholeSale.Checked = true;
                // Sets a module packet and one single module checkbox; both must come back on edit
                // and in the stored office.
                pDialog.m_pModulesPacket.m_pValue = "TS_Office_Basic";
                (pDialog.m_pModules["TS_TDr"] as CCheckBox).Checked = true;
                return true;
            });
            Submit(pDialog);
            MainSession.WaitFor(() => m_pMain.On(() => KeyOf(pGrid, "iOffice", "Poslovalnica G4") != null), "new office in the list");
            int iOffice = m_pMain.On(() => KeyOf(pGrid, "iOffice", "Poslovalnica G4").Value);

            m_pMain.On(() => { pPage.SelectOffice(iOffice); return true; });
            Open(pDialog, () => m_pMain.Key(Keys.F2));
            MainSession.On(pDialog, () =>
            {
                Assert.Equal(1, pDialog.m_pCompany.m_pValue);
                Assert.True(pDialog.m_pWholeSale.Checked);
                Assert.True((pDialog.m_pModules["TS_TDr"] as CCheckBox).Checked);
                pDialog.m_pTitle.m_pValue = "Poslovalnica G4 Center";
                // The bank account is set together with the flag to display it, and the stored
                // office must return the text unchanged, spaces included.
                pDialog.m_pDisplayBankAccount.Checked = true;
                pDialog.m_pBankAccount.m_pValue = "SI56 0201 0001 2345 678";
                return true;
            });
            Submit(pDialog);
            MainSession.WaitFor(() => m_pMain.On(() => Cell(pGrid, "iOffice", iOffice, "sTitle") as string == "Poslovalnica G4 Center"), "updated office in the list");

            // Queries by the key read from the grid. Company and flags come back as strings, so
            // they are compared as text.
            XmlElement pOffice = m_pMain.Send("<GetOffices iOffice=\"" + iOffice + "\"/>")["Office"];
            Assert.Equal("Poslovalnica G4 Center", pOffice.GetAttribute("sTitle"));
            Assert.Equal("1", pOffice.GetAttribute("iCompany"));
            Assert.Equal("true", pOffice.GetAttribute("bWholeSale"));
            Assert.Equal("TS_Office_Basic", pOffice.GetAttribute("sModulesPacket"));
            Assert.Equal("SI56 0201 0001 2345 678", pOffice.GetAttribute("sBankAccount"));
            Assert.NotNull(pOffice.SelectSingleNode("Modules/Module[@sModule='TS_TDr']"));
        });
    }
}
