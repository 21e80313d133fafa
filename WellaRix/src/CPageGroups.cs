/*
 * Shows the groups the service stores in a read-only grid and lets the user add, edit and delete
 * them. One shared page comes from Instance. InitializePage loads the grid with a GetGroups
 * request. Add and Update open the shared CWndAddGroup dialog and reload the grid when it returns
 * OK. Delete asks for confirmation and then sends DeleteGroup. F1, F2, the Add, Delete and Update
 * toolbar buttons and a grid double-click all lead to these three methods, and the key and toolbar
 * handlers act only while this page is the parent's selected page.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <include file="XmlDocumentation.xml" path="default/class[@name='CPageGroups']/*"/>
class CPageGroups : CPage
{
	/// <include file="XmlDocumentation.xml" path="default/field[@name='m_pInstance']/*"/>
	public static CPageGroups m_pInstance;

	/// <include file="XmlDocumentation.xml" path="default/field[@name='m_pLayout']/*"/>
	public CPanel m_pLayout;

	/// <include file="XmlDocumentation.xml" path="default/field[@name='m_pDataGrid']/*"/>
	public CDataGridView m_pDataGrid;

	/// <include file="XmlDocumentation.xml" path="default/ctor[@name='CPageGroups']/*"/>
	public CPageGroups()
	{
		try
		{
			// The first constructed object becomes the shared page. Any later construction returns
			// here with no controls built, so the page should be reached through Instance.
			if (m_pInstance != null) return;
			// Assigned before any control is built. If a later step throws, the catch reports it
			// and Instance still returns this partly built page.
			m_pInstance = this;

			BackColor = Color.White;
			Text = CTranslator.Translate("PageGroups" + "_" + "4D2AC920", "Skupine");
			// The handler is attached to the window manager's key event, which every page
			// receives, so OnKeyDown has to filter on the selected page.
			CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

			m_pLayout = new CPanel();
			m_pLayout.Initialize("<table>" +
				"<tr height=\"*\">" +
					"<td width=\"*\" id=\"pDataGrid\"></td>" +
				"</tr>" +
				"</table>");
			Controls.Add(m_pLayout);

			// A separate strip for the shortcut labels. It is handed to m_pShortcutsContainer
			// rather than added to this page's own Controls.
			CPanel sc = new CPanel();
			sc.Initialize("<table bgcolor=\"#808080\">" +
				"<tr height=\"*\">" +
					"<td width=\"*\" id=\"pShortcuts\"></td>" +
				"</tr>" +
				"</table>");
			m_pShortcutsContainer = sc;

			FlowLayoutPanel pShortcuts_0 = new FlowLayoutPanel();
			pShortcuts_0.Dock = DockStyle.Fill;
			sc["pShortcuts"].Controls.Add(pShortcuts_0);

			// Only F1 and F2 get labels here, matching the keys OnKeyDown handles; Delete has no
			// key and is reached only through the toolbar.
			CWndManager.Instance.AddShortcutButton(pShortcuts_0, Keys.F1, CTranslator.Translate("PageGroups" + "_" + "52A9E204", "dodaj"));
			CWndManager.Instance.AddShortcutButton(pShortcuts_0, Keys.F2, CTranslator.Translate("PageGroups" + "_" + "52A9E205", "popravi"));

			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			// Read-only, with no user-added or user-deleted rows. Every change goes through the
			// dialog or the service, and the grid is rebuilt after it.
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			CDataGridViewTextBoxColumn cNPermission;
			CDataGridViewTextBoxColumn cCipher;
			CDataGridViewTextBoxColumn cTitle;

			// The order of the columns here is the cell order InitializeDataGrid passes to
			// CreateCells: id, cipher, title. The id column is hidden, but SelectGroup, Update and
			// Delete read it by its name iGroup.
			cNPermission = new CDataGridViewTextBoxColumn("iGroup", "iGroup", typeof(int));
			cNPermission.Visible = false;
			m_pDataGrid.Columns.Add(cNPermission);

			cCipher = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("PageGroups" + "_" + "53188CB1", "Šifra"), typeof(string));
			cCipher.Width = 100;
			m_pDataGrid.Columns.Add(cCipher);

			cTitle = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PageGroups" + "_" + "52A9DD9F", "Skupina"), typeof(string));
			cTitle.Width = 180;
			m_pDataGrid.Columns.Add(cTitle);
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/property[@name='Instance']/*"/>
	public static CPageGroups Instance
	{
		get
		{
			try
			{
				// The new object stores itself in m_pInstance, so the result of new is not kept.
				if (m_pInstance == null) new CPageGroups();
			}
			catch (Exception oExc)
			{
				String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sErr);
				CDebug.Write(sErr);
				CDebug.SendMail("Debug report", sErr);
				CDebug.Show(sErr, CDebug.Error);
			}
			return m_pInstance;
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='InitializePage']/*"/>
	public override void InitializePage()
	{
		try
		{
			// Each initialization fetches the groups again instead of reusing the rows already in
			// the grid.
			InitializeDataGrid();
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills the grid with every group the service stores (GetGroups), sorted by title.
	/// </summary>
	public void InitializeDataGrid()
	{
		try
		{
			// Cleared first, so a failed request leaves an empty grid rather than stale rows.
			m_pDataGrid.Rows.Clear();

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetGroups"));
			// The cast gives null when Send returns null or another type, and the method then
			// stops with the grid empty.
			CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if (pResult == null) return;

			System.Collections.Generic.List<DataGridViewRow> aRows = new System.Collections.Generic.List<DataGridViewRow>();
			// Walks the children of Packet. The walk ends at the first node that is not an
			// element, and elements other than Group are skipped.
			for (System.Xml.XmlElement pGroup = pResult["Packet"].FirstChild as System.Xml.XmlElement; pGroup != null; pGroup = pGroup.NextSibling as System.Xml.XmlElement)
			{
				if (pGroup.Name != "Group") continue;
				DataGridViewRow pRow = new DataGridViewRow();
				// The id is converted to int so that the Equals test in SelectGroup can match it
				// against a boxed int.
				pRow.CreateCells(m_pDataGrid,
					CXml.XmlToObj(typeof(int), pGroup.GetAttribute("iGroup")),
					CXml.XmlToObj(typeof(string), pGroup.GetAttribute("sCipher")) as string,
					CXml.XmlToObj(typeof(string), pGroup.GetAttribute("sTitle")) as string);
				aRows.Add(pRow);
			}
			// Rows are added in one batch and then sorted by title: titles arriving as B, A, C are
			// shown as A, B, C.
			m_pDataGrid.Rows.AddRange(aRows.ToArray());
			m_pDataGrid.Sort(m_pDataGrid.Columns["sTitle"], System.ComponentModel.ListSortDirection.Ascending);
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <summary>
	/// Puts the current cell on the row of group iGroup, if the grid has it.
	/// </summary>
	public void SelectGroup(ValueType iGroup)
	{
		try
		{
			// A null id selects nothing. This happens, for example, after an add whose reply
			// carried no id.
			if (iGroup == null) return;
			// Int32.Equals(object) is true only for another boxed int with the same value: a boxed
			// 7 matches a cell holding int 7 but not a long 7. The first match wins.
			for (int i = 0; i < m_pDataGrid.Rows.Count; i++)
				if (iGroup.Equals(m_pDataGrid.Rows[i].Cells["iGroup"].Value))
				{
					// Moving the current cell onto the title cell also makes this row the current
					// row, which Update and Delete read.
					m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", i];
					break;
				}
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	public void Add()
	{
		try
		{
			// A null id opens CWndAddGroup for a new group; after saving it holds the new id.
			CWndAddGroup.Instance.m_iGroup = null;
			// On OK the grid is fetched again and the row whose id the dialog left in m_iGroup is
			// selected; Abort or any other result leaves the grid as it was.
			if (CWndAddGroup.Instance.ShowDialog() == DialogResult.OK)
			{
				InitializeDataGrid();
				SelectGroup(CWndAddGroup.Instance.m_iGroup);
			}
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <summary>
	/// Declared with new, so this body runs when it is called through a CPageGroups reference, as
	/// OnKeyDown, OnSubmit and OnDoubleClick do.
	/// </summary>
	public new void Update()
	{
		try
		{
			// The id comes from the hidden iGroup cell of the current row. No current row, or an
			// empty cell, gives null and the message below.
			ValueType iGroup = m_pDataGrid.CurrentRow == null ? null : m_pDataGrid.CurrentRow.Cells["iGroup"].Value as ValueType;
			if (iGroup == null)
			{
				CDebug.Show(CTranslator.Translate("PageGroups" + "_" + "GROUPNOTSELECTED", "Skupina ni izbrana."), CDebug.Error);
				return;
			}
			// A non-null id set before ShowDialog puts the shared dialog in edit mode for that
			// group.
			CWndAddGroup.Instance.m_iGroup = iGroup;
			if (CWndAddGroup.Instance.ShowDialog() == DialogResult.OK)
			{
				InitializeDataGrid();
				// The id is selected again, not the old index, because the edited title can move
				// the row when the grid is re-sorted.
				SelectGroup(iGroup);
			}
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	public void Delete()
	{
		try
		{
			ValueType iGroup = m_pDataGrid.CurrentRow == null ? null : m_pDataGrid.CurrentRow.Cells["iGroup"].Value as ValueType;
			if (iGroup == null)
			{
				CDebug.Show(CTranslator.Translate("PageGroups" + "_" + "GROUPNOTSELECTED", "Skupina ni izbrana."), CDebug.Error);
				return;
			}
			// Declining the question ends here with nothing sent.
			if (!CDebug.Question(CTranslator.Translate("PageGroups" + "_" + "DELETEQUESTION", "Ali ste prepričani, da želite izbrisati skupino?"), CDebug.Warning, false))
				return;

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("DeleteGroup"));
			pRequest["Packet"]["DeleteGroup"].SetAttribute("iGroup", CXml.ObjToXml(iGroup));
			// A null reply ends here, and the grid keeps its rows.
			if (CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
				return;

			// The index is read before the reload and then clamped to the new row count: deleting
			// row 4 of 5 leaves 4 rows and selects Min(4, 3) = 3, the new last row.
			int iIndex = m_pDataGrid.CurrentRow.Index;
			InitializeDataGrid();
			// An empty grid after the reload gets no current cell.
			if (m_pDataGrid.Rows.Count > 0)
				m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", Math.Min(iIndex, m_pDataGrid.Rows.Count - 1)];
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='InitializeButtons']/*"/>
	public override void InitializeButtons()
	{
		try
		{
			// The base runs first, then the three buttons this page handles are shown. A name
			// missing from the toolbar throws here and is reported by the catch.
			base.InitializeButtons();

			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='OnKeyDown']/*"/>
	public void OnKeyDown(Object oSender, KeyEventArgs oEvtArgs)
	{
		try
		{
			// Ignores keys another handler has already taken and keys that arrive while a
			// different page is selected.
			if (oEvtArgs.Handled == true || m_pParent == null || m_pParent.SelectedPage != this) return;
			switch (oEvtArgs.KeyCode)
			{
				case Keys.F1:
					Add();
					// Marked handled so that other subscribers to the shared key event, which
					// check Handled first, do not act on the same key.
					oEvtArgs.Handled = true;
					break;
				case Keys.F2:
					Update();
					oEvtArgs.Handled = true;
					break;
			}
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='OnSubmit']/*"/>
	public override void OnSubmit(Object oSender, EventArgs oEvtArgs)
	{
		try
		{
			// Toolbar clicks reach every page, and only the selected page acts on them.
			if (m_pParent == null || m_pParent.SelectedPage != this) return;

			// Separate if statements: each one compares the sender with a different toolbar
			// button, so at most one of them matches.
			if (oSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
			{
				Add();
			}
			if (oSender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
			{
				Delete();
			}
			if (oSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
			{
				Update();
			}
			// The base handler runs after the page's own action, for every toolbar button,
			// including buttons this page does not handle.
			base.OnSubmit(oSender, oEvtArgs);
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='OnValueChanged']/*"/>
	public void OnValueChanged(Object oSender, EventArgs oEvtArgs)
	{
		try
		{
			
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='OnDoubleClick']/*"/>
	public void OnDoubleClick(Object oSender, EventArgs oEvtArgs)
	{
		try
		{
			// Only double-clicks on the grid open the edit dialog, and it opens for the current
			// row.
			if (oSender == m_pDataGrid)
			{
				Update();
			}
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='Dispose(Boolean)']/*"/>
	protected override void Dispose(bool disposing)
	{
		// The base cleanup sits in finally, so it runs even if the disposing block throws.
		if (disposing)
		{
			try
			{
				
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
