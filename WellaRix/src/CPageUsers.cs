/*
 * Lists users in a read-only grid filled from a GetUsers request and sorted by username, and adds,
 * edits and deletes them. Adding and editing use the shared CWndAddUser dialog; deleting sends a
 * DeleteUser request. InitializePage first stores the GetCashiers reply in m_pRCashiers, then
 * fills the grid, then calls InitializeScreen, which uses that stored reply to show or hide the
 * Quorion id column. After any change, the grid is rebuilt from the server and the current cell
 * returns to the changed user or a nearby row. F1, F2, the toolbar buttons and a double click lead
 * to Add, Update or Delete.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Management;

partial class CPageUsers : CPage
{
	// INSTANCE DATA
	public static CPageUsers m_pInstance;

	// DYNAMIC DATA
	public CPanel m_pLayout;
	/// <summary>
	/// The columns are iUser (hidden), sUsername, sTitle, iQuorionId and sFursOperatorTaxNumber, in
	/// that order. CreateCells in InitializeDataGrid passes values in exactly this order.
	/// </summary>
	public CDataGridView m_pDataGrid;

	/// <summary>
	/// Holds the GetCashiers reply from the latest InitializePage, and is null before that or when
	/// the request gave no document. Only InitializeScreen reads it.
	/// </summary>
	public CCommunicationDocument m_pRCashiers;

	// CONSTRUCTORS
	public CPageUsers()
	{
		try
		{
			// Only the first construction builds the page. A later one returns with no controls,
			// so the page is reached through Instance.
			if (m_pInstance != null)
			{
				return;
			}

			m_pInstance = this;
			BackColor = Color.White;
			Text = CTranslator.Translate("PageUsers" + "_" + "4D3481C1", "Uporabniki");

			// initialize wnd manager events
			CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);


			// Layout
			m_pLayout = new CPanel();
			m_pLayout.Initialize("<table>" +
								 "<tr height=\"*\">" +
								 "<td width=\"*\" id=\"pDataGrid\"></td>" +
								 "</tr>" +
								 "</table>");
			Controls.Add(m_pLayout);

			// DataGrid
			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			// iUser
			{
				CDataGridViewTextBoxColumn cColumn = new CDataGridViewTextBoxColumn("iUser",
																					"iUser",
																					 typeof(System.Int32),
																					 null);
				cColumn.Visible = false;
				m_pDataGrid.Columns.Add(cColumn);
			}

			// sUsername
			{
				CDataGridViewTextBoxColumn cColumn = new CDataGridViewTextBoxColumn("sUsername",
																					CTranslator.Translate("PageUsers" + "_" + "USERNAME", "Uporabniško ime"),
																					typeof(System.String),
																					null);
				// Among the columns, only sUsername gets m_bMarked. sUsername, sTitle and the tax
				// number column get m_bSortable, while the id and Quorion id columns do not.
				cColumn.m_bMarked = true;
				cColumn.m_bSortable = true;
				cColumn.Width = 120;
				m_pDataGrid.Columns.Add(cColumn);
			}

			// sTitle
			{
				CDataGridViewTextBoxColumn cColumn = new CDataGridViewTextBoxColumn("sTitle",
																					CTranslator.Translate("PageUsers" + "_" + "4BBF262F", "Naziv"),
																					 typeof(System.String),
																					 null);
				cColumn.Width = 180;
				cColumn.m_bSortable = true;
				m_pDataGrid.Columns.Add(cColumn);
			}

			// iQuorionId
			{
				// InitializeScreen decides on every page load whether this column is visible.
				CDataGridViewTextBoxColumn cColumn = new CDataGridViewTextBoxColumn("iQuorionId",
																					CTranslator.Translate("PageUsers" + "_" + "530F2CC1", "Id na Quorion blagajni"),
																					typeof(System.Int32),
																					null);
				cColumn.Width = 100;
				m_pDataGrid.Columns.Add(cColumn);
			}

			// sFursOperatorTaxNumber
			{
				CDataGridViewTextBoxColumn cColumn = new CDataGridViewTextBoxColumn("sFursOperatorTaxNumber",
																					CTranslator.Translate("PageUsers" + "_" + "566ED3B8", "Davčna številka"),
																					typeof(System.String),
																					null);
				cColumn.Width = 160;
				cColumn.m_bSortable = true;
				m_pDataGrid.Columns.Add(cColumn);
			}

			// shortcuts
			{
				CPanel pContainer = new CPanel();
				pContainer.Initialize("<table bgcolor=\"#808080\">" +
									  "<tr height=\"*\">" +
									  "<td width=\"*\" id=\"pShortcuts\"></td>" +
									  "</tr>" +
									  "</table>");
				// The shortcut strip goes to m_pShortcutsContainer and not into this page's
				// controls. It labels the F1 and F2 keys that OnKeyDown handles.
				m_pShortcutsContainer = pContainer;
				FlowLayoutPanel pShortcutsPanel = new FlowLayoutPanel();
				pShortcutsPanel.Dock = DockStyle.Fill;
				pContainer["pShortcuts"].Controls.Add(pShortcutsPanel);
                // F1 -> dodaj
                CWndManager.Instance.AddShortcutButton(pShortcutsPanel, Keys.F1, CTranslator.Translate("PageUsers" + "_" + "ADDLOWER", "dodaj"));
                // F2 -> popravi
                CWndManager.Instance.AddShortcutButton(pShortcutsPanel, Keys.F2, CTranslator.Translate("PageUsers" + "_" + "UPDATELOWER", "popravi"));
			}
		}
		catch (Exception exc)
		{
			string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sExtraInfo);
			CDebug.Write(sExtraInfo);
			CDebug.SendMail("Debug report", sExtraInfo);
			CDebug.Show(sExtraInfo, CDebug.Error);
		}
	}

    // PROPERTIES
    public static CPageUsers Instance
    {
        // Creates the page on the first read; later reads return the same object.
        get
        {
            try
            {
                if (m_pInstance == null)
                    m_pInstance = new CPageUsers();
            }
            catch (Exception exc)
            {
                string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(sExtraInfo);
                CDebug.Write(sExtraInfo);
                CDebug.SendMail("Debug report", sExtraInfo);
                CDebug.Show(sExtraInfo, CDebug.Error);
            }
            return m_pInstance;
        }
    }

	// METHODS
	public override void InitializeButtons()
	{
		try
		{
			// The base buttons are set up first. The three named buttons shown here are the same
			// controls OnSubmit compares its sender against.
			base.InitializeButtons();
			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
		}
		catch (Exception exc)
		{
			string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sExtraInfo);
			CDebug.Write(sExtraInfo);
			CDebug.SendMail("Debug report", sExtraInfo);
			CDebug.Show(sExtraInfo, CDebug.Error);
		}
	}

	public void InitializeScreen()
	{
		try
		{
			bool fQuorionCashier = false;
			// HaveModule is asked about TS_ExportCashiers_Quorion in the stored cashiers reply, so
			// this must run after InitializePage has made that request.
			if (CCommon.HaveModule("TS_ExportCashiers_Quorion", m_pRCashiers))
			{
				fQuorionCashier = true;
			}

			// Visibility is assigned on every call, so a column shown on an earlier load is hidden
			// again once the module is no longer reported.
			m_pDataGrid.Columns["iQuorionId"].Visible = fQuorionCashier;
		}
		catch (Exception exc)
		{
			string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sExtraInfo);
			CDebug.Write(sExtraInfo);
			CDebug.SendMail("Debug report", sExtraInfo);
			CDebug.Show(sExtraInfo, CDebug.Error);
		}
	}

	// EVENTS
	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			// The handler sits on the window manager's KeyDown. It acts only for the selected page
			// and only on keys not yet handled.
			if (e.Handled || m_pParent == null || m_pParent.SelectedPage != this)
				return;

			switch (e.KeyCode)
			{
				case Keys.F1: // dodaj
					Add();
					e.Handled = true;
					break;
				case Keys.F2: // popravi
					Update();
					e.Handled = true;
					break;
			}
		}
		catch (Exception exc)
		{
			string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sExtraInfo);
			CDebug.Write(sExtraInfo);
			CDebug.SendMail("Debug report", sExtraInfo);
			CDebug.Show(sExtraInfo, CDebug.Error);
		}
	}

	public override void OnSubmit(object sender, EventArgs e)
	{
		try
		{
			if (m_pParent == null || m_pParent.SelectedPage != this)
				return;

			// Senders are compared by reference with the named toolbar buttons, and base.OnSubmit
			// runs afterwards for every sender.
			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
				Add();
			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
				Delete();
			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
				Update();

			base.OnSubmit(sender, e);
		}
		catch (Exception exc)
		{
			string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sExtraInfo);
			CDebug.Write(sExtraInfo);
			CDebug.SendMail("Debug report", sExtraInfo);
			CDebug.Show(sExtraInfo, CDebug.Error);
		}
	}

	public void OnDoubleClick(object sender, EventArgs e)
	{
		try
		{
			// Only the grid's double click opens the edit dialog, with no selected-page check.
			if (sender == m_pDataGrid)
				Update();
		}
		catch (Exception exc)
		{
			string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sExtraInfo);
			CDebug.Write(sExtraInfo);
			CDebug.SendMail("Debug report", sExtraInfo);
			CDebug.Show(sExtraInfo, CDebug.Error);
		}
	}

	public override void InitializePage()
	{
		try
		{
			// The cashiers decide whether the Quorion id column is shown.
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCashiers"));
			// The reply is not checked here. A failed request leaves m_pRCashiers null, and the
			// grid is still loaded.
			m_pRCashiers = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

			// The grid is filled before InitializeScreen, which only changes column visibility on
			// the grid already built.
			InitializeDataGrid();
			InitializeScreen();
		}
		catch (Exception exc)
		{
			string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sExtraInfo);
			CDebug.Write(sExtraInfo);
			CDebug.SendMail("Debug report", sExtraInfo);
			CDebug.Show(sExtraInfo, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills the grid with every user the service stores (GetUsers), sorted by username.
	/// </summary>
	public void InitializeDataGrid()
	{
		try
		{
			// Rows are cleared first, so if the request fails, the grid is left empty rather than
			// holding stale users.
			m_pDataGrid.Rows.Clear();

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetUsers"));
			CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// Send has already reported a failed request; the grid stays empty.
			if (pResult == null)
				return;

			System.Collections.Generic.List<DataGridViewRow> aRows = new System.Collections.Generic.List<DataGridViewRow>();
			// Only direct children of Packet named User become rows, and the walk stops at the
			// first sibling that is not an element.
			for (System.Xml.XmlElement pUser = pResult["Packet"].FirstChild as System.Xml.XmlElement; pUser != null; pUser = pUser.NextSibling as System.Xml.XmlElement)
			{
				if (pUser.Name != "User")
					continue;

				DataGridViewRow pRow = new DataGridViewRow();
				// Every value is read with GetAttribute, which returns an empty string rather than
				// null for a missing attribute. So no missing attribute causes a null reference
				// here; the cell gets whatever XmlToObj makes of the empty string.
				pRow.CreateCells(m_pDataGrid,
					CXml.XmlToObj(typeof(int), pUser.GetAttribute("iUser")),
					CXml.XmlToObj(typeof(string), pUser.GetAttribute("sUsername")) as string,
					CXml.XmlToObj(typeof(string), pUser.GetAttribute("sTitle")) as string,
					CXml.XmlToObj(typeof(int), pUser.GetAttribute("iQuorionId")),
					CXml.XmlToObj(typeof(string), pUser.GetAttribute("sFursOperatorTaxNumber")) as string);
				aRows.Add(pRow);
			}

			m_pDataGrid.Rows.AddRange(aRows.ToArray());
			// Rows are added in one AddRange and then sorted by username, whatever order the
			// server sent.
			m_pDataGrid.Sort(m_pDataGrid.Columns["sUsername"], System.ComponentModel.ListSortDirection.Ascending);
		}
		catch (Exception exc)
		{
			string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sExtraInfo);
			CDebug.Write(sExtraInfo);
			CDebug.SendMail("Debug report", sExtraInfo);
			CDebug.Show(sExtraInfo, CDebug.Error);
		}
	}

	/// <summary>
	/// Puts the current cell on the row of user iUser, if the grid has it.
	/// </summary>
	public void SelectUser(ValueType iUser)
	{
		try
		{
			// Equals needs both the same type and the same number: a boxed int 7 matches a cell
			// holding int 7, while a boxed long 7 does not.
			if (iUser == null)
				return;
			for (int i = 0; i < m_pDataGrid.Rows.Count; i++)
				if (iUser.Equals(m_pDataGrid.Rows[i].Cells["iUser"].Value))
				{
					// The visible sUsername cell is used because WinForms does not allow the
					// hidden iUser cell to become the current cell.
					m_pDataGrid.CurrentCell = m_pDataGrid["sUsername", i];
					break;
				}
		}
		catch (Exception exc)
		{
			string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sExtraInfo);
			CDebug.Write(sExtraInfo);
			CDebug.SendMail("Debug report", sExtraInfo);
			CDebug.Show(sExtraInfo, CDebug.Error);
		}
	}

	public void Add()
	{
		try
		{
			// A null id opens CWndAddUser for a new user; after saving it holds the new user's id.
			CWndAddUser.Instance.m_iUser = null;
			// Cancel, or closing the dialog, leaves the grid unchanged.
			if (CWndAddUser.Instance.ShowDialog() == DialogResult.OK)
			{
				InitializeDataGrid();
				// The reload comes first, so the new user's row exists when SelectUser searches
				// for the id the dialog kept.
				SelectUser(CWndAddUser.Instance.m_iUser);
			}
		}
		catch (Exception exc)
		{
			string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sExtraInfo);
			CDebug.Write(sExtraInfo);
			CDebug.SendMail("Debug report", sExtraInfo);
			CDebug.Show(sExtraInfo, CDebug.Error);
		}
	}

	/// <summary>
	/// The new modifier hides an inherited Update. Calls through a CPageUsers reference reach this
	/// method, while calls through a base type reference reach the inherited one.
	/// </summary>
	public new void Update()
	{
		try
		{
			if (m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageUsers" + "_" + "4ECAFFDC", "Uporabnik ni izbran."), CDebug.Error);
				return;
			}
			ValueType iUser = m_pDataGrid.CurrentRow.Cells["iUser"].Value as ValueType;
			// A current row whose id cell is empty is treated as no selection, so the dialog is
			// never opened in add mode from here.
			if (iUser == null)
			{
				CDebug.Show(CTranslator.Translate("PageUsers" + "_" + "4ECAFFDC", "Uporabnik ni izbran."), CDebug.Error);
				return;
			}

			// A set id opens the dialog in edit mode for that user.
			CWndAddUser.Instance.m_iUser = iUser;
			if (CWndAddUser.Instance.ShowDialog() == DialogResult.OK)
			{
				InitializeDataGrid();
				// The id kept before the dialog finds the edited user again after every row has
				// been replaced.
				SelectUser(iUser);
			}
		}
		catch (Exception exc)
		{
			string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sExtraInfo);
			CDebug.Write(sExtraInfo);
			CDebug.SendMail("Debug report", sExtraInfo);
			CDebug.Show(sExtraInfo, CDebug.Error);
		}
	}

	public void Delete()
	{
		try
		{
			if (m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageUsers" + "_" + "4ECAFFDC", "Uporabnik ni izbran."), CDebug.Error);
				return;
			}
			ValueType iUser = m_pDataGrid.CurrentRow.Cells["iUser"].Value as ValueType;
			// A row without an id gets the same message as no row at all, before any question is
			// asked.
			if (iUser == null)
			{
				CDebug.Show(CTranslator.Translate("PageUsers" + "_" + "4ECAFFDC", "Uporabnik ni izbran."), CDebug.Error);
				return;
			}

			// A false answer ends here, before any request is sent.
			if (CDebug.Question(CTranslator.Translate("PageUsers" + "_" + "DELETEQUESTION", "Ali ste prepričani, da želite izbrisati uporabnika?"), CDebug.Warning, false) == false)
				return;

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("DeleteUser"));
			// The request is a Packet with one DeleteUser element carrying the selected user's id
			// as iUser.
			pRequest["Packet"]["DeleteUser"].SetAttribute("iUser", CXml.ObjToXml(iUser));
			CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// When the request gives no document, the grid and its selection are left as they
			// were.
			if (pResult == null)
				return;

			int iIndex = m_pDataGrid.CurrentRow.Index;
			// The row index is read before this call, because the reload clears every row.
			InitializeDataGrid();
			// Example: with four rows and the second deleted, iIndex is 1, and the old third row
			// becomes current. Deleting the fourth gives iIndex 3, clamped to 2.
			if (m_pDataGrid.Rows.Count > 0)
				m_pDataGrid.CurrentCell = m_pDataGrid["sUsername", Math.Min(iIndex, m_pDataGrid.Rows.Count - 1)];
		}
		catch (Exception exc)
		{
			string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sExtraInfo);
			CDebug.Write(sExtraInfo);
			CDebug.SendMail("Debug report", sExtraInfo);
			CDebug.Show(sExtraInfo, CDebug.Error);
		}
	}

	// DESTRUCTORS
	protected override void Dispose(bool bDisposing)
	{
		// Both branches only pass the flag on to the base Dispose.
		if (bDisposing)
		{
			try
			{
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
			base.Dispose(false);
	}
}
