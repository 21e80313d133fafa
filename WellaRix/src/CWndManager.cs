using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Main window of the program, a singleton. A menu opens the pages, a tab control hosts the open
/// ones, the toolbar (Add, Update, Delete, Print, Book) and the shortcut bar at the bottom are
/// shared by all pages and belong to the selected one, and the status bar shows the logged-in user.
/// Closing the window ends the program.
/// </summary>
partial class CWndManager : CWindow
{
	public static CWndManager m_pInstance;

	/// <summary>
	/// Result of the last Upgrade. In --upgrade mode Main turns it into the exit code for the
	/// packet installer.
	/// </summary>
	public static bool m_bUpgraded;

	public CPanel m_pLayout;
	public MenuStrip m_pMenu;
	public CTabControl m_pTabControl;
	// The menu entry each page counts as (OnSubmit, SelectPage): its group's name and its place in the group.
	public Hashtable m_pPageEntries=new Hashtable();

	/// <summary>
	/// True while the window covers the whole screen without a border. Pages keep separate
	/// positions for both modes (Positions/FullScreen and Positions/Normal).
	/// </summary>
	public bool m_bFullScreen;

	/// <summary>
	/// The cash register page, made with the menu; other pages and CWndCashier open documents on it.
	/// </summary>
	public CPageCashier m_pPageCashier;

	/// <summary>
	/// Checks once a minute whether the date has changed since m_pDate.
	/// </summary>
	public System.Windows.Forms.Timer m_pDateTimer;
	public DateTime m_pDate;

	public bool m_bClosing;

	/// <summary>
	/// Returns the page a menu item opens, usually the page's Instance.
	/// </summary>
	public delegate CPage PageCreator();

	public delegate void DateChangedEventHandler(object pSender, DateChangedEventArgs pArguments);

	/// <summary>
	/// Raised when the date changes while the program runs (at midnight or when the system clock
	/// is set), so that date-dependent data such as tax rates are reloaded.
	/// </summary>
	public event DateChangedEventHandler DateChanged;

	/// <summary>
	/// Raised after m_bFullScreen has changed and the window has taken the new size.
	/// </summary>
	public event EventHandler FullScreenToggled;

	public class DateChangedEventArgs : EventArgs
	{
	}

	public CWndManager()
	{
		bool bCreated=false;

		try
		{
			if(m_pInstance!=null)
			{
				bCreated=true;
				return;
			}
			// Set before anything else is built, because pages built later call back into
			// Instance (AddShortcutButton, KeyDown).
			m_pInstance=this;

			Text="TS Manager"+" "+CManager.Version();
			Size=new Size(1024,740);
			MinimumSize=new Size(800,500);
			MinimizeBox=true;
			MaximizeBox=true;
			WindowState=FormWindowState.Maximized;
			FormClosed+=OnClosed;

			m_pLayout=new CPanel();
			m_pLayout.Initialize(
				"<table>"+
					"<tr height=\"36px\"><td width=\"*\" bgcolor=\"#F0F0F0\" style=\"padding: 2px\" id=\"pToolbar\"></td></tr>"+
					"<tr height=\"*\"><td width=\"*\" style=\"padding: 2px\" id=\"pPages\"></td></tr>"+
					"<tr height=\"30px\" id=\"pStatus\"><td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">"+
						"<table bgcolor=\"#808080\">"+
							"<tr height=\"*\">"+
								"<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>"+
								"<td width=\"250px\" align=\"right\" valign=\"absmiddle\" style=\"padding-right: 5px; font-size: 13px; font-weight: bold; color: #FFFFFF\" id=\"pUsername\"></td>"+
							"</tr>"+
						"</table>"+
					"</td></tr>"+
				"</table>");
			Controls.Add(m_pLayout);

			// Added after the layout, so that docking gives the menu its height first and the
			// layout fills the rest.
			m_pMenu=new MenuStrip();
			m_pMenu.Dock=DockStyle.Top;
			Controls.Add(m_pMenu);
			MainMenuStrip=m_pMenu;

			//toolbar

			m_pToolbarButtons.Dock=DockStyle.Fill;
			m_pToolbarButtons.FlowDirection=FlowDirection.LeftToRight;
			m_pToolbarButtons.WrapContents=false;
			m_pToolbarButtons.BackColor=Color.Transparent;
			m_pLayout["pToolbar"].Controls.Add(m_pToolbarButtons);

			// Pages look the buttons up by these names and show the ones they use.
			CreateToolbarButton("Add","add.gif.b64",CTranslator.Translate("WndManager_ADD","Dodaj"),"F1");
			CreateToolbarButton("Update","update.gif.b64",CTranslator.Translate("WndManager_UPDATE","Popravi"),"F2");
			CreateToolbarButton("Delete","delete.gif.b64",CTranslator.Translate("WndManager_DELETE","Izbriši"),null);
			CreateToolbarButton("Print","print.gif.b64",CTranslator.Translate("WndManager_PRINT","Natisni"),null);
			CreateToolbarButton("Book","book.gif.b64",CTranslator.Translate("WndManager_BOOK","Knjiži"),"F12");

			//pages

			m_pTabControl=new CTabControl();
			m_pTabControl.PageSelected+=OnPageSelected;
			m_pTabControl.PageRemoved+=OnPageRemoved;
			m_pLayout["pPages"].Controls.Add(m_pTabControl);

			//shortcuts

			// The selected page's shortcut bar is shown in this cell (CWindow.InitializeShortcuts).
			m_pShortcuts=m_pLayout["pShortcuts"];

			//date

			m_pDate=DateTime.Today;
			m_pDateTimer=new System.Windows.Forms.Timer();
			m_pDateTimer.Interval=60000;
			m_pDateTimer.Tick+=OnTick;
			m_pDateTimer.Enabled=true;

			bCreated=true;
		}
		catch(Exception e)
		{
			string sMessage=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report",sMessage);
			CDebug.Show(sMessage,CDebug.Error);
			bCreated=true;
		}
		finally
		{
			if(!bCreated)
				Dispose(true);
		}
	}

