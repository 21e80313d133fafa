/*
 * A single page object shows cash registers in a read-only grid and lets the user add, edit or
 * delete them, or open the end-of-study window for one register. InitializePage sends one packet
 * that asks for companies, offices and cashiers. It joins the company and office titles to each
 * cashier by id, sorts the rows and refills the grid. Add and Update open CWndAddCashier, and
 * Delete sends DeleteCashier; each success reloads the grid and calls CWndManager.InitializeMenu.
 * F1 and F2 come through the shared CWndManager.KeyDown event, and the toolbar buttons and context
 * menu come through OnSubmit; both act only while this page is the one selected in m_pParent. Each
 * public method, and the Instance getter, catches its own exceptions and reports them through
 * CDebug.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// m_pInstance holds the page that Instance hands out; a constructor run while it is already set
/// returns an object with no layout, grid, menu or KeyDown subscription.
/// </summary>
internal class CPageCashiers : CPage
{
    // Constructors, Destructors
    public CPageCashiers()
    {
        // bFinished tells the finally block whether construction reached a known end: the early
        // return, the normal return or the catch. The half-built page is disposed only when none
        // of these set it.
        bool bFinished = false;
        try
        {
            // An existing page makes this object return at once, before any control or handler is
            // created; Instance is the route that reuses the existing page.
            if (m_pInstance != null)
            {
                bFinished = true;
                return;
            }

            // Set instance
            m_pInstance = this;

            // Set background color
            BackColor = Color.White;
            Text = CTranslator.Translate("PageCashiers_4BBF1CEE", "Blagajne");

            // Handle keydown
            CWndManager.Instance.KeyDown += OnKeyDown;

            // Create layout
            m_pLayout = new CPanel();
            // The id pDataGrid in the markup is the key that m_pLayout["pDataGrid"] uses below to
            // find the cell the grid is placed in.
            m_pLayout.Initialize("<table><tr height=\"*\"><td width=\"*\" id=\"pDataGrid\"></td></tr></table>");
            Controls.Add(m_pLayout);

            // Create menu
            m_pMenu = new ContextMenuStrip();

            // Menu - End of Study
            CToolStripMenuItem pStudyEnd = new CToolStripMenuItem();
            // OnSubmit finds this item by the name EndOfStudy in m_pMenu.Items to recognise it as
            // the sender.
            pStudyEnd.Name = "EndOfStudy";
            pStudyEnd.Text = CTranslator.Translate("PageCashiers_4D4BF0D4", "Konec učenja");
            // This item's Submit goes to OnSubmit, which opens CWndEndOfStudy for the current row.
            pStudyEnd.Submit += OnSubmit;
            m_pMenu.Items.Add(pStudyEnd);

            // Create data grid
            m_pDataGrid = new CDataGridView();
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            // With read-only cells and no adding, deleting or resizing of rows, the grid stays a
            // view; every change goes through the dialogs and requests of Add, Update and Delete.
            m_pDataGrid.ReadOnly = true;
            m_pDataGrid.ContextMenuStrip = m_pMenu;
            m_pDataGrid.DoubleClick += OnDoubleClick;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // Column - iCompany
            CDataGridViewTextBoxColumn pCompanyCol = new CDataGridViewTextBoxColumn("iCompany", "iCompany", typeof(int), null);
            // The three id columns are hidden, but they carry the keys that SelectCashier, Update,
            // Delete and the end-of-study item read from the current row.
            pCompanyCol.Visible = false;
            m_pDataGrid.Columns.Add(pCompanyCol);

            // Column - iOffice
            CDataGridViewTextBoxColumn pOfficeCol = new CDataGridViewTextBoxColumn("iOffice", "iOffice", typeof(int), null);
            pOfficeCol.Visible = false;
            m_pDataGrid.Columns.Add(pOfficeCol);

            // Column - iCashier
            CDataGridViewTextBoxColumn pCashierCol = new CDataGridViewTextBoxColumn("iCashier", "iCashier", typeof(int), null);
            pCashierCol.Visible = false;
            m_pDataGrid.Columns.Add(pCashierCol);

            // Column - sCompany
            CDataGridViewTextBoxColumn pCompanyNameCol = new CDataGridViewTextBoxColumn("sCompany", CTranslator.Translate("PageCashiers_COMPANY", "Podjetje"), typeof(string), null);
            pCompanyNameCol.Width = 200;
            m_pDataGrid.Columns.Add(pCompanyNameCol);

            // Column - sOffice
            CDataGridViewTextBoxColumn pOfficeNameCol = new CDataGridViewTextBoxColumn("sOffice", CTranslator.Translate("PageCashiers_OFFICE", "Poslovalnica"), typeof(string), null);
            pOfficeNameCol.Width = 280;
            m_pDataGrid.Columns.Add(pOfficeNameCol);

            // Column - sTitle
            CDataGridViewTextBoxColumn pTitleCol = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PageCashiers_CASHIER", "Blagajna"), typeof(string), null);
            pTitleCol.Width = 160;
            m_pDataGrid.Columns.Add(pTitleCol);

            // Column - sId
            CDataGridViewTextBoxColumn pIdCol = new CDataGridViewTextBoxColumn("sId", CTranslator.Translate("PageCashiers_4BBF23DF", "ID"), typeof(string), null);
            pIdCol.Width = 80;
            m_pDataGrid.Columns.Add(pIdCol);

            // Column - bDiscounts
            CDataGridViewCheckBoxColumn pDiscountsCol = new CDataGridViewCheckBoxColumn("bDiscounts", CTranslator.Translate("PageCashiers_4BBF27B1", "Omogoči popuste"));
            pDiscountsCol.Width = 60;
            m_pDataGrid.Columns.Add(pDiscountsCol);

            // Create shortcuts
            CPanel pContainer = new CPanel();
            // This grey strip's cell pShortcuts receives the flow panel below; the strip is kept
            // in m_pShortcutsContainer and is not added to Controls here.
            pContainer.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
            m_pShortcutsContainer = pContainer;

            // Shortcuts
            FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
            pShortcuts.Dock = DockStyle.Fill;
            pContainer["pShortcuts"].Controls.Add(pShortcuts);
            // The F1 and F2 buttons show the same keys that OnKeyDown maps to Add and Update.
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F1, CTranslator.Translate("PageCashiers_ADDLOWER", "dodaj"));
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F2, CTranslator.Translate("PageCashiers_UPDATELOWER", "popravi"));

            // We've finished
            bFinished = true;
            return;
        }
        catch (Exception pException)
        {
            // Error
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
            // Set here as well, so a failure that has already been reported does not also dispose
            // the page in the finally block.
            bFinished = true;
        }
        finally
        {
            if (bFinished == false)
            {
                base.Dispose(true);
            }
        }
    }
    private void Deinitialize()
    {
        try
        {
        }
        catch (Exception pException)
        {
            // Error
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    // Properties

    // Static properties
    public static CPageCashiers Instance
    {
        get
        {
            try
            {
                // Created on first use. The constructor already stores itself in m_pInstance, so
                // this assignment writes back the same object, and a failure inside the
                // constructor is reported there and still leaves the object to be returned.
                if (m_pInstance == null)
                {
                    m_pInstance = new CPageCashiers();
                }
            }
            catch (Exception pException)
            {
                // Error
                string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sException);
                CDebug.Write(sException);
                CDebug.SendMail("Debug report", sException);
                CDebug.Show(sException, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    // Methods
    public override void InitializeButtons()
    {
        try
        {
            // Base
            base.InitializeButtons();

            // Show buttons
            CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
        }
        catch (Exception pException)
        {
            // Error
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    public override void InitializePage()
    {
        // Lists every cash register with the titles of its company and office, ordered by company,
        // office and title. The current register stays current across the reload.
        try
        {
            // Remember the current register
            object pCurrentCashier = null;
            // Read before the reload because Rows.Clear below drops the current row. The boxed
            // iCashier value is matched again by SelectCashier after the new rows are in.
            if (m_pDataGrid.CurrentRow != null)
                pCurrentCashier = m_pDataGrid.CurrentRow.Cells["iCashier"].Value;

            // Request
            CCommunicationDocument pRequest = new CCommunicationDocument();
            // One packet carries all three requests, so a single Send returns companies, offices
            // and cashiers together.
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCashiers"));
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has already reported a failed request; the grid keeps what it showed.
            if (pReply == null)
                return;

            // Titles of companies and offices
            System.Collections.Hashtable pCompanies = new System.Collections.Hashtable();
            System.Collections.Hashtable pOffices = new System.Collections.Hashtable();
            // This first pass over the reply feeds only Company and Office elements into the maps,
            // keyed by the raw id attribute text. A Cashier element may therefore come before or
            // after the company and office it refers to. If an id repeats, the later element's
            // title wins.
            for (System.Xml.XmlElement pElement = pReply["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement)
            {
                if (pElement.Name == "Company")
                    pCompanies[pElement.GetAttribute("iCompany")] = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string;
                if (pElement.Name == "Office")
                    pOffices[pElement.GetAttribute("iOffice")] = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string;
            }

            // Rows
            System.Collections.Generic.List<DataGridViewRow> aRows = new System.Collections.Generic.List<DataGridViewRow>();
            // In this second pass every element other than Cashier is skipped.
            for (System.Xml.XmlElement pCashier = pReply["Packet"].FirstChild as System.Xml.XmlElement; pCashier != null; pCashier = pCashier.NextSibling as System.Xml.XmlElement)
            {
                if (pCashier.Name != "Cashier")
                    continue;

                // A bDiscounts value that does not come back as a bool, for example null, leaves
                // the check box unticked.
                object pDiscounts = CXml.XmlToObj(typeof(bool), pCashier.GetAttribute("bDiscounts"));
                DataGridViewRow pRow = new DataGridViewRow();
                pRow.CreateCells(m_pDataGrid,
                    CXml.XmlToObj(typeof(int), pCashier.GetAttribute("iCompany")),
                    CXml.XmlToObj(typeof(int), pCashier.GetAttribute("iOffice")),
                    CXml.XmlToObj(typeof(int), pCashier.GetAttribute("iCashier")),
                    pCompanies[pCashier.GetAttribute("iCompany")] as string,
                    pOffices[pCashier.GetAttribute("iOffice")] as string,
                    CXml.XmlToObj(typeof(string), pCashier.GetAttribute("sTitle")) as string,
                    CXml.XmlToObj(typeof(string), pCashier.GetAttribute("sId")) as string,
                    pDiscounts is bool && (bool)pDiscounts);
                aRows.Add(pRow);
            }
            // Rows are ordered by company title, then office title, then register title, ignoring
            // case under the current culture. Cells i + 3 are positions 3, 4 and 5 (sCompany,
            // sOffice, sTitle). Example: (Alfa, Center, B) sorts before (alfa, Center, C) because
            // the first two keys compare equal and B comes before C. string.Compare puts a null
            // title before any text, and List.Sort is not stable, so rows equal on all three keys
            // can come out in any order.
            aRows.Sort(delegate (DataGridViewRow pFirst, DataGridViewRow pSecond)
            {
                string[] aColumns = new string[] { "sCompany", "sOffice", "sTitle" };
                for (int i = 0; i < aColumns.Length; i++)
                {
                    int iCompare = string.Compare(pFirst.Cells[i + 3].Value as string, pSecond.Cells[i + 3].Value as string, StringComparison.CurrentCultureIgnoreCase);
                    if (iCompare != 0)
                        return iCompare;
                }
                return 0;
            });

            // The grid is emptied and refilled with the sorted rows in one AddRange.
            m_pDataGrid.Rows.Clear();
            m_pDataGrid.Rows.AddRange(aRows.ToArray());

            // Current register
            if (pCurrentCashier != null)
                SelectCashier(pCurrentCashier);
        }
        catch (Exception pException)
        {
            // Error
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    /// <summary>
    /// The new modifier hides Control.Update, so a call through a Control reference reaches the
    /// repaint method and not this one.
    /// </summary>
    public new void Update()
    {
        // Edits the current register in CWndAddCashier (F2, the Update button, double-click).
        try
        {
            // Verify row
            if (m_pDataGrid.CurrentRow == null || m_pDataGrid.CurrentRow.Cells["iCashier"].Value == null)
            {
                // This branch is also taken when a row exists but its hidden iCashier cell is
                // empty.
                CDebug.Show(CTranslator.Translate("PageCashiers_CASHIERNOTSELECTED", "Blagajna ni izbrana."), CDebug.Error);
                return;
            }
            int iCashier = (int)m_pDataGrid.CurrentRow.Cells["iCashier"].Value;

            // Update cashier
            CWndAddCashier.Instance.m_iCashier = iCashier;
            if (CWndAddCashier.Instance.ShowDialog() == DialogResult.OK)
            {
                // Initialize page
                InitializePage();
                // InitializePage already reselects the register that was current before the
                // reload; this call selects iCashier again once the new rows are in.
                SelectCashier(iCashier);

                // Update menu
                CWndManager.Instance.InitializeMenu(true);
            }
        }
        catch (Exception pException)
        {
            // Error
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    public void Delete()
    {
        // Deletes the current register after a question (DeleteCashier).
        try
        {
            // Verify row
            if (m_pDataGrid.CurrentRow == null || m_pDataGrid.CurrentRow.Cells["iCashier"].Value == null)
            {
                CDebug.Show(CTranslator.Translate("PageCashiers_CASHIERNOTSELECTED", "Blagajna ni izbrana."), CDebug.Error);
                return;
            }
            // The id is kept as the boxed cell value and passed unchanged to ObjToXml for the
            // iCashier attribute.
            object pCashier = m_pDataGrid.CurrentRow.Cells["iCashier"].Value;

            // Question
            if (CDebug.Question(CTranslator.Translate("PageCashiers_DELETEQUESTION", "Ali ste prepričani, da želite izbrisati blagajno?"), CDebug.Warning, false) == false)
                return;

            // Delete cashier
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("DeleteCashier"));
            pRequest["Packet"]["DeleteCashier"].SetAttribute("iCashier", CXml.ObjToXml(pCashier));
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has already reported a failed request.
            if (pReply == null)
                return;

            // Initialize page; the row now standing where the deleted one was becomes current.
            int iIndex = m_pDataGrid.CurrentRow.Index;
            // The remembered register is the deleted one, so the reselection inside InitializePage
            // finds no row and the saved index decides instead.
            InitializePage();
            // Example: with five rows and the deleted register at index 4, the reload leaves four
            // rows and Math.Min(4, 3) makes the new last row current. Deleting index 1 makes
            // current the row that moved up into index 1. With no rows left, no cell is set.
            if (m_pDataGrid.Rows.Count > 0)
                m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", Math.Min(iIndex, m_pDataGrid.Rows.Count - 1)];

            // Update menu
            CWndManager.Instance.InitializeMenu(true);
        }
        catch (Exception pException)
        {
            // Error
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    private void SelectCashier(object pCashier)
    {
        // Makes the row of register pCashier current; nothing happens when it is not listed.
        for (int i = 0; i < m_pDataGrid.Rows.Count; i++)
            if (pCashier.Equals(m_pDataGrid.Rows[i].Cells["iCashier"].Value))
            {
                // The current cell goes to the visible sTitle column because a DataGridView
                // refuses a hidden cell as current. Equals on boxed values matches only when both
                // type and value agree, for example an int 5 against a cell holding int 5.
                m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", i];
                break;
            }
    }
    /// <summary>
    /// Opens the shared CWndAddCashier with m_iCashier cleared to null, so an id left there by an
    /// earlier Update does not carry over. On OK the grid and menu are reloaded, and InitializePage
    /// keeps the previous register current.
    /// </summary>
    public void Add()
    {
        try
        {
            // Add cashier
            CWndAddCashier.Instance.m_iCashier = null;
            if (CWndAddCashier.Instance.ShowDialog() == DialogResult.OK)
            {
                // Initialize page
                InitializePage();

                // Update menu
                CWndManager.Instance.InitializeMenu(true);
            }
        }
        catch (Exception pException)
        {
            // Error
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    // Events
    public void OnKeyDown(object sender, KeyEventArgs pArguments)
    {
        // Keys are ignored when an earlier handler has already marked them Handled, when the page
        // has no parent, or when another page is selected. Otherwise F1 and F2 are consumed.
        try
        {
            // Cancel
            if (pArguments.Handled == true || m_pParent == null || m_pParent.SelectedPage != this)
                return;

            // Add new
            if (pArguments.KeyCode == Keys.F1)
            {
                // Add new
                Add();
                // Marking the key handled makes any later handler that checks Handled, as this one
                // does at its start, ignore it.
                pArguments.Handled = true;
            }

            // Update
            if (pArguments.KeyCode == Keys.F2)
            {
                // Update
                Update();
                pArguments.Handled = true;
            }
        }
        catch (Exception pException)
        {
            // Error
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    public override void OnSubmit(object sender, EventArgs pArguments)
    {
        // The toolbar buttons belong to CWndManager and not to this page, so a Submit is acted on
        // only while this page is selected; the context menu item goes through the same check.
        try
        {
            // Verify page
            if (m_pParent == null || m_pParent.SelectedPage != this)
                return;

            // Clicked on "add"
            if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
                Add();

            // Clicked on "delete"
            if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
                Delete();

            // Clicked on "edit"
            if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
                Update();

            // Clicked on "end of study": the cash register of the current row is chosen in the window
            if (sender == m_pMenu.Items["EndOfStudy"] && m_pDataGrid.CurrentRow != null)
            {
                // A cell holding an int passes through as its boxed value, and an empty cell gives
                // null.
                CWndEndOfStudy.Instance.m_iCompany = m_pDataGrid.CurrentRow.Cells["iCompany"].Value as ValueType;
                CWndEndOfStudy.Instance.m_iOffice = m_pDataGrid.CurrentRow.Cells["iOffice"].Value as ValueType;
                CWndEndOfStudy.Instance.m_iCashier = m_pDataGrid.CurrentRow.Cells["iCashier"].Value as ValueType;
                // The dialog result is not checked, and the grid is not reloaded afterwards.
                CWndEndOfStudy.Instance.ShowDialog();
            }

            // Base
            base.OnSubmit(sender, pArguments);
        }
        catch (Exception pException)
        {
            // Error
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    public void OnDoubleClick(object sender, EventArgs pArguments)
    {
        try
        {
            // Only the grid's own DoubleClick leads to Update, which edits the current row.
            if (sender == m_pDataGrid)
                Update();
        }
        catch (Exception pException)
        {
            // Error
            string sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    // Overloads
    protected override void Dispose(bool bDisposing)
    {
        // When disposing, Deinitialize runs first and the finally block makes sure
        // base.Dispose(true) follows even if it throws. The finalizer path, with false, goes
        // straight to the base.
        if (bDisposing == true)
        {
            try
            {
                Deinitialize();
            }
            finally
            {
                // Base
                base.Dispose(true);
            }
        }
        else
        {
            // Base
            base.Dispose(false);
        }
    }

    // Variables

    // Instance
    public static CPageCashiers m_pInstance;

    // Layout
    public CPanel m_pLayout;

    // Controls
    public CDataGridView m_pDataGrid;

    // ContextMenuStrip
    public ContextMenuStrip m_pMenu;
}
