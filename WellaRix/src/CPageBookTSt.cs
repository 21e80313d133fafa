/*
 * Shows a single report page listing the closed documents of one company that have service items,
 * for one office or all offices and a date range inside one year. Filter changes redraw the grid
 * from an empty document without sending a request. Refresh and the toolbar Print send one
 * GetDocuments request to the service. The rendering Print overload turns the reply into rows that
 * carry per-document amounts and year-to-date running totals. It then fills the grid or writes
 * HTML, which the print preview reaches through the static PrintCallBack and the shared Instance.
 * Add, Update and Book work through the shared CWndAddBookTSt dialog or BookDocument requests and
 * then redraw the grid, and F1, F2 and F12 reach them through the window manager's KeyDown event.
 */
using System;
using System.Drawing;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

internal partial class CPageBookTSt : CPage
{
    /// <summary>
    /// The single page instance. The constructor sets it, and a second constructor call returns
    /// before building anything.
    /// </summary>
    public static CPageBookTSt m_pInstance = null;

    /// <summary>
    /// The panel built from table markup. Each control below is added to the cell that the indexer
    /// finds by the id written in that markup.
    /// </summary>
    public CPanel m_pLayout = null;
    /// <summary>
    /// The read-only result grid. The rendering Print fills it with Rows.Add, passing values by
    /// position, so its column order must match that call's argument order.
    /// </summary>
    public CDataGridView m_pDataGrid = null;
    /// <summary>
    /// The company filter. Its m_pValue is sent as iCompany, and InitializeOffices uses it to
    /// choose which offices to list. A null value means the placeholder entry.
    /// </summary>
    public CComboBox m_pCompany = null;
    /// <summary>
    /// The office filter. The first entry has value null, which is sent as iOffice to ask for every
    /// office of the company.
    /// </summary>
    public CComboBox m_pOffice = null;
    /// <summary>
    /// The start of the shown period. Only the year check and the row filter use it, together with
    /// the printed header. It is not sent to the service.
    /// </summary>
    public CDateTimePicker m_pFromDate = null;
    /// <summary>
    /// The end of the period. Its year must equal the from-date's year, and the request is built
    /// from its year and day.
    /// </summary>
    public CDateTimePicker m_pToDate = null;
    /// <summary>
    /// The button that fetches documents and fills the grid.
    /// </summary>
    public CButton m_pRefresh = null;

    /// <summary>
    /// Creates the filters, the grid and the shortcut bar and hooks every handler. The combo lists
    /// stay empty here until InitializePage fills them.
    /// </summary>
    public CPageBookTSt()
    {
        // The finally block reads ret to decide whether to run base disposal.
        bool ret = false;

        try
        {
            // ONLY ONE INSTANCE

            if (m_pInstance != null)
            {
                ret = true;
                return;
            }
            // Set before the layout is built, so any later constructor call takes the early return
            // above.
            m_pInstance = this;

            // LAYOUT

            CPanel pAdd = null;
            // Holds the shortcut buttons side by side inside the pShortcuts cell.
            FlowLayoutPanel pComponent = null;

            this.BackColor = Color.White;
            // The same translation key and default text also form the heading of the printed HTML.
            Text = CTranslator.Translate("PageBookTSt" + "_" + "4BBF1CD5", "Knjiga TST");

            // The window manager raises KeyDown for every page. OnKeyDown ignores it unless this
            // page is selected.
            CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);
            // OnPageRemoved clears the grid rows when the page is removed.
            PageRemoved += new EventHandler(OnPageRemoved);

            m_pLayout = new CPanel();
            // The 240px left column holds four labelled filter rows, each 22px high with a 140px
            // input cell, and then the 75px refresh cell. The cell with id pDataGrid takes the
            // remaining width. The labels are escaped because they are placed inside markup.
            m_pLayout.Initialize("" +
              "<table>" +
              "<tr height=\"*\">" +
              "<td width=\"240px\">" +
              "<table>" +
              "<tr height=\"*\">" +
              "<td width=\"*\">" +
              "<table>" +
              "<tr height=\"22px\">" +
              "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "COMPANY", "Podjetje")) + "</td>" +
              "<td width=\"140px\" id=\"pCompany\"></td>" +
              "</tr>" +
              "<tr height=\"22px\">" +
              "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "OFFICE", "Poslovalnica")) + "</td>" +
              "<td width=\"140px\" id=\"pOffice\"></td>" +
              "</tr>" +
              "<tr height=\"22px\">" +
              "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "DATEFROM", "Datum od")) + "</td>" +
              "<td width=\"140px\" id=\"pFromDate\"></td>" +
              "</tr>" +
              "<tr height=\"22px\">" +
              "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "DATETO", "Datum do")) + "</td>" +
              "<td width=\"140px\" id=\"pToDate\"></td>" +
              "</tr>" +
              "<tr height=\"20px\">" +
              "<td width=\"75px\" id=\"pRefresh\"></td>" +
              "</tr>" +
              "</table>" +
              "</td>" +
              "</tr>" +
              "<tr height=\"20px\">" +
              "<td width=\"*\"></td>" +
              "</tr>" +
              "</table>" +
              "</td>" +
              "<td width=\"*\" id=\"pDataGrid\"></td>" +
              "</tr>" +
              "</table>" +
              "");
            Controls.Add(m_pLayout);

            m_pCompany = new CComboBox();
            m_pLayout["pCompany"].Controls.Add(m_pCompany);
            // All four filters share OnValueChanged, which tells them apart by comparing the
            // sender.
            m_pCompany.ValueChanged += new EventHandler(OnValueChanged);

            m_pOffice = new CComboBox();
            m_pLayout["pOffice"].Controls.Add(m_pOffice);
            m_pOffice.ValueChanged += new EventHandler(OnValueChanged);

            m_pFromDate = new CDateTimePicker();
            m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
            // The default range is the current month, from the first day at 00:00:00.
            m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
            m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);

