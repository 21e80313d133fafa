/*
 * Builds the settings page for customer displays: one grid row per serial port, plus a fixed USB
 * row. Each port's settings are kept as a Display element under Options/Displays in
 * COptions.m_pOptions. Choosing a row calls SelectDisplay, which loads the stored attributes into
 * the controls while their events are switched off. Changing any settings control raises
 * OnValueChanged, which writes all of them back to that port's node, saves the options, reloads
 * the controls and has CManager rebuild its displays. OnSubmit sends test data to the CDisplay in
 * CManager.m_aDisplays that matches the current port. One shared page is kept in m_pInstance and
 * reached through Instance, and the event handlers and InitializePage report exceptions through
 * CDebug instead of letting them escape.
 */
using System;
using System.Xml;
using System.Net.Sockets;
using System.Drawing;
using System.Drawing.Drawing2D;
using Microsoft.Win32;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Management;
using CSerialPort = System.IO.Ports.SerialPort;

partial class CPageDisplays : CPage
{
	//---------------------------------------------------
	public static CPageDisplays m_pInstance = null;
	/// <summary>
	/// Table layout built from the markup in the constructor. Its cells and rows are looked up by
	/// id, as in m_pLayout["pSettings"], to place controls and to show or hide whole rows.
	/// </summary>
	public CPanel m_pLayout;
	/// <summary>
	/// Read-only list with the single sPortName column. Its current row decides which Display node
	/// the settings controls read from and write to.
	/// </summary>
	public CDataGridView m_pDataGrid;
	public CCheckBox m_pEnabled;
	/// <summary>
	/// Serial parameters, saved only for ports whose name starts with COM. Each item carries an int
	/// value that SelectValue and OnValueChanged reach through m_pValue.
	/// </summary>
	public CComboBox m_pBaudRate, m_pDataBits, m_pParity, m_pHandshake, m_pStopBits;
	/// <summary>
	/// Line length and number of lines, saved for every kind of port.
	/// </summary>
	public CComboBox m_pWidth, m_pHeight;
	public CButton m_pImport;
	/// <summary>
	/// USB-only settings: the display type, the driver path filled by the "..." button, and that
	/// button.
	/// </summary>
	public CComboBox m_pType;
	public CTextBox m_pDriver;
	public CButton m_pDriverSearch;
	/// <summary>
	/// m_pTest runs the text test. m_pTest1 to m_pTest11 carry captions such as "40-59", which
	/// OnSubmit parses into the range of codes to send.
	/// </summary>
	public CButton m_pTest, m_pTest1, m_pTest2, m_pTest3, m_pTest4, m_pTest5, m_pTest6;
	public CButton m_pTest7, m_pTest8, m_pTest9, m_pTest10, m_pTest11;
	/// <summary>
	/// When checked, OnValueChanged stores the path of TSDisplay.exe in the application folder as
	/// sTSDisplay; when clear, it stores null.
	/// </summary>
	public CCheckBox m_pTSDisplay;

	//---------------------------------------------------

