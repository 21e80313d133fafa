/*
 * Lists the documents of type CCommon.DOCUMENT_PACKINGLISTS, filtered by company, office, partner
 * and a date range, and lets the user add, reprint and e-mail them. One shared page, built once
 * and handed out by Instance, places the filter controls and a read-only grid in a table layout.
 * InitializePage fills the company and office lists with their events off and then loads the grid;
 * after that, each filter change reaches OnValueChanged, which reloads offices, the partner box or
 * the grid through requests sent with CManager.Send. Each row carries its document's iComputer and
 * iSequence in hidden columns, and that pair is what printing, e-mailing and keeping the current
 * row across reloads rely on. Every public member catches its own exceptions and reports them
 * through CDebug.
 */
#pragma warning disable
using System.Windows.Forms;
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Xml;

partial class CPagePackingLists : CPage {
  /// <summary>
  /// Shared page, set by the constructor and read by Instance; it hides the base class's static of
  /// the same name.
  /// </summary>
  public static new CPagePackingLists m_pInstance;
    /// <summary>
    /// Panel built from table markup; each td with an id becomes a cell reached as m_pLayout["id"],
    /// where the filters and the grid are placed.
    /// </summary>
    public CPanel m_pLayout;
  public CDataGridView m_pDataGrid;
  public CComboBox m_pCompany;
  public CComboBox m_pOffice;
  public CDateTimePicker m_pFromDate;
  public CDateTimePicker m_pToDate;
  public CTextBox m_pPartnerSearch;
  /// <summary>
  /// Chosen partner's id as a boxed int, or null for no partner filter; set from the partner dialog
  /// in OnKeyDown, cleared in OnValueChanged, and sent as iPartner by InitializeDataGrid and
  /// InitializePartner.
  /// </summary>
  public ValueType m_iPartner;
    /// <summary>
    /// Grid context menu; OnOpening decides on each opening which of its two items show.
    /// </summary>
    public ContextMenuStrip m_pMenu;
  public CPagePackingLists() {
    try {
      // Only the first object is set up and becomes m_pInstance; any later construction returns
      // here with no controls built, so the page is meant to be reached through Instance.
      if (CPagePackingLists.m_pInstance != null) {
        return;
      }
      CPagePackingLists.m_pInstance = this;
      this.BackColor = System.Drawing.Color.White;
      this.Text = CTranslator.Translate("PagePackingLists" + "_" + "4BBF1D76", "Fakt. dobav.");
      // The key handler hangs on the shared window manager, not on this page, so it receives keys
      // meant for every page; OnKeyDown filters by the selected page.
      CWndManager.Instance.KeyDown += new KeyEventHandler(this.OnKeyDown);
      this.m_pLayout = new CPanel();
      // A 240px left column holds five rows, each pairing a translated label with a 140px cell for
      // a filter control, and the grid fills the rest. Labels pass through CXml.Escape so
      // characters such as < or & in a translation cannot break the markup. The ids here must
      // match the m_pLayout lookups below.
      this.m_pLayout.Initialize("<table><tr height=\"*\"><td width=\"240px\"><table><tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PagePackingLists" + "_" + "COMPANY", "Podjetje")) + "</td><td width=\"140px\" id=\"pCompany\"></td></tr><tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PagePackingLists" + "_" + "OFFICE", "Poslovalnica")) + "</td><td width=\"140px\" id=\"pOffice\"></td></tr><tr height=\"21px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PagePackingLists" + "_" + "PARTNER", "Partner")) + "</td><td width=\"140px\" id=\"pPartnerSearch\"></td></tr><tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PagePackingLists" + "_" + "DATEFROM", "Datum od")) + "</td><td width=\"140px\" id=\"pFromDate\"></td></tr><tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PagePackingLists" + "_" + "DATETO", "Datum do")) + "</td><td width=\"140px\" id=\"pToDate\"></td></tr></table></td><td width=\"*\" id=\"pDataGrid\"></td></tr></table>");
      this.Controls.Add((Control) this.m_pLayout);
      this.m_pMenu = new ContextMenuStrip();
      this.m_pMenu.Opening += new CancelEventHandler(this.OnOpening);
      CToolStripMenuItem toolStripMenuItem = new CToolStripMenuItem();
      toolStripMenuItem.Name = "PrintDocument";
      toolStripMenuItem.Text = CTranslator.Translate("PagePackingLists" + "_" + "4BBF1D07", "Ponovni tisk");
      // The reprint item's Submit goes to OnSubmit, the same handler the toolbar buttons use.
      toolStripMenuItem.Submit += new MenuEventHandler(this.OnSubmit);
      this.m_pMenu.Items.Add((ToolStripItem) toolStripMenuItem);
      CToolStripMenuItem toolStripMenuItem1 = new CToolStripMenuItem();
      toolStripMenuItem1.Name = "SendMail";
      toolStripMenuItem1.Text = CTranslator.Translate("PagePackingLists" + "_" + "4E3076EE", "Pošlji na e-mail");
      // The mail item has no Submit; its submenu is rebuilt each time it opens, by
      // OnDropDownOpening.
      toolStripMenuItem1.DropDownOpening += new EventHandler(this.OnDropDownOpening);
      this.m_pMenu.Items.Add((ToolStripItem) toolStripMenuItem1);
      this.ContextMenuStrip = this.m_pMenu;
      this.m_pDataGrid = new CDataGridView();
      this.m_pDataGrid.AllowUserToAddRows = false;
      this.m_pDataGrid.AllowUserToDeleteRows = false;
      this.m_pDataGrid.AllowUserToResizeRows = false;
      this.m_pDataGrid.DoubleClick += new EventHandler(this.OnDoubleClick);
      this.m_pDataGrid.ReadOnly = true;
      this.m_pDataGrid.m_bSummary = true;
      this.m_pDataGrid.MultiSelect = true;
      this.m_pLayout["pDataGrid"].Controls.Add((Control) this.m_pDataGrid);
      // Hidden iComputer and iSequence together identify a document; printing, mailing and
      // restoring the current row after a reload all read this pair, and their casts to int expect
      // both cells filled.
      CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof (int), (string) null);
      cDataGridViewTextBoxColumn.Visible = false;
      this.m_pDataGrid.Columns.Add((DataGridViewColumn) cDataGridViewTextBoxColumn);
      CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn1 = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof (int), (string) null);
      cDataGridViewTextBoxColumn1.Visible = false;
      this.m_pDataGrid.Columns.Add((DataGridViewColumn) cDataGridViewTextBoxColumn1);
      // Hidden column holding the row's whole Document element as XML text, filled from OuterXml.
      CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn2 = new CDataGridViewTextBoxColumn("pXmlDocument", "pXmlDocument", typeof (string), (string) null);
      cDataGridViewTextBoxColumn2.Visible = false;
      this.m_pDataGrid.Columns.Add((DataGridViewColumn) cDataGridViewTextBoxColumn2);
      // Column order matters: InitializeDataGrid adds each row as a positional list of values in
      // exactly this order, so adding, moving or removing a column needs its Rows.Add call changed
      // to match.
      CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn3 = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PagePackingLists" + "_" + "4BBF2548", "Račun"), typeof (string), (string) null);
      cDataGridViewTextBoxColumn3.m_bMarked = true;
      cDataGridViewTextBoxColumn3.Width = 100;
      this.m_pDataGrid.Columns.Add((DataGridViewColumn) cDataGridViewTextBoxColumn3);
      CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn4 = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PagePackingLists" + "_" + "DATE", "Datum"), typeof (DateTime), "dd.MM.yyyy HH:mm:ss");
      cDataGridViewTextBoxColumn4.Width = 120;
      this.m_pDataGrid.Columns.Add((DataGridViewColumn) cDataGridViewTextBoxColumn4);
      // This column holds the company's title as a string, taken from the nested Company element;
      // the iOffice column below likewise holds the office title.
      CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn5 = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PagePackingLists" + "_" + "4E0497BE", "Podjetje"), typeof (string), (string) null);
      cDataGridViewTextBoxColumn5.Width = 120;
      this.m_pDataGrid.Columns.Add((DataGridViewColumn) cDataGridViewTextBoxColumn5);
      CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn6 = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PagePackingLists" + "_" + "4E0497C1", "Poslovalnica"), typeof (string), (string) null);
      cDataGridViewTextBoxColumn6.Width = 120;
      this.m_pDataGrid.Columns.Add((DataGridViewColumn) cDataGridViewTextBoxColumn6);
      CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn7 = new CDataGridViewTextBoxColumn("sPartner", CTranslator.Translate("PagePackingLists" + "_" + "PARTNER", "Partner"), typeof (string), (string) null);
      cDataGridViewTextBoxColumn7.Width = 120;
      this.m_pDataGrid.Columns.Add((DataGridViewColumn) cDataGridViewTextBoxColumn7);
      CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn8 = new CDataGridViewTextBoxColumn("sPaymentType", CTranslator.Translate("PagePackingLists" + "_" + "4C8616FB", "Tip plačila"), typeof (string), (string) null);
      cDataGridViewTextBoxColumn8.Width = 100;
      this.m_pDataGrid.Columns.Add((DataGridViewColumn) cDataGridViewTextBoxColumn8);
      // iTotal is the only column flagged m_bSummary; its decimals are shown with the N2 format,
      // two decimal places.
      CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn9 = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PagePackingLists" + "_" + "4BBF2551", "Vrednost"), typeof (decimal), "N2");
      cDataGridViewTextBoxColumn9.Width = 75;
      cDataGridViewTextBoxColumn9.m_bSummary = true;
      this.m_pDataGrid.Columns.Add((DataGridViewColumn) cDataGridViewTextBoxColumn9);
      this.m_pCompany = new CComboBox();
      this.m_pLayout["pCompany"].Controls.Add((Control) this.m_pCompany);
      // Each filter control raises ValueChanged into OnValueChanged, which decides per sender what
      // to reload.
      this.m_pCompany.ValueChanged += new EventHandler(this.OnValueChanged);
      this.m_pOffice = new CComboBox();
      this.m_pLayout["pOffice"].Controls.Add((Control) this.m_pOffice);
      this.m_pOffice.ValueChanged += new EventHandler(this.OnValueChanged);
      this.m_pPartnerSearch = new CTextBox(typeof (string));
      this.m_pLayout["pPartnerSearch"].Controls.Add((Control) this.m_pPartnerSearch);
      this.m_pPartnerSearch.m_bSelectAll = true;
      this.m_pPartnerSearch.ValueChanged += new EventHandler(this.OnValueChanged);
      this.m_pFromDate = new CDateTimePicker();
      this.m_pLayout["pFromDate"].Controls.Add((Control) this.m_pFromDate);
      DateTime dateTime = DateTime.Now;
      int year = DateTime.Now.Year;
      // The default from date is the first day of the current month at midnight.
      DateTime dateTime1 = new DateTime(year, dateTime.Month, 1, 0, 0, 0);
      this.m_pFromDate.Value = dateTime1;
      this.m_pFromDate.ValueChanged += new EventHandler(this.OnValueChanged);
      this.m_pToDate = new CDateTimePicker();
      this.m_pLayout["pToDate"].Controls.Add((Control) this.m_pToDate);
      DateTime now1 = DateTime.Now;
      DateTime dateTime2 = DateTime.Now;
      DateTime now2 = DateTime.Now;
      DateTime dateTime3 = DateTime.Now;
      // The default to date is the last day of the same month at 23:59:59, so the default range
      // spans the whole month. Example: in February of a leap year DaysInMonth returns 29, so the
      // range ends on the 29th at 23:59:59.
      DateTime dateTime4 = new DateTime(dateTime3.Year, now2.Month, DateTime.DaysInMonth(dateTime2.Year, now1.Month), 23, 59, 59);
      this.m_pToDate.Value = dateTime4;
      this.m_pToDate.ValueChanged += new EventHandler(this.OnValueChanged);
      CPanel cPanel = new CPanel();
      // Grey strip whose single cell holds a flow panel for shortcut buttons; it is stored in
      // m_pShortcutsContainer.
      cPanel.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
      this.m_pShortcutsContainer = cPanel;
      FlowLayoutPanel flowLayoutPanel = new FlowLayoutPanel();
      flowLayoutPanel.Dock = DockStyle.Fill;
      cPanel["pShortcuts"].Controls.Add((Control) flowLayoutPanel);
      // The F1 button only carries the translated label; the F1 key itself is handled in
      // OnKeyDown, which calls Add.
      CWndManager.Instance.AddShortcutButton((Control) flowLayoutPanel, Keys.F1, CTranslator.Translate("PagePackingLists" + "_" + "ADDLOWER", "dodaj"));
      return;
    } catch (Exception exception) {
      // The report joins the exception message, its own stack trace in parentheses and the current
      // call stack; it is then logged, written, mailed as "Debug report" and shown as an error.
      // The same steps close every public member below, and none of them rethrows.
      string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
      string str = string.Concat(message);
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }
  /// <summary>
  /// Called from Dispose(true) before the base disposal; release work for this page goes in its
  /// try, where a failure is reported instead of stopping the disposal.
  /// </summary>
  void Cleanup() {
    try {
    } catch (Exception exception) {
      string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
      string str = string.Concat(message);
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }
  /// <summary>
  /// Creates the page on first use and returns that same page on every later call; the constructor
  /// already stores itself in m_pInstance, so the assignment here only repeats that.
  /// </summary>
  public new static CPagePackingLists Instance {
    get {
      try {
        if (CPagePackingLists.m_pInstance == null) {
          CPagePackingLists.m_pInstance = new CPagePackingLists();
        }
      } catch (Exception exception) {
        string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
        string str = string.Concat(message);
        CDebug.Debug(str);
        CDebug.Write(str);
        CDebug.SendMail("Debug report", str);
        CDebug.Show(str, CDebug.Error);
      }
      return CPagePackingLists.m_pInstance;
    }
  }
  public override void InitializePage() {
    try {
      // Filling the lists changes their values, which would fire OnValueChanged and reload offices
      // and grid several times; events stay off until both lists are filled, and the grid is then
      // loaded once.
      this.m_pCompany.m_bEventsDisabled = true;
      this.m_pOffice.m_bEventsDisabled = true;
      this.m_pFromDate.m_bEventsDisabled = true;
      this.m_pToDate.m_bEventsDisabled = true;
      // Companies must be filled before offices, because InitializeOffices reads the chosen
      // company.
      this.InitializeCompanies();
      this.InitializeOffices();
      this.m_pCompany.m_bEventsDisabled = false;
      this.m_pOffice.m_bEventsDisabled = false;
      this.m_pFromDate.m_bEventsDisabled = false;
      this.m_pToDate.m_bEventsDisabled = false;
      this.InitializeDataGrid();
    } catch (Exception exception) {
      string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
      string str = string.Concat(message);
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }
  public override void InitializeButtons() {
    try {
      // Adds the Add and Print toolbar buttons to the base set; OnSubmit recognises those two
      // buttons by looking them up under the same names.
      base.InitializeButtons();
      CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
      CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
    } catch (Exception exception) {
      string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
      string str = string.Concat(message);
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }
  public void Add() {
    try {
      // ShowDialog blocks until the add window closes; the list is then reloaded whatever the
      // dialog result, so a new document shows up under the current filters.
      CWndAddPackingList.Instance.ShowDialog();
      this.InitializeDataGrid();
    } catch (Exception exception) {
      string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
      string str = string.Concat(message);
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }
  public void InitializePartner() {
    try {
      // The box is written with events off so OnValueChanged does not treat the change as typing,
      // which would clear m_iPartner and call back into this method.
      this.m_pPartnerSearch.m_bEventsDisabled = true;
      // Cleared first, so the box stays empty when no partner is chosen.
      this.m_pPartnerSearch.m_pValue = null;
      this.m_pPartnerSearch.m_bEventsDisabled = false;
      if (this.m_iPartner != null) {
        CCommunicationDocument cCommunicationDocument = new CCommunicationDocument();
        cCommunicationDocument["Packet"].AppendChild(cCommunicationDocument.CreateElement("GetPartners"));
        // Only the partner id is sent; the sTitle of the reply's Packet/Partner element becomes
        // the box text.
        cCommunicationDocument["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(this.m_iPartner));
        CCommunicationDocument cCommunicationDocument1 = CManager.Send(CManager.m_pSession, cCommunicationDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        XmlElement item = cCommunicationDocument1["Packet"]["Partner"];
        string str = CXml.XmlToObj(typeof (string), item.Attributes["sTitle"].Value) as string;
        this.m_pPartnerSearch.m_bEventsDisabled = true;
        this.m_pPartnerSearch.m_pValue = str;
        this.m_pPartnerSearch.m_bEventsDisabled = false;
      }
      // The list is reloaded whether or not a partner is chosen.
      this.InitializeDataGrid();
    } catch (Exception exception) {
      string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
      string str1 = string.Concat(message);
      CDebug.Debug(str1);
      CDebug.Write(str1);
      CDebug.SendMail("Debug report", str1);
      CDebug.Show(str1, CDebug.Error);
    }
  }
  public override void OnSubmit(object pSender, EventArgs pEventArgs) {
    try {
      // Toolbar buttons are shared by all pages, so the handler returns unless this page is the
      // selected one in its parent.
      if (this.m_pParent == null || this.m_pParent.SelectedPage != this) {
        return;
      }
      // Add and Print are matched by reference against the toolbar controls; every sender, these
      // two included, then also goes on to base.OnSubmit.
      if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"]) {
        this.Add();
      }
      if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"]) {
        this.PrintDocument();
      }
      base.OnSubmit(pSender, pEventArgs);
    } catch (Exception exception) {
      string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
      string str = string.Concat(message);
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }
  public void OnDoubleClick(object pSender, EventArgs pEventArgs) {
    try {
      // Only a double click on the grid prints, and PrintDocument acts on the current row.
      if (pSender == this.m_pDataGrid) {
        this.PrintDocument();
      }
    } catch (Exception exception) {
      string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
      string str = string.Concat(message);
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }
  public void OnOpening(object pSender, CancelEventArgs pEventArgs) {
    try {
      if (pSender == this.m_pMenu) {
        bool visible;
        bool flag = false;
        visible = false;
        // Both items appear only when exactly one row is selected and a current row exists; with
        // no row or several rows selected, neither is shown.
        if (this.m_pDataGrid.SelectedRows.Count > 0 && this.m_pDataGrid.CurrentRow != null && this.m_pDataGrid.SelectedRows.Count == 1) {
          flag = true;
          visible = true;
        }
        (this.m_pMenu.Items["PrintDocument"] as CToolStripMenuItem).Visible = visible;
        (this.m_pMenu.Items["SendMail"] as CToolStripMenuItem).Visible = flag;
      }
    } catch (Exception exception) {
      string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
      string str = string.Concat(message);
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }
  /// <summary>
  /// Fills the company filter (GetCompanies); the first entry stands for every company. A company
  /// chosen before stays chosen.
  /// </summary>
  public void InitializeCompanies() {
    try {
      // The chosen company is kept so it can be set again after the list is rebuilt; index 0 is
      // selected first, so a missing previous value still leaves a valid choice.
      object pPrevious = this.m_pCompany.m_pValue;
      this.m_pCompany.Items.Clear();
      // This first item's value is null; InitializeDataGrid sends that null as iCompany, and
      // InitializeOffices reads it as no company chosen.
      this.m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PagePackingLists" + "_" + "ALLCOMPANIES", "Vsa podjetja")));
      foreach (XmlElement pCompany in this.Get("GetCompanies", "Company", null, null)) {
        // Each Company element gives its iCompany as an int item value and its sTitle as the item
        // text.
        this.m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof (int), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof (string), pCompany.GetAttribute("sTitle")) as string));
      }
      this.m_pCompany.SelectedIndex = 0;
      if (pPrevious != null) {
        this.m_pCompany.m_pValue = pPrevious;
      }
    } catch (Exception exception) {
      string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
      string str = string.Concat(message);
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }
  /// <summary>
  /// Fills the office filter with the offices of the chosen company (GetOffices{iCompany}); with no
  /// company chosen only the entry for every office is there.
  /// </summary>
  public void InitializeOffices() {
    try {
      object pPrevious = this.m_pOffice.m_pValue;
      // The caller's event state is saved and restored, so a call from OnValueChanged does not
      // fire OnValueChanged again while the list is rebuilt, and a call from InitializePage leaves
      // events off, as that caller expects.
      bool bEventsDisabled = this.m_pOffice.m_bEventsDisabled;
      this.m_pOffice.m_bEventsDisabled = true;
      this.m_pOffice.Items.Clear();
      this.m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PagePackingLists" + "_" + "ALLOFFICES", "Vse poslovalnice")));
      if (this.m_pCompany.m_pValue != null) {
        // Offices are requested only for a chosen company, sent as the iCompany filter.
        foreach (XmlElement pOffice in this.Get("GetOffices", "Office", "iCompany", this.m_pCompany.m_pValue)) {
          this.m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof (int), pOffice.GetAttribute("iOffice")), CXml.XmlToObj(typeof (string), pOffice.GetAttribute("sTitle")) as string));
        }
      }
      this.m_pOffice.SelectedIndex = 0;
      if (pPrevious != null) {
        this.m_pOffice.m_pValue = pPrevious;
      }
      this.m_pOffice.m_bEventsDisabled = bEventsDisabled;
    } catch (Exception exception) {
      string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
      string str = string.Concat(message);
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }
  /// <summary>
  /// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given.
  /// </summary>
  private System.Collections.ArrayList Get(string sCommand, string sElement, string sAttribute, object pValue) {
    System.Collections.ArrayList aRows = new System.Collections.ArrayList();
    CCommunicationDocument cCommunicationDocument = new CCommunicationDocument();
    cCommunicationDocument["Packet"].AppendChild(cCommunicationDocument.CreateElement(sCommand));
    // sLanguage (CManager.RegistryLanguage) is set on every request; the filter attribute is added
    // only when sAttribute is given, with pValue written by CXml.ObjToXml.
    cCommunicationDocument["Packet"][sCommand].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
    if (sAttribute != null) {
      cCommunicationDocument["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
    }
    // The as cast turns any reply that is not a CCommunicationDocument into null, and an empty
    // list is then returned, so callers get no rows instead of an error. Exceptions from Send are
    // not caught here and reach the caller's catch.
    CCommunicationDocument cCommunicationDocument1 = CManager.Send(CManager.m_pSession, cCommunicationDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
    if (cCommunicationDocument1 == null) {
      return aRows;
    }
    // Only direct children of Packet with exactly the requested name are kept; text nodes and
    // elements with other names are skipped.
    foreach (XmlNode pNode in cCommunicationDocument1["Packet"].ChildNodes) {
      if (pNode is XmlElement && pNode.Name == sElement) {
        aRows.Add(pNode);
      }
    }
    return aRows;
  }
  /// <summary>
  /// Lists the invoices of delivery notes (documents of type 13, CCommon.DOCUMENT_PACKINGLISTS) of
  /// the chosen company, office and partner created between the two dates (GetDocuments, extended
  /// by their office and company for the titles). The row that was current stays current.
  /// </summary>
  public void InitializeDataGrid() {
    try {
      // The current row is remembered by its iComputer and iSequence pair before the rows are
      // cleared, because row indexes change on reload.
      object iCurrentComputer = null;
      object iCurrentSequence = null;
      if (this.m_pDataGrid.CurrentRow != null) {
        iCurrentComputer = this.m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
        iCurrentSequence = this.m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
      }
      this.m_pDataGrid.Rows.Clear();
      CCommunicationDocument cCommunicationDocument = new CCommunicationDocument();
      cCommunicationDocument["Packet"].AppendChild(cCommunicationDocument.CreateElement("GetDocuments"));
      XmlElement pGet = cCommunicationDocument["Packet"]["GetDocuments"];
      // Every filter is sent, including the null values of the "all" entries and of an unset
      // partner.
      pGet.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_PACKINGLISTS));
      pGet.SetAttribute("iCompany", CXml.ObjToXml(this.m_pCompany.m_pValue));
      pGet.SetAttribute("iOffice", CXml.ObjToXml(this.m_pOffice.m_pValue));
      pGet.SetAttribute("iPartner", CXml.ObjToXml(this.m_iPartner));
      pGet.SetAttribute("pFromDate", CXml.ObjToXml(this.m_pFromDate.Value));
      pGet.SetAttribute("pToDate", CXml.ObjToXml(this.m_pToDate.Value));
      // bExtendOffice and bExtendCompany request nested Office and Company elements, whose sTitle
      // fills the office and company columns.
      pGet.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
      pGet.SetAttribute("bExtendCompany", CXml.ObjToXml(true));
      CCommunicationDocument cCommunicationDocument1 = CManager.Send(CManager.m_pSession, cCommunicationDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
      // With no usable reply the grid stays empty, since its rows were already cleared.
      if (cCommunicationDocument1 == null) {
        return;
      }
      foreach (XmlNode pNode in cCommunicationDocument1["Packet"].ChildNodes) {
        XmlElement pDocument = pNode as XmlElement;
        if (pDocument == null || pDocument.Name != "Document") {
          continue;
        }
        // The payment type is the title of the invoice's payment.
        string sPaymentType = pDocument["Payment"] == null ? null : CXml.XmlToObj(typeof (string), pDocument["Payment"].GetAttribute("sTitle")) as string;
        // Values are positional and follow the constructor's column order; a missing Company,
        // Office or Partner child leaves its cell null.
        int iIndex = this.m_pDataGrid.Rows.Add(
          CXml.XmlToObj(typeof (int), pDocument.GetAttribute("iComputer")),
          CXml.XmlToObj(typeof (int), pDocument.GetAttribute("iSequence")),
          pDocument.OuterXml,
          CXml.XmlToObj(typeof (string), pDocument.GetAttribute("sDocument")),
          CXml.XmlToObj(typeof (DateTime), pDocument.GetAttribute("pCreated")),
          pDocument["Company"] == null ? null : CXml.XmlToObj(typeof (string), pDocument["Company"].GetAttribute("sTitle")),
          pDocument["Office"] == null ? null : CXml.XmlToObj(typeof (string), pDocument["Office"].GetAttribute("sTitle")),
          pDocument["Partner"] == null ? null : CXml.XmlToObj(typeof (string), pDocument["Partner"].GetAttribute("sTitle")),
          sPaymentType,
          CXml.XmlToObj(typeof (decimal), pDocument.GetAttribute("iTotal")));
        // Boxed ints compare by value through Equals, so the reloaded row with the same pair
        // becomes current again, focused on its sDocument cell. Example: the current row had
        // computer 2 and sequence 57; after the reload, the row holding 2 and 57 gets the current
        // cell wherever it now sits.
        if (iCurrentComputer != null && iCurrentComputer.Equals(this.m_pDataGrid.Rows[iIndex].Cells["iComputer"].Value) && iCurrentSequence != null && iCurrentSequence.Equals(this.m_pDataGrid.Rows[iIndex].Cells["iSequence"].Value)) {
          this.m_pDataGrid.CurrentCell = this.m_pDataGrid.Rows[iIndex].Cells["sDocument"];
        }
      }
    } catch (Exception exception) {
      string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
      string str = string.Concat(message);
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }
  /// <summary>
  /// Reprint, toolbar print and double click: the current invoice in the print preview.
  /// </summary>
  public void PrintDocument() {
    try {
      if (this.m_pDataGrid.CurrentRow == null) {
        // With no current row, an error message is shown and nothing is printed.
        CDebug.Show(CTranslator.Translate("PagePackingLists" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
        return;
      }
      // Both hidden key cells are cast to int, as InitializeDataGrid fills them; the third
      // argument is passed as null.
      CDocument.PrintDocument((int) this.m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int) this.m_pDataGrid.CurrentRow.Cells["iSequence"].Value, null);
    } catch (Exception exception) {
      string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
      string str = string.Concat(message);
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }
  public void OnKeyDown(object pSender, KeyEventArgs pEventArgs) {
    try {
      // The handler hangs on the main window, so it acts only for the selected page. F1 matches
      // the shortcut button of the constructor.
      if (pEventArgs.Handled || this.m_pParent == null || this.m_pParent.SelectedPage != this) {
        return;
      }
      // Add opens a modal window, and after it closes the list is reloaded.
      if (pEventArgs.KeyCode == Keys.F1) {
        this.Add();
        // Marking the key as handled stops later handlers, including OnKeyDown of other pages,
        // which check Handled first.
        pEventArgs.Handled = true;
      }
      // Return in the partner box opens the partner selector with the text typed; InitializePartner
      // shows the chosen partner and reloads the list.
      if (pEventArgs.KeyCode == Keys.Return && this.m_pPartnerSearch.Focused) {
        CWndPartners pPartners = CWndPartners.Instance;
        // The dialog's input is seeded with the typed text while its events are off.
        pPartners.m_pInput.m_bEventsDisabled = true;
        pPartners.m_pInput.m_pValue = this.m_pPartnerSearch.m_pValue;
        pPartners.m_pInput.m_bEventsDisabled = false;
        // A cancelled dialog keeps the earlier partner; InitializePartner runs either way and
        // rewrites the box with that partner's title, or empties it when no partner is chosen.
        if (pPartners.ShowDialog() == DialogResult.OK) {
          this.m_iPartner = pPartners.m_iPartner;
        }
        this.InitializePartner();
        pEventArgs.Handled = true;
      }
    } catch (Exception exception) {
      string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
      string str = string.Concat(message);
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }
  public void OnValueChanged(object pSender, EventArgs pEventArgs) {
    try {
      // A company change refreshes the offices before the list.
      if (pSender == this.m_pCompany) {
        this.InitializeOffices();
        this.InitializeDataGrid();
      }
      // Office and date changes only reload the list; the office list itself stays as it is.
      if (pSender == this.m_pOffice || pSender == this.m_pFromDate || pSender == this.m_pToDate) {
        this.InitializeDataGrid();
      }
      // A changed partner text no longer names the chosen partner, and the list shows the invoices
      // of every partner; an emptied box is cleared.
      if (pSender == this.m_pPartnerSearch) {
        string sSearch = this.m_pPartnerSearch.m_pValue as string;
        if (sSearch == null || sSearch.Trim() == "") {
          this.m_iPartner = null;
          this.InitializePartner();
        } else if (this.m_iPartner != null) {
          this.m_iPartner = null;
          this.InitializeDataGrid();
        }
      }
    } catch (Exception exception) {
      string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
      string str = string.Concat(message);
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }
  /// <summary>
  /// "Pošlji na e-mail": the current invoice, as printed, to its partner by e-mail.
  /// </summary>
  public void OnDropDownOpening(object pSender, EventArgs pEventArgs) {
    try {
      // Runs each time the mail submenu opens; for other senders, or when the grid has no current
      // row, the submenu is left as it is.
      if (pSender != this.m_pMenu.Items["SendMail"] || this.m_pDataGrid.CurrentRow == null) {
        return;
      }
      // The full document is fetched again by its key pair; a null reply, or one without a
      // Document element, ends without building the submenu.
      CCommunicationDocument cCommunicationDocument = CDocument.GetDocument((int) this.m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int) this.m_pDataGrid.CurrentRow.Cells["iSequence"].Value);
      if (cCommunicationDocument == null || cCommunicationDocument["Packet"]["Document"] == null) {
        return;
      }
      XmlElement pXmlDocument = cCommunicationDocument["Packet"]["Document"];
      // The partner id comes from the Document's Partner child and stays null when there is none;
      // it is passed to CManager.SendMailMenu together with the document text and name.
      ValueType iPartner = pXmlDocument["Partner"] != null ? CXml.XmlToObj(typeof (int), pXmlDocument["Partner"].GetAttribute("iPartner")) as ValueType : null;
      System.Text.StringBuilder pData = new System.Text.StringBuilder();
      // GetDocumentString writes the document text into pData, the content handed to the mail
      // menu.
      CDocument.GetDocumentString(cCommunicationDocument, null, null, pData);
      // Trim removes the joining space when sDocument is empty, leaving only the translated label.
      string sDocumentName = (CTranslator.Translate("PagePackingLists" + "_" + "TYPE13", "Faktura dobavnic") + " " + pXmlDocument.GetAttribute("sDocument")).Trim();
      CManager.SendMailMenu((pSender as ToolStripMenuItem).DropDownItems, pData, null, null, iPartner, sDocumentName, null);
    } catch (Exception exception) {
      string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
      string str = string.Concat(message);
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }
  protected override void Dispose(bool bDisposing) {
    // When called from Dispose, Cleanup runs inside try/finally, so base.Dispose(true) still runs
    // if it throws; on the false path Cleanup is skipped and only the base disposal runs.
    if (bDisposing) {
      try {
        this.Cleanup();
      } finally {
        base.Dispose(true);
      }
    } else {
      base.Dispose(false);
    }
    return;
  }
}
