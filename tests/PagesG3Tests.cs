/*
 * Drives the tax rate and tax clause registry pages. Each test opens the page from the menu, adds
 * a row through its dialog, reopens it with F2 to change the title and more, and checks both the
 * grid and the XML the service returns. Row gives a row index by title. Edit makes that row
 * current and presses F2. Fill waits for the modal dialog, fills it on the dialog's thread,
 * confirms it with F12 and waits until it closes. This Fill has no separate load check, so
 * whatever it sets is applied as soon as the dialog is shown.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Group g3's registry pages, run in the program started by MainSession: tax rates and tax clauses.
[Collection("Main")]
public class PagesG3Tests : MainTests
{

    public PagesG3Tests(MainSession pMain) : base(pMain)
    {
    }

    // Index of the grid row whose sTitle is sTitle, or -1.
    static int Row(DataGridView pGrid, string sTitle)
    {
        // Returns an index rather than the row, so the value can be passed out of On and used on
        // the test thread. -1 means the title is not listed.
        foreach (DataGridViewRow pRow in pGrid.Rows)
            if (pRow.Cells["sTitle"].Value as string == sTitle)
                return pRow.Index;
        return -1;
    }

    // Waits for the dialog, fills it on its thread, confirms it with F12 "potrdi" and waits until it closes.
    static void Fill<T>(Func<T> pInstance, Action<T> pFill) where T : CWindow
    {
        MainSession.WaitFor(() => MainSession.Shown(pInstance()), typeof(T).Name);
        T pDialog = pInstance();
        MainSession.On(pDialog, () => { pFill(pDialog); return true; });
        MainSession.SubmitShortcut(pDialog, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pDialog), typeof(T).Name + " closed");
    }

    // Makes row iRow current and presses F2 "popravi".
    void Edit(DataGridView pGrid, int iRow)
    {
        // The indexer takes a column name and a row index. Callers wait until Row finds the title,
        // so iRow is not -1 here.
        m_pMain.On(() => { pGrid.CurrentCell = pGrid["sTitle", iRow]; return true; });
        m_pMain.Key(Keys.F2);
    }

    [Fact]
    public void TaxesAddUpdateWithDatedPercent()
    {
        CPageTaxes pPage = Assert.IsType<CPageTaxes>(m_pMain.OpenMenu("Registries", "Davčne stopnje"));
        DataGridView pGrid = pPage.m_pDataGrid;

        m_pMain.Key(Keys.F1);
        Fill(() => CWndAddTax.m_pInstance, pDialog =>
        {
            pDialog.m_pTitle.m_pValue = "Splošna";
            pDialog.m_pPercent.m_pValue = 20m;
            // Sets the start and rate of a dated percent; AddDateTax then puts them into the
            // dialog's grid, which must hold two rows afterwards.
            pDialog.m_pAddDateTaxFromDate.Value = new DateTime(2013, 7, 1);
            pDialog.m_pAddDateTaxPercent.m_pValue = 22m;
            pDialog.AddDateTax();
            Assert.Equal(2, pDialog.m_pDataGrid.Rows.Count);
        });
        MainSession.WaitFor(() => m_pMain.On(() => Row(pGrid, "Splošna") >= 0), "new tax in the list");
        // the percent valid today is the dated one
        Assert.Equal(22m, m_pMain.On(() => pGrid.Rows[Row(pGrid, "Splošna")].Cells["iPercent"].Value));

        Edit(pGrid, m_pMain.On(() => Row(pGrid, "Splošna")));
        Fill(() => CWndAddTax.m_pInstance, pDialog =>
        {
            // On edit, the dialog shows the base percent 20, not the one listed in the grid, and
            // its grid still has two rows.
            Assert.Equal(20m, pDialog.m_pPercent.m_pValue);
            Assert.Equal(2, pDialog.m_pDataGrid.Rows.Count);
            pDialog.m_pTitle.m_pValue = "Splošna stopnja";
        });
        MainSession.WaitFor(() => m_pMain.On(() => Row(pGrid, "Splošna stopnja") >= 0), "updated tax in the list");

        // Reads the first Tax element of the reply, so the new tax must be the first one the
        // service returns.
        XmlElement pTax = m_pMain.Send("<GetTaxes/>")["Tax"];
        Assert.Equal("Splošna stopnja", pTax.GetAttribute("sTitle"));
        // Parsed with the invariant culture, so the comparison does not depend on the culture of
        // the machine running the test.
        Assert.Equal(20m, decimal.Parse(pTax.GetAttribute("iPercent"), System.Globalization.CultureInfo.InvariantCulture));
        // The dated percent is stored as a DateTax child whose start carries a midnight time.
        Assert.Equal("2013-07-01T00:00:00", pTax["DateTax"].GetAttribute("pFromDate"));
        Assert.Equal(22m, decimal.Parse(pTax["DateTax"].GetAttribute("iPercent"), System.Globalization.CultureInfo.InvariantCulture));
    }

    // Passes once the stand-in stores TaxClause rows: "TTaxClauses" in CServiceStore.m_aTables, keyed by
    // iTaxClause (its sTaxClause is the clause text, not a key).
    [Fact]
    public void TaxClausesAddUpdate()
    {
        CPageTaxClauses pPage = Assert.IsType<CPageTaxClauses>(m_pMain.OpenMenu("Registries", "Davčne klavzule"));
        DataGridView pGrid = pPage.m_pDataGrid;

        m_pMain.Toolbar("Add");
        Fill(() => CWndAddTaxClause.m_pInstance, pDialog =>
        {
            pDialog.m_pTitle.m_pValue = "Izvoz";
            pDialog.m_pTaxClause.m_pValue = "Oproščeno plačila DDV po 1. točki 52. člena ZDDV-1.";
            pDialog.m_pTaxPercent.m_pValue = 0m;
            // The from-net flag is set to false explicitly, so the edit below checks a stored
            // false and not an unset value.
            pDialog.m_pTaxClauseFromNett.m_pValue = false;
        });
        MainSession.WaitFor(() => m_pMain.On(() => Row(pGrid, "Izvoz") >= 0), "new clause in the list");

        Edit(pGrid, m_pMain.On(() => Row(pGrid, "Izvoz")));
        Fill(() => CWndAddTaxClause.m_pInstance, pDialog =>
        {
            // Compares the boxed value, so the control must give back the bool false, not null.
            Assert.Equal(false, pDialog.m_pTaxClauseFromNett.m_pValue);
            pDialog.m_pTitle.m_pValue = "Izvoz blaga";
            pDialog.m_pInfoTaxes.m_pValue = true;
            pDialog.m_pInfoTaxesDescription.m_pValue = "Informativno";
        });
        MainSession.WaitFor(() => m_pMain.On(() => Row(pGrid, "Izvoz blaga") >= 0), "updated clause in the list");

        XmlElement pClause = m_pMain.Send("<GetTaxClauses/>")["TaxClause"];
        Assert.Equal("Izvoz blaga", pClause.GetAttribute("sTitle"));
        // Bools come back as the lowercase strings "true" and "false".
        Assert.Equal("false", pClause.GetAttribute("bTaxClauseFromNett"));
        Assert.Equal("true", pClause.GetAttribute("bInfoTaxes"));
        Assert.Equal("Informativno", pClause.GetAttribute("sInfoTaxesDescription"));
    }
}
