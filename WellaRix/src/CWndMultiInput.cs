/*
 * A reusable dialog, reached through one lazily created instance, that shows only the input groups
 * a caller switches on with the m_b flags: folder, partner, company/office/storage, item tree,
 * several checkboxes, a select list and free text. A caller resets it with ResetDefaults, sets
 * flags and values, then calls InitializeScreen to show or hide the matching containers,
 * InitializePartner to load the partner's title from the service, and InitializeItems to build the
 * item tree. Tree check events call InitializeItems again, and m_bEventsDisabled guards against
 * re-entry while nodes are being rebuilt. Resizing writes the window state and size to the saved
 * options. The initializers and handlers catch their own exceptions and report them through CDebug
 * instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Web.Services;
using System.Security.Cryptography;
using Microsoft.Win32;


internal partial class CWndMultiInput : CWindow
{

	static CWndMultiInput() { }

	/// <summary>
	/// Backing field for Instance, created on the first access to Instance and then reused by every
	/// later caller.
	/// </summary>
	public static CWndMultiInput m_pInstance;

	public string m_sText;
	public string m_sDescription;
	public int m_iDescriptionHeight;

	public CPanel m_pLayout;
	public CButton m_pSubmit;

	public bool m_bFolder;
	public string m_sFolderText;
	public string m_sFolderDescription;

	public string m_sFolder;
	public CTextBox m_pFolder;
	public CButton m_pFolderSearch;

	public bool m_bPartner;
	public string m_sPartnerDescription;
	public int m_iPartnerType;
	public bool m_bPartnerSelectCostCenter;

	/// <summary>
	/// Boxed partner id, or null for no partner; InitializePartner clears it when the service has
	/// no matching partner.
	/// </summary>
	public ValueType m_iPartner;
	public ValueType m_iPartnersCostCenter;

	public CTextBox m_pPartnerSearch;

	/// <summary>
	/// Partner element from the last InitializePartner lookup, or null when there is no partner or
	/// the lookup found none.
	/// </summary>
	public XmlElement m_pXmlPartner;

	public bool m_bCompany;
	public bool m_bCompanyLocked;
	public string m_sCompanyDescription;

	public ValueType m_iCompany;

	public CComboBox m_pCompany;

	public bool m_bOffice;

	public ValueType m_iOffice;

	public CComboBox m_pOffice;

	public bool m_bStorage;
	/// <summary>
	/// When set and no office is chosen, InitializeScreen shows the external storage text box
	/// instead of the storage combo.
	/// </summary>
	public bool m_bStorageAllowExternal;

	public ValueType m_iStorage;
	public string m_sStorageExternal;

	public CComboBox m_pStorage;
	public CTextBox m_pStorageExternal;

	public bool m_bItems;
	public bool m_bItemsAllowAll;
	public bool m_bItemsAllowSpecificGroups;

	/// <summary>
	/// Check states remembered across tree rebuilds: InitializeItems copies them from the old nodes
	/// before clearing the tree and applies them to the new nodes.
	/// </summary>
	public bool m_bAllItems;
	public bool m_bSpecificGroups;
	/// <summary>
	/// Keyed by group id. Entries stay after their nodes are removed, so a group's check survives
	/// while the "specific groups" node is unchecked.
	/// </summary>
	public readonly Dictionary<int, bool> m_pSpecificGroups = new Dictionary<int, bool>();

	public CTreeView m_pItems;
	public CTreeNode m_pAllItemsNode;
	public CTreeNode m_pGroupsNode;
	/// <summary>
	/// Group id (boxed int) to tree node, replaced with a new table on each InitializeItems call.
	/// </summary>
	public Hashtable m_pGroupsNodes;

	/// <summary>
	/// Set while InitializeItems assigns Checked on new nodes, so OnAfterCheck ignores those
	/// programmatic checks instead of starting another rebuild.
	/// </summary>
	public bool m_bEventsDisabled;


	public bool m_bExportOpalOpPIS;
	public bool m_bExportOpalOpPISNett;
	public bool m_bExportOpalOpPISCurrentItemCipher;
	public CCheckBox m_pExportOpalOpPISNett;
	public CCheckBox m_pExportOpalOpPISCurrentItemCipher;

	public bool m_bLastInputValueNett;
	public bool m_bUseLastInputValueNett;
	public CCheckBox m_pLastInputValueNett;

	public bool m_bItemsWithNormativesOnly;
	public bool m_bUseItemsWithNormativesOnly;
	public CCheckBox m_pItemsWithNormativesOnly;

	public bool m_bImportNormativesByAmount;
	public bool m_bUseImportNormativesByAmount;
	public CCheckBox m_pImportNormativesByAmount;

	public bool m_bSelect;
	public string m_sSelectDescription;

	public CComboBox m_pSelect;
	public object m_pSelectValue;

	public bool m_bCustomText;
	public string m_sCustomTextDescription;

	public CTextBox m_pCustomText;
	public string m_sCustomTextValue;


	/// <summary>
	/// If construction throws, the error is reported and null is returned; m_pInstance stays null,
	/// so the next access tries to construct again.
	/// </summary>
	public static CWndMultiInput Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
				{
					m_pInstance = new CWndMultiInput();
				}
			}
			catch (Exception e)
			{
				string Exception = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(Exception);
				CDebug.Write(Exception);
				CDebug.SendMail("Debug report", Exception);
				CDebug.Show(Exception, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	/// <summary>
	/// Turns every option flag off and clears every value, so the shared instance does not carry
	/// the previous caller's setup into the next use. It clears m_pSelect and m_pCustomText, so
	/// those controls must already exist; otherwise the exception is reported and the fields after
	/// that point are not reset.
	/// </summary>
	public void ResetDefaults()
	{
		try
		{
			m_sText = "";
			m_sDescription = null;
			m_iDescriptionHeight = 22;

			m_bFolder = false;

			m_sFolderText = null;
			m_sFolderDescription = null;

			m_sFolder = null;

			m_bPartner = false;

			m_sPartnerDescription = null;
			m_iPartnerType = 1;
			m_bPartnerSelectCostCenter = false;

			m_iPartner = null;
			m_iPartnersCostCenter = null;

			m_bCompany = false;
			m_bCompanyLocked = false;

			m_sCompanyDescription = null;

			m_iCompany = null;

			m_bOffice = false;

			m_iOffice = null;

			m_bStorage = false;
			m_bStorageAllowExternal = false;

			m_iStorage = null;
			m_sStorageExternal = null;

			m_bItems = false;
			m_bItemsAllowAll = false;
			m_bItemsAllowSpecificGroups = false;

			m_bAllItems = false;
			m_bSpecificGroups = false;

			// Clearing the remembered group checks keeps one use's group selection from appearing
			// as pre-checked in the next.
			m_pSpecificGroups.Clear();

			m_bExportOpalOpPIS = false;
			m_bExportOpalOpPISNett = false;
			m_bExportOpalOpPISCurrentItemCipher = false;

			m_bLastInputValueNett = false;
			m_bUseLastInputValueNett = false;

			m_bItemsWithNormativesOnly = false;
			m_bUseItemsWithNormativesOnly = false;

			m_bImportNormativesByAmount = false;
			m_bUseImportNormativesByAmount = false;

			m_bSelect = false;
			m_sSelectDescription = null;
			m_pSelectValue = null;
			m_pSelect.Items.Clear();

			m_bCustomText = false;
			m_sCustomTextDescription = null;
			m_sCustomTextValue = null;
			m_pCustomText.m_pValue = null;
		}
		catch (Exception e)
		{
			string Exception = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(Exception);
			CDebug.Write(Exception);
			CDebug.SendMail("Debug report", Exception);
			CDebug.Show(Exception, CDebug.Error);
		}
	}

	/// <summary>
	/// Sets only container visibility from the flags; the flags must be set first. Each group has a
	/// content container and a break container that are toggled together.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			if (m_bFolder)
			{
				m_pLayout["pFolderContainer"].m_bVisible = true;
				m_pLayout["pFolderBreakContainer"].m_bVisible = true;
			}
			else
			{
				m_pLayout["pFolderContainer"].m_bVisible = false;
				m_pLayout["pFolderBreakContainer"].m_bVisible = false;
			}

			// The company row also appears when only office or storage is requested, and the
			// office row appears when storage is requested, so each lower choice has its parent
			// rows shown.
			if (m_bCompany || m_bOffice || m_bStorage)
			{
				m_pLayout["pCompanyContainer"].m_bVisible = true;
				m_pLayout["pCompanyBreakContainer"].m_bVisible = true;
			}
			else
			{
				m_pLayout["pCompanyContainer"].m_bVisible = false;
				m_pLayout["pCompanyBreakContainer"].m_bVisible = false;
			}

			if (m_bOffice || m_bStorage)
			{
				m_pLayout["pOfficeContainer"].m_bVisible = true;
				m_pLayout["pOfficeBreakContainer"].m_bVisible = true;
			}
			else
			{
				m_pLayout["pOfficeContainer"].m_bVisible = false;
				m_pLayout["pOfficeBreakContainer"].m_bVisible = false;
			}

			bool bStorage = false;
			bool bStorageExternal = false;

			// Storage is shown either as the combo or as the external text box, never both. For
			// example, with m_bStorage and m_bStorageAllowExternal both true and no office chosen,
			// only the external box shows; once an office is chosen, only the combo shows.
			if (m_bStorage)
			{
				if (m_bStorageAllowExternal)
				{
					if (m_pOffice.m_pValue == null)
					{
						bStorageExternal = true;
					}
					else
					{
						bStorage = true;
					}
				}
				else
				{
					bStorage = true;
				}
			}

			m_pLayout["pStorageContainer"].m_bVisible = bStorage;
			m_pLayout["pStorageBreakContainer"].m_bVisible = bStorage;

			// The external storage container has no break container of its own to toggle.
			m_pLayout["pStorageExternalContainer"].m_bVisible = bStorageExternal;

			if (m_bPartner)
			{
				m_pLayout["pPartnerContainer"].m_bVisible = true;
				m_pLayout["pPartnerBreakContainer"].m_bVisible = true;
			}
			else
			{
				m_pLayout["pPartnerContainer"].m_bVisible = false;
				m_pLayout["pPartnerBreakContainer"].m_bVisible = false;
			}

			if (m_bItems)
			{
				m_pLayout["pItemsContainer"].m_bVisible = true;
				m_pLayout["pItemsBreakContainer"].m_bVisible = true;
			}
			else
			{
				m_pLayout["pItemsContainer"].m_bVisible = false;
				m_pLayout["pItemsBreakContainer"].m_bVisible = false;
			}

			if (m_bExportOpalOpPIS)
			{
				m_pLayout["pExportOpalOpPISContainer"].m_bVisible = true;
				m_pLayout["pExportOpalOpPISBreakContainer"].m_bVisible = true;
			}
			else
			{
				m_pLayout["pExportOpalOpPISContainer"].m_bVisible = false;
				m_pLayout["pExportOpalOpPISBreakContainer"].m_bVisible = false;
			}

			if (m_bLastInputValueNett)
			{
				m_pLayout["pLastInputValueNettContainer"].m_bVisible = true;
				m_pLayout["pLastInputValueNettBreakContainer"].m_bVisible = true;
			}
			else
			{
				m_pLayout["pLastInputValueNettContainer"].m_bVisible = false;
				m_pLayout["pLastInputValueNettBreakContainer"].m_bVisible = false;
			}

			if (m_bItemsWithNormativesOnly)
			{
				m_pLayout["pItemsWithNormativesOnlyContainer"].m_bVisible = true;
				m_pLayout["pItemsWithNormativesOnlyBreakContainer"].m_bVisible = true;
			}
			else
			{
				m_pLayout["pItemsWithNormativesOnlyContainer"].m_bVisible = false;
				m_pLayout["pItemsWithNormativesOnlyBreakContainer"].m_bVisible = false;
			}

			if (m_bImportNormativesByAmount)
			{
				m_pLayout["pImportNormativesByAmountContainer"].m_bVisible = true;
				m_pLayout["pImportNormativesByAmountBreakContainer"].m_bVisible = true;
			}
			else
			{
				m_pLayout["pImportNormativesByAmountContainer"].m_bVisible = false;
				m_pLayout["pImportNormativesByAmountBreakContainer"].m_bVisible = false;
			}

			if (m_bSelect)
			{
				m_pLayout["pSelectContainer"].m_bVisible = true;
				m_pLayout["pSelectBreakContainer"].m_bVisible = true;
			}
			else
			{
				m_pLayout["pSelectContainer"].m_bVisible = false;
				m_pLayout["pSelectBreakContainer"].m_bVisible = false;
			}

			if (m_bCustomText)
			{
				m_pLayout["pCustomTextContainer"].m_bVisible = true;
				m_pLayout["pCustomTextBreakContainer"].m_bVisible = true;
			}
			else
			{
				m_pLayout["pCustomTextContainer"].m_bVisible = false;
				m_pLayout["pCustomTextBreakContainer"].m_bVisible = false;
			}
		}
		catch (Exception e)
		{
			string Exception = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(Exception);
			CDebug.Write(Exception);
			CDebug.SendMail("Debug report", Exception);
			CDebug.Show(Exception, CDebug.Error);
		}
	}

	/// <summary>
	/// Clears the shown partner, then, if an id is set, sends a GetPartners request for that id and
	/// puts the returned sTitle into the search box.
	/// </summary>
	public void InitializePartner()
	{
		try
		{
			m_pXmlPartner = null;

			// The box's own m_bEventsDisabled flag is raised around each programmatic assignment
			// and lowered again after it.
			m_pPartnerSearch.m_bEventsDisabled = true;
			m_pPartnerSearch.m_pValue = null;
			m_pPartnerSearch.m_bEventsDisabled = false;

			if (m_iPartner != null)
			{
				CCommunicationDocument pCommunicationIn = new CCommunicationDocument();

				pCommunicationIn["Packet"].AppendChild(pCommunicationIn.CreateElement("GetPartners"));
				pCommunicationIn["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));

				CCommunicationDocument pCommunicationOut = CManager.Send(CManager.m_pSession, pCommunicationIn, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

				m_pXmlPartner = pCommunicationOut["Packet"]["Partner"];

				// With no Partner element, both the partner id and its cost centre are cleared, so
				// an id that no longer resolves is not kept while the box stays empty.
				if (m_pXmlPartner == null)
				{
					m_iPartner = null;
					m_iPartnersCostCenter = null;
				}
				else
				{
					string sTitle = CXml.XmlToObj(typeof(string), m_pXmlPartner.Attributes["sTitle"].Value) as string;

					m_pPartnerSearch.m_bEventsDisabled = true;
					m_pPartnerSearch.m_pValue = sTitle;
					m_pPartnerSearch.m_bEventsDisabled = false;
				}
			}
		}
		catch (Exception e)
		{
			string Exception = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(Exception);
			CDebug.Write(Exception);
			CDebug.SendMail("Debug report", Exception);
			CDebug.Show(Exception, CDebug.Error);
		}
	}

	/// <summary>
	/// Builds the item tree: "all items" when m_bItemsAllowAll, "specific groups" when
	/// m_bItemsAllowSpecificGroups, with the service's groups under it while that node is checked.
	/// Checks already made in the tree are kept.
	/// </summary>
	public void InitializeItems()
	{
		try
		{
			// Cleared again in finally, so a failed rebuild still leaves tree events working.
			m_bEventsDisabled = true;

			// State is read only from nodes still attached to m_pItems.
			if (m_pAllItemsNode != null && m_pAllItemsNode.TreeView == m_pItems)
			{
				m_bAllItems = m_pAllItemsNode.Checked;
			}

			if (m_pGroupsNode != null && m_pGroupsNode.TreeView == m_pItems)
			{
				m_bSpecificGroups = m_pGroupsNode.Checked;
			}

			// Copies each group's state, checked or unchecked, before the tree is cleared; groups
			// without a node keep their older entries.
			if (m_pGroupsNodes != null)
			{
				foreach (DictionaryEntry pEntry in m_pGroupsNodes)
				{
					m_pSpecificGroups[(int)pEntry.Key] = ((TreeNode)pEntry.Value).Checked;
				}
			}

			m_pItems.Nodes.Clear();
			m_pGroupsNodes = new Hashtable();
			m_pAllItemsNode = null;
			m_pGroupsNode = null;

			if (m_bItemsAllowAll)
			{
				m_pAllItemsNode = new CTreeNode("AllItems", CTranslator.Translate("WndMultiInput_ALLITEMS", "Vsi artikli"));
				m_pAllItemsNode.Checked = m_bAllItems;
				m_pItems.Nodes.Add(m_pAllItemsNode);
			}

			if (m_bItemsAllowSpecificGroups)
			{
				m_pGroupsNode = new CTreeNode("Groups", CTranslator.Translate("WndMultiInput_GROUPS", "Določene skupine"));
				m_pGroupsNode.Checked = m_bSpecificGroups;
				m_pItems.Nodes.Add(m_pGroupsNode);

				// Groups are fetched from the service only while "specific groups" is checked. For
				// example, with group 5 checked, unchecking that node saves {5: true} and rebuilds
				// the tree without children; checking it again fetches the groups and shows group
				// 5 checked.
				if (m_bSpecificGroups)
				{
					CCommunicationDocument pCommunicationIn = new CCommunicationDocument();

					pCommunicationIn["Packet"].AppendChild(pCommunicationIn.CreateElement("GetGroups"));

					CCommunicationDocument pCommunicationOut = CManager.Send(CManager.m_pSession, pCommunicationIn, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

					if (pCommunicationOut != null)
					{
						foreach (XmlElement pGroup in pCommunicationOut["Packet"].SelectNodes("Group"))
						{
							object iGroup = CXml.XmlToObj(typeof(int), pGroup.GetAttribute("iGroup"));

							// Groups whose iGroup attribute does not convert to an int are
							// skipped.
							if (iGroup == null)
							{
								continue;
							}

							CTreeNode pNode = new CTreeNode("Group" + CXml.ObjToXml(iGroup), CXml.XmlToObj(typeof(string), pGroup.GetAttribute("sTitle")) as string);
							pNode.m_pData = iGroup;
							pNode.Checked = m_pSpecificGroups.ContainsKey((int)iGroup) && m_pSpecificGroups[(int)iGroup];
							m_pGroupsNode.Nodes.Add(pNode);
							m_pGroupsNodes[(int)iGroup] = pNode;
						}
					}

					// Expanded even when the request returned no groups.
					m_pGroupsNode.Expand();
				}
			}
		}
		catch (Exception e)
		{
			string Exception = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(Exception);
			CDebug.Write(Exception);
			CDebug.SendMail("Debug report", Exception);
			CDebug.Show(Exception, CDebug.Error);
		}
		finally
		{
			m_bEventsDisabled = false;
		}
	}

	public void OnShown(object sender, EventArgs e)
	{
		try
		{
		}
		catch (Exception ex)
		{
			string Exception = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(Exception);
			CDebug.Write(Exception);
			CDebug.SendMail("Debug report", Exception);
			CDebug.Show(Exception, CDebug.Error);
		}
	}

	public void OnClosing(object sender, CancelEventArgs e)
	{
		try
		{
		}
		catch (Exception ex)
		{
			string Exception = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(Exception);
			CDebug.Write(Exception);
			CDebug.SendMail("Debug report", Exception);
			CDebug.Show(Exception, CDebug.Error);
		}
	}

	/// <summary>
	/// For the folder search button, this opens a folder dialog starting at the current folder
	/// text. Cancelling returns before base.OnSubmit, so nothing more happens. Choosing OK stores
	/// the path and continues to base.OnSubmit. Any other sender goes straight to base.OnSubmit.
	/// </summary>
	public override void OnSubmit(object sender, EventArgs e)
	{
		try
		{
			if (sender == m_pFolderSearch)
			{
				FolderBrowserDialog pFolderBrowserDialog = new FolderBrowserDialog();

				// With a null or empty folder text, the dialog keeps its default start path.
				if (m_pFolder.m_pValue != null && !m_pFolder.m_pValue.Equals(""))
				{
					pFolderBrowserDialog.SelectedPath = m_pFolder.m_pValue as string;
				}

				pFolderBrowserDialog.Description = m_sFolderDescription;

				if (pFolderBrowserDialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}

				m_pFolder.m_pValue = pFolderBrowserDialog.SelectedPath;
			}

			base.OnSubmit(sender, e);
		}
		catch (Exception ex)
		{
			string Exception = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(Exception);
			CDebug.Write(Exception);
			CDebug.SendMail("Debug report", Exception);
			CDebug.Show(Exception, CDebug.Error);
		}
	}

	/// <summary>
	/// Only checks on the two top nodes trigger a rebuild. Checks on group nodes are read from
	/// those nodes at the next rebuild.
	/// </summary>
	public void OnAfterCheck(object sender, TreeViewEventArgs e)
	{
		try
		{
			if (m_bEventsDisabled)
			{
				return;
			}

			TreeNode pTreeNode = e.Node;

			// InitializeItems first reads the node's new Checked state, so the rebuild reflects
			// the check the user just made.
			if (pTreeNode == m_pAllItemsNode || pTreeNode == m_pGroupsNode)
			{
				InitializeItems();
			}
		}
		catch (Exception ex)
		{
			string Exception = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(Exception);
			CDebug.Write(Exception);
			CDebug.SendMail("Debug report", Exception);
			CDebug.Show(Exception, CDebug.Error);
		}
	}

	/// <summary>
	/// Runs on every resize: it writes the window state to the options and saves them, which needs
	/// a WndMultiInput element under Options.
	/// </summary>
	public void OnResize(object sender, EventArgs e)
	{
		try
		{
			bool bMaximized = WindowState == FormWindowState.Maximized;

			COptions.m_pOptions["Options"]["WndMultiInput"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));

			// Width and height are saved only when the window is not maximized, so the stored size
			// stays the restored size instead of the maximized one.
			if (!bMaximized)
			{
				COptions.m_pOptions["Options"]["WndMultiInput"].SetAttribute("iWidth", CXml.ObjToXml(Width));
				COptions.m_pOptions["Options"]["WndMultiInput"].SetAttribute("iHeight", CXml.ObjToXml(Height));
			}

			COptions.SaveOptions();
		}
		catch (Exception ex)
		{
			string Exception = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(Exception);
			CDebug.Write(Exception);
			CDebug.SendMail("Debug report", Exception);
			CDebug.Show(Exception, CDebug.Error);
		}
	}



}
