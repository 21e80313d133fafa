/*
 * Drives the retail price and VAT change dialogs of the running program and checks what the
 * service stores and books. The helpers are used in a fixed order. NewItem sets up an item with
 * price 10, VAT 22 and 4 pieces in stock, and Choose types its cipher and picks it in the item
 * selector. Save closes the dialog with F12 and fetches the stored document by its sequence, Book
 * books it from the page, and PrintPreview returns the preview HTML. Press posts a shortcut
 * without waiting, so any message box it raises is read afterwards by MessageBox.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The change records Zaloga → Spr. MP cen (retail price change, type 8) and Zaloga → Spr. DDV (VAT
// change, type 36): a record is made with an item chosen in the item selector, booked (the item gets
// its new price or VAT rate, the stock stays) and printed; the dialogs refuse missing entries.
[Collection("Main")]
public class ValueChangeTests : MainTests
{
    public ValueChangeTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Scans the grid for the first row whose sColumn text equals sValue and returns the texts of
    /// aColumns in that order, or null if no row matches. With no aColumns, a match gives an empty
    /// array, which is still not null.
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

    // Presses the shortcut eKey of pForm without waiting for it (it may open a message box).
    static void Press(CWindow pForm, Keys eKey)
    {
        pForm.BeginInvoke((Action)(() =>
        {
            // Only CButton shortcut buttons whose m_pData is the Keys value eKey are raised, and
            // if several match, each one is raised.
            foreach (object pButton in pForm.m_aShortcutsButtons)
                if (pButton is CButton && ((CButton)pButton).m_pData is Keys && (Keys)((CButton)pButton).m_pData == eKey)
                    ((CButton)pButton).RaiseSubmit();
        }));
    }

    // Waits for the message box, closes it and returns its text.
    string MessageBox()
    {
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
            string sText = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pBox) as string;
            // Only DialogResult is set; on a modal box that is enough to end it with OK.
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    static decimal Number(XmlElement pElement, string sAttribute)
    {
        // The invariant culture makes a point the decimal separator whatever the current culture
        // is.
        return decimal.Parse(pElement.GetAttribute(sAttribute), CultureInfo.InvariantCulture);
    }

    // An item with a price, VAT and 4 pieces in a storage of office 1.
    string NewItem(string sCipher)
    {
        // iValue 10 and iOutputTaxPercent 22 are the old price and old VAT rate the tests expect.
        // The storage belongs to company 1 and office 1, the same values the dialogs are set to.
        string sItem = m_pMain.Send("<AddItem sCipher=\"" + sCipher + "\" sTitle=\"Artikel " + sCipher + "\" sUnit=\"kos\" iValue=\"10\" iOutputTaxPercent=\"22\"/>")["Item"].GetAttribute("iItem");
        string sStorage = m_pMain.Send("<AddStorage iCompany=\"1\" iOffice=\"1\" sTitle=\"Skladišče " + sCipher + "\"/>")["Storage"].GetAttribute("iStorage");
        m_pMain.Send("<AddStock iItem=\"" + sItem + "\" iStorage=\"" + sStorage + "\" iAmount=\"4\"/>");
        return sItem;
    }

    // The item sCipher typed with Return in the search box and chosen in the item selector.
    void Choose(CWindow pDialog, CTextBox pSearch, string sCipher)
    {
        // The cipher is typed in lower case, and the selector is expected to list the item all the
        // same.
        ModeTests.Keyboard.Type(pSearch, sCipher.ToLower());
        MainSession.WaitFor(() => MainSession.Shown(CWndItems.m_pInstance), "item selector");
        CWndItems pItems = CWndItems.m_pInstance;
        MainSession.WaitFor(() => Row(pItems.m_pDataGrid, "sCipher", sCipher) != null, "item in the selector");
        MainSession.On(pItems, () =>
        {
            foreach (DataGridViewRow pRow in pItems.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["sCipher"].Value) == sCipher)
                    pItems.m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
            return true;
        });
        // Return goes through the selector's shortcut button, and the selector closing shows the
        // choice was taken.
        Press(pItems, Keys.Return);
        MainSession.WaitFor(() => !MainSession.Shown(pItems), "item chosen");
    }

    // F12 saves the dialog; the record is the current row of the page's list.
    XmlElement Save(CWindow pDialog, DataGridView pGrid, Func<object> pSequence)
    {
        Press(pDialog, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pDialog), "dialog closed");
        // pSequence is called only after the dialog has closed, so it reads the sequence the
        // dialog holds after the save.
        string sSequence = m_pMain.On(() => Convert.ToString(pSequence()));
        // The record counts as listed once the page's current row carries that iSequence.
        MainSession.WaitFor(() => MainSession.On(pGrid, () => pGrid.CurrentRow != null && Convert.ToString(pGrid.CurrentRow.Cells["iSequence"].Value) == sSequence), "record in the list");
        return m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
    }

    // F12 on the page books the current record.
    void Book(DataGridView pGrid, string sSequence)
    {
        m_pMain.Key(Keys.F12);
        // The one column asked of Row here is bBooked, and booking is done when that cell reads
        // True.
        MainSession.WaitFor(() => Row(pGrid, "iSequence", sSequence, "bBooked")[0] == "True", "booked in the list");
    }

    string PrintPreview()
    {
        m_pMain.Toolbar("Print");
        CWndPrintPreview pWnd = null;
        MainSession.WaitFor(() => MainSession.Shown(pWnd = CWndPrintPreview.m_pInstance), "print preview");
        string sHtml = MainSession.On(pWnd, () =>
        {
            BindingFlags eFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pWnd);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pWnd)).ToString();
        });
        MainSession.SubmitShortcut(pWnd, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pWnd), "preview closed");
        return sHtml;
    }

    [Fact]
    public void ValueChangeIsAddedBookedAndPrinted()
    {
        string sItem = NewItem("SMP1");
        m_pMain.OpenMenu("Stock", "Spr. MP cen");
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddValueChange.m_pInstance), "price change dialog");
        CWndAddValueChange pDialog = CWndAddValueChange.m_pInstance;
        m_pMain.On(() => { pDialog.m_pValueChange.Checked = true; pDialog.m_pCompany.m_pValue = 1; pDialog.m_pOffice.m_pValue = 1; return true; });
        Choose(pDialog, pDialog.m_pItemSearch, "SMP1");
        // The dialog shows the item's old price 10 and its stock of 4.
        Assert.Equal(new object[] { 10m, 4m }, m_pMain.On(() => new object[] { pDialog.m_pOriginalValue.m_pValue, pDialog.m_pStock.m_pValue }));
        m_pMain.On(() => { pDialog.m_pValue.m_pValue = 12.5m; return true; });
        // F3 adds the chosen item with the typed new value as a row of the dialog's grid.
        Press(pDialog, Keys.F3);
        MainSession.WaitFor(() => Row(pDialog.m_pDataGrid, "sCipher", "SMP1") != null, "item row");
        // A new price of 12.5 against the old 10 gives a 25 percent difference. The old stock
        // value is 4 × 10 = 40 and the new one 4 × 12.5 = 50.
        Assert.Equal(new[] { 25m, 40m, 50m }, Array.ConvertAll(Row(pDialog.m_pDataGrid, "sCipher", "SMP1", "iPercentDifference", "iOriginalStockTotal", "iStockTotal"), s => decimal.Parse(s)));

        DataGridView pGrid = CPageValueChange.m_pInstance.m_pDataGrid;
        XmlElement pStored = Save(pDialog, pGrid, () => pDialog.m_iSequence);
        Assert.Equal("8", pStored.GetAttribute("iType"));
        // The stored item keeps the old value 10, the new value 12.5 and amount 4, the stock it
        // had.
        Assert.Equal(new[] { 10m, 12.5m, 4m }, new[] { Number(pStored["Item"], "iOriginalValue"), Number(pStored["Item"], "iValue"), Number(pStored["Item"], "iAmount") });

        // booking: the item's price is the new one, its stock stays; a second booking is refused
        Book(pGrid, pStored.GetAttribute("iSequence"));
        Assert.Equal(12.5m, Number(m_pMain.Send("<GetItems iItem=\"" + sItem + "\"/>")["Item"], "iValue"));
        Assert.Equal(4m, Number(m_pMain.Send("<GetStock iItem=\"" + sItem + "\"/>")["Stock"], "iAmount"));
        // A second F12 on the same booked record is refused with a message box.
        m_pMain.Key(Keys.F12);
        Assert.Equal("Dokument je že knjižen.", MessageBox());

        Assert.Contains("<td>Artikel SMP1</td>", PrintPreview());
    }

    [Fact]
    public void TaxChangeIsAddedBookedAndPrinted()
    {
        string sItem = NewItem("SDV1");
        m_pMain.OpenMenu("Stock", "Spr. DDV");
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddTaxChange.m_pInstance), "VAT change dialog");
        CWndAddTaxChange pDialog = CWndAddTaxChange.m_pInstance;
        m_pMain.On(() => { pDialog.m_pCompany.m_pValue = 1; pDialog.m_pOffice.m_pValue = 1; return true; });
        Choose(pDialog, pDialog.m_pItemSearch, "SDV1");
        // The old rate is read from the layout label, with a comma replaced by a point so that the
        // check also holds where the decimal separator is a comma.
        Assert.Equal("22.00", m_pMain.On(() => pDialog.m_pLayout["pItem[OutputTax]"].Label.Text.Replace(',', '.')));
        m_pMain.On(() => { pDialog.m_pOutputTaxPercent.m_pValue = 9.5m; return true; });
        Press(pDialog, Keys.F3);
        MainSession.WaitFor(() => Row(pDialog.m_pDataGrid, "sCipher", "SDV1") != null, "item row");

        DataGridView pGrid = CPageTaxChange.m_pInstance.m_pDataGrid;
        XmlElement pStored = Save(pDialog, pGrid, () => pDialog.m_iSequence);
        Assert.Equal("36", pStored.GetAttribute("iType"));
        // The stored item has the old rate 22, the new rate 9.5 and the stock of 4 as its amount.
        Assert.Equal(new[] { 22m, 9.5m, 4m }, new[] { Number(pStored["Item"], "iOriginalOutputTaxPercent"), Number(pStored["Item"], "iOutputTaxPercent"), Number(pStored["Item"], "iAmount") });

        // booking: the item's VAT rate is the new one
        Book(pGrid, pStored.GetAttribute("iSequence"));
        Assert.Equal(9.5m, Number(m_pMain.Send("<GetItems iItem=\"" + sItem + "\"/>")["Item"], "iOutputTaxPercent"));

        Assert.Contains("<td>Artikel SDV1</td>", PrintPreview());
    }

    [Fact]
    public void DialogsRefuseMissingEntries()
    {
        m_pMain.OpenMenu("Stock", "Spr. MP cen");
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddValueChange.m_pInstance), "price change dialog");
        CWndAddValueChange pValue = CWndAddValueChange.m_pInstance;
        // Each F12 stops at the first missing entry, in this order: record type, company, then
        // items. F3 with no item chosen gives its own message.
        Press(pValue, Keys.F12);
        Assert.Equal("Vrsta zapisnika ni izbrana.", MessageBox());
        m_pMain.On(() => { pValue.m_pValueChange.Checked = true; return true; });
        Press(pValue, Keys.F12);
        Assert.Equal("Podjetje ni izbrano.", MessageBox());
        m_pMain.On(() => { pValue.m_pCompany.m_pValue = 1; pValue.m_pOffice.m_pValue = 1; return true; });
        Press(pValue, Keys.F12);
        Assert.Equal("Ni vnesenih artiklov.", MessageBox());
        Press(pValue, Keys.F3);
        Assert.Equal("Artikel ni izbran.", MessageBox());
        // Close is called directly because nothing was saved.
        m_pMain.On(() => { pValue.Close(); return true; });
        MainSession.WaitFor(() => !MainSession.Shown(pValue), "price change dialog closed");

        m_pMain.OpenMenu("Stock", "Spr. DDV");
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddTaxChange.m_pInstance), "VAT change dialog");
        CWndAddTaxChange pTax = CWndAddTaxChange.m_pInstance;
        Press(pTax, Keys.F12);
        Assert.Equal("Podjetje ni izbrano.", MessageBox());
        // The item is made only after the company check. It is then chosen without a new rate,
        // which F3 refuses.
        NewItem("SDV2");
        m_pMain.On(() => { pTax.m_pCompany.m_pValue = 1; pTax.m_pOffice.m_pValue = 1; return true; });
        Choose(pTax, pTax.m_pItemSearch, "SDV2");
        Press(pTax, Keys.F3);
        Assert.Equal("Novi DDV ni vnesen.", MessageBox());
        m_pMain.On(() => { pTax.Close(); return true; });
        MainSession.WaitFor(() => !MainSession.Shown(pTax), "VAT change dialog closed");
    }
}
