using System;
using System.Drawing;
using System.Windows.Forms;

partial class CPageRegions : CPage
{
	public static CPageRegions m_pInstance;

	public CPanel	m_pLayout;

	public CDataGridView	m_pDataGrid;

	public CPageRegions() :
	base()
	{
		try
		{
			// Only the first instance built gets set up; any later one returns here with no
			// layout, grid or key hook, so get the page through Instance.
			if(m_pInstance != null) return;
			m_pInstance = this;

			BackColor = Color.White;

			Text = CTranslator.Translate("PageRegions"+"_"+"4E2437B1","Regije");

			// The key hook sits on the shared window manager, so it receives keys for every page;
			// OnKeyDown filters them.
			CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

			m_pLayout = new CPanel();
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
			// The grid is only for viewing; rows change through the add and update commands.
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

				// The hidden iRegion column carries each row's key without showing it.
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
			// The shortcut strip is handed over through m_pShortcutsContainer instead of being
			// added to this page's Controls.
			m_pShortcutsContainer = pShortcutsContainer;

			FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
			pShortcuts.Dock = DockStyle.Fill;
			pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);

			// These buttons match the F1 and F2 keys handled in OnKeyDown.
			CWndManager.Instance.AddShortcutButton(pShortcuts,Keys.F1,CTranslator.Translate("PageRegions"+"_"+"ADDLOWER","dodaj"));
			CWndManager.Instance.AddShortcutButton(pShortcuts,Keys.F2,CTranslator.Translate("PageRegions"+"_"+"UPDATELOWER","popravi"));
		}
		catch(Exception e)
		{
			// Errors are logged, mailed and shown but not rethrown, so the caller still receives
			// the object.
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

	public static CPageRegions Instance
	{
		get
		{
			try
			{
				// m_pInstance is set early in the constructor, so a constructor that fails after
				// that point still leaves this returning that object.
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

			// Shown after the base call, so these three stay visible whatever the base sets.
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

	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			// Skips keys another handler already took, and keys that arrive while another page is
			// selected.
			if(e.Handled || m_pParent == null || m_pParent.SelectedPage != this) return;

			switch(e.KeyCode)
			{
			case Keys.F1:
				Add();
				// Marking the key handled keeps later handlers on the shared manager from acting
				// on it again.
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
			// The toolbar buttons are shared by all pages; only the selected page acts on them.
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

			// Runs after this page's command, for every sender.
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
