/*
 * Text box cell for DateTime values that shows the value in the short date pattern and edits it
 * with CDataGridViewDateTimeEditingControl. The grid reads EditType to get that editor, ValueType
 * to convert values to DateTime, and DefaultNewRowValue to fill the new row.
 */
using System;
using System.Windows.Forms;

internal class CDataGridViewDateTimeCell: DataGridViewTextBoxCell
{
	public CDataGridViewDateTimeCell()
	{
		try
		{
			// "d" is the standard short date format, so display follows the current culture and
			// hides the time of day.
			this.Style.Format = "d";
		}
		catch (Exception exc)
		{
			String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public override Type EditType
	{
		get
		{
			try
			{
			}
			catch (Exception exc)
			{
				String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}
			return typeof(CDataGridViewDateTimeEditingControl);
		}
    }

	public override Type ValueType
	{
		get
		{
			try
			{
			}
			catch (Exception exc)
			{
				String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}
			return typeof(DateTime);
		}
	}

	public override object DefaultNewRowValue
	{
		get
		{
			try
			{
			}
			catch (Exception exc)
			{
				String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}
			// The new row's value includes the current time of day, though the "d" format shows
			// only the date.
			return DateTime.Now;
		}
	}

	/// <summary>
	/// Adds no cleanup of its own; both branches end in base.Dispose with the same flag.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				;
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		else
		{
			base.Dispose(disposing);
		}
	}
}
