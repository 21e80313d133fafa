/*
 * Shows the stock card of one item: the document lines the server returns for it in the chosen
 * office, optionally one storage, between two dates, with a running stock that starts from an
 * opening figure. The filter controls feed a GetItemsCard request in Print(PrintType, bool), and
 * the reply is turned either into grid rows or into HTML for the print preview, which calls back
 * through PrintCallBack. The page is a single instance, and InitializePage must fill the company,
 * office and storage lists before a card can be read. The storage reply kept in m_pRStorages
 * supplies the storage titles shown on each row. Context-menu actions send UpdateItemsCard for the
 * selected lines and then read the card again, so the grid shows the server's state after an edit.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;

internal partial class CPageItemsCards : CPage
{
	/// <summary>
	/// The single page object. The constructor sets it at its start, and Instance creates the page
	/// on first use when it is still null.
	/// </summary>
	public static CPageItemsCards m_pInstance;

	/// <summary>
	/// Table-like layout parsed from markup in the constructor. Its cells are reached by id, as
	/// m_pLayout["pDataGrid"], and the filter controls, buttons and grid are placed into those
	/// cells.
	/// </summary>
	public CPanel m_pLayout;

	/// <summary>
	/// Read-only grid of card rows. It holds one row per document line, and hidden id columns carry
	/// the keys that the edit actions and PrintDocument need.
	/// </summary>
	public CDataGridView m_pDataGrid;

	/// <summary>
	/// Id of the item whose card is shown, boxed; null means no item is chosen. OnValueChanged sets
	/// it from the item picker, and it goes into GetItems, GetItemsCard, GetArchive and every
	/// UpdateItemsCard request.
	/// </summary>
	public ValueType m_iItem;

	/// <summary>
	/// Title of the chosen item as returned by GetItems. InitializeItem sets it, and the HTML card
	/// header prints it after the cipher.
	/// </summary>
	public string m_sItemTitle;

	/// <summary>
	/// Cipher of the chosen item. The HTML header prints it before the title and trims the joined
	/// text, so a missing cipher leaves no leading space.
	/// </summary>
	public string m_sItemCipher;

	/// <summary>
	/// Search box for the item. Typing text opens the item picker, and emptying the box clears the
	/// item (see OnValueChanged).
	/// </summary>
	public CTextBox m_pItemSearch;

	/// <summary>
	/// Company filter. A change reloads the offices and then the storages.
	/// </summary>
	public CComboBox m_pCompany;

	/// <summary>
	/// Office filter. It is required for reading a card, and a change reloads the storage list.
	/// </summary>
	public CComboBox m_pOffice;

	/// <summary>
	/// Storage filter. Its first entry has a null value, so the request is not limited to one
	/// storage.
	/// </summary>
	public CComboBox m_pStorage;

	public CTextBox m_pPartner;

	/// <summary>
	/// Start of the period. Print keeps only its date and sends midnight as the time.
	/// </summary>
	public CDateTimePicker m_pFromDate;

	/// <summary>
	/// End of the period. Print keeps only its date and sends 23:59:59 as the time.
	/// </summary>
	public CDateTimePicker m_pToDate;

	/// <summary>
	/// Last GetCompanies reply. It is kept but read only while the company list is filled.
	/// </summary>
	public CCommunicationDocument m_pRCompanies;

	/// <summary>
	/// Last GetOffices reply. It is null when no company is chosen.
	/// </summary>
	public CCommunicationDocument m_pROffices;

	/// <summary>
	/// Storages of the current office. The renderer searches it for each row's storage title, so it
	/// is never left null by InitializeStorages.
	/// </summary>
	public CCommunicationDocument m_pRStorages;

	/// <summary>
	/// Grid context menu. Its entries are found by Name in OnSubmit and InitializePage.
	/// </summary>
	public ContextMenuStrip m_pMenu;

	public CButton m_pRefresh;

	public Hashtable m_pDataGridRows;

	public ArrayList m_aColoredRows;

	/// <summary>
	/// Button that dumps the item's archive to a text file. Its container row starts hidden.
	/// </summary>
	public CButton m_pGetArchive;

	/// <summary>
	/// Builds the whole page once: the layout, the context menu, the buttons, the grid columns, the
	/// filter controls and the default period.
	/// </summary>
	public CPageItemsCards()
	{
		bool flag = false;
		try
		{
			// A second construction builds nothing, so the page that Instance hands out stays the
			// only one with controls.
			if (CPageItemsCards.m_pInstance != null)
			{
				flag = true;
			}
			else
			{
				CPageItemsCards.m_pInstance = this;
				base.BackColor = Color.White;
				base.Text = CTranslator.Translate(string.Concat("PageItemsCards", "_", "516CF54C"), "Kartice art.");
				// The key handler hangs on the shared main window, not on this page, so OnKeyDown
				// itself checks that this page is the selected one.
				CWndManager.Instance.KeyDown += this.OnKeyDown;
				// Created before any storage list is loaded, so the renderer always finds a
				// document to search for storage titles.
				this.m_pRStorages = new CCommunicationDocument();
				this.m_pLayout = new CPanel();
				// Each id (pCompany, pOffice, pStorage, pItemSearch, pFromDate, pToDate, pRefresh,
				// pGetArchive, pDataGrid) is a slot filled below through m_pLayout[id].
				// pGetArchiveContainer starts with display none and is switched by InitializePage.
				this.m_pLayout.Initialize(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat(string.Concat("<table><tr height=\"*\"><td width=\"240px\"><table><tr height=\"22px\"><td width=\"*\">", CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "COMPANY"), "Podjetje"))), "</td><td width=\"140px\" id=\"pCompany\"></td></tr><tr height=\"22px\"><td width=\"*\">"), CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "OFFICE"), "Poslovalnica"))), "</td><td width=\"140px\" id=\"pOffice\"></td></tr><tr height=\"22px\" id=\"pStorageContainer\"><td width=\"*\">"), CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "STORAGE"), "Skladišče"))), "</td><td width=\"140px\" id=\"pStorage\"></td></tr><tr height=\"21px\"><td width=\"*\">"), CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "ITEM"), "Artikel"))), "</td><td width=\"140px\" id=\"pItemSearch\"></td></tr><tr height=\"22px\"><td width=\"*\">"), CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "DATEFROM"), "Datum od"))), "</td><td width=\"140px\" id=\"pFromDate\"></td></tr><tr height=\"22px\"><td width=\"*\">"), CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "DATETO"), "Datum do"))), "</td><td width=\"140px\" id=\"pToDate\"></td></tr><tr height=\"20px\"><td width=\"75px\" id=\"pRefresh\"></td></tr><tr height=\"*\"></tr><tr height=\"26px\" style=\"display: none\" id=\"pGetArchiveContainer\"><td width=\"120px\" id=\"pGetArchive\"></td></tr></table></td><td width=\"*\" id=\"pDataGrid\" valign=\"top\"></td></tr></table>"));
				base.Controls.Add(this.m_pLayout);
				this.m_pMenu = new ContextMenuStrip();
				// OnOpening cancels the menu when the grid has no current row, so every action
				// below starts with a row to act on.
				this.m_pMenu.Opening += this.OnOpening;
				// The Name of each entry is the key that OnSubmit dispatches on. The three entries
				// whose text ends in " [S]" are the ones InitializePage shows only to service
				// users.
				CToolStripMenuItem cToolStripMenuItem = new CToolStripMenuItem();
				cToolStripMenuItem.Name = "PrintDocument";
				cToolStripMenuItem.Text = CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BCF08F9"), "Predogled dokumenta");
				cToolStripMenuItem.Submit += new MenuEventHandler(this.OnSubmit);
				this.m_pMenu.Items.Add(cToolStripMenuItem);
				CToolStripMenuItem cToolStripMenuItem1 = new CToolStripMenuItem();
				cToolStripMenuItem1.Name = "UpdateStorage";
				cToolStripMenuItem1.Text = CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BCF059E"), "Spremeni skladišče");
				cToolStripMenuItem1.Submit += new MenuEventHandler(this.OnSubmit);
				this.m_pMenu.Items.Add(cToolStripMenuItem1);
				CToolStripMenuItem cToolStripMenuItem2 = new CToolStripMenuItem();
				cToolStripMenuItem2.Name = "UpdateStockOrder";
				cToolStripMenuItem2.Text = string.Concat(CTranslator.Translate(string.Concat("PageItemsCards", "_", "527BA5F4"), "Določi zaporedje črpanja zaloge"), " [S]");
				cToolStripMenuItem2.Submit += new MenuEventHandler(this.OnSubmit);
				this.m_pMenu.Items.Add(cToolStripMenuItem2);
				CToolStripMenuItem cToolStripMenuItem3 = new CToolStripMenuItem();
				cToolStripMenuItem3.Name = "UpdateAsService";
				cToolStripMenuItem3.Text = string.Concat(CTranslator.Translate(string.Concat("PageItemsCards", "_", "537DC4C8"), "Spremeni vrsto artikla na storitev"), " [S]");
				cToolStripMenuItem3.Submit += new MenuEventHandler(this.OnSubmit);
				this.m_pMenu.Items.Add(cToolStripMenuItem3);
				CToolStripMenuItem cToolStripMenuItem4 = new CToolStripMenuItem();
				cToolStripMenuItem4.Name = "UpdateAsMaterial";
				cToolStripMenuItem4.Text = string.Concat(CTranslator.Translate(string.Concat("PageItemsCards", "_", "537DC4E4"), "Spremeni vrsto artikla na material"), " [S]");
				cToolStripMenuItem4.Submit += new MenuEventHandler(this.OnSubmit);
				this.m_pMenu.Items.Add(cToolStripMenuItem4);
				// Both buttons use the EventArgs overload of OnSubmit, which tells them apart by
				// sender.
				this.m_pRefresh = new CButton();
				this.m_pRefresh.Text = CTranslator.Translate(string.Concat("PageItemsCards", "_", "REFRESH"), "Osveži");
				this.m_pRefresh.Submit += new EventHandler(this.OnSubmit);
				this.m_pLayout["pRefresh"].Controls.Add(this.m_pRefresh);
				this.m_pGetArchive = new CButton();
				this.m_pGetArchive.Text = string.Concat(CTranslator.Translate(string.Concat("PageItemsCards", "_", "533AD4B7"), "Arhiv dogodkov artikla"), " [S]");
				this.m_pGetArchive.Submit += new EventHandler(this.OnSubmit);
				this.m_pLayout["pGetArchive"].Controls.Add(this.m_pGetArchive);
				this.m_pDataGrid = new CDataGridView();
				this.m_pDataGrid.AllowUserToAddRows = false;
				this.m_pDataGrid.AllowUserToDeleteRows = false;
				this.m_pDataGrid.AllowUserToResizeRows = false;
				// A double click opens the document of the current row, the same as the
				// PrintDocument menu entry.
				this.m_pDataGrid.DoubleClick += this.OnDoubleClick;
				this.m_pDataGrid.ReadOnly = true;
				// Summary mode on the grid works together with the columns flagged m_bSummary
				// below, which are the amounts that are added up.
				this.m_pDataGrid.m_bSummary = true;
				this.m_pDataGrid.MultiSelect = true;
				this.m_pDataGrid.ContextMenuStrip = this.m_pMenu;
				this.m_pLayout["pDataGrid"].Controls.Add(this.m_pDataGrid);
				// Hidden key columns. iComputer and iSequence identify the document, and
				// iDocumentItem identifies its line; UpdateItemsCard, UpdateStorage and
				// PrintDocument read these cells.
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
				cDataGridViewTextBoxColumn.Visible = false;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn1 = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
				cDataGridViewTextBoxColumn1.Visible = false;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn1);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn2 = new CDataGridViewTextBoxColumn("iDocumentItem", "iDocumentItem", typeof(int), null);
				cDataGridViewTextBoxColumn2.Visible = false;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn2);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn3 = new CDataGridViewTextBoxColumn("iCashier", "iCashier", typeof(int), null);
				cDataGridViewTextBoxColumn3.Visible = false;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn3);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn4 = new CDataGridViewTextBoxColumn("iDocument", "iDocument", typeof(int), null);
				cDataGridViewTextBoxColumn4.Visible = false;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn4);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn5 = new CDataGridViewTextBoxColumn("iYear", "iYear", typeof(int), null);
				cDataGridViewTextBoxColumn5.Visible = false;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn5);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn6 = new CDataGridViewTextBoxColumn("iStatus", "iStatus", typeof(int), null);
				cDataGridViewTextBoxColumn6.Visible = false;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn6);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn7 = new CDataGridViewTextBoxColumn("bService", "bService", typeof(bool), null);
				cDataGridViewTextBoxColumn7.Visible = false;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn7);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn8 = new CDataGridViewTextBoxColumn("iStorage", "iStorage", typeof(int), null);
				cDataGridViewTextBoxColumn8.Visible = false;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn8);
				// Date and time down to seconds; the HTML card prints the same field without
				// seconds.
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn9 = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate(string.Concat("PageItemsCards", "_", "DATE"), "Datum"), typeof(DateTime), "dd.MM.yyyy HH:mm:ss");
				cDataGridViewTextBoxColumn9.Width = 120;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn9);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn10 = new CDataGridViewTextBoxColumn("pModified", string.Concat(CTranslator.Translate(string.Concat("PageItemsCards", "_", "4E1C0B99"), "Datum zadnje spremembe"), " [S]"), typeof(DateTime), "dd.MM.yyyy HH:mm:ss");
				cDataGridViewTextBoxColumn10.Width = 120;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn10);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn11 = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate(string.Concat("PageItemsCards", "_", "DOCUMENT"), "Dokument"), typeof(string), null);
				cDataGridViewTextBoxColumn11.Width = 90;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn11);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn12 = new CDataGridViewTextBoxColumn("iType", "iType", typeof(int), null);
				cDataGridViewTextBoxColumn12.Visible = false;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn12);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn13 = new CDataGridViewTextBoxColumn("sType", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24AA"), "Tip dokumenta"), typeof(int), null);
				cDataGridViewTextBoxColumn13.Width = 100;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn13);
				// Quantity on the document line as sent. It can differ from the stock change in
				// the next column.
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn14 = new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24AD"), "Kol. na dokumentu"), typeof(decimal), "N4");
				cDataGridViewTextBoxColumn14.Width = 70;
				cDataGridViewTextBoxColumn14.m_bSummary = true;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn14);
				// Three-section format: positive, negative and zero. For example 5 shows as
				// "+5.0000", -3 as "-3.0000" and 0 as "0.0000", so the direction of every movement
				// is visible.
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn15 = new CDataGridViewTextBoxColumn("iAmountDiff", CTranslator.Translate(string.Concat("PageItemsCards", "_", "54F6DD9F"), "Sprememba zaloge"), typeof(decimal), "+0.0000;-0.0000;0.0000");
				cDataGridViewTextBoxColumn15.Width = 70;
				cDataGridViewTextBoxColumn15.m_bSummary = true;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn15);
				// The increment and decrement columns split iAmountDiff by sign. They are hidden
				// in the grid but carry summaries, and the HTML card shows the same split.
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn16 = new CDataGridViewTextBoxColumn("iAmountIncrement", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24B0"), "Prevzem"), typeof(decimal), "N4");
				cDataGridViewTextBoxColumn16.Width = 70;
				cDataGridViewTextBoxColumn16.m_bSummary = true;
				cDataGridViewTextBoxColumn16.Visible = false;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn16);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn17 = new CDataGridViewTextBoxColumn("iAmountDecrement", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24B3"), "Prodaja oz. poraba"), typeof(decimal), "N4");
				cDataGridViewTextBoxColumn17.Width = 70;
				cDataGridViewTextBoxColumn17.m_bSummary = true;
				cDataGridViewTextBoxColumn17.Visible = false;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn17);
				// Running stock after this line. It is not summed, since adding running totals
				// would mean nothing.
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn18 = new CDataGridViewTextBoxColumn("iStock", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24DE"), "Zaloga"), typeof(decimal), "N4");
				cDataGridViewTextBoxColumn18.Width = 70;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn18);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn19 = new CDataGridViewTextBoxColumn("sAcceptance", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24BA"), "Prevz. list"), typeof(string), null);
				cDataGridViewTextBoxColumn19.Width = 100;
				cDataGridViewTextBoxColumn19.m_bMultiLine = true;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn19);
				// Kept as a string because the renderer writes an already formatted sl-SI number
				// into it; the column aligns it right to match the numeric columns.
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn20 = new CDataGridViewTextBoxColumn("sInputValueNett", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24B7"), "Nab. cena"), typeof(string), null);
				cDataGridViewTextBoxColumn20.Width = 120;
				cDataGridViewTextBoxColumn20.m_bMultiLine = true;
				cDataGridViewTextBoxColumn20.m_bAlignRight = true;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn20);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn21 = new CDataGridViewTextBoxColumn("iInputTotalNett", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BC61D0D"), "Nab. vred."), typeof(decimal), "N2");
				cDataGridViewTextBoxColumn21.Width = 90;
				cDataGridViewTextBoxColumn21.m_bSummary = true;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn21);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn22 = new CDataGridViewTextBoxColumn("iStockInputTotalNett", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BFBE72A"), "Nab. vred. zal."), typeof(decimal), "N2");
				cDataGridViewTextBoxColumn22.Width = 90;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn22);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn23 = new CDataGridViewTextBoxColumn("sPartner", CTranslator.Translate(string.Concat("PageItemsCards", "_", "534E6E0E"), "Partner"), typeof(string), null);
				cDataGridViewTextBoxColumn23.Width = 160;
				cDataGridViewTextBoxColumn23.m_bMultiLine = true;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn23);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn24 = new CDataGridViewTextBoxColumn("sSupplier", CTranslator.Translate(string.Concat("PageItemsCards", "_", "SUPPLIER"), "Dobavitelj"), typeof(string), null);
				cDataGridViewTextBoxColumn24.Width = 160;
				cDataGridViewTextBoxColumn24.m_bMultiLine = true;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn24);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn25 = new CDataGridViewTextBoxColumn("sError", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4D586316"), "Napake"), typeof(string), null);
				cDataGridViewTextBoxColumn25.Width = 220;
				cDataGridViewTextBoxColumn25.m_bMultiLine = true;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn25);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn26 = new CDataGridViewTextBoxColumn("iOutputTaxPercent", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24CF"), "Izstopni DDV %"), typeof(decimal), "N2");
				cDataGridViewTextBoxColumn26.Width = 70;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn26);
				// At least two and at most eight decimals. For example 1.5 shows as "1.50" and
				// 1.23456 as "1.23456".
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn27 = new CDataGridViewTextBoxColumn("iPreviousValue", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24CE"), "Stara cena"), typeof(decimal), "0.00######");
				cDataGridViewTextBoxColumn27.Width = 70;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn27);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn28 = new CDataGridViewTextBoxColumn("iOriginalValue", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24D0"), "MP cena"), typeof(decimal), "0.00######");
				cDataGridViewTextBoxColumn28.Width = 70;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn28);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn29 = new CDataGridViewTextBoxColumn("iValue", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24D5"), "MP cena s pop."), typeof(decimal), "0.00######");
				cDataGridViewTextBoxColumn29.Width = 70;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn29);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn30 = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24D8"), "Vred."), typeof(decimal), "N2");
				cDataGridViewTextBoxColumn30.Width = 70;
				cDataGridViewTextBoxColumn30.m_bSummary = true;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn30);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn31 = new CDataGridViewTextBoxColumn("iStockTotal", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24E1"), "Vred. zaloge"), typeof(decimal), "N2");
				cDataGridViewTextBoxColumn31.Width = 70;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn31);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn32 = new CDataGridViewTextBoxColumn("sStorage", CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24E4"), "Sklad."), typeof(string), null);
				cDataGridViewTextBoxColumn32.Width = 50;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn32);
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn33 = new CDataGridViewTextBoxColumn("sService", CTranslator.Translate(string.Concat("PageItemsCards", "_", "537DC40C"), "Vrsta artikla"), typeof(string), null);
				cDataGridViewTextBoxColumn33.Width = 50;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn33);
				// Hidden or shown by InitializePage together with the UpdateStockOrder menu entry.
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn34 = new CDataGridViewTextBoxColumn("iUpdateStockOrder", string.Concat(CTranslator.Translate(string.Concat("PageItemsCards", "_", "527BA757"), "Vrstni red črpanja zaloge"), " [S]"), typeof(int), null);
				cDataGridViewTextBoxColumn34.Width = 50;
				this.m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn34);
				// All filters report through OnValueChanged. The handler acts on company, office
				// and item search; storage and dates only take effect on the next read.
				this.m_pCompany = new CComboBox();
				this.m_pLayout["pCompany"].Controls.Add(this.m_pCompany);
				this.m_pCompany.ValueChanged += this.OnValueChanged;
				this.m_pOffice = new CComboBox();
				this.m_pLayout["pOffice"].Controls.Add(this.m_pOffice);
				this.m_pOffice.ValueChanged += this.OnValueChanged;
				this.m_pStorage = new CComboBox();
				this.m_pLayout["pStorage"].Controls.Add(this.m_pStorage);
				this.m_pStorage.ValueChanged += this.OnValueChanged;
				this.m_pItemSearch = new CTextBox(typeof(string));
				this.m_pLayout["pItemSearch"].Controls.Add(this.m_pItemSearch);
				// Selecting all text on entry lets a new search replace the shown title in one go.
				this.m_pItemSearch.m_bSelectAll = true;
				this.m_pItemSearch.ValueChanged += this.OnValueChanged;
				this.m_pFromDate = new CDateTimePicker();
				this.m_pLayout["pFromDate"].Controls.Add(this.m_pFromDate);
				CDateTimePicker mPFromDate = this.m_pFromDate;
				DateTime now = DateTime.Now;
				DateTime now1 = DateTime.Now;
				// Defaults to the first day of the current month at midnight.
				mPFromDate.Value = new DateTime(now1.Year, now.Month, 1, 0, 0, 0);
				this.m_pFromDate.ValueChanged += this.OnValueChanged;
				this.m_pToDate = new CDateTimePicker();
				this.m_pLayout["pToDate"].Controls.Add(this.m_pToDate);
				CDateTimePicker mPToDate = this.m_pToDate;
				now = DateTime.Now;
				now1 = DateTime.Now;
				DateTime now2 = DateTime.Now;
				DateTime now3 = DateTime.Now;
				// Defaults to the last day of the current month at 23:59:59. DaysInMonth supplies
				// 28, 29, 30 or 31, so a 30-day month ends on day 30.
				mPToDate.Value = new DateTime(now3.Year, now2.Month, DateTime.DaysInMonth(now1.Year, now.Month), 23, 59, 59);
				this.m_pToDate.ValueChanged += this.OnValueChanged;
				// Panel with an empty flow panel for shortcut buttons, handed to the base page
				// through m_pShortcutsContainer.
				CPanel cPanel = new CPanel();
				cPanel.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
				this.m_pShortcutsContainer = cPanel;
				FlowLayoutPanel flowLayoutPanel = new FlowLayoutPanel();
				flowLayoutPanel.Dock = DockStyle.Fill;
				cPanel["pShortcuts"].Controls.Add(flowLayoutPanel);
				flag = true;
			}
		}
		catch (Exception exception)
		{
			// The report joins the exception message and its stack trace with the current call
			// stack. It is logged, written, mailed and shown; the same report is built in the
			// other catch blocks of this class, and none of them rethrows.
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			string str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
			flag = true;
		}
		finally
		{
			// flag is set on every path above, including the catch, so Dispose runs only if the
			// constructor is left without reaching one of them.
			if (!flag)
			{
				base.Dispose(true);
			}
		}
	}

	/// <summary>
	/// Holds nothing to free. Dispose calls it before the base class disposes, so page-owned
	/// resources would be released here.
	/// </summary>
	private void ReleaseResources()
	{
		string str;
		try
		{
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message + "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Lazily creates the page on first access. A failure in the constructor is reported, and the
	/// getter then returns whatever m_pInstance holds.
	/// </summary>
	public static CPageItemsCards Instance
	{
		get
		{
			CPageItemsCards cPageItemsCard;
			string str;
			try
			{
				if (CPageItemsCards.m_pInstance == null)
				{
					CPageItemsCards.m_pInstance = new CPageItemsCards();
				}
			}
			catch (Exception exception)
			{
				string[] message = new string[] { exception.Message + "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
				str = string.Concat(message);
				CDebug.Debug(str);
				CDebug.Write(str);
				CDebug.SendMail("Debug report", str);
				CDebug.Show(str, CDebug.Error);
			}
			// The constructor stores itself in m_pInstance before building, so this returns the
			// object even when its construction was cut short.
			cPageItemsCard = CPageItemsCards.m_pInstance;
			return cPageItemsCard;
		}
	}

	/// <summary>
	/// Prepares the page each time it is shown: fills the filter lists, applies the service-user
	/// visibility and clears the grid.
	/// </summary>
	public override void InitializePage()
	{
		string str;
		try
		{
			// Events are muted so that filling one list does not trigger OnValueChanged, which
			// would reload the lists below it again.
			this.m_pCompany.m_bEventsDisabled = true;
			this.m_pOffice.m_bEventsDisabled = true;
			this.m_pStorage.m_bEventsDisabled = true;
			this.m_pFromDate.m_bEventsDisabled = true;
			this.m_pToDate.m_bEventsDisabled = true;
			// The order matters: offices are requested for the selected company and storages for
			// the selected office, so each list needs the one before it.
			this.InitializeCompanies();
			this.InitializeOffices();
			this.InitializeStorages();
			this.m_pCompany.m_bEventsDisabled = false;
			this.m_pOffice.m_bEventsDisabled = false;
			this.m_pStorage.m_bEventsDisabled = false;
			this.m_pFromDate.m_bEventsDisabled = false;
			this.m_pToDate.m_bEventsDisabled = false;
			// Service users see the stock-order column and the three service-only menu entries;
			// for everyone else, and when there is no session, they are hidden.
			if (CManager.m_pSession != null && CManager.m_pSession.m_bServiceUser)
			{
				this.m_pDataGrid.Columns["iUpdateStockOrder"].Visible = true;
				this.m_pMenu.Items["UpdateStockOrder"].Visible = true;
				this.m_pMenu.Items["UpdateAsService"].Visible = true;
				this.m_pMenu.Items["UpdateAsMaterial"].Visible = true;
			}
			else
			{
				this.m_pDataGrid.Columns["iUpdateStockOrder"].Visible = false;
				this.m_pMenu.Items["UpdateStockOrder"].Visible = false;
				this.m_pMenu.Items["UpdateAsService"].Visible = false;
				this.m_pMenu.Items["UpdateAsMaterial"].Visible = false;
			}
			// The archive button's container row is switched the same way.
			if (CManager.m_pSession != null && CManager.m_pSession.m_bServiceUser)
			{
				this.m_pLayout["pGetArchiveContainer"].m_bVisible = true;
			}
			else
			{
				this.m_pLayout["pGetArchiveContainer"].m_bVisible = false;
			}
			// bFetchData false renders an empty document, which clears the grid; a card is read
			// only on Refresh, F5 or Print.
			this.Print(CPageItemsCards.PrintType.DataGrid, false);
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Shows the toolbar Print button for this page after the base page has set up its buttons.
	/// OnSubmit maps that button to a printed card.
	/// </summary>
	public override void InitializeButtons()
	{
		string str;
		try
		{
			base.InitializeButtons();
			CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Loads the title and cipher of m_iItem into the search box and the header fields, then clears
	/// the grid so no card of another item stays on show.
	/// </summary>
	public void InitializeItem()
	{
		CCommunicationDocument cCommunicationDocument;
		string str;
		try
		{
			// Cleared with events off, because setting the box raises ValueChanged and
			// OnValueChanged would call this method again.
			this.m_pItemSearch.m_bEventsDisabled = true;
			this.m_pItemSearch.m_pValue = null;
			this.m_pItemSearch.m_bEventsDisabled = false;
			this.m_sItemTitle = null;
			this.m_sItemCipher = null;
			// With no item the box and header fields stay empty and no request is sent.
			if (this.m_iItem != null)
			{
				cCommunicationDocument = new CCommunicationDocument();
				// GetItems is filtered by iItem, in the region and language of the client.
				cCommunicationDocument["Packet"].AppendChild(cCommunicationDocument.CreateElement("GetItems"));
				cCommunicationDocument["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
				cCommunicationDocument["Packet"]["GetItems"].SetAttribute("bEmptyRegions", CXml.ObjToXml(true));
				cCommunicationDocument["Packet"]["GetItems"].SetAttribute("bEmptyLanguages", CXml.ObjToXml(true));
				cCommunicationDocument["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
				cCommunicationDocument["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(this.m_iItem));
				CCommunicationDocument cCommunicationDocument1 = CManager.Send(CManager.m_pSession, cCommunicationDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// The first Item element of the reply is used. When the item is not found, title
				// and cipher stay null and the box is left empty.
				XmlElement item = cCommunicationDocument1["Packet"]["Item"];
				string str1 = null;
				string str2 = null;
				if (item != null)
				{
					str1 = CXml.XmlToObj(typeof(string), item.Attributes["sTitle"].Value) as string;
					str2 = CXml.XmlToObj(typeof(string), item.Attributes["sCipher"].Value) as string;
				}
				// Events are off again while the title is written back, for the same re-entry
				// reason as above.
				this.m_pItemSearch.m_bEventsDisabled = true;
				this.m_pItemSearch.m_pValue = str1;
				this.m_pItemSearch.m_bEventsDisabled = false;
				this.m_sItemTitle = str1;
				this.m_sItemCipher = str2;
			}
			// Clears the grid, since a card is only read on explicit request.
			this.Print(CPageItemsCards.PrintType.DataGrid, false);
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Asks the server for the item's event archive over the chosen period, saves the reply to a
	/// new file under the application's data/temp folder and opens it in Notepad.
	/// </summary>
	public void GetArchive()
	{
		CCommunicationDocument cCommunicationDocument;
		string str;
		try
		{
			// No item means no request, only a message.
			if (this.m_iItem == null)
			{
				CDebug.Show(CTranslator.Translate(string.Concat("PageItemsCards", "_", "4D70D281"), "Artikel ni izbran."), CDebug.Error);
			}
			else
			{
				// The progress window is hidden after saving, and also in the catch, so a failed
				// request does not leave it open.
				CWndProgress.Show(1000);
				cCommunicationDocument = new CCommunicationDocument();
				cCommunicationDocument["Packet"].AppendChild(cCommunicationDocument.CreateElement("GetArchive"));
				cCommunicationDocument["Packet"]["GetArchive"].SetAttribute("iItem", CXml.ObjToXml(this.m_iItem));
				// CDate normalises the picked start and end dates before they go into the request.
				DateTime value = CDate.Date(this.m_pFromDate.Value);
				cCommunicationDocument["Packet"]["GetArchive"].SetAttribute("pFromDate", CXml.ObjToXml(value));
				DateTime value1 = CDate.EndOfDate(this.m_pToDate.Value);
				cCommunicationDocument["Packet"]["GetArchive"].SetAttribute("pToDate", CXml.ObjToXml(value1));
				CCommunicationDocument cCommunicationDocument1 = CManager.Send(CManager.m_pSession, cCommunicationDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// Path.GetRandomFileName gives a fresh name on each call, so earlier dumps are not
				// overwritten.
				string commonApplicationData = string.Concat(string.Concat(string.Concat(string.Concat(CManager.m_sAppFolder, "/data/"), "/temp/"), "/"), Path.GetRandomFileName());
				cCommunicationDocument1.Save(commonApplicationData);
				CWndProgress.Hide();
				// The file name is passed as Notepad's argument.
				Process process = new Process();
				process.StartInfo.FileName = "notepad.exe";
				process.StartInfo.Arguments = commonApplicationData;
				process.Start();
			}
		}
		catch (Exception exception)
		{
			CWndProgress.Hide();
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Print preview callback for the card. pData is the object array set in Print, with the
	/// GetItemsCard reply at index 0; it returns the HTML built by the renderer in Printer mode, or
	/// null after an error.
	/// </summary>
	public static StringBuilder PrintCallBack(object pData)
	{
		string str;
		StringBuilder stringBuilder;
		StringBuilder stringBuilder1;
		try
		{
			// The cast yields null if pData is not an object array, and the indexer then throws
			// into the catch below.
			CCommunicationDocument item = (pData as object[])[0] as CCommunicationDocument;
			stringBuilder1 = null;
			// Goes through Instance because the callback is static, and the renderer reads the
			// filter controls and item fields of the page.
			CPageItemsCards.Instance.Print(CPageItemsCards.PrintType.Printer, item, ref stringBuilder1);
			stringBuilder = stringBuilder1;
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
			return null;
		}
		return stringBuilder;
	}

	/// <summary>
	/// Print preview callback for a single document. pData holds the document fetched in
	/// PrintDocument at index 0, which is rendered for the printer currently chosen in the preview.
	/// </summary>
	public static StringBuilder PrintDocumentCallBack(object pData)
	{
		string str;
		StringBuilder stringBuilder;
		StringBuilder stringBuilder1;
		try
		{
			CCommunicationDocument item = (pData as object[])[0] as CCommunicationDocument;
			stringBuilder1 = new StringBuilder();
			CDocument.GetDocumentString(item, null, CWndPrintPreview.Instance.GetPrinter(), stringBuilder1);
			stringBuilder = stringBuilder1;
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
			return null;
		}
		return stringBuilder;
	}

	/// <summary>
	/// Reads the card from the server when bFetchData is true, otherwise uses an empty document,
	/// and passes the result to the grid or to the print preview.
	/// </summary>
	public void Print(CPageItemsCards.PrintType pType, bool bFetchData)
	{
		CCommunicationDocument cCommunicationDocument;
		string str;
		try
		{
			CCommunicationDocument cCommunicationDocument1 = null;
			// A new document has no Document elements, so rendering it leaves the grid empty and
			// the HTML card shows only the opening and closing stock.
			if (!bFetchData)
			{
				cCommunicationDocument1 = new CCommunicationDocument();
			}
			else
			{
				// Office and item are required. A missing one is reported and nothing is sent, so
				// the grid keeps its previous rows.
				if (this.m_pOffice.m_pValue == null)
				{
					CDebug.Show(CTranslator.Translate(string.Concat("PageItemsCards", "_", "4D70D23F"), "Poslovalnica ni izbrana."), CDebug.Error);
					return;
				}
				if (this.m_iItem == null)
				{
					CDebug.Show(CTranslator.Translate(string.Concat("PageItemsCards", "_", "4D70D281"), "Artikel ni izbran."), CDebug.Error);
					return;
				}
				cCommunicationDocument = new CCommunicationDocument();
				cCommunicationDocument["Packet"].AppendChild(cCommunicationDocument.CreateElement("GetItemsCard"));
				// GetItemsCard carries the office, the item and the storage; the storage is null
				// when the first entry of the storage list is chosen.
				cCommunicationDocument["Packet"]["GetItemsCard"].SetAttribute("iOffice", CXml.ObjToXml(this.m_pOffice.m_pValue));
				cCommunicationDocument["Packet"]["GetItemsCard"].SetAttribute("iItem", CXml.ObjToXml(this.m_iItem));
				cCommunicationDocument["Packet"]["GetItemsCard"].SetAttribute("iStorage", CXml.ObjToXml(this.m_pStorage.m_pValue));
				DateTime value = this.m_pFromDate.Value;
				DateTime now = this.m_pFromDate.Value;
				DateTime now1 = this.m_pFromDate.Value;
				// Year, month and day are taken from the picker with the time forced to midnight.
				// A picker set to 14:30 on some day sends 00:00:00 of that day.
				DateTime dateTime = new DateTime(now1.Year, now.Month, value.Day, 0, 0, 0);
				cCommunicationDocument["Packet"]["GetItemsCard"].SetAttribute("pFromDate", CXml.ObjToXml(dateTime));
				DateTime value1 = this.m_pToDate.Value;
				now = this.m_pToDate.Value;
				now1 = this.m_pToDate.Value;
				// The end date is taken with the time forced to 23:59:59, so documents of the
				// whole last day are included.
				DateTime dateTime1 = new DateTime(now1.Year, now.Month, value1.Day, 23, 59, 59);
				cCommunicationDocument["Packet"]["GetItemsCard"].SetAttribute("pToDate", CXml.ObjToXml(dateTime1));
				// The reply can be null when Send fails. The renderer then treats it as having no
				// Packet: opening stock 0 and no rows.
				cCommunicationDocument1 = CManager.Send(CManager.m_pSession, cCommunicationDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			}
			// Grid and export types render at once. For Printer the reply is handed to the
			// preview, which renders it later through PrintCallBack.
			if (pType != CPageItemsCards.PrintType.Printer)
			{
				StringBuilder stringBuilder = null;
				this.Print(pType, cCommunicationDocument1, ref stringBuilder);
			}
			else
			{
				// The reply is stored in the callback data so that the preview can render again
				// without another request.
				object[] pDatum = new object[] { cCommunicationDocument1 };
				CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(CPageItemsCards.PrintCallBack), pDatum);
				CCommon.SetPrintPreviewDefaults(null, 1, null, null);
				CWndPrintPreview.Instance.ShowDialog();
			}
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Dispatches a context-menu entry by its Name. Every action needs a current row, which
	/// OnOpening normally already ensures.
	/// </summary>
	public void OnSubmit(object pSender, MenuEventArgs pArgs)
	{
		CToolStripMenuItem pItem;
		string str;
		try
		{
			pItem = pArgs.m_pItem;
			// Checked again here because an entry can be submitted without the menu having just
			// opened.
			if (this.m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate(string.Concat("PageItemsCards", "_", "ITEMNOTSELECTED"), "Artikel ni izbran."), CDebug.Error);
			}
			else if (pItem.Name == "UpdateStorage")
			{
				this.UpdateStorage();
			}
			else if (pItem.Name == "UpdateStockOrder")
			{
				this.UpdateStockOrder();
			}
			else if (pItem.Name == "UpdateAsService")
			{
				this.UpdateAsService(true);
			}
			else if (pItem.Name == "UpdateAsMaterial")
			{
				this.UpdateAsService(false);
			}
			else if (pItem.Name == "PrintDocument")
			{
				this.PrintDocument();
			}
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Handles the toolbar Print button and the Refresh and archive buttons. The toolbar is shared
	/// by all pages, so only the selected page reacts.
	/// </summary>
	public override void OnSubmit(object pSender, EventArgs pArgs)
	{
		string str;
		try
		{
			// A page without a parent, or one that is not selected, ignores the event, and the
			// base handler is not called either.
			if (this.m_pParent != null && this.m_pParent.SelectedPage == this)
			{
				if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
				{
					this.Print(CPageItemsCards.PrintType.Printer, true);
				}
				if (pSender == this.m_pRefresh)
				{
					this.Print(CPageItemsCards.PrintType.DataGrid, true);
				}
				if (pSender == this.m_pGetArchive)
				{
					this.GetArchive();
				}
				// The base page handles its own buttons after this page's checks; the checks are
				// separate ifs, so a sender matching none of them only reaches the base handler.
				base.OnSubmit(pSender, pArgs);
			}
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Opens the preview of the document of the current row; a double click outside any row is
	/// reported by PrintDocument.
	/// </summary>
	public void OnDoubleClick(object pSender, EventArgs pArgs)
	{
		string str;
		try
		{
			if (pSender == this.m_pDataGrid)
			{
				this.PrintDocument();
			}
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message + "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Cancels the context menu when there is no current row, so no action is offered without a
	/// line to act on.
	/// </summary>
	public void OnOpening(object pSender, CancelEventArgs pArgs)
	{
		string str;
		try
		{
			if (pSender == this.m_pMenu && this.m_pDataGrid.CurrentRow == null)
			{
				pArgs.Cancel = true;
			}
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	public void OnCurrentCellChanged(object pSender, EventArgs pArgs)
	{
		string str;
		try
		{
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message + "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// When disposing, the page's resources are released first; finally ensures the base dispose
	/// still runs if that throws.
	/// </summary>
	protected override void Dispose(bool bDisposing)
	{
		if (bDisposing)
		{
			try
			{
				this.ReleaseResources();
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

	/// <summary>
	/// Fills the company list (GetCompanies). The office is required for the card, so there is no
	/// empty entry: the company chosen before stays chosen, otherwise the first one.
	/// </summary>
	public void InitializeCompanies()
	{
		CCommunicationDocument cCommunicationDocument;
		string str;
		try
		{
			// The previous value and the previous event flag are saved so the choice survives the
			// reload and the caller's muting is restored rather than lifted.
			object mPValue = this.m_pCompany.m_pValue;
			bool mBEventsDisabled = this.m_pCompany.m_bEventsDisabled;
			this.m_pCompany.m_bEventsDisabled = true;
			this.m_pCompany.Items.Clear();
			cCommunicationDocument = new CCommunicationDocument();
			cCommunicationDocument["Packet"].AppendChild(cCommunicationDocument.CreateElement("GetCompanies"));
			this.m_pRCompanies = CManager.Send(CManager.m_pSession, cCommunicationDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if (this.m_pRCompanies != null)
			{
				foreach (XmlElement xmlElement in this.m_pRCompanies["Packet"].GetElementsByTagName("Company"))
				{
					this.m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), xmlElement.GetAttribute("iCompany")), CXml.XmlToObj(typeof(string), xmlElement.GetAttribute("sTitle")) as string));
				}
			}
			// Without an empty entry the first company is selected, so the office list always has
			// a company once any company exists.
			if (this.m_pCompany.Items.Count > 0)
			{
				this.m_pCompany.SelectedIndex = 0;
			}
			// The earlier choice overrides the default only when there was one; on the first fill
			// the first company stays.
			if (mPValue != null)
			{
				this.m_pCompany.m_pValue = mPValue;
			}
			// Restoring the saved flag rather than false keeps events muted when InitializePage
			// called this with events off.
			this.m_pCompany.m_bEventsDisabled = mBEventsDisabled;
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills the office list with the offices of the chosen company (GetOffices{iCompany}); the office
	/// chosen before stays chosen, otherwise the first one.
	/// </summary>
	public void InitializeOffices()
	{
		CCommunicationDocument cCommunicationDocument;
		string str;
		try
		{
			object mPValue = this.m_pOffice.m_pValue;
			bool mBEventsDisabled = this.m_pOffice.m_bEventsDisabled;
			this.m_pOffice.m_bEventsDisabled = true;
			this.m_pOffice.Items.Clear();
			// Cleared first so a company without a value leaves no offices from an earlier
			// company.
			this.m_pROffices = null;
			// No company chosen means no request and an empty office list.
			if (this.m_pCompany.m_pValue != null)
			{
				cCommunicationDocument = new CCommunicationDocument();
				cCommunicationDocument["Packet"].AppendChild(cCommunicationDocument.CreateElement("GetOffices"));
				cCommunicationDocument["Packet"]["GetOffices"].SetAttribute("iCompany", CXml.ObjToXml(this.m_pCompany.m_pValue));
				this.m_pROffices = CManager.Send(CManager.m_pSession, cCommunicationDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			}
			if (this.m_pROffices != null)
			{
				foreach (XmlElement xmlElement in this.m_pROffices["Packet"].GetElementsByTagName("Office"))
				{
					this.m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), xmlElement.GetAttribute("iOffice")), CXml.XmlToObj(typeof(string), xmlElement.GetAttribute("sTitle")) as string));
				}
			}
			if (this.m_pOffice.Items.Count > 0)
			{
				this.m_pOffice.SelectedIndex = 0;
			}
			if (mPValue != null)
			{
				this.m_pOffice.m_pValue = mPValue;
			}
			this.m_pOffice.m_bEventsDisabled = mBEventsDisabled;
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills the storage list with the storages of the chosen office (GetStorages{iOffice}); the empty
	/// entry stands for every storage of the office. The reply stays in m_pRStorages, where the card
	/// looks up the storage titles.
	/// </summary>
	public void InitializeStorages()
	{
		CCommunicationDocument cCommunicationDocument;
		string str;
		try
		{
			object mPValue = this.m_pStorage.m_pValue;
			bool mBEventsDisabled = this.m_pStorage.m_bEventsDisabled;
			this.m_pStorage.m_bEventsDisabled = true;
			this.m_pStorage.Items.Clear();
			// Entry with a null value first: when it is selected, GetItemsCard receives no single
			// storage.
			this.m_pStorage.Items.Add(new CComboBoxItem(null, CTranslator.Translate(string.Concat("PageItemsCards", "_", "ALLSTORAGES"), "Vsa skladišča")));
			// Replaced by a fresh document so the loop below and the renderer's lookup find no
			// storages of another office when no office is chosen or Send returns null.
			this.m_pRStorages = new CCommunicationDocument();
			if (this.m_pOffice.m_pValue != null)
			{
				cCommunicationDocument = new CCommunicationDocument();
				cCommunicationDocument["Packet"].AppendChild(cCommunicationDocument.CreateElement("GetStorages"));
				cCommunicationDocument["Packet"]["GetStorages"].SetAttribute("iOffice", CXml.ObjToXml(this.m_pOffice.m_pValue));
				CCommunicationDocument cCommunicationDocument1 = CManager.Send(CManager.m_pSession, cCommunicationDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				if (cCommunicationDocument1 != null)
				{
					this.m_pRStorages = cCommunicationDocument1;
				}
			}
			foreach (XmlElement xmlElement in this.m_pRStorages["Packet"].GetElementsByTagName("Storage"))
			{
				this.m_pStorage.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), xmlElement.GetAttribute("iStorage")), CXml.XmlToObj(typeof(string), xmlElement.GetAttribute("sTitle")) as string));
			}
			// Index 0 always exists because of the entry added above, so this cannot fail even
			// when no storages arrive.
			this.m_pStorage.SelectedIndex = 0;
			if (mPValue != null)
			{
				this.m_pStorage.m_pValue = mPValue;
			}
			this.m_pStorage.m_bEventsDisabled = mBEventsDisabled;
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Renders a GetItemsCard reply: Packet/ItemsCard{iStock} is the stock before the period, then each
	/// Document with the item's Item lines, each line with iAmountDiff, the stock it moved. The running
	/// stock (iStock) starts at the stock before the period. DataGrid fills the grid (one row a line);
	/// any other type builds the HTML of the card in pStream.
	/// </summary>
	public void Print(CPageItemsCards.PrintType pType, CCommunicationDocument pDocument, ref StringBuilder pStream)
	{
		string str;
		try
		{
			// sl-SI formatting is used for the numbers in the HTML and for sInputValueNett. With
			// N4, 1234.5 becomes "1.234,5000".
			System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("sl-SI");
			XmlElement item = (pDocument == null ? null : pDocument["Packet"]);
			decimal num = new decimal(0);
			// A missing ItemsCard element or an empty iStock attribute leaves the opening stock at
			// 0.
			if (item != null && item["ItemsCard"] != null && item["ItemsCard"].GetAttribute("iStock") != "")
			{
				num = (decimal)CXml.XmlToObj(typeof(decimal), item["ItemsCard"].GetAttribute("iStock"));
			}
			// num1 is the running stock and num keeps the opening figure for the HTML opening row.
			decimal num1 = num;
			if (pType == CPageItemsCards.PrintType.DataGrid)
			{
				// The row map is rebuilt with the grid so its keys refer only to the rows now
				// shown.
				this.m_pDataGrid.Rows.Clear();
				this.m_pDataGridRows = new Hashtable();
			}
			else
			{
				// The HTML replaces whatever the caller passed in pStream. The header names the
				// item, the office and storage texts shown in the lists, and the period.
				pStream = new StringBuilder();
				pStream.Append(string.Concat("<h1>", CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "TITLE"), "Kartica artikla")), "</h1>"));
				pStream.Append(string.Concat("<p>", CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "ITEM"), "Artikel")), ": ", CXml.Escape(string.Concat(this.m_sItemCipher, " ", this.m_sItemTitle).Trim()), "<br/>"));
				pStream.Append(string.Concat(CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "OFFICE"), "Poslovalnica")), ": ", CXml.Escape(this.m_pOffice.Text), "<br/>"));
				pStream.Append(string.Concat(CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "STORAGE"), "Skladišče")), ": ", CXml.Escape(this.m_pStorage.Text), "<br/>"));
				pStream.Append(string.Concat(this.m_pFromDate.Value.ToString("dd.MM.yyyy"), " - ", this.m_pToDate.Value.ToString("dd.MM.yyyy"), "</p>"));
				pStream.Append(string.Concat(new string[] { "<table width=\"100%\"><tr><th>", CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "DATE"), "Datum")), "</th><th>", CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "DOCUMENT"), "Dokument")), "</th><th>", CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24AA"), "Tip dokumenta")), "</th><th>", CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24B0"), "Prevzem")), "</th><th>", CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24B3"), "Prodaja oz. poraba")), "</th><th>", CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "4BBF24DE"), "Zaloga")), "</th></tr>" }));
				// Five empty columns followed by the opening stock, so the figure lines up under
				// the stock column.
				pStream.Append(string.Concat("<tr><td colspan=\"5\">", CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "OPENINGSTOCK"), "Začetna zaloga")), "</td><td>", num.ToString("N4", cultureInfo), "</td></tr>"));
			}
			if (item != null)
			{
				// Each Document in the reply gives its type, number, partner and creation time to
				// every one of its lines.
				foreach (XmlElement xmlElement in item.GetElementsByTagName("Document"))
				{
					int num2 = (int)CXml.XmlToObj(typeof(int), xmlElement.GetAttribute("iType"));
					string str1 = CXml.XmlToObj(typeof(string), xmlElement.GetAttribute("sDocument")) as string;
					string str2 = (xmlElement["Partner"] == null ? null : CXml.XmlToObj(typeof(string), xmlElement["Partner"].GetAttribute("sTitle")) as string);
					DateTime dateTime = (DateTime)CXml.XmlToObj(typeof(DateTime), xmlElement.GetAttribute("pCreated"));
					// Only direct Item children count as lines; other children such as Partner are
					// skipped.
					foreach (XmlNode childNode in xmlElement.ChildNodes)
					{
						XmlElement xmlElement1 = childNode as XmlElement;
						if (xmlElement1 == null || xmlElement1.Name != "Item")
						{
							continue;
						}
						decimal num3 = (decimal)CXml.XmlToObj(typeof(decimal), xmlElement1.GetAttribute("iAmount"));
						decimal num4 = (decimal)CXml.XmlToObj(typeof(decimal), xmlElement1.GetAttribute("iAmountDiff"));
						// The running stock moves by iAmountDiff, not iAmount. With an opening
						// stock of 10 and lines of +5 and -3, the rows show 15 and then 12.
						num1 = num1 + num4;
						if (pType != CPageItemsCards.PrintType.DataGrid)
						{
							// Positive changes go to the increment column and negative ones,
							// negated, to the decrement column; the other cell is blank. A change
							// of -3 shows as "3,0000" under decrement.
							pStream.Append(string.Concat(new string[] { "<tr><td>", dateTime.ToString("dd.MM.yyyy HH:mm"), "</td><td>", CXml.Escape(str1), "</td><td>", CXml.Escape(CDocument.DocumentTypeTitle(num2)), "</td><td>", (num4 > new decimal(0) ? num4.ToString("N4", cultureInfo) : ""), "</td><td>", (num4 < new decimal(0) ? (-num4).ToString("N4", cultureInfo) : ""), "</td><td>", num1.ToString("N4", cultureInfo), "</td></tr>" }));
							continue;
						}
						DataGridViewRow dataGridViewRow = this.m_pDataGrid.Rows[this.m_pDataGrid.Rows.Add()];
						dataGridViewRow.Cells["iComputer"].Value = CXml.XmlToObj(typeof(int), xmlElement.GetAttribute("iComputer"));
						dataGridViewRow.Cells["iSequence"].Value = CXml.XmlToObj(typeof(int), xmlElement.GetAttribute("iSequence"));
						dataGridViewRow.Cells["iDocumentItem"].Value = CXml.XmlToObj(typeof(int), xmlElement1.GetAttribute("iDocumentItem"));
						dataGridViewRow.Cells["iCashier"].Value = CXml.XmlToObj(typeof(int), xmlElement.GetAttribute("iCashier"));
						dataGridViewRow.Cells["iDocument"].Value = CXml.XmlToObj(typeof(int), xmlElement.GetAttribute("iDocument"));
						dataGridViewRow.Cells["iYear"].Value = CXml.XmlToObj(typeof(int), xmlElement.GetAttribute("iYear"));
						dataGridViewRow.Cells["iStatus"].Value = CXml.XmlToObj(typeof(int), xmlElement.GetAttribute("iStatus"));
						// A missing or unreadable bService counts as false, so the line is
						// labelled material.
						bool flag = CXml.XmlToObj(typeof(bool), xmlElement1.GetAttribute("bService")) is bool && (bool)CXml.XmlToObj(typeof(bool), xmlElement1.GetAttribute("bService"));
						dataGridViewRow.Cells["bService"].Value = flag;
						dataGridViewRow.Cells["sService"].Value = (flag ? CTranslator.Translate(string.Concat("PageItemsCards", "_", "SERVICE"), "Storitev") : CTranslator.Translate(string.Concat("PageItemsCards", "_", "MATERIAL"), "Material"));
						object obj = CXml.XmlToObj(typeof(int), xmlElement.GetAttribute("iStorage"));
						dataGridViewRow.Cells["iStorage"].Value = obj;
						// The storage title is looked up in the current office's storages. A
						// storage not found there leaves sStorage empty, and the last matching
						// entry wins.
						if (obj != null && this.m_pRStorages != null && this.m_pRStorages["Packet"] != null)
						{
							foreach (XmlElement xmlElement2 in this.m_pRStorages["Packet"].GetElementsByTagName("Storage"))
							{
								if (obj.Equals(CXml.XmlToObj(typeof(int), xmlElement2.GetAttribute("iStorage"))))
								{
									dataGridViewRow.Cells["sStorage"].Value = CXml.XmlToObj(typeof(string), xmlElement2.GetAttribute("sTitle"));
								}
							}
						}
						dataGridViewRow.Cells["pCreated"].Value = dateTime;
						dataGridViewRow.Cells["pModified"].Value = CXml.XmlToObj(typeof(DateTime), xmlElement.GetAttribute("pModified"));
						dataGridViewRow.Cells["sDocument"].Value = str1;
						dataGridViewRow.Cells["iType"].Value = num2;
						dataGridViewRow.Cells["sType"].Value = CDocument.DocumentTypeTitle(num2);
						dataGridViewRow.Cells["iAmount"].Value = num3;
						dataGridViewRow.Cells["iAmountDiff"].Value = num4;
						// For a change of -3 the increment is 0 and the decrement 3, so the hidden
						// summary columns add up receipts and issues separately.
						dataGridViewRow.Cells["iAmountIncrement"].Value = (num4 > new decimal(0) ? num4 : new decimal(0));
						dataGridViewRow.Cells["iAmountDecrement"].Value = (num4 < new decimal(0) ? -num4 : new decimal(0));
						// The running stock after this line, as computed above.
						dataGridViewRow.Cells["iStock"].Value = num1;
						// A goods receipt is its own receipt; its partner is the supplier.
						if (num2 == CCommon.DOCUMENT_ACCEPTANCE)
						{
							dataGridViewRow.Cells["sAcceptance"].Value = str1;
							dataGridViewRow.Cells["sSupplier"].Value = str2;
						}
						else
						{
							dataGridViewRow.Cells["sPartner"].Value = str2;
						}
						// Without an input price both input cells stay empty.
						object obj1 = CXml.XmlToObj(typeof(decimal), xmlElement1.GetAttribute("iInputValueNett"));
						if (obj1 != null)
						{
							dataGridViewRow.Cells["sInputValueNett"].Value = ((decimal)obj1).ToString("N4", cultureInfo);
							// The server's input total is used when sent; otherwise price times
							// quantity, so 1.25 at a quantity of 4 gives 5.00.
							dataGridViewRow.Cells["iInputTotalNett"].Value = (xmlElement1.GetAttribute("iInputTotalNett") != "" ? CXml.XmlToObj(typeof(decimal), xmlElement1.GetAttribute("iInputTotalNett")) : (decimal)obj1 * num3);
						}
						dataGridViewRow.Cells["iOutputTaxPercent"].Value = CXml.XmlToObj(typeof(decimal), xmlElement1.GetAttribute("iOutputTaxPercent"));
						dataGridViewRow.Cells["iPreviousValue"].Value = CXml.XmlToObj(typeof(decimal), xmlElement1.GetAttribute("iPreviousValue"));
						dataGridViewRow.Cells["iOriginalValue"].Value = CXml.XmlToObj(typeof(decimal), xmlElement1.GetAttribute("iOriginalValue"));
						object obj2 = CXml.XmlToObj(typeof(decimal), xmlElement1.GetAttribute("iValue"));
						dataGridViewRow.Cells["iValue"].Value = obj2;
						dataGridViewRow.Cells["iTotal"].Value = CXml.XmlToObj(typeof(decimal), xmlElement1.GetAttribute("iTotal"));
						// The stock value is the running stock times the line's price. For example
						// 12 at 2.50 gives 30.00; without a price the cell stays empty.
						if (obj2 != null)
						{
							dataGridViewRow.Cells["iStockTotal"].Value = num1 * (decimal)obj2;
						}
						dataGridViewRow.Cells["iUpdateStockOrder"].Value = CXml.XmlToObj(typeof(int), xmlElement1.GetAttribute("iUpdateStockOrder"));
						// The key joins the raw attribute texts with the row index, as described
						// at the field.
						this.m_pDataGridRows[string.Concat(xmlElement.GetAttribute("iComputer"), ".", xmlElement.GetAttribute("iSequence"), ".", xmlElement1.GetAttribute("iDocumentItem"), ".", dataGridViewRow.Index.ToString())] = dataGridViewRow;
					}
				}
			}
			if (pType != CPageItemsCards.PrintType.DataGrid)
			{
				// The closing row repeats the layout of the opening row, holding the stock after
				// the last line, and the table is closed.
				pStream.Append(string.Concat("<tr><td colspan=\"5\">", CXml.Escape(CTranslator.Translate(string.Concat("PageItemsCards", "_", "CLOSINGSTOCK"), "Končna zaloga")), "</td><td>", num1.ToString("N4", cultureInfo), "</td></tr>"));
				pStream.Append("</table>");
			}
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// The document of the current row in the print preview, rendered through PrintDocumentCallBack.
	/// </summary>
	public void PrintDocument()
	{
		string str;
		try
		{
			// The hidden iComputer and iSequence cells identify the document, so a row without
			// them cannot be opened.
			if (this.m_pDataGrid.CurrentRow == null || this.m_pDataGrid.CurrentRow.Cells["iComputer"].Value == null || this.m_pDataGrid.CurrentRow.Cells["iSequence"].Value == null)
			{
				CDebug.Show(CTranslator.Translate(string.Concat("PageItemsCards", "_", "DOCUMENTNOTSELECTED"), "Dokument ni izbran."), CDebug.Error);
				return;
			}
			// The full document is fetched from the server, not taken from the card reply, which
			// holds only this item's lines.
			CCommunicationDocument document = CDocument.GetDocument((int)this.m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)this.m_pDataGrid.CurrentRow.Cells["iSequence"].Value);
			if (document == null || document["Packet"] == null || document["Packet"]["Document"] == null)
			{
				CDebug.Show(CTranslator.Translate("Document_NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);
				return;
			}
			XmlElement item = document["Packet"]["Document"];
			// The document's partner, when present, is passed on to the print preview defaults.
			ValueType valueType = (item["Partner"] == null ? null : CXml.XmlToObj(typeof(int), item["Partner"].GetAttribute("iPartner")) as ValueType);
			// The preview title joins type title and number and is trimmed, so a missing type
			// leaves just the number.
			string str1 = string.Concat(this.m_pDataGrid.CurrentRow.Cells["sType"].Value, " ", this.m_pDataGrid.CurrentRow.Cells["sDocument"].Value).Trim();
			object[] pDatum = new object[] { document };
			CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(CPageItemsCards.PrintDocumentCallBack), pDatum);
			CCommon.SetPrintPreviewDefaults(null, 1, valueType, str1);
			CWndPrintPreview.Instance.ShowDialog();
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Sends one UpdateItemsCard for the document line of pRow with the given attribute; false when
	/// the service refused it (the error is shown by Send).
	/// </summary>
	private bool UpdateItemsCard(DataGridViewRow pRow, string sAttribute, object pValue)
	{
		// The line is addressed by iComputer, iSequence and iDocumentItem from the hidden cells,
		// together with the current item. The one changed attribute is added next to these.
		CCommunicationDocument cCommunicationDocument = new CCommunicationDocument();
		cCommunicationDocument["Packet"].AppendChild(cCommunicationDocument.CreateElement("UpdateItemsCard"));
		cCommunicationDocument["Packet"]["UpdateItemsCard"].SetAttribute("iComputer", CXml.ObjToXml(pRow.Cells["iComputer"].Value));
		cCommunicationDocument["Packet"]["UpdateItemsCard"].SetAttribute("iSequence", CXml.ObjToXml(pRow.Cells["iSequence"].Value));
		cCommunicationDocument["Packet"]["UpdateItemsCard"].SetAttribute("iDocumentItem", CXml.ObjToXml(pRow.Cells["iDocumentItem"].Value));
		cCommunicationDocument["Packet"]["UpdateItemsCard"].SetAttribute("iItem", CXml.ObjToXml(this.m_iItem));
		cCommunicationDocument["Packet"]["UpdateItemsCard"].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
		// There is no catch here, so an exception reaches the calling action's catch and skips its
		// refresh of the card.
		return CManager.Send(CManager.m_pSession, cCommunicationDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) != null;
	}

	/// <summary>
	/// The selected rows, the current one when none is selected.
	/// </summary>
	private ArrayList SelectedRows()
	{
		// Whole selected rows come first.
		ArrayList arrayLists = new ArrayList();
		foreach (DataGridViewRow selectedRow in this.m_pDataGrid.SelectedRows)
		{
			arrayLists.Add(selectedRow);
		}
		// Rows that have only some cells selected are added once each; Contains prevents
		// duplicates.
		foreach (DataGridViewCell selectedCell in this.m_pDataGrid.SelectedCells)
		{
			if (!arrayLists.Contains(selectedCell.OwningRow))
			{
				arrayLists.Add(selectedCell.OwningRow);
			}
		}
		// Falls back to the current row when nothing is selected, so an action on a focused but
		// unselected row still has one line to act on.
		if (arrayLists.Count == 0 && this.m_pDataGrid.CurrentRow != null)
		{
			arrayLists.Add(this.m_pDataGrid.CurrentRow);
		}
		return arrayLists;
	}

	/// <summary>
	/// Moves the documents of the selected rows to the storage chosen in the storage list of the
	/// office (UpdateItemsCard{iStorage}), then reads the card again.
	/// </summary>
	public void UpdateStorage()
	{
		string str;
		try
		{
			// The rows are taken before the dialog opens, so the dialog cannot change which lines
			// are moved.
			ArrayList arrayLists = this.SelectedRows();
			CWndStorages instance = CWndStorages.Instance;
			instance.m_iOffice = this.m_pOffice.m_pValue as ValueType;
			// The dialog starts on the current row's storage within the chosen office.
			instance.m_iStorage = this.m_pDataGrid.CurrentRow.Cells["iStorage"].Value as ValueType;
			// Cancelling, or confirming with no storage row, sends nothing and leaves the grid as
			// it is.
			if (instance.ShowDialog() != DialogResult.OK || instance.m_pDataGrid.CurrentRow == null)
			{
				return;
			}
			object value = instance.m_pDataGrid.CurrentRow.Cells["iStorage"].Value;
			// Keys are documents, as "iComputer.iSequence". Two selected lines of document 3.120
			// give one request, with the first line's iDocumentItem.
			Hashtable hashtables = new Hashtable();
			foreach (DataGridViewRow arrayList in arrayLists)
			{
				string str1 = string.Concat(arrayList.Cells["iComputer"].Value, ".", arrayList.Cells["iSequence"].Value);
				if (hashtables.ContainsKey(str1))
				{
					continue;
				}
				hashtables[str1] = arrayList;
				// The first refused request stops the loop; requests already sent stay in effect.
				if (!this.UpdateItemsCard(arrayList, "iStorage", value))
				{
					break;
				}
			}
			// The card is read again even after a partial run, so the grid shows what the server
			// now holds.
			this.Print(CPageItemsCards.PrintType.DataGrid, true);
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Asks for the order in which the stock of the selected lines is drawn (an empty entry clears
	/// it) and stores it on each line (UpdateItemsCard{iUpdateStockOrder}), then reads the card again.
	/// </summary>
	public void UpdateStockOrder()
	{
		string str;
		try
		{
			// The rows are taken first, and each one gets its own request below, with no grouping
			// by document.
			ArrayList arrayLists = this.SelectedRows();
			CWndInput instance = CWndInput.Instance;
			// The input window is shared, so its settings are reset before this use sets its own.
			instance.SetDefaults();
			instance.m_pType = typeof(int);
			// A null value is allowed, and sending it clears the stored order.
			instance.m_bAllowNull = true;
			instance.m_bCapsLock = false;
			// The field starts with the current row's order.
			instance.m_pValue = this.m_pDataGrid.CurrentRow.Cells["iUpdateStockOrder"].Value;
			instance.m_sDescription = CTranslator.Translate(string.Concat("PageItemsCards", "_", "527BA757"), "Vrstni red črpanja zaloge");
			// Cancelling sends nothing and leaves the grid as it is.
			if (instance.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			object mPValue = instance.m_pValue;
			// The same value goes to every selected line; the first refusal stops the loop.
			foreach (DataGridViewRow arrayList in arrayLists)
			{
				if (!this.UpdateItemsCard(arrayList, "iUpdateStockOrder", mPValue))
				{
					break;
				}
			}
			// The card is read again to show the new order from the server.
			this.Print(CPageItemsCards.PrintType.DataGrid, true);
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Marks the item on the selected lines as a service (bService true) or as material (false)
	/// (UpdateItemsCard{bService}), then reads the card again.
	/// </summary>
	public void UpdateAsService(bool bService)
	{
		string str;
		try
		{
			// One request per selected line, with no confirmation; the first refusal stops the
			// loop.
			foreach (DataGridViewRow arrayList in this.SelectedRows())
			{
				if (!this.UpdateItemsCard(arrayList, "bService", bService))
				{
					break;
				}
			}
			// The card is read again so the type column shows the server's result.
			this.Print(CPageItemsCards.PrintType.DataGrid, true);
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Company: its offices and their storages are listed again; office: its storages. Text typed in
	/// the item search box is looked up in the item list (CWndItems); the chosen item's card is then
	/// read with Refresh. An emptied box means no item.
	/// </summary>
	public void OnValueChanged(object pSender, EventArgs pArgs)
	{
		string str;
		try
		{
			// A company change reloads offices before storages, because storages are listed for
			// the office chosen after the reload.
			if (pSender == this.m_pCompany)
			{
				this.InitializeOffices();
				this.InitializeStorages();
			}
			if (pSender == this.m_pOffice)
			{
				this.InitializeStorages();
			}
			// InitializeItem writes to the search box only with events off, so it does not bring
			// control back here.
			if (pSender == this.m_pItemSearch)
			{
				if (this.m_pItemSearch.m_pValue == null || this.m_pItemSearch.m_pValue.Equals(""))
				{
					this.m_iItem = null;
					this.InitializeItem();
				}
				else
				{
					CWndItems instance = CWndItems.Instance;
					// The picker is limited to the chosen office and opens with the typed text as
					// its search.
					instance.m_iOffice = this.m_pOffice.m_pValue as ValueType;
					instance.m_pInput.m_bEventsDisabled = true;
					// Events are muted while the picker's input is preset, so the preset itself
					// does not start the picker's own search handling.
					instance.m_pInput.m_pValue = this.m_pItemSearch.m_pValue;
					instance.m_pInput.m_bEventsDisabled = false;
					if (instance.ShowDialog() == DialogResult.OK && instance.m_pDataGrid.CurrentRow != null)
					{
						// A cancelled choice keeps m_iItem, and a chosen row without a value-type
						// iItem clears it.
						this.m_iItem = instance.m_pDataGrid.CurrentRow.Cells["iItem"].Value as ValueType;
					}
					// The box shows the chosen item's title again, the previous one's when the
					// choice was abandoned.
					this.InitializeItem();
				}
			}
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// F5 reads the card of the chosen item again, as Refresh does. The handler hangs on the main
	/// window, so it acts only for the selected page.
	/// </summary>
	public void OnKeyDown(object pSender, KeyEventArgs pKeyEventArgs)
	{
		string str;
		try
		{
			// Events already handled elsewhere, and events arriving while another page is
			// selected, are ignored.
			if (pKeyEventArgs.Handled || this.m_pParent == null || this.m_pParent.SelectedPage != this)
			{
				return;
			}
			// Marked handled before the read, so other handlers on the main window skip this F5.
			if (pKeyEventArgs.KeyCode == Keys.F5)
			{
				pKeyEventArgs.Handled = true;
				this.Print(CPageItemsCards.PrintType.DataGrid, true);
			}
		}
		catch (Exception exception)
		{
			string[] message = new string[] { exception.Message, "(", exception.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace };
			str = string.Concat(message);
			CDebug.Debug(str);
			CDebug.Write(str);
			CDebug.SendMail("Debug report", str);
			CDebug.Show(str, CDebug.Error);
		}
	}

	/// <summary>
	/// Output targets of the renderer. DataGrid fills the grid; any other value builds HTML, and
	/// only Printer goes through the print preview in Print(PrintType, bool).
	/// </summary>
	public enum PrintType
	{
		DataGrid = 1,
		ExportTXT = 4,
		ExportCSV = 3,
		Printer = 2
	}
}
