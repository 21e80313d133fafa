using System;
using System.Drawing;
using System.Windows.Forms;

partial class CWndAddUnit : CWindow
{
	// INSTANCE DATA
	public	static CWndAddUnit	m_pInstance;
	
	// DYNAMIC DATA
	public		ValueType		m_iUnit;
	public		CPanel			m_pLayout;
	public		CTextBox		m_pTitle;
	public		CCheckBox		m_pWeight;

	// CONSTRUCTORS
	public CWndAddUnit()
	{
		try
		{
			// Only the first construction builds the window. A later new CWndAddUnit() returns at
			// once with no layout, fields or handlers, so use Instance.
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
			// The id is boxed so it can be null, and it starts null on construction.
			m_iUnit = null;

			// Layout
			m_pLayout = new CPanel();
            // Translated labels pass through CXml.Escape because they are spliced into this
            // markup. The ids sTitle, bWeight and pShortcuts are the names used below to place
            // controls, so they must stay in step.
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
                CPanel pStatus = new CPanel();
                pStatus.Initialize("<table bgcolor=\"#808080\">" +
                                   "<tr height=\"*\">" +
                                   "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
                                   "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
                                   "</tr>" +
                                   "</table>");
                // The status bar nests into the pShortcuts cell. Cancel sits on the left, and
                // submit sits in a fixed 200px cell on the right.
                m_pLayout["pShortcuts"].Controls.Add(pStatus);
                // shortcuts
                FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
                pShortcutsLeft.Dock = DockStyle.Fill;
                pStatus["pShortcutsLeft"].Controls.Add(pShortcutsLeft);
                FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
                pShortcutsRight.Dock = DockStyle.Fill;
                // Right to left keeps the F12 button against the right edge of its cell.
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
        get
        {
            try
            {
                // The constructor catches its own exceptions and sets m_pInstance first. This
                // therefore returns the window even when part of it failed to build.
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
			// Focus is set here, not in the constructor or Load, because a control that is not yet
			// visible cannot take focus.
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

	// DESTRUCTORS
	protected override void Dispose(bool bDisposing)
	{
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
