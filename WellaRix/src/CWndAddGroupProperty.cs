/*
 * A single shared dialog that creates or edits one group property, which has a title and a cipher,
 * together with its list of values, and talks to the service through CManager.Send. OnLoad fetches
 * the property and its values when m_iProperty holds an id, and leaves the form empty when it is
 * null. Add, Update, Delete and the cipher branch of OnSubmit change only the grid. Each grid row
 * keeps its stored id, cipher and title in hidden columns beside the editable ones, and Delete
 * only hides rows. Submit checks the cipher, saves the property, then sends one batch of value
 * add, update and delete commands and closes with OK.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal class CWndAddGroupProperty : CWindow
{
	/// <summary>
	/// The one window handed out by Instance. The constructor sets it before building any control,
	/// so any later constructor call sees it set, returns early and builds nothing.
	/// </summary>
	public static CWndAddGroupProperty m_pInstance;
	/// <summary>
	/// Boxed id of the edited property; null means a new property. OnLoad reads it to decide
	/// whether to fetch, and Submit replaces it with the id the service returns so the value
	/// commands can refer to it.
	/// </summary>
	public ValueType m_iProperty;
	/// <summary>
	/// Table layout whose cells are looked up by their id attribute, as in m_pLayout["sTitle"], to
	/// place each control.
	/// </summary>
	public CPanel m_pLayout;
	public CTextBox m_pTitle;
	public CTextBox m_pCipher;
	public CDataGridView m_pDataGrid;
	/// <summary>
	/// OnSubmit runs its cipher prompt only when the sender is this button.
	/// </summary>
	public CButton m_pSetCipher;
	public CWndAddGroupProperty()
	{
		// Set to true on every path that leaves the try or the catch normally. The finally block
		// therefore disposes the window only when something escapes, for example an exception
		// thrown while the catch is reporting.
		bool bDisposeManagedResourcesOnException = false;
		try
		{
			// A second construction keeps the first instance in m_pInstance and leaves this new
			// object without controls.
			if (m_pInstance != null)
			{
				bDisposeManagedResourcesOnException = true; return;
			}

			m_pInstance = this;
			Size = new Size(600, 400);
			Text = CTranslator.Translate("WndAddGroupProperty" + "_" + "52AB3163", "Urejanje lastnosti");
			// Load refills the form each time the dialog opens, Shown moves focus to the title,
			// and KeyDown maps the shortcut keys.
			base.Load += new EventHandler(OnLoad);
			base.Shown += new EventHandler(OnShown);
			base.KeyDown += new KeyEventHandler(OnKeyDown);


			m_iProperty = null;
			m_pLayout = new CPanel();
			// Two rows: the form on top, with the title field, the cipher field and the grid
			// taking the remaining height, and a 30px grey status bar below that holds the
			// shortcut hints.
			m_pLayout.Initialize("" +
				"<table cellpadding=\"0\" cellspacing=\"0\">" +
					"<tr height=\"*\">" +
						"<td width=\"*\" style=\"padding: 1px\">" +
							"<table cellpadding=\"0\" cellspacing=\"1px\">" +
								"<tr height=\"21px\">" +
									"<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddGroupProperty" + "_" + "52AB07EF", "Lastnost")) + "</td>" +
									"<td id=\"sTitle\" width=\"160px\"></td>" +
								"</tr>" +
								"<tr height=\"21px\">" +
									"<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddGroupProperty" + "_" + "547C7FC5", "Šifra")) + "</td>" +
									"<td id=\"sCipher\" width=\"100px\"></td>" +
								"</tr>" +
								"<tr height=\"*\">" +
									"<td id=\"pDataGrid\" width=\"*\"></td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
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
			this.Controls.Add(m_pLayout);
			// Splits the status bar into a flowing left area and a 200px right area that fills
			// from the right, so the submit hint sits at the far right.
			CPanel pShortcutsPanel = new CPanel();
			pShortcutsPanel.Initialize("" +
				"<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
						"<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
					"</tr>" +
				"</table>");
			m_pLayout["pShortcuts"].Controls.Add(pShortcutsPanel);
			FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
			pShortcutsLeft.Dock = DockStyle.Fill;
			pShortcutsPanel["pShortcutsLeft"].Controls.Add(pShortcutsLeft);
			FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
			pShortcutsRight.Dock = DockStyle.Fill;
			pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
			pShortcutsPanel["pShortcutsRight"].Controls.Add(pShortcutsRight);

			// Escape, F1 and F4 go on the left and F12 on the right; OnKeyDown handles the same
			// four keys.
			AddShortcutButton(pShortcutsLeft, Keys.Escape, CTranslator.Translate("WndAddGroupProperty" + "_" + "CANCELLOWER", "prekliči"));
			AddShortcutButton(pShortcutsLeft, Keys.F1, CTranslator.Translate("WndAddGroupProperty" + "_" + "52AB3509", "dodaj vrednost"));
			AddShortcutButton(pShortcutsLeft, Keys.F4, CTranslator.Translate("WndAddGroupProperty" + "_" + "52AB350A", "izbriši vrednost"));
			AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddGroupProperty" + "_" + "SUBMITLOWER", "potrdi"));

			m_pTitle = new CTextBox(typeof(string));
			m_pTitle.m_bNecessary = true;
			m_pTitle.m_bCapsLock = false;
			m_pLayout["sTitle"].Controls.Add(m_pTitle);

			m_pCipher = new CTextBox(typeof(string));
			m_pCipher.m_bNecessary = true;
			m_pCipher.m_bCapsLock = true;
			m_pLayout["sCipher"].Controls.Add(m_pCipher);

			m_pDataGrid = new CDataGridView();
			// Rows come and go only through Add and Delete, but the cells stay editable, so cipher
			// and title can also be typed directly into the grid.
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			m_pDataGrid.ReadOnly = false;
			m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			CDataGridViewTextBoxColumn pNewColumnValue;
			CDataGridViewTextBoxColumn pOriginalCipherColumn;
			CDataGridViewTextBoxColumn pOriginalTitleColumn;
			CDataGridViewTextBoxColumn pCipherColumn;
			CDataGridViewTextBoxColumn pTitleColumn;

			// Column order matters because CreateCells in Add and OnLoad fills cells by position:
			// iValue, sOriginalCipher, sOriginalTitle, sCipher, sTitle. A null iValue marks a row
			// that is not yet stored.
			pNewColumnValue = new CDataGridViewTextBoxColumn("iValue", "iValue", typeof(Int32), null);
			pNewColumnValue.Visible = false;
			m_pDataGrid.Columns.Add(pNewColumnValue);

			// The two hidden original columns hold the values as loaded, and Submit compares
			// against them to find changed rows.
			pOriginalCipherColumn = new CDataGridViewTextBoxColumn("sOriginalCipher", "sOriginalCipher", typeof(String), null);
			pOriginalCipherColumn.Visible = false;
			m_pDataGrid.Columns.Add(pOriginalCipherColumn);

			pOriginalTitleColumn = new CDataGridViewTextBoxColumn("sOriginalTitle", "sOriginalTitle", typeof(String), null);
			pOriginalTitleColumn.Visible = false;
			m_pDataGrid.Columns.Add(pOriginalTitleColumn);

			pCipherColumn = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("WndAddGroupProperty" + "_" + "547C80E0", "Šifra"), typeof(String), null);
			pCipherColumn.Width = 80;
			pCipherColumn.ReadOnly = false;
			m_pDataGrid.Columns.Add(pCipherColumn);

			pTitleColumn = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndAddGroupProperty" + "_" + "52AB3223", "Vrednosti"), typeof(String), null);
			pTitleColumn.Width = 180;
			pTitleColumn.ReadOnly = false;
			m_pDataGrid.Columns.Add(pTitleColumn);

			// Reached only after every control was built, so the finally block keeps the window.
			bDisposeManagedResourcesOnException = true;
		}
		catch (Exception e)
		{
			// Every catch in this class reports the same way: the exception's message and stack
			// plus the current stack go to the debug log, a mail and a message box, and the method
			// then returns without rethrowing.
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);

			bDisposeManagedResourcesOnException = true; return;
		}
		finally
		{
			if (!bDisposeManagedResourcesOnException)
				base.Dispose(true);
		}
	}
	private void Destroy()
	{
		try
		{
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);

			return;
		}
	}
	/// <summary>
	/// Creates the window on first use and returns the same object afterwards. Because the
	/// constructor sets m_pInstance before building and catches its own errors, a partly built
	/// window can be the one returned.
	/// </summary>
	public static CWndAddGroupProperty Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
					m_pInstance = new CWndAddGroupProperty();
			}
			catch (Exception e)
			{
				string sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}

			return m_pInstance;
		}
	}
	/// <summary>
	/// Asks for a new value title and appends it as an unsaved row with no id and no cipher, which
	/// Submit later sends as AddGroupPropertyValue.
	/// </summary>
	public void Add()
	{
		try
		{
			// CWndInput is one shared instance, so every setting it uses is assigned here before
			// ShowDialog.
			CWndInput.Instance.SetDefaults();
			CWndInput.Instance.m_bEnterSubmit = true;
			CWndInput.Instance.m_pType = typeof(string);
			CWndInput.Instance.m_bMultiLine = false;
			CWndInput.Instance.m_pValue = null;
			CWndInput.Instance.m_sDescription = CTranslator.Translate("WndAddGroupProperty" + "_" + "52AB356A", "Vpišite vrednost");
			CWndInput.Instance.m_bCapsLock = false;
			if (CWndInput.Instance.ShowDialog() == DialogResult.OK)
			{
				string sTitle = CWndInput.Instance.m_pValue as string;

				if (sTitle == null || sTitle.Equals(""))
				{
					CDebug.Show(CTranslator.Translate("WndAddGroupProperty" + "_" + "52AB358D", "Napačen vnos vrednosti."), CDebug.Error);
					return;
				}

				sTitle = sTitle.Trim();
				// Duplicates are checked against every row, hidden deleted ones included, with an
				// exact case-sensitive comparison; for example "Red" and "red" are both accepted.
				for (Int32 iIndex = 0; iIndex < m_pDataGrid.Rows.Count; iIndex++)
				{
					DataGridViewRow pRow = m_pDataGrid.Rows[iIndex];
					if (((pRow.Cells["sTitle"].Value as String) == sTitle))
					{
						CDebug.Show(CTranslator.Translate("WndAddGroupProperty" + "_" + "52AB3740", "Vrednost že obstaja."), CDebug.Error);
						return;
					}
				}

				DataGridViewRow pNewRow = new DataGridViewRow();
				String sNULL = null;
				// By position this gives iValue null, sOriginalCipher null, sOriginalTitle the
				// title, sCipher null and sTitle the title.
				pNewRow.CreateCells(m_pDataGrid, new Object[] { sNULL, sNULL, sTitle, sNULL, sTitle });
				m_pDataGrid.Rows.Add(pNewRow);
				// Sorting moves the new row, so pNewRow.Index is read after the sort to select the
				// row where it ended up.
				m_pDataGrid.Sort(m_pDataGrid.Columns["sTitle"], System.ComponentModel.ListSortDirection.Ascending);
				m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", pNewRow.Index];
			}
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	public void Delete()
	{
		try
		{
			if (m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddGroupProperty" + "_" + "52AB365C", "Vrednost ni izbrana."), CDebug.Error);
				return;
			}

			if (!CDebug.Question(CTranslator.Translate("WndAddGroupProperty" + "_" + "52AB3686", "Ali ste prepričani, da želite izbrisati vrednost?"), CDebug.Warning, false))
				return;

			// Commits any edit still open in the grid before the row is hidden.
			if (!m_pDataGrid.EndEdit())
			{
				CDebug.Show(CTranslator.Translate("WndAddGroupProperty" + "_" + "55C86F47", "Sistemska napaka."), CDebug.Error);
				return;
			}

			// The row is hidden rather than removed so that Submit still sees its iValue and can
			// send DeleteGroupPropertyValue. Submit skips a hidden row that was never saved.
			m_pDataGrid.CurrentRow.Visible = false;
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	/// <summary>
	/// Fills the dialog; in edit mode (m_iProperty set) with the stored property and its values.
	/// Each value row keeps its stored cipher and title in the hidden original columns, so Submit
	/// sends only what changed.
	/// </summary>
	public void OnLoad(Object sender, EventArgs e)
	{
		try
		{
			// Fields and grid are reset on every load, so a reused instance does not show the
			// previous property.
			m_pTitle.m_pValue = null;
			m_pCipher.m_pValue = null;
			m_pDataGrid.Rows.Clear();

			// A new property starts with an empty form and no request to the service.
			if (m_iProperty == null)
				return;

			// Both reads travel in one packet. The code then takes the GroupProperty element and
			// the GroupPropertyValue elements from the same Packet element of the answer.
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetGroupsProperties"));
			pRequest["Packet"]["GetGroupsProperties"].SetAttribute("iGroupProperty", CXml.ObjToXml(m_iProperty));
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetGroupsPropertiesValues"));
			pRequest["Packet"]["GetGroupsPropertiesValues"].SetAttribute("iGroupProperty", CXml.ObjToXml(m_iProperty));
			CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			System.Xml.XmlElement pProperty = pResult == null ? null : pResult["Packet"]["GroupProperty"];
			if (pProperty == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddGroupProperty" + "_" + "PROPERTYNOTFOUND", "Lastnost ne obstaja."), CDebug.Error);
				// Closes the dialog with Abort when the property is not found.
				DialogResult = DialogResult.Abort;
				return;
			}
			m_pTitle.m_pValue = CXml.XmlToObj(typeof(string), pProperty.GetAttribute("sTitle"));
			m_pCipher.m_pValue = CXml.XmlToObj(typeof(string), pProperty.GetAttribute("sCipher"));

			for (System.Xml.XmlElement pValue = pResult["Packet"].FirstChild as System.Xml.XmlElement; pValue != null; pValue = pValue.NextSibling as System.Xml.XmlElement)
			{
				if (pValue.Name != "GroupPropertyValue") continue;
				String sCipher = CXml.XmlToObj(typeof(string), pValue.GetAttribute("sCipher")) as String;
				String sTitle = CXml.XmlToObj(typeof(string), pValue.GetAttribute("sTitle")) as String;
				// An empty cipher becomes null in both the current and the original cipher cell.
				// This matches Submit, which also turns blank ciphers into null, so an untouched
				// row does not look changed.
				if (sCipher != null && sCipher.Equals("")) sCipher = null;
				DataGridViewRow pRow = new DataGridViewRow();
				// By position: id, original cipher, original title, then the same cipher and title
				// again as the editable values.
				pRow.CreateCells(m_pDataGrid, new Object[] { CXml.XmlToObj(typeof(int), pValue.GetAttribute("iGroupPropertyValue")), sCipher, sTitle, sCipher, sTitle });
				m_pDataGrid.Rows.Add(pRow);
			}
			m_pDataGrid.Sort(m_pDataGrid.Columns["sTitle"], System.ComponentModel.ListSortDirection.Ascending);
		}
		catch (Exception e2)
		{
			string sError = e2.Message + "(" + e2.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	public void OnKeyDown(Object sender, KeyEventArgs e)
	{
		try
		{
			// The keys of the shortcut buttons; the buttons reach here through CWindow.OnSubmit.
			switch (e.KeyCode)
			{
				// Closes without saving; grid edits exist only in this window until Submit sends
				// them.
				case Keys.Escape: DialogResult = DialogResult.Abort; e.Handled = true; break;
				case Keys.F1: Add(); e.Handled = true; break;
				case Keys.F4: Delete(); e.Handled = true; break;
				case Keys.F12: Submit(); e.Handled = true; break;
			}
		}
		catch (Exception e2)
		{
			string sError = e2.Message + "(" + e2.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	/// <summary>
	/// Edits the title of the current value in the input window, with the same checks as Add.
	/// </summary>
	public new void Update()
	{
		try
		{
			if (m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddGroupProperty" + "_" + "52AB365C", "Vrednost ni izbrana."), CDebug.Error);
				return;
			}

			CWndInput.Instance.SetDefaults();
			CWndInput.Instance.m_bEnterSubmit = true;
			CWndInput.Instance.m_pType = typeof(string);
			CWndInput.Instance.m_bMultiLine = false;
			// Prefills the prompt with the row's current title.
			CWndInput.Instance.m_pValue = m_pDataGrid.CurrentRow.Cells["sTitle"].Value as String;
			CWndInput.Instance.m_sDescription = CTranslator.Translate("WndAddGroupProperty" + "_" + "52AB356A", "Vpišite vrednost");
			CWndInput.Instance.m_bCapsLock = false;
			if (CWndInput.Instance.ShowDialog() == DialogResult.OK)
			{
				string sTitle = CWndInput.Instance.m_pValue as string;
				// The title is trimmed before the empty check, so input made only of spaces is
				// rejected.
				if (sTitle == null || sTitle.Trim().Equals(""))
				{
					CDebug.Show(CTranslator.Translate("WndAddGroupProperty" + "_" + "52AB358D", "Napačen vnos vrednosti."), CDebug.Error);
					return;
				}
				sTitle = sTitle.Trim();
				for (Int32 iIndex = 0; iIndex < m_pDataGrid.Rows.Count; iIndex++)
				{
					DataGridViewRow pRow = m_pDataGrid.Rows[iIndex];
					// The edited row is skipped, so keeping its own title is allowed; hidden rows
					// still count as duplicates.
					if (pRow != m_pDataGrid.CurrentRow && (pRow.Cells["sTitle"].Value as String) == sTitle)
					{
						CDebug.Show(CTranslator.Translate("WndAddGroupProperty" + "_" + "52AB3740", "Vrednost že obstaja."), CDebug.Error);
						return;
					}
				}
				// Only the cell changes. Submit finds the difference from sOriginalTitle and sends
				// an update, or an add if the row was never saved.
				m_pDataGrid.CurrentRow.Cells["sTitle"].Value = sTitle;
			}
		}
		catch (Exception e2)
		{
			string sError = e2.Message + "(" + e2.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	/// <summary>
	/// Sends AddGroupProperty (m_iProperty null) or UpdateGroupProperty, then the value changes:
	/// hidden stored rows are deleted, new rows added and changed rows updated. On success
	/// m_iProperty holds the property's id and the dialog closes with OK.
	/// </summary>
	public void Submit()
	{
		try
		{
			String sTitle = m_pTitle.m_pValue as String;
			String sCipher = m_pCipher.m_pValue as String;
			// Both fields are trimmed before checking and sending, so " AB " is saved as "AB".
			if (sTitle != null) sTitle = sTitle.Trim();
			if (sCipher != null) sCipher = sCipher.Trim();
			if (sTitle == null || sTitle.Equals(""))
			{
				CDebug.Show(CTranslator.Translate("WndAddGroupProperty" + "_" + "TITLEEMPTY", "Naziv lastnosti ni vnešen."), CDebug.Error);
				m_pTitle.Focus();
				return;
			}
			if (sCipher == null || sCipher.Equals(""))
			{
				CDebug.Show(CTranslator.Translate("WndAddGroupProperty" + "_" + "CIPHEREMPTY", "Šifra ni vnešena."), CDebug.Error);
				m_pCipher.Focus();
				return;
			}
			// Commits any open cell edit so the grid values read below include the text being
			// typed.
			if (!m_pDataGrid.EndEdit())
			{
				CDebug.Show(CTranslator.Translate("WndAddGroupProperty" + "_" + "55C86F47", "Sistemska napaka."), CDebug.Error);
				return;
			}

			// The cipher belongs to one property only.
			CCommunicationDocument pCheck = new CCommunicationDocument();
			pCheck["Packet"].AppendChild(pCheck.CreateElement("GetGroupsProperties"));
			pCheck["Packet"]["GetGroupsProperties"].SetAttribute("sCipher", CXml.ObjToXml(sCipher));
			CCommunicationDocument pProperties = CManager.Send(CManager.m_pSession, pCheck, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// If the check returns nothing, Submit stops without saving.
			if (pProperties == null) return;
			// When creating, any GroupProperty returned for this cipher is a clash. When editing,
			// only one whose iGroupProperty text differs from the edited id clashes; editing id 7
			// with ids 7 and 9 returned fails on 9.
			for (System.Xml.XmlElement pProperty = pProperties["Packet"].FirstChild as System.Xml.XmlElement; pProperty != null; pProperty = pProperty.NextSibling as System.Xml.XmlElement)
				if (pProperty.Name == "GroupProperty" && (m_iProperty == null || pProperty.GetAttribute("iGroupProperty") != CXml.ObjToXml(m_iProperty)))
				{
					CDebug.Show(CTranslator.Translate("WndAddGroupProperty" + "_" + "547C8269", "Šifra že obstaja."), CDebug.Error);
					m_pCipher.Focus();
					return;
				}

			// The property command goes on its own first, so that a new property has an id before
			// its values are sent.
			String sCommand = (m_iProperty == null) ? "AddGroupProperty" : "UpdateGroupProperty";
			CCommunicationDocument pRequest = new CCommunicationDocument();
			System.Xml.XmlElement pCommand = pRequest.CreateElement(sCommand);
			pRequest["Packet"].AppendChild(pCommand);
			if (m_iProperty != null)
				pCommand.SetAttribute("iGroupProperty", CXml.ObjToXml(m_iProperty));
			pCommand.SetAttribute("sCipher", CXml.ObjToXml(sCipher));
			pCommand.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
			CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if (pResult == null) return;
			System.Xml.XmlElement pSaved = pResult["Packet"]["GroupProperty"];
			// The returned id replaces m_iProperty, so the value commands below carry it. A Submit
			// repeated after a failed value batch then goes as UpdateGroupProperty instead of
			// adding the property again.
			if (pSaved != null && pSaved.GetAttribute("iGroupProperty") != "")
				m_iProperty = CXml.XmlToObj(typeof(int), pSaved.GetAttribute("iGroupProperty")) as ValueType;

			// values
			pRequest = new CCommunicationDocument();
			// Rows.Count includes hidden rows, which is how deletions are found.
			for (Int32 iIndex = 0; iIndex < m_pDataGrid.Rows.Count; iIndex++)
			{
				DataGridViewRow pRow = m_pDataGrid.Rows[iIndex];
				Object iValue = pRow.Cells["iValue"].Value;
				String sValueCipher = pRow.Cells["sCipher"].Value as String;
				String sValueTitle = pRow.Cells["sTitle"].Value as String;
				// A blank cipher is sent and compared as null, the same form OnLoad stores.
				if (sValueCipher != null && sValueCipher.Trim().Equals("")) sValueCipher = null;
				System.Xml.XmlElement pValue = null;
				// Each row: hidden and never stored is skipped; hidden and stored is a delete by
				// id; visible with no id is an add; visible with an id is an update only if its
				// cipher or title differs from the originals. For example, loaded row 12 "Red"
				// renamed "Crimson" yields an UpdateGroupPropertyValue with id 12 and title
				// "Crimson".
				if (!pRow.Visible)
				{
					if (iValue == null) continue;
					pValue = pRequest.CreateElement("DeleteGroupPropertyValue");
					pValue.SetAttribute("iGroupPropertyValue", CXml.ObjToXml(iValue));
				}
				else if (iValue == null)
					pValue = pRequest.CreateElement("AddGroupPropertyValue");
				else if (sValueCipher != (pRow.Cells["sOriginalCipher"].Value as String) || sValueTitle != (pRow.Cells["sOriginalTitle"].Value as String))
				{
					pValue = pRequest.CreateElement("UpdateGroupPropertyValue");
					pValue.SetAttribute("iGroupPropertyValue", CXml.ObjToXml(iValue));
				}
				if (pValue == null) continue;
				// Delete commands carry only the value id; add and update commands also carry the
				// property id, cipher and title.
				if (pRow.Visible)
				{
					pValue.SetAttribute("iGroupProperty", CXml.ObjToXml(m_iProperty));
					pValue.SetAttribute("sCipher", CXml.ObjToXml(sValueCipher));
					pValue.SetAttribute("sTitle", CXml.ObjToXml(sValueTitle));
				}
				pRequest["Packet"].AppendChild(pValue);
			}
			// With no value changes no second request is sent and the dialog closes at once.
			if (pRequest["Packet"].HasChildNodes)
			{
				pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				if (pResult == null)
				{
					// The property is saved; reloading shows the values as the service now has them.
					OnLoad(this, EventArgs.Empty);
					return;
				}
			}

			// The caller can read the saved id from m_iProperty after OK.
			DialogResult = DialogResult.OK;
		}
		catch (Exception e2)
		{
			string sError = e2.Message + "(" + e2.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	public void OnShown(Object sender, EventArgs e)
	{
		try
		{
			// Puts the cursor in the title field each time the dialog is shown.
			m_pTitle.Focus();
		}
		catch (Exception e2)
		{
			string sError = e2.Message + "(" + e2.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	public void OnDoubleClick(Object sender, EventArgs e)
	{
		try
		{
			// Only double-clicks on the grid open the title edit for the current row.
			if (sender == m_pDataGrid)
				this.Update();
		}
		catch (Exception e2)
		{
			string sError = e2.Message + "(" + e2.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	/// <summary>
	/// For the cipher button, prompts for a cipher for the current value row and writes it to the
	/// cell unless some row already has it; hidden rows and the current row itself count. Every
	/// sender is then passed on to CWindow.OnSubmit.
	/// </summary>
	public override void OnSubmit(Object sender, EventArgs e)
	{
		try
		{
			if (sender == m_pSetCipher)
			{
				if (m_pDataGrid.CurrentRow == null)
				{
					CDebug.Show(CTranslator.Translate("WndAddGroupProperty" + "_" + "52AB365C", "Vrednost ni izbrana."), CDebug.Error);
					return;
				}

				String sCipher;
				sCipher = m_pDataGrid.CurrentRow.Cells["sCipher"].Value as String;

				CWndInput.Instance.SetDefaults();
				CWndInput.Instance.m_bEnterSubmit = true;
				CWndInput.Instance.m_pType = typeof(string);
				CWndInput.Instance.m_bMultiLine = false;
				CWndInput.Instance.m_pValue = sCipher;
				CWndInput.Instance.m_sDescription = CTranslator.Translate("WndAddGroupProperty" + "_" + "547C8252", "Vpišite šifro");
				CWndInput.Instance.m_bCapsLock = true;
				if (CWndInput.Instance.ShowDialog() == DialogResult.OK)
				{
					sCipher = CWndInput.Instance.m_pValue as string;
					// The entered cipher is trimmed before the duplicate check, so " X1" and "X1"
					// clash.
					sCipher = sCipher.Trim();

					for (Int32 iIndex = 0; iIndex < m_pDataGrid.Rows.Count; iIndex++)
					{
						DataGridViewRow pRow = m_pDataGrid.Rows[iIndex];
						if (((pRow.Cells["sCipher"].Value as String) == sCipher))
						{
							CDebug.Show(CTranslator.Translate("WndAddGroupProperty" + "_" + "547C8269", "Šifra že obstaja."), CDebug.Error);
							return;
						}
					}

					m_pDataGrid.CurrentRow.Cells["sCipher"].Value = sCipher;
				}
			}

			base.OnSubmit(sender, e);
		}
		catch (Exception e2)
		{
			string sError = e2.Message + "(" + e2.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	/// <summary>
	/// With disposing true, Destroy runs first and base.Dispose(true) follows in finally, so base
	/// disposal happens even if Destroy throws. The finalizer path only calls base.Dispose(false).
	/// </summary>
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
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

		else
		{
			base.Dispose(false);
		}
	}
}
