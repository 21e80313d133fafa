/*
 * A label that fills its parent and shows ampersands literally rather than as access keys. m_pData
 * is a slot for caller data. Construction errors are reported through CDebug.
 */
using System;
using System.Windows.Forms;

using System.Runtime.CompilerServices;

internal class CLabel : Label
{
	public object m_pData;

	public CLabel()
	{
		bool bDispose = false;

		try
		{
			this.Dock = DockStyle.Fill;
			this.UseMnemonic = false;

			bDispose = true;
		}
		catch(Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);

			bDispose = true;
		}
		finally
		{
			if(!bDispose)
			{
				this.Dispose(true);
			}
		}
	}
}
