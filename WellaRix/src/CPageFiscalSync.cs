/*
 * Lists issued receipts whose fiscal confirmation is still missing, with the error text of their
 * last attempt, and opens one of them in the print preview. Print fetches every receipt from the
 * server, keeps the reply in m_pRDocuments and fills the grid only with those that have no sEOR
 * value. A fetch happens in InitializePage and on F5, while a double-click or the context menu
 * entry previews the current row through PrintDocument. Removing the page empties the grid but
 * keeps the stored reply, and the page is held as a single instance in m_pInstance.
 */
using System;
using System.Windows.Forms;

internal partial class CPageFiscalSync : CPage {
    /// <summary>
    /// Set by the constructor and read by Instance, with the same lazy-creation rule as the closing
    /// page.
    /// </summary>
    public static CPageFiscalSync m_pInstance;

    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
    /// <summary>
    /// Attached only to the grid. Its single entry is dispatched by name in the OnSubmit overload
    /// that takes MenuEventArgs.
    /// </summary>
    public ContextMenuStrip m_pMenu;
    public CButton m_pRefresh;

    /// <summary>
    /// The receipts Print loaded last, shown again when it is called without fetching.
    /// </summary>
    public CCommunicationDocument m_pRDocuments;

    public enum PrintType : int {
        DataGrid = 1,
    }

