/*
 * Builds and runs the e-documents settings page, and keeps the Options/DocBox XML element in step
 * with what the user edits. The constructor lays the page out from table markup and places each
 * control into the cell whose id matches. InitializePage fetches the companies from the server,
 * fills the certificate list and loads the saved values with control events switched off, then
 * calls InitializeScreen to show or hide the sections. From then on, OnValueChanged writes every
 * field back and saves the options after each edit. OnSubmit fills the credentials from the
 * licence settings, or a folder path from a folder dialog.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using Microsoft.Win32;


internal partial class CPageDocBoxSettings : CPage
{
	/// <summary>
	/// Holds the first page constructed. The constructor sets it, not the Instance getter, so any
	/// page created with new registers itself if none exists yet.
	/// </summary>
	public static CPageDocBoxSettings m_pInstance;

	/// <summary>
	/// Creates the page on first use and returns the same object afterwards. If creation throws,
	/// the error is reported and whatever m_pInstance holds is returned, which can be null.
	/// </summary>
	public static CPageDocBoxSettings Instance
    {
        get
        {
            try
            {
                if(m_pInstance != null) return m_pInstance;

                m_pInstance = new CPageDocBoxSettings();
            }
            catch(Exception eE)
            {
                // The report joins the exception message, its stack trace and the current stack.
                // The same text goes to the debug log, the written log and a mailed report, and is
                // then shown as an error.
                string sMessage = eE.Message + "(" + eE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
            }
            return m_pInstance; 
        }
    }

	/// <summary>
	/// The table panel. Its string indexer returns the cell or row with that id, both for adding
	/// controls and for switching visibility.
	/// </summary>
	public CPanel m_pLayout;

	public CCheckBox m_pEnabled;
	public CTextBox m_pUsername;
	public CTextBox m_pPassword;
	public CComboBox m_pCertificate;
	/// <summary>
	/// The server's reply to GetCompanies. InitializeScreen passes it to CCommon.HaveModule. It
	/// stays null until InitializePage has run, and it is also null when the reply is not a
	/// CCommunicationDocument.
	/// </summary>
	public CCommunicationDocument m_pRCompanies;
	
	public CButton m_pImportFromLicense;

	/// <summary>
	/// The folder text boxes are disabled, so their values are set only by the "..." buttons next
	/// to them.
	/// </summary>
	public CTextBox m_pHalcomFileFolder;
	public CButton m_pHalcomFileFolderSearch;

	public CTextBox m_pPanteonFileFolder;
	public CButton m_pPanteonFileFolderSearch;

	public CTextBox m_pPanteonRacFileFolder;
	public CButton m_pPanteonRacFileFolderSearch;

	public CCheckBox m_pUjpDemo;

	/// <summary>
	/// Builds the layout and wires the controls. Values are not loaded here; that happens in
	/// InitializePage.
	/// </summary>
	public CPageDocBoxSettings() : base()
	{
		bool bSuccess = false;
		try
		{
			// A second construction returns here without building anything, so that object's
			// layout and control fields stay null. Only the registered instance is a usable page.
			if(m_pInstance != null)
			{
				bSuccess = true;
				return;
			}
			// The page is registered before the layout is built. If a later step throws, this
			// partly built page still remains the instance.
			m_pInstance = this;

			BackColor = Color.White;

			base.Text = CTranslator.Translate("PageDocBoxSettings_54B382C1", "e-Dokumenti");

			//---------------------------------------------------------------------------
			m_pLayout = new CPanel();
			// Each id names a cell that receives a control below, or a row that InitializeScreen
			// shows or hides. The rows marked display: none start hidden. pSettingsContainer wraps
			// everything except the enabled row, so a single visibility switch hides all the
			// settings together.
			m_pLayout.Initialize("<table>" +
					"<tr height=\"22px\">" +
						"<td width=\"180px\">" + CTranslator.Translate("PageDocBoxSettings_4FFEE575", "Vklopljen") + "</td>" +
						"<td width=\"200px\" id=\"bEnabled\"></td>" +
					"</tr>" +

					"<tr height=\"*\" id=\"pSettingsContainer\">" +
						"<td width=\"*\">" +
							"<table>" +
								"<tr height=\"22px\">" +
									"<td width=\"*\" style=\"font-weight: bold\">" + "Podatki za dostop do e-Dokumenti strežnika" + "</td>" +
								"</tr>" +
								
								"<tr height=\"22px\">" +
									"<td width=\"180px\">" + CTranslator.Translate("PageDocBoxSettings_54525501", "Uporabniško ime") + "</td>" +
									"<td width=\"120px\" id=\"pUsername\"></td>" +
									"<td width=\"100px\" style=\"padding-left: 2px\" id=\"pImportFromLicense\"></td>" +
								"</tr>" +

								"<tr height=\"27px\">" +
									"<td width=\"180px\">" + CTranslator.Translate("PageDocBoxSettings_54525512", "Geslo") + "</td>" +
									"<td width=\"120px\" id=\"pPassword\"></td>" +
								"</tr>" +

								"<tr height=\"1px\"></tr>" +

								"<tr height=\"22px\">" +
									"<td width=\"240px\">" + CXml.Escape(CTranslator.Translate("PageDocBoxSettings_5018062C", "Certifikat za podpisovanje dokumentov")) + "</td>" +
									"<td width=\"460px\" id=\"pCertificate\"></td>" +
								"</tr>" +

								"<tr height=\"54px\" id=\"pUjpContainer\" style=\"display: none\">" +
									"<td width=\"*\">" +
										"<table>" +
											"<tr height=\"10px\"></tr>" +

											"<tr height=\"22px\">" +
												"<td width=\"*\" style=\"font-weight: bold\">" + CTranslator.Translate("PageDocBoxSettings_5460C9F7", "Pošiljanje e-Računa na UJP") + "</td>" +
											"</tr>" +
											
											"<tr height=\"22px\">" +
												"<td width=\"*\">" +
													"<table>" +
														"<tr height=\"22px\">" +
															"<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageDocBoxSettings_5460CD25", "Testni način")) + "</td>" +
															"<td width=\"460px\" id=\"pUjpDemo\"></td>" +
														"</tr>" +
													"</table>" +
												"</td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
								"</tr>" +

								"<tr height=\"54px\" id=\"pHalcomFileContainer\" style=\"display: none\">" +
									"<td width=\"*\">" +
										"<table>" +
											"<tr height=\"10px\"></tr>" +

											"<tr height=\"22px\">" +
												"<td width=\"*\" style=\"font-weight: bold\">" + CTranslator.Translate("PageDocBoxSettings_54AEAF77", "Izvoz datoteke za Halcom") + "</td>" +
											"</tr>" +
											
											"<tr height=\"22px\">" +
												"<td width=\"*\">" +
													"<table>" +
														"<tr height=\"22px\">" +
															"<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageDocBoxSettings_54AEAF8B", "Mapa za shranjevanje datotek")) + "</td>" +
															"<td width=\"260px\" id=\"sHalcomFileFolder\"></td>" +
															"<td width=\"30px\" id=\"pHalcomFileFolderSearch\" style=\"padding-left: 1px\"></td>" +
														"</tr>" +
													"</table>" +
												"</td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
								"</tr>" +

								"<tr height=\"54px\" id=\"pPanteonFileContainer\" style=\"display: none\">" +
									"<td width=\"*\">" +
										"<table>" +
											"<tr height=\"10px\"></tr>" +

											"<tr height=\"22px\">" +
												"<td width=\"*\" style=\"font-weight: bold\">" + CTranslator.Translate("PageDocBoxSettings_54AEB574", "Izvoz datoteke za Panteon (e-SLOG)") + "</td>" +
											"</tr>" +
											
											"<tr height=\"22px\">" +
												"<td width=\"*\">" +
													"<table>" +
														"<tr height=\"22px\">" +
															"<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageDocBoxSettings_54AEB57A", "Mapa za shranjevanje datotek")) + "</td>" +
															"<td width=\"260px\" id=\"sPanteonFileFolder\"></td>" +
															"<td width=\"30px\" id=\"pPanteonFileFolderSearch\" style=\"padding-left: 1px\"></td>" +
														"</tr>" +
													"</table>" +
												"</td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
								"</tr>" +

								"<tr height=\"54px\" id=\"pPanteonRacFileContainer\" style=\"display: none\">" +
									"<td width=\"*\">" +
										"<table>" +
											"<tr height=\"10px\"></tr>" +

											"<tr height=\"22px\">" +
												"<td width=\"*\" style=\"font-weight: bold\">" + CTranslator.Translate("PageDocBoxSettings_553F547D", "Izvoz datoteke za Panteon (RAC)") + "</td>" +
											"</tr>" +
											
											"<tr height=\"22px\">" +
												"<td width=\"*\">" +
													"<table>" +
														"<tr height=\"22px\">" +
															"<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageDocBoxSettings_54AEB57A", "Mapa za shranjevanje datotek")) + "</td>" +
															"<td width=\"260px\" id=\"sPanteonRacFileFolder\"></td>" +
															"<td width=\"30px\" id=\"pPanteonRacFileFolderSearch\" style=\"padding-left: 1px\"></td>" +
														"</tr>" +
													"</table>" +
												"</td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
				"</table>");
			Controls.Add(m_pLayout);
			//---------------------------------------------------------------------------
				m_pEnabled = new CCheckBox();
				// The indexer key must match an id in the markup exactly. That is the only link
				// between a control and its place on the page.
				m_pLayout["bEnabled"].Controls.Add(m_pEnabled);
				// Every editable control shares OnValueChanged. That handler saves the whole group
				// of settings, not just the control that changed.
				m_pEnabled.ValueChanged += OnValueChanged;

				//-----------------------------------------------------------------------

				m_pUsername = new CTextBox(typeof(string));
				m_pUsername.m_bCapsLock = false;
				m_pLayout["pUsername"].Controls.Add(m_pUsername);
				m_pUsername.ValueChanged += OnValueChanged;

				//-----------------------------------------------------------------------

				m_pPassword = new CTextBox(typeof(string));
				m_pLayout["pPassword"].Controls.Add(m_pPassword);
				m_pPassword.m_bCapsLock = false;
				// Masks the password. The larger bold pixel font applies only to this box.
				m_pPassword.PasswordChar = '•';
				m_pPassword.Font = new Font("Arial", 16, FontStyle.Bold, GraphicsUnit.Pixel);
				m_pPassword.ValueChanged += OnValueChanged;

				//-----------------------------------------------------------------------

				m_pImportFromLicense = new CButton();
				m_pLayout["pImportFromLicense"].Controls.Add(m_pImportFromLicense);
				m_pImportFromLicense.Text = CTranslator.Translate("PageDocBoxSettings_549ABF53", "Uvozi iz licence");
				// All the buttons share OnSubmit, which tells them apart by comparing sender.
				m_pImportFromLicense.Submit += OnSubmit;

				//-----------------------------------------------------------------------
				m_pUjpDemo = new CCheckBox();
				m_pLayout["pUjpDemo"].Controls.Add(m_pUjpDemo);
				m_pUjpDemo.ValueChanged += OnValueChanged;
				
				//-----------------------------------------------------------------------
				m_pCertificate = new CComboBox();
				m_pLayout["pCertificate"].Controls.Add(m_pCertificate);
				m_pCertificate.ValueChanged += OnValueChanged;
				
				//---------------------------------------------------------------------------
				m_pHalcomFileFolder = new CTextBox(typeof(string));
				// The value stays editable through code. The user changes it only by picking a
				// folder with the search button.
				m_pHalcomFileFolder.Enabled = false;
				m_pHalcomFileFolder.m_bCapsLock = false;
				m_pHalcomFileFolder.ValueChanged += OnValueChanged;
				m_pLayout["sHalcomFileFolder"].Controls.Add(m_pHalcomFileFolder);

				m_pHalcomFileFolderSearch = new CButton();
				m_pHalcomFileFolderSearch.Text = "...";
				m_pHalcomFileFolderSearch.Submit += OnSubmit;
				m_pLayout["pHalcomFileFolderSearch"].Controls.Add(m_pHalcomFileFolderSearch);

				//-----------------------------------------------------------------------
				m_pPanteonFileFolder = new CTextBox(typeof(string));
				m_pPanteonFileFolder.Enabled = false;
				m_pPanteonFileFolder.m_bCapsLock = false;
				m_pPanteonFileFolder.ValueChanged += OnValueChanged;
				m_pLayout["sPanteonFileFolder"].Controls.Add(m_pPanteonFileFolder);

				m_pPanteonFileFolderSearch = new CButton();
				m_pPanteonFileFolderSearch.Text = "...";
				m_pPanteonFileFolderSearch.Submit += OnSubmit;
				m_pLayout["pPanteonFileFolderSearch"].Controls.Add(m_pPanteonFileFolderSearch);

				//-----------------------------------------------------------------------
				m_pPanteonRacFileFolder = new CTextBox(typeof(string));
				m_pPanteonRacFileFolder.Enabled = false;
				m_pPanteonRacFileFolder.m_bCapsLock = false;
				m_pPanteonRacFileFolder.ValueChanged += OnValueChanged;
				m_pLayout["sPanteonRacFileFolder"].Controls.Add(m_pPanteonRacFileFolder);

				m_pPanteonRacFileFolderSearch = new CButton();
				m_pPanteonRacFileFolderSearch.Text = "...";
				m_pPanteonRacFileFolderSearch.Submit += OnSubmit;
				m_pLayout["pPanteonRacFileFolderSearch"].Controls.Add(m_pPanteonRacFileFolderSearch);

			//---------------------------------------------------------------------------
			bSuccess = true;
		}
		catch(Exception eE)
		{
			string sMessage = eE.Message + "(" + eE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			bSuccess = true;
		}
		finally
		{
			// bSuccess is set on the normal path, on the early return and in the catch. The base
			// disposal here therefore runs only if the try is left in some other way.
			if(bSuccess == false)
			{
				base.Dispose(true);
			}
		}
	}

	/// <summary>
	/// Loads the page: the companies (their licence modules decide which export rows show), the
	/// certificates of the current user's store for signing and the values saved in Options/DocBox.
	/// </summary>
	public override void InitializePage()
	{
		try
		{
			// Sends a Packet holding a single GetCompanies element. The reply is kept for the
			// module checks in InitializeScreen.
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
			m_pRCompanies = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

			// The Ujp, HalcomFile, PanteonFile and PanteonRacFile child elements are read below
			// through the XmlElement indexer. If one is missing, the indexer returns null and the
			// following GetAttribute throws. The catch then reports the error, and the values
			// after that point are left unloaded.
			XmlElement pDocBox = COptions.m_pOptions["Options"]["DocBox"];

			// The certificate is kept by its subject, which CCert.GetMyX509Certificate2 looks up.
			m_pCertificate.m_bEventsDisabled = true;
			m_pCertificate.Items.Clear();
			// The first entry has a null value, so picking it stores no certificate.
			m_pCertificate.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageDocBoxSettings_CERTIFICATE", "Izberite certifikat")));
			foreach(System.Security.Cryptography.X509Certificates.X509Certificate2 pCertificate in CCert.GetMyX509Certificates2())
			{
				// Each entry uses the certificate subject as both value and text, so the saved
				// setting is the subject string.
				m_pCertificate.Items.Add(new CComboBoxItem(pCertificate.Subject, pCertificate.Subject));
			}
			m_pCertificate.m_pValue = CXml.XmlToObj(typeof(string), pDocBox.GetAttribute("sCertificate")) as string;
			m_pCertificate.m_bEventsDisabled = false;

			m_pEnabled.m_bEventsDisabled = true;
			// true.Equals succeeds only for a boxed true. A missing or unparsable attribute
			// therefore leaves the box unchecked.
			m_pEnabled.Checked = true.Equals(CXml.XmlToObj(typeof(bool), pDocBox.GetAttribute("bEnabled")));
			m_pEnabled.m_bEventsDisabled = false;

			m_pUjpDemo.m_bEventsDisabled = true;
			// The demo flag is read from the Ujp child element, not from DocBox itself.
			m_pUjpDemo.Checked = true.Equals(CXml.XmlToObj(typeof(bool), pDocBox["Ujp"].GetAttribute("bDemo")));
			m_pUjpDemo.m_bEventsDisabled = false;

			// Two parallel arrays: aTextBoxes[i] receives aValues[i]. Adding a field means adding
			// it at the same index in both arrays.
			CTextBox[] aTextBoxes = new CTextBox[] { m_pUsername, m_pPassword, m_pHalcomFileFolder, m_pPanteonFileFolder, m_pPanteonRacFileFolder };
			string[] aValues = new string[] { pDocBox.GetAttribute("sUsername"), pDocBox.GetAttribute("sPassword"), pDocBox["HalcomFile"].GetAttribute("sFolder"), pDocBox["PanteonFile"].GetAttribute("sFolder"), pDocBox["PanteonRacFile"].GetAttribute("sFolder") };
			for(int i = 0; i < aTextBoxes.Length; i++)
			{
				aTextBoxes[i].m_bEventsDisabled = true;
				aTextBoxes[i].m_pValue = CXml.XmlToObj(typeof(string), aValues[i]) as string;
				aTextBoxes[i].m_bEventsDisabled = false;
			}

			// This runs after the values are loaded, so the sections follow the saved bEnabled and
			// the companies just fetched.
			InitializeScreen();
		}
		catch(Exception eE)
		{
			string sMessage = eE.Message + "(" + eE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// The settings show only while e-documents are enabled; the UJP, Halcom, Panteon and Panteon
	/// RAC rows only when a company has the licence module of that export.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			// When the box is unchecked, pSettingsContainer hides the nested module rows as well,
			// whatever the companies' licences allow.
			m_pLayout["pSettingsContainer"].m_bVisible = m_pEnabled.Checked;
			m_pLayout["pUjpContainer"].m_bVisible = CCommon.HaveModule("TS_DocBox_Ujp", m_pRCompanies);
			m_pLayout["pHalcomFileContainer"].m_bVisible = CCommon.HaveModule("TS_DocBox_HalcomFile", m_pRCompanies);
			m_pLayout["pPanteonFileContainer"].m_bVisible = CCommon.HaveModule("TS_DocBox_PanteonFile", m_pRCompanies);
			m_pLayout["pPanteonRacFileContainer"].m_bVisible = CCommon.HaveModule("TS_DocBox_PanteonRacFile", m_pRCompanies);
		}
		catch(Exception eE)
		{
			string sMessage = eE.Message + "(" + eE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnValueChanged(Object sender, EventArgs e)
	{
		try
		{
			// Filters on the known value controls, so an unrelated sender wired to this handler
			// causes no save.
			if(sender == m_pEnabled || sender == m_pUsername || sender == m_pPassword || sender == m_pCertificate || sender == m_pUjpDemo || sender == m_pHalcomFileFolder || sender == m_pPanteonFileFolder || sender == m_pPanteonRacFileFolder)
			{
				// Writes every field on each change, not only the sender's, so the XML always
				// reflects the whole page.
				XmlElement pDocBox = COptions.m_pOptions["Options"]["DocBox"];
				pDocBox.SetAttribute("bEnabled", CXml.ObjToXml(m_pEnabled.Checked));
				pDocBox.SetAttribute("sUsername", CXml.ObjToXml(m_pUsername.m_pValue));
				pDocBox.SetAttribute("sPassword", CXml.ObjToXml(m_pPassword.m_pValue));
				pDocBox.SetAttribute("sCertificate", CXml.ObjToXml(m_pCertificate.m_pValue));
				pDocBox["Ujp"].SetAttribute("bDemo", CXml.ObjToXml(m_pUjpDemo.m_pValue));
				pDocBox["HalcomFile"].SetAttribute("sFolder", CXml.ObjToXml(m_pHalcomFileFolder.m_pValue));
				pDocBox["PanteonFile"].SetAttribute("sFolder", CXml.ObjToXml(m_pPanteonFileFolder.m_pValue));
				pDocBox["PanteonRacFile"].SetAttribute("sFolder", CXml.ObjToXml(m_pPanteonRacFileFolder.m_pValue));

				// The options are saved on every individual edit, not when the page closes.
				COptions.SaveOptions();

				// Refreshes visibility, because the enabled box may just have been toggled.
				InitializeScreen();

				if(sender == m_pEnabled)
				{
					// The menu is rebuilt only when the enabled flag itself changes. Edits to
					// other fields leave it alone.
					CWndManager.Instance.InitializeMenu(false);
				}
			}
		}
		catch(Exception eE)
		{
			string sMessage = eE.Message + "(" + eE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public override void OnSubmit(Object sender, EventArgs e)
	{
		try
		{
			if(sender == m_pImportFromLicense)
			{
				// Puts two GetSettings requests, keyed LicenseUsername and LicensePassword, into
				// one packet and makes a single round trip.
				CCommunicationDocument pSend = new CCommunicationDocument();
				
				XmlElement pGetSettings3;
				pGetSettings3 = pSend.CreateElement("GetSettings");
				pSend["Packet"].AppendChild(pGetSettings3);
				pGetSettings3.SetAttribute("sKey", CXml.ObjToXml("LicenseUsername"));
				
				XmlElement pGetSettings4;
				pGetSettings4 = pSend.CreateElement("GetSettings");
				pSend["Packet"].AppendChild(pGetSettings4);
				pGetSettings4.SetAttribute("sKey", CXml.ObjToXml("LicensePassword"));
				

				CCommunicationDocument pReceive = CManager.Send(CManager.m_pSession, pSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

				// Walks the reply's Packet children in order. The loop stops at the first sibling
				// that is not an element. The answers are matched by sKey, so their order in the
				// reply does not matter.
				for(XmlElement pSetting = pReceive["Packet"].FirstChild as XmlElement; pSetting != null; pSetting = pSetting.NextSibling as XmlElement)
				{
					// Elements other than Setting are skipped.
					if(pSetting.Name != "Setting") continue;

					XmlElement pXmlSetting = pSetting;

					// Reads sKey and sValue through Attributes[...].Value. A Setting without one
					// of these attributes throws, and the catch reports the error.
					string sKey = CXml.XmlToObj(typeof(string), pXmlSetting.Attributes["sKey"].Value) as string;
					if(sKey == "LicenseUsername")
					{
						string sValue = CXml.XmlToObj(typeof(string), pXmlSetting.Attributes["sValue"].Value) as string;
						// Only the text box value is set here. Any setting that is missing from
						// the reply leaves its box unchanged.
						m_pUsername.m_pValue = sValue;
					}
					else if(sKey == "LicensePassword")
					{
						string sValue = CXml.XmlToObj(typeof(string), pXmlSetting.Attributes["sValue"].Value) as string;
						m_pPassword.m_pValue = sValue;
					}
				}
			}

			// Separate ifs rather than else-if. Each sender matches at most one branch, so only
			// one dialog opens.
			if(sender == m_pHalcomFileFolderSearch)
			{
				FolderBrowserDialog pDlgFolder = new FolderBrowserDialog();
				pDlgFolder.Description = CTranslator.Translate("PageDocBoxSettings_54AEB093", "Izberite mapo, kamor bodo datoteke shranjene");

				// Cancelling the dialog returns at once and leaves the saved folder as it was.
				if(pDlgFolder.ShowDialog() != DialogResult.OK) return;

				m_pHalcomFileFolder.m_pValue = pDlgFolder.SelectedPath;
			}

			if(sender == m_pPanteonFileFolderSearch)
			{
				FolderBrowserDialog pDlgFolder = new FolderBrowserDialog();
				pDlgFolder.Description = CTranslator.Translate("PageDocBoxSettings_54AEB59D", "Izberite mapo, kamor bodo datoteke shranjene");

				if(pDlgFolder.ShowDialog() != DialogResult.OK) return;

				m_pPanteonFileFolder.m_pValue = pDlgFolder.SelectedPath;
			}

			if(sender == m_pPanteonRacFileFolderSearch)
			{
				FolderBrowserDialog pDlgFolder = new FolderBrowserDialog();
				pDlgFolder.Description = CTranslator.Translate("PageDocBoxSettings_54AEB59D", "Izberite mapo, kamor bodo datoteke shranjene");

				if(pDlgFolder.ShowDialog() != DialogResult.OK) return;

				// Same flow as the other two folder buttons, but the result goes into the Panteon
				// RAC folder field.
				m_pPanteonRacFileFolder.m_pValue = pDlgFolder.SelectedPath;
			}
		}
		catch(Exception eE)
		{
			string sMessage = eE.Message + "(" + eE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
    }
}
