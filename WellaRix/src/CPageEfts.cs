//========================================
// SYSTEM
//========================================
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;


//========================================
// THIS
//========================================
internal partial class CPageEfts: CPage
{
	//========================================
	// Instance
	//========================================
	public static CPageEfts m_pInstance;


	//========================================
	// CONTROLS
	//========================================
	public CPanel		m_pLayout;
	/// <summary>
	/// Read-only grid with one row for each of the five terminal slots; the hidden iEft cell of the
	/// current row chooses which stored Eft element the settings controls show and save.
	/// </summary>
	public CDataGridView	m_pDataGrid;
	/// <summary>
	/// When unchecked, InitializeContainers hides every row except this switch, and the terminal's
	/// sType cell in the grid is cleared.
	/// </summary>
	public CCheckBox	m_pEnabled;
	/// <summary>
	/// Its value is null while the prompt item is selected, so a terminal with no type shows
	/// neither the serial rows nor the address rows.
	/// </summary>
	public CComboBox	m_pType;
	public CComboBox	m_pPortName;
	public CComboBox	m_pBaudRate;
	public CComboBox	m_pDataBits;
	public CComboBox	m_pParity;
	public CComboBox	m_pHandshake;
	public CComboBox	m_pStopBits;
	/// <summary>
	/// Refilled by InitializeEft on each selection from the server's payment list, keeping only the
	/// EFT payments, so its items depend on the last successful request.
	/// </summary>
	public CComboBox	m_pPayment;
	public CCheckBox	m_pLogging;
	public CCheckBox	m_pSimulator;
	public CButton		m_pTest;
	/// <summary>
	/// Amount for the test sale and void only; it is not wired to OnValueChanged, so it is never
	/// stored and keeps its value across terminal selections.
	/// </summary>
	public CTextBox		m_pAmount;
	public CCheckBox	m_pCashier;
	public CTextBox		m_pAddress;
	public CComboBox	m_pLanguage;
	public CTextBox		m_pTerminalId;


