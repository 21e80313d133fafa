/*
 * Shows a report page that lists the booked documents of a chosen company, office, cash register
 * and date range in a grid, and can print the list or export it to CSV. The constructor builds the
 * layout, the filter controls and the grid columns once, and the static Instance keeps that single
 * page. Filter changes reload the dependent selectors and call Print(PrintType, bool). Refresh,
 * Export and the shared toolbar Print button arrive through OnSubmit, which fetches a GetDocuments
 * reply from the server. TapeRows turns that reply into sorted rows, and Print(PrintType,
 * CCommunicationDocument, ref StringBuilder) writes the rows to the grid, to print-preview HTML or
 * to a file.
 */
using Microsoft.Win32;

using System;
using System.Xml;
using System.Text;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Drawing;
using System.Windows.Forms;

partial class CPageControllingTrack : CPage
{
	/// <summary>
	/// The one page object, set by the constructor and handed out by Instance; PrintCallBack
	/// reaches the page through it.
	/// </summary>
	public static CPageControllingTrack m_pInstance;

	/// <summary>
	/// Holds the table layout; its cells are looked up by the id attributes of the markup given to
	/// Initialize.
	/// </summary>
	public CPanel m_pLayout;

	/// <summary>
	/// Read-only grid that the DataGrid print type fills; its columns also supply the header texts
	/// for the printed and exported tape.
	/// </summary>
	public CDataGridView m_pDataGrid;

	/// <summary>
	/// Filters in a chain: the company limits the offices and the office limits the cash registers
	/// (see InitializeOffices and InitializeCashiers); a null value is the "all" entry.
	/// </summary>
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pCashier;
	/// <summary>
	/// Period of the tape; Print widens it to whole days before it is sent.
	/// </summary>
	public CDateTimePicker m_pFromDate;
	public CDateTimePicker m_pToDate;
	/// <summary>
	/// Its value is cast to PrintType in OnSubmit; the placeholder entry added in the constructor
	/// carries null.
	/// </summary>
	public CComboBox m_pExportType;
	public CButton m_pExport;
	public CButton m_pRefresh;

	/// <summary>
	/// The numeric values stand as given, not in declaration order; OnSubmit casts the export
	/// selector's value to this type.
	/// </summary>
	public enum PrintType
	{
		DataGrid = 1,
		ExportTXT = 3,
		ExportCSV = 4,
		Printer = 2
	};

	/// <summary>
	/// Builds the whole page once: layout, filters with their event handlers, the grid columns in
	/// the order TapeRows fills them, and the export controls. Any exception is reported and the
	/// page stays as far as it got.
	/// </summary>
	public CPageControllingTrack()
		: base()
	{
		try
		{
			// When a page already exists, this object stays bare and m_pInstance keeps pointing to
			// the first page.
			if (null != m_pInstance)
				return;
			m_pInstance = this;

			this.BackColor = Color.White;
			this.Text = CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "4F55F299"), "Kontrolni trak");
			this.PageRemoved += new System.EventHandler(this.OnPageRemoved);

