/*
 * Lists write-off documents (type 15) in a grid, filtered by company, office, storage and a date
 * range, and lets the user add, edit, book and print them from the toolbar, function keys and
 * double click. A single shared page object is built once. The constructor lays out the filter
 * column and the grid, and InitializePage fills the filters in the order company, office, storage
 * before it loads the grid. A change to any filter runs OnValueChanged, which refills the lists
 * that depend on it and reloads the grid. Every list is fetched with a Packet request sent through
 * CManager.Send. Documents are identified by the pair iComputer/iSequence held in hidden columns,
 * so the current row survives reloads and edits, bookings and prints all name a document by that
 * pair.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

partial class CPageDiscards : CPage
{
    /// <summary>
    /// The one page object that Instance hands out. The constructor stores itself here on its first
    /// run, and a later construction finds it set and leaves before building any control.
    /// </summary>
    static public CPageDiscards m_pInstance = null;
    /// <summary>
    /// Layout panel built from table markup. Its cells are reached by their id through the indexer,
    /// so each id in the markup must match the name the constructor looks up.
    /// </summary>
    public CPanel m_pLayout;
    /// <summary>
    /// Read-only list of write-offs. The constructor adds its columns in the exact order in which
    /// Rows.Add in InitializeDataGrid fills them by position.
    /// </summary>
    public CDataGridView m_pDataGrid;

    /// <summary>
    /// Filter lists. Each one's m_pValue is null while its first "all" entry is chosen, and that
    /// value is passed to CXml.ObjToXml as the filter in the GetDocuments request.
    /// </summary>
    public CComboBox m_pCompany;
    public CComboBox m_pOffice;
    public CComboBox m_pStorage;
    /// <summary>
    /// Date range for the document query, set by default to the current month from its first second
    /// to its last.
    /// </summary>
    public CDateTimePicker m_pFromDate;
    public CDateTimePicker m_pToDate;

    public CPageDiscards()
    {
        // Set to false on every return path and after reporting in the catch. The finally block
        // disposes the base only if it is still true when the constructor is left.
        bool bDisposeLocal = true;

        try
        {
            // Guard against a second construction: the existing page stays the singleton and this
            // object gets no controls.
            if (m_pInstance != null)
            {
                bDisposeLocal = false;
                return;
            }

            // Stored before any control is built, so Instance and later constructions see this
            // object even if building fails part way.
            m_pInstance = this;

            CPanel pShortcutsContainer;
            FlowLayoutPanel pShortcuts;

            this.BackColor = Color.White;
            this.Text = CTranslator.Translate("PageDiscards" + "_" + "4BBF1CFA", "Odpis blaga");

            // Key presses come from the shared window manager rather than from this page, so
            // OnKeyDown has to check that this page is the selected one.
            CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

            m_pLayout = new CPanel();
            // Two columns: a fixed 240px column of five 22px label and control rows, and a column
            // taking the rest of the width for the grid. Each empty cell with an id receives its
            // control further down, found by that id.
            m_pLayout.Initialize("" +
                "<table>" +

                "<tr height=\"*\">" +

                "<td width=\"240px\">" +
                "<table>" +

                "<tr height=\"22px\">" +
                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageDiscards" + "_" + "COMPANY", "Podjetje")) + "</td>" +
                "<td width=\"140px\" id=\"pCompany\"></td>" +
                "</tr>" +

                "<tr height=\"22px\">" +
                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageDiscards" + "_" + "OFFICE", "Poslovalnica")) + "</td>" +
                "<td width=\"140px\" id=\"pOffice\"></td>" +
                "</tr>" +
                
                "<tr height=\"22px\">" +
                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageDiscards" + "_" + "STORAGE", "Skladišče")) + "</td>" +
                "<td width=\"140px\" id=\"pStorage\"></td>" +
                "</tr>" +

                "<tr height=\"22px\">" +
                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageDiscards" + "_" + "DATEFROM", "Datum od")) + "</td>" +
                "<td width=\"140px\" id=\"pFromDate\"></td>" +
                "</tr>" +

                "<tr height=\"22px\">" +
                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageDiscards" + "_" + "DATETO", "Datum do")) + "</td>" +
                "<td width=\"140px\" id=\"pToDate\"></td>" +
                "</tr>" +

                "</table>" +
                "</td>" +

                "<td width=\"*\" id=\"pDataGrid\" valign=\"top\"></td>" +

                "</tr>" +

                "</table>" + 
                "");
            this.Controls.Add(m_pLayout);

            m_pDataGrid = new CDataGridView();
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            // A double click opens the print preview of the current row through OnDoubleClick.
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            m_pDataGrid.ReadOnly = true;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // The hidden iComputer and iSequence columns together identify a document. They keep
            // the current row across reloads and form the key sent for editing, booking and
            // printing.
            CDataGridViewTextBoxColumn pComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(System.Int32), null);
            pComputer.Visible = false;
            m_pDataGrid.Columns.Add(pComputer);

            CDataGridViewTextBoxColumn pSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(System.Int32), null);
            pSequence.Visible = false;
            m_pDataGrid.Columns.Add(pSequence);

            // sDocument is the visible cell that SelectDocument and InitializeDataGrid make
            // current when they restore a row.
            CDataGridViewTextBoxColumn pDocument = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageDiscards" + "_" + "4BBF2413", "Odpis"), typeof(System.String), null);
            pDocument.m_bMarked = true;
            pDocument.Width = 100;
            m_pDataGrid.Columns.Add(pDocument);

            CDataGridViewTextBoxColumn pCreated = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageDiscards" + "_" + "DATE", "Datum"), typeof(System.DateTime), "dd.MM.yyyy");
            pCreated.Width = 75;
            m_pDataGrid.Columns.Add(pCreated);

            // Named iCompany and iOffice but typed as strings: they hold the company and office
            // titles read from the Company and Office child elements nested in each Document.
            CDataGridViewTextBoxColumn pCompany = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageDiscards" + "_" + "4E0497BE", "Podjetje"), typeof(System.String), null);
            pCompany.Width = 120;
            m_pDataGrid.Columns.Add(pCompany);

            CDataGridViewTextBoxColumn pOffice = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageDiscards" + "_" + "4E0497C1", "Poslovalnica"), typeof(System.String), null);
            pOffice.Width = 120;
            m_pDataGrid.Columns.Add(pOffice);

            // The net input total is shown with four decimals (N4), the total below it with two
            // (N2).
            CDataGridViewTextBoxColumn pTotalNett = new CDataGridViewTextBoxColumn("iInputTotalNett", CTranslator.Translate("PageDiscards" + "_" + "4BBF2419", "Znesek nab."), typeof(System.Decimal), "N4");
            pTotalNett.Width = 100;
            m_pDataGrid.Columns.Add(pTotalNett);

            CDataGridViewTextBoxColumn pTotal = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageDiscards" + "_" + "4BBF241C", "Znesek"), typeof(System.Decimal), "N2");
            pTotal.Width = 90;
            m_pDataGrid.Columns.Add(pTotal);

            // Booked flag. Update and Book both refuse a row whose cell holds true.
            CDataGridViewCheckBoxColumn pBooked = new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageDiscards" + "_" + "4BBF27B8", "Knjiž."));
            pBooked.Width = 70;
            m_pDataGrid.Columns.Add(pBooked);

            m_pCompany = new CComboBox();
            m_pLayout["pCompany"].Controls.Add(m_pCompany);
            // All five filters share OnValueChanged, which tells them apart by the sender.
            m_pCompany.ValueChanged += new System.EventHandler(OnValueChanged);

            m_pOffice = new CComboBox();
            m_pLayout["pOffice"].Controls.Add(m_pOffice);
            m_pOffice.ValueChanged += new System.EventHandler(OnValueChanged);

            m_pStorage = new CComboBox();
            m_pLayout["pStorage"].Controls.Add(m_pStorage);
            m_pStorage.ValueChanged += new System.EventHandler(OnValueChanged);

            m_pFromDate = new CDateTimePicker();
            m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
            // First day of the current month at 00:00:00.
            m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
            m_pFromDate.ValueChanged += new System.EventHandler(OnValueChanged);

            m_pToDate = new CDateTimePicker();
            m_pLayout["pToDate"].Controls.Add(m_pToDate);
            // Last day of the current month at 23:59:59. DaysInMonth supplies the day, so a 30-day
            // month ends on day 30 and a 31-day month on day 31.
            m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
            m_pToDate.ValueChanged += new System.EventHandler(OnValueChanged);

            // Grey strip of shortcut buttons, handed to the base page through
            // m_pShortcutsContainer.
            pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize("" +
                "<table bgcolor=\"#808080\">" +
                "<tr height=\"*\">" +
                "<td width=\"*\" id=\"pShortcuts\"></td>" +
                "</tr>" +
                "</table>" +
                "");
            this.m_pShortcutsContainer = pShortcutsContainer;

            pShortcuts = new FlowLayoutPanel();
            pShortcuts.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);

            // Labels for F1, F2 and F12, the keys that OnKeyDown turns into Add, Update and Book.
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F1, CTranslator.Translate("PageDiscards" + "_" + "ADDLOWER", "dodaj"));
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F2, CTranslator.Translate("PageDiscards" + "_" + "UPDATELOWER", "popravi"));
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F12, CTranslator.Translate("PageDiscards" + "_" + "BOOKLOWER", "knjiži"));

            // Success path: nothing is disposed.
            bDisposeLocal = false;
            return;
        }
        catch (Exception e)
        {
            // Report used by every catch block in this class: the exception message and its stack
            // trace plus the current environment stack, passed to the debug log, written out,
            // mailed and shown as an error. The constructor then returns with whatever it had
            // built so far.
            String s = "" + e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
            bDisposeLocal = false;
            return;
        }
        finally
        {
            if (bDisposeLocal == true)
            {
                // Reached only if the try block is left with bDisposeLocal still true.
                base.Dispose(true);
            }
        }
    }

    /// <summary>
    /// Called from Dispose only when disposing explicitly.
    /// </summary>
    private void Cleanup()
    {
        string s;

        try
        {
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }

        return;
    }

    /// <summary>
    /// Lazy singleton that creates the page on first use. The constructor stores m_pInstance
    /// itself, so the assignment here sets the same object.
    /// </summary>
    static public CPageDiscards Instance
    {
        get
        {
            string s;

            try
            {
                if (m_pInstance == null) m_pInstance = new CPageDiscards();
            }
            catch (Exception e)
            {
                s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
            }

            // If construction fails, the error is reported and whatever m_pInstance holds is
            // returned, which may be null.
            return (m_pInstance);
        }
    }

    /// <summary>
    /// Fills the filters from the server, then loads the grid once.
    /// </summary>
    public override void InitializePage()
    {
        string s;

        try
        {
            // Events go off on all five filters while the lists are rebuilt, so clearing and
            // reselecting entries does not run OnValueChanged and reload the grid once per change.
            m_pCompany.m_bEventsDisabled = true;
            m_pOffice.m_bEventsDisabled = true;
            m_pStorage.m_bEventsDisabled = true;
            m_pFromDate.m_bEventsDisabled = true;
            m_pToDate.m_bEventsDisabled = true;        

            // Order matters: offices read the chosen company and storages read the chosen office,
            // so each list is filled after the one it depends on.
            InitializeCompanies();
            InitializeOffices();
            InitializeStorages();

            m_pCompany.m_bEventsDisabled = false;
            m_pOffice.m_bEventsDisabled = false;
            m_pStorage.m_bEventsDisabled = false;
            m_pFromDate.m_bEventsDisabled = false;
            m_pToDate.m_bEventsDisabled = false;

            // A single grid load after events are back on, using the restored filter values.
            InitializeDataGrid();
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }

        return;
    }

    public override void InitializeButtons()
    {
        string s;

        try
        {
            // Base buttons first, then the four buttons this page acts on. OnSubmit and OnKeyDown
            // look the same buttons up by these names.
            base.InitializeButtons();

            ((CToolbarButton)(CWndManager.Instance.m_pToolbarButtons.Controls["Add"])).Show();
            ((CToolbarButton)(CWndManager.Instance.m_pToolbarButtons.Controls["Print"])).Show();
            ((CToolbarButton)(CWndManager.Instance.m_pToolbarButtons.Controls["Update"])).Show();
            // F12 books only while the Book button is shown (OnKeyDown).
            ((CToolbarButton)(CWndManager.Instance.m_pToolbarButtons.Controls["Book"])).Show();
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }

        return;
    }

    /// <summary>
    /// Fills the company filter (GetCompanies); the empty entry stands for every company. A company
    /// chosen before stays chosen.
    /// </summary>
    public void InitializeCompanies()
    {
        string s;

        try
        {
            // The previous choice, taken before Clear empties the list.
            object pPrevious = m_pCompany.m_pValue;
            m_pCompany.Items.Clear();
            // The first entry has a null value, which means no company filter.
            m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageDiscards" + "_" + "ALLCOMPANIES", "Vsa podjetja")));
            foreach (System.Xml.XmlElement pCompany in Get("GetCompanies", "Company", null, null))
            {
                // iCompany from each returned row becomes the item value as an int, and sTitle
                // becomes its text.
                m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string));
            }
            // Falls back to the "all" entry, which the earlier value then replaces when there was
            // one.
            m_pCompany.SelectedIndex = 0;
            if (pPrevious != null)
            {
                m_pCompany.m_pValue = pPrevious;
            }
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Fills the office filter with the offices of the chosen company (GetOffices{iCompany}); with
    /// no company chosen only the empty entry (every office) is there.
    /// </summary>
    public void InitializeOffices()
    {
        string s;

        try
        {
            object pPrevious = m_pOffice.m_pValue;
            // Keeps the caller's event flag and turns events off, so the refill does not fire
            // OnValueChanged itself. OnValueChanged calls this with events on and reloads the grid
            // afterwards.
            bool bEventsDisabled = m_pOffice.m_bEventsDisabled;
            m_pOffice.m_bEventsDisabled = true;
            m_pOffice.Items.Clear();
            m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageDiscards" + "_" + "ALLOFFICES", "Vse poslovalnice")));
            // With no company chosen, no request is sent.
            if (m_pCompany.m_pValue != null)
            {
                foreach (System.Xml.XmlElement pOffice in Get("GetOffices", "Office", "iCompany", m_pCompany.m_pValue))
                {
                    m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice")), CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string));
                }
            }
            m_pOffice.SelectedIndex = 0;
            if (pPrevious != null)
            {
                m_pOffice.m_pValue = pPrevious;
            }
            // Restores the flag as found: still off inside InitializePage, back on when called
            // from OnValueChanged.
            m_pOffice.m_bEventsDisabled = bEventsDisabled;
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Fills the storage filter with the storages of the chosen office (GetStorages{iOffice}).
    /// </summary>
    public void InitializeStorages()
    {
        string s;

        try
        {
            object pPrevious = m_pStorage.m_pValue;
            // Same save and restore of the event flag as in InitializeOffices.
            bool bEventsDisabled = m_pStorage.m_bEventsDisabled;
            m_pStorage.m_bEventsDisabled = true;
            m_pStorage.Items.Clear();
            m_pStorage.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageDiscards" + "_" + "ALLSTORAGES", "Vsa skladišča")));
            // With no office chosen, only the "all" entry is listed, whatever company is chosen.
            if (m_pOffice.m_pValue != null)
            {
                foreach (System.Xml.XmlElement pStorage in Get("GetStorages", "Storage", "iOffice", m_pOffice.m_pValue))
                {
                    m_pStorage.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iStorage")), CXml.XmlToObj(typeof(string), pStorage.GetAttribute("sTitle")) as string));
                }
            }
            m_pStorage.SelectedIndex = 0;
            if (pPrevious != null)
            {
                m_pStorage.m_pValue = pPrevious;
            }
            m_pStorage.m_bEventsDisabled = bEventsDisabled;
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given.
    /// </summary>
    private System.Collections.ArrayList Get(string sCommand, string sElement, string sAttribute, object pValue)
    {
        // Returned empty when the server gives no response, so a filter list then keeps only its
        // "all" entry.
        System.Collections.ArrayList aRows = new System.Collections.ArrayList();
        CCommunicationDocument pRequest = new CCommunicationDocument();
        // Request shape: Packet with one sCommand child carrying sLanguage and, when sAttribute is
        // given, the filter. For example, Get("GetOffices", "Office", "iCompany", 3) sends
        // GetOffices with sLanguage and iCompany set to 3 as converted by CXml.ObjToXml.
        pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
        pRequest["Packet"] [sCommand].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
        if (sAttribute != null)
        {
            pRequest["Packet"] [sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
        }
        CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        if (pResponse == null)
        {
            return aRows;
        }
        // Keeps only direct element children of Packet named sElement; text nodes and other
        // elements are skipped.
        foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
        {
            if (pNode is System.Xml.XmlElement && pNode.Name == sElement)
            {
                aRows.Add(pNode);
            }
        }
        return aRows;
    }
    /// <summary>
    /// Lists the write-offs (documents of type 15) of the chosen company, office and
    /// storage created between the two dates (GetDocuments, extended by their office and company for
    /// the titles). The row that was current stays current.
    /// </summary>
    public void InitializeDataGrid()
    {
        string s;

        try
        {
            // Key of the current row, read before Clear drops the rows.
            object iCurrentComputer = null, iCurrentSequence = null;
            if (m_pDataGrid.CurrentRow != null)
            {
                iCurrentComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
                iCurrentSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
            }
            m_pDataGrid.Rows.Clear();

            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
            System.Xml.XmlElement pGet = pRequest["Packet"] ["GetDocuments"];
            // Type 15 is the only document type this page lists; PrintDocument uses the same
            // number for the preview title.
            pGet.SetAttribute("iType", CXml.ObjToXml(15));
            // Null filters from the "all" entries are passed to CXml.ObjToXml like any other
            // value.
            pGet.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
            pGet.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
            pGet.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
            pGet.SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value));
            pGet.SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value));
            // Asks the server to nest Company and Office elements in each Document; the two title
            // columns are read from them.
            pGet.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
            pGet.SetAttribute("bExtendCompany", CXml.ObjToXml(true));
            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // No response leaves the grid empty, because the rows are already cleared.
            if (pResponse == null)
            {
                return;
            }
            foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
            {
                System.Xml.XmlElement pDocument = pNode as System.Xml.XmlElement;
                if (pDocument == null || pDocument.Name != "Document")
                {
                    continue;
                }
                // Values go in column order: the two hidden keys, document, date, company title,
                // office title, net input total, total and booked. When CXml.XmlToObj gives null
                // for bBooked, ?? false shows the box unchecked.
                int iIndex = m_pDataGrid.Rows.Add(
                    CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer")),
                    CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence")),
                    CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sDocument")),
                    CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")),
                    pDocument["Company"] == null ? null : CXml.XmlToObj(typeof(string), pDocument["Company"].GetAttribute("sTitle")),
                    pDocument["Office"] == null ? null : CXml.XmlToObj(typeof(string), pDocument["Office"].GetAttribute("sTitle")),
                    CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iInputTotalNett")),
                    CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iTotal")),
                    CXml.XmlToObj(typeof(bool), pDocument.GetAttribute("bBooked")) ?? false);
                // The boxed ints compare by value through Equals, so the row with the same
                // iComputer and iSequence as before the reload becomes current again. For example,
                // a current row 2/57 is found again after a booking changes only its bBooked cell.
                if (iCurrentComputer != null && iCurrentComputer.Equals(m_pDataGrid.Rows[iIndex].Cells["iComputer"].Value) && iCurrentSequence != null && iCurrentSequence.Equals(m_pDataGrid.Rows[iIndex].Cells["iSequence"].Value))
                {
                    m_pDataGrid.CurrentCell = m_pDataGrid.Rows[iIndex].Cells["sDocument"];
                }
            }
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Selects the row of the document iComputer/iSequence, when the list shows it.
    /// </summary>
    private void SelectDocument(ValueType iComputer, ValueType iSequence)
    {
        // Linear search that stops at the first match. If nothing matches, the current cell stays
        // where the reload left it.
        foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
        {
            // Null keys, from a dialog that stored nothing, match no row.
            if (iComputer != null && iComputer.Equals(pRow.Cells["iComputer"].Value) && iSequence != null && iSequence.Equals(pRow.Cells["iSequence"].Value))
            {
                m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
                return;
            }
        }
    }
    /// <summary>
    /// A new write-off in CWndAddDiscard; the stored one is the current row of the list.
    /// </summary>
    public void Add()
    {
        string s;

        try
        {
            // The dialog is one shared instance, so the key left from an earlier Update is cleared
            // to open it for a new document.
            CWndAddDiscard pWnd = CWndAddDiscard.Instance;
            pWnd.m_iComputer = null;
            pWnd.m_iSequence = null;
            if (pWnd.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // Reloads first so that the new document is already in the list when SelectDocument
            // looks for its key.
            InitializeDataGrid();
            SelectDocument(pWnd.m_iComputer, pWnd.m_iSequence);
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// The current write-off in CWndAddDiscard. A booked one has moved the stock already and is not
    /// changed any more.
    /// </summary>
    public new void Update()
    {
        string s;

        try
        {
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageDiscards" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
                return;
            }
            // true.Equals stays false for a null or non-bool cell value, so an empty booked cell
            // counts as not booked and needs no cast.
            if (true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
            {
                CDebug.Show(CTranslator.Translate("PageDiscards" + "_" + "BOOKED", "Dokument je že knjižen."), CDebug.Error);
                return;
            }
            CWndAddDiscard pWnd = CWndAddDiscard.Instance;
            // "as ValueType" gives null for an empty cell instead of throwing.
            pWnd.m_iComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value as ValueType;
            pWnd.m_iSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value as ValueType;
            if (pWnd.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // The reload shows the changed values; SelectDocument then puts the current row back
            // on the edited document.
            InitializeDataGrid();
            SelectDocument(pWnd.m_iComputer, pWnd.m_iSequence);
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Books the current write-off (BookDocument): its items go out of its storage. A booked one is
    /// not booked again.
    /// </summary>
    public void Book()
    {
        string s;

        try
        {
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageDiscards" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
                return;
            }
            // Checked against the grid cell, which reflects the last reload of the list.
            if (true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
            {
                CDebug.Show(CTranslator.Translate("PageDiscards" + "_" + "BOOKED", "Dokument je že knjižen."), CDebug.Error);
                return;
            }
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("BookDocument"));
            // The document is named by the same iComputer/iSequence key the grid holds.
            pRequest["Packet"] ["BookDocument"].SetAttribute("iComputer", CXml.ObjToXml(m_pDataGrid.CurrentRow.Cells["iComputer"].Value));
            pRequest["Packet"] ["BookDocument"].SetAttribute("iSequence", CXml.ObjToXml(m_pDataGrid.CurrentRow.Cells["iSequence"].Value));
            // Send has reported a refused booking already.
            if (CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
            {
                return;
            }
            // Reloads so the booked box turns on; InitializeDataGrid keeps the current row by the
            // key it remembers.
            InitializeDataGrid();
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Shows the current write-off in the print preview, whose content PrintCallBack builds from the
    /// document (CDocument.GetDocument).
    /// </summary>
    public void PrintDocument()
    {
        string s;

        try
        {
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageDiscards" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
                return;
            }
            // Fetches the full document by its key for printing; the grid row holds only the
            // summary columns.
            CCommunicationDocument pDocument = CDocument.GetDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value);
            // Both a missing response and a response without a Document element count as not
            // found.
            if (pDocument == null || pDocument["Packet"]["Document"] == null)
            {
                CDebug.Show(CTranslator.Translate("PageDiscards" + "_" + "NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);
                return;
            }
            // Preview title made of the type 15 title and the document number. Trim drops the
            // trailing space when the number cell is empty.
            CCommon.SetPrintPreviewDefaults(null, 1, null, (CDocument.DocumentTypeTitle(15) + " " + m_pDataGrid.CurrentRow.Cells["sDocument"].Value).Trim());
            // The fetched document reaches PrintCallBack as element 0 of an object array.
            CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintCallBack), new object[] { pDocument });
            CWndPrintPreview.Instance.ShowDialog();
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }

        return;
    }

    public void Delete()
    {
        string s;

        try
        {
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }

        return;
    }

    /// <summary>
    /// Called back by the print preview with the object array set in PrintDocument, whose first
    /// element is the CCommunicationDocument. It builds the printable text with
    /// CDocument.GetDocumentString for the preview's printer, and returns null after reporting any
    /// failure.
    /// </summary>
    static public StringBuilder PrintCallBack(object pData)
    {
        string s;
        StringBuilder pSb;

        try
        {
            StringBuilder pSbTemp;
            CCommunicationDocument pCommunication;
            object[] pDataAsArray = pData as object[];

            pCommunication = pDataAsArray[0] as CCommunicationDocument;

            pSbTemp = new StringBuilder();
            CDocument.GetDocumentString(pCommunication, null, CWndPrintPreview.Instance.GetPrinter(), pSbTemp);
            pSb = pSbTemp;

            return (pSb);
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }

        return (null);
    }

    /// <summary>
    /// Toolbar buttons are shared by all pages, so a press is acted on only when this page has a
    /// parent and is that parent's selected page. The sender is matched by reference to the named
    /// buttons, and base.OnSubmit runs afterwards for every press that reaches this page.
    /// </summary>
    public override void OnSubmit(object a, EventArgs b)
    {
        string s;

        try
        {
            if (m_pParent == null) return;
            if (m_pParent.SelectedPage != this) return;

            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Add"]) this.Add();
            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"]) this.Delete();
            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Print"]) this.PrintDocument();
            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Update"]) this.Update();
            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Book"]) this.Book();

            base.OnSubmit(a, b);
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }

        return;
    }

    public void OnValueChanged(object a, EventArgs b)
    {
        string s;

        try
        {
            // A new company refills the office list first, so the grid is then loaded with the
            // office value that list ends up with.
            if (a == m_pCompany)
            {
                InitializeOffices();
                InitializeDataGrid();
                return;
            }
   
            // A new office refills the storage list before the grid is reloaded, in the same way.
            if (a == m_pOffice)
            {
                InitializeStorages();
                InitializeDataGrid();
                return;
            }

            if (a == m_pStorage)
            {
                InitializeDataGrid();
                return;
            }
            
            // Date changes only reload the grid.
            if (a == m_pFromDate)
            {
                InitializeDataGrid();
                return;
            }

            if (a == m_pToDate)
            {
                InitializeDataGrid();
                return;
            }
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }

        return;
    }

    public void OnKeyDown(object a, KeyEventArgs b)
    {
        string s;

        try
        {
            // Skips keys another handler has already taken; setting Handled below does the same
            // for later handlers.
            if (b.Handled == true) return;
            if (m_pParent == null) return;
            if (m_pParent.SelectedPage != this) return;

            switch (b.KeyCode)
            {
                case (Keys.F1):
                {
                    // Each key acts only while its toolbar button is visible, so the keys follow
                    // what InitializeButtons showed.
                    if (((CToolbarButton)(CWndManager.Instance.m_pToolbarButtons.Controls["Add"])).Visible == true)
                    {
                        Add();
                        b.Handled = true;
                    }
                    break;
                }
                case (Keys.F2):
                {
                    if (((CToolbarButton)(CWndManager.Instance.m_pToolbarButtons.Controls["Update"])).Visible == true)
                    {
                        Update();
                        b.Handled = true;
                    }
                    break;
                }
                case (Keys.F12):
                {
                    if (((CToolbarButton)(CWndManager.Instance.m_pToolbarButtons.Controls["Book"])).Visible == true)
                    {
                        Book();
                        b.Handled = true;
                    }
                    break;
                }
            }
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }

        return;
    }

    public void OnDoubleClick(object a, EventArgs b)
    {
        string s;

        try
        {
            // Reacts only to double clicks on the grid; PrintDocument reports an error when no row
            // is current.
            if (a == m_pDataGrid)
            {
                this.PrintDocument();
                return;
            }
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }

        return;
    }

    protected override void Dispose(bool bDisposing)
    {
        string s;

        try
        {
            // Cleanup runs only on explicit disposal, and base.Dispose in the finally block runs
            // even when Cleanup throws.
            if (bDisposing == true)
            {
                Cleanup();
            }
        }
        catch (Exception e)
        {
            s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
        }
        finally
        {
            base.Dispose(bDisposing);
        }

        return;
    }
} /* class CPageDiscards */