    /**
     * <summary>
     * Class constructor
     * </summary>
     */
    public CPageFiscalSync() {
        try {
            if (m_pInstance != null) {                                   // if this object has already been initialized we can return imediately
                return;
            }
            else {
                m_pInstance = this;                                      // store this instance in a static variable
            }

            this.Text = CTranslator.Translate("PageFiscalSync_566EAEFD", "FURS čakalna vrsta");

            CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);
            // When the page is removed, OnPageRemoved clears the grid rows.
            PageRemoved += new EventHandler(OnPageRemoved);

            // ---------------------
            // Layout information

            m_pLayout = new CPanel();
            // A single top-aligned cell that holds the grid.
            m_pLayout.Initialize("<table><tr height=\"*\"><td width=\"*\" id=\"pDataGrid\" valign=\"top\"></td></tr></table>");
            this.Controls.Add(m_pLayout);

            // ---------------------
            // Context menu

            m_pMenu = new ContextMenuStrip();

            CToolStripMenuItem pPrintDocument = new CToolStripMenuItem();
            // The menu OnSubmit compares against this Name, so renaming the item needs the same
            // change there.
            pPrintDocument.Name = "PrintDocument";
            pPrintDocument.Text = CTranslator.Translate("PageFiscalSync_4BBF1D38", "Predogled dokumenta");
            pPrintDocument.Submit += new MenuEventHandler(OnSubmit);
            m_pMenu.Items.Add(pPrintDocument);

            // ---------------------
            // Data grid

            m_pDataGrid = new CDataGridView();
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            // Rows grow to fit all their cells; together with the multi-line error column this
            // lets long error texts show in full.
            m_pDataGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            m_pDataGrid.ReadOnly = true;
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            m_pDataGrid.ContextMenuStrip = m_pMenu;
            m_pDataGrid.MultiSelect = true;
            m_pDataGrid.m_bSummary = true;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            CDataGridViewTextBoxColumn pComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
            pComputer.Visible = false;
            // A frozen column stays in place during horizontal scrolling. DataGridView also
            // freezes every column to the left of a frozen one, so the two hidden key columns and
            // the document column stay fixed together.
            pComputer.Frozen = true;
            m_pDataGrid.Columns.Add(pComputer);

            CDataGridViewTextBoxColumn pSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
            pSequence.Visible = false;
            pSequence.Frozen = true;
            m_pDataGrid.Columns.Add(pSequence);

            CDataGridViewTextBoxColumn pDocument = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageFiscalSync_DOCUMENT", "Dokument"), typeof(string), null);
            pDocument.m_bMarked = true;
            pDocument.Width = 100;
            pDocument.Frozen = true;
            pDocument.m_bSortable = true;
            m_pDataGrid.Columns.Add(pDocument);

            CDataGridViewTextBoxColumn pCreated = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageFiscalSync_DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy HH:mm:ss");
            pCreated.Width = 120;
            pCreated.m_bSortable = true;
            m_pDataGrid.Columns.Add(pCreated);

            // Receives the sErrorMessage attribute unchanged. It sizes to its content and is the
            // only multi-line column.
            CDataGridViewTextBoxColumn pErrorMessage = new CDataGridViewTextBoxColumn("sErrorMessage", CTranslator.Translate("PageFiscalSync_4BBF2438", "Napaka"), typeof(string), null);
            pErrorMessage.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            pErrorMessage.m_bSortable = true;
            pErrorMessage.m_bMultiLine = true;
            pErrorMessage.m_bFill = true;
            m_pDataGrid.Columns.Add(pErrorMessage);

            // ---------------------
            // Shortcuts

            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize("<table><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
            m_pShortcutsContainer = pShortcutsContainer;

            FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
            pShortcuts.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);

            // The F5 button is only a label; OnKeyDown performs the refresh.
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F5, CTranslator.Translate("PageFiscalSync_REFRESHLOWER", "osveži"));
        }
        catch (Exception pException) {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /**
     * <summary>
     * Returns the single instance of the page
     * </summary>
     */
    public static CPageFiscalSync Instance {
        get {
            try {
                if (m_pInstance == null) {
                    m_pInstance = new CPageFiscalSync();
                }
            }
            catch (Exception pException) {
                string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }

            return m_pInstance;
        }
    }

    public override void InitializePage() {
        try {
            // Fetches fresh data on every InitializePage, then calls InitializeScreen.
            Print(PrintType.DataGrid, true);
            InitializeScreen();
        }
        catch (Exception pException) {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public override void InitializeButtons() {
        try {
            base.InitializeButtons();
        }
        catch (Exception pException) {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Loads (bFetchData) the issued receipts and shows those still without their fiscal
    /// confirmation: a receipt FURS has confirmed carries the EOR it got back (sEOR), one still
    /// waiting has none, only the error of its last attempt (sErrorMessage).
    /// </summary>
    public void Print(PrintType pPrintType, bool bFetchData) {
        try {
            // With bFetchData false nothing is requested and the stored reply is drawn again.
            if (bFetchData) {
                CCommunicationDocument pRequest = new CCommunicationDocument();
                pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
                // Only type and status are sent, with no company, office or date filter. All
                // matching receipts come back, and the unconfirmed ones are picked out below.
                pRequest["Packet"]["GetDocuments"].SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_RECEIPT));
                pRequest["Packet"]["GetDocuments"].SetAttribute("iStatus", CXml.ObjToXml(3));
                CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                // A failed request stores an empty document whose Packet element has no children,
                // so the grid is cleared rather than left showing old rows.
                m_pRDocuments = (pReply != null) ? pReply : new CCommunicationDocument();
            }
            // True only when no fetch has happened yet and Print is called with bFetchData false.
            if (m_pRDocuments == null) {
                return;
            }

            // Any other PrintType draws nothing, although a fetch still updates the stored reply.
            if (pPrintType == PrintType.DataGrid) {
                m_pDataGrid.Rows.Clear();
                foreach (System.Xml.XmlNode pNode in m_pRDocuments["Packet"].ChildNodes) {
                    System.Xml.XmlElement pDocument = pNode as System.Xml.XmlElement;
                    // XmlElement.GetAttribute returns an empty string for a missing attribute, so
                    // a Document with no sEOR attribute is listed, as is one whose sEOR is empty.
                    if (pDocument == null || pDocument.Name != "Document" || pDocument.GetAttribute("sEOR") != "") {
                        continue;
                    }
                    // Five positional values that match the five columns in the order the
                    // constructor added them.
                    m_pDataGrid.Rows.Add(
                        CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer")),
                        CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence")),
                        pDocument.GetAttribute("sDocument"),
                        CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")),
                        pDocument.GetAttribute("sErrorMessage"));
                }
            }
        }
        catch (Exception pException) {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Shows the selected document in the print preview.
    /// </summary>
    public void PrintDocument() {
        try {
            // With no current row, a message is shown instead of a preview.
            if (m_pDataGrid.CurrentRow == null) {
                CDebug.Show(CTranslator.Translate("PageFiscalSync_NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
                return;
            }
            // No document type is passed here, unlike the closing page, which passes
            // CCommon.DOCUMENT_FINALIZE.
            CDocument.PrintDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value, null);
        }
        catch (Exception pException) {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void InitializeScreen() {
    }

    public void OnKeyDown(object pSender, KeyEventArgs pArgs) {
        try {
            // Skips keys already handled and keys that arrive while another page is selected.
            if (pArgs.Handled || m_pParent == null || m_pParent.SelectedPage != this) {
                return;
            }

            switch (pArgs.KeyCode) {
                case Keys.F5:
                    // F5 always fetches again rather than redrawing the stored reply.
                    Print(PrintType.DataGrid, true);
                    pArgs.Handled = true;
                    break;
            }
        }
        catch (Exception pException) {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnSubmit(object pSender, MenuEventArgs pArgs) {
        try {
            // No selected-page check is made, because the menu is attached only to this page's
            // grid.
            CToolStripMenuItem pItem = pArgs.m_pItem;

            if (pItem.Name == "PrintDocument") {
                PrintDocument();
            }
        }
        catch (Exception pException) {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public override void OnSubmit(object pSender, EventArgs pArgs) {
        try {
            // The base class handles shared toolbar clicks, so only the selected page reacts.
            if (m_pParent == null || m_pParent.SelectedPage != this) {
                return;
            }

            if (pSender == m_pRefresh) {
                Print(PrintType.DataGrid, true);
            }

            // The base handler runs for every sender after this page's own handling.
            base.OnSubmit(pSender, pArgs);
        }
        catch (Exception pException) {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnValueChanged(object pSender, EventArgs pArgs) {
    }

    public void OnDoubleClick(object pSender, EventArgs pArgs) {
        try {
            // Double-clicking the grid previews the current row, the same as the menu entry.
            if (pSender == m_pDataGrid) {
                PrintDocument();
            }
        }
        catch (Exception pException) {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnPageRemoved(object pSender, EventArgs pArgs) {
        try {
            // Only the rows are cleared. m_pRDocuments keeps the last reply, and InitializePage
            // fetches again before the grid is filled.
            m_pDataGrid.Rows.Clear();
        }
        catch (Exception pException) {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
}
