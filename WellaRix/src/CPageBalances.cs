/*
 * Builds the settings page for serial-port scales: a grid lists the machine's serial ports, and
 * for the selected port a form shows and edits that scale's settings, kept as a Balance element
 * under Options/Balances in COptions.m_pOptions. InitializePage asks the server for the unit list,
 * builds one factor box per unit into m_pUnitMultiplies, then fills the grid and moves to the
 * first port. Selecting a port calls SelectBalance, which loads the stored element into the
 * controls with their events switched off. Any edit runs OnValueChanged, which writes every
 * control back, saves the options and reloads the form through SelectBalance. The test button
 * hands the current settings to the shared CWndBalance dialog and shows the weight message it
 * returns.
 */
using System;
using System.IO.Ports;
using System.Xml;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;

internal partial class CPageBalances : CPage
{
	/// <summary>
	/// Single page shared through Instance; the constructor sets it first thing, so it points at
	/// the page even while that page is still being built.
	/// </summary>
	static public CPageBalances m_pInstance;

	/// <summary>
	/// Root layout built from the table markup in the constructor; the rest of the class reaches
	/// cells and rows by their id, such as pSerial, pSettings and pFormatContainer, whose
	/// visibility SelectBalance sets.
	/// </summary>
	public CPanel m_pLayout;

	/// <summary>
	/// Holds one row per serial port name in its sPortName column; the current row decides which
	/// Balance element SelectBalance reads and OnValueChanged writes.
	/// </summary>
	public CDataGridView m_pDataGrid;

	public CCheckBox m_pEnabled;

	/// <summary>
	/// Items carry BalanceType values boxed as Int32; SelectBalance compares the value with
	/// MettlerToledo to show the format row, and OnSubmit unboxes it back to BalanceType.
	/// </summary>
	public CComboBox m_pType;
	/// <summary>
	/// Items hold plain Int32 baud rates from 300 to 115200, stored as iBaudRate and unboxed with
	/// (Int32) in OnSubmit.
	/// </summary>
	public CComboBox m_pBaudRate;
	/// <summary>
	/// Only MT-SICS is offered; its row is shown just for Mettler Toledo scales.
	/// </summary>
	public CComboBox m_pFormat;

	/// <summary>
	/// This and the next three combos hold the raw serial values: data bits as Int32, and Parity,
	/// Handshake and StopBits members from System.IO.Ports, stored under their i-prefixed
	/// attributes and cast back to those types in OnSubmit.
	/// </summary>
	public CComboBox m_pDataBits;
	public CComboBox m_pParity;
	public CComboBox m_pHandshake;
	public CComboBox m_pStopBits;

	public CComboBox m_pUnitMultiply;
	/// <summary>
	/// Panel with one labelled cell per server unit; InitializePage removes the old one and builds
	/// a new one on each call, so the unit list follows the server.
	/// </summary>
	public CPanel m_pUnitMultipliesLayout;
	/// <summary>
	/// Maps each unit title (String) to its factor CTextBox; rebuilt in InitializePage and read by
	/// SelectBalance and OnValueChanged, which saves a factor only when its box holds a value.
	/// </summary>
	public Hashtable m_pUnitMultiplies;

	/// <summary>
	/// These two boxes take decimals; their values, null when empty, go through CXml.ObjToXml into
	/// iMinWeight and iMaxWeight and reach CWndBalance as ValueType.
	/// </summary>
	public CTextBox m_pMinWeight;
	public CTextBox m_pMaxWeight;
	/// <summary>
	/// Items are null or an Int32 number of decimals from 0 to 4; the null item is selected at
	/// start.
	/// </summary>
	public CComboBox m_pRound;

	/// <summary>
	/// Its checked state reaches CWndBalance.m_bSimulator; its layout row pSimulator starts with
	/// display: none.
	/// </summary>
	public CCheckBox m_pSimulator;
	/// <summary>
	/// Stored as bLog and handed to CWndBalance.m_bLog for the test read.
	/// </summary>
	public CCheckBox m_pLog;
	/// <summary>
	/// Submits to OnSubmit, which runs a test read only when a port row is current.
	/// </summary>
	public CButton m_pTest;

