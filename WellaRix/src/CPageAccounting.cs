/*
 * Shows accounting postings from the service in a filtered, read-only grid and lets the user pick
 * an export type for them. The page is a single instance: the constructor registers itself in
 * m_pInstance, and Instance creates it on first use, building the layout, the filters and ten grid
 * columns once. InitializePage fills the company and office lists through FillComboBox and clears
 * the grid. Any change of company, office or date empties m_pRDocuments and reprints the grid, so
 * rows come back only when Refresh calls Print with bFetchData, which sends GetAccounting and
 * parses its Accounting elements into TTargetRow objects. Export reuses the rows of the last fetch
 * without a new request, and most methods catch their own exceptions, report them through CDebug
 * and do not rethrow.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows.Forms;

partial class CPageAccounting : CPage
{
    /* Constructors */
    public CPageAccounting()
    {
        // bDispose ends true on each path that reaches one of its assignments (early return,
        // finished build, handled exception), so the finally calls base.Dispose only when control
        // leaves before any of them, such as an exception thrown inside the catch block itself.
        bool bDispose = false;

        try
        {
            // A second construction while an instance exists returns here, so that object gets no
            // layout or controls and m_pInstance keeps pointing at the first page.
            if (CPageAccounting.m_pInstance != null)
            {
                bDispose = true;

                return;
            }

            // Registered before the build, so a failure handled below still leaves this partly
            // built page as the shared instance.
            CPageAccounting.m_pInstance = this;

            CDataGridViewTextBoxColumn pColumn;

            BackColor = Color.White;
            // Translation keys are the page prefix plus a local key, so this looks up
            // "PageAccounting_503E0914", and the second argument is the text used with it.
            Text = CTranslator.Translate(CPageAccounting.m_sLocalHeader + "503E0914", "Izvoz v rač.");

            // Starts with an empty response document, so Print finds no rows until a fetch fills
            // it.
            m_pRDocuments = new CCommunicationDocument();
            m_pStorages = new Hashtable();

            /* Layout */

            m_pLayout = new CPanel();
            // The markup lays out a 240px filter column and a grid that fills the rest; each id
            // names a cell that the lines below reach through the panel's indexer to place a
            // control.
            m_pLayout.Initialize
            (
                "<table>" +
                    "<tr height=\"*\">" +
                        "<td width=\"240px\">" +
                            "<table>" +
                                "<tr height=\"*\">" +
                                    "<td width=\"*\">" +
                                        "<table>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate(CPageAccounting.m_sLocalHeader + "COMPANY", "Podjetje")) + "</td>" +
                                                "<td width=\"140px\" id=\"pCompany\"></td>" +
                                            "</tr>" +

                                            "<tr height=\"22px\">" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate(CPageAccounting.m_sLocalHeader + "OFFICE", "Poslovalnica")) + "</td>" +
                                                "<td width=\"140px\" id=\"pOffice\"></td>" +
                                            "</tr>" +

                                            "<tr height=\"22px\">" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate(CPageAccounting.m_sLocalHeader + "DATEFROM", "Datum od")) + "</td>" +
                                                "<td width=\"140px\" id=\"pFromDate\"></td>" +
                                            "</tr>" +

                                            "<tr height=\"22px\">" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate(CPageAccounting.m_sLocalHeader + "DATETO", "Datum do")) + "</td>" +
                                                "<td width=\"140px\" id=\"pToDate\"></td>" +
                                            "</tr>" +

                                            "<tr height=\"21px\">" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate(CPageAccounting.m_sLocalHeader + "4BFE8015", "Konto")) + "</td>" +
                                                "<td width=\"140px\" id=\"pAccount\"></td>" +
                                            "</tr>" +

                                            "<tr height=\"20px\">" +
                                                "<td width=\"75px\" id=\"pRefresh\"></td>" +
                                            "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                "</tr>" +

                                "<tr height=\"20px\">" +
                                    "<td width=\"90px\">" + CXml.Escape(CTranslator.Translate(CPageAccounting.m_sLocalHeader + "EXPORTDATA", "Izvoz podatkov")) + "</td>" +
                                    "<td width=\"80px\" id=\"pExportType\"></td>" +
                                    "<td width=\"50px\" id=\"pExport\"></td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +

                        "<td width=\"*\" id=\"pDataGrid\"></td>" +
                    "</tr>" +
                "</table>"
            );

            Controls.Add(m_pLayout);

            m_pCompany = new CComboBox();
            m_pLayout["pCompany"].Controls.Add(m_pCompany);
            // Company, office and both dates share OnValueChanged, which empties the loaded rows
            // and reprints the grid; the account box below has no such handler, so its text takes
            // effect only on Refresh.
            m_pCompany.ValueChanged += new EventHandler(OnValueChanged);

            m_pOffice = new CComboBox();
            m_pLayout["pOffice"].Controls.Add(m_pOffice);
            m_pOffice.ValueChanged += new EventHandler(OnValueChanged);

            m_pAccount = new CTextBox(typeof(string));
            m_pLayout["pAccount"].Controls.Add(m_pAccount);

            m_pRefresh = new CButton();
            m_pRefresh.Text = CTranslator.Translate(CPageAccounting.m_sLocalHeader + "REFRESH", "Osveži");
            // Refresh and Export share OnSubmit, which tells them apart by the source object.
            m_pRefresh.Submit += new EventHandler(OnSubmit);
            m_pLayout["pRefresh"].Controls.Add(m_pRefresh);

            m_pFromDate = new CDateTimePicker();
            m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
            // Defaults to the current month: the first day at 00:00:00 here, and for the end date
            // the last day at 23:59:59, which DaysInMonth gives as 30 for a 30-day month.
            m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 00, 00, 00);
            // The value is set before ValueChanged is subscribed, so the default starts no print.
            m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);

            m_pToDate = new CDateTimePicker();
            m_pLayout["pToDate"].Controls.Add(m_pToDate);
            m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
            m_pToDate.ValueChanged += new EventHandler(OnValueChanged);

            // Rows reach the grid only through Print, since the user cannot add, delete or edit
            // them; MultiSelect lets several rows be selected at once.
            m_pDataGrid = new CDataGridView();
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            m_pDataGrid.ReadOnly = true;
            m_pDataGrid.m_bSummary = true;
            m_pDataGrid.MultiSelect = true;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // Columns are added in the exact order of the ten values Print passes to Rows.Add, so
            // adding, removing or moving a column needs the same change there.
            pColumn = new CDataGridViewTextBoxColumn(
                "pCreated",
                CTranslator.Translate(CPageAccounting.m_sLocalHeader + "DATE", "Datum"),
                typeof(DateTime),
                "dd.MM.yyyy"
            );
            pColumn.m_bMarked = true;
            pColumn.Width = 80;
            pColumn.m_bSortable = true;
            m_pDataGrid.Columns.Add(pColumn);

            pColumn = new CDataGridViewTextBoxColumn(
                "sDocument",
                CTranslator.Translate(CPageAccounting.m_sLocalHeader + "DOCUMENT", "Dokument"),
                typeof(string),
                null
            );
            pColumn.Width = 120;
            pColumn.m_bSortable = true;
            m_pDataGrid.Columns.Add(pColumn);

            pColumn = new CDataGridViewTextBoxColumn(
                "sCostCenter",
                CTranslator.Translate(CPageAccounting.m_sLocalHeader + "5093EB8C", "Stroškovno mesto"),
                typeof(string),
                null
            );
            pColumn.Width = 90;
            pColumn.m_bSortable = true;
            m_pDataGrid.Columns.Add(pColumn);

            pColumn = new CDataGridViewTextBoxColumn(
                "sAccount",
                CTranslator.Translate(CPageAccounting.m_sLocalHeader + "4BBF243F", "Konto"),
                typeof(string),
                null
            );
            pColumn.Width = 90;
            pColumn.m_bSortable = true;
            m_pDataGrid.Columns.Add(pColumn);

            // The [S] suffix goes with InitializePage, which shows this column only to service
            // users.
            pColumn = new CDataGridViewTextBoxColumn(
                "sFunction",
                CTranslator.Translate(CPageAccounting.m_sLocalHeader + "5023F86D", "Funkcija") + " [S]",
                typeof(string),
                null
            );
            pColumn.Width = 120;
            pColumn.m_bSortable = true;
            m_pDataGrid.Columns.Add(pColumn);

            pColumn = new CDataGridViewTextBoxColumn(
                "sDescription",
                CTranslator.Translate(CPageAccounting.m_sLocalHeader + "4BBF2445", "Opis za izvoz"),
                typeof(string),
                null
            );
            pColumn.Width = 230;
            pColumn.m_bSortable = true;
            m_pDataGrid.Columns.Add(pColumn);

            pColumn = new CDataGridViewTextBoxColumn(
                "sPartnerCipher",
                CTranslator.Translate(CPageAccounting.m_sLocalHeader + "4BC5A40B", "Šifra stranke"),
                typeof(string),
                null
            );
            pColumn.Width = 100;
            pColumn.m_bSortable = true;
            m_pDataGrid.Columns.Add(pColumn);

            pColumn = new CDataGridViewTextBoxColumn(
                "sPartnerTitle",
                CTranslator.Translate(CPageAccounting.m_sLocalHeader + "4BBF2447", "Stranka"),
                typeof(string),
                null
            );
            // No width is set here, unlike the other columns.
            pColumn.m_bSortable = true;
            m_pDataGrid.Columns.Add(pColumn);

            // Breme and Dobro each hold one side of a posting: Print puts a row's iValue into
            // exactly one of them by its AccountType and leaves the other null.
            pColumn = new CDataGridViewTextBoxColumn
            (
                "iDebit",
                CTranslator.Translate(CPageAccounting.m_sLocalHeader + "4BBF244D", "Breme") + "\r\n" + CTranslator.Translate(CPageAccounting.m_sLocalHeader + "509D1F4C", "Debet"),
                typeof(decimal),
                "N2"
            );
            pColumn.Width = 75;
            pColumn.m_bSummary = true;
            pColumn.m_bSortable = true;
            m_pDataGrid.Columns.Add(pColumn);

            pColumn = new CDataGridViewTextBoxColumn
            (
                "iCredit",
                CTranslator.Translate(CPageAccounting.m_sLocalHeader + "4BBF2450", "Dobro") + "\r\n" + CTranslator.Translate(CPageAccounting.m_sLocalHeader + "509D1F5B", "Kredit"),
                typeof(decimal),
                "N2"
            );
            pColumn.Width = 75;
            pColumn.m_bSummary = true;
            pColumn.m_bSortable = true;
            m_pDataGrid.Columns.Add(pColumn);

            m_pExportType = new CComboBox();
            m_pLayout["pExportType"].Controls.Add(m_pExportType);
            // OnValueChanged has no branch for this combo, so choosing a type only changes
            // m_pValue, which OnSubmit reads when Export is pressed.
            m_pExportType.ValueChanged += new EventHandler(OnValueChanged);
            // The first item carries a null value, which OnSubmit treats as no export type chosen;
            // SAOP carries PrintType.ExportSaop for the cast in OnSubmit.
            m_pExportType.Items.Add(new CComboBoxItem(null, CTranslator.Translate(CPageAccounting.m_sLocalHeader + "SELECTEXPORTTYPE", "Izberite tip izvoza")));
            m_pExportType.Items.Add(new CComboBoxItem(CPageAccounting.PrintType.ExportSaop, "SAOP"));
            m_pExportType.SelectedIndex = 0;

            m_pExport = new CButton();
            m_pExport.Text = CTranslator.Translate(CPageAccounting.m_sLocalHeader + "EXPORT", "Izvoz");
            m_pExport.Submit += new EventHandler(OnSubmit);
            m_pLayout["pExport"].Controls.Add(m_pExport);

            bDispose = true;
        }
        catch (Exception pException)
        {
            // The report joins the exception's message and its own trace with
            // Environment.StackTrace, the stack at this handler; it is logged, written, mailed and
            // shown, and the exception is not rethrown, so the caller goes on as if the call had
            // finished.
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);

            bDispose = true;
        }
        finally
        {
            if (!bDispose) base.Dispose(true);
        }
    }

    /* Destructors */
    private void Destroy()
    {
        // Called from Dispose(true) before the base class cleans up; it releases nothing of its
        // own.
        try
        {
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    /* Public static properties */
    public static CPageAccounting Instance
    {
        get
        {
            try
            {
                // Created on first access only; the constructor also stores itself in m_pInstance,
                // so both assignments refer to the same object.
                if (CPageAccounting.m_pInstance == null) CPageAccounting.m_pInstance = new CPageAccounting();
            }
            catch (Exception pException)
            {
                string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

                CDebug.Debug(sStackTrace);
                CDebug.Write(sStackTrace);
                CDebug.SendMail("Debug report", sStackTrace);
                CDebug.Show(sStackTrace, CDebug.Error);
            }

            return CPageAccounting.m_pInstance;
        }
    }

    /* Public methods */

    public override void InitializePage()
    {
        try
        {
            // Events stay off across both fills, so neither combo's ValueChanged reaches
            // OnValueChanged and starts an extra print during setup.
            m_pCompany.m_bEventsDisabled = true;
            m_pOffice.m_bEventsDisabled = true;

            InitializeCompanies();
            // Offices come after companies because the office list is narrowed by the company just
            // selected.
            InitializeOffices();

            m_pCompany.m_bEventsDisabled = false;
            m_pOffice.m_bEventsDisabled = false;

            // Only a session with m_bServiceUser sees sFunction; without a session the column is
            // hidden.
            if (CManager.m_pSession != null && CManager.m_pSession.m_bServiceUser) m_pDataGrid.Columns["sFunction"].Visible = true;
            else m_pDataGrid.Columns["sFunction"].Visible = false;

            // Opening the page drops the rows of an earlier visit and shows an empty grid; data
            // arrives only through Refresh.
            m_pRDocuments = new CCommunicationDocument();
            Print(CPageAccounting.PrintType.DataGrid, false);
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    public override void InitializeButtons()
    {
        try
        {
            base.InitializeButtons();
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    public override void OnSubmit(object pSource, EventArgs pArguments)
    {
        try
        {
            // Submits while this page is not the parent's selected page are ignored, and
            // base.OnSubmit is then not reached either.
            if (m_pParent == null || m_pParent.SelectedPage != this) return;

            if (pSource == m_pRefresh)
            {
                // Cleared first, then Print fetches and replaces it with the response, or with an
                // empty document when Send gives none.
                m_pRDocuments = new CCommunicationDocument();
                Print(CPageAccounting.PrintType.DataGrid, true);
            }

            if (pSource == m_pExport)
            {
                // The null-valued first item means no choice; the early return also skips
                // base.OnSubmit.
                if (m_pExportType.m_pValue == null)
                {
                    CDebug.Show(CTranslator.Translate(CPageAccounting.m_sLocalHeader + "EXPORTTYPENOTSELECTED", "Tip izvoza ni izbran."), CDebug.Error);

                    return;
                }
                // Export passes bFetchData false, so it works on the rows of the last Refresh;
                // after any filter change those rows are gone until the next Refresh.
                Print((CPageAccounting.PrintType)m_pExportType.m_pValue, false);
            }

            // Reached for Refresh, for a valid Export and for any other source, after this page's
            // own handling.
            base.OnSubmit(pSource, pArguments);
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    public void OnValueChanged(object pSource, EventArgs pArguments)
    {
        try
        {
            if (pSource == m_pCompany)
            {
                // The office list depends on the company, so it is refilled first with its events
                // off; the chosen office is kept only when the new list has it, and this branch
                // prints once.
                InitializeOffices();

                m_pRDocuments = new CCommunicationDocument();
                Print(CPageAccounting.PrintType.DataGrid, false);
            }

            // Office and date changes do the same reset: the old rows no longer match the filter,
            // so they are dropped and the grid is cleared instead of refetched.
            if (pSource == m_pOffice)
            {
                m_pRDocuments = new CCommunicationDocument();
                Print(CPageAccounting.PrintType.DataGrid, false);
            }

            if (pSource == m_pFromDate)
            {
                m_pRDocuments = new CCommunicationDocument();
                Print(CPageAccounting.PrintType.DataGrid, false);
            }

            if (pSource == m_pToDate)
            {
                m_pRDocuments = new CCommunicationDocument();
                Print(CPageAccounting.PrintType.DataGrid, false);
            }
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Fills the company filter with an empty entry (all companies) and the service's companies.
    /// </summary>
    public void InitializeCompanies()
    {
        try
        {
            // With no filter attribute FillComboBox always sends GetCompanies; each Company row
            // gives iCompany as the item value and sTitle as its text.
            FillComboBox(m_pCompany, "GetCompanies", "Company", "iCompany", null, null, CTranslator.Translate(CPageAccounting.m_sLocalHeader + "ALLCOMPANIES", "Vsa podjetja"));
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Offices are offered only within a chosen company.
    /// </summary>
    public void InitializeOffices()
    {
        try
        {
            // The chosen company's iCompany is sent as the filter; with the all-companies entry
            // (null) no request is sent and only the all-offices entry remains.
            FillComboBox(m_pOffice, "GetOffices", "Office", "iOffice", "iCompany", m_pCompany.m_pValue, CTranslator.Translate(CPageAccounting.m_sLocalHeader + "ALLOFFICES", "Vse poslovalnice"));
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Loads the postings and shows or exports them. With bFetchData the service's Accounting rows
    /// (table TAccounting of CCommon.m_aTables) of the chosen company, office, period and account
    /// are fetched into m_pRDocuments; without it the rows already in m_pRDocuments are used (an
    /// empty document after a filter change, so the grid is cleared until Refresh).
    /// A row carries the fields of TTargetRow: one iValue with its iAccountType (1 debit,
    /// 2 credit), shown in the Breme or the Dobro column.
    /// </summary>
    public void Print(CPageAccounting.PrintType pPrintType, bool bFetchData)
    {
        try
        {
            if (bFetchData)
            {
                // A new request is built for each fetch; its GetAccounting element carries the
                // filters as attributes.
                CCommunicationDocument pRequest = new CCommunicationDocument();

                pRequest["Packet"].AppendChild(pRequest.CreateElement("GetAccounting"));

                pRequest["Packet"]["GetAccounting"].SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
                // The all-companies and all-offices entries carry null, which is passed through
                // ObjToXml like any chosen key.
                pRequest["Packet"]["GetAccounting"].SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
                // Whole days, whatever time the pickers hold.
                pRequest["Packet"]["GetAccounting"].SetAttribute("pFromDate", CXml.ObjToXml(new DateTime(m_pFromDate.Value.Year, m_pFromDate.Value.Month, m_pFromDate.Value.Day, 0, 0, 0)));
                // For example, an end picker set to 10:15 sends the same day at 23:59:59, so
                // postings later that day are included.
                pRequest["Packet"]["GetAccounting"].SetAttribute("pToDate", CXml.ObjToXml(new DateTime(m_pToDate.Value.Year, m_pToDate.Value.Month, m_pToDate.Value.Day, 23, 59, 59)));

                // An empty account box asks for every account.
                string sAccount = m_pAccount.m_pValue as string;
                // The text is trimmed before sending, so "  2000 " goes out as "2000", and
                // whitespace alone counts as empty.
                if (sAccount != null && sAccount.Trim() != "") pRequest["Packet"]["GetAccounting"].SetAttribute("sAccount", CXml.ObjToXml(sAccount.Trim()));

                // The flag arguments match those FillComboBox passes for its own requests.
                CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

                // A missing or non-document reply becomes an empty document, so the grid is
                // cleared rather than left with stale rows.
                m_pRDocuments = (pResponse != null) ? pResponse : new CCommunicationDocument();
            }

            ArrayList aRows = new ArrayList();

            // Only element children named Accounting become rows; text, comments and elements of
            // other names are skipped.
            foreach (System.Xml.XmlNode pNode in m_pRDocuments["Packet"].ChildNodes)
            {
                System.Xml.XmlElement pElement = pNode as System.Xml.XmlElement;

                if (pElement == null || pElement.Name != "Accounting") continue;

                CPageAccounting.TTargetRow pRow = new CPageAccounting.TTargetRow();

                pRow.m_sDocument = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sDocument")) as string;
                // When XmlToObj gives null the type is Unknown; a number other than 1 or 2 is kept
                // as cast, and either way the value lands in neither amount column.
                object pType = CXml.XmlToObj(typeof(int), pElement.GetAttribute("iAccountType"));
                pRow.m_iAccountType = (pType != null) ? (CPageAccounting.AccountType)(int)pType : CPageAccounting.AccountType.Unknown;
                object pCreated = CXml.XmlToObj(typeof(DateTime), pElement.GetAttribute("pCreated"));
                // Without a date the field keeps default(DateTime), which is DateTime.MinValue.
                if (pCreated != null) pRow.m_pCreated = (DateTime)pCreated;
                pRow.m_sCostCenter = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sCostCenter")) as string;
                pRow.m_sAccount = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sAccount")) as string;
                pRow.m_sFunction = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sFunction")) as string;
                pRow.m_sDescription = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sDescription")) as string;
                object pValue = CXml.XmlToObj(typeof(decimal), pElement.GetAttribute("iValue"));
                // A missing amount counts as 0.
                pRow.m_iValue = (pValue != null) ? (decimal)pValue : 0m;
                pRow.m_sPartnerCipher = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sPartnerCipher")) as string;
                pRow.m_sPartnerTitle = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sPartnerTitle")) as string;

                aRows.Add(pRow);
            }

            // Only the grid type draws; ExportSaop still parses the rows above but goes no
            // further.
            if (pPrintType == CPageAccounting.PrintType.DataGrid)
            {
                // Cleared before adding, so each print shows just the current rows.
                m_pDataGrid.Rows.Clear();

                foreach (CPageAccounting.TTargetRow pRow in aRows)
                {
                    // Values follow the column order set in the constructor; for example, a row
                    // with iAccountType 2 and iValue 150.5 puts 150.50 (N2) under Dobro/Kredit and
                    // null under Breme/Debet.
                    m_pDataGrid.Rows.Add(new object[]
                    {
                        pRow.m_pCreated,
                        pRow.m_sDocument,
                        pRow.m_sCostCenter,
                        pRow.m_sAccount,
                        pRow.m_sFunction,
                        pRow.m_sDescription,
                        pRow.m_sPartnerCipher,
                        pRow.m_sPartnerTitle,
                        (pRow.m_iAccountType == CPageAccounting.AccountType.Debit) ? (object)pRow.m_iValue : null,
                        (pRow.m_iAccountType == CPageAccounting.AccountType.Credit) ? (object)pRow.m_iValue : null
                    });
                }
            }

            // PrintType.ExportSaop: the tree names the SAOP export but defines neither its file
            // layout nor where it is written (no setting, no dialog), so nothing is written for it.
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Fills a filter with an empty entry sAll and the sRow rows sCommand answers (narrowed by
    /// sFilter = pFilter when sFilter is given, none while that value is not chosen). The choice is
    /// kept when the new list has it, and filling it starts no events.
    /// </summary>
    private void FillComboBox(CComboBox pComboBox, string sCommand, string sRow, string sKey, string sFilter, object pFilter, string sAll)
    {
        try
        {
            // The previous choice and event state are saved so they can be put back after the
            // refill.
            object pPrevious = pComboBox.m_pValue;
            bool bEventsDisabled = pComboBox.m_bEventsDisabled;

            // Events stay off while the list is rebuilt, so clearing and reselecting do not fire
            // ValueChanged into OnValueChanged.
            pComboBox.m_bEventsDisabled = true;
            pComboBox.Items.Clear();
            // The null-valued first entry stands for all; callers pass that null on as their
            // filter value.
            pComboBox.Items.Add(new CComboBoxItem(null, sAll));

            // A request is sent when there is no filter, or when the filter has a value; for
            // example, offices with company null skip the request and keep only sAll.
            if (sFilter == null || pFilter != null)
            {
                CCommunicationDocument pRequest = new CCommunicationDocument();

                pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
                // The filter travels as one attribute named by sFilter, such as iCompany="…" on
                // GetOffices.
                if (sFilter != null) pRequest["Packet"][sCommand].SetAttribute(sFilter, CXml.ObjToXml(pFilter));

                CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

                if (pResponse != null)
                {
                    foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
                    {
                        System.Xml.XmlElement pElement = pNode as System.Xml.XmlElement;

                        // Each matching row gives its sKey attribute as an int value and sTitle as
                        // the text; rows of other names are ignored.
                        if (pElement != null && pElement.Name == sRow) pComboBox.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pElement.GetAttribute(sKey)), CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string));
                    }
                }
            }

            // Index 0 is selected first so that something is selected even if the earlier value is
            // no longer in the list.
            pComboBox.SelectedIndex = 0;
            if (pPrevious != null) pComboBox.m_pValue = pPrevious;

            // Restored rather than set to false, so a caller that disabled events, as
            // InitializePage does, keeps them off.
            pComboBox.m_bEventsDisabled = bEventsDisabled;
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    /* Protected overridden methods */
    protected override void Dispose(bool bDisposing)
    {
        // Destroy runs first and base.Dispose(true) sits in finally, so the base class is disposed
        // even if Destroy throws.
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
        else base.Dispose(false);
    }

    /* Private constants */
    private const string m_sLocalHeader = "PageAccounting_";

    /* Public static fields */
    public static CPageAccounting m_pInstance;

    /* Public fields */
    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
    /// <summary>
    /// Holds the last GetAccounting reply or an empty document; Print reads its Packet children,
    /// and filter changes reset it.
    /// </summary>
    public CCommunicationDocument m_pRDocuments;
    public Hashtable m_pStorages;

    /// <summary>
    /// m_pValue is the selected company's iCompany, or null for all companies.
    /// </summary>
    public CComboBox m_pCompany;
    /// <summary>
    /// m_pValue is the selected office's iOffice, or null for all offices; it is refilled whenever
    /// the company changes.
    /// </summary>
    public CComboBox m_pOffice;
    public CDateTimePicker m_pFromDate;
    public CDateTimePicker m_pToDate;
    /// <summary>
    /// m_pValue is a PrintType value, or null while the first entry is selected.
    /// </summary>
    public CComboBox m_pExportType;
    public CButton m_pExport;
    /// <summary>
    /// Created for string values, so Print reads its m_pValue as a string.
    /// </summary>
    public CTextBox m_pAccount;
    public CButton m_pRefresh;

    /* Public classes */
    public enum PrintType { DataGrid = 1, ExportSaop = 2 };

    /// <summary>
    /// Unknown (0) is used when iAccountType gives no value; rows of that type show no amount.
    /// </summary>
    public enum AccountType { Unknown = 0, Debit = 1, Credit = 2 };

    /// <summary>
    /// One parsed Accounting element; Print builds these from the reply and turns each into a grid
    /// row.
    /// </summary>
    public class TTargetRow
    {
        public string m_sDocument;
        public CPageAccounting.AccountType m_iAccountType;
        public DateTime m_pCreated;
        public string m_sCostCenter;
        public string m_sAccount;
        public string m_sFunction;
        public string m_sDescription;
        /// <summary>
        /// The amount for either side; m_iAccountType decides whether it is shown as debit or as
        /// credit.
        /// </summary>
        public decimal m_iValue;
        public string m_sPartnerCipher;
        public string m_sPartnerTitle;
    }
}
