using System;
using System.Windows.Forms;
using System.Drawing;

partial class CPageReceptions : CPage
{
	public static CPageReceptions	m_pInstance;
	public CPanel					m_pLayout;
	public CCheckBox				m_pHisUnikum;
	public CComboBox				m_pHisUnikumPayment;
	public CTextBox					m_pHisUnikumCostCenter;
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
		bool b = false;
		try
		{
			if (m_pInstance != null)
			{
				b = true;
				
				return ;
			}

			m_pInstance = this;
			
			this.BackColor = Color.White;
			this.Text = CTranslator.Translate("PageReceptions_4EBD2A9D", "Recepcija");
			
			m_pLayout = new CPanel();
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
				string[] sItems = COdbc.GetSystemOdbcDrivers();

				for (int i = 0; i < sItems.Length; i++)
				{
					string sItem = sItems[i];
					
					m_pHisUnikumDriver.Items.Add(new CComboBoxItem(sItem, sItem));
				}

				m_pHisUnikumDriver.Sorted = true;
				m_pHisUnikumDriver.Sorted = false;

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
			base.Dispose(false);
		}
	}
}
