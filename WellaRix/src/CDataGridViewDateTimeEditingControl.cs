/*
 * DateTimePicker in short date format that serves as the grid's editing control for
 * CDataGridViewDateTimeCell. Through the IDataGridViewEditingControl members, the grid hands it
 * its DataGridView and row index and moves the value in and out as a short date string. Each
 * picker change sets m_bValueChanged and marks the current cell dirty so the grid will commit it.
 * Navigation keys are kept inside the picker.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

internal class CDataGridViewDateTimeEditingControl: DateTimePicker, IDataGridViewEditingControl
{
	/// <summary>
	/// Backing fields of the interface properties below; they are public, so they can also be set
	/// directly.
	/// </summary>
	public DataGridView m_pDataGridView;
	public bool m_bValueChanged;
	public Int32 m_iRowIndex;

	public CDataGridViewDateTimeEditingControl()
	{
		try
		{
			this.Format = DateTimePickerFormat.Short;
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

	public virtual object EditingControlFormattedValue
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
			// Uses the current culture, and the setter parses with it too. A Value that has a time
			// of day yields only the date text, so parsing it back gives midnight of that day.
			return Value.ToShortDateString();
		}
		set
		{
			try
			{
				// For non-string input, value as String is null and Parse throws; it also throws
				// on unparsable text. Either way the catch logs it and Value keeps its old date.
				DateTime pDateTime = DateTime.Parse(value as String);
				Value = pDateTime;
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

	public virtual Int32 EditingControlRowIndex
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
			return m_iRowIndex;
		}
		set
		{
			try
			{
				m_iRowIndex = value;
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

	public virtual Boolean RepositionEditingControlOnValueChange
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
			// The picker keeps its size and place when its value changes.
			return false;
		}
	}

	public virtual DataGridView EditingControlDataGridView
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
			return m_pDataGridView;
		}
		set
		{
			try
			{
				m_pDataGridView = value;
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

	public virtual Boolean EditingControlValueChanged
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
			return m_bValueChanged;
		}
		set
		{
			try
			{
				m_bValueChanged = value;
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

	public virtual Cursor EditingPanelCursor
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
			// The picker's own cursor is shown over the editing panel.
			return Cursor;
		}
	}

	public virtual object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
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
		// Returns the same short date string for every context; the context is not used.
		return EditingControlFormattedValue;
	}

	public virtual void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
	{
		try
		{
			// Only font, calendar text color and month background are taken from the cell style.
			this.Font = dataGridViewCellStyle.Font;
			Color pForeColor;
			CalendarForeColor = pForeColor = dataGridViewCellStyle.ForeColor;
			Color pBackColor;
			CalendarMonthBackground = pBackColor = dataGridViewCellStyle.BackColor;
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
		
	public virtual Boolean EditingControlWantsInputKey(Keys key, Boolean dataGridViewWantsInputKey)
	{
		try
		{
			// Masking with KeyCode drops Shift, Ctrl and Alt, so Shift+Left also matches. These
			// keys go to the picker instead of moving the grid's current cell. Every other key
			// returns false and is left to the grid, whatever dataGridViewWantsInputKey says.
			switch (key & Keys.KeyCode)
			{
				case Keys.Left:
				case Keys.Up:
				case Keys.Down:
				case Keys.Right:
				case Keys.Home:
				case Keys.End:
				case Keys.PageDown:
				case Keys.PageUp:
					return true;
			}
		}
		catch (Exception exc)
		{
			String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		return false;
	}
		
	/// <summary>
	/// Nothing to prepare; selectAll is ignored.
	/// </summary>
	public virtual void PrepareEditingControlForEdit(Boolean selectAll)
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
	}

	protected override void OnValueChanged(EventArgs eventargs)
	{
		try
		{
			// The flag is set before the grid is notified, so EditingControlValueChanged already
			// reads true during NotifyCurrentCellDirty.
			m_bValueChanged = true;
			// Marks the current cell as changed so the grid takes the picker's value when editing
			// ends.
			EditingControlDataGridView.NotifyCurrentCellDirty(true);
			base.OnValueChanged(eventargs);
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
