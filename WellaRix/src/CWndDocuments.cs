/*
 * Lets the user pick one or more finished documents for a partner from a server list, or type a
 * document number, and leaves the choice in m_aDocuments. The shared window is reached through
 * Instance. The caller sets the filter fields, and Load runs InitializeScreen, which starts a
 * short timer whose tick reads the list through InitializeDataGrid. Changes to the number or dates
 * read the list again while the window is visible. F12 or the "potrdi" button runs Submit, and the
 * custom-input button runs a typed-number path; both set DialogResult. OnClosing resets the caller
 * options, so every caller must set them again before each show.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security.Cryptography;
using Microsoft.Win32;

//
// This window displays all documents.
//
partial class CWndDocuments : CWindow
{
    /// <summary>
    /// Shared instance, created lazily by Instance.
    /// </summary>
    public static CWndDocuments m_pInstance;
    /// <summary>
    /// Table-like panel whose cells are looked up by the id attributes in the markup built in the
    /// constructor, for example m_pLayout["pDataGrid"].
    /// </summary>
    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
    /// <summary>
    /// Started at the end of InitializeScreen and stopped on its first tick, so the list is read
    /// once from the message loop after Load has finished.
    /// </summary>
    public Timer m_pTimer;
    public CButton m_pSelectAll;
    public CButton m_pUnselectAll;
    public CButton m_pSubmit;
    public CButton m_pCustomInput;
    public CTextBox m_pInput;
    public CDateTimePicker m_pFromDate;
    public CDateTimePicker m_pToDate;
    public CDateTimePicker m_pDate;
    public CTextBox m_pPartnerSearch;
    /// <summary>
    /// Boxed document type, used only when m_aDocumentTypes is empty. If both are unset,
    /// InitializeDataGrid clears the grid and sends no request.
    /// </summary>
    public ValueType m_iDocumentType;
    /// <summary>
    /// Readonly, so it is cleared on close and never replaced. Callers fill it again before each
    /// use.
    /// </summary>
    public readonly List<int> m_aDocumentTypes;
    /// <summary>
    /// Boxed partner id. It is sent as iPartner with every GetDocuments request, and when it is not
    /// null InitializeScreen looks up the partner's title for the read-only box.
    /// </summary>
    public ValueType m_iPartner;
    /// <summary>
    /// When set, the select and unselect buttons are hidden and Submit rejects more than one
    /// document.
    /// </summary>
    public bool m_bDisallowMultipleDocuments;
    /// <summary>
    /// True shows the from/to row and queries that range. False shows the single-day row and
    /// queries only that day.
    /// </summary>
    public bool m_bPeriod;
    /// <summary>
    /// Shows the "vnesi številko" button. OnSubmit also checks this flag before opening the input
    /// dialog.
    /// </summary>
    public bool m_bAllowCustomInput;
    /// <summary>
    /// The result read by the caller. Submit and the custom-input path each replace it with a new
    /// list, and OnClosing leaves it as it is.
    /// </summary>
    public List<TDocument> m_aDocuments;
    /// <summary>
    /// Context menu of the grid, holding the one toggle for the internal-notice column.
    /// </summary>
    public ContextMenuStrip m_pMenu;
    /// <summary>
    /// One picked document. A row from the list has m_iComputer and m_iSequence set. A typed number
    /// leaves both null and has only m_sDocument.
    /// </summary>
    public class TDocument
    {
        public TDocument()
        {
        }
        public ValueType m_iComputer;
        public ValueType m_iSequence;
        public string m_sDocument;
    }

    /* ********************************************************************** */
    /* CONSTRUCTOR                                                            */
    /* ********************************************************************** */

    // The window lists the finished documents of the given types (m_aDocumentTypes, or the one
    // m_iDocumentType) of the partner m_iPartner in a period (m_bPeriod) or on one day; the ticked
    // ones (or a typed number, m_bAllowCustomInput) end in m_aDocuments.
    //
    public CWndDocuments()
    {
        try
        {
            // Only the first object is built. A later one returns here without any controls, and
            // Instance keeps handing out the first.
            if (m_pInstance != null)
                return;
            m_pInstance = this;

            m_aDocumentTypes = new List<int>();
            // Same default that OnClosing restores, so a caller that sets nothing gets the period
            // view.
            m_bPeriod = true;
            m_aDocuments = new List<TDocument>();

            Size = new System.Drawing.Size(800, 500);
            Text = CTranslator.Translate("WndDocuments" + "_" + "TITLE", "Izbira dokumentov");
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.Sizable;
            // Load builds the screen, Shown moves focus, Closing resets options, and KeyDown
            // handles F12 and Escape.
            Load += new EventHandler(OnLoad);
            Shown += new EventHandler(OnShown);
            Closing += new System.ComponentModel.CancelEventHandler(OnClosing);
            KeyDown += new KeyEventHandler(OnKeyDown);

            m_pLayout = new CPanel();
            // The ids in this markup are the keys used below to place controls. pPeriodContainer
            // and pDateContainer are shown or hidden by InitializeScreen depending on m_bPeriod.
            m_pLayout.Initialize("<table>" +
                                    "<tr height=\"22px\">" +
                                        "<td width=\"140px\">" + CXml.Escape(CTranslator.Translate("WndDocuments" + "_" + "PARTNER", "Partner")) + "</td>" +
                                        "<td width=\"*\" id=\"pPartnerSearch\"></td>" +
                                    "</tr>" +
                                    "<tr height=\"22px\" id=\"pPeriodContainer\">" +
                                        "<td width=\"140px\">" + CXml.Escape(CTranslator.Translate("WndDocuments" + "_" + "PERIOD", "Obdobje")) + "</td>" +
                                        "<td width=\"140px\" id=\"pFromDate\"></td>" +
                                        "<td width=\"140px\" id=\"pToDate\"></td>" +
                                        "<td width=\"*\"></td>" +
                                    "</tr>" +
                                    "<tr height=\"22px\" id=\"pDateContainer\">" +
                                        "<td width=\"140px\">" + CXml.Escape(CTranslator.Translate("WndDocuments" + "_" + "DATE", "Datum")) + "</td>" +
                                        "<td width=\"140px\" id=\"pDate\"></td>" +
                                        "<td width=\"*\"></td>" +
                                    "</tr>" +
                                    "<tr height=\"22px\">" +
                                        "<td width=\"140px\">" + CXml.Escape(CTranslator.Translate("WndDocuments" + "_" + "DOCUMENT", "Številka dokumenta")) + "</td>" +
                                        "<td width=\"*\" id=\"pInput\"></td>" +
                                    "</tr>" +
                                    "<tr height=\"*\">" +
                                        "<td width=\"*\" id=\"pDataGrid\"></td>" +
                                    "</tr>" +
                                    "<tr height=\"30px\">" +
                                        "<td width=\"*\" bgcolor=\"#808080\" id=\"pShortcuts\"></td>" +
                                    "</tr>" +
                                "</table>");
            Controls.Add(m_pLayout);

            // filters: the typed number, the partner (shown only) and the dates
            m_pInput = new CTextBox(typeof(string));
            // Each change of the typed number raises OnValueChanged, which asks the server again
            // and filters the rows by the new text.
            m_pInput.ValueChanged += new EventHandler(OnValueChanged);
            m_pLayout["pInput"].Controls.Add(m_pInput);
            m_pPartnerSearch = new CTextBox(typeof(string));
            m_pPartnerSearch.ReadOnly = true;
            m_pLayout["pPartnerSearch"].Controls.Add(m_pPartnerSearch);
            m_pFromDate = new CDateTimePicker();
            // The default period runs from the first day of the current month to today. For
            // example, on the 17th of a month it covers days 1 to 17 of that month.
            m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            // The handler is attached after the value is set, so the default value does not raise
            // a list read.
            m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);
            m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
            m_pToDate = new CDateTimePicker();
            m_pToDate.Value = CDate.Date(DateTime.Now);
            m_pToDate.ValueChanged += new EventHandler(OnValueChanged);
            m_pLayout["pToDate"].Controls.Add(m_pToDate);
            m_pDate = new CDateTimePicker();
            m_pDate.Value = CDate.Date(DateTime.Now);
            m_pDate.ValueChanged += new EventHandler(OnValueChanged);
            m_pLayout["pDate"].Controls.Add(m_pDate);

            // the internal notice column is switched on and off in the grid's menu
            m_pMenu = new ContextMenuStrip();
            CToolStripMenuItem pItem = new CToolStripMenuItem();
            pItem.Name = "DisplayInternalNotice";
            pItem.Text = CTranslator.Translate("WndDocuments" + "_" + "4C8F85B0", "Interne opombe");
            // Clicking the item goes to the OnSubmit overload that takes MenuEventArgs, which
            // flips and stores the setting.
            pItem.Submit += new MenuEventHandler(OnSubmit);
            m_pMenu.Items.Add(pItem);

            // the list: only the tick box is editable
            m_pDataGrid = new CDataGridView();
            m_pDataGrid.Dock = DockStyle.Fill;
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            // The grid is editable, but every column except bCollect is made read-only below, so
            // only the tick box can change.
            m_pDataGrid.ReadOnly = false;
            m_pDataGrid.ContextMenuStrip = m_pMenu;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // The column names given here are the keys InitializeDataGrid, Submit and Document use
            // to read and write cells.
            CDataGridViewCheckBoxColumn pCollect = new CDataGridViewCheckBoxColumn("bCollect", CTranslator.Translate("WndDocuments" + "_" + "COLLECT", "Izberi"));
            pCollect.Width = 60;
            pCollect.ReadOnly = false;
            m_pDataGrid.Columns.Add(pCollect);
            // Hidden columns carrying the numbers that identify a listed document. Document copies
            // them into TDocument, which a typed number does not have.
            CDataGridViewTextBoxColumn pColumn = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
            pColumn.Visible = false;
            m_pDataGrid.Columns.Add(pColumn);
            pColumn = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
            pColumn.Visible = false;
            m_pDataGrid.Columns.Add(pColumn);
            pColumn = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("WndDocuments" + "_" + "DOCUMENTCOLUMN", "Dokument"), typeof(string), null);
            pColumn.Width = 100;
            pColumn.ReadOnly = true;
            pColumn.m_bSortable = true;
            m_pDataGrid.Columns.Add(pColumn);
            pColumn = new CDataGridViewTextBoxColumn("sType", CTranslator.Translate("WndDocuments" + "_" + "TYPE", "Tip dok."), typeof(string), null);
            pColumn.Width = 100;
            pColumn.ReadOnly = true;
            m_pDataGrid.Columns.Add(pColumn);
            pColumn = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("WndDocuments" + "_" + "DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
            pColumn.Width = 80;
            pColumn.ReadOnly = true;
            pColumn.m_bSortable = true;
            m_pDataGrid.Columns.Add(pColumn);
            pColumn = new CDataGridViewTextBoxColumn("sPartner", CTranslator.Translate("WndDocuments" + "_" + "PARTNER", "Partner"), typeof(string), null);
            pColumn.Width = 160;
            pColumn.ReadOnly = true;
            m_pDataGrid.Columns.Add(pColumn);
            pColumn = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("WndDocuments" + "_" + "TOTAL", "Vrednost"), typeof(decimal), "N2");
            pColumn.Width = 80;
            pColumn.ReadOnly = true;
            m_pDataGrid.Columns.Add(pColumn);
            // Starts visible and is switched by InitializeScreen from the stored
            // bDisplayInternalNotice option.
            pColumn = new CDataGridViewTextBoxColumn("sInternalNotice", CTranslator.Translate("WndDocuments" + "_" + "4C8F85B0", "Interne opombe"), typeof(string), null);
            pColumn.Width = 200;
            pColumn.ReadOnly = true;
            m_pDataGrid.Columns.Add(pColumn);

            // shortcuts; "potrdi" submits through OnSubmit only (no key is sent on), F12 and
            // Escape pressed on the window through OnKeyDown
            CPanel pShortcuts = new CPanel();
            pShortcuts.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcutsLeft\"></td><td width=\"200px\" id=\"pShortcutsRight\"></td></tr></table>");
            m_pLayout["pShortcuts"].Controls.Add(pShortcuts);
            FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
            pShortcutsLeft.Dock = DockStyle.Fill;
            pShortcuts["pShortcutsLeft"].Controls.Add(pShortcutsLeft);
            FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
            pShortcutsRight.Dock = DockStyle.Fill;
            pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            pShortcuts["pShortcutsRight"].Controls.Add(pShortcutsRight);
            // The Escape button. The Escape key is also handled directly in OnKeyDown.
            AddShortcutButton(pShortcutsLeft, Keys.Escape, CTranslator.Translate("WndDocuments" + "_" + "CANCELLOWER", "prekliči"));
            m_pSelectAll = AddShortcutButton(pShortcutsLeft, null, CTranslator.Translate("WndDocuments" + "_" + "4E8C0BF4", "označi vse"));
            m_pSelectAll.Width = 100;
            m_pUnselectAll = AddShortcutButton(pShortcutsLeft, null, CTranslator.Translate("WndDocuments" + "_" + "4E8C0BFC", "odznači vse"));
            m_pUnselectAll.Width = 100;
            m_pCustomInput = AddShortcutButton(pShortcutsLeft, null, CTranslator.Translate("WndDocuments" + "_" + "CUSTOMINPUT", "vnesi številko"));
            m_pCustomInput.Width = 100;
            // OnSubmit recognises this button by reference, so m_pSubmit must keep pointing at the
            // created button.
            m_pSubmit = AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndDocuments" + "_" + "SUBMITLOWER", "potrdi"), CWindow.HandleType.OnClick, CWindow.SendType.None);

            // the list is read once the window is on screen
            m_pTimer = new Timer();
            // A short 10 ms delay, enough to let the form finish showing before the server request
            // blocks the UI thread.
            m_pTimer.Interval = 10;
            m_pTimer.Enabled = false;
            m_pTimer.Tick += new EventHandler(OnTick);

            Resize += new EventHandler(OnResize);
        }
        catch (Exception pException)
        {
            // Every handler in this class reports an exception the same way: it writes the message
            // with both stack traces to the debug output and the log, mails it, and shows it,
            // without rethrowing.
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /* ********************************************************************** */
    /* SCREEN AND LIST                                                        */
    /* ********************************************************************** */

    // The window as the caller set it up: period or day, the partner's title, the custom input and
    // (de)select buttons, the internal notice column and the stored size; the list follows on the
    // timer.
    //
    public void InitializeScreen()
    {
        try
        {
            // The stored options for this window. Every read below checks for null and for an
            // empty attribute, so a missing entry leaves the defaults.
            System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["WndDocuments"];

            // Exactly one of the two date rows is shown, which matches the pickers
            // InitializeDataGrid reads.
            m_pLayout["pPeriodContainer"].m_bVisible = m_bPeriod;
            m_pLayout["pDateContainer"].m_bVisible = !m_bPeriod;
            m_pCustomInput.Visible = m_bAllowCustomInput;
            m_pSelectAll.Visible = !m_bDisallowMultipleDocuments;
            m_pUnselectAll.Visible = !m_bDisallowMultipleDocuments;

            string sPartner = null;
            // With no partner set, no request is made and the partner box is cleared to null.
            if (m_iPartner != null)
            {
                CCommunicationDocument pRequest = new CCommunicationDocument();
                pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPartners"));
                pRequest["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
                // Sends one GetPartners request. The title is taken only when a response came back
                // and it holds a Partner element.
                CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                if ((pResponse != null) && (pResponse["Packet"]["Partner"] != null))
                    sPartner = pResponse["Packet"]["Partner"].GetAttribute("sTitle");
            }
            m_pPartnerSearch.m_pValue = sPartner;

            // An empty or missing attribute counts as false. The column and the menu check mark
            // are then set from the same value so they agree.
            bool bDisplayInternalNotice = (pOptions != null) && (pOptions.GetAttribute("bDisplayInternalNotice") != "") && (bool)CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bDisplayInternalNotice"));
            m_pDataGrid.Columns["sInternalNotice"].Visible = bDisplayInternalNotice;
            (m_pMenu.Items["DisplayInternalNotice"] as CToolStripMenuItem).Checked = bDisplayInternalNotice;

            // The stored size is applied only when both width and height are present.
            if ((pOptions != null) && (pOptions.GetAttribute("iWidth") != "") && (pOptions.GetAttribute("iHeight") != ""))
                Size = new System.Drawing.Size((int)CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iWidth")), (int)CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iHeight")));
            if ((pOptions != null) && (pOptions.GetAttribute("bMaximized") != "") && (bool)CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bMaximized")))
                WindowState = FormWindowState.Maximized;

            // Starts the one-shot timer, whose OnTick reads the list.
            m_pTimer.Enabled = true;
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

    // The finished documents (iStatus 3) of the types, the partner and the period or day whose
    // number holds the typed text.
    //
    public void InitializeDataGrid()
    {
        // Copies the list so the caller's m_aDocumentTypes is never changed here. For example,
        // with an empty list and m_iDocumentType 5, one request for type 5 is built.
        List<int> aTypes = new List<int>(m_aDocumentTypes);
        if ((aTypes.Count == 0) && (m_iDocumentType != null))
            aTypes.Add((int)m_iDocumentType);

        // The rows are cleared before any early return, so a run with no types or no response
        // leaves an empty grid.
        m_pDataGrid.Rows.Clear();
        if (aTypes.Count == 0)
            return;

        // In period mode the range comes from the two pickers. In day mode both ends come from the
        // single date picker, with EndOfDate used for the upper end.
        DateTime pFromDate = m_bPeriod ? CDate.Date(m_pFromDate.Value) : CDate.Date(m_pDate.Value);
        DateTime pToDate = m_bPeriod ? CDate.EndOfDate(m_pToDate.Value) : CDate.EndOfDate(m_pDate.Value);

        CCommunicationDocument pRequest = new CCommunicationDocument();
        // One GetDocuments element per type, all in a single packet sent once. Each asks for
        // status 3 with the same partner and range.
        foreach (int iType in aTypes)
        {
            System.Xml.XmlElement pGet = pRequest.CreateElement("GetDocuments");
            pRequest["Packet"].AppendChild(pGet);
            pGet.SetAttribute("iType", CXml.ObjToXml(iType));
            pGet.SetAttribute("iStatus", CXml.ObjToXml(3));
            pGet.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
            pGet.SetAttribute("pFromDate", CXml.ObjToXml(pFromDate));
            pGet.SetAttribute("pToDate", CXml.ObjToXml(pToDate));
        }
        CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        // A null response keeps the grid empty, with no message.
        if (pResponse == null)
            return;

        string sSearch = (m_pInput.m_pValue as string);
        // The number filter runs on the client and ignores case. For example, a typed " ab12 "
        // becomes "AB12" and keeps a document "xab123", because "XAB123" contains it. An empty or
        // null input keeps every row.
        sSearch = (sSearch == null) ? "" : sSearch.Trim().ToUpperInvariant();
        foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
        {
            System.Xml.XmlElement pDocument = pNode as System.Xml.XmlElement;
            // Only child elements named Document become rows, and anything else in the packet is
            // skipped.
            if ((pDocument == null) || (pDocument.Name != "Document"))
                continue;
            if ((sSearch != "") && !pDocument.GetAttribute("sDocument").ToUpperInvariant().Contains(sSearch))
                continue;

            DataGridViewRow pRow = m_pDataGrid.Rows[m_pDataGrid.Rows.Add()];
            // Every new row starts unticked, so a fresh read drops any earlier ticks.
            pRow.Cells["bCollect"].Value = false;
            pRow.Cells["iComputer"].Value = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer"));
            pRow.Cells["iSequence"].Value = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence"));
            pRow.Cells["sDocument"].Value = pDocument.GetAttribute("sDocument");
            pRow.Cells["sType"].Value = CDocument.DocumentTypeTitle((int)CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iType")));
            pRow.Cells["pCreated"].Value = CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated"));
            // The partner title comes from a nested Partner element and is null when that element
            // is missing.
            pRow.Cells["sPartner"].Value = (pDocument["Partner"] != null) ? pDocument["Partner"].GetAttribute("sTitle") : null;
            pRow.Cells["iTotal"].Value = CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iTotal"));
            pRow.Cells["sInternalNotice"].Value = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sInternalNotice"));
        }
    }

    // F12 / "potrdi": the ticked documents (or else the current one) go to m_aDocuments; only one
    // when m_bDisallowMultipleDocuments.
    //
    public void Submit()
    {
        try
        {
            // Commits a tick box edit still in progress, so a box just clicked is counted below.
            m_pDataGrid.EndEdit();

            List<TDocument> aDocuments = new List<TDocument>();
            foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
            {
                // Compares with true so that a null or false cell is skipped without a cast.
                if (true.Equals(pRow.Cells["bCollect"].Value))
                    aDocuments.Add(Document(pRow));
            }
            // With nothing ticked, the current row counts as the choice. For example, pressing F12
            // on a highlighted row picks just that row.
            if ((aDocuments.Count == 0) && (m_pDataGrid.CurrentRow != null))
                aDocuments.Add(Document(m_pDataGrid.CurrentRow));

            if (aDocuments.Count == 0)
            {
                CDebug.Show(CTranslator.Translate("WndDocuments" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
                return;
            }
            // The limit is checked after the fallback. For example, three ticked rows with
            // m_bDisallowMultipleDocuments set give the error, and m_aDocuments is left unchanged.
            if (m_bDisallowMultipleDocuments && (aDocuments.Count > 1))
            {
                CDebug.Show(CTranslator.Translate("WndDocuments" + "_" + "ONEDOCUMENT", "Izberete lahko samo en dokument."), CDebug.Error);
                return;
            }

            // m_aDocuments is replaced only on success. Setting DialogResult on a modal form then
            // closes it.
            m_aDocuments = aDocuments;
            DialogResult = DialogResult.OK;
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
    /// Builds a TDocument from a row's hidden id cells and its number. A cell value that is not a
    /// value type becomes null through the as cast.
    /// </summary>
    private static TDocument Document(DataGridViewRow pRow)
    {
        TDocument pDocument = new TDocument();
        pDocument.m_iComputer = pRow.Cells["iComputer"].Value as ValueType;
        pDocument.m_iSequence = pRow.Cells["iSequence"].Value as ValueType;
        pDocument.m_sDocument = pRow.Cells["sDocument"].Value as string;
        return pDocument;
    }

    // A changed number or date reads the list again.
    //
    public void OnValueChanged(object pSender, EventArgs pArgs)
    {
        try
        {
            // While the window is hidden, value changes do not query the server; the first read
            // comes from the timer instead.
            if (Visible)
                InitializeDataGrid();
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

    // F12 submits, Escape cancels.
    //
    public void OnKeyDown(object pSender, KeyEventArgs pArgs)
    {
        try
        {
            if (pArgs.KeyCode == Keys.F12)
            {
                // Marks the key as handled, so the focused control does not also act on F12 or
                // Escape.
                pArgs.Handled = true;
                Submit();
            }
            else if (pArgs.KeyCode == Keys.Escape)
            {
                pArgs.Handled = true;
                // Setting Cancel closes the modal dialog and leaves m_aDocuments as it was.
                DialogResult = DialogResult.Cancel;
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

    /* ********************************************************************** */
    /* DISPOSE METHODS                                                        */
    /* ********************************************************************** */

    void Dispose()
    {
    }

    /// <summary>
    /// When disposing, the finally block makes sure the base class is released even if the
    /// parameterless Dispose throws. Both branches end in base.Dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        else
        {
            base.Dispose(disposing);
        }
    }

    /* ********************************************************************** */
    /* INITIALIZE METHODS                                                     */
    /* ********************************************************************** */

    public static CWndDocuments Instance
    {
        get
        {
            try
            {
                // Creates the window on first use. The constructor has already stored itself in
                // m_pInstance, so this assignment stores the same object.
                if (m_pInstance == null)
                    m_pInstance = new CWndDocuments();
            }
            catch (Exception pException)
            {
                string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }

            // Returns the shared window, whose options may still be set from the previous caller
            // unless that window was closed.
            return m_pInstance;
        }
    }

    /* ********************************************************************** */
    /* PUBLIC METHODS                                                         */
    /* ********************************************************************** */

    // This method gets called when the window opens.
    //
    public void OnLoad(object pSender, EventArgs pArgs)
    {
        try
        {
            // Runs before the window is first shown, so the row visibility and the stored size are
            // applied before it appears.
            InitializeScreen();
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

    // This method gets called when the window got displayed.
    //
    public void OnShown(object pSender, EventArgs pArgs)
    {
        try
        {
            // Hides the progress window once this one is on screen.
            CWndProgress.Hide();

            // Focus goes to the number box, so the user can type a filter at once.
            m_pInput.Focus();
            // Puts the cursor after any text already in the input.
            m_pInput.SelectionStart = m_pInput.Text.Length;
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

    // This method gets called when the time interval elapses.
    //
    public void OnTick(object pSender, EventArgs pArgs)
    {
        try
        {
            // Disabled before the load, so a load that fails is not tried again on every tick.
            m_pTimer.Enabled = false;
            // Reads the list now that the window is loaded.
            InitializeDataGrid();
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
    /// Handles the context-menu item only. Any other item name is ignored.
    /// </summary>
    public void OnSubmit(object pSender, MenuEventArgs pArgs)
    {
        try
        {
            CToolStripMenuItem pItem = pArgs.m_pItem;

            if (pItem.Name == "DisplayInternalNotice")
            {
                // Stores the opposite of the item's current Checked state: checked writes false,
                // unchecked writes true.
                COptions.m_pOptions["Options"]["WndDocuments"].SetAttribute("bDisplayInternalNotice", CXml.ObjToXml(((byte)(pItem.Checked ? 0 : 1)) == 1));
                // Writes the options to storage at once, so the choice survives a restart.
                COptions.SaveOptions();

                // Rebuilds the screen and the grid so the new setting takes effect right away.
                InitializeScreen();
                // InitializeScreen reads the new value back, sets the column and check mark, and
                // starts the timer again. This call then reads the list straight away, so the
                // timer's tick reads it a second time.
                InitializeDataGrid();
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
    /// Shared handler for the window's buttons. It tells the buttons apart by comparing pSender
    /// with the stored button fields.
    /// </summary>
    public override void OnSubmit(object pSender, EventArgs pArgs)
    {
        try
        {
            // The branches are independent. Unless a branch returns, base.OnSubmit runs
            // afterwards.
            if (pSender == m_pSubmit)
                Submit();

            // The early returns in this branch also skip base.OnSubmit. It runs only once a typed
            // number has been accepted.
            if (pSender == m_pCustomInput)
            {
                if (!m_bAllowCustomInput)
                    return;

                // CWndInput is shared, so it is reset and then set up for a single-line string
                // with no caps lock.
                CWndInput.Instance.SetDefaults();
                CWndInput.Instance.m_bEnterSubmit = true;
                CWndInput.Instance.m_pType = typeof(string);
                CWndInput.Instance.m_bMultiLine = false;
                CWndInput.Instance.m_pValue = null;
                CWndInput.Instance.m_bCapsLock = false;
                CWndInput.Instance.m_sDescription = CTranslator.Translate("WndDocuments" + "_" + "53A88E02", "Vnesite številko dokumenta");

                // A cancelled input dialog leaves m_aDocuments and the window as they were.
                if (CWndInput.Instance.ShowDialog() != DialogResult.OK)
                    return;

                string sNumber = CWndInput.Instance.m_pValue as string;
                // Only non-empty input is trimmed. For example, " 123 " becomes "123", and "   "
                // becomes "" and is rejected below.
                if ((sNumber != null) && !sNumber.Equals(""))
                    sNumber = sNumber.Trim();

                if ((sNumber == null) || sNumber.Equals(""))
                {
                    CDebug.Show(CTranslator.Translate("WndDocuments" + "_" + "53A88E29", "Napačen vnos."), CDebug.Error);
                    return;
                }

                // Replaces any earlier selection with exactly this one typed document.
                m_aDocuments = new List<TDocument>();
                TDocument pDocument = new TDocument();
                pDocument.m_iComputer = null;
                pDocument.m_iSequence = null;
                pDocument.m_sDocument = sNumber;
                m_aDocuments.Add(pDocument);

                // Closes the dialog with the typed number as the only result, without looking at
                // the grid.
                DialogResult = DialogResult.OK;
            }

            if ((pSender == m_pSelectAll) || (pSender == m_pUnselectAll))
            {
				// An empty list shows a message and returns before base.OnSubmit.
				if (m_pDataGrid.Rows.Count == 0)
				{
					CDebug.Show(CTranslator.Translate("WndDocuments" + "_" + "535A6B61", "Ni dokumentov."), CDebug.Error);
					return;
				}

				// Moving the current cell off the bCollect column ends any edit there, so the
				// checkbox editor cannot override the values written below.
				if ((m_pDataGrid.CurrentCell != null) && (m_pDataGrid.CurrentCell.ColumnIndex == m_pDataGrid.Columns["bCollect"].Index))
					m_pDataGrid.CurrentCell = m_pDataGrid["sDocument", m_pDataGrid.CurrentCell.RowIndex];

                // True for "označi vse" and false for "odznači vse". Both buttons write the same
                // value to every row.
                bool bCollect = false;
                if (pSender == m_pSelectAll)
                    bCollect = true;
                else if (pSender == m_pUnselectAll)
                    bCollect = false;

                // Sets every row, not only the visible or filtered ones.
                for (int i = 0; i < m_pDataGrid.Rows.Count; i++)
                {
                    DataGridViewRow pRow = m_pDataGrid.Rows[i];
                    pRow.Cells["bCollect"].Value = bCollect;
                }
            }

            // Runs for every sender that did not return early above, including the submit button
            // after Submit.
            base.OnSubmit(pSender, pArgs);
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

    // This method gets called when the window is closing.
    //
    public void OnClosing(object pSender, System.ComponentModel.CancelEventArgs pArgs)
    {
        try
        {
            // Resets the caller's options to their defaults when closing. Callers of the shared
            // instance have to set them again before each show.
            m_bDisallowMultipleDocuments = false;
            // The partner, the single type and the picked documents are not reset here, so
            // m_aDocuments can still be read after the dialog has closed.
            m_bPeriod = true;
            m_bAllowCustomInput = false;
            // Clears the same list object the caller filled, because the field is readonly.
            m_aDocumentTypes.Clear();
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

    // This method gets called when the window resized.
    //
    public void OnResize(object pSender, EventArgs pArgs)
    {
        try
        {
            // Runs on every resize event, and each run writes the options file.
            bool bMaximized = WindowState == FormWindowState.Maximized;
            // The maximized flag is always stored, so InitializeScreen can open the window
            // maximized next time.
            COptions.m_pOptions["Options"]["WndDocuments"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));

            // The size is saved only when not maximized, so the stored size stays the normal
            // window size to restore to.
            if (!bMaximized)
            {
                COptions.m_pOptions["Options"]["WndDocuments"].SetAttribute("iWidth", CXml.ObjToXml(this.Width));
                COptions.m_pOptions["Options"]["WndDocuments"].SetAttribute("iHeight", CXml.ObjToXml(this.Height));
            }

            // Saves every time, including a change only to the maximized state.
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
}
