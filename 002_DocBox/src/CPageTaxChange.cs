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
    /// Single page instance. Set by the first constructor and created on demand by Instance; any
    /// later construction disposes itself.
    /// </summary>
    public static CPageTaxChange m_pInstance;
    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
    public CComboBox m_pCompany;
    public CComboBox m_pOffice;
    public CDateTimePicker m_pFromDate;
    public CDateTimePicker m_pToDate;

    public CPageTaxChange() : base()
    {
        try {
            // A second construction disposes the new object and returns at once, so only the first
            // page stays wired to the window manager's events. Get the page through Instance, not
            // new.
            if (m_pInstance != null) {
                Dispose();
                return;
            }
            m_pInstance = this;
                
            BackColor = Color.White;
            Text = CTranslator.Translate("PageTaxChange_5211FB85", "Spr. DDV");
            
            // This subscribes to the window manager's global KeyDown, so it fires for every page.
            // OnKeyDown has to ignore keys unless this page is the selected one.
            CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

            // Main layout
            m_pLayout = new CPanel();
            // Translated labels are escaped before being put into the layout markup, so a
            // translation containing < or & cannot break the table. The left column is 240px, with
            // 140px editor cells; the grid takes the rest.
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

            // iComputer and iSequence are hidden from the user but still carried on every row.
            CDataGridViewTextBoxColumn pComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
            pComputer.Visible = false;
            m_pDataGrid.Columns.Add(pComputer);

            CDataGridViewTextBoxColumn pSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
            pSequence.Visible = false;
            m_pDataGrid.Columns.Add(pSequence);
            
            CDataGridViewTextBoxColumn pDocumentNr = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageTaxChange_4BBF2635", "Zapisnik"), typeof(string), null);
            pDocumentNr.m_bMarked = true;
            pDocumentNr.Width = 120;
            m_pDataGrid.Columns.Add(pDocumentNr);

            CDataGridViewTextBoxColumn pDate = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageTaxChange_DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
            m_pDataGrid.Columns.Add(pDate);
            
            CDataGridViewTextBoxColumn pCompanyDesc = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageTaxChange_4E0497BE", "Podjetje"), typeof(string), null);
            pCompanyDesc.Width = 120;
            m_pDataGrid.Columns.Add(pCompanyDesc);
            
            CDataGridViewTextBoxColumn pOfficeDesc = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageTaxChange_4E0497C1", "Poslovalnica"), typeof(string), null);
            pOfficeDesc.Width = 120;
            m_pDataGrid.Columns.Add(pOfficeDesc);

            CDataGridViewCheckBoxColumn pIsBooked = new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageTaxChange_4BBF27F5", "Zaključeno"));
            pIsBooked.Width = 100;
            m_pDataGrid.Columns.Add(pIsBooked);
            
            // Company 
            m_pCompany = new CComboBox();
            m_pLayout["pCompany"].Controls.Add(m_pCompany);
            m_pCompany.ValueChanged += new EventHandler(OnValueChanged);
            
            // Office 
            m_pOffice = new CComboBox();
            m_pLayout["pOffice"].Controls.Add(m_pOffice);
            m_pOffice.ValueChanged += new EventHandler(OnValueChanged);
            
            // FromDate
            m_pFromDate = new CDateTimePicker();
            m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
            // The default range covers the whole current month. It starts at midnight on day 1.
            DateTime from = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
            m_pFromDate.Value = from;
            m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);
            
            // ToDate
            m_pToDate = new CDateTimePicker();
            m_pLayout["pToDate"].Controls.Add(m_pToDate);
            // It ends at 23:59:59 on the month's last day, so records created late that day stay
            // inside the range. In a 30-day month this is the 30th.
            DateTime to = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
            m_pToDate.Value = to;
            m_pToDate.ValueChanged += new EventHandler(OnValueChanged);

    
            // Shortcut bar
            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
            m_pShortcutsContainer = pShortcutsContainer;

            FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
            pShortcuts.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);

            // These shortcuts must match the keys handled in OnKeyDown: F1 adds, F2 updates and
            // F12 books.
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F1, CTranslator.Translate("PageTaxChange_ADDLOWER", "dodaj"));
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F2, CTranslator.Translate("PageTaxChange_UPDATELOWER", "popravi"));
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F12, CTranslator.Translate("PageTaxChange_BOOKLOWER", "knjiži"));
		}
        catch(Exception ex) {
            // Every handler in this page logs, mails and shows the error, then swallows it, so the
            // caller carries on.
            String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
		}
    }

    private void Destroy()
    {
        try {
        }
        catch(Exception ex) {
            String sMessage = ex.Message+"("+ex.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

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
    /// Filter events are switched off while the company and office lists are filled. Otherwise each
    /// change would fire OnValueChanged and reload the grid several times. The grid is then loaded
    /// once, after events are back on.
    /// </summary>
    public override void InitializePage()
    {
        try {
            m_pCompany.m_bEventsDisabled = true;
            m_pOffice.m_bEventsDisabled = true;
            m_pFromDate.m_bEventsDisabled = true;
            m_pToDate.m_bEventsDisabled = true;

            InitializeCompanies();
            // Offices are filled after companies because the office list follows the selected
            // company, as OnValueChanged also shows.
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
    
    /// <summary>
    /// Only Add, Print and Update are made visible here on top of what the base shows.
    /// </summary>
    public override void InitializeButtons()
    {
        try {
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

    public void OnKeyDown(object pSender, KeyEventArgs pArgs)
    {
        try {
            // Keys another handler already marked as handled are skipped. So are keys that arrive
            // while another page is selected, because the subscription is global.
            if (pArgs.Handled || m_pParent == null || m_pParent.SelectedPage != this)
                return;
                
            switch (pArgs.KeyCode) {
                case Keys.F1: 
                    Add();
                    // Marking the key as handled keeps later KeyDown subscribers from acting on it
                    // too.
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

    public override void OnSubmit(object pSender, EventArgs pArgs)
    {
        try {
            // Toolbar buttons are shared by all pages, so only the selected page may react.
            if (m_pParent == null || m_pParent.SelectedPage != this) {
                return;
            }
            // The checks are separate ifs, not else-ifs. At most one matches a given sender.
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
            // The base handler always runs after this page's own handling.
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

    public void OnValueChanged(object pSender, EventArgs pArgs)
    {
        try {
            if ( pSender == m_pCompany ) {
                // Changing the company reloads the office list before the grid, so the grid is
                // filtered with an office that belongs to the new company.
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

    public void OnDoubleClick(object pSender, EventArgs pArgs)
    {
        try {
            if ( pSender == m_pDataGrid ) {
                // Double-clicking anywhere on the grid prints.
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

    protected override void Dispose(bool bDisposing)
    {
        if (bDisposing)
        {
            try
            {
                // Destroy runs only on explicit disposal, and base disposal follows even if
                // Destroy throws.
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
}
