/*
 * Edits one stock-taking document in a modal window: the header, a grid of counted items, and
 * storing through AddDocument or UpdateDocument. The window is built once and shared through
 * Instance. Callers set m_iComputer/m_iSequence before ShowDialog, both null for a new document.
 * OnLoad resets the screen and fills the lists, and an existing document is then read by
 * InitializeDocument. Lines come from F5 (SelectItem), from a scanner through Import, or from the
 * storage's stock when printing with every item, and each goes through AddLine, which keeps one
 * line per item in m_pDocumentItems. InitializeScreen reloads the storage's stock into m_pRStock
 * and each line's stock cell, and F12 stores the document, leaving its key in
 * m_iComputer/m_iSequence for the caller.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Xml;

partial class CWndAddInventory: CWindow
{
	/// <summary>
	/// Set by the constructor; a later construction sees it and returns without building controls.
	/// </summary>
	public static CWndAddInventory m_pInstance;

	// Public variables

	public ValueType m_iComputer;
	/// <summary>
	/// Key of the document being changed, together with m_iComputer; both null means a new one.
	/// UpdateDocument replaces them with the stored document's key, which CPageInventory reads
	/// after the window closes.
	/// </summary>
	public ValueType m_iSequence;
	/// <summary>
	/// Response to GetStock for the chosen storage. It is null when Send gave none, which Stock
	/// treats as no stock.
	/// </summary>
	public CCommunicationDocument m_pRStock;
	/// <summary>
	/// Barcode text mapped to its Item element, filled by FindItem. It is created once by the
	/// constructor and OnLoad doesn't reset it, so found items stay known across showings.
	/// </summary>
	public Hashtable m_pRegistryItems;
	/// <summary>
	/// Document element read by the last InitializeDocument, or null when none was found; OnLoad
	/// resets it.
	/// </summary>
	public XmlElement m_pXmlDocument;
	/// <summary>
	/// Item number (a boxed int) mapped to its grid row, so each item has one line. Hashtable
	/// compares boxed ints by value, so item 7 read twice finds the same row.
	/// </summary>
	public Hashtable m_pDocumentItems;

	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pStorage;
	/// <summary>
	/// Day of the count. Its time part isn't stored: UpdateDocument takes only the date and adds
	/// either the time boxes or the end of the day.
	/// </summary>
	public CDateTimePicker m_pCreated;
	public CComboBox m_pInventoryType;
	/// <summary>
	/// Int boxes for the time of a count at the entered time; InitializeScreen enables them only
	/// for that kind.
	/// </summary>
	public CTextBox m_pCreatedTimeHour;
	public CTextBox m_pCreatedTimeMinute;
	public CTextBox m_pCreatedTimeSecond;
	public CButton m_pInitializeItems;
	public CButton m_pStockToZero;
	public CButton m_pStockToCurrent;
	/// <summary>
	/// Prints the counting list through the print preview; OnSubmit handles its Submit.
	/// </summary>
	public CButton m_pPrintItems;
	/// <summary>
	/// Null for none, otherwise a scanner type as int; Import casts it back to
	/// InventoryScannerType.
	/// </summary>
	public CComboBox m_pImportType;
	/// <summary>
	/// A value equal to true makes Print add an empty line for each item with stock in the storage.
	/// </summary>
	public CCheckBox m_pAllItems;
	public CButton m_pImport;
	public CDataGridView m_pDataGrid;
	public CPanel m_pLayout;
	
	public CTextBox m_pNotice;

	public ContextMenuStrip m_pMenu;

	/// <summary>
	/// iOffice mapped to its Office element for the chosen company, rebuilt by InitializeOffices.
	/// </summary>
	public Hashtable m_pOffices;

	/// <summary>
	/// How Print gives out the list: only filling the grid, HTML through the print preview, or a
	/// file with ';' or tab separators.
	/// </summary>
	public enum PrintType
	{
		DataGrid = 1,
		Printer = 2,
		ExportCSV = 3,
		ExportTXT = 4,
	};

	// Release resources
	
	private void ReleaseResources()
	{
		try
		{
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Instance

	public static CWndAddInventory Instance
	{
		get
		{
			try
			{
				// Created on first use; the constructor stores itself in m_pInstance.
				if (m_pInstance == null)
				{
					m_pInstance = new CWndAddInventory();
				}
			}
			catch (Exception e)
			{
				string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	// Print

	public void Print(PrintType pPrintType, bool bFetchData, bool bReloadExistingInventory)
	{
		try
		{
			// A printer run goes through the preview: the two flags are packed as an object[] for
			// PrintCallBack, which the preview calls to get the HTML. Other kinds call the
			// four-argument Print directly.
			if (pPrintType == PrintType.Printer)
			{
				object[] aArgs = new object[] { bFetchData, bReloadExistingInventory };
				CWndPrintPreview.CallBack pDelegate = new CWndPrintPreview.CallBack(PrintCallBack);

				CWndPrintPreview.Instance.SetCallBack(pDelegate, aArgs);
				CCommon.SetPrintPreviewDefaults(null, 1, null, null);
				CWndPrintPreview.Instance.ShowDialog();
				return;
			}

			// pLine is dropped here. For DataGrid it stays null, and the exports write their text
			// to the file themselves.
			StringBuilder pLine = null;
			Print(pPrintType, bFetchData, bReloadExistingInventory, ref pLine);
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Import nippon denso call back

	public static StringBuilder ImportNipponDensoCallBack(object pData)
	{
		try
		{
			// pData must be an object[] with the whole document builder at index 0 and a single
			// line at index 1. The printer's m_iType chooses what is returned: the document for a
			// non-zero type, the line otherwise, or null when no printer is set.
			object[] aArgs = pData as object[];

			StringBuilder pDocumentBuilder = aArgs[0] as StringBuilder;
			StringBuilder pLine = aArgs[1] as StringBuilder;

			if (CWndPrintPreview.Instance.GetPrinter() != null && (int)CWndPrintPreview.Instance.GetPrinter().m_iType != 0)
			{
				return pDocumentBuilder;
			}

			return pLine;
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}

		return null;
	}

	// Constructor

	/// <summary>
	/// Builds the header (company, office, storage, date and time of the count, kind of count,
	/// notice), the import and print buttons, the grid of counted items and the shortcut bar once.
	/// A second construction while m_pInstance is set returns at once, so windows should come from
	/// Instance.
	/// </summary>
	public CWndAddInventory()
	{
		// The finally disposes the window only while this is still false; the early return, the
		// normal end and the catch all set it to true.
		bool bDispose = false;

		try
		{
			if (m_pInstance != null)
			{
				bDispose = true;
				return;
			}

			m_pInstance = this;

			this.Text = CTranslator.Translate("WndAddInventory_4BBF1D50", "Inventura");
			this.Size = new System.Drawing.Size(800, 600);

			// The size and state saved by OnResize come back here.
			System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["WndAddInventory"];
			if (pOptions != null)
			{
				// Both stored sizes must convert to positive ints. For example, iWidth 1024 with
				// iHeight 0 keeps the 800 by 600 default.
				object iWidth = CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iWidth"));
				object iHeight = CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iHeight"));
				if (iWidth is int && iHeight is int && (int)iWidth > 0 && (int)iHeight > 0)
				{
					this.Size = new System.Drawing.Size((int)iWidth, (int)iHeight);
				}
				// Only a value that converts to true maximizes; a missing attribute leaves the
				// normal state.
				if (true.Equals(CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bMaximized"))))
				{
					this.WindowState = FormWindowState.Maximized;
				}
			}

			// Load resets the screen and fills the lists, KeyDown carries the shortcuts, and
			// Resize saves the size and state.
			this.Load += new EventHandler(OnLoad);
			this.KeyDown += new KeyEventHandler(OnKeyDown);
			this.Resize += new EventHandler(OnResize);

			// Both keys null: a new document until a caller sets them.
			m_iComputer = null;
			m_iSequence = null;
			m_pOffices = new Hashtable();
			m_pRegistryItems = new Hashtable();
			m_pDocumentItems = new Hashtable();

			m_pLayout = new CPanel();
			// Left header block: company, office, storage and the import row. Right block: kind of
			// count, date with hour, minute and second boxes, notice, and the all-items box with
			// the print button. The grid fills the row below, and a 30px status row holds the
			// shortcuts. Captions pass through CXml.Escape because they are placed in markup.
			m_pLayout.Initialize(
				"<table>" +
					"<tr height=\"*\">" +
						"<td width=\"*\" style=\"padding: 2px\">" +
							"<table cellpadding=\"2px\" cellspacing=\"2px\">" +
								"<tr height=\"120px\">" +
									"<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
										"<table>" +
											"<tr height=\"22px\">" +
												"<td width=\"110px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddInventory_COMPANY", "Podjetje")) + "</td>" +
												"<td width=\"200px\" id=\"pCompany\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"110px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddInventory_OFFICE", "Poslovalnica")) + "</td>" +
												"<td width=\"200px\" id=\"pOffice\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"110px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddInventory_STORAGE", "Skladišče")) + "</td>" +
												"<td width=\"200px\" id=\"pStorage\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"110px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddInventory_IMPORT", "Uvoz")) + "</td>" +
												"<td width=\"120px\" id=\"pImportType\"></td>" +
												"<td width=\"80px\" id=\"pImport\"></td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
									"<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
										"<table>" +
											"<tr height=\"22px\">" +
												"<td width=\"110px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddInventory_TYPE", "Vrsta inventure")) + "</td>" +
												"<td width=\"200px\" id=\"pInventoryType\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"110px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddInventory_DATE", "Datum")) + "</td>" +
												"<td width=\"120px\" id=\"pCreated\"></td>" +
												"<td width=\"30px\" id=\"pCreatedTimeHour\"></td>" +
												"<td width=\"30px\" id=\"pCreatedTimeMinute\"></td>" +
												"<td width=\"30px\" id=\"pCreatedTimeSecond\"></td>" +
											"</tr>" +
											"<tr height=\"*\">" +
												"<td width=\"110px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddInventory_NOTICE", "Opombe")) + "</td>" +
												"<td width=\"200px\" id=\"pNotice\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"110px\" id=\"pAllItems\"></td>" +
												"<td width=\"100px\" id=\"pPrintItems\"></td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
								"</tr>" +
								"<tr height=\"*\">" +
									"<td width=\"*\" id=\"pDataGrid\" style=\"border: 1px solid #808080\"></td>" +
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
			this.Controls.Add(m_pLayout);

			// Shortcuts: F5, F12 and Escape match the cases in OnKeyDown.

			CPanel pShortcuts = new CPanel();
			// A 200px right cell holds the submit button, flowing right to left; the other
			// shortcuts flow from the left.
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
			pRight.FlowDirection = FlowDirection.RightToLeft;
			pShortcuts["pShortcutsRight"].Controls.Add(pRight);
			AddShortcutButton(pLeft, Keys.F5, CTranslator.Translate("WndAddInventory_SELECTITEM", "izberi art."));
			AddShortcutButton(pLeft, Keys.Escape, CTranslator.Translate("WndAddInventory_CLOSE", "zapri"));
			CButton pSubmit = AddShortcutButton(pRight, Keys.F12, CTranslator.Translate("WndAddInventory_SUBMIT", "potrdi"));
			// Only the submit button is made selectable.
			pSubmit.m_bSelectable = true;

			// Header

			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			// Company, office and storage changes reach OnValueChanged, which refills the lists
			// below and refreshes the screen.
			m_pCompany.ValueChanged += new EventHandler(OnValueChanged);

			m_pOffice = new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged += new EventHandler(OnValueChanged);

			m_pStorage = new CComboBox();
			m_pLayout["pStorage"].Controls.Add(m_pStorage);
			m_pStorage.ValueChanged += new EventHandler(OnValueChanged);

			// No change handler: the chosen scanner is read only when Import runs.
			m_pImportType = new CComboBox();
			m_pLayout["pImportType"].Controls.Add(m_pImportType);

			m_pImport = new CButton();
			m_pImport.Text = CTranslator.Translate("WndAddInventory_IMPORTLOWER", "uvozi");
			// The import button's Submit goes to OnSubmit, which starts Import.
			m_pImport.Submit += new EventHandler(OnSubmit);
			m_pLayout["pImport"].Controls.Add(m_pImport);

			// The kind of count decides the time the counted amounts stand for: the end of the
			// chosen day, or the time entered beside the date.
			m_pInventoryType = new CComboBox();
			m_pInventoryType.Items.Add(new CComboBoxItem(CCommon.INVENTORYTYPE_ENDOFDAY, CTranslator.Translate("WndAddInventory_ENDOFDAY", "Na koncu dneva")));
			m_pInventoryType.Items.Add(new CComboBoxItem(CCommon.INVENTORYTYPE_CREATEDTIME, CTranslator.Translate("WndAddInventory_CREATEDTIME", "Ob vnešenem času")));
			m_pLayout["pInventoryType"].Controls.Add(m_pInventoryType);
			m_pInventoryType.ValueChanged += new EventHandler(OnValueChanged);

			m_pCreated = new CDateTimePicker();
			// Starts at now; OnLoad sets it again.
			m_pCreated.Value = DateTime.Now;
			m_pLayout["pCreated"].Controls.Add(m_pCreated);

			// Typed int boxes: UpdateDocument takes m_pValue only when it is an int and uses 0
			// otherwise.
			m_pCreatedTimeHour = new CTextBox(typeof(int));
			m_pLayout["pCreatedTimeHour"].Controls.Add(m_pCreatedTimeHour);
			m_pCreatedTimeMinute = new CTextBox(typeof(int));
			m_pLayout["pCreatedTimeMinute"].Controls.Add(m_pCreatedTimeMinute);
			m_pCreatedTimeSecond = new CTextBox(typeof(int));
			m_pLayout["pCreatedTimeSecond"].Controls.Add(m_pCreatedTimeSecond);

			m_pNotice = new CTextBox(typeof(string));
			m_pNotice.Multiline = true;
			m_pNotice.Height = 40;
			m_pLayout["pNotice"].Controls.Add(m_pNotice);

			m_pAllItems = new CCheckBox();
			m_pAllItems.Text = CTranslator.Translate("WndAddInventory_ALLITEMS", "Vsi artikli");
			m_pLayout["pAllItems"].Controls.Add(m_pAllItems);

			m_pPrintItems = new CButton();
			m_pPrintItems.Text = CTranslator.Translate("WndAddInventory_PRINTITEMS", "popisni list");
			m_pPrintItems.Submit += new EventHandler(OnSubmit);
			m_pLayout["pPrintItems"].Controls.Add(m_pPrintItems);

			// Grid of the counted items; amounts come from F5 (CWndInput) or the scanner.

			m_pDataGrid = new CDataGridView();
			m_pDataGrid.Dock = DockStyle.Fill;
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			CDataGridViewTextBoxColumn pColumn;
			// Column order matters: AddLine adds rows by position as iItem, iDocumentItem,
			// sCipher, sTitle, sUnit, iStock, iAmount, and Print looks the columns up by these
			// names.
			pColumn = new CDataGridViewTextBoxColumn("iItem", "iItem", typeof(int), null);
			pColumn.Visible = false;
			m_pDataGrid.Columns.Add(pColumn);
			// Null for new lines. It holds the stored line's number for lines read by
			// InitializeDocument, and UpdateDocument sends it back with each line.
			pColumn = new CDataGridViewTextBoxColumn("iDocumentItem", "iDocumentItem", typeof(int), null);
			pColumn.Visible = false;
			m_pDataGrid.Columns.Add(pColumn);
			pColumn = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("WndAddInventory_CIPHER", "Šifra"), typeof(string), null);
			pColumn.m_bMarked = true;
			pColumn.ReadOnly = true;
			pColumn.Width = 100;
			m_pDataGrid.Columns.Add(pColumn);
			pColumn = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndAddInventory_ITEM", "Artikel"), typeof(string), null);
			pColumn.ReadOnly = true;
			pColumn.Width = 250;
			m_pDataGrid.Columns.Add(pColumn);
			pColumn = new CDataGridViewTextBoxColumn("sUnit", CTranslator.Translate("WndAddInventory_UNIT", "Enota"), typeof(string), null);
			pColumn.ReadOnly = true;
			pColumn.Width = 60;
			m_pDataGrid.Columns.Add(pColumn);
			// Stock of the chosen storage, shown with four decimals (N4).
			pColumn = new CDataGridViewTextBoxColumn("iStock", CTranslator.Translate("WndAddInventory_STOCK", "Zaloga"), typeof(decimal), "N4");
			pColumn.ReadOnly = true;
			pColumn.Width = 90;
			m_pDataGrid.Columns.Add(pColumn);
			pColumn = new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("WndAddInventory_AMOUNT", "Popisana kol."), typeof(decimal), "N4");
			pColumn.ReadOnly = true;
			pColumn.Width = 90;
			m_pDataGrid.Columns.Add(pColumn);

			bDispose = true;
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);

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

	// Get

	/// <summary>
	/// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given.
	/// </summary>
	private ArrayList Get(string sCommand, string sElement, string sAttribute, object pValue)
	{
		// The request carries sLanguage in every case and one filter attribute only when
		// sAttribute isn't null. No response gives an empty list, so callers check Count before
		// taking index 0.
		ArrayList aRows = new ArrayList();
		CCommunicationDocument pRequest = new CCommunicationDocument();
		pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
		pRequest["Packet"][sCommand].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
		if (sAttribute != null)
		{
			pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
		}
		CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
		if (pResponse == null)
		{
			return aRows;
		}
		foreach (XmlNode pNode in pResponse["Packet"].ChildNodes)
		{
			if (pNode is XmlElement && pNode.Name == sElement)
			{
				aRows.Add(pNode);
			}
		}
		return aRows;
	}

	// Initialize import types

	/// <summary>
	/// The ways counted amounts can come in for the chosen office: the stock-counting scanners
	/// CWndImportInventory reads over the serial port (the value is the scanner type).
	/// </summary>
	public void InitializeImportTypes()
	{
		try
		{
			// The previous choice is set again after the refill. With no office only the empty
			// item exists, so no scanner can be chosen.
			object pPrevious = m_pImportType.m_pValue;
			m_pImportType.Items.Clear();
			// The empty item has value null, which Import rejects.
			m_pImportType.Items.Add(new CComboBoxItem(null, ""));
			if (m_pOffice.m_pValue != null)
			{
				m_pImportType.Items.Add(new CComboBoxItem((int)InventoryScannerType.NipponDenso, CTranslator.Translate("WndAddInventory_DENSO", "Čitalec Denso")));
				m_pImportType.Items.Add(new CComboBoxItem((int)InventoryScannerType.InterTechnology, CTranslator.Translate("WndAddInventory_INTERTECHNOLOGY", "Čitalec InterTechnology")));
			}
			m_pImportType.SelectedIndex = 0;
			if (pPrevious != null)
			{
				m_pImportType.m_pValue = pPrevious;
			}
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Initialize companies

	/// <summary>
	/// Fills the companies (GetCompanies). A stock taking opened for change (m_iSequence set) is
	/// read here first, and its company, office and storage become the chosen ones.
	/// </summary>
	public void InitializeCompanies()
	{
		try
		{
			// Events are off while the list is rebuilt, so the changes made here don't call
			// OnValueChanged.
			m_pCompany.m_bEventsDisabled = true;
			m_pCompany.Items.Clear();
			foreach (XmlElement pCompany in Get("GetCompanies", "Company", null, null))
			{
				m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string));
			}
			// No company is chosen here. An existing document gets its company from
			// InitializeDocument; a new one keeps whatever value the list has.
			m_pCompany.m_bEventsDisabled = false;

			// Both keys must be set. The document is read after the company list exists, so its
			// company can be chosen from it.
			if (m_iComputer != null && m_iSequence != null)
			{
				InitializeDocument();
			}
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Initialize offices

	/// <summary>
	/// Fills the offices of the chosen company (GetOffices{iCompany}); m_pOffices keeps their rows.
	/// </summary>
	public void InitializeOffices()
	{
		try
		{
			// There is no null item in this list; the previous office is set again after the
			// refill.
			object pPrevious = m_pOffice.m_pValue;
			m_pOffice.m_bEventsDisabled = true;
			m_pOffice.Items.Clear();
			// m_pOffices is replaced, not cleared. Offices whose iOffice doesn't convert are
			// listed but not kept in it.
			m_pOffices = new Hashtable();
			if (m_pCompany.m_pValue != null)
			{
				foreach (XmlElement pOffice in Get("GetOffices", "Office", "iCompany", m_pCompany.m_pValue))
				{
					object iOffice = CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice"));
					m_pOffice.Items.Add(new CComboBoxItem(iOffice, CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string));
					if (iOffice != null)
					{
						m_pOffices[iOffice] = pOffice;
					}
				}
			}
			m_pOffice.m_pValue = pPrevious;
			// Events are switched on at the end whatever their state was before the call.
			m_pOffice.m_bEventsDisabled = false;
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Initialize storages

	/// <summary>
	/// Fills the storages of the chosen office (GetStorages{iOffice}).
	/// </summary>
	public void InitializeStorages()
	{
		try
		{
			object pPrevious = m_pStorage.m_pValue;
			m_pStorage.m_bEventsDisabled = true;
			m_pStorage.Items.Clear();
			// No office gives an empty storage list.
			if (m_pOffice.m_pValue != null)
			{
				foreach (XmlElement pStorage in Get("GetStorages", "Storage", "iOffice", m_pOffice.m_pValue))
				{
					m_pStorage.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iStorage")), CXml.XmlToObj(typeof(string), pStorage.GetAttribute("sTitle")) as string));
				}
			}
			m_pStorage.m_pValue = pPrevious;
			m_pStorage.m_bEventsDisabled = false;
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Initialize document

	/// <summary>
	/// Reads the stock taking m_iComputer/m_iSequence (GetDocuments) into m_pXmlDocument: its header
	/// and its counted items as grid lines.
	/// </summary>
	public void InitializeDocument()
	{
		try
		{
			// The document is asked for by its key alone, and the first Document child of the
			// response is taken.
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
			pRequest["Packet"]["GetDocuments"].SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
			pRequest["Packet"]["GetDocuments"].SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// A missing response or Document element shows an error and leaves the screen as
			// OnLoad reset it.
			m_pXmlDocument = pResponse == null ? null : pResponse["Packet"]["Document"];
			if (m_pXmlDocument == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddInventory_NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);
				return;
			}

			// Events are off so that setting the header doesn't run OnValueChanged for each field.
			// The order company, offices, office, storages, storage is needed because each list is
			// filled for the value above it.
			m_pCompany.m_bEventsDisabled = true;
			m_pOffice.m_bEventsDisabled = true;
			m_pStorage.m_bEventsDisabled = true;
			m_pInventoryType.m_bEventsDisabled = true;
			m_pCompany.m_pValue = CXml.XmlToObj(typeof(int), m_pXmlDocument.GetAttribute("iCompany"));
			InitializeOffices();
			m_pOffice.m_pValue = CXml.XmlToObj(typeof(int), m_pXmlDocument.GetAttribute("iOffice"));
			InitializeStorages();
			m_pStorage.m_pValue = CXml.XmlToObj(typeof(int), m_pXmlDocument.GetAttribute("iStorage"));
			object iInventoryType = CXml.XmlToObj(typeof(int), m_pXmlDocument.GetAttribute("iInventoryType"));
			// A document without iInventoryType counts as end of day.
			m_pInventoryType.m_pValue = iInventoryType ?? CCommon.INVENTORYTYPE_ENDOFDAY;
			m_pCompany.m_bEventsDisabled = false;
			m_pOffice.m_bEventsDisabled = false;
			m_pStorage.m_bEventsDisabled = false;
			m_pInventoryType.m_bEventsDisabled = false;

			// A pCreated that doesn't convert leaves the date and time boxes as OnLoad set them.
			object pCreated = CXml.XmlToObj(typeof(DateTime), m_pXmlDocument.GetAttribute("pCreated"));
			if (pCreated is DateTime)
			{
				m_pCreated.Value = (DateTime)pCreated;
				m_pCreatedTimeHour.m_pValue = ((DateTime)pCreated).Hour;
				m_pCreatedTimeMinute.m_pValue = ((DateTime)pCreated).Minute;
				m_pCreatedTimeSecond.m_pValue = ((DateTime)pCreated).Second;
			}
			m_pNotice.m_pValue = CXml.XmlToObj(typeof(string), m_pXmlDocument.GetAttribute("sNotice"));

			// Lines are rebuilt with a new map, so lines added before this call are dropped.
			m_pDataGrid.Rows.Clear();
			m_pDocumentItems = new Hashtable();
			foreach (XmlNode pNode in m_pXmlDocument.ChildNodes)
			{
				XmlElement pItem = pNode as XmlElement;
				if (pItem == null || pItem.Name != "Item")
				{
					continue;
				}
				// AddLine keeps one line per item: a second Item row with the same iItem reuses
				// the first line, and its amount replaces the earlier one.
				DataGridViewRow pRow = AddLine(pItem);
				if (pRow != null)
				{
					pRow.Cells["iDocumentItem"].Value = CXml.XmlToObj(typeof(int), pItem.GetAttribute("iDocumentItem"));
					pRow.Cells["iAmount"].Value = CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iAmount"));
				}
			}
			// InitializeScreen then reads the stock of the document's storage and sets it on every
			// line, replacing the stock AddLine took from the earlier m_pRStock.
			InitializeImportTypes();
			InitializeScreen();
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Initialize screen

	/// <summary>
	/// Company and office are fixed for a stock taking opened for change; the time boxes are open
	/// only for a count at the entered time; import needs a storage. The stock of the chosen
	/// storage (GetStock{iStorage}, kept in m_pRStock) is shown beside each counted item.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			// A stored document needs both keys; with either one missing the document counts as
			// new.
			bool bNew = m_iComputer == null || m_iSequence == null;
			m_pCompany.Enabled = bNew;
			m_pOffice.Enabled = bNew;

			// A null kind counts as end of day. Only a value equal to INVENTORYTYPE_CREATEDTIME
			// enables the three time boxes.
			bool bCreatedTime = Convert.ToInt32(m_pInventoryType.m_pValue ?? CCommon.INVENTORYTYPE_ENDOFDAY) == CCommon.INVENTORYTYPE_CREATEDTIME;
			m_pCreatedTimeHour.Enabled = bCreatedTime;
			m_pCreatedTimeMinute.Enabled = bCreatedTime;
			m_pCreatedTimeSecond.Enabled = bCreatedTime;

			m_pImport.Enabled = m_pStorage.m_pValue != null;
			m_pImportType.Enabled = m_pStorage.m_pValue != null;

			// m_pRStock is first replaced by a fresh document, so with no storage every line's
			// stock becomes 0. With a storage it becomes the GetStock response, or null when Send
			// gives none, which also gives 0.
			m_pRStock = new CCommunicationDocument();
			if (m_pStorage.m_pValue != null)
			{
				m_pRStock["Packet"].AppendChild(m_pRStock.CreateElement("GetStock"));
				m_pRStock["Packet"]["GetStock"].SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
				m_pRStock = CManager.Send(CManager.m_pSession, m_pRStock, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			}
			// Every line's stock is refreshed for the current storage, so a storage change updates
			// lines that are already counted.
			foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
			{
				pRow.Cells["iStock"].Value = Stock(pRow.Cells["iItem"].Value);
			}
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Stock

	/// <summary>
	/// The stock of iItem in the chosen storage as m_pRStock holds it (0 without a stock row).
	/// </summary>
	private decimal Stock(object iItem)
	{
		// Every Stock row of the item is summed: rows of 2.5 and 1 give 3.5, and rows whose
		// iAmount doesn't convert to decimal are skipped. iItem must be a boxed int, since Equals
		// compares it with the converted iItem of each row.
		decimal iStock = 0;
		if (m_pRStock == null || m_pRStock["Packet"] == null || iItem == null)
		{
			return iStock;
		}
		foreach (XmlNode pNode in m_pRStock["Packet"].ChildNodes)
		{
			XmlElement pStock = pNode as XmlElement;
			if (pStock != null && pStock.Name == "Stock" && iItem.Equals(CXml.XmlToObj(typeof(int), pStock.GetAttribute("iItem"))) && CXml.XmlToObj(typeof(decimal), pStock.GetAttribute("iAmount")) is decimal)
			{
				iStock += (decimal)CXml.XmlToObj(typeof(decimal), pStock.GetAttribute("iAmount"));
			}
		}
		return iStock;
	}

	// Add line

	/// <summary>
	/// The line of the item pItem (an Item row): the one already there (m_pDocumentItems by iItem)
	/// or a new one with nothing counted yet.
	/// </summary>
	private DataGridViewRow AddLine(XmlElement pItem)
	{
		// An Item without a convertible iItem gives no line, and null is returned;
		// InitializeDocument checks for that.
		object iItem = CXml.XmlToObj(typeof(int), pItem.GetAttribute("iItem"));
		if (iItem == null)
		{
			return null;
		}
		// An item already in the grid returns its line unchanged, so one item's amounts never
		// spread over two lines.
		if (m_pDocumentItems[iItem] is DataGridViewRow)
		{
			return m_pDocumentItems[iItem] as DataGridViewRow;
		}
		// A new line takes its stock from the current m_pRStock and leaves iDocumentItem and
		// iAmount null, meaning not stored and not counted.
		int iIndex = m_pDataGrid.Rows.Add(
			iItem,
			null,
			CXml.XmlToObj(typeof(string), pItem.GetAttribute("sCipher")),
			CXml.XmlToObj(typeof(string), pItem.GetAttribute("sTitle")),
			CXml.XmlToObj(typeof(string), pItem.GetAttribute("sUnit")),
			Stock(iItem),
			null);
		// Recorded by item number so that later scans and F5 find this row.
		m_pDocumentItems[iItem] = m_pDataGrid.Rows[iIndex];
		return m_pDataGrid.Rows[iIndex];
	}

	// Select item

	/// <summary>
	/// F5: for an item chosen in CWndItems the counted amount is entered (CWndInput); it becomes
	/// the amount of the item's line (a new one or the one already there).
	/// </summary>
	public void SelectItem()
	{
		try
		{
			// The search starts empty and is typed in the selector itself.
			CWndItems pItems = CWndItems.Instance;
			pItems.m_iOffice = m_pOffice.m_pValue as ValueType;
			pItems.m_pInput.m_bEventsDisabled = true;
			pItems.m_pInput.m_pValue = null;
			pItems.m_pInput.m_bEventsDisabled = false;
			// A result other than OK, or no current row in the selector, leaves the grid
			// unchanged.
			if (pItems.ShowDialog() != DialogResult.OK || pItems.m_pDataGrid.CurrentRow == null)
			{
				return;
			}
			// The item is read again by iItem, so the line gets its cipher, title and unit from
			// GetItems rather than from the selector's grid.
			ArrayList aItems = Get("GetItems", "Item", "iItem", pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value);
			if (aItems.Count == 0)
			{
				CDebug.Show(CTranslator.Translate("WndAddInventory_ITEMNOTEXISTS", "Artikel v šifrantu ne obstaja."), CDebug.Error);
				return;
			}
			// The counted amount of the item (what its line had so far is offered).
			CWndInput.Instance.SetDefaults();
			CWndInput.Instance.m_bEnterSubmit = true;
			CWndInput.Instance.m_pType = typeof(decimal);
			CWndInput.Instance.m_bMultiLine = false;
			CWndInput.Instance.m_sDescription = CTranslator.Translate("WndAddInventory_COUNTED", "Popisana količina") + ": " + (aItems[0] as XmlElement).GetAttribute("sTitle");
			object iItem = CXml.XmlToObj(typeof(int), (aItems[0] as XmlElement).GetAttribute("iItem"));
			// The line's current amount is offered; for an item with no line yet the box starts
			// empty.
			CWndInput.Instance.m_pValue = m_pDocumentItems[iItem] is DataGridViewRow ? (m_pDocumentItems[iItem] as DataGridViewRow).Cells["iAmount"].Value : null;
			if (CWndInput.Instance.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			DataGridViewRow pRow = AddLine(aItems[0] as XmlElement);
			// The entered amount replaces the line's amount: a line at 5 with 3 entered becomes 3.
			// Import adds instead.
			pRow.Cells["iAmount"].Value = CWndInput.Instance.m_pValue;
			m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Find item

	/// <summary>
	/// The item of a scanned barcode (GetBarcodes{sBarcode}, then GetItems{iItem}), or of the cipher
	/// when no barcode has it; m_pRegistryItems keeps the items found.
	/// </summary>
	private XmlElement FindItem(string sBarcode)
	{
		// Lookups are cached by barcode text. Only found items are cached, so an unknown barcode
		// is looked up again at every scan.
		if (m_pRegistryItems[sBarcode] is XmlElement)
		{
			return m_pRegistryItems[sBarcode] as XmlElement;
		}
		ArrayList aItems;
		ArrayList aBarcodes = Get("GetBarcodes", "Barcode", "sBarcode", sBarcode);
		// The first Barcode row decides. When there is none, or it has no iItem, the scanned text
		// is looked up as an item's sCipher instead.
		if (aBarcodes.Count > 0 && (aBarcodes[0] as XmlElement).GetAttribute("iItem") != "")
		{
			aItems = Get("GetItems", "Item", "iItem", CXml.XmlToObj(typeof(int), (aBarcodes[0] as XmlElement).GetAttribute("iItem")));
		}
		else
		{
			aItems = Get("GetItems", "Item", "sCipher", sBarcode);
		}
		if (aItems.Count == 0)
		{
			return null;
		}
		m_pRegistryItems[sBarcode] = aItems[0];
		return aItems[0] as XmlElement;
	}

	// Import

	/// <summary>
	/// Takes the counted amounts from the stock-counting scanner in CWndImportInventory. The window
	/// closes with OK for every barcode read; its amount is added to the item's line and the window
	/// is shown again for the next one, until the transfer ends (or Escape stops it) and the window
	/// closes. Barcodes of no item, a refused line and the scanner's errors are reported afterwards.
	/// </summary>
	public void Import()
	{
		try
		{
			// Both a storage and a scanner type are needed; the checks run before the shared
			// import window is touched.
			if (m_pStorage.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddInventory_STORAGENOTSELECTED", "Skladišče ni izbrano."), CDebug.Error);
				return;
			}
			if (m_pImportType.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddInventory_IMPORTTYPENOTSELECTED", "Vrsta uvoza ni izbrana."), CDebug.Error);
				return;
			}

			CWndImportInventory pWnd = CWndImportInventory.Instance;
			// The combo holds the enum as an int, so it is cast back here. m_pResponse is cleared
			// so that no earlier response counts as a new one.
			pWnd.m_iType = (InventoryScannerType)(int)m_pImportType.m_pValue;
			pWnd.m_pResponse = null;

			// The OK of the last barcode would end the next showing at once, so it is cleared
			// before every showing; the window comes back with its messages from the top (the caret
			// at the end of the text would have to be scrolled to while the window is created).
			// A response that came while the window was hidden (the next barcode, the end of the
			// transfer or an error; not a mere progress message) is taken without showing it again.
			StringBuilder pErrors = new StringBuilder();
			InventoryScannerEventArgs pTaken = null;
			pWnd.DialogResult = DialogResult.None;
			pWnd.m_pMessages.Select(0, 0);
			// On the first pass m_pResponse and pTaken are both null, so the window is shown.
			// Later passes skip showing only when a new response whose status isn't Ok has already
			// arrived. The loop goes on while that response is a successful barcode read, so a
			// result other than OK, the end of the transfer or an error ends it.
			while (((pWnd.m_pResponse != pTaken && pWnd.m_pResponse.m_iStatus != InventoryScannerStatus.Ok) || pWnd.ShowDialog() == DialogResult.OK) && pWnd.m_pResponse != null && pWnd.m_pResponse.m_iStatus == InventoryScannerStatus.BarcodeReadSuccessful)
			{
				pWnd.DialogResult = DialogResult.None;
				pWnd.m_pMessages.Select(0, 0);
				// pTaken is set before the item lookup, so an unknown barcode, left by continue,
				// isn't taken a second time.
				InventoryScannerEventArgs pResponse = pTaken = pWnd.m_pResponse;
				XmlElement pItem = FindItem(pResponse.m_sBarcode);
				if (pItem == null)
				{
					pErrors.Append(CTranslator.Translate("WndAddInventory_BARCODENOTEXISTS", "Artikel s črtno kodo ne obstaja") + ": " + pResponse.m_sBarcode + "\r\n");
					continue;
				}
				DataGridViewRow pRow = AddLine(pItem);
				// Scanned amounts add up: a line at 2 scanned with 3 becomes 5. An empty line
				// counts as 0, and a scanner amount that isn't decimal adds 0.
				decimal iAmount = pRow.Cells["iAmount"].Value is decimal ? (decimal)pRow.Cells["iAmount"].Value : 0m;
				pRow.Cells["iAmount"].Value = iAmount + (pResponse.m_iAmount is decimal ? (decimal)pResponse.m_iAmount : 0m);
				// The line of the last item read becomes current.
				m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
			}

			// A refused line ends the import with Abort; the scanner's own errors are in its buffer.
			if (pWnd.m_pResponse != null && pWnd.m_pResponse.m_iStatus == InventoryScannerStatus.BarcodeReadError)
			{
				pErrors.Append(pWnd.m_pResponse.m_sMessage + "\r\n");
			}
			// m_aBuffer holds the window's responses; only those with status Error are reported.
			foreach (InventoryScannerEventArgs pResponse in pWnd.m_aBuffer)
			{
				if (pResponse.m_iStatus == InventoryScannerStatus.Error)
				{
					pErrors.Append(pResponse.m_sMessage + "\r\n");
				}
			}
			if (pErrors.Length > 0)
			{
				// All problems are shown in one message after the import, not one per scan.
				CDebug.Show(pErrors.ToString().TrimEnd(), CDebug.Error);
			}
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Update document

	/// <summary>
	/// F12: stores the stock taking (AddDocument, or UpdateDocument of one opened for change) as a
	/// finished stock document of type 14 with its counted items. On success m_iComputer and
	/// m_iSequence name the stored document.
	/// </summary>
	public bool UpdateDocument()
	{
		try
		{
			// Company, office, storage and at least one line are required. Each missing one shows
			// its own message and returns false, so the window stays open.
			if (m_pCompany.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddInventory_COMPANYNOTSELECTED", "Podjetje ni izbrano."), CDebug.Error);
				return false;
			}
			if (m_pOffice.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddInventory_OFFICENOTSELECTED", "Poslovalnica ni izbrana."), CDebug.Error);
				return false;
			}
			if (m_pStorage.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddInventory_STORAGENOTSELECTED", "Skladišče ni izbrano."), CDebug.Error);
				return false;
			}
			if (m_pDataGrid.Rows.Count == 0)
			{
				CDebug.Show(CTranslator.Translate("WndAddInventory_NOITEMS", "Ni artiklov."), CDebug.Error);
				return false;
			}

			// The counted amounts stand for the end of the chosen day, or for the entered time.
			DateTime pCreated = m_pCreated.Value.Date;
			int iInventoryType = Convert.ToInt32(m_pInventoryType.m_pValue ?? CCommon.INVENTORYTYPE_ENDOFDAY);
			if (iInventoryType == CCommon.INVENTORYTYPE_CREATEDTIME)
			{
				// Empty or non-int boxes count as 0: hour 14, an empty minute and second 5 give
				// 14:00:05 on the chosen day.
				int iHour = m_pCreatedTimeHour.m_pValue is int ? (int)m_pCreatedTimeHour.m_pValue : 0;
				int iMinute = m_pCreatedTimeMinute.m_pValue is int ? (int)m_pCreatedTimeMinute.m_pValue : 0;
				int iSecond = m_pCreatedTimeSecond.m_pValue is int ? (int)m_pCreatedTimeSecond.m_pValue : 0;
				// Each part must be in range. Hour 24 or minute 60 is refused rather than rolling
				// over into the next day or hour.
				if (iHour < 0 || iHour > 23 || iMinute < 0 || iMinute > 59 || iSecond < 0 || iSecond > 59)
				{
					CDebug.Show(CTranslator.Translate("WndAddInventory_WRONGTIME", "Čas ni pravilen."), CDebug.Error);
					return false;
				}
				pCreated = pCreated.AddHours(iHour).AddMinutes(iMinute).AddSeconds(iSecond);
			}
			else
			{
				// End of day is the last second: the day at 00:00:00, plus one day, minus one
				// second, gives 23:59:59 of the same day.
				pCreated = pCreated.AddDays(1).AddSeconds(-1);
			}

			// New unless both keys are set, the same rule as in InitializeScreen.
			bool bAdd = m_iComputer == null || m_iSequence == null;
			CCommunicationDocument pRequest = new CCommunicationDocument();
			XmlElement pDocument = pRequest.CreateElement(bAdd ? "AddDocument" : "UpdateDocument");
			pRequest["Packet"].AppendChild(pDocument);
			if (!bAdd)
			{
				pDocument.SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
				pDocument.SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
			}
			pDocument.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_INVENTORY));
			pDocument.SetAttribute("iStatus", CXml.ObjToXml(3));
			pDocument.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
			pDocument.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
			pDocument.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
			// iYear comes from pCreated, so the document is filed in the year of its chosen day.
			pDocument.SetAttribute("iYear", CXml.ObjToXml(pCreated.Year));
			pDocument.SetAttribute("pCreated", CXml.ObjToXml(pCreated));
			pDocument.SetAttribute("iInventoryType", CXml.ObjToXml(iInventoryType));
			pDocument.SetAttribute("sNotice", CXml.ObjToXml(m_pNotice.m_pValue));
			// Stored as not booked; booking is done by Book on the list page.
			pDocument.SetAttribute("bBooked", CXml.ObjToXml(false));
			foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
			{
				XmlElement pItem = pRequest.CreateElement("Item");
				// Each line sends its stored line number (null for new lines), the item data and
				// the stock shown. An uncounted amount is sent as 0.
				pItem.SetAttribute("iDocumentItem", CXml.ObjToXml(pRow.Cells["iDocumentItem"].Value));
				pItem.SetAttribute("iItem", CXml.ObjToXml(pRow.Cells["iItem"].Value));
				pItem.SetAttribute("sCipher", CXml.ObjToXml(pRow.Cells["sCipher"].Value));
				pItem.SetAttribute("sTitle", CXml.ObjToXml(pRow.Cells["sTitle"].Value));
				pItem.SetAttribute("sUnit", CXml.ObjToXml(pRow.Cells["sUnit"].Value));
				pItem.SetAttribute("iStock", CXml.ObjToXml(pRow.Cells["iStock"].Value));
				pItem.SetAttribute("iAmount", CXml.ObjToXml(pRow.Cells["iAmount"].Value is decimal ? pRow.Cells["iAmount"].Value : 0m));
				pDocument.AppendChild(pItem);
			}
			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// Send has reported a refused write already; the window stays open.
			if (pResponse == null || pResponse["Packet"]["Document"] == null)
			{
				return false;
			}
			// The stored key comes from the response, so after AddDocument the caller can select
			// the new document.
			m_iComputer = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Document"].GetAttribute("iComputer")) as ValueType;
			m_iSequence = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Document"].GetAttribute("iSequence")) as ValueType;
			return true;
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		return false;
	}

	// Print call back

	/// <summary>
	/// Called by the print preview with the two flags Print packed: the counting list as HTML.
	/// </summary>
	public static StringBuilder PrintCallBack(object pData)
	{
		try
		{
			// Runs on the shared instance. The flags are unboxed from the object[] built by Print,
			// so the array must hold two bools.
			object[] aArgs = pData as object[];
			StringBuilder pLine = null;
			Instance.Print(PrintType.Printer, (bool)aArgs[0], (bool)aArgs[1], ref pLine);
			return pLine;
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		return null;
	}

	// Print

	/// <summary>
	/// The counting list: each line with cipher, item, unit, stock and counted amount. bFetchData
	/// reads the storage's stock again; bReloadExistingInventory reads the lines of the stored stock
	/// taking again; with "Vsi artikli" every item with stock in the storage is listed. Printer
	/// builds HTML into pLine, DataGrid shows the lines in the grid, ExportCSV/ExportTXT write them
	/// to a file chosen by the user (separated by ';' or tabs).
	/// </summary>
	public void Print(PrintType pPrintType, bool bFetchData, bool bReloadExistingInventory, ref StringBuilder pLine)
	{
		try
		{
			// Reloading needs both keys and replaces the grid with the stored lines, so amounts
			// that aren't stored yet are dropped.
			if (bReloadExistingInventory && m_iComputer != null && m_iSequence != null)
			{
				InitializeDocument();
			}
			// Reads the storage's stock again and refreshes every line's stock cell.
			if (bFetchData)
			{
				InitializeScreen();
			}

			// With every item, the items with stock in the storage get their (empty) lines too.
			if (true.Equals(m_pAllItems.m_pValue) && m_pRStock != null && m_pRStock["Packet"] != null)
			{
				foreach (XmlNode pNode in m_pRStock["Packet"].ChildNodes)
				{
					XmlElement pStock = pNode as XmlElement;
					// Items that already have a line are skipped, so counted lines keep their
					// amounts; the others get a line whose amount is null.
					if (pStock == null || pStock.Name != "Stock" || m_pDocumentItems[CXml.XmlToObj(typeof(int), pStock.GetAttribute("iItem"))] != null)
					{
						continue;
					}
					ArrayList aItems = Get("GetItems", "Item", "iItem", CXml.XmlToObj(typeof(int), pStock.GetAttribute("iItem")));
					if (aItems.Count > 0)
					{
						AddLine(aItems[0] as XmlElement);
					}
				}
			}

			// The grid mode only adds lines and leaves pLine untouched.
			if (pPrintType == PrintType.DataGrid)
			{
				return;
			}

			string[] aColumns = new string[] { "sCipher", "sTitle", "sUnit", "iStock", "iAmount" };
			pLine = new StringBuilder();
			// HTML: title, storage text and date, then one header cell per column name and one row
			// per grid line, every text escaped.
			if (pPrintType == PrintType.Printer)
			{
				pLine.Append("<h1>" + CXml.Escape(CTranslator.Translate("WndAddInventory_4BBF1D50", "Inventura")) + "</h1>");
				pLine.Append("<p>" + CXml.Escape(m_pStorage.Text) + "<br/>" + m_pCreated.Value.ToString("dd.MM.yyyy") + "</p>");
				pLine.Append("<table width=\"100%\"><tr>");
				foreach (string sColumn in aColumns)
				{
					pLine.Append("<th>" + CXml.Escape(m_pDataGrid.Columns[sColumn].HeaderText) + "</th>");
				}
				pLine.Append("</tr>");
				foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
				{
					pLine.Append("<tr>");
					foreach (string sColumn in aColumns)
					{
						object pValue = pRow.Cells[sColumn].Value;
						// Decimals use N4 in the current culture, so 2.5 prints with four
						// decimals; other values go through Convert.ToString, and null gives an
						// empty string.
						pLine.Append("<td>" + CXml.Escape(pValue is decimal ? ((decimal)pValue).ToString("N4") : Convert.ToString(pValue)) + "</td>");
					}
					pLine.Append("</tr>");
				}
				pLine.Append("</table>");
				return;
			}

			string sSeparator = pPrintType == PrintType.ExportCSV ? ";" : "\t";
			foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
			{
				string[] aValues = new string[aColumns.Length];
				for (int i = 0; i < aColumns.Length; i++)
				{
					object pValue = pRow.Cells[aColumns[i]].Value;
					// Decimals in files use the invariant culture, so the decimal separator is a
					// point whatever the user's culture.
					aValues[i] = pValue is decimal ? ((decimal)pValue).ToString(System.Globalization.CultureInfo.InvariantCulture) : Convert.ToString(pValue);
				}
				// One line per grid row ended by CR LF; no header line is written.
				pLine.Append(string.Join(sSeparator, aValues) + "\r\n");
			}
			SaveFileDialog pDialog = new SaveFileDialog();
			pDialog.Filter = pPrintType == PrintType.ExportCSV ? "CSV (*.csv)|*.csv" : "TXT (*.txt)|*.txt";
			if (pDialog.ShowDialog() == DialogResult.OK)
			{
				// Written with code page 1250; cancelling the dialog writes nothing.
				System.IO.File.WriteAllText(pDialog.FileName, pLine.ToString(), Encoding.GetEncoding(1250));
			}
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// On submit

	/// <summary>
	/// The import and print buttons; the shortcut buttons go on to the window's key handling.
	/// </summary>
	public override void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		try
		{
			if (pSender == m_pImport)
			{
				Import();
				return;
			}
			if (pSender == m_pPrintItems)
			{
				// The print button reads the stock again and doesn't reload the stored lines.
				Print(PrintType.Printer, true, false);
				return;
			}
			base.OnSubmit(pSender, pEventArgs);
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// On key down

	public void OnKeyDown(object pSender,KeyEventArgs pKeyEventArgs)
	{
		try
		{
			switch (pKeyEventArgs.KeyCode)
			{
				case Keys.F5:
				{
					this.SelectItem();
					pKeyEventArgs.Handled = true;
					break;
				}
				case Keys.Escape:
				{
					// Escape closes with OK without storing. For a new document CPageInventory.Add
					// then finds no m_iSequence and does nothing, while Update reloads its list.
					DialogResult = DialogResult.OK;
					pKeyEventArgs.Handled = true;
					break;
				}
				case Keys.F12:
				{
					// F12 closes only after a successful store; otherwise the window stays open
					// with the message already shown.
					if (this.UpdateDocument())
					{
						DialogResult = DialogResult.OK;
					}
					pKeyEventArgs.Handled = true;
					break;
				}
				default:
				{
					break;
				}
			}
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// On load

	public void OnLoad(object pSender,EventArgs pEventArgs)
	{
		// Each load starts from a clean screen: header values, lines, the line map, the stock and
		// the document are reset before the lists are filled, but m_pRegistryItems is kept.
		// InitializeCompanies runs before offices and storages and reads an existing document, so
		// their refills keep that document's office and storage as previous values.
		try
		{
			// Initialize import types

			InitializeImportTypes();

			// Resets

			m_pCompany.m_pValue = null;
			m_pOffice.m_pValue = null;
			m_pStorage.m_pValue = null;
			m_pDataGrid.Rows.Clear();
			m_pCreated.Value = DateTime.Now;
			m_pDocumentItems = new Hashtable();
			m_pRStock = new CCommunicationDocument();
			m_pXmlDocument = null;
			m_pAllItems.m_pValue = false;

			// Notice

			m_pNotice.m_pValue = null;

			// Inventory type

			m_pInventoryType.m_pValue = 1;

			// Created time

			m_pCreatedTimeHour.m_pValue = DateTime.Now.Hour;
			// The time boxes start at the current time, for a count at the entered time.
			m_pCreatedTimeMinute.m_pValue = DateTime.Now.Minute;
			m_pCreatedTimeSecond.m_pValue = DateTime.Now.Second;

			// Initialize companies

			InitializeCompanies();

			// Initialize offices

			InitializeOffices();

			// Initialize storages

			InitializeStorages();
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// On value changed

	public void OnValueChanged(object pSender,EventArgs pEventArgs)
	{
		// Each change refills only the lists below it and then refreshes the screen. An office
		// change also rebuilds the import types, which exist only when an office is chosen.
		try
		{
			// Company

			if (pSender == m_pCompany)
			{
				InitializeOffices();
				InitializeScreen();
			}

			// Offices

			if (pSender == m_pOffice)
			{
				InitializeStorages();
				InitializeScreen();
				InitializeImportTypes();
			}

			// Storages

			if (pSender == m_pStorage)
			{
				InitializeScreen();
			}

			// Inventory type

			if (pSender == m_pInventoryType)
			{
				// The kind of count only changes which time boxes are enabled, through
				// InitializeScreen.
				InitializeScreen();
			}
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// On resize

	public void OnResize(object pSender,EventArgs pEventArgs)
	{
		try
		{
			// The size is saved only while the window isn't maximized, so leaving the maximized
			// state returns to the last normal size. The options are written at every resize.
			bool bIsMaximized = WindowState == FormWindowState.Maximized;

			COptions.m_pOptions["Options"]["WndAddInventory"].SetAttribute("bMaximized",CXml.ObjToXml(bIsMaximized));

			if (bIsMaximized == false)
			{
				COptions.m_pOptions["Options"]["WndAddInventory"].SetAttribute("iWidth",CXml.ObjToXml(this.Width));
				COptions.m_pOptions["Options"]["WndAddInventory"].SetAttribute("iHeight",CXml.ObjToXml(this.Height));
			}

			COptions.SaveOptions();
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Dispose object

	protected override void Dispose(bool bDispose)
	{
		// The base is disposed in the finally even if ReleaseResources throws.
		if (bDispose)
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
		{
			base.Dispose(false);
		}
	}
}
