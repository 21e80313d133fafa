using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

partial class CWndAddItem : CWindow
{	
	/// <summary>
	/// One window per key, made on the first request and then reused for that key.
	/// </summary>
	public static readonly Dictionary<object, CWndAddItem> m_pInstances = new Dictionary<object, CWndAddItem>();

	public static CWndAddItem m_pInstance;
	
	public ValueType m_iItem;

	public string m_sTitle;
	public int m_iReduceSize;
	
	public CPanel m_pLayout;

	public CTextBox m_pCipher;
	public CTextBox m_pTitle;
	public CTextBox m_pInternalTitle;
	public CTextBox m_pDeclaration;
	public CTextBox m_pReceiptQuote;
	public CTextBox m_pDocumentsQuote;
	public CTextBox m_pWeight;
	public CComboBox m_pWeightUnit;
	public CTextBox m_pTouchTitle;
	public CCheckBox m_pTouchTitleDiff;
	public CTextBox m_pTicketTitle;
	public CCheckBox m_pTicketTitleDiff;
	public CComboBox m_pUnit;
	public CCheckBox m_pService;
	public CCheckBox m_pSubscription;
	public CCheckBox m_pAutoCipher;
	public CCheckBox m_pNormatives;
	public CComboBox m_pNormativesType;
	public CCheckBox m_pTransportPersons;
	public CCheckBox m_pSellable;
	public CComboBox m_pTax;
	public CComboBox m_pWeightType;
	public CTextBox m_pOldGroup;
	public CButton m_pSubmit;
	public CTextBox m_pSubscriptionDays;
	public CTextBox m_pSubscriptionMonths;
	public CTextBox m_pSubscriptionYears;
	public CCheckBox m_pUpdateTitle;
	public CComboBox m_pKSPrestigeGroup;

	public CTabControl m_pPages;

	public CCheckBox m_pBalanceExport;
	public CCheckBox m_pWeb;
	public CCheckBox m_pPackage;
	public CCheckBox m_pDisallowDiscounts;
	public CCheckBox m_pTickets;
	public CCheckBox m_pBuyerStats;
	
	public CComboBox m_pDepartment;

	public CTextBox m_pPlu;
	public CCheckBox m_pUserNecessary;

	public ContextMenuStrip m_pMenu;
	
	public CTextBox m_pExpirity;

	public CPaymentTerm m_pPaymentTerm;

	public Hashtable m_pCashiers;
	public Hashtable m_pOffices;

	public CCommunicationDocument m_pRUnits;
	public Hashtable m_pUnits;

	public FlowLayoutPanel m_pDeclarationTemplates;
	public ContextMenuStrip m_pMenuDeclarationTemplates;

	public CCheckBox m_pActive;

	public CComboBox m_pTaxClause;

	public CPanel m_pLayoutPriceList;
	public CDataGridView m_pPriceListGrid;
	public Hashtable m_pPriceListGridHash;
	public CTabPage m_pPagePriceList;
	public CTabPage m_pPageStock;

	public CTabPage m_pPageBarcodes;
	public CPanel m_pLayoutBarcodes;
	public CDataGridView m_pBarcodes;
	public CTextBox m_pBarcode;
	public CTextBox m_pBarcodeMultiplier;
	public CButton m_pBarcodeAdd;
	public CButton m_pBarcodeDelete;
	public CButton m_pAutoBarcode;
	public CComboBox m_pAutoBarcodeType;
	public bool m_bBarcodeChanges;

	public CTabPage m_pPagePartnersCiphers;
	public CPanel m_pLayoutPartnersCiphers;
	public CDataGridView m_pPartnersCiphers;
	public CTextBox m_pPartnersCipherCipher;
	public CTextBox m_pPartnersCipherPartnerSearch;
	public ValueType m_iPartnersCipherPartner;
	public XmlElement m_pXmlPartnersCipherPartner;
	public CButton m_pPartnersCipherAdd;
	public CButton m_pPartnersCipherDelete;
	public bool m_bPartnersCipherChanges;

	public CTabPage m_pPageUsersItemsData;
	public CPanel m_pLayoutUsersItemsData;
	public CDataGridView m_pUsersItemsDataGrid;

	public CTabPage m_pPageNormatives;
	public CPanel m_pLayoutNormatives;
	public ValueType m_iNormativesItem;
	public string m_sNormativesItemCipher;
	public string m_sNormativesItemTitle;
	public CDataGridView m_pNormativesGrid;
	public CTextBox m_pNormativesItemSearch;
	public CTextBox m_pNormativesAmount;
	public CLabel m_pNormativesUnit;
	public CButton m_pNormativesAdd;
	public CButton m_pNormativesDelete;
	public bool m_bNormativesChanges;
	public CButton m_pNormativesUpdate;

