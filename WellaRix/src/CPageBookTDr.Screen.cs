/*
 * Builds and runs a single-instance page that lists documents in a grid. The grid is filtered by
 * company, office, storage and a date range, shows value totals, and can be exported as TXT or
 * CSV. The constructor registers itself as the shared instance, lays out the filter controls and
 * grid from a markup string, and wires each input control to OnValueChanged or OnSubmit.
 * InitializePage fills the three combo boxes with their events suppressed, makes the nett columns
 * visible and draws the grid. Filter changes replace m_pRDocuments and redraw without fetching,
 * while the Refresh and toolbar Print buttons call Print with bFetchData set.
 */
using System;
using System.Collections;
using System.Text;

internal partial class CPageBookTDr : CPage
{
	/// <summary>
	/// Shared instance of the page. The constructor sets it as its first real step, and the
	/// Instance getter creates it on demand.
	/// </summary>
	public static CPageBookTDr m_pInstance;

	public CPanel m_pLayout;

	public CDataGridView m_pDataGrid;

	public CComboBox m_pCompany;

	public CComboBox m_pOffice;

	public CComboBox m_pStorage;

	public CDateTimePicker m_pFromDate;

	public CDateTimePicker m_pToDate;

	public CButton m_pRefresh;

	public CComboBox m_pExportType;

	public CButton m_pExport;

	public bool m_bManual;

	/// <summary>
	/// Replaced with a new CCommunicationDocument whenever a filter combo or date changes and when
	/// the page is removed, so those paths always start Print from a new object.
	/// </summary>
	public CCommunicationDocument m_pRDocuments;