	//========================================
	// CPageEfts
	//========================================
	public CPageEfts()
	{
		// A failure anywhere in construction is reported through CDebug and swallowed, so the page
		// can be left partly built with some controls still null.
		try
		{
			//----------------
			// Initialize
			//----------------
			if(m_pInstance != null)
				return;
			// Set before anything else, so the Instance getter returns this object even if a later
			// step throws; a second page built afterwards returns above with no layout or
			// controls.
			m_pInstance=this;
			//----------------
			// General
			//----------------
			Color	cBackgroundColor=Color.White;
			BackColor=cBackgroundColor;
			Text=CTranslator.Translate("PageEfts_4BBF1D34", "EFT");
			//---------------- 
			// Layout
			//----------------
			m_pLayout=new CPanel();
			// Every element the code later reaches as m_pLayout["id"] is declared here; the
			// settings column and all conditional rows start hidden (display: none) until
			// InitializeContainers switches them on; most translated labels go through CXml.Escape
			// before being joined into the markup.
			m_pLayout.Initialize(
					"<table>" +
					   "<tr height=\"*\">" +
						 "<td id=\"pDataGrid\" width=\"260px\">" +
						 "</td>" +
						 "<td width=\"*\" id=\"pSettingsContainer\" style=\"display: none\">" +
				  	 "<table>" +
						   "<tr height=\"20px\">" +
						      "<td width=\"140px\">" + CXml.Escape(CTranslator.Translate("PageEfts_ENABLED", "Vklopljen")) + "</td>" +
						      "<td width=\"150px\" id=\"bEnabled\"></td>" +
						   "</tr>" +
						   "<tr height=\"*\" id=\"pSettings\">" +
						      "<td width=\"*\">" +
							 "<table>" +
						            "<tr height=\"22px\" id=\"pTypeContainer\" style=\"display: none\">" +
						               "<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageEfts_4BD0C6F8", "Tip terminala")) + "</td>" +
						               "<td width=\"130px\" id=\"iType\"></td>" +
						            "</tr>" +
									"<tr height=\"22px\" id=\"pPortNameContainer\" style=\"display: none\">" +
									   "<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageEfts_509D10A7", "Serijski port")) + "</td>" +
									   "<td width=\"130px\" id=\"sPortName\"></td>" +
									"</tr>" +
						            "<tr height=\"22px\" id=\"pAddressContainer\" style=\"display: none\">" +
						               "<td width=\"180px\">" + CTranslator.Translate("PageEfts_50735283", "Naslov") + "</td>" +
						               "<td width=\"180px\" id=\"sAddress\"></td>" +
						            "</tr>" +
						            "<tr height=\"22px\" id=\"pTerminalIdContainer\" style=\"display: none\">" +
						               "<td width=\"180px\">" + CTranslator.Translate("PageEfts_50741CF3", "ID terminala") + "</td>" +
						               "<td width=\"40px\" id=\"iTerminalId\"></td>" +
						            "</tr>" +
									"<tr height=\"22px\" id=\"pBaudRateContainer\" style=\"display: none\">" +
									   "<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageEfts_4BD0C6FB", "Baud Rate")) + "</td>" +
									   "<td width=\"130px\" id=\"iBaudRate\"></td>" +
									"</tr>" +
									"<tr height=\"22px\" id=\"pDataBitsContainer\" style=\"display: none\">" +
									   "<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageEfts_4BD0C6FE", "Data Bits")) + "</td>" +
									   "<td width=\"130px\" id=\"iDataBits\"></td>" +
									"</tr>" +
									"<tr height=\"22px\" id=\"pParityContainer\" style=\"display: none\">" +
									   "<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageEfts_4BD0C701", "Parity")) + "</td>" +
									   "<td width=\"130px\" id=\"iParity\"></td>" +
									"</tr>" +
									"<tr height=\"22px\" id=\"pHandshakeContainer\" style=\"display: none\">" +
									   "<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageEfts_4BD0C704", "Handshake")) + "</td>" +
									   "<td width=\"130px\" id=\"iHandshake\"></td>" +
									"</tr>" +
									"<tr height=\"22px\" id=\"pStopBitsContainer\" style=\"display: none\">" +
									   "<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageEfts_4BD0C707", "Stop Bits")) + "</td>" +
									   "<td width=\"130px\" id=\"iStopBits\"></td>" +
									"</tr>" +
									"<tr height=\"22px\" id=\"pCashierContainer\" style=\"display: none\">" +
									   "<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageEfts_4E2D685F", "Pošiljaj blagajnika")) + "</td>" +
									   "<td width=\"130px\" id=\"bCashier\"></td>" +
									"</tr>" +
									"<tr height=\"22px\" id=\"pPaymentContainer\" style=\"display: none\">" +
									   "<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageEfts_4BD0C70A", "Način plačila")) + "</td>" +
									   "<td width=\"130px\" id=\"iPayment\"></td>" +
									"</tr>" +
						            "<tr height=\"20px\" id=\"pLoggingContainer\" style=\"display: none\">" +
						               "<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageEfts_4BD0C70E", "Logiranje kom.")) + "</td>" +
						               "<td width=\"130px\" id=\"bLogging\"></td>" +
						            "</tr>" +
						            "<tr height=\"20px\" id=\"pSimulatorContainer\" style=\"display: none\">" +
						               "<td width=\"180px\">" + "DBG: Simulator" + "</td>" +
						               "<td width=\"130px\" id=\"bSimulator\"></td>" +
						            "</tr>" +
									"<tr height=\"22px\" id=\"pLanguageContainer\" style=\"display: none\">" +
									   "<td width=\"180px\">" + CTranslator.Translate("PageEfts_50759215", "Jezik izpisov") + "</td>" +
									   "<td width=\"130px\" id=\"sLanguage\"></td>" +
									"</tr>" +
						            "<tr height=\"20px\">" +
						               "<td width=\"*\"></td>" +
						            "</tr>" +
						            "<tr height=\"22px\" id=\"pAmountContainer\" style=\"display: none\">" +
						               "<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageEfts_4FC61DD4", "Znesek testa terminala")) + "</td>" +
						               "<td width=\"40px\" id=\"pAmount\"></td>" +
						               "<td width=\"40px\">" + "EUR" + "</td>" +
						            "</tr>" +
						            "<tr height=\"22px\" id=\"pTestContainer\" style=\"display: none\">" +
						               "<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageEfts_4E563F93", "Test terminala")) + "</td>" +
						               "<td width=\"130px\" id=\"pTest\"></td>" +
						               "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageEfts_4E046426", "Test bo naredil transakcijo in jo nato storniral.")) + "</td>" +
						            "</tr>" +
						            "<tr height=\"20px\">" +
						               "<td width=\"*\"></td>" +
						            "</tr>" +
						            "<tr height=\"40px\" id=\"pNoticeContainer\" style=\"display: none\">" +
						               "<td width=\"*\" id=\"pNotice\"></td>" +
						            "</tr>" +
							 "</table>" +
						      "</td>" +
						   "</tr>" +
						"</table>" +
						"</td>" +
					   "</tr>" +
					"</table>"
				);
			//----------------
			Controls.Add(m_pLayout);
			//================
			// PANEL LEFT
			//================
			//----------------
			// Enabled
			//----------------
			m_pEnabled=new CCheckBox();
			// Every settings control is wired to the same OnValueChanged, which rewrites all
			// attributes of the selected terminal at once, so any change saves the whole form.
			m_pEnabled.ValueChanged+=OnValueChanged;
			m_pLayout["bEnabled"].Controls.Add(m_pEnabled);
			//----------------
			// Port Name
			//----------------
			m_pPortName=new CComboBox();
			m_pPortName.ValueChanged+=OnValueChanged;
			m_pLayout["sPortName"].Controls.Add(m_pPortName);
			//---------------
			// Address
			//---------------
			m_pAddress=new CTextBox(typeof(string));
			m_pAddress.m_bCapsLock=false;
			m_pAddress.ValueChanged+=OnValueChanged;
			m_pLayout["sAddress"].Controls.Add(m_pAddress);
			//---------------
			// Language
			//---------------
			m_pLanguage=new CComboBox();
			// Item values are the language codes stored in sLanguage; the display texts are what
			// the list is sorted by.
			m_pLanguage.Items.Add(new CComboBoxItem("en", CTranslator.Translate("PageEfts_507593AC", "Angleški")));
			m_pLanguage.Items.Add(new CComboBoxItem("de", CTranslator.Translate("PageEfts_507593AE", "Nemški")));
			m_pLanguage.Items.Add(new CComboBoxItem("fr", CTranslator.Translate("PageEfts_507593AF", "Francoski")));
			m_pLanguage.Items.Add(new CComboBoxItem("sp", CTranslator.Translate("PageEfts_507593B0", "Španski")));
			m_pLanguage.Items.Add(new CComboBoxItem("it", CTranslator.Translate("PageEfts_507593B1", "Italijanski")));
			m_pLanguage.Items.Add(new CComboBoxItem("sl", CTranslator.Translate("PageEfts_507593B2", "Slovenski")));
			m_pLanguage.Items.Add(new CComboBoxItem("pl", CTranslator.Translate("PageEfts_50759547", "Polski")));
			m_pLanguage.Items.Add(new CComboBoxItem("hu", CTranslator.Translate("PageEfts_50759548", "Madžarski")));
			m_pLanguage.Items.Add(new CComboBoxItem("hr", CTranslator.Translate("PageEfts_50759549", "Hrvaški")));
			m_pLanguage.Items.Add(new CComboBoxItem("cs", CTranslator.Translate("PageEfts_5075954A", "Češki")));
			m_pLanguage.Items.Add(new CComboBoxItem("sk", CTranslator.Translate("PageEfts_5075954B", "Slovaški")));
			m_pLanguage.Items.Add(new CComboBoxItem("ro", CTranslator.Translate("PageEfts_5075954C", "Romunski")));
			m_pLayout["sLanguage"].Controls.Add(m_pLanguage);
			// Turning Sorted on and then off orders the twelve items once by display text, so the
			// prompt inserted next at index 0 stays first rather than being sorted in among them.
			m_pLanguage.Sorted=true;
			m_pLanguage.Sorted=false;
			m_pLanguage.Items.Insert(0, new CComboBoxItem(null, CTranslator.Translate("PageEfts_5075941B", "Izberite jezik")));
			// The prompt is selected before the handler is attached, so this initial selection
			// raises nothing to save.
			m_pLanguage.SelectedIndex=0;
			m_pLanguage.ValueChanged+=OnValueChanged;
			//---------------
			// Terminal ID
			//---------------
			m_pTerminalId=new CTextBox(typeof(Int32));
			m_pTerminalId.ValueChanged+=OnValueChanged;
			m_pLayout["iTerminalId"].Controls.Add(m_pTerminalId);
			//================
			// PANEL GRID
			//================
			//----------------
			// Create
			//----------------
			m_pDataGrid=new CDataGridView();
			// Rows cannot be added, removed or edited, so the grid keeps exactly the five rows
			// built below and iEft stays in 0 to 4.
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows=false;
			m_pDataGrid.AllowUserToResizeRows=false;
			m_pDataGrid.ReadOnly=true;
			// Selecting a row loads that terminal's stored settings into the controls via
			// OnSelectionChanged and InitializeEft.
			m_pDataGrid.SelectionChanged+=OnSelectionChanged;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			//----------------
			// Fill
			//----------------
			CDataGridViewTextBoxColumn	pDataGridColumnEft=new CDataGridViewTextBoxColumn("iEft", "iEft", typeof(Int32), null);
			pDataGridColumnEft.Visible=false;
			m_pDataGrid.Columns.Add(pDataGridColumnEft);
			//
			CDataGridViewTextBoxColumn	pDataGridColumnTitle=new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PageEfts_50733715", "Terminal"), typeof(String), null);
			pDataGridColumnTitle.Width=70;
			m_pDataGrid.Columns.Add(pDataGridColumnTitle);
			// sType has an empty header and fills the remaining width; InitializeContainers writes
			// the chosen type's text into it for a terminal that is on.
			CDataGridViewTextBoxColumn	pDataGridColumnName=new CDataGridViewTextBoxColumn("sType", "", typeof(String), null);
			pDataGridColumnName.m_bFill=true;
			m_pDataGrid.Columns.Add(pDataGridColumnName);
			//=======================
			// PROPERTIES
			//=======================
			//---------------
			// Type
			//---------------
			m_pType=new CComboBox();
			m_pLayout["iType"].Controls.Add(m_pType);
			// The prompt carries a null value, so m_pValue stays null until a real type is picked.
			m_pType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageEfts_5073374F", "Izberite tip terminala")));
			m_pType.Items.Add(new CComboBoxItem(1, "Hypercom"));
			m_pType.Items.Add(new CComboBoxItem(2, "Xenta"));
			// Selection is made before the handler is attached; the same order is used for the
			// serial lists below so that setting their defaults saves nothing.
			m_pType.SelectedIndex=0;
			m_pType.ValueChanged+=OnValueChanged;
			//---------------
			// Baud Rate
			//---------------
			m_pBaudRate=new CComboBox();
			m_pLayout["iBaudRate"].Controls.Add(m_pBaudRate);
			//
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
			//
			m_pBaudRate.SelectedIndex=0;
			m_pBaudRate.ValueChanged+=OnValueChanged;
			//---------------
			// DataBits
			//---------------
			m_pDataBits=new CComboBox();
			m_pLayout["iDataBits"].Controls.Add(m_pDataBits);
			//
			m_pDataBits.Items.Add(new CComboBoxItem(5, "5"));
			m_pDataBits.Items.Add(new CComboBoxItem(6, "6"));
			m_pDataBits.Items.Add(new CComboBoxItem(7, "7"));
			m_pDataBits.Items.Add(new CComboBoxItem(8, "8"));
			//
			m_pDataBits.SelectedIndex=0;
			m_pDataBits.ValueChanged+=OnValueChanged;
			//---------------
			// Parity
			//---------------
			m_pParity=new CComboBox();
			m_pLayout["iParity"].Controls.Add(m_pParity);
			//
			m_pParity.Items.Add(new CComboBoxItem(0, "None"));
			m_pParity.Items.Add(new CComboBoxItem(2, "Even"));
			m_pParity.Items.Add(new CComboBoxItem(1, "Odd"));
			m_pParity.Items.Add(new CComboBoxItem(3, "Mark"));
			m_pParity.Items.Add(new CComboBoxItem(4, "Space"));
			//
			m_pParity.SelectedIndex=0;
			m_pParity.ValueChanged+=OnValueChanged;
			//------------------
			// Handshake
			//------------------
			m_pHandshake=new CComboBox();
			m_pLayout["iHandshake"].Controls.Add(m_pHandshake);
			//
			m_pHandshake.Items.Add(new CComboBoxItem(0, "None"));
			m_pHandshake.Items.Add(new CComboBoxItem(2, "RTS"));
			m_pHandshake.Items.Add(new CComboBoxItem(1, "XON/XOFF"));
			m_pHandshake.Items.Add(new CComboBoxItem(3, "RTS, XON/XOFF"));
			//
			m_pHandshake.SelectedIndex=0;
			m_pHandshake.ValueChanged+=OnValueChanged;
			//------------------
			// StopBits
			//------------------
			m_pStopBits=new CComboBox();
			m_pLayout["iStopBits"].Controls.Add(m_pStopBits);
			//
			m_pStopBits.Items.Add(new CComboBoxItem(1, "1"));
			m_pStopBits.Items.Add(new CComboBoxItem(3, "1.5"));
			m_pStopBits.Items.Add(new CComboBoxItem(2, "2"));
			//
			m_pStopBits.SelectedIndex=0;
			m_pStopBits.ValueChanged+=OnValueChanged;
			//---------------
			// Cashier
			//---------------
			m_pCashier=new CCheckBox();
			m_pLayout["bCashier"].Controls.Add(m_pCashier);
			m_pCashier.ValueChanged+=OnValueChanged;
			//---------------
			// Payment
			//---------------
			m_pPayment=new CComboBox();
			// Starts empty; InitializeEft adds the prompt and the EFT payments each time a
			// terminal is selected.
			m_pLayout["iPayment"].Controls.Add(m_pPayment);
			m_pPayment.ValueChanged+=OnValueChanged;
			//---------------
			// Logging
			//---------------
			m_pLogging=new CCheckBox();
			m_pLogging.ValueChanged+=OnValueChanged;
			m_pLayout["bLogging"].Controls.Add(m_pLogging);
			//---------------
			// Simulator
			//---------------
			m_pSimulator=new CCheckBox();
			m_pSimulator.ValueChanged+=OnValueChanged;
			m_pLayout["bSimulator"].Controls.Add(m_pSimulator);
			//---------------
			// Test
			//---------------
			m_pTest=new CButton();
			m_pTest.Text=CTranslator.Translate("PageEfts_4D22D976", "Izvedi test");
			// The button goes through OnSubmit, not OnValueChanged, so pressing it saves nothing
			// and runs Test only while this page is selected.
			m_pTest.Submit+=OnSubmit;
			m_pLayout["pTest"].Controls.Add(m_pTest);
			//---------------
			// Amount
			//---------------
			m_pAmount=new CTextBox(typeof(Decimal));
			// Shown with two decimals and starting at 1, so a test runs for 1.00 unless the user
			// changes it.
			m_pAmount.m_sFormat="N2";
			m_pAmount.m_pValue=(Decimal)1;
			m_pLayout["pAmount"].Controls.Add(m_pAmount);
			//================
			// FILL
			//================
			ArrayList			pRows=new ArrayList();
			// Builds five rows whose cells follow column order: iEft, then the title; for example
			// iIndex 2 gives iEft 2 and the title "Terminal 3".
			for(Int32 iIndex=0; iIndex < 5; iIndex+=1)
			{
				DataGridViewRow	pRow=new DataGridViewRow();
				pRow.CreateCells(m_pDataGrid, iIndex, CTranslator.Translate("PageEfts_5073226D", "Terminal")+" "+(iIndex+1));
				pRows.Add(pRow);
			}
			// All rows are added in one call from the ArrayList converted to a DataGridViewRow
			// array.
			m_pDataGrid.Rows.AddRange((DataGridViewRow[])pRows.ToArray(typeof(DataGridViewRow)));
			//
		}
		catch(Exception pException)
		{
			// Every handler in this class reports failures the same way: the message, the
			// exception's stack trace and the current stack are joined and passed to CDebug's
			// Debug, Write, SendMail and Show, and the exception is not rethrown.
			String sException=pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/// <summary>
	/// Lazily builds the single page; the constructor itself stores the instance, so the assignment
	/// here only repeats it.
	/// </summary>
	public static CPageEfts Instance
	{
		get
		{
			try
			{
				if(m_pInstance == null)
					m_pInstance=new CPageEfts();
			}
			catch(Exception pException)
			{
				String sException=pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sException);
				CDebug.Write(sException);
				CDebug.SendMail("Debug report", sException);
				CDebug.Show(sException, CDebug.Error);
			}
			// Can return null only when the constructor threw before reaching its own assignment.
			return m_pInstance;
		}
	}


	//========================================
	// InitializeButtons
	//========================================
	public override void InitializeButtons()
	{
		try
		{
            // Defers entirely to the base class; any exception is reported rather than thrown.
            base.InitializeButtons();
		}
		catch(Exception pException)
		{
			String sException=pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}


	//========================================
	// OnSelectionChanged
	//========================================
	public void OnSelectionChanged(Object pSender, EventArgs pArgs)
	{
		try
		{
			// Other senders are ignored; a change of grid selection reloads the form from the
			// stored settings.
			if(pSender == m_pDataGrid)
				this.InitializeEft();
		}
		catch(Exception pException)
		{
			String sException=pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/// <summary>
	/// Acts only while this page is the parent's selected page; the test button runs Test first,
	/// then every sender, including the test button, is passed on to the base handler.
	/// </summary>
	public override void OnSubmit(Object pSender, EventArgs pArgs)
	{
		try
		{
			//----------------
			// Check State
			//----------------
			if(m_pParent == null || m_pParent.SelectedPage != this)
				return;
			//----------------
			// Test
			//----------------
			if(pSender == m_pTest)
				this.Test();
			//----------------
			// Others
			//----------------
			base.OnSubmit(pSender, pArgs);
		}
		catch(Exception pException)
		{
			String sException=pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}


	//========================================
	// InitializeEft
	//========================================
	/// <summary>
	/// Shows the selected terminal's settings (Options/Efts/Eft with its iEft; the controls'
	/// defaults where none are stored): the payment methods that can be bound to it are the EFT
	/// payments (Payment iType 1), the port list is the machine's ports with the stored one. The
	/// rows shown follow the terminal's state and type.
	/// </summary>
	public void InitializeEft()
	{
		try
		{
			// With no current row there is no terminal to show, so the whole settings column is
			// hidden.
			if(m_pDataGrid.CurrentRow == null)
			{
				m_pLayout["pSettingsContainer"].m_bVisible=false;
				return;
			}
			// Looked up without creating, so merely browsing a terminal adds nothing to the
			// options; pEft is null for a slot never changed.
			System.Xml.XmlElement	pEft=GetEft((int)m_pDataGrid.CurrentRow.Cells["iEft"].Value, false);
			// Filling the controls raises their ValueChanged; nothing is saved meanwhile.
			m_bInitializeEft=true;
			// The finally below resets m_bInitializeEft even when filling fails, so later user
			// changes are still saved.
			try
			{
				//----------------
				// Ports
				//----------------
				string	sPortName=pEft == null ? null : CXml.XmlToObj(typeof(string), pEft.GetAttribute("sPortName")) as string;
				// The port list is rebuilt from the machine's serial ports on each selection.
				m_pPortName.Items.Clear();
				m_pPortName.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageEfts_PORTSELECT", "Izberite port")));
				foreach(string sPort in System.IO.Ports.SerialPort.GetPortNames())
					m_pPortName.Items.Add(new CComboBoxItem(sPort, sPort));
				// A stored port not present on this machine is appended after the machine's ports
				// so the stored setting can still be shown; for example a stored COM7 missing from
				// GetPortNames becomes the last item, and FindStringExact matches on display text,
				// which equals the port name here.
				if(sPortName != null && m_pPortName.FindStringExact(sPortName) < 0)
					m_pPortName.Items.Add(new CComboBoxItem(sPortName, sPortName));
				//----------------
				// Payments
				//----------------
				m_pPayment.Items.Clear();
				// The prompt's null value lets a terminal with no bound payment show the prompt.
				m_pPayment.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageEfts_PAYMENTSELECT", "Izberite način plačila")));
				CCommunicationDocument	pRequest=new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPayments"));
				pRequest["Packet"]["GetPayments"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
				// Asks the server for its payment methods in the registry language; if no document
				// comes back, only the prompt remains and a stored iPayment has no matching item.
				CCommunicationDocument	pResponse=CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				if(pResponse != null)
				{
					foreach(System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
					{
						System.Xml.XmlElement	pPayment=pNode as System.Xml.XmlElement;
						// Types are compared as serialized strings, so only Payment elements whose
						// iType text equals the serialized CCommon.PAYMENT_EFT are listed, each
						// keyed by its iPayment and titled by sTitle.
						if(pPayment != null && pPayment.Name == "Payment" && pPayment.GetAttribute("iType") == CXml.ObjToXml(CCommon.PAYMENT_EFT))
							m_pPayment.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pPayment.GetAttribute("iPayment")), pPayment.GetAttribute("sTitle")));
					}
				}
				//----------------
				// Values
				//----------------
				m_pEnabled.m_pValue=pEft != null && CXml.XmlToObj(typeof(bool), pEft.GetAttribute("bEnabled")) as bool? == true;
				m_pType.m_pValue=pEft == null ? null : CXml.XmlToObj(typeof(int), pEft.GetAttribute("iType"));
				m_pPortName.m_pValue=sPortName;
				m_pAddress.m_pValue=pEft == null ? null : CXml.XmlToObj(typeof(string), pEft.GetAttribute("sAddress"));
				m_pTerminalId.m_pValue=pEft == null ? null : CXml.XmlToObj(typeof(int), pEft.GetAttribute("iTerminalId"));
				// The serial settings are read as a group, keyed on iBaudRate alone; a terminal
				// saved before any serial choice falls back to each list's first item.
				if(pEft != null && pEft.GetAttribute("iBaudRate") != "")
				{
					m_pBaudRate.m_pValue=CXml.XmlToObj(typeof(int), pEft.GetAttribute("iBaudRate"));
					m_pDataBits.m_pValue=CXml.XmlToObj(typeof(int), pEft.GetAttribute("iDataBits"));
					m_pParity.m_pValue=CXml.XmlToObj(typeof(int), pEft.GetAttribute("iParity"));
					m_pHandshake.m_pValue=CXml.XmlToObj(typeof(int), pEft.GetAttribute("iHandshake"));
					m_pStopBits.m_pValue=CXml.XmlToObj(typeof(int), pEft.GetAttribute("iStopBits"));
				}
				else
				{
					// Resets to 300, 5, None, None and 1, the same defaults the constructor
					// selects.
					m_pBaudRate.SelectedIndex=0;
					m_pDataBits.SelectedIndex=0;
					m_pParity.SelectedIndex=0;
					m_pHandshake.SelectedIndex=0;
					m_pStopBits.SelectedIndex=0;
				}
				// Cashier, logging and simulator use the same false-when-missing rule as bEnabled.
				m_pCashier.m_pValue=pEft != null && CXml.XmlToObj(typeof(bool), pEft.GetAttribute("bCashier")) as bool? == true;
				m_pPayment.m_pValue=pEft == null ? null : CXml.XmlToObj(typeof(int), pEft.GetAttribute("iPayment"));
				m_pLogging.m_pValue=pEft != null && CXml.XmlToObj(typeof(bool), pEft.GetAttribute("bLogging")) as bool? == true;
				m_pSimulator.m_pValue=pEft != null && CXml.XmlToObj(typeof(bool), pEft.GetAttribute("bSimulator")) as bool? == true;
				m_pLanguage.m_pValue=pEft == null ? null : CXml.XmlToObj(typeof(string), pEft.GetAttribute("sLanguage"));
			}
			finally
			{
				// Reset here rather than after the try, so an exception while filling cannot leave
				// the page ignoring every later change.
				m_bInitializeEft=false;
			}
			// Runs after the flag is cleared and only on success, so the visible rows and the
			// grid's sType cell match the values just loaded.
			InitializeContainers();
		}
		catch(Exception pException)
		{
			String sException=pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	private bool m_bInitializeEft;


	//========================================
	// InitializeContainers
	//========================================
	/// <summary>
	/// A selected terminal shows its switch; a terminal that is on shows its type, payment,
	/// logging, simulator and test; a Hypercom its serial port and its settings and whether the
	/// cashier is sent, a Xenta its service's address and the slips' language; both the terminal ID.
	/// </summary>
	private void InitializeContainers()
	{
		// Only a checked box counts as on; a null value counts as off.
		bool	bEnabled=m_pEnabled.m_pValue as bool? == true;
		int?	iType=m_pType.m_pValue as int?;
		// A type only matters while the terminal is on, so the two type flags are false for any
		// terminal that is off, whatever its stored type.
		bool	bHypercom=bEnabled && iType == (int)EftType.Hypercom;
		bool	bXenta=bEnabled && iType == (int)EftType.Xenta;
		// The list shows the type of each terminal that is on.
		m_pDataGrid.CurrentRow.Cells["sType"].Value=bEnabled && m_pType.SelectedIndex > 0 ? m_pType.Text : null;
		// Needs CurrentRow to be non-null; both callers return earlier when there is none.
		m_pLayout["pSettingsContainer"].m_bVisible=true;
		// The type row follows the switch alone, so a terminal that is on but has no type shows
		// its type, payment, logging and simulator rows but no connection rows, test amount or
		// test button.
		m_pLayout["pTypeContainer"].m_bVisible=bEnabled;
		m_pLayout["pPortNameContainer"].m_bVisible=bHypercom;
		m_pLayout["pBaudRateContainer"].m_bVisible=bHypercom;
		m_pLayout["pDataBitsContainer"].m_bVisible=bHypercom;
		m_pLayout["pParityContainer"].m_bVisible=bHypercom;
		m_pLayout["pHandshakeContainer"].m_bVisible=bHypercom;
		m_pLayout["pStopBitsContainer"].m_bVisible=bHypercom;
		m_pLayout["pCashierContainer"].m_bVisible=bHypercom;
		m_pLayout["pAddressContainer"].m_bVisible=bXenta;
		m_pLayout["pLanguageContainer"].m_bVisible=bXenta;
		// The terminal ID, test amount and test button appear for either type, the serial rows and
		// cashier only for the serial type, and the address and slip language only for the address
		// type.
		m_pLayout["pTerminalIdContainer"].m_bVisible=bHypercom || bXenta;
		m_pLayout["pPaymentContainer"].m_bVisible=bEnabled;
		m_pLayout["pLoggingContainer"].m_bVisible=bEnabled;
		m_pLayout["pSimulatorContainer"].m_bVisible=bEnabled;
		m_pLayout["pAmountContainer"].m_bVisible=bHypercom || bXenta;
		m_pLayout["pTestContainer"].m_bVisible=bHypercom || bXenta;
	}


	//========================================
	// OnValueChanged
	//========================================
	/// <summary>
	/// Every change of a setting is saved at once into the selected terminal's
	/// Options/Efts/Eft (created on the first change) and the rows shown follow it.
	/// </summary>
	public void OnValueChanged(Object pSender, EventArgs pArgs)
	{
		try
		{
			// Ignores the events raised while InitializeEft fills the controls, and changes made
			// with no terminal selected.
			if(m_bInitializeEft || m_pDataGrid.CurrentRow == null)
				return;
			// Created on the first change, so a slot gets its Eft element only once the user edits
			// it.
			System.Xml.XmlElement	pEft=GetEft((int)m_pDataGrid.CurrentRow.Cells["iEft"].Value, true);
			// Booleans are normalised to true or false; the other controls are serialized as they
			// are, null included, so all attributes are rewritten and values for the hidden type's
			// rows are kept.
			pEft.SetAttribute("bEnabled", CXml.ObjToXml(m_pEnabled.m_pValue as bool? == true));
			pEft.SetAttribute("iType", CXml.ObjToXml(m_pType.m_pValue));
			pEft.SetAttribute("sPortName", CXml.ObjToXml(m_pPortName.m_pValue));
			pEft.SetAttribute("sAddress", CXml.ObjToXml(m_pAddress.m_pValue));
			pEft.SetAttribute("iTerminalId", CXml.ObjToXml(m_pTerminalId.m_pValue));
			pEft.SetAttribute("iBaudRate", CXml.ObjToXml(m_pBaudRate.m_pValue));
			pEft.SetAttribute("iDataBits", CXml.ObjToXml(m_pDataBits.m_pValue));
			pEft.SetAttribute("iParity", CXml.ObjToXml(m_pParity.m_pValue));
			pEft.SetAttribute("iHandshake", CXml.ObjToXml(m_pHandshake.m_pValue));
			pEft.SetAttribute("iStopBits", CXml.ObjToXml(m_pStopBits.m_pValue));
			pEft.SetAttribute("bCashier", CXml.ObjToXml(m_pCashier.m_pValue as bool? == true));
			pEft.SetAttribute("iPayment", CXml.ObjToXml(m_pPayment.m_pValue));
			pEft.SetAttribute("bLogging", CXml.ObjToXml(m_pLogging.m_pValue as bool? == true));
			pEft.SetAttribute("bSimulator", CXml.ObjToXml(m_pSimulator.m_pValue as bool? == true));
			pEft.SetAttribute("sLanguage", CXml.ObjToXml(m_pLanguage.m_pValue));
			// Each change is written to disk at once; GetEft only changes the document in memory.
			COptions.SaveOptions();
			// Redrawn after saving, so switching the terminal on or changing its type shows or
			// hides rows immediately.
			InitializeContainers();
		}
		catch(Exception pException)
		{
			String sException=pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}


	//========================================
	// Test
	//========================================
	/// <summary>
	/// "Test bo naredil transakcijo in jo nato storniral": a sale of the test amount on the
	/// selected terminal, then the void of that transaction. The outcome is shown.
	/// </summary>
	public void Test()
	{
		try
		{
			// Needs a selected terminal; without one the button does nothing.
			if(m_pDataGrid.CurrentRow == null)
				return;
			// Uses the stored settings, not the form, so the test runs on what OnValueChanged last
			// saved.
			System.Xml.XmlElement	pEft=GetEft((int)m_pDataGrid.CurrentRow.Cells["iEft"].Value, false);
			// A non-decimal value in the amount box counts as 0 and is rejected by the check
			// below.
			decimal					iAmount=m_pAmount.m_pValue is decimal ? (decimal)m_pAmount.m_pValue : 0;
			EftEventArgs.Response	pResponse;
			string					sError;
			// A slot never changed or an amount of 0 or less stops here with a message and no
			// transaction.
			if(pEft == null || iAmount <= 0)
			{
				CDebug.Show(CTranslator.Translate("PageEfts_TESTNOTSET", "Terminal ali znesek testa ni nastavljen."), CDebug.Error);
				return;
			}
			// The sale runs with transaction id 0 and no cashier value, so Transaction sends
			// cashier 1 for this terminal.
			if(Transaction(pEft, EftTransactionType.Sale, iAmount, 0, null, out pResponse, out sError) == false)
			{
				CDebug.Show(CTranslator.Translate("PageEfts_TESTSALEFAILED", "Test terminala ni uspel.") + (sError == null ? "" : " [" + sError + "]"), CDebug.Error);
				return;
			}
			// The void refers to the sale through the transaction number from the sale's response;
			// pResponse is overwritten by the void's response once this call returns.
			if(Transaction(pEft, EftTransactionType.Void, iAmount, pResponse.m_iTransactionNumber, null, out pResponse, out sError) == false)
			{
				CDebug.Show(CTranslator.Translate("PageEfts_TESTVOIDFAILED", "Stornacija testne transakcije ni uspela.") + (sError == null ? "" : " [" + sError + "]"), CDebug.Error);
				return;
			}
			// Reached only when both the sale and its void completed.
			CDebug.Show(CTranslator.Translate("PageEfts_TESTOK", "Test terminala je uspel."), CDebug.Notice);
		}
		catch(Exception pException)
		{
			String sException=pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}


	//========================================
	// GetEft
	//========================================
	/// <summary>
	/// The stored settings of terminal iEft (Options/Efts/Eft@iEft, 0 to 4); with bCreate they are
	/// made when missing.
	/// </summary>
	public static System.Xml.XmlElement GetEft(int iEft, bool bCreate)
	{
		// Assumes the options document has an Options root; only the Efts element under it is
		// created on demand.
		System.Xml.XmlElement	pEfts=COptions.m_pOptions["Options"]["Efts"];
		if(pEfts == null)
		{
			if(bCreate == false)
				return null;
			// With bCreate a missing Efts element is appended to Options so the new Eft has a
			// parent.
			pEfts=COptions.m_pOptions["Options"].AppendChild(COptions.m_pOptions.CreateElement("Efts")) as System.Xml.XmlElement;
		}
		foreach(System.Xml.XmlNode pNode in pEfts.ChildNodes)
		{
			System.Xml.XmlElement	pEft=pNode as System.Xml.XmlElement;
			// Slots are matched by the serialized iEft text; if two elements carry the same iEft,
			// the first in document order is returned.
			if(pEft != null && pEft.Name == "Eft" && pEft.GetAttribute("iEft") == CXml.ObjToXml(iEft))
				return pEft;
		}
		// Without bCreate a missing slot returns null and leaves the document unchanged.
		if(bCreate == false)
			return null;
		// The new element carries only iEft; OnValueChanged fills in the rest and saves.
		System.Xml.XmlElement	pNew=COptions.m_pOptions.CreateElement("Eft");
		pNew.SetAttribute("iEft", CXml.ObjToXml(iEft));
		pEfts.AppendChild(pNew);
		return pNew;
	}


	//========================================
	// GetPaymentEft
	//========================================
	/// <summary>
	/// The terminal that is on, has its type and is bound to the payment method sPayment (its
	/// iPayment), or null.
	/// </summary>
	public static System.Xml.XmlElement GetPaymentEft(string sPayment)
	{
		// With no Efts element no terminal has ever been stored, so no payment is bound.
		System.Xml.XmlElement	pEfts=COptions.m_pOptions["Options"]["Efts"];
		if(pEfts == null)
			return null;
		foreach(System.Xml.XmlNode pNode in pEfts.ChildNodes)
		{
			System.Xml.XmlElement	pEft=pNode as System.Xml.XmlElement;
			// A terminal counts only when it is on, has a non-empty iType, and has an iPayment
			// text equal to sPayment, so the caller passes the payment id in its serialized form;
			// the first matching terminal in document order is returned.
			if(pEft != null && pEft.Name == "Eft" && CXml.XmlToObj(typeof(bool), pEft.GetAttribute("bEnabled")) as bool? == true && pEft.GetAttribute("iType") != "" && pEft.GetAttribute("iPayment") == sPayment)
				return pEft;
		}
		// Also returned when the bound terminal is off or has no type, so the payment goes ahead
		// with no terminal.
		return null;
	}


	//========================================
	// Transaction
	//========================================
	/// <summary>
	/// Runs one transaction on the terminal pEft in the EFT window (CWndEft), with the terminal's
	/// type, port or address, ids, logging and simulator; a terminal that sends the cashier gets
	/// iCashier. True when the terminal completed it (pResponse: card, company, transaction
	/// number); else sError is the terminal's last error, if it gave one.
	/// </summary>
	public static bool Transaction(System.Xml.XmlElement pEft, EftTransactionType iTransactionType, decimal iAmount, int iTransactionId, ValueType iCashier, out EftEventArgs.Response pResponse, out string sError)
	{
		// Both out values are set first, so every return leaves them defined: null unless the
		// dialog completed or a terminal error was seen.
		pResponse=null;
		sError=null;
		// The window is shared, so each call overwrites all its settings below before showing it.
		CWndEft	pWnd=CWndEft.Instance;
		// Expects pEft to carry an iType; GetPaymentEft checks this, and the type chooses how the
		// window reaches the terminal.
		pWnd.m_pType=(EftType)(int)CXml.XmlToObj(typeof(int), pEft.GetAttribute("iType"));
		pWnd.m_sPortName=CXml.XmlToObj(typeof(string), pEft.GetAttribute("sPortName")) as string;
		// Missing serial settings fall back to 9600 baud, 8 data bits, Parity 0 (None), Handshake
		// 0 (None) and StopBits 1 (One).
		pWnd.m_iBaudRate=(CXml.XmlToObj(typeof(int), pEft.GetAttribute("iBaudRate")) as int?) ?? 9600;
		pWnd.m_iDataBits=(CXml.XmlToObj(typeof(int), pEft.GetAttribute("iDataBits")) as int?) ?? 8;
		pWnd.m_pParity=(System.IO.Ports.Parity)((CXml.XmlToObj(typeof(int), pEft.GetAttribute("iParity")) as int?) ?? 0);
		pWnd.m_pHandshake=(System.IO.Ports.Handshake)((CXml.XmlToObj(typeof(int), pEft.GetAttribute("iHandshake")) as int?) ?? 0);
		pWnd.m_pStopBits=(System.IO.Ports.StopBits)((CXml.XmlToObj(typeof(int), pEft.GetAttribute("iStopBits")) as int?) ?? 1);
		pWnd.m_sAddress=CXml.XmlToObj(typeof(string), pEft.GetAttribute("sAddress")) as string;
		// A missing terminal ID becomes 0 and a missing slip language becomes "en".
		pWnd.m_iTerminalId=(CXml.XmlToObj(typeof(int), pEft.GetAttribute("iTerminalId")) as int?) ?? 0;
		pWnd.m_sLanguage=(CXml.XmlToObj(typeof(string), pEft.GetAttribute("sLanguage")) as string) ?? "en";
		pWnd.m_bLogging=CXml.XmlToObj(typeof(bool), pEft.GetAttribute("bLogging")) as bool? == true;
		pWnd.m_bSimulator=CXml.XmlToObj(typeof(bool), pEft.GetAttribute("bSimulator")) as bool? == true;
		// && binds tighter than ?:, so iCashier is used only when the terminal sends the cashier
		// and iCashier is an int; for example bCashier true with iCashier 7 gives 7, while
		// bCashier false or a null iCashier gives 1.
		pWnd.m_iCashierId=CXml.XmlToObj(typeof(bool), pEft.GetAttribute("bCashier")) as bool? == true && iCashier is int ? (int)iCashier : 1;
		// Transaction type, amount and the id of the earlier transaction (0 for a sale, the sale's
		// number for a void) complete the request.
		pWnd.m_iTransactionType=iTransactionType;
		pWnd.m_iAmount=iAmount;
		pWnd.m_iTransactionId=iTransactionId;
		// The window keeps only the last response; the terminal's error shown before the cashier
		// closes the window is kept here.
		string		sLastError=null;
		// Keeps the message of the last error response; a later error replaces an earlier one.
		EftEventHandler	pHandler=delegate(object pSender, EftEventArgs pArgs)
		{
			if(pArgs.m_pResponse.m_iStatus == EftStatus.Error)
				sLastError=pArgs.m_pResponse.m_sMessage;
		};
		// Attached before the dialog opens so errors raised while it is shown are caught.
		pWnd.m_pEft.Response+=pHandler;
		try
		{
			// Anything other than OK counts as failure, and the last terminal error, if any, is
			// passed out as sError.
			if(pWnd.ShowDialog() != DialogResult.OK)
			{
				sError=sLastError;
				return false;
			}
		}
		finally
		{
			// Detached in finally so handlers do not pile up on the shared window's m_pEft across
			// calls, even when ShowDialog throws.
			pWnd.m_pEft.Response-=pHandler;
		}
		// Read from the window after it closes with OK; this is the response that Test takes the
		// sale's transaction number from.
		pResponse=pWnd.m_pResponse;
		return true;
	}


	//========================================
	// Dispose
	//========================================
	protected override void Dispose(bool bDisposing)
	{
		//----------------
		// Try 
		//----------------
		try
		{
			//----------------
			// Free Resources
			//----------------
			if(bDisposing == true)
			{
				// Runs only for an explicit Dispose, while base.Dispose runs in the finally for
				// both cases.
				FreeResources();
			}
		}
		//----------------
		// Finally
		//----------------
		finally
		{
			//----------------
			// Base
			//----------------
			base.Dispose(bDisposing);
		}
	}
	/// <summary>
	/// Called only from Dispose with bDisposing true; failures are reported like elsewhere and not
	/// rethrown.
	/// </summary>
	private void FreeResources()
	{
		try
		{
		}
		catch(Exception pException)
		{
			String sException=pException.Message+"("+pException.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
}
