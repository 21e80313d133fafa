/*
 * Drives the storages, places and FURS business premises registry pages from start to finish. Each
 * test opens a page from the menu, adds a row through the page's dialog, waits for the row to show
 * in the grid, reopens it with F2 to change one field, and then queries the service over XML for
 * what was stored. Row finds a grid row by a cell's text. UpdateRow makes that row current before
 * F2. Fill takes the modal dialog through shown, loaded, filled, confirmed and closed, in that
 * order. Grid and dialog controls are touched only inside On calls, and each UI change is awaited
 * with WaitFor, since lists refresh after the dialog has closed.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Storages, places and FURS premises pages, run in the program started by MainSession: open the
// page from the menu, add a row through its dialog, see it listed, update it, check the service.
[Collection("Main")]
public class PagesG2Tests : MainTests
{

    public PagesG2Tests(MainSession pMain) : base(pMain)
    {
    }

    // The row of pGrid whose sColumn shows sValue, or null.
    static DataGridViewRow Row(CDataGridView pGrid, string sColumn, string sValue)
    {
        // Scans the rows in grid order, so with duplicate values the first match wins. Callers run
        // it inside On because it reads the grid's cells.
        foreach (DataGridViewRow pRow in pGrid.Rows)
            if (pRow.Cells[sColumn].Value as string == sValue)
                return pRow;
        return null;
    }

    // Waits until the dialog Instance shows has loaded (pReady: its OnLoad may pump messages
    // while it asks the service), lets pFill set its fields on its thread, then presses its
    // "potrdi" (F12) button and waits until it is closed. A failure closes the dialog.
    static void Fill<T>(Func<T> pInstance, Func<T, bool> pReady, Action<T> pFill) where T : CWindow
    {
        // The instance getter is read again on every poll, and once more after the wait, so
        // pDialog is the dialog actually shown now.
        MainSession.WaitFor(() => MainSession.Shown(pInstance()), typeof(T).Name + " shown");
        T pDialog = pInstance();
        try
        {
            // pReady is polled on the dialog's own thread, so fields are set only after the lists
            // or the loaded record it checks for are in place.
            MainSession.WaitFor(() => MainSession.On(pDialog, () => pReady(pDialog)), typeof(T).Name + " loaded");
            MainSession.On(pDialog, () => { pFill(pDialog); return true; });
            // F12 is the confirm shortcut. The dialog is expected to save and close itself, which
            // the next wait checks.
            MainSession.SubmitShortcut(pDialog, Keys.F12);
            MainSession.WaitFor(() => !MainSession.Shown(pDialog), typeof(T).Name + " closed");
        }
        finally
        {
            // Runs even when a wait or assertion above threw, so a failed step cancels the
            // still-open modal dialog instead of leaving it in front of the next test in the
            // shared session.
            if (MainSession.Shown(pDialog))
                MainSession.On(pDialog, () => { pDialog.DialogResult = DialogResult.Cancel; return true; });
        }
    }

    // Makes the row whose sColumn shows sValue current and presses F2 (update).
    void UpdateRow(CDataGridView pGrid, string sColumn, string sValue)
    {
        // Setting CurrentCell makes the matching row the one F2 edits. Row returns null when
        // nothing matches, so a missing value throws here inside On.
        m_pMain.On(() => { pGrid.CurrentCell = Row(pGrid, sColumn, sValue).Cells[sColumn]; return true; });
        m_pMain.Key(Keys.F2);
    }

    [Fact]
    public void StoragesAddListUpdate()
    {
        // IsType fails the test at once if the menu entry opened a page of another type.
        CPageStorages pPage = Assert.IsType<CPageStorages>(m_pMain.OpenMenu("Registries", "Skladišča"));
        CDataGridView pGrid = pPage.m_pDataGrid;

        m_pMain.Toolbar("Add");
        // The add dialog is filled only once the company combo holds more than one item, so the
        // entry for company 1 can be chosen.
        Fill(() => CWndAddStorage.m_pInstance, pDialog => pDialog.m_pCompany.Items.Count > 1, pDialog =>
        {
            // the seeded company; its offices follow
            pDialog.m_pCompany.m_pValue = 1;
            pDialog.m_pOffice.m_pValue = 1;
            // Checks that office 1 was accepted, which needs the office list for company 1 to be
            // filled by the assignment above.
            Assert.Equal(1, pDialog.m_pOffice.m_pValue);
            pDialog.m_pTitle.m_pValue = "GLAVNO SKLADIŠČE";
            pDialog.m_pId.m_pValue = "S1";
        });
        // The grid refreshes after the dialog closes, so the new title is polled for instead of
        // read once.
        MainSession.WaitFor(() => m_pMain.On(() => Row(pGrid, "sTitle", "GLAVNO SKLADIŠČE") != null), "new storage listed");
        m_pMain.On(() =>
        {
            DataGridViewRow pRow = Row(pGrid, "sTitle", "GLAVNO SKLADIŠČE");
            // Company and office columns show the seeded titles that belong to id 1 chosen in the
            // dialog.
            Assert.Equal("Podjetje d.o.o.", pRow.Cells["sCompany"].Value);
            Assert.Equal("Poslovalnica 1", pRow.Cells["sOffice"].Value);
            Assert.Equal("S1", pRow.Cells["sId"].Value);
            return true;
        });

        UpdateRow(pGrid, "sTitle", "GLAVNO SKLADIŠČE");
        // On update, the dialog is ready once the office of the stored row has been loaded, that
        // is, once it is no longer null.
        Fill(() => CWndAddStorage.m_pInstance, pDialog => pDialog.m_pOffice.m_pValue != null, pDialog =>
        {
            Assert.Equal("GLAVNO SKLADIŠČE", pDialog.m_pTitle.m_pValue);
            Assert.Equal(1, pDialog.m_pOffice.m_pValue);
            pDialog.m_pTitle.m_pValue = "VELEPRODAJA";
        });
        MainSession.WaitFor(() => m_pMain.On(() => Row(pGrid, "sTitle", "VELEPRODAJA") != null), "updated storage listed");
        // The old title must be gone, which shows that the update changed the row rather than
        // adding a second one.
        Assert.Null(m_pMain.On(() => Row(pGrid, "sTitle", "GLAVNO SKLADIŠČE")));

        // The XmlElement indexer gives the first Storage child or null, so NotNull comes first.
        // Ids come back as attribute strings such as "1".
        XmlElement pStorage = m_pMain.Send("<GetStorages sTitle=\"VELEPRODAJA\"/>")["Storage"];
        Assert.NotNull(pStorage);
        Assert.Equal("1", pStorage.GetAttribute("iOffice"));
        Assert.Equal("1", pStorage.GetAttribute("iCompany"));
        Assert.Equal("S1", pStorage.GetAttribute("sId"));
    }

    [Fact]
    public void PlacesAddListUpdate()
    {
        CPagePlaces pPage = Assert.IsType<CPagePlaces>(m_pMain.OpenMenu("Registries", "Prostori"));
        CDataGridView pGrid = pPage.m_pDataGrid;

        // This page's add dialog is opened with F1 rather than the toolbar.
        m_pMain.Key(Keys.F1);
        // There are no lists to wait for, so the ready check is always true and filling starts as
        // soon as the dialog is shown.
        Fill(() => CWndAddPlace.m_pInstance, pDialog => true, pDialog =>
        {
            // A fresh dialog must start with an empty title. The as cast turns a non-string value
            // into null, which also passes.
            Assert.True(string.IsNullOrEmpty(pDialog.m_pTitle.m_pValue as string));
            pDialog.m_pTitle.m_pValue = "DVORANA A";
            pDialog.m_pCipher.m_pValue = "DA";
            pDialog.m_pCustomText.m_pValue = "VRSTA 1";
        });
        MainSession.WaitFor(() => m_pMain.On(() => Row(pGrid, "sTitle", "DVORANA A") != null), "new place listed");
        Assert.Equal("DA", m_pMain.On(() => Row(pGrid, "sTitle", "DVORANA A").Cells["sCipher"].Value));

        UpdateRow(pGrid, "sTitle", "DVORANA A");
        // On update, readiness is the stored custom text appearing, which proves the row was
        // loaded before the title is changed.
        Fill(() => CWndAddPlace.m_pInstance, pDialog => "VRSTA 1".Equals(pDialog.m_pCustomText.m_pValue), pDialog =>
        {
            pDialog.m_pTitle.m_pValue = "DVORANA B";
        });
        MainSession.WaitFor(() => m_pMain.On(() => Row(pGrid, "sTitle", "DVORANA B") != null), "updated place listed");

        // Queries by cipher, which the update left alone, so the same row is found under its new
        // title. The custom text shows that untouched fields survived.
        XmlElement pPlace = m_pMain.Send("<GetPlaces sCipher=\"DA\"/>")["Place"];
        Assert.NotNull(pPlace);
        Assert.Equal("DVORANA B", pPlace.GetAttribute("sTitle"));
        Assert.Equal("VRSTA 1", pPlace.GetAttribute("sCustomText"));
    }

    [Fact]
    public void FursOfficesAddListUpdate()
    {
        CPageFursOffices pPage = Assert.IsType<CPageFursOffices>(m_pMain.OpenMenu("Registries", "FURS poslovni prostori"));
        CDataGridView pGrid = pPage.m_pDataGrid;
        // the seeded workstation is bound to no premise yet
        Assert.Contains("POS1", m_pMain.On(() => pPage.m_pLayout["pNonLinkedComputers"].TextBox.Text));

        m_pMain.Key(Keys.F1);
        // Both the company combo and the workstation checklist must be loaded, because the loop
        // below finds POS1 by item text.
        Fill(() => CWndAddFursOffice.m_pInstance, pDialog => pDialog.m_pCompany.Items.Count > 1 && pDialog.m_pComputers.Items.Count > 0, pDialog =>
        {
            pDialog.m_pCompany.m_pValue = 1;
            Assert.Equal(1, pDialog.m_pCompany.m_pValue);
            pDialog.m_pTitle.m_pValue = "TRGOVINA";
            pDialog.m_pBusinessPremiseID.m_pValue = "PP1";
            pDialog.m_pAddress.m_pValue = "GLAVNA 1";
            pDialog.m_pCity.m_pValue = "LJUBLJANA";
            // Checks every item whose text is POS1. If there is none, nothing is checked and the
            // premise is saved without a workstation.
            for (int i = 0; i < pDialog.m_pComputers.Items.Count; i++)
                if (pDialog.m_pComputers.Items[i].ToString() == "POS1")
                    pDialog.m_pComputers.SetItemChecked(i, true);
        });
        MainSession.WaitFor(() => m_pMain.On(() => Row(pGrid, "sBusinessPremiseID", "PP1") != null), "new premise listed");
        m_pMain.On(() =>
        {
            DataGridViewRow pRow = Row(pGrid, "sBusinessPremiseID", "PP1");
            Assert.Equal("Podjetje d.o.o.", pRow.Cells["sCompanyTitle"].Value);
            Assert.Equal("TRGOVINA", pRow.Cells["sTitle"].Value);
            // Once saved, POS1 is linked to the premise and must have left the page's non-linked
            // workstations box.
            Assert.DoesNotContain("POS1", pPage.m_pLayout["pNonLinkedComputers"].TextBox.Text);
            return true;
        });

        UpdateRow(pGrid, "sBusinessPremiseID", "PP1");
        // Ready when exactly one workstation is checked, meaning the stored link has been loaded
        // into the dialog.
        Fill(() => CWndAddFursOffice.m_pInstance, pDialog => pDialog.m_pComputers.CheckedItems.Count == 1, pDialog =>
        {
            Assert.Equal("LJUBLJANA", pDialog.m_pCity.m_pValue);
            pDialog.m_pCity.m_pValue = "MARIBOR";
        });
        // Polled by the new city, because the premise ID does not change.
        MainSession.WaitFor(() => m_pMain.On(() => Row(pGrid, "sCity", "MARIBOR") != null), "updated premise listed");

        XmlElement pFursOffice = m_pMain.Send("<GetFursOffices sBusinessPremiseID=\"PP1\"/>")["FursOffice"];
        Assert.NotNull(pFursOffice);
        Assert.Equal("MARIBOR", pFursOffice.GetAttribute("sCity"));
        Assert.Equal("GLAVNA 1", pFursOffice.GetAttribute("sAddress"));
        Assert.Equal("1", pFursOffice["Computer"].GetAttribute("iComputer")); // POS1
    }
}
