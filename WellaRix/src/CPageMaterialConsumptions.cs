/*
 * Lists documents fetched from the server for a chosen company, office, storage and date range,
 * and lets the user add, change, book and print them. There is one shared instance: the
 * constructor builds a markup layout, the grid columns and the filter controls, and routes every
 * filter's ValueChanged to OnValueChanged. That handler refills the filters that depend on the
 * changed one and reloads the grid. InitializePage fills the company, office and storage lists in
 * that order with events muted, because each list is narrowed by the value of the one before it,
 * and then loads the grid once. Add, Update and Book work on the grid's current row, keyed by
 * iComputer and iSequence, and after a change they reload the grid and reselect that row. Toolbar
 * buttons reach them through OnSubmit and the F1, F2 and F12 keys through OnKeyDown; both act only
 * while this page is the selected page of its parent.
 */
using System;

internal partial class CPageMaterialConsumptions : CPage
{
    #region Attributes

    /// <summary>
    /// The shared instance. The constructor sets it and the Instance property reads it.
    /// </summary>
    public static CPageMaterialConsumptions m_pInstance = null;

    /// <summary>
    /// Markup panel whose cells, looked up by their id, host the filters and the grid.
    /// </summary>
    public CPanel m_pLayout = null;

    /// <summary>
    /// Besides the visible columns, the grid keeps two hidden key columns that SelectDocument,
    /// Update, Book and PrintDocument read.
    /// </summary>
    public CDataGridView m_pDataGrid = null;
    /// <summary>
    /// The three filter lists always start with an item whose value is null. A null m_pValue
    /// therefore means no narrowing, and each m_pValue is sent as is in the GetDocuments request.
    /// </summary>
    public CComboBox m_pCompany = null;
    public CComboBox m_pOffice = null;
    public CComboBox m_pStorage = null;
    public CDateTimePicker m_pFromDate = null;
    public CDateTimePicker m_pToDate = null;

    #endregion

    #region Constructors and Destructors

