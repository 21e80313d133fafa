/*
 * Tests register closings and the fiscal queue through both the UI and the service.
 * CashierWithReceipts stores receipts for a new register on the service, and OpenClosingWithOnly
 * opens the closing window with only that register ticked. Press starts buttons asynchronously
 * because they may open modal windows, and MessageBox and Preview then read and dismiss what
 * appears. The first test follows one closing from storage through listing and printing to a later
 * storno that makes the register closable again. The others check that the queue lists only
 * receipts without sEOR, and that a refused or information-only closing stores nothing.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Blagajna → Zaključek (cash register closing: the receipts of a cash register and day summed up in
// a closing, type 7) and Blagajna → FURS čakalna vrsta (receipts still without their fiscal
// confirmation, sEOR); the receipts are stored on the service directly, a storno through CPageDocuments.Storno.
[Collection("Main")]
public class FinalizeTests : MainTests
{
    public FinalizeTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Finds the first row whose sColumn text equals sValue and returns the texts of aColumns in
    /// order, or null when no row matches. Converting through text lets numeric cells be matched by
    /// their digits, and the invariant culture keeps decimals written with a point.
    /// </summary>
    static string[] Row(DataGridView pGrid, string sColumn, string sValue, params string[] aColumns)
    {
        return MainSession.On(pGrid, () =>
        {
            foreach (DataGridViewRow pRow in pGrid.Rows)
                if (Convert.ToString(pRow.Cells[sColumn].Value) == sValue)
                    return Array.ConvertAll(aColumns, s => Convert.ToString(pRow.Cells[s].Value, CultureInfo.InvariantCulture));
            return null;
        });
    }

    // Waits for the message box, closes it and returns its text.
    string MessageBox()
    {
        Form pBox = null;
        // Only a visible form whose type is exactly MessageBoxForm counts; the scan repeats until
        // one appears.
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
            // Setting DialogResult on a modal form closes it, so no Close call is made; the method
            // does not wait for the box to disappear.
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    // The HTML of the print preview that is open; the preview is closed.
    static string Preview()
    {
        CWndPrintPreview pPreview = null;
        // The instance is fetched again on each poll, and the assignment inside the condition
        // keeps the last one seen for use below.
        MainSession.WaitFor(() => MainSession.Shown(pPreview = CWndPrintPreview.m_pInstance), "print preview");
        string sHtml = MainSession.On(pPreview, () =>
        {
            System.Reflection.BindingFlags eFlags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // The preview builds its HTML by calling its private callback on its private data, so
            // calling that pair directly yields the same text the preview shows.
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pPreview);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pPreview)).ToString();
        });
        // The preview is closed and awaited, so the next Preview call cannot pick up this one.
        MainSession.SubmitShortcut(pPreview, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pPreview), "preview closed");
        return sHtml;
    }

    // A cash register of office 1 with one receipt a line of sLines (title, amount, price, VAT %)
    // made yesterday; its iCashier.
    string CashierWithReceipts(string sTitle, params object[][] aReceipts)
    {
        string sCashier = m_pMain.Send("<AddCashier sTitle=\"" + sTitle + "\" iOffice=\"1\"/>")["Cashier"].GetAttribute("iCashier");
        // Every receipt is dated the day before at ten o'clock, in the sortable ISO form the
        // service is sent.
        string sCreated = DateTime.Today.AddDays(-1).AddHours(10).ToString("yyyy-MM-ddTHH:mm:ss");
        foreach (object[] aLine in aReceipts)
        {
            // The price includes VAT, so the tax is taken out of the total: Kava 2 × 1.5 = 3.00
            // and 3 × 22 / 122 = 0.54; Sok 3 × 2 = 6.00 and 6 × 9.5 / 109.5 = 0.52.
            decimal iTotal = (decimal)aLine[1] * (decimal)aLine[2];
            decimal iTax = Math.Round(iTotal * (decimal)aLine[3] / (100 + (decimal)aLine[3]), 2);
            // aLine[0] serves as the cipher, the item title and the suffix of the document number,
            // which is how "Blagajna Z-Kava" can be looked up later. All numbers are written in
            // invariant culture.
            m_pMain.Send("<AddDocument iComputer=\"1\" iType=\"1\" iStatus=\"3\" iOffice=\"1\" iCashier=\"" + sCashier + "\" sDocument=\"" + sTitle + "-" + aLine[0] +
                "\" pCreated=\"" + sCreated + "\" iTotal=\"" + iTotal.ToString(CultureInfo.InvariantCulture) + "\"><Item sCipher=\"" + aLine[0] + "\" sTitle=\"" + aLine[0] +
                "\" iAmount=\"" + ((decimal)aLine[1]).ToString(CultureInfo.InvariantCulture) + "\" iValue=\"" + ((decimal)aLine[2]).ToString(CultureInfo.InvariantCulture) +
                "\" iOutputTaxPercent=\"" + ((decimal)aLine[3]).ToString(CultureInfo.InvariantCulture) + "\" iOutputTaxTotal=\"" + iTax.ToString(CultureInfo.InvariantCulture) +
                "\" iTotal=\"" + iTotal.ToString(CultureInfo.InvariantCulture) + "\"/></AddDocument>");
        }
        return sCashier;
    }

    // F1 on the closings page opens the closing window; only the row of sCashierTitle is ticked.
    CWndAddFinalize OpenClosingWithOnly(string sCashierTitle)
    {
        m_pMain.OpenMenu("Cashier", "Zaključek");
        m_pMain.Key(Keys.F1);
        // The window's rows load after it is shown, so the wait needs both the window and this
        // register's row.
        MainSession.WaitFor(() => MainSession.Shown(CWndAddFinalize.m_pInstance) && Row(CWndAddFinalize.m_pInstance.m_pDataGrid, "sCashierTitle", sCashierTitle) != null, "closing window with " + sCashierTitle);
        CWndAddFinalize pForm = CWndAddFinalize.m_pInstance;
        // The register starts out ticked, and its row shows the titles of its office and company.
        Assert.Equal(new[] { "True", "Poslovalnica 1", "Podjetje d.o.o." }, Row(pForm.m_pDataGrid, "sCashierTitle", sCashierTitle, "bFinalize", "sOfficeTitle", "sCompanyTitle"));
        MainSession.On(pForm, () =>
        {
            // Everything is unticked and then only this register is ticked, so receipts left over
            // from other tests in the shared session are not closed too.
            pForm.m_pUnselectAll.RaiseSubmit();
            foreach (DataGridViewRow pRow in pForm.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["sCashierTitle"].Value) == sCashierTitle)
                    pRow.Cells["bFinalize"].Value = true;
            return true;
        });
        return pForm;
    }

    static void Press(CButton pButton)
    {
        // BeginInvoke returns at once, so a modal window the button opens cannot block the test
        // thread; callers wait for the outcome themselves.
        pButton.BeginInvoke((Action)(() => pButton.RaiseSubmit()));
    }

    [Fact]
    public void ClosingSumsTwoReceiptsAndIsStored()
    {
        string sCashier = CashierWithReceipts("Blagajna Z", new object[] { "Kava", 2m, 1.5m, 22m }, new object[] { "Sok", 3m, 2m, 9.5m });
        CWndAddFinalize pForm = OpenClosingWithOnly("Blagajna Z");
        Press(pForm.m_pFinalize);
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "closing window closed");

        XmlElement pClosing = m_pMain.Send("<GetDocuments iType=\"7\" iCashier=\"" + sCashier + "\"/>")["Document"];
        Assert.NotNull(pClosing);
        // 9 is the sum of both receipts, 3.00 + 6.00.
        Assert.Equal(9m, decimal.Parse(pClosing.GetAttribute("iTotal"), CultureInfo.InvariantCulture));
        Assert.Equal("1", pClosing.GetAttribute("iOffice"));
        // One closing line per item, shown as title:amount:total with trailing zeros removed: Kava
        // 2 for 3, Sok 3 for 6.
        Assert.Equal(new[] { "Kava:2:3", "Sok:3:6" }, Array.ConvertAll(new[] { pClosing.ChildNodes[0], pClosing.ChildNodes[1] }, p => ((XmlElement)p).GetAttribute("sTitle") + ":" +
            decimal.Parse(((XmlElement)p).GetAttribute("iAmount"), CultureInfo.InvariantCulture).ToString("0.##", CultureInfo.InvariantCulture) + ":" + decimal.Parse(((XmlElement)p).GetAttribute("iTotal"), CultureInfo.InvariantCulture).ToString("0.##", CultureInfo.InvariantCulture)));
        // Closing marks every receipt of the register as bFinalized.
        foreach (XmlNode pReceipt in m_pMain.Send("<GetDocuments iType=\"1\" iCashier=\"" + sCashier + "\"/>").ChildNodes)
            Assert.Equal("true", ((XmlElement)pReceipt).GetAttribute("bFinalized"));

        // the page lists the closing with its sum and prints it
        CPageFinalize pPage = CPageFinalize.m_pInstance;
        MainSession.WaitFor(() => Row(pPage.m_pDataGrid, "iSequence", pClosing.GetAttribute("iSequence"), "iTotal") != null, "closing in the list");
        string[] aListed = Row(pPage.m_pDataGrid, "iSequence", pClosing.GetAttribute("iSequence"), "iTotal", "iCompany", "iOffice");
        Assert.Equal(9m, decimal.Parse(aListed[0], CultureInfo.InvariantCulture));
        Assert.Equal(new[] { "Podjetje d.o.o.", "Poslovalnica 1" }, new[] { aListed[1], aListed[2] });
        // Print works on the current row, so the closing's row is made current first.
        m_pMain.On(() =>
        {
            foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["iSequence"].Value) == pClosing.GetAttribute("iSequence"))
                    pPage.m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
            return true;
        });
        m_pMain.Toolbar("Print");
        string sHtml = Preview();
        Assert.Contains("<h1>Zaključek " + pClosing.GetAttribute("sDocument") + "</h1>", sHtml);
        Assert.Contains("<td>Kava</td>", sHtml);

        // the closed day is not offered again
        m_pMain.Key(Keys.F1);
        MainSession.WaitFor(() => MainSession.Shown(CWndAddFinalize.m_pInstance), "closing window");
        // After the reload, the register has no unclosed receipt, so its row is missing.
        Assert.True(MainSession.On(pForm, () => { pForm.InitializeDataGrid(true, true); return Row(pForm.m_pDataGrid, "sCashierTitle", "Blagajna Z") == null; }));

        // a storno of a closed receipt starts unclosed: the next closing sums it up
        MainSession.On(pForm, () => { pForm.ForceOnKeyDown(new KeyEventArgs(Keys.Escape)); return true; });
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "closing window closed");
        int iSequence = 0, iComputer = 0;
        string sKava = m_pMain.Send("<GetDocuments iType=\"1\" sDocument=\"Blagajna Z-Kava\"/>")["Document"].GetAttribute("iSequence");
        // The storno of the Kava receipt must succeed; the ref arguments receive the sequence and
        // computer of the new document.
        Assert.True(m_pMain.On(() => CPageDocuments.Storno(1, int.Parse(sKava), null, ref iSequence, ref iComputer)));
        pForm = OpenClosingWithOnly("Blagajna Z");
        Press(pForm.m_pFinalize);
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "closing window closed");
        // The storno reverses Kava's 3.00, so the second closing, the last type 7 document
        // returned, totals -3.
        Assert.Equal(-3m, decimal.Parse(((XmlElement)m_pMain.Send("<GetDocuments iType=\"7\" iCashier=\"" + sCashier + "\"/>").LastChild).GetAttribute("iTotal"), CultureInfo.InvariantCulture));
    }

    [Fact]
    public void FursQueueListsReceiptWithoutEorAndPrintsIt()
    {
        string sCreated = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        // FURS-1 has an error message and no sEOR, so it still waits for confirmation; FURS-2 has
        // an sEOR.
        m_pMain.Send("<AddDocument iComputer=\"1\" iType=\"1\" iStatus=\"3\" iOffice=\"1\" sDocument=\"FURS-1\" pCreated=\"" + sCreated +
            "\" sZOI=\"a1b2c3\" sErrorMessage=\"Povezava s FURS ni uspela.\" iTotal=\"4\"><Item sCipher=\"V1\" sTitle=\"Voda\" iAmount=\"2\" iValue=\"2\" iTotal=\"4\"/></AddDocument>");
        m_pMain.Send("<AddDocument iComputer=\"1\" iType=\"1\" iStatus=\"3\" iOffice=\"1\" sDocument=\"FURS-2\" pCreated=\"" + sCreated +
            "\" sZOI=\"d4e5f6\" sEOR=\"7a1c0b52-3f0e-4c6b-9d4e-2b1f0a9c8e11\" iTotal=\"1\"><Item sCipher=\"V1\" sTitle=\"Voda\" iAmount=\"1\" iValue=\"1\" iTotal=\"1\"/></AddDocument>");

        CPageFiscalSync pPage = Assert.IsType<CPageFiscalSync>(m_pMain.OpenMenu("Cashier", "FURS čakalna vrsta"));
        // F5 reloads the queue, which also lists the receipts added just before.
        m_pMain.Key(Keys.F5);
        MainSession.WaitFor(() => Row(pPage.m_pDataGrid, "sDocument", "FURS-1") != null, "waiting receipt in the queue");
        Assert.Equal("Povezava s FURS ni uspela.", Row(pPage.m_pDataGrid, "sDocument", "FURS-1", "sErrorMessage")[0]);
        // A receipt that already has its sEOR is not in the queue.
        Assert.Null(Row(pPage.m_pDataGrid, "sDocument", "FURS-2"));

        m_pMain.On(() =>
        {
            foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["sDocument"].Value) == "FURS-1")
                    pPage.m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
            return true;
        });
        // The double click opens the print preview, so it is posted asynchronously and Preview
        // waits for it.
        pPage.BeginInvoke((Action)(() => pPage.OnDoubleClick(pPage.m_pDataGrid, EventArgs.Empty)));
        string sHtml = Preview();
        Assert.Contains("<h1>Račun FURS-1</h1>", sHtml);
        Assert.Contains("<td>Voda</td>", sHtml);
    }

    [Fact]
    public void ClosingRefusesNothingTickedAndInfoStoresNothing()
    {
        string sCashier = CashierWithReceipts("Blagajna I", new object[] { "Čaj", 1m, 1.8m, 9.5m });
        CWndAddFinalize pForm = OpenClosingWithOnly("Blagajna I");

        MainSession.On(pForm, () => { pForm.m_pUnselectAll.RaiseSubmit(); return true; });
        Press(pForm.m_pFinalize);
        // When no register is ticked, Finalize refuses with a message and closes nothing.
        Assert.Equal("Nobena blagajna ni označena za zaključek.", MessageBox());

        // information only: the preview sums the day up, nothing is stored or closed
        MainSession.On(pForm, () => { pForm.m_pSelectPreviousDays.RaiseSubmit(); return true; });
        Assert.Equal("True", Row(pForm.m_pDataGrid, "sCashierTitle", "Blagajna I", "bFinalize")[0]);
        Press(pForm.m_pInfoFinalize);
        string sHtml = Preview();
        Assert.Contains("<h1>Info zaključek</h1>", sHtml);
        Assert.Contains("<td>Čaj</td>", sHtml);
        // The information closing leaves the window open.
        Assert.True(MainSession.Shown(pForm));
        Assert.Null(m_pMain.Send("<GetDocuments iType=\"7\" iCashier=\"" + sCashier + "\"/>")["Document"]);
        // No closing document exists, and the receipt has no bFinalized attribute, so GetAttribute
        // yields an empty string.
        Assert.Equal("", m_pMain.Send("<GetDocuments iType=\"1\" iCashier=\"" + sCashier + "\"/>")["Document"].GetAttribute("bFinalized"));

        MainSession.On(pForm, () => { pForm.ForceOnKeyDown(new KeyEventArgs(Keys.Escape)); return true; });
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "closing window closed");
    }
}
