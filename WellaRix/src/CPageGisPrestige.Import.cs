using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

/// <summary>
/// The GIS Prestige page's loaders (settings, ODBC drivers, offices, business units of the GIS
/// database), the call to the GIS web service (stock lookup) and the unattended import of GIS
/// delivery notes and invoices into the cash registers that have the module
/// TS_GisPrestigeImportDocuments (--importgisdocuments).
///
/// GIS Prestige tables read here (names as in the GIS database, always quoted):
///   "PoslovneEnote" ("Sifra", "Naziv")  business units.
///   "Dokumenti" ("Id", "Vrsta" = 'RAC' invoice / 'DOB' delivery note, "Stevilka", "Datum",
///     "PoslovnaEnota", "Blagajna" = the ID (sId) of the DocBox cash register, "Kupec",
///     "KupecDavcna", "KupecNaslov", "Prenesen" = 0 not yet imported / 1 imported,
///     "DocBoxZaporedje" = the iSequence the service gave the imported copy).
///   "DokumentiPostavke" ("Dokument" = "Dokumenti"."Id", "Zaporedje", "Artikel", "Naziv",
///     "EnotaMere", "Kolicina", "Cena" = unit price with VAT, "Popust" = discount in %,
///     "StopnjaDDV" = VAT rate in %).
/// </summary>
partial class CPageGisPrestige
{
	public const string MODULE_IMPORT_DOCUMENTS = "TS_GisPrestigeImportDocuments";

	/// <summary>
	/// GIS document kinds and the DocBox document types they are imported as (1 = invoice,
	/// 3 = delivery note).
	/// </summary>
	public const string GIS_INVOICE = "RAC";
	public const string GIS_PACKING_LIST = "DOB";
	public const int DOCUMENT_TYPE_INVOICE = 1;
	public const int DOCUMENT_TYPE_PACKING_LIST = 3;
	/// <summary>
	/// Status of a normal (closed, valid) document, as asked for by CDocument.GetDocument.
	/// </summary>
	public const int DOCUMENT_STATUS_NORMAL = 3;

	public override void InitializePage()
	{
		try
		{
			XmlElement pOptions = COptions.m_pOptions["Options"]["GisPrestige"];
			XmlElement pDatabase = pOptions["Database"];
			if (pDatabase == null)
			{
				pDatabase = COptions.m_pOptions.CreateElement("Database");
				pOptions.AppendChild(pDatabase);
			}

			// ODBC drivers installed on this computer, plus the one stored if it is not installed.
			string sDriver = CXml.XmlToObj(typeof(string), pDatabase.GetAttribute("sDriver")) as string;
			m_pSqlOdbcDriver.m_bEventsDisabled = true;
			m_pSqlOdbcDriver.Items.Clear();
			m_pSqlOdbcDriver.Items.Add(new CComboBoxItem(null, ""));
			List<string> aDrivers = GetOdbcDrivers();
			if (!(sDriver == null || sDriver.Equals("")) && !aDrivers.Contains(sDriver))
				aDrivers.Add(sDriver);
			foreach (string sOdbcDriver in aDrivers)
				m_pSqlOdbcDriver.Items.Add(new CComboBoxItem(sOdbcDriver, sOdbcDriver));
			m_pSqlOdbcDriver.m_pValue = sDriver;
			m_pSqlOdbcDriver.m_bEventsDisabled = false;

			m_pEnabled.m_bEventsDisabled = true;
			object pEnabled = CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bEnabled"));
			m_pEnabled.Checked = pEnabled is bool && (bool)pEnabled;
			m_pEnabled.m_bEventsDisabled = false;

			m_pSqlAddress.m_bEventsDisabled = true;
			m_pSqlAddress.m_pValue = CXml.XmlToObj(typeof(string), pDatabase.GetAttribute("sAddress")) as string;
			m_pSqlAddress.m_bEventsDisabled = false;
			m_pSqlUsername.m_bEventsDisabled = true;
			m_pSqlUsername.m_pValue = CXml.XmlToObj(typeof(string), pDatabase.GetAttribute("sUsername")) as string;
			m_pSqlUsername.m_bEventsDisabled = false;
			m_pSqlPassword.m_bEventsDisabled = true;
			m_pSqlPassword.m_pValue = CXml.XmlToObj(typeof(string), pDatabase.GetAttribute("sPassword")) as string;
			m_pSqlPassword.m_bEventsDisabled = false;
			m_pSqlDatabase.m_bEventsDisabled = true;
			m_pSqlDatabase.m_pValue = CXml.XmlToObj(typeof(string), pDatabase.GetAttribute("sDatabase")) as string;
			m_pSqlDatabase.m_bEventsDisabled = false;

			// Offices of all companies for "add the stock to office".
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
			m_pRCompanies = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

			m_pStockAddToOffice.m_bEventsDisabled = true;
			m_pStockAddToOffice.Items.Clear();
			m_pStockAddToOffice.Items.Add(new CComboBoxItem(null, ""));
			if (m_pRCompanies != null)
			{
				Hashtable pCompanies = new Hashtable();
				for (XmlElement pChild = m_pRCompanies["Packet"].FirstChild as XmlElement; pChild != null; pChild = pChild.NextSibling as XmlElement)
				{
					if (pChild.Name != "Company") continue;
					pCompanies[pChild.GetAttribute("iCompany")] = CXml.XmlToObj(typeof(string), pChild.GetAttribute("sTitle")) as string;
				}
				for (XmlElement pChild = m_pRCompanies["Packet"].FirstChild as XmlElement; pChild != null; pChild = pChild.NextSibling as XmlElement)
				{
					if (pChild.Name != "Office") continue;
					object iOffice = CXml.XmlToObj(typeof(int), pChild.GetAttribute("iOffice"));
					string sTitle = CXml.XmlToObj(typeof(string), pChild.GetAttribute("sTitle")) as string;
					string sCompany = pCompanies[pChild.GetAttribute("iCompany")] as string;
					m_pStockAddToOffice.Items.Add(new CComboBoxItem(iOffice, sCompany == null ? sTitle : sCompany + " / " + sTitle));
				}
			}
			m_pStockAddToOffice.m_bEventsDisabled = false;

			if (m_pEnabled.Checked)
				FillGisPrestigeStock();
			else
				m_pGisPrestigeStock.Rows.Clear();

			InitializeGisPrestigeStock();
			InitializeScreen();
		}
		catch (Exception ___e) { string ___s = ___e.Message + "(" + ___e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace; CDebug.Debug(___s); CDebug.Write(___s); CDebug.SendMail("Debug report", ___s); CDebug.Show(___s, CDebug.Error); }
	}

