using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

/*************************************************************/

partial class CPageFursOffices : CPage
{
	public static CPageFursOffices m_pInstance					= null;
	
	public	CPanel					m_pLayout						= null;
	public	CDataGridView			m_pDataGrid						= null;
	public	CButton					m_pInternalNotice				= null;
	
	public	Hashtable				m_pCompanies					= new Hashtable();
	public	Hashtable				m_pComputers					= new Hashtable();
		
	/******************************/
	/**Public Part*****************/
	/******************************/	
	public CPageFursOffices()
	{
		bool fInitialized = false;
		
		try
		{
			// A second construction returns at once and is left with no layout, grid or key
			// handler; m_pInstance keeps pointing at the first page.
			if(m_pInstance != null)
			{
				fInitialized = true;
				return;
			}
			
			// The constructor registers itself, so Instance only needs to call it.
			m_pInstance = this;

			this.BackColor				= Color.White;
			this.Text					= CTranslator.Translate("PageFursOffices_564B0DD2", "FURS poslovni prostori");			
			
			// The window manager raises KeyDown for every page, so OnKeyDown has to filter on the
			// selected page.
			CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);
			
			m_pLayout					= new CPanel();
			m_pLayout.Initialize(
			"<table>" +
				"<tr height=\"*\">" +
					"<td width=\"*\" id=\"pDataGrid\"></td>" +
				"</tr>" +
				
				"<tr height=\"200px\" id=\"pNonLinkedComputersContainer\">" +
					"<td width=\"450px\" style=\"padding: 2px\">" +
						"<table>" +
							"<tr height=\"35px\">" +
								"<td width=\"*\" style=\"font-weight: bold\">" + CXml.Escape(
									CTranslator.Translate("PageFursOffices_5673E639",
									"Delovne postaje, ki niso vezane na noben FURS poslovni prostor in iz njih ne bo mogoče izdajati gotovinskih računov po 2.1.2016:")) + "</td>" +
							"</tr>" +
							
							"<tr height=\"*\" style=\"border: 1px solid black;\" bgcolor=\"#FFB2A8\">" +
								"<td width=\"*\" id=\"pNonLinkedComputers\"></td>" +
							"</tr>" +
						"</table>" +
					"</td>" +
				"</tr>" +
			"</table>");
			
			Controls.Add(m_pLayout);			
			
			m_pDataGrid					= new CDataGridView();
			// The grid is read-only, so rows change only through Update, which F2 or a
			// double-click opens.
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
						
			CDataGridViewTextBoxColumn		x4;
			(x4 = new CDataGridViewTextBoxColumn("iFursOffice", "iFursOffice", typeof(int), null)).Visible = false;			m_pDataGrid.Columns.Add(x4);
			(x4 = new CDataGridViewTextBoxColumn("pXmlFursOffice", "pXmlFursOffice", typeof(object), null)).Visible = false;	m_pDataGrid.Columns.Add(x4);
			(x4 = new CDataGridViewTextBoxColumn("sCompanyTitle"			, CTranslator.Translate("PageFursOffices_5672D3DC", "Podjetje")					, typeof(string)	, null)).Width = 220;				m_pDataGrid.Columns.Add(x4);
			(x4 = new CDataGridViewTextBoxColumn("sTitle"					, CTranslator.Translate("PageFursOffices_564B0F99", "Naziv poslovnega prostora")	, typeof(string)	, null)).Width = 280;				m_pDataGrid.Columns.Add(x4);
			(x4 = new CDataGridViewTextBoxColumn("sBusinessPremiseID"		, CTranslator.Translate("PageFursOffices_564B0F82", "Oznaka poslovnega prostora")	, typeof(string)	, null)).Width = 100;				m_pDataGrid.Columns.Add(x4);
			(x4 = new CDataGridViewTextBoxColumn("sLocked"					, CTranslator.Translate("PageFursOffices_5681C598", "Zaklenjen")					, typeof(string)	, null)).Width = 060;				m_pDataGrid.Columns.Add(x4);
			(x4 = new CDataGridViewTextBoxColumn("sAddress"					, CTranslator.Translate("PageFursOffices_564BB1DF", "Naslov")						, typeof(string)	, null)).Width = 260;				m_pDataGrid.Columns.Add(x4);			
			(x4 = new CDataGridViewTextBoxColumn("sCity"					, CTranslator.Translate("PageFursOffices_564BB1FC", "Naselje")						, typeof(string)	, null)).Width = 140;				m_pDataGrid.Columns.Add(x4);			
			///////////////////////////////////////////////////////////////////////////////////////////////////

			TextBox pTextBox = m_pLayout["pNonLinkedComputers"].TextBox;
			pTextBox.Multiline = true;
			pTextBox.ScrollBars = ScrollBars.Vertical;
			// This colour matches the bgcolor of the surrounding layout row, so the box blends
			// into it.
			pTextBox.BackColor = ColorTranslator.FromHtml("#FFB2A8");
			pTextBox.BorderStyle = BorderStyle.None;
			
			CPanel pShortcuts		= new CPanel();
			pShortcuts.Initialize(
			"<table bgcolor=\"#808080\">" +
				"<tr height=\"*\">" +
					"<td width=\"*\" id=\"pShortcuts\"></td>" +
				"</tr>" +
			"</table>");

			m_pShortcutsContainer = pShortcuts;
			
			FlowLayoutPanel pShortcuts1	= new FlowLayoutPanel();
			pShortcuts1.Dock = DockStyle.Fill;
			pShortcuts["pShortcuts"].Controls.Add(pShortcuts1);
			
			CWndManager.Instance.AddShortcutButton(pShortcuts1, Keys.F1, 				CTranslator.Translate("PageFursOffices_ADDLOWER", "dodaj"));
			CWndManager.Instance.AddShortcutButton(pShortcuts1, Keys.F2, 				CTranslator.Translate("PageFursOffices_UPDATELOWER", "popravi"));
			// A null key gives a button with no shortcut; unlike the F1 and F2 buttons, it is kept
			// in a field.
			m_pInternalNotice			= CWndManager.Instance.AddShortcutButton(pShortcuts1, null, 			CTranslator.Translate("PageFursOffices_5672E359", "interni akt"));
			
			fInitialized				= true;
		}
		catch(Exception e)
		{
			string s					= e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
			// Setting the flag here keeps the partly built page alive after a logged failure, and
			// it stays registered as m_pInstance.
			fInitialized				= true;
		}
		
