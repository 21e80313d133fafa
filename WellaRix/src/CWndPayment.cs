/*
 * A payment window for the cash register page's document: a grid pairs payment methods with
 * amounts, and labels show what is paid and the change. OnLoad resets the grid to one row paying
 * the whole total. Amounts count while they are typed, and a new row proposes the next unused
 * method for what is left. F12, Finish and the keypad's Enter run FinishPayment, which checks the
 * rows, runs each method's outside step, and only then stores the paid sum, the change and the
 * drawer flag that GetPayments turns into Payment elements. Size and display options live in
 * Options/WndPayment, and one instance is kept statically.
 */
using System;
using System.Web;
using System.Collections;
using System.ComponentModel; // CancelEventArgs
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;

internal partial class CWndPayment : CWindow
{
    /// <summary>
    /// Builds the window once: size from the options, the layout, the payment grid with its first
    /// row, the keypad and the buttons, the loyalty checks for the customer, the menu and, for an
    /// advance proform, the prepayment buttons. OnLoad later resets the grid and the figures for
    /// each use.
    /// </summary>
    public CWndPayment() : base()
    {
        try
        {
            // A second construction returns before anything is built; only the object in
            // m_pInstance carries the layout and the grid.
            if (m_pInstance != null)
            {
                return;
            }

            // Stored first, so a call to Instance during the build finds this object instead of
            // starting another one.
            m_pInstance = this;

            this.AllowDrop = true;

            /////////
            /////////
            /////////

            XmlElement pSettings = COptions.m_pOptions["Options"]["WndPayment"];
            // Missing size attributes get defaults (757 by 465, not maximized), each saved as it
            // is added, so the SelectBool and SelectInt reads below always find a value.
            if (pSettings.HasAttribute("bMaximized") == false)
            {
                pSettings.SetAttribute("bMaximized", CXml.ObjToXml(false));
                COptions.SaveOptions();
            }
            if (pSettings.HasAttribute("iWidth") == false)
            {
                pSettings.SetAttribute("iWidth", CXml.ObjToXml(757));
                COptions.SaveOptions();
            }
            if (pSettings.HasAttribute("iHeight") == false)
            {
                pSettings.SetAttribute("iHeight", CXml.ObjToXml(465));
                COptions.SaveOptions();
            }

            bool bMaximized = COptions.m_pOptions.SelectBool("Options/WndPayment/@bMaximized");
            int iWidth = COptions.m_pOptions.SelectInt("Options/WndPayment/@iWidth");
            int iHeight = COptions.m_pOptions.SelectInt("Options/WndPayment/@iHeight");

            // Centres the stored size on the primary screen with integer halves. On a 1920 by 1080
            // screen, a 757 by 465 window lands at x = 1163 / 2 = 581 and y = 615 / 2 = 307.
            SetBounds((Screen.PrimaryScreen.Bounds.Width - iWidth) / 2, (Screen.PrimaryScreen.Bounds.Height - iHeight) / 2, iWidth, iHeight);

            this.StartPosition = FormStartPosition.CenterScreen;
            // A stored maximized state reopens the window maximized.
            this.WindowState = bMaximized == true ? FormWindowState.Maximized : FormWindowState.Normal;

            /////////
            /////////
            /////////

            this.BackColor = Color.White;

            // The page is taken from CWndManager here for the layout's texts and again in OnLoad,
            // so each use works with the page current at that time.
            m_pPageCashier = CWndManager.Instance.m_pPageCashier;

            CEventHandler.DoubleBuffered(this, true);

            this.Resize += OnResize;

            this.Load += OnLoad;

            this.FormClosing += OnClosing;

            this.Shown += OnShown;

            // KeyPreview lets the form see F12 even while a grid cell or a button has the focus.
            this.KeyPreview = true;
            this.KeyUp += OnKeyUp;

            this.ClientSize = new Size(757, 465);
            base.Text = CTranslator.Translate("WndPayment_4EF45A96", "Plačilo");

            // There is no fast payment by default. A caller sets m_iFastPayment before showing the
            // window, and OnClosing clears it again.
            m_iFastPayment = null;
            m_iPayment = 0;
            m_iPayback = 0;

            m_pLayout = new CPanel();

            // EUR and USD are shown as a translated word, and any other code as the code itself.
            // This word appears only in the change label's first text; RefreshPayment writes the
            // currency code afterwards.
            string sCurrency = CCashier.m_pCashier.m_pCurrency.m_pValueXml.GetAttribute("sCode");
            if (CDatabase.CmpString(sCurrency, "EUR") == 0)
            {
                sCurrency = CTranslator.Translate("WndPayment_4EF45AE7", "evro");
            }
            else if (CDatabase.CmpString(sCurrency, "USD") == 0)
            {
                sCurrency = CTranslator.Translate("WndPayment_4EF45AB1", "dolar");
            }

            // The markup is in CPanel's units: an em of the design is the height of the window's
            // font, in pixels. The side cells of the payments (keypad over the buttons) are a
            // nested table, and rows that share the height are given in percent. The side column's
            // em is the height of the markup's own font, so its keys and buttons show their labels.
            int iEm = this.Font.Height;
            string sLine = (int)(1.1 * iEm) + "px";
            string sMargin = (int)(3.5 * iEm) + "px";
            string sColumn = (int)(4.5 * iEm) + "px";
            // A spacer row with the same five columns as the figures row, so the columns line up;
            // five of them go above and five below that row.
            string sEmptyRow = "  <tr height=\"" + sLine + "\"><td width=\"" + sMargin + "\">&#160;</td><td width=\"*\">&#160;</td><td width=\"" + sMargin + "\">&#160;</td><td width=\"" + sColumn + "\">&#160;</td><td width=\"" + sColumn + "\">&#160;</td></tr>";
            string sTitle = (int)(14 * iEm) + "px";
            string sAmount = (int)(9.2 * iEm) + "px";

            // The figures row nests three equal rows (total to pay, paid, change) at one and a
            // half times the default font. pPaymentAmount, pPayment and pPayback are the labels
            // that OnLoad and RefreshPayment rewrite. The total's spaces become non-breaking so it
            // stays on one line, and the description line's text depends on whether the page's
            // total is read-only. The side column is 4.2 heights of the enlarged font plus 5 px
            // for its left padding, so a height of 24 px gives 100 + 5 = 105 px.
            m_pLayout.Initialize(
                "<table color=\"Gainsboro\" style=\"border-color: Silver; border-width: 1px\">" +

                sEmptyRow + sEmptyRow + sEmptyRow + sEmptyRow + sEmptyRow +

                "  <tr height=\"50px\">" +
                "   <td width=\"" + sMargin + "\">&#160;</td>" +
                "   <td width=\"*\">" +
                "    <table><tr height=\"33%\"><td width=\"" + sTitle + "\"><font size=\"" + (CTranslator.DefaultFontSize() * 1.5f) + "pt\"><a margin=\"0px\">" + CXml.Escape(CTranslator.Translate("WndPayment_4EF456FD", "Znesek za plačilo:")) + "</a></font></td>" +
                "    <td width=\"" + sAmount + "\"><font size=\"" + (CTranslator.DefaultFontSize() * 1.5f) + "pt\"><a margin=\"0px\" id=\"pPaymentAmount\" horizontalalignment=\"right\">" + m_pPageCashier.m_pTotal.Text.Replace(" ", "&#160;") + "</a></font></td>" +
                "    <td width=\"*\"></td></tr>" +

                "    <tr height=\"33%\"><td width=\"" + sTitle + "\"><font size=\"" + (CTranslator.DefaultFontSize() * 1.5f) + "pt\"><a margin=\"0px\">" + CXml.Escape(CTranslator.Translate("WndPayment_4EF457BF", "Znesek plačila:")) + "</a></font></td>" +
                "    <td width=\"" + sAmount + "\"><font size=\"" + (CTranslator.DefaultFontSize() * 1.5f) + "pt\"><a margin=\"0px\" id=\"pPayment\" horizontalalignment=\"right\">0.00</a></font></td>" +
                "    <td width=\"*\"></td></tr>" +

                "    <tr height=\"33%\"><td width=\"" + sTitle + "\"><font size=\"" + (CTranslator.DefaultFontSize() * 1.5f) + "pt\"><a margin=\"0px\">" + CXml.Escape(CTranslator.Translate("WndPayment_4EF456C9", "Vračilo:")) + "</a></font></td>" +
                "    <td width=\"" + sAmount + "\"><font size=\"" + (CTranslator.DefaultFontSize() * 1.5f) + "pt\"><a margin=\"0px\" id=\"pPayback\" horizontalalignment=\"right\">0.00&#160;" + sCurrency + "</a></font></td>" +
                "    <td width=\"*\"></td></tr></table>" +
                "   </td>" +
                "   <td width=\"" + sMargin + "\">&#160;</td>" +
                "   <td width=\"" + sColumn + "\">&#160;</td>" +
                "   <td width=\"" + sColumn + "\">&#160;</td>" +
                "  </tr>" +

                sEmptyRow + sEmptyRow + sEmptyRow + sEmptyRow + sEmptyRow +

                "  <tr height=\"" + sLine + "\">" +
                "   <td width=\"" + sMargin + "\">&#160;</td>" +
                "   <td width=\"*\"><font size=\"" + (CTranslator.DefaultFontSize() * 1.5f) + "pt\"><a color=\"Blue\"><u>" + CXml.Escape(m_pPageCashier.m_pTotal.ReadOnly == true ? CTranslator.Translate("WndPayment_4EF45A69", "Opis vrste plačila") : CTranslator.Translate("WndPayment_4EF45B34", "Opis vrste plačila (kliknite tukaj za potrjevanje plačila in zaključitev)")) + "</u></a></font></td>" +
                "   <td width=\"" + sMargin + "\">&#160;</td>" +
                "   <td width=\"" + sColumn + "\">&#160;</td>" +
                "   <td width=\"" + sColumn + "\">&#160;</td>" +
                "  </tr>" +

                "  <tr height=\"*\" id=\"pBody\">" +
                "   <td width=\"*\" id=\"pPaymentsContainer\"></td>" +
                "   <td width=\"" + ((int)(4.2 * CTranslator.Font(CTranslator.DefaultFontSize() * 1.5f).Height) + 5) + "px\" style=\"padding-left: 5px\">" +
                "    <table>" +
                "     <tr height=\"50%\"><td width=\"*\" id=\"pNumericKeypadContainer\"></td></tr>" +
                "     <tr height=\"50%\" id=\"pRightColumn\"><td width=\"*\">" +
                "      <table>" +
                "       <tr height=\"20%\"><td width=\"*\" id=\"pFinish\"></td></tr>" +
                "       <tr height=\"20%\"><td width=\"*\" id=\"pCashDrawer\"></td></tr>" +
                "       <tr height=\"20%\"><td width=\"*\" id=\"pDiscount\"></td></tr>" +
                "       <tr height=\"20%\"><td width=\"*\" id=\"pSourceDocument\"></td></tr>" +
                "       <tr height=\"20%\"><td width=\"*\" id=\"pNotice\"></td></tr>" +
                "      </table>" +
                "     </td></tr>" +
                "    </table>" +
                "   </td>" +
                "  </tr>" +

                "  <tr height=\"" + (int)(0.33 * iEm) + "px\">" +
                "    <td width=\"*\"></td>" +
                "  </tr>" +

                "  <tr height=\"4px\">" +
                "    <td width=\"*\"></td>" +
                "  </tr>" +

                "</table>"
                );

            // The total-to-pay label is hidden; OnLoad still keeps its text current.
            m_pLayout["pPaymentAmount"].Hide();

            this.Controls.Add(m_pLayout);

            //////////////////////////////
            // Datagrid.
            //////////////////////////////

            m_pDataGrid = new CDataGridView();
            // Entering a cell starts editing at once, so a typed digit goes straight into the
            // amount.
            m_pDataGrid.EditMode = DataGridViewEditMode.EditOnEnter;

            m_pDataGrid.AllowDrop = true;

            m_pLayout["pPaymentsContainer"].Controls.Add(m_pDataGrid);

            m_pDataGrid.m_pBackgroundColorControl = this.m_pLayout["pBody"];

            // Column widths are set from measured text below, so the user can't resize columns or
            // rows.
            m_pDataGrid.AllowUserToResizeColumns = false;
            m_pDataGrid.AllowUserToResizeRows = false;

            m_pDataGrid.DeleteMode = DataGridViewDeleteMode.DeleteOnMenuOrButton;

            CEventHandler.DoubleBuffered(m_pDataGrid, true);

            DataGridViewCellStyle pCellStyle = new DataGridViewCellStyle();
            pCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            pCellStyle.Font = CTranslator.Font(CEditPayment.DefaultFontSizeS());
            m_pDataGrid.Columns.Add("iPaymentTerm", CTranslator.Translate("WndPayment_4EF4574C", "Plačilo"));
            m_pDataGrid.Columns["iPaymentTerm"].ReadOnly = true;
            m_pDataGrid.Columns["iPaymentTerm"].SortMode = DataGridViewColumnSortMode.NotSortable;
            // Each width is the measured width of a run of eights in the grid's font: 23 for the
            // method, 11 for the amount and 8 for the currency. The columns therefore follow the
            // font size.
            m_pDataGrid.Columns["iPaymentTerm"].Width = CGraphics.MeasureString("88888888888888888888888", CTranslator.Font(CEditPayment.DefaultFontSizeS())).Width;
            m_pDataGrid.Columns["iPaymentTerm"].DefaultCellStyle = pCellStyle;

            pCellStyle = new DataGridViewCellStyle();
            pCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            pCellStyle.Font = CTranslator.Font(CEditPayment.DefaultFontSizeS());
            // The amount column uses CEditPayment cells and holds decimals. FinishPayment,
            // GetPayments and RefreshPayment skip any amount that is not a decimal.
            m_pDataGrid.Columns.Add(new DataGridViewColumn(new CEditPayment()) { Name = "iAmount", HeaderText = CTranslator.Translate("WndPayment_4EF456E0", "Znesek"), ValueType = typeof(decimal) });
            m_pDataGrid.Columns["iAmount"].SortMode = DataGridViewColumnSortMode.NotSortable;
            m_pDataGrid.Columns["iAmount"].Width = CGraphics.MeasureString("88888888888", CTranslator.Font(CEditPayment.DefaultFontSizeS())).Width;
            m_pDataGrid.Columns["iAmount"].DefaultCellStyle = pCellStyle;

            pCellStyle = new DataGridViewCellStyle();
            pCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            pCellStyle.Font = CTranslator.Font(CEditPayment.DefaultFontSizeS());
            // The currency column and the display column after it share this left-aligned style.
            // InitializeCurrencies fills both, and they show only when the menu's first option is
            // on.
            m_pDataGrid.Columns.Add("rDirectAmount", CTranslator.Translate("WndPayment_4EF45B1F", "Valuta plačila"));
            m_pDataGrid.Columns["rDirectAmount"].ReadOnly = true;
            m_pDataGrid.Columns["rDirectAmount"].SortMode = DataGridViewColumnSortMode.NotSortable;
            m_pDataGrid.Columns["rDirectAmount"].Width = CGraphics.MeasureString("88888888", CTranslator.Font(CEditPayment.DefaultFontSizeS())).Width;
            m_pDataGrid.Columns["rDirectAmount"].DefaultCellStyle = pCellStyle;

            m_pDataGrid.Columns.Add("iAmountDisplay", CTranslator.Translate("WndPayment_4EF45846", "Vložen znesek"));
            m_pDataGrid.Columns["iAmountDisplay"].DefaultCellStyle = pCellStyle;

            pCellStyle = new DataGridViewCellStyle();
            pCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            pCellStyle.Font = CTranslator.Font(CEditPayment.DefaultFontSizeS());
            // The notice column can be edited directly, and it is also filled by the Notice button
            // and by a reception charge.
            m_pDataGrid.Columns.Add("iNotice", CTranslator.Translate("WndPayment_4EF456BE", "Opis"));
            m_pDataGrid.Columns["iNotice"].SortMode = DataGridViewColumnSortMode.NotSortable;
            m_pDataGrid.Columns["iNotice"].DefaultCellStyle = pCellStyle;

            // CurrentCellDirtyStateChanged commits typed amounts at once, so CellValueChanged runs
            // on each keystroke. CellEnter, DefaultValuesNeeded and UserAddedRow keep the current
            // row's display and a new row's proposal up to date.
            m_pDataGrid.CurrentCellDirtyStateChanged += OnCurrentCellDirtyStateChanged;
            m_pDataGrid.CellValueChanged += OnValueChanged;
            m_pDataGrid.CellEnter += OnCellEnter;
            m_pDataGrid.DefaultValuesNeeded += OnDefaultValuesNeeded;
            m_pDataGrid.UserAddedRow += OnUserAddedRow;

            // Row 0 is the main payment row; OnLoad never removes it but resets its method, amount
            // and notice on each use. It starts with the page's payment term, or the default
            // method, and the whole total. The unboxing cast of the total throws into the catch
            // when the page's total value is null.
            m_pDataGrid.Rows.Add();
            m_pDataGrid.Rows[0].DefaultCellStyle.BackColor = Color.White;
            m_pDataGrid.Rows[0].DefaultCellStyle.ForeColor = Color.Black;
            PaymentTerms.SetOrDefault(m_pPageCashier.m_pProformaPaymentTerm, m_pDataGrid.Rows[0], false);
            SetAmount(m_pDataGrid.Rows[0], (decimal)m_pPageCashier.m_pTotal.m_pValue);

            // Without a receipt payment term, cash is used.
            if (m_pReceiptPaymentTerm.m_pValue == null)
            {
                m_pReceiptPaymentTerm.m_pValue = PaymentTerms.m_pCash;
            }

            //////////////////////////////
            // Numeric keypad.
            //////////////////////////////

            CNumericKeypad pNumericKeypad = new CNumericKeypad();
            // The keypad's keys go to OnKeypadKeyDown, which types them into the current amount
            // cell.
            m_pLayout["pNumericKeypadContainer"].Controls.Add(pNumericKeypad);
            pNumericKeypad.OnKeyDown += OnKeypadKeyDown;

            //////////////////////////////
            // Finish.
            //////////////////////////////

            m_pFinish = new CButton();
            m_pFinish.Text = CTranslator.Translate("WndPayment_4EF45767", "Zaključi");
            m_pFinish.ToolTip = CTranslator.Translate("WndPayment_4EF458F6", "<b><#FF0000>F12</></> Izvedba plačila in zaključitev dokumenta");
            m_pFinish.m_pKey = Keys.F12;
            m_pLayout["pFinish"].Controls.Add(m_pFinish);

            m_pFinish.Submit += OnSubmit;

            //////////////////////////////
            // Cash drawer.
            //////////////////////////////

            m_pCashDrawer = new CButton();
            m_pCashDrawer.Text = CTranslator.Translate("WndPayment_4EF458C1", "Odpri predalnik");
            m_pCashDrawer.ToolTip = null;
            m_pLayout["pCashDrawer"].Controls.Add(m_pCashDrawer);

            m_pCashDrawer.Submit += OnSubmit;

            // The drawer button's visibility depends on the options, so it is set here and again
            // in each OnLoad.
            InitCashDrawer();

            //////////////////////////////
            // LoyaltESystem.
            //////////////////////////////

            m_pLoyaltESystemLayout = null;

            // The loyalty checks run only when there is a customer. The customer's transaction
            // partner is looked up in the company data by iTransactionPartnerId; when none
            // matches, the customer's own XML is used instead.
            if (CCashier.m_pCashier.GetCustomer() != null)
            {
                XmlElement pTSP = CProforms.m_pCompany.SelectSingleNode("UfTransactionPartners/TransactionPartner[@iId='" + CCashier.m_pCashier.GetCustomer().m_pValueXml.GetAttribute("iTransactionPartnerId") + "']") as XmlElement;
                if (pTSP == null)
                {
                    pTSP = CCashier.m_pCashier.GetCustomer().m_pValueXml;
                }
                // Everything below runs only when LoyaltESystem.ShouldShow accepts that partner.
                if (LoyaltESystem.ShouldShow(pTSP) == true)
                {
                    // A failed start is logged and shown in an error box, but the window is still
                    // built, and the checks below run either way.
                    try
                    {
                        // The transaction starts with the cashier id, three attributes of the
                        // price list with its currency code passed twice, and two gross sums of
                        // the page's grid.
                        LoyaltESystem.StartTransaction(this.m_pPageCashier.m_pXmlCashier.GetAttribute("iCashier"), CCashier.GetPriceList().m_pValueXml.GetAttribute("iVdId"), CCashier.GetPriceList().m_pValueXml.GetAttribute("sNumber"), CCashier.GetPriceList().m_pValueXml.GetAttribute("sCurrencyCode"), CCashier.GetPriceList().m_pValueXml.GetAttribute("sCurrencyCode"), 1.0d, null, CPageCashier.SumGrossWithout(m_pPageCashier.m_pDataGrid, false, true, true), CPageCashier.SumGross(m_pPageCashier.m_pDataGrid, true, true, true), null);
                        LoyaltESystem.AddDataToShow(pTSP);
                    }
                    catch (Exception pException)
                    {
                        CDebug.Write(pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
                        CWindow.ErrorBox(CTranslator.Translate("WndPayment_4EF4597E", "Napaka: Sistem za zvestobo kupcev je vrnil napako") + ":\n" + System.Environment.NewLine + pException.Message);
                    }


                    // An error left by the loyalty calls is reported like any other error and then
                    // cleared, so the next check does not report it again.
                    if (String.IsNullOrWhiteSpace(LoyaltESystem.m_sError) == false)
                    {
                        string sMessage = LoyaltESystem.m_sError;
                        CDebug.Write(sMessage);
                        CDebug.SendMail("Debug report", sMessage);
                        CDebug.Show(sMessage, CDebug.Error);

                        LoyaltESystem.m_sError = null;
                    }

                    // Two status checks on the partner each set a notice to show with the card
                    // data; both can apply.
                    if (LoyaltESystem.m_bCheckQueryCompanyStatusOnline(pTSP) == true)
                    {
                        LoyaltESystem.SetDataForShow(pTSP, CTranslator.Translate("WndPayment_4F1B538A", "K tej stranki je v LoyaltEKartica prijavljena podrejena enota, ki ni v uporabi. To pomeni, da se nakupi v tej enoti ne beležijo v sistemu zvestobe strank."));
                    }

                    if (LoyaltESystem.m_bCheckQueryTransactionFailure(pTSP) == true)
                    {
                        LoyaltESystem.SetDataForShow(pTSP, CTranslator.Translate("WndPayment_4F2EE997", "K tej stranki je v LoyaltEKartica prijavljena podrejena enota, od katere se zadnjič pri zaključku nakupa zvestobnih točk niso dobili odgovora s sistema LoyaltESystem."));
                    }

                    // The card's messages are checked last, after both notices are set.
                    LoyaltESystem.CheckLoyaltECardMessages(pTSP);
                }
            }

            //////////////////////////////
            // This should be at bottom.
            //////////////////////////////

            if (m_pReceiptPaymentTerm != null)
            {
                ((CEditPayment)m_pDataGrid.Rows[0].Cells["iAmount"]).m_pReceiptPaymentTerm = m_pReceiptPaymentTerm;

                // The receipt payment term is handed to the first row's amount cell and then
                // dropped from the window, so from here on the cell holds it.
                m_pReceiptPaymentTerm = null;
            }

            // When the row's direct amount differs from CMath.m_pZero, the height is lowered and
            // raised by one pixel. This raises Resize twice and runs the layout again without
            // changing the final size.
            if (((CBase)m_pDataGrid.Rows[0].Cells["iAmount"])["rDirectAmount"].m_pValue != CMath.m_pZero)
            {
                this.Height--;
                this.Height++;
            }

            //////////////////////////////
            // Discounts.
            //////////////////////////////

            m_pDiscount = new CButton();
            // The discount, source document and notice buttons go into the side column in that
            // order, with m_pKey F3, F4 and F2, and all route to OnSubmit.
            m_pDiscount.Text = CTranslator.Translate("WndPayment_4EF454C2", "Popusti");
            m_pDiscount.ToolTip = CTranslator.Translate("WndPayment_4EF45A8E", "<b><#FF0000>F3</></> Dodajanje dogovorjenega popusta");
            m_pDiscount.m_pKey = Keys.F3;
            m_pLayout["pDiscount"].Controls.Add(m_pDiscount);

            m_pDiscount.Submit += OnSubmit;

            //////////////////////////////
            // Source document.
            //////////////////////////////

            m_pSourceDocument = new CButton();
            m_pSourceDocument.Text = CTranslator.Translate("WndPayment_4EF45B19", "Izvorni dokument");
            m_pSourceDocument.ToolTip = CTranslator.Translate("WndPayment_4EF45B61", "<b><#FF0000>F4</></> Dodajanje povezave na izvorni dokument");
            m_pSourceDocument.m_pKey = Keys.F4;
            m_pLayout["pSourceDocument"].Controls.Add(m_pSourceDocument);

            m_pSourceDocument.Submit += OnSubmit;

            //////////////////////////////
            // Notice.
            //////////////////////////////

            m_pNotice = new CButton();
            m_pNotice.Text = CTranslator.Translate("WndPayment_4EF45A54", "Opis");
            m_pNotice.ToolTip = CTranslator.Translate("WndPayment_4EF45A7A", "<b><#FF0000>F2</></> Dodajanje opisa plačila");
            m_pNotice.m_pKey = Keys.F2;
            m_pLayout["pNotice"].Controls.Add(m_pNotice);

            m_pNotice.Submit += OnSubmit;

            //////////////////////////////
            // Pictures.
            //////////////////////////////

            Pos.SetPictureIfExists(CProforms.m_pSkin.m_pPictures, m_pFinish, "WndPayment/Enabled/m_pFinish.bmp", "WndPayment/Disabled/m_pFinish.bmp", "WndPayment/Focus/m_pFinish.bmp", "WndPayment/Down/m_pFinish.bmp");
            // This call and its neighbours give each button up to four skin pictures, for its
            // enabled, disabled, focused and pressed states.
            Pos.SetPictureIfExists(CProforms.m_pSkin.m_pPictures, m_pCashDrawer, "WndPayment/Enabled/m_pCashDrawer.bmp", "WndPayment/Disabled/m_pCashDrawer.bmp", "WndPayment/Focus/m_pCashDrawer.bmp", "WndPayment/Down/m_pCashDrawer.bmp");
            Pos.SetPictureIfExists(CProforms.m_pSkin.m_pPictures, m_pDiscount, "WndPayment/Enabled/m_pDiscount.bmp", "WndPayment/Disabled/m_pDiscount.bmp", "WndPayment/Focus/m_pDiscount.bmp", "WndPayment/Down/m_pDiscount.bmp");
            Pos.SetPictureIfExists(CProforms.m_pSkin.m_pPictures, m_pSourceDocument, "WndPayment/Enabled/m_pSourceDocument.bmp", "WndPayment/Disabled/m_pSourceDocument.bmp", "WndPayment/Focus/m_pSourceDocument.bmp", "WndPayment/Down/m_pSourceDocument.bmp");
            Pos.SetPictureIfExists(CProforms.m_pSkin.m_pPictures, m_pNotice, "WndPayment/Enabled/m_pNotice.bmp", "WndPayment/Disabled/m_pNotice.bmp", "WndPayment/Focus/m_pNotice.bmp", "WndPayment/Down/m_pNotice.bmp");

            //////////////////////////////
            // Menu.
            //////////////////////////////

            m_pMenu = new CToolStripDropDownMenu();
            // The menu has one submenu whose items are found by Name. OnSubmit(MenuEventArgs)
            // toggles them and OnLoad sets their checks through m_pMenu.Items[0], so the submenu
            // must stay the first item.
            CToolStripMenuItem pSubmenu = new CToolStripMenuItem(CTranslator.Translate("WndPayment_4EF45711", "Podatki"));

            CTranslator.Translate(pSubmenu);
            pSubmenu.DropDownItemClicked += OnSubmit;
            pSubmenu.m_pMenu = m_pMenu;
            {
                CToolStripMenuItem pMenu = new CToolStripMenuItem(CTranslator.Translate("WndPayment_4EF45843", "Prikaz osnovne valute za vnos"));
                pMenu.Name = "DisplayMoveValue";
                CTranslator.Translate(pMenu);
                pSubmenu.DropDownItems.Add(pMenu);

                pMenu = new CToolStripMenuItem(CTranslator.Translate("WndPayment_4EF45863", "Prikaz pladilnega dne"));
                pMenu.Name = "DisplayCashDrawer";
                CTranslator.Translate(pMenu);
                pSubmenu.DropDownItems.Add(pMenu);
            }
            m_pMenu.Items.Add(pSubmenu);

            //////////////////////////////
            // Prepayment (AdvanceProforms).
            //////////////////////////////

            if (m_pPageCashier.m_iDocumentType == (int)CDocument.DocumentTypes.AdvanceProform)
            {
                // Only an advance proform gets the prepayment buttons: a date button with F6,
                // prefilled with today, and a serviced button with F7 that starts on and is
                // toggled in OnSubmit. Both are added to the pRightColumn row.
                m_pPrepaymentPaidDateButton = new CButton();
                m_pPrepaymentPaidDateButton.Text = CTranslator.Translate("", "Datum predplačila");
                m_pPrepaymentPaidDateButton.ToolTip = CTranslator.Translate("", "<b><#FF0000>F6</></> Določitev datuma plačila");
                m_pPrepaymentPaidDateButton.m_pKey = Keys.F6;
                m_pLayout["pRightColumn"].Controls.Add(m_pPrepaymentPaidDateButton);
                m_pPrepaymentPaidDateButton.Submit += OnSubmit;
                Pos.SetPictureIfExists(CProforms.m_pSkin.m_pPictures, m_pPrepaymentPaidDateButton, "WndPayment/Enabled/m_pPrepaymentPaidDateButton.bmp", "WndPayment/Disabled/m_pPaySpecific.bmp", "WndPayment/Focus/m_pPrepaymentPaidDateButton.bmp", "WndPayment/Down/m_pPrepaymentPaidDateButton.bmp");

                DateTime ts = DateTime.Now;
                // Today is rebuilt as day, month and year joined by ". " without leading zeros,
                // then parsed back by _StringToDate.
                m_pPrepaymentPaidDate = CCashier.m_pCashier._StringToDate(ts.Day + ". " + ts.Month + ". " + ts.Year);

                m_pPrepaymentServicedButton = new CButton();
                m_pPrepaymentServicedButton.Text = CTranslator.Translate("", "Podatek obračunan za predplačila");
                m_pPrepaymentServicedButton.ToolTip = CTranslator.Translate("", "<b><#FF0000>F7</></> Določitev, da je podatek za DDv obračunan za čas predplačil");
                m_pPrepaymentServicedButton.m_pKey = Keys.F7;
                m_pLayout["pRightColumn"].Controls.Add(m_pPrepaymentServicedButton);
                m_pPrepaymentServicedButton.Submit += OnSubmit;
                Pos.SetPictureIfExists(CProforms.m_pSkin.m_pPictures, m_pPrepaymentServicedButton, "WndPayment/Enabled/m_pPrepaymentServicedButton.bmp", "WndPayment/Disabled/m_pPaySpecific.bmp", "WndPayment/Focus/m_pPrepaymentServicedButton.bmp", "WndPayment/Down/m_pPrepaymentServicedButton.bmp");

                m_pPrepaymentServiced = true;
            }
        }
        catch (Exception pException)
        {
            // As in every handler of the window, the error is logged, mailed and shown, and not
            // rethrown. A failure part-way leaves the window with the controls built so far.
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The try block is empty, so a call does nothing. Dispose(true) calls it before the base class
    /// disposes.
    /// </summary>
    void ReleaseResources()
    {
        try
        {
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Created on first use; null is returned only when construction throws past the constructor's
    /// own catch.
    /// </summary>
    public static CWndPayment Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null) m_pInstance = new CWndPayment();
            }
            catch (Exception pException)
            {
                string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }

            return m_pInstance;
        }
    }

    /// <summary>
    /// Puts the current cell on row 0's amount. With EditOnEnter, that opens the cell for typing at
    /// once.
    /// </summary>
    public void SelectDefaultPayment()
    {
        try
        {
            if (m_pDataGrid.Rows.Count > 0)
            {
                m_pDataGrid.CurrentCell = m_pDataGrid.Rows[0].Cells["iAmount"];
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Converts to the cell's value type. An int column gets the amount truncated toward zero, so
    /// 12.75 becomes 12. Any other column, including this grid's decimal amount column, gets the
    /// decimal unchanged.
    /// </summary>
    public static void SetAmount(DataGridViewRow pRow, decimal iAmount)
    {
        if (pRow.Cells["iAmount"].ValueType == typeof(System.Int32))
        {
            pRow.Cells["iAmount"].Value = (int)iAmount;
        }
        else
        {
            pRow.Cells["iAmount"].Value = iAmount;
        }
    }

    /// <summary>
    /// Runs after the window first appears, so the amount cell has the focus and the cashier can
    /// type right away.
    /// </summary>
    public void OnShown(object pSource, EventArgs pArgs)
    {
        try
        {
            SelectDefaultPayment();
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Only F12 is handled. On success, DialogResult OK closes the modal window; on failure, the
    /// current cell goes back into editing so the amount can be corrected. The Finish button and
    /// the keypad's Enter come here too, with a constructed F12 event.
    /// </summary>
    public void OnKeyUp(object pSource, KeyEventArgs pArgs)
    {
        try
        {
            Keys iKey = pArgs.KeyCode;

            switch (iKey)
            {
                case Keys.F12:
                    pArgs.SuppressKeyPress = true;
                    pArgs.Handled = true;

                    if (FinishPayment() ==false)
                    {
                        m_pDataGrid.BeginEdit(true);
                    }
                    else
                    {
                        DialogResult = DialogResult.OK;
                    }

                    break;
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Each cell entry refreshes the current row's currency and display columns; with no current
    /// row there is nothing to fill.
    /// </summary>
    public void OnCellEnter(object pSource, DataGridViewCellEventArgs pArgs)
    {
        try
        {
            if (m_pDataGrid.CurrentRow == null) return;

            InitializeCurrencies();
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// A close is refused while the current edit can't be committed, so an invalid amount keeps the
    /// window open. The fast payment is cleared on every close attempt, refused or not, so the next
    /// use starts as an ordinary payment unless the caller sets it again.
    /// </summary>
    public void OnClosing(object pSource, CancelEventArgs pArgs)
    {
        try
        {
            if (m_pDataGrid.EndEdit() == false)
            {
                pArgs.Cancel = true;
            }

            m_iFastPayment = null;
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

    }

    /// <summary>
    /// A menu item toggles a display option. The item's check from before the click is inverted,
    /// stored in Options/WndPayment and saved, and then OnLoad rereads it. Because OnLoad also
    /// resets the grid, toggling an option drops the rows entered so far.
    /// </summary>
    public void OnSubmit(object pSource, MenuEventArgs pArgs)
    {
        try
        {
            CToolStripMenuItem pItem = pArgs.m_pItem;

            if (pItem.Name == "DisplayMoveValue")
            {
                byte bValue;

                if (pItem.Checked == false) bValue = 1;
                else bValue = 0;

                COptions.m_pOptions["Options"]["WndPayment"].SetAttribute("bDisplayMoveValue", CXml.ObjToXml(CXml.ObjToXml(bValue != 0)));
                COptions.SaveOptions();

                OnLoad(null, null);
            }
            if (pItem.Name == "DisplayCashDrawer")
            {
                byte bValue;

                if (pItem.Checked == false) bValue = 1;
                else bValue = 0;

                COptions.m_pOptions["Options"]["WndPayment"].SetAttribute("bDisplayCashDrawer", CXml.ObjToXml(CXml.ObjToXml(bValue != 0)));
                COptions.SaveOptions();

                OnLoad(null, null);
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Every resize writes the maximized flag and then saves. The width and height are written only
    /// when the window is not maximized, so maximizing keeps the last normal size for the next
    /// start.
    /// </summary>
    public void OnResize(object pSource, EventArgs pArgs)
    {
        try
        {
            bool bMaximized = ((FormWindowState.Maximized == WindowState) ? true : false);

            COptions.m_pOptions["Options"]["WndPayment"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));
            if (bMaximized == false)
            {
                COptions.m_pOptions["Options"]["WndPayment"].SetAttribute("iWidth", CXml.ObjToXml(Width));
                COptions.m_pOptions["Options"]["WndPayment"].SetAttribute("iHeight", CXml.ObjToXml(Height));
            }

            COptions.SaveOptions();
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    protected override void Dispose(bool Disposing)
    {
        if (Disposing == true)
        {
            try
            {
                ReleaseResources();
            }
            finally
            {
                base.Dispose(Disposing);
            }
        }
        else
        {
            base.Dispose(Disposing);
        }
    }

    /// <summary>
    /// Set by the first constructor run and returned by Instance.
    /// </summary>
    public static CWndPayment m_pInstance;
    /// <summary>
    /// The cash register page whose total and grid are paid; it is refreshed from CWndManager in
    /// each OnLoad.
    /// </summary>
    public CPageCashier m_pPageCashier;

    /// <summary>
    /// The iPayment of a method to pay with at once, boxed, or null for an ordinary payment. OnLoad
    /// compares it as XML text with each method's iPayment.
    /// </summary>
    public ValueType m_iFastPayment;
    /// <summary>
    /// The paid sum, with m_iPayback the change, from the last FinishPayment that succeeded. OnLoad
    /// resets both to 0, and GetPayments reads the change.
    /// </summary>
    public decimal m_iPayment;

    public CDataGridView m_pDataGrid;
    public CPanel m_pLayout;

    public decimal m_iPayback;

    public ArrayList m_aShortcuts;
    public CTouchKeyboard m_pTouchKeypad;
    /// <summary>
    /// Starts as a new term. The constructor fills it with cash when it is empty, then hands it to
    /// the first amount cell and leaves this field null.
    /// </summary>
    public PaymentTerms.TReceiptPaymentTerm m_pReceiptPaymentTerm = new PaymentTerms.TReceiptPaymentTerm();

    public CButton m_pDiscount;
    public CButton m_pSourceDocument;
    public CButton m_pNotice;
    public ContextMenuStrip m_pMenu;

    public CButton m_pFinish;
    public CButton m_pCashDrawer;

    public CPanel m_pLoyaltESystemLayout;

    public CButton m_pPrepaymentPaidDateButton;
    /// <summary>
    /// Null unless the window is for an advance proform. The date dialog stores its result here, or
    /// null when the dialog returns no value type.
    /// </summary>
    public ValueType m_pPrepaymentPaidDate;
    public CButton m_pPrepaymentServicedButton;
    /// <summary>
    /// A boxed bool for advance proforms, starting true and flipped by the serviced button; null
    /// otherwise.
    /// </summary>
    public ValueType m_pPrepaymentServiced;

    /// <summary>
    /// True after a payment whose method opens the cash drawer (Payment@bCashDrawer).
    /// </summary>
    public bool m_bCashDrawer;

    /// <summary>
    /// Every showing starts from the cash register page's document: one row with the page's
    /// payment (the deferred payment of its payment term, else cash) for the whole total, nothing
    /// paid yet. The menu shows the saved display choices. A fast payment (m_iFastPayment, the
    /// iPayment of a payment method) pays the whole total with that method and ends at once.
    /// </summary>
    public void OnLoad(object pSource, EventArgs pArgs)
    {
        try
        {
            // The current page is taken first, since every later step reads its total.
            m_pPageCashier = CWndManager.Instance.m_pPageCashier;
            // A pending edit is dropped, not committed, before the rows are reset.
            m_pDataGrid.CancelEdit();
            // Removes every row except row 0 and the new-row placeholder, going from the end so
            // that removals don't shift the indices still to visit. With rows 0, 1, 2 and the new
            // row (count 4), it visits 3 (the new row, kept), then 2 and 1 (both removed).
            for (int i = m_pDataGrid.Rows.Count - 1; i > 0; i--)
            {
                if (m_pDataGrid.Rows[i].IsNewRow == false)
                {
                    m_pDataGrid.Rows.RemoveAt(i);
                }
            }
            // Row 0 gets the page's payment term, or the default method, and the whole current
            // total, with its notice cleared.
            PaymentTerms.SetOrDefault(m_pPageCashier.m_pProformaPaymentTerm, m_pDataGrid.Rows[0], false);
            SetAmount(m_pDataGrid.Rows[0], (decimal)m_pPageCashier.m_pTotal.m_pValue);
            m_pDataGrid.Rows[0].Cells["iNotice"].Value = null;
            // The results of an earlier FinishPayment are cleared, so a new use starts with no
            // paid sum, change or drawer flag.
            m_iPayment = 0;
            m_iPayback = 0;
            m_bCashDrawer = false;
            m_pLayout["pPaymentAmount"].Label.Text = m_pPageCashier.m_pTotal.Text;

            XmlElement pSettings = COptions.m_pOptions["Options"]["WndPayment"];
            // The two options are read with opposite defaults. The direct-amount columns show only
            // when bDisplayMoveValue is stored as true, while the drawer button hides only when
            // bDisplayCashDrawer is stored as false. With neither attribute stored, the columns
            // are hidden and the button can show.
            bool bDisplayMoveValue = CXml.XmlToObj(typeof(bool), pSettings.GetAttribute("bDisplayMoveValue")) as bool? == true;
            bool bDisplayCashDrawer = CXml.XmlToObj(typeof(bool), pSettings.GetAttribute("bDisplayCashDrawer")) as bool? != false;
            m_pDataGrid.Columns["rDirectAmount"].Visible = bDisplayMoveValue;
            m_pDataGrid.Columns["iAmountDisplay"].Visible = bDisplayMoveValue;
            ToolStripMenuItem pSubmenu = m_pMenu.Items[0] as ToolStripMenuItem;
            (pSubmenu.DropDownItems["DisplayMoveValue"] as ToolStripMenuItem).Checked = bDisplayMoveValue;
            (pSubmenu.DropDownItems["DisplayCashDrawer"] as ToolStripMenuItem).Checked = bDisplayCashDrawer;
            // The drawer button, the title's loyalty card and the figures are brought in line with
            // the reset rows and options.
            InitCashDrawer();
            InitializeLoyaltESystem();
            RefreshPayment();

            // A fast payment sets row 0 to the method whose iPayment matches (the last match if
            // there are several) and keeps the whole total as its amount.
            if (m_iFastPayment != null)
            {
                foreach (XmlElement pPayment in PaymentTerms.m_aPayments)
                {
                    if (pPayment.GetAttribute("iPayment") == CXml.ObjToXml(m_iFastPayment))
                    {
                        PaymentTerms.Set(pPayment, m_pDataGrid.Rows[0]);
                    }
                }
                // FinishPayment is deferred with BeginInvoke until the Load handler has returned.
                // It may open dialogs and closes the window through DialogResult; if it fails, the
                // window stays open for the cashier.
                BeginInvoke(new MethodInvoker(delegate
                {
                    if (FinishPayment() == true)
                    {
                        DialogResult = DialogResult.OK;
                    }
                }));
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Checks the payment and keeps its result: every amount needs a payment method, the amounts
    /// together must cover the total, and only cash gives change. m_iPayment is what was paid,
    /// m_iPayback the change. False, with the reason shown, when the payment can't end the
    /// document.
    /// </summary>
    public bool FinishPayment()
    {
        try
        {
            // A cell that can't commit its edit stops the payment without a message.
            if (m_pDataGrid.EndEdit() == false)
            {
                return false;
            }
            // Only rows holding a non-zero decimal amount are summed. The new row and empty rows
            // are skipped, but a counted amount without a method stops the payment.
            decimal iTotal = (decimal)m_pPageCashier.m_pTotal.m_pValue;
            decimal iPayment = 0;
            bool bCash = false;
            bool bCashDrawer = false;
            foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
            {
                if (pRow.IsNewRow || !(pRow.Cells["iAmount"].Value is decimal) || (decimal)pRow.Cells["iAmount"].Value == 0)
                {
                    continue;
                }
                XmlElement pPayment = pRow.Cells["iPaymentTerm"].Tag as XmlElement;
                if (pPayment == null)
                {
                    CWindow.ErrorBox(CTranslator.Translate("WndPayment_NOPAYMENT", "Vrsta plačila ni izbrana."));
                    return false;
                }
                iPayment += (decimal)pRow.Cells["iAmount"].Value;
                // Cash is the method type "0", and the drawer flag needs bCashDrawer to be exactly
                // "true". Either holds as soon as any counted row has it.
                bCash = bCash || pPayment.GetAttribute("iType") == "0";
                bCashDrawer = bCashDrawer || pPayment.GetAttribute("bCashDrawer") == "true";
            }
            // A worked case with a total of 50: cash 30 plus card 30 gives 60 and change 10, which
            // is accepted. Card 60 alone is refused because change needs cash, and cash 40 alone
            // is refused as short.
            if (iPayment < iTotal)
            {
                CWindow.ErrorBox(CTranslator.Translate("WndPayment_SHORT", "Znesek plačila je manjši od zneska za plačilo."));
                return false;
            }
            if (iPayment > iTotal && bCash == false)
            {
                CWindow.ErrorBox(CTranslator.Translate("WndPayment_PAYBACK", "Vračilo je mogoče samo pri gotovinskem plačilu."));
                return false;
            }
            // A payment by the bank terminal (EFT) is made on its terminal before the payment ends.
            foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
            {
                // The outside steps run only after the sums pass, in this order: bank terminal and
                // MonetaPayment rows, then card-credit rows, then reception rows. The && chain
                // means each step runs only for a row of its type with a non-zero decimal amount.
                // The first failure returns false.
                XmlElement pPayment = pRow.IsNewRow ? null : pRow.Cells["iPaymentTerm"].Tag as XmlElement;
                if (pPayment != null && pPayment.GetAttribute("iType") == CXml.ObjToXml(CCommon.PAYMENT_EFT) && pRow.Cells["iAmount"].Value is decimal && (decimal)pRow.Cells["iAmount"].Value != 0 && EftPayment(pPayment, (decimal)pRow.Cells["iAmount"].Value) == false)
                {
                    return false;
                }
                // A payment by Moneta is paid from the buyer's phone in the Moneta window.
                if (pPayment != null && pPayment.GetAttribute("iType") == CXml.ObjToXml(CCommon.PAYMENT_MONETA) && pRow.Cells["iAmount"].Value is decimal && (decimal)pRow.Cells["iAmount"].Value != 0 && MonetaPayment((decimal)pRow.Cells["iAmount"].Value) == false)
                {
                    return false;
                }
            }
            // A payment with the KS Prestige card's credit is taken on KS Prestige before the payment ends.
            foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
            {
                XmlElement pPayment = pRow.IsNewRow ? null : pRow.Cells["iPaymentTerm"].Tag as XmlElement;
                if (pPayment != null && pPayment.GetAttribute("iType") == CXml.ObjToXml(CCommon.PAYMENT_KSPRESTIGE) && pRow.Cells["iAmount"].Value is decimal && (decimal)pRow.Cells["iAmount"].Value != 0 && KSPrestigePayment((decimal)pRow.Cells["iAmount"].Value) == false)
                {
                    return false;
                }
            }
            // A payment to the reception is charged to a guest of the room in the reception window.
            foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
            {
                XmlElement pPayment = pRow.IsNewRow ? null : pRow.Cells["iPaymentTerm"].Tag as XmlElement;
                if (pPayment != null && pPayment.GetAttribute("iType") == CXml.ObjToXml(CCommon.PAYMENT_RECEPTION) && pRow.Cells["iAmount"].Value is decimal && (decimal)pRow.Cells["iAmount"].Value != 0 && ReceptionPayment(pRow, pPayment, (decimal)pRow.Cells["iAmount"].Value) == false)
                {
                    return false;
                }
            }
            // The results are stored only when every check and outside step has passed; a failed
            // attempt leaves these fields as they were.
            m_iPayment = iPayment;
            m_iPayback = iPayment - iTotal;
            m_bCashDrawer = bCashDrawer;
            return true;
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
        // Reached only through the catch, so any exception counts as a failed payment.
        return false;
    }

    /// <summary>
    /// The amount is paid on the bank terminal bound to the payment method (Nastavitve → EFT
    /// terminali) in the EFT window, a negative amount as a refund. False, with the reason shown,
    /// when no terminal is on for the method or the terminal did not complete the transaction.
    /// </summary>
    public bool EftPayment(XmlElement pPayment, decimal iAmount)
    {
        // The terminal is looked up by the method's iPayment.
        XmlElement pEft = CPageEfts.GetPaymentEft(pPayment.GetAttribute("iPayment"));
        if (pEft == null)
        {
            CWindow.ErrorBox(CTranslator.Translate("WndPayment_NOEFT", "Bančni terminal za ta način plačila ni nastavljen."));
            return false;
        }
        EftEventArgs.Response pResponse;
        string sError;
        // The cashier id is passed when the page has cashier XML, otherwise null.
        ValueType iCashier = m_pPageCashier.m_pXmlCashier == null ? null : CXml.XmlToObj(typeof(int), m_pPageCashier.m_pXmlCashier.GetAttribute("iCashier")) as ValueType;
        // The sign chooses the transaction, and the amount is passed without it, so -12.50 becomes
        // a refund of 12.50. The terminal's error text, when there is one, is added to the
        // message.
        if (CPageEfts.Transaction(pEft, iAmount > 0 ? EftTransactionType.Sale : EftTransactionType.Refund, Math.Abs(iAmount), 0, iCashier, out pResponse, out sError) == false)
        {
            CWindow.ErrorBox(CTranslator.Translate("WndPayment_EFTFAILED", "Plačilo z bančnim terminalom ni bilo izvedeno.") + (sError == null ? "" : " " + sError));
            return false;
        }
        return true;
    }

    /// <summary>
    /// The Moneta window (CWndMoneta) asks the gateway for a token for the document's total, which
    /// the buyer confirms in the phone; so only the whole total is paid by Moneta. False when it
    /// was not paid (the window shows why) or was cancelled.
    /// </summary>
    public bool MonetaPayment(decimal iAmount)
    {
        // The row must equal the total exactly, so a total of 50 paid with 20 in cash and 30 this
        // way is refused.
        if (iAmount != (decimal)m_pPageCashier.m_pTotal.m_pValue)
        {
            CWindow.ErrorBox(CTranslator.Translate("WndPayment_MONETAWHOLE", "Z Moneto je mogoče plačati samo celoten znesek."));
            return false;
        }
        // The shared window is given this page before it opens, and only an OK result counts as
        // paid.
        CWndMoneta pWnd = CWndMoneta.Instance;
        pWnd.m_pPageCashier = m_pPageCashier;
        return pWnd.ShowDialog() == DialogResult.OK;
    }

    /// <summary>
    /// The amount is taken from the credit of the KS Prestige card logged in on the cash register
    /// (m_pKSPrestigeAnswer), split over the items' KS Prestige groups (Item sKSPrestigeGroup) by
    /// their totals; a negative amount as a storno. False, with the reason shown, when no card is
    /// logged in, KS Prestige can't be reached or refuses.
    /// </summary>
    public bool KSPrestigePayment(decimal iAmount)
    {
        CKSPrestige.Answer pCard = m_pPageCashier.m_pKSPrestigeAnswer;
        if (pCard == null)
        {
            CWindow.ErrorBox(CTranslator.Translate("WndPayment_NOKSPRESTIGE", "Kartica KS Prestige ni prijavljena."));
            return false;
        }
        // Item totals are summed per group over the page's rows. Rows without an item or without a
        // decimal total are skipped, and items without the group attribute share one group.
        System.Collections.Generic.Dictionary<string, decimal> pGroups = new System.Collections.Generic.Dictionary<string, decimal>();
        decimal iTotal = 0;
        foreach (DataGridViewRow pRow in m_pPageCashier.m_pDataGrid.Rows)
        {
            XmlElement pXmlItem = pRow.Cells["pXmlItem"].Value as XmlElement;
            if (pXmlItem == null || !(pRow.Cells["iTotal"].Value is decimal))
            {
                continue;
            }
            string sGroup = pXmlItem.GetAttribute("sKSPrestigeGroup");
            pGroups[sGroup] = (pGroups.ContainsKey(sGroup) ? pGroups[sGroup] : 0) + (decimal)pRow.Cells["iTotal"].Value;
            iTotal += (decimal)pRow.Cells["iTotal"].Value;
        }
        System.Collections.Generic.List<CKSPrestige.ItemsRequest> aItems = new System.Collections.Generic.List<CKSPrestige.ItemsRequest>();
        // Each group's share is the amount times that group's part of the total, rounded to two
        // decimals. The last group enumerated takes what is left, so the parts add up exactly. For
        // an amount of 10 over groups of 20 and 10 (total 30), 10 × 20 / 30 = 6.666… becomes 6.67,
        // and the rest, 3.33, goes to the second group. A single group takes the whole amount with
        // no division.
        decimal iRest = Math.Abs(iAmount);
        foreach (System.Collections.Generic.KeyValuePair<string, decimal> pGroup in pGroups)
        {
            CKSPrestige.ItemsRequest pItem = new CKSPrestige.ItemsRequest();
            pItem.m_sItemGroup = pGroup.Key;
            pItem.m_iTotal = aItems.Count == pGroups.Count - 1 ? iRest : Math.Round(Math.Abs(iAmount) * pGroup.Value / iTotal, 2);
            iRest -= pItem.m_iTotal;
            aItems.Add(pItem);
        }
        XmlElement pXmlOptions = COptions.m_pOptions["Options"]["KSPrestige"];
        // The connection and cashier data come from Options/KSPrestige, with cashier number 0 when
        // the value is not an int. A positive amount is sent as a normal receipt and any other
        // amount as a storno, online.
        CKSPrestige.Answer pAnswer = CKSPrestige.Payment(CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sAddress")) as string, CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sApplication")) as string, CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sCashierUsername")) as string, CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sCashierPassword")) as string, (CXml.XmlToObj(typeof(int), pXmlOptions.GetAttribute("iCashierNumber")) as int?) ?? 0, pCard.m_sCardNumber, CKSPrestige.DocumentType.Receipt, iAmount > 0 ? CKSPrestige.Storno.Normal : CKSPrestige.Storno.Storno, CKSPrestige.Offline.Online, aItems);
        // A null answer fails without a message here; an answer with an error code shows its own
        // message.
        if (pAnswer == null)
        {
            return false;
        }
        if (pAnswer.m_iErrorCode != CKSPrestige.Error.Successful)
        {
            CWindow.ErrorBox(pAnswer.m_sErrorMessage);
            return false;
        }
        return true;
    }

    /// <summary>
    /// The amount is charged in the reception window (CWndReception) to a guest of the room
    /// asked for (the payment's notice offered), on the reception (Nastavitve → Recepcija) whose payment
    /// method this is; the notice then names the room and the guest. False when the charge was
    /// not made.
    /// </summary>
    public bool ReceptionPayment(DataGridViewRow pRow, XmlElement pPayment, decimal iAmount)
    {
        // Options/Reception must hold both the HisUnikum and the Ros sections. The reception used
        // is the first enabled one whose iPayment is this method's; when neither matches, the
        // window gets a null type.
        XmlElement pReception = COptions.m_pOptions["Options"]["Reception"];
        ValueType iType = null;
        if (pReception["HisUnikum"].GetAttribute("bEnabled") == "true" && pReception["HisUnikum"].GetAttribute("iPayment") == pPayment.GetAttribute("iPayment"))
        {
            iType = CCommon.RECEPTION_HISUNIKUM;
        }
        else if (pReception["Ros"].GetAttribute("bEnabled") == "true" && pReception["Ros"].GetAttribute("iPayment") == pPayment.GetAttribute("iPayment"))
        {
            iType = CCommon.RECEPTION_ROS;
        }
        // The room is asked for as text, prefilled with the row's notice, with Enter submitting;
        // cancelling fails the payment.
        CWndInput.Instance.SetDefaults();
        CWndInput.Instance.m_bEnterSubmit = true;
        CWndInput.Instance.m_pType = typeof(string);
        CWndInput.Instance.m_sDescription = CTranslator.Translate("WndPayment_ROOM", "Soba");
        CWndInput.Instance.m_pValue = pRow.Cells["iNotice"].Value;
        if (CWndInput.Instance.ShowDialog() != DialogResult.OK)
        {
            return false;
        }
        // The shared reception window gets the room, this row's amount and the page, not in test
        // mode.
        CWndReception pWnd = CWndReception.Instance;
        pWnd.m_iType = iType;
        pWnd.m_sInput = CWndInput.Instance.m_pValue as string;
        pWnd.m_iTotal = iAmount;
        pWnd.m_pPageCashier = m_pPageCashier;
        pWnd.m_bTest = false;
        if (pWnd.ShowDialog() != DialogResult.OK)
        {
            return false;
        }
        // The notice becomes the room and the window's title joined by a space, so room 12 with
        // title T gives "12 T".
        pRow.Cells["iNotice"].Value = pWnd.m_sInput + " " + pWnd.m_sTitle;
        return true;
    }

    /// <summary>
    /// The document's payments: Payment{iPayment, iType, sTitle, iValue, sNotice} for each row
    /// with an amount; the change is taken from the cash.
    /// </summary>
    public ArrayList GetPayments()
    {
        // The elements belong to a new XmlDocument of their own, so a caller adding them to
        // another document has to import them.
        ArrayList aPayments = new ArrayList();
        XmlDocument pDocument = new XmlDocument();
        // The change is taken off cash rows in grid order until it is used up: change 10 over cash
        // rows of 5 and 30 leaves 0 and 25. A cash row reduced to 0 is still listed.
        decimal iPayback = m_iPayback;
        foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
        {
            XmlElement pPayment = pRow.Cells["iPaymentTerm"].Tag as XmlElement;
            if (pRow.IsNewRow || pPayment == null || !(pRow.Cells["iAmount"].Value is decimal) || (decimal)pRow.Cells["iAmount"].Value == 0)
            {
                continue;
            }
            decimal iAmount = (decimal)pRow.Cells["iAmount"].Value;
            if (iPayback > 0 && pPayment.GetAttribute("iType") == "0")
            {
                decimal iTaken = Math.Min(iPayback, iAmount);
                iAmount -= iTaken;
                iPayback -= iTaken;
            }
            XmlElement pXmlPayment = pDocument.CreateElement("Payment");
            pXmlPayment.SetAttribute("iPayment", pPayment.GetAttribute("iPayment"));
            pXmlPayment.SetAttribute("iType", pPayment.GetAttribute("iType"));
            pXmlPayment.SetAttribute("sTitle", pPayment.GetAttribute("sTitle"));
            pXmlPayment.SetAttribute("iValue", CXml.ObjToXml(iAmount));
            pXmlPayment.SetAttribute("sNotice", CXml.ObjToXml(pRow.Cells["iNotice"].Value as string));
            // iPaymentTerm is copied only when the method has one.
            if (pPayment.GetAttribute("iPaymentTerm") != "")
            {
                pXmlPayment.SetAttribute("iPaymentTerm", pPayment.GetAttribute("iPaymentTerm"));
            }
            aPayments.Add(pXmlPayment);
        }
        return aPayments;
    }

    /// <summary>
    /// What is paid so far and the change, in the window's figures.
    /// </summary>
    void RefreshPayment()
    {
        // Adds every decimal amount, including rows without a method. The change is never below 0,
        // so a total of 50 with 45 entered shows a change of 0.
        decimal iPayment = 0;
        foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
        {
            if (pRow.IsNewRow == false && pRow.Cells["iAmount"].Value is decimal)
            {
                iPayment += (decimal)pRow.Cells["iAmount"].Value;
            }
        }
        decimal iPayback = Math.Max(0, iPayment - (decimal)m_pPageCashier.m_pTotal.m_pValue);
        m_pLayout["pPayment"].Label.Text = CCommon.PRICE_ROUNDSTR(iPayment, "N2");
        m_pLayout["pPayback"].Label.Text = CCommon.PRICE_ROUNDSTR(iPayback, "N2") + " " + CCashier.m_pCashier.m_pCurrency.m_pValueXml.GetAttribute("sCode");
    }

    /// <summary>
    /// The current row's amount in the region's currency (shown when the menu's "Prikaz osnovne
    /// valute za vnos" is on).
    /// </summary>
    public void InitializeCurrencies()
    {
        DataGridViewRow pRow = m_pDataGrid.CurrentRow;
        if (pRow == null || pRow.IsNewRow)
        {
            return;
        }
        // The currency column always gets the register's currency code, and the display column
        // gets the amount as N2 text, or nothing for a non-decimal amount.
        pRow.Cells["rDirectAmount"].Value = CCashier.m_pCashier.m_pCurrency.m_pValueXml.GetAttribute("sCode");
        pRow.Cells["iAmountDisplay"].Value = pRow.Cells["iAmount"].Value is decimal ? CCommon.PRICE_ROUNDSTR((decimal)pRow.Cells["iAmount"].Value, "N2") : null;
    }

    /// <summary>
    /// An amount typed into a cell counts at once, not only when the cell is left.
    /// </summary>
    public void OnCurrentCellDirtyStateChanged(object pSource, EventArgs pArgs)
    {
        try
        {
            // Committing while the cell is dirty raises CellValueChanged, which OnValueChanged
            // turns into fresh figures. Other columns keep the usual commit on leaving the cell.
            if (m_pDataGrid.IsCurrentCellDirty && m_pDataGrid.CurrentCell.OwningColumn.Name == "iAmount")
            {
                m_pDataGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnValueChanged(object pSource, DataGridViewCellEventArgs pArgs)
    {
        try
        {
            // Header events (row -1) and any column but the amount are ignored.
            if (pArgs.RowIndex < 0 || m_pDataGrid.Columns[pArgs.ColumnIndex].Name != "iAmount")
            {
                return;
            }
            RefreshPayment();
            InitializeCurrencies();
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// A new row proposes the next payment method not used yet, for what is still to pay.
    /// </summary>
    public void OnDefaultValuesNeeded(object pSource, DataGridViewRowEventArgs pArgs)
    {
        try
        {
            // Collects the methods already on the rows and the decimal amounts paid, skipping the
            // new row.
            decimal iPaid = 0;
            ArrayList aUsed = new ArrayList();
            foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
            {
                if (pRow.IsNewRow)
                {
                    continue;
                }
                aUsed.Add(pRow.Cells["iPaymentTerm"].Tag);
                iPaid += pRow.Cells["iAmount"].Value is decimal ? (decimal)pRow.Cells["iAmount"].Value : 0;
            }
            // The first method in m_aPayments order is proposed when its iPayment is on no row and
            // its bCashierVisible is not "false". If every method is used, the row's method is
            // left as it is.
            foreach (XmlElement pPayment in PaymentTerms.m_aPayments)
            {
                bool bUsed = false;
                foreach (object pUsed in aUsed)
                {
                    bUsed = bUsed || (pUsed is XmlElement && ((XmlElement)pUsed).GetAttribute("iPayment") == pPayment.GetAttribute("iPayment"));
                }
                if (bUsed == false && pPayment.GetAttribute("bCashierVisible") != "false")
                {
                    PaymentTerms.Set(pPayment, pArgs.Row);
                    break;
                }
            }
            // The amount is what is left of the total, never below 0: a total of 50 with 30
            // entered proposes 20, and with 60 entered it proposes 0.
            SetAmount(pArgs.Row, Math.Max(0, (decimal)m_pPageCashier.m_pTotal.m_pValue - iPaid));
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The row the user adds, his current one, gets a new row's payment method and amount unless
    /// DefaultValuesNeeded gave them already: Mono does not raise it (it raises this one as the
    /// new row is entered).
    /// </summary>
    public void OnUserAddedRow(object pSource, DataGridViewRowEventArgs pArgs)
    {
        try
        {
            DataGridViewRow pRow = m_pDataGrid.CurrentRow;
            // A row whose method Tag is already set has its defaults and is left alone, so they
            // are never applied twice.
            if (pRow != null && pRow.Cells["iPaymentTerm"].Tag == null)
            {
                OnDefaultValuesNeeded(pSource, new DataGridViewRowEventArgs(pRow));
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The keypad types into the current amount as the keyboard does; its Enter ends the payment
    /// as F12 does.
    /// </summary>
    public void OnKeypadKeyDown(object pSource, KeyEventArgs pArgs)
    {
        try
        {
            // The keypad's Enter goes through OnKeyUp as F12, so it ends the payment the same way.
            if (pArgs.KeyCode == Keys.Enter)
            {
                OnKeyUp(pSource, new KeyEventArgs(Keys.F12));
                return;
            }
            // There is nothing to type into without an editable current cell.
            if (m_pDataGrid.CurrentCell == null || m_pDataGrid.CurrentCell.ReadOnly)
            {
                return;
            }
            // As a typed key: a key that starts the edit replaces the proposed amount (all of it
            // selected), later keys go where the caret is.
            m_pDataGrid.BeginEdit(true);
            // Only a TextBox editor can take the keys.
            TextBox pEditor = m_pDataGrid.EditingControl as TextBox;
            if (pEditor == null)
            {
                return;
            }
            // Backspace deletes the selection, or the character before the caret when nothing is
            // selected. At the start with nothing selected, it deletes nothing.
            if (pArgs.KeyCode == Keys.Back)
            {
                if (pEditor.SelectionLength == 0 && pEditor.SelectionStart > 0)
                {
                    pEditor.Select(pEditor.SelectionStart - 1, 1);
                }
                pEditor.SelectedText = "";
            }
            else
            {
                // The comma key types the culture's decimal separator; any other key types its
                // offset from D0, so D7 types 7.
                pEditor.SelectedText = pArgs.KeyCode == Keys.Oemcomma ? System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator : ((int)(pArgs.KeyCode - Keys.D0)).ToString();
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The cash drawer button shows while a cash drawer is set up (Options/CashDrawer) and the
    /// menu's "Prikaz pladilnega dne" is on.
    /// </summary>
    public void InitCashDrawer()
    {
        XmlElement pCashDrawer = COptions.m_pOptions["Options"]["CashDrawer"];
        // A missing section, or a type that isn't an int, counts as Disabled.
        int iType = (pCashDrawer == null ? null : CXml.XmlToObj(typeof(int), pCashDrawer.GetAttribute("iType")) as int?) ?? (int)COptions.CashDrawerType.Disabled;
        bool bDisplay = CXml.XmlToObj(typeof(bool), COptions.m_pOptions["Options"]["WndPayment"].GetAttribute("bDisplayCashDrawer")) as bool? != false;
        // Shown only when both conditions hold: a drawer type is set, and the display option isn't
        // stored as false.
        m_pCashDrawer.Visible = bDisplay && iType != (int)COptions.CashDrawerType.Disabled;
    }

    /// <summary>
    /// The title shows the loyalty card the cash register has read, with its balance.
    /// </summary>
    public void InitializeLoyaltESystem()
    {
        // The title is reset first, so calling this on every OnLoad never appends the card twice.
        base.Text = CTranslator.Translate("WndPayment_4EF45A96", "Plačilo");
        if (m_pPageCashier != null && m_pPageCashier.m_pLoyaltESystemAnswer is CLoyaltESystem.TCardData)
        {
            CLoyaltESystem.TCardData pCard = (CLoyaltESystem.TCardData)m_pPageCashier.m_pLoyaltESystemAnswer;
            // Only a card answer of type TCardData is shown, as its number and its balance with
            // two decimals.
            base.Text += " - " + pCard.m_iCardNumber + ": " + pCard.m_iBalance.ToString("N2");
        }
    }

    /// <summary>
    /// Finish ends as F12 does; the cash drawer opens; the notice, the agreed discount and the
    /// source document are asked for; the prepayment date is asked for and the serviced flag
    /// toggled.
    /// </summary>
    public override void OnSubmit(object pSource, EventArgs pArgs)
    {
        try
        {
            // The Finish button takes the same path as the F12 key.
            if (pSource == m_pFinish)
            {
                OnKeyUp(pSource, new KeyEventArgs(Keys.F12));
            }
            else if (pSource == m_pCashDrawer)
            {
                // The drawer opens on demand, whatever has been paid.
                CManager.CashDrawer(true);
            }
            else if (pSource == m_pNotice || pSource == m_pDiscount || pSource == m_pSourceDocument || pSource == m_pPrepaymentPaidDateButton)
            {
                // The four input buttons share one dialog labelled with the button's text. The
                // discount is asked for as a decimal, the prepayment date as a date and the others
                // as text, each prefilled with its current value. Cancelling changes nothing.
                CWndInput.Instance.SetDefaults();
                CWndInput.Instance.m_sDescription = ((CButton)pSource).Text;
                CWndInput.Instance.m_pType = pSource == m_pDiscount ? typeof(decimal) : (pSource == m_pPrepaymentPaidDateButton ? typeof(DateTime) : typeof(string));
                CWndInput.Instance.m_pValue = pSource == m_pNotice && m_pDataGrid.CurrentRow != null ? m_pDataGrid.CurrentRow.Cells["iNotice"].Value : (pSource == m_pDiscount ? (object)m_pPageCashier.m_iDiscount : (pSource == m_pSourceDocument ? (object)m_pPageCashier.m_sSourceDocument : m_pPrepaymentPaidDate));
                if (CWndInput.Instance.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                if (pSource == m_pNotice && m_pDataGrid.CurrentRow != null)
                {
                    m_pDataGrid.CurrentRow.Cells["iNotice"].Value = CWndInput.Instance.m_pValue;
                }
                else if (pSource == m_pDiscount)
                {
                    // A result that isn't a decimal sets the discount to 0. OnLoad then resets the
                    // rows from the page's total, dropping the amounts entered so far.
                    m_pPageCashier.m_iDiscount = CWndInput.Instance.m_pValue is decimal ? (decimal)CWndInput.Instance.m_pValue : 0;
                    OnLoad(null, null);
                }
                else if (pSource == m_pSourceDocument)
                {
                    m_pPageCashier.m_sSourceDocument = CWndInput.Instance.m_pValue as string;
                }
                else
                {
                    // The prepayment date keeps the dialog's value when it is a value type,
                    // otherwise null.
                    m_pPrepaymentPaidDate = CWndInput.Instance.m_pValue as ValueType;
                }
            }
            else if (pSource == m_pPrepaymentServicedButton)
            {
                // The serviced flag flips: true becomes false, and false or null becomes true.
                m_pPrepaymentServiced = !(m_pPrepaymentServiced as bool? == true);
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
};
