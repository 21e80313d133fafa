/*
 * Checks the item stock page against documents sent to the service. Store runs once per class: it
 * creates a storage, an empty storage, an item and a cashier, books a receipt and a discard, and
 * keeps the ids in static fields. Refresh opens the page for one storage and starts its refresh
 * without waiting, so each test then polls through Cell until the item's row appears. Other
 * helpers read and close the message box the page shows, and read the print preview's HTML through
 * private fields.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The item stock report (Zaloga → Zaloga art.): the stock that booked documents leave in a storage,
// shown in the list and printed; an invoice made from the list at the cash register; nothing chosen
// and an unknown item.
[Collection("Main")]
public class StockReportTests : MainTests
{
    public StockReportTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Static, so the data made by Store outlives the new instance xUnit creates for each test;
    /// Store uses m_sStorage to know it has already run.
    /// </summary>
    static string m_sStorage, m_sEmptyStorage, m_sItem, m_sCashier;

    string Add(string sCommand, string sRow)
    {
        // The reply's child element named sRow holds the new id in the attribute i plus sRow; for
        // example, sRow Storage reads iStorage of the Storage element.
        return m_pMain.Send(sCommand)[sRow].GetAttribute("i" + sRow);
    }

    // A storage that got 10 of item ZR1 from a supplier (50 without VAT) and lost 3 by a discard, both
    // booked; an empty storage; a cashier of the same office.
    void Store()
    {
        if (m_sStorage != null)
            return;
        string sRegion = Add("<AddRegion sTitle=\"Regija zaloge\" sCurrency=\"EUR\"/>", "Region");
        string sCompany = Add("<AddCompany sTitle=\"Zaloga d.o.o.\" sCountry=\"SI\"/>", "Company");
        string sOffice = Add("<AddOffice sTitle=\"Zaloga 1\" iCompany=\"" + sCompany + "\" iRegion=\"" + sRegion + "\"/>", "Office");
        m_sStorage = Add("<AddStorage sTitle=\"Skladišče ZR\" iOffice=\"" + sOffice + "\"/>", "Storage");
        m_sEmptyStorage = Add("<AddStorage sTitle=\"Prazno ZR\" iOffice=\"" + sOffice + "\"/>", "Storage");
        m_sItem = Add("<AddItem sCipher=\"ZR1\" sTitle=\"Žarnica\" sUnit=\"kos\" iValue=\"12.20\" iOutputTaxPercent=\"22\"/>", "Item");
        string sPartner = Add("<AddPartner sTitle=\"Dobavitelj ZR\"/>", "Partner");
        m_sCashier = Add("<AddCashier sTitle=\"Blagajna ZR\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\"><Storage iStorage=\"" + m_sStorage + "\"/></AddCashier>", "Cashier");
        // Both documents share this head, created one minute before now in the format
        // yyyy-MM-ddTHH:mm:ss.
        string sHead = "iStatus=\"3\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\" iStorage=\"" + m_sStorage + "\" pCreated=\"" + DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-ddTHH:mm:ss") + "\"";
        string sLine = "iItem=\"" + m_sItem + "\" sCipher=\"ZR1\" sTitle=\"Žarnica\" sUnit=\"kos\"";
        Book(m_pMain.Send("<AddDocument iType=\"2\" " + sHead + " iPartner=\"" + sPartner + "\"><Partner iPartner=\"" + sPartner + "\" sTitle=\"Dobavitelj ZR\"/><Item " + sLine + " iAmount=\"10\" iInputTotalNett=\"50\"/></AddDocument>")["Document"]);
        Book(m_pMain.Send("<AddDocument iType=\"15\" " + sHead + "><Item " + sLine + " iAmount=\"3\"/></AddDocument>")["Document"]);
    }

    void Book(XmlElement pDocument)
    {
        // The document to book is given by its iComputer and iSequence together, both read from
        // the element the service returned when it was added.
        m_pMain.Send("<BookDocument iComputer=\"" + pDocument.GetAttribute("iComputer") + "\" iSequence=\"" + pDocument.GetAttribute("iSequence") + "\"/>");
    }

    // The page with the stock of the storage (the empty one with bEmpty) read (Osveži).
    CPageStock Refresh(bool bEmpty)
    {
        Store();
        string sStorage = bEmpty ? m_sEmptyStorage : m_sStorage;
        CPageStock pPage = Assert.IsType<CPageStock>(m_pMain.OpenMenu("Stock", "Zaloga art."));
        // Clears the item filter and the search text so every item of the storage is listed, and
        // chooses the storage by its id.
        m_pMain.On(() => { pPage.m_iItem = null; pPage.m_pItemSearch.m_pValue = null; pPage.m_pStorage.m_pValue = int.Parse(sStorage); return true; });
        // BeginInvoke posts the refresh to the window's message loop and returns at once, so the
        // caller must wait for the rows.
        m_pMain.Window.BeginInvoke((Action)(() => pPage.OnSubmit(pPage.m_pRefresh, EventArgs.Empty)));
        return pPage;
    }

    // The cell sColumn of the row of item ZR1 (made current); null while there is none.
    object Cell(CPageStock pPage, string sColumn)
    {
        return m_pMain.On(() =>
        {
            foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["sCipher"].Value) == "ZR1")
                {
                    pPage.m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
                    return pRow.Cells[sColumn].Value;
                }
            return null;
        });
    }

    string MessageBox()
    {
        string sText = null;
        // Polls until a visible box of the MessageBoxForm type shows; setting DialogResult closes
        // the modal box, and its text comes from the private field msgbox_text.
        MainSession.WaitFor(() => (sText = m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name == "MessageBoxForm" && pForm.Visible)
                {
                    pForm.DialogResult = DialogResult.OK;
                    return pForm.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pForm) as string;
                }
            return null;
        })) != null, "message box");
        return sText;
    }

    [Fact]
    public void BookedDocumentsMakeTheStockShownAndPrinted()
    {
        CPageStock pPage = Refresh(false);
        MainSession.WaitFor(() => Cell(pPage, "iAmount") != null, "item in the list");
        // Worked numbers: 10 received less 3 discarded is 7; 7 at the item value 12.20 is 85.40;
        // and 50 for 10 pieces is an input value of 5 each.
        Assert.Equal(7m, (decimal)Cell(pPage, "iAmount"));
        Assert.Equal(85.40m, (decimal)Cell(pPage, "iTotal"));
        Assert.Equal(5m, (decimal)Cell(pPage, "iInputValueNett"));
        Assert.Equal("Dobavitelj ZR", Cell(pPage, "sSupplierTitle"));

        m_pMain.Toolbar("Print");
        CWndPrintPreview pPreview = null;
        MainSession.WaitFor(() => MainSession.Shown(pPreview = CWndPrintPreview.m_pInstance), "print preview");
        string sHtml = MainSession.On(pPreview, () =>
        {
            BindingFlags eFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            // The preview keeps a private callback and its data; calling the callback builds the
            // printed HTML, which the test reads as one string.
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pPreview);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pPreview)).ToString();
        });
        // The expected text has the amount with four decimals (N4) in the item's row and the total
        // with two (N2), each formatted inside m_pMain.On.
        Assert.Contains("<td>Žarnica</td><td align=\"right\">" + m_pMain.On(() => 7m.ToString("N4")) + "</td>", sHtml);
        Assert.Contains(m_pMain.On(() => 85.40m.ToString("N2")), sHtml);
        MainSession.SubmitShortcut(pPreview, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pPreview), "preview closed");
    }

    [Fact]
    public void InvoiceFromTheListOpensAtTheCashRegister()
    {
        CPageStock pPage = Refresh(false);
        MainSession.WaitFor(() => Cell(pPage, "iAmount") != null, "item in the list");

        // "Kreiraj račun" offers the cashiers; the invoice is made at Blagajna ZR
        CToolStripMenuItem pChoice = m_pMain.On(() =>
        {
            CToolStripMenuItem pItem = (CToolStripMenuItem)pPage.m_pMenu.Items["OpenCashierReceipt"];
            // Calling OnDropDownOpening directly fills the drop-down with one entry per cashier;
            // each entry keeps its cashier id in m_pData, which picks the cashier made by Store.
            pPage.OnDropDownOpening(pItem, EventArgs.Empty);
            foreach (CToolStripMenuItem p in pItem.DropDownItems)
                if (Convert.ToString(p.m_pData) == m_sCashier)
                    return p;
            return null;
        });
        Assert.NotNull(pChoice);
        m_pMain.Window.BeginInvoke((Action)(() => pPage.OnSubmit(pChoice, EventArgs.Empty)));

        CPageCashier pCashier = m_pMain.Window.m_pPageCashier;
        // The invoice counts as ready once the cash register page is selected and its first row is
        // item ZR1.
        MainSession.WaitFor(() => m_pMain.On(() => m_pMain.Window.m_pTabControl.SelectedPage == pCashier && pCashier.m_pDataGrid.Rows.Count > 0 && "ZR1".Equals(pCashier.m_pDataGrid.Rows[0].Cells["sCipher"].Value)), "invoice at the cash register");
        // The whole stock of 7 moves into the invoice, which has document type 1 at the cashier
        // from Store.
        Assert.Equal(7m, m_pMain.On(() => Convert.ToDecimal(pCashier.m_pDataGrid.Rows[0].Cells["iAmount"].Value)));
        Assert.Equal(new object[] { 1, m_sCashier }, m_pMain.On(() => new object[] { pCashier.m_iDocumentType, pCashier.m_pXmlCashier.GetAttribute("iCashier") }));
    }

    [Fact]
    public void NothingChosenAndUnknownItemAreRefused()
    {
        // an empty storage lists nothing to make an invoice of
        CPageStock pPage = Refresh(true);
        MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pDataGrid.Rows.Count == 0), "empty list");
        // With an empty list no item is current, so the invoice command shows a message box
        // instead of opening the cash register.
        m_pMain.Window.BeginInvoke((Action)(() => pPage.OnSubmit(pPage.m_pMenu.Items["OpenCashierReceipt"], EventArgs.Empty)));
        Assert.Equal("Artikel ni izbran.", MessageBox());

        // a cipher no item has opens the item list; leaving it chooses no item
        m_pMain.On(() => { pPage.m_iItem = int.Parse(m_sItem); pPage.m_pItemSearch.m_pValue = "ZR-NI"; return true; });
        m_pMain.Key(Keys.F5);
        MainSession.WaitFor(() => MainSession.Shown(CWndItems.m_pInstance), "item list");
        MainSession.SubmitShortcut(CWndItems.m_pInstance, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(CWndItems.m_pInstance), "item list closed");
        Assert.Null(m_pMain.On(() => (object)pPage.m_iItem));
        Assert.True(m_pMain.On(() => string.IsNullOrEmpty(pPage.m_pItemSearch.m_pValue as string)));
    }
}
