partial class CPageCashier : CPage {
    public CWindow m_pOwnerWindow;
    public System.Xml.XmlElement m_pXmlCashier;
    public bool m_bVerifyStockDisabled;
    public CPanel m_pLayout;
    public System.Windows.Forms.ToolTip m_pToolTip;
    public bool m_bContainerLocked;
    public CPictureBox m_pLockContainer;
    public CPictureBox m_pResetContainer;
    public CMovableControl m_pDataGridContainer;
    public CDataGridView m_pDataGrid;
    public CCommunicationDocument m_pRCashiers;
    public System.Collections.Hashtable m_pRTouchKeyboards;
    public CCommunicationDocument m_pRStorages;
    public CButton m_pCashDrawer;
    public CButton m_pAmount;
    public CButton m_pItem;
    public System.ValueType m_iSourceComputer;
    public System.ValueType m_iSourceSequence;
    public string m_sSourceDocument;
    public bool m_bExpirityWarned;
    public System.DateTime m_pPriceActionsLicenseLastWarning;
    public System.Windows.Forms.FlowLayoutPanel m_pDocumentDates;
    public System.Windows.Forms.Label m_pCreatedTitle;
    public System.Windows.Forms.Label m_pServicedTitle;
    public decimal p_iDiscount;
    public readonly System.Collections.Generic.Dictionary<int, CPageCashier.TTouchMenu> m_pTouchMenus;
    public System.Collections.ArrayList m_aShortcuts;
    public System.Xml.XmlElement m_pXmlPartner;
    public System.Xml.XmlElement m_pXmlPartnersCostCenter;
    public CPictureBox m_pPartner;
    public CPictureBox m_pPartnerRemove;
    public CPictureBox m_pPartnerUpdate;
    public CButton m_pDocumentType;
    public int p_iDocumentType;
    public CTextBox m_pTotal;
    public CDateTimePicker m_pServiced;
    public CDateTimePicker m_pCreated;
    public CPictureBox m_pNotice;
    public CPictureBox m_pInternalNotice;
    public CPictureBox m_pOrderNumber;
    public string m_sLcdLine1;
    public string m_sLcdLine2;
    public string m_sNotice;
    public string m_sInternalNotice;
    public string m_sOrderNumber;
    public CScanner.ScannerDelegate m_pScannerDelegate;
    public CComboBox m_pPrinter;
    public CComboBox m_pNumCopies;
    public CCheckBox m_pPrinterEnabled;
    public CButton m_pShortcutDiscount;
    public CPictureBox m_pOfficesStock;
    public int m_iPriceList;
    public System.Collections.ArrayList m_aCollectedDocuments;
    public CPaymentTerm m_pProformaPaymentTerm;
    public System.Windows.Forms.ContextMenuStrip m_pMenu;
    public System.Windows.Forms.ContextMenuStrip m_pMenuFastPayments;
    public System.Collections.Hashtable m_pFastPaymentsButtons;
    public System.Collections.Hashtable m_pPriceListsButtons;
    public bool m_bCalculateTotalDisabled;
    public bool m_bDisplayItemDisabled;
    public bool m_bInitializeItemInfoDisabled;
    public bool p_bAddingDocument;
    public CButton m_pExtraDiscount;
    public CButton m_pFinish;
    public CButton m_pGisPrestigeSwitch;
    public CButton m_pSwitchTouchMenu;
    public System.Windows.Forms.Timer m_pSwitchTouchMenuTimer;
    public CButton m_pAmountIncrement;
    public CButton m_pAmountQuarter;
    public CButton m_pAmountHalf;
    public CButton m_pAmountDecrement;
    public System.Windows.Forms.FlowLayoutPanel m_pShortcutsRight;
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
    public CKSPrestige.Answer m_pKSPrestigeAnswer;
    public CButton m_pLoyaltESystemLogin;
    public CButton m_pLoyaltESystemLogout;
    public System.ValueType m_pLoyaltESystemAnswer;
    public System.ValueType m_pLoyaltESystemTransaction;
    public bool m_bStaticPartner;
    public bool m_bDisplayRelaxPrestigeCustomersCredit;
    public CRelaxPrestige.Answer m_pRelaxPrestigeAnswer;
    public event CPageCashier.DocumentEventHandler DocumentAdded;
    protected override void Dispose(bool bDisposing) {
        base.Dispose(bDisposing);
    }
    public bool OpenDocument(int iCashier, int iDocumentType, bool bAddEmptyRow, bool bHideOtherDocumentTypes) {
        return OpenDocument(iCashier, iDocumentType, bAddEmptyRow, bHideOtherDocumentTypes, false);
    }
    /// <summary>
    /// Sends an item line to the customer display. The total line appears only when iTotal is
    /// given. The value shows as " &lt;price&gt;" only when it is given and non-zero. Example:
    /// iValue 2.5 gives " &lt;2.50&gt;", with up to six more decimals kept if present.
    /// </summary>
    public void DisplayItem(string sTitle, System.ValueType iValue, System.ValueType iTotal) {
        // Set by code that adds many rows at once, so the display is not repainted for every row.
        if (m_bDisplayItemDisabled) {
            return;
        }
        try {
            string sTotal = null;
            if (iTotal != null) {
                // The currency text comes from the cashier's office region. A cashier XML without
                // Office/Region/sCurrency throws here, and the display is not updated.
                sTotal = CTranslator.Translate("PageCashier_4B4C92B2", "Skupaj") + ": " + CCommon.PRICE_ROUNDPSTR(iTotal, "N2") + " " + (CXml.XmlToObj(typeof(string), m_pXmlCashier["Office"]["Region"].Attributes["sCurrency"].Value) as string);
            }
            string sText = "";
            // The unboxing cast needs a boxed decimal; any other boxed numeric type throws
            // InvalidCastException.
            if (iValue != null && (decimal)iValue != 0m) {
                sText = " <" + CCommon.PRICE_ROUNDPSTR(iValue, "0.00######") + ">";
            }
            // A null title is sent as an empty string.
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
    /// Rebuilds the printer list. Index 0 is always the "choose a printer" entry, which has a null
    /// value, so callers and SelectPrinter must skip null values.
    /// </summary>
    public void InitializePrinters() {
        try {
            // Change events stay off while the list is rebuilt and the selection reset. If an
            // exception is thrown partway, they stay off, because the re-enable line is skipped.
            m_pPrinter.m_bEventsDisabled = true;
            m_pPrinter.Items.Clear();
            m_pPrinter.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageCashier_4B4C93B6", "Izberite tiskalnik")));
            foreach (System.Collections.Generic.KeyValuePair<string, CHtmlPrinter> pPrinter in CHtmlPrinters.Instance.m_pPrinters) {
                CHtmlPrinter pHtmlPrinter = pPrinter.Value;
                // Only Html, Raw and TringPartner printers are offered; printers of other types
                // never show in this list.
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
    /// Returns true for a grid with no rows. It also returns true when the check throws, because
    /// the error is reported and execution falls through to the final return.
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
    /// The row is empty while "iItem" is null. If reading the cell throws, the row is reported as
    /// empty after the error is shown.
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
    /// Same rule as the row overload, looked up by index. An index outside the grid throws, is
    /// reported, and the row then counts as empty.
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
    public System.Windows.Forms.DataGridViewRow AddRow() {
        // Reuses a trailing empty row rather than appending another, so repeated calls never stack
        // up blank rows; the only row added is one when the grid is empty or its last row holds an
        // item.
        System.Windows.Forms.DataGridViewRow pRow = null;
        try {
            // A row counts as empty only when its "iItem" cell is null, so a trailing row that
            // holds typed text but no resolved item is still returned as the reusable empty row.
            if (m_pDataGrid.Rows.Count > 0 && RowIsEmpty(m_pDataGrid.Rows.Count - 1)) {
                return m_pDataGrid.Rows[m_pDataGrid.Rows.Count - 1];
            }
            int iRow = m_pDataGrid.Rows.Add();
            pRow = m_pDataGrid.Rows[iRow];
            // Each calculated column gets its own CDataGridViewInfoCell, created with this page
            // and tagged with the value it shows; these cells replace the column's default cells
            // and must be in place before SetRowByItem fills the row.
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
            // Passing a null item initialises the new row as a blank, editable row, with
            // normatives recursion on via the four-argument overload.
            SetRowByItem(pRow, null, false);
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
        // Returns null when an exception is caught before the row is created; callers that index
        // into the result must allow for that.
        return pRow;
    }
    /// <summary>
    /// Static callback for print preview. pData must be an object array whose first item is the
    /// document. The document is rendered for the printer currently chosen in the preview window.
    /// Returns null on error.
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
    /// Setting the discount also recalculates totals, weight and KSPrestige state, so assigning the
    /// same value again still repeats that work.
    /// </summary>
    public decimal m_iDiscount {
        get {
            return p_iDiscount;
        }
        set {
            try {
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
    public int m_iDocumentType {
        get {
            return p_iDocumentType;
        }
    }
    /// <summary>
    /// The grid is disabled while a document is being added. This blocks edits during the save;
    /// OnKeyUp ignores F12 during it too.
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
    /// Locks or unlocks the grid container, column resizing and every touch-menu container
    /// together. The reset control shows only while unlocked, and the icon and tooltip switch to
    /// the opposite action.
    /// </summary>
    public void LockContainer(bool bLock) {
        try {
            m_pDataGridContainer.m_bLocked = bLock;
            m_pDataGrid.AllowUserToResizeColumns = !bLock;
            foreach (System.Collections.Generic.KeyValuePair<int, CPageCashier.TTouchMenu> pTouchMenu in m_pTouchMenus) {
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
            // The flag is set last, so it changes only if every UI step above succeeded.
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
    /// Two jobs. First, when a row is given, its subscription-begin cell becomes editable with
    /// today's date if the item has a "Subscription" element, and read-only otherwise. Second, the
    /// column stays visible only while at least one non-empty row holds a subscription item.
    /// </summary>
    public void DisplaySubscriptionBegin(System.Windows.Forms.DataGridViewRow pRow) {
        try {
            bool bSet = false;
            // Comparing a cell to null only checks that the column exists. A null "pXmlItem" value
            // makes the next indexer throw, and the catch below reports it.
            if (pRow != null && pRow.Cells["pXmlItem"] != null) {
                System.Xml.XmlElement pXmlItem = pRow.Cells["pXmlItem"].Value as System.Xml.XmlElement;
                if (pXmlItem["Subscription"] != null) {
                    // Each call resets the start date to now, overwriting any date entered earlier
                    // for this row.
                    pRow.Cells["pSubscriptionBegin"].Value = System.DateTime.Now;
                    pRow.Cells["pSubscriptionBegin"].ReadOnly = false;
                    // The tinted background marks the cell as editable; the white background with
                    // the standard selection blue marks it as read-only.
                    pRow.Cells["pSubscriptionBegin"].Style.BackColor = System.Drawing.Color.FromArgb(239, 239, 244);
                    pRow.Cells["pSubscriptionBegin"].Style.SelectionBackColor = System.Drawing.Color.FromArgb(239, 239, 244);
                } else {
                    pRow.Cells["pSubscriptionBegin"].ReadOnly = true;
                    pRow.Cells["pSubscriptionBegin"].Style.BackColor = System.Drawing.Color.White;
                    pRow.Cells["pSubscriptionBegin"].Style.SelectionBackColor = System.Drawing.ColorTranslator.FromHtml("#B4D1F2");
                }
            }
            // Empty rows are skipped because their "pXmlItem" may be null. The scan stops at the
            // first subscription item found.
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
    /// Numbers each filled row by its grid position plus one. Empty rows get no number but still
    /// use up their position: with rows 0 and 2 filled and row 1 empty, they get 1 and 3.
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
    /// Saves the grid container bounds, each column width and each touch-menu bounds under
    /// Positions/FullScreen or Positions/Normal, whichever mode is current, then writes the
    /// options. Missing DataGrid, Columns or TouchMenu{n} elements are created. A missing Positions
    /// or mode element throws here.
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
            for (int j = 0; j < m_pDataGrid.Columns.Count; j++) {
                System.Windows.Forms.DataGridViewColumn pColumn = m_pDataGrid.Columns[j];
                // Column widths are stored as attributes named after each column, so column names
                // must be valid XML attribute names.
                pXmlOptions["Positions"][sFullScreen]["DataGrid"]["Columns"].SetAttribute(pColumn.Name, CXml.ObjToXml(pColumn.Width));
            }
            foreach (System.Collections.Generic.KeyValuePair<int, CPageCashier.TTouchMenu> pTouchMenu in m_pTouchMenus) {
                int iTouchKeyboard = pTouchMenu.Key;
                // One element per touch keyboard: key 3 is saved as "TouchMenu3".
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
    /// The extra-discount button shows only for document type 22, labelled as a bonus percentage.
    /// It is shown or hidden by adding it to or removing it from its layout slot, so the button
    /// itself is kept either way.
    /// </summary>
    public void InitializeExtraDiscount() {
        try {
            bool bVisible = false;
            if (m_iDocumentType == 22) {
                bVisible = true;
                m_pExtraDiscount.Text = CTranslator.Translate("PageCashier_512606D9", "Bonus") + " %";
            }
            if (bVisible) {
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
    /// Shows the last document's total, payment and change only when the payment window holds a
    /// non-zero payment. Doing so also hides the item-info panel. Window updates are locked around
    /// the change and always unlocked afterwards, because the unlock sits outside the try.
    /// </summary>
    public void InitializeLastDocument() {
        CWndManager.Instance.LockWindowUpdate();
        try {
            bool bVisible = false;
            if (CWndPayment.Instance.m_iPayment != 0m) {
                bVisible = true;
                string sCurrency = CXml.XmlToObj(typeof(string), m_pXmlCashier["Office"]["Region"].Attributes["sCurrency"].Value) as string;
                ((System.Windows.Forms.Label)m_pLayout["pLastDocumentTotal"].Label).Text = CCommon.PRICE_ROUNDPSTR(m_pTotal.m_pValue, "N2") + " " + sCurrency;
                ((System.Windows.Forms.Label)m_pLayout["pLastDocumentPayment"].Label).Text = CCommon.PRICE_ROUNDSTR(CWndPayment.Instance.m_iPayment, "N2") + " " + sCurrency;
                ((System.Windows.Forms.Label)m_pLayout["pLastDocumentPayback"].Label).Text = CCommon.PRICE_ROUNDSTR(CWndPayment.Instance.m_iPayback, "N2") + " " + sCurrency;
            }
            if (bVisible) {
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
    /// Opens the entries-dates dialog only for a non-empty row whose item has a "Ticket" element.
    /// Returns true whenever the dialog was shown, even if it was cancelled; the row changes only
    /// on OK.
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
            CWndEntriesDates.Instance.m_pXmlEntriesDates = pRow.Cells["pEntriesDates"].Value as System.Xml.XmlElement;
            if (CWndEntriesDates.Instance.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                System.Xml.XmlElement pXmlEntriesDates = CWndEntriesDates.Instance.m_pXmlEntriesDates;
                pRow.Cells["pEntriesDates"].Value = pXmlEntriesDates;
                pRow.Cells["pSetEntriesDates"].Value = CTranslator.Translate("PageCashier_4FEF0CC6", "Spremeni datume prehodov");
                // Moves focus back to the trailing empty row after a confirmed change.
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
    /// Chooses the receipt printer from the cashier options. Without a partner the order is
    /// sPrinter, then sDefaultPrinter. With a partner it is sPrinterPartner, then sDefaultPrinter.
    /// Empty attributes count as unset.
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
            // Printers are matched by exact title. If no title matches, or no printer is
            // configured, the current selection is left unchanged.
            if (!string.IsNullOrEmpty(sPrinter)) {
                for (int i = 0; i < m_pPrinter.Items.Count; i++) {
                    CComboBoxItem pComboBoxItem = m_pPrinter.Items[i] as CComboBoxItem;
                    if (pComboBoxItem.m_pValue == null) {
                        continue;
                    }
                    CHtmlPrinter pHtmlPrinter = pComboBoxItem.m_pValue as CHtmlPrinter;
                    if (pHtmlPrinter.m_sTitle == sPrinter) {
                        // Events are suppressed so that choosing the printer through code does not
                        // run the user-change handler.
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
    /// F12 finishes the document, but only while this page is the selected one. The key is marked
    /// handled even while a document is being added, in which case nothing else happens.
    /// </summary>
    public void OnKeyUp(object pSender, System.Windows.Forms.KeyEventArgs pEvent) {
        try {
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
    /// The page's context menu is attached to the main window only while this page is selected, and
    /// removed again before the page is unselected.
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
    /// Each tick swaps the switch button between red and blue, making it flash while the timer
    /// runs.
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
    /// The fast-payment entries are rebuilt each time the main menu opens, so they follow the
    /// current state.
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
    /// A change of document date can change which tax rates apply, so taxes are reset.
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
    /// The menu stays open after an item is clicked, so several entries can be toggled in one go.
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
    /// Card events can arrive from another thread, so the work is marshalled to the UI thread.
    /// BeginInvoke returns without waiting. If the main window is hidden, the insertion is
    /// cancelled through the event args.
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
    /// Uses Invoke, not BeginInvoke, so the card reader waits until the project settings have been
    /// applied on the UI thread.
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
    /// Card data is handled on the UI thread asynchronously. While the main window is hidden, it is
    /// dropped.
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
    /// Clears the loyalty answer and then refreshes both this page and the payment window, so
    /// neither still shows the removed card's data.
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
    /// Keeps the grid ending in exactly one empty row and puts the caret in its "sCipher" cell. If
    /// the current edit cannot be committed (EndEdit fails), nothing moves, so an invalid cell
    /// value is not lost.
    /// </summary>
    public void LastRow() {
        try {
            if (!m_pDataGrid.EndEdit()) {
                return;
            }
            // Two checks are needed: the first covers a grid with no rows, the second a grid whose
            // last row already holds an item.
            if (m_pDataGrid.Rows.Count == 0) {
                AddRow();
            }
            if (!RowIsEmpty(m_pDataGrid.Rows.Count - 1)) {
                AddRow();
            }
            m_pDataGrid.CurrentCell = m_pDataGrid["sCipher", m_pDataGrid.Rows.Count - 1];
            // Passing true to BeginEdit selects the whole cell text, so the next scan or keystroke
            // replaces it.
            m_pDataGrid.BeginEdit(true);
        } catch (System.Exception pException) {
            string sLog = pException.Message + "("+pException.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
            CDebug.Debug(sLog);
            CDebug.Write(sLog);
            CDebug.SendMail("Debug report", sLog);
            CDebug.Show(sLog, CDebug.Error);
        }
    }
    public delegate bool ProcessBarcodeDelegate(CScanner pScanner, string sBarcode, string sOriginalBuffer);
    public delegate void DocumentEventHandler(object pSender, CPageCashier.DocumentEventArgs pArgs);
    public class DocumentEventArgs : System.EventArgs {
        public System.ValueType m_iComputer;
        public System.ValueType m_iSequence;
    }
    public delegate void LastRowDelegate();
    public class TBuyerStatValue {
        public object m_pValue;
        public string m_sValue;
    }
    public class TTouchMenu {
        public CMovableControl m_pTouchContainer;
        public CTouchScreen m_pTouchMenu;
    }
    public class TDocument {
        public int m_iComputer;
        public int m_iSequence;
    }
    /// <summary>
    /// Grid image cell that toggles between the ticket yes and no icons. New cells default to
    /// printing.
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
                // bFinalized is set in the catch as well, so this Dispose runs only for an
                // exception that bypasses the catch.
                if (!bFinalized) {
                    Dispose(true);
                }
            }
        }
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
    /// Grid cell that hosts a button showing the summed quantity of its credit items. The button's
    /// Submit event is passed on as this cell's Submit.
    /// </summary>
    public class CRelaxPrestigeCreditItemCell : CDataGridViewControlCell {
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
                    // Sums all values. Null or empty shows "0", and trailing zeros are dropped:
                    // 1.5 plus 2 shows "3.5".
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
        private void OnSubmit(object pSender, System.EventArgs pEvent) {
            try {
                // The handler is copied to a local first, so an unsubscribe between the null check
                // and the call cannot cause a null call.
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
    public delegate void CardDataReceivedDelegate(CLoyaltESystem.CardDataEventArgs pArgs);
    public delegate void CardInsertedDelegate();
    public delegate void CardProjectSettingsDelegate(CLoyaltESystem.CardProjectSettingsEventArgs pArgs);
    public delegate void CardRemovedDelegate();
}
