/*
 * A single page that lists documents fetched from the server, filtered by company, office, storage
 * and a date range, and lets the user add, update, book and print them. The constructor builds the
 * filter controls, the grid and the shortcut strip once and records the page in m_pInstance.
 * InitializePage then fills the three filter lists in dependency order and loads the grid. Each
 * filter change reaches OnValueChanged, which refills the dependent list and reloads the grid
 * through a GetDocuments request. Toolbar buttons (OnSubmit), function keys (OnKeyDown) and double
 * clicks lead to Add, Update, Book and PrintDocument. The last three act on the grid's current
 * row, keyed by its hidden iComputer and iSequence cells.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

internal partial class CPageGiveBacks : CPage {
  #region Data
  /// <summary>
  /// Set by the constructor to the first page built, and handed out by Instance; while it is set,
  /// any further constructor call returns before building anything.
  /// </summary>
  public static CPageGiveBacks m_pInstance;

  /// <summary>
  /// Table layout whose cells carry ids; the constructor places each filter control and the grid in
  /// its cell through m_pLayout [id].
  /// </summary>
  public CPanel              m_pLayout;
  /// <summary>
  /// Read-only grid whose ten columns are defined in the constructor; its current row is the
  /// document that Update, Book and PrintDocument act on.
  /// </summary>
  public CDataGridView       m_pDataGrid;
  /// <summary>
  /// The company, office and storage filters: their first item has a null value, and
  /// InitializeDataGrid sends each m_pValue as iCompany, iOffice and iStorage.
  /// </summary>
  public CComboBox           m_pCompany;
  public CComboBox           m_pOffice;
  public CComboBox           m_pStorage;
  /// <summary>
  /// Creation-date range sent as pFromDate and pToDate; the constructor presets it to the current
  /// month.
  /// </summary>
  public CDateTimePicker     m_pFromDate;
  public CDateTimePicker     m_pToDate;
  /// <summary>
  /// Context menu of the grid with an Export submenu; OnOpening keeps it closed while no row is
  /// current.
  /// </summary>
  public ContextMenuStrip    m_pMenu;
  #endregion
  #region Construct/Destruct
  public CPageGiveBacks () : base () {
    CPanel                  vLabel;
    CToolStripMenuItem      vExport, vExportCarpeDiem;
    CDataGridViewCheckBoxColumn
                            iBooked;
    CDataGridViewTextBoxColumn
                            iTotal,
                            iInputTotalNett,
                            sPartner,
                            iOffice,
                            iCompany,
                            pCreated,
                            sDocument,
                            iSequence,
                            iComputer;
    FlowLayoutPanel         vShortcutStrip;
    DateTime                vNow;

    try {
      // Only the first construction builds the page; a later one leaves m_pInstance pointing at
      // the first page and returns with no controls.
      if (m_pInstance != null) {
        return;
      }
      m_pInstance = this;

      BackColor = Color.White;
      Text      = CTranslator.Translate ("PageGiveBacks" + "_" + "4BBF1D4D", "Vračilo dobav.");

      // Key events come from the window manager whichever page is shown, so OnKeyDown checks that
      // this page is the selected one.
      CWndManager.Instance.KeyDown += new KeyEventHandler (OnKeyDown);

      m_pLayout = new CPanel ();
      // Left cell: a 240px column of five 22px rows, each a label plus a 140px cell for its
      // control, then a 10px spacer row; the right cell pDataGrid takes the remaining width. The
      // labels pass through CXml.Escape because they are placed inside this markup string.
      m_pLayout.Initialize (
                            string.Concat (
                              "<table>",
                                "<tr height=\"*\">",
                                  "<td width=\"240px\">",
                                    "<table>",
                                      "<tr height=\"22px\">",
                                        "<td width=\"*\">", CXml.Escape (CTranslator.Translate ("PageGiveBacks" + "_" + "COMPANY", "Podjetje")), "</td>",
                                        "<td width=\"140px\" id=\"pCompany\"></td>",
                                      "</tr>",
                                      "<tr height=\"22px\">",
                                        "<td width=\"*\">", CXml.Escape (CTranslator.Translate ("PageGiveBacks" + "_" + "OFFICE", "Poslovalnica")), "</td>",
                                        "<td width=\"140px\" id=\"pOffice\"></td>",
                                      "</tr>",
                                      "<tr height=\"22px\">",
                                        "<td width=\"*\">", CXml.Escape (CTranslator.Translate ("PageGiveBacks" + "_" + "STORAGE", "Skladišče")), "</td>",
                                        "<td width=\"140px\" id=\"pStorage\"></td>",
                                      "</tr>",
                                      "<tr height=\"22px\">",
                                        "<td width=\"*\">", CXml.Escape (CTranslator.Translate ("PageGiveBacks" + "_" + "DATEFROM", "Datum od")), "</td>",
                                        "<td width=\"140px\" id=\"pFromDate\"></td>",
                                      "</tr>",
                                      "<tr height=\"22px\">",
                                        "<td width=\"*\">", CXml.Escape (CTranslator.Translate ("PageGiveBacks" + "_" + "DATETO", "Datum do")), "</td>",
                                        "<td width=\"140px\" id=\"pToDate\"></td>",
                                      "</tr>",
                                      "<tr height=\"10px\">",
                                        "<td width=\"*\"></td>",
                                      "</tr>",
                                    "</table>",
                                  "</td>",
                                  "<td width=\"*\" id=\"pDataGrid\" valign=\"top\">",
                                  "</td>",
                                "</tr>",
                              "</table>"));

      Controls.Add (m_pLayout);

      m_pMenu = new ContextMenuStrip ();
      m_pMenu.Opening += new CancelEventHandler (OnOpening);

      vExport = new CToolStripMenuItem ();
      vExport.Name = "Export";
      vExport.Text = CTranslator.Translate ("PageGiveBacks" + "_" + "4E9BD587", "Izvoz");
      m_pMenu.Items.Add (vExport);

      // The Carpe Diem item goes into the submenu found by the Name "Export" set above, so the two
      // names must match. Its Submit goes to OnSubmit, where a sender that is none of the toolbar
      // buttons is only passed on to base.OnSubmit.
      vExportCarpeDiem = new CToolStripMenuItem ();
      vExportCarpeDiem.Name = "ExportCarpeDiem";
      vExportCarpeDiem.Text = CTranslator.Translate ("PageGiveBacks" + "_" + "4E9BD5F7", "Carpe Diem");
      vExportCarpeDiem.Submit += new MenuEventHandler (OnSubmit);
      (m_pMenu.Items ["Export"] as CToolStripMenuItem).DropDownItems.Add (vExportCarpeDiem);

      m_pDataGrid = new CDataGridView ();
      m_pDataGrid.AllowUserToAddRows = false;
      m_pDataGrid.AllowUserToDeleteRows = false;
      m_pDataGrid.AllowUserToResizeRows = false;
      m_pDataGrid.DoubleClick += new EventHandler (OnDoubleClick);
      m_pDataGrid.ReadOnly = true;
      m_pDataGrid.ContextMenuStrip = m_pMenu;
      // Several rows can be selected, but every action on this page uses only CurrentRow.
      m_pDataGrid.MultiSelect = true;
      m_pLayout ["pDataGrid"].Controls.Add (m_pDataGrid);

      // Column names double as cell keys elsewhere (Cells ["iComputer"], Cells ["bBooked"]), and
      // the order the columns are added in is the order of the values in InitializeDataGrid's
      // Rows.Add, so both must change together. The hidden iComputer and iSequence pair is the
      // document key.
      iComputer = new CDataGridViewTextBoxColumn ("iComputer", "iComputer", typeof (int), null);
      iComputer.Visible = false;
      m_pDataGrid.Columns.Add (iComputer);
      iSequence = new CDataGridViewTextBoxColumn ("iSequence", "iSequence", typeof (int), null);
      iSequence.Visible = false;
      m_pDataGrid.Columns.Add (iSequence);
      sDocument = new CDataGridViewTextBoxColumn ("sDocument", CTranslator.Translate ("PageGiveBacks" + "_" + "DOCUMENT", "Dokument"), typeof (string), null);
      sDocument.m_bMarked = true;
      sDocument.Width = 100;
      m_pDataGrid.Columns.Add (sDocument);
      // Dates show as day.month.year, with two digits for day and month.
      pCreated = new CDataGridViewTextBoxColumn ("pCreated", CTranslator.Translate ("PageGiveBacks" + "_" + "DATE", "Datum"), typeof (DateTime), "dd.MM.yyyy");
      pCreated.Width = 75;
      m_pDataGrid.Columns.Add (pCreated);
      // Named iCompany and iOffice but typed string: InitializeDataGrid fills them with the sTitle
      // of the document's Company and Office child elements.
      iCompany = new CDataGridViewTextBoxColumn ("iCompany", CTranslator.Translate ("PageGiveBacks" + "_" + "4E0497BE", "Podjetje"), typeof (string), null);
      iCompany.Width = 120;
      m_pDataGrid.Columns.Add (iCompany);
      iOffice = new CDataGridViewTextBoxColumn ("iOffice", CTranslator.Translate ("PageGiveBacks" + "_" + "4E0497C1", "Poslovalnica"), typeof (string), null);
      iOffice.Width = 120;
      m_pDataGrid.Columns.Add (iOffice);
      sPartner = new CDataGridViewTextBoxColumn ("sPartner", CTranslator.Translate ("PageGiveBacks" + "_" + "SUPPLIER", "Dobavitelj"), typeof (string), null);
      sPartner.Width = 120;
      m_pDataGrid.Columns.Add (sPartner);
      // N4 shows four decimals, so 12.5 appears as 12.5000 with the culture's separators; iTotal
      // below uses N2, two decimals.
      iInputTotalNett = new CDataGridViewTextBoxColumn ("iInputTotalNett", CTranslator.Translate ("PageGiveBacks" + "_" + "4BBF246A", "Znesek nab."), typeof (decimal), "N4");
      iInputTotalNett.Width = 100;
      m_pDataGrid.Columns.Add (iInputTotalNett);
      iTotal = new CDataGridViewTextBoxColumn ("iTotal", CTranslator.Translate ("PageGiveBacks" + "_" + "4BBF246D", "Znesek"), typeof (decimal), "N2");
      iTotal.Width = 90;
      m_pDataGrid.Columns.Add (iTotal);
      // The variable is iBooked but the column name is bBooked, and that name is what Update and
      // Book read.
      iBooked = new CDataGridViewCheckBoxColumn ("bBooked", CTranslator.Translate ("PageGiveBacks" + "_" + "4BBF27BB", "Knjiž."));
      iBooked.Width = 70;
      m_pDataGrid.Columns.Add (iBooked);

      // Every filter reports changes to the same OnValueChanged, which tells them apart by sender.
      m_pCompany = new CComboBox ();
      m_pLayout ["pCompany"].Controls.Add (m_pCompany);
      m_pCompany.ValueChanged += new EventHandler (OnValueChanged);

      m_pOffice = new CComboBox ();
      m_pLayout ["pOffice"].Controls.Add (m_pOffice);
      m_pOffice.ValueChanged += new EventHandler (OnValueChanged);

      m_pStorage = new CComboBox ();
      m_pLayout ["pStorage"].Controls.Add (m_pStorage);
      m_pStorage.ValueChanged += new EventHandler (OnValueChanged);

      m_pFromDate = new CDateTimePicker ();
      m_pLayout ["pFromDate"].Controls.Add (m_pFromDate);
      vNow = DateTime.Now;
      // Midnight on day 1 of the current month.
      m_pFromDate.Value = new DateTime (DateTime.Now.Year, vNow.Month, 1, 0, 0, 0);
      m_pFromDate.ValueChanged += new EventHandler (OnValueChanged);

      m_pToDate = new CDateTimePicker ();
      m_pLayout ["pToDate"].Controls.Add (m_pToDate);
      // 23:59:59 on the last day of the current month, from DateTime.DaysInMonth: in a 30-day
      // month the range ends on day 30, in a leap-year February on day 29.
      m_pToDate.Value = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth (DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
      m_pToDate.ValueChanged += new EventHandler (OnValueChanged);

      vShortcutStrip = new FlowLayoutPanel ();
      vShortcutStrip.Dock = DockStyle.Fill;

      // Grey panel around a flow strip of shortcut buttons; the page exposes it through
      // m_pShortcutsContainer.
      vLabel = new CPanel ();
      vLabel.Initialize (
                         "<table bgcolor=\"#808080\">" +
                           "<tr height=\"*\">" +
                             "<td width=\"*\" id=\"pShortcuts\"></td>" +
                           "</tr>" +
                         "</table>");
      m_pShortcutsContainer = vLabel;
      vLabel ["pShortcuts"].Controls.Add (vShortcutStrip);

      // F1, F2 and F12 match the keys OnKeyDown handles, for Add, Update and Book.
      CWndManager.Instance.AddShortcutButton (vShortcutStrip, Keys.F1, CTranslator.Translate ("PageGiveBacks" + "_" + "ADDLOWER", "dodaj"));
      CWndManager.Instance.AddShortcutButton (vShortcutStrip, Keys.F2, CTranslator.Translate ("PageGiveBacks" + "_" + "UPDATELOWER", "popravi"));
      CWndManager.Instance.AddShortcutButton (vShortcutStrip, Keys.F12, CTranslator.Translate ("PageGiveBacks" + "_" + "BOOKLOWER", "knjiži"));
    } catch (Exception e) {
      // This report block recurs in most methods: the message and both stack traces go to CDebug's
      // debug output, log, mail and message box. The exception is not rethrown, so the caller
      // carries on as if the call had returned.
      string sTmp;
      sTmp = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  private void ___dispose () {
    try {
    } catch (Exception e) {
      string sTmp;
      sTmp = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }

  /// <summary>
  /// Creates the page on first use; later reads return the same page.
  /// </summary>
  public static CPageGiveBacks Instance {
    get {
      try {
        if (m_pInstance == null) {
          m_pInstance = new CPageGiveBacks ();
        }
      } catch (Exception e) {
        string sTmp;
        sTmp = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
        CDebug.Debug (sTmp);
        CDebug.Write (sTmp);
        CDebug.SendMail ("Debug report", sTmp);
        CDebug.Show (sTmp, CDebug.Error);
      }
      return (m_pInstance);
    }
  }
  #endregion
  #region Methods
  public override void InitializePage () {
    try {
      // The three fills run with every filter's m_bEventsDisabled set; InitializeDataGrid runs
      // last, after the flags are cleared, once all three lists hold their values.
      m_pCompany.m_bEventsDisabled = true;
      m_pOffice.m_bEventsDisabled = true;
      m_pStorage.m_bEventsDisabled = true;
      m_pFromDate.m_bEventsDisabled = true;
      m_pToDate.m_bEventsDisabled = true;

      // Order matters: offices are fetched for m_pCompany's value and storages for m_pOffice's
      // value, so each list must be filled before the next.
      InitializeCompanies ();
      InitializeOffices ();
      InitializeStorages ();

      m_pCompany.m_bEventsDisabled = false;
      m_pOffice.m_bEventsDisabled = false;
      m_pStorage.m_bEventsDisabled = false;
      m_pFromDate.m_bEventsDisabled = false;
      m_pToDate.m_bEventsDisabled = false;

      InitializeDataGrid ();
    } catch (Exception e) {
      string sTmp;
      sTmp = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  public override void InitializeButtons () {
    try {
      base.InitializeButtons ();
      // The toolbar buttons shown here are the ones OnSubmit compares its sender with by name.
      CWndManager.Instance.m_pToolbarButtons.Controls ["Add"].Show ();
      CWndManager.Instance.m_pToolbarButtons.Controls ["Print"].Show ();
      CWndManager.Instance.m_pToolbarButtons.Controls ["Update"].Show ();
    } catch (Exception e) {
      string sTmp;
      sTmp = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  /// <summary>
  /// Fills the company filter (GetCompanies); the empty entry stands for every company. A company
  /// chosen before stays chosen.
  /// </summary>
  public void InitializeCompanies () {
    try {
      object pPrevious = m_pCompany.m_pValue;
      // Unlike InitializeOffices and InitializeStorages, this fill does not set m_bEventsDisabled
      // itself; InitializePage sets it around the call.
      m_pCompany.Items.Clear ();
      m_pCompany.Items.Add (new CComboBoxItem (null, CTranslator.Translate ("PageGiveBacks" + "_" + "ALLCOMPANIES", "Vsa podjetja")));
      // Each Company row's iCompany becomes the item's value and its sTitle the item's text; an
      // empty result leaves only the all-companies item.
      foreach (System.Xml.XmlElement pCompany in Get ("GetCompanies", "Company", null, null)) {
        m_pCompany.Items.Add (new CComboBoxItem (CXml.XmlToObj (typeof (int), pCompany.GetAttribute ("iCompany")), CXml.XmlToObj (typeof (string), pCompany.GetAttribute ("sTitle")) as string));
      }
      // Index 0 is the all-companies item, so it stays selected when there was no previous choice
      // to put back.
      m_pCompany.SelectedIndex = 0;
      if (pPrevious != null) {
        m_pCompany.m_pValue = pPrevious;
      }
    } catch (Exception e) {
      string sTmp;
      sTmp = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  /// <summary>
  /// Fills the office filter with the offices of the chosen company (GetOffices{iCompany}); with
  /// no company chosen only the empty entry (every office) is there.
  /// </summary>
  public void InitializeOffices () {
    try {
      object pPrevious = m_pOffice.m_pValue;
      // The flag is saved and restored rather than cleared, so a call from InitializePage leaves
      // it set and a call from OnValueChanged leaves it cleared.
      bool bEventsDisabled = m_pOffice.m_bEventsDisabled;
      m_pOffice.m_bEventsDisabled = true;
      m_pOffice.Items.Clear ();
      m_pOffice.Items.Add (new CComboBoxItem (null, CTranslator.Translate ("PageGiveBacks" + "_" + "ALLOFFICES", "Vse poslovalnice")));
      if (m_pCompany.m_pValue != null) {
        foreach (System.Xml.XmlElement pOffice in Get ("GetOffices", "Office", "iCompany", m_pCompany.m_pValue)) {
          m_pOffice.Items.Add (new CComboBoxItem (CXml.XmlToObj (typeof (int), pOffice.GetAttribute ("iOffice")), CXml.XmlToObj (typeof (string), pOffice.GetAttribute ("sTitle")) as string));
        }
      }
      m_pOffice.SelectedIndex = 0;
      if (pPrevious != null) {
        m_pOffice.m_pValue = pPrevious;
      }
      m_pOffice.m_bEventsDisabled = bEventsDisabled;
    } catch (Exception e) {
      string sTmp;
      sTmp = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  /// <summary>
  /// Fills the storage filter with the storages of the chosen office (GetStorages{iOffice}).
  /// </summary>
  public void InitializeStorages () {
    try {
      object pPrevious = m_pStorage.m_pValue;
      bool bEventsDisabled = m_pStorage.m_bEventsDisabled;
      m_pStorage.m_bEventsDisabled = true;
      m_pStorage.Items.Clear ();
      m_pStorage.Items.Add (new CComboBoxItem (null, CTranslator.Translate ("PageGiveBacks" + "_" + "ALLSTORAGES", "Vsa skladišča")));
      // Reads m_pOffice.m_pValue, so InitializePage runs InitializeOffices first and
      // OnValueChanged calls this after an office change.
      if (m_pOffice.m_pValue != null) {
        foreach (System.Xml.XmlElement pStorage in Get ("GetStorages", "Storage", "iOffice", m_pOffice.m_pValue)) {
          m_pStorage.Items.Add (new CComboBoxItem (CXml.XmlToObj (typeof (int), pStorage.GetAttribute ("iStorage")), CXml.XmlToObj (typeof (string), pStorage.GetAttribute ("sTitle")) as string));
        }
      }
      m_pStorage.SelectedIndex = 0;
      if (pPrevious != null) {
        m_pStorage.m_pValue = pPrevious;
      }
      m_pStorage.m_bEventsDisabled = bEventsDisabled;
    } catch (Exception e) {
      string sTmp;
      sTmp = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  /// <summary>
  /// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given.
  /// </summary>
  private System.Collections.ArrayList Get (string sCommand, string sElement, string sAttribute, object pValue) {
    // Has no catch of its own: an exception reaches the report block of the calling method.
    System.Collections.ArrayList aRows = new System.Collections.ArrayList ();
    CCommunicationDocument pRequest = new CCommunicationDocument ();
    // Builds Packet/sCommand with sLanguage always and sAttribute only when given; for example Get
    // ("GetOffices", "Office", "iCompany", 5) sends GetOffices with sLanguage and with iCompany
    // set from CXml.ObjToXml (5).
    pRequest ["Packet"].AppendChild (pRequest.CreateElement (sCommand));
    pRequest ["Packet"] [sCommand].SetAttribute ("sLanguage", CXml.ObjToXml (CManager.RegistryLanguage));
    if (sAttribute != null) {
      pRequest ["Packet"] [sCommand].SetAttribute (sAttribute, CXml.ObjToXml (pValue));
    }
    CCommunicationDocument pResponse = CManager.Send (CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
    // No response gives an empty list, so the calling fill shows only its all item.
    if (pResponse == null) {
      return aRows;
    }
    // Only direct child elements of Packet named sElement are kept; text nodes and other elements
    // are skipped.
    foreach (System.Xml.XmlNode pNode in pResponse ["Packet"].ChildNodes) {
      if (pNode is System.Xml.XmlElement && pNode.Name == sElement) {
        aRows.Add (pNode);
      }
    }
    return aRows;
  }
  /// <summary>
  /// Lists the returns to suppliers (documents of type 21) of the chosen company, office and
  /// storage created between the two dates (GetDocuments, extended by their office and company for
  /// the titles). The row that was current stays current.
  /// </summary>
  public void InitializeDataGrid () {
    try {
      // The current row's key is read before Rows.Clear, which drops the current row, and is
      // matched against each new row below.
      object iCurrentComputer = null, iCurrentSequence = null;
      if (m_pDataGrid.CurrentRow != null) {
        iCurrentComputer = m_pDataGrid.CurrentRow.Cells ["iComputer"].Value;
        iCurrentSequence = m_pDataGrid.CurrentRow.Cells ["iSequence"].Value;
      }
      m_pDataGrid.Rows.Clear ();

      CCommunicationDocument pRequest = new CCommunicationDocument ();
      pRequest ["Packet"].AppendChild (pRequest.CreateElement ("GetDocuments"));
      System.Xml.XmlElement pGet = pRequest ["Packet"] ["GetDocuments"];
      pGet.SetAttribute ("iType", CXml.ObjToXml (21));
      pGet.SetAttribute ("iCompany", CXml.ObjToXml (m_pCompany.m_pValue));
      pGet.SetAttribute ("iOffice", CXml.ObjToXml (m_pOffice.m_pValue));
      pGet.SetAttribute ("iStorage", CXml.ObjToXml (m_pStorage.m_pValue));
      pGet.SetAttribute ("pFromDate", CXml.ObjToXml (m_pFromDate.Value));
      pGet.SetAttribute ("pToDate", CXml.ObjToXml (m_pToDate.Value));
      pGet.SetAttribute ("bExtendOffice", CXml.ObjToXml (true));
      pGet.SetAttribute ("bExtendCompany", CXml.ObjToXml (true));
      CCommunicationDocument pResponse = CManager.Send (CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
      // A missing response leaves the grid empty, as it was cleared above.
      if (pResponse == null) {
        return;
      }
      foreach (System.Xml.XmlNode pNode in pResponse ["Packet"].ChildNodes) {
        System.Xml.XmlElement pDocument = pNode as System.Xml.XmlElement;
        // Nodes other than Document elements in Packet are skipped.
        if (pDocument == null || pDocument.Name != "Document") {
          continue;
        }
        // The ten values follow the column order set in the constructor. A missing Company, Office
        // or Partner child gives an empty cell, and a bBooked that XmlToObj turns into null shows
        // unchecked through ?? false.
        int iIndex = m_pDataGrid.Rows.Add (
          CXml.XmlToObj (typeof (int), pDocument.GetAttribute ("iComputer")),
          CXml.XmlToObj (typeof (int), pDocument.GetAttribute ("iSequence")),
          CXml.XmlToObj (typeof (string), pDocument.GetAttribute ("sDocument")),
          CXml.XmlToObj (typeof (DateTime), pDocument.GetAttribute ("pCreated")),
          pDocument ["Company"] == null ? null : CXml.XmlToObj (typeof (string), pDocument ["Company"].GetAttribute ("sTitle")),
          pDocument ["Office"] == null ? null : CXml.XmlToObj (typeof (string), pDocument ["Office"].GetAttribute ("sTitle")),
          pDocument ["Partner"] == null ? null : CXml.XmlToObj (typeof (string), pDocument ["Partner"].GetAttribute ("sTitle")),
          CXml.XmlToObj (typeof (decimal), pDocument.GetAttribute ("iInputTotalNett")),
          CXml.XmlToObj (typeof (decimal), pDocument.GetAttribute ("iTotal")),
          CXml.XmlToObj (typeof (bool), pDocument.GetAttribute ("bBooked")) ?? false);
        // Both key parts must match the saved ones: for a saved pair 3 and 17, the row with
        // iComputer 3 and iSequence 17 gets its sDocument cell made current, which makes it the
        // current row again.
        if (iCurrentComputer != null && iCurrentComputer.Equals (m_pDataGrid.Rows [iIndex].Cells ["iComputer"].Value) && iCurrentSequence != null && iCurrentSequence.Equals (m_pDataGrid.Rows [iIndex].Cells ["iSequence"].Value)) {
          m_pDataGrid.CurrentCell = m_pDataGrid.Rows [iIndex].Cells ["sDocument"];
        }
      }
    } catch (Exception e) {
      string sTmp;
      sTmp = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  /// <summary>
  /// Selects the row of the document iComputer/iSequence, when the list shows it.
  /// </summary>
  private void SelectDocument (ValueType iComputer, ValueType iSequence) {
    // A null key part matches no row, so nothing moves. Keys are boxed ints compared with Equals,
    // so a row matches only when its cells hold the same type and value.
    foreach (DataGridViewRow pRow in m_pDataGrid.Rows) {
      if (iComputer != null && iComputer.Equals (pRow.Cells ["iComputer"].Value) && iSequence != null && iSequence.Equals (pRow.Cells ["iSequence"].Value)) {
        m_pDataGrid.CurrentCell = pRow.Cells ["sDocument"];
        return;
      }
    }
  }
  /// <summary>
  /// A new return to supplier in CWndAddGiveBack; the stored one is the current row of the list.
  /// </summary>
  public void Add () {
    try {
      CWndAddGiveBack pWnd = CWndAddGiveBack.Instance;
      // The dialog is reached through its Instance, so both keys are reset before each showing;
      // Update sets them from the current row instead.
      pWnd.m_iComputer = null;
      pWnd.m_iSequence = null;
      // Cancel leaves the list as it is; OK reloads it and moves to the document whose keys the
      // dialog holds after closing.
      if (pWnd.ShowDialog () != DialogResult.OK) {
        return;
      }
      InitializeDataGrid ();
      SelectDocument (pWnd.m_iComputer, pWnd.m_iSequence);
    } catch (Exception e) {
      string sTmp;
      sTmp = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  /// <summary>
  /// The current return in CWndAddGiveBack. A booked one has moved the stock already and is not
  /// changed any more.
  /// </summary>
  public new void Update () {
    // The new modifier hides Control.Update, the WinForms repaint call, so only calls typed as
    // this page, as in OnSubmit and OnKeyDown, reach this method.
    try {
      if (m_pDataGrid.CurrentRow == null) {
        CDebug.Show (CTranslator.Translate ("PageGiveBacks" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
        return;
      }
      // true.Equals passes for a cell that is false or empty, so only a cell holding true blocks
      // the edit.
      if (true.Equals (m_pDataGrid.CurrentRow.Cells ["bBooked"].Value)) {
        CDebug.Show (CTranslator.Translate ("PageGiveBacks" + "_" + "BOOKED", "Dokument je že knjižen."), CDebug.Error);
        return;
      }
      CWndAddGiveBack pWnd = CWndAddGiveBack.Instance;
      // as ValueType gives null for an empty cell, and the dialog then receives a null key.
      pWnd.m_iComputer = m_pDataGrid.CurrentRow.Cells ["iComputer"].Value as ValueType;
      pWnd.m_iSequence = m_pDataGrid.CurrentRow.Cells ["iSequence"].Value as ValueType;
      if (pWnd.ShowDialog () != DialogResult.OK) {
        return;
      }
      InitializeDataGrid ();
      SelectDocument (pWnd.m_iComputer, pWnd.m_iSequence);
    } catch (Exception e) {
      string sTmp;
      sTmp = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  /// <summary>
  /// Books the current return (BookDocument): its items go out of its storage. A booked one is
  /// not booked again.
  /// </summary>
  public void Book () {
    try {
      if (m_pDataGrid.CurrentRow == null) {
        CDebug.Show (CTranslator.Translate ("PageGiveBacks" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
        return;
      }
      // The same two guards as Update: a current row, and no bBooked cell holding true.
      if (true.Equals (m_pDataGrid.CurrentRow.Cells ["bBooked"].Value)) {
        CDebug.Show (CTranslator.Translate ("PageGiveBacks" + "_" + "BOOKED", "Dokument je že knjižen."), CDebug.Error);
        return;
      }
      CCommunicationDocument pRequest = new CCommunicationDocument ();
      pRequest ["Packet"].AppendChild (pRequest.CreateElement ("BookDocument"));
      // The document key comes from the hidden cells of the current row.
      pRequest ["Packet"] ["BookDocument"].SetAttribute ("iComputer", CXml.ObjToXml (m_pDataGrid.CurrentRow.Cells ["iComputer"].Value));
      pRequest ["Packet"] ["BookDocument"].SetAttribute ("iSequence", CXml.ObjToXml (m_pDataGrid.CurrentRow.Cells ["iSequence"].Value));
      // Send has reported a refused booking already.
      if (CManager.Send (CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null) {
        return;
      }
      // Reloading refreshes every row, including the bBooked check of the one just booked, and
      // keeps the current row through InitializeDataGrid's key match.
      InitializeDataGrid ();
    } catch (Exception e) {
      string sTmp;
      sTmp = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  /// <summary>
  /// Shows the current return in the print preview (CDocument.PrintDocument).
  /// </summary>
  public void PrintDocument () {
    try {
      if (m_pDataGrid.CurrentRow == null) {
        CDebug.Show (CTranslator.Translate ("PageGiveBacks" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
        return;
      }
      // The casts rely on InitializeDataGrid having stored the hidden key cells through XmlToObj
      // with typeof (int); the third argument is passed as null.
      CDocument.PrintDocument ((int) m_pDataGrid.CurrentRow.Cells ["iComputer"].Value, (int) m_pDataGrid.CurrentRow.Cells ["iSequence"].Value, null);
    } catch (Exception e) {
      string sTmp;
      sTmp = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  public void Delete () {
    try {
    } catch (Exception e) {
      string sTmp;
      sTmp = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  #endregion
  #region Events
  public override void OnSubmit (object sender, EventArgs e) {
    try {
      // Toolbar events are acted on only while this page is the parent's selected page.
      if (m_pParent == null || m_pParent.SelectedPage != this) {
        return;
      }
      // The checks are independent ifs that compare the sender with the toolbar controls by name,
      // and base.OnSubmit runs after whichever matched.
      if (sender == CWndManager.Instance.m_pToolbarButtons.Controls ["Add"]) {
        this.Add ();
      }
      if (sender == CWndManager.Instance.m_pToolbarButtons.Controls ["Delete"]) {
        this.Delete ();
      }
      if (sender == CWndManager.Instance.m_pToolbarButtons.Controls ["Print"]) {
        this.PrintDocument ();
      }
      if (sender == CWndManager.Instance.m_pToolbarButtons.Controls ["Update"]) {
        this.Update ();
      }
      base.OnSubmit (sender, e);
    } catch (Exception e1) {
      string sTmp;
      sTmp = e1.Message + "(" + e1.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  public void OnValueChanged (object sender, EventArgs e) {
    try {
      // A company change refills offices and an office change refills storages before the grid
      // reloads, so the dependent list follows the new value; storage and date changes reload only
      // the grid.
      if (sender == m_pCompany) {
        InitializeOffices ();
        InitializeDataGrid ();
      }
      if (sender == m_pOffice) {
        InitializeStorages ();
        InitializeDataGrid ();
      }
      if (sender == m_pStorage) {
        InitializeDataGrid ();
      }
      if (sender == m_pFromDate) {
        InitializeDataGrid ();
      }
      if (sender == m_pToDate) {
        InitializeDataGrid ();
      }
    } catch (Exception exception) {
      string sTmp;
      sTmp = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  public void OnKeyDown (object sender, KeyEventArgs e) {
    try {
      // Keys already handled elsewhere, or arriving while another page is selected, are ignored;
      // keys other than F1, F2 and F12 pass through untouched.
      if (e.Handled || m_pParent == null || m_pParent.SelectedPage != this) {
        return;
      }
      switch (e.KeyCode) {
        case Keys.F1: {
          Add ();
          // Handled is set so that later KeyDown handlers, and later checks of this one, skip the
          // key.
          e.Handled = true;
        }
        break;
        case Keys.F2: {
          Update ();
          e.Handled = true;
        }
        break;
        case Keys.F12: {
          Book ();
          e.Handled = true;
        }
        break;
      }
    } catch (Exception e2) {
      string sTmp;
      sTmp = e2.Message + "(" + e2.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  public void OnDoubleClick (object sender, EventArgs e) {
    try {
      // Double-clicking prints the current row through PrintDocument, which reports when no row is
      // current.
      if (sender == m_pDataGrid) {
        PrintDocument ();
      }
    } catch (Exception e1) {
      string sTmp;
      sTmp = e1.Message + "(" + e1.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  public void OnOpening (object sender, CancelEventArgs e) {
    try {
      // The menu acts on the selected documents, so it does not open without one.
      e.Cancel = m_pDataGrid.CurrentRow == null;
    } catch (Exception e1) {
      string sTmp;
      sTmp = e1.Message + "(" + e1.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug (sTmp);
      CDebug.Write (sTmp);
      CDebug.SendMail ("Debug report", sTmp);
      CDebug.Show (sTmp, CDebug.Error);
    }
  }
  /// <summary>
  /// Dispose pattern: with bDisposing the page's own cleanup runs first and base.Dispose (true)
  /// runs in finally even if that cleanup throws; with false, as from a finalizer, only the base
  /// runs.
  /// </summary>
  protected override void Dispose (bool bDisposing) {
    if (bDisposing) {
      try {
        ___dispose ();
      } finally {
        base.Dispose (true);
      }
    }
    else {
      base.Dispose (false);
    }
  }
  #endregion
}
