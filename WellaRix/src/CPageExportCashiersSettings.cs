/*
 * Edits the per-register settings of external cash registers. The left grid is filled from a
 * GetCashiers request to the server, and selecting a row loads that register's Cashier element
 * from the options XML into the form on the right. InitializeExportCashiers shows only the form
 * rows the current values need. Each edit goes through OnValueChanged, which writes every field
 * back into the element, saves the options and reloads the form. OnSubmit browses for the driver
 * folder and runs a connection test against the stored settings. Layout cell ids in the
 * constructor must match the names the later methods look up.
 */
using System;
using System.IO.Ports;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.JScript;
using System.Management;
using System.Timers;
using System.Drawing;

partial class CPageExportCashiersSettings : CPage
{
    /// <summary>
    /// Set by the first constructor run and returned by Instance.
    /// </summary>
    public static CPageExportCashiersSettings m_pInstance;

    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;

    /// <summary>
    /// Controls bound to attributes of the selected register's Cashier element: m_pEnabled to
    /// bEnabled, m_pType to iType, m_pConnectionType to iConnectionType, and the serial fields to
    /// iBaudRate, iDataBits, iParity, iHandshake and iStopBits.
    /// </summary>
    public CCheckBox m_pEnabled;
    public CComboBox m_pType;
    public CComboBox m_pConnectionType;
    public CComboBox m_pPortName;
    public CComboBox m_pBaudRate;
    public CComboBox m_pDataBits;
    public CComboBox m_pParity;
    public CComboBox m_pHandshake;
    public CComboBox m_pStopBits;
    public CComboBox m_pPayment;
    public CCheckBox m_pLogging;
    public CCheckBox m_pSimulator;

    public CButton m_pTest;
    /// <summary>
    /// Bound to the sAddress attribute and shown only for a TCP connection.
    /// </summary>
    public CTextBox m_pAddress;
    /// <summary>
    /// Bound to the sExportCashiersFolder attribute and filled through the browse button next to
    /// it.
    /// </summary>
    public CTextBox m_pExportCashiersFolder;
    public CButton m_pExportCashiersFolderSearch;

