/*
 * Runs a modal window in which the user picks cash registers from a tree of companies, offices and
 * cash registers. It then sends one EndOfStudy command per register, deleting the documents of the
 * chosen types and undoing earlier deletes of others. A caller sets m_iCompany, m_iOffice and
 * m_iCashier and calls ShowDialog. OnLoad then builds the tree from one server request, checks the
 * chosen node and calls InitializeDocumentTypes, which counts the registers' documents and deleted
 * documents per type. Checking nodes in the tree reruns that count through OnAfterCheck, except
 * while m_bEventsDisabled is set during OnLoad; F12 calls EndOfStudy and Escape closes the window.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

using System.Data.SqlClient;
using System.Windows.Forms;

using System.Net.NetworkInformation;

internal partial class CWndEndOfStudy : CWindow
{
	/// <summary>
	/// The single window object, reused across openings, so its fields and trees keep their last
	/// values until OnLoad runs again.
	/// </summary>
	public static CWndEndOfStudy m_pInstance;
	
	public CPanel m_pLayout;
	
	/// <summary>
	/// Boxed keys of the node to check on load. OnLoad compares them with Equals against the parsed
	/// iCompany, iOffice or iCashier attribute, so the boxed type has to match that value's type.
	/// Callers set all three before ShowDialog because the object is reused.
	/// </summary>
	public ValueType m_iCompany;
	public ValueType m_iOffice;
	public ValueType m_iCashier;
	
	/// <summary>
	/// Nodes of this tree carry their server XmlElement in Tag; in the two type trees, Tag holds
	/// the int document type.
	/// </summary>
	public CTreeView m_pCompanies;
	public CTreeView m_pDocumentTypesDelete;
	public CTreeView m_pDocumentTypesUndelete;
	
	/// <summary>
	/// True while OnLoad clears and fills the tree, so that OnAfterCheck does not send a document
	/// request for every node checked along the way.
	/// </summary>
	public bool m_bEventsDisabled = false;
	
	/// <summary>
	/// Builds the fixed layout and the three trees once; a second object created with new returns
	/// before building anything.
	/// </summary>
	public CWndEndOfStudy()
	{
		try
		{
			if (m_pInstance != null)
			{
				return;
			}
			
			m_pInstance = this;
			Size = new Size(780, 580);
			Load += OnLoad;
			Shown += OnShown;
			// Escape and F12 reach OnKeyDown through the form's own KeyDown.
			KeyDown += OnKeyDown;
			Text = CTranslator.Translate("WndEndOfStudy" + "_" + "4D4BF213", "Konec učenja");
			
			m_pLayout = new CPanel();
			// Puts the 300px company tree on the left, the delete and undelete type trees in two
			// equal halves on the right, and a 30px shortcut row at the bottom. The cell ids are
			// looked up below by name.
			m_pLayout.Initialize("<table cellpadding=\"0\" cellspacing=\"0\"><tr height=\"*\"><td width=\"*\" style=\"padding: 1px\"><table cellpadding=\"0\" cellspacing=\"1px\"><tr height=\"*\"><td id=\"pCompanies\" width=\"300px\"></td><td width=\"*\"><table cellspacing=\"1px\"><tr height=\"*\"><td width=\"50%\"><table><tr height=\"20px\"><td width=\"*\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndEndOfStudy" + "_" + "526C3341", "Dokumenti za izbris")) + "</td></tr><tr height=\"*\"><td width=\"*\" id=\"pDocumentTypesDelete\"></td></tr></table></td><td width=\"50%\"><table><tr height=\"20px\"><td width=\"*\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndEndOfStudy" + "_" + "526C3357", "Razveljavitev izbrisa dokumentov")) + "</td></tr><tr height=\"*\"><td width=\"*\" id=\"pDocumentTypesUndelete\"></td></tr></table></td></tr></table></td></tr></table></td></tr><tr height=\"30px\" id=\"pStatus\"><td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\"><table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td></tr></table></td></tr></table>");
			Controls.Add(m_pLayout);
			
			m_pCompanies = new CTreeView();
			m_pCompanies.CheckBoxes = true;
			m_pCompanies.m_bCheckParents = false;
			m_pCompanies.m_bCheckChilds = true;
			// Only this tree reacts to checks; the two type trees have no AfterCheck handler and
			// are read through CheckedTypes.
			m_pCompanies.AfterCheck += OnAfterCheck;
			m_pLayout["pCompanies"].Controls.Add(m_pCompanies);
			
			m_pDocumentTypesDelete = new CTreeView();
			m_pDocumentTypesDelete.CheckBoxes = true;
			m_pDocumentTypesDelete.m_bCheckParents = false;
			m_pDocumentTypesDelete.m_bCheckChilds = true;
			m_pLayout["pDocumentTypesDelete"].Controls.Add(m_pDocumentTypesDelete);
			
			m_pDocumentTypesUndelete = new CTreeView();
			m_pDocumentTypesUndelete.CheckBoxes = true;
			m_pDocumentTypesUndelete.m_bCheckParents = false;
			m_pDocumentTypesUndelete.m_bCheckChilds = true;
			m_pLayout["pDocumentTypesUndelete"].Controls.Add(m_pDocumentTypesUndelete);
			
			CPanel pShortcuts = new CPanel();
			pShortcuts.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcutsLeft\"></td><td width=\"200px\" id=\"pShortcutsRight\"></td></tr></table>");
			m_pLayout["pShortcuts"].Controls.Add(pShortcuts);
			
			FlowLayoutPanel pButtonFlow1 = new FlowLayoutPanel();
			pButtonFlow1.Dock = DockStyle.Fill;
			pShortcuts["pShortcutsLeft"].Controls.Add(pButtonFlow1);
			
			FlowLayoutPanel pButtonFlow2 = new FlowLayoutPanel();
			pButtonFlow2.Dock = DockStyle.Fill;
			pButtonFlow2.FlowDirection = FlowDirection.RightToLeft;
			pShortcuts["pShortcutsRight"].Controls.Add(pButtonFlow2);
			
			// Escape goes in the left group and F12 in the right-to-left group, which places F12
			// at the right edge.
			AddShortcutButton(pButtonFlow1, Keys.Escape, CTranslator.Translate("WndEndOfStudy" + "_" + "CANCELLOWER", "prekliči"));
			AddShortcutButton(pButtonFlow2, Keys.F12, CTranslator.Translate("WndEndOfStudy" + "_" + "SUBMITLOWER", "potrdi"));
		}
		catch (Exception x)
		{
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	public static CWndEndOfStudy Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
				{
					m_pInstance = new CWndEndOfStudy();
				}
				return m_pInstance;
			}
			catch (Exception x)
			{
				string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sData);
				CDebug.Write(sData);
				CDebug.SendMail("Debug report", sData);
				CDebug.Show(sData, CDebug.Error);
				return m_pInstance;
			}
		}
	}
	
	/// <summary>
	/// Fills the tree of companies, their offices and cash registers, checks the one the caller
	/// chose (m_iCashier, else m_iOffice, else m_iCompany) and lists its document types.
	/// </summary>
	public void OnLoad(object oClient, EventArgs e)
	{
		try
		{
			// Set before the trees are cleared and reset on every exit below, the catch included;
			// otherwise checks would stop refreshing the types for the rest of the shared window's
			// life.
			m_bEventsDisabled = true;
			m_pCompanies.Nodes.Clear();
			m_pDocumentTypesDelete.Nodes.Clear();
			m_pDocumentTypesUndelete.Nodes.Clear();
			
			CCommunicationDocument pRequest = new CCommunicationDocument();
			// Companies, offices and cash registers arrive in one round-trip, as three requests in
			// the same packet.
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCashiers"));
			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if (pReply == null)
			{
				m_bEventsDisabled = false;
				return;
			}
			
			// Each node keeps its Company, Office or Cashier element; offices hang under their
			// company and cash registers under their office.
			System.Collections.Generic.Dictionary<string, TreeNode> pCompanies = new System.Collections.Generic.Dictionary<string, TreeNode>();
			System.Collections.Generic.Dictionary<string, TreeNode> pOffices = new System.Collections.Generic.Dictionary<string, TreeNode>();
			TreeNode pChosen = null;
			// Three passes over the reply, in the order Company, Office, Cashier, so each parent
			// node exists before its children whatever order the reply uses. Parents are looked up
			// by the raw attribute text, so an office's iCompany must be written exactly as its
			// company's.
			foreach (string sName in new string[] { "Company", "Office", "Cashier" })
			{
				for (System.Xml.XmlElement pElement = pReply["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement)
				{
					if (pElement.Name != sName)
					{
						continue;
					}
					TreeNode pNode = new TreeNode(CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string);
					pNode.Tag = pElement;
					// The key attribute name is built from the pass: iCompany, iOffice or
					// iCashier.
					object iKey = CXml.XmlToObj(typeof(int), pElement.GetAttribute("i" + sName));
					if (sName == "Company")
					{
						m_pCompanies.Nodes.Add(pNode);
						pCompanies[pElement.GetAttribute("iCompany")] = pNode;
						// The chosen node follows the priority cashier, then office, then company.
						// For example, m_iCompany 3 with both others null chooses company 3, while
						// also setting m_iOffice makes only that office node eligible.
						if (m_iCashier == null && m_iOffice == null && m_iCompany != null && m_iCompany.Equals(iKey))
						{
							pChosen = pNode;
						}
					}
					else if (sName == "Office")
					{
						// An office whose company is not listed is dropped, and likewise a cash
						// register whose office is not listed.
						if (!pCompanies.ContainsKey(pElement.GetAttribute("iCompany")))
						{
							continue;
						}
						pCompanies[pElement.GetAttribute("iCompany")].Nodes.Add(pNode);
						pOffices[pElement.GetAttribute("iOffice")] = pNode;
						if (m_iCashier == null && m_iOffice != null && m_iOffice.Equals(iKey))
						{
							pChosen = pNode;
						}
					}
					else
					{
						if (!pOffices.ContainsKey(pElement.GetAttribute("iOffice")))
						{
							continue;
						}
						pOffices[pElement.GetAttribute("iOffice")].Nodes.Add(pNode);
						if (m_iCashier != null && m_iCashier.Equals(iKey))
						{
							pChosen = pNode;
						}
					}
				}
			}
			m_pCompanies.ExpandAll();
			
			// The tree checks the children of the chosen node itself.
			if (pChosen != null)
			{
				// Checked is set while events are still disabled, so the cascade to the children
				// does not call InitializeDocumentTypes for each node; a single call follows
				// below.
				pChosen.Checked = true;
				m_pCompanies.SelectedNode = pChosen;
			}
			
			m_bEventsDisabled = false;
			// Runs once, after the flag is reset, with the chosen node's cash registers checked.
			InitializeDocumentTypes();
		}
		catch (Exception x)
		{
			m_bEventsDisabled = false;
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	/// <summary>
	/// The Cashier elements of the checked cash registers.
	/// </summary>
	private System.Collections.Generic.List<System.Xml.XmlElement> CheckedCashiers()
	{
		System.Collections.Generic.List<System.Xml.XmlElement> aCashiers = new System.Collections.Generic.List<System.Xml.XmlElement>();
		// Only Cashier nodes count, so a checked company or office adds registers only through its
		// checked children.
		foreach (TreeNode pNode in m_pCompanies.CheckedNodes(true))
		{
			System.Xml.XmlElement pElement = pNode.Tag as System.Xml.XmlElement;
			if (pElement != null && pElement.Name == "Cashier")
			{
				aCashiers.Add(pElement);
			}
		}
		return aCashiers;
	}
	
	/// <summary>
	/// The document types (iType) checked in pTree.
	/// </summary>
	private static System.Collections.Generic.List<int> CheckedTypes(CTreeView pTree)
	{
		System.Collections.Generic.List<int> aTypes = new System.Collections.Generic.List<int>();
		foreach (TreeNode pNode in pTree.CheckedNodes(true))
		{
			// Nodes whose Tag is not an int are skipped.
			if (pNode.Tag is int)
			{
				aTypes.Add((int)pNode.Tag);
			}
		}
		return aTypes;
	}
	
	/// <summary>
	/// Title of a document type, as the document pages name them.
	/// </summary>
	private static string DocumentTypeTitle(int iType)
	{
		// A type missing from this switch shows its number; type 4, for example, reads "4".
		switch (iType)
		{
			case 1: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE1", "Račun");
			case 2: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE2", "Prevzemni list");
			case 3: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE3", "Dobavnica");
			case 5: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE5", "Predračun");
			case 6: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE6", "Avansni račun");
			case 7: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE7", "Zaključek");
			case 8: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE8", "Zap. o sprem. MP cen");
			case 9: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE9", "Nivelacija");
			case 10: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE10", "Premik");
			case 12: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE12", "Proizvod");
			case 13: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE13", "Faktura dobavnic");
			case 14: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE14", "Inventura");
			case 15: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE15", "Odpis blaga");
			case 16: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE16", "Blagajniški dnevnik");
			case 19: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE19", "Komisijska dobav.");
			case 20: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE20", "Lastna poraba");
			case 21: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE21", "Vračilo dobavitelju");
			case 22: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE22", "Odkup blaga");
			case 27: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE27", "Naročilo");
			case 29: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE29", "Zamenjava artiklov");
			case 30: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE30", "Potrdilo o vplačilu");
			case 31: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE31", "Dobavnica na recepcijo");
			case 32: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE32", "Potrdilo o koriščenju");
			case 34: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE34", "Odkupni blok");
			case 35: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE35", "Poraba materiala");
			case 36: return CTranslator.Translate("WndEndOfStudy" + "_" + "TYPE36", "Zap. o sprem. DDV");
		}
		return iType.ToString();
	}
	
	/// <summary>
	/// Lists the document types of the checked cash registers: the documents on the service under
	/// "Dokumenti za izbris", the ones deleted before under "Razveljavitev izbrisa dokumentov",
	/// each with its count. Types checked before stay checked.
	/// </summary>
	public void InitializeDocumentTypes()
	{
		try
		{
			// Checked types are read before the trees are cleared and are restored below by type
			// number.
			System.Collections.Generic.List<int> aCheckedDelete = CheckedTypes(m_pDocumentTypesDelete);
			System.Collections.Generic.List<int> aCheckedUndelete = CheckedTypes(m_pDocumentTypesUndelete);
			m_pDocumentTypesDelete.Nodes.Clear();
			m_pDocumentTypesUndelete.Nodes.Clear();
			
			System.Collections.Generic.List<System.Xml.XmlElement> aCashiers = CheckedCashiers();
			// With no register checked, both type trees stay empty and nothing is sent.
			if (aCashiers.Count == 0)
			{
				return;
			}
			
			CCommunicationDocument pRequest = new CCommunicationDocument();
			// Two requests per register, GetDocuments and GetDeletedDocuments, all in one packet.
			foreach (System.Xml.XmlElement pCashier in aCashiers)
			{
				System.Xml.XmlElement pGet = pRequest.CreateElement("GetDocuments");
				pGet.SetAttribute("iCashier", pCashier.GetAttribute("iCashier"));
				pRequest["Packet"].AppendChild(pGet);
				System.Xml.XmlElement pGetDeleted = pRequest.CreateElement("GetDeletedDocuments");
				pGetDeleted.SetAttribute("iCashier", pCashier.GetAttribute("iCashier"));
				pRequest["Packet"].AppendChild(pGetDeleted);
			}
			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if (pReply == null)
			{
				return;
			}
			
			// The answers come in the order asked: a cash register's documents, then its deleted ones.
			System.Collections.Generic.SortedDictionary<int, int> pDelete = new System.Collections.Generic.SortedDictionary<int, int>();
			System.Collections.Generic.SortedDictionary<int, int> pUndelete = new System.Collections.Generic.SortedDictionary<int, int>();
			for (System.Xml.XmlElement pElement = pReply["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement)
			{
				// Only the element name decides which tree counts an element, so counts merge
				// across registers. Three type 1 documents at one register and two at another show
				// as one type 1 node with count 5.
				if (pElement.Name != "Document" && pElement.Name != "DeletedDocument")
				{
					continue;
				}
				object iType = CXml.XmlToObj(typeof(int), pElement.GetAttribute("iType"));
				// Elements whose iType does not parse to a value are not counted.
				if (iType == null)
				{
					continue;
				}
				System.Collections.Generic.SortedDictionary<int, int> pCounts = pElement.Name == "DeletedDocument" ? pUndelete : pDelete;
				int iCount;
				// TryGetValue leaves iCount at 0 for a type seen for the first time.
				pCounts.TryGetValue((int)iType, out iCount);
				pCounts[(int)iType] = iCount + 1;
			}
			
			// SortedDictionary lists the types by ascending number, not by title.
			foreach (System.Collections.Generic.KeyValuePair<int, int> pType in pDelete)
			{
				TreeNode pNode = new TreeNode(DocumentTypeTitle(pType.Key) + " (" + pType.Value + ")");
				pNode.Tag = pType.Key;
				// Checked is set before the node is added; these trees have no AfterCheck handler,
				// so this sends nothing.
				pNode.Checked = aCheckedDelete.Contains(pType.Key);
				m_pDocumentTypesDelete.Nodes.Add(pNode);
			}
			foreach (System.Collections.Generic.KeyValuePair<int, int> pType in pUndelete)
			{
				TreeNode pNode = new TreeNode(DocumentTypeTitle(pType.Key) + " (" + pType.Value + ")");
				pNode.Tag = pType.Key;
				pNode.Checked = aCheckedUndelete.Contains(pType.Key);
				m_pDocumentTypesUndelete.Nodes.Add(pNode);
			}
		}
		catch (Exception x)
		{
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Deletes on the service the documents of the checked types of the checked cash registers and
	/// brings back the deleted ones of the types checked for undoing (one EndOfStudy command per
	/// cash register). False when nothing was chosen or the service refused.
	/// </summary>
	public bool EndOfStudy()
	{
		try
		{
			// Registers are checked first, then types; each missing choice shows its own message
			// and nothing is sent.
			System.Collections.Generic.List<System.Xml.XmlElement> aCashiers = CheckedCashiers();
			if (aCashiers.Count == 0)
			{
				CDebug.Show(CTranslator.Translate("WndEndOfStudy" + "_" + "NOCASHIER", "Blagajna ni izbrana."), CDebug.Error);
				return false;
			}
			System.Collections.Generic.List<int> aDelete = CheckedTypes(m_pDocumentTypesDelete);
			System.Collections.Generic.List<int> aUndelete = CheckedTypes(m_pDocumentTypesUndelete);
			if (aDelete.Count == 0 && aUndelete.Count == 0)
			{
				CDebug.Show(CTranslator.Translate("WndEndOfStudy" + "_" + "NOTYPE", "Vrsta dokumentov ni izbrana."), CDebug.Error);
				return false;
			}
			
			CCommunicationDocument pRequest = new CCommunicationDocument();
			foreach (System.Xml.XmlElement pCashier in aCashiers)
			{
				// Every register gets the same Delete and Undelete lists, including types that had
				// no documents at that register.
				System.Xml.XmlElement pCommand = pRequest.CreateElement("EndOfStudy");
				pCommand.SetAttribute("iCashier", pCashier.GetAttribute("iCashier"));
				foreach (int iType in aDelete)
				{
					System.Xml.XmlElement pType = pRequest.CreateElement("Delete");
					pType.SetAttribute("iType", CXml.ObjToXml(iType));
					pCommand.AppendChild(pType);
				}
				foreach (int iType in aUndelete)
				{
					System.Xml.XmlElement pType = pRequest.CreateElement("Undelete");
					pType.SetAttribute("iType", CXml.ObjToXml(iType));
					pCommand.AppendChild(pType);
				}
				pRequest["Packet"].AppendChild(pCommand);
			}
			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if (pReply == null)
			{
				// On a null reply the trees and their checks stay as they were, so F12 can be
				// pressed again.
				return false;
			}
			
			// The types are cleared so that a second F12 does not repeat the change.
			m_pDocumentTypesDelete.Nodes.Clear();
			m_pDocumentTypesUndelete.Nodes.Clear();
			// Because the trees are now empty, CheckedTypes returns nothing and the rebuilt counts
			// come back all unchecked.
			InitializeDocumentTypes();
			return true;
		}
		catch (Exception x)
		{
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
			return false;
		}
	}
	
	public void OnKeyDown(object oClient, KeyEventArgs e)
	{
		try
		{
			switch (e.KeyCode)
			{
				case Keys.Escape:
					// Setting DialogResult on a modal form closes it; Abort is what the caller of
					// ShowDialog receives.
					DialogResult = DialogResult.Abort;
					e.Handled = true;
					break;
				
				case Keys.F12:
					// The window stays open after F12, so the new counts can be reviewed or the
					// command repeated with other types.
					if (EndOfStudy())
					{
						CDebug.Show(CTranslator.Translate("WndEndOfStudy" + "_" + "4D4C0656", "Konec učenja je uspešno izveden."), CDebug.Notice);
					}
					e.Handled = true;
					break;
			}
		}
		catch (Exception x)
		{
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	public void OnShown(object oClient, EventArgs e)
	{
		try
		{
			// Brings the window to the front once it is shown.
			Activate();
		}
		catch (Exception x)
		{
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	public void OnAfterCheck(object oClient, TreeViewEventArgs e)
	{
		try
		{
			if (m_bEventsDisabled)
			{
				return;
			}
			
			// The progress window covers the request that InitializeDocumentTypes sends; that
			// method catches its own exceptions, so Hide runs after it.
			CWndProgress.Show(1000);
			InitializeDocumentTypes();
			CWndProgress.Hide();
		}
		catch (Exception x)
		{
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	/// <summary>
	/// This class frees nothing of its own here; the flag is passed on to the base.
	/// </summary>
	protected override void Dispose(bool bDisposing)
	{
		if (bDisposing)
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
}
