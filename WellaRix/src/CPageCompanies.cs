/*
 * Shows the companies stored on the server in a read-only grid. The user can add and edit them
 * through the CWndAddCompany dialog, delete them with a DeleteCompany request, or open
 * CWndEndOfStudy for one company. Input arrives by four routes: F1, F2 and F3 through the manager
 * window's shared KeyDown, the Add, Delete and Update toolbar buttons and the context menu through
 * OnSubmit, and a double-click on the grid. Each route runs Add, Update, Delete or UpdateLogos,
 * and each successful change rebuilds the grid through InitializePage. The page and CWndEndOfStudy
 * are single shared objects, so any dialog field the page relies on is set before every
 * ShowDialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Data.SqlClient;
using System.Collections;

internal partial class CPageCompanies : CPage
{
	/// <summary>
	/// The single page object; the first constructor run sets it and Instance hands it out.
	/// </summary>
	public static CPageCompanies m_pInstance;
	
	public CPanel m_pLayout;
	public CDataGridView m_pDataGrid;
	public ContextMenuStrip m_pMenu;
	
	/// <summary>
	/// Builds the layout, context menu, grid columns and shortcut bar once. Exceptions are caught
	/// and reported here, so a failure part way leaves the page with only the parts built before
	/// it.
	/// </summary>
	public CPageCompanies()
	{
		try
		{
			// A second object created with new returns here with no controls; the built page is
			// reached through Instance.
			if (m_pInstance != null)
			{
				return;
			}
			
			m_pInstance = this;
			
			BackColor = Color.White;
			Text = CTranslator.Translate("PageCompanies" + "_" + "4D3481A6", "Podjetja");
			// Every page shares the manager window's KeyDown, so OnKeyDown has to check that this
			// page is the one selected before acting.
			CWndManager.Instance.KeyDown += OnKeyDown;
			
			m_pLayout = new CPanel();
			m_pLayout.Initialize("<table><tr height=\"*\"><td width=\"*\" id=\"pDataGrid\"></td></tr></table>");
			Controls.Add(m_pLayout);
			
			m_pMenu = new ContextMenuStrip();
			
			CToolStripMenuItem pEndOfStudy = new CToolStripMenuItem();
			pEndOfStudy.Name = "EndOfStudy";
			pEndOfStudy.Text = CTranslator.Translate("PageCompanies" + "_" + "4D4BF0D4", "Konec učenja");
			// OnSubmit recognises this item by comparing the sender with
			// m_pMenu.Items["EndOfStudy"], so the Name set above must stay in step with that
			// lookup.
			pEndOfStudy.Submit += OnSubmit;
			m_pMenu.Items.Add(pEndOfStudy);
			
			m_pDataGrid = new CDataGridView();
			// Cells are never edited in place; every change goes through a dialog or a server
			// request and then a full reload.
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows =	false;
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.ContextMenuStrip = m_pMenu;
			m_pDataGrid.DoubleClick += OnDoubleClick;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			
			// The hidden iCompany column carries each row's key; InitializePage, SelectCompany,
			// Update, Delete and OnSubmit all read it by this name.
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iCompany", "iCompany", typeof(int), null)
			{
				Visible = false
			});
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PageCompanies" + "_" + "COMPANY", "Podjetje"), typeof(string), null)
			{
				Width = 200
			});
			// m_pTranslates pairs the status codes 0, 1, 2 and 4 with labels; the labels for 2 and
			// 4 are fixed texts that do not pass through CTranslator.
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iStatus", CTranslator.Translate("PageCompanies" + "_" + "4BBF23EA", "Status"), typeof(int), null)
			{
				Width = 120,
				m_pTranslates = new Hashtable()
				{
					{ 0, CTranslator.Translate("PageCompanies" + "_" + "4B1F7B3F", "Ni DDV zavezanec") },
					{ 1, CTranslator.Translate("PageCompanies" + "_" + "4B1F7B84", "DDV zavezanec") },
					{ 2, "Pavšalist" },
					{ 4, "Mali DDV zavezanec" }
				}
			});
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sId", CTranslator.Translate("PageCompanies" + "_" + "5673E123", "Davčna št."), typeof(string), null)
			{
				Width = 120
			});
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sAddress", CTranslator.Translate("PageCompanies" + "_" + "5673E11E", "Naslov"), typeof(string), null)
			{
				Width = 180
			});
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sPost", CTranslator.Translate("PageCompanies" + "_" + "5673E119", "Poštna št."), typeof(string), null)
			{
				Width = 80
			});
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sCity", CTranslator.Translate("PageCompanies" + "_" + "5673E116", "Kraj"), typeof(string), null)
			{
				Width = 160
			});
			
			CPanel pShortcuts = new CPanel();
			pShortcuts.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
			// The shortcut bar is kept in m_pShortcutsContainer rather than added to this page's
			// Controls.
			m_pShortcutsContainer = pShortcuts;
			
			FlowLayoutPanel pButtonFlow = new FlowLayoutPanel();
			pButtonFlow.Dock = DockStyle.Fill;
			pShortcuts["pShortcuts"].Controls.Add(pButtonFlow);
			
			// Only F1 and F2 get buttons; F3 is handled in OnKeyDown without one.
			CWndManager.Instance.AddShortcutButton(pButtonFlow, Keys.F1, CTranslator.Translate("PageCompanies" + "_" + "ADDLOWER", "dodaj"));
			CWndManager.Instance.AddShortcutButton(pButtonFlow, Keys.F2, CTranslator.Translate("PageCompanies" + "_" + "UPDATELOWER", "popravi"));
		}
		catch (Exception x)
		{
			// Every catch in this class builds the same report from the message, the exception's
			// stack trace and the current stack. It passes that report to CDebug's Debug, Write,
			// SendMail and Show, then lets the page carry on.
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Creates the page on first use; later reads return the same object.
	/// </summary>
	public static CPageCompanies Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
				{
					m_pInstance = new CPageCompanies();
				}
				return m_pInstance;
			}
			catch (Exception x)
			{
				string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sData);
				CDebug.Write(sData);
				CDebug.SendMail("Debug report", sData);
				CDebug.Show(sData, CDebug.Error);
				// If an exception escapes, whatever m_pInstance holds is returned, which may be
				// null.
				return m_pInstance;
			}
		}
	}
	
	/// <summary>
	/// Shows the three toolbar buttons this page answers in OnSubmit; their control names Add,
	/// Delete and Update must match the lookups there.
	/// </summary>
	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();
			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
		}
		catch (Exception x)
		{
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	public void Add()
	{
		try
		{
			// The dialog is reached through a shared Instance, so the key left from an earlier
			// edit is cleared here; Update sets the current row's key instead.
			CWndAddCompany.Instance.m_iCompany = null;
			if (CWndAddCompany.Instance.ShowDialog() == DialogResult.OK)
			{
				// After OK the grid is reloaded and CWndManager rebuilds its menu; any other
				// dialog result changes nothing.
				InitializePage();
				CWndManager.Instance.InitializeMenu(true);
			}
		}
		catch (Exception x)
		{
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Needs a current row, then only reloads the grid; no logo data is read or sent here.
	/// </summary>
	public void UpdateLogos()
	{
		try
		{
			if (m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageCompanies" + "_" + "COMPANYNOTSELECTED", "Podjetje ni izbrano."), CDebug.Error);
				return;
			}
			
			InitializePage();
		}
		catch (Exception x)
		{
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Fills the grid with every company the server stores (GetCompanies), sorted by title. The
	/// company that was current before the reload stays current when it is still listed.
	/// </summary>
	public override void InitializePage()
	{
		try
		{
			// Read before Rows.Clear, which leaves the grid with no current row.
			object pCurrent = null;
			if (m_pDataGrid.CurrentRow != null)
			{
				pCurrent = m_pDataGrid.CurrentRow.Cells["iCompany"].Value;
			}
			
			m_pDataGrid.Rows.Clear();
			CCommunicationDocument pDocumentToSend = new CCommunicationDocument();
			// The request carries a single GetCompanies element; the reply is read as Company
			// children of Packet.
			pDocumentToSend["Packet"].AppendChild(pDocumentToSend.CreateElement("GetCompanies"));
			CCommunicationDocument pDocumentReceived = CManager.Send(CManager.m_pSession, pDocumentToSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// Send has already reported a failed request; the grid stays empty.
			if (pDocumentReceived == null)
			{
				return;
			}
			
			System.Collections.Generic.List<DataGridViewRow> aRows = new System.Collections.Generic.List<DataGridViewRow>();
			// Children that are not Company elements are skipped. A child that is not an
			// XmlElement at all ends the walk, because the as cast yields null.
			for (System.Xml.XmlElement pCompany = pDocumentReceived["Packet"].FirstChild as System.Xml.XmlElement; pCompany != null; pCompany = pCompany.NextSibling as System.Xml.XmlElement)
			{
				if (pCompany.Name != "Company")
				{
					continue;
				}
				
				// A missing attribute reads as null, so a company stored without status or address
				// still gets its row.
				DataGridViewRow pRow = new DataGridViewRow();
				// Values are passed in column order: iCompany, sTitle, iStatus, sId, sAddress,
				// sPost, sCity. Adding or moving a column means changing this list to match.
				pRow.CreateCells(m_pDataGrid,
					CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")),
					CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string,
					CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iStatus")),
					CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sId")) as string,
					CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sAddress")) as string,
					CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sPost")) as string,
					CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sCity")) as string);
				aRows.Add(pRow);
			}
			// All rows go in with a single AddRange call rather than one by one.
			m_pDataGrid.Rows.AddRange(aRows.ToArray());
			// After sorting, row positions no longer follow the reply, so the earlier current row
			// is found again by key, not by index. For example, company 7 at row 0 before the
			// reload may stand at row 3 after it.
			m_pDataGrid.Sort(m_pDataGrid.Columns["sTitle"], System.ComponentModel.ListSortDirection.Ascending);
			
			if (pCurrent != null)
			{
				SelectCompany(pCurrent);
			}
		}
		catch (Exception x)
		{
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Makes the row of company iCompany current; nothing changes when it is not listed.
	/// </summary>
	public void SelectCompany(object iCompany)
	{
		try
		{
			// Scans every row; if keys repeat, the first match in sorted order wins.
			for (int i = 0; i < m_pDataGrid.Rows.Count; i++)
			{
				// object.Equals on boxed values also compares their types, so a boxed long 7 does
				// not match a cell holding a boxed int 7. A null key matches nothing.
				if (iCompany != null && iCompany.Equals(m_pDataGrid.Rows[i].Cells["iCompany"].Value))
				{
					// The current cell is placed in sTitle because iCompany is hidden, and
					// WinForms does not let an invisible cell become current.
					m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", i];
					break;
				}
			}
		}
		catch (Exception x)
		{
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Edits the current company in CWndAddCompany (F2, the Update button, double-click). On OK the
	/// list and the main menu are rebuilt, as after Add.
	/// </summary>
	public new void Update()
	{
		// Update hides Control.Update through new, so only calls made through a CPageCompanies
		// reference reach this method.
		try
		{
			if (m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageCompanies" + "_" + "COMPANYNOTSELECTED", "Podjetje ni izbrano."), CDebug.Error);
				return;
			}
			
			// The key is read before the dialog and the reload, because InitializePage clears the
			// rows.
			object iCompany = m_pDataGrid.CurrentRow.Cells["iCompany"].Value;
			// The cell holds a boxed value, so as ValueType passes it on unchanged, or passes null
			// for an empty cell.
			CWndAddCompany.Instance.m_iCompany = iCompany as ValueType;
			if (CWndAddCompany.Instance.ShowDialog() == DialogResult.OK)
			{
				InitializePage();
				SelectCompany(iCompany);
				CWndManager.Instance.InitializeMenu(true);
			}
		}
		catch (Exception x)
		{
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Deletes the current company (DeleteCompany) after the user confirms it. The list and the main
	/// menu are rebuilt; a refused request leaves both as they were.
	/// </summary>
	public void Delete()
	{
		try
		{
			if (m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageCompanies" + "_" + "COMPANYNOTSELECTED", "Podjetje ni izbrano."), CDebug.Error);
				return;
			}
			
			object iCompany = m_pDataGrid.CurrentRow.Cells["iCompany"].Value;
			// Answering no returns before anything is sent.
			if (CDebug.Question(CTranslator.Translate("PageCompanies" + "_" + "DELETEQUESTION", "Ali ste prepričani, da želite izbrisati podjetje?"), CDebug.Warning, false) == false)
			{
				return;
			}
			
			CCommunicationDocument pDocumentToSend = new CCommunicationDocument();
			pDocumentToSend["Packet"].AppendChild(pDocumentToSend.CreateElement("DeleteCompany"));
			pDocumentToSend["Packet"]["DeleteCompany"].SetAttribute("iCompany", CXml.ObjToXml(iCompany));
			CCommunicationDocument pDocumentReceived = CManager.Send(CManager.m_pSession, pDocumentToSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if (pDocumentReceived == null)
			{
				return;
			}
			
			// The row that now stands where the deleted one was becomes current.
			int iIndex = m_pDataGrid.CurrentRow.Index;
			// InitializePage tries to reselect the deleted key and finds nothing, so the index
			// read above decides the new current row.
			InitializePage();
			if (m_pDataGrid.Rows.Count > 0)
			{
				// Math.Min handles deletion of the last row. With 5 rows and row 4 deleted, 4 rows
				// remain and Min(4, 3) selects row 3, the new last one. An empty grid gets no
				// current cell.
				m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", Math.Min(iIndex, m_pDataGrid.Rows.Count - 1)];
			}
			CWndManager.Instance.InitializeMenu(true);
		}
		catch (Exception x)
		{
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Handles F1, F2 and F3 arriving through the manager window's shared KeyDown.
	/// </summary>
	public void OnKeyDown(object oClient, KeyEventArgs e)
	{
		try
		{
			// Leaves the key alone if it is already handled, if the page has no parent, or if
			// another page is selected.
			if (e.Handled || (m_pParent == null || m_pParent.SelectedPage != this))
			{
				return;
			}
			
			switch (e.KeyCode)
			{
				case Keys.F1:
					Add();
					// Marking the key handled makes the e.Handled test above, and any other
					// handler that makes the same test, skip it.
					e.Handled = true;
					break;
				
				case Keys.F2:
					Update();
					e.Handled =	true;
					break;
				
				case Keys.F3:
					UpdateLogos();
					e.Handled =	true;
					break;
			}
		}
		catch (Exception x)
		{
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Dispatches Submit from the toolbar buttons and the context menu by comparing the sender by
	/// reference with each control. Every sender, matched or not, then goes on to base.OnSubmit.
	/// </summary>
	public override void OnSubmit(object oClient, EventArgs e)
	{
		try
		{
			if (m_pParent == null || m_pParent.SelectedPage != this)
			{
				return;
			}
			
			if (oClient == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
			{
				Add();
			}
			
			if (oClient == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
			{
				Delete();
			}
			
			if (oClient == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
			{
				Update();
			}
			
			// End of study: the company of the current row is chosen in the window.
			if (oClient == m_pMenu.Items["EndOfStudy"] && m_pDataGrid.CurrentRow != null)
			{
				CWndEndOfStudy.Instance.m_iCompany = m_pDataGrid.CurrentRow.Cells["iCompany"].Value as ValueType;
				// Office and cash register are cleared so that CWndEndOfStudy.OnLoad picks the
				// company node, which it does only when both are null.
				CWndEndOfStudy.Instance.m_iOffice = null;
				CWndEndOfStudy.Instance.m_iCashier = null;
				CWndEndOfStudy.Instance.ShowDialog();
			}
			
			base.OnSubmit(oClient, e);
		}
		catch (Exception x)
		{
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Opens the edit dialog only when the double-click sender is the grid itself.
	/// </summary>
	public void OnDoubleClick(object oClient, EventArgs e)
	{
		try
		{
			if (oClient == m_pDataGrid)
			{
				Update();
			}
		}
		catch (Exception x)
		{
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	/// <summary>
	/// This class frees nothing of its own here; both branches pass the flag on to the base.
	/// </summary>
	protected override void Dispose(bool bDisposing)
	{
		if (bDisposing)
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
