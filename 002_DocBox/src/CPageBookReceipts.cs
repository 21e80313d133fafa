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
	/// Holds the one page that builds controls; the first constructor run sets it, and Instance
	/// creates a page on demand when it is still null.
	/// </summary>
	public static CPageBookReceipts m_pInstance;

	public CPageBookReceipts()
	{
		try
		{
			// A later constructor call returns here, so only the first page object ever gets a
			// layout, controls or event handlers.
			if (m_pInstance != null)
				return;

			// This is assigned before any control is built, and the catch below does not clear it,
			// so a failure later on still leaves this page as the instance.
			m_pInstance = this;

			BackColor = Color.White;
			Text = CTranslator.Translate("PageBookReceipts" + "_" + "4BBF1CB7", "Knjiga I-RAČ");

			PageRemoved += OnPageRemoved;

			#region Controls

			m_pLayout = new CPanel();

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

			// The value is set before ValueChanged is subscribed, so this default does not trigger
			// a redraw. The range opens on the 1st of the current month at 00:00:00.
			m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
			m_pFromDate.ValueChanged += OnValueChanged;

			m_pRefresh = new CButton();
			m_pRefresh.Text = CTranslator.Translate("PageBookReceipts" + "_" + "REFRESH", "Osveži");
			m_pRefresh.Submit += OnSubmit;
			m_pLayout["pRefresh"].Controls.Add(m_pRefresh);

			m_pToDate = new CDateTimePicker();
			m_pLayout["pToDate"].Controls.Add(m_pToDate);

			// DaysInMonth gives the month's last day, so in a non-leap February the range ends on
			// the 28th at 23:59:59.
			m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
			m_pToDate.ValueChanged += OnValueChanged;

			m_pDataGrid = new CDataGridView();

			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;

			m_pDataGrid.MultiSelect = true;
			// Together with m_bSummary on the amount columns, this gives the grid a totals summary
			// over those columns.
			m_pDataGrid.m_bSummary = true;

			m_pDataGrid.ReadOnly = true;

			m_pDataGrid.DoubleClick += OnDoubleClick;

			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null) { Visible = false });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null) { Visible = false });

			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF234B", "Številka"), typeof(string), null) { m_bMarked = true, Width = (90) });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageBookReceipts" + "_" + "DATE", "Datum"), typeof(System.DateTime), "dd.MM.yyyy") { Width = (80) });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sType", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF2351", "Tip dok."), typeof(string), null) { Width = (70) });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sPartnerCipher", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF2355", "Šifra stranke"), typeof(string), null) { Width = (70) });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sPartnerTitle", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF2358", "Stranka"), typeof(string), null) { Width = (160) });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sPartnerId", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF235B", "Davčna št."), typeof(string), null) { Width = (100) });

			// These column names match the Item total attributes named in the request (iTotalNett,
			// iOutputTaxTotal, iTotal, iDiscountTotal, iOriginalTotal).
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iTotalNett", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF235D", "Osnova"), typeof(decimal), "N2") { Width = (75), m_bSummary = true });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iOutputTaxTotal", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF2360", "DDV"), typeof(decimal), "N2") { Width = (75), m_bSummary = true });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF2363", "Vrednost"), typeof(decimal), "N2") { Width = (75), m_bSummary = true });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iDiscountTotal", CTranslator.Translate("PageBookReceipts" + "_" + "DISCOUNT", "Popust"), typeof(decimal), "N2") { Width = (75), m_bSummary = true });
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iOriginalTotal", CTranslator.Translate("PageBookReceipts" + "_" + "4BBF2369", "Vrednost + popust"), typeof(decimal), "N2") { Width = (75), m_bSummary = true });

			m_pBookReceiptsOptions = new Hashtable();

			CCheckBox pSeperateNonTaxable = new CCheckBox();
			m_pLayout["pBookReceiptsOptions[bSeperateNonTaxable]"].Controls.Add(pSeperateNonTaxable);

			pSeperateNonTaxable.ValueChanged += OnValueChanged;
			// OnValueChanged finds the sender by this exact key, so the key must stay the same as
			// the one used there and in the layout id.
			m_pBookReceiptsOptions["bSeperateNonTaxable"] = pSeperateNonTaxable;

			m_pExportType = new CComboBox();
			m_pLayout["pExportType"].Controls.Add(m_pExportType);

			// OnValueChanged has no branch for the export type, so selecting a type does not
			// redraw the grid.
			m_pExportType.ValueChanged += OnValueChanged;

			// The first item has a null value and stands for "no type chosen"; OnSubmit refuses to
			// export while it is selected.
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
			// Errors are logged, written, mailed as a debug report and shown, but never rethrown,
			// so the page stays open after a failure.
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

			// This returns null only when no page exists and creating one threw.
			return m_pInstance;
		}
	}

	//Buttons
	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();

			// This page reacts to the shared toolbar Print button in OnSubmit.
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

			// Value changes pass false, so they redraw from an empty response without asking the
			// server. Only Refresh, the toolbar Print button and Export fetch data.
			if (bFetchData == false)
			{
				pResponse = new CCommunicationDocument();
			}
			else // Fetch data
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();

				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));

				pRequest["Packet"]["GetDocuments"].SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
				pRequest["Packet"]["GetDocuments"].SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
				pRequest["Packet"]["GetDocuments"].SetAttribute("iCashier", CXml.ObjToXml(m_pCashier.m_pValue));

				XmlElement pElement;

				// Each document type goes in its own Type child: cash invoices, cash returns
				// without departure, and cash returns.
				pElement = pRequest.CreateElement("Type");

				pElement.SetAttribute("iType", CXml.ObjToXml((int)CManager.TDocumentType.INVOICE_CASH));

				pRequest["Packet"]["GetDocuments"].AppendChild(pElement);

				pElement = pRequest.CreateElement("Type");

				pElement.SetAttribute("iType", CXml.ObjToXml((int)CManager.TDocumentType.RETURN_WITHOUT_DEPARTURE_CASH));

				pRequest["Packet"]["GetDocuments"].AppendChild(pElement);

				pElement = pRequest.CreateElement("Type");

				pElement.SetAttribute("iType", CXml.ObjToXml((int)CManager.TDocumentType.RETURN_CASH));

				pRequest["Packet"]["GetDocuments"].AppendChild(pElement);

				// The range is cut to whole days whatever time the pickers hold. For example, a
				// from value of 15.03 14:20 is sent as 15.03 00:00:00, and the to value always
				// ends at 23:59:59.
				pRequest["Packet"]["GetDocuments"].SetAttribute("pFromDate", CXml.ObjToXml(new DateTime(m_pFromDate.Value.Year, m_pFromDate.Value.Month, m_pFromDate.Value.Day, 0, 0, 0)));
				pRequest["Packet"]["GetDocuments"].SetAttribute("pToDate", CXml.ObjToXml(new DateTime(m_pToDate.Value.Year, m_pToDate.Value.Month, m_pToDate.Value.Day, 23, 59, 59)));

				// Only booked documents in NORMAL status are requested.
				pRequest["Packet"]["GetDocuments"].SetAttribute("bBooked", CXml.ObjToXml(true));
				pRequest["Packet"]["GetDocuments"].SetAttribute("iStatus", CXml.ObjToXml((int)CManager.TDocumentStatus.NORMAL));
				pRequest["Packet"]["GetDocuments"].SetAttribute("bReduce", CXml.ObjToXml(true));

				// The Document, Partner and Item children carry attribute names with null values,
				// not filters on data.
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

				// With as, a reply of another type becomes null, not an exception.
				pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			}

			if (pPrintType == PrintType.Printer)
			{
				// The fetched response goes to the preview callback, so re-rendering in the
				// preview reuses it and sends no new request.
				object[] pData = new object[] { pResponse };

				CWndPrintPreview.Instance.SetCallBack(PrintCallBack, pData);
				CCommon.SetPrintPreviewDefaults(null, (int)CPrintHelpDocument.PageOrientation.Portrait, null, null);
				CWndPrintPreview.Instance.ShowDialog();
			}
			else
			{
				// Grid and export output go through the overload with no HTML buffer to start
				// from.
				StringBuilder pHtml = null;

				Print(pPrintType, pResponse, ref pHtml);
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
	public static StringBuilder PrintCallBack(object pData)
	{
		try
		{
			object[] pCallBackData = pData as object[];

			CCommunicationDocument pOriginalResponse = pCallBackData[0] as CCommunicationDocument;

			// The preview options are copied into the saved options only when the preview offers
			// them, then saved before rendering so the overload sees the current choices.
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

			// This is a static callback, so it renders through the singleton page.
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

		// The preview gets null when rendering threw.
		return null;
	}
	/// <summary>
	/// The export combo stores these values boxed and OnSubmit casts them back, so each value must
	/// stay unique.
	/// </summary>
	public enum PrintType
	{
		DataGrid = 1,
		Printer = 2,
		ExportESlog = 6,
		ExportSaop = 5
	}

	/// <summary>
	/// The ValueType fields hold a boxed number or date, or null. The decimal totals start at 0 so
	/// they can be added to directly.
	/// </summary>
	public class TBookReceiptsRow
	{
		public ValueType m_iComputer;
		public ValueType m_iSequence;
		public string m_sDocument;
		public ValueType m_pCreated;

		public ValueType m_iTaxPercent;

		public decimal m_iTotalNett = 0;
		public decimal m_iOutputTaxTotal = 0;
		public decimal m_iTotal = 0;
		public decimal m_iOriginalTotal = 0;

		public ValueType m_iType;

		public string m_sPartnerId;
		public string m_sPartnerTitle;
		public string m_sPartnerCipher;
		public string m_sPartnerCountry;
		public ValueType m_iPartnerStatus;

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
			// The Print button lives on the shared toolbar, so submits are ignored unless this
			// page is the one selected in its parent.
			if (m_pParent == null || m_pParent.SelectedPage != this)
				return;

			if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
				Print(PrintType.Printer, true);

			if (pSender == m_pExport)
			{
				if (m_pExportType.m_pValue == null)
				{
					CDebug.Show(CTranslator.Translate("PageBookReceipts" + "_" + "EXPORTTYPENOTSELECTED", "Tip izvoza ni izbran."), CDebug.Error);

					// Leaving here also skips base.OnSubmit.
					return;
				}

				Print((PrintType)m_pExportType.m_pValue, true);
			}

			if (pSender == m_pRefresh)
				Print(PrintType.DataGrid, true);

			// The base handler runs after this page's own buttons are handled.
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
				// Offices are reloaded before the redraw so the office list matches the new
				// company. An office change reloads cashiers in the same way.
				InitializeOffices();

				Print(PrintType.DataGrid, false);
			}

			//Office
			if (pSender == m_pOffice)
			{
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
				CCheckBox pCheckBox = m_pBookReceiptsOptions["bSeperateNonTaxable"] as CCheckBox;

				// The choice is saved to options before the redraw, so it persists across
				// sessions.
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
			// Only the rows are dropped. The page and its controls stay in place for reuse through
			// Instance.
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
		if (bDisposing)
		{
			try
			{
				Destroy();
			}
			finally
			{
				// In finally, so the base disposal runs even if Destroy throws.
				base.Dispose(true);
			}
		}
		else
		{
			base.Dispose(false);
		}
	}
}
