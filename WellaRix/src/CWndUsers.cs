/*
 * Lets the user pick one user from a list loaded from the server, and reports the choice through
 * m_iUser and DialogResult.OK. The window is kept as one shared instance. OnLoad fills the grid
 * from a GetUsers request, filtered by the search box, and then puts the current cell on the row
 * of any m_iUser value set beforehand. Every edit of the search box while the window is visible
 * reloads the grid. Keys drive the dialog: Escape cancels, F1 and F2 open CWndAddUser to add or
 * edit a user and then reload and reselect, Return or a double-click submits, and Up and Down move
 * the current row.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

partial class CWndUsers : CWindow
{
	/// <summary>
	/// Single shared window. The constructor stores the first instance, and Instance creates it on
	/// demand.
	/// </summary>
	public static CWndUsers m_pInstance;
	
	/// <summary>
	/// Read by OnLoad to preselect a row, and written by Submit with the chosen row's iUser cell: a
	/// boxed int, or null when that cell holds no value.
	/// </summary>
	public ValueType m_iUser;
	
	// >>> CONTROLS
	public CPanel m_pLayout;
	public CDataGridView m_pDataGrid;
	public CTextBox m_pInput;
	public CTouchKeyboard m_pTouchKeyboard;
	/// <summary>
	/// Holds the four buttons returned by AddShortcutButton.
	/// </summary>
	public ArrayList m_aShortcuts;
	// <<< CONTROLS

	public CWndUsers()
	{
		try
		{
			// A second construction returns early with no controls built, so callers must use
			// Instance.
			if(m_pInstance != null)
			{
				return;
			}
			// The slot is claimed before any control is built, so Instance returns this object
			// even if a step below throws and the catch only reports it.
			m_pInstance = this;

			Size = new Size(700, 500);
			Text = CTranslator.Translate("WndUsers"+"_"+"4ECAFF9B", "Uporabniki");
			// init properties
			StartPosition = FormStartPosition.CenterScreen;
			FormBorderStyle = FormBorderStyle.Sizable;
			// init events
			Load += OnLoad;
			Shown += OnShown;
			KeyDown += OnKeyDown;
			Resize += OnResize;
			// KeyPreview lets the form's KeyDown see keys before the focused text box or grid
			// does.
			KeyPreview = true;

			// init controls
			m_pLayout = new CPanel();
			// Rows from top to bottom: the grid takes the free height, then a 5px gap, the 30px
			// search row, the touch keyboard row (40%, hidden until OnLoad), and the 30px status
			// row. Controls are later placed into the cells by id through m_pLayout["id"].
			m_pLayout.Initialize(
				"<table>"+
				"<tr height=\"*\">"+
				"<td id=\"pDataGrid\" width=\"*\"></td>"+
				"</tr>"+
				"<tr height=\"5px\"></tr>"+
				"<tr height=\"30px\">"+
				"<td width=\"80px\">"+CXml.Escape(CTranslator.Translate("WndUsers"+"_"+"4BD0CD16", "Iskalni niz"))+":</td>"+
				"<td id=\"pInput\" width=\"120px\"></td>"+
				"</tr>"+
				"<tr height=\"40%\" id=\"pTouchKeyboardContainer\" style=\"display: none\">"+
				"<td width=\"*\" id=\"pTouchKeyboard\"></td>"+
				"</tr>"+
				"<tr height=\"30px\" id=\"pStatus\">"+
				"<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">"+
					"<table bgcolor=\"#808080\">"+
					"<tr height=\"*\">"+
					"<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>"+
					"</tr>"+
					"</table>"+
				"</td>"+
				"</tr>"+
				"</table>");
			Controls.Add(m_pLayout);
			// init shortcuts container
			CPanel pShortcutsContainer = new CPanel();
			pShortcutsContainer.Initialize(
				"<table bgcolor=\"#808080\">"+
				"<tr height=\"*\">"+
				"<td width=\"*\" id=\"pShortcutsLeft\"></td>"+
				"<td width=\"200px\" id=\"pShortcutsRight\"></td>"+
				"</tr>"+
				"</table>");
			// init shortcuts container
			m_pLayout["pShortcuts"].Controls.Add(pShortcutsContainer);
			FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
			pShortcutsLeft.Dock = DockStyle.Fill;
			pShortcutsContainer["pShortcutsLeft"].Controls.Add(pShortcutsLeft);
			FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
			pShortcutsRight.Dock = DockStyle.Fill;
			// Right-to-left flow keeps the confirm button at the right edge.
			pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
			pShortcutsContainer["pShortcutsRight"].Controls.Add(pShortcutsRight);

			// init shortcuts
			m_aShortcuts = new ArrayList();
			// Shortcut order in m_aShortcuts is Escape, F1, F2, Return.
			m_aShortcuts.Add(AddShortcutButton(pShortcutsLeft, Keys.Escape, CTranslator.Translate("WndUsers"+"_"+"CANCELLOWER", "prekliči")));
			var pAddButton = AddShortcutButton(pShortcutsLeft, Keys.F1, CTranslator.Translate("WndUsers"+"_"+"ADDNEWSMALL", "dodaj novega"));
			// The longer labels need 110px to fit.
			pAddButton.Width = 110;
			m_aShortcuts.Add(pAddButton);
			var pUpdateButton = AddShortcutButton(pShortcutsLeft, Keys.F2, CTranslator.Translate("WndUsers"+"_"+"UPDATEDATASMALL", "popravi podatke"));
			pUpdateButton.Width = 110;
			m_aShortcuts.Add(pUpdateButton);
			// Return is the only shortcut placed in the right-hand panel.
			var pSubmitButton = AddShortcutButton(pShortcutsRight, Keys.Return, CTranslator.Translate("WndUsers"+"_"+"SUBMITLOWER", "potrdi"));
			pSubmitButton.BackColor = ColorTranslator.FromHtml("#16D535");
			pSubmitButton.m_pBorderColor = ColorTranslator.FromHtml("#565656");
			m_aShortcuts.Add(pSubmitButton);
			// init member controls
			m_pDataGrid = new CDataGridView();
			m_pDataGrid.Dock = DockStyle.Fill;
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
			// The grid is read-only and its rows change only through InitializeDataGrid, which
			// rebuilds them all.
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += OnDoubleClick;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			// This hidden column keeps the iUser value of each row for code without showing it.
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iUser", "iUser", typeof(int), null) { Visible = false});
			// The sUsername column is the one InitializeDataGrid sorts by and the one whose cell
			// SelectUser and the arrow keys make current.
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sUsername", CTranslator.Translate("WndUsers"+"_"+"4ECAFFB5", "Up. ime"), typeof(string), null) { m_bMarked = true, Width = 100, m_bSortable = true});
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndUsers"+"_"+"4BBF2756", "Naziv"), typeof(string), null) { m_bFill = true, m_bSortable = true});
			
			// The text box is typed to string; InitializeDataGrid reads its m_pValue as the search
			// text, and each change reloads the grid through OnValueChanged.
			m_pInput = new CTextBox(typeof(string));
			m_pInput.ValueChanged += OnValueChanged;
			m_pLayout["pInput"].Controls.Add(m_pInput);

			// The touch keyboard is built only when the manager holds one, and OnLoad tests
			// m_pTouchKeyboard for null to decide whether its row is shown.
			if(CManager.Instance.m_pTouchKeyboard != null)
			{
				m_pTouchKeyboard = new CTouchKeyboard(CManager.Instance.m_pTouchKeyboard["TouchKeyboard"]);
				m_pLayout["pTouchKeyboard"].Controls.Add(m_pTouchKeyboard);
			}
		}
		catch(Exception e)
		{
			// Every handler in this class reports errors the same way: the message, the
			// exception's trace and the current stack are logged, written, mailed and shown. The
			// method then ends normally, so here the constructor returns with only the controls
			// built so far.
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		finally
		{
			;
		}
	}

	~CWndUsers()
	{
		try
		{
			;
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		finally
		{
			;
		}
	}

	public static CWndUsers Instance
	{
		get
		{
			try
			{
				// The first access constructs the window; later accesses return the same object.
				if(m_pInstance == null)
				{
					m_pInstance = new CWndUsers();
				}
			}
			catch(Exception e)
			{
				string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}
			finally
			{
				;
			}
			return m_pInstance;
		}
	}

	public void Submit()
	{
		try
		{
			// check
			if(m_pDataGrid.CurrentRow == null)
			{
				// DialogResult is left unchanged, so the window stays open after the message.
				CDebug.Show(CTranslator.Translate("WndUsers"+"_"+"4ECAFFDC", "Uporabnik ni izbran."), CDebug.Error);
				return;
			}
			// submit
			m_iUser = m_pDataGrid.CurrentRow.Cells["iUser"].Value as ValueType;
			// Setting DialogResult on a modal form closes it, and ShowDialog returns OK to the
			// caller.
			DialogResult = DialogResult.OK;
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		finally
		{
			;
		}
	}

	public void OnLoad(Object a, EventArgs b)
	{
		try
		{
			// The touch keyboard row is shown only when the workstation has one.
			m_pLayout["pTouchKeyboardContainer"].m_bVisible = m_pTouchKeyboard != null;
			// The grid must be filled before SelectUser runs, because SelectUser only searches
			// rows that already exist.
			InitializeDataGrid();
			SelectUser(m_iUser);
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills the grid with the users (GetUsers) whose username or title contains the search text,
	/// ignoring case, sorted by username.
	/// </summary>
	public void InitializeDataGrid()
	{
		try
		{
			m_pDataGrid.Rows.Clear();

			// The search text is trimmed and lower-cased; null or empty means no filter. For
			// example, "  Ana " becomes "ana" and matches the username "ANAK" or the title
			// "Banana".
			string sSearch = m_pInput.m_pValue as string;
			if(sSearch != null)
				sSearch = sSearch.Trim().ToLower();

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetUsers"));
			// When no result comes back the method returns, and the grid stays empty because the
			// rows were already cleared.
			CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if(pResult == null)
				return;

			ArrayList aRows = new ArrayList();
			// Only the direct children of Packet that are User elements become rows.
			for(System.Xml.XmlElement pUser = pResult["Packet"].FirstChild as System.Xml.XmlElement; pUser != null; pUser = pUser.NextSibling as System.Xml.XmlElement)
			{
				if(pUser.Name != "User")
					continue;
				string sUsername = pUser.GetAttribute("sUsername");
				string sTitle = pUser.GetAttribute("sTitle");
				// GetAttribute on an XmlElement gives "" for a missing attribute, so ToLower never
				// meets null here.
				if(sSearch != null && sSearch != "" && !sUsername.ToLower().Contains(sSearch) && !sTitle.ToLower().Contains(sSearch))
					continue;

				DataGridViewRow pRow = new DataGridViewRow();
				// Cells follow the column order: the iUser value parsed as int (null if it does
				// not parse), then the username and the title.
				pRow.CreateCells(m_pDataGrid, CXml.XmlToObj(typeof(int), pUser.GetAttribute("iUser")), sUsername, sTitle);
				aRows.Add(pRow);
			}
			// All rows are added in one call after the loop, rather than one at a time.
			m_pDataGrid.Rows.AddRange((DataGridViewRow[])aRows.ToArray(typeof(DataGridViewRow)));
			// Rows are always shown ascending by username, whatever order the server sent.
			m_pDataGrid.Sort(m_pDataGrid.Columns["sUsername"], ListSortDirection.Ascending);
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Puts the current cell on the row of user iUser, if the grid shows it.
	/// </summary>
	public void SelectUser(ValueType iUser)
	{
		try
		{
			// A null value means there is nothing to preselect, and the current cell stays where
			// the grid put it.
			if(iUser == null)
				return;
			// Equals compares the boxed values, so a match needs a boxed int like the cell's: a
			// boxed 5 of type long would not match the int 5.
			for(int i = 0; i < m_pDataGrid.Rows.Count; i++)
				if(iUser.Equals(m_pDataGrid.Rows[i].Cells["iUser"].Value))
				{
					// The cell is taken from the visible sUsername column because WinForms refuses
					// a cell of the hidden iUser column as the current cell.
					m_pDataGrid.CurrentCell = m_pDataGrid["sUsername", i];
					break;
				}
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void OnKeyDown(Object a, KeyEventArgs b)
	{
		try
		{
			switch(b.KeyCode)
			{
			case Keys.Escape:
				DialogResult = DialogResult.Cancel;
				b.Handled = true;
				break;
			case Keys.F1:
				// A new user is added through the user editor and then chosen in the list.
				CWndAddUser.Instance.m_iUser = null;
				if(CWndAddUser.Instance.ShowDialog() == DialogResult.OK)
				{
					// The search text is cleared so the new user cannot be filtered out of the
					// reloaded list.
					m_pInput.m_pValue = null;
					InitializeDataGrid();
					SelectUser(CWndAddUser.Instance.m_iUser);
				}
				b.Handled = true;
				break;
			case Keys.F2:
				// Editing needs a current row whose iUser cell holds an int.
				if(m_pDataGrid.CurrentRow == null || !(m_pDataGrid.CurrentRow.Cells["iUser"].Value is int))
				{
					CDebug.Show(CTranslator.Translate("WndUsers"+"_"+"4ECAFFDC", "Uporabnik ni izbran."), CDebug.Error);
				}
				else
				{
					// The id is kept in a local variable so the same user can be reselected after
					// the grid is rebuilt.
					ValueType iUser = (int)m_pDataGrid.CurrentRow.Cells["iUser"].Value;
					CWndAddUser.Instance.m_iUser = iUser;
					if(CWndAddUser.Instance.ShowDialog() == DialogResult.OK)
					{
						InitializeDataGrid();
						SelectUser(iUser);
					}
				}
				b.Handled = true;
				break;
			case Keys.Return:
				Submit();
				b.Handled = true;
				break;
			case Keys.Up:
			case Keys.Down:
				// The arrows move through the list while the search box keeps the focus.
				if(m_pDataGrid.Rows.Count > 0 && !m_pDataGrid.Focused)
				{
					// With no current row the first row is chosen. Otherwise the index moves by
					// one and is clamped: row 0 with Up gives -1, which becomes 0, and the last of
					// 3 rows with Down gives 3, which becomes 2.
					int iIndex = m_pDataGrid.CurrentRow == null ? 0 : m_pDataGrid.CurrentRow.Index + (b.KeyCode == Keys.Up ? -1 : 1);
					iIndex = Math.Max(0, Math.Min(iIndex, m_pDataGrid.Rows.Count - 1));
					m_pDataGrid.CurrentCell = m_pDataGrid["sUsername", iIndex];
					// The key is marked handled only when the form moved the row; when the grid
					// has focus it handles the arrows itself.
					b.Handled = true;
				}
				break;
			}
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void OnShown(Object a, EventArgs b)
	{
		try
		{
			// Once the window is on screen the progress window is closed. Focus goes to the search
			// box with the caret at the end, so typing continues any existing search text.
			CWndProgress.Hide();
			m_pInput.Focus();
			m_pInput.SelectionStart = m_pInput.Text.Length;
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		finally
		{
			;
		}
	}

	public void OnValueChanged(Object a, EventArgs b)
	{
		try
		{
			// Text set while the window is hidden does not query the grid.
			if(this.Visible)
			{
				InitializeDataGrid();
			}
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void OnDoubleClick(Object a, EventArgs b)
	{
		try
		{
			// Only a double-click on the grid submits.
			if(a == m_pDataGrid)
			{
				// A double-click confirms the same way Return does, including the check for a
				// selected row.
				Submit();
			}
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void OnResize(Object a, EventArgs b)
	{
		try
		{
			;
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
}
