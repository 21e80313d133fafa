/*
 * Lists documents issued with a payment term, filtered by company, office, cashier, partner,
 * document type and date range, and acts on them: reprint, e-mail, reminders, paid state, partial
 * payments, notes and reopening at the cash register. Filter changes, F5, the toolbar Print button
 * and the grid's menu lead into the first Print overload. That overload sends one request for the
 * filtered documents and for every reminder of the chosen partner, then passes the reply to the
 * second overload. The second overload pairs each document with its newest reminder, applies the
 * two checkboxes, and then fills the grid, writes an HTML report for the print preview, or creates
 * one reminder per partner. Edits go back through UpdateDocument and are followed by a fresh load
 * of the grid.
 */
using System;
using System.Drawing;
using System.Text;
using System.Drawing.Printing;
using System.Diagnostics;
using System.Management;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Collections;
using System.Xml;

internal partial class CPageDeferred : CPage
{
	#region Data

	/// <summary>
	/// Chooses what the second Print overload does with the documents that pass the filters: fill
	/// the grid, write the preview HTML, or create reminders.
	/// </summary>
	public enum PrintType
	{
		DataGrid = 1,
		Printer = 2,
		CreateReminders = 3
	}

	/// <summary>
	/// The one page, created on demand by Instance. A constructor call made while this is already
	/// set returns before any initialization, so only the first object gets controls and handlers.
	/// </summary>
	public static CPageDeferred m_pInstance;

	// layout
	public CPanel m_pLayout;
	/// <summary>
	/// Besides the visible columns, each row keeps the document key (iComputer, iSequence) and the
	/// XML elements it was built from (pXmlDocument, pXmlReminder). UpdateDocument, PrintReminder
	/// and reminder creation use these instead of reading the document again.
	/// </summary>
	public CDataGridView m_pDataGrid;
	public ContextMenuStrip m_pMenu;

	// filter
	public CComboBox m_pCompany;
	/// <summary>
	/// The office and cashier lists depend on the selector above them and are refilled by
	/// OnValueChanged whenever company or office changes.
	/// </summary>
	public CComboBox m_pOffice;
	public CComboBox m_pCashier;
	/// <summary>
	/// Starts on the first day of the current month at midnight; Print sends the start of its day.
	/// </summary>
	public CDateTimePicker m_pFromDate;
	public CComboBox m_pType;
	/// <summary>
	/// Starts on the last day of the current month at 23:59:59; Print sends the end of its day.
	/// </summary>
	public CDateTimePicker m_pToDate;
	/// <summary>
	/// When checked, a document whose NonPayedTotal is zero or negative is left out, so this also
	/// hides overpaid ones.
	/// </summary>
	public CCheckBox m_pNonPayedOnly;
	/// <summary>
	/// When checked, a document is shown only if it still has an unpaid amount and its due day is
	/// strictly before today; a document due today is left out.
	/// </summary>
	public CCheckBox m_pOutOfPaymentTermOnly;
	/// <summary>
	/// Free text that opens the partner selector when changed; after the choice it is overwritten
	/// with the chosen partner's title, or emptied.
	/// </summary>
	public CTextBox m_pPartnerSearch;
	/// <summary>
	/// Id of the partner chosen in the selector, or null for all partners; both GetDocuments
	/// requests send it as iPartner.
	/// </summary>
	public ValueType m_iPartner;

	// communications
	public CCommunicationDocument m_pROffices;

	#endregion Data

	#region Initialization

