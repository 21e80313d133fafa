/*
 * Lists reverse documents for a company, office and storage chosen in cascading combo boxes and
 * for a date range, using packets sent through CManager.Send. The constructor builds the layout,
 * grid columns and filter controls once, for a single shared page reached through Instance.
 * InitializePage fills the three combo boxes in order, since offices depend on the chosen company
 * and storages on the chosen office, and then loads the grid. A change to any filter reloads the
 * dependent list and the grid through OnValueChanged. Toolbar buttons (OnSubmit), the F1, F2 and
 * F12 keys (OnKeyDown) and a double-click on the grid lead to Add, Update, Book and PrintDocument,
 * which act on the grid's current row through its hidden iComputer and iSequence cells.
 */
using System;

internal partial class CPageReverses : CPage
{
    /// <summary>
    /// Static slot for the one shared page. The constructor fills it itself, and Instance creates a
    /// page only while it is still null.
    /// </summary>
    public static CPageReverses m_pInstance;
    /// <summary>
    /// Panel built from a table description. Its cells are looked up by id (pCompany, pDataGrid and
    /// so on) to host the controls created in the constructor.
    /// </summary>
    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
    public CComboBox m_pCompany;
    public CComboBox m_pOffice;
    public CComboBox m_pStorage;
    public CDateTimePicker m_pFromDate;
    public CDateTimePicker m_pToDate;

