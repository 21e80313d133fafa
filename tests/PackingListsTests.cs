/*
 * Builds partners, a deferred payment and delivery notes with XML requests. It opens
 * CWndAddPackingList from the page's Add button with company and office 1 set, chooses the partner
 * through the partner selector, links the offered notes and saves. The checks then read the page
 * grid and the stored invoice and notes. The dialog is opened again to see that invoiced notes are
 * no longer offered. Keys are posted with Press so modal windows do not block the test, and
 * MessageBox reads and closes the refusals.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Blagajna → Fakt. dobav. (invoices of delivery notes, J54): the delivery notes (type 3) of a
// partner chosen in CWndAddPackingList become one invoice (type 13) with their items, the payment
// and its term and a reference to each note; the notes are not offered again. The dialog refuses
// an invoice without a partner or without notes.
[Collection("Main")]
public class PackingListsTests : MainTests
{
    public PackingListsTests(MainSession pMain) : base(pMain)
    {
    }

    static int Rows(DataGridView pGrid)
    {
        return MainSession.On(pGrid, () => pGrid.Rows.Count);
    }

    /// <summary>
    /// BeginInvoke returns at once, so a key that opens a modal window or message box does not hold
    /// up the test.
    /// </summary>
    static void Press(CWindow pForm, Keys eKey)
    {
        pForm.BeginInvoke((Action)(() => pForm.ForceOnKeyDown(new KeyEventArgs(eKey))));
    }

    // Waits for the message box, closes it and returns its text.
    string MessageBox()
    {
        // Finds the visible MessageBoxForm, closes it with OK and reads its private msgbox_text in
        // one call, so the poll ends at the first box found.
        string sText = null;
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

    string AddPartner(string sTitle, string sTerm)
    {
        // sTerm is raw attribute text put straight into the request, such as "
        // iPaymentTerm="1296000"", or empty for a partner without a term.
        return m_pMain.Send("<AddPartner sTitle=\"" + sTitle + "\" sAddress=\"Cesta 54\" sCity=\"Kranj\" sId=\"SI54545454\"" + sTerm + "/>")["Partner"].GetAttribute("iPartner");
    }

    // A stored delivery note of the partner with one item per { cipher, amount, total }.
    string AddNote(string sDocument, string sPartner, string sTitle, params string[][] aItems)
    {
        // Every line is item 1 at value 2 with 22 % tax, 2.44 a piece, so the totals passed in
        // match: 2 pieces give 4.88 and 5 give 12.2.
        string sItems = "";
        foreach (string[] aItem in aItems)
            sItems += "<Item iItem=\"1\" sCipher=\"" + aItem[0] + "\" sTitle=\"Blago " + aItem[0] + "\" sUnit=\"kos\" iAmount=\"" + aItem[1] + "\" iValue=\"2\" iOutputTaxPercent=\"22\" iTotal=\"" + aItem[2] + "\"/>";
        return m_pMain.Send("<AddDocument iComputer=\"1\" iType=\"3\" iStatus=\"3\" sDocument=\"" + sDocument + "\" pCreated=\"" + DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-ddTHH:mm:ss") +
            "\" iCompany=\"1\" iOffice=\"1\" iPartner=\"" + sPartner + "\"><Partner iPartner=\"" + sPartner + "\" sTitle=\"" + sTitle + "\"/>" + sItems + "</AddDocument>")["Document"].GetAttribute("iSequence");
    }

    // Waits for the partner selector to list sTitle and makes that row the current one.
    static void ListedPartner(string sTitle)
    {
        // The row search is repeated until the selector has loaded the partner.
        MainSession.WaitFor(() => MainSession.Shown(CWndPartners.m_pInstance), "partner selector");
        DataGridView pPartners = CWndPartners.m_pInstance.m_pDataGrid;
        MainSession.WaitFor(() => MainSession.On(pPartners, () =>
        {
            foreach (DataGridViewRow pRow in pPartners.Rows)
                if (Convert.ToString(pRow.Cells["sTitle"].Value) == sTitle)
                {
                    pPartners.CurrentCell = pRow.Cells["sTitle"];
                    return true;
                }
            return false;
        }), "partner listed");
    }

    CWndAddPackingList OpenDialog()
    {
        m_pMain.OpenMenu("Cashier", "Fakt. dobav.");
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddPackingList.m_pInstance), "invoice dialog");
        CWndAddPackingList pForm = CWndAddPackingList.m_pInstance;
        // Company and office 1 are set on every opened dialog, so the tests only need to pick a
        // partner and notes.
        m_pMain.On(() => { pForm.m_pCompany.m_pValue = 1; pForm.m_pOffice.m_pValue = 1; return true; });
        return pForm;
    }

    [Fact]
    public void PackingListsAreInvoiced()
    {
        // The term value 1296000 is carried unchanged from this partner into the dialog and the
        // invoice.
        string sPartner = AddPartner("Kupec dobavnic", " iPaymentTerm=\"1296000\"");
        string sOther = AddPartner("Drug kupec dobavnic", "");
        string sPayment = m_pMain.Send("<AddPayment iType=\"6\" sTitle=\"ODLOŽENO D54\"/>")["Payment"].GetAttribute("iPayment");
        string sFirst = AddNote("DOB-54-1", sPartner, "Kupec dobavnic", new[] { "D541", "2", "4.88" }, new[] { "D542", "1", "2.44" });
        string sSecond = AddNote("DOB-54-2", sPartner, "Kupec dobavnic", new[] { "D543", "5", "12.2" });
        // A note of another partner, which must not be offered when Kupec dobavnic is chosen.
        AddNote("DOB-54-3", sOther, "Drug kupec dobavnic", new[] { "D544", "1", "2.44" });

        CWndAddPackingList pForm = OpenDialog();
        m_pMain.On(() => { pForm.m_pPayment.m_pValue = int.Parse(sPayment); return true; });
        // The search text is set and the box made active, so Return opens the partner selector
        // with that text.
        m_pMain.On(() => { pForm.m_pPartnerSearch.Text = "dobavnic"; pForm.ActiveControl = pForm.m_pPartnerSearch; return true; });
        Press(pForm, Keys.Return);
        ListedPartner("Kupec dobavnic");
        Press(CWndPartners.m_pInstance, Keys.Return);

        // the partner's two notes are offered; all chosen, their three items are listed
        MainSession.WaitFor(() => Rows(pForm.m_pDocuments) == 2, "the partner's delivery notes");
        // LinkAll chooses both offered notes; their 2 + 1 lines give the 3 items.
        m_pMain.On(() => { pForm.LinkAll(); return true; });
        MainSession.WaitFor(() => Rows(pForm.m_pItems) == 3, "their items");
        Assert.Equal(1296000, m_pMain.On(() => pForm.m_pPaymentTerm.m_iPaymentTerm));
        MainSession.SubmitShortcut(pForm, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "dialog closed");

        DataGridView pGrid = CPagePackingLists.m_pInstance.m_pDataGrid;
        // The list fills after the save, so the partner's row is polled for; its total must be
        // 4.88 + 2.44 + 12.2 = 19.52, shown with the title of the chosen payment.
        MainSession.WaitFor(() => MainSession.On(pGrid, () =>
        {
            foreach (DataGridViewRow pRow in pGrid.Rows)
                if (Convert.ToString(pRow.Cells["sPartner"].Value) == "Kupec dobavnic")
                    return (decimal)pRow.Cells["iTotal"].Value == 19.52m && Convert.ToString(pRow.Cells["sPaymentType"].Value) == "ODLOŽENO D54";
            return false;
        }), "invoice in the list");

        // the partner's name typed with Return in the page's partner box opens the partner
        // selector with it
        CPagePackingLists pPage = CPagePackingLists.m_pInstance;
        ModeTests.Keyboard.Type(pPage.m_pPartnerSearch, "kupec dobavnic");
        ListedPartner("Kupec dobavnic");
        Assert.Equal("kupec dobavnic", MainSession.On(CWndPartners.m_pInstance, () => CWndPartners.m_pInstance.m_pInput.Text.ToLower()));
        Press(CWndPartners.m_pInstance, Keys.Return);
        // The choice shows on the page as the partner's id and as the partner's title in the
        // search box.
        MainSession.WaitFor(() => m_pMain.On(() => sPartner.Equals(Convert.ToString(pPage.m_iPartner)) && pPage.m_pPartnerSearch.Text == "Kupec dobavnic"), "partner chosen");
        // Resets the page's partner so its filter does not stay set after the test.
        m_pMain.On(() => { pPage.m_iPartner = null; pPage.InitializePartner(); return true; });

        XmlElement pInvoice = m_pMain.Send("<GetDocuments iType=\"13\" iPartner=\"" + sPartner + "\"/>")["Document"];
        Assert.Equal(3, pInvoice.SelectNodes("Item").Count);
        Assert.Equal("1296000", pInvoice.GetAttribute("iPaymentTerm"));
        // The payment keeps its type 6 and carries the whole 19.52.
        Assert.Equal("6", pInvoice["Payment"].GetAttribute("iType"));
        Assert.Equal(19.52m, decimal.Parse(pInvoice["Payment"].GetAttribute("iValue"), CultureInfo.InvariantCulture));
        // The invoice has one PackingList child per note, in the order of the notes.
        Assert.Equal(new[] { "DOB-54-1", "DOB-54-2" }, new[] { ((XmlElement)pInvoice.SelectNodes("PackingList")[0]).GetAttribute("sDocument"), ((XmlElement)pInvoice.SelectNodes("PackingList")[1]).GetAttribute("sDocument") });
        foreach (string sNote in new[] { sFirst, sSecond })
        {
            XmlElement pNote = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sNote + "\"/>")["Document"];
            // Each note points back to the invoice through iPackingListsSequence and keeps its
            // items.
            Assert.Equal(pInvoice.GetAttribute("iSequence"), pNote.GetAttribute("iPackingListsSequence"));
            Assert.NotNull(pNote["Item"]);
        }

        // invoiced notes are not offered again
        pForm = OpenDialog();
        // With the same partner set directly, no notes are offered, because both are already
        // invoiced.
        m_pMain.On(() => { pForm.m_iPartner = int.Parse(sPartner); pForm.InitializePartner(); return true; });
        Assert.Equal(0, Rows(pForm.m_pDocuments));
        m_pMain.On(() => { pForm.Close(); return true; });
    }

    [Fact]
    public void InvoiceNeedsPartnerAndNotes()
    {
        string sPartner = AddPartner("Kupec brez dobavnic", "");
        CWndAddPackingList pForm = OpenDialog();
        // With no partner, F12 is refused first; with a partner that has no notes, the missing
        // notes are refused and the dialog stays open.
        Press(pForm, Keys.F12);
        Assert.Equal("Partner ni izbran.", MessageBox());
        m_pMain.On(() => { pForm.m_iPartner = int.Parse(sPartner); pForm.InitializePartner(); return true; });
        Press(pForm, Keys.F12);
        Assert.Equal("Dobavnice niso izbrane.", MessageBox());
        Assert.True(MainSession.Shown(pForm));
        m_pMain.On(() => { pForm.Close(); return true; });
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "dialog closed");
    }
}
