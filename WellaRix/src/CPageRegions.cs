/*
 * Shows the regions in a read-only grid and lets the user add, edit and delete them.
 * InitializePage fetches the regions from the server with GetRegions and sorts them by title. Add
 * and Update open the shared CWndAddRegion dialog, passing the region key to it and getting it
 * back through its m_iRegion field, then reload the grid and select the row again. Delete asks for
 * confirmation, sends DeleteRegion and selects by position. F1, F2, the toolbar buttons and a
 * double-click on the grid lead to these methods, but keys and toolbar clicks act only while this
 * page is its parent's selected page.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

partial class CPageRegions : CPage
{
	/// <summary>
	/// Single shared page that Instance creates on first use. The constructor returns at once when
	/// this is already set, so only the first object built gets its controls.
	/// </summary>
	public static CPageRegions m_pInstance;

	public CPanel	m_pLayout;

	public CDataGridView	m_pDataGrid;

	public CPageRegions() :
	base()
	{
		try
		{
			if(m_pInstance != null) return;
			m_pInstance = this;

			BackColor = Color.White;

			Text = CTranslator.Translate("PageRegions"+"_"+"4E2437B1","Regije");

			// The handler is attached to the shared window manager rather than to this page, so
			// OnKeyDown has to check that this page is the selected one before acting.
			CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

			m_pLayout = new CPanel();
			// The cell ids in this markup are looked up later through the indexer, as in
			// m_pLayout["pDataGrid"] below.
			m_pLayout.Initialize("<table>"+
									"<tr height=\"*\">"+
										"<td width=\"*\" id=\"pDataGrid\"></td>"+
									"</tr>"+
								"</table>");
			Controls.Add(m_pLayout);

			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			// The grid only displays data. Every change goes through the dialog or the server, and
			// then InitializePage refills the grid.
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

				// Columns are added in the order iRegion, sTitle, sCurrency, and InitializePage
				// passes the cell values to CreateCells in that same order, so the two must change
				// together. The key column is hidden, but SelectRegion, Update and Delete all read
				// it.
				CDataGridViewTextBoxColumn iRegion = new CDataGridViewTextBoxColumn("iRegion","iRegion",typeof(int),null);
				iRegion.Visible = false;
				m_pDataGrid.Columns.Add(iRegion);

				CDataGridViewTextBoxColumn sTitle = new CDataGridViewTextBoxColumn("sTitle",CTranslator.Translate("PageRegions"+"_"+"4E2437D4","Naziv"),typeof(string),null);
				sTitle.Width = 220;
				m_pDataGrid.Columns.Add(sTitle);

				CDataGridViewTextBoxColumn sCurrency = new CDataGridViewTextBoxColumn("sCurrency",CTranslator.Translate("PageRegions"+"_"+"4E380BE9","Plač. valuta"),typeof(string),null);
				sCurrency.Width = 80;
				m_pDataGrid.Columns.Add(sCurrency);

			CPanel pShortcutsContainer = new CPanel();
			pShortcutsContainer.Initialize("<table bgcolor=\"#808080\">"+
										"<tr height=\"*\">"+
											"<td width=\"*\" id=\"pShortcuts\"></td>"+
										"</tr>"+
									"</table>");
			// The shortcut strip goes into the inherited m_pShortcutsContainer field rather than
			// into this page's own controls.
			m_pShortcutsContainer = pShortcutsContainer;

			FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
			pShortcuts.Dock = DockStyle.Fill;
			pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);

			// The keys given here match the F1 and F2 cases in OnKeyDown.
			CWndManager.Instance.AddShortcutButton(pShortcuts,Keys.F1,CTranslator.Translate("PageRegions"+"_"+"ADDLOWER","dodaj"));
			CWndManager.Instance.AddShortcutButton(pShortcuts,Keys.F2,CTranslator.Translate("PageRegions"+"_"+"UPDATELOWER","popravi"));
		}
		catch(Exception e)
		{
			// The log joins the exception's message and stack trace with the current call stack.
			// It goes to CDebug's Debug, Write and SendMail calls and is then shown as an error.
			// The same block is repeated in every method below.
			string sLog = e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

			CDebug.Debug(sLog);
			CDebug.Write(sLog);
			CDebug.SendMail("Debug report",sLog);

			CDebug.Show(sLog,CDebug.Error);
		}
	}

	protected override void Dispose(bool bDisposing)
	{
		if(bDisposing)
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

	/// <summary>
	/// Builds the page on first access; later calls return the same object.
	/// </summary>
	public static CPageRegions Instance
	{
		get
		{
			try
			{
				if(m_pInstance == null) m_pInstance = new CPageRegions();
			}
			catch(Exception e)
			{
				string sLog = e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

				CDebug.Debug(sLog);
				CDebug.Write(sLog);
				CDebug.SendMail("Debug report",sLog);

				CDebug.Show(sLog,CDebug.Error);
			}

			return m_pInstance;
		}
	}

	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();

			// Add, Delete and Update on the shared toolbar are shown after the base setup.
			// OnSubmit recognises clicks on them by comparing the sender with these same controls.
			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
		}
		catch(Exception e)
		{
			string sLog = e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

			CDebug.Debug(sLog);
			CDebug.Write(sLog);
			CDebug.SendMail("Debug report",sLog);

			CDebug.Show(sLog,CDebug.Error);
		}
	}

	public override void InitializePage()
	{
		try
		{
			// Refilled from the server on every call, so an add, update or delete shows by calling
			// this again.
			m_pDataGrid.Rows.Clear();

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetRegions"));
			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession,pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
			// Send has already reported a failed request; the grid stays empty.
			if(pResponse == null) return;

			// Rows are collected first and added in one AddRange, so a region that cannot be read
			// leaves the grid empty rather than half filled. Elements other than Region are
			// skipped.
			System.Collections.Generic.List<DataGridViewRow> aRows = new System.Collections.Generic.List<DataGridViewRow>();
			// Walks the Packet children with NextSibling. Because of the as cast, the loop ends at
			// the first child that is not an XmlElement.
			for(System.Xml.XmlElement pRegion = pResponse["Packet"].FirstChild as System.Xml.XmlElement; pRegion != null; pRegion = pRegion.NextSibling as System.Xml.XmlElement)
			{
				if(pRegion.Name != "Region") continue;

				DataGridViewRow pRow = new DataGridViewRow();
				// A missing iRegion or sTitle attribute makes Attributes[...] return null, so
				// reading Value throws. GetAttribute instead returns an empty string for a missing
				// sCurrency. The key cell holds a boxed int.
				pRow.CreateCells(m_pDataGrid,
					CXml.XmlToObj(typeof(int),pRegion.Attributes["iRegion"].Value),
					CXml.XmlToObj(typeof(string),pRegion.Attributes["sTitle"].Value) as string,
					CXml.XmlToObj(typeof(string),pRegion.GetAttribute("sCurrency")) as string);
				aRows.Add(pRow);
			}
			m_pDataGrid.Rows.AddRange(aRows.ToArray());
			// Regions are listed by title, whatever order the server returned them in.
			m_pDataGrid.Sort(m_pDataGrid.Columns["sTitle"],System.ComponentModel.ListSortDirection.Ascending);
		}
		catch(Exception e)
		{
			string sLog = e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

			CDebug.Debug(sLog);
			CDebug.Write(sLog);
			CDebug.SendMail("Debug report",sLog);

			CDebug.Show(sLog,CDebug.Error);
		}
	}

	/// <summary>
	/// Puts the current cell on the row of region iRegion; with no such row the selection stays
	/// where the reload put it.
	/// </summary>
	public void SelectRegion(object iRegion)
	{
		try
		{
			// A null key selects nothing, for example after an add whose reply carried no key.
			if(iRegion == null) return;

			for(int i = 0; i < m_pDataGrid.Rows.Count; i++)
			{
				// Equals on the boxed key compares both type and value. A boxed int 7 matches a
				// cell holding a boxed int 7, but a boxed long 7 would not match it.
				if(iRegion.Equals(m_pDataGrid.Rows[i].Cells["iRegion"].Value))
				{
					// The current cell goes to the title column because the iRegion column is
					// hidden, and WinForms does not accept an invisible cell as the current cell.
					m_pDataGrid.CurrentCell = m_pDataGrid["sTitle",i];
					break;
				}
			}
		}
		catch(Exception e)
		{
			string sLog = e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

			CDebug.Debug(sLog);
			CDebug.Write(sLog);
			CDebug.SendMail("Debug report",sLog);

			CDebug.Show(sLog,CDebug.Error);
		}
	}

	public void Add()
	{
		try
		{
			// A null key opens the shared dialog in add mode; on OK it holds the key the server
			// gave the new region.
			CWndAddRegion.Instance.m_iRegion = null;
			// Cancel leaves the grid as it is; only OK reloads it.
			if(CWndAddRegion.Instance.ShowDialog() == DialogResult.OK)
			{
				// The reload comes first, so the search runs over the refreshed, sorted rows.
				InitializePage();
				SelectRegion(CWndAddRegion.Instance.m_iRegion);
			}
		}
		catch(Exception e)
		{
			string sLog = e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

			CDebug.Debug(sLog);
			CDebug.Write(sLog);
			CDebug.SendMail("Debug report",sLog);

			CDebug.Show(sLog,CDebug.Error);
		}
	}

	public void Update()
	{
		try
		{
			// With no current row, for example in an empty grid, the user gets an error message
			// and no dialog opens.
			if(m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageRegions"+"_"+"REGIONNOTSELECTED","Regija ni izbrana."),CDebug.Error);
				return;
			}
			// The key is read before the dialog opens because InitializePage rebuilds every row.
			// SelectRegion then uses the key to find the same region in the new list.
			ValueType iRegion = m_pDataGrid.CurrentRow.Cells["iRegion"].Value as ValueType;

			// A set key opens the dialog in edit mode for that region.
			CWndAddRegion.Instance.m_iRegion = iRegion;
			if(CWndAddRegion.Instance.ShowDialog() == DialogResult.OK)
			{
				InitializePage();
				SelectRegion(iRegion);
			}
		}
		catch(Exception e)
		{
			string sLog = e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

			CDebug.Debug(sLog);
			CDebug.Write(sLog);
			CDebug.SendMail("Debug report",sLog);

			CDebug.Show(sLog,CDebug.Error);
		}
	}

	public void Delete()
	{
		try
		{
			if(m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageRegions"+"_"+"REGIONNOTSELECTED","Regija ni izbrana."),CDebug.Error);
				return;
			}
			ValueType iRegion = m_pDataGrid.CurrentRow.Cells["iRegion"].Value as ValueType;

			// Answering no, or closing the question, leaves the region in place.
			if(CDebug.Question(CTranslator.Translate("PageRegions"+"_"+"DELETEQUESTION","Ali ste prepričani, da želite izbrisati regijo?"),CDebug.Warning,false) == false) return;

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("DeleteRegion"));
			// The key is written with CXml.ObjToXml, the same conversion the dialog uses for its
			// own requests.
			pRequest["Packet"]["DeleteRegion"].SetAttribute("iRegion",CXml.ObjToXml(iRegion));
			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession,pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
			// Send has already reported a failed request, and the list stays as it was.
			if(pResponse == null) return;

			// After the reload the current cell goes to the row now standing where the deleted one
			// was.
			int iIndex = m_pDataGrid.CurrentRow.Index;
			InitializePage();
			if(m_pDataGrid.Rows.Count > 0)
			{
				// Example: with five rows and the last one (index 4) deleted, the reload leaves
				// four rows and Math.Min(4, 3) picks index 3, the new last row. Deleting index 2
				// selects the row that followed the deleted one in title order. With no rows left,
				// the Count check skips the selection.
				m_pDataGrid.CurrentCell = m_pDataGrid["sTitle",Math.Min(iIndex,m_pDataGrid.Rows.Count-1)];
			}
		}
		catch(Exception e)
		{
			string sLog = e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

			CDebug.Debug(sLog);
			CDebug.Write(sLog);
			CDebug.SendMail("Debug report",sLog);

			CDebug.Show(sLog,CDebug.Error);
		}
	}

	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			// If an earlier handler set e.Handled, this one does nothing. The page also has to be
			// attached to a parent and be that parent's selected page.
			if(e.Handled || m_pParent == null || m_pParent.SelectedPage != this) return;

			switch(e.KeyCode)
			{
			// Only F1 and F2 are handled here. Delete has no key and is reached only from the
			// toolbar.
			case Keys.F1:
				Add();
				e.Handled = true;
			break;
			case Keys.F2:
				Update();
				e.Handled = true;
			break;
			}
		}
		catch(Exception e1)
		{
			string sLog = e1.Message+"("+e1.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

			CDebug.Debug(sLog);
			CDebug.Write(sLog);
			CDebug.SendMail("Debug report",sLog);

			CDebug.Show(sLog,CDebug.Error);
		}
	}

	public override void OnSubmit(object sender, EventArgs e)
	{
		try
		{
			// Clicks on the shared toolbar are ignored unless this page is its parent's selected
			// page.
			if(m_pParent == null || m_pParent.SelectedPage != this) return;

			if(sender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
			{
				Add();
			}
			if(sender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
			{
				Delete();
			}
			if(sender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
			{
				Update();
			}

			// The base handler runs afterwards, whichever button was pressed.
			base.OnSubmit(sender,e);
		}
		catch(Exception e1)
		{
			string sLog = e1.Message+"("+e1.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

			CDebug.Debug(sLog);
			CDebug.Write(sLog);
			CDebug.SendMail("Debug report",sLog);

			CDebug.Show(sLog,CDebug.Error);
		}
	}

	public void OnDoubleClick(object sender, EventArgs e)
	{
		try
		{
			// A double-click opens the same edit dialog as F2 for the current row.
			if(sender == m_pDataGrid)
			{
				Update();
			}
		}
		catch(Exception e1)
		{
			string sLog = e1.Message+"("+e1.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;

			CDebug.Debug(sLog);
			CDebug.Write(sLog);
			CDebug.SendMail("Debug report",sLog);

			CDebug.Show(sLog,CDebug.Error);
		}
	}
}
