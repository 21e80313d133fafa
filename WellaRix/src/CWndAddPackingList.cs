/*
 * A modal window that turns a partner's delivery notes that are not yet invoiced into one invoice
 * of delivery notes. OnLoad fills the company, office and payment selectors from server requests.
 * InitializePartner then looks up the partner in m_iPartner and runs InitializePaymentTerm,
 * InitializeDataGrid (which lists the notes and calls InitializeItems) and InitializeScreen in
 * that order. Selector changes, the buttons and the bCollect check boxes re-enter that chain at
 * the matching step; m_bInitializeDataGridDisabled and the controls' m_bEventsDisabled flags keep
 * bulk updates from refreshing once per row or per selector. Submit sends one AddDocument with the
 * chosen notes' items, then one packet of UpdateDocument commands that stamp each note with the
 * new invoice, and sets DialogResult to OK. The window is one reused instance, and every method
 * hands its exceptions to CDebug instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Security;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Web;
using System.Net.Sockets;
using System.Xml;
using System.Runtime.InteropServices;

partial class CWndAddPackingList : CWindow
{
	/// <summary>
	/// The one shared window, created by Instance and reused. OnClosing clears its per-use state.
	/// </summary>
	public static CWndAddPackingList m_pInstance;

	/// <summary>
	/// Boxed partner id. Null means no partner is selected.
	/// </summary>
	public ValueType m_iPartner;

	/// <summary>
	/// One invoiced delivery note, identified by the pair of its computer and sequence numbers.
	/// Submit adds one per note it sent to m_aDocuments.
	/// </summary>
	public class TDocument
	{
		public Int32 m_iComputer;

		public Int32 m_iSequence;

	}

	/// <summary>
	/// Submit fills it once the invoice and the note updates have been sent. It is null otherwise,
	/// and OnClosing sets it back to null.
	/// </summary>
	public List<TDocument> m_aDocuments;

	public string m_sLanguage;

	/// <summary>
	/// Its value is the boxed iCompany of the chosen item, which is sent with GetOffices,
	/// GetDocuments and AddDocument.
	/// </summary>
	public CComboBox m_pCompany;

	/// <summary>
	/// Its items depend on the company. InitializeOffices rebuilds them whenever the company
	/// changes, and keeps the earlier choice where possible.
	/// </summary>
	public CComboBox m_pOffice;

	/// <summary>
	/// Holds the partner's title once the partner is looked up. Return in this box opens
	/// CWndPartners, searched by its text.
	/// </summary>
	public CTextBox m_pPartnerSearch;

	/// <summary>
	/// Lower bound of the notes' creation date, sent as pFromDate. It starts at midnight on the
	/// first day of the current month.
	/// </summary>
	public CDateTimePicker m_pFromDate;

	/// <summary>
	/// Upper bound of the notes' creation date, sent as pToDate. It starts at 23:59:59 on the last
	/// day of the current month.
	/// </summary>
	public CDateTimePicker m_pToDate;


	/// <summary>
	/// Date of the invoice. It is also the start date handed to the payment term.
	/// </summary>
	public CDateTimePicker m_pCreated;

	/// <summary>
	/// InitializePaymentTerm sets its start date and its term. Submit reads m_iPaymentTerm only for
	/// a deferred payment.
	/// </summary>
	public CPaymentTerm m_pPaymentTerm;

	/// <summary>
	/// Its values are the iPayment numbers from GetPayments, without the delivery-note payment
	/// type.
	/// </summary>
	public CComboBox m_pPayment;

	/// <summary>
	/// All cells of this layout are addressed by the ids in its table markup.
	/// </summary>
	public CPanel m_pLayout;

	/// <summary>
	/// Maps the boxed iOffice to the Office element of the chosen company, and is rebuilt by
	/// InitializeOffices. InitializeDataGrid reads office titles from it, so a note of an office
	/// missing here shows no office name.
	/// </summary>
	public Hashtable m_pOffices;

	/// <summary>
	/// The Partner element that GetPartners returned for m_iPartner, or null. Submit requires it
	/// and copies it into the invoice, and InitializePaymentTerm reads its iPaymentTerm.
	/// </summary>
	public XmlElement m_pXmlPartner;

	public ContextMenuStrip m_pMenu;

	/// <summary>
	/// Order number of the invoice. The import button next to it can fill it from the chosen notes.
	/// </summary>
	public CTextBox m_pOrderNumber;

	/// <summary>
	/// The F12 button, which submits the invoice.
	/// </summary>
	public CButton m_pSubmit;

	/// <summary>
	/// Notice of the invoice, multi-line. The import button next to it can fill it from the chosen
	/// notes.
	/// </summary>
	public CTextBox m_pNotice;

	public CButton m_pImportNotice;

	public Hashtable m_pPredefinedDocuments;

	/// <summary>
	/// Maps the boxed iCompany to its Company element. InitializeCompanies rebuilds it on each
	/// load.
	/// </summary>
	public Hashtable m_pCompanies;


	public CButton m_pImportOrderNumber;

	/// <summary>
	/// While this is true, InitializeDataGrid returns at once. OnLoad sets it so that filling the
	/// selectors does not fetch the notes; InitializePartner then loads them once.
	/// </summary>
	public bool m_bInitializeDataGridDisabled;

	/// <summary>
	/// The partner's delivery notes. Only the bCollect box of a row can change, and the checked
	/// rows are the ones invoiced.
	/// </summary>
	public CDataGridView m_pDocuments;

	/// <summary>
	/// Read-only list of the items of the checked notes. It is rebuilt from the grid of notes after
	/// every check change or reload.
	/// </summary>
	public CDataGridView m_pItems;

	/// <summary>
	/// The reply to GetPayments, kept so that GetPayment can find the element of the chosen payment
	/// by its iPayment.
	/// </summary>
	public CCommunicationDocument m_pRPayments;

	public CButton m_pLinkAll;

	public CButton m_pUnLinkAll;

	public CButton m_pSearch;

	/// <summary>
	/// Builds the form, its layout, its controls and both grids once. The data is loaded by OnLoad
	/// on each showing.
	/// </summary>
	public CWndAddPackingList()
	{
		string sDebug;

		// bDispose decides in the finally block whether the half-built window is disposed.
		bool bDispose = false;

		try
		{
			// A second construction returns at once; the one window is m_pInstance.
			if (m_pInstance != null)
			{
				bDispose = true;
				return;
			}

			m_pInstance = this;

			m_iPartner = null;
			m_aDocuments = null;
			m_sLanguage = null;
			m_pOffices = new Hashtable();
			m_pCompanies = new Hashtable();
			m_bInitializeDataGridDisabled = false;

			// The default size, which is replaced below when the options hold a stored width and
			// height.
			Size = new System.Drawing.Size(900, 650);
			Text = CTranslator.Translate("WndAddPackingList_" + "TITLE", "Faktura dobavnic");

			// The size and state of the last use (OnResize stores them).
			XmlElement pOptions = COptions.m_pOptions["Options"]["WndAddPackingList"];

			// Both attributes must be present to restore the size. If either is empty, the size
			// stays 900 × 650.
			if (pOptions != null && pOptions.GetAttribute("iWidth") != "" && pOptions.GetAttribute("iHeight") != "")
			{
				Size = new System.Drawing.Size((int)CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iWidth")), (int)CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iHeight")));
			}

			if (pOptions != null && pOptions.GetAttribute("bMaximized") != "" && (bool)CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bMaximized")))
			{
				WindowState = FormWindowState.Maximized;
			}

			// The handlers are attached only after the stored size and state are applied, so
			// applying them does not reach OnResize and save the options again.
			Load += new EventHandler(OnLoad);
			KeyDown += new KeyEventHandler(OnKeyDown);
			Closing += new CancelEventHandler(OnClosing);
			Resize += new EventHandler(OnResize);

			m_pLayout = new CPanel();
			// The ids are the keys of the m_pLayout indexer below and in InitializePartner
			// (pPartner[Id], pPartner[Address]) and InitializeScreen (pPaymentTermContainer).
			m_pLayout.Initialize(
				"<table>" +
					"<tr height=\"*\">" +
						"<td width=\"*\" style=\"padding: 2px\">" +
							"<table cellpadding=\"2px\" cellspacing=\"2px\">" +
								"<tr height=\"160px\">" +
									"<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
										"<table>" +
											"<tr height=\"22px\">" +
												"<td width=\"100px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddPackingList_" + "COMPANY", "Podjetje")) + "</td>" +
												"<td width=\"200px\" id=\"pCompany\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"100px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddPackingList_" + "OFFICE", "Poslovalnica")) + "</td>" +
												"<td width=\"200px\" id=\"pOffice\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"100px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddPackingList_" + "PARTNER", "Partner")) + "</td>" +
												"<td width=\"200px\" id=\"pPartner[Search]\"></td>" +
											"</tr>" +
											"<tr height=\"20px\">" +
												"<td width=\"35px\">" + CXml.Escape(CTranslator.Translate("WndAddPackingList_" + "ID", "D.Š.:")) + "</td>" +
												"<td width=\"80px\" id=\"pPartner[Id]\"></td>" +
												"<td width=\"50px\">" + CXml.Escape(CTranslator.Translate("WndAddPackingList_" + "ADDRESS", "Naslov:")) + "</td>" +
												"<td width=\"*\" id=\"pPartner[Address]\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddPackingList_" + "DATEFROM", "Datum od")) + "</td>" +
												"<td width=\"140px\" id=\"pFromDate\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddPackingList_" + "DATETO", "Datum do")) + "</td>" +
												"<td width=\"140px\" id=\"pToDate\"></td>" +
												"<td width=\"80px\" style=\"padding-left: 5px\" id=\"pSearch\"></td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
									"<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
										"<table>" +
											"<tr height=\"22px\">" +
												"<td width=\"110px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddPackingList_" + "DATE", "Datum")) + "</td>" +
												"<td width=\"200px\" id=\"pCreated\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"110px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddPackingList_" + "PAYMENT", "Plačilo")) + "</td>" +
												"<td width=\"200px\" id=\"pPayment\"></td>" +
											"</tr>" +
											"<tr height=\"22px\" id=\"pPaymentTermContainer\">" +
												"<td width=\"110px\">" + CXml.Escape(CTranslator.Translate("WndAddPackingList_" + "PAYMENTTERM", "Rok plačila")) + "</td>" +
												"<td width=\"120px\" id=\"pPaymentTerm\"></td>" +
											"</tr>" +
											"<tr height=\"22px\" id=\"pOrderNumberContainer\">" +
												"<td width=\"110px\">" + CXml.Escape(CTranslator.Translate("WndAddPackingList_" + "ORDERNUMBER", "Št. naročila")) + "</td>" +
												"<td width=\"200px\" id=\"pOrderNumber\"></td>" +
												"<td width=\"80px\" style=\"padding-left: 5px\" id=\"pImportOrderNumber\"></td>" +
											"</tr>" +
											"<tr height=\"*\">" +
												"<td width=\"110px\">" + CXml.Escape(CTranslator.Translate("WndAddPackingList_" + "NOTICE", "Opombe")) + "</td>" +
												"<td width=\"200px\" id=\"pNotice\"></td>" +
												"<td width=\"80px\" style=\"padding-left: 5px\" id=\"pImportNotice\"></td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
								"</tr>" +
								"<tr height=\"26px\">" +
									"<td width=\"*\">" +
										"<table>" +
											"<tr height=\"*\">" +
												"<td width=\"*\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddPackingList_" + "DOCUMENTS", "Dobavnice")) + "</td>" +
												"<td width=\"100px\" id=\"pLinkAll\"></td>" +
												"<td width=\"100px\" style=\"padding-left: 5px\" id=\"pUnLinkAll\"></td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
								"</tr>" +
								"<tr height=\"*\">" +
									"<td width=\"40%\" id=\"pDocuments\" style=\"border: 1px solid #808080\"></td>" +
									"<td width=\"60%\" id=\"pItems\" style=\"border: 1px solid #808080\"></td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
					"<tr height=\"30px\" id=\"pStatus\">" +
						"<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
							"<table bgcolor=\"#808080\">" +
								"<tr height=\"*\">" +
									"<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
				"</table>");
			Controls.Add(m_pLayout);

			// A second panel splits the status row into a left area for Escape and F5 and a right
			// area for F12.
			CPanel pShortcuts = new CPanel();
			pShortcuts.Initialize(
				"<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
						"<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
					"</tr>" +
				"</table>");
			m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

			FlowLayoutPanel pLeft = new FlowLayoutPanel();
			pLeft.Dock = DockStyle.Fill;
			pShortcuts["pShortcutsLeft"].Controls.Add(pLeft);

			FlowLayoutPanel pRight = new FlowLayoutPanel();
			pRight.Dock = DockStyle.Fill;
			// Right-to-left flow keeps the confirm button against the right edge.
			pRight.FlowDirection = FlowDirection.RightToLeft;
			pShortcuts["pShortcutsRight"].Controls.Add(pRight);

			// These keys match the cases in OnKeyDown: Escape cancels, F5 lists the notes again
			// and F12 submits.
			AddShortcutButton(pLeft, Keys.Escape, CTranslator.Translate("WndAddPackingList_" + "CANCELLOWER", "prekliči"));
			AddShortcutButton(pLeft, Keys.F5, CTranslator.Translate("WndAddPackingList_" + "SEARCHLOWER", "išči dobavnice"));
			m_pSubmit = AddShortcutButton(pRight, Keys.F12, CTranslator.Translate("WndAddPackingList_" + "SUBMITLOWER", "potrdi"));

			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			// The company, the office, both dates, the invoice date and the payment all go to
			// OnValueChanged, which tells them apart by sender.
			m_pCompany.ValueChanged += new EventHandler(OnValueChanged);

			m_pOffice = new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged += new EventHandler(OnValueChanged);

			m_pPartnerSearch = new CTextBox(typeof(string));
			m_pPartnerSearch.m_bSelectAll = true;
			m_pLayout["pPartner[Search]"].Controls.Add(m_pPartnerSearch);

			// The delivery notes of the current month are offered first.
			m_pFromDate = new CDateTimePicker();
			m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
			m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
			m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);

			m_pToDate = new CDateTimePicker();
			// The day count comes from DaysInMonth. In February of a leap year the range ends on
			// the 29th at 23:59:59, so together with the start the whole month is covered.
			m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
			m_pLayout["pToDate"].Controls.Add(m_pToDate);
			m_pToDate.ValueChanged += new EventHandler(OnValueChanged);

			m_pSearch = new CButton();
			m_pSearch.Text = CTranslator.Translate("WndAddPackingList_" + "SEARCH", "išči");
			// Every button of this window goes to OnSubmit, which dispatches on the sender.
			m_pSearch.Submit += new EventHandler(OnSubmit);
			m_pLayout["pSearch"].Controls.Add(m_pSearch);

			m_pCreated = new CDateTimePicker();
			m_pCreated.Value = DateTime.Now;
			m_pLayout["pCreated"].Controls.Add(m_pCreated);
			m_pCreated.ValueChanged += new EventHandler(OnValueChanged);

			m_pPayment = new CComboBox();
			m_pLayout["pPayment"].Controls.Add(m_pPayment);
			m_pPayment.ValueChanged += new EventHandler(OnValueChanged);

			m_pPaymentTerm = new CPaymentTerm();
			m_pLayout["pPaymentTerm"].Controls.Add(m_pPaymentTerm);

			m_pOrderNumber = new CTextBox(typeof(string));
			m_pLayout["pOrderNumber"].Controls.Add(m_pOrderNumber);

			m_pImportOrderNumber = new CButton();
			m_pImportOrderNumber.Text = CTranslator.Translate("WndAddPackingList_" + "IMPORTLOWER", "prenesi");
			m_pImportOrderNumber.Submit += new EventHandler(OnSubmit);
			m_pLayout["pImportOrderNumber"].Controls.Add(m_pImportOrderNumber);

			m_pNotice = new CTextBox(typeof(string));
			m_pNotice.Multiline = true;
			m_pNotice.Height = 60;
			m_pLayout["pNotice"].Controls.Add(m_pNotice);

			m_pImportNotice = new CButton();
			m_pImportNotice.Text = CTranslator.Translate("WndAddPackingList_" + "IMPORTLOWER", "prenesi");
			m_pImportNotice.Submit += new EventHandler(OnSubmit);
			m_pLayout["pImportNotice"].Controls.Add(m_pImportNotice);

			m_pLinkAll = new CButton();
			m_pLinkAll.Text = CTranslator.Translate("WndAddPackingList_" + "LINKALL", "izberi vse");
			m_pLinkAll.Submit += new EventHandler(OnSubmit);
			m_pLayout["pLinkAll"].Controls.Add(m_pLinkAll);

			m_pUnLinkAll = new CButton();
			m_pUnLinkAll.Text = CTranslator.Translate("WndAddPackingList_" + "UNLINKALL", "odznači vse");
			m_pUnLinkAll.Submit += new EventHandler(OnSubmit);
			m_pLayout["pUnLinkAll"].Controls.Add(m_pUnLinkAll);

			// The delivery notes of the partner; only bCollect (invoice it) can be changed.
			m_pDocuments = new CDataGridView();
			m_pDocuments.Dock = DockStyle.Fill;
			m_pDocuments.AllowUserToAddRows = false;
			m_pDocuments.AllowUserToDeleteRows = false;
			m_pDocuments.AllowUserToResizeRows = false;
			m_pDocuments.MultiSelect = false;
			// A double click prints the current note. These two handlers then work as a pair: the
			// first commits a check-box click at once, and the second rebuilds the items.
			m_pDocuments.DoubleClick += new EventHandler(OnDoubleClick);
			m_pDocuments.CurrentCellDirtyStateChanged += new EventHandler(OnCurrentCellDirtyStateChanged);
			m_pDocuments.CellValueChanged += new DataGridViewCellEventHandler(OnCellValueChanged);
			m_pLayout["pDocuments"].Controls.Add(m_pDocuments);
			{
				CDataGridViewTextBoxColumn pColumn;

				// Columns are added in the order in which InitializeDataGrid passes values to
				// Rows.Add. Adding, removing or moving a column means changing that call too.
				m_pDocuments.Columns.Add(new CDataGridViewCheckBoxColumn("bCollect", ""));
				m_pDocuments.Columns["bCollect"].Width = 25;

				// The two hidden key columns identify a note. They keep checks across reloads and
				// give PrintDocument its arguments.
				pColumn = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
				pColumn.Visible = false;
				m_pDocuments.Columns.Add(pColumn);

				pColumn = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
				pColumn.Visible = false;
				m_pDocuments.Columns.Add(pColumn);

				// The stored delivery note (XmlElement) with its items.
				pColumn = new CDataGridViewTextBoxColumn("pXmlDocument", "pXmlDocument", typeof(object), null);
				pColumn.Visible = false;
				m_pDocuments.Columns.Add(pColumn);

				pColumn = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("WndAddPackingList_" + "DOCUMENT", "Dobavnica"), typeof(string), null);
				pColumn.ReadOnly = true;
				pColumn.Width = 90;
				m_pDocuments.Columns.Add(pColumn);

				pColumn = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("WndAddPackingList_" + "DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
				pColumn.ReadOnly = true;
				pColumn.Width = 80;
				m_pDocuments.Columns.Add(pColumn);

				// Holds the office title that InitializeDataGrid looks up in m_pOffices, not the
				// number.
				pColumn = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("WndAddPackingList_" + "OFFICE", "Poslovalnica"), typeof(string), null);
				pColumn.ReadOnly = true;
				pColumn.Width = 100;
				m_pDocuments.Columns.Add(pColumn);

				// The note's stored total, shown with two decimals.
				pColumn = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("WndAddPackingList_" + "TOTAL", "Vrednost"), typeof(decimal), "N2");
				pColumn.ReadOnly = true;
				pColumn.Width = 75;
				m_pDocuments.Columns.Add(pColumn);
			}

			// The items of the delivery notes chosen for the invoice.
			m_pItems = new CDataGridView();
			m_pItems.Dock = DockStyle.Fill;
			m_pItems.AllowUserToAddRows = false;
			m_pItems.AllowUserToDeleteRows = false;
			m_pItems.AllowUserToResizeRows = false;
			m_pItems.ReadOnly = true;
			m_pItems.m_bSummary = true;
			m_pItems.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(OnColumnHeaderMouseClick);
			m_pLayout["pItems"].Controls.Add(m_pItems);
			{
				CDataGridViewTextBoxColumn pColumn;

				// Column order matches the Rows.Add call in InitializeItems. The hidden first
				// column keeps the Item element itself.
				pColumn = new CDataGridViewTextBoxColumn("pXmlItem", "pXmlItem", typeof(object), null);
				pColumn.Visible = false;
				m_pItems.Columns.Add(pColumn);

				pColumn = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("WndAddPackingList_" + "CIPHER", "Šifra"), typeof(string), null);
				pColumn.m_bMarked = true;
				pColumn.Width = 80;
				m_pItems.Columns.Add(pColumn);

				pColumn = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndAddPackingList_" + "ITEM", "Artikel"), typeof(string), null);
				pColumn.Width = 160;
				m_pItems.Columns.Add(pColumn);

				// Filled with the date of the item's note, which is the key of the default sort.
				pColumn = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("WndAddPackingList_" + "DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
				pColumn.Width = 80;
				m_pItems.Columns.Add(pColumn);

				pColumn = new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("WndAddPackingList_" + "AMOUNT", "Količina"), typeof(decimal), "N3");
				pColumn.Width = 70;
				m_pItems.Columns.Add(pColumn);

				pColumn = new CDataGridViewTextBoxColumn("sUnit", CTranslator.Translate("WndAddPackingList_" + "UNIT", "Enota"), typeof(string), null);
				pColumn.Width = 50;
				m_pItems.Columns.Add(pColumn);

				pColumn = new CDataGridViewTextBoxColumn("iValue", CTranslator.Translate("WndAddPackingList_" + "VALUE", "Cena"), typeof(decimal), "N2");
				pColumn.Width = 70;
				m_pItems.Columns.Add(pColumn);

				pColumn = new CDataGridViewTextBoxColumn("iTotalNett", CTranslator.Translate("WndAddPackingList_" + "TOTALNETT", "Osnova"), typeof(decimal), "N2");
				pColumn.Width = 75;
				// Only the two money columns are marked for the grid's summary; the amount and
				// price columns are not.
				pColumn.m_bSummary = true;
				m_pItems.Columns.Add(pColumn);

				pColumn = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("WndAddPackingList_" + "TOTAL", "Vrednost"), typeof(decimal), "N2");
				pColumn.Width = 75;
				pColumn.m_bSummary = true;
				m_pItems.Columns.Add(pColumn);
			}

			// The success path. The catch also sets bDispose, so the finally block disposes only
			// if the catch block itself throws.
			bDispose = true;
		}
		catch (Exception pException)
		{
			// The message with both the exception's stack trace and the current one goes to four
			// CDebug calls. The exception is not rethrown, so the caller carries on; every method
			// here repeats this pattern.
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);

			bDispose = true;
		}
		finally
		{
			if (!bDispose)
			{
				base.Dispose(true);
			}
		}
	}

	private void Destroy()
	{
		string sDebug;
		
		try
		{
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Creates the window on first use; the constructor itself stores it in m_pInstance. The
	/// constructor reports its own failures, so the getter still returns whatever instance was
	/// stored.
	/// </summary>
	public static CWndAddPackingList Instance
	{
		get
		{
			string sDebug;
			
			try
			{
				if (m_pInstance == null)
				{
					m_pInstance = new CWndAddPackingList();
				}
			}
			catch (Exception pException)
			{
				sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				CDebug.Debug(sDebug);
				CDebug.Write(sDebug);
				CDebug.SendMail("Debug report", sDebug);
				CDebug.Show(sDebug, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	/// <summary>
	/// Reloads the notes and keeps the ones already checked. F5, the search button and every filter
	/// change come here.
	/// </summary>
	public void InitializeDataGrid()
	{
		string sDebug;

		try
		{
			InitializeDataGrid(true);
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <summary>
	/// Reloads the partner named by m_iPartner and refreshes everything that depends on it. The
	/// labels are cleared first, so a failed lookup leaves them empty.
	/// </summary>
	public void InitializePartner()
	{
		string sDebug;
		
		try
		{
			// Change events are suppressed so that writing the search box from code is not handled
			// as user input.
			m_pPartnerSearch.m_bEventsDisabled = true;
		
			m_pPartnerSearch.m_pValue = null;

			m_pPartnerSearch.m_bEventsDisabled = false;

			((Label)m_pLayout["pPartner[Id]"].Label).Text = "";
			((Label)m_pLayout["pPartner[Address]"].Label).Text = "";

			if (m_iPartner != null)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();

				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPartners"));

				// The boxed partner id goes through CXml.ObjToXml. The reply is expected to hold
				// one Partner element under Packet.
				pRequest["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));

				// The same call and arguments as the Send helper below.
				CCommunicationDocument pResponse = CManager.Send(
				CManager.m_pSession,
				pRequest,
				CManager.m_iTimeoutConnection,
				CManager.m_iTimeoutSendHeaderAndContent,
				CManager.m_iTimeoutReceiveOneBuffer,
				true,
				false,
				true,
				false
				
				) as CCommunicationDocument;

				// A null reply makes this line throw, and the catch below then skips the three
				// refreshes as well.
				XmlElement pXmlPartner = pResponse["Packet"]["Partner"];

				if (pXmlPartner != null)
				{
					// All four attributes must be present. A missing one throws here and is caught
					// below, which also skips the refreshes that follow.
					string sAddress = CXml.XmlToObj(typeof(string), pXmlPartner.Attributes["sAddress"].Value) as string;
					string sCity = CXml.XmlToObj(typeof(string), pXmlPartner.Attributes["sCity"].Value) as string;
					string sId = CXml.XmlToObj(typeof(string), pXmlPartner.Attributes["sId"].Value) as string;
					string sTitle = CXml.XmlToObj(typeof(string), pXmlPartner.Attributes["sTitle"].Value) as string;

					m_pPartnerSearch.m_bEventsDisabled = true;

					m_pPartnerSearch.m_pValue = sTitle;

					m_pPartnerSearch.m_bEventsDisabled = false;
					
					((Label)m_pLayout["pPartner[Id]"].Label).Text = sId;
					((Label)m_pLayout["pPartner[Address]"].Label).Text = sAddress + ", " + sCity;
				}
				else
				{
					CDebug.Show(CTranslator.Translate("WndAddPackingList_" + "54D21A41", "Partner ne obstaja."), CDebug.Error);

					// A partner the server does not return is dropped, and m_pXmlPartner is set to
					// null below.
					m_iPartner = null;
				}

				// Set even when null, so after a completed lookup m_pXmlPartner and m_iPartner are
				// either both set or both null.
				m_pXmlPartner = pXmlPartner;
			}
			else
			{
				m_pXmlPartner = null;
			}

			// These run only after m_iPartner and m_pXmlPartner are settled, including when the
			// lookup has just cleared them.
			InitializePaymentTerm();

			InitializeDataGrid();

			InitializeScreen();
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <summary>
	/// Unchecks every listed note and leaves the items grid empty.
	/// </summary>
	public void UnLinkAll()
	{
		string sDebug;
		
		try
		{
			// Moving the current cell off a bCollect cell ends its edit first, so a pending check
			// there cannot overwrite the cleared value.
			if (m_pDocuments.CurrentCell != null && m_pDocuments.CurrentCell.ColumnIndex == m_pDocuments.Columns["bCollect"].Index)
			{
				m_pDocuments.CurrentCell = m_pDocuments["pCreated", m_pDocuments.CurrentCell.RowIndex];
			}

			// Events stay off during the bulk change, so per-row handlers do not run. Items are
			// rebuilt once afterwards.
			m_pDocuments.m_bEventsDisabled = true;

			for (Int32 i = 0; i < m_pDocuments.Rows.Count; i++)
			{
				m_pDocuments.Rows[i].Cells["bCollect"].Value = false;
			}

			m_pDocuments.m_bEventsDisabled = false;

			// The items are rebuilt once here. With every box unchecked, InitializeItems adds no
			// rows.
			InitializeItems();
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <summary>
	/// Rebuilds the items and sorts them by date, then by code.
	/// </summary>
	public void InitializeItems()
	{
		string sDebug;
		
		try
		{
			InitializeItems(true);
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}
	
	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public void OnClosing(object oSender, CancelEventArgs pArguments)
	{
		string sDebug;
		
		try
		{
			// The instance is reused, so partner, documents and language are cleared for the next
			// opening.
			m_iPartner = null;

			m_aDocuments = null;

			m_sLanguage = null;

			// The pending cell edit is ended before the rows are removed. The items grid is then
			// rebuilt from the now empty document list.
			m_pDocuments.EndEdit();

			m_pDocuments.Rows.Clear();

			// With no rows left, the items grid ends up empty too.
			InitializeItems();
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}
	
	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public void OnDoubleClick(object oSender, EventArgs pArguments)
	{
		string sDebug;
		
		try
		{
			// Double clicks on the items grid are ignored.
			if (oSender == m_pDocuments)
			{
				PrintDocument();
			}
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public void OnResize(object oSender, EventArgs pArguments)
	{
		string sDebug;
		
		try
		{
			bool bMaximized = WindowState == FormWindowState.Maximized;

			COptions.m_pOptions["Options"]["WndAddPackingList"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));
			// The maximized flag is always stored. Width and height are stored only in the normal
			// state, so the remembered size is not replaced by the maximized one. Options are
			// saved on every resize event.
			if (!bMaximized)
			{
				COptions.m_pOptions["Options"]["WndAddPackingList"].SetAttribute("iWidth", CXml.ObjToXml(Width));
				COptions.m_pOptions["Options"]["WndAddPackingList"].SetAttribute("iHeight", CXml.ObjToXml(Height));
			}
			
			COptions.SaveOptions();
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <param name="oSender">Describes the sender of the event.</param>
	public void OnColumnHeaderMouseClick(object oSender, DataGridViewCellMouseEventArgs pArguments)
	{
		string sDebug;
		
		try
		{
			if (oSender == m_pItems)
			{
				// Each sortable column has a second key as a tie-breaker: items with equal sCipher
				// are ordered by pCreated. Clicks on other headers do nothing.
				if (pArguments.ColumnIndex == m_pItems.Columns["sCipher"].Index)
				{
					CDataGridViewComparer pComparer = new CDataGridViewComparer();

					pComparer.m_aColumns.Add(new CComparer.Column("sCipher", CComparer.Default));
					pComparer.m_aColumns.Add(new CComparer.Column("pCreated", CComparer.Default));
					
					m_pItems.Sort(pComparer);
				}
				else if (pArguments.ColumnIndex == m_pItems.Columns["sTitle"].Index)
				{
					CDataGridViewComparer pComparer = new CDataGridViewComparer();

					pComparer.m_aColumns.Add(new CComparer.Column("sTitle", CComparer.Default));
					pComparer.m_aColumns.Add(new CComparer.Column("pCreated", CComparer.Default));
					
					m_pItems.Sort(pComparer);
				}
				else if (pArguments.ColumnIndex == m_pItems.Columns["pCreated"].Index)
				{
					CDataGridViewComparer pComparer = new CDataGridViewComparer();

					pComparer.m_aColumns.Add(new CComparer.Column("pCreated", CComparer.Default));
					pComparer.m_aColumns.Add(new CComparer.Column("sCipher", CComparer.Default));
					
					m_pItems.Sort(pComparer);
				}
			}
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Readies the window for a new invoice: the companies and offices, the payments of the
	/// invoice (GetPayments, without the delivery-note payment itself), today's date, empty order
	/// number and notice; then the partner's delivery notes (none without a partner).
	/// </summary>
	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public void OnLoad(object oSender, EventArgs pArguments)
	{
		string sDebug;

		try
		{
			// Blocks InitializeDataGrid for the whole fill. The selectors' change events are off
			// as well, so setting their values does not run OnValueChanged.
			m_bInitializeDataGridDisabled = true;

			m_pCompany.m_bEventsDisabled = true;
			m_pOffice.m_bEventsDisabled = true;
			m_pPayment.m_bEventsDisabled = true;
			m_pCreated.m_bEventsDisabled = true;

			// Companies come first, because InitializeOffices asks for the offices of the company
			// chosen here.
			InitializeCompanies();
			InitializeOffices();

			CCommunicationDocument pRequest = new CCommunicationDocument();

			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPayments"));

			// The reply stays in m_pRPayments for GetPayment. A null reply leaves the payment
			// selector empty.
			m_pRPayments = Send(pRequest);

			// The payment chosen on an earlier showing is put back after the list is rebuilt;
			// otherwise the first payment stays chosen.
			object pPrevious = m_pPayment.m_pValue;

			m_pPayment.Items.Clear();

			if (m_pRPayments != null)
			{
				foreach (XmlNode pNode in m_pRPayments["Packet"].ChildNodes)
				{
					XmlElement pPayment = pNode as XmlElement;

					// Skips non-elements, other names and the delivery-note payment. The payment
					// type is compared in its XML string form.
					if (pPayment == null || pPayment.Name != "Payment" || pPayment.GetAttribute("iType") == CXml.ObjToXml(CCommon.PAYMENT_PACKINGLIST))
					{
						continue;
					}

					m_pPayment.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pPayment.GetAttribute("iPayment")), CXml.XmlToObj(typeof(string), pPayment.GetAttribute("sTitle")) as string));
				}
			}

			if (m_pPayment.Items.Count > 0)
			{
				m_pPayment.SelectedIndex = 0;
			}

			if (pPrevious != null)
			{
				m_pPayment.m_pValue = pPrevious;
			}

			// Each showing starts with today's date and an empty order number and notice. The
			// company, office and payment keep their choice.
			m_pCreated.Value = DateTime.Now;
			m_pOrderNumber.m_pValue = null;
			m_pNotice.m_pValue = null;

			m_pCompany.m_bEventsDisabled = false;
			m_pOffice.m_bEventsDisabled = false;
			m_pPayment.m_bEventsDisabled = false;
			m_pCreated.m_bEventsDisabled = false;

			// The flag is cleared before InitializePartner; otherwise its InitializeDataGrid would
			// return without listing anything.
			m_bInitializeDataGridDisabled = false;

			InitializePartner();
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <summary>
	/// Sends a packet with CManager's session and timeouts, and casts the reply. The result is null
	/// when the reply is not a CCommunicationDocument. Every request of this window except the
	/// partner lookup uses it.
	/// </summary>
	private static CCommunicationDocument Send(CCommunicationDocument pRequest)
	{
		return CManager.Send(
		CManager.m_pSession,
		pRequest,
		CManager.m_iTimeoutConnection,
		CManager.m_iTimeoutSendHeaderAndContent,
		CManager.m_iTimeoutReceiveOneBuffer,
		true,
		false,
		true,
		false

		) as CCommunicationDocument;
	}

	/// <summary>
	/// The companies (GetCompanies) into the company selector and m_pCompanies; the company chosen
	/// before stays chosen, else the first.
	/// </summary>
	public void InitializeCompanies()
	{
		string sDebug;

		try
		{
			object pPrevious = m_pCompany.m_pValue;

			CCommunicationDocument pRequest = new CCommunicationDocument();

			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));

			CCommunicationDocument pResponse = Send(pRequest);

			// Both the map and the list are rebuilt from scratch, so a company the server no
			// longer returns disappears.
			m_pCompanies.Clear();
			m_pCompany.Items.Clear();

			if (pResponse != null)
			{
				foreach (XmlNode pNode in pResponse["Packet"].ChildNodes)
				{
					XmlElement pCompany = pNode as XmlElement;

					if (pCompany == null || pCompany.Name != "Company")
					{
						continue;
					}

					// The key is the boxed int. A lookup with a boxed int of the same value finds
					// the entry.
					object iCompany = CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany"));

					m_pCompanies[iCompany] = pCompany;
					m_pCompany.Items.Add(new CComboBoxItem(iCompany, CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string));
				}
			}

			if (m_pCompany.Items.Count > 0)
			{
				m_pCompany.SelectedIndex = 0;
			}

			if (pPrevious != null)
			{
				m_pCompany.m_pValue = pPrevious;
			}
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <summary>
	/// The offices of the chosen company (GetOffices{iCompany}) into the office selector and
	/// m_pOffices; the office chosen before stays chosen, else the first.
	/// </summary>
	public void InitializeOffices()
	{
		string sDebug;

		try
		{
			object pPrevious = m_pOffice.m_pValue;
			// The caller's event state is saved and put back at the end. This works from OnLoad,
			// where events are already off, and from OnValueChanged, where they are on; refilling
			// the list never raises a second change.
			bool bEventsDisabled = m_pOffice.m_bEventsDisabled;

			m_pOffice.m_bEventsDisabled = true;

			m_pOffices.Clear();
			m_pOffice.Items.Clear();

			// Without a company no request is sent, and the office list stays empty.
			if (m_pCompany.m_pValue != null)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();

				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));

				pRequest["Packet"]["GetOffices"].SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));

				CCommunicationDocument pResponse = Send(pRequest);

				if (pResponse != null)
				{
					foreach (XmlNode pNode in pResponse["Packet"].ChildNodes)
					{
						XmlElement pOffice = pNode as XmlElement;

						if (pOffice == null || pOffice.Name != "Office")
						{
							continue;
						}

						object iOffice = CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice"));

						m_pOffices[iOffice] = pOffice;
						m_pOffice.Items.Add(new CComboBoxItem(iOffice, CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string));
					}
				}
			}

			if (m_pOffice.Items.Count > 0)
			{
				m_pOffice.SelectedIndex = 0;
			}

			if (pPrevious != null)
			{
				m_pOffice.m_pValue = pPrevious;
			}

			m_pOffice.m_bEventsDisabled = bEventsDisabled;
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <summary>
	/// The stored payment (m_pRPayments) chosen in the payment selector; null for none.
	/// </summary>
	private XmlElement GetPayment()
	{
		// Matches by the string form of iPayment. The result is null when payments were not
		// loaded, nothing is chosen or no element matches.
		if (m_pRPayments == null || m_pPayment.m_pValue == null)
		{
			return null;
		}

		foreach (XmlNode pNode in m_pRPayments["Packet"].ChildNodes)
		{
			XmlElement pPayment = pNode as XmlElement;

			if (pPayment != null && pPayment.Name == "Payment" && pPayment.GetAttribute("iPayment") == CXml.ObjToXml(m_pPayment.m_pValue))
			{
				return pPayment;
			}
		}

		return null;
	}

	/// <summary>
	/// The payment term of the invoice: the partner's (iPaymentTerm of the partner), else the
	/// default term of the chosen payment, else the term's own default; it runs from the invoice's
	/// date.
	/// </summary>
	public void InitializePaymentTerm()
	{
		string sDebug;

		try
		{
			ValueType iPaymentTerm = null;

			XmlElement pPayment = GetPayment();

			// The partner's term wins even when the payment has its own. For example, a partner
			// with iPaymentTerm 30 and a payment with 8 gives 30.
			if (m_pXmlPartner != null && m_pXmlPartner.GetAttribute("iPaymentTerm") != "")
			{
				iPaymentTerm = CXml.XmlToObj(typeof(int), m_pXmlPartner.GetAttribute("iPaymentTerm")) as ValueType;
			}
			else if (pPayment != null && pPayment.GetAttribute("iPaymentTerm") != "")
			{
				iPaymentTerm = CXml.XmlToObj(typeof(int), pPayment.GetAttribute("iPaymentTerm")) as ValueType;
			}

			// Both values are set on every call, so a previous partner's term is replaced, by null
			// when no term applies.
			m_pPaymentTerm.m_pCreated = m_pCreated.Value;
			m_pPaymentTerm.m_iPaymentTerm = iPaymentTerm;
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <summary>
	/// The payment term is shown for a deferred payment (type 6) only; the order number as the
	/// option bDisplayOrderNumber says (CManager sets it for every window that shows it).
	/// </summary>
	public void InitializeScreen()
	{
		string sDebug;

		try
		{
			XmlElement pPayment = GetPayment();

			// With no payment chosen, the term row is hidden.
			m_pLayout["pPaymentTermContainer"].m_bVisible = pPayment != null && pPayment.GetAttribute("iType") == CXml.ObjToXml(6);

			XmlElement pOptions = COptions.m_pOptions["Options"]["WndAddPackingList"];

			// The row is visible unless the option is present and false. A missing options element
			// or an empty attribute shows it.
			m_pLayout["pOrderNumberContainer"].m_bVisible = pOptions == null || pOptions.GetAttribute("bDisplayOrderNumber") == "" || (bool)CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bDisplayOrderNumber"));
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <summary>
	/// Lists the partner's delivery notes (documents of type 3) of the chosen company and office
	/// created between the two dates that are not invoiced yet (they carry no
	/// iPackingListsSequence). With bKeepCollected the notes chosen before stay chosen. The items
	/// follow.
	/// </summary>
	public void InitializeDataGrid(bool bKeepCollected)
	{
		string sDebug;

		try
		{
			// During OnLoad this returns at once, without clearing the grid or the items.
			if (m_bInitializeDataGridDisabled)
			{
				return;
			}

			// Checked notes are remembered by text keys made of iComputer and iSequence; for
			// example, computer 2 and sequence 15 give "2/15". A reloaded row is checked again
			// when its key matches.
			Hashtable pCollected = new Hashtable();

			if (bKeepCollected)
			{
				foreach (DataGridViewRow pRow in m_pDocuments.Rows)
				{
					if (true.Equals(pRow.Cells["bCollect"].Value))
					{
						pCollected[pRow.Cells["iComputer"].Value + "/" + pRow.Cells["iSequence"].Value] = true;
					}
				}
			}

			// Any open edit is closed before Rows.Clear removes the row it belongs to.
			m_pDocuments.EndEdit();

			// Events stay off while rows are removed and added, so OnCellValueChanged does not
			// rebuild the items for each row. They are rebuilt once at the end.
			m_pDocuments.m_bEventsDisabled = true;

			m_pDocuments.Rows.Clear();

			// Without a partner the grid stays empty, and so do the items.
			if (m_iPartner != null)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();

				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));

				XmlElement pGet = pRequest["Packet"]["GetDocuments"];

				pGet.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_PACKINGLIST));
				pGet.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
				pGet.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
				pGet.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
				pGet.SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value));
				pGet.SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value));

				CCommunicationDocument pResponse = Send(pRequest);

				if (pResponse != null)
				{
					foreach (XmlNode pNode in pResponse["Packet"].ChildNodes)
					{
						XmlElement pDocument = pNode as XmlElement;

						// Notes already tied to an invoice carry iPackingListsSequence and are
						// skipped, whatever the request returned.
						if (pDocument == null || pDocument.Name != "Document" || pDocument.GetAttribute("iPackingListsSequence") != "")
						{
							continue;
						}

						object iComputer = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer"));
						object iSequence = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence"));
						object iOffice = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iOffice"));
						// A note of an office that is not listed for the chosen company gets no
						// office title.
						XmlElement pOffice = iOffice == null ? null : m_pOffices[iOffice] as XmlElement;

						// The values follow the column order: bCollect, iComputer, iSequence,
						// pXmlDocument, sDocument, pCreated, iOffice, iTotal.
						m_pDocuments.Rows.Add(
							pCollected.ContainsKey(iComputer + "/" + iSequence),
							iComputer,
							iSequence,
							pDocument,
							CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sDocument")),
							CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")),
							pOffice == null ? null : CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")),
							CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iTotal")));
					}
				}
			}

			m_pDocuments.m_bEventsDisabled = false;

			// Goes through the wrapper, so the items come out sorted by date, then by code.
			InitializeItems();
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <summary>
	/// Lists the items of the chosen delivery notes, each with the note's date. With bSort they
	/// are ordered by date, then code, as clicking the date header orders them.
	/// </summary>
	public void InitializeItems(bool bSort)
	{
		string sDebug;

		try
		{
			// The grid is rebuilt from scratch on each call, so it always reflects the current
			// checks.
			m_pItems.Rows.Clear();

			foreach (DataGridViewRow pRow in m_pDocuments.Rows)
			{
				XmlElement pDocument = pRow.Cells["pXmlDocument"].Value as XmlElement;

				// Unchecked rows and rows without their stored note add nothing.
				if (!true.Equals(pRow.Cells["bCollect"].Value) || pDocument == null)
				{
					continue;
				}

				foreach (XmlNode pNode in pDocument.ChildNodes)
				{
					XmlElement pItem = pNode as XmlElement;

					// Only Item children count; other children of the note are skipped.
					if (pItem == null || pItem.Name != "Item")
					{
						continue;
					}

					// iTotalNett comes from ItemTotalNett; the other values are read as stored.
					// The date is the one shown in the note's row.
					m_pItems.Rows.Add(
						pItem,
						CXml.XmlToObj(typeof(string), pItem.GetAttribute("sCipher")),
						CXml.XmlToObj(typeof(string), pItem.GetAttribute("sTitle")),
						pRow.Cells["pCreated"].Value,
						CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iAmount")),
						CXml.XmlToObj(typeof(string), pItem.GetAttribute("sUnit")),
						CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iValue")),
						ItemTotalNett(pItem),
						CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iTotal")));
				}
			}

			// A single row needs no sort. With bSort false, the rows stay in note order.
			if (bSort && m_pItems.Rows.Count > 1)
			{
				CDataGridViewComparer pComparer = new CDataGridViewComparer();

				pComparer.m_aColumns.Add(new CComparer.Column("pCreated", CComparer.Default));
				pComparer.m_aColumns.Add(new CComparer.Column("sCipher", CComparer.Default));

				m_pItems.Sort(pComparer);
			}
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <summary>
	/// The base of an item line: its iTotalNett, else its total less its tax.
	/// </summary>
	private static decimal ItemTotalNett(XmlElement pItem)
	{
		object iTotalNett = CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iTotalNett"));

		// A stored value wins, even when it is zero.
		if (iTotalNett is decimal)
		{
			return (decimal)iTotalNett;
		}

		// Example: an item without iTotalNett, with iTotal 122.00 and iOutputTaxTotal 22.00, gives
		// 100.00. A value that does not convert to a decimal counts as 0.
		return ((CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iTotal")) as decimal?) ?? 0) - ((CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iOutputTaxTotal")) as decimal?) ?? 0);
	}

	/// <summary>
	/// Every listed delivery note is chosen for the invoice.
	/// </summary>
	public void LinkAll()
	{
		string sDebug;

		try
		{
			// As in UnLinkAll: a pending check must not overwrite the new value.
			if (m_pDocuments.CurrentCell != null && m_pDocuments.CurrentCell.ColumnIndex == m_pDocuments.Columns["bCollect"].Index)
			{
				m_pDocuments.CurrentCell = m_pDocuments["pCreated", m_pDocuments.CurrentCell.RowIndex];
			}

			m_pDocuments.m_bEventsDisabled = true;

			for (Int32 i = 0; i < m_pDocuments.Rows.Count; i++)
			{
				m_pDocuments.Rows[i].Cells["bCollect"].Value = true;
			}

			m_pDocuments.m_bEventsDisabled = false;

			// After this, the items of every listed note are shown, sorted by date and then by
			// code.
			InitializeItems();
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <summary>
	/// The chosen delivery notes' values of sAttribute (notices, order numbers), each once, joined
	/// by sSeparator; null when none has one.
	/// </summary>
	private string CollectedText(string sAttribute, string sSeparator)
	{
		List<string> aValues = new List<string>();

		foreach (DataGridViewRow pRow in m_pDocuments.Rows)
		{
			XmlElement pDocument = pRow.Cells["pXmlDocument"].Value as XmlElement;

			if (!true.Equals(pRow.Cells["bCollect"].Value) || pDocument == null)
			{
				continue;
			}

			string sValue = CXml.XmlToObj(typeof(string), pDocument.GetAttribute(sAttribute)) as string;

			// Values are trimmed and compared exactly, so " A " and "A" count once, but "A" and
			// "a" count twice. With the separator ", ", the values "A", " A" and "B" give "A, B".
			if (sValue != null && sValue.Trim() != "" && !aValues.Contains(sValue.Trim()))
			{
				aValues.Add(sValue.Trim());
			}
		}

		// Null when nothing was found, so importing from notes without values empties the box.
		return aValues.Count == 0 ? null : string.Join(sSeparator, aValues.ToArray());
	}

	/// <summary>
	/// Chooses the partner in CWndPartners, searched by the text of the partner box.
	/// </summary>
	public void SelectPartner()
	{
		string sDebug;

		try
		{
			// The shared partner window is reused. Its input is set with events off, so the search
			// text is not handled as typing there.
			CWndPartners pPartners = CWndPartners.Instance;

			pPartners.m_pInput.m_bEventsDisabled = true;
			pPartners.m_pInput.m_pValue = m_pPartnerSearch.m_pValue;
			pPartners.m_pInput.m_bEventsDisabled = false;

			// A cancelled selection keeps the current partner and changes nothing here.
			if (pPartners.ShowDialog() != DialogResult.OK)
			{
				return;
			}

			m_iPartner = pPartners.m_iPartner;

			InitializePartner();
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <summary>
	/// Double click on a delivery note: the note in the print preview.
	/// </summary>
	public void PrintDocument()
	{
		string sDebug;

		try
		{
			// Without a current row, for example on an empty grid, an error message is shown
			// instead of a print.
			if (m_pDocuments.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddPackingList_" + "NOTSELECTED", "Dobavnica ni izbrana."), CDebug.Error);

				return;
			}

			// The hidden key columns give the note's identity; they hold the ints that
			// InitializeDataGrid stored.
			CDocument.PrintDocument((int)m_pDocuments.CurrentRow.Cells["iComputer"].Value, (int)m_pDocuments.CurrentRow.Cells["iSequence"].Value, null);
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <summary>
	/// F12: the chosen delivery notes become one invoice of delivery notes (type 13,
	/// CCommon.DOCUMENT_PACKINGLISTS) of the partner with their items, the chosen payment (and,
	/// for a deferred payment, the payment term) and a PackingList{iComputer, iSequence,
	/// sDocument} reference per note; each note then carries its invoice
	/// (iPackingListsComputer, iPackingListsSequence), so it is not invoiced again. m_aDocuments
	/// are the invoiced notes.
	/// </summary>
	public void Submit()
	{
		string sDebug;

		try
		{
			// The checks run in this order, and each stops at the first failure with its own
			// message: partner, company, office, chosen notes, payment.
			if (m_iPartner == null || m_pXmlPartner == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddPackingList_" + "PARTNEREMPTY", "Partner ni izbran."), CDebug.Error);

				// Focus goes to the partner box, where Return opens the partner selector.
				m_pPartnerSearch.Focus();

				return;
			}

			if (m_pCompany.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddPackingList_" + "COMPANYEMPTY", "Podjetje ni izbrano."), CDebug.Error);

				return;
			}

			if (m_pOffice.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddPackingList_" + "OFFICEEMPTY", "Poslovalnica ni izbrana."), CDebug.Error);

				return;
			}

			// Ends a pending edit, so the check state read below is current.
			m_pDocuments.EndEdit();

			List<XmlElement> aNotes = new List<XmlElement>();

			foreach (DataGridViewRow pRow in m_pDocuments.Rows)
			{
				// A row counts only when it is checked and still holds its stored note.
				if (true.Equals(pRow.Cells["bCollect"].Value) && pRow.Cells["pXmlDocument"].Value is XmlElement)
				{
					aNotes.Add((XmlElement)pRow.Cells["pXmlDocument"].Value);
				}
			}

			if (aNotes.Count == 0)
			{
				CDebug.Show(CTranslator.Translate("WndAddPackingList_" + "DOCUMENTSEMPTY", "Dobavnice niso izbrane."), CDebug.Error);

				return;
			}

			XmlElement pPayment = GetPayment();

			if (pPayment == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddPackingList_" + "PAYMENTEMPTY", "Plačilo ni izbrano."), CDebug.Error);

				return;
			}

			// The same test that InitializeScreen uses to show the payment term row.
			bool bDeferred = pPayment.GetAttribute("iType") == CXml.ObjToXml(6);

			CCommunicationDocument pRequest = new CCommunicationDocument();

			// AppendChild returns the node it appended; here that is the new AddDocument element
			// that becomes the invoice.
			XmlElement pDocument = pRequest["Packet"].AppendChild(pRequest.CreateElement("AddDocument")) as XmlElement;

			pDocument.SetAttribute("iComputer", CXml.ObjToXml(CManager.Computer));
			pDocument.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_PACKINGLISTS));
			pDocument.SetAttribute("iStatus", CXml.ObjToXml(3));
			pDocument.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
			pDocument.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
			pDocument.SetAttribute("pCreated", CXml.ObjToXml(m_pCreated.Value));
			pDocument.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
			pDocument.SetAttribute("sOrderNumber", CXml.ObjToXml(m_pOrderNumber.m_pValue));
			pDocument.SetAttribute("sNotice", CXml.ObjToXml(m_pNotice.m_pValue));

			if (bDeferred)
			{
				// The term goes both on the invoice and on its Payment element, and only for a
				// deferred payment.
				pDocument.SetAttribute("iPaymentTerm", CXml.ObjToXml(m_pPaymentTerm.m_iPaymentTerm));
			}

			// ImportNode with deep set to false copies the partner element with its attributes but
			// without its children.
			pDocument.AppendChild(pRequest.ImportNode(m_pXmlPartner, false));

			decimal iTotal = 0;
			decimal iTotalNett = 0;

			foreach (XmlElement pNote in aNotes)
			{
				foreach (XmlNode pNode in pNote.ChildNodes)
				{
					XmlElement pItem = pNode as XmlElement;

					if (pItem == null || pItem.Name != "Item")
					{
						continue;
					}

					// Items are copied whole, note after note. Each note's items are followed by
					// the PackingList reference of that note.
					pDocument.AppendChild(pRequest.ImportNode(pItem, true));

					// Example: two notes with items of 60 and 40 and one of 50 give an iTotal of
					// 150. A total that does not convert to a decimal counts as 0.
					iTotal += (CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iTotal")) as decimal?) ?? 0;
					iTotalNett += ItemTotalNett(pItem);
				}

				XmlElement pPackingList = pDocument.AppendChild(pRequest.CreateElement("PackingList")) as XmlElement;

				// The reference copies the note's attribute strings exactly as they are stored.
				pPackingList.SetAttribute("iComputer", pNote.GetAttribute("iComputer"));
				pPackingList.SetAttribute("iSequence", pNote.GetAttribute("iSequence"));
				pPackingList.SetAttribute("sDocument", pNote.GetAttribute("sDocument"));
			}

			// The totals are written after the loop, once all items are summed.
			pDocument.SetAttribute("iTotal", CXml.ObjToXml(iTotal));
			pDocument.SetAttribute("iTotalNett", CXml.ObjToXml(iTotalNett));

			XmlElement pXmlPayment = pDocument.AppendChild(pRequest.CreateElement("Payment")) as XmlElement;

			pXmlPayment.SetAttribute("iPayment", pPayment.GetAttribute("iPayment"));
			pXmlPayment.SetAttribute("iType", pPayment.GetAttribute("iType"));
			pXmlPayment.SetAttribute("sTitle", pPayment.GetAttribute("sTitle"));
			// The whole invoice total is assigned to the one payment.
			pXmlPayment.SetAttribute("iValue", CXml.ObjToXml(iTotal));

			if (bDeferred)
			{
				pXmlPayment.SetAttribute("iPaymentTerm", CXml.ObjToXml(m_pPaymentTerm.m_iPaymentTerm));
			}

			// Send has reported a refused invoice already.
			CCommunicationDocument pResponse = Send(pRequest);

			// No Document in the reply means no invoice. The notes are left as they are, and the
			// window stays open.
			if (pResponse == null || pResponse["Packet"]["Document"] == null)
			{
				return;
			}

			// The new invoice's identity, kept as strings and written unchanged into each note.
			string sComputer = pResponse["Packet"]["Document"].GetAttribute("iComputer");
			string sSequence = pResponse["Packet"]["Document"].GetAttribute("iSequence");

			// Each note is stored again as it was, with its invoice.
			m_aDocuments = new List<TDocument>();

			CCommunicationDocument pUpdate = new CCommunicationDocument();

			foreach (XmlElement pNote in aNotes)
			{
				// One packet carries all the updates, with one UpdateDocument per note.
				XmlElement pCommand = pUpdate["Packet"].AppendChild(pUpdate.CreateElement("UpdateDocument")) as XmlElement;

				// Each note is rewritten from the copy loaded in the grid, with its attributes and
				// children.
				foreach (XmlAttribute pAttribute in pNote.Attributes)
				{
					pCommand.SetAttribute(pAttribute.Name, pAttribute.Value);
				}

				foreach (XmlNode pChild in pNote.ChildNodes)
				{
					pCommand.AppendChild(pUpdate.ImportNode(pChild, true));
				}

				// Set after the copy, so these two values replace any the note already had.
				pCommand.SetAttribute("iPackingListsComputer", sComputer);
				pCommand.SetAttribute("iPackingListsSequence", sSequence);

				TDocument pInvoiced = new TDocument();

				pInvoiced.m_iComputer = (int)CXml.XmlToObj(typeof(int), pNote.GetAttribute("iComputer"));
				pInvoiced.m_iSequence = (int)CXml.XmlToObj(typeof(int), pNote.GetAttribute("iSequence"));

				m_aDocuments.Add(pInvoiced);
			}

			// OK is set only when the update packet also gets a reply.
			if (Send(pUpdate) == null)
			{
				return;
			}

			// On a modal form, setting DialogResult closes it, which runs OnClosing.
			DialogResult = DialogResult.OK;
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public void OnKeyDown(object oSender, KeyEventArgs pArguments)
	{
		string sDebug;

		try
		{
			switch (pArguments.KeyCode)
			{
				// Return in the partner box opens the partner selector.
				case Keys.Return:
					// Return elsewhere is not handled here and goes on to the focused control.
					if (ActiveControl == m_pPartnerSearch)
					{
						SelectPartner();

						pArguments.Handled = true;
					}
					break;

				case Keys.F5:
					// F5 reloads the notes and keeps the checks.
					InitializeDataGrid();

					pArguments.Handled = true;
					break;

				case Keys.F12:
					Submit();

					pArguments.Handled = true;
					break;

				case Keys.Escape:
					// Cancel closes the window, and OnClosing then clears the partner and the
					// notes.
					DialogResult = DialogResult.Cancel;

					pArguments.Handled = true;
					break;
			}
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public void OnValueChanged(object oSender, EventArgs pArguments)
	{
		string sDebug;

		try
		{
			// A company change refreshes its offices before the notes are listed again.
			if (oSender == m_pCompany)
			{
				// The offices are rebuilt for the new company before the notes are listed.
				InitializeOffices();

				InitializeDataGrid();
			}

			// The office and the two dates change only the notes' filter, so only the notes are
			// reloaded.
			if (oSender == m_pOffice || oSender == m_pFromDate || oSender == m_pToDate)
			{
				InitializeDataGrid();
			}

			if (oSender == m_pPayment)
			{
				// A new payment can bring its own term, and it can show or hide the term row.
				InitializePaymentTerm();

				InitializeScreen();
			}

			if (oSender == m_pCreated)
			{
				// A new invoice date moves only the term's start; the term itself is kept.
				m_pPaymentTerm.m_pCreated = m_pCreated.Value;
			}
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public override void OnSubmit(object oSender, EventArgs pArguments)
	{
		string sDebug;

		try
		{
			// Each button of this window is handled here and returns. Any other sender goes to the
			// base class.
			if (oSender == m_pSearch)
			{
				InitializeDataGrid();

				return;
			}

			if (oSender == m_pLinkAll)
			{
				LinkAll();

				return;
			}

			if (oSender == m_pUnLinkAll)
			{
				UnLinkAll();

				return;
			}

			// The notices and order numbers of the chosen notes go to the invoice's.
			if (oSender == m_pImportNotice)
			{
				// Notices are joined one per line; order numbers are joined with a comma.
				m_pNotice.m_pValue = CollectedText("sNotice", "\r\n");

				return;
			}

			if (oSender == m_pImportOrderNumber)
			{
				m_pOrderNumber.m_pValue = CollectedText("sOrderNumber", ", ");

				return;
			}

			base.OnSubmit(oSender, pArguments);
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <summary>
	/// A click in a bCollect box is committed at once, so its change lists the items.
	/// </summary>
	public void OnCurrentCellDirtyStateChanged(object oSender, EventArgs pArguments)
	{
		string sDebug;

		try
		{
			// Only a dirty bCollect cell is committed, and only on the grid of notes.
			if (oSender == m_pDocuments && m_pDocuments.IsCurrentCellDirty && m_pDocuments.CurrentCell != null && m_pDocuments.CurrentCell.ColumnIndex == m_pDocuments.Columns["bCollect"].Index)
			{
				// Committing now raises CellValueChanged at once, instead of when the cell is
				// left.
				m_pDocuments.CommitEdit(DataGridViewDataErrorContexts.Commit);
			}
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	public void OnCellValueChanged(object oSender, DataGridViewCellEventArgs pArguments)
	{
		string sDebug;

		try
		{
			// Ignored while the bulk methods have events off, for the header row (RowIndex -1) and
			// for any other column.
			if (oSender == m_pDocuments && !m_pDocuments.m_bEventsDisabled && pArguments.RowIndex >= 0 && pArguments.ColumnIndex == m_pDocuments.Columns["bCollect"].Index)
			{
				InitializeItems();
			}
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <summary>
	/// Explicit disposal runs Destroy, then base disposal even if Destroy throws. The finalizer
	/// path skips Destroy.
	/// </summary>
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bManual)
	{
		if (bManual)
		{
			try
			{
				Destroy();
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
