/*
 * Runs the reception settings page for two connections, Ros and HisUnikum; each is a checkbox
 * followed by a block of settings shown only while the box is ticked. InitializePage fills both
 * payment lists from the server's GetPayments reply, keeps the stored ODBC driver selectable, and
 * loads every value from Options/Reception while the controls' events are off. After that,
 * OnValueChanged writes the whole group of the control that changed back into the options and
 * saves them. The test buttons go through OnSubmit, which asks for a room and opens the reception
 * window in test mode for the chosen connection. One page object is kept in m_pInstance and
 * returned by Instance.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

partial class CPageReceptions : CPage
{
	/// <summary>
	/// Set by the constructor; Instance creates the page on first use.
	/// </summary>
	public static CPageReceptions	m_pInstance;
	public CPanel					m_pLayout;
	public CCheckBox				m_pHisUnikum;
	/// <summary>
	/// Payment combos hold the iPayment values from the server reply, after a first empty item with
	/// a null value.
	/// </summary>
	public CComboBox				m_pHisUnikumPayment;
	public CTextBox					m_pHisUnikumCostCenter;
	/// <summary>
	/// Lists installed ODBC driver names, sorted, after a first item with a null value.
	/// </summary>
	public CComboBox				m_pHisUnikumDriver;
	public CTextBox					m_pHisUnikumAddress;
	public CTextBox					m_pHisUnikumUsername;
	public CTextBox					m_pHisUnikumPassword;
	public CTextBox					m_pHisUnikumDatabase;
	public CButton					m_pHisUnikumTest;
	public CCheckBox				m_pRos;
	public CTextBox					m_pRosCostCenter;
	public CTextBox					m_pRosWhoisFile;
	public CTextBox					m_pRosInRoomFile;
	public CTextBox					m_pRosSubmitFile;
	public CTextBox					m_pRosSubmitedFile;
	public CComboBox				m_pRosPayment;
	public CButton					m_pRosTest;

	public static CPageReceptions Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
				{
					// The constructor stores the object in m_pInstance itself.
					m_pInstance = new CPageReceptions();
				}
			}
			catch(Exception ex)
			{
				string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	/// <summary>
	/// Constructor
	/// </summary>
	public CPageReceptions()
	{
		// Set to true on every path, a reported failure included, so the finally disposes only
		// when the catch block itself throws.
		bool b = false;
		try
		{
			// A second construction builds nothing and returns, and m_pInstance stays the first
			// page.
			if (m_pInstance != null)
			{
				b = true;
				
				return ;
			}

			m_pInstance = this;
			
			this.BackColor = Color.White;
			this.Text = CTranslator.Translate("PageReceptions_4EBD2A9D", "Recepcija");
			
			m_pLayout = new CPanel();
			// Each settings block is a row, pRosSettings or pHisUnikumSettings, hidden at first
			// and switched from its checkbox by InitializePage and OnValueChanged. The cell ids
			// are the keys used below to place the controls.
			m_pLayout.Initialize(
				"<table>"+
					"<tr height=\"*\">"+
						"<td width=\"*\">"+
							"<table>"+
								"<tr height=\"22px\">"+
									"<td width=\"*\" id=\"pRos\"></td>"+
								"</tr>"+
								"<tr height=\"180px\" id=\"pRosSettings\" style=\"display: none\">"+
									"<td width=\"*\" style=\"padding-left: 20px\">"+
										"<table>"+
											"<tr height=\"22px\">"+
												"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageReceptions_4EBD32CA", "Stroškovno mesto"))+"</td>"+
												"<td width=\"60px\" id=\"pRosCostCenter\"></td>"+
											"</tr>"+
											"<tr height=\"22px\">"+
												"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageReceptions_4EBD32CD", "KDOJE datoteka"))+"</td>"+
												"<td width=\"200px\" id=\"pRosWhoisFile\"></td>"+
											"</tr>"+
											"<tr height=\"22px\">"+
												"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageReceptions_4EBD32D0", "VSOBI datoteka"))+"</td>"+
												"<td width=\"200px\" id=\"pRosInRoomFile\"></td>"+
											"</tr>"+
											"<tr height=\"22px\">"+
												"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageReceptions_4EBD32D4", "VPISI datoteka"))+"</td>"+
												"<td width=\"200px\" id=\"pRosSubmitFile\"></td>"+
											"</tr>"+
											"<tr height=\"22px\">"+
												"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageReceptions_4EBD32D8", "VPISOK datoteka"))+"</td>"+
												"<td width=\"200px\" id=\"pRosSubmitedFile\"></td>"+
											"</tr>"+
											"<tr height=\"23px\">"+
												"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageReceptions_4EBD3618", "Vrsta plačila"))+"</td>"+
												"<td width=\"200px\" id=\"pRosPayment\"></td>"+
											"</tr>"+
											"<tr height=\"23px\">"+
												"<td width=\"140px\"></td>"+
												"<td width=\"60px\" id=\"pRosTest\"></td>"+
											"</tr>"+
										"</table>"+
									"</td>"+
								"</tr>"+
								"<tr height=\"22px\">"+
									"<td width=\"*\" id=\"pHisUnikum\"></td>"+
								"</tr>"+
								"<tr height=\"180px\" id=\"pHisUnikumSettings\" style=\"display: none\">"+
									"<td width=\"*\" style=\"padding-left: 20px\">"+
										"<table>"+
											"<tr height=\"22px\">"+
												"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageReceptions_4EBD32CA", "Stroškovno mesto"))+"</td>"+
												"<td width=\"60px\" id=\"pHisUnikumCostCenter\"></td>"+
											"</tr>"+
											"<tr height=\"23px\">"+
												"<td width=\"140px\">"+"ODBC driver za SQL"+"</td>"+
												"<td width=\"200px\" id=\"pHisUnikumDriver\"></td>"+
											"</tr>"+
											"<tr height=\"22px\">"+
												"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageReceptions_4EC22AD0", "Naslov SQL strežnika"))+"</td>"+
												"<td width=\"200px\" id=\"pHisUnikumAddress\"></td>"+
											"</tr>"+
											"<tr height=\"22px\">"+
												"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageReceptions_4EC22ACC", "Uporabniško ime"))+"</td>"+
												"<td width=\"200px\" id=\"pHisUnikumUsername\"></td>"+
											"</tr>"+
											"<tr height=\"22px\">"+
												"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageReceptions_4EC22AC8", "Geslo"))+"</td>"+
												"<td width=\"200px\" id=\"pHisUnikumPassword\"></td>"+
											"</tr>"+
											"<tr height=\"22px\">"+
												"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageReceptions_4EC22AC6", "Ime baze"))+"</td>"+
												"<td width=\"200px\" id=\"pHisUnikumDatabase\"></td>"+
											"</tr>"+
											"<tr height=\"23px\">"+
												"<td width=\"140px\">"+CXml.Escape(CTranslator.Translate("PageReceptions_4EBD3618", "Vrsta plačila"))+"</td>"+
												"<td width=\"200px\" id=\"pHisUnikumPayment\"></td>"+
											"</tr>"+
											"<tr height=\"23px\">"+
												"<td width=\"140px\"></td>"+
												"<td width=\"60px\" id=\"pHisUnikumTest\"></td>"+
											"</tr>"+
										"</table>"+
									"</td>"+
								"</tr>"+
							"</table>"+
						"</td>"+
					"</tr>"+
				"</table>"
			);
			
			this.Controls.Add(m_pLayout);

			//##################
			// Ros
			//##################

			m_pRos = new CCheckBox();
			m_pRos.Text = CTranslator.Translate("PageReceptions_4EBD2B16", "Povezava na ROS");
			m_pLayout["pRos"].Controls.Add(m_pRos);
			// All controls share OnValueChanged, which tells the two groups apart by sender.
			m_pRos.ValueChanged += new EventHandler(OnValueChanged);

			m_pRosCostCenter = new CTextBox(typeof(string));
			m_pRosCostCenter.m_bCapsLock = false;
			m_pLayout["pRosCostCenter"].Controls.Add(m_pRosCostCenter);
			m_pRosCostCenter.ValueChanged += new EventHandler(OnValueChanged);

			m_pRosWhoisFile = new CTextBox(typeof(string));
			m_pRosWhoisFile.m_bCapsLock = false;
			m_pLayout["pRosWhoisFile"].Controls.Add(m_pRosWhoisFile);
			m_pRosWhoisFile.ValueChanged += new EventHandler(OnValueChanged);

			m_pRosInRoomFile = new CTextBox(typeof(string));
			m_pRosInRoomFile.m_bCapsLock = false;
			m_pLayout["pRosInRoomFile"].Controls.Add(m_pRosInRoomFile);
			m_pRosInRoomFile.ValueChanged += new EventHandler(OnValueChanged);

			m_pRosSubmitFile = new CTextBox(typeof(string));
			m_pRosSubmitFile.m_bCapsLock = false;
			m_pLayout["pRosSubmitFile"].Controls.Add(m_pRosSubmitFile);
			m_pRosSubmitFile.ValueChanged += new EventHandler(OnValueChanged);

			m_pRosSubmitedFile = new CTextBox(typeof(string));
			m_pRosSubmitedFile.m_bCapsLock = false;
			m_pLayout["pRosSubmitedFile"].Controls.Add(m_pRosSubmitedFile);
			m_pRosSubmitedFile.ValueChanged += new EventHandler(OnValueChanged);

			// Left empty here; InitializePage fills it from the server.
			m_pRosPayment = new CComboBox();
			m_pLayout["pRosPayment"].Controls.Add(m_pRosPayment);
			m_pRosPayment.ValueChanged += new EventHandler(OnValueChanged);

			m_pRosTest = new CButton();
			m_pRosTest.Text = CTranslator.Translate("PageReceptions_4FF6E4DC", "Test");
			m_pRosTest.Submit += new EventHandler(OnSubmit);
			m_pLayout["pRosTest"].Controls.Add(m_pRosTest);

			//##################
			// HisUnikum
			//##################
			
			m_pHisUnikum = new CCheckBox();
			m_pHisUnikum.Text = CTranslator.Translate("PageReceptions_4F9013AE", "Povezava na His Unikum");
			m_pLayout["pHisUnikum"].Controls.Add(m_pHisUnikum);
			m_pHisUnikum.ValueChanged += new EventHandler(OnValueChanged);

			m_pHisUnikumCostCenter = new CTextBox(typeof(string));
			m_pHisUnikumCostCenter.m_bCapsLock = false;
			m_pLayout["pHisUnikumCostCenter"].Controls.Add(m_pHisUnikumCostCenter);
			m_pHisUnikumCostCenter.ValueChanged += new EventHandler(OnValueChanged);

			m_pHisUnikumPayment = new CComboBox();
			m_pLayout["pHisUnikumPayment"].Controls.Add(m_pHisUnikumPayment);
			m_pHisUnikumPayment.ValueChanged += new EventHandler(OnValueChanged);

			m_pHisUnikumDriver = new CComboBox();
			{
				// Driver names come from CPageGisPrestige.GetOdbcDrivers, and each is used as both
				// value and caption.
				string[] sItems = CPageGisPrestige.GetOdbcDrivers().ToArray();

				for (int i = 0; i < sItems.Length; i++)
				{
					string sItem = sItems[i];
					
					m_pHisUnikumDriver.Items.Add(new CComboBoxItem(sItem, sItem));
				}

				// Turning Sorted on and then off sorts the drivers once and leaves the list
				// unsorted, so the item inserted next stays at index 0.
				m_pHisUnikumDriver.Sorted = true;
				m_pHisUnikumDriver.Sorted = false;

				// The first item has a null value, is selected by default and asks for a driver.
				m_pHisUnikumDriver.Items.Insert(0, new CComboBoxItem(null, CTranslator.Translate("PageReceptions_4EC2248D", "Izberite ODBC driver")));
				m_pHisUnikumDriver.SelectedIndex = 0;
			}

			m_pHisUnikumDriver.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["pHisUnikumDriver"].Controls.Add(m_pHisUnikumDriver);

			m_pHisUnikumAddress = new CTextBox(typeof(string));
			m_pHisUnikumAddress.ValueChanged += new EventHandler(OnValueChanged);
			m_pHisUnikumAddress.m_bCapsLock = false;
			m_pLayout["pHisUnikumAddress"].Controls.Add(m_pHisUnikumAddress);

			m_pHisUnikumUsername = new CTextBox(typeof(string));
			m_pHisUnikumUsername.ValueChanged += new EventHandler(OnValueChanged);
			m_pHisUnikumUsername.m_bCapsLock = false;
			m_pLayout["pHisUnikumUsername"].Controls.Add(m_pHisUnikumUsername);

			m_pHisUnikumPassword = new CTextBox(typeof(string));
			m_pHisUnikumPassword.ValueChanged += new EventHandler(OnValueChanged);
			m_pHisUnikumPassword.m_bCapsLock = false;
			m_pLayout["pHisUnikumPassword"].Controls.Add(m_pHisUnikumPassword);

			m_pHisUnikumDatabase = new CTextBox(typeof(string));
			m_pHisUnikumDatabase.ValueChanged += new EventHandler(OnValueChanged);
			m_pHisUnikumDatabase.m_bCapsLock = false;
			m_pLayout["pHisUnikumDatabase"].Controls.Add(m_pHisUnikumDatabase);

			m_pHisUnikumTest = new CButton();
			m_pHisUnikumTest.Text = CTranslator.Translate("PageReceptions_4FF6E4DB", "Test");
			m_pHisUnikumTest.Submit += new EventHandler(OnSubmit);
			m_pLayout["pHisUnikumTest"].Controls.Add(m_pHisUnikumTest);
			
			b = true;
		}
		catch(Exception ex)
		{
			// Reported the same way as in every handler of this class: the message, its stack
			// trace and the current stack trace go to CDebug.Debug, Write, SendMail and Show.
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
			
			b = true;
		}
		finally
		{
			if (!b)
			{
				base.Dispose(true);
			}
		}
	}

	/// <summary>
	/// The reception settings as saved in WellaRix.xml: Options/Reception/Ros and
	/// Options/Reception/HisUnikum; the payment lists offer the payment methods of type
	/// "Plačilo na recepcijo" (12).
	/// </summary>
	public override void InitializePage()
	{
		try
		{
			// The base setup runs first.
			base.InitializePage();

			// Both elements have to exist in the options; if one is missing, the first
			// GetAttribute on it throws and the handler reports it.
			System.Xml.XmlElement pRos = COptions.m_pOptions["Options"]["Reception"]["Ros"];
			System.Xml.XmlElement pHisUnikum = COptions.m_pOptions["Options"]["Reception"]["HisUnikum"];

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPayments"));
			// Asks the server for the payment methods of type CCommon.PAYMENT_RECEPTION.
			pRequest["Packet"]["GetPayments"].SetAttribute("iType", CXml.ObjToXml(CCommon.PAYMENT_RECEPTION));
			// A reply that is not a CCommunicationDocument becomes null, which leaves only the
			// empty payment item in both lists.
			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

			// Events stay off while the lists and values are refilled. Otherwise clearing a
			// payment list or loading one field would run OnValueChanged and save the group while
			// other fields are still unloaded.
			m_pRos.m_bEventsDisabled = true;
			m_pRosCostCenter.m_bEventsDisabled = true;
			m_pRosWhoisFile.m_bEventsDisabled = true;
			m_pRosInRoomFile.m_bEventsDisabled = true;
			m_pRosSubmitFile.m_bEventsDisabled = true;
			m_pRosSubmitedFile.m_bEventsDisabled = true;
			m_pRosPayment.m_bEventsDisabled = true;
			m_pHisUnikum.m_bEventsDisabled = true;
			m_pHisUnikumCostCenter.m_bEventsDisabled = true;
			m_pHisUnikumPayment.m_bEventsDisabled = true;
			m_pHisUnikumDriver.m_bEventsDisabled = true;
			m_pHisUnikumAddress.m_bEventsDisabled = true;
			m_pHisUnikumUsername.m_bEventsDisabled = true;
			m_pHisUnikumPassword.m_bEventsDisabled = true;
			m_pHisUnikumDatabase.m_bEventsDisabled = true;

			m_pRosPayment.Items.Clear();
			m_pHisUnikumPayment.Items.Clear();
			// The empty item with a null value lets a payment be left unset.
			m_pRosPayment.Items.Add(new CComboBoxItem(null, ""));
			m_pHisUnikumPayment.Items.Add(new CComboBoxItem(null, ""));
			if (pReply != null)
			{
				foreach (System.Xml.XmlNode pPayment in pReply.SelectNodes("Packet/Payment"))
				{
					// iPayment is kept as the object XmlToObj returns, the same form in which the
					// stored iPayment is read below, so the selection can match.
					object iPayment = CXml.XmlToObj(typeof(int), ((System.Xml.XmlElement)pPayment).GetAttribute("iPayment"));
					string sTitle = ((System.Xml.XmlElement)pPayment).GetAttribute("sTitle");
					m_pRosPayment.Items.Add(new CComboBoxItem(iPayment, sTitle));
					m_pHisUnikumPayment.Items.Add(new CComboBoxItem(iPayment, sTitle));
				}
			}

			// The driver stored is kept in the list even when it is not among the installed ones.
			string sDriver = CXml.XmlToObj(typeof(string), pHisUnikum.GetAttribute("sDbDriver")) as string;
			bool bListed = false;
			foreach (CComboBoxItem pItem in m_pHisUnikumDriver.Items)
			{
				// The first item's null value never matches, and a null stored driver matches
				// nothing.
				if (sDriver != null && sDriver.Equals(pItem.m_pValue))
				{
					bListed = true;
				}
			}
			// A stored driver that is no longer installed is added at the end, so it can still be
			// shown and saving does not lose it; an empty or missing value adds nothing.
			if (!(sDriver == null || sDriver.Equals("")) && !bListed)
			{
				m_pHisUnikumDriver.Items.Add(new CComboBoxItem(sDriver, sDriver));
			}

			object bRos = CXml.XmlToObj(typeof(bool), pRos.GetAttribute("bEnabled"));
			// Ticked only when bEnabled parses to a bool that is true; a missing or unreadable
			// value means off.
			m_pRos.Checked = bRos is bool && (bool)bRos;
			m_pRosCostCenter.m_pValue = CXml.XmlToObj(typeof(string), pRos.GetAttribute("sCostCenter"));
			m_pRosWhoisFile.m_pValue = CXml.XmlToObj(typeof(string), pRos.GetAttribute("sWhoisFile"));
			m_pRosInRoomFile.m_pValue = CXml.XmlToObj(typeof(string), pRos.GetAttribute("sInRoomFile"));
			m_pRosSubmitFile.m_pValue = CXml.XmlToObj(typeof(string), pRos.GetAttribute("sSubmitFile"));
			m_pRosSubmitedFile.m_pValue = CXml.XmlToObj(typeof(string), pRos.GetAttribute("sSubmitedFile"));
			m_pRosPayment.m_pValue = CXml.XmlToObj(typeof(int), pRos.GetAttribute("iPayment"));

			object bHisUnikum = CXml.XmlToObj(typeof(bool), pHisUnikum.GetAttribute("bEnabled"));
			m_pHisUnikum.Checked = bHisUnikum is bool && (bool)bHisUnikum;
			m_pHisUnikumCostCenter.m_pValue = CXml.XmlToObj(typeof(string), pHisUnikum.GetAttribute("sCostCenter"));
			m_pHisUnikumPayment.m_pValue = CXml.XmlToObj(typeof(int), pHisUnikum.GetAttribute("iPayment"));
			// Set after the list is complete, so a stored driver added above can be selected.
			m_pHisUnikumDriver.m_pValue = sDriver;
			m_pHisUnikumAddress.m_pValue = CXml.XmlToObj(typeof(string), pHisUnikum.GetAttribute("sDbAddress"));
			m_pHisUnikumUsername.m_pValue = CXml.XmlToObj(typeof(string), pHisUnikum.GetAttribute("sDbUsername"));
			m_pHisUnikumPassword.m_pValue = CXml.XmlToObj(typeof(string), pHisUnikum.GetAttribute("sDbPassword"));
			m_pHisUnikumDatabase.m_pValue = CXml.XmlToObj(typeof(string), pHisUnikum.GetAttribute("sDbDatabase"));

			// Events come back on only after every value is loaded.
			m_pRos.m_bEventsDisabled = false;
			m_pRosCostCenter.m_bEventsDisabled = false;
			m_pRosWhoisFile.m_bEventsDisabled = false;
			m_pRosInRoomFile.m_bEventsDisabled = false;
			m_pRosSubmitFile.m_bEventsDisabled = false;
			m_pRosSubmitedFile.m_bEventsDisabled = false;
			m_pRosPayment.m_bEventsDisabled = false;
			m_pHisUnikum.m_bEventsDisabled = false;
			m_pHisUnikumCostCenter.m_bEventsDisabled = false;
			m_pHisUnikumPayment.m_bEventsDisabled = false;
			m_pHisUnikumDriver.m_bEventsDisabled = false;
			m_pHisUnikumAddress.m_bEventsDisabled = false;
			m_pHisUnikumUsername.m_bEventsDisabled = false;
			m_pHisUnikumPassword.m_bEventsDisabled = false;
			m_pHisUnikumDatabase.m_bEventsDisabled = false;

			// Block visibility follows the loaded checkboxes, as it does in OnValueChanged for
			// later changes.
			m_pLayout["pRosSettings"].m_bVisible = m_pRos.Checked;
			m_pLayout["pHisUnikumSettings"].m_bVisible = m_pHisUnikum.Checked;
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Every change is saved in WellaRix.xml at once; a ticked connection shows its settings.
	/// </summary>
	public void OnValueChanged(object sender, EventArgs e)
	{
		try
		{
			System.Xml.XmlElement pRos = COptions.m_pOptions["Options"]["Reception"]["Ros"];
			System.Xml.XmlElement pHisUnikum = COptions.m_pOptions["Options"]["Reception"]["HisUnikum"];

			// Any Ros control writes the whole Ros group, so each attribute holds the current
			// value of its control.
			if (sender == m_pRos || sender == m_pRosCostCenter || sender == m_pRosWhoisFile || sender == m_pRosInRoomFile || sender == m_pRosSubmitFile || sender == m_pRosSubmitedFile || sender == m_pRosPayment)
			{
				pRos.SetAttribute("bEnabled", CXml.ObjToXml(m_pRos.Checked));
				pRos.SetAttribute("sCostCenter", CXml.ObjToXml(m_pRosCostCenter.m_pValue));
				pRos.SetAttribute("sWhoisFile", CXml.ObjToXml(m_pRosWhoisFile.m_pValue));
				pRos.SetAttribute("sInRoomFile", CXml.ObjToXml(m_pRosInRoomFile.m_pValue));
				pRos.SetAttribute("sSubmitFile", CXml.ObjToXml(m_pRosSubmitFile.m_pValue));
				pRos.SetAttribute("sSubmitedFile", CXml.ObjToXml(m_pRosSubmitedFile.m_pValue));
				// An empty payment item, with its null value, is saved through CXml.ObjToXml as
				// well.
				pRos.SetAttribute("iPayment", CXml.ObjToXml(m_pRosPayment.m_pValue));
				COptions.SaveOptions();
			}

			// HisUnikum works the same way; the password is written through CXml.ObjToXml along
			// with the other fields.
			if (sender == m_pHisUnikum || sender == m_pHisUnikumCostCenter || sender == m_pHisUnikumPayment || sender == m_pHisUnikumDriver || sender == m_pHisUnikumAddress || sender == m_pHisUnikumUsername || sender == m_pHisUnikumPassword || sender == m_pHisUnikumDatabase)
			{
				pHisUnikum.SetAttribute("bEnabled", CXml.ObjToXml(m_pHisUnikum.Checked));
				pHisUnikum.SetAttribute("sCostCenter", CXml.ObjToXml(m_pHisUnikumCostCenter.m_pValue));
				pHisUnikum.SetAttribute("iPayment", CXml.ObjToXml(m_pHisUnikumPayment.m_pValue));
				pHisUnikum.SetAttribute("sDbDriver", CXml.ObjToXml(m_pHisUnikumDriver.m_pValue));
				pHisUnikum.SetAttribute("sDbAddress", CXml.ObjToXml(m_pHisUnikumAddress.m_pValue));
				pHisUnikum.SetAttribute("sDbUsername", CXml.ObjToXml(m_pHisUnikumUsername.m_pValue));
				pHisUnikum.SetAttribute("sDbPassword", CXml.ObjToXml(m_pHisUnikumPassword.m_pValue));
				pHisUnikum.SetAttribute("sDbDatabase", CXml.ObjToXml(m_pHisUnikumDatabase.m_pValue));
				COptions.SaveOptions();
			}

			// Runs for every sender, so ticking either box shows or hides its block at once.
			m_pLayout["pRosSettings"].m_bVisible = m_pRos.Checked;
			m_pLayout["pHisUnikumSettings"].m_bVisible = m_pHisUnikum.Checked;
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// "Test" asks for a room and opens the reception window on the saved settings in test mode
	/// (m_bTest): the guests of the room are listed, nothing is charged.
	/// </summary>
	public override void OnSubmit(object sender, EventArgs e)
	{
		try
		{
			// Both test buttons share this path; only the reception type differs.
			if (sender == m_pRosTest || sender == m_pHisUnikumTest)
			{
				// The input window is shared, so its defaults are reset before this prompt's
				// settings are applied.
				CWndInput.Instance.SetDefaults();
				CWndInput.Instance.m_bEnterSubmit = true;
				CWndInput.Instance.m_pType = typeof(string);
				CWndInput.Instance.m_bMultiLine = false;
				CWndInput.Instance.m_sDescription = CTranslator.Translate("PageReceptions_ROOM", "Soba");
				// Cancelling the room prompt also skips base.OnSubmit.
				if (CWndInput.Instance.ShowDialog() != DialogResult.OK)
				{
					return;
				}

				CWndReception pReception = CWndReception.Instance;
				// CCommon.RECEPTION_ROS for the Ros button, otherwise CCommon.RECEPTION_HISUNIKUM.
				pReception.m_iType = sender == m_pRosTest ? CCommon.RECEPTION_ROS : CCommon.RECEPTION_HISUNIKUM;
				// The room as typed, as a string.
				pReception.m_sInput = CWndInput.Instance.m_pValue as string;
				// Total zero and no cashier page, so the window runs with nothing taken from a
				// sale.
				pReception.m_iTotal = 0;
				pReception.m_pPageCashier = null;
				pReception.m_bTest = true;
				pReception.ShowDialog();
			}

			base.OnSubmit(sender, e);
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	void Destroy()
	{
		try
		{
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	
	public void OnSelectionChanged(object sender, EventArgs e)
	{
		try
		{
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	
	protected override void Dispose(bool bDisposing)
	{
		// Destroy runs only on an explicit dispose, and base.Dispose(true) runs even if Destroy
		// throws.
		if (bDisposing)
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
			// On the finalizer path only the base cleanup runs.
			base.Dispose(false);
		}
	}
}
