/*
 * Tree node that sets its name and text on construction, reports any failure through CDebug, and
 * carries an untyped data slot.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

class CTreeNode : TreeNode,IDisposable
{
	public CTreeNode(string sName, string sText)
	{
		try
		{
			Name = sName;
			Text = sText;
		}
		catch(Exception e)
		{
			// Joins the exception's own trace with the current call stack into one report for
			// every CDebug channel below.
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	private void ReleaseResources()
	{
		try
		{
		}
		catch(Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	protected virtual void Dispose( [MarshalAs(UnmanagedType.U1)] bool disposing )
	{
		if (disposing)
			ReleaseResources();
	}

	public void Dispose()
	{
		Dispose(true);
		// Skips finalization once disposed.
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Untyped payload; no code in this class reads it.
	/// </summary>
	public object m_pData;
}
