/*
 * A modal picker that lists items fetched from the server and lets the user choose one row.
 * Callers set the optional filter and preselection fields, then call ShowDialog on the shared or
 * keyed instance. OnLoad fills the grid through InitializeDataGrid and makes the preselected row
 * current. Typing in the search box restarts a short timer whose tick reloads and filters the
 * list, while Up, Down, Return and Escape reach the form first and move, confirm or cancel.
 * Confirming leaves the choice as the grid's current row with DialogResult OK, and closing clears
 * the filter and preselection fields; window size and maximized state go to the options on each
 * resize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal partial class CWndItems : CWindow
{

  /// <summary>
  /// Window returned by Instance, created on first access; it is not entered in m_pInstances, so it
  /// and each keyed window are separate forms with separate state.
  /// </summary>
  public static CWndItems m_pInstance;

  public ValueType m_iOffice;

  public ValueType m_iOfficeToRegion;

  /// <summary>
  /// Region sent with GetItems; when null, CManager.Region is sent instead.
  /// </summary>
  public ValueType m_iRegion;

  /// <summary>
  /// Language sent with GetItems; when null, CManager.RegistryLanguage is sent instead.
  /// </summary>
  public string m_sLanguage;

  public ValueType m_iOfficeToLanguage;

  /// <summary>
  /// m_bService, m_bSellable, m_iPartner and m_iPriceList are each sent as a GetItems attribute
  /// only when not null, so null means no filter of that kind.
  /// </summary>
  public ValueType m_bService;

  /// <summary>
  /// Item to make current on load; it is matched against the hidden iItem column with Equals, so it
  /// must be a boxed int like the column's values, for example 42 and not 42L.
  /// </summary>
  public ValueType m_iItem;

  public CTextBox m_pInput;

  public ValueType m_bSellable;

  public ValueType m_iPartner;

  public ValueType m_iPriceList;

  public ValueType m_iCashier;

  public CPanel m_pLayout;

  public CDataGridView m_pDataGrid;

  public Hashtable m_pStorages;

  public CTouchKeyboard m_pTouchKeyboard;

  /// <summary>
  /// Holds the Escape and Return shortcut buttons, in that order.
  /// </summary>
  public ArrayList m_aShortcuts;

  public ContextMenuStrip m_pMenu;

  public CButton m_pAdd;

  public CButton m_pUpdate;

  public Image m_pOfficesStock;

  public Image m_pEmptyImage;

  public Timer m_pTimer;

  /// <summary>
  /// Windows per caller key, filled by get_Instance; no member of this class removes entries, so a
  /// key keeps its window.
  /// </summary>
  public static readonly Dictionary<object, CWndItems> m_pInstances = new Dictionary<object, CWndItems>();

  /// <summary>
  /// Builds the window once per instance: layout, shortcut bar, grid columns, search box, optional
  /// touch keyboard and the search timer; nothing is fetched from the server until OnLoad. Any
  /// exception is reported through CDebug and not rethrown.
  /// </summary>
  public CWndItems()
  {
    try
    {
      Size = new Size(750, 500);
      Text = CTranslator.Translate("WndItems" + "_" + "4BBF1D45", "Artikli");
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
      System.Xml.XmlElement c = COptions.m_pOptions["Options"]["WndItems"];
      // Width and height must both be present for the saved size to apply. Maximized is applied
      // afterwards, so the saved normal size is the one the window returns to on restore.
      if (c != null && c.GetAttribute("iWidth") != "" && c.GetAttribute("iHeight") != "")
      {
        Size = new Size((int)CXml.XmlToObj(typeof(int), c.GetAttribute("iWidth")), (int)CXml.XmlToObj(typeof(int), c.GetAttribute("iHeight")));
      }
      if (c != null && c.GetAttribute("bMaximized") != "" && (bool)CXml.XmlToObj(typeof(bool), c.GetAttribute("bMaximized")))
      {
        WindowState = FormWindowState.Maximized;
      }

      m_pLayout = new CPanel();
      // Rows from top to bottom: the grid taking the remaining height, a 5px gap, the labeled
      // search box, the touch keyboard row hidden until OnLoad decides, and a 30px grey bar for
      // shortcut buttons. Later code finds cells by these ids.
      m_pLayout.Initialize(
        "<table>" +
        "<tr height=\"*\">" +
        "<td id=\"pDataGrid\" width=\"*\"></td>" +
        "</tr>" +
        "<tr height=\"5px\"></tr>" +
        "<tr height=\"30px\">" +
        "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("WndItems" + "_" + "4BD0CD16", "Iskalni niz")) + ":</td>" +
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
      // The right panel flows right to left, so the confirm button sits at the bar's right edge.
      f.FlowDirection = FlowDirection.RightToLeft;
      d["pShortcutsRight"].Controls.Add(f);

      m_aShortcuts = new ArrayList();
      m_aShortcuts.Add(AddShortcutButton(e, Keys.Escape, CTranslator.Translate("WndItems" + "_" + "CANCELLOWER", "prekliči")));
      CButton g = AddShortcutButton(f, Keys.Return, CTranslator.Translate("WndItems" + "_" + "SUBMITLOWER", "potrdi"));
      g.BackColor = ColorTranslator.FromHtml("#16D535");
      g.m_pBorderColor = ColorTranslator.FromHtml("#565656");
      m_aShortcuts.Add(g);

      // The stock column shows m_pOfficesStock; a click on it opens the item's stock (CWndStock).
      // The picture is not in the tree, so a blank one of the same size stands in.
      m_pOfficesStock = new Bitmap(16, 16);
      m_pEmptyImage = new Bitmap(16, 16);

      m_pDataGrid = new CDataGridView();
      m_pDataGrid.AllowUserToAddRows = false;
      m_pDataGrid.AllowUserToDeleteRows = false;
      m_pDataGrid.AllowUserToResizeRows = false;
      m_pDataGrid.ReadOnly = true;
      m_pDataGrid.DoubleClick += OnDoubleClick;
      m_pDataGrid.CellClick += OnCellClick;
      m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
      // The hidden iItem column carries each row's id for OnLoad and OnCellClick; the column order
      // here must match the value order passed to CreateCells in InitializeDataGrid.
      m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iItem", "iItem", typeof(int), null) { Visible = false });
      m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("WndItems" + "_" + "CIPHER", "Šifra"), typeof(string), null) { m_bMarked = true, Width = 100, m_bSortable = true });
      m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndItems" + "_" + "4BBF25C0", "Naziv"), typeof(string), null) { m_bFill = true, m_bSortable = true });
      m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sUnit", CTranslator.Translate("WndItems" + "_" + "UNIT", "Enota"), typeof(string), null) { Width = 60 });
      // Prices are decimals formatted with "N2", for example 12.5 shown as 12.50 with the
      // culture's separators.
      m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iValue", CTranslator.Translate("WndItems" + "_" + "VALUE", "Cena"), typeof(decimal), "N2") { Width = 80 });
      DataGridViewImageColumn h = new DataGridViewImageColumn();
      h.Name = "pOfficesStock";
      h.HeaderText = CTranslator.Translate("WndItems" + "_" + "4BBF25C6", "Zaloga");
      h.Width = 60;
      // A cell without a picture shows the blank m_pEmptyImage instead of the grid's default
      // picture for null.
      h.DefaultCellStyle.NullValue = m_pEmptyImage;
      m_pDataGrid.Columns.Add(h);

      m_pInput = new CTextBox(typeof(string));
      m_pInput.ValueChanged += OnValueChanged;
      m_pLayout["pInput"].Controls.Add(m_pInput);

      // The touch keyboard exists only when the manager holds a keyboard configuration; OnLoad
      // shows its row only in that case.
      if (CManager.Instance.m_pTouchKeyboard != null)
      {
        m_pTouchKeyboard = new CTouchKeyboard(CManager.Instance.m_pTouchKeyboard["TouchKeyboard"]);
        m_pLayout["pTouchKeyboard"].Controls.Add(m_pTouchKeyboard);
      }

      // Typing restarts this timer; the list is asked for once typing pauses (OnTick).
      m_pTimer = new Timer();
      m_pTimer.Interval = 300;
      m_pTimer.Enabled = false;
      m_pTimer.Tick += OnTick;
    }
    catch (Exception a)
    {
      // The report joins the exception message, its stack trace and the current call stack, then
      // goes to each CDebug output, ending with an error message box; the same pattern closes the
      // other methods here.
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

  /// <summary>
  /// Returns the window for pKey, creating it on the first request, so callers using the same key
  /// share one form and its settings while different keys get independent windows.
  /// </summary>
  public static CWndItems get_Instance(object pKey)
  {
    try
    {
      if (!m_pInstances.ContainsKey(pKey))
      {
        m_pInstances[pKey] = new CWndItems();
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
    CWndItems c = m_pInstances[pKey];
    return c;
  }

  /// <summary>
  /// Lazily created shared window, separate from the keyed windows of get_Instance.
  /// </summary>
  public static CWndItems Instance
  {
    get
    {
      try
      {
        if (m_pInstance == null)
        {
          m_pInstance = new CWndItems();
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
      CWndItems c = m_pInstance;
      return c;
    }
  }

  /// <summary>
  /// Hides Form.ShowDialog: a call while the window is already visible returns Abort instead of
  /// showing it again, and an exception also yields Abort. Being new rather than override, it is
  /// skipped by calls made through a Form reference.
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
    return DialogResult.Abort;
  }

  /// <summary>
  /// Confirms only when a row is current; setting DialogResult to OK ends the modal ShowDialog. The
  /// choice is not copied to a field: it stays as the grid's current row, whose hidden iItem cell
  /// holds the id.
  /// </summary>
  public void Submit()
  {
    try
    {
      if (m_pDataGrid.CurrentRow == null)
      {
        CDebug.Show(CTranslator.Translate("WndItems" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
        return;
      }

      this.DialogResult = DialogResult.OK;
    }
    catch (Exception a)
    {
      string b;
      b = a.Message + "(" + a.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(b);
      CDebug.Write(b);
      CDebug.SendMail("Debug report", b);
      CDebug.Show(b, CDebug.Error);
    }
  }

  public void OnLoad(object a, EventArgs b)
  {
    try
    {
      // The keyboard row is shown only when the constructor created a keyboard.
      m_pLayout["pTouchKeyboardContainer"].m_bVisible = m_pTouchKeyboard != null;
      InitializeDataGrid();
      // The item the caller named is the current row when the list shows it.
      if (m_iItem != null)
      {
        // Every row is scanned because the grid is sorted by cipher after loading; the first match
        // becomes current, and with no match the grid keeps its own current cell.
        for (int i = 0; i < m_pDataGrid.Rows.Count; i++)
        {
          if (m_iItem.Equals(m_pDataGrid.Rows[i].Cells["iItem"].Value))
          {
            m_pDataGrid.CurrentCell = m_pDataGrid["sCipher", i];
            break;
          }
        }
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

  /// <summary>
  /// Fills the grid with the items (GetItems in the caller's region and registry language, or the
  /// session's, narrowed by the caller's filters) whose cipher or title contains the search text.
  /// </summary>
  public void InitializeDataGrid()
  {
    try
    {
      // Clearing first means a failed or missing reply leaves the grid empty rather than showing
      // earlier results.
      m_pDataGrid.Rows.Clear();

      // The search text is trimmed and lowercased for a case-insensitive contains test, e.g. " AB
      // " becomes "ab" and matches cipher "XAB1" or title "Tab".
      string c = m_pInput.m_pValue as string;
      if (c != null)
      {
        c = c.Trim().ToLower();
      }

      // The search text is not part of the request: each reload fetches the whole filtered list
      // and narrows it locally.
      CCommunicationDocument d = new CCommunicationDocument();
      d["Packet"].AppendChild(d.CreateElement("GetItems"));
      System.Xml.XmlElement e = d["Packet"]["GetItems"];
      e.SetAttribute("iRegion", CXml.ObjToXml(m_iRegion != null ? m_iRegion : (ValueType)CManager.Region));
      e.SetAttribute("bEmptyRegions", CXml.ObjToXml(true));
      e.SetAttribute("bEmptyLanguages", CXml.ObjToXml(true));
      e.SetAttribute("sLanguage", CXml.ObjToXml(m_sLanguage != null ? m_sLanguage : CManager.RegistryLanguage));
      if (m_bService != null)
      {
        e.SetAttribute("bService", CXml.ObjToXml(m_bService));
      }
      if (m_bSellable != null)
      {
        e.SetAttribute("bSellable", CXml.ObjToXml(m_bSellable));
      }
      if (m_iPartner != null)
      {
        e.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
      }
      if (m_iPriceList != null)
      {
        e.SetAttribute("iPriceList", CXml.ObjToXml(m_iPriceList));
      }
      // A null reply, or one that is not a CCommunicationDocument, ends the reload with the grid
      // empty.
      CCommunicationDocument f = CManager.Send(CManager.m_pSession, d, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
      if (f == null)
      {
        return;
      }

      ArrayList g = new ArrayList();
      for (System.Xml.XmlElement h = f["Packet"].FirstChild as System.Xml.XmlElement; h != null; h = h.NextSibling as System.Xml.XmlElement)
      {
        // Only Packet children named Item become rows; other elements are skipped.
        if (h.Name != "Item")
        {
          continue;
        }
        string sCipher = h.GetAttribute("sCipher");
        string sTitle = h.GetAttribute("sTitle");
        // An empty or missing search text keeps every item; otherwise an item stays when its
        // cipher or its title contains the text.
        if (c != null && c != "" && !sCipher.ToLower().Contains(c) && !sTitle.ToLower().Contains(c))
        {
          continue;
        }
        DataGridViewRow i = new DataGridViewRow();
        // Values follow the column order; an empty iValue gives a null price cell, shown empty,
        // and every row gets the stock picture.
        i.CreateCells(m_pDataGrid, CXml.XmlToObj(typeof(int), h.GetAttribute("iItem")), sCipher, sTitle, h.GetAttribute("sUnit"), h.GetAttribute("iValue") == "" ? null : CXml.XmlToObj(typeof(decimal), h.GetAttribute("iValue")), m_pOfficesStock);
        g.Add(i);
      }
      // Rows are added in one call and then sorted ascending by cipher, so any sort the user chose
      // is replaced on each reload.
      m_pDataGrid.Rows.AddRange((DataGridViewRow[])g.ToArray(typeof(DataGridViewRow)));
      m_pDataGrid.Sort(m_pDataGrid.Columns["sCipher"], System.ComponentModel.ListSortDirection.Ascending);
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
  /// A click on the stock picture of a row shows that item's stock by storage (CWndStock).
  /// </summary>
  public void OnCellClick(object a, DataGridViewCellEventArgs b)
  {
    try
    {
      // Reacts only to data rows of this grid (the header row has index -1) in the stock picture
      // column.
      if (a != m_pDataGrid || b.RowIndex < 0 || b.ColumnIndex != m_pDataGrid.Columns["pOfficesStock"].Index)
      {
        return;
      }
      // The item id and the rows option are set on the shared CWndStock window, which is then
      // shown modally over this one.
      CWndStock.Instance.m_iItem = m_pDataGrid.Rows[b.RowIndex].Cells["iItem"].Value as ValueType;
      CWndStock.Instance.m_bItemsInRows = true;
      CWndStock.Instance.ShowDialog();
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
  /// With KeyPreview this runs before the focused search box or grid sees the key; setting Handled
  /// marks the key as consumed.
  /// </summary>
  public void OnKeyDown(object a, KeyEventArgs b)
  {
    try
    {
      switch (b.KeyCode)
      {
        case Keys.Escape:
          // A Cancel result closes the modal window without Submit's check for a current row.
          DialogResult = DialogResult.Cancel;
          b.Handled = true;
          break;
        case Keys.Return:
          Submit();
          b.Handled = true;
          break;
        case Keys.Up:
        case Keys.Down:
          // The arrows move through the list while the search box keeps the focus.
          if (m_pDataGrid.Rows.Count > 0 && !m_pDataGrid.Focused)
          {
            // Example with 5 rows: no current row gives 0; row 0 with Up gives -1, clamped to 0;
            // row 4 with Down gives 5, clamped to 4. When the grid itself has focus, its own arrow
            // handling is left alone.
            int c = m_pDataGrid.CurrentRow == null ? 0 : m_pDataGrid.CurrentRow.Index + (b.KeyCode == Keys.Up ? -1 : 1);
            c = Math.Max(0, Math.Min(c, m_pDataGrid.Rows.Count - 1));
            m_pDataGrid.CurrentCell = m_pDataGrid["sCipher", c];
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
      // Shown fires after Load, so the progress window is hidden once the first reload has
      // finished and the window is on screen.
      CWndProgress.Hide();
      m_pInput.Focus();
      // The caret goes to the end so typing appends to any text left in the box from an earlier
      // showing.
      m_pInput.SelectionStart = m_pInput.Text.Length;
    }
    catch (Exception c)
    {
      string d;
      d = c.Message + "(" + c.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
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
      if (this.Visible)
      {
        // Turning the timer off and on restarts its 300 ms count: changes at 0, 100 and 200 ms
        // give one tick near 500 ms. Changes made while the window is hidden start nothing.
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
      // Any double-click on the grid confirms its current row through the same check as Return.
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

  public override void OnSubmit(object a, System.EventArgs b)
  {
    try
    {
      // Passes straight to the base handler, adding only the error report.
      base.OnSubmit(a, b);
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

  public void OnTick(object a, EventArgs b)
  {
    try
    {
      // The timer is stopped before the reload, so each burst of changes causes only one reload,
      // also when the reload shows an error.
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

  public void OnClosing(object a, System.ComponentModel.CancelEventArgs b)
  {
    try
    {
      // Clearing the caller's parameters keeps a reused window from carrying filters or a
      // preselection into the next ShowDialog; callers set them again before each showing.
      m_iOffice = null;
      m_iOfficeToRegion = null;
      m_iRegion = null;
      m_sLanguage = null;
      m_iOfficeToLanguage = null;
      m_bService = null;
      m_iItem = null;
      m_bSellable = null;
      m_iPartner = null;
      m_iPriceList = null;
      m_iCashier = null;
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
      // Each resize stores the maximized flag, while width and height are stored only in the
      // normal state, so maximizing keeps the last normal size, e.g. 900x600, for the next
      // construction; the options are saved on every event.
      bool c = WindowState == FormWindowState.Maximized;
      COptions.m_pOptions["Options"]["WndItems"].SetAttribute("bMaximized", CXml.ObjToXml(c));
      if (!c)
      {
        COptions.m_pOptions["Options"]["WndItems"].SetAttribute("iWidth", CXml.ObjToXml(this.Width));
        COptions.m_pOptions["Options"]["WndItems"].SetAttribute("iHeight", CXml.ObjToXml(this.Height));
      }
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

  protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool a)
  {
    // On the finalizer path only the base disposal runs, without ReleaseResources.
    if (!a)
    {
      base.Dispose(false);
      return;
    }
    try
    {
      // The finally block makes base disposal run even if ReleaseResources throws.
      ReleaseResources();
    }
    finally
    {
      base.Dispose(true);
    }
  }
}
