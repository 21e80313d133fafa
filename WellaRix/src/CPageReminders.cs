/*
 * Shows the stored reminders of the reminder type in a grid, filtered by company, office, partner
 * and date range, and lets the user create, refresh, book, delete and print them through XML
 * packets sent with CManager.Send. The filter controls feed OnValueChanged: a company change
 * reloads the office list, typing in the partner box opens the partner selector, and any other
 * change reloads the grid. InitializeDataGrid keeps the current row by its hidden iComputer and
 * iSequence keys. Add gathers a partner's unpaid, overdue deferred documents and stores a new
 * reminder through CreateReminder, while Update reads again the documents of an unbooked reminder;
 * both write the lines and totals with SetReminderDocuments. Keys F1, F2 and F12 come from the
 * main window, and the Add, Update, Delete and Print toolbar buttons come through OnSubmit; both
 * paths act only while this page is the selected one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.ComponentModel;

partial class CPageReminders : CPage
{
  /// <summary>
  /// The one page that is built. Instance creates it on first use, and the constructor stores
  /// itself here, so any later construction is skipped.
  /// </summary>
  public static CPageReminders m_pInstance;

  public CPanel m_pLayout;

  /// <summary>
  /// Read-only list of reminders. Its hidden iComputer and iSequence cells name the stored document
  /// behind each row, which printing, booking, updating and deleting send back.
  /// </summary>
  public CDataGridView m_pDataGrid;

  /// <summary>
  /// Company and office filters. The first item, added by FillSelector, has a null value and stands
  /// for "all".
  /// </summary>
  public CComboBox m_pCompany;
  public CComboBox m_pOffice;
  /// <summary>
  /// The date range sent with GetDocuments as pFromDate and pToDate. The constructor sets it to the
  /// current month.
  /// </summary>
  public CDateTimePicker m_pFromDate;
  public CDateTimePicker m_pToDate;
  /// <summary>
  /// Shows only the partner's title. The partner filter itself is m_iPartner.
  /// </summary>
  public CTextBox m_pPartnerSearch;

  /// <summary>
  /// Boxed id of the chosen partner, or null for all partners. The partner selector sets it in
  /// OnValueChanged; it filters the grid and Add requires it.
  /// </summary>
  public ValueType m_iPartner;

  public CPageReminders()
  {
    bool bDispose = false;

    try
    {
      // A second construction returns here with no controls built, and m_pInstance stays on the
      // first page.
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

      // The handler sits on the main window, so key presses reach it whichever page is showing;
      // OnKeyDown then filters by the selected page.
      CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

      m_pLayout = new CPanel();
      // Layout cells are found later by their id, as in m_pLayout["pCompany"]. The left column
      // holds the five filters and the right cell holds the grid.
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
      // MultiSelect is on, but the actions use only the current row, through SelectedRow or
      // CurrentRow.
      m_pDataGrid.MultiSelect = true;
      m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
      m_pDataGrid.ReadOnly = true;
      m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

      // The column names are the keys used by every Cells["..."] lookup in this class, so renaming
      // one breaks those lookups. iComputer and iSequence together identify the stored document.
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

      pCompany = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageReminders_4E0497BE", "Podjetje"), typeof(string), null);
      pCompany.Width = 120;
      m_pDataGrid.Columns.Add(pCompany);

      pOffice = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageReminders_4E0497C1", "Poslovalnica"), typeof(string), null);
      pOffice.Width = 120;
      m_pDataGrid.Columns.Add(pOffice);

      pPartner = new CDataGridViewTextBoxColumn("sPartner", CTranslator.Translate("PageReminders_PARTNER", "Partner"), typeof(string), null);
      pPartner.Width = 120;
      m_pDataGrid.Columns.Add(pPartner);

      // The total of the reminded documents, shown with four decimals, beside the unpaid part
      // iTotal with two; both come from the reminder's attributes.
      pOriginalTotal = new CDataGridViewTextBoxColumn("iOriginalTotal", CTranslator.Translate("PageReminders_54864064", "Skupni znesek"), typeof(decimal), "N4");
      pOriginalTotal.Width = 90;
      m_pDataGrid.Columns.Add(pOriginalTotal);

      pTotal = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageReminders_54864065", "Neplačan znesek"), typeof(decimal), "N2");
      pTotal.Width = 90;
      m_pDataGrid.Columns.Add(pTotal);

      // bBooked guards Book, Update and Delete: each of them refuses a row whose cell holds true.
      pCheckBoxColumn = new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageReminders_4BBF27B8", "Knjiž."));
      pCheckBoxColumn.Width = 70;
      m_pDataGrid.Columns.Add(pCheckBoxColumn);

      m_pCompany = new CComboBox();
      m_pLayout["pCompany"].Controls.Add(m_pCompany);
      // A company change reloads the office list before the grid; see OnValueChanged.
      m_pCompany.ValueChanged += new EventHandler(OnValueChanged);

      m_pPartnerSearch = new CTextBox(typeof(string));
      m_pLayout["pPartnerSearch"].Controls.Add(m_pPartnerSearch);
      m_pPartnerSearch.m_bSelectAll = true;
      // Typing here opens the partner selector through OnValueChanged.
      m_pPartnerSearch.ValueChanged += new EventHandler(OnValueChanged);

      m_pOffice = new CComboBox();
      m_pLayout["pOffice"].Controls.Add(m_pOffice);
      m_pOffice.ValueChanged += new EventHandler(OnValueChanged);

      m_pFromDate = new CDateTimePicker();
      m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
      // First day of the current month at midnight. The value is set before ValueChanged is
      // attached, so it does not start a reload.
      m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
      m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);

      m_pToDate = new CDateTimePicker();
      m_pLayout["pToDate"].Controls.Add(m_pToDate);
      // Last day of the current month at 23:59:59, taken from DaysInMonth. For a 30-day month that
      // is day 30, so the whole month is in range. It is also set before its handler is attached.
      m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
      m_pToDate.ValueChanged += new EventHandler(OnValueChanged);

      pPanelButtons = new CPanel();
      pPanelButtons.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");

      // The button bar goes to the page through m_pShortcutsContainer instead of being added to
      // Controls here.
      m_pShortcutsContainer = pPanelButtons;

      pFlowLayout = new FlowLayoutPanel();
      pFlowLayout.Dock = DockStyle.Fill;
      pPanelButtons["pShortcuts"].Controls.Add(pFlowLayout);

      // The F12 button stands for the key that OnKeyDown turns into Book.
      CWndManager.Instance.AddShortcutButton(pFlowLayout, Keys.F12, CTranslator.Translate("PageReminders_BOOKLOWER", "knjiži"));

      bDispose = true;

      return;
    }

    catch (Exception e)
    {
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
      // Filter events are held off while the lists are refilled, so the SelectedIndex and m_pValue
      // changes inside FillSelector do not each reload the grid; the grid is loaded once at the
      // end. Offices are filled after companies because the office list is filtered by the company
      // value.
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

      // Print is shown for this page; its click reaches OnSubmit, which prints the selected
      // reminder.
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
      // The box is emptied with events off, so the change does not re-enter OnValueChanged and
      // open the partner selector again.
      m_pPartnerSearch.m_bEventsDisabled = true;
      m_pPartnerSearch.m_pValue = null;
      m_pPartnerSearch.m_bEventsDisabled = false;

      if (m_iPartner != null)
      {
        // The partner's title is fetched with GetPartners and put into the box, again with events
        // off. A failing request ends in the catch below, before the grid is reloaded.
        CCommunicationDocument pDocument = new CCommunicationDocument();
        pDocument["Packet"].AppendChild(pDocument.CreateElement("GetPartners"));
        pDocument["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));

        CCommunicationDocument pResultDocument = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        XmlElement pPackage = pResultDocument["Packet"]["Partner"];

        string sPartnerSearch = CXml.XmlToObj(typeof(string), pPackage.Attributes["sTitle"].Value) as string;

        m_pPartnerSearch.m_bEventsDisabled = true;
        m_pPartnerSearch.m_pValue = sPartnerSearch;
        m_pPartnerSearch.m_bEventsDisabled = false;
      }

      // Reloads with the new partner filter and keeps the current reminder if it is still listed.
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

  public void InitializeCompanies()
  {
    try
    {
      // No filter is sent, so the list holds every company in the reply, after the "all" item.
      FillSelector(m_pCompany, CTranslator.Translate("PageReminders_ALLCOMPANIES", "Vsa podjetja"), "GetCompanies", null, null, "Company");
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

  public void InitializeOffices()
  {
    try
    {
      // The offices of the chosen company, all offices without one.
      FillSelector(m_pOffice, CTranslator.Translate("PageReminders_ALLOFFICES", "Vse poslovalnice"), "GetOffices", "iCompany", m_pCompany.m_pValue, "Office");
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

  /// <summary>
  /// Fills a filter selector with a first "all" item (null) and the rows sRow of the reply to
  /// sCommand (filtered by sFilter = pFilter when given); the earlier choice stays when it is
  /// still there.
  /// </summary>
  public static void FillSelector(CComboBox pComboBox, string sAll, string sCommand, string sFilter, object pFilter, string sRow)
  {
    // The current choice is read before Clear empties the list, so it can be given back after the
    // refill.
    object pPrevious = pComboBox.m_pValue;

    pComboBox.Items.Clear();
    // The first item carries a null value, so choosing it leaves m_pValue null.
    pComboBox.Items.Add(new CComboBoxItem(null, sAll));

    CCommunicationDocument pSend = new CCommunicationDocument();
    pSend["Packet"].AppendChild(pSend.CreateElement(sCommand));
    // The filter attribute is added only when both its name and its value are given.
    // InitializeOffices with "all" companies (null) therefore asks for every office.
    if (sFilter != null && pFilter != null) pSend["Packet"][sCommand].SetAttribute(sFilter, CXml.ObjToXml(pFilter));

    CCommunicationDocument pReceive = CManager.Send(CManager.m_pSession, pSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
    // A failed request leaves only the "all" item. Each sRow element found under Packet, at any
    // depth, becomes an item: its value is the int attribute "i" + sRow and its text is sTitle.
    // For sRow "Company" the value attribute is iCompany.
    if (pReceive != null)
      foreach (XmlElement pNode in pReceive["Packet"].GetElementsByTagName(sRow))
        pComboBox.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pNode.GetAttribute("i" + sRow)), CXml.XmlToObj(typeof(string), pNode.GetAttribute("sTitle")) as string));

    // The first item is selected before the earlier choice is restored, so "all" is chosen when
    // there was no earlier choice.
    pComboBox.SelectedIndex = 0;
    if (pPrevious != null) pComboBox.m_pValue = pPrevious;
  }

  /// <summary>
  /// Lists the reminders (documents of type 38) of the chosen company, office and partner in the
  /// date range; the current row stays on the same reminder.
  /// </summary>
  public void InitializeDataGrid()
  {
    try
    {
      // The current row's keys are read before the reload, because clearing the rows loses the
      // selection.
      object iComputer = null;
      object iSequence = null;

      if (m_pDataGrid.CurrentRow != null)
      {
        iComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
        iSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
      }

      InitializeDataGrid(iComputer, iSequence);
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

  public void InitializeDataGrid(object iComputer, object iSequence)
  {
    try
    {
      // The row to select may come as the reply's text.
      if (iComputer is string) iComputer = CXml.XmlToObj(typeof(int), iComputer as string);
      if (iSequence is string) iSequence = CXml.XmlToObj(typeof(int), iSequence as string);

      // Every filter is sent, null ones included, together with bExtendOffice and bExtendCompany.
      // The rows below use the titles of Company and Office child elements when the reply has
      // them.
      CCommunicationDocument pSend = new CCommunicationDocument();
      pSend["Packet"].AppendChild(pSend.CreateElement("GetDocuments"));
      XmlElement pGet = pSend["Packet"]["GetDocuments"];
      pGet.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_REMINDER));
      pGet.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
      pGet.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
      pGet.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
      pGet.SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value));
      pGet.SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value));
      pGet.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
      pGet.SetAttribute("bExtendCompany", CXml.ObjToXml(true));

      CCommunicationDocument pReceive = CManager.Send(CManager.m_pSession, pSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

      // The grid is cleared before the reply is checked, so a failed request leaves it empty.
      m_pDataGrid.Rows.Clear();
      if (pReceive == null) return;

      foreach (XmlNode pNode in pReceive["Packet"].ChildNodes)
      {
        XmlElement pDocument = pNode as XmlElement;
        // Only Document elements become rows; any other node in the reply is skipped.
        if (pDocument == null || pDocument.Name != "Document") continue;

        int iRow = m_pDataGrid.Rows.Add();
        DataGridViewRow pRow = m_pDataGrid.Rows[iRow];

        pRow.Cells["iComputer"].Value = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer"));
        pRow.Cells["iSequence"].Value = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence"));
        // A reminder is known by its sequence number while it has no number of its own.
        pRow.Cells["sDocument"].Value = pDocument.GetAttribute("sDocument") != "" ? pDocument.GetAttribute("sDocument") : pDocument.GetAttribute("iSequence");
        pRow.Cells["pCreated"].Value = CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated"));
        // Company and office titles come from the child elements when they are present; otherwise
        // the raw id attribute is shown.
        pRow.Cells["iCompany"].Value = pDocument["Company"] != null ? pDocument["Company"].GetAttribute("sTitle") : pDocument.GetAttribute("iCompany");
        pRow.Cells["iOffice"].Value = pDocument["Office"] != null ? pDocument["Office"].GetAttribute("sTitle") : pDocument.GetAttribute("iOffice");
        // Left empty when the document has no Partner element.
        pRow.Cells["sPartner"].Value = pDocument["Partner"] != null ? pDocument["Partner"].GetAttribute("sTitle") : null;
        pRow.Cells["iOriginalTotal"].Value = CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iOriginalTotal"));
        pRow.Cells["iTotal"].Value = CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iTotal"));
        // An empty or missing bBooked counts as not booked; otherwise the parsed value is used.
        pRow.Cells["bBooked"].Value = pDocument.GetAttribute("bBooked") != "" && (bool)CXml.XmlToObj(typeof(bool), pDocument.GetAttribute("bBooked"));

        // The row that matches both keys becomes current. Because the keys were converted to int
        // above, Equals compares boxed ints. When no row matches, no row is made current here.
        if (iComputer != null && iComputer.Equals(pRow.Cells["iComputer"].Value) && iSequence != null && iSequence.Equals(pRow.Cells["iSequence"].Value))
          m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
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

  /// <summary>
  /// Print / double click: the selected reminder in the print preview.
  /// </summary>
  public void PrintDocument()
  {
    try
    {
      DataGridViewRow pRow = SelectedRow();
      if (pRow == null) return;

      // The hidden key cells hold ints, as InitializeDataGrid filled them.
      PrintReminder((int)pRow.Cells["iComputer"].Value, (int)pRow.Cells["iSequence"].Value);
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

  /// <summary>
  /// Shows the stored reminder in the print preview.
  /// </summary>
  public static void PrintReminder(int iComputer, int iSequence)
  {
    try
    {
      // The reminder is read again from the server instead of from the grid, so the print shows
      // its stored lines.
      CCommunicationDocument pDocument = CDocument.GetDocument(iComputer, iSequence);
      if (pDocument == null || pDocument["Packet"]["Document"] == null)
      {
        CDebug.Show(CTranslator.Translate("Document_NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);
        return;
      }

      XmlElement pReminder = pDocument["Packet"]["Document"];
      // A partner id is passed on only when the reminder has a Partner element.
      ValueType iPartner = pReminder["Partner"] != null ? CXml.XmlToObj(typeof(int), pReminder["Partner"].GetAttribute("iPartner")) as ValueType : null;

      // The title is the word for reminder followed by the reminder's number. Trim drops the
      // trailing space when sDocument is empty, leaving just the word.
      CCommon.SetPrintPreviewDefaults(null, 1, iPartner, (CTranslator.Translate("PageReminders_54863F85", "Opomin") + " " + pReminder.GetAttribute("sDocument")).Trim());
      // The fetched document goes as the only element of an object array, which
      // PrintReminderCallBack reads at index 0.
      CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintReminderCallBack), new object[] { pDocument });
      CWndPrintPreview.Instance.ShowDialog();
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

  /// <summary>
  /// The reminder as HTML: the partner, the documents with their payment terms and unpaid
  /// amounts, the unpaid total and the request to pay.
  /// </summary>
  public static System.Text.StringBuilder PrintReminderCallBack(object pData)
  {
    try
    {
      // pData must be the object array from PrintReminder with the document at index 0; anything
      // else fails into the catch and returns null.
      XmlElement pReminder = ((pData as object[])[0] as CCommunicationDocument)["Packet"]["Document"];
      System.Text.StringBuilder pOutput = new System.Text.StringBuilder();

      // Text from the document and from the translations is escaped before it goes into the HTML;
      // formatted numbers and dates are not.
      pOutput.Append("<h1>" + CXml.Escape(CTranslator.Translate("PageReminders_TITLE", "OPOMIN")) + " " + CXml.Escape(pReminder.GetAttribute("sDocument")) + "</h1>");
      if (pReminder["Partner"] != null) pOutput.Append("<p><b>" + CXml.Escape(pReminder["Partner"].GetAttribute("sTitle")) + "</b></p>");
      object pCreated = CXml.XmlToObj(typeof(DateTime), pReminder.GetAttribute("pCreated"));
      if (pCreated != null) pOutput.Append("<p>" + CXml.Escape(CTranslator.Translate("PageReminders_DATE", "Datum")) + ": " + ((DateTime)pCreated).ToString("dd.MM.yyyy") + "</p>");

      pOutput.Append("<table width=\"100%\"><tr>" +
        "<th>" + CXml.Escape(CTranslator.Translate("PageReminders_DOCUMENT", "Dokument")) + "</th>" +
        "<th>" + CXml.Escape(CTranslator.Translate("PageReminders_DATE", "Datum")) + "</th>" +
        "<th>" + CXml.Escape(CTranslator.Translate("PageReminders_PAYMENTTERM", "Rok plačila")) + "</th>" +
        "<th>" + CXml.Escape(CTranslator.Translate("PageReminders_54864064", "Skupni znesek")) + "</th>" +
        "<th>" + CXml.Escape(CTranslator.Translate("PageReminders_54864065", "Neplačan znesek")) + "</th></tr>");
      // One table row per ReminderDocument line, as SetReminderDocuments wrote them. A missing
      // date gives an empty cell, and a missing amount prints as 0.00.
      foreach (XmlElement pLine in pReminder.SelectNodes("ReminderDocument"))
      {
        object pLineCreated = CXml.XmlToObj(typeof(DateTime), pLine.GetAttribute("pCreated"));
        object pPaymentTerm = CXml.XmlToObj(typeof(DateTime), pLine.GetAttribute("pPaymentTerm"));
        pOutput.Append("<tr><td>" + CXml.Escape(pLine.GetAttribute("sDocument")) + "</td>" +
          "<td>" + (pLineCreated != null ? ((DateTime)pLineCreated).ToString("dd.MM.yyyy") : "") + "</td>" +
          "<td>" + (pPaymentTerm != null ? ((DateTime)pPaymentTerm).ToString("dd.MM.yyyy") : "") + "</td>" +
          "<td align=\"right\">" + ((CXml.XmlToObj(typeof(decimal), pLine.GetAttribute("iTotal")) as decimal?) ?? 0).ToString("N2") + "</td>" +
          "<td align=\"right\">" + ((CXml.XmlToObj(typeof(decimal), pLine.GetAttribute("iNonPayedTotal")) as decimal?) ?? 0).ToString("N2") + "</td></tr>");
      }
      // The total row uses the reminder's own iTotal, the sum of unpaid amounts stored by
      // SetReminderDocuments; it is not summed again from the lines here. Lines with 100.00 and
      // 50.50 unpaid show 150.50.
      pOutput.Append("<tr><td colspan=\"4\"><b>" + CXml.Escape(CTranslator.Translate("PageReminders_TOTAL", "Skupaj za plačilo")) + "</b></td>" +
        "<td align=\"right\"><b>" + ((CXml.XmlToObj(typeof(decimal), pReminder.GetAttribute("iTotal")) as decimal?) ?? 0).ToString("N2") + "</b></td></tr></table>");
      pOutput.Append("<p>" + CXml.Escape(CTranslator.Translate("PageReminders_TEXT", "Prosimo vas, da takoj poravnate navedeni znesek. V primeru, da ste odprte postavke že poravnali, smatrajte ta opomin kot brezpredmeten.")) + "</p>");

      return pOutput;
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }

    return null;
  }

  /// <summary>
  /// F12: books the selected reminder (BookDocument); a booked reminder is booked once only.
  /// </summary>
  private void Book()
  {
    // Book has no catch of its own; its exceptions end in the catch of OnKeyDown, which calls it.
    DataGridViewRow pRow = SelectedRow();
    if (pRow == null) return;

    // true.Equals matches only a boxed true, so both null and false cells count as unbooked.
    if (true.Equals(pRow.Cells["bBooked"].Value))
    {
      CDebug.Show(CTranslator.Translate("PageReminders_BOOKED", "Opomin je že knjižen."), CDebug.Error);
      return;
    }

    CCommunicationDocument pSend = new CCommunicationDocument();
    pSend["Packet"].AppendChild(pSend.CreateElement("BookDocument"));
    pSend["Packet"]["BookDocument"].SetAttribute("iComputer", CXml.ObjToXml(pRow.Cells["iComputer"].Value));
    pSend["Packet"]["BookDocument"].SetAttribute("iSequence", CXml.ObjToXml(pRow.Cells["iSequence"].Value));

    // A null reply stops here without a reload. On success the grid reloads and the booked row
    // stays current.
    if (CManager.Send(CManager.m_pSession, pSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null) return;

    InitializeDataGrid();
  }

  public void OnKeyDown(object pSender, KeyEventArgs pArgs)
  {
    try
    {
      // The handler hangs on the main window, so it acts only for the selected page.
      if (pArgs.Handled || m_pParent == null || m_pParent.SelectedPage != this) return;

      // F1 adds, F2 updates and F12 books; setting Handled marks the key as dealt with.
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

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public void OnValueChanged(object pSender, EventArgs pArgs)
  {
    try
    {
      // A new company refills the offices with their events off, so the office change does not
      // start its own reload. Control then falls through to the single grid reload below.
      if (pSender == m_pCompany)
      {
        m_pOffice.m_bEventsDisabled = true;
        InitializeOffices();
        m_pOffice.m_bEventsDisabled = false;
      }

      // Typing a partner opens the partner selector with the text typed so far; an emptied box
      // lists the reminders of all partners.
      if (pSender == m_pPartnerSearch)
      {
        string sSearch = m_pPartnerSearch.m_pValue as string;

        if (sSearch != null && sSearch.Trim() != "")
        {
          CWndPartners pPartners = CWndPartners.Instance;
          pPartners.m_pInput.m_bEventsDisabled = true;
          pPartners.m_pInput.m_pValue = sSearch;
          pPartners.m_pInput.m_bEventsDisabled = false;

          // A cancelled selector keeps the previous m_iPartner. InitializePartner then writes that
          // partner's title back into the box, or empties it when there is none.
          if (pPartners.ShowDialog() == DialogResult.OK) m_iPartner = pPartners.m_iPartner;
        }
        else m_iPartner = null;

        InitializePartner();
        // InitializePartner reloads the grid itself, so the reload below is skipped.
        return;
      }

      // Office and date changes, and a company change after its office list, reload the grid and
      // keep the current reminder.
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
  /// <summary>
  /// F1: a reminder for the chosen partner of his deferred documents (of the chosen company and
  /// office) that are not paid and whose payment term has passed. It is selected in the list.
  /// </summary>
  public void Add()
  {
    try
    {
      // A reminder belongs to one partner; its company, office and partner are taken from the
      // first document collected below.
      if (m_iPartner == null)
      {
        CDebug.Show(CTranslator.Translate("PageReminders_PARTNERNOTSELECTED", "Partner ni izbran."), CDebug.Error);
        return;
      }

      CCommunicationDocument pSend = new CCommunicationDocument();
      pSend["Packet"].AppendChild(pSend.CreateElement("GetDocuments"));
      // Documents are requested by status 3, partner, company and office, with no date range or
      // type. The kind of document is judged below by CPageDeferred.IsDeferred.
      pSend["Packet"]["GetDocuments"].SetAttribute("iStatus", CXml.ObjToXml(3));
      pSend["Packet"]["GetDocuments"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
      pSend["Packet"]["GetDocuments"].SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
      pSend["Packet"]["GetDocuments"].SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));

      CCommunicationDocument pReceive = CManager.Send(CManager.m_pSession, pSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
      if (pReceive == null) return;

      System.Collections.Generic.List<XmlElement> aDocuments = new System.Collections.Generic.List<XmlElement>();
      foreach (XmlNode pNode in pReceive["Packet"].ChildNodes)
      {
        XmlElement pDocument = pNode as XmlElement;
        if (pDocument == null || pDocument.Name != "Document" || !CPageDeferred.IsDeferred(pDocument)) continue;

        // A document is kept when something on it is still unpaid and its payment term is before
        // now. One due yesterday with 20.00 unpaid is kept; one due tomorrow, or one fully paid,
        // is not.
        if (CPageDeferred.NonPayedTotal(pDocument) > 0 && CPageDeferred.PaymentTerm(pDocument) < DateTime.Now) aDocuments.Add(pDocument);
      }

      if (aDocuments.Count == 0)
      {
        CDebug.Show(CTranslator.Translate("PageReminders_NOTHINGTOREMIND", "Partner nima neplačanih dokumentov s preteklim rokom plačila."), CDebug.Error);
        return;
      }

      XmlElement pReminder = CreateReminder(aDocuments);
      if (pReminder == null) return;

      // The new reminder's keys arrive as attribute strings; InitializeDataGrid converts them to
      // int and makes that row current.
      InitializeDataGrid(pReminder.GetAttribute("iComputer"), pReminder.GetAttribute("iSequence"));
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

  /// <summary>
  /// Stores a reminder (document type 38) of the partner of aDocuments: a ReminderDocument line per
  /// document with its unpaid amount, the total of the documents (iOriginalTotal) and of what is
  /// unpaid (iTotal). Returns the stored reminder, or null.
  /// </summary>
  public static XmlElement CreateReminder(System.Collections.Generic.List<XmlElement> aDocuments)
  {
    try
    {
      // Without a computer id, no reminder is stored and null is returned.
      ValueType iComputer = CManager.Computer;
      if (iComputer == null) return null;

      // aDocuments must not be empty: the reminder's company, office and partner are copied from
      // its first document. An empty list makes this index throw, which ends in the catch with
      // null.
      XmlElement pFirst = aDocuments[0];

      CCommunicationDocument pSend = new CCommunicationDocument();
      XmlElement pCommand = pSend.CreateElement("AddDocument");
      pSend["Packet"].AppendChild(pCommand);
      pCommand.SetAttribute("iComputer", CXml.ObjToXml(iComputer));
      // A new reminder starts with status 3, not booked, and created now.
      pCommand.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_REMINDER));
      pCommand.SetAttribute("iStatus", CXml.ObjToXml(3));
      pCommand.SetAttribute("bBooked", CXml.ObjToXml(false));
      pCommand.SetAttribute("pCreated", CXml.ObjToXml(DateTime.Now));
      pCommand.SetAttribute("iCompany", pFirst.GetAttribute("iCompany"));
      pCommand.SetAttribute("iOffice", pFirst.GetAttribute("iOffice"));
      if (pFirst["Partner"] != null)
      {
        XmlElement pPartner = pSend.CreateElement("Partner");
        pPartner.SetAttribute("iPartner", pFirst["Partner"].GetAttribute("iPartner"));
        pPartner.SetAttribute("sTitle", pFirst["Partner"].GetAttribute("sTitle"));
        pCommand.AppendChild(pPartner);
      }

      SetReminderDocuments(pCommand, aDocuments);

      CCommunicationDocument pReceive = CManager.Send(CManager.m_pSession, pSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
      // The stored reminder comes back as the reply's Document element; Add reads its iComputer
      // and iSequence to select the new row.
      if (pReceive == null || pReceive["Packet"]["Document"] == null) return null;

      return pReceive["Packet"]["Document"];
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }

    return null;
  }

  /// <summary>
  /// Writes the ReminderDocument lines of aDocuments into the reminder pCommand (replacing the
  /// ones it had) and its totals.
  /// </summary>
  private static void SetReminderDocuments(XmlElement pCommand, System.Collections.Generic.List<XmlElement> aDocuments)
  {
    // The old lines are removed first because Update passes a copy of the stored reminder that
    // still holds them; without this step the lines would be doubled.
    XmlNode pOld;
    while ((pOld = pCommand.SelectSingleNode("ReminderDocument")) != null) pCommand.RemoveChild(pOld);

    decimal iOriginalTotal = 0;
    decimal iTotal = 0;
    foreach (XmlElement pDocument in aDocuments)
    {
      // A document without iTotal counts as 0. Its unpaid part comes from
      // CPageDeferred.NonPayedTotal.
      decimal iDocumentTotal = (CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iTotal")) as decimal?) ?? 0;
      decimal iNonPayedTotal = CPageDeferred.NonPayedTotal(pDocument);

      XmlElement pLine = pCommand.OwnerDocument.CreateElement("ReminderDocument");
      pLine.SetAttribute("iComputer", pDocument.GetAttribute("iComputer"));
      pLine.SetAttribute("iSequence", pDocument.GetAttribute("iSequence"));
      pLine.SetAttribute("sDocument", pDocument.GetAttribute("sDocument"));
      pLine.SetAttribute("pCreated", pDocument.GetAttribute("pCreated"));
      // The payment term is written as CPageDeferred.PaymentTerm works it out, the same value Add
      // compares with now.
      pLine.SetAttribute("pPaymentTerm", CXml.ObjToXml(CPageDeferred.PaymentTerm(pDocument)));
      pLine.SetAttribute("iTotal", CXml.ObjToXml(iDocumentTotal));
      pLine.SetAttribute("iNonPayedTotal", CXml.ObjToXml(iNonPayedTotal));
      pCommand.AppendChild(pLine);

      iOriginalTotal += iDocumentTotal;
      iTotal += iNonPayedTotal;
    }

    // Example: documents of 200.00 and 100.00 with 80.00 and 100.00 unpaid give iOriginalTotal
    // 300.00 and iTotal 180.00. An empty list writes no lines and sets both totals to 0.
    pCommand.SetAttribute("iOriginalTotal", CXml.ObjToXml(iOriginalTotal));
    pCommand.SetAttribute("iTotal", CXml.ObjToXml(iTotal));
  }

  /// <summary>
  /// The selected reminder, or null after telling that none is selected.
  /// </summary>
  private DataGridViewRow SelectedRow()
  {
    if (m_pDataGrid.CurrentRow == null)
    {
      CDebug.Show(CTranslator.Translate("PageReminders_NOTSELECTED", "Opomin ni izbran."), CDebug.Error);
      return null;
    }

    return m_pDataGrid.CurrentRow;
  }

  /// <summary>
  /// The stored reminder of the row, or null after telling that it does not exist.
  /// </summary>
  private static XmlElement GetReminder(DataGridViewRow pRow)
  {
    // The key cells hold ints, as InitializeDataGrid filled them.
    CCommunicationDocument pDocument = CDocument.GetDocument((int)pRow.Cells["iComputer"].Value, (int)pRow.Cells["iSequence"].Value);
    if (pDocument == null || pDocument["Packet"]["Document"] == null)
    {
      CDebug.Show(CTranslator.Translate("Document_NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);
      return null;
    }

    return pDocument["Packet"]["Document"];
  }

  /// <summary>
  /// F2: the selected reminder is brought up to date: its documents are read again, the ones paid
  /// since drop out and the unpaid amounts and totals are recalculated. A booked reminder stays as
  /// it was sent.
  /// </summary>
  public new void Update()
  {
    // new hides the inherited Update, so calls made through this class, as from OnKeyDown and
    // OnSubmit, reach this method.
    try
    {
      DataGridViewRow pRow = SelectedRow();
      if (pRow == null) return;

      if (true.Equals(pRow.Cells["bBooked"].Value))
      {
        CDebug.Show(CTranslator.Translate("PageReminders_BOOKEDUPDATE", "Opomin je že knjižen in ga ni mogoče popraviti."), CDebug.Error);
        return;
      }

      XmlElement pReminder = GetReminder(pRow);
      if (pReminder == null) return;

      System.Collections.Generic.List<XmlElement> aDocuments = new System.Collections.Generic.List<XmlElement>();
      // Each line's document is read again, and a document that can no longer be found or has
      // nothing left unpaid is dropped. When everything is paid, the reminder is saved with no
      // lines and totals of 0.
      foreach (XmlElement pLine in pReminder.SelectNodes("ReminderDocument"))
      {
        CCommunicationDocument pDocument = CDocument.GetDocument((int)CXml.XmlToObj(typeof(int), pLine.GetAttribute("iComputer")), (int)CXml.XmlToObj(typeof(int), pLine.GetAttribute("iSequence")));
        if (pDocument == null || pDocument["Packet"]["Document"] == null) continue;

        if (CPageDeferred.NonPayedTotal(pDocument["Packet"]["Document"]) > 0) aDocuments.Add(pDocument["Packet"]["Document"]);
      }

      CCommunicationDocument pSend = new CCommunicationDocument();
      XmlElement pCommand = pSend.CreateElement("UpdateDocument");
      pSend["Packet"].AppendChild(pCommand);
      // The command starts as a full copy of the stored reminder, with its attributes (the keys
      // included) and its child elements imported into the new packet. SetReminderDocuments then
      // replaces the lines and the totals.
      foreach (XmlAttribute pAttribute in pReminder.Attributes) pCommand.SetAttribute(pAttribute.Name, pAttribute.Value);
      foreach (XmlNode pChild in pReminder.ChildNodes) pCommand.AppendChild(pSend.ImportNode(pChild, true));

      SetReminderDocuments(pCommand, aDocuments);

      if (CManager.Send(CManager.m_pSession, pSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null) return;

      // The row's key cells still hold the ints read before the reload, so the updated reminder
      // stays current.
      InitializeDataGrid(pRow.Cells["iComputer"].Value, pRow.Cells["iSequence"].Value);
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

  /// <summary>
  /// Toolbar Delete: removes the selected reminder; a booked one stays.
  /// </summary>
  public void Delete()
  {
    try
    {
      DataGridViewRow pRow = SelectedRow();
      if (pRow == null) return;

      if (true.Equals(pRow.Cells["bBooked"].Value))
      {
        CDebug.Show(CTranslator.Translate("PageReminders_BOOKEDDELETE", "Opomin je že knjižen in ga ni mogoče brisati."), CDebug.Error);
        return;
      }

      CCommunicationDocument pSend = new CCommunicationDocument();
      pSend["Packet"].AppendChild(pSend.CreateElement("DeleteDocument"));
      pSend["Packet"]["DeleteDocument"].SetAttribute("iComputer", CXml.ObjToXml(pRow.Cells["iComputer"].Value));
      pSend["Packet"]["DeleteDocument"].SetAttribute("iSequence", CXml.ObjToXml(pRow.Cells["iSequence"].Value));

      if (CManager.Send(CManager.m_pSession, pSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null) return;

      // The deleted reminder no longer exists, so no row is kept.
      InitializeDataGrid(null, null);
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
      // Buttons are told apart by comparing the sender with the toolbar's named controls.
      // base.OnSubmit runs after whichever action matched.
      if (m_pParent == null || m_pParent.SelectedPage != this) return;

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
    // OnHide runs first, and the finally block makes the base disposal run even if OnHide throws.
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
