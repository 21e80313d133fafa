partial class CPageCashier : CPage {
    /// <summary>
    /// The window whose toolbar carries the Add and Delete buttons; the constructor sets it to
    /// CWndManager.Instance, and OnSubmit recognises those toolbar buttons by comparing the sender
    /// with its controls.
    /// </summary>
    public CWindow m_pOwnerWindow;
    /// <summary>
    /// The current cashier element from the GetCashiers response. LoadCashier attaches the
    /// cashier's Office, and the office's Region, as child elements, so the currency path
    /// Office/Region@sCurrency used for display needs a successful LoadCashier first.
    /// </summary>
    public System.Xml.XmlElement m_pXmlCashier;
    public bool m_bVerifyStockDisabled;
    public CPanel m_pLayout;
    public System.Windows.Forms.ToolTip m_pToolTip;
    public bool m_bContainerLocked;
    public CPictureBox m_pLockContainer;
    public CPictureBox m_pResetContainer;
    public CMovableControl m_pDataGridContainer;
    public CDataGridView m_pDataGrid;
    /// <summary>
    /// The GetCashiers response that owns m_pXmlCashier; the Office and Region nodes are imported
    /// into this document so they can be appended under the cashier element.
    /// </summary>
    public CCommunicationDocument m_pRCashiers;
    /// <summary>
    /// Touch keyboard elements from GetTouchKeyboards, keyed by their iTouchKeyboard as a boxed
    /// int; a missing key reads as null, which OnTouchSubmit relies on before showing a submenu.
    /// </summary>
    public System.Collections.Hashtable m_pRTouchKeyboards;
    /// <summary>
    /// The GetStorages response for the cashier's office; GetStorage falls back to its first
    /// Storage when the cashier has none of its own.
    /// </summary>
    public CCommunicationDocument m_pRStorages;
    public CButton m_pCashDrawer;
    /// <summary>
    /// The F3 shortcut button; InitializeWeight relabels it when a scale is enabled, because F3
    /// then reads the scale instead of editing the amount directly.
    /// </summary>
    public CButton m_pAmount;
    public CButton m_pItem;
    /// <summary>
    /// Computer and sequence of the first stored document LoadDocuments read into this one;
    /// OpenDocument clears both and CreateDocument sends them as the new document's source.
    /// </summary>
    public System.ValueType m_iSourceComputer;
    public System.ValueType m_iSourceSequence;
    /// <summary>
    /// The sDocument attribute of that source document, kept beside its key and cleared together
    /// with it.
    /// </summary>
    public string m_sSourceDocument;
    public bool m_bExpirityWarned;
    public System.DateTime m_pPriceActionsLicenseLastWarning;
    public System.Windows.Forms.FlowLayoutPanel m_pDocumentDates;
    public System.Windows.Forms.Label m_pCreatedTitle;
    public System.Windows.Forms.Label m_pServicedTitle;
    /// <summary>
    /// Backing field of m_iDiscount. OpenDocument writes it directly to reset the discount without
    /// the setter's recalculations, because it recalculates once itself at the end.
    /// </summary>
    public decimal p_iDiscount;
    /// <summary>
    /// One entry per shown touch keyboard, keyed by the keyboard's iTouchKeyboard; the key also
    /// names its saved position element TouchMenu{key}.
    /// </summary>
    public readonly System.Collections.Generic.Dictionary<int, CPageCashier.TTouchMenu> m_pTouchMenus;
    /// <summary>
    /// The shortcut buttons that have their own field (item, amount, amount +1), kept as a group
    /// after the constructor creates them.
    /// </summary>
    public System.Collections.ArrayList m_aShortcuts;
    /// <summary>
    /// The document's partner element from GetPartners, or null for none. SelectPrinter chooses the
    /// partner printer while it is set, and CreateDocument copies only the element and its
    /// attributes, not its children.
    /// </summary>
    public System.Xml.XmlElement m_pXmlPartner;
    /// <summary>
    /// The partner's chosen cost centre, only meaningful with m_pXmlPartner set; it is cleared
    /// whenever the partner is.
    /// </summary>
    public System.Xml.XmlElement m_pXmlPartnersCostCenter;
    public CPictureBox m_pPartner;
    public CPictureBox m_pPartnerRemove;
    public CPictureBox m_pPartnerUpdate;
    public CButton m_pDocumentType;
    /// <summary>
    /// Backing field of the read-only m_iDocumentType; OpenDocument and the document type button
    /// are the only writers shown here.
    /// </summary>
    public int p_iDocumentType;
    /// <summary>
    /// The document total; InitializeLastDocument reads it as the last document's total, which only
    /// works because Finish calls it before OpenDocument clears the basket.
    /// </summary>
    public CTextBox m_pTotal;
    public CDateTimePicker m_pServiced;
    public CDateTimePicker m_pCreated;
    public CPictureBox m_pNotice;
    public CPictureBox m_pInternalNotice;
    public CPictureBox m_pOrderNumber;
    public string m_sLcdLine1;
    public string m_sLcdLine2;
    /// <summary>
    /// Notice, internal notice and order number of the document; null means unset, and the Update
    /// methods show a red icon for any non-null value.
    /// </summary>
    public string m_sNotice;
    public string m_sInternalNotice;
    public string m_sOrderNumber;
    public CScanner.ScannerDelegate m_pScannerDelegate;
    /// <summary>
    /// The receipt printer combo; its items hold a CHtmlPrinter, except the first, whose null value
    /// means "no printer" and sends the document to the print preview.
    /// </summary>
    public CComboBox m_pPrinter;
    /// <summary>
    /// Number of copies, 1 to 5, each item's value being the int itself; PrintDocument falls back
    /// to 1 when the value is not an int.
    /// </summary>
    public CComboBox m_pNumCopies;
    /// <summary>
    /// When unchecked, Finish stores the document without printing it.
    /// </summary>
    public CCheckBox m_pPrinterEnabled;
    public CButton m_pShortcutDiscount;
    public CPictureBox m_pOfficesStock;
    /// <summary>
    /// Price list sent with GetItems; 0 means none, and no iPriceList is then sent.
    /// </summary>
    public int m_iPriceList;
    /// <summary>
    /// TDocument keys of every stored document read by LoadDocuments into the current one;
    /// OpenDocument empties it.
    /// </summary>
    public System.Collections.ArrayList m_aCollectedDocuments;
    public CPaymentTerm m_pProformaPaymentTerm;
    public System.Windows.Forms.ContextMenuStrip m_pMenu;
    /// <summary>
    /// The drop-down of the context menu's fast payment item; InitializeMenuFastPayments rebuilds
    /// it each time m_pMenu opens.
    /// </summary>
    public System.Windows.Forms.ContextMenuStrip m_pMenuFastPayments;
    /// <summary>
    /// The fast payment menu items keyed by their iPayment, rebuilt together with the drop-down.
    /// </summary>
    public System.Collections.Hashtable m_pFastPaymentsButtons;
    public System.Collections.Hashtable m_pPriceListsButtons;
    /// <summary>
    /// While true, CalculateTotal does nothing; OpenDocument sets it around clearing the rows.
    /// </summary>
    public bool m_bCalculateTotalDisabled;
    /// <summary>
    /// While true, DisplayItem sends nothing to the customer display.
    /// </summary>
    public bool m_bDisplayItemDisabled;
    public bool m_bInitializeItemInfoDisabled;
    /// <summary>
    /// Backing field of m_bAddingDocument; true only while Finish sends the document.
    /// </summary>
    public bool p_bAddingDocument;
    public CButton m_pExtraDiscount;
    public CButton m_pFinish;
    public CButton m_pGisPrestigeSwitch;
    public CButton m_pSwitchTouchMenu;
    /// <summary>
    /// OnTick toggles m_pSwitchTouchMenu's colour on each tick of this timer and ignores ticks from
    /// any other sender.
    /// </summary>
    public System.Windows.Forms.Timer m_pSwitchTouchMenuTimer;
    public CButton m_pAmountIncrement;
    public CButton m_pAmountQuarter;
    public CButton m_pAmountHalf;
    public CButton m_pAmountDecrement;
    public System.Windows.Forms.FlowLayoutPanel m_pShortcutsRight;
    /// <summary>
    /// The Relax Prestige customer set on the document as a pair of keys; the cached answer is
    /// reused only while both keys equal the ones it was given for.
    /// </summary>
    public System.ValueType m_iRelaxPrestigeCustomer1;
    public System.ValueType m_iRelaxPrestigeCustomer2;
    public string m_sRelaxPrestigeCustomerCipher;
    public string m_sRelaxPrestigeCustomerTitle;
    public string m_sRelaxPrestigeCustomerAddress;
    public string m_sRelaxPrestigeCustomerPost;
    public string m_sRelaxPrestigeCustomerCity;
    public string m_sRelaxPrestigeCustomerCountry;
    public string m_sRelaxPrestigeCustomerCountryTitle;
    public readonly System.Collections.Generic.List<CButton> m_aDiscountButtons;
    public readonly System.Collections.Generic.List<CLabel> m_aDiscountLabels;
    public CButton m_pKSPrestigeLogin;
    public CButton m_pKSPrestigeLogout;
    /// <summary>
    /// The card KS Prestige returned at login, or null; InitializeKSPrestige shows login without it
    /// and logout with it.
    /// </summary>
    public CKSPrestige.Answer m_pKSPrestigeAnswer;
    public CButton m_pLoyaltESystemLogin;
    public CButton m_pLoyaltESystemLogout;
    /// <summary>
    /// The current loyalty card's data, or null without a card. Card removal and logout clear it,
    /// and received data sets it unless it carries an error.
    /// </summary>
    public System.ValueType m_pLoyaltESystemAnswer;
    public System.ValueType m_pLoyaltESystemTransaction;
    /// <summary>
    /// Whether this page's four CLoyaltESystem handlers are attached, so InitializeLoyaltESystem
    /// attaches or detaches them only when the reader state changes.
    /// </summary>
    private bool m_bLoyaltESystemReader;
    /// <summary>
    /// While true, OpenDocument keeps the partner even when asked to clear it.
    /// </summary>
    public bool m_bStaticPartner;
    /// <summary>
    /// True only while the Relax Prestige credit window is open from
    /// DisplayRelaxPrestigeCustomersCredit.
    /// </summary>
    public bool m_bDisplayRelaxPrestigeCustomersCredit;
    /// <summary>
    /// The last Relax Prestige credit answer, error answers included;
    /// DisplayRelaxPrestigeCustomersCredit reuses it for the same customer pair.
    /// </summary>
    public CRelaxPrestige.Answer m_pRelaxPrestigeAnswer;
    /// <summary>
    /// Raised by Finish after the stored document is printed, with its computer and sequence, and
    /// before the next document is opened.
    /// </summary>
    public event CPageCashier.DocumentEventHandler DocumentAdded;
    /// <summary>
    /// The buyer's statistics asked for at the end of the sale, stored with the document.
    /// </summary>
    public System.Collections.Generic.Dictionary<int, CPageCashier.TBuyerStatValue> m_pBuyerStatValues;
    protected override void Dispose(bool bDisposing) {
        base.Dispose(bDisposing);
    }
    /// <summary>
    /// Same as the five-argument overload with bKeepPartner false, so the partner is cleared unless
    /// m_bStaticPartner holds it.
    /// </summary>
    public bool OpenDocument(int iCashier, int iDocumentType, bool bAddEmptyRow, bool bHideOtherDocumentTypes) {
        return OpenDocument(iCashier, iDocumentType, bAddEmptyRow, bHideOtherDocumentTypes, false);
    }
    /// <summary>
    /// Shows a line on the customer display through CManager.Display. A title with a non-zero price
    /// shows the price in angle brackets after it, and a non-null iTotal adds a total line in the
    /// region's currency. CalculateTotal calls this with only the total; SetRowByItem calls it with
    /// only the title and price.
    /// </summary>
    public void DisplayItem(string sTitle, System.ValueType iValue, System.ValueType iTotal) {
        if (m_bDisplayItemDisabled) {
            return;
        }
        try {
            string sTotal = null;
            if (iTotal != null) {
                // Needs m_pXmlCashier with Office/Region attached; CalculateTotal checks
                // m_pXmlCashier before passing a total.
                sTotal = CTranslator.Translate("PageCashier_4B4C92B2", "Skupaj") + ": " + CCommon.PRICE_ROUNDPSTR(iTotal, "N2") + " " + (CXml.XmlToObj(typeof(string), m_pXmlCashier["Office"]["Region"].Attributes["sCurrency"].Value) as string);
            }
            string sText = "";
            // A missing or zero price adds no text, so an item with no price shows its title
            // alone.
            if (iValue != null && (decimal)iValue != 0m) {
                sText = " <" + CCommon.PRICE_ROUNDPSTR(iValue, "0.00######") + ">";
            }
            CManager.Display(sTitle != null ? sTitle : "", sText, null, sTotal);
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Rebuilds the printer list from CHtmlPrinters with combo events switched off, so listeners do
    /// not react to the intermediate items, and selects the placeholder.
    /// </summary>
    public void InitializePrinters() {
        try {
            m_pPrinter.m_bEventsDisabled = true;
            m_pPrinter.Items.Clear();
            // The placeholder has a null value; SelectPrinter skips it and PrintDocument treats it
            // as "no printer".
            m_pPrinter.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageCashier_4B4C93B6", "Izberite tiskalnik")));
            foreach (System.Collections.Generic.KeyValuePair<string, CHtmlPrinter> pPrinter in CHtmlPrinters.Instance.m_pPrinters) {
                CHtmlPrinter pHtmlPrinter = pPrinter.Value;
                // Only these three printer types are offered; printers of any other type never
                // appear in the list.
                if (pHtmlPrinter.m_iType == HtmlPrinterType.Html || pHtmlPrinter.m_iType == HtmlPrinterType.Raw || pHtmlPrinter.m_iType == HtmlPrinterType.TringPartner) {
                    m_pPrinter.Items.Add(new CComboBoxItem(pHtmlPrinter, pHtmlPrinter.m_sTitle));
                }
            }
            ((System.Windows.Forms.ComboBox)m_pPrinter).SelectedIndex = 0;
            m_pPrinter.m_bEventsDisabled = false;
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// True when no row holds an item, so a grid that has only the trailing empty row counts as
    /// empty.
    /// </summary>
    public bool TableIsEmpty() {
        try {
            for (int i = 0; i < m_pDataGrid.Rows.Count; i++) {
                if (!RowIsEmpty(i)) {
                    return false;
                }
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
        return true;
    }
    /// <summary>
    /// A row is empty exactly when its iItem cell is null; text typed into its cipher without a
    /// found item does not make it filled. After a logged exception the row also counts as empty.
    /// </summary>
    public bool RowIsEmpty(System.Windows.Forms.DataGridViewRow pRow) {
        try {
            if (pRow.Cells["iItem"].Value != null) {
                return false;
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
        return true;
    }
    /// <summary>
    /// Same test as the row overload, by grid index.
    /// </summary>
    public bool RowIsEmpty(int iRow) {
        try {
            if (m_pDataGrid["iItem", iRow].Value != null) {
                return false;
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
        return true;
    }
    /// <summary>
    /// Fills the row with the item, with the normatives flag set and the item element fetched by
    /// the five-argument overload.
    /// </summary>
    public void SetRowByItem(System.Windows.Forms.DataGridViewRow pRow, System.ValueType iItem, bool bReadOnly) {
        try {
            SetRowByItem(pRow, iItem, bReadOnly, true);
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Fills the row with the item, letting the five-argument overload fetch the item element.
    /// </summary>
    public void SetRowByItem(System.Windows.Forms.DataGridViewRow pRow, System.ValueType iItem, bool bReadOnly, bool bRecurseNormatives) {
        try {
            SetRowByItem(pRow, iItem, bReadOnly, bRecurseNormatives, null);
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Returns the grid's trailing empty row, creating one only when the last row is filled or the
    /// grid has no rows; repeated calls therefore never stack empty rows. Returns null only when
    /// creating the row fails.
    /// </summary>
    public System.Windows.Forms.DataGridViewRow AddRow() {
        System.Windows.Forms.DataGridViewRow pRow = null;
        try {
            // Reuse case: the existing trailing empty row is returned untouched, without the info
            // cells being set again.
            if (m_pDataGrid.Rows.Count > 0 && RowIsEmpty(m_pDataGrid.Rows.Count - 1)) {
                return m_pDataGrid.Rows[m_pDataGrid.Rows.Count - 1];
            }
            int iRow = m_pDataGrid.Rows.Add();
            pRow = m_pDataGrid.Rows[iRow];
            // The eight price and tax cells are replaced with CDataGridViewInfoCell instances
            // bound to this page, each told which figure it shows; a new row gets them before any
            // value is written.
            CDataGridViewInfoCell pCellOutputTaxPercent = new CDataGridViewInfoCell(this);
            pCellOutputTaxPercent.m_iType = CDataGridViewInfoCell.Type.OutputTaxPercent;
            pRow.Cells["iOutputTaxPercent"] = pCellOutputTaxPercent;
            CDataGridViewInfoCell pCellOriginalValueNett = new CDataGridViewInfoCell(this);
            pCellOriginalValueNett.m_iType = CDataGridViewInfoCell.Type.OriginalValueNett;
            pRow.Cells["iOriginalValueNett"] = pCellOriginalValueNett;
            CDataGridViewInfoCell pCellOriginalValue = new CDataGridViewInfoCell(this);
            pCellOriginalValue.m_iType = CDataGridViewInfoCell.Type.OriginalValue;
            pRow.Cells["iOriginalValue"] = pCellOriginalValue;
            CDataGridViewInfoCell pCellDiscount = new CDataGridViewInfoCell(this);
            pCellDiscount.m_iType = CDataGridViewInfoCell.Type.Discount;
            pRow.Cells["iDiscount"] = pCellDiscount;
            CDataGridViewInfoCell pCellValueNett = new CDataGridViewInfoCell(this);
            pCellValueNett.m_iType = CDataGridViewInfoCell.Type.ValueNett;
            pRow.Cells["iValueNett"] = pCellValueNett;
            CDataGridViewInfoCell pCellValue = new CDataGridViewInfoCell(this);
            pCellValue.m_iType = CDataGridViewInfoCell.Type.Value;
            pRow.Cells["iValue"] = pCellValue;
            CDataGridViewInfoCell pCellTotalNett = new CDataGridViewInfoCell(this);
            pCellTotalNett.m_iType = CDataGridViewInfoCell.Type.TotalNett;
            pRow.Cells["iTotalNett"] = pCellTotalNett;
            CDataGridViewInfoCell pCellTotal = new CDataGridViewInfoCell(this);
            pCellTotal.m_iType = CDataGridViewInfoCell.Type.Total;
            pRow.Cells["iTotal"] = pCellTotal;
            // Empties the new row through SetRowByItem, which also recalculates the document
            // total.
            SetRowByItem(pRow, null, false);
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
        return pRow;
    }
    /// <summary>
    /// Print preview callback: pData must be an object array whose first element is the document.
    /// The text is built for the printer chosen in the preview; the callback returns null after a
    /// logged failure.
    /// </summary>
    public static System.Text.StringBuilder PrintCallBack(object pData) {
        try {
            object[] pParameters = pData as object[];
            CCommunicationDocument pDocument = pParameters[0] as CCommunicationDocument;
            System.Text.StringBuilder pStringBuilder = new System.Text.StringBuilder();
            CDocument.GetDocumentString(pDocument, null, CWndPrintPreview.Instance.GetPrinter(), pStringBuilder);
            return pStringBuilder;
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
            return null;
        }
    }
    /// <summary>
    /// The notice icon turns red while a notice is set; OpenDocument resets the notice and calls
    /// this so the icon follows.
    /// </summary>
    public void UpdateNotice() {
        try {
            if (m_sNotice == null) {
                m_pNotice.Image = CImage.FromStream(CResources.GetBase64Resource("notice.gif.b64", "RCDATA"));
            } else {
                m_pNotice.Image = CImage.FromStream(CResources.GetBase64Resource("notice_red.gif.b64", "RCDATA"));
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// The internal notice icon turns red while an internal notice is set.
    /// </summary>
    public void UpdateInternalNotice() {
        try {
            if (m_sInternalNotice == null) {
                m_pInternalNotice.Image = CImage.FromStream(CResources.GetBase64Resource("internalnotice.gif.b64", "RCDATA"));
            } else {
                m_pInternalNotice.Image = CImage.FromStream(CResources.GetBase64Resource("internalnotice_red.gif.b64", "RCDATA"));
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// The order number icon turns red while an order number is set.
    /// </summary>
    public void UpdateOrderNumber() {
        try {
            if (m_sOrderNumber == null) {
                m_pOrderNumber.Image = CImage.FromStream(CResources.GetBase64Resource("ordernumber.gif.b64", "RCDATA"));
            } else {
                m_pOrderNumber.Image = CImage.FromStream(CResources.GetBase64Resource("ordernumber_red.gif.b64", "RCDATA"));
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Adds the toolbar's Add and Delete buttons to the base buttons; OnSubmit maps them to the
    /// item selector and to DeleteRow.
    /// </summary>
    public override void InitializeButtons() {
        try {
            base.InitializeButtons();
            m_pOwnerWindow.m_pToolbarButtons.Controls["Add"].Show();
            m_pOwnerWindow.m_pToolbarButtons.Controls["Delete"].Show();
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// The document-wide discount percent. Setting it recalculates every row, relabels the amount
    /// shortcut and refreshes the KS Prestige buttons; reading it has no side effects.
    /// </summary>
    public decimal m_iDiscount {
        get {
            return p_iDiscount;
        }
        set {
            try {
                // The field is set before CalculateTotal runs, because the row calculations read
                // the discount from it.
                p_iDiscount = value;
                CalculateTotal();
                InitializeWeight();
                InitializeKSPrestige();
            } catch (System.Exception pException) {
                string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
                CDebug.Debug(sLog);
                CDebug.Write(sLog);
                CDebug.SendMail("Debug report", sLog);
                CDebug.Show(sLog, CDebug.Error);
            }
        }
    }
    /// <summary>
    /// Read-only; OpenDocument and the document type button change it through p_iDocumentType.
    /// </summary>
    public int m_iDocumentType {
        get {
            return p_iDocumentType;
        }
    }
    /// <summary>
    /// Setting it disables the basket grid for as long as it is true, so no row can be edited while
    /// the document is being stored.
    /// </summary>
    public bool m_bAddingDocument {
        get {
            return p_bAddingDocument;
        }
        set {
            try {
                p_bAddingDocument = value;
                m_pDataGrid.Enabled = !value;
            } catch (System.Exception pException) {
                string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
                CDebug.Debug(sLog);
                CDebug.Write(sLog);
                CDebug.SendMail("Debug report", sLog);
                CDebug.Show(sLog, CDebug.Error);
            }
        }
    }
    /// <summary>
    /// Locks or unlocks the layout: the basket container and every touch menu container stop or
    /// start moving, and column resizing follows. The lock picture and its tooltip swap, and the
    /// reset cell is only shown while unlocked.
    /// </summary>
    public void LockContainer(bool bLock) {
        try {
            m_pDataGridContainer.m_bLocked = bLock;
            m_pDataGrid.AllowUserToResizeColumns = !bLock;
            foreach (System.Collections.Generic.KeyValuePair<int, CPageCashier.TTouchMenu> pTouchMenu in m_pTouchMenus) {
                // Touch containers created later by InitializeTouchMenus do not get this flag;
                // InitializePage calls LockContainer after creating them.
                pTouchMenu.Value.m_pTouchContainer.m_bLocked = bLock;
            }
            if (bLock) {
                m_pLockContainer.Image = CImage.FromStream(CResources.GetBase64Resource("lock.gif.b64", "RCDATA"));
                m_pToolTip.SetToolTip(m_pLockContainer, CTranslator.Translate("PageCashier_4D07B3D9", "Odkleni Touch tipkovnico"));
                m_pLayout["pResetContainer"].m_bVisible = false;
            } else {
                m_pLockContainer.Image = CImage.FromStream(CResources.GetBase64Resource("unlock.gif.b64", "RCDATA"));
                m_pToolTip.SetToolTip(m_pLockContainer, CTranslator.Translate("PageCashier_4D07B274", "Zakleni Touch tipkovnico"));
                m_pLayout["pResetContainer"].m_bVisible = true;
            }
            // Stored last, so a failure earlier in the method leaves the flag at its previous
            // value.
            m_bContainerLocked = bLock;
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Makes the subscription start cell of pRow editable, starting from now, when its item has a
    /// Subscription child, and read-only otherwise. The column is then shown only while some filled
    /// row has a subscription item; pass null to refresh only the column, as DeleteRow does.
    /// </summary>
    public void DisplaySubscriptionBegin(System.Windows.Forms.DataGridViewRow pRow) {
        try {
            bool bSet = false;
            if (pRow != null && pRow.Cells["pXmlItem"] != null) {
                System.Xml.XmlElement pXmlItem = pRow.Cells["pXmlItem"].Value as System.Xml.XmlElement;
                if (pXmlItem["Subscription"] != null) {
                    // The start date is reset to now each time the row's item is set.
                    pRow.Cells["pSubscriptionBegin"].Value = System.DateTime.Now;
                    pRow.Cells["pSubscriptionBegin"].ReadOnly = false;
                    pRow.Cells["pSubscriptionBegin"].Style.BackColor = System.Drawing.Color.FromArgb(239, 239, 244);
                    pRow.Cells["pSubscriptionBegin"].Style.SelectionBackColor = System.Drawing.Color.FromArgb(239, 239, 244);
                } else {
                    pRow.Cells["pSubscriptionBegin"].ReadOnly = true;
                    pRow.Cells["pSubscriptionBegin"].Style.BackColor = System.Drawing.Color.White;
                    pRow.Cells["pSubscriptionBegin"].Style.SelectionBackColor = System.Drawing.ColorTranslator.FromHtml("#B4D1F2");
                }
            }
            // Scans every filled row and stops at the first subscription item; with none left, the
            // column is hidden.
            for (int i = 0; i < m_pDataGrid.Rows.Count; i++) {
                if (RowIsEmpty(i)) {
                    continue;
                }
                System.Xml.XmlElement pXmlItem1 = m_pDataGrid.Rows[i].Cells["pXmlItem"].Value as System.Xml.XmlElement;
                if (pXmlItem1["Subscription"] != null) {
                    bSet = true;
                    break;
                }
            }
            m_pDataGrid.Columns["pSubscriptionBegin"].Visible = bSet;
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Numbers filled rows by their grid position, so an empty row between them still uses up a
    /// number: filled rows at indices 0 and 2 get 1 and 3.
    /// </summary>
    public void CalculateSequence() {
        try {
            for (int i = 0; i < m_pDataGrid.Rows.Count; i++) {
                if (RowIsEmpty(i)) {
                    continue;
                }
                m_pDataGrid.Rows[i].Cells["iSequence"].Value = i + 1;
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Saves the current layout under the cashier's options for the current screen mode (FullScreen
    /// or Normal). The saved layout is the basket container's bounds, each column's width by column
    /// name, and each touch container's bounds under TouchMenu{key}. PositionTouchMenu reads these
    /// same names back, and COptions.SaveOptions writes the file.
    /// </summary>
    public void RememberTouchMenuPositions() {
        try {
            System.Xml.XmlElement pXmlOptions = GetCurrentCashierOptions();
            string sFullScreen;
            if (CWndManager.Instance.m_bFullScreen) {
                sFullScreen = "FullScreen";
            } else {
                sFullScreen = "Normal";
            }
            // GetCurrentCashierOptions guarantees Positions/Normal and Positions/FullScreen exist,
            // so only the children below them need creating here.
            if (pXmlOptions["Positions"][sFullScreen]["DataGrid"] == null) {
                pXmlOptions["Positions"][sFullScreen].AppendChild(COptions.m_pOptions.CreateElement("DataGrid"));
            }
            pXmlOptions["Positions"][sFullScreen]["DataGrid"].SetAttribute("iLeft", CXml.ObjToXml(m_pDataGridContainer.Left));
            pXmlOptions["Positions"][sFullScreen]["DataGrid"].SetAttribute("iTop", CXml.ObjToXml(m_pDataGridContainer.Top));
            pXmlOptions["Positions"][sFullScreen]["DataGrid"].SetAttribute("iWidth", CXml.ObjToXml(m_pDataGridContainer.Width));
            pXmlOptions["Positions"][sFullScreen]["DataGrid"].SetAttribute("iHeight", CXml.ObjToXml(m_pDataGridContainer.Height));
            if (pXmlOptions["Positions"][sFullScreen]["DataGrid"]["Columns"] == null) {
                pXmlOptions["Positions"][sFullScreen]["DataGrid"].AppendChild(COptions.m_pOptions.CreateElement("Columns"));
            }
            // Every column is saved, hidden ones included, each as an attribute named after the
            // column.
            for (int j = 0; j < m_pDataGrid.Columns.Count; j++) {
                System.Windows.Forms.DataGridViewColumn pColumn = m_pDataGrid.Columns[j];
                pXmlOptions["Positions"][sFullScreen]["DataGrid"]["Columns"].SetAttribute(pColumn.Name, CXml.ObjToXml(pColumn.Width));
            }
            foreach (System.Collections.Generic.KeyValuePair<int, CPageCashier.TTouchMenu> pTouchMenu in m_pTouchMenus) {
                int iTouchKeyboard = pTouchMenu.Key;
                string sName = string.Format("TouchMenu{0}", iTouchKeyboard);
                CMovableControl pTouchContainer = pTouchMenu.Value.m_pTouchContainer;
                if (pXmlOptions["Positions"][sFullScreen][sName] == null) {
                    pXmlOptions["Positions"][sFullScreen].AppendChild(COptions.m_pOptions.CreateElement(sName));
                }
                pXmlOptions["Positions"][sFullScreen][sName].SetAttribute("iLeft", CXml.ObjToXml(pTouchContainer.Left));
                pXmlOptions["Positions"][sFullScreen][sName].SetAttribute("iTop", CXml.ObjToXml(pTouchContainer.Top));
                pXmlOptions["Positions"][sFullScreen][sName].SetAttribute("iWidth", CXml.ObjToXml(pTouchContainer.Width));
                pXmlOptions["Positions"][sFullScreen][sName].SetAttribute("iHeight", CXml.ObjToXml(pTouchContainer.Height));
            }
            COptions.SaveOptions();
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// The extra discount button exists only on document type 22, where it is titled as a bonus
    /// percentage; for other types it is removed from its layout cell.
    /// </summary>
    public void InitializeExtraDiscount() {
        try {
            bool bVisible = false;
            if (m_iDocumentType == 22) {
                bVisible = true;
                m_pExtraDiscount.Text = CTranslator.Translate("PageCashier_512606D9", "Bonus") + " %";
            }
            if (bVisible) {
                // Adding it only when it has no parent keeps repeated calls from adding it twice.
                if (m_pExtraDiscount.Parent == null) {
                    m_pLayout["pExtraDiscount"].Controls.Add(m_pExtraDiscount);
                }
            } else if (m_pExtraDiscount.Parent != null) {
                m_pExtraDiscount.Parent.Controls.Remove(m_pExtraDiscount);
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Shows the previous document's total, payment and change once a payment was made, and hides
    /// the item info panel while it shows. Window updates are locked around the changes; because
    /// every exception is caught inside, the unlock after the try always runs.
    /// </summary>
    public void InitializeLastDocument() {
        CWndManager.Instance.LockWindowUpdate();
        try {
            bool bVisible = false;
            // CWndPayment keeps the last payment's figures; a zero payment hides the panel.
            if (CWndPayment.Instance.m_iPayment != 0m) {
                bVisible = true;
                string sCurrency = CXml.XmlToObj(typeof(string), m_pXmlCashier["Office"]["Region"].Attributes["sCurrency"].Value) as string;
                ((System.Windows.Forms.Label)m_pLayout["pLastDocumentTotal"].Label).Text = CCommon.PRICE_ROUNDPSTR(m_pTotal.m_pValue, "N2") + " " + sCurrency;
                ((System.Windows.Forms.Label)m_pLayout["pLastDocumentPayment"].Label).Text = CCommon.PRICE_ROUNDSTR(CWndPayment.Instance.m_iPayment, "N2") + " " + sCurrency;
                ((System.Windows.Forms.Label)m_pLayout["pLastDocumentPayback"].Label).Text = CCommon.PRICE_ROUNDSTR(CWndPayment.Instance.m_iPayback, "N2") + " " + sCurrency;
            }
            if (bVisible) {
                // Only hidden here; nothing in this method shows the item info panel again.
                m_pLayout["pItemInfoContainer"].m_bVisible = false;
            }
            m_pLayout["pLastDocumentContainer"].m_bVisible = bVisible;
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
        CWndManager.Instance.UnLockWindowUpdate();
    }
    /// <summary>
    /// Asks for the entry dates of a ticket item in the row. Returns false without a dialog for a
    /// null or empty row or a non-ticket item. Otherwise it returns true once the dialog has been
    /// shown, whether or not it was confirmed.
    /// </summary>
    public bool SetRowEntriesDates(System.Windows.Forms.DataGridViewRow pRow) {
        try {
            if (pRow == null) {
                return false;
            }
            if (RowIsEmpty(pRow)) {
                return false;
            }
            System.Xml.XmlElement pXmlItem = pRow.Cells["pXmlItem"].Value as System.Xml.XmlElement;
            if (pXmlItem == null) {
                return false;
            }
            if (pXmlItem["Ticket"] == null) {
                return false;
            }
            CWndEntriesDates.Instance.m_pXmlItem = pXmlItem;
            // The dialog starts from the row's current dates, or none for a new row.
            CWndEntriesDates.Instance.m_pXmlEntriesDates = pRow.Cells["pEntriesDates"].Value as System.Xml.XmlElement;
            // Only a confirmed dialog changes the row; the stored dates then travel with the item
            // in CreateDocument, and the button column's text changes to offer changing them.
            if (CWndEntriesDates.Instance.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                System.Xml.XmlElement pXmlEntriesDates = CWndEntriesDates.Instance.m_pXmlEntriesDates;
                pRow.Cells["pEntriesDates"].Value = pXmlEntriesDates;
                pRow.Cells["pSetEntriesDates"].Value = CTranslator.Translate("PageCashier_4FEF0CC6", "Spremeni datume prehodov");
                LastRow();
            }
            return true;
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
            return false;
        }
    }
    /// <summary>
    /// Chooses the receipt printer from the Cashier options by title. Without a partner it uses
    /// sPrinter, else sDefaultPrinter; with a partner it uses sPrinterPartner, else
    /// sDefaultPrinter. When no configured title matches a listed printer, the current choice
    /// stays.
    /// </summary>
    public void SelectPrinter() {
        try {
            string sPrinterCustomer = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Cashier"].GetAttribute("sPrinter")) as string;
            string sPrinterPartner = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Cashier"].GetAttribute("sPrinterPartner")) as string;
            string sDefaultPrinter = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Cashier"].GetAttribute("sDefaultPrinter")) as string;
            string sPrinter = null;
            if (m_pXmlPartner == null) {
                if (!string.IsNullOrEmpty(sPrinterCustomer)) {
                    sPrinter = sPrinterCustomer;
                } else if (!string.IsNullOrEmpty(sDefaultPrinter)) {
                    sPrinter = sDefaultPrinter;
                }
            } else if (!string.IsNullOrEmpty(sPrinterPartner)) {
                sPrinter = sPrinterPartner;
            } else if (!string.IsNullOrEmpty(sDefaultPrinter)) {
                sPrinter = sDefaultPrinter;
            }
            if (!string.IsNullOrEmpty(sPrinter)) {
                for (int i = 0; i < m_pPrinter.Items.Count; i++) {
                    CComboBoxItem pComboBoxItem = m_pPrinter.Items[i] as CComboBoxItem;
                    // Skips the placeholder, whose value is null.
                    if (pComboBoxItem.m_pValue == null) {
                        continue;
                    }
                    CHtmlPrinter pHtmlPrinter = pComboBoxItem.m_pValue as CHtmlPrinter;
                    if (pHtmlPrinter.m_sTitle == sPrinter) {
                        // Events are off while assigning, so choosing a printer in code does not
                        // run the combo's change handlers.
                        m_pPrinter.m_bEventsDisabled = true;
                        m_pPrinter.m_pValue = pHtmlPrinter;
                        m_pPrinter.m_bEventsDisabled = false;
                        break;
                    }
                }
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// F12 finishes the document on key release, and only while this page is the selected one.
    /// While a document is being stored, the key is swallowed and nothing else happens.
    /// </summary>
    public void OnKeyUp(object pSender, System.Windows.Forms.KeyEventArgs pEvent) {
        try {
            // Keys already handled elsewhere, and all keys while another page is selected, are
            // left alone.
            if (pEvent.Handled || m_pParent == null || (object)m_pParent.SelectedPage != this) {
                return;
            }
            System.Windows.Forms.Keys iKey = pEvent.KeyCode;
            if (iKey == System.Windows.Forms.Keys.F12) {
                pEvent.Handled = true;
                pEvent.SuppressKeyPress = true;
                if (m_bAddingDocument) {
                    pEvent.Handled = true;
                    return;
                }
                Finish(null);
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// The manager window's context menu is this page's menu only while the page is selected; the
    /// cursor returns to the trailing row.
    /// </summary>
    public void OnPageSelected(object pSender, System.EventArgs pEvent) {
        try {
            CWndManager.Instance.ContextMenuStrip = m_pMenu;
            LastRow();
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Removes the page's context menu before another page takes over.
    /// </summary>
    public void OnPageBeforeUnselected(object pSender, System.EventArgs pEvent) {
        try {
            CWndManager.Instance.ContextMenuStrip = null;
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Positions are saved per screen mode, so a mode switch re-applies the layout for the new
    /// mode.
    /// </summary>
    public void OnFullScreenToggled(object pSender, System.EventArgs pEvent) {
        try {
            PositionTouchMenu();
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Flashes the switch touch menu button between red and another colour on each tick of its
    /// timer.
    /// </summary>
    public void OnTick(object pSender, System.EventArgs pEvent) {
        try {
            if (pSender == m_pSwitchTouchMenuTimer) {
                if (m_pSwitchTouchMenu.BackColor == System.Drawing.Color.Red) {
                    m_pSwitchTouchMenu.BackColor = System.Drawing.ColorTranslator.FromHtml("#42A6FF");
                } else {
                    m_pSwitchTouchMenu.BackColor = System.Drawing.Color.Red;
                }
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Rebuilds the fast payments every time the context menu opens, so the list follows the
    /// current payment methods of the cashier's region.
    /// </summary>
    public void OnOpening(object pSender, System.ComponentModel.CancelEventArgs pArgs) {
        try {
            if (((object)(pSender)) == ((object)(m_pMenu))) {
                InitializeMenuFastPayments();
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// A changed working date can change item tax rates, so every row takes its item's current tax
    /// again.
    /// </summary>
    public void OnDateChanged(object pSender, CWndManager.DateChangedEventArgs pArgs) {
        try {
            ResetTaxes();
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Keeps the drop-down open when one of its items is clicked; it still closes for any other
    /// reason.
    /// </summary>
    public void OnClosing_DisableClosing(object pSender, System.Windows.Forms.ToolStripDropDownClosingEventArgs pArgs) {
        try {
            if (pArgs.CloseReason == System.Windows.Forms.ToolStripDropDownCloseReason.ItemClicked) {
                pArgs.Cancel = true;
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Labels the basket's summary row in the cipher column.
    /// </summary>
    public void OnSummaryColumnsBeforeDisplayValues(object pSender, CDataGridView.SummaryColumnsEventArgs pArgs) {
        try {
            pArgs.m_pSummary["sCipher"] = CTranslator.Translate("PageCashier_550015FA", "SKUPAJ") + ":";
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// The card reader raises this off the UI thread. While the manager window is hidden, the
    /// insertion is cancelled; otherwise the work is posted to the UI thread with BeginInvoke and
    /// this handler returns at once.
    /// </summary>
    public void OnCardInserted(object pSender, System.ComponentModel.CancelEventArgs pArgs) {
        try {
            try {
                if (!CWndManager.Instance.Visible) {
                    pArgs.Cancel = true;
                    return;
                }
                CPageCashier.CardInsertedDelegate pDelegate = new CPageCashier.CardInsertedDelegate(this.CardInsertedProcess);
                System.IAsyncResult pAsyncResult = BeginInvoke(pDelegate);
            } catch (System.Exception pInnerException) {
                // Failures of the posting itself are only logged, so the reader's thread never
                // gets the error dialog.
                CDebug.Debug("CPageCashier::OnCardInserted: " + pInnerException.Message);
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// The reader needs the project code and password filled into pArgs before this handler
    /// returns, so the work runs synchronously on the UI thread with Invoke rather than being
    /// posted. While the window is hidden, nothing is filled in.
    /// </summary>
    public void OnCardProjectSettings(object pSender, CLoyaltESystem.CardProjectSettingsEventArgs pArgs) {
        try {
            try {
                if (!CWndManager.Instance.Visible) {
                    return;
                }
                object[] pParameters = new object[] {pArgs};
                CPageCashier.CardProjectSettingsDelegate pDelegate = new CPageCashier.CardProjectSettingsDelegate(this.CardProjectSettingsProcess);
                object pAsyncResult = Invoke(pDelegate, pParameters);
            } catch (System.Exception pInnerException) {
                CDebug.Debug("CPageCashier::OnCardProjectSettings: " + pInnerException.Message);
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Card data is handled on the UI thread via BeginInvoke and ignored while the manager window
    /// is hidden.
    /// </summary>
    public void OnCardDataReceived(object pSender, CLoyaltESystem.CardDataEventArgs pArgs) {
        try {
            try {
                if (!CWndManager.Instance.Visible) {
                    return;
                }
                object[] pParameters = new object[] {pArgs};
                CPageCashier.CardDataReceivedDelegate pDelegate = new CPageCashier.CardDataReceivedDelegate(this.CardDataReceivedProcess);
                System.IAsyncResult pAsyncResult = BeginInvoke(pDelegate, pParameters);
            } catch (System.Exception pInnerException) {
                CDebug.Debug("CPageCashier::OnCardDataReceived: " + pInnerException.Message);
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Card removal is handled on the UI thread via BeginInvoke and ignored while the manager
    /// window is hidden.
    /// </summary>
    public void OnCardRemoved(object pSender, System.EventArgs pEvent) {
        try {
            try {
                if (!CWndManager.Instance.Visible) {
                    return;
                }
                CPageCashier.CardRemovedDelegate pDelegate = new CPageCashier.CardRemovedDelegate(this.CardRemovedProcess);
                System.IAsyncResult pAsyncResult = BeginInvoke(pDelegate);
            } catch (System.Exception pInnerException) {
                CDebug.Debug("CPageCashier::OnCardRemoved: " + pInnerException.Message);
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Forgets the card and refreshes the loyalty buttons on this page and in the payment window;
    /// logout uses the same path as taking the card out.
    /// </summary>
    public void CardRemovedProcess() {
        try {
            m_pLoyaltESystemAnswer = null;
            InitializeLoyaltESystem();
            CWndPayment.Instance.InitializeLoyaltESystem();
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Puts the cursor into the cipher cell of the trailing empty row in edit mode, adding that row
    /// when the grid is empty or its last row is filled.
    /// </summary>
    public void LastRow() {
        try {
            // A cell whose edit cannot be committed keeps the focus, and nothing moves.
            if (!m_pDataGrid.EndEdit()) {
                return;
            }
            if (m_pDataGrid.Rows.Count == 0) {
                // After this AddRow the last row is empty, so the next check adds no second row.
                AddRow();
            }
            if (!RowIsEmpty(m_pDataGrid.Rows.Count - 1)) {
                AddRow();
            }
            m_pDataGrid.CurrentCell = m_pDataGrid["sCipher", m_pDataGrid.Rows.Count - 1];
            m_pDataGrid.BeginEdit(true);
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// The cash register page: the basket (a grid of items with amounts, prices, discounts and
    /// taxes) in a movable container, the touch menus of the cashier's touch keyboards beside it,
    /// the document's partner, type, dates and notices above it, and the total, the printer and
    /// the last document on the right. F12 (or the finish button) takes the payment and stores the
    /// document. Built once; CWndManager keeps it in m_pPageCashier.
    /// </summary>
    public CPageCashier() {
        // The readonly collections are created before the try, so they exist even if building the
        // controls fails.
        m_pTouchMenus = new System.Collections.Generic.Dictionary<int, CPageCashier.TTouchMenu>();
        m_aDiscountButtons = new System.Collections.Generic.List<CButton>();
        m_aDiscountLabels = new System.Collections.Generic.List<CLabel>();
        try {
            // The page subscribes to the manager window's key, full screen and date events further
            // down, so it must be built after CWndManager.Instance exists.
            m_pOwnerWindow = CWndManager.Instance;
            Text = CTranslator.Translate("WndManager_CASHIER", "Blagajna");
            m_pRTouchKeyboards = new System.Collections.Hashtable();
            m_aShortcuts = new System.Collections.ArrayList();
            m_aCollectedDocuments = new System.Collections.ArrayList();
            m_pFastPaymentsButtons = new System.Collections.Hashtable();
            m_pPriceListsButtons = new System.Collections.Hashtable();
            m_pToolTip = new System.Windows.Forms.ToolTip();
            // A new page starts on document type 1; InitializePage opens its first document with
            // this type.
            p_iDocumentType = 1;
            // The layout starts locked; InitializePage applies this with LockContainer once the
            // touch menus exist.
            m_bContainerLocked = true;

            m_pLayout = new CPanel();
            // The layout is described as an HTML-like table whose id attributes become the named
            // cells reached through m_pLayout["id"] below and in other methods. pResetContainer
            // and pLastDocumentContainer are toggled with m_bVisible, and pWorkspace holds the
            // movable basket and touch menus.
            m_pLayout.Initialize(
                "<table>" +
                    "<tr height=\"34px\">" +
                        "<td width=\"*\" style=\"padding: 2px\" id=\"pHeader\"></td>" +
                    "</tr>" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\" id=\"pWorkspace\"></td>" +
                        "<td width=\"230px\" style=\"padding: 2px\">" +
                            "<table>" +
                                "<tr height=\"24px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageCashier_TOTAL", "Skupaj")) + "</td></tr>" +
                                "<tr height=\"40px\"><td width=\"*\" id=\"pTotal\"></td></tr>" +
                                "<tr height=\"40px\"><td width=\"*\" id=\"pFinish\"></td></tr>" +
                                "<tr height=\"40px\"><td width=\"*\" id=\"pCashDrawer\"></td></tr>" +
                                "<tr height=\"40px\"><td width=\"*\" id=\"pExtraDiscount\"></td></tr>" +
                                "<tr height=\"26px\"><td width=\"*\" id=\"pPrinter\"></td></tr>" +
                                "<tr height=\"26px\"><td width=\"60px\" id=\"pNumCopies\"></td><td width=\"*\" id=\"pPrinterEnabled\"></td></tr>" +
                                "<tr height=\"80px\" id=\"pLastDocumentContainer\"><td width=\"*\">" +
                                    "<table>" +
                                        "<tr height=\"*\"><td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageCashier_LASTTOTAL", "Znesek")) + "</td><td width=\"*\"><a id=\"pLastDocumentTotal\" horizontalalignment=\"right\"></a></td></tr>" +
                                        "<tr height=\"*\"><td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageCashier_LASTPAYMENT", "Plačano")) + "</td><td width=\"*\"><a id=\"pLastDocumentPayment\" horizontalalignment=\"right\"></a></td></tr>" +
                                        "<tr height=\"*\"><td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageCashier_LASTPAYBACK", "Vračilo")) + "</td><td width=\"*\"><a id=\"pLastDocumentPayback\" horizontalalignment=\"right\"></a></td></tr>" +
                                    "</table>" +
                                "</td></tr>" +
                                "<tr height=\"80px\" id=\"pItemInfoContainer\"><td width=\"*\"><a id=\"pItemInfo\"></a></td></tr>" +
                                "<tr height=\"*\"><td width=\"*\"></td></tr>" +
                            "</table>" +
                        "</td>" +
                    "</tr>" +
                    "<tr height=\"30px\">" +
                        "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\" id=\"pShortcuts\"></td>" +
                        "<td width=\"30px\" bgcolor=\"#808080\" id=\"pResetContainer\"></td>" +
                        "<td width=\"30px\" bgcolor=\"#808080\" id=\"pLockContainer\"></td>" +
                    "</tr>" +
                "</table>");
            m_pLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            Controls.Add(m_pLayout);

            // Header: document type, partner, dates and the notices.
            System.Windows.Forms.FlowLayoutPanel pHeader = new System.Windows.Forms.FlowLayoutPanel();
            pHeader.Dock = System.Windows.Forms.DockStyle.Fill;
            m_pLayout["pHeader"].Controls.Add(pHeader);
            // The document type button; OnSubmit switches between types 1 and 5 on each click.
            m_pDocumentType = new CButton();
            m_pDocumentType.Size = new System.Drawing.Size(140, 28);
            m_pDocumentType.Submit += new System.EventHandler(OnSubmit);
            pHeader.Controls.Add(m_pDocumentType);
            // Each header picture box is routed to OnSubmit, which tells them apart by reference.
            m_pPartner = NewPictureBox(pHeader, "add.gif.b64", CTranslator.Translate("PageCashier_PARTNER", "Izberi partnerja"));
            m_pPartnerUpdate = NewPictureBox(pHeader, "update.gif.b64", CTranslator.Translate("PageCashier_PARTNERUPDATE", "Popravi partnerja"));
            m_pPartnerRemove = NewPictureBox(pHeader, "delete.gif.b64", CTranslator.Translate("PageCashier_PARTNERREMOVE", "Odstrani partnerja"));
            m_pDocumentDates = new System.Windows.Forms.FlowLayoutPanel();
            m_pDocumentDates.AutoSize = true;
            pHeader.Controls.Add(m_pDocumentDates);
            m_pCreatedTitle = new System.Windows.Forms.Label();
            m_pCreatedTitle.AutoSize = true;
            m_pCreatedTitle.Text = CTranslator.Translate("PageCashier_CREATED", "Datum");
            m_pDocumentDates.Controls.Add(m_pCreatedTitle);
            m_pCreated = new CDateTimePicker();
            m_pCreated.Value = System.DateTime.Now;
            m_pDocumentDates.Controls.Add(m_pCreated);
            m_pServicedTitle = new System.Windows.Forms.Label();
            m_pServicedTitle.AutoSize = true;
            m_pServicedTitle.Text = CTranslator.Translate("PageCashier_SERVICED", "Datum opravljene storitve");
            m_pDocumentDates.Controls.Add(m_pServicedTitle);
            m_pServiced = new CDateTimePicker();
            m_pServiced.Value = System.DateTime.Now;
            m_pDocumentDates.Controls.Add(m_pServiced);
            m_pNotice = NewPictureBox(pHeader, "notice.gif.b64", CTranslator.Translate("PageCashier_NOTICE", "Opomba"));
            m_pInternalNotice = NewPictureBox(pHeader, "internalnotice.gif.b64", CTranslator.Translate("PageCashier_INTERNALNOTICE", "Interna opomba"));
            m_pOrderNumber = NewPictureBox(pHeader, "ordernumber.gif.b64", CTranslator.Translate("PageCashier_ORDERNUMBER", "Številka naročila"));

            // The basket.
            m_pDataGridContainer = new CMovableControl();
            m_pLayout["pWorkspace"].Controls.Add(m_pDataGridContainer);
            // Resizing the workspace re-applies the layout through PositionTouchMenu.
            m_pLayout["pWorkspace"].m_pPanel.Resize += new System.EventHandler(OnWorkspaceResize);
            m_pDataGrid = new CDataGridView();
            m_pDataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            // Rows are only added and removed in code (AddRow, DeleteRow), never by the grid
            // itself.
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            // Editing a cell ends in OnCellEndEdit, which looks up a typed cipher and
            // recalculates.
            m_pDataGrid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(OnCellEndEdit);
            m_pDataGridContainer.Controls.Add(m_pDataGrid);
            // iItem and pXmlItem are hidden: iItem decides whether a row is filled, and pXmlItem
            // holds the item element that the subscription, ticket and tax logic read.
            AddColumn("iItem", "iItem", typeof(int), null, false, true);
            AddColumn("pXmlItem", "pXmlItem", typeof(object), null, false, true);
            AddColumn("iSequence", CTranslator.Translate("PageCashier_SEQUENCE", "Zap."), typeof(int), null, true, false).Width = 40;
            // The cipher is the only editable text column; typing or scanning a cipher into it
            // selects the item.
            AddColumn("sCipher", CTranslator.Translate("PageCashier_CIPHER", "Šifra"), typeof(string), null, false, false).Width = 90;
            AddColumn("sTitle", CTranslator.Translate("PageCashier_ITEM", "Artikel"), typeof(string), null, true, false).Width = 180;
            AddColumn("iAmount", CTranslator.Translate("PageCashier_AMOUNT", "Količina"), typeof(decimal), "N3", false, false).Width = 70;
            AddColumn("sUnit", CTranslator.Translate("PageCashier_UNIT", "Enota"), typeof(string), null, true, false).Width = 45;
            AddColumn("iOriginalValueNett", CTranslator.Translate("PageCashier_ORIGINALVALUENETT", "Cena brez DDV"), typeof(decimal), "N2", true, true);
            AddColumn("iOriginalValue", CTranslator.Translate("PageCashier_ORIGINALVALUE", "MP cena"), typeof(decimal), "N2", true, false).Width = 75;
            // Amount and discount are editable per row; CalculateRow derives every other price
            // column from them.
            AddColumn("iDiscount", CTranslator.Translate("PageCashier_DISCOUNT", "Popust %"), typeof(decimal), "N2", false, false).Width = 60;
            AddColumn("iValueNett", CTranslator.Translate("PageCashier_VALUENETT", "Cena s pop. brez DDV"), typeof(decimal), "N2", true, true);
            AddColumn("iValue", CTranslator.Translate("PageCashier_VALUE", "Cena s pop."), typeof(decimal), "N2", true, true);
            AddColumn("iOutputTaxPercent", CTranslator.Translate("PageCashier_TAX", "DDV %"), typeof(decimal), "N2", true, false).Width = 50;
            AddColumn("iTotalNett", CTranslator.Translate("PageCashier_TOTALNETT", "Znesek brez DDV"), typeof(decimal), "N2", true, true);
            AddColumn("iTotal", CTranslator.Translate("PageCashier_ITEMTOTAL", "Znesek"), typeof(decimal), "N2", true, false).Width = 85;
            AddColumn("pSubscriptionBegin", CTranslator.Translate("PageCashier_SUBSCRIPTIONBEGIN", "Začetek naročnine"), typeof(System.DateTime), null, true, true);
            AddColumn("pEntriesDates", "pEntriesDates", typeof(object), null, true, true);
            AddColumn("pSetEntriesDates", CTranslator.Translate("PageCashier_ENTRIESDATES", "Datumi prehodov"), typeof(string), null, true, true);

            // Total, finish, cash drawer and the extra discount.
            m_pTotal = new CTextBox(typeof(decimal));
            m_pTotal.ReadOnly = true;
            m_pTotal.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            m_pTotal.Font = new System.Drawing.Font("Arial", 20f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            m_pLayout["pTotal"].Controls.Add(m_pTotal);
            m_pFinish = new CButton();
            m_pFinish.Text = CTranslator.Translate("PageCashier_FINISH", "Zaključi (F12)");
            m_pFinish.Submit += new System.EventHandler(OnSubmit);
            m_pLayout["pFinish"].Controls.Add(m_pFinish);
            m_pCashDrawer = new CButton();
            m_pCashDrawer.Text = CTranslator.Translate("PageCashier_CASHDRAWER", "Odpri predalnik");
            m_pCashDrawer.Submit += new System.EventHandler(OnSubmit);
            m_pLayout["pCashDrawer"].Controls.Add(m_pCashDrawer);
            m_pExtraDiscount = new CButton();
            m_pExtraDiscount.Submit += new System.EventHandler(OnSubmit);

            // Receipt printer, copies and whether the receipt is printed at all.
            m_pPrinter = new CComboBox();
            m_pLayout["pPrinter"].Controls.Add(m_pPrinter);
            m_pNumCopies = new CComboBox();
            // Copies 1 to 5; the first item, 1, is selected by default.
            for (int i = 1; i <= 5; i++) {
                m_pNumCopies.Items.Add(new CComboBoxItem(i, i.ToString()));
            }
            m_pNumCopies.SelectedIndex = 0;
            m_pLayout["pNumCopies"].Controls.Add(m_pNumCopies);
            m_pPrinterEnabled = new CCheckBox();
            m_pPrinterEnabled.Text = CTranslator.Translate("PageCashier_PRINT", "Tiskaj");
            // Printing is on by default for every finished document.
            m_pPrinterEnabled.Checked = true;
            m_pLayout["pPrinterEnabled"].Controls.Add(m_pPrinterEnabled);
            // The last document panel stays hidden until InitializeLastDocument has a payment to
            // show.
            m_pLayout["pLastDocumentContainer"].m_bVisible = false;

            // Shortcut bar.
            CPanel pShortcuts = new CPanel();
            pShortcuts.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
            m_pShortcutsContainer = pShortcuts;
            m_pShortcutsRight = new System.Windows.Forms.FlowLayoutPanel();
            m_pShortcutsRight.Dock = System.Windows.Forms.DockStyle.Fill;
            pShortcuts["pShortcuts"].Controls.Add(m_pShortcutsRight);
            // The shortcut buttons carry the keys OnKeyDown and OnKeyUp handle: F2 item, F3
            // amount, F4 delete, F5 amount +1, F12 finish.
            m_pItem = CWndManager.Instance.AddShortcutButton(m_pShortcutsRight, System.Windows.Forms.Keys.F2, CTranslator.Translate("PageCashier_ITEMLOWER", "artikel"));
            m_pAmount = CWndManager.Instance.AddShortcutButton(m_pShortcutsRight, System.Windows.Forms.Keys.F3, CTranslator.Translate("PageCashier_AMOUNTLOWER", "količina"));
            CWndManager.Instance.AddShortcutButton(m_pShortcutsRight, System.Windows.Forms.Keys.F4, CTranslator.Translate("PageCashier_DELETELOWER", "briši art."));
            m_pAmountIncrement = CWndManager.Instance.AddShortcutButton(m_pShortcutsRight, System.Windows.Forms.Keys.F5, CTranslator.Translate("PageCashier_AMOUNTINCREMENT", "količina +1"));
            CWndManager.Instance.AddShortcutButton(m_pShortcutsRight, System.Windows.Forms.Keys.F12, CTranslator.Translate("PageCashier_FINISHLOWER", "zaključi"));
            // The delete and finish shortcut buttons are not kept in m_aShortcuts.
            m_aShortcuts.AddRange(new object[] {m_pItem, m_pAmount, m_pAmountIncrement});

            m_pResetContainer = new CPictureBox();
            // The reset picture starts as a blank 24×24 image; its tooltip describes it.
            m_pResetContainer.Image = new System.Drawing.Bitmap(24, 24);
            m_pResetContainer.Submit += new System.EventHandler(OnSubmit);
            m_pToolTip.SetToolTip(m_pResetContainer, CTranslator.Translate("PageCashier_RESET", "Ponastavi postavitev"));
            m_pLayout["pResetContainer"].Controls.Add(m_pResetContainer);
            m_pLockContainer = new CPictureBox();
            m_pLockContainer.Submit += new System.EventHandler(OnSubmit);
            m_pLayout["pLockContainer"].Controls.Add(m_pLockContainer);

            // Context menu: the fast payments (rebuilt on opening) finish the document at once.
            m_pMenu = new System.Windows.Forms.ContextMenuStrip();
            // Opening the menu rebuilds the fast payments, so they are never built here.
            m_pMenu.Opening += new System.ComponentModel.CancelEventHandler(OnOpening);
            System.Windows.Forms.ToolStripMenuItem pFastPayments = new System.Windows.Forms.ToolStripMenuItem(CTranslator.Translate("PageCashier_FASTPAYMENTS", "Hitro plačilo"));
            m_pMenuFastPayments = new System.Windows.Forms.ContextMenuStrip();
            pFastPayments.DropDown = m_pMenuFastPayments;
            m_pMenu.Items.Add(pFastPayments);
            System.Windows.Forms.ToolStripMenuItem pStornoTicket = new System.Windows.Forms.ToolStripMenuItem(CTranslator.Translate("PageCashier_STORNOTICKET", "Storno vstopnice"));
            // OnSubmit recognises this menu item by its Name.
            pStornoTicket.Name = "StornoTicket";
            pStornoTicket.Click += new System.EventHandler(OnSubmit);
            m_pMenu.Items.Add(pStornoTicket);

            // The page's own selection events set and clear the manager window's context menu.
            PageSelected += new System.EventHandler(OnPageSelected);
            PageBeforeUnselected += new System.EventHandler(OnPageBeforeUnselected);
            // Key handlers sit on the manager window, so each one checks that this page is the
            // selected one before acting.
            CWndManager.Instance.KeyDown += new System.Windows.Forms.KeyEventHandler(OnKeyDown);
            CWndManager.Instance.KeyUp += new System.Windows.Forms.KeyEventHandler(OnKeyUp);
            CWndManager.Instance.FullScreenToggled += new System.EventHandler(OnFullScreenToggled);
            CWndManager.Instance.DateChanged += new CWndManager.DateChangedEventHandler(OnDateChanged);
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    private CPictureBox NewPictureBox(System.Windows.Forms.Control pParent, string sResource, string sToolTip) {
        CPictureBox pPictureBox = new CPictureBox();
        pPictureBox.Size = new System.Drawing.Size(28, 28);
        pPictureBox.Image = CImage.FromStream(CResources.GetBase64Resource(sResource, "RCDATA"));
        pPictureBox.Submit += new System.EventHandler(OnSubmit);
        m_pToolTip.SetToolTip(pPictureBox, sToolTip);
        pParent.Controls.Add(pPictureBox);
        return pPictureBox;
    }
    private CDataGridViewTextBoxColumn AddColumn(string sName, string sTitle, System.Type pType, string sFormat, bool bReadOnly, bool bHidden) {
        CDataGridViewTextBoxColumn pColumn = new CDataGridViewTextBoxColumn(sName, sTitle, pType, sFormat);
        pColumn.ReadOnly = bReadOnly;
        pColumn.Visible = !bHidden;
        pColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        m_pDataGrid.Columns.Add(pColumn);
        return pColumn;
    }
    /// <summary>
    /// Loads the cashier of this workstation (the first of its booking cashiers, else the first
    /// cashier) with its office, region and storages, its touch keyboards and the printers, and
    /// opens an empty receipt when the basket is empty.
    /// </summary>
    public override void InitializePage() {
        try {
            base.InitializePage();
            // The cashier already loaded is kept. Otherwise this computer's first BookingCashier
            // is used, and without one iCashier stays null, for which LoadCashier takes the first
            // cashier.
            System.ValueType iCashier = null;
            if (m_pXmlCashier != null) {
                iCashier = CXml.XmlToObj(typeof(int), m_pXmlCashier.GetAttribute("iCashier")) as System.ValueType;
            } else {
                CCommunicationDocument pComputers = Send(Request("GetComputers", "iComputer", CManager.Computer));
                System.Xml.XmlElement pXmlComputer = pComputers == null ? null : pComputers["Packet"]["Computer"];
                if (pXmlComputer != null && pXmlComputer["BookingCashier"] != null) {
                    iCashier = CXml.XmlToObj(typeof(int), pXmlComputer["BookingCashier"].GetAttribute("iCashier")) as System.ValueType;
                }
            }
            // Without a cashier, the page is left as it is, with no touch menus and no document
            // opened.
            if (!LoadCashier(iCashier)) {
                return;
            }
            InitializeTouchMenus();
            // A printer the cashier chose stays when the page is selected again (CPagePrinters
            // rebuilds the list when the printers change); until then the default is chosen.
            if (m_pPrinter.m_pValue == null) {
                InitializePrinters();
                SelectPrinter();
            }
            // Returning to the page keeps a basket that still holds items; only an empty one gets
            // a new document.
            if (TableIsEmpty()) {
                OpenDocument((int)CXml.XmlToObj(typeof(int), m_pXmlCashier.GetAttribute("iCashier")), m_iDocumentType, true, false, false);
            }
            InitializeExtraDiscount();
            InitializeKSPrestige();
            InitializeLoyaltESystem();
            // Applied after InitializeTouchMenus, because the lock flag must reach the touch
            // containers just created.
            LockContainer(m_bContainerLocked);
            PositionTouchMenu();
            LastRow();
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Builds a one-command packet: Packet/sCommand with attribute name/value pairs taken two at a
    /// time from aAttributes. For example, Request("GetItems", "iItem", 5) gives a GetItems element
    /// with iItem set to 5. A trailing name without a value is ignored.
    /// </summary>
    private static CCommunicationDocument Request(string sCommand, params object[] aAttributes) {
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
        for (int i = 0; i + 1 < aAttributes.Length; i += 2) {
            pRequest["Packet"][sCommand].SetAttribute((string)aAttributes[i], CXml.ObjToXml(aAttributes[i + 1]));
        }
        return pRequest;
    }
    /// <summary>
    /// Sends a packet over the manager's session with its connection timeouts and returns the
    /// response as a CCommunicationDocument, or null when the reply is not one.
    /// </summary>
    private static CCommunicationDocument Send(CCommunicationDocument pRequest) {
        return CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
    }
    /// <summary>
    /// m_pXmlCashier becomes the cashier iCashier (or the first cashier for null) with its Office
    /// and the office's Region as children; m_pRStorages its storages. False, with the reason
    /// shown, when there is no such cashier.
    /// </summary>
    public bool LoadCashier(System.ValueType iCashier) {
        try {
            m_pRCashiers = Send(Request("GetCashiers", "iCashier", iCashier));
            // The first Cashier of the response is taken, so a null iCashier yields the first
            // cashier listed.
            System.Xml.XmlElement pXmlCashier = m_pRCashiers == null ? null : m_pRCashiers["Packet"]["Cashier"];
            if (pXmlCashier == null) {
                CDebug.Show(CTranslator.Translate("PageCashier_NOCASHIER", "Blagajna ni določena."), CDebug.Error);
                return false;
            }
            CCommunicationDocument pOffices = Send(Request("GetOffices", "iOffice", CXml.XmlToObj(typeof(int), pXmlCashier.GetAttribute("iOffice")), "sLanguage", CManager.RegistryLanguage));
            // The office is imported only when the response has one and the cashier element has
            // none yet; ImportNode copies it deeply because XmlNode.AppendChild accepts only nodes
            // owned by the same document.
            if (pOffices != null && pOffices["Packet"]["Office"] != null && pXmlCashier["Office"] == null) {
                System.Xml.XmlElement pXmlOffice = pXmlCashier.AppendChild(pXmlCashier.OwnerDocument.ImportNode(pOffices["Packet"]["Office"], true)) as System.Xml.XmlElement;
                CCommunicationDocument pRegions = Send(Request("GetRegions", "iRegion", CXml.XmlToObj(typeof(int), pXmlOffice.GetAttribute("iRegion"))));
                // The region goes under the office element, so Office/Region@sCurrency resolves
                // from the cashier element.
                if (pRegions != null && pRegions["Packet"]["Region"] != null && pXmlOffice["Region"] == null) {
                    pXmlOffice.AppendChild(pXmlCashier.OwnerDocument.ImportNode(pRegions["Packet"]["Region"], true));
                }
            }
            // Assigned only after the office and region are attached, so readers never see a
            // cashier without them when the lookups succeed.
            m_pXmlCashier = pXmlCashier;
            m_pRStorages = Send(Request("GetStorages", "iOffice", CXml.XmlToObj(typeof(int), pXmlCashier.GetAttribute("iOffice"))));
            return true;
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
            return false;
        }
    }
    /// <summary>
    /// The storage the cashier sells from: its first Storage, else the office's first storage.
    /// </summary>
    public System.ValueType GetStorage() {
        // A Storage child of the cashier element wins over the office's storages.
        if (m_pXmlCashier != null && m_pXmlCashier["Storage"] != null) {
            return CXml.XmlToObj(typeof(int), m_pXmlCashier["Storage"].GetAttribute("iStorage")) as System.ValueType;
        }
        if (m_pRStorages != null && m_pRStorages["Packet"]["Storage"] != null) {
            return CXml.XmlToObj(typeof(int), m_pRStorages["Packet"]["Storage"].GetAttribute("iStorage")) as System.ValueType;
        }
        return null;
    }
    /// <summary>
    /// Starts a new document of type iDocumentType on the cashier iCashier: the basket, the
    /// partner (unless bKeepPartner), the notices and the source document are cleared and the
    /// dates set to now; bAddEmptyRow leaves an empty row for the next item.
    /// bHideOtherDocumentTypes keeps the document type from being changed.
    /// </summary>
    public bool OpenDocument(int iCashier, int iDocumentType, bool bAddEmptyRow, bool bHideOtherDocumentTypes, bool bKeepPartner) {
        try {
            // The cashier is fetched again only when none is loaded or a different one is asked
            // for; when that fails, the current document is left untouched.
            if (m_pXmlCashier == null || (int)CXml.XmlToObj(typeof(int), m_pXmlCashier.GetAttribute("iCashier")) != iCashier) {
                if (!LoadCashier(iCashier)) {
                    return false;
                }
            }
            // Clearing the rows with CalculateTotal switched off avoids recalculating the rows
            // while they are removed; the total is recalculated once at the end.
            m_bCalculateTotalDisabled = true;
            m_pDataGrid.Rows.Clear();
            m_bCalculateTotalDisabled = false;
            p_iDocumentType = iDocumentType;
            m_pDocumentType.Text = CDocument.DocumentTypeTitle(iDocumentType);
            m_pDocumentType.Enabled = !bHideOtherDocumentTypes;
            // The partner is cleared only when neither the caller nor m_bStaticPartner keeps it.
            if (!bKeepPartner && !m_bStaticPartner) {
                m_pXmlPartner = null;
                m_pXmlPartnersCostCenter = null;
            }
            m_sNotice = null;
            m_sInternalNotice = null;
            m_sOrderNumber = null;
            UpdateNotice();
            UpdateInternalNotice();
            UpdateOrderNumber();
            // A new document has no source; LoadDocuments sets these after calling OpenDocument.
            m_iSourceComputer = null;
            m_iSourceSequence = null;
            m_sSourceDocument = null;
            m_aCollectedDocuments.Clear();
            // Written to the field, not through m_iDiscount, so the setter's recalculation and
            // refreshes do not run before the basket is ready.
            p_iDiscount = 0m;
            m_pCreated.Value = System.DateTime.Now;
            m_pServiced.Value = System.DateTime.Now;
            // With bAddEmptyRow false, the grid stays empty, so callers such as LoadDocuments can
            // add their own rows through AddRow.
            if (bAddEmptyRow) {
                AddRow();
            }
            InitializeExtraDiscount();
            CalculateTotal();
            return true;
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
            return false;
        }
    }
    /// <summary>
    /// Puts the item iItem into the row (pXmlItem when the caller already has it, else GetItems in
    /// the cashier's region and price list): cipher, title, unit, retail price, output tax, the
    /// document's discount and an amount of 1. A null item empties the row. bReadOnly keeps the
    /// cipher and the amount from being changed. bRecurseNormatives is kept for the callers: the
    /// normatives of an item are its production materials and are not sold with it.
    /// </summary>
    public void SetRowByItem(System.Windows.Forms.DataGridViewRow pRow, System.ValueType iItem, bool bReadOnly, bool bRecurseNormatives, System.Xml.XmlElement pXmlItem) {
        try {
            // Fetches the item only when the caller did not pass its element. The price list goes
            // along only when one is set, so m_iPriceList 0 leaves the server's default.
            if (iItem != null && pXmlItem == null) {
                CCommunicationDocument pResponse = Send(Request("GetItems", "iItem", iItem, "iPriceList", m_iPriceList != 0 ? (object)m_iPriceList : null, "sLanguage", CManager.RegistryLanguage));
                pXmlItem = pResponse == null ? null : pResponse["Packet"]["Item"];
                // An unknown item is reported, and the row is then emptied, because every cell
                // below is written from the null element.
                if (pXmlItem == null) {
                    CDebug.Show(CTranslator.Translate("PageCashier_ITEMNOTEXISTS", "Artikel ne obstaja."), CDebug.Error);
                }
            }
            // Every cell is written on each call, so a previous item's values never survive in the
            // row.
            pRow.Cells["iItem"].Value = pXmlItem == null ? null : CXml.XmlToObj(typeof(int), pXmlItem.GetAttribute("iItem"));
            pRow.Cells["pXmlItem"].Value = pXmlItem;
            pRow.Cells["sCipher"].Value = pXmlItem == null ? null : pXmlItem.GetAttribute("sCipher");
            pRow.Cells["sTitle"].Value = pXmlItem == null ? null : pXmlItem.GetAttribute("sTitle");
            pRow.Cells["sUnit"].Value = pXmlItem == null ? null : pXmlItem.GetAttribute("sUnit");
            // A new item always starts at amount 1; callers such as AddItem and LoadDocuments
            // overwrite it afterwards.
            pRow.Cells["iAmount"].Value = pXmlItem == null ? null : (object)1m;
            pRow.Cells["iOriginalValue"].Value = pXmlItem == null ? null : CXml.XmlToObj(typeof(decimal), pXmlItem.GetAttribute("iValue"));
            pRow.Cells["iOutputTaxPercent"].Value = pXmlItem == null ? null : CXml.XmlToObj(typeof(decimal), pXmlItem.GetAttribute("iOutputTaxPercent"));
            // The document's discount goes on each newly set item; zero is stored as null, so a
            // row without a discount reads 0 through ToDecimal.
            pRow.Cells["iDiscount"].Value = pXmlItem == null || m_iDiscount == 0m ? null : (object)m_iDiscount;
            // Read-only rows lock both cipher and amount; DeleteRow, SelectItem and the F3 and F5
            // keys all check the cipher or amount lock.
            pRow.Cells["sCipher"].ReadOnly = bReadOnly;
            pRow.Cells["iAmount"].ReadOnly = bReadOnly;
            // An emptied row is passed as null, so only the column's visibility is refreshed and
            // the cell's editability is left alone.
            DisplaySubscriptionBegin(pXmlItem == null ? null : pRow);
            CalculateRow(pRow);
            if (pXmlItem != null) {
                // The customer display shows the discounted price CalculateRow just computed.
                DisplayItem(pXmlItem.GetAttribute("sTitle"), pRow.Cells["iValue"].Value as System.ValueType, null);
            }
            CalculateTotal();
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Only a boxed decimal gives its value; null and any other type count as 0.
    /// </summary>
    private static decimal ToDecimal(object pValue) {
        return pValue is decimal ? (decimal)pValue : 0m;
    }
    /// <summary>
    /// A row's prices and amounts from its retail price (with tax), discount, tax rate and amount:
    /// value = price less the discount, total = value times amount to the cent, and the nett
    /// figures without the output tax.
    /// </summary>
    public void CalculateRow(System.Windows.Forms.DataGridViewRow pRow) {
        // An empty row loses its derived prices, so stale figures do not stay on a cleared row.
        if (pRow.Cells["iItem"].Value == null) {
            foreach (string sColumn in new string[] {"iOriginalValueNett", "iValueNett", "iValue", "iTotalNett", "iTotal"}) {
                pRow.Cells[sColumn].Value = null;
            }
            return;
        }
        // Example: price 12.20, discount 10%, tax 22%, amount 3 gives tax factor 1.22, value 10.98
        // and total 32.94. The nett figures are original 10.00, value 9.00 and total 27.00.
        decimal iOriginalValue = ToDecimal(pRow.Cells["iOriginalValue"].Value);
        decimal iTax = 1m + ToDecimal(pRow.Cells["iOutputTaxPercent"].Value) / 100m;
        // The unit price is kept to 6 decimals; only the row total is rounded to the cent, with
        // halves rounded away from zero.
        decimal iValue = System.Math.Round(iOriginalValue * (1m - ToDecimal(pRow.Cells["iDiscount"].Value) / 100m), 6);
        decimal iTotal = System.Math.Round(iValue * ToDecimal(pRow.Cells["iAmount"].Value), 2, System.MidpointRounding.AwayFromZero);
        pRow.Cells["iOriginalValueNett"].Value = System.Math.Round(iOriginalValue / iTax, 6);
        pRow.Cells["iValue"].Value = iValue;
        pRow.Cells["iValueNett"].Value = System.Math.Round(iValue / iTax, 6);
        pRow.Cells["iTotal"].Value = iTotal;
        // The nett total is derived from the already rounded gross total, so the gross total minus
        // the nett total is the row's tax to the cent, the figure CreateDocument sends.
        pRow.Cells["iTotalNett"].Value = System.Math.Round(iTotal / iTax, 2, System.MidpointRounding.AwayFromZero);
    }
    /// <summary>
    /// Recalculates every row, numbers them and shows the document's total (the sum of the rows'
    /// totals) and the total on the customer display.
    /// </summary>
    public void CalculateTotal() {
        // OpenDocument sets this flag while clearing rows; the next call after it is cleared
        // recalculates everything.
        if (m_bCalculateTotalDisabled) {
            return;
        }
        try {
            for (int i = 0; i < m_pDataGrid.Rows.Count; i++) {
                CalculateRow(m_pDataGrid.Rows[i]);
            }
            CalculateSequence();
            // The total is the sum of the rows' discounted, taxed totals, each rounded to the
            // cent.
            decimal iTotal = SumGross(m_pDataGrid, true, true, true);
            m_pTotal.m_pValue = iTotal;
            // The display is not told of a total for an empty basket or before a cashier is
            // loaded, since the currency comes from the cashier's region.
            if (!TableIsEmpty() && m_pXmlCashier != null) {
                DisplayItem(null, null, iTotal);
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Sum of the basket's rows: with bDiscount their totals, else their amounts at the retail
    /// price; with bTax with output tax, else without; with bRound each row to the cent.
    /// </summary>
    public static decimal SumGross(System.Windows.Forms.DataGridView pBasket, bool bDiscount, bool bTax, bool bRound) {
        return Sum(pBasket, bDiscount, bTax, bRound, false);
    }
    /// <summary>
    /// As SumGross, over the rows without a discount only (the ones a loyalty scheme may reward).
    /// </summary>
    public static decimal SumGrossWithout(System.Windows.Forms.DataGridView pBasket, bool bDiscount, bool bTax, bool bRound) {
        return Sum(pBasket, bDiscount, bTax, bRound, true);
    }
    private static decimal Sum(System.Windows.Forms.DataGridView pBasket, bool bDiscount, bool bTax, bool bRound, bool bWithoutDiscounted) {
        decimal iSum = 0m;
        foreach (System.Windows.Forms.DataGridViewRow pRow in pBasket.Rows) {
            // Empty rows never count; with bWithoutDiscounted, rows with any non-zero discount are
            // skipped too.
            if (pRow.Cells["iItem"].Value == null || (bWithoutDiscounted && ToDecimal(pRow.Cells["iDiscount"].Value) != 0m)) {
                continue;
            }
            decimal iTax = 1m + ToDecimal(pRow.Cells["iOutputTaxPercent"].Value) / 100m;
            // Example with the row above: bDiscount gives 32.94; without it, 12.20 × 3 = 36.60.
            // With bTax false, 32.94 / 1.22 = 27.00.
            decimal iRow = bDiscount ? ToDecimal(pRow.Cells["iTotal"].Value) : ToDecimal(pRow.Cells["iOriginalValue"].Value) * ToDecimal(pRow.Cells["iAmount"].Value);
            if (!bTax) {
                iRow = iRow / iTax;
            }
            // With bRound, each row is rounded before adding, so the sum can differ by cents from
            // rounding the unrounded sum.
            iSum += bRound ? System.Math.Round(iRow, 2, System.MidpointRounding.AwayFromZero) : iRow;
        }
        return iSum;
    }
    /// <summary>
    /// Ends the document: an empty basket is refused; the payment window takes the payment (a
    /// fast payment iFastPayment, the iPayment of a payment method, pays the whole total at
    /// once); the document with its items and payments is stored (AddDocument), a receipt booked
    /// (BookDocument), the receipt is printed on the chosen printer (or shown in the print preview
    /// when none is chosen), the cash drawer opens for cash and a new document is opened.
    /// </summary>
    public bool Finish(System.ValueType iFastPayment) {
        try {
            // A cell edit that cannot be committed stops the finish before anything is asked.
            if (!m_pDataGrid.EndEdit()) {
                return false;
            }
            if (TableIsEmpty()) {
                CDebug.Show(CTranslator.Translate("PageCashier_EMPTYDOCUMENT", "Dokument je prazen."), CDebug.Error);
                return false;
            }
            // Recalculated first, so the payment window and CreateDocument see current totals.
            CalculateTotal();
            // With buyer statistics in the registry, the buyer's are asked for first.
            m_pBuyerStatValues = null;
            // The stored values are reset on each finish, so a document without buyer statistics
            // never carries the previous one's.
            CCommunicationDocument pBuyerStats = Send(Request("GetBuyerStats"));
            if (pBuyerStats != null && pBuyerStats["Packet"]["BuyerStat"] != null) {
                CWndBuyerStats.Instance.m_pPageCashier = this;
                CWndBuyerStats.Instance.m_pBuyerStats = new System.Collections.Generic.Dictionary<int, CPageCashier.TBuyerStatValue>();
                // Cancelling the statistics or the payment returns to the basket with the document
                // unchanged.
                if (CWndBuyerStats.Instance.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                    LastRow();
                    return false;
                }
                m_pBuyerStatValues = CWndBuyerStats.Instance.m_pBuyerStats;
            }
            CWndPayment pPayment = CWndPayment.Instance;
            pPayment.m_pPageCashier = this;
            // A null iFastPayment lets the cashier choose the payment in the window.
            pPayment.m_iFastPayment = iFastPayment;
            if (pPayment.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                LastRow();
                return false;
            }
            // The flag is cleared in finally, so a failed send never leaves the grid disabled.
            m_bAddingDocument = true;
            CCommunicationDocument pResponse;
            try {
                pResponse = Send(CreateDocument(pPayment));
            } finally {
                m_bAddingDocument = false;
            }
            // When the server stores nothing, the basket stays as it is for another try.
            if (pResponse == null || pResponse["Packet"]["Document"] == null) {
                LastRow();
                return false;
            }
            System.Xml.XmlElement pXmlDocument = pResponse["Packet"]["Document"];
            // A receipt is booked as it is stored: its goods leave the cashier's storage.
            if (m_iDocumentType == CCommon.DOCUMENT_RECEIPT) {
                Send(Request("BookDocument", "iComputer", CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iComputer")), "iSequence", CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iSequence"))));
            }
            // The loyalty transaction is closed before the new document is opened, while the
            // payment window still holds this payment.
            LoyaltESystem.EndTransaction(this, pPayment);
            CPageCashier.DocumentEventArgs pArgs = new CPageCashier.DocumentEventArgs();
            pArgs.m_iComputer = CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iComputer")) as System.ValueType;
            pArgs.m_iSequence = CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iSequence")) as System.ValueType;
            // The drawer opens only when the payment window asks for it.
            if (pPayment.m_bCashDrawer) {
                CManager.CashDrawer(false);
            }
            if (m_pPrinterEnabled.Checked) {
                PrintDocument((int)pArgs.m_iComputer, (int)pArgs.m_iSequence);
            }
            // Called before OpenDocument, so the last document panel reads this document's total
            // from m_pTotal.
            InitializeLastDocument();
            // The handler is copied to a local before the null check, so a listener leaving
            // between the check and the call cannot cause a null call.
            CPageCashier.DocumentEventHandler pHandler = DocumentAdded;
            if (pHandler != null) {
                pHandler(this, pArgs);
            }
            // The next document keeps the type just used, on the same cashier, with a trailing
            // empty row.
            OpenDocument((int)CXml.XmlToObj(typeof(int), m_pXmlCashier.GetAttribute("iCashier")), m_iDocumentType, true, false, false);
            LastRow();
            return true;
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
            return false;
        }
    }
    /// <summary>
    /// The AddDocument packet of the basket: Document{iType, iStatus=3, iCashier, iCompany,
    /// iOffice, iStorage, pCreated, pServiced, iTotal, iPayment, iPayback, notices, source} with
    /// its Partner, Item{...} rows and Payment{iPayment, iType, sTitle, iValue} children.
    /// </summary>
    public CCommunicationDocument CreateDocument(CWndPayment pPayment) {
        CCommunicationDocument pRequest = new CCommunicationDocument();
        // The whole document is an AddDocument element of one packet; Finish sends it and expects
        // Packet/Document back.
        System.Xml.XmlElement pDocument = pRequest["Packet"].AppendChild(pRequest.CreateElement("AddDocument")) as System.Xml.XmlElement;
        pDocument.SetAttribute("iComputer", CXml.ObjToXml(CManager.Computer));
        pDocument.SetAttribute("iType", CXml.ObjToXml(m_iDocumentType));
        pDocument.SetAttribute("iStatus", CXml.ObjToXml(3));
        pDocument.SetAttribute("iCashier", CXml.ObjToXml(CXml.XmlToObj(typeof(int), m_pXmlCashier.GetAttribute("iCashier"))));
        pDocument.SetAttribute("iCompany", CXml.ObjToXml(CXml.XmlToObj(typeof(int), m_pXmlCashier.GetAttribute("iCompany"))));
        pDocument.SetAttribute("iOffice", CXml.ObjToXml(CXml.XmlToObj(typeof(int), m_pXmlCashier.GetAttribute("iOffice"))));
        pDocument.SetAttribute("iStorage", CXml.ObjToXml(GetStorage()));
        pDocument.SetAttribute("pCreated", CXml.ObjToXml(m_pCreated.Value));
        pDocument.SetAttribute("pServiced", CXml.ObjToXml(m_pServiced.Value));
        // Totals are recomputed from the rows, not taken from m_pTotal, with and without output
        // tax.
        pDocument.SetAttribute("iTotal", CXml.ObjToXml(SumGross(m_pDataGrid, true, true, true)));
        pDocument.SetAttribute("iTotalNett", CXml.ObjToXml(SumGross(m_pDataGrid, true, false, true)));
        pDocument.SetAttribute("iPayment", CXml.ObjToXml(pPayment.m_iPayment));
        pDocument.SetAttribute("iPayback", CXml.ObjToXml(pPayment.m_iPayback));
        pDocument.SetAttribute("iDiscount", CXml.ObjToXml(m_iDiscount));
        pDocument.SetAttribute("sNotice", CXml.ObjToXml(m_sNotice));
        pDocument.SetAttribute("sInternalNotice", CXml.ObjToXml(m_sInternalNotice));
        pDocument.SetAttribute("sOrderNumber", CXml.ObjToXml(m_sOrderNumber));
        pDocument.SetAttribute("iSourceComputer", CXml.ObjToXml(m_iSourceComputer));
        pDocument.SetAttribute("iSourceSequence", CXml.ObjToXml(m_iSourceSequence));
        // iPartner is copied as the raw attribute text. ImportNode with false copies the partner
        // and cost centre elements with their attributes only.
        if (m_pXmlPartner != null) {
            pDocument.SetAttribute("iPartner", m_pXmlPartner.GetAttribute("iPartner"));
            pDocument.AppendChild(pRequest.ImportNode(m_pXmlPartner, false));
            if (m_pXmlPartnersCostCenter != null) {
                pDocument.SetAttribute("iPartnersCostCenter", m_pXmlPartnersCostCenter.GetAttribute("iPartnersCostCenter"));
                pDocument.AppendChild(pRequest.ImportNode(m_pXmlPartnersCostCenter, false));
            }
        }
        // One Item per filled row, in grid order; empty rows are skipped.
        for (int i = 0; i < m_pDataGrid.Rows.Count; i++) {
            System.Windows.Forms.DataGridViewRow pRow = m_pDataGrid.Rows[i];
            if (RowIsEmpty(pRow)) {
                continue;
            }
            System.Xml.XmlElement pItem = pDocument.AppendChild(pRequest.CreateElement("Item")) as System.Xml.XmlElement;
            // Each listed cell is written as an attribute named after its column, nulls included.
            foreach (string sColumn in new string[] {"iItem", "iSequence", "sCipher", "sTitle", "sUnit", "iAmount", "iOriginalValue", "iDiscount", "iValue", "iOutputTaxPercent", "iTotalNett", "iTotal", "pSubscriptionBegin"}) {
                pItem.SetAttribute(sColumn, CXml.ObjToXml(pRow.Cells[sColumn].Value));
            }
            System.Xml.XmlElement pXmlItem = pRow.Cells["pXmlItem"].Value as System.Xml.XmlElement;
            // bService is true only when the item element's bService parses as true; a missing
            // item element or attribute gives false.
            pItem.SetAttribute("bService", CXml.ObjToXml(pXmlItem != null && true.Equals(CXml.XmlToObj(typeof(bool), pXmlItem.GetAttribute("bService")))));
            // Tax per row as gross total minus nett total: 32.94 − 27.00 = 5.94 for the example
            // row.
            pItem.SetAttribute("iOutputTaxTotal", CXml.ObjToXml(ToDecimal(pRow.Cells["iTotal"].Value) - ToDecimal(pRow.Cells["iTotalNett"].Value)));
            // Discount per row as the undiscounted amount to the cent minus the total: 36.60 −
            // 32.94 = 3.66 for the example row.
            pItem.SetAttribute("iDiscountTotal", CXml.ObjToXml(System.Math.Round(ToDecimal(pRow.Cells["iOriginalValue"].Value) * ToDecimal(pRow.Cells["iAmount"].Value), 2) - ToDecimal(pRow.Cells["iTotal"].Value)));
            // Ticket entry dates set with SetRowEntriesDates go along as a deep copy under the
            // item.
            if (pRow.Cells["pEntriesDates"].Value is System.Xml.XmlElement) {
                pItem.AppendChild(pRequest.ImportNode((System.Xml.XmlElement)pRow.Cells["pEntriesDates"].Value, true));
            }
        }
        if (m_pBuyerStatValues != null) {
            foreach (System.Collections.Generic.KeyValuePair<int, CPageCashier.TBuyerStatValue> pValue in m_pBuyerStatValues) {
                System.Xml.XmlElement pBuyerStat = pDocument.AppendChild(pRequest.CreateElement("BuyerStat")) as System.Xml.XmlElement;
                pBuyerStat.SetAttribute("iBuyerStat", CXml.ObjToXml(pValue.Key));
                pBuyerStat.SetAttribute("sValue", CXml.ObjToXml(pValue.Value.m_sValue));
            }
        }
        // Each payment of the payment window is copied whole. When several carry an iPaymentTerm,
        // the last one sets the document's term.
        foreach (System.Xml.XmlElement pXmlPayment in pPayment.GetPayments()) {
            if (pXmlPayment.GetAttribute("iPaymentTerm") != "") {
                pDocument.SetAttribute("iPaymentTerm", pXmlPayment.GetAttribute("iPaymentTerm"));
            }
            pDocument.AppendChild(pRequest.ImportNode(pXmlPayment, true));
        }
        return pRequest;
    }
    /// <summary>
    /// Prints the stored document on the chosen receipt printer with the chosen number of copies;
    /// without a chosen printer the print preview shows it.
    /// </summary>
    public void PrintDocument(int iComputer, int iSequence) {
        try {
            // The placeholder, with its null value, sends the document to CDocument.PrintDocument
            // with no printer.
            CHtmlPrinter pPrinter = m_pPrinter.m_pValue as CHtmlPrinter;
            if (pPrinter == null) {
                CDocument.PrintDocument(iComputer, iSequence, null);
                return;
            }
            CCommunicationDocument pDocument = CDocument.GetDocument(iComputer, iSequence);
            System.Text.StringBuilder pOutput = new System.Text.StringBuilder();
            CDocument.GetDocumentString(pDocument, null, pPrinter, pOutput);
            // Copies come from m_pNumCopies; a missing or non-int value prints one.
            int iNumCopies = m_pNumCopies.m_pValue is int ? (int)m_pNumCopies.m_pValue : 1;
            CWndPrintPreview.Print(pPrinter, pOutput, iNumCopies, CDocument.DocumentTypeTitle(m_iDocumentType), null, true);
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Puts the items of the stored documents aDocuments into a new document of type
    /// iDocumentType (the first document's type for null) on the cashier iCashier (the current
    /// one for null); the first document becomes its source.
    /// </summary>
    public void LoadDocuments(System.Collections.Generic.List<CPageCashier.TDocument> aDocuments, System.ValueType iDocumentType, System.ValueType iCashier) {
        try {
            // A null or empty list changes nothing, not even the current document.
            if (aDocuments == null || aDocuments.Count == 0) {
                return;
            }
            // The new document is opened from the first document that can be read; unreadable ones
            // are skipped, so the second becomes the source when the first fails.
            bool bOpened = false;
            foreach (CPageCashier.TDocument pDocument in aDocuments) {
                CCommunicationDocument pResponse = CDocument.GetDocument(pDocument.m_iComputer, pDocument.m_iSequence);
                System.Xml.XmlElement pXmlDocument = pResponse == null ? null : pResponse["Packet"]["Document"];
                if (pXmlDocument == null) {
                    continue;
                }
                if (!bOpened) {
                    // An explicit type wins over the document's own; an explicit cashier wins over
                    // the current one, which wins over the document's.
                    int iType = iDocumentType != null ? (int)iDocumentType : (int)CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iType"));
                    int iCashierId = iCashier != null ? (int)iCashier : (m_pXmlCashier != null ? (int)CXml.XmlToObj(typeof(int), m_pXmlCashier.GetAttribute("iCashier")) : (int)CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iCashier")));
                    // Opened without an empty row, so AddRow below creates the first item row;
                    // when opening fails, nothing is loaded.
                    if (!OpenDocument(iCashierId, iType, false, false, false)) {
                        return;
                    }
                    m_iSourceComputer = pDocument.m_iComputer;
                    m_iSourceSequence = pDocument.m_iSequence;
                    m_sSourceDocument = pXmlDocument.GetAttribute("sDocument");
                    if (pXmlDocument.GetAttribute("iPartner") != "") {
                        // The partner is set without its discount, so the discounts stored on the
                        // items stay.
                        SelectPartner(false, CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iPartner")) as System.ValueType, null);
                    }
                    m_sNotice = CXml.XmlToObj(typeof(string), pXmlDocument.GetAttribute("sNotice")) as string;
                    UpdateNotice();
                    bOpened = true;
                }
                // Every document read is collected, the first included.
                m_aCollectedDocuments.Add(pDocument);
                foreach (System.Xml.XmlNode pNode in pXmlDocument.ChildNodes) {
                    System.Xml.XmlElement pXmlItem = pNode as System.Xml.XmlElement;
                    // Only Item children with an iItem become rows; other children of the document
                    // are ignored.
                    if (pXmlItem == null || pXmlItem.Name != "Item" || pXmlItem.GetAttribute("iItem") == "") {
                        continue;
                    }
                    System.Windows.Forms.DataGridViewRow pRow = AddRow();
                    // The item is fetched again for its current details, then the stored amount,
                    // price, discount and tax overwrite the fetched values where present.
                    SetRowByItem(pRow, CXml.XmlToObj(typeof(int), pXmlItem.GetAttribute("iItem")) as System.ValueType, false, false, null);
                    foreach (string sColumn in new string[] {"iAmount", "iOriginalValue", "iDiscount", "iOutputTaxPercent"}) {
                        if (pXmlItem.GetAttribute(sColumn) != "") {
                            pRow.Cells[sColumn].Value = CXml.XmlToObj(typeof(decimal), pXmlItem.GetAttribute(sColumn));
                        }
                    }
                }
            }
            // CalculateTotal recomputes every row from the stored figures just written; LastRow
            // then adds the trailing empty row.
            CalculateTotal();
            LastRow();
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Sets the document's partner iPartner (GetPartners; null removes it); with bUseDiscount the
    /// partner's discount (iDiscount) becomes the document's. iPartnersCostCenter picks one of its
    /// cost centres.
    /// </summary>
    public void SelectPartner(bool bUseDiscount, System.ValueType iPartner, System.ValueType iPartnersCostCenter) {
        try {
            // The old partner is dropped first, so an unknown iPartner leaves the document without
            // one.
            m_pXmlPartner = null;
            m_pXmlPartnersCostCenter = null;
            if (iPartner != null) {
                CCommunicationDocument pResponse = Send(Request("GetPartners", "iPartner", iPartner));
                m_pXmlPartner = pResponse == null ? null : pResponse["Packet"]["Partner"];
                if (m_pXmlPartner == null) {
                    CDebug.Show(CTranslator.Translate("PageCashier_PARTNERNOTEXISTS", "Partner ne obstaja."), CDebug.Error);
                    // On an unknown partner, the printer, tooltip and discount are left unchanged.
                    return;
                }
                // The cost centre is looked up only when one is asked for; otherwise it stays
                // null.
                if (iPartnersCostCenter != null) {
                    CCommunicationDocument pCostCenters = Send(Request("GetPartnersCostCenters", "iPartner", iPartner, "iPartnersCostCenter", iPartnersCostCenter));
                    m_pXmlPartnersCostCenter = pCostCenters == null ? null : pCostCenters["Packet"]["PartnersCostCenter"];
                }
            }
            m_pToolTip.SetToolTip(m_pPartner, m_pXmlPartner == null ? CTranslator.Translate("PageCashier_PARTNER", "Izberi partnerja") : m_pXmlPartner.GetAttribute("sTitle"));
            // The printer depends on whether a partner is set, so it is chosen again.
            SelectPrinter();
            if (bUseDiscount) {
                // A missing iDiscount counts as 0. The setter recalculates, so every filled row
                // then gets the partner's discount, replacing any discount typed on a row; 0
                // clears the rows' discounts to null.
                m_iDiscount = m_pXmlPartner == null || m_pXmlPartner.GetAttribute("iDiscount") == "" ? 0m : (decimal)CXml.XmlToObj(typeof(decimal), m_pXmlPartner.GetAttribute("iDiscount"));
                for (int i = 0; i < m_pDataGrid.Rows.Count; i++) {
                    if (!RowIsEmpty(i)) {
                        m_pDataGrid.Rows[i].Cells["iDiscount"].Value = m_iDiscount == 0m ? null : (object)m_iDiscount;
                    }
                }
            }
            CalculateTotal();
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Adds iAmount of the item iItem in the trailing empty row and leaves a new empty row.
    /// </summary>
    public System.Windows.Forms.DataGridViewRow AddItem(System.ValueType iItem, System.ValueType iAmount) {
        // Whatever was being typed in the current cell is discarded, so a half-typed cipher does
        // not become an item.
        m_pDataGrid.CancelEdit();
        m_pDataGrid.EndEdit();
        // The item goes into the trailing empty row when there is one.
        System.Windows.Forms.DataGridViewRow pRow = AddRow();
        SetRowByItem(pRow, iItem, false, true, null);
        // The caller's amount replaces the default 1 only when the item was found; a touch key
        // with amount 2 adds the item twice over in one row.
        if (iAmount != null && pRow.Cells["iItem"].Value != null) {
            pRow.Cells["iAmount"].Value = System.Convert.ToDecimal(iAmount);
        }
        // Ticket items ask for their entry dates right away; other items skip this.
        SetRowEntriesDates(pRow);
        CalculateTotal();
        LastRow();
        return pRow;
    }
    /// <summary>
    /// A cipher typed (or scanned) into a row finds its item (GetItems sCipher); an amount or a
    /// discount typed into a row recalculates the document.
    /// </summary>
    public void OnCellEndEdit(object pSender, System.Windows.Forms.DataGridViewCellEventArgs pArgs) {
        try {
            System.Windows.Forms.DataGridViewRow pRow = m_pDataGrid.Rows[pArgs.RowIndex];
            // Only the cipher column triggers a lookup; edits of other columns, such as amount or
            // discount, fall through to the recalculation at the end.
            if (m_pDataGrid.Columns[pArgs.ColumnIndex].Name == "sCipher") {
                string sCipher = pRow.Cells["sCipher"].Value as string;
                // Clearing the cipher of a filled row empties it; clearing an empty row's cipher
                // does nothing more.
                if (sCipher == null || sCipher.Trim() == "") {
                    if (pRow.Cells["iItem"].Value != null) {
                        SetRowByItem(pRow, null, false, false, null);
                    }
                    return;
                }
                // The cipher is looked up trimmed, and the first item returned is used.
                CCommunicationDocument pResponse = Send(Request("GetItems", "sCipher", sCipher.Trim(), "sLanguage", CManager.RegistryLanguage));
                if (pResponse == null || pResponse["Packet"]["Item"] == null) {
                    // An unknown cipher is wiped from the cell and reported, without
                    // recalculating.
                    pRow.Cells["sCipher"].Value = null;
                    CDebug.Show(CTranslator.Translate("PageCashier_ITEMNOTEXISTS", "Artikel ne obstaja."), CDebug.Error);
                    return;
                }
                SetRowByItem(pRow, CXml.XmlToObj(typeof(int), pResponse["Packet"]["Item"].GetAttribute("iItem")) as System.ValueType, false, true, null);
                SetRowEntriesDates(pRow);
                // Posted with BeginInvoke because DataGridView does not allow its current cell to
                // be moved from inside its own CellEndEdit handler.
                BeginInvoke(new CPageCashier.LastRowDelegate(LastRow));
            }
            CalculateTotal();
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// F1 adds an item from the item selector, F2 chooses the current row's item there, F3 edits
    /// the current row's amount, F4 deletes the current row, F5 adds one to its amount.
    /// </summary>
    public void OnKeyDown(object pSender, System.Windows.Forms.KeyEventArgs pEvent) {
        try {
            // Keys are handled only on the selected page and never while a document is being
            // stored.
            if (pEvent.Handled || m_pParent == null || (object)m_pParent.SelectedPage != this || m_bAddingDocument) {
                return;
            }
            System.Windows.Forms.DataGridViewRow pRow = m_pDataGrid.CurrentRow;
            switch (pEvent.KeyCode) {
                case System.Windows.Forms.Keys.F1:
                case System.Windows.Forms.Keys.F2:
                    pEvent.Handled = true;
                    // F1 always adds a new item; F2 replaces the current row's item, or adds one
                    // when the row is empty.
                    SelectItem(pEvent.KeyCode == System.Windows.Forms.Keys.F2 ? pRow : null);
                    break;
                case System.Windows.Forms.Keys.F3:
                    pEvent.Handled = true;
                    // Only a filled row with an editable amount can take a weight or a typed
                    // amount.
                    if (pRow != null && !RowIsEmpty(pRow) && !pRow.Cells["iAmount"].ReadOnly) {
                        // With a scale on, its weight (times the factor of the row's unit) is the amount;
                        // only the scale window's manual entry goes on to edit the amount.
                        System.Xml.XmlElement pXmlBalance = COptions.m_pOptions.SelectSingleNode("Options/Balances/Balance[@bEnabled='true']") as System.Xml.XmlElement;
                        if (pXmlBalance != null) {
                            CWndBalance pBalance = CWndBalance.Instance;
                            pBalance.m_sPortName = pXmlBalance.GetAttribute("sPortName");
                            // Missing serial settings fall back to these defaults: Mettler Toledo,
                            // MT-SICS, 9600 baud, 8 data bits, no parity, no handshake, one stop
                            // bit.
                            pBalance.m_iType = (BalanceType)(CXml.XmlToObj(typeof(BalanceType), pXmlBalance.GetAttribute("iType")) ?? BalanceType.MettlerToledo);
                            pBalance.m_iFormat = (BalanceFormat)(CXml.XmlToObj(typeof(BalanceFormat), pXmlBalance.GetAttribute("iFormat")) ?? BalanceFormat.MTSICS);
                            pBalance.m_iBaudRate = (int)(CXml.XmlToObj(typeof(int), pXmlBalance.GetAttribute("iBaudRate")) ?? 9600);
                            pBalance.m_iDataBits = (int)(CXml.XmlToObj(typeof(int), pXmlBalance.GetAttribute("iDataBits")) ?? 8);
                            pBalance.m_pParity = (System.IO.Ports.Parity)(CXml.XmlToObj(typeof(System.IO.Ports.Parity), pXmlBalance.GetAttribute("iParity")) ?? System.IO.Ports.Parity.None);
                            pBalance.m_pHandshake = (System.IO.Ports.Handshake)(CXml.XmlToObj(typeof(System.IO.Ports.Handshake), pXmlBalance.GetAttribute("iHandshake")) ?? System.IO.Ports.Handshake.None);
                            pBalance.m_pStopBits = (System.IO.Ports.StopBits)(CXml.XmlToObj(typeof(System.IO.Ports.StopBits), pXmlBalance.GetAttribute("iStopBits")) ?? System.IO.Ports.StopBits.One);
                            pBalance.m_iMinWeight = CXml.XmlToObj(typeof(decimal), pXmlBalance.GetAttribute("iMinWeight")) as System.ValueType;
                            pBalance.m_iMaxWeight = CXml.XmlToObj(typeof(decimal), pXmlBalance.GetAttribute("iMaxWeight")) as System.ValueType;
                            pBalance.m_iRound = CXml.XmlToObj(typeof(int), pXmlBalance.GetAttribute("iRound")) as System.ValueType;
                            pBalance.m_bSimulator = CXml.XmlToObj(typeof(bool), pXmlBalance.GetAttribute("bSimulator")) as bool? == true;
                            pBalance.m_bLog = CXml.XmlToObj(typeof(bool), pXmlBalance.GetAttribute("bLog")) as bool? == true;
                            if (pBalance.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                                decimal iMultiply = 1m;
                                // The weight is multiplied by the factor of the UnitMultiply whose
                                // sUnit matches the row's unit; with several matches the last
                                // wins, and without one the factor is 1. Example: 0.350 kg with
                                // factor 1000 for "g" gives 350.
                                foreach (System.Xml.XmlElement pXmlUnit in pXmlBalance.SelectNodes("UnitMultiply")) {
                                    if (pXmlUnit.GetAttribute("sUnit") == System.Convert.ToString(pRow.Cells["sUnit"].Value)) {
                                        iMultiply = (CXml.XmlToObj(typeof(decimal), pXmlUnit.GetAttribute("iMultiply")) as decimal?) ?? 1m;
                                    }
                                }
                                pRow.Cells["iAmount"].Value = pBalance.m_pResponse.m_iWeight * iMultiply;
                                CalculateTotal();
                            }
                            // Unless manual entry was chosen in the scale window, F3 ends here,
                            // whether or not a weight was taken.
                            if (!pBalance.m_bCustomAmount) {
                                break;
                            }
                        }
                        m_pDataGrid.CurrentCell = pRow.Cells["iAmount"];
                        m_pDataGrid.BeginEdit(true);
                    }
                    break;
                case System.Windows.Forms.Keys.F4:
                    pEvent.Handled = true;
                    // DeleteRow ignores empty and read-only rows.
                    DeleteRow(pRow);
                    break;
                case System.Windows.Forms.Keys.F5:
                    pEvent.Handled = true;
                    if (pRow != null && !RowIsEmpty(pRow) && !pRow.Cells["iAmount"].ReadOnly) {
                        // Example: amount 2 becomes 3; a missing amount counts as 0 and becomes 1.
                        pRow.Cells["iAmount"].Value = ToDecimal(pRow.Cells["iAmount"].Value) + 1m;
                        CalculateTotal();
                    }
                    break;
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// The item selector (CWndItems) in the cashier's office; the chosen item goes into pRow, or
    /// into a new row for null.
    /// </summary>
    public void SelectItem(System.Windows.Forms.DataGridViewRow pRow) {
        // Any typing in progress is discarded before the selector opens.
        m_pDataGrid.CancelEdit();
        CWndItems.Instance.m_iOffice = m_pXmlCashier == null ? null : CXml.XmlToObj(typeof(int), m_pXmlCashier.GetAttribute("iOffice")) as System.ValueType;
        CWndItems.Instance.m_iPartner = m_pXmlPartner == null ? null : CXml.XmlToObj(typeof(int), m_pXmlPartner.GetAttribute("iPartner")) as System.ValueType;
        // The chosen item is the selector's current row, as CWndItems clears its m_iItem on closing.
        if (CWndItems.Instance.ShowDialog() != System.Windows.Forms.DialogResult.OK || CWndItems.Instance.m_pDataGrid.CurrentRow == null) {
            LastRow();
            return;
        }
        // The selected item comes from the selector's current row, since CWndItems clears its
        // m_iItem on closing.
        System.ValueType iItem = CWndItems.Instance.m_pDataGrid.CurrentRow.Cells["iItem"].Value as System.ValueType;
        // An empty or missing row gets the item through AddItem, which also handles ticket dates.
        if (pRow == null || RowIsEmpty(pRow)) {
            AddItem(iItem, null);
        } else if (!pRow.Cells["sCipher"].ReadOnly) {
            SetRowByItem(pRow, iItem, false, true, null);
            LastRow();
        }
    }
    /// <summary>
    /// Removes a filled, changeable row and recalculates the document.
    /// </summary>
    public void DeleteRow(System.Windows.Forms.DataGridViewRow pRow) {
        // Empty and read-only rows are never removed; read-only is judged by the cipher cell.
        if (pRow == null || RowIsEmpty(pRow) || pRow.Cells["sCipher"].ReadOnly) {
            return;
        }
        m_pDataGrid.CancelEdit();
        m_pDataGrid.Rows.Remove(pRow);
        // Passing null only refreshes whether the subscription column is still needed.
        DisplaySubscriptionBegin(null);
        CalculateTotal();
        LastRow();
    }
    /// <summary>
    /// The toolbar's Add and Delete, the finish and cash drawer buttons, the document type, the
    /// partner, the notices and the lock and reset of the touch menu layout.
    /// </summary>
    public override void OnSubmit(object pSender, System.EventArgs pEvent) {
        try {
            // Every button is ignored while a document is being stored.
            if (m_bAddingDocument) {
                return;
            }
            System.Windows.Forms.Control pControl = pSender as System.Windows.Forms.Control;
            // The toolbar buttons belong to the owner window, so they are matched by looking them
            // up there.
            if (pControl != null && pControl == m_pOwnerWindow.m_pToolbarButtons.Controls["Add"]) {
                SelectItem(null);
            } else if (pControl != null && pControl == m_pOwnerWindow.m_pToolbarButtons.Controls["Delete"]) {
                DeleteRow(m_pDataGrid.CurrentRow);
            } else if (pSender == m_pFinish) {
                Finish(null);
            } else if (pSender == m_pCashDrawer) {
                CManager.CashDrawer(true);
            } else if (pSender == m_pDocumentType) {
                // A receipt and a pro-forma invoice take turns; the basket stays.
                p_iDocumentType = m_iDocumentType == 1 ? 5 : 1;
                m_pDocumentType.Text = CDocument.DocumentTypeTitle(m_iDocumentType);
                InitializeExtraDiscount();
            } else if (pSender == m_pPartner || pSender == m_pPartnerUpdate) {
                // The selector lists every partner, with the document's current.
                CWndPartners.Instance.m_pInput.m_bEventsDisabled = true;
                CWndPartners.Instance.m_pInput.m_pValue = null;
                CWndPartners.Instance.m_pInput.m_bEventsDisabled = false;
                CWndPartners.Instance.m_iPartner = m_pXmlPartner == null ? null : CXml.XmlToObj(typeof(int), m_pXmlPartner.GetAttribute("iPartner")) as System.ValueType;
                // Cancelling, or confirming without a partner, leaves the document's partner
                // unchanged.
                if (CWndPartners.Instance.ShowDialog() == System.Windows.Forms.DialogResult.OK && CWndPartners.Instance.m_iPartner != null) {
                    // A partner with cost centres is sold to at one of them.
                    System.ValueType iPartnersCostCenter = null;
                    CCommunicationDocument pCostCenters = Send(Request("GetPartnersCostCenters", "iPartner", CWndPartners.Instance.m_iPartner));
                    if (pCostCenters != null && pCostCenters["Packet"]["PartnersCostCenter"] != null) {
                        CWndPartnersCostCenters.Instance.m_iPartner = CWndPartners.Instance.m_iPartner;
                        CCommunicationDocument pPartners = Send(Request("GetPartners", "iPartner", CWndPartners.Instance.m_iPartner));
                        CWndPartnersCostCenters.Instance.m_sPartnerTitle = pPartners == null || pPartners["Packet"]["Partner"] == null ? null : pPartners["Packet"]["Partner"].GetAttribute("sTitle");
                        // Cancelling the cost centre choice leaves the old partner.
                        if (CWndPartnersCostCenters.Instance.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                            return;
                        }
                        // The chosen cost centre is the current row of the cost centre window.
                        iPartnersCostCenter = CWndPartnersCostCenters.Instance.m_pDataGrid.CurrentRow.Cells["iCostCenter"].Value as System.ValueType;
                    }
                    // The partner's discount becomes the document's and goes onto every filled
                    // row.
                    SelectPartner(true, CWndPartners.Instance.m_iPartner, iPartnersCostCenter);
                }
            } else if (pSender == m_pPartnerRemove) {
                // Removing the partner also sets the document discount to 0 on every row.
                SelectPartner(true, null, null);
            } else if (pSender == m_pNotice || pSender == m_pInternalNotice || pSender == m_pOrderNumber) {
                // The three picture boxes share one input dialog; only the value and field they
                // edit differ.
                string sValue = pSender == m_pNotice ? m_sNotice : (pSender == m_pInternalNotice ? m_sInternalNotice : m_sOrderNumber);
                CWndInput.Instance.SetDefaults();
                CWndInput.Instance.m_pType = typeof(string);
                // Notices may span lines; the order number is a single line.
                CWndInput.Instance.m_bMultiLine = pSender != m_pOrderNumber;
                // The dialog's description is the clicked picture box's tooltip.
                CWndInput.Instance.m_sDescription = m_pToolTip.GetToolTip((System.Windows.Forms.Control)pSender);
                CWndInput.Instance.m_pValue = sValue;
                if (CWndInput.Instance.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    sValue = CWndInput.Instance.m_pValue as string;
                    // Blank or whitespace input clears the field to null, turning its icon back
                    // from red.
                    sValue = sValue == null || sValue.Trim() == "" ? null : sValue;
                    if (pSender == m_pNotice) {
                        m_sNotice = sValue;
                        UpdateNotice();
                    } else if (pSender == m_pInternalNotice) {
                        m_sInternalNotice = sValue;
                        UpdateInternalNotice();
                    } else {
                        m_sOrderNumber = sValue;
                        UpdateOrderNumber();
                    }
                }
            } else if (pSender == m_pLockContainer) {
                // Positions are saved only when the layout is locked again, so moves made while
                // unlocked are kept only once locked.
                LockContainer(!m_bContainerLocked);
                if (m_bContainerLocked) {
                    RememberTouchMenuPositions();
                }
            } else if (pSender == m_pResetContainer) {
                System.Xml.XmlElement pXmlOptions = GetCurrentCashierOptions();
                // RemoveAll drops every saved position of the current mode only; the other mode's
                // layout stays.
                pXmlOptions["Positions"][CWndManager.Instance.m_bFullScreen ? "FullScreen" : "Normal"].RemoveAll();
                COptions.SaveOptions();
                PositionTouchMenu();
            } else if (pSender is System.Windows.Forms.ToolStripItem && ((System.Windows.Forms.ToolStripItem)pSender).Name == "StornoTicket") {
                StornoTicket();
            } else if (pSender is System.Windows.Forms.ToolStripItem && ((System.Windows.Forms.ToolStripItem)pSender).Owner == m_pMenuFastPayments) {
                Finish(((System.Windows.Forms.ToolStripItem)pSender).Tag as System.ValueType);
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// The fast payments: the payment methods of the cashier's region shown at the cash register
    /// (GetPayments, bCashierVisible); each finishes the document paid wholly by it.
    /// </summary>
    public void InitializeMenuFastPayments() {
        try {
            // Both the menu and the lookup table are emptied, so no items remain from the previous
            // opening.
            m_pMenuFastPayments.Items.Clear();
            m_pFastPaymentsButtons.Clear();
            // Without the office element, no region is sent with GetPayments.
            object iRegion = m_pXmlCashier != null && m_pXmlCashier["Office"] != null ? CXml.XmlToObj(typeof(int), m_pXmlCashier["Office"].GetAttribute("iRegion")) : null;
            CCommunicationDocument pResponse = Send(Request("GetPayments", "iRegion", iRegion, "sLanguage", CManager.RegistryLanguage));
            if (pResponse == null) {
                return;
            }
            foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes) {
                System.Xml.XmlElement pXmlPayment = pNode as System.Xml.XmlElement;
                // Only payments explicitly marked bCashierVisible false are left out; a missing
                // attribute keeps the payment in the menu.
                if (pXmlPayment == null || pXmlPayment.Name != "Payment" || CXml.XmlToObj(typeof(bool), pXmlPayment.GetAttribute("bCashierVisible")) as bool? == false) {
                    continue;
                }
                System.Windows.Forms.ToolStripItem pItem = m_pMenuFastPayments.Items.Add(pXmlPayment.GetAttribute("sTitle"));
                pItem.Tag = CXml.XmlToObj(typeof(int), pXmlPayment.GetAttribute("iPayment"));
                pItem.Click += new System.EventHandler(OnSubmit);
                // The lookup is keyed by iPayment, so a later payment with the same key replaces
                // the earlier entry.
                m_pFastPaymentsButtons[pItem.Tag] = pItem;
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// The tax rates of the items follow the document date: every row takes its item's current
    /// output tax again.
    /// </summary>
    public void ResetTaxes() {
        try {
            for (int i = 0; i < m_pDataGrid.Rows.Count; i++) {
                System.Xml.XmlElement pXmlItem = m_pDataGrid.Rows[i].Cells["pXmlItem"].Value as System.Xml.XmlElement;
                if (RowIsEmpty(i) || pXmlItem == null) {
                    continue;
                }
                // Only the tax is taken from the fetched item; the price, discount and amount
                // stay.
                CCommunicationDocument pResponse = Send(Request("GetItems", "iItem", CXml.XmlToObj(typeof(int), pXmlItem.GetAttribute("iItem"))));
                // A row whose item is no longer found keeps its previous tax.
                if (pResponse != null && pResponse["Packet"]["Item"] != null) {
                    m_pDataGrid.Rows[i].Cells["iOutputTaxPercent"].Value = CXml.XmlToObj(typeof(decimal), pResponse["Packet"]["Item"].GetAttribute("iOutputTaxPercent"));
                }
            }
            CalculateTotal();
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Options/Cashier/Cashier{iCashier} of the current cashier with its Positions/Normal and
    /// Positions/FullScreen, made when missing.
    /// </summary>
    public System.Xml.XmlElement GetCurrentCashierOptions() {
        System.Xml.XmlElement pXmlCashiers = COptions.m_pOptions["Options"]["Cashier"];
        // Without a loaded cashier, options are kept under a Cashier element whose iCashier is
        // empty.
        string sCashier = m_pXmlCashier == null ? "" : m_pXmlCashier.GetAttribute("iCashier");
        // The cashier's options element is found by its iCashier attribute and created on first
        // use.
        System.Xml.XmlElement pXmlOptions = pXmlCashiers.SelectSingleNode("Cashier[@iCashier='" + sCashier + "']") as System.Xml.XmlElement;
        if (pXmlOptions == null) {
            pXmlOptions = pXmlCashiers.AppendChild(COptions.m_pOptions.CreateElement("Cashier")) as System.Xml.XmlElement;
            pXmlOptions.SetAttribute("iCashier", sCashier);
        }
        // The Positions element and both mode elements are created when missing, so callers can
        // index them without checks.
        if (pXmlOptions["Positions"] == null) {
            pXmlOptions.AppendChild(COptions.m_pOptions.CreateElement("Positions"));
        }
        foreach (string sMode in new string[] {"Normal", "FullScreen"}) {
            if (pXmlOptions["Positions"][sMode] == null) {
                pXmlOptions["Positions"].AppendChild(COptions.m_pOptions.CreateElement(sMode));
            }
        }
        return pXmlOptions;
    }
    /// <summary>
    /// The touch menus of the cashier's touch keyboard (iTouchKeyboard; every root keyboard
    /// without one), each in a movable container beside the basket.
    /// </summary>
    public void InitializeTouchMenus() {
        // Old containers are removed from the workspace and disposed before the keyboards are read
        // again, so re-initialising never duplicates menus.
        foreach (System.Collections.Generic.KeyValuePair<int, CPageCashier.TTouchMenu> pTouchMenu in m_pTouchMenus) {
            m_pLayout["pWorkspace"].Controls.Remove(pTouchMenu.Value.m_pTouchContainer);
            pTouchMenu.Value.m_pTouchContainer.Dispose();
        }
        m_pTouchMenus.Clear();
        m_pRTouchKeyboards.Clear();
        CCommunicationDocument pResponse = Send(Request("GetTouchKeyboards"));
        if (pResponse == null) {
            return;
        }
        foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes) {
            if (pNode is System.Xml.XmlElement && pNode.Name == "TouchKeyboard") {
                // Every TouchKeyboard is kept, not only shown ones, so submenu keys can reach any
                // keyboard.
                m_pRTouchKeyboards[(int)CXml.XmlToObj(typeof(int), ((System.Xml.XmlElement)pNode).GetAttribute("iTouchKeyboard"))] = pNode;
            }
        }
        // Needs m_pXmlCashier, so this runs only after LoadCashier succeeded.
        object iTouchKeyboard = CXml.XmlToObj(typeof(int), m_pXmlCashier.GetAttribute("iTouchKeyboard"));
        foreach (System.Collections.DictionaryEntry pEntry in m_pRTouchKeyboards) {
            System.Xml.XmlElement pXmlTouchKeyboard = pEntry.Value as System.Xml.XmlElement;
            // With iTouchKeyboard set, exactly that keyboard is shown; without it, every keyboard
            // marked bRoot is.
            bool bShown = iTouchKeyboard != null ? iTouchKeyboard.Equals(pEntry.Key) : CXml.XmlToObj(typeof(bool), pXmlTouchKeyboard.GetAttribute("bRoot")) as bool? == true;
            if (!bShown) {
                continue;
            }
            CPageCashier.TTouchMenu pTouchMenu = new CPageCashier.TTouchMenu();
            pTouchMenu.m_pTouchContainer = new CMovableControl();
            pTouchMenu.m_pTouchMenu = new CTouchScreen(0, 0, typeof(CTouchMenu.CKey));
            pTouchMenu.m_pTouchMenu.Submit += new CTouchScreen.TouchEventHandler(OnTouchSubmit);
            pTouchMenu.m_pTouchContainer.Controls.Add(pTouchMenu.m_pTouchMenu);
            m_pLayout["pWorkspace"].Controls.Add(pTouchMenu.m_pTouchContainer);
            // Keyed by keyboard, which names the saved position and lets OnTouchSubmit return the
            // menu to its own keyboard.
            m_pTouchMenus[(int)pEntry.Key] = pTouchMenu;
            CTouchMenu.Show(pTouchMenu.m_pTouchMenu, pXmlTouchKeyboard);
        }
    }
    /// <summary>
    /// An item key adds its item (with the key's amount) and brings the menu back to its own
    /// keyboard; a submenu key shows its keyboard.
    /// </summary>
    public void OnTouchSubmit(object pSender, CTouchScreen.TouchEventArgs pArgs) {
        try {
            CTouchMenu.CKey pKey = pArgs.m_pKey as CTouchMenu.CKey;
            CTouchScreen pTouchMenu = pSender as CTouchScreen;
            // Keys without a type, and every key while a document is being stored, do nothing.
            if (pKey == null || pKey.m_iKeyType == null || m_bAddingDocument) {
                return;
            }
            if ((int)pKey.m_iKeyType == CTouchMenu.KeyType.Item && pKey.m_iItem != null) {
                AddItem(pKey.m_iItem, pKey.m_iAmount);
                foreach (System.Collections.Generic.KeyValuePair<int, CPageCashier.TTouchMenu> pTouch in m_pTouchMenus) {
                    // After an item key, the menu that raised it goes back to its own keyboard. It
                    // is not redrawn when the key's Tag already is that keyboard's element.
                    if (pTouch.Value.m_pTouchMenu == pTouchMenu && pKey.Tag != m_pRTouchKeyboards[pTouch.Key]) {
                        CTouchMenu.Show(pTouchMenu, m_pRTouchKeyboards[pTouch.Key] as System.Xml.XmlElement);
                    }
                }
            } else if ((int)pKey.m_iKeyType == CTouchMenu.KeyType.SubMenu && pKey.m_iTouchMenu != null && m_pRTouchKeyboards[(int)pKey.m_iTouchMenu] != null) {
                CTouchMenu.Show(pTouchMenu, m_pRTouchKeyboards[(int)pKey.m_iTouchMenu] as System.Xml.XmlElement);
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Places the basket and the touch menus where RememberTouchMenuPositions saved them for the
    /// current mode; without a saved place the basket takes the left half and the touch menus
    /// share the right half one under another.
    /// </summary>
    public void PositionTouchMenu() {
        try {
            System.Xml.XmlElement pPositions = GetCurrentCashierOptions()["Positions"][CWndManager.Instance.m_bFullScreen ? "FullScreen" : "Normal"];
            System.Drawing.Size pSpace = m_pLayout["pWorkspace"].m_pPanel.Size;
            // Example: workspace 1000×600 with two touch menus gives the basket (0, 0, 500, 600)
            // and the menus (500, 0, 500, 300) and (500, 300, 500, 300) by default. Without touch
            // menus, the basket gets the whole width.
            int iHalf = m_pTouchMenus.Count > 0 ? pSpace.Width / 2 : pSpace.Width;
            CMovableControl.Place(m_pDataGridContainer, pPositions["DataGrid"], new System.Drawing.Rectangle(0, 0, iHalf, pSpace.Height));
            // Saved column widths are applied by column name; columns without a saved width keep
            // theirs.
            if (pPositions["DataGrid"] != null && pPositions["DataGrid"]["Columns"] != null) {
                foreach (System.Windows.Forms.DataGridViewColumn pColumn in m_pDataGrid.Columns) {
                    string sWidth = pPositions["DataGrid"]["Columns"].GetAttribute(pColumn.Name);
                    if (sWidth != "") {
                        pColumn.Width = (int)CXml.XmlToObj(typeof(int), sWidth);
                    }
                }
            }
            int iIndex = 0;
            foreach (System.Collections.Generic.KeyValuePair<int, CPageCashier.TTouchMenu> pTouchMenu in m_pTouchMenus) {
                // Integer division: a height of 601 shared by two menus gives 300 each, leaving
                // one pixel unused.
                int iHeight = pSpace.Height / m_pTouchMenus.Count;
                CMovableControl.Place(pTouchMenu.Value.m_pTouchContainer, pPositions[string.Format("TouchMenu{0}", pTouchMenu.Key)], new System.Drawing.Rectangle(iHalf, iIndex * iHeight, pSpace.Width - iHalf, iHeight));
                iIndex++;
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Workspace resizes re-apply the layout, so the default halves follow the new size.
    /// </summary>
    public void OnWorkspaceResize(object pSender, System.EventArgs pEvent) {
        PositionTouchMenu();
    }
    /// <summary>
    /// The amount shortcut reads the weight from the scale while a scale is on
    /// (Options/Balances/Balance@bEnabled, set on the scales page).
    /// </summary>
    public void InitializeWeight() {
        // Any Balance with bEnabled true in the options counts as a scale being on.
        bool bEnabled = COptions.m_pOptions.SelectSingleNode("Options/Balances/Balance[@bEnabled='true']") != null;
        m_pAmount.Text = bEnabled ? CTranslator.Translate("PageCashier_WEIGHTLOWER", "tehtnica") : CTranslator.Translate("PageCashier_AMOUNTLOWER", "količina");
    }
    /// <summary>
    /// The KS Prestige buttons show while KS Prestige is on (Options/KSPrestige@bEnabled): login
    /// without a customer's answer, logout with one.
    /// </summary>
    public void InitializeKSPrestige() {
        System.Xml.XmlElement pXmlOptions = COptions.m_pOptions["Options"]["KSPrestige"];
        bool bEnabled = pXmlOptions != null && CXml.XmlToObj(typeof(bool), pXmlOptions.GetAttribute("bEnabled")) as bool? == true;
        // The buttons are created once, on the first call with KS Prestige enabled and the
        // shortcut bar present; later calls only show or hide them.
        if (m_pKSPrestigeLogin == null && bEnabled && m_pShortcutsRight != null) {
            // Shortcut buttons without a key, sized like the others of the bar.
            m_pKSPrestigeLogin = CWndManager.Instance.AddShortcutButton(m_pShortcutsRight, null, CTranslator.Translate("PageCashier_KSPRESTIGELOGIN", "KS Prestige prijava"));
            m_pKSPrestigeLogin.Submit += new System.EventHandler(OnKSPrestigeSubmit);
            m_pKSPrestigeLogout = CWndManager.Instance.AddShortcutButton(m_pShortcutsRight, null, CTranslator.Translate("PageCashier_KSPRESTIGELOGOUT", "KS Prestige odjava"));
            m_pKSPrestigeLogout.Submit += new System.EventHandler(OnKSPrestigeSubmit);
        }
        // With KS Prestige off, both buttons are hidden but kept.
        if (m_pKSPrestigeLogin != null) {
            m_pKSPrestigeLogin.Visible = bEnabled && m_pKSPrestigeAnswer == null;
            m_pKSPrestigeLogout.Visible = bEnabled && m_pKSPrestigeAnswer != null;
        }
    }
    /// <summary>
    /// The loyalty card buttons show while Loyalt.e is on (Options/LoyaltESystem@bEnabled) with
    /// the card given by its number or barcode (bCardNumber, bBarcode): login without a card's
    /// data, logout with it.
    /// </summary>
    public void InitializeLoyaltESystem() {
        System.Xml.XmlElement pXmlOptions = COptions.m_pOptions["Options"]["LoyaltESystem"];
        bool bEnabled = pXmlOptions != null && CXml.XmlToObj(typeof(bool), pXmlOptions.GetAttribute("bEnabled")) as bool? == true;
        // Login by hand needs the system on and either card numbers or barcodes allowed; smart
        // card use alone does not show these buttons.
        bool bByHand = bEnabled && (CXml.XmlToObj(typeof(bool), pXmlOptions.GetAttribute("bCardNumber")) as bool? == true || CXml.XmlToObj(typeof(bool), pXmlOptions.GetAttribute("bBarcode")) as bool? == true);
        // Created once, like the KS Prestige buttons; later calls only change their visibility.
        if (m_pLoyaltESystemLogin == null && bByHand && m_pShortcutsRight != null) {
            m_pLoyaltESystemLogin = CWndManager.Instance.AddShortcutButton(m_pShortcutsRight, null, CTranslator.Translate("PageCashier_LOYALTESYSTEMLOGIN", "Loyalt.e prijava"));
            m_pLoyaltESystemLogin.Submit += new System.EventHandler(OnLoyaltESystemSubmit);
            m_pLoyaltESystemLogout = CWndManager.Instance.AddShortcutButton(m_pShortcutsRight, null, CTranslator.Translate("PageCashier_LOYALTESYSTEMLOGOUT", "Loyalt.e odjava"));
            m_pLoyaltESystemLogout.Submit += new System.EventHandler(OnLoyaltESystemSubmit);
        }
        if (m_pLoyaltESystemLogin != null) {
            m_pLoyaltESystemLogin.Visible = bByHand && m_pLoyaltESystemAnswer == null;
            m_pLoyaltESystemLogout.Visible = bByHand && m_pLoyaltESystemAnswer != null;
        }
        // With the smart card on (bSmartCard), the card reader sReaderName reports its cards to
        // this page. The page's handlers go on once and stay while the reader runs: this runs at
        // each card event too, and handlers taken off and put on again would miss what the
        // reader's thread raises meanwhile.
        bool bReader = false;
        if (bEnabled && CXml.XmlToObj(typeof(bool), pXmlOptions.GetAttribute("bSmartCard")) as bool? == true) {
            CLoyaltESystem.m_bLog = CXml.XmlToObj(typeof(bool), pXmlOptions.GetAttribute("bLog")) as bool? == true;
            bReader = CLoyaltESystem.InitializeSmartCard(CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sReaderName")) as string);
            if (!bReader) {
                CDebug.Debug("CPageCashier::InitializeLoyaltESystem: " + CLoyaltESystem.m_sLastError);
            }
        } else {
            // With the smart card off or the system disabled, the reader is shut down through
            // CLoyaltESystem.Die.
            CLoyaltESystem.Die();
        }
        // Handlers change only when the reader state changes, so repeated calls neither duplicate
        // nor drop them.
        if (bReader && !m_bLoyaltESystemReader) {
            CLoyaltESystem.CardInserted += OnCardInserted;
            CLoyaltESystem.CardProjectSettings += OnCardProjectSettings;
            CLoyaltESystem.CardDataReceived += OnCardDataReceived;
            CLoyaltESystem.CardRemoved += OnCardRemoved;
        } else if (!bReader && m_bLoyaltESystemReader) {
            CLoyaltESystem.CardInserted -= OnCardInserted;
            CLoyaltESystem.CardProjectSettings -= OnCardProjectSettings;
            CLoyaltESystem.CardDataReceived -= OnCardDataReceived;
            CLoyaltESystem.CardRemoved -= OnCardRemoved;
        }
        m_bLoyaltESystemReader = bReader;
    }
    /// <summary>
    /// A card is in the reader: its data is asked for (the reader then raises CardProjectSettings
    /// and CardDataReceived).
    /// </summary>
    public void CardInsertedProcess() {
        // A new card replaces any kept card data until its own data arrives.
        m_pLoyaltESystemAnswer = null;
        InitializeLoyaltESystem();
    }
    /// <summary>
    /// The reader asks for the project to read the card for: the one on the loyalty page.
    /// </summary>
    public void CardProjectSettingsProcess(CLoyaltESystem.CardProjectSettingsEventArgs pArgs) {
        System.Xml.XmlElement pXmlOptions = COptions.m_pOptions["Options"]["LoyaltESystem"];
        // With the system disabled, the reader's request is cancelled and no project is given.
        if (pXmlOptions == null || CXml.XmlToObj(typeof(bool), pXmlOptions.GetAttribute("bEnabled")) as bool? != true) {
            pArgs.Cancel = true;
            return;
        }
        pArgs.m_sProjectCode = CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sProjectCode")) as string;
        pArgs.m_sProjectPassword = CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sProjectPassword")) as string;
    }
    /// <summary>
    /// The card's data: kept for the payment unless the system answered with an error, which is
    /// shown.
    /// </summary>
    public void CardDataReceivedProcess(CLoyaltESystem.CardDataEventArgs pArgs) {
        // An error answer clears any kept card and is shown; a good one replaces it. Both refresh
        // this page's and the payment window's loyalty buttons.
        if (pArgs.m_pCardData.m_bError) {
            m_pLoyaltESystemAnswer = null;
            CDebug.Show(pArgs.m_pCardData.m_sErrorMessage, CDebug.Error);
        } else {
            m_pLoyaltESystemAnswer = pArgs.m_pCardData;
        }
        InitializeLoyaltESystem();
        CWndPayment.Instance.InitializeLoyaltESystem();
    }
    /// <summary>
    /// Shows the credit of the Relax Prestige customer set on the document (m_iRelaxPrestigeCustomer1/2,
    /// SetRelaxPrestigeCustomer) as Relax Prestige gave it in its last answer (m_pRelaxPrestigeAnswer):
    /// each credit item's title, amount, value and expiry. False when Relax Prestige is off
    /// (Options/RelaxPrestige@bEnabled) or no customer is set; false, with the reason shown, when
    /// there is no answer for this customer or Relax Prestige answered with an error.
    /// </summary>
    public bool DisplayRelaxPrestigeCustomersCredit() {
        try {
            // Cleared on entry, so every early return leaves it false.
            m_bDisplayRelaxPrestigeCustomersCredit = false;
            System.Xml.XmlElement pXmlOptions = COptions.m_pOptions["Options"]["RelaxPrestige"];
            if (pXmlOptions == null || CXml.XmlToObj(typeof(bool), pXmlOptions.GetAttribute("bEnabled")) as bool? != true) {
                return false;
            }
            // At least one customer key must be set.
            if (m_iRelaxPrestigeCustomer1 == null && m_iRelaxPrestigeCustomer2 == null) {
                return false;
            }
            CRelaxPrestige.Answer pAnswer = m_pRelaxPrestigeAnswer;
            // The server is asked only when there is no answer or the answer was for another pair;
            // object.Equals compares the boxed keys by value and treats two nulls as equal.
            if (pAnswer == null || !object.Equals(pAnswer.m_iCustomer1, m_iRelaxPrestigeCustomer1) || !object.Equals(pAnswer.m_iCustomer2, m_iRelaxPrestigeCustomer2)) {
                // The customer's credit is asked of Relax Prestige (Options/RelaxPrestige) once per customer.
                pAnswer = CRelaxPrestige.CustomersCredit(CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sAddress")) as string, CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sApplication")) as string, CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sCashierUsername")) as string, CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sCashierPassword")) as string, CXml.XmlToObj(typeof(int), pXmlOptions.GetAttribute("iCashierNumber")) as System.ValueType, m_iRelaxPrestigeCustomer1, m_iRelaxPrestigeCustomer2);
                // A null answer is not kept, so the next call asks again.
                if (pAnswer == null) {
                    CDebug.Show(CTranslator.Translate("PageCashier_RELAXPRESTIGENOCREDIT", "Relax Prestige ni vrnil dobroimetja stranke."), CDebug.Error);
                    return false;
                }
                m_pRelaxPrestigeAnswer = pAnswer;
            }
            // An error answer stays cached, so calling again for the same customer shows the same
            // error without asking the server.
            if (pAnswer.m_iErrorCode != CRelaxPrestige.Error.Successful) {
                CDebug.Show(pAnswer.m_sErrorMessage, CDebug.Error);
                return false;
            }
            // An empty credit is only a notice and counts as success, using the answer's customer
            // title when it has one.
            if (pAnswer.m_aCreditItems == null || pAnswer.m_aCreditItems.Count == 0) {
                CDebug.Show((pAnswer.m_sCustomerTitle != null ? pAnswer.m_sCustomerTitle : m_sRelaxPrestigeCustomerTitle) + "\r\n" + CTranslator.Translate("PageCashier_RELAXPRESTIGEEMPTYCREDIT", "Stranka nima dobroimetja."), CDebug.Notice);
                return true;
            }
            // The credit is shown in the credit window, where the amounts to use are chosen.
            m_bDisplayRelaxPrestigeCustomersCredit = true;
            CWndRelaxPrestigeCustomersCredit pWnd = CWndRelaxPrestigeCustomersCredit.Instance;
            pWnd.m_pRelaxPrestigeAnswer = pAnswer;
            pWnd.m_pPageCashier = this;
            pWnd.m_iItem = null;
            pWnd.m_pCreditItemCell = null;
            pWnd.m_pCreditItems = new System.Collections.Generic.Dictionary<CRelaxPrestige.CreditItem, decimal>();
            pWnd.ShowDialog();
            // The flag is true only while the credit window is open.
            m_bDisplayRelaxPrestigeCustomersCredit = false;
            return true;
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
            return false;
        }
    }
    /// <summary>
    /// "Storno vstopnice": the barcode of a ticket, typed or scanned, is cancelled in the
    /// access-control systems switched on (CAccessControl); a failure is shown.
    /// </summary>
    public void StornoTicket() {
        try {
            CWndInput.Instance.SetDefaults();
            CWndInput.Instance.m_pType = typeof(string);
            CWndInput.Instance.m_sDescription = CTranslator.Translate("PageCashier_TICKETBARCODE", "Črtna koda vstopnice");
            CWndInput.Instance.m_pValue = null;
            if (CWndInput.Instance.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                LastRow();
                return;
            }
            string sBarcode = CWndInput.Instance.m_pValue as string;
            // A blank barcode is reported and the cursor is left where it is.
            if (sBarcode == null || sBarcode.Trim() == "") {
                CDebug.Show(CTranslator.Translate("PageCashier_NOTICKETBARCODE", "Črtna koda vstopnice ni vnesena."), CDebug.Error);
                return;
            }
            // The barcode is trimmed before it is cancelled.
            if (!CAccessControl.StornoBarcode(sBarcode.Trim())) {
                CDebug.Show(CTranslator.Translate("PageCashier_STORNOTICKETFAILED", "Storno vstopnice ni uspel.") + "\n" + CAccessControl.m_sLastError, CDebug.Error);
                return;
            }
            LastRow();
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// KS Prestige login asks for the customer's card number and keeps the card KS Prestige gives
    /// (m_pKSPrestigeAnswer) for the payment; logout forgets it.
    /// </summary>
    public void OnKSPrestigeSubmit(object pSender, System.EventArgs pArgs) {
        try {
            // Logout just forgets the card; InitializeKSPrestige at the end swaps the buttons
            // back.
            if (pSender == m_pKSPrestigeLogout) {
                m_pKSPrestigeAnswer = null;
            } else if (pSender == m_pKSPrestigeLogin) {
                // A small modal form built here asks for the card number; only its OK button
                // closes it with a result.
                System.Windows.Forms.Form pForm = new System.Windows.Forms.Form();
                pForm.Text = "KS Prestige";
                pForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                pForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                pForm.ClientSize = new System.Drawing.Size(300, 60);
                System.Windows.Forms.Label pLabel = new System.Windows.Forms.Label();
                pLabel.Text = CTranslator.Translate("PageCashier_KSPRESTIGECARD", "Številka kartice");
                pLabel.Bounds = new System.Drawing.Rectangle(8, 8, 110, 20);
                pForm.Controls.Add(pLabel);
                CTextBox pCardNumber = new CTextBox(typeof(string));
                pCardNumber.Name = "sCardNumber";
                pCardNumber.Bounds = new System.Drawing.Rectangle(120, 6, 170, 20);
                pForm.Controls.Add(pCardNumber);
                System.Windows.Forms.Button pOk = new System.Windows.Forms.Button();
                pOk.Text = "OK";
                pOk.DialogResult = System.Windows.Forms.DialogResult.OK;
                pOk.Bounds = new System.Drawing.Rectangle(215, 32, 75, 24);
                pForm.Controls.Add(pOk);
                pForm.AcceptButton = pOk;
                // Cancelling or an empty number does nothing.
                if (pForm.ShowDialog() != System.Windows.Forms.DialogResult.OK || string.IsNullOrEmpty(pCardNumber.Text)) {
                    return;
                }
                System.Xml.XmlElement pXmlOptions = COptions.m_pOptions["Options"]["KSPrestige"];
                // A missing iCashierNumber is sent as 0.
                CKSPrestige.Answer pAnswer = CKSPrestige.Login(CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sAddress")) as string, CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sApplication")) as string, CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sCashierUsername")) as string, CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sCashierPassword")) as string, (CXml.XmlToObj(typeof(int), pXmlOptions.GetAttribute("iCashierNumber")) as int?) ?? 0, pCardNumber.Text);
                // An error answer is shown and not kept; a null answer is neither shown nor kept.
                if (pAnswer != null && pAnswer.m_iErrorCode != CKSPrestige.Error.Successful) {
                    CDebug.Show(pAnswer.m_sErrorMessage, CDebug.Error);
                } else if (pAnswer != null) {
                    m_pKSPrestigeAnswer = pAnswer;
                }
            }
            InitializeKSPrestige();
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    /// <summary>
    /// Loyalt.e login asks for the card's number (bCardNumber) or barcode (bBarcode), reads the
    /// card from Loyalt.e and keeps it as a card put in the reader is kept; logout forgets it as
    /// a card taken out of the reader is forgotten.
    /// </summary>
    public void OnLoyaltESystemSubmit(object pSender, System.EventArgs pArgs) {
        try {
            // Logout forgets the card exactly as removing it from the reader does.
            if (pSender == m_pLoyaltESystemLogout) {
                CardRemovedProcess();
            } else if (pSender == m_pLoyaltESystemLogin) {
                CWndInput.Instance.SetDefaults();
                CWndInput.Instance.m_pType = typeof(string);
                CWndInput.Instance.m_sDescription = CTranslator.Translate("PageCashier_LOYALTESYSTEMCARD", "Številka ali črtna koda kartice");
                CWndInput.Instance.m_pValue = null;
                if (CWndInput.Instance.ShowDialog() != System.Windows.Forms.DialogResult.OK || string.IsNullOrEmpty(CWndInput.Instance.m_pValue as string)) {
                    return;
                }
                string sCard = ((string)CWndInput.Instance.m_pValue).Trim();
                System.Xml.XmlElement pXmlOptions = COptions.m_pOptions["Options"]["LoyaltESystem"];
                int iCardNumber = 0;
                // The input counts as a card number only when numbers are allowed and it parses as
                // an int; anything else goes as a barcode. For example, "12345" is a number while
                // "A12" is a barcode.
                bool bNumber = CXml.XmlToObj(typeof(bool), pXmlOptions.GetAttribute("bCardNumber")) as bool? == true && int.TryParse(sCard, out iCardNumber);
                CLoyaltESystem.CardDataEventArgs pCardArgs = new CLoyaltESystem.CardDataEventArgs();
                pCardArgs.m_pCardData = CLoyaltESystem.CardDataAsync(CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sProjectCode")) as string, CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sProjectPassword")) as string, bNumber ? (System.ValueType)iCardNumber : null, bNumber ? null : sCard);
                // The result goes through the reader's data path, so an error is shown and a good
                // card is kept the same way.
                CardDataReceivedProcess(pCardArgs);
            }
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    public delegate bool ProcessBarcodeDelegate(CScanner pScanner, string sBarcode, string sOriginalBuffer);
    /// <summary>
    /// Signature of DocumentAdded.
    /// </summary>
    public delegate void DocumentEventHandler(object pSender, CPageCashier.DocumentEventArgs pArgs);
    /// <summary>
    /// Identifies the stored document by the computer that created it and its sequence there.
    /// </summary>
    public class DocumentEventArgs : System.EventArgs {
        public System.ValueType m_iComputer;
        public System.ValueType m_iSequence;
    }
    /// <summary>
    /// Used to post LastRow from OnCellEndEdit.
    /// </summary>
    public delegate void LastRowDelegate();
    /// <summary>
    /// One buyer statistic answer, keyed in m_pBuyerStatValues by its iBuyerStat; only m_sValue is
    /// sent with the document.
    /// </summary>
    public class TBuyerStatValue {
        public object m_pValue;
        public string m_sValue;
    }
    /// <summary>
    /// A touch menu screen and the movable container that positions it in the workspace.
    /// </summary>
    public class TTouchMenu {
        public CMovableControl m_pTouchContainer;
        public CTouchScreen m_pTouchMenu;
    }
    /// <summary>
    /// Key of a stored document, as LoadDocuments reads it with CDocument.GetDocument.
    /// </summary>
    public class TDocument {
        public int m_iComputer;
        public int m_iSequence;
    }
    /// <summary>
    /// An image cell showing one of two ticket pictures for its print flag; it starts with printing
    /// on.
    /// </summary>
    public class CPrintTicketsCell : System.Windows.Forms.DataGridViewImageCell {
        private bool p_bPrint;
        private System.Drawing.Image m_pYes;
        private System.Drawing.Image m_pNo;
        public CPrintTicketsCell() {
            bool bFinalized = false;
            try {
                ImageLayout = System.Windows.Forms.DataGridViewImageCellLayout.Normal;
                Style.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
                m_pYes = CImage.FromStream(CResources.GetBase64Resource("ticket_yes.png.b64", "RCDATA"));
                m_pNo = CImage.FromStream(CResources.GetBase64Resource("ticket_no.png.b64", "RCDATA"));
                m_bPrint = true;
                bFinalized = true;
            } catch (System.Exception pException) {
                string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
                CDebug.Debug(sLog);
                CDebug.Write(sLog);
                CDebug.SendMail("Debug report", sLog);
                CDebug.Show(sLog, CDebug.Error);
                bFinalized = true;
            } finally {
                if (!bFinalized) {
                    Dispose(true);
                }
            }
        }
        /// <summary>
        /// Setting the flag also swaps the shown image, so the cell's value always matches it.
        /// </summary>
        public bool m_bPrint {
            get {
                return p_bPrint;
            }
            set {
                try {
                    p_bPrint = value;
                    if (value) {
                        Value = m_pYes;
                    } else {
                        Value = m_pNo;
                    }
                } catch (System.Exception pException) {
                    string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
                    CDebug.Debug(sLog);
                    CDebug.Write(sLog);
                    CDebug.SendMail("Debug report", sLog);
                    CDebug.Show(sLog, CDebug.Error);
                }
            }
        }
    }
    /// <summary>
    /// An image cell that always shows the normatives picture.
    /// </summary>
    public class CNormativesCell : System.Windows.Forms.DataGridViewImageCell {
        private System.Drawing.Image m_pNormatives;
        public CNormativesCell() {
            bool bFinalized = false;
            try {
                ImageLayout = System.Windows.Forms.DataGridViewImageCellLayout.Normal;
                Style.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
                m_pNormatives = CImage.FromStream(CResources.GetBase64Resource("normatives.png.b64", "RCDATA"));
                Value = m_pNormatives;
                bFinalized = true;
            } catch (System.Exception pException) {
                string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
                CDebug.Debug(sLog);
                CDebug.Write(sLog);
                CDebug.SendMail("Debug report", sLog);
                CDebug.Show(sLog, CDebug.Error);
                bFinalized = true;
            } finally {
                if (!bFinalized) {
                    Dispose(true);
                }
            }
        }
    }
    /// <summary>
    /// A grid cell holding a button whose text is the sum of the chosen credit amounts; clicking it
    /// raises Submit with the cell as sender.
    /// </summary>
    public class CRelaxPrestigeCreditItemCell : CDataGridViewControlCell {
        /// <summary>
        /// The grid row this cell belongs to, for the handlers of Submit.
        /// </summary>
        public System.Windows.Forms.DataGridViewRow m_pRow;
        public event System.EventHandler Submit;
        private CButton m_pButton;
        private System.Collections.Generic.Dictionary<CRelaxPrestige.CreditItem, decimal> p_pCreditItems;
        public CRelaxPrestigeCreditItemCell() {
            bool bFinalized = false;
            try {
                m_pButton = new CButton();
                m_pButton.Font = new System.Drawing.Font("Arial", 16f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
                m_pButton.Submit += new System.EventHandler(this.OnSubmit);
                Container.Controls.Add(m_pButton);
                m_pCreditItems = null;
                bFinalized = true;
            } catch (System.Exception pException) {
                string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
                CDebug.Debug(sLog);
                CDebug.Write(sLog);
                CDebug.SendMail("Debug report", sLog);
                CDebug.Show(sLog, CDebug.Error);
                bFinalized = true;
            } finally {
                if (!bFinalized) {
                    Dispose(true);
                }
            }
        }
        /// <summary>
        /// Setting the chosen amounts relabels the button with their sum: 1.5 and 2 give "3.5", and
        /// null or empty gives "0".
        /// </summary>
        public System.Collections.Generic.Dictionary<CRelaxPrestige.CreditItem, decimal> m_pCreditItems {
            get {
                return p_pCreditItems;
            }
            set {
                try {
                    p_pCreditItems = value;
                    decimal i = (decimal)0;
                    if (value != null) {
                        foreach (System.Collections.Generic.KeyValuePair<CRelaxPrestige.CreditItem, decimal> pCreditItem in value) {
                            i += pCreditItem.Value;
                        }
                    }
                    // The format drops trailing zeros and shows at most four decimals.
                    string sText = i.ToString("0.####");
                    m_pButton.Text = sText;
                } catch (System.Exception pException) {
                    string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
                    CDebug.Debug(sLog);
                    CDebug.Write(sLog);
                    CDebug.SendMail("Debug report", sLog);
                    CDebug.Show(sLog, CDebug.Error);
                }
            }
        }
        /// <summary>
        /// Forwards the button click as this cell's Submit, with the cell as sender.
        /// </summary>
        private void OnSubmit(object pSender, System.EventArgs pEvent) {
            try {
                System.EventHandler pHandler = Submit;
                if (pHandler != null) {
                    pHandler(this, new System.EventArgs());
                }
            } catch (System.Exception pException) {
                string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
                CDebug.Debug(sLog);
                CDebug.Write(sLog);
                CDebug.SendMail("Debug report", sLog);
                CDebug.Show(sLog, CDebug.Error);
            }
        }
    }
    /// <summary>
    /// Delegates for posting the card reader's events to the UI thread with BeginInvoke or Invoke.
    /// </summary>
    public delegate void CardDataReceivedDelegate(CLoyaltESystem.CardDataEventArgs pArgs);
    public delegate void CardInsertedDelegate();
    public delegate void CardProjectSettingsDelegate(CLoyaltESystem.CardProjectSettingsEventArgs pArgs);
    public delegate void CardRemovedDelegate();
}