            m_pRefresh = new CButton();
            m_pRefresh.Text = CTranslator.Translate("PageBookTSt" + "_" + "REFRESH", "Osveži");
            // OnSubmit receives the button as sender and turns it into a grid print that fetches
            // data.
            m_pRefresh.Submit += new EventHandler(OnSubmit);
            m_pLayout["pRefresh"].Controls.Add(m_pRefresh);

            m_pToDate = new CDateTimePicker();
            m_pLayout["pToDate"].Controls.Add(m_pToDate);
            // DaysInMonth gives the right last day for each month, for example 29 for February in
            // a leap year. The time 23:59:59 keeps the whole last day in range.
            m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
            m_pToDate.ValueChanged += new EventHandler(OnValueChanged);

            m_pDataGrid = new CDataGridView();
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            m_pDataGrid.ReadOnly = true;
            // OnDoubleClick opens the current row's document in the preview.
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            // Several rows can be selected at once, and Book sends one booking request per
            // selected row.
            m_pDataGrid.MultiSelect = true;
            // Only the amount column is flagged for the grid summary. The cumulative column
            // already holds running totals, so it is not summed.
            m_pDataGrid.m_bSummary = true;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
            // Hidden key columns are kept on every row. iComputer and iSequence match the two keys
            // that Add clears on the entry dialog.
            CDataGridViewTextBoxColumn pColumnComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null); pColumnComputer.Visible = false; m_pDataGrid.Columns.Add(pColumnComputer);
            CDataGridViewTextBoxColumn pColumnSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null); pColumnSequence.Visible = false; m_pDataGrid.Columns.Add(pColumnSequence);
            // Update reads the iType cell so that it edits only balance entries. BookDocument and
            // PrintDocument both use the iComputer and iSequence cells as keys.
            CDataGridViewTextBoxColumn pColumniDocument = new CDataGridViewTextBoxColumn("iDocument", "iDocument", typeof(int), null); pColumniDocument.Visible = false; m_pDataGrid.Columns.Add(pColumniDocument);
            CDataGridViewTextBoxColumn pColumniStatus = new CDataGridViewTextBoxColumn("iStatus", "iStatus", typeof(int), null); pColumniStatus.Visible = false; m_pDataGrid.Columns.Add(pColumniStatus);
            CDataGridViewTextBoxColumn pColumniOffice = new CDataGridViewTextBoxColumn("iOffice", "iOffice", typeof(int), null); pColumniOffice.Visible = false; m_pDataGrid.Columns.Add(pColumniOffice);
            CDataGridViewTextBoxColumn pColumniType = new CDataGridViewTextBoxColumn("iType", "iType", typeof(int), null); pColumniType.Visible = false; m_pDataGrid.Columns.Add(pColumniType);
            // The visible columns that follow are document, date, content, amount and cumulative
            // amount. Their names match the values that Print writes into each row.
            CDataGridViewTextBoxColumn pColumnDocument = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageBookTSt" + "_" + "DOCUMENT", "Dokument"), typeof(string), null); pColumnDocument.m_bMarked = true; pColumnDocument.Width = 110; m_pDataGrid.Columns.Add(pColumnDocument);
            // The date uses the dd.MM.yyyy format, the same format as the printed book.
            CDataGridViewTextBoxColumn pColumnDate = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageBookTSt" + "_" + "DATE", "Datum"), typeof(System.DateTime), "dd.MM.yyyy"); pColumnDate.Width = 70; m_pDataGrid.Columns.Add(pColumnDate);
            CDataGridViewTextBoxColumn pColumnDescription = new CDataGridViewTextBoxColumn("sDescription", CTranslator.Translate("PageBookTSt" + "_" + "4BBF23AA", "Vsebina"), typeof(string), null); m_pDataGrid.Columns.Add(pColumnDescription);
            CDataGridViewTextBoxColumn pServicesTotal = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageBookTSt" + "_" + "4BBF23AD", "Znesek"), typeof(decimal), "N2"); pServicesTotal.Width = 75; pServicesTotal.m_bSummary = true; m_pDataGrid.Columns.Add(pServicesTotal);
            // Filled with each row's running total of the amount since 1 January, including
            // documents that come before the from-date.
            CDataGridViewTextBoxColumn pColumnOutom = new CDataGridViewTextBoxColumn("iServicesTotal", CTranslator.Translate("PageBookTSt" + "_" + "4BBF23B0", "Kumulat. znesek"), typeof(decimal), "N2"); pColumnOutom.Width = 75; m_pDataGrid.Columns.Add(pColumnOutom);
            pAdd = new CPanel();
            pAdd.Initialize("" +
              "<table bgcolor=\"#808080\">" +
              "<tr height=\"*\">" +
              "<td width=\"*\" id=\"pShortcuts\"></td>" +
              "</tr>" +
              "</table>" +
              "");
            // The F1, F2 and F12 buttons here mirror the keys handled in OnKeyDown.
            m_pShortcutsContainer = pAdd;
            pComponent = new FlowLayoutPanel();
            // Fills the pShortcuts cell so the buttons line up across the bar.
            pComponent.Dock = DockStyle.Fill;
            pAdd["pShortcuts"].Controls.Add(pComponent);
            // Each call ties a button to a key for the window manager. The actions themselves live
            // in OnKeyDown here.
            CWndManager.Instance.AddShortcutButton(pComponent, Keys.F1, CTranslator.Translate("PageBookTSt" + "_" + "ADDLOWER", "dodaj"));
            CWndManager.Instance.AddShortcutButton(pComponent, Keys.F2, CTranslator.Translate("PageBookTSt" + "_" + "UPDATELOWER", "popravi"));
            CWndManager.Instance.AddShortcutButton(pComponent, Keys.F12, CTranslator.Translate("PageBookTSt" + "_" + "BOOKLOWER", "knjiži"));

            // Both the normal exit and the error exit set ret before leaving.
            ret = true;
            return;
        }
        catch (Exception e)
        {
            // Each report joins the exception message and its stack trace with the current call
            // stack. It is then logged, written, mailed and shown.
            string sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            // After the report the constructor returns normally. m_pInstance stays set to this
            // page even when building stopped partway.
            CDebug.Show(sError, CDebug.Error);
            // ret is set on this path too, so the finally block does not dispose after an error
            // that has already been reported.
            ret = true;
            return;
        }
        finally
        {
            // Base disposal runs here only if the constructor exits without setting ret.
            if (!ret) base.Dispose(true);
        }
    }

    // =========================================================================
    //
    // DISPOSE
    //
    // =========================================================================

    protected override void Dispose(bool bDisposing)
    {
        // The true path releases this page's own resources first and then runs base disposal.
        if (bDisposing)
        {
            try
            {
                ReleaseResources();
            }
            finally
            {
                // This is in a finally block so base disposal still runs if ReleaseResources
                // throws.
                base.Dispose(true);
            }
        }
        else
        {
            // A call with false skips ReleaseResources and only passes false on to the base.
            base.Dispose(false);
        }
    }

    // =========================================================================
    //
    // PAGE
    //
    // =========================================================================

    public static CPageBookTSt Instance
    {
        // Creates the page on first access. Later calls return the stored page.
        get
        {
            try
            {
                // The constructor assigns m_pInstance itself. Errors are reported here, and
                // whatever value m_pInstance holds is returned.
                if (m_pInstance == null) m_pInstance = new CPageBookTSt();
            }
            catch (Exception e)
            {
                // Reports errors the same way as the constructor. The getter then still returns
                // m_pInstance, which may be null.
                string sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sError);
                CDebug.Write(sError);
                CDebug.SendMail("Debug report", sError);
                CDebug.Show(sError, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    public override void InitializePage()
    {
        try
        {
            // Events are switched off while each combo is filled, so loading the lists does not
            // trigger OnValueChanged and a print for each change. Companies are filled before
            // offices.
            m_pCompany.m_bEventsDisabled = true;
            // InitializeOffices reads m_pCompany.m_pValue, so the company list must be filled and
            // chosen before the offices are loaded.
            InitializeCompanies();
            m_pCompany.m_bEventsDisabled = false;
            // InitializeOffices also forces this flag on by itself and then restores it. Setting
            // it here keeps it on for the whole reload.
            m_pOffice.m_bEventsDisabled = true;
            InitializeOffices();
            m_pOffice.m_bEventsDisabled = false;
            // The first display passes an empty document. No request is sent until Refresh or
            // Print.
            Print(PrintType.DataGrid, false);
        }
        catch (Exception e)
        {
            string sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    public override void InitializeButtons()
    {
        try
        {
            // The base call sets up the common toolbar. This page then shows three buttons, and
            // OnSubmit recognises them by these same control names.
            base.InitializeButtons();
            CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
        }
        catch (Exception e)
        {
            string sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Selects the output target of both Print overloads.
    /// </summary>
    public enum PrintType
    {
        DataGrid = 1,
        Printer = 2,
        ExportCSV = 3,
        ExportTXT = 4
    }

    /// <summary>
    /// Opens the entry dialog so the user can create a new entry.
    /// </summary>
    public void Add()
    {
        try
        {
            // The dialog instance is shared. Both keys are cleared so it does not start from a
            // previously chosen entry.
            CWndAddBookTSt.Instance.m_iComputer = null;
            CWndAddBookTSt.Instance.m_iSequence = null;
            // If the dialog ends with any other result, the grid is left as it was.
            if (CWndAddBookTSt.Instance.ShowDialog() == DialogResult.OK)
            {
                // The grid is reprinted only when the dialog is confirmed, and it is shown with no
                // fetched data.
                Print(PrintType.DataGrid, false);
            }
        }
        catch (Exception e)
        {
            string sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// pData is the object array built in Print, with the reply document as element 0. The preview
    /// calls this method to render the output.
    /// </summary>
    public static StringBuilder PrintCallBack(object pData)
    {
        try
        {
            object[] data = pData as object[];
            // Element 0 is the reply. A null reply makes pMessageData null, and the renderer then
            // writes only the headings and a summary that is zero.
            CCommunicationDocument pMessageData = data[0] as CCommunicationDocument;
            // The summary-only choice is written to the options before rendering, so the next
            // preview starts with it. The options are saved even when the column is absent.
            if (CWndPrintPreview.Instance.GetDisplayColumn("bSummaryOnly") != null) COptions.m_pOptions["Options"]["Documents"]["BookTSt"].SetAttribute("bSummaryOnly", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("bSummaryOnly").Checked));
            COptions.SaveOptions();
            // Stays null unless the renderer reaches its Printer branch, where it is replaced by a
            // new builder.
            StringBuilder sOut = null;
            // This static callback renders through the shared page instance.
            Instance.Print(PrintType.Printer, pMessageData, ref sOut);
            return sOut;
        }
        catch (Exception e)
        {
            string sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        // Reached only after an error has been reported, and the preview then receives null.
        return null;
    }

    /// <summary>
    /// Builds or fetches a document for the chosen target. For Printer it goes to the preview, and
    /// for any other target straight to the rendering overload.
    /// </summary>
    public void Print(PrintType pPrintType, bool bFetchData)
    {
        try
        {
            CCommunicationDocument pMessageData = null;
            // With bFetchData false, an empty document is used and no request is sent. Value
            // changes and initialization use this path, while Refresh and Print fetch.
            if (!bFetchData)
            {
                // A document built here holds no Document elements from the service, so the
                // renderer has no rows to show.
                pMessageData = new CCommunicationDocument();
            }
            else
            {
                // The book covers a single year. If the two dates fall in different years, an
                // error is shown and an empty document is used instead of querying.
                if (m_pFromDate.Value.Year != m_pToDate.Value.Year)
                {
                    CDebug.Show(CTranslator.Translate("PageBookTSt" + "_" + "4BBF2B2B", "Izpis knjige je mogoč le znotraj istega leta."), CDebug.Error);
                    // The error path continues with an empty document, so a grid print clears the
                    // rows.
                    pMessageData = new CCommunicationDocument();
                }
                else
                {
                    // A single request holds the filters, the document types to include and a
                    // template of the fields to return.
                    CCommunicationDocument pMessageInput = new CCommunicationDocument();
                    pMessageInput["Packet"].AppendChild(pMessageInput.CreateElement("GetDocuments"));
                    // Each combo's current value is written as it is. The null of a placeholder
                    // entry is encoded by CXml.ObjToXml just like any other value.
                    pMessageInput["Packet"]["GetDocuments"].SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
                    pMessageInput["Packet"]["GetDocuments"].SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
                    // The start sent is always 1 January of the to-date's year, not the chosen
                    // from-date, so the running totals count from the start of the year. A to-date
                    // of 15 March asks for 1 January 00:00:00 through 15 March 23:59:59.
                    pMessageInput["Packet"]["GetDocuments"].SetAttribute("pFromDate", CXml.ObjToXml(new DateTime(m_pToDate.Value.Year, 1, 1)));
                    // The time is forced to 23:59:59 so the whole last day is included whatever
                    // time the picker holds.
                    pMessageInput["Packet"]["GetDocuments"].SetAttribute("pToDate", CXml.ObjToXml(new DateTime(m_pToDate.Value.Year, m_pToDate.Value.Month, m_pToDate.Value.Day, 23, 59, 59)));
                    // Only closed documents are requested.
                    pMessageInput["Packet"]["GetDocuments"].SetAttribute("iStatus", CXml.ObjToXml(CManager.Document.Status.Closed));
                    pMessageInput["Packet"]["GetDocuments"].SetAttribute("bReduce", CXml.ObjToXml(true));
                    // Each Type child adds one document type to the request. Four types are
                    // listed.
                    XmlElement pTypeProforma = pMessageInput.CreateElement("Type"); pTypeProforma.SetAttribute("iType", CXml.ObjToXml(CManager.Document.Type.Proforma)); pMessageInput["Packet"]["GetDocuments"].AppendChild(pTypeProforma);
                    XmlElement pTypeOrder = pMessageInput.CreateElement("Type"); pTypeOrder.SetAttribute("iType", CXml.ObjToXml(CManager.Document.Type.Order)); pMessageInput["Packet"]["GetDocuments"].AppendChild(pTypeOrder);
                    XmlElement pTypeInvoice = pMessageInput.CreateElement("Type"); pTypeInvoice.SetAttribute("iType", CXml.ObjToXml(CManager.Document.Type.Invoice)); pMessageInput["Packet"]["GetDocuments"].AppendChild(pTypeInvoice);
                    // BalanceSheet is also the only type that Update accepts as a manual entry.
                    XmlElement pTypeCommon = pMessageInput.CreateElement("Type"); pTypeCommon.SetAttribute("iType", CXml.ObjToXml(CManager.Document.Type.BalanceSheet)); pMessageInput["Packet"]["GetDocuments"].AppendChild(pTypeCommon);
                    // This adds a Document element with an Item child. Every attribute is set to
                    // null. The document attribute names match the grid column names, and the item
                    // attributes name the amount and tax fields.
                    pMessageInput["Packet"]["GetDocuments"].AppendChild(pMessageInput.CreateElement("Document"));
                    pMessageInput["Packet"]["GetDocuments"]["Document"].SetAttribute("iComputer", CXml.ObjToXml(null));
                    pMessageInput["Packet"]["GetDocuments"]["Document"].SetAttribute("iSequence", CXml.ObjToXml(null));
                    pMessageInput["Packet"]["GetDocuments"]["Document"].SetAttribute("iCashier", CXml.ObjToXml(null));
                    pMessageInput["Packet"]["GetDocuments"]["Document"].SetAttribute("iOffice", CXml.ObjToXml(null));
                    pMessageInput["Packet"]["GetDocuments"]["Document"].SetAttribute("iType", CXml.ObjToXml(null));
                    pMessageInput["Packet"]["GetDocuments"]["Document"].SetAttribute("sDocument", CXml.ObjToXml(null));
                    pMessageInput["Packet"]["GetDocuments"]["Document"].SetAttribute("pCreated", CXml.ObjToXml(null));
                    pMessageInput["Packet"]["GetDocuments"]["Document"].SetAttribute("iStatus", CXml.ObjToXml(null));
                    pMessageInput["Packet"]["GetDocuments"]["Document"].SetAttribute("iDocument", CXml.ObjToXml(null));
                    pMessageInput["Packet"]["GetDocuments"]["Document"].SetAttribute("iYear", CXml.ObjToXml(null));
                    pMessageInput["Packet"]["GetDocuments"]["Document"].AppendChild(pMessageInput.CreateElement("Item"));
                    pMessageInput["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iType", CXml.ObjToXml(null));
                    pMessageInput["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("bService", CXml.ObjToXml(null));
                    // The renderer reads bService, iTotal, iTotalNett, iOutputTaxTotal and
                    // iOutputTaxPercent from each Item to build the row amounts.
                    pMessageInput["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iTotalNett", CXml.ObjToXml(null));
                    pMessageInput["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iTotal", CXml.ObjToXml(null));
                    pMessageInput["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iOutputTaxPercent", CXml.ObjToXml(null));
                    pMessageInput["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iOutputTaxTotal", CXml.ObjToXml(null));
                    // The reply is cast with "as", so a reply of another type leaves pMessageData
                    // null.
                    pMessageData = CManager.Send(CManager.m_pSession, pMessageInput, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                }
            }
            // Printing goes through the preview dialog. The reply is handed to PrintCallBack,
            // which renders it when the preview asks.
            if (pPrintType == PrintType.Printer)
            {
                // The preview gives this array back to PrintCallBack as pData, so element 0 must
                // remain the reply.
                object[] data = new object[] { pMessageData };
                CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintCallBack), data);
                CCommon.SetPrintPreviewDefaults(null, 1, null, null);
                CWndPrintPreview.Instance.ShowDialog();
            }
            else
            {
                StringBuilder sOut = null;
                // Passes sOut as null. For DataGrid the overload fills the grid and leaves sOut
                // null.
                Print(pPrintType, pMessageData, ref sOut);
            }
        }
        catch (Exception e)
        {
            string sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    public override void OnSubmit(object pSender, EventArgs e)
    {
        try
        {
            // Toolbar buttons are shared by all pages, so a submit is ignored unless this page is
            // the selected one.
            if (m_pParent == null || m_pParent.SelectedPage != this)
            {
                return;
            }

            // The checks are independent ifs. A sender matches at most one of them, and
            // base.OnSubmit runs after any match.
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
            {
                // The toolbar Print fetches documents and opens the preview.
                Print(PrintType.Printer, true);
            }
            if (pSender == m_pRefresh)
            {
                // Refresh fetches documents and fills the grid.
                Print(PrintType.DataGrid, true);
            }
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
            {
                Add();
            }
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
            {
                // Calls this page's own Update, declared with new, which hides the inherited
                // Control.Update.
                Update();
            }
            // base.OnSubmit also runs when the sender matched none of the checks above.
            base.OnSubmit(pSender, e);
        }
        catch (Exception x)
        {
            string sError = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Shared by the four filters. Each change redraws the grid from an empty document without a
    /// request, so fetched rows stay away until the next Refresh.
    /// </summary>
    public void OnValueChanged(object pSender, EventArgs e)
    {
        try
        { 
            // On a company change the office list is reloaded first. The grid is then shown with
            // no fetched data.
            if (pSender == m_pCompany)
            {
                // The office list depends on the chosen company, so it is rebuilt before the
                // redraw. Its own change events stay off during the rebuild.
                InitializeOffices();
                Print(PrintType.DataGrid, false);
                return;
            }
            if (pSender == m_pOffice)
            {
                Print(PrintType.DataGrid, false);
                return;
            }
            if (pSender == m_pFromDate)
            {
                Print(PrintType.DataGrid, false);
                return;
            }
            if (pSender == m_pToDate)
            {
                Print(PrintType.DataGrid, false);
                return;
            }
        }
        catch (Exception x)
        {
            string sError = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    public void OnKeyDown(object pSender, KeyEventArgs e)
    {
        try
        {
            // receiver

            if (e.Handled || m_pParent == null || m_pParent.SelectedPage != this)
            {
                // e.Handled already being set means an earlier handler has taken this key.
                return;
            }

            // process

            switch (e.KeyCode)
            {
                case Keys.F1:
                    Add();
                    // Set after the action, so later handlers that check Handled, as this one
                    // does, skip the key.
                    e.Handled = true;
                    break;
                case Keys.F2:
                    Update();
                    e.Handled = true;
                    break;
                case Keys.F12:
                    Book();
                    e.Handled = true;
                    // Other keys do nothing here, and Handled is left unchanged for them.
                    break;
            }
        }
        catch (Exception x)
        {
            string sError = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Runs when the page is removed from its parent.
    /// </summary>
    public void OnPageRemoved(object pSender, EventArgs e)
    {
        try
        {
            // Rows are dropped when the page is removed, so a page shown again starts empty.
            m_pDataGrid.Rows.Clear();
        }
        catch (Exception x)
        {
            string sError = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Fills the company filter (GetCompanies); a company chosen before stays chosen, and the only
    /// company is chosen at once.
    /// </summary>
    public void InitializeCompanies()
    {
        try
        {
            object pPrevious = m_pCompany.m_pValue;
            m_pCompany.Items.Clear();
            // Index 0 is the placeholder with value null, and Print sends that null as iCompany.
            m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageBookTSt" + "_" + "CHOOSECOMPANY", "Izberite podjetje")));
            foreach (XmlElement pCompany in Get("GetCompanies", "Company", null, null))
            {
                // Each Company element gives an int value and a title. Elements come in the order
                // of the reply.
                m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string));
            }
            // A count of 2 means the placeholder plus exactly one company. For example, one
            // company returned selects index 1, while none or several leave the placeholder
            // selected.
            m_pCompany.SelectedIndex = (m_pCompany.Items.Count == 2) ? 1 : 0;
            if (pPrevious != null)
            {
                // Setting m_pValue after SelectedIndex lets the earlier choice override the
                // automatic one.
                m_pCompany.m_pValue = pPrevious;
            }
        }
        catch (Exception e)
        {
            string sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Fills the office filter with the offices of the chosen company (GetOffices{iCompany}); the
    /// empty entry stands for every office of it.
    /// </summary>
    public void InitializeOffices()
    {
        // The caller's event flag is saved here, forced on during the rebuild and restored in
        // finally. Nested calls from InitializePage or OnValueChanged therefore leave it as the
        // caller set it.
        bool bEventsDisabled = m_pOffice.m_bEventsDisabled;
        try
        {
            object pPrevious = m_pOffice.m_pValue;
            m_pOffice.m_bEventsDisabled = true;
            m_pOffice.Items.Clear();
            m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageBookTSt" + "_" + "ALLOFFICES", "Vse poslovalnice")));
            // With no company chosen, only the all-offices entry is listed and no request is sent.
            if (m_pCompany.m_pValue != null)
            {
                foreach (XmlElement pOffice in Get("GetOffices", "Office", "iCompany", m_pCompany.m_pValue))
                {
                    m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice")), CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string));
                }
            }
            // Index 0 is the all-offices entry with value null. It stays selected unless an
            // earlier office is restored below.
            m_pOffice.SelectedIndex = 0;
            if (pPrevious != null)
            {
                m_pOffice.m_pValue = pPrevious;
            }
        }
        catch (Exception e)
        {
            string sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        finally
        {
            m_pOffice.m_bEventsDisabled = bEventsDisabled;
        }
    }

    /// <summary>
    /// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given; none
    /// when the request failed (Send has reported it).
    /// </summary>
    private System.Collections.Generic.List<XmlElement> Get(string sCommand, string sElement, string sAttribute, object pValue)
    {
        // Rows are collected in the order the reply lists them. A failed request returns this list
        // empty.
        System.Collections.Generic.List<XmlElement> aRows = new System.Collections.Generic.List<XmlElement>();
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
        // Without sAttribute the command element is sent with no attributes, as GetCompanies is.
        if (sAttribute != null)
        {
            pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
        }
        CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        if (pReply == null)
        {
            return aRows;
        }
        // Only direct children of Packet whose name equals sElement are taken. Text nodes and
        // other elements are skipped.
        foreach (XmlNode pNode in pReply["Packet"].ChildNodes)
        {
            if (pNode is XmlElement && pNode.Name == sElement)
            {
                aRows.Add((XmlElement)pNode);
            }
        }
        return aRows;
    }

    /// <summary>
    /// Turns a parsed value into a decimal. Null or any other type gives 0, so a missing amount
    /// counts as zero.
    /// </summary>
    private static decimal Number(object pValue)
    {
        return (pValue is decimal) ? (decimal)pValue : 0;
    }

    /// <summary>
    /// The book of pMessageData's documents: a row for each document with service items (Item
    /// bService) holding their net value, VAT and value, and the cumulative value of the year up to
    /// it (the documents before the from-date count in it but have no row). DataGrid fills the
    /// grid; Printer writes the book as HTML into sOut (the rows, unless the preview's
    /// bSummaryOnly is checked, then the sums per VAT rate and the total).
    /// </summary>
    public void Print(PrintType pPrintType, CCommunicationDocument pMessageData, ref StringBuilder sOut)
    {
        try
        {
            System.Collections.Generic.List<TBookTStRow> aDocuments = new System.Collections.Generic.List<TBookTStRow>();
            // A null reply, or one without Packet, leaves the list empty. The rest of the method
            // still runs, so the grid is cleared or an empty book is printed.
            if (pMessageData != null && pMessageData["Packet"] != null)
            {
                foreach (XmlNode pNode in pMessageData["Packet"].ChildNodes)
                {
                    XmlElement pDocument = pNode as XmlElement;
                    if (pDocument == null || pDocument.Name != "Document")
                    {
                        continue;
                    }
                    TBookTStRow pRow = new TBookTStRow();
                    // Maps a tax percent to this document's net, tax and total sums for that rate.
                    pRow.m_pTaxes = new System.Collections.Hashtable();
                    decimal iTotalNett = 0, iOutputTaxTotal = 0, iTotal = 0;
                    bool bServices = false;
                    foreach (XmlNode pItemNode in pDocument.ChildNodes)
                    {
                        XmlElement pItem = pItemNode as XmlElement;
                        // Only Item children whose bService parses as true are counted. Items
                        // where it is false, missing or unreadable are skipped.
                        if (pItem == null || pItem.Name != "Item" || !true.Equals(CXml.XmlToObj(typeof(bool), pItem.GetAttribute("bService"))))
                        {
                            continue;
                        }
                        bServices = true;
                        decimal iItemTotal = Number(CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iTotal")));
                        object pItemTotalNett = CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iTotalNett"));
                        // When iTotalNett is missing, the net is the total minus the tax: iTotal
                        // 122 with iOutputTaxTotal 22 gives a net of 100. Tax is always taken as
                        // total minus net, so net plus tax equals the total.
                        decimal iItemTotalNett = (pItemTotalNett is decimal) ? (decimal)pItemTotalNett : iItemTotal - Number(CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iOutputTaxTotal")));
                        // An item without a percent is summed under rate 0.
                        decimal iPercent = Number(CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iOutputTaxPercent")));
                        iTotalNett += iItemTotalNett;
                        iOutputTaxTotal += iItemTotal - iItemTotalNett;
                        iTotal += iItemTotal;
                        // The first item at a given percent creates its net, tax and total triple,
                        // and later items at that percent add to it.
                        decimal[] aTax = pRow.m_pTaxes[iPercent] as decimal[];
                        if (aTax == null)
                        {
                            pRow.m_pTaxes[iPercent] = aTax = new decimal[] { 0, 0, 0 };
                        }
                        aTax[0] += iItemTotalNett;
                        aTax[1] += iItemTotal - iItemTotalNett;
                        aTax[2] += iItemTotal;
                    }
                    if (!bServices)
                    {
                        // A document without service items gets no row and adds nothing to any
                        // running total.
                        continue;
                    }
                    pRow.m_iComputer = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer")) as ValueType;
                    pRow.m_iSequence = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence")) as ValueType;
                    pRow.m_iDocument = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iDocument")) as ValueType;
                    pRow.m_iType = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iType")) as ValueType;
                    pRow.m_iOffice = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iOffice")) as ValueType;
                    pRow.m_iStatus = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iStatus")) as ValueType;
                    pRow.m_pCreated = CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")) as ValueType;
                    pRow.m_sDocument = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sDocument")) as string;
                    if (string.IsNullOrEmpty(pRow.m_sDocument) && pRow.m_iSequence != null)
                    {
                        // When a document has no number, its sequence is shown instead.
                        pRow.m_sDocument = pRow.m_iSequence.ToString();
                    }
                    // The content names the document's type, then its partner and notes.
                    pRow.m_sDescription = CDocument.DocumentTypeTitle(pRow.m_iType == null ? 0 : (int)pRow.m_iType);
                    // Partner is a child element. If it is missing, or its title is empty, nothing
                    // is appended.
                    string sPartner = (pDocument["Partner"] == null) ? null : CXml.XmlToObj(typeof(string), pDocument["Partner"].GetAttribute("sTitle")) as string;
                    string sNotice = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sNotice")) as string;
                    if (sPartner != null && sPartner != "")
                    {
                        pRow.m_sDescription += ", " + sPartner;
                    }
                    if (sNotice != null && sNotice != "")
                    {
                        pRow.m_sDescription += ", " + sNotice;
                    }
                    pRow.m_iTotalNett = iTotalNett;
                    pRow.m_iOutputTaxTotal = iOutputTaxTotal;
                    pRow.m_iTotal = iTotal;
                    aDocuments.Add(pRow);
                }
            }
            // In the order of their dates (the same date in the order they were stored).
            aDocuments.Sort(delegate (TBookTStRow pA, TBookTStRow pB)
            {
                // Documents without a date sort first as DateTime.MinValue. Ties are broken by
                // computer and then by sequence, and both treat null as 0.
                int iCompare = ((DateTime)(pA.m_pCreated ?? DateTime.MinValue)).CompareTo((DateTime)(pB.m_pCreated ?? DateTime.MinValue));
                if (iCompare == 0)
                {
                    iCompare = ((int)(pA.m_iComputer ?? 0)).CompareTo((int)(pB.m_iComputer ?? 0));
                }
                if (iCompare == 0)
                {
                    iCompare = ((int)(pA.m_iSequence ?? 0)).CompareTo((int)(pB.m_iSequence ?? 0));
                }
                return iCompare;
            });

            // Running totals over every sorted document, including the ones dated before the
            // from-date.
            decimal iServicesTotalNett = 0, iServicesOutputTaxTotal = 0, iServicesTotal = 0;
            System.Collections.Generic.List<TBookTStRow> aRows = new System.Collections.Generic.List<TBookTStRow>();
            System.Collections.Generic.SortedDictionary<decimal, decimal[]> aTaxes = new System.Collections.Generic.SortedDictionary<decimal, decimal[]>();
            // These period sums cover only the rows that are shown.
            decimal iPeriodTotalNett = 0, iPeriodOutputTaxTotal = 0, iPeriodTotal = 0;
            foreach (TBookTStRow pRow in aDocuments)
            {
                iServicesTotalNett += (decimal)pRow.m_iTotalNett;
                iServicesOutputTaxTotal += (decimal)pRow.m_iOutputTaxTotal;
                iServicesTotal += (decimal)pRow.m_iTotal;
                // Each row stores the running totals including its own amounts. For example, 100
                // on 10 January and 50 on 5 February give 100 and then 150.
                pRow.m_iServicesTotalNett = iServicesTotalNett;
                pRow.m_iServicesOutputTaxTotal = iServicesOutputTaxTotal;
                pRow.m_iServicesTotal = iServicesTotal;
                // A row dated before the from-date's day is dropped after its amounts have entered
                // the running totals. With a from-date of 1 February, the 10 January row is
                // hidden, the 5 February row shows 150, and the period total is 50. Rows without a
                // date are always kept.
                if (pRow.m_pCreated != null && ((DateTime)pRow.m_pCreated).Date < m_pFromDate.Value.Date)
                {
                    continue;
                }
                aRows.Add(pRow);
                iPeriodTotalNett += (decimal)pRow.m_iTotalNett;
                iPeriodOutputTaxTotal += (decimal)pRow.m_iOutputTaxTotal;
                iPeriodTotal += (decimal)pRow.m_iTotal;
                // Rate sums come only from the shown rows, so they add up to the period totals.
                foreach (System.Collections.DictionaryEntry pTax in pRow.m_pTaxes)
                {
                    decimal[] aRowTax = (decimal[])pTax.Value;
                    if (!aTaxes.ContainsKey((decimal)pTax.Key))
                    {
                        aTaxes[(decimal)pTax.Key] = new decimal[] { 0, 0, 0 };
                    }
                    for (int i = 0; i < 3; i++)
                    {
                        aTaxes[(decimal)pTax.Key][i] += aRowTax[i];
                    }
                }
            }

            if (pPrintType == PrintType.DataGrid)
            {
                // Old rows are removed first, so an empty list leaves the grid empty.
                m_pDataGrid.Rows.Clear();
                foreach (TBookTStRow pRow in aRows)
                {
                    // Values are passed by position in the column order set in the constructor. Of
                    // the amounts, the grid shows only the row total and its running total.
                    m_pDataGrid.Rows.Add(pRow.m_iComputer, pRow.m_iSequence, pRow.m_iDocument, pRow.m_iStatus, pRow.m_iOffice, pRow.m_iType, pRow.m_sDocument, pRow.m_pCreated, pRow.m_sDescription, pRow.m_iTotal, pRow.m_iServicesTotal);
                }
                return;
            }

            if (pPrintType != PrintType.Printer)
            {
                // Only the Printer target goes on to build HTML.
                return;
            }
            // The checkbox is read from the preview again here. A preview without that column
            // prints the full rows.
            bool bSummaryOnly = CWndPrintPreview.Instance.GetDisplayColumn("bSummaryOnly") != null && CWndPrintPreview.Instance.GetDisplayColumn("bSummaryOnly").Checked;
            sOut = new StringBuilder();
            sOut.Append("<h1>" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "4BBF1CD5", "Knjiga TST")) + "</h1>");
            // The combo texts are printed as shown, so the placeholder texts appear when nothing
            // is chosen. The header shows the picker dates, although the request starts from 1
            // January.
            sOut.Append("<p>" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "COMPANY", "Podjetje")) + ": " + CXml.Escape(m_pCompany.Text) + "<br/>" +
                CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "OFFICE", "Poslovalnica")) + ": " + CXml.Escape(m_pOffice.Text) + "<br/>" +
                CXml.Escape(m_pFromDate.Value.ToString("dd.MM.yyyy") + " - " + m_pToDate.Value.ToString("dd.MM.yyyy")) + "</p>");
            if (!bSummaryOnly)
            {
                sOut.Append("<table width=\"100%\"><tr>" +
                    "<th>" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "DOCUMENT", "Dokument")) + "</th>" +
                    "<th>" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "DATE", "Datum")) + "</th>" +
                    "<th>" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "4BBF23AA", "Vsebina")) + "</th>" +
                    "<th>" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "NETT", "Osnova")) + "</th>" +
                    "<th>" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "TAX", "DDV")) + "</th>" +
                    "<th>" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "4BBF23AD", "Znesek")) + "</th>" +
                    "<th>" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "4BBF23B0", "Kumulat. znesek")) + "</th></tr>");
                foreach (TBookTStRow pRow in aRows)
                {
                    // Text values are escaped for HTML. Amounts use the N2 format of the current
                    // culture, and a row without a date prints an empty cell.
                    sOut.Append("<tr><td>" + CXml.Escape(pRow.m_sDocument ?? "") + "</td>" +
                        "<td>" + (pRow.m_pCreated == null ? "" : ((DateTime)pRow.m_pCreated).ToString("dd.MM.yyyy")) + "</td>" +
                        "<td>" + CXml.Escape(pRow.m_sDescription ?? "") + "</td>" +
                        "<td align=\"right\">" + ((decimal)pRow.m_iTotalNett).ToString("N2") + "</td>" +
                        "<td align=\"right\">" + ((decimal)pRow.m_iOutputTaxTotal).ToString("N2") + "</td>" +
                        "<td align=\"right\">" + ((decimal)pRow.m_iTotal).ToString("N2") + "</td>" +
                        "<td align=\"right\">" + ((decimal)pRow.m_iServicesTotal).ToString("N2") + "</td></tr>");
                }
                sOut.Append("</table>");
            }
            sOut.Append("<table width=\"100%\"><tr>" +
                "<th>" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "TAXPERCENT", "DDV %")) + "</th>" +
                "<th>" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "NETT", "Osnova")) + "</th>" +
                "<th>" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "TAX", "DDV")) + "</th>" +
                "<th>" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "4BBF23AD", "Znesek")) + "</th></tr>");
            // SortedDictionary lists the tax rates in ascending order, one summary row each.
            foreach (System.Collections.Generic.KeyValuePair<decimal, decimal[]> pTax in aTaxes)
            {
                sOut.Append("<tr><td>" + pTax.Key.ToString("N2") + " %</td>" +
                    "<td align=\"right\">" + pTax.Value[0].ToString("N2") + "</td>" +
                    "<td align=\"right\">" + pTax.Value[1].ToString("N2") + "</td>" +
                    "<td align=\"right\">" + pTax.Value[2].ToString("N2") + "</td></tr>");
            }
            // The total row uses the period sums, which equal the sum of the rate rows above.
            sOut.Append("<tr><td><b>" + CXml.Escape(CTranslator.Translate("PageBookTSt" + "_" + "TOTAL", "Skupaj")) + "</b></td>" +
                "<td align=\"right\"><b>" + iPeriodTotalNett.ToString("N2") + "</b></td>" +
                "<td align=\"right\"><b>" + iPeriodOutputTaxTotal.ToString("N2") + "</b></td>" +
                "<td align=\"right\"><b>" + iPeriodTotal.ToString("N2") + "</b></td></tr>");
            sOut.Append("</table>");
        }
        catch (Exception e)
        {
            string sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// F2: the current manual entry (a balance document, as CWndAddBookTSt stores them) in
    /// CWndAddBookTSt; the book is shown again from the service when it is confirmed.
    /// </summary>
    public new void Update()
    {
        try
        {
            // CurrentRow is null when the grid has no row to edit.
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageBookTSt" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
                return;
            }
            // The iType cell holds a boxed int. The check passes only when it equals the
            // BalanceSheet value, so an empty cell or any other type is refused.
            if (!((int)CManager.Document.Type.BalanceSheet).Equals(m_pDataGrid.CurrentRow.Cells["iType"].Value))
            {
                CDebug.Show(CTranslator.Translate("PageBookTSt" + "_" + "NOTMANUAL", "Popraviti je mogoče le ročni vnos."), CDebug.Error);
                return;
            }
            // The row's keys tell the shared dialog which entry to load. Add sets them to null for
            // a new entry.
            CWndAddBookTSt.Instance.m_iComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value as ValueType;
            CWndAddBookTSt.Instance.m_iSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value as ValueType;
            if (CWndAddBookTSt.Instance.ShowDialog() == DialogResult.OK)
            {
                // Unlike Add, this fetches again, so after an edit the grid shows the updated
                // data.
                Print(PrintType.DataGrid, true);
            }
        }
        catch (Exception e)
        {
            string sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// F12: books the selected documents of the book (BookDocument each), then shows the book again
    /// from the service.
    /// </summary>
    public void Book()
    {
        try
        {
            // The error is shown only when there is neither a selection nor a current row.
            if (m_pDataGrid.SelectedRows.Count == 0 && m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageBookTSt" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
                return;
            }
            System.Collections.Generic.List<DataGridViewRow> aRows = new System.Collections.Generic.List<DataGridViewRow>();
            foreach (DataGridViewRow pRow in m_pDataGrid.SelectedRows)
            {
                aRows.Add(pRow);
            }
            // Without a selection, only the current row is booked.
            if (aRows.Count == 0)
            {
                aRows.Add(m_pDataGrid.CurrentRow);
            }
            foreach (DataGridViewRow pRow in aRows)
            {
                // One request per row, each with the keys taken from that row's hidden columns.
                CCommunicationDocument pRequest = new CCommunicationDocument();
                pRequest["Packet"].AppendChild(pRequest.CreateElement("BookDocument"));
                pRequest["Packet"]["BookDocument"].SetAttribute("iComputer", CXml.ObjToXml(pRow.Cells["iComputer"].Value));
                pRequest["Packet"]["BookDocument"].SetAttribute("iSequence", CXml.ObjToXml(pRow.Cells["iSequence"].Value));
                // Send has reported a refused booking already.
                if (CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
                {
                    // The first failed reply stops the loop. Rows after it are not sent, and the
                    // fetch below still runs.
                    break;
                }
            }
            // The grid is fetched again whether booking finished or stopped early.
            Print(PrintType.DataGrid, true);
        }
        catch (Exception e)
        {
            string sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// A double-click on a row shows its document in the print preview (CDocument.PrintDocument).
    /// </summary>
    public void OnDoubleClick(object pSender, EventArgs e)
    {
        try
        {
            if (pSender == m_pDataGrid && m_pDataGrid.CurrentRow != null)
            {
                // The hidden key cells are unboxed to int. An empty cell throws, and the catch
                // block reports it.
                CDocument.PrintDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value, null);
            }
        }
        catch (Exception x)
        {
            string sError = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Dispose calls this only on its true path, before base disposal.
    /// </summary>
    private void ReleaseResources()
    {
        try
        {
        }
        catch (Exception e)
        {
            string sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
}
