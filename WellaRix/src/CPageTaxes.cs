/*
 * Shows a region's tax rates in a read-only grid and adds, updates and deletes them through
 * CWndAddTax and server calls. InitializePage fetches the cashier reply, fills the region filter,
 * loads the grid and then sets column visibility. Changing the region reloads the grid. Keys from
 * the manager window and toolbar clicks reach Add, Update and Delete only while this page is the
 * selected one. After an add, update or delete the list is reloaded and a row is selected again.
 * Every method catches and reports its own exceptions, so a failure leaves the page in whatever
 * state it had reached.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal partial class CPageTaxes : CPage
{
    #region CONSTANTS

    #endregion
    #region VARIABLES

    /// <summary>
    /// Single shared page, with the same early-return guard in the constructor as the tax clause
    /// dialog.
    /// </summary>
    public static CPageTaxes m_pInstance;
    /// <summary>
    /// Root panel built from table markup. Its cells are found by id ("pRegion", "pDataGrid",
    /// "pSettingsContainer") and hold the controls.
    /// </summary>
    public CPanel m_pLayout;
    /// <summary>
    /// Its column order is iTax, sTitle, iPercent, iQuorionId. The cell values passed to
    /// CreateCells in InitializeDataGrid must follow this order.
    /// </summary>
    public CDataGridView m_pDataGrid;
    /// <summary>
    /// Region filter. Its m_pValue becomes the iRegion attribute of GetTaxes and is handed to
    /// CWndAddTax as the region.
    /// </summary>
    public CComboBox m_pRegion;
    /// <summary>
    /// Reply to the GetCashiers call made in InitializePage. InitializeScreen reads it to decide
    /// whether the cash register id column is shown.
    /// </summary>
    public CCommunicationDocument m_pRCashiers;

    #endregion
    #region CONSTRUCTORS

    public CPageTaxes()
    {
        try
        {
            // m_pInstance is set before any control is built. Instance therefore returns this page
            // even if it is read while the constructor is still running.
            if (m_pInstance != null) return;
            m_pInstance = this;
            #region INITIALIZELAYOUT

            BackColor = Color.White;
            Text = CTranslator.Translate("PageTaxes" + "_" + "4D3481B6", "Davčne st.");

            // The handler is attached to the shared manager window, not to this page. It therefore
            // receives keys while other pages are active, and OnKeyDown filters on the selected
            // page.
            CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

            // TABLE:

            m_pLayout = new CPanel();
            // The settings cell starts hidden. InitializeRegions shows it once the filter has more
            // than one region. Its 220px equals the 80px label plus the 140px combo.
            m_pLayout.Initialize(
                "<table>" +
                    "<tr height=\"*\">" +

                        "<td width=\"220px\" id=\"pSettingsContainer\" style=\"display: none\">" +
                            "<table>" +
                                "<tr height=\"*\">" +
                                    "<td width=\"*\">" +
                                        "<table>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageTaxes" + "_" + "4E26E4C6", "Regija")) + "</td>" +
                                                "<td width=\"140px\" id=\"pRegion\"></td>" +
                                            "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                        "<td width=\"*\" id=\"pDataGrid\"></td>" +
                    "</tr>" +
                "</table>"
            );
            Controls.Add(m_pLayout);

            // CONTROLS:

            m_pRegion = new CComboBox();
            // Changing the region rebuilds the grid through InitializeDataGrid.
            m_pRegion.ValueChanged += new EventHandler(OnValueChanged);
            // The region combo goes into the cell with id pRegion, inside the settings cell that
            // is hidden at first.
            m_pLayout["pRegion"].Controls.Add(m_pRegion);

            #endregion


            #region INITIALIZEDATAGRID


            // DATAGRID:

            m_pDataGrid = new CDataGridView();
            // Rows come only from InitializeDataGrid, so the user cannot add or delete rows in the
            // grid itself.
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            // The grid itself is never edited. Rows change only through Add and Update, reached by
            // F1, F2, the toolbar or a double-click.
            m_pDataGrid.ReadOnly = true;
            // The handler only checks the sender. Update then works on the current row, not on the
            // cell under the mouse.
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // COLUMNS:

            CDataGridViewTextBoxColumn c2 = null;
            CDataGridViewTextBoxColumn c3 = null;
            CDataGridViewTextBoxColumn c6 = null;
            CDataGridViewTextBoxColumn c7 = null;

            // First column and hidden. It holds each row's iTax value as Int32 for code that reads
            // the selected row.
            c7 = new CDataGridViewTextBoxColumn("iTax", "iTax", typeof(Int32));
            c7.Visible = false;
            m_pDataGrid.Columns.Add(c7);

            // The sort key, and the column that SelectTax and Delete make current. The hidden iTax
            // column cannot hold the current cell.
            c2 = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PageTaxes" + "_" + "4BBF2612", "Opis"));
            c2.m_bMarked = true;
            c2.Width = 160;
            m_pDataGrid.Columns.Add(c2);

            // Shown with two decimals, so 9.5 appears as 9.50.
            c3 = new CDataGridViewTextBoxColumn("iPercent", CTranslator.Translate("PageTaxes" + "_" + "4BBF2615", "Trenutni procent"), typeof(Decimal), "N2");
            // The percent column shows the value GetPercent returns for the moment the grid is
            // loaded.
            c3.Width = 120;
            m_pDataGrid.Columns.Add(c3);

            // Visible only when InitializeScreen finds the cash register export module.
            c6 = new CDataGridViewTextBoxColumn("iQuorionId", CTranslator.Translate("PageTaxes" + "_" + "530F2CC1", "Id na Quorion blagajni"), typeof(Int32));
            // Its visibility is set again on every call to InitializeScreen, not only here.
            c6.Width = 100;
            m_pDataGrid.Columns.Add(c6);


            #endregion


            #region INITIALIZESHORTCUTS


            // TABLE:

            CPanel pShortcutsContainer = new CPanel();
            // Gray bar with a single cell. Its buttons sit in a flow panel that lines them up in
            // the order they are added.
            pShortcutsContainer.Initialize(
                "<table bgcolor=\"#808080\">" +
                    "<tr height=\"*\">" +

                        "<td width=\"*\" id=\"pShortcuts\"></td>" +
                    "</tr>" +
                "</table>"
            );
            // The bar is not added to this page's Controls. It is handed over through
            // m_pShortcutsContainer.
            m_pShortcutsContainer = pShortcutsContainer;
            // The flow panel fills the shortcut cell, so F1 comes first and F2 follows it.
            FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
            pShortcutsLeft.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcuts"].Controls.Add(pShortcutsLeft);

            // These labels must match the keys handled in OnKeyDown, F1 for add and F2 for update.
            CWndManager.Instance.AddShortcutButton(pShortcutsLeft, Keys.F1, CTranslator.Translate("PageTaxes" + "_" + "ADDLOWER", "dodaj"));
            CWndManager.Instance.AddShortcutButton(pShortcutsLeft, Keys.F2, CTranslator.Translate("PageTaxes" + "_" + "UPDATELOWER", "popravi"));

            #endregion
        }
        catch (Exception exc)
        {
            // Every catch block in this class builds the same report: the message, the exception's
            // trace and the current stack. It sends it to the debug output, the log, mail and an
            // error box, and then goes on.
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    #endregion
    #region PROPERTIES

    /// <summary>
    /// Creates the page on first read. The constructor assigns m_pInstance before anything else, so
    /// later reads get the same page even when a construction step failed and was reported.
    /// </summary>
    public static CPageTaxes Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null) m_pInstance = new CPageTaxes();
            }
            catch (Exception exc)
            {
                String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(msg);
                CDebug.Write(msg);
                CDebug.SendMail("Debug report", msg);
                CDebug.Show(msg, CDebug.Error);
            }
            return m_pInstance;
        }
    }
    #endregion
    #region METHODS

    private void ReleaseResources()
    {
        try
        {
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    public override void InitializePage()
    {
        try
        {
            // If the reply is not a CCommunicationDocument, m_pRCashiers becomes null. It is then
            // passed as null to HaveModule and to the dialog.
            CCommunicationDocument rCall = new CCommunicationDocument();
            rCall["Packet"].AppendChild(rCall.CreateElement("GetCashiers"));
            // Must run before InitializeScreen, which reads m_pRCashiers.
            m_pRCashiers = CManager.Send(CManager.m_pSession, rCall, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Regions are filled before the grid so that GetTaxes carries the restored or first
            // region. The combo is filled with m_bEventsDisabled set, so the grid is loaded only
            // once, on the next line.
            InitializeRegions();
            InitializeDataGrid();
            // Last, because column visibility depends on the reply fetched above.
            InitializeScreen();
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    public override void InitializeButtons() 
    {
        try
        {
            // Base setup runs first. The three buttons are then shown on the shared toolbar under
            // the names OnSubmit compares against.
            base.InitializeButtons();
            CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
            // Delete is reachable only from the toolbar. There is no shortcut key for it.
            CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }

    } 

    public void InitializeScreen()
    {
        try
        {
            Boolean iExitToQuorion = false;

            // Any result other than true hides the column.
            if (CCommon.HaveModule("TS_ExportCashiers_Quorion", m_pRCashiers) == true)
                iExitToQuorion = true;
            // The flag is assigned on every call, so a later reply without the module hides a
            // column that was shown before.
            m_pDataGrid.Columns["iQuorionId"].Visible = iExitToQuorion;
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }


    public void OnKeyDown(Object sender, KeyEventArgs e)
    {
        try
        {
            // Skips keys already handled elsewhere, and keys that arrive while this page is not
            // the one selected in its parent. Without this, F1 and F2 would act on this page from
            // any other page.
            if (e.Handled || m_pParent == null || m_pParent.SelectedPage != this) return;

            // Only F1 and F2 are marked handled. Any other key is left for other handlers on the
            // manager window.
            switch (e.KeyCode)
            {
                case Keys.F1:
                    Add();
                    // Marking the key handled makes any later handler that checks e.Handled skip
                    // it. This page does the same check on entry.
                    e.Handled = true;
                    break;

                case Keys.F2:
                    Update();
                    e.Handled = true;
                    break;
            }
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    public override void OnSubmit(Object sender, EventArgs e)
    {
        try
        {
            // Toolbar buttons are shared by all pages, so only the selected page may react.
            if (m_pParent == null || m_pParent.SelectedPage != this) return;

            // Senders are compared by reference with the toolbar controls found by name. A sender
            // matches at most one of them, so at most one action runs.
            if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
                Add();

            if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
                Delete();

            if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
                Update();

            // Runs for every sender, after any add, delete or update.
            base.OnSubmit(sender, e);
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    public void OnDoubleClick(Object sender, EventArgs e)
    {
        try
        {
            // DataGrid:

            if (sender == m_pDataGrid) Update();
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }


    public void OnValueChanged(Object sender, EventArgs e)
    {
        try
        {
            // Filling the combo in InitializeRegions sets m_bEventsDisabled, so this reload
            // happens only on a user's change or on a change made outside that method.
            if (sender == m_pRegion)
                InitializeDataGrid();
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    /// <summary>
    /// Fills the region filter from GetRegions and keeps the region chosen before, if it is still
    /// there. The filter column is shown only when there is more than one region to choose from.
    /// </summary>
    public void InitializeRegions()
    {
        try
        {
            // Saved before Items.Clear drops the selection, so the same region can be put back
            // once the items are reloaded.
            Object pSelected = m_pRegion.m_pValue;

            // Switched off so that clearing and refilling the items does not call OnValueChanged
            // and reload the grid halfway through.
            m_pRegion.m_bEventsDisabled = true;
            m_pRegion.Items.Clear();

            CCommunicationDocument rCall = new CCommunicationDocument();
            rCall["Packet"].AppendChild(rCall.CreateElement("GetRegions"));
            CCommunicationDocument rResult = CManager.Send(CManager.m_pSession, rCall, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // When the call fails the item list stays empty. Only the saved value can be put back,
            // and the filter stays hidden.
            if (rResult != null)
            {
                foreach (System.Xml.XmlNode pNode in rResult["Packet"].ChildNodes)
                {
                    System.Xml.XmlElement pRegion = pNode as System.Xml.XmlElement;
                    // Text nodes and any element not named Region are skipped.
                    if (pRegion == null || pRegion.Name != "Region") continue;

                    // The item's value is iRegion as Int32 and its text is sTitle. This value is
                    // what GetTaxes and the dialog later receive.
                    m_pRegion.Items.Add(new CComboBoxItem(
                        CXml.XmlToObj(typeof(Int32), pRegion.GetAttribute("iRegion")),
                        CXml.XmlToObj(typeof(String), pRegion.GetAttribute("sTitle")) as String));
                }
            }

            if (pSelected != null) m_pRegion.m_pValue = pSelected;
            // Covers a first load and a saved region that is gone. Example: region 3 was chosen
            // and the reply lists 1 and 5; if setting 3 leaves no selection, region 1 is chosen.
            if (m_pRegion.SelectedIndex < 0 && m_pRegion.Items.Count > 0) m_pRegion.SelectedIndex = 0;
            m_pRegion.m_bEventsDisabled = false;

            // Zero or one region hides the filter, since there is nothing to choose; two or more
            // show it.
            m_pLayout["pSettingsContainer"].m_bVisible = m_pRegion.Items.Count > 1;
        }
        catch (Exception exc)
        {
            // Events are switched back on here as well, so a failed reload does not leave the
            // filter ignoring later changes.
            m_pRegion.m_bEventsDisabled = false;
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    /// <summary>
    /// The percent of a Tax element valid on pDate: the starting iPercent, replaced by the DateTax
    /// child with the latest pFromDate that is not after pDate.
    /// </summary>
    public static Object GetPercent(System.Xml.XmlElement pTax, DateTime pDate)
    {
        // Stays null if the first read throws. A null percent shows as an empty cell.
        Object iPercent = null;
        try
        {
            iPercent = CXml.XmlToObj(typeof(Decimal), pTax.GetAttribute("iPercent"));
            // Starting at the smallest date means the first DateTax that is not after pDate always
            // replaces the starting percent.
            DateTime pLatest = DateTime.MinValue;
            foreach (System.Xml.XmlNode pNode in pTax.ChildNodes)
            {
                System.Xml.XmlElement pDateTax = pNode as System.Xml.XmlElement;
                if (pDateTax == null || pDateTax.Name != "DateTax") continue;

                Object pFromDate = CXml.XmlToObj(typeof(DateTime), pDateTax.GetAttribute("pFromDate"));
                // A date equal to pLatest is not skipped, so between equal dates the later child
                // wins. Example: a starting percent of 20, children on days 10, 20 and 40 with 22,
                // 9.5 and 25, pDate day 30. Day 10 gives 22, day 20 gives 9.5, day 40 is after
                // pDate and is skipped, so the result is 9.5.
                if (pFromDate == null || (DateTime)pFromDate > pDate || (DateTime)pFromDate < pLatest) continue;

                pLatest = (DateTime)pFromDate;
                // The child's own iPercent is used as is. If it converts to null, the cell shows
                // empty even though the element had a starting percent.
                iPercent = CXml.XmlToObj(typeof(Decimal), pDateTax.GetAttribute("iPercent"));
            }
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
        // Reports an exception but still returns whatever percent had been found up to that point.
        return iPercent;
    }

    /// <summary>
    /// Lists the taxes of the chosen region (GetTaxes{iRegion}; no region chosen lists all) with
    /// the percent valid today, sorted by title.
    /// </summary>
    public void InitializeDataGrid()
    {
        try
        {
            // Cleared before the call, so a failed call leaves an empty grid rather than rows from
            // the previous region.
            m_pDataGrid.Rows.Clear();

            CCommunicationDocument rCall = new CCommunicationDocument();
            rCall["Packet"].AppendChild(rCall.CreateElement("GetTaxes"));
            // The region is serialized with ObjToXml. When the filter has no value, GetTaxes is
            // sent with whatever ObjToXml makes of null.
            rCall["Packet"]["GetTaxes"].SetAttribute("iRegion", CXml.ObjToXml(m_pRegion.m_pValue));
            CCommunicationDocument rResult = CManager.Send(CManager.m_pSession, rCall, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            if (rResult == null) return;

            // Rows are collected first and added in one AddRange call, not added to the grid one
            // by one.
            System.Collections.Generic.List<DataGridViewRow> aRows = new System.Collections.Generic.List<DataGridViewRow>();
            foreach (System.Xml.XmlNode pNode in rResult["Packet"].ChildNodes)
            {
                System.Xml.XmlElement pTax = pNode as System.Xml.XmlElement;
                if (pTax == null || pTax.Name != "Tax") continue;

                DataGridViewRow pRow = new DataGridViewRow();
                pRow.CreateCells(m_pDataGrid,
                    CXml.XmlToObj(typeof(Int32), pTax.GetAttribute("iTax")),
                    CXml.XmlToObj(typeof(String), pTax.GetAttribute("sTitle")) as String,
                    GetPercent(pTax, DateTime.Now),
                    CXml.XmlToObj(typeof(Int32), pTax.GetAttribute("iQuorionId")));
                aRows.Add(pRow);
            }
            m_pDataGrid.Rows.AddRange(aRows.ToArray());
            // Sorting comes after the add, so row indexes follow title order, not the server's
            // order. Delete depends on this when it restores its position.
            m_pDataGrid.Sort(m_pDataGrid.Columns["sTitle"], System.ComponentModel.ListSortDirection.Ascending);
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    /// <summary>
    /// Reloads the list and puts the current cell on the tax iTax.
    /// </summary>
    public void SelectTax(Object iTax)
    {
        try
        {
            InitializeDataGrid();
            // Equals on boxed values also compares types. iTax must be a boxed Int32 like the cell
            // value: a boxed Int64 5 does not equal an Int32 5. With no match, the current cell
            // stays where the reload left it.
            for (int i = 0; i < m_pDataGrid.Rows.Count; i++)
                if (iTax != null && iTax.Equals(m_pDataGrid.Rows[i].Cells["iTax"].Value))
                {
                    // The current cell goes to sTitle because the iTax column is hidden.
                    m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", i];
                    break;
                }
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    public void Add()
    {
        try
        {
            // A null iTax opens the dialog for a new tax of the region chosen on the page.
            CWndAddTax.Instance.m_iTax = null;
            // The cast gives null when the filter has no value, so the dialog gets no region.
            CWndAddTax.Instance.m_iRegion = m_pRegion.m_pValue as ValueType;
            // The dialog gets the same cashier reply the page used to decide whether the id column
            // is shown.
            CWndAddTax.Instance.m_pRCashiers = m_pRCashiers;
            // After OK, the dialog's m_iTax is read back as the id of the new tax, and that row is
            // selected. Cancel leaves the grid as it was.
            if (CWndAddTax.Instance.ShowDialog() == DialogResult.OK)
                SelectTax(CWndAddTax.Instance.m_iTax);
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    public new void Update()
    {
        try
        {
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageTaxes" + "_" + "NOTSELECTED", "Davčna stopnja ni izbrana."), CDebug.Error);
                return;
            }
            // Read before the dialog opens, because SelectTax reloads the grid and the current row
            // is replaced.
            Object iTax = m_pDataGrid.CurrentRow.Cells["iTax"].Value;

            CWndAddTax.Instance.m_iTax = iTax as ValueType;
            CWndAddTax.Instance.m_iRegion = m_pRegion.m_pValue as ValueType;
            CWndAddTax.Instance.m_pRCashiers = m_pRCashiers;
            // After OK the same id is selected again. Cancel leaves the grid untouched.
            if (CWndAddTax.Instance.ShowDialog() == DialogResult.OK)
                SelectTax(iTax);
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    public void Delete()
    {
        try
        {
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageTaxes" + "_" + "NOTSELECTED", "Davčna stopnja ni izbrana."), CDebug.Error);
                return;
            }
            Object iTax = m_pDataGrid.CurrentRow.Cells["iTax"].Value;

            // Nothing is sent unless the user confirms. The last argument is passed to
            // CDebug.Question as false.
            if (CDebug.Question(CTranslator.Translate("PageTaxes" + "_" + "DELETEQUESTION", "Ali ste prepričani, da želite izbrisati davčno stopnjo?"), CDebug.Warning, false) == false)
                return;

            CCommunicationDocument rCall = new CCommunicationDocument();
            rCall["Packet"].AppendChild(rCall.CreateElement("DeleteTax"));
            rCall["Packet"]["DeleteTax"].SetAttribute("iTax", CXml.ObjToXml(iTax));
            CCommunicationDocument rResult = CManager.Send(CManager.m_pSession, rCall, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has already reported a failure; the list stays as it was.
            if (rResult == null) return;

            // Read after the server call but before the reload, which clears every row. Example:
            // deleting index 4 of 5 leaves 4 rows, and Min(4, 3) selects the new last row.
            // Deleting index 1 selects the row that moved into index 1.
            int iIndex = m_pDataGrid.CurrentRow.Index;
            InitializeDataGrid();
            // An empty list after the reload sets no current cell.
            if (m_pDataGrid.Rows.Count > 0)
                m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", Math.Min(iIndex, m_pDataGrid.Rows.Count - 1)];
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    /// <summary>
    /// Same order as the dialog: ReleaseResources runs inside try, and base disposal always
    /// follows.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                ReleaseResources();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            // When called with false, only base disposal runs and ReleaseResources is not called.
            base.Dispose(false);
        }
    }

    #endregion
}