    public CPageMaterialConsumptions()
    {
        try
        {
            // Only the first object constructed becomes the instance and builds its controls. Any
            // later object returns here with every control field still null.
            if (m_pInstance != null)
            {
                return;
            }

            m_pInstance = this;

            this.BackColor = System.Drawing.Color.White;
            this.Text = CTranslator.Translate("PageMaterialConsumptions" + "_" + "51DC18E4", "Poraba materiala");

            // The handler is attached to the window manager's application-wide KeyDown rather than
            // to this page, so OnKeyDown has to check which page is selected.
            CWndManager.Instance.KeyDown += new System.Windows.Forms.KeyEventHandler(OnKeyDown);

            m_pLayout = new CPanel();
            // Two columns. The 240px left column holds five 22px label rows whose right-hand cells
            // (pCompany … pToDate) are filled with controls further down, and the right column
            // takes the remaining width for the grid. Translated labels pass through CXml.Escape
            // because they are placed inside markup.
            m_pLayout.Initialize("" +
                "<table>" +
                "<tr height=\"*\">" +
                "<td width=\"240px\">" +
                "<table>" +
                "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageMaterialConsumptions" + "_" + "COMPANY", "Podjetje")) + "</td><td width=\"140px\" id=\"pCompany\"></td></tr>" + 
                "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageMaterialConsumptions" + "_" + "OFFICE", "Poslovalnica")) + "</td><td width=\"140px\" id=\"pOffice\"></td></tr>" +
                "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageMaterialConsumptions" + "_" + "STORAGE", "Skladišče")) + "</td><td width=\"140px\" id=\"pStorage\"></td></tr>" +
                "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageMaterialConsumptions" + "_" + "DATEFROM", "Datum od")) + "</td><td width=\"140px\" id=\"pFromDate\"></td></tr>" +
                "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageMaterialConsumptions" + "_" + "DATETO", "Datum do")) + "</td><td width=\"140px\" id=\"pToDate\"></td></tr>" + 
                "</table>" +
                "</td>" +
                "<td width=\"*\" id=\"pDataGrid\" valign=\"top\"></td>" +
                "</tr>" +
                "</table>");
            this.Controls.Add(m_pLayout);

            // The grid is read-only and has no user-added or user-deleted rows, so rows come only
            // from InitializeDataGrid. Double-clicking it prints the current document.
            m_pDataGrid = new CDataGridView();
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            m_pDataGrid.DoubleClick += new System.EventHandler(OnDoubleClick);
            m_pDataGrid.ReadOnly = true;

            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // iComputer and iSequence together identify a document. They are hidden, and
            // SelectDocument compares them with Equals against the values InitializeDataGrid reads
            // with typeof(int).
            CDataGridViewTextBoxColumn iComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(Int32), null);
            iComputer.Visible = false;
            m_pDataGrid.Columns.Add(iComputer);

            CDataGridViewTextBoxColumn iSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(Int32), null);
            iSequence.Visible = false;
            m_pDataGrid.Columns.Add(iSequence);

            CDataGridViewTextBoxColumn sDocument = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageMaterialConsumptions" + "_" + "DOCUMENT", "Dokument"), typeof(String), null);
            sDocument.m_bMarked = true;
            sDocument.Width = 100;
            m_pDataGrid.Columns.Add(sDocument);

            // Dates display as day.month.year. An empty pCreated attribute leaves the cell null.
            CDataGridViewTextBoxColumn pCreated = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageMaterialConsumptions" + "_" + "DATE", "Datum"), typeof(System.DateTime), "dd.MM.yyyy");
            pCreated.Width = 75;
            m_pDataGrid.Columns.Add(pCreated);

            // Typed String because the cell receives the company title from the nested Company
            // element, or the raw iCompany attribute text when that element is absent. iOffice
            // below works the same way.
            CDataGridViewTextBoxColumn iCompany = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageMaterialConsumptions" + "_" + "4E0497BE", "Podjetje"), typeof(String), null);
            iCompany.Width = 120;
            m_pDataGrid.Columns.Add(iCompany);

            CDataGridViewTextBoxColumn iOffice = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageMaterialConsumptions" + "_" + "4E0497C1", "Poslovalnica"), typeof(String), null);
            iOffice.Width = 120;
            m_pDataGrid.Columns.Add(iOffice);

            // Two different formats: a value of 1234.5 shows with four decimals here (1,234.5000
            // or 1.234,5000 depending on culture) and with two in iTotal.
            CDataGridViewTextBoxColumn iInputTotalNett = new CDataGridViewTextBoxColumn("iInputTotalNett", CTranslator.Translate("PageMaterialConsumptions" + "_" + "4BBF2531", "Znesek nab."), typeof(Decimal), "N4");
            iInputTotalNett.Width = 100;
            m_pDataGrid.Columns.Add(iInputTotalNett);

            CDataGridViewTextBoxColumn iTotal = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageMaterialConsumptions" + "_" + "4BBF2534", "Znesek"), typeof(Decimal), "N2");
            iTotal.Width = 90;
            m_pDataGrid.Columns.Add(iTotal);

            // Update and Book read this cell with true.Equals, so a null cell counts as not
            // booked.
            CDataGridViewCheckBoxColumn bBooked = new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageMaterialConsumptions" + "_" + "4BBF27CA", "Knjiž."));
            bBooked.Width = 70;
            m_pDataGrid.Columns.Add(bBooked);

            // Each control is placed in its layout cell, then hooked to the one shared
            // OnValueChanged, which tells the controls apart by sender.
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

            // From date is the first day of the current month at 00:00:00. The handler is attached
            // only after Value is set, so setting the default does not trigger a reload.
            System.DateTime dtFromDate = System.DateTime.Now;
            dtFromDate = new System.DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
            m_pFromDate.Value = dtFromDate;
            m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);

            m_pToDate = new CDateTimePicker();
            m_pLayout["pToDate"].Controls.Add(m_pToDate);

            System.DateTime dtToDate = System.DateTime.Now;
            // To date is the last day of the current month at 23:59:59, taken from DaysInMonth;
            // for February in a leap year that is day 29. Together with the from date, the default
            // range covers the whole month.
            dtToDate = new System.DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
            m_pToDate.Value = dtToDate;
            m_pToDate.ValueChanged += new EventHandler(OnValueChanged);

            // Grey bar holding a flow panel for the shortcut buttons. It is stored in
            // m_pShortcutsContainer rather than added to this page's controls.
            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize(
                "<table bgcolor=\"#808080\">" +
                "<tr height=\"*\">" +
                "<td width=\"*\" id=\"pShortcuts\"></td>" +
                "</tr>" +
                "</table>");
            m_pShortcutsContainer = pShortcutsContainer;

            System.Windows.Forms.FlowLayoutPanel flpShortcuts = new System.Windows.Forms.FlowLayoutPanel();
            flpShortcuts.Dock = System.Windows.Forms.DockStyle.Fill;
            pShortcutsContainer["pShortcuts"].Controls.Add(flpShortcuts);

            // The labelled buttons match the keys that OnKeyDown handles: F1 Add, F2 Update, F12
            // Book.
            CWndManager.Instance.AddShortcutButton(flpShortcuts, System.Windows.Forms.Keys.F1, CTranslator.Translate("PageMaterialConsumptions" + "_" + "ADDLOWER", "dodaj"));
            CWndManager.Instance.AddShortcutButton(flpShortcuts, System.Windows.Forms.Keys.F2, CTranslator.Translate("PageMaterialConsumptions" + "_" + "UPDATELOWER", "popravi"));
            CWndManager.Instance.AddShortcutButton(flpShortcuts, System.Windows.Forms.Keys.F12, CTranslator.Translate("PageMaterialConsumptions" + "_" + "BOOKLOWER", "knjiži"));
        }

        catch (System.Exception exc)
        {
            // Every catch in this class builds the same report: the exception message, its own
            // stack, then the current environment stack. The report is logged, written, mailed and
            // shown as an error, and the exception is not rethrown.
            String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }

        finally
        {

        }
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Called from Dispose(true) before the base class disposes.
    /// </summary>
    void ReleaseResources()
    {
        try
        {
    
        }

        catch (System.Exception exc)
        {
            String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Creates the page on first read. The constructor assigns m_pInstance itself, so the
    /// assignment here stores that same object.
    /// </summary>
    public static CPageMaterialConsumptions Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null)
                {
                    m_pInstance = new CPageMaterialConsumptions();
                }

            }

            catch (System.Exception exc)
            {
                String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

                CDebug.Debug(sError);
                CDebug.Write(sError);
                CDebug.SendMail("Debug report", sError);
                CDebug.Show(sError, CDebug.Error);
            }

            finally
            {
                
            }

            return m_pInstance;
        }    
    }

    #endregion

    #region Methods

    /// <summary>
    /// Events are muted on all five filters so that filling the lists raises no OnValueChanged and
    /// cannot reload the grid several times. The order matters because InitializeOffices reads the
    /// company value and InitializeStorages reads the office value. The grid is loaded once, after
    /// events are back on.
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

        catch (System.Exception exc)
        {
            String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }

        finally
        {

        }
    }

    /// <summary>
    /// After the base setup, shows the Add, Print and Update toolbar buttons, which OnSubmit
    /// dispatches while this page is selected.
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

        catch (System.Exception exc)
        {
            String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }

        finally
        {
        }
    }

    /// <summary>
    /// Called from OnSubmit when the sender is the Delete toolbar button.
    /// </summary>
    public void Delete()
    {
        try
        {
          
        }

        catch (System.Exception exc)
        {
            String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Fills the company filter; the empty entry stands for every company.
    /// </summary>
    public void InitializeCompanies()
    {
        try
        {
            // No filter attribute, so GetCompanies is always sent and every returned Company row
            // is listed.
            FillComboBox(m_pCompany, "GetCompanies", "Company", "iCompany", null, null, CTranslator.Translate("PageMaterialConsumptions"+"_"+"ALLCOMPANIES", "Vsa podjetja"));
        }
        catch (System.Exception exc)
        {
            String sError = exc.Message+"("+exc.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// Fills the office filter with the offices of the chosen company.
    /// </summary>
    public void InitializeOffices()
    {
        try
        {
            // Narrowed by the chosen company. When the company is the null item, FillComboBox
            // sends no request and the list holds only its null item.
            FillComboBox(m_pOffice, "GetOffices", "Office", "iOffice", "iCompany", m_pCompany.m_pValue, CTranslator.Translate("PageMaterialConsumptions"+"_"+"ALLOFFICES", "Vse poslovalnice"));
        }
        catch (System.Exception exc)
        {
            String sError = exc.Message+"("+exc.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// Fills the storage filter with the storages of the chosen office.
    /// </summary>
    public void InitializeStorages()
    {
        try
        {
            // Narrowed by the chosen office in the same way: with no office chosen, only the null
            // item remains.
            FillComboBox(m_pStorage, "GetStorages", "Storage", "iStorage", "iOffice", m_pOffice.m_pValue, CTranslator.Translate("PageMaterialConsumptions"+"_"+"ALLSTORAGES", "Vsa skladišča"));
        }
        catch (System.Exception exc)
        {
            String sError = exc.Message+"("+exc.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// Fills a filter with an empty entry sAll and the rows sRow of sCommand (narrowed by sFilter =
    /// pFilter when sFilter is given, none when that value is not chosen); the choice is kept when
    /// the new list has it.
    /// </summary>
    private void FillComboBox(CComboBox pComboBox, string sCommand, string sRow, string sKey, string sFilter, object pFilter, string sAll)
    {
        try
        {
            // The previous choice and the caller's event flag are saved before the items are
            // cleared. Clearing would otherwise lose the choice, and the flag must be put back
            // exactly as it was.
            object pPrevious = pComboBox.m_pValue;
            bool bEventsDisabled = pComboBox.m_bEventsDisabled;
            // Muted so that clearing, adding and selecting raise no ValueChanged. A caller that
            // already muted events, such as InitializePage, gets them back still muted.
            pComboBox.m_bEventsDisabled = true;
            pComboBox.Items.Clear();
            pComboBox.Items.Add(new CComboBoxItem(null, sAll));
            // Example: InitializeOffices with company null gives sFilter "iCompany" and pFilter
            // null, so no request is sent. InitializeCompanies gives sFilter null, so a request is
            // sent.
            if ((sFilter == null) || (pFilter != null))
            {
                var pRequest = new CCommunicationDocument();
                pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
                if (sFilter != null)
                {
                    // The filter becomes an attribute of the command element, named by sFilter and
                    // holding the chosen id.
                    pRequest["Packet"][sCommand].SetAttribute(sFilter, CXml.ObjToXml(pFilter));
                }
                // The result is cast with as, so a response that is missing or of another type
                // becomes null and only the null item is left.
                var pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                if (pResponse != null)
                {
                    foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
                    {
                        var pRow = pNode as System.Xml.XmlElement;
                        // Only child elements named sRow are taken. Text nodes and other element
                        // names in the packet are skipped.
                        if ((pRow != null) && (pRow.Name == sRow))
                        {
                            // The item value comes from the sKey attribute read as int, and its
                            // text from the sTitle attribute.
                            pComboBox.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pRow.GetAttribute(sKey)), CXml.XmlToObj(typeof(string), pRow.GetAttribute("sTitle")) as string));
                        }
                    }
                }
            }
            // Index 0, the null item, is selected first as the fallback, before the saved choice
            // is assigned again.
            pComboBox.SelectedIndex = 0;
            if (pPrevious != null)
            {
                pComboBox.m_pValue = pPrevious;
            }
            // The saved flag is restored last, after the reselection, so the reselection itself
            // raises no event. OnValueChanged reloads the grid after calling this method.
            pComboBox.m_bEventsDisabled = bEventsDisabled;
        }
        catch (System.Exception exc)
        {
            String sError = exc.Message+"("+exc.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// Shows the finished documents of type 35 (GetDocuments) of the chosen company, office and
    /// storage made in the chosen period, with the titles of their company and office.
    /// </summary>
    public void InitializeDataGrid()
    {
        try
        {
            // Cleared first, so a null response or an exception leaves an empty grid rather than
            // rows from an earlier filter.
            m_pDataGrid.Rows.Clear();

            var pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
            var pGetDocuments = pRequest["Packet"]["GetDocuments"];
            // iType and iStatus are fixed numbers sent unchanged on every request.
            pGetDocuments.SetAttribute("iType", CXml.ObjToXml(35));
            pGetDocuments.SetAttribute("iStatus", CXml.ObjToXml(3));
            // Filter values go through CXml.ObjToXml as chosen, including the null of an all item.
            pGetDocuments.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
            pGetDocuments.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
            pGetDocuments.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
            pGetDocuments.SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value));
            pGetDocuments.SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value));
            // These two flags go with the request; the title columns read Company and Office
            // elements when the response contains them.
            pGetDocuments.SetAttribute("bExtendCompany", CXml.ObjToXml(true));
            pGetDocuments.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
            var pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            if (pResponse == null)
            {
                return;
            }

            foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
            {
                var pDocument = pNode as System.Xml.XmlElement;
                // Only Document elements become rows. Any other child of the packet is skipped.
                if ((pDocument == null) || (pDocument.Name != "Document"))
                {
                    continue;
                }
                // The arguments must stay in the order the constructor added the columns:
                // iComputer, iSequence, sDocument, pCreated, iCompany, iOffice, iInputTotalNett,
                // iTotal, bBooked. XmlElement.GetAttribute returns "" for a missing attribute, so
                // the date and the amounts become null in that case. For bBooked, the && stops at
                // "" and the cell gets false without calling XmlToObj.
                m_pDataGrid.Rows.Add(
                    CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer")),
                    CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence")),
                    pDocument.GetAttribute("sDocument"),
                    (pDocument.GetAttribute("pCreated") == "") ? null : CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")),
                    (pDocument["Company"] != null) ? pDocument["Company"].GetAttribute("sTitle") : pDocument.GetAttribute("iCompany"),
                    (pDocument["Office"] != null) ? pDocument["Office"].GetAttribute("sTitle") : pDocument.GetAttribute("iOffice"),
                    (pDocument.GetAttribute("iInputTotalNett") == "") ? null : CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iInputTotalNett")),
                    (pDocument.GetAttribute("iTotal") == "") ? null : CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iTotal")),
                    (pDocument.GetAttribute("bBooked") != "") && (bool)CXml.XmlToObj(typeof(bool), pDocument.GetAttribute("bBooked")));
            }
        }
        catch (System.Exception exc)
        {
            String sError = exc.Message+"("+exc.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// Puts the current cell on the row of the document iComputer/iSequence, if the grid shows it.
    /// </summary>
    public void SelectDocument(object iComputer, object iSequence)
    {
        try
        {
            // Null keys, for instance when the dialog left no key, mean there is nothing to look
            // for.
            if ((iComputer == null) || (iSequence == null))
            {
                return;
            }
            foreach (System.Windows.Forms.DataGridViewRow pRow in m_pDataGrid.Rows)
            {
                // The boxed key's Equals is used, so for an int the cell must also hold a boxed
                // int of the same value. A cell holding 5 as a long would not match an int 5.
                if (iComputer.Equals(pRow.Cells["iComputer"].Value) && iSequence.Equals(pRow.Cells["iSequence"].Value))
                {
                    // The visible sDocument cell is chosen because DataGridView refuses an
                    // invisible cell, such as the hidden key columns, as CurrentCell.
                    m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
                    break;
                }
            }
        }
        catch (System.Exception exc)
        {
            String sError = exc.Message+"("+exc.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// A new document in CWndAddOwnConsumption, stored as type 35.
    /// </summary>
    public void Add()
    {
        try
        {
            var pDialog = CWndAddOwnConsumption.Instance;
            // The dialog is one shared instance, so keys left by an earlier Update are cleared
            // here. After OK, the keys it holds are used to select the saved row.
            pDialog.m_iComputer = null;
            pDialog.m_iSequence = null;
            pDialog.m_iType = 35;
            // The dialog title is the page title.
            pDialog.Text = this.Text;
            if (pDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                InitializeDataGrid();
                SelectDocument(pDialog.m_iComputer, pDialog.m_iSequence);
            }
        }
        catch (System.Exception exc)
        {
            String sError = exc.Message+"("+exc.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// The selected document in CWndAddOwnConsumption; a booked one can't be changed.
    /// </summary>
    public new void Update()
    {
        try
        {
            // Update, Book and PrintDocument all start by checking for a current row and showing a
            // message when there is none.
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageMaterialConsumptions"+"_"+"NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
                return;
            }
            // A booked row is refused before the dialog opens.
            if (true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
            {
                CDebug.Show(CTranslator.Translate("PageMaterialConsumptions"+"_"+"BOOKED", "Dokument je že knjižen."), CDebug.Error);
                return;
            }
            var pDialog = CWndAddOwnConsumption.Instance;
            // The as ValueType cast turns a null cell into a null key instead of throwing.
            pDialog.m_iComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value as ValueType;
            pDialog.m_iSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value as ValueType;
            pDialog.m_iType = 35;
            pDialog.Text = this.Text;
            if (pDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                InitializeDataGrid();
                SelectDocument(pDialog.m_iComputer, pDialog.m_iSequence);
            }
        }
        catch (System.Exception exc)
        {
            String sError = exc.Message+"("+exc.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// Books the selected document (BookDocument): its items leave the stock of its storage.
    /// </summary>
    public void Book()
    {
        try
        {
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageMaterialConsumptions"+"_"+"NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
                return;
            }
            // The same booked check as in Update, so a booked document is never sent to
            // BookDocument.
            if (true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
            {
                CDebug.Show(CTranslator.Translate("PageMaterialConsumptions"+"_"+"BOOKED", "Dokument je že knjižen."), CDebug.Error);
                return;
            }
            // The keys are copied before the request because InitializeDataGrid clears the rows,
            // and the current row changes with them.
            object iComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
            object iSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
            var pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("BookDocument"));
            pRequest["Packet"]["BookDocument"].SetAttribute("iComputer", CXml.ObjToXml(iComputer));
            pRequest["Packet"]["BookDocument"].SetAttribute("iSequence", CXml.ObjToXml(iSequence));
            // Send has already reported a refusal; the list is read again either way.
            CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false);
            // Reloaded so that the bBooked column shows the server's state, then the same document
            // is selected again.
            InitializeDataGrid();
            SelectDocument(iComputer, iSequence);
        }
        catch (System.Exception exc)
        {
            String sError = exc.Message+"("+exc.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// Shows the selected document in the print preview, built by PrintCallBack.
    /// </summary>
    public void PrintDocument()
    {
        try
        {
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageMaterialConsumptions"+"_"+"NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
                return;
            }
            // The key cells are cast to int, matching the typeof(int) values InitializeDataGrid
            // puts there. The full document is fetched again rather than built from the grid row.
            var pDocument = CDocument.GetDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value);
            // A missing document, or a reply without a Document element, stops here with a
            // message.
            if ((pDocument == null) || (pDocument["Packet"]["Document"] == null))
            {
                CDebug.Show(CTranslator.Translate("Document_NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);
                return;
            }
            // The preview title is the page title followed by the document number. Trim removes
            // the trailing space when sDocument is empty.
            CCommon.SetPrintPreviewDefaults(null, 1, null, (this.Text+" "+pDocument["Packet"]["Document"].GetAttribute("sDocument")).Trim());
            // The document travels in an object array whose element 0 PrintCallBack reads. The
            // preview builds its content through that callback.
            CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintCallBack), new object[] { pDocument });
            CWndPrintPreview.Instance.ShowDialog();
        }
        catch (System.Exception exc)
        {
            String sError = exc.Message+"("+exc.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    #endregion
    #region Print Callbacks

    /// <summary>
    /// Static because the preview calls it through a delegate with only pData. GetDocumentString
    /// appends the text for the preview's current printer into sbResult. On an exception the method
    /// reports it and returns null.
    /// </summary>
    public static System.Text.StringBuilder PrintCallBack(Object pData)
    {
        try
        {
            CCommunicationDocument dmDocument = (pData as Object[])[0] as CCommunicationDocument;

            System.Text.StringBuilder sbResult = new System.Text.StringBuilder();
            CDocument.GetDocumentString(dmDocument, null, CWndPrintPreview.Instance.GetPrinter(), sbResult);

            return sbResult;
        }

        catch (System.Exception exc)
        {
            String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);

            return null;
        }
    }

    #endregion

    #region Events

    public override void OnSubmit(Object a, EventArgs b)
    {
        try
        {
            // Toolbar buttons are shared by all pages, so a click counts here only while this page
            // is the selected one.
            if (m_pParent == null || m_pParent.SelectedPage != this)
            {
                return;
            }

            // The sender is compared by reference with each toolbar button in turn. base.OnSubmit
            // runs afterwards whichever button was pressed.
            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
            {
                Add();
            }

            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
            {
                Delete();
            }

            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
            {
                PrintDocument();
            }

            if (a == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
            {
                Update();
            }

            base.OnSubmit(a, b);
        }

        catch (System.Exception exc)
        {
            String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Changing the company refills the offices, and changing the office refills the storages,
    /// before the grid loads. That order lets GetDocuments carry the refreshed choice. Storage and
    /// date changes only reload the grid.
    /// </summary>
    public void OnValueChanged(Object a, EventArgs b)
    {
        try
        {
            if (a == m_pCompany)
            {
                InitializeOffices();

                InitializeDataGrid();
            }

            if (a == m_pOffice)
            {
                InitializeStorages();

                InitializeDataGrid();
            }

            if (a == m_pStorage)
            {
                InitializeDataGrid();
            }

            if (a == m_pFromDate)
            {
                InitializeDataGrid();
            }

            if (a == m_pToDate)
            {
                InitializeDataGrid();
            }
        }

        catch (System.Exception exc)
        {
            String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }

        finally
        {
        }
    }


    public void OnKeyDown(Object a, System.Windows.Forms.KeyEventArgs b)
    {
        try
        {
            // A key already handled elsewhere is ignored, and so is any key while another page is
            // selected, since the handler hangs on the application-wide KeyDown.
            if (b.Handled == true || m_pParent == null || m_pParent.SelectedPage != this)
            {
                return;
            }

            switch (b.KeyCode)
            {
                case System.Windows.Forms.Keys.F1:
                    Add();
                    // Handled is set so later subscribers to the same KeyDown skip the key. Other
                    // keys are left untouched.
                    b.Handled = true;
                    break;

                case System.Windows.Forms.Keys.F2:
                    Update();
                    b.Handled = true;
                    break;

                case System.Windows.Forms.Keys.F12:
                    Book();
                    b.Handled = true;
                    break;              
            }
        }

        catch (System.Exception exc)
        {
            String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// A double-click anywhere on the grid prints the current row, and PrintDocument handles the
    /// case of no current row.
    /// </summary>
    public void OnDoubleClick(Object a, EventArgs b)
    {
        try
        {
            if (a == m_pDataGrid)
            {
                PrintDocument();
            }
        }

        catch (System.Exception exc)
        {
            String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    #endregion

    /// <summary>
    /// When disposing, this class's own release runs first. base.Dispose(true) sits in finally so
    /// the base class still disposes even if ReleaseResources throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                ReleaseResources();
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