	//--------------------

	public static CWndManager Instance
	{
		get
		{
			String sError = "";

			try
			{
				if(m_pInstance==null)
					m_pInstance=new CWndManager();
			}
			catch(Exception e)
			{
				sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report",sError);
				CDebug.Show(sError,CDebug.Error);
			}

			return m_pInstance;
		}
	}

	/// <summary>
	/// Creates one toolbar button (CWindow.AddToolbarButton, hidden until a page shows it). The
	/// picture is the resource image with the title written beside it, so the button can be read
	/// even when the image is missing or blank.
	/// </summary>
	public void CreateToolbarButton(String sId,String sResource,String sTitle,String sShortcut)
	{
		String sError = "";
		try
		{
			Image pIcon=null;
			try
			{
				pIcon=CImage.FromStream(CResources.GetBase64Resource(sResource,"RCDATA"));
			}
			catch(Exception e)
			{
				// A missing image leaves only the title on the button.
				CDebug.Debug("CWndManager: toolbar image "+sResource+" not loaded ["+e.Message+"].");
			}

			Font pFont=new Font("Arial",12,FontStyle.Regular,GraphicsUnit.Pixel);
			Size pTextSize=TextRenderer.MeasureText(sTitle,pFont);
			int iIconWidth=(pIcon!=null) ? Math.Min(pIcon.Width,24) : 0;
			int iHeight=30;
			int iWidth=6+iIconWidth+(iIconWidth>0 ? 4 : 0)+pTextSize.Width+6;

			Bitmap pImage=new Bitmap(iWidth,iHeight);
			using(Graphics pGraphics=Graphics.FromImage(pImage))
			{
				pGraphics.Clear(ColorTranslator.FromHtml("#F0F0F0"));
				pGraphics.DrawRectangle(new Pen(ColorTranslator.FromHtml("#A0A0A0")),0,0,iWidth-1,iHeight-1);
				if(pIcon!=null)
				{
					int iIconHeight=Math.Min(pIcon.Height,24);
					pGraphics.DrawImage(pIcon,new Rectangle(6,(iHeight-iIconHeight)/2,iIconWidth,iIconHeight));
				}
				TextRenderer.DrawText(pGraphics,sTitle,pFont,new Point(6+iIconWidth+(iIconWidth>0 ? 4 : 0),(iHeight-pTextSize.Height)/2),Color.Black);
			}

			String sToolTip=sTitle;
			if(sShortcut!=null)
				sToolTip+=" ("+sShortcut+")";

			Control pButton=AddToolbarButton(sId,pImage,pImage.Size,sToolTip);
			if(pButton!=null)
			{
				pButton.Margin=new Padding(0,0,3,0);
				pButton.Cursor=Cursors.Hand;
			}
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	//--------------------menu

	/// <summary>
	/// Rebuilds the main menu. A page is added to its group with one AddMenuPage line. bReload is
	/// true when server registries that menu entries may be built from have changed (companies,
	/// cashiers, languages) and false when only local options changed; none of the pages in the
	/// build yet has such entries, so both build the same menu.
	/// </summary>
	public void InitializeMenu(bool bReload)
	{
		String sError = "";
		try
		{
			m_pMenu.SuspendLayout();
			m_pMenu.Items.Clear();

			ToolStripMenuItem pProgram=AddMenuGroup("Program",CTranslator.Translate("WndManager_PROGRAM","Program"));
			ToolStripMenuItem pCashier=AddMenuGroup("Cashier",CTranslator.Translate("WndManager_CASHIER","Blagajna"));
			ToolStripMenuItem pRegistries=AddMenuGroup("Registries",CTranslator.Translate("WndManager_REGISTRIES","Šifranti"));
			ToolStripMenuItem pStock=AddMenuGroup("Stock",CTranslator.Translate("WndManager_STOCK","Zaloga"));
			ToolStripMenuItem pSettings=AddMenuGroup("Settings",CTranslator.Translate("WndManager_SETTINGS","Nastavitve"));

			//program

			ToolStripMenuItem pFullScreen=AddMenuCommand(pProgram,"FullScreen",CTranslator.Translate("WndManager_FULLSCREEN","Celozaslonski način"));
			pFullScreen.Checked=m_bFullScreen;
			AddMenuCommand(pProgram,"SwitchUser",CTranslator.Translate("WndManager_SWITCHUSER","Zamenjava uporabnika"));
			AddMenuCommand(pProgram,"SwitchLanguage",CTranslator.Translate("WndManager_SWITCHLANGUAGE","Zamenjava jezika"));
			AddMenuCommand(pProgram,"License",CTranslator.Translate("WndManager_LICENSE","Licenca"));
			pProgram.DropDownItems.Add(new ToolStripSeparator());
			AddMenuCommand(pProgram,"Exit",CTranslator.Translate("WndManager_EXIT","Izhod"));

			//cashier

			if(m_pPageCashier==null)
				m_pPageCashier=new CPageCashier();
			AddMenuPage(pCashier,CTranslator.Translate("WndManager_CASHIER","Blagajna"),delegate { return m_pPageCashier; });
			AddMenuPage(pCashier,CTranslator.Translate("WndManager_DEFERRED","Odložena plačila"),delegate { return CPageDeferred.Instance; });
			AddMenuPage(pCashier,CTranslator.Translate("WndManager_REMINDERS","Opomini"),delegate { return CPageReminders.Instance; });
			AddMenuPage(pCashier,CTranslator.Translate("WndManager_CASHBALANCE","Blag. dnev."),delegate { return CPageCashBalance.Instance; });
			AddMenuPage(pCashier,CTranslator.Translate("WndManager_FINALIZE","Zaključek"),delegate { return CPageFinalize.Instance; });
			AddMenuPage(pCashier,CTranslator.Translate("WndManager_FISCALSYNC","FURS čakalna vrsta"),delegate { return CPageFiscalSync.Instance; });
			AddMenuPage(pCashier,CTranslator.Translate("WndManager_ORDERS","Naročila"),delegate { return CPageOrders.Instance; });
			AddMenuPage(pCashier,CTranslator.Translate("WndManager_PACKINGLISTS","Fakt. dobav."),delegate { return CPagePackingLists.Instance; });
			AddMenuPage(pCashier,CTranslator.Translate("WndManager_CONTROLLINGTRACK","Kontrolni trak"),delegate { return CPageControllingTrack.Instance; });
			AddMenuPage(pCashier,CTranslator.Translate("WndManager_BOOKRECEIPTS","Knjiga I-RAČ"),delegate { return CPageBookReceipts.Instance; });
			AddMenuPage(pCashier,CTranslator.Translate("WndManager_BOOKARCHIVERECEIPTS","Arhiv računov"),delegate { return CPageBookArchiveReceipts.Instance; });
			AddMenuPage(pCashier,CTranslator.Translate("WndManager_BOOKTST","Knjiga TST"),delegate { return CPageBookTSt.Instance; });
			AddMenuPage(pCashier,CTranslator.Translate("WndManager_ITEMSTRAFFIC","Po artiklih"),delegate { return CPageItemsTraffic.Instance; });

			//registries

			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_UNITS","Enote"),delegate { return CPageUnits.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_REGIONS","Regije"),delegate { return CPageRegions.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_LANGUAGES","Jeziki šifrantov"),delegate { return CPageLanguages.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_COUNTRIES","Države"),delegate { return CPageCountries.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_EXCHANGERATES","Tečajnica"),delegate { return CPageExchangeRates.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_STORAGES","Skladišča"),delegate { return CPageStorages.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_FURSOFFICES","FURS poslovni prostori"),delegate { return CPageFursOffices.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_PLACES","Prostori"),delegate { return CPagePlaces.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_TICKETS","Vstopnice"),delegate { return CPageTickets.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_TAXES","Davčne stopnje"),delegate { return CPageTaxes.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_TAXCLAUSES","Davčne klavzule"),delegate { return CPageTaxClauses.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_CASHIERS","Blagajne"),delegate { return CPageCashiers.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_TOUCHMENUS","Touch tipk."),delegate { return CPageTouchMenus.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_COMPANIES","Podjetja"),delegate { return CPageCompanies.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_OFFICES","Poslovalnice"),delegate { return CPageOffices.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_GROUPS","Skupine"),delegate { return CPageGroups.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_GROUPSPROPERTIES","Lastnosti skupin"),delegate { return CPageGroupsProperties.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_PAYMENTS","Plačila"),delegate { return CPagePayments.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_PRICEACTIONS","Cen. akcije"),delegate { return CPagePriceActions.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_TRANSLATIONS","Prevodi"),delegate { return CPageTranslations.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_BUYERSTATS","Statistika kupcev"),delegate { return CPageBuyerStats.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_SALESFEES","Provizije"),delegate { return CPageSalesFees.Instance; });
			AddMenuPage(pRegistries,CTranslator.Translate("WndManager_PARTNERS","Partnerji"),delegate { return CPagePartners.Instance; });

			//stock

			AddMenuPage(pStock,CTranslator.Translate("WndManager_ACCEPTANCE","Prevzem"),delegate { return CPageAcceptance.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_GIVEBACKS","Vračilo dobav."),delegate { return CPageGiveBacks.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_DISCARDS","Odpis blaga"),delegate { return CPageDiscards.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_OWNCONSUMPTIONS","Lastna poraba"),delegate { return CPageOwnConsumptions.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_MATERIALCONSUMPTIONS","Poraba materiala"),delegate { return CPageMaterialConsumptions.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_SHIFTS","Premik"),delegate { return CPageShifts.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_FLATRATEREDEMPTION","Odkupni blok"),delegate { return CPageFlatRateRedemption.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_VALUECHANGE","Spr. MP cen"),delegate { return CPageValueChange.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_TAXCHANGE","Spr. DDV"),delegate { return CPageTaxChange.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_INVENTORY","Inventura"),delegate { return CPageInventory.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_REVERSES","Reverz"),delegate { return CPageReverses.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_ALTERNATES","Zamenjava"),delegate { return CPageAlternates.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_PACKETS","Proizvodnja"),delegate { return CPagePackets.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_BOOKTDR","Knjiga TDr"),delegate { return CPageBookTDr.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_BOOKTDRS","Ročni vnos v TDR"),delegate { return CPageBookTDrs.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_ITEMSCARDS","Kartice art."),delegate { return CPageItemsCards.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_ERRORS","Napake"),delegate { return CPageErrors.Instance; });
			AddMenuPage(pStock,CTranslator.Translate("WndManager_STOCKITEMS","Zaloga art."),delegate { return CPageStock.Instance; });

			//settings

			AddMenuPage(pSettings,CTranslator.Translate("WndManager_USERS","Uporabniki"),delegate { return CPageUsers.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_LOGINS","Prijave"),delegate { return CPageLogins.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_GISPRESTIGE","Gis Prestige"),delegate { return CPageGisPrestige.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_SERVICES","Servisi"),delegate { return CPageServices.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_PRICELISTS","Posebni ceniki"),delegate { return CPagePriceLists.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_COMPUTERS","Delovne postaje"),delegate { return CPageComputers.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_PRINTERS","Tiskalniki"),delegate { return CPagePrinters.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_EMAIL","E-mail"),delegate { return CPageEmailSettings.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_GENERALOPTIONS","Splošne nastavitve"),delegate { return CPageGeneralOptions.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_CASHDRAWER","Predalnik"),delegate { return CPageCashDrawer.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_EFTS","EFT terminali"),delegate { return CPageEfts.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_EXPORTCASHIERS","Zunanja blagajna"),delegate { return CPageExportCashiersSettings.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_RECEPTIONS","Recepcija"),delegate { return CPageReceptions.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_ARCHIVE","Arhiv dogodkov"),delegate { return CPageArchive.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_DOCUMENTS","Dokumenti"),delegate { return CPageDocuments.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_SUBSCRIPTIONITEMS","Naročniški artikli"),delegate { return CPageSubscriptionItems.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_CARPEDIEM","Carpe Diem"),delegate { return CPageCarpeDiem.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_DISPLAYS","Prikazovalniki"),delegate { return CPageDisplays.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_BALANCES","Tehtnice"),delegate { return CPageBalances.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_EXPORTBALANCES","Izvoz na tehtnice"),delegate { return CPageExportBalances.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_ACCOUNTING","Izvoz v rač."),delegate { return CPageAccounting.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_ACCESSCONTROL","Kontrola pristopa"),delegate { return CPageAccessControl.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_LOYALTESYSTEM","Loyalt.e"),delegate { return CPageLoyaltESystem.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_KSPRESTIGE","KS Prestige"),delegate { return CPageKSPrestige.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_RELAXPRESTIGE","Relax Prestige"),delegate { return CPageRelaxPrestige.Instance; });
			AddMenuPage(pSettings,CTranslator.Translate("WndManager_DOCBOX","e-Dokumenti"),delegate { return CPageDocBoxSettings.Instance; });

			// A user who is no administrator and has menu access set (CWndAddUser: bMenu with Menu{sMenu}
			// children naming a group, or "group.item" for entries of it) sees only what it names; a group
			// named without any of its entries shows them all. Program stays. Entries are hidden, not
			// left out, so that CWndAddUser still lists every one.
			ArrayList aMenus=null;
			if(CManager.m_pSession!=null && !CManager.m_pSession.m_bAdmin)
			{
				CCommunicationDocument pRequest=new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetUsers"));
				pRequest["Packet"]["GetUsers"].SetAttribute("sUsername",CXml.ObjToXml(CManager.m_pSession.m_sUsername));
				CCommunicationDocument pResult=CManager.Send(CManager.m_pSession,pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
				System.Xml.XmlElement pUser=pResult==null ? null : pResult["Packet"]["User"];
				if(pUser!=null && pUser.GetAttribute("bMenu")==CXml.ObjToXml(true))
				{
					aMenus=new ArrayList();
					foreach(System.Xml.XmlElement pMenu in pUser.SelectNodes("Menu"))
						aMenus.Add(CXml.XmlToObj(typeof(String),pMenu.GetAttribute("sMenu")));
				}
			}

			// A group without entries is not shown.
			for(int i=0;i<m_pMenu.Items.Count;i++)
			{
				ToolStripMenuItem pGroup=m_pMenu.Items[i] as ToolStripMenuItem;
				if(pGroup==null)
					continue;
				bool bItems=false;
				foreach(ToolStripItem pItem in pGroup.DropDownItems)
					bItems|=aMenus!=null && aMenus.Contains(pGroup.Name+"."+pItem.Text);
				bool bVisible=false;
				foreach(ToolStripItem pItem in pGroup.DropDownItems)
				{
					if(aMenus!=null && pGroup!=pProgram)
						pItem.Available=aMenus.Contains(pGroup.Name+"."+pItem.Text) || (!bItems && aMenus.Contains(pGroup.Name));
					bVisible|=pItem.Available;
				}
				pGroup.Visible=bVisible;
			}

			m_pMenu.ResumeLayout();
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	/// <summary>
	/// Adds a top-level menu group; sName is the key in m_pMenu.Items.
	/// </summary>
	public ToolStripMenuItem AddMenuGroup(String sName,String sTitle)
	{
		String sError = "";
		try
		{
			CToolStripMenuItem pItem=new CToolStripMenuItem();
			pItem.Name=sName;
			pItem.Text=sTitle;
			m_pMenu.Items.Add(pItem);
			return pItem;
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
		return null;
	}

	/// <summary>
	/// Adds an entry that opens (or brings to the front) the page pCreator returns.
	/// </summary>
	public ToolStripMenuItem AddMenuPage(ToolStripMenuItem pGroup,String sTitle,PageCreator pCreator)
	{
		String sError = "";
		try
		{
			CToolStripMenuItem pItem=new CToolStripMenuItem();
			pItem.Text=sTitle;
			pItem.m_pData=pCreator;
			pItem.Submit+=new MenuEventHandler(OnSubmit);
			pGroup.DropDownItems.Add(pItem);
			return pItem;
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
		return null;
	}

	/// <summary>
	/// Adds an entry handled by the window itself; OnSubmit tells it by sName.
	/// </summary>
	public ToolStripMenuItem AddMenuCommand(ToolStripMenuItem pGroup,String sName,String sTitle)
	{
		String sError = "";
		try
		{
			CToolStripMenuItem pItem=new CToolStripMenuItem();
			pItem.Name=sName;
			pItem.Text=sTitle;
			pItem.Submit+=new MenuEventHandler(OnSubmit);
			pGroup.DropDownItems.Add(pItem);
			return pItem;
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
		return null;
	}

	public void OnSubmit(Object pSender,MenuEventArgs pArguments)
	{
		String sError = "";
		try
		{
			CToolStripMenuItem pItem=pArguments.m_pItem;
			if(pItem==null)
				return;

			if(pItem.m_pData is PageCreator)
			{
				CPage pPage=(pItem.m_pData as PageCreator)();
				if(pPage!=null)
				{
					m_pPageEntries[pPage]=new DictionaryEntry(pItem.OwnerItem.Name,((ToolStripMenuItem)pItem.OwnerItem).DropDownItems.IndexOf(pItem));
					SelectPage(pPage);
				}
				return;
			}

			switch(pItem.Name)
			{
			case "FullScreen": SetFullScreen(!m_bFullScreen); break;
			case "SwitchUser": SwitchUser(); break;
			case "SwitchLanguage": SwitchLanguage(); break;
			case "License": CWndLicense.Instance.ShowDialog(this); break;
			case "Exit": Close(); break;
			}
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	//--------------------pages

	/// <summary>
	/// Opens pPage in a tab if it is not open yet and selects it. OnPageSelected then initializes
	/// it. A page the program opens from another page counts, for ClosePagesOutsideMenu, as the
	/// menu entry of its title, else as the entry of the page it is opened from.
	/// </summary>
	public void SelectPage(CPage pPage)
	{
		String sError = "";
		try
		{
			if(pPage==null)
				return;

			if(!m_pPageEntries.ContainsKey(pPage))
			{
				foreach(ToolStripMenuItem pGroup in m_pMenu.Items)
					foreach(ToolStripItem pItem in pGroup.DropDownItems)
						if(pItem is CToolStripMenuItem && ((CToolStripMenuItem)pItem).m_pData is PageCreator && pItem.Text==pPage.Text)
							m_pPageEntries[pPage]=new DictionaryEntry(pGroup.Name,pGroup.DropDownItems.IndexOf(pItem));
				if(!m_pPageEntries.ContainsKey(pPage) && m_pTabControl.SelectedPage!=null && m_pPageEntries.ContainsKey(m_pTabControl.SelectedPage))
					m_pPageEntries[pPage]=m_pPageEntries[m_pTabControl.SelectedPage];
			}

			if(!m_pTabControl.ContainsPage(pPage))
				m_pTabControl.AddPage(pPage,false);
			m_pTabControl.SelectPage(pPage);
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	/// <summary>
	/// Every selection, from the menu or from a tab, loads the page again, sets up the toolbar
	/// for it and shows its shortcut bar.
	/// </summary>
	public void OnPageSelected(Object pSender,EventArgs pArguments)
	{
		String sError = "";
		try
		{
			CPage pPage=pSender as CPage;
			if(pPage==null)
				return;

			pPage.InitializePage();
			pPage.InitializeButtons();
			ShowShortcuts(pPage.m_pShortcutsContainer);
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	/// <summary>
	/// When the selected tab is closed the last open page is selected; with no page left the
	/// toolbar and the shortcut bar are emptied.
	/// </summary>
	public void OnPageRemoved(Object pSender,EventArgs pArguments)
	{
		String sError = "";
		try
		{
			if(m_pTabControl.SelectedPage!=null)
				return;

			int iCount=m_pTabControl.m_pPagesContainer.Controls.Count;
			if(iCount>0)
			{
				SelectPage(m_pTabControl.m_pPagesContainer.Controls[iCount-1] as CPage);
				return;
			}

			HideButtons();
			ShowShortcuts(null);
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	/// <summary>
	/// Shows pShortcutsContainer alone in the shortcut cell; null hides every bar.
	/// </summary>
	public void ShowShortcuts(Control pShortcutsContainer)
	{
		String sError = "";
		try
		{
			if(pShortcutsContainer!=null)
			{
				InitializeShortcuts(pShortcutsContainer);
				pShortcutsContainer.Show();
				return;
			}

			for(int i=0;i<m_pShortcuts.Controls.Count;i++)
				m_pShortcuts.Controls[i].Hide();
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	/// <summary>
	/// Hides every toolbar button. CPage.InitializeButtons calls it before a page shows its own.
	/// </summary>
	public void HideButtons()
	{
		String sError = "";
		try
		{
			for(int i=0;i<m_pToolbarButtons.Controls.Count;i++)
				m_pToolbarButtons.Controls[i].Hide();
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	/// <summary>
	/// Toolbar buttons and the shortcut buttons the pages create here all end in this handler.
	/// CWindow turns a shortcut button into its key, which the pages handle on KeyDown; then the
	/// selected page gets the click itself, to compare with the toolbar buttons and its own
	/// buttons.
	/// </summary>
	public override void OnSubmit(Object pSender,EventArgs pArguments)
	{
		String sError = "";
		try
		{
			base.OnSubmit(pSender,pArguments);

			CPage pPage=m_pTabControl.SelectedPage as CPage;
			if(pPage!=null)
				pPage.OnSubmit(pSender,pArguments);
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	//--------------------window

	public void SetFullScreen(bool bFullScreen)
	{
		String sError = "";
		try
		{
			m_bFullScreen=bFullScreen;

			// The window state is reset first, so that a maximized window takes the new border.
			WindowState=FormWindowState.Normal;
			FormBorderStyle=m_bFullScreen ? FormBorderStyle.None : FormBorderStyle.Sizable;
			WindowState=FormWindowState.Maximized;

			ToolStripMenuItem pProgram=m_pMenu.Items["Program"] as ToolStripMenuItem;
			if(pProgram!=null && pProgram.DropDownItems["FullScreen"] is ToolStripMenuItem)
				(pProgram.DropDownItems["FullScreen"] as ToolStripMenuItem).Checked=m_bFullScreen;

			if(FullScreenToggled!=null)
				FullScreenToggled(this,new EventArgs());
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	public void OnTick(Object pSender,EventArgs pArguments)
	{
		String sError = "";
		try
		{
			if(DateTime.Today==m_pDate)
				return;

			m_pDate=DateTime.Today;
			if(DateChanged!=null)
				DateChanged(this,new DateChangedEventArgs());
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	/// <summary>
	/// Main runs Application.Run() without a form, so closing this window has to end the program.
	/// When CManager.Die itself closes the window (Application.Exit), it is not called again.
	/// </summary>
	public void OnClosed(Object pSender,FormClosedEventArgs pArguments)
	{
		String sError = "";
		try
		{
			m_pDateTimer.Enabled=false;

			if(m_bClosing || pArguments.CloseReason==CloseReason.ApplicationExitCall)
				return;
			m_bClosing=true;

			CManager.Die(true);
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	//--------------------login

	/// <summary>
	/// Logs a user in and shows the window. The session opened at start with --username is used
	/// as it is; otherwise the login dialog asks (also when another user is added or switched to
	/// from CWndSwitchUser). In upgrade mode the upgrade runs after the login and false is
	/// returned, because no message loop is to follow. Returns false when the login is cancelled
	/// or fails.
	/// </summary>
	public bool Login(bool bUpgrade,bool bSwitchUser)
	{
		String sError = "";
		try
		{
			TSession pSession=null;

			// A session that is set but not yet among the logged-in ones comes from the command
			// line.
			if(CManager.m_pSession!=null && !CManager.m_pSessions.ContainsValue(CManager.m_pSession))
			{
				pSession=CManager.m_pSession;
			}
			else
			{
				CWndLogin.Instance.InitializeScreen();
				if(CWndLogin.Instance.ShowDialog()!=DialogResult.OK)
					return false;
				pSession=CWndLogin.Instance.m_pSession;
			}

			if(!CManager.Instance.Login(pSession,bSwitchUser))
				return false;

			if(bUpgrade)
			{
				m_bUpgraded=Upgrade(false);
				// Clean up only; Main returns the exit code for the installer.
				CManager.Die(false);
				return false;
			}

			(m_pLayout["pUsername"].Label as Label).Text=CManager.m_pSession.m_sTitle;

			InitializeMenu(true);
			ClosePagesOutsideMenu();

			if(!Visible)
				Show();
			Activate();

			// After a switch the open page is loaded again for the new user.
			CPage pPage=m_pTabControl.SelectedPage as CPage;
			if(pPage!=null)
				SelectPage(pPage);

			return true;
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
		return false;
	}

	/// <summary>
	/// Program → Zamenjava uporabnika: CWndSwitchUser lists the users logged in on this
	/// workstation (its "Prijava" logs in another one through Login); the chosen one becomes the
	/// current session, the status bar shows it, the menu and the open page are loaded for it and
	/// the pages its menu access does not name are closed.
	/// </summary>
	public void SwitchUser()
	{
		String sError = "";
		try
		{
			CWndSwitchUser.Instance.m_bAllowClose=true;
			if(CWndSwitchUser.Instance.ShowDialog(this)!=DialogResult.OK)
				return;

			TSession pSession=CWndSwitchUser.Instance.m_pSession;
			if(pSession==null || !CManager.Instance.Login(pSession,true))
				return;

			(m_pLayout["pUsername"].Label as Label).Text=CManager.m_pSession.m_sTitle;

			InitializeMenu(true);
			ClosePagesOutsideMenu();

			CPage pPage=m_pTabControl.SelectedPage as CPage;
			if(pPage!=null)
				SelectPage(pPage);
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	/// <summary>
	/// After a switch of user, the pages whose menu entries (m_pPageEntries) the user's menu access
	/// does not name (InitializeMenu hides them) are closed.
	/// </summary>
	public void ClosePagesOutsideMenu()
	{
		String sError = "";
		try
		{
			foreach(DictionaryEntry pPage in new ArrayList(m_pPageEntries))
			{
				DictionaryEntry pEntry=(DictionaryEntry)pPage.Value;
				ToolStripMenuItem pGroup=m_pMenu.Items[(String)pEntry.Key] as ToolStripMenuItem;
				if(pGroup!=null && !pGroup.DropDownItems[(int)pEntry.Value].Available && m_pTabControl.ContainsPage((CPage)pPage.Key))
					m_pTabControl.RemovePage((CPage)pPage.Key);
			}
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	/// <summary>
	/// Program → Zamenjava jezika: the language chosen in CWndSwitchLanguage is stored as the
	/// program's language (Options/Manager@sLanguage, read again at the next start) and used by
	/// the translator at once; the menu is built again in it.
	/// </summary>
	public void SwitchLanguage()
	{
		String sError = "";
		try
		{
			CWndSwitchLanguage.Instance.m_bAllowClose=true;
			if(CWndSwitchLanguage.Instance.ShowDialog(this)!=DialogResult.OK)
				return;

			String sLanguage=CWndSwitchLanguage.Instance.m_sLanguage;
			if(sLanguage==null || sLanguage.Equals(""))
				return;

			COptions.m_pOptions["Options"]["Manager"].SetAttribute("sLanguage",CXml.ObjToXml(sLanguage));
			COptions.SaveOptions();

			CTranslator.SetLanguage(sLanguage);

			InitializeMenu(false);
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	/// <summary>
	/// Brings this workstation's local state up to the installed version after the packet
	/// installer has replaced the program files: the options file gets every element the new
	/// version reads, with its defaults (CManager.AddOptions), and is written back. With bSilent
	/// (the unattended first try from Main) nothing is shown; when it fails, Main lets a user log
	/// in and Login calls it again with messages. Sets and returns m_bUpgraded.
	/// </summary>
	public static bool Upgrade(bool bSilent)
	{
		String sError = "";
		try
		{
			m_bUpgraded=false;

			if(COptions.m_pOptions==null || COptions.m_pOptions["Options"]==null)
			{
				if(!bSilent)
					CDebug.Show(CTranslator.Translate("WndManager_UPGRADEOPTIONS","Nastavitev ni mogoče prebrati, nadgradnja ni uspela."),CDebug.Error);
				return false;
			}

			CManager.AddOptions();
			if(!COptions.SaveOptions())
			{
				if(!bSilent)
					CDebug.Show(CTranslator.Translate("WndManager_UPGRADESAVE","Nastavitev ni mogoče shraniti, nadgradnja ni uspela."),CDebug.Error);
				return false;
			}

			m_bUpgraded=true;
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			if(!bSilent)
			{
				CDebug.SendMail("Debug report",sError);
				CDebug.Show(sError,CDebug.Error);
			}
		}
		return m_bUpgraded;
	}

	protected override void Dispose(bool bDisposing)
	{
		if(bDisposing)
		{
			try
			{
				if(m_pDateTimer!=null)
					m_pDateTimer.Dispose();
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
