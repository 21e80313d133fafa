// Stands in for the application server of WellaRix.exe (WellaRix/); the original server is not in
// the tree. This file keeps the stand-in's data: one XML file <Data> in the data folder, one element
// per table (named like CCommon.m_aTables) holding one element per stored row. The file is written
// back after every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

internal class CServiceStore
{
	/// <summary>
	/// The tables of CCommon.m_aTables (WellaRix/src/CCommon.cs), plus TServices for GetServices
	/// and TTaxClauses for the tax clauses page. A tax clause is keyed by iTaxClause: its sTaxClause is the clause text.
	/// TTemplates holds the ticket templates (CPageTickets), keyed by iTemplate: sTemplate is the template text.
	/// TDeletedDocuments holds the documents EndOfStudy deleted (DeletedDocument rows, their items in Items).
	/// TStock holds the stock of items by storage (GetStock iItem -> Stock{iItem, iStorage, iAmount}, CWndStock).
	/// </summary>
	public static readonly string[] m_aTables = new string[] { "TSettings", "TComputers", "TCompanies", "TRegions", "TOffices", "TCashiers", "TFursOffices", "TStorages", "TGroups", "TGroupsProperties", "TGroupsPropertiesValues", "TTaxes", "TPayments", "TPaymentsRegions", "TUnits", "TExchangeRates", "TExchangeRatesValues", "TSalesFees", "TCountries", "TUsers", "TItems", "TItemsData", "TItemsRegions", "TTranslations", "TBarcodes", "TPartners", "TPartnersData", "TPartnersCostCenters", "TPartnersCiphers", "TTouchKeyboards", "TPriceActions", "TData", "TPlaces", "TBuyerStats", "TBuyerStatsValues", "TAccounting", "TLanguages", "TFixes", "TArchive", "TLog", "TDocuments", "TDocumentsItems", "TServices", "TTaxClauses", "TTemplates", "TDeletedDocuments", "TStock" };

	private string m_sFile;
	private XmlDocument m_pDocument;
	// singular element name (every accepted spelling) -> table
	private Dictionary<string, string> m_pSingulars = new Dictionary<string, string>(StringComparer.Ordinal);
	// plural command name -> table
	private Dictionary<string, string> m_pPlurals = new Dictionary<string, string>(StringComparer.Ordinal);

	public CServiceStore(string sFolder)
	{
		Directory.CreateDirectory(sFolder);
		m_sFile = Path.Combine(sFolder, "Data.xml");

		foreach (string sTable in m_aTables)
		{
			string sPlural = sTable.Substring(1);
			m_pPlurals[sPlural] = sTable;
			foreach (string sSingular in SingularsOf(sPlural))
				if (!m_pSingulars.ContainsKey(sSingular))
					m_pSingulars[sSingular] = sTable;
			// The client also names plurals with only the last word plural (GetExchangeRateValues).
			string sLastPlural = Regex.Replace(sPlural, "[A-Z][a-z0-9]*(?=[A-Z])", m => SingularWord(m.Value));
			if (!m_pPlurals.ContainsKey(sLastPlural))
				m_pPlurals[sLastPlural] = sTable;
		}

		m_pDocument = new XmlDocument();
		if (File.Exists(m_sFile))
		{
			m_pDocument.Load(m_sFile);
			if (m_pDocument.DocumentElement == null || m_pDocument.DocumentElement.Name != "Data")
				throw new InvalidDataException(m_sFile + ": the root element is not <Data>.");
			foreach (string sTable in m_aTables)
				Table(sTable);
		}
		else
		{
			m_pDocument.AppendChild(m_pDocument.CreateXmlDeclaration("1.0", "utf-8", null));
			m_pDocument.AppendChild(m_pDocument.CreateElement("Data"));
			foreach (string sTable in m_aTables)
				Table(sTable);
			Seed();
			Save();
		}
	}

	public string FileName { get { return m_sFile; } }

	/// <summary>
	/// The rows a fresh data file starts with (README.md, "Service protocol"), so that a login works.
	/// </summary>
	private void Seed()
	{
		AddRow("TComputers", "Computer", "iComputer", "1", "sComputer", "POS1", "sTitle", "POS1", "sUsername", "pos1", "sPassword", "pos1pass", "sActivationCode", "");
		AddRow("TUsers", "User", "iUser", "1", "sUser", "admin", "sUsername", "admin", "sPassword", "admin", "sTitle", "Administrator", "bAdmin", "true");
		AddRow("TUsers", "User", "iUser", "2", "sUser", "service", "sUsername", "service", "sPassword", "service", "sTitle", "Service", "bServiceUser", "true");
		// sId (tax number) and sCountry are read by the client from Company elements
		// (CManager.ServicePassword, CWndAddPartnersCostCenter); iStatus 1 (VAT payer) as CWndAddCompany stores it.
		AddRow("TCompanies", "Company", "iCompany", "1", "sTitle", "Podjetje d.o.o.", "iStatus", "1", "sId", "12345678", "sCountry", "SI");
		AddRow("TOffices", "Office", "iOffice", "1", "iCompany", "1", "sTitle", "Poslovalnica 1");
	}

	private void AddRow(string sTable, string sName, params string[] aPairs)
	{
		XmlElement pRow = m_pDocument.CreateElement(sName);
		for (int i = 0; i + 1 < aPairs.Length; i += 2)
			pRow.SetAttribute(aPairs[i], aPairs[i + 1]);
		Table(sTable).AppendChild(pRow);
	}

