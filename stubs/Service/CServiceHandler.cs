// Stands in for the application server of WellaRix.exe (WellaRix/); the original server is not in
// the tree. This file answers one request Packet (README.md, "Service protocol"): it checks the session,
// runs each command element in order and puts the answers of all of them in the reply Packet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml;

internal class CServiceHandler
{
	public const string LOGIN_ERROR = "Napačno uporabniško ime ali geslo.";

	private class TSession
	{
		public string m_sCipher;
		public string m_sUsername;
		public string m_sComputer;
		public bool m_bAdmin;
		public bool m_bServiceUser;
	}

	private CServiceStore m_pStore;
	private Dictionary<string, TSession> m_pSessions = new Dictionary<string, TSession>(StringComparer.Ordinal);
	private object m_pLock = new object();

	public CServiceHandler(CServiceStore pStore)
	{
		m_pStore = pStore;
	}

	public static XmlDocument NewPacket()
	{
		XmlDocument pDocument = new XmlDocument();
		pDocument.AppendChild(pDocument.CreateXmlDeclaration("1.0", "utf-8", null));
		pDocument.AppendChild(pDocument.CreateElement("Packet"));
		return pDocument;
	}

	public static XmlDocument ErrorPacket(string sMessage)
	{
		XmlDocument pDocument = NewPacket();
		AppendError(pDocument, sMessage);
		return pDocument;
	}

	private static void AppendError(XmlDocument pReply, string sMessage)
	{
		XmlElement pError = pReply.CreateElement("Error");
		pError.SetAttribute("sMessage", sMessage);
		pReply.DocumentElement.AppendChild(pError);
	}

	private static List<XmlElement> ChildElements(XmlElement pParent)
	{
		List<XmlElement> aChildren = new List<XmlElement>();
		foreach (XmlNode pNode in pParent.ChildNodes)
			if (pNode is XmlElement)
				aChildren.Add((XmlElement)pNode);
		return aChildren;
	}

	/// <summary>
	/// Answers one request. The list of command names is returned for the log line.
	/// </summary>
	public XmlDocument Handle(XmlDocument pRequest, string sRemoteAddress, out string sCommands)
	{
		sCommands = "";
		lock (m_pLock)
		{
			XmlElement pPacket = pRequest.DocumentElement;
			if (pPacket == null || pPacket.Name != "Packet")
				return ErrorPacket("Zahteva ni paket (Packet).");

			List<XmlElement> aCommands = ChildElements(pPacket);
			bool bNeedsSession = aCommands.Count == 0;
			for (int i = 0; i < aCommands.Count; i++)
			{
				if (aCommands[i].Name != "Login" && aCommands[i].Name != "GetActivationCode")
					bNeedsSession = true;
				// The log line names each run of equal commands once: "AddPartner x400,GetPartners".
				int iRun = 1;
				while (i + 1 < aCommands.Count && aCommands[i + 1].Name == aCommands[i].Name)
				{
					i++;
					iRun++;
				}
				sCommands += (sCommands == "" ? "" : ",") + aCommands[i].Name + (iRun > 1 ? " x" + iRun : "");
			}

			TSession pSession = null;
			string sCipher = pPacket.GetAttribute("sCipher");
			if (sCipher != "")
				m_pSessions.TryGetValue(sCipher, out pSession);
			if (bNeedsSession && pSession == null)
				return ErrorPacket(sCipher == "" ? "Seja ni odprta. Prijavite se." : "Seja ni veljavna. Prijavite se ponovno.");

			XmlDocument pReply = NewPacket();
			bool bChanged = false;
			foreach (XmlElement pCommand in aCommands)
			{
				try
				{
					Execute(pPacket, pCommand, pReply, sRemoteAddress, ref bChanged);
				}
				catch (Exception e)
				{
					AppendError(pReply, pCommand.Name + ": " + e.Message);
				}
			}
			if (bChanged)
				m_pStore.Save();
			return pReply;
		}
	}

	private void Execute(XmlElement pPacket, XmlElement pCommand, XmlDocument pReply, string sRemoteAddress, ref bool bChanged)
	{
		string sName = pCommand.Name;
		string sTable;

		switch (sName)
		{
			case "Login":
				Login(pPacket, pCommand, pReply, sRemoteAddress, ref bChanged);
				return;
			case "GetActivationCode":
				GetActivationCode(pPacket, pReply, ref bChanged);
				return;
			case "GetSettings":
				GetKeyed(pCommand, pReply, "TSettings", "Setting", new string[] { "sValue", "aValue" });
				return;
			case "GetData":
				GetKeyed(pCommand, pReply, "TData", "Data", null);
				return;
			case "SetSettings":
				SetKeyed(pCommand, pReply, "TSettings", "Setting", ref bChanged);
				return;
			case "SetData":
				SetKeyed(pCommand, pReply, "TData", "Data", ref bChanged);
				return;
			case "EndOfStudy":
				EndOfStudy(pCommand, pReply);
				bChanged = true;
				return;
			case "GetTranslations":
				// CPageTranslations asks for the translations of one field of a registry table;
				// without the two languages it is the plain Get of stored Translation rows.
				if (pCommand.HasAttribute("sSourceLanguage") || pCommand.HasAttribute("sTargetLanguage"))
				{
					GetFieldTranslations(pCommand, pReply);
					return;
				}
				break;
			case "SetTranslation":
				SetTranslation(pCommand, pReply, ref bChanged);
				return;
			case "GetServices":
				{
					// CPageServices reads Packet/Services/Service.
					XmlElement pServices = pReply.CreateElement("Services");
					pReply.DocumentElement.AppendChild(pServices);
					Get(pCommand, pServices, "TServices", "Services");
					return;
				}
			case "SetServiceUpgrade":
				SetServiceUpgrade(pCommand, pReply, ref bChanged);
				return;
			case "SyncService":
				SyncService(pCommand, pReply, ref bChanged);
				return;
			case "DeleteSyncQueue":
				DeleteSyncQueue(pCommand, pReply, ref bChanged);
				return;
			case "BookDocument":
				BookDocument(pCommand, pReply);
				bChanged = true;
				return;
			case "GetItemsCard":
				GetItemsCard(pCommand, pReply);
				return;
			case "UpdateItemsCard":
				UpdateItemsCard(pCommand, pReply);
				bChanged = true;
				return;
		}

		if (sName.StartsWith("Get") && (sTable = m_pStore.TableOfPlural(sName.Substring(3))) != null)
		{
			Get(pCommand, pReply.DocumentElement, sTable, sName.Substring(3));
			return;
		}
		if (sName.StartsWith("Add") && (sTable = m_pStore.TableOfSingular(sName.Substring(3))) != null)
		{
			// A document the client adds without iComputer belongs to the requesting workstation.
			if (sName == "AddDocument" && pCommand.GetAttribute("iComputer") == "")
			{
				XmlElement pComputer = FindComputer(pPacket);
				if (pComputer != null && pComputer.GetAttribute("iComputer") != "")
					pCommand.SetAttribute("iComputer", pComputer.GetAttribute("iComputer"));
			}
			Add(pCommand, pReply, sTable, sName.Substring(3));
			bChanged = true;
			return;
		}
		if (sName.StartsWith("Update") && (sTable = m_pStore.TableOfSingular(sName.Substring(6))) != null)
		{
			Update(pCommand, pReply, sTable, sName.Substring(6));
			bChanged = true;
			return;
		}
		if (sName.StartsWith("Delete") && (sTable = m_pStore.TableOfSingular(sName.Substring(6))) != null)
		{
			Delete(pCommand, pReply, sTable, sName.Substring(6));
			bChanged = true;
			return;
		}

		AppendError(pReply, "Unknown command " + sName + ".");
	}