	public CTabPage m_pPageImages;
	public CPanel m_pLayoutImages;
	public CDataGridView m_pImages;
	public CButton m_pImageAddFromFile;
	public CButton m_pImageAddFromUrl;
	public CButton m_pImageDelete;
	public bool m_bImagesChanges;
	public CCheckBox m_pOptimizeImages;

	public CTabPage m_pPageTickets;
	public CPanel m_pLayoutTickets;
	public CComboBox m_pTicketsAmount;
	public CTabControl m_pTicketsPages;
	public readonly Dictionary<int, TTicketInfo> m_pTicketsInfo = new Dictionary<int, TTicketInfo>();

	public CTabPage m_pPageBuyerStats;
	public CPanel m_pLayoutBuyerStats;
	public CDataGridView m_pBuyerStatsGrid;

	public CComboBox m_pGroup;
	public readonly Dictionary<int, XmlElement> m_pGroups = new Dictionary<int, XmlElement>();
	public readonly Dictionary<int, TGroupProperty> m_pGroupProperties = new Dictionary<int, TGroupProperty>();

	public class TTicketInfo { public CTabPage m_pPage; public CPanel m_pLayout; public CDataGridView m_pDataGrid; }
	public class TGroupProperty { public ValueType m_iProperty; public XmlElement m_pXmlProperty; public CPanel.Element m_pContainer; public Label m_pTitle; public CComboBox m_pValue; }