    public CPageReverses()
    {
        Boolean bCatch = false;

        try
        {
            // A second construction returns at once with the flag set. That object gets no layout
            // or controls and is not disposed here, while m_pInstance keeps pointing at the first
            // page.
            if (CPageReverses.m_pInstance != null) { bCatch = true; return; }
            // Assigned before anything is built, so the static slot already holds this page while
            // the constructor is still running.
            CPageReverses.m_pInstance = this;

            this.BackColor = global::System.Drawing.Color.White;
            this.Text = CTranslator.Translate("PageReverses" + "_" + "4D2E5A05", "Reverz");

            // The handler is attached to the shared window manager rather than to this page.
            // OnKeyDown therefore receives keys while other pages are shown and has to check that
            // this page is the selected one.
            CWndManager.Instance.KeyDown += new global::System.Windows.Forms.KeyEventHandler(this.OnKeyDown);

            this.m_pLayout = new CPanel();
            // The left column is 240px wide and holds five 22px label rows whose 140px cells carry
            // the ids used below. The rest of the width goes to the grid cell. Labels pass through
            // CXml.Escape because they are spliced into this markup text.
            this.m_pLayout.Initialize("<table>" +
                "<tr height=\"*\">" +
                "<td width=\"240px\">" +
                    "<table>" +
                    "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageReverses" + "_" + "COMPANY", "Podjetje")) + "</td><td width=\"140px\" id=\"pCompany\"></td></tr>" +
                    "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageReverses" + "_" + "OFFICE", "Poslovalnica")) + "</td><td width=\"140px\" id=\"pOffice\"></td></tr>" +
                    "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageReverses" + "_" + "STORAGE", "Skladišče")) + "</td><td width=\"140px\" id=\"pStorage\"></td></tr>" +
                    "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageReverses" + "_" + "DATEFROM", "Datum od")) + "</td><td width=\"140px\" id=\"pFromDate\"></td></tr>" +
                    "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageReverses" + "_" + "DATETO", "Datum do")) + "</td><td width=\"140px\" id=\"pToDate\"></td></tr>" +
                    "</table>" +
                "</td>" +
                "<td width=\"*\" id=\"pDataGrid\" valign=\"top\">" +
                "</td>" +
                "</tr>" +
                "</table>");
            
            this.Controls.Add(this.m_pLayout);

            this.m_pDataGrid = new CDataGridView();
            // The grid is read-only and offers no add or delete rows. All changes go through the
            // editor window or BookDocument, followed by a reload.
            this.m_pDataGrid.AllowUserToAddRows = false;
            this.m_pDataGrid.AllowUserToDeleteRows = false;
            this.m_pDataGrid.AllowUserToResizeRows = false;
            this.m_pDataGrid.DoubleClick += new System.EventHandler(this.OnDoubleClick);
            this.m_pDataGrid.ReadOnly = true;

            this.m_pLayout["pDataGrid"].Controls.Add(this.m_pDataGrid);

            // The column order must match the positional arguments of Rows.Add in
            // InitializeDataGrid: iComputer, iSequence, sDocument, pCreated, iCompany, iOffice,
            // sDocumentType, sPartner, iAmount, bBooked, ten in all. The first two are hidden and
            // together identify a document for reselection, update, booking and printing.
            CDataGridViewTextBoxColumn pColumn = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(System.Int32), null); pColumn.Visible = false;
            this.m_pDataGrid.Columns.Add(pColumn);
            pColumn = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(System.Int32), null); pColumn.Visible = false;
            this.m_pDataGrid.Columns.Add(pColumn);
            pColumn = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageReverses" + "_" + "DOCUMENT", "Dokument"), typeof(System.String), null); pColumn.m_bMarked = true; pColumn.Width = 100;
            this.m_pDataGrid.Columns.Add(pColumn);
            pColumn = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageReverses" + "_" + "DATE", "Datum"), typeof(System.DateTime), "dd.MM.yyyy"); pColumn.Width = 75;
            this.m_pDataGrid.Columns.Add(pColumn);
            // These two columns are named iCompany and iOffice but are typed String.
            // InitializeDataGrid fills them with the sTitle of the Company and Office children of
            // each document, not with ids.
            pColumn = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageReverses" + "_" + "4E0497BE", "Podjetje"), typeof(System.String), null); pColumn.Width = 120;
            this.m_pDataGrid.Columns.Add(pColumn);
            pColumn = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageReverses" + "_" + "4E0497C1", "Poslovalnica"), typeof(System.String), null); pColumn.Width = 120;
            this.m_pDataGrid.Columns.Add(pColumn);
            pColumn = new CDataGridViewTextBoxColumn("sDocumentType", CTranslator.Translate("PageReverses" + "_" + "4D2E5BC9", "Vrsta reverza"), typeof(System.String), null); pColumn.m_bMarked = false; pColumn.Width = 120;
            this.m_pDataGrid.Columns.Add(pColumn);
            pColumn = new CDataGridViewTextBoxColumn("sPartner", CTranslator.Translate("PageReverses" + "_" + "PARTNER", "Partner"), typeof(System.String), null); pColumn.Width = 120;
            this.m_pDataGrid.Columns.Add(pColumn);
            pColumn = new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("PageReverses" + "_" + "4D2E6330", "Količina"), typeof(System.Decimal), "N2"); pColumn.Width = 90;
            this.m_pDataGrid.Columns.Add(pColumn);
            // Checkbox column. InitializeDataGrid puts false here when the attribute converts to
            // null, and Update and Book test it with true.Equals.
            System.Windows.Forms.DataGridViewColumn pBooked = new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageReverses" + "_" + "4BBF27BB", "Knjiž.")); pBooked.Width = 70;
            this.m_pDataGrid.Columns.Add(pBooked);

            this.m_pCompany = new CComboBox();
            this.m_pLayout["pCompany"].Controls.Add(this.m_pCompany);
            this.m_pCompany.ValueChanged += new System.EventHandler(this.OnValueChanged);
            this.m_pOffice = new CComboBox();
            this.m_pLayout["pOffice"].Controls.Add(this.m_pOffice);
            this.m_pOffice.ValueChanged += new System.EventHandler(this.OnValueChanged);
            this.m_pStorage = new CComboBox();
            this.m_pLayout["pStorage"].Controls.Add(this.m_pStorage);
            this.m_pStorage.ValueChanged += new System.EventHandler(this.OnValueChanged);
            this.m_pFromDate = new CDateTimePicker();
            this.m_pLayout["pFromDate"].Controls.Add(this.m_pFromDate);
            // The from-date defaults to the first day of the current month at 00:00:00. It is set
            // before ValueChanged is attached on the next line, so the default does not start a
            // reload.
            this.m_pFromDate.Value = new System.DateTime(global::System.DateTime.Now.Year, global::System.DateTime.Now.Month, 1, 0, 0, 0);
            this.m_pFromDate.ValueChanged += new System.EventHandler(this.OnValueChanged);
            this.m_pToDate = new CDateTimePicker();
            this.m_pLayout["pToDate"].Controls.Add(this.m_pToDate);
            // The to-date defaults to the last day of the current month at 23:59:59, taken from
            // DaysInMonth. For a 30-day month that is day 30 at 23:59:59, so documents created at
            // any time on the last day still fall inside the range.
            this.m_pToDate.Value = new System.DateTime(global::System.DateTime.Now.Year, global::System.DateTime.Now.Month, global::System.DateTime.DaysInMonth(global::System.DateTime.Now.Year, global::System.DateTime.Now.Month), 23, 59, 59);
            this.m_pToDate.ValueChanged += new System.EventHandler(this.OnValueChanged);

            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
            // The strip is handed to the inherited m_pShortcutsContainer. The three buttons only
            // show the F1, F2 and F12 keys with their labels; the actions themselves are in
            // OnKeyDown.
            this.m_pShortcutsContainer = pShortcutsContainer;
            System.Windows.Forms.FlowLayoutPanel pShortcuts = new global::System.Windows.Forms.FlowLayoutPanel(); pShortcuts.Dock = global::System.Windows.Forms.DockStyle.Fill;
            pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);
            CWndManager.Instance.AddShortcutButton(pShortcuts, global::System.Windows.Forms.Keys.F1, CTranslator.Translate("PageReverses" + "_" + "ADDLOWER", "dodaj"));
            CWndManager.Instance.AddShortcutButton(pShortcuts, global::System.Windows.Forms.Keys.F2, CTranslator.Translate("PageReverses" + "_" + "UPDATELOWER", "popravi"));
            CWndManager.Instance.AddShortcutButton(pShortcuts, global::System.Windows.Forms.Keys.F12, CTranslator.Translate("PageReverses" + "_" + "BOOKLOWER", "knjiži"));

            // Marks the normal path, so the finally block leaves the page undisposed.
            bCatch = true;
            return;
        }
        catch (Exception ex)
        {
            // Every catch in this file builds the same report from the message, the exception's
            // own stack trace and the current stack. It hands the report to CDebug for debug
            // output, a written record, a mail and an error box, then carries on without
            // rethrowing.
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);

            bCatch = true; return;
        }
        finally
        {
            // base.Dispose runs only when neither the try nor the catch has set the flag to true.
            if (!bCatch)
            {
                base.Dispose(true);
            }
        }
    }
    private void Destruct()
    {
        // Teardown hook called from Dispose(true). Its try block is empty, so disposal does only
        // the base work.
        try
        {
        }
        catch (Exception ex)        
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public static CPageReverses Instance
    {
        get
        {
            try
            {
                // Lazy creation on first access. The constructor also stores itself in
                // m_pInstance, so this assignment writes the same object.
                if (CPageReverses.m_pInstance == null)
                {
                    CPageReverses.m_pInstance = new CPageReverses();
                }
            }
            catch (Exception ex)
            {
                String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }

            return CPageReverses.m_pInstance;
        }
    }

    #region Methods

    public override void InitializePage()
    {
        try
        {
            // The flag is raised on all five filter controls for the whole refill and lowered only
            // afterwards. InitializeOffices and InitializeStorages restore the flag they find, so
            // it stays raised through these calls.
            this.m_pCompany.m_bEventsDisabled = true;
            this.m_pOffice.m_bEventsDisabled = true;
            this.m_pStorage.m_bEventsDisabled = true;
            this.m_pFromDate.m_bEventsDisabled = true;
            this.m_pToDate.m_bEventsDisabled = true;

            // The order matters. Offices are requested for the company value just set, and
            // storages for the office value just set; any other order would fetch lists for
            // outdated selections.
            this.InitializeCompanies();
            this.InitializeOffices();
            this.InitializeStorages();

            this.m_pCompany.m_bEventsDisabled = false;
            this.m_pOffice.m_bEventsDisabled = false;
            this.m_pStorage.m_bEventsDisabled = false;
            this.m_pFromDate.m_bEventsDisabled = false;
            this.m_pToDate.m_bEventsDisabled = false;

            // A single grid load with the final filter values, after all three lists are in place.
            this.InitializeDataGrid();
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public override void InitializeButtons()
    {
        try
        {
            // The base buttons are set up first, then Add, Print and Update are shown on the
            // toolbar shared through CWndManager.
            base.InitializeButtons();

            CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public void Delete()
    {
        try
        {
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public static System.Text.StringBuilder PrintCallBack(Object pData)
    {
        CCommunicationDocument pDocument;

        try
        {
            System.Text.StringBuilder hBuilder;
            // pData is expected to be an Object[] whose first element is the
            // CCommunicationDocument to render. If pData is not an array, the indexing throws; any
            // exception is reported and the method returns null.
            Object[] pTemp = pData as Object[]; pDocument = pTemp[0] as CCommunicationDocument; 
            hBuilder = new System.Text.StringBuilder();
            // The document is written into the new builder in the form set by the print preview
            // window's current printer.
            CDocument.GetDocumentString(pDocument, null, CWndPrintPreview.Instance.GetPrinter(), hBuilder);

            return hBuilder;
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }

        return null;
    }
    /// <summary>
    /// Fills the company filter (GetCompanies); the empty entry stands for every company. A company
    /// chosen before stays chosen.
    /// </summary>
    public void InitializeCompanies()
    {
        try
        {
            // The chosen value is kept so it can be set back after the list is rebuilt.
            Object pPrevious = this.m_pCompany.m_pValue;
            this.m_pCompany.Items.Clear();
            // The first entry carries a null value. Selecting it makes m_pValue null, which
            // InitializeOffices reads as no company chosen.
            this.m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageReverses" + "_" + "ALLCOMPANIES", "Vsa podjetja")));
            foreach (System.Xml.XmlElement pCompany in this.Get("GetCompanies", "Company", null, null))
            {
                // The item value is iCompany converted to Int32 and the shown text is sTitle. Get
                // returns an empty list when no response comes, leaving only the first entry.
                this.m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(System.Int32), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(System.String), pCompany.GetAttribute("sTitle")) as String));
            }
            this.m_pCompany.SelectedIndex = 0;
            // Index 0 is selected first, so a null previous value (the first entry) needs nothing
            // more. A real company is written back through m_pValue.
            if (pPrevious != null) { this.m_pCompany.m_pValue = pPrevious; }
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Fills the office filter with the offices of the chosen company (GetOffices{iCompany}); with
    /// no company chosen only the empty entry (every office) is there.
    /// </summary>
    public void InitializeOffices()
    {
        try
        {
            Object pPrevious = this.m_pOffice.m_pValue;
            // The caller's flag is saved here and put back after the refill. The flag stays raised
            // under InitializePage and is lowered again after a call from OnValueChanged.
            Boolean bEventsDisabled = this.m_pOffice.m_bEventsDisabled;
            this.m_pOffice.m_bEventsDisabled = true;
            this.m_pOffice.Items.Clear();
            this.m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageReverses" + "_" + "ALLOFFICES", "Vse poslovalnice")));
            // With the null company entry chosen, no request is sent and the list holds only its
            // first entry.
            if (this.m_pCompany.m_pValue != null)
            {
                foreach (System.Xml.XmlElement pOffice in this.Get("GetOffices", "Office", "iCompany", this.m_pCompany.m_pValue))
                {
                    this.m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(System.Int32), pOffice.GetAttribute("iOffice")), CXml.XmlToObj(typeof(System.String), pOffice.GetAttribute("sTitle")) as String));
                }
            }
            this.m_pOffice.SelectedIndex = 0;
            // The previously chosen office value is written back after index 0 is selected, as in
            // InitializeCompanies.
            if (pPrevious != null) { this.m_pOffice.m_pValue = pPrevious; }
            this.m_pOffice.m_bEventsDisabled = bEventsDisabled;
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Fills the storage filter with the storages of the chosen office (GetStorages{iOffice}).
    /// </summary>
    public void InitializeStorages()
    {
        try
        {
            Object pPrevious = this.m_pStorage.m_pValue;
            // Same pattern as InitializeOffices: keep the value and flag, rebuild, select index 0,
            // write the value back, restore the flag.
            Boolean bEventsDisabled = this.m_pStorage.m_bEventsDisabled;
            this.m_pStorage.m_bEventsDisabled = true;
            this.m_pStorage.Items.Clear();
            this.m_pStorage.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageReverses" + "_" + "ALLSTORAGES", "Vsa skladišča")));
            // Storages are requested only for a chosen office. With the null office entry, only
            // the first entry remains.
            if (this.m_pOffice.m_pValue != null)
            {
                foreach (System.Xml.XmlElement pStorage in this.Get("GetStorages", "Storage", "iOffice", this.m_pOffice.m_pValue))
                {
                    this.m_pStorage.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(System.Int32), pStorage.GetAttribute("iStorage")), CXml.XmlToObj(typeof(System.String), pStorage.GetAttribute("sTitle")) as String));
                }
            }
            this.m_pStorage.SelectedIndex = 0;
            if (pPrevious != null) { this.m_pStorage.m_pValue = pPrevious; }
            this.m_pStorage.m_bEventsDisabled = bEventsDisabled;
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given.
    /// </summary>
    private System.Collections.ArrayList Get(String sCommand, String sElement, String sAttribute, Object pValue)
    {
        // Get has no catch of its own. A failure while building or sending reaches the catch of
        // the method that called it.
        System.Collections.ArrayList aRows = new System.Collections.ArrayList();
        CCommunicationDocument pRequest = new CCommunicationDocument();
        // The request is Packet with one sCommand child carrying sLanguage and, when sAttribute is
        // given, that attribute. For example, Get("GetOffices", "Office", "iCompany", 5) sends
        // GetOffices with sLanguage and iCompany set from CXml.ObjToXml(5).
        pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
        pRequest["Packet"][sCommand].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
        if (sAttribute != null) { pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue)); }
        CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        // A null response gives an empty list, so the caller's combo keeps only its first entry.
        if (pResponse == null) { return aRows; }
        foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
        {
            // Only element children with the requested name are kept. Text nodes and elements with
            // other names are skipped.
            if (pNode is System.Xml.XmlElement && pNode.Name == sElement) { aRows.Add(pNode); }
        }
        return aRows;
    }
    /// <summary>
    /// The kind of a reverse as the editor offers it: 23 foreign goods taken in, 24 foreign goods
    /// given back, 25 own goods given out, 26 own goods got back (CCommon.DOCUMENT_REVERSE*).
    /// </summary>
    public static String GetReverseType(Object iType)
    {
        // Equals compares each constant with the boxed value. A null iType, or any value equal to
        // none of the four constants, falls through to null and leaves the grid cell empty.
        if (CCommon.DOCUMENT_REVERSEACCEPTANCE.Equals(iType)) { return CTranslator.Translate("WndAddReverse" + "_" + "4D2E5E7B", "Prevzem tujega blaga"); }
        if (CCommon.DOCUMENT_REVERSEGIVEBACK.Equals(iType)) { return CTranslator.Translate("WndAddReverse" + "_" + "4D2E5E78", "Vračilo tujega blaga"); }
        if (CCommon.DOCUMENT_REVERSEGIVE.Equals(iType)) { return CTranslator.Translate("WndAddReverse" + "_" + "4D2E5E75", "Izdaja lastnega blaga"); }
        if (CCommon.DOCUMENT_REVERSEGETBACK.Equals(iType)) { return CTranslator.Translate("WndAddReverse" + "_" + "4D2E5E71", "Prejem lastnega blaga"); }
        return null;
    }
    /// <summary>
    /// Lists the reverses (documents of the four reverse types, 23 to 26) of the chosen company,
    /// office and storage created between the two dates (GetDocuments with one Type child a type,
    /// extended by their office and company for the titles). The row that was current stays current.
    /// </summary>
    public void InitializeDataGrid()
    {
        try
        {
            // The keys of the current row are remembered before clearing, so the same document can
            // be made current again after the reload.
            Object iCurrentComputer = null, iCurrentSequence = null;
            if (this.m_pDataGrid.CurrentRow != null)
            {
                iCurrentComputer = this.m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
                iCurrentSequence = this.m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
            }
            // Rows are cleared before the request is sent. A null response or a failure therefore
            // leaves the grid empty.
            this.m_pDataGrid.Rows.Clear();

            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
            System.Xml.XmlElement pGet = pRequest["Packet"]["GetDocuments"];
            // Each filter goes out as an attribute through CXml.ObjToXml. A null combo value, from
            // a first entry, is passed to ObjToXml as well.
            pGet.SetAttribute("iCompany", CXml.ObjToXml(this.m_pCompany.m_pValue));
            pGet.SetAttribute("iOffice", CXml.ObjToXml(this.m_pOffice.m_pValue));
            pGet.SetAttribute("iStorage", CXml.ObjToXml(this.m_pStorage.m_pValue));
            pGet.SetAttribute("pFromDate", CXml.ObjToXml(this.m_pFromDate.Value));
            pGet.SetAttribute("pToDate", CXml.ObjToXml(this.m_pToDate.Value));
            // Set so the response can carry the Company and Office children whose sTitle fills the
            // two title columns below.
            pGet.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
            pGet.SetAttribute("bExtendCompany", CXml.ObjToXml(true));
            // One Type child is added for each of the four reverse type constants.
            foreach (Int32 iType in new Int32[] { CCommon.DOCUMENT_REVERSEACCEPTANCE, CCommon.DOCUMENT_REVERSEGIVEBACK, CCommon.DOCUMENT_REVERSEGIVE, CCommon.DOCUMENT_REVERSEGETBACK })
            {
                System.Xml.XmlElement pType = pRequest.CreateElement("Type");
                pType.SetAttribute("iType", CXml.ObjToXml(iType));
                pGet.AppendChild(pType);
            }
            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            if (pResponse == null) { return; }
            foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
            {
                System.Xml.XmlElement pDocument = pNode as System.Xml.XmlElement;
                // Only Document elements become rows; other children of Packet are skipped.
                if (pDocument == null || pDocument.Name != "Document") { continue; }
                // Values are passed in column order. A missing Company, Office or Partner child
                // gives a null cell, and a bBooked that converts to null is replaced by false.
                Int32 iIndex = this.m_pDataGrid.Rows.Add(
                    CXml.XmlToObj(typeof(System.Int32), pDocument.GetAttribute("iComputer")),
                    CXml.XmlToObj(typeof(System.Int32), pDocument.GetAttribute("iSequence")),
                    CXml.XmlToObj(typeof(System.String), pDocument.GetAttribute("sDocument")),
                    CXml.XmlToObj(typeof(System.DateTime), pDocument.GetAttribute("pCreated")),
                    pDocument["Company"] == null ? null : CXml.XmlToObj(typeof(System.String), pDocument["Company"].GetAttribute("sTitle")),
                    pDocument["Office"] == null ? null : CXml.XmlToObj(typeof(System.String), pDocument["Office"].GetAttribute("sTitle")),
                    CPageReverses.GetReverseType(CXml.XmlToObj(typeof(System.Int32), pDocument.GetAttribute("iType"))),
                    pDocument["Partner"] == null ? null : CXml.XmlToObj(typeof(System.String), pDocument["Partner"].GetAttribute("sTitle")),
                    CXml.XmlToObj(typeof(System.Decimal), pDocument.GetAttribute("iAmount")),
                    CXml.XmlToObj(typeof(System.Boolean), pDocument.GetAttribute("bBooked")) ?? false);
                // Both keys have to match. Equals on boxed Int32 values compares numbers, so a
                // remembered 3/1207 matches a new row whose iComputer is 3 and iSequence is 1207,
                // and that row's sDocument cell becomes current.
                if (iCurrentComputer != null && iCurrentComputer.Equals(this.m_pDataGrid.Rows[iIndex].Cells["iComputer"].Value) && iCurrentSequence != null && iCurrentSequence.Equals(this.m_pDataGrid.Rows[iIndex].Cells["iSequence"].Value))
                {
                    this.m_pDataGrid.CurrentCell = this.m_pDataGrid.Rows[iIndex].Cells["sDocument"];
                }
            }
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Selects the row of the document iComputer/iSequence, when the list shows it.
    /// </summary>
    private void SelectDocument(ValueType iComputer, ValueType iSequence)
    {
        // Linear scan in which the first matching row becomes current through its sDocument cell.
        // Null keys or no match leave the current cell as it is, for example when the stored
        // document falls outside the filters.
        foreach (System.Windows.Forms.DataGridViewRow pRow in this.m_pDataGrid.Rows)
        {
            if (iComputer != null && iComputer.Equals(pRow.Cells["iComputer"].Value) && iSequence != null && iSequence.Equals(pRow.Cells["iSequence"].Value))
            {
                this.m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
                return;
            }
        }
    }
    /// <summary>
    /// A new reverse in CWndAddReverse; the stored one is the current row of the list.
    /// </summary>
    public void Add()
    {
        try
        {
            CWndAddReverse pWnd = CWndAddReverse.Instance;
            // Both keys are set to null before the dialog opens, whereas Update fills them from
            // the current row.
            pWnd.m_iComputer = null;
            pWnd.m_iSequence = null;
            // Any result other than OK leaves the grid untouched.
            if (pWnd.ShowDialog() != System.Windows.Forms.DialogResult.OK) { return; }
            this.InitializeDataGrid();
            // After the reload, the keys the window holds once it closes are used to make the
            // stored document current.
            this.SelectDocument(pWnd.m_iComputer, pWnd.m_iSequence);
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// The current reverse in CWndAddReverse. A booked one has moved the stock already and is not
    /// changed any more.
    /// </summary>
    public new void Update()
    {
        try
        {
            // Update has no row to work on without a current row, so it shows an error and stops.
            if (this.m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageReverses" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
                return;
            }
            // true.Equals also copes with a null cell value, which counts as not booked.
            if (true.Equals(this.m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
            {
                CDebug.Show(CTranslator.Translate("PageReverses" + "_" + "BOOKED", "Dokument je že knjižen."), CDebug.Error);
                return;
            }
            CWndAddReverse pWnd = CWndAddReverse.Instance;
            // The as casts give the boxed Int32 from the hidden cells, or null if a cell holds no
            // value type.
            pWnd.m_iComputer = this.m_pDataGrid.CurrentRow.Cells["iComputer"].Value as ValueType;
            pWnd.m_iSequence = this.m_pDataGrid.CurrentRow.Cells["iSequence"].Value as ValueType;
            if (pWnd.ShowDialog() != System.Windows.Forms.DialogResult.OK) { return; }
            this.InitializeDataGrid();
            this.SelectDocument(pWnd.m_iComputer, pWnd.m_iSequence);
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Books the current reverse (BookDocument): taken-in foreign goods and got-back own goods come
    /// into its storage, given-back foreign goods and given-out own goods leave it. A booked one is
    /// not booked again.
    /// </summary>
    public void Book()
    {
        try
        {
            // Book is reached only through F12 in OnKeyDown; OnSubmit has no branch for it.
            if (this.m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageReverses" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
                return;
            }
            if (true.Equals(this.m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
            {
                CDebug.Show(CTranslator.Translate("PageReverses" + "_" + "BOOKED", "Dokument je že knjižen."), CDebug.Error);
                return;
            }
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("BookDocument"));
            // The document is identified only by the two hidden keys of the current row.
            pRequest["Packet"]["BookDocument"].SetAttribute("iComputer", CXml.ObjToXml(this.m_pDataGrid.CurrentRow.Cells["iComputer"].Value));
            pRequest["Packet"]["BookDocument"].SetAttribute("iSequence", CXml.ObjToXml(this.m_pDataGrid.CurrentRow.Cells["iSequence"].Value));
            // Send has reported a refused booking already.
            if (CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null) { return; }
            this.InitializeDataGrid();
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Shows the current reverse in the print preview (CDocument.PrintDocument).
    /// </summary>
    public void PrintDocument()
    {
        try
        {
            if (this.m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageReverses" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
                return;
            }
            // The unboxing casts need both cells to hold Int32. A null cell throws, and the
            // exception ends in the catch below.
            CDocument.PrintDocument((Int32)this.m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (Int32)this.m_pDataGrid.CurrentRow.Cells["iSequence"].Value, null);
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    #endregion

    #region Events
    public override void OnSubmit(Object a, EventArgs b)
    {
        try
        {
            // The toolbar is shared between pages, so only the parent's selected page reacts to a
            // button.
            if (this.m_pParent == null) return;
            if (this.m_pParent.SelectedPage != this) return;

            // Buttons are matched by reference against the toolbar controls looked up by name.
            // base.OnSubmit runs afterwards for every button, including those handled here.
            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Add"]) { this.Add(); }
            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"]) { this.Delete(); }
            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Print"]) { this.PrintDocument(); }
            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Update"]) { this.Update(); }

            base.OnSubmit(a, b);
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public void OnValueChanged(Object a, EventArgs b)
    {
        try
        {
            // A company change refills the offices for the new company and then the grid. An
            // office change refills the storages. Storage and date changes only reload the grid.
            if (a == this.m_pCompany) { this.InitializeOffices(); this.InitializeDataGrid(); }
            if (a == this.m_pOffice) { this.InitializeStorages(); this.InitializeDataGrid(); }
            if (a == this.m_pStorage) { this.InitializeDataGrid(); }
            if (a == this.m_pFromDate) { this.InitializeDataGrid(); }
            if (a == this.m_pToDate) { this.InitializeDataGrid(); }
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public void OnKeyDown(Object a, global::System.Windows.Forms.KeyEventArgs b)
    {
        try
        {
            // Keys already taken by another handler are skipped, and keys used here are marked
            // handled so later handlers skip them.
            if (b.Handled == true) { return; }
            if (this.m_pParent == null) return;
            if (this.m_pParent.SelectedPage != this) return;

            switch(b.KeyCode)
            {
                // F1 adds, F2 edits and F12 books, matching the shortcut buttons set up in the
                // constructor.
                case global::System.Windows.Forms.Keys.F1: { this.Add(); b.Handled = true; break; }
                case global::System.Windows.Forms.Keys.F2: { this.Update(); b.Handled = true; break; }
                case global::System.Windows.Forms.Keys.F12: { this.Book(); b.Handled = true; break; }
            }
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public void OnDoubleClick(Object a, EventArgs b)
    {
        try
        {
            // Only double-clicks raised by the grid open the print preview of the current row.
            if (a == this.m_pDataGrid) { this.PrintDocument(); }
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    protected override void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool bDisposing)
    {
        try
        {
        }
        finally
        {
            // Managed disposal runs Destruct and then base.Dispose(true) in a finally, so the base
            // disposal still happens if Destruct throws. The other path calls only
            // base.Dispose(false).
            if (bDisposing)
            {
                try
                {
                    this.Destruct();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
    #endregion
}