	public CPageDisplays()
	{
		bool bDispose = true;

		try {
			// Only the first page constructed builds its controls. A later construction returns at
			// once, leaving its own fields null, while m_pInstance keeps pointing at the first
			// page.
			if (m_pInstance!=null) {
				bDispose = false;
				return;
			}
			// Set before any control is built, so Instance returns this page even if building
			// throws partway and the catch below handles the exception.
			m_pInstance = this;
			BackColor = Color.White;

			Text = CTranslator.Translate("PageDisplays_4BBF1CFC", "Prikazovalniki");

			m_pLayout = new CPanel();
			// pSettings starts with display: none, and SelectDisplay makes it visible once a row
			// is current. The ids are the keys used with m_pLayout[...] below; the *Container ids
			// name whole rows, so SelectDisplay can hide the COM-only or USB-only settings.
			m_pLayout.Initialize(
				"<table>"+
				"<tr height=\"*\">" +
				"<td id=\"pDataGrid\" width=\"130px\">" +
				"</td>" +
				"<td width=\"*\" valign=\"top\" id=\"pSettings\" style=\"display: none\">" +
				"<table>" +
				"<tr height=\"20px\">" +
				"<td width=\"130px\">"+CXml.Escape(CTranslator.Translate("PageDisplays_ENABLED", "Vklopljen"))+"</td>" +
				"<td width=\"150px\" id=\"bEnabled\"/>" +
				"</tr>" +
				"<tr height=\"240px\" id=\"sCommandsContainer\">" +
				"<td width=\"*\">" +
				"<table>" +
				"<tr height=\"20px\">" +
				"<td width=\"130px\" style=\"font-weight: bold\">"+CXml.Escape(CTranslator.Translate("PageDisplays_4BD0C731", "Escape sekvence"))+"</td>"+
				"<td width=\"*\" id=\"sCommandsFilename\">" +
				"</td>" +
				"</tr>" +
				"<tr height=\"*\">" +
				"<td id=\"sCommands\" width=\"*\" style=\"border: 1px solid gray\"/>" +
				"</tr>" +
				"<tr height=\"1px\"><td/></tr>" +
				"<tr height=\"22px\">" +
				"<td width=\"100px\" id=\"pImport\"/>" +
				"<td width=\"1px\"/>" +
				"<td width=\"120px\" id=\"pTest\"/>" +
				"</tr>" +
				"<tr height=\"5px\"><td/></tr>" +
				"<tr height=\"22px\">" +
				"<td width=\"80px\">"+CXml.Escape(CTranslator.Translate("PageDisplays_51ABC8C1", "Pošlji ASCII"))+":</td>" +
				"<td width=\"50px\" id=\"pTest1\"/>" +
				"<td width=\"50px\" style=\"padding-left: 1px\" id=\"pTest2\"/>" +
				"<td width=\"50px\" style=\"padding-left: 1px\" id=\"pTest3\"/>" +
				"<td width=\"50px\" style=\"padding-left: 1px\" id=\"pTest4\"/>" +
				"<td width=\"50px\" style=\"padding-left: 1px\" id=\"pTest5\"/>" +
				"<td width=\"50px\" style=\"padding-left: 1px\" id=\"pTest6\"/>" +
				"<td width=\"50px\" style=\"padding-left: 1px\" id=\"pTest7\"/>" +
				"<td width=\"50px\" style=\"padding-left: 1px\" id=\"pTest8\"/>" +
				"<td width=\"50px\" style=\"padding-left: 1px\" id=\"pTest9\"/>" +
				"<td width=\"50px\" style=\"padding-left: 1px\" id=\"pTest10\"/>" +
				"<td width=\"50px\" style=\"padding-left: 1px\" id=\"pTest11\"/>" +
				"</tr>" +
				"</table>" +
				"</td>" +
				"</tr>" +
				"<tr height=\"5px\"><td/></tr>" +
				"<tr height=\"22px\" id=\"iTypeContainer\">" +
				"<td width=\"130px\">"+CXml.Escape(CTranslator.Translate("PageDisplays_4D4AD26B", "Tip prikazovalnika"))+"</td>" +
				"<td width=\"130px\" id=\"iType\"/>" +
				"</tr>" +
				"<tr height=\"22px\" id=\"iBaudRateContainer\">" +
				"<td width=\"130px\">"+CXml.Escape(CTranslator.Translate("PageDisplays_4BD0C735", "Baud Rate"))+"</td>" +
				"<td width=\"130px\" id=\"iBaudRate\"/>" +
				"</tr>" +
				"<tr height=\"22px\" id=\"iDataBitsContainer\">" +
				"<td width=\"130px\">"+CXml.Escape(CTranslator.Translate("PageDisplays_4BD0C738", "Data Bits"))+"</td>" +
				"<td width=\"130px\" id=\"iDataBits\"/>" +
				"</tr>" +
				"<tr height=\"22px\" id=\"iParityContainer\">" +
				"<td width=\"130px\">"+CXml.Escape(CTranslator.Translate("PageDisplays_4BD0C73B", "Parity"))+"</td>" +
				"<td width=\"130px\" id=\"iParity\"/>" +
				"</tr>" +
				"<tr height=\"22px\" id=\"iHandshakeContainer\">" +
				"<td width=\"130px\">"+CXml.Escape(CTranslator.Translate("PageDisplays_4BD0C73E", "Handshake"))+"</td>" +
				"<td width=\"130px\" id=\"iHandshake\"/>" +
				"</tr>" +
				"<tr height=\"22px\" id=\"iStopBitsContainer\">" +
				"<td width=\"130px\">"+CXml.Escape(CTranslator.Translate("PageDisplays_4BD0C741", "Stop Bits"))+"</td>" +
				"<td width=\"130px\" id=\"iStopBits\"/>" +
				"</tr>" +
				"<tr height=\"22px\" id=\"iWidthContainer\">" +
				"<td width=\"130px\">"+CXml.Escape(CTranslator.Translate("PageDisplays_4BD0C744", "Dolžina vrstice"))+"</td>" +
				"<td width=\"130px\" id=\"iWidth\"/>" +
				"</tr>" +
				"<tr height=\"22px\" id=\"iHeightContainer\">" +
				"<td width=\"130px\">"+CXml.Escape(CTranslator.Translate("PageDisplays_4BD0C747", "Število vrstic"))+"</td>" +
				"<td width=\"130px\" id=\"iHeight\"/>" +
				"</tr>" +
				"<tr height=\"22px\" id=\"sDriverContainer\">" +
				"<td width=\"130px\">"+CXml.Escape(CTranslator.Translate("PageDisplays_4D4AD285", "Pot do gonilnika"))+"</td>" +
				"<td width=\"260px\" id=\"sDriver\"/>" +
				"<td width=\"30px\" id=\"pDriverSearch\" style=\"padding-left: 1px\"/>" +
				"</tr>" +
				"<tr height=\"22px\" id=\"pTSDisplayContainer\">" +
				"<td width=\"190px\">"+CXml.Escape(CTranslator.Translate("PageDisplays_5655B80D", "Uporabi vmesnik TSDisplay.exe"))+"</td>" +
				"<td width=\"260px\" id=\"pTSDisplay\"/>" +
				"</tr>" +
				"<tr height=\"5px\"><td/></tr>" +
				"<tr height=\"*\" id=\"sNoticeContainer\">" +
				"<td width=\"130px\" style=\"font-weight: bold; color: red;\">"+CXml.Escape(CTranslator.Translate("PageDisplays_4C0CB53F", "Opozorilo"))+"</td>" +
				"<td width=\"*\" id=\"sNotice\"/>" +
				"</tr>" +
				"</table>" +
				"</td>" +
				"</tr>" +
				"</table>"
			);
			Controls.Add(m_pLayout);

			m_pEnabled = new CCheckBox();
			// Each settings control is wired to OnValueChanged, so a change to any one of them
			// saves all of them to the current port's node.
			m_pEnabled.ValueChanged += OnValueChanged;
			m_pLayout["bEnabled"].Controls.Add(m_pEnabled);

			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			// Selecting a row loads that port's stored settings into the controls.
			m_pDataGrid.SelectionChanged += OnSelectionChanged;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			CDataGridViewTextBoxColumn pColumn;
			pColumn = new CDataGridViewTextBoxColumn("sPortName", CTranslator.Translate("PageDisplays_4BBF241F", "Port"), typeof(string), null);
			pColumn.Width = 100;
			m_pDataGrid.Columns.Add(pColumn);

			m_pImport = new CButton();
			m_pImport.Text = CTranslator.Translate("PageDisplays_4D4AD8CE", "Uvoz sekvenc");
			m_pImport.Submit += OnSubmit;
			m_pLayout["pImport"].Controls.Add(m_pImport);

			m_pTest = new CButton();
			m_pTest.Text = CTranslator.Translate("PageDisplays_4F0AC86A", "Izvedi test");
			m_pTest.Submit += OnSubmit;
			m_pLayout["pTest"].Controls.Add(m_pTest);

			m_pTest1 = new CButton();
			// OnSubmit parses this caption: "40-59" sends a clear code followed by the bytes 40 to
			// 59.
			m_pTest1.Text = "40-59";
			m_pTest1.Submit += OnSubmit;
			m_pLayout["pTest1"].Controls.Add(m_pTest1);

			m_pTest2 = new CButton();
			m_pTest2.Text = "60-79";
			m_pTest2.Submit += OnSubmit;
			m_pLayout["pTest2"].Controls.Add(m_pTest2);

			m_pTest3 = new CButton();
			m_pTest3.Text = "80-99";
			m_pTest3.Submit += OnSubmit;
			m_pLayout["pTest3"].Controls.Add(m_pTest3);

			m_pTest4 = new CButton();
			m_pTest4.Text = "100-119";
			m_pTest4.Submit += OnSubmit;
			m_pLayout["pTest4"].Controls.Add(m_pTest4);

			m_pTest5 = new CButton();
			m_pTest5.Text = "120-139";
			m_pTest5.Submit += OnSubmit;
			m_pLayout["pTest5"].Controls.Add(m_pTest5);

			m_pTest6 = new CButton();
			m_pTest6.Text = "140-159";
			m_pTest6.Submit += OnSubmit;
			m_pLayout["pTest6"].Controls.Add(m_pTest6);

			m_pTest7 = new CButton();
			m_pTest7.Text = "160-179";
			m_pTest7.Submit += OnSubmit;
			m_pLayout["pTest7"].Controls.Add(m_pTest7);

			m_pTest8 = new CButton();
			m_pTest8.Text = "180-199";
			m_pTest8.Submit += OnSubmit;
			m_pLayout["pTest8"].Controls.Add(m_pTest8);

			m_pTest9 = new CButton();
			m_pTest9.Text = "200-219";
			m_pTest9.Submit += OnSubmit;
			m_pLayout["pTest9"].Controls.Add(m_pTest9);

			m_pTest10 = new CButton();
			m_pTest10.Text = "220-239";
			m_pTest10.Submit += OnSubmit;
			m_pLayout["pTest10"].Controls.Add(m_pTest10);

			m_pTest11 = new CButton();
			// The last range stops at 254, so the largest byte any of these buttons sends is 254.
			m_pTest11.Text = "240-254";
			m_pTest11.Submit += OnSubmit;
			m_pLayout["pTest11"].Controls.Add(m_pTest11);


			m_pTSDisplay = new CCheckBox();
			m_pTSDisplay.ValueChanged += OnValueChanged;
			m_pLayout["pTSDisplay"].Controls.Add(m_pTSDisplay);

			m_pBaudRate = new CComboBox();
			m_pLayout["iBaudRate"].Controls.Add(m_pBaudRate);
			m_pBaudRate.Items.Add(new CComboBoxItem(300, "300"));
			m_pBaudRate.Items.Add(new CComboBoxItem(600, "600"));
			m_pBaudRate.Items.Add(new CComboBoxItem(1200, "1200"));
			m_pBaudRate.Items.Add(new CComboBoxItem(1800, "1800"));
			m_pBaudRate.Items.Add(new CComboBoxItem(2400, "2400"));
			m_pBaudRate.Items.Add(new CComboBoxItem(3600, "3600"));
			m_pBaudRate.Items.Add(new CComboBoxItem(4800, "4800"));
			m_pBaudRate.Items.Add(new CComboBoxItem(7200, "7200"));
			m_pBaudRate.Items.Add(new CComboBoxItem(9600, "9600"));
			m_pBaudRate.Items.Add(new CComboBoxItem(14400, "14400"));
			m_pBaudRate.Items.Add(new CComboBoxItem(19200, "19200"));
			m_pBaudRate.Items.Add(new CComboBoxItem(28800, "28800"));
			m_pBaudRate.Items.Add(new CComboBoxItem(31250, "31250"));
			m_pBaudRate.Items.Add(new CComboBoxItem(38400, "38400"));
			m_pBaudRate.Items.Add(new CComboBoxItem(57600, "57600"));
			m_pBaudRate.Items.Add(new CComboBoxItem(115200, "115200"));
			// Index 0 is only the default until SelectDisplay sets the stored value. The handler
			// is attached after the default is set, so choosing the default does not reach
			// OnValueChanged.
			m_pBaudRate.SelectedIndex = 0;
			m_pBaudRate.ValueChanged += OnValueChanged;

			m_pDataBits = new CComboBox();
			m_pLayout["iDataBits"].Controls.Add(m_pDataBits);
			m_pDataBits.Items.Add(new CComboBoxItem(5, "5"));
			m_pDataBits.Items.Add(new CComboBoxItem(6, "6"));
			m_pDataBits.Items.Add(new CComboBoxItem(7, "7"));
			m_pDataBits.Items.Add(new CComboBoxItem(8, "8"));
			m_pDataBits.SelectedIndex = 0;
			m_pDataBits.ValueChanged += OnValueChanged;

			m_pParity = new CComboBox();
			m_pLayout["iParity"].Controls.Add(m_pParity);
			// The item values follow the numbering of System.IO.Ports.Parity (None 0, Odd 1, Even
			// 2, Mark 3, Space 4), not the order of the list.
			m_pParity.Items.Add(new CComboBoxItem(0, "None"));
			m_pParity.Items.Add(new CComboBoxItem(2, "Even"));
			m_pParity.Items.Add(new CComboBoxItem(1, "Odd"));
			m_pParity.Items.Add(new CComboBoxItem(3, "Mark"));
			m_pParity.Items.Add(new CComboBoxItem(4, "Space"));
			m_pParity.SelectedIndex = 0;
			m_pParity.ValueChanged += OnValueChanged;

			m_pHandshake = new CComboBox();
			m_pLayout["iHandshake"].Controls.Add(m_pHandshake);
			// The values follow System.IO.Ports.Handshake: None 0, XOnXOff 1, RequestToSend 2,
			// RequestToSendXOnXOff 3.
			m_pHandshake.Items.Add(new CComboBoxItem(0, "None"));
			m_pHandshake.Items.Add(new CComboBoxItem(2, "RTS"));
			m_pHandshake.Items.Add(new CComboBoxItem(1, "XON/XOFF"));
			m_pHandshake.Items.Add(new CComboBoxItem(3, "RTS, XON/XOFF"));
			m_pHandshake.SelectedIndex = 0;
			m_pHandshake.ValueChanged += OnValueChanged;

			m_pStopBits = new CComboBox();
			m_pLayout["iStopBits"].Controls.Add(m_pStopBits);
			// The values follow System.IO.Ports.StopBits (One 1, Two 2, OnePointFive 3), so "1.5"
			// is stored as 3.
			m_pStopBits.Items.Add(new CComboBoxItem(1, "1"));
			m_pStopBits.Items.Add(new CComboBoxItem(3, "1.5"));
			m_pStopBits.Items.Add(new CComboBoxItem(2, "2"));
			m_pStopBits.SelectedIndex = 0;
			m_pStopBits.ValueChanged += OnValueChanged;

			m_pWidth = new CComboBox();
			m_pLayout["iWidth"].Controls.Add(m_pWidth);
			m_pWidth.Items.Add(new CComboBoxItem(10, "10"));
			m_pWidth.Items.Add(new CComboBoxItem(20, "20"));
			m_pWidth.Items.Add(new CComboBoxItem(30, "30"));
			m_pWidth.Items.Add(new CComboBoxItem(40, "40"));
			m_pWidth.Items.Add(new CComboBoxItem(50, "50"));
			m_pWidth.Items.Add(new CComboBoxItem(60, "60"));
			m_pWidth.Items.Add(new CComboBoxItem(70, "70"));
			m_pWidth.Items.Add(new CComboBoxItem(80, "80"));
			m_pWidth.Items.Add(new CComboBoxItem(90, "90"));
			m_pWidth.Items.Add(new CComboBoxItem(100, "100"));
			m_pWidth.SelectedIndex = 0;
			m_pWidth.ValueChanged += OnValueChanged;

			m_pHeight = new CComboBox();
			m_pLayout["iHeight"].Controls.Add(m_pHeight);
			m_pHeight.Items.Add(new CComboBoxItem(1, "1"));
			m_pHeight.Items.Add(new CComboBoxItem(2, "2"));
			m_pHeight.Items.Add(new CComboBoxItem(3, "3"));
			m_pHeight.Items.Add(new CComboBoxItem(4, "4"));
			m_pHeight.SelectedIndex = 0;
			m_pHeight.ValueChanged += OnValueChanged;

			m_pType = new CComboBox();
			m_pLayout["iType"].Controls.Add(m_pType);
			// This null-valued prompt entry is what SelectValue leaves showing for a port with no
			// stored iType. Choosing it saves the null value through CXml.ObjToXml.
			m_pType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageDisplays_4D4AD587", "Izberite tip prikazovalnika")));
			m_pType.Items.Add(new CComboBoxItem(1, "Posiflex PD"));
			m_pType.Items.Add(new CComboBoxItem(2, "Partner CD-7220"));
			m_pType.SelectedIndex = 0;
			m_pType.ValueChanged += OnValueChanged;

			m_pDriver = new CTextBox(typeof(string));
			// Disabled, so the path comes only from the file dialog opened by the "..." button.
			m_pDriver.Enabled = false;
			m_pDriver.m_bCapsLock = false;
			m_pDriver.ValueChanged += OnValueChanged;
			m_pLayout["sDriver"].Controls.Add(m_pDriver);

			m_pDriverSearch = new CButton();
			m_pDriverSearch.Text = "...";
			m_pDriverSearch.Submit += OnSubmit;
			m_pLayout["pDriverSearch"].Controls.Add(m_pDriverSearch);

			bDispose = false;
		} catch(Exception exc) {
			// The report holds the exception's stack trace and the current one. It is written to
			// the debug log, mailed as a debug report and shown as an error; the other handlers
			// below report in the same way.
			string text = exc.Message +"(" +exc.StackTrace +")"+ "\n\n" + "STACK TRACE: " + "\n" +Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
			bDispose = false;
		} finally {
			if (bDispose) {
				base.Dispose(true);
			}
		}
	}

