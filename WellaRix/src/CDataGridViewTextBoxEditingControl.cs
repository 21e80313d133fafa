/*
 * When m_bTrimBeforeCommit is set, the text editor trims surrounding whitespace from the edited
 * value, so a committed string has no leading or trailing blanks.
 */
using System;
using System.Windows.Forms;

class CDataGridViewTextBoxEditingControl : DataGridViewTextBoxEditingControl
{
  public bool m_bTrimBeforeCommit;

	public CDataGridViewTextBoxEditingControl()
	{
		try
		{
		}
		catch (Exception exc)
		{
			string sMessage = exc.Message +  "(" + exc.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

  public override object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
  {
    // The value is fetched before the try, so if trimming fails the untrimmed value is still
    // returned.
    object pValue = base.GetEditingControlFormattedValue(context);
    
    try
    {
      if (m_bTrimBeforeCommit && pValue != null)
      {
        // Only values of exactly type string are trimmed; for example "  abc " becomes "abc",
        // while a null value is returned as is.
        if (pValue.GetType() == typeof(string))
        {
          pValue = (pValue as string).Trim();
        }
      }
    }
    catch (Exception exc)
    {
      string sMessage = exc.Message +  "(" + exc.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    
    return pValue;
  }
}
