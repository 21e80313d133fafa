/*
 * Lists stock transfer documents (GetDocuments with iType 10) in a read-only grid, filtered by
 * company, office, source storage and a date range. From the grid the user can add, change, book,
 * delete and print a transfer and start a goods receipt from it. InitializePage fills the three
 * filter lists from the server in the order company, office, storage, since each list is narrowed
 * by the choice above it, and then reads the grid; OnValueChanged repeats the same cascade from
 * whichever filter changed. Toolbar buttons and context-menu items arrive at OnSubmit, and F1, F2
 * and F12 arrive at OnKeyDown through the window manager's KeyDown; both act only while this page
 * is the selected one. One page object is shared through Instance.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.IO.Ports;
using System.Diagnostics;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Collections;

internal partial class CPageShifts : CPage
{
    /// <summary>
    /// The one page object, set by the first constructor that runs and handed out by Instance.
    /// </summary>
    public static CPageShifts m_pInstance;

    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
    public CComboBox m_pCompany;
    public CComboBox m_pOffice;
    public CComboBox m_pStorage;
    public CDateTimePicker m_pFromDate;
    public CDateTimePicker m_pToDate;

    /// <summary>
    /// Maps a storage id to its title for every storage the server returned, not only those offered
    /// in the storage list. It is rebuilt by each InitializeStorages and shared by the source and
    /// target storage columns.
    /// </summary>
    public Hashtable m_pStorages;

    /// <summary>
    /// Context menu of the whole page. It holds the goods-receipt action and the Display submenu;
    /// OnOpening sets the state of both each time the menu opens.
    /// </summary>
    public ContextMenuStrip m_pMenu;

    /// <summary>
    /// Builds the page on first use and returns the same object afterwards. A construction error is
    /// reported through CDebug, and the getter then returns whatever m_pInstance holds, which may
    /// still be null.
    /// </summary>
    public static CPageShifts Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null) m_pInstance = new CPageShifts();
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
    /// Builds the filter panel, the context menu, the grid columns and the shortcut bar once.
    /// Filter lists and rows are filled later by InitializePage.
    /// </summary>
    public CPageShifts()
    {
        bool bReturn = false;
        try
        {
            // A second construction leaves at once, so the KeyDown subscription and the columns
            // exist only once.
            if (m_pInstance != null)
            {
                bReturn = true;
                return;
            }
            m_pInstance = this;

            BackColor = Color.White;
            Text = CTranslator.Translate("PageShifts_" + "4BBF1D9B", "Premik");

            // The window manager raises KeyDown for every page, which is why OnKeyDown first
            // checks that this page is the selected one.
            CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

            m_pLayout = new CPanel();
            // A 240px left column holds five labelled 22px rows for the filters, and the grid
            // fills the rest of the width.
            m_pLayout.Initialize
            (
                "<table>" +
                    "<tr height=\"*\">" +
                        "<td width=\"240px\">" +
                            "<table>" +
                                "<tr height=\"22px\">" +
                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageShifts_" + "COMPANY", "Podjetje")) + "</td>" +
                                    "<td width=\"140px\" id=\"pCompany\"></td>" +
                                "</tr>" +
                                "<tr height=\"22px\">" +
                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageShifts_" + "OFFICE", "Poslovalnica")) + "</td>" +
                                    "<td width=\"140px\" id=\"pOffice\"></td>" +
                                "</tr>" +
                                "<tr height=\"22px\">" +
                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageShifts_" + "STORAGE", "Skladišče")) + "</td>" +
                                    "<td width=\"140px\" id=\"pStorage\"></td>" +
                                "</tr>" +
                                "<tr height=\"22px\">" +
                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageShifts_" + "DATEFROM", "Datum od")) + "</td>" +
                                    "<td width=\"140px\" id=\"pFromDate\"></td>" +
                                "</tr>" +
                                "<tr height=\"22px\">" +
                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageShifts_" + "DATETO", "Datum do")) + "</td>" +
                                    "<td width=\"140px\" id=\"pToDate\"></td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                        "<td width=\"*\" id=\"pDataGrid\" valign=\"top\"></td>" +
                    "</tr>" +
                "</table>"
            );
            Controls.Add(m_pLayout);

            m_pMenu = new ContextMenuStrip();
            m_pMenu.Opening += new System.ComponentModel.CancelEventHandler(OnOpening);

            CToolStripMenuItem pCreateAcceptance;
            pCreateAcceptance = new CToolStripMenuItem();
            pCreateAcceptance.Name = "CreateAcceptance";
            pCreateAcceptance.Text = CTranslator.Translate("PageShifts_" + "4E00A8D0", "Kreiraj prevzemni list");
            // The menu items also go to OnSubmit, which tells them from the toolbar buttons by
            // the sender.
            pCreateAcceptance.Submit += new MenuEventHandler(OnSubmit);
            m_pMenu.Items.Add(pCreateAcceptance);

            CToolStripMenuItem pDisplay;
            pDisplay = new CToolStripMenuItem();
            pDisplay.Name = "Display";
            pDisplay.Text = CTranslator.Translate("PageShifts_" + "539834F8", "Prikazuj");
            // The Display item has no Submit handler of its own; it only carries the toggle for
            // the receipt column.
            m_pMenu.Items.Add(pDisplay);

            CToolStripMenuItem pDisplayTargetAcceptance;
            pDisplayTargetAcceptance = new CToolStripMenuItem();
            pDisplayTargetAcceptance.Name = "DisplayTargetAcceptance";
            pDisplayTargetAcceptance.Text = CTranslator.Translate("PageShifts_" + "53F2042A", "Prevzemni list na ciljni poslovalnici");
            pDisplayTargetAcceptance.Submit += new MenuEventHandler(OnSubmit);
            (m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems.Add(pDisplayTargetAcceptance);

            // Set on the page itself, so a right-click anywhere on it opens this menu.
            ContextMenuStrip = m_pMenu;

            m_pDataGrid = new CDataGridView();
            // Rows come only from InitializeDataGrid. The grid cannot be edited in place; changes
            // go through the dialogs.
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            m_pDataGrid.ReadOnly = true;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // The first three columns are hidden. iComputer and iSequence together identify a
            // document and are what every action sends to the server or dialogs; pXmlDocument
            // keeps the whole Document element of the row.
            CDataGridViewTextBoxColumn pComputerColumn = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(Int32), null);
            pComputerColumn.Visible = false;
            m_pDataGrid.Columns.Add(pComputerColumn);

            CDataGridViewTextBoxColumn pSequenceColumn = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(Int32), null);
            pSequenceColumn.Visible = false;
            m_pDataGrid.Columns.Add(pSequenceColumn);

            CDataGridViewTextBoxColumn pXmlDocumentColumn = new CDataGridViewTextBoxColumn("pXmlDocument", "pXmlDocument", typeof(object), null);
            pXmlDocumentColumn.Visible = false;
            m_pDataGrid.Columns.Add(pXmlDocumentColumn);

            CDataGridViewTextBoxColumn pDocumentColumn = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageShifts_" + "4BBF25B4", "Premik"), typeof(string), null);
            pDocumentColumn.m_bMarked = true;
            pDocumentColumn.Width = 120;
            m_pDataGrid.Columns.Add(pDocumentColumn);

            // Dates show as day.month.year. The time is kept in the cell but not shown.
            CDataGridViewTextBoxColumn pDateColumn = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageShifts_" + "DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
            m_pDataGrid.Columns.Add(pDateColumn);

            // Declared as string because it shows the title from the row's nested Company element,
            // which the request asks for with bExtendCompany.
            CDataGridViewTextBoxColumn pCompanyColumn = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageShifts_" + "4E0497BE", "Podjetje"), typeof(string), null);
            pCompanyColumn.Width = 120;
            m_pDataGrid.Columns.Add(pCompanyColumn);

            // Holds the office id; the column shows the office title through the m_pTranslates
            // table that InitializeOffices sets.
            CDataGridViewTextBoxColumn pOfficeColumn = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageShifts_" + "4E0497C1", "Izvorna poslovalnica"), typeof(Int32), null);
            pOfficeColumn.Width = 180;
            m_pDataGrid.Columns.Add(pOfficeColumn);

            CDataGridViewTextBoxColumn pStorageColumn = new CDataGridViewTextBoxColumn("iStorage", CTranslator.Translate("PageShifts_" + "4EBBA157", "Izvorno skladišče"), typeof(Int32), null);
            pStorageColumn.Width = 100;
            m_pDataGrid.Columns.Add(pStorageColumn);

            CDataGridViewTextBoxColumn pTargetOfficeColumn = new CDataGridViewTextBoxColumn("iTargetOffice", CTranslator.Translate("PageShifts_" + "4EBBA178", "Ciljna poslovalnica"), typeof(Int32), null);
            pTargetOfficeColumn.Width = 180;
            m_pDataGrid.Columns.Add(pTargetOfficeColumn);

            // The target storage id is kept twice. This hidden column holds the raw value that
            // OnOpening tests for null. The visible sTargetStorage column shows the same id
            // through the storage title table.
            CDataGridViewTextBoxColumn pTargetStorageValueColumn = new CDataGridViewTextBoxColumn("iTargetStorage", "iTargetStorage", typeof(Int32), null);
            pTargetStorageValueColumn.Visible = false;
            m_pDataGrid.Columns.Add(pTargetStorageValueColumn);

            CDataGridViewTextBoxColumn pTargetStorageColumn = new CDataGridViewTextBoxColumn("sTargetStorage", CTranslator.Translate("PageShifts_" + "4EBBA18B", "Ciljno skladišče"), typeof(Int32), null);
            pTargetStorageColumn.Width = 100;
            m_pDataGrid.Columns.Add(pTargetStorageColumn);

            CDataGridViewTextBoxColumn pTargetAcceptanceColumn = new CDataGridViewTextBoxColumn("sTargetAcceptance", CTranslator.Translate("PageShifts_" + "53F204B8", "Prevzemni list na ciljni poslovalnici"), typeof(string), null);
            pTargetAcceptanceColumn.Width = 140;
            m_pDataGrid.Columns.Add(pTargetAcceptanceColumn);

            // Booked rows carry true here. Update, Book, Delete and OnOpening all test it with
            // true.Equals, which also treats an empty cell as not booked.
            CDataGridViewCheckBoxColumn pBookedColumn = new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageShifts_" + "4BBF27F3", "Knjiženo"));
            pBookedColumn.Width = 70;
            m_pDataGrid.Columns.Add(pBookedColumn);

            m_pCompany = new CComboBox();
            m_pLayout["pCompany"].Controls.Add(m_pCompany);
            m_pCompany.ValueChanged += new EventHandler(OnValueChanged);

            m_pOffice = new CComboBox();
            m_pLayout["pOffice"].Controls.Add(m_pOffice);
            m_pOffice.ValueChanged += new EventHandler(OnValueChanged);

            m_pStorage = new CComboBox();
            m_pLayout["pStorage"].Controls.Add(m_pStorage);
            m_pStorage.ValueChanged += new EventHandler(OnValueChanged);

            m_pFromDate = new CDateTimePicker();
            m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
            // The default range is the current month. It starts on day 1 at 00:00:00 and ends on
            // the last day at 23:59:59, for example day 30 in a 30-day month, so documents created
            // late on the last day still fall inside.
            m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
            m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);

            m_pToDate = new CDateTimePicker();
            m_pLayout["pToDate"].Controls.Add(m_pToDate);
            m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
            m_pToDate.ValueChanged += new EventHandler(OnValueChanged);

            // Only labels for the keys; pressing F1, F2 or F12 is handled by OnKeyDown, not by
            // these buttons.
            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
            // Handed to the base page through m_pShortcutsContainer.
            m_pShortcutsContainer = pShortcutsContainer;

            FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
            pShortcuts.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);

            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F1, CTranslator.Translate("PageShifts_" + "ADDLOWER", "dodaj"));
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F2, CTranslator.Translate("PageShifts_" + "UPDATELOWER", "popravi"));
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F12, CTranslator.Translate("PageShifts_" + "BOOKLOWER", "knjiži"));

            bReturn = true;
            return;
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
            bReturn = true;
            return;
        }
        finally
        {
            if (!bReturn) Dispose(true);
        }
    }

    /// <summary>
    /// Events are off while the three lists are filled, so the cascade in OnValueChanged does not
    /// run for each list. The grid is then read once at the end with the final filter values.
    /// </summary>
    public override void InitializePage()
    {
        try
        {
            m_pCompany.m_bEventsDisabled = true;
            m_pOffice.m_bEventsDisabled = true;
            m_pStorage.m_bEventsDisabled = true;
            m_pFromDate.m_bEventsDisabled = true;
            m_pToDate.m_bEventsDisabled = true;

            // Order matters: offices are filtered by the company already chosen, and storages by
            // the office.
            InitializeCompanies();
            InitializeOffices();
            InitializeStorages();

            m_pCompany.m_bEventsDisabled = false;
            m_pOffice.m_bEventsDisabled = false;
            m_pStorage.m_bEventsDisabled = false;
            m_pFromDate.m_bEventsDisabled = false;
            m_pToDate.m_bEventsDisabled = false;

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
    /// Shows Add, Print and Update on the shared toolbar on top of what the base page shows;
    /// OnSubmit tells the buttons apart by sender.
    /// </summary>
    public override void InitializeButtons()
    {
        try
        {
            base.InitializeButtons();
            CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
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
    /// The rows (sElement) a one-command request (sCommand) answers, filtered by sAttribute = pValue
    /// when given; none when the request failed (Send has reported it).
    /// </summary>
    private System.Collections.Generic.List<System.Xml.XmlElement> Get(string sCommand, string sElement, string sAttribute, object pValue)
    {
        // The list starts empty and stays empty when the reply is missing, so callers can loop
        // over it without a null check.
        System.Collections.Generic.List<System.Xml.XmlElement> aRows = new System.Collections.Generic.List<System.Xml.XmlElement>();
        CCommunicationDocument pRequest = new CCommunicationDocument();
        // The request is a Packet with a single command element, for example GetDocuments carrying
        // iType="2".
        pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
        if (sAttribute != null) pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
        CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        if (pReply == null) return aRows;
        // Only direct children of Packet with the given name are kept; other nodes and elements
        // are skipped.
        foreach (System.Xml.XmlNode pNode in pReply["Packet"].ChildNodes)
            if (pNode is System.Xml.XmlElement && pNode.Name == sElement) aRows.Add((System.Xml.XmlElement)pNode);
        return aRows;
    }

    /// <summary>
    /// The null item stands for every company; the chosen company is kept when it is still listed.
    /// </summary>
    public void InitializeCompanies()
    {
        try
        {
            // Kept so the choice survives the rebuild of the list.
            object pPrevious = m_pCompany.m_pValue;
            m_pCompany.Items.Clear();
            // Index 0 is always the item for all companies, with value null. InitializeDataGrid
            // sends that null as iCompany.
            m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageShifts_" + "ALLCOMPANIES", "Vsa podjetja")));
            foreach (System.Xml.XmlElement pCompany in Get("GetCompanies", "Company", null, null))
                m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), pCompany.GetAttribute("sTitle")));
            // Starting at index 0 makes "all" the choice when nothing was chosen before.
            m_pCompany.SelectedIndex = 0;
            if (pPrevious != null) m_pCompany.m_pValue = pPrevious;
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
    /// Offices are offered only within the chosen company. The titles of all offices also name the
    /// source and target office columns of the grid.
    /// </summary>
    public void InitializeOffices()
    {
        try
        {
            object pPrevious = m_pOffice.m_pValue;
            // The current event state is saved and restored. Called from InitializePage, events
            // stay off; called from OnValueChanged, they come back on without clearing the list
            // first raising a value change that would start the cascade again.
            bool bEventsDisabled = m_pOffice.m_bEventsDisabled;
            m_pOffice.m_bEventsDisabled = true;
            m_pOffice.Items.Clear();
            m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageShifts_" + "ALLOFFICES", "Vse poslovalnice")));
            Hashtable pOffices = new Hashtable();
            foreach (System.Xml.XmlElement pOffice in Get("GetOffices", "Office", null, null))
            {
                object iOffice = CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice"));
                pOffices[iOffice] = pOffice.GetAttribute("sTitle");
                // With "all companies" chosen the value is null, so no office is offered and only
                // the all item is left. For example, choosing company 2 lists only the offices
                // whose iCompany is 2.
                if (m_pCompany.m_pValue != null && m_pCompany.m_pValue.Equals(CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iCompany"))))
                    m_pOffice.Items.Add(new CComboBoxItem(iOffice, pOffice.GetAttribute("sTitle")));
            }
            (m_pDataGrid.Columns["iOffice"] as CDataGridViewTextBoxColumn).m_pTranslates = pOffices;
            (m_pDataGrid.Columns["iTargetOffice"] as CDataGridViewTextBoxColumn).m_pTranslates = pOffices;
            m_pOffice.SelectedIndex = 0;
            if (pPrevious != null) m_pOffice.m_pValue = pPrevious;
            m_pOffice.m_bEventsDisabled = bEventsDisabled;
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
    /// Storages are offered only within the chosen office; m_pStorages keeps the titles of all
    /// storages for the source and target storage columns of the grid.
    /// </summary>
    public void InitializeStorages()
    {
        try
        {
            object pPrevious = m_pStorage.m_pValue;
            // Same event handling as in InitializeOffices, so rebuilding the list does not trigger
            // OnValueChanged.
            bool bEventsDisabled = m_pStorage.m_bEventsDisabled;
            m_pStorage.m_bEventsDisabled = true;
            m_pStorage.Items.Clear();
            m_pStorage.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageShifts_" + "ALLSTORAGES", "Vsa skladišča")));
            m_pStorages = new Hashtable();
            foreach (System.Xml.XmlElement pStorage in Get("GetStorages", "Storage", null, null))
            {
                object iStorage = CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iStorage"));
                m_pStorages[iStorage] = pStorage.GetAttribute("sTitle");
                // A storage is offered only when a specific office is chosen and the storage's
                // iOffice matches it; with "all offices" chosen only the all item remains.
                if (m_pOffice.m_pValue != null && m_pOffice.m_pValue.Equals(CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iOffice"))))
                    m_pStorage.Items.Add(new CComboBoxItem(iStorage, pStorage.GetAttribute("sTitle")));
            }
            (m_pDataGrid.Columns["iStorage"] as CDataGridViewTextBoxColumn).m_pTranslates = m_pStorages;
            (m_pDataGrid.Columns["sTargetStorage"] as CDataGridViewTextBoxColumn).m_pTranslates = m_pStorages;
            m_pStorage.SelectedIndex = 0;
            if (pPrevious != null) m_pStorage.m_pValue = pPrevious;
            m_pStorage.m_bEventsDisabled = bEventsDisabled;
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
    /// Fills the grid with the transfers (GetDocuments iType 10) of the chosen company, office and
    /// source storage created between the two dates. While the target acceptance column is shown,
    /// each transfer gets the number of the goods receipt made from it (the receipt, iType 2, names
    /// the transfer in its iSourceComputer/iSourceSequence).
    /// </summary>
    public void InitializeDataGrid()
    {
        try
        {
            // Cleared first, so a failed request leaves an empty grid rather than rows from the
            // previous filter.
            m_pDataGrid.Rows.Clear();

            CCommunicationDocument pRequest = new CCommunicationDocument();
            System.Xml.XmlElement pGetDocuments = pRequest.CreateElement("GetDocuments");
            pRequest["Packet"].AppendChild(pGetDocuments);
            // Asks for transfer documents only. A filter left on its all item passes null for its
            // attribute.
            pGetDocuments.SetAttribute("iType", CXml.ObjToXml(10));
            pGetDocuments.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
            pGetDocuments.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
            pGetDocuments.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
            pGetDocuments.SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value));
            pGetDocuments.SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value));
            // Asks the server to include the Company element in each Document; the company column
            // reads its title from there.
            pGetDocuments.SetAttribute("bExtendCompany", CXml.ObjToXml(true));
            CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            if (pResult == null) return;

            Hashtable pAcceptances = new Hashtable();
            // The receipts are requested only while the column is visible, which saves one extra
            // request per refresh when it is hidden.
            if (m_pDataGrid.Columns["sTargetAcceptance"].Visible)
            {
                // Asks for all receipts without the company, office or date filters. Any receipt
                // made from a listed transfer is found, whatever its own office or date.
                foreach (System.Xml.XmlElement pAcceptance in Get("GetDocuments", "Document", "iType", 2))
                    if (pAcceptance.GetAttribute("iSourceComputer") != "" && pAcceptance.GetAttribute("iSourceSequence") != "")
                        pAcceptances[CXml.XmlToObj(typeof(int), pAcceptance.GetAttribute("iSourceComputer")) + "/" + CXml.XmlToObj(typeof(int), pAcceptance.GetAttribute("iSourceSequence"))] = pAcceptance.GetAttribute("sDocument");
            }

            foreach (System.Xml.XmlNode pNode in pResult["Packet"].ChildNodes)
            {
                System.Xml.XmlElement pDocument = pNode as System.Xml.XmlElement;
                // Elements other than Document and non-element nodes in the reply are ignored.
                if (pDocument == null || pDocument.Name != "Document") continue;

                object iComputer = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer"));
                object iSequence = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence"));
                object iTargetStorage = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iTargetStorage"));
                // Values are given by position and must follow the column order set in the
                // constructor: three hidden key columns, document number, date, company title,
                // office, storage, target office, target storage twice, receipt number, booked.
                m_pDataGrid.Rows.Add(
                    iComputer,
                    iSequence,
                    pDocument,
                    pDocument.GetAttribute("sDocument"),
                    CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")),
                    pDocument["Company"] == null ? null : pDocument["Company"].GetAttribute("sTitle"),
                    CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iOffice")),
                    CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iStorage")),
                    CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iTargetOffice")),
                    iTargetStorage,
                    iTargetStorage,
                    pAcceptances[iComputer + "/" + iSequence],
                    pDocument.GetAttribute("bBooked") != "" && (bool)CXml.XmlToObj(typeof(bool), pDocument.GetAttribute("bBooked")));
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
    /// Puts the current cell on the row of the transfer iComputer/iSequence, if the grid shows it.
    /// </summary>
    public void SelectDocument(object iComputer, object iSequence)
    {
        try
        {
            // Nothing to look for when the dialog did not return ids.
            if (iComputer == null || iSequence == null) return;
            foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
            {
                // Equals on the boxed values needs the same type on both sides; the grid cells
                // hold int from XmlToObj.
                if (iComputer.Equals(pRow.Cells["iComputer"].Value) && iSequence.Equals(pRow.Cells["iSequence"].Value))
                {
                    // The visible document-number cell is chosen because a hidden cell such as
                    // iComputer cannot be made the current cell in a DataGridView.
                    m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
                    break;
                }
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
    /// Opens the transfer dialog for a new transfer; the grid is read again when it is saved.
    /// </summary>
    public void Add()
    {
        try
        {
            // Clearing both ids makes the dialog work on a new transfer rather than the last one
            // it showed.
            CWndAddShift.Instance.m_iComputer = null;
            CWndAddShift.Instance.m_iSequence = null;
            if (CWndAddShift.Instance.ShowDialog() == DialogResult.OK)
            {
                InitializeDataGrid();
                // After OK the dialog's id fields are read back, so the row of the transfer just
                // saved becomes current.
                SelectDocument(CWndAddShift.Instance.m_iComputer, CWndAddShift.Instance.m_iSequence);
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
    /// Opens the current transfer in the transfer dialog. A booked transfer has moved its goods
    /// and can no longer be changed.
    /// </summary>
    public new void Update()
    {
        try
        {
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageShifts_" + "NOTSELECTED", "Premik ni izbran."), CDebug.Error);
                return;
            }
            // Checked before the dialog opens, so a booked transfer is refused without a round
            // trip.
            if (true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
            {
                CDebug.Show(CTranslator.Translate("PageShifts_" + "BOOKEDNOUPDATE", "Premik je knjižen, zato ga ni mogoče popravljati."), CDebug.Error);
                return;
            }
            // Taken before the dialog opens, because InitializeDataGrid clears the rows and with
            // them CurrentRow.
            object iComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
            object iSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value;

            // The boxed int from the cell is passed on as is; an empty cell gives null.
            CWndAddShift.Instance.m_iComputer = iComputer as ValueType;
            CWndAddShift.Instance.m_iSequence = iSequence as ValueType;
            if (CWndAddShift.Instance.ShowDialog() == DialogResult.OK)
            {
                InitializeDataGrid();
                SelectDocument(iComputer, iSequence);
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
    /// "Kreiraj prevzemni list": the goods receipt at the target is made from the current booked
    /// transfer (CWndAddAcceptance loads its items and target through ImportDocument).
    /// </summary>
    public void CreateAcceptance()
    {
        try
        {
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageShifts_" + "NOTSELECTED", "Premik ni izbran."), CDebug.Error);
                return;
            }
            // The new receipt gets no ids of its own yet. Only the source transfer is given, by
            // its computer and sequence ids.
            CWndAddAcceptance.Instance.m_iComputer = null;
            CWndAddAcceptance.Instance.m_iSequence = null;
            CWndAddAcceptance.Instance.m_iSourceComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value as ValueType;
            CWndAddAcceptance.Instance.m_iSourceSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value as ValueType;
            // After the receipt is saved the grid is read again, so its number can show in the
            // receipt column; the current row is not put back.
            if (CWndAddAcceptance.Instance.ShowDialog() == DialogResult.OK) InitializeDataGrid();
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
    /// Books the current transfer after the user confirms (BookDocument): its goods go out of the
    /// source storage. A booked transfer can't be booked again.
    /// </summary>
    public void Book()
    {
        try
        {
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageShifts_" + "NOTSELECTED", "Premik ni izbran."), CDebug.Error);
                return;
            }
            if (true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
            {
                CDebug.Show(CTranslator.Translate("PageShifts_" + "ALREADYBOOKED", "Premik je že knjižen."), CDebug.Error);
                return;
            }
            // The default answer passed is false, so the transfer is booked only on an explicit
            // yes.
            if (CDebug.Question(CTranslator.Translate("PageShifts_" + "BOOKQUESTION", "Ali želite knjižiti premik?"), CDebug.Warning, false) == false) return;

            // Kept before the reload, which clears the grid and CurrentRow, so the same transfer
            // can be selected again afterwards.
            object iComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
            object iSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value;

            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("BookDocument"));
            pRequest["Packet"]["BookDocument"].SetAttribute("iComputer", CXml.ObjToXml(iComputer));
            pRequest["Packet"]["BookDocument"].SetAttribute("iSequence", CXml.ObjToXml(iSequence));
            CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has already reported a refusal; the grid is read again either way.
            InitializeDataGrid();
            SelectDocument(iComputer, iSequence);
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
    /// Shows the current transfer in the print preview, which builds its text through PrintCallBack
    /// for the printer chosen there.
    /// </summary>
    public void PrintDocument()
    {
        try
        {
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageShifts_" + "NOTSELECTED", "Premik ni izbran."), CDebug.Error);
                return;
            }
            // The document is fetched again by its ids instead of using the pXmlDocument cell, so
            // the preview gets the full document as the server holds it now.
            CCommunicationDocument pDocument = CDocument.GetDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value);
            // A null result ends the call with no further message here.
            if (pDocument == null) return;
            if (pDocument["Packet"]["Document"] == null)
            {
                CDebug.Show(CTranslator.Translate("Document_NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);
                return;
            }

            // The preview title is the page title plus the document number; Trim drops the
            // trailing space when the document has no number.
            CCommon.SetPrintPreviewDefaults(null, 1, null, (Text + " " + pDocument["Packet"]["Document"].GetAttribute("sDocument")).Trim());
            // The callback data is an object[] whose first item is the fetched document;
            // PrintCallBack reads it back from index 0.
            CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintCallBack), new object[] { pDocument });
            CWndPrintPreview.Instance.ShowDialog();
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
    /// A goods receipt can be made only from a booked transfer that has a target storage.
    /// </summary>
    public void OnOpening(object pSender, System.ComponentModel.CancelEventArgs pEventArgs)
    {
        try
        {
            DataGridViewRow pRow = m_pDataGrid.CurrentRow;
            // Checked each time the menu opens, from the current row. An unbooked transfer, a
            // transfer with an empty target storage, or no current row leaves the item greyed out.
            m_pMenu.Items["CreateAcceptance"].Enabled = pRow != null && true.Equals(pRow.Cells["bBooked"].Value) && pRow.Cells["iTargetStorage"].Value != null;
            ((m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems["DisplayTargetAcceptance"] as CToolStripMenuItem).Checked = m_pDataGrid.Columns["sTargetAcceptance"].Visible;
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
    /// Deletes the current transfer, with its items, after the user confirms. A booked transfer
    /// has moved its goods and stays.
    /// </summary>
    public void Delete()
    {
        try
        {
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageShifts_" + "NOTSELECTED", "Premik ni izbran."), CDebug.Error);
                return;
            }
            if (true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
            {
                CDebug.Show(CTranslator.Translate("PageShifts_" + "BOOKEDNODELETE", "Premik je knjižen, zato ga ni mogoče izbrisati."), CDebug.Error);
                return;
            }
            if (CDebug.Question(CTranslator.Translate("PageShifts_" + "DELETEQUESTION", "Ali ste prepričani, da želite izbrisati premik?"), CDebug.Warning, false) == false) return;

            // The delete request is made by CWndAddShift's static DeleteDocument, using the row's
            // two ids.
            CWndAddShift.DeleteDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value);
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
    /// Static and called by the print preview with the data given to SetCallBack. It builds the
    /// print text for whatever printer the preview has chosen at that moment.
    /// </summary>
    public static StringBuilder PrintCallBack(object pData)
    {
        try
        {
            object[] pData2 = pData as object[];
            CCommunicationDocument pDocument = pData2[0] as CCommunicationDocument;
            StringBuilder pCommand = new StringBuilder();
            // The text is written into pCommand, which is handed back to the preview.
            CDocument.GetDocumentString(pDocument, null, CWndPrintPreview.Instance.GetPrinter(), pCommand);
            return pCommand;
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

        // Reached only after an error; the preview then gets null instead of text.
        return null;
    }

    public override void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        try
        {
            // The toolbar is shared by all pages and reaches every page's OnSubmit, so only the
            // page on show acts.
            if (m_pParent == null || m_pParent.SelectedPage != this) return;

            // Each sender matches at most one of these tests, so a click runs one action. Delete
            // has a test here although InitializeButtons does not show a Delete button.
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"]) Add();
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"]) Delete();
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"]) PrintDocument();
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"]) Update();
            if (pSender == m_pMenu.Items["CreateAcceptance"]) CreateAcceptance();

            // Prikazuj: the receipt column is shown or hidden; while shown, the grid reads the
            // receipts made from the transfers.
            CToolStripMenuItem pDisplayTargetAcceptance = (m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems["DisplayTargetAcceptance"] as CToolStripMenuItem;
            if (pSender == pDisplayTargetAcceptance)
            {
                // Toggled before the reload, so InitializeDataGrid sees the new visibility and
                // reads receipts only when the column is now shown.
                m_pDataGrid.Columns["sTargetAcceptance"].Visible = !m_pDataGrid.Columns["sTargetAcceptance"].Visible;
                pDisplayTargetAcceptance.Checked = m_pDataGrid.Columns["sTargetAcceptance"].Visible;
                InitializeDataGrid();
            }

            // Called for every sender after this page's own actions.
            base.OnSubmit(pSender, pEventArgs);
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

    public void OnValueChanged(object pSender, EventArgs pEventArgs)
    {
        try
        {
            // The cascade follows the filter hierarchy. A new company rebuilds offices, then
            // storages, then the grid. A new office rebuilds storages and the grid. Storage or
            // date changes only reread the grid. Storages come after offices because they are
            // filtered by the office value.
            if (pSender == m_pCompany)
            {
                InitializeOffices();
                InitializeStorages();
                InitializeDataGrid();
            }
            if (pSender == m_pOffice)
            {
                InitializeStorages();
                InitializeDataGrid();
            }
            if (pSender == m_pStorage)
            {
                InitializeDataGrid();
            }
            if (pSender == m_pFromDate)
            {
                InitializeDataGrid();
            }
            if (pSender == m_pToDate)
            {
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

    public void OnDoubleClick(object pSender, EventArgs pEventArgs)
    {
        try
        {
            // Double-clicking a row opens its print preview.
            if (pSender == m_pDataGrid) PrintDocument();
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

    public void OnKeyDown(object pSender, KeyEventArgs pEventArgs)
    {
        try
        {
            // A key already handled by another page or control is left alone, and so is any key
            // while another page is shown.
            if (pEventArgs.Handled || m_pParent == null || m_pParent.SelectedPage != this) return;

            // F1 adds, F2 changes and F12 books, matching the shortcut bar built in the
            // constructor. Other keys stay unhandled so other handlers still get them.
            switch (pEventArgs.KeyCode)
            {
                case Keys.F1:
                    Add();
                    pEventArgs.Handled = true;
                    break;
                case Keys.F2:
                    Update();
                    pEventArgs.Handled = true;
                    break;
                case Keys.F12:
                    Book();
                    pEventArgs.Handled = true;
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
    /// The page holds no resources of its own to free; both paths only pass on to the base class.
    /// </summary>
    protected override void Dispose(bool pManaged)
    {
        if (pManaged)
        {
            try
            {
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else base.Dispose(false);
    }
}