	//---------------------------------------------------

	void DisposeObject()
	{
		try {
			
		} catch(Exception exc) {
			string text = exc.Message +"(" +exc.StackTrace +")"+ "\n\n" + "STACK TRACE: " + "\n" +Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}

	/// <summary>
	/// Creates the page on first use; later reads return the same object.
	/// </summary>
	public static CPageDisplays Instance {
		get {
			try {
				if (m_pInstance == null) {
					m_pInstance = new CPageDisplays();
				}
			} catch(Exception exc) {
				string text = exc.Message +"(" +exc.StackTrace +")"+ "\n\n" + "STACK TRACE: " + "\n" +Environment.StackTrace;
				CDebug.Debug(text);
				CDebug.Write(text);
				CDebug.SendMail("Debug report", text);
				CDebug.Show(text, CDebug.Error);
			}
			return m_pInstance;
		}
	}	

	public override void InitializePage()
	{
		try {
			// The port list is rebuilt each time the page is initialized, so ports added or
			// removed since the last time show up.
			m_pDataGrid.Rows.Clear();
			List<DataGridViewRow> pRows = new List<DataGridViewRow>();
			foreach (string sPortName in CSerialPort.GetPortNames()) {
				DataGridViewRow pRow = new DataGridViewRow();
				pRow.CreateCells(m_pDataGrid, new object[] { sPortName });
				pRows.Add(pRow);
			}
			// A USB row is added after the serial ports, because USB displays are kept under the
			// fixed port name "USB" rather than under a serial port name.
			DataGridViewRow pRow2 = new DataGridViewRow();
			pRow2.CreateCells(m_pDataGrid, new object[] { "USB" });
			pRows.Add(pRow2);
			m_pDataGrid.Rows.AddRange(pRows.ToArray());  
			if (m_pDataGrid.Rows.Count > 0) {
				// Makes the first row current, so the settings panel shows that port.
				m_pDataGrid.CurrentCell = m_pDataGrid["sPortName", 0];
			}
		} catch(Exception exc) {
			string text = exc.Message +"(" +exc.StackTrace +")"+ "\n\n" + "STACK TRACE: " + "\n" +Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}

	public override void InitializeButtons()
	{
		try {
			// The page adds no buttons of its own beyond the base ones.
			base.InitializeButtons();
		} catch(Exception exc) {
			string text = exc.Message +"(" +exc.StackTrace +")"+ "\n\n" + "STACK TRACE: " + "\n" +Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}

	public void OnValueChanged(object pSender, EventArgs pData)
	{
		try {
			// A change to any of the eleven settings controls triggers the same full save,
			// whichever value changed.
			if (pSender == m_pEnabled || pSender == m_pBaudRate || pSender == m_pDataBits || pSender == m_pParity || pSender == m_pHandshake || pSender == m_pStopBits || pSender == m_pWidth || pSender == m_pHeight || pSender == m_pType || pSender == m_pDriver || pSender == m_pTSDisplay) {
				XmlElement pNode = null;
				string[] sPortNames = CSerialPort.GetPortNames();
				string sPortName = m_pDataGrid.CurrentRow.Cells["sPortName"].Value as string;
				// Walks the stored Display nodes until it finds the one for the current port. Each
				// node visited on the way whose port is gone is switched off: a COM name missing
				// from GetPortNames, or a name starting with neither COM nor USB. Nodes after the
				// match are not checked. Example: with COM3 then COM1 stored and only COM1 present
				// and current, COM3 gets bEnabled false and the loop stops at COM1.
				for (int i=0; i<COptions.m_pOptions["Options"]["Displays"].ChildNodes.Count; i++) {
					string _sPortName = (CXml.XmlToObj(typeof(string), (COptions.m_pOptions["Options"]["Displays"].ChildNodes[i] as XmlElement).Attributes["sPortName"].Value) as string);
					bool bExists = false;
					if (_sPortName.StartsWith("COM")) {
						for (int j=0; j<sPortNames.Length; j++) {
							if (_sPortName == sPortNames[j]) {
								bExists = true;
								break;
							}
						}
					} else if (_sPortName.StartsWith("USB")) {
						bExists = true;
					}
					if (!bExists) {
						(COptions.m_pOptions["Options"]["Displays"].ChildNodes[i] as XmlElement).SetAttribute("bEnabled", CXml.ObjToXml(false));
					}
					if (_sPortName == sPortName) {
						pNode = COptions.m_pOptions["Options"]["Displays"].ChildNodes[i] as XmlElement;
						break;
					}
				}
				// A port with no stored node gets a new Display element keyed by its port name,
				// appended at the end of Options/Displays.
				if (pNode == null) {
					pNode = COptions.m_pOptions.CreateElement("Display");
					pNode.SetAttribute("sPortName", CXml.ObjToXml(sPortName));
					COptions.m_pOptions["Options"]["Displays"].AppendChild(pNode);
				}
				// bEnabled, iWidth and iHeight are written for every port. The other attributes
				// depend on the kind of port, and attributes of the other kind already on the node
				// are left as they were.
				pNode.SetAttribute("bEnabled", CXml.ObjToXml(m_pEnabled.m_pValue));
				pNode.SetAttribute("iWidth", CXml.ObjToXml(m_pWidth.m_pValue));
				pNode.SetAttribute("iHeight", CXml.ObjToXml(m_pHeight.m_pValue));
				if (sPortName.StartsWith("COM")) {
					pNode.SetAttribute("iBaudRate", CXml.ObjToXml(m_pBaudRate.m_pValue));
					pNode.SetAttribute("iDataBits", CXml.ObjToXml(m_pDataBits.m_pValue));
					pNode.SetAttribute("iParity", CXml.ObjToXml(m_pParity.m_pValue));
					pNode.SetAttribute("iHandshake", CXml.ObjToXml(m_pHandshake.m_pValue));
					pNode.SetAttribute("iStopBits", CXml.ObjToXml(m_pStopBits.m_pValue));
				} else if (sPortName.StartsWith("USB")) {
					pNode.SetAttribute("iType", CXml.ObjToXml(m_pType.m_pValue));
					pNode.SetAttribute("sDriver", CXml.ObjToXml(m_pDriver.m_pValue));
					// The path is built from the application folder at save time. SelectDisplay
					// treats any non-empty stored value as checked.
					if (m_pTSDisplay.Checked) {
						pNode.SetAttribute("sTSDisplay", CXml.ObjToXml(CManager.m_sAppFolder + "/TSDisplay.exe"));
					} else {
						pNode.SetAttribute("sTSDisplay", CXml.ObjToXml(null));
					}
				}
			   // The save comes first. SelectDisplay then reloads the controls from the node just
			   // written, and CManager rebuilds its displays afterwards.
			   COptions.SaveOptions();
				SelectDisplay();
				CManager.Instance.InitializeDisplays();
			}
		} catch(Exception exc) {
			string text = exc.Message +"(" +exc.StackTrace +")"+ "\n\n" + "STACK TRACE: " + "\n" +Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}

	public void OnSelectionChanged(object pSender, EventArgs pData)
	{
		try {
			// Only the grid's own selection changes reload the settings.
			if (pSender == m_pDataGrid) {
				SelectDisplay();
			}
		} catch(Exception exc) {
			string text = exc.Message +"(" +exc.StackTrace +")"+ "\n\n" + "STACK TRACE: " + "\n" +Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}

	/// <summary>
	/// "..." chooses the driver library of a USB display (saved by OnValueChanged). The others go to
	/// the display switched on at the current port: "Izvedi test" shows a test text, "Uvoz sekvenc"
	/// shows the escape sequences of a chosen file and sends them as they are, and each "Pošlji
	/// ASCII" button clears the display and sends the character codes of its caption.
	/// </summary>
	public override void OnSubmit(object pSender, EventArgs pData)
	{
		try {
			if (pSender == m_pDriverSearch) {
				OpenFileDialog pDialog = new OpenFileDialog();
				if (pDialog.ShowDialog() == DialogResult.OK) {
					m_pDriver.m_pValue = pDialog.FileName;
				}
			} else if (m_pDataGrid.CurrentRow != null) {
				string sPortName = m_pDataGrid.CurrentRow.Cells["sPortName"].Value as string;
				CDisplay pDisplay = null;
				// There is no break, so the last display in m_aDisplays whose port name matches is
				// used. A port with no matching display gets the warning below, and nothing is
				// sent.
				foreach (CDisplay _pDisplay in CManager.Instance.m_aDisplays) {
					if (_pDisplay.m_sPortName == sPortName) {
						pDisplay = _pDisplay;
					}
				}
				if (pDisplay == null) {
					CDebug.Show(CTranslator.Translate("PageDisplays_NOTENABLED", "Prikazovalnik na tem priključku ni vklopljen."), CDebug.Warning);
					return;
				}
				// aContent stays null only for m_pTest, which selects the text test below. The
				// import and range buttons fill it with the bytes to send.
				byte[] aContent = null;
				if (pSender == m_pImport) {
					OpenFileDialog pDialog = new OpenFileDialog();
					if (pDialog.ShowDialog() != DialogResult.OK) {
						return;
					}
					// The whole file is sent unchanged. The panel shows the file name and the
					// bytes as space-separated hex pairs, for example 41 42 for the text AB.
					aContent = System.IO.File.ReadAllBytes(pDialog.FileName);
					m_pLayout["sCommandsFilename"].Label.Text = System.IO.Path.GetFileName(pDialog.FileName);
					m_pLayout["sCommands"].Label.Text = BitConverter.ToString(aContent).Replace("-", " ");
				} else if (pSender != m_pTest) {
					// The caption is the range of codes, e.g. "40-59".
					string[] aRange = (pSender as CButton).Text.Split('-');
					int iFrom = int.Parse(aRange[0]);
					// One extra byte holds the clear code, and one more is needed because both
					// ends of the range are included. "40-59" gives 59 - 40 + 2 = 21 bytes: the
					// clear code, then 40 through 59.
					aContent = new byte[int.Parse(aRange[1]) - iFrom + 2];
					aContent[0] = CDisplay.CLEAR;
					for (int i = 1; i < aContent.Length; i++) {
						aContent[i] = (byte)(iFrom + i - 1);
					}
				}
				// Display and Send both return whether the write succeeded; on failure the
				// display's m_sLastError is added to the message.
				bool bSent = aContent == null ? pDisplay.Display(CTranslator.Translate("PageDisplays_TEST", "Test prikazovalnika"), null, sPortName, null) : pDisplay.Send(aContent);
				if (!bSent) {
					CDebug.Show(CTranslator.Translate("Manager_DISPLAYERROR", "Napaka pri priklopu prikazovalnika.") + " [" + pDisplay.m_sLastError + "]", CDebug.Error);
				}
			}
			// Reached after the driver dialog, after a send, or when no row is current. It is not
			// reached after the early returns for a missing display or a cancelled import.
			base.OnSubmit(pSender, pData);
		} catch(Exception exc) {
			string text = exc.Message +"(" +exc.StackTrace +")"+ "\n\n" + "STACK TRACE: " + "\n" +Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}

	/// <summary>
	/// Shows the settings stored in Options/Displays for the port of the current row: the serial
	/// parameters for a COM port, the display type, driver and TSDisplay.exe for USB. A port
	/// without a stored Display node shows the first entry of every list. The values are set with
	/// the controls' events disabled, so loading them saves nothing.
	/// </summary>
	public void SelectDisplay()
	{
		try {
			// With no current row, the whole settings panel is hidden.
			if (m_pDataGrid.CurrentRow == null) {
				m_pLayout["pSettings"].m_bVisible = false;
				return;
			}
			string sPortName = m_pDataGrid.CurrentRow.Cells["sPortName"].Value as string;
			XmlElement pNode = null;
			// Takes the first Display node whose sPortName matches, skipping children that are not
			// elements.
			for (int i=0; i<COptions.m_pOptions["Options"]["Displays"].ChildNodes.Count; i++) {
				XmlElement _pNode = COptions.m_pOptions["Options"]["Displays"].ChildNodes[i] as XmlElement;
				if (_pNode != null && (CXml.XmlToObj(typeof(string), _pNode.GetAttribute("sPortName")) as string) == sPortName) {
					pNode = _pNode;
					break;
				}
			}
			bool bCom = sPortName.StartsWith("COM");
			bool bUsb = sPortName.StartsWith("USB");

			// Events must be off before any value is set. Each control is wired to OnValueChanged,
			// which would otherwise save half-loaded values and call SelectDisplay again.
			m_pEnabled.m_bEventsDisabled = true;
			m_pBaudRate.m_bEventsDisabled = true;
			m_pDataBits.m_bEventsDisabled = true;
			m_pParity.m_bEventsDisabled = true;
			m_pHandshake.m_bEventsDisabled = true;
			m_pStopBits.m_bEventsDisabled = true;
			m_pWidth.m_bEventsDisabled = true;
			m_pHeight.m_bEventsDisabled = true;
			m_pType.m_bEventsDisabled = true;
			m_pDriver.m_bEventsDisabled = true;
			m_pTSDisplay.m_bEventsDisabled = true;
			// The finally switches the events back on even if reading a value throws, so the
			// controls keep saving the user's later changes.
			try {
				object pEnabled = pNode == null ? null : CXml.XmlToObj(typeof(bool), pNode.GetAttribute("bEnabled"));
				// A missing or unreadable bEnabled counts as off.
				m_pEnabled.Checked = pEnabled is bool && (bool)pEnabled;
				SelectValue(m_pBaudRate, pNode, "iBaudRate");
				SelectValue(m_pDataBits, pNode, "iDataBits");
				SelectValue(m_pParity, pNode, "iParity");
				SelectValue(m_pHandshake, pNode, "iHandshake");
				SelectValue(m_pStopBits, pNode, "iStopBits");
				SelectValue(m_pWidth, pNode, "iWidth");
				SelectValue(m_pHeight, pNode, "iHeight");
				SelectValue(m_pType, pNode, "iType");
				m_pDriver.m_pValue = pNode == null ? null : CXml.XmlToObj(typeof(string), pNode.GetAttribute("sDriver")) as string;
				string sTSDisplay = pNode == null ? null : CXml.XmlToObj(typeof(string), pNode.GetAttribute("sTSDisplay")) as string;
				m_pTSDisplay.Checked = sTSDisplay != null && sTSDisplay != "";
			} finally {
				m_pEnabled.m_bEventsDisabled = false;
				m_pBaudRate.m_bEventsDisabled = false;
				m_pDataBits.m_bEventsDisabled = false;
				m_pParity.m_bEventsDisabled = false;
				m_pHandshake.m_bEventsDisabled = false;
				m_pStopBits.m_bEventsDisabled = false;
				m_pWidth.m_bEventsDisabled = false;
				m_pHeight.m_bEventsDisabled = false;
				m_pType.m_bEventsDisabled = false;
				m_pDriver.m_bEventsDisabled = false;
				m_pTSDisplay.m_bEventsDisabled = false;
			}

			// The serial parameters are stored only for COM ports and the type, driver and
			// TSDisplay.exe only for USB (see OnValueChanged), so only those rows are shown.
			m_pLayout["iBaudRateContainer"].m_bVisible = bCom;
			m_pLayout["iDataBitsContainer"].m_bVisible = bCom;
			m_pLayout["iParityContainer"].m_bVisible = bCom;
			m_pLayout["iHandshakeContainer"].m_bVisible = bCom;
			m_pLayout["iStopBitsContainer"].m_bVisible = bCom;
			m_pLayout["iTypeContainer"].m_bVisible = bUsb;
			m_pLayout["sDriverContainer"].m_bVisible = bUsb;
			m_pLayout["pTSDisplayContainer"].m_bVisible = bUsb;
			m_pLayout["pSettings"].m_bVisible = true;
		} catch(Exception exc) {
			string text = exc.Message +"(" +exc.StackTrace +")"+ "\n\n" + "STACK TRACE: " + "\n" +Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}

	/// <summary>
	/// Selects in pComboBox the stored int value of the attribute sAttribute, or the first entry
	/// when the node or the attribute is missing.
	/// </summary>
	void SelectValue(CComboBox pComboBox, XmlElement pNode, string sAttribute)
	{
		// Resetting to entry 0 first means a value missing from this node never leaves the
		// previous port's choice showing.
		pComboBox.SelectedIndex = 0;
		object pValue = pNode == null ? null : CXml.XmlToObj(typeof(int), pNode.GetAttribute(sAttribute));
		// Only a parsed int is applied; a missing or non-numeric attribute keeps entry 0.
		if (pValue is int) {
			pComboBox.m_pValue = pValue;
		}
	}

	protected override void Dispose(bool bDispose)
	{
		// DisposeObject runs first, and the finally makes sure the base is disposed even if it
		// throws.
		if (bDispose) {	
			try {
				DisposeObject();
			} finally {
				base.Dispose(true);
			}
		} else {
			base.Dispose(false);
		}
	}
}
