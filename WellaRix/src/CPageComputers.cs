/*
 * Shows the server's list of workstations in a read-only grid and lets the user add, edit and
 * delete them and pick the default one. The page exists once and is reached through Instance; the
 * constructor builds the grid, the shortcut bar and a two-second timer but does not start the
 * timer. InitializePage fetches the list on the calling thread, while OnTick sends the same
 * GetComputers request through BeginInvoke and UpdateAsyncCompleted hands the reply back with
 * Invoke. Both paths end in UpdateComputers, which rebuilds the rows only when the reply or the
 * default username changed, then starts the timer again. Keys and toolbar buttons act only while
 * this page is the selected one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

partial class CPageComputers : CPage
{
  /// <summary>
  /// The one page object; it is set by the first constructor that runs and read by Instance.
  /// </summary>
  public static CPageComputers m_pInstance;

  public CPanel m_pLayout;
  public CDataGridView m_pDataGrid;
  /// <summary>
  /// The timer only fires while started; OnTick stops it before each request and UpdateComputers
  /// starts it again, so ticks never pile up behind a slow reply.
  /// </summary>
  public Timer m_pTimer;
  /// <summary>
  /// When unchecked, the timer keeps ticking but OnTick sends nothing.
  /// </summary>
  public CCheckBox m_pAutoRefresh;
  public ContextMenuStrip m_pMenu;

  /// <summary>
  /// Signature of UpdateAsync, kept as a delegate so OnTick can run it off the UI thread with
  /// BeginInvoke and UpdateAsyncCompleted can collect the reply with EndInvoke.
  /// </summary>
  public delegate CCommunicationDocument UpdateAsyncDelegate();
  public UpdateAsyncDelegate m_pUpdateAsyncDelegate;

  /// <summary>
  /// Used with Control.Invoke to run UpdateComputers on the UI thread with the reply as its one
  /// argument.
  /// </summary>
  public delegate void UpdateComputersDelegate(CCommunicationDocument pRComputers);

  public CPageComputers()
  {
    bool bSuccess = false;
    try
    {
      // A second construction returns at once, leaving that object without controls or handlers;
      // the working page stays the first one.
      if(m_pInstance != null)
      {
        bSuccess = true;
        return;
      }

      // Assigned before any control is built, so Instance sees the page even if a later step
      // throws.
      m_pInstance = this;

      BackColor = Color.White;
      Text = CTranslator.Translate("PageComputers_4BBF1CF1","Del. postaje");

      // The handler is attached to the window manager, not to the page, so OnKeyDown receives keys
      // for every page and filters on the selected page itself.
      CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

      m_pTimer = new Timer();
      // Two seconds between the end of one refresh and the start of the next, since the timer is
      // restarted only after a reply is shown.
      m_pTimer.Interval = 2000;
      m_pTimer.Tick += new EventHandler(OnTick);

      m_pUpdateAsyncDelegate = new UpdateAsyncDelegate(UpdateAsync);

      PageRemoved += new EventHandler(OnPageRemoved);

      m_pLayout = new CPanel();
      // The single cell with id pDataGrid fills the whole page and is looked up by that id when
      // the grid is added.
      m_pLayout.Initialize(
                "<table>" +
                  "<tr height=\"*\">" +
                    "<td width=\"*\" id=\"pDataGrid\"></td>" +
                  "</tr>" +
                "</table>"
              );
      Controls.Add(m_pLayout);

      m_pAutoRefresh = new CCheckBox();
      m_pAutoRefresh.Text = CTranslator.Translate("PageComputers_52974FBD","Samodejno osvežuj");
      m_pAutoRefresh.Width = 200;
      m_pAutoRefresh.Checked = true;
      m_pAutoRefresh.ForeColor = Color.White;

      m_pMenu = new ContextMenuStrip();

      m_pDataGrid = new CDataGridView();
      m_pDataGrid.AllowUserToAddRows = false;
      m_pDataGrid.AllowUserToDeleteRows = false;
      m_pDataGrid.AllowUserToResizeRows = false;
      m_pDataGrid.ReadOnly = true;
      m_pDataGrid.ContextMenuStrip = m_pMenu;
      m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
      m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

      // Hidden columns carry the key and password of each row; Update, Delete, SelectComputer and
      // F3 read them from the current row.
      CDataGridViewTextBoxColumn iComputerColumn = new CDataGridViewTextBoxColumn("iComputer","iComputer",typeof(Int32),null);
      iComputerColumn.Visible = false;
      m_pDataGrid.Columns.Add(iComputerColumn);

      CDataGridViewTextBoxColumn sPasswordColumn = new CDataGridViewTextBoxColumn("sPassword","sPassword",typeof(String),null);
      sPasswordColumn.Visible = false;
      m_pDataGrid.Columns.Add(sPasswordColumn);

      CDataGridViewTextBoxColumn sTitleColumn = new CDataGridViewTextBoxColumn("sTitle",CTranslator.Translate("PageComputers_4BBF23F5","Delov. postaja"),typeof(String),null);
      sTitleColumn.Width = 270;
      sTitleColumn.m_bSortable = true;
      m_pDataGrid.Columns.Add(sTitleColumn);

      CDataGridViewTextBoxColumn iUniqueIdColumn = new CDataGridViewTextBoxColumn("iUniqueId",CTranslator.Translate("PageComputers_4E4CDB7C","Unikatni ID"),typeof(Int32),null);
      iUniqueIdColumn.Width = 60;
      iUniqueIdColumn.m_bSortable = true;
      m_pDataGrid.Columns.Add(iUniqueIdColumn);

      CDataGridViewTextBoxColumn sUsernameColumn = new CDataGridViewTextBoxColumn("sUsername",CTranslator.Translate("PageComputers_4BBF23F8","Uporab. ime"),typeof(String),null);
      sUsernameColumn.Width = 110;
      sUsernameColumn.m_bSortable = true;
      m_pDataGrid.Columns.Add(sUsernameColumn);

      CDataGridViewTextBoxColumn pLastLoginColumn = new CDataGridViewTextBoxColumn("pLastLogin",CTranslator.Translate("PageComputers_4BF53DA7","Zadnja prijava"),typeof(DateTime),"dd.MM.yyyy HH:mm:ss");
      pLastLoginColumn.Width = 110;
      pLastLoginColumn.m_bSortable = true;
      m_pDataGrid.Columns.Add(pLastLoginColumn);

      CDataGridViewTextBoxColumn pLastAddressColumn = new CDataGridViewTextBoxColumn("pLastAddress",CTranslator.Translate("PageComputers_4BFBD4EE","Zadnji naslov"),typeof(String),null);
      pLastAddressColumn.Width = 90;
      pLastAddressColumn.m_bSortable = true;
      m_pDataGrid.Columns.Add(pLastAddressColumn);

      CDataGridViewTextBoxColumn sManagerVersionColumn = new CDataGridViewTextBoxColumn("sManagerVersion",CTranslator.Translate("PageComputers_4E25546A","Manager verzija"),typeof(String),null);
      sManagerVersionColumn.Width = 60;
      sManagerVersionColumn.m_bSortable = true;
      m_pDataGrid.Columns.Add(sManagerVersionColumn);

      // The check-box column is sortable like the text columns but is set through SortMode rather
      // than m_bSortable.
      CDataGridViewCheckBoxColumn bDefaultColumn = new CDataGridViewCheckBoxColumn("bDefault",CTranslator.Translate("PageComputers_4BBF27B4","Privzeta"));
      bDefaultColumn.Width = 80;
      bDefaultColumn.SortMode = DataGridViewColumnSortMode.Automatic;
      // Columns are added in this order, and UpdateComputers passes cell values to CreateCells in
      // the same order, so a new column must be added in both places at the same position.
      m_pDataGrid.Columns.Add(bDefaultColumn);

      CPanel pShortcutsContainer = new CPanel();
      pShortcutsContainer.Initialize(
                                     "<table bgcolor=\"#808080\">" +
                                        "<tr height=\"*\">" +
                                          "<td width=\"*\" id=\"pShortcuts\"></td>" +
                                        "</tr>" +
                                      "</table>"
                                    );
      // The gray bar with the F1, F2, F3 and F5 buttons and the auto-refresh check box is handed
      // over through m_pShortcutsContainer rather than added to this page's controls.
      m_pShortcutsContainer = pShortcutsContainer;
      FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
      pShortcuts.Dock = DockStyle.Fill;
      pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);
      CWndManager.Instance.AddShortcutButton(pShortcuts,Keys.F1,CTranslator.Translate("PageComputers_ADDLOWER","dodaj"));
      CWndManager.Instance.AddShortcutButton(pShortcuts,Keys.F2,CTranslator.Translate("PageComputers_UPDATELOWER","popravi"));
      CWndManager.Instance.AddShortcutButton(pShortcuts,Keys.F3,CTranslator.Translate("PageComputers_4BBF2040","privzeto"));
      CWndManager.Instance.AddShortcutButton(pShortcuts,Keys.F5,CTranslator.Translate("PageComputers_REFRESHLOWER","osveži"));
      CWndManager.Instance.AddShortcutCustomControl(pShortcuts,m_pAutoRefresh);

      bSuccess = true;
    }
    catch(Exception pException)
    {
      // Every catch block in this class builds the same report: the exception message, its own
      // stack trace and the current stack, then logs it, mails it and shows it as an error.
      String sDebugMessage = pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sDebugMessage);
      CDebug.Write(sDebugMessage);
      CDebug.SendMail("Debug report",sDebugMessage);
      CDebug.Show(sDebugMessage,CDebug.Error);
      // Setting the flag here too keeps the finally block from disposing the page after the error
      // has been reported.
      bSuccess = true;
    }
    finally
    {
      if(!bSuccess)
      {
        // Disposes the half-built page only when the try block was left without reaching either
        // assignment of bSuccess.
        base.Dispose(true);
      }
    }
  }

  private void ReleaseResources()
  {

  }

  public static CPageComputers Instance
  {
    get
    {
      try
      {
        // Lazy creation on first use; the constructor itself stores the object in m_pInstance as
        // well.
        if(m_pInstance==null)
        {
          m_pInstance = new CPageComputers();
        }
      }
      catch(Exception pException)
      {
        String sDebugMessage = pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
        CDebug.Debug(sDebugMessage);
        CDebug.Write(sDebugMessage);
        CDebug.SendMail("Debug report",sDebugMessage);
        CDebug.Show(sDebugMessage,CDebug.Error);
      }
      // Returns whatever m_pInstance holds, even after the creation error was reported.
      return m_pInstance;
    }
  }

  public override void InitializeButtons()
  {
    try
    {
      // The base resets the toolbar first; this page then shows Add, Delete and Update, which
      // OnSubmit dispatches.
      base.InitializeButtons();
      CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
      CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
      CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
    }
    catch(Exception pException)
    {
      String sDebugMessage = pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sDebugMessage);
      CDebug.Write(sDebugMessage);
      CDebug.SendMail("Debug report",sDebugMessage);
      CDebug.Show(sDebugMessage,CDebug.Error);
    }
  }

  public void OnKeyDown(object pSender, KeyEventArgs pE)
  {
    try
    {
      // A key already handled by another page or control is not acted on twice.
      if(pE.Handled)
      {
        return;
      }

      // Every page shares the window manager's key event, so only the selected page may react.
      if(m_pParent==null || m_pParent.SelectedPage!=this)
      {
        return;
      }

      switch(pE.KeyCode)
      {
        case Keys.F1:
          Add();
          pE.Handled = true;
          break;

        case Keys.F2:
          Update();
          pE.Handled = true;
          break;

        case Keys.F3:
          // F3 needs a current row; without one it shows the error and returns, leaving the key
          // unhandled.
          if(m_pDataGrid.CurrentRow==null)
          {
            CDebug.Show(CTranslator.Translate("PageComputers_COMPUTERNOTSELECTED","Delovna postaja ni izbrana."),CDebug.Error);
            return;
          }
          String sUsername = m_pDataGrid.CurrentRow.Cells["sUsername"].Value as String;
          String sPassword = m_pDataGrid.CurrentRow.Cells["sPassword"].Value as String;
          // The username and password come from the current row, the password from its hidden
          // column, and become the default login; InitializePage then reloads so the bDefault
          // marks move to that row.
          CWndAddComputer.SetDefault(sUsername, sPassword);
          InitializePage();
          pE.Handled = true;
          break;

        case Keys.F5:
          // Reloads at once with the same request the timer sends.
          InitializePage();
          break;
      }
    }
    catch(Exception pException)
    {
      String sDebugMessage = pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sDebugMessage);
      CDebug.Write(sDebugMessage);
      CDebug.SendMail("Debug report",sDebugMessage);
      CDebug.Show(sDebugMessage,CDebug.Error);
    }
  }

  public override void OnSubmit(object pSender, EventArgs pEventArgs)
  {
    try
    {
      if(m_pParent==null || m_pParent.SelectedPage!=this)
      {
        return;
      }

      // The sender is compared with each toolbar button by reference; Delete is reachable only
      // from the toolbar, since it has no function key.
      if(pSender==CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
      {
        Add();
      }
      if(pSender==CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
      {
        Delete();
      }
      if(pSender==CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
      {
        Update();
      }
      // The base handler runs after any of the three actions, and also for other buttons.
      base.OnSubmit(pSender, pEventArgs);
    }
    catch(Exception pException)
    {
      String sDebugMessage = pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sDebugMessage);
      CDebug.Write(sDebugMessage);
      CDebug.SendMail("Debug report",sDebugMessage);
      CDebug.Show(sDebugMessage,CDebug.Error);
    }
  }

  public void OnDoubleClick(object pSender, EventArgs pE)
  {
    try
    {
      // Only a double-click on the grid opens the editor for the current row.
      if(pSender==m_pDataGrid)
      {
        Update();
      }
    }
    catch(Exception pException)
    {
      String sDebugMessage = pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sDebugMessage);
      CDebug.Write(sDebugMessage);
      CDebug.SendMail("Debug report",sDebugMessage);
      CDebug.Show(sDebugMessage,CDebug.Error);
    }
  }

  public void OnTick(object pSender, EventArgs pE)
  {
    try
    {
      // While another page is shown the timer keeps running but no request is sent.
      if(m_pParent==null || m_pParent.SelectedPage!=this)
      {
        return;
      }

      if(m_pAutoRefresh.Checked==true)
      {
        // Stopped before the request starts, so no second tick can start another request while
        // this one is in flight; UpdateComputers starts it again.
        m_pTimer.Stop();
        // Runs UpdateAsync on a pool thread; UpdateAsyncCompleted is called there when it returns.
        m_pUpdateAsyncDelegate.BeginInvoke(new AsyncCallback(UpdateAsyncCompleted),null);
      }
    }
    catch(Exception pException)
    {
      String sDebugMessage = pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sDebugMessage);
      CDebug.Write(sDebugMessage);
      CDebug.SendMail("Debug report",sDebugMessage);
      CDebug.Show(sDebugMessage,CDebug.Error);
    }
  }

  public void OnPageRemoved(object pSender, EventArgs pE)
  {
    try
    {
      // Stops the polling when the page is taken away; UpdateComputers checks ContainsPage before
      // restarting, so a late reply does not restart it either.
      m_pTimer.Stop();
    }
    catch(Exception pException)
    {
      String sDebugMessage = pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sDebugMessage);
      CDebug.Write(sDebugMessage);
      CDebug.SendMail("Debug report",sDebugMessage);
      CDebug.Show(sDebugMessage,CDebug.Error);
    }
  }

  /// <summary>
  /// Builds the request Packet/GetComputers with bExtendLastInfo set to true and sends it on the
  /// current session. It runs on a pool thread from OnTick and on the UI thread from
  /// InitializePage; any exception is reported and null is returned, which UpdateComputers ignores.
  /// </summary>
  public CCommunicationDocument UpdateAsync()
  {
    try
    {
      CCommunicationDocument pSend = new CCommunicationDocument();
      pSend["Packet"].AppendChild(pSend.CreateElement("GetComputers"));
      pSend["Packet"]["GetComputers"].SetAttribute("bExtendLastInfo",CXml.ObjToXml(true));

      CCommunicationDocument pReceived = CManager.Send(CManager.m_pSession,pSend,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,false,false,false,false) as CCommunicationDocument;
      return pReceived;
    }
    catch(Exception pException)
    {
      String sDebugMessage = pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sDebugMessage);
      CDebug.Write(sDebugMessage);
      CDebug.SendMail("Debug report",sDebugMessage);
      CDebug.Show(sDebugMessage,CDebug.Error);
    }
    return null;
  }

  public void UpdateAsyncCompleted(IAsyncResult pAsyncResult)
  {
    try
    {
      // EndInvoke yields UpdateAsync's return value, which is null when that call failed.
      if(pAsyncResult.IsCompleted)
      {
        CCommunicationDocument pRComputers = m_pUpdateAsyncDelegate.EndInvoke(pAsyncResult);

        // The grid may only be changed on the UI thread, so the reply is passed there; Invoke
        // waits until UpdateComputers has finished.
        Invoke(
              new UpdateComputersDelegate(UpdateComputers),
              new object[]{pRComputers}
            );
      }
    }
    catch(Exception pException)
    {
      String sDebugMessage = pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sDebugMessage);
      CDebug.Write(sDebugMessage);
      CDebug.SendMail("Debug report",sDebugMessage);
      CDebug.Show(sDebugMessage,CDebug.Error);
    }
  }

  /// <summary>
  /// Loads the list now (the same GetComputers request the timer sends) and starts the
  /// two-second refresh.
  /// </summary>
  public override void InitializePage()
  {
    try
    {
      // Stops any pending tick so the timer does not start a second request while this one runs on
      // the UI thread.
      m_pTimer.Stop();
      // The shown list is replaced even when it equals the last reply, so F5 and F3 always
      // rebuild the grid.
      m_sLastComputers = null;
      // The reply is fetched synchronously, so the caller sees the new rows when this returns;
      // Add, Update and Delete rely on that to select a row right after.
      UpdateComputers(UpdateAsync());
    }
    catch(Exception pException)
    {
      String sDebugMessage = pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sDebugMessage);
      CDebug.Write(sDebugMessage);
      CDebug.SendMail("Debug report",sDebugMessage);
      CDebug.Show(sDebugMessage,CDebug.Error);
    }
  }

  /// <summary>
  /// Shows the GetComputers reply in the grid and restarts the refresh timer. A missing reply or an
  /// Error reply (UpdateAsync asks Send for the raw reply) leaves the grid as it was. A reply equal to
  /// the one shown last changes nothing, so the timer does not disturb the selection or the
  /// scrolling. Otherwise the rows are rebuilt, keeping the sort, the current workstation and the
  /// first shown row. bDefault marks the workstation this program logs in with
  /// (Options/Manager@sUsername), which F3 changes.
  /// </summary>
  public void UpdateComputers(CCommunicationDocument pRComputers)
  {
    try
    {
      // Each of these cases returns before any change, and the finally block still starts the
      // timer again.
      if(pRComputers==null || pRComputers["Packet"]==null || pRComputers["Packet"]["Error"]!=null)
      {
        return;
      }

      String sDefaultUsername = CXml.XmlToObj(typeof(string),COptions.m_pOptions["Options"]["Manager"].GetAttribute("sUsername")) as String;
      // The default username is part of the key because it sets the bDefault column: the same
      // packet with default u1 and then u2 gives two different keys and the rows are rebuilt.
      String sComputers = sDefaultUsername+"\n"+pRComputers["Packet"].OuterXml;
      if(sComputers==m_sLastComputers)
      {
        return;
      }
      m_sLastComputers = sComputers;

      // The current row is found again by its iComputer, or by its username when it has none.
      Object pCurrentComputer = null;
      String sCurrentUsername = null;
      String sCurrentColumn = "sTitle";
      if(m_pDataGrid.CurrentRow!=null)
      {
        pCurrentComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
        sCurrentUsername = m_pDataGrid.CurrentRow.Cells["sUsername"].Value as String;
        // A hidden column cannot hold the current cell, so the column of the cell is kept only
        // when it is visible; otherwise sTitle is used.
        if(m_pDataGrid.CurrentCell!=null && m_pDataGrid.CurrentCell.OwningColumn.Visible)
        {
          sCurrentColumn = m_pDataGrid.CurrentCell.OwningColumn.Name;
        }
      }
      // This is -1 when the grid has no rows, which is why it is range-checked before being set
      // again.
      int iFirstDisplayed = m_pDataGrid.FirstDisplayedScrollingRowIndex;
      DataGridViewColumn pSortColumn = m_pDataGrid.SortedColumn;
      // Both Ascending and None map to Ascending, so a grid that was never sorted ends up sorted
      // by sTitle ascending.
      System.ComponentModel.ListSortDirection iSortDirection = m_pDataGrid.SortOrder==SortOrder.Descending ? System.ComponentModel.ListSortDirection.Descending : System.ComponentModel.ListSortDirection.Ascending;
      if(pSortColumn==null)
      {
        pSortColumn = m_pDataGrid.Columns["sTitle"];
      }

      System.Collections.Generic.List<DataGridViewRow> aRows = new System.Collections.Generic.List<DataGridViewRow>();
      // Walks the children of Packet; the walk stops at the first child that is not an element,
      // and elements with other names are skipped.
      for(System.Xml.XmlElement pComputer = pRComputers["Packet"].FirstChild as System.Xml.XmlElement; pComputer!=null; pComputer = pComputer.NextSibling as System.Xml.XmlElement)
      {
        if(pComputer.Name!="Computer")
        {
          continue;
        }

        String sUsername = CXml.XmlToObj(typeof(string),pComputer.GetAttribute("sUsername")) as String;
        // Compared without regard to case; an empty or missing username is never the default, even
        // when the default username is empty too.
        bool bDefault = sUsername!=null && !sUsername.Equals("") && sDefaultUsername!=null && String.Equals(sUsername,sDefaultUsername,StringComparison.OrdinalIgnoreCase);

        DataGridViewRow pRow = new DataGridViewRow();
        // Values are passed in the order of the grid's columns: iComputer, sPassword, sTitle,
        // iUniqueId, sUsername, pLastLogin, pLastAddress, sManagerVersion, bDefault.
        pRow.CreateCells(m_pDataGrid,
          CXml.XmlToObj(typeof(int),pComputer.GetAttribute("iComputer")),
          CXml.XmlToObj(typeof(string),pComputer.GetAttribute("sPassword")) as String,
          CXml.XmlToObj(typeof(string),pComputer.GetAttribute("sTitle")) as String,
          CXml.XmlToObj(typeof(int),pComputer.GetAttribute("iUniqueId")),
          sUsername,
          CXml.XmlToObj(typeof(DateTime),pComputer.GetAttribute("pLastLogin")),
          CXml.XmlToObj(typeof(string),pComputer.GetAttribute("pLastAddress")) as String,
          CXml.XmlToObj(typeof(string),pComputer.GetAttribute("sManagerVersion")) as String,
          bDefault
          );
        aRows.Add(pRow);
      }

      // All rows are built first and added in one call after the clear, so the grid is rebuilt in
      // a single step.
      m_pDataGrid.Rows.Clear();
      m_pDataGrid.Rows.AddRange(aRows.ToArray());
      m_pDataGrid.Sort(pSortColumn,iSortDirection);

      for(int i = 0; i < m_pDataGrid.Rows.Count; i++)
      {
        Object pComputer = m_pDataGrid.Rows[i].Cells["iComputer"].Value;
        // Rows with a key are matched by key; a keyless row is matched only when the matching row
        // also has no key and the same username, so a null key never matches a row that has one.
        bool bSame = pCurrentComputer!=null ? pCurrentComputer.Equals(pComputer) : (pComputer==null && sCurrentUsername!=null && sCurrentUsername==m_pDataGrid.Rows[i].Cells["sUsername"].Value as String);
        if(bSame)
        {
          // When the previous row is gone, no row is made current here and the grid's own choice
          // after the rebuild stays.
          m_pDataGrid.CurrentCell = m_pDataGrid[sCurrentColumn,i];
          break;
        }
      }
      // Restores the scroll position by index; with fewer rows than before, an index past the end
      // is skipped and the grid keeps its own scroll.
      if(iFirstDisplayed>=0 && iFirstDisplayed<m_pDataGrid.Rows.Count)
      {
        m_pDataGrid.FirstDisplayedScrollingRowIndex = iFirstDisplayed;
      }
    }
    catch(Exception pException)
    {
      String sDebugMessage = pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sDebugMessage);
      CDebug.Write(sDebugMessage);
      CDebug.SendMail("Debug report",sDebugMessage);
      CDebug.Show(sDebugMessage,CDebug.Error);
    }
    finally
    {
      // The next refresh is due two seconds after this one, while the page is still open.
      if(m_pParent!=null && m_pParent.ContainsPage(this))
      {
        m_pTimer.Start();
      }
    }
  }

  /// <summary>
  /// Opens CWndAddComputer for a new workstation; after OK the list is reloaded and the new
  /// workstation becomes the current row.
  /// </summary>
  public void Add()
  {
    try
    {
      // Null tells the dialog to create a new workstation.
      CWndAddComputer.Instance.m_iComputer = null;
      if(CWndAddComputer.Instance.ShowDialog()==DialogResult.OK)
      {
        InitializePage();
        // SelectComputer receives whatever m_iComputer holds after the dialog closes; when it is
        // null nothing is selected.
        SelectComputer(CWndAddComputer.Instance.m_iComputer);
      }
    }
    catch(Exception pException)
    {
      String sDebugMessage = pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sDebugMessage);
      CDebug.Write(sDebugMessage);
      CDebug.SendMail("Debug report",sDebugMessage);
      CDebug.Show(sDebugMessage,CDebug.Error);
    }
  }

  /// <summary>
  /// Opens CWndAddComputer for the current workstation (F2, the Update button, double-click).
  /// </summary>
  public new void Update()
  {
    try
    {
      if(m_pDataGrid.CurrentRow==null)
      {
        CDebug.Show(CTranslator.Translate("PageComputers_COMPUTERNOTSELECTED","Delovna postaja ni izbrana."),CDebug.Error);
        return;
      }
      Object pComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
      // The workstation is loaded by its iComputer; a stored workstation without one cannot be
      // found again.
      if(pComputer==null)
      {
        CDebug.Show(CTranslator.Translate("PageComputers_NOCOMPUTERKEY","Delovna postaja nima številke (iComputer), zato je ni mogoče urejati."),CDebug.Error);
        return;
      }

      // Setting the key makes the dialog edit that workstation instead of creating one.
      CWndAddComputer.Instance.m_iComputer = (int)pComputer;
      if(CWndAddComputer.Instance.ShowDialog()==DialogResult.OK)
      {
        InitializePage();
        // The key read before the dialog is used to find the row again after the reload, even when
        // its position in the sort changed.
        SelectComputer((int)pComputer);
      }
    }
    catch(Exception pException)
    {
      String sDebugMessage = pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sDebugMessage);
      CDebug.Write(sDebugMessage);
      CDebug.SendMail("Debug report",sDebugMessage);
      CDebug.Show(sDebugMessage,CDebug.Error);
    }
  }

  /// <summary>
  /// Deletes the current workstation after a question (DeleteComputer). The workstation this
  /// program logs in with is not deleted, since the next login would then fail.
  /// </summary>
  public void Delete()
  {
    try
    {
      if(m_pDataGrid.CurrentRow==null)
      {
        CDebug.Show(CTranslator.Translate("PageComputers_COMPUTERNOTSELECTED","Delovna postaja ni izbrana."),CDebug.Error);
        return;
      }
      Object pComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
      if(pComputer==null)
      {
        CDebug.Show(CTranslator.Translate("PageComputers_NOCOMPUTERKEY","Delovna postaja nima številke (iComputer), zato je ni mogoče urejati."),CDebug.Error);
        return;
      }
      // The is-check treats an empty cell as not default.
      if(m_pDataGrid.CurrentRow.Cells["bDefault"].Value is bool && (bool)m_pDataGrid.CurrentRow.Cells["bDefault"].Value)
      {
        CDebug.Show(CTranslator.Translate("PageComputers_DELETEDEFAULT","Privzete delovne postaje ni mogoče izbrisati."),CDebug.Error);
        return;
      }

      if(CDebug.Question(CTranslator.Translate("PageComputers_DELETEQUESTION","Ali ste prepričani, da želite izbrisati delovno postajo?"),CDebug.Warning,false)==false)
      {
        return;
      }

      CCommunicationDocument pSend = new CCommunicationDocument();
      pSend["Packet"].AppendChild(pSend.CreateElement("DeleteComputer"));
      // The key is taken from the hidden iComputer column of the current row.
      pSend["Packet"]["DeleteComputer"].SetAttribute("iComputer",CXml.ObjToXml(pComputer));
      CCommunicationDocument pReceived = CManager.Send(CManager.m_pSession,pSend,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
      // Send has already reported a failed request.
      if(pReceived==null)
      {
        return;
      }

      // The index is read before the reload, since InitializePage replaces every row.
      int iIndex = m_pDataGrid.CurrentRow.Index;
      InitializePage();
      if(m_pDataGrid.Rows.Count>0)
      {
        // Keeps the cursor at the same position, clamped to the last row: deleting row 4 of five
        // leaves four rows, and Math.Min(4, 3) selects row 3.
        m_pDataGrid.CurrentCell = m_pDataGrid["sTitle",Math.Min(iIndex,m_pDataGrid.Rows.Count-1)];
      }
    }
    catch(Exception pException)
    {
      String sDebugMessage = pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sDebugMessage);
      CDebug.Write(sDebugMessage);
      CDebug.SendMail("Debug report",sDebugMessage);
      CDebug.Show(sDebugMessage,CDebug.Error);
    }
  }

  /// <summary>
  /// Makes the row of workstation iComputer the current one; nothing happens when it is not listed.
  /// </summary>
  private void SelectComputer(ValueType iComputer)
  {
    // Add can pass a null key; nothing is selected then.
    if(iComputer==null)
    {
      return;
    }
    for(int i = 0; i < m_pDataGrid.Rows.Count; i++)
    {
      // Equals is called on the boxed key, so it matches only a cell holding an equal value of the
      // same type; a null cell never matches.
      if(iComputer.Equals(m_pDataGrid.Rows[i].Cells["iComputer"].Value))
      {
        m_pDataGrid.CurrentCell = m_pDataGrid["sTitle",i];
        break;
      }
    }
  }

  /// <summary>
  /// Packet of the list shown last, with the default username it was shown for (see UpdateComputers).
  /// </summary>
  private String m_sLastComputers;

  protected override void Dispose(bool a_bDisposing)
  {
    if(a_bDisposing)
    {
      try
      {
        // ReleaseResources has no body; the base is disposed in finally so it still runs if it
        // ever throws.
        ReleaseResources();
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
