/*
 * Edits one workstation record held by a remote service, or creates a new one, in a dialog kept as
 * a single shared instance. OnLoad resets every field and sends one packet asking for companies,
 * offices, cash registers and, when m_iComputer is set, that workstation. It then fills the text
 * fields, module check boxes and two grids from the reply. Submit checks the input locally,
 * fetches all workstations again to make sure the username and unique ID are free, and sends
 * AddComputer or UpdateComputer built on top of the loaded element. When the default box is
 * checked, SetDefault then stores the credentials in the program options and replaces the manager
 * session; m_bDefault, set by OnLoad, lets OnValueChanged stop a default workstation from being
 * unchecked.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;

internal class CWndAddComputer : CWindow
{
	/// <summary>
	/// Set by the first constructor that runs and returned by Instance; later constructors leave it
	/// unchanged.
	/// </summary>
	public static CWndAddComputer m_pInstance;

	/// <summary>
	/// Id of the workstation to edit, or null to add one. OnLoad sends it with GetComputers and
	/// sets it to null when the reply has no such workstation; Submit replaces it with the int id
	/// found in the save reply.
	/// </summary>
	public ValueType              m_iComputer;

	/// <summary>
	/// Built from table markup; each cell with an id attribute is fetched as m_pLayout["id"] and
	/// used as the host for one of the controls created below.
	/// </summary>
	public CPanel                 m_pLayout;

	public CTextBox               m_pTitle;
	public CTextBox               m_pUsername;
	public CTextBox               m_pPassword;
	public CCheckBox              m_pDefault;
	public CDataGridView          m_pBookingCashiers;
	public CDataGridView          m_pDisplayCashiers;
	/// <summary>
	/// True when the workstation loaded by OnLoad is the program's default. It records the state at
	/// load time, not the check box, and OnValueChanged uses it to refuse unchecking.
	/// </summary>
	public bool                   m_bDefault;
	public CTextBox               m_pUniqueId;
	/// <summary>
	/// Ordered String[2] pairs, module name then translated title; this order is the order of the
	/// Module children Submit writes.
	/// </summary>
	public ArrayList              m_aModules;
	/// <summary>
	/// Module name to its CCheckBox, filled from m_aModules below; OnLoad checks boxes by the names
	/// in the stored Module children.
	/// </summary>
	public Hashtable              m_pModules;

	public CWndAddComputer(): base()
	{
		try
		{
			// Only the first window constructed builds its controls and becomes the shared
			// instance; any later construction returns here with none of the fields created.
			if (m_pInstance != null) return;
			m_pInstance = this;

			Size = new Size(770, 580);
			Text = CTranslator.Translate("WndAddComputer_4BBF1DD4", "Urejanje podatkov o delovni postaji");

			// OnLoad resets every field before filling it, so it can run on a window that already
			// holds values.
			Load    += new EventHandler(OnLoad);
			Shown   += new EventHandler(OnShown);
			KeyDown += new KeyEventHandler(OnKeyDown);

			// M_PLAYOUT

			m_pLayout = new CPanel();
			// The ids in this markup (sTitle, sUsername, sPassword, iUniqueId, bDefault,
			// pDisplayCashiers, pBookingCashiers, pModules[...], pShortcuts) are the keys the code
			// below uses to place each control; renaming one here means renaming its lookup as
			// well.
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
				// A second panel splits the shortcut line into a stretching left part and a fixed
				// 200-pixel right part.
				pTemp.Initialize("<table bgcolor=\"#808080\">"+
							"<tr height=\"*\">"+
								"<td width=\"*\" id=\"pShortcutsLeft\"></td>"+
								"<td width=\"200px\" id=\"pShortcutsRight\"></td>"+
							"</tr>"+
						"</table>");
				m_pLayout["pShortcuts"].Controls.Add(pTemp);

				FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
				pShortcutsLeft.Dock = DockStyle.Fill;
				pTemp["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

				FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
				pShortcutsRight.Dock = DockStyle.Fill;
				// Right-to-left flow keeps the submit button against the right edge.
				pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
				pTemp["pShortcutsRight"].Controls.Add(pShortcutsRight);

				// The button is labelled for F12; OnKeyDown is what maps the F12 key itself to
				// Submit.
				AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddComputer_SUBMITLOWER",  "potrdi" ));
			}

			// MODULES

			m_aModules = new ArrayList();
			{	String[] aModule = new String[2];
				// The name is the sModule value Submit writes and OnLoad reads, and also part of
				// the cell id pModules[name] in the markup above, so all three must agree.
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
				// The id is built from the name, e.g. "pModules[TS_MobileInventory]", and must
				// match a cell in the layout markup.
				m_pLayout["pModules[" + sModule + "]"].Controls.Add(pModule);
				m_pModules[sModule] = pModule;
			}

			// M_PTITLE

			m_pTitle = new CTextBox(typeof(string));
			m_pLayout["sTitle"].Controls.Add(m_pTitle);

			// M_PUSERNAME

			m_pUsername = new CTextBox(typeof(string));
			// Typed text is forced to lower case; OnLoad and Submit still compare usernames
			// ignoring case.
			m_pUsername.CharacterCasing = CharacterCasing.Lower;
			m_pUsername.m_bNecessary = true;
			m_pLayout["sUsername"].Controls.Add(m_pUsername);

			// M_PDEFAULT

			m_pDefault = new CCheckBox();
			// OnValueChanged reacts only when the sender is this box.
			m_pDefault.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["bDefault"].Controls.Add(m_pDefault);

			// M_PPASSWORD

			m_pPassword = new CTextBox(typeof(string));
			m_pPassword.PasswordChar = '•';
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
			m_pDisplayCashiers.ReadOnly = false;
			m_pLayout["pDisplayCashiers"].Controls.Add(m_pDisplayCashiers);

			// Columns M_PDISPLAYCASHIERS
			{	DataGridViewTextBoxColumn Column;

				// The hidden id columns carry the keys Submit writes into DisplayCashier, and
				// OnLoad's CreateCells passes its seven values in exactly this column order.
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

				// OnLoad puts a bool in each cell; Submit writes a DisplayCashier child only for
				// rows where it is true.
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

				// This column order matches the five values OnLoad passes to CreateCells for each
				// Office row.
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

				// The only editable column; edited cells may reach Submit as an int or as typed
				// text, which is why Submit reads them through CellInt.
				Column = new CDataGridViewTextBoxColumn("iCashier",  CTranslator.Translate("WndAddComputer_CASHIER", "Blagajna"),    typeof(int),    null);
				Column.Width = 150;
				Column.ReadOnly = false;
				m_pBookingCashiers.Columns.Add(Column);
			}
		}
		catch (Exception Exception)
		{	String sMessage = Exception.Message +
				"(" + Exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			// Exceptions are not rethrown: the message, made of the exception text, its stack
			// trace and the current call stack, goes to four CDebug calls and the constructor
			// returns with whatever it had built so far.
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Called from Dispose before the base form is disposed; its try block holds no statements.
	/// </summary>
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

	/// <summary>
	/// Makes the given credentials the ones the program logs in with. If both already equal the
	/// stored options nothing happens; otherwise the options are rewritten and saved, and a new
	/// session from CManager.CreateSession becomes CManager.m_pSession.
	/// </summary>
	public static void SetDefault(String sUsername, String sPassword)
	{	try
		{	Boolean bDefaultChanged = false;

			// A plain string comparison, so it is case-sensitive: a stored "Kasa1" against "kasa1"
			// counts as a change.
			if (CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sUsername")) as String != sUsername)
			{	COptions.m_pOptions["Options"]["Manager"].SetAttribute("sUsername", CXml.ObjToXml(sUsername)); bDefaultChanged = true;
			}
			if (CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sPassword")) as String != sPassword)
			{	COptions.m_pOptions["Options"]["Manager"].SetAttribute("sPassword", CXml.ObjToXml(sPassword)); bDefaultChanged = true;
			}

			// Both attributes are written together, so the options always hold the pair passed in
			// even when only one differed.
			if (bDefaultChanged)
			{	COptions.m_pOptions["Options"]["Manager"].SetAttribute("sUsername", CXml.ObjToXml(sUsername));
				COptions.m_pOptions["Options"]["Manager"].SetAttribute("sPassword", CXml.ObjToXml(sPassword));
				// Options are saved before the session is created, so the new credentials stay
				// stored even if CreateSession throws.
				COptions.SaveOptions();

				// Address and credentials are read back from the options just written, not taken
				// from the parameters.
				String sServiceAddress = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sServiceAddress")) as String;
				String sUsernameX = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sUsername")) as String;
				String sPasswordX = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sPassword")) as String;

				// The current session's username and password are passed in, so this call has to
				// come before m_pSession is replaced below.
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

	/// <summary>
	/// The stored workstation being edited (a copy of the GetComputers reply), null when a new one is
	/// added. Submit starts from it, so attributes and children this window does not edit
	/// (last login, activation code, ...) are kept.
	/// </summary>
	public System.Xml.XmlElement  m_pXmlComputer;

	/// <summary>
	/// Fills the window for m_iComputer (null: a new workstation): the fields, the cash registers
	/// it shows (children DisplayCashier iCashier), its default cash register per office for
	/// booking (children BookingCashier iCompany iOffice iCashier) and its modules (children
	/// Module sModule). Both grids list every cash register and office on the service.
	/// </summary>
	public void OnLoad(Object Sender, EventArgs Event)
	{	try
		{	m_pXmlComputer = null;

			// Every field, box and grid is cleared first, so nothing from an earlier load survives
			// when the request fails and the method returns early.
			m_pTitle.m_pValue = null;
			m_pUsername.m_pValue = null;
			m_pPassword.m_pValue = null;
			m_pUniqueId.m_pValue = null;
			m_bDefault = false;
			m_pDefault.m_bEventsDisabled = true;
			// m_bDefault is already false here, so even if ValueChanged fires, OnValueChanged does
			// nothing.
			m_pDefault.Checked = false;
			m_pDefault.m_bEventsDisabled = false;
			foreach (DictionaryEntry pEntry in m_pModules)
				(pEntry.Value as CCheckBox).Checked = false;
			m_pDisplayCashiers.Rows.Clear();
			m_pBookingCashiers.Rows.Clear();

			// One packet carries all requests, so the window needs a single round trip to fill.
			CCommunicationDocument pSend = new CCommunicationDocument();
			pSend["Packet"].AppendChild(pSend.CreateElement("GetCompanies"));
			pSend["Packet"].AppendChild(pSend.CreateElement("GetOffices"));
			pSend["Packet"].AppendChild(pSend.CreateElement("GetCashiers"));
			if (m_iComputer != null)
			{	pSend["Packet"].AppendChild(pSend.CreateElement("GetComputers"));
				// The workstation is requested only when editing; adding a new one needs only the
				// lists.
				pSend["Packet"]["GetComputers"].SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
			}
			CCommunicationDocument pReceived = CManager.Send(CManager.m_pSession, pSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// Send has already reported the failure; the window opens empty.
			if (pReceived == null) return;

			Hashtable pCompanies = new Hashtable();
			Hashtable pOffices = new Hashtable();
			// First pass: companies and offices are indexed by their id text (e.g. "3"), and only
			// the first Computer element is kept as the one being edited.
			for (System.Xml.XmlElement pElement = pReceived["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement)
			{	if (pElement.Name == "Company") pCompanies[pElement.GetAttribute("iCompany")] = pElement;
				if (pElement.Name == "Office") pOffices[pElement.GetAttribute("iOffice")] = pElement;
				if (pElement.Name == "Computer" && m_pXmlComputer == null) m_pXmlComputer = pElement;
			}

			// The edited workstation is gone from the service: after the message m_iComputer is
			// null, m_pXmlComputer stays null, and Submit will send AddComputer instead of
			// UpdateComputer.
			if (m_iComputer != null && m_pXmlComputer == null)
			{	CDebug.Show(CTranslator.Translate("WndAddComputer_NOTFOUND", "Delovna postaja ne obstaja več."), CDebug.Error);
				m_iComputer = null;
			}

			// pDisplayed is keyed by the iCashier text of each DisplayCashier child; pBooking maps
			// the iOffice text of each BookingCashier child to its cash register number.
			Hashtable pDisplayed = new Hashtable();
			Hashtable pBooking = new Hashtable();
			if (m_pXmlComputer != null)
			{	m_pTitle.m_pValue = CXml.XmlToObj(typeof(string), m_pXmlComputer.GetAttribute("sTitle")) as String;
				m_pUsername.m_pValue = CXml.XmlToObj(typeof(string), m_pXmlComputer.GetAttribute("sUsername")) as String;
				m_pPassword.m_pValue = CXml.XmlToObj(typeof(string), m_pXmlComputer.GetAttribute("sPassword")) as String;
				m_pUniqueId.m_pValue = CXml.XmlToObj(typeof(int), m_pXmlComputer.GetAttribute("iUniqueId"));

				// The default workstation is the one this program logs in with (see SetDefault).
				String sUsername = CXml.XmlToObj(typeof(string), m_pXmlComputer.GetAttribute("sUsername")) as String;
				String sDefaultUsername = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sUsername")) as String;
				// Default means a non-empty username equal to the options username ignoring case;
				// e.g. "kasa1" stored here and "Kasa1" in the options gives true.
				m_bDefault = sUsername != null && !sUsername.Equals("") && String.Equals(sUsername, sDefaultUsername, StringComparison.OrdinalIgnoreCase);

				for (System.Xml.XmlElement pChild = m_pXmlComputer.FirstChild as System.Xml.XmlElement; pChild != null; pChild = pChild.NextSibling as System.Xml.XmlElement)
				{	if (pChild.Name == "DisplayCashier") pDisplayed[pChild.GetAttribute("iCashier")] = true;
					if (pChild.Name == "BookingCashier") pBooking[pChild.GetAttribute("iOffice")] = CXml.XmlToObj(typeof(int), pChild.GetAttribute("iCashier"));
					// Module names with no check box are skipped by the null test instead of
					// failing the cast.
					if (pChild.Name == "Module" && m_pModules[pChild.GetAttribute("sModule")] != null) (m_pModules[pChild.GetAttribute("sModule")] as CCheckBox).Checked = true;
				}
			}
			// Setting Checked to true cannot trigger the revert in OnValueChanged, which acts only
			// when the box ends up unchecked.
			m_pDefault.m_bEventsDisabled = true;
			m_pDefault.Checked = m_bDefault;
			m_pDefault.m_bEventsDisabled = false;

			// Second pass, in reply order: every Office becomes a booking row and every Cashier a
			// display row, so both grids list everything on the service, not just what this
			// workstation uses.
			for (System.Xml.XmlElement pElement = pReceived["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement)
			{	if (pElement.Name == "Office")
				{	System.Xml.XmlElement pCompany = pCompanies[pElement.GetAttribute("iCompany")] as System.Xml.XmlElement;
					DataGridViewRow pRow = new DataGridViewRow();
					// A missing company gives a null title instead of an error; the last value is
					// null for an office with no stored booking cash register, leaving the cell
					// empty.
					pRow.CreateCells(m_pBookingCashiers,
						CXml.XmlToObj(typeof(int), pElement.GetAttribute("iCompany")),
						CXml.XmlToObj(typeof(int), pElement.GetAttribute("iOffice")),
						pCompany == null ? null : CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as String,
						CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as String,
						pBooking[pElement.GetAttribute("iOffice")]);
					m_pBookingCashiers.Rows.Add(pRow);
				}
				if (pElement.Name == "Cashier")
				{	System.Xml.XmlElement pCompany = pCompanies[pElement.GetAttribute("iCompany")] as System.Xml.XmlElement;
					System.Xml.XmlElement pOffice = pOffices[pElement.GetAttribute("iOffice")] as System.Xml.XmlElement;
					DataGridViewRow pRow = new DataGridViewRow();
					pRow.CreateCells(m_pDisplayCashiers,
						CXml.XmlToObj(typeof(int), pElement.GetAttribute("iCompany")),
						CXml.XmlToObj(typeof(int), pElement.GetAttribute("iOffice")),
						CXml.XmlToObj(typeof(int), pElement.GetAttribute("iCashier")),
						pCompany == null ? null : CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as String,
						pOffice == null ? null : CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as String,
						CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as String,
						pDisplayed[pElement.GetAttribute("iCashier")] != null);
					m_pDisplayCashiers.Rows.Add(pRow);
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
	/// F12 ("potrdi") saves, Escape closes without saving.
	/// </summary>
	public void OnKeyDown(Object Sender, KeyEventArgs Event)
	{	try
		{	switch (Event.KeyCode)
			{	case Keys.F12: Submit(); Event.Handled = true; break;
				// Setting DialogResult closes a modally shown form and reports Cancel to its
				// caller.
				case Keys.Escape: DialogResult = DialogResult.Cancel; Event.Handled = true; break;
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
	/// Checks the fields and saves the workstation: AddComputer for a new one, UpdateComputer (with
	/// iComputer and everything else the stored one carried) for an edited one. The username must
	/// not belong to another workstation and the unique ID must differ from every other
	/// workstation's; a booking cash register must be one of that office. When the window marks
	/// the workstation as default, or the default one's credentials change, this program then logs
	/// in with it (SetDefault). On success m_iComputer holds the saved workstation and the window
	/// closes with OK; otherwise it stays open.
	/// </summary>
	public void Submit()
	{	try
		{	String sTitle = m_pTitle.m_pValue as String;
			String sUsername = m_pUsername.m_pValue as String;
			String sPassword = m_pPassword.m_pValue as String;
			Object pUniqueId = m_pUniqueId.m_pValue;
			// Title and username are trimmed, while the password is used exactly as typed.
			if (sTitle != null) sTitle = sTitle.Trim();
			if (sUsername != null) sUsername = sUsername.Trim();

			if (sTitle == null || sTitle.Equals(""))
			{	CDebug.Show(CTranslator.Translate("WndAddComputer_TITLEEMPTY", "Naziv delovne postaje ni vnešen."), CDebug.Error);
				m_pTitle.Focus();
				return;
			}
			if (sUsername == null || sUsername.Equals(""))
			{	CDebug.Show(CTranslator.Translate("WndAddComputer_USERNAMEEMPTY", "Uporabniško ime ni vnešeno."), CDebug.Error);
				m_pUsername.Focus();
				return;
			}
			if (sPassword == null || sPassword.Equals(""))
			{	CDebug.Show(CTranslator.Translate("WndAddComputer_PASSWORDEMPTY", "Geslo ni vnešeno."), CDebug.Error);
				m_pPassword.Focus();
				return;
			}
			// Text present but no valid value is an error: "0" gives 0 and fails the < 1 test, and
			// text that yields a null value fails too; an empty box passes, with a null ID.
			if (m_pUniqueId.Text.Trim().Length > 0 && (pUniqueId == null || (int)pUniqueId < 1))
			{	CDebug.Show(CTranslator.Translate("WndAddComputer_UNIQUEIDWRONG", "Unikatni ID mora biti pozitivno celo število."), CDebug.Error);
				m_pUniqueId.Focus();
				return;
			}

			// Booking cash registers: one per office, and it must belong to that office.
			Hashtable pOfficeCashiers = new Hashtable();
			// Every valid office and cash register pair becomes a key such as "3:7" for office 3,
			// cash register 7; the display grid is used because it has a row for every cash
			// register.
			for (int i = 0; i < m_pDisplayCashiers.Rows.Count; i++)
			{	DataGridViewRow pRow = m_pDisplayCashiers.Rows[i];
				pOfficeCashiers[pRow.Cells["iOffice"].Value + ":" + pRow.Cells["iCashier"].Value] = true;
			}
			// EndEdit commits a cell still being edited, so the value the user just typed is the
			// one checked and saved.
			m_pBookingCashiers.EndEdit();
			m_pDisplayCashiers.EndEdit();
			for (int i = 0; i < m_pBookingCashiers.Rows.Count; i++)
			{	DataGridViewRow pRow = m_pBookingCashiers.Rows[i];
				// An empty or non-numeric cell means no booking cash register for that office and
				// is skipped here and when saving.
				Object pCashier = CellInt(pRow.Cells["iCashier"].Value);
				if (pCashier == null) continue;
				// The key is built the same way as above; a number typed for an office that has no
				// such cash register stops the save and names the office.
				if (pOfficeCashiers[pRow.Cells["iOffice"].Value + ":" + pCashier] == null)
				{	CDebug.Show(CTranslator.Translate("WndAddComputer_BOOKINGCASHIERWRONG", "Blagajna za knjiženje ne obstaja v poslovalnici") + " " + pRow.Cells["sOfficeTitle"].Value + ".", CDebug.Error);
					m_pBookingCashiers.Focus();
					return;
				}
			}

			// Username and unique ID of the other workstations.
			CCommunicationDocument pCheck = new CCommunicationDocument();
			pCheck["Packet"].AppendChild(pCheck.CreateElement("GetComputers"));
			CCommunicationDocument pComputers = CManager.Send(CManager.m_pSession, pCheck, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// Send has already reported the failure; the window stays open with the entered
			// values.
			if (pComputers == null) return;
			for (System.Xml.XmlElement pComputer = pComputers["Packet"].FirstChild as System.Xml.XmlElement; pComputer != null; pComputer = pComputer.NextSibling as System.Xml.XmlElement)
			{	if (pComputer.Name != "Computer") continue;
				// The workstation being edited is skipped so that keeping its own username or ID
				// is allowed.
				if (m_pXmlComputer != null && IsSameComputer(pComputer, m_pXmlComputer)) continue;
				// Usernames compare ignoring case, the same as in OnLoad.
				if (String.Equals(CXml.XmlToObj(typeof(string), pComputer.GetAttribute("sUsername")) as String, sUsername, StringComparison.OrdinalIgnoreCase))
				{	CDebug.Show(CTranslator.Translate("WndAddComputer_USERNAMEEXISTS", "Delovna postaja s tem uporabniškim imenom že obstaja."), CDebug.Error);
					m_pUsername.Focus();
					return;
				}
				// Compares boxed values, so both sides must come back as int; a workstation
				// without a unique ID never matches.
				if (pUniqueId != null && pUniqueId.Equals(CXml.XmlToObj(typeof(int), pComputer.GetAttribute("iUniqueId"))))
				{	CDebug.Show(CTranslator.Translate("WndAddComputer_UNIQUEIDEXISTS", "Unikatni ID že uporablja druga delovna postaja."), CDebug.Error);
					m_pUniqueId.Focus();
					return;
				}
			}

			String sCommand = (m_pXmlComputer == null) ? "AddComputer" : "UpdateComputer";
			CCommunicationDocument pSend = new CCommunicationDocument();
			System.Xml.XmlElement pCommand = pSend.CreateElement(sCommand);
			pSend["Packet"].AppendChild(pCommand);
			// Starts from a copy of the loaded element's attributes and of its children other than
			// the three kinds rebuilt below, so fields this window does not show are sent back
			// unchanged.
			if (m_pXmlComputer != null)
			{	foreach (System.Xml.XmlAttribute pAttribute in m_pXmlComputer.Attributes)
					pCommand.SetAttribute(pAttribute.Name, pAttribute.Value);
				foreach (System.Xml.XmlNode pChild in m_pXmlComputer.ChildNodes)
					if (pChild.Name != "DisplayCashier" && pChild.Name != "BookingCashier" && pChild.Name != "Module")
						pCommand.AppendChild(pSend.ImportNode(pChild, true));
			}
			// Set after the copy so the edited values replace the copied ones; a null unique ID
			// from an empty box is passed to ObjToXml as it is.
			pCommand.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
			pCommand.SetAttribute("sUsername", CXml.ObjToXml(sUsername));
			pCommand.SetAttribute("sPassword", CXml.ObjToXml(sPassword));
			pCommand.SetAttribute("iUniqueId", CXml.ObjToXml(pUniqueId));

			for (int i = 0; i < m_pDisplayCashiers.Rows.Count; i++)
			{	DataGridViewRow pRow = m_pDisplayCashiers.Rows[i];
				// The is-bool test also covers a cell left with no value.
				if (!(pRow.Cells["bDisplay"].Value is bool) || !(bool)pRow.Cells["bDisplay"].Value) continue;
				System.Xml.XmlElement pDisplay = pSend.CreateElement("DisplayCashier");
				pDisplay.SetAttribute("iCompany", CXml.ObjToXml(pRow.Cells["iCompany"].Value));
				pDisplay.SetAttribute("iOffice", CXml.ObjToXml(pRow.Cells["iOffice"].Value));
				pDisplay.SetAttribute("iCashier", CXml.ObjToXml(pRow.Cells["iCashier"].Value));
				pCommand.AppendChild(pDisplay);
			}
			// At most one BookingCashier per office row, using the number as parsed by CellInt.
			for (int i = 0; i < m_pBookingCashiers.Rows.Count; i++)
			{	DataGridViewRow pRow = m_pBookingCashiers.Rows[i];
				Object pCashier = CellInt(pRow.Cells["iCashier"].Value);
				if (pCashier == null) continue;
				System.Xml.XmlElement pBooking = pSend.CreateElement("BookingCashier");
				pBooking.SetAttribute("iCompany", CXml.ObjToXml(pRow.Cells["iCompany"].Value));
				pBooking.SetAttribute("iOffice", CXml.ObjToXml(pRow.Cells["iOffice"].Value));
				pBooking.SetAttribute("iCashier", CXml.ObjToXml(pCashier));
				pCommand.AppendChild(pBooking);
			}
			// Modules are written in m_aModules order, one child per checked box.
			for (int i = 0; i < m_aModules.Count; i++)
			{	String sModule = (m_aModules[i] as String[])[0];
				if (!(m_pModules[sModule] as CCheckBox).Checked) continue;
				System.Xml.XmlElement pModule = pSend.CreateElement("Module");
				pModule.SetAttribute("sModule", CXml.ObjToXml(sModule));
				pCommand.AppendChild(pModule);
			}

			CCommunicationDocument pReceived = CManager.Send(CManager.m_pSession, pSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// Send has already reported the failure; the entered values stay for another try.
			if (pReceived == null) return;

			// When the reply has no Computer element or no iComputer attribute, m_iComputer keeps
			// its earlier value, null for a new workstation.
			System.Xml.XmlElement pSaved = pReceived["Packet"]["Computer"];
			if (pSaved != null && pSaved.GetAttribute("iComputer") != "")
				m_iComputer = (ValueType)CXml.XmlToObj(typeof(int), pSaved.GetAttribute("iComputer"));

			// Runs only when the box is checked, after the save has succeeded, using the trimmed
			// username.
			if (m_pDefault.Checked)
				SetDefault(sUsername, sPassword);

			// On any earlier return DialogResult is never set, so the window stays open.
			DialogResult = DialogResult.OK;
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
	/// Both elements are the same stored workstation: same sComputer, or else same iComputer.
	/// </summary>
	private static bool IsSameComputer(System.Xml.XmlElement pFirst, System.Xml.XmlElement pSecond)
	{	if (pFirst.GetAttribute("sComputer") != "" || pSecond.GetAttribute("sComputer") != "")
			return pFirst.GetAttribute("sComputer") == pSecond.GetAttribute("sComputer");
		// Both elements lacking iComputer gives false, so two elements without ids are never
		// treated as the same workstation.
		return pFirst.GetAttribute("iComputer") != "" && pFirst.GetAttribute("iComputer") == pSecond.GetAttribute("iComputer");
	}

	/// <summary>
	/// An edited integer cell as int: the grid may hold it as int or as the typed text; empty or
	/// not a number gives null.
	/// </summary>
	private static Object CellInt(Object pValue)
	{	if (pValue == null || pValue is DBNull) return null;
		if (pValue is int) return pValue;
		int iValue;
		// Text is converted and parsed with the invariant culture after trimming: " 12 " gives 12,
		// while "12a", "1.5" and numbers outside the int range give null.
		if (Int32.TryParse(Convert.ToString(pValue, System.Globalization.CultureInfo.InvariantCulture).Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out iValue))
			return iValue;
		return null;
	}

	/// <summary>
	/// Focuses the title field once the form is displayed.
	/// </summary>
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
	/// base.Dispose sits in finally, so the form is disposed even if Cleanup throws.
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
