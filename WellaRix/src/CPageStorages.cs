/*
 * Shows every storage in a read-only grid and lets the user add, edit and delete them. The single
 * page instance is built once through Instance. InitializePage asks the service for companies,
 * offices and storages in one packet and rebuilds the grid rows. Add, Update and Delete are
 * reached through toolbar buttons via OnSubmit, through F1 and F2 via OnKeyDown, and through a
 * grid double click. Add and Update open the shared CWndAddStorage dialog, and after a save or
 * delete the page reloads and puts the selection back on a matching row. Each method catches its
 * own exceptions and reports them through CDebug.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime;
using System.ComponentModel;
using System.Media;
using System.Windows;
using System.Windows.Forms;

partial class CPageStorages : CPage
{
    /// <summary>
    /// Set by the first constructor run, before any control is built; Instance reads it so the page
    /// is created only once.
    /// </summary>
    public static CPageStorages m_pInstance;

    /// <summary>
    /// Layout panel whose single cell, id pDataGrid, hosts the grid.
    /// </summary>
    public CPanel m_pLayout;
    /// <summary>
    /// Grid of storages; InitializePage, SelectStorage, Update and Delete read and place cells
    /// through its column names.
    /// </summary>
    public CDataGridView m_pDataGrid;

    public CPageStorages()
    {
        // Every path through the try and catch below sets init, so the Dispose in finally runs
        // only if the catch block itself throws.
        bool init = false;
        try {
            // A second construction returns here with nothing built, and the first object stays
            // the instance.
            if(m_pInstance != null) {
                init = true;
                return;
            }
            else m_pInstance = this;
            BackColor = Color.White;
            Text = CTranslator.Translate("PageStorages_STORAGES", "Skladišča");

            // Key presses come from the window manager, which raises them whatever page is
            // showing; OnKeyDown filters them down to this page.
            CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

            m_pLayout = new CPanel();
            m_pLayout.Initialize(
                "<table>"
                + "<tr height=\"*\">"
                + "<td width=\"*\" id=\"pDataGrid\"></td>"
                + "</tr>"
                + "</table>"
            );
            Controls.Add(m_pLayout);

            m_pDataGrid = new CDataGridView();
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            // The grid only displays: rows cannot be added, deleted or edited in place, so every
            // change goes through the dialog and service requests.
            m_pDataGrid.ReadOnly = true;
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            CDataGridViewTextBoxColumn column;

            // The three hidden int columns hold the keys. They must come first and in this order
            // because InitializePage fills cells by position through CreateCells.
            column = new CDataGridViewTextBoxColumn("iStorage", "iStorage", typeof(int), null);
            column.Visible = false;
            m_pDataGrid.Columns.Add(column);

            column = new CDataGridViewTextBoxColumn("iCompany", "iCompany", typeof(int), null);
            column.Visible = false;
            m_pDataGrid.Columns.Add(column);

            column = new CDataGridViewTextBoxColumn("iOffice", "iOffice", typeof(int), null);
            column.Visible = false;
            m_pDataGrid.Columns.Add(column);

            // The visible text columns follow in the same positional order: company title, office
            // title, storage title, then sId.
            column = new CDataGridViewTextBoxColumn("sCompany", CTranslator.Translate("PageStorages_COMPANY", "Podjetje"), typeof(string), null);
            column.Width = 200;
            m_pDataGrid.Columns.Add(column);
            
            column = new CDataGridViewTextBoxColumn("sOffice", CTranslator.Translate("PageStorages_OFFICE", "Poslovalnica"), typeof(string), null);
            column.Width = 280;
            m_pDataGrid.Columns.Add(column);
            
            column = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PageStorages_STORAGE", "Skladišče"), typeof(string), null);
            column.Width = 200;
            m_pDataGrid.Columns.Add(column);
            
            column = new CDataGridViewTextBoxColumn("sId", CTranslator.Translate("PageStorages_4BBF260D", "ID"), typeof(string), null);
            column.Width = 100;
            m_pDataGrid.Columns.Add(column);

            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize(
                "<table bgcolor=\"#808080\">"
                + "<tr height=\"*\">"
                + "<td width=\"*\" id=\"pShortcuts\"></td>"
                + "</tr>"
                + "</table>"
            );
            // The shortcut panel is stored in m_pShortcutsContainer and is not added to this
            // page's Controls.
            m_pShortcutsContainer = pShortcutsContainer;

            FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
            pShortcuts.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);

            // The F1 and F2 buttons match the keys OnKeyDown handles; Delete has no shortcut and
            // is reached only from the toolbar.
            CWndManager.Instance.AddShortcutButton(
                pShortcuts,
                Keys.F1,
                CTranslator.Translate("PageStorages_ADDLOWER", "dodaj")
            );
            CWndManager.Instance.AddShortcutButton(
                pShortcuts,
                Keys.F2,
                CTranslator.Translate("PageStorages_UPDATELOWER", "popravi")
            );

            init = true;
        } catch(Exception ex) {
            // Same reporting as in every method of this class: the message and the exception's
            // stack, then the current stack, passed in turn to CDebug.Debug, Write, SendMail and
            // Show. The exception is not rethrown, so the caller goes on.
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
            init = true;
        } finally {
            if(!init) Dispose();
        }
    }

    // destructor
    private void Destroy()
    {
        // Holds no cleanup; Dispose calls it before base disposal.
        try {

        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    // singleton
    public static CPageStorages Instance
    {
        get {
            try {
                // The constructor stores itself in m_pInstance before building controls and
                // catches its own errors. A failure part way through therefore still leaves that
                // partly built page as the instance, and later calls do not retry.
                if(m_pInstance == null) m_pInstance = new CPageStorages();
            } catch(Exception ex) {
                string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sDesc);
                CDebug.Write(sDesc);
                CDebug.SendMail("Debug report", sDesc);
                CDebug.Show(sDesc, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    public override void InitializeButtons()
    {
        try {
            // The base buttons are set up first, then Add, Delete and Update are shown; OnSubmit
            // recognises these buttons by the same control names.
            base.InitializeButtons();
            CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    /// <summary>
    /// Loads every storage with the titles of its company and office. One packet asks for the
    /// companies, the offices and the storages; a storage without iCompany takes its office's.
    /// </summary>
    public override void InitializePage()
    {
        try {
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetStorages"));
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
                CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                true, false, true, false) as CCommunicationDocument;
            // Send has already reported a failed request; the grid keeps what it showed.
            if(pReply == null) return;

            // These lookup tables are keyed by the raw attribute text, not by parsed ints, so
            // storage attributes must match the office and company attributes character for
            // character. pOfficesCompanies maps an office key to its company key text.
            System.Collections.Hashtable pCompanies = new System.Collections.Hashtable();
            System.Collections.Hashtable pOffices = new System.Collections.Hashtable();
            System.Collections.Hashtable pOfficesCompanies = new System.Collections.Hashtable();
            // The first pass collects only Company and Office elements. Storages are read in a
            // second pass once both tables are complete, so element order in the reply does not
            // matter.
            for(System.Xml.XmlElement pElement = pReply["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement) {
                if(pElement.Name == "Company")
                    pCompanies[pElement.GetAttribute("iCompany")] = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string;
                else if(pElement.Name == "Office") {
                    pOffices[pElement.GetAttribute("iOffice")] = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string;
                    pOfficesCompanies[pElement.GetAttribute("iOffice")] = pElement.GetAttribute("iCompany");
                }
            }

            // Rows are cleared only after a reply has arrived; the new rows are gathered in a list
            // and added in one AddRange call.
            m_pDataGrid.Rows.Clear();
            System.Collections.Generic.List<DataGridViewRow> pRows = new System.Collections.Generic.List<DataGridViewRow>();
            for(System.Xml.XmlElement pElement = pReply["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement) {
                if(pElement.Name != "Storage") continue;

                string sOffice = pElement.GetAttribute("iOffice");
                string sCompany = pElement.GetAttribute("iCompany");
                // GetAttribute yields an empty string for a missing attribute. Example: a storage
                // with iOffice="7" and no iCompany, where office 7 has iCompany="3", gets sCompany
                // "3" and the company title stored under "3".
                if(sCompany == "" && pOfficesCompanies[sOffice] != null) sCompany = pOfficesCompanies[sOffice] as string;

                DataGridViewRow pRow = new DataGridViewRow();
                // Values follow the column order set in the constructor. A key absent from a table
                // gives null from the Hashtable, so an unknown company or office shows an empty
                // cell instead of failing.
                pRow.CreateCells(m_pDataGrid,
                    CXml.XmlToObj(typeof(int), pElement.GetAttribute("iStorage")),
                    CXml.XmlToObj(typeof(int), sCompany),
                    CXml.XmlToObj(typeof(int), sOffice),
                    pCompanies[sCompany] as string,
                    pOffices[sOffice] as string,
                    CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string,
                    CXml.XmlToObj(typeof(string), pElement.GetAttribute("sId")) as string
                );
                pRows.Add(pRow);
            }
            m_pDataGrid.Rows.AddRange(pRows.ToArray());
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    /// <summary>
    /// Makes the row of storage iStorage the current one; nothing changes when it is not listed.
    /// </summary>
    public void SelectStorage(ValueType iStorage)
    {
        try {
            // A null key, as after an add whose reply carried no key, changes nothing.
            if(iStorage == null) return;
            // Linear search. Equals on the boxed key matches only a value of the same type as the
            // cell, and InitializePage fills that cell through XmlToObj with typeof(int).
            for(int i = 0; i < m_pDataGrid.Rows.Count; i++)
                if(iStorage.Equals(m_pDataGrid.Rows[i].Cells["iStorage"].Value)) {
                    // The current cell goes on the visible sTitle column because a DataGridView
                    // refuses a current cell in a hidden column such as iStorage.
                    m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", i];
                    break;
                }
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    public void Add()
    {
        try {
            // A null key opens the dialog empty; after a save it holds the new storage's key.
            CWndAddStorage.Instance.m_iStorage = null;
            // The page reloads only on OK; Cancel leaves the grid as it was.
            if(CWndAddStorage.Instance.ShowDialog() == DialogResult.OK) {
                InitializePage();
                // InitializePage rebuilds every row, so the new row is found again by key, which
                // the dialog holds after Submit stored it.
                SelectStorage(CWndAddStorage.Instance.m_iStorage);
            }
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    /// <summary>
    /// Declared new, hiding Control.Update: calls inside this class reach this method, while calls
    /// through a Control reference reach the base repaint.
    /// </summary>
    public new void Update()
    {
        try {
            if(m_pDataGrid.CurrentRow == null) {
                CDebug.Show(CTranslator.Translate("PageStorages_NOTSELECTED", "Skladišče ni izbrano."), CDebug.Error);
                return;
            }
            // The key is read from the hidden column before the dialog opens, because reloading
            // the page replaces the rows and the current row with them.
            ValueType iStorage = m_pDataGrid.CurrentRow.Cells["iStorage"].Value as ValueType;

            CWndAddStorage.Instance.m_iStorage = iStorage;
            if(CWndAddStorage.Instance.ShowDialog() == DialogResult.OK) {
                InitializePage();
                SelectStorage(iStorage);
            }
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    public void Delete()
    {
        try {
            if(m_pDataGrid.CurrentRow == null) {
                CDebug.Show(CTranslator.Translate("PageStorages_NOTSELECTED", "Skladišče ni izbrano."), CDebug.Error);
                return;
            }
            // Read before the question and the request, while the current row is still the one the
            // user chose.
            ValueType iStorage = m_pDataGrid.CurrentRow.Cells["iStorage"].Value as ValueType;

            // Answering no leaves the registry untouched.
            if(CDebug.Question(CTranslator.Translate("PageStorages_DELETEQUESTION", "Ali ste prepričani, da želite izbrisati skladišče?"), CDebug.Warning, false) == false) return;

            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("DeleteStorage"));
            pRequest["Packet"]["DeleteStorage"].SetAttribute("iStorage", CXml.ObjToXml(iStorage));
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
                CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                true, false, true, false) as CCommunicationDocument;
            // A null reply means the service did not confirm the delete, so the grid is left
            // unchanged.
            if(pReply == null) return;

            // The selection moves to the row that now stands where the deleted one was.
            int iIndex = m_pDataGrid.CurrentRow.Index;
            InitializePage();
            // Example: with five rows and the last one, index 4, deleted, four rows remain and
            // Math.Min(4, 3) selects index 3. Deleting index 1 selects the row that moved up into
            // index 1. With no rows left, nothing is selected.
            if(m_pDataGrid.Rows.Count > 0)
                m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", Math.Min(iIndex, m_pDataGrid.Rows.Count - 1)];
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    public void OnKeyDown(object sender, KeyEventArgs e)
    {
        try {
            // Keys already handled elsewhere are ignored, as are keys that arrive while another
            // page, or no parent, is showing. Otherwise F1 adds and F2 edits, and the key is
            // marked handled.
            if(e.Handled || m_pParent == null || m_pParent.SelectedPage != this) return;

            switch((Keys) e.KeyCode) {
                case Keys.F1:
                    Add();
                    e.Handled = true;
                    break;
                case Keys.F2:
                    Update();
                    e.Handled = true;
                    break;
                default:
                    break;
            }

        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    public override void OnSubmit(object sender, EventArgs e)
    {
        try {
            // Each toolbar button is matched by identity against the named controls. base.OnSubmit
            // then runs for every sender, matched or not, while this page is selected.
            if(m_pParent == null || m_pParent.SelectedPage != this) return;

            if(sender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"]) Add();
            if(sender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"]) Delete();
            if(sender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"]) Update();
            base.OnSubmit(sender, e);

        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    public void OnDoubleClick(object sender, EventArgs e)
    {
        try {
            // A double click edits the current row; with no current row, Update shows the
            // not-selected message.
            if(sender == m_pDataGrid) {
                Update();
            }
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Destroy runs first, and the finally makes sure base disposal still happens if it throws;
        // with disposing false, only the base is called.
        if(disposing) {
            try {
                Destroy();
            } finally {
                base.Dispose(true);
            }
        }
        else base.Dispose(false);
    }
}
