/*
 * A modal dialog for creating or editing one group: its cipher, its title and which group
 * properties it has. The caller sets m_iGroup on the shared Instance, null for a new group, and
 * calls ShowDialog. OnLoad then fills a checkbox tree with every property and, when editing, loads
 * the group and checks its properties. Escape closes with Abort. F12 runs Submit, which checks the
 * title and the cipher's uniqueness, sends AddGroup or UpdateGroup with the checked properties,
 * stores the resulting id in m_iGroup and closes with OK. CPageGroups reads m_iGroup after OK to
 * select the saved row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <include file="XmlDocumentation.xml" path="default/class[@name='CWndAddGroup']/*"/>
class CWndAddGroup : CWindow
{
	/// <include file="XmlDocumentation.xml" path="default/field[@name='m_pInstance']/*"/>
	public static CWndAddGroup m_pInstance;

	/// <include file="XmlDocumentation.xml" path="default/field[@name='m_iGroup']/*"/>
	public ValueType m_iGroup;

	/// <include file="XmlDocumentation.xml" path="default/field[@name='m_pLayout']/*"/>
	public CPanel m_pLayout;

	/// <include file="XmlDocumentation.xml" path="default/field[@name='m_pCipher']/*"/>
	public CTextBox m_pCipher;

	/// <include file="XmlDocumentation.xml" path="default/field[@name='m_pTitle']/*"/>
	public CTextBox m_pTitle;

	/// <include file="XmlDocumentation.xml" path="default/field[@name='m_pProperties']/*"/>
	public CTreeView m_pProperties;

	/// <include file="XmlDocumentation.xml" path="default/ctor[@name='CWndAddGroup']/*"/>
	public CWndAddGroup()
	{
		try
		{
			// Only the first construction builds the controls and becomes the shared dialog.
			// m_iGroup and the field values live on across every ShowDialog.
			if (m_pInstance != null) return;
			m_pInstance = this;

			Size = new Size(600, 400);
			Text = CTranslator.Translate("WndAddGroup" + "_" + "52AB07E1", "Urejanje skupine");
			// Load fills the fields, Shown moves the focus, and KeyDown maps Escape and F12.
			Load += new EventHandler(OnLoad);
			Shown += new EventHandler(OnShown);
			KeyDown += new KeyEventHandler(OnKeyDown);

			m_iGroup = null;

			m_pLayout = new CPanel();
			// Cells are found later by id: sCipher, sTitle and pProperties receive the input
			// controls, pPropertiesContainer is the row OnLoad hides, and pShortcuts holds the
			// status strip.
			m_pLayout.Initialize("<table cellpadding=\"0\" cellspacing=\"0\">" +
				"<tr height=\"*\">" +
					"<td width=\"*\" style=\"padding: 1px\">" +
						"<table cellpadding=\"0\" cellspacing=\"1px\">" +
							"<tr height=\"21px\">" +
								"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddGroup" + "_" + "53188D4F", "Šifra")) + "</td>" +
								"<td id=\"sCipher\" width=\"100px\"></td>" +
							"</tr>" +
							"<tr height=\"21px\">" +
								"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddGroup" + "_" + "52AB07EF", "Skupina")) + "</td>" +
								"<td id=\"sTitle\" width=\"160px\"></td>" +
							"</tr>" +
							"<tr height=\"*\" id=\"pPropertiesContainer\">" +
								"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddGroup" + "_" + "52AF0FD5", "Lastnosti")) + "</td>" +
								"<td id=\"pProperties\" width=\"*\"></td>" +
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
			Controls.Add(m_pLayout);

			// The status strip has a left cell for the cancel label and a 200px right cell whose
			// content flows right to left, which puts the submit label at the far right.
			CPanel pStatusContainer = new CPanel();
			pStatusContainer.Initialize("<table bgcolor=\"#808080\">" +
				"<tr height=\"*\">" +
					"<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
					"<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
				"</tr>" +
				"</table>");
			m_pLayout["pShortcuts"].Controls.Add(pStatusContainer);

			FlowLayoutPanel pShortcuts_0 = new FlowLayoutPanel();
			pShortcuts_0.Dock = DockStyle.Fill;
			pStatusContainer["pShortcutsLeft"].Controls.Add(pShortcuts_0);

			FlowLayoutPanel pShortcuts_1 = new FlowLayoutPanel();
			pShortcuts_1.Dock = DockStyle.Fill;
			pShortcuts_1.FlowDirection = FlowDirection.RightToLeft;
			pStatusContainer["pShortcutsRight"].Controls.Add(pShortcuts_1);

			// The labels match the keys OnKeyDown handles: Escape cancels and F12 submits.
			AddShortcutButton(pShortcuts_0, Keys.Escape, CTranslator.Translate("WndAddGroup" + "_" + "CANCELLOWER", "prekliči"));
			AddShortcutButton(pShortcuts_1, Keys.F12, CTranslator.Translate("WndAddGroup" + "_" + "SUBMITLOWER", "potrdi"));

			m_pCipher = new CTextBox(typeof(string));
			m_pLayout["sCipher"].Controls.Add(m_pCipher);

			m_pTitle = new CTextBox(typeof(string));
			m_pTitle.m_bNecessary = true;
			m_pTitle.m_bCapsLock = false;
			m_pLayout["sTitle"].Controls.Add(m_pTitle);

			m_pProperties = new CTreeView();
			m_pProperties.CheckBoxes = true;
			m_pProperties.BorderStyle = BorderStyle.None;
			m_pLayout["pProperties"].Controls.Add(m_pProperties);

			// With Sorted on, the tree keeps its nodes in alphabetical order of their text (the
			// property titles), whatever order the service returns them in.
			m_pProperties.Sorted = true;
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/property[@name='Instance']/*"/>
	public static CWndAddGroup Instance
	{
		get
		{
			try
			{
				// The constructor sets m_pInstance itself, so the new object does not need to be
				// kept.
				if (m_pInstance == null) new CWndAddGroup();
			}
			catch (Exception oExc)
			{
				String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sErr);
				CDebug.Write(sErr);
				CDebug.SendMail("Debug report", sErr);
				CDebug.Show(sErr, CDebug.Error);
			}
			return m_pInstance;
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='OnKeyDown']/*"/>
	public void OnKeyDown(Object oSender, KeyEventArgs oEvtArgs)
	{
		try
		{
			switch (oEvtArgs.KeyCode)
			{
				case Keys.Escape:
					// Setting DialogResult on a modal form closes it. The calling pages reload
					// only on OK, so Abort leaves them unchanged.
					DialogResult = DialogResult.Abort;
					oEvtArgs.Handled = true;
					break;
				case Keys.F12:
					// Submit closes the dialog only on success. If it fails, the key is still
					// marked handled and the dialog stays open.
					Submit();
					oEvtArgs.Handled = true;
					break;
			}
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='OnShown']/*"/>
	public void OnShown(Object oSender, EventArgs oEvtArgs)
	{
		try
		{
			// Focus is set once the dialog has been shown, so it can reach the cipher box, the
			// first field.
			m_pCipher.Focus();
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills the dialog: every group property as a node of the properties tree and, in edit mode
	/// (m_iGroup set), the stored group with its properties checked.
	/// </summary>
	public void OnLoad(Object oSender, EventArgs oEvtArgs)
	{
		try
		{
			// The shared dialog still holds the previous group's values, so the fields and the
			// tree are reset before each fill.
			m_pCipher.m_pValue = null;
			m_pTitle.m_pValue = null;
			m_pProperties.Nodes.Clear();

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetGroupsProperties"));
			CCommunicationDocument pProperties = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// If the properties request fails the loop is skipped, the tree stays empty and the
			// dialog still opens.
			if (pProperties != null)
				for (System.Xml.XmlElement pProperty = pProperties["Packet"].FirstChild as System.Xml.XmlElement; pProperty != null; pProperty = pProperty.NextSibling as System.Xml.XmlElement)
				{
					if (pProperty.Name != "GroupProperty") continue;
					// Node text is the title, which the sorted tree orders by. m_pData holds the
					// id as an int for the matching below and for Submit.
					CTreeNode pNode = new CTreeNode("Property" + pProperty.GetAttribute("iGroupProperty"), pProperty.GetAttribute("sTitle"));
					pNode.m_pData = CXml.XmlToObj(typeof(int), pProperty.GetAttribute("iGroupProperty"));
					m_pProperties.Nodes.Add(pNode);
				}
			// The properties row is shown only when there are properties to choose from.
			m_pLayout["pPropertiesContainer"].m_bVisible = m_pProperties.Nodes.Count > 0;

			if (m_iGroup != null)
			{
				pRequest = new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetGroups"));
				// GetGroups with an id. Only the first Group element of the reply is read.
				pRequest["Packet"]["GetGroups"].SetAttribute("iGroup", CXml.ObjToXml(m_iGroup));
				CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				System.Xml.XmlElement pGroup = pResult == null ? null : pResult["Packet"]["Group"];
				if (pGroup == null)
				{
					CDebug.Show(CTranslator.Translate("WndAddGroup" + "_" + "GROUPNOTFOUND", "Skupina ne obstaja."), CDebug.Error);
					// Closes with Abort before any field is filled when the request fails or
					// returns no Group.
					DialogResult = DialogResult.Abort;
					return;
				}
				m_pCipher.m_pValue = CXml.XmlToObj(typeof(string), pGroup.GetAttribute("sCipher"));
				m_pTitle.m_pValue = CXml.XmlToObj(typeof(string), pGroup.GetAttribute("sTitle"));

				// The group's properties are its GroupProperty child elements.
				m_pProperties.m_bEventsDisabled = true;
				// Each GroupProperty child is compared with every tree node. A group with
				// properties 3 and 5 and a tree of 1, 3 and 5 checks the last two nodes. An id
				// with no matching node is skipped.
				for (System.Xml.XmlElement pChild = pGroup.FirstChild as System.Xml.XmlElement; pChild != null; pChild = pChild.NextSibling as System.Xml.XmlElement)
				{
					if (pChild.Name != "GroupProperty") continue;
					object iProperty = CXml.XmlToObj(typeof(int), pChild.GetAttribute("iGroupProperty"));
					foreach (TreeNode pNode in m_pProperties.Nodes)
						if (iProperty != null && iProperty.Equals((pNode as CTreeNode).m_pData))
							pNode.Checked = true;
				}
				m_pProperties.m_bEventsDisabled = false;
			}
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <summary>
	/// Sends AddGroup (m_iGroup null) or UpdateGroup with the cipher, the title and the checked
	/// properties. On success m_iGroup holds the group's id and the dialog closes with OK.
	/// </summary>
	public void Submit()
	{
		try
		{
			// The values may be null or strings. Both are trimmed so surrounding spaces are
			// neither stored nor compared.
			String sCipher = m_pCipher.m_pValue as String;
			String sTitle = m_pTitle.m_pValue as String;
			if (sCipher != null) sCipher = sCipher.Trim();
			if (sTitle != null) sTitle = sTitle.Trim();
			// A title of only spaces trims to empty and is refused here, with focus returned to
			// the title box.
			if (sTitle == null || sTitle.Equals(""))
			{
				CDebug.Show(CTranslator.Translate("WndAddGroup" + "_" + "TITLEEMPTY", "Naziv skupine ni vnešen."), CDebug.Error);
				m_pTitle.Focus();
				return;
			}
			// An empty cipher is sent as null and skips the uniqueness check below.
			if (sCipher != null && sCipher.Equals("")) sCipher = null;

			// A cipher, when given, belongs to one group only.
			if (sCipher != null)
			{
				CCommunicationDocument pCheck = new CCommunicationDocument();
				pCheck["Packet"].AppendChild(pCheck.CreateElement("GetGroups"));
				pCheck["Packet"]["GetGroups"].SetAttribute("sCipher", CXml.ObjToXml(sCipher));
				CCommunicationDocument pGroups = CManager.Send(CManager.m_pSession, pCheck, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// A null reply to the check ends Submit without saving.
				if (pGroups == null) return;
				// Any returned Group blocks a new group. When editing, only a Group whose iGroup
				// text differs from ObjToXml(m_iGroup) blocks: editing group 7 with cipher A
				// passes when only group 7 comes back and stops when group 9 does.
				for (System.Xml.XmlElement pGroup = pGroups["Packet"].FirstChild as System.Xml.XmlElement; pGroup != null; pGroup = pGroup.NextSibling as System.Xml.XmlElement)
					if (pGroup.Name == "Group" && (m_iGroup == null || pGroup.GetAttribute("iGroup") != CXml.ObjToXml(m_iGroup)))
					{
						CDebug.Show(CTranslator.Translate("WndAddGroup" + "_" + "CIPHEREXISTS", "Šifra že obstaja."), CDebug.Error);
						m_pCipher.Focus();
						return;
					}
			}

			// A null m_iGroup means a new group; otherwise the group with that id is updated.
			String sCommand = (m_iGroup == null) ? "AddGroup" : "UpdateGroup";
			CCommunicationDocument pRequest = new CCommunicationDocument();
			System.Xml.XmlElement pCommand = pRequest.CreateElement(sCommand);
			pRequest["Packet"].AppendChild(pCommand);
			if (m_iGroup != null)
				pCommand.SetAttribute("iGroup", CXml.ObjToXml(m_iGroup));
			pCommand.SetAttribute("sCipher", CXml.ObjToXml(sCipher));
			pCommand.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
			// Every checked node is sent, so the request carries the whole set of chosen
			// properties, not only the changes.
			foreach (TreeNode pNode in m_pProperties.Nodes)
			{
				if (!pNode.Checked) continue;
				System.Xml.XmlElement pProperty = pRequest.CreateElement("GroupProperty");
				pProperty.SetAttribute("iGroupProperty", CXml.ObjToXml((pNode as CTreeNode).m_pData));
				pCommand.AppendChild(pProperty);
			}

			CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// Send has already reported the failure; the entered values stay for another try.
			if (pResult == null) return;

			// A Group in the reply with a non-empty iGroup replaces m_iGroup. Otherwise m_iGroup
			// keeps its value, which after an add is null and makes SelectGroup on the page select
			// nothing.
			System.Xml.XmlElement pSaved = pResult["Packet"]["Group"];
			if (pSaved != null && pSaved.GetAttribute("iGroup") != "")
				m_iGroup = CXml.XmlToObj(typeof(int), pSaved.GetAttribute("iGroup")) as ValueType;
			// OK closes the dialog and makes the calling page reload its grid.
			DialogResult = DialogResult.OK;
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='Dispose(Boolean)']/*"/>
	protected override void Dispose(bool disposing)
	{
		// The base cleanup sits in finally, so it runs even if the disposing block throws.
		if (disposing)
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
		{
			base.Dispose(false);
		}
	}
}
