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

    public CPanel m_pLayout = null;
    public CDataGridView m_pDataGrid = null;
    public CComboBox m_pCompany = null;
    public CComboBox m_pOffice = null;
    public CDateTimePicker m_pFromDate = null;
    public CDateTimePicker m_pToDate = null;
    public CButton m_pRefresh = null;

    public CPageBookTSt()
    {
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
            FlowLayoutPanel pComponent = null;

            this.BackColor = Color.White;
            Text = CTranslator.Translate("PageBookTSt" + "_" + "4BBF1CD5", "Knjiga TST");

            // The window manager raises KeyDown for every page. OnKeyDown ignores it unless this
            // page is selected.
            CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);
            PageRemoved += new EventHandler(OnPageRemoved);

            m_pLayout = new CPanel();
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
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            m_pDataGrid.MultiSelect = true;
            // Only the amount column is flagged for the grid summary. The cumulative column
            // already holds running totals, so it is not summed.
            m_pDataGrid.m_bSummary = true;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
            // Hidden key columns are kept on every row. iComputer and iSequence match the two keys
            // that Add clears on the entry dialog.
            CDataGridViewTextBoxColumn pColumnComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null); pColumnComputer.Visible = false; m_pDataGrid.Columns.Add(pColumnComputer);
            CDataGridViewTextBoxColumn pColumnSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null); pColumnSequence.Visible = false; m_pDataGrid.Columns.Add(pColumnSequence);
            CDataGridViewTextBoxColumn pColumniDocument = new CDataGridViewTextBoxColumn("iDocument", "iDocument", typeof(int), null); pColumniDocument.Visible = false; m_pDataGrid.Columns.Add(pColumniDocument);
            CDataGridViewTextBoxColumn pColumniStatus = new CDataGridViewTextBoxColumn("iStatus", "iStatus", typeof(int), null); pColumniStatus.Visible = false; m_pDataGrid.Columns.Add(pColumniStatus);
            CDataGridViewTextBoxColumn pColumniOffice = new CDataGridViewTextBoxColumn("iOffice", "iOffice", typeof(int), null); pColumniOffice.Visible = false; m_pDataGrid.Columns.Add(pColumniOffice);
            CDataGridViewTextBoxColumn pColumniType = new CDataGridViewTextBoxColumn("iType", "iType", typeof(int), null); pColumniType.Visible = false; m_pDataGrid.Columns.Add(pColumniType);
            CDataGridViewTextBoxColumn pColumnDocument = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageBookTSt" + "_" + "DOCUMENT", "Dokument"), typeof(string), null); pColumnDocument.m_bMarked = true; pColumnDocument.Width = 110; m_pDataGrid.Columns.Add(pColumnDocument);
            CDataGridViewTextBoxColumn pColumnDate = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageBookTSt" + "_" + "DATE", "Datum"), typeof(System.DateTime), "dd.MM.yyyy"); pColumnDate.Width = 70; m_pDataGrid.Columns.Add(pColumnDate);
            CDataGridViewTextBoxColumn pColumnDescription = new CDataGridViewTextBoxColumn("sDescription", CTranslator.Translate("PageBookTSt" + "_" + "4BBF23AA", "Vsebina"), typeof(string), null); m_pDataGrid.Columns.Add(pColumnDescription);
            CDataGridViewTextBoxColumn pServicesTotal = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageBookTSt" + "_" + "4BBF23AD", "Znesek"), typeof(decimal), "N2"); pServicesTotal.Width = 75; pServicesTotal.m_bSummary = true; m_pDataGrid.Columns.Add(pServicesTotal);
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
            pComponent.Dock = DockStyle.Fill;
            pAdd["pShortcuts"].Controls.Add(pComponent);
            CWndManager.Instance.AddShortcutButton(pComponent, Keys.F1, CTranslator.Translate("PageBookTSt" + "_" + "ADDLOWER", "dodaj"));
            CWndManager.Instance.AddShortcutButton(pComponent, Keys.F2, CTranslator.Translate("PageBookTSt" + "_" + "UPDATELOWER", "popravi"));
            CWndManager.Instance.AddShortcutButton(pComponent, Keys.F12, CTranslator.Translate("PageBookTSt" + "_" + "BOOKLOWER", "knjiži"));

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
            InitializeCompanies();
            m_pCompany.m_bEventsDisabled = false;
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

    public enum PrintType
    {
        DataGrid = 1,
        Printer = 2,
        ExportCSV = 3,
        ExportTXT = 4
    }

    public void Add()
    {
        try
        {
            // The dialog instance is shared. Both keys are cleared so it does not start from a
            // previously chosen entry.
            CWndAddBookTSt.Instance.m_iComputer = null;
            CWndAddBookTSt.Instance.m_iSequence = null;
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
            CCommunicationDocument pMessageData = data[0] as CCommunicationDocument;
            // The summary-only choice is written to the options before rendering, so the next
            // preview starts with it. The options are saved even when the column is absent.
            if (CWndPrintPreview.Instance.GetDisplayColumn("bSummaryOnly") != null) COptions.m_pOptions["Options"]["Documents"]["BookTSt"].SetAttribute("bSummaryOnly", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("bSummaryOnly").Checked));
            COptions.SaveOptions();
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
        return null;
    }

    public void Print(PrintType pPrintType, bool bFetchData)
    {
        try
        {
            CCommunicationDocument pMessageData = null;
            // With bFetchData false, an empty document is used and no request is sent. Value
            // changes and initialization use this path, while Refresh and Print fetch.
            if (!bFetchData)
            {
                pMessageData = new CCommunicationDocument();
            }
            else
            {
                // The book covers a single year. If the two dates fall in different years, an
                // error is shown and an empty document is used instead of querying.
                if (m_pFromDate.Value.Year != m_pToDate.Value.Year)
                {
                    CDebug.Show(CTranslator.Translate("PageBookTSt" + "_" + "4BBF2B2B", "Izpis knjige je mogoč le znotraj istega leta."), CDebug.Error);
                    pMessageData = new CCommunicationDocument();
                }
                else
                {
                    CCommunicationDocument pMessageInput = new CCommunicationDocument();
                    pMessageInput["Packet"].AppendChild(pMessageInput.CreateElement("GetDocuments"));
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
                object[] data = new object[] { pMessageData };
                CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintCallBack), data);
                CCommon.SetPrintPreviewDefaults(null, 1, null, null);
                CWndPrintPreview.Instance.ShowDialog();
            }
            else
            {
                StringBuilder sOut = null;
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
                Print(PrintType.Printer, true);
            }
            if (pSender == m_pRefresh)
            {
                Print(PrintType.DataGrid, true);
            }
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
            {
                Add();
            }
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
            {
                Update();
            }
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

    public void OnValueChanged(object pSender, EventArgs e)
    {
        try
        { 
            // On a company change the office list is reloaded first. The grid is then shown with
            // no fetched data.
            if (pSender == m_pCompany)
            {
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
                return;
            }

            // process

            switch (e.KeyCode)
            {
                case Keys.F1:
                    Add();
                    e.Handled = true;
                    break;
                case Keys.F2:
                    Update();
                    e.Handled = true;
                    break;
                case Keys.F12:
                    Book();
                    e.Handled = true;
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
