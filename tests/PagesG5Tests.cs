/*
 * Exercises the workstations and cash registers pages. Each test adds a row through the page's
 * modal dialog, finds it in the grid, edits it with F2, and compares what the service stored. Row
 * returns the chosen cells of the first matching row. Select makes a matching row current. Confirm
 * takes the dialog through shown, loaded, filled, confirmed with F12 and closed. Grid reads run
 * inside On, and dialog access runs inside MainSession.On for that dialog. Every change is awaited
 * with WaitFor, because the pages refresh after the dialog has closed.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Workstations (Nastavitve / Delovne postaje) and cash registers (Šifranti / Blagajne): add a row
// through the page's dialog, see it in the list, update it, and read what the service stored.
[Collection("Main")]
public class PagesG5Tests : MainTests
{

    public PagesG5Tests(MainSession pMain) : base(pMain)
    {
    }

    // The first grid row whose cell sColumn is sValue, as the values of the cells sCells; null if none.
    static object[] Row(DataGridView pGrid, string sColumn, object pValue, params string[] aCells)
    {
        // Static object.Equals compares boxed values, so pValue must have the cell's type: an int
        // 2 does not match a long or string 2.
        foreach (DataGridViewRow pRow in pGrid.Rows)
            if (Equals(pRow.Cells[sColumn].Value, pValue))
            {
                // Values come back in the order of aCells, so a caller can compare the whole array
                // with one Assert.Equal.
                object[] aValues = new object[aCells.Length];
                for (int i = 0; i < aCells.Length; i++)
                    aValues[i] = pRow.Cells[aCells[i]].Value;
                return aValues;
            }
        return null;
    }

    static void Select(DataGridView pGrid, string sColumn, object pValue)
    {
        foreach (DataGridViewRow pRow in pGrid.Rows)
            if (Equals(pRow.Cells[sColumn].Value, pValue))
            {
                // The sTitle cell only serves to make the row current, so every grid passed in
                // must have that column.
                pGrid.CurrentCell = pRow.Cells["sTitle"];
                return;
            }
        // Throws with the missing key rather than leaving the current row as it was and letting F2
        // edit another one.
        throw new Exception("no row " + sColumn + "=" + pValue);
    }

    // Waits for the modal dialog and its loaded lists (pLoaded), lets pFill check and fill it on its
    // thread, confirms it with F12 ("potrdi") and waits until it has closed.
    static void Confirm<T>(Func<T> pDialog, Func<T, bool> pLoaded, Action<T> pFill) where T : CWindow
    {
        MainSession.WaitFor(() => MainSession.Shown(pDialog()), typeof(T).Name);
        T pForm = pDialog();
        // pLoaded is polled on the dialog's thread until the lists or the record it checks for
        // have been filled in.
        MainSession.WaitFor(() => MainSession.On(pForm, () => pLoaded(pForm)), typeof(T).Name + " loaded");
        MainSession.On(pForm, () => { pFill(pForm); return true; });
        MainSession.SubmitShortcut(pForm, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pForm), typeof(T).Name + " closed");
    }

    [Fact]
    public void ComputersAddUpdateAndStore()
    {
        CPageComputers pPage = Assert.IsType<CPageComputers>(m_pMain.OpenMenu("Settings", "Delovne postaje"));
        // the seeded workstation this program logs in with is listed as the default
        MainSession.WaitFor(() => m_pMain.On(() => Row(pPage.m_pDataGrid, "sUsername", "pos1", "bDefault") != null), "workstations listed");
        // Element 0 is bDefault, the only cell asked for, and it must be the boxed bool true.
        Assert.Equal(true, m_pMain.On(() => Row(pPage.m_pDataGrid, "sUsername", "pos1", "bDefault"))[0]);

        m_pMain.Toolbar("Add");
        // A new dialog is ready once its booking cash registers grid has rows. It must have no
        // computer XML, because no existing row is being edited.
        Confirm(() => CWndAddComputer.m_pInstance, pDialog => pDialog.m_pBookingCashiers.Rows.Count > 0, pDialog =>
        {
            Assert.Null(pDialog.m_pXmlComputer);
            pDialog.m_pTitle.m_pValue = "Pisarna";
            pDialog.m_pUsername.m_pValue = "pos2";
            pDialog.m_pPassword.m_pValue = "pos2pass";
            pDialog.m_pUniqueId.m_pValue = 2;
            (pDialog.m_pModules["TS_MobileInventory"] as CCheckBox).Checked = true;
        });
        MainSession.WaitFor(() => m_pMain.On(() => Row(pPage.m_pDataGrid, "sUsername", "pos2", "sTitle") != null), "new workstation listed");
        // The new workstation is not the default, and its unique id is listed as the int set in
        // the dialog.
        Assert.Equal(new object[] { "Pisarna", 2, false }, m_pMain.On(() => Row(pPage.m_pDataGrid, "sUsername", "pos2", "sTitle", "iUniqueId", "bDefault")));

        m_pMain.On(() => { Select(pPage.m_pDataGrid, "sUsername", "pos2"); return true; });
        m_pMain.Key(Keys.F2);
        // On update, readiness is the loaded computer XML, which the add case above had as null.
        Confirm(() => CWndAddComputer.m_pInstance, pDialog => pDialog.m_pXmlComputer != null, pDialog =>
        {
            Assert.Equal("Pisarna", pDialog.m_pTitle.m_pValue);
            Assert.Equal("pos2", pDialog.m_pUsername.m_pValue);
            Assert.True((pDialog.m_pModules["TS_MobileInventory"] as CCheckBox).Checked);
            pDialog.m_pTitle.m_pValue = "Pisarna 2";
        });
        // Polls until the title cell changes. The cast applies to the first of the returned
        // values.
        MainSession.WaitFor(() => m_pMain.On(() => (string)Row(pPage.m_pDataGrid, "sUsername", "pos2", "sTitle")[0] == "Pisarna 2"), "updated workstation listed");

        XmlElement pReply = m_pMain.Send("<GetComputers sUsername=\"pos2\"/>");
        XmlElement pComputer = pReply["Computer"];
        // Checks the row and its module together, and reports the whole reply if either is
        // missing.
        Assert.True(pComputer != null && pComputer["Module"] != null, pReply.OuterXml);
        Assert.Equal("Pisarna 2", pComputer.GetAttribute("sTitle"));
        Assert.Equal("pos2pass", pComputer.GetAttribute("sPassword"));
        Assert.Equal("2", pComputer.GetAttribute("iUniqueId"));
        Assert.Equal("TS_MobileInventory", pComputer["Module"].GetAttribute("sModule"));
    }

    [Fact]
    public void CashiersAddUpdateAndStore()
    {
        // a storage of the office for the register to sell from
        string sStorage = m_pMain.Send("<AddStorage iCompany=\"1\" iOffice=\"1\" sTitle=\"Glavno skladišče\"/>")["Storage"].GetAttribute("iStorage");
        CPageCashiers pPage = Assert.IsType<CPageCashiers>(m_pMain.OpenMenu("Registries", "Blagajne"));

        m_pMain.Toolbar("Add");
        // Fills only once there is more than one company and at least one office.
        Confirm(() => CWndAddCashier.m_pInstance, pDialog => pDialog.m_pCompany.Items.Count > 1 && pDialog.m_pOffice.Items.Count > 0, pDialog =>
        {
            Assert.Null(pDialog.m_pXmlCashier);
            // choosing the company lists its offices
            pDialog.m_pCompany.m_pValue = 1;
            Assert.Equal(2, pDialog.m_pOffice.Items.Count);
            pDialog.m_pOffice.m_pValue = 1;
            pDialog.m_pType.m_pValue = 1;
            pDialog.m_pTitle.m_pValue = "Blagajna 1";
            pDialog.m_pId.m_pValue = "B1";
            pDialog.m_pDiscounts.Checked = true;
            // Chooses the storage in the list, then calls OnSubmit with the add button as sender,
            // so the storage reaches the dialog's storages grid.
            pDialog.m_pStoragesList.m_pValue = int.Parse(sStorage);
            pDialog.OnSubmit(pDialog.m_pStoragesAdd, EventArgs.Empty);
        });
        MainSession.WaitFor(() => m_pMain.On(() => Row(pPage.m_pDataGrid, "sId", "B1", "sTitle") != null), "new cash register listed");
        // The grid lists company and office titles, not ids, and the discounts flag as a bool.
        Assert.Equal(new object[] { "Podjetje d.o.o.", "Poslovalnica 1", "Blagajna 1", true },
            m_pMain.On(() => Row(pPage.m_pDataGrid, "sId", "B1", "sCompany", "sOffice", "sTitle", "bDiscounts")));

        m_pMain.On(() => { Select(pPage.m_pDataGrid, "sId", "B1"); return true; });
        m_pMain.Key(Keys.F2);
        Confirm(() => CWndAddCashier.m_pInstance, pDialog => pDialog.m_pXmlCashier != null, pDialog =>
        {
            Assert.Equal(1, pDialog.m_pCompany.m_pValue);
            Assert.Equal(1, pDialog.m_pOffice.m_pValue);
            Assert.Equal(1, pDialog.m_pType.m_pValue);
            Assert.Equal("Blagajna 1", pDialog.m_pTitle.m_pValue);
            // On edit, the storage added on create is the first row of the storages grid.
            Assert.Equal(int.Parse(sStorage), pDialog.m_pStorages.Rows[0].Cells["iStorage"].Value);
            pDialog.m_pTitle.m_pValue = "Blagajna A";
            // The invoice flag is turned on during the edit, while discounts stays from the add,
            // so both bools are checked in the stored record.
            pDialog.m_pInvoice.Checked = true;
        });
        MainSession.WaitFor(() => m_pMain.On(() => (string)Row(pPage.m_pDataGrid, "sId", "B1", "sTitle")[0] == "Blagajna A"), "updated cash register listed");

        XmlElement pReply = m_pMain.Send("<GetCashiers sId=\"B1\"/>");
        XmlElement pCashier = pReply["Cashier"];
        Assert.True(pCashier != null && pCashier["Storage"] != null, pReply.OuterXml);
        Assert.Equal("Blagajna A", pCashier.GetAttribute("sTitle"));
        Assert.Equal("1", pCashier.GetAttribute("iOffice"));
        Assert.Equal("1", pCashier.GetAttribute("iType"));
        Assert.Equal("true", pCashier.GetAttribute("bDiscounts"));
        Assert.Equal("true", pCashier.GetAttribute("bInvoice"));
        // The Storage child ties the register to the storage created at the start.
        Assert.Equal(sStorage, pCashier["Storage"].GetAttribute("iStorage"));
    }
}
