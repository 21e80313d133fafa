using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Security;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Management;


//
///CWndAddFinalize
//
partial class CWndAddFinalize : CWindow
{
	private const string LogicalName = "WndAddFinalize";

	public static CWndAddFinalize	m_pInstance;

	public CDataGridView			m_pDataGrid;

	public CPanel					m_pLayout;
	public CButton					m_pInfoFinalize;
	public CButton					m_pFinalize;
	public ArrayList						m_aShortcuts;
	public CButton					m_pSelectAll;
	public CButton					m_pUnselectAll;
	public CButton					m_pSelectPreviousDays;


//  --------------------------------------------------------------------------------
///	<summary>
///	</summary>
//  --------------------------------------------------------------------------------		
	public CWndAddFinalize()
	{
		try
		{
			// A second construction returns here with no layout or grid built, so callers go
			// through Instance rather than new.
			if (m_pInstance != null)
				return;

			// The instance is recorded before any control is built, so if a later step throws, the
			// catch below keeps this partly built window as the one Instance hands out.
			m_pInstance = this;
			
			Size = new Size(770, 570);

			Text = CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "4BBF1DD9", "Zaključek blagajne");
	
			Load += new EventHandler(OnLoad);
			Shown += new EventHandler(OnShown);
			KeyDown += new KeyEventHandler(OnKeyDown);
		
			m_pLayout=new CPanel();
			m_pLayout.Initialize(
				"<table>" + 
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pDataGrid\">" +
						"</td>" +
					"</tr>" +
					"<tr height=\"30px\" id=\"pStatus\">" +
						"<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
							"<table bgcolor=\"#808080\">" +
								"<tr height=\"*\">" +
									"<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\">" +
									"</td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
				"</table>");

			Controls.Add(m_pLayout);
		
			
			CPanel pShortcuts=new CPanel();
			pShortcuts.Initialize(
				"<table bgcolor=\"#808080\">" + 
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pShortcutsLeft\">" +
						"</td>" +
						"<td width=\"200px\" id=\"pShortcutsRight\">" +
						"</td>" +
					"</tr>" +
				"</table>");
			
			m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

			m_aShortcuts = new ArrayList();   
			
			FlowLayoutPanel pShortcutsLeft=new FlowLayoutPanel();
			pShortcutsLeft.Dock=DockStyle.Fill;
			pShortcuts["pShortcutsLeft"].Controls.Add(pShortcutsLeft);
			m_pSelectAll = AddShortcutButton(pShortcutsLeft, null, CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "4E8C0BFE", "označi vse"));
			m_pSelectAll.Width = 100;
			m_pSelectAll.m_bSelectable = true;
			m_aShortcuts.Add(m_pSelectAll);
			m_pUnselectAll = AddShortcutButton(pShortcutsLeft, null, CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "4E8C0BFC", "odznači vse"));
			m_pUnselectAll.Width = 100;
			m_pUnselectAll.m_bSelectable = true;
			m_aShortcuts.Add(m_pUnselectAll);
			m_pSelectPreviousDays = AddShortcutButton(pShortcutsLeft, null, CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "4E8C0BF7", "označi samo pretekle dneve"));
			m_pSelectPreviousDays.Width = 100;
			m_pSelectPreviousDays.m_bSelectable = true;
			m_aShortcuts.Add(m_pSelectPreviousDays);

			FlowLayoutPanel pShortcutsRight=new FlowLayoutPanel();
			pShortcutsRight.Dock=DockStyle.Fill;
			// Right-to-left flow puts the first button added, m_pFinalize, at the far right and
			// m_pInfoFinalize to its left, so swapping the two Add calls swaps their places.
			pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
			pShortcuts["pShortcutsRight"].Controls.Add(pShortcutsRight);
			m_pFinalize = AddShortcutButton(pShortcutsRight, null, CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "4BBF212F", "zaključek"));
			m_pFinalize.m_bSelectable = true;
			m_aShortcuts.Add(m_pFinalize);
			m_pInfoFinalize = AddShortcutButton(pShortcutsRight, null, CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "4BBF2132", "info zaključek"));
			m_pInfoFinalize.Width = 100;
			m_pInfoFinalize.m_bSelectable = true;
			m_aShortcuts.Add(m_pInfoFinalize);

			m_pDataGrid=new CDataGridView();
			m_pDataGrid.Dock=DockStyle.Fill;
			m_pDataGrid.AllowUserToAddRows=false;
			m_pDataGrid.AllowUserToDeleteRows=false;
			m_pDataGrid.AllowUserToResizeRows=false;
			// The grid stays editable so the bFinalize tick boxes can be changed; every other
			// visible column sets ReadOnly itself, and any new column must do the same.
			m_pDataGrid.ReadOnly=false;
			
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			// The hidden iOffice and iCashier columns keep each row's office and register numbers
			// next to the titles the user sees.
			CDataGridViewTextBoxColumn colzaposlovalnico = new CDataGridViewTextBoxColumn("iOffice", "iOffice", typeof(int), null);
			colzaposlovalnico.Visible = false;
			m_pDataGrid.Columns.Add(colzaposlovalnico);

			CDataGridViewTextBoxColumn colzablagajno = new CDataGridViewTextBoxColumn("iCashier", "iCashier", typeof(int), null);
			colzablagajno.Visible = false;
			m_pDataGrid.Columns.Add(colzablagajno);
			
			CDataGridViewCheckBoxColumn colchzaposlovalnico = new CDataGridViewCheckBoxColumn("bFinalize", CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "4BBF27F8", "Zaključi"));
			colchzaposlovalnico.Width = 70;
			colchzaposlovalnico.ReadOnly = false;
			m_pDataGrid.Columns.Add(colchzaposlovalnico);

			CDataGridViewTextBoxColumn coliCompany = new CDataGridViewTextBoxColumn("sCompanyTitle", CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "COMPANY", "Podjetje"), typeof(string), null);
			coliCompany.Width = 160;
			coliCompany.ReadOnly = true;
			m_pDataGrid.Columns.Add(coliCompany);

			CDataGridViewTextBoxColumn coliOffice = new CDataGridViewTextBoxColumn("sOfficeTitle", CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "OFFICE", "Poslovalnica"), typeof(string), null);
			coliOffice.Width = 160;
			coliOffice.ReadOnly = true;
			m_pDataGrid.Columns.Add(coliOffice);

			CDataGridViewTextBoxColumn coliCashier = new CDataGridViewTextBoxColumn("sCashierTitle", CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "CASHIER", "Blagajna"), typeof(string), null);
			coliCashier.m_bFill = true;
			coliCashier.ReadOnly = true;
			m_pDataGrid.Columns.Add(coliCashier);

			CDataGridViewTextBoxColumn colID2 = new CDataGridViewTextBoxColumn("pDate", CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
			colID2.Width = 100;
			colID2.ReadOnly = true;
			m_pDataGrid.Columns.Add(colID2);

		}
		catch (Exception e)
		{
			// The report joins the exception's own stack trace with the current one, so it shows
			// both where the error rose and which caller got here. It is then logged, mailed and
			// shown, and the window carries on.
			string sError=e.Message + "(" + e.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
							
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			
			CDebug.Show(sError, CDebug.Error);
		}
	}