	/// <summary>
	/// Shows the settings only while the link is on, the per-unit settings only for a selected
	/// unit, and the "add to office" row only while stock is taken from that unit.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			m_pLayout["pSettingsContainer"].m_bVisible = m_pEnabled.Checked;
			bool bUnit = m_pGisPrestigeStock.CurrentRow != null;
			m_pLayout["pGisPrestigeStockSettings"].m_bVisible = bUnit;
			m_pLayout["pStockAddToOfficeContainer"].m_bVisible = bUnit && m_pUseStock.Checked;
		}
		catch (Exception ___e) { string ___s = ___e.Message + "(" + ___e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace; CDebug.Debug(___s); CDebug.Write(___s); CDebug.SendMail("Debug report", ___s); CDebug.Show(___s, CDebug.Error); }
	}

	/// <summary>
	/// Fills the business-unit grid from "PoslovneEnote" of the GIS database. When the database
	/// can't be reached, the units already stored in Options/GisPrestige/Offices are shown.
	/// </summary>
	public void FillGisPrestigeStock()
	{
		CDatabase pDatabaseGis = null;
		try
		{
			List<string[]> aUnits = new List<string[]>();
			XmlElement pOptions = COptions.m_pOptions["Options"]["GisPrestige"];
			CDatabase.DatabaseInfo pDatabaseInfo = new CDatabase.DatabaseInfo(pOptions["Database"]);
			pDatabaseGis = new CDatabase(pDatabaseInfo);

			bool bRead = false;
			if (pDatabaseGis.Connect())
			{
				CDbQuery pQuery = new CDbQuery(pDatabaseGis);
				if (pQuery.Query("SELECT " + CDatabase.QuoteColumn(pDatabaseGis, "Sifra") + ", " + CDatabase.QuoteColumn(pDatabaseGis, "Naziv") + " FROM " + CDatabase.QuoteTable(pDatabaseGis, "PoslovneEnote") + " ORDER BY " + CDatabase.QuoteColumn(pDatabaseGis, "Sifra"), CDatabase.Alert.Never))
				{
					while (pQuery.Fetch())
						aUnits.Add(new string[] { pQuery.Value("Sifra", typeof(string)) as string, pQuery.Value("Naziv", typeof(string)) as string });
					pQuery.Close();
					bRead = true;
				}
			}
			if (!bRead)
			{
				CDebug.Debug("CPageGisPrestige::FillGisPrestigeStock: " + pDatabaseGis.m_sLastError);
				for (XmlElement pOffice = pOptions["Offices"].FirstChild as XmlElement; pOffice != null; pOffice = pOffice.NextSibling as XmlElement)
				{
					if (pOffice.Name != "Office") continue;
					aUnits.Add(new string[] { CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sCipher")) as string, CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string });
				}
			}

			// The selection events fire while rows are added; the settings are shown once at the end.
			string sSelected = m_pGisPrestigeStock.CurrentRow == null ? null : m_pGisPrestigeStock.CurrentRow.Cells["sCipher"].Value as string;
			m_pGisPrestigeStock.SelectionChanged -= this.OnSelectionChanged;
			m_pGisPrestigeStock.Rows.Clear();
			foreach (string[] aUnit in aUnits)
			{
				int iRow = m_pGisPrestigeStock.Rows.Add();
				m_pGisPrestigeStock.Rows[iRow].Cells["sCipher"].Value = aUnit[0];
				m_pGisPrestigeStock.Rows[iRow].Cells["sTitle"].Value = aUnit[1];
				if (sSelected != null && sSelected == aUnit[0])
					m_pGisPrestigeStock.CurrentCell = m_pGisPrestigeStock.Rows[iRow].Cells["sCipher"];
			}
			m_pGisPrestigeStock.SelectionChanged += this.OnSelectionChanged;

			InitializeGisPrestigeStock();
			InitializeScreen();
		}
		catch (Exception ___e) { string ___s = ___e.Message + "(" + ___e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace; CDebug.Debug(___s); CDebug.Write(___s); CDebug.SendMail("Debug report", ___s); CDebug.Show(___s, CDebug.Error); }
		finally { if (pDatabaseGis != null) pDatabaseGis.Close(); }
	}

	/// <summary>
	/// Shows the stored settings (Options/GisPrestige/Offices/Office with the same sCipher) of the
	/// unit selected in the grid.
	/// </summary>
	public void InitializeGisPrestigeStock()
	{
		try
		{
			string sCipher = null;
			string sTitle = null;
			if (m_pGisPrestigeStock.CurrentRow != null)
			{
				sCipher = m_pGisPrestigeStock.CurrentRow.Cells["sCipher"].Value as string;
				sTitle = m_pGisPrestigeStock.CurrentRow.Cells["sTitle"].Value as string;
			}

			XmlElement pStored = null;
			if (sCipher != null)
			{
				for (XmlElement pOffice = COptions.m_pOptions["Options"]["GisPrestige"]["Offices"].FirstChild as XmlElement; pOffice != null; pOffice = pOffice.NextSibling as XmlElement)
				{
					if (pOffice.Name != "Office") continue;
					if ((CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sCipher")) as string) == sCipher) { pStored = pOffice; break; }
				}
			}

			m_pLayout["pGisPrestigeStockTitle"].Label.Text = sTitle == null ? "" : sTitle;

			m_pUseStock.m_bEventsDisabled = true;
			object pUseStock = pStored == null ? null : CXml.XmlToObj(typeof(bool), pStored.GetAttribute("bUseStock"));
			m_pUseStock.Checked = pUseStock is bool && (bool)pUseStock;
			m_pUseStock.m_bEventsDisabled = false;

			m_pStockAddToOffice.m_bEventsDisabled = true;
			m_pStockAddToOffice.m_pValue = pStored == null ? null : CXml.XmlToObj(typeof(int), pStored.GetAttribute("iStockAddToOffice"));
			m_pStockAddToOffice.m_bEventsDisabled = false;
		}
		catch (Exception ___e) { string ___s = ___e.Message + "(" + ___e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace; CDebug.Debug(___s); CDebug.Write(___s); CDebug.SendMail("Debug report", ___s); CDebug.Show(___s, CDebug.Error); }
	}

	/// <summary>
	/// ODBC drivers installed on this computer: the Windows registry list, and under Mono the
	/// sections of the unixODBC odbcinst.ini.
	/// </summary>
	public static List<string> GetOdbcDrivers()
	{
		List<string> aDrivers = new List<string>();
		try
		{
			try
			{
				using (Microsoft.Win32.RegistryKey pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ODBC\ODBCINST.INI\ODBC Drivers"))
				{
					if (pKey != null)
						foreach (string sName in pKey.GetValueNames())
							if (!aDrivers.Contains(sName)) aDrivers.Add(sName);
				}
			}
			catch (Exception e) { CDebug.Debug("CPageGisPrestige::GetOdbcDrivers: " + e.Message); }

			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				string sFolder = Environment.GetEnvironmentVariable("ODBCSYSINI");
				string sFile = (sFolder == null || sFolder.Equals("") ? "/etc" : sFolder) + "/odbcinst.ini";
				if (File.Exists(sFile))
				{
					foreach (string sLine in File.ReadAllLines(sFile))
					{
						string s = sLine.Trim();
						if (!s.StartsWith("[") || !s.EndsWith("]")) continue;
						s = s.Substring(1, s.Length - 2).Trim();
						if (s.Equals("") || s == "ODBC" || s == "ODBC Drivers") continue;
						if (!aDrivers.Contains(s)) aDrivers.Add(s);
					}
				}
			}
			aDrivers.Sort(StringComparer.InvariantCultureIgnoreCase);
		}
		catch (Exception ___e) { string ___s = ___e.Message + "(" + ___e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace; CDebug.Debug(___s); CDebug.Write(___s); CDebug.SendMail("Debug report", ___s); CDebug.Show(___s, CDebug.Error); }
		return aDrivers;
	}

	/// <summary>
	/// POSTs an XML request to the GIS Prestige web service (Options/GisPrestige@sAddress, e.g.
	/// http://gis-server:8080/) and returns its XML reply; iTimeout (ms) bounds the connection,
	/// the send and each read. Null on failure, with the reason in m_sLastError.
	/// </summary>
	public static XmlDocument Send(XmlDocument pRequest, int iTimeout)
	{
		try
		{
			string sAddress = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["GisPrestige"].GetAttribute("sAddress")) as string;
			if (sAddress == null || sAddress.Trim().Equals(""))
			{
				m_sLastError = CTranslator.Translate("PageGisPrestige_SENDNOADDRESS", "Naslov spletne storitve Gis Prestige ni nastavljen.");
				return null;
			}
			sAddress = sAddress.Trim();
			if (sAddress.IndexOf("://") < 0)
				sAddress = "http://" + sAddress;
			string sScheme = sAddress.Substring(0, sAddress.IndexOf("://")).ToLower();
			if (sScheme != "http" && sScheme != "https")
			{
				m_sLastError = CTranslator.Translate("PageGisPrestige_SENDBADADDRESS", "Napačen naslov spletne storitve Gis Prestige.") + " [" + sAddress + "]";
				return null;
			}

			CHttpWebRequest pWebRequest = CHttpWebRequest.Create(sAddress);
			pWebRequest.Method = "POST";
			pWebRequest.m_iTimeoutConnection = iTimeout;
			pWebRequest.m_iTimeoutSendHeaderAndContent = iTimeout;
			pWebRequest.m_iTimeoutReceiveOneBuffer = iTimeout;
			pWebRequest.ContentType = "text/xml; charset=utf-8";
			pWebRequest.Proxy = new System.Net.WebProxy();
			pWebRequest.SendChunked = false;
			pWebRequest.SendGZipEncoded = false;
			pWebRequest.AcceptGZipEncoding = true;
			pWebRequest.TransmissionWarranty = false;

			try
			{
				XmlTextWriter pWriter = new XmlTextWriter(pWebRequest.GetRequestStream(), new UTF8Encoding(false));
				pRequest.Save(pWriter);
				pWriter.Close();

				CHttpWebResponse pResponse = pWebRequest.GetResponse();
				XmlTextReader pReader = new XmlTextReader(pResponse.GetResponseStream());
				pReader.XmlResolver = null;
				XmlDocument pResult = new XmlDocument();
				pResult.Load(pReader);
				pReader.Close();
				return pResult;
			}
			catch (Exception e)
			{
				m_sLastError = CTranslator.Translate("PageGisPrestige_SENDERROR", "Napaka pri komunikaciji s spletno storitvijo Gis Prestige.") + " [" + sAddress + "] [" + e.Message + "]";
				CDebug.Debug("CPageGisPrestige::Send: " + m_sLastError);
				return null;
			}
		}
		catch (Exception ___e) { string ___s = ___e.Message + "(" + ___e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace; CDebug.Debug(___s); CDebug.Write(___s); CDebug.SendMail("Debug report", ___s); CDebug.Show(___s, CDebug.Error); }
		return null;
	}

	private static void Log(bool bLog, string sMessage)
	{
		if (bLog)
			CDebug.Write("CPageGisPrestige::ImportDocuments: " + sMessage);
		else
			CDebug.Debug("CPageGisPrestige::ImportDocuments: " + sMessage);
	}

	private static decimal Round2(decimal iValue)
	{
		// Adding 0.00m keeps two decimal places in the text form (2.00, not 2).
		return Math.Round(iValue, 2, MidpointRounding.AwayFromZero) + 0.00m;
	}

	/// <summary>
	/// Unattended import (--importgisdocuments). For every cash register of the service that has
	/// the module TS_GisPrestigeImportDocuments, the GIS invoices ('RAC') and delivery notes
	/// ('DOB') not yet imported ("Prenesen" = 0) whose "Blagajna" is the register's ID (sId) are
	/// sent to the service as AddDocument commands, iMaxDocuments per request (iTimeout ms for
	/// sending and for the reply), through the service session pSession. Each document that the
	/// service stored is marked in GIS ("Prenesen" = 1, "DocBoxZaporedje" = its iSequence), so a
	/// second run imports nothing twice. The imported documents carry no iComputer (no workstation
	/// issued them), so the service numbers them in its own iSequence series. bLog writes the progress to the debug file and logs the
	/// packets. Returns false with the reason in m_sLastError.
	/// </summary>
	public static bool ImportDocuments(TSession pSession, bool bLog, int iMaxDocuments, int iTimeout)
	{
		CDatabase pDatabaseGis = null;
		try
		{
			m_sLastError = null;
			if (iMaxDocuments < 1) iMaxDocuments = 1;

			XmlElement pOptions = COptions.m_pOptions["Options"]["GisPrestige"];
			object pEnabled = pOptions == null ? null : CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bEnabled"));
			if (!(pEnabled is bool && (bool)pEnabled))
			{
				m_sLastError = CTranslator.Translate("PageGisPrestige_IMPORTDISABLED", "Povezava na Gis Prestige ni vklopljena.");
				return false;
			}
			if (pSession == null)
			{
				m_sLastError = CTranslator.Translate("PageGisPrestige_IMPORTNOSESSION", "Ni seje servisnega uporabnika (--serviceusername, --servicepassword).");
				return false;
			}

			// GIS database //
			pDatabaseGis = new CDatabase(new CDatabase.DatabaseInfo(pOptions["Database"]));
			if (!pDatabaseGis.Connect())
			{
				m_sLastError = CTranslator.Translate("PageGisPrestige" + "_" + "5379DBA2", @"Napaka pri povezavi na SQL strežnik.") + " " + pDatabaseGis.m_sLastError;
				return false;
			}
			if (!CDatabase.TableExists(pDatabaseGis, "Dokumenti") || !CDatabase.TableExists(pDatabaseGis, "DokumentiPostavke"))
			{
				m_sLastError = CTranslator.Translate("PageGisPrestige" + "_" + "5379DC94", @"Napačna baza. V bazi ne najdem podatkov Gis Prestige.");
				return false;
			}

			// Cash registers with the import module //
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCashiers"));
			CCommunicationDocument pCashiers = CManager.Send(pSession, pRequest, CManager.m_iTimeoutConnection, iTimeout, iTimeout, false, false, false, bLog) as CCommunicationDocument;
			if (pCashiers == null || pCashiers["Packet"] == null || pCashiers["Packet"]["Error"] != null)
			{
				m_sLastError = CTranslator.Translate("PageGisPrestige_IMPORTCASHIERS", "Napaka pri branju blagajn.") + " " + (pCashiers != null && pCashiers["Packet"] != null && pCashiers["Packet"]["Error"] != null ? pCashiers["Packet"]["Error"].GetAttribute("sMessage") : CManager.m_sLastError);
				return false;
			}

			int iImported = 0;
			for (XmlElement pCashier = pCashiers["Packet"].FirstChild as XmlElement; pCashier != null; pCashier = pCashier.NextSibling as XmlElement)
			{
				if (pCashier.Name != "Cashier") continue;
				if (!CCommon.HasModule(MODULE_IMPORT_DOCUMENTS, pCashier)) continue;

				string sCashierId = CXml.XmlToObj(typeof(string), pCashier.GetAttribute("sId")) as string;
				if (sCashierId == null || sCashierId.Trim().Equals(""))
				{
					Log(bLog, "Cash register " + pCashier.GetAttribute("iCashier") + " has no ID, skipped.");
					continue;
				}
				sCashierId = sCashierId.Trim();

				int iCashierImported = ImportCashierDocuments(pSession, pDatabaseGis, pCashier, sCashierId, bLog, iMaxDocuments, iTimeout);
				if (iCashierImported < 0)
					return false;
				iImported += iCashierImported;
				Log(bLog, iCashierImported + " document(s) imported to cash register " + sCashierId + ".");
			}

			Log(bLog, iImported + " document(s) imported.");
			return true;
		}
		catch (Exception ___e)
		{
			string ___s = ___e.Message + "(" + ___e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(___s); CDebug.Write(___s); CDebug.SendMail("Debug report", ___s);
			m_sLastError = ___e.Message;
		}
		finally { if (pDatabaseGis != null) pDatabaseGis.Close(); }
		return false;
	}

	/// <summary>
	/// Imports the pending GIS documents of one cash register in batches of iMaxDocuments.
	/// Returns the number imported, or -1 on failure (m_sLastError set).
	/// </summary>
	private static int ImportCashierDocuments(TSession pSession, CDatabase pDatabaseGis, XmlElement pCashier, string sCashierId, bool bLog, int iMaxDocuments, int iTimeout)
	{
		int iImported = 0;
		string sDocuments = CDatabase.QuoteTable(pDatabaseGis, "Dokumenti");
		string sItems = CDatabase.QuoteTable(pDatabaseGis, "DokumentiPostavke");

		for (;;)
		{
			// Pending documents of this register, oldest first //
			List<Hashtable> aDocuments = new List<Hashtable>();
			CDbQuery pQuery = new CDbQuery(pDatabaseGis);
			pQuery.AddParameter("@Blagajna", sCashierId);
			pQuery.AddParameter("@Prenesen", 0);
			pQuery.AddParameter("@Racun", GIS_INVOICE);
			pQuery.AddParameter("@Dobavnica", GIS_PACKING_LIST);
			if (!pQuery.Query(
				"SELECT " + Columns(pDatabaseGis, "Id", "Vrsta", "Stevilka", "Datum", "PoslovnaEnota", "Kupec", "KupecDavcna", "KupecNaslov") +
				" FROM " + sDocuments +
				" WHERE " + CDatabase.QuoteColumn(pDatabaseGis, "Blagajna") + " = ? AND " + CDatabase.QuoteColumn(pDatabaseGis, "Prenesen") + " = ?" +
				" AND " + CDatabase.QuoteColumn(pDatabaseGis, "Vrsta") + " IN (?, ?)" +
				" ORDER BY " + CDatabase.QuoteColumn(pDatabaseGis, "Id"), CDatabase.Alert.Never))
			{
				m_sLastError = pDatabaseGis.m_sLastError;
				return -1;
			}
			while (aDocuments.Count < iMaxDocuments && pQuery.Fetch())
			{
				Hashtable pDocument = new Hashtable();
				pDocument["Id"] = pQuery.Value("Id", typeof(int));
				pDocument["Vrsta"] = (pQuery.Value("Vrsta", typeof(string)) as string ?? "").Trim();
				pDocument["Stevilka"] = pQuery.Value("Stevilka", typeof(string));
				pDocument["Datum"] = pQuery.Value("Datum", typeof(DateTime));
				pDocument["PoslovnaEnota"] = pQuery.Value("PoslovnaEnota", typeof(string));
				pDocument["Kupec"] = pQuery.Value("Kupec", typeof(string));
				pDocument["KupecDavcna"] = pQuery.Value("KupecDavcna", typeof(string));
				pDocument["KupecNaslov"] = pQuery.Value("KupecNaslov", typeof(string));
				aDocuments.Add(pDocument);
			}
			pQuery.Close();
			pQuery.ClearParameters();

			if (aDocuments.Count == 0)
				break;

			// One AddDocument per GIS document //
			CCommunicationDocument pRequest = new CCommunicationDocument();
			foreach (Hashtable pDocument in aDocuments)
			{
				XmlElement pAdd = pRequest.CreateElement("AddDocument");
				if (!FillDocument(pDatabaseGis, pRequest, pAdd, pDocument, pCashier))
					return -1;
				pRequest["Packet"].AppendChild(pAdd);
			}

			CCommunicationDocument pResponse = CManager.Send(pSession, pRequest, CManager.m_iTimeoutConnection, iTimeout, iTimeout, false, false, false, bLog) as CCommunicationDocument;
			if (pResponse == null || pResponse["Packet"] == null || pResponse["Packet"]["Error"] != null)
			{
				m_sLastError = CTranslator.Translate("PageGisPrestige_IMPORTSEND", "Napaka pri shranjevanju dokumentov.") + " " + (pResponse != null && pResponse["Packet"] != null && pResponse["Packet"]["Error"] != null ? pResponse["Packet"]["Error"].GetAttribute("sMessage") : CManager.m_sLastError);
				return -1;
			}

			// The answers come in the order of the commands //
			List<XmlElement> aStored = new List<XmlElement>();
			for (XmlElement pChild = pResponse["Packet"].FirstChild as XmlElement; pChild != null; pChild = pChild.NextSibling as XmlElement)
				if (pChild.Name == "Document") aStored.Add(pChild);
			if (aStored.Count != aDocuments.Count)
			{
				m_sLastError = CTranslator.Translate("PageGisPrestige_IMPORTREPLY", "Nepričakovan odgovor servisa pri shranjevanju dokumentov.");
				return -1;
			}

			for (int i = 0; i < aDocuments.Count; i++)
			{
				object iSequence = CXml.XmlToObj(typeof(int), aStored[i].GetAttribute("iSequence"));
				CDbQuery pUpdate = new CDbQuery(pDatabaseGis);
				pUpdate.AddParameter("@Prenesen", 1);
				pUpdate.AddParameter("@DocBoxZaporedje", iSequence);
				pUpdate.AddParameter("@Id", aDocuments[i]["Id"]);
				if (!pUpdate.Query("UPDATE " + sDocuments + " SET " + CDatabase.QuoteColumn(pDatabaseGis, "Prenesen") + " = ?, " + CDatabase.QuoteColumn(pDatabaseGis, "DocBoxZaporedje") + " = ? WHERE " + CDatabase.QuoteColumn(pDatabaseGis, "Id") + " = ?", CDatabase.Alert.Never))
				{
					m_sLastError = CTranslator.Translate("PageGisPrestige_IMPORTMARK", "Dokument je uvožen, oznaka v Gis Prestige pa ni uspela.") + " [" + aDocuments[i]["Stevilka"] + "] " + pDatabaseGis.m_sLastError;
					return -1;
				}
				pUpdate.ClearParameters();
				Log(bLog, "GIS document " + aDocuments[i]["Stevilka"] + " (" + aDocuments[i]["Vrsta"] + ") imported as iSequence " + aStored[i].GetAttribute("iSequence") + ".");
			}

			iImported += aDocuments.Count;
			if (aDocuments.Count < iMaxDocuments)
				break;
		}
		return iImported;
	}

	private static string Columns(CDatabase pDatabase, params string[] aColumns)
	{
		StringBuilder sb = new StringBuilder();
		foreach (string sColumn in aColumns)
		{
			if (sb.Length > 0) sb.Append(", ");
			sb.Append(CDatabase.QuoteColumn(pDatabase, sColumn));
		}
		return sb.ToString();
	}

	/// <summary>
	/// Builds the AddDocument command of one GIS document: header from the cash register and
	/// "Dokumenti", Partner from the buyer, one Item per "DokumentiPostavke" row with the amounts
	/// worked out from quantity, price with VAT, discount and VAT rate (2 decimals).
	/// </summary>
	private static bool FillDocument(CDatabase pDatabaseGis, CCommunicationDocument pRequest, XmlElement pAdd, Hashtable pDocument, XmlElement pCashier)
	{
		string sVrsta = pDocument["Vrsta"] as string;
		int iType = sVrsta == GIS_INVOICE ? DOCUMENT_TYPE_INVOICE : DOCUMENT_TYPE_PACKING_LIST;
		object pDatum = pDocument["Datum"];
		DateTime pCreated = pDatum is DateTime ? (DateTime)pDatum : DateTime.Now;

		pAdd.SetAttribute("iCompany", pCashier.GetAttribute("iCompany"));
		pAdd.SetAttribute("iOffice", pCashier.GetAttribute("iOffice"));
		pAdd.SetAttribute("iCashier", pCashier.GetAttribute("iCashier"));
		pAdd.SetAttribute("iType", CXml.ObjToXml(iType));
		pAdd.SetAttribute("iStatus", CXml.ObjToXml(DOCUMENT_STATUS_NORMAL));
		pAdd.SetAttribute("iYear", CXml.ObjToXml(pCreated.Year));
		pAdd.SetAttribute("pCreated", CXml.ObjToXml(pCreated));
		pAdd.SetAttribute("sSource", CXml.ObjToXml("GisPrestige"));
		pAdd.SetAttribute("sSourceDocument", CXml.ObjToXml(pDocument["Stevilka"] as string));
		pAdd.SetAttribute("iSourceDocument", CXml.ObjToXml(pDocument["Id"]));
		pAdd.SetAttribute("sSourceOffice", CXml.ObjToXml(pDocument["PoslovnaEnota"] as string));

		if (pDocument["Kupec"] != null || pDocument["KupecDavcna"] != null)
		{
			XmlElement pPartner = pRequest.CreateElement("Partner");
			pPartner.SetAttribute("sTitle", CXml.ObjToXml(pDocument["Kupec"] as string));
			pPartner.SetAttribute("sTaxNumber", CXml.ObjToXml(pDocument["KupecDavcna"] as string));
			pPartner.SetAttribute("sAddress", CXml.ObjToXml(pDocument["KupecNaslov"] as string));
			pAdd.AppendChild(pPartner);
		}

		CDbQuery pQuery = new CDbQuery(pDatabaseGis);
		pQuery.AddParameter("@Dokument", pDocument["Id"]);
		if (!pQuery.Query(
			"SELECT " + Columns(pDatabaseGis, "Zaporedje", "Artikel", "Naziv", "EnotaMere", "Kolicina", "Cena", "Popust", "StopnjaDDV") +
			" FROM " + CDatabase.QuoteTable(pDatabaseGis, "DokumentiPostavke") +
			" WHERE " + CDatabase.QuoteColumn(pDatabaseGis, "Dokument") + " = ?" +
			" ORDER BY " + CDatabase.QuoteColumn(pDatabaseGis, "Zaporedje"), CDatabase.Alert.Never))
		{
			m_sLastError = pDatabaseGis.m_sLastError;
			return false;
		}

		decimal iTotal = 0, iTotalNett = 0, iTaxTotal = 0, iDiscountTotal = 0;
		while (pQuery.Fetch())
		{
			decimal iAmount = (pQuery.Value("Kolicina", typeof(decimal)) as decimal?) ?? 0;
			decimal iValue = (pQuery.Value("Cena", typeof(decimal)) as decimal?) ?? 0;
			decimal iDiscount = (pQuery.Value("Popust", typeof(decimal)) as decimal?) ?? 0;
			decimal iTaxPercent = (pQuery.Value("StopnjaDDV", typeof(decimal)) as decimal?) ?? 0;

			decimal iOriginalTotal = Round2(iAmount * iValue);
			decimal iItemTotal = Round2(iOriginalTotal * (100 - iDiscount) / 100);
			decimal iItemNett = Round2(iItemTotal * 100 / (100 + iTaxPercent));

			XmlElement pItem = pRequest.CreateElement("Item");
			pItem.SetAttribute("iLine", CXml.ObjToXml(pQuery.Value("Zaporedje", typeof(int))));
			pItem.SetAttribute("sItemCipher", CXml.ObjToXml(pQuery.Value("Artikel", typeof(string)) as string));
			pItem.SetAttribute("sTitle", CXml.ObjToXml(pQuery.Value("Naziv", typeof(string)) as string));
			pItem.SetAttribute("sUnit", CXml.ObjToXml(pQuery.Value("EnotaMere", typeof(string)) as string));
			pItem.SetAttribute("iAmount", CXml.ObjToXml(iAmount));
			pItem.SetAttribute("iValue", CXml.ObjToXml(iValue));
			pItem.SetAttribute("iDiscount", CXml.ObjToXml(iDiscount));
			pItem.SetAttribute("iOriginalTotal", CXml.ObjToXml(iOriginalTotal));
			pItem.SetAttribute("iDiscountTotal", CXml.ObjToXml(iOriginalTotal - iItemTotal));
			pItem.SetAttribute("iOutputTaxPercent", CXml.ObjToXml(iTaxPercent));
			pItem.SetAttribute("iTotalNett", CXml.ObjToXml(iItemNett));
			pItem.SetAttribute("iOutputTaxTotal", CXml.ObjToXml(iItemTotal - iItemNett));
			pItem.SetAttribute("iTotal", CXml.ObjToXml(iItemTotal));
			pAdd.AppendChild(pItem);

			iTotal += iItemTotal;
			iTotalNett += iItemNett;
			iTaxTotal += iItemTotal - iItemNett;
			iDiscountTotal += iOriginalTotal - iItemTotal;
		}
		pQuery.Close();

		pAdd.SetAttribute("iTotal", CXml.ObjToXml(iTotal));
		pAdd.SetAttribute("iTotalNett", CXml.ObjToXml(iTotalNett));
		pAdd.SetAttribute("iOutputTaxTotal", CXml.ObjToXml(iTaxTotal));
		pAdd.SetAttribute("iDiscountTotal", CXml.ObjToXml(iDiscountTotal));
		return true;
	}
}
