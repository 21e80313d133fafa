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
    public static CPageShifts m_pInstance;

    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
    public CComboBox m_pCompany;
    public CComboBox m_pOffice;
    public CComboBox m_pStorage;
    public CDateTimePicker m_pFromDate;
    public CDateTimePicker m_pToDate;

    public Hashtable m_pStorages;

    public ContextMenuStrip m_pMenu;

    /// <summary>
    /// Created on first access. If construction fails, the error is reported and the caller gets
    /// whatever m_pInstance holds, which may be null.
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

    public CPageShifts()
    {
        bool bReturn = false;
        try
        {
            // A second construction returns an object with no layout, grid or handlers; the page
            // is meant to be obtained through Instance.
            if (m_pInstance != null)
            {
                bReturn = true;
                return;
            }
            // From here on Instance returns this object, even if a later step throws and is caught
            // below.
            m_pInstance = this;

            BackColor = Color.White;
            Text = CTranslator.Translate("PageShifts_" + "4BBF1D9B", "Premik");

            // Subscribed once for the life of the single page; OnKeyDown filters out keys meant
            // for other pages.
            CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

            m_pLayout = new CPanel();
            // The cell ids are the keys used below to place each control (m_pLayout["pCompany"]
            // and so on), so renaming one means renaming both. The filters take a fixed 240px
            // column and the grid fills the rest.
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
            // The menu items also go to OnSubmit; none of its toolbar comparisons match them, so
            // they reach only base.OnSubmit.
            pCreateAcceptance.Submit += new MenuEventHandler(OnSubmit);
            m_pMenu.Items.Add(pCreateAcceptance);

            CToolStripMenuItem pDisplay;
            pDisplay = new CToolStripMenuItem();
            // The drop-down item below is attached by looking up this Name, so the two must stay
            // equal. This item has no Submit handler; it only holds the submenu.
            pDisplay.Name = "Display";
            pDisplay.Text = CTranslator.Translate("PageShifts_" + "539834F8", "Prikazuj");
            m_pMenu.Items.Add(pDisplay);

            CToolStripMenuItem pDisplayTargetAcceptance;
            pDisplayTargetAcceptance = new CToolStripMenuItem();
            pDisplayTargetAcceptance.Name = "DisplayTargetAcceptance";
            pDisplayTargetAcceptance.Text = CTranslator.Translate("PageShifts_" + "53F2042A", "Prevzemni list na ciljni poslovalnici");
            pDisplayTargetAcceptance.Submit += new MenuEventHandler(OnSubmit);
            (m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems.Add(pDisplayTargetAcceptance);

            ContextMenuStrip = m_pMenu;

            m_pDataGrid = new CDataGridView();
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            m_pDataGrid.ReadOnly = true;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // Hidden columns keep per-row values on the grid without displaying them.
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

            // Shown as the day only; the time part of pCreated is not displayed.
            CDataGridViewTextBoxColumn pDateColumn = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageShifts_" + "DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
            m_pDataGrid.Columns.Add(pDateColumn);

            CDataGridViewTextBoxColumn pCompanyColumn = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageShifts_" + "4E0497BE", "Podjetje"), typeof(string), null);
            pCompanyColumn.Width = 120;
            m_pDataGrid.Columns.Add(pCompanyColumn);

            CDataGridViewTextBoxColumn pOfficeColumn = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageShifts_" + "4E0497C1", "Izvorna poslovalnica"), typeof(Int32), null);
            pOfficeColumn.Width = 180;
            m_pDataGrid.Columns.Add(pOfficeColumn);

            CDataGridViewTextBoxColumn pStorageColumn = new CDataGridViewTextBoxColumn("iStorage", CTranslator.Translate("PageShifts_" + "4EBBA157", "Izvorno skladišče"), typeof(Int32), null);
            pStorageColumn.Width = 100;
            m_pDataGrid.Columns.Add(pStorageColumn);

            CDataGridViewTextBoxColumn pTargetOfficeColumn = new CDataGridViewTextBoxColumn("iTargetOffice", CTranslator.Translate("PageShifts_" + "4EBBA178", "Ciljna poslovalnica"), typeof(Int32), null);
            pTargetOfficeColumn.Width = 180;
            m_pDataGrid.Columns.Add(pTargetOfficeColumn);

            CDataGridViewTextBoxColumn pTargetStorageValueColumn = new CDataGridViewTextBoxColumn("iTargetStorage", "iTargetStorage", typeof(Int32), null);
            pTargetStorageValueColumn.Visible = false;
            m_pDataGrid.Columns.Add(pTargetStorageValueColumn);

            CDataGridViewTextBoxColumn pTargetStorageColumn = new CDataGridViewTextBoxColumn("sTargetStorage", CTranslator.Translate("PageShifts_" + "4EBBA18B", "Ciljno skladišče"), typeof(Int32), null);
            pTargetStorageColumn.Width = 100;
            m_pDataGrid.Columns.Add(pTargetStorageColumn);

            CDataGridViewTextBoxColumn pTargetAcceptanceColumn = new CDataGridViewTextBoxColumn("sTargetAcceptance", CTranslator.Translate("PageShifts_" + "53F204B8", "Prevzemni list na ciljni poslovalnici"), typeof(string), null);
            pTargetAcceptanceColumn.Width = 140;
            m_pDataGrid.Columns.Add(pTargetAcceptanceColumn);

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
            // First day of the current month at 00:00:00.
            m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
            m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);

            m_pToDate = new CDateTimePicker();
            m_pLayout["pToDate"].Controls.Add(m_pToDate);
            // Last day of the current month at 23:59:59, so the whole final day is included.
            // DaysInMonth gives 29 for February in a leap year and 28 otherwise.
            m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
            m_pToDate.ValueChanged += new EventHandler(OnValueChanged);

            // The container is handed to the base page through m_pShortcutsContainer. The labelled
            // keys match the cases in OnKeyDown: F1 add, F2 update, F12 book.
            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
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
    /// Events are switched off while the three lists are filled, so filling them does not run
    /// OnValueChanged. That handler would reload the dependent lists and query the grid once per
    /// list. The grid is loaded a single time, after events are back on.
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

            // Same order as the cascade in OnValueChanged: offices are reloaded when the company
            // changes, and storages when the office changes.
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
    /// Shows Add, Print and Update in the toolbar. OnSubmit still checks for Delete, but this
    /// method does not show that button.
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

    public void Delete()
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
    /// Builds the printer command text for one document. pData must be an object array whose first
    /// element is a CCommunicationDocument, and the printer is the one currently chosen in the
    /// print preview window. Any failure, including an argument of the wrong shape, is reported and
    /// null is returned.
    /// </summary>
    public static StringBuilder PrintCallBack(object pData)
    {
        try
        {
            object[] pData2 = pData as object[];
            CCommunicationDocument pDocument = pData2[0] as CCommunicationDocument;
            StringBuilder pCommand = new StringBuilder();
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

        return null;
    }

    /// <summary>
    /// The toolbar buttons belong to CWndManager and are shared by every page, so clicks are
    /// ignored unless this page is the selected one. The comparisons below are independent, and
    /// base.OnSubmit always runs afterwards.
    /// </summary>
    public override void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (m_pParent == null || m_pParent.SelectedPage != this) return;

            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"]) Add();
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"]) Delete();
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"]) PrintDocument();
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"]) Update();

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

    /// <summary>
    /// Changing the company reloads offices and storages, and changing the office reloads storages.
    /// Every filter change ends with a grid reload.
    /// </summary>
    public void OnValueChanged(object pSender, EventArgs pEventArgs)
    {
        try
        {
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

    /// <summary>
    /// Double-clicking the grid prints, the same as the toolbar Print button.
    /// </summary>
    public void OnDoubleClick(object pSender, EventArgs pEventArgs)
    {
        try
        {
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

    /// <summary>
    /// This handler is attached to CWndManager and sees key presses for every page. It returns
    /// early when the key is already handled or another page is selected. It marks F1, F2 and F12
    /// handled, so later handlers that check Handled leave them alone.
    /// </summary>
    public void OnKeyDown(object pSender, KeyEventArgs pEventArgs)
    {
        try
        {
            if (pEventArgs.Handled || m_pParent == null || m_pParent.SelectedPage != this) return;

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
                // Booking has no toolbar button on this page; F12 and its shortcut label are the
                // only way in.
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
    /// Nothing page-specific is released; disposal is passed to the base class.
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
