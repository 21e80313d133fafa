/*
 * Sets up a non-sortable check-box column with a bottom-centered header, whose cells are created
 * from CDataGridViewCheckBoxCell so each can hide its box.
 */
using System;
using System.Windows.Forms;

class CDataGridViewCheckBoxColumn : DataGridViewCheckBoxColumn
{
	public CDataGridViewCheckBoxColumn(string sName, string sText)
	{
		try
		{
			this.Name = sName;
			this.HeaderText = sText;
			this.SortMode = DataGridViewColumnSortMode.NotSortable;
			this.CellTemplate = new CDataGridViewCheckBoxCell();
			this.HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomCenter;
		}
		catch (Exception exc)
		{
			// The report joins the exception message, the exception's own stack trace and the
			// current call stack before passing it to CDebug.
			string sMessage = exc.Message +  "(" + exc.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
  
  private void Cleanup()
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
  
  protected override void Dispose(bool bDisposing)
  {
  	if (bDisposing)
    {
      try
      {
        this.Cleanup();
      }
      finally
      {
        // Running this in finally means the base disposal still happens when Cleanup throws.
        base.Dispose(true);
      }
    }
    else
    {
      base.Dispose(false);
    }
  }
}
