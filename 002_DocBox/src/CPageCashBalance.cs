using System;
using System.Drawing;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;
using System.Xml.Xsl;

partial class CPageCashBalance : CPage
{
  /// <summary>
  /// Only one page object is meant to exist. Instance hands it out, and later constructions return
  /// early without building anything.
  /// </summary>
  public static CPageCashBalance m_pInstance;
  public CPanel m_pLayout;
  public CDataGridView m_pDataGrid;

  public CComboBox m_pCompany;
  public CComboBox m_pOffice;
  public CComboBox m_pCashier;

  public CDateTimePicker m_pFromDate;
  public CDateTimePicker m_pToDate;

  /// <summary>
  /// bLockDispose is set on every path that finishes, so the finally disposes the page only if the
  /// error reporting in the catch throws.
  /// </summary>
  public CPageCashBalance()
  {
    bool bLockDispose = false;

    try
    {
      if (m_pInstance != null)
      {
        bLockDispose = true;
        return;
      }

      // Published before the controls exist. A later failure leaves a partly built page as the
      // shared instance.
      m_pInstance = this;
      this.BackColor = Color.White;
      this.Text = CTranslator.Translate("PageCashBalance_4BBF1CDC", "Blag. dnev.");

      // The global KeyDown reaches this page even when another page is shown. OnKeyDown filters on
      // SelectedPage.
      CWndManager.Instance.KeyDown += new KeyEventHandler(this.OnKeyDown);

      m_pLayout = new CPanel();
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
      m_pDataGrid.DoubleClick += new EventHandler(this.OnDoubleClick);
      m_pDataGrid.MultiSelect = true;
      // The summary row totals only the columns marked with m_bSummary, which here are receipts
      // and payouts. The balance column is left out of it.
      m_pDataGrid.m_bSummary = true;
      m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

      CDataGridViewTextBoxColumn pCol;
      
      // The three hidden, frozen keys (computer, sequence and register) identify a row for edit,
      // post and print.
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

      pCol = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageCashBalance_4E0497BE", "Podjetje"), typeof(string), null);
      pCol.Width = 120;
      m_pDataGrid.Columns.Add(pCol);

      pCol = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageCashBalance_4E0497C1", "Poslovalnica"), typeof(string), null);
      pCol.Width = 120;
      m_pDataGrid.Columns.Add(pCol);

      // The field names differ from the captions: iTotal is shown as receipts and iOriginalTotal
      // as payouts. Match on the field name, not the header.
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

      CDataGridViewCheckBoxColumn pCheckCol = new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageCashBalance_4BBF27AF", "Knjiž."));
      pCheckCol.Width = 70;
      m_pDataGrid.Columns.Add(pCheckCol);

      m_pFromDate = new CDateTimePicker();
      m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
      // The range defaults to the current month. The start value is set before the handler is
      // attached, so this default does not reload the grid.
      m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
      m_pFromDate.ValueChanged += new EventHandler(this.OnValueChanged);

      m_pToDate = new CDateTimePicker();
      m_pLayout["pToDate"].Controls.Add(m_pToDate);
      // DaysInMonth gives 28 to 31 days, leap years included. In a 30-day month the range runs
      // from the 1st at 00:00:00 to the 30th at 23:59:59, which covers the whole last day.
      m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
      m_pToDate.ValueChanged += new EventHandler(this.OnValueChanged);

      CPanel pShortcutsContainer = new CPanel();
      pShortcutsContainer.Initialize(@"<table bgcolor=""#808080""><tr height=""*""><td width=""*"" id=""pShortcuts""/></tr></table>");
      // The base page shows this bar. F1, F2 and F12 here must match the keys handled in
      // OnKeyDown.
      m_pShortcutsContainer = pShortcutsContainer;

      FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
      pShortcuts.Dock = DockStyle.Fill;
      pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);

      CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F1, CTranslator.Translate("PageCashBalance_ADDLOWER", "dodaj"));
      CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F2, CTranslator.Translate("PageCashBalance_UPDATELOWER", "popravi"));
      CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F12, CTranslator.Translate("PageCashBalance_BOOKLOWER", "knjiži"));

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

  /// <summary>
  /// With events off, filling the lists does not set off the cascading reloads in OnValueChanged.
  /// Companies come first, then offices, then cashiers, because each list depends on the choice
  /// above it. The grid loads once, after events are back on.
  /// </summary>
  public override void InitializePage()
  {
    string sError;

    try
    {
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

  /// <summary>
  /// Add, Print and Update get toolbar buttons. Posting has none and is reached only through F12.
  /// </summary>
  public override void InitializeButtons()
  {
    string sError;

    try
    {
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
  /// pData must be an object array with the document packet at index 0. Returns null when building
  /// the print text fails.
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

  /// <summary>
  /// Acts only when this page is shown and no earlier handler took the key. Setting Handled keeps
  /// later subscribers from running the same action.
  /// </summary>
  public void OnKeyDown(object pSender, KeyEventArgs e)
  {
    string sError;

    try
    {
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

  /// <summary>
  /// Toolbar buttons are recognised by reference. When this page is not shown, the base OnSubmit is
  /// skipped as well.
  /// </summary>
  public override void OnSubmit(object pSender, EventArgs pArgs)
  {
    string sError;
      
    try
    {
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

  /// <summary>
  /// A company change rebuilds the office list, and an office change rebuilds the cashier list.
  /// Every filter change, dates included, then reloads the grid.
  /// </summary>
  public void OnValueChanged(object pSender, EventArgs pArgs)
  {
    string sError;

    try
    {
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

  /// <summary>
  /// Double-clicking a row prints, the same as the Print button.
  /// </summary>
  public void OnDoubleClick(object pSender, EventArgs pArgs)
  {
    string sError;

    try
    {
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
  /// Cleanup runs first, and the finally still reaches the base dispose if Cleanup throws.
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
