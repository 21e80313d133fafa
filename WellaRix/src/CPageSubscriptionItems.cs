/*
 * Shows one shared page listing the subscription items found in documents fetched from the server,
 * filtered by company, office, cash register and partner, and can write the same rows to a CSV or
 * TXT file. Filter changes go through OnValueChanged, which refills the lower filter lists and
 * calls Print. Print sends GetDocuments, keeps the reply in m_pRDocuments and turns every item
 * with a subscription begin into one grid row. Exports call Print without fetching, so they reuse
 * m_pRDocuments and the grid's visible columns and formats. InitializePage must fill companies,
 * offices and cashiers in that order before the first load, since each list is filtered by the
 * value above it. The row arrays Print builds and the grid's columns share one order, and both the
 * grid fill and the export rely on it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.IO.Compression;
using System.Net.Mail;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Management;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Diagnostics;

partial class CPageSubscriptionItems: CPage
{
    /// <summary>
    /// The single page object; the constructor and Instance both go through this field, so the page
    /// is built only once and survives being closed.
    /// </summary>
    public static CPageSubscriptionItems m_pInstance;

    /// <summary>
    /// Its named cells, such as pCompany or pDataGrid, are looked up by id to host each control, so
    /// every id used below must exist in the markup passed to Initialize.
    /// </summary>
    public CPanel       m_pLayout;
    public bool         m_bSummarize;
    /// <summary>
    /// Rows are filled from the object arrays Print builds, one value per column in the order the
    /// columns are added in the constructor. The export also reads those arrays by column index, so
    /// columns and arrays must be changed together.
    /// </summary>
    public CDataGridView m_pDataGrid;
    /// <summary>
    /// Shared by every row; all three items it holds send their clicks to OnSubmit.
    /// </summary>
    public ContextMenuStrip m_pMenu;
    /// <summary>
    /// Its value is a company id, or null for the first item, which stands for every company; Print
    /// passes this value as the iCompany filter.
    /// </summary>
    public CComboBox    m_pCompany;
    /// <summary>
    /// Holds an office id or null; InitializeOffices refills it from the chosen company.
    /// </summary>
    public CComboBox    m_pOffice;
    /// <summary>
    /// Holds a cash register id or null; InitializeCashiers adds registers only when an office is
    /// chosen.
    /// </summary>
    public CComboBox    m_pCashier;
    /// <summary>
    /// Free text used only to look up a partner; the partner filter itself is kept in m_iPartner.
    /// </summary>
    public CTextBox     m_pPartnerSearch;
    /// <summary>
    /// The partner id sent as iPartner with GetDocuments, or null for no partner filter.
    /// SelectPartner sets it, and OnLostFocus clears it when the search box is emptied.
    /// </summary>
    public ValueType    m_iPartner;
    /// <summary>
    /// Each item's value is a boxed PrintType, or null for the placeholder item, which OnSubmit
    /// rejects before exporting.
    /// </summary>
    public CComboBox    m_pExportType;
    public CButton      m_pExport;
    /// <summary>
    /// Chooses what Print does with the rows it builds: DataGrid fills the grid, and ExportCSV and
    /// ExportTXT write a file with a semicolon or a tab between fields.
    /// </summary>
    public enum PrintType
    {
        DataGrid    = 1,
        Printer     = 2,
        ExportCSV   = 3,
        ExportTXT   = 4
    }
    /// <summary>
    /// Holds the last GetDocuments reply, or an empty document. Print reads documents from its
    /// Packet element on every call, so an export writes what the last load returned without asking
    /// the server again.
    /// </summary>
    public CCommunicationDocument m_pRDocuments;

    //Constructor
    public CPageSubscriptionItems()
    {
        // Every handled exit below sets this flag, including the early return and the catch, so
        // the finally disposes the half-built control only when an exit is skipped, such as when
        // the report inside the catch throws.
        bool bDisposing = false;
        try
        {
            // A second construction returns before any control is built, leaving that object
            // empty; m_pInstance keeps pointing at the first page.
            if (m_pInstance != null)
            {
                bDisposing = true;
                return;
            }
            // Assigned before any control is built, so if a later step throws, m_pInstance still
            // refers to this partly built page and Instance returns it.
            m_pInstance    = this;

            BackColor               = Color.White;
            Text                    = CTranslator.Translate("PageSubscriptionItems" + "_" + "4C0D144F", "Naročniški artikli");
            PageRemoved            += new EventHandler(OnPageRemoved);
            // A new document already carries a Packet element, since requests append to it. Print
            // can therefore walk it before the first load and simply finds no documents.
            m_pRDocuments           = new CCommunicationDocument();

            m_pLayout               = new CPanel();
            // The left column is fixed at 240px and the grid cell takes the remaining width. The
            // export row's cells add up to 90 + 80 + 50 = 220px, which fits inside it.
            m_pLayout.Initialize(
                "<table>" +
                    "<tr height=\"*\">" +
                        "<td width=\"240px\">" +
                            "<table>" +
                                "<tr height=\"*\">" +
                                    "<td width=\"*\">" +
                                        "<table>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageSubscriptionItems" + "_" + "COMPANY", "Podjetje")) + "</td>" +
                                                "<td width=\"140px\" id=\"pCompany\"></td>" +
                                            "</tr>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageSubscriptionItems" + "_" + "OFFICE", "Poslovalnica")) + "</td>" +
                                                "<td width=\"140px\" id=\"pOffice\"></td>" +
                                            "</tr>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageSubscriptionItems" + "_" + "CASHIER", "Blagajna")) + "</td>" +
                                                "<td width=\"140px\" id=\"pCashier\"></td>" +
                                            "</tr>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageSubscriptionItems" + "_" + "PARTNER", "Partner")) + "</td>" +
                                                "<td width=\"140px\" id=\"pPartnerSearch\"></td>" +
                                            "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                "</tr>" +
                                "<tr height=\"20px\">" +
                                    "<td width=\"90px\">" + CXml.Escape(CTranslator.Translate("PageSubscriptionItems" + "_" + "EXPORTDATA", "Izvoz podatkov")) + "</td>" +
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

            // The three filter lists share one ValueChanged handler, which tells them apart by
            // sender reference.
            m_pCompany              = new CComboBox();
            m_pLayout["pCompany"].Controls.Add(m_pCompany);
            m_pCompany.ValueChanged += OnValueChanged;

            m_pOffice               = new CComboBox();
            m_pLayout["pOffice"].Controls.Add(m_pOffice);
            m_pOffice.ValueChanged += OnValueChanged;

            m_pCashier              = new CComboBox();
            m_pLayout["pCashier"].Controls.Add(m_pCashier);
            m_pCashier.ValueChanged += OnValueChanged;

            // Typing here does not filter by itself. Enter runs SelectPartner through OnKeyDown,
            // and leaving the box empty clears m_iPartner in OnLostFocus.
            m_pPartnerSearch        = new CTextBox(typeof(string));
            // This box is the only control given OnKeyDown here, and OnKeyDown still checks the
            // sender and the Enter key before acting.
            m_pPartnerSearch.KeyDown += OnKeyDown;
            m_pLayout["pPartnerSearch"].Controls.Add(m_pPartnerSearch);
            m_pPartnerSearch.LostFocus += OnLostFocus;

            m_pExportType           = new CComboBox();
            m_pLayout["pExportType"].Controls.Add(m_pExportType);
            // This placeholder carries a null value, which OnSubmit treats as "no export type
            // chosen".
            m_pExportType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageSubscriptionItems" + "_" + "SELECTEXPORTTYPE", "Izberite tip izvoza")));
            m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportTXT, "TXT"));
            m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportCSV, "CSV"));
            // The placeholder is selected before ValueChanged is attached, so this first selection
            // reaches no handler of this page.
            m_pExportType.SelectedIndex = 0;
            // None of the branches in OnValueChanged matches this sender, so changing the export
            // type never reloads the grid.
            m_pExportType.ValueChanged += OnValueChanged;

            m_pExport               = new CButton();
            m_pExport.Text          = CTranslator.Translate("PageSubscriptionItems" + "_" + "EXPORT", "Izvoz");
            // OnSubmit recognises this button by reference and starts the export from it.
            m_pExport.Submit       += OnSubmit;
            m_pLayout["pExport"].Controls.Add(m_pExport);

            // Every row action hangs off this menu, and OnOpening cancels it when no row is
            // selected.
            m_pMenu                 = new ContextMenuStrip();
            m_pMenu.Opening        += OnOpening;

            CToolStripMenuItem pPrintDocument                = new CToolStripMenuItem();
            // Each item gets its own Name, and all three use OnSubmit as their Submit handler.
            pPrintDocument.Name                              = "PrintDocument";
            pPrintDocument.Text                              = CTranslator.Translate("PageSubscriptionItems" + "_" + "4BBF1D07", "Ponovni tisk");
            pPrintDocument.Submit                           += OnSubmit;
            m_pMenu.Items.Add(pPrintDocument);

            CToolStripMenuItem pOpenCashier                  = new CToolStripMenuItem();
            pOpenCashier.Name                                = "OpenCashier";
            pOpenCashier.Text                                = CTranslator.Translate("PageSubscriptionItems" + "_" + "4C0E347E", "Odpri v blagajni kot nov dokument");
            pOpenCashier.Submit                             += OnSubmit;
            m_pMenu.Items.Add(pOpenCashier);

            CToolStripMenuItem pInternalNotice               = new CToolStripMenuItem();
            pInternalNotice.Name                             = "InternalNotice";
            pInternalNotice.Text                             = CTranslator.Translate("PageSubscriptionItems" + "_" + "4C51F16E", "Interne opombe");
            pInternalNotice.Submit                          += OnSubmit;
            m_pMenu.Items.Add(pInternalNotice);

            m_pDataGrid             = new CDataGridView();
            m_pDataGrid.AllowUserToAddRows          = false;
            m_pDataGrid.AllowUserToDeleteRows       = false;
            m_pDataGrid.AllowUserToResizeRows       = false;
            // The grid is display only: users cannot add, delete or edit rows, and each reload
            // through Print replaces every row.
            m_pDataGrid.ReadOnly                    = true;
            m_pDataGrid.DoubleClick                += new EventHandler(OnDoubleClick);
            // Right-clicking the grid opens m_pMenu, subject to the check in OnOpening.
            m_pDataGrid.ContextMenuStrip            = m_pMenu;
            // Several rows can be selected at once, so handlers of the row actions cannot assume a
            // single selected row.
            m_pDataGrid.MultiSelect                 = true;
            m_pDataGrid.m_bSummary                  = true;
            m_pDataGrid.m_bTouchEnabled             = true;
            // Runs for each cell as it is formatted; OnCellFormatting colours only the
            // days-to-expiry column.
            m_pDataGrid.CellFormatting             += OnCellFormatting;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            CDataGridViewTextBoxColumn pId;
            // These hidden columns carry the per-row ids and the row's item object. Setting Frozen
            // on a column also freezes every column to its left, so they form one frozen block
            // together with sDocument.
            pId                                     = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int));
            // Hidden columns still hold their values, so OnDoubleClick can read iComputer and
            // iSequence from the current row by name.
            pId.Visible                             = false;
            pId.Frozen                              = true;
            m_pDataGrid.Columns.Add(pId);

            pId                                     = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int));
            pId.Visible                             = false;
            pId.Frozen                              = true;
            m_pDataGrid.Columns.Add(pId);

            pId                                     = new CDataGridViewTextBoxColumn("iCashier", "iCashier", typeof(int));
            pId.Visible                             = false;
            pId.Frozen                              = true;
            m_pDataGrid.Columns.Add(pId);

            pId                                     = new CDataGridViewTextBoxColumn("iStatus", "iStatus", typeof(int));
            pId.Visible                             = false;
            pId.Frozen                              = true;
            m_pDataGrid.Columns.Add(pId);

            pId                                     = new CDataGridViewTextBoxColumn("iDocument", "iDocument", typeof(int));
            pId.Visible                             = false;
            pId.Frozen                              = true;
            m_pDataGrid.Columns.Add(pId);

            pId                                     = new CDataGridViewTextBoxColumn("iType", "iType", typeof(int));
            pId.Visible                             = false;
            pId.Frozen                              = true;
            m_pDataGrid.Columns.Add(pId);

            pId                                     = new CDataGridViewTextBoxColumn("iPartner", "iPartner", typeof(int));
            pId.Visible                             = false;
            pId.Frozen                              = true;
            m_pDataGrid.Columns.Add(pId);

            pId                                     = new CDataGridViewTextBoxColumn("iDocumentItem", "iDocumentItem", typeof(int));
            pId.Visible                             = false;
            pId.Frozen                              = true;
            m_pDataGrid.Columns.Add(pId);

            // Typed as object because the cell holds the item's XmlElement from m_pRDocuments
            // itself, so each row refers back to the item node it was built from.
            pId                                     = new CDataGridViewTextBoxColumn("pXmlItem", "pXmlItem", typeof(object));
            pId.Visible                             = false;
            pId.Frozen                              = true;
            m_pDataGrid.Columns.Add(pId);

            CDataGridViewTextBoxColumn pDocument;
            pDocument                               = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageSubscriptionItems" + "_" + "DOCUMENT", "Dokument"), typeof(string));
            // This is the last frozen column, so the document number stays in view while the wider
            // item columns scroll horizontally.
            pDocument.Frozen                        = true;
            pDocument.m_bMarked                     = true;
            pDocument.Width                         = 90;
            m_pDataGrid.Columns.Add(pDocument);

            CDataGridViewTextBoxColumn pCreated;
            // The dd.MM.yyyy format gives a two-digit day and month and a four-digit year,
            // separated by dots. The export writes dates in this same format.
            pCreated                                = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageSubscriptionItems" + "_" + "DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
            pCreated.Width                          = 70;
            m_pDataGrid.Columns.Add(pCreated);

            CDataGridViewTextBoxColumn pType;
            // Filled by CDocument.DocumentTypeTitle from the hidden iType, with 0 passed when the
            // document has no iType.
            pType                                   = new CDataGridViewTextBoxColumn("sType", CTranslator.Translate("PageSubscriptionItems" + "_" + "4BBF1D22", "Tip"), typeof(string));
            pType.Width                             = 80;
            m_pDataGrid.Columns.Add(pType);

            CDataGridViewTextBoxColumn pPartner;
            pPartner                                = new CDataGridViewTextBoxColumn("sPartnerTitle", CTranslator.Translate("PageSubscriptionItems" + "_" + "PARTNER", "Partner"), typeof(string));
            pPartner.Width                          = 140;
            m_pDataGrid.Columns.Add(pPartner);

            CDataGridViewTextBoxColumn pItemCipher;
            pItemCipher                             = new CDataGridViewTextBoxColumn("sItemCipher", CTranslator.Translate("PageSubscriptionItems" + "_" + "4C0E249F", "Šifra artikla"), typeof(string));
            pItemCipher.Width                       = 100;
            m_pDataGrid.Columns.Add(pItemCipher);

            CDataGridViewTextBoxColumn pItemTitle;
            pItemTitle                              = new CDataGridViewTextBoxColumn("sItemTitle", CTranslator.Translate("PageSubscriptionItems" + "_" + "4C0E24B1", "Naziv artikla"), typeof(string));
            pItemTitle.Width                        = 260;
            m_pDataGrid.Columns.Add(pItemTitle);

            CDataGridViewTextBoxColumn pSubscriptionBegin;
            // Only items that have this date become rows, so this column is never empty.
            pSubscriptionBegin                      = new CDataGridViewTextBoxColumn("pSubscriptionBegin", CTranslator.Translate("PageSubscriptionItems" + "_" + "4C0E24DC", "Začetek veljavnosti"), typeof(DateTime), "dd.MM.yyyy");
            pSubscriptionBegin.Width                = 70;
            m_pDataGrid.Columns.Add(pSubscriptionBegin);

            CDataGridViewTextBoxColumn pSubscriptionEnd;
            // Either read from the item or worked out from its Subscription period; it stays empty
            // when neither is present.
            pSubscriptionEnd                        = new CDataGridViewTextBoxColumn("pSubscriptionEnd", CTranslator.Translate("PageSubscriptionItems" + "_" + "4C0E24DF", "Konec veljavnosti"), typeof(DateTime), "dd.MM.yyyy");
            pSubscriptionEnd.Width                  = 70;
            m_pDataGrid.Columns.Add(pSubscriptionEnd);

            CDataGridViewTextBoxColumn pRemainingDays;
            // Whole days from today to the end date; empty when there is no end date.
            pRemainingDays                          = new CDataGridViewTextBoxColumn("iSubscriptionDifference", CTranslator.Translate("PageSubscriptionItems" + "_" + "4C0E2728", "Dni do izteka"), typeof(int));
            pRemainingDays.Width                    = 70;
            m_pDataGrid.Columns.Add(pRemainingDays);

            CDataGridViewTextBoxColumn pTotal;
            // N2 shows two decimals with the current culture's group separator. For example,
            // 1234.5 appears as 1,234.50 under an English culture.
            pTotal                                  = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageSubscriptionItems" + "_" + "4BBF1D29", "Vrednost"), typeof(decimal), "N2");
            pTotal.Width                            = 75;
            pTotal.m_bSummary                       = true;
            m_pDataGrid.Columns.Add(pTotal);

            CDataGridViewTextBoxColumn pInternalNoticeColumn;
            // Read from the document, so every row of one document shows the same notes.
            pInternalNoticeColumn                   = new CDataGridViewTextBoxColumn("sInternalNotice", CTranslator.Translate("PageSubscriptionItems" + "_" + "4C520040", "Interne opombe"), typeof(string));
            pInternalNoticeColumn.Width             = 140;
            m_pDataGrid.Columns.Add(pInternalNoticeColumn);

            // Reached only after every control above was built, so the finally leaves the finished
            // page alone.
            bDisposing                              = true;
            return;
        }
        catch (Exception e)
        {
            string sException;
            // e.StackTrace covers the path from the throw to this catch, and
            // Environment.StackTrace adds the callers above this point. The report is then logged,
            // mailed and shown to the user, and construction continues no further.
            sException                = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
            bDisposing                = true;
            return;
        }
        finally
        {
            if (!(bDisposing))
                base.Dispose(true);
        }
    }

    //Properties
    public static CPageSubscriptionItems Instance
    {
        get
        {
            try
            {
                // The page is created lazily on first access. Failures inside the constructor are
                // reported there, so this getter may hand back whatever m_pInstance holds, and
                // callers should not assume it is fully built.
                if (m_pInstance == null)
                    m_pInstance              = new CPageSubscriptionItems();
            }
            catch (Exception e)
            {
                string sException;
                sException                   = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sException);
                CDebug.Write(sException);
                CDebug.SendMail("Debug report", sException);
                CDebug.Show(sException, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    //Methods -> public
    public override void InitializePage()
    {
        try
        {
            // Events stay off while the three lists are refilled. Otherwise each refill could fire
            // OnValueChanged and cascade into repeated reloads. Only the single Print at the end
            // loads the grid.
            m_pCompany.m_bEventsDisabled              = true;
            m_pOffice.m_bEventsDisabled               = true;
            m_pCashier.m_bEventsDisabled              = true;

            // The order matters because offices depend on the chosen company and cashiers on the
            // chosen office, matching the cascade in OnValueChanged.
            InitializeCompanies();
            InitializeOffices();
            InitializeCashiers();

            m_pCompany.m_bEventsDisabled              = false;
            m_pOffice.m_bEventsDisabled               = false;
            m_pCashier.m_bEventsDisabled              = false;
            // The grid is reloaded from a fresh m_pRDocuments, so nothing from the previous visit
            // carries over.
            m_pRDocuments                             = new CCommunicationDocument();

            // Fetches with the refilled filter values and replaces the grid's rows.
            Print(PrintType.DataGrid, true);
        }
        catch (Exception e)
        {
            string sException;
            sException                                = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    /// <summary>
    /// Only the base setup runs; this page adds no toolbar buttons of its own.
    /// </summary>
    public override void InitializeButtons()
    {
        try
        {
            base.InitializeButtons();
        }
        catch (Exception e)
        {
            string sException;
            sException              = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Rebuilds the company list from GetCompanies and then reapplies the company chosen before, so
    /// a refresh keeps the user's filter value.
    /// </summary>
    public void InitializeCompanies()
    {
        try
        {
            // The null item stands for every company, as the null items of the office and cashier
            // lists do for theirs.
            object pPrevious                           = m_pCompany.m_pValue;
            m_pCompany.Items.Clear();
            m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageSubscriptionItems" + "_" + "ALLCOMPANIES", "Vsa podjetja")));
            // Get returns an empty list when the request fails, which leaves only the
            // all-companies item.
            foreach (System.Xml.XmlElement pCompany in Get("GetCompanies", "Company", null, null))
                m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string));
            // Index 0 is the all-companies item, so the list starts unfiltered unless an earlier
            // choice is reapplied.
            m_pCompany.SelectedIndex                   = 0;
            // A null earlier value means every company was shown, which index 0 already selects.
            if (pPrevious != null)
                m_pCompany.m_pValue                    = pPrevious;
        }
        catch (Exception e)
        {
            string sException;
            sException                                 = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    /// <summary>
    /// Refills offices for the chosen company. It saves and restores the list's event flag instead
    /// of setting it to false, so during InitializePage events stay off until that method turns
    /// them back on.
    /// </summary>
    public void InitializeOffices()
    {
        try
        {
            object pPrevious                           = m_pOffice.m_pValue;
            bool bEventsDisabled                       = m_pOffice.m_bEventsDisabled;
            m_pOffice.m_bEventsDisabled                = true;
            m_pOffice.Items.Clear();
            m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageSubscriptionItems" + "_" + "ALLOFFICES", "Vse poslovalnice")));
            // Offices are offered only within a chosen company.
            if (m_pCompany.m_pValue != null)
                foreach (System.Xml.XmlElement pOffice in Get("GetOffices", "Office", "iCompany", m_pCompany.m_pValue))
                    m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice")), CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string));
            // With no company chosen the list holds only the all-offices item, and this selects
            // it.
            m_pOffice.SelectedIndex                    = 0;
            // The earlier office id is reapplied by value after the refill.
            if (pPrevious != null)
                m_pOffice.m_pValue                     = pPrevious;
            m_pOffice.m_bEventsDisabled                = bEventsDisabled;
        }
        catch (Exception e)
        {
            string sException;
            sException                                 = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    /// <summary>
    /// Refills cash registers for the chosen office, with the same steps and event-flag handling as
    /// InitializeOffices.
    /// </summary>
    public void InitializeCashiers()
    {
        try
        {
            object pPrevious                           = m_pCashier.m_pValue;
            bool bEventsDisabled                       = m_pCashier.m_bEventsDisabled;
            m_pCashier.m_bEventsDisabled               = true;
            m_pCashier.Items.Clear();
            m_pCashier.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageSubscriptionItems" + "_" + "ALLCASHIERS", "Vse blagajne")));
            // Cash registers are offered only within a chosen office.
            if (m_pOffice.m_pValue != null)
                foreach (System.Xml.XmlElement pCashier in Get("GetCashiers", "Cashier", "iOffice", m_pOffice.m_pValue))
                    m_pCashier.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCashier.GetAttribute("iCashier")), CXml.XmlToObj(typeof(string), pCashier.GetAttribute("sTitle")) as string));
            m_pCashier.SelectedIndex                   = 0;
            if (pPrevious != null)
                m_pCashier.m_pValue                    = pPrevious;
            m_pCashier.m_bEventsDisabled               = bEventsDisabled;
        }
        catch (Exception e)
        {
            string sException;
            sException                                 = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    /// <summary>
    /// The sElement rows a one-command request sCommand answers, filtered by sAttribute = pValue when
    /// given; none when the request failed (Send has reported it).
    /// </summary>
    private System.Collections.Generic.List<System.Xml.XmlElement> Get(string sCommand, string sElement, string sAttribute, object pValue)
    {
        System.Collections.Generic.List<System.Xml.XmlElement> aRows = new System.Collections.Generic.List<System.Xml.XmlElement>();
        CCommunicationDocument pRequest                = new CCommunicationDocument();
        pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
        // With no attribute name the request goes out unfiltered and pValue is not read;
        // GetCompanies and GetPartners are sent this way.
        if (sAttribute != null)
            pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
        CCommunicationDocument pReply                  = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        // A failed request gives the empty list, so callers add nothing and never handle null.
        if (pReply == null)
            return aRows;
        // Only direct children of Packet are examined, and the type check skips text and other
        // non-element nodes.
        foreach (System.Xml.XmlNode pNode in pReply["Packet"].ChildNodes)
            if (pNode is System.Xml.XmlElement && pNode.Name == sElement)
                aRows.Add((System.Xml.XmlElement)pNode);
        return aRows;
    }
    /// <summary>
    /// Loads (bFetchData) the closed documents of the chosen company, office, cash register and
    /// partner into m_pRDocuments and shows their subscription items (items with a subscription
    /// begin) in the grid, or writes them to a CSV/TXT file. An item's end is its pSubscriptionEnd,
    /// or its begin plus the period of its Subscription (iYears, iMonths, iDays).
    /// </summary>
    public void Print(PrintType pPrintType, bool bFetchData)
    {
        try
        {
            // The export passes false and reuses the stored reply; every other caller here passes
            // true.
            if (bFetchData)
            {
                CCommunicationDocument pRequest        = new CCommunicationDocument();
                pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
                // Each filter is the current value of its list, null when that list's all item is
                // chosen; m_iPartner is null when no partner is set.
                pRequest["Packet"]["GetDocuments"].SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
                pRequest["Packet"]["GetDocuments"].SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
                pRequest["Packet"]["GetDocuments"].SetAttribute("iCashier", CXml.ObjToXml(m_pCashier.m_pValue));
                pRequest["Packet"]["GetDocuments"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
                pRequest["Packet"]["GetDocuments"].SetAttribute("iStatus", CXml.ObjToXml(3));
                CCommunicationDocument pReply          = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                // A failed request leaves an empty document, so a grid load then clears the rows
                // instead of keeping the previous ones.
                m_pRDocuments                          = (pReply != null) ? pReply : new CCommunicationDocument();
            }

            // One array per subscription item, with its values in the grid's column order.
            System.Collections.Generic.List<object[]> aRows = new System.Collections.Generic.List<object[]>();
            foreach (System.Xml.XmlNode pNode in m_pRDocuments["Packet"].ChildNodes)
            {
                System.Xml.XmlElement pDocument        = pNode as System.Xml.XmlElement;
                // Only Document elements directly under Packet are read.
                if (pDocument == null || pDocument.Name != "Document")
                    continue;
                object iType                           = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iType"));
                // The partner id comes from the document first. The nested Partner element
                // supplies it only when that attribute gives null, and it is the only source of
                // the partner title.
                object iPartner                        = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iPartner"));
                string sPartnerTitle                   = null;
                if (pDocument["Partner"] != null)
                {
                    if (iPartner == null)
                        iPartner                       = CXml.XmlToObj(typeof(int), pDocument["Partner"].GetAttribute("iPartner"));
                    sPartnerTitle                      = CXml.XmlToObj(typeof(string), pDocument["Partner"].GetAttribute("sTitle")) as string;
                }
                // Every Item child becomes its own row, so a document with three subscription
                // items gives three rows that share its number, date and partner.
                foreach (System.Xml.XmlNode pItemNode in pDocument.ChildNodes)
                {
                    System.Xml.XmlElement pItem        = pItemNode as System.Xml.XmlElement;
                    if (pItem == null || pItem.Name != "Item")
                        continue;
                    object pBegin                      = CXml.XmlToObj(typeof(DateTime), pItem.GetAttribute("pSubscriptionBegin"));
                    // Items with no subscription begin produce no row.
                    if (pBegin == null)
                        continue;
                    object pEnd                        = CXml.XmlToObj(typeof(DateTime), pItem.GetAttribute("pSubscriptionEnd"));
                    // A stored end date takes precedence; the period is used only when
                    // pSubscriptionEnd is missing and a Subscription element exists.
                    if (pEnd == null && pItem["Subscription"] != null)
                    {
                        object iYears                  = CXml.XmlToObj(typeof(int), pItem["Subscription"].GetAttribute("iYears"));
                        object iMonths                 = CXml.XmlToObj(typeof(int), pItem["Subscription"].GetAttribute("iMonths"));
                        object iDays                   = CXml.XmlToObj(typeof(int), pItem["Subscription"].GetAttribute("iDays"));
                        // Years are added first, then months, then days, and AddMonths clamps to
                        // the last day of the month. For example, a begin on the 31st of a month
                        // followed by a 30-day month, with iMonths 1 and iDays 1, goes to the 30th
                        // and then to the 1st of the next month. Missing parts count as 0, so with
                        // all three missing the end equals the begin.
                        pEnd                           = ((DateTime)pBegin).AddYears(iYears == null ? 0 : (int)iYears).AddMonths(iMonths == null ? 0 : (int)iMonths).AddDays(iDays == null ? 0 : (int)iDays);
                    }
                    // Days to the end, counted from today: negative once the subscription ran out.
                    object iDifference                 = (pEnd == null) ? null : (object)(((DateTime)pEnd).Date - DateTime.Today).Days;
                    // The values must stay in column order. With an end date ten days ahead
                    // iDifference is 10, with today it is 0, and with yesterday it is -1; only the
                    // last is painted red by OnCellFormatting.
                    aRows.Add(new object[] {
                        CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer")),
                        CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence")),
                        CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iCashier")),
                        CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iStatus")),
                        CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iDocument")),
                        iType,
                        iPartner,
                        CXml.XmlToObj(typeof(int), pItem.GetAttribute("iDocumentItem")),
                        pItem,
                        CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sDocument")),
                        CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")),
                        CDocument.DocumentTypeTitle(iType == null ? 0 : (int)iType),
                        sPartnerTitle,
                        CXml.XmlToObj(typeof(string), pItem.GetAttribute("sItemCipher")),
                        CXml.XmlToObj(typeof(string), pItem.GetAttribute("sItemTitle")),
                        pBegin,
                        pEnd,
                        iDifference,
                        CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iTotal")),
                        CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sInternalNotice"))
                    });
                }
            }

            // A grid load returns inside this block, so nothing below runs for it.
            if (pPrintType == PrintType.DataGrid)
            {
                // Clearing first makes the grid show exactly the rows built in this call.
                m_pDataGrid.Rows.Clear();
                // Rows.Add with an object array fills the new row's cells in column order.
                foreach (object[] aCells in aRows)
                    m_pDataGrid.Rows.Add(aCells);
                return;
            }

            if (pPrintType == PrintType.ExportCSV || pPrintType == PrintType.ExportTXT)
            {
                // CSV here uses a semicolon between fields and TXT a tab.
                string sSeparator                      = (pPrintType == PrintType.ExportCSV) ? ";" : "\t";
                SaveFileDialog pDialog                 = new SaveFileDialog();
                pDialog.FileName                       = "subscriptionitems";
                pDialog.DefaultExt                     = (pPrintType == PrintType.ExportCSV) ? "csv" : "txt";
                // For CSV this gives the filter CSV (*.csv)|*.csv, so the dialog offers only one
                // file type.
                pDialog.Filter                         = pDialog.DefaultExt.ToUpper() + " (*." + pDialog.DefaultExt + ")|*." + pDialog.DefaultExt;
                // Cancelling the dialog writes nothing, and the rows built above are discarded.
                if (pDialog.ShowDialog() != DialogResult.OK)
                    return;
                // The visible columns, with the grid's headers and formats.
                System.Text.StringBuilder pOutput      = new System.Text.StringBuilder();
                System.Collections.Generic.List<string> aCellsText = new System.Collections.Generic.List<string>();
                // The header holds only visible columns, so the nine hidden id and item columns
                // are left out and eleven fields remain.
                foreach (DataGridViewColumn pColumn in m_pDataGrid.Columns)
                    if (pColumn.Visible)
                        aCellsText.Add(pColumn.HeaderText);
                pOutput.AppendLine(string.Join(sSeparator, aCellsText.ToArray()));
                foreach (object[] aCells in aRows)
                {
                    aCellsText.Clear();
                    foreach (DataGridViewColumn pColumn in m_pDataGrid.Columns)
                    {
                        if (!pColumn.Visible)
                            continue;
                        // The array index equals the column's Index because both follow the order
                        // in which the columns were added.
                        object pValue                  = aCells[pColumn.Index];
                        string sFormat                 = pColumn.DefaultCellStyle.Format;
                        // Values whose column has a format, such as dates and iTotal, are
                        // formatted with it under the current culture because the provider is
                        // null. Other values, including null, go through Convert.ToString, which
                        // turns null into an empty string.
                        aCellsText.Add((pValue is IFormattable && !string.IsNullOrEmpty(sFormat)) ? ((IFormattable)pValue).ToString(sFormat, null) : Convert.ToString(pValue));
                    }
                    pOutput.AppendLine(string.Join(sSeparator, aCellsText.ToArray()));
                }
                try
                {
                    // With Encoding.UTF8, WriteAllText starts the file with a byte order mark, and
                    // any existing file at that path is overwritten.
                    System.IO.File.WriteAllText(pDialog.FileName, pOutput.ToString(), System.Text.Encoding.UTF8);
                }
                catch (Exception pException)
                {
                    // Write errors are only shown to the user with their message. They are caught
                    // here, so they never reach the outer handler that logs and mails reports.
                    CDebug.Show(CTranslator.Translate("PageSubscriptionItems" + "_" + "4BBF2C0C", "Napaka pri zapisovanju datoteke na izbrano lokacijo.") + " [" + pException.Message + "]", CDebug.Error);
                }
            }
        }
        catch (Exception e)
        {
            string sException;
            sException                                 = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    /// <summary>
    /// Chooses the partner whose title (or cipher) holds the typed text, the first by title when
    /// several do, shows its title and reloads the grid for it; an empty box lists every partner.
    /// </summary>
    public void SelectPartner()
    {
        try
        {
            // A value that is not a string counts as an empty search.
            string sSearch                             = m_pPartnerSearch.m_pValue as string;
            System.Xml.XmlElement pChosen              = null;
            if (sSearch != null && sSearch.Trim() != "")
            {
                // The trimmed text is used for matching; the box's own value is replaced only when
                // a partner is found.
                sSearch                                = sSearch.Trim();
                foreach (System.Xml.XmlElement pPartner in Get("GetPartners", "Partner", null, null))
                {
                    string sTitle                      = pPartner.GetAttribute("sTitle");
                    // A partner matches when the text appears anywhere in its title or cipher,
                    // ignoring case under the current culture.
                    if (sTitle.IndexOf(sSearch, StringComparison.CurrentCultureIgnoreCase) < 0 && pPartner.GetAttribute("sCipher").IndexOf(sSearch, StringComparison.CurrentCultureIgnoreCase) < 0)
                        continue;
                    // Among the matches, the title that sorts first wins. For example, with the
                    // text beta, the titles Beta Two and Alpha Beta both match, and Alpha Beta is
                    // chosen.
                    if (pChosen == null || string.Compare(sTitle, pChosen.GetAttribute("sTitle"), StringComparison.CurrentCultureIgnoreCase) < 0)
                        pChosen                        = pPartner;
                }
                if (pChosen == null)
                {
                    // With no match the message is shown, and m_iPartner, the box and the grid are
                    // left as they were.
                    CDebug.Show(CTranslator.Translate("PageSubscriptionItems" + "_" + "PARTNERNOTFOUND", "Partner ni najden."), CDebug.Error);
                    return;
                }
                // Events are switched off around the write, as is done for the filter lists.
                m_pPartnerSearch.m_bEventsDisabled     = true;
                // The box is overwritten with the chosen title, so its text shows which partner
                // the filter uses.
                m_pPartnerSearch.m_pValue              = CXml.XmlToObj(typeof(string), pChosen.GetAttribute("sTitle"));
                m_pPartnerSearch.m_bEventsDisabled     = false;
            }
            // With an empty search pChosen stays null, so the partner filter is removed and the
            // grid lists all partners.
            m_iPartner                                 = (pChosen == null) ? null : CXml.XmlToObj(typeof(int), pChosen.GetAttribute("iPartner")) as ValueType;
            // The stored documents are replaced before the load, so nothing from the previous
            // partner remains even if the request fails.
            m_pRDocuments                              = new CCommunicationDocument();
            Print(PrintType.DataGrid, true);
        }
        catch (Exception e)
        {
            string sException;
            sException                                 = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    //Events
    public void OnCellFormatting(object pSender, DataGridViewCellFormattingEventArgs pEvent)
    {
        try
        {
            // A subscription that has run out shows its days to expiry in red.
            if (pEvent.RowIndex < 0 || m_pDataGrid.Columns[pEvent.ColumnIndex].Name != "iSubscriptionDifference")
                return;
            // The type test skips empty cells, which hold no end date, and any value that is not
            // an int.
            if (pEvent.Value is int && (int)pEvent.Value < 0)
            {
                // Setting the selection colour as well keeps the text red when the row is
                // selected.
                pEvent.CellStyle.ForeColor             = Color.Red;
                pEvent.CellStyle.SelectionForeColor    = Color.Red;
            }
        }
        catch (Exception e)
        {
            string sException;
            sException                                 = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    public void OnDoubleClick(object pSender, EventArgs pEvent)
    {
        try
        {
            // A double-click reprints the row's document, as "Ponovni tisk" would.
            if (m_pDataGrid.CurrentRow == null || m_pDataGrid.CurrentRow.Cells["iComputer"].Value == null || m_pDataGrid.CurrentRow.Cells["iSequence"].Value == null)
                return;
            // Print stored these ids as boxed ints, so the casts match. Only the current row is
            // printed, even when several rows are selected.
            CDocument.PrintDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value, null);
        }
        catch (Exception e)
        {
            string sException;
            sException                                 = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    public void OnValueChanged(object pSender, EventArgs pEvent)
    {
        try
        {
            // A parent filter change repopulates only the level directly below it. Each level then
            // starts from a new m_pRDocuments before the grid is reloaded.
            if (pSender == m_pCompany)
            {
                // Events are left on here, unlike in InitializePage.
                InitializeOffices();
                m_pRDocuments                         = new CCommunicationDocument();
                Print(PrintType.DataGrid, true);
            }
            if (pSender == m_pOffice)
            {
                InitializeCashiers();
                m_pRDocuments                         = new CCommunicationDocument();
                Print(PrintType.DataGrid, true);
            }
            // The cashier is the lowest level, so its change reloads the grid without refilling
            // another list.
            if (pSender == m_pCashier)
            {
                m_pRDocuments                         = new CCommunicationDocument();
                Print(PrintType.DataGrid, true);
            }
        }
        catch (Exception e)
        {
            string sException;
            sException                                = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    public void OnOpening(object pSender, CancelEventArgs pEvent)
    {
        try
        {
            // Cancelling the menu here means the reprint, reopen and notes actions only ever run
            // with at least one selected row.
            if (pSender == m_pMenu && m_pDataGrid.SelectedRows.Count == 0)
                pEvent.Cancel         = true;
        }
        catch (Exception e)
        {
            string sException;
            sException                = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    public void OnKeyDown(object pSender, KeyEventArgs pEvent)
    {
        try
        {
            // Keys are ignored if another handler already took them, or if this page is not the
            // one shown. The page outlives its tab, so its controls can still raise events.
            if (pEvent.Handled || m_pParent == null || m_pParent.SelectedPage != this)
                return;

            // Keys.Return and Keys.Enter are the same value, so this catches the Enter key.
            if (pSender == m_pPartnerSearch && pEvent.KeyCode == Keys.Return)
            {
                SelectPartner();
                // Marking the key handled stops Enter from also reaching other handlers, such as a
                // default button.
                pEvent.Handled        = true;
            }
        }
        catch (Exception e)
        {
            string sException;
            sException                = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    public override void OnSubmit(object pSender, EventArgs pEvent)
    {
        try
        {
            // Submits from this page's buttons and menu items are acted on only while it is the
            // selected page.
            if (m_pParent == null || m_pParent.SelectedPage != this)
                return;

            if (pSender == m_pExport)
            {
                // The placeholder item has no value. Returning here also skips base.OnSubmit for
                // this click.
                if (m_pExportType.m_pValue == null)
                {
                    CDebug.Show(CTranslator.Translate("PageSubscriptionItems" + "_" + "EXPORTTYPENOTSELECTED", "Tip izvoza ni izbran."), CDebug.Error);
                    return;
                }
                // The stored value is a boxed PrintType from the items added in the constructor,
                // so this unboxing cast matches.
                Print((PrintType)m_pExportType.m_pValue, false);
            }

            // All senders reach the base handler, including the three context menu items, which
            // this method does not handle itself.
            base.OnSubmit(pSender, pEvent);
        }
        catch (Exception e)
        {
            string sException;
            sException                 = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    public void OnLostFocus(object pSender, EventArgs pEvent)
    {
        try
        {
            if (pSender == m_pPartnerSearch)
            {
                // Only an emptied box clears the partner filter. Non-empty text leaves m_iPartner
                // as the last partner chosen, even if the text was edited since.
                if (m_pPartnerSearch.m_pValue == null || m_pPartnerSearch.m_pValue.Equals(""))
                    m_iPartner             = null;
            }
        }
        catch (Exception e)
        {
            string sException;
            sException                     = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    public void OnPageRemoved(object pSender, EventArgs pEvent)
    {
        try
        {
            // The page object stays alive after removal. Clearing the rows and documents means a
            // reopened page shows nothing stale before InitializePage reloads it.
            m_pRDocuments        = new CCommunicationDocument();
            m_pDataGrid.Rows.Clear();
        }
        catch (Exception e)
        {
            string sException;
            sException           = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    protected override void Dispose(bool bDisposing)
    {
        if (bDisposing)
        {
            try
            {
                // The finally guarantees base.Dispose(true) runs even if releasing this page's own
                // resources throws.
                ReleaseResources();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            // On the finalizer path, only the base class's unmanaged cleanup runs.
            base.Dispose(false);
        }
    }
    /// <summary>
    /// Called only from Dispose(true) in this class.
    /// </summary>
    private void ReleaseResources()
    {
        try
        {
        }
        catch (Exception e)
        {
            string sException;
            sException                = e.Message + '(' + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
}
