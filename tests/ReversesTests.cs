/*
 * Tests the reverse and exchange pages through their add dialogs. Each test creates its own items
 * and stock through the service, then drives the dialog with keys: Return in a search box opens a
 * selector, F3 adds a line, F12 saves and F2 edits. It then reads the stored document back with
 * GetDocuments. Keys are posted with BeginInvoke and the results are polled with
 * MainSession.WaitFor, because many keys open modal windows. Book checks that a second booking is
 * refused. Print renders the preview's HTML through its private callback and looks for the item
 * titles.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The stock pages Zaloga → Reverz (goods lent or borrowed, types 23 to 26 by the kind chosen) and
// Zaloga → Zamenjava (exchanges of goods, type 29): a document is added with items chosen in the
// item selector (a reverse also with a partner), updated, booked (the stock moves) and printed;
// the dialogs refuse missing entries.
[Collection("Main")]
public class ReversesTests : MainTests
{
    public ReversesTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Returns the aColumns cells, as strings and in the given order, from the first row whose
    /// sColumn cell equals sValue, or null when no row matches. With no aColumns the result is an
    /// empty non-null array, which callers use as a test for "row present".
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
        pForm.BeginInvoke((Action)(() => pForm.ForceOnKeyDown(new KeyEventArgs(eKey))));
    }

    // Presses eKey with pControl active.
    void PressIn(CWindow pForm, Control pControl, Keys eKey)
    {
        // The control is made active synchronously before the key is posted. This decides which
        // part of the dialog handles the key, for example which exchange target F3 adds to.
        m_pMain.On(() => { pForm.ActiveControl = pControl; return true; });
        Press(pForm, eKey);
    }

    // Return in the search box pSearch opens its selector; the row of sTitle is chosen there.
    void Choose(CWindow pForm, CTextBox pSearch, string sText, Func<CWindow> pSelector, Func<DataGridView> pGrid, string sTitle)
    {
        // pSelector and pGrid are functions because the selector instance exists only after Return
        // opens it.
        m_pMain.On(() => { pSearch.Text = sText; return true; });
        PressIn(pForm, pSearch, Keys.Return);
        MainSession.WaitFor(() => MainSession.Shown(pSelector()), "selector");
        // The selector fills its list after it is shown, so the test waits until the wanted title
        // is listed.
        MainSession.WaitFor(() => Row(pGrid(), "sTitle", sTitle) != null, "selector lists " + sTitle);
        MainSession.On(pGrid(), () =>
        {
            // Every matching row becomes current in turn, so with duplicate titles the last one is
            // chosen.
            foreach (DataGridViewRow pRow in pGrid().Rows)
                if (Convert.ToString(pRow.Cells["sTitle"].Value) == sTitle)
                    pGrid().CurrentCell = pRow.Cells["sTitle"];
            return true;
        });
        Press(pSelector(), Keys.Return);
        // Closing the selector signals that the choice has reached the dialog.
        MainSession.WaitFor(() => !MainSession.Shown(pSelector()), "selector closed");
    }

    void ChooseItem(CWindow pForm, CTextBox pSearch, string sCipher, string sTitle)
    {
        // Searches by cipher but picks the row by title.
        Choose(pForm, pSearch, sCipher, () => CWndItems.m_pInstance, () => CWndItems.m_pInstance.m_pDataGrid, sTitle);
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
            string sText = pBox.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pBox) as string;
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    static decimal Number(XmlElement pElement, string sAttribute)
    {
        // InvariantCulture, because the service writes decimals with a dot, such as "2.5".
        return decimal.Parse(pElement.GetAttribute(sAttribute), CultureInfo.InvariantCulture);
    }

    string Item(string sCipher, string sTitle, string sStorage, int iStock)
    {
        // Adds an item priced 2.5 per piece and gives it iStock pieces in sStorage, returning the
        // item id.
        string sItem = m_pMain.Send("<AddItem sCipher=\"" + sCipher + "\" sTitle=\"" + sTitle + "\" sUnit=\"kos\" iValue=\"2.5\"/>")["Item"].GetAttribute("iItem");
        m_pMain.Send("<AddStock iItem=\"" + sItem + "\" iStorage=\"" + sStorage + "\" iAmount=\"" + iStock + "\"/>");
        return sItem;
    }

    decimal Stock(string sItem, string sStorage)
    {
        return Number(m_pMain.Send("<GetStock iItem=\"" + sItem + "\" iStorage=\"" + sStorage + "\"/>")["Stock"], "iAmount");
    }

    // F12 on the page books the current document; a second F12 is refused.
    XmlElement Book(DataGridView pGrid, string sSequence)
    {
        m_pMain.Key(Keys.F12);
        // A bool cell converts to "True", so this waits until the page's list shows the document
        // as booked.
        MainSession.WaitFor(() => Row(pGrid, "iSequence", sSequence, "bBooked")[0] == "True", "booked in the list");
        // A second F12 on the same document must show the refusal, and MessageBox closes it.
        m_pMain.Key(Keys.F12);
        Assert.Equal("Dokument je že knjižen.", MessageBox());
        // Returns the stored document so callers can check bBooked.
        return m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
    }

    // The print preview of the current document shows the titles.
    void Print(params string[] aTitles)
    {
        m_pMain.Toolbar("Print");
        CWndPrintPreview pPreview = null;
        MainSession.WaitFor(() => MainSession.Shown(pPreview = CWndPrintPreview.m_pInstance), "print preview");
        string sHtml = MainSession.On(pPreview, () =>
        {
            System.Reflection.BindingFlags eFlags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // The preview's private callback and its data are read through reflection. Calling one
            // with the other yields the HTML the preview shows.
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pPreview);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pPreview)).ToString();
        });
        foreach (string sTitle in aTitles)
            Assert.Contains("<td>" + sTitle + "</td>", sHtml);
        // Escape closes the preview, and the wait confirms it has gone before the next step.
        MainSession.SubmitShortcut(pPreview, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pPreview), "preview closed");
    }

    // The new document is the current row of pGrid.
    static string Current(DataGridView pGrid)
    {
        string sSequence = null;
        // Polls until the grid has a current row. After a save, that row is the new document, and
        // its sequence is returned.
        MainSession.WaitFor(() => (sSequence = MainSession.On(pGrid, () => pGrid.CurrentRow == null ? null : Convert.ToString(pGrid.CurrentRow.Cells["iSequence"].Value))) != null, "document in the list");
        return sSequence;
    }

    [Fact]
    public void ReverseIsAddedUpdatedBookedAndPrinted()
    {
        string sPartner = m_pMain.Send("<AddPartner sTitle=\"Izposojevalec\" sAddress=\"Cesta 2\" sCity=\"Kranj\" sId=\"SI22222222\"/>")["Partner"].GetAttribute("iPartner");
        // a reverse moves the goods of its office's (first) storage
        XmlElement pStorage = m_pMain.Send("<GetStorages iOffice=\"1\"/>")["Storage"] ?? m_pMain.Send("<AddStorage sTitle=\"Skladišče reverzov\" iCompany=\"1\" iOffice=\"1\"/>")["Storage"];
        string sOffice = "1", sStorage = pStorage.GetAttribute("iStorage");
        string sItem = Item("REV1", "Posojeno blago", sStorage, 20);
        DataGridView pGrid = null;

        m_pMain.OpenMenu("Stock", "Reverz");
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddReverse.m_pInstance), "reverse dialog");
        CWndAddReverse pForm = CWndAddReverse.m_pInstance;
        // Choosing the give kind is what later makes the stored type 25 and the list show "Izdaja
        // lastnega blaga". The page grid is captured here for the later lookups.
        m_pMain.On(() => { pForm.m_pCompany.m_pValue = 1; pForm.m_pOffice.m_pValue = int.Parse(sOffice); pForm.m_pReverseGive.Checked = true; pGrid = CPageReverses.m_pInstance.m_pDataGrid; return true; });
        Choose(pForm, pForm.m_pPartnerSearch, "Izposoj", () => CWndPartners.m_pInstance, () => CWndPartners.m_pInstance.m_pDataGrid, "Izposojevalec");
        // Choosing the partner fills the label with its tax id.
        Assert.Equal("SI22222222", m_pMain.On(() => pForm.m_pLayout["pPartner[Id]"].Label.Text));
        ChooseItem(pForm, pForm.m_pItemSearch, "REV1", "Posojeno blago");
        m_pMain.On(() => { pForm.m_pAmount.m_pValue = 3m; return true; });
        // F3 turns the chosen item and the amount 3 into a line in the dialog.
        Press(pForm, Keys.F3);
        MainSession.WaitFor(() => Row(pForm.m_pDataGrid, "sCipher", "REV1") != null, "line in the dialog");
        // F12 saves the document and closes the dialog.
        Press(pForm, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "dialog closed");

        string sSequence = Current(pGrid);
        XmlElement pStored = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
        // The stored document carries type 25, the office's storage, the partner and the item.
        Assert.Equal(new[] { "25", sStorage, sPartner, sItem }, new[] { pStored.GetAttribute("iType"), pStored.GetAttribute("iStorage"), pStored["Partner"].GetAttribute("iPartner"), pStored["Item"].GetAttribute("iItem") });
        Assert.Equal(3m, Number(pStored["Item"], "iAmount"));
        Assert.Equal(new[] { "Izdaja lastnega blaga", "Izposojevalec" }, Row(pGrid, "iSequence", sSequence, "sDocumentType", "sPartner"));

        // F2: the amount of the line becomes 5
        m_pMain.Key(Keys.F2);
        // F2 on the page reopens the same dialog with the document and its line loaded.
        MainSession.WaitFor(() => MainSession.Shown(pForm) && Row(pForm.m_pDataGrid, "sCipher", "REV1") != null, "dialog with the reverse");
        Assert.True(m_pMain.On(() => pForm.m_pReverseGive.Checked));
        // The line is made current so the dialog's F2 takes it into the item detail, which enables
        // the amount box.
        m_pMain.On(() => { pForm.m_pDataGrid.CurrentCell = pForm.m_pDataGrid.Rows[0].Cells["sCipher"]; return true; });
        Press(pForm, Keys.F2);
        MainSession.WaitFor(() => m_pMain.On(() => pForm.m_pAmount.Enabled), "line in the item detail");
        m_pMain.On(() => { pForm.m_pAmount.m_pValue = 5m; return true; });
        Press(pForm, Keys.F3);
        // F3 writes the changed amount back into the existing line rather than adding one.
        MainSession.WaitFor(() => decimal.Parse(Row(pForm.m_pDataGrid, "sCipher", "REV1", "iAmount")[0]) == 5m, "changed line");
        Press(pForm, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "dialog closed");
        Assert.Equal(5m, Number(m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"]["Item"], "iAmount"));

        // own goods given out leave the office's storage
        Assert.Equal("true", Book(pGrid, sSequence).GetAttribute("bBooked"));
        // 20 pieces in stock minus the 5 given out leaves 15; the edited amount counts, not the
        // first 3.
        Assert.Equal(15m, Stock(sItem, sStorage));
        Print("Posojeno blago");
    }

    [Fact]
    public void ExchangeIsAddedUpdatedBookedAndPrinted()
    {
        // A storage of its own keeps this test's stock counts apart from other tests.
        string sStorage = m_pMain.Send("<AddStorage sTitle=\"Skladišče zamenjav\" iCompany=\"1\" iOffice=\"1\"/>")["Storage"].GetAttribute("iStorage");
        string sRemoved = Item("ZAM1", "Vrnjeni artikel", sStorage, 20);
        string sAdded = Item("ZAM2", "Nadomestni artikel", sStorage, 10);

        m_pMain.OpenMenu("Stock", "Zamenjava");
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddAlternate.m_pInstance), "exchange dialog");
        CWndAddAlternate pForm = CWndAddAlternate.m_pInstance;
        DataGridView pGrid = m_pMain.On(() => CPageAlternates.m_pInstance.m_pDataGrid);
        // Each target has its own search box, amount and grid. pOut holds the removed items and
        // pIn the added ones.
        CWndAddAlternate.Target pOut = pForm.m_pTargets[CWndAddAlternate.TargetType.Removed], pIn = pForm.m_pTargets[CWndAddAlternate.TargetType.Added];
        m_pMain.On(() => { pForm.m_pCompany.m_pValue = 1; pForm.m_pOffice.m_pValue = 1; pForm.m_pStorage.m_pValue = int.Parse(sStorage); return true; });
        ChooseItem(pForm, pOut.m_pItemSearch, "ZAM1", "Vrnjeni artikel");
        m_pMain.On(() => { pOut.m_pAmount.m_pValue = 2m; return true; });
        // Focusing the removed target's amount makes F3 add the line there.
        PressIn(pForm, pOut.m_pAmount, Keys.F3);
        MainSession.WaitFor(() => Row(pOut.m_pDataGrid, "sCipher", "ZAM1") != null, "removed line");
        ChooseItem(pForm, pIn.m_pItemSearch, "ZAM2", "Nadomestni artikel");
        m_pMain.On(() => { pIn.m_pAmount.m_pValue = 2m; return true; });
        PressIn(pForm, pIn.m_pAmount, Keys.F3);
        MainSession.WaitFor(() => Row(pIn.m_pDataGrid, "sCipher", "ZAM2") != null, "added line");
        Assert.Equal("1", Row(pIn.m_pDataGrid, "sCipher", "ZAM2", "iLinkedDocumentItem")[0]);
        Press(pForm, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "dialog closed");

        string sSequence = Current(pGrid);
        XmlElement pStored = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
        Assert.Equal(new[] { "29", sStorage }, new[] { pStored.GetAttribute("iType"), pStored.GetAttribute("iStorage") });
        XmlNodeList aItems = pStored.SelectNodes("Item");
        // The first stored line is the removed item with type 28, and the second is the added item
        // with type 29.
        Assert.Equal(new[] { sRemoved, "28", sAdded, "29" }, new[] { ((XmlElement)aItems[0]).GetAttribute("iItem"), ((XmlElement)aItems[0]).GetAttribute("iType"), ((XmlElement)aItems[1]).GetAttribute("iItem"), ((XmlElement)aItems[1]).GetAttribute("iType") });

        // F2: a note is added
        m_pMain.Key(Keys.F2);
        // The reopened dialog must show the added line again before the notice is set.
        MainSession.WaitFor(() => MainSession.Shown(pForm) && Row(pIn.m_pDataGrid, "sCipher", "ZAM2") != null, "dialog with the exchange");
        m_pMain.On(() => { pForm.m_pNotice.m_pValue = "Napaka v barvi"; return true; });
        Press(pForm, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "dialog closed");
        pStored = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
        Assert.Equal("Napaka v barvi", pStored.GetAttribute("sNotice"));
        // Saving only a notice change must keep both lines.
        Assert.Equal(2, pStored.SelectNodes("Item").Count);

        // the removed item leaves the storage, the added one comes in
        Book(pGrid, sSequence);
        // 20 − 2 = 18 pieces of the removed item and 10 + 2 = 12 of the added one.
        Assert.Equal(new[] { 18m, 12m }, new[] { Stock(sRemoved, sStorage), Stock(sAdded, sStorage) });
        Print("Vrnjeni artikel", "Nadomestni artikel");
    }

    [Fact]
    public void DialogsRefuseMissingEntries()
    {
        m_pMain.OpenMenu("Stock", "Reverz");
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddReverse.m_pInstance), "reverse dialog");
        CWndAddReverse pReverse = CWndAddReverse.m_pInstance;
        // With nothing filled in, the company is the first thing checked.
        Press(pReverse, Keys.F12);
        Assert.Equal("Podjetje ni izbrano.", MessageBox());
        m_pMain.On(() => { pReverse.m_pCompany.m_pValue = 1; pReverse.m_pOffice.m_pValue = 1; return true; });
        Press(pReverse, Keys.F12);
        // The checks run in order: company, then kind, then partner, one message per F12.
        Assert.Equal("Vrsta reverza ni izbrana.", MessageBox());
        m_pMain.On(() => { pReverse.m_pReverseAcceptance.Checked = true; return true; });
        Press(pReverse, Keys.F12);
        Assert.Equal("Partner ni izbran.", MessageBox());
        // F3 with no item chosen is refused separately from saving.
        Press(pReverse, Keys.F3);
        Assert.Equal("Artikel ni izbran.", MessageBox());
        // The dialog is closed directly, since nothing valid was entered to save.
        m_pMain.On(() => { pReverse.Close(); return true; });
        MainSession.WaitFor(() => !MainSession.Shown(pReverse), "reverse dialog closed");

        m_pMain.OpenMenu("Stock", "Zamenjava");
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddAlternate.m_pInstance), "exchange dialog");
        CWndAddAlternate pExchange = CWndAddAlternate.m_pInstance;
        Press(pExchange, Keys.F12);
        Assert.Equal("Podjetje ni izbrano.", MessageBox());
        // The storage is created only after the first refusal, since the first F12 needs none.
        string sStorage = m_pMain.Send("<AddStorage sTitle=\"Skladišče napačnih zamenjav\" iCompany=\"1\" iOffice=\"1\"/>")["Storage"].GetAttribute("iStorage");
        m_pMain.On(() => { pExchange.m_pCompany.m_pValue = 1; pExchange.m_pOffice.m_pValue = 1; pExchange.m_pStorage.m_pValue = int.Parse(sStorage); return true; });
        Press(pExchange, Keys.F12);
        // With company, office and storage set, an empty removed side is the next refusal.
        Assert.Equal("Ni odvzetih artiklov.", MessageBox());
        // F3 with the added target's amount focused but no item chosen is refused.
        PressIn(pExchange, pExchange.m_pTargets[CWndAddAlternate.TargetType.Added].m_pAmount, Keys.F3);
        Assert.Equal("Artikel ni izbran.", MessageBox());
        // Refusals leave the dialog open.
        Assert.True(MainSession.Shown(pExchange));
        m_pMain.On(() => { pExchange.Close(); return true; });
    }
}