	/// <summary>
	/// Builds every control once and wires it to OnValueChanged; nothing here depends on a selected
	/// port, which InitializePage and SelectBalance supply later.
	/// </summary>
	public CPageBalances()
	{
		// Stays true only if neither the try nor the catch reaches its end, for example when the
		// error reporting itself throws; the finally then disposes the half-built page.
		bool bOnException = true;

		try
		{
			// A second construction returns at once with no layout or controls, while m_pInstance
			// keeps the first page.
			if (CPageBalances.m_pInstance != null)
			{
				bOnException = false;
				return;
			}
			// Set before building, so Instance sees a page even if a later step throws and the
			// catch swallows the error.
			CPageBalances.m_pInstance = this;

			CDataGridViewTextBoxColumn pGridColumn;

			// page
			this.BackColor = Color.White;

			this.Text = "Tehtnice";

			// Empty until InitializePage fills it, so before that SelectBalance and OnValueChanged
			// loop over nothing.
			this.m_pUnitMultiplies = new Hashtable();

			// layout
			this.m_pLayout = new CPanel();
			// The ids in this markup are the keys used with m_pLayout[...] below and in
			// SelectBalance; pSerial starts with display: none and is shown once SelectBalance has
			// a current port. Translated labels pass through CXml.Escape before going into the
			// markup.
			this.m_pLayout.Initialize(
				"<table>" +
					"<tr height=\"*\">" +
						"<td id=\"pDataGrid\" width=\"130px\"></td>" +
						"<td width=\"*\" id=\"pSerial\" style=\"display: none\">" +
							"<table>" +
								"<tr height=\"20px\">" +
									"<td width=\"120px\">" + CXml.Escape(CTranslator.Translate("PageBalances_ENABLED", "Vklopljen")) + "</td>" +
									"<td width=\"150px\" id=\"bEnabled\"></td>" +
								"</tr>" +
								"<tr height=\"*\" id=\"pSettings\">" +
									"<td width=\"270px\">" +
										"<table>" +
											"<tr height=\"22px\">" +
												"<td width=\"120px\">Tip tehtnice</td>" +
												"<td width=\"130px\" id=\"iType\"></td>" +
											"</tr>" +
											"<tr height=\"22px\" id=\"pFormatContainer\">" +
												"<td width=\"120px\">Format izhoda</td>" +
												"<td width=\"130px\" id=\"iFormat\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"120px\">Baud Rate</td>" +
												"<td width=\"130px\" id=\"iBaudRate\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"120px\">Data Bits</td>" +
												"<td width=\"130px\" id=\"iDataBits\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"120px\">Parity</td>" +
												"<td width=\"130px\" id=\"iParity\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"120px\">Handshake</td>" +
												"<td width=\"130px\" id=\"iHandshake\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"120px\">Stop Bits</td>" +
												"<td width=\"130px\" id=\"iStopBits\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"120px\">" + CXml.Escape(CTranslator.Translate("PageBalances_4D21CD49", "Najmanjša teža")) + "</td>" +
												"<td width=\"130px\" id=\"iMinWeight\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"120px\">" + CXml.Escape(CTranslator.Translate("PageBalances_4D21CD4C", "Največja teža")) + "</td>" +
												"<td width=\"130px\" id=\"iMaxWeight\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"120px\">" + CXml.Escape(CTranslator.Translate("PageBalances_4D21CD7A", "Zaokroži odmerek")) + "</td>" +
												"<td width=\"130px\" id=\"iRound\"></td>" +
											"</tr>" +
											"<tr height=\"20px\" style=\"display: none\" id=\"pSimulator\">" +
												"<td width=\"120px\">" + "DBG: Simulator" + "</td>" +
												"<td width=\"130px\" id=\"bSimulator\"></td>" +
											"</tr>" +
											"<tr height=\"20px\" id=\"pLog\">" +
												"<td width=\"120px\">" + CTranslator.Translate("PageBalances_4ED4171D", "Logiranje kom.") + "</td>" +
												"<td width=\"130px\" id=\"bLog\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"120px\">" + CTranslator.Translate("PageBalances_4D22D952", "Test tehtnice") + "</td>" +
												"<td width=\"130px\" id=\"pTest\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"*\" style=\"font-weight: bold\">" + CTranslator.Translate("PageBalances_4D21CF86", "Faktorji enot") + "</td>" +
											"</tr>" +
											"<tr height=\"*\">" +
												"<td width=\"*\" id=\"pUnitMultiplies\"></td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
									"<td width=\"*\">" +
										"<table>" +
											"<tr height=\"20px\">" +
												"<td width=\"*\" style=\"font-weight: bold\">" + CXml.Escape(CTranslator.Translate("PageBalances_4C0CB53F", "Opombe")) + "</td>" +
											"</tr>" +
											"<tr height=\"*\">" +
												"<td width=\"*\" id=\"sNotice\"></td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
				"</table>"
			);
			this.Controls.Add(this.m_pLayout);

			// enabled
			this.m_pEnabled = new CCheckBox();
			// Enabling is saved like any other field, and the SelectBalance call at the end of
			// OnValueChanged then shows or hides pSettings.
			this.m_pEnabled.ValueChanged += new EventHandler(this.OnValueChanged);
			this.m_pLayout["bEnabled"].Controls.Add(this.m_pEnabled);

			// datagrid
			this.m_pDataGrid = new CDataGridView();
			this.m_pDataGrid.AllowUserToAddRows = false;
			this.m_pDataGrid.AllowUserToDeleteRows = false;
			this.m_pDataGrid.AllowUserToResizeRows = false;
			// The grid only chooses a port: its rows come from SerialPort.GetPortNames in
			// InitializePage, so users can neither add, delete nor edit them.
			this.m_pDataGrid.ReadOnly = true;
			// Moving to another row loads that port's settings through OnSelectionChanged and
			// SelectBalance.
			this.m_pDataGrid.SelectionChanged += new EventHandler(this.OnSelectionChanged);
			this.m_pLayout["pDataGrid"].Controls.Add(this.m_pDataGrid);

			// grid columns
			pGridColumn = new CDataGridViewTextBoxColumn("sPortName", CTranslator.Translate("PageBalances_4BBF2423", "Port"), typeof(String), (String)null);
			pGridColumn.Width = 100;
			this.m_pDataGrid.Columns.Add(pGridColumn);

			// type
			this.m_pType = new CComboBox();
			this.m_pLayout["iType"].Controls.Add(this.m_pType);
			// Each item value is the enum cast to Int32, which is what SelectBalance compares and
			// OnValueChanged stores as iType.
			this.m_pType.Items.Add(new CComboBoxItem((Int32)BalanceType.MettlerToledo, "Mettler Toledo"));
			this.m_pType.Items.Add(new CComboBoxItem((Int32)BalanceType.CAS, "CAS"));
			this.m_pType.Items.Add(new CComboBoxItem((Int32)BalanceType.AgrAm, "A-grAm"));
			this.m_pType.Items.Add(new CComboBoxItem((Int32)BalanceType.OHAUS, "OHAUS"));
			this.m_pType.Items.Add(new CComboBoxItem((Int32)BalanceType.Dibal, "Dibal"));
			this.m_pType.Items.Add(new CComboBoxItem((Int32)BalanceType.Digi, "Digi"));
			// SelectedIndex is set before ValueChanged is wired, so picking the starting item
			// cannot reach OnValueChanged; every combo below is set up in the same order.
			this.m_pType.SelectedIndex = 0;
			this.m_pType.ValueChanged += new EventHandler(this.OnValueChanged);

			// format
			this.m_pFormat = new CComboBox();
			this.m_pLayout["iFormat"].Controls.Add(this.m_pFormat);
			this.m_pFormat.Items.Add(new CComboBoxItem((Int32)BalanceFormat.MTSICS, "MT-SICS"));
			this.m_pFormat.SelectedIndex = 0;
			this.m_pFormat.ValueChanged += new EventHandler(this.OnValueChanged);

			// min weight
			this.m_pMinWeight = new CTextBox(typeof(decimal));
			// SelectBalance loads this box through a Decimal conversion of iMinWeight, and
			// OnValueChanged writes it back.
			this.m_pLayout["iMinWeight"].Controls.Add(this.m_pMinWeight);
			this.m_pMinWeight.ValueChanged += new EventHandler(this.OnValueChanged);

			// max weight
			this.m_pMaxWeight = new CTextBox(typeof(decimal));
			this.m_pLayout["iMaxWeight"].Controls.Add(this.m_pMaxWeight);
			this.m_pMaxWeight.ValueChanged += new EventHandler(this.OnValueChanged);

			// round
			this.m_pRound = new CComboBox();
			this.m_pLayout["iRound"].Controls.Add(this.m_pRound);
			// The first item has a null value, so choosing it stores iRound from null and passes a
			// null m_iRound to the test; the other items give the number of decimals as Int32.
			this.m_pRound.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageBalances_4D21CE3D", "Ne zaokroži")));
			this.m_pRound.Items.Add(new CComboBoxItem((Int32)0, "0 dec."));
			this.m_pRound.Items.Add(new CComboBoxItem((Int32)1, "1 dec."));
			this.m_pRound.Items.Add(new CComboBoxItem((Int32)2, "2 dec."));
			this.m_pRound.Items.Add(new CComboBoxItem((Int32)3, "3 dec."));
			this.m_pRound.Items.Add(new CComboBoxItem((Int32)4, "4 dec."));
			this.m_pRound.SelectedIndex = 0;

			this.m_pRound.ValueChanged += new EventHandler(this.OnValueChanged);

			// baud rate
			this.m_pBaudRate = new CComboBox();
			this.m_pLayout["iBaudRate"].Controls.Add(this.m_pBaudRate);
			// The first item, 300, is also the fallback SelectBalance uses when the iBaudRate
			// conversion yields null.
			this.m_pBaudRate.Items.Add(new CComboBoxItem(300, "300"));
			this.m_pBaudRate.Items.Add(new CComboBoxItem(600, "600"));
			this.m_pBaudRate.Items.Add(new CComboBoxItem(1200, "1200"));
			this.m_pBaudRate.Items.Add(new CComboBoxItem(1800, "1800"));
			this.m_pBaudRate.Items.Add(new CComboBoxItem(2400, "2400"));
			this.m_pBaudRate.Items.Add(new CComboBoxItem(3600, "3600"));
			this.m_pBaudRate.Items.Add(new CComboBoxItem(4800, "4800"));
			this.m_pBaudRate.Items.Add(new CComboBoxItem(7200, "7200"));
			this.m_pBaudRate.Items.Add(new CComboBoxItem(9600, "9600"));
			this.m_pBaudRate.Items.Add(new CComboBoxItem(14400, "14400"));
			this.m_pBaudRate.Items.Add(new CComboBoxItem(19200, "19200"));
			this.m_pBaudRate.Items.Add(new CComboBoxItem(28800, "28800"));
			this.m_pBaudRate.Items.Add(new CComboBoxItem(31250, "31250"));
			this.m_pBaudRate.Items.Add(new CComboBoxItem(38400, "38400"));
			this.m_pBaudRate.Items.Add(new CComboBoxItem(57600, "57600"));
			this.m_pBaudRate.Items.Add(new CComboBoxItem(115200, "115200"));
			this.m_pBaudRate.SelectedIndex = 0;
			this.m_pBaudRate.ValueChanged += new EventHandler(this.OnValueChanged);

			// data bits
			this.m_pDataBits = new CComboBox();
			this.m_pLayout["iDataBits"].Controls.Add(this.m_pDataBits);
			// 5 is the first item and also the SelectBalance fallback for iDataBits.
			this.m_pDataBits.Items.Add(new CComboBoxItem(5, "5"));
			this.m_pDataBits.Items.Add(new CComboBoxItem(6, "6"));
			this.m_pDataBits.Items.Add(new CComboBoxItem(7, "7"));
			this.m_pDataBits.Items.Add(new CComboBoxItem(8, "8"));
			this.m_pDataBits.SelectedIndex = 0;
			this.m_pDataBits.ValueChanged += new EventHandler(this.OnValueChanged);

			// parity
			this.m_pParity = new CComboBox();
			this.m_pLayout["iParity"].Controls.Add(this.m_pParity);
			// Item values are the Parity members themselves, stored by CXml.ObjToXml under iParity
			// and read back with XmlToObj(typeof(Parity)).
			this.m_pParity.Items.Add(new CComboBoxItem(Parity.None, "None"));
			this.m_pParity.Items.Add(new CComboBoxItem(Parity.Even, "Even"));
			this.m_pParity.Items.Add(new CComboBoxItem(Parity.Odd, "Odd"));
			this.m_pParity.Items.Add(new CComboBoxItem(Parity.Mark, "Mark"));
			this.m_pParity.Items.Add(new CComboBoxItem(Parity.Space, "Space"));
			this.m_pParity.SelectedIndex = 0;
			this.m_pParity.ValueChanged += new EventHandler(this.OnValueChanged);

			// handshake
			this.m_pHandshake = new CComboBox();
			this.m_pLayout["iHandshake"].Controls.Add(this.m_pHandshake);
			// Values are Handshake members; None is the first item and also the fallback in
			// SelectBalance.
			this.m_pHandshake.Items.Add(new CComboBoxItem(Handshake.None, "None"));
			this.m_pHandshake.Items.Add(new CComboBoxItem(Handshake.RequestToSend, "RTS"));
			this.m_pHandshake.Items.Add(new CComboBoxItem(Handshake.XOnXOff, "XON/XOFF"));
			this.m_pHandshake.Items.Add(new CComboBoxItem(Handshake.RequestToSendXOnXOff, "RTS, XON/XOFF"));
			this.m_pHandshake.SelectedIndex = 0;
			this.m_pHandshake.ValueChanged += new EventHandler(this.OnValueChanged);

			// stop bits
			this.m_pStopBits = new CComboBox();
			this.m_pLayout["iStopBits"].Controls.Add(this.m_pStopBits);
			// Values are StopBits members; StopBits.None is not offered, and One is both the first
			// item and the SelectBalance fallback.
			this.m_pStopBits.Items.Add(new CComboBoxItem(StopBits.One, "1"));
			this.m_pStopBits.Items.Add(new CComboBoxItem(StopBits.OnePointFive, "1.5"));
			this.m_pStopBits.Items.Add(new CComboBoxItem(StopBits.Two, "2"));
			this.m_pStopBits.SelectedIndex = 0;
			this.m_pStopBits.ValueChanged += new EventHandler(this.OnValueChanged);

			// simulator
			this.m_pSimulator = new CCheckBox();
			this.m_pSimulator.ValueChanged += new EventHandler(this.OnValueChanged);
			this.m_pLayout["bSimulator"].Controls.Add(this.m_pSimulator);

			// log
			this.m_pLog = new CCheckBox();
			this.m_pLog.ValueChanged += new EventHandler(this.OnValueChanged);
			this.m_pLayout["bLog"].Controls.Add(this.m_pLog);

			// test
			this.m_pTest = new CButton();
			this.m_pTest.Text = CTranslator.Translate("PageBalances_4D22D976", "Izvedi test");
			// Submit is wired, not Click; OnSubmit checks the sender to tell this button apart and
			// passes every submit on to the base page.
			this.m_pTest.Submit += new EventHandler(this.OnSubmit);
			this.m_pLayout["pTest"].Controls.Add(this.m_pTest);

			bOnException = false;
		}
		catch (Exception pException)
		{
			// The exception's message and trace, plus the current Environment.StackTrace, go to
			// each CDebug reporting call and the error is then swallowed, so the caller gets a
			// page that may lack controls; every catch in both classes does the same.
			string sException = pException.Message + "(" + pException.StackTrace + ")";
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
			// Cleared here too, so the finally does not dispose a page whose failure has already
			// been reported.
			bOnException = false;
		}
		finally
		{
			if (bOnException) this.Dispose(true);
		}
	}