	// ---------------------------------------------------------------- login, workstation

	/// <summary>
	/// The stored Computer whose sUsername/sPassword are the packet's sComputerUsername/sComputerPassword.
	/// </summary>
	private XmlElement FindComputer(XmlElement pPacket)
	{
		string sUsername = pPacket.GetAttribute("sComputerUsername");
		string sPassword = pPacket.GetAttribute("sComputerPassword");
		if (sUsername == "")
			return null;
		foreach (XmlElement pComputer in m_pStore.Rows("TComputers"))
			if (string.Equals(pComputer.GetAttribute("sUsername"), sUsername, StringComparison.OrdinalIgnoreCase) && pComputer.GetAttribute("sPassword") == sPassword)
				return pComputer;
		return null;
	}

	private void Login(XmlElement pPacket, XmlElement pCommand, XmlDocument pReply, string sRemoteAddress, ref bool bChanged)
	{
		string sUsername = pCommand.GetAttribute("sUsername");
		string sPassword = pCommand.GetAttribute("sPassword");
		bool bService = CServiceStore.SameValue(pCommand.GetAttribute("bService"), "true");

		XmlElement pComputer = null;
		if (!bService)
		{
			pComputer = FindComputer(pPacket);
			if (pComputer == null)
			{
				AppendError(pReply, LOGIN_ERROR);
				return;
			}
		}

		XmlElement pUser = null;
		if (sUsername != "")
			foreach (XmlElement pRow in m_pStore.Rows("TUsers"))
			{
				if (!string.Equals(pRow.GetAttribute("sUsername"), sUsername, StringComparison.OrdinalIgnoreCase) || pRow.GetAttribute("sPassword") != sPassword)
					continue;
				if (bService && !CServiceStore.SameValue(pRow.GetAttribute("bServiceUser"), "true"))
					continue;
				pUser = pRow;
				break;
			}
		if (pUser == null)
		{
			AppendError(pReply, LOGIN_ERROR);
			return;
		}

		TSession pSession = new TSession();
		pSession.m_sCipher = Guid.NewGuid().ToString("N");
		pSession.m_sUsername = pUser.GetAttribute("sUsername");
		pSession.m_bAdmin = CServiceStore.SameValue(pUser.GetAttribute("bAdmin"), "true");
		pSession.m_bServiceUser = bService;
		pSession.m_sComputer = pComputer == null ? null : pComputer.GetAttribute("sComputer");
		m_pSessions[pSession.m_sCipher] = pSession;

		// The last login of the workstation, as GetComputers{bExtendLastInfo} shows it.
		if (pComputer != null)
		{
			pComputer.SetAttribute("pLastLogin", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
			pComputer.SetAttribute("pLastAddress", sRemoteAddress ?? "");
			bChanged = true;
		}

		XmlElement pElement = pReply.CreateElement("Session");
		pElement.SetAttribute("sCipher", pSession.m_sCipher);
		pElement.SetAttribute("sUsername", pSession.m_sUsername);
		pElement.SetAttribute("sTitle", pUser.GetAttribute("sTitle"));
		pElement.SetAttribute("sUserCipher", pUser.GetAttribute("sCipher"));
		pElement.SetAttribute("bAdmin", pSession.m_bAdmin ? "true" : "false");
		pElement.SetAttribute("bServiceUser", pSession.m_bServiceUser ? "true" : "false");
		pReply.DocumentElement.AppendChild(pElement);
	}

	/// <summary>
	/// The activation code of the requesting workstation. A workstation that has none yet gets one
	/// (four digits, as CCommon.GenerateActivationCode makes them), stored on its Computer element.
	/// </summary>
	private void GetActivationCode(XmlElement pPacket, XmlDocument pReply, ref bool bChanged)
	{
		XmlElement pComputer = FindComputer(pPacket);
		if (pComputer == null)
		{
			AppendError(pReply, "Delovna postaja ni registrirana.");
			return;
		}
		string sCode = pComputer.GetAttribute("sActivationCode");
		if (sCode == "")
		{
			byte[] aRandom = new byte[4];
			using (RNGCryptoServiceProvider pRandom = new RNGCryptoServiceProvider())
				pRandom.GetBytes(aRandom);
			sCode = (1000 + (int)(BitConverter.ToUInt32(aRandom, 0) % 8999)).ToString(CultureInfo.InvariantCulture);
			pComputer.SetAttribute("sActivationCode", sCode);
			bChanged = true;
		}
		XmlElement pElement = pReply.CreateElement("ActivationCode");
		pElement.SetAttribute("sCode", sCode);
		// CManager.ServicePassword and CWndLogin read the code from sActivationCode.
		pElement.SetAttribute("sActivationCode", sCode);
		pReply.DocumentElement.AppendChild(pElement);
	}

	// ---------------------------------------------------------------- settings and data (by sKey)

	/// <summary>
	/// GetSettings / GetData: the stored Setting / Data elements with the command's sKey (all of them
	/// without sKey). A missing setting is answered with empty values; a missing Data element is not
	/// answered at all (CManager.GetData reads "no Data element" as "no data").
	/// </summary>
	private void GetKeyed(XmlElement pCommand, XmlDocument pReply, string sTable, string sSingular, string[] aAlways)
	{
		string sKey = pCommand.GetAttribute("sKey");
		bool bFound = false;
		foreach (XmlElement pRow in m_pStore.Rows(sTable))
		{
			if (sKey != "" && pRow.GetAttribute("sKey") != sKey)
				continue;
			bFound = true;
			XmlElement pCopy = pReply.ImportNode(pRow, true) as XmlElement;
			if (sSingular == "Data")
			{
				// CManager reads aData; the protocol names aValue: both carry the same bytes.
				if (!pCopy.HasAttribute("aData"))
					pCopy.SetAttribute("aData", pCopy.GetAttribute("aValue"));
				if (!pCopy.HasAttribute("aValue"))
					pCopy.SetAttribute("aValue", pCopy.GetAttribute("aData"));
			}
			if (aAlways != null)
				foreach (string sAttribute in aAlways)
					if (!pCopy.HasAttribute(sAttribute))
						pCopy.SetAttribute(sAttribute, "");
			pReply.DocumentElement.AppendChild(pCopy);
		}
		if (!bFound && sKey != "" && aAlways != null)
		{
			XmlElement pElement = pReply.CreateElement(sSingular);
			pElement.SetAttribute("sKey", sKey);
			foreach (string sAttribute in aAlways)
				pElement.SetAttribute(sAttribute, "");
			pReply.DocumentElement.AppendChild(pElement);
		}
	}

	/// <summary>
	/// SetSettings / SetData: stores the command as the Setting / Data element of its sKey.
	/// </summary>
	private void SetKeyed(XmlElement pCommand, XmlDocument pReply, string sTable, string sSingular, ref bool bChanged)
	{
		string sKey = pCommand.GetAttribute("sKey");
		if (sKey == "")
		{
			AppendError(pReply, pCommand.Name + ": sKey is missing.");
			return;
		}
		XmlElement pNew = Rename(pCommand, sSingular);
		XmlElement pOld = null;
		foreach (XmlElement pRow in m_pStore.Rows(sTable))
			if (pRow.GetAttribute("sKey") == sKey)
			{
				pOld = pRow;
				break;
			}
		if (pOld != null)
			m_pStore.Table(sTable).ReplaceChild(pNew, pOld);
		else
			m_pStore.Table(sTable).AppendChild(pNew);
		bChanged = true;
		pReply.DocumentElement.AppendChild(pReply.ImportNode(pNew, true));
	}

	// ---------------------------------------------------------------- translations of registry data

	/// <summary>
	/// The id of a registry row as translation keys carry it: the value of its key (KeyOf), the
	/// values joined by "." when the key has several attributes.
	/// </summary>
	private static string RowId(XmlElement pRow)
	{
		string sId = "";
		foreach (string sAttribute in KeyOf(pRow, pRow.Name))
			sId += (sId == "" ? "" : ".") + pRow.GetAttribute(sAttribute);
		return sId;
	}

	/// <summary>
	/// Splits a key prefix "TItems.sTitle." (or a key "TItems.sTitle.5") into table and field; the
	/// table must be one of the data file's tables.
	/// </summary>
	private static void SplitKey(string sKey, out string sTable, out string sField, out string sId)
	{
		string[] aParts = sKey.Split(new char[] { '.' }, 3);
		if (aParts.Length < 3 || aParts[0] == "" || aParts[1] == "" || Array.IndexOf(CServiceStore.m_aTables, aParts[0]) < 0)
			throw new ArgumentException("\"" + sKey + "\" is not a key of a registry field.");
		sTable = aParts[0];
		sField = aParts[1];
		sId = aParts[2];
	}

	/// <summary>
	/// The stored translation of sKey in sLanguage, or null.
	/// </summary>
	private XmlElement FindTranslation(string sKey, string sLanguage)
	{
		foreach (XmlElement pRow in m_pStore.Rows("TTranslations"))
			if (pRow.GetAttribute("sKey") == sKey && CServiceStore.SameValue(pRow.GetAttribute("sLanguage"), sLanguage))
				return pRow;
		return null;
	}

	/// <summary>
	/// GetTranslations{sSourceLanguage, sTargetLanguage} with KeySearch{sKeySearch="TItems.sTitle.*"}:
	/// one Translation{sKey, sCipher, sSourceValue, sTargetValue} per row of the table, keyed
	/// "TItems.sTitle.&lt;id&gt;". The source value is the stored translation, else the row's own
	/// value of the field; the target value is the stored translation, else empty.
	/// </summary>
	private void GetFieldTranslations(XmlElement pCommand, XmlDocument pReply)
	{
		string sSourceLanguage = pCommand.GetAttribute("sSourceLanguage");
		string sTargetLanguage = pCommand.GetAttribute("sTargetLanguage");
		foreach (XmlElement pSearch in ChildElements(pCommand))
		{
			string sPattern = pSearch.GetAttribute("sKeySearch");
			if (!sPattern.EndsWith(".*"))
				throw new ArgumentException("\"" + sPattern + "\" is not a search of a registry field.");
			string sPrefix = sPattern.Substring(0, sPattern.Length - 1);
			string sTable, sField, sId;
			SplitKey(sPrefix, out sTable, out sField, out sId);

			foreach (XmlElement pRow in m_pStore.Rows(sTable))
			{
				string sKey = sPrefix + RowId(pRow);
				XmlElement pSource = FindTranslation(sKey, sSourceLanguage);
				XmlElement pTarget = FindTranslation(sKey, sTargetLanguage);

				XmlElement pElement = pReply.CreateElement("Translation");
				pElement.SetAttribute("sKey", sKey);
				pElement.SetAttribute("sCipher", pRow.GetAttribute("sCipher"));
				pElement.SetAttribute("sSourceValue", pSource != null ? pSource.GetAttribute("sValue") : pRow.GetAttribute(sField));
				pElement.SetAttribute("sTargetValue", pTarget != null ? pTarget.GetAttribute("sValue") : "");
				pReply.DocumentElement.AppendChild(pElement);
			}
		}
	}

	/// <summary>
	/// SetTranslation{sKey="TItems.sTitle.5", sLanguage, sValue}: stores the value as the
	/// Translation row of sKey and sLanguage. The language must be a registry language and the
	/// key must name an existing row.
	/// </summary>
	private void SetTranslation(XmlElement pCommand, XmlDocument pReply, ref bool bChanged)
	{
		string sKey = pCommand.GetAttribute("sKey");
		string sLanguage = pCommand.GetAttribute("sLanguage");
		if (sKey == "" || sLanguage == "")
			throw new ArgumentException("sKey and sLanguage are required.");
		if (FindRow("TLanguages", "sLanguage", sLanguage) == null)
			throw new ArgumentException("language " + sLanguage + " is not a registry language.");
		string sTable, sField, sId;
		SplitKey(sKey, out sTable, out sField, out sId);
		if (!m_pStore.Rows(sTable).Exists(delegate (XmlElement pRow) { return RowId(pRow) == sId; }))
			throw new ArgumentException("the row " + sKey + " does not exist.");

		XmlElement pNew = m_pStore.Document.CreateElement("Translation");
		pNew.SetAttribute("sKey", sKey);
		pNew.SetAttribute("sLanguage", sLanguage);
		pNew.SetAttribute("sValue", pCommand.GetAttribute("sValue"));
		XmlElement pOld = FindTranslation(sKey, sLanguage);
		if (pOld != null)
			m_pStore.Table("TTranslations").ReplaceChild(pNew, pOld);
		else
			m_pStore.Table("TTranslations").AppendChild(pNew);
		bChanged = true;
		pReply.DocumentElement.AppendChild(pReply.ImportNode(pNew, true));
	}

	// ---------------------------------------------------------------- Get<Plural>

	/// <summary>
	/// Attributes that choose a form of the answer rather than rows; ignored when no stored row of
	/// the table carries them (bEmptyLanguages, bExtendOffice, sLanguage, iRegion ...).
	/// </summary>
	private static bool IsOption(string sAttribute)
	{
		if (sAttribute.Length > 1 && sAttribute[0] == 'b' && char.IsUpper(sAttribute[1]))
			return true;
		return sAttribute == "sLanguage" || sAttribute == "sAlternateLanguage" || sAttribute == "iRegion";
	}

	private void Get(XmlElement pCommand, XmlElement pTarget, string sTable, string sPlural)
	{
		List<XmlElement> aRows = m_pStore.Rows(sTable);

		// Children named like the rows are answer templates (GetDocuments' Document{...}); children
		// named Get... are nested requests (GetDocuments' GetOffices/GetCompanies). Other children
		// are alternatives of a filter: Type{iType=1}, Type{iType=3} keep rows with iType 1 or 3;
		// KeySearch{sKeySearch="TDocumentsItems.1.2.*"} matches with * as a wildcard.
		HashSet<string> aTemplates = new HashSet<string>(CServiceStore.SingularsOf(sPlural));
		foreach (XmlElement pRow in aRows)
			aTemplates.Add(pRow.Name);
		Dictionary<string, List<XmlElement>> aGroups = new Dictionary<string, List<XmlElement>>();
		foreach (XmlElement pChild in ChildElements(pCommand))
		{
			if (aTemplates.Contains(pChild.Name) || pChild.Name.StartsWith("Get"))
				continue;
			if (!aGroups.ContainsKey(pChild.Name))
				aGroups[pChild.Name] = new List<XmlElement>();
			aGroups[pChild.Name].Add(pChild);
		}

		foreach (XmlElement pRow in aRows)
		{
			if (!Matches(pRow, sTable, pCommand, aRows, aGroups))
				continue;
			XmlElement pCopy = pTarget.OwnerDocument.ImportNode(pRow, true) as XmlElement;
			if (sTable == "TDocuments")
				ExtendDocument(pCommand, pCopy);
			pTarget.AppendChild(pCopy);
		}
	}

	/// <summary>
	/// The value of a row's attribute; a document without iCompany belongs to the company of its office,
	/// one without iPartner to its Partner child's (GetDocuments iPartner, CPageSubscriptionItems).
	/// </summary>
	private string RowValue(XmlElement pRow, string sTable, string sAttribute)
	{
		if (pRow.HasAttribute(sAttribute))
			return pRow.GetAttribute(sAttribute);
		if (sTable == "TDocuments" && sAttribute == "iCompany" && pRow.GetAttribute("iOffice") != "")
		{
			XmlElement pOffice = FindRow("TOffices", "iOffice", pRow.GetAttribute("iOffice"));
			if (pOffice != null && pOffice.HasAttribute("iCompany"))
				return pOffice.GetAttribute("iCompany");
		}
		if (sTable == "TDocuments" && sAttribute == "iPartner" && pRow["Partner"] != null && pRow["Partner"].HasAttribute("iPartner"))
			return pRow["Partner"].GetAttribute("iPartner");
		return null;
	}

	private bool Matches(XmlElement pRow, string sTable, XmlElement pCommand, List<XmlElement> aRows, Dictionary<string, List<XmlElement>> aGroups)
	{
		foreach (XmlAttribute pAttribute in pCommand.Attributes)
		{
			string sName = pAttribute.Name;
			string sValue = pAttribute.Value;
			// An empty value is CXml.ObjToXml(null): nothing chosen, so no filter.
			if (sValue == "")
				continue;

			// A date range the rows don't carry as such applies to their creation date.
			if ((sName == "pFromDate" || sName == "pToDate") && !pRow.HasAttribute(sName))
			{
				// Log rows (GetLog) date from their login.
				string sDate = pRow.HasAttribute("pCreated") ? pRow.GetAttribute("pCreated") : pRow.HasAttribute("pLogin") ? pRow.GetAttribute("pLogin") : pRow.GetAttribute("pDate");
				if (sDate == "")
					return false;
				int iCompare = CServiceStore.CompareDates(sDate, sValue);
				if (sName == "pFromDate" ? iCompare < 0 : iCompare > 0)
					return false;
				continue;
			}

			if (IsOption(sName) && !aRows.Exists(delegate (XmlElement pOther) { return pOther.HasAttribute(sName); }))
				continue;

			string sRowValue = RowValue(pRow, sTable, sName);
			if (sRowValue == null || !CServiceStore.SameValue(sRowValue, sValue))
				return false;
		}

		foreach (List<XmlElement> aGroup in aGroups.Values)
		{
			bool bAny = false;
			foreach (XmlElement pAlternative in aGroup)
			{
				bool bAll = true;
				foreach (XmlAttribute pAttribute in pAlternative.Attributes)
				{
					if (pAttribute.Value == "")
						continue;
					if (!pRow.HasAttribute(pAttribute.Name) || !WildcardMatch(pAttribute.Value, pRow.GetAttribute(pAttribute.Name)))
					{
						bAll = false;
						break;
					}
				}
				if (bAll)
				{
					bAny = true;
					break;
				}
			}
			if (!bAny)
				return false;
		}
		return true;
	}

	private static bool WildcardMatch(string sPattern, string sValue)
	{
		if (sPattern.IndexOf('*') < 0)
			return CServiceStore.SameValue(sPattern, sValue);
		return Regex.IsMatch(sValue, "^" + Regex.Escape(sPattern).Replace("\\*", ".*") + "$", RegexOptions.Singleline);
	}

	/// <summary>
	/// GetDocuments{bExtendOffice, bExtendCompany, bExtendCashier}: the document's Office, Company
	/// and Cashier are added to it as child elements.
	/// </summary>
	private void ExtendDocument(XmlElement pCommand, XmlElement pDocument)
	{
		string sOffice = pDocument.GetAttribute("iOffice");
		string sCompany = pDocument.GetAttribute("iCompany");
		XmlElement pOffice = sOffice == "" ? null : FindRow("TOffices", "iOffice", sOffice);
		if (sCompany == "" && pOffice != null)
			sCompany = pOffice.GetAttribute("iCompany");

		if (CServiceStore.SameValue(pCommand.GetAttribute("bExtendOffice"), "true") && pOffice != null && pDocument["Office"] == null)
			pDocument.AppendChild(pDocument.OwnerDocument.ImportNode(pOffice, true));
		if (CServiceStore.SameValue(pCommand.GetAttribute("bExtendCompany"), "true") && sCompany != "" && pDocument["Company"] == null)
		{
			XmlElement pCompany = FindRow("TCompanies", "iCompany", sCompany);
			if (pCompany != null)
				pDocument.AppendChild(pDocument.OwnerDocument.ImportNode(pCompany, true));
		}
		if (CServiceStore.SameValue(pCommand.GetAttribute("bExtendCashier"), "true") && pDocument.GetAttribute("iCashier") != "" && pDocument["Cashier"] == null)
		{
			XmlElement pCashier = FindRow("TCashiers", "iCashier", pDocument.GetAttribute("iCashier"));
			if (pCashier != null)
				pDocument.AppendChild(pDocument.OwnerDocument.ImportNode(pCashier, true));
		}
	}

	private XmlElement FindRow(string sTable, string sAttribute, string sValue)
	{
		foreach (XmlElement pRow in m_pStore.Rows(sTable))
			if (CServiceStore.SameValue(pRow.GetAttribute(sAttribute), sValue))
				return pRow;
		return null;
	}

	// ---------------------------------------------------------------- booking (stock documents)

	/// <summary>
	/// How a booked document of a type moves the stock of its storage (iStorage): + in, - out. A
	/// transfer (10) takes them out of its storage; the goods receipt made from it at the target brings them in.
	/// A receipt (1) takes its goods out of its cashier's storage; its storno, with negative amounts, brings them back.
	/// </summary>
	private static readonly Dictionary<int, int> m_pStockSigns = new Dictionary<int, int>()
	{
		{ 1, -1 },
		{ 2, 1 },
		{ 10, -1 },
		{ 12, 1 },
		{ 15, -1 },
		{ 20, -1 },
		{ 21, -1 },
		{ 34, 1 },
		{ 23, 1 },
		{ 24, -1 },
		{ 25, -1 },
		{ 26, 1 },
		{ 29, 1 },
		{ 35, -1 },
		{ 8, 0 },
		{ 36, 0 },
		{ 14, 0 },
	};

	/// <summary>
	/// Booking a change record (8 Zap. o sprem. MP cen, 36 Zap. o sprem. DDV) gives each item (TItems)
	/// the value of this attribute of its Item line: the new retail price, the new VAT rate.
	/// </summary>
	/// <summary>
	/// The sign of the stock a document line moves: a service line (bService, as CPageItemsCards sets it)
	/// moves none; an exchange (29) takes its removed items (Item iType 28) out and brings the added ones
	/// in; a production order (12) brings in its products (iTargetType 1) and takes out the materials
	/// spent by their normatives (2) and the other spent items (3).
	/// </summary>
	private static int LineSign(int iType, XmlElement pItem)
	{
		if (CServiceStore.SameValue(pItem.GetAttribute("bService"), "true"))
			return 0;
		return (iType == 29 && pItem.GetAttribute("iType") == "28") || (iType == 12 && pItem.GetAttribute("iTargetType") != "1") ? -1 : m_pStockSigns[iType];
	}

	private static readonly Dictionary<int, string> m_pItemChanges = new Dictionary<int, string>()
	{
		{ 8, "iValue" },
		{ 36, "iOutputTaxPercent" },
	};

	/// <summary>
	/// BookDocument{iComputer, iSequence}: marks the document booked (bBooked) and moves the stock
	/// (TStock rows Stock{iItem, iStorage, iAmount}) by the amounts of its Item children and its
	/// TDocumentsItems rows, but for service lines (LineSign); a change record (m_pItemChanges) gives its items the new value of its
	/// Item lines; sign 0 of a stock taking (14): the amounts become the stock. A booked document
	/// can't be booked again.
	/// </summary>
	private void BookDocument(XmlElement pCommand, XmlDocument pReply)
	{
		List<XmlElement> aFound = RowsWithKey("TDocuments", new string[] { "iComputer", "iSequence" }, pCommand);
		if (aFound.Count == 0)
			throw new ArgumentException("Document " + pCommand.GetAttribute("iComputer") + "/" + pCommand.GetAttribute("iSequence") + " not found.");
		XmlElement pDocument = aFound[0];
		if (CServiceStore.SameValue(pDocument.GetAttribute("bBooked"), "true"))
			throw new ArgumentException("Dokument je že knjižen.");

		int iType, iSign;
		if (int.TryParse(pDocument.GetAttribute("iType"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iType) && m_pStockSigns.TryGetValue(iType, out iSign))
		{
			List<XmlElement> aItems = new List<XmlElement>();
			foreach (XmlNode pNode in pDocument.ChildNodes)
				if (pNode is XmlElement && pNode.Name == "Item")
					aItems.Add((XmlElement)pNode);
			aItems.AddRange(RowsWithKey("TDocumentsItems", new string[] { "iComputer", "iSequence" }, pDocument));
			foreach (XmlElement pItem in aItems)
			{
				decimal iAmount;
				if (pItem.GetAttribute("iItem") == "" || !decimal.TryParse(pItem.GetAttribute("iAmount"), NumberStyles.Number, CultureInfo.InvariantCulture, out iAmount) || CServiceStore.SameValue(pItem.GetAttribute("bService"), "true"))
					continue;
				MoveStock(pItem.GetAttribute("iItem"), pDocument.GetAttribute("iStorage"), LineSign(iType, pItem) * iAmount, iType == 14 ? (decimal?)iAmount : null);
			}
		}

		string sField;
		if (m_pItemChanges.TryGetValue(iType, out sField))
			foreach (XmlNode pNode in pDocument.ChildNodes)
			{
				XmlElement pLine = pNode as XmlElement;
				XmlElement pItem = pLine == null || pLine.Name != "Item" || !pLine.HasAttribute(sField) ? null : FindRow("TItems", "iItem", pLine.GetAttribute("iItem"));
				if (pItem != null)
					pItem.SetAttribute(sField, pLine.GetAttribute(sField));
			}

		pDocument.SetAttribute("bBooked", "true");
		pReply.DocumentElement.AppendChild(pReply.ImportNode(pDocument, true));
	}

	private void MoveStock(string sItem, string sStorage, decimal iAmount, decimal? iSetAmount = null)
	{
		if (sStorage == "")
			return;
		foreach (XmlElement pRow in m_pStore.Rows("TStock"))
			if (CServiceStore.SameValue(pRow.GetAttribute("iItem"), sItem) && CServiceStore.SameValue(pRow.GetAttribute("iStorage"), sStorage))
			{
				decimal iOld;
				decimal.TryParse(pRow.GetAttribute("iAmount"), NumberStyles.Number, CultureInfo.InvariantCulture, out iOld);
				pRow.SetAttribute("iAmount", (iSetAmount ?? iOld + iAmount).ToString(CultureInfo.InvariantCulture));
				return;
			}
		XmlElement pStock = m_pStore.Table("TStock").OwnerDocument.CreateElement("Stock");
		pStock.SetAttribute("iStock", NextFree("TStock", "iStock", null, null).ToString(CultureInfo.InvariantCulture));
		pStock.SetAttribute("iItem", sItem);
		pStock.SetAttribute("iStorage", sStorage);
		pStock.SetAttribute("iAmount", (iSetAmount ?? iAmount).ToString(CultureInfo.InvariantCulture));
		m_pStore.Table("TStock").AppendChild(pStock);
	}

	// ---------------------------------------------------------------- item card (CPageItemsCards)

	/// <summary>
	/// The booked stock documents (m_pStockSigns) of the office (and storage, when given) holding the
	/// item, oldest first, as the stock moved by them: sign by type as BookDocument moves it (a stock
	/// taking sets the stock, its change is the difference).
	/// </summary>
	private List<KeyValuePair<XmlElement, decimal>> ItemsCardLines(XmlElement pCommand)
	{
		string sItem = pCommand.GetAttribute("iItem");
		string sStorage = pCommand.GetAttribute("iStorage");
		List<XmlElement> aDocuments = new List<XmlElement>();
		foreach (XmlElement pDocument in m_pStore.Rows("TDocuments"))
		{
			int iType;
			if (!CServiceStore.SameValue(pDocument.GetAttribute("bBooked"), "true") || !int.TryParse(pDocument.GetAttribute("iType"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iType) || !m_pStockSigns.ContainsKey(iType))
				continue;
			if (pCommand.GetAttribute("iOffice") != "" && !CServiceStore.SameValue(RowValue(pDocument, "TDocuments", "iOffice"), pCommand.GetAttribute("iOffice")))
				continue;
			if (sStorage != "" && !CServiceStore.SameValue(pDocument.GetAttribute("iStorage"), sStorage))
				continue;
			aDocuments.Add(pDocument);
		}
		aDocuments.Sort(delegate (XmlElement pA, XmlElement pB) { return CServiceStore.CompareDates(pA.GetAttribute("pCreated"), pB.GetAttribute("pCreated")); });

		List<KeyValuePair<XmlElement, decimal>> aLines = new List<KeyValuePair<XmlElement, decimal>>();
		Dictionary<string, decimal> aStock = new Dictionary<string, decimal>();
		foreach (XmlElement pDocument in aDocuments)
		{
			int iType = int.Parse(pDocument.GetAttribute("iType"), CultureInfo.InvariantCulture);
			string sDocumentStorage = pDocument.GetAttribute("iStorage");
			foreach (XmlElement pItem in ChildElements(pDocument))
			{
				decimal iAmount;
				if (pItem.Name != "Item" || !CServiceStore.SameValue(pItem.GetAttribute("iItem"), sItem) || !decimal.TryParse(pItem.GetAttribute("iAmount"), NumberStyles.Number, CultureInfo.InvariantCulture, out iAmount))
					continue;
				decimal iOld;
				aStock.TryGetValue(sDocumentStorage, out iOld);
				decimal iDiff = iType == 14 && !CServiceStore.SameValue(pItem.GetAttribute("bService"), "true") ? iAmount - iOld : LineSign(iType, pItem) * iAmount;
				aStock[sDocumentStorage] = iOld + iDiff;
				aLines.Add(new KeyValuePair<XmlElement, decimal>(pItem, iDiff));
			}
		}
		return aLines;
	}

	/// <summary>
	/// GetItemsCard{iOffice, iItem, iStorage, pFromDate, pToDate}: ItemsCard{iItem, iOffice, iStorage,
	/// iStock} with the stock before the period, then each document of the period that moved the item
	/// (ItemsCardLines) with only the item's lines, each Item line with iAmountDiff, the stock it moved.
	/// </summary>
	private void GetItemsCard(XmlElement pCommand, XmlDocument pReply)
	{
		if (pCommand.GetAttribute("iItem") == "")
			throw new ArgumentException("iItem is missing.");
		List<KeyValuePair<XmlElement, decimal>> aLines = ItemsCardLines(pCommand);
		string sFromDate = pCommand.GetAttribute("pFromDate");
		string sToDate = pCommand.GetAttribute("pToDate");

		decimal iStock = 0;
		XmlElement pCard = pReply.CreateElement("ItemsCard");
		foreach (string sAttribute in new string[] { "iItem", "iOffice", "iStorage" })
			pCard.SetAttribute(sAttribute, pCommand.GetAttribute(sAttribute));
		pReply.DocumentElement.AppendChild(pCard);
		XmlElement pLast = null;
		XmlElement pCopy = null;
		foreach (KeyValuePair<XmlElement, decimal> pLine in aLines)
		{
			XmlElement pDocument = (XmlElement)pLine.Key.ParentNode;
			string sCreated = pDocument.GetAttribute("pCreated");
			if (sFromDate != "" && CServiceStore.CompareDates(sCreated, sFromDate) < 0)
			{
				iStock += pLine.Value;
				continue;
			}
			if (sToDate != "" && CServiceStore.CompareDates(sCreated, sToDate) > 0)
				continue;
			if (pDocument != pLast)
			{
				pCopy = pReply.CreateElement("Document");
				foreach (XmlAttribute pAttribute in pDocument.Attributes)
					pCopy.SetAttribute(pAttribute.Name, pAttribute.Value);
				if (pDocument["Partner"] != null)
					pCopy.AppendChild(pReply.ImportNode(pDocument["Partner"], true));
				pReply.DocumentElement.AppendChild(pCopy);
				pLast = pDocument;
			}
			XmlElement pItem = pReply.ImportNode(pLine.Key, true) as XmlElement;
			pItem.SetAttribute("iAmountDiff", pLine.Value.ToString(CultureInfo.InvariantCulture));
			pCopy.AppendChild(pItem);
		}
		pCard.SetAttribute("iStock", iStock.ToString(CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// UpdateItemsCard{iComputer, iSequence, iDocumentItem | iItem} with iStorage, iUpdateStockOrder or
	/// bService (CPageItemsCards' row actions): iStorage moves the document to that storage (a booked
	/// one takes its items' stock along); the others are stored on the document's Item line
	/// (iDocumentItem, else every line of iItem).
	/// </summary>
	private void UpdateItemsCard(XmlElement pCommand, XmlDocument pReply)
	{
		List<XmlElement> aFound = RowsWithKey("TDocuments", new string[] { "iComputer", "iSequence" }, pCommand);
		if (aFound.Count == 0)
			throw new ArgumentException("Document " + pCommand.GetAttribute("iComputer") + "/" + pCommand.GetAttribute("iSequence") + " not found.");
		XmlElement pDocument = aFound[0];
		// a booked document whose lines moved stock by their amounts (not a stock taking)
		int iType = 0;
		bool bBooked = CServiceStore.SameValue(pDocument.GetAttribute("bBooked"), "true") && int.TryParse(pDocument.GetAttribute("iType"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iType) && iType != 14 && m_pStockSigns.ContainsKey(iType);

		if (pCommand.GetAttribute("iStorage") != "")
		{
			string sOld = pDocument.GetAttribute("iStorage");
			string sNew = pCommand.GetAttribute("iStorage");
			if (FindRow("TStorages", "iStorage", sNew) == null)
				throw new ArgumentException("Storage iStorage=\"" + sNew + "\" not found.");
			if (!CServiceStore.SameValue(sOld, sNew) && bBooked)
				foreach (XmlElement pItem in ChildElements(pDocument))
				{
					decimal iAmount;
					if (pItem.Name != "Item" || pItem.GetAttribute("iItem") == "" || !decimal.TryParse(pItem.GetAttribute("iAmount"), NumberStyles.Number, CultureInfo.InvariantCulture, out iAmount))
						continue;
					MoveStock(pItem.GetAttribute("iItem"), sOld, -LineSign(iType, pItem) * iAmount);
					MoveStock(pItem.GetAttribute("iItem"), sNew, LineSign(iType, pItem) * iAmount);
				}
			pDocument.SetAttribute("iStorage", sNew);
		}

		// a booked line that becomes a service gives back the stock it moved, one that becomes material again moves it
		foreach (string sAttribute in new string[] { "iUpdateStockOrder", "bService" })
		{
			if (!pCommand.HasAttribute(sAttribute))
				continue;
			int iLines = 0;
			foreach (XmlElement pItem in ChildElements(pDocument))
			{
				if (pItem.Name != "Item")
					continue;
				if (pCommand.GetAttribute("iDocumentItem") != "" ? !CServiceStore.SameValue(pItem.GetAttribute("iDocumentItem"), pCommand.GetAttribute("iDocumentItem")) : !CServiceStore.SameValue(pItem.GetAttribute("iItem"), pCommand.GetAttribute("iItem")))
					continue;
				int iSign = bBooked ? LineSign(iType, pItem) : 0;
				pItem.SetAttribute(sAttribute, pCommand.GetAttribute(sAttribute));
				decimal iAmount;
				if (bBooked && decimal.TryParse(pItem.GetAttribute("iAmount"), NumberStyles.Number, CultureInfo.InvariantCulture, out iAmount))
					MoveStock(pItem.GetAttribute("iItem"), pDocument.GetAttribute("iStorage"), (LineSign(iType, pItem) - iSign) * iAmount);
				iLines++;
			}
			if (iLines == 0)
				throw new ArgumentException("the document has no such item line.");
		}
		pReply.DocumentElement.AppendChild(pReply.ImportNode(pDocument, true));
	}

	// ---------------------------------------------------------------- services (CPageServices, CWndSync)

	private XmlElement ServiceOf(XmlElement pCommand)
	{
		XmlElement pService = pCommand.GetAttribute("iService") == "" ? null : FindRow("TServices", "iService", pCommand.GetAttribute("iService"));
		if (pService == null)
			throw new ArgumentException("Service iService=\"" + pCommand.GetAttribute("iService") + "\" not found.");
		return pService;
	}

	/// <summary>
	/// SetServiceUpgrade iService bUpgrade: stores the flag GetServices shows as bUpgrade.
	/// </summary>
	private void SetServiceUpgrade(XmlElement pCommand, XmlDocument pReply, ref bool bChanged)
	{
		XmlElement pService = ServiceOf(pCommand);
		pService.SetAttribute("bUpgrade", CServiceStore.SameValue(pCommand.GetAttribute("bUpgrade"), "true") ? "true" : "false");
		bChanged = true;
		pReply.DocumentElement.AppendChild(pReply.ImportNode(pService, true));
	}

	/// <summary>
	/// The queue sizes GetServices shows, counted from the service's SyncQueue entries: documents
	/// (TDocuments, TDocumentsItems) wait in the low-priority queue, every other table in the
	/// top-priority one.
	/// </summary>
	private static void CountSyncQueues(XmlElement pService)
	{
		int iTop = 0;
		int iLow = 0;
		foreach (XmlElement pEntry in ChildElements(pService))
		{
			if (pEntry.Name != "SyncQueue")
				continue;
			string sTable = pEntry.GetAttribute("sTable");
			if (sTable == "TDocuments" || sTable == "TDocumentsItems")
				iLow++;
			else
				iTop++;
		}
		pService.SetAttribute("sTopPrioritySyncQueue", iTop.ToString(CultureInfo.InvariantCulture));
		pService.SetAttribute("sLowPrioritySyncQueue", iLow.ToString(CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// SyncService iService bSyncFrom [pDateFrom pDateTo] bUrgent bAll, Table{sTable}...: each table
	/// joins the service's queue with the request's direction and period.
	/// </summary>
	private void SyncService(XmlElement pCommand, XmlDocument pReply, ref bool bChanged)
	{
		XmlElement pService = ServiceOf(pCommand);
		List<XmlElement> aTables = ChildElements(pCommand);
		if (aTables.Count == 0)
			throw new ArgumentException("no Table given.");
		foreach (XmlElement pTable in aTables)
		{
			if (pTable.Name != "Table" || pTable.GetAttribute("sTable") == "")
				throw new ArgumentException("a Table without sTable.");
			XmlElement pEntry = pService.OwnerDocument.CreateElement("SyncQueue");
			pEntry.SetAttribute("sTable", pTable.GetAttribute("sTable"));
			foreach (string sAttribute in new string[] { "bSyncFrom", "pDateFrom", "pDateTo", "bUrgent", "bAll" })
				if (pCommand.HasAttribute(sAttribute))
					pEntry.SetAttribute(sAttribute, pCommand.GetAttribute(sAttribute));
			pService.AppendChild(pEntry);
		}
		CountSyncQueues(pService);
		bChanged = true;
		pReply.DocumentElement.AppendChild(pReply.ImportNode(pService, true));
	}

	/// <summary>
	/// DeleteSyncQueue iService: empties the service's queue.
	/// </summary>
	private void DeleteSyncQueue(XmlElement pCommand, XmlDocument pReply, ref bool bChanged)
	{
		XmlElement pService = ServiceOf(pCommand);
		foreach (XmlElement pEntry in ChildElements(pService))
			if (pEntry.Name == "SyncQueue")
				pService.RemoveChild(pEntry);
		CountSyncQueues(pService);
		bChanged = true;
		pReply.DocumentElement.AppendChild(pReply.CreateElement("Deleted"));
	}

	// ---------------------------------------------------------------- Add / Update / Delete<Singular>

	/// <summary>
	/// A copy of the command element in the data document, renamed to the row name, with its children.
	/// </summary>
	private XmlElement Rename(XmlElement pCommand, string sSingular)
	{
		XmlDocument pDocument = m_pStore.Document;
		XmlElement pRow = pDocument.CreateElement(sSingular);
		foreach (XmlAttribute pAttribute in pCommand.Attributes)
			pRow.SetAttribute(pAttribute.Name, pAttribute.Value);
		foreach (XmlNode pChild in pCommand.ChildNodes)
			pRow.AppendChild(pDocument.ImportNode(pChild, true));
		return pRow;
	}

	/// <summary>
	/// The key of a row as the command names it: Document by iComputer+iSequence (as DeleteDocument
	/// sends it), Setting and Data by sKey, otherwise s&lt;Singular&gt;, i&lt;Singular&gt; or the
	/// first attribute.
	/// </summary>
	private static string[] KeyOf(XmlElement pElement, string sSingular)
	{
		if (sSingular == "Document" && pElement.HasAttribute("iComputer") && pElement.HasAttribute("iSequence"))
			return new string[] { "iComputer", "iSequence" };
		if ((sSingular == "Setting" || sSingular == "Data") && pElement.HasAttribute("sKey"))
			return new string[] { "sKey" };
		if (sSingular != "TaxClause" && sSingular != "Template" && pElement.HasAttribute("s" + sSingular))
			return new string[] { "s" + sSingular };
		if (pElement.HasAttribute("i" + sSingular))
			return new string[] { "i" + sSingular };
		if (pElement.Attributes.Count > 0)
			return new string[] { pElement.Attributes[0].Name };
		return new string[0];
	}

	private List<XmlElement> RowsWithKey(string sTable, string[] aKey, XmlElement pKeySource)
	{
		List<XmlElement> aFound = new List<XmlElement>();
		foreach (XmlElement pRow in m_pStore.Rows(sTable))
		{
			bool bSame = true;
			foreach (string sAttribute in aKey)
				if (!pRow.HasAttribute(sAttribute) || !CServiceStore.SameValue(pRow.GetAttribute(sAttribute), pKeySource.GetAttribute(sAttribute)))
				{
					bSame = false;
					break;
				}
			if (bSame)
				aFound.Add(pRow);
		}
		return aFound;
	}

	private int NextFree(string sTable, string sAttribute, string sWithinAttribute, string sWithinValue)
	{
		int iMax = 0;
		foreach (XmlElement pRow in m_pStore.Rows(sTable))
		{
			if (sWithinAttribute != null && !CServiceStore.SameValue(pRow.GetAttribute(sWithinAttribute), sWithinValue))
				continue;
			int iValue;
			if (int.TryParse(pRow.GetAttribute(sAttribute), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue) && iValue > iMax)
				iMax = iValue;
		}
		return iMax + 1;
	}

	private void Add(XmlElement pCommand, XmlDocument pReply, string sTable, string sSingular)
	{
		XmlElement pRow = Rename(pCommand, sSingular);
		string[] aKey;

		if (sSingular == "Document")
		{
			// A new document gets the next sequence number of its workstation and, without a number
			// of its own, that sequence as its number (sDocument).
			if (pRow.GetAttribute("iSequence") == "")
				pRow.SetAttribute("iSequence", NextFree(sTable, "iSequence", "iComputer", pRow.GetAttribute("iComputer")).ToString(CultureInfo.InvariantCulture));
			if (pRow.GetAttribute("sDocument") == "")
				pRow.SetAttribute("sDocument", pRow.GetAttribute("iSequence"));
			aKey = new string[] { "iComputer", "iSequence" };
		}
		else if (sSingular == "Setting" || sSingular == "Data")
		{
			if (pRow.GetAttribute("sKey") == "")
				throw new ArgumentException("sKey is missing.");
			aKey = new string[] { "sKey" };
		}
		else if (sSingular != "TaxClause" && sSingular != "Template" && pRow.GetAttribute("s" + sSingular) != "")
			aKey = new string[] { "s" + sSingular };
		else
		{
			if (pRow.GetAttribute("i" + sSingular) == "")
				pRow.SetAttribute("i" + sSingular, NextFree(sTable, "i" + sSingular, null, null).ToString(CultureInfo.InvariantCulture));
			aKey = new string[] { "i" + sSingular };
		}

		if (RowsWithKey(sTable, aKey, pRow).Count > 0)
			throw new ArgumentException(sSingular + " " + KeyText(aKey, pRow) + " already exists.");

		m_pStore.Table(sTable).AppendChild(pRow);
		pReply.DocumentElement.AppendChild(pReply.ImportNode(pRow, true));
	}

	private void Update(XmlElement pCommand, XmlDocument pReply, string sTable, string sSingular)
	{
		string[] aKey = KeyOf(pCommand, sSingular);
		List<XmlElement> aFound = aKey.Length == 0 ? new List<XmlElement>() : RowsWithKey(sTable, aKey, pCommand);
		if (aFound.Count == 0)
			throw new ArgumentException(sSingular + " " + KeyText(aKey, pCommand) + " not found.");

		XmlElement pRow = Rename(pCommand, sSingular);
		// A document stored again without a number keeps the one it has.
		if (sSingular == "Document" && pRow.GetAttribute("sDocument") == "")
			pRow.SetAttribute("sDocument", aFound[0].GetAttribute("sDocument") != "" ? aFound[0].GetAttribute("sDocument") : aFound[0].GetAttribute("iSequence"));
		m_pStore.Table(sTable).ReplaceChild(pRow, aFound[0]);
		pReply.DocumentElement.AppendChild(pReply.ImportNode(pRow, true));
	}

	private void Delete(XmlElement pCommand, XmlDocument pReply, string sTable, string sSingular)
	{
		string[] aKey = KeyOf(pCommand, sSingular);
		if (aKey.Length == 0)
			throw new ArgumentException("the key of " + sSingular + " is missing.");

		foreach (XmlElement pRow in RowsWithKey(sTable, aKey, pCommand))
			pRow.ParentNode.RemoveChild(pRow);

		// The items of a deleted document go with it.
		if (sTable == "TDocuments" && pCommand.GetAttribute("iComputer") != "" && pCommand.GetAttribute("iSequence") != "")
			foreach (XmlElement pItem in RowsWithKey("TDocumentsItems", new string[] { "iComputer", "iSequence" }, pCommand))
				pItem.ParentNode.RemoveChild(pItem);

		pReply.DocumentElement.AppendChild(pReply.CreateElement("Deleted"));
	}

	// ---------------------------------------------------------------- EndOfStudy

	/// <summary>
	/// EndOfStudy{iCashier}{Delete{iType}..}{Undelete{iType}..} (CWndEndOfStudy): the documents of
	/// the cash register with a Delete type move, with their items, to TDeletedDocuments; the deleted
	/// ones with an Undelete type come back. Answers EndOfStudy{iCashier, iDeleted, iUndeleted}.
	/// </summary>
	private void EndOfStudy(XmlElement pCommand, XmlDocument pReply)
	{
		string sCashier = pCommand.GetAttribute("iCashier");
		if (sCashier == "")
			throw new ArgumentException("iCashier is missing.");
		if (FindRow("TCashiers", "iCashier", sCashier) == null)
			throw new ArgumentException("Cashier iCashier=\"" + sCashier + "\" not found.");

		int iDeleted = 0, iUndeleted = 0;
		XmlDocument pData = m_pStore.Document;
		foreach (XmlElement pType in ChildElements(pCommand))
		{
			string sType = pType.GetAttribute("iType");
			if (pType.Name == "Delete")
			{
				foreach (XmlElement pDocument in m_pStore.Rows("TDocuments"))
				{
					if (!CServiceStore.SameValue(pDocument.GetAttribute("iCashier"), sCashier) || !CServiceStore.SameValue(pDocument.GetAttribute("iType"), sType))
						continue;
					XmlElement pDeleted = Rename(pDocument, "DeletedDocument");
					XmlElement pItems = pData.CreateElement("Items");
					pDeleted.AppendChild(pItems);
					if (pDocument.GetAttribute("iComputer") != "" && pDocument.GetAttribute("iSequence") != "")
						foreach (XmlElement pItem in RowsWithKey("TDocumentsItems", new string[] { "iComputer", "iSequence" }, pDocument))
							pItems.AppendChild(pItem.ParentNode.RemoveChild(pItem));
					pDocument.ParentNode.RemoveChild(pDocument);
					m_pStore.Table("TDeletedDocuments").AppendChild(pDeleted);
					iDeleted++;
				}
			}
			else if (pType.Name == "Undelete")
			{
				foreach (XmlElement pDeleted in m_pStore.Rows("TDeletedDocuments"))
				{
					if (!CServiceStore.SameValue(pDeleted.GetAttribute("iCashier"), sCashier) || !CServiceStore.SameValue(pDeleted.GetAttribute("iType"), sType))
						continue;
					XmlElement pItems = pDeleted["Items"];
					if (pItems != null)
					{
						pDeleted.RemoveChild(pItems);
						foreach (XmlElement pItem in ChildElements(pItems))
							m_pStore.Table("TDocumentsItems").AppendChild(pItems.RemoveChild(pItem));
					}
					pDeleted.ParentNode.RemoveChild(pDeleted);
					m_pStore.Table("TDocuments").AppendChild(Rename(pDeleted, "Document"));
					iUndeleted++;
				}
			}
		}

		XmlElement pAnswer = pReply.CreateElement("EndOfStudy");
		pAnswer.SetAttribute("iCashier", sCashier);
		pAnswer.SetAttribute("iDeleted", iDeleted.ToString(CultureInfo.InvariantCulture));
		pAnswer.SetAttribute("iUndeleted", iUndeleted.ToString(CultureInfo.InvariantCulture));
		pReply.DocumentElement.AppendChild(pAnswer);
	}

	private static string KeyText(string[] aKey, XmlElement pElement)
	{
		string sText = "";
		foreach (string sAttribute in aKey)
			sText += (sText == "" ? "" : " ") + sAttribute + "=\"" + pElement.GetAttribute(sAttribute) + "\"";
		return sText;
	}
}
