using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

partial class CPageDiscards : CPage
{
    static public CPageDiscards m_pInstance = null;
    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;

    public CComboBox m_pCompany;
    public CComboBox m_pOffice;
    public CComboBox m_pStorage;
    public CDateTimePicker m_pFromDate;
    public CDateTimePicker m_pToDate;

    public CPageDiscards()
    {
        bool bDisposeLocal = true;

        try
        {
            // A second construction returns here without building controls or subscribing to keys,
            // and the finally block does not dispose it.
            if (m_pInstance != null)
            {
                bDisposeLocal = false;
                return;
            }

            // The instance is registered before any control is built, so an exception caught below
            // still leaves this partly built object as the one Instance returns.
            m_pInstance = this;

            CPanel pShortcutsContainer;
            FlowLayoutPanel pShortcuts;

            this.BackColor = Color.White;
            this.Text = CTranslator.Translate("PageDiscards" + "_" + "4BBF1CFA", "Odpis blaga");

            // The window manager raises this for every page, so OnKeyDown checks that this page is
            // selected and that the key is not already handled.
            CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

            m_pLayout = new CPanel();
            // Left column is 240 px with 22 px rows, each holding a label and a 140 px field. The
            // grid takes the remaining width.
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
            // The grid is a read-only list. Changes go through Add, Update and Book, not through
            // cell edits.
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            m_pDataGrid.ReadOnly = true;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // The iComputer and iSequence columns stay hidden; rows carry these values without
            // showing them.
            CDataGridViewTextBoxColumn pComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(System.Int32), null);
            pComputer.Visible = false;
            m_pDataGrid.Columns.Add(pComputer);

            CDataGridViewTextBoxColumn pSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(System.Int32), null);
            pSequence.Visible = false;
            m_pDataGrid.Columns.Add(pSequence);

            CDataGridViewTextBoxColumn pDocument = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageDiscards" + "_" + "4BBF2413", "Odpis"), typeof(System.String), null);
            pDocument.m_bMarked = true;
            pDocument.Width = 100;
            m_pDataGrid.Columns.Add(pDocument);

            // Dates show as day, month and four-digit year, with no time part.
            CDataGridViewTextBoxColumn pCreated = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageDiscards" + "_" + "DATE", "Datum"), typeof(System.DateTime), "dd.MM.yyyy");
            pCreated.Width = 75;
            m_pDataGrid.Columns.Add(pCreated);

            CDataGridViewTextBoxColumn pCompany = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageDiscards" + "_" + "4E0497BE", "Podjetje"), typeof(System.String), null);
            pCompany.Width = 120;
            m_pDataGrid.Columns.Add(pCompany);

            CDataGridViewTextBoxColumn pOffice = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageDiscards" + "_" + "4E0497C1", "Poslovalnica"), typeof(System.String), null);
            pOffice.Width = 120;
            m_pDataGrid.Columns.Add(pOffice);

            // Purchase value shows four decimals and the total shows two. For example, 12.5
            // displays as 12.5000 and 12.50, with the culture's separators.
            CDataGridViewTextBoxColumn pTotalNett = new CDataGridViewTextBoxColumn("iInputTotalNett", CTranslator.Translate("PageDiscards" + "_" + "4BBF2419", "Znesek nab."), typeof(System.Decimal), "N4");
            pTotalNett.Width = 100;
            m_pDataGrid.Columns.Add(pTotalNett);

            CDataGridViewTextBoxColumn pTotal = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageDiscards" + "_" + "4BBF241C", "Znesek"), typeof(System.Decimal), "N2");
            pTotal.Width = 90;
            m_pDataGrid.Columns.Add(pTotal);

            // Read-only tick box showing whether the write-off is booked.
            CDataGridViewCheckBoxColumn pBooked = new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageDiscards" + "_" + "4BBF27B8", "Knjiž."));
            pBooked.Width = 70;
            m_pDataGrid.Columns.Add(pBooked);

            m_pCompany = new CComboBox();
            m_pLayout["pCompany"].Controls.Add(m_pCompany);
            m_pCompany.ValueChanged += new System.EventHandler(OnValueChanged);

            m_pOffice = new CComboBox();
            m_pLayout["pOffice"].Controls.Add(m_pOffice);
            m_pOffice.ValueChanged += new System.EventHandler(OnValueChanged);

            m_pStorage = new CComboBox();
            m_pLayout["pStorage"].Controls.Add(m_pStorage);
            m_pStorage.ValueChanged += new System.EventHandler(OnValueChanged);

            m_pFromDate = new CDateTimePicker();
            m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
            // The default range is the whole current month. The start is the 1st at 00:00:00 and
            // the end is the last day at 23:59:59, for example the 30th in a 30-day month. Both
            // are set before ValueChanged is hooked, so they do not trigger a grid load.
            m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
            m_pFromDate.ValueChanged += new System.EventHandler(OnValueChanged);

