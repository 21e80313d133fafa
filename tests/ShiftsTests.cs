/*
 * Tests the transfer page. One test builds a transfer in the dialog and then edits it. The others
 * store a ready transfer through the service with AddTransfer, select it with OpenPage, and act on
 * it with the page's keys and toolbar. Unlike the other dialog tests, Press here raises the
 * shortcut button bound to the key rather than sending a key event. Only keys that have a button
 * do anything, which is why Escape is sent to OnKeyDown directly. MessageBox answers with the
 * given result, so a booking confirmation can be accepted with Yes.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The transfers page (Zaloga → Premik): a transfer between storages is added with an item chosen in
// the item selector, updated, booked (its goods leave the source storage) and printed.
[Collection("Main")]
public class ShiftsTests : MainTests
{
    public ShiftsTests(MainSession pMain) : base(pMain)
    {
    }

    static string Now()
    {
        // Local time in a sortable form without zone, used as the document's pCreated.
        return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
    }

    string Storage(string sTitle)
    {
        // Adds a storage under office 1 and returns its id.
        return m_pMain.Send("<AddStorage sTitle=\"" + sTitle + "\" iOffice=\"1\"/>")["Storage"].GetAttribute("iStorage");
    }

    static decimal Amount(XmlElement pRow)
    {
        return decimal.Parse(pRow.GetAttribute("iAmount"), System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns the raw value of sColumn in the row whose iSequence matches, or null. Callers then
    /// compare typed values such as true or a translated id.
    /// </summary>
    static object Cell(DataGridView pGrid, string sSequence, string sColumn)
    {
        return MainSession.On(pGrid, () =>
        {
            foreach (DataGridViewRow pRow in pGrid.Rows)
                if (Convert.ToString(pRow.Cells["iSequence"].Value) == sSequence)
                    return pRow.Cells[sColumn].Value;
            return null;
        });
    }

    // Opens the page and puts the current row on the transfer sSequence.
    CPageShifts OpenPage(string sSequence)
    {
        CPageShifts pPage = Assert.IsType<CPageShifts>(m_pMain.OpenMenu("Stock", "Premik"));
        // The grid is reloaded so documents stored through the service show up in it.
        m_pMain.On(() => { pPage.InitializeDataGrid(); return true; });
        if (sSequence != null)
        {
            MainSession.WaitFor(() => Cell(pPage.m_pDataGrid, sSequence, "iSequence") != null, "transfer in the list");
            // Makes the transfer the page's current document, so F12, F2 and Print act on it.
            m_pMain.On(() => { pPage.SelectDocument(1, int.Parse(sSequence)); return true; });
        }
        return pPage;
    }

    // A transfer of 3 pieces of a new item from a new storage to another, stored through the service.
    string AddTransfer(out string sItem, out string sSource)
    {
        // A random six-character suffix keeps the cipher unique, since two tests call this.
        sItem = m_pMain.Send("<AddItem sCipher=\"SHB" + Guid.NewGuid().ToString("N").Substring(0, 6) + "\" sTitle=\"Premična kava\" sUnit=\"kos\" iValue=\"4.00\"/>")["Item"].GetAttribute("iItem");
        sSource = Storage("Izvor B");
        string sTarget = Storage("Cilj B");
        m_pMain.Send("<AddStock iItem=\"" + sItem + "\" iStorage=\"" + sSource + "\" iAmount=\"10\"/>");
        // 3 of the 10 pieces in the source, stored unbooked, so booking should leave 7.
        return m_pMain.Send("<AddDocument iComputer=\"1\" iType=\"10\" iStatus=\"3\" iCompany=\"1\" iOffice=\"1\" iStorage=\"" + sSource + "\" iTargetOffice=\"1\" iTargetStorage=\"" + sTarget +
            "\" pCreated=\"" + Now() + "\" bBooked=\"false\"><Item iDocumentItem=\"1\" iItem=\"" + sItem + "\" sCipher=\"SHB\" sTitle=\"Premična kava\" sUnit=\"kos\" iAmount=\"3\"/></AddDocument>")["Document"].GetAttribute("iSequence");
    }

    CWndAddShift Dialog(string sWhat)
    {
        MainSession.WaitFor(() => MainSession.Shown(CWndAddShift.m_pInstance), sWhat);
        return CWndAddShift.m_pInstance;
    }

    static void Press(CWindow pForm, Keys eKey)
    {
        pForm.BeginInvoke((Action)(() =>
        {
            // Raises every shortcut button whose data is exactly eKey; if no button matches,
            // nothing happens.
            foreach (object pButton in pForm.m_aShortcutsButtons)
                if (pButton is CButton && ((CButton)pButton).m_pData is Keys && (Keys)((CButton)pButton).m_pData == eKey)
                    ((CButton)pButton).RaiseSubmit();
        }));
    }

    // Waits for the message box, answers it with eResult and returns its text.
    string MessageBox(DialogResult eResult)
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
            // eResult is the answer given: Yes accepts a confirmation, OK dismisses a notice.
            pBox.DialogResult = eResult;
            return sText;
        });
    }

    void Closed(CWindow pForm, string sWhat)
    {
        MainSession.WaitFor(() => !MainSession.Shown(pForm), sWhat + " closed");
    }

    [Fact]
    public void TransferAddedWithItemAndUpdated()
    {
        string sItem = m_pMain.Send("<AddItem sCipher=\"SH1\" sTitle=\"Premični sok\" sUnit=\"kos\" iValue=\"2.00\"/>")["Item"].GetAttribute("iItem");
        string sSource = Storage("Izvor A");
        string sTarget = Storage("Cilj A");

        CPageShifts pPage = OpenPage(null);
        m_pMain.Toolbar("Add");
        CWndAddShift pDialog = Dialog("transfer dialog");
        m_pMain.On(() =>
        {
            pDialog.m_pCompany.m_pValue = 1;
            pDialog.m_pOffice.m_pValue = 1;
            pDialog.m_pStorage.m_pValue = int.Parse(sSource);
            // The internal kind enables the target office and storage set next.
            pDialog.m_pInternal.Checked = true;
            pDialog.m_pTargetOffice.m_pValue = 1;
            pDialog.m_pTargetStorage.m_pValue = int.Parse(sTarget);
            pDialog.m_pItemSearch.m_pValue = "SH1";
            return true;
        });

        // F5 chooses the item in the item selector, F3 makes it a line
        Press(pDialog, Keys.F5);
        MainSession.WaitFor(() => MainSession.Shown(CWndItems.m_pInstance), "item selector");
        CWndItems pItems = CWndItems.m_pInstance;
        // The row is found by item id rather than title, and polling continues until it is listed.
        MainSession.WaitFor(() => MainSession.On(pItems, () =>
        {
            foreach (DataGridViewRow pRow in pItems.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["iItem"].Value) == sItem)
                {
                    pItems.m_pDataGrid.CurrentCell = pRow.Cells["sTitle"];
                    return true;
                }
            return false;
        }), "item in the selector");
        Press(pItems, Keys.Return);
        // The dialog's m_iItem taking the item id shows the selection arrived.
        MainSession.WaitFor(() => m_pMain.On(() => sItem.Equals(Convert.ToString(pDialog.m_iItem))), "item chosen");
        m_pMain.On(() => { pDialog.m_pAmount.m_pValue = 4m; return true; });
        Press(pDialog, Keys.F3);
        MainSession.WaitFor(() => m_pMain.On(() => pDialog.m_pDataGrid.Rows.Count == 1), "line in the transfer");
        Press(pDialog, Keys.F12);
        Closed(pDialog, "transfer dialog");

        // After the dialog closes, its m_iSequence holds the sequence of the saved transfer.
        string sSequence = m_pMain.On(() => Convert.ToString(pDialog.m_iSequence));
        MainSession.WaitFor(() => Cell(pPage.m_pDataGrid, sSequence, "iTargetStorage") != null, "new transfer in the list");
        // The column's m_pTranslates maps the stored storage id in the cell to the title shown.
        Assert.Equal("Cilj A", m_pMain.On(() => ((CDataGridViewTextBoxColumn)pPage.m_pDataGrid.Columns["sTargetStorage"]).m_pTranslates[Cell(pPage.m_pDataGrid, sSequence, "sTargetStorage")]));
        XmlElement pStored = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
        // The stored transfer has type 10, status 3, the source storage, office 1 and the target.
        Assert.Equal(new[] { "10", "3", sSource, "1", sTarget }, new[] { pStored.GetAttribute("iType"), pStored.GetAttribute("iStatus"), pStored.GetAttribute("iStorage"), pStored.GetAttribute("iTargetOffice"), pStored.GetAttribute("iTargetStorage") });
        Assert.Equal(sItem, pStored["Item"].GetAttribute("iItem"));
        Assert.Equal(4m, Amount(pStored["Item"]));

        // F2 opens the current transfer; the line's quantity is changed (F2 on the line, F3)
        m_pMain.Key(Keys.F2);
        pDialog = Dialog("transfer dialog (edit)");
        // The reopened dialog must show the internal kind and the single line of 4.
        Assert.True(m_pMain.On(() => pDialog.m_pInternal.Checked && pDialog.m_pDataGrid.Rows.Count == 1 && 4m.Equals(pDialog.m_pDataGrid.Rows[0].Cells["iAmount"].Value)));
        Press(pDialog, Keys.F2);
        // F2 on the dialog takes its current line for editing, which sets m_iItem.
        MainSession.WaitFor(() => m_pMain.On(() => pDialog.m_iItem != null), "line taken for editing");
        m_pMain.On(() => { pDialog.m_pAmount.m_pValue = 6m; return true; });
        Press(pDialog, Keys.F3);
        MainSession.WaitFor(() => m_pMain.On(() => 6m.Equals(pDialog.m_pDataGrid.Rows[0].Cells["iAmount"].Value)), "line changed");
        Press(pDialog, Keys.F12);
        Closed(pDialog, "transfer dialog (edit)");
        // Polls the service until the stored line shows the new quantity of 6.
        MainSession.WaitFor(() => Amount(m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"]["Item"]) == 6m, "quantity stored");
    }

    [Fact]
    public void BookedTransferTakesStockOutOfSource()
    {
        string sItem, sSource;
        string sSequence = AddTransfer(out sItem, out sSource);
        CPageShifts pPage = OpenPage(sSequence);

        m_pMain.Key(Keys.F12);
        // F12 first asks for confirmation, and answering Yes books the transfer.
        Assert.Contains("knjižiti", MessageBox(DialogResult.Yes));
        MainSession.WaitFor(() => true.Equals(Cell(pPage.m_pDataGrid, sSequence, "bBooked")), "transfer booked");
        Assert.Equal("true", m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"].GetAttribute("bBooked"));
        // Booking took 3 of the 10 pieces out of the source, leaving 7.
        Assert.Equal(7m, Amount(m_pMain.Send("<GetStock iItem=\"" + sItem + "\" iStorage=\"" + sSource + "\"/>")["Stock"]));

        // a booked transfer can't be booked or changed again
        m_pMain.Key(Keys.F12);
        Assert.Equal("Premik je že knjižen.", MessageBox(DialogResult.OK));
        m_pMain.Key(Keys.F2);
        // Editing a booked transfer is refused with a message naming it booked.
        Assert.Contains("knjižen", MessageBox(DialogResult.OK));
    }

    [Fact]
    public void TransferIsPrinted()
    {
        string sItem, sSource;
        string sSequence = AddTransfer(out sItem, out sSource);
        OpenPage(sSequence);

        m_pMain.Toolbar("Print");
        CWndPrintPreview pWnd = null;
        MainSession.WaitFor(() => MainSession.Shown(pWnd = CWndPrintPreview.m_pInstance), "print preview");
        string sHtml = MainSession.On(pWnd, () =>
        {
            BindingFlags eFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pWnd);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pWnd)).ToString();
        });
        // The preview must contain the heading word and the item's title as a table cell.
        Assert.Contains("Premik", sHtml);
        Assert.Contains("<td>Premična kava</td>", sHtml);
        MainSession.SubmitShortcut(pWnd, Keys.Escape);
        Closed(pWnd, "print preview");
    }

    [Fact]
    public void TransferDialogRefusesMissingAndSameStorage()
    {
        string sSource = Storage("Izvor C");
        string sTarget = Storage("Cilj C");
        OpenPage(null);
        m_pMain.Toolbar("Add");
        CWndAddShift pDialog = Dialog("transfer dialog");

        // Checks come in order, one per F12: company, target kind, same storage, then no items.
        Press(pDialog, Keys.F12);
        Assert.Equal("Podjetje ni izbrano.", MessageBox(DialogResult.OK));

        m_pMain.On(() =>
        {
            pDialog.m_pCompany.m_pValue = 1;
            pDialog.m_pOffice.m_pValue = 1;
            pDialog.m_pStorage.m_pValue = int.Parse(sSource);
            return true;
        });
        Press(pDialog, Keys.F12);
        Assert.Equal("Vrsta ciljnega skladišča ni izbrana.", MessageBox(DialogResult.OK));

        m_pMain.On(() =>
        {
            pDialog.m_pInternal.Checked = true;
            pDialog.m_pTargetOffice.m_pValue = 1;
            // The target is deliberately the source storage, to reach the same-storage refusal.
            pDialog.m_pTargetStorage.m_pValue = int.Parse(sSource);
            return true;
        });
        Press(pDialog, Keys.F12);
        Assert.Equal("Izvorno in ciljno skladišče sta enaka.", MessageBox(DialogResult.OK));

        m_pMain.On(() => { pDialog.m_pTargetStorage.m_pValue = int.Parse(sTarget); return true; });
        Press(pDialog, Keys.F12);
        // With distinct storages and no lines, the empty transfer is the last refusal.
        Assert.Equal("Premik nima artiklov.", MessageBox(DialogResult.OK));

        // None of the refusals closed the dialog.
        Assert.True(MainSession.Shown(pDialog));
        // Escape has no shortcut button here; the key goes to the dialog's key handler
        pDialog.BeginInvoke((Action)(() => pDialog.OnKeyDown(pDialog, new KeyEventArgs(Keys.Escape))));
        Closed(pDialog, "transfer dialog");
    }
}
