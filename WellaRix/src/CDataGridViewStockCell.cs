/*
 * Draws a grid cell as two side-by-side panels, with no button face: the left panel shows the
 * m_iStock number, coloured by its sign, and the right panel shows m_iValue. Both values are set
 * on the fields by other code before painting, and Paint reads only those fields, not the cell's
 * value or style arguments.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

internal class CDataGridViewStockCell : DataGridViewButtonCell {

	#region Data Fields

	/// <summary>
	/// Sign picks the left panel colour: positive is light green, negative is red, zero is white.
	/// </summary>
	public decimal m_iStock;
	/// <summary>
	/// Boxed value passed to CCommon.PRICE_ROUNDPSTR with "N2". Null until assigned.
	/// </summary>
	public System.ValueType m_iValue;

	#endregion

	#region Constructors

	public CDataGridViewStockCell() : base() {

		// The flag turns true only after the fields are set, so the finally block disposes the
		// base cell only when an exception escaped the assignments.
		Boolean disposed = false;

		try {

			m_iStock = 0;
			m_iValue = null;

			disposed = true;

		} finally {

			if (!disposed) {

				base.Dispose(true);
			}
		}
	}

	#endregion

	#region Methods

	protected override void Paint(
		System.Drawing.Graphics pGraphics,
		System.Drawing.Rectangle clipBounds,
		System.Drawing.Rectangle pCellBounds,
		Int32 rowIndex,
		DataGridViewElementStates elementState,
		Object value,
		Object formattedValue,
		String errorText,
		DataGridViewCellStyle cellStyle,
		DataGridViewAdvancedBorderStyle advancedBorderStyle,
		DataGridViewPaintParts paintParts
	) {

		Rectangle pBounds = new System.Drawing.Rectangle(
			pCellBounds.Left,
			pCellBounds.Top,
			pCellBounds.Width,
			pCellBounds.Height
		);

		// Fills the whole cell with white first, so no default button face shows under the two
		// panels.
		pGraphics.FillRectangle(
			new SolidBrush(
				System.Drawing.Color.White
			),
			pBounds
		);

		// The stock panel takes the rounded-down half and the value panel takes the rest. For
		// example, a width of 101 gives 50 for stock and 51 for value.
		Int32 iRightWidth = pCellBounds.Width / 2;
		Int32 iLeftWidth = pCellBounds.Width - iRightWidth;

		StringFormat pStringFormat = new StringFormat();
		pStringFormat.Alignment = StringAlignment.Far;
		pStringFormat.LineAlignment = StringAlignment.Center;
		// Both texts are right-aligned and vertically centred, and NoClip lets long text draw past
		// its panel instead of being cut.
		pStringFormat.FormatFlags = StringFormatFlags.NoClip;

		Color pStockColor = new Color();

		if (m_iStock > 0) {

			pStockColor = System.Drawing.Color.LightGreen;

		} else if (m_iStock < 0) {

			pStockColor = System.Drawing.Color.Red;

		} else {

			pStockColor = System.Drawing.Color.White;
		}

		Font pFontStock = new Font("Arial", 12, FontStyle.Bold, GraphicsUnit.Pixel);

		Rectangle pStockBounds = new Rectangle(
			pCellBounds.Left,
			pCellBounds.Top,
			iRightWidth,
			pCellBounds.Height
		);

		pGraphics.FillRectangle(
			new SolidBrush(pStockColor),
			pStockBounds
		);

		RectangleF pStockLayout;
		pStockLayout = pStockBounds;

		Color pStockFontColor = Color.Black;

		pGraphics.DrawString(
			CCommon.PRICE_ROUNDSTR(m_iStock, "0.####"),
			pFontStock,
			new SolidBrush(pStockFontColor),
			pStockLayout,
			pStringFormat
		);

		Font pFontValue = new Font("Arial", 12, FontStyle.Regular, GraphicsUnit.Pixel);

		Rectangle pValueBounds = new Rectangle(
			pCellBounds.Left + iRightWidth,
			pCellBounds.Top,
			iLeftWidth,
			pCellBounds.Height
		);

		pGraphics.FillRectangle(
			new SolidBrush(System.Drawing.ColorTranslator.FromHtml("#ADD0FF")),
			pValueBounds
		);

		RectangleF pValueLayout = pValueBounds;

		Color pValueFontColor = Color.Black;

		pGraphics.DrawString(
			CCommon.PRICE_ROUNDPSTR(m_iValue, "N2"),
			pFontValue,
			new SolidBrush(pValueFontColor),
			pValueLayout,
			pStringFormat
		);
	}

	#endregion
}
