/*
 * Shows a book of booked receipts. It covers three document types in a chosen period and can be
 * filtered by company, office and cash register. The result appears in a grid, as HTML for the
 * print preview, or is handed to ExportESlog. The constructor builds the layout and controls once
 * and keeps the object in m_pInstance. InitializePage then fills the three selectors in order,
 * each filtered by the one before. Refresh, the toolbar Print button and Export call
 * Print(PrintType, bool), which sends a GetDocuments request; the Print overload then turns the
 * reply into rows through BookRows and writes them out. A change of a filter or of the separation
 * checkbox only empties the grid until the next request. The book's options are kept in COptions
 * under Options/Documents/BookReceipts.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

partial class CPageBookReceipts : CPage
{
	/// <summary>
	/// Set by the first constructor run and read by Instance; PrintCallBack is static and reaches
	/// the page's controls and the overload of Print only through this field.
	/// </summary>
	public static CPageBookReceipts m_pInstance;

	public CPageBookReceipts()
	{
		try
		{
			// When an instance already exists, a new object returns here without layout or
			// controls, so only the object held in m_pInstance is a working page.
			if (m_pInstance != null)
				return;

			m_pInstance = this;

			BackColor = Color.White;
			Text = CTranslator.Translate("PageBookReceipts" + "_" + "4BBF1CB7", "Knjiga I-RAČ");

			// Removing the page clears the grid rows through OnPageRemoved; the selectors keep
			// their values.
			PageRemoved += OnPageRemoved;

			#region Controls

			m_pLayout = new CPanel();

			// Each td id in this markup is the key later passed to m_pLayout[...] to place a
			// control, so an id changed here must change there too. The left 240px column holds
			// the filters and export; the pDataGrid cell takes the remaining width. Translated
			// labels go through CXml.Escape because they are placed inside markup.
			m_pLayout.Initialize
			(
				"<table>" +
					"<tr height=\"*\">" +

						"<td width=\"240px\">" +
							"<table>" +
								"<tr height=\"*\">" +
									"<td width=\"*\">" +
										"<table>" +

											"<tr height=\"22px\">" +
												"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookReceipts" + "_" + "COMPANY", "Podjetje")) + "</td>" +
												"<td width=\"140px\" id=\"pCompany\"></td>" +
											"</tr>" +

											"<tr height=\"22px\">" +
												"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookReceipts" + "_" + "OFFICE", "Poslovalnica")) + "</td>" +
												"<td width=\"140px\" id=\"pOffice\"></td>" +
											"</tr>" +

											"<tr height=\"22px\">" +
												"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookReceipts" + "_" + "CASHIER", "Blagajna")) + "</td>" +
												"<td width=\"140px\" id=\"pCashier\"></td>" +
											"</tr>" +

											"<tr height=\"22px\">" +
												"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookReceipts" + "_" + "DATEFROM", "Datum od")) + "</td>" +
												"<td width=\"140px\" id=\"pFromDate\"></td>" +
											"</tr>" +

											"<tr height=\"22px\">" +
												"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageBookReceipts" + "_" + "DATETO", "Datum do")) + "</td>" +
												"<td width=\"140px\" id=\"pToDate\"></td>" +
											"</tr>" +

											"<tr height=\"20px\">" +
												"<td width=\"75px\" id=\"pRefresh\"></td>" +
											"</tr>" +

											"<tr height=\"20px\">" +
												"<td></td>" +
											"</tr>" +

											"<tr height=\"20px\">" +
												"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("PageBookReceipts" + "_" + "512F4C76", "Loči ne DDV zavezance")) + "</td>" +
												"<td width=\"*\" id=\"pBookReceiptsOptions[bSeperateNonTaxable]\" style=\"padding-left: 10px\"></td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
								"</tr>" +

								"<tr height=\"20px\">" +
									"<td width=\"90px\">" + CXml.Escape(CTranslator.Translate("PageBookReceipts" + "_" + "EXPORTDATA", "Izvoz podatkov")) + "</td>" +
									"<td width=\"80px\" id=\"pExportType\"></td>" +
									"<td width=\"50px\" id=\"pExport\"></td>" +
								"</tr>" +
							"</table>" +
						"</td>" +

						"<td width=\"*\" id=\"pDataGrid\"></td>" +
					"</tr>" +
				"</table>"
			);

			Controls.Add(m_pLayout);

			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);

			m_pCompany.ValueChanged += OnValueChanged;

			m_pOffice = new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);

			m_pOffice.ValueChanged += OnValueChanged;

			m_pCashier = new CComboBox();
			m_pLayout["pCashier"].Controls.Add(m_pCashier);

			m_pCashier.ValueChanged += OnValueChanged;

			m_pFromDate = new CDateTimePicker();
			m_pLayout["pFromDate"].Controls.Add(m_pFromDate);

			// The period defaults to the whole current month: the first day at 00:00:00 here, and
			// below the last day at 23:59:59, where DaysInMonth gives 28 to 31, for example 29 for
			// February in a leap year.
			m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
			m_pFromDate.ValueChanged += OnValueChanged;

			m_pRefresh = new CButton();
			m_pRefresh.Text = CTranslator.Translate("PageBookReceipts" + "_" + "REFRESH", "Osveži");
			m_pRefresh.Submit += OnSubmit;
			m_pLayout["pRefresh"].Controls.Add(m_pRefresh);

			m_pToDate = new CDateTimePicker();
			m_pLayout["pToDate"].Controls.Add(m_pToDate);

			// Print rebuilds both dates to whole days before sending, so the time part set here
			// only matters for display.
			m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
			m_pToDate.ValueChanged += OnValueChanged;

			m_pDataGrid = new CDataGridView();

			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;

			m_pDataGrid.MultiSelect = true;
			m_pDataGrid.m_bSummary = true;

			// The grid is only a view of the last reply; rows can be selected and double clicked
			// but not edited, added or deleted.
			m_pDataGrid.ReadOnly = true;

			m_pDataGrid.DoubleClick += OnDoubleClick;

			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			// The two hidden cells hold each document's key; PrintDocument reads them from the
			// current row when the grid is double clicked.
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null) { Visible = false });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null) { Visible = false });

			// These column names are the cell names the Print overload fills and the keys its HTML
			// header loop looks up, so each HeaderText set here is also the printed column title.
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF234B", "Številka"), typeof(string), null) { m_bMarked = true, Width = (90) });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageBookReceipts" + "_" + "DATE", "Datum"), typeof(System.DateTime), "dd.MM.yyyy") { Width = (80) });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sType", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF2351", "Tip dok."), typeof(string), null) { Width = (70) });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sPartnerCipher", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF2355", "Šifra stranke"), typeof(string), null) { Width = (70) });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sPartnerTitle", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF2358", "Stranka"), typeof(string), null) { Width = (160) });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sPartnerId", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF235B", "Davčna št."), typeof(string), null) { Width = (100) });

			// The five amount columns are decimal, formatted N2 and marked m_bSummary; the
			// overload fills iDiscountTotal as the difference between iOriginalTotal and iTotal.
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iTotalNett", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF235D", "Osnova"), typeof(decimal), "N2") { Width = (75), m_bSummary = true });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iOutputTaxTotal", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF2360", "DDV"), typeof(decimal), "N2") { Width = (75), m_bSummary = true });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF2363", "Vrednost"), typeof(decimal), "N2") { Width = (75), m_bSummary = true });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iDiscountTotal", CTranslator.Translate("PageBookReceipts" + "_" + "DISCOUNT", "Popust"), typeof(decimal), "N2") { Width = (75), m_bSummary = true });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iOriginalTotal", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF2369", "Vrednost + popust"), typeof(decimal), "N2") { Width = (75), m_bSummary = true });

			// Maps an option name to its control; the key "bSeperateNonTaxable" is also the td id
			// suffix above and the attribute name stored in COptions.
			m_pBookReceiptsOptions = new Hashtable();

			CCheckBox pSeperateNonTaxable = new CCheckBox();
			m_pLayout["pBookReceiptsOptions[bSeperateNonTaxable]"].Controls.Add(pSeperateNonTaxable);

			// Its changes reach OnValueChanged, which saves the option and empties the grid.
			pSeperateNonTaxable.ValueChanged += OnValueChanged;
			m_pBookReceiptsOptions["bSeperateNonTaxable"] = pSeperateNonTaxable;

			m_pExportType = new CComboBox();
			m_pLayout["pExportType"].Controls.Add(m_pExportType);

			m_pExportType.ValueChanged += OnValueChanged;

			// The first entry has a null value, which OnSubmit treats as no export chosen; the
			// other two carry PrintType members that OnSubmit casts back.
			m_pExportType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageBookReceipts" + "_" + "SELECTEXPORTTYPE", "Izberite tip izvoza")));
			m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportSaop, "SAOP"));
			m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportESlog, "e-SLOG"));
			m_pExportType.SelectedIndex = 0;

			m_pExport = new CButton();
			m_pExport.Text = CTranslator.Translate("PageBookReceipts" + "_" + "EXPORT", "Izvoz");
			m_pExport.Submit += OnSubmit;
			m_pLayout["pExport"].Controls.Add(m_pExport);

			#endregion
		}
		catch (Exception pException)
		{
			// Every method of the page catches this way: the message, the exception's trace and
			// the current stack are joined, passed to the CDebug calls and shown with
			// CDebug.Error. The exception is not rethrown, so the caller continues as if the call
			// had ended normally.
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			CDebug.Show(sError, CDebug.Error);
		}
	}
	private void Destroy()
	{
		try
		{
		}
		catch (Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			CDebug.Show(sError, CDebug.Error);
		}
	}

	public static CPageBookReceipts Instance
	{
		get
		{
			try
			{
				// Creates the page on first use; the constructor stores the new object in
				// m_pInstance itself, so this assignment sets the same object again.
				if (m_pInstance == null)
				{
					m_pInstance = new CPageBookReceipts();
				}
			}
			catch (Exception pException)
			{
				string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				CDebug.Show(sError, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	//Buttons
	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();

			// The Print button lives on the shared toolbar; OnSubmit recognizes it by comparing
			// the sender with this same control.
			CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
		}
		catch (Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			CDebug.Show(sError, CDebug.Error);
		}
	}

	//Print
	public void Print(PrintType pPrintType, bool bFetchData)
	{
		try
		{
			CWndProgress.Show(500);

			CCommunicationDocument pResponse = null;

			// Without a fetch the reply is a new, empty document; BookRows finds no Document
			// elements in it, so the grid ends up empty.
			if (bFetchData == false)
			{
				pResponse = new CCommunicationDocument();
			}
			else // Fetch data
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();

				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));

				// The three selector values are sent as filters; each is null while its selector's
				// first entry (all companies, offices or cash registers) is chosen.
				pRequest["Packet"]["GetDocuments"].SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
				pRequest["Packet"]["GetDocuments"].SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
				pRequest["Packet"]["GetDocuments"].SetAttribute("iCashier", CXml.ObjToXml(m_pCashier.m_pValue));

				XmlElement pElement;

				// The three Type children list the document types the request asks for; a further
				// type needs one more child like these.
				pElement = pRequest.CreateElement("Type");

				pElement.SetAttribute("iType", CXml.ObjToXml((int)CManager.TDocumentType.INVOICE_CASH));

				pRequest["Packet"]["GetDocuments"].AppendChild(pElement);

				pElement = pRequest.CreateElement("Type");

				pElement.SetAttribute("iType", CXml.ObjToXml((int)CManager.TDocumentType.RETURN_WITHOUT_DEPARTURE_CASH));

				pRequest["Packet"]["GetDocuments"].AppendChild(pElement);

				pElement = pRequest.CreateElement("Type");

				pElement.SetAttribute("iType", CXml.ObjToXml((int)CManager.TDocumentType.RETURN_CASH));

				pRequest["Packet"]["GetDocuments"].AppendChild(pElement);

				// Both dates are rebuilt to whole days, so a picker time such as 14:20 is sent as
				// 00:00:00 of that day for the start and 23:59:59 for the end, and no part of
				// either end day is lost.
				pRequest["Packet"]["GetDocuments"].SetAttribute("pFromDate", CXml.ObjToXml(new DateTime(m_pFromDate.Value.Year, m_pFromDate.Value.Month, m_pFromDate.Value.Day, 0, 0, 0)));
				pRequest["Packet"]["GetDocuments"].SetAttribute("pToDate", CXml.ObjToXml(new DateTime(m_pToDate.Value.Year, m_pToDate.Value.Month, m_pToDate.Value.Day, 23, 59, 59)));

				// Only booked documents with status NORMAL are asked for.
				pRequest["Packet"]["GetDocuments"].SetAttribute("bBooked", CXml.ObjToXml(true));
				pRequest["Packet"]["GetDocuments"].SetAttribute("iStatus", CXml.ObjToXml((int)CManager.TDocumentStatus.NORMAL));
				pRequest["Packet"]["GetDocuments"].SetAttribute("bReduce", CXml.ObjToXml(true));

				// A Document element with Partner and Item children is sent with each listed
				// attribute set from null; BookRows reads the reply's Document, Partner and Item
				// elements by these same names.
				pRequest["Packet"]["GetDocuments"].AppendChild(pRequest.CreateElement("Document"));

				pRequest["Packet"]["GetDocuments"]["Document"].SetAttribute("iCashier", CXml.ObjToXml(null));
				pRequest["Packet"]["GetDocuments"]["Document"].SetAttribute("iDocument", CXml.ObjToXml(null));
				pRequest["Packet"]["GetDocuments"]["Document"].SetAttribute("iComputer", CXml.ObjToXml(null));
				pRequest["Packet"]["GetDocuments"]["Document"].SetAttribute("iSequence", CXml.ObjToXml(null));
				pRequest["Packet"]["GetDocuments"]["Document"].SetAttribute("iYear", CXml.ObjToXml(null));
				pRequest["Packet"]["GetDocuments"]["Document"].SetAttribute("iType", CXml.ObjToXml(null));
				pRequest["Packet"]["GetDocuments"]["Document"].SetAttribute("sDocument", CXml.ObjToXml(null));
				pRequest["Packet"]["GetDocuments"]["Document"].SetAttribute("pCreated", CXml.ObjToXml(null));
				pRequest["Packet"]["GetDocuments"]["Document"].SetAttribute("bFinalized", CXml.ObjToXml(null));

				pRequest["Packet"]["GetDocuments"]["Document"].AppendChild(pRequest.CreateElement("Partner"));

				pRequest["Packet"]["GetDocuments"]["Document"]["Partner"].SetAttribute("iPartner", CXml.ObjToXml(null));
				pRequest["Packet"]["GetDocuments"]["Document"]["Partner"].SetAttribute("iStatus", CXml.ObjToXml(null));
				pRequest["Packet"]["GetDocuments"]["Document"]["Partner"].SetAttribute("sTitle", CXml.ObjToXml(null));

				pRequest["Packet"]["GetDocuments"]["Document"].AppendChild(pRequest.CreateElement("Item"));

				pRequest["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iType", CXml.ObjToXml(null));
				pRequest["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("bService", CXml.ObjToXml(null));
				pRequest["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iItem", CXml.ObjToXml(null));

				pRequest["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iOriginalTotal", CXml.ObjToXml(null));

				pRequest["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iValue", CXml.ObjToXml(null));

				pRequest["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iTotalNett", CXml.ObjToXml(null));
				pRequest["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iTotal", CXml.ObjToXml(null));

				pRequest["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iAmount", CXml.ObjToXml(null));

				pRequest["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iOutputTaxPercent", CXml.ObjToXml(null));
				pRequest["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iOutputTaxTotal", CXml.ObjToXml(null));
				pRequest["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iDiscountTotal", CXml.ObjToXml(null));

				// The result is cast with as, so a reply of any other type becomes null, which
				// BookRows treats as a book without documents.
				pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			}

			// For the printer the reply goes to the preview, which later calls PrintCallBack with
			// pData to build the HTML; every other type goes straight to the overload.
			if (pPrintType == PrintType.Printer)
			{
				object[] pData = new object[] { pResponse };

				CWndPrintPreview.Instance.SetCallBack(PrintCallBack, pData);
				CCommon.SetPrintPreviewDefaults(null, (int)CPrintHelpDocument.PageOrientation.Portrait, null, null);
				CWndPrintPreview.Instance.ShowDialog();
			}
			else
			{
				// The overload only creates HTML for PrintType.Printer, which this branch never
				// passes, so pHtml is not used afterwards.
				StringBuilder pHtml = null;

				Print(pPrintType, pResponse, ref pHtml);
				CWndProgress.Hide();
			}
		}
		catch (Exception pException)
		{
			// The progress window is hidden before the error is reported so it does not stay open
			// over the message.
			CWndProgress.Hide();
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			CDebug.Show(sError, CDebug.Error);
		}
	}
	public static StringBuilder PrintCallBack(object pData)
	{
		try
		{
			// pData is the object[] built in Print; element 0 is the GetDocuments reply, reused on
			// every callback so a change in the preview sends no new request.
			object[] pCallBackData = pData as object[];

			CCommunicationDocument pOriginalResponse = pCallBackData[0] as CCommunicationDocument;

			// Each preview checkbox is stored only when the preview offers it. The values are
			// saved before the overload runs because it reads them back through Option. The
			// BookReceipts node written here is the one InitializePage creates.
			if (CWndPrintPreview.Instance.GetDisplayColumn("bSummaryOnly") != null)
			{
				COptions.m_pOptions["Options"]["Documents"]["BookReceipts"].SetAttribute("bSummaryOnly", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("bSummaryOnly").Checked));
			}

			if (CWndPrintPreview.Instance.GetDisplayColumn("bHideDiscounts") != null)
			{
				COptions.m_pOptions["Options"]["Documents"]["BookReceipts"].SetAttribute("bHideDiscounts", CXml.ObjToXml(CWndPrintPreview.Instance.GetDisplayColumn("bHideDiscounts").Checked));
			}

			COptions.SaveOptions();

			StringBuilder pHtml = null;

			// Goes through Instance because this method is static; the overload fills pHtml, which
			// is returned to the preview.
			Instance.Print(CPageBookReceipts.PrintType.Printer, pOriginalResponse, ref pHtml);

			return pHtml;
		}
		catch (Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			CDebug.Show(sError, CDebug.Error);
		}

		return null;
	}
	/// <summary>
	/// The export selector's items carry ExportSaop and ExportESlog, and OnSubmit casts the chosen
	/// item's value back to this type; DataGrid and Printer are passed directly by the page.
	/// </summary>
	public enum PrintType
	{
		DataGrid = 1,
		Printer = 2,
		ExportESlog = 6,
		ExportSaop = 5
	}

	/// <summary>
	/// One line of the book per document, filled by BookRows. The ValueType fields hold a boxed int
	/// or DateTime, or null when the attribute does not convert; the amounts are sums over the
	/// document's Item lines.
	/// </summary>
	public class TBookReceiptsRow
	{
		public ValueType m_iComputer;
		public ValueType m_iSequence;
		public string m_sDocument;
		public ValueType m_pCreated;

		/// <summary>
		/// Holds the rate of the last Item line read; the per-rate sums come from m_pTaxes instead.
		/// </summary>
		public ValueType m_iTaxPercent;

		public decimal m_iTotalNett = 0;
		public decimal m_iOutputTaxTotal = 0;
		public decimal m_iTotal = 0;
		/// <summary>
		/// The value before discount; the discount shown in the grid and HTML is this minus
		/// m_iTotal.
		/// </summary>
		public decimal m_iOriginalTotal = 0;

		public ValueType m_iType;

		public string m_sPartnerId;
		public string m_sPartnerTitle;
		public string m_sPartnerCipher;
		public string m_sPartnerCountry;
		/// <summary>
		/// Compared with 1 by Taxable to split VAT payers from the others.
		/// </summary>
		public ValueType m_iPartnerStatus;

		/// <summary>
		/// Stays empty for a document without Item lines, so such a document adds nothing to the
		/// printed per-rate table.
		/// </summary>
		public Hashtable m_pTaxes;
	}

	public CPanel m_pLayout;
	public CDataGridView m_pDataGrid;

	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pCashier;
	public CDateTimePicker m_pFromDate;
	public CDateTimePicker m_pToDate;

	public CComboBox m_pExportType;

	public CButton m_pExport;
	public CButton m_pRefresh;

	public Hashtable m_pBookReceiptsOptions;

	//Submit
	public override void OnSubmit(object pSender, EventArgs pArguments)
	{
		try
		{
			// Toolbar submits can reach every page, so only the page currently selected in its
			// parent reacts.
			if (m_pParent == null || m_pParent.SelectedPage != this)
				return;

			if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
				Print(PrintType.Printer, true);

			if (pSender == m_pExport)
			{
				// A null value means the first entry of the export selector is still chosen; the
				// user gets a message and nothing is sent.
				if (m_pExportType.m_pValue == null)
				{
					CDebug.Show(CTranslator.Translate("PageBookReceipts" + "_" + "EXPORTTYPENOTSELECTED", "Tip izvoza ni izbran."), CDebug.Error);

					return;
				}

				// The item value is a boxed PrintType, so the cast restores the member; Print then
				// fetches and passes the reply on.
				Print((PrintType)m_pExportType.m_pValue, true);
			}

			if (pSender == m_pRefresh)
				Print(PrintType.DataGrid, true);

			// The base handler runs after this page's own handling, for every sender.
			base.OnSubmit(pSender, pArguments);
		}
		catch (Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			CDebug.Show(sError, CDebug.Error);
		}
	}
	public void OnValueChanged(object pSender, EventArgs pArguments)
	{
		try
		{
			//Company
			if (pSender == m_pCompany)
			{
				// A new company changes which offices exist, so the office list is refilled with
				// the company as filter; FillSelector keeps the office selector's events off while
				// it does so.
				InitializeOffices();

				// A filter change empties the grid rather than fetching; the documents come back
				// only on Refresh, Print or Export.
				Print(PrintType.DataGrid, false);
			}

			//Office
			if (pSender == m_pOffice)
			{
				// A new office changes which cash registers exist, so that list is refilled with
				// the office as filter.
				InitializeCashiers();

				Print(PrintType.DataGrid, false);
			}

			//Cashier
			if (pSender == m_pCashier)
			{
				Print(PrintType.DataGrid, false);
			}

			//From Date
			if (pSender == m_pFromDate)
			{
				Print(PrintType.DataGrid, false);
			}

			//To Date
			if (pSender == m_pToDate)
			{
				Print(PrintType.DataGrid, false);
			}

			//Separate non taxable
			if (pSender == m_pBookReceiptsOptions["bSeperateNonTaxable"])
			{
				// The stored value is loaded back into this checkbox by InitializePage; the
				// overload itself reads the checkbox, not the stored option.
				CCheckBox pCheckBox = m_pBookReceiptsOptions["bSeperateNonTaxable"] as CCheckBox;

				COptions.m_pOptions["Options"]["Documents"]["BookReceipts"].SetAttribute("bSeperateNonTaxable", CXml.ObjToXml(pCheckBox.m_pValue));

				COptions.SaveOptions();

				Print(PrintType.DataGrid, false);
			}
		}
		catch (Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			CDebug.Show(sError, CDebug.Error);
		}
	}
	public void OnPageRemoved(object pSender, EventArgs pArguments)
	{
		try
		{
			// Leaves an empty grid for the next time the page is shown.
			m_pDataGrid.Rows.Clear();
		}
		catch (Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void OnDoubleClick(object pSender, EventArgs pArguments)
	{
		try
		{
			// Only a double click on the grid opens a document.
			if (pSender == m_pDataGrid)
				PrintDocument();
		}
		catch (Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			CDebug.Show(sError, CDebug.Error);
		}
	}

	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
	{
		// Destroy runs only for explicit disposal; the finally block makes base.Dispose(true) run
		// even when Destroy throws.
		if (bDisposing)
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

	/// <summary>
	/// Loads the page: the options of the book (Options/Documents/BookReceipts, created when missing)
	/// give the "separate non taxable" choice, the company, office and cash register lists are
	/// filled with events off (offices follow the company, cash registers the office) and the grid
	/// starts empty until Refresh, Print or Export.
	/// </summary>
	public override void InitializePage()
	{
		try
		{
			// The option nodes are created first because PrintCallBack and the checkbox handler
			// write into BookReceipts without checking for it.
			if (COptions.m_pOptions["Options"]["Documents"] == null)
				COptions.m_pOptions["Options"].AppendChild(COptions.m_pOptions.CreateElement("Documents"));
			if (COptions.m_pOptions["Options"]["Documents"]["BookReceipts"] == null)
				COptions.m_pOptions["Options"]["Documents"].AppendChild(COptions.m_pOptions.CreateElement("BookReceipts"));

			CCheckBox pSeperateNonTaxable = m_pBookReceiptsOptions["bSeperateNonTaxable"] as CCheckBox;
			// Events are off while the stored value is set, so OnValueChanged does not write the
			// same value back, save the options and empty the grid.
			pSeperateNonTaxable.m_bEventsDisabled = true;
			// true.Equals gives false for a missing or unconvertible attribute, so the option is
			// off until it has been saved once.
			pSeperateNonTaxable.m_pValue = true.Equals(CXml.XmlToObj(typeof(bool), COptions.m_pOptions["Options"]["Documents"]["BookReceipts"].GetAttribute("bSeperateNonTaxable")));
			pSeperateNonTaxable.m_bEventsDisabled = false;

			// The three selectors are silenced so filling them does not run OnValueChanged. The
			// order of the calls below matters: offices read the company value and cash registers
			// read the office value.
			m_pCompany.m_bEventsDisabled = true;
			m_pOffice.m_bEventsDisabled = true;
			m_pCashier.m_bEventsDisabled = true;

			InitializeCompanies();
			InitializeOffices();
			InitializeCashiers();

			m_pCompany.m_bEventsDisabled = false;
			m_pOffice.m_bEventsDisabled = false;
			m_pCashier.m_bEventsDisabled = false;

			// Starts with an empty grid, as no request has been sent yet.
			Print(PrintType.DataGrid, false);
		}
		catch (Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills pComboBox with the empty entry (sAll, no filter) and the sElement rows sCommand returns,
	/// limited to the rows whose sAttribute is pValue when sAttribute is given. Without a chosen
	/// parent only the empty entry stays. The earlier choice stays when it is still in the list.
	/// </summary>
	private void FillSelector(CComboBox pComboBox, string sAll, string sCommand, string sElement, string sAttribute, object pValue)
	{
		// The previous value and events flag are saved so both can be restored at the end; when
		// InitializePage calls this with events already off, they stay off.
		object pPrevious = pComboBox.m_pValue;
		bool bEventsDisabled = pComboBox.m_bEventsDisabled;

		pComboBox.m_bEventsDisabled = true;
		pComboBox.Items.Clear();
		pComboBox.Items.Add(new CComboBoxItem(null, sAll));

		// Three cases: without sAttribute (companies) the request is always sent; with sAttribute
		// and a parent value it is sent filtered; with sAttribute and a null parent nothing is
		// sent and only the first entry remains.
		if (sAttribute == null || pValue != null)
		{
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
			if (sAttribute != null)
				pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));

			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

			if (pResponse != null && pResponse["Packet"] != null)
			{
				foreach (XmlNode pNode in pResponse["Packet"].ChildNodes)
				{
					XmlElement pRow = pNode as XmlElement;
					if (pRow == null || pRow.Name != sElement)
						continue;
					// Each item's value comes from the attribute "i" plus the element name, so
					// sElement "Office" reads iOffice, and its text from sTitle; children with
					// other names are skipped.
					pComboBox.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pRow.GetAttribute("i" + sElement)), CXml.XmlToObj(typeof(string), pRow.GetAttribute("sTitle")) as string));
				}
			}
		}

		// Index 0 is chosen first so the all entry is the fallback; the previous value is then set
		// again on top of it.
		pComboBox.SelectedIndex = 0;
		if (pPrevious != null)
			pComboBox.m_pValue = pPrevious;

		pComboBox.m_bEventsDisabled = bEventsDisabled;
	}

	public void InitializeCompanies()
	{
		try
		{
			// No filter attribute is given, so the company list is always requested.
			FillSelector(m_pCompany, CTranslator.Translate("PageBookReceipts" + "_" + "ALLCOMPANIES", "Vsa podjetja"), "GetCompanies", "Company", null, null);
		}
		catch (Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// The offices of the chosen company; without a company only the empty entry (every office).
	/// </summary>
	public void InitializeOffices()
	{
		try
		{
			// m_pCompany.m_pValue is read at call time, so the company selector must be filled
			// before this runs.
			FillSelector(m_pOffice, CTranslator.Translate("PageBookReceipts" + "_" + "ALLOFFICES", "Vse poslovalnice"), "GetOffices", "Office", "iCompany", m_pCompany.m_pValue);
		}
		catch (Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// The cash registers of the chosen office; without an office only the empty entry (every one).
	/// </summary>
	public void InitializeCashiers()
	{
		try
		{
			// Reads m_pOffice.m_pValue at call time; with no office chosen only the all cash
			// registers entry remains.
			FillSelector(m_pCashier, CTranslator.Translate("PageBookReceipts" + "_" + "ALLCASHIERS", "Vse blagajne"), "GetCashiers", "Cashier", "iOffice", m_pOffice.m_pValue);
		}
		catch (Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			CDebug.Show(sError, CDebug.Error);
		}
	}

	private static decimal Amount(XmlElement pElement, string sAttribute)
	{
		// Anything that does not come back as a decimal, such as a missing attribute, counts as 0,
		// so the sums in BookRows never meet null.
		object pValue = CXml.XmlToObj(typeof(decimal), pElement.GetAttribute(sAttribute));

		return pValue is decimal ? (decimal)pValue : 0;
	}

	private static bool Option(string sOption)
	{
		// Without the Documents or BookReceipts node every option reads as false, so this works
		// even before InitializePage has created them.
		XmlElement pOptions = COptions.m_pOptions["Options"]["Documents"] == null ? null : COptions.m_pOptions["Options"]["Documents"]["BookReceipts"];

		return pOptions != null && true.Equals(CXml.XmlToObj(typeof(bool), pOptions.GetAttribute(sOption)));
	}

	/// <summary>
	/// The book's rows of a GetDocuments reply, oldest first: one TBookReceiptsRow a document with
	/// its partner and its sums, in total and per tax rate (m_pTaxes: rate -> decimal[] { base, tax,
	/// value }), from its Item lines (a line's value before discount is its iOriginalTotal, else its
	/// value and discount); a document without lines gives its own totals.
	/// </summary>
	private static ArrayList BookRows(CCommunicationDocument pResponse)
	{
		ArrayList aRows = new ArrayList();

		// A null reply or one without Packet gives an empty book rather than an error.
		if (pResponse == null || pResponse["Packet"] == null)
			return aRows;

		foreach (XmlNode pNode in pResponse["Packet"].ChildNodes)
		{
			XmlElement pDocument = pNode as XmlElement;
			// Only direct Document children of Packet become rows; other elements and text nodes
			// are skipped.
			if (pDocument == null || pDocument.Name != "Document")
				continue;

			TBookReceiptsRow pRow = new TBookReceiptsRow();
			pRow.m_iComputer = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer")) as ValueType;
			pRow.m_iSequence = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence")) as ValueType;
			pRow.m_sDocument = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sDocument")) as string;
			pRow.m_pCreated = CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")) as ValueType;
			pRow.m_iType = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iType")) as ValueType;
			pRow.m_pTaxes = new Hashtable();

			// Without a Partner child the partner fields stay null and Taxable returns false, so
			// such a document falls among the non-taxable ones when the book is split.
			XmlElement pPartner = pDocument["Partner"];
			if (pPartner != null)
			{
				pRow.m_sPartnerId = CXml.XmlToObj(typeof(string), pPartner.GetAttribute("sId")) as string;
				pRow.m_sPartnerTitle = CXml.XmlToObj(typeof(string), pPartner.GetAttribute("sTitle")) as string;
				pRow.m_sPartnerCipher = CXml.XmlToObj(typeof(string), pPartner.GetAttribute("sCipher")) as string;
				pRow.m_sPartnerCountry = CXml.XmlToObj(typeof(string), pPartner.GetAttribute("sCountry")) as string;
				pRow.m_iPartnerStatus = CXml.XmlToObj(typeof(int), pPartner.GetAttribute("iStatus")) as ValueType;
			}

			bool bItems = false;
			foreach (XmlNode pItemNode in pDocument.ChildNodes)
			{
				XmlElement pItem = pItemNode as XmlElement;
				if (pItem == null || pItem.Name != "Item")
					continue;
				bItems = true;

				decimal iTotalNett = Amount(pItem, "iTotalNett");
				decimal iTotal = Amount(pItem, "iTotal");
				// The tax is iOutputTaxTotal when the attribute is present, otherwise value minus
				// base: a line with iTotalNett 100.00, iTotal 122.00 and no tax attribute gives
				// 22.00.
				decimal iOutputTaxTotal = pItem.GetAttribute("iOutputTaxTotal") != "" ? Amount(pItem, "iOutputTaxTotal") : iTotal - iTotalNett;

				pRow.m_iTotalNett += iTotalNett;
				pRow.m_iOutputTaxTotal += iOutputTaxTotal;
				pRow.m_iTotal += iTotal;
				// The value before discount is iOriginalTotal when present, otherwise value plus
				// discount: iTotal 122.00 with iDiscountTotal 8.00 gives 130.00, and a line with
				// neither attribute gives 122.00, meaning no discount.
				pRow.m_iOriginalTotal += pItem.GetAttribute("iOriginalTotal") != "" ? Amount(pItem, "iOriginalTotal") : iTotal + Amount(pItem, "iDiscountTotal");

				// A missing rate reads as 0 through Amount, so such lines are grouped under rate
				// 0.
				decimal iTaxPercent = Amount(pItem, "iOutputTaxPercent");
				pRow.m_iTaxPercent = iTaxPercent;
				decimal[] aTax = pRow.m_pTaxes[iTaxPercent] as decimal[];
				// The first line at a rate creates its entry; later lines at the same rate add to
				// the same array.
				if (aTax == null)
					pRow.m_pTaxes[iTaxPercent] = aTax = new decimal[3];
				aTax[0] += iTotalNett;
				aTax[1] += iOutputTaxTotal;
				aTax[2] += iTotal;
			}
			// A document without Item lines takes its own iTotalNett and iTotal, with tax as their
			// difference and no discount.
			if (bItems == false)
			{
				pRow.m_iTotalNett = Amount(pDocument, "iTotalNett");
				pRow.m_iTotal = Amount(pDocument, "iTotal");
				pRow.m_iOutputTaxTotal = pRow.m_iTotal - pRow.m_iTotalNett;
				pRow.m_iOriginalTotal = pRow.m_iTotal;
			}

			aRows.Add(pRow);
		}

		// Rows are sorted once here, so both the grid and the printed parts list documents in date
		// order.
		aRows.Sort(new BookRowsComparer());

		return aRows;
	}

	private class BookRowsComparer : IComparer
	{
		public int Compare(object pA, object pB)
		{
			TBookReceiptsRow pRowA = pA as TBookReceiptsRow;
			TBookReceiptsRow pRowB = pB as TBookReceiptsRow;
			// A row without a date is treated as the earliest and listed first.
			DateTime pCreatedA = pRowA.m_pCreated is DateTime ? (DateTime)pRowA.m_pCreated : DateTime.MinValue;
			DateTime pCreatedB = pRowB.m_pCreated is DateTime ? (DateTime)pRowB.m_pCreated : DateTime.MinValue;
			int iCompare = pCreatedA.CompareTo(pCreatedB);

			// On equal dates the document numbers are compared ordinally, character by character,
			// so "10" comes before "9" because '1' is below '9'; a null number sorts before any
			// string.
			return iCompare != 0 ? iCompare : string.Compare(pRowA.m_sDocument, pRowB.m_sDocument, StringComparison.Ordinal);
		}
	}

	/// <summary>
	/// A partner who is a VAT payer (iStatus 1, as CWndAddPartner sets it); the others are buyers
	/// without a VAT number, shown apart when the book separates non taxable buyers.
	/// </summary>
	private static bool Taxable(TBookReceiptsRow pRow)
	{
		return pRow.m_iPartnerStatus is int && (int)pRow.m_iPartnerStatus == 1;
	}

	/// <summary>
	/// Shows the book of the documents of pResponse (a GetDocuments reply; an empty document empties
	/// it): in the grid, or as HTML for the print preview (pHtml): the chosen company, office, cash
	/// register and period, a line a document (without its discounts when the preview hides them,
	/// none when it asks for the summary only), the totals and the sums per tax rate. With "Loči ne
	/// DDV zavezance" the VAT payers' documents come first and the others after them, each part
	/// with its own totals.
	/// </summary>
	public void Print(PrintType pPrintType, CCommunicationDocument pResponse, ref StringBuilder pHtml)
	{
		try
		{
			ArrayList aRows = BookRows(pResponse);

			// true.Equals makes a null checkbox value count as off.
			bool bSeperateNonTaxable = true.Equals((m_pBookReceiptsOptions["bSeperateNonTaxable"] as CCheckBox).m_pValue);

			ArrayList aParts = new ArrayList();
			// Splitting keeps the date order inside each part; the VAT payers' part always comes
			// first, even when empty.
			if (bSeperateNonTaxable)
			{
				ArrayList aTaxable = new ArrayList();
				ArrayList aNonTaxable = new ArrayList();
				foreach (TBookReceiptsRow pRow in aRows)
					(Taxable(pRow) ? aTaxable : aNonTaxable).Add(pRow);
				aParts.Add(new object[] { CTranslator.Translate("PageBookReceipts" + "_" + "TAXABLE", "DDV zavezanci"), aTaxable });
				aParts.Add(new object[] { CTranslator.Translate("PageBookReceipts" + "_" + "NONTAXABLE", "Ne DDV zavezanci"), aNonTaxable });
			}
			else
				aParts.Add(new object[] { null, aRows });

			if (pPrintType == PrintType.DataGrid)
			{
				// The grid is cleared and filled part by part; part titles and totals appear only
				// in the HTML.
				m_pDataGrid.Rows.Clear();
				foreach (object[] aPart in aParts)
				{
					foreach (TBookReceiptsRow pBookRow in aPart[1] as ArrayList)
					{
						DataGridViewRow pRow = m_pDataGrid.Rows[m_pDataGrid.Rows.Add()];
						pRow.Cells["iComputer"].Value = pBookRow.m_iComputer;
						pRow.Cells["iSequence"].Value = pBookRow.m_iSequence;
						pRow.Cells["sDocument"].Value = pBookRow.m_sDocument;
						pRow.Cells["pCreated"].Value = pBookRow.m_pCreated;
						// The type title comes from CDocument only when the type converted to an
						// int; otherwise the cell stays empty.
						pRow.Cells["sType"].Value = pBookRow.m_iType is int ? CDocument.DocumentTypeTitle((int)pBookRow.m_iType) : null;
						pRow.Cells["sPartnerCipher"].Value = pBookRow.m_sPartnerCipher;
						pRow.Cells["sPartnerTitle"].Value = pBookRow.m_sPartnerTitle;
						pRow.Cells["sPartnerId"].Value = pBookRow.m_sPartnerId;
						pRow.Cells["iTotalNett"].Value = pBookRow.m_iTotalNett;
						pRow.Cells["iOutputTaxTotal"].Value = pBookRow.m_iOutputTaxTotal;
						pRow.Cells["iTotal"].Value = pBookRow.m_iTotal;
						// The discount is derived, for example 130.00 before discount minus 122.00
						// value gives 8.00.
						pRow.Cells["iDiscountTotal"].Value = pBookRow.m_iOriginalTotal - pBookRow.m_iTotal;
						pRow.Cells["iOriginalTotal"].Value = pBookRow.m_iOriginalTotal;
					}
				}
				return;
			}

			// e-SLOG export receives the raw reply, not the rows built above.
			if (pPrintType == PrintType.ExportESlog)
			{
				ExportESlog(pResponse);
				return;
			}

			// Only the printer case goes on to build HTML; for any other type pHtml stays as
			// passed in.
			if (pPrintType != PrintType.Printer)
				return;

			// Both options are read from the saved settings, which PrintCallBack has just written
			// from the preview's checkboxes.
			bool bSummaryOnly = Option("bSummaryOnly");
			bool bHideDiscounts = Option("bHideDiscounts");
			// The header loop below writes 11 columns, or 9 when the two discount columns are
			// dropped; the count is used as the colspan of part titles.
			int iColumns = bHideDiscounts ? 9 : 11;

			pHtml = new StringBuilder();
			pHtml.Append("<h1>" + CXml.Escape(CTranslator.Translate("PageBookReceipts" + "_" + "4BBF1CB7", "Knjiga I-RAČ")) + "</h1>");
			// The selectors' shown text is printed, so an all entry prints its own label.
			pHtml.Append("<p>" +
				CXml.Escape(CTranslator.Translate("PageBookReceipts" + "_" + "COMPANY", "Podjetje")) + ": " + CXml.Escape(m_pCompany.Text) + "<br/>" +
				CXml.Escape(CTranslator.Translate("PageBookReceipts" + "_" + "OFFICE", "Poslovalnica")) + ": " + CXml.Escape(m_pOffice.Text) + "<br/>" +
				CXml.Escape(CTranslator.Translate("PageBookReceipts" + "_" + "CASHIER", "Blagajna")) + ": " + CXml.Escape(m_pCashier.Text) + "<br/>" +
				CXml.Escape(m_pFromDate.Value.ToString("dd.MM.yyyy") + " - " + m_pToDate.Value.ToString("dd.MM.yyyy")) + "</p>");

			// Per-rate sums are gathered across every part, so the rate table covers the whole
			// book even when it is split.
			Hashtable pTaxes = new Hashtable();

			pHtml.Append("<table width=\"100%\"><tr>");
			foreach (string sColumn in new string[] { "sDocument", "pCreated", "sType", "sPartnerCipher", "sPartnerTitle", "sPartnerId", "iTotalNett", "iOutputTaxTotal", "iTotal", "iDiscountTotal", "iOriginalTotal" })
			{
				if (bHideDiscounts && (sColumn == "iDiscountTotal" || sColumn == "iOriginalTotal"))
					continue;
				// Header texts come from the grid columns, so grid and print share the same
				// translated titles.
				pHtml.Append("<th>" + CXml.Escape(m_pDataGrid.Columns[sColumn].HeaderText) + "</th>");
			}
			pHtml.Append("</tr>");

			foreach (object[] aPart in aParts)
			{
				if (aPart[0] != null)
					pHtml.Append("<tr><td colspan=\"" + iColumns + "\"><b>" + CXml.Escape(aPart[0] as string) + "</b></td></tr>");

				// Indexes 0 to 4 hold base, tax, value, discount and value before discount, in the
				// same order as the last five columns.
				decimal[] aTotals = new decimal[5];
				foreach (TBookReceiptsRow pBookRow in aPart[1] as ArrayList)
				{
					aTotals[0] += pBookRow.m_iTotalNett;
					aTotals[1] += pBookRow.m_iOutputTaxTotal;
					aTotals[2] += pBookRow.m_iTotal;
					aTotals[3] += pBookRow.m_iOriginalTotal - pBookRow.m_iTotal;
					aTotals[4] += pBookRow.m_iOriginalTotal;

					foreach (DictionaryEntry pTax in pBookRow.m_pTaxes)
					{
						decimal[] aTax = pTaxes[pTax.Key] as decimal[];
						if (aTax == null)
							pTaxes[pTax.Key] = aTax = new decimal[3];
						for (int i = 0; i < 3; i++)
							aTax[i] += (pTax.Value as decimal[])[i];
					}

					// With the summary only option, totals and rate sums are added before this
					// skip, so the totals rows stay complete while document lines are left out.
					if (bSummaryOnly)
						continue;

					pHtml.Append("<tr>" +
						"<td>" + CXml.Escape(pBookRow.m_sDocument ?? "") + "</td>" +
						"<td>" + (pBookRow.m_pCreated is DateTime ? ((DateTime)pBookRow.m_pCreated).ToString("dd.MM.yyyy") : "") + "</td>" +
						"<td>" + CXml.Escape(pBookRow.m_iType is int ? CDocument.DocumentTypeTitle((int)pBookRow.m_iType) : "") + "</td>" +
						"<td>" + CXml.Escape(pBookRow.m_sPartnerCipher ?? "") + "</td>" +
						"<td>" + CXml.Escape(pBookRow.m_sPartnerTitle ?? "") + "</td>" +
						"<td>" + CXml.Escape(pBookRow.m_sPartnerId ?? "") + "</td>" +
						"<td align=\"right\">" + pBookRow.m_iTotalNett.ToString("N2") + "</td>" +
						"<td align=\"right\">" + pBookRow.m_iOutputTaxTotal.ToString("N2") + "</td>" +
						"<td align=\"right\">" + pBookRow.m_iTotal.ToString("N2") + "</td>");
					// The two discount cells come last, so dropping them keeps the other columns
					// aligned with the header.
					if (bHideDiscounts == false)
						pHtml.Append("<td align=\"right\">" + (pBookRow.m_iOriginalTotal - pBookRow.m_iTotal).ToString("N2") + "</td>" +
							"<td align=\"right\">" + pBookRow.m_iOriginalTotal.ToString("N2") + "</td>");
					pHtml.Append("</tr>");
				}

				// The label spans the six text columns; then 3 or 5 sums follow, giving 9 or 11
				// cells to match the header.
				pHtml.Append("<tr><td colspan=\"6\"><b>" + CXml.Escape(CTranslator.Translate("PageBookReceipts" + "_" + "TOTAL", "Skupaj")) + "</b></td>");
				for (int i = 0; i < (bHideDiscounts ? 3 : 5); i++)
					pHtml.Append("<td align=\"right\"><b>" + aTotals[i].ToString("N2") + "</b></td>");
				pHtml.Append("</tr>");
			}
			pHtml.Append("</table>");

			// The sums per tax rate, lowest rate first.
			ArrayList aRates = new ArrayList(pTaxes.Keys);
			// All keys are boxed decimal rates, so the default sort orders them numerically,
			// lowest first.
			aRates.Sort();
			pHtml.Append("<table width=\"50%\"><tr>" +
				"<th>" + CXml.Escape(CTranslator.Translate("PageBookReceipts" + "_" + "TAXRATE", "Stopnja DDV")) + "</th>" +
				"<th>" + CXml.Escape(m_pDataGrid.Columns["iTotalNett"].HeaderText) + "</th>" +
				"<th>" + CXml.Escape(m_pDataGrid.Columns["iOutputTaxTotal"].HeaderText) + "</th>" +
				"<th>" + CXml.Escape(m_pDataGrid.Columns["iTotal"].HeaderText) + "</th></tr>");
			foreach (decimal iRate in aRates)
			{
				decimal[] aTax = pTaxes[iRate] as decimal[];
				// "0.##" drops trailing zeros: a rate of 22.00 prints as "22 %" and 9.50 as "9.5
				// %", with the current culture's separator.
				pHtml.Append("<tr><td>" + iRate.ToString("0.##") + " %</td>" +
					"<td align=\"right\">" + aTax[0].ToString("N2") + "</td>" +
					"<td align=\"right\">" + aTax[1].ToString("N2") + "</td>" +
					"<td align=\"right\">" + aTax[2].ToString("N2") + "</td></tr>");
			}
			pHtml.Append("</table>");
		}
		catch (Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Prints the document of the current row of the book (CDocument.PrintDocument).
	/// </summary>
	public void PrintDocument()
	{
		try
		{
			// Without a current row there is nothing to print.
			if (m_pDataGrid.CurrentRow == null)
				return;

			object iComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
			object iSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
			// A row whose hidden key cells do not hold ints is skipped; otherwise both keys are
			// passed to CDocument.PrintDocument with null as the third argument.
			if (iComputer is int && iSequence is int)
				CDocument.PrintDocument((int)iComputer, (int)iSequence, null);
		}
		catch (Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			CDebug.Show(sError, CDebug.Error);
		}
	}
}
