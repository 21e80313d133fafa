/*
 * Shows one reused dialog that lists storages with their company and office. The user picks a
 * storage with Enter or a double-click, or leaves with Escape. Callers set the optional filters
 * m_iOffice and m_iCashier and the preselected m_iStorage, then show the window from Instance.
 * OnLoad asks the server for companies, offices, the cashier and storages in one request and fills
 * the grid. Submit closes with OK only when a row is current, and OnClosing clears the three
 * inputs so the next showing starts empty. Every handler reports its exceptions through CDebug
 * instead of letting them escape.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;

partial class CWndStorages : CWindow
{
    /// <summary>
    /// The one window this class builds. The first constructor call sets it, and Instance returns
    /// it for every later showing.
    /// </summary>
    static public CWndStorages m_pInstance = null;
    /// <summary>
    /// Boxed id of the storage to make current after loading. It must be a boxed int to equal the
    /// grid's iStorage cell values. Nothing in this class writes the user's choice back here, so
    /// the choice stays as the grid's current row.
    /// </summary>
    public System.ValueType m_iStorage = null;
    /// <summary>
    /// Boxed cashier id. When it is set, only storages in that cashier's office are listed.
    /// </summary>
    public System.ValueType m_iCashier = null;
    /// <summary>
    /// Boxed office id, sent as the iOffice attribute of GetStorages.
    /// </summary>
    public System.ValueType m_iOffice = null;
    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
    /// <summary>
    /// The Escape shortcut button built in the constructor.
    /// </summary>
    public CButton m_pAbort;

    public  CWndStorages()
    {
        try
        {
            // A second construction returns before any control is built, so the window must be
            // obtained through Instance.
            if(m_pInstance != null)
                return;
            m_pInstance = this;

            this.Size = new System.Drawing.Size
            (
                600,
                400
            );
            this.Text = CTranslator.Translate("WndStorages" + "_" + "STORAGES", "Skladišča");
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.Load += new EventHandler(OnLoad);
            this.Shown += new EventHandler(OnShown);
            this.Closing += new System.ComponentModel.CancelEventHandler(OnClosing);
            this.KeyDown += new KeyEventHandler(OnKeyDown);
            this.KeyPreview = true;

            m_pLayout = new CPanel();
            // The panel lays out cells from this table markup and exposes each cell by its id. The
            // grid and the shortcut bar below are placed into those cells by id.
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

            // The inner two-cell table splits the status bar: the cancel button flows from the
            // left, and the confirm button from the right edge of a 200-pixel cell.
            m_pLayout["pShortcuts"].Controls.Add(oControl);

            var oFlowLayoutLeft = new FlowLayoutPanel();
            oFlowLayoutLeft.Dock = DockStyle.Fill;
            oControl["pShortcutsLeft"].Controls.Add(oFlowLayoutLeft);
            var oFlowLayoutRight = new FlowLayoutPanel();
            oFlowLayoutRight.Dock = DockStyle.Fill;
            oFlowLayoutRight.FlowDirection = FlowDirection.RightToLeft;
            oControl["pShortcutsRight"].Controls.Add(oFlowLayoutRight);

            // These buttons label Escape and Enter, the same keys OnKeyDown acts on.
            m_pAbort = AddShortcutButton(oFlowLayoutLeft, Keys.Escape, CTranslator.Translate("WndStorages" + "_" + "CANCELLOWER", "prekliči"));
            AddShortcutButton(oFlowLayoutRight, Keys.Enter, CTranslator.Translate("WndStorages" + "_" + "SUBMITLOWER", "potrdi"));
            //* shortcuts *//

            m_pDataGrid = new CDataGridView();
            m_pDataGrid.Dock = DockStyle.Fill;
            // Rows come only from InitializeDataGrid. The user can neither edit, add nor remove
            // them.
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            m_pDataGrid.ReadOnly = true;
            // Double-clicking the grid submits, the same as Enter.
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            CDataGridViewTextBoxColumn cs;
            // Hidden column that holds the int storage id. InitializeDataGrid puts it first in
            // each row and later compares it with m_iStorage.
            cs = new CDataGridViewTextBoxColumn("iStorage", "iStorage", typeof(int), null);
            cs.Visible = false;
            m_pDataGrid.Columns.Add(cs);

            cs = new CDataGridViewTextBoxColumn("sCompany", CTranslator.Translate("WndStorages" + "_" + "COMPANY", "Podjetje"), typeof(string), null);
            cs.Width = 160;
            m_pDataGrid.Columns.Add(cs);

            cs = new CDataGridViewTextBoxColumn("sOffice", CTranslator.Translate("WndStorages" + "_" + "OFFICE", "Poslovalnica"), typeof(string), null);
            cs.Width = 160;
            m_pDataGrid.Columns.Add(cs);

            cs = new CDataGridViewTextBoxColumn("sStorage", CTranslator.Translate("WndStorages" + "_" + "STORAGE", "Skladišče"), typeof(string), null);
            cs.Width = 160;
            m_pDataGrid.Columns.Add(cs);

            cs = new CDataGridViewTextBoxColumn("sId", CTranslator.Translate("WndStorages" + "_" + "4BBF277E", "ID skl."), typeof(string), null);
            cs.Width = 100;
            // Only this column is marked sortable.
            cs.m_bSortable = true;
            m_pDataGrid.Columns.Add(cs);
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
    /// Dispose calls this before the base form is disposed. It has nothing to release.
    /// </summary>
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
    /// <summary>
    /// Creates the window on the first read and returns the same object on every later read.
    /// </summary>
    static public CWndStorages Instance
    {
        get
        {
            try
            {
                if(m_pInstance == null)
                    m_pInstance = new CWndStorages();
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
    public void  Submit()
    {
        try
        {
            // With no current row there is nothing to pick, for example when the list is empty
            // after a failed request. The window then stays open.
            if(m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("WndStorages" + "_" + "STORAGENOTSELECTED", "Skladišče ni izbrano."), CDebug.Error);
                return;
            }
            // Setting DialogResult on a modal form closes it, and the caller receives OK.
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
    /// Runs on every showing of the reused window, so the list is reloaded each time with the
    /// filters set just before the showing.
    /// </summary>
    public void  OnLoad(object  oS, EventArgs e)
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
    public void  OnShown(object  oS, EventArgs e)
    {
        try
        {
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
    /// KeyPreview lets the form see these keys before the grid does. Setting Handled stops the grid
    /// from also acting on them.
    /// </summary>
    public void  OnKeyDown(object  oS, KeyEventArgs e)
    {
        try
        {
            switch(e.KeyCode)
            {
                case Keys.Escape:
                    // The caller receives Abort when the user leaves with Escape.
                    this.DialogResult = DialogResult.Abort;
                    e.Handled = true;
                    break;
                case Keys.Enter:
                    this.Submit();
                    e.Handled = true;
                    break;
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.Up:
                case Keys.Down:
                    // Paging and arrow keys are passed on to the grid through ForceOnKeyDown.
                    m_pDataGrid.ForceOnKeyDown(e);
                    e.Handled = true;
                    break;
                case Keys.Home:
                    // The Rows.Count guard keeps the indexer from being read on an empty grid. The
                    // visible sStorage column is used because the iStorage column is hidden, and a
                    // hidden cell cannot become current.
                    if(m_pDataGrid.Rows.Count > 0)
                        m_pDataGrid.CurrentCell = m_pDataGrid["sStorage", 0];
                    e.Handled = true;
                    break;
                case Keys.End:
                    if(m_pDataGrid.Rows.Count > 0)
                        m_pDataGrid.CurrentCell = m_pDataGrid["sStorage", m_pDataGrid.Rows.Count - 1];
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
            // Only a double-click that came from the grid submits.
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
    /// Lists the storages to pick from, with their company and office titles. m_iOffice, when
    /// set, keeps only that office's storages; m_iCashier, when set, keeps only the storages of
    /// the cashier's office. The row of m_iStorage, when listed, becomes the current one.
    /// </summary>
    public void InitializeDataGrid()
    {
        try
        {
            // One packet carries every command. The reply lists Company, Office, the optional
            // Cashier and Storage elements side by side under Packet.
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
            // The cashier is requested only when that filter is set. Its office drives the storage
            // filter further down.
            if(m_iCashier != null)
            {
                pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCashiers"));
                pRequest["Packet"]["GetCashiers"].SetAttribute("iCashier", CXml.ObjToXml(m_iCashier));
            }
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetStorages"));
            if(m_iOffice != null)
                pRequest["Packet"]["GetStorages"].SetAttribute("iOffice", CXml.ObjToXml(m_iOffice));
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
                CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                true, false, true, false) as CCommunicationDocument;
            // The grid is cleared before the null check, so a failed request leaves an empty list
            // and not the previous one.
            m_pDataGrid.Rows.Clear();
            if(pReply == null)
                return;

            // Lookup tables keyed by the raw id attribute text: company title, office title, and
            // the office's company id. A missing key reads as null, which leaves that cell empty.
            System.Collections.Hashtable pCompanies = new System.Collections.Hashtable();
            System.Collections.Hashtable pOffices = new System.Collections.Hashtable();
            System.Collections.Hashtable pOfficesCompanies = new System.Collections.Hashtable();
            string sCashierOffice = null;
            // The first pass only fills the lookups, so each storage gets its names whatever order
            // the elements arrive in.
            for(System.Xml.XmlElement pElement = pReply["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement)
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
            for(System.Xml.XmlElement pElement = pReply["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement)
            {
                if(pElement.Name != "Storage")
                    continue;

                string sOffice = pElement.GetAttribute("iOffice");
                // A storage is dropped only when a cashier was requested and that cashier's office
                // is known and non-empty. For example, with cashier office "3", storages with
                // iOffice "3" stay and those with "4" go. With no Cashier element in the reply,
                // every storage stays.
                if(m_iCashier != null && sCashierOffice != null && sCashierOffice != "" && sOffice != sCashierOffice)
                    continue;
                string sCompany = pElement.GetAttribute("iCompany");
                // A storage without its own iCompany takes its office's company. For example, a
                // storage with iOffice "4", where office 4 belongs to company "2", shows company
                // 2's title.
                if(sCompany == "" && pOfficesCompanies[sOffice] != null)
                    sCompany = pOfficesCompanies[sOffice] as string;

                DataGridViewRow pRow = new DataGridViewRow();
                // The values follow the column order: iStorage, sCompany, sOffice, sStorage, sId.
                pRow.CreateCells(m_pDataGrid,
                    CXml.XmlToObj(typeof(int), pElement.GetAttribute("iStorage")),
                    pCompanies[sCompany] as string,
                    pOffices[sOffice] as string,
                    CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string,
                    CXml.XmlToObj(typeof(string), pElement.GetAttribute("sId")) as string
                );
                pRows.Add(pRow);
            }
            // All rows are added in one AddRange call and not with one Add per storage.
            m_pDataGrid.Rows.AddRange(pRows.ToArray());

            // Preselection compares boxed values with Equals. An m_iStorage of 5 as an int matches
            // a cell holding 5, while 5 as a long would not. The first match wins.
            if(m_iStorage != null)
                for(int i = 0; i < m_pDataGrid.Rows.Count; i++)
                    if(m_iStorage.Equals(m_pDataGrid.Rows[i].Cells["iStorage"].Value))
                    {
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
    /// Clearing the inputs on close means a caller must set them again before each showing, so no
    /// filter carries over from one use to the next.
    /// </summary>
    public void OnClosing(object oS, System.ComponentModel.CancelEventArgs e)
    {
        try
        {
            m_iStorage = null;
            m_iCashier = null;
            m_iOffice = null;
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
    /// Cleanup runs only on explicit disposal. The finally block disposes the base even if Cleanup
    /// throws.
    /// </summary>
    protected override void Dispose(bool bDisposing)
    {
        if(bDisposing)
        {
            try
            {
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
