/*
 * Runs the printer settings page: a grid lists the printers the system reports together with every
 * titled Printer element under Options/Printers, and the right-hand pane edits the printer in the
 * current row. A row change goes through OnSelectionChanged to SelectPrinter, which loads a
 * CHtmlPrinter built from the options into the controls while m_bLoading mutes their change
 * events. Any later edit reaches OnValueChanged, which rewrites the whole Printer element, saves
 * the options and has the manager, the cashier page and the print preview reload their printers.
 * The buttons go through OnSubmit to the test prints, a cash drawer command, importing a printer
 * definition from a file, choosing a command folder, and downloading and starting an installer.
 * One page object is kept in m_pInstance and returned by Instance.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Web;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Management;

partial class CPagePrinters : CPage
{
	/// <summary>
	/// The single page object; the constructor sets it and Instance returns it.
	/// </summary>
	public static CPagePrinters		m_pInstance;
	/// <summary>
	/// Table layout whose cells are looked up by id, as in m_pLayout["iType"], both to host the
	/// controls and to show or hide whole rows.
	/// </summary>
	public CPanel					m_pLayout;
	/// <summary>
	/// Has one column, sTitle, holding the printer title; the current row decides which printer the
	/// pane edits and saves.
	/// </summary>
	public CDataGridView			m_pDataGrid;
	public CCheckBox				m_pEnabled;
	/// <summary>
	/// Item values are HtmlPrinterType members, and OnValueChanged checks for that type before it
	/// saves sType.
	/// </summary>
	public CComboBox				m_pType;
	public CButton					m_pImport;
	public CButton					m_pTest;
	public CButton					m_pAsciiTable;
	public CButton					m_pTestCashdrawer;
	public CCheckBox				m_pPDFCreator;
	public CComboBox				m_pPDFCreatorVersion;
	public CComboBox				m_pHtmlPrintMethod;
	public CCheckBox				m_pLog;
	public CTextBox					m_pTringCommandsFolder;
	public CButton					m_pTringCommandsFolderSearch;
	public CPictureBox				m_pPreview;
	public CComboBox				m_pBaudRate;
	public CComboBox				m_pDataBits;
	public CComboBox				m_pParity;
	public CComboBox				m_pHandshake;
	public CComboBox				m_pStopBits;
	public CCommunicationDocument	m_pROffices;
	public CComboBox				m_pRawWidth;
	public CComboBox				m_pDpi;
	public CTextBox					m_pLogoMaxWidth;
	/// <summary>
	/// Printer names the system reports, stored as keys with the value true. InitializePage
	/// rebuilds it, and ShowSettings uses it to tell a serial port title from an installed printer.
	/// </summary>
	public Hashtable				m_pSystemPrinters = new Hashtable();
	public CButton					m_pPDFCreatorInstall;
	/// <summary>
	/// Path of the installer download. OnSubmit sets it and OnDownloadFileCompleted starts the
	/// file.
	/// </summary>
	public string					m_sDownloadFile;

	void Destroy()
	{
		try
		{
		}
		catch(Exception ex)
		{
			// Every handler in this class reports a failure the same way: the message, its stack
			// trace and the current stack trace go to CDebug.Debug, CDebug.Write, CDebug.SendMail
			// and CDebug.Show.
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public static CPagePrinters Instance
	{
		get
		{
			try
			{
				// Created lazily on first use; the constructor itself stores the object in
				// m_pInstance.
				if (m_pInstance == null)
				{
					m_pInstance = new CPagePrinters();
				}
			}
			catch(Exception ex)
			{
				string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	/// <summary>
	/// Builds the page once: the printers of the system (and those only in the options) on the
	/// left; on the right the chosen printer's settings, saved in Options/Printers/Printer under the
	/// printer's title as soon as they change, and its tests.
	/// </summary>
	public CPagePrinters()
	{
		// Stays true only if an exception escapes the catch block below, because every other path
		// clears it; only then does the finally dispose the half-built page.
		bool bOnException = true;

		try
		{
			// A second construction returns at once with nothing built, and the first page stays
			// in m_pInstance.
			if (m_pInstance != null)
			{
				bOnException = false;
				return;
			}
			// Stored before the controls are built, so Instance returns this object even if a
			// later step fails.
			m_pInstance = this;

			BackColor = System.Drawing.Color.White;
			Text = CTranslator.Translate("WndManager_PRINTERS", "Tiskalniki");

			m_pLayout = new CPanel();
			// The cell ids in this markup are the keys used below to place each control.
			// pSettingsContainer starts hidden until SelectPrinter finds a current row, and the
			// *Container rows are switched per printer type by ShowSettings.
			m_pLayout.Initialize(
				"<table>" +
					"<tr height=\"*\">" +
						"<td id=\"pDataGrid\" width=\"260px\"></td>" +
						"<td width=\"*\" id=\"pSettingsContainer\" style=\"display: none\">" +
							"<table>" +
								"<tr height=\"20px\">" +
									"<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PagePrinters_ENABLED", "Vklopljen")) + "</td>" +
									"<td width=\"150px\" id=\"bEnabled\"></td>" +
								"</tr>" +
								"<tr height=\"*\" id=\"pSettings\">" +
									"<td width=\"*\">" +
										"<table>" +
											"<tr height=\"22px\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PagePrinters_TYPE", "Tip tiskalnika")) + "</td><td width=\"200px\" id=\"iType\"></td></tr>" +
											"<tr height=\"22px\" id=\"pRawWidthContainer\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PagePrinters_RAWWIDTH", "Širina (znakov)")) + "</td><td width=\"100px\" id=\"iRawWidth\"></td></tr>" +
											"<tr height=\"22px\" id=\"pDpiContainer\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PagePrinters_DPI", "Ločljivost (DPI)")) + "</td><td width=\"100px\" id=\"iDpi\"></td></tr>" +
											"<tr height=\"22px\" id=\"pLogoMaxWidthContainer\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PagePrinters_LOGOMAXWIDTH", "Največja širina logotipa")) + "</td><td width=\"100px\" id=\"iLogoMaxWidth\"></td></tr>" +
											"<tr height=\"22px\" id=\"pHtmlPrintMethodContainer\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PagePrinters_HTMLPRINTMETHOD", "Način tiskanja")) + "</td><td width=\"200px\" id=\"iHtmlPrintMethod\"></td></tr>" +
											"<tr height=\"22px\" id=\"pPDFCreatorContainer\"><td width=\"180px\">PDF Creator</td><td width=\"30px\" id=\"bPDFCreator\"></td><td width=\"100px\" id=\"iPDFCreatorVersion\"></td><td width=\"150px\" id=\"pPDFCreatorInstall\" style=\"padding-left: 1px\"></td></tr>" +
											"<tr height=\"21px\" id=\"pTringCommandsFolderContainer\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PagePrinters_TRINGFOLDER", "Ukazna mapa")) + "</td><td width=\"280px\" id=\"sTringCommandsFolder\"></td><td width=\"40px\" id=\"pTringCommandsFolderSearch\" style=\"padding-left: 1px\"></td></tr>" +
											"<tr height=\"22px\" id=\"pBaudRateContainer\"><td width=\"180px\">Baud Rate</td><td width=\"100px\" id=\"iBaudRate\"></td></tr>" +
											"<tr height=\"22px\" id=\"pDataBitsContainer\"><td width=\"180px\">Data Bits</td><td width=\"100px\" id=\"iDataBits\"></td></tr>" +
											"<tr height=\"22px\" id=\"pParityContainer\"><td width=\"180px\">Parity</td><td width=\"100px\" id=\"iParity\"></td></tr>" +
											"<tr height=\"22px\" id=\"pHandshakeContainer\"><td width=\"180px\">Handshake</td><td width=\"100px\" id=\"iHandshake\"></td></tr>" +
											"<tr height=\"22px\" id=\"pStopBitsContainer\"><td width=\"180px\">Stop Bits</td><td width=\"100px\" id=\"iStopBits\"></td></tr>" +
											"<tr height=\"20px\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PagePrinters_LOG", "Logiranje tiskanja")) + "</td><td width=\"100px\" id=\"bLog\"></td></tr>" +
											"<tr height=\"40px\"><td width=\"*\" id=\"sNotice\"></td></tr>" +
											"<tr height=\"26px\"><td width=\"150px\" id=\"pImport\"></td><td width=\"150px\" id=\"pTest\" style=\"padding-left: 1px\"></td><td width=\"150px\" id=\"pAsciiTable\" style=\"padding-left: 1px\"></td><td width=\"150px\" id=\"pTestCashdrawer\" style=\"padding-left: 1px\"></td></tr>" +
											"<tr height=\"*\"><td width=\"*\" id=\"pPreview\"></td></tr>" +
										"</table>" +
									"</td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
				"</table>"
			);
			Controls.Add(m_pLayout);

			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			// Every change of the current row reloads the pane through SelectPrinter.
			m_pDataGrid.SelectionChanged += new EventHandler(OnSelectionChanged);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			CDataGridViewTextBoxColumn pTitleColumn = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PagePrinters_PRINTER", "Tiskalnik"), typeof(string), null);
			pTitleColumn.Width = 240;
			m_pDataGrid.Columns.Add(pTitleColumn);

			m_pEnabled = new CCheckBox();
			// All editors share OnValueChanged, which saves the complete set of fields of the
			// current printer, not only the field that changed.
			m_pEnabled.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["bEnabled"].Controls.Add(m_pEnabled);

			m_pType = new CComboBox();
			m_pType.Items.Add(new CComboBoxItem(HtmlPrinterType.Html, CTranslator.Translate("PagePrinters_TYPEHTML", "Navadni tiskalnik (A4)")));
			m_pType.Items.Add(new CComboBoxItem(HtmlPrinterType.Raw, CTranslator.Translate("PagePrinters_TYPERAW", "Paragonski tiskalnik")));
			m_pType.Items.Add(new CComboBoxItem(HtmlPrinterType.TringPartner, "Tring Partner"));
			// Index 0 (Html) is the type shown until SelectPrinter loads a printer.
			m_pType.SelectedIndex = 0;
			m_pType.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["iType"].Controls.Add(m_pType);

			m_pRawWidth = new CComboBox();
			// Fixed character widths. The default of 40 is set by value, so it has to stay in this
			// list.
			foreach (int iWidth in new int[] { 24, 32, 33, 40, 42, 44, 48, 56, 64, 80 })
			{
				m_pRawWidth.Items.Add(new CComboBoxItem(iWidth, iWidth.ToString()));
			}
			m_pRawWidth.m_pValue = 40;
			m_pRawWidth.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["iRawWidth"].Controls.Add(m_pRawWidth);

			m_pDpi = new CComboBox();
			foreach (int iDpi in new int[] { 180, 203, 300 })
			{
				m_pDpi.Items.Add(new CComboBoxItem(iDpi, iDpi.ToString()));
			}
			// Default resolution is 203, one of the three listed values.
			m_pDpi.m_pValue = 203;
			m_pDpi.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["iDpi"].Controls.Add(m_pDpi);

			m_pLogoMaxWidth = new CTextBox(typeof(int));
			m_pLogoMaxWidth.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["iLogoMaxWidth"].Controls.Add(m_pLogoMaxWidth);

			m_pHtmlPrintMethod = new CComboBox();
			// Only one method, with value 0, is offered.
			m_pHtmlPrintMethod.Items.Add(new CComboBoxItem(0, CTranslator.Translate("PagePrinters_HTMLPRINTMETHOD0", "Besedilo po straneh")));
			m_pHtmlPrintMethod.SelectedIndex = 0;
			m_pHtmlPrintMethod.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["iHtmlPrintMethod"].Controls.Add(m_pHtmlPrintMethod);

			m_pPDFCreator = new CCheckBox();
			m_pPDFCreator.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["bPDFCreator"].Controls.Add(m_pPDFCreator);

			m_pPDFCreatorVersion = new CComboBox();
			// The first item has a null value and an empty caption, meaning no version has been
			// chosen.
			m_pPDFCreatorVersion.Items.Add(new CComboBoxItem(null, ""));
			m_pPDFCreatorVersion.Items.Add(new CComboBoxItem(0, "0.9"));
			m_pPDFCreatorVersion.Items.Add(new CComboBoxItem(1, "1.x"));
			m_pPDFCreatorVersion.SelectedIndex = 0;
			m_pPDFCreatorVersion.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["iPDFCreatorVersion"].Controls.Add(m_pPDFCreatorVersion);

			m_pPDFCreatorInstall = new CButton();
			m_pPDFCreatorInstall.Text = CTranslator.Translate("PagePrinters_PDFINSTALL", "Namesti PDF Creator");
			m_pPDFCreatorInstall.Submit += new EventHandler(OnSubmit);
			m_pLayout["pPDFCreatorInstall"].Controls.Add(m_pPDFCreatorInstall);

			m_pTringCommandsFolder = new CTextBox(typeof(string));
			m_pTringCommandsFolder.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["sTringCommandsFolder"].Controls.Add(m_pTringCommandsFolder);

			m_pTringCommandsFolderSearch = new CButton();
			// Opens a folder dialog in OnSubmit; the chosen path goes into m_pTringCommandsFolder.
			m_pTringCommandsFolderSearch.Text = "...";
			m_pTringCommandsFolderSearch.Submit += new EventHandler(OnSubmit);
			m_pLayout["pTringCommandsFolderSearch"].Controls.Add(m_pTringCommandsFolderSearch);

			m_pBaudRate = new CComboBox();
			// Serial speeds offered, with 9600 as the default.
			foreach (int iBaudRate in new int[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 })
			{
				m_pBaudRate.Items.Add(new CComboBoxItem(iBaudRate, iBaudRate.ToString()));
			}
			m_pBaudRate.m_pValue = 9600;
			m_pBaudRate.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["iBaudRate"].Controls.Add(m_pBaudRate);

			m_pDataBits = new CComboBox();
			foreach (int iDataBits in new int[] { 5, 6, 7, 8 })
			{
				m_pDataBits.Items.Add(new CComboBoxItem(iDataBits, iDataBits.ToString()));
			}
			m_pDataBits.m_pValue = 8;
			m_pDataBits.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["iDataBits"].Controls.Add(m_pDataBits);

			m_pParity = new CComboBox();
			// Parity, handshake and stop bits store the int value of the System.IO.Ports enums.
			// SelectPrinter casts the printer's fields to the same ints, and OnValueChanged saves
			// them as numbers.
			m_pParity.Items.Add(new CComboBoxItem((int)System.IO.Ports.Parity.None, "None"));
			m_pParity.Items.Add(new CComboBoxItem((int)System.IO.Ports.Parity.Even, "Even"));
			m_pParity.Items.Add(new CComboBoxItem((int)System.IO.Ports.Parity.Odd, "Odd"));
			m_pParity.Items.Add(new CComboBoxItem((int)System.IO.Ports.Parity.Mark, "Mark"));
			m_pParity.Items.Add(new CComboBoxItem((int)System.IO.Ports.Parity.Space, "Space"));
			m_pParity.SelectedIndex = 0;
			m_pParity.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["iParity"].Controls.Add(m_pParity);

			m_pHandshake = new CComboBox();
			m_pHandshake.Items.Add(new CComboBoxItem((int)System.IO.Ports.Handshake.None, "None"));
			m_pHandshake.Items.Add(new CComboBoxItem((int)System.IO.Ports.Handshake.RequestToSend, "RTS"));
			m_pHandshake.Items.Add(new CComboBoxItem((int)System.IO.Ports.Handshake.XOnXOff, "XON/XOFF"));
			m_pHandshake.Items.Add(new CComboBoxItem((int)System.IO.Ports.Handshake.RequestToSendXOnXOff, "RTS, XON/XOFF"));
			m_pHandshake.SelectedIndex = 0;
			m_pHandshake.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["iHandshake"].Controls.Add(m_pHandshake);

			m_pStopBits = new CComboBox();
			m_pStopBits.Items.Add(new CComboBoxItem((int)System.IO.Ports.StopBits.One, "1"));
			m_pStopBits.Items.Add(new CComboBoxItem((int)System.IO.Ports.StopBits.OnePointFive, "1.5"));
			m_pStopBits.Items.Add(new CComboBoxItem((int)System.IO.Ports.StopBits.Two, "2"));
			m_pStopBits.SelectedIndex = 0;
			m_pStopBits.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["iStopBits"].Controls.Add(m_pStopBits);

			m_pLog = new CCheckBox();
			m_pLog.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["bLog"].Controls.Add(m_pLog);

			m_pImport = new CButton();
			m_pImport.Text = CTranslator.Translate("PagePrinters_IMPORT", "Uvozi nastavitve");
			m_pImport.Submit += new EventHandler(OnSubmit);
			m_pLayout["pImport"].Controls.Add(m_pImport);

			m_pTest = new CButton();
			m_pTest.Text = CTranslator.Translate("PagePrinters_TEST", "Test tiskalnika");
			m_pTest.Submit += new EventHandler(OnSubmit);
			m_pLayout["pTest"].Controls.Add(m_pTest);

			m_pAsciiTable = new CButton();
			m_pAsciiTable.Text = CTranslator.Translate("PagePrinters_ASCIITABLE", "ASCII tabela");
			m_pAsciiTable.Submit += new EventHandler(OnSubmit);
			m_pLayout["pAsciiTable"].Controls.Add(m_pAsciiTable);

			m_pTestCashdrawer = new CButton();
			m_pTestCashdrawer.Text = CTranslator.Translate("PagePrinters_TESTCASHDRAWER", "Test predala");
			m_pTestCashdrawer.Submit += new EventHandler(OnSubmit);
			m_pLayout["pTestCashdrawer"].Controls.Add(m_pTestCashdrawer);

			m_pPreview = new CPictureBox();
			// The preview box sizes itself to its image.
			m_pPreview.SizeMode = PictureBoxSizeMode.AutoSize;
			m_pLayout["pPreview"].Controls.Add(m_pPreview);

			// Reached only when every control was built.
			bOnException = false;
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
			// Cleared here as well, so a failure that the handler has reported does not dispose
			// the page.
			bOnException = false;
		}
		finally
		{
			// Releases the controls built so far, which happens only when the catch block above
			// failed itself.
			if (bOnException) Dispose(true);
		}
	}

	/// <summary>
	/// Lists the printers installed in the system (m_pSystemPrinters) and the printers set in the
	/// options that the system does not have (any more), and selects the first.
	/// </summary>
	public override void InitializePage()
	{
		try
		{
			// A new table is built on each call, so printers removed from the system since the
			// last visit drop out.
			m_pSystemPrinters = new Hashtable();
			try
			{
				foreach (string sPrinter in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
				{
					m_pSystemPrinters[sPrinter] = true;
				}
			}
			catch(Exception ex)
			{
				// without a print system only the printers in the options are listed
				CDebug.Debug("CPagePrinters::InitializePage: " + ex.Message);
			}

			// Titles from both sources are merged, and each title is added once. The check is
			// case-sensitive.
			System.Collections.Generic.List<string> aTitles = new System.Collections.Generic.List<string>();
			foreach (string sPrinter in m_pSystemPrinters.Keys)
			{
				aTitles.Add(sPrinter);
			}
			// Adds each Printer element whose sTitle parses to a non-empty string not already
			// listed. This way the settings kept for a printer the system no longer reports can
			// still be seen and edited.
			for (XmlElement pXmlPrinter = COptions.m_pOptions["Options"]["Printers"].FirstChild as XmlElement; pXmlPrinter != null; pXmlPrinter = pXmlPrinter.NextSibling as XmlElement)
			{
				string sTitle = CXml.XmlToObj(typeof(string), pXmlPrinter.GetAttribute("sTitle")) as string;
				if (pXmlPrinter.Name == "Printer" && sTitle != null && !sTitle.Equals("") && !aTitles.Contains(sTitle))
				{
					aTitles.Add(sTitle);
				}
			}
			// Example: system printers Kitchen and bar plus an options-only COM1 give the rows
			// bar, COM1, Kitchen, because case is ignored in the order.
			aTitles.Sort(StringComparer.CurrentCultureIgnoreCase);

			// Rows are rebuilt from scratch, and cells are created from the grid so they match its
			// single sTitle column.
			m_pDataGrid.Rows.Clear();
			foreach (string sTitle in aTitles)
			{
				DataGridViewRow pRow = new DataGridViewRow();
				pRow.CreateCells(m_pDataGrid, sTitle);
				m_pDataGrid.Rows.Add(pRow);
			}
			if (m_pDataGrid.Rows.Count > 0)
			{
				// Makes the first row current. The SelectPrinter call after it loads the pane
				// whether or not a selection event fired, and hides the pane when the list is
				// empty.
				m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", 0];
			}
			SelectPrinter();
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Options/Printers/Printer of the printer, created (not enabled) when bCreate and it is not
	/// there yet.
	/// </summary>
	public XmlElement GetXmlPrinter(string sTitle, bool bCreate)
	{
		// Scans Options/Printers in order; that element has to exist. Titles are compared after
		// CXml.XmlToObj, and when two elements share a title the first one wins.
		for (XmlElement pXmlPrinter = COptions.m_pOptions["Options"]["Printers"].FirstChild as XmlElement; pXmlPrinter != null; pXmlPrinter = pXmlPrinter.NextSibling as XmlElement)
		{
			if (pXmlPrinter.Name == "Printer" && (CXml.XmlToObj(typeof(string), pXmlPrinter.GetAttribute("sTitle")) as string) == sTitle)
			{
				return pXmlPrinter;
			}
		}
		if (!bCreate)
		{
			return null;
		}
		// A new element carries only sTitle and bEnabled=false. When OnValueChanged asks for it,
		// all the other attributes are set straight after.
		XmlElement pNew = COptions.m_pOptions.CreateElement("Printer");
		pNew.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
		pNew.SetAttribute("bEnabled", CXml.ObjToXml(false));
		// Added to the options in memory only; nothing is written until COptions.SaveOptions is
		// called.
		COptions.m_pOptions["Options"]["Printers"].AppendChild(pNew);
		return pNew;
	}

	/// <summary>
	/// Shows the settings of the printer in the grid's current row (none without a row); the rows
	/// of settings that do not apply to its type are hidden.
	/// </summary>
	public void SelectPrinter()
	{
		// The caller's flag is saved here and restored in finally, so nested calls leave it as
		// they found it.
		bool bEventsDisabled = m_bLoading;

		try
		{
			// While this is true, OnValueChanged ignores the change events raised by the
			// assignments below. Without it, merely viewing a printer would create and save a
			// Printer element holding its defaults.
			m_bLoading = true;
			if (m_pDataGrid.CurrentRow == null)
			{
				// With no current row, for example an empty grid, the whole right pane is hidden.
				m_pLayout["pSettingsContainer"].m_bVisible = false;
				return;
			}
			string sTitle = m_pDataGrid.CurrentRow.Cells["sTitle"].Value as string;
			XmlElement pXmlPrinter = GetXmlPrinter(sTitle, false);
			// A printer with no saved element gets a fresh Html CHtmlPrinter, so the controls show
			// its defaults.
			CHtmlPrinter pPrinter = (pXmlPrinter != null) ? new CHtmlPrinter(pXmlPrinter) : new CHtmlPrinter(HtmlPrinterType.Html, sTitle);
			// Enabled only when a saved bEnabled parses to true; a missing element or attribute
			// means disabled.
			bool bEnabled = pXmlPrinter != null && (CXml.XmlToObj(typeof(bool), pXmlPrinter.GetAttribute("bEnabled")) as bool?) == true;

			m_pEnabled.m_pValue = bEnabled;
			m_pType.m_pValue = pPrinter.m_iType;
			m_pRawWidth.m_pValue = pPrinter.m_iRawWidth;
			m_pDpi.m_pValue = pPrinter.m_iDpi;
			m_pLogoMaxWidth.m_pValue = pPrinter.m_iLogoMaxWidth;
			m_pHtmlPrintMethod.m_pValue = pPrinter.m_iHtmlPrintMethod;
			m_pPDFCreator.m_pValue = pPrinter.m_bPDFCreator;
			m_pPDFCreatorVersion.m_pValue = pPrinter.m_iPDFCreatorVersion;
			m_pTringCommandsFolder.m_pValue = pPrinter.m_sTringCommandsFolder;
			m_pBaudRate.m_pValue = pPrinter.m_iBaudRate;
			m_pDataBits.m_pValue = pPrinter.m_iDataBits;
			// Enum fields are loaded as ints to match the combo item values made in the
			// constructor.
			m_pParity.m_pValue = (int)pPrinter.m_pParity;
			m_pHandshake.m_pValue = (int)pPrinter.m_pHandshake;
			m_pStopBits.m_pValue = (int)pPrinter.m_pStopBits;
			m_pLog.m_pValue = pPrinter.m_bLog;
			// Shows the notice text, which an import sets through sNotice.
			m_pLayout["sNotice"].Label.Text = pPrinter.m_sNotice;

			m_pLayout["pSettingsContainer"].m_bVisible = true;
			// Runs inside the muted section, after all values are set.
			ShowSettings(sTitle, bEnabled, pPrinter.m_iType);
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		finally
		{
			m_bLoading = bEventsDisabled;
		}
	}

	/// <summary>
	/// True while SelectPrinter pushes saved values into the controls; OnValueChanged checks it
	/// first.
	/// </summary>
	private bool m_bLoading = false;

	/// <summary>
	/// The settings of an enabled printer, the rows its type uses: width, resolution, logo and the
	/// cash drawer for a receipt printer (the serial settings too when it is on a serial port), the
	/// print method and PDF Creator for a page printer, the command folder for Tring.
	/// </summary>
	private void ShowSettings(string sTitle, bool bEnabled, HtmlPrinterType iType)
	{
		// A title counts as a serial port only when the system does not report it as a printer and
		// it starts with COM (in any case) or /dev/. COM3 or /dev/ttyS0 qualify; an installed
		// printer named COM3 does not.
		bool bSerial = !m_pSystemPrinters.ContainsKey(sTitle) && sTitle != null && (sTitle.StartsWith("COM", StringComparison.OrdinalIgnoreCase) || sTitle.StartsWith("/dev/"));
		// Hiding pSettings for a disabled printer hides every row inside it, whatever their own
		// visibility.
		m_pLayout["pSettings"].m_bVisible = bEnabled;
		m_pLayout["pRawWidthContainer"].m_bVisible = iType == HtmlPrinterType.Raw;
		m_pLayout["pDpiContainer"].m_bVisible = iType == HtmlPrinterType.Raw;
		m_pLayout["pLogoMaxWidthContainer"].m_bVisible = iType == HtmlPrinterType.Raw;
		m_pLayout["pHtmlPrintMethodContainer"].m_bVisible = iType == HtmlPrinterType.Html;
		m_pLayout["pPDFCreatorContainer"].m_bVisible = iType == HtmlPrinterType.Html;
		m_pLayout["pTringCommandsFolderContainer"].m_bVisible = iType == HtmlPrinterType.TringPartner;
		// Serial rows need both a serial title and the Raw type; an enabled Raw printer on COM1
		// shows width, resolution, logo and all five serial rows.
		m_pLayout["pBaudRateContainer"].m_bVisible = bSerial && iType == HtmlPrinterType.Raw;
		m_pLayout["pDataBitsContainer"].m_bVisible = bSerial && iType == HtmlPrinterType.Raw;
		m_pLayout["pParityContainer"].m_bVisible = bSerial && iType == HtmlPrinterType.Raw;
		m_pLayout["pHandshakeContainer"].m_bVisible = bSerial && iType == HtmlPrinterType.Raw;
		m_pLayout["pStopBitsContainer"].m_bVisible = bSerial && iType == HtmlPrinterType.Raw;
		m_pAsciiTable.Visible = iType == HtmlPrinterType.Raw;
		m_pTestCashdrawer.Visible = iType == HtmlPrinterType.Raw;
	}

	/// <summary>
	/// Saves a changed setting of the current printer in its Options/Printers/Printer and reads the
	/// printers again, so the print preview and the printing use it at once.
	/// </summary>
	public void OnValueChanged(object Sender, EventArgs e)
	{
		try
		{
			// Ignores changes raised while SelectPrinter loads values, and edits made when no
			// printer row is current.
			if (m_bLoading || m_pDataGrid.CurrentRow == null)
			{
				return;
			}
			string sTitle = m_pDataGrid.CurrentRow.Cells["sTitle"].Value as string;
			// The first change to a printer creates its Printer element.
			XmlElement pXmlPrinter = GetXmlPrinter(sTitle, true);

			// Falls back to Html when the combo holds no HtmlPrinterType value. sType is saved as
			// the member name, for example Raw.
			HtmlPrinterType iType = (m_pType.m_pValue is HtmlPrinterType) ? (HtmlPrinterType)m_pType.m_pValue : HtmlPrinterType.Html;
			// Checkbox values are compared with true, so a null value is saved as false.
			pXmlPrinter.SetAttribute("bEnabled", CXml.ObjToXml(m_pEnabled.m_pValue as bool? == true));
			pXmlPrinter.SetAttribute("sType", CXml.ObjToXml(iType.ToString()));
			// Every field is written on each change, so the first edit also stores the current
			// values of all other fields, such as iRawWidth 40 and iBaudRate 9600.
			pXmlPrinter.SetAttribute("iRawWidth", CXml.ObjToXml(m_pRawWidth.m_pValue));
			pXmlPrinter.SetAttribute("iDpi", CXml.ObjToXml(m_pDpi.m_pValue));
			pXmlPrinter.SetAttribute("iLogoMaxWidth", CXml.ObjToXml(m_pLogoMaxWidth.m_pValue));
			pXmlPrinter.SetAttribute("iHtmlPrintMethod", CXml.ObjToXml(m_pHtmlPrintMethod.m_pValue));
			pXmlPrinter.SetAttribute("bPDFCreator", CXml.ObjToXml(m_pPDFCreator.m_pValue as bool? == true));
			pXmlPrinter.SetAttribute("iPDFCreatorVersion", CXml.ObjToXml(m_pPDFCreatorVersion.m_pValue));
			pXmlPrinter.SetAttribute("sTringCommandsFolder", CXml.ObjToXml(m_pTringCommandsFolder.m_pValue));
			pXmlPrinter.SetAttribute("iBaudRate", CXml.ObjToXml(m_pBaudRate.m_pValue));
			pXmlPrinter.SetAttribute("iDataBits", CXml.ObjToXml(m_pDataBits.m_pValue));
			pXmlPrinter.SetAttribute("iParity", CXml.ObjToXml(m_pParity.m_pValue));
			pXmlPrinter.SetAttribute("iHandshake", CXml.ObjToXml(m_pHandshake.m_pValue));
			pXmlPrinter.SetAttribute("iStopBits", CXml.ObjToXml(m_pStopBits.m_pValue));
			pXmlPrinter.SetAttribute("bLog", CXml.ObjToXml(m_pLog.m_pValue as bool? == true));
			// The options are written at once, on every change.
			COptions.SaveOptions();

			// Refreshes row visibility, since the type or the enabled box may just have changed.
			ShowSettings(sTitle, m_pEnabled.m_pValue as bool? == true, iType);
			// The order matters: the element is updated and saved first, then the printers held by
			// the manager, the cashier page and the print preview are reloaded.
			InitializePrinters();
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Prints a test page on the printer through the print preview's printing: the printer's name,
	/// type and the date; a receipt printer also gets its width ruler, the type styles and the cut,
	/// and with bAsciiTable the characters 32 to 255 of its code page, sixteen to a line.
	/// </summary>
	public void Test(CHtmlPrinter pPrinter, bool bAsciiTable, bool bProductTest)
	{
		try
		{
			// A null printer is reported as not set up instead of being printed.
			if (pPrinter == null)
			{
				CDebug.Show(CTranslator.Translate("PagePrinters_4E4B8FD9", "Tiskalnik ni nastavljen."), CDebug.Error);
				return;
			}

			StringBuilder pTest = new StringBuilder();
			if (pPrinter.m_iType == HtmlPrinterType.Raw)
			{
				int iWidth = pPrinter.m_iRawWidth;
				pTest.Append("<init><charset><center><double>TS Prestige</double><cr><lf>");
				pTest.Append(CTranslator.Translate("PagePrinters_TESTPAGE", "Test tiskalnika") + "<cr><lf>");
				pTest.Append("<left>");
				// The title is split by CFormat.MultiLine at iWidth characters, so a long name
				// does not overrun the line.
				pTest.Append(CFormat.MultiLine(pPrinter.m_sTitle, iWidth, "<cr><lf>") + "<cr><lf>");
				pTest.Append(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "<cr><lf>");
				if (bProductTest)
				{
					StringBuilder pRuler = new StringBuilder();
					// Builds a ruler of iWidth digits, each the 1-based column number modulo 10.
					// For a width of 12 it reads 123456789012, so the last digit shows whether the
					// full width fits on one line.
					for (int iI = 0; iI < iWidth; iI++)
					{
						pRuler.Append((char)('0' + (iI + 1) % 10));
					}
					pTest.Append(pRuler.ToString() + "<cr><lf>");
					pTest.Append("<b>" + CTranslator.Translate("PagePrinters_BOLD", "Krepka pisava") + "</b><cr><lf>");
					pTest.Append("<invert>" + CTranslator.Translate("PagePrinters_INVERT", "Obrnjena pisava") + "</invert><cr><lf>");
					pTest.Append("<center>" + CTranslator.Translate("PagePrinters_CENTER", "Sredina") + "<cr><lf>");
					pTest.Append("<right>" + CTranslator.Translate("PagePrinters_RIGHT", "Desno") + "<cr><lf><left>");
				}
				if (bAsciiTable)
				{
					// The bytes are turned into text with the system default code page; comparing
					// the printout with that page shows whether the printer uses the same one.
					Encoding pEncoding = Encoding.Default;
					// Prints fourteen rows starting at 32, 48, … 240, each labelled with its first
					// byte in hex, from 20: to F0:.
					for (int iRow = 32; iRow < 256; iRow += 16)
					{
						byte[] aRow = new byte[16];
						for (int iI = 0; iI < 16; iI++)
						{
							aRow[iI] = (byte)(iRow + iI);
						}
						// The characters < and > become spaces, so bytes 3C and 3E in row 30: are
						// not read as the start or end of a tag.
						pTest.Append(iRow.ToString("X2") + ": " + pEncoding.GetString(aRow).Replace("<", " ").Replace(">", " ") + "<cr><lf>");
					}
				}
				// Three blank lines come before the <cut> tag.
				pTest.Append("<cr><lf><cr><lf><cr><lf><cut>");
			}
			else if (pPrinter.m_iType == HtmlPrinterType.Html)
			{
				// Html output is markup. The translated texts and the title are escaped; the date
				// is not, since it holds only digits, dots, colons and a space.
				pTest.Append("<h1>TS Prestige</h1>");
				pTest.Append("<h2>" + CXml.Escape(CTranslator.Translate("PagePrinters_TESTPAGE", "Test tiskalnika")) + "</h2>");
				pTest.Append("<table>");
				pTest.Append("<tr><td>" + CXml.Escape(CTranslator.Translate("PagePrinters_PRINTER", "Tiskalnik")) + ":</td><td>" + CXml.Escape(pPrinter.m_sTitle) + "</td></tr>");
				pTest.Append("<tr><td>" + CXml.Escape(CTranslator.Translate("PagePrinters_DATE", "Datum")) + ":</td><td>" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "</td></tr>");
				pTest.Append("</table>");
			}
			else
			{
				// Any other type, TringPartner included, has no test page.
				CDebug.Show(CTranslator.Translate("PagePrinters_4E4B900B", "Test tega tipa tiskalnika ni podprt."), CDebug.Error);
				return;
			}

			CWndPrintPreview.Print(pPrinter, pTest, 1, "TS Prestige Test", null, true);
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// The PDF Creator download ended: its installer is started, or the reason is shown.
	/// </summary>
	public void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
	{
		try
		{
			// The progress window is closed before any outcome is shown.
			CWndProgress.Hide();
			// A cancelled download has no Error, so the description part of the message stays
			// empty.
			if (e.Error != null || e.Cancelled)
			{
				CDebug.Show(
					CTranslator.Translate("PagePrinters_5676B477", "Napaka pri prenosu datoteke.")+"\r\n\r\n"+
					CTranslator.Translate("PagePrinters_5676B47A", "Opis napake")+": "+(e.Error != null ? e.Error.Message : ""),
					CDebug.Error
				);
				return;
			}
			// Starts the downloaded file; a failure here lands in the handler below.
			Process.Start(m_sDownloadFile);
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void InitializePrinters()
    {
        try
		{
            // Reloads in this order: manager, cashier page, print preview. A failure in one skips
            // the rest.
            CManager.Instance.InitializePrinters();
            CWndManager.Instance.m_pPageCashier.InitializePrinters();
            CWndPrintPreview.Instance.InitializePrinters();
		}
		catch(Exception ex)
		{
            string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Sends only the &lt;cashdrawer&gt; tag to a Raw printer, which it fetches again by title from
	/// CHtmlPrinters.Instance.m_pPrinters; other types are reported as unsupported.
	/// </summary>
	public void TestCashdrawer(CHtmlPrinter pPrinter)
	{
		try
		{
			if (pPrinter == null)
			{
				CDebug.Show(CTranslator.Translate("PagePrinters_4E4B8FD9", "Tiskalnik ni nastavljen."), CDebug.Error);
				return;
			}
			else
			if(pPrinter.m_iType == HtmlPrinterType.Raw)
			{
                StringBuilder sb = new StringBuilder();

                sb.Append("<cashdrawer>");

                CHtmlPrinters.Instance.m_pPrinters[pPrinter.m_sTitle].Print(sb, null, "TS Prestige Test Cashdrawer", 1, 0, 0, 0, 0, null);
			}
			else
			{
				CDebug.Show(CTranslator.Translate("PagePrinters_4E4B900B", "Test tega tipa tiskalnika ni podprt."), CDebug.Error);
				return;
			}
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public override void OnSubmit(object Sender, EventArgs e)
	{
		try
		{
			// Events are handled only while this page is its parent's selected page; otherwise
			// everything, base.OnSubmit included, is skipped.
			if (m_pParent == null || m_pParent.SelectedPage != this)
			{
				return ;
			}

			if (Sender == m_pPDFCreatorInstall)
			{
				// If the user declines, nothing is downloaded; the last argument is false.
				if (!CDebug.Question(CTranslator.Translate("PagePrinters_56768DC1", "Ali želite namestiti PDF Creator?"), CDebug.Warning, false))
				{
					return;
				}

				// Progress starts at 0 and is advanced by OnDownloadProgressChanged.
				CWndProgress.Show(0);
				CWndProgress.SetDescription(CTranslator.Translate("PagePrinters_5676B488", "Poteka prenos datoteke."));

				string sUrl = "http://downloads.example/PDFCreator.exe";
				
				WebClient pWebClient = new WebClient();
				pWebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(OnDownloadProgressChanged);
				// Both handlers are attached before the download starts, so no event is missed;
				// completion runs OnDownloadFileCompleted, which starts the file.
				pWebClient.DownloadFileCompleted += new AsyncCompletedEventHandler(OnDownloadFileCompleted);
				
				// The target file lies under the application folder's data/downloads folder.
				m_sDownloadFile = String.Format(
                    "{0}/PDFCreator.exe",
                    CManager.m_sAppFolder + "/data/" + "/downloads/"
				);

				// A file left from an earlier download is removed first.
				if (File.Exists(m_sDownloadFile))
				{
					File.Delete(m_sDownloadFile);
				}

				try
				{
					// This call is asynchronous and returns at once, so only errors raised while
					// starting are caught here. Later errors reach OnDownloadFileCompleted through
					// e.Error.
					pWebClient.DownloadFileAsync(new Uri(sUrl), m_sDownloadFile);
				}
				catch(Exception ex1)
				{
					CDebug.Show(
                        CTranslator.Translate("PagePrinters_5676B477", "Napaka pri prenosu datoteke.")+"\r\n\r\n"+
                        CTranslator.Translate("PagePrinters_5676B47A", "Opis napake")+": "+ex1.Message,
                    CDebug.Error
                    );

					return;
				}
			}
			
			if (Sender == m_pTringCommandsFolderSearch)
			{
				// Without a printer type the dialog is not opened.
				if (m_pType.m_pValue == null)
				{
					return;
				}

				FolderBrowserDialog pDialog = new FolderBrowserDialog();
				pDialog.Description = CTranslator.Translate("PagePrinters_4E7A457D", "Izberite ukazno mapo tiskalnika (XMLPutanjaKomandi).");
				string sPath = "C:\\tring\\xml";

				// The dialog starts in a fixed default folder, but only when that folder exists.
				if (CDirectory.Exists(sPath))
				{
					pDialog.SelectedPath = sPath;
				}
				
				if (pDialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}

				m_pTringCommandsFolder.Text = pDialog.SelectedPath;
			}
			if (Sender == m_pTest
			||	Sender == m_pAsciiTable)
			{
				// Works only on a printer loaded in CHtmlPrinters under the row's title; a title
				// with no loaded printer does nothing.
				string sTitle = m_pDataGrid.CurrentRow.Cells["sTitle"].Value as string;
				
				if (CHtmlPrinters.Instance.m_pPrinters.ContainsKey(sTitle))
				{
					CHtmlPrinter pPrinter = CHtmlPrinters.Instance.m_pPrinters[sTitle];
					// The two buttons set opposite flags. Test prints the ruler and styles without
					// the table; the ASCII button prints the table without them.
					bool bAsciiTable = (Sender == m_pAsciiTable) ? true : false;
					bool bProductTest = (Sender == m_pTest) ? true : false;
				    Test(pPrinter, bAsciiTable, bProductTest);
				}
			}
			if (Sender == m_pTestCashdrawer)
			{
				string sTitle = m_pDataGrid.CurrentRow.Cells["sTitle"].Value as string;
				
				if (CHtmlPrinters.Instance.m_pPrinters.ContainsKey(sTitle))
				{
					CHtmlPrinter pPrinter = CHtmlPrinters.Instance.m_pPrinters[sTitle];
				    TestCashdrawer(pPrinter);
				}
			}

			if (Sender == m_pImport)
			{
				// Opens the file dialog in the application's packets/printers folder when that
				// folder exists.
				OpenFileDialog pDialog = new OpenFileDialog();
				string sPath = CManager.m_sAppFolder + "/packets/printers/";
				sPath = new DirectoryInfo(CDirectory.ReplaceSlashes(sPath, true)).FullName;

				if (CDirectory.Exists(sPath))
				{
					pDialog.InitialDirectory = sPath;
				}

				if(pDialog.ShowDialog() == DialogResult.OK)
				{
					string sXml;
					try
					{
						// The file is read as UTF-8 text.
						StreamReader pReader = new StreamReader(pDialog.FileName, System.Text.Encoding.UTF8);
						sXml = pReader.ReadToEnd();
						pReader.Close();
					}
					catch(Exception ex)
					{
						CDebug.Show(CTranslator.Translate("PagePrinters_4BBF2D1B", "Ni mogoče odpreti datoteke.")+" ["+ex.Message+"]", CDebug.Error);
						return;
					}
					
					XmlDocument pXmlDocument = new XmlDocument();
					// With no resolver, external DTDs and entities named in the file are not
					// fetched.
					pXmlDocument.XmlResolver = null;
					try
					{
						pXmlDocument.LoadXml(sXml);
					}
					catch(Exception ex)
					{
						CDebug.Show(CTranslator.Translate("PagePrinters_4BBF2D21", "Napaka v XML datoteki.")+" ["+ex.Message+"]", CDebug.Error);
						return ;
					}

					// The document element has to be named Printer.
					if (pXmlDocument["Printer"] == null)
					{
						CDebug.Show(CTranslator.Translate("PagePrinters_4BBF2D25", "Napaka v XML datoteki. Ne najdem postavke Printer."), CDebug.Error);
						return ;
					}

					// Only a printer that already has a Printer element in the options receives
					// the import. Every element with the current title is overwritten.
					if (m_pDataGrid.CurrentRow != null)
					{
						string sTitle = m_pDataGrid.CurrentRow.Cells["sTitle"].Value as string;

						for (XmlElement pXmlPrinter = COptions.m_pOptions["Options"]["Printers"].FirstChild as XmlElement; pXmlPrinter != null; pXmlPrinter = pXmlPrinter.NextSibling as XmlElement)
						{
							if (pXmlPrinter.Name != "Printer")
							{
								continue;
							}

							XmlElement pPrinter = pXmlPrinter;

							if (CXml.XmlToObj(typeof(string), pPrinter.Attributes["sTitle"].Value) as string != sTitle)
							{
								continue;
							}

							// Removes every child of the saved element before the file's children
							// are copied in.
							while(true)
							{
								if (pPrinter.ChildNodes.Count <= 0)
								{
									break;
								}

								pPrinter.RemoveChild(pPrinter.FirstChild);
							}
                            
                            string sFilename = new FileInfo(pDialog.FileName).Name;
							
							// sType and sNotice come from the file, and sFilename keeps only the
							// name of the imported file, without its folder.
							pPrinter.SetAttribute("sType", CXml.ObjToXml(pXmlDocument["Printer"].GetAttribute("sType")));
							pPrinter.SetAttribute("sNotice", CXml.ObjToXml(pXmlDocument["Printer"].GetAttribute("sNotice")));
							pPrinter.SetAttribute("sFilename", CXml.ObjToXml(sFilename));

							// iDpi is taken from the file only when the saved element has no
							// integer iDpi, so a resolution already chosen is kept.
							if (!(CXml.XmlToObj(typeof(int), pPrinter.GetAttribute("iDpi")) is int))
							{
								pPrinter.SetAttribute("iDpi", CXml.ObjToXml(pXmlDocument["Printer"].GetAttribute("iDpi")));
							}

							// Copies the file's child markup as it stands.
							pPrinter.InnerXml = pXmlDocument["Printer"].InnerXml;

							COptions.SaveOptions();
							// Reloads the pane so the type, notice and rows match the import, then
							// reloads the printers used elsewhere.
							SelectPrinter();

                            InitializePrinters();
						}
					}
				}
			}

			// Reached after the branches above unless one of them returned early.
			base.OnSubmit(Sender, e);
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void OnSelectionChanged(object Sender, EventArgs e)
	{
		try
		{
			// Only the grid's own selection changes reload the pane.
			if (Sender == m_pDataGrid)
			{
				SelectPrinter();
			}
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
	{
		try
		{
			// Passes on the percentage from 0 to 100 that WebClient reports.
			CWndProgress.SetProgress(e.ProgressPercentage);
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	
	protected override void Dispose(bool bDisposing)
	{
		// Destroy runs only on an explicit dispose, and base.Dispose(true) follows even if Destroy
		// throws.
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
			// On the finalizer path only the base cleanup runs.
			base.Dispose(false);
		}
	}
}
