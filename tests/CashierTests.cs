/*
 * Drives the cash register page through the shared main session: m_pMain.On runs code on the
 * window's thread and m_pMain.Send sends a command to the service and returns its reply. Page()
 * creates the cash register's data on the service once, ties this workstation to that cashier,
 * then opens the page on a new receipt. The other helpers act as the cashier does. Type edits the
 * basket grid, Finish queues F12, Payment waits for the payment window and Pay fills it, and
 * MessageBox and Choose handle the dialogs that follow. Most tests end by closing the receipt
 * preview with Escape and reading back the last stored document with GetDocuments.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The cash register (Blagajna → Blagajna): items are entered by cipher, F12 opens the payment
// window, its F12 stores the receipt on the service and prints it; an empty basket and a short
// payment are refused.
[Collection("Main")]
public class CashierTests : MainTests
{
    public CashierTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Holds the cashier id returned by AddCashier. It is null until the first Page() call sets it,
    /// and it is static so later test instances reuse the same data instead of adding more.
    /// </summary>
    static string m_sCashier;
    /// <summary>
    /// Ids of the items K1 and S1. m_sItem1 becomes the item of the touch key.
    /// </summary>
    static string m_sItem1, m_sItem2;

    string Add(string sCommand, string sRow)
    {
        return m_pMain.Send(sCommand)[sRow].GetAttribute("i" + sRow);
    }

    // A cashier in an office of a euro region, with cash as its default payment and two items;
    // this workstation books on it.
    CPageCashier Page()
    {
        // Only the first call in a run creates the data; every later call just opens the page.
        if (m_sCashier == null)
        {
            string sRegion = Add("<AddRegion sTitle=\"Regija blagajne\" sCurrency=\"EUR\"/>", "Region");
            string sCompany = Add("<AddCompany sTitle=\"Trgovina d.o.o.\" sCountry=\"SI\"/>", "Company");
            string sOffice = Add("<AddOffice sTitle=\"Trgovina 1\" iCompany=\"" + sCompany + "\" iRegion=\"" + sRegion + "\"/>", "Office");
            string sStorage = Add("<AddStorage sTitle=\"Skladišče trgovine\" iOffice=\"" + sOffice + "\"/>", "Storage");
            // Prices 1.50 and 4.20 give the totals the tests check: two K1 and one S1 make 2 ×
            // 1.50 + 4.20 = 7.20.
            m_sItem1 = Add("<AddItem sCipher=\"K1\" sTitle=\"Kava\" sUnit=\"kos\" iValue=\"1.50\" iOutputTaxPercent=\"22\"/>", "Item");
            m_sItem2 = Add("<AddItem sCipher=\"S1\" sTitle=\"Sendvič\" sUnit=\"kos\" iValue=\"4.20\" iOutputTaxPercent=\"9.5\"/>", "Item");
            // One key at row 0, column 0 puts item K1 with amount 2 in the basket.
            // TouchKeyPutsItsItemAndAmountInTheBasket finds it by its title "2x Kava" and expects
            // 2 × 1.50 = 3.00.
            string sTouchKeyboard = Add("<AddTouchKeyboard sTitle=\"Bar\" iRows=\"1\" iColumns=\"2\"><Key iRow=\"0\" iColumn=\"0\" iKeyType=\"1\" iItem=\"" + m_sItem1 + "\" iAmount=\"2\" sTitle=\"2x Kava\"/></AddTouchKeyboard>", "TouchKeyboard");
            m_sCashier = Add("<AddCashier sTitle=\"Blagajna 1\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\" iTouchKeyboard=\"" + sTouchKeyboard + "\"><Storage iStorage=\"" + sStorage + "\"/></AddCashier>", "Cashier");
            // Gotovina is the default payment and Kartica the second one. The short-payment test
            // expects the rest to be paid with Kartica in the payment grid's new row.
            Add("<AddPayment sTitle=\"Gotovina\" iType=\"0\" iRegion=\"" + sRegion + "\" bDefault=\"true\" bCashierVisible=\"true\"/>", "Payment");
            Add("<AddPayment sTitle=\"Kartica\" iType=\"7\" iRegion=\"" + sRegion + "\" bCashierVisible=\"true\"/>", "Payment");
            // Copies every attribute of this workstation's record into UpdateComputer, so the
            // command repeats the current values and adds only a BookingCashier child naming the
            // cashier.
            XmlElement pComputer = m_pMain.Send("<GetComputers iComputer=\"" + CManager.Computer + "\"/>")["Computer"];
            XmlDocument pDocument = new XmlDocument();
            XmlElement pUpdate = pDocument.CreateElement("UpdateComputer");
            foreach (XmlAttribute pAttribute in pComputer.Attributes)
                pUpdate.SetAttribute(pAttribute.Name, pAttribute.Value);
            // AppendChild returns the new BookingCashier element and Attributes.Append returns the
            // new attribute, so the chain sets iCashier in one statement.
            pUpdate.AppendChild(pDocument.CreateElement("BookingCashier")).Attributes.Append(pDocument.CreateAttribute("iCashier")).Value = m_sCashier;
            m_pMain.Send(pUpdate.OuterXml);
        }
        CPageCashier pPage = Assert.IsType<CPageCashier>(m_pMain.OpenMenu("Cashier", "Blagajna"));
        // Waits until the page has its cashier's XML and at least one grid row, which Type needs
        // to find the last row.
        MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pXmlCashier != null && pPage.m_pDataGrid.Rows.Count > 0), "cash register loaded");
        // Each test starts with a new receipt.
        m_pMain.On(() => pPage.OpenDocument(int.Parse(m_sCashier), 1, true, false));
        // The caller gets a page with an empty receipt, because OpenDocument was called above.
        return pPage;
    }

    // Types a cipher (or an amount) into the basket's last row as the cashier does.
    void Type(CPageCashier pPage, string sColumn, string sText)
    {
        m_pMain.On(() =>
        {
            // A cipher goes in the last row, where new items are entered. Any other column goes in
            // the row before it, which is the item just entered. So Type(pPage, "iAmount", "2")
            // right after "K1" sets the amount of K1.
            DataGridViewRow pRow = sColumn == "sCipher" ? pPage.m_pDataGrid.Rows[pPage.m_pDataGrid.Rows.Count - 1] : pPage.m_pDataGrid.Rows[pPage.m_pDataGrid.Rows.Count - 2];
            pPage.m_pDataGrid.CurrentCell = pRow.Cells[sColumn];
            // BeginEdit(true) selects the cell's text, so the assigned Text replaces it. EndEdit
            // commits the value as if the cashier left the cell.
            pPage.m_pDataGrid.BeginEdit(true);
            pPage.m_pDataGrid.EditingControl.Text = sText;
            return pPage.m_pDataGrid.EndEdit();
        });
    }

    void Finish(CWindow pWindow)
    {
        // Queued with BeginInvoke, so the test thread does not wait for F12's handling and can go
        // on to wait for the window or message box that F12 opens.
        pWindow.BeginInvoke((Action)(() => pWindow.ForceOnKeyUp(new KeyEventArgs(Keys.F12))));
    }

    // The text of the message box shown; pWhileShown runs before it is closed.
    string MessageBox(Action pWhileShown = null)
    {
        // Polls the open forms on the window's thread until a visible form of type MessageBoxForm
        // appears.
        Form pBox = null;
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form p in Application.OpenForms)
                if (p.GetType().Name == "MessageBoxForm" && p.Visible)
                    return p;
            return (Form)null;
        })) != null, "message box");
        // pWhileShown runs while the box is still open, so it can check state that holds only
        // during the message.
        if (pWhileShown != null)
            pWhileShown();
        return m_pMain.On(() =>
        {
            // Reads the text from the box's private msgbox_text field. Setting DialogResult then
            // closes the box as if OK had been pressed.
            string sText = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pBox) as string;
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    CWndPayment Payment()
    {
        // Returns the window's single instance once it is shown. Calling this before F12 has
        // opened the window would only wait.
        MainSession.WaitFor(() => MainSession.Shown(CWndPayment.m_pInstance), "payment window");
        return CWndPayment.m_pInstance;
    }

    void Pay(CWndPayment pPayment, string sAmount)
    {
        m_pMain.On(() =>
        {
            // Row 0 holds the proposed default payment, and its amount is replaced with sAmount.
            // F12 on the payment window then completes the sale.
            pPayment.m_pDataGrid.CurrentCell = pPayment.m_pDataGrid.Rows[0].Cells["iAmount"];
            pPayment.m_pDataGrid.BeginEdit(true);
            pPayment.m_pDataGrid.EditingControl.Text = sAmount;
            return pPayment.m_pDataGrid.EndEdit();
        });
        Finish(pPayment);
    }

    // The control is shown whole in the form's client area, large enough to be clicked.
    internal static bool Inside(Form pForm, Control pControl)
    {
        return MainSession.On(pForm, () =>
        {
            // The control's client rectangle is mapped to the screen and back into the form's
            // client coordinates. It must be visible, wider and taller than 10 px and wholly
            // inside the client area. For example, a 120×40 button at (500, 300) in a 640×480
            // client ends at x 620 and passes; at (560, 300) it would end at 680 and fail.
            System.Drawing.Rectangle pBounds = pForm.RectangleToClient(pControl.RectangleToScreen(pControl.ClientRectangle));
            return pControl.Visible && pBounds.Width > 10 && pBounds.Height > 10 && pForm.ClientRectangle.Contains(pBounds);
        });
    }

    [Fact]
    public void SaleOfTwoItemsPaidInCashIsStoredAndPrinted()
    {
        CPageCashier pPage = Page();
        Type(pPage, "sCipher", "K1");
        Type(pPage, "iAmount", "2");
        Type(pPage, "sCipher", "S1");
        // K1 with amount 2 is 3.00 and S1 with its proposed amount is 4.20, together 7.20.
        Assert.Equal(7.20m, m_pMain.On(() => (decimal)pPage.m_pTotal.m_pValue));

        Finish(m_pMain.Window);
        CWndPayment pPayment = Payment();
        // The window's markup lays out the payments, the keypad, the buttons and the amounts in it.
        foreach (Control pControl in m_pMain.On(() => new Control[] { pPayment.m_pDataGrid, pPayment.m_pLayout["pNumericKeypadContainer"].Controls[0], pPayment.m_pFinish, pPayment.m_pNotice, pPayment.m_pLayout["pPayback"].Label }))
            Assert.True(Inside(pPayment, pControl), pControl.GetType().Name + " " + pControl.Text + " in the payment window");
        // Paying 10 in cash leaves 10 − 7.20 = 2.80 to give back, which is checked below.
        Pay(pPayment, "10");

        CWndPrintPreview pPreview = null;
        MainSession.WaitFor(() => MainSession.Shown(pPreview = CWndPrintPreview.m_pInstance), "receipt preview");
        // Calls the preview's private callback with its private data on the preview's thread, and
        // takes the result's text as the receipt's content.
        string sReceipt = MainSession.On(pPreview, () =>
        {
            BindingFlags eFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pPreview);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pPreview)).ToString();
        });
        Assert.Contains("Kava", sReceipt);
        Assert.Contains("Sendvič", sReceipt);
        pPreview.BeginInvoke((Action)(() => pPreview.ForceOnKeyDown(new KeyEventArgs(Keys.Escape))));
        MainSession.WaitFor(() => !MainSession.Shown(pPreview), "receipt preview closed");

        // GetDocuments lists the cashier's receipts; the last one is taken as the receipt this
        // sale stored.
        XmlNodeList aDocuments = m_pMain.Send("<GetDocuments iType=\"1\" iCashier=\"" + m_sCashier + "\"/>").SelectNodes("Document");
        XmlElement pDocument = (XmlElement)aDocuments[aDocuments.Count - 1];
        // TrimEnd('0') makes "7.20" or "7.2000" compare as "7.2".
        Assert.Equal("7.2", pDocument.GetAttribute("iTotal").TrimEnd('0'));
        Assert.Equal("2.8", pDocument.GetAttribute("iPayback").TrimEnd('0'));
        Assert.Equal(2, pDocument.SelectNodes("Item").Count);
        // The stored payment is 7.2, the total, not the 10 given; the 2.8 difference is the
        // payback.
        Assert.Equal("7.2", ((XmlElement)pDocument.SelectSingleNode("Payment")).GetAttribute("iValue").TrimEnd('0'));
        Assert.Equal("Gotovina", ((XmlElement)pDocument.SelectSingleNode("Payment")).GetAttribute("sTitle"));
        Assert.Equal(2.8m, pPayment.m_iPayback);
        // A new, empty receipt waits for the next customer.
        Assert.True(m_pMain.On(() => pPage.TableIsEmpty()));
    }

    [Fact]
    public void KeypadTypesTheAmountAndItsKeysShowWhole()
    {
        CPageCashier pPage = Page();
        Type(pPage, "sCipher", "S1");
        Finish(m_pMain.Window);
        CWndPayment pPayment = Payment();
        // The keypad is the first control in the layout cell pNumericKeypadContainer.
        Control pKeypad = m_pMain.On(() => pPayment.m_pLayout["pNumericKeypadContainer"].Controls[0]);
        // Every key and button of the right column shows each word of its label whole.
        foreach (Control pControl in m_pMain.On(() =>
        {
            // Collects every keypad key and each right-column button that is visible. Each word of
            // a label is measured without padding and must fit with 8 px to spare, and the font
            // must fit the height. A 60 px word fits a 70 px key, but a 64 px word does not, since
            // 64 + 8 = 72.
            System.Collections.Generic.List<Control> aControls = new System.Collections.Generic.List<Control>();
            foreach (Control pKey in pKeypad.Controls)
                aControls.Add(pKey);
            foreach (string sCell in new[] { "pFinish", "pCashDrawer", "pDiscount", "pSourceDocument", "pNotice" })
                if (pPayment.m_pLayout[sCell].Controls[0].Visible)
                    aControls.Add(pPayment.m_pLayout[sCell].Controls[0]);
            return aControls;
        }))
            foreach (string sWord in pControl.Text.Split(' '))
                Assert.True(m_pMain.On(() => TextRenderer.MeasureText(sWord, pControl.Font, System.Drawing.Size.Empty, TextFormatFlags.NoPadding).Width + 8 <= pControl.Width && pControl.Font.Height <= pControl.Height), "\"" + sWord + "\" whole on its " + pControl.Width + " px key");

        // The proposed 4.20 is in the amount being edited; the keypad's 1 and 0 replace it, as typed keys do, and OK ends the sale.
        MainSession.WaitFor(() => m_pMain.On(() => pPayment.m_pDataGrid.IsCurrentCellInEditMode && pPayment.m_pDataGrid.EditingControl.ContainsFocus), "amount edited");
        // Finds a keypad key by its text, or null if no key has it.
        Func<string, Control> pKeyOf = sTitle => m_pMain.On(() => { foreach (Control pKey in pKeypad.Controls) if (pKey.Text == sTitle) return pKey; return null; });
        // The proposed 4.20 is selected in the editor, so "1" replaces it and "0" then appends,
        // giving "10". The payback is 10 − 4.20 = 5.80.
        ModeTests.Keyboard.Click(pKeyOf("1"));
        MainSession.WaitFor(() => m_pMain.On(() => pPayment.m_pDataGrid.EditingControl.Text == "1"), "1 typed");
        ModeTests.Keyboard.Click(pKeyOf("0"));
        MainSession.WaitFor(() => m_pMain.On(() => pPayment.m_pDataGrid.EditingControl.Text == "10"), "10 typed");
        ModeTests.Keyboard.Click(pKeyOf("OK"));
        MainSession.WaitFor(() => MainSession.Shown(CWndPrintPreview.m_pInstance), "receipt preview");
        CWndPrintPreview.m_pInstance.BeginInvoke((Action)(() => CWndPrintPreview.m_pInstance.ForceOnKeyDown(new KeyEventArgs(Keys.Escape))));
        MainSession.WaitFor(() => !MainSession.Shown(CWndPrintPreview.m_pInstance), "receipt preview closed");
        XmlNodeList aDocuments = m_pMain.Send("<GetDocuments iType=\"1\" iCashier=\"" + m_sCashier + "\"/>").SelectNodes("Document");
        Assert.Equal("10", ((XmlElement)aDocuments[aDocuments.Count - 1]).GetAttribute("iPayment"));
        Assert.Equal("5.8", ((XmlElement)aDocuments[aDocuments.Count - 1]).GetAttribute("iPayback").TrimEnd('0'));
    }

    [Fact]
    public void ChosenReceiptPrinterStaysWhenThePageIsSelectedAgain()
    {
        // Adds a raw printer to the options and rebuilds the printer list before Page(), so the
        // page's printer box can offer it.
        m_pMain.On(() =>
        {
            XmlElement pPrinter = COptions.m_pOptions.CreateElement("Printer");
            pPrinter.SetAttribute("sTitle", "Blagajniški tiskalnik");
            pPrinter.SetAttribute("sType", "Raw");
            pPrinter.SetAttribute("bEnabled", "true");
            COptions.m_pOptions["Options"]["Printers"].AppendChild(pPrinter);
            CHtmlPrinters.Instance.InitializePrinters();
            return true;
        });
        CPageCashier pPage = Page();
        try
        {
            m_pMain.On(() =>
            {
                // Selects the item by its text; m_pValue then reads the chosen printer.
                foreach (CComboBoxItem pItem in pPage.m_pPrinter.Items)
                    if (pItem.ToString() == "Blagajniški tiskalnik")
                        pPage.m_pPrinter.SelectedItem = pItem;
                return true;
            });
            object pChosen = m_pMain.On(() => pPage.m_pPrinter.m_pValue);
            Assert.NotNull(pChosen);
            // Opens another page and then the cash register again. Assert.Same checks that the
            // same printer object is still chosen, not a reloaded one.
            Assert.IsType<CPageCashDrawer>(m_pMain.OpenMenu("Settings", "Predalnik"));
            pPage = Page();
            Assert.Same(pChosen, m_pMain.On(() => pPage.m_pPrinter.m_pValue));
        }
        finally
        {
            // Clears the choice even when an assertion fails, so later tests start with no receipt
            // printer chosen.
            m_pMain.On(() => pPage.m_pPrinter.m_pValue = null);
        }
    }

    // Chooses the row titled sTitle in a selector's grid and confirms it with Return.
    void Choose(CWindow pSelector, DataGridView pGrid, string sTitle, string sWhat)
    {
        // The row is made current inside the wait, so the selection happens as soon as the grid
        // lists the title, even if its rows load later.
        MainSession.WaitFor(() => MainSession.Shown(pSelector) && MainSession.On(pGrid, () =>
        {
            foreach (DataGridViewRow pRow in pGrid.Rows)
                if (Convert.ToString(pRow.Cells["sTitle"].Value) == sTitle)
                {
                    pGrid.CurrentCell = pRow.Cells["sTitle"];
                    return true;
                }
            return false;
        }), sWhat + " lists " + sTitle);
        // Return confirms the current row; the wait then makes sure the selector has closed before
        // the test goes on.
        pSelector.BeginInvoke((Action)(() => pSelector.ForceOnKeyDown(new KeyEventArgs(Keys.Return))));
        MainSession.WaitFor(() => !MainSession.Shown(pSelector), sWhat + " closed");
    }

    [Fact]
    public void SaleToAPartnersCostCentre()
    {
        // A new partner with one cost centre. Choosing the partner below makes the cost-centre
        // selector follow.
        string sPartner = Add("<AddPartner sTitle=\"Podjetje kupec\" sCity=\"Celje\"/>", "Partner");
        string sCostCenter = Add("<AddPartnersCostCenter iPartner=\"" + sPartner + "\" sCipher=\"SM2\" sTitle=\"Skladišče Celje\"/>", "PartnersCostCenter");
        CPageCashier pPage = Page();
        // Submitting the page's partner control opens the partner selector; it is queued so the
        // test can wait for the selector.
        pPage.BeginInvoke((Action)(() => pPage.OnSubmit(pPage.m_pPartner, EventArgs.Empty)));
        MainSession.WaitFor(() => MainSession.Shown(CWndPartners.m_pInstance), "partner selector");
        Choose(CWndPartners.m_pInstance, CWndPartners.m_pInstance.m_pDataGrid, "Podjetje kupec", "partner selector");
        MainSession.WaitFor(() => MainSession.Shown(CWndPartnersCostCenters.m_pInstance), "cost centres");
        Choose(CWndPartnersCostCenters.m_pInstance, CWndPartnersCostCenters.m_pInstance.m_pDataGrid, "Skladišče Celje", "cost centres");
        Type(pPage, "sCipher", "K1");
        Finish(m_pMain.Window);
        // Pays 1.50, the price of K1.
        Pay(Payment(), "1.50");
        MainSession.WaitFor(() => MainSession.Shown(CWndPrintPreview.m_pInstance), "receipt preview");
        CWndPrintPreview.m_pInstance.BeginInvoke((Action)(() => CWndPrintPreview.m_pInstance.ForceOnKeyDown(new KeyEventArgs(Keys.Escape))));
        MainSession.WaitFor(() => !MainSession.Shown(CWndPrintPreview.m_pInstance), "receipt preview closed");

        // The partner was just created by this test, so its first document is the receipt just
        // stored.
        XmlElement pDocument = m_pMain.Send("<GetDocuments iType=\"1\" iPartner=\"" + sPartner + "\"/>")["Document"];
        Assert.Equal(sCostCenter, pDocument.GetAttribute("iPartnersCostCenter"));
    }

    // A search typed in a selector whose reload the service refuses (the session has run out):
    // the error is shown once, with the search timer off, and not again on every tick.
    void SearchIsRefused(Form pSelector, CTextBox pInput, Timer pTimer)
    {
        // Saves the session id and swaps in "expired", so the reload that the typed "x" starts is
        // refused. finally restores the id even if an assertion fails.
        string sSession = m_pMain.On(() => CManager.m_pSession.m_sSession);
        try
        {
            m_pMain.On(() => { CManager.m_pSession.m_sSession = "expired"; pInput.m_pValue = "x"; return true; });
            // The timer is checked while the message is still open, which is the only time it
            // shows whether the timer was stopped for the error.
            Assert.Equal("Seja ni veljavna. Prijavite se ponovno.", MessageBox(() => Assert.False(MainSession.On(pSelector, () => pTimer.Enabled), "search timer off while the error is shown")));
        }
        finally
        {
            m_pMain.On(() => CManager.m_pSession.m_sSession = sSession);
        }
        // Clears the search and waits for the timer to stop, so Choose finds the selector's full
        // list with the restored session.
        m_pMain.On(() => pInput.m_pValue = "");
        MainSession.WaitFor(() => !MainSession.On(pSelector, () => pTimer.Enabled), "search emptied");
    }

    [Fact]
    public void SelectorsReportARefusedSearchOnce()
    {
        string sPartner = Add("<AddPartner sTitle=\"Kupec iskanja\"/>", "Partner");
        Add("<AddPartnersCostCenter iPartner=\"" + sPartner + "\" sCipher=\"SM3\" sTitle=\"Skladišče iskanja\"/>", "PartnersCostCenter");
        CPageCashier pPage = Page();
        // The item is added after the page has opened; the item selector then has to find it on
        // the service.
        Add("<AddItem sCipher=\"ČI1\" sTitle=\"Čaj iskanja\" sUnit=\"kos\" iValue=\"1.20\" iOutputTaxPercent=\"22\"/>", "Item");

        // F1: the item selector
        Func<int> pTeas = () => m_pMain.On(() => pPage.m_pDataGrid.Rows.Cast<DataGridViewRow>().Count(r => Convert.ToString(r.Cells["sCipher"].Value) == "ČI1"));
        // Counts ČI1 rows before F1, so the check after Choose expects exactly one more.
        int iTeas = pTeas();
        m_pMain.Key(Keys.F1);
        MainSession.WaitFor(() => MainSession.Shown(CWndItems.m_pInstance), "item selector");
        CWndItems pItems = CWndItems.m_pInstance;
        SearchIsRefused(pItems, pItems.m_pInput, pItems.m_pTimer);
        Choose(pItems, pItems.m_pDataGrid, "Čaj iskanja", "item selector");
        MainSession.WaitFor(() => pTeas() == iTeas + 1, "chosen item in the basket");

        // The same refusal is checked in the partner selector and then in the cost-centre selector
        // that follows it.
        pPage.BeginInvoke((Action)(() => pPage.OnSubmit(pPage.m_pPartner, EventArgs.Empty)));
        MainSession.WaitFor(() => MainSession.Shown(CWndPartners.m_pInstance), "partner selector");
        CWndPartners pPartners = CWndPartners.m_pInstance;
        SearchIsRefused(pPartners, pPartners.m_pInput, pPartners.m_pTimer);
        Choose(pPartners, pPartners.m_pDataGrid, "Kupec iskanja", "partner selector");
        MainSession.WaitFor(() => MainSession.Shown(CWndPartnersCostCenters.m_pInstance), "cost centres");
        CWndPartnersCostCenters pCostCenters = CWndPartnersCostCenters.m_pInstance;
        SearchIsRefused(pCostCenters, pCostCenters.m_pInput, pCostCenters.m_pTimer);
        Choose(pCostCenters, pCostCenters.m_pDataGrid, "Skladišče iskanja", "cost centres");
    }

    [Fact]
    public void TouchKeyPutsItsItemAndAmountInTheBasket()
    {
        CPageCashier pPage = Page();
        m_pMain.On(() =>
        {
            // Searches every touch menu for the key at (0, 0) titled "2x Kava" and submits it. The
            // exception fails the test at once if no menu has it.
            foreach (CPageCashier.TTouchMenu pMenu in pPage.m_pTouchMenus.Values)
                if (pMenu.m_pTouchMenu.Keys(0, 0).Text == "2x Kava")
                {
                    pMenu.m_pTouchMenu.Keys(0, 0).RaiseSubmit();
                    return true;
                }
            throw new Exception("no touch key");
        });
        // Two K1 at 1.50 make 3.00, and the first basket row holds K1.
        MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pTotal.m_pValue as decimal? == 3.00m), "item of the touch key in the basket");
        Assert.Equal("K1", m_pMain.On(() => pPage.m_pDataGrid.Rows[0].Cells["sCipher"].Value as string));
    }

    [Fact]
    public void EmptyBasketAndShortPaymentAreRefused()
    {
        CPageCashier pPage = Page();
        // F12 on an empty basket shows a message instead of the payment window.
        Finish(m_pMain.Window);
        Assert.Equal("Dokument je prazen.", MessageBox());
        // After a message box the keys go to the window again.
        MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pDataGrid.ContainsFocus), "cash register focused");

        Type(pPage, "sCipher", "S1");
        Finish(m_pMain.Window);
        CWndPayment pPayment = Payment();
        // Paying 4 of 4.20 is refused, and the payment window stays open with its grid focused.
        Pay(pPayment, "4");
        Assert.Equal("Znesek plačila je manjši od zneska za plačilo.", MessageBox());
        Assert.True(MainSession.Shown(pPayment));
        MainSession.WaitFor(() => MainSession.On(pPayment, () => pPayment.m_pDataGrid.ContainsFocus), "payment window focused");

        // The rest is paid with the next payment method: the grid's new row proposes it.
        m_pMain.On(() =>
        {
            // Typing 1 in the grid's new row pays the rest with the next payment; 4 + 1 = 5 covers
            // the 4.20 total.
            pPayment.m_pDataGrid.CurrentCell = pPayment.m_pDataGrid.Rows[pPayment.m_pDataGrid.NewRowIndex].Cells["iAmount"];
            pPayment.m_pDataGrid.BeginEdit(true);
            pPayment.m_pDataGrid.EditingControl.Text = "1";
            return pPayment.m_pDataGrid.EndEdit();
        });
        Finish(pPayment);
        MainSession.WaitFor(() => MainSession.Shown(CWndPrintPreview.m_pInstance), "receipt preview");
        CWndPrintPreview.m_pInstance.BeginInvoke((Action)(() => CWndPrintPreview.m_pInstance.ForceOnKeyDown(new KeyEventArgs(Keys.Escape))));
        MainSession.WaitFor(() => !MainSession.Shown(CWndPrintPreview.m_pInstance), "receipt preview closed");
        XmlNodeList aDocuments = m_pMain.Send("<GetDocuments iType=\"1\" iCashier=\"" + m_sCashier + "\"/>").SelectNodes("Document");
        XmlNodeList aPayments = aDocuments[aDocuments.Count - 1].SelectNodes("Payment");
        // The cash payment is stored net of the 0.80 payback: 4 − 0.80 = 3.20, so it reads "3.2".
        // The card's "1.00" becomes "1." after TrimEnd('0') and "1" after TrimEnd('.').
        Assert.Equal(new[] { "Gotovina 3.2", "Kartica 1" }, new[] { ((XmlElement)aPayments[0]).GetAttribute("sTitle") + " " + ((XmlElement)aPayments[0]).GetAttribute("iValue").TrimEnd('0'), ((XmlElement)aPayments[1]).GetAttribute("sTitle") + " " + ((XmlElement)aPayments[1]).GetAttribute("iValue").TrimEnd('0').TrimEnd('.') });
    }
}
