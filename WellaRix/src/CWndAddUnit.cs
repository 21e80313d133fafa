/*
 * A single shared dialog both adds and edits units, and m_iUnit chooses the mode: null means add,
 * an id means edit that unit. Callers set m_iUnit and call ShowDialog. OnLoad clears the title and
 * weight fields and, in edit mode, fills them from a GetUnits request filtered by that id; OnShown
 * then puts focus on the title. F12 submits and Escape cancels. Submit checks the title, sends
 * AddUnit or UpdateUnit, stores the returned id in m_iUnit and closes with OK, and the caller then
 * reloads its grid and selects that id.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

partial class CWndAddUnit : CWindow
{
	// INSTANCE DATA
	public	static CWndAddUnit	m_pInstance;
	
	// DYNAMIC DATA
	public		ValueType		m_iUnit;
	/// <summary>
	/// The layout has two rows: the form table on top, with the title and weight fields in the
	/// cells sTitle and bWeight, and a gray 30px status row whose pShortcuts cell holds the
	/// shortcut buttons.
	/// </summary>
	public		CPanel			m_pLayout;
	public		CTextBox		m_pTitle;
	public		CCheckBox		m_pWeight;

	// CONSTRUCTORS
	public CWndAddUnit()
	{
		try
		{
			// Only the first construction builds the window. A later one returns with no fields,
			// so callers go through Instance.
			if (m_pInstance != null) {
                return;
            }
			m_pInstance = this;
            
            // wnd
			Size		= new Size(600, 400);
			Text		= CTranslator.Translate("WndAddUnit" + "_" + "4BBF1E54", "Urejanje enote");
			Load		+= new EventHandler(OnLoad);
			Shown       += new EventHandler(OnShown);
			this.KeyDown += new KeyEventHandler(OnKeyDown);
			// The window starts in add mode until a caller sets an id.
			m_iUnit = null;

			// Layout
			m_pLayout = new CPanel();
            m_pLayout.Initialize("<table cellpadding=\"0\" cellspacing=\"0\">" +
                                    "<tr height=\"*\">" +
                                    "<td width=\"*\" style=\"padding: 1px\">" +
                                    "<table cellpadding=\"0\" cellspacing=\"1px\">" +
			                        "<tr height=\"21px\">" +
			                        "<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddUnit" + "_" + "UNIT", "Enota")) + "</td>" +
			                        "<td id=\"sTitle\" width=\"160px\"></td>" +
			                        "</tr>" +
                                    "<tr height=\"21px\">" +
			                        "<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddUnit" + "_" + "4F21AFD4", "Težna enota")) + "</td>" +
			                        "<td id=\"bWeight\" width=\"20px\"></td>" +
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
            
            // right status
            {
                // The status strip is split into a left cell for cancel and a 200px right cell for
                // submit.
                CPanel pStatus = new CPanel();
                pStatus.Initialize("<table bgcolor=\"#808080\">" +
                                   "<tr height=\"*\">" +
                                   "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
                                   "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
                                   "</tr>" +
                                   "</table>");
                m_pLayout["pShortcuts"].Controls.Add(pStatus);
                // shortcuts
                FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
                pShortcutsLeft.Dock = DockStyle.Fill;
                pStatus["pShortcutsLeft"].Controls.Add(pShortcutsLeft);
                FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
                pShortcutsRight.Dock = DockStyle.Fill;
                // RightToLeft flow keeps the submit button against the right edge of its cell.
                pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
                pStatus["pShortcutsRight"].Controls.Add(pShortcutsRight);
                // Escape -> cancel
                AddShortcutButton(pShortcutsLeft, Keys.Escape, CTranslator.Translate("WndAddUnit" + "_" + "CANCELLOWER", "prekliči"));
                // F12 -> submit
                AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddUnit" + "_" + "SUBMITLOWER", "potrdi"));
            }

			// title
			m_pTitle = new CTextBox(typeof(System.String));
			m_pTitle.m_bNecessary = true;
			m_pTitle.m_bCapsLock = false;
			m_pLayout["sTitle"].Controls.Add(m_pTitle);

            // weight
            m_pWeight = new CCheckBox();
            m_pLayout["bWeight"].Controls.Add(m_pWeight);
		}
		catch(Exception exc)
		{
			string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sExtraInfo);
			CDebug.Write(sExtraInfo);
			CDebug.SendMail("Debug report", sExtraInfo);
			CDebug.Show(sExtraInfo, CDebug.Error);
		}
	}

    // PROPERTIES
    public static CWndAddUnit Instance
    {
        // Creates the window on the first read; later reads return the same object, so its field
        // values carry over between uses.
        get
        {
            try
            {
                if (m_pInstance == null)
                    m_pInstance = new CWndAddUnit();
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

	// EVENTS
	public void OnShown(object sender, EventArgs e)
	{
		try
		{
			// Focus goes to the title, so typing starts there in both add and edit mode.
			m_pTitle.Focus();
        }
        catch(Exception exc)
        {
			string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sExtraInfo);
			CDebug.Write(sExtraInfo);
			CDebug.SendMail("Debug report", sExtraInfo);
			CDebug.Show(sExtraInfo, CDebug.Error);
        }
    }

	public void OnLoad(object sender, EventArgs e)
	{
		try
		{
			// The one window is reused for add and edit, so both fields are reset on every load.
			m_pTitle.m_pValue = null;
			m_pWeight.m_pValue = false;

			// Only edit mode asks the server; in add mode the fields stay empty and unchecked.
			if (m_iUnit != null)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetUnits"));
				// The id attribute narrows GetUnits to one unit, and the reply is read as the
				// first Unit element under Packet.
				pRequest["Packet"]["GetUnits"].SetAttribute("iUnit", CXml.ObjToXml(m_iUnit));
				CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest,
					CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
					true, false, true, false) as CCommunicationDocument;
				// A failed request or a missing unit throws into the catch and leaves the fields
				// empty.
				System.Xml.XmlElement pUnit = pResponse["Packet"]["Unit"];
				// The title is read through Attributes[...].Value, so a reply Unit without sTitle
				// throws. bWeight is read with GetAttribute, which returns an empty string when it
				// is missing.
				m_pTitle.m_pValue = CXml.XmlToObj(typeof(string), pUnit.Attributes["sTitle"].Value) as string;
				// A unit without bWeight is not a weight unit.
				m_pWeight.m_pValue = CXml.XmlToObj(typeof(bool), pUnit.GetAttribute("bWeight"));
			}
		}
		catch(Exception exc)
		{
			string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sExtraInfo);
			CDebug.Write(sExtraInfo);
			CDebug.SendMail("Debug report", sExtraInfo);
			CDebug.Show(sExtraInfo, CDebug.Error);
		}
	}

	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			// The shortcut buttons reach this handler as their keys through CWindow.OnSubmit.
			switch (e.KeyCode)
			{
			// F12 only asks Submit to save; the window closes only if Submit sets DialogResult.
			case Keys.F12: // potrdi
				Submit();
				e.Handled = true;
				break;
			case Keys.Escape: // prekliči
				// Setting DialogResult closes the modal window and makes ShowDialog return Cancel,
				// so the caller neither reloads nor selects.
				DialogResult = DialogResult.Cancel;
				e.Handled = true;
				break;
			}
		}
		catch(Exception exc)
		{
			string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sExtraInfo);
			CDebug.Write(sExtraInfo);
			CDebug.SendMail("Debug report", sExtraInfo);
			CDebug.Show(sExtraInfo, CDebug.Error);
		}
	}

	/// <summary>
	/// Saves the unit: AddUnit when m_iUnit is null, otherwise UpdateUnit with iUnit, both with
	/// sTitle and bWeight. On success m_iUnit holds the saved unit's id, so the caller can find the
	/// row, and the window closes with OK. On any failure it stays open with the entered values.
	/// </summary>
	public void Submit()
	{
		try
		{
			// The title is trimmed before both the check and the request, so the trimmed text is
			// what the server gets. Example: "  kg " is sent as "kg", while "   " trims to "" and
			// is rejected.
			String sTitle = m_pTitle.m_pValue as String;
			if (sTitle != null)
				sTitle = sTitle.Trim();
			if (sTitle == null || sTitle.Equals(""))
			{
				CDebug.Show(CTranslator.Translate("WndAddUnit" + "_" + "TITLEEMPTY", "Enota ni vnešena."), CDebug.Error);
				m_pTitle.Focus();
				return;
			}
			// The weight flag is taken from the check box's Checked state.
			Boolean bWeight = m_pWeight.Checked;

			// The same null test that chose the mode in OnLoad picks the command here.
			String sCommand = (m_iUnit == null) ? "AddUnit" : "UpdateUnit";

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
			// Only the update request carries an id; AddUnit leaves it to the server.
			if (m_iUnit != null)
				pRequest["Packet"][sCommand].SetAttribute("iUnit", CXml.ObjToXml(m_iUnit));
			pRequest["Packet"][sCommand].SetAttribute("sTitle", CXml.ObjToXml(sTitle));
			pRequest["Packet"][sCommand].SetAttribute("bWeight", CXml.ObjToXml(bWeight));
			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest,
				CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
				true, false, true, false) as CCommunicationDocument;
			// Send has already reported the failure.
			if (pResponse == null)
				return;

			// The reply is the stored unit; in add mode it carries the id the server gave it.
			System.Xml.XmlElement pUnit = pResponse["Packet"]["Unit"];
			// m_iUnit is replaced only when the reply has a non-empty iUnit. Otherwise the id
			// already held is kept, which in add mode is null, so the caller's SelectUnit does
			// nothing.
			if (pUnit != null && pUnit.GetAttribute("iUnit") != "")
				m_iUnit = CXml.XmlToObj(typeof(int), pUnit.GetAttribute("iUnit")) as ValueType;

			// Setting DialogResult closes the modal window and makes the caller's ShowDialog
			// return OK.
			DialogResult = DialogResult.OK;
		}
		catch(Exception exc)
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
		if (bDisposing) {
			try
			{
			}
			finally {
				base.Dispose(true);
			}
		} else
			base.Dispose(false);
	}
}
