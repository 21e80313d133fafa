/*
 * A WinForms window that lists the program's licensed modules and lets the user view, request,
 * import and demo them through the CLicense library. The window is a single shared instance: the
 * constructor builds an HTML-like table layout, a grid and the buttons. InitializeRequests
 * rebuilds the grid from CLicense on load and after every successful button action. In the grid,
 * pStatus colour and bullet markers encode the module state, and the bRequest tick marks which
 * rows become request modules. OnSubmit routes each button to the library, and the nested
 * CMessageProcessor forwards CDebug messages and questions to the program's own message processor.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;

internal partial class CWndLicense : global::System.Windows.Forms.Form
{
	/// <summary>
	/// The one window shared by Instance. The constructor sets it the first time it runs and never
	/// clears it.
	/// </summary>
	internal static global::CWndLicense m_pInstance;

	/// <summary>
	/// Root layout. Cells are looked up by the id attributes of the table markup passed to
	/// Initialize, for example m_pLayout["pRequests"].
	/// </summary>
	internal global::CPanel m_pLayout;

	/// <summary>
	/// Grid with one row per module and key pair. Visible columns show status, title, description,
	/// demo and validity; the hidden ones carry the identifiers that CheckedRequests and the parent
	/// sorting read back.
	/// </summary>
	internal global::CDataGridView m_pRequests;

	internal global::CButton m_pUpdate;

	internal global::CButton m_pImportLicense;

	internal global::CButton m_pSendRequests;

	internal global::CButton m_pExportRequests;

	/// <summary>
	/// Company name field. It sits in the pTitleContainer cell, which InitializeScreen shows only
	/// while both credentials are empty. OnAuthMissing passes its value to the library when a new
	/// user is to be created.
	/// </summary>
	internal global::CTextBox m_pTitle;

	/// <summary>
	/// When true, InitializeRequests ignores CLicense.DisplaySequence. It orders rows by their
	/// chain of parent modules instead and indents child rows.
	/// </summary>
	internal bool m_bSortByParentModules;

	/// <summary>
	/// Licence credentials. InitializeRequests fills them from the library, and SetUserPass writes
	/// them back.
	/// </summary>
	internal global::CTextBox m_pUsername;

	internal global::CTextBox m_pPassword;

	/// <summary>
	/// Builds the form, its layout, the grid columns, the credential fields and the buttons, and
	/// subscribes to the form events and to CLicense.AuthMissing. Errors are reported through
	/// CDebug rather than thrown.
	/// </summary>
	internal CWndLicense()
	{
		// The finally block disposes the form while this stays false. Every path inside the try
		// and the catch sets it to true, so disposal happens only when an exception escapes the
		// catch block itself.
		bool flag = false;
		try
		{
			// Once an instance exists, construction stops here. The new object is neither
			// registered nor filled with controls.
			if (m_pInstance != null)
			{
				flag = true;
				return;
			}
			// The instance registers itself before building anything, so Instance returns this
			// object from here on.
			m_pInstance = this;
			BackColor = global::System.Drawing.Color.White;
			// KeyPreview lets the form receive key presses before the focused control does, so
			// Escape reaches OnKeyDown even while the grid or a text box has focus.
			KeyDown += new global::System.Windows.Forms.KeyEventHandler(OnKeyDown);
			KeyPreview = true;
			MaximizeBox = true;
			MinimizeBox = false;
			FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.Sizable;
			StartPosition = global::System.Windows.Forms.FormStartPosition.CenterScreen;
			Width = 780;
			Height = 580;
			Load += new global::System.EventHandler(OnLoad);
			Shown += new global::System.EventHandler(OnShown);
			Closing += new global::System.ComponentModel.CancelEventHandler(OnClosing);
			// A static event: the library raises it when it needs credentials that are missing,
			// and OnAuthMissing answers it.
			global::CLicense.AuthMissing += new global::CLicense.AuthEventHandler(OnAuthMissing);
			m_pLayout = new global::CPanel();
			// The legend row at the bottom of the markup uses the same two colours and the same
			// "!", "•", "••" and "•••" markers that InitializeRequests writes into pStatus. Change
			// the two together. pTitleContainer starts hidden (display: none) until
			// InitializeScreen shows it.
			m_pLayout.Initialize(string.Concat(new string[]
			{
				string.Concat(new string[]
				{
					"<table><tr height=\"30px\"><td width=\"*\" style=\"padding: 1px; padding-bottom: 0px;\"><table><tr height=\"*\"><td width=\"*\"><table><tr height=\"*\"><td width=\"65px\" valign=\"middle\">",
					global::CTranslator.Translate("WndLicense" + "_" + "4FF872BA", "Up. ime"),
					":</td><td width=\"90px\" id=\"pUsername\"></td><td width=\"55px\" valign=\"middle\">",
					global::CTranslator.Translate("WndLicense" + "_" + "4FF872C2", "Geslo"),
					":</td><td width=\"90px\" id=\"pPassword\"></td></tr></table></td><td width=\"100px\" id=\"pImportLicense\" style=\"padding-right: 1px\"></td><td width=\"100px\" id=\"pUpdate\"></td></tr></table></td></tr><tr height=\"*\"><td width=\"*\" id=\"pRequests\" style=\"padding-top: 1px\"></td></tr><tr height=\"30px\"><td width=\"*\" style=\"padding: 1px\"><table><tr height=\"*\"><td width=\"*\"></td><td width=\"320px\" id=\"pTitleContainer\" style=\"display: none; padding-right: 1px\"><table><tr height=\"*\" style=\"border: 1px solid #808080;\" bgcolor=\""
				}),
				"#FF8C9B",
				string.Concat(new string[]
				{
					"\" ><td width=\"*\" style=\"padding: 3px;\"><table><tr height=\"*\"><td width=\"120px\" style=\"padding-top: 2px\">",
					global::CTranslator.Translate("WndLicense" + "_" + "4CE67FDA", "Naziv podjetja:"),
					"</td><td width=\"*\" id=\"pTitle\"></td></tr></table></td></tr></table></td><td width=\"100px\" id=\"pExportRequests\" style=\"padding-right: 1px\"></td><td width=\"100px\" id=\"pSendRequests\"></td></tr></table></td></tr><tr height=\"34px\" style=\"border-top: 1px solid #808080;\" bgcolor=\"#EAEAEA\"><td width=\"*\" style=\"padding: 1px;\"><table><tr height=\"*\"><td width=\"32px\" bgcolor=\""
				}),
				"#FF8C9B",
				"\"></td><td width=\"82px\" style=\"font-size: 12px;\">",
				global::CTranslator.Translate("WndLicense" + "_" + "4FD600C1", "Modul ni registriran"),
				"</td><td width=\"32px\" bgcolor=\"",
				"#87BDFF",
				"\"></td><td width=\"82px\" style=\"font-size: 12px;\">",
				global::CTranslator.Translate("WndLicense" + "_" + "4FD600CE", "Modul je registriran"),
				"</td><td width=\"32px\" style=\"font-size: 16px; font-weight: bold;\" align=\"center\" valign=\"middle\" bgcolor=\"",
				"#87BDFF",
				"\">",
				"!",
				"</td><td width=\"102px\" style=\"font-size: 12px;\">",
				global::CTranslator.Translate("WndLicense" + "_" + "4FD60905", "Veljavnost modula je potekla"),
				"</td><td width=\"22px\" style=\"font-size: 16px; font-weight: bold\">",
				"•",
				"</td><td width=\"122px\" style=\"font-size: 12px;\">",
				global::CXml.Escape(global::CTranslator.Translate("WndLicense" + "_" + "4CD16A55", "Potrebno je poslati zahtevek za modul")),
				"</td><td width=\"22px\" style=\"font-size: 16px; font-weight: bold\">",
				"••",
				"</td><td width=\"122px\" style=\"font-size: 12px;\">",
				global::CXml.Escape(global::CTranslator.Translate("WndLicense" + "_" + "4CD16A57", "Potrebno je poslati spremembe modula")),
				"</td><td width=\"30px\" style=\"font-size: 16px; font-weight: bold\">",
				"•••",
				"</td><td width=\"122px\" style=\"font-size: 12px;\">",
				global::CXml.Escape(global::CTranslator.Translate("WndLicense" + "_" + "4CD16A56", "Zahtevek je že odposlan")),
				"</td></tr></table></td></tr></table>"
			}));
			Controls.Add(m_pLayout);
			// ReadOnly is false on the grid only so the bRequest checkbox can be ticked. Every
			// other column is set ReadOnly one by one below.
			m_pRequests = new global::CDataGridView();
			m_pRequests.AllowUserToAddRows = false;
			m_pRequests.AllowUserToDeleteRows = false;
			m_pRequests.AllowUserToResizeRows = false;
			m_pRequests.AllowUserToResizeColumns = false;
			m_pRequests.ReadOnly = false;
			m_pLayout["pRequests"].Controls.Add(m_pRequests);
			// Status column. Its back colour tells registered (blue) from not registered (pink),
			// and its text holds one of the bullet markers or "!".
			global::CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn = new global::CDataGridViewTextBoxColumn("pStatus", global::CTranslator.Translate("WndLicense" + "_" + "4FD5FF7B", "Stanje modula"), typeof(object), null);
			cDataGridViewTextBoxColumn.Width = 60;
			cDataGridViewTextBoxColumn.Visible = true;
			cDataGridViewTextBoxColumn.ReadOnly = true;
			cDataGridViewTextBoxColumn.DefaultCellStyle.Font = new global::System.Drawing.Font("Arial", 16f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Pixel);
			cDataGridViewTextBoxColumn.DefaultCellStyle.Alignment = global::System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			m_pRequests.Columns.Add(cDataGridViewTextBoxColumn);
			// Hidden columns that hold identifiers. sModule and sKey together identify a row,
			// iDisplaySequence is the first sort key, and the two parent columns feed the
			// parent-chain sorting.
			global::CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn2 = new global::CDataGridViewTextBoxColumn("sModule", "sModule", typeof(string), null);
			cDataGridViewTextBoxColumn2.Visible = false;
			cDataGridViewTextBoxColumn2.ReadOnly = true;
			m_pRequests.Columns.Add(cDataGridViewTextBoxColumn2);
			global::CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn3 = new global::CDataGridViewTextBoxColumn("iDisplaySequence", "iDisplaySequence", typeof(int), null);
			cDataGridViewTextBoxColumn3.Visible = false;
			cDataGridViewTextBoxColumn3.ReadOnly = true;
			m_pRequests.Columns.Add(cDataGridViewTextBoxColumn3);
			global::CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn4 = new global::CDataGridViewTextBoxColumn("sCustomData", "sCustomData", typeof(string), null);
			cDataGridViewTextBoxColumn4.Visible = false;
			cDataGridViewTextBoxColumn4.ReadOnly = true;
			m_pRequests.Columns.Add(cDataGridViewTextBoxColumn4);
			global::CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn5 = new global::CDataGridViewTextBoxColumn("sParentModuleModule", "sParentModuleModule", typeof(string), null);
			cDataGridViewTextBoxColumn5.Visible = false;
			cDataGridViewTextBoxColumn5.ReadOnly = true;
			m_pRequests.Columns.Add(cDataGridViewTextBoxColumn5);
			global::CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn6 = new global::CDataGridViewTextBoxColumn("sParentModuleKey", "sParentModuleKey", typeof(string), null);
			cDataGridViewTextBoxColumn6.Visible = false;
			cDataGridViewTextBoxColumn6.ReadOnly = true;
			m_pRequests.Columns.Add(cDataGridViewTextBoxColumn6);
			global::CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn7 = new global::CDataGridViewTextBoxColumn("sKey", "sKey", typeof(string), null);
			cDataGridViewTextBoxColumn7.Visible = false;
			cDataGridViewTextBoxColumn7.ReadOnly = true;
			m_pRequests.Columns.Add(cDataGridViewTextBoxColumn7);
			global::CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn8 = new global::CDataGridViewTextBoxColumn("sTitle", global::CTranslator.Translate("WndLicense" + "_" + "4C8E293B", "Naziv"), typeof(string), null);
			cDataGridViewTextBoxColumn8.Width = 160;
			cDataGridViewTextBoxColumn8.m_bMarked = true;
			cDataGridViewTextBoxColumn8.Visible = true;
			cDataGridViewTextBoxColumn8.ReadOnly = true;
			m_pRequests.Columns.Add(cDataGridViewTextBoxColumn8);
			global::CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn9 = new global::CDataGridViewTextBoxColumn("sDescription", global::CTranslator.Translate("WndLicense" + "_" + "4CA33EA9", "Opis"), typeof(string), null);
			cDataGridViewTextBoxColumn9.m_bFill = true;
			cDataGridViewTextBoxColumn9.ReadOnly = true;
			m_pRequests.Columns.Add(cDataGridViewTextBoxColumn9);
			global::CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn10 = new global::CDataGridViewTextBoxColumn("sCaption", "sCaption", typeof(string), null);
			cDataGridViewTextBoxColumn10.ReadOnly = true;
			cDataGridViewTextBoxColumn10.Visible = false;
			m_pRequests.Columns.Add(cDataGridViewTextBoxColumn10);
			// Demo column. For unregistered rows that match a request, InitializeRequests puts an
			// activation button, the remaining demo days or an expiry label here.
			global::CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn11 = new global::CDataGridViewTextBoxColumn("pDemo", "Demo", typeof(object), null);
			cDataGridViewTextBoxColumn11.Width = 60;
			cDataGridViewTextBoxColumn11.ReadOnly = true;
			m_pRequests.Columns.Add(cDataGridViewTextBoxColumn11);
			// Validity date shown as day.month.year. The two fixed dates in m_pTranslates display
			// as the translated "not valid" and "always valid" labels instead of as dates.
			global::CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn12 = new global::CDataGridViewTextBoxColumn("pValidTo", global::CTranslator.Translate("WndLicense" + "_" + "4FD6069D", "Veljaven do"), typeof(global::System.DateTime), "dd.MM.yyyy");
			cDataGridViewTextBoxColumn12.Width = 100;
			cDataGridViewTextBoxColumn12.ReadOnly = true;
			cDataGridViewTextBoxColumn12.m_pTranslates = new global::System.Collections.Hashtable();
			cDataGridViewTextBoxColumn12.m_pTranslates[new global::System.DateTime(1970, 1, 1)] = global::CTranslator.Translate("WndLicense" + "_" + "4FD1D01A", "Ni veljaven");
			cDataGridViewTextBoxColumn12.m_pTranslates[new global::System.DateTime(2070, 1, 1)] = global::CTranslator.Translate("WndLicense" + "_" + "4FD1D01D", "Vedno veljaven");
			m_pRequests.Columns.Add(cDataGridViewTextBoxColumn12);
			// The only editable column. CheckedRequests turns each ticked row into a request
			// module.
			global::CDataGridViewCheckBoxColumn cDataGridViewCheckBoxColumn = new global::CDataGridViewCheckBoxColumn("bRequest", global::CTranslator.Translate("WndLicense" + "_" + "4CA4A43B", "Pošlji zahtevek"));
			cDataGridViewCheckBoxColumn.Width = 80;
			cDataGridViewCheckBoxColumn.ReadOnly = false;
			m_pRequests.Columns.Add(cDataGridViewCheckBoxColumn);
			m_pUsername = new global::CTextBox(typeof(string));
			m_pUsername.m_bCapsLock = true;
			m_pUsername.ValueChanged += new global::System.EventHandler(OnValueChanged);
			m_pUsername.Font = new global::System.Drawing.Font("Arial", 16f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Pixel);
			m_pLayout["pUsername"].Controls.Add(m_pUsername);
			m_pPassword = new global::CTextBox(typeof(string));
			// The password field masks its input. Both credential fields call OnValueChanged so
			// the company-name cell can be shown or hidden.
			m_pPassword.PasswordChar = '•';
			m_pPassword.m_bCapsLock = true;
			m_pPassword.ValueChanged += new global::System.EventHandler(OnValueChanged);
			m_pPassword.Font = new global::System.Drawing.Font("Arial", 16f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Pixel);
			m_pLayout["pPassword"].Controls.Add(m_pPassword);
			m_pTitle = new global::CTextBox(typeof(string));
			m_pLayout["pTitle"].Controls.Add(m_pTitle);
			// All four buttons share OnSubmit, which tells them apart by comparing the sender to
			// these fields.
			m_pUpdate = new global::CButton();
			m_pUpdate.Submit += new global::System.EventHandler(OnSubmit);
			m_pUpdate.Text = global::CTranslator.Translate("WndLicense" + "_" + "4CBEE415", "Osveži licenco");
			m_pLayout["pUpdate"].Controls.Add(m_pUpdate);
			m_pImportLicense = new global::CButton();
			m_pImportLicense.Submit += new global::System.EventHandler(OnSubmit);
			m_pImportLicense.Text = global::CTranslator.Translate("WndLicense" + "_" + "4CEE6674", "Uvoz licence");
			m_pLayout["pImportLicense"].Controls.Add(m_pImportLicense);
			m_pExportRequests = new global::CButton();
			m_pExportRequests.Submit += new global::System.EventHandler(OnSubmit);
			m_pExportRequests.Text = global::CTranslator.Translate("WndLicense" + "_" + "4CEE60A9", "Izvoz zahtevkov");
			m_pLayout["pExportRequests"].Controls.Add(m_pExportRequests);
			m_pSendRequests = new global::CButton();
			m_pSendRequests.Submit += new global::System.EventHandler(OnSubmit);
			m_pSendRequests.Text = global::CTranslator.Translate("WndLicense" + "_" + "4CA3568B", "Pošlji zahtevke");
			m_pLayout["pSendRequests"].Controls.Add(m_pSendRequests);
			flag = true;
		}
		catch (global::System.Exception ex)
		{
			// Every handler in this class reports errors the same way: message and both stack
			// traces to the debug output, the log, a mail and an error box.
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + global::System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				base.Dispose(true);
			}
		}
	}

	private void fg()
	{
		try
		{
		}
		catch (global::System.Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + global::System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}

	/// <summary>
	/// Returns the shared window and creates it on first use. Creation errors are reported, and
	/// whatever m_pInstance then holds is returned.
	/// </summary>
	internal static global::CWndLicense Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
				{
					m_pInstance = new global::CWndLicense();
				}
			}
			catch (global::System.Exception ex)
			{
				string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + global::System.Environment.StackTrace;
				CDebug.Debug(text);
				CDebug.Write(text);
				CDebug.SendMail("Debug report", text);
				CDebug.Show(text, CDebug.Error);
			}
			return m_pInstance;
		}
	}

	/// <summary>
	/// Rebuilds the grid in four steps. It adds a row for each module the library lists. It merges
	/// in the pending requests, adding rows and marking changes. Optionally it reorders by parent
	/// chain. Finally it sorts and restores the selection and scroll position.
	/// </summary>
	internal void InitializeRequests()
	{
		try
		{
			// The selection is restored by row index after the rebuild, not by module. If the rows
			// move, the cursor lands on whatever row now has that index.
			int num = 0;
			if (m_pRequests.CurrentRow != null)
			{
				num = m_pRequests.CurrentRow.Index;
			}
			// Clearing the rows resets the scroll position, so it is saved first and restored near
			// the end.
			m_pRequests.SaveScrollBarPosition();
			m_pRequests.Rows.Clear();
			// Reloads the licence before anything is read, so the rows reflect what is currently
			// stored.
			global::CLicense.Load();
			if (global::CLicense.Title == null || global::CLicense.Title.Equals(""))
			{
				Text = global::CTranslator.Translate("WndLicense" + "_" + "4C8E1509", "Licenca");
			}
			else
			{
				Text = global::CTranslator.Translate("WndLicense" + "_" + "4C8E1509", "Licenca") + ": " + global::CLicense.Title.ToUpper();
			}
			// The library supplies the stored credentials through this event. They are copied into
			// the fields, which also updates the company-name visibility through OnValueChanged.
			global::CLicense.LicenseEventArgs licenseEventArgs = global::CLicense.RaiseLoadLicense();
			m_pUsername.m_pValue = licenseEventArgs.Username;
			m_pPassword.m_pValue = licenseEventArgs.Password;
			// Maps a module name to its position in CLicense.DisplaySequence. Null and empty
			// entries are skipped, and a name listed twice keeps its last position.
			global::System.Collections.Generic.Dictionary<string, int> dictionary = new global::System.Collections.Generic.Dictionary<string, int>();
			for (int i = 0; i < global::CLicense.DisplaySequence.Count; i++)
			{
				string text = global::CLicense.DisplaySequence[i];
				if (text != null && !text.Equals(""))
				{
					dictionary[text] = i;
				}
			}
			// Modules() gives group names, and Modules(name) gives the entries for that group.
			// Each entry gets its own row, so one module with several keys yields several rows.
			string[] array = global::CLicense.Modules();
			for (int j = 0; j < array.Length; j++)
			{
				string text2 = array[j];
				global::System.Collections.Generic.List<global::CLicense.CModule> list = global::CLicense.Modules(text2);
				for (int k = 0; k < list.Count; k++)
				{
					global::CLicense.CModule cModule = list[k];
					int num2 = m_pRequests.Rows.Add();
					global::System.Windows.Forms.DataGridViewRow dataGridViewRow = m_pRequests.Rows[num2];
					// Rows whose module is not in DisplaySequence, or all rows when sorting by
					// parents, get a null sequence. The comparer places these after the numbered
					// rows.
					int? num3 = null;
					if (!m_bSortByParentModules && dictionary.ContainsKey(cModule.Module))
					{
						num3 = new int?(dictionary[cModule.Module]);
					}
					// pStatus starts empty. It only gets "!" (registered but expired) or "•••"
					// (not registered, request already sent) below.
					dataGridViewRow.Cells["pStatus"].Value = null;
					dataGridViewRow.Cells["sModule"].Value = cModule.Module;
					dataGridViewRow.Cells["iDisplaySequence"].Value = num3;
					dataGridViewRow.Cells["sKey"].Value = cModule.Key;
					dataGridViewRow.Cells["sTitle"].Value = cModule.Module;
					dataGridViewRow.Cells["sDescription"].Value = cModule.Description;
					dataGridViewRow.Cells["sCaption"].Value = cModule.Caption;
					dataGridViewRow.Cells["bRequest"].Value = false;
					global::System.DateTime realValidTo = cModule.RealValidTo;
					dataGridViewRow.Cells["pValidTo"].Value = realValidTo;
					global::System.DateTime realValidTo2 = cModule.RealValidTo;
					// A validity date earlier than the date CDate.Date gives for now turns the
					// date red. Example: a module valid to the 10th and viewed on the 11th shows a
					// red date.
					if (global::CDate.Date(global::System.DateTime.Now) > realValidTo2)
					{
						global::System.Drawing.Color foreColor = global::System.Drawing.Color.Red;
						dataGridViewRow.Cells["pValidTo"].Style.ForeColor = foreColor;
						global::System.Drawing.Color selectionForeColor = global::System.Drawing.Color.Red;
						dataGridViewRow.Cells["pValidTo"].Style.SelectionForeColor = selectionForeColor;
					}
					// Registered rows are blue and get "!" when expired. Unregistered rows are
					// pink and get "•••" when cModule.Request is set.
					if (cModule.RealRegistered)
					{
						global::System.Drawing.Color backColor = global::System.Drawing.ColorTranslator.FromHtml("#87BDFF");
						dataGridViewRow.Cells["pStatus"].Style.BackColor = backColor;
						global::System.Drawing.Color selectionBackColor = global::System.Drawing.ColorTranslator.FromHtml("#87BDFF");
						dataGridViewRow.Cells["pStatus"].Style.SelectionBackColor = selectionBackColor;
						global::System.DateTime realValidTo3 = cModule.RealValidTo;
						if (global::CDate.Date(global::System.DateTime.Now) > realValidTo3)
						{
							dataGridViewRow.Cells["pStatus"].Value = "!";
						}
					}
					else
					{
						global::System.Drawing.Color selectionBackColor = global::System.Drawing.ColorTranslator.FromHtml("#FF8C9B");
						dataGridViewRow.Cells["pStatus"].Style.BackColor = selectionBackColor;
						global::System.Drawing.Color backColor = global::System.Drawing.ColorTranslator.FromHtml("#FF8C9B");
						dataGridViewRow.Cells["pStatus"].Style.SelectionBackColor = backColor;
						if (cModule.Request)
						{
							dataGridViewRow.Cells["pStatus"].Value = "•••";
						}
					}
				}
			}
			// Lets handlers fill CLicense.Requests before they are merged into the grid.
			global::CLicense.RaiseFillRequests();
			for (int k = 0; k < global::CLicense.Requests.Count; k++)
			{
				global::CLicense.CModule cModule = global::CLicense.Requests[k];
				global::System.Windows.Forms.DataGridViewRow dataGridViewRow = null;
				// Finds the first row with the same module and key. Later rows with the same pair
				// are ignored.
				for (int l = 0; l < m_pRequests.Rows.Count; l++)
				{
					global::System.Windows.Forms.DataGridViewRow dataGridViewRow2 = m_pRequests.Rows[l];
					if (dataGridViewRow2.Cells["sModule"].Value as string == cModule.Module && dataGridViewRow2.Cells["sKey"].Value as string == cModule.Key)
					{
						if (dataGridViewRow == null)
						{
							dataGridViewRow = dataGridViewRow2;
						}
					}
				}
				global::System.Windows.Forms.DataGridViewRow dataGridViewRow3 = null;
				if (dataGridViewRow != null)
				{
					dataGridViewRow3 = dataGridViewRow;
				}
				else
				{
					// A request with no matching licensed module gets a new pink row with "•",
					// meaning a request for the module still has to be sent. Its description and
					// caption start empty, so they are filled by the comparisons below.
					int num4 = m_pRequests.Rows.Add();
					dataGridViewRow3 = m_pRequests.Rows[num4];
					int? num5 = null;
					if (!m_bSortByParentModules && dictionary.ContainsKey(cModule.Module))
					{
						num5 = new int?(dictionary[cModule.Module]);
					}
					dataGridViewRow3.Cells["sModule"].Value = cModule.Module;
					dataGridViewRow3.Cells["iDisplaySequence"].Value = num5;
					dataGridViewRow3.Cells["sKey"].Value = cModule.Key;
					dataGridViewRow3.Cells["sTitle"].Value = cModule.Module;
					global::System.Drawing.Color backColor = global::System.Drawing.ColorTranslator.FromHtml("#FF8C9B");
					dataGridViewRow3.Cells["pStatus"].Style.BackColor = backColor;
					global::System.Drawing.Color selectionBackColor = global::System.Drawing.ColorTranslator.FromHtml("#FF8C9B");
					dataGridViewRow3.Cells["pStatus"].Style.SelectionBackColor = selectionBackColor;
					dataGridViewRow3.Cells["pStatus"].Value = "•";
				}
				// A description or caption that differs from the row's values is copied in. The
				// row is marked "••" (changes to send) only if it has no marker yet, so "•", "!"
				// and "•••" are kept.
				if (cModule.Description != dataGridViewRow3.Cells["sDescription"].Value as string)
				{
					dataGridViewRow3.Cells["sDescription"].Value = cModule.Description;
					if (dataGridViewRow3.Cells["pStatus"].Value == null || dataGridViewRow3.Cells["pStatus"].Value.Equals(""))
					{
						dataGridViewRow3.Cells["pStatus"].Value = "••";
					}
				}
				dataGridViewRow3.Cells["sCustomData"].Value = cModule.CustomData;
				if (cModule.ParentModule != null)
				{
					dataGridViewRow3.Cells["sParentModuleModule"].Value = cModule.ParentModule.Module;
					dataGridViewRow3.Cells["sParentModuleKey"].Value = cModule.ParentModule.Key;
				}
				if (cModule.Caption != dataGridViewRow3.Cells["sCaption"].Value as string)
				{
					dataGridViewRow3.Cells["sCaption"].Value = cModule.Caption;
					if (dataGridViewRow3.Cells["pStatus"].Value == null || dataGridViewRow3.Cells["pStatus"].Value.Equals(""))
					{
						dataGridViewRow3.Cells["pStatus"].Value = "••";
					}
				}
				// Rows marked "•" or "••" are ticked for sending. Every other request row is
				// unticked. Rows that match no request keep the false set in the first loop.
				if (dataGridViewRow3.Cells["pStatus"].Value as string == "•" || dataGridViewRow3.Cells["pStatus"].Value as string == "••")
				{
					dataGridViewRow3.Cells["bRequest"].Value = true;
				}
				else
				{
					dataGridViewRow3.Cells["bRequest"].Value = false;
				}
				// The pink back colour set above is the test for "not registered". Only rows
				// matched by a request reach this demo handling.
				global::System.Drawing.Color notRegisteredColor = global::System.Drawing.ColorTranslator.FromHtml("#FF8C9B");
				if (dataGridViewRow3.Cells["pStatus"].Style.BackColor == notRegisteredColor)
				{
					string text3 = dataGridViewRow3.Cells["sModule"].Value as string;
					string text4 = dataGridViewRow3.Cells["sKey"].Value as string;
					// Modules(module, key) looks up the library's entry for the row. An available
					// demo gets a "Vklopi" button whose m_pData carries "Demo", the module and the
					// key; OnSubmit recognises that array.
					if (global::CLicense.Modules(text3, text4).DemoAvailable)
					{
						global::CButton cButton = new global::CButton();
						cButton.Text = global::CTranslator.Translate("WndLicense" + "_" + "4CD42713", "Vklopi");
						cButton.Submit += new global::System.EventHandler(OnSubmit);
						cButton.m_pData = new string[]
						{
							"Demo",
							text3,
							text4
						};
						global::CDataGridViewControlCell cDataGridViewControlCell = new global::CDataGridViewControlCell();
						cDataGridViewControlCell.Container.Controls.Add(cButton);
						dataGridViewRow3.Cells["pDemo"] = cDataGridViewControlCell;
					}
					else if (global::CLicense.Modules(text3, text4).IsDemo)
					{
						// The text is "Še " followed by the number of days left: 2 and more take
						// the plural word, 1 the singular, and 0 the word for today. Example: 5
						// days gives "Še 5 dni".
						int demoDaysToExpire = global::CLicense.Modules(text3, text4).DemoDaysToExpire;
						string text5 = global::CTranslator.Translate("WndLicense" + "_" + "4CD41E33", "Še ");
						if (demoDaysToExpire >= 2)
						{
							text5 += demoDaysToExpire.ToString() + " " + global::CTranslator.Translate("WndLicense" + "_" + "4CD41E37", "dni");
						}
						else if (demoDaysToExpire == 1)
						{
							text5 += demoDaysToExpire.ToString() + " " + global::CTranslator.Translate("WndLicense" + "_" + "4CD41E39", "dan");
						}
						else if (demoDaysToExpire == 0)
						{
							text5 += global::CTranslator.Translate("WndLicense" + "_" + "4CD41E3B", "danes");
						}
						dataGridViewRow3.Cells["pDemo"].Value = text5;
					}
					else
					{
						// Neither available nor running: the demo column shows the translated
						// "expired" label in red.
						global::System.Drawing.Color foreColor = global::System.Drawing.Color.Red;
						dataGridViewRow3.Cells["pDemo"].Style.ForeColor = foreColor;
						global::System.Drawing.Color selectionForeColor = global::System.Drawing.Color.Red;
						dataGridViewRow3.Cells["pDemo"].Style.SelectionForeColor = selectionForeColor;
						dataGridViewRow3.Cells["pDemo"].Value = global::CTranslator.Translate("WndLicense" + "_" + "4CD400A4", "Potekel");
					}
				}
			}
			// Builds a path for each row by prefixing its ancestors' module/key pairs. Sorting
			// these paths places each child right after its parent chain.
			if (m_bSortByParentModules)
			{
				// Index from "module/key" to row, used to walk up the parent chain.
				global::System.Collections.Hashtable hashtable = new global::System.Collections.Hashtable();
				for (int v = 0; v < m_pRequests.Rows.Count; v++)
				{
					global::System.Windows.Forms.DataGridViewRow dataGridViewRow4 = m_pRequests.Rows[v];
					string text3 = dataGridViewRow4.Cells["sModule"].Value as string;
					string text4 = dataGridViewRow4.Cells["sKey"].Value as string;
					string key = string.Format("{0}/{1}", text3, text4);
					hashtable[key] = dataGridViewRow4;
				}
				global::System.Collections.Hashtable hashtable2 = new global::System.Collections.Hashtable();
				global::System.Collections.ArrayList arrayList = new global::System.Collections.ArrayList();
				for (int w = 0; w < m_pRequests.Rows.Count; w++)
				{
					global::System.Windows.Forms.DataGridViewRow dataGridViewRow5 = m_pRequests.Rows[w];
					string text3 = dataGridViewRow5.Cells["sModule"].Value as string;
					string text4 = dataGridViewRow5.Cells["sKey"].Value as string;
					string text6 = string.Format("{0}/{1}", text3, text4);
					string text7 = dataGridViewRow5.Cells["sParentModuleModule"].Value as string;
					string text8 = dataGridViewRow5.Cells["sParentModuleKey"].Value as string;
					// Climbs while both parent fields are non-empty. The climb stops when the
					// parent's row is not in the grid, and the path keeps the parent already
					// prefixed. Example: B/2 with parent A/1, which has no parent, gives
					// "A/1/B/2".
					while (text7 != null && !text7.Equals("") && text8 != null && !text8.Equals(""))
					{
						text6 = string.Format("{0}/{1}/{2}", text7, text8, text6);
						string key2 = string.Format("{0}/{1}", text7, text8);
						global::System.Windows.Forms.DataGridViewRow dataGridViewRow6 = hashtable[key2] as global::System.Windows.Forms.DataGridViewRow;
						if (dataGridViewRow6 == null)
						{
							break;
						}
						text7 = dataGridViewRow6.Cells["sParentModuleModule"].Value as string;
						text8 = dataGridViewRow6.Cells["sParentModuleKey"].Value as string;
					}
					// Paths are the sort keys. The ArrayList default sort compares them as
					// strings.
					hashtable2[text6] = dataGridViewRow5;
					arrayList.Add(text6);
				}
				arrayList.Sort();
				for (int num6 = 0; num6 < arrayList.Count; num6++)
				{
					string text9 = arrayList[num6] as string;
					global::System.Windows.Forms.DataGridViewRow dataGridViewRow7 = hashtable2[text9] as global::System.Windows.Forms.DataGridViewRow;
					// The sorted position becomes iDisplaySequence, so the final comparer keeps
					// this order.
					dataGridViewRow7.Cells["iDisplaySequence"].Value = num6;
					// Indentation is 10 pixels for each ancestor. "A/1" splits into 2 parts,
					// giving 2/2-1 = 0 pixels, while "A/1/B/2" splits into 4, giving 10 pixels.
					global::System.Windows.Forms.Padding padding = new global::System.Windows.Forms.Padding((text9.Split(new char[]
					{
						'/'
					}).Length / 2 - 1) * 10, 0, 0, 0);
					dataGridViewRow7.Cells["sTitle"].Style.Padding = padding;
					global::System.Windows.Forms.Padding padding2 = new global::System.Windows.Forms.Padding((text9.Split(new char[]
					{
						'/'
					}).Length / 2 - 1) * 10, 0, 0, 0);
					dataGridViewRow7.Cells["sDescription"].Style.Padding = padding2;
				}
			}
			// Final order: display sequence, with unsequenced rows last, then module, description
			// and key.
			global::CDataGridViewComparer cDataGridViewComparer = new global::CDataGridViewComparer();
			cDataGridViewComparer.m_aColumns.Add(new global::CComparer.Column("iDisplaySequence", global::CComparer.NullsAtEnd));
			cDataGridViewComparer.m_aColumns.Add(new global::CComparer.Column("sModule", global::CComparer.Default));
			cDataGridViewComparer.m_aColumns.Add(new global::CComparer.Column("sDescription", global::CComparer.NullsAtEnd));
			cDataGridViewComparer.m_aColumns.Add(new global::CComparer.Column("sKey", global::CComparer.NullsAtEnd));
			m_pRequests.Sort(cDataGridViewComparer);
			// The old row index is reused only if the rebuilt grid still has that many rows.
			if (num < m_pRequests.Rows.Count)
			{
				m_pRequests.CurrentCell = m_pRequests["sTitle", num];
			}
			m_pRequests.LoadScrollBarPosition();
			// Runs last so the company-name cell matches the credentials just loaded.
			InitializeScreen();
		}
		catch (global::System.Exception ex)
		{
			string text10 = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + global::System.Environment.StackTrace;
			CDebug.Debug(text10);
			CDebug.Write(text10);
			CDebug.SendMail("Debug report", text10);
			CDebug.Show(text10, CDebug.Error);
		}
	}

	/// <summary>
	/// Validates both credential fields and saves them through the library's save event. It returns
	/// true only when both are non-empty and the save succeeds, and it shows the reason for any
	/// failure.
	/// </summary>
	[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
	internal bool SetUserPass()
	{
		bool result;
		try
		{
			string text = m_pUsername.m_pValue as string;
			// Username is checked before password, so when both are empty only the username
			// message appears.
			if (text == null || text.Equals(""))
			{
				CDebug.Show(global::CTranslator.Translate("WndLicense" + "_" + "4FF8766E", "Uporabniško ime ni podano."), CDebug.Error);
				result = false;
			}
			else
			{
				string text2 = m_pPassword.m_pValue as string;
				if (text2 == null || text2.Equals(""))
				{
					CDebug.Show(global::CTranslator.Translate("WndLicense" + "_" + "4FF87684", "Geslo ni podano."), CDebug.Error);
					result = false;
				}
				else
				{
					// Starts from the stored licence data, so saving changes only the credentials
					// and keeps the rest.
					global::CLicense.LicenseEventArgs licenseEventArgs = global::CLicense.RaiseLoadLicense();
					licenseEventArgs.Username = text;
					licenseEventArgs.Password = text2;
					if (!global::CLicense.RaiseSaveLicense(licenseEventArgs))
					{
						CDebug.Show(global::CTranslator.Translate("WndLicense" + "_" + "4FF876A5", "Napaka pri shranjevanju uporabniškega imena in gesla."), CDebug.Error);
						result = false;
					}
					else
					{
						result = true;
					}
				}
			}
		}
		catch (global::System.Exception ex)
		{
			string text3 = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + global::System.Environment.StackTrace;
			CDebug.Debug(text3);
			CDebug.Write(text3);
			CDebug.SendMail("Debug report", text3);
			CDebug.Show(text3, CDebug.Error);
			result = false;
		}
		return result;
	}

	/// <summary>
	/// The ticked requests of the grid, as modules for the licence library.
	/// </summary>
	internal global::System.Collections.Generic.List<global::CLicense.CModule> CheckedRequests()
	{
		global::System.Collections.Generic.List<global::CLicense.CModule> list = new global::System.Collections.Generic.List<global::CLicense.CModule>();
		try
		{
			// Commits a checkbox that is still being edited. Without this, the tick just clicked
			// would not be read.
			m_pRequests.EndEdit();
			for (int i = 0; i < m_pRequests.Rows.Count; i++)
			{
				global::System.Windows.Forms.DataGridViewRow dataGridViewRow = m_pRequests.Rows[i];
				// Only cells holding a boolean true count. Null or non-boolean values are skipped.
				if (!(dataGridViewRow.Cells["bRequest"].Value is bool) || !(bool)dataGridViewRow.Cells["bRequest"].Value)
				{
					continue;
				}
				// A new module is built from the row's cells and flagged Request. Validity and
				// parent data are not carried over.
				global::CLicense.CModule cModule = new global::CLicense.CModule();
				cModule.Module = dataGridViewRow.Cells["sModule"].Value as string;
				cModule.Key = dataGridViewRow.Cells["sKey"].Value as string;
				cModule.Description = dataGridViewRow.Cells["sDescription"].Value as string;
				cModule.Caption = dataGridViewRow.Cells["sCaption"].Value as string;
				cModule.CustomData = dataGridViewRow.Cells["sCustomData"].Value as string;
				cModule.Request = true;
				list.Add(cModule);
			}
		}
		catch (global::System.Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + global::System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
		return list;
	}

	/// <summary>
	/// The four buttons and the demo buttons of the grid. "Osveži licenco" stores the entered
	/// credentials (when any are entered) and loads the licence again; "Uvoz licence" hands a
	/// licence file to the library; "Izvoz zahtevkov" and "Pošlji zahtevke" pass the ticked
	/// requests to the library, to a file or to the licence server; "Vklopi" starts a module's
	/// demo. Whatever the library refuses is shown with its reason (CLicense.LastError) and the
	/// grid stays as it was.
	/// </summary>
	internal void OnSubmit(object a, global::System.EventArgs b)
	{
		try
		{
			// Credentials are saved only if at least one field is filled. SetUserPass then
			// requires both, so a username without a password stops here with an error and the
			// grid is not reloaded. With both fields empty the grid is simply reloaded.
			if (a == m_pUpdate)
			{
				string text = m_pUsername.m_pValue as string;
				string text2 = m_pPassword.m_pValue as string;
				if ((text != null && !text.Equals("")) || (text2 != null && !text2.Equals("")))
				{
					if (!SetUserPass())
					{
						return;
					}
				}
				InitializeRequests();
				return;
			}
			if (a == m_pImportLicense)
			{
				global::System.Windows.Forms.OpenFileDialog openFileDialog = new global::System.Windows.Forms.OpenFileDialog();
				openFileDialog.Title = global::CTranslator.Translate("WndLicense" + "_" + "4CEE6674", "Uvoz licence");
				if (openFileDialog.ShowDialog(this) != global::System.Windows.Forms.DialogResult.OK)
				{
					return;
				}
				// The library checks the licence when it is loaded again; here it is only stored
				// with the credentials it belongs to.
				global::CLicense.LicenseEventArgs licenseEventArgs = global::CLicense.RaiseLoadLicense();
				// The whole file is read as text into the License field.
				licenseEventArgs.License = global::System.IO.File.ReadAllText(openFileDialog.FileName);
				if (!global::CLicense.RaiseSaveLicense(licenseEventArgs))
				{
					CDebug.Show(global::CTranslator.Translate("WndLicense" + "_" + "IMPORTERROR", "Licence ni mogoče uvoziti.") + "\n" + global::CLicense.LastError, CDebug.Error);
					return;
				}
				InitializeRequests();
				return;
			}
			if (a == m_pExportRequests || a == m_pSendRequests)
			{
				// The ticked rows are read before any file dialog or credential check, so an empty
				// selection is reported first.
				global::System.Collections.Generic.List<global::CLicense.CModule> list = CheckedRequests();
				if (list.Count == 0)
				{
					CDebug.Show(global::CTranslator.Translate("WndLicense" + "_" + "NOREQUESTS", "Ni označenih zahtevkov."), CDebug.Error);
					return;
				}
				bool flag;
				if (a == m_pExportRequests)
				{
					global::System.Windows.Forms.SaveFileDialog saveFileDialog = new global::System.Windows.Forms.SaveFileDialog();
					saveFileDialog.Title = global::CTranslator.Translate("WndLicense" + "_" + "4CEE60A9", "Izvoz zahtevkov");
					if (saveFileDialog.ShowDialog(this) != global::System.Windows.Forms.DialogResult.OK)
					{
						return;
					}
					flag = global::CLicense.ExportRequests(list, saveFileDialog.FileName);
				}
				else
				{
					// Requests go out under the licence user, so the entered credentials are
					// stored first.
					if (!SetUserPass())
					{
						return;
					}
					flag = global::CLicense.SendRequests(list);
				}
				if (!flag)
				{
					CDebug.Show(global::CTranslator.Translate("WndLicense" + "_" + "REQUESTSERROR", "Zahtevkov ni mogoče poslati.") + "\n" + global::CLicense.LastError, CDebug.Error);
					return;
				}
				InitializeRequests();
				return;
			}
			// Any other CButton is treated as a grid demo button. Its m_pData must be exactly
			// three strings starting with "Demo", as set in InitializeRequests.
			global::CButton cButton = a as global::CButton;
			string[] array = (cButton != null) ? (cButton.m_pData as string[]) : null;
			if (array != null && array.Length == 3 && array[0] == "Demo")
			{
				if (!global::CLicense.ActivateDemo(array[1], array[2]))
				{
					CDebug.Show(global::CTranslator.Translate("WndLicense" + "_" + "DEMOERROR", "Preizkusne različice modula ni mogoče vklopiti.") + "\n" + global::CLicense.LastError, CDebug.Error);
					return;
				}
				InitializeRequests();
			}
		}
		catch (global::System.Exception ex)
		{
			string text3 = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + global::System.Environment.StackTrace;
			CDebug.Debug(text3);
			CDebug.Write(text3);
			CDebug.SendMail("Debug report", text3);
			CDebug.Show(text3, CDebug.Error);
		}
	}

	/// <summary>
	/// Shows the company-name cell only while both credentials are empty. That is the situation in
	/// which OnAuthMissing may ask to create a user with that name.
	/// </summary>
	internal void InitializeScreen()
	{
		try
		{
			string text = m_pUsername.m_pValue as string;
			string password = m_pPassword.m_pValue as string;
			if ((text == null || text.Equals("")) && (password == null || password.Equals("")))
			{
				m_pLayout["pTitleContainer"].m_bVisible = true;
				return;
			}
			m_pLayout["pTitleContainer"].m_bVisible = false;
		}
		catch (global::System.Exception ex)
		{
			string text2 = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + global::System.Environment.StackTrace;
			CDebug.Debug(text2);
			CDebug.Write(text2);
			CDebug.SendMail("Debug report", text2);
			CDebug.Show(text2, CDebug.Error);
		}
	}

	/// <summary>
	/// Installs this window's message processor for CDebug if none is set, so later CDebug.Show and
	/// CDebug.Question calls go through it. Then it fills the grid and centres the window.
	/// </summary>
	internal void OnLoad(object a, global::System.EventArgs b)
	{
		try
		{
			if (CDebug.m_pMessageProcessor == null)
			{
				CDebug.m_pMessageProcessor = new CWndLicense.CMessageProcessor();
			}
			InitializeRequests();
			CenterToScreen();
		}
		catch (global::System.Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + global::System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}

	/// <summary>
	/// Loads the licence again as the window closes. Nothing is cancelled.
	/// </summary>
	internal void OnClosing(object a, global::System.ComponentModel.CancelEventArgs b)
	{
		try
		{
			global::CLicense.Load();
		}
		catch (global::System.Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + global::System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}

	/// <summary>
	/// Gives the grid keyboard focus once the window is visible.
	/// </summary>
	internal void OnShown(object a, global::System.EventArgs b)
	{
		try
		{
			m_pRequests.Focus();
		}
		catch (global::System.Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + global::System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}

	/// <summary>
	/// Escape sets DialogResult to Abort, which closes the window when it is shown as a dialog.
	/// Handled stops the key from reaching the focused control.
	/// </summary>
	internal void OnKeyDown(object a, global::System.Windows.Forms.KeyEventArgs b)
	{
		try
		{
			if (b.KeyCode==global::System.Windows.Forms.Keys.Escape)
			{
				DialogResult = global::System.Windows.Forms.DialogResult.Abort;
				b.Handled = true;
			}
		}
		catch (global::System.Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + global::System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}

	/// <summary>
	/// Answers the library's request for missing credentials. If the user agrees, it asks the
	/// library to create a user titled with the company-name field. Handled is set whether the
	/// answer is yes or no.
	/// </summary>
	internal void OnAuthMissing(object a, global::CLicense.AuthEventArgs b)
	{
		try
		{
			if (CDebug.Question(global::CTranslator.Translate("WndLicense" + "_" + "4CE66E14", "Uporabniško ime in geslo licence nista vpisana. Ali kreiram novega uporabnika?"), CDebug.Warning, true))
			{
				b.CreateUser = true;
				b.Title = (m_pTitle.m_pValue as string);
			}
			b.Handled = true;
		}
		catch (global::System.Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + global::System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}

	/// <summary>
	/// Username and password changes both refresh the company-name cell's visibility. Other senders
	/// are ignored.
	/// </summary>
	internal void OnValueChanged(object a, global::System.EventArgs b)
	{
		try
		{
			if ((object)a == (object)m_pUsername)
			{
				InitializeScreen();
			}
			if ((object)a == (object)m_pPassword)
			{
				InitializeScreen();
			}
		}
		catch (global::System.Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + global::System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}

	/// <summary>
	/// A true argument runs fg and then the base disposal, even if fg throws. A false argument goes
	/// straight to the base disposal.
	/// </summary>
	protected override void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool a)
	{
		if (a)
		{
			try
			{
				fg();
			}
			finally
			{
				base.Dispose(true);
			}
			return;
		}
		base.Dispose(false);
	}

	internal partial class CMessageProcessor : global::CDebug.MessageProcessor
	{
		/// <summary>
		/// The CDebug.MessageProcessor that OnLoad installs. It packs each call's arguments into an
		/// object array in a fixed order and hands it to ShowInterface or QuestionInterface.
		/// </summary>
		public CMessageProcessor()
		{
			try
			{
			}
			catch (global::System.Exception)
			{
			}
		}

		/// <summary>
		/// Array order is message, type, callback. The two-argument overload passes null for the
		/// callback.
		/// </summary>
		public virtual void Show(string sMessage, int iType, global::CDebug.CallBack pCallBackFunction)
		{
			try
			{
				object[] arg = new object[]
				{
					sMessage,
					iType,
					pCallBackFunction
				};
				ShowInterface(arg);
			}
			catch (global::System.Exception)
			{
			}
		}

		public virtual void Show(string sMessage, int iType)
		{
			try
			{
				object[] arg = new object[]
				{
					sMessage,
					iType,
					null
				};
				ShowInterface(arg);
			}
			catch (global::System.Exception)
			{
			}
		}

		/// <summary>
		/// Array order is message, type, default answer, negative callback, positive callback and,
		/// in this overload only, the callback arguments. Exceptions are swallowed, so a failed
		/// question shows nothing.
		/// </summary>
		public virtual void Question(string sMessage, int iType, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool bDefault, global::CDebug.ParameterizedCallBack pNegativeCallBackFunction, global::CDebug.ParameterizedCallBack pPositiveCallBackFunction, object[] aArguments)
		{
			try
			{
				object[] arg = new object[]
				{
					sMessage,
					iType,
					bDefault,
					pNegativeCallBackFunction,
					pPositiveCallBackFunction,
					aArguments
				};
				QuestionInterface(arg);
			}
			catch (global::System.Exception)
			{
			}
		}

		public virtual void Question(string sMessage, int iType, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool bDefault, global::CDebug.CallBack pNegativeCallBackFunction, global::CDebug.CallBack pPositiveCallBackFunction)
		{
			try
			{
				object[] arg = new object[]
				{
					sMessage,
					iType,
					bDefault,
					pNegativeCallBackFunction,
					pPositiveCallBackFunction
				};
				QuestionInterface(arg);
			}
			catch (global::System.Exception)
			{
			}
		}

		/// <summary>
		/// The blocking question passes null for both callbacks and returns the answer. Any
		/// exception counts as "no".
		/// </summary>
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
		public virtual bool Question(string sMessage, int iType, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool bDefault)
		{
			bool result;
			try
			{
				object[] arg = new object[]
				{
					sMessage,
					iType,
					bDefault,
					null,
					null
				};
				result = QuestionInterface(arg);
			}
			catch (global::System.Exception)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Shows the message box as the program's own processor does (message, type, callback).
		/// </summary>
		public virtual void ShowInterface(object[] aArguments)
		{
			new global::CManager.CMessageProcessor().ShowInterface(aArguments);
		}

		/// <summary>
		/// Asks as the program's own processor does; true for "yes".
		/// </summary>
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
		public virtual bool QuestionInterface(object[] aArguments)
		{
			return new global::CManager.CMessageProcessor().QuestionInterface(aArguments);
		}

		/// <summary>
		/// Writes to the console with a timestamp. Milliseconds are padded to four digits, so
		/// 09:05:03 and 42 ms prints as "[09:05:03.0042]".
		/// </summary>
		public virtual void Debug(string sMessage)
		{
			object[] arg = new object[]
			{
				global::System.DateTime.Now.Hour,
				global::System.DateTime.Now.Minute,
				global::System.DateTime.Now.Second,
				global::System.DateTime.Now.Millisecond,
				sMessage
			};
			// Each component reads DateTime.Now separately, so a second or minute boundary can
			// fall between the readings.
			global::System.Console.WriteLine(string.Format("[{0:00}:{1:00}:{2:00}.{3:0000}] {4}", arg));
		}
	}

}
