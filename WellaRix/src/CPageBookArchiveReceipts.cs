/*
 * Shows an archive of issued receipts and packing lists in two grids: document headers on top and
 * their lines below. Both can also be written out as semicolon-separated files. Changing a filter
 * (company, office, period, document number) only empties the grids. Refresh calls Print with
 * bFetchData, which sends a GetDocuments request; Load turns the reply into Hashtable rows in
 * m_aGlave and m_aPostavke, adding computed check columns, and Fill copies those rows into the
 * grids by column name. Export runs the same path with ExportDurs and then writes the lists
 * through Export. The grid columns built in the constructor tie the pieces together: Load uses
 * their names as keys, Export uses their visibility and header text, and OnDoubleClick uses the
 * hidden iComputer and iSequence cells.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

internal partial class CPageBookArchiveReceipts : CPage
{
    /// <summary>
    /// The page is kept as one shared object. The constructor stores itself here, and Instance
    /// creates the page on first use.
    /// </summary>
    public static CPageBookArchiveReceipts m_pInstance;
    /// <summary>
    /// Header rows, one Hashtable per document, keyed by the m_pGlave column names. Load replaces
    /// this list, the filter handlers reset it to empty, and Fill and Export read it.
    /// </summary>
    public ArrayList m_aGlave;
    /// <summary>
    /// Line rows as Hashtables keyed by the m_pPostavke column names. They are in the order Load
    /// met them: documents by creation time, then items in document order.
    /// </summary>
    public ArrayList m_aPostavke;
    public CPanel m_pLayout;
    public CComboBox m_pCompany;
    public CComboBox m_pOffice;
    public CDateTimePicker m_pFromDate;
    public CDateTimePicker m_pToDate;
    public CComboBox m_pExportType;
    public CButton m_pExport;
    public CButton m_pRefresh;
    public CDataGridView m_pGlave;
    public CDataGridView m_pPostavke;
    public CTextBox m_pDocument;
    /// <summary>
    /// Set by Load when the iTotal of at least one loaded document differs from the sum of its
    /// items' iTotal.
    /// </summary>
    public bool m_bErrors;

    /// <summary>
    /// These values are also the item values of m_pExportType. DataGrid is 1, so ExportDurs is 2.
    /// </summary>
    public enum PrintType
    {
        DataGrid = 1,
        ExportDurs,
    }

    public CPageBookArchiveReceipts()
    {
        try
        {
            // When m_pInstance is already set, construction stops here, and the new object gets
            // none of the controls or handlers built below.
            if(m_pInstance != null)
            {
                return;
            }
            m_pInstance = this;
            
            BackColor = Color.White;
            Text = CTranslator.Translate("PageBookArchiveReceipts" + "_" + "51BEE4BF", "Arhiv računov");
            // OnPageRemoved clears only the grid rows when the page is taken away.
            PageRemoved += new EventHandler(OnPageRemoved);
            
            m_aGlave = new ArrayList();
            m_aPostavke = new ArrayList();
            m_pLayout = new CPanel();
            // Cells with an id in this markup are reached later through m_pLayout["id"]. If an id
            // is renamed here, the matching m_pLayout lookup below must be renamed too.
            m_pLayout.Initialize(
                "<table>" +
                    "<tr height=\"*\">" +
                        "<td width=\"240px\">" +
                            "<table>" +
                                "<tr height=\"*\">" +
                                    "<td width=\"*\">" +
                                        "<table>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookArchiveReceipts" + "_" + "COMPANY", "Podjetje")) + "</td>" +
                                                "<td width=\"140px\" id=\"pCompany\"></td>" +
                                            "</tr>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookArchiveReceipts" + "_" + "OFFICE", "Poslovalnica")) + "</td>" +
                                                "<td width=\"140px\" id=\"pOffice\"></td>" +
                                            "</tr>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookArchiveReceipts" + "_" + "DATEFROM", "Datum od")) + "</td>" +
                                                "<td width=\"140px\" id=\"pFromDate\"></td>" +
                                            "</tr>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookArchiveReceipts" + "_" + "DATETO", "Datum do")) + "</td>" +
                                                "<td width=\"140px\" id=\"pToDate\"></td>" +
                                            "</tr>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookArchiveReceipts" + "_" + "52304581", "Št. računa")) + "</td>" +
                                                "<td width=\"140px\" id=\"pDocument\"></td>" +
                                            "</tr>" +
                                            "<tr height=\"20px\">" +
                                                "<td width=\"75px\" id=\"pRefresh\">" +
                                                "</td>" +
                                            "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                "</tr>" +
                                "<tr height=\"20px\">" +
                                    "<td width=\"90px\">" + CXml.Escape(CTranslator.Translate("PageBookArchiveReceipts" + "_" + "EXPORTDATA", "Izvoz podatkov")) + "</td>" +
                                    "<td width=\"80px\" id=\"pExportType\"></td>" +
                                    "<td width=\"50px\" id=\"pExport\"></td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                        "<td width=\"*\">" +
                            "<table>" +
                                "<tr height=\"50%\">" +
                                    "<td width=\"*\" id=\"pGlave\"></td>" +
                                "</tr>" +
                                "<tr height=\"50%\">" +
                                    "<td width=\"*\" id=\"pPostavke\"></td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                    "</tr>" +
                "</table>"
            );
            Controls.Add(m_pLayout);
            m_pCompany = new CComboBox();
            m_pLayout["pCompany"].Controls.Add(m_pCompany);
            // All five filter controls share OnValueChanged, which tells them apart by sender.
            m_pCompany.ValueChanged += new EventHandler(OnValueChanged);
            m_pOffice = new CComboBox();
            m_pLayout["pOffice"].Controls.Add(m_pOffice);
            m_pOffice.ValueChanged += new EventHandler(OnValueChanged);
            m_pFromDate = new CDateTimePicker();
            m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
            // The period starts on the first day of the current month at 00:00:00.
            m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
            m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);
            m_pRefresh = new CButton();
            m_pRefresh.Text = CTranslator.Translate("PageBookArchiveReceipts" + "_" + "REFRESH", "Osveži");
            m_pRefresh.Submit += new EventHandler(OnSubmit);
            m_pLayout["pRefresh"].Controls.Add(m_pRefresh);
            m_pToDate = new CDateTimePicker();
            m_pLayout["pToDate"].Controls.Add(m_pToDate);
            // The period ends on the last day of the current month at 23:59:59. DaysInMonth gives
            // 28 or 29 for February, 30 for April. Print resets both times anyway when it builds
            // the request.
            m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
            m_pToDate.ValueChanged += new EventHandler(OnValueChanged);
            // A string text box, so its m_pValue is what Print reads as the document number.
            m_pDocument = new CTextBox(typeof(string));
            m_pLayout["pDocument"].Controls.Add(m_pDocument);
            m_pDocument.ValueChanged += new EventHandler(OnValueChanged);
            
            m_pGlave = new CDataGridView();
            m_pGlave.AllowUserToAddRows = false;
            m_pGlave.AllowUserToDeleteRows = false;
            m_pGlave.AllowUserToResizeRows = false;
            m_pGlave.MultiSelect = true;
            m_pGlave.m_bSummary = true;
            m_pGlave.ReadOnly = true;
            // Both grids share OnDoubleClick, which prints a header's document or, from a line,
            // moves to its header.
            m_pGlave.DoubleClick += new EventHandler(OnDoubleClick);
            m_pLayout["pGlave"].Controls.Add(m_pGlave);
            
            // Each column name must equal a key that Load writes into the header Hashtable,
            // because Fill copies values by name. Export derives file field names by dropping the
            // first character of the name.
            CDataGridViewTextBoxColumn colGlave;
            // iComputer and iSequence together identify a document. They stay hidden, so Export
            // skips them, but OnDoubleClick reads them from the current row.
            colGlave = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
            colGlave.Visible = false;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
            colGlave.Visible = false;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("sDavSt", "Dav št", typeof(string), null);
            colGlave.Visible = true;
            colGlave.Width = 60;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("sRacSt", "Rac st", typeof(string), null);
            colGlave.Visible = true;
            colGlave.Width = 100;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("pRacDatUra", "Rac dat + Rac ura", typeof(DateTime), "dd.MM.yyyy HH:mm");
            colGlave.Visible = true;
            colGlave.Width = 105;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("sPEId", "PE id", typeof(string), null);
            colGlave.Visible = true;
            colGlave.Width = 70;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("sBlagId", "Blag id", typeof(string), null);
            colGlave.Visible = true;
            colGlave.Width = 70;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("sKupec", "Kupec", typeof(string), null);
            colGlave.Visible = true;
            colGlave.Width = 100;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("sISZaDDV", "IŠ za DDV", typeof(string), null);
            colGlave.Visible = true;
            colGlave.Width = 70;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("iRacZnesek", "Rac znesek", typeof(decimal), "N2");
            colGlave.Visible = true;
            colGlave.Width = 70;
            colGlave.m_bSummary = true;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            // A header ending in "[S]" marks a check column. Export leaves it out even when the
            // column is visible, as this one is.
            colGlave = new CDataGridViewTextBoxColumn("iRacZnesekDiff", "Rac znesek Razlika s Post znesek [S]", typeof(decimal), "N2");
            colGlave.Visible = true;
            colGlave.Width = 70;
            colGlave.m_bSummary = true;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("iRac95DDV", "Rac 9,5 % DDV", typeof(decimal), "N2");
            colGlave.Visible = true;
            colGlave.Width = 60;
            colGlave.m_bSummary = true;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("iRac22DDV", "Rac 22 % DDV", typeof(decimal), "N2");
            colGlave.Visible = true;
            colGlave.Width = 60;
            colGlave.m_bSummary = true;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("iPlacGot", "Plac got", typeof(decimal), "N2");
            colGlave.Visible = true;
            colGlave.Width = 70;
            colGlave.m_bSummary = true;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("iPlacKart", "Plac kart", typeof(decimal), "N2");
            colGlave.Visible = true;
            colGlave.Width = 70;
            colGlave.m_bSummary = true;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("iPlacOstalo", "Plac ostalo", typeof(decimal), "N2");
            colGlave.Visible = true;
            colGlave.Width = 70;
            colGlave.m_bSummary = true;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            // Hidden and marked [S], so it appears neither on screen nor in the export. Its amount
            // is also contained in iPlacOstalo.
            colGlave = new CDataGridViewTextBoxColumn("iPlacTrr", "Plac Trr [S]", typeof(decimal), "N2");
            colGlave.Visible = false;
            colGlave.Width = 70;
            colGlave.m_bSummary = true;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("iPlacDiff", "Plac Razlika [S]", typeof(decimal), "N2");
            colGlave.Visible = false;
            colGlave.Width = 70;
            colGlave.m_bSummary = true;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            // The " + " in this header makes Export split the value into two fields, SpremDat and
            // SpremUra.
            colGlave = new CDataGridViewTextBoxColumn("pSpremDatUra", "Sprem dat + Sprem ura", typeof(DateTime), "dd.MM.yyyy HH:mm");
            colGlave.Visible = true;
            colGlave.Width = 105;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("iSpremSt", "Sprem st", typeof(int), null);
            colGlave.Visible = true;
            colGlave.Width = 40;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("sSpremId", "Sprem id", typeof(string), null);
            colGlave.Visible = true;
            colGlave.Width = 40;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("sSpremRazlog", "Sprem razlog", typeof(string), null);
            colGlave.Visible = true;
            colGlave.Width = 240;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("sSpremUpor", "Sprem upor", typeof(string), null);
            colGlave.Visible = true;
            colGlave.Width = 100;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("sSpremOseba", "Sprem oseba", typeof(string), null);
            colGlave.Visible = true;
            colGlave.Width = 100;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("sRacOpombe", "Rac opombe", typeof(string), null);
            colGlave.Visible = true;
            colGlave.Width = 240;
            colGlave.m_bSortable = true;
            m_pGlave.Columns.Add(colGlave);
            colGlave = new CDataGridViewTextBoxColumn("sTipDokumenta", "Tip dokumenta", typeof(string), null);
            colGlave.Visible = true;
            colGlave.Width = 70;
            colGlave.m_bSortable = true;
            // Load stores sTipDokumenta as the strings "0", "1" or "2" from ArchiveType. These
            // string keys turn those codes into labels in the grid.
            colGlave.m_pTranslates = new Hashtable();
            colGlave.m_pTranslates["0"] = "Račun";
            colGlave.m_pTranslates["1"] = "Dobavnica";
            colGlave.m_pTranslates["2"] = "Dobavnica na recepcijo";
            m_pGlave.Columns.Add(colGlave);
            
            m_pPostavke = new CDataGridView();
            m_pPostavke.AllowUserToAddRows = false;
            m_pPostavke.AllowUserToDeleteRows = false;
            m_pPostavke.AllowUserToResizeRows = false;
            m_pPostavke.MultiSelect = true;
            m_pPostavke.m_bSummary = true;
            m_pPostavke.ReadOnly = true;
            m_pPostavke.DoubleClick += new EventHandler(OnDoubleClick);
            m_pLayout["pPostavke"].Controls.Add(m_pPostavke);

            // The line columns repeat the header's identifying values (iComputer through sBlagId)
            // so every line can be matched to its document. pRacDat keeps only the date.
            CDataGridViewTextBoxColumn colPostavke;
            colPostavke = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
            colPostavke.Visible = false;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
            colPostavke.Visible = false;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("sDavSt", "Dav št", typeof(string), null);
            colPostavke.Visible = true;
            colPostavke.Width = 60;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("sRacSt", "Rac st", typeof(string), null);
            colPostavke.Visible = true;
            colPostavke.Width = 100;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("pRacDat", "Rac dat", typeof(DateTime), "dd.MM.yyyy");
            colPostavke.Visible = true;
            colPostavke.Width = 65;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("sPEId", "PE id", typeof(string), null);
            colPostavke.Visible = true;
            colPostavke.Width = 70;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("sBlagId", "Blag id", typeof(string), null);
            colPostavke.Visible = true;
            colPostavke.Width = 70;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("iPostSt", "Post st", typeof(int), null);
            colPostavke.Visible = true;
            colPostavke.Width = 40;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("sPostId", "Post id", typeof(string), null);
            colPostavke.Visible = true;
            colPostavke.Width = 50;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("sPostOpis", "Post opis", typeof(string), null);
            colPostavke.Visible = true;
            colPostavke.Width = 140;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            // "0.00######" shows at least two and at most eight decimals: 1.5 shows as 1.50, and
            // 0.123456 as 0.123456.
            colPostavke = new CDataGridViewTextBoxColumn("iPostKol", "Post kol", typeof(decimal), "0.00######");
            colPostavke.Visible = true;
            colPostavke.Width = 70;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("sPostEm", "Post em", typeof(string), null);
            colPostavke.Visible = true;
            colPostavke.Width = 100;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("iPostZnesek", "Post znesek", typeof(decimal), "0.00######");
            colPostavke.Visible = true;
            colPostavke.Width = 60;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            // The hidden [S] columns hold Load's per-line checks of unit price and line total.
            colPostavke = new CDataGridViewTextBoxColumn("iPostRealValue", "Post Real Value [S]", typeof(decimal), "0.00######");
            colPostavke.Visible = false;
            colPostavke.Width = 60;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("iPostRealValueDiff", "Post Real Value Diff [S]", typeof(decimal), "0.00######");
            colPostavke.Visible = false;
            colPostavke.Width = 60;
            colPostavke.m_bSummary = true;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("iPostTotal", "Post Total [S]", typeof(decimal), "N2");
            colPostavke.Visible = false;
            colPostavke.Width = 60;
            colPostavke.m_bSummary = true;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("iPostRealTotal", "Post Real Total [S]", typeof(decimal), "N2");
            colPostavke.Visible = false;
            colPostavke.Width = 60;
            colPostavke.m_bSummary = true;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("iPostRealTotalDiff", "Post Real Total Diff [S]", typeof(decimal), "N2");
            colPostavke.Visible = false;
            colPostavke.Width = 60;
            colPostavke.m_bSummary = true;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("iPost95DDV", "Post 9,5 % DDV", typeof(decimal), "N2");
            colPostavke.Visible = true;
            colPostavke.Width = 60;
            colPostavke.m_bSummary = true;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("iPost22DDV", "Post 22 % DDV", typeof(decimal), "N2");
            colPostavke.Visible = true;
            colPostavke.Width = 60;
            colPostavke.m_bSummary = true;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("iSpremSt", "Sprem st", typeof(int), null);
            colPostavke.Visible = true;
            colPostavke.Width = 40;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("sPostOpombe", "Post opombe", typeof(string), null);
            colPostavke.Visible = true;
            colPostavke.Width = 100;
            colPostavke.m_bSortable = true;
            m_pPostavke.Columns.Add(colPostavke);
            colPostavke = new CDataGridViewTextBoxColumn("sTipDokumenta", "Tip dokumenta", typeof(string), null);
            colPostavke.Visible = true;
            colPostavke.Width = 70;
            colPostavke.m_bSortable = true;
            colPostavke.m_pTranslates = new Hashtable();
            colPostavke.m_pTranslates["0"] = "Račun";
            colPostavke.m_pTranslates["1"] = "Dobavnica";
            colPostavke.m_pTranslates["2"] = "Dobavnica na recepcijo";
            m_pPostavke.Columns.Add(colPostavke);
           
            m_pExportType = new CComboBox();
            m_pLayout["pExportType"].Controls.Add(m_pExportType);
            // m_pExportType matches none of OnValueChanged's branches, so changing the export type
            // leaves the lists and grids as they are.
            m_pExportType.ValueChanged += new EventHandler(OnValueChanged);
            // The prompt entry carries a null value, and OnSubmit refuses to export while it is
            // selected.
            m_pExportType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageBookArchiveReceipts" + "_" + "SELECTEXPORTTYPE", "Izberite tip izvoza")));
            // The item value is the enum itself, which OnSubmit casts back from m_pValue.
            m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportDurs, "DURS"));
            m_pExportType.SelectedIndex = 0;
            m_pExport = new CButton();
            m_pExport.Text = CTranslator.Translate("PageBookArchiveReceipts" + "_" + "EXPORT", "Izvoz");
            m_pExport.Submit += new EventHandler(OnSubmit);
            m_pLayout["pExport"].Controls.Add(m_pExport);
        }
        catch(System.Exception e)
        {
            // Every catch in this class builds the same report and passes it to CDebug.Debug,
            // Write, SendMail and Show: the exception's message and stack trace, then the current
            // stack. The exception goes no further.
            string sOutput =
                e.Message + "(" + e.StackTrace + ")" +
                "\n\n" +
                "STACK TRACE: " + "\n" +
                System.Environment.StackTrace;
            CDebug.Debug(sOutput);
            CDebug.Write(sOutput);
            CDebug.SendMail("Debug report", sOutput);
            CDebug.Show(sOutput, CDebug.Error);
        }
    }
    /// <summary>
    /// Dispose calls this before the base disposal.
    /// </summary>
    void Cleanup()
    {
        try
        {
        }
        catch (Exception e)
        {
            string sOutput =
                e.Message + "(" + e.StackTrace + ")" +
                "\n\n" +
                "STACK TRACE: " + "\n" +
                System.Environment.StackTrace;
            CDebug.Debug(sOutput);
            CDebug.Write(sOutput);
            CDebug.SendMail("Debug report", sOutput);
            CDebug.Show(sOutput, CDebug.Error);
        }
    }
    /// <summary>
    /// Builds the page on first access; every later access returns the same object.
    /// </summary>
    public static CPageBookArchiveReceipts Instance
    {
        get
        {
            try
            {
                if(m_pInstance == null)
                {
                    m_pInstance = new CPageBookArchiveReceipts();
                }
            }
            catch (Exception e)
            {
                string sOutput =
                    e.Message + "(" + e.StackTrace + ")" +
                    "\n\n" +
                    "STACK TRACE: " + "\n" +
                    System.Environment.StackTrace;
                CDebug.Debug(sOutput);
                CDebug.Write(sOutput);
                CDebug.SendMail("Debug report", sOutput);
                CDebug.Show(sOutput, CDebug.Error);
            }
            return m_pInstance;
        }
    }
    public override void InitializePage()
    {
        try
        {
            // Events are off while the combos are filled, so the selections FillSelector makes do
            // not reach OnValueChanged, which would reload offices and redraw the grids in the
            // middle of setup.
            m_pCompany.m_bEventsDisabled = true;
            m_pOffice.m_bEventsDisabled = true;
            // Companies are filled first because InitializeOffices filters by m_pCompany.m_pValue.
            InitializeCompanies();
            InitializeOffices();                      
            m_pCompany.m_bEventsDisabled = false;
            m_pOffice.m_bEventsDisabled = false;
            
            // Fresh lists and a Print without fetching: the page comes up with empty grids until
            // Refresh is pressed.
            m_aGlave = new ArrayList();
            m_aPostavke = new ArrayList();
            Print(PrintType.DataGrid, false);
        }
        catch (Exception e)
        {
            string sOutput =
                e.Message + "(" + e.StackTrace + ")" +
                "\n\n" +
                "STACK TRACE: " + "\n" +
                System.Environment.StackTrace;
            CDebug.Debug(sOutput);
            CDebug.Write(sOutput);
            CDebug.SendMail("Debug report", sOutput);
            CDebug.Show(sOutput, CDebug.Error);
        }
    }
    public override void InitializeButtons()
    {
        try
        {
            base.InitializeButtons();
        }
        catch (Exception e)
        {
            string sOutput =
                e.Message + "(" + e.StackTrace + ")" +
                "\n\n" +
                "STACK TRACE: " + "\n" +
                System.Environment.StackTrace;
            CDebug.Debug(sOutput);
            CDebug.Write(sOutput);
            CDebug.SendMail("Debug report", sOutput);
            CDebug.Show(sOutput, CDebug.Error);
        }
    }
    public override void OnSubmit(object sender, EventArgs e)
    {
        try
        {
            // Returns unless this page is its parent's selected page. For any other page, neither
            // the export, the refresh nor base.OnSubmit runs.
            if(m_pParent == null || m_pParent.SelectedPage != this)
            {
                return;
            }
            object pPrint = CWndManager.Instance.m_pToolbarButtons.Controls["Print"];
            if(sender == m_pExport)
            {
                // The first export-type entry holds null, so this catches the "choose an export
                // type" prompt.
                if(m_pExportType.m_pValue == null)
                {
                    CDebug.Show(CTranslator.Translate("PageBookArchiveReceipts" + "_" + "EXPORTTYPENOTSELECTED", "Tip izvoza ni izbran."), CDebug.Error);
                    return;
                }
                // ExportDurs is the only non-null item value. This fetches fresh data, fills the
                // grids and writes the files.
                Print((PrintType)m_pExportType.m_pValue, true);
            }
            if(sender == m_pRefresh)
            {
                // Refresh fetches with the current filters and only shows the result.
                Print(PrintType.DataGrid, true);
            }
            // Runs after either button's branch, and also for any other sender that reaches this
            // page.
            base.OnSubmit(sender, e);
        }
        catch (System.Exception exc)
        {
            string sOutput =
                exc.Message +
                "(" + exc.StackTrace + ")" +
                "\n\n" +
                "STACK TRACE: " + "\n" +
                System.Environment.StackTrace;
            CDebug.Debug(sOutput);
            CDebug.Write(sOutput);
            CDebug.SendMail("Debug report", sOutput);
            CDebug.Show(sOutput, CDebug.Error);
        }
    }
    /// <summary>
    /// A filter change drops the loaded rows and redraws empty grids without contacting the
    /// service. New data comes only with Refresh, so the grids never show rows that belong to other
    /// filter values.
    /// </summary>
    public void OnValueChanged(object sender, EventArgs e)
    {
        try
        {
            if(sender == m_pCompany)
            {
                // Offices depend on the chosen company, so the office list is reloaded before the
                // grids are emptied.
                InitializeOffices();
                m_aGlave = new ArrayList();
                m_aPostavke = new ArrayList();
                Print(PrintType.DataGrid, false);
            }
            if(sender == m_pOffice)
            {
                m_aGlave = new ArrayList();
                m_aPostavke = new ArrayList();
                Print(PrintType.DataGrid, false);
            }
            if(sender == m_pFromDate)
            {
                m_aGlave = new ArrayList();
                m_aPostavke = new ArrayList();
                Print(PrintType.DataGrid, false);
            }
            if(sender == m_pToDate)
            {
                m_aGlave = new ArrayList();
                m_aPostavke = new ArrayList();
                Print(PrintType.DataGrid, false);
            }
            if(sender == m_pDocument)
            {
                m_aGlave = new ArrayList();
                m_aPostavke = new ArrayList();
                Print(PrintType.DataGrid, false);
            }
        }
        catch (System.Exception exc)
        {
            string sOutput =
                exc.Message + "(" + exc.StackTrace + ")" +
                "\n\n" +
                "STACK TRACE: " + "\n" +
                System.Environment.StackTrace;
            CDebug.Debug(sOutput);
            CDebug.Write(sOutput);
            CDebug.SendMail("Debug report", sOutput);
            CDebug.Show(sOutput, CDebug.Error);
        }
    }
    /// <summary>
    /// Only the grid rows are cleared. m_aGlave and m_aPostavke keep their rows until
    /// InitializePage or a filter change replaces them.
    /// </summary>
    public void OnPageRemoved(object sender, EventArgs e)
    {
        try
        {
            m_pGlave.Rows.Clear();
            m_pPostavke.Rows.Clear();
        }
        catch (System.Exception exc)
        {
            string sOutput =
                exc.Message +
                "(" + exc.StackTrace + ")" +
                "\n\n" +
                "STACK TRACE: " + "\n" +
                System.Environment.StackTrace;
            CDebug.Debug(sOutput);
            CDebug.Write(sOutput);
            CDebug.SendMail("Debug report", sOutput);
            CDebug.Show(sOutput, CDebug.Error);
        }
    }
    /// <summary>
    /// When disposing, Cleanup runs first and base.Dispose(true) follows in finally, so the base
    /// disposal happens even if Cleanup throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                Cleanup();
            }
            finally
            {
                base.Dispose(true);
            }
            return;
        }
        base.Dispose(false);
        return;
    }

    /// <summary>
    /// Fills pComboBox with the empty entry (sAll, no filter) and the sElement rows sCommand returns,
    /// limited to the rows whose sAttribute is pValue when sAttribute is given. Without a chosen
    /// parent only the empty entry stays. The earlier choice stays when it is still in the list.
    /// </summary>
    private void FillSelector(CComboBox pComboBox, string sAll, string sCommand, string sElement, string sAttribute, object pValue)
    {
        // The event flag is restored at the end rather than cleared. A caller that has switched
        // events off, like InitializePage, therefore keeps them off after the fill.
        object pPrevious = pComboBox.m_pValue;
        bool bEventsDisabled = pComboBox.m_bEventsDisabled;

        // Clearing and refilling the list changes the selection, so events are off to keep
        // ValueChanged from firing meanwhile.
        pComboBox.m_bEventsDisabled = true;
        pComboBox.Items.Clear();
        pComboBox.Items.Add(new CComboBoxItem(null, sAll));

        // Without sAttribute the request always goes out (the company list). With one, a null
        // pValue (the parent's "all" entry) skips the request and leaves only the empty entry.
        if(sAttribute == null || pValue != null)
        {
            CCommunicationDocument pRequest = new CCommunicationDocument();
            // The request is <Packet><sCommand sAttribute="pValue"/></Packet>, for example
            // GetOffices carrying iCompany.
            pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
            if(sAttribute != null)
            {
                pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
            }

            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

            // A null reply, or one without Packet, leaves only the empty entry.
            if(pResponse != null && pResponse["Packet"] != null)
            {
                foreach(System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
                {
                    System.Xml.XmlElement pRow = pNode as System.Xml.XmlElement;
                    if(pRow == null || pRow.Name != sElement)
                    {
                        continue;
                    }
                    // The item value is the int in attribute "i" + sElement (iCompany for Company,
                    // iOffice for Office), and the text is sTitle. Child elements with other names
                    // were skipped above.
                    pComboBox.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pRow.GetAttribute("i" + sElement)), CXml.XmlToObj(typeof(string), pRow.GetAttribute("sTitle")) as string));
                }
            }
        }

        // The empty entry is selected first, and a non-null earlier choice is then written back
        // through m_pValue.
        pComboBox.SelectedIndex = 0;
        if(pPrevious != null)
        {
            pComboBox.m_pValue = pPrevious;
        }

        pComboBox.m_bEventsDisabled = bEventsDisabled;
    }

    public void InitializeCompanies()
    {
        try
        {
            // Companies need no parent, so the service is always asked. Each entry's value is the
            // company's iCompany.
            FillSelector(m_pCompany, CTranslator.Translate("PageBookArchiveReceipts" + "_" + "ALLCOMPANIES", "Vsa podjetja"), "GetCompanies", "Company", null, null);
        }
        catch (Exception e)
        {
            string sOutput =
                e.Message + "(" + e.StackTrace + ")" +
                "\n\n" +
                "STACK TRACE: " + "\n" +
                System.Environment.StackTrace;
            CDebug.Debug(sOutput);
            CDebug.Write(sOutput);
            CDebug.SendMail("Debug report", sOutput);
            CDebug.Show(sOutput, CDebug.Error);
        }
    }

    /// <summary>
    /// The offices of the chosen company; without a company only the empty entry (every office).
    /// </summary>
    public void InitializeOffices()
    {
        try
        {
            // Passes the company's current value. A null there ("all companies") leaves only the
            // "all offices" entry.
            FillSelector(m_pOffice, CTranslator.Translate("PageBookArchiveReceipts" + "_" + "ALLOFFICES", "Vse poslovalnice"), "GetOffices", "Office", "iCompany", m_pCompany.m_pValue);
        }
        catch (Exception e)
        {
            string sOutput =
                e.Message + "(" + e.StackTrace + ")" +
                "\n\n" +
                "STACK TRACE: " + "\n" +
                System.Environment.StackTrace;
            CDebug.Debug(sOutput);
            CDebug.Write(sOutput);
            CDebug.SendMail("Debug report", sOutput);
            CDebug.Show(sOutput, CDebug.Error);
        }
    }

    /// <summary>
    /// Anything CXml.XmlToObj returns that is not a decimal, null included, counts as 0, so the
    /// sums and differences in Load never meet a null.
    /// </summary>
    private static decimal Amount(System.Xml.XmlElement pElement, string sAttribute)
    {
        object pValue = CXml.XmlToObj(typeof(decimal), pElement.GetAttribute(sAttribute));
        return pValue is decimal ? (decimal)pValue : 0;
    }

    private static string AttributeText(System.Xml.XmlElement pElement, string sAttribute)
    {
        // A missing element gives null instead of an exception, so an absent optional child such
        // as Partner or Company just leaves the cell empty.
        return pElement == null ? null : CXml.XmlToObj(typeof(string), pElement.GetAttribute(sAttribute)) as string;
    }

    /// <summary>
    /// The archive code of a document type (the sTipDokumenta labels): 0 a receipt, 1 a packing
    /// list, 2 a packing list of the reception.
    /// </summary>
    private static string ArchiveType(object iType)
    {
        // The int constants are compared through Equals with the boxed value. A null or unread
        // iType matches neither and falls through to "0".
        if(CCommon.DOCUMENT_PACKINGLIST.Equals(iType))
        {
            return "1";
        }
        if(CCommon.DOCUMENT_RECEPTIONPACKINGLIST.Equals(iType))
        {
            return "2";
        }
        return "0";
    }

    /// <summary>
    /// Fills m_aGlave (a Hashtable a document, keyed by the m_pGlave column names) and m_aPostavke (a
    /// Hashtable a line, keyed by the m_pPostavke column names) from a GetDocuments reply. A header
    /// gives the company's tax number, the number, time, office and cash register of the document,
    /// its buyer, its value, the tax at 9,5 % and 22 %, the cash, card and other payments, and for a
    /// storno (a document with a source) the change with its notice as the reason; the checks [S]
    /// compare it with its lines and payments. m_bErrors tells whether any check differs.
    /// </summary>
    private void Load(CCommunicationDocument pResponse)
    {
        // The lists and m_bErrors are reset before the null check, so a failed request ends with
        // empty grids and no error flag.
        m_aGlave = new ArrayList();
        m_aPostavke = new ArrayList();
        m_bErrors = false;

        if(pResponse == null || pResponse["Packet"] == null)
        {
            return;
        }

        // Only Document children are collected. They are sorted by pCreated so both grids list
        // documents oldest first.
        ArrayList aDocuments = new ArrayList();
        foreach(System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
        {
            if(pNode is System.Xml.XmlElement && pNode.Name == "Document")
            {
                aDocuments.Add(pNode);
            }
        }
        // ArrayList.Sort is not stable, so documents with the same pCreated may come out in any
        // order relative to each other.
        aDocuments.Sort(new DocumentsComparer());

        foreach(System.Xml.XmlElement pDocument in aDocuments)
        {
            object pCreated = CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated"));
            string sTipDokumenta = ArchiveType(CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iType")));
            // The PE id is taken from the Office child's iOffice when that child is present,
            // otherwise from the document's own iOffice attribute.
            string sPEId = pDocument["Office"] != null ? AttributeText(pDocument["Office"], "iOffice") : AttributeText(pDocument, "iOffice");
            // The cashier's sId is used when a Cashier child has a readable sId; otherwise the
            // document's iCashier number is used.
            string sBlagId = pDocument["Cashier"] != null && AttributeText(pDocument["Cashier"], "sId") != null ? AttributeText(pDocument["Cashier"], "sId") : AttributeText(pDocument, "iCashier");
            // GetAttribute returns "" for a missing attribute, so a document counts as a storno
            // only when both source attributes are present.
            bool bStorno = pDocument.GetAttribute("iSourceComputer") != "" && pDocument.GetAttribute("iSourceSequence") != "";

            Hashtable pGlava = new Hashtable();
            pGlava["iComputer"] = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer"));
            pGlava["iSequence"] = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence"));
            // The XmlElement indexer gives the first child named Company, or null, which
            // AttributeText turns into a null cell.
            pGlava["sDavSt"] = AttributeText(pDocument["Company"], "sId");
            pGlava["sRacSt"] = AttributeText(pDocument, "sDocument");
            pGlava["pRacDatUra"] = pCreated;
            pGlava["sPEId"] = sPEId;
            pGlava["sBlagId"] = sBlagId;
            pGlava["sKupec"] = AttributeText(pDocument["Partner"], "sTitle");
            pGlava["sISZaDDV"] = AttributeText(pDocument["Partner"], "sId");
            // For a storno the notice goes to sSpremRazlog instead, so it appears in one column
            // only.
            pGlava["sRacOpombe"] = bStorno ? null : AttributeText(pDocument, "sNotice");
            pGlava["sTipDokumenta"] = sTipDokumenta;
            if(bStorno)
            {
                // A storno's change time is its own creation time, with iSpremSt 1. Lines copy
                // iSpremSt from here, so lines of other documents get null.
                pGlava["pSpremDatUra"] = pCreated;
                pGlava["iSpremSt"] = 1;
                pGlava["sSpremRazlog"] = AttributeText(pDocument, "sNotice");
            }

            // The document's own iTotal, later compared with the sum of its items and with its
            // payments.
            decimal iRacZnesek = Amount(pDocument, "iTotal");
            decimal iRac95DDV = 0, iRac22DDV = 0, iItemsTotal = 0;
            int iPostSt = 0;
            foreach(System.Xml.XmlNode pNode in pDocument.ChildNodes)
            {
                System.Xml.XmlElement pItem = pNode as System.Xml.XmlElement;
                if(pItem == null || pItem.Name != "Item")
                {
                    continue;
                }

                decimal iAmount = Amount(pItem, "iAmount");
                decimal iTotal = Amount(pItem, "iTotal");
                decimal iOutputTaxPercent = Amount(pItem, "iOutputTaxPercent");
                // iOutputTaxTotal is used when present; otherwise the tax is iTotal minus
                // iTotalNett. For example, iTotal 12.20 and iTotalNett 10.00 give 2.20.
                decimal iOutputTaxTotal = pItem.GetAttribute("iOutputTaxTotal") != "" ? Amount(pItem, "iOutputTaxTotal") : iTotal - Amount(pItem, "iTotalNett");
                decimal iValue = Amount(pItem, "iValue");
                // The unit price implied by the line total: iTotal 10.00 over iAmount 3 gives
                // 3.3333…. A zero quantity gives 0 instead of dividing by zero.
                decimal iRealValue = iAmount != 0 ? iTotal / iAmount : 0;

                Hashtable pPostavka = new Hashtable();
                pPostavka["iComputer"] = pGlava["iComputer"];
                pPostavka["iSequence"] = pGlava["iSequence"];
                pPostavka["sDavSt"] = pGlava["sDavSt"];
                pPostavka["sRacSt"] = pGlava["sRacSt"];
                // The line date is the creation date without its time. A document without a
                // readable pCreated gives null.
                pPostavka["pRacDat"] = pCreated is DateTime ? (object)((DateTime)pCreated).Date : null;
                pPostavka["sPEId"] = sPEId;
                pPostavka["sBlagId"] = sBlagId;
                // Numbers the items of one document from 1. Payments and other children do not
                // advance the count.
                pPostavka["iPostSt"] = ++iPostSt;
                pPostavka["sPostId"] = AttributeText(pItem, "sCipher");
                pPostavka["sPostOpis"] = AttributeText(pItem, "sTitle");
                pPostavka["iPostKol"] = iAmount;
                pPostavka["sPostEm"] = AttributeText(pItem, "sUnit");
                pPostavka["iPostZnesek"] = iValue;
                pPostavka["iPostRealValue"] = iRealValue;
                // With iValue 3.33 and iRealValue 3.3333…, this is about −0.0033.
                pPostavka["iPostRealValueDiff"] = iValue - iRealValue;
                pPostavka["iPostTotal"] = iTotal;
                // The stated unit price times quantity, rounded to cents, is checked against the
                // line total. For example, 3.33 × 3 = 9.99, so iPostRealTotalDiff is 9.99 − 10.00
                // = −0.01.
                pPostavka["iPostRealTotal"] = Math.Round(iValue * iAmount, 2);
                pPostavka["iPostRealTotalDiff"] = Math.Round(iValue * iAmount, 2) - iTotal;
                // Tax lands in a column only at exactly 9.5 or 22 percent. Any other rate, 0
                // included, adds to neither line column nor to the header tax sums.
                pPostavka["iPost95DDV"] = iOutputTaxPercent == 9.5m ? iOutputTaxTotal : 0;
                pPostavka["iPost22DDV"] = iOutputTaxPercent == 22m ? iOutputTaxTotal : 0;
                pPostavka["iSpremSt"] = pGlava["iSpremSt"];
                pPostavka["sTipDokumenta"] = sTipDokumenta;
                m_aPostavke.Add(pPostavka);

                iItemsTotal += iTotal;
                iRac95DDV += (decimal)pPostavka["iPost95DDV"];
                iRac22DDV += (decimal)pPostavka["iPost22DDV"];
            }

            // Payments: 0 cash, 7 bank card and 1 bank terminal (EFT) are card payments, the rest
            // other payments; 6 (deferred payment) is paid to the bank account.
            decimal iPlacGot = 0, iPlacKart = 0, iPlacOstalo = 0, iPlacTrr = 0;
            // A second pass over the same children collects Payment elements. Types are compared
            // as raw attribute text, so a missing iType, or one written as "07", counts as another
            // payment.
            foreach(System.Xml.XmlNode pNode in pDocument.ChildNodes)
            {
                System.Xml.XmlElement pPayment = pNode as System.Xml.XmlElement;
                if(pPayment == null || pPayment.Name != "Payment")
                {
                    continue;
                }
                string sType = pPayment.GetAttribute("iType");
                decimal iValue = Amount(pPayment, "iValue");
                if(sType == "0")
                {
                    iPlacGot += iValue;
                }
                else if(sType == "7" || sType == "1")
                {
                    iPlacKart += iValue;
                }
                else
                {
                    iPlacOstalo += iValue;
                    if(sType == "6")
                    {
                        // Type 6 is added to iPlacOstalo as well as to iPlacTrr, so iPlacTrr is a
                        // part of the other payments, not an extra amount.
                        iPlacTrr += iValue;
                    }
                }
            }

            pGlava["iRacZnesek"] = iRacZnesek;
            // A positive value means the header total is above the item sum. For example, iTotal
            // 20.00 with items of 10.00 and 9.99 gives 0.01.
            pGlava["iRacZnesekDiff"] = iRacZnesek - iItemsTotal;
            pGlava["iRac95DDV"] = iRac95DDV;
            pGlava["iRac22DDV"] = iRac22DDV;
            pGlava["iPlacGot"] = iPlacGot;
            pGlava["iPlacKart"] = iPlacKart;
            pGlava["iPlacOstalo"] = iPlacOstalo;
            pGlava["iPlacTrr"] = iPlacTrr;
            // iPlacTrr is not subtracted because it is already inside iPlacOstalo. For example, a
            // total of 50.00 paid with 20.00 cash and 30.00 by card gives 0.
            pGlava["iPlacDiff"] = iRacZnesek - iPlacGot - iPlacKart - iPlacOstalo;
            m_aGlave.Add(pGlava);

            // Only the header total against the item sum feeds m_bErrors; the tax, payment and
            // line checks do not. Once true, it stays true for the remaining documents.
            m_bErrors = m_bErrors || iRacZnesek != iItemsTotal;
        }
    }

    /// <summary>
    /// Orders Document elements by pCreated, oldest first. A missing or unreadable date counts as
    /// DateTime.MinValue and sorts first. The casts rely on Load passing only XmlElement nodes.
    /// </summary>
    private class DocumentsComparer : IComparer
    {
        public int Compare(object pA, object pB)
        {
            object pCreatedA = CXml.XmlToObj(typeof(DateTime), (pA as System.Xml.XmlElement).GetAttribute("pCreated"));
            object pCreatedB = CXml.XmlToObj(typeof(DateTime), (pB as System.Xml.XmlElement).GetAttribute("pCreated"));
            return (pCreatedA is DateTime ? (DateTime)pCreatedA : DateTime.MinValue).CompareTo(pCreatedB is DateTime ? (DateTime)pCreatedB : DateTime.MinValue);
        }
    }

    /// <summary>
    /// Existing rows are dropped, then one row is added per Hashtable. A key Load did not set, such
    /// as pSpremDatUra of an ordinary receipt, reads as null from the Hashtable and leaves the cell
    /// empty.
    /// </summary>
    private static void Fill(CDataGridView pDataGrid, ArrayList aRows)
    {
        pDataGrid.Rows.Clear();
        foreach(Hashtable pValues in aRows)
        {
            // Rows.Add() returns the index of the new row, which is used to fetch that row.
            DataGridViewRow pRow = pDataGrid.Rows[pDataGrid.Rows.Add()];
            foreach(DataGridViewColumn pColumn in pDataGrid.Columns)
            {
                pRow.Cells[pColumn.Index].Value = pValues[pColumn.Name];
            }
        }
    }

    /// <summary>
    /// One export file of a grid's rows: a line of field names, then a line a row, the fields
    /// separated by ';'. The fields are the grid's visible columns but the checks [S], named without their type prefix
    /// (sDavSt: DavSt); a date and time column ("Rac dat + Rac ura") gives a date field and a time
    /// field (RacDat, RacUra). Dates are dd.MM.yyyy, times HH:mm:ss, amounts with a decimal point.
    /// </summary>
    private static void Export(CDataGridView pDataGrid, ArrayList aRows, string sFile)
    {
        // The invariant culture keeps amounts with a decimal point and dates in fixed form,
        // whatever the Windows regional settings are.
        System.Globalization.CultureInfo pCulture = System.Globalization.CultureInfo.InvariantCulture;
        System.Text.StringBuilder pOutput = new System.Text.StringBuilder();
        System.Collections.Generic.List<string> aFields = new System.Collections.Generic.List<string>();

        foreach(DataGridViewColumn pColumn in pDataGrid.Columns)
        {
            // The header line and every data row use the same column filter, so all lines have the
            // same number of fields.
            if(!pColumn.Visible || pColumn.HeaderText.EndsWith("[S]"))
            {
                continue;
            }
            // Drops the type letter: sDavSt gives DavSt, and iRacZnesek gives RacZnesek.
            string sName = pColumn.Name.Substring(1);
            if(pColumn.HeaderText.Contains(" + "))
            {
                // For pRacDatUra the name is RacDatUra. Cutting the last three characters gives
                // RacDat; the first part minus six characters plus the last three gives Rac + Ura
                // = RacUra.
                aFields.Add(sName.Substring(0, sName.Length - 3));
                aFields.Add(sName.Substring(0, sName.Length - 6) + sName.Substring(sName.Length - 3));
            }
            else
            {
                aFields.Add(sName);
            }
        }
        // Lines end with CR LF.
        pOutput.Append(string.Join(";", aFields.ToArray()) + "\r\n");

        // Values come from aRows, not from the grid, so the file keeps Load's order even after the
        // user has sorted the grid.
        foreach(Hashtable pValues in aRows)
        {
            aFields.Clear();
            foreach(DataGridViewColumn pColumn in pDataGrid.Columns)
            {
                if(!pColumn.Visible || pColumn.HeaderText.EndsWith("[S]"))
                {
                    continue;
                }
                object pValue = pValues[pColumn.Name];
                if(pColumn.HeaderText.Contains(" + "))
                {
                    // A split column always gives two fields, both empty when the value is not a
                    // DateTime, so the columns stay aligned.
                    aFields.Add(pValue is DateTime ? ((DateTime)pValue).ToString("dd.MM.yyyy", pCulture) : "");
                    aFields.Add(pValue is DateTime ? ((DateTime)pValue).ToString("HH:mm:ss", pCulture) : "");
                }
                else if(pValue is DateTime)
                {
                    // Other dates, such as the lines' pRacDat, give only the date.
                    aFields.Add(((DateTime)pValue).ToString("dd.MM.yyyy", pCulture));
                }
                else if(pValue is decimal)
                {
                    // For example, 1234.5 gives "1234.50", with no group separator.
                    aFields.Add(((decimal)pValue).ToString("0.00######", pCulture));
                }
                else
                {
                    // Inside text, ';' becomes ',' and line breaks become spaces, so a value
                    // cannot add a field or a line. Ints such as iSpremSt go through
                    // Convert.ToString.
                    aFields.Add(pValue == null ? "" : Convert.ToString(pValue, pCulture).Replace(";", ",").Replace("\r", " ").Replace("\n", " "));
                }
            }
            pOutput.Append(string.Join(";", aFields.ToArray()) + "\r\n");
        }

        // WriteAllText replaces an existing file of the same name, and Encoding.UTF8 writes a byte
        // order mark first.
        System.IO.File.WriteAllText(sFile, pOutput.ToString(), System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Shows the archive. With bFetchData the documents (receipts and packing lists issued, iStatus
    /// 3) of the chosen company, office and period, and of the number when one is typed, are read
    /// from the service into m_aGlave and m_aPostavke; without it the lists stay as they are (the
    /// filters empty them). DataGrid shows them in the two grids; ExportDurs shows them and writes
    /// them for the tax administration (DURS): the headers to glave.txt and the lines to
    /// postavke.txt in the folder the user chooses.
    /// </summary>
    public void Print(PrintType pPrintType, bool bFetchData)
    {
        try
        {
            // Without bFetchData, the lists already held are simply drawn again.
            if(bFetchData)
            {
                CCommunicationDocument pRequest = new CCommunicationDocument();
                pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
                System.Xml.XmlElement pGet = pRequest["Packet"]["GetDocuments"];

                pGet.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
                pGet.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
                // The period is set to 00:00:00 on the first chosen day and 23:59:59 on the last,
                // whatever time the pickers hold, so both end days are covered in full.
                pGet.SetAttribute("pFromDate", CXml.ObjToXml(new DateTime(m_pFromDate.Value.Year, m_pFromDate.Value.Month, m_pFromDate.Value.Day, 0, 0, 0)));
                pGet.SetAttribute("pToDate", CXml.ObjToXml(new DateTime(m_pToDate.Value.Year, m_pToDate.Value.Month, m_pToDate.Value.Day, 23, 59, 59)));
                pGet.SetAttribute("iStatus", CXml.ObjToXml(3));
                string sDocument = m_pDocument.m_pValue as string;
                // An empty text box sends null, so no document-number filter is applied.
                pGet.SetAttribute("sDocument", CXml.ObjToXml(string.IsNullOrEmpty(sDocument) ? null : sDocument));
                // Load prefers the Office, Company and Cashier child elements of each Document;
                // for office and cashier it falls back to the document's own attributes when those
                // children are missing.
                pGet.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
                pGet.SetAttribute("bExtendCompany", CXml.ObjToXml(true));
                pGet.SetAttribute("bExtendCashier", CXml.ObjToXml(true));
                // One Type child per document kind. Load maps the returned iType to the "0", "1"
                // and "2" codes through ArchiveType.
                foreach(int iType in new int[] { CCommon.DOCUMENT_RECEIPT, CCommon.DOCUMENT_PACKINGLIST, CCommon.DOCUMENT_RECEPTIONPACKINGLIST })
                {
                    System.Xml.XmlElement pType = pRequest.CreateElement("Type");
                    pType.SetAttribute("iType", CXml.ObjToXml(iType));
                    pGet.AppendChild(pType);
                }

                // A reply of another type becomes null through "as", and Load then leaves both
                // lists empty.
                CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                Load(pResponse);
            }

            // The grids are filled before any export, so the screen and the files show the same
            // rows.
            Fill(m_pGlave, m_aGlave);
            Fill(m_pPostavke, m_aPostavke);

            if(pPrintType == PrintType.ExportDurs)
            {
                // The dialog is used to pick a folder: only the directory of the chosen path is
                // used, and the file names are always glave.txt and postavke.txt.
                SaveFileDialog pDialog = new SaveFileDialog();
                pDialog.Title = CTranslator.Translate("PageBookArchiveReceipts" + "_" + "SELECTFOLDER", "Izberite mapo, kamor bo izvoz shranjen");
                pDialog.FileName = "glave.txt";
                pDialog.DefaultExt = "txt";
                pDialog.Filter = "TXT (*.txt)|*.txt";
                // On cancel nothing is written, but the grids are already filled.
                if(pDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                string sFolder = System.IO.Path.GetDirectoryName(pDialog.FileName);
                // Write errors get their own message instead of the general report, and the grids
                // stay filled. If glave.txt was written and postavke.txt then fails, the first
                // file remains.
                try
                {
                    Export(m_pGlave, m_aGlave, System.IO.Path.Combine(sFolder, "glave.txt"));
                    Export(m_pPostavke, m_aPostavke, System.IO.Path.Combine(sFolder, "postavke.txt"));
                }
                catch(Exception pException)
                {
                    CDebug.Show(CTranslator.Translate("PageBookArchiveReceipts" + "_" + "WRITEERROR", "Napaka pri zapisovanju datoteke na izbrano lokacijo.") + " [" + pException.Message + "]", CDebug.Error);
                }
            }
        }
        catch (Exception e)
        {
            string sOutput =
                e.Message + "(" + e.StackTrace + ")" +
                "\n\n" +
                "STACK TRACE: " + "\n" +
                System.Environment.StackTrace;
            CDebug.Debug(sOutput);
            CDebug.Write(sOutput);
            CDebug.SendMail("Debug report", sOutput);
            CDebug.Show(sOutput, CDebug.Error);
        }
    }

    /// <summary>
    /// A double click on a header prints its document (CDocument.PrintDocument); on a line it goes
    /// to the line's header.
    /// </summary>
    public void OnDoubleClick(object sender, EventArgs e)
    {
        try
        {
            // Returns when the sender is not a grid or the grid has no current row, as with an
            // empty grid.
            CDataGridView pDataGrid = sender as CDataGridView;
            if(pDataGrid == null || pDataGrid.CurrentRow == null)
            {
                return;
            }
            // Both grids have hidden iComputer and iSequence columns, so the same cell names work
            // for either one.
            object iComputer = pDataGrid.CurrentRow.Cells["iComputer"].Value;
            object iSequence = pDataGrid.CurrentRow.Cells["iSequence"].Value;

            // Prints only when both cells hold ints; an empty cell (null) skips printing.
            if(sender == m_pGlave && iComputer is int && iSequence is int)
            {
                CDocument.PrintDocument((int)iComputer, (int)iSequence, null);
            }
            if(sender == m_pPostavke)
            {
                // object.Equals compares the boxed ints by value. The header rows are searched in
                // order, and the first match wins.
                foreach(DataGridViewRow pRow in m_pGlave.Rows)
                {
                    if(object.Equals(pRow.Cells["iComputer"].Value, iComputer) && object.Equals(pRow.Cells["iSequence"].Value, iSequence))
                    {
                        // The current cell moves to sRacSt, a visible column. DataGridView does
                        // not accept a hidden cell as CurrentCell, so iComputer cannot be used
                        // here.
                        m_pGlave.CurrentCell = pRow.Cells["sRacSt"];
                        break;
                    }
                }
            }
        }
        catch (Exception exc)
        {
            string sOutput =
                exc.Message + "(" + exc.StackTrace + ")" +
                "\n\n" +
                "STACK TRACE: " + "\n" +
                System.Environment.StackTrace;
            CDebug.Debug(sOutput);
            CDebug.Write(sOutput);
            CDebug.SendMail("Debug report", sOutput);
            CDebug.Show(sOutput, CDebug.Error);
        }
    }
}
