/*
 * Shows a modal list of partner records fetched from the server and lets the user pick one by
 * typing a search text, moving with the arrow keys, and accepting with Enter or a double-click.
 * The constructor builds the layout, shortcut bar, context menu, grid and timer once. OnLoad calls
 * InitializeScreen, which applies the saved notice options and calls InitializeDataGrid to send a
 * GetPartners request and fill the grid with the rows that match the search box. Typing restarts a
 * 300 ms timer whose tick reloads the list. Submit copies the chosen row's key into m_iPartner and
 * closes with OK, and OnClosing resets part of the caller-set state, because the one object
 * returned by Instance is reused for every showing.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal partial class CWndPartners : CWindow
{
  /// <summary>
  /// Shared window created on first use by Instance and reused for every showing.
  /// </summary>
  public static CWndPartners m_pInstance;

  /// <summary>
  /// Works both ways: before showing it names the row InitializeScreen makes current, and after an
  /// OK result it holds the key of the row the user accepted.
  /// </summary>
  public ValueType m_iPartner;

  /// <summary>
  /// Sent as the iType attribute of GetPartners only when not null. OnClosing does not reset it.
  /// </summary>
  public ValueType m_iType;

  /// <summary>
  /// Sent as the iStatus attribute of GetPartners only when not null. OnClosing sets it back to
  /// null.
  /// </summary>
  public ValueType m_iStatus;

  public ValueType m_iOffice;

  public string m_sDefaultCountry;

  /// <summary>
  /// Reset to false by OnClosing, so a caller must set it again before each showing.
  /// </summary>
  public bool m_bSelectCostCenter;

  /// <summary>
  /// When false, InitializeDataGrid drops every partner whose bActive attribute is present and
  /// false. OnClosing sets it back to false.
  /// </summary>
  public bool m_bDisplayNonActive;

  public CDataGridView m_pDataGrid;

  /// <summary>
  /// Submit sets this to null on each accepted choice.
  /// </summary>
  public ValueType m_iCostCenter;

  public CPanel m_pLayout;

  public CTextBox m_pInput;

  public CTouchKeyboard m_pTouchKeyboard;

  public ArrayList m_aShortcuts;

  public Timer m_pTimer;

  public ContextMenuStrip m_pMenu;

  static CWndPartners()
  {
  }

  public CWndPartners()
  {
    try
    {
      // A second construction returns early with nothing built, so callers use Instance.
      if (m_pInstance != null)
      {
        return;
      }
      // The instance is registered before the layout is built, so Instance returns this object
      // from here on.
      m_pInstance = this;

      // Default size, kept unless the options hold both a saved width and a saved height.
      Size = new System.Drawing.Size(700, 500);
      Text = CTranslator.Translate("WndPartners" + "_" + "4BBF1D4C", "Partnerji");
      StartPosition = FormStartPosition.CenterScreen;
      FormBorderStyle = FormBorderStyle.Sizable;
      Load += OnLoad;
      Shown += OnShown;
      KeyDown += OnKeyDown;
      Resize += OnResize;
      Closing += OnClosing;
      // The form sees the keys before the search box or the grid does.
      KeyPreview = true;

      // The size a user left the window at is taken back from the options.
      System.Xml.XmlElement c = COptions.m_pOptions["Options"]["WndPartners"];
      // Both attributes must be non-empty. For example, with iWidth="900" and no iHeight the
      // window keeps 700 by 500.
      if (c != null && c.GetAttribute("iWidth") != "" && c.GetAttribute("iHeight") != "")
      {
        Size = new System.Drawing.Size((int)CXml.XmlToObj(typeof(int), c.GetAttribute("iWidth")), (int)CXml.XmlToObj(typeof(int), c.GetAttribute("iHeight")));
      }
      if (c != null && c.GetAttribute("bMaximized") != "" && (bool)CXml.XmlToObj(typeof(bool), c.GetAttribute("bMaximized")))
      {
        WindowState = FormWindowState.Maximized;
      }

      m_pLayout = new CPanel();
      // The ids in this markup are the keys that later m_pLayout lookups use (pDataGrid, pInput,
      // pTouchKeyboard, pTouchKeyboardContainer, pShortcuts), so a renamed id has to be renamed at
      // each lookup too. The touch keyboard row starts hidden, and OnLoad shows it only when a
      // keyboard was created.
      m_pLayout.Initialize(
        "<table>" +
        "<tr height=\"*\">" +
        "<td id=\"pDataGrid\" width=\"*\"></td>" +
        "</tr>" +
        "<tr height=\"5px\"></tr>" +
        "<tr height=\"30px\">" +
        "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("WndPartners" + "_" + "4BD0CD16", "Iskalni niz")) + ":</td>" +
        "<td id=\"pInput\" width=\"160px\"></td>" +
        "</tr>" +
        "<tr height=\"40%\" id=\"pTouchKeyboardContainer\" style=\"display: none\">" +
        "<td width=\"*\" id=\"pTouchKeyboard\"></td>" +
        "</tr>" +
        "<tr height=\"30px\" id=\"pStatus\">" +
        "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
          "<table bgcolor=\"#808080\">" +
          "<tr height=\"*\">" +
          "<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>" +
          "</tr>" +
          "</table>" +
        "</td>" +
        "</tr>" +
        "</table>");
      Controls.Add(m_pLayout);

      CPanel d = new CPanel();
      d.Initialize(
        "<table bgcolor=\"#808080\">" +
        "<tr height=\"*\">" +
        "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
        "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
        "</tr>" +
        "</table>");
      m_pLayout["pShortcuts"].Controls.Add(d);
      FlowLayoutPanel e = new FlowLayoutPanel();
      e.Dock = DockStyle.Fill;
      d["pShortcutsLeft"].Controls.Add(e);
      FlowLayoutPanel f = new FlowLayoutPanel();
      f.Dock = DockStyle.Fill;
      f.FlowDirection = FlowDirection.RightToLeft;
      // Right to left makes the accept button sit at the right edge of the 200 px cell.
      d["pShortcutsRight"].Controls.Add(f);

      // Escape goes in the left group and Return in the right group. The list keeps both buttons.
      m_aShortcuts = new ArrayList();
      m_aShortcuts.Add(AddShortcutButton(e, Keys.Escape, CTranslator.Translate("WndPartners" + "_" + "CANCELLOWER", "prekliči")));
      CButton g = AddShortcutButton(f, Keys.Return, CTranslator.Translate("WndPartners" + "_" + "SUBMITLOWER", "potrdi"));
      g.BackColor = System.Drawing.ColorTranslator.FromHtml("#16D535");
      g.m_pBorderColor = System.Drawing.ColorTranslator.FromHtml("#565656");
      m_aShortcuts.Add(g);

      // The notice columns are shown or hidden from this menu; InitializeScreen applies the choice.
      m_pMenu = new ContextMenuStrip();
      // OnSubmit tells the two items apart by their Name, and InitializeScreen looks them up by
      // the same Name, so the strings must stay identical in all three places.
      CToolStripMenuItem h = new CToolStripMenuItem();
      h.Name = "DisplayNotice";
      h.Text = CTranslator.Translate("WndPartners" + "_" + "DISPLAYNOTICE", "Prikazuj opombo");
      h.Submit += OnSubmit;
      m_pMenu.Items.Add(h);
      CToolStripMenuItem i = new CToolStripMenuItem();
      i.Name = "DisplayInternalNotice";
      i.Text = CTranslator.Translate("WndPartners" + "_" + "DISPLAYINTERNALNOTICE", "Prikazuj interno opombo");
      i.Submit += OnSubmit;
      m_pMenu.Items.Add(i);

      m_pDataGrid = new CDataGridView();
      m_pDataGrid.AllowUserToAddRows = false;
      m_pDataGrid.AllowUserToDeleteRows = false;
      m_pDataGrid.AllowUserToResizeRows = false;
      m_pDataGrid.ReadOnly = true;
      // Attached to the grid, so the menu opens on a right-click over the list.
      m_pDataGrid.ContextMenuStrip = m_pMenu;
      m_pDataGrid.DoubleClick += OnDoubleClick;
      m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
      // The hidden key column. Submit and the preselection in InitializeScreen read it, and
      // InitializeDataGrid fills it with the parsed iPartner attribute.
      m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iPartner", "iPartner", typeof(int), null) { Visible = false });
      m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("WndPartners" + "_" + "CIPHER", "Šifra"), typeof(string), null) { Width = 80, m_bSortable = true });
      m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndPartners" + "_" + "4BBF2756", "Naziv"), typeof(string), null) { m_bMarked = true, m_bFill = true, m_bSortable = true });
      m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sAddress", CTranslator.Translate("WndPartners" + "_" + "ADDRESS", "Naslov"), typeof(string), null) { Width = 140, m_bSortable = true });
      m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sCity", CTranslator.Translate("WndPartners" + "_" + "CITY", "Kraj"), typeof(string), null) { Width = 100, m_bSortable = true });
      // The two notice columns are not sortable. InitializeScreen sets their visibility from the
      // saved options each time it runs.
      m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sNotice", CTranslator.Translate("WndPartners" + "_" + "NOTICE", "Opomba"), typeof(string), null) { Width = 140 });
      m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sInternalNotice", CTranslator.Translate("WndPartners" + "_" + "INTERNALNOTICE", "Interna opomba"), typeof(string), null) { Width = 140 });

      m_pInput = new CTextBox(typeof(string));
      // Each change of the search text goes to OnValueChanged, which only restarts the timer. The
      // grid is not reloaded directly.
      m_pInput.ValueChanged += OnValueChanged;
      m_pLayout["pInput"].Controls.Add(m_pInput);

      // A keyboard is created only when the manager has a touch keyboard definition. Otherwise
      // m_pTouchKeyboard stays null, and OnLoad keeps its row hidden.
      if (CManager.Instance.m_pTouchKeyboard != null)
      {
        m_pTouchKeyboard = new CTouchKeyboard(CManager.Instance.m_pTouchKeyboard["TouchKeyboard"]);
        m_pLayout["pTouchKeyboard"].Controls.Add(m_pTouchKeyboard);
      }

      // Typing restarts this timer; the list is asked for once typing pauses (OnTick).
      m_pTimer = new Timer();
      // A Windows Forms timer ticks on the UI thread, so OnTick can rebuild the grid without any
      // locking.
      m_pTimer.Interval = 300;
      m_pTimer.Enabled = false;
      m_pTimer.Tick += OnTick;
    }
    catch (Exception a)
    {
      string b = a.Message + "(" + a.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(b);
      CDebug.Write(b);
      CDebug.SendMail("Debug report", b);
      CDebug.Show(b, CDebug.Error);
    }
  }

  private void ReleaseResources()
  {
    try
    {
    }
    catch (Exception a)
    {
      string b = a.Message + "(" + a.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(b);
      CDebug.Write(b);
      CDebug.SendMail("Debug report", b);
      CDebug.Show(b, CDebug.Error);
    }
  }

  public static CWndPartners Instance
  {
    get
    {
      try
      {
        if (m_pInstance == null)
        {
          // The constructor also sets m_pInstance itself. This assignment stores the same object
          // again.
          m_pInstance = new CWndPartners();
        }
      }
      catch (Exception a)
      {
        string b = a.Message + "(" + a.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(b);
        CDebug.Write(b);
        CDebug.SendMail("Debug report", b);
        CDebug.Show(b, CDebug.Error);
      }
      CWndPartners c = m_pInstance;
      return c;
    }
  }

  /// <summary>
  /// Returns Abort when the window is already visible, because showing a visible form as a dialog
  /// throws. This only works through a CWndPartners reference, because the method hides the base
  /// one.
  /// </summary>
  public new DialogResult ShowDialog()
  {
    try
    {
      if (this.Visible)
      {
        return DialogResult.Abort;
      }
      return base.ShowDialog();
    }
    catch (Exception a)
    {
      string b = a.Message + "(" + a.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(b);
      CDebug.Write(b);
      CDebug.SendMail("Debug report", b);
      CDebug.Show(b, CDebug.Error);
    }
    // Reached only when the code above threw and the error was reported, so callers get Abort for
    // a failed showing as well.
    return DialogResult.Abort;
  }

  public void OnLoad(object a, EventArgs b)
  {
    try
    {
      // The container row is visible exactly when the constructor created a touch keyboard.
      m_pLayout["pTouchKeyboardContainer"].m_bVisible = m_pTouchKeyboard != null;
      InitializeScreen();
    }
    catch (Exception c)
    {
      string d = c.Message + "(" + c.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(d);
      CDebug.Write(d);
      CDebug.SendMail("Debug report", d);
      CDebug.Show(d, CDebug.Error);
    }
  }

  /// <summary>
  /// Applies the notice options (menu check marks and column visibility) and reloads the list with
  /// the partner in m_iPartner selected.
  /// </summary>
  public void InitializeScreen()
  {
    try
    {
      System.Xml.XmlElement c = COptions.m_pOptions["Options"]["WndPartners"];
      // A missing or empty attribute counts as false, so both notice columns start hidden until
      // the user turns them on.
      bool bDisplayNotice = c.GetAttribute("bDisplayNotice") != "" && (bool)CXml.XmlToObj(typeof(bool), c.GetAttribute("bDisplayNotice"));
      bool bDisplayInternalNotice = c.GetAttribute("bDisplayInternalNotice") != "" && (bool)CXml.XmlToObj(typeof(bool), c.GetAttribute("bDisplayInternalNotice"));
      ((CToolStripMenuItem)m_pMenu.Items["DisplayNotice"]).Checked = bDisplayNotice;
      ((CToolStripMenuItem)m_pMenu.Items["DisplayInternalNotice"]).Checked = bDisplayInternalNotice;
      // Visibility is set before the reload, so the rows built next come up already under the
      // chosen columns.
      m_pDataGrid.Columns["sNotice"].Visible = bDisplayNotice;
      m_pDataGrid.Columns["sInternalNotice"].Visible = bDisplayInternalNotice;

      // Rebuilding the rows removes the current cell, so the preselection below has to run after
      // this call.
      InitializeDataGrid();

      // Because OnClosing keeps m_iPartner, the partner accepted last time becomes the current row
      // again when the window reopens. Equals on a boxed number also compares its type, so
      // m_iPartner must be boxed as the same type as the cell value for a row to match. If no row
      // matches, the grid keeps its default current cell.
      if (m_iPartner != null)
      {
        for (int i = 0; i < m_pDataGrid.Rows.Count; i++)
        {
          if (m_iPartner.Equals(m_pDataGrid.Rows[i].Cells["iPartner"].Value))
          {
            m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", i];
            break;
          }
        }
      }
    }
    catch (Exception a)
    {
      string b = a.Message + "(" + a.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(b);
      CDebug.Write(b);
      CDebug.SendMail("Debug report", b);
      CDebug.Show(b, CDebug.Error);
    }
  }

  /// <summary>
  /// Fills the grid with the partners (GetPartners, of m_iType and m_iStatus when set) whose cipher,
  /// title, address or city contains the search text. Deactivated partners are left out unless
  /// m_bDisplayNonActive is set.
  /// </summary>
  public void InitializeDataGrid()
  {
    try
    {
      // The grid is cleared first, so when the request below returns nothing the list stays empty
      // rather than showing old rows.
      m_pDataGrid.Rows.Clear();

      // The search text is trimmed and lowered once here, then compared with lowered attribute
      // values. For example "  ABC " becomes "abc", which matches a cipher "P-Abc1". Null or empty
      // text keeps every row.
      string c = m_pInput.m_pValue as string;
      if (c != null)
      {
        c = c.Trim().ToLower();
      }

      CCommunicationDocument d = new CCommunicationDocument();
      d["Packet"].AppendChild(d.CreateElement("GetPartners"));
      // Type and status are the only filters sent to the server. The text and active filters are
      // applied to the reply below.
      if (m_iType != null)
      {
        d["Packet"]["GetPartners"].SetAttribute("iType", CXml.ObjToXml(m_iType));
      }
      if (m_iStatus != null)
      {
        d["Packet"]["GetPartners"].SetAttribute("iStatus", CXml.ObjToXml(m_iStatus));
      }
      CCommunicationDocument e = CManager.Send(CManager.m_pSession, d, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
      // A null reply, for example when the result is not a CCommunicationDocument, ends the reload
      // with the grid left empty.
      if (e == null)
      {
        return;
      }

      ArrayList f = new ArrayList();
      // Only child elements named Partner become rows. Other children of Packet, and non-element
      // nodes, end the scan or are skipped.
      for (System.Xml.XmlElement g = e["Packet"].FirstChild as System.Xml.XmlElement; g != null; g = g.NextSibling as System.Xml.XmlElement)
      {
        if (g.Name != "Partner")
        {
          continue;
        }
        // A partner with no bActive attribute counts as active. Only an explicit false value is
        // dropped, and only while m_bDisplayNonActive is false.
        if (!m_bDisplayNonActive && g.GetAttribute("bActive") != "" && !(bool)CXml.XmlToObj(typeof(bool), g.GetAttribute("bActive")))
        {
          continue;
        }
        string sCipher = g.GetAttribute("sCipher");
        string sTitle = g.GetAttribute("sTitle");
        string sAddress = g.GetAttribute("sAddress");
        string sCity = g.GetAttribute("sCity");
        // GetAttribute returns an empty string for a missing attribute, so calling ToLower on any
        // of the four values cannot meet null. A row is kept when any one of them contains the
        // text.
        if (c != null && c != "" && !sCipher.ToLower().Contains(c) && !sTitle.ToLower().Contains(c) && !sAddress.ToLower().Contains(c) && !sCity.ToLower().Contains(c))
        {
          continue;
        }
        DataGridViewRow h = new DataGridViewRow();
        // The cell values are given in the order the constructor added the columns (key, cipher,
        // title, address, city, notice, internal notice). A new column needs its value inserted at
        // the same position.
        h.CreateCells(m_pDataGrid, CXml.XmlToObj(typeof(int), g.GetAttribute("iPartner")), sCipher, sTitle, sAddress, sCity, g.GetAttribute("sNotice"), g.GetAttribute("sInternalNotice"));
        f.Add(h);
      }
      // All rows are added in one call and then sorted by title ascending, so the list is in title
      // order no matter what order the server sent.
      m_pDataGrid.Rows.AddRange((DataGridViewRow[])f.ToArray(typeof(DataGridViewRow)));
      m_pDataGrid.Sort(m_pDataGrid.Columns["sTitle"], System.ComponentModel.ListSortDirection.Ascending);
    }
    catch (Exception a)
    {
      string b = a.Message + "(" + a.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(b);
      CDebug.Write(b);
      CDebug.SendMail("Debug report", b);
      CDebug.Show(b, CDebug.Error);
    }
  }

  /// <summary>
  /// The current row becomes m_iPartner and the dialog closes with OK; with no row the error is
  /// shown and the dialog stays open.
  /// </summary>
  public void Submit()
  {
    try
    {
      if (m_pDataGrid.CurrentRow == null)
      {
        CDebug.Show(CTranslator.Translate("WndPartners" + "_" + "4BBF2EF1", "Kupec ni izbran."), CDebug.Error);
        return;
      }
      // The key is read from the hidden column of the current row. The caller reads it after
      // ShowDialog returns OK, since OnClosing leaves this field untouched.
      m_iPartner = m_pDataGrid.CurrentRow.Cells["iPartner"].Value as ValueType;
      m_iCostCenter = null;
      this.DialogResult = DialogResult.OK;
    }
    catch (Exception a)
    {
      string b = a.Message + "(" + a.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(b);
      CDebug.Write(b);
      CDebug.SendMail("Debug report", b);
      CDebug.Show(b, CDebug.Error);
    }
  }

  public void OnKeyDown(object a, KeyEventArgs b)
  {
    try
    {
      switch (b.KeyCode)
      {
        case Keys.Escape:
          // On a modal form this closes the dialog with Cancel and runs OnClosing. m_iPartner
          // keeps whatever it held before, so callers must check the result and not just the
          // field.
          DialogResult = DialogResult.Cancel;
          b.Handled = true;
          break;
        case Keys.Return:
          // Handled stops the key from also reaching the focused search box or grid. With no
          // current row, Submit shows an error and the dialog stays open.
          Submit();
          b.Handled = true;
          break;
        case Keys.Up:
        case Keys.Down:
          // The arrows move through the list while the search box keeps the focus.
          if (m_pDataGrid.Rows.Count > 0 && !m_pDataGrid.Focused)
          {
            // Up subtracts one from the current index and Down adds one. With no current row,
            // either arrow starts at row 0.
            int c = m_pDataGrid.CurrentRow == null ? 0 : m_pDataGrid.CurrentRow.Index + (b.KeyCode == Keys.Up ? -1 : 1);
            // The index is clamped to the list. For example, Up on row 0 gives -1 and becomes 0,
            // and Down on the last of 10 rows gives 10 and becomes 9. The Rows.Count > 0 check
            // above keeps the upper bound from being -1.
            c = Math.Max(0, Math.Min(c, m_pDataGrid.Rows.Count - 1));
            m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", c];
            b.Handled = true;
          }
          break;
      }
    }
    catch (Exception c)
    {
      string d = c.Message + "(" + c.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(d);
      CDebug.Write(d);
      CDebug.SendMail("Debug report", d);
      CDebug.Show(d, CDebug.Error);
    }
  }

  public void OnShown(object a, EventArgs b)
  {
    try
    {
      CWndProgress.Hide();
      m_pInput.Focus();
      // The caret goes to the end so typing extends the pre-filled filter.
      m_pInput.SelectionStart = m_pInput.Text.Length;
    }
    catch (Exception c)
    {
      string d = c.Message + "(" + c.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(d);
      CDebug.Write(d);
      CDebug.SendMail("Debug report", d);
      CDebug.Show(d, CDebug.Error);
    }
  }

  public void OnValueChanged(object a, EventArgs b)
  {
    try
    {
      // Restarting the timer only while visible delays the reload until typing pauses; changes
      // made before showing are ignored.
      if (this.Visible)
      {
        // Setting Enabled to false and then true starts the 300 ms interval again, so only the
        // pause after the last change leads to a reload.
        m_pTimer.Enabled = false;
        m_pTimer.Enabled = true;
      }
    }
    catch (Exception c)
    {
      string d = c.Message + "(" + c.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(d);
      CDebug.Write(d);
      CDebug.SendMail("Debug report", d);
      CDebug.Show(d, CDebug.Error);
    }
  }

  public void OnDoubleClick(object a, EventArgs b)
  {
    try
    {
      // Only a grid double-click accepts the selection.
      if (a == m_pDataGrid)
      {
        Submit();
      }
    }
    catch (Exception c)
    {
      string d = c.Message + "(" + c.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(d);
      CDebug.Write(d);
      CDebug.SendMail("Debug report", d);
      CDebug.Show(d, CDebug.Error);
    }
  }

  public void OnResize(object a, EventArgs b)
  {
    try
    {
      // The size is stored only when not maximized, so the restored size is kept.
      bool c = WindowState == FormWindowState.Maximized;
      // The maximized flag is written on every resize, so the saved value always matches the last
      // window state.
      COptions.m_pOptions["Options"]["WndPartners"].SetAttribute("bMaximized", CXml.ObjToXml(c));
      if (!c)
      {
        COptions.m_pOptions["Options"]["WndPartners"].SetAttribute("iWidth", CXml.ObjToXml(this.Width));
        COptions.m_pOptions["Options"]["WndPartners"].SetAttribute("iHeight", CXml.ObjToXml(this.Height));
      }
      // The options are saved on each Resize event, so the stored size follows every step of a
      // drag.
      COptions.SaveOptions();
    }
    catch (Exception d)
    {
      string e = d.Message + "(" + d.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(e);
      CDebug.Write(e);
      CDebug.SendMail("Debug report", e);
      CDebug.Show(e, CDebug.Error);
    }
  }

  public void OnTick(object a, EventArgs b)
  {
    try
    {
      // Stop the timer, then reload, so one burst of changes gives one reload, also when the
      // reload shows an error.
      m_pTimer.Enabled = false;
      InitializeDataGrid();
    }
    catch (Exception c)
    {
      string d = c.Message + "(" + c.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(d);
      CDebug.Write(d);
      CDebug.SendMail("Debug report", d);
      CDebug.Show(d, CDebug.Error);
    }
  }

  public void OnSubmit(object a, MenuEventArgs b)
  {
    try
    {
      // The menu item that raised the event. Both items in the constructor route here.
      CToolStripMenuItem cToolStripMenuItem = b.m_pItem;
      // Checked still holds the state from before the click, so the negated value is the new
      // setting. InitializeScreen rebuilds the view so the setting takes effect.
      if (cToolStripMenuItem.Name == "DisplayNotice")
      {
        bool flag = !cToolStripMenuItem.Checked;
        // The new setting is saved before InitializeScreen runs, because InitializeScreen reads
        // the check marks and column visibility back from these options.
        COptions.m_pOptions["Options"]["WndPartners"].SetAttribute("bDisplayNotice", CXml.ObjToXml(flag));
        COptions.SaveOptions();
        InitializeScreen();
      }
      if (cToolStripMenuItem.Name == "DisplayInternalNotice")
      {
        bool flag1 = !cToolStripMenuItem.Checked;
        COptions.m_pOptions["Options"]["WndPartners"].SetAttribute("bDisplayInternalNotice", CXml.ObjToXml(flag1));
        COptions.SaveOptions();
        InitializeScreen();
      }
    }
    catch (Exception exception)
    {
      string str = exception.Message + "(" + exception.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }

  public void OnClosing(object a, System.ComponentModel.CancelEventArgs b)
  {
    try
    {
      // Only these values are reset. The partner, type, office and cost center keep their values
      // into the next showing.
      m_iStatus = null;
      // Clearing these at each close, whether the result was OK or Cancel, means a caller that
      // wants inactive partners or a cost center choice must set those flags again before every
      // showing.
      m_sDefaultCountry = null;
      m_bSelectCostCenter = false;
      m_bDisplayNonActive = false;
    }
    catch (Exception c)
    {
      string d = c.Message + "(" + c.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(d);
      CDebug.Write(d);
      CDebug.SendMail("Debug report", d);
      CDebug.Show(d, CDebug.Error);
    }
  }

  /// <summary>
  /// Managed cleanup runs only when disposing; the finally block always calls the base dispose.
  /// </summary>
  protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool a)
  {
    if (!a)
    {
      // On the finalizer path no managed cleanup runs. Only the base dispose is called.
      base.Dispose(false);
      return;
    }
    try
    {
      ReleaseResources();
    }
    finally
    {
      // Runs even when ReleaseResources throws, so the base form is always disposed.
      base.Dispose(true);
    }
  }
}
