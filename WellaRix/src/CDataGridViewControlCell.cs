/*
 * Makes a grid cell that hosts a Panel laid over its display rectangle and exposes that panel as
 * Container. When the cell joins a grid, OnDataGridViewChanged adds the panel to the grid's
 * Controls. It also hooks the grid's column width, row height, scroll, column state and
 * rows-removed events. Each layout event and every Paint call goes to LocateContainer, which
 * moves, sizes, shows or hides the panel. Paint fills the cell with a back color taken from the
 * cell, row and grid styles and gives the panel the same color. A click on the panel makes the
 * cell current and raises the cell's own click.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal class CDataGridViewControlCell: DataGridViewCell
{
	public CDataGridViewControlCell()
	{
		try
		{
			// Cell values may be of any type.
			ValueType = typeof(Object);
		}
		catch (Exception exc)
		{
			// Every catch in these files builds the same report from the exception message, its
			// stack trace in parentheses and the current call stack, and hands it to the four
			// CDebug methods. The exception is not rethrown, so the member returns normally.
			String sError = exc.Message + "(" + exc.StackTrace+")" + "\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Panel placed over the cell. It keeps a back-reference to its owning cell so that clicks on
	/// the panel can be forwarded to that cell.
	/// </summary>
	private class CContainer: Panel
	{
		/// <summary>
		/// OnRowsRemoved sets this to null before the panel is disposed, after which Cell returns
		/// null.
		/// </summary>
		public CDataGridViewControlCell m_pCell;

		public CContainer(CDataGridViewControlCell pCell)
		{
			try
			{
				m_pCell = pCell;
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

		public CDataGridViewControlCell Cell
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
				return m_pCell;
			}
		}

		protected override void OnClick(EventArgs pEventArgs)
		{
			try
			{
				base.OnClick(pEventArgs);
				// The panel sits on top of the grid and receives the mouse click instead of the
				// grid. The hosted cell is therefore made the grid's current cell here by hand.
				Cell.DataGridView.CurrentCell = Cell.DataGridView[Cell.ColumnIndex, Cell.RowIndex];
				DataGridViewCellEventArgs pDataGridViewCellEventArgs = new DataGridViewCellEventArgs(Cell.ColumnIndex, Cell.RowIndex);
				// Then raises the cell's protected OnClick with its column and row, as if the grid
				// cell itself had been clicked. The nested class is allowed to call it.
				Cell.OnClick(pDataGridViewCellEventArgs);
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

	/// <summary>
	/// Grid the handlers were attached to. It is kept because DataGridView already reads null when
	/// OnDataGridViewChanged runs on removal. LocateContainer treats null here as detached.
	/// </summary>
	private DataGridView m_pDataGridView;
	private CContainer p_pContainer;

	public Panel Container
	{
		get
		{
			try
			{
				// The panel is created on first access and starts hidden, so it shows only once
				// LocateContainer has given it a position and size.
				if (p_pContainer == null)
				{
					p_pContainer = new CContainer(this);
					p_pContainer.Visible = false;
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
			return p_pContainer;
		}
	}

	void LocateContainer()
	{
		try
		{
			// A hidden column or a cell without a remembered grid hides the panel and stops,
			// leaving its old location untouched.
			if ((DataGridView.Columns[ColumnIndex].Visible == true)&&(m_pDataGridView!=null))
			{
				if (Container.Visible == false)
					Container.Visible = true;
			}
			else
			{
				if (Container.Visible == true)
					Container.Visible = false;
				return;
			}
			// With cutOverflow false the rectangle is the full cell area while the cell is
			// displayed, and Rectangle.Empty when it is scrolled out of view. A zero in any of the
			// four values, as in the empty (0,0,0,0), hides the panel.
			Rectangle pRec = this.DataGridView.GetCellDisplayRectangle(this.ColumnIndex, this.RowIndex, false);
			if ((pRec.Top == 0)||(pRec.Left == 0)||(pRec.Width == 0)||(pRec.Height == 0))
			{
				if (Container.Visible == true)
					Container.Visible = false;
				return;
			}
			Point pPnt = new Point(pRec.Left, pRec.Top);
			Container.Location = pPnt;			
			// One pixel shorter than the cell, so the cell's bottom pixel row stays uncovered. For
			// example, a cell 22 pixels high gets a 21-pixel panel at the same top-left corner.
			Size pSize = new Size(pRec.Width, pRec.Height-1);
			Container.Size = pSize;
			if (Container.Visible == false)
				Container.Visible = true;
			// Passing true also repaints the panel's child controls at the new place.
			Container.Invalidate(true);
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

	/// <summary>
	/// OnScroll, OnRowHeightChanged, OnColumnWidthChanged and OnColumnStateChanged ignore events
	/// from other grids and ignore the event details. Every such change in this grid therefore
	/// relocates this cell's panel.
	/// </summary>
	void OnScroll(Object pSender, ScrollEventArgs pEventArgs)
	{
		try
		{
			if (pSender == this.DataGridView)
				LocateContainer();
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

	void OnRowHeightChanged(Object pSender, DataGridViewRowEventArgs pEventArgs)
	{
		try
		{
			if (pSender == this.DataGridView)
				LocateContainer();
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

	void OnColumnWidthChanged(Object pSender, DataGridViewColumnEventArgs pEventArgs)
	{
		try
		{
			if (pSender == this.DataGridView)
				LocateContainer();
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
	
	void OnColumnStateChanged(Object pSender, DataGridViewColumnStateChangedEventArgs pEventArgs)
	{
		try
		{
			if (pSender == this.DataGridView)
				LocateContainer();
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

	void OnRowsRemoved(Object pSender, DataGridViewRowsRemovedEventArgs pEventArgs)
	{
		try
		{
			// The handler fires for any row removal in the grid, but acts only when this cell's
			// own RowIndex reads -1.
			if (RowIndex == -1)
			{
				if (Container.Parent != null)
					Container.Parent.Controls.Remove(Container);
				// The back-reference is cleared before disposal. With both fields null,
				// LocateContainer hides rather than shows, and a later Container access builds a
				// fresh hidden panel.
				p_pContainer.m_pCell = null;
				p_pContainer.Dispose();
				p_pContainer = null;
				m_pDataGridView = null;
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
	}

	protected override void OnDataGridViewChanged()
	{
		try
		{
			base.OnDataGridViewChanged();
			if (this.DataGridView != null)
			{
				// Reading Container creates the panel if needed. It becomes a child of the grid,
				// so its Location is in grid client coordinates, the same ones
				// GetCellDisplayRectangle returns.
				this.DataGridView.Controls.Add(Container);
				this.DataGridView.ColumnWidthChanged += new DataGridViewColumnEventHandler(OnColumnWidthChanged);
				this.DataGridView.RowHeightChanged += new DataGridViewRowEventHandler(OnRowHeightChanged);
				this.DataGridView.Scroll += new ScrollEventHandler(OnScroll);
				this.DataGridView.ColumnStateChanged += new DataGridViewColumnStateChangedEventHandler(OnColumnStateChanged);
				this.DataGridView.RowsRemoved += new DataGridViewRowsRemovedEventHandler(OnRowsRemoved);
				// Stored last so the else branch can detach from this same grid.
				m_pDataGridView = this.DataGridView;
			}
			else
			{
				// Removing with a freshly built delegate works because delegates compare equal by
				// target and method.
				m_pDataGridView.ColumnWidthChanged -= new DataGridViewColumnEventHandler(OnColumnWidthChanged);
				m_pDataGridView.RowHeightChanged -= new DataGridViewRowEventHandler(OnRowHeightChanged);
				m_pDataGridView.Scroll -= new ScrollEventHandler(OnScroll);
				m_pDataGridView.ColumnStateChanged -= new DataGridViewColumnStateChangedEventHandler(OnColumnStateChanged);
			}
		}
		catch(Exception exc)
		{
			String sError = exc.Message + "(" + exc.StackTrace+")" + "\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	protected override void Paint(Graphics pGraphics, Rectangle pClipBounds, Rectangle pCellBounds, Int32 iRowIndex, DataGridViewElementStates pElementState, Object pValue, Object pFormattedValue, String pErrorText, DataGridViewCellStyle pCellStyle, DataGridViewAdvancedBorderStyle pAdvancedBorderStyle, DataGridViewPaintParts pPaintParts)
	{
		try
		{
			base.Paint(pGraphics, pClipBounds, pCellBounds, iRowIndex, pElementState, pValue, pFormattedValue, pErrorText, pCellStyle, pAdvancedBorderStyle, pPaintParts);
			Color pColor = new Color();
			// For the grid's current row the selection color is used, otherwise the normal back
			// color. Each is looked up in this cell's Style, then the row's DefaultCellStyle, then
			// the grid's RowsDefaultCellStyle, and the first non-empty one wins. Example: cell
			// style empty and row style blue gives blue; all three empty gives white.
			if (this.DataGridView.CurrentRow!=null && this.DataGridView.CurrentRow.Index == iRowIndex)
			{
				pColor = Style.SelectionBackColor;
				if (pColor.IsEmpty)
					pColor = this.DataGridView.CurrentRow.DefaultCellStyle.SelectionBackColor;
				if (pColor.IsEmpty)
					pColor = this.DataGridView.RowsDefaultCellStyle.SelectionBackColor;
			}
			else
			{
				pColor = Style.BackColor;
				if (pColor.IsEmpty)
					pColor = this.DataGridView.Rows[iRowIndex].DefaultCellStyle.BackColor;
				if (pColor.IsEmpty)
					pColor = this.DataGridView.RowsDefaultCellStyle.BackColor;
			}
			if (pColor.IsEmpty)
				pColor = Color.White;
			// Fills the whole cell bounds over whatever base.Paint drew, then draws the border on
			// top.
			Rectangle pRec = new Rectangle(pCellBounds.Left, pCellBounds.Top, pCellBounds.Width, pCellBounds.Height);
			pGraphics.FillRectangle(new SolidBrush(pColor), pRec);
			PaintBorder(pGraphics, pClipBounds, pCellBounds, pCellStyle, pAdvancedBorderStyle);
			// Realigns the panel with the bounds just painted. Giving it the fill color lets the
			// panel and the uncovered row below it look like one surface.
			LocateContainer();
			Container.BackColor = pColor;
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
