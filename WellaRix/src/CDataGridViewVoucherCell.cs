/*
 * Draws a grid cell as a row of equal push buttons labelled 1 to m_iButtons and maps a click
 * position to a button index. Paint stores the width of each button, and GetButtonByLocation
 * depends on that stored width, so the cell must be painted before positions can be mapped.
 */
using System;
using System.Windows.Forms;

internal class CDataGridViewVoucherCell : DataGridViewButtonCell {

	#region Data Fields

	public int m_iButtons;
	/// <summary>
	/// Set by Paint as the cell width divided by m_iButtons. Zero until the first paint.
	/// </summary>
	public int m_iButtonWidth;

	#endregion

	#region Constructors

	public CDataGridViewVoucherCell(int iButtons) : base() {

		Boolean disposed = false;

		try {

			m_iButtons = iButtons;

			disposed = true;

		} finally {

			if (!disposed) {

				base.Dispose(true);
			}
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Returns a zero-based button index from an X taken relative to the cell's left edge. With a
	/// 300 pixel cell and 3 buttons, each button is 100 wide and X=250 gives 1 (label "2"). An X in
	/// leftover pixels past the last whole button gives m_iButtons.
	/// </summary>
	public int GetButtonByLocation(System.Drawing.Point pLocation) {

		// Before the first paint the width is unknown, so every position maps to button 0.
		if (m_iButtonWidth == 0) {

			return 0;
		}

		return pLocation.X / m_iButtonWidth;
	}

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

		System.Drawing.Rectangle pBounds = new System.Drawing.Rectangle(
			pCellBounds.Left,
			pCellBounds.Top,
			pCellBounds.Width,
			pCellBounds.Height
		);

		pGraphics.FillRectangle(
			new System.Drawing.SolidBrush(
				System.Drawing.Color.White
			),
			pBounds
		);

		// Integer division: 302 pixels across 3 buttons gives 100 each, and the 2 remaining pixels
		// stay white.
		m_iButtonWidth = pCellBounds.Width / m_iButtons;

		for (Int32 i = 0; i < m_iButtons; i++) {

			System.Drawing.Rectangle pButton = new System.Drawing.Rectangle(
				pCellBounds.Left + i * m_iButtonWidth,
				pCellBounds.Top,
				m_iButtonWidth,
				pCellBounds.Height
			);

			ButtonRenderer.DrawButton(
				pGraphics,
				pButton,
				(i + 1).ToString(),
				new System.Drawing.Font("Arial", 12, System.Drawing.FontStyle.Bold),
				false,
				System.Windows.Forms.VisualStyles.PushButtonState.Normal
			);
		}
	}

	#endregion
}
