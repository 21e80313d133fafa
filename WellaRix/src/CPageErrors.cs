/*
 * Builds a tab page that lists the document items carrying an error message, filtered by company,
 * office, storage, period, article and group. InitializePage fills the filter lists in dependency
 * order (companies, then offices of the chosen company, then storages of the chosen office) with
 * change events muted, then InitializeScreen and InitializeItem reset the listing through Print.
 * Print asks the server for documents with GetDocuments, keeps the reply in m_pRDocuments and
 * renders grid rows from it, so re-rendering for a group or merge change needs no new request.
 * Filter controls, the global key handler, the refresh button and the grid's double click all lead
 * back to Print, to the article picker or to the document preview.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

using Printing = System.Drawing.Printing;

internal partial class CPageErrors : CPage
{
	/// <summary>
	/// Print always fetches when asked, but only DataGrid renders anything; every other value
	/// returns right after the fetch.
	/// </summary>
	public enum PrintType
	{
		DataGrid = 1,
		Printer = 2,
		ExportCSV = 3,
		ExportTXT = 4
	}

	//STATIC
	/**
		This variable holds the current instance of this class.
	 */
	public static CPageErrors m_pInstance;

//DATA
	/**
	 * This variable holds the instance of this class's controls layout panel.
	 */
	public CPanel m_pLayout;
	/// <summary>
	/// Boxed id of the chosen article, or null when no article filter applies; Print compares it
	/// with each item's parsed iItem using Equals, so both must be the same boxed type.
	/// </summary>
	public ValueType m_iItem;

	/**
	 * This variable holds the instance of this class's search textbox.
	 */
	public CTextBox m_pItemSearch;
	/**
	 * This variable holds the instance of this class's items datagrid.
	 */
	public CDataGridView m_pDataGrid;
	/**
	 * This variable holds the instance of this class's company combobox.
	 */
	public CComboBox m_pCompany;
	/**
	 * This variable holds the instance of this class's office combobox.
	 */
	public CComboBox m_pOffice;
	/**
	 * This variable holds the instance of this class's storages combobox.
	 */
	public CComboBox m_pStorage;
	/**
	 * This variable holds the instance of this class's partner recipient textbox.
	 */
	public CTextBox m_pPartner;
	/**
	 * This variable holds the instance of this class's from document date.
	 */
	public CDateTimePicker m_pFromDate;
	/**
	 * This variable holds the instance of this class's to document date.
	 */
	public CDateTimePicker m_pToDate;
	/// <summary>
	/// Holds copies of the Storage elements from the last storages refill; it is replaced, not
	/// appended to, on each refill.
	/// </summary>
	public CCommunicationDocument m_pRStorages;
	/// <summary>
	/// Last GetDocuments reply that Print renders from; an empty Packet makes the next Print fetch
	/// again even when bFetchData is false.
	/// </summary>
	public CCommunicationDocument m_pRDocuments;
	/**
	 * This variable holds the instance of this class's context menu.
	 */
	public ContextMenuStrip m_pMenu;
	/**
	 * This variable holds the instance of this class's refresh button.
	 */
	public CButton m_pRefresh;
	/**
	 * This variable holds the instance of this class's group by item checkbox.
	 */
	public CCheckBox m_pGroupByItem;
	/**
	 * This variable holds the instance of this class's group combobox.
	 */
	public CComboBox m_pGroup;
	/**
	 * This variable holds the current groups.
	 */
	public Hashtable m_pGroups;

	//METHODS
	/**
	 * Creates the page and its controls.
	 */
	public CPageErrors()
	{
		string sMessage;
		try
		{
			// Only the first construction registers itself and builds controls; any later
			// construction returns here and leaves its own controls unbuilt.
			if (m_pInstance != null)
				return;

			// Registered before the controls are built, so if a later step throws, Instance still
			// hands out this partly built page.
			m_pInstance = this;
			Text = CTranslator.Translate("PageErrors" + "_" + "4BBF1D36", "Napake");

			// The handler is attached to the window manager, so it sees keys for every page;
			// OnKeyDown has to filter on the selected page itself.
			CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);
			PageRemoved += new EventHandler(OnPageRemoved);

			m_pGroups = new Hashtable();

			m_pLayout = new CPanel();
			// The id attributes in this markup are the keys later used with m_pLayout[...] to
			// place each control; renaming one here needs the matching lookup renamed too.
			m_pLayout.Initialize(@"<table>" +
				@"<tr height=""*"">" +
					@"<td width=""240px"" valign=""top"">" +
						@"<table>" +
							@"<tr height=""22px"">" +
								@"<td width=""*"">" + CXml.Escape(CTranslator.Translate("PageErrors" + "_" + "COMPANY", "Podjetje")) + @"</td>" +
								@"<td width=""140px"" id=""pCompany""></td>" +
							@"</tr>" +
							@"<tr height=""22px"">" +
								@"<td width=""*"">" + CXml.Escape(CTranslator.Translate("PageErrors" + "_" + "OFFICE", "Poslovalnica")) + @"</td>" +
								@"<td width=""140px"" id=""pOffice""></td>" +
							@"</tr>" +
							@"<tr height=""22px"">" +
								@"<td width=""*"">" + CXml.Escape(CTranslator.Translate("PageErrors" + "_" + "STORAGE", "Skladišče")) + @"</td>" +
								@"<td width=""140px"" id=""pStorage""></td>" +
							@"</tr>" +
							@"<tr height=""21px"">" +
								@"<td width=""*"">" + CXml.Escape(CTranslator.Translate("PageErrors" + "_" + "ITEM", "Artikel")) + @"</td>" +
								@"<td width=""140px"" id=""pItemSearch""></td>" +
							@"</tr>" +
							@"<tr height=""22px"" style=""display: none"" id=""pGroupContainer"">" +
								@"<td width=""*"">" + CTranslator.Translate("PageErrors" + "_" + "4D421E5C", "Skupina") + @"</td>" +
								@"<td width=""140px"" id=""pGroup""></td>" +
							@"</tr>" +
							@"<tr height=""22px"">" +
								@"<td width=""*"">" + CXml.Escape(CTranslator.Translate("PageErrors" + "_" + "DATEFROM", "Datum od")) + @"</td>" +
								@"<td width=""140px"" id=""pFromDate""></td>" +
							@"</tr>" +
							@"<tr height=""22px"">" +
								@"<td width=""*"">" + CXml.Escape(CTranslator.Translate("PageErrors" + "_" + "DATETO", "Datum do")) + @"</td>" +
								@"<td width=""140px"" id=""pToDate""></td>" +
							@"</tr>" +
							@"<tr height=""22px"">" +
								@"<td width=""*"">" + CTranslator.Translate("PageErrors" + "_" + "53D107F7", "Združi enake artikle") + @"</td>" +
								@"<td width=""30px"" id=""pGroupByItem""></td>" +
							@"</tr>" +
							@"<tr height=""20px"">" +
								@"<td width=""75px"" id=""pRefresh""></td>" +
							@"</tr>" +
						@"</table>" +
					@"</td>" +
					@"<td width=""*"" id=""pDataGrid"" valign=""top""></td>" +
				@"</tr>" +
			@"</table>");
			Controls.Add(m_pLayout);

			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			m_pCompany.ValueChanged += new EventHandler(OnValueChanged);

			m_pOffice = new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged += new EventHandler(OnValueChanged);

			// The group list goes into the pGroupContainer row, which the markup starts with
			// display set to none.
			m_pGroup = new CComboBox();
			m_pGroup.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["pGroup"].Controls.Add(m_pGroup);

			m_pStorage = new CComboBox();
			m_pLayout["pStorage"].Controls.Add(m_pStorage);
			m_pStorage.ValueChanged += new EventHandler(OnValueChanged);

			// A string-typed box: its value is the typed text, and only Enter (OnKeyDown) or
			// clearing it (OnValueChanged) acts on it.
			m_pItemSearch = new CTextBox(typeof(String));
			m_pLayout["pItemSearch"].Controls.Add(m_pItemSearch);
			m_pItemSearch.m_bSelectAll = true;
			m_pItemSearch.ValueChanged += new EventHandler(OnValueChanged);

			m_pMenu = new ContextMenuStrip();
			CToolStripMenuItem pPrint = new CToolStripMenuItem();
			pPrint.Name = "PrintDocument";
			pPrint.Text = CTranslator.Translate("PageErrors" + "_" + "4BBF1D38", "Predogled dokumenta");
			pPrint.Submit += new MenuEventHandler(OnSubmit);
			m_pMenu.Items.Add(pPrint);
			CToolStripMenuItem pItemsCard = new CToolStripMenuItem();
			pItemsCard.Name = "ItemsCard";
			pItemsCard.Text = CTranslator.Translate("PageErrors" + "_" + "4BBF1D3A", "Kartica artikla");
			pItemsCard.Submit += new MenuEventHandler(OnSubmit);
			m_pMenu.Items.Add(pItemsCard);

			m_pMenu.Items.Add("-").Name = "EmptySpace4";

			CToolStripMenuItem pDisplay = new CToolStripMenuItem();
			pDisplay.Name = "Display";
			pDisplay.Text = CTranslator.Translate("PageErrors" + "_" + (0x4E4CEBE8).ToString("X8"), @"Prikazuj");
			m_pMenu.Items.Add(pDisplay);
			CToolStripMenuItem pDisplayGroup = new CToolStripMenuItem();
			pDisplayGroup.Name = "DisplayGroup";
			pDisplayGroup.Text = CTranslator.Translate("PageErrors" + "_" + "55E44DC6", "Skupina");
			pDisplayGroup.Submit += new MenuEventHandler(OnSubmit);
			(m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems.Add(pDisplayGroup);

			m_pRefresh = new CButton();
			m_pRefresh.Text = CTranslator.Translate("PageErrors" + "_" + "REFRESH", "Osveži");
			m_pRefresh.Submit += new EventHandler(OnSubmit);
			m_pLayout["pRefresh"].Controls.Add(m_pRefresh);

			m_pGroupByItem = new CCheckBox();
			m_pLayout["pGroupByItem"].Controls.Add(m_pGroupByItem);
			m_pGroupByItem.ValueChanged += new EventHandler(OnValueChanged);

			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
			m_pDataGrid.ContextMenuStrip = m_pMenu;
			m_pDataGrid.MultiSelect = true;
			m_pDataGrid.m_bSummary = true;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			//columns grid
			CDataGridViewTextBoxColumn pComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(Int32), null);
			// Hidden key columns: PrintDocument reads iComputer and iSequence from the current row
			// to open the document.
			pComputer.Visible = false;
			pComputer.Frozen = true;
			m_pDataGrid.Columns.Add(pComputer);
			CDataGridViewTextBoxColumn pSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(Int32), null);
			pSequence.Visible = false;
			pSequence.Frozen = true;
			m_pDataGrid.Columns.Add(pSequence);
			CDataGridViewTextBoxColumn pItemUnique = new CDataGridViewTextBoxColumn("iItem", "iItem", typeof(Int32), null);
			pItemUnique.Visible = false;
			pItemUnique.Frozen = true;
			m_pDataGrid.Columns.Add(pItemUnique);

			CDataGridViewTextBoxColumn pDocument;
			pDocument = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageErrors" + "_" + "DOCUMENT", "Dokument"), typeof(String), null);
			pDocument.m_bMarked	= true;
			pDocument.Width		= 100;
			pDocument.Frozen	= true;
			pDocument.m_bSortable = true;
			m_pDataGrid.Columns.Add(pDocument);
			CDataGridViewTextBoxColumn pDateTime = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageErrors" + "_" + "DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy HH:mm:ss");
			pDateTime.Width = 120;
			pDateTime.m_bSortable = true;
			m_pDataGrid.Columns.Add(pDateTime);
			CDataGridViewTextBoxColumn pCompany;
			// Typed as String because Print fills it with the company title from Title, not the
			// raw id; the office column below works the same way.
			pCompany = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageErrors" + "_" + "4E0497BE", "Podjetje"), typeof(String), null);
			pCompany.Width = 120;
			m_pDataGrid.Columns.Add(pCompany);
			CDataGridViewTextBoxColumn pOffice;
			pOffice = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageErrors" + "_" + "4E0497C1", "Poslovalnica"), typeof(String), null);
			pOffice.Width = 120;
			m_pDataGrid.Columns.Add(pOffice);
			CDataGridViewTextBoxColumn pType = new CDataGridViewTextBoxColumn("iType", CTranslator.Translate("PageErrors" + "_" + "4BBF242D", "Tip dok."), typeof(int), null);
			pType.Width = 80;
			pType.m_bSortable = true;
			m_pDataGrid.Columns.Add(pType);
			// Maps the numeric iType of a row to the label the column shows; a type with no entry
			// here has no label in this table.
			pType.m_pTranslates = new Hashtable();
			pType.m_pTranslates[6] = "Avans";
			pType.m_pTranslates[3] = "Dobavnica";
			pType.m_pTranslates[13] = "Fakt. dobav.";
			pType.m_pTranslates[14] = "Inventura";
			pType.m_pTranslates[19] = "Komis. dobav.";
			pType.m_pTranslates[9] = "Nivelacija";
			pType.m_pTranslates[15] = "Odpis";
			pType.m_pTranslates[20] = "Lastna por.";
			pType.m_pTranslates[35] = "Poraba materiala";
			pType.m_pTranslates[21] = "Vračilo dobav.";
			pType.m_pTranslates[12] = "Proizvod";
			pType.m_pTranslates[29] = "Zamenjava artiklov";
			pType.m_pTranslates[5] = "Predračun";
			pType.m_pTranslates[10] = "Premik";
			pType.m_pTranslates[2] = "Prevzem";
			pType.m_pTranslates[1] = "Račun";
			pType.m_pTranslates[16] = "Blag. dnev.";
			pType.m_pTranslates[8] = "Spr. cen";
			pType.m_pTranslates[36] = "Spr. DDV";
			pType.m_pTranslates[17] = "Vnos TDr";
			pType.m_pTranslates[18] = "Vnos TSt";
			pType.m_pTranslates[7] = "Zaključek";
			CDataGridViewTextBoxColumn pItemCipher = new CDataGridViewTextBoxColumn("sItemCipher", CTranslator.Translate("PageErrors" + "_" + "4BBF2432", "Šifra artikla"), typeof(String), null);
			pItemCipher.Width = 80;
			pItemCipher.m_bSortable = true;
			m_pDataGrid.Columns.Add(pItemCipher);
			CDataGridViewTextBoxColumn pItemTitle = new CDataGridViewTextBoxColumn("sItemTitle", CTranslator.Translate("PageErrors" + "_" + "4BBF2436", "Naziv artikla"), typeof(String), null);
			pItemTitle.Width = 160;
			pItemTitle.m_bSortable = true;
			m_pDataGrid.Columns.Add(pItemTitle);
			CDataGridViewTextBoxColumn pItemGroup = new CDataGridViewTextBoxColumn("sItemGroup", CTranslator.Translate("PageErrors" + "_" + "55E44FD4", "Skupina"), typeof(String), null);
			pItemGroup.Width = 120;
			pItemGroup.m_bSortable = true;
			m_pDataGrid.Columns.Add(pItemGroup);
			CDataGridViewTextBoxColumn pItemAmount = new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("PageErrors" + "_" + "4DC3EDE1", @"Količina"), typeof(decimal), "N4");
			pItemAmount.Width = 80;
			// Summed in the grid's summary row, which the grid's m_bSummary set above turns on.
			pItemAmount.m_bSummary = true;
			pItemAmount.m_bSortable = true;
			m_pDataGrid.Columns.Add(pItemAmount);
			CDataGridViewTextBoxColumn pDescription = new CDataGridViewTextBoxColumn("sErrorMessage", CTranslator.Translate("PageErrors" + "_" + "4BBF2438", "Napaka"), typeof(String), null);
			pDescription.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			pDescription.m_bSortable = true;
			m_pDataGrid.Columns.Add(pDescription);

			m_pFromDate = new CDateTimePicker();
			m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
			// Starts the period at midnight on the first day of the current month.
			m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1,0,0,0);
			// Handlers on both pickers are attached after the initial Value is set, so setting
			// these defaults does not start a listing.
			m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);

			m_pToDate = new CDateTimePicker();
			m_pLayout["pToDate"].Controls.Add(m_pToDate);
			// DaysInMonth picks the last day, so in a 30-day month the period ends on the 30th at
			// 23:59:59, and February gets 28 or 29 as the year requires.
			m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month),23,59,59);
			m_pToDate.ValueChanged += new EventHandler(OnValueChanged);

			//shortcuts
			CPanel pShortcuts = new CPanel();
			pShortcuts.Initialize(@"<table>" +
				@"<tr height=""*"">" +
					@"<td width=""*"" id=""pShortcuts""></td>" +
				@"</tr>" +
			@"</table>");
		}
		catch (Exception e)
		{
			// Joins the exception's own trace with the current call stack, then logs, writes,
			// mails and shows it; every catch block in this class does the same, and none
			// rethrows.
			sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/**
	 * Releases the resources of this page.
	 */
	private void CPageErrors_Destructor()
	{
	}
	/**
	 * It brings back the instance of this page.
	 */
	public static CPageErrors Instance
	{
		get
		{
			string sMessage;
			try
			{
				// Lazily creates the page on first access; the constructor assigns m_pInstance
				// itself, and the assignment here stores the same object.
				if (m_pInstance == null)
					m_pInstance = new CPageErrors();
			}
			catch (Exception e)
			{
				sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}

			return m_pInstance;
		}
	}
	/**
	 * This method initiate the page.
	 */	
	public override void InitializePage()
	{
		string sMessage;
		try
		{
			// Muting the lists while they are refilled keeps each Items.Clear and SelectedIndex
			// change from firing OnValueChanged, which would refill dependent lists and fetch
			// documents once per change.
			m_pCompany.m_bEventsDisabled	= true;
			m_pOffice.m_bEventsDisabled		= true;
			m_pStorage.m_bEventsDisabled	= true;
			m_pFromDate.m_bEventsDisabled	= true;
			m_pToDate.m_bEventsDisabled		= true;
			m_pGroup.m_bEventsDisabled		= true;

			// Order matters: offices are read for m_pCompany.m_pValue and storages for
			// m_pOffice.m_pValue, so each list must be filled before the one below it.
			InitializeCompanies();
			InitializeOffices();
			InitializeStorages();
			InitializeGroups();

			m_pCompany.m_bEventsDisabled	= false;
			m_pOffice.m_bEventsDisabled		= false;
			m_pStorage.m_bEventsDisabled	= false;
			m_pFromDate.m_bEventsDisabled	= false;
			m_pToDate.m_bEventsDisabled		= false;
			m_pGroup.m_bEventsDisabled		= false;

			// Runs after the events are back on, so it produces exactly one listing for the
			// restored filters.
			InitializeScreen();
		}
		catch (Exception e)
		{
			sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/**
	 * Initializes the buttons of this tab.
	 */
	public override void InitializeButtons()
	{
		string sMessage;
		try
		{
			base.InitializeButtons();
		}
		catch (Exception e)
		{
			sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	public void InitializeItem()
	{
		string sMessage;
		try
		{
			// Clearing the box with events muted keeps OnValueChanged from treating this as the
			// user emptying it, which would drop m_iItem.
			m_pItemSearch.m_bEventsDisabled = true;
			m_pItemSearch.m_pValue = null;
			m_pItemSearch.m_bEventsDisabled = false;
			if (m_iItem != null)
			{
				CCommunicationDocument pSql = new CCommunicationDocument();
				// Asks GetItems for the one article m_iItem; the reply's Item element gives the
				// title shown in the article box.
				pSql["Packet"].AppendChild(pSql.CreateElement("GetItems"));
				pSql["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
				pSql["Packet"]["GetItems"].SetAttribute("bEmptyRegions", CXml.ObjToXml(true));
				pSql["Packet"]["GetItems"].SetAttribute("bEmptyLanguages", CXml.ObjToXml(true));
				pSql["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(m_iItem));

				CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pSql, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// A null reply or a reply without an Item element throws here into the catch,
				// which then skips the reset and the listing below.
				XmlElement pXItem = pResult["Packet"]["Item"];

				m_pItemSearch.m_bEventsDisabled = true;
				m_pItemSearch.m_pValue = CXml.XmlToObj(typeof(String), pXItem.Attributes["sTitle"].Value) as String;
				m_pItemSearch.m_bEventsDisabled = false;
			}

			// A fresh document has an empty Packet, so the Print call below fetches again even
			// though bFetchData is false.
			m_pRDocuments = new CCommunicationDocument();

			Print(PrintType.DataGrid, false);
		}
		catch (Exception e)
		{
			sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/**
	 * Fills the companies list (GetCompanies); the first entry stands for every company.
	 */
	public void InitializeCompanies()
	{
		string sMessage;
		try
		{
			// The chosen company is kept across the refill; index 0 selects the all-companies
			// entry whose value is null, and the previous value is then put back if there was one.
			object pPrevious = m_pCompany.m_pValue;
			m_pCompany.Items.Clear();
			// A null value means no company filter; Print and GetOffices get that null as the
			// filter.
			m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageErrors" + "_" + "ALLCOMPANIES", "Vsa podjetja")));
			foreach (XmlElement pCompany in Get("GetCompanies", "Company", null, null))
				m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(String), pCompany.GetAttribute("sTitle")) as String));
			m_pCompany.SelectedIndex = 0;
			if (pPrevious != null)
				m_pCompany.m_pValue = pPrevious;
		}
		catch (Exception e)
		{
			sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/**
	 * Fills the offices list with the offices of the chosen company (GetOffices).
	 */
	public void InitializeOffices()
	{
		string sMessage;
		try
		{
			object pPrevious = m_pOffice.m_pValue;
			// The caller's mute state is saved and put back, so a call from InitializePage stays
			// muted while a call from OnValueChanged does not re-enter the handler.
			bool bEventsDisabled = m_pOffice.m_bEventsDisabled;
			m_pOffice.m_bEventsDisabled = true;
			m_pOffice.Items.Clear();
			m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageErrors" + "_" + "ALLOFFICES", "Vse poslovalnice")));
			// Offices are requested for the current company value, so with the all-companies entry
			// the request carries a null iCompany.
			foreach (XmlElement pOffice in Get("GetOffices", "Office", "iCompany", m_pCompany.m_pValue))
				m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice")), CXml.XmlToObj(typeof(String), pOffice.GetAttribute("sTitle")) as String));
			m_pOffice.SelectedIndex = 0;
			if (pPrevious != null)
				m_pOffice.m_pValue = pPrevious;
			m_pOffice.m_bEventsDisabled = bEventsDisabled;
		}
		catch (Exception e)
		{
			sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/**
	 * Fills the storages list with the storages of the chosen office (GetStorages, kept in
	 * m_pRStorages).
	 */
	public void InitializeStorages()
	{
		string sMessage;
		try
		{
			object pPrevious = m_pStorage.m_pValue;
			bool bEventsDisabled = m_pStorage.m_bEventsDisabled;
			m_pStorage.m_bEventsDisabled = true;
			m_pStorage.Items.Clear();
			m_pStorage.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageErrors" + "_" + "ALLSTORAGES", "Vsa skladišča")));
			// Replaced on every refill, so it only holds the storages of the current office.
			m_pRStorages = new CCommunicationDocument();
			foreach (XmlElement pStorage in Get("GetStorages", "Storage", "iOffice", m_pOffice.m_pValue))
			{
				// ImportNode copies the element into m_pRStorages, since a node can only be
				// appended to the document that owns it.
				m_pRStorages["Packet"].AppendChild(m_pRStorages.ImportNode(pStorage, true));
				m_pStorage.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iStorage")), CXml.XmlToObj(typeof(String), pStorage.GetAttribute("sTitle")) as String));
			}
			m_pStorage.SelectedIndex = 0;
			if (pPrevious != null)
				m_pStorage.m_pValue = pPrevious;
			m_pStorage.m_bEventsDisabled = bEventsDisabled;
		}
		catch (Exception e)
		{
			sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/**
	 * Fills the groups (GetGroups) into m_pGroups and the group list.
	 */
	public void InitializeGroups()
	{
		string sMessage;
		try
		{
			object pPrevious = m_pGroup.m_pValue;
			// Rebuilt on every refill; Print looks up group titles here by id.
			m_pGroups = new Hashtable();
			m_pGroup.Items.Clear();
			m_pGroup.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageErrors" + "_" + "ALLGROUPS", "Vse skupine")));
			foreach (XmlElement pGroup in Get("GetGroups", "Group", null, null))
			{
				object iGroup = CXml.XmlToObj(typeof(int), pGroup.GetAttribute("iGroup"));
				// Groups whose iGroup does not parse to a value are left out of both the table and
				// the list.
				if (iGroup == null)
					continue;
				// A repeated iGroup overwrites the table entry but still adds a second list entry.
				m_pGroups[iGroup] = pGroup;
				m_pGroup.Items.Add(new CComboBoxItem(iGroup, CXml.XmlToObj(typeof(String), pGroup.GetAttribute("sTitle")) as String));
			}
			m_pGroup.SelectedIndex = 0;
			if (pPrevious != null)
				m_pGroup.m_pValue = pPrevious;
		}
		catch (Exception e)
		{
			sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/**
	 * Shows the chosen article and the errors of the chosen period.
	 */
	public void InitializeScreen()
	{
		string sMessage;
		try
		{
			InitializeItem();
		}
		catch (Exception e)
		{
			sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/**
	 * The sElement rows a one-command request sCommand answers, filtered by sAttribute = pValue when
	 * given; none when the request failed (Send has reported it).
	 */
	private System.Collections.Generic.List<XmlElement> Get(string sCommand, string sElement, string sAttribute, object pValue)
	{
		System.Collections.Generic.List<XmlElement> aRows = new System.Collections.Generic.List<XmlElement>();
		CCommunicationDocument pSql = new CCommunicationDocument();
		// Builds a packet with one element named after the command, carrying at most one filter
		// attribute.
		pSql["Packet"].AppendChild(pSql.CreateElement(sCommand));
		if (sAttribute != null)
			pSql["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
		CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pSql, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
		// A null reply yields an empty list, so the fill loops in the callers simply add nothing
		// after their all-entries item.
		if (pResult == null)
			return aRows;
		// Only direct children of Packet with the requested name are taken; other nodes in the
		// reply are ignored.
		foreach (XmlNode pNode in pResult["Packet"].ChildNodes)
			if (pNode is XmlElement && pNode.Name == sElement)
				aRows.Add((XmlElement)pNode);
		return aRows;
	}
	/**
	 * Lists the document items that carry an error (sErrorMessage) in the documents of the chosen
	 * company, office, storage and period (GetDocuments, kept in m_pRDocuments), for the chosen
	 * article and group only when one is chosen. With "Združi enake artikle" the same error of the
	 * same article is one row with the amounts summed. The documents are fetched when bFetchData
	 * is set or none are kept.
	 */
	public void Print(PrintType pPrintType, bool bFetchData)
	{
		string sMessage;
		try
		{
			// A fetch happens when asked, when nothing is kept, or when the kept reply has no
			// rows; otherwise the rows are rebuilt from m_pRDocuments alone.
			if (bFetchData || m_pRDocuments == null || m_pRDocuments["Packet"].ChildNodes.Count == 0)
			{
				CCommunicationDocument pSql = new CCommunicationDocument();
				pSql["Packet"].AppendChild(pSql.CreateElement("GetDocuments"));
				pSql["Packet"]["GetDocuments"].SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
				pSql["Packet"]["GetDocuments"].SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
				pSql["Packet"]["GetDocuments"].SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
				// The period is sent as the pickers' full date and time values, so the defaults
				// cover the whole current month to the last second.
				pSql["Packet"]["GetDocuments"].SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value));
				pSql["Packet"]["GetDocuments"].SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value));
				CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pSql, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// A null reply is replaced by an empty document, so the loop below always has a
				// Packet to walk and the next Print fetches again.
				m_pRDocuments = (pResult != null) ? pResult : new CCommunicationDocument();
			}

			// Only the DataGrid type renders; the other types stop after the fetch.
			if (pPrintType != PrintType.DataGrid)
				return;

			m_pDataGrid.Rows.Clear();
			// rows of merged articles, by article and error
			Hashtable pMerged = new Hashtable();
			foreach (XmlNode pNode in m_pRDocuments["Packet"].ChildNodes)
			{
				XmlElement pDocument = pNode as XmlElement;
				if (pDocument == null || pDocument.Name != "Document")
					continue;
				object iCompany = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iCompany"));
				object iOffice = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iOffice"));
				foreach (XmlNode pItemNode in pDocument.ChildNodes)
				{
					XmlElement pItem = pItemNode as XmlElement;
					// Items with an empty or missing sErrorMessage are not errors and are skipped.
					if (pItem == null || pItem.Name != "Item" || pItem.GetAttribute("sErrorMessage") == "")
						continue;
					object iItem = CXml.XmlToObj(typeof(int), pItem.GetAttribute("iItem"));
					// With no article chosen every article passes; otherwise only items whose
					// parsed id equals m_iItem remain.
					if (m_iItem != null && !m_iItem.Equals(iItem))
						continue;
					object iGroup = CXml.XmlToObj(typeof(int), pItem.GetAttribute("iGroup"));
					// The group filter compares the selected group value with the item's iGroup,
					// so items with no group pass only when no group is chosen.
					if (m_pGroup.m_pValue != null && !m_pGroup.m_pValue.Equals(iGroup))
						continue;
					string sErrorMessage = CXml.XmlToObj(typeof(String), pItem.GetAttribute("sErrorMessage")) as String;
					object iAmount = CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iAmount"));

					// For article 42 with error text E the key is "42", a newline, then E; the
					// same error text on another article gives a different key.
					string sKey = Convert.ToString(iItem) + "\n" + sErrorMessage;
					// With merging on, a repeat of an article and error adds its amount to the
					// first row found, e.g. amounts 2.5 and 1.5 give one row of 4.0000; a missing
					// amount counts as 0, and the row keeps the first document's number and date.
					if (m_pGroupByItem.Checked && pMerged[sKey] != null)
					{
						DataGridViewRow pRow = pMerged[sKey] as DataGridViewRow;
						pRow.Cells["iAmount"].Value = (pRow.Cells["iAmount"].Value == null ? 0m : (decimal)pRow.Cells["iAmount"].Value) + (iAmount == null ? 0m : (decimal)iAmount);
						continue;
					}
					// Values go in by position, so this array must keep the column order set up in
					// the constructor.
					int iRow = m_pDataGrid.Rows.Add(new object[] {
						CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer")),
						CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence")),
						iItem,
						CXml.XmlToObj(typeof(String), pDocument.GetAttribute("sDocument")),
						CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")),
						Title(m_pCompany, iCompany),
						Title(m_pOffice, iOffice),
						CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iType")),
						CXml.XmlToObj(typeof(String), pItem.GetAttribute("sCipher")),
						CXml.XmlToObj(typeof(String), pItem.GetAttribute("sTitle")),
						(iGroup != null && m_pGroups[iGroup] != null) ? CXml.XmlToObj(typeof(String), (m_pGroups[iGroup] as XmlElement).GetAttribute("sTitle")) : null,
						iAmount,
						sErrorMessage
					});
					if (m_pGroupByItem.Checked)
						pMerged[sKey] = m_pDataGrid.Rows[iRow];
				}
			}
		}
		catch (Exception e)
		{
			sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/**
	 * The title a filter list shows for iValue; the value itself when the list doesn't have it.
	 */
	private static string Title(CComboBox pList, object iValue)
	{
		// A null id gives a null title, which leaves the company or office cell empty.
		if (iValue == null)
			return null;
		// Linear search over the filter list; entries that are not CComboBoxItem are skipped.
		foreach (object pEntry in pList.Items)
		{
			CComboBoxItem pItem = pEntry as CComboBoxItem;
			if (pItem != null && iValue.Equals(pItem.m_pValue))
				return pItem.ToString();
		}
		// Falls back to the id as text, e.g. company 7 missing from the list shows "7".
		return Convert.ToString(iValue);
	}
	/**
	 * Shows the document of the current row in the print preview.
	 */
	public void PrintDocument()
	{
		string sMessage;
		try
		{
			// Both hidden key cells must hold values; with no current row or a missing key nothing
			// opens.
			if (m_pDataGrid.CurrentRow == null || m_pDataGrid.CurrentRow.Cells["iComputer"].Value == null || m_pDataGrid.CurrentRow.Cells["iSequence"].Value == null)
				return;
			// The cells are cast straight to int, so they must hold boxed Int32 values, as Print
			// writes them.
			CDocument.PrintDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value, null);
		}
		catch (Exception e)
		{
			sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/**
	 * Chooses the article in CWndItems, searched by the text of the article box.
	 */
	public void SelectItem()
	{
		string sMessage;
		try
		{
			CWndItems pItems = CWndItems.Instance;
			// Pre-fills the picker's search box with the article text while its events are muted,
			// so filling it does not trigger the picker's own handlers.
			pItems.m_pInput.m_bEventsDisabled = true;
			pItems.m_pInput.m_pValue = m_pItemSearch.m_pValue;
			pItems.m_pInput.m_bEventsDisabled = false;
			// Nothing changes unless the dialog ends with OK and a row is current.
			if (pItems.ShowDialog() != DialogResult.OK || pItems.m_pDataGrid.CurrentRow == null)
				return;
			// The "as" cast leaves m_iItem null when the cell holds no value, which removes the
			// article filter.
			m_iItem = pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value as ValueType;
			// Shows the chosen article's title and lists again; InitializeItem empties
			// m_pRDocuments, so this fetches from the server.
			InitializeItem();
		}
		catch (Exception e)
		{
			sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/**
	 * Enter in the article box chooses the article (CWndItems).
	 */
	public void OnKeyDown(Object sender, KeyEventArgs e)
	{
		string sMessage;
		try
		{
			// Keys handled elsewhere, keys arriving while this page is not the selected one, and
			// keys when the page has no parent are all ignored, since the handler receives keys
			// for the whole window manager.
			if (e.Handled || m_pParent == null || m_pParent.SelectedPage != this)
				return;
			if (e.KeyCode == Keys.Return && m_pItemSearch.Focused)
			{
				// Marked handled so later handlers of the same key do not act on it again.
				e.Handled = true;
				SelectItem();
			}
		}
		catch (Exception ex)
		{
			sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/**
	 * A filter change refills the lists below it and lists the errors again; an emptied article
	 * box drops the article.
	 */
	public void OnValueChanged(Object sender, EventArgs e)
	{
		string sMessage;
		try
		{
			if (sender == m_pItemSearch)
			{
				// Typing text does nothing here; only an emptied box drops the article and fetches
				// again, while choosing an article goes through Enter and SelectItem.
				if (m_pItemSearch.m_pValue == null || m_pItemSearch.m_pValue.Equals(""))
				{
					m_iItem = null;
					Print(PrintType.DataGrid, true);
				}
				return;
			}
			// A company change refills offices and then storages; an office change refills
			// storages only. Both refills save and put back their mute state, so they do not fire
			// this handler again.
			if (sender == m_pCompany)
			{
				InitializeOffices();
				InitializeStorages();
			}
			if (sender == m_pOffice)
				InitializeStorages();
			// The group list and the merge checkbox only change how kept documents are shown, so
			// they re-render without a request; every other filter fetches again.
			Print(PrintType.DataGrid, sender != m_pGroupByItem && sender != m_pGroup);
		}
		catch (Exception ex)
		{
			sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

//EVENTS
	/**
	 * This method is triggered when a button of the form is being clicked.
	 */
	public override void OnSubmit(Object sender, EventArgs e)
	{
		string sMessage;
		try
		{
			// Submit events are ignored when this page is not the one shown, or when it has no
			// parent.
			if ((m_pParent == null) || (m_pParent.SelectedPage != this))
				return;

			if (sender == m_pRefresh)
			{
				// Refresh always fetches from the server, even when the filters are unchanged.
				Print(PrintType.DataGrid, true);
			}

			// Every sender, including the refresh button and the menu items, is then passed to the
			// base page's handling.
			base.OnSubmit(sender, e);
		}
		catch (Exception ex)
		{
			sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/**
	 * This method is triggered when a control is double clicked.
	 * 
	 * @param		sender	- control
	 * @param		e		- event
	 */
	public void OnDoubleClick(Object sender, EventArgs e)
	{
		string sMessage;
		try
		{
			// Only a double click on the grid opens the current row's document.
			if (sender == m_pDataGrid)
			{
				PrintDocument();
			}
		}
		catch (Exception ex)
		{
			sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	public void OnPageRemoved(Object sender, EventArgs e)
	{
		string sMessage;
		try
		{
			// Drops the kept documents and rows when the page is removed, so the next listing
			// after it is shown again fetches fresh data.
			m_pRDocuments = new CCommunicationDocument();
			m_pDataGrid.Rows.Clear();
		}
		catch (Exception ex)
		{
			sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/**
	 * This method cleans the memory used by component.
	 *
	 * @param		bDisposing - true if disposing
	 */
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
	{
		// On explicit disposal the page's own cleanup runs first, and base.Dispose(true) still
		// runs through finally if that cleanup throws.
		if (bDisposing)
		{
			try
			{
				CPageErrors_Destructor();
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			// During finalization only the base runs, with false.
			base.Dispose(false);
		}
	}
}
