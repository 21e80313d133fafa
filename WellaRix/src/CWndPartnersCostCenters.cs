/*
 * Shows a modal, searchable list of one partner's cost centres and lets the user pick one. Callers
 * set m_iPartner, and optionally m_sPartnerTitle, m_iWidth and m_iHeight, on the shared window
 * from Instance, then call ShowDialog. OnLoad loads the rows. After that, each change to the
 * search box restarts a 300 ms timer, and when the timer ticks the list is fetched from the server
 * again and filtered. Enter or a double-click calls Submit, which closes with OK only when a row
 * is current, and Escape closes with Abort. OnClosing clears the per-showing fields, but the
 * search text stays for the next showing.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Windows.Forms;

partial class CWndPartnersCostCenters : CWindow {

	#region Static Data Fields

	/// <summary>
	/// The one shared window. The constructor sets it and Instance reads it.
	/// </summary>
	public static CWndPartnersCostCenters m_pInstance;

	#endregion

	#region Data Fields

	/// <summary>
	/// A value of zero or less makes OnLoad fall back to 780x580. OnClosing puts those defaults
	/// back.
	/// </summary>
	public int m_iWidth;
	public int m_iHeight;

	/// <summary>
	/// Sent as iPartner in the request. Null leaves the grid empty. OnClosing clears it, so it must
	/// be set before every showing.
	/// </summary>
	public System.ValueType m_iPartner;
	public String m_sPartnerTitle;

	public CPanel m_pLayout;

	public CDataGridView m_pDataGrid;

	public CTextBox m_pInput;

	public CTouchKeyboard m_pTouchKeyboard;

	/// <summary>
	/// Holds the cancel (Escape) and submit (Return) shortcut buttons, in that order.
	/// </summary>
	public ArrayList m_aShortcuts;

	/// <summary>
	/// Debounce timer that delays the reload after typing.
	/// </summary>
	public Timer m_pTimer;

	#endregion

	#region Constructors

	public CWndPartnersCostCenters() : base() {

		Boolean disposed = false;

		try {

			// When a window already exists, the constructor returns before building any controls
			// or handlers, so only the instance stored in m_pInstance is set up.
			if (m_pInstance != null) {

				disposed = true;

				return;
			}

			// Assigned before any setup, so m_pInstance is set even when a later step throws and
			// is caught below.
			m_pInstance = this;

			this.Text = "";

			StartPosition = FormStartPosition.CenterScreen;
			FormBorderStyle = FormBorderStyle.Sizable;

			Load += new EventHandler(OnLoad);
			Shown += new EventHandler(OnShown);
			this.KeyDown += new KeyEventHandler(OnKeyDown);
			this.Resize += new EventHandler(OnResize);
			Closing += new System.ComponentModel.CancelEventHandler(OnClosing);

			// The form receives keys before the focused search box does, so Enter, Escape and the
			// navigation keys work while the user types.
			KeyPreview = true;

			m_pLayout = new CPanel();
			// Layout has four parts: the grid fills the top, a labelled search box comes next,
			// then a touch keyboard row that stays hidden until OnLoad shows it, and a grey status
			// bar that holds the shortcuts.
			m_pLayout.Initialize(
				"<table>" +
				"<tr height=\"*\">" +
				"<td id=\"pDataGrid\" width=\"*\"></td>" +
				"</tr>" +
				"<tr height=\"5px\"></tr>" +
				"<tr height=\"30px\">" +
				"<td width=\"120px\">" + CXml.Escape(CTranslator.Translate("WndPartnersCostCenters_4BD0CD16", "Iskalni niz")) + ":</td>" +
				"<td id=\"pInput\" width=\"120px\"></td>" +
				"</tr>" +
				"<tr height=\"40%\" id=\"pTouchKeyboardContainer\" style=\"display: none\">" +
				"<td width=\"*\" id=\"pTouchKeyboard\"></td>" +
				"</tr>" +
				"<tr height=\"30px\" id=\"pStatus\">" +
				"<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
				"<table bgcolor=\"#808080\">" +
				"<tr height=\"*\">" +
				"<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\">" +
				"</td>" +
				"</tr>" +
				"</table>" +
				"</td>" +
				"</tr>" +
				"</table>"
			);
			Controls.Add(m_pLayout);

			CPanel pShortcuts = new CPanel();
			pShortcuts.Initialize(
				"<table bgcolor=\"#808080\">" +
				"<tr height=\"*\">" +
				"<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
				"<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
				"</tr>" +
				"</table>"
			);
			m_pLayout["pShortcuts"].Controls.Add(pShortcuts); {

				FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
				pShortcutsLeft.Dock = DockStyle.Fill;
				pShortcuts["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

				FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
				pShortcutsRight.Dock = DockStyle.Fill;
				pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
				// Right-to-left flow keeps the submit button against the right edge.
				pShortcuts["pShortcutsRight"].Controls.Add(pShortcutsRight);

				m_aShortcuts = new ArrayList();
				m_aShortcuts.Add(
					AddShortcutButton(
						pShortcutsLeft,
						Keys.Escape,
						CTranslator.Translate("WndPartnersCostCenters_CANCELLOWER", "prekliči")
					)
				);

				CButton pButton = AddShortcutButton(
					pShortcutsRight,
					Keys.Return,
					CTranslator.Translate("WndPartnersCostCenters_SUBMITLOWER", "potrdi")
				);
				pButton.BackColor = System.Drawing.ColorTranslator.FromHtml("#16D535");
				pButton.m_pBorderColor = System.Drawing.ColorTranslator.FromHtml("#565656");
				m_aShortcuts.Add(pButton);
			}

			m_pTimer = new Timer();
			// Typing pauses shorter than 300 ms keep pushing the reload back, as OnValueChanged
			// restarts the timer.
			m_pTimer.Interval = 300;
			m_pTimer.Tick += new EventHandler(OnTick);

			m_pDataGrid = new CDataGridView();
			m_pDataGrid.Dock = DockStyle.Fill;
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			// Rows cannot be edited. A choice is made only through Submit, by Enter or a
			// double-click.
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new System.EventHandler(OnDoubleClick);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			CDataGridViewTextBoxColumn pColumn;

			// Hidden first column holding the cost centre id. CreateCells in InitializeDataGrid
			// fills cells in the column order set here: id, cipher, title, address, city.
			pColumn = new CDataGridViewTextBoxColumn(
				"iCostCenter",
				"iCostCenter",
				typeof(Int32),
				null
			);
			pColumn.Visible = false;
			m_pDataGrid.Columns.Add(pColumn);

			pColumn = new CDataGridViewTextBoxColumn(
				"sCipher",
				CTranslator.Translate("WndPartnersCostCenters_CIPHER", "Šifra"),
				typeof(String),
				null
			);
			// The cipher column serves as the current cell whenever a row is selected in code,
			// because a DataGridView cannot make a cell in a hidden column current.
			pColumn.m_bMarked = true;
			pColumn.Width = 100;
			pColumn.m_bSortable = true;
			m_pDataGrid.Columns.Add(pColumn);

			pColumn = new CDataGridViewTextBoxColumn(
				"sTitle",
				CTranslator.Translate("WndPartnersCostCenters_4BBF2756", "Naziv"),
				typeof(String),
				null
			);
			pColumn.m_bFill = true;
			pColumn.m_bSortable = true;
			m_pDataGrid.Columns.Add(pColumn);

			pColumn = new CDataGridViewTextBoxColumn(
				"sAddress",
				CTranslator.Translate("WndPartnersCostCenters_4BBF2759", "Naslov"),
				typeof(String),
				null
			);
			pColumn.Width = 160;
			pColumn.m_bSortable = true;
			m_pDataGrid.Columns.Add(pColumn);

			pColumn = new CDataGridViewTextBoxColumn(
				"sCity",
				CTranslator.Translate("WndPartnersCostCenters_4BBF275C", "Kraj"),
				typeof(String),
				null
			);
			pColumn.Width = 140;
			pColumn.m_bSortable = true;
			m_pDataGrid.Columns.Add(pColumn);

			m_pInput = new CTextBox(typeof(String));
			m_pInput.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["pInput"].Controls.Add(m_pInput);

			// A touch keyboard is built only when the manager has one. OnLoad shows its row only
			// in that case.
			if (CManager.Instance.m_pTouchKeyboard != null) {

				m_pTouchKeyboard = new CTouchKeyboard(CManager.Instance.m_pTouchKeyboard["TouchKeyboard"]);
				m_pLayout["pTouchKeyboard"].Controls.Add(m_pTouchKeyboard);
			}

			disposed = true;

		} catch (Exception pException) {

			// Errors are reported through CDebug, and the flag is then set, so the base is not
			// disposed here.
			String sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);

			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);

			disposed = true;

		} finally {

			if (!disposed) {

				base.Dispose(true);
			}
		}
	}

	#endregion

	#region Methods

	private void Cleanup() {

		String sException = null;

		try {

		} catch (Exception pException) {

			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);

			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	#endregion

	#region Static Properties

	/// <summary>
	/// Creates the window on first use. If that throws, it reports the error and returns whatever
	/// m_pInstance holds.
	/// </summary>
	public static CWndPartnersCostCenters Instance {

		get {

			String sException = null;

			try {

				if (m_pInstance == null) {

					m_pInstance = new CWndPartnersCostCenters();
				}

			} catch (Exception pException) {

				sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

				CDebug.Debug(sException);

				CDebug.Write(sException);
				CDebug.SendMail("Debug report", sException);
				CDebug.Show(sException, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	#endregion

	#region Event Handlers

	/// <summary>
	/// Hides the base method. It returns Abort without showing when the window is already visible,
	/// or after an exception has been reported.
	/// </summary>
	public new DialogResult ShowDialog() {

		String sException = null;

		try {

			if (Visible) {

				return DialogResult.Abort;
			}

			return base.ShowDialog();

		} catch (Exception pException) {

			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);

			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}

		return DialogResult.Abort;
	}

	/// <summary>
	/// Sets DialogResult to OK, which closes the modal form. With no current row it shows an error
	/// and the window stays open. The caller reads the choice from the grid's current row.
	/// </summary>
	public void Submit() {

		String sException = null;

		try {

			if (m_pDataGrid.CurrentRow == null) {

				CDebug.Show(CTranslator.Translate("WndPartnersCostCenters_54BD24F4", "Stroškovno mesto ni izbrano."), CDebug.Error);
				return;
			}

			DialogResult = DialogResult.OK;

		} catch (Exception pException) {

			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);

			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// Titles the window with the partner, takes the size the caller set (780x580 otherwise), shows
	/// the touch keyboard when there is one and fills the list before the window shows, keeping the
	/// search text of the previous showing.
	/// </summary>
	public void OnLoad(Object pSender, EventArgs pEvent) {

		String sException = null;

		try {

			CWndProgress.Show(1000);

			// An empty or null partner title leaves the plain caption with no " - " suffix.
			Text = CTranslator.Translate("WndPartnersCostCenters_TITLE", "Stroškovna mesta partnerja") + ((m_sPartnerTitle == null || m_sPartnerTitle == "") ? "" : " - " + m_sPartnerTitle);
			Size = new System.Drawing.Size(m_iWidth > 0 ? m_iWidth : 780, m_iHeight > 0 ? m_iHeight : 580);

			// Shows the keyboard row only when a touch keyboard was built.
			m_pLayout["pTouchKeyboardContainer"].m_bVisible = m_pTouchKeyboard != null;

			// Cancels a reload still pending from the previous showing, because InitializeDataGrid
			// below already loads the list.
			m_pTimer.Enabled = false;

			// Only null is replaced, so text typed in an earlier showing keeps filtering this one.
			if (m_pInput.m_pValue == null) {

				m_pInput.m_pValue = "";
			}

			InitializeDataGrid();

		} catch (Exception pException) {

			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);

			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills the grid with the cost centres of m_iPartner (GetPartnersCostCenters iPartner) whose
	/// cipher, title, address or city contains the search text, by title, with the first one
	/// current so that Enter takes it.
	/// </summary>
	public void InitializeDataGrid() {

		String sException = null;

		try {

			// Rows are cleared first, so a null partner or a missing reply leaves an empty grid
			// rather than the previous partner's rows.
			m_pDataGrid.Rows.Clear();

			if (m_iPartner == null) {

				return;
			}

			String sFilter = m_pInput.m_pValue as String;

			if (sFilter != null) {

				// Matching ignores case and surrounding spaces. For example, "  AB " becomes "ab"
				// and matches the title "Cab".
				sFilter = sFilter.Trim().ToLower();
			}

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPartnersCostCenters"));
			pRequest["Packet"]["GetPartnersCostCenters"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));

			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

			// With no reply the grid stays empty and no error is shown.
			if (pReply == null) {

				return;
			}

			ArrayList aRows = new ArrayList();

			// Walks the direct children of Packet and skips any element that is not named
			// PartnersCostCenter.
			for (System.Xml.XmlElement pCostCenter = pReply["Packet"].FirstChild as System.Xml.XmlElement; pCostCenter != null; pCostCenter = pCostCenter.NextSibling as System.Xml.XmlElement) {

				if (pCostCenter.Name != "PartnersCostCenter") {

					continue;
				}

				String sCipher = pCostCenter.GetAttribute("sCipher");
				String sTitle = pCostCenter.GetAttribute("sTitle");
				String sAddress = pCostCenter.GetAttribute("sAddress");
				String sCity = pCostCenter.GetAttribute("sCity");

				// Keeps a row when the filter is empty or any one of the four fields contains it.
				// GetAttribute returns "" for a missing attribute, so ToLower always has a string
				// to work on.
				if (sFilter != null && sFilter != "" && !sCipher.ToLower().Contains(sFilter) && !sTitle.ToLower().Contains(sFilter) && !sAddress.ToLower().Contains(sFilter) && !sCity.ToLower().Contains(sFilter)) {

					continue;
				}

				DataGridViewRow pRow = new DataGridViewRow();
				pRow.CreateCells(m_pDataGrid, CXml.XmlToObj(typeof(Int32), pCostCenter.GetAttribute("iPartnersCostCenter")), sCipher, sTitle, sAddress, sCity);
				aRows.Add(pRow);
			}

			// Rows are added in one batch and then sorted by title ascending, so the order does
			// not depend on the reply.
			m_pDataGrid.Rows.AddRange((DataGridViewRow[])aRows.ToArray(typeof(DataGridViewRow)));
			m_pDataGrid.Sort(m_pDataGrid.Columns["sTitle"], System.ComponentModel.ListSortDirection.Ascending);

			if (m_pDataGrid.Rows.Count > 0) {

				m_pDataGrid.CurrentCell = m_pDataGrid["sCipher", 0];
			}

		} catch (Exception pException) {

			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);

			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	public void InitializeScreen() {

		String sException = null;

		try {

		} catch (Exception pException) {

			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);

			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// Hides the progress window opened in OnLoad and puts the caret after any kept search text, so
	/// further typing extends it.
	/// </summary>
	public void OnShown(Object pSender, EventArgs pEvent) {

		String sException = null;

		try {

			CWndProgress.Hide();

			m_pInput.Focus();
			m_pInput.SelectionStart = m_pInput.Text.Length;

		} catch (Exception pException) {

			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);

			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	public void OnValueChanged(Object _sender, EventArgs _event) {

		String sException = null;

		try {

			// Changes made while the window is hidden schedule no reload, because OnLoad loads the
			// list itself. Turning the timer off and on restarts its 300 ms count, so typing three
			// characters quickly causes one reload 300 ms after the last one.
			if (Visible) {

				m_pTimer.Enabled = false;
				m_pTimer.Enabled = true;
			}

		} catch (Exception pException) {

			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);

			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	public void OnKeyDown(Object _sender, KeyEventArgs _event) {

		String sException = null;

		try {

			switch (_event.KeyCode) {

				case Keys.Escape:

					DialogResult = DialogResult.Abort;

					_event.Handled = true;

					break;

				case Keys.Return:

					// Pumps messages until any pending tick has run, so Submit sees the rows that
					// match the latest search text.
					while (m_pTimer.Enabled) {
						Application.DoEvents();
					}

					Submit();

					_event.Handled = true;

					break;

				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Up:
				case Keys.Down:

					// Passes navigation keys on to the grid, so the selection moves while focus
					// stays in the search box.
					m_pDataGrid.ForceOnKeyDown(_event);

					_event.Handled = true;

					break;

				case Keys.Home:

					// Home and End jump to the first or last row and do nothing when the grid is
					// empty.
					if (m_pDataGrid.Rows.Count > 0) {

						m_pDataGrid.CurrentCell = m_pDataGrid["sCipher", 0];
					}

					_event.Handled = true;

					break;

				case Keys.End:

					if (m_pDataGrid.Rows.Count > 0) {

						m_pDataGrid.CurrentCell = m_pDataGrid["sCipher", m_pDataGrid.Rows.Count - 1];
					}

					_event.Handled = true;

					break;
			}

		} catch (Exception pException) {

			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);

			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	public void OnDoubleClick(Object _sender, EventArgs _event) {

		String sException = null;

		try {

			// Only a double-click on the grid submits.
			if (_sender == m_pDataGrid) {

				Submit();
			}

		} catch (Exception pException) {

			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);

			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	public void OnResize(Object _sender, EventArgs _event) {

		String sException = null;

		try {

		} catch (Exception pException) {

			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);

			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	public void OnTick(Object _sender, EventArgs _event) {

		String sException = null;

		try {

			// The timer is turned off first, so each burst of typing causes exactly one reload.
			m_pTimer.Enabled = false;
			InitializeDataGrid();

		} catch (Exception pException) {

			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);

			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	public void OnSubmit(Object _sender, MenuEventArgs _event) {

		String sException = null;

		try {

		} catch (Exception pException) {

			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);

			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	public void OnClosing(Object _sender, System.ComponentModel.CancelEventArgs _event) {

		String sException = null;

		try {

			// Clears the per-showing fields, so the next caller has to set the partner again. The
			// search text and the current rows stay until the next load.
			m_iPartner = null;
			m_iWidth = 780;
			m_iHeight = 580;
			m_sPartnerTitle = null;

		} catch (Exception pException) {

			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);

			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	#endregion

	#region Object Members

	#region Methods

	/// <summary>
	/// On explicit disposal it runs Cleanup and then always disposes the base in the finally block.
	/// From a finalizer it only disposes the base.
	/// </summary>
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing) {

		if (disposing) {

			try {
				Cleanup();
			} finally {
				base.Dispose(true);
			}

		} else {

			base.Dispose(false);
		}
	}

	#endregion

	#endregion
}
