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
	public CDataGridView		m_pDataGrid;
	// context menu
	public ContextMenuStrip		m_pMenu;
	// filter criteria
	public CComboBox			m_pCompany;
	public Hashtable			m_pCompanies;
	public CComboBox			m_pOffice;
	public Hashtable			m_pOffices;
	public CComboBox			m_pCashier;
	public CDateTimePicker		m_pFromDate;
	public CCommunicationDocument	m_pROffices;
	public CDateTimePicker		m_pToDate;
	public CCheckBox			m_pNonRealizedOnly;
	public CTextBox				m_pPartnerSearch;
	/// <summary>
	/// Declared as ValueType, so it holds a boxed value or null.
	/// </summary>
	public ValueType			m_iPartner;
	public CComboBox			m_pDateColumn;

	// constructor
	public						CPageOrders										()
	{
		try
		{
			// check call
			if(m_pInstance != null) { return; }
			m_pInstance			= this;

			// 1. initialize base class
			BackColor			= Color.White;
			Text				= CTranslator.Translate("PageOrders" + "_" + "529C8DE3", "Naročila");
			// Hooked on the shared window manager rather than on this page, so the handler is
			// reached whatever page is currently shown.
			CWndManager.Instance.KeyDown						+= new KeyEventHandler(OnKeyDown);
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
			m_pPartnerSearch.ValueChanged						+= new EventHandler(OnValueChanged);
			// combo boxes
			m_pCompany											= new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			m_pCompany.ValueChanged								+= new EventHandler(OnValueChanged);
			m_pOffice											= new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged								+= new EventHandler(OnValueChanged);
			m_pCashier											= new CComboBox();
			m_pLayout["pCashier"].Controls.Add(m_pCashier);
			m_pCashier.ValueChanged								+= new EventHandler(OnValueChanged);
			m_pDateColumn										= new CComboBox();
			// The item keys "pCreated" and "pServiced" are the same names as the date columns
			// added to the grid below; keep the two in step.
			m_pDateColumn.Items.Add(new CComboBoxItem("pCreated", CTranslator.Translate("PageOrders" + "_" + "547F1EA3", "Datum izdaje dokumenta")));
			m_pDateColumn.Items.Add(new CComboBoxItem("pServiced", CTranslator.Translate("PageOrders" + "_" + "547F1EA7", "Datum naročila")));
			// Set before ValueChanged is hooked, so this initial selection does not raise
			// OnValueChanged.
			m_pDateColumn.SelectedIndex							= 0;
			m_pLayout["pDateColumn"].Controls.Add(m_pDateColumn);
			m_pDateColumn.ValueChanged							+= new EventHandler(OnValueChanged);
			// context menu
			m_pMenu												= new ContextMenuStrip();
			m_pMenu.Opening										+= new System.ComponentModel.CancelEventHandler(OnOpening);
			// - submit menu items
			// - - print document item
			CToolStripMenuItem pItem								= new CToolStripMenuItem();
			// Menu items are found by Name (see Items["Export"], Items["Settings"] below), so
			// names must stay unique within their level.
			pItem.Name											= "PrintDocument";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "4BBF1D07", "Ponovni tisk");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			m_pMenu.Items.Add(pItem);
			// - - send mail item
			pItem												= new CToolStripMenuItem();
			pItem.Name											= "SendMail";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "4E3076EE", "Pošlji na e-mail");
			// Has no Submit handler; this item only reacts to DropDownOpening.
			pItem.DropDownOpening								+= new EventHandler(OnDropDownOpening);
			m_pMenu.Items.Add(pItem);
			// - - ---------------------------
			ToolStripItem pColumn								= m_pMenu.Items.Add("-");
			// Separators are named as well, so they can be looked up by name like the other items.
			pColumn.Name										= "EmptySpace1";
			// - - set realized item
			pItem												= new CToolStripMenuItem();
			pItem.Name											= "Realized";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "529C8FF8", "Označi kot realizirano");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			m_pMenu.Items.Add(pItem);
			// - - unset realized item
			pItem												= new CToolStripMenuItem();
			pItem.Name											= "UnRealized";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "529C9000", "Označi kot nerealizirano");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			m_pMenu.Items.Add(pItem);
			// - - change realized date
			pItem												= new CToolStripMenuItem();
			pItem.Name											= "RealizedDate";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "529C901A", "Spremeni datum realizacije");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			m_pMenu.Items.Add(pItem);
			// - - ---------------------------
			pColumn												= m_pMenu.Items.Add("-");
			pColumn.Name										= "EmptySpace2";
			// - - create acceptance list
			pItem												= new CToolStripMenuItem();
			pItem.Name											= "CreateAcceptance";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "53E89FF6", "Kreiraj prevzemni list");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			// This item reacts both to a direct click and to its drop-down opening.
			pItem.DropDownOpening								+= new EventHandler(OnDropDownOpening);
			m_pMenu.Items.Add(pItem);
			// - - create packet
			pItem												= new CToolStripMenuItem();
			pItem.Name											= "CreatePacket";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "55D1A10E", "Kreiraj proizvodni nalog");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			pItem.DropDownOpening								+= new EventHandler(OnDropDownOpening);
			m_pMenu.Items.Add(pItem);
			// - - create packing list
			pItem												= new CToolStripMenuItem();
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
			pItem.Name											= "InternalNotice";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "4C8F85B0", "Interne opombe");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			m_pMenu.Items.Add(pItem);
			// - - goto cashier item
			pItem												= new CToolStripMenuItem();
			pItem.Name											= "OpenCashier";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "4BBF1D09", "Odpri v blagajni kot nov dokument");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			pItem.DropDownOpening								+= new EventHandler(OnDropDownOpening);
			m_pMenu.Items.Add(pItem);
			// - - storno document item
			pItem												= new CToolStripMenuItem();
			pItem.Name											= "Storno";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "4BBF1D0D", "Storno dokumenta");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			m_pMenu.Items.Add(pItem);
			// - - un-storno document item
			pItem												= new CToolStripMenuItem();
			pItem.Name											= "UnStorno";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "4BBF1D0F", "Razveljavi storno dokumenta");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			m_pMenu.Items.Add(pItem);
			// - - export
			CToolStripMenuItem pExport							= new CToolStripMenuItem();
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
			pItem.Name											= "DefaultDateFromFirstDayInMonth";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "54C0DD45", "Prvi dan v mesecu");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			((m_pMenu.Items["Settings"] as CToolStripMenuItem).DropDownItems["DefaultDateFrom"] as CToolStripMenuItem).DropDownItems.Add(pItem);
			// - - - - default from date - last days item
			pItem												= new CToolStripMenuItem();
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
			pItem.Name											= "DefaultDateToLastDayInMonth";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "54C0F117", "Zadnji dan v mesecu");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			((m_pMenu.Items["Settings"] as CToolStripMenuItem).DropDownItems["DefaultDateTo"] as CToolStripMenuItem).DropDownItems.Add(pItem);
			// - - - default to date - next days item
			pItem												= new CToolStripMenuItem();
			pItem.Name											= "DefaultDateToNextDays";
			pItem.Text											= "";
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			((m_pMenu.Items["Settings"] as CToolStripMenuItem).DropDownItems["DefaultDateTo"] as CToolStripMenuItem).DropDownItems.Add(pItem);
			// - - display item
			pSmallMenu											= new CToolStripMenuItem();
			pSmallMenu.Name										= "Display";
			pSmallMenu.Text										= CTranslator.Translate("PageOrders" + "_" + "4E4CEBE8", "Prikazuj");
			m_pMenu.Items.Add(pSmallMenu);
			// - - - display partners cost center
			pItem												= new CToolStripMenuItem();
			pItem.Name											= "DisplayPartnersCostCenter";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "54D923B9", "Stroškovno mesto partnerja");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			(m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems.Add(pItem);
			// - - - display group document pages
			pItem												= new CToolStripMenuItem();
			pItem.Name											= "DisplayTargetPacketDocument";
			pItem.Text											= CTranslator.Translate("PageOrders" + "_" + "55D5D3DE", "Proizvodni nalog iz naročila");
			pItem.Submit										+= new MenuEventHandler(OnSubmit);
			(m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems.Add(pItem);
			// datagrid
			m_pDataGrid											= new CDataGridView();
			m_pDataGrid.AllowUserToAddRows						= false;
			m_pDataGrid.AllowUserToDeleteRows					= false;
			m_pDataGrid.AllowUserToResizeRows					= false;
			m_pDataGrid.AutoSizeRowsMode						= DataGridViewAutoSizeRowsMode.AllCells;
			m_pDataGrid.ReadOnly								= true;
			m_pDataGrid.DoubleClick								+= new EventHandler(OnDoubleClick);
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
			m_pToDate.ValueChanged								+= new EventHandler(OnValueChanged);

			// 5. create shortcuts container
			CPanel pShortcutsContainer							= new CPanel();
			// - initialize layout
			pShortcutsContainer.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
			// - assign to wnd manager
			m_pShortcutsContainer								= pShortcutsContainer;
			// - add flow panel
			FlowLayoutPanel pFlow								= new FlowLayoutPanel();
			pFlow.Dock											= DockStyle.Fill;
			pShortcutsContainer["pShortcuts"].Controls.Add(pFlow);
			// - shortcuts
			Button pShortcut									= CWndManager.Instance.AddShortcutButton(pFlow, Keys.F5, CTranslator.Translate("PageOrders" + "_" + "52383B1D", "išči dokument"));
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
			CCommunicationDocument pDocument					= pParams[0] as CCommunicationDocument;
			Hashtable pDocuments								= pParams[1] as Hashtable;

			// save display options
			// - group by partners
			if(CWndPrintPreview.Instance.GetDisplayColumn("bGroupByPartners") != null)
			{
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
	public void					OnDoubleClick									(object objReceiver, EventArgs pParams)
	{
		try
		{
			// check if target
			if(objReceiver == m_pDataGrid)
			{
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
	public void					OnPageSelected									(object objReceiver, EventArgs pParams)
	{
		try
		{
			// check page reload
			if(m_bRefreshOnPageSelected)
			{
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
			base.Dispose(false);
		}
	}
}