		finally
		{
			// Reached only if the catch handler itself throws before setting the flag; the partly
			// built page is then disposed and the exception propagates.
			if(fInitialized == false)
				base.Dispose(true);
		}
	}

	static public CPageFursOffices Instance
	{
		get
		{
			try
			{
				if(m_pInstance == null)
				{
					m_pInstance				= new CPageFursOffices();
				}
			}
			
			catch(Exception e)
			{
				string s				= e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
			}

			// This can be null if construction failed before the constructor registered itself.
			return m_pInstance;
		}
	}
	
	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();
			
			// This runs after the base call, so these three buttons end up shown even if the base
			// hid them.
			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
		}
		catch(Exception e)
		{
			string s					= e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}		
	}
	
	/******************************/
	/**Private Part****************/
	/******************************/	
	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			// This skips keys another handler already consumed, and keys that arrive before the
			// page has a parent or while another page is shown.
			if(e.Handled || m_pParent == null || m_pParent.SelectedPage != this) return;
			
			switch(e.KeyCode)
			{
				// Marking the key handled stops later subscribers from acting on the same F1 or
				// F2.
				case Keys.F1: Add(); e.Handled = true; break;
				case Keys.F2: Update(); e.Handled = true; break;
			}
		}
		catch(Exception x)
		{
			string s = x.Message + "(" + x.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}
	}

	/******************************/
	/**Event Part******************/
	/******************************/
	public void OnSubmit(object sender, MenuEventArgs pArgs)
	{
		try
		{
		}
		catch(Exception x)
		{
			string s = x.Message + "(" + x.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}
	}
	
	public void OnDoubleClick(object sender, EventArgs e)
	{
		try
		{
			// Double-clicks on the grid are the only ones that open Update.
			if(sender == m_pDataGrid)
				Update();
		}
		catch(Exception x)
		{
			string s = x.Message + "(" + x.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}
	}	
	
	/******************************/
	/**Release Part************************************************************************************/
	/******************************/	
	private void ReleaseUnmanagedResources()
	{
		try
		{
		}
		catch(Exception e)
		{
			string s						= e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}
	}
	
	protected override void Dispose(bool fDisposing)
	{
		if(fDisposing)
		{
			try
			{
				ReleaseUnmanagedResources();
			}

			finally
			{
				// The finally block lets base disposal run even if the release step throws.
				base.Dispose(true);
			}
		}

		else
		{
			// On the finalizer path, only the base runs, and without managed cleanup.
			base.Dispose(false);
		}
	}
}

/*************************************************************/
