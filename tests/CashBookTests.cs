/*
 * Exercises the cash book page and its add dialog from the test thread. UI work is posted or run
 * on the window's thread, keys go through ForceOnKeyDown, and each step waits on
 * MainSession.WaitFor until the grid, dialog or service shows its effect. Row reads one grid row
 * as invariant text, MessageBox answers whatever box is shown, and OpenDialog opens the dialog
 * from the toolbar and may preset company, office and cashier. The seeded cashier, the two payment
 * methods and a receipt paid with both are what the import and the sums are checked against.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Blagajna → Blag. dnev. (cash book, documents of type 16): a book is added with a receipt imported
// from the cash payments of the register's receipts and a payout, shows its sums and balance in the
// list, is booked once and printed; the dialog refuses missing entries.
[Collection("Main")]
public class CashBookTests : MainTests
{
    public CashBookTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Finds the first row whose sColumn text equals sValue and returns the named columns in the
    /// order given. Values are formatted with the invariant culture, so decimals use a point; null
    /// when no row matches, which the waits treat as not there yet.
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

    static void Press(CWindow pForm, Keys eKey)
    {
        // Posted, so that a key that opens a message box does not block the test thread, which
        // then answers the box.
        pForm.BeginInvoke((Action)(() => pForm.ForceOnKeyDown(new KeyEventArgs(eKey))));
    }

    // Waits for the message box, closes it and returns its text.
    string MessageBox()
    {
        Form pBox = null;
        // Uses the same lookup as the other test classes, and always answers OK.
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

    CWndAddCashBalance OpenDialog(string sCashier)
    {
        m_pMain.OpenMenu("Cashier", "Blag. dnev.");
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddCashBalance.m_pInstance), "cash book dialog");
        CWndAddCashBalance pForm = CWndAddCashBalance.m_pInstance;
        // With a null cashier the selectors stay as opened, which the refusal test needs;
        // otherwise company and office 1 are set and the cashier id is parsed from its text.
        if (sCashier != null)
            m_pMain.On(() =>
            {
                pForm.m_pCompany.m_pValue = 1;
                pForm.m_pOffice.m_pValue = 1;
                pForm.m_pCashier.m_pValue = int.Parse(sCashier);
                return true;
            });
        return pForm;
    }

    [Fact]
    public void CashBookIsAddedBookedAndPrinted()
    {
        // Cash is payment type 0 and card is type 7; only the 30 paid in cash is expected from the
        // import, not the 12 paid by card.
        string sCashier = m_pMain.Send("<AddCashier iCompany=\"1\" iOffice=\"1\" sTitle=\"Blagajna dnevnika\" sId=\"BD1\"/>")["Cashier"].GetAttribute("iCashier");
        string sCash = m_pMain.Send("<AddPayment sTitle=\"Gotovina dnevnika\" iType=\"0\"/>")["Payment"].GetAttribute("iPayment");
        string sCard = m_pMain.Send("<AddPayment sTitle=\"Kartica dnevnika\" iType=\"7\"/>")["Payment"].GetAttribute("iPayment");
        m_pMain.Send("<AddDocument iComputer=\"1\" iType=\"1\" iStatus=\"3\" iCompany=\"1\" iOffice=\"1\" iCashier=\"" + sCashier + "\" pCreated=\"" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\">" +
            "<Payment iPayment=\"" + sCash + "\" sTitle=\"Gotovina\" iValue=\"30\"/><Payment iPayment=\"" + sCard + "\" sTitle=\"Kartica\" iValue=\"12\"/></AddDocument>");

        CWndAddCashBalance pForm = OpenDialog(sCashier);
        // a receipt: the cash payments of today's receipts
        m_pMain.On(() => { pForm.m_pInlay.Checked = true; pForm.m_pImportNormalPayments.RaiseSubmit(); return true; });
        Assert.Equal(30m, m_pMain.On(() => pForm.m_pValue.m_pValue));
        Press(pForm, Keys.F3);
        // F3 adds the entry, and the imported receipt is listed under its own fixed title.
        MainSession.WaitFor(() => Row(pForm.m_pDataGrid, "sTitle", "Uvoz gotovine") != null, "receipt entry");
        // a payout
        m_pMain.On(() => { pForm.m_pOutlay.Checked = true; pForm.m_pValue.m_pValue = 10m; pForm.m_pTitle.m_pValue = "Nakup vode"; return true; });
        Press(pForm, Keys.F3);
        MainSession.WaitFor(() => Row(pForm.m_pDataGrid, "sTitle", "Nakup vode") != null, "payout entry");
        // Once entries exist, the cashier selector is disabled.
        Assert.False(m_pMain.On(() => pForm.m_pCashier.Enabled));
        // F12 stores the book and closes the dialog.
        Press(pForm, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "dialog closed");

        DataGridView pGrid = CPageCashBalance.m_pInstance.m_pDataGrid;
        string sSequence = null;
        // The stored book becomes the current row of the page's grid, and its sequence identifies
        // it in every later lookup.
        MainSession.WaitFor(() => (sSequence = MainSession.On(pGrid, () => pGrid.CurrentRow == null ? null : Convert.ToString(pGrid.CurrentRow.Cells["iSequence"].Value))) != null, "book in the list");
        Assert.Equal(new[] { sSequence, "False" }, Row(pGrid, "iSequence", sSequence, "sDocument", "bBooked"));
        // 30 in and 10 out leave a balance of 20, read from iTotal, iOriginalTotal and
        // iCashBalance.
        Assert.Equal(new[] { 30m, 10m, 20m }, Array.ConvertAll(Row(pGrid, "iSequence", sSequence, "iTotal", "iOriginalTotal", "iCashBalance"), s => decimal.Parse(s, CultureInfo.InvariantCulture)));
        XmlElement pStored = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
        // The book is stored as a type 16 document on the chosen cashier, with the two entries as
        // items in the order they were added.
        Assert.Equal(new[] { "16", sCashier }, new[] { pStored.GetAttribute("iType"), pStored.GetAttribute("iCashier") });
        Assert.Equal(2, pStored.GetElementsByTagName("Item").Count);
        Assert.Equal("Nakup vode", ((XmlElement)pStored.GetElementsByTagName("Item")[1]).GetAttribute("sTitle"));

        // F12 books it once
        m_pMain.Key(Keys.F12);
        // m_pMain.Key sends F12 to the main window, which books the current row; a second F12 is
        // refused with a message.
        MainSession.WaitFor(() => Row(pGrid, "iSequence", sSequence, "bBooked")[0] == "True", "booked in the list");
        Assert.Equal("true", m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"].GetAttribute("bBooked"));
        m_pMain.Key(Keys.F12);
        Assert.Equal("Blagajniški dnevnik je že knjižen.", MessageBox());

        // print preview of the book
        m_pMain.Toolbar("Print");
        CWndPrintPreview pPreview = null;
        MainSession.WaitFor(() => MainSession.Shown(pPreview = CWndPrintPreview.m_pInstance), "print preview");
        // The preview's HTML is produced on the preview's thread by calling its private callback,
        // found by reflection, with its private callback data.
        string sHtml = MainSession.On(pPreview, () =>
        {
            System.Reflection.BindingFlags eFlags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pPreview);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pPreview)).ToString();
        });
        Assert.Contains("<td>Nakup vode</td>", sHtml);
        Assert.Contains("Blagajna dnevnika", sHtml);
        MainSession.SubmitShortcut(pPreview, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pPreview), "preview closed");
    }

    [Fact]
    public void DialogRefusesMissingEntries()
    {
        CWndAddCashBalance pForm = OpenDialog(null);
        // The refusals come one at a time, in order: no event chosen, then no value, then no
        // company, then no cashier. Each setting made in between lets the next check be reached.
        Press(pForm, Keys.F3);
        Assert.Equal("Dogodek ni izbran.", MessageBox());
        m_pMain.On(() => { pForm.m_pOutlay.Checked = true; return true; });
        Press(pForm, Keys.F3);
        Assert.Equal("Vrednost ni vnešena.", MessageBox());
        Press(pForm, Keys.F12);
        Assert.Equal("Podjetje ni izbrano.", MessageBox());
        m_pMain.On(() => { pForm.m_pCompany.m_pValue = 1; pForm.m_pOffice.m_pValue = 1; return true; });
        Press(pForm, Keys.F12);
        Assert.Equal("Blagajna ni izbrana.", MessageBox());
        // The dialog stays open after every refusal, so the test closes it itself.
        Assert.True(MainSession.Shown(pForm));
        m_pMain.On(() => { pForm.Close(); return true; });
    }
}
