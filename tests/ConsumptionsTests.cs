/*
 * Exercises the two consumption pages through the main window, checking documents and stock with
 * direct service requests after each step. A document is opened in CWndAddOwnConsumption, its item
 * is found by typing the cipher into the item search and picking it in CWndItems, and F12 saves
 * it. It is then reopened and corrected with F2, booked with F12 on the page and printed from the
 * toolbar. Setup gives each test its own item and storage holding 10 pieces, so every stock result
 * can be traced from a known start. Dialog keys are posted with Press so that a message box they
 * raise does not block the test, and MessageBox then reads and closes that box.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The stock pages Zaloga → Lastna poraba (own consumption, type 20) and Zaloga → Poraba materiala
// (material consumption, type 35): a document is made in CWndAddOwnConsumption with an item chosen
// in the item selector, corrected, booked (its items leave the stock) and printed.
[Collection("Main")]
public class ConsumptionsTests : MainTests
{
    public ConsumptionsTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Returns the aColumns values, as strings, from the first row whose sColumn cell converts to
    /// sValue, or null when no row matches; with no aColumns a match still gives an empty array,
    /// which callers use as a found flag.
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
        // BeginInvoke queues the presses on the form's thread and returns at once, so a modal box
        // raised by a submit does not hold the caller; every CButton bound to eKey is submitted
        // and other entries are skipped.
        pForm.BeginInvoke((Action)(() =>
        {
            foreach (object pButton in pForm.m_aShortcutsButtons)
                if (pButton is CButton && ((CButton)pButton).m_pData is Keys && (Keys)((CButton)pButton).m_pData == eKey)
                    ((CButton)pButton).RaiseSubmit();
        }));
    }

    // Waits for the message box, closes it and returns its text.
    string MessageBox()
    {
        Form pBox = null;
        // Polls the open forms for a visible MessageBoxForm; the assignment inside the condition
        // keeps the box that was found.
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name == "MessageBoxForm" && pForm.Visible)
                    return pForm;
            return null;
        })) != null, "message box");
        return m_pMain.On(() =>
        {
            // The text comes from the box's non-public msgbox_text field through reflection, and
            // setting DialogResult closes the modal box.
            string sText = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pBox) as string;
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    /// <summary>
    /// Waits until the dialog's shared instance is shown and returns it; sWhat describes the step
    /// for WaitFor.
    /// </summary>
    CWndAddOwnConsumption Dialog(string sWhat)
    {
        MainSession.WaitFor(() => MainSession.Shown(CWndAddOwnConsumption.m_pInstance), sWhat);
        return CWndAddOwnConsumption.m_pInstance;
    }

    // The header of a new document, then the item sCipher chosen in the item selector with iAmount, finished with F3.
    void FillNew(CWndAddOwnConsumption pDialog, string sStorage, string sCipher, decimal iAmount)
    {
        m_pMain.On(() =>
        {
            // Company and office 1 match the ones Setup gave the storage, and sStorage is the
            // storage id Setup returned, as text.
            pDialog.m_pCompany.m_pValue = 1;
            pDialog.m_pOffice.m_pValue = 1;
            pDialog.m_pStorage.m_pValue = int.Parse(sStorage);
            return true;
        });
        // The cipher is typed in lower case, while the grid match below still uses the cipher as
        // given, for example LP1.
        ModeTests.Keyboard.Type(pDialog.m_pItemSearch, sCipher.ToLower());
        MainSession.WaitFor(() => MainSession.Shown(CWndItems.m_pInstance), "item selector");
        CWndItems pItems = CWndItems.m_pInstance;
        MainSession.WaitFor(() => Row(pItems.m_pDataGrid, "sCipher", sCipher) != null, "item in the selector");
        // Makes the matching row current so that Return picks it; if several rows share the
        // cipher, the last one stays current.
        MainSession.On(pItems, () =>
        {
            foreach (DataGridViewRow pRow in pItems.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["sCipher"].Value) == sCipher)
                    pItems.m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
            return true;
        });
        Press(pItems, Keys.Return);
        // The item counts as taken only once the selector has closed and the dialog's m_iItem has
        // been set.
        MainSession.WaitFor(() => !MainSession.Shown(pItems) && m_pMain.On(() => pDialog.m_iItem != null), "item chosen");
        // The amount goes in after the item, and F3 then adds the line to the dialog's grid.
        m_pMain.On(() => { pDialog.m_pAmount.m_pValue = iAmount; return true; });
        Press(pDialog, Keys.F3);
        MainSession.WaitFor(() => Row(pDialog.m_pDataGrid, "sCipher", sCipher) != null, "item row");
    }

    // Saves the dialog with F12 and returns the document's sequence as the page's grid shows it.
    string Save(CWndAddOwnConsumption pDialog, DataGridView pGrid)
    {
        Press(pDialog, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pDialog), "dialog closed");
        // m_iSequence is read only after the dialog has closed, and its text is then awaited in
        // the page's iSequence column.
        string sSequence = m_pMain.On(() => Convert.ToString(pDialog.m_iSequence));
        MainSession.WaitFor(() => Row(pGrid, "iSequence", sSequence) != null, "document in the list");
        return sSequence;
    }

    static decimal Number(XmlElement pElement, string sAttribute)
    {
        // Service numbers are parsed in the invariant culture, so "2.50" reads as 2.5 whatever the
        // machine's decimal separator.
        return decimal.Parse(pElement.GetAttribute(sAttribute), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Sums iAmount over every Stock element the service returns for the item and storage, and
    /// gives 0 when there are none; for example 10 in stock less a booked 4 gives 6.
    /// </summary>
    decimal Stock(string sItem, string sStorage)
    {
        decimal iStock = 0;
        foreach (XmlElement pStock in m_pMain.Send("<GetStock iItem=\"" + sItem + "\" iStorage=\"" + sStorage + "\"/>").SelectNodes("Stock"))
            iStock += Number(pStock, "iAmount");
        return iStock;
    }

    /// <summary>
    /// Waits for the print preview, calls the window's non-public callback with its non-public data
    /// through reflection, and keeps the result as text. It then closes the preview with Escape and
    /// waits until it is gone before returning that text.
    /// </summary>
    string PrintPreview()
    {
        CWndPrintPreview pWnd = null;
        // The assignment inside the condition keeps the instance that was found shown.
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

    /// <summary>
    /// Adds an item worth 2.50 per piece, a new storage for company 1 and office 1, and 10 of the
    /// item in it. Returns { iItem, iStorage } as the service reported them, so each test works on
    /// stock no other test touches.
    /// </summary>
    string[] Setup(string sCipher, string sTitle)
    {
        string sItem = m_pMain.Send("<AddItem sCipher=\"" + sCipher + "\" sTitle=\"" + sTitle + "\" sUnit=\"kos\" iValue=\"2.50\"/>")["Item"].GetAttribute("iItem");
        string sStorage = m_pMain.Send("<AddStorage iCompany=\"1\" iOffice=\"1\" sTitle=\"Skladišče " + sCipher + "\"/>")["Storage"].GetAttribute("iStorage");
        m_pMain.Send("<AddStock iItem=\"" + sItem + "\" iStorage=\"" + sStorage + "\" iAmount=\"10\"/>");
        return new[] { sItem, sStorage };
    }

    [Fact]
    public void OwnConsumptionAddedUpdatedBookedAndPrinted()
    {
        string[] aSetup = Setup("LP1", "Kava za osebje");
        string sItem = aSetup[0], sStorage = aSetup[1];
        CPageOwnConsumptions pPage = Assert.IsType<CPageOwnConsumptions>(m_pMain.OpenMenu("Stock", "Lastna poraba"));

        m_pMain.Toolbar("Add");
        CWndAddOwnConsumption pDialog = Dialog("own consumption dialog");
        FillNew(pDialog, sStorage, "LP1", 3m);
        // The line total is the amount times the item's value: 3 × 2.50 = 7.50.
        Assert.Equal(new[] { "Kava za osebje", "7.50" }, Row(pDialog.m_pDataGrid, "sCipher", "LP1", "sTitle", "iTotal"));
        string sSequence = Save(pDialog, pPage.m_pDataGrid);
        // The list shows company and office by title, the total, and a booked flag that is still
        // False.
        Assert.Equal(new[] { "Podjetje d.o.o.", "Poslovalnica 1", "7.50", "False" }, Row(pPage.m_pDataGrid, "iSequence", sSequence, "iCompany", "iOffice", "iTotal", "bBooked"));

        // The document is identified by computer 1 and the sequence the grid showed.
        XmlElement pDocument = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
        Assert.Equal("20", pDocument.GetAttribute("iType"));
        Assert.Equal(sStorage, pDocument.GetAttribute("iStorage"));
        Assert.Equal(sItem, pDocument["Item"].GetAttribute("iItem"));
        Assert.Equal("kos", pDocument["Item"].GetAttribute("sUnit"));
        Assert.Equal(3m, Number(pDocument["Item"], "iAmount"));

        // F2 opens the document again; its row is corrected with F2 in the dialog and finished with F3
        m_pMain.Key(Keys.F2);
        pDialog = Dialog("own consumption dialog (edit)");
        // The reopened document brings back its single line.
        Assert.Equal(1, m_pMain.On(() => pDialog.m_pDataGrid.Rows.Count));
        Press(pDialog, Keys.F2);
        MainSession.WaitFor(() => m_pMain.On(() => pDialog.m_iItem != null), "row taken to the item fields");
        m_pMain.On(() => { pDialog.m_pAmount.m_pValue = 4m; return true; });
        Press(pDialog, Keys.F3);
        // After the correction the line is 4 × 2.50 = 10.00.
        MainSession.WaitFor(() => Row(pDialog.m_pDataGrid, "sCipher", "LP1", "iTotal")[0] == "10.00", "corrected row");
        // Saving an edit keeps the document's sequence rather than making a new document.
        Assert.Equal(sSequence, Save(pDialog, pPage.m_pDataGrid));
        pDocument = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
        Assert.Equal(4m, Number(pDocument["Item"], "iAmount"));
        Assert.Equal(10m, Number(pDocument, "iTotal"));

        // F12 books it: the items leave the storage
        m_pMain.Key(Keys.F12);
        MainSession.WaitFor(() => Row(pPage.m_pDataGrid, "iSequence", sSequence, "bBooked")[0] == "True", "booked document");
        // 10 in stock less the booked 4 leaves 6; the earlier 3 never left the storage, because
        // the document was still unbooked when it was corrected.
        Assert.Equal(6m, Stock(sItem, sStorage));

        m_pMain.Toolbar("Print");
        Assert.Contains("Kava za osebje", PrintPreview());

        // a booked document is neither booked again nor changed
        m_pMain.Key(Keys.F12);
        Assert.Equal("Dokument je že knjižen.", MessageBox());
        m_pMain.Toolbar("Update");
        Assert.Equal("Dokument je že knjižen.", MessageBox());
        // Neither refused action changed the stock, which stays at 6.
        Assert.Equal(6m, Stock(sItem, sStorage));
    }

    [Fact]
    public void MaterialConsumptionAddedBookedAndPrinted()
    {
        string[] aSetup = Setup("PM1", "Lepilo");
        string sItem = aSetup[0], sStorage = aSetup[1];
        CPageMaterialConsumptions pPage = Assert.IsType<CPageMaterialConsumptions>(m_pMain.OpenMenu("Stock", "Poraba materiala"));

        // On this page F1 opens the same dialog class that Add opens for own consumption, and its
        // caption tells which kind it is.
        m_pMain.Key(Keys.F1);
        CWndAddOwnConsumption pDialog = Dialog("material consumption dialog");
        Assert.Equal("Poraba materiala", m_pMain.On(() => pDialog.Text));
        FillNew(pDialog, sStorage, "PM1", 2m);
        string sSequence = Save(pDialog, pPage.m_pDataGrid);
        XmlElement pDocument = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
        Assert.Equal("35", pDocument.GetAttribute("iType"));
        Assert.Equal(sItem, pDocument["Item"].GetAttribute("iItem"));
        // The own-consumption page's list must not show this type 35 document.
        Assert.Null(Row(CPageOwnConsumptions.Instance.m_pDataGrid, "iSequence", sSequence));

        m_pMain.Key(Keys.F12);
        MainSession.WaitFor(() => Row(pPage.m_pDataGrid, "iSequence", sSequence, "bBooked")[0] == "True", "booked document");
        // 10 in stock less the booked 2 leaves 8.
        Assert.Equal(8m, Stock(sItem, sStorage));

        m_pMain.Toolbar("Print");
        Assert.Contains("Lepilo", PrintPreview());
    }

    [Fact]
    public void ConsumptionDialogRefusesMissingEntries()
    {
        string[] aSetup = Setup("LP2", "Čaj");
        m_pMain.OpenMenu("Stock", "Lastna poraba");
        m_pMain.Toolbar("Add");
        CWndAddOwnConsumption pDialog = Dialog("own consumption dialog");

        // An empty dialog is refused for its missing company first; only once the header is set
        // does the missing-lines message appear.
        Press(pDialog, Keys.F12);
        Assert.Equal("Podjetje ni izbrano.", MessageBox());
        m_pMain.On(() =>
        {
            pDialog.m_pCompany.m_pValue = 1;
            pDialog.m_pOffice.m_pValue = 1;
            pDialog.m_pStorage.m_pValue = int.Parse(aSetup[1]);
            return true;
        });
        Press(pDialog, Keys.F12);
        Assert.Equal("Ni vnesenih artiklov.", MessageBox());
        // F3 without a chosen item gives its own message.
        Press(pDialog, Keys.F3);
        Assert.Equal("Artikel ni izbran.", MessageBox());

        FillNew(pDialog, aSetup[1], "LP2", 1m);
        // F2 takes the added line back into the item fields, where F3 with the amount cleared is
        // refused.
        Press(pDialog, Keys.F2);
        MainSession.WaitFor(() => m_pMain.On(() => pDialog.m_iItem != null), "row taken to the item fields");
        m_pMain.On(() => { pDialog.m_pAmount.m_pValue = null; return true; });
        Press(pDialog, Keys.F3);
        Assert.Equal("Količina ni vnesena.", MessageBox());
        // F4 deletes the line, leaving the dialog's grid empty.
        Press(pDialog, Keys.F4);
        MainSession.WaitFor(() => m_pMain.On(() => pDialog.m_pDataGrid.Rows.Count) == 0, "row deleted");

        // Escape goes straight to the dialog's key handling, posted on its thread so the test can
        // wait for the close.
        pDialog.BeginInvoke((Action)(() => pDialog.ForceOnKeyDown(new KeyEventArgs(Keys.Escape))));
        MainSession.WaitFor(() => !MainSession.Shown(pDialog), "dialog closed");
        // Nothing was saved, so the service holds no type 20 document for this test's own storage.
        Assert.Empty(m_pMain.Send("<GetDocuments iType=\"20\" iStorage=\"" + aSetup[1] + "\"/>").SelectNodes("Document"));
    }
}
