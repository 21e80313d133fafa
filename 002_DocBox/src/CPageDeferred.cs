using System;
using System.Drawing;
using System.Text;
using System.Drawing.Printing;
using System.Diagnostics;
using System.Management;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Collections;

internal partial class CPageDeferred : CPage
{
	#region Data

	/// <summary>
	/// Picks the output target for Print; the values are set explicitly.
	/// </summary>
	public enum PrintType
	{
		DataGrid = 1,
		Printer = 2,
		CreateReminders = 3
	}

	public static CPageDeferred m_pInstance;

	// layout
	public CPanel m_pLayout;
	public CDataGridView m_pDataGrid;
	public ContextMenuStrip m_pMenu;

	// filter
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pCashier;
	public CDateTimePicker m_pFromDate;
	public CComboBox m_pType;
	public CDateTimePicker m_pToDate;
	public CCheckBox m_pNonPayedOnly;
	public CCheckBox m_pOutOfPaymentTermOnly;
	public CTextBox m_pPartnerSearch;
	public ValueType m_iPartner;

	// communications
	public CCommunicationDocument m_pROffices;

	#endregion Data

	#region Initialization

	public CPageDeferred()
	{
		try
		{
			// A second construction returns here and builds no controls, so only the first object
			// is ever laid out. Reach the page through Instance.
			if (m_pInstance != null)
				return;

			// The static is set before any control exists. If a later step throws, the catch below
			// swallows it, and Instance keeps returning this partly built page without trying
			// again.
			m_pInstance = this;

			//----------------------------------------------------------------------------------------
			// initialize

			BackColor = Color.White;
			Text = CTranslator.Translate("PageDeferred_" + "4BBF1CF3", "Odlož. plač.");

			CWndManager.Instance.KeyDown += OnKeyDown;

			//----------------------------------------------------------------------------------------
			// initialize layout

			m_pLayout = new CPanel();
			// Every id in this markup must match a later m_pLayout["..."] lookup. Renaming one on
			// only one side breaks the control placement for that filter.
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
			Controls.Add(m_pLayout);

			// initialize nonpayedonly filter
			m_pNonPayedOnly = new CCheckBox();
			m_pLayout["pNonPayedOnly"].Controls.Add(m_pNonPayedOnly);
			m_pNonPayedOnly.ValueChanged += OnValueChanged;

			// initialize outofpaymenttermonly filter
			m_pOutOfPaymentTermOnly = new CCheckBox();
			m_pLayout["pOutOfPaymentTermOnly"].Controls.Add(m_pOutOfPaymentTermOnly);
			m_pOutOfPaymentTermOnly.ValueChanged += OnValueChanged;

			// initialize partner filter
			m_pPartnerSearch = new CTextBox(typeof(string));
			// The search box forwards its keys to the same handler as the window manager, so key
			// handling works while the box has focus.
			m_pPartnerSearch.KeyDown += OnKeyDown;
			m_pLayout["pPartnerSearch"].Controls.Add(m_pPartnerSearch);
			m_pPartnerSearch.m_bSelectAll = true;
			m_pPartnerSearch.ValueChanged += OnValueChanged;

			// initialize company filter
			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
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
			m_pMenu.Opening += OnOpening;

			// All command items share OnSubmit, so the sender is the only way to tell them apart.
			// Keep each Name unique.
			CToolStripMenuItem pPrintDocument = new CToolStripMenuItem();
			pPrintDocument.Name = "PrintDocument";
			pPrintDocument.Text = CTranslator.Translate("PageDeferred_" + "4BBF1D07", "Ponovni tisk");
			pPrintDocument.Submit += OnSubmit;
			m_pMenu.Items.Add(pPrintDocument);

			CToolStripMenuItem pSendMail = new CToolStripMenuItem();
			pSendMail.Name = "SendMail";
			pSendMail.Text = CTranslator.Translate("PageDeferred_" + "4E3076EE", "Pošlji na e-mail");
			pSendMail.DropDownOpening += OnDropDownOpening;
			m_pMenu.Items.Add(pSendMail);

			// Separators get names too, so they can be looked up by Name like the command items.
			ToolStripItem pEmptySpace1 = m_pMenu.Items.Add("-");
			pEmptySpace1.Name = "EmptySpace1";

			CToolStripMenuItem pPrintReminder = new CToolStripMenuItem();
			pPrintReminder.Name = "PrintReminder";
			pPrintReminder.Text = CTranslator.Translate("PageDeferred_" + "5486BC66", "Ponovni tisk opomina");
			pPrintReminder.Submit += OnSubmit;
			m_pMenu.Items.Add(pPrintReminder);

			CToolStripMenuItem pCreateReminder = new CToolStripMenuItem();
			pCreateReminder.Name = "CreateReminders";
			pCreateReminder.Text = CTranslator.Translate("PageDeferred_" + "5486125C", "Kreiraj opomin");
			pCreateReminder.Submit += OnSubmit;
			m_pMenu.Items.Add(pCreateReminder);

			ToolStripItem pEmptySpace2 = m_pMenu.Items.Add("-");
			pEmptySpace2.Name = "EmptySpace2";

			CToolStripMenuItem pTogglePaid = new CToolStripMenuItem();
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
			pChangeDate.Name = "PaidDate";
			pChangeDate.Text = CTranslator.Translate("PageDeferred_" + "5252C59F", "Spremeni datum plačila");
			pChangeDate.Submit += OnSubmit;
			m_pMenu.Items.Add(pChangeDate);

			ToolStripItem pEmptySpace3 = m_pMenu.Items.Add("-");
			pEmptySpace3.Name = "EmptySpace3";

			CToolStripMenuItem pDeferredPayments = new CToolStripMenuItem();
			pDeferredPayments.Name = "DeferredPayments";
			pDeferredPayments.Text = CTranslator.Translate("PageDeferred_" + "5270287D", "Vnesi delna plačila");
			pDeferredPayments.Submit += OnSubmit;
			m_pMenu.Items.Add(pDeferredPayments);

			ToolStripItem pEmptySpace4 = m_pMenu.Items.Add("-");
			pEmptySpace4.Name = "EmptySpace4";

			CToolStripMenuItem pInternalNotice = new CToolStripMenuItem();
			pInternalNotice.Name = "InternalNotice";
			pInternalNotice.Text = CTranslator.Translate("PageDeferred_" + "4C8F85B0", "Interne opombe");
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
			// The grid is display-only. Edits go through the context menu, and a double-click
			// reprints.
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += OnDoubleClick;
			m_pDataGrid.ContextMenuStrip = m_pMenu;
			// Several rows can be selected at once. The menu commands can therefore meet more than
			// one document.
			m_pDataGrid.MultiSelect = true;
			m_pDataGrid.m_bSummary = true;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			//----------------------------------------------------------------------------------------
			// startup columns

			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(Int32), null) { Visible = false, Frozen = true });
			// Hidden row data rides in these columns. In a DataGridView, freezing a column also
			// freezes every column to its left, so these leading hidden columns are frozen to keep
			// sDocument frozen.
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(Int32), null) { Visible = false, Frozen = true });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("pXmlDocument", "pXmlDocument", typeof(object), null) { Visible = false, Frozen = true });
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
			// iType holds the numeric type and stays hidden. sType shows the text under the same
			// header, and only sType sorts.
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sType", CTranslator.Translate("PageDeferred_" + "4BBF2401", "Tip dok."), typeof(string), null) { Width = 80, m_bSortable = true });

			// payment terms (hidden)
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iPaymentTerm", "iPaymentTerm", typeof(int), null) { Visible = false });

			// payment terms		
			CDataGridViewTextBoxColumn pPaymentTerm = new CDataGridViewTextBoxColumn("pPaymentTerm", CTranslator.Translate("PageDeferred_" + "4BBF2407", "Rok plačila"), typeof(DateTime), "dd.MM.yyyy") { Width = 100, m_bSortable = true };
			pPaymentTerm.m_pTranslates = new System.Collections.Hashtable();
			// A payment-term cell equal to exactly this DateTime, at midnight, shows the
			// translated paid text instead of a date. Hashtable lookup compares the full value, so
			// the same day with any time part still shows as a date.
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
			// The default range is the current month, from the 1st at 00:00:00. The value is
			// assigned before ValueChanged is hooked, so setting the default triggers no refresh.
			m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
			m_pFromDate.ValueChanged += OnValueChanged;

			// intialize to date
			m_pToDate = new CDateTimePicker();
			m_pLayout["pToDate"].Controls.Add(m_pToDate);
			// The range ends on the last day of the month at 23:59:59. For a 30-day month that is
			// the 30th; for a 31-day month, the 31st. As with the start date, the handler is
			// attached only afterwards.
			m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
			m_pToDate.ValueChanged += OnValueChanged;

			// initialize container for buttons
			m_pShortcutsContainer = new CPanel();
			m_pShortcutsContainer.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
			//
			System.Windows.Forms.FlowLayoutPanel pButtonContainer = new System.Windows.Forms.FlowLayoutPanel();
			pButtonContainer.Dock = DockStyle.Fill;
			m_pShortcutsContainer["pShortcuts"].Controls.Add(pButtonContainer);

			// add button
			CButton pButton = CWndManager.Instance.AddShortcutButton(pButtonContainer, Keys.F5, CTranslator.Translate("PageDeferred_" + "52383B1D", "išči dokument"));
			pButton.Width = 90;
		}
		catch (Exception exc)
		{
			// Constructor failures are logged, mailed and shown, but not rethrown. The caller
			// still receives an object, possibly missing controls.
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
		base.Dispose(bDisposing);
	}
	public static CPageDeferred Instance
	{
		get
		{
			try
			{
				// The page is created lazily on first access and reused for the process lifetime.
				if (m_pInstance == null)
					m_pInstance = new CPageDeferred();
			}
			catch (Exception exc)
			{
				string strError;
				// A failure here is reported but not rethrown. The getter then returns whatever
				// the static holds, which may be a partly built page.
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

			// Print is shown after the base setup has run, so this page adds Print on top of the
			// default button set.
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
	public static StringBuilder PrintCallBack(object pData)
	{
		try
		{
			// get data		
			CCommunicationDocument pReportHead = (pData as object[])[0] as CCommunicationDocument;

			// store grouping option
			if (CWndPrintPreview.Instance.GetDisplayColumn("bGroupByPartners") != null)
				COptions.m_pOptions["Options"]["PageDeferred"].SetAttribute("bGroupByPartners", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("bGroupByPartners").Checked));
			COptions.SaveOptions();

			// print
			StringBuilder pResult = null;
			// The callback is static, so it goes through Instance. That call builds the page if it
			// does not exist yet.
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
		// null is the result whenever printing failed and the error has already been reported.
		return null;
	}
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
				Print(PrintType.Printer, true, null);
			}

			// The base handler still runs after Print, so shared toolbar actions keep working on
			// this page.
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
}
