/*
 * Lists units in a read-only grid filled from a GetUnits request, and adds, edits and deletes
 * them. Adding and editing use the shared CWndAddUnit dialog: m_iUnit is set before ShowDialog and
 * read back after OK. Deleting sends a DeleteUnit request after a confirmation question. After any
 * change, InitializeDataGrid rebuilds every row from the server, and the current cell is then put
 * back on the changed unit or on a nearby row. F1 and F2 from the window manager, the Add, Delete
 * and Update toolbar buttons, and a double click on the grid all lead to Add, Update or Delete.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Management;

partial class CPageUnits : CPage
{
    // INSTANCE DATA
    public static CPageUnits m_pInstance;

    // DYNAMIC DATA
    public CPanel m_pLayout;
    /// <summary>
    /// The columns are the hidden iUnit, sTitle and bWeight, in that order. InitializeDataGrid
    /// passes cell values to CreateCells in this same order, so adding or moving a column means
    /// changing both places.
    /// </summary>
    public CDataGridView m_pDataGrid;

    // CONSTRUCTORS
    public CPageUnits()
    {
        try
        {
            // Only the first construction builds the page. A later one returns here with no
            // layout, grid or key handler, which is why other code reaches the page through
            // Instance.
            if (m_pInstance != null)
            {
                return;
            }
            // This is set before any control is built, so Instance returns this object even if a
            // later step throws into the catch.
            m_pInstance = this;
                        
            // page
            BackColor = Color.White;
            Text = CTranslator.Translate("PageUnits" + "_" + "4D3481BB", "Enote");
            
            // initialize wnd manager events
            CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

            // Layout
            m_pLayout = new CPanel();
            // The layout has one cell, which fills the page. Its id pDataGrid is how the grid is
            // placed into it below.
            m_pLayout.Initialize("<table>" +
                                 "<tr height=\"*\">" +
                                 "<td width=\"*\" id=\"pDataGrid\"></td>" +
                                 "</tr>" +
                                 "</table>");
            this.Controls.Add(m_pLayout);

            // DataGrid
            m_pDataGrid = new CDataGridView();
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            // No cell or row can be edited, added or removed in the grid itself; every change goes
            // through the dialog or a server request.
            m_pDataGrid.ReadOnly = true;
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // iUnit
            {
                // The hidden id column holds each row's unit id as an int. SelectUnit, Update and
                // Delete read it by the name iUnit.
                CDataGridViewTextBoxColumn cColumn = new CDataGridViewTextBoxColumn("iUnit",
                                                                                    "iUnit",
                                                                                     typeof(System.Int32),
                                                                                     null);
                cColumn.Visible = false;
                m_pDataGrid.Columns.Add(cColumn);
            }

            // sTitle
            {
                CDataGridViewTextBoxColumn cColumn = new CDataGridViewTextBoxColumn("sTitle",
                                                                                    CTranslator.Translate("PageUnits" + "_" + "4BBF2626", "Naziv"),
                                                                                     typeof(System.String),
                                                                                     null);
                cColumn.Width = 120;
                m_pDataGrid.Columns.Add(cColumn);
            }

            // bWeight
            {
                // The check box column shows the bWeight value read for each unit.
                CDataGridViewCheckBoxColumn cColumn = new CDataGridViewCheckBoxColumn("bWeight",
                                                                                       CTranslator.Translate("PageUnits" + "_" + "4F21B04C", "Težna enota"));
                cColumn.Width = 80;
                m_pDataGrid.Columns.Add(cColumn);
            }

            // shortcuts
            {
                CPanel pContainer = new CPanel();
                pContainer.Initialize("<table bgcolor=\"#808080\">" +
                                      "<tr height=\"*\">" +
                                      "<td width=\"*\" id=\"pShortcuts\"></td>" +
                                      "</tr>" +
                                      "</table>");
                // The shortcut strip is stored in m_pShortcutsContainer and is not added to this
                // page's controls. Its buttons carry the labels for the F1 and F2 keys that
                // OnKeyDown acts on.
                m_pShortcutsContainer = pContainer;
                FlowLayoutPanel pShortcutsPanel = new FlowLayoutPanel();
                pShortcutsPanel.Dock = DockStyle.Fill;
                pContainer["pShortcuts"].Controls.Add(pShortcutsPanel);
                // F1 -> dodaj
                CWndManager.Instance.AddShortcutButton(pShortcutsPanel, Keys.F1, CTranslator.Translate("PageUnits" + "_" + "ADDLOWER", "dodaj"));
                // F2 -> popravi
                CWndManager.Instance.AddShortcutButton(pShortcutsPanel, Keys.F2, CTranslator.Translate("PageUnits" + "_" + "UPDATELOWER", "popravi"));
            }
        }
	    catch(Exception exc)
	    {
		    // Every catch in these files builds the same report: the exception message and stack,
		    // then the current call stack. That report goes to CDebug.Debug, Write, SendMail and
		    // Show.
		    string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
		    CDebug.Debug(sExtraInfo);
		    CDebug.Write(sExtraInfo);
		    CDebug.SendMail("Debug report", sExtraInfo);
		    CDebug.Show(sExtraInfo, CDebug.Error);
	    }
    }

    // PROPERTIES
    public static CPageUnits Instance
    {
        // Creates the page on the first read and returns the same object on later reads.
        get
        {
            try
            {
                if (m_pInstance == null)
                    m_pInstance = new CPageUnits();
            }
            catch (Exception exc)
            {
                string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(sExtraInfo);
                CDebug.Write(sExtraInfo);
                CDebug.SendMail("Debug report", sExtraInfo);
                CDebug.Show(sExtraInfo, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    // METHODS
    public override void InitializePage()
    {
        // Reloads the grid from the server each time the page is initialized.
        try
        {
            // intialize data
            InitializeDataGrid();
        }
	    catch(Exception exc)
	    {
		    string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
		    CDebug.Debug(sExtraInfo);
		    CDebug.Write(sExtraInfo);
		    CDebug.SendMail("Debug report", sExtraInfo);
		    CDebug.Show(sExtraInfo, CDebug.Error);
	    }
    }

    public override void InitializeButtons()
    {
        try
        {
            // The base sets up its buttons first, and then the Add, Delete and Update toolbar
            // buttons are shown. OnSubmit compares its sender with these same controls, looked up
            // by the same names.
            base.InitializeButtons();
            CWndManager.Instance.m_pToolbarButtons.Controls["Add"    ].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Delete" ].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Update" ].Show();
        }
	    catch(Exception exc)
	    {
		    string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
		    CDebug.Debug(sExtraInfo);
		    CDebug.Write(sExtraInfo);
		    CDebug.SendMail("Debug report", sExtraInfo);
		    CDebug.Show(sExtraInfo, CDebug.Error);
	    }
    }

    public void InitializeDataGrid()
    {
        try
        {
            // The grid is refilled from the server on every call, so an add, update or delete is
            // shown by calling this again.
            m_pDataGrid.Rows.Clear();

            // The GetUnits element carries no iUnit attribute, so the server is asked for all
            // units, unlike the filtered request in CWndAddUnit.OnLoad.
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetUnits"));
            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest,
                CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                true, false, true, false) as CCommunicationDocument;
            // Send has already reported a failed request, and the grid stays empty.
            if (pResponse == null)
                return;

            // Rows are collected first and added in one AddRange, so a unit that cannot be read
            // leaves the grid empty rather than half filled. Elements other than Unit are skipped.
            System.Collections.Generic.List<DataGridViewRow> aRows = new System.Collections.Generic.List<DataGridViewRow>();
            // Only direct children of Packet are visited, and the loop ends at the first sibling
            // that is not an element.
            for (System.Xml.XmlElement pUnit = pResponse["Packet"].FirstChild as System.Xml.XmlElement; pUnit != null; pUnit = pUnit.NextSibling as System.Xml.XmlElement)
            {
                if (pUnit.Name != "Unit")
                    continue;

                // A unit without bWeight is not a weight unit.
                object pWeight = CXml.XmlToObj(typeof(bool), pUnit.GetAttribute("bWeight"));

                DataGridViewRow pRow = new DataGridViewRow();
                // Values follow column order: id, title, weight. iUnit and sTitle are read through
                // Attributes[...].Value, so a Unit lacking either one throws here. Example: a Unit
                // with iUnit 3, sTitle "kos" and no bWeight becomes the row 3, "kos", unchecked.
                pRow.CreateCells(m_pDataGrid,
                    CXml.XmlToObj(typeof(int), pUnit.Attributes["iUnit"].Value),
                    CXml.XmlToObj(typeof(string), pUnit.Attributes["sTitle"].Value) as string,
                    pWeight != null && (bool)pWeight);
                aRows.Add(pRow);
            }
            m_pDataGrid.Rows.AddRange(aRows.ToArray());
            // Units are listed by title, whatever order the server returned them in.
            m_pDataGrid.Sort(m_pDataGrid.Columns["sTitle"], System.ComponentModel.ListSortDirection.Ascending);
        }
        catch (Exception exc)
        {
            string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sExtraInfo);
            CDebug.Write(sExtraInfo);
            CDebug.SendMail("Debug report", sExtraInfo);
            CDebug.Show(sExtraInfo, CDebug.Error);
        }
    }

    /// <summary>
    /// Puts the current cell on the row of unit iUnit; with no such row the selection stays where
    /// the reload put it.
    /// </summary>
    public void SelectUnit(object iUnit)
    {
        try
        {
            // A null id means there is nothing to look for, so the selection is left alone.
            if (iUnit == null)
                return;
            // Equals compares the boxed id with the cell value, so both type and number must
            // match. A boxed int 5 matches a cell holding int 5, but a boxed long 5 does not.
            for (int i = 0; i < m_pDataGrid.Rows.Count; i++)
                if (iUnit.Equals(m_pDataGrid.Rows[i].Cells["iUnit"].Value))
                {
                    // The sTitle cell is used because iUnit is hidden, and WinForms does not allow
                    // an invisible cell to become the current cell.
                    m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", i];
                    break;
                }
        }
        catch (Exception exc)
        {
            string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sExtraInfo);
            CDebug.Write(sExtraInfo);
            CDebug.SendMail("Debug report", sExtraInfo);
            CDebug.Show(sExtraInfo, CDebug.Error);
        }
    }

    public void Add()
    {
        try
        {
            // A null id opens the shared dialog in add mode; on OK the dialog holds the id the
            // server gave the new unit.
            CWndAddUnit.Instance.m_iUnit = null;
            // On Cancel, or when the dialog is closed, the grid is left exactly as it was.
            if (CWndAddUnit.Instance.ShowDialog() == DialogResult.OK)
            {
                // The reload must come first: the new unit only has a row after the grid is
                // rebuilt, and SelectUnit searches the rebuilt rows.
                InitializeDataGrid();
                SelectUnit(CWndAddUnit.Instance.m_iUnit);
            }
        }
        catch (Exception exc)
        {
            string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sExtraInfo);
            CDebug.Write(sExtraInfo);
            CDebug.SendMail("Debug report", sExtraInfo);
            CDebug.Show(sExtraInfo, CDebug.Error);
        }
    }

    public void Update()
    {
        try
        {
            // CurrentRow is null when the grid is empty or has no current cell.
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageUnits" + "_" + "UNITNOTSELECTED", "Enota ni izbrana."), CDebug.Error);
                return;
            }
            // The id is taken before the dialog opens, because the reload afterwards replaces
            // every row object.
            ValueType iUnit = m_pDataGrid.CurrentRow.Cells["iUnit"].Value as ValueType;

            // A set id opens the dialog in edit mode for that unit.
            CWndAddUnit.Instance.m_iUnit = iUnit;
            if (CWndAddUnit.Instance.ShowDialog() == DialogResult.OK)
            {
                InitializeDataGrid();
                // The current cell returns to the edited unit even if its new title sorted it to
                // another position.
                SelectUnit(iUnit);
            }
        }
        catch (Exception exc)
        {
            string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sExtraInfo);
            CDebug.Write(sExtraInfo);
            CDebug.SendMail("Debug report", sExtraInfo);
            CDebug.Show(sExtraInfo, CDebug.Error);
        }
    }

    public void Delete()
    {
        try
        {
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PageUnits" + "_" + "UNITNOTSELECTED", "Enota ni izbrana."), CDebug.Error);
                return;
            }
            ValueType iUnit = m_pDataGrid.CurrentRow.Cells["iUnit"].Value as ValueType;

            // Answering no, or closing the question, leaves the unit in place.
            if (CDebug.Question(CTranslator.Translate("PageUnits" + "_" + "DELETEQUESTION", "Ali ste prepričani, da želite izbrisati enoto?"), CDebug.Warning, false) == false)
                return;

            // The request is a Packet with one DeleteUnit element whose iUnit attribute is the
            // selected unit's id.
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("DeleteUnit"));
            pRequest["Packet"]["DeleteUnit"].SetAttribute("iUnit", CXml.ObjToXml(iUnit));
            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest,
                CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                true, false, true, false) as CCommunicationDocument;
            // Send has already reported a failed request, and the list stays as it was.
            if (pResponse == null)
                return;

            // After the reload the current cell goes to the row now standing where the deleted
            // one was.
            int iIndex = m_pDataGrid.CurrentRow.Index;
            // The row index must be read before this call, because Rows.Clear inside it drops the
            // current row.
            InitializeDataGrid();
            // Example: with five rows and the fourth deleted, iIndex is 3, and the reload's four
            // rows make the old fifth row current. Deleting the fifth gives iIndex 4, which is
            // clamped to 3. With no rows left, nothing is selected.
            if (m_pDataGrid.Rows.Count > 0)
                m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", Math.Min(iIndex, m_pDataGrid.Rows.Count - 1)];
        }
        catch (Exception exc)
        {
            string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sExtraInfo);
            CDebug.Write(sExtraInfo);
            CDebug.SendMail("Debug report", sExtraInfo);
            CDebug.Show(sExtraInfo, CDebug.Error);
        }
    }

	// EVENTS
	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			// This handler hangs on the window manager's KeyDown, so it sees keys meant for every
			// page. It acts only when this page is the parent's selected page and no earlier
			// handler has set Handled.
			if (e.Handled || m_pParent == null || m_pParent.SelectedPage != this)
				return;

			// Only F1 and F2 are handled; every other key, including Delete, passes through with
			// Handled unchanged.
			switch(e.KeyCode)
			{
			case Keys.F1: // dodaj
				Add();
				// Handled is set so that later handlers which check it, as this one does, skip the
				// key.
				e.Handled = true;
				break;
			case Keys.F2: // popravi
				Update();
				e.Handled = true;
				break;
			}
		}
        catch(Exception exc)
        {
          string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
          CDebug.Debug(sExtraInfo);						   
          CDebug.Write(sExtraInfo);
          CDebug.SendMail("Debug report", sExtraInfo);
		  CDebug.Show(sExtraInfo, CDebug.Error);
        }
    }

	public override void OnSubmit(object sender, EventArgs e)
	{
		try
		{
			if (m_pParent == null || m_pParent.SelectedPage != this)
				return;

			// Each sender is compared by reference with the named toolbar buttons. A sender that
			// matches none still reaches base.OnSubmit below.
			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
				Add();
			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
				Delete();
			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
				Update();

            // The base handler runs after the page's own action, for every sender.
            base.OnSubmit(sender, e);
        }
        catch(Exception exc)
        {
          string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
          CDebug.Debug(sExtraInfo);						   
          CDebug.Write(sExtraInfo);
          CDebug.SendMail("Debug report", sExtraInfo);
		  CDebug.Show(sExtraInfo, CDebug.Error);
        }
    }

	public void OnDoubleClick(object sender, EventArgs e)
	{
		try
		{
			// Only the grid's own double click opens the edit dialog. Unlike the key and toolbar
			// paths, there is no selected-page check here.
			if (sender == m_pDataGrid)
				Update();
        }
        catch(Exception exc)
        {
          string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
          CDebug.Debug(sExtraInfo);						   
          CDebug.Write(sExtraInfo);
          CDebug.SendMail("Debug report", sExtraInfo);
		  CDebug.Show(sExtraInfo, CDebug.Error);
        }
    }

	public void OnValueChanged(object sender, EventArgs e)
	{
		try
		{
        }
        catch(Exception exc)
        {
          string sExtraInfo = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
          CDebug.Debug(sExtraInfo);						   
          CDebug.Write(sExtraInfo);
          CDebug.SendMail("Debug report", sExtraInfo);
		  CDebug.Show(sExtraInfo, CDebug.Error);
        }
    }

	// DESTRUCTORS
	protected override void Dispose(bool bDisposing)
	{
		// Both branches only pass the same flag on to the base Dispose.
		if (bDisposing) {
			try
			{
			}
			finally {
				base.Dispose(true);
			}
		} else
			base.Dispose(false);
	}
}
