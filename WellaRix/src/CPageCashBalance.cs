/*
 * Lists cash books, which are documents of type 16, filtered by company, office, cash register and
 * a date range, together with the running balance of each register. From this page the user can
 * add or edit a book in CWndAddCashBalance, book it on the server, or print it through the
 * print-preview window. The selectors are chained: a company change refills the offices, an office
 * change refills the registers, and every filter change reloads the grid. F1, F2 and F12 arrive
 * through the window manager's KeyDown and the toolbar buttons through OnSubmit, both checked
 * against the selected page. The page exists as a single instance, held in m_pInstance.
 */
using System;
using System.Drawing;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;
using System.Xml.Xsl;

partial class CPageCashBalance : CPage
{
  public static CPageCashBalance m_pInstance;
  public CPanel m_pLayout;
  public CDataGridView m_pDataGrid;

  public CComboBox m_pCompany;
  public CComboBox m_pOffice;
  public CComboBox m_pCashier;

  public CDateTimePicker m_pFromDate;
  public CDateTimePicker m_pToDate;

  public CPageCashBalance()
  {
    // bLockDispose is set true on every path that completes the try or the catch, and the finally
    // disposes the base only when neither completed.
    bool bLockDispose = false;

    try
    {
      // A second construction returns at once, leaving the first page in m_pInstance and this
      // object without controls.
      if (m_pInstance != null)
      {
        bLockDispose = true;
        return;
      }

      m_pInstance = this;
      this.BackColor = Color.White;
      this.Text = CTranslator.Translate("PageCashBalance_4BBF1CDC", "Blag. dnev.");

      // The handler hangs on the window manager, so it receives keys meant for every page;
      // OnKeyDown filters them down to this page.
      CWndManager.Instance.KeyDown += new KeyEventHandler(this.OnKeyDown);

      m_pLayout = new CPanel();
      // The cells with an id are later filled through m_pLayout["id"]: the five filter controls go
      // in the left column and the grid fills the rest.
      m_pLayout.Initialize(
        @"<table>
          <tr height=""*"">
            <td width=""240px"" valign=""top"">
              <table>
                <tr height=""22px"">
                  <td width=""*"">" + CXml.Escape(CTranslator.Translate("PageCashBalance_COMPANY", "Podjetje")) + @"</td>
                  <td width=""140px"" id=""pCompany""/>
                </tr>
                <tr height=""22px"">
                  <td width=""*"">" + CXml.Escape(CTranslator.Translate("PageCashBalance_OFFICE", "Poslovalnica")) + @"</td>
                  <td width=""140px"" id=""pOffice""/>
                </tr>
                <tr height=""22px"">
                  <td width=""*"">" + CXml.Escape(CTranslator.Translate("PageCashBalance_CASHIER", "Blagajna")) + @"</td>
                  <td width=""140px"" id=""pCashier""/>
                </tr>
                <tr height=""22px"">
                  <td width=""*"">" + CXml.Escape(CTranslator.Translate("PageCashBalance_DATEFROM", "Datum od")) + @"</td>
                  <td width=""140px"" id=""pFromDate""/>
                </tr>
                <tr height=""22px"">
                  <td width=""*"">" + CXml.Escape(CTranslator.Translate("PageCashBalance_DATETO", "Datum do")) + @"</td>
                  <td width=""140px"" id=""pToDate""/>
                </tr>
              </table>
            </td>
            <td width=""*"" id=""pDataGrid""/>
          </tr>
        </table>");
      this.Controls.Add(m_pLayout);

      m_pCompany = new CComboBox();
      m_pLayout["pCompany"].Controls.Add(m_pCompany);
      m_pCompany.ValueChanged += new EventHandler(this.OnValueChanged);

      m_pOffice = new CComboBox();
      m_pLayout["pOffice"].Controls.Add(m_pOffice);
      m_pOffice.ValueChanged += new EventHandler(this.OnValueChanged);

      m_pCashier = new CComboBox();
      m_pLayout["pCashier"].Controls.Add(m_pCashier);
      m_pCashier.ValueChanged += new EventHandler(this.OnValueChanged);

      m_pDataGrid = new CDataGridView();
      m_pDataGrid.AllowUserToAddRows = false;
      m_pDataGrid.AllowUserToDeleteRows = false;
      m_pDataGrid.AllowUserToResizeRows = false;
      m_pDataGrid.ReadOnly = true;
      // Double click prints the current book through PrintDocument.
      m_pDataGrid.DoubleClick += new EventHandler(this.OnDoubleClick);
      m_pDataGrid.MultiSelect = true;
      // m_bSummary on the grid goes with the per-column m_bSummary flags set below, which are set
      // on the receipt and payout columns but not on the balance.
      m_pDataGrid.m_bSummary = true;
      m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

      CDataGridViewTextBoxColumn pCol;
      
      // The hidden iComputer and iSequence together identify a document. They are used to restore
      // the current row after a reload and are sent to update, book and print.
      pCol = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
      pCol.Visible = false;
      pCol.Frozen = true;
      m_pDataGrid.Columns.Add(pCol);

      pCol = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
      pCol.Visible = false;
      pCol.Frozen = true;
      m_pDataGrid.Columns.Add(pCol);

      pCol = new CDataGridViewTextBoxColumn("iCashier", "iCashier", typeof(int), null);
      pCol.Visible = false;
      pCol.Frozen = true;
      m_pDataGrid.Columns.Add(pCol);

      pCol = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageCashBalance_DOCUMENT", "Dokument"), typeof(string), null);
      pCol.m_bMarked = true;
      pCol.Width = 100;
      m_pDataGrid.Columns.Add(pCol);

      pCol = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageCashBalance_DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy HH:mm:ss");
      pCol.Width = 120;
      m_pDataGrid.Columns.Add(pCol);

      // Despite the names, the iCompany and iOffice columns are typed as strings and hold titles
      // when the response carries Company or Office children, or the raw id otherwise.
      pCol = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageCashBalance_4E0497BE", "Podjetje"), typeof(string), null);
      pCol.Width = 120;
      m_pDataGrid.Columns.Add(pCol);

      pCol = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageCashBalance_4E0497C1", "Poslovalnica"), typeof(string), null);
      pCol.Width = 120;
      m_pDataGrid.Columns.Add(pCol);

      pCol = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageCashBalance_4BBF23BB", "Prejemek"), typeof(decimal), "N2");
      pCol.Width = 70;
      pCol.m_bSummary = true;
      m_pDataGrid.Columns.Add(pCol);

      pCol = new CDataGridViewTextBoxColumn("iOriginalTotal", CTranslator.Translate("PageCashBalance_4BBF23BE", "Izdatek"), typeof(decimal), "N2");
      pCol.Width = 70;
      pCol.m_bSummary = true;
      m_pDataGrid.Columns.Add(pCol);

      pCol = new CDataGridViewTextBoxColumn("iCashBalance", CTranslator.Translate("PageCashBalance_4BBF23C1", "Saldo"), typeof(decimal), "N2");
      pCol.Width = 70;
      m_pDataGrid.Columns.Add(pCol);

      // A checked bBooked cell blocks both Update and Book.
      CDataGridViewCheckBoxColumn pCheckCol = new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageCashBalance_4BBF27AF", "Knjiž."));
      pCheckCol.Width = 70;
      m_pDataGrid.Columns.Add(pCheckCol);

      m_pFromDate = new CDateTimePicker();
      m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
      // The default range is the current month. In a 30-day month it runs from the 1st at 00:00:00
      // to the 30th at 23:59:59, and DaysInMonth gives the last day.
      m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
      m_pFromDate.ValueChanged += new EventHandler(this.OnValueChanged);

      m_pToDate = new CDateTimePicker();
      m_pLayout["pToDate"].Controls.Add(m_pToDate);
      m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
      m_pToDate.ValueChanged += new EventHandler(this.OnValueChanged);

      // The shortcut bar is stored in m_pShortcutsContainer, and its F1, F2 and F12 buttons match
      // the keys handled in OnKeyDown.
      CPanel pShortcutsContainer = new CPanel();
      pShortcutsContainer.Initialize(@"<table bgcolor=""#808080""><tr height=""*""><td width=""*"" id=""pShortcuts""/></tr></table>");
      m_pShortcutsContainer = pShortcutsContainer;

      FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
      pShortcuts.Dock = DockStyle.Fill;
      pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);

      CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F1, CTranslator.Translate("PageCashBalance_ADDLOWER", "dodaj"));
      CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F2, CTranslator.Translate("PageCashBalance_UPDATELOWER", "popravi"));
      CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F12, CTranslator.Translate("PageCashBalance_BOOKLOWER", "knjiži"));

      // Reaching the end of the try marks the page as fully built, so the finally does not dispose
      // it.
      bLockDispose = true;
    }
    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);

      bLockDispose = true;
    }
    finally
    {
      if (!bLockDispose)
      {
        base.Dispose(true);
      }
    }
  }

  private void Cleanup()
  {
    string sError;

    try
    {

    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public static CPageCashBalance Instance
  {
    get
    {
      string sError;

      try
      {
        if (m_pInstance == null)
        {
          m_pInstance = new CPageCashBalance();
        }
      }
      catch (Exception e)
      {
        sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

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
    string sError;

    try
    {
      // Events are held off while the selectors are refilled, so the OnValueChanged chain does not
      // reload the grid repeatedly. The order matters because offices are filtered by the chosen
      // company and registers by the chosen office.
      m_pCompany.m_bEventsDisabled = true;
      m_pOffice.m_bEventsDisabled = true;
      m_pCashier.m_bEventsDisabled = true;
      m_pFromDate.m_bEventsDisabled = true;
      m_pToDate.m_bEventsDisabled = true;

      this.InitializeCompanies();
      this.InitializeOffices();
      this.InitializeCashiers();

      m_pCompany.m_bEventsDisabled = false;
      m_pOffice.m_bEventsDisabled = false;
      m_pCashier.m_bEventsDisabled = false;
      m_pFromDate.m_bEventsDisabled = false;
      m_pToDate.m_bEventsDisabled = false;

      // The grid loads once, after all the filters are in place.
      this.InitializeDataGrid();
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public override void InitializeButtons()
  {
    string sError;

    try
    {
      // The base sets up the toolbar first, and this page then shows Add, Print and Update;
      // booking is reachable only through F12.
      base.InitializeButtons();

      CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
      CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
      CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// The print preview calls this with the object array passed to SetCallBack, whose element 0 is
  /// the document packet. It renders the packet for the preview's printer and returns null when
  /// rendering fails.
  /// </summary>
  public static StringBuilder PrintCallBack(object pData)
  {
    string sError;

    try
    {
      object[] pDataArray = pData as object[];

      CCommunicationDocument pPacket = pDataArray[0] as CCommunicationDocument;

      StringBuilder sDocument;

      sDocument = new StringBuilder();
      CDocument.GetDocumentString(pPacket, null, CWndPrintPreview.Instance.GetPrinter(), sDocument);

      return sDocument;
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }

    return null;
  }

  public void OnKeyDown(object pSender, KeyEventArgs e)
  {
    string sError;

    try
    {
      // The handler sees keys for every page, so it acts only on unhandled keys while this page is
      // selected.
      if (e.Handled || m_pParent == null || m_pParent.SelectedPage != this)
      {
        return;
      }

      switch (e.KeyCode)
      {
        case Keys.F1:
        {
          this.Add();

          e.Handled = true;
        }
        break;

        case Keys.F2:
        {
          this.Update();

          e.Handled = true;
        }
        break;

        case Keys.F12:
        {
          this.Book();

          e.Handled = true;
        }
        break;
      }
    }
    catch (Exception pError)
    {
      sError = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public override void OnSubmit(object pSender, EventArgs pArgs)
  {
    string sError;
      
    try
    {
      // Toolbar clicks reach every page, so only the selected page reacts. base.OnSubmit still
      // runs for buttons this page does not handle.
      if (m_pParent == null || m_pParent.SelectedPage != this)
      {
        return;
      }

      if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
      {
        this.Add();
      }

      if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
      {
        this.Update();
      }

      if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
      {
        this.PrintDocument();
      }

      base.OnSubmit(pSender, pArgs);
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public void OnValueChanged(object pSender, EventArgs pArgs)
  {
    string sError;

    try
    {
      // A company change refills the offices before the reload; an office change refills the
      // registers before it.
      if (pSender == m_pCompany)
      {
        this.InitializeOffices();
        this.InitializeDataGrid();
      }

      if (pSender == m_pOffice)
      {
        this.InitializeCashiers();
        this.InitializeDataGrid();
      }

      if (pSender == m_pCashier)
      {
        this.InitializeDataGrid();
      }

      if (pSender == m_pFromDate)
      {
        this.InitializeDataGrid();
      }

      if (pSender == m_pToDate)
      {
        this.InitializeDataGrid();
      }
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public void OnDoubleClick(object pSender, EventArgs pArgs)
  {
    string sError;

    try
    {
      // Only the cash-book grid is wired to this handler.
      if (pSender == m_pDataGrid)
      {
        this.PrintDocument();
      }
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given.
  /// </summary>
  private System.Collections.ArrayList Get(string sCommand, string sElement, string sAttribute, object pValue)
  {
    System.Collections.ArrayList aRows = new System.Collections.ArrayList();

    CCommunicationDocument pRequest = new CCommunicationDocument();
    pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
    // Every lookup sends the registry language, so the titles come back in it.
    pRequest["Packet"][sCommand].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));

    if (sAttribute != null)
    {
      pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
    }

    CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

    // A failed request gives an empty list, so the selector ends up with only its empty entry.
    if (pResponse == null)
    {
      return aRows;
    }

    // Only direct children of Packet with the requested name are kept, and any other elements in
    // the response are ignored.
    foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
    {
      if (pNode is System.Xml.XmlElement && pNode.Name == sElement)
      {
        aRows.Add(pNode);
      }
    }

    return aRows;
  }

  /// <summary>
  /// Fills pComboBox with the empty entry (sAll, no filter) and the sElement rows of sCommand. The
  /// earlier choice stays when it is still in the list.
  /// </summary>
  private void FillSelector(CComboBox pComboBox, string sAll, string sCommand, string sElement, string sAttribute, object pValue)
  {
    // The previous value and the caller's event flag are saved before the list is rebuilt.
    object pPrevious = pComboBox.m_pValue;
    bool bEventsDisabled = pComboBox.m_bEventsDisabled;

    pComboBox.m_bEventsDisabled = true;
    pComboBox.Items.Clear();
    pComboBox.Items.Add(new CComboBoxItem(null, sAll));

    // A dependent selector with no parent value, such as offices with every company chosen, gets
    // only the empty entry and no request is sent.
    if (sAttribute == null || pValue != null)
    {
      foreach (System.Xml.XmlElement pRow in Get(sCommand, sElement, sAttribute, pValue))
      {
        // The id attribute name is built from the element name, so Office reads iOffice and
        // Cashier reads iCashier.
        pComboBox.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pRow.GetAttribute("i" + sElement)), CXml.XmlToObj(typeof(string), pRow.GetAttribute("sTitle")) as string));
      }
    }

    // The empty entry is selected first; the previous value then replaces it. For example, with a
    // previous value of 2 and a list of (null, 1, 2), company 2 stays chosen.
    pComboBox.SelectedIndex = 0;

    if (pPrevious != null)
    {
      pComboBox.m_pValue = pPrevious;
    }

    // The caller's flag is restored, so events stay off when this is called from InitializePage.
    pComboBox.m_bEventsDisabled = bEventsDisabled;
  }

  public void InitializeCompanies()
  {
    string sError;

    try
    {
      FillSelector(m_pCompany, CTranslator.Translate("PageCashBalance_ALLCOMPANIES", "Vsa podjetja"), "GetCompanies", "Company", null, null);
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// The offices of the chosen company; without a company only the empty entry (every office).
  /// </summary>
  public void InitializeOffices()
  {
    string sError;

    try
    {
      FillSelector(m_pOffice, CTranslator.Translate("PageCashBalance_ALLOFFICES", "Vse poslovalnice"), "GetOffices", "Office", "iCompany", m_pCompany.m_pValue);
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// The cash registers of the chosen office; without an office only the empty entry (every one).
  /// </summary>
  public void InitializeCashiers()
  {
    string sError;

    try
    {
      FillSelector(m_pCashier, CTranslator.Translate("PageCashBalance_ALLCASHIERS", "Vse blagajne"), "GetCashiers", "Cashier", "iOffice", m_pOffice.m_pValue);
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// Lists the cash books (documents of type 16) of the chosen company, office and cash register
  /// created between the two dates. The balance (iCashBalance) of a book is the balance the cash
  /// register had after it: the receipts less the payouts of all its books up to this one, so the
  /// books are asked for without the dates and only the ones in the range are shown. The row that
  /// was current stays current.
  /// </summary>
  public void InitializeDataGrid()
  {
    string sError;

    try
    {
      // The current row's identity is read before the grid is cleared, so the reload can bring the
      // same book back into view.
      object iCurrentComputer = null;
      object iCurrentSequence = null;

      if (m_pDataGrid.CurrentRow != null)
      {
        iCurrentComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
        iCurrentSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
      }

      InitializeDataGrid(iCurrentComputer, iCurrentSequence);
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public void InitializeDataGrid(object iCurrentComputer, object iCurrentSequence)
  {
    string sError;

    try
    {
      // Rows are cleared before the request, so a failed request leaves an empty grid.
      m_pDataGrid.Rows.Clear();

      CCommunicationDocument pRequest = new CCommunicationDocument();
      pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));

      System.Xml.XmlElement pGet = pRequest["Packet"]["GetDocuments"];
      // No dates are sent, so the balances can include the books before the range. A null selector
      // value sends the empty-entry value, meaning every company, office or register.
      pGet.SetAttribute("iType", CXml.ObjToXml(16));
      pGet.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
      pGet.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
      pGet.SetAttribute("iCashier", CXml.ObjToXml(m_pCashier.m_pValue));
      // The extend flags are requested together with Company and Office child elements; the row
      // code uses their sTitle and falls back to the id when a child is absent.
      pGet.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
      pGet.SetAttribute("bExtendCompany", CXml.ObjToXml(true));

      CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

      if (pResponse == null)
      {
        return;
      }

      System.Collections.Generic.List<System.Xml.XmlElement> aDocuments = new System.Collections.Generic.List<System.Xml.XmlElement>();

      foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
      {
        if (pNode is System.Xml.XmlElement && pNode.Name == "Document")
        {
          aDocuments.Add(pNode as System.Xml.XmlElement);
        }
      }

      // Oldest first, so each register's balance runs through its books in order.
      aDocuments.Sort(delegate(System.Xml.XmlElement pA, System.Xml.XmlElement pB)
      {
        return Created(pA).CompareTo(Created(pB));
      });

      // Balances are kept per iCashier attribute text, so with every register chosen each register
      // still runs its own balance.
      System.Collections.Generic.Dictionary<string, decimal> aBalances = new System.Collections.Generic.Dictionary<string, decimal>();

      foreach (System.Xml.XmlElement pDocument in aDocuments)
      {
        decimal iTotal = Amount(pDocument, "iTotal");
        decimal iOriginalTotal = Amount(pDocument, "iOriginalTotal");
        string sCashier = pDocument.GetAttribute("iCashier");

        // For register "4" with a receipt of 100 and then a book paying out 30, the balances are
        // 100 and then 70. The balance is updated before the date check, so books outside the
        // range still count.
        decimal iCashBalance = (aBalances.ContainsKey(sCashier) ? aBalances[sCashier] : 0) + iTotal - iOriginalTotal;
        aBalances[sCashier] = iCashBalance;

        DateTime pCreated = Created(pDocument);

        // Both ends of the range are inclusive. A book dated after the range is skipped, but it
        // has already changed its register's balance.
        if (pCreated < m_pFromDate.Value || pCreated > m_pToDate.Value)
        {
          continue;
        }

        int iRow = m_pDataGrid.Rows.Add();
        DataGridViewRow pRow = m_pDataGrid.Rows[iRow];

        pRow.Cells["iComputer"].Value = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer"));
        pRow.Cells["iSequence"].Value = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence"));
        pRow.Cells["iCashier"].Value = CXml.XmlToObj(typeof(int), sCashier);
        pRow.Cells["sDocument"].Value = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sDocument"));
        pRow.Cells["pCreated"].Value = pCreated;
        pRow.Cells["iCompany"].Value = pDocument["Company"] != null ? pDocument["Company"].GetAttribute("sTitle") : pDocument.GetAttribute("iCompany");
        pRow.Cells["iOffice"].Value = pDocument["Office"] != null ? pDocument["Office"].GetAttribute("sTitle") : pDocument.GetAttribute("iOffice");
        pRow.Cells["iTotal"].Value = iTotal;
        pRow.Cells["iOriginalTotal"].Value = iOriginalTotal;
        pRow.Cells["iCashBalance"].Value = iCashBalance;
        // A book counts as booked only when bBooked parses to true; a missing or unparsable value
        // shows as not booked.
        pRow.Cells["bBooked"].Value = true.Equals(CXml.XmlToObj(typeof(bool), pDocument.GetAttribute("bBooked")));

        // When the remembered computer and sequence match this row, it becomes current. If none
        // matches, the grid's own default current row stays.
        if (iCurrentComputer != null && iCurrentComputer.Equals(pRow.Cells["iComputer"].Value) && iCurrentSequence != null && iCurrentSequence.Equals(pRow.Cells["iSequence"].Value))
        {
          m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
        }
      }
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  private static DateTime Created(System.Xml.XmlElement pDocument)
  {
    object pCreated = CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated"));

    // A missing or unparsable date becomes DateTime.MinValue. Such a book sorts first and falls
    // before any from-date, so it is hidden but still counts in its register's balance.
    return pCreated is DateTime ? (DateTime)pCreated : DateTime.MinValue;
  }

  private static decimal Amount(System.Xml.XmlElement pDocument, string sAttribute)
  {
    object pValue = CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute(sAttribute));

    // A missing or unparsable amount counts as 0 and leaves the balance unchanged.
    return pValue is decimal ? (decimal)pValue : 0;
  }

  /// <summary>
  /// The current book, or null after telling that none is chosen.
  /// </summary>
  private DataGridViewRow SelectedRow()
  {
    if (m_pDataGrid.CurrentRow == null)
    {
      CDebug.Show(CTranslator.Translate("PageCashBalance_NOTSELECTED", "Blagajniški dnevnik ni izbran."), CDebug.Error);

      return null;
    }

    return m_pDataGrid.CurrentRow;
  }

  /// <summary>
  /// F1: a new cash book in CWndAddCashBalance; the stored one becomes the current row.
  /// </summary>
  public void Add()
  {
    string sError;

    try
    {
      CWndAddCashBalance pWindow = CWndAddCashBalance.Instance;

      // The window is a single instance, so the keys left from an earlier Update are cleared and
      // the window opens for a new book.
      pWindow.m_iComputer = null;
      pWindow.m_iSequence = null;

      if (pWindow.ShowDialog() == DialogResult.OK)
      {
        InitializeDataGrid(pWindow.m_iComputer, pWindow.m_iSequence);
      }
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// F2: the current cash book in CWndAddCashBalance. A booked one is not changed any more.
  /// </summary>
  public new void Update()
  {
    string sError;

    try
    {
      DataGridViewRow pRow = SelectedRow();

      if (pRow == null)
      {
        return;
      }

      // The booked flag is read from the grid as it was last loaded.
      if (true.Equals(pRow.Cells["bBooked"].Value))
      {
        CDebug.Show(CTranslator.Translate("PageCashBalance_BOOKED", "Blagajniški dnevnik je že knjižen."), CDebug.Error);

        return;
      }

      CWndAddCashBalance pWindow = CWndAddCashBalance.Instance;

      // The as int? casts give null when a cell does not hold an int.
      pWindow.m_iComputer = pRow.Cells["iComputer"].Value as int?;
      pWindow.m_iSequence = pRow.Cells["iSequence"].Value as int?;

      if (pWindow.ShowDialog() == DialogResult.OK)
      {
        InitializeDataGrid(pWindow.m_iComputer, pWindow.m_iSequence);
      }
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// F12: books the current cash book (BookDocument); a booked one is booked once only.
  /// </summary>
  public void Book()
  {
    string sError;

    try
    {
      DataGridViewRow pRow = SelectedRow();

      if (pRow == null)
      {
        return;
      }

      if (true.Equals(pRow.Cells["bBooked"].Value))
      {
        CDebug.Show(CTranslator.Translate("PageCashBalance_BOOKED", "Blagajniški dnevnik je že knjižen."), CDebug.Error);

        return;
      }

      CCommunicationDocument pRequest = new CCommunicationDocument();
      pRequest["Packet"].AppendChild(pRequest.CreateElement("BookDocument"));
      // The book is identified by the same computer and sequence pair that the grid keeps in its
      // hidden columns.
      pRequest["Packet"]["BookDocument"].SetAttribute("iComputer", CXml.ObjToXml(pRow.Cells["iComputer"].Value));
      pRequest["Packet"]["BookDocument"].SetAttribute("iSequence", CXml.ObjToXml(pRow.Cells["iSequence"].Value));

      // Send has reported a refused booking already.
      if (CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
      {
        return;
      }

      // The reload shows the new booked flag and keeps this row current, because the parameterless
      // overload remembers it.
      InitializeDataGrid();
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// Print / double click: the current cash book (CDocument.GetDocument, with its office, company
  /// and cash register) in the print preview, which builds it through PrintCallBack.
  /// </summary>
  public void PrintDocument()
  {
    string sError;

    try
    {
      DataGridViewRow pRow = SelectedRow();

      if (pRow == null)
      {
        return;
      }

      // The casts require both hidden cells to hold ints; any other value throws, and the error is
      // reported by the catch.
      CCommunicationDocument pPacket = CDocument.GetDocument((int)pRow.Cells["iComputer"].Value, (int)pRow.Cells["iSequence"].Value);

      if (pPacket == null || pPacket["Packet"]["Document"] == null)
      {
        CDebug.Show(CTranslator.Translate("PageCashBalance_NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);

        return;
      }

      // The preview title is the page title followed by the document number, trimmed when the
      // number is empty.
      CCommon.SetPrintPreviewDefaults(null, 1, null, (this.Text + " " + pRow.Cells["sDocument"].Value).Trim());
      // The packet is wrapped in an object array to match what PrintCallBack unpacks from element
      // 0.
      CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintCallBack), new object[] { pPacket });
      CWndPrintPreview.Instance.ShowDialog();
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// Cleanup runs first, and the base disposal sits in a finally so that it still happens if
  /// Cleanup throws.
  /// </summary>
  protected override void Dispose(bool bDisposing)
  {
    if (bDisposing)
    {
      try
      {
        this.Cleanup();
      }
      finally
      {
        base.Dispose(true);
      }
    }
    else
    {
      base.Dispose(false);
    }
  }
}
