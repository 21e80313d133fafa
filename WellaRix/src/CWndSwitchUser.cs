/*
 * Runs a modal dialog for choosing which session to work as. The first construction stores itself
 * as the shared instance and builds a layout with a touch grid of session keys, a password-style
 * cipher box and a login button. OnLoad arranges the window by the m_bCipherOnly and m_bAllowClose
 * flags a caller sets beforehand, then InitializeSessions fills the grid from
 * CManager.m_pSessions. A session is chosen by touching its key, pressing Enter on the highlighted
 * key or typing a matching cipher, each ending in Submit, which stores m_pSession and sets
 * DialogResult. OnClosing resets the flags, so each showing needs them set again.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

class CWndSwitchUser : CWindow
{
	public static CWndSwitchUser m_pInstance = null;

	/// <summary>
	/// Caller-set options read by OnLoad, OnKeyDown, OnClosing and the login button; OnClosing
	/// restores them to false, false and true.
	/// </summary>
	public bool m_bAllowClose;
	public bool m_bCipherOnly;
	public bool m_bSwitchUser;
	/// <summary>
	/// The session chosen by Submit; OnLoad clears it on every showing so an earlier choice does
	/// not carry over.
	/// </summary>
	public TSession m_pSession = null;

	public CPanel m_pLayout;
	public CTouchScreen m_pSessions;

	/// <summary>
	/// Grid position of the highlighted key, or -1 when nothing is highlighted.
	/// </summary>
	public int m_iSelectedRow;
	public int m_iSelectedColumn;

	public CTextBox m_pCipher;

	public CTouchKeyboard m_pTouchKeypad;

	public CButton m_pLogin;

	/// <summary>
	/// Key type the grid is built with, carrying the session it stands for; Clear drops that link
	/// so an emptied key no longer submits a former session.
	/// </summary>
	public class CSessionKey : CTouchScreen.CKey
	{
		public TSession m_pSession = null;

		public override void Clear()
		{
			try
			{
				base.Clear();
				m_pSession = null;
			}
			catch (Exception ex) 
			{
				string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

				CDebug.Debug(sMessage); 

				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}
	}

	public CWndSwitchUser()
	{
		bool bConstructed = false;
		try
		{
			// Only the first construction builds the window; a later one returns at once, leaving
			// its own controls unbuilt and the stored instance unchanged.
			if (m_pInstance != null)
			{
				bConstructed = true; 
				return;
			}

			m_pInstance = this;

			base.Text = CTranslator.Translate("WndSwitchUser" + "_" + "4D074F07", "Izberite uporabnika");

			// KeyPreview lets OnKeyDown see Enter and Escape before the focused cipher box does.
			base.KeyPreview = true;
			base.BackColor = Color.White;

			base.StartPosition = FormStartPosition.CenterScreen;

			base.MinimizeBox = false;
			base.MaximizeBox = false;
			base.ControlBox = false;
			
			m_bAllowClose = false;
			m_bCipherOnly = false;
			m_bSwitchUser = true;
			
			base.KeyDown += new KeyEventHandler(OnKeyDown);
			base.Load += new EventHandler(OnLoad);
			base.Shown += new EventHandler(OnShown);
			base.Closing += new CancelEventHandler(OnClosing);

			m_pLayout = new CPanel();
			// Both container rows start hidden and OnLoad shows one of them; the ids are how the
			// code below and OnLoad reach each cell.
			m_pLayout.Initialize("<table>" +
				"<tr height=\"*\" id=\"pSessionsContainer\" style=\"display: none\">" +
					"<td width=\"*\" id=\"pSessions\"></td>" +
				"</tr>" +
				"<tr height=\"*\" id=\"pTouchKeypadContainer\" style=\"display: none\">" +
					"<td width=\"*\" id=\"pTouchKeypad\"></td>" +
				"</tr>" +
				"<tr height=\"2px\">" +
					"<td width=\"*\"></td>" +
				"</tr>" +
				"<tr height=\"26px\">" +
					"<td width=\"100px\" valign=\"middle\">Šifra uporabnika</td>" +
					"<td width=\"60px\" id=\"pCipher\"></td>" +
					"<td width=\"2px\"></td>" +
					"<td width=\"60px\" id=\"pLogin\"></td>" +
				"</tr>" +
				"<tr height=\"2px\">" +
					"<td width=\"*\"></td>" +
				"</tr>" +
			"</table>");
			base.Controls.Add(m_pLayout);

			// The grid is created with CSessionKey as its key type, which the casts in OnSubmit
			// and OnKeyDown rely on.
			m_pSessions = new CTouchScreen(0, 0, typeof(CSessionKey));
			m_pSessions.MouseDown += new CTouchScreen.TouchEventHandler(OnSubmit);
			m_pLayout["pSessions"].Controls.Add(m_pSessions);

			m_pCipher = new CTextBox(typeof(string));
			m_pCipher.PasswordChar = '•';
			// Input is lowercased as typed, in line with the case-insensitive compare in
			// OnValueChanged.
			m_pCipher.CharacterCasing = CharacterCasing.Lower;
			m_pCipher.Font = new Font("Arial", 16, FontStyle.Bold, GraphicsUnit.Pixel); 
			m_pCipher.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["pCipher"].Controls.Add(m_pCipher);

			m_pLogin = new CButton();
			m_pLogin.Text = CTranslator.Translate("WndSwitchUser" + "_" + "4EDF6403", "Prijava");
			m_pLayout["pLogin"].Controls.Add(m_pLogin);

			m_pLogin.Submit += new EventHandler(OnSubmit);
			m_pLogin.m_bSelectable = false;
			m_pLogin.BackColor = ColorTranslator.FromHtml("#FFE589");
			m_pLogin.Font = new Font("Arial", 11, FontStyle.Regular, GraphicsUnit.Pixel); 
			m_pLogin.m_pBorderColor = ColorTranslator.FromHtml("#565656");

			// The keypad is built only when the manager holds keypad data, so m_pTouchKeypad can
			// stay null.
			if (CManager.Instance.m_pTouchKeypad != null)
			{
				m_pTouchKeypad = new CTouchKeyboard(CManager.Instance.m_pTouchKeypad["TouchKeypad"]);
				m_pLayout["pTouchKeypad"].Controls.Add(m_pTouchKeypad);
			}

			bConstructed = true; 
		}
		catch (Exception ex)
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);

			bConstructed = true; 
		}
		finally
		{
			// Disposes only when bConstructed was never set; both the early return and the catch
			// set it.
			if (!(bConstructed))
			{
				base.Dispose(true); 
			}
		}
	}

	public static CWndSwitchUser Instance
	{
		get
		{
			try
			{
				// The constructor already stores itself in m_pInstance, so this assignment writes
				// the same object.
				if (m_pInstance == null)
				{
					m_pInstance = new CWndSwitchUser();
				}
			}
			catch (Exception ex)
			{
				string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

				CDebug.Debug(sMessage); 

				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}

			return m_pInstance; 
		}
	}

	public void InitializeSessions()
	{
		int i;

		ArrayList aoSessions = new ArrayList(); 

		try
		{
			CManager pManager = CManager.Instance;

			foreach (System.Collections.Generic.KeyValuePair<string, TSession> oKeyValue in CManager.m_pSessions)
			{
				TSession pSession = oKeyValue.Value;

				Hashtable pHashItem = new Hashtable();
				pHashItem["sTitle"] = pSession.m_sTitle;
				pHashItem["pSession"] = pSession;

				aoSessions.Add(pHashItem);
			}

			// Sessions are sorted by title before being placed row by row.
			CHashtableComparer pComparer = new CHashtableComparer();
			pComparer.m_aColumns.Add(new CComparer.Column("sTitle", CComparer.Default));
			aoSessions.Sort(pComparer);

			const int COLUMNS = 6;
			const int ROWS = 4;

			int k;
			k = COLUMNS;
			// Rows are the session count divided by six, rounded up and capped at four: 14
			// sessions give 2 remainder 2, so 3 rows; 30 give 5, cut to 4, and sessions from index
			// 24 on are skipped below and get no key.
			int iRows = aoSessions.Count / COLUMNS;
			if (aoSessions.Count % COLUMNS != 0) { iRows++; }
			if (iRows > ROWS) { iRows = ROWS; }

			m_pSessions.m_iRows = iRows;
			m_pSessions.m_iColumns = k;
			m_pSessions.Clear();

			int iSelectedRow = 0;
			int iSelectedColumn = 0;
			for (i = 0; i < aoSessions.Count; i++)
			{
				Hashtable pHashItem = aoSessions[i] as Hashtable; 
				TSession pSession = pHashItem["pSession"] as TSession;

				// Index i maps row-major: i = 8 lands on row 1, column 2.
				int y = i / COLUMNS; int x = i % COLUMNS;

				if (y > ROWS - 1) { continue; }
				if (x > COLUMNS - 1) { continue; }

				CSessionKey pKey = m_pSessions.Keys(y, x) as CSessionKey;
				pKey.Text = pSession.m_sTitle;
				pKey.m_pSession = pSession;

				CManager pManagerTemp = CManager.Instance;
				// The active session's key becomes the highlighted one; if none matches, the
				// top-left key is used.
				if (CManager.m_pSession == pSession)
				{
					iSelectedRow = y;
					iSelectedColumn = x; 
				}
			}

			m_pSessions.ReDraw();

			// Resetting to -1 keeps SelectKey from returning early when the new position equals
			// the old one, so the highlight is reapplied after the grid is refilled.
			m_iSelectedRow = -1;
			m_iSelectedColumn = -1; 

			SelectKey(iSelectedRow, iSelectedColumn);
		}
		catch (Exception ex) 
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void SelectKey(int iRow, int iColumn)
	{
		try
		{
			// Out-of-range positions are clamped: with 6 columns, column 7 becomes 5 and -1
			// becomes 0, so an arrow press at an edge lands on the current key and returns without
			// change.
			if (iColumn < 0) { iColumn = 0; }
			if (iColumn > m_pSessions.m_iColumns - 1) { iColumn = m_pSessions.m_iColumns - 1; }

			if (iRow < 0) { iRow = 0; }
			if (iRow > m_pSessions.m_iRows - 1) { iRow = m_pSessions.m_iRows - 1; }

			if (m_iSelectedRow == iRow && m_iSelectedColumn == iColumn) { return; }

			UnselectCurrentKey();

			CTouchScreen.CKey pKey = m_pSessions.Keys(iRow, iColumn); 

			pKey.m_bInsideBorder = true;
			pKey.m_iInsideBorderPadding = 1;
			pKey.m_iInsideBorderSize = 3;
			pKey.m_pInsideBorderColor = ColorTranslator.FromHtml("#404040");
			pKey.m_pInsideBorderDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

			m_iSelectedRow = iRow;
			m_iSelectedColumn = iColumn; 
		}
		catch (Exception ex) 
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void UnselectCurrentKey()
	{
		try
		{
			// Also checks against the current grid size, since InitializeSessions can shrink the
			// grid after a key was highlighted.
			if (m_iSelectedRow != -1 && m_iSelectedColumn != -1 && 
				m_iSelectedRow < m_pSessions.m_iRows && m_iSelectedColumn < m_pSessions.m_iColumns)
			{
				CTouchScreen.CKey pKey = m_pSessions.Keys(m_iSelectedRow, m_iSelectedColumn); 
				pKey.m_bInsideBorder = false;
			}
		}
		catch (Exception ex) 
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}

	}

	public void Submit(TSession pSession)
	{
		try
		{
			m_pSession = pSession;

			UnselectCurrentKey();

			// Setting DialogResult on a modally shown form closes it; OnClosing then finds
			// m_pSession set and lets it close.
			base.DialogResult = DialogResult.OK;
		}
		catch (Exception ex) 
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnSubmit(object sender, CTouchScreen.TouchEventArgs pTouchEventArgs)
	{
		try
		{
			if (sender == m_pSessions) 
			{
				CSessionKey pKey = pTouchEventArgs.m_pKey as CSessionKey; 
				// Keys not filled by InitializeSessions carry no session and are ignored.
				if (pKey.m_pSession == null) { return; }

				Submit(pKey.m_pSession); 
			}
		}
		catch (Exception ex) 
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public override void OnSubmit(object sender, EventArgs pEventArgs)
	{
		try
		{
			if (sender == m_pLogin)
			{
				// After a successful login the grid is rebuilt from CManager.m_pSessions and the
				// window recentred.
				if (CWndManager.Instance.Login(false, m_bSwitchUser))
				{
					InitializeSessions();
					CenterToScreen();
				}
			}
		}
		catch (Exception ex) 
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnKeyDown(object sender, KeyEventArgs pKeyEventArgs)
	{
		try
		{
			switch (pKeyEventArgs.KeyCode)
			{
				case Keys.Return:
				{
					// In cipher-only mode Enter is left unhandled here.
					if (m_bCipherOnly == false)
					{
						if (m_iSelectedColumn == -1 || m_iSelectedRow == -1) { pKeyEventArgs.Handled = true; return; }

						CSessionKey pKey = m_pSessions.Keys(m_iSelectedRow, m_iSelectedColumn) as CSessionKey; 
						if (pKey.m_pSession == null) { pKeyEventArgs.Handled = true; return; }
						
						Submit(pKey.m_pSession);

						pKeyEventArgs.Handled = true; 
					}
					break; 
				}
				case Keys.Escape:
				{
					// Escape always counts as handled but only aborts the dialog when closing is
					// allowed.
					if (m_bAllowClose)
					{
						DialogResult = DialogResult.Abort;
					}

					pKeyEventArgs.Handled = true; 
					break;
				}
			}
		}
		catch (Exception ex) 
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	
	public void OnLoad(object sender, EventArgs pEventArgs)
	{
		try
		{
			// Cipher-only mode shows the touch keypad in a small square window; otherwise the
			// session grid is shown in a wide strip.
			if (m_bCipherOnly)
			{
				base.Size = new System.Drawing.Size(300, 300);

				m_pLayout["pSessionsContainer"].m_bVisible = false;
				m_pLayout["pTouchKeypadContainer"].m_bVisible = true;
			}
			else
			{
				base.Size = new System.Drawing.Size(760, 190);

				m_pLayout["pSessionsContainer"].m_bVisible = true;
				m_pLayout["pTouchKeypadContainer"].m_bVisible = false;
			}

			if (m_bAllowClose)
			{
				ControlBox = true;
			}
			else
			{
				ControlBox = false;
			}

			// Clears any earlier choice and typed cipher before each showing.
			m_pSession = null;
			m_pCipher.m_pValue = null;

			InitializeSessions();
			CenterToScreen();
		}
		catch (Exception ex) 
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnShown(object sender, EventArgs pEventArgs)
	{
		try
		{
			// Focus goes to the cipher box so typing starts there.
			m_pCipher.Focus();
		}
		catch (Exception ex) 
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected override bool ProcessCmdKey(ref Message pMessage, Keys pKeyData)
	{
		try
		{
			// pKeyData includes modifier keys, so only plain arrow presses match; returning true
			// keeps them from reaching the cipher box, and any other key or an exception falls
			// through to the base handling.
			switch ((pKeyData)) 
			{
				case Keys.Left:
				{
					// Move left 
					SelectKey(m_iSelectedRow, m_iSelectedColumn - 1);
					return true;
				}
				case Keys.Right:
				{
					// Move right
					SelectKey(m_iSelectedRow, m_iSelectedColumn + 1);
					return true;
				}
				case Keys.Up:
				{
					// Move up 
					SelectKey(m_iSelectedRow - 1, m_iSelectedColumn);
					return true;
				}
				case Keys.Down:
				{
					// Move down 
					SelectKey(m_iSelectedRow + 1, m_iSelectedColumn);
					return true;
				}
			}
		}
		catch (Exception ex)
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}

		return base.ProcessCmdKey(ref pMessage, pKeyData);
	}

	public void OnClosing(object sender, System.ComponentModel.CancelEventArgs pCancelEventArgs)
	{
		try
		{
			// Closing is cancelled unless a session was chosen or closing is allowed; the flags
			// below are reset either way.
			if (m_pSession == null && m_bAllowClose == false)
			{
				pCancelEventArgs.Cancel = true;
			}

			m_bAllowClose = false;
			m_bCipherOnly = false;
			m_bSwitchUser = true; 
		}
		catch (Exception ex) 
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnValueChanged(object sender, EventArgs args)
	{
		try
		{
			if (sender == m_pCipher)
			{
				string sCipher = m_pCipher.m_pValue as string; 
				// An empty cipher matches nothing, and sessions without a cipher are skipped.
				if (sCipher == null || sCipher.Equals("")) { return; }

				CManager pManager = CManager.Instance;
				foreach (System.Collections.Generic.KeyValuePair<string, TSession> oKeyValue in CManager.m_pSessions)
				{
					TSession pSession = oKeyValue.Value;

					if (pSession.m_sCipher == null || pSession.m_sCipher.Equals("")) { continue; } 

					// The compare ignores case; if several sessions share the cipher, Submit runs
					// for each and the last one enumerated ends up in m_pSession.
					if (pSession.m_sCipher.ToLower() == sCipher.ToLower())
					{
						Submit(pSession); 
					}
				}
			}
		}
		catch (Exception ex) 
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	protected override void Dispose([MarshalAs(UnmanagedType.U1)] System.Boolean dispose) 
	{
		if (dispose == true)
		{
			base.Dispose(true); // Get rid of managed resources. 
		}
		else
		{
			base.Dispose(false);
		}
	}
}