	/// <summary>
	/// The table element, created when the file lacks it.
	/// </summary>
	public XmlElement Table(string sTable)
	{
		XmlElement pTable = m_pDocument.DocumentElement[sTable];
		if (pTable == null)
		{
			pTable = m_pDocument.CreateElement(sTable);
			m_pDocument.DocumentElement.AppendChild(pTable);
		}
		return pTable;
	}

	public List<XmlElement> Rows(string sTable)
	{
		List<XmlElement> aRows = new List<XmlElement>();
		foreach (XmlNode pNode in Table(sTable).ChildNodes)
			if (pNode is XmlElement)
				aRows.Add((XmlElement)pNode);
		return aRows;
	}

	public XmlDocument Document { get { return m_pDocument; } }

	/// <summary>
	/// Table of a plural command name (GetCountries -> Countries -> TCountries), or null.
	/// </summary>
	public string TableOfPlural(string sPlural)
	{
		string sTable;
		return m_pPlurals.TryGetValue(sPlural, out sTable) ? sTable : null;
	}

	/// <summary>
	/// Table of a singular element name (AddCountry -> Country -> TCountries), or null.
	/// </summary>
	public string TableOfSingular(string sSingular)
	{
		string sTable;
		return m_pSingulars.TryGetValue(sSingular, out sTable) ? sTable : null;
	}

	/// <summary>
	/// Accepted singular spellings of a plural table name: every word singular
	/// (ExchangeRatesValues -> ExchangeRateValue, DocumentsItems -> DocumentItem,
	/// GroupsProperties -> GroupProperty), only the last word singular (PartnersCostCenters ->
	/// PartnersCostCenter, FursOffices -> FursOffice), and the name itself when it is no plural
	/// (Data, Archive, Log, Accounting).
	/// </summary>
	public static List<string> SingularsOf(string sPlural)
	{
		List<string> aResult = new List<string>();
		MatchCollection aWords = Regex.Matches(sPlural, "[A-Z][a-z0-9]*");
		StringBuilder pAll = new StringBuilder();
		StringBuilder pLast = new StringBuilder();
		for (int i = 0; i < aWords.Count; i++)
		{
			string sWord = aWords[i].Value;
			pAll.Append(SingularWord(sWord));
			pLast.Append(i == aWords.Count - 1 ? SingularWord(sWord) : sWord);
		}
		aResult.Add(pAll.ToString());
		if (!aResult.Contains(pLast.ToString()))
			aResult.Add(pLast.ToString());
		if (!aResult.Contains(sPlural))
			aResult.Add(sPlural);
		return aResult;
	}

	public static string SingularWord(string sWord)
	{
		if (sWord.EndsWith("ies") && sWord.Length > 3)
			return sWord.Substring(0, sWord.Length - 3) + "y";
		if (sWord.EndsWith("xes") || sWord.EndsWith("sses") || sWord.EndsWith("ches") || sWord.EndsWith("shes") || sWord.EndsWith("zes"))
			return sWord.Substring(0, sWord.Length - 2);
		if (sWord.EndsWith("s") && !sWord.EndsWith("ss") && sWord.Length > 1)
			return sWord.Substring(0, sWord.Length - 1);
		return sWord;
	}

	/// <summary>
	/// Writes the data file (through a temporary file, so a crash never leaves half a file).
	/// </summary>
	public void Save()
	{
		string sTemp = m_sFile + ".tmp";
		XmlWriterSettings pSettings = new XmlWriterSettings();
		pSettings.Indent = true;
		pSettings.IndentChars = "  ";
		pSettings.Encoding = new UTF8Encoding(false);
		using (XmlWriter pWriter = XmlWriter.Create(sTemp, pSettings))
			m_pDocument.Save(pWriter);
		if (File.Exists(m_sFile))
			File.Delete(m_sFile);
		File.Move(sTemp, m_sFile);
	}

	/// <summary>
	/// Values are opaque strings; "1" and "1.0" or "True" and "true" still count as the same.
	/// </summary>
	public static bool SameValue(string sA, string sB)
	{
		if (sA == null || sB == null)
			return sA == sB;
		if (string.Equals(sA, sB, StringComparison.Ordinal))
			return true;
		decimal iA, iB;
		if (decimal.TryParse(sA, NumberStyles.Number, CultureInfo.InvariantCulture, out iA) && decimal.TryParse(sB, NumberStyles.Number, CultureInfo.InvariantCulture, out iB))
			return iA == iB;
		bool bA, bB;
		if (bool.TryParse(sA, out bA) && bool.TryParse(sB, out bB))
			return bA == bB;
		return false;
	}

	/// <summary>
	/// Compares two dates written as CXml.ObjToXml writes them (yyyy-MM-ddTHH:mm:ss).
	/// </summary>
	public static int CompareDates(string sA, string sB)
	{
		DateTime pA, pB;
		if (DateTime.TryParse(sA, CultureInfo.InvariantCulture, DateTimeStyles.None, out pA) && DateTime.TryParse(sB, CultureInfo.InvariantCulture, DateTimeStyles.None, out pB))
			return pA.CompareTo(pB);
		return string.CompareOrdinal(sA, sB);
	}
}
