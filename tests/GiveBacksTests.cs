/*
 * Tests for the stock pages that return goods to suppliers and write goods off, driven through the
 * real windows on their UI threads. Each test seeds data by sending XML requests through m_pMain.
 * It then opens a page with OpenMenu and Toolbar and drives the dialogs with keys queued by Press.
 * It checks the outcome both in the grids and in the stored document read back with GetDocuments.
 * Choose and MessageBox poll with MainSession.WaitFor, because every key press returns before the
 * window it opens appears.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The stock pages Zaloga → Vračilo dobav. (returns to suppliers, type 21) and Zaloga → Odpis blaga
// (write-offs, type 15): a document is added with an item chosen in the item selector (and a
// supplier chosen in the partner selector), updated, booked (its goods leave the storage) and
// printed; the dialogs refuse missing entries and a booked document is not booked again.
[Collection("Main")]
public class GiveBacksTests : MainTests
{
    public GiveBacksTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Finds the first row whose sColumn cell, as text, equals sValue and returns the texts of the
    /// aColumns cells in that order. It runs on the grid's thread and returns null when no row
    /// matches. With no aColumns it returns an empty but non-null array, so callers also use it as
    /// an existence check.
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

    // Presses the key of pForm without waiting for it (it may open a modal window).
    static void Press(CWindow pForm, Keys eKey)
    {
        // The delegate runs later on pForm's UI thread, so the caller continues at once and
        // observes the effect by polling.
        pForm.BeginInvoke((Action)(() => pForm.ForceOnKeyDown(new KeyEventArgs(eKey))));
    }

    // Return in the search box pSearch opens its selector; the row of sTitle is chosen there.
    void Choose(CWindow pForm, CTextBox pSearch, string sText, Func<CWindow> pSelector, Func<DataGridView> pGrid, string sTitle)
    {
        // Making pSearch the active control is what makes the Return below count as pressed in the
        // search box.
        m_pMain.On(() => { pSearch.Text = sText; pForm.ActiveControl = pSearch; return true; });
        Press(pForm, Keys.Return);
        // pSelector and pGrid are delegates because the selector instance exists only once Return
        // has opened it; the grid may fill after the window shows, hence the second wait.
        MainSession.WaitFor(() => MainSession.Shown(pSelector()), "selector");
        MainSession.WaitFor(() => Row(pGrid(), "sTitle", sTitle) != null, "selector lists " + sTitle);
        MainSession.On(pGrid(), () =>
        {
            // The loop does not stop at a match, so with several rows of that title the last one
            // becomes current; the wait above guarantees at least one.
            foreach (DataGridViewRow pRow in pGrid().Rows)
                if (Convert.ToString(pRow.Cells["sTitle"].Value) == sTitle)
                    pGrid().CurrentCell = pRow.Cells["sTitle"];
            return true;
        });
        // Return in the selector takes its current row into pForm and closes the selector, which
        // the next wait confirms.
        Press(pSelector(), Keys.Return);
        MainSession.WaitFor(() => !MainSession.Shown(pSelector()), "selector closed");
    }

    // Waits for the message box, closes it and returns its text.
    string MessageBox()
    {
        Form pBox = null;
        // Polls Application.OpenForms on the UI thread for a visible form whose type name is
        // MessageBoxForm; the assignment inside the lambda keeps the found form for the read
        // below.
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name == "MessageBoxForm" && pForm.Visible)
                    return pForm;
            return null;
        })) != null, "message box");
        return m_pMain.On(() =>
        {
            // The text is read by reflection from the private field msgbox_text before
            // DialogResult is set, because setting DialogResult on a modal form closes it.
            string sText = pBox.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pBox) as string;
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    static decimal Number(XmlElement pElement, string sAttribute)
    {
        // The stored XML is parsed with the invariant culture, so "2.5" reads as two and a half
        // whatever the test machine's culture is.
        return decimal.Parse(pElement.GetAttribute(sAttribute), CultureInfo.InvariantCulture);
    }

    // One stock document through its page: add (with pHeader filling the rest of the header) an
    // item of 3, change it to 5, book it, book it again, print it.
    void DocumentAddedUpdatedBookedAndPrinted(string sMenu, int iType, Func<CWindow> pDialog, Func<DataGridView> pGrid, Func<DataGridView> pLines,
        Func<CWindow, CComboBox[]> pPlaces, Func<CWindow, CTextBox> pItemSearch, Func<CWindow, CTextBox> pAmount, Action<CWindow> pHeader, Action<XmlElement> pCheck)
    {
        // The cipher and title carry iType, for example S21 and "Blago 21" for returns, so the two
        // document tests seed different items.
        string sCipher = "S" + iType;
        // The unit value of 2.5 and the stock of 20 set in the next lines fix every total and
        // stock amount asserted below.
        string sItem = m_pMain.Send("<AddItem sCipher=\"" + sCipher + "\" sTitle=\"Blago " + iType + "\" sUnit=\"kos\" iValue=\"2.5\"/>")["Item"].GetAttribute("iItem");
        string sStorage = m_pMain.Send("<AddStorage sTitle=\"Skladišče " + iType + "\" iCompany=\"1\" iOffice=\"1\"/>")["Storage"].GetAttribute("iStorage");
        m_pMain.Send("<AddStock iItem=\"" + sItem + "\" iStorage=\"" + sStorage + "\" iAmount=\"20\"/>");

        m_pMain.OpenMenu("Stock", sMenu);
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(pDialog()), "dialog");
        CWindow pForm = pDialog();
        m_pMain.On(() =>
        {
            // The indexes follow the order in which pPlaces returns the combos: company, office,
            // storage.
            pPlaces(pForm)[0].m_pValue = 1;
            pPlaces(pForm)[1].m_pValue = 1;
            pPlaces(pForm)[2].m_pValue = int.Parse(sStorage);
            return true;
        });
        // pHeader runs once the storage is set and before any item is chosen, so header checks
        // such as the supplier come first.
        pHeader(pForm);
        Choose(pForm, pItemSearch(pForm), sCipher, () => CWndItems.m_pInstance, () => CWndItems.m_pInstance.m_pDataGrid, "Blago " + iType);
        m_pMain.On(() => { pAmount(pForm).m_pValue = 3m; return true; });
        // F3 takes the item detail into the lines grid: 3 pieces at 2.5 give an iTotal of 7.5.
        Press(pForm, Keys.F3);
        MainSession.WaitFor(() => Row(pLines(), "sCipher", sCipher) != null, "line in the dialog");
        Assert.Equal(new[] { 3m, 7.5m }, Array.ConvertAll(Row(pLines(), "sCipher", sCipher, "iAmount", "iTotal"), s => decimal.Parse(s)));
        // F12 stores the new document and closes the dialog.
        Press(pForm, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "dialog closed");

        // the new document is the current row of the list
        string sSequence = null;
        // The list's current row is null until the page has reloaded after the dialog closed, so
        // the wait retries until it yields an iSequence.
        MainSession.WaitFor(() => (sSequence = MainSession.On(pGrid(), () => pGrid().CurrentRow == null ? null : Convert.ToString(pGrid().CurrentRow.Cells["iSequence"].Value))) != null, "document in the list");
        // The document is read back by computer 1 and the sequence taken from the list.
        XmlElement pStored = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
        Assert.Equal(iType.ToString(), pStored.GetAttribute("iType"));
        Assert.Equal(sStorage, pStored.GetAttribute("iStorage"));
        Assert.Equal(sItem, pStored["Item"].GetAttribute("iItem"));
        Assert.Equal(3m, Number(pStored["Item"], "iAmount"));
        // pCheck checks the header fields that belong to this document type alone.
        pCheck(pStored);

        // F2: the amount of the line becomes 5
        m_pMain.Key(Keys.F2);
        // Waiting for the line as well as the dialog ensures the stored document has been loaded
        // before its row is selected.
        MainSession.WaitFor(() => MainSession.Shown(pDialog()) && Row(pLines(), "sCipher", sCipher) != null, "dialog with the document");
        // The first line becomes current so that F2 in the dialog opens that line for editing.
        m_pMain.On(() => { pLines().CurrentCell = pLines().Rows[0].Cells["sCipher"]; return true; });
        Press(pForm, Keys.F2);
        // The amount box becomes enabled once the line has been moved into the item detail.
        MainSession.WaitFor(() => MainSession.On(pForm, () => pAmount(pForm).Enabled), "line in the item detail");
        m_pMain.On(() => { pAmount(pForm).m_pValue = 5m; return true; });
        Press(pForm, Keys.F3);
        // After F3 the line total becomes 5 × 2.5 = 12.5.
        MainSession.WaitFor(() => decimal.Parse(Row(pLines(), "sCipher", sCipher, "iTotal")[0]) == 12.5m, "changed line");
        Press(pForm, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "dialog closed");
        pStored = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
        Assert.Equal(5m, Number(pStored["Item"], "iAmount"));

        // F12 books it: the goods leave the storage; a second F12 is refused
        m_pMain.Key(Keys.F12);
        // The grid shows the boolean as "True", while the XML below carries "true".
        MainSession.WaitFor(() => Row(pGrid(), "iSequence", sSequence, "bBooked")[0] == "True", "booked in the list");
        Assert.Equal("true", m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"].GetAttribute("bBooked"));
        // Booking 5 out of 20 leaves 15 in the storage.
        Assert.Equal(15m, Number(m_pMain.Send("<GetStock iItem=\"" + sItem + "\" iStorage=\"" + sStorage + "\"/>")["Stock"], "iAmount"));
        m_pMain.Key(Keys.F12);
        // A second F12 on a booked document is refused with a message, and the stock stays at 15.
        Assert.Equal("Dokument je že knjižen.", MessageBox());
        Assert.Equal(15m, Number(m_pMain.Send("<GetStock iItem=\"" + sItem + "\" iStorage=\"" + sStorage + "\"/>")["Stock"], "iAmount"));

        // print preview of the document
        m_pMain.Toolbar("Print");
        CWndPrintPreview pPreview = null;
        MainSession.WaitFor(() => MainSession.Shown(pPreview = CWndPrintPreview.m_pInstance), "print preview");
        string sHtml = MainSession.On(pPreview, () =>
        {
            System.Reflection.BindingFlags eFlags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // The preview's private callback and its data are read by reflection; calling the
            // callback with that data produces the document text, whose string must contain the
            // item title in a table cell.
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pPreview);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pPreview)).ToString();
        });
        Assert.Contains("<td>Blago " + iType + "</td>", sHtml);
        // Escape closes the preview so the next test starts without it.
        MainSession.SubmitShortcut(pPreview, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pPreview), "preview closed");
    }

    [Fact]
    public void GiveBackIsAddedUpdatedBookedAndPrinted()
    {
        // This supplier's tax id, SI11111111, is checked in the dialog header once it is chosen.
        string sPartner = m_pMain.Send("<AddPartner sTitle=\"Dobavitelj vračil\" sAddress=\"Cesta 1\" sCity=\"Celje\" sId=\"SI11111111\"/>")["Partner"].GetAttribute("iPartner");
        DocumentAddedUpdatedBookedAndPrinted("Vračilo dobav.", 21, () => CWndAddGiveBack.m_pInstance, () => CPageGiveBacks.m_pInstance.m_pDataGrid, () => CWndAddGiveBack.m_pInstance.m_pDataGrid,
            p => new CComboBox[] { ((CWndAddGiveBack)p).m_pCompany, ((CWndAddGiveBack)p).m_pOffice, ((CWndAddGiveBack)p).m_pStorage }, p => ((CWndAddGiveBack)p).m_pItemSearch, p => ((CWndAddGiveBack)p).m_pAmount,
            p =>
            {
                CWndAddGiveBack pForm = (CWndAddGiveBack)p;
                // The search text is only part of the title; the selector row is then picked by
                // the full title.
                Choose(pForm, pForm.m_pPartnerSearch, "vračil", () => CWndPartners.m_pInstance, () => CWndPartners.m_pInstance.m_pDataGrid, "Dobavitelj vračil");
                // The header label bound to pPartner[Id] shows the chosen partner's id, which
                // proves the selection reached the dialog.
                Assert.Equal("SI11111111", m_pMain.On(() => pForm.m_pLayout["pPartner[Id]"].Label.Text));
                m_pMain.On(() => { pForm.m_pSourceDocument.m_pValue = "DOB-77"; return true; });
            },
            pStored =>
            {
                Assert.Equal(sPartner, pStored["Partner"].GetAttribute("iPartner"));
                Assert.Equal("DOB-77", pStored.GetAttribute("sSourceDocument"));
                // The list page also shows the supplier's title in the document's row.
                Assert.Equal("Dobavitelj vračil", Row(CPageGiveBacks.m_pInstance.m_pDataGrid, "iSequence", pStored.GetAttribute("iSequence"), "sPartner")[0]);
            });
    }

    [Fact]
    public void DiscardIsAddedUpdatedBookedAndPrinted()
    {
        // The write-off document has no supplier; its header only adds a notice, which must be
        // stored as sNotice.
        DocumentAddedUpdatedBookedAndPrinted("Odpis blaga", 15, () => CWndAddDiscard.m_pInstance, () => CPageDiscards.m_pInstance.m_pDataGrid, () => CWndAddDiscard.m_pInstance.m_pDataGrid,
            p => new CComboBox[] { ((CWndAddDiscard)p).m_pCompany, ((CWndAddDiscard)p).m_pOffice, ((CWndAddDiscard)p).m_pStorage }, p => ((CWndAddDiscard)p).m_pItemSearch, p => ((CWndAddDiscard)p).m_pAmount,
            p => m_pMain.On(() => { ((CWndAddDiscard)p).m_pNotice.m_pValue = "Poškodovano"; return true; }),
            pStored => Assert.Equal("Poškodovano", pStored.GetAttribute("sNotice")));
    }

    [Fact]
    public void DialogsRefuseMissingEntries()
    {
        // The return dialog is submitted step by step with more filled in each time, so each
        // refusal below is checked in turn: company, storage, supplier, then item.
        m_pMain.OpenMenu("Stock", "Vračilo dobav.");
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddGiveBack.m_pInstance), "give back dialog");
        CWndAddGiveBack pGiveBack = CWndAddGiveBack.m_pInstance;
        // With nothing chosen, F12 stops at the company check first.
        Press(pGiveBack, Keys.F12);
        Assert.Equal("Podjetje ni izbrano.", MessageBox());
        m_pMain.On(() => { pGiveBack.m_pCompany.m_pValue = 1; pGiveBack.m_pOffice.m_pValue = 1; return true; });
        Press(pGiveBack, Keys.F12);
        Assert.Equal("Skladišče ni izbrano.", MessageBox());
        string sStorage = m_pMain.Send("<AddStorage sTitle=\"Skladišče napak\" iCompany=\"1\" iOffice=\"1\"/>")["Storage"].GetAttribute("iStorage");
        // The storage is added while the dialog is open, so InitializeStorages reloads the combo's
        // entries before the new storage can be set as its value.
        m_pMain.On(() => { pGiveBack.InitializeStorages(); pGiveBack.m_pStorage.m_pValue = int.Parse(sStorage); return true; });
        Press(pGiveBack, Keys.F12);
        Assert.Equal("Dobavitelj ni izbran.", MessageBox());
        // F3 with no item chosen is refused before any line is added.
        Press(pGiveBack, Keys.F3);
        Assert.Equal("Artikel ni izbran.", MessageBox());
        m_pMain.On(() => { pGiveBack.Close(); return true; });
        MainSession.WaitFor(() => !MainSession.Shown(pGiveBack), "give back dialog closed");

        m_pMain.OpenMenu("Stock", "Odpis blaga");
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddDiscard.m_pInstance), "write-off dialog");
        CWndAddDiscard pDiscard = CWndAddDiscard.m_pInstance;
        // The write-off dialog reuses the storage made above and has every header field set, so
        // only its lack of lines remains.
        m_pMain.On(() => { pDiscard.m_pCompany.m_pValue = 1; pDiscard.m_pOffice.m_pValue = 1; pDiscard.m_pStorage.m_pValue = int.Parse(sStorage); return true; });
        Press(pDiscard, Keys.F12);
        Assert.Equal("Ni artiklov.", MessageBox());
        // The refusal leaves the dialog open, so it is closed explicitly.
        Assert.True(MainSession.Shown(pDiscard));
        m_pMain.On(() => { pDiscard.Close(); return true; });
    }
}
