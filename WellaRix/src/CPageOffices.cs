/*
 * Shows every company's offices in a read-only grid and lets the user add, edit and delete
 * offices, or open the end-of-study window for one of them. A single shared instance builds its
 * grid, context menu and shortcut panel once. InitializePage reloads the rows from the server and
 * restores the current office; Add, Update and Delete each reload through it and then choose the
 * row to make current. F1 and F2 arrive through the window manager's global KeyDown, toolbar and
 * menu clicks through OnSubmit, and double-clicks through OnDoubleClick. The key and submit
 * handlers act only while this page is the selected one.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms.VisualStyles;


//----------------------------------------------------------------------------//
//                                                                            //
//                                  CPageOffices                              //
//                                                                            //
//----------------------------------------------------------------------------//
partial class CPageOffices : CPage
{
  /// <summary>
  /// The one page Instance hands out. The constructor sets it before building any controls, so a
  /// page constructed after it skips all set-up.
  /// </summary>
  public static CPageOffices m_pInstance;
  public CPanel m_pLayout;
  /// <summary>
  /// Columns in this order: iCompany and iOffice (both hidden), then sCompany and sTitle.
  /// InitializePage's CreateCells call and its sort by cell index 2 and 3 rely on this order.
  /// </summary>
  public CDataGridView m_pDataGrid;
  /// <summary>
  /// Holds a single item, named EndOfStudy, which OnSubmit finds by that name.
  /// </summary>
  public ContextMenuStrip m_pMenu;

  public CPageOffices()
  {
    try
    {
      // Only the first construction builds the page; any later one returns at once, with its
      // fields null and no key handler attached.
      if(m_pInstance != null)
      {
        return;
      }

      m_pInstance = this;

      BackColor = Color.White;
      Text = CTranslator.Translate(CT.T("PageOffices") + "_" + "4D3481AD", "Poslovalnice");
      // The handler is attached to the window manager, so it receives keys meant for every page;
      // OnKeyDown filters out the rest.
      CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

      m_pLayout = new CPanel();
      // A one-cell table whose cell, pDataGrid, holds the grid.
      m_pLayout.Initialize(CT.T("<table>") +
                           CT.T("<tr height=\"*\">") +
                           CT.T("<td width=\"*\" id=\"pDataGrid\">") +
                           CT.T("</td>") + 
                           CT.T("</tr>") + 
                           CT.T("</table>"));
      Controls.Add(m_pLayout);

      m_pMenu = new ContextMenuStrip();

      CToolStripMenuItem pItem = new CToolStripMenuItem();
      pItem.Name = "EndOfStudy";
      pItem.Text = CTranslator.Translate(CT.T("PageOffices") + "_" + "4D4BF0D4", "Konec učenja");
      pItem.Submit += new MenuEventHandler(OnSubmit);
      m_pMenu.Items.Add(pItem);

      m_pDataGrid = new CDataGridView();
      m_pDataGrid.AllowUserToAddRows = false;
      m_pDataGrid.AllowUserToDeleteRows = false;
      m_pDataGrid.AllowUserToResizeRows = false;
      // The grid is only changed by InitializePage; offices are edited through CWndAddOffice
      // instead.
      m_pDataGrid.ReadOnly = true;
      m_pDataGrid.ContextMenuStrip = m_pMenu;
      m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
      m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

      CDataGridViewTextBoxColumn pCompanyId = new CDataGridViewTextBoxColumn("iCompany", "iCompany", typeof(int), null);
      pCompanyId.Visible = false;
      m_pDataGrid.Columns.Add(pCompanyId);
      
      CDataGridViewTextBoxColumn pOfficeId = new CDataGridViewTextBoxColumn("iOffice", "iOffice", typeof(int), null);
      pOfficeId.Visible = false;
      m_pDataGrid.Columns.Add(pOfficeId);

      // Index 2 in every row, filled with the company title taken from the GetCompanies reply.
      CDataGridViewTextBoxColumn pCompany = new CDataGridViewTextBoxColumn("sCompany", CTranslator.Translate(CT.T("PageOffices") + "_" + "COMPANY", "Podjetje"), typeof(string), null);
      pCompany.Width = 200;
      m_pDataGrid.Columns.Add(pCompany);
      
      CDataGridViewTextBoxColumn pTitle = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate(CT.T("PageOffices") + "_" + "OFFICE", "Poslovalnica"), typeof(string), null);
      pTitle.Width = 280;
      m_pDataGrid.Columns.Add(pTitle);

      // This strip is not added to the page's own controls; it is stored in m_pShortcutsContainer
      // instead.
      CPanel pPanel = new CPanel();
      pPanel.Initialize(CT.T("<table bgcolor=\"#808080\">") +
                        CT.T("<tr height=\"*\">") +
                        CT.T("<td width=\"*\" id=\"pShortcuts\">") +
                        CT.T("</td>") +
                        CT.T("</tr>") +
                        CT.T("</table>"));
      m_pShortcutsContainer = pPanel;

      FlowLayoutPanel pShortcutsLayout = new FlowLayoutPanel();
      pShortcutsLayout.Dock = DockStyle.Fill;
      pPanel["pShortcuts"].Controls.Add(pShortcutsLayout);

      // Labels for F1 (Add) and F2 (Update), the two keys OnKeyDown acts on.
      CWndManager.Instance.AddShortcutButton(pShortcutsLayout, Keys.F1, CTranslator.Translate(CT.T("PageOffices") + "_" + "ADDLOWER", "dodaj"));
      CWndManager.Instance.AddShortcutButton(pShortcutsLayout, Keys.F2, CTranslator.Translate(CT.T("PageOffices") + "_" + "UPDATELOWER", "popravi"));
    }
    catch(Exception e)
    {
      string s;

      // Every catch in this class builds the same report: the message and the exception's stack,
      // then the current call stack. It is logged, mailed and shown as an error, and the exception
      // goes no further.
      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }

  /// <summary>
  /// Runs only from Dispose(true), before the base disposal.
  /// </summary>
  private void Destroy()
  {
    try
    {

    }
    catch(Exception e)
    {
      string s;

      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }

  // Lastnosti //

  public static CPageOffices Instance
  {
    get
    {
      try
      {
        if(m_pInstance == null)
        {
          // Created on first read; every later read returns the same page.
          m_pInstance = new CPageOffices();
        }
      }
      catch(Exception e)
      {
        string s;

        s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(s);
        CDebug.Write(s);
        CDebug.SendMail("Debug report", s);
        CDebug.Show(s, CDebug.Error);
      }

      return m_pInstance;
    }
  }

  // Dogodki //

  public override void InitializeButtons()
  {
    try
    {
      // The base runs first, then the three toolbar buttons this page serves are shown. They are
      // looked up by the names Add, Delete and Update, the same names OnSubmit compares against. A
      // missing name yields null, and the resulting error is reported by the catch.
      base.InitializeButtons();

      CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
      CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
      CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
    }
    catch(Exception e)
    {
      string s;

      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }
  /// <summary>
  /// Fills the grid with every office the server stores (GetOffices), each with the title of its
  /// company (GetCompanies in the same packet), sorted by company and office title. The office that
  /// was current before the reload stays current when it is still listed.
  /// </summary>
  public override void InitializePage()
  {
    try
    {
      // The office id is read before Rows.Clear, because clearing removes the current row.
      object pCurrent = null;
      if(m_pDataGrid.CurrentRow != null)
      {
        pCurrent = m_pDataGrid.CurrentRow.Cells["iOffice"].Value;
      }

      m_pDataGrid.Rows.Clear();
      CCommunicationDocument pRequest = new CCommunicationDocument();
      // Both requests travel in one packet, so offices and companies come back in one response.
      pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
      pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
      CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
      // Send has already reported a failed request; the grid stays empty.
      if(pResponse == null)
      {
        return;
      }

      System.Collections.Hashtable pCompanies = new System.Collections.Hashtable();
      // The packet is walked twice, companies first, so every office finds its company title
      // whether its element comes before or after the Company element.
      for(System.Xml.XmlElement pElement = pResponse["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement)
      {
        if(pElement.Name == "Company")
        {
          // Keyed by the raw iCompany attribute text, the same text each office looks up, so no
          // number conversion is needed for a match. A later Company element with the same id
          // overwrites the earlier title.
          pCompanies[pElement.GetAttribute("iCompany")] = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string;
        }
      }

      System.Collections.Generic.List<DataGridViewRow> aRows = new System.Collections.Generic.List<DataGridViewRow>();
      for(System.Xml.XmlElement pOffice = pResponse["Packet"].FirstChild as System.Xml.XmlElement; pOffice != null; pOffice = pOffice.NextSibling as System.Xml.XmlElement)
      {
        // Only Office elements make rows; Company elements and any other children are skipped.
        if(pOffice.Name != "Office")
        {
          continue;
        }

        DataGridViewRow pRow = new DataGridViewRow();
        // Values follow the column order: iCompany, iOffice, sCompany, sTitle. An office whose
        // company was not returned gets a null company title.
        pRow.CreateCells(m_pDataGrid,
          CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iCompany")),
          CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice")),
          pCompanies[pOffice.GetAttribute("iCompany")] as string,
          CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string);
        aRows.Add(pRow);
      }
      // Sorted by company title, and by office title within a company.
      aRows.Sort(delegate(DataGridViewRow pA, DataGridViewRow pB)
      {
        // String.Compare puts null before any string, so offices without a company title come
        // first. Example: rows (A, Z), (B, A), (A, B) sort to (A, B), (A, Z), (B, A).
        int iCompare = String.Compare(pA.Cells[2].Value as string, pB.Cells[2].Value as string, StringComparison.CurrentCulture);
        return iCompare != 0 ? iCompare : String.Compare(pA.Cells[3].Value as string, pB.Cells[3].Value as string, StringComparison.CurrentCulture);
      });
      // Added in one call after sorting, rather than row by row.
      m_pDataGrid.Rows.AddRange(aRows.ToArray());

      if(pCurrent != null)
      {
        SelectOffice(pCurrent);
      }
    }
    catch(Exception e)
    {
      string s;

      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }

  /// <summary>
  /// Makes the row of office iOffice current; nothing changes when it is not listed.
  /// </summary>
  public void SelectOffice(object iOffice)
  {
    try
    {
      // Linear search; the first row whose hidden iOffice cell equals the argument is chosen.
      for(int i = 0; i < m_pDataGrid.Rows.Count; i++)
      {
        // Equals on a boxed int matches only another boxed int of the same value, so callers pass
        // a cell value or an id of that same type. A null argument never matches.
        if(iOffice != null && iOffice.Equals(m_pDataGrid.Rows[i].Cells["iOffice"].Value))
        {
          // The current cell goes on the visible sTitle column, because DataGridView refuses an
          // invisible cell as the current one.
          m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", i];
          break;
        }
      }
    }
    catch(Exception e)
    {
      string s;

      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }

  /// <summary>
  /// Adds an office in CWndAddOffice (F1, the Add button). On OK the list is reloaded and the new
  /// office becomes current.
  /// </summary>
  public void Add()
  {
    try
    {
      // The dialog is a reused singleton; a null office opens it in add mode.
      CWndAddOffice.Instance.m_iOffice = null;
      if(CWndAddOffice.Instance.ShowDialog() == DialogResult.OK)
      {
        // The reload comes first, so the new office's row exists before it is selected.
        InitializePage();
        // Uses whatever m_iOffice holds once the dialog closes. If it is still null, nothing is
        // selected and the row restored by InitializePage stays current.
        SelectOffice(CWndAddOffice.Instance.m_iOffice);
      }
    }
    catch(Exception e)
    {
      string s;

      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }

  /// <summary>
  /// Edits the current office in CWndAddOffice (F2, the Update button, double-click).
  /// </summary>
  public new void Update()
  {
    // Declaring this method new hides Control.Update, the redraw. Calls inside this class reach
    // this method, but a call made through a Control reference still redraws instead.
    try
    {
      // With no current row there is nothing to edit, so an error is shown and the dialog is not
      // opened.
      if(m_pDataGrid.CurrentRow == null)
      {
        CDebug.Show(CTranslator.Translate(CT.T("PageOffices") + "_" + "OFFICENOTSELECTED", "Poslovalnica ni izbrana."), CDebug.Error);
        return;
      }

      // The id is kept before the dialog opens, so the same office can be selected again after the
      // reload.
      object iOffice = m_pDataGrid.CurrentRow.Cells["iOffice"].Value;
      // A boxed int is a ValueType, so the dialog receives the id; a null cell would pass null,
      // which opens add mode.
      CWndAddOffice.Instance.m_iOffice = iOffice as ValueType;
      if(CWndAddOffice.Instance.ShowDialog() == DialogResult.OK)
      {
        InitializePage();
        SelectOffice(iOffice);
      }
    }
    catch(Exception e)
    {
      string s;

      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }

  /// <summary>
  /// Deletes the current office (DeleteOffice) after the user confirms it.
  /// </summary>
  public void Delete()
  {
    try
    {
      if(m_pDataGrid.CurrentRow == null)
      {
        CDebug.Show(CTranslator.Translate(CT.T("PageOffices") + "_" + "OFFICENOTSELECTED", "Poslovalnica ni izbrana."), CDebug.Error);
        return;
      }

      // The id is read before the question, so the row the user is asked about is the one deleted.
      object iOffice = m_pDataGrid.CurrentRow.Cells["iOffice"].Value;
      if(CDebug.Question(CTranslator.Translate(CT.T("PageOffices") + "_" + "DELETEQUESTION", "Ali ste prepričani, da želite izbrisati poslovalnico?"), CDebug.Warning, false) == false)
      {
        return;
      }

      CCommunicationDocument pRequest = new CCommunicationDocument();
      pRequest["Packet"].AppendChild(pRequest.CreateElement("DeleteOffice"));
      // CXml.ObjToXml turns the id into the attribute text.
      pRequest["Packet"]["DeleteOffice"].SetAttribute("iOffice", CXml.ObjToXml(iOffice));
      CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
      // On a failed request nothing is reloaded, and the row stays listed and current.
      if(pResponse == null)
      {
        return;
      }

      // The row that now stands where the deleted one was becomes current.
      int iIndex = m_pDataGrid.CurrentRow.Index;
      InitializePage();
      if(m_pDataGrid.Rows.Count > 0)
      {
        // Example with five rows: deleting index 3 leaves four, and the new index 3, the row that
        // followed, becomes current. Deleting index 4, the last row, clamps to index 3. When no
        // rows remain there is no cell to make current.
        m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", Math.Min(iIndex, m_pDataGrid.Rows.Count - 1)];
      }
    }
    catch(Exception e)
    {
      string s;

      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }

  public void OnKeyDown(object a, KeyEventArgs b)
  {
    try
    {
      // Ignores keys already handled by another listener, and any key that arrives while the page
      // has no parent or another page is selected.
      if((b.Handled == true) || (m_pParent == null) || (m_pParent.SelectedPage != this))
      {
        return;
      }

      switch(b.KeyCode)
      {
      case Keys.F1:
      {
        Add();
        // Marked handled so other listeners on the window manager's event skip the key.
        b.Handled = true;
        break;
      }
      case Keys.F2:
      {
        Update();
        b.Handled = true;
        break;
      }
      }
    }
    catch(Exception e)
    {
      string s;

      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }
  public override void OnSubmit(object a, EventArgs b)
  {
    try
    {
      // The toolbar is shared by all pages, so only the selected page reacts to it.
      if((m_pParent == null) || (m_pParent.SelectedPage != this))
      {
        return;
      }

      // Separate ifs compare the sender against each toolbar button and the context menu item;
      // base.OnSubmit always runs afterwards.
      if(a == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
      {
        Add();
      }
      if(a == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
      {
        Delete();
      }
      if(a == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
      {
        Update();
      }
      // End of study: the office of the current row is chosen in the window.
      if(a == m_pMenu.Items["EndOfStudy"] && m_pDataGrid.CurrentRow != null)
      {
        // The boxed ids are passed as they are. m_iCashier is set to null on every opening, so no
        // cashier from an earlier opening carries over.
        CWndEndOfStudy.Instance.m_iCompany = m_pDataGrid.CurrentRow.Cells["iCompany"].Value as ValueType;
        CWndEndOfStudy.Instance.m_iOffice = m_pDataGrid.CurrentRow.Cells["iOffice"].Value as ValueType;
        CWndEndOfStudy.Instance.m_iCashier = null;
        // The window's result is not read, and the grid is not reloaded afterwards.
        CWndEndOfStudy.Instance.ShowDialog();
      }

      base.OnSubmit(a, b);
    }
    catch(Exception e)
    {
      string s;

      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }
  public void OnDoubleClick(object a, EventArgs b)
  {
    try
    {
      // Reacts only to the grid's own double-click. With no current row, Update shows its error.
      if(a == m_pDataGrid)
      {
        Update();
      }
    }
    catch(Exception e)
    {
      string s;

      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }

  // Metode //

  protected override void Dispose(bool b)
  {
    // When called from the finalizer (b false), Destroy is skipped and only the base disposes.
    // When called from Dispose(), Destroy runs first, and the finally makes sure the base still
    // disposes if Destroy throws.
    if(!b)
    {
      base.Dispose(false);
    }
    else
    {
      try
      {
        Destroy();
      }
      finally
      {
        base.Dispose(true);
      }
    }
  }
}
