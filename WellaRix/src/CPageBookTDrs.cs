/*
 * Shows a page that lists manual TDr entries for the chosen filters and lets the user add, change,
 * book and print them. The constructor builds a markup layout with five filters and a read-only
 * grid, and registers the page as the single shared instance that Instance hands out.
 * InitializePage refills the company, office and storage filters in that order, because each list
 * is read from the one before it, and then loads the grid. Filter changes run the same refill
 * chain through OnValueChanged. Toolbar clicks arrive in OnSubmit and the F1, F2 and F12 keys in
 * OnKeyDown, and each acts only while this page is selected; every action that changes data
 * reloads the grid and reselects the row by its iComputer/iSequence pair.
 */
using System;
using System.Drawing;
using System.Text;
using System.Web;
using System.Windows.Forms;

internal class CPageBookTDrs : CPage
{
  /// <summary>
  /// Set by the constructor on the first construction and read by Instance; while it is set, any
  /// later construction returns at once without building controls.
  /// </summary>
  public static CPageBookTDrs m_pInstance = null;
  /// <summary>
  /// Markup-driven panel; the id attributes of its cells (pCompany, pOffice, pStorage, pFromDate,
  /// pToDate, pDataGrid) are the keys used below to place each control in it.
  /// </summary>
  public CPanel m_pLayout; 
  /// <summary>
  /// Its column order must match the order of the values passed to Rows.Add in InitializeDataGrid.
  /// </summary>
  public CDataGridView m_pDataGrid;
  /// <summary>
  /// Its m_pValue is sent as iCompany to both GetOffices and GetDocuments.
  /// </summary>
  public CComboBox m_pCompany;
  /// <summary>
  /// Its m_pValue is sent as iOffice to GetStorages and to GetDocuments.
  /// </summary>
  public CComboBox m_pOffice;
  /// <summary>
  /// Its m_pValue is sent as iStorage to GetDocuments only.
  /// </summary>
  public CComboBox m_pStorage;
  /// <summary>
  /// Together with m_pToDate, it gives the pFromDate/pToDate range sent to GetDocuments.
  /// </summary>
  public CDateTimePicker m_pFromDate;
  public CDateTimePicker m_pToDate;
  