	/// <summary>
	/// Builds the controls, the menu and the grid columns once; the page holds no data until
	/// InitializePage or a filter change loads the list.
	/// </summary>
	public CPageDeferred()
	{
		try
		{
			// Singleton guard: a second construction leaves this object empty and keeps the first
			// page in m_pInstance.
			if (m_pInstance != null)
				return;

			m_pInstance = this;

			//----------------------------------------------------------------------------------------
			// initialize

			BackColor = Color.White;
			// The page title also serves as the heading of the printed report and is passed to the
			// print preview defaults.
			Text = CTranslator.Translate("PageDeferred_" + "4BBF1CF3", "Odlož. plač.");

			// Subscribes to the main window's keys, so OnKeyDown fires on every page and has to
			// check which page is selected.
			CWndManager.Instance.KeyDown += OnKeyDown;

			//----------------------------------------------------------------------------------------
			// initialize layout

			m_pLayout = new CPanel();
			// Left column of 240px holds label rows whose element cells carry ids such as
			// pCompany; the right column, pDataGrid, takes the rest. The controls are placed below
			// by looking those ids up with m_pLayout["id"], so an id changed here must also be
			// changed there.
			m_pLayout.Initialize("<table>" +
				// first row
				"<tr height=\"*\">" +
				// first column table
				"<td width=\"240px\" valign=\"top\">" +
				"<table>" +
				// start company filter
				"<tr height=\"22px\">" +
				// company (title column)
				"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageDeferred_" + "COMPANY", "Podjetje")) + "</td>" +
				// company (element column)
				"<td width=\"140px\" id=\"pCompany\"></td>" +
				// end company filter
				"</tr>" +
				// start office filter
				"<tr height=\"22px\">" +
				// office (title column)
				"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageDeferred_" + "OFFICE", "Poslovalnica")) + "</td>" +
				// office (element column)
				"<td width=\"140px\" id=\"pOffice\"></td>" +
				// end office filter
				"</tr>" +
				// start cashier filter
				"<tr height=\"22px\">" +
				// cashier (title column)
				"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageDeferred_" + "CASHIER", "Blagajna")) + "</td>" +
				// cashier (element column)
				"<td width=\"140px\" id=\"pCashier\"></td>" +
				// end cashier filter
				"</tr>" +
				// start partner search filter
				"<tr height=\"21px\">" +
				// partner search (title column)
				"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageDeferred_" + "PARTNER", "Partner")) + "</td>" +
				// partner search (element column)
				"<td width=\"140px\" id=\"pPartnerSearch\"></td>" +
				// end partner search filter
				"</tr>" +
				// start document filter
				"<tr height=\"22px\">" +
				// type (title column)
				"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageDeferred_" + "DOCUMENT", "Dokument")) + "</td>" +
				// type (element column)
				"<td width=\"140px\" id=\"pType\"></td>" +
				// end document filter
				"</tr>" +
				// start date from filter
				"<tr height=\"22px\">" +
				// date from (title column)
				"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageDeferred_" + "DATEFROM", "Datum od")) + "</td>" +
				// date from (element column)
				"<td width=\"140px\" id=\"pFromDate\"></td>" +
				// end date from filter
				"</tr>" +
				// start date to filter
				"<tr height=\"22px\">" +
				// date to (title column)
				"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageDeferred_" + "DATETO", "Datum do")) + "</td>" +
				// date to (element column)
				"<td width=\"140px\" id=\"pToDate\"></td>" +
				// end date to filter
				"</tr>" +
				// start nonpayedonly filter
				"<tr height=\"22px\">" +
				// nonpayedonly (title column)
				"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageDeferred_" + "4DD19189", "Prikaži samo neplačane")) + "</td>" +
				// nonpayedonly (element column)
				"<td width=\"20px\" id=\"pNonPayedOnly\"></td>" +
				// end nonpayedonly filter
				"</tr>" +
				// start outofpaymenttermonly filter
				"<tr height=\"22px\">" +
				// outofpaymenttermonly (title column)
				"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageDeferred_" + "52552EE9", "Prikaži samo s preteklim rokom plačila")) + "</td>" +
				// outofpaymenttermonly (element column)
				"<td width=\"20px\" id=\"pOutOfPaymentTermOnly\"></td>" +
				// end outofpaymenttermonly filter
				"</tr>" +

				"</table>" +
				"</td>" +
				// second column
				"<td width=\"*\" id=\"pDataGrid\"></td>" +
				// end second column
				// end first row
				"</tr>" +
				"</table>"
			);
			// The layout must be added and initialized before the id lookups below, which place
			// the controls into its cells.
			Controls.Add(m_pLayout);

			// initialize nonpayedonly filter
			m_pNonPayedOnly = new CCheckBox();
			m_pLayout["pNonPayedOnly"].Controls.Add(m_pNonPayedOnly);
			// Each filter control reports to OnValueChanged, which reloads the grid after any
			// change.
			m_pNonPayedOnly.ValueChanged += OnValueChanged;

			// initialize outofpaymenttermonly filter
			m_pOutOfPaymentTermOnly = new CCheckBox();
			m_pLayout["pOutOfPaymentTermOnly"].Controls.Add(m_pOutOfPaymentTermOnly);
			m_pOutOfPaymentTermOnly.ValueChanged += OnValueChanged;

			// initialize partner filter
			m_pPartnerSearch = new CTextBox(typeof(string));
			// Keys typed in the partner box also reach OnKeyDown, so F5 works while that box has
			// focus.
			m_pPartnerSearch.KeyDown += OnKeyDown;
			m_pLayout["pPartnerSearch"].Controls.Add(m_pPartnerSearch);
			m_pPartnerSearch.m_bSelectAll = true;
			// A change of the text here opens the partner selector in OnValueChanged.
			m_pPartnerSearch.ValueChanged += OnValueChanged;

			// initialize company filter
			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			// A company change first refills the office and cashier lists, then reloads.
			m_pCompany.ValueChanged += OnValueChanged;

			// initialize office filter
			m_pOffice = new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged += OnValueChanged;

			// initialize cashier filter
			m_pCashier = new CComboBox();
			m_pLayout["pCashier"].Controls.Add(m_pCashier);
			m_pCashier.ValueChanged += OnValueChanged;

			// initialize type filter
			m_pType = new CComboBox();
			m_pLayout["pType"].Controls.Add(m_pType);
			m_pType.ValueChanged += OnValueChanged;

			//----------------------------------------------------------------------------------------
			// context menu initialization

			m_pMenu = new ContextMenuStrip();
			// Opening cancels the menu when there is no current row, and otherwise enables the
			// items that fit that row.
			m_pMenu.Opening += OnOpening;

			// Every item's Name is the key that OnSubmit switches on and OnOpening looks up;
			// renaming an item breaks both places.
			CToolStripMenuItem pPrintDocument = new CToolStripMenuItem();
			pPrintDocument.Name = "PrintDocument";
			pPrintDocument.Text = CTranslator.Translate("PageDeferred_" + "4BBF1D07", "Ponovni tisk");
			pPrintDocument.Submit += OnSubmit;
			m_pMenu.Items.Add(pPrintDocument);

			CToolStripMenuItem pSendMail = new CToolStripMenuItem();
			pSendMail.Name = "SendMail";
			pSendMail.Text = CTranslator.Translate("PageDeferred_" + "4E3076EE", "Pošlji na e-mail");
			// Sends mail, so it gets no Submit; its submenu is built each time it opens, from the
			// current document.
			pSendMail.DropDownOpening += OnDropDownOpening;
			m_pMenu.Items.Add(pSendMail);

			// The separators are named as well, so every item in the menu can be found by name.
			ToolStripItem pEmptySpace1 = m_pMenu.Items.Add("-");
			pEmptySpace1.Name = "EmptySpace1";

			CToolStripMenuItem pPrintReminder = new CToolStripMenuItem();
			pPrintReminder.Name = "PrintReminder";
			pPrintReminder.Text = CTranslator.Translate("PageDeferred_" + "5486BC66", "Ponovni tisk opomina");
			pPrintReminder.Submit += OnSubmit;
			m_pMenu.Items.Add(pPrintReminder);

			CToolStripMenuItem pCreateReminder = new CToolStripMenuItem();
			// Creates reminders for all selected rows, grouped by partner, through the
			// CreateReminders branch of Print.
			pCreateReminder.Name = "CreateReminders";
			pCreateReminder.Text = CTranslator.Translate("PageDeferred_" + "5486125C", "Kreiraj opomin");
			pCreateReminder.Submit += OnSubmit;
			m_pMenu.Items.Add(pCreateReminder);

			ToolStripItem pEmptySpace2 = m_pMenu.Items.Add("-");
			pEmptySpace2.Name = "EmptySpace2";

			CToolStripMenuItem pTogglePaid = new CToolStripMenuItem();
			// Paid and UnPaid are enabled exclusively of each other by OnOpening, based on the
			// current row's bPaid cell.
			pTogglePaid.Name = "Paid";
			pTogglePaid.Text = CTranslator.Translate("PageDeferred_" + "4BBF1CF5", "Označi kot plačano");
			pTogglePaid.Submit += OnSubmit;
			m_pMenu.Items.Add(pTogglePaid);

			CToolStripMenuItem pTogglePaid2 = new CToolStripMenuItem();
			pTogglePaid2.Name = "UnPaid";
			pTogglePaid2.Text = CTranslator.Translate("PageDeferred_" + "4BBF1CF7", "Označi kot neplačano");
			pTogglePaid2.Submit += OnSubmit;
			m_pMenu.Items.Add(pTogglePaid2);

			CToolStripMenuItem pChangeDate = new CToolStripMenuItem();
			// Has a Submit handler, but OnSubmit has no case for the "PaidDate" name, so choosing
			// it does nothing on this page.
			pChangeDate.Name = "PaidDate";
			pChangeDate.Text = CTranslator.Translate("PageDeferred_" + "5252C59F", "Spremeni datum plačila");
			pChangeDate.Submit += OnSubmit;
			m_pMenu.Items.Add(pChangeDate);

			ToolStripItem pEmptySpace3 = m_pMenu.Items.Add("-");
			pEmptySpace3.Name = "EmptySpace3";

			CToolStripMenuItem pDeferredPayments = new CToolStripMenuItem();
			pDeferredPayments.Name = "DeferredPayments";
			// Opens the partial payments window for the current row only, not the whole selection.
			pDeferredPayments.Text = CTranslator.Translate("PageDeferred_" + "5270287D", "Vnesi delna plačila");
			pDeferredPayments.Submit += OnSubmit;
			m_pMenu.Items.Add(pDeferredPayments);

			ToolStripItem pEmptySpace4 = m_pMenu.Items.Add("-");
			pEmptySpace4.Name = "EmptySpace4";

			CToolStripMenuItem pInternalNotice = new CToolStripMenuItem();
			pInternalNotice.Name = "InternalNotice";
			pInternalNotice.Text = CTranslator.Translate("PageDeferred_" + "4C8F85B0", "Interne opombe");
			// Has a Submit handler, but OnSubmit has no case for the "InternalNotice" name, so
			// choosing it does nothing on this page.
			pInternalNotice.Submit += OnSubmit;
			m_pMenu.Items.Add(pInternalNotice);

			CToolStripMenuItem pOpenCashier = new CToolStripMenuItem();
			pOpenCashier.Name = "OpenCashier";
			pOpenCashier.Text = CTranslator.Translate("PageDeferred_" + "4BBF1D09", "Odpri v blagajni kot nov dokument");
			pOpenCashier.Submit += OnSubmit;
			m_pMenu.Items.Add(pOpenCashier);

			//----------------------------------------------------------------------------------------
			// initialize datagrid
			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			// The grid is read-only; every change goes through menu items that store the document
			// and reload the list.
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += OnDoubleClick;
			m_pDataGrid.ContextMenuStrip = m_pMenu;
			// Several rows may be selected so that reminders, paid marks and cash-register loading
			// can cover more than one document at once.
			m_pDataGrid.MultiSelect = true;
			m_pDataGrid.m_bSummary = true;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			//----------------------------------------------------------------------------------------
			// startup columns

			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(Int32), null) { Visible = false, Frozen = true });
			// The iComputer and iSequence pair identifies a document throughout: row restore after
			// reload, reminder matching, printing, e-mailing and the cash register.
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(Int32), null) { Visible = false, Frozen = true });
			// Holds the XmlElement itself, not text; UpdateDocument copies it back to the server
			// with the change applied.
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("pXmlDocument", "pXmlDocument", typeof(object), null) { Visible = false, Frozen = true });
			// The newest reminder covering this document, or null if none; used for PrintReminder
			// and for enabling that menu item.
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("pXmlReminder", "pXmlReminder", typeof(object), null) { Visible = false, Frozen = true });

			// document
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageDeferred_" + "DOCUMENT", "Dokument"), typeof(string), null) { Frozen = true, Width = 100, m_bMarked = true, m_bSortable = true });

			// created
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageDeferred_" + "DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy") { Width = 70, m_bSortable = true });

			// iCompany
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageDeferred_" + "4E0497BE", "Podjetje"), typeof(string), null) { Width = 120 });

			// iOffice
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageDeferred_" + "4E0497C1", "Poslovalnica"), typeof(string), null) { Width = 120 });

			// type (text)
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iType", CTranslator.Translate("PageDeferred_" + "4BBF2401", "Tip dok."), typeof(int), null) { Visible = false });
			// iType keeps the numeric type for code; sType shows the title from TypeTitle, which
			// is the column that gets sorted and goes into mail subjects.
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sType", CTranslator.Translate("PageDeferred_" + "4BBF2401", "Tip dok."), typeof(string), null) { Width = 80, m_bSortable = true });

			// payment terms (hidden)
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iPaymentTerm", "iPaymentTerm", typeof(int), null) { Visible = false });

			// payment terms		
			CDataGridViewTextBoxColumn pPaymentTerm = new CDataGridViewTextBoxColumn("pPaymentTerm", CTranslator.Translate("PageDeferred_" + "4BBF2407", "Rok plačila"), typeof(DateTime), "dd.MM.yyyy") { Width = 100, m_bSortable = true };
			// The translation table turns the fixed value that Print writes for paid documents
			// into the word shown in place of a due date.
			pPaymentTerm.m_pTranslates = new System.Collections.Hashtable();
			pPaymentTerm.m_pTranslates[new DateTime(2070, 1, 1)] = CTranslator.Translate("PageDeferred_" + "5076B1E1", "Plačano");
			m_pDataGrid.Columns.Add(pPaymentTerm);

			// partner
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sPartnerTitle", CTranslator.Translate("PageDeferred_" + "PARTNER", "Partner"), typeof(string), null) { Width = 140, m_bSortable = true });

			// total value
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageDeferred_" + "4BBF240D", "Vrednost"), typeof(decimal), "N2") { Width = 70, m_bSortable = true, m_bSummary = true });

			// pay verification
			m_pDataGrid.Columns.Add(new CDataGridViewCheckBoxColumn("bPaid", CTranslator.Translate("PageDeferred_" + "4BBF27B5", "Plačano")) { Width = 70, SortMode = DataGridViewColumnSortMode.Automatic });

			// non payed total value
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iNonPayedTotal", CTranslator.Translate("PageDeferred_" + "5270CF98", "Neplačano stanje"), typeof(decimal), "N2") { Width = 70, m_bSortable = true, m_bSummary = true });

			// paid date
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("pPaidDate", CTranslator.Translate("PageDeferred_" + "5252C5BD", "Datum plačila"), typeof(DateTime), "dd.MM.yyyy") { Width = 80, SortMode = DataGridViewColumnSortMode.Automatic });

			// pLastReminder
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("pLastReminder", CTranslator.Translate("PageDeferred_" + "5486B9F1", "Zadnji opomin"), typeof(DateTime), "dd.MM.yyyy") { Width = 80, SortMode = DataGridViewColumnSortMode.Automatic });

			// internal notice
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sInternalNotice", CTranslator.Translate("PageDeferred_" + "4C8F878E", "Interne opombe"), typeof(string), null) { m_bFill = true, m_bMultiLine = true, SortMode = DataGridViewColumnSortMode.Automatic });

			//----------------------------------------------------------------------------------------
			// intialize components

			// intialize from date
			m_pFromDate = new CDateTimePicker();
			m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
			// The filter starts at the beginning of the current month.
			m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
			m_pFromDate.ValueChanged += OnValueChanged;

			// intialize to date
			m_pToDate = new CDateTimePicker();
			m_pLayout["pToDate"].Controls.Add(m_pToDate);
			// The filter ends with the current month; DaysInMonth gives its last day, for example
			// 30 or 31, or 28 or 29 for February.
			m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
			m_pToDate.ValueChanged += OnValueChanged;

			// initialize container for buttons
			m_pShortcutsContainer = new CPanel();
			// A grey bar whose pShortcuts cell holds a flow panel for the shortcut buttons.
			m_pShortcutsContainer.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
			//
			System.Windows.Forms.FlowLayoutPanel pButtonContainer = new System.Windows.Forms.FlowLayoutPanel();
			pButtonContainer.Dock = DockStyle.Fill;
			m_pShortcutsContainer["pShortcuts"].Controls.Add(pButtonContainer);

			// add button
			CButton pButton = CWndManager.Instance.AddShortcutButton(pButtonContainer, Keys.F5, CTranslator.Translate("PageDeferred_" + "52383B1D", "išči dokument"));
			// The F5 button stands for OnKeyDown's reload of the list.
			pButton.Width = 90;
		}
		catch (Exception exc)
		{
			// Every handler in this class catches the same way: it builds one text from the
			// message, the exception's stack and the current stack, then logs it, mails it and
			// shows it. If the constructor fails here, the page stays partly built and m_pInstance
			// already points to it.
			string strError;
			strError = exc.Message + "(" + exc.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(strError);
			CDebug.Write(strError);
			CDebug.SendMail("Debug report", strError);
			CDebug.Show(strError, CDebug.Error);
		}
	}
	protected override void Dispose(bool bDisposing)
	{
		// Only forwards to the base class; the key handler attached to the main window stays
		// attached.
		base.Dispose(bDisposing);
	}
	/// <summary>
	/// Creates the page on first use and returns m_pInstance. Because the constructor sets the
	/// field before it can fail, a failed construction still returns that partly built page.
	/// </summary>
	public static CPageDeferred Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
					m_pInstance = new CPageDeferred();
			}
			catch (Exception exc)
			{
				string strError;
				strError = exc.Message + "(" + exc.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

				CDebug.Debug(strError);
				CDebug.Write(strError);
				CDebug.SendMail("Debug report", strError);
				CDebug.Show(strError, CDebug.Error);
			}
			return m_pInstance;
		}
	}

	#endregion Initialization

	#region Common

	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();

			// Shows the toolbar Print button, which OnSubmit turns into a print preview of the
			// current list.
			CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
		}
		catch (Exception exc)
		{
			string strError;
			strError = exc.Message + "(" + exc.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(strError);
			CDebug.Write(strError);
			CDebug.SendMail("Debug report", strError);
			CDebug.Show(strError, CDebug.Error);
		}
	}
	/// <summary>
	/// Called by the print preview with the array given to SetCallBack in Print. Element 0 is the
	/// reply fetched before the preview opened, so each re-render reuses that data and applies the
	/// preview's current grouping checkbox.
	/// </summary>
	public static StringBuilder PrintCallBack(object pData)
	{
		try
		{
			// get data		
			CCommunicationDocument pReportHead = (pData as object[])[0] as CCommunicationDocument;

			// store grouping option
			if (CWndPrintPreview.Instance.GetDisplayColumn("bGroupByPartners") != null)
				COptions.m_pOptions["Options"]["PageDeferred"].SetAttribute("bGroupByPartners", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("bGroupByPartners").Checked));
			// Saves the grouping choice each time the preview renders, so the next preview starts
			// with it.
			COptions.SaveOptions();

			// print
			StringBuilder pResult = null;
			// PrintCallBack is static, so it reaches the page through Instance; the second
			// overload fills pResult only for the Printer type.
			CPageDeferred.Instance.Print(CPageDeferred.PrintType.Printer, pReportHead, null, ref pResult);

			// return
			return pResult;
		}
		catch (Exception exc)
		{
			string strError;
			strError = exc.Message + "(" + exc.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(strError);
			CDebug.Write(strError);
			CDebug.SendMail("Debug report", strError);
			CDebug.Show(strError, CDebug.Error);
		}
		// Reached only after an error has been reported; the preview then gets no content.
		return null;
	}
	/// <summary>
	/// Serves the toolbar Print button and the grid menu, but only while this page is the selected
	/// one. base.OnSubmit is called after the page's own handling in every case.
	/// </summary>
	public override void OnSubmit(object sender, EventArgs e)
	{
		try
		{
			// return on condition
			if (m_pParent == null || m_pParent.SelectedPage != this)
				return;

			//----------------------------------------------------------------------------------------
			// submits action
			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
			{
				// Fetches with the current filters and opens the preview; the rows there come from
				// that fetch, not from the grid.
				Print(PrintType.Printer, true, null);
			}

			// the grid's menu
			if (sender is ToolStripItem && m_pMenu.Items.Contains(sender as ToolStripItem))
			{
				// The case names must match the Name given to each menu item in the constructor.
				switch ((sender as ToolStripItem).Name)
				{
					case "PrintDocument":
						PrintDocument();
						break;
					case "PrintReminder":
						PrintReminder();
						break;
					case "CreateReminders":
						// If nothing is selected, SelectedRows shows its message and returns null.
						// No document then counts as chosen, so Print also shows the
						// nothing-to-remind message.
						Print(PrintType.CreateReminders, true, SelectedRows());
						break;
					case "Paid":
						SetPaid(true);
						break;
					case "UnPaid":
						SetPaid(false);
						break;
					case "DeferredPayments":
						DeferredPayments();
						break;
					case "OpenCashier":
						// The chosen documents' items go into a new document at the cash register.
						ArrayList aRows = SelectedRows();
						// SelectedRows has already told the user that nothing is selected.
						if (aRows == null)
							break;
						// Only the key of each document is passed on; the cash register page loads
						// the documents' contents itself.
						System.Collections.Generic.List<CPageCashier.TDocument> aDocuments = new System.Collections.Generic.List<CPageCashier.TDocument>();
						foreach (DataGridViewRow pRow in aRows)
						{
							CPageCashier.TDocument pDocument = new CPageCashier.TDocument();
							pDocument.m_iComputer = (int)pRow.Cells["iComputer"].Value;
							pDocument.m_iSequence = (int)pRow.Cells["iSequence"].Value;
							aDocuments.Add(pDocument);
						}
						// The cash register page is selected first and then given the documents,
						// whose items go into one new document there.
						CWndManager.Instance.SelectPage(CWndManager.Instance.m_pPageCashier);
						CWndManager.Instance.m_pPageCashier.LoadDocuments(aDocuments, null, null);
						break;
				}
			}

			// Runs for every sender, including the items handled above, so the base class can act
			// on its own buttons.
			base.OnSubmit(sender, e);
		}
		catch (Exception exc)
		{
			string strError;
			strError = exc.Message + "(" + exc.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(strError);
			CDebug.Write(strError);
			CDebug.SendMail("Debug report", strError);
			CDebug.Show(strError, CDebug.Error);
		}
	}
	public void OnDoubleClick(object sender, EventArgs e)
	{
		try
		{
			// return on condition
			if (sender != m_pDataGrid)
				return;

			// Double-click shows the current row's document in the print preview, the same as the
			// reprint menu item.
			PrintDocument();
		}
		catch (Exception exc)
		{
			string strError;
			strError = exc.Message + "(" + exc.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(strError);
			CDebug.Write(strError);
			CDebug.SendMail("Debug report", strError);
			CDebug.Show(strError, CDebug.Error);
		}
	}

	#endregion Common

	#region Deferred documents

	/// <summary>
	/// A deferred document is one issued with a payment term (iPaymentTerm, seconds after the day
	/// it was created); reminders (type 38) are not.
	/// </summary>
	public static bool IsDeferred(XmlElement pDocument)
	{
		// Example: iPaymentTerm present and iType any type except the reminder type gives true; a
		// missing iPaymentTerm gives false, even on an invoice.
		return pDocument.GetAttribute("iPaymentTerm") != "" && pDocument.GetAttribute("iType") != CXml.ObjToXml(CCommon.DOCUMENT_REMINDER);
	}

	/// <summary>
	/// The day the document is due: its creation day plus the payment term.
	/// </summary>
	public static DateTime PaymentTerm(XmlElement pDocument)
	{
		DateTime pCreated = (DateTime)CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated"));
		// A term that is missing or unreadable counts as 0, so the document is due on its creation
		// day.
		int iPaymentTerm = (CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iPaymentTerm")) as int?) ?? 0;

		// The creation time is cut to midnight before the seconds are added. Example: created on
		// day D at 14:20 with a term of 2592000 seconds (30 days) gives day D+30 at 00:00.
		return CDate.Date(pCreated).AddSeconds(iPaymentTerm);
	}

	/// <summary>
	/// What is still unpaid: nothing for a paid document, else the total less its partial payments
	/// (DeferredPayment{iPaidTotal, pPaidDate}).
	/// </summary>
	public static decimal NonPayedTotal(XmlElement pDocument)
	{
		// A paid document owes nothing, whatever partial payments it carries; an empty bPaid
		// counts as not paid.
		if (pDocument.GetAttribute("bPaid") != "" && (bool)CXml.XmlToObj(typeof(bool), pDocument.GetAttribute("bPaid")))
			return 0;

		decimal iNonPayedTotal = (CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iTotal")) as decimal?) ?? 0;
		// Example: total 100.00 with payments of 30.00 and 20.00 leaves 50.00. Payments above the
		// total give a negative amount, which the callers treat like zero (<= 0).
		foreach (XmlElement pPayment in pDocument.SelectNodes("DeferredPayment"))
			iNonPayedTotal -= (CXml.XmlToObj(typeof(decimal), pPayment.GetAttribute("iPaidTotal")) as decimal?) ?? 0;

		return iNonPayedTotal;
	}

	/// <summary>
	/// The title of a document type in the list: the deferred documents are invoices, invoices of
	/// packing lists and pay-in receipts.
	/// </summary>
	private static string TypeTitle(int iType)
	{
		// Two types have titles of their own on this page; every other type uses the general
		// document title.
		switch (iType)
		{
			case CCommon.DOCUMENT_PACKINGLISTS: return CTranslator.Translate("PageDeferred_" + "TYPE13", "Faktura dobavnic");
			case CCommon.DOCUMENT_PAYIN: return CTranslator.Translate("PageDeferred_" + "TYPE30", "Potrdilo o vplačilu");
			default: return CDocument.DocumentTypeTitle(iType);
		}
	}

	private static CCommunicationDocument Send(CCommunicationDocument pSend)
	{
		// Sends the packet over the shared session with the client's timeouts; callers treat a
		// null reply as failure and stop.
		return CManager.Send(CManager.m_pSession, pSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
	}

	/// <summary>
	/// Fills the filters (with their events off) and loads the list.
	/// </summary>
	public override void InitializePage()
	{
		try
		{
			// Events are off while the selectors are refilled, so filling them does not start a
			// reload for each control; the one reload comes at the end.
			m_pCompany.m_bEventsDisabled = true;
			m_pOffice.m_bEventsDisabled = true;
			m_pCashier.m_bEventsDisabled = true;
			m_pType.m_bEventsDisabled = true;
			m_pFromDate.m_bEventsDisabled = true;
			m_pToDate.m_bEventsDisabled = true;

			CPageReminders.FillSelector(m_pCompany, CTranslator.Translate("PageDeferred_" + "ALLCOMPANIES", "Vsa podjetja"), "GetCompanies", null, null, "Company");
			// Order matters: the office list is filtered by the company value just set, and the
			// cashier list by that office.
			CPageReminders.FillSelector(m_pOffice, CTranslator.Translate("PageDeferred_" + "ALLOFFICES", "Vse poslovalnice"), "GetOffices", "iCompany", m_pCompany.m_pValue, "Office");
			CPageReminders.FillSelector(m_pCashier, CTranslator.Translate("PageDeferred_" + "ALLCASHIERS", "Vse blagajne"), "GetCashiers", "iOffice", m_pOffice.m_pValue, "Cashier");

			// The chosen type is kept across the refill and put back after the list is rebuilt;
			// the first item, with a null value, stands for all types.
			object pType = m_pType.m_pValue;
			m_pType.Items.Clear();
			m_pType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageDeferred_" + "ALLTYPES", "Vsi dokumenti")));
			// The type filter offers exactly these three kinds of documents.
			foreach (int iType in new int[] { CCommon.DOCUMENT_RECEIPT, CCommon.DOCUMENT_PACKINGLISTS, CCommon.DOCUMENT_PAYIN })
				m_pType.Items.Add(new CComboBoxItem(iType, TypeTitle(iType)));
			m_pType.SelectedIndex = 0;
			if (pType != null)
				m_pType.m_pValue = pType;

			m_pCompany.m_bEventsDisabled = false;
			m_pOffice.m_bEventsDisabled = false;
			m_pCashier.m_bEventsDisabled = false;
			m_pType.m_bEventsDisabled = false;
			m_pFromDate.m_bEventsDisabled = false;
			m_pToDate.m_bEventsDisabled = false;

			// One load with all filters in place.
			Print(PrintType.DataGrid, true, null);
		}
		catch (Exception exc)
		{
			string strError;
			strError = exc.Message + "(" + exc.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(strError);
			CDebug.Write(strError);
			CDebug.SendMail("Debug report", strError);
			CDebug.Show(strError, CDebug.Error);
		}
	}

	/// <summary>
	/// Reads the deferred documents of the filters (bFetchData; else an empty list) with the
	/// reminders of their partners and hands them to the other Print: to the grid, to the print
	/// preview, or to create reminders of aRows (the selected grid rows).
	/// </summary>
	public void Print(PrintType pPrintType, bool bFetchData, ArrayList aRows)
	{
		try
		{
			// Left empty when bFetchData is false, so the second overload finds no documents and,
			// for the grid, clears it.
			CCommunicationDocument pDocument = new CCommunicationDocument();

			if (bFetchData)
			{
				CCommunicationDocument pSend = new CCommunicationDocument();

				XmlElement pGet = pSend.CreateElement("GetDocuments");
				pSend["Packet"].AppendChild(pGet);
				pGet.SetAttribute("iStatus", CXml.ObjToXml(3));
				// The filters are sent as the selectors hold them; the "all" entries carry a null
				// value.
				pGet.SetAttribute("iType", CXml.ObjToXml(m_pType.m_pValue));
				pGet.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
				pGet.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
				pGet.SetAttribute("iCashier", CXml.ObjToXml(m_pCashier.m_pValue));
				pGet.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
				// The range runs from the start of the from-day to the end of the to-day, so both
				// days are counted in full whatever the pickers' time of day.
				pGet.SetAttribute("pFromDate", CXml.ObjToXml(CDate.Date(m_pFromDate.Value)));
				pGet.SetAttribute("pToDate", CXml.ObjToXml(CDate.EndOfDate(m_pToDate.Value)));
				// These two flags make the server add Company and Office children; the grid takes
				// their titles, and UpdateDocument strips them before storing.
				pGet.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
				pGet.SetAttribute("bExtendCompany", CXml.ObjToXml(true));

				// The reminders of any date, for the last reminder of each document.
				XmlElement pGetReminders = pSend.CreateElement("GetDocuments");
				pSend["Packet"].AppendChild(pGetReminders);
				pGetReminders.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_REMINDER));
				pGetReminders.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));

				pDocument = Send(pSend);
				// When no reply comes, the grid and the preview stay as they were.
				if (pDocument == null)
					return;
			}

			if (pPrintType == PrintType.Printer)
			{
				// The preview's display columns are rebuilt each time, with the grouping checkbox
				// set from the saved options.
				CWndPrintPreview.Instance.ClearDisplayColumns();
				XmlElement pOptions = COptions.m_pOptions["Options"]["PageDeferred"];
				bool bGroupByPartners = pOptions.GetAttribute("bGroupByPartners") != "" && (bool)CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bGroupByPartners"));
				CWndPrintPreview.Instance.AddDisplayColumn("bGroupByPartners", CTranslator.Translate("PageDeferred_" + "GROUPBYPARTNERS", "Združi po partnerjih"), bGroupByPartners);

				CCommon.SetPrintPreviewDefaults(null, 1, m_iPartner, Text);
				// The preview gets the reply fetched here and calls PrintCallBack to render it,
				// again each time the preview needs content.
				CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintCallBack), new object[] { pDocument });
				CWndPrintPreview.Instance.ShowDialog();
			}
			else
			{
				StringBuilder pResult = null;
				// For the grid and for reminder creation the reply is used right away; pResult is
				// not needed here.
				Print(pPrintType, pDocument, aRows, ref pResult);
			}
		}
		catch (Exception exc)
		{
			string strError;
			strError = exc.Message + "(" + exc.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(strError);
			CDebug.Write(strError);
			CDebug.SendMail("Debug report", strError);
			CDebug.Show(strError, CDebug.Error);
		}
	}

	/// <summary>
	/// The deferred documents of pDocument that pass the unpaid / past-term filters go to the grid
	/// (DataGrid), into pResult as an HTML list, grouped by partner when the preview asks so
	/// (Printer), or, for the documents of aRows, into one reminder per partner (CreateReminders).
	/// </summary>
	public void Print(PrintType pPrintType, CCommunicationDocument pDocument, ArrayList aRows, ref StringBuilder pResult)
	{
		// Works in one pass over the reply's Document elements, in which reminders and deferred
		// documents arrive together. Only documents that pass IsDeferred and the two checkboxes go
		// into aDocuments; reminders go only into pReminders.
		try
		{
			// the last reminder of each document, by "iComputer/iSequence"
			Hashtable pReminders = new Hashtable();
			// The documents that pass, in the order the server sent them.
			System.Collections.Generic.List<XmlElement> aDocuments = new System.Collections.Generic.List<XmlElement>();

			foreach (XmlNode pNode in pDocument["Packet"].ChildNodes)
			{
				XmlElement pXmlDocument = pNode as XmlElement;
				if (pXmlDocument == null || pXmlDocument.Name != "Document")
					continue;

				// A reminder's ReminderDocument lines name the documents it covers. For each one
				// the newest reminder by pCreated is kept; with equal dates the later one in the
				// reply wins, because of the <=.
				if (pXmlDocument.GetAttribute("iType") == CXml.ObjToXml(CCommon.DOCUMENT_REMINDER))
				{
					foreach (XmlElement pLine in pXmlDocument.SelectNodes("ReminderDocument"))
					{
						string sKey = pLine.GetAttribute("iComputer") + "/" + pLine.GetAttribute("iSequence");
						XmlElement pOther = pReminders[sKey] as XmlElement;
						if (pOther == null || ReminderDate(pOther) <= ReminderDate(pXmlDocument))
							pReminders[sKey] = pXmlDocument;
					}
					// Reminders never become rows themselves.
					continue;
				}

				if (!IsDeferred(pXmlDocument))
					continue;
				// NonPayedTotal is checked in both filters, so with both checked a document must
				// be unpaid and past its term.
				if (m_pNonPayedOnly.Checked && NonPayedTotal(pXmlDocument) <= 0)
					continue;
				if (m_pOutOfPaymentTermOnly.Checked && (NonPayedTotal(pXmlDocument) <= 0 || PaymentTerm(pXmlDocument) >= CDate.Date(DateTime.Now)))
					continue;

				aDocuments.Add(pXmlDocument);
			}

			if (pPrintType == PrintType.DataGrid)
			{
				// The current row's key is kept so that the same document is current again after
				// the grid is rebuilt.
				object iComputer = m_pDataGrid.CurrentRow != null ? m_pDataGrid.CurrentRow.Cells["iComputer"].Value : null;
				object iSequence = m_pDataGrid.CurrentRow != null ? m_pDataGrid.CurrentRow.Cells["iSequence"].Value : null;

				// The grid is cleared and rebuilt from the new data; sorting and scroll position
				// are not kept here.
				m_pDataGrid.Rows.Clear();
				foreach (XmlElement pXmlDocument in aDocuments)
				{
					// An empty bPaid counts as unpaid; here and in NonPayedTotal the same rule is
					// used.
					bool bPaid = pXmlDocument.GetAttribute("bPaid") != "" && (bool)CXml.XmlToObj(typeof(bool), pXmlDocument.GetAttribute("bPaid"));
					// The key is built the same way as in pReminders, "iComputer/iSequence" as
					// text.
					XmlElement pReminder = pReminders[pXmlDocument.GetAttribute("iComputer") + "/" + pXmlDocument.GetAttribute("iSequence")] as XmlElement;
					int iType = (CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iType")) as int?) ?? 0;

					int iRow = m_pDataGrid.Rows.Add();
					DataGridViewRow pRow = m_pDataGrid.Rows[iRow];
					pRow.Cells["iComputer"].Value = CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iComputer"));
					pRow.Cells["iSequence"].Value = CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iSequence"));
					pRow.Cells["pXmlDocument"].Value = pXmlDocument;
					pRow.Cells["pXmlReminder"].Value = pReminder;
					pRow.Cells["sDocument"].Value = pXmlDocument.GetAttribute("sDocument");
					pRow.Cells["pCreated"].Value = CXml.XmlToObj(typeof(DateTime), pXmlDocument.GetAttribute("pCreated"));
					// Uses the title from the extended Company child when present, else the bare
					// id. The same holds for the office below.
					pRow.Cells["iCompany"].Value = pXmlDocument["Company"] != null ? pXmlDocument["Company"].GetAttribute("sTitle") : pXmlDocument.GetAttribute("iCompany");
					pRow.Cells["iOffice"].Value = pXmlDocument["Office"] != null ? pXmlDocument["Office"].GetAttribute("sTitle") : pXmlDocument.GetAttribute("iOffice");
					pRow.Cells["iType"].Value = iType;
					pRow.Cells["sType"].Value = TypeTitle(iType);
					pRow.Cells["iPaymentTerm"].Value = CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iPaymentTerm"));
					// A paid document shows "Plačano" for its term (the column's translation of 1.1.2070).
					pRow.Cells["pPaymentTerm"].Value = bPaid ? new DateTime(2070, 1, 1) : PaymentTerm(pXmlDocument);
					pRow.Cells["sPartnerTitle"].Value = pXmlDocument["Partner"] != null ? pXmlDocument["Partner"].GetAttribute("sTitle") : null;
					pRow.Cells["iTotal"].Value = CXml.XmlToObj(typeof(decimal), pXmlDocument.GetAttribute("iTotal"));
					pRow.Cells["bPaid"].Value = bPaid;
					pRow.Cells["iNonPayedTotal"].Value = NonPayedTotal(pXmlDocument);
					pRow.Cells["pPaidDate"].Value = CXml.XmlToObj(typeof(DateTime), pXmlDocument.GetAttribute("pPaidDate"));
					// Rows with no reminder show an empty date.
					pRow.Cells["pLastReminder"].Value = pReminder != null ? CXml.XmlToObj(typeof(DateTime), pReminder.GetAttribute("pCreated")) : null;
					pRow.Cells["sInternalNotice"].Value = CXml.XmlToObj(typeof(string), pXmlDocument.GetAttribute("sInternalNotice"));

					// The row whose key matches the remembered one becomes current again; if it is
					// gone, no cell is made current here.
					if (iComputer != null && iComputer.Equals(pRow.Cells["iComputer"].Value) && iSequence != null && iSequence.Equals(pRow.Cells["iSequence"].Value))
						m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
				}
			}
			else if (pPrintType == PrintType.Printer)
			{
				// The grouping comes from the preview's checkbox as it is now, not from the saved
				// option.
				bool bGroupByPartners = CWndPrintPreview.Instance.GetDisplayColumn("bGroupByPartners") != null && CWndPrintPreview.Instance.GetDisplayColumn("bGroupByPartners").Checked;

				// the documents by partner title, in the order of the list otherwise
				System.Collections.Generic.SortedDictionary<string, System.Collections.Generic.List<XmlElement>> pGroups = new System.Collections.Generic.SortedDictionary<string, System.Collections.Generic.List<XmlElement>>();
				// Without grouping every document goes under the key "" and keeps the order of the
				// list. With grouping the SortedDictionary orders the groups by partner title, and
				// documents without a partner fall under "", which comes first.
				foreach (XmlElement pXmlDocument in aDocuments)
				{
					string sGroup = bGroupByPartners && pXmlDocument["Partner"] != null ? pXmlDocument["Partner"].GetAttribute("sTitle") : "";
					if (!pGroups.ContainsKey(sGroup))
						pGroups[sGroup] = new System.Collections.Generic.List<XmlElement>();
					pGroups[sGroup].Add(pXmlDocument);
				}

				// The report starts with the page title and the date range, then a table header
				// whose columns match the cells appended per document.
				pResult = new StringBuilder();
				pResult.Append("<h1>" + CXml.Escape(Text) + "</h1>");
				pResult.Append("<p>" + CDate.Date(m_pFromDate.Value).ToString("dd.MM.yyyy") + " - " + CDate.Date(m_pToDate.Value).ToString("dd.MM.yyyy") + "</p>");
				pResult.Append("<table width=\"100%\"><tr>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageDeferred_" + "DOCUMENT", "Dokument")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageDeferred_" + "DATE", "Datum")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageDeferred_" + "4BBF2407", "Rok plačila")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageDeferred_" + "PARTNER", "Partner")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageDeferred_" + "4BBF240D", "Vrednost")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageDeferred_" + "5270CF98", "Neplačano stanje")) + "</th></tr>");
				decimal iTotal = 0;
				decimal iNonPayedTotal = 0;
				foreach (System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<XmlElement>> pGroup in pGroups)
				{
					// A bold row with the partner title opens each group only when grouping is on.
					if (bGroupByPartners)
						pResult.Append("<tr><td colspan=\"6\"><b>" + CXml.Escape(pGroup.Key) + "</b></td></tr>");
					foreach (XmlElement pXmlDocument in pGroup.Value)
					{
						decimal iDocumentTotal = (CXml.XmlToObj(typeof(decimal), pXmlDocument.GetAttribute("iTotal")) as decimal?) ?? 0;
						bool bPaid = pXmlDocument.GetAttribute("bPaid") != "" && (bool)CXml.XmlToObj(typeof(bool), pXmlDocument.GetAttribute("bPaid"));
						pResult.Append("<tr><td>" + CXml.Escape(pXmlDocument.GetAttribute("sDocument")) + "</td>" +
							"<td>" + ((DateTime)CXml.XmlToObj(typeof(DateTime), pXmlDocument.GetAttribute("pCreated"))).ToString("dd.MM.yyyy") + "</td>" +
							"<td>" + (bPaid ? CXml.Escape(CTranslator.Translate("PageDeferred_" + "5076B1E1", "Plačano")) : PaymentTerm(pXmlDocument).ToString("dd.MM.yyyy")) + "</td>" +
							"<td>" + CXml.Escape(pXmlDocument["Partner"] != null ? pXmlDocument["Partner"].GetAttribute("sTitle") : "") + "</td>" +
							"<td align=\"right\">" + iDocumentTotal.ToString("N2") + "</td>" +
							"<td align=\"right\">" + NonPayedTotal(pXmlDocument).ToString("N2") + "</td></tr>");
						// Both totals add up every listed document; overpaid documents add their
						// negative unpaid amount to the second total.
						iTotal += iDocumentTotal;
						iNonPayedTotal += NonPayedTotal(pXmlDocument);
					}
				}
				// The total label spans the first four columns, so the two sums line up under
				// Value and Unpaid.
				pResult.Append("<tr><td colspan=\"4\"><b>" + CXml.Escape(CTranslator.Translate("PageDeferred_" + "TOTAL", "Skupaj")) + "</b></td>" +
					"<td align=\"right\"><b>" + iTotal.ToString("N2") + "</b></td><td align=\"right\"><b>" + iNonPayedTotal.ToString("N2") + "</b></td></tr></table>");
			}
			else if (pPrintType == PrintType.CreateReminders)
			{
				// the chosen documents that are still unpaid, by partner
				System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<XmlElement>> pPartners = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<XmlElement>>();
				// Matches the freshly fetched documents against the selected rows by comparing key
				// text, so a selected row that no longer passes the filters is left out.
				foreach (XmlElement pXmlDocument in aDocuments)
				{
					bool bChosen = false;
					if (aRows != null)
						foreach (DataGridViewRow pRow in aRows)
							if (CXml.ObjToXml(pRow.Cells["iComputer"].Value) == pXmlDocument.GetAttribute("iComputer") && CXml.ObjToXml(pRow.Cells["iSequence"].Value) == pXmlDocument.GetAttribute("iSequence"))
								bChosen = true;
					// Documents without a partner, or with nothing left unpaid, get no reminder.
					if (!bChosen || pXmlDocument["Partner"] == null || NonPayedTotal(pXmlDocument) <= 0)
						continue;

					// Grouped by partner id: one reminder per partner, covering all of that
					// partner's chosen documents.
					string sPartner = pXmlDocument["Partner"].GetAttribute("iPartner");
					if (!pPartners.ContainsKey(sPartner))
						pPartners[sPartner] = new System.Collections.Generic.List<XmlElement>();
					pPartners[sPartner].Add(pXmlDocument);
				}

				// Also reached when nothing was selected, because no document then counts as
				// chosen.
				if (pPartners.Count == 0)
				{
					CDebug.Show(CTranslator.Translate("PageDeferred_" + "NOTHINGTOREMIND", "Izbrani dokumenti nimajo neplačanih zneskov partnerjev."), CDebug.Error);
					return;
				}

				XmlElement pReminder = null;
				foreach (System.Collections.Generic.List<XmlElement> aPartnerDocuments in pPartners.Values)
				{
					// A null result stops at that partner: reminders created for earlier partners
					// remain, and neither the reload nor the print below takes place.
					pReminder = CPageReminders.CreateReminder(aPartnerDocuments);
					if (pReminder == null)
						return;
				}

				// Reload so the new reminders show in the last-reminder column.
				Print(PrintType.DataGrid, true, null);

				// the reminder (the last one, when there are several partners) to print
				CPageReminders.PrintReminder((int)CXml.XmlToObj(typeof(int), pReminder.GetAttribute("iComputer")), (int)CXml.XmlToObj(typeof(int), pReminder.GetAttribute("iSequence")));
			}
		}
		catch (Exception exc)
		{
			string strError;
			strError = exc.Message + "(" + exc.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(strError);
			CDebug.Write(strError);
			CDebug.SendMail("Debug report", strError);
			CDebug.Show(strError, CDebug.Error);
		}
	}

	private static DateTime ReminderDate(XmlElement pDocument)
	{
		// A reminder without a readable date counts as the oldest possible, so any dated reminder
		// replaces it.
		return (CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")) as DateTime?) ?? DateTime.MinValue;
	}

	/// <summary>
	/// The selected rows, or null after telling that none is selected.
	/// </summary>
	private ArrayList SelectedRows()
	{
		// DataGridView.SelectedRows holds only whole-row selections; when there are none, the
		// current row stands in.
		ArrayList aRows = new ArrayList();
		foreach (DataGridViewRow pRow in m_pDataGrid.SelectedRows)
			aRows.Add(pRow);
		if (aRows.Count == 0 && m_pDataGrid.CurrentRow != null)
			aRows.Add(m_pDataGrid.CurrentRow);
		if (aRows.Count == 0)
		{
			CDebug.Show(CTranslator.Translate("PageDeferred_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
			return null;
		}
		return aRows;
	}

	/// <summary>
	/// Stores the document pXmlDocument (as the list read it) with what pChange sets on it.
	/// </summary>
	private static bool UpdateDocument(XmlElement pXmlDocument, Action<XmlElement> pChange)
	{
		// Builds an UpdateDocument command from the document as this page read it: every attribute
		// and child is copied, then pChange edits the copy. The result only says whether a reply
		// came.
		CCommunicationDocument pSend = new CCommunicationDocument();
		XmlElement pCommand = pSend.CreateElement("UpdateDocument");
		pSend["Packet"].AppendChild(pCommand);
		foreach (XmlAttribute pAttribute in pXmlDocument.Attributes)
			pCommand.SetAttribute(pAttribute.Name, pAttribute.Value);
		foreach (XmlNode pChild in pXmlDocument.ChildNodes)
		{
			// The extended office/company/cashier elements come from the registries, not the document.
			if (pChild.Name == "Office" || pChild.Name == "Company" || pChild.Name == "Cashier")
				continue;
			pCommand.AppendChild(pSend.ImportNode(pChild, true));
		}
		pChange(pCommand);

		return Send(pSend) != null;
	}

	/// <summary>
	/// Marks the selected documents paid today (bPaid, pPaidDate) or unpaid again.
	/// </summary>
	private void SetPaid(bool bPaid)
	{
		// Each selected row's document is stored with the new paid state; the first failed store
		// stops the rest.
		ArrayList aRows = SelectedRows();
		if (aRows == null)
			return;

		foreach (DataGridViewRow pRow in aRows)
		{
			bool bStored = UpdateDocument(pRow.Cells["pXmlDocument"].Value as XmlElement, delegate (XmlElement pCommand)
			{
				// Marking paid sets today's date at midnight as the payment date; marking unpaid
				// removes it. Partial payment children are copied unchanged, and NonPayedTotal
				// ignores them while bPaid is true.
				pCommand.SetAttribute("bPaid", CXml.ObjToXml(bPaid));
				if (bPaid)
					pCommand.SetAttribute("pPaidDate", CXml.ObjToXml(CDate.Date(DateTime.Now)));
				else
					pCommand.RemoveAttribute("pPaidDate");
			});
			if (!bStored)
				break;
		}

		// Reloads in any case, so the rows show what the server has now.
		Print(PrintType.DataGrid, true, null);
	}

	/// <summary>
	/// The partial payments of the selected document in CWndDeferredPayments; they are stored as
	/// its DeferredPayment{iPaidTotal, pPaidDate} children. Paid in full, the document is paid on
	/// the date of the last payment.
	/// </summary>
	private void DeferredPayments()
	{
		// Works on the current row only.
		if (m_pDataGrid.CurrentRow == null)
		{
			CDebug.Show(CTranslator.Translate("PageDeferred_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
			return;
		}

		XmlElement pXmlDocument = m_pDataGrid.CurrentRow.Cells["pXmlDocument"].Value as XmlElement;
		// A document marked paid without partial payments is refused; one paid through partial
		// payments can be opened to edit them.
		if (true.Equals(m_pDataGrid.CurrentRow.Cells["bPaid"].Value) && pXmlDocument.SelectNodes("DeferredPayment").Count == 0)
		{
			CDebug.Show(CTranslator.Translate("PageDeferred_" + "ALREADYPAID", "Dokument je že označen kot plačan."), CDebug.Error);
			return;
		}

		CWndDeferredPayments pWindow = CWndDeferredPayments.Instance;
		// The window gets the total and the existing payments; a payment without a readable date
		// gets the current time.
		pWindow.m_iTotal = (CXml.XmlToObj(typeof(decimal), pXmlDocument.GetAttribute("iTotal")) as decimal?) ?? 0;
		pWindow.m_aPayments = new System.Collections.Generic.List<CWndDeferredPayments.TPayment>();
		foreach (XmlElement pPayment in pXmlDocument.SelectNodes("DeferredPayment"))
		{
			CWndDeferredPayments.TPayment pItem = new CWndDeferredPayments.TPayment();
			pItem.m_iPaidTotal = (CXml.XmlToObj(typeof(decimal), pPayment.GetAttribute("iPaidTotal")) as decimal?) ?? 0;
			pItem.m_pPaidDate = (CXml.XmlToObj(typeof(DateTime), pPayment.GetAttribute("pPaidDate")) as DateTime?) ?? DateTime.Now;
			pWindow.m_aPayments.Add(pItem);
		}

		// Nothing is stored unless the window closes with OK.
		if (pWindow.ShowDialog() != DialogResult.OK)
			return;

		UpdateDocument(pXmlDocument, delegate (XmlElement pCommand)
		{
			XmlNode pOld;
			// All earlier DeferredPayment children are removed, and the window's list replaces
			// them in full.
			while ((pOld = pCommand.SelectSingleNode("DeferredPayment")) != null)
				pCommand.RemoveChild(pOld);

			decimal iPaid = 0;
			DateTime? pLastDate = null;
			foreach (CWndDeferredPayments.TPayment pItem in pWindow.m_aPayments)
			{
				XmlElement pPayment = pCommand.OwnerDocument.CreateElement("DeferredPayment");
				pPayment.SetAttribute("iPaidTotal", CXml.ObjToXml(pItem.m_iPaidTotal));
				pPayment.SetAttribute("pPaidDate", CXml.ObjToXml(pItem.m_pPaidDate));
				pCommand.AppendChild(pPayment);
				iPaid += pItem.m_iPaidTotal;
				if (pLastDate == null || pItem.m_pPaidDate > pLastDate)
					pLastDate = pItem.m_pPaidDate;
			}

			// The document counts as paid only when the payments add up exactly to the total,
			// dated by the latest payment. Example: total 100.00 paid as 60.00 and then 40.00 is
			// paid on the day of the 40.00 payment; 60.00 and 50.00 give 110.00, which stays
			// unpaid with a NonPayedTotal of -10.00.
			bool bPaid = iPaid == pWindow.m_iTotal && pLastDate != null;
			pCommand.SetAttribute("bPaid", CXml.ObjToXml(bPaid));
			if (bPaid)
				pCommand.SetAttribute("pPaidDate", CXml.ObjToXml(pLastDate.Value));
			else
				pCommand.RemoveAttribute("pPaidDate");
		});

		// Reloads whether or not the store succeeded.
		Print(PrintType.DataGrid, true, null);
	}

	/// <summary>
	/// Reprint / double click: the selected document in the print preview.
	/// </summary>
	public void PrintDocument()
	{
		try
		{
			if (m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageDeferred_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
				return;
			}

			// The document is read again by its key and shown in the print preview.
			CDocument.PrintDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value, null);
		}
		catch (Exception exc)
		{
			string strError;
			strError = exc.Message + "(" + exc.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(strError);
			CDebug.Write(strError);
			CDebug.SendMail("Debug report", strError);
			CDebug.Show(strError, CDebug.Error);
		}
	}

	/// <summary>
	/// The last reminder of the selected document in the print preview.
	/// </summary>
	private void PrintReminder()
	{
		// Uses the reminder stored in the row at the last load, which is the newest one that
		// covers the document.
		XmlElement pReminder = m_pDataGrid.CurrentRow != null ? m_pDataGrid.CurrentRow.Cells["pXmlReminder"].Value as XmlElement : null;
		if (pReminder == null)
		{
			CDebug.Show(CTranslator.Translate("PageDeferred_" + "NOREMINDER", "Za dokument ni opomina."), CDebug.Error);
			return;
		}

		// Prints the reminder by its own key, read from the reminder element.
		CPageReminders.PrintReminder((int)CXml.XmlToObj(typeof(int), pReminder.GetAttribute("iComputer")), (int)CXml.XmlToObj(typeof(int), pReminder.GetAttribute("iSequence")));
	}

	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			// The handler hangs on the main window (and the partner box), so it acts only for the
			// selected page.
			if (e.Handled || m_pParent == null || m_pParent.SelectedPage != this)
				return;

			// F5 "išči dokument": the documents of the filters are searched again.
			if (e.KeyCode == Keys.F5)
			{
				// Marked handled, so no other handler on the main window acts on the same F5.
				Print(PrintType.DataGrid, true, null);
				e.Handled = true;
			}
		}
		catch (Exception exc)
		{
			string strError;
			strError = exc.Message + "(" + exc.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(strError);
			CDebug.Write(strError);
			CDebug.SendMail("Debug report", strError);
			CDebug.Show(strError, CDebug.Error);
		}
	}

	/// <summary>
	/// Any change of a filter ends in a reload. A company change refills office and cashier, an
	/// office change refills cashier, and a partner change goes through the partner selector first.
	/// </summary>
	public void OnValueChanged(object sender, EventArgs e)
	{
		try
		{
			if (sender == m_pCompany)
			{
				// The lower selectors' events are off while they are refilled, so the reload runs
				// once, at the end of this call.
				m_pOffice.m_bEventsDisabled = true;
				m_pCashier.m_bEventsDisabled = true;
				CPageReminders.FillSelector(m_pOffice, CTranslator.Translate("PageDeferred_" + "ALLOFFICES", "Vse poslovalnice"), "GetOffices", "iCompany", m_pCompany.m_pValue, "Office");
				CPageReminders.FillSelector(m_pCashier, CTranslator.Translate("PageDeferred_" + "ALLCASHIERS", "Vse blagajne"), "GetCashiers", "iOffice", m_pOffice.m_pValue, "Cashier");
				m_pOffice.m_bEventsDisabled = false;
				m_pCashier.m_bEventsDisabled = false;
			}

			if (sender == m_pOffice)
			{
				m_pCashier.m_bEventsDisabled = true;
				CPageReminders.FillSelector(m_pCashier, CTranslator.Translate("PageDeferred_" + "ALLCASHIERS", "Vse blagajne"), "GetCashiers", "iOffice", m_pOffice.m_pValue, "Cashier");
				m_pCashier.m_bEventsDisabled = false;
			}

			// Typing a partner opens the partner selector with the text typed so far; an emptied box
			// lists the documents of all partners.
			if (sender == m_pPartnerSearch)
			{
				// Example: typing "ab" opens the selector with "ab"; OK sets m_iPartner. Cancel
				// keeps the earlier partner, and the box shows that partner's title again.
				string sSearch = m_pPartnerSearch.m_pValue as string;
				string sTitle = null;

				if (sSearch != null && sSearch.Trim() != "")
				{
					CWndPartners pPartners = CWndPartners.Instance;
					pPartners.m_pInput.m_bEventsDisabled = true;
					pPartners.m_pInput.m_pValue = sSearch;
					pPartners.m_pInput.m_bEventsDisabled = false;

					if (pPartners.ShowDialog() == DialogResult.OK)
						m_iPartner = pPartners.m_iPartner;
				}
				else
					m_iPartner = null;

				// The partner's title is read from the server by id; if that fails, the box is
				// emptied even though m_iPartner stays set.
				if (m_iPartner != null)
				{
					CCommunicationDocument pSend = new CCommunicationDocument();
					pSend["Packet"].AppendChild(pSend.CreateElement("GetPartners"));
					pSend["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
					CCommunicationDocument pReceive = Send(pSend);
					if (pReceive != null && pReceive["Packet"]["Partner"] != null)
						sTitle = pReceive["Packet"]["Partner"].GetAttribute("sTitle");
				}

				// Writing the title back has events off, so it does not open the selector again.
				m_pPartnerSearch.m_bEventsDisabled = true;
				m_pPartnerSearch.m_pValue = sTitle;
				m_pPartnerSearch.m_bEventsDisabled = false;
			}

			Print(PrintType.DataGrid, true, null);
		}
		catch (Exception exc)
		{
			string strError;
			strError = exc.Message + "(" + exc.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(strError);
			CDebug.Write(strError);
			CDebug.SendMail("Debug report", strError);
			CDebug.Show(strError, CDebug.Error);
		}
	}

	/// <summary>
	/// The menu opens only on a selected document; its items fit the selection.
	/// </summary>
	public void OnOpening(object sender, System.ComponentModel.CancelEventArgs e)
	{
		try
		{
			// Right-clicking with no current row opens no menu.
			if (m_pDataGrid.CurrentRow == null)
			{
				e.Cancel = true;
				return;
			}

			// The items follow the current row only, even when more rows are selected.
			bool bPaid = true.Equals(m_pDataGrid.CurrentRow.Cells["bPaid"].Value);
			m_pMenu.Items["Paid"].Enabled = !bPaid;
			m_pMenu.Items["UnPaid"].Enabled = bPaid;
			m_pMenu.Items["PrintReminder"].Enabled = m_pDataGrid.CurrentRow.Cells["pXmlReminder"].Value != null;
			m_pMenu.Items["CreateReminders"].Enabled = !bPaid;

			// The e-mail submenu is filled when it opens; an entry makes it open.
			CToolStripMenuItem pSendMail = m_pMenu.Items["SendMail"] as CToolStripMenuItem;
			// A placeholder entry lets the submenu open; OnDropDownOpening replaces the entries
			// with the real ones.
			if (pSendMail.DropDownItems.Count == 0)
				pSendMail.DropDownItems.Add("...");
		}
		catch (Exception exc)
		{
			string strError;
			strError = exc.Message + "(" + exc.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(strError);
			CDebug.Write(strError);
			CDebug.SendMail("Debug report", strError);
			CDebug.Show(strError, CDebug.Error);
		}
	}

	/// <summary>
	/// "Pošlji na e-mail": the selected document, as printed, to the partner by e-mail.
	/// </summary>
	public void OnDropDownOpening(object sender, EventArgs e)
	{
		try
		{
			// Runs only for the e-mail submenu and only with a current row.
			if (sender != m_pMenu.Items["SendMail"] || m_pDataGrid.CurrentRow == null)
				return;

			// The full document is read again, rendered to text in pData, and handed to the mail
			// menu along with the partner, if any.
			CCommunicationDocument pDocument = CDocument.GetDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value);
			if (pDocument == null || pDocument["Packet"]["Document"] == null)
				return;

			XmlElement pXmlDocument = pDocument["Packet"]["Document"];
			ValueType iPartner = pXmlDocument["Partner"] != null ? CXml.XmlToObj(typeof(int), pXmlDocument["Partner"].GetAttribute("iPartner")) as ValueType : null;
			StringBuilder pData = new StringBuilder();
			CDocument.GetDocumentString(pDocument, null, null, pData);

			// The subject is the type title and the document number, for example "<type title>
			// <number>", trimmed when either part is empty.
			CManager.SendMailMenu((sender as ToolStripMenuItem).DropDownItems, pData, null, null, iPartner, (m_pDataGrid.CurrentRow.Cells["sType"].Value + " " + pXmlDocument.GetAttribute("sDocument")).Trim(), null);
		}
		catch (Exception exc)
		{
			string strError;
			strError = exc.Message + "(" + exc.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(strError);
			CDebug.Write(strError);
			CDebug.SendMail("Debug report", strError);
			CDebug.Show(strError, CDebug.Error);
		}
	}

	#endregion Deferred documents
}
