/*
 * Provides the dialog that creates or edits a service record: its title, user name, password and
 * the offices it synchronizes. The constructor builds a table layout through CPanel.Initialize and
 * places the text boxes and an office grid into cells it finds by id. One shared form is kept in
 * the static m_pInstance and handed out by Instance, and m_iService selects the mode: null adds a
 * new service, a key edits that one. OnLoad fills the form from a single server request, and F12
 * runs Submit, which validates the fields, sends AddService or UpdateService and writes the stored
 * key back into m_iService.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Win32;

partial class CWndAddService : CWindow
{
	/// <summary>
	/// The shared dialog, read by Instance; the constructor stores itself here before building
	/// anything.
	/// </summary>
	public static CWndAddService m_pInstance;

	/// <summary>
	/// Boxed key of the service being edited, or null for a new one; it is written into the
	/// iService attribute through CXml.ObjToXml, and Submit overwrites it with the key from the
	/// reply.
	/// </summary>
	public ValueType m_iService;

	public CPanel m_pLayout;
	
	public CTextBox		m_pTitle;

	public CTextBox		m_pUsername;
	public CTextBox		m_pPassword;

	/// <summary>
	/// One row per office, with a hidden iOffice key, company title, office title and the bSync
	/// check box; only bSync can be edited.
	/// </summary>
	public CDataGridView m_pSyncOffices;

	/// <summary>
	/// When m_pInstance already holds a form, this constructor returns before building anything, so
	/// none of the new object's controls exist; the built form is reached through Instance.
	/// </summary>
	public CWndAddService() : base()
	{
		try
		{
			if(m_pInstance != null)
			{
				return;
			}

			m_pInstance = this;

			Size = new Size(600, 400);

			Text = CTranslator.Translate("WndAddService" + "_" + "4BBF1E3F", "Urejanje podatkov o servisu");

			Load += new EventHandler(OnLoad);
			Shown += new EventHandler(OnShown);

			KeyDown += new KeyEventHandler(OnKeyDown);

			m_pLayout = new CPanel();
			// Empty cells carry ids (sTitle, sUsername, sPassword, pSyncOffices, pShortcuts) that
			// later code looks up with m_pLayout[id]. A "*" height or width takes the space left
			// over, so the office grid row grows with the window, and the grey 30px bottom row
			// holds the shortcut bar.
			m_pLayout.Initialize("<table>"
				+ "<tr height=\"*\">"
					+ "<td width=\"*\">"
						+ "<table>"
							+ "<tr height=\"22px\">"
								+ "<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddService" + "_" + "4BD0CE5D", "Naziv")) + "</td>"
								+ "<td width=\"250px\" id=\"sTitle\"></td>"
							+ "</tr>"
							+ "<tr height=\"22px\">"
								+ "<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddService" + "_" + "USERNAME", "Uporabniško ime")) + "</td>"
								+ "<td width=\"160px\" id=\"sUsername\"></td>"
							+ "</tr>"
							+ "<tr height=\"26px\">"
								+ "<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddService" + "_" + "PASSWORD", "Geslo")) + "</td>"
								+ "<td width=\"160px\" id=\"sPassword\"></td>"
							+ "</tr>"
							+ "<tr height=\"*\">"
								+ "<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddService" + "_" + "4BD0CE6A", "Sinhroniziraj poslovalnice")) + "</td>"
								+ "<td width=\"*\" id=\"pSyncOffices\"></td>"
							+ "</tr>"
						+ "</table>"
					+ "</td>"
				+ "</tr>"
				+ "<tr height=\"30px\" id=\"pStatus\">"
					+ "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">"
						+ "<table bgcolor=\"#808080\">"
							+ "<tr height=\"*\">"
								+ "<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>"
							+ "</tr>"
						+ "</table>"
					+ "</td>"
				+ "</tr>"
			+ "</table>");
			Controls.Add(m_pLayout);

			CPanel pShortcuts = new CPanel();
			// The shortcut bar has a stretching left cell and a fixed 200px right cell; this
			// dialog puts its only button in the right one.
			pShortcuts.Initialize("<table bgcolor=\"#808080\">"
				+ "<tr height=\"*\">"
					+ "<td width=\"*\" id=\"pShortcutsLeft\"></td>"
					+ "<td width=\"200px\" id=\"pShortcutsRight\"></td>"
				+ "</tr>"
			+ "</table>");

			m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

			FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
			pShortcutsLeft.Dock = DockStyle.Fill;

			pShortcuts["pShortcutsLeft"].Controls.Add(pShortcutsLeft);
			

			FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
			pShortcutsRight.Dock = DockStyle.Fill;
			// Right-to-left flow keeps the confirm button against the right edge.
			pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;

			pShortcuts["pShortcutsRight"].Controls.Add(pShortcutsRight);
			
			AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddService" + "_" + "SUBMITLOWER", "potrdi"));

			m_pTitle = new CTextBox(typeof(string));
			m_pLayout["sTitle"].Controls.Add(m_pTitle);

			m_pUsername = new CTextBox(typeof(string));
			// The user name is lower-cased as it is typed, and Submit also trims it before
			// checking and sending.
			m_pUsername.CharacterCasing = CharacterCasing.Lower;
			m_pUsername.m_bNecessary = true;
			m_pLayout["sUsername"].Controls.Add(m_pUsername);

			m_pPassword = new CTextBox(typeof(string));
			m_pPassword.PasswordChar = '•';
			// The password is lower-cased as it is typed too, so any capital letters reach the
			// server in lower case; it is sent untrimmed.
			m_pPassword.CharacterCasing = CharacterCasing.Lower;
			m_pPassword.Font = new Font("Arial", 16, FontStyle.Bold, GraphicsUnit.Pixel);
			m_pPassword.m_bNecessary = true;
			m_pLayout["sPassword"].Controls.Add(m_pPassword);

			m_pSyncOffices = new CDataGridView();
			m_pSyncOffices.Dock = DockStyle.Fill;
			m_pSyncOffices.AllowUserToAddRows = false;
			m_pSyncOffices.AllowUserToDeleteRows = false;
			m_pSyncOffices.AllowUserToResizeRows = false;
			// The grid as a whole stays editable so the bSync column can change, while each text
			// column is locked on its own below.
			m_pSyncOffices.ReadOnly = false;

			m_pLayout["pSyncOffices"].Controls.Add(m_pSyncOffices);
					
			// Column order here must match the object arrays OnLoad passes to AddRow: iOffice,
			// company, office, bSync. Submit reads the hidden key back from this column.
			CDataGridViewTextBoxColumn iOfficeColumn = new CDataGridViewTextBoxColumn("iOffice", "iOffice", typeof(int), null);
			iOfficeColumn.Visible = false;
			m_pSyncOffices.Columns.Add(iOfficeColumn);
			
			CDataGridViewTextBoxColumn sCompanyTitleColumn = new CDataGridViewTextBoxColumn("sCompanyTitle", CTranslator.Translate("WndAddService" + "_" + "COMPANY", "Podjetje"), typeof(string), null);
			sCompanyTitleColumn.Width = 160;
			sCompanyTitleColumn.ReadOnly = true;
			m_pSyncOffices.Columns.Add(sCompanyTitleColumn);

			CDataGridViewTextBoxColumn sOfficeTitleColumn = new CDataGridViewTextBoxColumn("sOfficeTitle", CTranslator.Translate("WndAddService" + "_" + "OFFICE", "Poslovalnica"), typeof(string), null);
			sOfficeTitleColumn.Width = 160;
			sOfficeTitleColumn.ReadOnly = true;
			m_pSyncOffices.Columns.Add(sOfficeTitleColumn);

			CDataGridViewCheckBoxColumn bSyncColumn = new CDataGridViewCheckBoxColumn("bSync", CTranslator.Translate("WndAddService" + "_" + "4E3954F6", "Sinhroniziraj"));
			bSyncColumn.Width = 70;
			bSyncColumn.ReadOnly = false;
			m_pSyncOffices.Columns.Add(bSyncColumn);
		}
		catch(Exception pException)
		{
			// Every handler reports an error the same way: the message with the exception's stack
			// and the current stack is sent to the debug output, written, mailed and shown, and
			// the dialog stays open.
			string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
			
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Called by Dispose(true) before the base disposal; it has no work to do and leaves
	/// m_pInstance as it is.
	/// </summary>
	private void Destroy()
	{
		try
		{
		}
		catch(Exception pException)
		{
			string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
			
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Creates the form on first use. Because the constructor catches its own exceptions, a
	/// construction failure still returns whatever m_pInstance holds at that point.
	/// </summary>
	public static CWndAddService Instance
	{
		get
		{
			try
			{
				if(m_pInstance == null)
				{
					m_pInstance = new CWndAddService();
				}
			}
			catch(Exception pException)
			{
				string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
				
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	public void OnShown(Object pSender, EventArgs pEvent)
	{
		try
		{
			// This runs on Shown rather than on Load, because a control can take focus only once
			// the form is visible.
			m_pTitle.Focus();
		}
		catch(Exception pException)
		{
			string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
			
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills the dialog: the offices of all companies with their sync check box, and in edit mode
	/// (m_iService set) the service's title, user name, password and the offices it syncs
	/// (its Office child elements). Runs on every ShowDialog, as the one instance is reused.
	/// </summary>
	public void OnLoad(Object pSender, EventArgs pEvent)
	{
		try
		{
			// The form is reused, so the fields and rows are emptied first; otherwise add mode, or
			// a failed request, would still show the previous service.
			m_pTitle.m_pValue = null;
			m_pUsername.m_pValue = null;
			m_pPassword.m_pValue = null;
			m_pSyncOffices.Rows.Clear();

			// One packet carries all the queries, so a single round trip returns the companies,
			// the offices and, in edit mode, the service.
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
			if(m_iService != null)
			{
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetServices"));
				pRequest["Packet"]["GetServices"].SetAttribute("iService", CXml.ObjToXml(m_iService));
			}
			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
				CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
				true, false, true, false) as CCommunicationDocument;
			// Send has already reported the failure; the dialog opens empty.
			if(pReply == null)
			{
				return;
			}

			// The offices the service syncs, by key.
			System.Collections.Hashtable pSync = new System.Collections.Hashtable();
			System.Xml.XmlElement pService = null;
			if(m_iService != null)
			{
				// Only the first Service element is read; if the reply has none, the fields stay
				// empty and no office is ticked.
				pService = pReply.SelectSingleNode("Packet/Services/Service") as System.Xml.XmlElement;
			}
			if(pService != null)
			{
				m_pTitle.m_pValue = CXml.XmlToObj(typeof(string), pService.GetAttribute("sTitle")) as string;
				m_pUsername.m_pValue = CXml.XmlToObj(typeof(string), pService.GetAttribute("sUsername")) as string;
				m_pPassword.m_pValue = CXml.XmlToObj(typeof(string), pService.GetAttribute("sPassword")) as string;
				foreach(System.Xml.XmlNode pOffice in pService.SelectNodes("Office"))
				{
					// Keys are boxed ints, with -1 when the attribute is missing, and Hashtable
					// matches them by value. For example, <Office iOffice="7"/> under the service
					// stores pSync[7] = true, and the row for office 7 later tests true.
					pSync[CXml.GetAttribute(pOffice, "iOffice", -1)] = true;
				}
			}

			// Maps each company key to its title for labelling the offices; an office whose
			// company is not in the reply gets a null company title.
			System.Collections.Hashtable pCompanies = new System.Collections.Hashtable();
			foreach(System.Xml.XmlNode pCompany in pReply.SelectNodes("Packet/Company"))
			{
				pCompanies[CXml.GetAttribute(pCompany, "iCompany", -1)] = CXml.GetAttribute(pCompany, "sTitle", "");
			}
			foreach(System.Xml.XmlNode pOffice in pReply.SelectNodes("Packet/Office"))
			{
				int iOffice = CXml.GetAttribute(pOffice, "iOffice", -1);
				m_pSyncOffices.AddRow(new object[] {
					iOffice,
					pCompanies[CXml.GetAttribute(pOffice, "iCompany", -1)] as string,
					CXml.GetAttribute(pOffice, "sTitle", ""),
					pSync[iOffice] != null
				});
			}
		}
		catch(Exception pException)
		{
			string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
			
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnKeyDown(Object pSender, KeyEventArgs pEvent)
	{
		try
		{
			// The "potrdi" shortcut button reaches this handler as F12.
			switch(pEvent.KeyCode)
			{
				case Keys.F12:
					Submit();
					pEvent.Handled = true;
					break;
				case Keys.Escape:
					// On a modal form, setting DialogResult closes it, so Escape leaves without
					// sending anything.
					DialogResult = DialogResult.Cancel;
					pEvent.Handled = true;
					break;
			}
		}
		catch(Exception pException)
		{
			string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
			
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Saves the service: AddService without m_iService, UpdateService with it, carrying sTitle,
	/// sUsername, sPassword and one Office child per ticked office. On success m_iService holds
	/// the saved key and the dialog closes with OK; on any failure it stays open.
	/// </summary>
	public void Submit()
	{
		try
		{
			// A check box being edited is committed first, so its tick counts.
			m_pSyncOffices.EndEdit();

			String sTitle = m_pTitle.m_pValue as string;
			String sUsername = m_pUsername.m_pValue as string;
			String sPassword = m_pPassword.m_pValue as string;
			if(sTitle != null)
			{
				// Only the title is trimmed before the check and the send, so "  A  " is sent as
				// "A" and a title of blanks is rejected.
				sTitle = sTitle.Trim();
			}
			if(sTitle == null || sTitle.Equals(""))
			{
				CDebug.Show(CTranslator.Translate("WndAddService" + "_" + "TITLEEMPTY", "Naziv ni vnešen."), CDebug.Error);
				m_pTitle.Focus();
				return;
			}
			if(sUsername == null || sUsername.Trim().Equals(""))
			{
				CDebug.Show(CTranslator.Translate("WndAddService" + "_" + "USERNAMEEMPTY", "Uporabniško ime ni vnešeno."), CDebug.Error);
				m_pUsername.Focus();
				return;
			}
			// The password is checked only against the empty string, so a password made only of
			// spaces passes and is sent as it is.
			if(sPassword == null || sPassword.Equals(""))
			{
				CDebug.Show(CTranslator.Translate("WndAddService" + "_" + "PASSWORDEMPTY", "Geslo ni vnešeno."), CDebug.Error);
				m_pPassword.Focus();
				return;
			}

			String sCommand = (m_iService == null) ? "AddService" : "UpdateService";

			CCommunicationDocument pRequest = new CCommunicationDocument();
			System.Xml.XmlElement pCommand = pRequest.CreateElement(sCommand);
			pRequest["Packet"].AppendChild(pCommand);
			if(m_iService != null)
			{
				// Only an update names the key; for AddService the server's reply supplies it.
				pCommand.SetAttribute("iService", CXml.ObjToXml(m_iService));
			}
			pCommand.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
			pCommand.SetAttribute("sUsername", CXml.ObjToXml(sUsername.Trim()));
			pCommand.SetAttribute("sPassword", CXml.ObjToXml(sPassword));
			// Cells that are null or not bool count as unticked, because of the type test ahead of
			// the cast.
			foreach(DataGridViewRow pRow in m_pSyncOffices.Rows)
			{
				if(pRow.Cells["bSync"].Value is bool && (bool)pRow.Cells["bSync"].Value)
				{
					System.Xml.XmlElement pOffice = pRequest.CreateElement("Office");
					// The key comes from the hidden iOffice column filled by OnLoad.
					pOffice.SetAttribute("iOffice", CXml.ObjToXml(pRow.Cells["iOffice"].Value));
					pCommand.AppendChild(pOffice);
				}
			}
			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
				CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
				true, false, true, false) as CCommunicationDocument;
			// Send has already reported the failure; the entered values stay for another try.
			if(pReply == null)
			{
				return;
			}

			// The reply is the stored service, with the key the service gave a new one.
			if(pReply["Packet"]["Service"] != null)
			{
				int iService = CXml.GetAttribute(pReply["Packet"]["Service"], "iService", -1);
				if(iService != -1)
				{
					m_iService = iService;
				}
			}
			// Closing with OK lets the caller read m_iService, which now holds the stored key even
			// for a new service.
			DialogResult = DialogResult.OK;
		}
		catch(Exception pException)
		{
			string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
			
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// The try/finally makes sure the base form is disposed even if Destroy throws; the finalizer
	/// path skips Destroy and touches only the base.
	/// </summary>
	protected override void Dispose(bool bDisposing)
	{
		if(bDisposing)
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
