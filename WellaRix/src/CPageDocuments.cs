/*
 * Shows documents fetched from the server for a chosen type and date range in a read-only grid.
 * The user can refresh, print or export that list, or act on one selected row. The constructor
 * places the controls into a layout table and wires the Refresh and Export buttons, plus the
 * toolbar Print button, through OnSubmit to Print. Print rebuilds the grid from a GetDocuments
 * request, then sends the rows to the print preview or to a delimited file. Row actions go through
 * OnMenuClick, which reads the hidden iComputer and iSequence cells of the current row as the
 * document key, while the static Storno builds and stores a negated copy of a document. One page
 * object is shared through the static m_pInstance, which the constructor sets on its first run.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Windows.Forms;

internal partial class CPageDocuments : CPage
{
/// <summary>
/// Set by the first constructor call and returned by Instance. Any later construction returns early
/// without building controls, so only this first object has a layout, a grid and a menu.
/// </summary>
public static CPageDocuments m_pInstance;
    
/// <summary>
/// Read by OnPageSelected. The constructor sets it to false, so entering the page reloads the grid
/// only after something sets it to true.
/// </summary>
public bool m_bRefreshOnPageSelected;
/// <summary>
/// Cells are looked up by the id strings written into the markup passed to Initialize, such as
/// "iType" or "pDataGrid". A control is placed by adding it to m_pLayout[id].Controls, so an id in
/// the markup and its indexer string must match exactly.
/// </summary>
public CPanel m_pLayout;
public bool m_bSummarize;
/// <summary>
/// The columns are added in a fixed order by AddColumn, and Print fills each row with CreateCells
/// in that same positional order.
/// </summary>
public CDataGridView m_pDataGrid;
public System.Collections.Hashtable m_pCompanies;
public System.Collections.Hashtable m_pOffices;
public System.Collections.Hashtable m_pStorages;
public System.Collections.Hashtable m_pCashiers;
/// <summary>
/// Each item's Name is the key OnMenuClick dispatches on. The displayed text is translated
/// separately, so the dispatch does not depend on the language.
/// </summary>
public System.Windows.Forms.ContextMenuStrip m_pMenu;
public CComboBox m_pCompany;
public CComboBox m_pOffice;
public CComboBox m_pCashier;
/// <summary>
/// The item value is the document type code sent as the iType attribute. The first item's value is
/// null and stands for all types.
/// </summary>
public CComboBox m_pType;
public CComboBox m_pDateColumn;
public CDateTimePicker m_pDate;
/// <summary>
/// Only the date part is sent. It becomes midnight of the chosen day in the request.
/// </summary>
public CDateTimePicker m_pFromDate;
/// <summary>
/// Only the date part is used. Print extends it to the last second of that day.
/// </summary>
public CDateTimePicker m_pToDate;
public CComboBox m_pPaymentType;
public CComboBox m_pPartnerStatus;
public readonly Dictionary<int, CCheckBox> m_pPartnerStatuses;
public CComboBox m_pPartnerCountry;
public readonly Dictionary<int, CCheckBox> m_pPartnerCountries;
public CComboBox m_pGroupByDate;
public CCheckBox m_pSeperateTaxable;
public CCheckBox m_pSeperatePartners;
public CTextBox m_pPartnerSearch;
public ValueType m_iPartner;
public CCheckBox m_pPeriodDate;
public CButton m_pRefresh;
/// <summary>
/// The item values are PrintType members, cast back in OnSubmit. The first item has a null value,
/// which blocks the export with a message.
/// </summary>
public CComboBox m_pExportType;
public CButton m_pExport;
public CCheckBox m_pHideStorno;
public CCheckBox m_pHideNonBooked;
public System.Collections.ArrayList m_aLanguages;
/// <summary>
/// When true, Print returns at once, so nothing is loaded, previewed or exported.
/// </summary>
public bool m_bPrintDisabled;

// Stran možnih dokumentov
public enum UsableDocuments
{
  /// <summary>
  /// Each value is a distinct bit, so the values can be combined. All is 1 + 2 + 4 + 8 = 15, which
  /// has every bit set.
  /// </summary>
  Normal = 1,
  Storno = 2,
  Booked = 4,
  NonBooked = 8,
  All = 1 + 2 + 4 + 8
}

/// <summary>
/// Each value picks where Print sends the list: the grid, the printer, or a TXT or CSV export.
/// </summary>
public enum PrintType
{
  /// <summary>
  /// The numbers do not follow member order. Print compares by member, so the numbers only matter
  /// where a value is stored in the export combo box and cast back.
  /// </summary>
  Printer = 2,
  DataGrid = 1,
  ExportTXT = 4,
  ExportCSV = 3
}

/// <summary>
/// Payment kinds the payment filter offers; the value names the document's payment type.
/// </summary>
public enum PaymentType
{
  /// <summary>
  /// InitializePaymentTypes lists these in its own order, not by their numbers.
  /// </summary>
  Cash = 1,
  Card = 2,
  Terminal = 3,
  Bon = 4,
  UseLater = 5,
  Prestige = 6,
  MercuryV2 = 7,
  Money = 8,
  PrestigeRelax = 9
}

/// <summary>
/// Exceptions are caught and reported, not thrown. A failure partway leaves a partly built page,
/// and m_pInstance already points to it.
/// </summary>
public CPageDocuments()
{
  try
  {
    // B1 - Samo prva instanca zgradi stran
    if(m_pInstance != null)
    {
      // A second object stays empty, with no layout, grid or handlers. Code that needs the working
      // page must go through Instance.
      return;
    }
    // Assigned before any control is built. If a later step throws, Instance still returns this
    // object instead of building another.
    m_pInstance = this;

    // B1 - Stran
    BackColor = System.Drawing.Color.White;
    // The title is also used as the print preview title and as the heading of the printed HTML.
    Text = CTranslator.Translate("WndManager_DOCUMENTS", "Dokumenti");

    // B1 - Razporeditev
    m_pLayout = new CPanel();
    // The first row holds the filter labels, the pickers and the buttons, each in a cell whose id
    // names the slot filled below. The second row, with height "*", holds the grid in the space
    // that remains. Labels pass through CXml.Escape so that translated text with markup characters
    // cannot break the markup.
    m_pLayout.Initialize("<table>" +
                         "<tr height=\"24px\">" +
                         "<td width=\"60px\">" + CXml.Escape(CTranslator.Translate("PageDocuments" + "_" + "TYPE", "Tip dok.")) + "</td><td width=\"150px\" id=\"iType\"></td>" +
                         "<td width=\"70px\" style=\"padding-left: 5px\">" + CXml.Escape(CTranslator.Translate("PageDocuments" + "_" + "FROMDATE", "Datum od")) + "</td><td width=\"110px\" id=\"pFromDate\"></td>" +
                         "<td width=\"70px\" style=\"padding-left: 5px\">" + CXml.Escape(CTranslator.Translate("PageDocuments" + "_" + "TODATE", "Datum do")) + "</td><td width=\"110px\" id=\"pToDate\"></td>" +
                         "<td width=\"100px\" id=\"pRefresh\" style=\"padding-left: 5px\"></td>" +
                         "<td width=\"150px\" id=\"iExportType\" style=\"padding-left: 5px\"></td>" +
                         "<td width=\"100px\" id=\"pExport\" style=\"padding-left: 1px\"></td>" +
                         "</tr>" +
                         "<tr height=\"*\"><td width=\"*\" id=\"pDataGrid\"></td></tr>" +
                         "</table>");
    this.Controls.Add(m_pLayout);

    // B1 - Tip dokumenta
    m_pType = new CComboBox();
    // The null-valued first item reaches the request as the iType value, turned into XML by
    // CXml.ObjToXml, and stands for all types.
    m_pType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageDocuments" + "_" + "ALLTYPES", "Vsi dokumenti")));
    // The fixed set of type codes offered in the filter. Their titles come from
    // CDocument.DocumentTypeTitle, the same call Print uses for the type column.
    foreach(int iType in new int[] { 1, 2, 3, 5, 6, 7, 10, 14, 15, 20, 27 })
    {
      m_pType.Items.Add(new CComboBoxItem(iType, CDocument.DocumentTypeTitle(iType)));
    }
    // Starts on the all-types item.
    m_pType.SelectedIndex = 0;
    m_pLayout["iType"].Controls.Add(m_pType);

    // B1 - Obdobje: tekoči mesec
    m_pFromDate = new CDateTimePicker();
    // Day 1 of the current month, so any day in mid-month yields the first day of that month.
    // Together with the to-date, the default period is the current month up to today.
    m_pFromDate.Value = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
    m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
    m_pToDate = new CDateTimePicker();
    m_pToDate.Value = DateTime.Today;
    m_pLayout["pToDate"].Controls.Add(m_pToDate);

    // B1 - Osveži
    m_pRefresh = new CButton();
    m_pRefresh.Text = CTranslator.Translate("PageDocuments" + "_" + "REFRESH", "Osveži");
    // Refresh and Export share OnSubmit, which tells them apart by comparing the sender with
    // m_pRefresh and m_pExport.
    m_pRefresh.Submit += new EventHandler(OnSubmit);
    m_pLayout["pRefresh"].Controls.Add(m_pRefresh);

    // B1 - Izvoz
    m_pExportType = new CComboBox();
    // An empty title with a null value. While it is selected, OnSubmit shows an error instead of
    // exporting.
    m_pExportType.Items.Add(new CComboBoxItem(null, ""));
    // The item value is a PrintType member, so OnSubmit can cast it and pass it straight to Print.
    m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportCSV, "CSV"));
    m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportTXT, "TXT"));
    m_pExportType.SelectedIndex = 0;
    m_pLayout["iExportType"].Controls.Add(m_pExportType);
    m_pExport = new CButton();
    m_pExport.Text = CTranslator.Translate("PageDocuments" + "_" + "EXPORT", "Izvozi");
    m_pExport.Submit += new EventHandler(OnSubmit);
    m_pLayout["pExport"].Controls.Add(m_pExport);

    // B1 - Razpredelnica
    m_pDataGrid = new CDataGridView();
    m_pDataGrid.AllowUserToAddRows = false;
    m_pDataGrid.AllowUserToDeleteRows = false;
    m_pDataGrid.AllowUserToResizeRows = false;
    // Together with the disabled add and delete rows, this keeps the grid a read-only mirror of
    // the last server reply.
    m_pDataGrid.ReadOnly = true;
    m_pDataGrid.SelectionChanged += new EventHandler(OnSelectionChanged);
    // A double click reprints the current row's document, through the same path as the
    // PrintDocument menu item.
    m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
    m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
    // Width 0 hides the two key columns. OnMenuClick still reads them by name to get the document
    // key, so they must stay in the grid.
    AddColumn("iComputer", "iComputer", typeof(int), 0);
    AddColumn("iSequence", "iSequence", typeof(int), 0);
    AddColumn("sDocument", CTranslator.Translate("PageDocuments" + "_" + "DOCUMENT", "Dokument"), typeof(string), 120);
    // Typed as DateTime and decimal below, so the cells hold values rather than text. Exports
    // format them with Convert.ToString.
    AddColumn("pCreated", CTranslator.Translate("PageDocuments" + "_" + "CREATED", "Datum"), typeof(DateTime), 130);
    AddColumn("sType", CTranslator.Translate("PageDocuments" + "_" + "TYPE", "Tip dok."), typeof(string), 120);
    AddColumn("sPartner", CTranslator.Translate("PageDocuments" + "_" + "PARTNER", "Partner"), typeof(string), 200);
    AddColumn("iTotal", CTranslator.Translate("PageDocuments" + "_" + "TOTAL", "Znesek"), typeof(decimal), 100);

    // B1 - Meni razpredelnice
    m_pMenu = new ContextMenuStrip();
    // The names here are dispatch keys in OnMenuClick, and OnDoubleClick also looks up
    // "PrintDocument" by name. Renaming an item breaks both unless the strings there change too.
    AddMenuItem("PrintDocument", CTranslator.Translate("PageDocuments" + "_" + "PRINTDOCUMENT", "Ponovni izpis dokumenta"));
    AddMenuItem("UpdateDocument", CTranslator.Translate("PageDocuments" + "_" + "UPDATEDOCUMENT", "Popravi glavo dokumenta"));
    AddMenuItem("ExportXml", CTranslator.Translate("PageDocuments" + "_" + "EXPORTXML", "Izvoz v XML"));
    AddMenuItem("ExportCsvFile", CTranslator.Translate("PageDocuments" + "_" + "EXPORTCSVFILE", "Izvoz v datoteko"));
    AddMenuItem("ExportCsvClipboard", CTranslator.Translate("PageDocuments" + "_" + "EXPORTCSVCLIPBOARD", "Izvoz v odložišče"));
    AddMenuItem("Archive", CTranslator.Translate("PageDocuments" + "_" + "ARCHIVE", "Arhiv dokumenta"));
    m_pDataGrid.ContextMenuStrip = m_pMenu;

    // B1 - Dogodki strani
    this.Enter += new EventHandler(OnPageSelected);
    m_bRefreshOnPageSelected = false;
  }
  catch(Exception pException)
  {
    // The report joins the exception message, its stack trace and the current call stack. The same
    // text goes to CDebug.Debug, CDebug.Write, a "Debug report" mail and an error dialog. The
    // other handlers in this class repeat this pattern.
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

/// <summary>
/// Adds one typed text column to the grid. The name is the key used by Cells[...] lookups, and the
/// title is the header that the preview and file export print.
/// </summary>
private void AddColumn(string sName, string sTitle, Type pType, int iWidth)
{
  CDataGridViewTextBoxColumn pColumn = new CDataGridViewTextBoxColumn(sName, sTitle, pType, null);
  // Width 0 marks a key column that stays hidden.
  if(iWidth == 0)
  {
    pColumn.Visible = false;
  }
  else
  {
    pColumn.Width = iWidth;
  }
  m_pDataGrid.Columns.Add(pColumn);
}

/// <summary>
/// Adds a context menu item whose Name is the dispatch key and whose text is the visible title. All
/// items share OnMenuClick.
/// </summary>
private void AddMenuItem(string sName, string sTitle)
{
  ToolStripMenuItem pItem = new ToolStripMenuItem(sTitle);
  // Named items can later be found through m_pMenu.Items[name], which OnDoubleClick does.
  pItem.Name = sName;
  pItem.Click += new EventHandler(OnMenuClick);
  m_pMenu.Items.Add(pItem);
}

/// <summary>
/// Loads the grid when the page is initialised. DataGrid always refetches, even though bReload is
/// false here.
/// </summary>
public override void InitializePage()
{
  try
  {
    // B1 - Naložimo dokumente
    Print(PrintType.DataGrid, false);
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

/// <summary>
/// Loads the issued documents (iStatus 3) of the chosen type and period and sends them where
/// iType says: the grid, the print preview, or a CSV/TXT file. bReload fetches them from the
/// server again; otherwise the rows already in the grid are used.
/// </summary>
public void Print(PrintType iType, bool bReload)
{
  try
  {
    // Checked first, so a disabled page neither clears nor refills the grid.
    if(m_bPrintDisabled)
    {
      return;
    }

    // B1 - Polnimo razpredelnico
    if(bReload || iType == PrintType.DataGrid)
    {
      // DataGrid always refetches. Printer and export types refetch only when bReload is true, and
      // otherwise use the rows already in the grid. Every caller in this class except
      // InitializePage passes true.
      CCommunicationDocument pRequest = new CCommunicationDocument();
      pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
      pRequest["Packet"]["GetDocuments"].SetAttribute("iStatus", CXml.ObjToXml(3));
      // m_pValue of the type combo box; null when the all-types item is selected.
      pRequest["Packet"]["GetDocuments"].SetAttribute("iType", CXml.ObjToXml(m_pType.m_pValue));
      pRequest["Packet"]["GetDocuments"].SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value.Date));
      // Makes the end of the range inclusive. A chosen day at midnight plus one day minus one
      // second is 23:59:59 of that same day, while the from-date is cut to midnight.
      pRequest["Packet"]["GetDocuments"].SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value.Date.AddDays(1).AddSeconds(-1)));
      // The reply is cast to CCommunicationDocument. A null result, or a reply of another type,
      // makes it null.
      CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
      if(pResponse == null)
      {
        // Returns before clearing, so the grid keeps its previous rows. No preview or export
        // happens either.
        return;
      }

      // The grid is cleared only after a reply arrives. The new rows are built in a list and added
      // in one AddRange call.
      m_pDataGrid.Rows.Clear();
      List<DataGridViewRow> aRows = new List<DataGridViewRow>();
      // Only child elements named "Document" become rows. Text nodes, comments and other elements
      // are skipped.
      foreach(System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
      {
        System.Xml.XmlElement pDocument = pNode as System.Xml.XmlElement;
        if(pDocument == null || pDocument.Name != "Document")
        {
          continue;
        }
        // A missing or unreadable iType gives null, and 0 is then passed to DocumentTypeTitle.
        int? iDocumentType = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iType")) as int?;
        DataGridViewRow pRow = new DataGridViewRow();
        // The values follow the AddColumn order: iComputer, iSequence, sDocument, pCreated, sType,
        // sPartner, iTotal. The partner cell is null when the Document has no Partner child.
        pRow.CreateCells(m_pDataGrid,
          CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer")),
          CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence")),
          CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sDocument")),
          CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")),
          CDocument.DocumentTypeTitle(iDocumentType ?? 0),
          (pDocument["Partner"] != null) ? CXml.XmlToObj(typeof(string), pDocument["Partner"].GetAttribute("sTitle")) : null,
          CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iTotal")));
        aRows.Add(pRow);
      }
      m_pDataGrid.Rows.AddRange(aRows.ToArray());
    }

    // B1 - Tiskanje seznama
    if(iType == PrintType.Printer)
    {
      // The page title is the preview title. The other arguments are passed through as they stand.
      CCommon.SetPrintPreviewDefaults(null, 1, null, Text);
      // The preview gets its HTML from PrintCallBack, with null as the data argument. The callback
      // reads the grid as it is at that moment.
      CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintCallBack), null);
      CWndPrintPreview.Instance.ShowDialog();
    }
    // B1 - Izvoz seznama v datoteko
    else if(iType == PrintType.ExportCSV || iType == PrintType.ExportTXT)
    {
      // CSV uses a semicolon and TXT a tab. Values are written as Convert.ToString gives them,
      // without quoting.
      string sSeparator = (iType == PrintType.ExportCSV) ? ";" : "\t";
      SaveFileDialog pDialog = new SaveFileDialog();
      pDialog.FileName = "documents";
      pDialog.Title = CTranslator.Translate("PageDocuments" + "_" + "4BD05596", "Izberite mapo, kamor bo izvoz shranjen");
      pDialog.DefaultExt = (iType == PrintType.ExportCSV) ? "csv" : "txt";
      // The filter is built from the extension. For CSV it reads "CSV" plus the translated word,
      // then " (*.csv)|*.csv".
      pDialog.Filter = pDialog.DefaultExt.ToUpper() + " " + CTranslator.Translate("PageDocuments" + "_" + "FILESSMALL", "datoteke") + " (*." + pDialog.DefaultExt + ")|*." + pDialog.DefaultExt;
      if(pDialog.ShowDialog() == DialogResult.OK)
      {
        // The header line lists only visible columns, so the hidden key columns are left out. Each
        // row below uses the same columns in the same order.
        StringBuilder pOutput = new StringBuilder();
        List<string> aCells = new List<string>();
        foreach(DataGridViewColumn pColumn in m_pDataGrid.Columns)
        {
          if(pColumn.Visible) aCells.Add(pColumn.HeaderText);
        }
        pOutput.AppendLine(string.Join(sSeparator, aCells.ToArray()));
        foreach(DataGridViewRow pRow in m_pDataGrid.Rows)
        {
          aCells.Clear();
          foreach(DataGridViewColumn pColumn in m_pDataGrid.Columns)
          {
            // Convert.ToString gives an empty string for a null cell, so a missing partner becomes
            // an empty field. Dates and amounts are formatted with the current culture.
            if(pColumn.Visible) aCells.Add(Convert.ToString(pRow.Cells[pColumn.Index].Value));
          }
          pOutput.AppendLine(string.Join(sSeparator, aCells.ToArray()));
        }
        try
        {
          // Replaces any existing file. Encoding.UTF8 writes a byte order mark at the start.
          File.WriteAllText(pDialog.FileName, pOutput.ToString(), Encoding.UTF8);
        }
        catch(Exception pException)
        {
          // A write failure is shown with the exception message. It does not escape to the outer
          // handler, so no debug report is sent.
          CDebug.Show(CTranslator.Translate("PageDocuments" + "_" + "4BBF2C0C", "Napaka pri zapisovanju datoteke na izbrano lokacijo.") + " [" + pException.Message + "]", CDebug.Error);
        }
      }
    }
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

/// <summary>
/// The print preview's content for the list: the grid's visible columns as an HTML table.
/// </summary>
public StringBuilder PrintCallBack(object pData)
{
  // Builds an HTML table from the grid's visible columns and rows, with the page title as a
  // heading. If building fails, the partial builder is still returned after the report.
  StringBuilder pOutput = new StringBuilder();
  try
  {
    // The title, headers and cells all pass through CXml.Escape, so characters such as < or & in a
    // partner name are escaped before they reach the preview markup.
    pOutput.Append("<h3>" + CXml.Escape(Text) + "</h3><table><tr>");
    foreach(DataGridViewColumn pColumn in m_pDataGrid.Columns)
    {
      if(pColumn.Visible) pOutput.Append("<th>" + CXml.Escape(pColumn.HeaderText) + "</th>");
    }
    pOutput.Append("</tr>");
    foreach(DataGridViewRow pRow in m_pDataGrid.Rows)
    {
      pOutput.Append("<tr>");
      foreach(DataGridViewColumn pColumn in m_pDataGrid.Columns)
      {
        // Same visible-column rule and Convert.ToString formatting as the file export, so the
        // preview and the file show the same cells.
        if(pColumn.Visible) pOutput.Append("<td>" + CXml.Escape(Convert.ToString(pRow.Cells[pColumn.Index].Value)) + "</td>");
      }
      pOutput.Append("</tr>");
    }
    pOutput.Append("</table>");
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
  return pOutput;
}

/// <summary>
/// Handled as a click on the PrintDocument menu item, including its check for a current row.
/// </summary>
public void OnDoubleClick(Object pSender, EventArgs pEvent)
{
  OnMenuClick(m_pMenu.Items["PrintDocument"], pEvent);
}

/// <summary>
/// The grid menu: each action works on the selected document.
/// </summary>
public void OnMenuClick(Object pSender, EventArgs pEvent)
{
  try
  {
    // CurrentRow is null when the grid is empty, and then no action runs.
    if(m_pDataGrid.CurrentRow == null)
    {
      return;
    }
    // The hidden key columns are read by name and unboxed to int. They hold the iComputer and
    // iSequence values parsed in Print.
    int iComputer = (int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
    int iSequence = (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
    // The item's Name selects the action. A name matching no branch does nothing.
    string sName = (pSender as ToolStripItem).Name;

    if(sName == "PrintDocument")
    {
      // Reprints the stored document by its key; null is passed as the third argument.
      CDocument.PrintDocument(iComputer, iSequence, null);
    }
    else if(sName == "UpdateDocument")
    {
      // The key is set on the shared dialog instance before it is shown, so the dialog edits this
      // row's document.
      CWndUpdateDocument.Instance.m_iComputer = iComputer;
      CWndUpdateDocument.Instance.m_iSequence = iSequence;
      if(CWndUpdateDocument.Instance.ShowDialog() == DialogResult.OK)
      {
        // Only a confirmed edit reloads the grid, so the changed header appears in the list.
        Print(PrintType.DataGrid, true);
      }
    }
    else if(sName == "ExportXml")
    {
      ExportXml(iComputer, iSequence);
    }
    else if(sName == "ExportCsvFile")
    {
      // 1 sends the CSV text to a file, and 2 (below) sends it to the clipboard.
      ExportCsv(iComputer, iSequence, 1);
    }
    else if(sName == "ExportCsvClipboard")
    {
      ExportCsv(iComputer, iSequence, 2);
    }
    else if(sName == "Archive")
    {
      GetArchive(iComputer, iSequence);
    }
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

/// <summary>
/// Called from Dispose(true) before the base disposal.
/// </summary>
private void Release()
{
  try
  {
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

public static CPageDocuments Instance
{
  get
  {
    // B1 - Objekt lahko še ne obstaja
    try
    {
      // The instance is created on first access and kept in a static field; the check has no lock,
      // so it relies on being called only from the UI thread.
      if(m_pInstance == null)
      {
        m_pInstance = new CPageDocuments();
      }
    }
    catch(Exception pException)
    {
      string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug(sFatalExceptionMessage);
      CDebug.Write(sFatalExceptionMessage);
      CDebug.SendMail("Debug report", sFatalExceptionMessage);
      CDebug.Show(sFatalExceptionMessage, CDebug.Error);
    }

    // B1 - Vrnemo instanco strani
    return m_pInstance;
  }
}

/// <summary>
/// Toolbar Print clicks come back into OnSubmit, which compares the sender with this same toolbar
/// control.
/// </summary>
public override void InitializeButtons()
{
  try
  {
    base.InitializeButtons();
    // The Print toolbar button is shown only after the base setup, so that the base call cannot
    // hide it again for this page.
    CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

/// <summary>
/// Fills m_pPaymentType, which must already exist when this is called. Clear runs first, so
/// repeated calls do not duplicate the items.
/// </summary>
public void InitializePaymentTypes()
{
  try
  {
    m_pPaymentType.Items.Clear();
    // The list order differs from the numeric order of PaymentType; each item carries its member
    // as its value.
    m_pPaymentType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageDocuments" + "_" + "4BD05552", "Vsa plačila")));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.Card, CTranslator.Translate("PageDocuments" + "_" + "4BD0D44B", "Bančna kartica")));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.Terminal, CTranslator.Translate("PageDocuments" + "_" + "4BD0D44E", "Bančni terminal")));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.Cash, CTranslator.Translate("PageDocuments" + "_" + "4BD0D450", "Gotovinsko plačilo")));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.Bon, CTranslator.Translate("PageDocuments" + "_" + "4C1044B3", "Bon")));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.Prestige, "KS Prestige"));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.MercuryV2, "Loyalt.e system"));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.Money, "Moneta"));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.UseLater, CTranslator.Translate("PageDocuments" + "_" + "4BD0D45E", "Odloženo plačilo")));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.PrestigeRelax, "Relax Prestige"));
    // Index 0 is the "all payments" item whose value is null, so by default no payment type filter
    // is applied.
    m_pPaymentType.SelectedIndex = 0;
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

/// <summary>
/// Fills m_pGroupByDate, which must already exist. Clear runs first, so calling again rebuilds the
/// same four items.
/// </summary>
public void InitializeGroupByDate()
{
  try
  {
    m_pGroupByDate.Items.Clear();
    m_pGroupByDate.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageDocuments" + "_" + "4BD05562", "Ne združuj")));
    m_pGroupByDate.Items.Add(new CComboBoxItem(1, CTranslator.Translate("PageDocuments" + "_" + "4BD0D465", "Po dnevih")));
    m_pGroupByDate.Items.Add(new CComboBoxItem(2, CTranslator.Translate("PageDocuments" + "_" + "4BD0D467", "Po mesecih")));
    m_pGroupByDate.Items.Add(new CComboBoxItem(3, CTranslator.Translate("PageDocuments" + "_" + "4BD0D46A", "Po letih")));
    // Index 0 is the "do not group" item with a null value; the other items use 1 for days, 2 for
    // months and 3 for years.
    m_pGroupByDate.SelectedIndex = 0;
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

/// <summary>
/// Fetches the full document by its key and saves it as an XML file chosen by the user.
/// </summary>
public void ExportXml(int iComputer, int iSequence)
{

  // A - Lokalne spremenljivke
  CCommunicationDocument pDocument;
  SaveFileDialog pDialog;

  try
  {
    // B1 - Pridobimo dokument
    pDocument = CDocument.GetDocument(iComputer, iSequence);

    // Both a null reply and a reply without a Document element end in the same "does not exist"
    // message, and no dialog is shown.
    if((pDocument == null) || (pDocument["Packet"]["Document"] == null))
    {
      CDebug.Show(CTranslator.Translate("PageDocuments" + "_" + "51DE5BBC", "Dokument ne obstaja."), CDebug.Error);
      return;
    }

    // B1 - Odstranimo atribute paketa
    pDocument["Packet"].RemoveAllAttributes();

    // B1 - Pripravimo dialog
    pDialog = new SaveFileDialog();
    pDialog.FileName = "document";
    pDialog.Title = CTranslator.Translate("PageDocuments" + "_" + "4BD05596", "Izberite mapo, kamor bo izvoz shranjen");
    pDialog.DefaultExt = "xml";
    pDialog.Filter = "XML " + CTranslator.Translate("PageDocuments" + "_" + "FILESSMALL", "datoteke") + " (*.xml)|*.xml";

    // B1 - Prikažemo dialog
    if(pDialog.ShowDialog() == DialogResult.OK)
    {
      // B2 - Shranimo Xml dokument
      try
      {
        // Saves the whole fetched XML to the chosen path, replacing an existing file. A failure is
        // shown with its message.
        pDocument.Save(pDialog.FileName);
      }
      catch(Exception pException)
      {
        CDebug.Show(CTranslator.Translate("PageDocuments" + "_" + "4BBF2C0C", "Napaka pri zapisovanju datoteke na izbrano lokacijo.") + " [" + pException.Message + "]", CDebug.Error);
      }
    }
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

/// <summary>
/// Requests archived records for one document and shows them in Notepad. Two key patterns are sent:
/// one for the document row and one, ending in "*", for its item rows. For computer 2 and sequence
/// 15 they are "TDocuments.2.15" and "TDocumentsItems.2.15.*".
/// </summary>
public void GetArchive(int iComputer, int iSequence)
{

  // A - Lokalne spremenljivke
  CCommunicationDocument pDocument;
  CCommunicationDocument pPacket;

  try
  {
    // B1 - Prikažemo čakalnik
    CWndProgress.Show(1000);

    // B1 - Pripravimo pakete
    pPacket = new CCommunicationDocument();
    pPacket["Packet"].AppendChild(pPacket.CreateElement("GetArchive"));

    // B1 - Tabela pr. dok.
    System.Xml.XmlElement pDocumentsKeySearch = (System.Xml.XmlElement)pPacket.CreateElement("KeySearch");
    pDocumentsKeySearch.SetAttribute("sKeySearch", CXml.ObjToXml("TDocuments" + "." + iComputer + "." + iSequence));
    pPacket["Packet"]["GetArchive"].AppendChild(pDocumentsKeySearch);

    // B1 - Tabela artiklov dok.
    System.Xml.XmlElement pItemsKeySearch = (System.Xml.XmlElement)pPacket.CreateElement("KeySearch");
    pItemsKeySearch.SetAttribute("sKeySearch", CXml.ObjToXml("TDocumentsItems" + "." + iComputer + "." + iSequence + "." + "*"));
    pPacket["Packet"]["GetArchive"].AppendChild(pItemsKeySearch);

    // B1 - Prejmemo odgovor
    pDocument = CManager.Send(CManager.m_pSession, pPacket, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

    // B1 - Datotečna pot
    string sFilePath = CManager.m_sAppFolder + "/data/" + "/temp/" + "/" + Path.GetRandomFileName();

    // B1 - Shranimo na disk
    pDocument.Save(sFilePath);

    // B1 - Skrijemo čakalnik
    CWndProgress.Hide();

    // B1 - Notepad
    System.Diagnostics.Process pNotepad = new System.Diagnostics.Process();
    pNotepad.StartInfo.FileName = "notepad.exe";
    pNotepad.StartInfo.Arguments = sFilePath;
    // Starts Notepad on the saved file and returns without waiting for it to close.
    pNotepad.Start();
  }
  catch(Exception pException)
  {
    CWndProgress.Hide();
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

/// <summary>
/// Renders one document as CSV text through CDocument.GetDocumentString. iType 1 saves it to a file
/// and 2 puts it on the clipboard; any other value builds the text and does nothing with it.
/// </summary>
public void ExportCsv(int iComputer, int iSequence, int iType)
{

  // A - Lokalne spremenljivke
  CCommunicationDocument pDocument;
  SaveFileDialog pDialog;

  try
  {
    // B1 - Pridobimo dokument
    pDocument = CDocument.GetDocument(iComputer, iSequence);

    // The same "does not exist" check as ExportXml: a null reply or a missing Document element.
    if((pDocument == null) || (pDocument["Packet"]["Document"] == null))
    {
      CDebug.Show(CTranslator.Translate("PageDocuments" + "_" + "51DE5BBC", "Dokument ne obstaja."), CDebug.Error);
      return;
    }

    // B1 - Pripravimo csv string
    StringBuilder pDocumentCsv = new StringBuilder();
    // The printer object is never attached to a device; it only makes GetDocumentString produce
    // the document text in CSV form into the StringBuilder.
    CHtmlPrinter pFakePrinter = new CHtmlPrinter(HtmlPrinterType.Csv, "Fake CSV Printer");
    // GetDocumentString writes the CSV into pDocumentCsv; null is passed as the second argument.
    CDocument.GetDocumentString(pDocument, null, pFakePrinter, pDocumentCsv);

    // B1 - Izvoz v datoteko
    if(iType == 1)
    {
      // B2 - Pripravimo dialog
      pDialog = new SaveFileDialog();
      pDialog.FileName = "document";
      pDialog.Title = CTranslator.Translate("PageDocuments" + "_" + "4BD05596", "Izberite mapo, kamor bo izvoz shranjen");
      pDialog.DefaultExt = "txt";
      pDialog.Filter = "TXT " + CTranslator.Translate("PageDocuments" + "_" + "FILESSMALL", "datoteke") + " (*.txt)|*.txt";
      
      // B2 - Prikažemo dialog
      if(pDialog.ShowDialog() == DialogResult.OK)
      {
        // B3 - Shranimo datoteko
        try
        {
          // The second argument false makes the writer replace an existing file rather than append
          // to it.
          TextWriter pWriter = new StreamWriter(pDialog.FileName, false);
          pWriter.Write(pDocumentCsv.ToString());
          pWriter.Close();
        }
        catch(Exception pException)
        {
          CDebug.Show(CTranslator.Translate("PageDocuments" + "_" + "4BBF2C0C", "Napaka pri zapisovanju datoteke na izbrano lokacijo.") + " [" + pException.Message + "]", CDebug.Error);
        }
      }
    }
    // B1 - Izvoz v odložišče kot tekst
    else if(iType == 2)
    {
      // Clipboard.SetText throws for an empty string. Empty CSV output is then caught and reported
      // by the outer handler.
      Clipboard.SetText(pDocumentCsv.ToString());
    }
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

/// <summary>
/// Makes a storno of the issued document iComputer/iSequence: the same document (type, cashier,
/// partner, items, payments) stored on this workstation now, with negative amounts and quantities,
/// referring to its source (iSourceComputer/iSourceSequence); sNotice, when given, is its notice.
/// The storno of a booked document is booked (BookDocument), which brings its goods back.
/// The new document's key goes to iNewSequence/iNewComputer. False, with the reason shown, when
/// the document does not exist or can't be stored.
/// </summary>
public static bool Storno(int iComputer, int iSequence, string sNotice, ref int iNewSequence, ref int iNewComputer)
{

  // A - Lokalne spremenljivke
  CCommunicationDocument pDocument;
  CCommunicationDocument pRequest;
  CCommunicationDocument pResponse;
  System.Xml.XmlElement pXmlDocument;
  System.Xml.XmlElement pCommand;

  try
  {
    // B1 - Pridobimo dokument
    pDocument = CDocument.GetDocument(iComputer, iSequence);

    // Nothing is sent when the source cannot be fetched; the message is shown and false is
    // returned.
    if((pDocument == null) || (pDocument["Packet"]["Document"] == null))
    {
      CDebug.Show(CTranslator.Translate("PageDocuments" + "_" + "51DE5BBC", "Dokument ne obstaja."), CDebug.Error);
      return false;
    }
    pXmlDocument = pDocument["Packet"]["Document"];

    // B1 - Pripravimo storno dokument
    // The key, the number, the booking and the closing belong to the source; the storno gets its
    // own and starts unclosed.
    pRequest = new CCommunicationDocument();
    // Created by pRequest but attached under Packet only after the amounts are negated below.
    pCommand = pRequest.CreateElement("AddDocument");
    foreach(System.Xml.XmlAttribute pAttribute in pXmlDocument.Attributes)
    {
      if(pAttribute.Name == "iComputer" || pAttribute.Name == "iSequence" || pAttribute.Name == "sDocument" || pAttribute.Name == "bBooked" || pAttribute.Name == "bFinalized")
      {
        continue;
      }
      pCommand.SetAttribute(pAttribute.Name, pAttribute.Value);
    }
    foreach(System.Xml.XmlNode pChild in pXmlDocument.ChildNodes)
    {
      // The extended office/company/cashier elements come from the registries, not the document.
      if(pChild.Name == "Office" || pChild.Name == "Company" || pChild.Name == "Cashier")
      {
        continue;
      }
      // ImportNode with deep true copies each child subtree, such as items, payments and partner,
      // into the request document. Nodes from the fetched document cannot be appended there
      // directly.
      pCommand.AppendChild(pRequest.ImportNode(pChild, true));
    }
    // The storno's computer is this workstation. iSequence is not set here, and the new key is
    // read from the reply below.
    pCommand.SetAttribute("iComputer", CXml.ObjToXml(CManager.Computer));
    // The storno is dated now, not at the source's creation time.
    pCommand.SetAttribute("pCreated", CXml.ObjToXml(DateTime.Now));
    pCommand.SetAttribute("iSourceComputer", CXml.ObjToXml(iComputer));
    pCommand.SetAttribute("iSourceSequence", CXml.ObjToXml(iSequence));
    // When sNotice is null, any sNotice copied from the source attributes stays as it was.
    if(sNotice != null)
    {
      pCommand.SetAttribute("sNotice", CXml.ObjToXml(sNotice));
    }

    // B1 - Negiramo zneske in količine
    foreach(System.Xml.XmlNode pNode in pCommand.SelectNodes("self::*|Item|Payment"))
    {
      System.Xml.XmlElement pElement = pNode as System.Xml.XmlElement;
      string[] aAmounts = (pElement.Name == "Item") ? new string[] { "iAmount", "iTotal", "iTotalNett", "iOutputTaxTotal", "iDiscountTotal" } : ((pElement.Name == "Payment") ? new string[] { "iValue" } : new string[] { "iTotal", "iTotalNett", "iPayment", "iPayback" });
      foreach(string sAmount in aAmounts)
      {
        if(pElement.GetAttribute(sAmount) != "")
        {
          // Parsed as decimal and negated, so the storno of a storno turns the amounts positive
          // again.
          pElement.SetAttribute(sAmount, CXml.ObjToXml(-(decimal)CXml.XmlToObj(typeof(decimal), pElement.GetAttribute(sAmount))));
        }
      }
    }
    pRequest["Packet"].AppendChild(pCommand);

    // B1 - Shranimo storno dokument
    pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
    // A failed store returns false without a message, unlike the missing-source case above.
    if((pResponse == null) || (pResponse["Packet"]["Document"] == null))
    {
      return false;
    }

    // B1 - Vrnemo ključ novega dokumenta
    iNewComputer = (int)CXml.XmlToObj(typeof(int), pResponse["Packet"]["Document"].GetAttribute("iComputer"));
    iNewSequence = (int)CXml.XmlToObj(typeof(int), pResponse["Packet"]["Document"].GetAttribute("iSequence"));

    // B1 - Storno knjiženega dokumenta knjižimo: blago se vrne v skladišče
    if(true.Equals(CXml.XmlToObj(typeof(bool), pXmlDocument.GetAttribute("bBooked"))))
    {
      pRequest = new CCommunicationDocument();
      pCommand = pRequest.CreateElement("BookDocument");
      pCommand.SetAttribute("iComputer", CXml.ObjToXml(iNewComputer));
      pCommand.SetAttribute("iSequence", CXml.ObjToXml(iNewSequence));
      pRequest["Packet"].AppendChild(pCommand);
      // The booking reply is not examined, so true is returned once the storno itself is stored.
      CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false);
    }
    return true;
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
  // Reached only after an exception that the catch above has reported.
  return false;
}

/// <summary>
/// Acts only while this page is its parent's selected page. Clicks that arrive while another page
/// is shown are ignored, and the base handler is skipped too.
/// </summary>
public override void OnSubmit(object pSender, EventArgs pEvent)
{
  try
  {
    // B1 - Če ni stran aktivna
    if((m_pParent == null) || (m_pParent.SelectedPage != this))
    {
      return;
    }

    // B1 - Pritisnjena je bila ikona tiskanje
    if(pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
    {
      // B2 - Prikažemo reporter
      Print(PrintType.Printer, true);
    }

    // B1 - Osveževanje
    if(pSender == m_pRefresh)
    {
      Print(PrintType.DataGrid, true);
    }

    // B1 - Izvoz
    if(pSender == m_pExport)
    {
      // B2 - Če izvozna vrsta ni izbrana
      if(m_pExportType.m_pValue == null)
      {
        CDebug.Show(CTranslator.Translate("PageDocuments" + "_" + "EXPORTTYPENOTSELECTED", "Tip izvoza ni izbran."), CDebug.Error);
        return;
      }

      // B2 - Osvežimo datoteko
      Print((PrintType)m_pExportType.m_pValue, true);
    }

    // B1 - Delegiramo v razred CPage
    base.OnSubmit(pSender, pEvent);
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

public void OnLostFocus(Object pSender, EventArgs pEvent)
{
  try
  {
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

/// <summary>
/// Fires when the page is removed. Only a grid bound to a DataTable has rows to clear here.
/// </summary>
public void OnPageRemoved(Object pSender, EventArgs pEvent)
{
  try
  {
    // Only the rows are cleared; the table and its columns stay bound to the grid, so a later
    // refresh can fill the same table again.
    if(m_pDataGrid.DataSource != null)
    {
      (m_pDataGrid.DataSource as DataTable).Rows.Clear();
    }
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

public void OnSelectionChanged(Object pSender, EventArgs pEvent)
{
  try
  {
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

/// <summary>
/// Reloads the grid when the page gains focus, but only when the flag is set; the constructor
/// leaves it false.
/// </summary>
public void OnPageSelected(Object pSender, EventArgs pEvent)
{
  try
  {
    // B1 - Osveževanje ob izboru strani
    if(m_bRefreshOnPageSelected)
    {
      Print(PrintType.DataGrid, true);
    }
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

protected override void Dispose(bool disposing)
{
  // Release is called only on explicit disposal; the finally block makes sure base.Dispose(true)
  // still runs even if Release throws.
  if(disposing)
  {
    try
    {
      // B1 - Sprostimo vire
      Release();
    }
    finally
    {
      // B1 - Končamo z delom
      base.Dispose(true);
    }
  }

  else
  {
    base.Dispose(false);
  }
}
}
