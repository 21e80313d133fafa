/*
 * Text box cell whose editor is CDataGridViewTextBoxEditingControl. Before the grid fills the
 * editor for an edit, InitializeEditingControl copies the trim and caps-lock settings of the
 * owning CDataGridViewTextBoxColumn onto it. ValueType and DefaultNewRowValue return the base
 * values unchanged.
 */
using System;
using System.Windows.Forms;

internal class CDataGridViewTextBoxCell : DataGridViewTextBoxCell
{
	public override void InitializeEditingControl(Int32 rowIndex, Object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
	{
		try
		{
			CDataGridViewTextBoxEditingControl pTextBox = this.DataGridView.EditingControl as CDataGridViewTextBoxEditingControl;
			// Settings are copied only when the editor has the expected type and the column is a
			// CDataGridViewTextBoxColumn. Otherwise the editor keeps whatever settings it already
			// had.
			if (pTextBox!=null && this.DataGridView != null && ColumnIndex != -1)
			{
				CDataGridViewTextBoxColumn pColumn = this.DataGridView.Columns[ColumnIndex] as CDataGridViewTextBoxColumn;
				if (pColumn != null)
				{
					pTextBox.m_bTrimBeforeCommit = pColumn.m_bTrimBeforeCommit;
					// Both casings are set explicitly because the grid can reuse one editing
					// control for cells of different columns. An Upper setting left by a caps-lock
					// column must go back to Normal for the others.
					if (pColumn.m_bCapsLock == true)
						pTextBox.CharacterCasing = CharacterCasing.Upper;
					else
						pTextBox.CharacterCasing = CharacterCasing.Normal;
				}
			}
			// The base call comes after the settings, so the initial value and cell style reach an
			// editor already set up for this column.
			base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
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
			// The grid creates or reuses this editor type, which is the type
			// InitializeEditingControl looks for in EditingControl.
			return typeof(CDataGridViewTextBoxEditingControl);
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
			return base.ValueType;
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
			return base.DefaultNewRowValue;
		}
	}
}
