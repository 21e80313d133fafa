/*
 * Shows a filtered list of closing documents and lets the user create a new one or open one in the
 * print preview. Five filters (company, office, cash register, from date and to date) sit in a
 * layout built from markup, beside a read-only grid. The company filter narrows the office list
 * and the office filter narrows the cash register list, and FillComboBox fills each list from the
 * server. Any filter change runs OnValueChanged, which refills the dependent list where there is
 * one and then reloads the grid through InitializeDataGrid with the current filter values. Toolbar
 * buttons, the F1 key and grid double-clicks lead to Add and PrintDocument, and one instance is
 * kept in m_pInstance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal partial class CPageFinalize : CPage {
    /// <summary>
    /// Holds the one live page. The constructor sets it before any control is built, so Instance
    /// returns this object even when a later constructor step throws and the exception is only
    /// reported.
    /// </summary>
    public static CPageFinalize m_pInstance;

    /// <summary>
    /// Root layout. Its cells are looked up by the id attributes in its markup (pCompany, pOffice,
    /// pCashier, pFromDate, pToDate, pDataGrid) so that the controls can be placed in them.
    /// </summary>
    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;

    public CComboBox m_pCompany;
    public CComboBox m_pOffice;
    public CComboBox m_pCashier;
    public CDateTimePicker m_pFromDate;
    public CDateTimePicker m_pToDate;

    /**
     * <summary>
     * Class constructor
     * </summary>
     */
    public CPageFinalize() {
        try {
            // A second construction returns here with no layout and no controls, so the page must
            // be obtained through Instance rather than with new.
            if (m_pInstance != null) {                                   // if this object has already been initialized we can return imediately
                return;
            }
            else {
                m_pInstance = this;                                      // store this instance in a static variable
            }

            this.BackColor = Color.White;
            this.Text = CTranslator.Translate("PageFinalize_4BBF1D47", "Zaključek");

            // The handler is attached to the window manager, so it receives key presses made while
            // any page is shown; OnKeyDown keeps only those meant for this page.
            CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

            // ---------------------
            // Layout information

            m_pLayout = new CPanel();
            // The left column is 240px wide and holds five 22px rows, each a label plus a 140px
            // cell for its control; the right cell takes the remaining width for the grid. Each
            // label goes through CXml.Escape because the translated text is spliced into the
            // markup string.
            m_pLayout.Initialize(
                "<table><tr height=\"*\"><td width=\"240px\"><table>" +
                "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageFinalize_COMPANY", "Podjetje")) + "</td><td width=\"140px\" id=\"pCompany\"></td></tr>" +
                "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageFinalize_OFFICE", "Poslovalnica")) + "</td><td width=\"140px\" id=\"pOffice\"></td></tr>" +
                "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageFinalize_CASHIER", "Blagajna")) + "</td><td width=\"140px\" id=\"pCashier\"></td></tr>" +
                "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageFinalize_DATEFROM", "Datum od")) + "</td><td width=\"140px\" id=\"pFromDate\"></td></tr>" +
                "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageFinalize_DATETO", "Datum do")) + "</td><td width=\"140px\" id=\"pToDate\"></td></tr>" +
                "</table></td><td width=\"*\" id=\"pDataGrid\"></td></tr></table>");
            this.Controls.Add(m_pLayout);

            // ---------------------
            // Data grid

            m_pDataGrid = new CDataGridView();
            // The grid is view-only. Its rows come only from InitializeDataGrid, which clears and
            // refills them on every reload.
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            m_pDataGrid.ReadOnly = true;
            m_pDataGrid.m_bSummary = true;
            m_pDataGrid.MultiSelect = true;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // The hidden iComputer and iSequence columns carry the pair that identifies a
            // document; PrintDocument reads them back from the current row by column name.
            CDataGridViewTextBoxColumn pComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
            pComputer.Visible = false;
            m_pDataGrid.Columns.Add(pComputer);

            CDataGridViewTextBoxColumn pSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
            pSequence.Visible = false;
            m_pDataGrid.Columns.Add(pSequence);

            // The order of the columns added here must match the order of the values
            // InitializeDataGrid passes to Rows.Add. Adding, removing or moving a column needs the
            // same change there.
            CDataGridViewTextBoxColumn pDocument = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageFinalize_4BBF2457", "Zaključek"), typeof(string), null);
            pDocument.m_bMarked = true;
            pDocument.Width = 100;
            m_pDataGrid.Columns.Add(pDocument);

            CDataGridViewTextBoxColumn pCreated = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageFinalize_DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
            pCreated.Width = 75;
            m_pDataGrid.Columns.Add(pCreated);

            // Typed as string although named iCompany, because the cell shows the company title
            // when the reply carries one and the raw attribute text otherwise. The office column
            // below works the same way.
            CDataGridViewTextBoxColumn pCompany = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageFinalize_4E0497BE", "Podjetje"), typeof(string), null);
            pCompany.Width = 120;
            m_pDataGrid.Columns.Add(pCompany);

            CDataGridViewTextBoxColumn pOffice = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageFinalize_4E0497C1", "Poslovalnica"), typeof(string), null);
            pOffice.Width = 120;
            m_pDataGrid.Columns.Add(pOffice);

            // The amount column uses two decimals and is flagged with m_bSummary, as the grid
            // itself is above.
            CDataGridViewTextBoxColumn pTotal = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageFinalize_4BBF245C", "Znesek"), typeof(decimal), "N2");
            pTotal.Width = 100;
            pTotal.m_bSummary = true;
            m_pDataGrid.Columns.Add(pTotal);

            // ---------------------
            // Filters

            m_pCompany = new CComboBox();
            m_pLayout["pCompany"].Controls.Add(m_pCompany);
            // Every filter's ValueChanged goes to the shared OnValueChanged, which tells the
            // filters apart by sender.
            m_pCompany.ValueChanged += new EventHandler(OnValueChanged);

            m_pOffice = new CComboBox();
            m_pLayout["pOffice"].Controls.Add(m_pOffice);
            m_pOffice.ValueChanged += new EventHandler(OnValueChanged);

            m_pCashier = new CComboBox();
            m_pLayout["pCashier"].Controls.Add(m_pCashier);
            m_pCashier.ValueChanged += new EventHandler(OnValueChanged);

            m_pFromDate = new CDateTimePicker();
            m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
            // The period defaults to the current month and starts on day 1 at 00:00:00. The
            // handler is attached only after the value is set, so the default does not start a
            // reload.
            m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
            m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);

            m_pToDate = new CDateTimePicker();
            m_pLayout["pToDate"].Controls.Add(m_pToDate);
            // DaysInMonth gives the last day of the month. A 30-day month therefore ends on day 30
            // at 23:59:59 and a 31-day month on day 31, so the whole last day falls inside the
            // range.
            m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
            m_pToDate.ValueChanged += new EventHandler(OnValueChanged);

            // ---------------------
            // Shortcuts

            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
            // Stored in the base page's m_pShortcutsContainer; this page only builds the panel.
            m_pShortcutsContainer = pShortcutsContainer;

            FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
            pShortcuts.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);

            // Only a labelled button is added for F1; OnKeyDown acts on the key itself.
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F1, CTranslator.Translate("PageFinalize_ADDLOWER", "dodaj"));
        }
        catch (Exception pException) {
            // Builds a report from the exception's own stack and the current stack, passes it to
            // the four CDebug calls and then swallows the exception, so the caller carries on as
            // if the call had returned. Every other catch block in both pages follows this
            // pattern.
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
    public static CPageFinalize Instance {
        get {
            try {
                // Lazy creation. The first read constructs the page, which stores itself in
                // m_pInstance, and later reads return that same object.
                if (m_pInstance == null) {
                    m_pInstance = new CPageFinalize();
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
            // Events are switched off while the filter lists are refilled, so that OnValueChanged
            // does not reload the dependent lists and the grid on each intermediate change. The
            // grid is loaded once at the end.
            m_pCompany.m_bEventsDisabled = true;
            m_pOffice.m_bEventsDisabled = true;
            m_pFromDate.m_bEventsDisabled = true;
            m_pToDate.m_bEventsDisabled = true;

            // The order matters. The office list is filtered by the company value left by the
            // first fill, and the cash register list by the office value left by the second fill.
            InitializeCompanies();
            InitializeOffices();
            InitializeCashiers();

            m_pCompany.m_bEventsDisabled = false;
            m_pOffice.m_bEventsDisabled = false;
            m_pFromDate.m_bEventsDisabled = false;
            m_pToDate.m_bEventsDisabled = false;

            // Runs after events are switched back on and reads the final values of all five
            // filters.
            InitializeDataGrid();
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

            // Both buttons are shared toolbar controls. Their clicks come back through OnSubmit,
            // which maps them to Add and PrintDocument.
            CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
        }
        catch (Exception pException) {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void Add() {
        try {
            // ShowDialog blocks until the add dialog closes.
            CWndAddFinalize.Instance.ShowDialog();
            // Reloads filters and grid whatever the dialog did, so a new closing appears in the
            // grid when it matches the current filters.
            InitializePage();
        }
        catch (Exception pException) {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void InitializeCompanies() {
        try {
            FillComboBox(m_pCompany, "GetCompanies", "Company", "iCompany", null, null, CTranslator.Translate("PageFinalize_ALLCOMPANIES", "Vsa podjetja"));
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
    /// Offices are offered only within a chosen company.
    /// </summary>
    public void InitializeOffices() {
        try {
            FillComboBox(m_pOffice, "GetOffices", "Office", "iOffice", "iCompany", m_pCompany.m_pValue, CTranslator.Translate("PageFinalize_ALLOFFICES", "Vse poslovalnice"));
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
    /// Cash registers are offered only within a chosen office.
    /// </summary>
    public void InitializeCashiers() {
        try {
            FillComboBox(m_pCashier, "GetCashiers", "Cashier", "iCashier", "iOffice", m_pOffice.m_pValue, CTranslator.Translate("PageFinalize_ALLCASHIERS", "Vse blagajne"));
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
    /// Fills a filter with an empty entry sAll and the sRow rows sCommand answers (narrowed by
    /// sFilter = pFilter when sFilter is given, none while that value is not chosen). The choice is
    /// kept when the new list has it, and filling it starts no events.
    /// </summary>
    private void FillComboBox(CComboBox pComboBox, string sCommand, string sRow, string sKey, string sFilter, object pFilter, string sAll) {
        try {
            // Saves the current choice and the caller's event state first, because clearing the
            // items and selecting index 0 would otherwise lose the choice and raise change events.
            object pPrevious = pComboBox.m_pValue;
            bool bEventsDisabled = pComboBox.m_bEventsDisabled;
            pComboBox.m_bEventsDisabled = true;
            pComboBox.Items.Clear();
            // The first item has a null value. A null m_pValue is what InitializeOffices and
            // InitializeCashiers pass on as pFilter, and what InitializeDataGrid sends for that
            // filter.
            pComboBox.Items.Add(new CComboBoxItem(null, sAll));
            // Asks the server only when the list is unfiltered or its parent value is chosen. For
            // example, while the company filter is on its first entry InitializeOffices passes a
            // null pFilter, so no request is sent and the office list holds only that first entry.
            // With a company chosen, the GetOffices element carries that company's key in its
            // iCompany attribute.
            if (sFilter == null || pFilter != null) {
                CCommunicationDocument pRequest = new CCommunicationDocument();
                pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
                if (sFilter != null) {
                    pRequest["Packet"][sCommand].SetAttribute(sFilter, CXml.ObjToXml(pFilter));
                }
                // A reply that is null, or is not a CCommunicationDocument, leaves only the first
                // entry in the list.
                CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                if (pReply != null) {
                    foreach (System.Xml.XmlNode pNode in pReply["Packet"].ChildNodes) {
                        System.Xml.XmlElement pRow = pNode as System.Xml.XmlElement;
                        if (pRow != null && pRow.Name == sRow) {
                            // Only child elements named sRow are taken. Each becomes an item whose
                            // value is the sKey attribute read as int and whose text is the sTitle
                            // attribute.
                            pComboBox.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pRow.GetAttribute(sKey)), CXml.XmlToObj(typeof(string), pRow.GetAttribute("sTitle")) as string));
                        }
                    }
                }
            }
            // Index 0 is the first entry, so when there was no previous choice the filter falls
            // back to the null value.
            pComboBox.SelectedIndex = 0;
            if (pPrevious != null) {
                pComboBox.m_pValue = pPrevious;
            }
            // Restores the caller's state instead of forcing events back on, so fills made inside
            // InitializePage stay silent until InitializePage re-enables events.
            pComboBox.m_bEventsDisabled = bEventsDisabled;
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
    /// Shows the closings (documents of type 7) of the chosen company, office and cash register
    /// made in the chosen period, with the titles of their company and office.
    /// </summary>
    public void InitializeDataGrid() {
        try {
            // Cleared before the request, so a failed or null reply leaves an empty grid rather
            // than rows that belong to the old filters.
            m_pDataGrid.Rows.Clear();

            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
            System.Xml.XmlElement pGetDocuments = pRequest["Packet"]["GetDocuments"];
            pGetDocuments.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_FINALIZE));
            pGetDocuments.SetAttribute("iStatus", CXml.ObjToXml(3));
            // Each filter's current value is sent through CXml.ObjToXml, including the null value
            // of a filter left on its first entry.
            pGetDocuments.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
            pGetDocuments.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
            pGetDocuments.SetAttribute("iCashier", CXml.ObjToXml(m_pCashier.m_pValue));
            pGetDocuments.SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value));
            pGetDocuments.SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value));
            // These two flags ask for Company and Office child elements on each Document; the row
            // reader takes their sTitle when they are present.
            pGetDocuments.SetAttribute("bExtendCompany", CXml.ObjToXml(true));
            pGetDocuments.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            if (pReply == null) {
                return;
            }

            foreach (System.Xml.XmlNode pNode in pReply["Packet"].ChildNodes) {
                System.Xml.XmlElement pDocument = pNode as System.Xml.XmlElement;
                if (pDocument == null || pDocument.Name != "Document") {
                    continue;
                }
                // The values are positional and follow the column order set in the constructor:
                // iComputer, iSequence, sDocument, pCreated, company, office, iTotal. Company and
                // office fall back to the raw attribute text when the reply has no child element
                // for them.
                m_pDataGrid.Rows.Add(
                    CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer")),
                    CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence")),
                    pDocument.GetAttribute("sDocument"),
                    CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")),
                    (pDocument["Company"] != null) ? pDocument["Company"].GetAttribute("sTitle") : pDocument.GetAttribute("iCompany"),
                    (pDocument["Office"] != null) ? pDocument["Office"].GetAttribute("sTitle") : pDocument.GetAttribute("iOffice"),
                    CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iTotal")));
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
    /// Shows the selected closing in the print preview.
    /// </summary>
    public void PrintDocument() {
        try {
            // CurrentRow is null when the grid has no rows. When several rows are selected, only
            // the current one is previewed.
            if (m_pDataGrid.CurrentRow == null) {
                CDebug.Show(CTranslator.Translate("PageFinalize_NOTSELECTED", "Zaključek ni izbran."), CDebug.Error);
                return;
            }
            // The casts expect the hidden cells to hold int values, which is how
            // InitializeDataGrid stores them through CXml.XmlToObj(typeof(int), ...).
            CDocument.PrintDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value, CCommon.DOCUMENT_FINALIZE);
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
            // The toolbar is shared by all pages, so only the selected page answers a click.
            if (m_pParent == null || m_pParent.SelectedPage != this) {
                return;
            }

            // The Add and Print checks are separate, and each compares the sender with the toolbar
            // control of that name.
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"]) {
                Add();
            }

            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"]) {
                PrintDocument();
            }

            // Every sender, including Add and Print, is also passed to the base handler
            // afterwards.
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
        try {
            // A company change refills the office list before it reloads the grid, so the grid
            // request uses the office value that is left after the refill.
            if (pSender == m_pCompany) {
                InitializeOffices();
                InitializeDataGrid();
            }

            // In the same way, an office change refills the cash register list before the grid
            // reloads.
            if (pSender == m_pOffice) {
                InitializeCashiers();
                InitializeDataGrid();
            }

            // The cash register and the two dates have no dependent list, so a change to any of
            // them only reloads the grid.
            if (pSender == m_pCashier) {
                InitializeDataGrid();
            }

            if (pSender == m_pFromDate) {
                InitializeDataGrid();
            }

            if (pSender == m_pToDate) {
                InitializeDataGrid();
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

    public void OnKeyDown(object pSender, KeyEventArgs pArgs) {
        try {
            // Skips keys that another handler has already taken, and keys that arrive while
            // another page is selected.
            if (pArgs.Handled || m_pParent == null || m_pParent.SelectedPage != this) {
                return;
            }

            // Only F1 is handled. It opens the add dialog and marks the key as handled so that no
            // other page acts on it.
            switch (pArgs.KeyCode) {
                case Keys.F1:
                    Add();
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

    public void OnDoubleClick(object pSender, EventArgs pArgs) {
        try {
            // Double-clicking the grid previews its current row.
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
}
