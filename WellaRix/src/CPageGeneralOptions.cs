/*
 * Shows a settings page for the application language, the registry language, whether the document
 * language is asked for (with the languages that are then offered), the background colour and auto
 * login. The page is a single shared instance reached through Instance. The constructor places the
 * controls in cells of a CPanel table and wires their events. Each time the page is selected,
 * InitializePage refills one language list from the local translations and the other from a
 * GetLanguages request to the server, then sets the controls with their events switched off. The
 * change handlers write each value into the COptions XML, save it, and call InitializeScreen to
 * show or hide the rows that depend on the check boxes. Every method except Dispose catches its
 * own exceptions and reports them through CDebug.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using System.Management;


/// <summary>
/// The settings page, which other code reaches through the static m_pInstance or Instance; its
/// controls are public fields.
/// </summary>
internal class CPageGeneralOptions : CPage
	{
	/// <summary>
	/// Set by the first construction, and by Instance when no page exists yet.
	/// </summary>
	public static CPageGeneralOptions	m_pInstance;
	
	/// <summary>
	/// Table layout built from markup; each control is added to the cell found under its id, and
	/// the rows are shown, hidden or resized through the same lookup.
	/// </summary>
	public	CPanel					m_pLayout;
	
	public	CComboBox				m_pLanguage;
	/// <summary>
	/// Lists the languages the server reports; the value shown comes from
	/// CManager.RegistryLanguage, but a change is saved to Options/Manager/sRegistryLanguage.
	/// </summary>
	public	CComboBox				m_pRegistryLanguage;
	public	CComboBox				m_pFunctionKeysHeight;
	public	CComboBox				m_pDefaultDocumentType;
	public	CComboBox				m_pCashierRowsHeight;
	public	CComboBox				m_pPaymentRowsHeight;
	public	CComboBox				m_pMainMenuFontSize;

	public	CButton					m_pTranslations;

	public	CCheckBox				m_pAlertOutOfStock;
	public	CCheckBox				m_pOfficesStock;
	public	CCheckBox				m_pAskZeroValue;
	public	CCheckBox				m_pPreview;
	public	CCheckBox				m_pTouchScreen;
	public	CCheckBox				m_pMultiUser;
	public	CCheckBox				m_pTouchKeyboard;

	public	CCheckBox				m_pDisplayReceipt;
	public	CCheckBox				m_pDisplayReceiptFromProforma;
	public	CCheckBox				m_pDisplayReceiptFromOrder;
	public	CCheckBox				m_pDisplayProforma;
	public	CCheckBox				m_pDisplayOrder;
	public	CCheckBox				m_pDisplayGiveBack;
	public	CCheckBox				m_pDisplayPackingList;
	public	CCheckBox				m_pDisplayRedemption;
	public	CCheckBox				m_pDisplayReverseAcceptance;
	public	CCheckBox				m_pDisplayReverseGiveBack;
	public	CCheckBox				m_pDisplayPayIn;
	public	CCheckBox				m_pDisplayComissionPackingList;
	public	CCheckBox				m_pDisplayPrepayment;

	public	CCheckBox				m_pHidePrintDateA4;
	public	CCheckBox				m_pHeaderNextPagesSpacingA4;
	public	CCheckBox				m_pHeaderOnEachPageA4;
	public	CComboBox				m_pDisplayCashier;
	
	public	CComboBox				m_pNumCopiesReceipt;
	public	CComboBox				m_pNumCopiesProforma;
	public	CComboBox				m_pNumCopiesOrder;
	public	CComboBox				m_pNumCopiesGiveBack;
	public	CComboBox				m_pNumCopiesPackingList;
	public	CComboBox				m_pNumCopiesRedemption;
	public	CComboBox				m_pNumCopiesReverseAcceptance;
	public	CComboBox				m_pNumCopiesReverseGiveBack;
	public	CComboBox				m_pNumCopiesComissionPackingList;
	public	CComboBox				m_pNumCopiesPrepayment;
	public	CComboBox				m_pNumCopiesPayIn;
	
	public	CCheckBox				m_pAskDocumentType;
	/// <summary>
	/// When checked, the visible-languages row is shown and the choice is stored as
	/// Options/Cashier/bAskDocumentLanguage.
	/// </summary>
	public	CCheckBox				m_pAskDocumentLanguage;
	public	CCheckBox				m_pAskPackingLists;
    public  CCheckBox				m_pAskDocumentUser;
    public	CCheckBox				m_pAutoOpenCashier;
	public	CCheckBox				m_pSwitchUserByCipherOnly;
	public	CCheckBox				m_pNegativeReceiptAsCreditNote;
	
	public	CComboBox				m_pRoundRedemption;
	public	CComboBox				m_pRegion;
	
	public	CButton					m_pVisibleLanguages;
	/// <summary>
	/// Holds one item per translation language; each item's m_pData carries the upper-case language
	/// code.
	/// </summary>
	public	ContextMenuStrip		m_pVisibleLanguagesMenu;
	
	/// <summary>
	/// Declared with new, so it hides the base CPage member of the same name wherever this type is
	/// used.
	/// </summary>
	public	new CComboBox			m_pPrinter;
	public	CComboBox				m_pPrinterPartner;

	/// <summary>
	/// Page-level flag that only OnBackColorChanged reads; the combo boxes and check boxes use
	/// their own m_bEventsDisabled instead.
	/// </summary>
	public	bool					m_bEventsDisabled;

	/// <summary>
	/// Its BackColor is both the shown and the stored colour; any change is saved by
	/// OnBackColorChanged.
	/// </summary>
	public	CButton					m_pBackgroundColor;
	
	public	CCheckBox				m_pVisualStyles;
	public	CCheckBox				m_pShadesAndGradients;
	
	/// <summary>
	/// When checked, the pAutoLoginContainer row is shown and Options/Manager/bAutoLogin is set.
	/// </summary>
	public	CCheckBox				m_pAutoLogin;
	public	CComboBox				m_pAutoLoginType;
	public	CComboBox				m_pAutoLoginUser;

    public	CComboBox				m_pDefaultPriceList;
    public	CComboBox				m_pSignatureWidth;
    public	CComboBox				m_pDefaultFullScreen;

	public	ArrayList				m_aFontSizes;
	
	
	/// <summary>
	/// Builds the page: the application language, the registry language, whether the document
	/// language is asked for (with the languages offered then), the background colour and auto
	/// login. Every change is written to the options file at once.
	/// </summary>
	public CPageGeneralOptions()
	{
	    try
	    {
			// Any later construction returns here with nothing built, so the page built first
			// stays the one that Instance returns.
			if (m_pInstance != null)
				return;
			m_pInstance = this;
			
			BackColor	= Color.White;
			// Each label passes the page name, an underscore and a tag to CTranslator.Translate,
			// together with a built-in text for that label.
			Text		= CTranslator.Translate("PageGeneralOptions" + '_' + "TITLE", "Splošne nastavitve");
			
			// --------------------------------------------------
			
			m_pLayout = new CPanel();
			
			// The cell ids in this markup are the keys used below to add controls, so renaming an
			// id means renaming its lookup as well. pVisibleLanguagesContainer and
			// pAutoLoginContainer are the rows that InitializeScreen shows and hides.
			m_pLayout.Initialize(
				"<table>" +
					"<tr height=\"*\">" +
						"<td width=\"*\">" +
							"<table id=\"pMainOwner\" style=\"overflow-y: auto;\">" +
								"<tr height=\"100px\" id=\"pMainContainer\">" +
									"<td width=\"*\">" +
										"<table id=\"pContainer\">" +
											"<tr height=\"22px\">" +
												"<td width=\"200px\">" + CXml.Escape(CTranslator.Translate("PageGeneralOptions" + '_' + "LANGUAGE", "Jezik programa")) + "</td>" +
												"<td width=\"250px\" id=\"pLanguage\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"200px\">" + CXml.Escape(CTranslator.Translate("PageGeneralOptions" + '_' + "REGISTRYLANGUAGE", "Jezik šifrantov")) + "</td>" +
												"<td width=\"250px\" id=\"pRegistryLanguage\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"200px\">" + CXml.Escape(CTranslator.Translate("PageGeneralOptions" + '_' + "ASKDOCUMENTLANGUAGE", "Vprašaj za jezik dokumenta")) + "</td>" +
												"<td width=\"250px\" id=\"pAskDocumentLanguage\"></td>" +
											"</tr>" +
											"<tr height=\"26px\" id=\"pVisibleLanguagesContainer\">" +
												"<td width=\"200px\">" + CXml.Escape(CTranslator.Translate("PageGeneralOptions" + '_' + "VISIBLELANGUAGES", "Vidni jeziki dokumentov")) + "</td>" +
												"<td width=\"120px\" id=\"pVisibleLanguages\"></td>" +
											"</tr>" +
											"<tr height=\"26px\">" +
												"<td width=\"200px\">" + CXml.Escape(CTranslator.Translate("PageGeneralOptions" + '_' + "BACKGROUNDCOLOR", "Barva ozadja")) + "</td>" +
												"<td width=\"120px\" id=\"pBackgroundColor\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"200px\">" + CXml.Escape(CTranslator.Translate("PageGeneralOptions" + '_' + "AUTOLOGIN", "Samodejna prijava")) + "</td>" +
												"<td width=\"250px\" id=\"pAutoLogin\"></td>" +
											"</tr>" +
											"<tr height=\"1px\" id=\"pAutoLoginContainer\">" +
												"<td width=\"*\"></td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
				"</table>");
			
			// The layout has to be added before its panels are positioned and their heights read.
			Controls.Add(m_pLayout);
			
			// The content row starts at a placeholder height and follows the real height of the
			// content, so the scrolling owner can reach every row.
			m_pLayout["pMainContainer"].m_iHeight = (decimal)(m_pLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
			
			(m_pLayout["pMainOwner"].m_pOwner as CPanel).PositionPanel();
			
			(m_pLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged += new EventHandler(OnTotalHeightChanged);
			
			// --------------------------------------------------
			
			m_pLanguage = new CComboBox();
			// All three selection controls share OnValueChanged, which tells them apart by
			// comparing the sender.
			m_pLanguage.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["pLanguage"].Controls.Add(m_pLanguage);
			
			m_pRegistryLanguage = new CComboBox();
			m_pRegistryLanguage.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["pRegistryLanguage"].Controls.Add(m_pRegistryLanguage);
			
			m_pAskDocumentLanguage = new CCheckBox();
			m_pAskDocumentLanguage.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["pAskDocumentLanguage"].Controls.Add(m_pAskDocumentLanguage);
			
			m_pVisibleLanguagesMenu = new ContextMenuStrip();
			// InitializeLanguages fills the menu. OnOpening checks each item from the options, and
			// OnClick stores the toggled language.
			m_pVisibleLanguagesMenu.ItemClicked += new ToolStripItemClickedEventHandler(OnClick);
			m_pVisibleLanguagesMenu.Opening += new System.ComponentModel.CancelEventHandler(OnOpening);
			
			m_pVisibleLanguages = new CButton();
			m_pVisibleLanguages.Text = CTranslator.Translate("PageGeneralOptions" + '_' + "CHOOSE", "Izberi");
			m_pVisibleLanguages.Dock = DockStyle.None;
			m_pVisibleLanguages.Size = new Size(100, 24);
			// Both buttons raise Submit into the same OnSubmit, which branches on the sender.
			m_pVisibleLanguages.Submit += new EventHandler(OnSubmit);
			m_pLayout["pVisibleLanguages"].Controls.Add(m_pVisibleLanguages);
			
			m_pBackgroundColor = new CButton();
			m_pBackgroundColor.Dock = DockStyle.None;
			m_pBackgroundColor.Size = new Size(100, 24);
			m_pBackgroundColor.Submit += new EventHandler(OnSubmit);
			// The colour is saved through BackColorChanged rather than in OnSubmit, so any
			// BackColor assignment made while m_bEventsDisabled is false is written to the
			// options.
			m_pBackgroundColor.BackColorChanged += new EventHandler(OnBackColorChanged);
			m_pLayout["pBackgroundColor"].Controls.Add(m_pBackgroundColor);
			
			m_pAutoLogin = new CCheckBox();
			m_pAutoLogin.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["pAutoLogin"].Controls.Add(m_pAutoLogin);
		}
		catch (Exception ex)
		{
			// The report joins the exception message, its stack trace and the current stack trace,
			// then logs, writes, mails and shows it. The page keeps running afterwards with
			// whatever was built before the throw.
			String	sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report", sErrorMessage);
			CDebug.Show(sErrorMessage, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Called by Dispose(true) before the base dispose; its try block does no work.
	/// </summary>
	private void Destructor()
	{
	    try
	    {
	    }
	    catch (Exception ex)
	    {
	        String	sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
		    CDebug.Debug(sErrorMessage);
		    CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report", sErrorMessage);
		    CDebug.Show(sErrorMessage, CDebug.Error);
	    }
	}
	
	/// <summary>
	/// Creates the page on first use. When construction fails inside its own catch, a partly built
	/// page is still returned.
	/// </summary>
	public static CPageGeneralOptions Instance
	{
		get
		{
		    try
			{
				if (m_pInstance == null)
				    m_pInstance = new CPageGeneralOptions();

			}
			catch (Exception ex)
			{
                String	sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report", sErrorMessage);
			    CDebug.Show(sErrorMessage, CDebug.Error);
			}
			return m_pInstance;
		}
	}

	/// <summary>
	/// Keeps the buttons that CPage sets up and adds none of its own.
	/// </summary>
	public override void InitializeButtons()
	{
	    try
	    {
			base.InitializeButtons();
	   }
	    catch (Exception ex)
	    {
	        String	sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
		    CDebug.Debug(sErrorMessage);
		    CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report", sErrorMessage);
		    CDebug.Show(sErrorMessage, CDebug.Error);
	    }
	}	
	/// <summary>
	/// Loads the page from the options each time it is selected: both language lists, the check
	/// boxes and the background colour. Nothing is written while the controls are set.
	/// </summary>
	public override void InitializePage()
	{
	    try
	    {
			// Both lists are rebuilt on every selection, so languages added to the translations or
			// on the server appear without recreating the page.
			InitializeLanguages();
			InitializeRegistryLanguages();
			
			// --------------------------------------------------
			
			m_pAskDocumentLanguage.m_bEventsDisabled	= true;
			// XmlToObj is called twice. The is-bool test turns a missing or unparsable attribute
			// into false instead of letting the cast throw.
			m_pAskDocumentLanguage.Checked				= CXml.XmlToObj(typeof(bool), COptions.m_pOptions["Options"]["Cashier"].GetAttribute("bAskDocumentLanguage")) is bool && (bool)CXml.XmlToObj(typeof(bool), COptions.m_pOptions["Options"]["Cashier"].GetAttribute("bAskDocumentLanguage"));
			m_pAskDocumentLanguage.m_bEventsDisabled	= false;
			
			m_pAutoLogin.m_bEventsDisabled				= true;
			m_pAutoLogin.Checked						= CXml.XmlToObj(typeof(bool), COptions.m_pOptions["Options"]["Manager"].GetAttribute("bAutoLogin")) is bool && (bool)CXml.XmlToObj(typeof(bool), COptions.m_pOptions["Options"]["Manager"].GetAttribute("bAutoLogin"));
			m_pAutoLogin.m_bEventsDisabled				= false;
			
			// --------------------------------------------------
			
			// Without a stored colour the button shows the default control colour.
			String	sBackgroundColor	= CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Documents"].GetAttribute("sBackgroundColor")) as String;
			
			// Setting BackColor here would otherwise raise OnBackColorChanged and write the loaded
			// value straight back to the options.
			m_bEventsDisabled = true;
			
			// Both null and an empty attribute fall back to SystemColors.Control. That colour is
			// only written back if the user later picks a different one.
			if (sBackgroundColor != null && !sBackgroundColor.Equals(""))
				m_pBackgroundColor.BackColor = ColorTranslator.FromHtml(sBackgroundColor);
			else
				m_pBackgroundColor.BackColor = SystemColors.Control;
			
			// InitializeScreen, which follows, reads the Checked states just loaded, so it must
			// stay after them.
			m_bEventsDisabled = false;
			
			// --------------------------------------------------
			
			InitializeScreen();
		}
		catch (Exception ex)
		{
			// Clearing the flag here stops a failed load from leaving later colour changes
			// unsaved.
			m_bEventsDisabled = false;
			
			String	sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report", sErrorMessage);
			CDebug.Show(sErrorMessage, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Collects every language used in the translations under the current namespace, gives each a
	/// display title, sorts the list by title, and fills both the language combo box and the
	/// visible-languages menu in that same order.
	/// </summary>
	public void InitializeLanguages()
	{
	    try
	    {
        	// Clearing and refilling Items must not raise OnValueChanged, which would save an
        	// empty or interim value.
        	m_pLanguage.m_bEventsDisabled = true;
			
			m_pLanguage.Items.Clear();
			m_pVisibleLanguagesMenu.Items.Clear();
			
			// Set of upper-case codes already added, so a language used by many documents is
			// listed once.
			Hashtable	pLanguages		= new Hashtable();
			ArrayList	aResult			= new ArrayList();
			
			// --------------------------------------------------
			
			XmlElement	pLanguage	= CTranslator.m_pTranslations["Translations"].FirstChild as XmlElement;
				
			// Only root children named CTranslator.m_sNamespace are read. Their child elements are
			// documents, and each attribute name on a document is a language code.
			while (pLanguage != null)
			{
				if (pLanguage.Name == CTranslator.m_sNamespace)
				{
					// --------------------------------------------------
					
					XmlElement	pDocument	= pLanguage.FirstChild as XmlElement;
					
					while (pDocument != null)
					{
						// --------------------------------------------------
						
						for (int i = 0; i < pDocument.Attributes.Count; i++)
						{
							// Codes are upper-cased before the duplicate check, so "de" and "DE"
							// count as one language.
							String	sLanguage	= pDocument.Attributes[i].Name.ToUpper();
							
							if (pLanguages[sLanguage] == null)
							{
								pLanguages[sLanguage] = true;
								
								// --------------------------------------------------
								
								String	sTitle		= CManager.GetLanguageTitle(sLanguage, CManager.ApplicationLanguage, false);
								String	sTitleTmp	= CManager.GetLanguageTitle(sLanguage, sLanguage, false);
								String	sTitleEn	= CManager.GetLanguageTitle(sLanguage, "EN", false);
								
								// The title is the language's name in the application language if
								// known, otherwise its English name, otherwise the bare code. For
								// example, a code with no known titles is shown as the code
								// itself.
								String	sText		= sLanguage;
								
								if (sTitle != null && !sTitle.Equals(""))
									sText = sTitle;
								else if (sTitleEn != null && !sTitleEn.Equals(""))
									sText = sTitleEn;

								// Languages other than the application language also get their own
								// name in parentheses. A code with all three titles known is shown
								// as its application-language name followed by its own name in
								// brackets.
								if (sTitleTmp != null && !sTitleTmp.Equals("") && sLanguage != CManager.ApplicationLanguage)
									sText += " (" + sTitleTmp + ")";
									
								// --------------------------------------------------
								
								Hashtable	pItem	= new Hashtable();
									
								pItem["sLanguage"]		= sLanguage;
								pItem["sLanguageTitle"]	= sText;
								
								aResult.Add(pItem);
							}
						}

				        pDocument = pDocument.NextSibling as XmlElement;
					}

					// --------------------------------------------------
				}
				
				// --------------------------------------------------
					
				pLanguage = pLanguage.NextSibling as XmlElement;
			}
			
			// --------------------------------------------------
		
			CHashtableComparer	pHashtableComparer	= new CHashtableComparer();

    		// Sorting on the built title, not the code, keeps the combo box and the menu in the
    		// order the user reads them.
    		pHashtableComparer.m_aColumns.Add(new CComparer.Column("sLanguageTitle", CComparer.Default));

    		aResult.Sort(pHashtableComparer);
			
			// Both controls are filled in one loop, so the menu and the combo box list the same
			// languages in the same order.
			for (int i = 0; i < aResult.Count; i++)
			{
    			Hashtable	pTmp	= aResult[i] as Hashtable;
    			
    			// --------------------------------------------------
    			
    			String	sLanguage		 = pTmp["sLanguage"]		as String;
    			String	sLanguageTitle	= pTmp["sLanguageTitle"]	as String;
    			
    			// --------------------------------------------------
    			
				m_pLanguage.Items.Add(new CComboBoxItem(sLanguage, sLanguageTitle));
				
				CToolStripMenuItem	pMenuItem	= new CToolStripMenuItem();
				
				pMenuItem.Text		= sLanguageTitle;
				// OnOpening and OnClick read the code back from m_pData to find its attribute
				// under Options/Cashier/Languages.
				pMenuItem.m_pData	= sLanguage;
				
				m_pVisibleLanguagesMenu.Items.Add(pMenuItem);
   			}
		    
		    // The stored value is applied only after the items exist, while events are still off,
		    // so loading does not save it again.
		    m_pLanguage.m_pValue = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sLanguage")) as String;
		    m_pLanguage.m_bEventsDisabled = false;
		}
		catch (Exception ex)
		{
			String	sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report", sErrorMessage);
			CDebug.Show(sErrorMessage, CDebug.Error);
		}
	}
	/// <summary>
	/// Asks the server for its languages with a GetLanguages packet and fills the registry language
	/// combo box, titling each entry with the same rule as InitializeLanguages.
	/// </summary>
	public void InitializeRegistryLanguages()
	{
	    try
	    {
        	m_pRegistryLanguage.m_bEventsDisabled = true;
			
			m_pRegistryLanguage.Items.Clear();
			
			CCommunicationDocument	pSend	= new CCommunicationDocument();
			
			pSend["Packet"].AppendChild(pSend.CreateElement("GetLanguages"));
			
			// If the reply is not a CCommunicationDocument, the next line throws and the catch
			// reports it, leaving the list cleared.
			CCommunicationDocument	pReceive		= CManager.Send(CManager.m_pSession, pSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			XmlElement				pLanguage		= pReceive["Packet"].FirstChild as XmlElement;
				
			while (pLanguage != null)
			{
				// Only child elements named Language are taken; their sLanguage attribute is the
				// code.
				if (pLanguage.Name == "Language")
				{
					XmlElement	pTmp	= pLanguage;
					
					// --------------------------------------------------
				
					String	sLanguage		= CXml.XmlToObj(typeof(String), pTmp.Attributes["sLanguage"].Value) as String;

					// Same title choice as in InitializeLanguages: the application-language name,
					// else the English name, else the code, plus the language's own name when it
					// is not the application language.
					String	sTitle			= CManager.GetLanguageTitle(sLanguage, CManager.ApplicationLanguage, false);
					String	sTitleTmp		= CManager.GetLanguageTitle(sLanguage, sLanguage, false);
					String	sTitleEn		= CManager.GetLanguageTitle(sLanguage, "EN", false);
					
					String	sText			= sLanguage;
					
					if (sTitle != null && !sTitle.Equals(""))
						sText = sTitle;
					else if (sTitleEn != null && !sTitleEn.Equals(""))
						sText = sTitleEn;

					if (sTitleTmp != null && !sTitleTmp.Equals("") && sLanguage != CManager.ApplicationLanguage)
						sText += " (" + sTitleTmp + ")";
					
					// --------------------------------------------------
					
					m_pRegistryLanguage.Items.Add(new CComboBoxItem(sLanguage, sText));
				}
					
				pLanguage = pLanguage.NextSibling as XmlElement;
			}
		
		    m_pRegistryLanguage.Sorted				= true;
		    // The current value comes from CManager.RegistryLanguage, not from the attribute that
		    // OnValueChanged writes.
		    m_pRegistryLanguage.m_pValue			= CManager.RegistryLanguage;
		    m_pRegistryLanguage.m_bEventsDisabled	= false;
		}
		catch (Exception ex)
		{
			String	sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report", sErrorMessage);
			CDebug.Show(sErrorMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Shows each dependent row exactly when its check box is checked. It runs after loading and
	/// after each check-box change.
	/// </summary>
	public void InitializeScreen()
	{
	    try
	    {
			if (m_pAskDocumentLanguage.Checked)
			    m_pLayout["pVisibleLanguagesContainer"].m_bVisible = true;
			else
			    m_pLayout["pVisibleLanguagesContainer"].m_bVisible = false;
			
			if (m_pAutoLogin.Checked)
			    m_pLayout["pAutoLoginContainer"].m_bVisible = true;
			else
			    m_pLayout["pAutoLoginContainer"].m_bVisible = false;
		}
		catch (Exception ex)
		{
			String	sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report", sErrorMessage);
			CDebug.Show(sErrorMessage, CDebug.Error);
		}
	}
	
	public override void OnSubmit(Object a, EventArgs b)
	{
		try
		{
			// Submit events are ignored unless this page has a parent and is its selected page.
			if (m_pParent == null || m_pParent.SelectedPage != this)
				return;

			// --------------------------------------------------

			if (a == m_pVisibleLanguages)
				m_pVisibleLanguagesMenu.Show(Cursor.Position.X, Cursor.Position.Y);
			else if (a == m_pBackgroundColor)
			{
				// The dialog opens on the current button colour, so cancelling leaves everything
				// unchanged.
				ColorDialog	pColorDialog	= new ColorDialog();
				
				pColorDialog.Color = m_pBackgroundColor.BackColor;
				
				if (pColorDialog.ShowDialog() == DialogResult.OK)
				{
					// This assignment raises BackColorChanged, and OnBackColorChanged saves the
					// new colour.
					m_pBackgroundColor.BackColor = pColorDialog.Color;
				}
			}
			
			// --------------------------------------------------
			
			base.OnSubmit(a, b);
		}
		catch (Exception ex)
		{
			String	sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report", sErrorMessage);
			CDebug.Show(sErrorMessage, CDebug.Error);
		}
	}
	/// <summary>
	/// Flips the clicked language's visibility flag in the options and saves it at once. The item's
	/// own Checked state is not changed here; OnOpening refreshes it the next time the menu opens.
	/// </summary>
	public void OnClick(Object a, ToolStripItemClickedEventArgs b)
	{
		try
		{
			// --------------------------------------------------
			
			CToolStripMenuItem	pMenuItem	= b.ClickedItem as CToolStripMenuItem;
			
			if (pMenuItem == null)
				return;
			
			String	sLanguage	= pMenuItem.m_pData as String;
			
			if (sLanguage == null || sLanguage.Equals(""))
				return;
			
			// The new value is the opposite of the shown check mark, which OnOpening took from the
			// options.
			bool	bChecked	= pMenuItem.Checked == false;
			
			// The attribute is named by the language code, for example an attribute named DE for
			// the code DE, and holds the serialized bool.
			COptions.m_pOptions["Options"]["Cashier"]["Languages"].SetAttribute(sLanguage, CXml.ObjToXml(bChecked));
				
			COptions.SaveOptions();
			
			// --------------------------------------------------
			
			m_pVisibleLanguagesMenu.Hide();
			
			// A warning is shown only when a language is turned on, not when it is turned off.
			if (bChecked)
			    CDebug.Show(CTranslator.Translate("PageGeneralOptions" + '_' + "50A23C21", "Pozor ! Izbran jezik bo viden le pri dokumentih, za katere prevod v ta jezik že obstaja in je preverjen."), CDebug.Warning);
		}
		catch (Exception ex)
		{
			String	sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report", sErrorMessage);
			CDebug.Show(sErrorMessage, CDebug.Error);
		}
	}
	/// <summary>
	/// A changed language or check box is written to the options at once. The check boxes also
	/// show or hide the rows that belong to them.
	/// </summary>
	public void OnValueChanged(Object a, EventArgs b)
	{
		try
		{
			// Each branch writes one attribute and saves the whole options document before
			// returning. Senders that match no branch are ignored.
			if (a == m_pLanguage)
			{
				// The selected item's value, which is the upper-case code from
				// InitializeLanguages, is stored as it stands.
				COptions.m_pOptions["Options"]["Manager"].SetAttribute("sLanguage", CXml.ObjToXml(m_pLanguage.m_pValue));
				
				COptions.SaveOptions();
			}
			else if (a == m_pRegistryLanguage)
			{
				COptions.m_pOptions["Options"]["Manager"].SetAttribute("sRegistryLanguage", CXml.ObjToXml(m_pRegistryLanguage.m_pValue));
				
				COptions.SaveOptions();
			}
			else if (a == m_pAskDocumentLanguage)
			{
				COptions.m_pOptions["Options"]["Cashier"].SetAttribute("bAskDocumentLanguage", CXml.ObjToXml(m_pAskDocumentLanguage.Checked));
				
				COptions.SaveOptions();
				
				// Called after the save, so the shown rows follow the value just stored.
				InitializeScreen();
			}
			else if (a == m_pAutoLogin)
			{
				COptions.m_pOptions["Options"]["Manager"].SetAttribute("bAutoLogin", CXml.ObjToXml(m_pAutoLogin.Checked));
				
				COptions.SaveOptions();
				
				InitializeScreen();
			}
		}
		catch (Exception ex)
		{
			String	sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report", sErrorMessage);
			CDebug.Show(sErrorMessage, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Before the visible-languages menu opens, each language is checked as Options/Cashier/Languages
	/// stores it, so OnClick turns the shown state round.
	/// </summary>
	public void OnOpening(Object a, System.ComponentModel.CancelEventArgs b)
	{
		try
		{
			// All menu items are checked against this one element, which holds one attribute per
			// language.
			XmlElement	pLanguages	= COptions.m_pOptions["Options"]["Cashier"]["Languages"];
			
			for (int i = 0; i < m_pVisibleLanguagesMenu.Items.Count; i++)
			{
				CToolStripMenuItem	pMenuItem	= m_pVisibleLanguagesMenu.Items[i] as CToolStripMenuItem;
				
				if (pMenuItem == null)
					continue;
				
				// A language with no attribute, or with one that is not a bool, is shown
				// unchecked.
				pMenuItem.Checked = CXml.XmlToObj(typeof(bool), pLanguages.GetAttribute(pMenuItem.m_pData as String)) is bool && (bool)CXml.XmlToObj(typeof(bool), pLanguages.GetAttribute(pMenuItem.m_pData as String));
			}
		}
		catch (Exception ex)
		{
			String	sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report", sErrorMessage);
			CDebug.Show(sErrorMessage, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Stores the button's colour in Options/Documents/sBackgroundColor whenever it changes, except
	/// while InitializePage is loading it.
	/// </summary>
	public void OnBackColorChanged(Object a, EventArgs b)
	{
		try
		{
		    // Set only by InitializePage around its own BackColor assignment.
		    if (m_bEventsDisabled)
		        return;
			// --------------------------------------------------
			
			if (a == m_pBackgroundColor)
			{
				Color				pColor			= m_pBackgroundColor.BackColor;
				
				// ColorTranslator.ToHtml gives an HTML colour string. For example, a colour made
				// with FromArgb(255, 0, 0) is stored as "#FF0000", which InitializePage parses
				// back with FromHtml.
				COptions.m_pOptions["Options"]["Documents"].SetAttribute("sBackgroundColor", CXml.ObjToXml(ColorTranslator.ToHtml(pColor)));
				
				COptions.SaveOptions();
			}
		}
		catch (Exception ex)
		{
			String	sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report", sErrorMessage);
			CDebug.Show(sErrorMessage, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Keeps the scrolling row as tall as its content whenever the inner table's total height
	/// changes, repeating the step the constructor takes once.
	/// </summary>
	public void OnTotalHeightChanged(Object a, EventArgs b)
	{
		try
		{
			// Only the content panel's event is handled, because it is the panel whose height the
			// outer row must follow.
			if (a == m_pLayout["pContainer"].m_pPanel)
			{
				Int32	iHeight	= (m_pLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
				
				m_pLayout["pMainContainer"].m_iHeight = (decimal)iHeight;
				
				(m_pLayout["pMainOwner"].m_pOwner as CPanel).PositionPanel();
			}
		}
		catch (Exception ex)
		{
			String	sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report", sErrorMessage);
			CDebug.Show(sErrorMessage, CDebug.Error);
		}
	}
	
	// Dispose.
	protected override void Dispose(bool a)
	{
		// The finally block makes the base dispose run even if Destructor throws.
		if (a)
			try { Destructor(); }
			finally { base.Dispose (true); }
		else
			base.Dispose(false);
	}
}
