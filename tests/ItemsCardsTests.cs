/*
 * Drives the item-card page end to end. Setup and Store create an item, a storage and stock
 * documents through the server's command channel. Open sets the March 2026 period and picks the
 * item in the modal selector. Rows and PrintPreview then read back what the grid and the printed
 * HTML show. Every UI change runs on the UI thread, either through m_pMain.On or a posted
 * BeginInvoke, and each step waits for its visible result before going on, because the page loads
 * asynchronously. Box and PrintPreview read private fields of the runtime's forms by reflection.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Zaloga → Kartice art. (CPageItemsCards): an item's card lists the booked stock documents of the
// period with the running stock, in the grid and in the print preview; a line's item kind is stored
// from the context menu; no item chosen and an empty period.
[Collection("Main")]
public class ItemsCardsTests : MainTests
{
    /// <summary>
    /// The session comes from the shared Main collection, so every fact runs against the same
    /// running program and the same database.
    /// </summary>
    public ItemsCardsTests(MainSession pMain) : base(pMain)
    {
    }

    static void Post(Action pAction)
    {
        // The action is posted rather than run through m_pMain.On because it may open a modal
        // window, and a blocking call would not return until that window closed.
        CWndManager.m_pInstance.BeginInvoke(pAction);
    }

    // An item and a storage of office 1; { iItem, iStorage }.
    string[] Setup(string sCipher)
    {
        // The new id is the iItem attribute of the reply's Item element; the storage belongs to
        // company 1 and office 1, which the documents in Store also use.
        string sItem = m_pMain.Send("<AddItem sCipher=\"" + sCipher + "\" sTitle=\"Kartica " + sCipher + "\" sUnit=\"kos\" iValue=\"2.50\"/>")["Item"].GetAttribute("iItem");
        string sStorage = m_pMain.Send("<AddStorage iCompany=\"1\" iOffice=\"1\" sTitle=\"Skladišče " + sCipher + "\"/>")["Storage"].GetAttribute("iStorage");
        return new[] { sItem, sStorage };
    }

    // A stock document of iType with one line of the item, booked when bBook; its iSequence.
    string Store(string[] aSetup, int iType, string sDocument, string sCreated, int iAmount, bool bBook)
    {
        // The document has a single line, numbered 1, of iAmount pieces at 2.50; the reply's
        // iSequence identifies the document for booking and for later lookups.
        string sSequence = m_pMain.Send("<AddDocument iComputer=\"1\" iType=\"" + iType + "\" iStatus=\"3\" sDocument=\"" + sDocument + "\" pCreated=\"" + sCreated +
            "\" iCompany=\"1\" iOffice=\"1\" iStorage=\"" + aSetup[1] + "\"><Item iDocumentItem=\"1\" iItem=\"" + aSetup[0] + "\" iAmount=\"" + iAmount +
            "\" iValue=\"2.50\"/></AddDocument>")["Document"].GetAttribute("iSequence");
        // Only booked documents count on the card; the unbooked PL-KA2 in the first fact relies on
        // this.
        if (bBook)
            m_pMain.Send("<BookDocument iComputer=\"1\" iSequence=\"" + sSequence + "\"/>");
        return sSequence;
    }

    // The card page with the period of March 2026 and the item sCipher chosen in the item selector.
    CPageItemsCards Open(string sCipher)
    {
        CPageItemsCards pPage = Assert.IsType<CPageItemsCards>(m_pMain.OpenMenu("Stock", "Kartice art."));
        // The period is set before the item, so the refresh that follows the item's choice uses
        // March 2026; the lambda returns true only because On needs a result.
        m_pMain.On(() => { pPage.m_pFromDate.Value = new DateTime(2026, 3, 1); pPage.m_pToDate.Value = new DateTime(2026, 3, 31); return true; });
        // With null the page keeps only the period, which the no-item fact needs.
        if (sCipher == null)
            return pPage;
        // Writing the cipher into the search field opens the item selector modally, hence the
        // post.
        Post(() => pPage.m_pItemSearch.m_pValue = sCipher);
        MainSession.WaitFor(() => MainSession.Shown(CWndItems.m_pInstance), "item selector");
        CWndItems pItems = CWndItems.m_pInstance;
        // Polls until the selector's grid holds a row with exactly this cipher and makes that row
        // current; returning false keeps the wait going.
        MainSession.WaitFor(() => MainSession.On(pItems, () =>
        {
            foreach (DataGridViewRow pRow in pItems.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["sCipher"].Value) == sCipher)
                {
                    pItems.m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
                    return true;
                }
            return false;
        }), "item in the selector");
        // Return submits the selector. The page takes the item asynchronously, so the wait
        // compares m_sItemCipher with the requested cipher.
        MainSession.SubmitShortcut(pItems, Keys.Return);
        MainSession.WaitFor(() => m_pMain.On(() => pPage.m_sItemCipher == sCipher), "item chosen");
        return pPage;
    }

    string[] Rows(CPageItemsCards pPage, params string[] aColumns)
    {
        return m_pMain.On(() =>
        {
            // Each row becomes its chosen cells joined by '|', formatted in the invariant culture,
            // e.g. "PL-KA1|10|10|15"; the grid is read on the UI thread.
            string[] aRows = new string[pPage.m_pDataGrid.Rows.Count];
            for (int i = 0; i < aRows.Length; i++)
                aRows[i] = string.Join("|", Array.ConvertAll(aColumns, s => Convert.ToString(pPage.m_pDataGrid.Rows[i].Cells[s].Value, System.Globalization.CultureInfo.InvariantCulture)));
            return aRows;
        });
    }

    string PrintPreview()
    {
        m_pMain.Toolbar("Print");
        CWndPrintPreview pWnd = null;
        MainSession.WaitFor(() => MainSession.Shown(pWnd = CWndPrintPreview.m_pInstance), "print preview");
        string sHtml = MainSession.On(pWnd, () =>
        {
            BindingFlags eFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            // The preview is not rendered. Its private callback is invoked with its private data
            // instead, which returns the HTML the preview would show.
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pWnd);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pWnd)).ToString();
        });
        // Escape closes the preview; the wait keeps a later fact from finding a stale window.
        MainSession.SubmitShortcut(pWnd, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pWnd), "preview closed");
        return sHtml;
    }

    // The text of the open message box, which is closed; null when none is open.
    string Box()
    {
        return m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name == "MessageBoxForm" && pForm.Visible)
                {
                    // Setting DialogResult closes the modal box before its private text field is
                    // read. Callers poll, because null means no box is open yet.
                    pForm.DialogResult = DialogResult.OK;
                    return pForm.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pForm) as string;
                }
            return null;
        });
    }

    [Fact]
    public void CardListsBookedDocumentsWithRunningStock()
    {
        string[] aSetup = Setup("KA1");
        // A booked February receipt of 5 lies before the period, so it becomes the opening stock
        // of March.
        Store(aSetup, 2, "PL-KA0", "2026-02-20T10:00:00", 5, true);
        Store(aSetup, 2, "PL-KA1", "2026-03-03T10:00:00", 10, true);
        Store(aSetup, 15, "OD-KA1", "2026-03-10T10:00:00", 3, true);
        Store(aSetup, 2, "PL-KA2", "2026-03-12T10:00:00", 100, false);
        CPageItemsCards pPage = Open("KA1");

        // Refresh is posted, and two rows are awaited before the columns are compared, because
        // loading is asynchronous.
        Post(() => pPage.m_pRefresh.RaiseSubmit());
        MainSession.WaitFor(() => Rows(pPage, "sDocument").Length == 2, "card rows");
        // Running stock: the opening 5, plus 10 from PL-KA1, gives 15. The type 15 document OD-KA1
        // shows iAmountDiff -3 and leaves 12. The unbooked PL-KA2 with 100 is absent.
        Assert.Equal(new[] { "PL-KA1|10|10|15", "OD-KA1|3|-3|12" }, Rows(pPage, "sDocument", "iAmount", "iAmountDiff", "iStock"));

        string sHtml = PrintPreview();
        // Printed numbers use a decimal comma and four places. An incoming amount fills the first
        // amount column and an outgoing one the second, and each is followed by the running stock.
        Assert.Contains("Začetna zaloga</td><td>5,0000</td>", sHtml);
        Assert.Contains("<td>PL-KA1</td><td>Prevzemni list</td><td>10,0000</td><td></td><td>15,0000</td>", sHtml);
        Assert.Contains("<td>OD-KA1</td><td>Odpis blaga</td><td></td><td>3,0000</td><td>12,0000</td>", sHtml);
        Assert.Contains("Končna zaloga</td><td>12,0000</td>", sHtml);
        Assert.DoesNotContain("PL-KA2", sHtml);
    }

    [Fact]
    public void LineMarkedAsServiceIsStored()
    {
        string[] aSetup = Setup("KA2");
        string sSequence = Store(aSetup, 2, "PL-KA3", "2026-03-05T10:00:00", 4, true);
        CPageItemsCards pPage = Open("KA2");
        Post(() => pPage.m_pRefresh.RaiseSubmit());
        // The refresh fills the single line, whose item kind reads Material before the change.
        MainSession.WaitFor(() => Rows(pPage, "sService").Length == 1, "card row");
        Assert.Equal("Material", Rows(pPage, "sService")[0]);

        Post(() =>
        {
            // The context-menu entry acts on the current row, so row 0 is made current before its
            // click handler is called directly.
            pPage.m_pDataGrid.CurrentCell = pPage.m_pDataGrid.Rows[0].Cells["sDocument"];
            CToolStripMenuItem pItem = (CToolStripMenuItem)pPage.m_pMenu.Items["UpdateAsService"];
            pItem.OnClick(pItem, EventArgs.Empty);
        });
        MainSession.WaitFor(() => Rows(pPage, "sService")[0] == "Storitev", "line shown as service");
        // The server's own copy of the document is read back, which shows the flag was stored and
        // not only displayed.
        XmlElement pDocument = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
        Assert.Equal("true", pDocument["Item"].GetAttribute("bService"));
    }

    [Fact]
    public void RefreshWithoutItemIsRefused()
    {
        CPageItemsCards pPage = Open(null);
        // An empty search value clears the chosen item; m_iItem must be null before the refresh is
        // pressed.
        Post(() => pPage.m_pItemSearch.m_pValue = "");
        MainSession.WaitFor(() => m_pMain.On(() => pPage.m_iItem == null), "no item");
        Post(() => pPage.m_pRefresh.RaiseSubmit());
        string sText = null;
        // Polls Box until the message appears; Box also closes it.
        MainSession.WaitFor(() => (sText = Box()) != null, "error box");
        Assert.Equal("Artikel ni izbran.", sText);
    }

    [Fact]
    public void EmptyPeriodShowsOnlyTheStock()
    {
        string[] aSetup = Setup("KA3");
        // Only a February receipt of 7 exists, so the opening and the closing stock both print as
        // 7,0000 and March has no lines.
        Store(aSetup, 2, "PL-KA4", "2026-02-10T10:00:00", 7, true);
        CPageItemsCards pPage = Open("KA3");

        // Print is pressed without a refresh; the preview still carries both stock lines while the
        // grid stays empty.
        string sHtml = PrintPreview();
        Assert.Contains("Začetna zaloga</td><td>7,0000</td>", sHtml);
        Assert.Contains("Končna zaloga</td><td>7,0000</td>", sHtml);
        Assert.DoesNotContain("PL-KA4", sHtml);
        Assert.Empty(Rows(pPage, "sDocument"));
    }
}
