using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.ComponentModel;

partial class CPageReminders : CPage
{
  /// <summary>
  /// The one shared page. The first constructor call sets it and Instance returns it.
  /// </summary>
  public static CPageReminders m_pInstance;

  public CPanel m_pLayout;

  public CDataGridView m_pDataGrid;

  public CComboBox m_pCompany;
  public CComboBox m_pOffice;
  public CDateTimePicker m_pFromDate;
  public CDateTimePicker m_pToDate;
  public CTextBox m_pPartnerSearch;

  public ValueType m_iPartner;

  public CPageReminders()
  {
    // The finally below disposes the page only while this flag is false. Every path handled here
    // sets it to true first.
    bool bDispose = false;

    try
    {
      // A second construction returns at once and builds no controls. The instance is recorded
      // before the layout is built, so it stays set even if building it throws.
      if (m_pInstance != null) { bDispose = true; return; }
      else m_pInstance = this;

      CPanel pPanelButtons;
      FlowLayoutPanel pFlowLayout;
      CDataGridViewTextBoxColumn pColumn;
      CDataGridViewCheckBoxColumn pCheckBoxColumn;
      CDataGridViewTextBoxColumn pComputer;
      CDataGridViewTextBoxColumn pSequence;
      CDataGridViewTextBoxColumn pPartner;
      CDataGridViewTextBoxColumn pCompany;
      CDataGridViewTextBoxColumn pOffice;
      CDataGridViewTextBoxColumn pCreated;
      CDataGridViewTextBoxColumn pOriginalTotal;
      CDataGridViewTextBoxColumn pTotal;

      BackColor = Color.White;

      Text = CTranslator.Translate("PageReminders_54863F85", "Opomin");

      // The page listens on the manager window's KeyDown, so it receives that window's key presses
      // whichever page is selected.
      CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

      m_pLayout = new CPanel();
      // A 240px filter column on the left and the grid on the right. The controls created below
      // are placed by these ids.
      m_pLayout.Initialize("" +
        "<table><tr height=\"*\"><td width=\"240px\"><table>" +
        "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageReminders_COMPANY", "Podjetje")) + "</td><td width=\"140px\" id=\"pCompany\"></td></tr>" +
        "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageReminders_OFFICE", "Poslovalnica")) + "</td><td width=\"140px\" id=\"pOffice\"></td></tr>" +
        "<tr height=\"21px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageReminders_PARTNER", "Partner")) + "</td><td width=\"140px\" id=\"pPartnerSearch\"></td></tr>" +
        "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageReminders_DATEFROM", "Datum od")) + "</td><td width=\"140px\" id=\"pFromDate\"></td></tr>" +
        "<tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageReminders_DATETO", "Datum do")) + "</td><td width=\"140px\" id=\"pToDate\"></td></tr>" +
        "</table></td><td width=\"*\" id=\"pDataGrid\" valign=\"top\"></td></tr></table>");

      Controls.Add(m_pLayout);

      m_pDataGrid = new CDataGridView();
      m_pDataGrid.AllowUserToAddRows = false;
      m_pDataGrid.AllowUserToDeleteRows = false;
      m_pDataGrid.AllowUserToResizeRows = false;
      m_pDataGrid.MultiSelect = true;
      m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
      m_pDataGrid.ReadOnly = true;
      m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

      // iComputer and iSequence are added first, so they are columns 0 and 1. They are hidden but
      // remain in each row's data.
      pComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
      pComputer.Visible = false;
      m_pDataGrid.Columns.Add(pComputer);

      pSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
      pSequence.Visible = false;
      m_pDataGrid.Columns.Add(pSequence);

      pColumn = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageReminders_4BBF2413", "Odpis"), typeof(string), null);
      pColumn.m_bMarked = true;
      pColumn.Width = 100;
      m_pDataGrid.Columns.Add(pColumn);

      pCreated = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageReminders_DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
      pCreated.Width = 75;
      m_pDataGrid.Columns.Add(pCreated);

      // Despite their names, the iCompany and iOffice columns are typed string, so the values
      // bound to them must be strings.
      pCompany = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageReminders_4E0497BE", "Podjetje"), typeof(string), null);
      pCompany.Width = 120;
      m_pDataGrid.Columns.Add(pCompany);

      pOffice = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageReminders_4E0497C1", "Poslovalnica"), typeof(string), null);
      pOffice.Width = 120;
      m_pDataGrid.Columns.Add(pOffice);

      pPartner = new CDataGridViewTextBoxColumn("sPartner", CTranslator.Translate("PageReminders_PARTNER", "Partner"), typeof(string), null);
      pPartner.Width = 120;
      m_pDataGrid.Columns.Add(pPartner);

      // The original total shows four decimals and the unpaid total two. For example, 1234.5 shows
      // as 1,234.5000 here and 1,234.50 below, with the current culture's separators.
      pOriginalTotal = new CDataGridViewTextBoxColumn("iOriginalTotal", CTranslator.Translate("PageReminders_54864064", "Skupni znesek"), typeof(decimal), "N4");
      pOriginalTotal.Width = 90;
      m_pDataGrid.Columns.Add(pOriginalTotal);

      pTotal = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageReminders_54864065", "Neplačan znesek"), typeof(decimal), "N2");
      pTotal.Width = 90;
      m_pDataGrid.Columns.Add(pTotal);

      pCheckBoxColumn = new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageReminders_4BBF27B8", "Knjiž."));
      pCheckBoxColumn.Width = 70;
      m_pDataGrid.Columns.Add(pCheckBoxColumn);

      // Every filter control raises the same OnValueChanged handler.
      m_pCompany = new CComboBox();
      m_pLayout["pCompany"].Controls.Add(m_pCompany);
      m_pCompany.ValueChanged += new EventHandler(OnValueChanged);

      m_pPartnerSearch = new CTextBox(typeof(string));
      m_pLayout["pPartnerSearch"].Controls.Add(m_pPartnerSearch);
      m_pPartnerSearch.m_bSelectAll = true;
      m_pPartnerSearch.ValueChanged += new EventHandler(OnValueChanged);

      m_pOffice = new CComboBox();
      m_pLayout["pOffice"].Controls.Add(m_pOffice);
      m_pOffice.ValueChanged += new EventHandler(OnValueChanged);

      m_pFromDate = new CDateTimePicker();
      m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
      // The range starts on day 1 of the current month at 00:00:00.
      m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
      m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);

      m_pToDate = new CDateTimePicker();
      m_pLayout["pToDate"].Controls.Add(m_pToDate);
      // The range ends on the last day of the current month at 23:59:59. In a 30-day month that is
      // day 30, so the whole last day is included.
      m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
      m_pToDate.ValueChanged += new EventHandler(OnValueChanged);

      pPanelButtons = new CPanel();
      pPanelButtons.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");

      // The shortcut panel is handed to the inherited container instead of being added to this
      // page's controls.
      m_pShortcutsContainer = pPanelButtons;

      pFlowLayout = new FlowLayoutPanel();
      pFlowLayout.Dock = DockStyle.Fill;
      pPanelButtons["pShortcuts"].Controls.Add(pFlowLayout);

      // F12 books. The returned button is not kept.
      CWndManager.Instance.AddShortcutButton(pFlowLayout, Keys.F12, CTranslator.Translate("PageReminders_BOOKLOWER", "knjiži"));

      bDispose = true;

      return;
    }

    catch (Exception e)
    {
      // Every failure is written to the debug log, mailed as a debug report and shown to the user,
      // and then the method carries on.
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);

      bDispose = true;
    }

    finally
    {
      if (!bDispose) base.Dispose(true);
    }
  }

  /// <summary>
  /// Dispose created objects
  /// </summary>
  private void OnHide()
  {
    try
    {
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public static CPageReminders Instance
  {
    get
    {
      try
      {
        if (m_pInstance == null) m_pInstance = new CPageReminders();
      }

      catch (Exception e)
      {
        string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sError);
        CDebug.Write(sError);
        CDebug.SendMail("Debug report", sError);
        CDebug.Show(sError, CDebug.Error);
      }

      return m_pInstance;
    }
  }

  /// <summary>
  /// Update the screen
  /// </summary>
  public override void InitializePage()
  {
    try
    {
      // Events are disabled while the company and office lists are refilled, so repopulating them
      // does not trigger a reload. The grid is then loaded once at the end. The partner search box
      // is not touched here.
      m_pCompany.m_bEventsDisabled = true;
      m_pOffice.m_bEventsDisabled = true;
      m_pFromDate.m_bEventsDisabled = true;
      m_pToDate.m_bEventsDisabled = true;

      InitializeCompanies();
      InitializeOffices();

      m_pCompany.m_bEventsDisabled = false;
      m_pOffice.m_bEventsDisabled = false;
      m_pFromDate.m_bEventsDisabled = false;
      m_pToDate.m_bEventsDisabled = false;

      InitializeDataGrid();
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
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

      // Print is shown after the base setup, so this call overrides whatever the base sets for
      // that button.
      CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public void InitializePartner()
  {
    try
    {
      // The search box is cleared before the request, so it stays empty when m_iPartner is null or
      // the lookup fails.
      m_pPartnerSearch.m_bEventsDisabled = true;
      m_pPartnerSearch.m_pValue = null;
      m_pPartnerSearch.m_bEventsDisabled = false;

      // m_iPartner is a boxed value, and null means no partner is chosen.
      if (m_iPartner != null)
      {
        CCommunicationDocument pDocument = new CCommunicationDocument();
        pDocument["Packet"].AppendChild(pDocument.CreateElement("GetPartners"));
        pDocument["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));

        CCommunicationDocument pResultDocument = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        // The reply must contain Packet/Partner with an sTitle attribute. Otherwise the exception
        // is caught below and InitializeDataGrid is not reached.
        XmlElement pPackage = pResultDocument["Packet"]["Partner"];

        string sPartnerSearch = CXml.XmlToObj(typeof(string), pPackage.Attributes["sTitle"].Value) as string;

        m_pPartnerSearch.m_bEventsDisabled = true;
        m_pPartnerSearch.m_pValue = sPartnerSearch;
        m_pPartnerSearch.m_bEventsDisabled = false;
      }

      InitializeDataGrid();
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  #region CRUD (Create, Read, Update, Delete)
  public void Add()
  {
    try
    {
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public void Update()
  {
    try
    {
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public void Delete()
  {
    try
    {
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }
  #endregion

  #region Events
  #region OnSubmit
  /// <summary>
  /// Called when user presses a submit button
  /// </summary>
  /// <param name="pSender">Submit button or (this) active page</param>
  public override void OnSubmit(object pSender, EventArgs pArgs)
  {
    try
    {
      // Submits are ignored unless this page is the selected page of its parent.
      if (m_pParent == null || m_pParent.SelectedPage != this) return;

      // The sender is compared by reference with each toolbar button. The checks are independent,
      // and base.OnSubmit runs after them.
      if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
      {
        Add();
      }

      if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
      {
        Delete();
      }

      if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
      {
        PrintDocument();
      }

      if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
      {
        Update();
      }

      base.OnSubmit(pSender, pArgs);
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }
  #endregion

  #region OnDoubleClick
  /// <summary>
  /// Called when user double-clicks the data grid
  /// </summary>
  /// <param name="pSender">DataGrid</param>
  public void OnDoubleClick(object pSender, EventArgs pArgs)
  {
    try
    {
      // A double-click on the grid prints, the same as the Print button.
      if (pSender == m_pDataGrid)
      {
        PrintDocument();
      }
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }
  #endregion
  #endregion

  protected override void Dispose(bool Disposing)
  {
    // base.Dispose sits in the finally, so it runs even if OnHide throws.
    if (Disposing)
    {
      try
      {
        OnHide();
      }

      finally
      {
        base.Dispose(true);
      }
    }
    else base.Dispose(false);
  }
}
