/*
 * Drives the goods receipt page end to end through its real windows, with the service's commands
 * used both to prepare data and to check what the windows stored. Each test first calls Setup,
 * which fills m_sCompany, then opens the page and its add dialog, whose header is written straight
 * into the dialog's fields. Keys reach windows in two ways: the session's own key routing for the
 * page, and Press, which raises the dialog's shortcut button bound to that key. Message boxes are
 * read through a private field and closed, so a refused submit shows up as text the test can
 * compare.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The goods receipt page (Zaloga → Prevzem): a receipt is added with an item chosen in the item
// selector, changed, booked into the stock and printed; items come in from a CSV file, a TS Mobile
// scanner list and another document (a transfer).
[Collection("Main")]
public class AcceptanceTests : MainTests
{
    public AcceptanceTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Returns the cells named in aColumns of the first row whose sColumn cell equals sValue as
    /// text, or null when no row matches; with no aColumns a match gives an empty array, so callers
    /// use the result as a found test. Decimals are written invariantly with at most two decimals,
    /// so 15.00m becomes "15" and 2.50m becomes "2.5".
    /// </summary>
    static string[] Row(DataGridView pGrid, string sColumn, string sValue, params string[] aColumns)
    {
        return MainSession.On(pGrid, () =>
        {
            foreach (DataGridViewRow pRow in pGrid.Rows)
                if (Convert.ToString(pRow.Cells[sColumn].Value) == sValue)
                    return Array.ConvertAll(aColumns, s => pRow.Cells[s].Value is decimal ? ((decimal)pRow.Cells[s].Value).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : Convert.ToString(pRow.Cells[s].Value));
            return null;
        });
    }

    /// <summary>
    /// BeginInvoke only queues the action on the control's thread and returns, so a submit that
    /// opens a modal window does not hold the test thread, which then polls for that window.
    /// </summary>
    static void Post(Control pControl, Action pAction)
    {
        pControl.BeginInvoke(pAction);
    }

    /// <summary>
    /// Raises every shortcut button whose m_pData is this key; when no button carries it, the post
    /// does nothing and only the following wait can tell.
    /// </summary>
    static void Press(CWindow pForm, Keys eKey)
    {
        Post(pForm, () =>
        {
            foreach (object pButton in pForm.m_aShortcutsButtons)
                if (pButton is CButton && ((CButton)pButton).m_pData is Keys && (Keys)((CButton)pButton).m_pData == eKey)
                    ((CButton)pButton).RaiseSubmit();
        });
    }

    /// <summary>
    /// Polls until some visible open form's type name contains sTypeName and returns the first such
    /// form; sWhat names the wait.
    /// </summary>
    Form OpenForm(string sTypeName, string sWhat)
    {
        Form pForm = null;
        MainSession.WaitFor(() => (pForm = m_pMain.On(() =>
        {
            foreach (Form p in Application.OpenForms)
                if (p.GetType().Name.Contains(sTypeName) && p.Visible)
                    return p;
            return (Form)null;
        })) != null, sWhat);
        return pForm;
    }

    // Waits for the message box, closes it and returns its text.
    string MessageBox()
    {
        Form pBox = OpenForm("MessageBoxForm", "message box");
        return m_pMain.On(() =>
        {
            // The text lives in a private field of the box form, read by reflection; setting
            // DialogResult on the shown modal box closes it.
            string sText = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pBox) as string;
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    /// <summary>
    /// Unlike MessageBox this does not wait or close anything: it returns the text of a box shown
    /// right now, or null.
    /// </summary>
    string Box()
    {
        return m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name == "MessageBoxForm" && pForm.Visible)
                    return pForm.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pForm) as string;
            return null;
        });
    }

    /// <summary>
    /// Escape goes to the window's key handler, since it has no shortcut button; any other key is
    /// pressed through its button.
    /// </summary>
    void Confirm(CWindow pForm, Keys eKey, string sWhat)
    {
        if (eKey == Keys.Escape)
            Post(pForm, () => pForm.ForceOnKeyDown(new KeyEventArgs(Keys.Escape)));
        else
            Press(pForm, eKey);
        // The wait ends either way, when the window hides or when it shows a box instead; the
        // assertion then fails the test if the window refused the key with a message.
        MainSession.WaitFor(() => !MainSession.Shown(pForm) || Box() != null, sWhat + " closed");
        Assert.Null(Box());
    }

    string Add(string sCommand, string sRow)
    {
        // The reply holds an element named after the row, whose key attribute is "i" plus that
        // name, for "Company" the attribute iCompany.
        return m_pMain.Send(sCommand)[sRow].GetAttribute("i" + sRow);
    }

    // A company with an office and its storage; a supplier.
    void Setup(string sName, out string sOffice, out string sStorage, out string sPartner)
    {
        string sCompany = Add("<AddCompany sTitle=\"Podjetje " + sName + "\"/>", "Company");
        sOffice = Add("<AddOffice sTitle=\"Poslovalnica " + sName + "\" iCompany=\"" + sCompany + "\"/>", "Office");
        sStorage = Add("<AddStorage sTitle=\"Skladišče " + sName + "\" iOffice=\"" + sOffice + "\"/>", "Storage");
        sPartner = Add("<AddPartner sTitle=\"Dobavitelj " + sName + "\" sAddress=\"Cesta 1\" sCity=\"Kranj\" sId=\"SI123\"/>", "Partner");
        // Header later parses this field, so Setup must run before any dialog is opened in a test.
        m_sCompany = sCompany;
    }

    string m_sCompany;

    CPageAcceptance Page()
    {
        return Assert.IsType<CPageAcceptance>(m_pMain.OpenMenu("Stock", "Prevzem"));
    }

    // F1 opens the dialog; its header gets the company, office, storage and supplier.
    CWndAddAcceptance AddDialog(string sOffice, string sStorage, string sPartner)
    {
        m_pMain.Key(Keys.F1);
        MainSession.WaitFor(() => MainSession.Shown(CWndAddAcceptance.m_pInstance), "receipt dialog");
        CWndAddAcceptance pDialog = CWndAddAcceptance.m_pInstance;
        Header(pDialog, sOffice, sStorage, sPartner);
        return pDialog;
    }

    void Header(CWndAddAcceptance pDialog, string sOffice, string sStorage, string sPartner)
    {
        // A null m_iSequence means the dialog is adding a new receipt, not editing a stored one.
        // The partner is optional so that tests can choose it through the selector or test its
        // absence.
        MainSession.On(pDialog, () =>
        {
            Assert.Null(pDialog.m_iSequence);
            pDialog.m_pCompany.m_pValue = int.Parse(m_sCompany);
            pDialog.m_pOffice.m_pValue = int.Parse(sOffice);
            pDialog.m_pStorage.m_pValue = int.Parse(sStorage);
            if (sPartner != null)
            {
                pDialog.m_iPartner = int.Parse(sPartner);
                pDialog.InitializePartner();
            }
            return true;
        });
    }

    // Imports the lines of a file through CWndImport.
    void Import(CWndAddAcceptance pDialog, string sType, string sLines)
    {
        // The file is written under a temporary folder that the finally block removes even when a
        // wait fails.
        string sFolder = StandIns.TempFolder("wrxacceptance");
        string sFile = Path.Combine(sFolder, "uvoz.csv");
        File.WriteAllText(sFile, sLines);
        try
        {
            // The import type chosen here decides how the dialog reads the lines, such as
            // "ImportCsv" for code;amount;price;discount.
            m_pMain.On(() => { pDialog.m_pImportType.m_pValue = sType; return true; });
            Post(pDialog, () => pDialog.m_pImport.RaiseSubmit());
            MainSession.WaitFor(() => MainSession.Shown(CWndImport.m_pInstance), "import dialog");
            CWndImport pImport = CWndImport.m_pInstance;
            // the file as CWndImport reads it again (the file selection itself is PartnersTests')
            MainSession.On(pImport, () => { pImport.m_sLastFile = sFile; pImport.Read(false, CWndImport.ReadType.Unknown); pImport.m_sLastFile = null; return true; });
            // The dialog is only confirmed once the grid holds more than one row, so F12 is not
            // pressed before the read has filled it.
            MainSession.WaitFor(() => MainSession.On(pImport, () => pImport.m_pDataGrid.Rows.Count > 1), "file rows in the import grid");
            Press(pImport, Keys.F12);
            // As in Confirm, the wait also ends on a message box, which the calling test then
            // meets as a missing line.
            MainSession.WaitFor(() => !MainSession.Shown(pImport) || Box() != null, "import dialog closed");
        }
        finally
        {
            StandIns.Delete(sFolder);
        }
    }

    XmlElement Document(string sComputer, string sSequence)
    {
        // Returns the first Document of the reply; the computer and sequence pair keys one stored
        // document.
        return m_pMain.Send("<GetDocuments iComputer=\"" + sComputer + "\" iSequence=\"" + sSequence + "\"/>")["Document"];
    }

    [Fact]
    public void ReceiptAddedWithChosenItemAndUpdated()
    {
        string sOffice, sStorage, sPartner;
        Setup("A1", out sOffice, out sStorage, out sPartner);
        string sItem = Add("<AddItem sCipher=\"PRV1\" sTitle=\"Prevzeti sok\" sUnit=\"KOS\" iValue=\"2.44\" iOutputTaxPercent=\"22\"/>", "Item");

        CPageAcceptance pPage = Page();
        CWndAddAcceptance pDialog = AddDialog(sOffice, sStorage, null);
        // The source document number is later the key used to find the new receipt in the page's
        // list.
        m_pMain.On(() => { pDialog.m_pSourceDocument.m_pValue = "DOB-7"; return true; });

        // the supplier's name typed with Return opens the partner selector with it
        ModeTests.Keyboard.Type(pDialog.m_pPartnerSearch, "dobavitelj a1");
        // The wait also needs the supplier's row in the selector's grid, so Return is not pressed
        // on an empty list.
        MainSession.WaitFor(() => MainSession.Shown(CWndPartners.m_pInstance) && Row(CWndPartners.m_pInstance.m_pDataGrid, "iPartner", sPartner) != null, "partner selector");
        Assert.Equal("dobavitelj a1", m_pMain.On(() => CWndPartners.m_pInstance.m_pInput.Text.ToLower()));
        Confirm(CWndPartners.m_pInstance, Keys.Return, "partner selector");
        MainSession.WaitFor(() => m_pMain.On(() => sPartner.Equals(Convert.ToString(pDialog.m_iPartner))), "supplier chosen");

        // "prv1" typed with Return in the item box opens the item selector with it
        ModeTests.Keyboard.Type(pDialog.m_pItemSearch, "prv1");
        MainSession.WaitFor(() => MainSession.Shown(CWndItems.m_pInstance), "item selector");
        CWndItems pItems = CWndItems.m_pInstance;
        MainSession.WaitFor(() => Row(pItems.m_pDataGrid, "iItem", sItem) != null, "item in the selector");
        Assert.Equal("prv1", m_pMain.On(() => pItems.m_pInput.Text.ToLower()));
        // The item's row is made current so Return in the selector picks it, not just the first
        // row.
        m_pMain.On(() =>
        {
            foreach (DataGridViewRow pRow in pItems.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["iItem"].Value) == sItem)
                    pItems.m_pDataGrid.CurrentCell = pRow.Cells["sTitle"];
            return true;
        });
        Confirm(pItems, Keys.Return, "item selector");
        MainSession.WaitFor(() => m_pMain.On(() => sItem.Equals(Convert.ToString(pDialog.m_iItem))), "item in the line");
        // Ten pieces at 1.5 net give the line total 15 checked below; the item's value 2.44 comes
        // from the item record, not from this entry.
        m_pMain.On(() => { pDialog.m_pAmount.m_pValue = 10m; pDialog.m_pInputOriginalValueNett.m_pValue = 1.5m; return true; });
        Press(pDialog, Keys.F3);
        MainSession.WaitFor(() => Row(pDialog.m_pDataGrid, "iItem", sItem) != null, "item in the receipt");
        // Expected cells are text as Row writes them: the amount 10, the net total 10 × 1.5 = 15,
        // and the item's value 2.44.
        Assert.Equal(new[] { "PRV1", "10", "15", "2.44" }, Row(pDialog.m_pDataGrid, "iItem", sItem, "sCipher", "iAmount", "iInputTotalNett", "iValue"));
        Confirm(pDialog, Keys.F12, "receipt dialog");

        MainSession.WaitFor(() => Row(pPage.m_pDataGrid, "sSourceDocument", "DOB-7") != null, "receipt in the list");
        // The first two cells key the stored document; the checks read the supplier and storage
        // titles and that the receipt is not yet booked.
        string[] aRow = Row(pPage.m_pDataGrid, "sSourceDocument", "DOB-7", "iComputer", "iSequence", "sPartner", "iStorage", "bBooked", "sDocument");
        Assert.Equal(new[] { "Dobavitelj A1", "Skladišče A1", "False" }, new[] { aRow[2], aRow[3], aRow[4] });
        Assert.NotEqual("", aRow[5]);
        XmlElement pStored = Document(aRow[0], aRow[1]);
        // A receipt is stored with iType 2, the type other tests also use to find receipts.
        Assert.Equal("2", pStored.GetAttribute("iType"));
        Assert.Equal(sItem, pStored["Item"].GetAttribute("iItem"));
        Assert.Equal(10m, decimal.Parse(pStored["Item"].GetAttribute("iAmount"), System.Globalization.CultureInfo.InvariantCulture));

        // F2 opens the receipt again; its amount is changed with F2/F3 in the dialog
        m_pMain.Key(Keys.F2);
        // F2 on the page reopens the same dialog object, which the test can then still wait on;
        // one grid row means the stored line was loaded.
        MainSession.WaitFor(() => MainSession.Shown(pDialog) && m_pMain.On(() => pDialog.m_pDataGrid.Rows.Count == 1), "receipt dialog (edit)");
        Assert.Equal("DOB-7", m_pMain.On(() => pDialog.m_pSourceDocument.m_pValue));
        // F2 in the dialog moves the selected line back into the entry fields, which the wait sees
        // as m_iItem being set.
        Press(pDialog, Keys.F2);
        MainSession.WaitFor(() => m_pMain.On(() => pDialog.m_iItem != null), "row in the line");
        m_pMain.On(() => { pDialog.m_pAmount.m_pValue = 12m; return true; });
        Press(pDialog, Keys.F3);
        MainSession.WaitFor(() => Row(pDialog.m_pDataGrid, "iItem", sItem, "iAmount")[0] == "12", "changed amount");
        Confirm(pDialog, Keys.F12, "receipt dialog (edit)");
        MainSession.WaitFor(() => decimal.Parse(Document(aRow[0], aRow[1])["Item"].GetAttribute("iAmount"), System.Globalization.CultureInfo.InvariantCulture) == 12m, "changed receipt stored");
        // Exactly one document with this key means the edit updated the receipt instead of storing
        // a second one, and the number assigned on adding is kept.
        Assert.Single(m_pMain.Send("<GetDocuments iComputer=\"" + aRow[0] + "\" iSequence=\"" + aRow[1] + "\"/>").GetElementsByTagName("Document"));
        Assert.Equal(aRow[5], Document(aRow[0], aRow[1]).GetAttribute("sDocument"));
    }

    // A stored receipt (as the dialog writes it) selected in the list.
    void StoredReceipt(CPageAcceptance pPage, string sName, out string sItem, out string sStorage, out string sSequence)
    {
        string sOffice, sPartner;
        Setup(sName, out sOffice, out sStorage, out sPartner);
        sItem = Add("<AddItem sCipher=\"" + sName + "\" sTitle=\"Artikel " + sName + "\"/>", "Item");
        // The receipt is inserted as the dialog would store it, unbooked, with one line of 7
        // pieces at 3, so booking and printing are tested without the dialog.
        sSequence = m_pMain.Send("<AddDocument iComputer=\"1\" iType=\"2\" iStatus=\"3\" bBooked=\"false\" iCompany=\"" + m_sCompany + "\" iOffice=\"" + sOffice + "\" iStorage=\"" + sStorage +
            "\" iPartner=\"" + sPartner + "\" sDocument=\"PRE-" + sName + "\" pCreated=\"" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\"><Item iItem=\"" + sItem + "\" sCipher=\"" + sName +
            "\" sTitle=\"Artikel " + sName + "\" iAmount=\"7\" iValue=\"3\" iTotal=\"21\"/></AddDocument>")["Document"].GetAttribute("iSequence");
        // The page is refilled so the inserted receipt appears, then its row is made current so
        // page keys and the toolbar act on it.
        m_pMain.On(() => { pPage.InitializeDataGrid(); return true; });
        MainSession.WaitFor(() => Row(pPage.m_pDataGrid, "sDocument", "PRE-" + sName) != null, "receipt in the list");
        m_pMain.On(() =>
        {
            foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["sDocument"].Value) == "PRE-" + sName)
                    pPage.m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
            return true;
        });
    }

    [Fact]
    public void ReceiptBookedOnceIntoStock()
    {
        CPageAcceptance pPage = Page();
        string sItem, sStorage, sSequence;
        StoredReceipt(pPage, "B1", out sItem, out sStorage, out sSequence);

        // F12 on the page books the current receipt; the list flag, the stored flag and the stock
        // of 7 must all follow.
        m_pMain.Key(Keys.F12);
        MainSession.WaitFor(() => Row(pPage.m_pDataGrid, "sDocument", "PRE-B1", "bBooked")[0] == "True", "receipt booked");
        Assert.Equal("true", Document("1", sSequence).GetAttribute("bBooked"));
        XmlElement pStock = m_pMain.Send("<GetStock iItem=\"" + sItem + "\" iStorage=\"" + sStorage + "\"/>")["Stock"];
        Assert.Equal(7m, decimal.Parse(pStock.GetAttribute("iAmount"), System.Globalization.CultureInfo.InvariantCulture));

        // a booked receipt is not booked again
        m_pMain.Key(Keys.F12);
        Assert.Equal("Prevzem je že knjižen.", MessageBox());
        Assert.Equal("7", m_pMain.Send("<GetStock iItem=\"" + sItem + "\" iStorage=\"" + sStorage + "\"/>")["Stock"].GetAttribute("iAmount"));
    }

    [Fact]
    public void ReceiptPrinted()
    {
        CPageAcceptance pPage = Page();
        string sItem, sStorage, sSequence;
        StoredReceipt(pPage, "C1", out sItem, out sStorage, out sSequence);

        m_pMain.Toolbar("Print");
        CWndPrintPreview pWnd = null;
        MainSession.WaitFor(() => MainSession.Shown(pWnd = CWndPrintPreview.m_pInstance), "print preview");
        // The preview's private callback is called with its own data to get the HTML it shows, so
        // the content can be checked without printing.
        string sHtml = MainSession.On(pWnd, () =>
        {
            BindingFlags eFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pWnd);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pWnd)).ToString();
        });
        Assert.Contains("PRE-C1", sHtml);
        // The item title must be in a cell of its own, which also shows the stored line's title
        // reached the print.
        Assert.Contains("<td>Artikel C1</td>", sHtml);
        Confirm(pWnd, Keys.Escape, "print preview");
    }

    [Fact]
    public void ItemsImportedFromCsvAndTSMobile()
    {
        string sOffice, sStorage, sPartner;
        Setup("D1", out sOffice, out sStorage, out sPartner);
        string sItem1 = Add("<AddItem sCipher=\"CSV1\" sTitle=\"Uvoženi čaj\"/>", "Item");
        string sItem2 = Add("<AddItem sCipher=\"TSM1\" sTitle=\"Skenirana kava\"/>", "Item");
        // The barcode lets the second import find its item, since its lines hold a barcode instead
        // of a code.
        m_pMain.Send("<AddBarcode sBarcode=\"3830000000017\" iItem=\"" + sItem2 + "\"/>");

        Page();
        CWndAddAcceptance pDialog = AddDialog(sOffice, sStorage, null);
        Import(pDialog, "ImportCsv", "CSV1;4;2,50;10\n");
        MainSession.WaitFor(() => Row(pDialog.m_pDataGrid, "iItem", sItem1) != null, "CSV item in the receipt");
        // The CSV line gives amount 4, price 2,50 with a decimal comma and discount 10, so the net
        // total is 4 × 2.5 less 10 percent, which is 9.
        Assert.Equal(new[] { "4", "2.5", "10", "9" }, Row(pDialog.m_pDataGrid, "iItem", sItem1, "iAmount", "iInputOriginalValueNett", "iInputDiscount", "iInputTotalNett"));

        Import(pDialog, "ImportTSMobile", "3830000000017;6\n");
        MainSession.WaitFor(() => Row(pDialog.m_pDataGrid, "iItem", sItem2) != null, "scanned item in the receipt");
        Assert.Equal(new[] { "TSM1", "6" }, Row(pDialog.m_pDataGrid, "iItem", sItem2, "sCipher", "iAmount"));
        // Escape leaves without storing; only the dialog's lines were under test.
        Confirm(pDialog, Keys.Escape, "receipt dialog");
    }

    [Fact]
    public void ReceiptMadeFromTransfer()
    {
        string sOffice, sStorage, sPartner;
        Setup("E1", out sOffice, out sStorage, out sPartner);
        string sItem = Add("<AddItem sCipher=\"PRM1\" sTitle=\"Premaknjena moka\"/>", "Item");
        // The transfer is stored already booked, with this test's office and storage as its target
        // and 3 pieces; it carries no partner.
        string sSequence = m_pMain.Send("<AddDocument iComputer=\"1\" iType=\"10\" iStatus=\"3\" sDocument=\"PRM-E1\" iCompany=\"" + m_sCompany + "\" iTargetOffice=\"" + sOffice +
            "\" iTargetStorage=\"" + sStorage + "\" bBooked=\"true\" pCreated=\"" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\"><Item iItem=\"" + sItem + "\" sCipher=\"PRM1\" sTitle=\"Premaknjena moka\" iAmount=\"3\"/></AddDocument>")["Document"].GetAttribute("iSequence");

        // the transfer page's "Kreiraj prevzemni list" opens the dialog with the transfer as its source
        CPageShifts pShifts = Assert.IsType<CPageShifts>(m_pMain.OpenMenu("Stock", "Premik"));
        // The whole step is retried until the transfer's row is current, since the list may not
        // hold it on the first refill.
        MainSession.WaitFor(() => m_pMain.On(() =>
        {
            pShifts.InitializeDataGrid();
            pShifts.SelectDocument(1, int.Parse(sSequence));
            return pShifts.m_pDataGrid.CurrentRow != null && sSequence == Convert.ToString(pShifts.m_pDataGrid.CurrentRow.Cells["iSequence"].Value);
        }), "transfer in the list");
        // The dialog is fetched before the menu click, which then shows this object with the
        // transfer as its source.
        CWndAddAcceptance pDialog = CWndAddAcceptance.Instance;
        Post(pShifts, () => pShifts.m_pMenu.Items["CreateAcceptance"].PerformClick());
        MainSession.WaitFor(() => MainSession.Shown(pDialog), "receipt dialog");
        // Loading the items copies the transfer's lines into the receipt; the source document
        // number follows from the transfer.
        Post(pDialog, () => pDialog.m_pLoadItems.RaiseSubmit());
        MainSession.WaitFor(() => Row(pDialog.m_pDataGrid, "iItem", sItem) != null, "transferred item in the receipt");
        Assert.Equal("PRM-E1", m_pMain.On(() => pDialog.m_pSourceDocument.m_pValue));
        // The supplier is chosen afterwards because the transfer has none and the dialog refuses a
        // receipt without one.
        m_pMain.On(() => { pDialog.m_iPartner = int.Parse(sPartner); pDialog.InitializePartner(); return true; });
        Confirm(pDialog, Keys.F12, "receipt dialog");

        XmlElement pReceipt = null;
        // The loop keeps the last receipt listed for this test's storage, which only this test
        // uses.
        foreach (XmlElement p in m_pMain.Send("<GetDocuments iType=\"2\" iStorage=\"" + sStorage + "\"/>").GetElementsByTagName("Document"))
            pReceipt = p;
        Assert.NotNull(pReceipt);
        Assert.Equal(sOffice, pReceipt.GetAttribute("iOffice"));
        Assert.Equal(sSequence, pReceipt.GetAttribute("iSourceSequence"));
        Assert.Equal("3", pReceipt["Item"].GetAttribute("iAmount"));
        // The dialog object is reused, so its transfer source is cleared for the tests that open
        // it next.
        m_pMain.On(() => { pDialog.m_iSourceComputer = null; pDialog.m_iSourceSequence = null; return true; });
    }

    [Fact]
    public void ReceiptDialogRefusesMissingEntries()
    {
        string sOffice, sStorage, sPartner;
        Setup("F1", out sOffice, out sStorage, out sPartner);
        Page();
        CWndAddAcceptance pDialog = AddDialog(sOffice, sStorage, null);

        // The checks come in this order: with neither supplier nor lines only the missing supplier
        // is reported; after the supplier is set, the empty line list is.
        Press(pDialog, Keys.F12);
        Assert.Equal("Dobavitelj ni izbran.", MessageBox());
        m_pMain.On(() => { pDialog.m_iPartner = int.Parse(sPartner); pDialog.InitializePartner(); return true; });
        Press(pDialog, Keys.F12);
        Assert.Equal("Prevzem nima artiklov.", MessageBox());
        // F3 with no item chosen refuses to add a line.
        Press(pDialog, Keys.F3);
        Assert.Equal("Artikel ni izbran.", MessageBox());

        Assert.True(MainSession.Shown(pDialog));
        Confirm(pDialog, Keys.Escape, "receipt dialog");
    }
}
