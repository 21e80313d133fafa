/*
 * Settings page for the Relax Prestige link, backed by the attributes of the Options/RelaxPrestige
 * element. InitializePage copies the stored values into the controls with their events switched
 * off and fills the payment list from the server. Each later edit goes through OnValueChanged,
 * which writes every field back, saves the options and refreshes the screen. InitializeScreen
 * shows or hides the settings block from the enabled checkbox, and OnSubmit runs the connection
 * test against the address in the form. Only one instance is built up, shared through m_pInstance
 * and Instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

partial class CPageRelaxPrestige : CPage
{
	/// <summary>
	/// Set by the first constructor run; any later construction returns before creating controls,
	/// so callers go through Instance.
	/// </summary>
	public static CPageRelaxPrestige m_pInstance;

	/// <summary>
	/// Its state is stored as bEnabled and also decides whether InitializeScreen shows the rest of
	/// the settings.
	/// </summary>
	public CCheckBox	m_pEnabled;

	public CPanel	m_pLayout;

	public CTextBox	m_pAddress;
	public CTextBox	m_pApplication;
	public CTextBox	m_pCashierUsername;
	public CTextBox	m_pCashierPassword;
	public CTextBox	m_pCashierNumber;

	public CButton	m_pTestConnection;

	public CComboBox	m_pPayment;

	public CPageRelaxPrestige() :
	base()
	{
		try
		{
			// A second instance stops here with every control field null, so its methods would
			// throw into their catch blocks.
			if(m_pInstance != null) return;
			m_pInstance = this;

			BackColor = Color.White;

			// This title is not translated, so it is the same in every language.
			Text = "Relax Prestige";

			m_pLayout = new CPanel();
			// All settings below the checkbox sit in the single pSettingsContainer row, so
			// InitializeScreen can hide them together by toggling that one row.
			m_pLayout.Initialize("<table>"+
									"<tr height=\"22px\">"+
										"<td width=\"140px\">"+CTranslator.Translate("PageRelaxPrestige"+"_"+"4FFEE574","Vklopljen")+"</td>"+
										"<td width=\"200px\" id=\"bEnabled\"></td>"+
									"</tr>"+
									"<tr height=\"*\" id=\"pSettingsContainer\">"+
										"<td width=\"*\">"+
											"<table>"+
												"<tr height=\"22px\">"+
													"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageRelaxPrestige"+"_"+"4BD0C5FD","Naslov"))+"</td>"+
													"<td width=\"200px\" id=\"sAddress\"></td>"+
												"</tr>"+
												"<tr height=\"22px\">"+
													"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageRelaxPrestige"+"_"+"4BD0C600","Aplikacija"))+"</td>"+
													"<td width=\"200px\" id=\"pApplication\"></td>"+
												"</tr>"+
												"<tr height=\"22px\">"+
													"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageRelaxPrestige"+"_"+"4BD0C603","Uporabniško ime blag."))+"</td>"+
													"<td width=\"200px\" id=\"sCashierUsername\"></td>"+
												"</tr>"+
												"<tr height=\"22px\">"+
													"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageRelaxPrestige"+"_"+"4BD0C607","Geslo blag."))+"</td>"+
													"<td width=\"200px\" id=\"sCashierPassword\"></td>"+
												"</tr>"+
												"<tr height=\"22px\">"+
													"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageRelaxPrestige"+"_"+"4BD0C60A","Št. blagajne"))+"</td>"+
													"<td width=\"200px\" id=\"iCashierNumber\"></td>"+
												"</tr>"+
												"<tr height=\"22px\">"+
													"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageRelaxPrestige"+"_"+"4E563004","Plačilna metoda"))+"</td>"+
													"<td width=\"200px\" id=\"iPayment\"></td>"+
												"</tr>"+
												"<tr height=\"5px\">"+
													"<td width=\"*\"></td>"+
												"</tr>"+
												"<tr height=\"24px\">"+
													"<td width=\"140px\"></td>"+
													"<td width=\"100px\" id=\"pTestConnection\"></td>"+
												"</tr>"+
											"</table>"+
										"</td>"+
									"</tr>"+
								"</table>");
			Controls.Add(m_pLayout);

			// Every input feeds OnValueChanged, so each single edit saves the whole form.
			m_pEnabled = new CCheckBox();
			m_pLayout["bEnabled"].Controls.Add(m_pEnabled);
			m_pEnabled.ValueChanged += new EventHandler(OnValueChanged);

			m_pPayment = new CComboBox();
			m_pPayment.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["iPayment"].Controls.Add(m_pPayment);

			m_pAddress = new CTextBox(typeof(string));
			m_pAddress.ValueChanged += new EventHandler(OnValueChanged);
			m_pAddress.m_bCapsLock = false;
			m_pLayout["sAddress"].Controls.Add(m_pAddress);

			m_pApplication = new CTextBox(typeof(string));
			m_pApplication.m_bCapsLock = false;
			m_pLayout["pApplication"].Controls.Add(m_pApplication);
			m_pApplication.ValueChanged += new EventHandler(OnValueChanged);

			m_pCashierUsername = new CTextBox(typeof(string));
			m_pCashierUsername.ValueChanged += new EventHandler(OnValueChanged);
			m_pCashierUsername.m_bCapsLock = false;
			m_pLayout["sCashierUsername"].Controls.Add(m_pCashierUsername);

			m_pCashierPassword = new CTextBox(typeof(string));
			m_pCashierPassword.ValueChanged += new EventHandler(OnValueChanged);
			m_pCashierPassword.m_bCapsLock = false;
			m_pLayout["sCashierPassword"].Controls.Add(m_pCashierPassword);

			// Typed as int, so the stored cashier number is an int or null, never free text.
			m_pCashierNumber = new CTextBox(typeof(int));
			m_pCashierNumber.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["iCashierNumber"].Controls.Add(m_pCashierNumber);

			m_pTestConnection = new CButton();
			m_pTestConnection.Text = CTranslator.Translate("PageRelaxPrestige"+"_"+"4C6D19C1","Test povezave");
			// The test button is routed through OnSubmit rather than a handler of its own.
			m_pTestConnection.Submit += new EventHandler(OnSubmit);
			m_pLayout["pTestConnection"].Controls.Add(m_pTestConnection);
		}
		catch(Exception e)
		{
			// The exception is logged, mailed and shown but swallowed, so the caller still gets an
			// object whose later controls may be null.
			string sLog = e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

			CDebug.Debug(sLog);
			CDebug.Write(sLog);
			CDebug.SendMail("Debug report",sLog);

			CDebug.Show(sLog,CDebug.Error);
		}
	}

	/// <summary>
	/// The stored settings (Options/RelaxPrestige) in the controls; the payment methods are the
	/// service's Relax Prestige ones (iType 11).
	/// </summary>
	public override void InitializePage()
	{
		try
		{
			System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["RelaxPrestige"];
			// Each assignment is wrapped in disabled events. Otherwise setting the checkbox first
			// would fire OnValueChanged while the address box is still empty, and that empty
			// address would be written over the stored one and saved.
			m_pEnabled.m_bEventsDisabled = true;
			// Only a boxed true checks the box; null or any other result leaves it unchecked.
			m_pEnabled.Checked = CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bEnabled")) as bool? == true;
			m_pEnabled.m_bEventsDisabled = false;
			m_pAddress.m_bEventsDisabled = true;
			m_pAddress.m_pValue = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sAddress")) as string;
			m_pAddress.m_bEventsDisabled = false;
			m_pApplication.m_bEventsDisabled = true;
			m_pApplication.m_pValue = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sApplication")) as string;
			m_pApplication.m_bEventsDisabled = false;
			m_pCashierUsername.m_bEventsDisabled = true;
			m_pCashierUsername.m_pValue = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sCashierUsername")) as string;
			m_pCashierUsername.m_bEventsDisabled = false;
			m_pCashierPassword.m_bEventsDisabled = true;
			m_pCashierPassword.m_pValue = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sCashierPassword")) as string;
			m_pCashierPassword.m_bEventsDisabled = false;
			m_pCashierNumber.m_bEventsDisabled = true;
			// The cashier number is converted as int, matching the int-typed text box, so it is a
			// boxed int or whatever XmlToObj gives for a missing attribute.
			m_pCashierNumber.m_pValue = CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iCashierNumber"));
			m_pCashierNumber.m_bEventsDisabled = false;

			// Events stay off through clearing, refilling and selecting, so rebuilding the list
			// never triggers a save of iPayment.
			m_pPayment.m_bEventsDisabled = true;
			m_pPayment.Items.Clear();
			// The first entry carries a null value, giving a way to leave the payment method
			// unset; it stays even when the server returns nothing.
			m_pPayment.Items.Add(new CComboBoxItem(null, ""));
			CCommunicationDocument pRequest = new CCommunicationDocument();
			((System.Xml.XmlElement)pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPayments"))).SetAttribute("iType", CXml.ObjToXml(CCommon.PAYMENT_RELAXPRESTIGE));
			CCommunicationDocument pPayments = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// A failed request leaves only the blank entry, and the stored iPayment is still
			// assigned below.
			if (pPayments != null)
			{
				foreach (System.Xml.XmlNode pNode in pPayments["Packet"].SelectNodes("Payment"))
				{
					System.Xml.XmlElement pPayment = (System.Xml.XmlElement)pNode;
					// Each item pairs the payment's iPayment, converted to int, with its sTitle as
					// the visible text.
					m_pPayment.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pPayment.GetAttribute("iPayment")), pPayment.GetAttribute("sTitle")));
				}
			}
			// Assigned only after the list is filled, so the stored value can be matched against
			// the loaded items.
			m_pPayment.m_pValue = CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iPayment"));
			m_pPayment.m_bEventsDisabled = false;
			// Runs last, once m_pEnabled holds the stored state, so the visibility matches the
			// loaded settings.
			InitializeScreen();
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
	/// The settings show only while Relax Prestige is on.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			m_pLayout["pSettingsContainer"].m_bVisible = m_pEnabled.Checked;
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
	/// Test povezave: Relax Prestige must answer a request at the address; an answer with an error
	/// code is reported with its message.
	/// </summary>
	public void OnSubmit(object sender, EventArgs e)
	{
		try
		{
			// Only the test button is routed here; any other sender does nothing.
			if(sender == m_pTestConnection)
			{
				System.Xml.XmlDocument pDocument = CRelaxPrestige.CreateDocument();
				// The address is taken from the text box as it stands, not re-read from the
				// options.
				System.Xml.XmlDocument pResult = CRelaxPrestige.Send(m_pAddress.m_pValue as string, pDocument);
				// No reply at all, or a reply without a Relax_Prestige root element, counts as a
				// connection failure.
				if(pResult == null || pResult["Relax_Prestige"] == null)
				{
					CDebug.Show(CTranslator.Translate("PageRelaxPrestige"+"_"+"CONNECTIONERROR","Napaka pri povezavi na Relax Prestige servis."), CDebug.Error);
					return;
				}
				System.Xml.XmlElement pAnswer = pResult["Relax_Prestige"];
				// If iErrorCode does not convert to an int, the ?? makes it Successful. So a reply
				// with no error code passes, and only an explicit code other than Successful is
				// reported.
				if(((CXml.XmlToObj(typeof(int), pAnswer.GetAttribute("iErrorCode")) as int?) ?? (int)CRelaxPrestige.Error.Successful) != (int)CRelaxPrestige.Error.Successful)
				{
					// The service's own sErrorMessage is appended after the translated label, so
					// the user sees why the service refused.
					CDebug.Show(CTranslator.Translate("PageRelaxPrestige"+"_"+"CONNECTIONERROR","Napaka pri povezavi na Relax Prestige servis.")+"\r\n\r\n"+CTranslator.Translate("PageRelaxPrestige"+"_"+"ERRORDESCRIPTION","Opis napake")+": "+pAnswer.GetAttribute("sErrorMessage"), CDebug.Error);
					return;
				}
				// Reached only when the reply has the expected root and no failing error code.
				CDebug.Show(CTranslator.Translate("PageRelaxPrestige"+"_"+"TESTOK","Test povezave je uspel."), CDebug.Notice);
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

	/// <summary>
	/// Builds the page on first access. Any exception is logged and shown, and the getter returns
	/// whatever m_pInstance holds after the attempt.
	/// </summary>
	public static CPageRelaxPrestige Instance
	{
		get
		{
			try
			{
				if(m_pInstance == null) m_pInstance = new CPageRelaxPrestige();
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

	public void OnValueChanged(object sender, EventArgs e)
	{
		try
		{
			// Only the seven controls wired above trigger a save; any other sender is ignored.
			if(sender == m_pEnabled || sender == m_pAddress || sender == m_pApplication || sender == m_pCashierUsername || sender == m_pCashierPassword || sender == m_pCashierNumber || sender == m_pPayment)
			{
				// The RelaxPrestige element must already exist under Options. If it is missing,
				// the indexer returns null and the next line throws into the catch, so nothing is
				// saved.
				System.Xml.XmlElement e1 = COptions.m_pOptions["Options"]["RelaxPrestige"];
				// All seven attributes are rewritten on every change, not just the one that
				// changed, so the stored element always matches the whole form.
				e1.SetAttribute("bEnabled",CXml.ObjToXml(m_pEnabled.Checked));
				// ObjToXml turns each control value into attribute text; the same attributes are
				// read back by InitializePage with the matching types.
				e1.SetAttribute("sAddress",CXml.ObjToXml(m_pAddress.m_pValue));
				e1.SetAttribute("sApplication",CXml.ObjToXml(m_pApplication.m_pValue));
				e1.SetAttribute("sCashierUsername",CXml.ObjToXml(m_pCashierUsername.m_pValue));
				e1.SetAttribute("sCashierPassword",CXml.ObjToXml(m_pCashierPassword.m_pValue));
				e1.SetAttribute("iCashierNumber",CXml.ObjToXml(m_pCashierNumber.m_pValue));
				e1.SetAttribute("iPayment",CXml.ObjToXml(m_pPayment.m_pValue));
				// Written to disk on each change, so the settings survive without an explicit save
				// step.
				COptions.SaveOptions();

				// Called after saving, so the screen is rebuilt from the options just written.
				InitializeScreen();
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

	public void OnSelectionChanged(object sender, EventArgs e)
	{
		try
		{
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
