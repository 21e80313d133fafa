using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;

internal partial class CPagePartners : CPage
{
	public static CPagePartners m_pInstance = null;
	public CPanel m_pLayout = null;
	public CDataGridView m_pDataGrid = null;
	public CComboBox m_pExportType = null;
	public CButton m_pExport = null;
	public CComboBox m_pCompany = null;
	public CComboBox m_pOffice = null;
	public ContextMenuStrip m_pMenu = null;
	public CCheckBox m_pDisplayNonActive = null;
	public CCommunicationDocument m_pROffices = null;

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
        FlowLayoutPanel layoutPanel;
        CDataGridViewTextBoxColumn cellTxtLocalEn;
        string sError;

        try
		{
			// Singleton

			if (CPagePartners.m_pInstance != null) return;
			// The instance is registered before any control is built, so a second construction
			// returns at once and leaves every field of that extra object null. Use Instance
			// rather than new to get the page.
			CPagePartners.m_pInstance = this;

			// Panels

			this.BackColor = Color.White;
			this.Text = CTranslator.Translate("PagePartners_PARTNERS", "Partnerji");

			// Shortcuts

			CWndManager.Instance.KeyDown += new KeyEventHandler(this.OnKeyDown);

			// Panel

			m_pLayout = new CPanel();
			// Translated labels are escaped because they are embedded in the layout markup. A
			// quote or angle bracket in a translation would otherwise break the layout parse.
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
			// The layout must be added before the controls go into its named cells. The cell ids
			// used with m_pLayout[...] must match the id attributes in the markup above.
			this.Controls.Add(m_pLayout);

			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			m_pCompany.ValueChanged += new EventHandler(this.OnValueChanged);

			m_pOffice = new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged += new EventHandler(this.OnValueChanged);

			//context
			m_pMenu = new ContextMenuStrip();

			CToolStripMenuItem pdoc = new CToolStripMenuItem();
			pdoc.Name = "PartnersDocuments";
			pdoc.Text = CTranslator.Translate("PagePartners_53FDB59D", "Pregled izdanih dokumentov");
			pdoc.Submit += new MenuEventHandler(this.OnSubmit);

			m_pMenu.Items.Add(pdoc);
			m_pMenu.Items.Add("-").Name = "EmptySpace1";

			CToolStripMenuItem displayOffice = new CToolStripMenuItem();
			displayOffice.Name = "DisplayOffice";
			displayOffice.Text = CTranslator.Translate("PagePartners_4FF03C24", "Vklopi prikaz na poslovalnici");
			m_pMenu.Items.Add(displayOffice);

			CToolStripMenuItem hideOffice = new CToolStripMenuItem();
			hideOffice.Name = "HideOffice";
			hideOffice.Text = CTranslator.Translate("PagePartners_5155C38A", "Izklopi prikaz na poslovalnici");
			hideOffice.Submit += new MenuEventHandler(this.OnSubmit);
			m_pMenu.Items.Add(hideOffice);

			m_pMenu.Items.Add("-").Name = "EmptySpace2";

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

			// The menu is attached to the whole page, not only to the grid, so it opens anywhere
			// on the page.
			this.ContextMenuStrip = m_pMenu;

			// DataGrid

			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new EventHandler(this.OnDoubleClick);
			m_pDataGrid.MultiSelect = true;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			// This is the hidden key column. It is frozen with the visible leading columns so it
			// stays at the left edge when the grid scrolls horizontally.
			CDataGridViewTextBoxColumn cellIPartner = new CDataGridViewTextBoxColumn("iPartner", "iPartner", typeof(int), null);
			cellIPartner.Visible = false;
			cellIPartner.Frozen = true;
			m_pDataGrid.Columns.Add(cellIPartner);

			CDataGridViewTextBoxColumn cellCipher = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("PagePartners_CIPHER", "Šifra"), typeof(string), null);
			cellCipher.Width = 80;
			cellCipher.Frozen = true;
			cellCipher.m_bMarked = true;
			cellCipher.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellCipher);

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

			CDataGridViewTextBoxColumn cellTaxPayer = new CDataGridViewTextBoxColumn("iStatus", CTranslator.Translate("PagePartners_4BBF2565", "Status"), typeof(int), null);
			cellTaxPayer.Width = 100;
			cellTaxPayer.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellTaxPayer);
			// Tax status codes 0, 1, 2, 4 and 5 have display texts. Code 3 has no entry in this
			// table.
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

			// The deferred-payment limit is typed decimal and shown with two decimals (N2), so
			// 1500 displays as 1,500.00 under a culture with a comma as the group separator.
			CDataGridViewTextBoxColumn cellMaxDeferred = new CDataGridViewTextBoxColumn("iMaxDeferred", CTranslator.Translate("PagePartners_529C80F5", "Limit odloženih plačil"), typeof(decimal), "N2");
			cellMaxDeferred.Width = 120;
			cellMaxDeferred.m_bSortable = true;
			m_pDataGrid.Columns.Add(cellMaxDeferred);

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
			// The first item carries a null value and is selected by default. OnSubmit treats a
			// null value as "no export type chosen" and refuses to export.
			m_pExportType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PagePartners_SELECTEXPORTTYPE", "Izberite tip izvoza")));
			m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportTXT, "TXT"));
			m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportCSV, "CSV"));
			m_pExportType.SelectedIndex = 0;

			m_pDisplayNonActive = new CCheckBox();
			m_pLayout["pDisplayNonActive"].Controls.Add(m_pDisplayNonActive);
			m_pDisplayNonActive.ValueChanged += new EventHandler(this.OnValueChanged);

			m_pExport = new CButton();
			m_pExport.Text = CTranslator.Translate("PagePartners_EXPORT", "Izvoz");
			m_pExport.Submit += this.OnSubmit;
			m_pLayout["pExport"].Controls.Add(m_pExport);

			// ShortcutsPanel

			CPanel shortcuts = new CPanel();
			shortcuts.Initialize(
				"<table bgcolor=\"#808080\">"
				+ "<tr height=\"*\">"
				+ "<td width=\"*\" id=\"pShortcuts\"></td>"
				+ "</tr>"
				+ "</table>"
			);
			// The shortcut bar is stored separately in m_pShortcutsContainer and is not added to
			// this page's controls here.
			m_pShortcutsContainer = shortcuts;

			layoutPanel = new FlowLayoutPanel();
			layoutPanel.Dock = DockStyle.Fill;
			shortcuts["pShortcuts"].Controls.Add(layoutPanel);
			// F1, F2 and F5 get visible buttons in the shortcut bar. The keys themselves reach the
			// page through the CWndManager KeyDown subscription made above.
			CWndManager.Instance.AddShortcutButton(layoutPanel, Keys.F1, CTranslator.Translate("PagePartners_ADDLOWER", "dodaj"));
			CWndManager.Instance.AddShortcutButton(layoutPanel, Keys.F2, CTranslator.Translate("PagePartners_UPDATELOWER", "popravi"));
			CWndManager.Instance.AddShortcutButton(layoutPanel, Keys.F5, CTranslator.Translate("PagePartners_4BBF209F", "išči part."));
		}
		catch (Exception pE)
		{
			// Every handler reports errors the same way. It logs, writes, mails and shows the
			// exception message, its stack trace and the current call stack, then continues
			// without rethrowing.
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
		string sError;

		// Managed

		if (pDisposing)
		{
			// Nothing managed is released here. The base Dispose always runs in finally, even if
			// cleanup is added later and throws.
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
				base.Dispose(true);
			}
		}

		// Unmanaged

		else
		{
			// On the finalizer path only the base class cleanup runs. No managed fields are
			// touched there.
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
				// This creates the page lazily on first access. Creation errors are reported and
				// swallowed, so callers get whatever m_pInstance holds afterwards, which may be
				// null.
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
			// Company and office change events stay off while both combos are filled. Otherwise
			// each fill would fire OnValueChanged, which refills the offices and reloads the grid
			// several times before the country and price-list translations below exist.
			m_pCompany.m_bEventsDisabled = true;
			m_pOffice.m_bEventsDisabled = true;
			this.InitializeCompanies();
			this.InitializeOffices();
			m_pCompany.m_bEventsDisabled = false;
			m_pOffice.m_bEventsDisabled = false;

			// Countries

			(m_pDataGrid.Columns["sCountry"] as CDataGridViewTextBoxColumn).m_pTranslates = new Hashtable();
            pDocGetCountries = new CCommunicationDocument();
			pDocGetCountries["Packet"].AppendChild(pDocGetCountries.CreateElement("GetCountries"));
			// This is a synchronous round trip to the server. A timeout or communication failure
			// throws, which lands in the catch below and skips the price lists, the grid load and
			// InitializeScreen.
			pDocGetCountries = CManager.Send(CManager.m_pSession, pDocGetCountries, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            xmlCountry = pDocGetCountries["Packet"].FirstChild as XmlElement;
			// The loop walks only element siblings. The "as XmlElement" cast turns any non-element
			// node into null and ends the loop there. Elements not named Country are skipped.
			while (xmlCountry != null)
			{
				if (xmlCountry.Name == "Country")
				{
					// A Country element without an sCountry or sTitle attribute throws here. A
					// null attribute lookup aborts the rest of the initialization.
					sCountry = CXml.XmlToObj(typeof(string), xmlCountry.Attributes["sCountry"].Value) as string;
					sTitle = CXml.XmlToObj(typeof(string), xmlCountry.Attributes["sTitle"].Value) as string;
					(m_pDataGrid.Columns["sCountry"] as CDataGridViewTextBoxColumn).m_pTranslates[sCountry] = sTitle;
				}
				xmlCountry = xmlCountry.NextSibling as XmlElement;
			}

			// PriceLists

			(m_pDataGrid.Columns["iPriceList"] as CDataGridViewTextBoxColumn).m_pTranslates = new Hashtable();
			(m_pDataGrid.Columns["iPriceList"] as CDataGridViewTextBoxColumn).m_pTranslates[0] = "";
			// Slots 1 to 5 take their titles from the options. An empty or missing title falls
			// back to the translated word plus the slot number, for example an empty
			// sPriceListTitle3 gives "Cenik 3".
			for (iComboIndex = 1; iComboIndex <= 5; iComboIndex++)
			{
				sTitlePriceList = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["PriceLists"]["PriceListsTitles"].GetAttribute("sPriceListTitle" + iComboIndex)) as string;
				if (sTitlePriceList == null || sTitlePriceList.Equals(""))
				{
					sTitlePriceList = CTranslator.Translate("PagePartners_5374D9BF", "Cenik") + " " + iComboIndex;
				}
				(m_pDataGrid.Columns["iPriceList"] as CDataGridViewTextBoxColumn).m_pTranslates[iComboIndex] = sTitlePriceList;
			}

			// The previous sort is cleared before reloading, so rows appear in the order the load
			// produces.
			m_pDataGrid.RemoveSort();
			this.Print(PrintType.DataGrid, true);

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
			base.InitializeButtons();
			// The base call sets the default toolbar state first. This page then shows Add,
			// Delete, Update and Print on top of it.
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
		object[] pObjects;
		CCommunicationDocument pDoc;
		StringBuilder pStream = null;
		string sError;

		try
		{
			pObjects = pData as object[];
			pDoc = pObjects[0] as CCommunicationDocument;
			// The column choices made in the print preview are saved to the options before
			// printing, so the next preview starts with the same columns. A column the preview
			// does not offer is skipped and keeps its stored setting.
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
			// The options are written out on every print, even when no choice changed.
			COptions.SaveOptions();

			pStream = null;

			// The stream starts as null and is filled by Print through the ref parameter. The
			// method returns null when anything above throws.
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
		return null;
	}

	// OnSubmit

	public override void OnSubmit(object pSender, EventArgs pArgs)
	{
		string sError;

		try
		{
			// Visible ?

			if (m_pParent == null || m_pParent.SelectedPage != this) return;

			// Add

			if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
			{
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
				if (m_pExportType.m_pValue == null)
				{
					CDebug.Show(CTranslator.Translate("PagePartners_EXPORTTYPENOTSELECTED", "Tip izvoza ni izbran."), CDebug.Error);
					return;
				}

				// Only the TXT and CSV items carry a value, so this cast always yields ExportTXT
				// or ExportCSV.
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
				// A double-click opens the same edit path as the Update toolbar button.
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
				// Changing the company only refills the office list. The grid is reloaded from the
				// office branch, not here.
				this.InitializeOffices();
			}

			// Office

			if (pSender == m_pOffice)
			{
				this.Print(PrintType.DataGrid, true);
			}

			// Not Active

			if (pSender == m_pDisplayNonActive)
			{
				// Toggling inactive partners reloads the grid first and then refreshes the screen
				// state, so the screen reflects the new row set.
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
}