	/// <summary>
	/// A second construction while m_pInstance is already set returns at once without building any
	/// controls. Because flag is set first, the finally block does not dispose that object.
	/// </summary>
	public CPageBookTDr()
	{
		bool flag = false;
		try
		{
			if (CPageBookTDr.m_pInstance != null)
			{
				flag = true;
				return;
			}
			// Registered before any control is built. If building fails partway, the catch below
			// reports it and m_pInstance still refers to this object with whatever controls were
			// made up to that point.
			CPageBookTDr.m_pInstance = this;
			System.Drawing.Color white = System.Drawing.Color.White;
			this.BackColor = white;
			// The page title comes from CTranslator by key, with the literal passed as the second
			// argument.
			this.Text = CTranslator.Translate(new StringBuilder().Append("PageBookTDr").Append("_").Append("4BBF1CC7").ToString(), "Knjiga TDr");
			// CWndManager's KeyDown is shared by the whole window, so OnKeyDown is called for keys
			// pressed on any page and must check for itself whether this page is selected.
			CWndManager.Instance.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			// PageRemoved lets the page drop its data when it is taken out of its parent while the
			// shared instance lives on.
			this.PageRemoved += new System.EventHandler(this.OnPageRemoved);

			this.m_pRDocuments = new CCommunicationDocument();

			this.m_pLayout = new CPanel();

			string translateId = new StringBuilder().Append("PageBookTDr_COMPANY").ToString();
			string translated_text = CTranslator.Translate(translateId, "Podjetje");
			// Each label is escaped with CXml.Escape because it is spliced into the layout markup
			// below; a translation containing markup characters would otherwise break the table.
			string escaped = CXml.Escape(translated_text);

			translateId = new StringBuilder().Append("PageBookTDr_OFFICE").ToString();
			translated_text = CTranslator.Translate(translateId, "Poslovalnica");
			string escaped2 = CXml.Escape(translated_text);

			translateId = new StringBuilder().Append("PageBookTDr_STORAGE").ToString();
			translated_text = CTranslator.Translate(translateId, "Skladišče");
			string escaped3 = CXml.Escape(translated_text);

			translateId = new StringBuilder().Append("PageBookTDr_DATEFROM").ToString();
			translated_text = CTranslator.Translate(translateId, "Datum od");
			string escaped4 = CXml.Escape(translated_text);

			translateId = new StringBuilder().Append("PageBookTDr_DATETO").ToString();
			translated_text = CTranslator.Translate(translateId, "Datum do");
			string escaped5 = CXml.Escape(translated_text);

			translateId = new StringBuilder().Append("PageBookTDr_EXPORTDATA").ToString();
			translated_text = CTranslator.Translate(translateId, "Izvoz podatkov");
			string escaped6 = CXml.Escape(translated_text);

			// The markup makes a two-column table. The 240px left column stacks five 22px
			// label/control rows, a 20px Refresh row and a 20px export row, and the remaining
			// width holds the grid. Each id attribute names a cell that is later reached through
			// m_pLayout["id"] to add the matching control.
			this.m_pLayout.Initialize(new StringBuilder().Append("<table>").Append("<tr height=\"*\">").Append("<td width=\"240px\">").Append("<table>").Append("<tr height=\"*\">").Append("<td width=\"*\">").Append("<table>").Append("<tr height=\"22px\">").Append("<td width=\"*\">").Append(escaped).Append("</td>").Append("<td width=\"140px\" id=\"pCompany\">").Append("</td>").Append("</tr>").Append("<tr height=\"22px\">").Append("<td width=\"*\">").Append(escaped2).Append("</td>").Append("<td width=\"140px\" id=\"pOffice\">").Append("</td>").Append("</tr>").Append("<tr height=\"22px\">").Append("<td width=\"*\">").Append(escaped3).Append("</td>").Append("<td width=\"140px\" id=\"pStorage\">").Append("</td>").Append("</tr>").Append("<tr height=\"22px\">").Append("<td width=\"*\">").Append(escaped4).Append("</td>").Append("<td width=\"140px\" id=\"pFromDate\">").Append("</td>").Append("</tr>").Append("<tr height=\"22px\">").Append("<td width=\"*\">").Append(escaped5).Append("</td>").Append("<td width=\"140px\" id=\"pToDate\">").Append("</td>").Append("</tr>").Append("<tr height=\"20px\">").Append("<td width=\"75px\" id=\"pRefresh\">").Append("</td>").Append("</tr>").Append("</table>").Append("</td>")
							.Append("</tr>").Append("<tr height=\"20px\">")
							.Append("<td width=\"90px\">").Append(escaped6).Append("</td>")
							.Append("<td width=\"80px\" id=\"pExportType\">").Append("</td>")
							.Append("<td width=\"50px\" id=\"pExport\">").Append("</td>")
							.Append("</tr>")
							.Append("</table>")
							.Append("</td>")
							.Append("<td width=\"*\" id=\"pDataGrid\">")
							.Append("</td>")
							.Append("</tr>")
							.Append("</table>").ToString());
			// The layout panel is added before any child control, because the following lines
			// reach its cells through the indexer to insert the combos, pickers, buttons and grid.
			this.Controls.Add(this.m_pLayout);

			this.m_pCompany = new CComboBox();
			this.m_pLayout["pCompany"].Controls.Add(this.m_pCompany);
			// Company, office and storage share OnValueChanged, which tells them apart by
			// comparing the sender reference.
			this.m_pCompany.ValueChanged += new System.EventHandler(this.OnValueChanged);

			this.m_pOffice = new CComboBox();
			this.m_pLayout["pOffice"].Controls.Add(this.m_pOffice);
			this.m_pOffice.ValueChanged += new System.EventHandler(this.OnValueChanged);

			this.m_pStorage = new CComboBox();
			this.m_pLayout["pStorage"].Controls.Add(this.m_pStorage);
			this.m_pStorage.ValueChanged += new System.EventHandler(this.OnValueChanged);

			this.m_pFromDate = new CDateTimePicker();
			this.m_pLayout["pFromDate"].Controls.Add(this.m_pFromDate);
			DateTime now =  DateTime.Now;
			DateTime now2 =  DateTime.Now;
			// The start date is midnight on the first day of the current month.
			this.m_pFromDate.Value =  new  DateTime(now2.Year, now.Month, 1, 0, 0, 0);
			this.m_pFromDate.ValueChanged += new System.EventHandler(this.OnValueChanged);

			this.m_pToDate = new CDateTimePicker();
			this.m_pLayout["pToDate"].Controls.Add(this.m_pToDate);
			DateTime now3 =  DateTime.Now;
			DateTime now4 =  DateTime.Now;
			DateTime now5 =  DateTime.Now;
			DateTime now6 =  DateTime.Now;
			// DaysInMonth gives the last day of the month and accounts for leap years. In a 30-day
			// month the default range runs from the 1st 00:00:00 to the 30th 23:59:59, and in
			// February of a leap year it ends on the 29th.
			this.m_pToDate.Value =  new  DateTime(now6.Year, now5.Month,  DateTime.DaysInMonth(now4.Year, now3.Month), 23, 59, 59);
			this.m_pToDate.ValueChanged += new System.EventHandler(this.OnValueChanged);

			this.m_pExportType = new CComboBox();
			this.m_pLayout["pExportType"].Controls.Add(this.m_pExportType);
			// The first item carries a null value as a placeholder. OnSubmit refuses to export
			// while it is selected, so the user must pick TXT or CSV explicitly.
			this.m_pExportType.Items.Add(new CComboBoxItem( null, CTranslator.Translate(new StringBuilder().Append("PageBookTDr").Append("_").Append("SELECTEXPORTTYPE").ToString(), "Izberite tip izvoza")));
			// Item values are PrintType members, so OnSubmit can cast the selected m_pValue
			// straight back to PrintType and pass it to Print.
			this.m_pExportType.Items.Add(new CComboBoxItem(CPageBookTDr.PrintType.ExportTXT, "TXT"));
			this.m_pExportType.Items.Add(new CComboBoxItem(CPageBookTDr.PrintType.ExportCSV, "CSV"));
			// Index 0 is the null placeholder, so a fresh page has no export type chosen.
			this.m_pExportType.SelectedIndex = 0;
			// OnValueChanged has no branch for this combo, so picking a type only stores it;
			// nothing runs until Export is pressed.
			this.m_pExportType.ValueChanged += new System.EventHandler(this.OnValueChanged);

			this.m_pExport = new CButton();
			this.m_pExport.Text = CTranslator.Translate(new StringBuilder().Append("PageBookTDr").Append("_").Append("EXPORT").ToString(), "Izvoz");
			// Export, Refresh and the toolbar Print button all reach OnSubmit, which decides what
			// to do by the sender's reference.
			this.m_pExport.Submit += new System.EventHandler(this.OnSubmit);
			this.m_pLayout["pExport"].Controls.Add(this.m_pExport);

			this.m_pDataGrid = new CDataGridView();
			this.m_pDataGrid.AllowUserToAddRows = false;
			this.m_pDataGrid.AllowUserToDeleteRows = false;
			this.m_pDataGrid.AllowUserToResizeRows = false;
			// The grid is read-only with no user row adding, deleting or resizing. Rows size to
			// all their cells so the multi-line description column can grow, and several rows can
			// be selected at once.
			this.m_pDataGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
			this.m_pDataGrid.ReadOnly = true;
			this.m_pDataGrid.MultiSelect = true;
			this.m_pDataGrid.DoubleClick += new System.EventHandler(this.OnDoubleClick);
			// Turns on the grid's summary handling. Only columns with their own m_bSummary set
			// take part: the input, original and discount value columns, not the two stock
			// columns.
			this.m_pDataGrid.m_bSummary = true;
			this.m_pLayout["pDataGrid"].Controls.Add(this.m_pDataGrid);

			// The five int columns iComputer, iSequence, iDocument, iStatus and iOffice are
			// hidden. They hold per-row values the grid keeps but does not display.
			CDataGridViewTextBoxColumn pComputerColumn = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
			pComputerColumn.Visible = false;
			this.m_pDataGrid.Columns.Add(pComputerColumn);

			CDataGridViewTextBoxColumn pSequenceColumn = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
			pSequenceColumn.Visible = false;
			this.m_pDataGrid.Columns.Add(pSequenceColumn);

			// | iDocument | int | 0 | iDocument
			CDataGridViewTextBoxColumn pDocumentIdColumn = new CDataGridViewTextBoxColumn("iDocument", "iDocument", typeof(int), null);
			pDocumentIdColumn.Visible = false;
			this.m_pDataGrid.Columns.Add(pDocumentIdColumn);

			// | iStatus | int | 0 | iStatus
			CDataGridViewTextBoxColumn pStatusColumn = new CDataGridViewTextBoxColumn("iStatus", "iStatus", typeof(int), null);
			pStatusColumn.Visible = false;
			this.m_pDataGrid.Columns.Add(pStatusColumn);

			// | iOffice | int | 0 | iOffice
			CDataGridViewTextBoxColumn pOfficeColumn = new CDataGridViewTextBoxColumn("iOffice", "iOffice", typeof(int), null);
			pOfficeColumn.Visible = false;
			this.m_pDataGrid.Columns.Add(pOfficeColumn);

			// | sDocument | string | 110 | PageBookTDr_DOCUMENT | Dokument
			string translateId2 = new StringBuilder().Append("PageBookTDr_DOCUMENT").ToString();
			string translated_text2 = CTranslator.Translate(translateId2, "Dokument");
			CDataGridViewTextBoxColumn pDocumentColumn = new CDataGridViewTextBoxColumn("sDocument", translated_text2, typeof(string), null);
			pDocumentColumn.m_bMarked = true;
			pDocumentColumn.Width = 110;
			this.m_pDataGrid.Columns.Add(pDocumentColumn);

			// | pCreated | date | 70 | PageBookTDr_DATE | Datum
			string translateId3 = new StringBuilder().Append("PageBookTDr_DATE").ToString();
			string translated_text3 = CTranslator.Translate(translateId3, "Datum");
			// Created dates are displayed as day.month.year using the dd.MM.yyyy format string.
			CDataGridViewTextBoxColumn pCreatedColumn = new CDataGridViewTextBoxColumn("pCreated", translated_text3, typeof(DateTime), "dd.MM.yyyy");
			pCreatedColumn.Width = 70;
			this.m_pDataGrid.Columns.Add(pCreatedColumn);

			// | iType | int | 70 | PageBookTDr_4BBF237A | Tip dok.
			string translateId4 = new StringBuilder().Append("PageBookTDr_4BBF237A").ToString();
			string translated_text4 = CTranslator.Translate(translateId4, "Tip dok.");
			CDataGridViewTextBoxColumn pTypeColumn = new CDataGridViewTextBoxColumn("iType", translated_text4, typeof(int), null);
			pTypeColumn.Width = 70;
			pTypeColumn.m_bSortable = true;
			this.m_pDataGrid.Columns.Add(pTypeColumn);
			// m_pTranslates maps the integer stored in iType to the text displayed for that type.
			// The keys are the type codes themselves and are not contiguous, for example 1, 2, 22,
			// 3 and 31.
			pTypeColumn.m_pTranslates = new Hashtable();
			Hashtable pTranslates = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA39A | Račun
			string translateId5 = new StringBuilder().Append("PageBookTDr_524EA39A").ToString();
			string translated_text5 = CTranslator.Translate(translateId5, "Račun");
			pTranslates[1] = translated_text5;
			// pTranslates2 through pTranslates22 all re-read the same m_pTranslates field, so
			// every assignment below lands in this one Hashtable.
			Hashtable pTranslates2 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA39C | Prevzem
			string translateId6 = new StringBuilder().Append("PageBookTDr_524EA39C").ToString();
			string translated_text6 = CTranslator.Translate(translateId6, "Prevzem");
			pTranslates2[2] = translated_text6;
			Hashtable pTranslates3 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3A0 | Odkup blaga
			string translateId7 = new StringBuilder().Append("PageBookTDr_524EA3A0").ToString();
			string translated_text7 = CTranslator.Translate(translateId7, "Odkup blaga");
			// Each entry is keyed by an integer code, so a repeated key would overwrite the
			// earlier text rather than add a second entry.
			pTranslates3[22] = translated_text7;
			Hashtable pTranslates4 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3A2 | Dobavnica
			string translateId8 = new StringBuilder().Append("PageBookTDr_524EA3A2").ToString();
			string translated_text8 = CTranslator.Translate(translateId8, "Dobavnica");
			pTranslates4[3] = translated_text8;
			Hashtable pTranslates5 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3A4 | Dobavnica na recepcijo
			string translateId9 = new StringBuilder().Append("PageBookTDr_524EA3A4").ToString();
			string translated_text9 = CTranslator.Translate(translateId9, "Dobavnica na recepcijo");
			pTranslates5[31] = translated_text9;
			Hashtable pTranslates6 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3A6 | Zaključek
			string translateId10 = new StringBuilder().Append("PageBookTDr_524EA3A6").ToString();
			string translated_text10 = CTranslator.Translate(translateId10, "Zaključek");
			pTranslates6[7] = translated_text10;
			Hashtable pTranslates7 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3A9 | Spr. cen
			string translateId11 = new StringBuilder().Append("PageBookTDr_524EA3A9").ToString();
			string translated_text11 = CTranslator.Translate(translateId11, "Spr. cen");
			pTranslates7[8] = translated_text11;
			Hashtable pTranslates8 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3AB | Spr. DDV
			string translateId12 = new StringBuilder().Append("PageBookTDr_524EA3AB").ToString();
			string translated_text12 = CTranslator.Translate(translateId12, "Spr. DDV");
			pTranslates8[36] = translated_text12;
			Hashtable pTranslates9 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3AD | Nivelacija
			string translateId13 = new StringBuilder().Append("PageBookTDr_524EA3AD").ToString();
			string translated_text13 = CTranslator.Translate(translateId13, "Nivelacija");
			pTranslates9[9] = translated_text13;
			Hashtable pTranslates10 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3AE | Premik
			string translateId14 = new StringBuilder().Append("PageBookTDr_524EA3AE").ToString();
			string translated_text14 = CTranslator.Translate(translateId14, "Premik");
			pTranslates10[10] = translated_text14;
			Hashtable pTranslates11 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3B0 | Proizvod
			string translateId15 = new StringBuilder().Append("PageBookTDr_524EA3B0").ToString();
			string translated_text15 = CTranslator.Translate(translateId15, "Proizvod");
			pTranslates11[12] = translated_text15;
			Hashtable pTranslates12 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3B3 | Poraba proiz.
			string translateId16 = new StringBuilder().Append("PageBookTDr_524EA3B3").ToString();
			string translated_text16 = CTranslator.Translate(translateId16, "Poraba proiz.");
			pTranslates12[11] = translated_text16;
			Hashtable pTranslates13 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3B7 | Zamenjava (dodan artikel)
			string translateId17 = new StringBuilder().Append("PageBookTDr_524EA3B7").ToString();
			string translated_text17 = CTranslator.Translate(translateId17, "Zamenjava (dodan artikel)");
			pTranslates13[29] = translated_text17;
			Hashtable pTranslates14 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3B9 | Zamenjava (odvzet artikel)
			string translateId18 = new StringBuilder().Append("PageBookTDr_524EA3B9").ToString();
			string translated_text18 = CTranslator.Translate(translateId18, "Zamenjava (odvzet artikel)");
			pTranslates14[28] = translated_text18;
			Hashtable pTranslates15 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3BB | Fakt. dob.
			string translateId19 = new StringBuilder().Append("PageBookTDr_524EA3BB").ToString();
			string translated_text19 = CTranslator.Translate(translateId19, "Fakt. dob.");
			pTranslates15[13] = translated_text19;
			Hashtable pTranslates16 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3BD | Inventura
			string translateId20 = new StringBuilder().Append("PageBookTDr_524EA3BD").ToString();
			string translated_text20 = CTranslator.Translate(translateId20, "Inventura");
			pTranslates16[14] = translated_text20;
			Hashtable pTranslates17 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3BF | Odpis
			string translateId21 = new StringBuilder().Append("PageBookTDr_524EA3BF").ToString();
			string translated_text21 = CTranslator.Translate(translateId21, "Odpis");
			pTranslates17[15] = translated_text21;
			Hashtable pTranslates18 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3C1 | Lastna poraba
			string translateId22 = new StringBuilder().Append("PageBookTDr_524EA3C1").ToString();
			string translated_text22 = CTranslator.Translate(translateId22, "Lastna poraba");
			pTranslates18[20] = translated_text22;
			Hashtable pTranslates19 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3C3 | Poraba materiala
			string translateId23 = new StringBuilder().Append("PageBookTDr_524EA3C3").ToString();
			string translated_text23 = CTranslator.Translate(translateId23, "Poraba materiala");
			pTranslates19[35] = translated_text23;
			Hashtable pTranslates20 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3C5 | Vračilo dobav.
			string translateId24 = new StringBuilder().Append("PageBookTDr_524EA3C5").ToString();
			string translated_text24 = CTranslator.Translate(translateId24, "Vračilo dobav.");
			pTranslates20[21] = translated_text24;
			Hashtable pTranslates21 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3C7 | Ročni vnos
			string translateId25 = new StringBuilder().Append("PageBookTDr_524EA3C7").ToString();
			string translated_text25 = CTranslator.Translate(translateId25, "Ročni vnos");
			pTranslates21[17] = translated_text25;
			Hashtable pTranslates22 = pTypeColumn.m_pTranslates;

			// | PageBookTDr_524EA3C9 | Komisijska dobavnica
			string translateId26 = new StringBuilder().Append("PageBookTDr_524EA3C9").ToString();
			string translated_text26 = CTranslator.Translate(translateId26, "Komisijska dobavnica");
			pTranslates22[19] = translated_text26;

			// | sDescription | string | 300 | PageBookTDr_4BBF237D | Vsebina
			string translateId27 = new StringBuilder().Append("PageBookTDr_4BBF237D").ToString();
			string translated_text27 = CTranslator.Translate(translateId27, "Vsebina");
			CDataGridViewTextBoxColumn pDescriptionColumn = new CDataGridViewTextBoxColumn("sDescription", translated_text27, typeof(string), null);
			pDescriptionColumn.Width = 300;
			// The description column is multi-line, which together with AutoSizeRowsMode.AllCells
			// lets long descriptions wrap into taller rows.
			pDescriptionColumn.m_bMultiLine = true;
			this.m_pDataGrid.Columns.Add(pDescriptionColumn);

			// | iIInputTotalNett | decimal | 75 | PageBookTDr_4BBF2381 | Nab. vred. nabave
			string translateId28 = new StringBuilder().Append("PageBookTDr_4BBF2381").ToString();
			string translated_text28 = CTranslator.Translate(translateId28, "Nab. vred. nabave");
			// All value columns are decimal with the N2 format, giving two decimal places with
			// group separators.
			CDataGridViewTextBoxColumn pInputNettColumn = new CDataGridViewTextBoxColumn("iIInputTotalNett", translated_text28, typeof(decimal), "N2");
			pInputNettColumn.Width = 75;
			pInputNettColumn.m_bSummary = true;
			this.m_pDataGrid.Columns.Add(pInputNettColumn);

			// | iIOriginalTotalNett | decimal | 75 | PageBookTDr_4BBF2385 | Nab. vred. prodaje
			string translateId29 = new StringBuilder().Append("PageBookTDr_4BBF2385").ToString();
			string translated_text29 = CTranslator.Translate(translateId29, "Nab. vred. prodaje");
			CDataGridViewTextBoxColumn pOriginalNettColumn = new CDataGridViewTextBoxColumn("iIOriginalTotalNett", translated_text29, typeof(decimal), "N2");
			pOriginalNettColumn.Width = 75;
			pOriginalNettColumn.m_bSummary = true;
			this.m_pDataGrid.Columns.Add(pOriginalNettColumn);

			// | iIStockTotalNett | decimal | 75 | PageBookTDr_4BBF2389 | Nab. vred. zaloge
			string translateId30 = new StringBuilder().Append("PageBookTDr_4BBF2389").ToString();
			string translated_text30 = CTranslator.Translate(translateId30, "Nab. vred. zaloge");
			// This nett stock column and iStockTotal below are the only value columns without
			// m_bSummary.
			CDataGridViewTextBoxColumn pStockNettColumn = new CDataGridViewTextBoxColumn("iIStockTotalNett", translated_text30, typeof(decimal), "N2");
			pStockNettColumn.Width = 75;
			this.m_pDataGrid.Columns.Add(pStockNettColumn);

			// | iInputTotal | decimal | 75 | PageBookTDr_4BBF238E | Prod. vred. nabave
			string translateId31 = new StringBuilder().Append("PageBookTDr_4BBF238E").ToString();
			string translated_text31 = CTranslator.Translate(translateId31, "Prod. vred. nabave");
			CDataGridViewTextBoxColumn pInputColumn = new CDataGridViewTextBoxColumn("iInputTotal", translated_text31, typeof(decimal), "N2");
			pInputColumn.Width = 75;
			pInputColumn.m_bSummary = true;
			this.m_pDataGrid.Columns.Add(pInputColumn);

			// | iTotal | decimal | 75 | PageBookTDr_4BBF2392 | Prod. vred. prodaje
			string translateId32 = new StringBuilder().Append("PageBookTDr_4BBF2392").ToString();
			string translated_text32 = CTranslator.Translate(translateId32, "Prod. vred. prodaje");
			CDataGridViewTextBoxColumn pTotalColumn = new CDataGridViewTextBoxColumn("iTotal", translated_text32, typeof(decimal), "N2");
			pTotalColumn.Width = 75;
			pTotalColumn.m_bSummary = true;
			this.m_pDataGrid.Columns.Add(pTotalColumn);

			// | iDiscountTotal | decimal | 75 | PageBookTDr_543E8D91 | Prod. vred. popusta
			string translateId33 = new StringBuilder().Append("PageBookTDr_543E8D91").ToString();
			string translated_text33 = CTranslator.Translate(translateId33, "Prod. vred. popusta");
			CDataGridViewTextBoxColumn pDiscountColumn = new CDataGridViewTextBoxColumn("iDiscountTotal", translated_text33, typeof(decimal), "N2");
			pDiscountColumn.Width = 75;
			pDiscountColumn.m_bSummary = true;
			this.m_pDataGrid.Columns.Add(pDiscountColumn);

			// | iOriginalTotal | decimal | 75 | PageBookTDr_4BBF2398 | Prod. vred. prodaje + popust
			string translateId34 = new StringBuilder().Append("PageBookTDr_4BBF2398").ToString();
			string translated_text34 = CTranslator.Translate(translateId34, "Prod. vred. prodaje + popust");
			CDataGridViewTextBoxColumn pOriginalColumn = new CDataGridViewTextBoxColumn("iOriginalTotal", translated_text34, typeof(decimal), "N2");
			pOriginalColumn.Width = 75;
			pOriginalColumn.m_bSummary = true;
			this.m_pDataGrid.Columns.Add(pOriginalColumn);

			// | iStockTotal | decimal | 75 | PageBookTDr_4BBF239C | Prod. vred. zaloge
			string translateId35 = new StringBuilder().Append("PageBookTDr_4BBF239C").ToString();
			string translated_text35 = CTranslator.Translate(translateId35, "Prod. vred. zaloge");
			CDataGridViewTextBoxColumn pStockColumn = new CDataGridViewTextBoxColumn("iStockTotal", translated_text35, typeof(decimal), "N2");
			pStockColumn.Width = 75;
			this.m_pDataGrid.Columns.Add(pStockColumn);

			this.m_pRefresh = new CButton();
			this.m_pRefresh.Text = CTranslator.Translate(new StringBuilder().Append("PageBookTDr").Append("_").Append("REFRESH").ToString(), "Osveži");
			// Refresh is the only on-page button that redraws with bFetchData true; filter changes
			// redraw with false.
			this.m_pRefresh.Submit += new System.EventHandler(this.OnSubmit);
			this.m_pLayout["pRefresh"].Controls.Add(this.m_pRefresh);

			CPanel pShortcutsPanel = new CPanel();
			// A one-cell table with a gray background; the pShortcuts cell later receives the flow
			// panel.
			pShortcutsPanel.Initialize("<table bgcolor=\"#808080\">" + "<tr height=\"*\">" + "<td width=\"*\" id=\"pShortcuts\">" + "</td>" + "</tr>" + "</table>");
			// Stored in m_pShortcutsContainer so the page keeps a reference to the shortcut area.
			this.m_pShortcutsContainer = pShortcutsPanel;

			System.Windows.Forms.FlowLayoutPanel pShortcuts = new System.Windows.Forms.FlowLayoutPanel();
			// Docked to fill so it takes the whole pShortcuts cell. No controls are added to it in
			// this constructor.
			pShortcuts.Dock = System.Windows.Forms.DockStyle.Fill;
			pShortcutsPanel["pShortcuts"].Controls.Add(pShortcuts);

			// Marks successful construction so the finally block does not dispose the page.
			flag = true;
		}
		catch (System.Exception ex)
		{
			// The report joins the exception message, its stack trace in parentheses, and then the
			// current call stack after a STACK TRACE: heading. The same text is written to debug
			// output, sent by mail and shown as an error, and every handler in this class builds
			// it the same way.
			string text = new StringBuilder().Append(new StringBuilder().Append(new StringBuilder().Append(ex.Message).Append("(").ToString()).Append(ex.StackTrace).ToString()).Append(")\n\nSTACK TRACE: \n").ToString() + System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
			// The error has been reported, so the half-built page is kept rather than disposed.
			flag = true;
		}
		finally
		{
			// Every path shown through the try or catch sets flag, so base disposal here runs only
			// if control leaves the constructor some other way.
			if (!flag)
			{
				base.Dispose(true);
			}
		}
	}
	/// <summary>
	/// Dispose(true) calls this before base disposal. Its exceptions are reported here rather than
	/// thrown, so base.Dispose still runs.
	/// </summary>
	private void Cleanup()
	{
		try
		{
		}
		catch (System.Exception ex)
		{
			string text = new StringBuilder().Append(new StringBuilder().Append(new StringBuilder().Append(ex.Message).Append("(").ToString()).Append(ex.StackTrace).ToString()).Append(")\n\nSTACK TRACE: \n").ToString() + System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// The getter creates the page on first use. The constructor already stores itself in
	/// m_pInstance, so the assignment here stores the same object.
	/// </summary>
	public static CPageBookTDr Instance
	{
		get
		{
			try
			{
				if (CPageBookTDr.m_pInstance == null)
				{
					CPageBookTDr.m_pInstance = new CPageBookTDr();
				}
			}
			catch (System.Exception ex)
			{
				string text = new StringBuilder().Append(new StringBuilder().Append(new StringBuilder().Append(ex.Message).Append("(").ToString()).Append(ex.StackTrace).ToString()).Append(")\n\nSTACK TRACE: \n").ToString() + System.Environment.StackTrace;
				CDebug.Debug(text);
				CDebug.Write(text);
				CDebug.SendMail("Debug report", text);
				CDebug.Show(text, CDebug.Error);
			}
			// The value is read after the try, so it is returned even when construction failed and
			// was reported. In that case it may be null or a partly built page.
			CPageBookTDr pInstance = CPageBookTDr.m_pInstance;
			return pInstance;
		}
	}
	/// <summary>
	/// Runs when the page is shown. It fills the filters, sets column visibility and draws the grid
	/// from data already held, without fetching.
	/// </summary>
	public override void InitializePage()
	{
		try
		{
			// Events are suppressed while each combo is filled, so OnValueChanged does not reload
			// dependent lists or redraw the grid once per fill.
			this.m_pCompany.m_bEventsDisabled = true;
			// Companies are filled first, then offices, then storages, matching the chain in
			// OnValueChanged where a company change reloads offices and an office change reloads
			// storages.
			this.InitializeCompanies();
			this.m_pCompany.m_bEventsDisabled = false;

			this.m_pOffice.m_bEventsDisabled = true;
			this.InitializeOffices();
			this.m_pOffice.m_bEventsDisabled = false;

			this.m_pStorage.m_bEventsDisabled = true;
			this.InitializeStorages();
			this.m_pStorage.m_bEventsDisabled = false;

			this.InitializeScreen();
			// bFetchData is false, so the first draw uses whatever m_pRDocuments holds.
			this.Print(CPageBookTDr.PrintType.DataGrid, false);
		}
		catch (System.Exception ex)
		{
			string text = new StringBuilder().Append(new StringBuilder().Append(new StringBuilder().Append(ex.Message).Append("(").ToString()).Append(ex.StackTrace).ToString()).Append(")\n\nSTACK TRACE: \n").ToString() + System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// Shows the shared toolbar Print button for this page; OnSubmit recognizes clicks on it by
	/// comparing the sender with that same toolbar control.
	/// </summary>
	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();
			CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
		}
		catch (System.Exception ex)
		{
			string text = new StringBuilder().Append(new StringBuilder().Append(new StringBuilder().Append(ex.Message).Append("(").ToString()).Append(ex.StackTrace).ToString()).Append(")\n\nSTACK TRACE: \n").ToString() + System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// Printer output opens the print-preview dialog with PrintCallBack registered and bFetchData
	/// passed in the callback's object array. Every other PrintType goes directly to the
	/// three-argument overload.
	/// </summary>
	public void Print(CPageBookTDr.PrintType pPrintType, bool bFetchData)
	{
		try
		{
			if (pPrintType == CPageBookTDr.PrintType.Printer)
			{
				CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(this.PrintCallBack), new object[]
				{
					bFetchData
				});
				// Preview defaults are set after the callback is registered and before ShowDialog,
				// so the dialog opens with them already in place.
				CCommon.SetPrintPreviewDefaults(null, 1, null, null);
				CWndPrintPreview.Instance.ShowDialog();
			}
			else
			{
				// The builder starts as null and is passed by ref, so the overload receives no
				// text to append to from this caller.
				System.Text.StringBuilder stringBuilder = null;
				this.Print(pPrintType, bFetchData, ref stringBuilder);
			}
		}
		catch (System.Exception ex)
		{
			string text = new StringBuilder().Append(new StringBuilder().Append(new StringBuilder().Append(ex.Message).Append("(").ToString()).Append(ex.StackTrace).ToString()).Append(")\n\nSTACK TRACE: \n").ToString() + System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// Forces the three nett value columns visible each time the page is initialized, whatever
	/// state they were left in.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			this.m_pDataGrid.Columns["iIInputTotalNett"].Visible =  true;
			this.m_pDataGrid.Columns["iIOriginalTotalNett"].Visible = true;
			this.m_pDataGrid.Columns["iIStockTotalNett"].Visible =  true;
		}
		catch (System.Exception ex)
		{
			string text = new StringBuilder().Append(new StringBuilder().Append(new StringBuilder().Append(ex.Message).Append("(").ToString()).Append(ex.StackTrace).ToString()).Append(")\n\nSTACK TRACE: \n").ToString() + System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// The guard ignores submits while this page has no parent or is not its parent's selected
	/// page, so a click on the shared toolbar Print button only acts on the visible page.
	/// </summary>
	public override void OnSubmit(object sender, System.EventArgs e)
	{
		try
		{
			if (this.m_pParent == null || (object)this.m_pParent.SelectedPage != this)
				return;

			if (object.ReferenceEquals(sender, CWndManager.Instance.m_pToolbarButtons.Controls["Print"]))
			{
				// A toolbar print goes through the preview dialog and asks for fresh data.
				this.Print(CPageBookTDr.PrintType.Printer, true);
			}
			if (object.ReferenceEquals(sender, this.m_pRefresh))
			{
				this.Print(CPageBookTDr.PrintType.DataGrid, true);
			}

			if (object.ReferenceEquals(sender, this.m_pExport))
			{
				// A null value means the placeholder item is selected. The user gets an error, and
				// the early return also skips base.OnSubmit.
				if (this.m_pExportType.m_pValue == null)
				{
					CDebug.Show(CTranslator.Translate(new StringBuilder().Append("PageBookTDr").Append("_").Append("EXPORTTYPENOTSELECTED").ToString(), "Tip izvoza ni izbran."), CDebug.Error);
					return;
				}
				// The combo value is a boxed PrintType, so ExportTXT gives 4 and ExportCSV gives
				// 3. Export does not fetch data.
				this.Print(( CPageBookTDr.PrintType)this.m_pExportType.m_pValue, false);
			}
			// Reached for any sender except Export with no type chosen, including after one of the
			// branches above has printed.
			base.OnSubmit(sender, e);
		}
		catch (System.Exception ex)
		{
			string text = new StringBuilder().Append(new StringBuilder().Append(new StringBuilder().Append(ex.Message).Append("(").ToString()).Append(ex.StackTrace).ToString()).Append(")\n\nSTACK TRACE: \n").ToString() + System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// Filter changes form a cascade. A new company reloads offices, a new office reloads storages,
	/// and each change then replaces m_pRDocuments and redraws the grid without fetching.
	/// </summary>
	public void OnValueChanged(object sender, System.EventArgs e)
	{
		try
		{
			if (object.ReferenceEquals(sender, this.m_pCompany))
			{
				// Offices are reloaded before the documents are reset, so the office list matches
				// the new company before the grid is redrawn.
				this.InitializeOffices();
				this.m_pRDocuments = new CCommunicationDocument();
				this.Print(CPageBookTDr.PrintType.DataGrid, false);
			}
			if (object.ReferenceEquals(sender, this.m_pOffice))
			{
				this.InitializeStorages();
				this.m_pRDocuments = new CCommunicationDocument();
				this.Print(CPageBookTDr.PrintType.DataGrid, false);
			}
			if (object.ReferenceEquals(sender, this.m_pStorage))
			{
				this.m_pRDocuments = new CCommunicationDocument();
				this.Print(CPageBookTDr.PrintType.DataGrid, false);
			}
			// A date change only resets the documents and redraws; no combo lists are reloaded.
			if (object.ReferenceEquals(sender, this.m_pFromDate))
			{
				this.m_pRDocuments = new CCommunicationDocument();
				this.Print(CPageBookTDr.PrintType.DataGrid, false);
			}
			if (object.ReferenceEquals(sender, this.m_pToDate))
			{
				this.m_pRDocuments = new CCommunicationDocument();
				this.Print(CPageBookTDr.PrintType.DataGrid, false);
			}
		}
		catch (System.Exception ex)
		{
			string text = new StringBuilder().Append(new StringBuilder().Append(new StringBuilder().Append(ex.Message).Append("(").ToString()).Append(ex.StackTrace).ToString()).Append(")\n\nSTACK TRACE: \n").ToString() + System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// The global KeyDown reaches this handler for every page. It returns when the key is already
	/// handled or this page is not the selected one.
	/// </summary>
	public void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		try
		{
			if (e.Handled || this.m_pParent == null || (object)this.m_pParent.SelectedPage != this)
				return;
		}
		catch (System.Exception ex)
		{
			string text = new StringBuilder().Append(new StringBuilder().Append(new StringBuilder().Append(ex.Message).Append("(").ToString()).Append(ex.StackTrace).ToString()).Append(")\n\nSTACK TRACE: \n").ToString() + System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// Resets the documents and empties the grid so a later reopen of the shared page starts
	/// without the old rows.
	/// </summary>
	public void OnPageRemoved(object sender, System.EventArgs e)
	{
		try
		{
			this.m_pRDocuments = new CCommunicationDocument();
			this.m_pDataGrid.Rows.Clear();
		}
		catch (System.Exception ex)
		{
			string text = new StringBuilder().Append(new StringBuilder().Append(new StringBuilder().Append(ex.Message).Append("(").ToString()).Append(ex.StackTrace).ToString()).Append(")\n\nSTACK TRACE: \n").ToString() + System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// The disposing path runs Cleanup and calls base.Dispose(true) in finally, so base disposal
	/// happens even if Cleanup throws. The non-disposing path skips Cleanup and goes straight to
	/// base.Dispose(false).
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				this.Cleanup();
			}
			finally
			{
				base.Dispose(true);
			}
			return;
		}
		base.Dispose(false);
	}
	static CPageBookTDr()
	{
	}
	/// <summary>
	/// Print targets. DataGrid redraws the on-screen grid, Printer goes through the preview dialog,
	/// and the two export values are the item values in the export combo. The numbers are not in
	/// declaration order, so code that relies on them must use the names, not the order.
	/// </summary>
	public enum PrintType
	{
		DataGrid = 1,
		ExportTXT = 4,
		ExportCSV = 3,
		Printer = 2
	}
}
