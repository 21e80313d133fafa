/*
 * Paints the cell as a normal text cell, then draws a one-pixel grey frame inside it when the cell
 * is editable, so read-only cells keep the plain look.
 */
using System.Drawing;
using System.Windows.Forms;

internal class CDataGridViewItemsDataCell : CDataGridViewTextBoxCell
{
    /*** BUILDER AND DESTRUCTOR ***/
    public CDataGridViewItemsDataCell()
        : base()
    {
    }
    /*** METHODS ***/
    protected override void Paint(Graphics pGraphics, Rectangle pClipBounds, Rectangle pCellBounds, int iRowIndex, DataGridViewElementStates pElementState, object pValue, object pFormattedValue, string pErrorText, DataGridViewCellStyle pCellStyle, DataGridViewAdvancedBorderStyle pAdvancedBorderStyle, DataGridViewPaintParts pPaintParts)
    {
        base.Paint(pGraphics, pClipBounds, pCellBounds, iRowIndex, pElementState, pValue, pFormattedValue, pErrorText, pCellStyle, pAdvancedBorderStyle, pPaintParts);

        // Read-only cells stop after the base paint and get no frame.
        if ((this.ReadOnly == true))
        {
            return;
        }

        // The frame is inset one pixel left and right and two pixels from the bottom. For example,
        // a cell at (0,0) sized 100x20 gets a frame at (1,0) sized 98x18.
        Rectangle pRectangle = new Rectangle(pCellBounds.Left + 1, pCellBounds.Top, pCellBounds.Width - 2, pCellBounds.Height - 2);
        Color pColor = ColorTranslator.FromHtml("#ABADB3");
        pGraphics.DrawRectangle(new Pen(pColor), pRectangle);
    }
}
