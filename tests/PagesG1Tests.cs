/*
 * Exercises three registry pages through the running program's UI and checks the stored rows with
 * service queries through m_pMain.Send. A key opens the page's dialog (F1 adds, F2 edits the
 * current row). Confirm fills the dialog on its own thread and submits it with F12, and Row is
 * polled until the change shows in the grid. Each test reads the new id back from the service and
 * queries the updated record by it.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Registry pages of group g1 (Enote, Regije, Jeziki šifrantov) in the running program: open from
// the menu, add through the dialog, see the row, update it, and check what the service stored.
[Collection("Main")]
public class PagesG1Tests : MainTests
{

    public PagesG1Tests(MainSession pMain) : base(pMain)
    {
    }

    // Waits for the dialog the page opened, lets pFill enter values on its thread, presses its
    // "potrdi" (F12) button and waits for it to close.
    static void Confirm<T>(Func<T> pDialog, Action<T> pFill) where T : CWindow
    {
        // pDialog is called again on every poll, because the static instance is only set once the
        // dialog exists.
        MainSession.WaitFor(() => MainSession.Shown(pDialog()), typeof(T).Name + " shown");
        T pWindow = pDialog();
        MainSession.On(pWindow, () => { pFill(pWindow); return true; });
        // F12 is sent through SubmitShortcut, and the wait ends only when the dialog is closed, so
        // a refused input times out here.
        MainSession.SubmitShortcut(pWindow, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pWindow), typeof(T).Name + " closed");
    }

    // The row whose sColumn cell is sValue, or null; read on the window's thread.
    DataGridViewRow Row(CDataGridView pGrid, string sColumn, string sValue)
    {
        return m_pMain.On(() =>
        {
            // Compares with "as string", so a cell whose value is not a string never matches.
            foreach (DataGridViewRow pRow in pGrid.Rows)
                if (pRow.Cells[sColumn].Value as string == sValue)
                    return pRow;
            return null;
        });
    }

    // Makes the row the grid's current one and presses F2 (popravi).
    void Edit(CDataGridView pGrid, DataGridViewRow pRow)
    {
        // The current cell must be in pRow before F2, since F2 edits the current row.
        m_pMain.On(() => { pGrid.CurrentCell = pRow.Cells["sTitle"]; return true; });
        m_pMain.Key(Keys.F2);
    }

    [Fact]
    public void UnitsAddUpdate()
    {
        CPageUnits pPage = Assert.IsType<CPageUnits>(m_pMain.OpenMenu("Registries", "Enote"));
        CDataGridView pGrid = pPage.m_pDataGrid;

        m_pMain.Key(Keys.F1);
        Confirm(() => CWndAddUnit.m_pInstance, p => { p.m_pTitle.m_pValue = "kg"; p.m_pWeight.m_pValue = true; });
        MainSession.WaitFor(() => Row(pGrid, "sTitle", "kg") != null, "unit kg in the list");
        // Row is read again after the wait, because the wait keeps only a yes or no.
        DataGridViewRow pRow = Row(pGrid, "sTitle", "kg");
        // The grid holds a bool, while the service reply below holds the text "true".
        Assert.Equal(true, m_pMain.On(() => pRow.Cells["bWeight"].Value));
        Assert.Equal("kg", m_pMain.On(() => pRow.Cells["sTitle"].FormattedValue));
        XmlElement pUnit = m_pMain.Send("<GetUnits sTitle=\"kg\"/>")["Unit"];
        Assert.Equal("true", pUnit.GetAttribute("bWeight"));
        string sUnit = pUnit.GetAttribute("iUnit");
        // iUnit is compared as text, because the service returns it as an attribute.
        Assert.Equal(sUnit, m_pMain.On(() => pRow.Cells["iUnit"].Value).ToString());

        Edit(pGrid, pRow);
        Confirm(() => CWndAddUnit.m_pInstance, p =>
        {
            Assert.Equal("kg", p.m_pTitle.m_pValue);
            Assert.Equal(true, p.m_pWeight.m_pValue);
            p.m_pTitle.m_pValue = "kilogram";
        });
        MainSession.WaitFor(() => Row(pGrid, "sTitle", "kilogram") != null, "unit kilogram in the list");
        // The old title is gone, so the edit renamed the row instead of adding a new one.
        Assert.Null(Row(pGrid, "sTitle", "kg"));
        pUnit = m_pMain.Send("<GetUnits iUnit=\"" + sUnit + "\"/>")["Unit"];
        Assert.Equal("kilogram", pUnit.GetAttribute("sTitle"));
        Assert.Equal("true", pUnit.GetAttribute("bWeight"));
    }

    [Fact]
    public void RegionsAddUpdate()
    {
        CPageRegions pPage = Assert.IsType<CPageRegions>(m_pMain.OpenMenu("Registries", "Regije"));
        CDataGridView pGrid = pPage.m_pDataGrid;

        m_pMain.Key(Keys.F1);
        // The currency is typed in lower case; the asserts below expect "EUR" both in the grid and
        // in the service, so it is stored in upper case.
        Confirm(() => CWndAddRegion.m_pInstance, p => { p.m_pTitle.m_pValue = "Slovenija"; p.m_pCurrency.m_pValue = "eur"; });
        MainSession.WaitFor(() => Row(pGrid, "sTitle", "Slovenija") != null, "region in the list");
        DataGridViewRow pRow = Row(pGrid, "sTitle", "Slovenija");
        Assert.Equal("EUR", m_pMain.On(() => pRow.Cells["sCurrency"].Value));
        XmlElement pRegion = m_pMain.Send("<GetRegions sTitle=\"Slovenija\"/>")["Region"];
        Assert.Equal("EUR", pRegion.GetAttribute("sCurrency"));
        string sRegion = pRegion.GetAttribute("iRegion");

        Edit(pGrid, pRow);
        Confirm(() => CWndAddRegion.m_pInstance, p =>
        {
            Assert.Equal("Slovenija", p.m_pTitle.m_pValue);
            Assert.Equal("EUR", p.m_pCurrency.m_pValue);
            p.m_pTitle.m_pValue = "Hrvaška";
            p.m_pCurrency.m_pValue = "HRK";
        });
        MainSession.WaitFor(() => Row(pGrid, "sTitle", "Hrvaška") != null, "updated region in the list");
        Assert.Equal("HRK", m_pMain.On(() => Row(pGrid, "sTitle", "Hrvaška").Cells["sCurrency"].Value));
        pRegion = m_pMain.Send("<GetRegions iRegion=\"" + sRegion + "\"/>")["Region"];
        Assert.Equal("Hrvaška", pRegion.GetAttribute("sTitle"));
        Assert.Equal("HRK", pRegion.GetAttribute("sCurrency"));
    }

    // The languages page only adds and deletes; an added language is listed with its titles from
    // packets/Languages.xml and is no longer offered by the dialog.
    [Fact]
    public void LanguagesAdd()
    {
        CPageLanguages pPage = Assert.IsType<CPageLanguages>(m_pMain.OpenMenu("Registries", "Jeziki šifrantov"));
        CDataGridView pGrid = pPage.m_pDataGrid;

        m_pMain.Key(Keys.F1);
        Confirm(() => CWndAddLanguage.m_pInstance, p =>
        {
            // The dialog opens with no language chosen.
            Assert.Null(p.m_pLanguage.m_pValue);
            p.m_pLanguage.m_pValue = "DE";
            Assert.Equal("DE", p.m_pLanguage.m_pValue);
        });
        MainSession.WaitFor(() => Row(pGrid, "sLanguage", "DE") != null, "language DE in the list");
        Assert.Equal("nemščina (Deutsch)", m_pMain.On(() => Row(pGrid, "sLanguage", "DE").Cells["sTitle"].Value));
        Assert.NotNull(m_pMain.Send("<GetLanguages sLanguage=\"DE\"/>")["Language"]);

        m_pMain.Key(Keys.F1);
        MainSession.WaitFor(() => MainSession.Shown(CWndAddLanguage.m_pInstance), "language dialog again");
        CWndAddLanguage pDialog = CWndAddLanguage.m_pInstance;
        MainSession.On(pDialog, () =>
        {
            // After DE is added, the list still offers other languages, and none of them is DE.
            Assert.True(pDialog.m_pLanguage.Items.Count > 1);
            foreach (CComboBoxItem pItem in pDialog.m_pLanguage.Items)
                Assert.NotEqual("DE", pItem.m_pValue as string);
            return true;
        });
        // the dialog has no cancel button; Escape closes it
        MainSession.On(pDialog, () => { pDialog.ForceOnKeyDown(new KeyEventArgs(Keys.Escape)); return true; });
        MainSession.WaitFor(() => !MainSession.Shown(pDialog), "language dialog closed");
    }
}
