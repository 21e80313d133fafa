/*
 * Modal dialog, shared through Instance, for entering a region's title and currency. The calling
 * page sets m_iRegion before ShowDialog: null means a new region, and a key means editing that
 * region. OnLoad clears both text boxes and, in edit mode, fills them from the server, and OnShown
 * puts focus on the title. F12 or its button runs Submit, which checks the input, sends AddRegion
 * or UpdateRegion, writes the saved key back into m_iRegion and closes with OK. Escape closes with
 * Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

partial class CWndAddRegion : CWindow
{
	/// <summary>
	/// Shared dialog that Instance creates on first use. The constructor returns early when this is
	/// already set, so only the first object gets its controls.
	/// </summary>
	public static CWndAddRegion m_pInstance;

	/// <summary>
	/// Both input and output. The caller sets it to choose add (null) or edit (a key), and Submit
	/// sets it to the key the server reported, which the caller reads after OK.
	/// </summary>
	public ValueType m_iRegion;

	public CPanel	m_pLayout;

	public CTextBox	m_pTitle;

	public CTextBox	m_pCurrency;

	public CWndAddRegion() :
	base()
	{
		try
		{
			if(m_pInstance != null) return;
			m_pInstance = this;

			Size = new Size(600,400);

			Text = CTranslator.Translate("WndAddRegion"+"_"+"4E243860","Urejanje regije");

			Load += new EventHandler(OnLoad);
			Shown += new EventHandler(OnShown);
			KeyDown += new KeyEventHandler(OnKeyDown);

			m_iRegion = null;

			m_pLayout = new CPanel();
			// The labels go through CXml.Escape because the translated text is placed inside this
			// markup, where a character such as < or & would break it. The pStatus row holds the
			// shortcut strip.
			m_pLayout.Initialize("<table cellpadding=\"0\" cellspacing=\"0\">"+
									"<tr height=\"*\">"+
										"<td width=\"*\" style=\"padding: 1px\">"+
											"<table cellpadding=\"0\" cellspacing=\"1px\">"+
												"<tr height=\"21px\">"+
													"<td width=\"150px\">"+CXml.Escape(CTranslator.Translate("WndAddRegion"+"_"+"4E24386D","Regija"))+"</td>"+
													"<td id=\"sTitle\" width=\"220px\"></td>"+
												"</tr>"+
												"<tr height=\"21px\">"+
													"<td width=\"150px\">"+CXml.Escape(CTranslator.Translate("WndAddRegion"+"_"+"4E380C23","Osnovna plačilna valuta"))+"</td>"+
													"<td id=\"sCurrency\" width=\"80px\"></td>"+
												"</tr>"+
											"</table>"+
										"</td>"+
									"</tr>"+
									"<tr height=\"30px\" id=\"pStatus\">"+
										"<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">"+
											"<table bgcolor=\"#808080\">"+
												"<tr height=\"*\">"+
													"<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>"+
												"</tr>"+
											"</table>"+
										"</td>"+
									"</tr>"+
								"</table>");
			Controls.Add(m_pLayout);

			CPanel pShortcutsContainer = new CPanel();
			pShortcutsContainer.Initialize("<table bgcolor=\"#808080\">"+
											"<tr height=\"*\">"+
												"<td width=\"*\" id=\"pShortcutsLeft\"></td>"+
												"<td width=\"200px\" id=\"pShortcutsRight\"></td>"+
											"</tr>"+
										"</table>");
			m_pLayout["pShortcuts"].Controls.Add(pShortcutsContainer);

			FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
			pShortcutsLeft.Dock = DockStyle.Fill;
			pShortcutsContainer["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

			FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
			pShortcutsRight.Dock = DockStyle.Fill;
			// The right strip flows right to left, so the confirm button sits against the right
			// edge while cancel stays on the left.
			pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
			pShortcutsContainer["pShortcutsRight"].Controls.Add(pShortcutsRight);

			// Escape and F12 are the two keys that OnKeyDown handles.
			AddShortcutButton(pShortcutsLeft,Keys.Escape,CTranslator.Translate("WndAddRegion"+"_"+"CANCELLOWER","prekliči"));
			AddShortcutButton(pShortcutsRight,Keys.F12,CTranslator.Translate("WndAddRegion"+"_"+"SUBMITLOWER","potrdi"));

			// Both boxes hold strings, which Submit reads back from m_pValue.
			m_pTitle = new CTextBox(typeof(string));
			m_pTitle.m_bNecessary = true;
			m_pLayout["sTitle"].Controls.Add(m_pTitle);

			m_pCurrency = new CTextBox(typeof(string));
			m_pCurrency.m_bNecessary = true;
			m_pLayout["sCurrency"].Controls.Add(m_pCurrency);
		}
		catch(Exception e)
		{
			string sLog = e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

			CDebug.Debug(sLog);
			CDebug.Write(sLog);
			CDebug.SendMail("Debug report",sLog);

			CDebug.Show(sLog,CDebug.Error);
		}
	}

	protected override void Dispose(bool bDisposing)
	{
		if(bDisposing)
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

	public static CWndAddRegion Instance
	{
		get
		{
			try
			{
				if(m_pInstance == null) m_pInstance = new CWndAddRegion();
			}
			catch(Exception e)
			{
				string sLog = e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

				CDebug.Debug(sLog);
				CDebug.Write(sLog);
				CDebug.SendMail("Debug report",sLog);

				CDebug.Show(sLog,CDebug.Error);
			}

			return m_pInstance;
		}
	}

	public void OnLoad(object sender, EventArgs e)
	{
		try
		{
			// Both fields are emptied first so that nothing from the previous use of this shared
			// window remains. In add mode they stay empty.
			m_pTitle.m_pValue = null;
			m_pCurrency.m_pValue = null;

			// In edit mode the region is fetched with GetRegions narrowed by an iRegion attribute.
			// The title and currency come from the first Region element of the reply.
			if(m_iRegion != null)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetRegions"));
				pRequest["Packet"]["GetRegions"].SetAttribute("iRegion",CXml.ObjToXml(m_iRegion));
				CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession,pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;

				m_pTitle.m_pValue = CXml.XmlToObj(typeof(string),pResponse["Packet"]["Region"].Attributes["sTitle"].Value) as string;
				m_pCurrency.m_pValue = CXml.XmlToObj(typeof(string),pResponse["Packet"]["Region"].Attributes["sCurrency"].Value) as string;
			}
		}
		catch(Exception e1)
		{
			string sLog = e1.Message+"("+e1.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

			CDebug.Debug(sLog);
			CDebug.Write(sLog);
			CDebug.SendMail("Debug report",sLog);

			CDebug.Show(sLog,CDebug.Error);
		}
	}

	public void OnShown(object sender, EventArgs e)
	{
		try
		{
			// Focus goes to the title, which is also the first field that Submit checks.
			m_pTitle.Focus();
		}
		catch(Exception e1)
		{
			string sLog = e1.Message+"("+e1.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

			CDebug.Debug(sLog);
			CDebug.Write(sLog);
			CDebug.SendMail("Debug report",sLog);

			CDebug.Show(sLog,CDebug.Error);
		}
	}

	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			// The shortcut buttons reach this handler as their keys through CWindow.OnSubmit.
			switch(e.KeyCode)
			{
			case Keys.F12:
				// Submit closes the window only on success, so pressing F12 with a blank field
				// leaves it open.
				Submit();
				e.Handled = true;
			break;
			case Keys.Escape:
				// Setting DialogResult on a modal window closes it and makes ShowDialog return
				// Cancel, so the page neither reloads nor reselects.
				DialogResult = DialogResult.Cancel;
				e.Handled = true;
			break;
			}
		}
		catch(Exception e1)
		{
			string sLog = e1.Message+"("+e1.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

			CDebug.Debug(sLog);
			CDebug.Write(sLog);
			CDebug.SendMail("Debug report",sLog);

			CDebug.Show(sLog,CDebug.Error);
		}
	}

	/// <summary>
	/// Saves the region: AddRegion when m_iRegion is null, otherwise UpdateRegion with iRegion,
	/// both with sTitle and sCurrency. On success m_iRegion holds the saved region's key, so the
	/// caller can find the row, and the window closes with OK. On any failure it stays open with
	/// the entered values.
	/// </summary>
	public void Submit()
	{
		try
		{
			string sTitle = m_pTitle.m_pValue as string;
			// Example: "  North " becomes "North", while a title of only spaces trims to "" and is
			// refused. The title is checked before the currency, and focus goes to the first field
			// that fails.
			if(sTitle != null) sTitle = sTitle.Trim();
			if(sTitle == null || sTitle.Equals(""))
			{
				CDebug.Show(CTranslator.Translate("WndAddRegion"+"_"+"TITLEEMPTY","Regija ni vnešena."),CDebug.Error);
				m_pTitle.Focus();
				return;
			}

			// Currency codes are kept in upper case (EUR, USD).
			string sCurrency = m_pCurrency.m_pValue as string;
			// Trimming comes before upper-casing, so " eur " is sent as "EUR". Blank input is
			// refused in the same way as for the title.
			if(sCurrency != null) sCurrency = sCurrency.Trim().ToUpperInvariant();
			if(sCurrency == null || sCurrency.Equals(""))
			{
				CDebug.Show(CTranslator.Translate("WndAddRegion"+"_"+"CURRENCYEMPTY","Osnovna plačilna valuta ni vnešena."),CDebug.Error);
				m_pCurrency.Focus();
				return;
			}

			// The command depends only on m_iRegion. The same element name is then used to find
			// the request element when setting its attributes.
			string sCommand = (m_iRegion == null) ? "AddRegion" : "UpdateRegion";

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
			// Only an update carries the key; for an add the server supplies it.
			if(m_iRegion != null) pRequest["Packet"][sCommand].SetAttribute("iRegion",CXml.ObjToXml(m_iRegion));
			pRequest["Packet"][sCommand].SetAttribute("sTitle",CXml.ObjToXml(sTitle));
			pRequest["Packet"][sCommand].SetAttribute("sCurrency",CXml.ObjToXml(sCurrency));
			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession,pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
			// Send has already reported the failure.
			if(pResponse == null) return;

			// The reply is the stored region; in add mode it carries the key the server gave it.
			System.Xml.XmlElement pRegion = pResponse["Packet"]["Region"];
			// When the reply has no Region element or no iRegion attribute, m_iRegion keeps its
			// value. In update mode that is the edited key; in add mode it stays null, and then
			// the page's SelectRegion does nothing.
			if(pRegion != null && pRegion.GetAttribute("iRegion") != "")
			{
				m_iRegion = CXml.XmlToObj(typeof(int),pRegion.GetAttribute("iRegion")) as ValueType;
			}

			// OK closes the modal window, and the calling page then reloads its list and selects
			// the region in m_iRegion.
			DialogResult = DialogResult.OK;
		}
		catch(Exception e1)
		{
			string sLog = e1.Message+"("+e1.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

			CDebug.Debug(sLog);
			CDebug.Write(sLog);
			CDebug.SendMail("Debug report",sLog);

			CDebug.Show(sLog,CDebug.Error);
		}
	}
}
