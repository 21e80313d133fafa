/*
 * Builds the settings page, kept as one shared instance, for a Gis Prestige SQL connection and for
 * per-office stock options. Each edit on a connection control rewrites the whole
 * GisPrestige/Database element in the shared COptions document and saves it. The test button then
 * reads those saved values back, connects and checks the database for the PoslovneEnote table.
 * Edits to the stock checkbox or combo store an Office element, keyed by the cipher of the current
 * grid row, under GisPrestige/Offices. The constructor and every event handler catch all
 * exceptions and report them through CDebug by logging, writing, mailing and showing them, so no
 * exception leaves them.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

partial class CPageGisPrestige : CPage
{
	/// <summary>
	/// Holds the single page. The constructor sets it, and the Instance getter reads it.
	/// </summary>
	public static CPageGisPrestige m_pInstance = null;

	public CPanel m_pLayout = null;
	public CCheckBox m_pEnabled = null;
	public CComboBox m_pSqlOdbcDriver = null;
	public CTextBox m_pSqlAddress = null;
	public CTextBox m_pSqlUsername = null;
	public CTextBox m_pSqlPassword = null;
	public CTextBox m_pSqlDatabase = null;
	public CButton m_pSqlTest = null;

	public CCommunicationDocument m_pRCompanies = null;

	/// <summary>
	/// Read-only list of offices with sCipher and sTitle columns. The current row picks the office
	/// whose stock options the checkbox and combo below edit.
	/// </summary>
	public CDataGridView m_pGisPrestigeStock = null;
	public CCheckBox m_pUseStock = null;
	public CComboBox m_pStockAddToOffice = null;

	public static string m_sLastError = null;

	public CPageGisPrestige()
	{
# pragma warning disable 162
		// Stays false only when neither the normal path nor the catch handler finishes, for
		// example when the handler itself throws. Only in that case does the finally block dispose
		// the half-built control.
		bool __UNLOCK = false;
# pragma warning restore 162
		try
		{
			// When a page already exists, a second construction returns at once with no controls,
			// and the static field keeps pointing at the first page.
			if (m_pInstance != null) { __UNLOCK = true; return; }
			m_pInstance = this;

			this.BackColor = Color.White;
			this.Text = CTranslator.Translate("PageGisPrestige" + "_" + "5379BE05", @"Gis Prestige");

			// Layout
			m_pLayout = new CPanel();
			// The id attributes name the cells that m_pLayout["..."] looks up below to host each
			// control. The stock settings row and the add-to-office row start hidden with display:
			// none.
			m_pLayout.Initialize(
				@"<table>" +
					@"<tr height=""22px"">" +
						@"<td width=""130px"">" + CTranslator.Translate("PageGisPrestige" + "_" + "4FFEE575", @"Vklopljen") + @"</td>" +
						@"<td width=""20px"" id=""bEnabled""></td>" +
					@"</tr>" +
					@"<tr height=""*"" id=""pSettingsContainer"">" +
						@"<td width=""*"">" +
							@"<table>" +
								@"<tr height=""22px"">" +
									@"<td width=""*"" style=""font-weight: bold"">" + CXml.Escape(CTranslator.Translate("PageGisPrestige" + "_" + "5379C718", @"Nastavitve dostopa do baze SQL")) + @"</td>" +
								@"</tr>" +
								@"<tr height=""22px"">" +
									@"<td width=""130px"">" + CXml.Escape(CTranslator.Translate("PageGisPrestige" + "_" + "5379C228", @"ODBC driver")) + @"</td>" +
									@"<td width=""200px"" id=""pSqlOdbcDriver""></td>" +
								@"</tr>" +
								@"<tr height=""22px"">" +
									@"<td width=""130px"">" + CXml.Escape(CTranslator.Translate("PageGisPrestige" + "_" + "5379BE1A", @"Naslov")) + @"</td>" +
									@"<td width=""200px"" id=""pSqlAddress""></td>" +
								@"</tr>" +
								@"<tr height=""22px"">" +
									@"<td width=""130px"">" + CXml.Escape(CTranslator.Translate("PageGisPrestige" + "_" + "5379BE2C", @"Uporabniško ime")) + @"</td>" +
									@"<td width=""200px"" id=""pSqlUsername""></td>" +
								@"</tr>" +
								@"<tr height=""27px"">" +
									@"<td width=""130px"">" + CXml.Escape(CTranslator.Translate("PageGisPrestige" + "_" + "5379BE3B", @"Geslo")) + @"</td>" +
									@"<td width=""200px"" id=""pSqlPassword""></td>" +
								@"</tr>" +
								@"<tr height=""22px"">" +
									@"<td width=""130px"">" + CTranslator.Translate("PageGisPrestige" + "_" + "5379BE53", @"Ime baze") + @"</td>" +
									@"<td width=""200px"" id=""pSqlDatabase""></td>" +
								@"</tr>" +
								@"<tr height=""28px"">" +
									@"<td width=""130px""></td>" +
									@"<td width=""70px"" id=""pSqlTest""></td>" +
								@"</tr>" +
								@"<tr height=""10px"">" +
								@"</tr>" +
								@"<tr height=""200px"" id=""pGisPrestigeStockContainer"">" +
									@"<td width=""*"">" +
										@"<table>" +
											@"<tr height=""22px"">" +
												@"<td width=""*"" style=""font-weight: bold"">" + CXml.Escape(CTranslator.Translate("PageGisPrestige" + "_" + "5379DCB5", @"Poslovne enote, iz katerih se pridobiva info zaloga")) + @"</td>" +
											@"</tr>" +
											@"<tr height=""100px"" id=""pGisPrestigeStockSettings"" style=""display: none"">" +
												@"<td width=""240px"" id=""pGisPrestigeStock""></td>" +
												@"<td width=""20px""></td>" +
												@"<td width=""*"">" +
													@"<table>" +
														@"<tr height=""22px"">" +
															@"<td width=""220px"">" + CTranslator.Translate("PageGisPrestige" + "_" + "5385E00A", @"Poslovna enota") + @"</td>" +
															@"<td width=""*"" id=""pGisPrestigeStockTitle"" style=""font-weight: bold""></td>" +
														@"</tr>" +
														@"<tr height=""22px"">" +
															@"<td width=""220px"">" + CTranslator.Translate("PageGisPrestige" + "_" + "5379DEAA", @"Pridobivaj info zalogo") + @"</td>" +
															@"<td width=""20px"" id=""pUseStock""></td>" +
														@"</tr>" +
														@"<tr height=""22px"" style=""display: none"" id=""pStockAddToOfficeContainer"">" +
															@"<td width=""220px"">" + CTranslator.Translate("PageGisPrestige" + "_" + "537A2E89", @"Prištej zalogo poslovalnici") + @"</td>" +
															@"<td width=""220px"" id=""pStockAddToOffice""></td>" +
														@"</tr>" +
													@"</table>" +
												@"</td>" +
											@"</tr>" +
										@"</table>" +
									@"</td>" +
								@"</tr>" +
							@"</table>" +
						@"</td>" +
					@"</tr>" +
				@"</table>"
			);
			this.Controls.Add(m_pLayout);

			// Every input control sends ValueChanged to OnValueChanged. The test button alone uses
			// Submit, which goes to OnSubmit.
			m_pEnabled = new CCheckBox(); m_pLayout["bEnabled"].Controls.Add(m_pEnabled); m_pEnabled.ValueChanged += this.OnValueChanged;
			m_pSqlOdbcDriver = new CComboBox(); m_pSqlOdbcDriver.ValueChanged += this.OnValueChanged; m_pLayout["pSqlOdbcDriver"].Controls.Add(m_pSqlOdbcDriver);
			m_pSqlAddress = new CTextBox(typeof(string)); m_pLayout["pSqlAddress"].Controls.Add(m_pSqlAddress); m_pSqlAddress.Enabled = true; m_pSqlAddress.m_bCapsLock = false; m_pSqlAddress.ValueChanged += this.OnValueChanged;
			m_pSqlUsername = new CTextBox(typeof(string)); m_pLayout["pSqlUsername"].Controls.Add(m_pSqlUsername); m_pSqlUsername.Enabled = true; m_pSqlUsername.m_bCapsLock = false; m_pSqlUsername.ValueChanged += this.OnValueChanged;
			// The password box masks its input with a bullet character and uses a 16 px bold font.
			m_pSqlPassword = new CTextBox(typeof(string)); m_pLayout["pSqlPassword"].Controls.Add(m_pSqlPassword); m_pSqlPassword.Enabled = true; m_pSqlPassword.m_bCapsLock = false; m_pSqlPassword.PasswordChar = '•'; m_pSqlPassword.Font = new Font("Arial", 16.0f, FontStyle.Bold, GraphicsUnit.Pixel); m_pSqlPassword.ValueChanged += this.OnValueChanged;
			m_pSqlDatabase = new CTextBox(typeof(string)); m_pLayout["pSqlDatabase"].Controls.Add(m_pSqlDatabase); m_pSqlDatabase.Enabled = true; m_pSqlDatabase.m_bCapsLock = false; m_pSqlDatabase.ValueChanged += this.OnValueChanged;
			m_pSqlTest = new CButton(); m_pSqlTest.Submit += this.OnSubmit; m_pSqlTest.Text = CTranslator.Translate("PageGisPrestige" + "_" + "5379BF4E", @"Test povezave"); m_pLayout["pSqlTest"].Controls.Add(m_pSqlTest);
			m_pUseStock = new CCheckBox(); m_pUseStock.ValueChanged += this.OnValueChanged; m_pLayout["pUseStock"].Controls.Add(m_pUseStock);
			m_pStockAddToOffice = new CComboBox(); m_pStockAddToOffice.ValueChanged += this.OnValueChanged; m_pLayout["pStockAddToOffice"].Controls.Add(m_pStockAddToOffice);

			m_pGisPrestigeStock = new CDataGridView();
			// Users cannot add, delete or resize rows or edit cells, so rows change only through
			// code.
			m_pGisPrestigeStock.AllowUserToAddRows = false;
			m_pGisPrestigeStock.AllowUserToDeleteRows = false;
			m_pGisPrestigeStock.AllowUserToResizeRows = false;
			m_pGisPrestigeStock.ReadOnly = true;
			m_pGisPrestigeStock.SelectionChanged += this.OnSelectionChanged;
			m_pLayout["pGisPrestigeStock"].Controls.Add(m_pGisPrestigeStock);
			{ CDataGridViewTextBoxColumn z = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("PageGisPrestige" + "_" + "5379DE27", @"Šifra"), typeof(string), null); z.Width = 70; z.ReadOnly = true; z.m_bMarked = true; m_pGisPrestigeStock.Columns.Add(z); }
			{ CDataGridViewTextBoxColumn z = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PageGisPrestige" + "_" + "5379DE38", @"Naziv"), typeof(string), null); z.m_bFill = true; z.ReadOnly = true; m_pGisPrestigeStock.Columns.Add(z); }
			// Reaching this line marks a successful build, so the finally block leaves the control
			// alive.
			__UNLOCK = true;
		}
		catch (Exception ___e) { string ___s = ___e.Message + "(" + ___e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace; CDebug.Debug(___s); CDebug.Write(___s); CDebug.SendMail("Debug report", ___s); CDebug.Show(___s, CDebug.Error); __UNLOCK = true; }
		finally { if (! __UNLOCK) { base.Dispose(true); } }
	}

	private void fw()
	{
		try
		{
		}
		catch (Exception ___e) { string ___s = ___e.Message + "(" + ___e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace; CDebug.Debug(___s); CDebug.Write(___s); CDebug.SendMail("Debug report", ___s); CDebug.Show(___s, CDebug.Error); }
	}

	/// <summary>
	/// Creates the page on first access. The constructor also sets m_pInstance itself.
	/// </summary>
	public static CPageGisPrestige Instance
	{
		get
		{
			try{
				if (m_pInstance == null) m_pInstance = new CPageGisPrestige();
			}
			catch (Exception ___e) { string ___s = ___e.Message + "(" + ___e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace; CDebug.Debug(___s); CDebug.Write(___s); CDebug.SendMail("Debug report", ___s); CDebug.Show(___s, CDebug.Error); }
			// If construction threw after m_pInstance was set, this returns that partly built
			// page. Otherwise it returns null.
			return m_pInstance;
		}
	}

	/// <summary>
	/// Checks the saved connection settings in two stages, each of which stops with an error box on
	/// failure: the server must accept the connection, and the database must contain the
	/// PoslovneEnote table.
	/// </summary>
	public void SqlTest()
	{
		try
		{
			// Uses the values already stored in the options document, not the text boxes. This
			// works because OnValueChanged saves the settings on every edit.
			XmlElement pOptions = COptions.m_pOptions["Options"]["GisPrestige"];
			XmlElement pDatabase;
			pDatabase = pOptions["Database"];

			CDatabase.DatabaseInfo pDatabaseInfo = new CDatabase.DatabaseInfo(pDatabase);
			CDatabase pDatabaseGis = new CDatabase(pDatabaseInfo);

			if (! pDatabaseGis.Connect())
			{
				// Adds the database object's last error text to the translated message so the
				// cause can be seen.
				CDebug.Show(CTranslator.Translate("PageGisPrestige" + "_" + "5379DBA2", @"Napaka pri povezavi na SQL strežnik.") + "\r\n\r\n" + CTranslator.Translate("PageGisPrestige" + "_" + "5379DBCD", @"Opis napake") + ": " + pDatabaseGis.m_sLastError, CDebug.Error);
				return;
			}

			if (! CDatabase.TableExists(pDatabaseGis, @"PoslovneEnote"))
			{
				CDebug.Show(CTranslator.Translate("PageGisPrestige" + "_" + "5379DC94", @"Napačna baza. V bazi ne najdem podatkov Gis Prestige."), CDebug.Error);
				return;
			}

			CDebug.Show(CTranslator.Translate("PageGisPrestige" + "_" + "5379DBEE", @"Test povezave je uspel."), CDebug.Notice);
			// Runs only after both checks pass, so FillGisPrestigeStock is called only for a
			// database that has the expected table.
			FillGisPrestigeStock();
		}
		catch (Exception ___e) { string ___s = ___e.Message + "(" + ___e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace; CDebug.Debug(___s); CDebug.Write(___s); CDebug.SendMail("Debug report", ___s); CDebug.Show(___s, CDebug.Error); }
	}

	/// <summary>
	/// Builds a request document that asks for stock of one office, passes it to Send with the
	/// argument 10000, and returns the reply.
	/// </summary>
	public static XmlDocument GetGisPrestigeStock(string sOffice)
	{
		try
		{
			XmlDocument pEnvelope = new XmlDocument();
			// Only the office code comes from outside, and SecurityElement.Escape makes it safe to
			// place inside the pe attribute. An office code of a"b is sent as a&quot;b. The other
			// parameters are always fixed.
			pEnvelope.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8"" ?>" + @"<request><parameters request_id=""info_zaloga"" blagajna_id="""" inventurni=""0"" pe=""" + System.Security.SecurityElement.Escape(sOffice) + @""" name_filter=""""></parameters></request>");

			XmlDocument pResult = Send(pEnvelope, 10000);
			return pResult;
		}
		catch (Exception ___e) { string ___s = ___e.Message + "(" + ___e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace; CDebug.Debug(___s); CDebug.Write(___s); CDebug.SendMail("Debug report", ___s); CDebug.Show(___s, CDebug.Error); }
		// Reached only after an exception has been reported, so callers must handle a null result.
		return null;
	}

	/// <summary>
	/// Handles two groups of senders. The connection controls save the database settings. The stock
	/// controls save the options for the office in the current grid row. Both groups end by calling
	/// InitializeScreen.
	/// </summary>
	public void OnValueChanged(object pSender, EventArgs pArgs)
	{
		try
		{
			if
			(
				pSender == m_pEnabled
				||
				pSender == m_pSqlOdbcDriver
				||
				pSender == m_pSqlAddress
				||
				pSender == m_pSqlUsername
				||
				pSender == m_pSqlPassword
				||
				pSender == m_pSqlDatabase
			)
			{
				// Writes every connection field at once, not just the one that changed, so the
				// stored element always matches all the controls. sType is always MSSQL.
				XmlElement pOptions = COptions.m_pOptions["Options"]["GisPrestige"];
				pOptions.SetAttribute("bEnabled", CXml.ObjToXml(m_pEnabled.Checked));

				XmlElement pDatabase;
				pDatabase = pOptions["Database"];
				pDatabase.SetAttribute("sType", CXml.ObjToXml("MSSQL"));
				pDatabase.SetAttribute("sDriver", CXml.ObjToXml(m_pSqlOdbcDriver.m_pValue));
				pDatabase.SetAttribute("sAddress", CXml.ObjToXml(m_pSqlAddress.m_pValue));
				pDatabase.SetAttribute("sUsername", CXml.ObjToXml(m_pSqlUsername.m_pValue));
				pDatabase.SetAttribute("sPassword", CXml.ObjToXml(m_pSqlPassword.m_pValue));
				pDatabase.SetAttribute("sDatabase", CXml.ObjToXml(m_pSqlDatabase.m_pValue));
				COptions.SaveOptions();
				InitializeScreen();
			}
			if (pSender == m_pUseStock || pSender == m_pStockAddToOffice)
			{
				// Needs a current grid row, because both cell values are read from CurrentRow.
				string sCipher = m_pGisPrestigeStock.CurrentRow.Cells["sCipher"].Value as string;
				string sTitle = m_pGisPrestigeStock.CurrentRow.Cells["sTitle"].Value as string;
				if (m_pUseStock.Checked)
				{
					// Checking the box for a row with an empty or missing cipher unchecks it again
					// and stops, so no Office element is ever keyed by an empty cipher.
					if (sCipher == null || sCipher.Equals(""))
					{
						m_pUseStock.Checked = false;
						CDebug.Show(CTranslator.Translate("PageGisPrestige" + "_" + "5379E1E0", @"Šifra poslovne enote v Gis Prestige ni nastavljena."), CDebug.Error);
						return;
					}
				}

				// With no cipher nothing is stored, but the screen is still refreshed below.
				if (sCipher != null && ! sCipher.Equals(""))
				{
					XmlElement pOffice = null;
					XmlElement pInventarProcessTurm;
					// Walks the children of Offices. The as-cast returns null for any node that is
					// not an element, which ends the walk at that node.
					for (pInventarProcessTurm = COptions.m_pOptions["Options"]["GisPrestige"]["Offices"].FirstChild as XmlElement; pInventarProcessTurm != null; pInventarProcessTurm = pInventarProcessTurm.NextSibling as XmlElement)
					{
						if (pInventarProcessTurm.Name != "Office") continue;
						XmlElement pOptionsElement = pInventarProcessTurm as XmlElement;
						// Stops at the first Office whose stored sCipher equals the row cipher, so
						// only one element per cipher is ever updated.
						if ((CXml.XmlToObj(typeof(string), pOptionsElement.Attributes["sCipher"].Value) as string) == sCipher) { pOffice = pOptionsElement; break; }
					}
					// The first edit for a cipher, for example 01, appends a new Office element
					// with sCipher set to 01. Later edits for 01 find that element and overwrite
					// its attributes in place.
					if (pOffice == null)
					{
						pOffice = COptions.m_pOptions.CreateElement("Office");
						pOffice.SetAttribute("sCipher", CXml.ObjToXml(sCipher));
						COptions.m_pOptions["Options"]["GisPrestige"]["Offices"].AppendChild(pOffice);
					}
					// The title, the stock flag and the add-to-office choice are rewritten
					// together on every edit, whichever of the two stock controls fired.
					pOffice.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
					pOffice.SetAttribute("bUseStock", CXml.ObjToXml(m_pUseStock.m_pValue));
					pOffice.SetAttribute("iStockAddToOffice", CXml.ObjToXml(m_pStockAddToOffice.m_pValue));
					COptions.SaveOptions();
				}
				InitializeScreen();
			}
		}
		catch (Exception ___e) { string ___s = ___e.Message + "(" + ___e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace; CDebug.Debug(___s); CDebug.Write(___s); CDebug.SendMail("Debug report", ___s); CDebug.Show(___s, CDebug.Error); }
	}

	public override void OnSubmit(object pSender, EventArgs pArgs)
	{
		try
		{
			// Only the connection test button is handled here. Submits from other senders do
			// nothing.
			if (pSender == m_pSqlTest) { SqlTest(); return; }
		}
		catch (Exception ___e) { string ___s = ___e.Message + "(" + ___e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace; CDebug.Debug(___s); CDebug.Write(___s); CDebug.SendMail("Debug report", ___s); CDebug.Show(___s, CDebug.Error); }
	}

	public void OnSelectionChanged(object pSender, EventArgs __unnamed001)
	{
		try
		{
			if (pSender == m_pGisPrestigeStock)
			{
				// Reloads the stock editor for the newly selected row and then refreshes the
				// screen, in that order, on every selection change.
				InitializeGisPrestigeStock();
				InitializeScreen();
				return;
			}
		}
		catch (Exception ___e) { string ___s = ___e.Message + "(" + ___e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace; CDebug.Debug(___s); CDebug.Write(___s); CDebug.SendMail("Debug report", ___s); CDebug.Show(___s, CDebug.Error); }
	}

	/// <summary>
	/// Disposes the base class in a finally block, so it is disposed even if fw throws.
	/// </summary>
	protected override void Dispose(bool bDisposing)
	{
		if (bDisposing)
		{
			try
			{
				this.fw();
			}
			finally { base.Dispose(true); }
		}else
		base.Dispose(false);
	}
}