  public CPageBookTDrs()
  {
    // Stays false only if an exception escapes both the try and the catch; the finally then
    // disposes the half-built page.
    bool bInitialized = false;

    try
    {
      // The page already exists, so this object is left without any controls and the first page
      // stays the shared one.
      if (CPageBookTDrs.m_pInstance != null)
      {
        bInitialized = true;

        return;
      }

      CPageBookTDrs.m_pInstance = this;      

      this.BackColor = Color.White;
      this.Text = CTranslator.Translate("PageBookTDrs_52F37F73", "Ročni vnos v TDR");      

      // The window manager's key events are not limited to this page, which is why OnKeyDown
      // checks that this page is the selected one.
      CWndManager.Instance.KeyDown += new KeyEventHandler(this.OnKeyDown);

      m_pLayout = new CPanel();

      // Two-column layout: the left column is 240px of 22px rows, each with a label and a 140px
      // editor cell, and the grid cell takes the rest of the width. Translated labels pass through
      // CXml.Escape because they are placed inside markup.
      m_pLayout.Initialize(
        "<table>" +
          "<tr height=\"*\">" +
            "<td width=\"240px\">" +
              "<table>" +
                "<tr height=\"22px\">" +
                  "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookTDrs_COMPANY", "Podjetje")) + "</td>" +
                  "<td width=\"140px\" id=\"pCompany\"></td>" +
                "</tr>" +  

                "<tr height=\"22px\">" +
                  "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookTDrs_OFFICE", "Poslovalnica")) + "</td>" +
                  "<td width=\"140px\" id=\"pOffice\"></td>" +
                "</tr>" +  

                "<tr height=\"22px\">" +
                  "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookTDrs_STORAGE", "Skladišče")) + "</td>" +
                  "<td width=\"140px\" id=\"pStorage\"></td>" +
                "</tr>" + 

                "<tr height=\"22px\">" +
                  "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookTDrs_DATEFROM", "Datum od")) + "</td>" +
                  "<td width=\"140px\" id=\"pFromDate\"></td>" +
                "</tr>" + 

                "<tr height=\"22px\">" +
                  "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookTDrs_DATETO", "Datum do")) + "</td>" +
                  "<td width=\"140px\" id=\"pToDate\"></td>" +
                "</tr>" +
              "</table>" +
            "</td>" +
            "<td width=\"*\" id=\"pDataGrid\" valign=\"top\"></td>" +
          "</tr>" +
        "</table>"
      );

      this.Controls.Add(m_pLayout);
      
      m_pDataGrid = new CDataGridView();
      m_pDataGrid.AllowUserToAddRows = false;
      m_pDataGrid.AllowUserToDeleteRows = false;
      m_pDataGrid.AllowUserToResizeRows = false;
      // The grid is filled only from code, in InitializeDataGrid.
      m_pDataGrid.ReadOnly = true;
      // A double click opens the print preview of the current entry.
      m_pDataGrid.DoubleClick += new EventHandler(this.OnDoubleClick);
      m_pLayout["pDataGrid"].Controls.Add(this.m_pDataGrid);

      // Hidden key columns; together, iComputer and iSequence identify an entry and are what
      // selection, editing, booking and printing read.
      CDataGridViewTextBoxColumn hComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
      hComputer.Visible = false;
      m_pDataGrid.Columns.Add(hComputer);

      CDataGridViewTextBoxColumn hSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
      hSequence.Visible = false;
      m_pDataGrid.Columns.Add(hSequence);

      CDataGridViewTextBoxColumn hDocument = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageBookTDrs_52F38050", "Dokument"), typeof(string), null);
      hDocument.m_bMarked = true;
      hDocument.Width = 100;
      m_pDataGrid.Columns.Add(hDocument);

      CDataGridViewTextBoxColumn hInputDate = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageBookTDrs_DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
      hInputDate.Width = 75;
      m_pDataGrid.Columns.Add(hInputDate);

      // Despite the name, this column holds the company title string taken from the reply's nested
      // Company element.
      CDataGridViewTextBoxColumn hCompany = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageBookTDrs_4E0497BE", "Podjetje"), typeof(string), null);
      hCompany.Width = 120;
      m_pDataGrid.Columns.Add(hCompany);

      CDataGridViewTextBoxColumn hOffice = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageBookTDrs_4E0497C1", "Poslovalnica"), typeof(string), null);
      hOffice.Width = 120;
      m_pDataGrid.Columns.Add(hOffice);

      // Shown with four decimals, while the other two totals use two.
      CDataGridViewTextBoxColumn hInputTotalNett = new CDataGridViewTextBoxColumn("iIInputTotalNett", CTranslator.Translate("PageBookTDrs_52F388F3", "Nab. vred. nabave"), typeof(decimal), "N4");
      hInputTotalNett.Width = 100;
      m_pDataGrid.Columns.Add(hInputTotalNett);

      CDataGridViewTextBoxColumn hOriginalTotalNett = new CDataGridViewTextBoxColumn("iIOriginalTotalNett", CTranslator.Translate("PageBookTDrs_52F38904", "Nab. vred. prodaje"), typeof(decimal), "N2");
      hOriginalTotalNett.Width = 90;
      m_pDataGrid.Columns.Add(hOriginalTotalNett);      

			CDataGridViewTextBoxColumn hInputTotalVat = new CDataGridViewTextBoxColumn("iInputTotal", CTranslator.Translate("PageBookTDrs_52F3891B", "Prod. vred. nabave"), typeof(decimal), "N2");
      hInputTotalVat.Width = 90;
      m_pDataGrid.Columns.Add(hInputTotalVat);

      CDataGridViewCheckBoxColumn hBooked = new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageBookTDrs_4BBF27B8", "Knjiž."));
      hBooked.Width = 70;
      m_pDataGrid.Columns.Add(hBooked);

      // All five filters report to the same handler, which tells them apart by sender.
      m_pCompany = new CComboBox();
      m_pLayout["pCompany"].Controls.Add(this.m_pCompany);
      m_pCompany.ValueChanged += new EventHandler(this.OnValueChanged);

      m_pOffice = new CComboBox();
      m_pLayout["pOffice"].Controls.Add(this.m_pOffice);
      m_pOffice.ValueChanged += new EventHandler(this.OnValueChanged);

      m_pStorage = new CComboBox();
      m_pLayout["pStorage"].Controls.Add(this.m_pStorage);
      m_pStorage.ValueChanged += new EventHandler(this.OnValueChanged);

      m_pFromDate = new CDateTimePicker();
      m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
      // The default range covers the current month, from day 1 at 00:00:00 to the last day at
      // 23:59:59. For example, that is day 30 in a 30-day month or day 29 in a leap-year February,
      // so entries made late on the last day still fall inside.
      DateTime dFromDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
      m_pFromDate.Value = dFromDate;
      m_pFromDate.ValueChanged += new EventHandler(this.OnValueChanged);

      m_pToDate = new CDateTimePicker();
      m_pLayout["pToDate"].Controls.Add(m_pToDate);
      DateTime dToDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
      m_pToDate.Value = dToDate;
      m_pToDate.ValueChanged += new EventHandler(this.OnValueChanged);

      CPanel pShortcuts = new CPanel();

      pShortcuts.Initialize(
        "<table bgcolor=\"#808080\">" +
          "<tr height=\"*\">" +
            "<td width=\"*\" id=\"pShortcuts\"></td>" +
          "</tr>" +
        "</table>"
      );

      // Hands the gray shortcut strip to the inherited m_pShortcutsContainer field.
      m_pShortcutsContainer = pShortcuts;      
            
      FlowLayoutPanel pShortcutButtons = new FlowLayoutPanel();
      pShortcutButtons.Dock = DockStyle.Fill;
      pShortcuts["pShortcuts"].Controls.Add(pShortcutButtons);
            
      // The labels match the keys OnKeyDown handles: F1 adds, F2 updates and F12 books.
      CWndManager.Instance.AddShortcutButton(pShortcutButtons, Keys.F1, CTranslator.Translate("PageBookTDrs_ADDLOWER", "dodaj"));
      CWndManager.Instance.AddShortcutButton(pShortcutButtons, Keys.F2, CTranslator.Translate("PageBookTDrs_UPDATELOWER", "popravi"));
      CWndManager.Instance.AddShortcutButton(pShortcutButtons, Keys.F12, CTranslator.Translate("PageBookTDrs_BOOKLOWER", "knjiži"));

      bInitialized = true;

      return;
    }

    catch (Exception Error)
    {
      // This report format is used by every handler in the class: the message, the exception's own
      // stack trace in parentheses, then the current call stack. It is logged, written, mailed and
      // shown.
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);


      // The error has already been reported, so the finally does not dispose the page.
      bInitialized = true;
    }
    finally
    {
      if (bInitialized == false)
        base.Dispose(true);
    }
  }

  private void ReleaseResources()
  {
    try
    {
    }

    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Creates the page on first use; because the constructor stores itself in m_pInstance, the
  /// assignment here writes the same object.
  /// </summary>
  public static CPageBookTDrs Instance
  {
    get
    {
      try
      {
        if (CPageBookTDrs.m_pInstance == null)
          CPageBookTDrs.m_pInstance = new CPageBookTDrs();
      }

      catch (Exception Error)
      {
        string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }

      return CPageBookTDrs.m_pInstance;
    }
  }

  public override void InitializePage()
  {
    try
    {
      // The flags are set on all five filters for the refill, and the grid is loaded once, after
      // they are cleared. The order companies, offices, storages matters because InitializeOffices
      // reads the company value and InitializeStorages reads the office value.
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

    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  public override void InitializeButtons()
  {
    try
    {
      // Applies the inherited toolbar set-up first, then this page's visibility for four shared
      // buttons.
      base.InitializeButtons();

      CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
      CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Hide();
      CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
      CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
    }

    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Fills the company filter (GetCompanies); the empty entry stands for every company. A company
  /// chosen before stays chosen.
  /// </summary>
  public void InitializeCompanies()
  {
    try
    {
      // The value is remembered before the clear so the user's choice survives a refill; setting
      // SelectedIndex to 0 first leaves the all-companies entry whenever there was no previous
      // choice.
      object pPrevious = m_pCompany.m_pValue;
      m_pCompany.Items.Clear();
      m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageBookTDrs_ALLCOMPANIES", "Vsa podjetja")));
      // Each Company element becomes an item with its iCompany as an int value and its sTitle as
      // text. A failed request yields no rows, leaving only the first entry.
      foreach (System.Xml.XmlElement pCompany in Get("GetCompanies", "Company", null, null))
        m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string));
      m_pCompany.SelectedIndex = 0;
      if (pPrevious != null)
        m_pCompany.m_pValue = pPrevious;
    }

    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Fills the office filter with the offices of the chosen company (GetOffices{iCompany}); with no
  /// company chosen only the empty entry (every office) is there.
  /// </summary>
  public void InitializeOffices()
  {
    // The caller's flag is saved and restored in the finally, even on error. A call from
    // InitializePage therefore leaves it set, and a call from OnValueChanged leaves it cleared.
    bool bEventsDisabled = m_pOffice.m_bEventsDisabled;

    try
    {
      object pPrevious = m_pOffice.m_pValue;
      m_pOffice.m_bEventsDisabled = true;
      m_pOffice.Items.Clear();
      m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageBookTDrs_ALLOFFICES", "Vse poslovalnice")));
      // With all companies chosen, no request is sent.
      if (m_pCompany.m_pValue != null)
        foreach (System.Xml.XmlElement pOffice in Get("GetOffices", "Office", "iCompany", m_pCompany.m_pValue))
          m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice")), CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string));
      m_pOffice.SelectedIndex = 0;
      if (pPrevious != null)
        m_pOffice.m_pValue = pPrevious;
    }

    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    finally
    {
      m_pOffice.m_bEventsDisabled = bEventsDisabled;
    }
  }

  /// <summary>
  /// Fills the storage filter with the storages of the chosen office (GetStorages{iOffice}).
  /// </summary>
  public void InitializeStorages()
  {
    // The caller's flag is saved and restored just as in InitializeOffices.
    bool bEventsDisabled = m_pStorage.m_bEventsDisabled;

    try
    {
      object pPrevious = m_pStorage.m_pValue;
      m_pStorage.m_bEventsDisabled = true;
      m_pStorage.Items.Clear();
      m_pStorage.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageBookTDrs_ALLSTORAGES", "Vsa skladišča")));
      // With all offices chosen, no request is sent and only the first entry remains.
      if (m_pOffice.m_pValue != null)
        foreach (System.Xml.XmlElement pStorage in Get("GetStorages", "Storage", "iOffice", m_pOffice.m_pValue))
          m_pStorage.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iStorage")), CXml.XmlToObj(typeof(string), pStorage.GetAttribute("sTitle")) as string));
      m_pStorage.SelectedIndex = 0;
      if (pPrevious != null)
        m_pStorage.m_pValue = pPrevious;
    }

    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    finally
    {
      m_pStorage.m_bEventsDisabled = bEventsDisabled;
    }
  }

  /// <summary>
  /// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given; none
  /// when the request failed (Send has reported it).
  /// </summary>
  private System.Collections.Generic.List<System.Xml.XmlElement> Get(string sCommand, string sElement, string sAttribute, object pValue)
  {
    // The request is a Packet holding one element named sCommand, with the single filter attribute
    // added when sAttribute is not null. For example, Get("GetOffices", "Office", "iCompany", 5)
    // sends GetOffices with iCompany set to CXml.ObjToXml(5).
    System.Collections.Generic.List<System.Xml.XmlElement> aRows = new System.Collections.Generic.List<System.Xml.XmlElement>();
    CCommunicationDocument pRequest = new CCommunicationDocument();
    pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
    if (sAttribute != null)
      pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
    CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
    if (pReply == null)
      return aRows;
    // Only direct children of Packet named sElement are kept; text nodes and elements with other
    // names are skipped.
    foreach (System.Xml.XmlNode pNode in pReply["Packet"].ChildNodes)
      if (pNode is System.Xml.XmlElement && pNode.Name == sElement)
        aRows.Add((System.Xml.XmlElement)pNode);
    return aRows;
  }

  /// <summary>
  /// Lists the manual TDr entries (documents of type 17, CCommon.DOCUMENT_BOOKTDR) of the chosen
  /// company, office and storage dated between the two dates, with their company and office titles
  /// (GetDocuments bExtendOffice, bExtendCompany). The row that was current stays current.
  /// </summary>
  public void InitializeDataGrid()
  {
    try
    {
      // The current row's key is read before Rows.Clear, since clearing removes the current row.
      object iCurrentComputer = null, iCurrentSequence = null;
      if (m_pDataGrid.CurrentRow != null)
      {
        iCurrentComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
        iCurrentSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
      }
      m_pDataGrid.Rows.Clear();

      CCommunicationDocument pRequest = new CCommunicationDocument();
      pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
      System.Xml.XmlElement pGet = pRequest["Packet"]["GetDocuments"];
      pGet.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_BOOKTDR));
      // The all-entries of the filters carry a null value, which goes through CXml.ObjToXml like
      // any other value.
      pGet.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
      pGet.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
      pGet.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
      pGet.SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value));
      pGet.SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value));
      // Asks for Company and Office elements to be nested in each Document, which the title
      // columns read.
      pGet.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
      pGet.SetAttribute("bExtendCompany", CXml.ObjToXml(true));
      CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
      // A failed request leaves the grid empty.
      if (pReply == null)
        return;

      foreach (System.Xml.XmlNode pNode in pReply["Packet"].ChildNodes)
      {
        System.Xml.XmlElement pDocument = pNode as System.Xml.XmlElement;
        if (pDocument == null || pDocument.Name != "Document")
          continue;

        // The values follow the constructor's column order: key pair, document, date, company and
        // office titles, three totals and the booked flag. An empty sDocument shows iSequence
        // instead, so sDocument "" with iSequence "42" shows "42". A missing Company or Office
        // element gives an empty cell, and a null booked value becomes false.
        int iIndex = m_pDataGrid.Rows.Add(
          CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer")),
          CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence")),
          pDocument.GetAttribute("sDocument") != "" ? CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sDocument")) : CXml.XmlToObj(typeof(string), pDocument.GetAttribute("iSequence")),
          CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")),
          pDocument["Company"] == null ? null : CXml.XmlToObj(typeof(string), pDocument["Company"].GetAttribute("sTitle")),
          pDocument["Office"] == null ? null : CXml.XmlToObj(typeof(string), pDocument["Office"].GetAttribute("sTitle")),
          CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iIInputTotalNett")),
          CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iIOriginalTotalNett")),
          CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iInputTotal")),
          CXml.XmlToObj(typeof(bool), pDocument.GetAttribute("bBooked")) ?? false);

        // Both sides are boxed ints from XmlToObj, so Equals compares values. The row with the
        // same pair as before becomes current again, on its sDocument cell, because the key
        // columns are hidden.
        if (iCurrentComputer != null && iCurrentComputer.Equals(m_pDataGrid.Rows[iIndex].Cells["iComputer"].Value) && iCurrentSequence != null && iCurrentSequence.Equals(m_pDataGrid.Rows[iIndex].Cells["iSequence"].Value))
          m_pDataGrid.CurrentCell = m_pDataGrid.Rows[iIndex].Cells["sDocument"];
      }
    }

    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Selects the row of the entry iComputer/iSequence, when the list shows it.
  /// </summary>
  private void SelectDocument(ValueType iComputer, ValueType iSequence)
  {
    // A linear scan. If no row matches, for example because the stored entry falls outside the
    // filters, the current row stays as InitializeDataGrid left it.
    foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
    {
      if (iComputer != null && iComputer.Equals(pRow.Cells["iComputer"].Value) && iSequence != null && iSequence.Equals(pRow.Cells["iSequence"].Value))
      {
        m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
        return;
      }
    }
  }

  /// <summary>
  /// A new manual entry in CWndAddBookTDr; the stored one becomes the current row of the list.
  /// </summary>
  public void Add()
  {
    try
    {
      CWndAddBookTDr pWnd = CWndAddBookTDr.Instance;
      // The shared dialog gets a null pair here, whereas Update gives it the current row's pair;
      // after OK, the pair the dialog holds is used to reselect the row.
      pWnd.m_iComputer = null;
      pWnd.m_iSequence = null;
      if (pWnd.ShowDialog() != DialogResult.OK)
        return;
      // The grid is reloaded before selecting, because the stored row exists in the grid only
      // after the reload.
      InitializeDataGrid();
      SelectDocument(pWnd.m_iComputer, pWnd.m_iSequence);
    }

    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// The current entry in CWndAddBookTDr. A booked one is in the book already and is not changed
  /// any more.
  /// </summary>
  public new void Update()
  {
    // The new modifier hides the inherited Update; OnSubmit and OnKeyDown call it unqualified
    // inside this class, so they reach this one.
    try
    {
      if (m_pDataGrid.CurrentRow == null)
      {
        CDebug.Show(CTranslator.Translate("PageBookTDrs_NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
        return;
      }
      // true.Equals matches only a boxed true, so a null or false cell lets the edit go on.
      if (true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
      {
        CDebug.Show(CTranslator.Translate("PageBookTDrs_BOOKED", "Dokument je že knjižen."), CDebug.Error);
        return;
      }
      CWndAddBookTDr pWnd = CWndAddBookTDr.Instance;
      // The as ValueType casts keep the boxed ints, or give null for an empty cell.
      pWnd.m_iComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value as ValueType;
      pWnd.m_iSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value as ValueType;
      if (pWnd.ShowDialog() != DialogResult.OK)
        return;
      InitializeDataGrid();
      SelectDocument(pWnd.m_iComputer, pWnd.m_iSequence);
    }

    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Books the current entry (BookDocument): from then on the TDr book counts it. A booked one is
  /// not booked again.
  /// </summary>
  public void Book()
  {
    try
    {
      if (m_pDataGrid.CurrentRow == null)
      {
        CDebug.Show(CTranslator.Translate("PageBookTDrs_NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
        return;
      }
      if (true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
      {
        CDebug.Show(CTranslator.Translate("PageBookTDrs_BOOKED", "Dokument je že knjižen."), CDebug.Error);
        return;
      }
      // The request is a BookDocument element carrying the current entry's iComputer/iSequence
      // pair.
      CCommunicationDocument pRequest = new CCommunicationDocument();
      pRequest["Packet"].AppendChild(pRequest.CreateElement("BookDocument"));
      pRequest["Packet"]["BookDocument"].SetAttribute("iComputer", CXml.ObjToXml(m_pDataGrid.CurrentRow.Cells["iComputer"].Value));
      pRequest["Packet"]["BookDocument"].SetAttribute("iSequence", CXml.ObjToXml(m_pDataGrid.CurrentRow.Cells["iSequence"].Value));
      // Send has reported a refused booking already.
      if (CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
        return;
      // Reloads so the row's booked check box shows the new state; the reload keeps the same row
      // current.
      InitializeDataGrid();
    }

    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Shows the current entry in the print preview: the document (CDocument.GetDocument) goes to
  /// PrintCallBack, which builds it for the printer chosen there.
  /// </summary>
  public void PrintDocument()
  {
    try
    {
      if (m_pDataGrid.CurrentRow == null)
      {
        CDebug.Show(CTranslator.Translate("PageBookTDrs_NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
        return;
      }
      // The key cells hold boxed ints from InitializeDataGrid, which these casts unbox.
      CCommunicationDocument pDocument = CDocument.GetDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value);
      // A reply without a Document element under Packet counts as not found.
      if (pDocument == null || pDocument["Packet"]["Document"] == null)
      {
        CDebug.Show(CTranslator.Translate("Document_NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);
        return;
      }
      // The preview title is the page title plus the document number, trimmed; with an empty
      // sDocument cell, Convert.ToString gives "" and Trim drops the trailing space.
      CCommon.SetPrintPreviewDefaults(null, 1, null, (this.Text + " " + Convert.ToString(m_pDataGrid.CurrentRow.Cells["sDocument"].Value)).Trim());
      // The document is wrapped in a one-element array, which PrintCallBack unpacks at index 0.
      CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintCallBack), new object[] { pDocument });
      CWndPrintPreview.Instance.ShowDialog();
    }

    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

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

    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Receives the array given to SetCallBack. The printer is read from the preview each time this
  /// runs, so the text is built for whichever printer is chosen there; after an error is reported,
  /// it returns null.
  /// </summary>
  public static StringBuilder PrintCallBack(object pData)
  {
    try
    {
      CCommunicationDocument pDocument = ((object[]) pData)[0] as CCommunicationDocument;
      StringBuilder pPrintBuilder = new StringBuilder();

      CDocument.GetDocumentString(pDocument, null, CWndPrintPreview.Instance.GetPrinter(), pPrintBuilder);

      return pPrintBuilder;
    }
          
    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
        
    return null;
  }
  
  public override void OnSubmit(object pSender, EventArgs pArgs)
  {
    try
    {
      // The toolbar buttons are shared by all pages, so a click is acted on only while this page
      // is the parent's selected page.
      if (m_pParent == null || m_pParent.SelectedPage != this)
        return;


      // There is no toolbar branch for Book; in this class, F12 in OnKeyDown is the only path to
      // it.
      if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
        Add();

      if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
        Delete();

      if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
        PrintDocument();

      if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
        Update();


      // The base handler runs after this page's own handling.
      base.OnSubmit(pSender, pArgs);
    }

    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  public void OnValueChanged(object pSender, EventArgs pArgs)
  {
    try
    {
      // A company change refills the offices before reloading, because the office list depends on
      // the company; an office change does the same for storages. Storage and date changes only
      // reload the grid.
      if (pSender == m_pCompany)
      {
        InitializeOffices();
        InitializeDataGrid();
      }

      if (pSender == m_pOffice)
      {
        InitializeStorages();
        InitializeDataGrid();
      }

      if (pSender == m_pStorage)
        InitializeDataGrid();

      if (pSender == m_pFromDate)
        InitializeDataGrid();

      if (pSender == m_pToDate)
        InitializeDataGrid();
    }

    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }
  
  public void OnKeyDown(object pSender, KeyEventArgs pArgs)
  {
    try
    {
      // A key already marked Handled is ignored, and a key handled here is marked, so later
      // handlers that check the flag skip it.
      if (pArgs.Handled || m_pParent == null || m_pParent.SelectedPage != this)
        return;

      switch (pArgs.KeyCode)
      {
        case Keys.F1:
          Add();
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

    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }
  
  public void OnDoubleClick(object pSender, EventArgs pArgs)
  {
    try
    {
      // Only a double click on the grid opens the preview.
      if (pSender == m_pDataGrid)
        PrintDocument();
    }

    catch (Exception Error)
    {
      string sMessage = Error.Message + "(" + Error.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  protected override void Dispose(bool bDisposing)
  {
    // ReleaseResources runs inside the try so that base.Dispose(true) still runs in the finally if
    // it throws; the false path skips it.
    if (bDisposing)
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
      base.Dispose(false);
  }
}
