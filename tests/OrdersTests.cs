/*
 * Drives the orders page of the running application through MainSession. Each test stores an order
 * with the session's XML requests, opens the page and searches until that order is the current
 * row. It then clicks a menu action or the toolbar and checks the grid, the dialog or message box
 * that opens, and what the server returns afterwards. StoreOrder creates the shared company,
 * office, storage, item, partner and cashier once and keeps their ids in static fields. Menu
 * clicks and submits are posted with BeginInvoke, so the test thread stays free to wait for the
 * modal windows they open, which Box and WaitBox read and close.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Orders (Blagajna → Naročila): a stored order in the list, printed; a goods receipt made from it
// carries its items and source; its items open in the cash register; realising, storno and the
// checks of the menu actions.
[Collection("Main")]
public class OrdersTests : MainTests
{
    public OrdersTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Queues pAction on the control's thread with BeginInvoke and returns at once; a click or
    /// submit that opens a modal dialog or message box would otherwise keep the test from reaching
    /// the code that waits for it and closes it.
    /// </summary>
    static void Post(Control pControl, Action pAction)
    {
        pControl.BeginInvoke(pAction);
    }

    /// <summary>
    /// Sends an add request and reads the new id from the reply's child named sRow, from its
    /// attribute "i" + sRow; for example sRow "Region" reads the iRegion attribute of the Region
    /// element.
    /// </summary>
    string Add(string sCommand, string sRow)
    {
        return m_pMain.Send(sCommand)[sRow].GetAttribute("i" + sRow);
    }

    // The cell sCell of the row whose sDocument is sDocument (made current); null when there is none.
    static string Cell(CPageOrders pPage, string sDocument, string sCell)
    {
        // Only the first row with that sDocument counts; the row is made current because the menu
        // actions act on the current row.
        return MainSession.On(pPage.m_pDataGrid, () =>
        {
            foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["sDocument"].Value) == sDocument)
                {
                    pPage.m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
                    return Convert.ToString(pRow.Cells[sCell].Value);
                }
            return null;
        });
    }

    // The text of the open message box, which is closed; null when none is open.
    string Box(DialogResult eResult = DialogResult.OK)
    {
        // Finds a visible form of the WinForms MessageBoxForm type by its type name and reads its
        // text from the private msgbox_text field; setting DialogResult on the modal form is what
        // closes it with eResult.
        return m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name == "MessageBoxForm" && pForm.Visible)
                {
                    pForm.DialogResult = eResult;
                    return pForm.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pForm) as string;
                }
            return null;
        });
    }

    string WaitBox(string sWhat, DialogResult eResult = DialogResult.OK)
    {
        string sText = null;
        // Polls Box until a box is found; because Box closes the box in the same call that finds
        // it, the text returned belongs to the box just answered with eResult.
        MainSession.WaitFor(() => (sText = Box(eResult)) != null, sWhat);
        return sText;
    }

    /// <summary>
    /// Static because xUnit makes a new instance of the class for each test; the ids created by the
    /// first StoreOrder are reused by every later test of the class.
    /// </summary>
    static string m_sCompany, m_sOffice, m_sStorage, m_sCashier, m_sItem, m_sPartner;

    // A cashier of a euro region with its storage and cash payment (this workstation books on it),
    // an item and a customer; an order sDocument of 2 pieces of the item.
    string StoreOrder(string sDocument)
    {
        // The shared records are created only on the first call; later calls only add a new order.
        if (m_sCashier == null)
        {
            string sRegion = Add("<AddRegion sTitle=\"Regija naročil\" sCurrency=\"EUR\"/>", "Region");
            m_sCompany = Add("<AddCompany sTitle=\"Naročila d.o.o.\" sCountry=\"SI\"/>", "Company");
            m_sOffice = Add("<AddOffice sTitle=\"Poslovalnica naročil\" iCompany=\"" + m_sCompany + "\" iRegion=\"" + sRegion + "\"/>", "Office");
            m_sStorage = Add("<AddStorage sTitle=\"Skladišče naročil\" iOffice=\"" + m_sOffice + "\"/>", "Storage");
            m_sItem = Add("<AddItem sCipher=\"N53\" sTitle=\"Naročena torta\" sUnit=\"kos\" iValue=\"12.50\" iOutputTaxPercent=\"9.5\"/>", "Item");
            m_sPartner = Add("<AddPartner sTitle=\"Naročnik N\" sAddress=\"Cesta 5\" sCity=\"Bled\" sId=\"SI53530000\"/>", "Partner");
            m_sCashier = Add("<AddCashier sTitle=\"Blagajna naročil\" iCompany=\"" + m_sCompany + "\" iOffice=\"" + m_sOffice + "\"><Storage iStorage=\"" + m_sStorage + "\"/></AddCashier>", "Cashier");
            Add("<AddPayment sTitle=\"Gotovina N\" iType=\"0\" iRegion=\"" + sRegion + "\" bDefault=\"true\" bCashierVisible=\"true\"/>", "Payment");
            // The computer's current attributes are copied into the UpdateComputer request, so the
            // request carries the existing values together with the new BookingCashier child that
            // points this workstation at the new cashier.
            XmlElement pComputer = m_pMain.Send("<GetComputers iComputer=\"" + CManager.Computer + "\"/>")["Computer"];
            XmlDocument pDocument = new XmlDocument();
            XmlElement pUpdate = pDocument.CreateElement("UpdateComputer");
            foreach (XmlAttribute pAttribute in pComputer.Attributes)
                pUpdate.SetAttribute(pAttribute.Name, pAttribute.Value);
            pUpdate.AppendChild(pDocument.CreateElement("BookingCashier")).Attributes.Append(pDocument.CreateAttribute("iCashier")).Value = m_sCashier;
            m_pMain.Send(pUpdate.OuterXml);
        }
        // One minute before now, in the yyyy-MM-ddTHH:mm:ss form, so the created and serviced
        // times already lie in the past when the list is searched.
        string sNow = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-ddTHH:mm:ss");
        // The totals follow from the single item line: 2 pieces at 12.5 give iTotal 25, and 25 /
        // 1.095 for the 9.5 % output tax gives the nett 22.83. The returned iSequence is what
        // later requests use to find the order and the documents made from it.
        return m_pMain.Send("<AddDocument iComputer=\"1\" iType=\"27\" iStatus=\"3\" sDocument=\"" + sDocument + "\" pCreated=\"" + sNow + "\" pServiced=\"" + sNow +
            "\" iCashier=\"" + m_sCashier + "\" iCompany=\"" + m_sCompany + "\" iOffice=\"" + m_sOffice + "\" iStorage=\"" + m_sStorage + "\" iPartner=\"" + m_sPartner + "\" iTotal=\"25\" iTotalNett=\"22.83\">" +
            "<Partner iPartner=\"" + m_sPartner + "\" sTitle=\"Naročnik N\"/>" +
            "<Item iItem=\"" + m_sItem + "\" sCipher=\"N53\" sTitle=\"Naročena torta\" sUnit=\"kos\" iAmount=\"2\" iOriginalValue=\"12.5\" iValue=\"12.5\" iOutputTaxPercent=\"9.5\" iTotal=\"25\"/></AddDocument>")["Document"].GetAttribute("iSequence");
    }

    // The orders page, searched (F5) until the order sDocument is the current row.
    CPageOrders Open(string sDocument)
    {
        // Assert.IsType both checks that the menu opened the orders page and returns it typed as
        // CPageOrders.
        CPageOrders pPage = Assert.IsType<CPageOrders>(m_pMain.OpenMenu("Cashier", "Naročila"));
        m_pMain.Key(Keys.F5);
        MainSession.WaitFor(() => Cell(pPage, sDocument, "sDocument") == sDocument, "order in the list");
        return pPage;
    }

    void Menu(CPageOrders pPage, string sItem)
    {
        // Posted, since several of these menu items open a message box or dialog that the test
        // must then wait for.
        Post(pPage, () => pPage.m_pMenu.Items[sItem].PerformClick());
    }

    [Fact]
    public void StoredOrderIsListedAndPrinted()
    {
        StoreOrder("N53-1");
        CPageOrders pPage = Open("N53-1");
        Assert.Equal("Naročnik N", Cell(pPage, "N53-1", "sPartnerTitle"));
        Assert.Equal("25", Cell(pPage, "N53-1", "iTotal"));
        // The grid cell holds a bool, so Convert.ToString gives "False" or "True", unlike the
        // lowercase "true" in the server's XML replies.
        Assert.Equal("False", Cell(pPage, "N53-1", "bRealized"));

        // Print: the list in the print preview
        m_pMain.Toolbar("Print");
        CWndPrintPreview pWnd = null;
        MainSession.WaitFor(() => MainSession.Shown(pWnd = CWndPrintPreview.m_pInstance), "print preview");
        // The preview's private callback is called directly with its private data; this gives the
        // HTML the preview would show, so the test can search its text.
        string sHtml = MainSession.On(pWnd, () =>
        {
            BindingFlags eFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pWnd);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pWnd)).ToString();
        });
        Assert.Contains("N53-1", sHtml);
        Assert.Contains("Naročnik N", sHtml);
        // Escape closes the preview, and the wait makes sure it is gone before the next test.
        MainSession.SubmitShortcut(pWnd, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(CWndPrintPreview.m_pInstance), "print preview closed");
    }

    [Fact]
    public void ReceiptMadeFromOrderStoresItsItemsAndSource()
    {
        string sSequence = StoreOrder("N53-2");
        CPageOrders pPage = Open("N53-2");
        // The dialog object is taken before the menu click, so the wait and the later field
        // changes act on the instance the click is expected to show.
        CWndAddAcceptance pDialog = CWndAddAcceptance.Instance;
        Menu(pPage, "CreateAcceptance");
        MainSession.WaitFor(() => MainSession.Shown(pDialog), "receipt dialog");
        // Loading the order's items must put exactly one row into the receipt, matching the
        // order's single item line.
        Post(pDialog, () => pDialog.m_pLoadItems.RaiseSubmit());
        MainSession.WaitFor(() => m_pMain.On(() => pDialog.m_pDataGrid.Rows.Count) == 1, "ordered item in the receipt");
        // Company, office, storage and partner are set straight on the dialog's fields and
        // InitializePartner is called, so the receipt can be saved without going through the
        // selectors.
        m_pMain.On(() =>
        {
            pDialog.m_pCompany.m_pValue = int.Parse(m_sCompany);
            pDialog.m_pOffice.m_pValue = int.Parse(m_sOffice);
            pDialog.m_pStorage.m_pValue = int.Parse(m_sStorage);
            pDialog.m_iPartner = int.Parse(m_sPartner);
            pDialog.InitializePartner();
            return true;
        });
        // F12 saves the receipt and closes the dialog.
        Post(pDialog, () => pDialog.ForceOnKeyDown(new KeyEventArgs(Keys.F12)));
        MainSession.WaitFor(() => !MainSession.Shown(pDialog), "receipt dialog closed");
        // Clears the source fields that the order left on the dialog object, so they do not stay
        // on it for later tests.
        m_pMain.On(() => { pDialog.m_iSourceComputer = null; pDialog.m_iSourceSequence = null; return true; });

        // The receipt is looked up as a type 2 document by the order's sequence; iSourceComputer
        // is "1" because the order was stored with iComputer 1.
        XmlElement pReceipt = m_pMain.Send("<GetDocuments iType=\"2\" iSourceSequence=\"" + sSequence + "\"/>")["Document"];
        Assert.NotNull(pReceipt);
        Assert.Equal("1", pReceipt.GetAttribute("iSourceComputer"));
        Assert.Equal("N53-2", pReceipt.GetAttribute("sSourceDocument"));
        Assert.Equal(m_sItem, pReceipt["Item"].GetAttribute("iItem"));
        Assert.Equal("2", pReceipt["Item"].GetAttribute("iAmount"));
    }

    [Fact]
    public void OrderOpensInTheCashRegister()
    {
        StoreOrder("N53-3");
        CPageOrders pPage = Open("N53-3");
        CPageCashier pCashier = CWndManager.Instance.m_pPageCashier;
        Menu(pPage, "OpenCashier");
        // The wait needs both conditions, because the tab switch alone does not show that this
        // order has been loaded into the cash register.
        MainSession.WaitFor(() => m_pMain.On(() => CWndManager.Instance.m_pTabControl.SelectedPage == pCashier && pCashier.m_sSourceDocument == "N53-3"), "order in the cash register");
        string[] aRow = m_pMain.On(() =>
        {
            // The order's line is found by cipher N53; its amount must be the order's 2 pieces and
            // the cash register's partner must be the order's customer. The result is null when
            // the line is missing, which fails the NotNull check.
            foreach (DataGridViewRow pRow in pCashier.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["sCipher"].Value) == "N53")
                    return new[] { Convert.ToString(pRow.Cells["iAmount"].Value), Convert.ToString(pCashier.m_pXmlPartner != null ? pCashier.m_pXmlPartner.GetAttribute("sTitle") : null) };
            return null;
        });
        Assert.NotNull(aRow);
        // Parsed as a decimal so the check does not depend on how the grid formats the amount 2.
        Assert.Equal(2m, decimal.Parse(aRow[0]));
        Assert.Equal("Naročnik N", aRow[1]);
        m_pMain.On(() => pCashier.OpenDocument(int.Parse(m_sCashier), 1, true, false));
    }

    [Fact]
    public void RealisedOrderAndStornoAreChecked()
    {
        string sSequence = StoreOrder("N53-4");
        CPageOrders pPage = Open("N53-4");

        // a date of realisation only for a realised order
        Menu(pPage, "RealizedDate");
        // Asking for the date of realisation before the order is realised must be refused with
        // this message.
        Assert.Equal("Naročilo ni realizirano.", WaitBox("not realised error"));

        Menu(pPage, "Realized");
        MainSession.WaitFor(() => Cell(pPage, "N53-4", "bRealized") == "True", "realised order");
        // The realised flag must also be stored on the server, not only shown in the list.
        Assert.Equal("true", m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"].GetAttribute("bRealized"));

        // storno once; a second storno is refused
        Menu(pPage, "Storno");
        // Answering Yes to the question lets the storno go ahead.
        Assert.Equal("Ali želite stornirati dokument?", WaitBox("storno question", DialogResult.Yes));
        XmlElement pStorno = null;
        // The storno is stored as another type 27 document whose iSourceSequence is the order's,
        // with the order's total negated: 25 becomes -25.
        MainSession.WaitFor(() => (pStorno = m_pMain.Send("<GetDocuments iType=\"27\" iSourceSequence=\"" + sSequence + "\"/>")["Document"]) != null, "storno stored");
        Assert.Equal(-25m, decimal.Parse(pStorno.GetAttribute("iTotal"), System.Globalization.CultureInfo.InvariantCulture));
        // Called only for its side effect: it makes the order the current row again before the
        // second storno.
        Cell(pPage, "N53-4", "sDocument");
        Menu(pPage, "Storno");
        // A second storno of the same order is refused.
        Assert.Equal("Dokument je že storniran.", WaitBox("second storno error"));
    }

    [Fact]
    public void DocumentsAreChosenInCWndDocuments()
    {
        StoreOrder("N53-5");
        // A separate partner, so the window lists only N53-6 and N53-7 and not N53-5 of the shared
        // customer.
        string sPartner = Add("<AddPartner sTitle=\"Naročnik W\"/>", "Partner");
        string sNow = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-ddTHH:mm:ss");
        foreach (string sDocument in new[] { "N53-6", "N53-7" })
            m_pMain.Send("<AddDocument iComputer=\"1\" iType=\"27\" iStatus=\"3\" sDocument=\"" + sDocument + "\" pCreated=\"" + sNow + "\" iPartner=\"" + sPartner + "\" iTotal=\"10\"><Partner iPartner=\"" + sPartner + "\" sTitle=\"Naročnik W\"/></AddDocument>");

        // the orders of the partner, one of them to be chosen
        CWndDocuments pWindow = m_pMain.On(() => CWndDocuments.Instance);
        // Before it is shown, the window is limited to type 27 documents of that partner and to
        // choosing a single document.
        m_pMain.On(() =>
        {
            pWindow.m_aDocumentTypes.Add(27);
            pWindow.m_iPartner = int.Parse(sPartner);
            pWindow.m_bDisallowMultipleDocuments = true;
            return true;
        });
        // ShowDialog is modal, so it is posted on the main window and the test goes on to wait for
        // it.
        Post(m_pMain.Window, () => pWindow.ShowDialog());
        MainSession.WaitFor(() => MainSession.Shown(pWindow) && m_pMain.On(() => pWindow.m_pDataGrid.Rows.Count) == 2, "the partner's two orders");

        // two are refused
        m_pMain.On(() => { pWindow.OnSubmit(pWindow.m_pSelectAll, EventArgs.Empty); return true; });
        // With both orders marked by select all, the submit must be refused with a message while
        // the window stays open.
        Post(pWindow, () => pWindow.m_pSubmit.RaiseSubmit());
        Assert.Equal("Izberete lahko samo en dokument.", WaitBox("one document error"));

        // Unselecting all first and then ticking bCollect on N53-7 alone leaves exactly one chosen
        // document.
        m_pMain.On(() =>
        {
            pWindow.OnSubmit(pWindow.m_pUnselectAll, EventArgs.Empty);
            foreach (DataGridViewRow pRow in pWindow.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["sDocument"].Value) == "N53-7")
                    pRow.Cells["bCollect"].Value = true;
            return true;
        });
        Post(pWindow, () => pWindow.m_pSubmit.RaiseSubmit());
        MainSession.WaitFor(() => !MainSession.Shown(pWindow), "window closed");
        // The submit closes the window with OK, and m_aDocuments holds only the chosen order.
        Assert.Equal(DialogResult.OK, m_pMain.On(() => pWindow.DialogResult));
        Assert.Equal(new[] { "N53-7" }, m_pMain.On(() => pWindow.m_aDocuments.ConvertAll(p => p.m_sDocument).ToArray()));
    }
}