    public CPageExportCashiersSettings()
        : base()
    {
        try
        {
            // Only the first page built gets controls; a later construction returns with every
            // field null.
            if (m_pInstance != null)
            {
                return;
            }

            m_pInstance = this;

            this.BackColor = Color.White;
            this.Text = CTranslator.Translate("PageExportCashiersSettings" + "_" + "53068F65", "Zunanja blagajna");

            this.m_pLayout = new CPanel();
            // The settings container and most of its rows start hidden with display: none.
            // InitializeExportCashiers later sets m_bVisible on the ids pSettingsContainer,
            // pSettings and the *Container rows, so renaming an id here breaks those lookups.
            this.m_pLayout.Initialize("<table><tr height=\"*\"><td id=\"pDataGrid\" width=\"260px\"></td><td width=\"*\" id=\"pSettingsContainer\" style=\"display: none\"><table><tr height=\"20px\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageExportCashiersSettings" + "_" + "ENABLED", "Vklopljen")) + "</td><td width=\"150px\" id=\"bEnabled\"></td></tr><tr height=\"*\" id=\"pSettings\"><td width=\"*\"><table><tr height=\"22px\" id=\"pTypeContainer\" style=\"display: none\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageExportCashiersSettings" + "_" + "4BD0C6F8", "Tip blagajne")) + "</td><td width=\"150px\" id=\"iType\"></td></tr><tr height=\"21px\" id=\"pExportCashiersFolder\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageExportCashiersSettings" + "_" + "530696B5", "Mapa gonilnika")) + "</td><td width=\"280px\" id=\"sExportCashiersFolder\"></td><td width=\"40px\" id=\"pExportCashiersFolderSearch\" style=\"padding-left: 1px\"></td><td width=\"*\" valign=\"middle\">" + CXml.Escape(CTranslator.Translate("PageExportCashiersSettings" + "_" + "51479516", "Mapa, v kateri je Quorion program za prenos QDRIVER.EXE.")) + "</td></tr><tr height=\"22px\" id=\"pConnectionTypeContainer\" style=\"display: none\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageExportCashiersSettings" + "_" + "5307492D", "Vrsta povezave")) + "</td><td width=\"150px\" id=\"iConnectionType\"></td></tr><tr height=\"22px\" id=\"pPortNameContainer\" style=\"display: none\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageExportCashiersSettings" + "_" + "509D10A7", "Serijski port")) + "</td><td width=\"150px\" id=\"sPortName\"></td></tr><tr height=\"22px\" id=\"pAddressContainer\" style=\"display: none\"><td width=\"180px\">" + CTranslator.Translate("PageExportCashiersSettings" + "_" + "50735283", "Naslov") + "</td><td width=\"180px\" id=\"sAddress\"></td></tr><tr height=\"22px\" id=\"pBaudRateContainer\" style=\"display: none\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageExportCashiersSettings" + "_" + "4BD0C6FB", "Baud Rate")) + "</td><td width=\"150px\" id=\"iBaudRate\"></td></tr><tr height=\"22px\" id=\"pDataBitsContainer\" style=\"display: none\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageExportCashiersSettings" + "_" + "4BD0C6FE", "Data Bits")) + "</td><td width=\"150px\" id=\"iDataBits\"></td></tr><tr height=\"22px\" id=\"pParityContainer\" style=\"display: none\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageExportCashiersSettings" + "_" + "4BD0C701", "Parity")) + "</td><td width=\"150px\" id=\"iParity\"></td></tr><tr height=\"22px\" id=\"pHandshakeContainer\" style=\"display: none\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageExportCashiersSettings" + "_" + "4BD0C704", "Handshake")) + "</td><td width=\"150px\" id=\"iHandshake\"></td></tr><tr height=\"22px\" id=\"pStopBitsContainer\" style=\"display: none\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageExportCashiersSettings" + "_" + "4BD0C707", "Stop Bits")) + "</td><td width=\"150px\" id=\"iStopBits\"></td></tr><tr height=\"40px\" id=\"pNoticeContainer\" style=\"display: none\"><td width=\"*\" id=\"pNotice\"></td></tr><tr height=\"20px\"><td width=\"*\"></td></tr><tr height=\"22px\" id=\"pTestContainer\" style=\"display: none\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("PageExportCashiersSettings" + "_" + "4E563F93", "Test povezave")) + "</td><td width=\"90px\" id=\"pTest\"></td></tr></table></td></tr></table></td></tr></table>");
            this.Controls.Add(this.m_pLayout);

            {
                this.m_pEnabled = new CCheckBox();
                // Each editable control sends ValueChanged to the same OnValueChanged, which saves
                // the whole form at once.
                this.m_pEnabled.ValueChanged += new EventHandler(OnValueChanged);
                this.m_pLayout["bEnabled"].Controls.Add(this.m_pEnabled);
            }
            {
                this.m_pExportCashiersFolder = new CTextBox(typeof(string));
                // The folder cannot be typed in. It changes only when OnSubmit assigns the browse
                // result, and it reaches the options only if that assignment raises ValueChanged.
                this.m_pExportCashiersFolder.Enabled = false;
                this.m_pExportCashiersFolder.m_bCapsLock = false;
                this.m_pLayout["sExportCashiersFolder"].Controls.Add(this.m_pExportCashiersFolder);

                this.m_pExportCashiersFolder.ValueChanged += new EventHandler(OnValueChanged);
            }
            {
                this.m_pExportCashiersFolderSearch = new CButton();
                this.m_pExportCashiersFolderSearch.Text = "...";
                this.m_pLayout["pExportCashiersFolderSearch"].Controls.Add(this.m_pExportCashiersFolderSearch);

                this.m_pExportCashiersFolderSearch.Submit += new EventHandler(OnSubmit);
            }
            {
                // Left empty here; InitializeExportCashiers refills it with the ports present each
                // time a register is shown.
                this.m_pPortName = new CComboBox();
                this.m_pLayout["sPortName"].Controls.Add(this.m_pPortName);

                this.m_pPortName.ValueChanged += new EventHandler(OnValueChanged);
            }
            {
                this.m_pAddress = new CTextBox(typeof(string));
                this.m_pAddress.m_bCapsLock = false;
                this.m_pLayout["sAddress"].Controls.Add(this.m_pAddress);

                this.m_pAddress.ValueChanged += new EventHandler(OnValueChanged);
            }
            {
                this.m_pDataGrid = new CDataGridView();
                this.m_pDataGrid.AllowUserToAddRows = false;
                this.m_pDataGrid.AllowUserToDeleteRows = false;
                this.m_pDataGrid.AllowUserToResizeRows = false;
                // The grid is only for choosing a register; SelectionChanged reloads the form for
                // the new current row.
                this.m_pDataGrid.ReadOnly = true;
                this.m_pDataGrid.SelectionChanged += new EventHandler(OnSelectionChanged);
                this.m_pLayout["pDataGrid"].Controls.Add(this.m_pDataGrid);
                {
                    // Holds the id that GetExportCashier matches against the iCashier attribute in
                    // the options.
                    CDataGridViewTextBoxColumn iCashier = new CDataGridViewTextBoxColumn("iCashier", "iCashier", typeof(Int32), null);
                    iCashier.Visible = false;
                    this.m_pDataGrid.Columns.Add(iCashier);
                }
                {
                    CDataGridViewTextBoxColumn sTitle = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PageExportCashiersSettings" + "_" + "53068F84", "Blagajna"), typeof(string), null);
                    sTitle.m_bFill = true;
                    this.m_pDataGrid.Columns.Add(sTitle);
                }
            }
            {
                this.m_pType = new CComboBox();
                this.m_pLayout["iType"].Controls.Add(this.m_pType);

                // The first item has a null value, so an untyped register shows this prompt, and
                // InitializeExportCashiers treats it as having no type.
                this.m_pType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageExportCashiersSettings" + "_" + "53068FF4", "Izberite vrsto blagajne")));
                this.m_pType.Items.Add(new CComboBoxItem((Int32)CExportCashiers.Type.Quorion, "Quorion"));
                // Index 0 is chosen before the handler is attached, so this default selection is
                // never saved as an edit. The other combo boxes follow the same order.
                this.m_pType.SelectedIndex = 0;
                this.m_pType.ValueChanged += new EventHandler(OnValueChanged);
            }
            {
                this.m_pConnectionType = new CComboBox();
                this.m_pLayout["iConnectionType"].Controls.Add(this.m_pConnectionType);

                this.m_pConnectionType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageExportCashiersSettings" + "_" + "5315B877", "Izberite vrsto povezave")));
                // Connection types are stored as their integer enum values, which
                // InitializeExportCashiers compares against Serial and Tcp.
                this.m_pConnectionType.Items.Add(new CComboBoxItem((Int32)CExportCashiers.ConnectionType.Serial, "Serijska RS232 ali USB"));
                this.m_pConnectionType.Items.Add(new CComboBoxItem((Int32)CExportCashiers.ConnectionType.Tcp, "Mrežna TCP"));
                this.m_pConnectionType.SelectedIndex = 0;
                this.m_pConnectionType.ValueChanged += new EventHandler(OnValueChanged);
            }
            {
                this.m_pBaudRate = new CComboBox();
                this.m_pLayout["iBaudRate"].Controls.Add(this.m_pBaudRate);

                // The first entry, 300, is also the fallback that InitializeExportCashiers uses
                // when iBaudRate is missing, so the default selection and the loaded default
                // agree.
                this.m_pBaudRate.Items.Add(new CComboBoxItem((Int32)300, "300"));
                this.m_pBaudRate.Items.Add(new CComboBoxItem((Int32)600, "600"));
                this.m_pBaudRate.Items.Add(new CComboBoxItem((Int32)1200, "1200"));
                this.m_pBaudRate.Items.Add(new CComboBoxItem((Int32)1800, "1800"));
                this.m_pBaudRate.Items.Add(new CComboBoxItem((Int32)2400, "2400"));
                this.m_pBaudRate.Items.Add(new CComboBoxItem((Int32)3600, "3600"));
                this.m_pBaudRate.Items.Add(new CComboBoxItem((Int32)4800, "4800"));
                this.m_pBaudRate.Items.Add(new CComboBoxItem((Int32)7200, "7200"));
                this.m_pBaudRate.Items.Add(new CComboBoxItem((Int32)9600, "9600"));
                this.m_pBaudRate.Items.Add(new CComboBoxItem((Int32)14400, "14400"));
                this.m_pBaudRate.Items.Add(new CComboBoxItem((Int32)19200, "19200"));
                this.m_pBaudRate.Items.Add(new CComboBoxItem((Int32)28800, "28800"));
                this.m_pBaudRate.Items.Add(new CComboBoxItem((Int32)31250, "31250"));
                this.m_pBaudRate.Items.Add(new CComboBoxItem((Int32)38400, "38400"));
                this.m_pBaudRate.Items.Add(new CComboBoxItem((Int32)57600, "57600"));
                this.m_pBaudRate.Items.Add(new CComboBoxItem((Int32)115200, "115200"));
                this.m_pBaudRate.SelectedIndex = 0;
                this.m_pBaudRate.ValueChanged += new EventHandler(OnValueChanged);
            }
            {
                this.m_pDataBits = new CComboBox();
                this.m_pLayout["iDataBits"].Controls.Add(this.m_pDataBits);

                // 5 is the first entry and the fallback for a missing iDataBits.
                this.m_pDataBits.Items.Add(new CComboBoxItem((Int32)5, "5"));
                this.m_pDataBits.Items.Add(new CComboBoxItem((Int32)6, "6"));
                this.m_pDataBits.Items.Add(new CComboBoxItem((Int32)7, "7"));
                this.m_pDataBits.Items.Add(new CComboBoxItem((Int32)8, "8"));
                this.m_pDataBits.SelectedIndex = 0;
                this.m_pDataBits.ValueChanged += new EventHandler(OnValueChanged);
            }
            {
                this.m_pParity = new CComboBox();
                this.m_pLayout["iParity"].Controls.Add(this.m_pParity);

                // System.IO.Ports enum values are stored as ints, so the saved numbers are the
                // Parity, Handshake and StopBits members themselves. None, None and One come first
                // and are the fallbacks when loading.
                this.m_pParity.Items.Add(new CComboBoxItem((Int32)Parity.None, "None"));
                this.m_pParity.Items.Add(new CComboBoxItem((Int32)Parity.Even, "Even"));
                this.m_pParity.Items.Add(new CComboBoxItem((Int32)Parity.Odd, "Odd"));
                this.m_pParity.Items.Add(new CComboBoxItem((Int32)Parity.Mark, "Mark"));
                this.m_pParity.Items.Add(new CComboBoxItem((Int32)Parity.Space, "Space"));
                this.m_pParity.SelectedIndex = 0;
                this.m_pParity.ValueChanged += new EventHandler(OnValueChanged);
            }
            {
                this.m_pHandshake = new CComboBox();
                this.m_pLayout["iHandshake"].Controls.Add(this.m_pHandshake);
                
                this.m_pHandshake.Items.Add(new CComboBoxItem((Int32)Handshake.None, "None"));
                this.m_pHandshake.Items.Add(new CComboBoxItem((Int32)Handshake.RequestToSend, "RTS"));
                this.m_pHandshake.Items.Add(new CComboBoxItem((Int32)Handshake.XOnXOff, "XON/XOFF"));
                this.m_pHandshake.Items.Add(new CComboBoxItem((Int32)Handshake.RequestToSendXOnXOff, "RTS, XON/XOFF"));
                this.m_pHandshake.SelectedIndex = 0;
                this.m_pHandshake.ValueChanged += new EventHandler(OnValueChanged);
            }
            {
                this.m_pStopBits = new CComboBox();
                this.m_pLayout["iStopBits"].Controls.Add(this.m_pStopBits);

                // StopBits.None is not offered, so only 1, 1.5 and 2 can be stored.
                this.m_pStopBits.Items.Add(new CComboBoxItem((Int32)StopBits.One, "1"));
                this.m_pStopBits.Items.Add(new CComboBoxItem((Int32)StopBits.OnePointFive, "1.5"));
                this.m_pStopBits.Items.Add(new CComboBoxItem((Int32)StopBits.Two, "2"));
                this.m_pStopBits.SelectedIndex = 0;
                this.m_pStopBits.ValueChanged += new EventHandler(OnValueChanged);
            }
            {
                this.m_pTest = new CButton();
                this.m_pTest.Text = CTranslator.Translate("PageExportCashiersSettings" + "_" + "4D22D976", "Izvedi test");
                this.m_pLayout["pTest"].Controls.Add(this.m_pTest);

                // The folder search button and this button share OnSubmit, which tells them apart
                // by sender.
                this.m_pTest.Submit += new EventHandler(OnSubmit);
            }
        }
        catch (Exception exc) { string sStackTrace = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace; CDebug.Debug(sStackTrace); CDebug.Write(sStackTrace); CDebug.SendMail("Debug report", sStackTrace); CDebug.Show(sStackTrace, CDebug.Error); }
    }

    #region Methods

    /// <summary>
    /// Calls the constructor only while m_pInstance is null; later calls return the same page.
    /// </summary>
    public static CPageExportCashiersSettings Instance { get { try { if (CPageExportCashiersSettings.m_pInstance == null) CPageExportCashiersSettings.m_pInstance = new CPageExportCashiersSettings(); } catch (Exception exc) { string sStackTrace = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace; CDebug.Debug(sStackTrace); CDebug.Write(sStackTrace); CDebug.SendMail("Debug report", sStackTrace); CDebug.Show(sStackTrace, CDebug.Error); } return CPageExportCashiersSettings.m_pInstance; } }

    public override void InitializeButtons() { try { base.InitializeButtons(); } catch (Exception exc) { string sStackTrace = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace; CDebug.Debug(sStackTrace); CDebug.Write(sStackTrace); CDebug.SendMail("Debug report", sStackTrace); CDebug.Show(sStackTrace, CDebug.Error); } }

    /// <summary>
    /// Reloads the form whenever the grid's current row changes; other senders are ignored.
    /// </summary>
    public void OnSelectionChanged(object oSender, EventArgs oArgs) { try { if (oSender == this.m_pDataGrid) { this.InitializeExportCashiers(); } } catch (Exception exc) { string sStackTrace = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace; CDebug.Debug(sStackTrace); CDebug.Write(sStackTrace); CDebug.SendMail("Debug report", sStackTrace); CDebug.Show(sStackTrace, CDebug.Error); } }

    /// <summary>
    /// Lists the cash registers (GetCashiers) and shows the settings of the selected one.
    /// </summary>
    public override void InitializePage()
    {
        try
        {
            // The request is a Packet holding one empty GetCashiers element, and each Cashier
            // child of the reply's Packet becomes one grid row.
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCashiers"));
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

            // The handler is detached while rows are cleared and added, so each row change does
            // not reload the form. The single InitializeExportCashiers call after reattaching does
            // that once.
            this.m_pDataGrid.SelectionChanged -= new EventHandler(OnSelectionChanged);
            this.m_pDataGrid.Rows.Clear();
            // A null reply leaves the grid empty, and the following reload then hides the whole
            // settings side.
            if (pReply != null)
            {
                foreach (System.Xml.XmlNode pCashier in pReply.SelectNodes("Packet/Cashier"))
                {
                    // A Cashier node without attributes gets -1 as its id and an empty title, the
                    // defaults passed here.
                    this.m_pDataGrid.AddRow(new object[] { CXml.GetAttribute(pCashier, "iCashier", -1), CXml.GetAttribute(pCashier, "sTitle", "") });
                }
            }
            this.m_pDataGrid.SelectionChanged += new EventHandler(OnSelectionChanged);

            this.InitializeExportCashiers();
        }
        catch (Exception exc) { string sStackTrace = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace; CDebug.Debug(sStackTrace); CDebug.Write(sStackTrace); CDebug.SendMail("Debug report", sStackTrace); CDebug.Show(sStackTrace, CDebug.Error); }
    }

    /// <summary>
    /// The settings of the register selected in the grid, kept in WellaRix.xml as
    /// Options/ExportCashiers/Cashier{iCashier}. With bCreate the element is added when missing;
    /// null when no register is selected.
    /// </summary>
    public System.Xml.XmlElement GetExportCashier(bool bCreate)
    {
        try
        {
            // A missing row, or a cell whose value is not a boxed int, means nothing is selected.
            if (this.m_pDataGrid.CurrentRow == null || !(this.m_pDataGrid.CurrentRow.Cells["iCashier"].Value is int))
            {
                return null;
            }
            int iCashier = (int)this.m_pDataGrid.CurrentRow.Cells["iCashier"].Value;

            // Requires an Options/ExportCashiers element in the options document; this method
            // never creates it, only Cashier children under it.
            System.Xml.XmlElement pExportCashiers = COptions.m_pOptions["Options"]["ExportCashiers"];
            foreach (System.Xml.XmlNode pNode in pExportCashiers.ChildNodes)
            {
                System.Xml.XmlElement pCashier = pNode as System.Xml.XmlElement;
                // The attribute is parsed to int and compared by value, so "7" matches row 7; an
                // unparsable attribute never matches. The first match wins, and any later
                // duplicate is never read.
                if (pCashier != null && pCashier.Name.Equals("Cashier") && iCashier.Equals(CXml.XmlToObj(typeof(int), pCashier.GetAttribute("iCashier"))))
                {
                    return pCashier;
                }
            }
            if (!bCreate)
            {
                return null;
            }
            // The new element holds only iCashier. It is neither filled nor saved here;
            // OnValueChanged writes the other attributes and saves.
            System.Xml.XmlElement pNew = COptions.m_pOptions.CreateElement("Cashier");
            pNew.SetAttribute("iCashier", CXml.ObjToXml(iCashier));
            pExportCashiers.AppendChild(pNew);
            return pNew;
        }
        catch (Exception exc) { string sStackTrace = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace; CDebug.Debug(sStackTrace); CDebug.Write(sStackTrace); CDebug.SendMail("Debug report", sStackTrace); CDebug.Show(sStackTrace, CDebug.Error); }
        return null;
    }

    /// <summary>
    /// Fills the fields with the selected register's settings and shows only the rows they need:
    /// the type when enabled, the connection type once a type is chosen, the serial parameters or
    /// the address for the chosen connection, and the test once a connection is chosen.
    /// </summary>
    public void InitializeExportCashiers()
    {
        try
        {
            // Lookup only, so showing a register never adds an element to the options; one is
            // created on its first edit.
            System.Xml.XmlElement pSettings = this.GetExportCashier(false);
            bool bSelected = this.m_pDataGrid.CurrentRow != null && this.m_pDataGrid.CurrentRow.Cells["iCashier"].Value is int;
            // With no valid row the whole right-hand side is hidden and nothing else is loaded.
            this.m_pLayout["pSettingsContainer"].m_bVisible = bSelected;
            if (!bSelected)
            {
                return;
            }

            // If the fields raised ValueChanged while being filled, OnValueChanged would save a
            // half-loaded form and call this method again midway. The flags are set before any
            // field is touched and cleared only after all of them are loaded.
            this.m_pEnabled.m_bEventsDisabled = true;
            this.m_pType.m_bEventsDisabled = true;
            this.m_pExportCashiersFolder.m_bEventsDisabled = true;
            this.m_pConnectionType.m_bEventsDisabled = true;
            this.m_pPortName.m_bEventsDisabled = true;
            this.m_pAddress.m_bEventsDisabled = true;
            this.m_pBaudRate.m_bEventsDisabled = true;
            this.m_pDataBits.m_bEventsDisabled = true;
            this.m_pParity.m_bEventsDisabled = true;
            this.m_pHandshake.m_bEventsDisabled = true;
            this.m_pStopBits.m_bEventsDisabled = true;

            // The port list reflects the ports present at this moment, rebuilt on every reload.
            this.m_pPortName.Items.Clear();
            foreach (string sPortName in System.IO.Ports.SerialPort.GetPortNames())
            {
                this.m_pPortName.Items.Add(new CComboBoxItem(sPortName, sPortName));
            }

            // A missing or unparsable bEnabled attribute leaves the box unchecked.
            this.m_pEnabled.Checked = pSettings != null && CXml.XmlToObj(typeof(bool), pSettings.GetAttribute("bEnabled")) is bool && (bool)CXml.XmlToObj(typeof(bool), pSettings.GetAttribute("bEnabled"));
            // With no element, the type and connection type get null, which is the value of their
            // prompt items.
            this.m_pType.m_pValue = pSettings == null ? null : CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iType"));
            this.m_pExportCashiersFolder.m_pValue = pSettings == null ? null : CXml.XmlToObj(typeof(string), pSettings.GetAttribute("sExportCashiersFolder"));
            this.m_pConnectionType.m_pValue = pSettings == null ? null : CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iConnectionType"));
            // The saved port name is compared with every listed port; a name saved but not listed
            // now is appended. For example, with only COM1 present and COM3 saved, the list
            // becomes COM1, COM3, so the saved choice can still be shown.
            string sPortNameValue = pSettings == null ? null : CXml.XmlToObj(typeof(string), pSettings.GetAttribute("sPortName")) as string;
            bool bPortListed = false;
            foreach (CComboBoxItem pItem in this.m_pPortName.Items)
            {
                if (sPortNameValue != null && sPortNameValue.Equals(pItem.m_pValue))
                {
                    bPortListed = true;
                }
            }
            if (sPortNameValue != null && !bPortListed)
            {
                // A port that is not plugged in now stays chosen.
                this.m_pPortName.Items.Add(new CComboBoxItem(sPortNameValue, sPortNameValue));
            }
            this.m_pPortName.m_pValue = sPortNameValue;
            this.m_pAddress.m_pValue = pSettings == null ? null : CXml.XmlToObj(typeof(string), pSettings.GetAttribute("sAddress"));
            // ?? applies when there is no element or the attribute does not parse. A register
            // never edited thus shows 300, 5, None, None and 1, which match index 0 of each list.
            this.m_pBaudRate.m_pValue = (pSettings == null ? null : CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iBaudRate"))) ?? (Int32)300;
            this.m_pDataBits.m_pValue = (pSettings == null ? null : CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iDataBits"))) ?? (Int32)5;
            this.m_pParity.m_pValue = (pSettings == null ? null : CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iParity"))) ?? (Int32)Parity.None;
            this.m_pHandshake.m_pValue = (pSettings == null ? null : CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iHandshake"))) ?? (Int32)Handshake.None;
            this.m_pStopBits.m_pValue = (pSettings == null ? null : CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iStopBits"))) ?? (Int32)StopBits.One;

            this.m_pEnabled.m_bEventsDisabled = false;
            this.m_pType.m_bEventsDisabled = false;
            this.m_pExportCashiersFolder.m_bEventsDisabled = false;
            this.m_pConnectionType.m_bEventsDisabled = false;
            this.m_pPortName.m_bEventsDisabled = false;
            this.m_pAddress.m_bEventsDisabled = false;
            this.m_pBaudRate.m_bEventsDisabled = false;
            this.m_pDataBits.m_bEventsDisabled = false;
            this.m_pParity.m_bEventsDisabled = false;
            this.m_pHandshake.m_bEventsDisabled = false;
            this.m_pStopBits.m_bEventsDisabled = false;

            // Visibility is taken from the loaded values and chains: a type is counted only when
            // enabled, and a connection kind only when there is a type. For example, enabled with
            // a type and Tcp shows the type, folder, connection type, address and test rows and
            // hides the serial rows. Enabled with no type shows only the type row.
            bool bEnabled = this.m_pEnabled.Checked;
            bool bType = bEnabled && this.m_pType.m_pValue is int;
            bool bSerial = bType && this.m_pConnectionType.m_pValue is int && (int)this.m_pConnectionType.m_pValue == (int)CExportCashiers.ConnectionType.Serial;
            bool bTcp = bType && this.m_pConnectionType.m_pValue is int && (int)this.m_pConnectionType.m_pValue == (int)CExportCashiers.ConnectionType.Tcp;

            this.m_pLayout["pSettings"].m_bVisible = bEnabled;
            this.m_pLayout["pTypeContainer"].m_bVisible = bEnabled;
            this.m_pLayout["pExportCashiersFolder"].m_bVisible = bType;
            this.m_pLayout["pConnectionTypeContainer"].m_bVisible = bType;
            this.m_pLayout["pPortNameContainer"].m_bVisible = bSerial;
            this.m_pLayout["pBaudRateContainer"].m_bVisible = bSerial;
            this.m_pLayout["pDataBitsContainer"].m_bVisible = bSerial;
            this.m_pLayout["pParityContainer"].m_bVisible = bSerial;
            this.m_pLayout["pHandshakeContainer"].m_bVisible = bSerial;
            this.m_pLayout["pStopBitsContainer"].m_bVisible = bSerial;
            this.m_pLayout["pAddressContainer"].m_bVisible = bTcp;
            // The test row appears only after a serial or TCP connection is chosen.
            this.m_pLayout["pTestContainer"].m_bVisible = bSerial || bTcp;
        }
        catch (Exception exc) { string sStackTrace = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace; CDebug.Debug(sStackTrace); CDebug.Write(sStackTrace); CDebug.SendMail("Debug report", sStackTrace); CDebug.Show(sStackTrace, CDebug.Error); }
    }

    /// <summary>
    /// Every edit stores the whole form for the selected register in WellaRix.xml at once and
    /// redraws the rows the new values need.
    /// </summary>
    public void OnValueChanged(object oSender, EventArgs oArgs)
    {
        try
        {
            // Only the form's own controls trigger a save; other senders fall through without
            // effect.
            if (oSender == this.m_pEnabled || oSender == this.m_pType || oSender == this.m_pExportCashiersFolder || oSender == this.m_pConnectionType || oSender == this.m_pPortName || oSender == this.m_pAddress || oSender == this.m_pBaudRate || oSender == this.m_pDataBits || oSender == this.m_pParity || oSender == this.m_pHandshake || oSender == this.m_pStopBits)
            {
                // The first edit of a register creates its element. Without a selected row nothing
                // is stored.
                System.Xml.XmlElement pSettings = this.GetExportCashier(true);
                if (pSettings == null)
                {
                    return;
                }
                // Every field is written, not only the one that changed, so the element always
                // holds a full, consistent set of attributes after any edit.
                pSettings.SetAttribute("bEnabled", CXml.ObjToXml(this.m_pEnabled.Checked));
                pSettings.SetAttribute("iType", CXml.ObjToXml(this.m_pType.m_pValue));
                pSettings.SetAttribute("sExportCashiersFolder", CXml.ObjToXml(this.m_pExportCashiersFolder.m_pValue));
                pSettings.SetAttribute("iConnectionType", CXml.ObjToXml(this.m_pConnectionType.m_pValue));
                pSettings.SetAttribute("sPortName", CXml.ObjToXml(this.m_pPortName.m_pValue));
                pSettings.SetAttribute("sAddress", CXml.ObjToXml(this.m_pAddress.m_pValue));
                pSettings.SetAttribute("iBaudRate", CXml.ObjToXml(this.m_pBaudRate.m_pValue));
                pSettings.SetAttribute("iDataBits", CXml.ObjToXml(this.m_pDataBits.m_pValue));
                pSettings.SetAttribute("iParity", CXml.ObjToXml(this.m_pParity.m_pValue));
                pSettings.SetAttribute("iHandshake", CXml.ObjToXml(this.m_pHandshake.m_pValue));
                pSettings.SetAttribute("iStopBits", CXml.ObjToXml(this.m_pStopBits.m_pValue));
                // Saved at once on every edit.
                COptions.SaveOptions();

                // The reload redraws the rows for the new values; its disabled events keep it from
                // coming back here.
                this.InitializeExportCashiers();
            }
        }
        catch (Exception exc) { string sStackTrace = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace; CDebug.Debug(sStackTrace); CDebug.Write(sStackTrace); CDebug.SendMail("Debug report", sStackTrace); CDebug.Show(sStackTrace, CDebug.Error); }
    }

    /// <summary>
    /// "..." picks the folder of QDRIVER.EXE; "Izvedi test" tries the connection the selected
    /// register's settings name (CExportCashiers.Test) and says how it went.
    /// </summary>
    public override void OnSubmit(object oSender, EventArgs oArgs)
    {
        try
        {
            if (oSender == this.m_pExportCashiersFolderSearch)
            {
                FolderBrowserDialog pDlgFolder = new FolderBrowserDialog();
                pDlgFolder.Description = CTranslator.Translate("PageExportCashiersSettings" + "_" + "530696B5", "Mapa gonilnika");
                // Cancelling the dialog returns here, so base.OnSubmit is not called for that
                // click.
                if (pDlgFolder.ShowDialog() != DialogResult.OK) return;

                this.m_pExportCashiersFolder.m_pValue = pDlgFolder.SelectedPath;
            }

            if (oSender == this.m_pTest)
            {
                // The test reads the stored element, not the controls. Because every edit is saved
                // at once the two agree, and a register never edited has no element, so the click
                // does nothing.
                System.Xml.XmlElement pSettings = this.GetExportCashier(false);
                if (pSettings == null)
                {
                    return;
                }
                if (CExportCashiers.Test(pSettings))
                {
                    CDebug.Show(CTranslator.Translate("PageExportCashiersSettings" + "_" + "TESTOK", "Povezava z blagajno deluje."), CDebug.Notice);
                }
                else
                {
                    // CExportCashiers.m_sLastError is appended to the failure message.
                    CDebug.Show(CTranslator.Translate("PageExportCashiersSettings" + "_" + "TESTERROR", "Povezava z blagajno ni uspela.") + "\n" + CExportCashiers.m_sLastError, CDebug.Error);
                }
            }

            // Reached for any other sender as well, after the branches above.
            base.OnSubmit(oSender, oArgs);
        }
        catch (Exception exc) { string sStackTrace = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace; CDebug.Debug(sStackTrace); CDebug.Write(sStackTrace); CDebug.SendMail("Debug report", sStackTrace); CDebug.Show(sStackTrace, CDebug.Error); }
    }

    #endregion
    #region Overrides

    /// <summary>
    /// OnDispose runs inside try, so base.Dispose(true) in the finally block still runs if it
    /// throws. The finalizer path skips OnDispose.
    /// </summary>
    protected override void Dispose(bool bDisposing)
    {
        if (bDisposing)
        {
            try
            {
                OnDispose();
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

    private void OnDispose() { try {  } catch (Exception exc) { string sStackTrace = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace; CDebug.Debug(sStackTrace); CDebug.Write(sStackTrace); CDebug.SendMail("Debug report", sStackTrace); CDebug.Show(sStackTrace, CDebug.Error); } }

    #endregion
}