			m_pLayout = new CPanel();
			// Left cell: label and selector rows, the Refresh button and the export row; right
			// cell (width "*"): the grid. Each id here must match a lookup such as
			// m_pLayout["pCompany"] below, or that lookup gets no cell.
			m_pLayout.Initialize("<table>" +
									"<tr height=\"*\">" +
										"<td width=\"240px\">" +
											"<table>" +
												"<tr height=\"*\">" +
													"<td width=\"*\">" +
														"<table>" +
															"<tr height=\"22px\">" +
																"<td width=\"*\">" + CXml.Escape(CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "COMPANY"), "Podjetje")) + "</td>" +
																"<td width=\"140px\" id=\"pCompany\"></td>" +
															"</tr>" +
															"<tr height=\"22px\">" +
																"<td width=\"*\">" + CXml.Escape(CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "OFFICE"), "Poslovalnica")) + "</td>" +
																"<td width=\"140px\" id=\"pOffice\"></td>" +
															"</tr>" +
															"<tr height=\"22px\">" +
																"<td width=\"*\">" + CXml.Escape(CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "CASHIER"), "Blagajna")) + "</td>" +
																"<td width=\"140px\" id=\"pCashier\"></td>" +
															"</tr>" +
															"<tr height=\"22px\">" +
																"<td width=\"*\">" + CXml.Escape(CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "DATEFROM"), "Datum od")) + "</td>" +
																"<td width=\"140px\" id=\"pFromDate\"></td>" +
															"</tr>" +
															"<tr height=\"22px\">" +
																"<td width=\"*\">" + CXml.Escape(CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "DATETO"), "Datum do")) + "</td>" +
																"<td width=\"140px\" id=\"pToDate\"></td>" +
															"</tr>" +
															"<tr height=\"20px\"><td width=\"75px\" id=\"pRefresh\"></td></tr>" +
														"</table>" +
													"</td>" +
												"</tr>" +
												"<tr height=\"20px\">" +
													"<td width=\"90px\">" + CXml.Escape(CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "EXPORTDATA"), "Izvoz podatkov")) + "</td>" +
													"<td width=\"80px\" id=\"pExportType\"></td>" +
													"<td width=\"50px\" id=\"pExport\"></td>" +
												"</tr>" +
											"</table>" +
										"</td>" +
										"<td width=\"*\" id=\"pDataGrid\"></td>" +
									"</tr>" +
								"</table>");
			this.Controls.Add(m_pLayout);

			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			m_pCompany.ValueChanged += new System.EventHandler(this.OnValueChanged);

			m_pOffice = new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged += new System.EventHandler(this.OnValueChanged);

			m_pCashier = new CComboBox();
			m_pLayout["pCashier"].Controls.Add(m_pCashier);
			m_pCashier.ValueChanged += new System.EventHandler(this.OnValueChanged);

			m_pFromDate = new CDateTimePicker();
			m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
			// Default start is the first day of the current month at midnight.
			m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
			m_pFromDate.ValueChanged += new System.EventHandler(this.OnValueChanged);

			m_pRefresh = new CButton();
			m_pRefresh.Text = CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "REFRESH"), "Osveži");
			m_pRefresh.Submit += new System.EventHandler(this.OnSubmit);
			m_pLayout["pRefresh"].Controls.Add(m_pRefresh);

			m_pToDate = new CDateTimePicker();
			m_pLayout["pToDate"].Controls.Add(m_pToDate);
			// Default end is the last day of the current month at 23:59:59; in March, for example,
			// DaysInMonth gives 31, so the end is 31.03 23:59:59.
			m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
			m_pToDate.ValueChanged += new System.EventHandler(this.OnValueChanged);

			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.MultiSelect = true;
			m_pDataGrid.m_bSummary = true;
			m_pDataGrid.ReadOnly = true;
			// A double click prints the document of the current row; see OnDoubleClick.
			m_pDataGrid.DoubleClick += new System.EventHandler(this.OnDoubleClick);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			// The three hidden int columns carry a document's keys; OnDoubleClick reads iComputer
			// and iSequence from them.
			CDataGridViewTextBoxColumn iComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(System.Int32), null);
			iComputer.Visible = false;
			m_pDataGrid.Columns.Add(iComputer);

			CDataGridViewTextBoxColumn iSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(System.Int32), null);
			iSequence.Visible = false;
			m_pDataGrid.Columns.Add(iSequence);

			CDataGridViewTextBoxColumn iStatus = new CDataGridViewTextBoxColumn("iStatus", "iStatus", typeof(System.Int32), null);
			iStatus.Visible = false;
			m_pDataGrid.Columns.Add(iStatus);

			// Column names must equal the entries of aColumns in Print, which fills the cells by
			// name.
			CDataGridViewTextBoxColumn sDocument = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "4BBF234B"), "Številka"), typeof(System.String), null);
			sDocument.m_bMarked = true;
			sDocument.Width = 90;
			m_pDataGrid.Columns.Add(sDocument);

			CDataGridViewTextBoxColumn pCreated = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "DATE"), "Datum"), typeof(System.DateTime), "dd.MM.yyyy");
			pCreated.Width = 80;
			m_pDataGrid.Columns.Add(pCreated);

			CDataGridViewTextBoxColumn sType = new CDataGridViewTextBoxColumn("sType", CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "4BBF2351"), "Tip dok."), typeof(System.String), null);
			sType.Width = 70;
			m_pDataGrid.Columns.Add(sType);

			CDataGridViewTextBoxColumn sPartnerCipher = new CDataGridViewTextBoxColumn("sPartnerCipher", CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "4BBF2355"), "Šifra stranke"), typeof(System.String), null);
			sPartnerCipher.Width = 70;
			m_pDataGrid.Columns.Add(sPartnerCipher);

			CDataGridViewTextBoxColumn sPartnerTitle = new CDataGridViewTextBoxColumn("sPartnerTitle", CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "4BBF2358"), "Stranka"), typeof(System.String), null);
			sPartnerTitle.Width = 160;
			m_pDataGrid.Columns.Add(sPartnerTitle);

			CDataGridViewTextBoxColumn sPartnerId = new CDataGridViewTextBoxColumn("sPartnerId", CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "4BBF235B"), "Davčna št."), typeof(System.String), null);
			sPartnerId.Width = 100;
			m_pDataGrid.Columns.Add(sPartnerId);

			// The five amount columns have m_bSummary set, matching the grid's own m_bSummary
			// above; they are the five values that the printed tape totals.
			CDataGridViewTextBoxColumn iTotalNett = new CDataGridViewTextBoxColumn("iTotalNett", CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "4BBF235D"), "Osnova"), typeof(System.Decimal), "N2");
			iTotalNett.Width = 75;
			iTotalNett.m_bSummary = true;
			m_pDataGrid.Columns.Add(iTotalNett);

			CDataGridViewTextBoxColumn iOutputTaxTotal = new CDataGridViewTextBoxColumn("iOutputTaxTotal", CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "4BBF2360"), "DDV"), typeof(System.Decimal), "N2");
			iOutputTaxTotal.Width = 75;
			iOutputTaxTotal.m_bSummary = true;
			m_pDataGrid.Columns.Add(iOutputTaxTotal);

			CDataGridViewTextBoxColumn iTotal = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "4BBF2363"), "Vrednost"), typeof(System.Decimal), "N2");
			iTotal.Width = 75;
			iTotal.m_bSummary = true;
			m_pDataGrid.Columns.Add(iTotal);

			CDataGridViewTextBoxColumn iDiscountTotal = new CDataGridViewTextBoxColumn("iDiscountTotal", CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "DISCOUNT"), "Popust"), typeof(System.Decimal), "N2");
			iDiscountTotal.Width = 75;
			iDiscountTotal.m_bSummary = true;
			m_pDataGrid.Columns.Add(iDiscountTotal);

			CDataGridViewTextBoxColumn iOriginalTotal = new CDataGridViewTextBoxColumn("iOriginalTotal", CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "4BBF2369"), "Vrednost  popust"), typeof(System.Decimal), "N2");
			iOriginalTotal.Width = 75;
			iOriginalTotal.m_bSummary = true;
			m_pDataGrid.Columns.Add(iOriginalTotal);

			m_pExportType = new CComboBox();
			m_pLayout["pExportType"].Controls.Add(m_pExportType);
			m_pExportType.ValueChanged += new System.EventHandler(this.OnValueChanged);
			// Only this null-valued entry is added here, so OnSubmit reports "no export type
			// chosen" until the selector holds another value.
			m_pExportType.Items.Add(new CComboBoxItem(null, CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "SELECTEXPORTTYPE"), "Izberite tip izvoza")));
			m_pExportType.SelectedIndex = 0;

			m_pExport = new CButton();
			m_pExport.Text = CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "EXPORT"), "Izvoz");
			m_pExport.Submit += new System.EventHandler(this.OnSubmit);
			m_pLayout["pExport"].Controls.Add(m_pExport);
		}
		catch (Exception x)
		{
			// Each catch in this class works the same way: it joins the exception's message and
			// stack trace with the current call stack, logs the text, mails it as a debug report
			// and shows it as an error. It does not rethrow.
			string sMessage = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Called from Dispose(true); the try block holds no statements.
	/// </summary>
	private void ReleaseResources()
	{
		try
		{
		}
		catch (Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Lazily creates the page on first use. The constructor already stores itself in m_pInstance,
	/// so the assignment here stores the same object.
	/// </summary>
	public static CPageControllingTrack Instance
	{
		get
		{
			try
			{
				if (null == m_pInstance)
					m_pInstance = new CPageControllingTrack();
			}
			catch (Exception x)
			{
				string sMessage = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

				CDebug.Debug(sMessage);

				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	public override void InitializePage()
	{
		try
		{
			// The selectors are filled with the flag set, then cleared again. The grid is then
			// emptied without a server call; rows appear only after Refresh.
			m_pCompany.m_bEventsDisabled = true;
			m_pOffice.m_bEventsDisabled = true;
			m_pCashier.m_bEventsDisabled = true;

			InitializeCompanies();
			InitializeOffices();
			InitializeCashiers();

			m_pCompany.m_bEventsDisabled = false;
			m_pOffice.m_bEventsDisabled = false;
			m_pCashier.m_bEventsDisabled = false;

			Print(PrintType.DataGrid, false);
		}
		catch (Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Makes the shared toolbar Print button visible while this page is shown; OnSubmit recognises
	/// that button by reference.
	/// </summary>
	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();

			CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
		}
		catch (Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Called by the print preview with the params array set in Print(PrintType, bool): element 0
	/// is the fetched reply. It returns the HTML that the Printer branch builds, or null if that
	/// fails.
	/// </summary>
	public static StringBuilder PrintCallBack(Object pData)
	{
		try
		{
			object[] pParams = pData as object[];

			CCommunicationDocument pPrintDocument = pParams[0] as CCommunicationDocument;

			StringBuilder pStringBuilder = null;

			// Goes through Instance rather than an object reference, because the callback is
			// static.
			Instance.Print(PrintType.Printer, pPrintDocument, ref pStringBuilder);

			return pStringBuilder;
		}
		catch (Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}

		return null;
	}

	/// <summary>
	/// With bFetchData false an empty document is used, which empties the grid. With true, a
	/// GetDocuments request is built from the current filters and sent, and the reply is passed on.
	/// The Printer type goes through the preview dialog and PrintCallBack; every other type calls
	/// the three-argument Print at once.
	/// </summary>
	public void Print(PrintType pPrintType, bool bFetchData)
	{
		try
		{
			CCommunicationDocument pPrintDocument = null;

			if (false == bFetchData)
				pPrintDocument = new CCommunicationDocument();
			else
			{
				CCommunicationDocument pRequestDataDocument = new CCommunicationDocument();

				// Request shape: Packet/GetDocuments carries the filter attributes, two Type
				// children and a Document template whose child elements Partner and Item list the
				// attributes asked for, each with a null value.
				pRequestDataDocument["Packet"].AppendChild(pRequestDataDocument.CreateElement("GetDocuments"));

				// The selector values go out as they are; a null value is whatever CXml.ObjToXml
				// makes of null.
				pRequestDataDocument["Packet"]["GetDocuments"].SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
				pRequestDataDocument["Packet"]["GetDocuments"].SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
				pRequestDataDocument["Packet"]["GetDocuments"].SetAttribute("iCashier", CXml.ObjToXml(m_pCashier.m_pValue));

				System.Xml.XmlElement pTypeElement = pRequestDataDocument.CreateElement("Type");
				// Document types 1 and 3 are requested, each as its own Type element.
				pTypeElement.SetAttribute("iType", CXml.ObjToXml(1));
				pRequestDataDocument["Packet"]["GetDocuments"].AppendChild(pTypeElement);

				pTypeElement = pRequestDataDocument.CreateElement("Type");
				pTypeElement.SetAttribute("iType", CXml.ObjToXml(3));
				pRequestDataDocument["Packet"]["GetDocuments"].AppendChild(pTypeElement);

				// The dates are widened to whole days whatever time the pickers hold: a from-date
				// of 15.03 14:20 becomes 15.03 00:00:00, and a to-date of 20.03 09:00 becomes
				// 20.03 23:59:59.
				pRequestDataDocument["Packet"]["GetDocuments"].SetAttribute("pFromDate", CXml.ObjToXml(new DateTime(m_pFromDate.Value.Year, m_pFromDate.Value.Month, m_pFromDate.Value.Day, 0, 0, 0)));
				pRequestDataDocument["Packet"]["GetDocuments"].SetAttribute("pToDate", CXml.ObjToXml(new DateTime(m_pToDate.Value.Year, m_pToDate.Value.Month, m_pToDate.Value.Day, 23, 59, 59)));
				// Fixed filters: booked documents with status 3, and bReduce set to true.
				pRequestDataDocument["Packet"]["GetDocuments"].SetAttribute("bBooked", CXml.ObjToXml(true));
				pRequestDataDocument["Packet"]["GetDocuments"].SetAttribute("iStatus", CXml.ObjToXml(3));

				pRequestDataDocument["Packet"]["GetDocuments"].SetAttribute("bReduce", CXml.ObjToXml(true));

				pRequestDataDocument["Packet"]["GetDocuments"].AppendChild(pRequestDataDocument.CreateElement("Document"));

				// The template lists the attributes TapeRows and OnDoubleClick read back, such as
				// iComputer, iSequence, sDocument, pCreated, the partner's sTitle and the item
				// amounts.
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"].SetAttribute("iComputer", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"].SetAttribute("iSequence", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"].SetAttribute("iStatus", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"].SetAttribute("iCashier", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"].SetAttribute("iDocument", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"].SetAttribute("iYear", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"].SetAttribute("iType", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"].SetAttribute("sDocument", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"].SetAttribute("pCreated", CXml.ObjToXml(null));

				pRequestDataDocument["Packet"]["GetDocuments"]["Document"].AppendChild(pRequestDataDocument.CreateElement("Partner"));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"]["Partner"].SetAttribute("iPartner", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"]["Partner"].SetAttribute("iStatus", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"]["Partner"].SetAttribute("sTitle", CXml.ObjToXml(null));

				pRequestDataDocument["Packet"]["GetDocuments"]["Document"].AppendChild(pRequestDataDocument.CreateElement("Item"));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iType", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("bService", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iItem", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iOriginalTotal", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iValue", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iTotalNett", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iTotal", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iAmount", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iOutputTaxPercent", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iOutputTaxTotal", CXml.ObjToXml(null));
				pRequestDataDocument["Packet"]["GetDocuments"]["Document"]["Item"].SetAttribute("iDiscountTotal", CXml.ObjToXml(null));

				// The reply is cast to CCommunicationDocument; if it is some other type,
				// pPrintDocument becomes null and TapeRows returns no rows.
				pPrintDocument = CManager.Send(CManager.m_pSession, pRequestDataDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			}

			if (pPrintType == PrintType.Printer)
			{
				// The reply is wrapped in an object array because the callback receives a single
				// object.
				object[] pParams = { pPrintDocument };
				CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(CPageControllingTrack.PrintCallBack), pParams);
				// The callback and preview defaults are set before ShowDialog, which runs the
				// preview modally.
				CCommon.SetPrintPreviewDefaults();
				CWndPrintPreview.Instance.ShowDialog();
			}
			else
			{
				StringBuilder pStringBuilder = null;

				Print(pPrintType, pPrintDocument, ref pStringBuilder);
			}
		}
		catch (Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public override void OnSubmit(Object sender, EventArgs e)
	{
		try
		{
			// The toolbar Print button is shared, so this page reacts only while it is the
			// selected page of its parent.
			if (null == m_pParent || m_pParent.SelectedPage != this)
				return;

			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
				Print(PrintType.Printer, true);

			if (sender == m_pExport)
			{
				// A null value is the placeholder entry; the user gets an error message and
				// nothing is fetched.
				if (null == m_pExportType.m_pValue)
				{
					CDebug.Show(CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "EXPORTTYPENOTSELECTED"), "Tip izvoza ni izbran."), CDebug.Error);
					return;
				}

				// The selector's value is used directly as the print type; for example, a value of
				// 4 means ExportCSV.
				Print((PrintType)m_pExportType.m_pValue, true);
			}

			if (sender == m_pRefresh)
				Print(PrintType.DataGrid, true);

			// The base handler runs after this page's own handling, whichever button was pressed.
			base.OnSubmit(sender, e);
		}
		catch (Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// A company change refills the offices and an office change refills the cash registers. Any
	/// filter change empties the grid instead of fetching data, so the user presses Refresh for new
	/// rows. Changes to the cash register have no branch here.
	/// </summary>
	public void OnValueChanged(Object sender, EventArgs e)
	{
		try
		{
			if (sender == m_pCompany)
			{
				InitializeOffices();
				Print(PrintType.DataGrid, false);
			}

			if (sender == m_pOffice)
			{
				InitializeCashiers();
				Print(PrintType.DataGrid, false);
			}

			if (sender == m_pFromDate)
			{
				Print(PrintType.DataGrid, false);
			}

			if (sender == m_pToDate)
			{
				Print(PrintType.DataGrid, false);
			}
		}
		catch (Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Empties the grid when the page is removed, so a later visit starts without old rows.
	/// </summary>
	public void OnPageRemoved(Object sender, EventArgs e)
	{
		try
		{
			m_pDataGrid.Rows.Clear();
		}
		catch (Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// On explicit disposal the page's own resources are released first; base.Dispose(true) runs
	/// even if that throws.
	/// </summary>
	protected override void Dispose(bool bDisposing)
	{
		if (true == bDisposing)
		{
			try
			{
				ReleaseResources();
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
			base.Dispose(false);
	}

	/// <summary>
	/// Fills pComboBox with the empty entry (sAll, no filter) and the sElement rows sCommand returns,
	/// limited to the rows whose sAttribute is pValue when sAttribute is given (offices of the chosen
	/// company, cash registers of the chosen office). Without a chosen parent only the empty entry
	/// stays. The earlier choice stays when it is still in the list.
	/// </summary>
	private void FillSelector(CComboBox pComboBox, string sAll, string sCommand, string sElement, string sAttribute, object pValue)
	{
		// The old choice and the caller's flag are saved before the list is rebuilt, and both are
		// put back at the end. A caller that had already set the flag, as InitializePage does,
		// keeps it set.
		object pPrevious = pComboBox.m_pValue;
		bool bEventsDisabled = pComboBox.m_bEventsDisabled;

		pComboBox.m_bEventsDisabled = true;
		pComboBox.Items.Clear();
		pComboBox.Items.Add(new CComboBoxItem(null, sAll));

		// The server is asked when there is no parent filter (companies) or when a parent is
		// chosen. A dependent list with no chosen parent sends no request.
		if (null == sAttribute || null != pValue)
		{
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
			if (null != sAttribute)
				pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));

			// A null reply or one without Packet leaves only the "all" entry.
			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

			if (null != pResponse && null != pResponse["Packet"])
			{
				foreach (XmlNode pNode in pResponse["Packet"].ChildNodes)
				{
					XmlElement pRow = pNode as XmlElement;
					if (null == pRow || pRow.Name != sElement)
						continue;
					// The item value comes from the attribute named "i" plus the element name: for
					// "Office" it reads iOffice. The text comes from sTitle.
					pComboBox.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pRow.GetAttribute("i" + sElement)), CXml.XmlToObj(typeof(string), pRow.GetAttribute("sTitle")) as string));
				}
			}
		}

		// Index 0 selects the "all" entry first, so a choice that is not restored leaves the
		// filter at "all".
		pComboBox.SelectedIndex = 0;
		if (null != pPrevious)
			pComboBox.m_pValue = pPrevious;

		pComboBox.m_bEventsDisabled = bEventsDisabled;
	}

	public void InitializeCompanies()
	{
		try
		{
			FillSelector(m_pCompany, CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "ALLCOMPANIES"), "Vsa podjetja"), "GetCompanies", "Company", null, null);
		}
		catch (Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// The offices of the chosen company; without a company only the empty entry (every office).
	/// </summary>
	public void InitializeOffices()
	{
		try
		{
			FillSelector(m_pOffice, CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "ALLOFFICES"), "Vse poslovalnice"), "GetOffices", "Office", "iCompany", m_pCompany.m_pValue);
		}
		catch (Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// The cash registers of the chosen office; without an office only the empty entry (every one).
	/// </summary>
	public void InitializeCashiers()
	{
		try
		{
			FillSelector(m_pCashier, CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "ALLCASHIERS"), "Vse blagajne"), "GetCashiers", "Cashier", "iOffice", m_pOffice.m_pValue);
		}
		catch (Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Reads a decimal attribute. XmlElement.GetAttribute returns "" for a missing attribute, and
	/// any value that does not convert to decimal counts as 0.
	/// </summary>
	private static decimal Amount(XmlElement pElement, string sAttribute)
	{
		object pValue = CXml.XmlToObj(typeof(decimal), pElement.GetAttribute(sAttribute));

		return pValue is decimal ? (decimal)pValue : 0;
	}

	/// <summary>
	/// The documents of a GetDocuments reply as the tape lists them, oldest first: one object[] a
	/// document in the order of the grid's columns (iComputer, iSequence, iStatus, sDocument,
	/// pCreated, sType, sPartnerCipher, sPartnerTitle, sPartnerId, iTotalNett, iOutputTaxTotal,
	/// iTotal, iDiscountTotal, iOriginalTotal). The amounts are the sums of its Item lines (a line's
	/// value before discount is its iOriginalTotal, else its value and discount); a document without
	/// lines gives its own totals.
	/// </summary>
	private static System.Collections.Generic.List<object[]> TapeRows(CCommunicationDocument pDocument)
	{
		System.Collections.Generic.List<object[]> aRows = new System.Collections.Generic.List<object[]>();

		// A null document or one without Packet gives an empty list; Print then shows an empty
		// grid or tape.
		if (null == pDocument || null == pDocument["Packet"])
			return aRows;

		foreach (XmlNode pNode in pDocument["Packet"].ChildNodes)
		{
			XmlElement pXmlDocument = pNode as XmlElement;
			if (null == pXmlDocument || pXmlDocument.Name != "Document")
				continue;

			decimal iTotalNett = 0, iOutputTaxTotal = 0, iTotal = 0, iDiscountTotal = 0, iOriginalTotal = 0;
			bool bItems = false;
			// Only Item children are summed; the Partner element and any other children are
			// skipped.
			foreach (XmlNode pItemNode in pXmlDocument.ChildNodes)
			{
				XmlElement pItem = pItemNode as XmlElement;
				if (null == pItem || pItem.Name != "Item")
					continue;
				bItems = true;
				iTotalNett += Amount(pItem, "iTotalNett");
				iOutputTaxTotal += Amount(pItem, "iOutputTaxTotal");
				iTotal += Amount(pItem, "iTotal");
				iDiscountTotal += Amount(pItem, "iDiscountTotal");
				// Example: an item with iTotal 122 and iDiscountTotal 10 but no iOriginalTotal
				// adds 132. If the attribute is present, its value is used even when it does not
				// convert and so counts as 0.
				iOriginalTotal += pItem.GetAttribute("iOriginalTotal") != "" ? Amount(pItem, "iOriginalTotal") : Amount(pItem, "iTotal") + Amount(pItem, "iDiscountTotal");
			}
			// Without items the document's own totals are used. For example, iTotalNett 100 and
			// iTotal 122 give a tax of 22, an original total of 122 and a discount of 0.
			if (false == bItems)
			{
				iTotalNett = Amount(pXmlDocument, "iTotalNett");
				iTotal = Amount(pXmlDocument, "iTotal");
				iOutputTaxTotal = iTotal - iTotalNett;
				iOriginalTotal = iTotal;
			}

			XmlElement pPartner = pXmlDocument["Partner"];
			// The type number is turned into a title with CDocument.DocumentTypeTitle; a missing
			// type leaves the cell null.
			object iType = CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iType"));

			aRows.Add(new object[] {
				CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iComputer")),
				CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iSequence")),
				CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iStatus")),
				CXml.XmlToObj(typeof(string), pXmlDocument.GetAttribute("sDocument")),
				CXml.XmlToObj(typeof(DateTime), pXmlDocument.GetAttribute("pCreated")),
				null == iType ? null : CDocument.DocumentTypeTitle((int)iType),
				null == pPartner ? null : CXml.XmlToObj(typeof(string), pPartner.GetAttribute("sCipher")),
				null == pPartner ? null : CXml.XmlToObj(typeof(string), pPartner.GetAttribute("sTitle")),
				null == pPartner ? null : CXml.XmlToObj(typeof(string), pPartner.GetAttribute("sId")),
				iTotalNett, iOutputTaxTotal, iTotal, iDiscountTotal, iOriginalTotal });
		}

		// Sorts oldest first, breaking ties with an ordinal comparison of the document number.
		// Rows without a creation date count as DateTime.MinValue, so they come first.
		aRows.Sort(delegate(object[] pA, object[] pB)
		{
			DateTime pCreatedA = pA[4] is DateTime ? (DateTime)pA[4] : DateTime.MinValue;
			DateTime pCreatedB = pB[4] is DateTime ? (DateTime)pB[4] : DateTime.MinValue;
			int iCompare = pCreatedA.CompareTo(pCreatedB);
			return 0 != iCompare ? iCompare : string.Compare(pA[3] as string, pB[3] as string, StringComparison.Ordinal);
		});

		return aRows;
	}

	/// <summary>
	/// Shows the documents of pPrintDocument (a GetDocuments reply; an empty document empties the
	/// tape): in the grid, as the tape's HTML for the print preview (pStringBuilder: the chosen
	/// company, office, cash register and period, a line a document and the totals), or exported to
	/// a file the user chooses, the grid's visible columns separated by ';'.
	/// </summary>
	public void Print(PrintType pPrintType, CCommunicationDocument pPrintDocument, ref StringBuilder pStringBuilder)
	{
		try
		{
			System.Collections.Generic.List<object[]> aRows = TapeRows(pPrintDocument);
			// Same order as the object arrays from TapeRows and as the grid's column names, so
			// index i of a row fills column aColumns[i]. Indexes 0 to 2 are the hidden keys, 3 to
			// 8 the texts and 9 to 13 the decimal amounts.
			string[] aColumns = { "iComputer", "iSequence", "iStatus", "sDocument", "pCreated", "sType", "sPartnerCipher", "sPartnerTitle", "sPartnerId", "iTotalNett", "iOutputTaxTotal", "iTotal", "iDiscountTotal", "iOriginalTotal" };

			// Only DataGrid, Printer and ExportCSV have a branch here; any other type leaves
			// without output.
			if (pPrintType == PrintType.DataGrid)
			{
				// The grid is emptied first, so an empty reply also clears rows already shown.
				m_pDataGrid.Rows.Clear();
				foreach (object[] aRow in aRows)
				{
					DataGridViewRow pRow = m_pDataGrid.Rows[m_pDataGrid.Rows.Add()];
					for (int i = 0; i < aColumns.Length; i++)
						pRow.Cells[aColumns[i]].Value = aRow[i];
				}
				return;
			}

			if (pPrintType == PrintType.Printer)
			{
				// One running total for each of the five amount columns: aTotals[0] sums index 9
				// and aTotals[4] sums index 13.
				decimal[] aTotals = new decimal[5];

				pStringBuilder = new StringBuilder();
				pStringBuilder.Append("<h1>" + CXml.Escape(CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "4F55F299"), "Kontrolni trak")) + "</h1>");
				// The header repeats the selectors' display texts and the picker dates, not the
				// day-widened times sent to the server.
				pStringBuilder.Append("<p>" +
					CXml.Escape(CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "COMPANY"), "Podjetje")) + ": " + CXml.Escape(m_pCompany.Text) + "<br/>" +
					CXml.Escape(CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "OFFICE"), "Poslovalnica")) + ": " + CXml.Escape(m_pOffice.Text) + "<br/>" +
					CXml.Escape(CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "CASHIER"), "Blagajna")) + ": " + CXml.Escape(m_pCashier.Text) + "<br/>" +
					CXml.Escape(m_pFromDate.Value.ToString("dd.MM.yyyy") + " - " + m_pToDate.Value.ToString("dd.MM.yyyy")) + "</p>");

				pStringBuilder.Append("<table width=\"100%\"><tr>");
				// Headers start at index 3, so the hidden key columns are left out: 11 header
				// cells.
				for (int i = 3; i < aColumns.Length; i++)
					pStringBuilder.Append("<th>" + CXml.Escape(m_pDataGrid.Columns[aColumns[i]].HeaderText) + "</th>");
				pStringBuilder.Append("</tr>");

				foreach (object[] aRow in aRows)
				{
					pStringBuilder.Append("<tr>");
					pStringBuilder.Append("<td>" + CXml.Escape(aRow[3] as string ?? "") + "</td>");
					pStringBuilder.Append("<td>" + (aRow[4] is DateTime ? ((DateTime)aRow[4]).ToString("dd.MM.yyyy") : "") + "</td>");
					for (int i = 5; i <= 8; i++)
						pStringBuilder.Append("<td>" + CXml.Escape(aRow[i] as string ?? "") + "</td>");
					// Amounts are right-aligned in N2 format, which includes group separators. The
					// cast to decimal holds because TapeRows always stores decimals at indexes 9
					// to 13.
					for (int i = 9; i < aColumns.Length; i++)
					{
						aTotals[i - 9] += (decimal)aRow[i];
						pStringBuilder.Append("<td align=\"right\">" + ((decimal)aRow[i]).ToString("N2") + "</td>");
					}
					pStringBuilder.Append("</tr>");
				}

				// The label spans the six text columns (indexes 3 to 8), so the five totals line
				// up under the amount headers: 6 + 5 = 11 cells.
				pStringBuilder.Append("<tr><td colspan=\"6\"><b>" + CXml.Escape(CTranslator.Translate(CObject.GuidFromString("PageControllingTrack" + "_" + "TOTAL"), "Skupaj")) + "</b></td>");
				foreach (decimal iTotal in aTotals)
					pStringBuilder.Append("<td align=\"right\"><b>" + iTotal.ToString("N2") + "</b></td>");
				pStringBuilder.Append("</tr></table>");
				return;
			}

			if (pPrintType == PrintType.ExportCSV)
			{
				SaveFileDialog pDialog = new SaveFileDialog();
				pDialog.FileName = "controllingtrack";
				pDialog.DefaultExt = "csv";
				pDialog.Filter = "CSV (*.csv)|*.csv";
				// A cancelled dialog writes nothing.
				if (pDialog.ShowDialog() != DialogResult.OK)
					return;

				StringBuilder pOutput = new StringBuilder();
				System.Collections.Generic.List<string> aCells = new System.Collections.Generic.List<string>();
				// The header row uses the same 11 visible column headers as the printed tape,
				// joined with ';'.
				for (int i = 3; i < aColumns.Length; i++)
					aCells.Add(m_pDataGrid.Columns[aColumns[i]].HeaderText);
				pOutput.AppendLine(string.Join(";", aCells.ToArray()));
				foreach (object[] aRow in aRows)
				{
					aCells.Clear();
					aCells.Add(aRow[3] as string ?? "");
					aCells.Add(aRow[4] is DateTime ? ((DateTime)aRow[4]).ToString("dd.MM.yyyy") : "");
					for (int i = 5; i <= 8; i++)
						aCells.Add((aRow[i] as string ?? "").Replace(";", ","));
					for (int i = 9; i < aColumns.Length; i++)
						aCells.Add(((decimal)aRow[i]).ToString("0.00"));
					pOutput.AppendLine(string.Join(";", aCells.ToArray()));
				}
				// Encoding.UTF8 writes a byte-order mark before the text; an existing file of that
				// name is overwritten.
				System.IO.File.WriteAllText(pDialog.FileName, pOutput.ToString(), Encoding.UTF8);
			}
		}
		catch (Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// A double click on a document of the tape prints it (CDocument.PrintDocument).
	/// </summary>
	public void OnDoubleClick(Object sender, EventArgs e)
	{
		// Works only for the grid's current row, and only when both hidden key cells hold ints.
		// Rows without keys are ignored.
		try
		{
			if (sender != m_pDataGrid || null == m_pDataGrid.CurrentRow)
				return;

			object iComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
			object iSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
			if (iComputer is int && iSequence is int)
				CDocument.PrintDocument((int)iComputer, (int)iSequence, null);
		}
		catch (Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
}