	/// <summary>
	/// The try is empty, so nothing is released here, but Dispose(true) still calls this before the
	/// base dispose.
	/// </summary>
	private void DisposeUnmanagedResources()
	{
		try
		{
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")";
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// Creates the page on first use; after a reported failure it still returns whatever
	/// m_pInstance holds, which may be a partly built page, since the constructor stores itself
	/// first, or null.
	/// </summary>
	public static CPageBalances Instance
	{
		get
		{
			try
			{
				if (CPageBalances.m_pInstance == null)
				{
					CPageBalances.m_pInstance = new CPageBalances();
				}
			}
			catch (Exception pException)
			{
				string sException = pException.Message + "(" + pException.StackTrace + ")";
				sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sException);
				CDebug.Write(sException);
				CDebug.SendMail("Debug report", sException);
				CDebug.Show(sException, CDebug.Error);
			}
			return (CPageBalances.m_pInstance);
		}
	}

	/// <summary>
	/// Units and ports are read only here, so the page shows the units and ports that existed at
	/// its last call.
	/// </summary>
	public override void InitializePage()
	{
		try
		{
			// Detaches the previous unit panel so a repeated call does not stack a second one in
			// pUnitMultiplies.
			if (this.m_pUnitMultipliesLayout != null)
			{
				this.m_pUnitMultipliesLayout.Parent.Controls.Remove(this.m_pUnitMultipliesLayout);

				this.m_pUnitMultipliesLayout = null;
			}

			// get units
			{
				CCommunicationDocument pDocument;
				pDocument = new CCommunicationDocument();
				// The request is Packet/GetUnits with the registry language as sLanguage; the
				// loops below read Unit children of the reply's Packet and their sTitle.
				pDocument["Packet"].AppendChild(pDocument.CreateElement("GetUnits"));
				pDocument["Packet"]["GetUnits"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
				// If the call returns null or something other than a CCommunicationDocument, the
				// as cast gives null and the next access throws into the catch, with the old unit
				// panel already removed.
				CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

				StringBuilder sLayout = new StringBuilder();
				sLayout.Append("<table cellpadding=\"0\" cellspacing=\"0\">");
				// The first pass only writes markup: one row per Unit element, with cell id
				// pUnitMultiply[title], and other element names are skipped. For units kg and g
				// this gives rows with ids pUnitMultiply[kg] and pUnitMultiply[g].
				for (XmlElement pUnit = pResponse["Packet"].FirstChild as XmlElement; pUnit != null; pUnit = pUnit.NextSibling as XmlElement)
				{
					if (pUnit.Name != "Unit") continue;

					XmlElement eUnit = pUnit;

					String sUnit = CXml.XmlToObj(typeof(String), eUnit.Attributes["sTitle"].Value) as String;
					sLayout.Append("<tr height=\"22px\"><td width=\"120px\">" + "Faktor" + " " + sUnit + ":</td><td width=\"70px\" id=\"pUnitMultiply[" + sUnit + "]\"></td></tr>");
				}
				sLayout.Append("</table>");

				// The panel must exist before the second pass, because the boxes are placed into
				// its cells by the same ids.
				this.m_pUnitMultipliesLayout = new CPanel();
				this.m_pUnitMultipliesLayout.Initialize(sLayout.ToString());
				this.m_pLayout["pUnitMultiplies"].Controls.Add(this.m_pUnitMultipliesLayout);

				// A fresh table replaces the one from the last call, so factors of units the
				// server no longer lists leave the page and, at the next save, the Balance
				// element; a repeated sTitle overwrites the earlier box.
				this.m_pUnitMultiplies = new Hashtable();
				for (XmlElement pUnit = pResponse["Packet"].FirstChild as XmlElement; pUnit != null; pUnit = pUnit.NextSibling as XmlElement)
				{
					if (pUnit.Name != "Unit") continue;

					XmlElement eUnit = pUnit;

					String sUnit = CXml.XmlToObj(typeof(String), eUnit.Attributes["sTitle"].Value) as String;
					CTextBox pUnitMultiply = new CTextBox(typeof(Decimal));
					// Wired before the box has any value; SelectBalance fills it later with events
					// switched off.
					pUnitMultiply.ValueChanged += new EventHandler(this.OnValueChanged);
					this.m_pUnitMultiplies[sUnit] = pUnitMultiply;
					this.m_pUnitMultipliesLayout["pUnitMultiply[" + sUnit + "]"].Controls.Add(pUnitMultiply);
				}
			}

			// load ports
			{
				// Clearing leaves no current row, so with no ports SelectBalance hides pSerial.
				m_pDataGrid.Rows.Clear();

				List<DataGridViewRow> pDataGridRows = new List<DataGridViewRow>();
				String[] aPortNames = SerialPort.GetPortNames();
				for (int i = 0; i < aPortNames.Length; i++)
				{
					DataGridViewRow pDataGridRow;
					pDataGridRow = new DataGridViewRow();
					// One cell per row, matching the single sPortName column.
					pDataGridRow.CreateCells(m_pDataGrid,
						aPortNames[i]
					);
					pDataGridRows.Add(pDataGridRow);
				}

				// Rows go in with one AddRange call, in the order GetPortNames returns them.
				m_pDataGrid.Rows.AddRange(pDataGridRows.ToArray());
				// Making the first port current lets SelectBalance, through OnSelectionChanged,
				// show that port's settings; with no ports nothing is selected.
				if (m_pDataGrid.Rows.Count > 0) m_pDataGrid.CurrentCell = m_pDataGrid["sPortName", 0];
			}

			// balance
			{
				if (m_pDataGrid.Rows.Count > 0) m_pDataGrid.CurrentCell = m_pDataGrid["sPortName", 0];
			}
		}
		catch (Exception pException)
		{
			String sException = pException.Message + "(" + pException.StackTrace + ")";
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// Only delegates to the base page, inside the same error reporting.
	/// </summary>
	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")";
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// Shows the settings of the selected port's scale (defaults while the port has none). The
	/// settings show only for an enabled scale, the output format only for Mettler Toledo.
	/// </summary>
	public void SelectBalance()
	{
		try
		{
			// With no port row the whole settings panel is hidden and nothing is loaded.
			if (this.m_pDataGrid.CurrentRow == null)
			{
				this.m_pLayout["pSerial"].m_bVisible = false;
				return;
			}
			String sPortName = this.m_pDataGrid.CurrentRow.Cells["sPortName"].Value as String;
			XmlElement pBalance = null;
			// If there is no Balances element the loop does nothing; if several Balance elements
			// name this port the last one wins, which matches the lookup in OnValueChanged.
			XmlElement pBalances = COptions.m_pOptions["Options"]["Balances"];
			for (XmlElement pNode = pBalances == null ? null : pBalances.FirstChild as XmlElement; pNode != null; pNode = pNode.NextSibling as XmlElement)
			{
				if (pNode.Name == "Balance" && (CXml.XmlToObj(typeof(String), pNode.GetAttribute("sPortName")) as String) == sPortName) pBalance = pNode;
			}
			// A port without a stored scale shows the defaults.
			if (pBalance == null) pBalance = COptions.m_pOptions.CreateElement("Balance");

			// Each control is filled with m_bEventsDisabled set and cleared right after; if
			// ValueChanged reached OnValueChanged here, it would save half-loaded values and call
			// SelectBalance again.
			this.m_pEnabled.m_bEventsDisabled = true;
			// Comparing the Boolean? with true makes a null result from XmlToObj count as
			// unchecked.
			this.m_pEnabled.Checked = (CXml.XmlToObj(typeof(Boolean), pBalance.GetAttribute("bEnabled")) as Boolean?) == true;
			this.m_pEnabled.m_bEventsDisabled = false;

			this.m_pType.m_bEventsDisabled = true;
			// The ?? fallbacks match each combo's first item, so a port with no stored element
			// shows Mettler Toledo, MT-SICS, 300 baud, 5 data bits, no parity, no handshake and
			// one stop bit.
			this.m_pType.m_pValue = CXml.XmlToObj(typeof(Int32), pBalance.GetAttribute("iType")) ?? (Int32)BalanceType.MettlerToledo;
			this.m_pType.m_bEventsDisabled = false;

			this.m_pFormat.m_bEventsDisabled = true;
			this.m_pFormat.m_pValue = CXml.XmlToObj(typeof(Int32), pBalance.GetAttribute("iFormat")) ?? (Int32)BalanceFormat.MTSICS;
			this.m_pFormat.m_bEventsDisabled = false;

			this.m_pBaudRate.m_bEventsDisabled = true;
			this.m_pBaudRate.m_pValue = CXml.XmlToObj(typeof(Int32), pBalance.GetAttribute("iBaudRate")) ?? 300;
			this.m_pBaudRate.m_bEventsDisabled = false;

			this.m_pDataBits.m_bEventsDisabled = true;
			this.m_pDataBits.m_pValue = CXml.XmlToObj(typeof(Int32), pBalance.GetAttribute("iDataBits")) ?? 5;
			this.m_pDataBits.m_bEventsDisabled = false;

			this.m_pParity.m_bEventsDisabled = true;
			this.m_pParity.m_pValue = CXml.XmlToObj(typeof(Parity), pBalance.GetAttribute("iParity")) ?? Parity.None;
			this.m_pParity.m_bEventsDisabled = false;

			this.m_pHandshake.m_bEventsDisabled = true;
			this.m_pHandshake.m_pValue = CXml.XmlToObj(typeof(Handshake), pBalance.GetAttribute("iHandshake")) ?? Handshake.None;
			this.m_pHandshake.m_bEventsDisabled = false;

			this.m_pStopBits.m_bEventsDisabled = true;
			this.m_pStopBits.m_pValue = CXml.XmlToObj(typeof(StopBits), pBalance.GetAttribute("iStopBits")) ?? StopBits.One;
			this.m_pStopBits.m_bEventsDisabled = false;

			this.m_pMinWeight.m_bEventsDisabled = true;
			// No fallback here: a null conversion leaves the weight box empty.
			this.m_pMinWeight.m_pValue = CXml.XmlToObj(typeof(Decimal), pBalance.GetAttribute("iMinWeight"));
			this.m_pMinWeight.m_bEventsDisabled = false;

			this.m_pMaxWeight.m_bEventsDisabled = true;
			this.m_pMaxWeight.m_pValue = CXml.XmlToObj(typeof(Decimal), pBalance.GetAttribute("iMaxWeight"));
			this.m_pMaxWeight.m_bEventsDisabled = false;

			// An empty round is the "Ne zaokroži" entry.
			this.m_pRound.m_bEventsDisabled = true;
			this.m_pRound.m_pValue = CXml.XmlToObj(typeof(Int32), pBalance.GetAttribute("iRound"));
			this.m_pRound.m_bEventsDisabled = false;

			this.m_pSimulator.m_bEventsDisabled = true;
			// Same null-as-unchecked rule as bEnabled.
			this.m_pSimulator.Checked = (CXml.XmlToObj(typeof(Boolean), pBalance.GetAttribute("bSimulator")) as Boolean?) == true;
			this.m_pSimulator.m_bEventsDisabled = false;

			this.m_pLog.m_bEventsDisabled = true;
			this.m_pLog.Checked = (CXml.XmlToObj(typeof(Boolean), pBalance.GetAttribute("bLog")) as Boolean?) == true;
			this.m_pLog.m_bEventsDisabled = false;

			// unit factors
			foreach (DictionaryEntry pEntry in this.m_pUnitMultiplies)
			{
				// Each box is cleared first so a factor from the previously selected port does not
				// linger when this port has none for that unit; a later matching UnitMultiply
				// child overwrites an earlier one.
				CTextBox pUnitMultiply = pEntry.Value as CTextBox;
				pUnitMultiply.m_bEventsDisabled = true;
				pUnitMultiply.m_pValue = null;
				for (XmlElement pUnit = pBalance.FirstChild as XmlElement; pUnit != null; pUnit = pUnit.NextSibling as XmlElement)
				{
					if (pUnit.Name == "UnitMultiply" && (CXml.XmlToObj(typeof(String), pUnit.GetAttribute("sUnit")) as String) == (pEntry.Key as String))
						pUnitMultiply.m_pValue = CXml.XmlToObj(typeof(Decimal), pUnit.GetAttribute("iMultiply"));
				}
				pUnitMultiply.m_bEventsDisabled = false;
			}

			// The as Int32? cast makes a null type hide the format row instead of throwing.
			this.m_pLayout["pFormatContainer"].m_bVisible = (this.m_pType.m_pValue as Int32?) == (Int32)BalanceType.MettlerToledo;
			this.m_pLayout["pSettings"].m_bVisible = this.m_pEnabled.Checked;
			this.m_pLayout["pSerial"].m_bVisible = true;
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")";
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// Every change of a setting is stored at once in the selected port's Options/Balances/Balance
	/// (created on the first change) with its unit factors as UnitMultiply children; the cash
	/// register then relabels its amount shortcut.
	/// </summary>
	public void OnValueChanged(object pSender, EventArgs pArgs)
	{
		try
		{
			// With no current port there is nowhere to store the change, so it is dropped.
			if (this.m_pDataGrid.CurrentRow == null) return;
			String sPortName = this.m_pDataGrid.CurrentRow.Cells["sPortName"].Value as String;

			XmlElement pBalance = null;
			// Same lookup as SelectBalance, so both work on the last Balance with this sPortName.
			XmlElement pBalances = COptions.m_pOptions["Options"]["Balances"];
			for (XmlElement pNode = pBalances == null ? null : pBalances.FirstChild as XmlElement; pNode != null; pNode = pNode.NextSibling as XmlElement)
			{
				if (pNode.Name == "Balance" && (CXml.XmlToObj(typeof(String), pNode.GetAttribute("sPortName")) as String) == sPortName) pBalance = pNode;
			}
			// Balances and Balance are created only here, on the first change for a port;
			// SelectBalance never appends the default element it makes.
			if (pBalances == null)
				pBalances = COptions.m_pOptions["Options"].AppendChild(COptions.m_pOptions.CreateElement("Balances")) as XmlElement;
			if (pBalance == null)
			{
				pBalance = COptions.m_pOptions.CreateElement("Balance");
				pBalance.SetAttribute("sPortName", CXml.ObjToXml(sPortName));
				pBalances.AppendChild(pBalance);
			}

			// Every field is written on every change, not just the one that fired, so the element
			// always mirrors the whole form: changing only the baud rate on a new port also stores
			// the current enabled state, type, data bits and the rest.
			pBalance.SetAttribute("bEnabled", CXml.ObjToXml(this.m_pEnabled.Checked));
			pBalance.SetAttribute("iType", CXml.ObjToXml(this.m_pType.m_pValue));
			pBalance.SetAttribute("iFormat", CXml.ObjToXml(this.m_pFormat.m_pValue));
			pBalance.SetAttribute("iBaudRate", CXml.ObjToXml(this.m_pBaudRate.m_pValue));
			pBalance.SetAttribute("iDataBits", CXml.ObjToXml(this.m_pDataBits.m_pValue));
			pBalance.SetAttribute("iParity", CXml.ObjToXml(this.m_pParity.m_pValue));
			pBalance.SetAttribute("iHandshake", CXml.ObjToXml(this.m_pHandshake.m_pValue));
			pBalance.SetAttribute("iStopBits", CXml.ObjToXml(this.m_pStopBits.m_pValue));
			pBalance.SetAttribute("iMinWeight", CXml.ObjToXml(this.m_pMinWeight.m_pValue));
			pBalance.SetAttribute("iMaxWeight", CXml.ObjToXml(this.m_pMaxWeight.m_pValue));
			pBalance.SetAttribute("iRound", CXml.ObjToXml(this.m_pRound.m_pValue));
			pBalance.SetAttribute("bSimulator", CXml.ObjToXml(this.m_pSimulator.Checked));
			pBalance.SetAttribute("bLog", CXml.ObjToXml(this.m_pLog.Checked));

			// unit factors
			while (pBalance.FirstChild != null) pBalance.RemoveChild(pBalance.FirstChild);
			foreach (DictionaryEntry pEntry in this.m_pUnitMultiplies)
			{
				// Empty factor boxes are skipped, so their units get no UnitMultiply child and
				// SelectBalance shows them empty; Hashtable order is unspecified, so the order of
				// the children may differ between saves.
				Object iMultiply = (pEntry.Value as CTextBox).m_pValue;
				if (iMultiply == null) continue;
				XmlElement pUnit = COptions.m_pOptions.CreateElement("UnitMultiply");
				pUnit.SetAttribute("sUnit", CXml.ObjToXml(pEntry.Key));
				pUnit.SetAttribute("iMultiply", CXml.ObjToXml(iMultiply));
				pBalance.AppendChild(pUnit);
			}

			// The options are saved before SelectBalance reloads the form from the same element,
			// which refreshes the visibility of pSettings and pFormatContainer after enabling or a
			// type change.
			COptions.SaveOptions();
			this.SelectBalance();
			CWndManager.Instance.m_pPageCashier.InitializeWeight();
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")";
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// "Izvedi test" reads a weight from the selected port's scale with the settings on the page
	/// through CWndBalance and shows what it read.
	/// </summary>
	public override void OnSubmit(object pSender, EventArgs pArgs)
	{
		try
		{
			// test
			if (pSender == this.m_pTest && this.m_pDataGrid.CurrentRow != null)
			{
				// The dialog is the shared CWndBalance instance, so every field below is set on
				// each test; otherwise values from an earlier read would remain.
				CWndBalance pBalance = CWndBalance.Instance;
				pBalance.m_bSimulator = this.m_pSimulator.Checked;
				// These unboxing casts need each combo to hold a value; a null m_pValue throws
				// here and is reported by the catch without opening the dialog.
				pBalance.m_iType = (BalanceType)(Int32)this.m_pType.m_pValue;
				pBalance.m_iFormat = (BalanceFormat)(Int32)this.m_pFormat.m_pValue;
				pBalance.m_sPortName = this.m_pDataGrid.CurrentRow.Cells["sPortName"].Value as String;
				pBalance.m_iBaudRate = (Int32)this.m_pBaudRate.m_pValue;
				pBalance.m_iDataBits = (Int32)this.m_pDataBits.m_pValue;
				pBalance.m_pParity = (Parity)this.m_pParity.m_pValue;
				pBalance.m_pHandshake = (Handshake)this.m_pHandshake.m_pValue;
				pBalance.m_pStopBits = (StopBits)this.m_pStopBits.m_pValue;
				// The as ValueType casts pass an empty box, or the null round item, through as
				// null.
				pBalance.m_iMinWeight = this.m_pMinWeight.m_pValue as ValueType;
				pBalance.m_iMaxWeight = this.m_pMaxWeight.m_pValue as ValueType;
				pBalance.m_iRound = this.m_pRound.m_pValue as ValueType;
				pBalance.m_bLog = this.m_pLog.Checked;
				// ShowDialog blocks until CWndBalance sets DialogResult; only OK carries a
				// response, whose message is shown as a notice, and any other result shows nothing
				// here.
				if (pBalance.ShowDialog() == DialogResult.OK)
					CDebug.Show(pBalance.m_pResponse.m_sMessage, CDebug.Notice);
			}

			// default
			base.OnSubmit(pSender, pArgs);
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")";
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// Ignores events from any sender but the grid.
	/// </summary>
	public void OnSelectionChanged(object pSerder, EventArgs pArgs)
	{
		try
		{
			if (pSerder == this.m_pDataGrid)
			{
				this.SelectBalance();
			}
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")";
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// The disposing path runs DisposeUnmanagedResources, and the finally makes the base dispose
	/// run even if that throws; the finalizer path goes straight to base.Dispose(false).
	/// </summary>
	protected override void Dispose(bool bDisposing)
	{
		if (bDisposing)
		{
			try
			{
				this.DisposeUnmanagedResources();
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