            m_pToDate = new CDateTimePicker();
            m_pLayout["pToDate"].Controls.Add(m_pToDate);
            m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
            m_pToDate.ValueChanged += new System.EventHandler(OnValueChanged);

            pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize("" +
                "<table bgcolor=\"#808080\">" +
                "<tr height=\"*\">" +
                "<td width=\"*\" id=\"pShortcuts\"></td>" +
                "</tr>" +
                "</table>" +
                "");
            // The base page shows this panel as the shortcut bar for this page.
            this.m_pShortcutsContainer = pShortcutsContainer;

            pShortcuts = new FlowLayoutPanel();
            pShortcuts.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);

            // These labels only describe F1, F2 and F12. The keys themselves are handled in
            // OnKeyDown.
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F1, CTranslator.Translate("PageDiscards" + "_" + "ADDLOWER", "dodaj"));
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F2, CTranslator.Translate("PageDiscards" + "_" + "UPDATELOWER", "popravi"));
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F12, CTranslator.Translate("PageDiscards" + "_" + "BOOKLOWER", "knjiži"));

            bDisposeLocal = false;
            return;
        }
        catch (Exception e)
        {
            // Every handler here reports an exception the same way: debug output, log, mail and
            // message box. It then returns normally, so errors never reach the caller.
            String s = "" + e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
            bDisposeLocal = false;
            return;
        }
        finally
        {
            if (bDisposeLocal == true)
            {
                base.Dispose(true);
            }
        }
    }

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
    /// Creates the page on first use. Later calls return the same object.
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

            return (m_pInstance);
        }
    }

    public override void InitializePage()
    {
        string s;

        try
        {
            // Event handlers stay off while the lists are filled, so each fill does not reload the
            // dependent lists and the grid. The grid is then loaded once, after the handlers are
            // back on.
            m_pCompany.m_bEventsDisabled = true;
            m_pOffice.m_bEventsDisabled = true;
            m_pStorage.m_bEventsDisabled = true;
            m_pFromDate.m_bEventsDisabled = true;
            m_pToDate.m_bEventsDisabled = true;        

            // Companies come first, then offices, then storages, because a company change reloads
            // offices and an office change reloads storages.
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
            base.InitializeButtons();

            ((CToolbarButton)(CWndManager.Instance.m_pToolbarButtons.Controls["Add"])).Show();
            ((CToolbarButton)(CWndManager.Instance.m_pToolbarButtons.Controls["Print"])).Show();
            ((CToolbarButton)(CWndManager.Instance.m_pToolbarButtons.Controls["Update"])).Show();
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

    static public StringBuilder PrintCallBack(object pData)
    {
        string s;
        StringBuilder pSb;

        try
        {
            StringBuilder pSbTemp;
            CCommunicationDocument pCommunication;
            // pData must be an object[] whose first item is the document. Any other shape throws,
            // the error is reported, and the method returns null.
            object[] pDataAsArray = pData as object[];

            pCommunication = pDataAsArray[0] as CCommunicationDocument;

            pSbTemp = new StringBuilder();
            // The document text is built for the printer currently selected in the print preview
            // window.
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

    public override void OnSubmit(object a, EventArgs b)
    {
        string s;

        try
        {
            if (m_pParent == null) return;
            // The toolbar is shared by all pages, so clicks are ignored unless this page is the
            // selected one.
            if (m_pParent.SelectedPage != this) return;

            // Buttons are matched by reference to the shared toolbar controls. base.OnSubmit still
            // runs for every button, including ones matched here.
            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Add"]) this.Add();
            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"]) this.Delete();
            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Print"]) this.PrintDocument();
            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Update"]) this.Update();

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
            // A company change reloads offices and the grid. Storages are reloaded here only when
            // the office changes.
            if (a == m_pCompany)
            {
                InitializeOffices();
                InitializeDataGrid();
                return;
            }
   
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
            if (b.Handled == true) return;
            if (m_pParent == null) return;
            if (m_pParent.SelectedPage != this) return;

            switch (b.KeyCode)
            {
                case (Keys.F1):
                {
                    // A shortcut acts only while its toolbar button is visible, so keys follow the
                    // same availability as the buttons. Handled is set only when an action ran, so
                    // other handlers still see an unused key.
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
                    // F12 depends on the Book button's visibility, which this page does not set in
                    // InitializeButtons.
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
            // A double-click on the grid prints the document instead of opening it for editing.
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
            // Cleanup runs only on an explicit dispose. base.Dispose is in finally, so it runs
            // even if Cleanup throws.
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
