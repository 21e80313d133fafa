/*
 * Drives the price action page of the running program from the test thread. Each test opens the
 * add dialog from the Registries menu and fills fields on the window's thread. Presses that open
 * modal windows are posted, so the test can keep polling with MainSession.WaitFor until a window
 * shows or closes. Message boxes are found by scanning the open forms. Each test checks both the
 * grids and what the Send requests return for the stored action. AddDialog must run first, since
 * it opens the page and the add dialog the rest works on.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The price actions page (Šifranti → Cen. akcije): a price action is added with an item chosen in
// the item selector and a partner chosen in the partner selector, updated and deleted; the item
// selector shows an item's stock by storage.
[Collection("Main")]
public class PriceActionsTests : MainTests
{
    /// <summary>
    /// The session is handed to the base class, whose m_pMain the helpers and tests below use.
    /// </summary>
    public PriceActionsTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Reads the grid on its own thread and returns, for the first row whose sColumn cell equals
    /// sValue, the aColumns cells of that row as strings in the order given, or null when no row
    /// matches. A null cell converts to an empty string before the comparison. With no aColumns a
    /// match gives an empty array, which callers use as a plain found test.
    /// </summary>
    static string[] Row(DataGridView pGrid, string sColumn, string sValue, params string[] aColumns)
    {
        return MainSession.On(pGrid, () =>
        {
            foreach (DataGridViewRow pRow in pGrid.Rows)
                if (Convert.ToString(pRow.Cells[sColumn].Value) == sValue)
                    return Array.ConvertAll(aColumns, s => Convert.ToString(pRow.Cells[s].Value));
            return null;
        });
    }

    // Waits for the dialog and runs pFill on its thread.
    static T Open<T>(Func<T> pDialog, string sWhat, Action<T> pFill) where T : CWindow
    {
        // pDialog is called again after the wait because the singleton may not exist yet when Open
        // is entered.
        MainSession.WaitFor(() => MainSession.Shown(pDialog()), sWhat);
        T pForm = pDialog();
        // pFill runs on the form's thread so it can read and set the dialog's controls directly.
        MainSession.On(pForm, () => { pFill(pForm); return true; });
        return pForm;
    }

    /// <summary>
    /// Presses a shortcut, then waits until the form is gone or a message box has appeared. A
    /// validation message then fails the assertion at once instead of leaving the wait to its
    /// timeout.
    /// </summary>
    void Confirm(CWindow pForm, Keys eKey, string sWhat)
    {
        Press(pForm, eKey);
        MainSession.WaitFor(() => !MainSession.Shown(pForm) || Box() != null, sWhat + " closed");
        Assert.Null(Box());
    }

    // Posts pAction to the window's thread without waiting (it opens a modal window).
    static void Post(Control pControl, Action pAction)
    {
        // BeginInvoke returns at once; a blocking Invoke would hold the test thread until the
        // modal window the action opens closed, and nothing could then close it.
        pControl.BeginInvoke(pAction);
    }

    // Presses the shortcut eKey of pForm without waiting for it (it may open a message box).
    static void Press(CWindow pForm, Keys eKey)
    {
        Post(pForm, () =>
        {
            // Raises every shortcut button whose m_pData is exactly eKey; buttons with other data
            // are skipped, and when none match nothing happens.
            foreach (object pButton in pForm.m_aShortcutsButtons)
                if (pButton is CButton && ((CButton)pButton).m_pData is Keys && (Keys)((CButton)pButton).m_pData == eKey)
                    ((CButton)pButton).RaiseSubmit();
        });
    }

    // Waits for the message box, answers it with eResult and returns its text.
    string MessageBox(DialogResult eResult)
    {
        // The box is found by its runtime type name among visible open forms, and the first such
        // form is taken.
        Form pBox = null;
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name == "MessageBoxForm" && pForm.Visible)
                    return pForm;
            return null;
        })) != null, "message box");
        return m_pMain.On(() =>
        {
            // The text comes from the form's non-public msgbox_text field by reflection. Setting
            // DialogResult afterwards closes the modal box, and both happen in one call so the
            // text is read before the box goes.
            string sText = pBox.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pBox) as string;
            pBox.DialogResult = eResult;
            return sText;
        });
    }

    // The text of an open message box, or null.
    string Box()
    {
        // The same lookup as MessageBox but without waiting or answering; it is used after a
        // confirm to prove that no box came up.
        return m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name == "MessageBoxForm" && pForm.Visible)
                    return pForm.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pForm) as string;
            return null;
        });
    }

    // Chooses the row of sTitle in a selector's grid and confirms it with Return.
    void Choose(CWindow pSelector, DataGridView pGrid, string sTitle, string sWhat)
    {
        // The selector may not list the row yet when it first shows, so the row is waited for
        // before it is made current.
        MainSession.WaitFor(() => Row(pGrid, "sTitle", sTitle) != null, sWhat + " lists " + sTitle);
        MainSession.On(pGrid, () =>
        {
            // Every matching row becomes current in turn, so with duplicate titles the last one is
            // chosen.
            foreach (DataGridViewRow pRow in pGrid.Rows)
                if (Convert.ToString(pRow.Cells["sTitle"].Value) == sTitle)
                    pGrid.CurrentCell = pRow.Cells["sTitle"];
            return true;
        });
        Confirm(pSelector, Keys.Return, sWhat);
    }

    /// <summary>
    /// Opens the page from the Registries menu, clicks Add and waits for the dialog, asserting that
    /// it carries no price action id.
    /// </summary>
    CWndAddPriceAction AddDialog(out CPagePriceActions pPage)
    {
        pPage = Assert.IsType<CPagePriceActions>(m_pMain.OpenMenu("Registries", "Cen. akcije"));
        m_pMain.Toolbar("Add");
        return Open(() => CWndAddPriceAction.m_pInstance, "price action dialog", d => Assert.Null(d.m_iPriceAction));
    }

    [Fact]
    public void PriceActionAddedWithSelectedItemAndPartnerUpdatedAndDeleted()
    {
        // Test data are created through Send requests; the ids read back are later compared with
        // grid cells as strings.
        string sItem = m_pMain.Send("<AddItem sCipher=\"PA1\" sTitle=\"Akcijski sok\" iValue=\"2.50\"/>")["Item"].GetAttribute("iItem");
        string sPartner = m_pMain.Send("<AddPartner sTitle=\"Akcijski kupec\" sCity=\"Kranj\"/>")["Partner"].GetAttribute("iPartner");

        CPagePriceActions pPage;
        CWndAddPriceAction pDialog = AddDialog(out pPage);
        m_pMain.On(() =>
        {
            pDialog.m_pTitle.m_pValue = "Poletna akcija";
            // The search texts are put in before the selectors are opened.
            pDialog.m_pPartnersSpecific.Checked = true;
            pDialog.m_pItemsSpecific.Checked = true;
            pDialog.m_pPartnerSearch.m_pValue = "akcijski";
            pDialog.m_pItemSearch.m_pValue = "PA1";
            return true;
        });

        // Posted because the partner selector is modal.
        Post(pDialog, () => pDialog.m_pPartnerAdd.RaiseSubmit());
        MainSession.WaitFor(() => MainSession.Shown(CWndPartners.m_pInstance), "partner selector");
        Choose(CWndPartners.m_pInstance, CWndPartners.m_pInstance.m_pDataGrid, "Akcijski kupec", "partner selector");
        MainSession.WaitFor(() => Row(pDialog.m_pPartnersGrid, "iPartner", sPartner) != null, "partner in the action");

        Post(pDialog, () => pDialog.m_pItemAdd.RaiseSubmit());
        MainSession.WaitFor(() => MainSession.Shown(CWndItems.m_pInstance), "item selector");
        Choose(CWndItems.m_pInstance, CWndItems.m_pInstance.m_pDataGrid, "Akcijski sok", "item selector");
        MainSession.WaitFor(() => Row(pDialog.m_pItemsGrid, "iItem", sItem) != null, "item in the action");
        // The item row shows the cipher and the item's value as iOriginalValue, 2.50 from the
        // AddItem request above.
        Assert.Equal(new[] { "PA1", "2.50" }, Row(pDialog.m_pItemsGrid, "iItem", sItem, "sCipher", "iOriginalValue"));
        // Row 0 is the only item; a discount of 20 is put straight into its cell as a decimal and
        // is checked below as stored.
        m_pMain.On(() => { pDialog.m_pItemsGrid.Rows[0].Cells["iDiscount"].Value = 20m; return true; });
        Press(pDialog, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pDialog) || Box() != null, "price action dialog closed");
        Assert.Null(Box());

        MainSession.WaitFor(() => Row(pPage.m_pDataGrid, "sTitle", "Poletna akcija") != null, "new price action in the list");
        // The id is taken from the list row, so the request checks exactly the action just saved.
        string sPriceAction = Row(pPage.m_pDataGrid, "sTitle", "Poletna akcija", "iPriceAction")[0];
        XmlElement pStored = m_pMain.Send("<GetPriceActions iPriceAction=\"" + sPriceAction + "\"/>")["PriceAction"];
        Assert.Equal("true", pStored.GetAttribute("bActive"));
        Assert.Equal("1", pStored.GetAttribute("iPartnersType"));
        Assert.Equal(sPartner, pStored["Partner"].GetAttribute("iPartner"));
        Assert.Equal(sItem, pStored["Item"].GetAttribute("iItem"));
        // Parsed with the invariant culture so the comparison does not depend on the machine's
        // decimal separator.
        Assert.Equal(20m, decimal.Parse(pStored["Item"].GetAttribute("iDiscount"), System.Globalization.CultureInfo.InvariantCulture));

        // F2 edits the current row, which the page put on the new action
        m_pMain.Key(Keys.F2);
        // The edit dialog is the same singleton, and its fields must come back loaded from the
        // stored action before they are changed.
        pDialog = Open(() => CWndAddPriceAction.m_pInstance, "price action dialog (edit)", d =>
        {
            Assert.Equal("Poletna akcija", d.m_pTitle.m_pValue);
            Assert.Equal("Akcijski kupec", d.m_pPartnersGrid.Rows[0].Cells["sTitle"].Value);
            Assert.Equal("Akcijski sok", d.m_pItemsGrid.Rows[0].Cells["sTitle"].Value);
            d.m_pTitle.m_pValue = "Jesenska akcija";
            d.m_pActive.Checked = false;
        });
        Confirm(pDialog, Keys.F12, "price action dialog (edit)");
        // The row is found by id because its title is the thing being changed.
        MainSession.WaitFor(() => Row(pPage.m_pDataGrid, "iPriceAction", sPriceAction, "sTitle")[0] == "Jesenska akcija", "updated price action in the list");
        pStored = m_pMain.Send("<GetPriceActions iPriceAction=\"" + sPriceAction + "\"/>")["PriceAction"];
        // Unchecking m_pActive is stored as bActive false, while the item stays.
        Assert.Equal("false", pStored.GetAttribute("bActive"));
        Assert.Equal(sItem, pStored["Item"].GetAttribute("iItem"));

        // delete, after the question
        m_pMain.Toolbar("Delete");
        // Delete asks a question that must contain the given word, and Yes is answered.
        Assert.Contains("izbrisati", MessageBox(DialogResult.Yes));
        MainSession.WaitFor(() => Row(pPage.m_pDataGrid, "iPriceAction", sPriceAction) == null, "price action gone from the list");
        // After the delete the reply has no PriceAction child, so the element indexer gives null.
        Assert.Null(m_pMain.Send("<GetPriceActions iPriceAction=\"" + sPriceAction + "\"/>")["PriceAction"]);
    }

    [Fact]
    public void ItemSelectorShowsStockOfItem()
    {
        // One item with 12.5 in one new storage; the storage id also names the stock column
        // checked below.
        string sItem = m_pMain.Send("<AddItem sCipher=\"ZAL1\" sTitle=\"Zalogovni artikel\"/>")["Item"].GetAttribute("iItem");
        string sStorage = m_pMain.Send("<AddStorage sTitle=\"Glavno skladišče\" iOffice=\"1\"/>")["Storage"].GetAttribute("iStorage");
        m_pMain.Send("<AddStock iItem=\"" + sItem + "\" iStorage=\"" + sStorage + "\" iAmount=\"12.5\"/>");

        CPagePriceActions pPage;
        CWndAddPriceAction pDialog = AddDialog(out pPage);
        // Specific items and a search text are set before the item selector is opened.
        m_pMain.On(() => { pDialog.m_pItemsSpecific.Checked = true; pDialog.m_pItemSearch.m_pValue = "ZAL1"; return true; });
        Post(pDialog, () => pDialog.m_pItemAdd.RaiseSubmit());
        MainSession.WaitFor(() => MainSession.Shown(CWndItems.m_pInstance), "item selector");
        CWndItems pItems = CWndItems.m_pInstance;
        MainSession.WaitFor(() => Row(pItems.m_pDataGrid, "iItem", sItem) != null, "item in the selector");

        // a click on the row's stock picture opens the stock window
        Post(pItems, () =>
        {
            // The click is made by calling OnCellClick with the pOfficesStock column and the
            // item's row index; it is posted because the stock window is modal.
            foreach (DataGridViewRow pRow in pItems.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["iItem"].Value) == sItem)
                    pItems.OnCellClick(pItems.m_pDataGrid, new DataGridViewCellEventArgs(pItems.m_pDataGrid.Columns["pOfficesStock"].Index, pRow.Index));
        });
        MainSession.WaitFor(() => MainSession.Shown(CWndStock.m_pInstance), "stock window");
        CWndStock pStock = CWndStock.m_pInstance;
        // The stock window has one column per storage, named iStock[id] and headed with the
        // storage title; 12.5 is the amount from AddStock.
        Assert.Equal(new[] { "ZAL1", "Zalogovni artikel", "12.5" }, Row(pStock.m_pDataGrid, "iItem", sItem, "sCipher", "sTitle", "iStock[" + sStorage + "]"));
        Assert.Equal("Glavno skladišče", MainSession.On(pStock, () => pStock.m_pDataGrid.Columns["iStock[" + sStorage + "]"].HeaderText));

        // Escape closes the three windows from the innermost out, and each Confirm also asserts
        // that no message box appeared.
        Confirm(pStock, Keys.Escape, "stock window");
        Confirm(pItems, Keys.Escape, "item selector");
        Confirm(pDialog, Keys.Escape, "price action dialog");
    }

    [Fact]
    public void PriceActionDialogRefusesMissingEntries()
    {
        CPagePriceActions pPage;
        CWndAddPriceAction pDialog = AddDialog(out pPage);

        // no title
        Press(pDialog, Keys.F12);
        // With an empty title, F12 shows a message box and the dialog stays open.
        Assert.Equal("Opis akcije ni vnesen.", MessageBox(DialogResult.OK));

        // chosen items, but none in the list
        m_pMain.On(() => { pDialog.m_pTitle.m_pValue = "Brez artiklov"; pDialog.m_pItemsSpecific.Checked = true; return true; });
        Press(pDialog, Keys.F12);
        // Choosing specific items while the list is still empty is refused in the same way.
        Assert.Equal("Artikel ni izbran.", MessageBox(DialogResult.OK));

        // an item that does not exist
        Post(pDialog, () => pDialog.AddItem(987654));
        Assert.Equal("Artikel ne obstaja.", MessageBox(DialogResult.OK));
        // The refused item leaves the item grid empty.
        Assert.Equal(0, m_pMain.On(() => pDialog.m_pItemsGrid.Rows.Count));

        Assert.True(MainSession.Shown(pDialog));
        // After three refusals the dialog is still open; Escape then closes it without storing, so
        // the list has no action with that title.
        Confirm(pDialog, Keys.Escape, "price action dialog");
        Assert.Null(Row(pPage.m_pDataGrid, "sTitle", "Brez artiklov"));
    }
}
