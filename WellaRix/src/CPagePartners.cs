/*
 * Builds and runs a page that lists business partners in a grid, filtered by office and by whether
 * inactive partners are shown. The company combo only narrows the office list. Each reload sends a
 * GetPartners packet through CManager.Send and writes the reply's Partner elements into the grid.
 * Print preview and CSV/TXT export then read what the grid holds, not the reply. Adding and
 * editing go through the CWndAddPartner dialog, while deleting and CSV import send packets of
 * their own; each is followed by a reload. The constructor builds the controls, InitializePage
 * fills the filters and the grid, and because the toolbar and key events belong to the main
 * window, handlers first check that this page is the selected one.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;

internal partial class CPagePartners : CPage
{
	/// <summary>
	/// The one page object; set by the constructor itself, and Instance creates it on first use.
	/// </summary>
	public static CPagePartners m_pInstance = null;
	public CPanel m_pLayout = null;
	public CDataGridView m_pDataGrid = null;
	public CComboBox m_pExportType = null;
	public CButton m_pExport = null;
	public CComboBox m_pCompany = null;
	public CComboBox m_pOffice = null;
	public ContextMenuStrip m_pMenu = null;
	public CCheckBox m_pDisplayNonActive = null;
	/// <summary>
	/// Holds the request and then the reply of the last GetOffices call; only InitializeOffices
	/// reads or writes it.
	/// </summary>
	public CCommunicationDocument m_pROffices = null;

	/// <summary>
	/// Selects where Print sends the partners. ExportCSV and ExportTXT are also the values of the
	/// export combo's items, so OnSubmit can cast the chosen value straight to this type.
	/// </summary>
	public enum PrintType
	{
		DataGrid = 1,
		Printer = 2,
		ExportCSV = 3,
		ExportTXT = 4,
	}

	// Constructor

	public CPagePartners()
    {
        // Holds the shortcut buttons of F1, F2 and F5, which OnKeyDown acts on.
        FlowLayoutPanel layoutPanel;
        CDataGridViewTextBoxColumn cellTxtLocalEn;
        string sError;

        // Any exception below stops the rest of the setup, so the controls after the failing step
        // stay null.
        try
		{
			// Singleton

			if (CPagePartners.m_pInstance != null) return;
			// A second construction returns before this point, so that object builds no controls
			// and its fields stay null.
			CPagePartners.m_pInstance = this;

			// Panels

			this.BackColor = Color.White;
			// Also used as the heading of the printed table and of the print preview.
			this.Text = CTranslator.Translate("PagePartners_PARTNERS", "Partnerji");

			// Shortcuts

			CWndManager.Instance.KeyDown += new KeyEventHandler(this.OnKeyDown);

			// Panel

			m_pLayout = new CPanel();
			// Cells are found again by their id through the panel's indexer. The left 240px column
			// has the filter rows on top and a 20px export row at the bottom, and the grid fills
			// the rest of the width.
			m_pLayout.Initialize("<table>"
				+ "<tr height=\"*\">"
				+ "<td width=\"240px\">"
				+ "<table>"
				+ "<tr height=\"*\">"
				+ "<td width=\"*\">"
				+ "<table>"
				+ "<tr height=\"22px\">"
				+ "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PagePartners_COMPANY", "Podjetje")) + "</td>"
				+ "<td width=\"140px\" id=\"pCompany\"></td>"
				+ "</tr>"
				+ "<tr height=\"22px\">"
				+ "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PagePartners_OFFICE", "Poslovalnica")) + "</td>"
				+ "<td width=\"140px\" id=\"pOffice\"></td>"
				+ "</tr>"
				+ "<tr height=\"22px\">"
				+ "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PagePartners_53FDC3E5", "Prikazuj neaktivne")) + "</td>"
				+ "<td width=\"30px\" id=\"pDisplayNonActive\"></td>"
				+ "</tr>"
				+ "</table>"
				+ "</td>"
				+ "</tr>"
				+ "<tr height=\"20px\">"
				+ "<td width=\"*\">"
				+ "<table>"
				+ "<tr height=\"*\">"
				+ "<td width=\"40px\">" + CXml.Escape(CTranslator.Translate("PagePartners_EXPORT", "Izvoz")) + "</td>"
				+ "<td width=\"130px\" id=\"pExportType\"></td>"
				+ "<td width=\"50px\" id=\"pExport\"></td>"
				+ "</tr>"
				+ "</table>"
				+ "</td>"
				+ "</tr>"
				+ "</table>"
				+ "</td>"
				+ "<td width=\"*\" id=\"pDataGrid\"></td>"
				+ "</tr>"
				+ "</table>"
			);
			// The panel must be on the page before controls go into its cells.
			this.Controls.Add(m_pLayout);

			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			// The company, office and non-active controls share OnValueChanged, which tells them
			// apart by sender.
			m_pCompany.ValueChanged += new EventHandler(this.OnValueChanged);

			m_pOffice = new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged += new EventHandler(this.OnValueChanged);

			//context
			m_pMenu = new ContextMenuStrip();

			// Menu items with a Submit handler all go to OnSubmit. There only the CSV import item
			// is matched by its name; the others reach just base.OnSubmit.
			CToolStripMenuItem pdoc = new CToolStripMenuItem();
			pdoc.Name = "PartnersDocuments";
			pdoc.Text = CTranslator.Translate("PagePartners_53FDB59D", "Pregled izdanih dokumentov");
			pdoc.Submit += new MenuEventHandler(this.OnSubmit);

			m_pMenu.Items.Add(pdoc);
			// The separator gets a name so it can be looked up like the other items.
			m_pMenu.Items.Add("-").Name = "EmptySpace1";

			CToolStripMenuItem displayOffice = new CToolStripMenuItem();
			displayOffice.Name = "DisplayOffice";
			displayOffice.Text = CTranslator.Translate("PagePartners_4FF03C24", "Vklopi prikaz na poslovalnici");
			displayOffice.Submit += new MenuEventHandler(this.OnSubmit);
			m_pMenu.Items.Add(displayOffice);

			CToolStripMenuItem hideOffice = new CToolStripMenuItem();
			hideOffice.Name = "HideOffice";
			hideOffice.Text = CTranslator.Translate("PagePartners_5155C38A", "Izklopi prikaz na poslovalnici");
			hideOffice.Submit += new MenuEventHandler(this.OnSubmit);
			m_pMenu.Items.Add(hideOffice);

			m_pMenu.Items.Add("-").Name = "EmptySpace2";

			// Has no Submit handler; it only opens the submenu filled below, which is looked up by
			// the Name set here.
			CToolStripMenuItem display = new CToolStripMenuItem();
			display.Name = "Display";
			display.Text = CTranslator.Translate("PagePartners_4E4CEBE8", "Prikazuj");
			m_pMenu.Items.Add(display);

			CToolStripMenuItem displayNote = new CToolStripMenuItem();
			displayNote.Name = "DisplayNotice";
			displayNote.Text = CTranslator.Translate("PagePartners_4F03162B", "Opombe na dokumentu");
			displayNote.Submit += new MenuEventHandler(this.OnSubmit);
			(m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems.Add(displayNote);


			CToolStripMenuItem displayPaymentTerm = new CToolStripMenuItem();
			displayPaymentTerm.Name = "DisplayPaymentTerm";
			displayPaymentTerm.Text = CTranslator.Translate("PagePartners_546F4F5A", "Privzeti rok plačila");
			displayPaymentTerm.Submit += new MenuEventHandler(this.OnSubmit);
			(m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems.Add(displayPaymentTerm);

			CToolStripMenuItem displayMaxDeferred = new CToolStripMenuItem();
			displayMaxDeferred.Name = "DisplayMaxDeferred";
			displayMaxDeferred.Text = CTranslator.Translate("PagePartners_529C80B7", "Limit odloženih plačil");
			displayMaxDeferred.Submit += new MenuEventHandler(this.OnSubmit);
			(m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems.Add(displayMaxDeferred);


			CToolStripMenuItem displayPriceList = new CToolStripMenuItem();
			displayPriceList.Name = "DisplayPriceList";
			displayPriceList.Text = CTranslator.Translate("PagePartners_54F835B3", "Privzeti posebni cenik");
			displayPriceList.Submit += new MenuEventHandler(this.OnSubmit);
			(m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems.Add(displayPriceList);

			// Like Display, only a parent for the nested import submenu, two levels deep.
			CToolStripMenuItem importing = new CToolStripMenuItem();
			importing.Name = "Import";
			importing.Text = CTranslator.Translate("PagePartners_4CCAE87B", "Uvoz");
			m_pMenu.Items.Add(importing);

			CToolStripMenuItem importingPartners = new CToolStripMenuItem();
			importingPartners.Name = "ImportPartners";
			importingPartners.Text = CTranslator.Translate("PagePartners_4FF0281A", "Uvoz partnerjev");
			(m_pMenu.Items["Import"] as CToolStripMenuItem).DropDownItems.Add(importingPartners);

			CToolStripMenuItem importingPartnersFromCsv = new CToolStripMenuItem();
			importingPartnersFromCsv.Name = "ImportPartnersCsv";
			importingPartnersFromCsv.Text = CTranslator.Translate("PagePartners_4CCAE888", "CSV datoteka");
			importingPartnersFromCsv.Submit += new MenuEventHandler(this.OnSubmit);
			(((m_pMenu.Items["Import"] as CToolStripMenuItem).DropDownItems["ImportPartners"]) as CToolStripMenuItem).DropDownItems.Add(importingPartnersFromCsv);

			// The menu belongs to the page, so a right click anywhere on it, the grid included,
			// opens it.
			this.ContextMenuStrip = m_pMenu;

			// DataGrid

			m_pDataGrid = new CDataGridView();
			// The grid only shows data; every change goes through the dialogs, delete or import,
			// and each of them reloads it.
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new EventHandler(this.OnDoubleClick);
			// Multi-selection lets Delete remove several partners in one packet.
			m_pDataGrid.MultiSelect = true;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			// Hidden key column. Print skips invisible columns, so it never reaches printouts or
			// exports, but Update, Delete and SelectPartner read it.
			CDataGridViewTextBoxColumn cellIPartner = new CDataGridViewTextBoxColumn("iPartner", "iPartner", typeof(int), null);
			cellIPartner.Visible = false;
			cellIPartner.Frozen = true;
			m_pDataGrid.Columns.Add(cellIPartner);

			// Each column name is also the Partner attribute it is read from. Its first letter
			// picks the cell type in Print (b is bool, i is int, others are string), with
			// iMaxDeferred as the exception.
			CDataGridViewTextBoxColumn cellCipher = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("PagePartners_CIPHER", "Šifra"), typeof(string), null);
			cellCipher.Width = 80;
			cellCipher.Frozen = true;
			cellCipher.m_bMarked = true;
			cellCipher.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellCipher);

			// Hidden and shown by InitializeScreen according to the non-active checkbox.
			CDataGridViewCheckBoxColumn cellActive = new CDataGridViewCheckBoxColumn("bActive", CTranslator.Translate("PagePartners_53FDCA6E", "Aktiven"));
			cellActive.Width = 50;
			cellActive.Frozen = true;
			cellActive.SortMode = DataGridViewColumnSortMode.Automatic;
			m_pDataGrid.Columns.Add(cellActive);

			CDataGridViewTextBoxColumn cellId = new CDataGridViewTextBoxColumn("sId", CTranslator.Translate("PagePartners_4BBF2559", "Davčna št."), typeof(string), null);
			cellId.Width = 100;
			cellId.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellId);

			CDataGridViewCheckBoxColumn cellSupplier = new CDataGridViewCheckBoxColumn("bSupplier", CTranslator.Translate("PagePartners_SUPPLIER", "Dobavitelj"));
			cellSupplier.Width = 60;
			cellSupplier.SortMode = DataGridViewColumnSortMode.Automatic;
			m_pDataGrid.Columns.Add(cellSupplier);

			CDataGridViewCheckBoxColumn cellPurchaser = new CDataGridViewCheckBoxColumn("bPurchaser", CTranslator.Translate("PagePartners_4BBF27D1", "Kupec"));
			cellPurchaser.Width = 60;
			cellPurchaser.SortMode = DataGridViewColumnSortMode.Automatic;
			m_pDataGrid.Columns.Add(cellPurchaser);

			CDataGridViewTextBoxColumn cellGroup = new CDataGridViewTextBoxColumn("sGroup", CTranslator.Translate("PagePartners_GROUP", "Skupina"), typeof(string), null);
			cellGroup.Width = 80;
			cellGroup.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellGroup);

			CDataGridViewTextBoxColumn cellTitle = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PagePartners_4BBF255C", "Naziv"), typeof(string), null);
			cellTitle.Width = 160;
			cellTitle.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellTitle);

			CDataGridViewTextBoxColumn cellAddress = new CDataGridViewTextBoxColumn("sAddress", CTranslator.Translate("PagePartners_4BBF255F", "Naslov"), typeof(string), null);
			cellAddress.Width = 120;
			cellAddress.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellAddress);

			CDataGridViewTextBoxColumn cellPost = new CDataGridViewTextBoxColumn("sPost", CTranslator.Translate("PagePartners_4BBF2562", "Pošta"), typeof(string), null);
			cellPost.Width = 70;
			cellPost.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellPost);

			// The cell holds an integer code; this table maps the codes 0, 1, 2, 4 and 5 to the
			// labels used for display.
			CDataGridViewTextBoxColumn cellTaxPayer = new CDataGridViewTextBoxColumn("iStatus", CTranslator.Translate("PagePartners_4BBF2565", "Status"), typeof(int), null);
			cellTaxPayer.Width = 100;
			cellTaxPayer.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellTaxPayer);
			// The table is set after the column is added to the grid.
			cellTaxPayer.m_pTranslates = new Hashtable();
			cellTaxPayer.m_pTranslates[0] = CTranslator.Translate("PagePartners_50339375", "Ni DDV zavezanec");
			cellTaxPayer.m_pTranslates[1] = CTranslator.Translate("PagePartners_50339379", "DDV zavezanec");
			cellTaxPayer.m_pTranslates[2] = CTranslator.Translate("PagePartners_5033937C", "Pavšalist");
			cellTaxPayer.m_pTranslates[4] = CTranslator.Translate("PagePartners_5033937F", "Mali DDV zavezanec");
			cellTaxPayer.m_pTranslates[5] = CTranslator.Translate("PagePartners_50339383", "Fizična oseba");

			CDataGridViewTextBoxColumn cellCity = new CDataGridViewTextBoxColumn("sCity", CTranslator.Translate("PagePartners_4BBF2569", "Kraj"), typeof(string), null);
			cellCity.Width = 100;
			cellCity.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellCity);

			// Its translation table is filled in InitializePage from the server's country list, so
			// country codes appear as titles.
			cellTxtLocalEn = new CDataGridViewTextBoxColumn("sCountry", CTranslator.Translate("PagePartners_COUNTRY", "Država"), typeof(string), null);
			cellTxtLocalEn.Width = 100;
			cellTxtLocalEn.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellTxtLocalEn);

			CDataGridViewTextBoxColumn cellNote = new CDataGridViewTextBoxColumn("sNotice", CTranslator.Translate("PagePartners_4F031734", "Opombe na dokumentu"), typeof(string), null);
			cellNote.Width = 140;
			cellNote.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellNote);

			CDataGridViewTextBoxColumn cellEmail = new CDataGridViewTextBoxColumn("sEmail", CTranslator.Translate("PagePartners_EMAIL", "E-mail"), typeof(string), null);
			cellEmail.Width = 140;
			cellEmail.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellEmail);

			CDataGridViewTextBoxColumn cellPhone = new CDataGridViewTextBoxColumn("sPhone", CTranslator.Translate("PagePartners_4C52AA70", "Telefon"), typeof(string), null);
			cellPhone.Width = 140;
			cellPhone.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellPhone);

			CDataGridViewTextBoxColumn cellPaymentTerm = new CDataGridViewTextBoxColumn("sPaymentTerm", CTranslator.Translate("PagePartners_546F503D", "Privzeti rok plačila"), typeof(string), null);
			cellPaymentTerm.Width = 70;
			cellPaymentTerm.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellPaymentTerm);

			// Typed decimal with N2 format. Print checks this exact name before the "i" prefix
			// rule, so it is read as a decimal and not as an int.
			CDataGridViewTextBoxColumn cellMaxDeferred = new CDataGridViewTextBoxColumn("iMaxDeferred", CTranslator.Translate("PagePartners_529C80F5", "Limit odloženih plačil"), typeof(decimal), "N2");
			cellMaxDeferred.Width = 120;
			cellMaxDeferred.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellMaxDeferred);

			// InitializePage maps 0 to an empty text and 1 to 5 to the price list titles.
			CDataGridViewTextBoxColumn cellPriceList = new CDataGridViewTextBoxColumn("iPriceList", CTranslator.Translate("PagePartners_54F835FF", "Privzeti posebni cenik"), typeof(int), null);
			cellPriceList.Width = 90;
			cellPriceList.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellPriceList);

			CDataGridViewTextBoxColumn cellInternalNote = new CDataGridViewTextBoxColumn("sInternalNotice", CTranslator.Translate("PagePartners_4C52AA88", "Interne opombe"), typeof(string), null);
			cellInternalNote.Width = 140;
			cellInternalNote.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellInternalNote);

			// Export

			m_pExportType = new CComboBox();
			m_pLayout["pExportType"].Controls.Add(m_pExportType);
			// The first item has a null value; OnSubmit refuses an export while it is selected.
			m_pExportType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PagePartners_SELECTEXPORTTYPE", "Izberite tip izvoza")));
			m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportTXT, "TXT"));
			m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportCSV, "CSV"));
			// Starts on the placeholder, so an export type must be chosen before each first
			// export.
			m_pExportType.SelectedIndex = 0;

			m_pDisplayNonActive = new CCheckBox();
			m_pLayout["pDisplayNonActive"].Controls.Add(m_pDisplayNonActive);
			m_pDisplayNonActive.ValueChanged += new EventHandler(this.OnValueChanged);

			m_pExport = new CButton();
			m_pExport.Text = CTranslator.Translate("PagePartners_EXPORT", "Izvoz");
			// The export button shares OnSubmit with the toolbar and is told apart by the sender
			// being m_pExport.
			m_pExport.Submit += this.OnSubmit;
			m_pLayout["pExport"].Controls.Add(m_pExport);

			// ShortcutsPanel

			CPanel shortcuts = new CPanel();
			// Not added to this page's controls; it is handed over through m_pShortcutsContainer
			// for the main window to place.
			shortcuts.Initialize(
				"<table bgcolor=\"#808080\">"
				+ "<tr height=\"*\">"
				+ "<td width=\"*\" id=\"pShortcuts\"></td>"
				+ "</tr>"
				+ "</table>"
			);
			m_pShortcutsContainer = shortcuts;

			layoutPanel = new FlowLayoutPanel();
			layoutPanel.Dock = DockStyle.Fill;
			shortcuts["pShortcuts"].Controls.Add(layoutPanel);
			// These buttons carry the keys OnKeyDown handles: F1 adds, F2 edits and F5 moves the
			// focus to the grid.
			CWndManager.Instance.AddShortcutButton(layoutPanel, Keys.F1, CTranslator.Translate("PagePartners_ADDLOWER", "dodaj"));
			CWndManager.Instance.AddShortcutButton(layoutPanel, Keys.F2, CTranslator.Translate("PagePartners_UPDATELOWER", "popravi"));
			CWndManager.Instance.AddShortcutButton(layoutPanel, Keys.F5, CTranslator.Translate("PagePartners_4BBF209F", "išči part."));
		}
		catch (Exception pE)
		{
			// Every catch in this class builds the same report: the exception message and its
			// stack trace, then the current call stack. It logs it, mails it and shows it, and
			// then goes on, so no exception leaves these methods.
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
        }
    }

	// Destructor

	protected override void Dispose(bool pDisposing)
	{
		// Only the managed branch has a report path, and its try block is empty.
		string sError;

		// Managed

		if (pDisposing)
		{
			try
			{
			}
			catch (Exception pE)
			{
				sError = pE.Message + "(" + pE.StackTrace + ")"
					+ "\n\n"
					+ "STACK TRACE: " + "\n"
					+ Environment.StackTrace;

				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}
			finally
			{
				// Runs in finally so the base controls are released even if the managed cleanup
				// throws.
				base.Dispose(true);
			}
		}

		// Unmanaged

		else
		{
			// The unmanaged branch passes straight to the base.
			base.Dispose(false);
		}
	}

	// Properties

	public static CPagePartners Instance
	{
		get
		{
			string sError;

			try
			{
				// The constructor assigns m_pInstance itself; this line then stores the same
				// object again.
				if (CPagePartners.m_pInstance == null) CPagePartners.m_pInstance = new CPagePartners();
			}
			catch (Exception pE)
			{
				sError = pE.Message + "(" + pE.StackTrace + ")"
					+ "\n\n"
					+ "STACK TRACE: " + "\n"
					+ Environment.StackTrace;

				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}
			// Returns the object even when its construction was cut short by an exception.
			return CPagePartners.m_pInstance;
		}
	}

	// Methods

	public override void InitializePage()
	{
		XmlElement xmlCountry;
		string sCountry, sTitle;
		int iComboIndex;
		string sTitlePriceList;
		CCommunicationDocument pDocGetCountries;
		string sError;

		try
		{
			// Filling the combos sets their SelectedIndex. With events off, that does not call
			// OnValueChanged, which would rebuild the offices again or reload the grid before the
			// country and price-list tables are ready.
			m_pCompany.m_bEventsDisabled = true;
			m_pOffice.m_bEventsDisabled = true;
			this.InitializeCompanies();
			this.InitializeOffices();
			// Events are turned back on only after both lists are filled. An exception in between
			// would leave them off, but the two Initialize methods catch their own exceptions.
			m_pCompany.m_bEventsDisabled = false;
			m_pOffice.m_bEventsDisabled = false;

			// Countries

			(m_pDataGrid.Columns["sCountry"] as CDataGridViewTextBoxColumn).m_pTranslates = new Hashtable();
            // The country table is rebuilt on every call, so titles follow the server's current
            // list.
            pDocGetCountries = new CCommunicationDocument();
			pDocGetCountries["Packet"].AppendChild(pDocGetCountries.CreateElement("GetCountries"));
			// A null reply makes the next line throw, and the catch then skips the price lists,
			// the grid load and InitializeScreen.
			pDocGetCountries = CManager.Send(CManager.m_pSession, pDocGetCountries, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Walks the reply's element children and skips any that are not named Country.
            xmlCountry = pDocGetCountries["Packet"].FirstChild as XmlElement;
			while (xmlCountry != null)
			{
				if (xmlCountry.Name == "Country")
				{
					// Both attributes must be present, or the lookup of Value throws.
					sCountry = CXml.XmlToObj(typeof(string), xmlCountry.Attributes["sCountry"].Value) as string;
					sTitle = CXml.XmlToObj(typeof(string), xmlCountry.Attributes["sTitle"].Value) as string;
					(m_pDataGrid.Columns["sCountry"] as CDataGridViewTextBoxColumn).m_pTranslates[sCountry] = sTitle;
				}
				xmlCountry = xmlCountry.NextSibling as XmlElement;
			}

			// PriceLists

			(m_pDataGrid.Columns["iPriceList"] as CDataGridViewTextBoxColumn).m_pTranslates = new Hashtable();
			(m_pDataGrid.Columns["iPriceList"] as CDataGridViewTextBoxColumn).m_pTranslates[0] = "";
			// Keys 1 to 5 are the only price lists; key 0 shows an empty cell.
			for (iComboIndex = 1; iComboIndex <= 5; iComboIndex++)
			{
				// Reads sPriceListTitle1 to sPriceListTitle5 from the
				// Options/PriceLists/PriceListsTitles element.
				sTitlePriceList = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["PriceLists"]["PriceListsTitles"].GetAttribute("sPriceListTitle" + iComboIndex)) as string;
				// If a title is empty, the name is the translated word plus the number; for
				// example, index 3 with no title gives that word followed by " 3".
				if (sTitlePriceList == null || sTitlePriceList.Equals(""))
				{
					sTitlePriceList = CTranslator.Translate("PagePartners_5374D9BF", "Cenik") + " " + iComboIndex;
				}
				(m_pDataGrid.Columns["iPriceList"] as CDataGridViewTextBoxColumn).m_pTranslates[iComboIndex] = sTitlePriceList;
			}

			// Drops any earlier sort so the reload shows the rows in the order the server sent
			// them.
			m_pDataGrid.RemoveSort();
			// Runs after both translation tables are set, so the new rows are shown with them.
			this.Print(PrintType.DataGrid, true);

			// Matches the bActive column to the checkbox after the reload.
			InitializeScreen();
		}
		catch (Exception pE)
		{
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Initialize Buttons

	public override void InitializeButtons()
	{
		string sError;

		try
		{
			// The base sets up the toolbar first; this page then shows its four buttons, which
			// OnSubmit matches by sender.
			base.InitializeButtons();
			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
		}
		catch (Exception pE)
		{
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// PrintCallBack

	public static StringBuilder PrintCallBack(object pData)
	{
		// Called by the print preview with the array given to SetCallBack; item 0 is the document
		// from Print.
		object[] pObjects;
		CCommunicationDocument pDoc;
		StringBuilder pStream = null;
		string sError;

		try
		{
			// Any other data shape makes the cast or the indexing throw, and the catch then
			// returns null.
			pObjects = pData as object[];
			pDoc = pObjects[0] as CCommunicationDocument;
			// Stores each column's checked state from the preview under
			// Options/PagePartners/Print. Columns with no entry here, such as sTitle, have no
			// attribute and are always printed while visible.
			if (CWndPrintPreview.Instance.GetDisplayColumn("sCipher") != null)
			{
				COptions.m_pOptions["Options"]["PagePartners"]["Print"].SetAttribute("sCipher", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("sCipher").Checked));
			}
			if (CWndPrintPreview.Instance.GetDisplayColumn("sId") != null)
			{
				COptions.m_pOptions["Options"]["PagePartners"]["Print"].SetAttribute("sId", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("sId").Checked));
			}
			if (CWndPrintPreview.Instance.GetDisplayColumn("iStatus") != null)
			{
				COptions.m_pOptions["Options"]["PagePartners"]["Print"].SetAttribute("iStatus", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("iStatus").Checked));
			}
			if (CWndPrintPreview.Instance.GetDisplayColumn("sAddress") != null)
			{
				COptions.m_pOptions["Options"]["PagePartners"]["Print"].SetAttribute("sAddress", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("sAddress").Checked));
			}
			if (CWndPrintPreview.Instance.GetDisplayColumn("sPost") != null)
			{
				COptions.m_pOptions["Options"]["PagePartners"]["Print"].SetAttribute("sPost", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("sPost").Checked));
			}
			if (CWndPrintPreview.Instance.GetDisplayColumn("sCity") != null)
			{
				COptions.m_pOptions["Options"]["PagePartners"]["Print"].SetAttribute("sCity", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("sCity").Checked));
			}
			if (CWndPrintPreview.Instance.GetDisplayColumn("sCountry") != null)
			{
				COptions.m_pOptions["Options"]["PagePartners"]["Print"].SetAttribute("sCountry", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("sCountry").Checked));
			}
			if (CWndPrintPreview.Instance.GetDisplayColumn("sEmail") != null)
			{
				COptions.m_pOptions["Options"]["PagePartners"]["Print"].SetAttribute("sEmail", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("sEmail").Checked));
			}
			if (CWndPrintPreview.Instance.GetDisplayColumn("sPhone") != null)
			{
				COptions.m_pOptions["Options"]["PagePartners"]["Print"].SetAttribute("sPhone", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("sPhone").Checked));
			}
			if (CWndPrintPreview.Instance.GetDisplayColumn("sInternalNotice") != null)
			{
				COptions.m_pOptions["Options"]["PagePartners"]["Print"].SetAttribute("sInternalNotice", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("sInternalNotice").Checked));
			}
			// The options are written before the render because Print(Printer, …) reads these
			// attributes to drop unchecked columns, so the choice made in the preview takes effect
			// in this same render.
			COptions.SaveOptions();

			pStream = null;

			// The HTML is built from the rows in the grid; pDoc is passed along but this path does
			// not read it.
			CPagePartners.Instance.Print(CPagePartners.PrintType.Printer, pDoc, ref pStream);
			return pStream;
		}
		catch (Exception pE)
		{
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		// A null result is what the preview gets after any failure.
		return null;
	}

	// OnSubmit

	public override void OnSubmit(object pSender, EventArgs pArgs)
	{
		// The if blocks below are not chained with else, so each sender is tested against every
		// branch; a sender matches at most one.
		string sError;

		try
		{
			// Visible ?

			if (m_pParent == null || m_pParent.SelectedPage != this) return;

			// Import partners from a CSV file (context menu)

			if (pArgs is MenuEventArgs && (pArgs as MenuEventArgs).m_pItem.Name == "ImportPartnersCsv")
			{
				// The import runs before base.OnSubmit, which still gets the event afterwards.
				this.ImportPartners();
			}

			// Add

			if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
			{
				// The toolbar buttons belong to the main window and are compared by reference with
				// the sender.
				this.Add();
			}

			// Delete

			if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
			{
				this.Delete();

			}

			// Update

			if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
			{
				this.Update();

			}

			// Print

			if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
			{
				this.Print(PrintType.Printer, true);

			}

			// Export

			if (pSender == m_pExport)
			{
				// The export combo's placeholder carries a null value.
				if (m_pExportType.m_pValue == null)
				{
					CDebug.Show(CTranslator.Translate("PagePartners_EXPORTTYPENOTSELECTED", "Tip izvoza ni izbran."), CDebug.Error);
					return;
				}

				// Sends the chosen export type and reloads the data first, though the file is
				// written from the grid rows.
				this.Print((PrintType)m_pExportType.m_pValue, true);
			}

			// BasePage

			base.OnSubmit(pSender, pArgs);
		}
		catch (Exception pE)
		{
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// OnDoubleClick

	public void OnDoubleClick(object pSender, EventArgs pArgs)
	{
		string sError;

		try
		{
			// DataGrid

			if (pSender == m_pDataGrid)
			{
				// A double click on the grid opens the selected partner, as F2 does.
				this.Update();
			}
		}
		catch (Exception pE)
		{
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// OnValueChanged

	public void OnValueChanged(object pSender, EventArgs pArgs)
	{
		string sError;

		try
		{
			// Company

			if (pSender == m_pCompany)
			{
				// A company change only rebuilds the office list; this branch does not reload the
				// grid itself.
				this.InitializeOffices();
			}

			// Office

			if (pSender == m_pOffice)
			{
				// The office is the filter sent with GetPartners, so a new office means a new
				// request.
				this.Print(PrintType.DataGrid, true);
			}

			// Not Active

			if (pSender == m_pDisplayNonActive)
			{
				// The grid is reloaded first, then InitializeScreen shows or hides the bActive
				// column to match.
				this.Print(PrintType.DataGrid, true);
				this.InitializeScreen();
			}
		}
		catch (Exception pE)
		{
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// InitializeCompanies

	public void InitializeCompanies()
	{
		XmlElement xmlCompany;
		CCommunicationDocument pDoc;
		string sError;

		try
		{
			// The first item carries a null value: partners of every company.
			m_pCompany.Items.Clear();
			// Added before the request so the list always has this item, even if the server sends
			// nothing back.
			m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PagePartners_ALLCOMPANIES", "Vsa podjetja")));
			pDoc = new CCommunicationDocument();
			pDoc["Packet"].AppendChild(pDoc.CreateElement("GetCompanies"));
			// On a null reply only the "all" item remains.
			pDoc = CManager.Send(CManager.m_pSession, pDoc, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if (pDoc != null)
			{
				for (xmlCompany = pDoc["Packet"].FirstChild as XmlElement; xmlCompany != null; xmlCompany = xmlCompany.NextSibling as XmlElement)
				{
					// Elements not named Company are skipped; company ids become the item values
					// and titles the text.
					if (xmlCompany.Name != "Company") continue;
					m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), xmlCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(string), xmlCompany.GetAttribute("sTitle")) as string));
				}
			}
			// Always ends on "all companies", whatever was chosen before.
			m_pCompany.SelectedIndex = 0;
		}
		catch (Exception pE)
		{
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// InitializeOffices

	public void InitializeOffices()
	{
		XmlElement xmlOffice;
		string sError;

		try
		{
			// The offices of the chosen company (all offices when no company is chosen); the first
			// item carries a null value: partners shown at any office.
			m_pOffice.Items.Clear();
			m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PagePartners_ALLOFFICES", "Vse poslovalnice")));
			// A new request each call; the iCompany attribute is set only when a company is
			// chosen.
			m_pROffices = new CCommunicationDocument();
			m_pROffices["Packet"].AppendChild(m_pROffices.CreateElement("GetOffices"));
			if (m_pCompany.m_pValue != null)
				m_pROffices["Packet"]["GetOffices"].SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
			// The field is overwritten with the reply, or with null if the send fails.
			m_pROffices = CManager.Send(CManager.m_pSession, m_pROffices, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if (m_pROffices != null)
			{
				for (xmlOffice = m_pROffices["Packet"].FirstChild as XmlElement; xmlOffice != null; xmlOffice = xmlOffice.NextSibling as XmlElement)
				{
					if (xmlOffice.Name != "Office") continue;
					m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), xmlOffice.GetAttribute("iOffice")), CXml.XmlToObj(typeof(string), xmlOffice.GetAttribute("sTitle")) as string));
				}
			}
			// Resets the office filter to "all", so a company change always widens the grid back
			// to every office.
			m_pOffice.SelectedIndex = 0;
		}
		catch (Exception pE)
		{
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// InitializeScreen

	public void InitializeScreen()
	{
		string sError;

		try
		{
			// The active column only tells rows apart when inactive partners are listed too.
			m_pDataGrid.Columns["bActive"].Visible = m_pDisplayNonActive.Checked;
		}
		catch (Exception pE)
		{
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Print

	// Loads the partners (bFetchData) and puts them where pPrintType says: the grid, the print
	// preview, or a CSV/TXT file.
	public void Print(PrintType pPrintType, bool bFetchData)
	{
		// One request document, reused as the reply when data is fetched.
		CCommunicationDocument pDoc;
		StringBuilder pStream = null;
		string sError;

		try
		{
			pDoc = new CCommunicationDocument();
			pDoc["Packet"].AppendChild(pDoc.CreateElement("GetPartners"));
			// With bFetchData false, pDoc stays the bare request with no Partner elements, and the
			// grid path would then clear the grid.
			if (bFetchData)
			{
				// Inactive partners are left out unless they are asked for.
				if (!m_pDisplayNonActive.Checked)
					pDoc["Packet"]["GetPartners"].SetAttribute("bActive", CXml.ObjToXml(true));
				// Only the office is sent; with "all offices" the attribute is left out.
				if (m_pOffice.m_pValue != null)
					pDoc["Packet"]["GetPartners"].SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
				pDoc = CManager.Send(CManager.m_pSession, pDoc, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// A failed request leaves the grid and any output as they were.
				if (pDoc == null) return;
			}

			if (pPrintType == PrintType.Printer)
			{
				// Sets the preview defaults with this page's title before the dialog opens.
				CCommon.SetPrintPreviewDefaults(null, 1, null, this.Text);
				// PrintCallBack gets pDoc back in an array when the preview renders.
				CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintCallBack), new object[] { pDoc });
				CWndPrintPreview.Instance.ShowDialog();
				return;
			}

			// Grid and export output go through the second overload, with pStream left null.
			this.Print(pPrintType, pDoc, ref pStream);
		}
		catch (Exception pE)
		{
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// The partners of pDoc (the GetPartners answer) into the grid, into pStream as the printed
	// HTML table (the columns chosen in Options/PagePartners/Print), or into an export file.
	public void Print(PrintType pPrintType, CCommunicationDocument pDoc, ref StringBuilder pStream)
	{
		XmlElement xmlPartner;
		ArrayList aColumns;
		string sError;

		try
		{
			// Clears and rebuilds every row. Sorting and the current cell are not kept, so callers
			// pick a row again through SelectPartner.
			if (pPrintType == PrintType.DataGrid)
			{
				m_pDataGrid.Rows.Clear();
				for (xmlPartner = pDoc["Packet"].FirstChild as XmlElement; xmlPartner != null; xmlPartner = xmlPartner.NextSibling as XmlElement)
				{
					// Only elements named Partner become rows; any other element is skipped.
					if (xmlPartner.Name != "Partner") continue;
					// Rows.Add returns the new row's index.
					DataGridViewRow pRow = m_pDataGrid.Rows[m_pDataGrid.Rows.Add()];
					foreach (DataGridViewColumn pColumn in m_pDataGrid.Columns)
					{
						// For example, "bSupplier" is read as bool, "iMaxDeferred" as decimal
						// (this test comes before the "i" one), "iPriceList" as int and "sTitle"
						// as string.
						Type pType = pColumn.Name.StartsWith("b") ? typeof(bool) : pColumn.Name == "iMaxDeferred" ? typeof(decimal) : pColumn.Name.StartsWith("i") ? typeof(int) : typeof(string);
						// Every column, hidden ones included, is read from the attribute with its
						// own name.
						pRow.Cells[pColumn.Index].Value = CXml.XmlToObj(pType, xmlPartner.GetAttribute(pColumn.Name));
					}
				}
				return;
			}

			// Printer and export take the columns shown in the grid; the printer only those the
			// print options allow.
			aColumns = new ArrayList();
			// Columns keep the grid's order.
			foreach (DataGridViewColumn pColumn in m_pDataGrid.Columns)
			{
				// Invisible columns are dropped, such as the hidden iPartner, and bActive when
				// inactive partners are not shown.
				if (!pColumn.Visible) continue;
				// A column is dropped only when its attribute exists and is false; with no
				// attribute it stays.
				if (pPrintType == PrintType.Printer && COptions.m_pOptions["Options"]["PagePartners"]["Print"].HasAttribute(pColumn.Name)
					&& !(bool)CXml.XmlToObj(typeof(bool), COptions.m_pOptions["Options"]["PagePartners"]["Print"].GetAttribute(pColumn.Name))) continue;
				aColumns.Add(pColumn);
			}

			// The printer gets an HTML table; the preview renders it through PrintCallBack.
			if (pPrintType == PrintType.Printer)
			{
				pStream = new StringBuilder();
				// The title, headers and cells are escaped so their text cannot break the markup.
				pStream.Append("<h3>" + CXml.Escape(this.Text) + "</h3><table><tr>");
				foreach (DataGridViewColumn pColumn in aColumns)
					pStream.Append("<th>" + CXml.Escape(pColumn.HeaderText) + "</th>");
				pStream.Append("</tr>");
				// Cells use FormattedValue, the text as the grid formats it for display.
				foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
				{
					pStream.Append("<tr>");
					foreach (DataGridViewColumn pColumn in aColumns)
						pStream.Append("<td>" + CXml.Escape(Convert.ToString(pRow.Cells[pColumn.Index].FormattedValue)) + "</td>");
					pStream.Append("</tr>");
				}
				pStream.Append("</table>");
				return;
			}

			// ExportCSV / ExportTXT
			string sSeparator = (pPrintType == PrintType.ExportCSV) ? ";" : "\t";
			// A cancelled dialog returns with pStream still null.
			SaveFileDialog pDialog = new SaveFileDialog();
			pDialog.FileName = "partners";
			// For example, CSV gives the extension csv and the filter "CSV (*.csv)|*.csv".
			pDialog.DefaultExt = (pPrintType == PrintType.ExportCSV) ? "csv" : "txt";
			pDialog.Filter = pDialog.DefaultExt.ToUpper() + " (*." + pDialog.DefaultExt + ")|*." + pDialog.DefaultExt;
			if (pDialog.ShowDialog() != DialogResult.OK) return;
			// The first line holds the column headers, then one line per grid row.
			pStream = new StringBuilder();
			ArrayList aCells = new ArrayList();
			foreach (DataGridViewColumn pColumn in aColumns)
				aCells.Add(pColumn.HeaderText);
			// Values are joined as they are, with no quotes around them.
			pStream.AppendLine(string.Join(sSeparator, (string[])aCells.ToArray(typeof(string))));
			foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
			{
				aCells.Clear();
				foreach (DataGridViewColumn pColumn in aColumns)
					aCells.Add(Convert.ToString(pRow.Cells[pColumn.Index].FormattedValue));
				pStream.AppendLine(string.Join(sSeparator, (string[])aCells.ToArray(typeof(string))));
			}
			// Writes the whole text at once to the chosen path in UTF-8, replacing any file
			// already there.
			System.IO.File.WriteAllText(pDialog.FileName, pStream.ToString(), Encoding.UTF8);
		}
		catch (Exception pE)
		{
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Selects the row of iPartner.
	public void SelectPartner(ValueType iPartner)
	{
		// Returns on the first match; if the partner is not in the grid, for example because the
		// office filter hides it, the selection stays as it is.
		foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
		{
			// Compares boxed values with Equals, so the argument must have the same type as the
			// cell value to match.
			if (pRow.Cells["iPartner"].Value != null && pRow.Cells["iPartner"].Value.Equals(iPartner))
			{
				// Setting the current cell selects the row and scrolls it into view.
				m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
				return;
			}
		}
	}

	// Add

	public void Add()
	{
		string sError;

		try
		{
			// A null partner id opens the dialog for a new partner.
			CWndAddPartner.Instance.m_iPartner = null;
			// Gives the current office filter to the dialog; null when all offices are shown.
			CWndAddPartner.Instance.m_iOffice = m_pOffice.m_pValue as ValueType;
			// Only an OK result reloads the grid.
			if (CWndAddPartner.Instance.ShowDialog() == DialogResult.OK)
			{
				this.Print(PrintType.DataGrid, true);
				// Selects the partner by the id the dialog left in m_iPartner.
				this.SelectPartner(CWndAddPartner.Instance.m_iPartner);
			}
		}
		catch (Exception pE)
		{
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Update (hides Control.Update, the repaint)

	public new void Update()
	{
		ValueType iPartner;
		string sError;

		try
		{
			// Used by the toolbar, F2 and double click alike, so each of them gets this message
			// when no row is current.
			if (m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PagePartners_PARTNERNOTSELECTED", "Partner ni izbran."), CDebug.Error);
				return;
			}
			// The id is kept in a local so the same partner can be selected after the reload.
			iPartner = m_pDataGrid.CurrentRow.Cells["iPartner"].Value as ValueType;
			CWndAddPartner.Instance.m_iPartner = iPartner;
			CWndAddPartner.Instance.m_iOffice = m_pOffice.m_pValue as ValueType;
			// The dialog edits the partner named in m_iPartner.
			if (CWndAddPartner.Instance.ShowDialog() == DialogResult.OK)
			{
				this.Print(PrintType.DataGrid, true);
				this.SelectPartner(iPartner);
			}
		}
		catch (Exception pE)
		{
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Delete

	public void Delete()
	{
		CCommunicationDocument pDoc;
		string sError;

		try
		{
			// Stops only when there is neither a selected row nor a current row.
			if (m_pDataGrid.SelectedRows.Count == 0 && m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PagePartners_PARTNERNOTSELECTED", "Partner ni izbran."), CDebug.Error);
				return;
			}
			// Nothing is sent unless the question is answered yes.
			if (!CDebug.Question(CTranslator.Translate("PagePartners_DELETEQUESTION", "Ali ste prepričani, da želite izbrisati partnerja?"), CDebug.Warning, false))
				return;

			// The grid allows several rows to be selected; all of them go in one packet, each with
			// its cost centres.
			pDoc = new CCommunicationDocument();
			// Copies the selection so that the rows can be walked freely; for example, two
			// selected rows give four elements.
			ArrayList aRows = new ArrayList(m_pDataGrid.SelectedRows);
			// With only a cell selected, SelectedRows is empty and the current row is deleted.
			if (aRows.Count == 0) aRows.Add(m_pDataGrid.CurrentRow);
			foreach (DataGridViewRow pRow in aRows)
			{
				// For each partner, DeletePartner comes first and DeletePartnersCostCenter
				// follows, in the order the rows were selected.
				XmlElement xmlDelete = pDoc.CreateElement("DeletePartner");
				xmlDelete.SetAttribute("iPartner", CXml.ObjToXml(pRow.Cells["iPartner"].Value));
				pDoc["Packet"].AppendChild(xmlDelete);
				xmlDelete = pDoc.CreateElement("DeletePartnersCostCenter");
				xmlDelete.SetAttribute("iPartner", CXml.ObjToXml(pRow.Cells["iPartner"].Value));
				pDoc["Packet"].AppendChild(xmlDelete);
			}
			// A single round trip for all the rows.
			pDoc = CManager.Send(CManager.m_pSession, pDoc, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// On a null reply the grid is not reloaded and still shows the rows.
			if (pDoc == null) return;
			this.Print(PrintType.DataGrid, true);
		}
		catch (Exception pE)
		{
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// ImportPartnersCsv

	// The columns of an imported partner are those of the grid a partner is written with; each
	// imported row becomes one AddPartner (a row without a title is reported and skipped).
	public void ImportPartners()
	{
		CCommunicationDocument pDoc;
		string sError;

		try
		{
			// The import window is shared, so its columns and errors from an earlier run are
			// cleared first.
			CWndImport.Instance.m_aColumns.Clear();
			CWndImport.Instance.m_aErrors.Clear();
			CWndImport.Instance.m_aColumns.Add(new CWndImport.TColumn("sCipher", CTranslator.Translate("PagePartners_CIPHER", "Šifra"), typeof(string)));
			CWndImport.Instance.m_aColumns.Add(new CWndImport.TColumn("sTitle", CTranslator.Translate("PagePartners_4BBF255C", "Naziv"), typeof(string)));
			CWndImport.Instance.m_aColumns.Add(new CWndImport.TColumn("sId", CTranslator.Translate("PagePartners_4BBF2559", "Davčna št."), typeof(string)));
			CWndImport.Instance.m_aColumns.Add(new CWndImport.TColumn("sAddress", CTranslator.Translate("PagePartners_4BBF255F", "Naslov"), typeof(string)));
			CWndImport.Instance.m_aColumns.Add(new CWndImport.TColumn("sPost", CTranslator.Translate("PagePartners_4BBF2562", "Pošta"), typeof(string)));
			CWndImport.Instance.m_aColumns.Add(new CWndImport.TColumn("sCity", CTranslator.Translate("PagePartners_4BBF2569", "Kraj"), typeof(string)));
			CWndImport.Instance.m_aColumns.Add(new CWndImport.TColumn("sCountry", CTranslator.Translate("PagePartners_COUNTRY", "Država"), typeof(string)));
			CWndImport.Instance.m_aColumns.Add(new CWndImport.TColumn("sEmail", CTranslator.Translate("PagePartners_EMAIL", "E-mail"), typeof(string)));
			CWndImport.Instance.m_aColumns.Add(new CWndImport.TColumn("sPhone", CTranslator.Translate("PagePartners_4C52AA70", "Telefon"), typeof(string)));
			// A cancelled import sends nothing and does not reload.
			if (CWndImport.Instance.ShowDialog() != DialogResult.OK) return;

			pDoc = new CCommunicationDocument();
			// Each result row is a Hashtable keyed by column name.
			foreach (Hashtable pRow in CWndImport.Instance.m_aResult)
			{
				string sTitle = pRow["sTitle"] as string;
				if (sTitle == null || sTitle.Trim().Equals(""))
				{
					CWndImport.Instance.Error(pRow, CTranslator.Translate("PagePartners_TITLEMISSING", "Naziv partnerja ni podan."));
					continue;
				}
				// Only the columns listed above are copied, and each present value is trimmed.
				XmlElement xmlPartner = pDoc.CreateElement("AddPartner");
				foreach (CWndImport.TColumn pColumn in CWndImport.Instance.m_aColumns)
				{
					// A column that is missing from the row is left off the element.
					if (pRow[pColumn.m_sColumn] != null)
						xmlPartner.SetAttribute(pColumn.m_sColumn, CXml.ObjToXml((pRow[pColumn.m_sColumn] as string).Trim()));
				}
				// Every imported partner starts active, as a purchaser and not as a supplier.
				xmlPartner.SetAttribute("bActive", CXml.ObjToXml(true));
				xmlPartner.SetAttribute("bPurchaser", CXml.ObjToXml(true));
				xmlPartner.SetAttribute("bSupplier", CXml.ObjToXml(false));
				pDoc["Packet"].AppendChild(xmlPartner);
			}
			// If every row lacked a title, the packet is empty and is not sent.
			if (pDoc["Packet"].ChildNodes.Count > 0)
			{
				pDoc = CManager.Send(CManager.m_pSession, pDoc, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			}
			// Lists every error collected in m_aErrors, one per line, in a single message.
			if (CWndImport.Instance.m_aErrors.Count > 0)
			{
				CDebug.Show(string.Join("\n", CWndImport.Instance.m_aErrors.ToArray()), CDebug.Error);
			}
			// Reloads in every case once the dialog was confirmed, whether or not anything was
			// sent.
			this.Print(PrintType.DataGrid, true);
		}
		catch (Exception pE)
		{
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// OnKeyDown

	public void OnKeyDown(object pSender, KeyEventArgs pArgs)
	{
		string sError;

		try
		{
			// The handler hangs on the main window, so it acts only for the selected page.
			if (pArgs.Handled || m_pParent == null || m_pParent.SelectedPage != this) return;

			// Keys other than F1, F2 and F5 are left unhandled for other listeners.
			switch (pArgs.KeyCode)
			{
				case Keys.F1: // dodaj
					this.Add();
					pArgs.Handled = true;
					break;
				case Keys.F2: // popravi
					this.Update();
					pArgs.Handled = true;
					break;
				case Keys.F5: // išči part.
					// Only moves the focus to the grid; it does not filter it.
					m_pDataGrid.Focus();
					pArgs.Handled = true;
					break;
			}
		}
		catch (Exception pE)
		{
			sError = pE.Message + "(" + pE.StackTrace + ")"
				+ "\n\n"
				+ "STACK TRACE: " + "\n"
				+ Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
}
