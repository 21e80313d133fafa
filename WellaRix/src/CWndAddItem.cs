/*
 * Runs a reusable modal window for creating or editing one article, with tab pages for its main
 * data, barcodes, partners' ciphers, normatives, images, and prices and stock per office. OnLoad
 * clears every grid and entry field, fetches the unit list and, when m_iItem is set, the article
 * row whose child elements fill the grids. The page buttons all report to OnSubmit, which tells
 * them apart by sender and mostly changes only the grids while raising change flags. The server
 * sees the edits only when Submit validates the main fields and sends AddItem or UpdateItem built
 * from the grids. Windows are cached per key or as one shared instance, so the same object and its
 * state are reused across showings, and the window size and declaration templates are kept in the
 * shared options document.
 */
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

	/// <summary>
	/// Backing field for Instance. It is null until Instance is first read.
	/// </summary>
	public static CWndAddItem m_pInstance;
	
	/// <summary>
	/// Boxed id of the article being edited, where null means a new article and makes Submit send
	/// AddItem. After a save, Submit replaces it with the id the server returns, so the caller can
	/// read it once the dialog ends with OK.
	/// </summary>
	public ValueType m_iItem;

	/// <summary>
	/// Title of the loaded article as read in OnLoad, or null for a new one. It is not updated
	/// while the title box is edited.
	/// </summary>
	public string m_sTitle;
	/// <summary>
	/// Nonzero while OnLoad runs, so the Width and Height it restores from the options are not
	/// written straight back by OnResize. OnLoad sets it to 1 first and 0 last, and OnClosing
	/// clears it as well, which covers an OnLoad that returned early or failed.
	/// </summary>
	public int m_iReduceSize;
	
	/// <summary>
	/// Root layout: a fill row for the tab pages above a 30-pixel row for the shortcut buttons.
	/// </summary>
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
	/// <summary>
	/// When checked, the cipher box is disabled and emptied, and Submit sends a null sCipher with
	/// bAutoCipher true instead of requiring a cipher.
	/// </summary>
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

	/// <summary>
	/// Tab control for all pages. Its PageSelected event drives the price list and stock refresh in
	/// OnPageSelected.
	/// </summary>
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

	/// <summary>
	/// Offices cache: office id string to office title, filled by InitializeScreen. It lives as
	/// long as the window and OnLoad does not clear it, so each office is asked for at most once
	/// per window.
	/// </summary>
	public Hashtable m_pCashiers;
	public Hashtable m_pOffices;

	/// <summary>
	/// The last GetUnits reply, kept whole. m_pUnits points into it by unit id, and both are
	/// rebuilt on every OnLoad.
	/// </summary>
	public CCommunicationDocument m_pRUnits;
	public Hashtable m_pUnits;

	/// <summary>
	/// Holds one button per saved declaration template. OnSubmit recognizes a template button by
	/// this panel being its Parent, and SaveDeclarationTemplates reads the buttons back in panel
	/// order.
	/// </summary>
	public FlowLayoutPanel m_pDeclarationTemplates;
	public ContextMenuStrip m_pMenuDeclarationTemplates;

	public CCheckBox m_pActive;

	public CComboBox m_pTaxClause;

	/// <summary>
	/// Shared by the price list and stock pages. It has no parent after construction and is moved
	/// onto whichever of the two pages gets selected.
	/// </summary>
	public CPanel m_pLayoutPriceList;
	public CDataGridView m_pPriceListGrid;
	/// <summary>
	/// Office id string to its row in m_pPriceListGrid, rebuilt together with the grid by
	/// InitializeScreen.
	/// </summary>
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
	/// <summary>
	/// Raised whenever the barcode grid is edited through this window and cleared again in OnLoad.
	/// The partner cipher, normative and image flags follow the same pattern.
	/// </summary>
	public bool m_bBarcodeChanges;

	public CTabPage m_pPagePartnersCiphers;
	public CPanel m_pLayoutPartnersCiphers;
	public CDataGridView m_pPartnersCiphers;
	public CTextBox m_pPartnersCipherCipher;
	public CTextBox m_pPartnersCipherPartnerSearch;
	/// <summary>
	/// Partner id taken from the number typed in the partner search. It stays null until a whole
	/// number is typed, and is reset after each partner cipher is added.
	/// </summary>
	public ValueType m_iPartnersCipherPartner;
	/// <summary>
	/// Partner element from the last successful GetPartners lookup. OnSubmit refuses to add a
	/// partner cipher while it is null, and takes the row's partner title from it.
	/// </summary>
	public XmlElement m_pXmlPartnersCipherPartner;
	public CButton m_pPartnersCipherAdd;
	public CButton m_pPartnersCipherDelete;
	public bool m_bPartnersCipherChanges;

	public CTabPage m_pPageUsersItemsData;
	public CPanel m_pLayoutUsersItemsData;
	public CDataGridView m_pUsersItemsDataGrid;

	public CTabPage m_pPageNormatives;
	public CPanel m_pLayoutNormatives;
	/// <summary>
	/// Article id of the normative being entered. It stays null until a cipher lookup finds an
	/// article or NormativesUpdate takes a row back into the fields.
	/// </summary>
	public ValueType m_iNormativesItem;
	/// <summary>
	/// Cipher and title of that article, filled by InitializeNormativesItem and copied into the
	/// grid row by NormativesAdd.
	/// </summary>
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
	/// <summary>
	/// Raised when an image is added or marked deleted, and cleared in OnLoad.
	/// </summary>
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

	/// <summary>
	/// Returns the cached window for pKey, making it on first use. The dictionary compares keys
	/// with their own Equals and GetHashCode, so two boxed ints of value 5 share one window. The
	/// window is reused, which is why OnLoad resets all per-article state.
	/// </summary>
	public static CWndAddItem get_Instance(Object pKey)
	{
		try { if (!m_pInstances.ContainsKey(pKey)) { m_pInstances[pKey] = (new CWndAddItem()); } } catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }

		return m_pInstances[pKey];
	}
	
	/// <summary>
	/// A single shared window, kept apart from the keyed ones in m_pInstances.
	/// </summary>
	public static CWndAddItem Instance { get { try { if (m_pInstance == null) { m_pInstance = (new CWndAddItem()); } } catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); } return m_pInstance; } }

	/// <summary>
	/// Appends a row built from the entry fields to the normatives grid once an item and an amount
	/// are given. It does not touch m_bNormativesChanges itself; OnSubmit raises that flag after
	/// the call. A row taken out by NormativesUpdate comes back at the end of the grid, not in its
	/// old place.
	/// </summary>
	public void NormativesAdd()
	{
		try
		{
			// m_iNormativesItem is a boxed value, and null means no item has been picked yet.
			if (m_iNormativesItem == null) { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error); return; }

			// Only a null amount is refused. A boxed zero passes this check.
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

	/// <summary>
	/// Removes the current normative row, but only after the user confirms through CDebug.Question.
	/// A refusal or a missing selection leaves the grid as it was.
	/// </summary>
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

	/// <summary>
	/// Fills the cipher, title, unit label and search text for m_iNormativesItem from one GetItems
	/// request that carries the current region and language. OnLoad calls it with a null id to
	/// blank the fields, OnValueChanged calls it after a cipher lookup, and NormativesUpdate calls
	/// it when a row is taken back.
	/// </summary>
	public void InitializeNormativesItem()
	{
		try
		{
			// The fields are cleared before the lookup. If the item id is null or the server
			// returns no Item, the fields stay blank and do not show the previous item.
			m_sNormativesItemCipher = null;
			m_sNormativesItemTitle = null;
			// Events are off while the box is cleared. Writing the title back further down would
			// otherwise start a cipher lookup that uses the title as the cipher.
			m_pNormativesItemSearch.m_bEventsDisabled = true; m_pNormativesItemSearch.m_pValue = null; m_pNormativesItemSearch.m_bEventsDisabled = false;
			m_pNormativesUnit.Text = null;

			if (m_iNormativesItem != null)
			{
				// GetItems is asked here by iItem. OnValueChanged uses the same command with
				// sCipher instead.
				CCommunicationDocument pRequest = new CCommunicationDocument(); pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItems"));
				pRequest["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(m_iNormativesItem));
				pRequest["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
				pRequest["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
				// Every request in this window passes the session, the three timeouts from
				// CManager and the same four flags to Send. The reply is cast to
				// CCommunicationDocument.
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

	/// <summary>
	/// Removes the current barcode row after the user confirms. A missing selection or a refusal
	/// returns without raising m_bBarcodeChanges.
	/// </summary>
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

	/// <summary>
	/// Nothing is sent to the server here. The image leaves the article only when Submit sends the
	/// image list without it.
	/// </summary>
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

	/// <summary>
	/// Builds one button per DeclarationTemplate element under
	/// Options/WndAddItem/DeclarationTemplates in the options. OnLoad creates that path before the
	/// first call, because a null container would throw at FirstChild and end in the catch with no
	/// buttons.
	/// </summary>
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

	/// <summary>
	/// Writes the panel's buttons back to the options as DeclarationTemplate elements holding the
	/// title and the text, then saves. It is the inverse of InitializeDeclarationTemplates, so a
	/// save followed by an init yields the same buttons in the same order.
	/// </summary>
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
				// The element is made by the container's own document, because XmlDocument refuses
				// to append a node created by a different document.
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

	/// <summary>
	/// Lets the user edit a template's text in the shared input dialog. Any result other than OK
	/// changes nothing and saves nothing.
	/// </summary>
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
			// The as String cast turns a non-string m_pData into null, so the dialog then opens
			// empty.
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

	/// <summary>
	/// Lets the user edit the caption of a template button in the shared input dialog. Cancelling
	/// leaves the caption and the options untouched.
	/// </summary>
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

	/// <summary>
	/// Resolves m_iPartnersCipherPartner to its Partner element and shows the partner's title in
	/// the search box. OnSubmit needs m_pXmlPartnersCipherPartner set before it will add a row, and
	/// calls this with a null id afterwards to clear the entry.
	/// </summary>
	public void InitializePartnersCipherPartner()
	{
		try
		{
			m_pXmlPartnersCipherPartner = null;
			// The old partner is dropped before the lookup, so a null id leaves the search empty.
			m_pPartnersCipherPartnerSearch.m_bEventsDisabled = true; m_pPartnersCipherPartnerSearch.m_pValue = null; m_pPartnersCipherPartnerSearch.m_bEventsDisabled = false;

			if (m_iPartnersCipherPartner != null)
			{
				// GetPartners is asked by number only. The Partner element of the reply is kept
				// whole, but only its sTitle is read, here and later by OnSubmit.
				CCommunicationDocument pRequest = new CCommunicationDocument(); pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPartners")); pRequest["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartnersCipherPartner));
				CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// If the partner is missing, the window closes with Abort. Setting DialogResult on
				// a modal form ends it.
				XmlElement pXmlItem = pResponse["Packet"]["Partner"]; if (pXmlItem == null) { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "4E047863", "Partner v šifrantu ne obstaja."), CDebug.Error); DialogResult = DialogResult.Abort; return; }
				m_pXmlPartnersCipherPartner = pXmlItem;
				// The sTitle attribute must be present. Attributes returns null for a missing one,
				// and .Value then throws into the catch.
				String sTitle = CXml.XmlToObj(typeof(String), pXmlItem.Attributes["sTitle"].Value) as String;
				// Events are off so the title does not pass through OnValueChanged. A partner
				// whose title is a number, such as "123", would otherwise be taken as a new
				// partner id.
				m_pPartnersCipherPartnerSearch.m_bEventsDisabled = true; m_pPartnersCipherPartnerSearch.m_pValue = (sTitle); m_pPartnersCipherPartnerSearch.m_bEventsDisabled = false;
			}
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	/// <summary>
	/// Removes the current partner cipher row after the user confirms. A missing selection or a
	/// refusal leaves the grid and the flag as they were.
	/// </summary>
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

	/// <summary>
	/// Brings the window forward and puts the caret in the cipher box with its text selected, so
	/// typing replaces the loaded cipher.
	/// </summary>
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

	/// <summary>
	/// The other pages need nothing when selected, because OnLoad fills their grids.
	/// </summary>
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
				// InitializeScreen also picks which of the two value columns shows, based on the
				// page now selected. On the stock page iStock shows and iPrice is hidden, and on
				// the price list page it is the other way round.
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
				// Example: at 1024 by 700 and not maximized, bMaximized false, iWidth 1024 and
				// iHeight 700 are stored. After maximizing, only bMaximized turns true, so 1024 by
				// 700 remains for OnLoad to restore.
				bool bMaximized = (WindowState == FormWindowState.Maximized);
				COptions.m_pOptions["Options"]["WndAddItem"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));
				if (bMaximized == false) { COptions.m_pOptions["Options"]["WndAddItem"].SetAttribute("iWidth", CXml.ObjToXml(Width)); COptions.m_pOptions["Options"]["WndAddItem"].SetAttribute("iHeight", CXml.ObjToXml(Height)); }
				COptions.SaveOptions();
			}
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	/// <summary>
	/// Dispatches the two template menu entries by the Name each was given in the constructor.
	/// Clicks from any other menu are ignored.
	/// </summary>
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

	/// <summary>
	/// Double-clicking the normatives grid does the same as the update button. Other senders are
	/// ignored.
	/// </summary>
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

	/// <summary>
	/// Only the panel of the pContainer cell is handled here. Height changes reported by any other
	/// sender are ignored.
	/// </summary>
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
	
	/// <summary>
	/// The loaded article row; its attributes are kept on save, so fields this window does not show stay.
	/// </summary>
	public XmlElement m_pXmlItem;

	/// <summary>
	/// Private, so windows come only from get_Instance or Instance. The constructor builds the
	/// whole control tree once, and per-article data is put in later by OnLoad. Width 760 and
	/// Height 560 are defaults that OnLoad replaces with a saved size when one exists.
	/// </summary>
	private CWndAddItem()
	{
		// bDestroy ends up true both when the build finishes and when the catch handles an error.
		// The finally therefore disposes the form only if an exception escapes the catch itself.
		bool bDestroy = false;
		try
		{
			// OnLoad is where the per-article state is reset, OnResize stores the size and
			// OnClosing re-arms that saving.
			Load += OnLoad; Shown += OnShown; KeyDown += OnKeyDown; Resize += OnResize; Closing += OnClosing;
			Text = CTranslator.Translate(("WndAddItem" + "_") + "TITLE", "Urejanje artikla"); Width = 760; Height = 560;
			m_pCashiers = new Hashtable(); m_pOffices = new Hashtable(); m_pUnits = new Hashtable(); m_pPriceListGridHash = new Hashtable();

			m_pLayout = new CPanel();
			// The markup is a table whose td ids become the names used with the panel indexer, as
			// in m_pLayout["pPages"]. Every id used below must appear in the markup of its panel.
			m_pLayout.Initialize("<table><tr height=\"*\"><td width=\"*\" id=\"pPages\"></td></tr><tr height=\"30px\"><td width=\"*\" bgcolor=\"#808080\" id=\"pShortcuts\"></td></tr></table>");
			Controls.Add(m_pLayout);
			FlowLayoutPanel pShortcuts = new FlowLayoutPanel(); pShortcuts.Dock = DockStyle.Fill; m_pLayout["pShortcuts"].Controls.Add(pShortcuts);
			// The button labels match the keys OnKeyDown handles: Escape cancels and F12 saves.
			AddShortcutButton(pShortcuts, Keys.Escape, CTranslator.Translate(("WndAddItem" + "_") + "CANCELLOWER", "prekliči"));
			AddShortcutButton(pShortcuts, Keys.F12, CTranslator.Translate(("WndAddItem" + "_") + "SUBMITLOWER", "potrdi"));

			m_pPages = new CTabControl(); m_pPages.Dock = DockStyle.Fill; m_pPages.PageSelected += OnPageSelected; m_pLayout["pPages"].Controls.Add(m_pPages);

			// Main data
			CTabPage pPageMain = new CTabPage(); pPageMain.Text = CTranslator.Translate(("WndAddItem" + "_") + "PAGEMAIN", "Artikel"); m_pPages.AddPage(pPageMain, true);
			CPanel pLayoutMain = new CPanel();
			// Each translated label passes through CXml.Escape before it goes into the markup, so
			// a translation that contains < or & cannot break the table.
			pLayoutMain.Initialize("<table cellspacing=\"1px\">" +
				"<tr height=\"20px\"><td width=\"120px\">" + CXml.Escape(CTranslator.Translate(("WndAddItem" + "_") + "CIPHER", "Šifra")) + "</td><td width=\"120px\" id=\"pCipher\"></td><td width=\"140px\">" + CXml.Escape(CTranslator.Translate(("WndAddItem" + "_") + "AUTOCIPHER", "Samodejna šifra")) + "</td><td width=\"20px\" id=\"pAutoCipher\"></td></tr>" +
				"<tr height=\"20px\"><td width=\"120px\">" + CXml.Escape(CTranslator.Translate(("WndAddItem" + "_") + "NAME", "Naziv")) + "</td><td width=\"300px\" id=\"pTitle\"></td></tr>" +
				"<tr height=\"20px\"><td width=\"120px\">" + CXml.Escape(CTranslator.Translate(("WndAddItem" + "_") + "TOUCHTITLE", "Napis na tipki")) + "</td><td width=\"300px\" id=\"pTouchTitle\"></td></tr>" +
				"<tr height=\"22px\"><td width=\"120px\">" + CXml.Escape(CTranslator.Translate(("WndAddItem" + "_") + "UNIT", "Enota")) + "</td><td width=\"120px\" id=\"pUnit\"></td></tr>" +
				"<tr height=\"20px\"><td width=\"120px\">" + CXml.Escape(CTranslator.Translate(("WndAddItem" + "_") + "ACTIVE", "Aktiven")) + "</td><td width=\"20px\" id=\"pActive\"></td></tr>" +
				"<tr height=\"60px\"><td width=\"120px\">" + CXml.Escape(CTranslator.Translate(("WndAddItem" + "_") + "DECLARATION", "Deklaracija")) + "</td><td width=\"300px\" id=\"pDeclaration\"></td></tr>" +
				"<tr height=\"50px\"><td width=\"120px\"></td><td width=\"*\" id=\"pDeclarationTemplates\"></td></tr>" +
				"</table>");
			pLayoutMain.Dock = DockStyle.Fill; pPageMain.Controls.Add(pLayoutMain);
			m_pCipher = new CTextBox(typeof(String)); pLayoutMain["pCipher"].Controls.Add(m_pCipher);
			// OnValueChanged enables and clears the cipher box when this is toggled.
			m_pAutoCipher = new CCheckBox(); m_pAutoCipher.ValueChanged += OnValueChanged; pLayoutMain["pAutoCipher"].Controls.Add(m_pAutoCipher);
			m_pTitle = new CTextBox(typeof(String)); pLayoutMain["pTitle"].Controls.Add(m_pTitle);
			m_pTouchTitle = new CTextBox(typeof(String)); pLayoutMain["pTouchTitle"].Controls.Add(m_pTouchTitle);
			m_pUnit = new CComboBox(); pLayoutMain["pUnit"].Controls.Add(m_pUnit);
			m_pActive = new CCheckBox(); pLayoutMain["pActive"].Controls.Add(m_pActive);
			m_pDeclaration = new CTextBox(typeof(String)); m_pDeclaration.Multiline = true; pLayoutMain["pDeclaration"].Controls.Add(m_pDeclaration);
			m_pDeclarationTemplates = new FlowLayoutPanel(); m_pDeclarationTemplates.Dock = DockStyle.Fill; pLayoutMain["pDeclarationTemplates"].Controls.Add(m_pDeclarationTemplates);
			// One menu is shared by all template buttons. OnItemClicked reads its SourceControl to
			// learn which button was right-clicked.
			m_pMenuDeclarationTemplates = new ContextMenuStrip(); m_pMenuDeclarationTemplates.ItemClicked += OnItemClicked;
			m_pMenuDeclarationTemplates.Items.Add(CTranslator.Translate(("WndAddItem" + "_") + "UPDATETEMPLATE", "Uredi vsebino predloge")).Name = "UpdateDeclarationTemplate";
			m_pMenuDeclarationTemplates.Items.Add(CTranslator.Translate(("WndAddItem" + "_") + "UPDATETEMPLATETITLE", "Uredi napis na tipki")).Name = "UpdateDeclarationTemplateTitle";

			// Barcodes
			m_pPageBarcodes = new CTabPage(); m_pPageBarcodes.Text = CTranslator.Translate(("WndAddItem" + "_") + "PAGEBARCODES", "Barkode"); m_pPages.AddPage(m_pPageBarcodes, false);
			m_pLayoutBarcodes = new CPanel();
			m_pLayoutBarcodes.Initialize("<table cellspacing=\"1px\"><tr height=\"*\"><td width=\"*\" id=\"pGrid\"></td></tr><tr height=\"22px\"><td width=\"160px\" id=\"pBarcode\"></td><td width=\"60px\" id=\"pMultiplier\"></td><td width=\"80px\" id=\"pAdd\"></td><td width=\"80px\" id=\"pDelete\"></td></tr></table>");
			m_pLayoutBarcodes.Dock = DockStyle.Fill; m_pPageBarcodes.Controls.Add(m_pLayoutBarcodes);
			// NewGrid makes the grid read-only and turns off user adding and deleting of rows.
			// Rows therefore change only through the page buttons and OnLoad.
			m_pBarcodes = NewGrid(m_pLayoutBarcodes["pGrid"]);
			// The column names sBarcode and iMultiplier are the cell keys Submit reads and the
			// attribute names it writes.
			m_pBarcodes.Columns.Add(new CDataGridViewTextBoxColumn("sBarcode", CTranslator.Translate(("WndAddItem" + "_") + "BARCODE", "Barkoda"), typeof(String), null));
			m_pBarcodes.Columns.Add(new CDataGridViewTextBoxColumn("iMultiplier", CTranslator.Translate(("WndAddItem" + "_") + "MULTIPLIER", "Količina"), typeof(Decimal), null));
			m_pBarcode = new CTextBox(typeof(String)); m_pLayoutBarcodes["pBarcode"].Controls.Add(m_pBarcode);
			m_pBarcodeMultiplier = new CTextBox(typeof(Decimal)); m_pLayoutBarcodes["pMultiplier"].Controls.Add(m_pBarcodeMultiplier);
			m_pBarcodeAdd = NewButton(m_pLayoutBarcodes["pAdd"], CTranslator.Translate(("WndAddItem" + "_") + "ADD", "Dodaj"));
			m_pBarcodeDelete = NewButton(m_pLayoutBarcodes["pDelete"], CTranslator.Translate(("WndAddItem" + "_") + "DELETE", "Briši"));

			// Partners' ciphers
			m_pPagePartnersCiphers = new CTabPage(); m_pPagePartnersCiphers.Text = CTranslator.Translate(("WndAddItem" + "_") + "PAGEPARTNERSCIPHERS", "Šifre partnerjev"); m_pPages.AddPage(m_pPagePartnersCiphers, false);
			m_pLayoutPartnersCiphers = new CPanel();
			m_pLayoutPartnersCiphers.Initialize("<table cellspacing=\"1px\"><tr height=\"*\"><td width=\"*\" id=\"pGrid\"></td></tr><tr height=\"22px\"><td width=\"80px\" id=\"pPartner\"></td><td width=\"120px\" id=\"pCipher\"></td><td width=\"80px\" id=\"pAdd\"></td><td width=\"80px\" id=\"pDelete\"></td></tr></table>");
			m_pLayoutPartnersCiphers.Dock = DockStyle.Fill; m_pPagePartnersCiphers.Controls.Add(m_pLayoutPartnersCiphers);
			m_pPartnersCiphers = NewGrid(m_pLayoutPartnersCiphers["pGrid"]);
			// The partner id column is hidden but kept for Submit, which sends it as iPartner.
			// CreateCells fills columns in order, so iPartner, sPartner, sCipher must stay the
			// order used by OnLoad and OnSubmit.
			CDataGridViewTextBoxColumn pColumnPartner = new CDataGridViewTextBoxColumn("iPartner", "iPartner", typeof(Int32), null); pColumnPartner.Visible = false; m_pPartnersCiphers.Columns.Add(pColumnPartner);
			m_pPartnersCiphers.Columns.Add(new CDataGridViewTextBoxColumn("sPartner", CTranslator.Translate(("WndAddItem" + "_") + "PARTNER", "Partner"), typeof(String), null));
			m_pPartnersCiphers.Columns.Add(new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate(("WndAddItem" + "_") + "CIPHER", "Šifra"), typeof(String), null));
			// The partner is given by its number; InitializePartnersCipherPartner shows its title.
			m_pPartnersCipherPartnerSearch = new CTextBox(typeof(String)); m_pPartnersCipherPartnerSearch.ValueChanged += OnValueChanged; m_pLayoutPartnersCiphers["pPartner"].Controls.Add(m_pPartnersCipherPartnerSearch);
			m_pPartnersCipherCipher = new CTextBox(typeof(String)); m_pLayoutPartnersCiphers["pCipher"].Controls.Add(m_pPartnersCipherCipher);
			m_pPartnersCipherAdd = NewButton(m_pLayoutPartnersCiphers["pAdd"], CTranslator.Translate(("WndAddItem" + "_") + "ADD", "Dodaj"));
			m_pPartnersCipherDelete = NewButton(m_pLayoutPartnersCiphers["pDelete"], CTranslator.Translate(("WndAddItem" + "_") + "DELETE", "Briši"));

			// Normatives
			m_pPageNormatives = new CTabPage(); m_pPageNormatives.Text = CTranslator.Translate(("WndAddItem" + "_") + "PAGENORMATIVES", "Normativi"); m_pPages.AddPage(m_pPageNormatives, false);
			m_pLayoutNormatives = new CPanel();
			m_pLayoutNormatives.Initialize("<table cellspacing=\"1px\"><tr height=\"*\"><td width=\"*\" id=\"pGrid\"></td></tr><tr height=\"22px\"><td width=\"160px\" id=\"pItem\"></td><td width=\"60px\" id=\"pAmount\"></td><td width=\"40px\" id=\"pUnit\"></td><td width=\"80px\" id=\"pAdd\"></td><td width=\"80px\" id=\"pUpdate\"></td><td width=\"80px\" id=\"pDelete\"></td></tr></table>");
			m_pLayoutNormatives.Dock = DockStyle.Fill; m_pPageNormatives.Controls.Add(m_pLayoutNormatives);
			m_pNormativesGrid = NewGrid(m_pLayoutNormatives["pGrid"]); m_pNormativesGrid.DoubleClick += OnDoubleClick;
			// The hidden iItem column keeps the article id for Submit and NormativesUpdate. The
			// visible columns show the cipher, title, amount and unit in the order NormativesAdd
			// fills them.
			CDataGridViewTextBoxColumn pColumnItem = new CDataGridViewTextBoxColumn("iItem", "iItem", typeof(Int32), null); pColumnItem.Visible = false; m_pNormativesGrid.Columns.Add(pColumnItem);
			m_pNormativesGrid.Columns.Add(new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate(("WndAddItem" + "_") + "CIPHER", "Šifra"), typeof(String), null));
			m_pNormativesGrid.Columns.Add(new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate(("WndAddItem" + "_") + "NAME", "Naziv"), typeof(String), null));
			m_pNormativesGrid.Columns.Add(new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate(("WndAddItem" + "_") + "AMOUNT", "Količina"), typeof(Decimal), null));
			m_pNormativesGrid.Columns.Add(new CDataGridViewTextBoxColumn("sUnit", CTranslator.Translate(("WndAddItem" + "_") + "UNIT", "Enota"), typeof(String), null));
			// The article is given by its cipher; InitializeNormativesItem shows its title and unit.
			m_pNormativesItemSearch = new CTextBox(typeof(String)); m_pNormativesItemSearch.ValueChanged += OnValueChanged; m_pLayoutNormatives["pItem"].Controls.Add(m_pNormativesItemSearch);
			m_pNormativesAmount = new CTextBox(typeof(Decimal)); m_pLayoutNormatives["pAmount"].Controls.Add(m_pNormativesAmount);
			m_pNormativesUnit = new CLabel(); m_pLayoutNormatives["pUnit"].Controls.Add(m_pNormativesUnit);
			m_pNormativesAdd = NewButton(m_pLayoutNormatives["pAdd"], CTranslator.Translate(("WndAddItem" + "_") + "ADD", "Dodaj"));
			m_pNormativesUpdate = NewButton(m_pLayoutNormatives["pUpdate"], CTranslator.Translate(("WndAddItem" + "_") + "UPDATE", "Uredi"));
			m_pNormativesDelete = NewButton(m_pLayoutNormatives["pDelete"], CTranslator.Translate(("WndAddItem" + "_") + "DELETE", "Briši"));

			// Images
			m_pPageImages = new CTabPage(); m_pPageImages.Text = CTranslator.Translate(("WndAddItem" + "_") + "PAGEIMAGES", "Slike"); m_pPages.AddPage(m_pPageImages, false);
			m_pLayoutImages = new CPanel();
			m_pLayoutImages.Initialize("<table cellspacing=\"1px\"><tr height=\"*\"><td width=\"*\" id=\"pGrid\"></td></tr><tr height=\"22px\"><td width=\"120px\" id=\"pAddFromFile\"></td><td width=\"80px\" id=\"pDelete\"></td></tr></table>");
			m_pLayoutImages.Dock = DockStyle.Fill; m_pPageImages.Controls.Add(m_pLayoutImages);
			m_pImages = NewGrid(m_pLayoutImages["pGrid"]);
			// The columns run sKey, sExtension, aData, bDelete, sTitle, and OnLoad and the
			// add-from-file branch pass cells in exactly this order. aData holds the whole file as
			// a base64 string.
			foreach (string sHidden in new string[] { "sKey", "sExtension", "aData" }) { CDataGridViewTextBoxColumn pColumn = new CDataGridViewTextBoxColumn(sHidden, sHidden, typeof(String), null); pColumn.Visible = false; m_pImages.Columns.Add(pColumn); }
			// The hidden bDelete column marks images removed in this window. ImageDelete sets it,
			// and Submit skips rows where it is true.
			CDataGridViewTextBoxColumn pColumnDelete = new CDataGridViewTextBoxColumn("bDelete", "bDelete", typeof(Boolean), null); pColumnDelete.Visible = false; m_pImages.Columns.Add(pColumnDelete);
			m_pImages.Columns.Add(new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate(("WndAddItem" + "_") + "NAME", "Naziv"), typeof(String), null));
			m_pImageAddFromFile = NewButton(m_pLayoutImages["pAddFromFile"], CTranslator.Translate(("WndAddItem" + "_") + "ADDFROMFILE", "Dodaj iz datoteke"));
			m_pImageDelete = NewButton(m_pLayoutImages["pDelete"], CTranslator.Translate(("WndAddItem" + "_") + "DELETE", "Briši"));

			// Price list and stock share one panel (OnPageSelected moves it)
			m_pPagePriceList = new CTabPage(); m_pPagePriceList.Text = CTranslator.Translate(("WndAddItem" + "_") + "PAGEPRICELIST", "Cenik"); m_pPages.AddPage(m_pPagePriceList, false);
			m_pPageStock = new CTabPage(); m_pPageStock.Text = CTranslator.Translate(("WndAddItem" + "_") + "PAGESTOCK", "Zaloga"); m_pPages.AddPage(m_pPageStock, false);
			// This panel is not added to any page here. OnPageSelected adds it on the first
			// selection of either page.
			m_pLayoutPriceList = new CPanel(); m_pLayoutPriceList.Initialize("<table><tr height=\"*\"><td width=\"*\" id=\"pGrid\"></td></tr></table>"); m_pLayoutPriceList.Dock = DockStyle.Fill;
			m_pPriceListGrid = NewGrid(m_pLayoutPriceList["pGrid"]);
			m_pPriceListGrid.Columns.Add(new CDataGridViewTextBoxColumn("sOffice", CTranslator.Translate(("WndAddItem" + "_") + "OFFICE", "Poslovalnica"), typeof(String), null));
			// N2 shows two decimals, so 3.5 appears as 3.50.
			m_pPriceListGrid.Columns.Add(new CDataGridViewTextBoxColumn("iPrice", CTranslator.Translate(("WndAddItem" + "_") + "PRICE", "Cena"), typeof(Decimal), "N2"));
			m_pPriceListGrid.Columns.Add(new CDataGridViewTextBoxColumn("iStock", CTranslator.Translate(("WndAddItem" + "_") + "STOCK", "Zaloga"), typeof(Decimal), "N2"));

			bDestroy = true;
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); bDestroy = true; }
		finally { if (bDestroy == false) { base.Dispose(true); } }
	}

	CDataGridView NewGrid(CPanel.Element pContainer)
	{
		CDataGridView pGrid = new CDataGridView(); pGrid.Dock = DockStyle.Fill; pGrid.AllowUserToAddRows = false; pGrid.AllowUserToDeleteRows = false; pGrid.AllowUserToResizeRows = false; pGrid.ReadOnly = true; pContainer.Controls.Add(pGrid);
		return pGrid;
	}

	/// <summary>
	/// Every button made here reports to OnSubmit, which tells them apart by comparing the sender
	/// with the stored fields.
	/// </summary>
	CButton NewButton(CPanel.Element pContainer, string sText)
	{
		CButton pButton = new CButton(); pButton.Text = sText; pButton.Submit += OnSubmit; pContainer.Controls.Add(pButton);
		return pButton;
	}

	/// <summary>
	/// Loads the article m_iItem (a new one when null): its data, barcodes, partners' ciphers,
	/// normatives and images, and the units to choose from.
	/// </summary>
	public void OnLoad(Object pSender, System.EventArgs pArgs)
	{
		try
		{
			// Set before anything resizes the form (see OnResize).
			m_iReduceSize = 1;
			// The options path is created if missing, so InitializeDeclarationTemplates and
			// OnResize find their element.
			if (COptions.m_pOptions["Options"]["WndAddItem"] == null) { COptions.m_pOptions["Options"].AppendChild(COptions.m_pOptions.CreateElement("WndAddItem")); }
			if (COptions.m_pOptions["Options"]["WndAddItem"]["DeclarationTemplates"] == null) { COptions.m_pOptions["Options"]["WndAddItem"].AppendChild(COptions.m_pOptions.CreateElement("DeclarationTemplates")); }
			InitializeDeclarationTemplates();

			// The window is reused, so all state left from the previous article is dropped before
			// the new one loads.
			m_pXmlItem = null; m_bBarcodeChanges = false; m_bPartnersCipherChanges = false; m_bNormativesChanges = false; m_bImagesChanges = false;
			m_pBarcodes.Rows.Clear(); m_pPartnersCiphers.Rows.Clear(); m_pNormativesGrid.Rows.Clear(); m_pImages.Rows.Clear(); m_pPriceListGrid.Rows.Clear();
			// With a null id, InitializeNormativesItem only blanks the entry fields and sends no
			// request.
			m_iNormativesItem = null; InitializeNormativesItem(); m_pNormativesAmount.m_pValue = null;
			m_iPartnersCipherPartner = null; m_pPartnersCipherCipher.m_pValue = null; m_pBarcode.m_pValue = null; m_pBarcodeMultiplier.m_pValue = null;

			// Units
			CCommunicationDocument pRequest = new CCommunicationDocument(); pRequest["Packet"].AppendChild(pRequest.CreateElement("GetUnits"));
			m_pRUnits = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// Entry 0 is a placeholder with a null value. While it is chosen, m_pUnit.m_pValue is
			// null and Submit refuses to save.
			m_pUnit.Items.Clear(); m_pUnits.Clear(); m_pUnit.Items.Add(new CComboBoxItem(null, CTranslator.Translate(("WndAddItem" + "_") + "SELECTUNIT", "Izberite enoto")));
			// Elements other than Unit are skipped. Each unit id is mapped to its element in
			// m_pUnits and becomes one combo entry showing its title.
			if (m_pRUnits != null) { for (XmlElement pXmlUnit = m_pRUnits["Packet"].FirstChild as XmlElement; pXmlUnit != null; pXmlUnit = pXmlUnit.NextSibling as XmlElement) { if (pXmlUnit.Name != "Unit") { continue; } object iUnit = CXml.XmlToObj(typeof(int), pXmlUnit.GetAttribute("iUnit")); m_pUnits[iUnit] = pXmlUnit; m_pUnit.Items.Add(new CComboBoxItem(iUnit, CXml.XmlToObj(typeof(String), pXmlUnit.GetAttribute("sTitle")) as String)); } }

			if (m_iItem != null)
			{
				pRequest = new CCommunicationDocument(); pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItems"));
				pRequest["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(m_iItem));
				pRequest["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
				pRequest["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
				CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// A null or empty reply ends the window with Abort. m_iReduceSize then stays 1
				// until OnClosing clears it.
				if (pResponse == null || pResponse["Packet"]["Item"] == null) { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "NOTFOUND", "Artikel v šifrantu ne obstaja."), CDebug.Error); DialogResult = DialogResult.Abort; return; }
				m_pXmlItem = pResponse["Packet"]["Item"];
			}

			// m_sTitle is read first so the title box and m_sTitle start out equal.
			m_sTitle = (m_pXmlItem == null) ? null : CXml.XmlToObj(typeof(String), m_pXmlItem.GetAttribute("sTitle")) as String;
			// Auto cipher starts unchecked on every load. Events are off so OnValueChanged does
			// not run, and the cipher box is enabled by hand to match.
			m_pAutoCipher.m_bEventsDisabled = true; m_pAutoCipher.Checked = false; m_pAutoCipher.m_bEventsDisabled = false; m_pCipher.Enabled = true;
			m_pCipher.m_pValue = (m_pXmlItem == null) ? null : CXml.XmlToObj(typeof(String), m_pXmlItem.GetAttribute("sCipher")) as String;
			m_pTitle.m_pValue = m_sTitle;
			m_pTouchTitle.m_pValue = (m_pXmlItem == null) ? null : CXml.XmlToObj(typeof(String), m_pXmlItem.GetAttribute("sTouchTitle")) as String;
			m_pDeclaration.m_pValue = (m_pXmlItem == null) ? null : CXml.XmlToObj(typeof(String), m_pXmlItem.GetAttribute("sDeclaration")) as String;
			// For a new article the unit is null, which selects the placeholder entry.
			m_pUnit.m_pValue = (m_pXmlItem == null) ? null : CXml.XmlToObj(typeof(int), m_pXmlItem.GetAttribute("iUnit"));
			// A new article starts active. A loaded one is active unless bActive converts to
			// false; a null conversion also counts as active, because null as bool? is not equal
			// to false.
			m_pActive.Checked = (m_pXmlItem == null) || (CXml.XmlToObj(typeof(bool), m_pXmlItem.GetAttribute("bActive")) as bool? != false);

			if (m_pXmlItem != null)
			{
				// Each child element of the article becomes a row in the grid its name selects. A
				// child with any other name makes a row that is never added.
				for (XmlElement pXmlChild = m_pXmlItem.FirstChild as XmlElement; pXmlChild != null; pXmlChild = pXmlChild.NextSibling as XmlElement)
				{
					DataGridViewRow pRow = new DataGridViewRow();
					if (pXmlChild.Name == "Barcode") { pRow.CreateCells(m_pBarcodes, new Object[] { CXml.XmlToObj(typeof(String), pXmlChild.GetAttribute("sBarcode")), CXml.XmlToObj(typeof(decimal), pXmlChild.GetAttribute("iMultiplier")) }); m_pBarcodes.Rows.Add(pRow); }
					else if (pXmlChild.Name == "PartnerCipher") { pRow.CreateCells(m_pPartnersCiphers, new Object[] { CXml.XmlToObj(typeof(int), pXmlChild.GetAttribute("iPartner")), CXml.XmlToObj(typeof(String), pXmlChild.GetAttribute("sPartner")), CXml.XmlToObj(typeof(String), pXmlChild.GetAttribute("sCipher")) }); m_pPartnersCiphers.Rows.Add(pRow); }
					else if (pXmlChild.Name == "Normative") { pRow.CreateCells(m_pNormativesGrid, new Object[] { CXml.XmlToObj(typeof(int), pXmlChild.GetAttribute("iItem")), CXml.XmlToObj(typeof(String), pXmlChild.GetAttribute("sCipher")), CXml.XmlToObj(typeof(String), pXmlChild.GetAttribute("sTitle")), CXml.XmlToObj(typeof(decimal), pXmlChild.GetAttribute("iAmount")), CXml.XmlToObj(typeof(String), pXmlChild.GetAttribute("sUnit")) }); m_pNormativesGrid.Rows.Add(pRow); }
					else if (pXmlChild.Name == "Image") { pRow.CreateCells(m_pImages, new Object[] { pXmlChild.GetAttribute("sKey"), pXmlChild.GetAttribute("sExtension"), pXmlChild.GetAttribute("aData"), false, CXml.XmlToObj(typeof(String), pXmlChild.GetAttribute("sTitle")) }); m_pImages.Rows.Add(pRow); }
				}
			}

			// Width and height are restored only when iWidth was saved, and iHeight is read on the
			// assumption that it was saved with it, as OnResize writes both together.
			if (COptions.m_pOptions["Options"]["WndAddItem"].GetAttribute("iWidth") != "") { Width = (int)CXml.XmlToObj(typeof(int), COptions.m_pOptions["Options"]["WndAddItem"].GetAttribute("iWidth")); Height = (int)CXml.XmlToObj(typeof(int), COptions.m_pOptions["Options"]["WndAddItem"].GetAttribute("iHeight")); }
			m_iReduceSize = 0;
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	/// <summary>
	/// The prices and stock of the article per office, for the price list and stock pages.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			// The grid is emptied first, so a new article (null m_iItem) shows an empty grid.
			m_pPriceListGrid.Rows.Clear(); m_pPriceListGridHash.Clear();
			if (m_iItem == null) { return; }
			CCommunicationDocument pRequest = new CCommunicationDocument(); pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItemsData")); pRequest["Packet"]["GetItemsData"].SetAttribute("iItem", CXml.ObjToXml(m_iItem));
			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// A null reply leaves the grid empty and the column visibility as it was.
			if (pResponse == null) { return; }
			for (XmlElement pXmlData = pResponse["Packet"].FirstChild as XmlElement; pXmlData != null; pXmlData = pXmlData.NextSibling as XmlElement)
			{
				if (pXmlData.Name != "ItemData") { continue; }
				// The office id is kept as the raw attribute string. It serves both as the cache
				// key and as the value in the GetOffices request.
				String sOffice = pXmlData.GetAttribute("iOffice");
				if (m_pOffices[sOffice] == null)
				{
					// One GetOffices request is sent per office not yet cached. If the reply has
					// no Office, the id itself is cached as the title, so office 7 shows as "7"
					// and is not asked for again.
					CCommunicationDocument pOfficeRequest = new CCommunicationDocument(); pOfficeRequest["Packet"].AppendChild(pOfficeRequest.CreateElement("GetOffices")); pOfficeRequest["Packet"]["GetOffices"].SetAttribute("iOffice", sOffice);
					CCommunicationDocument pOfficeResponse = CManager.Send(CManager.m_pSession, pOfficeRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
					m_pOffices[sOffice] = (pOfficeResponse != null && pOfficeResponse["Packet"]["Office"] != null) ? CXml.XmlToObj(typeof(String), pOfficeResponse["Packet"]["Office"].GetAttribute("sTitle")) as String : sOffice;
				}
				DataGridViewRow pRow = new DataGridViewRow();
				pRow.CreateCells(m_pPriceListGrid, new Object[] { m_pOffices[sOffice], CXml.XmlToObj(typeof(decimal), pXmlData.GetAttribute("iPrice")), CXml.XmlToObj(typeof(decimal), pXmlData.GetAttribute("iStock")) });
				m_pPriceListGrid.Rows.Add(pRow);
				// A later ItemData for the same office overwrites the hash entry, but both rows
				// stay in the grid.
				m_pPriceListGridHash[sOffice] = pRow;
			}
			m_pPriceListGrid.Columns["iStock"].Visible = (m_pPages.SelectedPage == m_pPageStock);
			m_pPriceListGrid.Columns["iPrice"].Visible = (m_pPages.SelectedPage == m_pPagePriceList);
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	/// <summary>
	/// Takes the chosen normative back into the entry fields, to be added again changed.
	/// </summary>
	public void NormativesUpdate()
	{
		try
		{
			if (m_pNormativesGrid.CurrentRow == null) { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "4CFFAEC9", "Normativ ni izbran."), CDebug.Error); return; }
			DataGridViewRow pRow = m_pNormativesGrid.CurrentRow;
			// The cell holds the boxed int put there by OnLoad or NormativesAdd. The as ValueType
			// cast keeps it boxed for the lookup.
			m_iNormativesItem = pRow.Cells["iItem"].Value as ValueType;
			InitializeNormativesItem();
			// The amount is set after InitializeNormativesItem, which leaves the amount box alone.
			m_pNormativesAmount.m_pValue = pRow.Cells["iAmount"].Value;
			// The row is removed now. If the user never adds it back, Submit sends the normatives
			// without it.
			m_pNormativesGrid.Rows.Remove(pRow);
			m_bNormativesChanges = true;
			m_pNormativesAmount.Focus();
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	/// <summary>
	/// The normative article by its cipher, the partner by its number, and the automatic cipher.
	/// </summary>
	public void OnValueChanged(Object pSender, System.EventArgs pArgs)
	{
		try
		{
			// Checking auto cipher clears the typed cipher. Unchecking only enables the box again,
			// so the cipher has to be typed anew.
			if (pSender == m_pAutoCipher) { m_pCipher.Enabled = !m_pAutoCipher.Checked; if (m_pAutoCipher.Checked) { m_pCipher.m_pValue = null; } }
			else if (pSender == m_pNormativesItemSearch)
			{
				// Blank input is ignored, and other input is trimmed, so " 1001 " is looked up as
				// "1001".
				String sCipher = m_pNormativesItemSearch.m_pValue as String; if (sCipher == null || sCipher.Trim() == "") { return; }
				CCommunicationDocument pRequest = new CCommunicationDocument(); pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItems")); pRequest["Packet"]["GetItems"].SetAttribute("sCipher", CXml.ObjToXml(sCipher.Trim()));
				CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// If no article matches, m_iNormativesItem and the shown fields keep their
				// previous values.
				if (pResponse == null || pResponse["Packet"]["Item"] == null) { return; }
				m_iNormativesItem = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Item"].GetAttribute("iItem")) as ValueType;
				InitializeNormativesItem();
			}
			else if (pSender == m_pPartnersCipherPartnerSearch)
			{
				String sPartner = m_pPartnersCipherPartnerSearch.m_pValue as String; int iPartner;
				// Only a whole number is taken as a partner id. " 42 " becomes 42, while "42a" or
				// a typed title is ignored and the previous partner stays.
				if (sPartner == null || !int.TryParse(sPartner.Trim(), out iPartner)) { return; }
				m_iPartnersCipherPartner = iPartner;
				InitializePartnersCipherPartner();
			}
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	/// <summary>
	/// Buttons of the pages (add/delete barcode, partner's cipher, normative, image) and the
	/// declaration templates, whose text is added to the declaration.
	/// </summary>
	public override void OnSubmit(Object pSender, System.EventArgs pArgs)
	{
		try
		{
			if (pSender == m_pBarcodeAdd)
			{
				String sBarcode = m_pBarcode.m_pValue as String;
				// A blank barcode is refused and focus returns to its box. The multiplier may be
				// empty and then goes into the row as null.
				if (sBarcode == null || sBarcode.Trim() == "") { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "BARCODEEMPTY", "Barkoda ni vnešena."), CDebug.Error); m_pBarcode.Focus(); return; }
				// The barcode is trimmed before it is stored. Duplicates are not checked, so the
				// same barcode can appear in two rows.
				DataGridViewRow pRow = new DataGridViewRow(); pRow.CreateCells(m_pBarcodes, new Object[] { sBarcode.Trim(), m_pBarcodeMultiplier.m_pValue }); m_pBarcodes.Rows.Add(pRow);
				m_pBarcode.m_pValue = null; m_pBarcodeMultiplier.m_pValue = null; m_bBarcodeChanges = true;
			}
			else if (pSender == m_pBarcodeDelete) { BarcodeDelete(); }
			else if (pSender == m_pPartnersCipherAdd)
			{
				// A partner has to be resolved through the search box first.
				if (m_pXmlPartnersCipherPartner == null) { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "PARTNERNOTSELECTED", "Partner ni izbran."), CDebug.Error); return; }
				String sCipher = m_pPartnersCipherCipher.m_pValue as String;
				if (sCipher == null || sCipher.Trim() == "") { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "CIPHEREMPTY", "Šifra ni vnešena."), CDebug.Error); return; }
				// The partner title comes from the GetPartners element, not from the text in the
				// search box.
				DataGridViewRow pRow = new DataGridViewRow(); pRow.CreateCells(m_pPartnersCiphers, new Object[] { m_iPartnersCipherPartner, m_pXmlPartnersCipherPartner.GetAttribute("sTitle"), sCipher.Trim() }); m_pPartnersCiphers.Rows.Add(pRow);
				// Clearing the id and calling InitializePartnersCipherPartner blanks the partner
				// search and drops m_pXmlPartnersCipherPartner, so the next add needs a new
				// partner.
				m_iPartnersCipherPartner = null; InitializePartnersCipherPartner(); m_pPartnersCipherCipher.m_pValue = null; m_bPartnersCipherChanges = true;
			}
			else if (pSender == m_pPartnersCipherDelete) { PartnersCipherDelete(); }
			else if (pSender == m_pNormativesAdd) { NormativesAdd(); m_bNormativesChanges = true; }
			else if (pSender == m_pNormativesUpdate) { NormativesUpdate(); }
			else if (pSender == m_pNormativesDelete) { NormativesDelete(); m_bNormativesChanges = true; }
			else if (pSender == m_pImageAddFromFile)
			{
				// The filter offers common image extensions, and the chosen file is later read
				// into memory whole.
				OpenFileDialog pDialog = new OpenFileDialog(); pDialog.Filter = "Slike (*.jpg;*.jpeg;*.png;*.gif;*.bmp)|*.jpg;*.jpeg;*.png;*.gif;*.bmp";
				if (pDialog.ShowDialog(this) != DialogResult.OK) { return; }
				// Each image gets a fresh GUID key. For a file named apple.png, the row holds the
				// extension ".png", the title "apple" and the file bytes as base64.
				DataGridViewRow pRow = new DataGridViewRow(); pRow.CreateCells(m_pImages, new Object[] { Guid.NewGuid().ToString(), System.IO.Path.GetExtension(pDialog.FileName), Convert.ToBase64String(System.IO.File.ReadAllBytes(pDialog.FileName)), false, System.IO.Path.GetFileNameWithoutExtension(pDialog.FileName) }); m_pImages.Rows.Add(pRow);
				m_bImagesChanges = true;
			}
			else if (pSender == m_pImageDelete) { ImageDelete(); }
			else if (pSender is CButton && (pSender as CButton).Parent == m_pDeclarationTemplates)
			{
				String sDeclaration = m_pDeclaration.m_pValue as String;
				// The template text goes on a new line. An empty declaration plus template "A"
				// gives "A", and adding "B" after that gives "A", a CRLF, then "B".
				m_pDeclaration.m_pValue = ((sDeclaration == null || sDeclaration == "") ? "" : sDeclaration + "\r\n") + ((pSender as CButton).m_pData as String);
			}
			else { base.OnSubmit(pSender, pArgs); }
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	/// <summary>
	/// F12 saves and Escape closes the window with Cancel. Handled is set so the key goes no
	/// further.
	/// </summary>
	public void OnKeyDown(Object pSender, KeyEventArgs pArgs)
	{
		try
		{
			switch (pArgs.KeyCode)
			{
				case Keys.F12: Submit(); pArgs.Handled = true; break;
				case Keys.Escape: DialogResult = DialogResult.Cancel; pArgs.Handled = true; break;
			}
		}
		catch (Exception pException) { string sWriter = (pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace); CDebug.Debug(sWriter); CDebug.Write(sWriter); CDebug.SendMail("Debug report", sWriter); CDebug.Show(sWriter, CDebug.Error); }
	}

	/// <summary>
	/// Saves the article (AddItem / UpdateItem) with its barcodes, partners' ciphers, normatives and
	/// images; the attributes of the loaded row this window does not show are sent back unchanged.
	/// </summary>
	public void Submit()
	{
		try
		{
			String sCipher = m_pCipher.m_pValue as String;
			// The cipher is required only when auto cipher is off. The checks run in the order
			// cipher, title, unit, and the first one that fails focuses its field and returns.
			if (!m_pAutoCipher.Checked && (sCipher == null || sCipher.Trim() == "")) { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "CIPHEREMPTY", "Šifra ni vnešena."), CDebug.Error); m_pCipher.Focus(); return; }
			String sTitle = m_pTitle.m_pValue as String;
			if (sTitle == null || sTitle.Trim() == "") { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "TITLEEMPTY", "Naziv ni vnešen."), CDebug.Error); m_pTitle.Focus(); return; }
			if (m_pUnit.m_pValue == null) { CDebug.Show(CTranslator.Translate(("WndAddItem" + "_") + "UNITEMPTY", "Enota ni izbrana."), CDebug.Error); m_pUnit.Focus(); return; }

			// A null m_iItem makes the request AddItem; otherwise it is UpdateItem for that id.
			String sCommand = (m_iItem == null) ? "AddItem" : "UpdateItem";
			CCommunicationDocument pRequest = new CCommunicationDocument(); XmlElement pXmlItem = pRequest.CreateElement(sCommand); pRequest["Packet"].AppendChild(pXmlItem);
			// The attributes of the loaded row are copied first so the ones set below override
			// them. Child elements of m_pXmlItem are not copied, because the lists are rebuilt
			// from the grids.
			if (m_pXmlItem != null) { foreach (XmlAttribute pAttribute in m_pXmlItem.Attributes) { pXmlItem.SetAttribute(pAttribute.Name, pAttribute.Value); } }
			if (m_iItem != null) { pXmlItem.SetAttribute("iItem", CXml.ObjToXml(m_iItem)); }
			// The conditional keeps Trim away from a null cipher when auto cipher is on.
			pXmlItem.SetAttribute("sCipher", CXml.ObjToXml(m_pAutoCipher.Checked ? null : sCipher.Trim()));
			pXmlItem.SetAttribute("bAutoCipher", CXml.ObjToXml(m_pAutoCipher.Checked));
			pXmlItem.SetAttribute("sTitle", CXml.ObjToXml(sTitle.Trim()));
			pXmlItem.SetAttribute("sTouchTitle", CXml.ObjToXml(m_pTouchTitle.m_pValue as String));
			pXmlItem.SetAttribute("sDeclaration", CXml.ObjToXml(m_pDeclaration.m_pValue as String));
			pXmlItem.SetAttribute("iUnit", CXml.ObjToXml(m_pUnit.m_pValue));
			// sUnit is the combo's shown text, sent next to the unit id.
			pXmlItem.SetAttribute("sUnit", CXml.ObjToXml(m_pUnit.Text));
			pXmlItem.SetAttribute("bActive", CXml.ObjToXml(m_pActive.Checked));

			// Each list is sent as child elements of the command, one per grid row, with the
			// attributes named after the grid columns.
			foreach (DataGridViewRow pRow in m_pBarcodes.Rows) { XmlElement pXml = pRequest.CreateElement("Barcode"); pXml.SetAttribute("sBarcode", CXml.ObjToXml(pRow.Cells["sBarcode"].Value)); pXml.SetAttribute("iMultiplier", CXml.ObjToXml(pRow.Cells["iMultiplier"].Value)); pXmlItem.AppendChild(pXml); }
			foreach (DataGridViewRow pRow in m_pPartnersCiphers.Rows) { XmlElement pXml = pRequest.CreateElement("PartnerCipher"); pXml.SetAttribute("iPartner", CXml.ObjToXml(pRow.Cells["iPartner"].Value)); pXml.SetAttribute("sPartner", CXml.ObjToXml(pRow.Cells["sPartner"].Value)); pXml.SetAttribute("sCipher", CXml.ObjToXml(pRow.Cells["sCipher"].Value)); pXmlItem.AppendChild(pXml); }
			foreach (DataGridViewRow pRow in m_pNormativesGrid.Rows) { XmlElement pXml = pRequest.CreateElement("Normative"); pXml.SetAttribute("iItem", CXml.ObjToXml(pRow.Cells["iItem"].Value)); pXml.SetAttribute("sCipher", CXml.ObjToXml(pRow.Cells["sCipher"].Value)); pXml.SetAttribute("sTitle", CXml.ObjToXml(pRow.Cells["sTitle"].Value)); pXml.SetAttribute("iAmount", CXml.ObjToXml(pRow.Cells["iAmount"].Value)); pXml.SetAttribute("sUnit", CXml.ObjToXml(pRow.Cells["sUnit"].Value)); pXmlItem.AppendChild(pXml); }
			// Images deleted here (bDelete) are left out.
			foreach (DataGridViewRow pRow in m_pImages.Rows) { if (true.Equals(pRow.Cells["bDelete"].Value)) { continue; } XmlElement pXml = pRequest.CreateElement("Image"); pXml.SetAttribute("sKey", CXml.ObjToXml(pRow.Cells["sKey"].Value)); pXml.SetAttribute("sExtension", CXml.ObjToXml(pRow.Cells["sExtension"].Value)); pXml.SetAttribute("sTitle", CXml.ObjToXml(pRow.Cells["sTitle"].Value)); pXml.SetAttribute("aData", pRow.Cells["aData"].Value as String); pXmlItem.AppendChild(pXml); }

			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// Send has already reported the failure; the article stays open for another try.
			if (pResponse == null) { return; }
			// For AddItem the reply's Item carries the new id, which replaces the null m_iItem. OK
			// is set in every case once a reply arrived.
			if (pResponse["Packet"]["Item"] != null) { m_iItem = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Item"].GetAttribute("iItem")) as ValueType; }
			DialogResult = DialogResult.OK;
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
