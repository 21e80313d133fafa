/*
 * Builds a text column from a name, header text, value type and optional format. Its flag
 * properties are mostly write-only and translate into DefaultCellStyle, header alignment, sort
 * mode and auto-size settings. Cells are created from CDataGridViewTextBoxCell. The three-argument
 * and two-argument constructors funnel into the four-argument one, while the parameterless
 * constructor keeps the base defaults. Each setter and constructor catches its own exceptions and
 * reports them through CDebug, so a failed setting leaves the column partly configured instead of
 * throwing to the caller.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;

class CDataGridViewTextBoxColumn : DataGridViewTextBoxColumn
{
  public Hashtable m_pTranslates;
  public bool m_bSummary;
  public Font m_pSummaryFont;
  private Font p_pSummaryFont;
  public bool m_bTrimBeforeCommit;
  public bool m_bCapsLock;
  public ICustomFormatter m_pFormatProvider;

	public CDataGridViewTextBoxColumn(string sName, string sText, Type pValueType, string sFormat)
	{
		try
		{
			this.Name = sName;
			this.HeaderText = sText;
			this.ValueType = pValueType;
			this.DefaultCellStyle.Alignment = DataGridViewContentAlignment.TopLeft;
			this.HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
            // With a null DataSourceNullValue, a cell the user clears stores null in the bound
            // source.
            this.DefaultCellStyle.DataSourceNullValue = null;
			this.SortMode = DataGridViewColumnSortMode.NotSortable;
			this.CellTemplate = new CDataGridViewTextBoxCell();
			// A null format leaves DefaultCellStyle.Format at its default instead of overwriting
			// it.
			if (sFormat != null)
			{
				this.m_sFormat = sFormat;
			}
			
            // Decimal columns are right-aligned and formatted with the sl-SI culture, so their
            // separators follow that culture rather than the current thread's.
            if (pValueType == typeof(decimal))
            {
              // This runs after the alignments set above, so it replaces the left alignment of
              // both the cells and the header.
              this.m_bAlignRight = true;
              this.DefaultCellStyle.FormatProvider = new System.Globalization.CultureInfo("sl-SI");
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

	/// <summary>
	/// Column without a format of its own.
	/// </summary>
	public CDataGridViewTextBoxColumn(string sName, string sText, Type pValueType) : this(sName, sText, pValueType, null)
	{
	}

	/// <summary>
	/// Text column without a format of its own.
	/// </summary>
	public CDataGridViewTextBoxColumn(string sName, string sText) : this(sName, sText, typeof(string), null)
	{
	}

	/// <summary>
	/// Unlike the other constructors, this one sets no name, type, template or alignment, so the
	/// column keeps the base class defaults.
	/// </summary>
	public CDataGridViewTextBoxColumn()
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

  public bool m_bMarked
  {
    set
    {
      try
      {
        // Only true has an effect: assigning false leaves any earlier marking color in place.
        if (value)
        {
          // RGB 239, 239, 244 is the pale tint applied as the column's default background.
          Color clrMarked = Color.FromArgb(239, 239, 244);
          this.DefaultCellStyle.BackColor = clrMarked;
        }
      }
      catch (Exception exc)
      {
        string sMessage = exc.Message + "(" + exc.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }                        
    }
  }
  
  public bool m_bAlignRight
  {
    set
    {
      try
      {
        // As with m_bMarked, false does not undo a right alignment that is already set.
        if (value)
        {
          this.DefaultCellStyle.Alignment = DataGridViewContentAlignment.TopRight;
          this.HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomRight;
        }
      }
      catch (Exception exc)
      {
        string sMessage = exc.Message + "(" + exc.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }                        
    }
  }
  
  public bool m_bSortable
  {
    set
    {
      try
      {
        // Automatic lets a header click sort the rows by this column; the constructors start every
        // column as NotSortable.
        if (value)
        {
          this.SortMode = DataGridViewColumnSortMode.Automatic;
        }
        else
        {
          this.SortMode = DataGridViewColumnSortMode.NotSortable;
        }
      }
      catch (Exception exc)
      {
        string sMessage = exc.Message + "(" + exc.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }                        
    }
  }

  public bool m_bMultiLine
  {
    set
    {
      try
      {
        // True wraps long text inside the cell; false keeps it on one line.
        if (value)
        {
          this.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
        }
        else
        {
          this.DefaultCellStyle.WrapMode = DataGridViewTriState.False;
        }
      }
      catch (Exception exc)
      {
        string sMessage = exc.Message + "(" + exc.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }
    }
  }
  
  public string m_sFormat
  {
    set 
    {
      try
      {
        this.DefaultCellStyle.Format = value;
      }
      catch (Exception exc)
      {
        string sMessage = exc.Message + "(" + exc.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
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
        string sMessage = exc.Message + "(" + exc.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }
      
      // The getter reads DefaultCellStyle.Format, so it also reflects formats set directly on the
      // style.
      string sFormat = this.DefaultCellStyle.Format;
      return sFormat;
    }
  }                                                                        

  public bool m_bFill
  {
    set 
    {
      try
      {
        // Fill makes the column share the grid's leftover width; false leaves the current
        // AutoSizeMode unchanged.
        if (value)
        {
          this.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }
      }
      catch (Exception exc)
      {
        string sMessage = exc.Message + "(" + exc.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }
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
        // Running this in finally means the base disposal still happens if Cleanup throws.
        base.Dispose(true);
      }
    }
    else
    {
      base.Dispose(false);
    }
  }
}
