/*
 * Draws a check-box cell whose box can be blanked out. When the hide flag is set, Paint fills the
 * cell with its background or selection color and draws only the border; otherwise the stock check
 * box is painted. Changing the flag invalidates the owning grid so the next paint uses it. Errors
 * in the setter and in Paint are caught and reported through CDebug instead of propagating.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

class CDataGridViewCheckBoxCell : DataGridViewCheckBoxCell
{
  /// <summary>
  /// Backing value for m_bHideCheckbox; false by default, so a new cell shows its check box.
  /// </summary>
  private bool p_bHideCheckbox;

  public bool m_bHideCheckbox
  {
    set
    {
      try
      {
        // Skipping an unchanged value avoids repainting the whole grid for nothing.
        if (p_bHideCheckbox != value)
        {
          p_bHideCheckbox = value;
          // A cell not yet added to a grid, such as a column's template, has no DataGridView, so
          // only the flag is stored.
          if (this.DataGridView != null)
          {
            this.DataGridView.Invalidate();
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
    }
    get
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
      
      bool bHide = p_bHideCheckbox;
      return bHide;
    }
  }

	protected override void Paint(Graphics pGraphics, Rectangle pClipBounds, Rectangle pCellBounds, Int32 iRowIndex, DataGridViewElementStates pElementState, object pValue, object pFormattedValue, string pErrorText, DataGridViewCellStyle pCellStyle, DataGridViewAdvancedBorderStyle pAdvancedBorderStyle, DataGridViewPaintParts pPaintParts)
	{
		try
		{
      if (m_bHideCheckbox)
      {
        Color c = new Color();

        // The row counts as selected when it is the grid's current row. Each color chain falls
        // back from the cell style to the row style to the grid's row default, then to white.
        // Example: row 3 is current and none of the three SelectionBackColor values is set, so the
        // cell is filled with white.
        if (this.DataGridView.CurrentRow != null && this.DataGridView.CurrentRow.Index == iRowIndex)
        {
          c = this.Style.SelectionBackColor;   
          if (c.IsEmpty)
          {
            c = this.DataGridView.CurrentRow.DefaultCellStyle.SelectionBackColor;
          }
          if (c.IsEmpty)
          {
            c = this.DataGridView.RowsDefaultCellStyle.SelectionBackColor;
          }
        }
        else
        {
          c = this.Style.BackColor;   
          if (c.IsEmpty)
          {
            c = this.DataGridView.Rows[iRowIndex].DefaultCellStyle.BackColor;
          }
          if (c.IsEmpty)
          {
            c = this.DataGridView.RowsDefaultCellStyle.BackColor;
          }
        }
        if (c.IsEmpty)
        {
          c = Color.White;
        }
        
        Rectangle rc = new Rectangle(pCellBounds.Left, pCellBounds.Top, pCellBounds.Width, pCellBounds.Height);
        pGraphics.FillRectangle(new SolidBrush(c), rc);
        // The border is drawn after the fill so the fill does not cover it.
        this.PaintBorder(pGraphics, pClipBounds, pCellBounds, pCellStyle, pAdvancedBorderStyle);
      }
      else
      {
        base.Paint(pGraphics, pClipBounds, pCellBounds, iRowIndex, pElementState, pValue, pFormattedValue, pErrorText, pCellStyle, pAdvancedBorderStyle, pPaintParts);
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
	}
}
