/*
 * Builds a single page that lists order documents from the service, filtered by company, office,
 * cashier, partner, date range and realized state, and runs actions on them from a context menu.
 * The constructor builds the layout, filters, menu and grid columns. InitializePage fills the
 * selectors and default dates with events switched off, then loads once. Filter changes, F5 and
 * every action call Print(PrintType, bool), which sends one GetDocuments packet, filters the reply
 * locally and passes it to the second Print overload; that overload fills the grid, or builds HTML
 * for the print preview, which calls back into it through PrintCallBack. State is shared through
 * the m_pInstance singleton, the chosen partner in m_iPartner, the hidden key cells of each grid
 * row and the Options/PageOrders element of COptions.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections;

partial class CPageOrders : CPage
{
	/// <summary>
	/// Set by the constructor itself before any control is built, so Instance returns this object
	/// even when a later construction step throws and is only reported.
	/// </summary>
	public static CPageOrders m_pInstance;

	// get optimal instance, if doesn't exist, create it
	public static CPageOrders					Instance	{ get { try { if(m_pInstance == null) { m_pInstance = new CPageOrders(); } } catch (Exception exc) { string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sMessage); CDebug.Write(sMessage); CDebug.SendMail("Debug report", sMessage); CDebug.Show(sMessage, CDebug.Error); } return m_pInstance; } }

	/// <summary>
	/// Print(...) serves both to reload the grid (DataGrid) and to send output to the printer
	/// (Printer). Printer has the value 2 because values count up from DataGrid = 1.
	/// </summary>
	public enum					PrintType								{ DataGrid = 1, Printer }

	// refresh on page selected flag
	public bool					m_bRefreshOnPageSelected				= false;
	/////////////////////
	// private members //
	/////////////////////
	// main table
	public CPanel				m_pLayout;
	/// <summary>
	/// Each row carries hidden iComputer/iSequence keys and the XML element it was built from, in
	/// pXmlDocument. Every menu action reads the order it works on from these cells, not from the
	/// visible text.
	/// </summary>
	public CDataGridView		m_pDataGrid;
	// context menu
	public ContextMenuStrip		m_pMenu;
	// filter criteria
	public CComboBox			m_pCompany;
	public Hashtable			m_pCompanies;
	/// <summary>
	/// Refilled from the selected company whenever m_pCompany changes, before the list is reloaded.
	/// </summary>
	public CComboBox			m_pOffice;
	public Hashtable			m_pOffices;
	/// <summary>
	/// Refilled from the selected office whenever m_pOffice or m_pCompany changes; its own change
	/// only reloads the list.
	/// </summary>
	public CComboBox			m_pCashier;
	/// <summary>
	/// Compared through CDate.Date, whether the range is sent to the service or checked on
	/// pServiced after the reply.
	/// </summary>
	public CDateTimePicker		m_pFromDate;
	public CCommunicationDocument	m_pROffices;
	/// <summary>
	/// Compared through CDate.EndOfDate in both filter modes, so the end of the range is widened by
	/// that helper.
	/// </summary>
	public CDateTimePicker		m_pToDate;
	/// <summary>
	/// When checked, Print drops orders whose bRealized attribute converts to true. Orders with no
	/// bRealized attribute are always kept.
	/// </summary>
	public CCheckBox			m_pNonRealizedOnly;
	/// <summary>
	/// Shows only the title of the chosen partner. The id used in requests is kept in m_iPartner,
	/// and OnValueChanged rewrites this box after each search.
	/// </summary>
	public CTextBox				m_pPartnerSearch;
	/// <summary>
	/// Declared as ValueType, so it holds a boxed value or null.
	/// </summary>
	public ValueType			m_iPartner;
	/// <summary>
	/// Its value decides where the date range is applied. "pCreated" sends the range with the
	/// request. Any other value, including null, filters the reply on pServiced on the client.
	/// </summary>
	public CComboBox			m_pDateColumn;

	// constructor
	public						CPageOrders										()
	{
		// Every construction step sits in one try. The first exception skips every step after it,
		// so later controls stay null on the instance.
		try
		{
			// check call
			if(m_pInstance != null) { return; }
			// Only the first object gets past the check above. Any later construction returns an
			// object with no controls, so callers go through Instance.
			m_pInstance			= this;

			// 1. initialize base class
			BackColor			= Color.White;
			// Text is also the heading of the printed list and is passed to
			// SetPrintPreviewDefaults, so it doubles as the report title.
			Text				= CTranslator.Translate("PageOrders" + "_" + "529C8DE3", "Naročila");
			// Hooked on the shared window manager rather than on this page, so the handler is
			// reached whatever page is currently shown.
			CWndManager.Instance.KeyDown						+= new KeyEventHandler(OnKeyDown);
			// OnPageSelected reloads only while m_bRefreshOnPageSelected is true. Print(PrintType,
			// bool) sets the flag back to false after a completed run.
			PageSelected										+= new EventHandler(OnPageSelected);
			// 2. create layout
			m_pLayout											= new CPanel();
			// Every id in this markup must match a m_pLayout["..."] lookup below. The left column
			// is 240px: a flexible label cell plus a 140px editor cell. The date title cells are
			// left empty here.
			m_pLayout.Initialize("<table>" +
									"<tr height=\"*\">" +
										"<td width=\"240px\" valign=\"top\">" +
											"<table>" +
												"<tr height=\"22px\">" +
													"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageOrders" + "_" + "COMPANY", "Podjetje")) + "</td>" +
													"<td width=\"140px\" id=\"pCompany\"></td>" +
												"</tr>" +
												"<tr height=\"22px\">" +
													"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageOrders" + "_" + "OFFICE", "Poslovalnica")) + "</td>" +
													"<td width=\"140px\" id=\"pOffice\"></td>" +
												"</tr>" +
												"<tr height=\"22px\">" +
													"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageOrders" + "_" + "CASHIER", "Blagajna")) + "</td>" +
													"<td width=\"140px\" id=\"pCashier\"></td>" +
												"</tr>" +
												"<tr height=\"21px\">" +
													"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageOrders" + "_" + "PARTNER", "Partner")) + "</td>" +
													"<td width=\"140px\" id=\"pPartnerSearch\"></td>" +
												"</tr>" +
												"<tr height=\"22px\">" +
													"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageOrders" + "_" + "547F1DF4", "Vrsta datuma")) + "</td>" +
													"<td width=\"140px\" id=\"pDateColumn\"></td>" +
												"</tr>" +
												"<tr height=\"22px\" id=\"pFromDateContainer\">" +
													"<td width=\"*\" id=\"pFromDateTitle\">" + "" + "</td>" +
													"<td width=\"140px\" id=\"pFromDate\"></td>" +
												"</tr>" +
												"<tr height=\"22px\" id=\"pToDateContainer\">" +
													"<td width=\"*\" id=\"pToDateTitle\">" + "" + "</td>" +
													"<td width=\"140px\" id=\"pToDate\"></td>" +
												"</tr>" +
												"<tr height=\"22px\">" +
													"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageOrders" + "_" + "529C9191", "Prikaži samo nerealizirane")) + "</td>" +
													"<td width=\"20px\" id=\"pNonRealizedOnly\"></td>" +
												"</tr>" +
											"</table>" +
										"</td>" +
										"<td width=\"*\" id=\"pDataGrid\"></td>" +
									"</tr>" +
								"</table>");
			// The layout panel must be a child of the page before its cells are filled. Every
			// later control is nested inside one of its id cells.
			Controls.Add(m_pLayout);

			// 3. add controls
			// checkbox
			m_pNonRealizedOnly									= new CCheckBox();
			// Cells are looked up by the ids declared in the layout string above.
			m_pLayout["pNonRealizedOnly"].Controls.Add(m_pNonRealizedOnly);
			// All filter controls share OnValueChanged, so a change in any of them goes through
			// the same path.
			m_pNonRealizedOnly.ValueChanged						+= new EventHandler(OnValueChanged);
			// text boxes
			m_pPartnerSearch									= new CTextBox(typeof(string));
			// Shares the page-level key handler that is also hooked on the window manager.
			m_pPartnerSearch.KeyDown							+= new KeyEventHandler(OnKeyDown);
			m_pLayout["pPartnerSearch"].Controls.Add(m_pPartnerSearch);
			m_pPartnerSearch.m_bSelectAll						= true;
			// A partner change goes through OnValueChanged, which opens the partner search dialog
			// with the typed text and then reloads the list.
			m_pPartnerSearch.ValueChanged						+= new EventHandler(OnValueChanged);
			// combo boxes
			m_pCompany											= new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			// A company change makes OnValueChanged refill both the office and the cashier
			// selector, with their events off, before one reload.
			m_pCompany.ValueChanged								+= new EventHandler(OnValueChanged);
			m_pOffice											= new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			// An office change refills only the cashier selector before the reload.
			m_pOffice.ValueChanged								+= new EventHandler(OnValueChanged);
			m_pCashier											= new CComboBox();
			m_pLayout["pCashier"].Controls.Add(m_pCashier);
			// A cashier change has no dependent selector and only reloads the list.
			m_pCashier.ValueChanged								+= new EventHandler(OnValueChanged);
			m_pDateColumn										= new CComboBox();
			// The item keys "pCreated" and "pServiced" are the same names as the date columns
			// added to the grid below; keep the two in step.
			m_pDateColumn.Items.Add(new CComboBoxItem("pCreated", CTranslator.Translate("PageOrders" + "_" + "547F1EA3", "Datum izdaje dokumenta")));
			// When this item is chosen, the request carries no date range. Print then filters the
			// reply on each order's pServiced attribute instead.
			m_pDateColumn.Items.Add(new CComboBoxItem("pServiced", CTranslator.Translate("PageOrders" + "_" + "547F1EA7", "Datum naročila")));
			// Set before ValueChanged is hooked, so this initial selection does not raise
			// OnValueChanged.
			m_pDateColumn.SelectedIndex							= 0;
			m_pLayout["pDateColumn"].Controls.Add(m_pDateColumn);
			// Hooked last, so adding the control to its cell and the initial selection raise no
			// reload.
			m_pDateColumn.ValueChanged							+= new EventHandler(OnValueChanged);
			// context menu
			m_pMenu												= new ContextMenuStrip();
			// OnOpening cancels the menu when no row is current. Otherwise it sets which items are
			// enabled for that row and refreshes the Settings and Display sub-items.
			m_pMenu.Opening										+= new System.ComponentModel.CancelEventHandler(OnOpening);
			// - submit menu items
			// - - print document item
			CToolStripMenuItem pItem								= new CToolStripMenuItem();
			// Menu items are found by Name (see Items["Export"], Items["Settings"] below), so
			// names must stay unique within their level.
			pItem.Name											= "PrintDocument";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "4BBF1D07", "Ponovni tisk");
			// The MenuEventHandler overload of OnSubmit switches on pItem.Name. A renamed item no
			// longer reaches its action unless the case label changes with it.
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			m_pMenu.Items.Add(pItem);
			// - - send mail item
			pItem												= new CToolStripMenuItem();
			pItem.Name											= "SendMail";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "4E3076EE", "Pošlji na e-mail");
			// Has no Submit handler; this item only reacts to DropDownOpening.
			pItem.DropDownOpening								+= new EventHandler(OnDropDownOpening);
			// OnDropDownOpening fills this item's drop-down with mail targets each time it opens.
			// OnOpening adds a placeholder entry so the drop-down can open at all.
			m_pMenu.Items.Add(pItem);
			// - - ---------------------------
			ToolStripItem pColumn								= m_pMenu.Items.Add("-");
			// Separators are named as well, so they can be looked up by name like the other items.
			pColumn.Name										= "EmptySpace1";
			// - - set realized item
			pItem												= new CToolStripMenuItem();
			// Enabled only when the current row is not realized. It applies to every selected row,
			// not just the current one.
			pItem.Name											= "Realized";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "529C8FF8", "Označi kot realizirano");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			m_pMenu.Items.Add(pItem);
			// - - unset realized item
			pItem												= new CToolStripMenuItem();
			// Enabled only when the current row is realized. Submitting it removes pRealizedDate
			// from each selected order.
			pItem.Name											= "UnRealized";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "529C9000", "Označi kot nerealizirano");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			m_pMenu.Items.Add(pItem);
			// - - change realized date
			pItem												= new CToolStripMenuItem();
			// Enabled only for a realized row. It edits the current row only, through the shared
			// input dialog.
			pItem.Name											= "RealizedDate";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "529C901A", "Spremeni datum realizacije");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			m_pMenu.Items.Add(pItem);
			// - - ---------------------------
			pColumn												= m_pMenu.Items.Add("-");
			pColumn.Name										= "EmptySpace2";
			// - - create acceptance list
			pItem												= new CToolStripMenuItem();
			// On submit this opens the acceptance dialog with the current order as source. The
			// DropDownOpening hook returns at once for any item other than SendMail.
			pItem.Name											= "CreateAcceptance";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "53E89FF6", "Kreiraj prevzemni list");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			// This item reacts both to a direct click and to its drop-down opening.
			pItem.DropDownOpening								+= new EventHandler(OnDropDownOpening);
			m_pMenu.Items.Add(pItem);
			// - - create packet
			pItem												= new CToolStripMenuItem();
			// Disabled when the current row already has a production order linked to it, shown by
			// its bTargetPacket cell.
			pItem.Name											= "CreatePacket";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "55D1A10E", "Kreiraj proizvodni nalog");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			pItem.DropDownOpening								+= new EventHandler(OnDropDownOpening);
			m_pMenu.Items.Add(pItem);
			// - - create packing list
			pItem												= new CToolStripMenuItem();
			// Needs a partner and at least one item on the stored order; both are checked in
			// CreatePackingList before the user is asked.
			pItem.Name											= "CreatePackingList";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "54C0F6AB", "Kreiraj dobavnico");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			pItem.DropDownOpening								+= new EventHandler(OnDropDownOpening);
			m_pMenu.Items.Add(pItem);
			// - - ---------------------------
			pColumn												= m_pMenu.Items.Add("-");
			pColumn.Name										= "EmptySpace3";
			// - - internal notices
			pItem												= new CToolStripMenuItem();
			// Edits only the current row's sInternalNotice. An empty answer removes the attribute.
			pItem.Name											= "InternalNotice";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "4C8F85B0", "Interne opombe");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			m_pMenu.Items.Add(pItem);
			// - - goto cashier item
			pItem												= new CToolStripMenuItem();
			// Takes every selected row, falling back to the current row, and hands their keys to
			// the cashier page.
			pItem.Name											= "OpenCashier";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "4BBF1D09", "Odpri v blagajni kot nov dokument");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			pItem.DropDownOpening								+= new EventHandler(OnDropDownOpening);
			m_pMenu.Items.Add(pItem);
			// - - storno document item
			pItem												= new CToolStripMenuItem();
			// Refused when the row is itself a storno or a storno referring to it already exists.
			pItem.Name											= "Storno";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "4BBF1D0D", "Storno dokumenta");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			m_pMenu.Items.Add(pItem);
			// - - un-storno document item
			pItem												= new CToolStripMenuItem();
			// Deletes the storno document that refers to the current order. It does nothing when
			// none exists.
			pItem.Name											= "UnStorno";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "4BBF1D0F", "Razveljavi storno dokumenta");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			m_pMenu.Items.Add(pItem);
			// - - export
			CToolStripMenuItem pExport							= new CToolStripMenuItem();
			// The parent item gets no Submit handler; only its child item is hooked to OnSubmit.
			pExport.Name										= "Export";
			pExport.Text										= CTranslator.Translate("PageOrders" + "_" + "53876106", "Izvoz");
			m_pMenu.Items.Add(pExport);
			// - - - carpe diem
			pItem												= new CToolStripMenuItem();
			pItem.Name											= "ExportCarpeDiem";
			pItem.Text											= "Carpe Diem";
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			(m_pMenu.Items["Export"] as CToolStripMenuItem).DropDownItems.Add(pItem);
			// - - ---------------------------
			pColumn												= m_pMenu.Items.Add("-");
			pColumn.Name										= "EmptySpace4";
			// - - settings item
			CToolStripMenuItem pSmallMenu						= new CToolStripMenuItem();
			// Holds the default date rules that InitializePage reads from the options.
			pSmallMenu.Name										= "Settings";
			pSmallMenu.Text										= CTranslator.Translate("PageOrders" + "_" + "54C0DCC6", "Nastavitve");
			m_pMenu.Items.Add(pSmallMenu);
			// - - - default from date item
			CToolStripMenuItem pItem1							= new CToolStripMenuItem();
			pItem1.Name											= "DefaultDateFrom";
			pItem1.Text											= CTranslator.Translate("PageOrders" + "_" + "54C0DD10", "Privzeta vrednost datuma od");
			(m_pMenu.Items["Settings"] as CToolStripMenuItem).DropDownItems.Add(pItem1);
			// - - - - default from date - first day item
			pItem												= new CToolStripMenuItem();
			// Clears iDefaultDateFromLastDays, so the from date falls back to the first day of the
			// month.
			pItem.Name											= "DefaultDateFromFirstDayInMonth";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "54C0DD45", "Prvi dan v mesecu");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			((m_pMenu.Items["Settings"] as CToolStripMenuItem).DropDownItems["DefaultDateFrom"] as CToolStripMenuItem).DropDownItems.Add(pItem);
			// - - - - default from date - last days item
			pItem												= new CToolStripMenuItem();
			// Its text is left empty here because OnOpening rebuilds it on every menu opening with
			// the stored day count, or "..." when none is stored.
			pItem.Name											= "DefaultDateFromLastDays";
			pItem.Text											= "";
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			((m_pMenu.Items["Settings"] as CToolStripMenuItem).DropDownItems["DefaultDateFrom"] as CToolStripMenuItem).DropDownItems.Add(pItem);
			// - - default to date item
			CToolStripMenuItem pItem2							= new CToolStripMenuItem();
			pItem2.Name											= "DefaultDateTo";
			pItem2.Text											= CTranslator.Translate("PageOrders" + "_" + "54C0DD10", "Privzeta vrednost datuma od");
			(m_pMenu.Items["Settings"] as CToolStripMenuItem).DropDownItems.Add(pItem2);
			// - - - default to date - last day item
			pItem												= new CToolStripMenuItem();
			// Clears iDefaultDateToNextDays, so the to date falls back to the last day of the
			// month at 23:59:59.
			pItem.Name											= "DefaultDateToLastDayInMonth";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "54C0F117", "Zadnji dan v mesecu");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			((m_pMenu.Items["Settings"] as CToolStripMenuItem).DropDownItems["DefaultDateTo"] as CToolStripMenuItem).DropDownItems.Add(pItem);
			// - - - default to date - next days item
			pItem												= new CToolStripMenuItem();
			// Text is also set in OnOpening, from the stored iDefaultDateToNextDays value.
			pItem.Name											= "DefaultDateToNextDays";
			pItem.Text											= "";
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			((m_pMenu.Items["Settings"] as CToolStripMenuItem).DropDownItems["DefaultDateTo"] as CToolStripMenuItem).DropDownItems.Add(pItem);
			// - - display item
			pSmallMenu											= new CToolStripMenuItem();
			// Its items toggle optional grid columns. Their check marks are taken from the
			// columns' current visibility in OnOpening.
			pSmallMenu.Name										= "Display";
			pSmallMenu.Text										= CTranslator.Translate("PageOrders" + "_" + "4E4CEBE8", "Prikazuj");
			m_pMenu.Items.Add(pSmallMenu);
			// - - - display partners cost center
			pItem												= new CToolStripMenuItem();
			// Toggles the sPartnersCostCenter column and stores the new state as
			// bDisplayPartnersCostCenter.
			pItem.Name											= "DisplayPartnersCostCenter";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "54D923B9", "Stroškovno mesto partnerja");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			(m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems.Add(pItem);
			// - - - display group document pages
			pItem												= new CToolStripMenuItem();
			// Toggles both target-packet columns together under the single option
			// bDisplayTargetPacketDocument.
			pItem.Name											= "DisplayTargetPacketDocument";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "55D5D3DE", "Proizvodni nalog iz naročila");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			(m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems.Add(pItem);
			// datagrid
			m_pDataGrid											= new CDataGridView();
			m_pDataGrid.AllowUserToAddRows						= false;
			m_pDataGrid.AllowUserToDeleteRows					= false;
			m_pDataGrid.AllowUserToResizeRows					= false;
			// Rows grow to fit their tallest cell. This works with the multi-line internal notice
			// column.
			m_pDataGrid.AutoSizeRowsMode						= DataGridViewAutoSizeRowsMode.AllCells;
			// The grid is only a view; every change is sent to the service and followed by a full
			// reload.
			m_pDataGrid.ReadOnly								= true;
			// A double click anywhere on the grid opens the current row in the print preview
			// through PrintDocument.
			m_pDataGrid.DoubleClick								+= new EventHandler(OnDoubleClick);
			// The same menu object also gets OnOpening. Opening it on an empty grid is cancelled
			// there.
			m_pDataGrid.ContextMenuStrip						= m_pMenu;
			// With multi-select on, menu actions may face several selected rows at once.
			m_pDataGrid.MultiSelect								= true;
			// The grid shows a summary, which sums the columns flagged with m_bSummary (only
			// iTotal here).
			m_pDataGrid.m_bSummary								= true;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			// - - add columns
			// hidden
			CDataGridViewTextBoxColumn pColumn1					= new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
			pColumn1.Visible									= false;
			pColumn1.Frozen										= true;
			m_pDataGrid.Columns.Add(pColumn1);
			CDataGridViewTextBoxColumn pColumn2					= new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
			pColumn2.Visible									= false;
			pColumn2.Frozen										= true;
			m_pDataGrid.Columns.Add(pColumn2);
			// Typed as object because it holds the document itself rather than text.
			CDataGridViewTextBoxColumn pColumn3					= new CDataGridViewTextBoxColumn("pXmlDocument", "pXmlDocument", typeof(object), null);
			pColumn3.Visible									= false;
			pColumn3.Frozen										= true;
			m_pDataGrid.Columns.Add(pColumn3);
			// Hidden. Filled from the document's iStatus but not read anywhere else on this page.
			CDataGridViewTextBoxColumn pColumn4					= new CDataGridViewTextBoxColumn("iStatus", "iStatus", typeof(int), null);
			pColumn4.Visible									= false;
			pColumn4.Frozen										= true;
			m_pDataGrid.Columns.Add(pColumn4);
			// - - displayed
			CDataGridViewTextBoxColumn pColumn5					= new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageOrders" + "_" + "DOCUMENT", "Dokument"), typeof(string), null);
			pColumn5.m_bMarked									= true;
			pColumn5.Frozen										= true;
			pColumn5.Width										= 100;
			pColumn5.m_bSortable								= true;
			m_pDataGrid.Columns.Add(pColumn5);
			// - - created date
			CDataGridViewTextBoxColumn pColumn1a				= new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageOrders" + "_" + "DATE", "Datum izdaje dokumenta"), typeof(DateTime), "dd.MM.yyyy");
			pColumn1a.Width										= 70;
			pColumn1a.m_bSortable								= true;
			m_pDataGrid.Columns.Add(pColumn1a);

			// - - serviced date
			CDataGridViewTextBoxColumn pColumn1b				= new CDataGridViewTextBoxColumn("pServiced", CTranslator.Translate("PageOrders" + "_" + "54D8A33D", "Datum naročila"), typeof(DateTime), "dd.MM.yyyy");
			pColumn1b.Width										= 70;
			pColumn1b.m_bSortable								= true;
			m_pDataGrid.Columns.Add(pColumn1b);
			// - - company
			CDataGridViewTextBoxColumn pColumn6					= new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageOrders" + "_" + "4E0497BE", "Podjetje"), typeof(string), null);
			pColumn6.Width										= 120;
			m_pDataGrid.Columns.Add(pColumn6);
			// - - office
			CDataGridViewTextBoxColumn pColumn7					= new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageOrders" + "_" + "4E0497C1", "Poslovalnica"), typeof(string), null);
			pColumn7.Width										= 120;
			m_pDataGrid.Columns.Add(pColumn7);
			// - - partner
			CDataGridViewTextBoxColumn pColumn8					= new CDataGridViewTextBoxColumn("sPartnerTitle", CTranslator.Translate("PageOrders" + "_" + "PARTNER", "Partner"), typeof(string), null);
			pColumn8.Width										= 140;
			pColumn8.m_bSortable								= true;
			m_pDataGrid.Columns.Add(pColumn8);
			// - - partners cost center
			CDataGridViewTextBoxColumn pColumn8a				= new CDataGridViewTextBoxColumn("sPartnersCostCenter", CTranslator.Translate("PageOrders" + "_" + "54D924BF", "Stroškovno mesto"), typeof(string), null);
			pColumn8a.Width										= 140;
			pColumn8a.m_bSortable								= true;
			m_pDataGrid.Columns.Add(pColumn8a);
			// - - total
			CDataGridViewTextBoxColumn pColumn9					= new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageOrders" + "_" + "4BBF240D", "Vrednost"), typeof(decimal), "N2");
			pColumn9.Width										= 70;
			pColumn9.m_bSortable								= true;
			pColumn9.m_bSummary									= true;
			m_pDataGrid.Columns.Add(pColumn9);
			// - - realized
			CDataGridViewCheckBoxColumn pColumn10				= new CDataGridViewCheckBoxColumn("bRealized", CTranslator.Translate("PageOrders" + "_" + "529C9035", "Realizirano"));
			pColumn10.Width										= 70;
			// WinForms check box columns default to NotSortable, so sorting is switched on
			// explicitly. bTargetPacket below gets no such setting and cannot be sorted.
			pColumn10.SortMode									= DataGridViewColumnSortMode.Automatic;
			m_pDataGrid.Columns.Add(pColumn10);
			// - - realized date
			CDataGridViewTextBoxColumn pColumn11				= new CDataGridViewTextBoxColumn("pRealizedDate", CTranslator.Translate("PageOrders" + "_" + "529C9040", "Datum realizacije"), typeof(DateTime), "dd.MM.yyyy");
			pColumn11.Width										= 80;
			pColumn11.SortMode									= DataGridViewColumnSortMode.Automatic;
			m_pDataGrid.Columns.Add(pColumn11);

			// - - target packet flag
			CDataGridViewCheckBoxColumn pTargetPacketFlag		= new CDataGridViewCheckBoxColumn("bTargetPacket", CTranslator.Translate("PageOrders" + "_" + "55D5D412", "Proizvodni nalog iz naročila"));
			pTargetPacketFlag.Width								= 100;
			m_pDataGrid.Columns.Add(pTargetPacketFlag);

			// - - target packet document code
			CDataGridViewTextBoxColumn pTargetPacketDocument	= new CDataGridViewTextBoxColumn("sTargetPacketDocument", CTranslator.Translate("PageOrders" + "_" + "55D5D701", "Št. proizvodnega naloga"), typeof(string), null);
			pTargetPacketDocument.Width							= 100;
			m_pDataGrid.Columns.Add(pTargetPacketDocument);

			// - - internal notice
			CDataGridViewTextBoxColumn pColumn12				= new CDataGridViewTextBoxColumn("sInternalNotice", CTranslator.Translate("PageOrders" + "_" + "4C8F878E", "Interne opombe"), typeof(string), null);
			pColumn12.Width										= 200;
			// Multi-line text, combined with AutoSizeRowsMode.AllCells, lets a long internal note
			// make its row taller.
			pColumn12.m_bMultiLine								= true;
			pColumn12.SortMode									= DataGridViewColumnSortMode.Automatic;
			m_pDataGrid.Columns.Add(pColumn12);

			// 4. initialize range selectors
			m_pFromDate											= new CDateTimePicker();
			m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
			// First day of the current month at 00:00:00. Set before ValueChanged is hooked, so
			// filling in the defaults raises no reload.
			m_pFromDate.Value									= new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
			m_pFromDate.ValueChanged							+= new EventHandler(OnValueChanged);
			m_pToDate											= new CDateTimePicker();
			m_pLayout["pToDate"].Controls.Add(m_pToDate);
			// Last day of the current month at 23:59:59, so the whole last day is included.
			// DaysInMonth gives 30 for a 30-day month and 29 for February in a leap year.
			m_pToDate.Value										= new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
			// Hooked after the value is set; later changes made with m_bEventsDisabled set are
			// meant to stay silent as well.
			m_pToDate.ValueChanged								+= new EventHandler(OnValueChanged);

			// 5. create shortcuts container
			CPanel pShortcutsContainer							= new CPanel();
			// - initialize layout
			pShortcutsContainer.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
			// - assign to wnd manager
			m_pShortcutsContainer								= pShortcutsContainer;
			// - add flow panel
			FlowLayoutPanel pFlow								= new FlowLayoutPanel();
			// The flow panel fills the single shortcut cell, so buttons added to it line up in a
			// row.
			pFlow.Dock											= DockStyle.Fill;
			pShortcutsContainer["pShortcuts"].Controls.Add(pFlow);
			// - shortcuts
			CButton pShortcut									= CWndManager.Instance.AddShortcutButton(pFlow, Keys.F5, CTranslator.Translate("PageOrders" + "_" + "52383B1D", "išči dokument"));
			// The button is labelled for F5, which OnKeyDown handles as a reload of the list.
			pShortcut.Width										= 90;
		}
		catch(Exception exc)
		{
			// The message joins the exception's own trace with the current call stack. It is
			// logged, mailed and shown, and construction then stops, leaving a partly built page
			// as the instance.
			string sMessage										= exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
		finally
		{
		}
	}

	// destructor
	void						CPageOrders_Destructor							()
	{
		// The body is empty; Dispose calls this only on an explicit dispose, before the base
		// cleanup.
		try
		{
		}
		catch(Exception exc)
		{
			string sMessage										= exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
		finally
		{
		}
	}

	// event handlers
	// - initialize buttons
	public override void			InitializeButtons								()
	{
		try
		{
			// Base buttons are set up first; Print is then shown for this page on top of them.
			// Controls["Print"] yields null if no such button exists, and the resulting exception
			// lands in the catch below.
			base.InitializeButtons();
			CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
		}
		catch(Exception exc)
		{
			string sMessage										= exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	// print document
	public static StringBuilder	PrintCallBack									(object pData)
	{
		// pData must be an object[] holding a CCommunicationDocument at [0] and a Hashtable at
		// [1]. Any other shape leads to null values or an exception, and the method returns null.
		try
		{
			// get params
			object[] pParams									= pData as object[];
			// Index 0 is the filtered orders and index 1 the production order map, the same pair
			// that Print(PrintType, bool) passed to SetCallBack.
			CCommunicationDocument pDocument					= pParams[0] as CCommunicationDocument;
			Hashtable pDocuments								= pParams[1] as Hashtable;

			// save display options
			// - group by partners
			if(CWndPrintPreview.Instance.GetDisplayColumn("bGroupByPartners") != null)
			{
				// The preview's check box states are stored so that Print offers them again as
				// defaults next time. If Options/PageOrders is missing, the element is null and
				// SetAttribute throws into the catch below, so nothing prints.
				COptions.m_pOptions["Options"]["PageOrders"].SetAttribute("bGroupByPartners", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("bGroupByPartners").Checked));
			}
			// - group display options
			if(CWndPrintPreview.Instance.GetDisplayColumn("bSummaryOnly") != null)
			{
				COptions.m_pOptions["Options"]["PageOrders"].SetAttribute("bSummaryOnly", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("bSummaryOnly").Checked));
			}
			if(CWndPrintPreview.Instance.GetDisplayColumn("bDisplayItems") != null)
			{
				COptions.m_pOptions["Options"]["PageOrders"].SetAttribute("bDisplayItems", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("bDisplayItems").Checked));
			}
			// - save options
			COptions.SaveOptions();

			// print document
			StringBuilder pMessage								= null;
			// Called on the static Instance, which creates the page if it does not exist yet.
			Instance.Print(PrintType.Printer, pDocument, pDocuments, ref pMessage);
			// pMessage now holds the HTML list built by the Printer branch of the overload, and
			// the preview shows it.
			return pMessage;
		}
		catch(Exception exc)
		{
			string sMessage										= exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
		// Reached only after an exception, so the preview gets no content.
		return null;
	}

	// - submit
	public override void			OnSubmit										(object objReceiver, EventArgs pParams)
	{
		try
		{
			// check if target
			if(m_pParent == null || m_pParent.SelectedPage != this) { return; }
			// toolbar
			// - - print
			if(objReceiver == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
			{
				// Prints the current grid rows to the printer. base.OnSubmit still runs afterwards
				// for every receiver, including Print.
				Print(PrintType.Printer, true);
			}
			// do base routine
			base.OnSubmit(objReceiver, pParams);
		}
		catch(Exception exc)
		{
			string sMessage										= exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/// <summary>
	/// Reacts only to the grid, since the handler receives its own sender.
	/// </summary>
	public void					OnDoubleClick									(object objReceiver, EventArgs pParams)
	{
		try
		{
			// check if target
			if(objReceiver == m_pDataGrid)
			{
				// Opens the current row in the print preview, or reports that no document is
				// selected.
				PrintDocument();
			}
		}
		catch(Exception exc)
		{
			string sMessage										= exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/// <summary>
	/// Lets other code ask for a reload the next time this page is shown, by setting
	/// m_bRefreshOnPageSelected, without reloading at once.
	/// </summary>
	public void					OnPageSelected									(object objReceiver, EventArgs pParams)
	{
		try
		{
			// check page reload
			if(m_bRefreshOnPageSelected)
			{
				// Fetches again; Print clears the flag after a completed run, so the next
				// selection does not reload unless the flag is set again.
				Print(PrintType.DataGrid, true);
			}
		}
		catch(Exception exc)
		{
			string sMessage										= exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	// sends a request to the service (errors already reported by CManager.Send give null)
	private static CCommunicationDocument	Send									(CCommunicationDocument pSend)
	{
		// Every service request of the page goes through this. The "as" cast also gives null when
		// the reply is of another type, and callers treat null as "stop".
		return CManager.Send(CManager.m_pSession, pSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
	}

	// report an exception the way the page does
	private static void			Report											(Exception exc)
	{
		// The message holds the exception's own trace and the current call stack. It is logged,
		// written, mailed and shown to the user.
		string sMessage										= exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
		CDebug.Debug(sMessage);
		CDebug.Write(sMessage);
		CDebug.SendMail("Debug report", sMessage);
		CDebug.Show(sMessage, CDebug.Error);
	}

	// an option of the page (Options/PageOrders), or the default when not set
	private static bool			Option											(string sName, bool bDefault)
	{
		// The indexers give null when Options or PageOrders is missing; the check below then falls
		// back to the default.
		System.Xml.XmlElement pOptions						= COptions.m_pOptions["Options"]["PageOrders"];
		// Example: Option("bDisplayPartnersCostCenter", true) gives true until the Display menu
		// first stores a value. A missing element and an empty attribute give the same result.
		if(pOptions == null || pOptions.GetAttribute(sName) == "") { return bDefault; }
		return (bool)CXml.XmlToObj(typeof(bool), pOptions.GetAttribute(sName));
	}

	// - initialize page: filters (with their events off), default dates and the list
	public override void			InitializePage									()
	{
		// Filters are filled and dates set with events off, so none of these assignments reaches
		// OnValueChanged. The list is then loaded once at the end.
		try
		{
			m_pCompany.m_bEventsDisabled						= true;
			m_pOffice.m_bEventsDisabled							= true;
			m_pCashier.m_bEventsDisabled						= true;
			m_pFromDate.m_bEventsDisabled						= true;
			m_pToDate.m_bEventsDisabled							= true;

			// The order matters: offices are filled for the company just chosen, and cashiers for
			// that office.
			CPageReminders.FillSelector(m_pCompany, CTranslator.Translate("PageOrders" + "_" + "ALLCOMPANIES", "Vsa podjetja"), "GetCompanies", null, null, "Company");
			CPageReminders.FillSelector(m_pOffice, CTranslator.Translate("PageOrders" + "_" + "ALLOFFICES", "Vse poslovalnice"), "GetOffices", "iCompany", m_pCompany.m_pValue, "Office");
			CPageReminders.FillSelector(m_pCashier, CTranslator.Translate("PageOrders" + "_" + "ALLCASHIERS", "Vse blagajne"), "GetCashiers", "iOffice", m_pOffice.m_pValue, "Cashier");

			// default dates (Nastavitve): first day of the month or the last iDefaultDateFromLastDays
			// days; last day of the month or the next iDefaultDateToNextDays days
			System.Xml.XmlElement pOptions						= COptions.m_pOptions["Options"]["PageOrders"];
			// Read once, so both dates come from the same instant even if the clock passes
			// midnight between them.
			DateTime pNow										= DateTime.Now;
			if(pOptions != null && pOptions.GetAttribute("iDefaultDateFromLastDays") != "")
			{
				// Example: with 7 stored, the from date is CDate.Date(now) moved back 7 days. An
				// empty attribute uses the month default below.
				m_pFromDate.Value								= CDate.Date(pNow).AddDays(-(int)CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iDefaultDateFromLastDays")));
			}
			else
			{
				m_pFromDate.Value								= new DateTime(pNow.Year, pNow.Month, 1, 0, 0, 0);
			}
			if(pOptions != null && pOptions.GetAttribute("iDefaultDateToNextDays") != "")
			{
				// Example: with 3 stored, the to date is CDate.EndOfDate of CDate.Date(now) plus 3
				// days. Zero gives the end of today.
				m_pToDate.Value									= CDate.EndOfDate(CDate.Date(pNow).AddDays((int)CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iDefaultDateToNextDays"))));
			}
			else
			{
				// DaysInMonth gives the last day, for example 28 for February in a common year, at
				// 23:59:59.
				m_pToDate.Value									= new DateTime(pNow.Year, pNow.Month, DateTime.DaysInMonth(pNow.Year, pNow.Month), 23, 59, 59);
			}
			// The title cells are written on each call, after the layout is built with them empty.
			m_pLayout["pFromDateTitle"].Label.Text				= CTranslator.Translate("PageOrders" + "_" + "FROMDATE", "Od");
			m_pLayout["pToDateTitle"].Label.Text				= CTranslator.Translate("PageOrders" + "_" + "TODATE", "Do");

			// columns switched on in Prikazuj
			m_pDataGrid.Columns["sPartnersCostCenter"].Visible	= Option("bDisplayPartnersCostCenter", true);
			m_pDataGrid.Columns["bTargetPacket"].Visible		= Option("bDisplayTargetPacketDocument", true);
			m_pDataGrid.Columns["sTargetPacketDocument"].Visible	= Option("bDisplayTargetPacketDocument", true);

			// Events are switched back on before the load, so later user changes reload the list
			// again.
			m_pCompany.m_bEventsDisabled						= false;
			m_pOffice.m_bEventsDisabled							= false;
			m_pCashier.m_bEventsDisabled						= false;
			m_pFromDate.m_bEventsDisabled						= false;
			m_pToDate.m_bEventsDisabled							= false;

			// Fetches from the service and fills the grid with the values just set.
			Print(PrintType.DataGrid, true);
		}
		catch(Exception exc)
		{
			// A failure anywhere above leaves the events of some selectors still off.
			Report(exc);
		}
	}

	// - print: reads the orders (Document iType 27) of the filters and the production orders made
	//   from them, and hands them to the grid or, through the print preview, to the printer
	public void					Print											(PrintType pPrintType, bool bFetchData)
	{
		// With bFetchData false, no request is sent and the empty containers below are shown: an
		// empty grid, or a printout with no rows.
		try
		{
			CCommunicationDocument pDocument					= new CCommunicationDocument();
			// Maps "iComputer/iSequence" of an order to the number of the production order made
			// from it.
			Hashtable pDocuments								= new Hashtable();

			if(bFetchData)
			{
				// string.Equals with the selector value: null or "pServiced" both give false,
				// which moves the date filter to the client side.
				bool bCreated									= "pCreated".Equals(m_pDateColumn.m_pValue);
				CCommunicationDocument pSend					= new CCommunicationDocument();
				System.Xml.XmlElement pGet						= pSend.CreateElement("GetDocuments");
				pSend["Packet"].AppendChild(pGet);
				pGet.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_ORDER));
				pGet.SetAttribute("iStatus", CXml.ObjToXml(3));
				// Filters left at their "all" entry pass whatever value that entry holds; the
				// service decides how it is read.
				pGet.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
				pGet.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
				pGet.SetAttribute("iCashier", CXml.ObjToXml(m_pCashier.m_pValue));
				pGet.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
				// the order date (pServiced) is compared below
				if(bCreated)
				{
					// Only the issue-date mode narrows the request. The order-date mode fetches
					// every order matching the other filters.
					pGet.SetAttribute("pFromDate", CXml.ObjToXml(CDate.Date(m_pFromDate.Value)));
					pGet.SetAttribute("pToDate", CXml.ObjToXml(CDate.EndOfDate(m_pToDate.Value)));
				}
				// Asks for Company and Office child elements, which give the grid its titles.
				// UpdateDocument strips them again before saving.
				pGet.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
				pGet.SetAttribute("bExtendCompany", CXml.ObjToXml(true));

				// the production orders, for those made from an order
				System.Xml.XmlElement pGetPackets				= pSend.CreateElement("GetDocuments");
				// A second command in the same packet. It fetches every production order with no
				// other filter, just to find those made from an order.
				pSend["Packet"].AppendChild(pGetPackets);
				pGetPackets.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_PACKET));

				CCommunicationDocument pReceive					= Send(pSend);
				// On a failed request the grid keeps its old rows, and m_bRefreshOnPageSelected
				// keeps its value.
				if(pReceive == null) { return; }

				foreach(System.Xml.XmlNode pNode in pReceive["Packet"].ChildNodes)
				{
					System.Xml.XmlElement pXmlDocument			= pNode as System.Xml.XmlElement;
					// Only Document elements count; other nodes in the reply are skipped.
					if(pXmlDocument == null || pXmlDocument.Name != "Document") { continue; }
					if(pXmlDocument.GetAttribute("iType") == CXml.ObjToXml(CCommon.DOCUMENT_PACKET))
					{
						if(pXmlDocument.GetAttribute("iSourceComputer") != "" && pXmlDocument.GetAttribute("iSourceSequence") != "")
						{
							// Example: a production order with iSourceComputer 2, iSourceSequence
							// 15, empty sDocument and iSequence 40 stores "2/15" → "40". A later
							// one with the same source overwrites it.
							pDocuments[CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iSourceComputer")) + "/" + CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iSourceSequence"))] = pXmlDocument.GetAttribute("sDocument") != "" ? pXmlDocument.GetAttribute("sDocument") : pXmlDocument.GetAttribute("iSequence");
						}
						// Production orders never reach the list itself, whatever their
						// attributes.
						continue;
					}
					if(!bCreated)
					{
						object pServiced						= CXml.XmlToObj(typeof(DateTime), pXmlDocument.GetAttribute("pServiced"));
						// Example: with a range from the 1st to the 31st, an order serviced on the
						// 5th at 10:00 is kept. One with no pServiced, giving null, is dropped.
						if(pServiced == null || (DateTime)pServiced < CDate.Date(m_pFromDate.Value) || (DateTime)pServiced > CDate.EndOfDate(m_pToDate.Value)) { continue; }
					}
					// Applied after the date test; orders without bRealized count as not realized
					// and stay.
					if(m_pNonRealizedOnly.Checked && pXmlDocument.GetAttribute("bRealized") != "" && (bool)CXml.XmlToObj(typeof(bool), pXmlDocument.GetAttribute("bRealized"))) { continue; }
					// ImportNode with deep = true copies the element with its items and extended
					// children into the result, so the reply can be dropped.
					pDocument["Packet"].AppendChild(pDocument.ImportNode(pXmlDocument, true));
				}
			}

			if(pPrintType == PrintType.Printer)
			{
				// Display columns are rebuilt on every print, with defaults from the options
				// PrintCallBack stored last time.
				CWndPrintPreview.Instance.ClearDisplayColumns();
				CWndPrintPreview.Instance.AddDisplayColumn("bGroupByPartners", CTranslator.Translate("PageOrders" + "_" + "GROUPBYPARTNERS", "Združi po partnerjih"), Option("bGroupByPartners", false));
				CWndPrintPreview.Instance.AddDisplayColumn("bSummaryOnly", CTranslator.Translate("PageOrders" + "_" + "SUMMARYONLY", "Samo povzetek"), Option("bSummaryOnly", false));
				CWndPrintPreview.Instance.AddDisplayColumn("bDisplayItems", CTranslator.Translate("PageOrders" + "_" + "DISPLAYITEMS", "Prikaži artikle"), Option("bDisplayItems", false));
				CCommon.SetPrintPreviewDefaults(null, 1, m_iPartner, Text);
				// The callback gets the already filtered containers, so the preview prints what
				// the grid would show, without fetching again.
				CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintCallBack), new object[] { pDocument, pDocuments });
				// Modal: PrintCallBack runs inside this call, and the flag below is cleared only
				// after the dialog closes.
				CWndPrintPreview.Instance.ShowDialog();
			}
			else
			{
				StringBuilder pMessage							= null;
				Print(pPrintType, pDocument, pDocuments, ref pMessage);
			}
			// Skipped on an early return or an exception, so a pending refresh request stays in
			// place.
			m_bRefreshOnPageSelected							= false;
		}
		catch(Exception exc)
		{
			Report(exc);
		}
	}

	// - print: the orders of pDocument to the grid (DataGrid) or as an HTML list into pMessage
	//   (Printer); pDocuments has the production order made from each order ("iComputer/iSequence")
	public void					Print											(PrintType pPrintType, CCommunicationDocument pDocument, Hashtable pDocuments, ref StringBuilder pMessage)
	{
		// Only the DataGrid and Printer values are handled; any other value does nothing.
		try
		{
			System.Collections.Generic.List<System.Xml.XmlElement> aDocuments	= new System.Collections.Generic.List<System.Xml.XmlElement>();
			foreach(System.Xml.XmlNode pNode in pDocument["Packet"].ChildNodes)
			{
				// Collects the Document elements first, so both branches walk the same list in
				// reply order.
				if(pNode is System.Xml.XmlElement && pNode.Name == "Document") { aDocuments.Add(pNode as System.Xml.XmlElement); }
			}

			if(pPrintType == PrintType.DataGrid)
			{
				// The current row's key is read before the rows are cleared, so the same order can
				// be made current again after the reload.
				object iComputer								= m_pDataGrid.CurrentRow != null ? m_pDataGrid.CurrentRow.Cells["iComputer"].Value : null;
				object iSequence								= m_pDataGrid.CurrentRow != null ? m_pDataGrid.CurrentRow.Cells["iSequence"].Value : null;

				// Clearing drops the current row; without the saved key above, the selection would
				// jump to the first row.
				m_pDataGrid.Rows.Clear();
				foreach(System.Xml.XmlElement pXmlDocument in aDocuments)
				{
					// Converts both parts to int before joining, so the key matches the one built
					// from the production orders, for example "2/15".
					string sKey									= CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iComputer")) + "/" + CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iSequence"));
					// Rows.Add() returns the new row's index, so the row is added empty and filled
					// cell by cell by column name.
					DataGridViewRow pRow						= m_pDataGrid.Rows[m_pDataGrid.Rows.Add()];
					pRow.Cells["iComputer"].Value				= CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iComputer"));
					pRow.Cells["iSequence"].Value				= CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iSequence"));
					pRow.Cells["pXmlDocument"].Value			= pXmlDocument;
					pRow.Cells["iStatus"].Value					= CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iStatus"));
					pRow.Cells["sDocument"].Value				= pXmlDocument.GetAttribute("sDocument");
					pRow.Cells["pCreated"].Value				= CXml.XmlToObj(typeof(DateTime), pXmlDocument.GetAttribute("pCreated"));
					pRow.Cells["pServiced"].Value				= CXml.XmlToObj(typeof(DateTime), pXmlDocument.GetAttribute("pServiced"));
					// Uses the title of the extended Company element when present, and otherwise
					// the raw id attribute.
					pRow.Cells["iCompany"].Value				= pXmlDocument["Company"] != null ? pXmlDocument["Company"].GetAttribute("sTitle") : pXmlDocument.GetAttribute("iCompany");
					pRow.Cells["iOffice"].Value					= pXmlDocument["Office"] != null ? pXmlDocument["Office"].GetAttribute("sTitle") : pXmlDocument.GetAttribute("iOffice");
					// Orders without a Partner element get an empty partner cell and sort
					// together.
					pRow.Cells["sPartnerTitle"].Value			= pXmlDocument["Partner"] != null ? pXmlDocument["Partner"].GetAttribute("sTitle") : null;
					pRow.Cells["sPartnersCostCenter"].Value		= pXmlDocument["PartnersCostCenter"] != null ? pXmlDocument["PartnersCostCenter"].GetAttribute("sTitle") : null;
					pRow.Cells["iTotal"].Value					= CXml.XmlToObj(typeof(decimal), pXmlDocument.GetAttribute("iTotal"));
					pRow.Cells["bRealized"].Value				= pXmlDocument.GetAttribute("bRealized") != "" && (bool)CXml.XmlToObj(typeof(bool), pXmlDocument.GetAttribute("bRealized"));
					pRow.Cells["pRealizedDate"].Value			= CXml.XmlToObj(typeof(DateTime), pXmlDocument.GetAttribute("pRealizedDate"));
					// A null map, as passed by a caller without production orders, marks no row.
					pRow.Cells["bTargetPacket"].Value			= pDocuments != null && pDocuments.ContainsKey(sKey);
					// Example: the key "2/15" mapped to "40" shows 40 here. Orders with no
					// production order get null.
					pRow.Cells["sTargetPacketDocument"].Value	= pDocuments != null ? pDocuments[sKey] as string : null;
					pRow.Cells["sInternalNotice"].Value			= CXml.XmlToObj(typeof(string), pXmlDocument.GetAttribute("sInternalNotice"));

					// Both parts must equal the saved boxed values. At most one row matches, and
					// its document cell becomes current.
					if(iComputer != null && iComputer.Equals(pRow.Cells["iComputer"].Value) && iSequence != null && iSequence.Equals(pRow.Cells["iSequence"].Value))
					{
						m_pDataGrid.CurrentCell					= pRow.Cells["sDocument"];
					}
				}
			}
			else if(pPrintType == PrintType.Printer)
			{
				// Read from the preview's check boxes, which Print(PrintType, bool) added before
				// showing the dialog; a missing box counts as unchecked.
				bool bGroupByPartners							= CWndPrintPreview.Instance.GetDisplayColumn("bGroupByPartners") != null && CWndPrintPreview.Instance.GetDisplayColumn("bGroupByPartners").Checked;
				bool bSummaryOnly								= CWndPrintPreview.Instance.GetDisplayColumn("bSummaryOnly") != null && CWndPrintPreview.Instance.GetDisplayColumn("bSummaryOnly").Checked;
				bool bDisplayItems								= CWndPrintPreview.Instance.GetDisplayColumn("bDisplayItems") != null && CWndPrintPreview.Instance.GetDisplayColumn("bDisplayItems").Checked;

				// the orders by partner title when grouped, in the order of the list otherwise
				System.Collections.Generic.SortedDictionary<string, System.Collections.Generic.List<System.Xml.XmlElement>> pGroups	= new System.Collections.Generic.SortedDictionary<string, System.Collections.Generic.List<System.Xml.XmlElement>>();
				foreach(System.Xml.XmlElement pXmlDocument in aDocuments)
				{
					string sGroup								= bGroupByPartners && pXmlDocument["Partner"] != null ? pXmlDocument["Partner"].GetAttribute("sTitle") : "";
					if(!pGroups.ContainsKey(sGroup)) { pGroups[sGroup] = new System.Collections.Generic.List<System.Xml.XmlElement>(); }
					pGroups[sGroup].Add(pXmlDocument);
				}

				// The previous content of pMessage is replaced, so each callback run builds the
				// page anew.
				pMessage										= new StringBuilder();
				pMessage.Append("<h1>" + CXml.Escape(Text) + "</h1>");
				// Only the dates are shown, without the times of the range ends.
				pMessage.Append("<p>" + CDate.Date(m_pFromDate.Value).ToString("dd.MM.yyyy") + " - " + CDate.Date(m_pToDate.Value).ToString("dd.MM.yyyy") + "</p>");
				pMessage.Append("<table width=\"100%\"><tr>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageOrders" + "_" + "DOCUMENT", "Dokument")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageOrders" + "_" + "DATE", "Datum izdaje dokumenta")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageOrders" + "_" + "54D8A33D", "Datum naročila")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageOrders" + "_" + "PARTNER", "Partner")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageOrders" + "_" + "529C9035", "Realizirano")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageOrders" + "_" + "4BBF240D", "Vrednost")) + "</th></tr>");
				decimal iTotal									= 0;
				foreach(System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<System.Xml.XmlElement>> pGroup in pGroups)
				{
					decimal iGroupTotal							= 0;
					foreach(System.Xml.XmlElement pXmlDocument in pGroup.Value)
					{
						// A missing or non-numeric total counts as 0. Example: 10.50 and 4.25 give
						// a group total of 14.75.
						iGroupTotal								+= (CXml.XmlToObj(typeof(decimal), pXmlDocument.GetAttribute("iTotal")) as decimal?) ?? 0;
					}
					// The partner heading with its subtotal appears only when grouped; otherwise
					// the single "" group has no heading.
					if(bGroupByPartners)
					{
						pMessage.Append("<tr><td colspan=\"5\"><b>" + CXml.Escape(pGroup.Key) + "</b></td><td align=\"right\"><b>" + iGroupTotal.ToString("N2") + "</b></td></tr>");
					}
					iTotal										+= iGroupTotal;
					// The summary mode still adds each group to the grand total but writes no
					// order rows.
					if(bSummaryOnly) { continue; }
					foreach(System.Xml.XmlElement pXmlDocument in pGroup.Value)
					{
						// An order with no order date gets an empty cell instead of a date.
						object pServiced						= CXml.XmlToObj(typeof(DateTime), pXmlDocument.GetAttribute("pServiced"));
						bool bRealized							= pXmlDocument.GetAttribute("bRealized") != "" && (bool)CXml.XmlToObj(typeof(bool), pXmlDocument.GetAttribute("bRealized"));
						pMessage.Append("<tr><td>" + CXml.Escape(pXmlDocument.GetAttribute("sDocument")) + "</td>" +
							"<td>" + ((DateTime)CXml.XmlToObj(typeof(DateTime), pXmlDocument.GetAttribute("pCreated"))).ToString("dd.MM.yyyy") + "</td>" +
							"<td>" + (pServiced != null ? ((DateTime)pServiced).ToString("dd.MM.yyyy") : "") + "</td>" +
							"<td>" + CXml.Escape(pXmlDocument["Partner"] != null ? pXmlDocument["Partner"].GetAttribute("sTitle") : "") + "</td>" +
							"<td>" + (bRealized ? "X" : "") + "</td>" +
							"<td align=\"right\">" + ((CXml.XmlToObj(typeof(decimal), pXmlDocument.GetAttribute("iTotal")) as decimal?) ?? 0).ToString("N2") + "</td></tr>");
						// Item rows are written under their order only when the items option is
						// checked.
						if(!bDisplayItems) { continue; }
						foreach(System.Xml.XmlElement pItem in pXmlDocument.SelectNodes("Item"))
						{
							// Each item row shows cipher and title, amount with unit, and its own
							// total. Item totals are not added to any sum.
							pMessage.Append("<tr><td></td><td colspan=\"3\">" + CXml.Escape(pItem.GetAttribute("sCipher") + " " + pItem.GetAttribute("sTitle")) + "</td>" +
								"<td align=\"right\">" + ((CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iAmount")) as decimal?) ?? 0).ToString("N2") + " " + CXml.Escape(pItem.GetAttribute("sUnit")) + "</td>" +
								"<td align=\"right\">" + ((CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iTotal")) as decimal?) ?? 0).ToString("N2") + "</td></tr>");
						}
					}
				}
				// The grand total is the sum of the group totals, so it matches the sum of all
				// orders whatever the grouping.
				pMessage.Append("<tr><td colspan=\"5\"><b>" + CXml.Escape(CTranslator.Translate("PageOrders" + "_" + "TOTAL", "Skupaj")) + "</b></td><td align=\"right\"><b>" + iTotal.ToString("N2") + "</b></td></tr></table>");
			}
		}
		catch(Exception exc)
		{
			Report(exc);
		}
	}

	// - reprint / double click: the selected order in the print preview
	public void					PrintDocument									()
	{
		// Used by the menu and the double click. It opens the stored document, not the copy in the
		// grid.
		try
		{
			// Shows a message instead of throwing when the grid is empty or has no current row.
			if(m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageOrders" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
				return;
			}
			// The hidden key cells are unboxed as int; they were filled by
			// CXml.XmlToObj(typeof(int), ...) in Print.
			CDocument.PrintDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value, null);
		}
		catch(Exception exc)
		{
			Report(exc);
		}
	}

	// the selected rows, or null after telling that none is selected
	private ArrayList			SelectedRows									()
	{
		// SelectedRows holds only rows selected as a whole. When just cells are selected, the
		// current row is used instead.
		ArrayList aRows										= new ArrayList();
		foreach(DataGridViewRow pRow in m_pDataGrid.SelectedRows) { aRows.Add(pRow); }
		if(aRows.Count == 0 && m_pDataGrid.CurrentRow != null) { aRows.Add(m_pDataGrid.CurrentRow); }
		// An empty result is reported here and turned into null, so callers only check for null.
		if(aRows.Count == 0)
		{
			CDebug.Show(CTranslator.Translate("PageOrders" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
			return null;
		}
		return aRows;
	}

	// stores the order pXmlDocument (as the list read it) with what pChange sets on it
	private static bool			UpdateDocument									(System.Xml.XmlElement pXmlDocument, Action<System.Xml.XmlElement> pChange)
	{
		// Sends the order as the list loaded it. Each attribute and child is copied, so values not
		// touched by pChange are sent back as they were in the grid.
		CCommunicationDocument pSend						= new CCommunicationDocument();
		System.Xml.XmlElement pCommand						= pSend.CreateElement("UpdateDocument");
		pSend["Packet"].AppendChild(pCommand);
		foreach(System.Xml.XmlAttribute pAttribute in pXmlDocument.Attributes) { pCommand.SetAttribute(pAttribute.Name, pAttribute.Value); }
		foreach(System.Xml.XmlNode pChild in pXmlDocument.ChildNodes)
		{
			// the extended office/company/cashier elements come from the registries, not the document
			if(pChild.Name == "Office" || pChild.Name == "Company" || pChild.Name == "Cashier") { continue; }
			pCommand.AppendChild(pSend.ImportNode(pChild, true));
		}
		// pChange runs on the copy after all copying, so its settings and removals take precedence
		// over the loaded values.
		pChange(pCommand);
		// True means only that a CCommunicationDocument came back; the reply's content is not
		// examined.
		return Send(pSend) != null;
	}

	// the current order as stored, or null after telling that none is selected / it is gone
	private System.Xml.XmlElement	CurrentDocument								()
	{
		// Unlike the pXmlDocument cell, this fetches the order again, with all its items, through
		// CDocument.GetDocument.
		if(m_pDataGrid.CurrentRow == null)
		{
			CDebug.Show(CTranslator.Translate("PageOrders" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
			return null;
		}
		CCommunicationDocument pDocument					= CDocument.GetDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value);
		// A null from GetDocument returns without a message of its own here.
		if(pDocument == null) { return null; }
		if(pDocument["Packet"]["Document"] == null)
		{
			CDebug.Show(CTranslator.Translate("Document_NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);
			return null;
		}
		return pDocument["Packet"]["Document"];
	}

	// "Označi kot (ne)realizirano": the selected orders realised today, or not realised again
	private void				SetRealized										(bool bRealized)
	{
		// Works on every selected row; a null list means the user was already told that nothing is
		// selected.
		ArrayList aRows										= SelectedRows();
		if(aRows == null) { return; }
		foreach(DataGridViewRow pRow in aRows)
		{
			bool bStored									= UpdateDocument(pRow.Cells["pXmlDocument"].Value as System.Xml.XmlElement, delegate(System.Xml.XmlElement pCommand)
			{
				pCommand.SetAttribute("bRealized", CXml.ObjToXml(bRealized));
				// Realizing sets today's date; unrealizing removes the date, so the grid shows an
				// empty realisation date.
				if(bRealized) { pCommand.SetAttribute("pRealizedDate", CXml.ObjToXml(CDate.Date(DateTime.Now))); }
				else { pCommand.RemoveAttribute("pRealizedDate"); }
			});
			// The first failed update stops the loop. Orders already updated stay updated, and the
			// grid is reloaded in either case.
			if(!bStored) { break; }
		}
		Print(PrintType.DataGrid, true);
	}

	// "Spremeni datum realizacije": the realisation date of a realised order
	private void				SetRealizedDate									()
	{
		if(m_pDataGrid.CurrentRow == null)
		{
			CDebug.Show(CTranslator.Translate("PageOrders" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
			return;
		}
		// true.Equals handles a null or non-bool cell value as not realized.
		if(!true.Equals(m_pDataGrid.CurrentRow.Cells["bRealized"].Value))
		{
			CDebug.Show(CTranslator.Translate("PageOrders" + "_" + "NOTREALIZED", "Naročilo ni realizirano."), CDebug.Error);
			return;
		}
		// SetDefaults comes first because the input dialog is shared; InternalNotice sets
		// m_bMultiLine and m_bAllowNull on the same instance.
		CWndInput.Instance.SetDefaults();
		CWndInput.Instance.m_pType							= typeof(DateTime);
		CWndInput.Instance.m_pValue							= m_pDataGrid.CurrentRow.Cells["pRealizedDate"].Value;
		CWndInput.Instance.m_sDescription					= CTranslator.Translate("PageOrders" + "_" + "529C901A", "Spremeni datum realizacije");
		// Cancelling, or a value that is not a DateTime (such as null), stores nothing and skips
		// the reload.
		if(CWndInput.Instance.ShowDialog() != DialogResult.OK || !(CWndInput.Instance.m_pValue is DateTime)) { return; }
		DateTime pDate										= (DateTime)CWndInput.Instance.m_pValue;
		UpdateDocument(m_pDataGrid.CurrentRow.Cells["pXmlDocument"].Value as System.Xml.XmlElement, delegate(System.Xml.XmlElement pCommand)
		{
			// Only the date is replaced; bRealized and every other loaded value are sent back
			// unchanged.
			pCommand.SetAttribute("pRealizedDate", CXml.ObjToXml(CDate.Date(pDate)));
		});
		Print(PrintType.DataGrid, true);
	}

	// "Interne opombe": the order's internal notice
	private void				InternalNotice									()
	{
		// Works on the current row only, even when several rows are selected.
		if(m_pDataGrid.CurrentRow == null)
		{
			CDebug.Show(CTranslator.Translate("PageOrders" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
			return;
		}
		CWndInput.Instance.SetDefaults();
		CWndInput.Instance.m_pType							= typeof(string);
		CWndInput.Instance.m_bMultiLine						= true;
		// Null is allowed, so the user can clear the notice.
		CWndInput.Instance.m_bAllowNull						= true;
		CWndInput.Instance.m_pValue							= m_pDataGrid.CurrentRow.Cells["sInternalNotice"].Value;
		CWndInput.Instance.m_sDescription					= CTranslator.Translate("PageOrders" + "_" + "4C8F85B0", "Interne opombe");
		if(CWndInput.Instance.ShowDialog() != DialogResult.OK) { return; }
		string sNotice										= CWndInput.Instance.m_pValue as string;
		UpdateDocument(m_pDataGrid.CurrentRow.Cells["pXmlDocument"].Value as System.Xml.XmlElement, delegate(System.Xml.XmlElement pCommand)
		{
			// Null and the empty string both remove the attribute instead of storing an empty
			// notice.
			if(sNotice == null || sNotice == "") { pCommand.RemoveAttribute("sInternalNotice"); }
			else { pCommand.SetAttribute("sInternalNotice", CXml.ObjToXml(sNotice)); }
		});
		Print(PrintType.DataGrid, true);
	}

	// "Kreiraj prevzemni list": the goods receipt made from the current order (CWndAddAcceptance
	// loads its items through ImportDocument)
	private void				CreateAcceptance								()
	{
		if(m_pDataGrid.CurrentRow == null)
		{
			CDebug.Show(CTranslator.Translate("PageOrders" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
			return;
		}
		// Null keys make the dialog create a new document; the source keys tie it to the current
		// order.
		CWndAddAcceptance.Instance.m_iComputer				= null;
		CWndAddAcceptance.Instance.m_iSequence				= null;
		CWndAddAcceptance.Instance.m_iSourceComputer		= m_pDataGrid.CurrentRow.Cells["iComputer"].Value as ValueType;
		CWndAddAcceptance.Instance.m_iSourceSequence		= m_pDataGrid.CurrentRow.Cells["iSequence"].Value as ValueType;
		// The list is reloaded only when the dialog returns OK.
		if(CWndAddAcceptance.Instance.ShowDialog() == DialogResult.OK) { Print(PrintType.DataGrid, true); }
	}

	// "Kreiraj proizvodni nalog": a new production order in CWndAddPacket with the order's company,
	// office, storage and its items as the products made; once stored it refers to the order
	private void				CreatePacket									()
	{
		// Uses the stored order, since the items and the storage attribute are needed and the grid
		// copy may be stale.
		System.Xml.XmlElement pOrder						= CurrentDocument();
		if(pOrder == null) { return; }
		// An order without Item elements cannot give any products and is refused before the dialog
		// opens.
		if(pOrder.SelectNodes("Item").Count == 0)
		{
			CDebug.Show(CTranslator.Translate("PageOrders" + "_" + "NOITEMS", "Dokument nima artiklov."), CDebug.Error);
			return;
		}

		CWndAddPacket pDialog								= CWndAddPacket.Instance;
		// Null keys make the dialog create a new document; after OK they hold the stored
		// document's key, which is read below.
		pDialog.m_iComputer									= null;
		pDialog.m_iSequence									= null;
		// filled after the dialog's own OnLoad has emptied it
		EventHandler pFill									= delegate(object pSender, EventArgs pArgs)
		{
			try
			{
				if(pOrder.GetAttribute("iCompany") != "")
				{
					// Each selector is set before the one that depends on it is refilled: company,
					// then offices, then source office, then storages, then the storage.
					pDialog.m_pCompany.m_pValue				= CXml.XmlToObj(typeof(int), pOrder.GetAttribute("iCompany"));
					pDialog.InitializeOffices();
				}
				if(pOrder.GetAttribute("iOffice") != "")
				{
					pDialog.m_pSourceOffice.m_pValue		= CXml.XmlToObj(typeof(int), pOrder.GetAttribute("iOffice"));
					pDialog.InitializeSourceStorages();
				}
				if(pOrder.GetAttribute("iStorage") != "")
				{
					pDialog.m_pSourceStorage.m_pValue		= CXml.XmlToObj(typeof(int), pOrder.GetAttribute("iStorage"));
				}
				// The order number goes into the notice; an order without a number leaves the
				// notice null.
				pDialog.m_pNotice.m_pValue					= pOrder.GetAttribute("sDocument") == "" ? null : pOrder.GetAttribute("sDocument");
				CDataGridView pMade							= pDialog.m_pTargets[CWndAddPacket.TargetType.Made].m_pDataGrid;
				foreach(System.Xml.XmlElement pItem in pOrder.SelectNodes("Item"))
				{
					// the item with its normatives, from which the spent materials follow
					CCommunicationDocument pSend			= new CCommunicationDocument();
					pSend["Packet"].AppendChild(pSend.CreateElement("GetItems"));
					pSend["Packet"]["GetItems"].SetAttribute("iItem", pItem.GetAttribute("iItem"));
					CCommunicationDocument pReceive			= Send(pSend);
					// Values are passed in the column order of the Made grid: item id, cipher,
					// title, amount, unit.
					DataGridViewRow pRow					= pMade.Rows[pMade.Rows.Add(CXml.XmlToObj(typeof(int), pItem.GetAttribute("iItem")), pItem.GetAttribute("sCipher"), pItem.GetAttribute("sTitle"), CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iAmount")), pItem.GetAttribute("sUnit"))];
					// The Item element from GetItems is kept on the row; it is null when the
					// request failed.
					pRow.Tag								= pReceive != null ? pReceive["Packet"]["Item"] : null;
				}
				// Called after the selectors and rows are filled, so the screen is built from the
				// loaded values.
				pDialog.InitializeScreen();
			}
			catch(Exception exc)
			{
				Report(exc);
			}
		};
		// Hooked only around this ShowDialog. The finally removes it, so a later use of the shared
		// dialog is not filled with this order.
		pDialog.Load										+= pFill;
		DialogResult iResult;
		try
		{
			iResult											= pDialog.ShowDialog();
		}
		finally
		{
			pDialog.Load									-= pFill;
		}
		// Cancel, or a dialog that stored no document, ends here without a reload.
		if(iResult != DialogResult.OK || pDialog.m_iComputer == null || pDialog.m_iSequence == null) { return; }

		// the production order refers to the order it was made from
		CCommunicationDocument pPacket						= CDocument.GetDocument((int)pDialog.m_iComputer, (int)pDialog.m_iSequence);
		// The production order is read back and given iSourceComputer/iSourceSequence. Print keys
		// on these fields to mark this order's row and disable CreatePacket.
		if(pPacket != null && pPacket["Packet"]["Document"] != null)
		{
			UpdateDocument(pPacket["Packet"]["Document"], delegate(System.Xml.XmlElement pCommand)
			{
				pCommand.SetAttribute("iSourceComputer", pOrder.GetAttribute("iComputer"));
				pCommand.SetAttribute("iSourceSequence", pOrder.GetAttribute("iSequence"));
			});
		}
		// Reloads even when the link update failed, so the new production order may show without a
		// link.
		Print(PrintType.DataGrid, true);
	}

	// "Kreiraj dobavnico": a delivery note (Document iType 3) to the order's partner with the
	// order's items, made from the order
	private void				CreatePackingList								()
	{
		// The stored order is the template, so the delivery note gets the current items and
		// attributes.
		System.Xml.XmlElement pOrder						= CurrentDocument();
		if(pOrder == null) { return; }
		// A partner may be given either by a Partner element or by the iPartner attribute; either
		// is enough.
		if(pOrder["Partner"] == null && pOrder.GetAttribute("iPartner") == "")
		{
			CDebug.Show(CTranslator.Translate("PageOrders" + "_" + "NOPARTNER", "Dokument nima partnerja."), CDebug.Error);
			return;
		}
		if(pOrder.SelectNodes("Item").Count == 0)
		{
			CDebug.Show(CTranslator.Translate("PageOrders" + "_" + "NOITEMS", "Dokument nima artiklov."), CDebug.Error);
			return;
		}
		// The question defaults to no, so dismissing it creates nothing.
		if(CDebug.Question(CTranslator.Translate("PageOrders" + "_" + "CREATEPACKINGLIST", "Ali želite iz naročila kreirati dobavnico?"), CDebug.Warning, false) == false) { return; }

		CCommunicationDocument pSend						= new CCommunicationDocument();
		System.Xml.XmlElement pCommand						= pSend.CreateElement("AddDocument");
		pSend["Packet"].AppendChild(pCommand);
		foreach(System.Xml.XmlAttribute pAttribute in pOrder.Attributes)
		{
			// the key, the number and the order's own state belong to the order
			if(pAttribute.Name == "iComputer" || pAttribute.Name == "iSequence" || pAttribute.Name == "sDocument" || pAttribute.Name == "bBooked" || pAttribute.Name == "bRealized" || pAttribute.Name == "pRealizedDate" || pAttribute.Name == "sInternalNotice") { continue; }
			pCommand.SetAttribute(pAttribute.Name, pAttribute.Value);
		}
		foreach(System.Xml.XmlNode pChild in pOrder.ChildNodes)
		{
			// Payment is also left out, in addition to the extended elements that UpdateDocument
			// skips.
			if(pChild.Name == "Office" || pChild.Name == "Company" || pChild.Name == "Cashier" || pChild.Name == "Payment") { continue; }
			pCommand.AppendChild(pSend.ImportNode(pChild, true));
		}
		// The new document gets this computer's id and a fresh creation time. No iSequence is sent
		// with it.
		pCommand.SetAttribute("iComputer", CXml.ObjToXml(CManager.Computer));
		pCommand.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_PACKINGLIST));
		pCommand.SetAttribute("iStatus", CXml.ObjToXml(3));
		pCommand.SetAttribute("bBooked", CXml.ObjToXml(false));
		pCommand.SetAttribute("pCreated", CXml.ObjToXml(DateTime.Now));
		// The delivery note keeps a reference to the order's key and number through the source
		// attributes.
		pCommand.SetAttribute("iSourceComputer", pOrder.GetAttribute("iComputer"));
		pCommand.SetAttribute("iSourceSequence", pOrder.GetAttribute("iSequence"));
		pCommand.SetAttribute("sSourceDocument", pOrder.GetAttribute("sDocument"));
		CCommunicationDocument pReceive						= Send(pSend);
		// Without a returned Document, the grid is neither reloaded nor is a preview opened.
		if(pReceive == null || pReceive["Packet"]["Document"] == null) { return; }
		Print(PrintType.DataGrid, true);
		// the delivery note in the print preview
		CDocument.PrintDocument((int)CXml.XmlToObj(typeof(int), pReceive["Packet"]["Document"].GetAttribute("iComputer")), (int)CXml.XmlToObj(typeof(int), pReceive["Packet"]["Document"].GetAttribute("iSequence")), null);
	}

	// "Odpri v blagajni kot nov dokument": the chosen orders' items go into a new document at the
	// cash register
	private void				OpenCashier										()
	{
		// Accepts several rows, so items of many orders can go into one cash register document.
		ArrayList aRows										= SelectedRows();
		if(aRows == null) { return; }
		System.Collections.Generic.List<CPageCashier.TDocument> aDocuments	= new System.Collections.Generic.List<CPageCashier.TDocument>();
		foreach(DataGridViewRow pRow in aRows)
		{
			CPageCashier.TDocument pDocument				= new CPageCashier.TDocument();
			pDocument.m_iComputer							= (int)pRow.Cells["iComputer"].Value;
			pDocument.m_iSequence							= (int)pRow.Cells["iSequence"].Value;
			aDocuments.Add(pDocument);
		}
		// The cashier page is selected first, then loaded, so the user lands on the new document.
		CWndManager.Instance.SelectPage(CWndManager.Instance.m_pPageCashier);
		CWndManager.Instance.m_pPageCashier.LoadDocuments(aDocuments, null, null);
	}

	// a storno: made from another order, with the negated total
	private static bool			IsStorno										(System.Xml.XmlElement pXmlDocument)
	{
		// Example: iSourceComputer "3" with iTotal -120.00 is a storno. The same order with a
		// positive total, or with no source, is not.
		return pXmlDocument != null && pXmlDocument.GetAttribute("iSourceComputer") != "" && ((CXml.XmlToObj(typeof(decimal), pXmlDocument.GetAttribute("iTotal")) as decimal?) ?? 0) < 0;
	}

	// the storno made from the order iComputer/iSequence (a document of the same type referring to
	// it), or null
	private static System.Xml.XmlElement	StornoDocument						(object iComputer, object iSequence)
	{
		// Looks for an order-type document whose source attributes point at the given key.
		CCommunicationDocument pSend						= new CCommunicationDocument();
		pSend["Packet"].AppendChild(pSend.CreateElement("GetDocuments"));
		pSend["Packet"]["GetDocuments"].SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_ORDER));
		pSend["Packet"]["GetDocuments"].SetAttribute("iSourceComputer", CXml.ObjToXml(iComputer));
		pSend["Packet"]["GetDocuments"].SetAttribute("iSourceSequence", CXml.ObjToXml(iSequence));
		CCommunicationDocument pReceive						= Send(pSend);
		// Only the first Document of the reply is returned; null means none was found or the
		// request failed.
		return pReceive == null ? null : pReceive["Packet"]["Document"];
	}

	// "Storno dokumenta": the storno of the current order (CPageDocuments.Storno); an order is
	// cancelled once
	private void				Storno											()
	{
		if(m_pDataGrid.CurrentRow == null)
		{
			CDebug.Show(CTranslator.Translate("PageOrders" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
			return;
		}
		// The keys stay boxed here and are unboxed as int only for the storno call.
		object iComputer									= m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
		object iSequence									= m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
		System.Xml.XmlElement pXmlDocument					= m_pDataGrid.CurrentRow.Cells["pXmlDocument"].Value as System.Xml.XmlElement;
		// Blocks both storning a storno and storning an order twice; the second check needs a
		// request to the service.
		if(IsStorno(pXmlDocument) || StornoDocument(iComputer, iSequence) != null)
		{
			CDebug.Show(CTranslator.Translate("PageOrders" + "_" + "ALREADYSTORNO", "Dokument je že storniran."), CDebug.Error);
			return;
		}
		if(CDebug.Question(CTranslator.Translate("PageOrders" + "_" + "STORNOQUESTION", "Ali želite stornirati dokument?"), CDebug.Warning, false) == false) { return; }
		int iNewSequence									= 0;
		int iNewComputer									= 0;
		// CPageDocuments.Storno makes the storno document; the list is then reloaded to show it.
		CPageDocuments.Storno((int)iComputer, (int)iSequence, null, ref iNewSequence, ref iNewComputer);
		Print(PrintType.DataGrid, true);
	}

	// "Razveljavi storno dokumenta": the storno of the current order is removed
	private void				UnStorno										()
	{
		if(m_pDataGrid.CurrentRow == null)
		{
			CDebug.Show(CTranslator.Translate("PageOrders" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
			return;
		}
		// Found by looking up the document that refers to the current order, so the current row
		// must be the original, not the storno.
		System.Xml.XmlElement pStorno						= StornoDocument(m_pDataGrid.CurrentRow.Cells["iComputer"].Value, m_pDataGrid.CurrentRow.Cells["iSequence"].Value);
		if(pStorno == null)
		{
			CDebug.Show(CTranslator.Translate("PageOrders" + "_" + "NOTSTORNO", "Dokument ni storniran."), CDebug.Error);
			return;
		}
		if(CDebug.Question(CTranslator.Translate("PageOrders" + "_" + "UNSTORNOQUESTION", "Ali želite razveljaviti storno dokumenta?"), CDebug.Warning, false) == false) { return; }
		CCommunicationDocument pSend						= new CCommunicationDocument();
		pSend["Packet"].AppendChild(pSend.CreateElement("DeleteDocument"));
		pSend["Packet"]["DeleteDocument"].SetAttribute("iComputer", pStorno.GetAttribute("iComputer"));
		pSend["Packet"]["DeleteDocument"].SetAttribute("iSequence", pStorno.GetAttribute("iSequence"));
		// The reply is not checked; the reload below shows whether the storno is gone.
		Send(pSend);
		Print(PrintType.DataGrid, true);
	}

	// default dates (Nastavitve): iDays in the option sOption, or the month's default when null
	private void				SetDefaultDate									(string sOption, bool bAskDays)
	{
		// A null iDays means "use the month boundary" and removes the stored option.
		ValueType iDays										= null;
		if(bAskDays)
		{
			CWndInput.Instance.SetDefaults();
			CWndInput.Instance.m_pType						= typeof(int);
			CWndInput.Instance.m_pValue						= null;
			CWndInput.Instance.m_sDescription				= CTranslator.Translate("PageOrders" + "_" + "DAYS", "Število dni");
			// Cancel, a non-integer or a negative number leaves the option as it was. Zero is
			// accepted and means today.
			if(CWndInput.Instance.ShowDialog() != DialogResult.OK || !(CWndInput.Instance.m_pValue is int) || (int)CWndInput.Instance.m_pValue < 0)
			{
				return;
			}
			iDays											= (int)CWndInput.Instance.m_pValue;
		}
		// Example: "DefaultDateFromLastDays" with 30 stores iDefaultDateFromLastDays = 30.
		// "DefaultDateFromFirstDayInMonth" removes it.
		if(iDays == null) { COptions.m_pOptions["Options"]["PageOrders"].RemoveAttribute(sOption); }
		else { COptions.m_pOptions["Options"]["PageOrders"].SetAttribute(sOption, CXml.ObjToXml(iDays)); }
		COptions.SaveOptions();
		// InitializePage recomputes both dates from the options and reloads the list, so the new
		// rule takes effect at once.
		InitializePage();
	}

	// - menu items
	public void					OnSubmit										(object objReceiver, MenuEventArgs pParams)
	{
		try
		{
			// The menu is only acted on while this page is the selected one.
			if(m_pParent == null || m_pParent.SelectedPage != this) { return; }
			CToolStripMenuItem pItem						= pParams.m_pItem;
			switch(pItem.Name)
			{
				case "PrintDocument":					PrintDocument();	break;
				case "Realized":						SetRealized(true);	break;
				case "UnRealized":						SetRealized(false);	break;
				case "RealizedDate":					SetRealizedDate();	break;
				case "CreateAcceptance":				CreateAcceptance();	break;
				case "CreatePacket":					CreatePacket();		break;
				case "CreatePackingList":				CreatePackingList();	break;
				case "InternalNotice":					InternalNotice();	break;
				case "OpenCashier":						OpenCashier();		break;
				case "Storno":							Storno();			break;
				case "UnStorno":						UnStorno();			break;
				case "DefaultDateFromFirstDayInMonth":	SetDefaultDate("iDefaultDateFromLastDays", false);	break;
				case "DefaultDateFromLastDays":			SetDefaultDate("iDefaultDateFromLastDays", true);	break;
				case "DefaultDateToLastDayInMonth":		SetDefaultDate("iDefaultDateToNextDays", false);	break;
				case "DefaultDateToNextDays":			SetDefaultDate("iDefaultDateToNextDays", true);		break;
				case "DisplayPartnersCostCenter":
					// The stored value is the opposite of the column's current visibility; the
					// column is then set from the option, so the grid follows what was saved.
					COptions.m_pOptions["Options"]["PageOrders"].SetAttribute("bDisplayPartnersCostCenter", CXml.ObjToXml(!m_pDataGrid.Columns["sPartnersCostCenter"].Visible));
					COptions.SaveOptions();
					m_pDataGrid.Columns["sPartnersCostCenter"].Visible	= Option("bDisplayPartnersCostCenter", true);
					break;
				case "DisplayTargetPacketDocument":
					// The state is read from sTargetPacketDocument only, and both columns get the
					// new value.
					COptions.m_pOptions["Options"]["PageOrders"].SetAttribute("bDisplayTargetPacketDocument", CXml.ObjToXml(!m_pDataGrid.Columns["sTargetPacketDocument"].Visible));
					COptions.SaveOptions();
					m_pDataGrid.Columns["bTargetPacket"].Visible			= Option("bDisplayTargetPacketDocument", true);
					m_pDataGrid.Columns["sTargetPacketDocument"].Visible	= Option("bDisplayTargetPacketDocument", true);
					break;
			}
		}
		catch(Exception exc)
		{
			Report(exc);
		}
	}

	// - keys: F5 "išči dokument" searches the orders of the filters again
	public void					OnKeyDown										(object objReceiver, KeyEventArgs pParams)
	{
		try
		{
			// hooked on the main window (and the partner box), so it acts only for the selected page
			if(pParams.Handled || m_pParent == null || m_pParent.SelectedPage != this) { return; }
			if(pParams.KeyCode == Keys.F5)
			{
				// F5 fetches again with the current filters, as the shortcut button promises.
				Print(PrintType.DataGrid, true);
				pParams.Handled								= true;
			}
		}
		catch(Exception exc)
		{
			Report(exc);
		}
	}

	// - filters: a company reloads the offices and cashiers, an office the cashiers, a typed partner
	//   is chosen in CWndPartners; every change reloads the list
	public void					OnValueChanged									(object objReceiver, EventArgs pParams)
	{
		try
		{
			if(objReceiver == m_pCompany)
			{
				// Events of the dependent selectors are off while they are refilled, so the
				// refills do not each reload the list.
				m_pOffice.m_bEventsDisabled					= true;
				m_pCashier.m_bEventsDisabled				= true;
				CPageReminders.FillSelector(m_pOffice, CTranslator.Translate("PageOrders" + "_" + "ALLOFFICES", "Vse poslovalnice"), "GetOffices", "iCompany", m_pCompany.m_pValue, "Office");
				CPageReminders.FillSelector(m_pCashier, CTranslator.Translate("PageOrders" + "_" + "ALLCASHIERS", "Vse blagajne"), "GetCashiers", "iOffice", m_pOffice.m_pValue, "Cashier");
				m_pOffice.m_bEventsDisabled					= false;
				m_pCashier.m_bEventsDisabled				= false;
			}
			if(objReceiver == m_pOffice)
			{
				m_pCashier.m_bEventsDisabled				= true;
				CPageReminders.FillSelector(m_pCashier, CTranslator.Translate("PageOrders" + "_" + "ALLCASHIERS", "Vse blagajne"), "GetCashiers", "iOffice", m_pOffice.m_pValue, "Cashier");
				m_pCashier.m_bEventsDisabled				= false;
			}
			if(objReceiver == m_pPartnerSearch)
			{
				string sSearch								= m_pPartnerSearch.m_pValue as string;
				string sTitle								= null;
				// An empty or blank text clears the partner filter; any other text opens the
				// partner dialog with that text preset.
				if(sSearch != null && sSearch.Trim() != "")
				{
					CWndPartners pPartners					= CWndPartners.Instance;
					pPartners.m_pInput.m_bEventsDisabled	= true;
					pPartners.m_pInput.m_pValue				= sSearch;
					pPartners.m_pInput.m_bEventsDisabled	= false;
					// Cancelling the dialog keeps the previous m_iPartner, so the box shows that
					// partner's title again.
					if(pPartners.ShowDialog() == DialogResult.OK) { m_iPartner = pPartners.m_iPartner; }
				}
				else
				{
					m_iPartner								= null;
				}
				// The title is looked up by id so the box shows the stored name rather than what
				// was typed.
				if(m_iPartner != null)
				{
					CCommunicationDocument pSend			= new CCommunicationDocument();
					pSend["Packet"].AppendChild(pSend.CreateElement("GetPartners"));
					pSend["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
					CCommunicationDocument pReceive			= Send(pSend);
					if(pReceive != null && pReceive["Packet"]["Partner"] != null) { sTitle = pReceive["Packet"]["Partner"].GetAttribute("sTitle"); }
				}
				// With events off, writing the title back does not call this handler again. Null
				// clears the box.
				m_pPartnerSearch.m_bEventsDisabled			= true;
				m_pPartnerSearch.m_pValue					= sTitle;
				m_pPartnerSearch.m_bEventsDisabled			= false;
			}
			// Every change of any filter ends in one reload, including the date pickers and the
			// check box.
			Print(PrintType.DataGrid, true);
		}
		catch(Exception exc)
		{
			Report(exc);
		}
	}

	// - context menu: opens only on a selected order; its items fit the selection
	public void					OnOpening										(object objReceiver, System.ComponentModel.CancelEventArgs pParams)
	{
		try
		{
			// Cancelling here keeps the menu closed when there is no current row to act on.
			if(m_pDataGrid.CurrentRow == null)
			{
				pParams.Cancel								= true;
				return;
			}
			DataGridViewRow pRow							= m_pDataGrid.CurrentRow;
			bool bRealized									= true.Equals(pRow.Cells["bRealized"].Value);
			System.Xml.XmlElement pXmlDocument				= pRow.Cells["pXmlDocument"].Value as System.Xml.XmlElement;
			bool bIsStorno									= IsStorno(pXmlDocument);
			m_pMenu.Items["Realized"].Enabled				= !bRealized;
			m_pMenu.Items["UnRealized"].Enabled				= bRealized;
			m_pMenu.Items["RealizedDate"].Enabled			= bRealized;
			// IsStorno looks only at the row itself; whether a storno of this order exists is
			// checked only when the action runs.
			m_pMenu.Items["Storno"].Enabled					= !bIsStorno;
			m_pMenu.Items["UnStorno"].Enabled				= !bIsStorno;
			// true.Equals treats a missing flag as "no production order yet", which leaves the
			// item enabled.
			m_pMenu.Items["CreatePacket"].Enabled			= !true.Equals(pRow.Cells["bTargetPacket"].Value);

			// the default-date items show the stored number of days
			System.Xml.XmlElement pOptions					= COptions.m_pOptions["Options"]["PageOrders"];
			CToolStripMenuItem pSettings					= m_pMenu.Items["Settings"] as CToolStripMenuItem;
			CToolStripMenuItem pFrom						= pSettings.DropDownItems["DefaultDateFrom"] as CToolStripMenuItem;
			CToolStripMenuItem pTo							= pSettings.DropDownItems["DefaultDateTo"] as CToolStripMenuItem;
			// An empty value means the month rule; the check marks below show which of the two
			// rules is stored.
			string sFromDays								= pOptions != null ? pOptions.GetAttribute("iDefaultDateFromLastDays") : "";
			string sToDays									= pOptions != null ? pOptions.GetAttribute("iDefaultDateToNextDays") : "";
			// Example: with 7 stored, the item reads "Zadnjih dni: 7" and is checked; with nothing
			// stored it reads "Zadnjih dni..." and is unchecked.
			pFrom.DropDownItems["DefaultDateFromLastDays"].Text		= CTranslator.Translate("PageOrders" + "_" + "LASTDAYS", "Zadnjih dni") + (sFromDays != "" ? ": " + sFromDays : "...");
			(pFrom.DropDownItems["DefaultDateFromLastDays"] as CToolStripMenuItem).Checked			= sFromDays != "";
			(pFrom.DropDownItems["DefaultDateFromFirstDayInMonth"] as CToolStripMenuItem).Checked	= sFromDays == "";
			pTo.DropDownItems["DefaultDateToNextDays"].Text			= CTranslator.Translate("PageOrders" + "_" + "NEXTDAYS", "Naslednjih dni") + (sToDays != "" ? ": " + sToDays : "...");
			(pTo.DropDownItems["DefaultDateToNextDays"] as CToolStripMenuItem).Checked				= sToDays != "";
			(pTo.DropDownItems["DefaultDateToLastDayInMonth"] as CToolStripMenuItem).Checked		= sToDays == "";

			CToolStripMenuItem pDisplay						= m_pMenu.Items["Display"] as CToolStripMenuItem;
			(pDisplay.DropDownItems["DisplayPartnersCostCenter"] as CToolStripMenuItem).Checked		= m_pDataGrid.Columns["sPartnersCostCenter"].Visible;
			(pDisplay.DropDownItems["DisplayTargetPacketDocument"] as CToolStripMenuItem).Checked	= m_pDataGrid.Columns["sTargetPacketDocument"].Visible;

			// the e-mail submenu is filled when it opens; an entry makes it open
			CToolStripMenuItem pSendMail					= m_pMenu.Items["SendMail"] as CToolStripMenuItem;
			// The placeholder is added only once. SendMailMenu replaces the entries when the
			// drop-down opens.
			if(pSendMail.DropDownItems.Count == 0) { pSendMail.DropDownItems.Add("..."); }
		}
		catch(Exception exc)
		{
			Report(exc);
		}
	}

	// - "Pošlji na e-mail": the current order, as printed, to the partner by e-mail
	public void					OnDropDownOpening								(object objReceiver, EventArgs pParams)
	{
		try
		{
			// Other items hooked to this handler return at once, and nothing happens without a
			// current row.
			if(objReceiver != m_pMenu.Items["SendMail"] || m_pDataGrid.CurrentRow == null) { return; }
			// The document is fetched again, so the mail holds the stored order with its items.
			CCommunicationDocument pDocument				= CDocument.GetDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value);
			if(pDocument == null || pDocument["Packet"]["Document"] == null) { return; }
			System.Xml.XmlElement pXmlDocument				= pDocument["Packet"]["Document"];
			// Without a Partner element no partner is passed; SendMailMenu then has no partner to
			// offer.
			ValueType iPartner								= pXmlDocument["Partner"] != null ? CXml.XmlToObj(typeof(int), pXmlDocument["Partner"].GetAttribute("iPartner")) as ValueType : null;
			StringBuilder pData								= new StringBuilder();
			// The document text is built into pData, which becomes the mail content.
			CDocument.GetDocumentString(pDocument, null, null, pData);
			// The subject is the order type title and number, trimmed so an order without a number
			// gets no trailing space.
			CManager.SendMailMenu((objReceiver as ToolStripMenuItem).DropDownItems, pData, null, null, iPartner, (CDocument.DocumentTypeTitle(CCommon.DOCUMENT_ORDER) + " " + pXmlDocument.GetAttribute("sDocument")).Trim(), null);
		}
		catch(Exception exc)
		{
			Report(exc);
		}
	}

	// - destructor
	protected override void		Dispose											(bool bDisposing)
	{
		// do destruct
		if(bDisposing)
		{
			// The page's own cleanup runs only on an explicit Dispose. On the finalizer path it is
			// skipped, and only the base runs.
			try
			{
				// The page's own cleanup runs inside try so the base Dispose in finally still runs
				// if it throws.
				CPageOrders_Destructor();
			}
			finally
			{
				// - base destructor
				base.Dispose(true);
			}
		}
		// call base destructor
		else
		{
			// On the finalizer path only the base cleanup runs, without touching other managed
			// objects.
			base.Dispose(false);
		}
	}
}
