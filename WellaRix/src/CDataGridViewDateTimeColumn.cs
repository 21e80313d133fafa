/*
 * Grid column whose cell template is a CDataGridViewDateTimeCell, built with a name and header
 * text. Cells are aligned top-left and the header bottom-left. Its CellTemplate setter refuses
 * templates of unrelated cell types.
 */
using System;
using System.Windows.Forms;

internal class CDataGridViewDateTimeColumn: DataGridViewColumn
{
	public CDataGridViewDateTimeColumn(String sName, String sText): base(new CDataGridViewDateTimeCell())
	{
		try
		{
			Name = sName;
			HeaderText = sText;
			DefaultCellStyle.Alignment = DataGridViewContentAlignment.TopLeft;
			HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
			// A cell holding its null value is stored to the data source as null instead of the
			// default DBNull.Value.
			DefaultCellStyle.DataSourceNullValue = null;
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

	public override DataGridViewCell CellTemplate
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
			return base.CellTemplate;
		}
		set
		{
			try
			{
				// Non-null templates pass only if a CDataGridViewDateTimeCell could be assigned to
				// the value's type, as when that type is exactly CDataGridViewDateTimeCell.
				// Otherwise the throw is caught below and logged, and the old template stays. Null
				// passes straight to base.
				if (value != null && value.GetType().IsAssignableFrom(typeof(CDataGridViewDateTimeCell)) == false)
					throw new InvalidCastException("Must be a CDataGridViewDateTimeCell");
					
				base.CellTemplate = value;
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
	}
}
