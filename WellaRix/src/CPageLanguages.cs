/*
 * Shows the languages the server reports in a read-only grid and lets the user add or remove them.
 * InitializePage asks the server with a GetLanguages packet and rebuilds the rows, sorted by code.
 * Add opens CWndAddLanguage modally, and Delete sends DeleteLanguage after a confirmation; both
 * reload the grid and the application menu on success. Commands arrive from the F1 key through the
 * window manager's KeyDown and from the Add and Delete toolbar buttons through OnSubmit. Each is
 * handled only while this page is the selected one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

partial class CPageLanguages : CPage
{
    /// <summary>
    /// Set by the first constructor call; Instance returns it, and a later construction returns
    /// early without building controls.
    /// </summary>
    public static CPageLanguages m_pInstance;
    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;

    /// <summary>
    /// As in the other pages, the finally block disposes the object only when an exception left
    /// m_pInstance unset.
    /// </summary>
    public CPageLanguages()
        : base()
    {
        try
        {
            if (m_pInstance != null)
                return;

            m_pInstance = this;

            this.BackColor = Color.White;

            this.Text = CTranslator.Translate("PageLanguages" + "_" + "50BCA74E", "Jeziki šifrantov");

            // The handler is attached to the window manager, not to this page, so it receives keys
            // meant for every page; OnKeyDown therefore checks that this page is the selected one.
            CWndManager.Instance.KeyDown += OnKeyDown;

            m_pLayout = new CPanel();
            m_pLayout.Initialize("<table><tr height=\"*\"><td width=\"*\" id=\"pDataGrid\"></td></tr></table>");
            this.Controls.Add(m_pLayout);

            m_pDataGrid = new CDataGridView();
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            // Cells cannot be edited; languages change only through Add and Delete.
            m_pDataGrid.ReadOnly = true;
            m_pDataGrid.DoubleClick += OnDoubleClick;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
            CDataGridViewTextBoxColumn pColumnLanguage;
            // The column names sLanguage and sTitle are looked up by name in Delete and in the
            // sort in InitializePage, and rows are filled in this column order.
            m_pDataGrid.Columns.Add(pColumnLanguage = new CDataGridViewTextBoxColumn("sLanguage", CTranslator.Translate("PageLanguages" + "_" + "50BCA7E2", "ISO oznaka"), typeof(string), null));
            pColumnLanguage.Width = 80;
            CDataGridViewTextBoxColumn pColumnTitle;
            m_pDataGrid.Columns.Add(pColumnTitle = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PageLanguages" + "_" + "50BCA7DB", "Jezik"), typeof(string), null));
            pColumnTitle.Width = 220;

            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
            // The bar goes into the inherited m_pShortcutsContainer instead of this page's
            // Controls.
            m_pShortcutsContainer = pShortcutsContainer;
            FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
            pShortcuts.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);
            // The F1 key's action is carried out in OnKeyDown, which calls Add.
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F1, CTranslator.Translate("PageLanguages" + "_" + "ADDLOWER", "dodaj"));
        }
        catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
        finally { if (m_pInstance == null) { Dispose(); } }
    }

    private void Cleanup()
    {
        try
        {
        }
        catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    public static CPageLanguages Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null)
                {
                    CPageLanguages pInstance = new CPageLanguages();
                }
            }
            catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
            return m_pInstance;
        }
    }

    public override void InitializePage()
    {
        try
        {
            // Clearing first lets Add and Delete call this method to reload without duplicating
            // rows.
            m_pDataGrid.Rows.Clear();
            {
                CCommunicationDocument pDocumentSend = new CCommunicationDocument();
                pDocumentSend["Packet"].AppendChild(pDocumentSend.CreateElement("GetLanguages"));
                // A null reply makes the Packet lookup below throw; the catch reports it, and the
                // grid stays empty because it was cleared above.
                CCommunicationDocument pDocumentReceive = CManager.Send(CManager.m_pSession, pDocumentSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                List<DataGridViewRow> pRows = new List<DataGridViewRow>();
                foreach (XmlElement pLanguage in pDocumentReceive["Packet"].ChildNodes)
                {
                    // Only Language elements count; other children of Packet are skipped.
                    if(pLanguage.Name != "Language")
                        continue;
                    string sLanguage = CXml.XmlToObj(typeof(string), pLanguage.Attributes["sLanguage"].Value) as string;
                    // Three titles are looked up for each code: in the application language, in
                    // the language itself and in English.
                    string sTranslationGUI = CManager.GetLanguageTitle(sLanguage, CManager.ApplicationLanguage, false);
                    string sTranslationOrg = CManager.GetLanguageTitle(sLanguage, sLanguage, false);
                    string sTranslationEN = CManager.GetLanguageTitle(sLanguage, "EN", false);
                    string sTitle = sLanguage;
                    // The title prefers the application-language name, then the English one, then
                    // the bare code. The language's own name is added in brackets unless the code
                    // is the application language. With application language EN and code DE, the
                    // row shows the EN name of DE followed by the DE name of DE in brackets, while
                    // code EN shows only its EN name.
                    if (sTranslationGUI != null && !sTranslationGUI.Equals(""))
                        sTitle = sTranslationGUI;
                    else if (sTranslationEN != null && !sTranslationEN.Equals(""))
                        sTitle = sTranslationEN;
                    if (sTranslationOrg != null && !sTranslationOrg.Equals("") && sLanguage != CManager.ApplicationLanguage)
                        sTitle += " (" + sTranslationOrg + ")";
                    DataGridViewRow pRow = new DataGridViewRow();
                    // CreateCells with the grid builds cells from the grid's columns, so the
                    // values follow column order: code, then title.
                    pRow.CreateCells(m_pDataGrid, new object[]
                    {
                        sLanguage,
                        sTitle
                    });
                    pRows.Add(pRow);
                }
                // Rows are collected first and added in one call.
                m_pDataGrid.Rows.AddRange(pRows.ToArray());
                // Sorting by code makes the shown order independent of the order the server sends.
                m_pDataGrid.Sort(m_pDataGrid.Columns["sLanguage"], ListSortDirection.Ascending);
            }
        }
        catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    /// <summary>
    /// Shows the Add and Delete toolbar buttons after the base setup; their clicks come back
    /// through OnSubmit.
    /// </summary>
    public override void InitializeButtons()
    {
        try
        {
            base.InitializeButtons();
            CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
        }
        catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    /// <summary>
    /// Opens the shared add dialog modally; only an OK result, which the dialog sets once the
    /// server accepted the language, reloads the grid and the menu.
    /// </summary>
    public void Add()
    {
        try
        {
            if (CWndAddLanguage.Instance.ShowDialog() == DialogResult.OK)
            {
                InitializePage();
                CWndManager.Instance.InitializeMenu(true);
            }
        }
        catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    public void Delete()
    {
        try
        {
            // Without a current row there is no language to delete, so an error is shown and
            // nothing is sent.
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageLanguages" + "_" + "LANGUAGENOTSELECTED", "Jezik ni izbran."), CDebug.Error);
                return;
            }
            string sLanguage = m_pDataGrid.CurrentRow.Cells["sLanguage"].Value as string;

            // Answering no, or closing the question, leaves the language in place.
            if (CDebug.Question(CTranslator.Translate("PageLanguages" + "_" + "DELETEQUESTION", "Ali ste prepričani, da želite izbrisati jezik?"), CDebug.Warning, false) == false)
                return;

            CCommunicationDocument pDocumentSend = new CCommunicationDocument();
            // The request carries the code in the sLanguage attribute of a DeleteLanguage element.
            pDocumentSend["Packet"].AppendChild(pDocumentSend.CreateElement("DeleteLanguage"));
            pDocumentSend["Packet"]["DeleteLanguage"].SetAttribute("sLanguage", CXml.ObjToXml(sLanguage));
            CCommunicationDocument pDocumentReceive = CManager.Send(CManager.m_pSession, pDocumentSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has already reported a failed request, and the list stays as it was.
            if (pDocumentReceive == null)
                return;

            // As after an add, the grid and the menu (whose entries may follow the languages) are
            // reloaded; the current cell goes to the row now standing where the deleted one was.
            int iIndex = m_pDataGrid.CurrentRow.Index;
            InitializePage();
            CWndManager.Instance.InitializeMenu(true);
            // Rows.Count is checked because the list may now be empty. Deleting the row at index 3
            // of 5 leaves 4 rows and selects Math.Min(3, 3) = 3, the row that followed. Deleting
            // the last row, index 4, gives Math.Min(4, 3) = 3, the new last row.
            if (m_pDataGrid.Rows.Count > 0)
                m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", Math.Min(iIndex, m_pDataGrid.Rows.Count - 1)];
        }
        catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    public void OnKeyDown(object _sender, KeyEventArgs _data)
    {
        try
        {
            // Skips keys another handler has taken, and keys arriving while the page is detached
            // or not selected.
            if (_data.Handled || m_pParent == null || m_pParent.SelectedPage != this)
                return;
            switch (_data.KeyCode)
            {
                // Marking F1 handled keeps later handlers from acting on it too.
                case Keys.F1: Add(); _data.Handled = true; break;
            }
        }
        catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    public override void OnSubmit(object _sender, EventArgs _data)
    {
        try
        {
            // The same page check as OnKeyDown, since the toolbar belongs to the window manager
            // rather than to this page.
            if (m_pParent == null || m_pParent.SelectedPage != this)
                return;
            // The sender is matched against the toolbar's Add and Delete controls, found by name.
            if (_sender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
            {
                Add();
            }
            if (_sender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
            {
                Delete();
            }
            // The base handler runs for every sender that passes the page check, after Add or
            // Delete has finished.
            base.OnSubmit(_sender, _data);
        }
        catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    public void OnDoubleClick(object _sender, EventArgs _data)
    {
        try
        {
        }
        catch(Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    /// <summary>
    /// Cleanup runs in the try so that base.Dispose(true) still runs in the finally if it throws.
    /// </summary>
    protected override void Dispose(bool _disposing)
    {
        if (_disposing)
        {
            try
            {
                Cleanup();
            }
            finally { base.Dispose(true); }
        }
        else
            base.Dispose(false);
    }
}
