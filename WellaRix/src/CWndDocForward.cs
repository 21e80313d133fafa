/*
 * Lets the user pick a storage from a grid and pulls waiting documents from an external SOAP
 * service into it. The constructor builds the grid and shortcut bar once for the shared instance.
 * On Load, the grid is filled through CManager. On Shown, the window logs in to the service
 * through the static Send. Enter or a double-click confirms through Submit, which requires a
 * current row. ImportDocuments reads that row, fetches documents with Send, resolves storage,
 * office, company, computer and items through CManager, and posts the documents back in one
 * request.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Text;
using System.IO;
using System.Drawing;
using System.Net;
using System.Xml;

partial class CWndDocForward : CWindow
{
    /// <summary>
    /// The shared window. The first constructor call sets it, and Instance returns it.
    /// </summary>
    static public CWndDocForward m_pInstance = null;
    /// <summary>
    /// Boxed storage id to preselect in the grid, or null for none. It is compared with Equals
    /// against the int cells of the iStorage column.
    /// </summary>
    public System.ValueType m_iStorage = null;
    /// <summary>
    /// Boxed cashier id, or null. When set, InitializeDataGrid also asks for this cashier and can
    /// limit the list to its office's storages.
    /// </summary>
    public System.ValueType m_iCashier = null;
    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
    public CButton m_pAbort;
    /// <summary>
    /// Message of the latest failure Send reports. It is static, so each reported failure
    /// overwrites it, and a success does not clear it.
    /// </summary>
    static public string m_sLastError = null;

    public  CWndDocForward()
    {
        try
        {
            // A second construction returns before building any control, so that object stays
            // empty and m_pInstance stays on the first window.
            if(m_pInstance != null)
                return;
            m_pInstance = this;

            this.Size = new System.Drawing.Size
            (
                600,
                400
            );
            this.Text = "DocForward";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.Load += new EventHandler(OnLoad);
            this.Shown += new EventHandler(OnShown);
            this.KeyDown += new KeyEventHandler(OnKeyDown);
            // KeyPreview lets the form see Enter, Escape and the navigation keys before the
            // focused grid does, so OnKeyDown can route them.
            this.KeyPreview = true;

            m_pLayout = new CPanel();
            m_pLayout.Initialize
            (
                @"<table>
                    <tr height=""*"">
                        <td id=""pDataGrid"" width=""*""></td>
                    </tr>
                    <tr height=""30px"" id=""pStatus"">
                        <td width=""*"" bgcolor=""#808080"" style=""padding: 2px"">
                            <table bgcolor=""#808080"">
                                <tr height=""*"">
                                    <td width=""*"" style=""padding-left: 5px; padding-right: 5px; font-size: 15px;"" id=""pShortcuts""></td>
                                </tr>
                            </table>
                        </td>
                    </tr>
                </table>"
            );
            this.Controls.Add(m_pLayout);

            //* shortcuts *//
            CPanel oControl;
            oControl = new CPanel();
            oControl.Initialize
            (
                @"<table bgcolor=""#808080"">
                    <tr height=""*"">
                        <td width=""*"" id=""pShortcutsLeft""></td>
                        <td width=""200px"" id=""pShortcutsRight""></td>
                    </tr>
                </table>"
            );

            m_pLayout["pShortcuts"].Controls.Add(oControl);

            var oFlowLayoutLeft = new FlowLayoutPanel();
            oFlowLayoutLeft.Dock = DockStyle.Fill;
            oControl["pShortcutsLeft"].Controls.Add(oFlowLayoutLeft);
            var oFlowLayoutRight = new FlowLayoutPanel();
            oFlowLayoutRight.Dock = DockStyle.Fill;
            oFlowLayoutRight.FlowDirection = FlowDirection.RightToLeft;
            oControl["pShortcutsRight"].Controls.Add(oFlowLayoutRight);

            // Only the Escape button is kept in a field. The Enter button's return value is
            // dropped.
            m_pAbort = AddShortcutButton(oFlowLayoutLeft, Keys.Escape, CTranslator.Translate("WndDocForward" + "_" + "CANCELLOWER", "prekliči"));
            AddShortcutButton(oFlowLayoutRight, Keys.Enter, CTranslator.Translate("WndDocForward" + "_" + "SUBMITLOWER", "potrdi"));
            //* shortcuts *//

            m_pDataGrid = new CDataGridView();
            m_pDataGrid.Dock = DockStyle.Fill;
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            // The grid is read-only and allows no added or deleted rows, so its rows come only
            // from InitializeDataGrid.
            m_pDataGrid.ReadOnly = true;
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            CDataGridViewTextBoxColumn cs;
            // Hidden column holding the storage id as an int. CreateCells fills cells by position,
            // so the column order here must match the order of values in InitializeDataGrid.
            cs = new CDataGridViewTextBoxColumn("iStorage", "iStorage", typeof(int), null);
            cs.Visible = false;
            m_pDataGrid.Columns.Add(cs);

            // The visible columns show the company, office and storage titles, followed by the
            // storage's sId. Only sId is marked sortable.
            cs = new CDataGridViewTextBoxColumn("sCompany", CTranslator.Translate("WndDocForward" + "_" + "COMPANY", "Podjetje"), typeof(string), null);
            cs.Width = 160;
            m_pDataGrid.Columns.Add(cs);

            cs = new CDataGridViewTextBoxColumn("sOffice", CTranslator.Translate("WndDocForward" + "_" + "OFFICE", "Poslovalnica"), typeof(string), null);
            cs.Width = 160;
            m_pDataGrid.Columns.Add(cs);

            cs = new CDataGridViewTextBoxColumn("sStorage", CTranslator.Translate("WndDocForward" + "_" + "STORAGE", "Skladišče"), typeof(string), null);
            cs.Width = 160;
            m_pDataGrid.Columns.Add(cs);

            cs = new CDataGridViewTextBoxColumn("sId", CTranslator.Translate("WndDocForward" + "_" + "4BBF277E", "ID skl."), typeof(string), null);
            cs.Width = 100;
            cs.m_bSortable = true;
            m_pDataGrid.Columns.Add(cs);
        }
        catch(Exception e)
        {
            // As in every handler here, the error is logged, mailed and shown. Construction stops
            // where it failed, so the window may be only partly built.
            string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    private void Cleanup()
    {
        try
        {
        }
        catch(Exception e)
        {
            string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    static public CWndDocForward Instance
    {
        get
        {
            try
            {
                // Creates the shared window on first use. The constructor records itself before
                // building, so even a failed build still returns that object.
                if(m_pInstance == null)
                    m_pInstance = new CWndDocForward();
            }
            catch(Exception e)
            {
                string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
            return m_pInstance;
        }
    }
    /// <summary>
    /// Posts a SOAP document to the service. With bReturnStream it returns the open XmlTextReader;
    /// otherwise it returns a CCommunicationDocument parsed from an XML or HTML reply. On failure
    /// it returns null. Each failure branch that reports an error sets m_sLastError, and bAlert
    /// decides whether that error is also shown.
    /// </summary>
    static public object  Send(XmlDocument pDocument, bool  bIntiniteRetry, bool  bReturnStream, bool  bAlert) // Vrne CCommunicationDocument ali null, ce request crkne (poklice Debug.Show)
    {
        try
        {
            CHttpWebRequest hRequest;
            string sAdministrator = @"service.docforward.com";
            string sProtocol = "https";
            int iPort = 443;
            string sHost = "service.docforward.com";
            string sString;
            CCommunicationDocument pCommunicationDocument;
            string sFileName = "engine.asmx";
            int iPrefixIndex;
            int iPortIndex;
            Stream pStream;
            string sErrorMessage;
            StreamReader pReader;
            XmlTextWriter pWriter;
            XmlTextReader pXmlReader;
            CHttpWebResponse oResponse;
            // A non-empty configured sAddress replaces the default host. The code below then
            // splits it into scheme, host and port.
            string sAddress = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["DocForward"].GetAttribute("sAddress")) as string; // Options/DocForward sAddress, sicer privzeti naslov
            if(sAddress != null && sAddress.Length > 0)
                sAdministrator = sAddress;
            if(sAdministrator != null)
            {
                // A scheme other than http or https is rejected. A given scheme resets the port to
                // its default before any explicit port is read: 443 for https and 80 for http.
                iPrefixIndex = sAdministrator.IndexOf("://");
                if(iPrefixIndex >= 0)
                {
                    sProtocol = sAdministrator.Substring(0, iPrefixIndex).ToLower();
                    if(sProtocol != "http" && sProtocol != "https")
                    {
                        m_sLastError = CTranslator.Translate("WndDocForward" + "_" + "4CBC3473", "Napačen naslov servisa.");
                        if(bAlert)
                            CDebug.Show(m_sLastError, CDebug.Error);
                        return null;
                    }
                    sAdministrator = sAdministrator.Remove(0, iPrefixIndex + "://".Length);
                    iPort = sProtocol == "https" ? 443 : 80;
                }
                if(iPrefixIndex >= 0)
                    iPortIndex = sAdministrator.IndexOf(":", iPrefixIndex);
                else
                    iPortIndex = sAdministrator.IndexOf(":");
                // Everything after the colon must parse as an int, or the address is rejected. For
                // example, "host:8443" without a scheme keeps https, sets the port to 8443 and the
                // host to "host".
                if(iPortIndex >= 0)
                { // Administratorju je dodan port
                    try
                    {
                        sString = sAdministrator.Substring(iPortIndex + 1);
                        iPort = int.Parse(sString);
                    }
                    catch(Exception)
                    {
                        m_sLastError = CTranslator.Translate("WndDocForward" + "_" + "4CBC3473", "Napačen naslov servisa.");
                        if(bAlert)
                            CDebug.Show(m_sLastError, CDebug.Error);
                        return null;
                    }
                    sAdministrator = sAdministrator.Substring(0, iPortIndex);
                }
                sHost = sAdministrator;
            }
            // With bIntiniteRetry true, the loop starts a new attempt after every failed one until
            // a reply is returned. With it false, the loop runs exactly once.
            while(true)
            {
                try
                {
                    hRequest = (CHttpWebRequest)CHttpWebRequest.Create(string.Format(@"{0}://{1}:{2}/{3}", sProtocol, sHost, iPort, sFileName));
                    hRequest.Method = "POST";
                    // Connecting and receiving each buffer may take 10 seconds; sending headers
                    // and body may take up to five minutes.
                    hRequest.m_iTimeoutConnection = 10000; // V milisecondah
                    hRequest.m_iTimeoutSendHeaderAndContent = 300000; // V milisecondah
                    hRequest.m_iTimeoutReceiveOneBuffer = 10000; // V milisecondah
                    hRequest.ContentType = "text/xml";
                    hRequest.Proxy = new WebProxy();
                    hRequest.SendChunked = false;
                    hRequest.TransmissionWarranty = false;
                    hRequest.AcceptLanguage = CTranslator.m_aLanguages;
                    // The document is written as UTF-8 straight into the request stream. The
                    // writer is closed before GetResponse so that the body is complete.
                    pWriter = new XmlTextWriter(hRequest.GetRequestStream(), System.Text.Encoding.UTF8);
                    pDocument.Save(pWriter);
                    pWriter.Close();
                    oResponse = (CHttpWebResponse)hRequest.GetResponse();
                    pStream = oResponse.GetResponseStream();
                    // Only the media type before any parameters is compared, so "text/xml;
                    // charset=utf-8" gives "text/xml". Any other type produces no result and no
                    // message, and that attempt ends at the retry check.
                    string sResponseType = oResponse.ContentType.Split(new char[] { ';' })[0].Trim();
                    if(sResponseType == "text/xml" || sResponseType == "text/html")
                    { // XmlTextreader potrebuje, da se twoRoots ne pojavi zaporedoma (mora biti tu nek tekst vmes). Zato pac za pStream damo StreamReader.
                        pReader = new StreamReader(pStream, System.Text.Encoding.UTF8, true, 16384);
                        pXmlReader = new XmlTextReader(pReader);
                        // The caller takes the reader together with the still-open response stream
                        // under it.
                        if(bReturnStream)
                            return pXmlReader;
                        try
                        {
                            pCommunicationDocument = new CCommunicationDocument();
                            pCommunicationDocument.Load(pXmlReader);
                            return pCommunicationDocument;
                        }
                        catch(Exception e)
                        {
                            // A reply that does not load as a CCommunicationDocument is reported
                            // with the host, the port and the parser's message, and control then
                            // falls to the retry check.
                            sErrorMessage = string.Format(@"[{0}:{1}] CCommunication: Unknown reply. [{2}]", sHost, iPort, e.Message);
                            CWndProgress.Hide(); // V primeru pregleda stanja (ni zarisan no window), slucajno pred catchom tole win32 App pusti vidno
                            m_sLastError = sErrorMessage;
                            if(bAlert)
                                CDebug.Show(sErrorMessage, CDebug.Error);
                        }
                    }
                }
				catch(Exception e)
				{
                    CWndProgress.Hide(); // V primeru pregleda stanja (ni zarisan no window), slucajno pred catchom tole win32 App pusti vidno
					// Failures while creating the request, sending it or receiving the reply land
					// here. The translated text is followed by the exception's own message.
					m_sLastError = CTranslator.Translate("WndDocForward" + "_" + "4E8AF2B3", "Napaka pri pošiljanju zahtevka na servis.") + "\r\n\r\n" + e.Message;
					if(bAlert)
						CDebug.Show(m_sLastError, CDebug.Error);
				}
                if(!bIntiniteRetry)
                    break;
            }
        }
        catch(Exception e)
        {
            // Unlike the other catches, this one mails no debug report and shows the error only
            // when bAlert is set.
            string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Write(s);
            m_sLastError = s;
            if(bAlert)
                CDebug.Show(s, CDebug.Error);
        }
        // Every path that did not return a reply earlier ends here with null.
        return null;
    }
    /// <summary>
    /// Confirms only when a grid row is current. Setting DialogResult to OK closes a form shown
    /// modally, and the chosen row stays current for ImportDocuments.
    /// </summary>
    public void  Submit()
    {
        try
        {
            if(m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("WndDocForward" + "_" + "STORAGENOTSELECTED", "Skladišče ni izbrano."), CDebug.Error);
                return;
            }
            this.DialogResult = DialogResult.OK;
        }
        catch(Exception e)
        {
            string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Sends a LogIn request and counts any parsed reply as success. The reply's content is not
    /// inspected, and errors are shown because bAlert is true.
    /// </summary>
    public bool  Login()
    {
        try
        {
            string tax_id = "TAX_ID_PLACEHOLDER";
            string password = "PASSWORD_PLACEHOLDER";
            
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><LogIn xmlns=\"http://docforward.com\"><taxID>"+tax_id+"</taxID><password>"+password+"</password></LogIn></soap:Body></soap:Envelope>");
            // The call makes one attempt and expects a parsed document, so a single failed attempt
            // means a failed login.
            if(CWndDocForward.Send(xml, false, false, true) == null)
                return false;
            
            return true;
        }
        catch(Exception e)
        {
            string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return false;
    }
    public void OnLoad(object oS, EventArgs e)
    {
        try
        {
            this.InitializeDataGrid(); // Moram klicati na load, ker imajo grids vchasih tezave, ce se updajta, preden je forma dejansko prikazana (.visible = true)
            this.CenterToScreen(); // Moram klicati sele na loadu, ker se pri shown vcasih ze prej prikaze (zato da prej updatam data in ne vidim tega). Sele ko se potem forma prikaze (.visible = true) se centrira, ker se takrat sele lahko izracuna njen position
        }
        catch(Exception ex)
        {
            string s = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public void OnShown(object oS, EventArgs e)
    {
        try
        {
            // A failed login closes the window with Abort, the same result Escape gives.
            if(!Login())
                this.DialogResult = DialogResult.Abort;
        }
        catch(Exception ex)
        {
            string s = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public void  OnValueChanged(object  oS, EventArgs e)
    {
        try
        {
            if(this.Visible) // Pri prvem loadu bo reloadov z this.Visible == false, kar v InitializeDataGridu refresha userControle in to lahko porusi data tables, ki so v njih. Zato to ovira
                this.InitializeDataGrid();
        }
        catch(Exception ex)
        {
            string s = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public void  OnKeyDown(object  oS, KeyEventArgs e)
    {
        try
        {
            switch(e.KeyCode)
            {
                case Keys.Escape:
                    // Escape closes with Abort rather than Cancel.
                    this.DialogResult = DialogResult.Abort;
                    e.Handled = true;
                    break;
                // Enter goes through Submit, so the window closes only when a row is current.
                case Keys.Enter:
                    this.Submit();
                    e.Handled = true;
                    break;
                // Paging and arrow keys are forwarded to the grid and marked handled, because the
                // form sees them first through KeyPreview.
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.Up:
                case Keys.Down:
                    m_pDataGrid.ForceOnKeyDown(e);
                    e.Handled = true;
                    break;
                case Keys.Home:
                    // Home and End select the sCompany cell of the first or last row. An empty
                    // grid is left as it is.
                    if(m_pDataGrid.Rows.Count > 0)
                        m_pDataGrid.CurrentCell = m_pDataGrid["sCompany", 0];
                    e.Handled = true;
                    break;
                case Keys.End:
                    if(m_pDataGrid.Rows.Count > 0)
                        m_pDataGrid.CurrentCell = m_pDataGrid["sCompany", m_pDataGrid.Rows.Count - 1];
                    e.Handled = true;
                    break;
            }
        }
        catch(Exception ex)
        {
            string s = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public void  OnDoubleClick(object  oS, EventArgs e)
    {
        try
        {
            // Only a double-click on the grid itself confirms.
            if(oS == m_pDataGrid)
                this.Submit();
            return;
        }
        catch(Exception ex)
        {
            string s = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// Lists the storages to import into, with their company and office titles. m_iCashier, when
    /// set, keeps only the storages of the cashier's office. The row of m_iStorage, when listed,
    /// becomes the current one.
    /// </summary>
    public void InitializeDataGrid()
    {
        try
        {
            // One packet asks for companies, offices, the cashier (when m_iCashier is set) and
            // storages, so one round trip brings every lookup the rows need.
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
            if(m_iCashier != null)
            {
                pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCashiers"));
                pRequest["Packet"]["GetCashiers"].SetAttribute("iCashier", CXml.ObjToXml(m_iCashier));
            }
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetStorages"));
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
                CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                true, false, true, false) as CCommunicationDocument;
            // Rows are cleared before the null check, so a failed request leaves an empty grid
            // rather than the previous list.
            m_pDataGrid.Rows.Clear();
            if(pReply == null)
                return;

            // These tables are keyed by the id strings exactly as the reply's attributes hold
            // them, and the Storage pass looks them up with the same unparsed strings. If several
            // Cashier elements arrive, the last one's office wins.
            System.Collections.Hashtable pCompanies = new System.Collections.Hashtable();
            System.Collections.Hashtable pOffices = new System.Collections.Hashtable();
            System.Collections.Hashtable pOfficesCompanies = new System.Collections.Hashtable();
            string sCashierOffice = null;
            for(XmlElement pElement = pReply["Packet"].FirstChild as XmlElement; pElement != null; pElement = pElement.NextSibling as XmlElement)
            {
                if(pElement.Name == "Company")
                    pCompanies[pElement.GetAttribute("iCompany")] = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string;
                else if(pElement.Name == "Office")
                {
                    pOffices[pElement.GetAttribute("iOffice")] = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string;
                    pOfficesCompanies[pElement.GetAttribute("iOffice")] = pElement.GetAttribute("iCompany");
                }
                else if(pElement.Name == "Cashier")
                    sCashierOffice = pElement.GetAttribute("iOffice");
            }

            System.Collections.Generic.List<DataGridViewRow> pRows = new System.Collections.Generic.List<DataGridViewRow>();
            // Second pass over the same elements. Lookups are complete only after the first pass,
            // so this works even when storages come before companies and offices in the reply.
            for(XmlElement pElement = pReply["Packet"].FirstChild as XmlElement; pElement != null; pElement = pElement.NextSibling as XmlElement)
            {
                if(pElement.Name != "Storage")
                    continue;

                string sOffice = pElement.GetAttribute("iOffice");
                // The filter applies only when a cashier was asked for and the reply gave it a
                // non-empty office. Otherwise every storage is listed.
                if(m_iCashier != null && sCashierOffice != null && sCashierOffice != "" && sOffice != sCashierOffice)
                    continue;
                string sCompany = pElement.GetAttribute("iCompany");
                // A storage without its own iCompany takes its office's company. If neither is
                // known, the Hashtable returns null and the company cell stays empty.
                if(sCompany == "" && pOfficesCompanies[sOffice] != null)
                    sCompany = pOfficesCompanies[sOffice] as string;

                DataGridViewRow pRow = new DataGridViewRow();
                pRow.CreateCells(m_pDataGrid,
                    CXml.XmlToObj(typeof(int), pElement.GetAttribute("iStorage")),
                    pCompanies[sCompany] as string,
                    pOffices[sOffice] as string,
                    CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string,
                    CXml.XmlToObj(typeof(string), pElement.GetAttribute("sId")) as string
                );
                pRows.Add(pRow);
            }
            // Rows are built first and added in one AddRange call.
            m_pDataGrid.Rows.AddRange(pRows.ToArray());

            if(m_iStorage != null)
                for(int i = 0; i < m_pDataGrid.Rows.Count; i++)
                    if(m_iStorage.Equals(m_pDataGrid.Rows[i].Cells["iStorage"].Value))
                    {
                        // The current cell is set on the visible sStorage column because iStorage
                        // is hidden, and a hidden cell cannot become current. If no row matches,
                        // the grid keeps its default current cell.
                        m_pDataGrid.CurrentCell = m_pDataGrid["sStorage", i];
                        break;
                    }
        }
        catch(Exception ex)
        {
            string s = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    /// <summary>
    /// After the storage is chosen (DialogResult.OK): asks DocForward (GetDocuments) for the
    /// e-invoices waiting and stores each one as a goods receipt (Document iType=2, iStatus=3) of
    /// the chosen storage, its Item rows matched to the items by sCipher. Returns how many were
    /// imported; 0 (with a message) when none wait, -1 when DocForward or the service failed.
    /// </summary>
    public int ImportDocuments()
    {
        try
        {
            // Same check as Submit, since the storage comes from the current row. A missing row
            // counts as a failure and returns -1.
            if(m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("WndDocForward" + "_" + "STORAGENOTSELECTED", "Skladišče ni izbrano."), CDebug.Error);
                return -1;
            }
            // Boxed int from the hidden column. Both requests below send it back as text through
            // ObjToXml.
            object iStorage = m_pDataGrid.CurrentRow.Cells["iStorage"].Value;

            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><GetDocuments xmlns=\"http://docforward.com\" /></soap:Body></soap:Envelope>");
            // One attempt, a parsed reply, and errors shown. A null reply ends the import with -1
            // before anything is written.
            CCommunicationDocument pReceived = CWndDocForward.Send(xml, false, false, true) as CCommunicationDocument;
            if(pReceived == null)
                return -1;
            // GetElementsByTagName finds Document elements at any depth, in document order,
            // whatever SOAP wrapping surrounds them.
            XmlNodeList aDocuments = pReceived.GetElementsByTagName("Document");
            if(aDocuments.Count == 0)
            {
                CDebug.Show(CTranslator.Translate("WndDocForward" + "_" + "NODOCUMENTS", "Ni dokumentov za uvoz."), CDebug.Notice);
                return 0;
            }

            // the storage (its company and office), the workstation and the items the invoices name
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetStorages"));
            pRequest["Packet"]["GetStorages"].SetAttribute("iStorage", CXml.ObjToXml(iStorage));
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetComputers"));
            // The computer is looked up by the session's computer user name, and its iComputer is
            // stamped on every document.
            pRequest["Packet"]["GetComputers"].SetAttribute("sUsername", CManager.m_pSession.m_sComputerUsername);
            System.Collections.Generic.List<string> aCiphers = new System.Collections.Generic.List<string>();
            // One GetItems is added per distinct sCipher across all documents. For example, three
            // invoices that each name the same cipher twice add a single GetItems.
            foreach(XmlElement pDocument in aDocuments)
                foreach(XmlNode pNode in pDocument.ChildNodes)
                    if(pNode is XmlElement && pNode.Name == "Item" && !aCiphers.Contains((pNode as XmlElement).GetAttribute("sCipher")))
                    {
                        aCiphers.Add((pNode as XmlElement).GetAttribute("sCipher"));
                        XmlElement pGetItems = pRequest.CreateElement("GetItems");
                        pGetItems.SetAttribute("sCipher", (pNode as XmlElement).GetAttribute("sCipher"));
                        pRequest["Packet"].AppendChild(pGetItems);
                    }
            // Second round trip: the storage, offices, computer and items arrive in one packet.
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
                CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                true, false, true, false) as CCommunicationDocument;
            if(pReply == null)
                return -1;
            // The first Storage and Computer in the reply are used. If either is missing, reading
            // it throws, the catch reports it, and the method returns -1.
            XmlElement pStorage = pReply["Packet"]["Storage"];
            XmlElement pComputer = pReply["Packet"]["Computer"];
            string sOffice = pStorage.GetAttribute("iOffice");
            string sCompany = pStorage.GetAttribute("iCompany");
            System.Collections.Hashtable pItems = new System.Collections.Hashtable();
            foreach(XmlNode pNode in pReply["Packet"].ChildNodes)
            {
                // As in InitializeDataGrid, a storage without iCompany takes the company of its
                // office.
                if(pNode is XmlElement && pNode.Name == "Office" && (pNode as XmlElement).GetAttribute("iOffice") == sOffice && sCompany == "")
                    sCompany = (pNode as XmlElement).GetAttribute("iCompany");
                // Items are keyed by sCipher, and a later Item with the same cipher replaces an
                // earlier one.
                if(pNode is XmlElement && pNode.Name == "Item")
                    pItems[(pNode as XmlElement).GetAttribute("sCipher")] = pNode;
            }

            CCommunicationDocument pSend = new CCommunicationDocument();
            foreach(XmlElement pDocument in aDocuments)
            {
                XmlElement pAdd = pSend.CreateElement("AddDocument");
                // Only unprefixed attributes other than xmlns are copied, so namespace
                // declarations from the SOAP reply are not carried into the packet.
                foreach(XmlAttribute pAttribute in pDocument.Attributes)
                    if(pAttribute.Prefix == "" && pAttribute.Name != "xmlns")
                        pAdd.SetAttribute(pAttribute.Name, pAttribute.Value);
                // These values are set after the copy, so they override any attributes of the same
                // name the received document carried.
                pAdd.SetAttribute("iComputer", pComputer.GetAttribute("iComputer"));
                pAdd.SetAttribute("iType", CXml.ObjToXml(2)); // prevzemni list
                pAdd.SetAttribute("iStatus", CXml.ObjToXml(3));
                pAdd.SetAttribute("iCompany", sCompany);
                pAdd.SetAttribute("iOffice", sOffice);
                pAdd.SetAttribute("iStorage", CXml.ObjToXml(iStorage));
                pAdd.SetAttribute("bBooked", CXml.ObjToXml(false));
                // The document's own pCreated is kept, and the current time is used only when it
                // has none.
                if(pAdd.GetAttribute("pCreated") == "")
                    pAdd.SetAttribute("pCreated", CXml.ObjToXml(DateTime.Now));
                foreach(XmlNode pNode in pDocument.ChildNodes)
                {
                    if(!(pNode is XmlElement) || pNode.Name != "Item")
                        continue;
                    XmlElement pItem = pSend.CreateElement("Item");
                    foreach(XmlAttribute pAttribute in pNode.Attributes)
                        if(pAttribute.Prefix == "" && pAttribute.Name != "xmlns")
                            pItem.SetAttribute(pAttribute.Name, pAttribute.Value);
                    // A known cipher supplies its iItem, and supplies sTitle and sUnit only where
                    // the received item left them empty. An unknown cipher is sent without iItem.
                    XmlElement pKnown = pItems[pItem.GetAttribute("sCipher")] as XmlElement;
                    if(pKnown != null)
                    {
                        pItem.SetAttribute("iItem", pKnown.GetAttribute("iItem"));
                        if(pItem.GetAttribute("sTitle") == "")
                            pItem.SetAttribute("sTitle", pKnown.GetAttribute("sTitle"));
                        if(pItem.GetAttribute("sUnit") == "")
                            pItem.SetAttribute("sUnit", pKnown.GetAttribute("sUnit"));
                    }
                    pAdd.AppendChild(pItem);
                }
                pSend["Packet"].AppendChild(pAdd);
            }
            // All documents go out in a single packet. A null reply gives -1; otherwise the method
            // returns the count of Document elements received, not a count read from the reply.
            pReply = CManager.Send(CManager.m_pSession, pSend,
                CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                true, false, true, false) as CCommunicationDocument;
            if(pReply == null)
                return -1;
            return aDocuments.Count;
        }
        catch(Exception ex)
        {
            string s = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return -1;
    }
    protected override void Dispose(bool bDisposing)
    {
        if(bDisposing)
        {
            try
            {
                // Cleanup runs inside try so that base.Dispose in the finally still releases the
                // form if Cleanup throws.
                this.Cleanup();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
            base.Dispose(false);

        return;
    }
}