//  --------------------------------------------------------------------------------
///	<summary>
///	</summary>
//  --------------------------------------------------------------------------------		
	public static CWndAddFinalize Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
					m_pInstance = new CWndAddFinalize();
			}
			catch (Exception e)
			{
				string sError=e.Message + "(" + e.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
								
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				
				CDebug.Show(sError, CDebug.Error);
			}

			return m_pInstance;
		}
	}

//  --------------------------------------------------------------------------------
///	<summary>
///	</summary>
//  --------------------------------------------------------------------------------
	protected override void Dispose(bool bDisposing)
	{
		// On the finalizer path other managed objects may already be gone, so only the base
		// cleanup runs.
		if(!bDisposing)
		{
			base.Dispose(false);
			return;
		}

		try
		{
			Cleanup();			
		}
		finally
		{
			// The finally makes sure the base class releases its handles even when Cleanup throws.
			base.Dispose(bDisposing);
		}
	}
	
	//  --------------------------------------------------------------------------------
	///	<summary>
	///	</summary>
	//  --------------------------------------------------------------------------------
	private void Cleanup()
	{
		try
		{			
		}
		catch (Exception e)
		{
			string sError=e.Message + "(" + e.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
							
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			
			CDebug.Show(sError, CDebug.Error);
		}
	}

//  --------------------------------------------------------------------------------
///	<summary>
///	</summary>
//  --------------------------------------------------------------------------------
	public void OnKeyDown(object pSender, KeyEventArgs pArgs)
	{
		try
		{			
			switch(pArgs.KeyCode)
			{
				case Keys.Escape:
				{
					// Setting DialogResult on a form shown with ShowDialog closes it, so Escape
					// ends the dialog with Abort, and marking the key handled stops it going
					// further.
					DialogResult = System.Windows.Forms.DialogResult.Abort;
					pArgs.Handled=true;
					
					break;
				}
			}
		}
		catch (Exception e)
		{
			string sError=e.Message + "(" + e.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
							
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			
			CDebug.Show(sError, CDebug.Error);
		}
	}

//  --------------------------------------------------------------------------------
///	<summary>
///	</summary>
//  --------------------------------------------------------------------------------
	public void OnShown(object pSender, EventArgs pArgs)
	{
		try
		{			
			// Pumping pending messages lets the window finish painting before the grid is filled,
			// so it appears at once rather than after the load.
			Application.DoEvents();			
			InitializeDataGrid(true, true);
		}
		catch (Exception e)
		{
			string sError=e.Message + "(" + e.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
							
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			
			CDebug.Show(sError, CDebug.Error);
		}
	}
}
