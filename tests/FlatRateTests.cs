/*
 * Drives the flat-rate purchase slip dialog through keys and its two selectors. Choose types into
 * a search box and presses Return to open a selector, then picks a row by title and confirms it;
 * OpenDialog opens the dialog with the toolbar for F1 and with the key itself otherwise. The main
 * test adds, changes, books and prints one slip, and checks each stage both in the grid and on the
 * service. The other test goes through the dialog's checks in the order it reports them, fixing
 * one missing entry before the next F12 reaches the following check.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Zaloga → Odkupni blok (flat-rate purchase slips, type 34): a slip is added with a seller chosen in
// the partner selector (whose flat-rate percent becomes the compensation) and an item chosen in the
// item selector, changed, booked (its goods come into the storage) and printed; the dialog refuses
// missing entries and a booked slip is neither booked again nor changed.
[Collection("Main")]
public class FlatRateTests : MainTests
{
    public FlatRateTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Same lookup as in the other tests: the first row whose sColumn text equals sValue gives the
    /// texts of aColumns, and null means no row matched.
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
        // The key is handed to the form's own key handling and posted asynchronously, so a modal
        // selector or message box it opens cannot block the test thread.
        pForm.BeginInvoke((Action)(() => pForm.ForceOnKeyDown(new KeyEventArgs(eKey))));
    }

    // Return in the search box pSearch opens its selector; the row of sTitle is chosen there.
    void Choose(CWindow pForm, CTextBox pSearch, string sText, Func<CWindow> pSelector, Func<DataGridView> pGrid, string sTitle)
    {
        // The search box is made active so that the Return pressed next is handled as coming from
        // that box.
        m_pMain.On(() => { pSearch.Text = sText; pForm.ActiveControl = pSearch; return true; });
        Press(pForm, Keys.Return);
        MainSession.WaitFor(() => MainSession.Shown(pSelector()), "selector");
        // The selector appears before its rows are loaded, so the row with sTitle is waited for
        // separately.
        MainSession.WaitFor(() => Row(pGrid(), "sTitle", sTitle) != null, "selector lists " + sTitle);
        // pGrid is called again each time, so it always reads the selector instance that is open
        // now.
        MainSession.On(pGrid(), () =>
        {
            foreach (DataGridViewRow pRow in pGrid().Rows)
                if (Convert.ToString(pRow.Cells["sTitle"].Value) == sTitle)
                    pGrid().CurrentCell = pRow.Cells["sTitle"];
            return true;
        });
        // Return in the selector takes the current row and closes the selector.
        Press(pSelector(), Keys.Return);
        MainSession.WaitFor(() => !MainSession.Shown(pSelector()), "selector closed");
    }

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
            // Setting DialogResult closes the modal box without a Close call.
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    static decimal Number(XmlElement pElement, string sAttribute)
    {
        return decimal.Parse(pElement.GetAttribute(sAttribute), CultureInfo.InvariantCulture);
    }

    CWndAddFlatRateRedemption OpenDialog(Keys eKey)
    {
        // F1 goes through the toolbar's Add button, and any other key is pressed on the page
        // directly.
        if (eKey == Keys.F1)
            m_pMain.Toolbar("Add");
        else
            m_pMain.Key(eKey);
        MainSession.WaitFor(() => MainSession.Shown(CWndAddFlatRateRedemption.m_pInstance), "slip dialog");
        return CWndAddFlatRateRedemption.m_pInstance;
    }

    [Fact]
    public void SlipIsAddedUpdatedBookedAndPrinted()
    {
        string sItem = m_pMain.Send("<AddItem sCipher=\"ODK1\" sTitle=\"Jabolka odkup\" sUnit=\"kg\" iValue=\"3\"/>")["Item"].GetAttribute("iItem");
        string sStorage = m_pMain.Send("<AddStorage sTitle=\"Skladišče odkupa\" iCompany=\"1\" iOffice=\"1\"/>")["Storage"].GetAttribute("iStorage");
        // The seller has flat-rate percent 8 and number PO-12; both reappear later in the dialog.
        string sPartner = m_pMain.Send("<AddPartner sTitle=\"Kmet Pavšalist\" sAddress=\"Vas 3\" sCity=\"Ptuj\" sId=\"SI22222222\" iFlatRateTaxPercent=\"8\" sFlatRateNumber=\"PO-12\"/>")["Partner"].GetAttribute("iPartner");

        m_pMain.OpenMenu("Stock", "Odkupni blok");
        CWndAddFlatRateRedemption pForm = OpenDialog(Keys.F1);
        // Company, office and storage are set directly, and the storage id is the one the service
        // returned.
        m_pMain.On(() => { pForm.m_pCompany.m_pValue = 1; pForm.m_pOffice.m_pValue = 1; pForm.m_pStorage.m_pValue = int.Parse(sStorage); return true; });
        Choose(pForm, pForm.m_pPartnerSearch, "Pavšal", () => CWndPartners.m_pInstance, () => CWndPartners.m_pInstance.m_pDataGrid, "Kmet Pavšalist");
        // Once chosen, the partner's flat-rate number is shown in the layout label.
        Assert.Equal("PO-12", m_pMain.On(() => pForm.m_pLayout["pPartner[FlatRateNumber]"].Label.Text));
        Choose(pForm, pForm.m_pItemSearch, "ODK1", () => CWndItems.m_pInstance, () => CWndItems.m_pInstance.m_pDataGrid, "Jabolka odkup");
        // the compensation starts at the seller's flat-rate percent
        Assert.Equal(8m, m_pMain.On(() => Convert.ToDecimal(pForm.m_pOutputTaxPercent.m_pValue)));
        m_pMain.On(() => { pForm.m_pAmount.m_pValue = 4m; pForm.m_pOriginalValueNett.m_pValue = 2.5m; pForm.m_pDiscount.m_pValue = 10m; return true; });
        Press(pForm, Keys.F3);
        MainSession.WaitFor(() => Row(pForm.m_pDataGrid, "sCipher", "ODK1") != null, "line in the dialog");
        // 4 × 2.50 less 10 % = 9.00, 8 % compensation 0.72, paid 9.72
        Assert.Equal(new[] { "2.2500", "9.00", "0.72", "9.72" }, Row(pForm.m_pDataGrid, "sCipher", "ODK1", "iValueNett", "iTotalNett", "iOutputTaxTotal", "iTotal"));
        Press(pForm, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "dialog closed");

        DataGridView pGrid = CPageFlatRateRedemption.m_pInstance.m_pDataGrid;
        string sSequence = null;
        // The slip just saved becomes the current row of the page, and its iSequence is the key
        // for every later lookup.
        MainSession.WaitFor(() => (sSequence = MainSession.On(pGrid, () => pGrid.CurrentRow == null ? null : Convert.ToString(pGrid.CurrentRow.Cells["iSequence"].Value))) != null, "slip in the list");
        Assert.Equal(new[] { "Kmet Pavšalist", "9.72" }, Row(pGrid, "iSequence", sSequence, "sPartner", "iTotal"));
        XmlElement pStored = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
        Assert.Equal("34", pStored.GetAttribute("iType"));
        Assert.Equal(sPartner, pStored["Partner"].GetAttribute("iPartner"));
        Assert.Equal(0.72m, Number(pStored, "iOutputTaxTotal"));
        Assert.Equal(sItem, pStored["Item"].GetAttribute("iItem"));
        Assert.Equal(8m, Number(pStored["Item"], "iOutputTaxPercent"));
        // The discount is stored as an amount: 10 % of 4 × 2.50 = 10.00 is 1.00.
        Assert.Equal(1m, Number(pStored["Item"], "iDiscountTotal"));

        // F2: the amount becomes 5 (11.25 + 0.90 = 12.15)
        pForm = OpenDialog(Keys.F2);
        MainSession.WaitFor(() => Row(pForm.m_pDataGrid, "sCipher", "ODK1") != null, "dialog with the slip");
        // F2 in the dialog loads the current line into the item fields, and the amount field
        // turning enabled shows the load is done.
        m_pMain.On(() => { pForm.m_pDataGrid.CurrentCell = pForm.m_pDataGrid.Rows[0].Cells["sCipher"]; return true; });
        Press(pForm, Keys.F2);
        MainSession.WaitFor(() => MainSession.On(pForm, () => pForm.m_pAmount.Enabled), "line in the item line");
        m_pMain.On(() => { pForm.m_pAmount.m_pValue = 5m; return true; });
        Press(pForm, Keys.F3);
        // 5 × 2.25 = 11.25, and 8 % of it is 0.90.
        MainSession.WaitFor(() => Row(pForm.m_pDataGrid, "sCipher", "ODK1", "iTotal")[0] == "12.15", "changed line");
        Press(pForm, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "dialog closed");
        Assert.Equal(12.15m, Number(m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"], "iTotal"));

        // F12 books it: the goods come into the storage; a booked slip is not booked again nor changed
        m_pMain.Key(Keys.F12);
        MainSession.WaitFor(() => Row(pGrid, "iSequence", sSequence, "bBooked")[0] == "True", "booked in the list");
        // Stock follows the changed amount of 5, not the first 4.
        Assert.Equal(5m, Number(m_pMain.Send("<GetStock iItem=\"" + sItem + "\" iStorage=\"" + sStorage + "\"/>")["Stock"], "iAmount"));
        m_pMain.Key(Keys.F12);
        Assert.Equal("Odkupni blok je že knjižen.", MessageBox());
        m_pMain.Key(Keys.F2);
        Assert.Equal("Odkupni blok je že knjižen in ga ni mogoče popraviti.", MessageBox());
        // The refused second booking does not add stock again.
        Assert.Equal(5m, Number(m_pMain.Send("<GetStock iItem=\"" + sItem + "\" iStorage=\"" + sStorage + "\"/>")["Stock"], "iAmount"));

        // print preview of the slip
        m_pMain.Toolbar("Print");
        CWndPrintPreview pPreview = null;
        MainSession.WaitFor(() => MainSession.Shown(pPreview = CWndPrintPreview.m_pInstance), "print preview");
        // The HTML is produced by the same private callback reading as in the other preview tests.
        string sHtml = MainSession.On(pPreview, () =>
        {
            System.Reflection.BindingFlags eFlags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pPreview);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pPreview)).ToString();
        });
        Assert.Contains("<td>Jabolka odkup</td>", sHtml);
        MainSession.SubmitShortcut(pPreview, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pPreview), "preview closed");
    }

    [Fact]
    public void DialogRefusesMissingEntries()
    {
        m_pMain.Send("<AddPartner sTitle=\"Kmet Brez\" sAddress=\"Vas 4\" sCity=\"Ptuj\" sId=\"SI33333333\"/>");
        m_pMain.OpenMenu("Stock", "Odkupni blok");
        CWndAddFlatRateRedemption pForm = OpenDialog(Keys.F1);
        // The company is cleared first, so the first check to fail is the company one.
        m_pMain.On(() => { pForm.m_pCompany.m_pValue = null; return true; });
        Press(pForm, Keys.F12);
        Assert.Equal("Podjetje ni izbrano.", MessageBox());
        m_pMain.On(() => { pForm.m_pCompany.m_pValue = 1; pForm.m_pOffice.m_pValue = 1; pForm.m_pStorage.m_pValue = null; return true; });
        Press(pForm, Keys.F12);
        Assert.Equal("Skladišče ni izbrano.", MessageBox());
        string sStorage = m_pMain.Send("<AddStorage sTitle=\"Skladišče napak odkupa\" iCompany=\"1\" iOffice=\"1\"/>")["Storage"].GetAttribute("iStorage");
        // The storages are reloaded, so the storage added after the dialog opened becomes
        // available to choose.
        m_pMain.On(() => { pForm.InitializeStorages(); pForm.m_pStorage.m_pValue = int.Parse(sStorage); return true; });
        Press(pForm, Keys.F12);
        Assert.Equal("Dobavitelj ni izbran.", MessageBox());
        Choose(pForm, pForm.m_pPartnerSearch, "Brez", () => CWndPartners.m_pInstance, () => CWndPartners.m_pInstance.m_pDataGrid, "Kmet Brez");
        Press(pForm, Keys.F12);
        Assert.Equal("Odkupni blok nima artiklov.", MessageBox());
        Press(pForm, Keys.F3);
        // F3 with no item chosen refuses to add a line.
        Assert.Equal("Artikel ni izbran.", MessageBox());
        // After all these refusals the dialog is still open, so it is closed directly.
        Assert.True(MainSession.Shown(pForm));
        m_pMain.On(() => { pForm.Close(); return true; });
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "dialog closed");
    }
}
