using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;

internal class CWndAddComputer : CWindow
{
	public static CWndAddComputer m_pInstance;

	public ValueType              m_iComputer;

	public CPanel                 m_pLayout;

	public CTextBox               m_pTitle;
	public CTextBox               m_pUsername;
	public CTextBox               m_pPassword;
	public CCheckBox              m_pDefault;
	public CDataGridView          m_pBookingCashiers;
	public CDataGridView          m_pDisplayCashiers;
	public bool                   m_bDefault;
	public CTextBox               m_pUniqueId;
	public ArrayList              m_aModules;
	public Hashtable              m_pModules;

	public CWndAddComputer(): base()
	{
		try
		{
			// Only the first window built registers itself and gets a layout. Any later
			// construction returns here with every field left null.
			if (m_pInstance != null) return;
			// The instance is registered before the layout is built. Instance can therefore return
			// a window whose construction failed partway and was caught below.
			m_pInstance = this;

			Size = new Size(770, 580);
			Text = CTranslator.Translate("WndAddComputer_4BBF1DD4", "Urejanje podatkov o delovni postaji");

			Load    += new EventHandler(OnLoad);
			Shown   += new EventHandler(OnShown);
			KeyDown += new KeyEventHandler(OnKeyDown);

			// M_PLAYOUT

			m_pLayout = new CPanel();
			// Each id in this markup is the key used later with m_pLayout[...]. The
			// "pModules[key]" cells must match the keys in m_aModules.
			m_pLayout.Initialize(
				"<table>"+
					"<tr height=\"*\">"+
						"<td width=\"*\">"+				//	FORM FIELDS START
							"<table>"+
								"<tr height=\"22px\">"+
									"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddComputer_4BD0D0F5", "Naziv delov. postaje")) + "</td>"+
									"<td width=\"250px\" id=\"sTitle\"></td>"+
								"</tr>"+
								"<tr height=\"22px\">"+
									"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddComputer_USERNAME",  "Uporabniško ime"))     + "</td>"+
									"<td width=\"160px\" id=\"sUsername\"></td>"+
								"</tr>"+
								"<tr height=\"27px\">"+
									"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddComputer_PASSWORD",  "Geslo"))                + "</td>"+
									"<td width=\"160px\" id=\"sPassword\"></td>"+
								"</tr>"+
								"<tr height=\"28px\">"+
									"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddComputer_4E4CDBD9",  "Unikatni ID"))          + "</td>"+
									"<td width=\"160px\" id=\"iUniqueId\"></td>"+
									"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("WndAddComputer_4E4CDE0F",  "Pozor ! Unikatni ID mora biti za vsako delavno postajo različen. Prvi ID naj bo 1, naslednji 2, ipd.")) + "</td>"+
								"</tr>"+
								"<tr height=\"22px\">"+
									"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddComputer_4DEC9E32",  "Privzeta delovna postaja")) + "</td>"+
									"<td width=\"160px\" id=\"bDefault\"></td>"+
								"</tr>"+
								"<tr height=\"140px\">"+
									"<td width=\"150px\" valign=\"top\">" + CXml.Escape(CTranslator.Translate("WndAddComputer_4BD0D102", "Prikazuj blagajne")) + "</td>"+
									"<td width=\"*\" height=\"120px\" valign=\"top\" id=\"pDisplayCashiers\"></td>"+
								"</tr>"+
								"<tr height=\"140px\">"+
									"<td width=\"150px\" valign=\"top\">" + CXml.Escape(CTranslator.Translate("WndAddComputer_4BD0D106", "Privzete blagajne za knjiženje")) + "</td>"+
									"<td width=\"*\" height=\"120px\" valign=\"top\" id=\"pBookingCashiers\"></td>"+
								"</tr>"+
								"<tr height=\"20px\">"+
									"<td width=\"*\" style=\"font-weight: bold\">" + CXml.Escape(CTranslator.Translate("WndAddComputer_4F966D80", "Podpora dodatnih funkcionalnosti na delovni postaji")) + "</td>"+
								"</tr>"+
								"<tr height=\"*\">"+
									"<td width=\"240px\">"+						//	Modules
										"<table>"+
											"<tr height=\"20px\">"+
												"<td width=\"*\" id=\"pModules[TS_MobileInventory]\"></td>"+
											"</tr>"+
											"<tr height=\"20px\">"+
												"<td width=\"*\" id=\"pModules[TS_MobileRegistry]\"></td>"+
											"</tr>"+
										"</table>"+
									"</td>"+
									"<td width=\"240px\">"+						//	End of modules
										"<table>"+
										"</table>"+
									"</td>"+
								"</tr>"+
							"</table>"+					//	FORM FIELDS END
						"</td>"+
					"</tr>"+
					"<tr height=\"30px\" id=\"pStatus\">"+		//	SHORTCUTS LINE START
						"<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">"+
							"<table bgcolor=\"#808080\">"+
								"<tr height=\"*\">"+
									"<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>"+
								"</tr>"+
							"</table>"+
						"</td>"+
					"</tr>"+							//	SHORTCUTS LINE END
				"</table>");
			Controls.Add(m_pLayout);
			{	CPanel pTemp = new CPanel();
				pTemp.Initialize("<table bgcolor=\"#808080\">"+
							"<tr height=\"*\">"+
								"<td width=\"*\" id=\"pShortcutsLeft\"></td>"+
								"<td width=\"200px\" id=\"pShortcutsRight\"></td>"+
							"</tr>"+
						"</table>");
				// The shortcut row is split in two: a left strip that flows normally and a 200px
				// right strip that fills right-to-left, where the F12 submit button sits.
				m_pLayout["pShortcuts"].Controls.Add(pTemp);

				FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
				pShortcutsLeft.Dock = DockStyle.Fill;
				pTemp["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

				FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
				pShortcutsRight.Dock = DockStyle.Fill;
				pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
				pTemp["pShortcutsRight"].Controls.Add(pShortcutsRight);

				AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddComputer_SUBMITLOWER",  "potrdi" ));
			}

			// MODULES

			m_aModules = new ArrayList();
			{	String[] aModule = new String[2];
				// The first element is the module key and must match a "pModules[...]" cell id in
				// the layout. The second element is the checkbox caption.
				aModule[0] = "TS_MobileInventory";
				aModule[1] = CTranslator.Translate("WndAddComputer_533E93AB", "TS Mobile: Inventura na dlančniku");
				m_aModules.Add(aModule);

				aModule = new String[2];
				aModule[0] = "TS_MobileRegistry";
				aModule[1] = CTranslator.Translate("WndAddComputer_53C7AC01", "TS Mobile: Urejanje šifrantov");
				m_aModules.Add(aModule);
			}

			m_pModules = new Hashtable();

			for (int i = 0; i < m_aModules.Count; i++)
			{	String[] aModule = m_aModules[i] as String[];

				String sModule = aModule[0];
				String sTitle  = aModule[1];

				CCheckBox pModule = new CCheckBox();
				pModule.Text = sTitle;
				m_pLayout["pModules[" + sModule + "]"].Controls.Add(pModule);
				// Maps each module key to its checkbox so callers can read or set support per
				// module.
				m_pModules[sModule] = pModule;
			}

			// M_PTITLE

			m_pTitle = new CTextBox(typeof(string));
			m_pLayout["sTitle"].Controls.Add(m_pTitle);

			// M_PUSERNAME

			m_pUsername = new CTextBox(typeof(string));
			// Input is lowercased as it is typed, so the username always ends up lowercase.
			m_pUsername.CharacterCasing = CharacterCasing.Lower;
			m_pUsername.m_bNecessary = true;
			m_pLayout["sUsername"].Controls.Add(m_pUsername);

			// M_PDEFAULT

			m_pDefault = new CCheckBox();
			m_pDefault.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["bDefault"].Controls.Add(m_pDefault);

			// M_PPASSWORD

			m_pPassword = new CTextBox(typeof(string));
			m_pPassword.PasswordChar = '•';
			// Lowercased like the username, so a password is always entered and kept in lowercase.
			m_pPassword.CharacterCasing = CharacterCasing.Lower;
			m_pPassword.Font = new Font("Arial", 16, FontStyle.Bold, GraphicsUnit.Pixel);
			m_pUsername.m_bNecessary = true;
			m_pLayout["sPassword"].Controls.Add(m_pPassword);

			// M_PUNIQUEID

			m_pUniqueId = new CTextBox(typeof(int));
			m_pLayout["iUniqueId"].Controls.Add(m_pUniqueId);

			// M_PDISPLAYCASHIERS

			m_pDisplayCashiers = new CDataGridView();
			m_pDisplayCashiers.Dock = DockStyle.Fill;
			m_pDisplayCashiers.AllowUserToAddRows = false;
			m_pDisplayCashiers.AllowUserToDeleteRows = false;
			m_pDisplayCashiers.AllowUserToResizeRows = false;
			// The grid is left editable as a whole. Per-column ReadOnly flags decide which cells
			// the user can change.
			m_pDisplayCashiers.ReadOnly = false;
			m_pLayout["pDisplayCashiers"].Controls.Add(m_pDisplayCashiers);

			// Columns M_PDISPLAYCASHIERS
			{	DataGridViewTextBoxColumn Column;

				// The hidden iCompany, iOffice and iCashier columns identify each row. Only the
				// bDisplay checkbox column is editable here.
				Column = new CDataGridViewTextBoxColumn("iCompany", "iCompany", typeof(int), null);
				Column.Visible = false;
				m_pDisplayCashiers.Columns.Add(Column);

				Column = new CDataGridViewTextBoxColumn("iOffice", "iOffice", typeof(int), null);
				Column.Visible = false;
				m_pDisplayCashiers.Columns.Add(Column);

				Column = new CDataGridViewTextBoxColumn("iCashier", "iCashier", typeof(int), null);
				Column.Visible = false;
				m_pDisplayCashiers.Columns.Add(Column);

				Column = new CDataGridViewTextBoxColumn("sCompanyTitle", CTranslator.Translate("WndAddComputer_COMPANY", "Podjetje"), typeof(string), null);
				Column.Width = 150;
				Column.ReadOnly = true;
				m_pDisplayCashiers.Columns.Add(Column);

				Column = new CDataGridViewTextBoxColumn("sOfficeTitle", CTranslator.Translate("WndAddComputer_OFFICE", "Poslovalnica"), typeof(string), null);
				Column.Width = 150;
				Column.ReadOnly = true;
				m_pDisplayCashiers.Columns.Add(Column);

				Column = new CDataGridViewTextBoxColumn("sCashierTitle", CTranslator.Translate("WndAddComputer_CASHIER", "Blagajna"), typeof(string), null);
				Column.Width = 150;
				Column.ReadOnly = true;
				m_pDisplayCashiers.Columns.Add(Column);

				CDataGridViewCheckBoxColumn Column_bDisplay = new CDataGridViewCheckBoxColumn("bDisplay", "Prikazuj");
				Column_bDisplay.Width = 70;
				Column_bDisplay.ReadOnly = false;
				m_pDisplayCashiers.Columns.Add(Column_bDisplay);
			}

			// M_PBOOKINGCASHIERS

			m_pBookingCashiers = new CDataGridView();
			m_pBookingCashiers.Dock = DockStyle.Fill;
			m_pBookingCashiers.AllowUserToAddRows = false;
			m_pBookingCashiers.AllowUserToDeleteRows = false;
			m_pBookingCashiers.AllowUserToResizeRows = false;
			m_pBookingCashiers.ReadOnly = false;
			m_pLayout["pBookingCashiers"].Controls.Add(m_pBookingCashiers);

			// Columns M_PBOOKINGCASHIERS
			{	DataGridViewTextBoxColumn Column;

				Column = new CDataGridViewTextBoxColumn("iCompany", "iCompany", typeof(int), null);
				Column.Visible = false;
				m_pBookingCashiers.Columns.Add(Column);

				Column = new CDataGridViewTextBoxColumn("iOffice", "iOffice", typeof(int), null);
				Column.Visible = false;
				m_pBookingCashiers.Columns.Add(Column);

				Column = new CDataGridViewTextBoxColumn("sCompanyTitle", CTranslator.Translate("WndAddComputer_COMPANY", "Podjetje"), typeof(string), null);
				Column.Width = 150;
				Column.ReadOnly = true;
				m_pBookingCashiers.Columns.Add(Column);

				Column = new CDataGridViewTextBoxColumn("sOfficeTitle", CTranslator.Translate("WndAddComputer_OFFICE", "Poslovalnica"), typeof(string), null);
				Column.Width = 150;
				Column.ReadOnly = true;
				m_pBookingCashiers.Columns.Add(Column);

				// Unlike the display grid, iCashier is visible and editable here. It holds the
				// cashier number to book to for that company and office.
				Column = new CDataGridViewTextBoxColumn("iCashier",  CTranslator.Translate("WndAddComputer_CASHIER", "Blagajna"),    typeof(int),    null);
				Column.Width = 150;
				Column.ReadOnly = false;
				m_pBookingCashiers.Columns.Add(Column);
			}
		}
		catch (Exception Exception)
		{	String sMessage = Exception.Message +
				"(" + Exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			// Every failure is logged, written, mailed and shown, and is not rethrown. A
			// constructor error still leaves a partly built window in m_pInstance.
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	private void Cleanup()
	{
		try
		{

		}
		catch (Exception Exception)
		{	String sMessage = Exception.Message +
				"(" + Exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public static CWndAddComputer Instance
	{	get
		{	try
			{	if (m_pInstance == null) m_pInstance = new CWndAddComputer();
			}
			catch (Exception Exception)
			{	String sMessage = Exception.Message +
					"(" + Exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			};
			return m_pInstance;
		}
	}

	public static void SetDefault(String sUsername, String sPassword)
	{	try
		{	Boolean bDefaultChanged = false;

			// The stored attribute is decoded with CXml before comparing, so the new value is
			// compared in the same form it will be saved in.
			if (CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sUsername")) as String != sUsername)
			{	COptions.m_pOptions["Options"]["Manager"].SetAttribute("sUsername", CXml.ObjToXml(sUsername)); bDefaultChanged = true;
			}
			if (CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sPassword")) as String != sPassword)
			{	COptions.m_pOptions["Options"]["Manager"].SetAttribute("sPassword", CXml.ObjToXml(sPassword)); bDefaultChanged = true;
			}

			// The write, save and session switch happen only when the username or the password
			// differs from the stored value. Calling again with the same pair does nothing.
			if (bDefaultChanged)
			{	COptions.m_pOptions["Options"]["Manager"].SetAttribute("sUsername", CXml.ObjToXml(sUsername));
				COptions.m_pOptions["Options"]["Manager"].SetAttribute("sPassword", CXml.ObjToXml(sPassword));
				COptions.SaveOptions();

				String sServiceAddress = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sServiceAddress")) as String;
				String sUsernameX = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sUsername")) as String;
				String sPasswordX = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sPassword")) as String;

				// The new session uses the values read back from the saved options, plus the
				// current session's username and password. If this call throws, the options are
				// already saved but m_pSession keeps the old session.
				TSession pSession = CManager.CreateSession(sServiceAddress, sUsernameX, sPasswordX, CManager.m_pSession.m_sUsername, CManager.m_pSession.m_sPassword, true);
				{	CManager _CMSSql = CManager.Instance; }
				CManager.m_pSession = pSession;
			}
		}
		catch (Exception Exception)
		{	String sMessage = Exception.Message +
				"(" + Exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnShown(Object Sender, EventArgs Event)
	{	try
		{	m_pTitle.Focus();
		}
		catch (Exception Exception)
		{	String sMessage = Exception.Message +
				"(" + Exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnValueChanged(Object Sender, EventArgs Event)
	{	try
		{	if (Sender == m_pDefault)
			{	if (m_bDefault && !m_pDefault.Checked)
				{	m_pDefault.m_bEventsDisabled = true;
					m_pDefault.Checked = true;
					m_pDefault.m_bEventsDisabled = false;
					CDebug.Show(CTranslator.Translate("WndAddComputer_4DECA17F", "Privzete delovne postaje ni mogoče označiti kot ne-privzete. Če želite drugo delavno postajo označiti kot privzeto, morate iti v nastavitve te druge delavne postaje in v njej določiti nastavitev za privzeto delavno postajo."), CDebug.Error);
				}
			}
		}
		catch (Exception Exception)
		{	String sMessage = Exception.Message +
				"(" + Exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// base.Dispose always runs, even if Cleanup throws.
	/// </summary>
	protected override void Dispose(bool bDisposing)
	{	if (bDisposing)
		{	try
			{	Cleanup();
			}
			finally
			{	base.Dispose(true);
			}
		}
		else base.Dispose(false);
	}
}
