/*
 * Shows a page that lists VAT change records fetched from a service, filtered by company, office
 * and a date range, and lets the user add, edit, book and print them. A single instance is kept in
 * a static field. The constructor builds the layout, grid columns and filter controls;
 * InitializePage later fills the company and office lists with events held off, then loads the
 * grid. Any filter change reloads the grid, and a company change reloads the offices first. F1, F2
 * and F12 and the toolbar buttons lead to Add, Update, Book and PrintDocument, and after saving or
 * booking the grid is reloaded and the row keyed by iComputer/iSequence is made current again.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Web;
using System.Windows.Forms;

// CPageTaxChange
// OPIS: Za spremembo na DDV za vracilo
partial class CPageTaxChange : CPage
{
    /// <summary>
    /// The single page instance. The constructor sets it, Instance creates it on first access, and
    /// Destroy clears it only when it still points at the object being disposed.
    /// </summary>
    public static CPageTaxChange m_pInstance;
    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
    public CComboBox m_pCompany;
    public CComboBox m_pOffice;
    public CDateTimePicker m_pFromDate;
    public CDateTimePicker m_pToDate;

    /// <summary>
    /// Builds every control once; the lists stay empty until InitializePage runs.
    /// </summary>
    public CPageTaxChange() : base()
    {
        try {
            // A second construction while an instance exists disposes the new object and returns
            // at once, so it never gets controls. Its Dispose reaches Destroy, which leaves
            // m_pInstance alone because it is not this object.
            if (m_pInstance != null) {
                Dispose();
                return;
            }
            m_pInstance = this;
                
            BackColor = Color.White;
            Text = CTranslator.Translate("PageTaxChange_5211FB85", "Spr. DDV");
            
            // The window manager raises this key event for the handler it holds, so OnKeyDown
            // itself checks that this page is the selected one before acting.
            CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

            // Main layout
            m_pLayout = new CPanel();
            // The left column is 240px wide with four 22px label rows, and each has a 140px cell
            // whose id receives a filter control below. The right column takes the rest and holds
            // the grid. The ids here must match the keys used with m_pLayout[...] further down.
            m_pLayout.Initialize(
                "<table>"+
                "<tr height=\"*\">"+
				    "<td width=\"240px\">"+
				    "<table>"+
					"<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageTaxChange_COMPANY", "Podjetje")) + "</td><td width=\"140px\" id=\"pCompany\"></td></tr>" +
					"<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageTaxChange_OFFICE", "Poslovalnica")) + "</td><td width=\"140px\" id=\"pOffice\"></td></tr>" +
                    "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageTaxChange_DATEFROM", "Datum od")) + "</td><td width=\"140px\" id=\"pFromDate\"></td></tr>" +
                    "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageTaxChange_4BD04787", "Datum do")) + "</td><td width=\"140px\" id=\"pToDate\"></td></tr>"+
				    "</table>"+
				    "</td>"+
				    "<td width=\"*\" id=\"pDataGrid\" valign=\"top\"></td>"+
                "</tr>"+
                "</table>"
            );
            Controls.Add(m_pLayout);

            m_pDataGrid = new CDataGridView();
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            m_pDataGrid.ReadOnly = true;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // The hidden iComputer and iSequence columns hold the record key. Update, Book,
            // PrintDocument and the reselection logic read them by column name, so these names
            // must not change.
            CDataGridViewTextBoxColumn pComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
            pComputer.Visible = false;
            m_pDataGrid.Columns.Add(pComputer);

            CDataGridViewTextBoxColumn pSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
            pSequence.Visible = false;
            m_pDataGrid.Columns.Add(pSequence);
            
            // Rows.Add in InitializeDataGrid fills cells by position, so the order in which
            // columns are added here must match the order of values passed there.
            CDataGridViewTextBoxColumn pDocumentNr = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageTaxChange_4BBF2635", "Zapisnik"), typeof(string), null);
            pDocumentNr.m_bMarked = true;
            pDocumentNr.Width = 120;
            m_pDataGrid.Columns.Add(pDocumentNr);

            CDataGridViewTextBoxColumn pDate = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageTaxChange_DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
            m_pDataGrid.Columns.Add(pDate);
            
            // The column named iCompany holds the company title text taken from the nested Company
            // element, not a number; the iOffice column does the same for the office.
            CDataGridViewTextBoxColumn pCompanyDesc = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageTaxChange_4E0497BE", "Podjetje"), typeof(string), null);
            pCompanyDesc.Width = 120;
            m_pDataGrid.Columns.Add(pCompanyDesc);
            
            CDataGridViewTextBoxColumn pOfficeDesc = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageTaxChange_4E0497C1", "Poslovalnica"), typeof(string), null);
            pOfficeDesc.Width = 120;
            m_pDataGrid.Columns.Add(pOfficeDesc);

            // Update and Book read this cell and refuse to act on a record whose value is true.
            CDataGridViewCheckBoxColumn pIsBooked = new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageTaxChange_4BBF27F5", "Zaključeno"));
            pIsBooked.Width = 100;
            m_pDataGrid.Columns.Add(pIsBooked);
            
            // Company 
            m_pCompany = new CComboBox();
            m_pLayout["pCompany"].Controls.Add(m_pCompany);
            // All four filter controls share OnValueChanged, which branches on the sender.
            m_pCompany.ValueChanged += new EventHandler(OnValueChanged);
            
            // Office 
            m_pOffice = new CComboBox();
            m_pLayout["pOffice"].Controls.Add(m_pOffice);
            m_pOffice.ValueChanged += new EventHandler(OnValueChanged);
            
            // FromDate
            m_pFromDate = new CDateTimePicker();
            m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
            // The default range is the whole current month, from the first day at 00:00:00. The
            // handler is attached only after the value is set, so the default does not trigger a
            // grid reload during construction.
            DateTime from = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
            m_pFromDate.Value = from;
            m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);
            
            // ToDate
            m_pToDate = new CDateTimePicker();
            m_pLayout["pToDate"].Controls.Add(m_pToDate);
            // The last day comes from DaysInMonth. In a leap-year February it gives 29, so the
            // range ends on the 29th at 23:59:59.
            DateTime to = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
            m_pToDate.Value = to;
            m_pToDate.ValueChanged += new EventHandler(OnValueChanged);

    
            // Shortcut bar
            CPanel pShortcutsContainer = new CPanel();
            // The container is handed to the inherited m_pShortcutsContainer field; its single
            // cell holds a flow panel with the shortcut buttons.
            pShortcutsContainer.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
            m_pShortcutsContainer = pShortcutsContainer;

            FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
            pShortcuts.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);

            // These labels show the same three keys that OnKeyDown handles: F1 to add, F2 to edit,
            // F12 to book.
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F1, CTranslator.Translate("PageTaxChange_ADDLOWER", "dodaj"));
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F2, CTranslator.Translate("PageTaxChange_UPDATELOWER", "popravi"));
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F12, CTranslator.Translate("PageTaxChange_BOOKLOWER", "knjiži"));
		}
        catch(Exception ex) {
            // Every method here reports failures in the same way: it joins the exception message
            // and trace with the current call stack, sends the text to the debug log, the writer
            // and a mailed report, and shows it to the user. The method then ends without
            // rethrowing.
            String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
		}
    }

    /// <summary>
    /// Clears the singleton only when it refers to this object, so disposing a rejected duplicate
    /// does not drop the live page. After disposal of the live page, the next Instance access
    /// builds a fresh one.
    /// </summary>
    private void Destroy()
    {
        try {
            if (m_pInstance == this) {
                m_pInstance = null;
            }
        }
        catch(Exception ex) {
            String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Creates the page lazily on first access. The constructor catches its own exceptions, so the
    /// returned page may be only partly built.
    /// </summary>
    public static CPageTaxChange Instance {
        get {
            try {
                if (m_pInstance == null) {
                    m_pInstance = new CPageTaxChange();
                }
            }
            catch (Exception ex) {
                String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    /// <summary>
    /// Flags are set on all four filters while the combos are refilled, so restoring indexes and
    /// values does not go through OnValueChanged. The grid is then loaded once at the end.
    /// </summary>
    public override void InitializePage()
    {
        try {
            m_pCompany.m_bEventsDisabled = true;
            m_pOffice.m_bEventsDisabled = true;
            m_pFromDate.m_bEventsDisabled = true;
            m_pToDate.m_bEventsDisabled = true;

            InitializeCompanies();
            // Offices must come after companies, because InitializeOffices reads the company value
            // that InitializeCompanies has just restored.
            InitializeOffices();
            
            m_pCompany.m_bEventsDisabled = false;
            m_pOffice.m_bEventsDisabled = false;
            m_pFromDate.m_bEventsDisabled = false;
            m_pToDate.m_bEventsDisabled = false;

            InitializeDataGrid();
        }
        catch (Exception ex) {
            String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    
    public override void InitializeButtons()
    {
        try {
            // The base sets up the common toolbar first; this page then shows its Add, Print and
            // Update buttons on top of that.
            base.InitializeButtons();
            CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
        }
        catch (Exception ex) {
            String sMessage = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void Delete()
    {
        try {
        }
        catch (Exception ex) {
            String sMessage = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    } //* Delete

    /// <summary>
    /// Acts only when no other handler has consumed the key and this page is the one selected in
    /// its parent. Setting Handled keeps later handlers that check it, like this one, from acting
    /// on the same key again.
    /// </summary>
    public void OnKeyDown(object pSender, KeyEventArgs pArgs)
    {
        try {
            if (pArgs.Handled || m_pParent == null || m_pParent.SelectedPage != this)
                return;
                
            switch (pArgs.KeyCode) {
                case Keys.F1: 
                    Add();
                    pArgs.Handled = true;
                    break;
                case Keys.F2: 
                    Update();
                    pArgs.Handled = true;
                    break;
				case Keys.F12:
                    Book();
                    pArgs.Handled = true;
                    break;
            }
        }
        catch(Exception ex) {
            String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    } //* OnKeyDown

    /// <summary>
    /// Matches the sender against toolbar buttons looked up by name. base.OnSubmit is still called
    /// afterwards for every sender, including the ones handled here.
    /// </summary>
    public override void OnSubmit(object pSender, EventArgs pArgs)
    {
        try {
            if (m_pParent == null || m_pParent.SelectedPage != this) {
                return;
            }
            if ( pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"] ) {
                Add();
            }
            if ( pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"] ) {
                Delete();
            }
            if ( pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"] ) {
                PrintDocument();
            }
            if ( pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"] ) {
                Update();
            }
            base.OnSubmit(pSender, pArgs);
        }
        catch(Exception ex) {
            String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// A company change reloads the offices before the grid, because the office list depends on the
    /// company and the grid request sends the office value. InitializeOffices sets
    /// m_bEventsDisabled while it refills the office combo.
    /// </summary>
    public void OnValueChanged(object pSender, EventArgs pArgs)
    {
        try {
            if ( pSender == m_pCompany ) {
                InitializeOffices();
                InitializeDataGrid();
            }
            if ( pSender == m_pOffice ) {
                InitializeDataGrid();
            }
            if ( pSender == m_pFromDate ) {
                InitializeDataGrid();
            }
            if ( pSender == m_pToDate ) {
                InitializeDataGrid();
            }
        }
        catch(Exception ex) {
            String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// A double-click on the grid opens the print preview for the current row.
    /// </summary>
    public void OnDoubleClick(object pSender, EventArgs pArgs)
    {
        try {
            if ( pSender == m_pDataGrid ) {
                PrintDocument();
    		}
        }
        catch(Exception ex) {
            String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// base.Dispose runs even if Destroy throws. The singleton is cleared only on explicit
    /// disposal, when bDisposing is true, and not on the finalizer path.
    /// </summary>
    protected override void Dispose(bool bDisposing)
    {
        if (bDisposing)
        {
            try
            {
                Destroy();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
            base.Dispose(false);
    } //* Dispose

    /// <summary>
    /// Fills the company filter (GetCompanies); the empty entry stands for every company. A company
    /// chosen before stays chosen.
    /// </summary>
    public void InitializeCompanies()
    {
        try
        {
            // The old value is saved before the items are cleared. Index 0 is selected and then
            // the old value is put back. For example, a company chosen as 5 before the refill is
            // set to 5 again; with nothing chosen before, the list stays on the empty entry.
            object pPrevious = m_pCompany.m_pValue;
            m_pCompany.Items.Clear();
            // The entry with a null value means no company filter. That null is later sent as
            // iCompany in the GetDocuments request.
            m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageTaxChange"+"_"+"ALLCOMPANIES", "Vsa podjetja")));
            foreach(System.Xml.XmlElement pCompany in Get("GetCompanies", "Company", null, null))
            {
                // Each Company row gives its iCompany attribute converted to int as the value and
                // its sTitle as the text.
                m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string));
            }
            m_pCompany.SelectedIndex = 0;
            if(pPrevious != null)
            {
                m_pCompany.m_pValue = pPrevious;
            }
        }
        catch(Exception ex)
        {
            String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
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
            // The caller's m_bEventsDisabled state is saved and forced on while refilling, then
            // restored at the end. InitializePage keeps it on, while a company change from
            // OnValueChanged leaves it off again afterwards.
            object pPrevious = m_pOffice.m_pValue;
            bool bEventsDisabled = m_pOffice.m_bEventsDisabled;
            m_pOffice.m_bEventsDisabled = true;
            m_pOffice.Items.Clear();
            m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageTaxChange"+"_"+"ALLOFFICES", "Vse poslovalnice")));
            // With no company chosen, no request is sent and only the entry for every office
            // remains.
            if(m_pCompany.m_pValue != null)
            {
                foreach(System.Xml.XmlElement pOffice in Get("GetOffices", "Office", "iCompany", m_pCompany.m_pValue))
                {
                    m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice")), CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string));
                }
            }
            m_pOffice.SelectedIndex = 0;
            if(pPrevious != null)
            {
                // The previous office value is applied again after the refill, even when the
                // company has changed.
                m_pOffice.m_pValue = pPrevious;
            }
            m_pOffice.m_bEventsDisabled = bEventsDisabled;
        }
        catch(Exception ex)
        {
            String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given.
    /// </summary>
    private System.Collections.ArrayList Get(string sCommand, string sElement, string sAttribute, object pValue)
    {
        System.Collections.ArrayList aRows = new System.Collections.ArrayList();
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
        pRequest["Packet"][sCommand].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
        if(sAttribute != null)
        {
            pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
        }
        // The result is cast with as, so anything other than a CCommunicationDocument counts as no
        // response and yields an empty list.
        CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        if(pResponse == null)
        {
            return aRows;
        }
        foreach(System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
        {
            if(pNode is System.Xml.XmlElement && pNode.Name == sElement)
            {
                aRows.Add(pNode);
            }
        }
        return aRows;
    }

    /// <summary>
    /// Lists the VAT change records (documents of type 36) of the chosen company and office
    /// created between the two dates (GetDocuments, extended by their office and company for the
    /// titles). The row that was current stays current.
    /// </summary>
    public void InitializeDataGrid()
    {
        try
        {
            // The key of the current row is taken before the rows are cleared, so the same record
            // can be made current again after the reload.
            object iCurrentComputer = null, iCurrentSequence = null;
            if(m_pDataGrid.CurrentRow != null)
            {
                iCurrentComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
                iCurrentSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
            }
            // The rows are cleared before the request is sent, so a null response leaves the grid
            // empty.
            m_pDataGrid.Rows.Clear();

            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
            System.Xml.XmlElement pGet = pRequest["Packet"]["GetDocuments"];
            // The request asks for type 36 documents with the company, office and date filters. A
            // null company or office is sent through ObjToXml just like a chosen one. The two
            // extend flags ask the service to nest the Company and Office elements that supply the
            // title columns.
            pGet.SetAttribute("iType", CXml.ObjToXml(36));
            pGet.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
            pGet.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
            pGet.SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value));
            pGet.SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value));
            pGet.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
            pGet.SetAttribute("bExtendCompany", CXml.ObjToXml(true));
            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            if(pResponse == null)
            {
                return;
            }
            foreach(System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
            {
                System.Xml.XmlElement pDocument = pNode as System.Xml.XmlElement;
                // Only child elements named Document become rows; anything else in the packet is
                // skipped.
                if(pDocument == null || pDocument.Name != "Document")
                {
                    continue;
                }
                // The values follow the column order: the key, the number, the date, the company
                // and office titles, and the booked flag. A missing Company or Office element
                // gives an empty title cell. When the bBooked conversion yields null, ?? stores
                // false, so the checkbox stays clear.
                int iIndex = m_pDataGrid.Rows.Add(
                    CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer")),
                    CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence")),
                    CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sDocument")),
                    CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")),
                    pDocument["Company"] == null ? null : CXml.XmlToObj(typeof(string), pDocument["Company"].GetAttribute("sTitle")),
                    pDocument["Office"] == null ? null : CXml.XmlToObj(typeof(string), pDocument["Office"].GetAttribute("sTitle")),
                    CXml.XmlToObj(typeof(bool), pDocument.GetAttribute("bBooked")) ?? false);
                // Boxed ints compare by value through Equals. For example, a row keyed 3/120
                // before the reload matches the new row 3/120. CurrentCell is set to the visible
                // sDocument column, because WinForms does not allow a hidden cell to be current.
                if(iCurrentComputer != null && iCurrentComputer.Equals(m_pDataGrid.Rows[iIndex].Cells["iComputer"].Value) && iCurrentSequence != null && iCurrentSequence.Equals(m_pDataGrid.Rows[iIndex].Cells["iSequence"].Value))
                {
                    m_pDataGrid.CurrentCell = m_pDataGrid.Rows[iIndex].Cells["sDocument"];
                }
            }
        }
        catch(Exception ex)
        {
            String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Selects the row of the record iComputer/iSequence, when the list shows it.
    /// </summary>
    private void SelectDocument(ValueType iComputer, ValueType iSequence)
    {
        foreach(DataGridViewRow pRow in m_pDataGrid.Rows)
        {
            if(iComputer != null && iComputer.Equals(pRow.Cells["iComputer"].Value) && iSequence != null && iSequence.Equals(pRow.Cells["iSequence"].Value))
            {
                m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
                return;
            }
        }
    }

    /// <summary>
    /// A new record in CWndAddTaxChange; the stored one becomes the current row of the list.
    /// </summary>
    public void Add()
    {
        try
        {
            // A null key in the shared window means a new record. After the dialog closes,
            // SelectDocument uses whatever key the window then holds.
            CWndAddTaxChange pWnd = CWndAddTaxChange.Instance;
            pWnd.m_iComputer = null;
            pWnd.m_iSequence = null;
            // Any result other than OK leaves the list untouched.
            if(pWnd.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            InitializeDataGrid();
            SelectDocument(pWnd.m_iComputer, pWnd.m_iSequence);
        }
        catch(Exception ex)
        {
            String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The current record in CWndAddTaxChange. A booked one has changed the items' VAT already
    /// and is not changed any more.
    /// </summary>
    public new void Update()
    {
        try
        {
            if(m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageTaxChange"+"_"+"NOTSELECTED", "Zapisnik ni izbran."), CDebug.Error);
                return;
            }
            // true.Equals also copes with a null or non-bool cell value, which simply counts as
            // not booked.
            if(true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
            {
                CDebug.Show(CTranslator.Translate("PageTaxChange"+"_"+"BOOKED", "Dokument je že knjižen."), CDebug.Error);
                return;
            }
            CWndAddTaxChange pWnd = CWndAddTaxChange.Instance;
            // The as ValueType cast gives null when the cell does not hold a value type, and the
            // window receives that null.
            pWnd.m_iComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value as ValueType;
            pWnd.m_iSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value as ValueType;
            if(pWnd.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            InitializeDataGrid();
            SelectDocument(pWnd.m_iComputer, pWnd.m_iSequence);
        }
        catch(Exception ex)
        {
            String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Books (closes) the current record (BookDocument): the service gives its items their new
    /// VAT rates; the stock stays as it is. A booked record is not booked again.
    /// </summary>
    public void Book()
    {
        try
        {
            if(m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageTaxChange"+"_"+"NOTSELECTED", "Zapisnik ni izbran."), CDebug.Error);
                return;
            }
            if(true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
            {
                CDebug.Show(CTranslator.Translate("PageTaxChange"+"_"+"BOOKED", "Dokument je že knjižen."), CDebug.Error);
                return;
            }
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("BookDocument"));
            pRequest["Packet"]["BookDocument"].SetAttribute("iComputer", CXml.ObjToXml(m_pDataGrid.CurrentRow.Cells["iComputer"].Value));
            pRequest["Packet"]["BookDocument"].SetAttribute("iSequence", CXml.ObjToXml(m_pDataGrid.CurrentRow.Cells["iSequence"].Value));
            // Send has reported a refused booking already.
            if(CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
            {
                return;
            }
            InitializeDataGrid();
        }
        catch(Exception ex)
        {
            String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Shows the current record in the print preview (CDocument.PrintDocument).
    /// </summary>
    public void PrintDocument()
    {
        try
        {
            if(m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageTaxChange"+"_"+"NOTSELECTED", "Zapisnik ni izbran."), CDebug.Error);
                return;
            }
            CDocument.PrintDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value, null);
        }
        catch(Exception ex)
        {
            String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
}
