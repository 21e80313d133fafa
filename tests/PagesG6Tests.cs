/*
 * Drives the users, group properties and groups pages of the running program through MainSession.
 * Each test opens a page from the menu, adds a row through the page's dialog, edits it with F2,
 * and then asks the service directly for the stored record. Row reads grid cells on the page's
 * thread. Fill waits for a dialog, fills it and confirms it with F12, so every later check sees
 * the grid after the dialog's save. The tests share one service in the "Main" collection, so
 * counts such as the single property node hold only while no other test adds one.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The users page and the item groups / group properties pages, each opened from the menu: a row is
// added and updated through the page's dialog, and the service stores it.
[Collection("Main")]
public class PagesG6Tests : MainTests
{

    /// <summary>
    /// xUnit passes the MainSession fixture shared by the "Main" collection, and tests in one
    /// collection run one after another, which the waits on shared dialogs rely on.
    /// </summary>
    public PagesG6Tests(MainSession pMain) : base(pMain)
    {
    }

    // The row of pGrid whose sColumn shows sValue, as the values of sColumns; null when there is none.
    static string[] Row(CPage pPage, DataGridView pGrid, string sColumn, string sValue, params string[] aColumns)
    {
        // Convert.ToString turns a null cell into "", so empty cells match sValue "" and an unset
        // id reads as "".
        return MainSession.On(pPage, () =>
        {
            // The first matching row wins. With no aColumns a found row gives an empty array,
            // which is still not null, so callers use it as an existence test.
            foreach (DataGridViewRow pRow in pGrid.Rows)
                if (Convert.ToString(pRow.Cells[sColumn].Value) == sValue)
                    return Array.ConvertAll(aColumns, s => Convert.ToString(pRow.Cells[s].Value));
            return null;
        });
    }

    // Waits for the dialog the page opened, fills it on its thread, presses F12 "potrdi" and waits
    // until it has closed.
    static void Fill<T>(Func<T> pDialog, string sWhat, Action<T> pFill) where T : CWindow
    {
        // pDialog is read again on every poll because the static instance may be unset, or still a
        // closed dialog, when the page is asked to open it.
        MainSession.WaitFor(() => MainSession.Shown(pDialog()), sWhat);
        // Read once more after the wait so pForm is the shown dialog and not whatever the first
        // poll saw.
        T pForm = pDialog();
        MainSession.On(pForm, () => { pFill(pForm); return true; });
        MainSession.SubmitShortcut(pForm, Keys.F12);
        // Waiting for the close makes the caller's next grid lookup come after the dialog has
        // saved.
        MainSession.WaitFor(() => !MainSession.Shown(pForm), sWhat + " closed");
    }

    [Fact]
    public void UsersPageAddsAndUpdatesUser()
    {
        CPageUsers pPage = Assert.IsType<CPageUsers>(m_pMain.OpenMenu("Settings", "Uporabniki"));
        // The users list already holds an admin row, while the new username must be absent so the
        // add is what puts it there.
        Assert.NotNull(Row(pPage, pPage.m_pDataGrid, "sUsername", "admin", "sTitle"));
        Assert.Null(Row(pPage, pPage.m_pDataGrid, "sUsername", "micka"));

        m_pMain.Toolbar("Add");
        Fill(() => CWndAddUser.m_pInstance, "user dialog", d =>
        {
            // A null m_iUser marks the dialog as adding a new user rather than editing one.
            Assert.Null(d.m_iUser);
            d.m_pUsername.m_pValue = "micka";
            d.m_pPassword.m_pValue = "geslo";
            d.m_pCipher.m_pValue = "77";
            d.m_pTitle.m_pValue = "Micka Novak";
            d.m_pOwnDocumentsOnly.Checked = false;
        });
        // The grid is refilled after the save, so the new row is polled for rather than read at
        // once.
        MainSession.WaitFor(() => Row(pPage, pPage.m_pDataGrid, "sUsername", "micka") != null, "new user in the list");
        Assert.Equal("Micka Novak", Row(pPage, pPage.m_pDataGrid, "sUsername", "micka", "sTitle")[0]);
        string sUser = Row(pPage, pPage.m_pDataGrid, "sUsername", "micka", "iUser")[0];
        // An empty id would mean the cell was null, since Row turns null cells into "".
        Assert.NotEqual("", sUser);

        // F2 edits the current row, which the page put on the new user
        m_pMain.Key(Keys.F2);
        Fill(() => CWndAddUser.m_pInstance, "user dialog (edit)", d =>
        {
            Assert.Equal("micka", d.m_pUsername.m_pValue);
            Assert.Equal("Micka Novak", d.m_pTitle.m_pValue);
            d.m_pTitle.m_pValue = "Micka Kovač";
            // The edit sets bTodaysDocumentsOnly, which is checked against the service below
            // together with fields that were given only when adding.
            d.m_pTodaysDocumentsOnly.Checked = true;
        });
        MainSession.WaitFor(() => Row(pPage, pPage.m_pDataGrid, "sUsername", "micka", "sTitle")[0] == "Micka Kovač", "updated user in the list");

        // The service reply is checked apart from the grid, so the password and cipher typed when
        // adding are proved stored and kept through the edit.
        XmlElement pUser = m_pMain.Send("<GetUsers iUser=\"" + sUser + "\"/>")["User"];
        Assert.NotNull(pUser);
        Assert.Equal("Micka Kovač", pUser.GetAttribute("sTitle"));
        Assert.Equal("geslo", pUser.GetAttribute("sPassword"));
        Assert.Equal("77", pUser.GetAttribute("sCipher"));
        Assert.Equal("true", pUser.GetAttribute("bTodaysDocumentsOnly"));
        Assert.Equal("false", pUser.GetAttribute("bAdmin"));
    }

    [Fact]
    public void GroupsPropertiesAndGroupsPagesAddAndUpdate()
    {
        // a property with one value
        CPageGroupsProperties pProperties = Assert.IsType<CPageGroupsProperties>(m_pMain.OpenMenu("Registries", "Lastnosti skupin"));
        m_pMain.Toolbar("Add");
        Fill(() => CWndAddGroupProperty.m_pInstance, "property dialog", d =>
        {
            d.m_pTitle.m_pValue = "Barva";
            d.m_pCipher.m_pValue = "BAR";
            DataGridViewRow pRow = new DataGridViewRow();
            // CreateCells gives the row the dialog grid's cells and fills them in order with these
            // five values, leaving later cells null.
            pRow.CreateCells(d.m_pDataGrid, new object[] { null, null, "Rdeča", null, "Rdeča" });
            d.m_pDataGrid.Rows.Add(pRow);
        });
        MainSession.WaitFor(() => Row(pProperties, pProperties.m_pDataGrid, "sCipher", "BAR") != null, "new property in the list");
        // The id is taken from the grid so the property can be looked up in the service after the
        // edit.
        string sProperty = Row(pProperties, pProperties.m_pDataGrid, "sCipher", "BAR", "iProperty")[0];

        m_pMain.Key(Keys.F2);
        Fill(() => CWndAddGroupProperty.m_pInstance, "property dialog (edit)", d =>
        {
            Assert.Equal("Barva", d.m_pTitle.m_pValue);
            // The one value row added above came back with the property, so the dialog loads its
            // values when editing.
            Assert.Equal(1, d.m_pDataGrid.Rows.Count);
            d.m_pTitle.m_pValue = "Barva izdelka";
        });
        MainSession.WaitFor(() => Row(pProperties, pProperties.m_pDataGrid, "sCipher", "BAR", "sTitle")[0] == "Barva izdelka", "updated property in the list");
        Assert.Equal("Barva izdelka", m_pMain.Send("<GetGroupsProperties iGroupProperty=\"" + sProperty + "\"/>")["GroupProperty"].GetAttribute("sTitle"));
        // The value is read through its own command, checking that the title edit left the
        // property's values in place.
        Assert.Equal("Rdeča", m_pMain.Send("<GetGroupsPropertiesValues iGroupProperty=\"" + sProperty + "\"/>")["GroupPropertyValue"].GetAttribute("sTitle"));

        // a group that has the property
        CPageGroups pGroups = Assert.IsType<CPageGroups>(m_pMain.OpenMenu("Registries", "Skupine"));
        m_pMain.Toolbar("Add");
        Fill(() => CWndAddGroup.m_pInstance, "group dialog", d =>
        {
            d.m_pCipher.m_pValue = "MAJ";
            d.m_pTitle.m_pValue = "Majice";
            // The tree lists every group property, so exactly one node holds only while the
            // property added above is the only one in the service.
            Assert.Single(d.m_pProperties.Nodes);
            d.m_pProperties.Nodes[0].Checked = true;
        });
        MainSession.WaitFor(() => Row(pGroups, pGroups.m_pDataGrid, "sCipher", "MAJ") != null, "new group in the list");
        string sGroup = Row(pGroups, pGroups.m_pDataGrid, "sCipher", "MAJ", "iGroup")[0];

        m_pMain.Key(Keys.F2);
        Fill(() => CWndAddGroup.m_pInstance, "group dialog (edit)", d =>
        {
            Assert.Equal("Majice", d.m_pTitle.m_pValue);
            Assert.True(d.m_pProperties.Nodes[0].Checked);
            d.m_pTitle.m_pValue = "Majice s kratkimi rokavi";
        });
        MainSession.WaitFor(() => Row(pGroups, pGroups.m_pDataGrid, "sCipher", "MAJ", "sTitle")[0] == "Majice s kratkimi rokavi", "updated group in the list");

        XmlElement pGroup = m_pMain.Send("<GetGroups iGroup=\"" + sGroup + "\"/>")["Group"];
        Assert.Equal("Majice s kratkimi rokavi", pGroup.GetAttribute("sTitle"));
        // The group's GroupProperty child carries the property id read earlier, proving the ticked
        // node was saved.
        Assert.Equal(sProperty, pGroup["GroupProperty"].GetAttribute("iGroupProperty"));
    }
}
