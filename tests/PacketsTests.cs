/*
 * Runs production orders through CWndAddPacket and the production page. The tests add items with
 * normatives, a storage and stock by XML requests, then open a new order from the page's Add
 * button. They fill the order by keyboard, item selector, touch keys or direct field changes, then
 * save, book and print it and check the grid, the stored document and the stock. Dialog keys are
 * posted with Press, so the windows and message boxes they open do not block the test, and
 * MessageBox waits for, reads and closes each refusal.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Zaloga → Proizvodnja (production orders, type 12): an order is added with a product chosen in the
// item selector, the materials of the product's normatives follow from it; booking brings the
// product into the storage and takes the materials out; the order is printed. The dialog refuses
// missing entries and a booked order is not booked again.
[Collection("Main")]
public class PacketsTests : MainTests
{
    public PacketsTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Returns the aColumns values of the first row whose sColumn equals sValue, or null when no
    /// row matches; with no aColumns it returns an empty array, so a non-null result alone shows
    /// that the row is there.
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

    /// <summary>
    /// Posts the key to the form's ForceOnKeyDown with BeginInvoke, so a key that opens a modal
    /// window does not hold up the test.
    /// </summary>
    static void Press(CWindow pForm, Keys eKey)
    {
        pForm.BeginInvoke((Action)(() => pForm.ForceOnKeyDown(new KeyEventArgs(eKey))));
    }

    string MessageBox()
    {
        // First waits until a visible MessageBoxForm exists, then in a second call reads its
        // private msgbox_text and closes it with OK.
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
            string sText = pBox.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pBox) as string;
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    decimal Stock(string sItem, string sStorage)
    {
        XmlElement pStock = m_pMain.Send("<GetStock iItem=\"" + sItem + "\" iStorage=\"" + sStorage + "\"/>")["Stock"];
        // A reply without a Stock element counts as an amount of 0, so an item never stocked in
        // that storage reads as 0.
        return pStock == null ? 0 : decimal.Parse(pStock.GetAttribute("iAmount"), CultureInfo.InvariantCulture);
    }

    // item/iTargetType/amount of an order's Item child
    static string Line(XmlElement pItem)
    {
        // The amount is written with format 0.#### in invariant culture, which drops trailing
        // zeros: a stored 4.0000 gives "4" and 0.5000 gives "0.5".
        return pItem.GetAttribute("iItem") + "/" + pItem.GetAttribute("iTargetType") + "/" + decimal.Parse(pItem.GetAttribute("iAmount"), CultureInfo.InvariantCulture).ToString("0.####", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Clicks Add on the production page and returns the order dialog once it is shown.
    /// </summary>
    CWndAddPacket OpenNew()
    {
        m_pMain.OpenMenu("Stock", "Proizvodnja");
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddPacket.m_pInstance), "production order dialog");
        return CWndAddPacket.m_pInstance;
    }

    [Fact]
    public void ProductionOrderIsAddedBookedAndPrinted()
    {
        // The product Kruh needs 0.5 kg of the material Moka per piece, and the storage starts
        // with 20 kg of the material.
        string sMaterial = m_pMain.Send("<AddItem sCipher=\"PM1\" sTitle=\"Moka\" sUnit=\"kg\" iValue=\"1\"/>")["Item"].GetAttribute("iItem");
        string sProduct = m_pMain.Send("<AddItem sCipher=\"PP1\" sTitle=\"Kruh\" sUnit=\"kos\" iValue=\"3\"><Normative iItem=\"" + sMaterial + "\" sCipher=\"PM1\" sTitle=\"Moka\" iAmount=\"0.5\" sUnit=\"kg\"/></AddItem>")["Item"].GetAttribute("iItem");
        string sStorage = m_pMain.Send("<AddStorage sTitle=\"Proizvodnja\" iCompany=\"1\" iOffice=\"1\"/>")["Storage"].GetAttribute("iStorage");
        m_pMain.Send("<AddStock iItem=\"" + sMaterial + "\" iStorage=\"" + sStorage + "\" iAmount=\"20\"/>");

        CWndAddPacket pDialog = OpenNew();
        CWndAddPacket.Target pMade = pDialog.m_pTargets[CWndAddPacket.TargetType.Made];
        // Company, office and storage are set directly; booking later moves stock only in this
        // storage.
        m_pMain.On(() =>
        {
            pDialog.m_pCompany.m_pValue = 1;
            pDialog.m_pSourceOffice.m_pValue = 1;
            pDialog.m_pSourceStorage.m_pValue = int.Parse(sStorage);
            return true;
        });
        // "pp1" typed into Proizvedeno, then Return, opens the item selector with it
        ModeTests.Keyboard.Click(pMade.m_pItemSearch);
        foreach (int iKeysym in new[] { 'p', 'p', '1' })
            ModeTests.Keyboard.Press(iKeysym, null);
        // The typed text must reach the search box before Return, since the selector opens with
        // that text; it is compared in lowercase so the letter case of the keys does not matter.
        MainSession.WaitFor(() => m_pMain.On(() => pMade.m_pItemSearch.Text.ToLower() == "pp1"), "search text typed");
        ModeTests.Keyboard.PressReturn();
        MainSession.WaitFor(() => MainSession.Shown(CWndItems.m_pInstance), "item selector");
        CWndItems pItems = CWndItems.m_pInstance;
        MainSession.WaitFor(() => Row(pItems.m_pDataGrid, "sCipher", "PP1") != null, "product in the selector");
        // The product row is made current so that Return in the selector picks it.
        MainSession.On(pItems, () =>
        {
            foreach (DataGridViewRow pRow in pItems.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["sCipher"].Value) == "PP1")
                    pItems.m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
            return true;
        });
        Press(pItems, Keys.Return);
        // The selector must close and the order's product must be set before the amount is
        // entered.
        MainSession.WaitFor(() => !MainSession.Shown(pItems) && m_pMain.On(() => pMade.m_iItem != null), "product chosen");
        m_pMain.On(() => { pMade.m_pAmount.m_pValue = 4m; return true; });
        // F3 adds the chosen product with its amount to the order.
        Press(pDialog, Keys.F3);
        // the product's normative: 4 × 0.5 kg of flour
        MainSession.WaitFor(() => Row(pDialog.m_pTargets[CWndAddPacket.TargetType.SpentByItems].m_pDataGrid, "sCipher", "PM1") != null, "material spent");
        Assert.Equal(2m, decimal.Parse(Row(pDialog.m_pTargets[CWndAddPacket.TargetType.SpentByItems].m_pDataGrid, "sCipher", "PM1", "iAmount")[0]));
        // F12 saves the order and closes the dialog.
        Press(pDialog, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pDialog), "dialog closed");

        DataGridView pGrid = CPagePackets.m_pInstance.m_pDataGrid;
        // The dialog keeps the sequence of the saved order, which is then used to find it in the
        // list and on the server.
        string sSequence = m_pMain.On(() => Convert.ToString(pDialog.m_iSequence));
        MainSession.WaitFor(() => Row(pGrid, "iSequence", sSequence) != null, "order in the list");
        XmlElement pStored = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
        // The stored storage must be the one chosen in the dialog.
        Assert.Equal("12", pStored.GetAttribute("iType"));
        Assert.Equal(sStorage, pStored.GetAttribute("iStorage"));
        XmlNodeList aItems = pStored.SelectNodes("Item");
        Assert.Equal(2, aItems.Count);
        // The items come back in order: the product with target type 1 and 4 pieces, then the
        // material with target type 2 and 4 × 0.5 = 2.
        Assert.Equal(sProduct + "/1/4", Line((XmlElement)aItems[0]));
        Assert.Equal(sMaterial + "/2/2", Line((XmlElement)aItems[1]));

        // F12 books it: the product comes in, the flour goes out; a second F12 is refused
        m_pMain.On(() => { pGrid.CurrentCell = null; foreach (DataGridViewRow pRow in pGrid.Rows) if (Convert.ToString(pRow.Cells["iSequence"].Value) == sSequence) pGrid.CurrentCell = pRow.Cells["sDocument"]; return true; });
        // The current cell was cleared and then set on the saved order's row, so F12 on the page
        // books this order.
        m_pMain.Key(Keys.F12);
        MainSession.WaitFor(() => Row(pGrid, "iSequence", sSequence, "bBooked")[0] == "True", "booked in the list");
        // Booking adds the 4 pieces of the product to an empty stock and takes 2 kg of the
        // material from 20, leaving 18.
        Assert.Equal(4m, Stock(sProduct, sStorage));
        Assert.Equal(18m, Stock(sMaterial, sStorage));
        // The second booking is refused, and the stock still at 18 shows that no material went out
        // again.
        m_pMain.Key(Keys.F12);
        Assert.Equal("Nalog je že knjižen.", MessageBox());
        Assert.Equal(18m, Stock(sMaterial, sStorage));

        // print preview of the order
        m_pMain.Toolbar("Print");
        CWndPrintPreview pPreview = null;
        MainSession.WaitFor(() => MainSession.Shown(pPreview = CWndPrintPreview.m_pInstance), "print preview");
        // The preview's private callback is called with its data to get the HTML, which must hold
        // table cells for both the product and the material.
        string sHtml = MainSession.On(pPreview, () =>
        {
            System.Reflection.BindingFlags eFlags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pPreview);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pPreview)).ToString();
        });
        Assert.Contains("<td>Kruh</td>", sHtml);
        Assert.Contains("<td>Moka</td>", sHtml);
        MainSession.SubmitShortcut(pPreview, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pPreview), "preview closed");
    }

    [Fact]
    public void DialogRefusesMissingEntries()
    {
        CWndAddPacket pDialog = OpenNew();
        // The checks come in order: no company, then no storage, then no products. Each refusal
        // leaves the dialog open for the next entry.
        Press(pDialog, Keys.F12);
        Assert.Equal("Podjetje ni izbrano.", MessageBox());
        m_pMain.On(() => { pDialog.m_pCompany.m_pValue = 1; pDialog.m_pSourceOffice.m_pValue = 1; return true; });
        Press(pDialog, Keys.F12);
        Assert.Equal("Skladišče ni izbrano.", MessageBox());
        string sStorage = m_pMain.Send("<AddStorage sTitle=\"Proizvodnja napak\" iCompany=\"1\" iOffice=\"1\"/>")["Storage"].GetAttribute("iStorage");
        // The storage added during the test is loaded into the dialog by InitializeSourceStorages
        // before it is set as the value.
        m_pMain.On(() => { pDialog.InitializeSourceStorages(); pDialog.m_pSourceStorage.m_pValue = int.Parse(sStorage); return true; });
        Press(pDialog, Keys.F12);
        Assert.Equal("Ni proizvodov.", MessageBox());
        // F3 without a chosen item is refused as well, and the dialog stays open.
        Press(pDialog, Keys.F3);
        Assert.Equal("Artikel ni izbran.", MessageBox());
        Assert.True(MainSession.Shown(pDialog));
        // Closed directly, since nothing was saved.
        m_pMain.On(() => { pDialog.Close(); return true; });
        MainSession.WaitFor(() => !MainSession.Shown(pDialog), "order dialog closed");
    }

    [Fact]
    public void ProductsAreEnteredOnTouchKeys()
    {
        string sMaterial = m_pMain.Send("<AddItem sCipher=\"PM2\" sTitle=\"Sladkor\" sUnit=\"kg\" iValue=\"1\"/>")["Item"].GetAttribute("iItem");
        // Each Piškot needs 0.25 kg of sugar; a root touch keyboard of one row and one column
        // holds a single item key for it.
        string sProduct = m_pMain.Send("<AddItem sCipher=\"PP2\" sTitle=\"Piškot\" sUnit=\"kos\" iValue=\"2\"><Normative iItem=\"" + sMaterial + "\" sCipher=\"PM2\" sTitle=\"Sladkor\" iAmount=\"0.25\" sUnit=\"kg\"/></AddItem>")["Item"].GetAttribute("iItem");
        m_pMain.Send("<AddTouchKeyboard sTitle=\"Pekarna\" bRoot=\"true\" iRows=\"1\" iColumns=\"1\"><Key iRow=\"0\" iColumn=\"0\" iKeyType=\"1\" iItem=\"" + sProduct + "\" sTitle=\"Piškot\"/></AddTouchKeyboard>");

        CWndAddPacket pDialog = OpenNew();
        // F5 opens the normatives window, where products are picked on touch keys.
        Press(pDialog, Keys.F5);
        MainSession.WaitFor(() => MainSession.Shown(CWndNormatives.m_pInstance), "normatives window");
        CWndNormatives pNormatives = CWndNormatives.m_pInstance;
        // the touch key of the product puts it into the list; F5 raises its amount to 2
        m_pMain.On(() =>
        {
            // Searches every touch menu, row by row and column by column, for the key titled
            // Piškot and submits it; if there is no such key it throws, so the test fails at once.
            foreach (CWndNormatives.TTouchMenu pMenu in pNormatives.m_pTouchMenus.Values)
                for (int iRow = 0; iRow < pMenu.m_pTouchMenu.m_iRows; iRow++)
                    for (int iColumn = 0; iColumn < pMenu.m_pTouchMenu.m_iColumns; iColumn++)
                        if (pMenu.m_pTouchMenu.Keys(iRow, iColumn).Text == "Piškot")
                        {
                            pMenu.m_pTouchMenu.Keys(iRow, iColumn).RaiseSubmit();
                            return true;
                        }
            throw new Exception("no touch key");
        });
        MainSession.WaitFor(() => Row(pNormatives.m_pDataGrid, "sCipher", "PP2") != null, "product in the list");
        // The product's row is made current so that F5 acts on it; the wait then holds until its
        // amount is no longer 1.
        m_pMain.On(() => { pNormatives.m_pDataGrid.CurrentCell = pNormatives.m_pDataGrid.Rows[0].Cells["sTitle"]; return true; });
        Press(pNormatives, Keys.F5);
        MainSession.WaitFor(() => Row(pNormatives.m_pDataGrid, "sCipher", "PP2", "iAmount")[0] != "1", "amount raised");
        // F12 closes the window and hands its list to the order: 2 pieces made and 2 × 0.25 = 0.5
        // kg of sugar spent.
        Press(pNormatives, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pNormatives), "normatives window closed");
        Assert.Equal(2m, decimal.Parse(Row(pDialog.m_pTargets[CWndAddPacket.TargetType.Made].m_pDataGrid, "sCipher", "PP2", "iAmount")[0]));
        Assert.Equal(0.5m, decimal.Parse(Row(pDialog.m_pTargets[CWndAddPacket.TargetType.SpentByItems].m_pDataGrid, "sCipher", "PM2", "iAmount")[0]));

        // F5 again: the product of the order comes back whole and stays on the order
        Press(pDialog, Keys.F5);
        // The window must be shown again with more than one row before its content is checked.
        MainSession.WaitFor(() => MainSession.Shown(pNormatives) && m_pMain.On(() => pNormatives.m_pDataGrid.Rows.Count) > 1, "normatives window again");
        Assert.Equal(new[] { "Piškot", "2" }, Row(pNormatives.m_pDataGrid, "sCipher", "PP2", "sTitle", "iAmount"));
        Press(pNormatives, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pNormatives), "normatives window closed again");
        Assert.Equal(2m, decimal.Parse(Row(pDialog.m_pTargets[CWndAddPacket.TargetType.Made].m_pDataGrid, "sCipher", "PP2", "iAmount")[0]));
        // Closed without saving.
        m_pMain.On(() => { pDialog.Close(); return true; });
        MainSession.WaitFor(() => !MainSession.Shown(pDialog), "order dialog closed");
    }
}