	void ReleaseResources() { try { } catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); } }

	public static CWndAddItem get_Instance(Object pKey)
	{
		try { if (!m_pInstances.ContainsKey(pKey)) { m_pInstances[pKey] = (new CWndAddItem()); } } catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }

		return m_pInstances[pKey];
	}
	
	/// <summary>
	/// A single shared window, kept apart from the keyed ones in m_pInstances.
	/// </summary>
	public static CWndAddItem Instance { get { try { if (m_pInstance == null) { m_pInstance = (new CWndAddItem()); } } catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); } return m_pInstance; } }

	public void NormativesAdd()
	{
		try
		{
			// m_iNormativesItem is a boxed value, and null means no item has been picked yet.
			if (m_iNormativesItem == null) { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error); return; }

			if (m_pNormativesAmount.m_pValue == null) { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "4BBF2E95", "Količina ni vnešena."), CDebug.Error); return; }

			DataGridViewRow pNewRow = new DataGridViewRow();
			// Cell values go in grid column order: item id, cipher, title, amount, unit. A change
			// to the grid's columns has to follow this order.
			pNewRow.CreateCells(m_pNormativesGrid, new Object[] { m_iNormativesItem, m_sNormativesItemCipher, m_sNormativesItemTitle, m_pNormativesAmount.m_pValue, m_pNormativesUnit.Text });
			m_pNormativesGrid.Rows.Add(pNewRow);

			// Everything is cleared after the add so the next normative starts blank. Focus goes
			// back to the item search.
			m_iNormativesItem = null;
			m_sNormativesItemCipher = null;
			m_sNormativesItemTitle = null;
			m_pNormativesItemSearch.m_pValue = null;
			m_pNormativesAmount.m_pValue = null;
			m_pNormativesItemSearch.Focus();
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void NormativesDelete()
	{
		try
		{
			// Only the current row is removed, and only after the user confirms.
			if (m_pNormativesGrid.CurrentRow == null) { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "4CFFAEC9", "Normativ ni izbran."), CDebug.Error); return; }

			if (!CDebug.Question(CTranslator.Translate(("WndAddItem" + "_") + "4CFFAEEF", "Ali ste prepričani, da želite izbrisati normativ?"), CDebug.Warning, false)) { return; }

			m_pNormativesGrid.Rows.Remove(m_pNormativesGrid.CurrentRow);
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void InitializeNormativesItem()
	{
		try
		{
			// The fields are cleared before the lookup. If the item id is null or the server
			// returns no Item, the fields stay blank and do not show the previous item.
			m_sNormativesItemCipher = null;
			m_sNormativesItemTitle = null;
			m_pNormativesItemSearch.m_bEventsDisabled = true; m_pNormativesItemSearch.m_pValue = null; m_pNormativesItemSearch.m_bEventsDisabled = false;
			m_pNormativesUnit.Text = null;

			if (m_iNormativesItem != null)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument(); pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItems"));
				pRequest["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(m_iNormativesItem));
				pRequest["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
				pRequest["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
				CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				XmlElement pXmlItem = pResponse["Packet"]["Item"];

				if (pXmlItem != null)
				{
					// The Item element must carry sTitle, sCipher and sUnit. A missing one throws
					// into the catch below, leaving the fields only partly filled.
					m_sNormativesItemTitle = CXml.XmlToObj(typeof(String), pXmlItem.Attributes["sTitle"].Value) as String;
					m_sNormativesItemCipher = CXml.XmlToObj(typeof(String), pXmlItem.Attributes["sCipher"].Value) as String;
					// The search box shows the title, not the cipher. The flag is set only for the
					// assignment and cleared right after.
					m_pNormativesItemSearch.m_bEventsDisabled = true; m_pNormativesItemSearch.m_pValue = (CXml.XmlToObj(typeof(String), pXmlItem.Attributes["sTitle"].Value) as String); m_pNormativesItemSearch.m_bEventsDisabled = false;
					m_pNormativesUnit.Text = CXml.XmlToObj(typeof(String), pXmlItem.Attributes["sUnit"].Value) as String;
				}
			}
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void BarcodeDelete()
	{
		try
		{
			if (m_pBarcodes.CurrentRow == null) { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "4CFFAF2D", "Barkoda ni izbrana."), CDebug.Error); return; }

			if (!CDebug.Question(CTranslator.Translate(("WndAddItem" + "_") + "4CFFAF2A", "Ali ste prepričani, da želite izbrisati barkodo?"), CDebug.Warning, false)) { return; }

			m_pBarcodes.Rows.Remove(m_pBarcodes.CurrentRow);
			// Raised so the barcode list is known to differ from what was loaded.
			m_bBarcodeChanges = true;
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void ImageDelete()
	{
		try
		{
			if (m_pImages.CurrentRow == null) { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "4FDF2F9C", "Slika ni izbrana."), CDebug.Error); return; }

			if (!CDebug.Question(CTranslator.Translate(("WndAddItem" + "_") + "4FDF30DF", "Ali ste prepričani, da želite izbrisati sliko?"), CDebug.Warning, false)) { return; }

			// The row is kept but hidden, with bDelete set, so the images list can still name it.
			// Any pass over m_pImages.Rows sees these rows too and must check bDelete or Visible
			// to tell removed images from live ones.
			m_pImages.CurrentRow.Cells["bDelete"].Value = (true);
			m_pImages.CurrentRow.Visible = false;

			m_bImagesChanges = true;
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void InitializeDeclarationTemplates()
	{
		try
		{
			// The panel is emptied first so that calling this again rebuilds the buttons and does
			// not add more.
			m_pDeclarationTemplates.Controls.Clear();

			XmlElement pContainer = COptions.m_pOptions["Options"]["WndAddItem"]["DeclarationTemplates"];
			// Only DeclarationTemplate children become buttons, and other elements are skipped.
			// The walk moves by NextSibling cast to XmlElement, so a sibling that is not an
			// element (a comment, say) ends the loop early.
			XmlElement pXmlItem = pContainer.FirstChild as XmlElement; while (pXmlItem != null) { if (pXmlItem.Name != "DeclarationTemplate") { pXmlItem = (pXmlItem.NextSibling as XmlElement); continue; }
				
				XmlElement pXmlDeclarationTemplate = pXmlItem;
				// Each button gets a fixed size and font. The template text is held in m_pData and
				// the title in Text. The shared context menu lets each button's text or title be
				// edited.
				CButton pButton = new CButton(); m_pDeclarationTemplates.Controls.Add(pButton); pButton.Height = 23; pButton.Width = 63; pButton.Font = new Font("Arial", 10, FontStyle.Regular, GraphicsUnit.Pixel); { Padding oTemp = new System.Windows.Forms.Padding(1); pButton.Margin = oTemp; } pButton.Dock = System.Windows.Forms.DockStyle.None; pButton.Text = (CXml.XmlToObj(typeof(String), pXmlDeclarationTemplate.GetAttribute("sTitle")) as String); pButton.m_pData = CXml.XmlToObj(typeof(String), pXmlDeclarationTemplate.GetAttribute("sDeclarationTemplate")) as String; pButton.Submit += OnSubmit; pButton.ContextMenuStrip = m_pMenuDeclarationTemplates; m_pDeclarationTemplates.Controls.Add(pButton);

				pXmlItem = (pXmlItem.NextSibling as XmlElement);
			}
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void SaveDeclarationTemplates()
	{
		try
		{
			XmlElement pContainer = COptions.m_pOptions["Options"]["WndAddItem"]["DeclarationTemplates"];
			// RemoveAll clears the container's attributes as well as its children. The whole list
			// is then rebuilt from the buttons in their panel order, so that order becomes the
			// saved order.
			pContainer.RemoveAll();

			for (int iIndex = 0; (iIndex < m_pDeclarationTemplates.Controls.Count); iIndex++)
			{
				// Every control in the templates panel is taken to be a CButton whose m_pData
				// holds the template text and whose Text holds its title.
				CButton pButton = m_pDeclarationTemplates.Controls[iIndex] as CButton;
				XmlElement pXmlDeclarationTemplate = pContainer.OwnerDocument.CreateElement("DeclarationTemplate");
				pXmlDeclarationTemplate.SetAttribute("sDeclarationTemplate", CXml.ObjToXml(pButton.m_pData as String));
				pXmlDeclarationTemplate.SetAttribute("sTitle", CXml.ObjToXml(pButton.Text));
				pContainer.AppendChild(pXmlDeclarationTemplate);
			}
			
			// The options are written at once, so edits persist without waiting for the window to
			// close.
			COptions.SaveOptions();
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void SetDeclarationTemplate(CButton pButton)
	{
		try
		{
			// CWndInput is one shared window. SetDefaults clears whatever the last caller set
			// before this call sets its own options.
			CWndInput.Instance.SetDefaults();
			// The template text is multi-line, so Enter must add a line and not submit.
			CWndInput.Instance.m_bEnterSubmit = false;
			CWndInput.Instance.m_pType = typeof(String);
			CWndInput.Instance.m_bMultiLine = true;
			CWndInput.Instance.m_pValue = pButton.m_pData as String;
			CWndInput.Instance.m_sDescription = CTranslator.Translate(("WndAddItem" + "_") + "4BFD2F3A", "Vnesite vsebino predloge");
			CWndInput.Instance.m_bCapsLock = false;

			if (CWndInput.Instance.ShowDialog() == DialogResult.OK)
			{
				pButton.m_pData = CWndInput.Instance.m_pValue as String;
				// Saving first and then rebuilding replaces every button. After this, pButton is
				// no longer in the panel, so it must not be used again.
				SaveDeclarationTemplates();
				InitializeDeclarationTemplates();
			}
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void SetDeclarationTemplateTitle(CButton pButton)
	{
		try
		{
			CWndInput.Instance.SetDefaults();
			// A title is a single line, so Enter submits it.
			CWndInput.Instance.m_bEnterSubmit = true;
			CWndInput.Instance.m_pType = typeof(String);
			CWndInput.Instance.m_bMultiLine = false;
			CWndInput.Instance.m_pValue = pButton.Text;
			CWndInput.Instance.m_sDescription = CTranslator.Translate(("WndAddItem" + "_") + "52CD5219", "Vnesite napis na tipki");
			CWndInput.Instance.m_bCapsLock = false;

			if (CWndInput.Instance.ShowDialog() == DialogResult.OK)
			{
				pButton.Text = CWndInput.Instance.m_pValue as String;
				// As with the template text, the rebuild swaps in new buttons, so pButton is stale
				// from here on.
				SaveDeclarationTemplates();
				InitializeDeclarationTemplates();
			}
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void InitializePartnersCipherPartner()
	{
		try
		{
			m_pXmlPartnersCipherPartner = null;
			// The old partner is dropped before the lookup, so a null id leaves the search empty.
			m_pPartnersCipherPartnerSearch.m_bEventsDisabled = true; m_pPartnersCipherPartnerSearch.m_pValue = null; m_pPartnersCipherPartnerSearch.m_bEventsDisabled = false;

			if (m_iPartnersCipherPartner != null)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument(); pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPartners")); pRequest["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartnersCipherPartner));
				CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// If the partner is missing, the window closes with Abort. Setting DialogResult on
				// a modal form ends it.
				XmlElement pXmlItem = pResponse["Packet"]["Partner"]; if (pXmlItem == null) { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "4E047863", "Partner v šifrantu ne obstaja."), CDebug.Error); DialogResult = DialogResult.Abort; return; }
				m_pXmlPartnersCipherPartner = pXmlItem;
				String sTitle = CXml.XmlToObj(typeof(String), pXmlItem.Attributes["sTitle"].Value) as String;
				m_pPartnersCipherPartnerSearch.m_bEventsDisabled = true; m_pPartnersCipherPartnerSearch.m_pValue = (sTitle); m_pPartnersCipherPartnerSearch.m_bEventsDisabled = false;
			}
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void PartnersCipherDelete()
	{
		try
		{
			if (m_pPartnersCiphers.CurrentRow == null) { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "4CFFAF2D", "Barkoda ni izbrana."), CDebug.Error); return; }

			if (!CDebug.Question(CTranslator.Translate(("WndAddItem" + "_") + "4CFFAF2A", "Ali ste prepričani, da želite izbrisati barkodo?"), CDebug.Warning, false)) { return; }

			m_pPartnersCiphers.Rows.Remove(m_pPartnersCiphers.CurrentRow);
			// Removal marks the partner codes as changed, the same as for barcodes.
			m_bPartnersCipherChanges = true;
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void OnShown(Object pSender, System.EventArgs pArgs)
	{
		try
		{
			Activate();

			if (m_pAutoCipher.Checked == false) { m_pCipher.Focus(); m_pCipher.SelectAll(); }
			else { m_pCipher.Focus(); m_pCipher.SelectAll(); }
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void OnPageSelected(Object pSender, System.EventArgs pArgs)
	{
		try
		{
			// The price list and stock pages share one layout panel. Adding it to the selected
			// page moves it there, because a control has only one parent. So it leaves the other
			// page, and only the page on show holds it. InitializeScreen runs first so the panel
			// is refreshed before it is moved.
			if (m_pPages.SelectedPage == m_pPagePriceList || m_pPages.SelectedPage == m_pPageStock)
			{
				InitializeScreen();
				m_pPages.SelectedPage.Controls.Add(m_pLayoutPriceList);
			}
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void OnResize(Object pSender, System.EventArgs pArgs)
	{
		try
		{
			// Size is saved only while m_iReduceSize is zero. Width and height are kept only when
			// not maximized, so the stored size is the normal one. Every resize writes the options
			// at once.
			if (m_iReduceSize == 0)
			{
				bool bMaximized = (WindowState == FormWindowState.Maximized);
				COptions.m_pOptions["Options"]["WndAddItem"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));
				if (bMaximized == false) { COptions.m_pOptions["Options"]["WndAddItem"].SetAttribute("iWidth", CXml.ObjToXml(Width)); COptions.m_pOptions["Options"]["WndAddItem"].SetAttribute("iHeight", CXml.ObjToXml(Height)); }
				COptions.SaveOptions();
			}
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void OnItemClicked(Object pSender, System.Windows.Forms.ToolStripItemClickedEventArgs pArgs)
	{
		try
		{
			if (pSender == m_pMenuDeclarationTemplates)
			{
				if (pArgs.ClickedItem.Name == "UpdateDeclarationTemplate")
				{
					// SourceControl is the template button that was right-clicked to open the
					// menu.
					CButton pButton = m_pMenuDeclarationTemplates.SourceControl as CButton;
					SetDeclarationTemplate(pButton);
				}
				else if (pArgs.ClickedItem.Name == "UpdateDeclarationTemplateTitle")
				{
					CButton pButton = m_pMenuDeclarationTemplates.SourceControl as CButton;
					SetDeclarationTemplateTitle(pButton);
				}
			}
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void OnDoubleClick(Object pSender, System.EventArgs pArgs)
	{
		try
		{
			if (pSender == m_pNormativesGrid) { NormativesUpdate(); }
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void OnClosing(Object pSender, System.ComponentModel.CancelEventArgs pArgs)
	{
		try
		{
			// Resetting this on close means the next showing saves its size again.
			m_iReduceSize = 0;
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	public void OnTotalHeightChanged(Object pSender, System.EventArgs pArgs)
	{
		try
		{
			if (pSender == m_pLayout["pContainer"].m_pPanel)
			{
				// The main container takes the inner panel's total height. The owner is then laid
				// out again so the new height takes effect.
				Int32 iTotalHeight = ((m_pLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight);
				m_pLayout["pMainContainer"].m_iHeight = (iTotalHeight);
				(m_pLayout["pMainOwner"].m_pOwner as CPanel).PositionPanel();
			}
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}
	
	protected override void Dispose(bool bDisposing)
	{
		// Managed resources are released only on an explicit dispose. The base dispose runs even
		// if the release throws.
		if (bDisposing) { try { ReleaseResources(); } finally { base.Dispose(true); } }
		else { base.Dispose(false); }
	}
}
