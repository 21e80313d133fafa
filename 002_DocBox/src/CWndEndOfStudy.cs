using System;
using System.Drawing;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

using System.Data.SqlClient;
using System.Windows.Forms;

using System.Net.NetworkInformation;

internal partial class CWndEndOfStudy : CWindow
{
	public static CWndEndOfStudy m_pInstance;
	
	public CPanel m_pLayout;
	
	/// <summary>
	/// Typed as ValueType so each can hold either null or a boxed value.
	/// </summary>
	public ValueType m_iCompany;
	public ValueType m_iOffice;
	public ValueType m_iCashier;
	
	public CTreeView m_pCompanies;
	public CTreeView m_pDocumentTypesDelete;
	public CTreeView m_pDocumentTypesUndelete;
	
	public bool m_bEventsDisabled = false;
	
	public CWndEndOfStudy()
	{
		try
		{
			// Only the first instance is built; a later direct construction returns here with no
			// layout or handlers, so callers should go through Instance.
			if (m_pInstance != null)
			{
				return;
			}
			
			m_pInstance = this;
			Size = new Size(780, 580);
			Load += OnLoad;
			Shown += OnShown;
			KeyDown += OnKeyDown;
			Text = CTranslator.Translate("WndEndOfStudy" + "_" + "4D4BF213", "Konec učenja");
			
			m_pLayout = new CPanel();
			// The ids pCompanies, pDocumentTypesDelete, pDocumentTypesUndelete and pShortcuts must
			// match the lookups below. Layout: a 300px company column, the rest split 50/50
			// between the two document-type trees, and a 30px grey shortcut bar.
			m_pLayout.Initialize("<table cellpadding=\"0\" cellspacing=\"0\"><tr height=\"*\"><td width=\"*\" style=\"padding: 1px\"><table cellpadding=\"0\" cellspacing=\"1px\"><tr height=\"*\"><td id=\"pCompanies\" width=\"300px\"></td><td width=\"*\"><table cellspacing=\"1px\"><tr height=\"*\"><td width=\"50%\"><table><tr height=\"20px\"><td width=\"*\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndEndOfStudy" + "_" + "526C3341", "Dokumenti za izbris")) + "</td></tr><tr height=\"*\"><td width=\"*\" id=\"pDocumentTypesDelete\"></td></tr></table></td><td width=\"50%\"><table><tr height=\"20px\"><td width=\"*\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndEndOfStudy" + "_" + "526C3357", "Razveljavitev izbrisa dokumentov")) + "</td></tr><tr height=\"*\"><td width=\"*\" id=\"pDocumentTypesUndelete\"></td></tr></table></td></tr></table></td></tr></table></td></tr><tr height=\"30px\" id=\"pStatus\"><td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\"><table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td></tr></table></td></tr></table>");
			Controls.Add(m_pLayout);
			
			m_pCompanies = new CTreeView();
			m_pCompanies.CheckBoxes = true;
			m_pCompanies.m_bCheckParents = false;
			m_pCompanies.m_bCheckChilds = true;
			// Only the company tree has a check handler; checks in the two document-type trees
			// never rebuild anything.
			m_pCompanies.AfterCheck += OnAfterCheck;
			m_pLayout["pCompanies"].Controls.Add(m_pCompanies);
			
			m_pDocumentTypesDelete = new CTreeView();
			m_pDocumentTypesDelete.CheckBoxes = true;
			m_pDocumentTypesDelete.m_bCheckParents = false;
			m_pDocumentTypesDelete.m_bCheckChilds = true;
			m_pLayout["pDocumentTypesDelete"].Controls.Add(m_pDocumentTypesDelete);
			
			m_pDocumentTypesUndelete = new CTreeView();
			m_pDocumentTypesUndelete.CheckBoxes = true;
			m_pDocumentTypesUndelete.m_bCheckParents = false;
			m_pDocumentTypesUndelete.m_bCheckChilds = true;
			m_pLayout["pDocumentTypesUndelete"].Controls.Add(m_pDocumentTypesUndelete);
			
			CPanel pShortcuts = new CPanel();
			pShortcuts.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcutsLeft\"></td><td width=\"200px\" id=\"pShortcutsRight\"></td></tr></table>");
			m_pLayout["pShortcuts"].Controls.Add(pShortcuts);
			
			FlowLayoutPanel pButtonFlow1 = new FlowLayoutPanel();
			pButtonFlow1.Dock = DockStyle.Fill;
			pShortcuts["pShortcutsLeft"].Controls.Add(pButtonFlow1);
			
			FlowLayoutPanel pButtonFlow2 = new FlowLayoutPanel();
			pButtonFlow2.Dock = DockStyle.Fill;
			pButtonFlow2.FlowDirection = FlowDirection.RightToLeft;
			pShortcuts["pShortcutsRight"].Controls.Add(pButtonFlow2);
			
			AddShortcutButton(pButtonFlow1, Keys.Escape, CTranslator.Translate("WndEndOfStudy" + "_" + "CANCELLOWER", "prekliči"));
			AddShortcutButton(pButtonFlow2, Keys.F12, CTranslator.Translate("WndEndOfStudy" + "_" + "SUBMITLOWER", "potrdi"));
		}
		catch (Exception x)
		{
			// Errors are logged, mailed and shown, but never rethrown, so a failure here leaves a
			// partly built window stored in m_pInstance.
			string sData = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sData);
			CDebug.Write(sData);
			CDebug.SendMail("Debug report", sData);
			CDebug.Show(sData, CDebug.Error);
		}
	}
	
	public static CWndEndOfStudy Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
				{
					m_pInstance = new CWndEndOfStudy();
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
				return m_pInstance;
			}
		}
	}
	
	public void OnKeyDown(object oClient, KeyEventArgs e)
	{
		try
		{
			switch (e.KeyCode)
			{
				case Keys.Escape:
					// Setting DialogResult closes the window when it was opened with ShowDialog.
					DialogResult = DialogResult.Abort;
					e.Handled = true;
					break;
				
				case Keys.F12:
					// The window stays open after F12; the notice appears only when EndOfStudy
					// returns true.
					if (EndOfStudy())
					{
						CDebug.Show(CTranslator.Translate("WndEndOfStudy" + "_" + "4D4C0656", "Konec učenja je uspešno izveden."), CDebug.Notice);
					}
					e.Handled = true;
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
	
	public void OnShown(object oClient, EventArgs e)
	{
		try
		{
			// Brings the window to the foreground once it is first displayed.
			Activate();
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
	
	public void OnAfterCheck(object oClient, TreeViewEventArgs e)
	{
		try
		{
			// Set this while changing checks from code, so that each change does not rebuild both
			// document-type trees.
			if (m_bEventsDisabled)
			{
				return;
			}
			
			// Shows a progress window while the document-type trees are rebuilt from the checked
			// companies.
			CWndProgress.Show(1000);
			InitializeDocumentTypes();
			CWndProgress.Hide();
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
	
	protected override void Dispose(bool bDisposing)
	{
		// Nothing of this class's own is released; the base class is always disposed.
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
