/*
 * Shows the stored price actions in a read-only grid and lets the user add, edit, delete, activate
 * or deactivate them through a shared service. The constructor registers the single page instance,
 * then builds the layout, a shortcut panel handed out through m_pShortcutsContainer, a context
 * menu and the grid columns. InitializeDataGrid clears the grid and refills it from a
 * GetPriceActions reply; every change path calls it again afterwards and then reselects a row by
 * its key. Add and Update open the shared CWndAddPriceAction dialog, passing a null key or the
 * current row's key, while Delete and the menu items build one request with one element per row
 * returned by SelectedRows. F1 and F2 from the main window, the toolbar buttons and a double-click
 * all reach the same methods, and only when this page is the selected one. Nearly every method
 * catches its own exceptions, then logs, mails and shows them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

partial class CPagePriceActions : CPage
{
    /// <summary>
    /// Shared page instance with the same rules as the window singleton: a second construction
    /// returns early without building anything.
    /// </summary>
    public static CPagePriceActions m_pInstance = null;

    /// <summary>
    /// Holds the single-cell table whose cell pDataGrid hosts the grid; it is the only control
    /// added to the page itself.
    /// </summary>
    public CPanel m_pLayout = null;
    /// <summary>
    /// Every action reads a row's identity from the hidden iPriceAction cell, so that column must
    /// stay in the grid even though it is never shown.
    /// </summary>
    public CDataGridView m_pDataGrid = null;
    /// <summary>
    /// Attached to the grid as its context menu; OnItemClicked closes it by hand before starting
    /// the service round-trip.
    /// </summary>
    public ContextMenuStrip m_pMenu = null;
    


    /// <summary>
    /// Runs once for the page that becomes the shared instance. The steps run in this order: key
    /// hook, layout, shortcuts, menu, then grid, because the grid is placed into the layout cell
    /// built first.
    /// </summary>
    public CPagePriceActions()
    {
        // Every completing path sets this flag, so the finally disposes the page only if the catch
        // block itself throws.
        bool bDisposed = false;

        try
        {
            if (CPagePriceActions.m_pInstance != null)
            {
                // Setting the flag before returning keeps the finally from disposing this second,
                // empty page.
                bDisposed = true;

                return;
            }

            // Registered before anything is built, so if a later step throws, Instance still hands
            // out this partly built page.
            CPagePriceActions.m_pInstance = this;

            BackColor = Color.White;

            Text = CTranslator.Translate("PagePriceActions" + "_" + "4BBF1D85", "Cen. akcije");

            // The page listens to the main window's keys, not its own. Every page subscribed this
            // way sees each key press, so OnKeyDown must filter by the selected page.
            CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

            
            ////
            
            
            m_pLayout = new CPanel();
            // The id pDataGrid is looked up by the indexer when the grid is added, so renaming it
            // means renaming that lookup too.
            m_pLayout.Initialize
            (
                "<table>" +

                "<tr height=\"*\">" +
                "<td width=\"*\" id=\"pDataGrid\"></td>" +
                "</tr>" +

                "</table>"
            );

            // Only the layout panel goes into this page's Controls; the grid reaches the screen
            // through the layout's cell.
            Controls.Add(m_pLayout);

                        
            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize
            (
                "<table bgcolor=\"#808080\">" +
                "<tr height=\"*\">" +
                "<td width=\"*\" id=\"pShortcuts\"></td>" +
                "</tr>" +
                "</table>"
            );
            // The shortcut panel is not added to this page's controls. It is handed over through
            // m_pShortcutsContainer.
            m_pShortcutsContainer = pShortcutsContainer;


            // Docked to fill its cell, the flow panel places the shortcut buttons one after
            // another from the left.
            FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
            pShortcuts.Dock = DockStyle.Fill;
            // The indexer finds the cell by the id given in the markup above, here pShortcuts.
            pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);

            // The F1 and F2 labels here must match the keys handled in OnKeyDown. Change both
            // places together.
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F1, CTranslator.Translate("PagePriceActions" + "_" + "ADDLOWER", "dodaj"));
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F2, CTranslator.Translate("PagePriceActions" + "_" + "UPDATELOWER", "popravi"));


            ////


            m_pMenu = new ContextMenuStrip();
            // ItemClicked fires for every item, so OnItemClicked tells Activate from DeActivate by
            // the item's Name.
            m_pMenu.ItemClicked += new ToolStripItemClickedEventHandler(OnItemClicked);

            CToolStripMenuItem pActivate = new CToolStripMenuItem();
            // Name stays the same in every language, while Text below is translated.
            pActivate.Name = "Activate";
            pActivate.Text = CTranslator.Translate("PagePriceActions" + "_" + "4BBF1D88", "Aktiviraj akcijo");
            m_pMenu.Items.Add(pActivate);

            CToolStripMenuItem pDeActivate = new CToolStripMenuItem();
            // OnItemClicked compares against this exact spelling, including the capital A, so both
            // places must change together.
            pDeActivate.Name = "DeActivate";
            pDeActivate.Text = CTranslator.Translate("PagePriceActions" + "_" + "4BBF1D8A", "Deaktiviraj akcijo");
            m_pMenu.Items.Add(pDeActivate);


            ////


            m_pDataGrid = new CDataGridView();
            // Adding and deleting rows in the grid itself is switched off, because rows come only
            // from the service reply.
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            // A double-click anywhere on the grid edits the current row through Update, like F2.
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            // Right-clicking opens the activation menu, which acts on the selected rows or, when
            // none is selected, on the current row.
            m_pDataGrid.ContextMenuStrip = m_pMenu;
            // The grid never edits in place. Changes go through Add and Update, reached by F1, F2,
            // the toolbar or a double-click.
            m_pDataGrid.ReadOnly = true;
            m_pDataGrid.m_bSummary = true;
            // With several rows selectable, Delete and the activation items can handle many price
            // actions in one request.
            m_pDataGrid.MultiSelect = true;
            // The grid fills the cell pDataGrid of the layout built above.
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // The hidden key column lets a selected row be identified without showing its id.
            m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iPriceAction", "iPriceAction", typeof(int), null) { Visible = false });

            {
                // Rows.Add in InitializeDataGrid passes its values by position, so columns must
                // stay in this order: key, title, two dates, days, two times, active.
                // SelectPriceAction also moves the current cell to this column by the name sTitle.
                CDataGridViewTextBoxColumn pColumn = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PagePriceActions" + "_" + "4BBF258A", "Opis akcije"), typeof(string), null);
                pColumn.m_bMarked = false;
                pColumn.m_bFill = true;
                m_pDataGrid.Columns.Add(pColumn);
            }

            {
                // The dd.MM.yyyy pattern shows the day first, then the month, each padded to two
                // digits, then the four-digit year, all separated by dots.
                CDataGridViewTextBoxColumn pColumn = new CDataGridViewTextBoxColumn("pDateBegin", CTranslator.Translate("PagePriceActions" + "_" + "4BBF258F", "Datum začetka"), typeof(DateTime), "dd.MM.yyyy");
                pColumn.Width = 90;
                m_pDataGrid.Columns.Add(pColumn);
            }
            {
                CDataGridViewTextBoxColumn pColumn = new CDataGridViewTextBoxColumn("pDateEnd", CTranslator.Translate("PagePriceActions" + "_" + "4BBF2592", "Datum konca"), typeof(DateTime), "dd.MM.yyyy");
                pColumn.Width = 90;
                m_pDataGrid.Columns.Add(pColumn);
            }
            {
                // The days text is shown exactly as the service sends it, with no parsing.
                CDataGridViewTextBoxColumn pColumn = new CDataGridViewTextBoxColumn("sDays", CTranslator.Translate("PagePriceActions" + "_" + "4BBF2595", "Dnevi"), typeof(string), null);
                pColumn.Width = 160;
                m_pDataGrid.Columns.Add(pColumn);
            }
            {
                // The time columns are typed DateTime but show only the time. HH:mm is 24-hour, so
                // half past two in the afternoon reads 14:30.
                CDataGridViewTextBoxColumn pColumn = new CDataGridViewTextBoxColumn("pTimeBegin", CTranslator.Translate("PagePriceActions" + "_" + "4BBF259C", "Čas začetka"), typeof(DateTime), "HH:mm");
                pColumn.Width = 90;
                m_pDataGrid.Columns.Add(pColumn);
            }
            {
                CDataGridViewTextBoxColumn pColumn = new CDataGridViewTextBoxColumn("pTimeEnd", CTranslator.Translate("PagePriceActions" + "_" + "4BBF25A0", "Čas konca"), typeof(DateTime), "HH:mm");
                pColumn.Width = 90;
                m_pDataGrid.Columns.Add(pColumn);
            }

            // The check box is filled with a bool computed in InitializeDataGrid, where a missing
            // bActive attribute counts as false.
            m_pDataGrid.Columns.Add(new CDataGridViewCheckBoxColumn("bActive", CTranslator.Translate("PagePriceActions" + "_" + "4BBF27F1", "Aktivna")) { Width = 70 });


            // Reaching this point means the whole page was built.
            bDisposed = true;
        }
        catch (Exception oException)
        {
            // The message joins the exception's own trace with the current stack, so the report
            // shows both where it failed and how this point was reached.
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);

            // The catch also sets the flag, so a page that failed partway is kept rather than
            // disposed, and it stays registered as the shared instance.
            bDisposed = true;
        }
        finally { if (!bDisposed) base.Dispose(true); }
    }

    /// <summary>
    /// Called by Dispose(true) before the base disposal. Its try block holds no steps, so releasing
    /// the page's controls is left to the base.
    /// </summary>
    private void InternalDispose()
    {
        try
        {
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The first read constructs the page. Later reads return the same object, even one whose
    /// construction failed partway.
    /// </summary>
    public static CPagePriceActions Instance
    {
        get
        {
            try
            {
                // Creation is not locked, so this must only be reached from the UI thread.
                if (m_pInstance == null) CPagePriceActions.m_pInstance = new CPagePriceActions();
            }
            catch (Exception oException)
            {
                string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }

            // The constructor catches its own errors and registers itself early, so after a failed
            // build this usually returns the partly built page rather than null.
            return CPagePriceActions.m_pInstance;
        }
    }

    /// <summary>
    /// Each call reloads the grid from the service, replacing whatever rows it showed before.
    /// </summary>
    public override void InitializePage()
    {
        try
        {
            InitializeDataGrid();
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public override void InitializeButtons()
    {
        try
        {
            // The base runs first, so the three Show calls below take effect after whatever it
            // sets.
            base.InitializeButtons();

            // The string indexer returns null for a missing button name, and the resulting
            // exception is caught below.
            CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }


    /// <summary>
    /// Fills the grid with the stored price actions (GetPriceActions).
    /// </summary>
    public void InitializeDataGrid()
    {
        try
        {
            // Rows are cleared before the request, so a failed request, which returns at the null
            // check, leaves an empty grid instead of stale rows.
            m_pDataGrid.Rows.Clear();

            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPriceActions"));
            // The as cast turns any reply that is not a CCommunicationDocument into null, which
            // ends the method with the grid already empty.
            CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            if (pResult == null) return;

            // Only child elements named PriceAction become rows, so text nodes and other elements
            // in the reply are skipped.
            foreach (System.Xml.XmlNode pNode in pResult["Packet"].ChildNodes)
            {
                System.Xml.XmlElement pPriceAction = pNode as System.Xml.XmlElement;
                if (pPriceAction == null || pPriceAction.Name != "PriceAction") continue;

                // An empty date or time attribute gives a null cell instead of a parse attempt.
                // bActive is only parsed when present: bActive="" gives false at once, while a
                // present value is converted and cast to bool.
                m_pDataGrid.Rows.Add(
                    CXml.XmlToObj(typeof(int), pPriceAction.GetAttribute("iPriceAction")),
                    pPriceAction.GetAttribute("sTitle"),
                    pPriceAction.GetAttribute("pDateBegin") == "" ? null : CXml.XmlToObj(typeof(DateTime), pPriceAction.GetAttribute("pDateBegin")),
                    pPriceAction.GetAttribute("pDateEnd") == "" ? null : CXml.XmlToObj(typeof(DateTime), pPriceAction.GetAttribute("pDateEnd")),
                    pPriceAction.GetAttribute("sDays"),
                    pPriceAction.GetAttribute("pTimeBegin") == "" ? null : CXml.XmlToObj(typeof(DateTime), pPriceAction.GetAttribute("pTimeBegin")),
                    pPriceAction.GetAttribute("pTimeEnd") == "" ? null : CXml.XmlToObj(typeof(DateTime), pPriceAction.GetAttribute("pTimeEnd")),
                    pPriceAction.GetAttribute("bActive") != "" && (bool)CXml.XmlToObj(typeof(bool), pPriceAction.GetAttribute("bActive")));
            }
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Puts the current cell on the row of iPriceAction, if the grid shows it.
    /// </summary>
    public void SelectPriceAction(Object iPriceAction)
    {
        try
        {
            // A null key leaves the current cell where it is.
            if (iPriceAction == null) return;
            foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
            {
                // The key must be a boxed int, like the cells InitializeDataGrid fills. Equals on
                // a boxed int 7 against a boxed long 7 is false, so no row would be found.
                if (iPriceAction.Equals(pRow.Cells["iPriceAction"].Value))
                {
                    // The cell in sTitle is used because the key column is hidden, and a
                    // DataGridView throws when asked to make a cell in an invisible column
                    // current.
                    m_pDataGrid.CurrentCell = pRow.Cells["sTitle"];
                    // Keys are taken as unique, so the loop stops at the first match.
                    break;
                }
            }
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// After an OK result the dialog's m_iPriceAction is read back and used to select the saved row
    /// in the reloaded grid.
    /// </summary>
    public void Add()
    {
        try
        {
            // A null key opens the dialog for a new price action.
            CWndAddPriceAction.Instance.m_iPriceAction = null;
            // The dialog is shared, so its key is set before each showing. Any result other than
            // OK leaves the grid as it was.
            if (CWndAddPriceAction.Instance.ShowDialog() == DialogResult.OK)
            {
                InitializeDataGrid();
                SelectPriceAction(CWndAddPriceAction.Instance.m_iPriceAction);
            }
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The new keyword hides Control.Update, which repaints the control. A call made through a
    /// Control or CPage reference therefore repaints instead of editing.
    /// </summary>
    public new void Update()
    {
        try
        {
            // CurrentRow is null when the grid is empty or has no current cell.
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PagePriceActions" + "_" + "NOTSELECTED", "Akcija ni izbrana."), CDebug.Error);
                return;
            }
            Object iPriceAction = m_pDataGrid.CurrentRow.Cells["iPriceAction"].Value;

            CWndAddPriceAction.Instance.m_iPriceAction = iPriceAction as ValueType;
            if (CWndAddPriceAction.Instance.ShowDialog() == DialogResult.OK)
            {
                InitializeDataGrid();
                // The key captured before the dialog opened is used, so the edited row is selected
                // again after the reload.
                SelectPriceAction(iPriceAction);
            }
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Deletes the selected price actions (the grid allows several) after the user confirms.
    /// </summary>
    public void Delete()
    {
        try
        {
            // Checking CurrentRow as well lets a single focused row be deleted when no full row is
            // selected, matching the fallback in SelectedRows.
            if (m_pDataGrid.SelectedRows.Count == 0 && m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PagePriceActions" + "_" + "NOTSELECTED", "Akcija ni izbrana."), CDebug.Error);
                return;
            }

            // A negative answer ends here, before any request is built.
            if (CDebug.Question(CTranslator.Translate("PagePriceActions" + "_" + "DELETEQUESTION", "Ali ste prepričani, da želite izbrisati akcijo?"), CDebug.Warning, false) == false) return;

            // One request carries a DeletePriceAction element per row, so three selected rows give
            // three elements in a single Send.
            CCommunicationDocument pRequest = new CCommunicationDocument();
            foreach (DataGridViewRow pRow in SelectedRows())
            {
                System.Xml.XmlElement pDelete = pRequest.CreateElement("DeletePriceAction");
                pDelete.SetAttribute("iPriceAction", CXml.ObjToXml(pRow.Cells["iPriceAction"].Value));
                pRequest["Packet"].AppendChild(pDelete);
            }
            CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has already reported a failure; the list is read again either way.
            InitializeDataGrid();
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The selected rows, or the current row when none is selected.
    /// </summary>
    private System.Collections.ArrayList SelectedRows()
    {
        System.Collections.ArrayList aRows = new System.Collections.ArrayList();
        foreach (DataGridViewRow pRow in m_pDataGrid.SelectedRows) aRows.Add(pRow);
        // With no row fully selected, the current row stands in for it. An empty grid yields an
        // empty list.
        if (aRows.Count == 0 && m_pDataGrid.CurrentRow != null) aRows.Add(m_pDataGrid.CurrentRow);
        return aRows;
    }

    /// <summary>
    /// "Aktiviraj akcijo" / "Deaktiviraj akcijo": the selected price actions are stored again with
    /// bActive set or cleared, the rest of each one unchanged.
    /// </summary>
    public void OnItemClicked(Object oSender, ToolStripItemClickedEventArgs e)
    {
        try
        {
            // Menu items other than these two are ignored; the Name is compared, not the
            // translated Text.
            if (e.ClickedItem.Name != "Activate" && e.ClickedItem.Name != "DeActivate") return;
            bool bActive = e.ClickedItem.Name == "Activate";
            // The menu is closed before the service round-trip and any message box, so it does not
            // stay open over them.
            m_pMenu.Close();

            System.Collections.ArrayList aRows = SelectedRows();
            if (aRows.Count == 0)
            {
                CDebug.Show(CTranslator.Translate("PagePriceActions" + "_" + "NOTSELECTED", "Akcija ni izbrana."), CDebug.Error);
                return;
            }

            // Each selected action is read again from the service by its key, so the update sends
            // the full stored record rather than only the grid's columns.
            CCommunicationDocument pRequest = new CCommunicationDocument();
            foreach (DataGridViewRow pRow in aRows)
            {
                System.Xml.XmlElement pGet = pRequest.CreateElement("GetPriceActions");
                pGet.SetAttribute("iPriceAction", CXml.ObjToXml(pRow.Cells["iPriceAction"].Value));
                pRequest["Packet"].AppendChild(pGet);
            }
            CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // A null reply ends here with no update sent and the grid unchanged.
            if (pResult == null) return;

            CCommunicationDocument pUpdate = new CCommunicationDocument();
            foreach (System.Xml.XmlNode pNode in pResult["Packet"].ChildNodes)
            {
                System.Xml.XmlElement pPriceAction = pNode as System.Xml.XmlElement;
                if (pPriceAction == null || pPriceAction.Name != "PriceAction") continue;
                System.Xml.XmlElement pCommand = pUpdate.CreateElement("UpdatePriceAction");
                // The copied attributes include the stored bActive, so the SetAttribute below must
                // come after this copy to overwrite it.
                foreach (System.Xml.XmlAttribute pAttribute in pPriceAction.Attributes) pCommand.SetAttribute(pAttribute.Name, pAttribute.Value);
                // Nodes of one XmlDocument cannot be appended to another without importing them,
                // so the child content is copied as markup and parsed again into the new document.
                pCommand.InnerXml = pPriceAction.InnerXml;
                pCommand.SetAttribute("bActive", CXml.ObjToXml(bActive));
                pUpdate["Packet"].AppendChild(pCommand);
            }
            // When the reply held no PriceAction element, no update request is sent, though the
            // grid is still reloaded.
            if (pUpdate["Packet"].HasChildNodes)
                CManager.Send(CManager.m_pSession, pUpdate, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false);

            // The key is read before the reload because InitializeDataGrid clears every row,
            // current one included.
            Object iCurrent = m_pDataGrid.CurrentRow == null ? null : m_pDataGrid.CurrentRow.Cells["iPriceAction"].Value;
            InitializeDataGrid();
            SelectPriceAction(iCurrent);
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    //
    // Events
    //
    public void OnKeyDown(Object oSender, KeyEventArgs e)
    {
        try
        {
            // e.Handled lets an earlier subscriber claim the key. Checking the parent and
            // SelectedPage keeps hidden pages from reacting to the shared main-window event.
            if (e.Handled || m_pParent == null || m_pParent.SelectedPage != this) return;

            // Only F1 and F2 are claimed; other keys go through unmarked for later subscribers.
            switch (e.KeyCode)
            {
                // Marking the key handled stops later subscribers from acting on the same press.
                case Keys.F1: { Add(); e.Handled = true; } break;
                case Keys.F2: { Update(); e.Handled = true; } break;
            }
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public override void OnSubmit(Object oSender, EventArgs e)
    {
        try
        {
            // The toolbar is shared, so only the selected page may react to its buttons.
            if (m_pParent == null || m_pParent.SelectedPage != this) return;

            // The sender is a single control, so at most one of these three calls runs.
            // base.OnSubmit runs either way.
            if (oSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"]) Add();
            // Delete has no key shortcut on this page and is reached only through the toolbar
            // button.
            if (oSender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"]) Delete();
            if (oSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"]) Update();

            // The base handler runs after the page's own action, whichever button sent the event.
            base.OnSubmit(oSender, e);
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnValueChanged(Object oSender, EventArgs e)
    {
        try
        {
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnDoubleClick(Object oSender, EventArgs e)
    {
        try
        {
            // The sender check makes the handler act only on double-clicks that come from this
            // page's grid.
            if (oSender == m_pDataGrid) Update();
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }


    ////


    protected override void Dispose(bool disposing)
    {
        // Disposing is true when called through Dispose(), including from the constructor's
        // finally, and false on the finalizer path, where only the base cleanup runs.
        if (disposing)
        {
            try
            {
                // The call sits in a try so base.Dispose(true) still runs if it throws.
                InternalDispose();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            // No page-specific cleanup runs on this path.
            base.Dispose(false);
        }
    }
}
