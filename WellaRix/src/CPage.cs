/*
 * A tab page base class whose hooks (page setup, button setup, submit and disposal) each run
 * inside a try block. On any exception, each hook builds one message and hands it to four CDebug
 * calls. Dispose(true) runs the disposal handler first, then disposes the base in a finally.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;


internal class CPage : CTabPage
{
	/// <summary>
	/// Left unassigned in this class, so it is null until set elsewhere.
	/// </summary>
	public CPanel m_pShortcutsContainer;

	public CPage() : base()
	{
		String szDebugMsg;

		try
		{
		}
		catch(Exception e)
		{
			// Combines the exception's own trace with Environment.StackTrace, captured inside this
			// catch, so the report also shows the call path into the handler.
			szDebugMsg = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(szDebugMsg);
			CDebug.Write(szDebugMsg);
			CDebug.SendMail("Debug report", szDebugMsg);
			CDebug.Show(szDebugMsg, CDebug.Error);
		}
	}

	private void CPage_Disposed(object pSender, EventArgs e)
	{
		String szDebugMsg;	

		try
		{		
		}
		catch(Exception pEx)
		{
			szDebugMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(szDebugMsg);
			CDebug.Write(szDebugMsg);
			CDebug.SendMail("Debug report", szDebugMsg);
			CDebug.Show(szDebugMsg, CDebug.Error);
		}
	}

	public virtual void InitializePage()
	{
		String szDebugMsg;

		try
		{
		}
		catch(Exception e)
		{
			szDebugMsg = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(szDebugMsg);					
			CDebug.Write(szDebugMsg);
			CDebug.SendMail("Debug report", szDebugMsg);
			CDebug.Show(szDebugMsg, CDebug.Error);
		}
	}


	public virtual void InitializeButtons()
	{
		String szDebugMsg;

		try
		{
			// Acts on the shared CWndManager.Instance rather than on this page.
			CWndManager.Instance.HideButtons();
		}
		catch(Exception e)
		{
			szDebugMsg = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(szDebugMsg);
			CDebug.Write(szDebugMsg);
			CDebug.SendMail("Debug report", szDebugMsg);
			CDebug.Show(szDebugMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// The signature matches EventHandler, so this can be attached directly to a control's event.
	/// </summary>
	public virtual void OnSubmit(Object pSender, System.EventArgs e)
	{
		String szDebugMsg;	

		try
		{		
		}
		catch(Exception pEx)
		{
			szDebugMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(szDebugMsg);
			CDebug.Write(szDebugMsg);
			CDebug.SendMail("Debug report", szDebugMsg);
			CDebug.Show(szDebugMsg, CDebug.Error);
		}
	}

	protected override void Dispose(bool disposing)
	{		
		if(disposing)
		{
			try
			{
				CPage_Disposed(this, null);
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			// Finalizer path: the disposal handler is skipped here.
			base.Dispose(false);
		}
	}
}
