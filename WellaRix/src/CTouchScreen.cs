/*
 * Shows a grid of touch keys with optional title strips above rows, sizes them to fill the
 * control, and passes each key's press, release, long click and submit on as this control's
 * events. Keys and titles are created on demand by Keys and Titles. They are kept in hashtables
 * keyed by cell (row * ROWS_MULTIPLIER + column) and by row, and are never removed from Controls,
 * so cells outside the current m_iRows by m_iColumns grid are only hidden. Setting m_iRows or
 * m_iColumns, calling Sort and every resize all run ReDraw, which positions the keys of the
 * current grid. Sort only changes which key object sits in which cell. The private fields p_iRow,
 * p_iColumn, p_pKey, p_pTitle and p_iHash are scratch values shared by these methods.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

partial class CTouchScreen : Control
{
  /// <summary>
  /// Type that Keys instantiates for each new cell; it must be CKey or a subclass with a public
  /// parameterless constructor, or the cast in Keys yields null.
  /// </summary>
  public Type m_pKeyType;

  /// <summary>
  /// Grid size read by ReDraw and Sort; the constructor does not set these, so nothing is laid out
  /// until m_iRows and m_iColumns are assigned. Writing these fields directly skips the ReDraw that
  /// the properties run.
  /// </summary>
  public int p_iRows;
  public int p_iColumns;

  /// <summary>
  /// These hide Control's MouseDown and MouseUp of the same name; handlers get TouchEventArgs
  /// naming the key, and may set Handled, which is then passed back to that key.
  /// </summary>
  public event TouchEventHandler MouseDown;
  public event TouchEventHandler MouseUp;
  public event TouchEventHandler Submit;
  public event TouchEventHandler LongClick;

  /// <summary>
  /// Every key created so far, keyed by Hash(row, column); Sort remaps entries, so a key object can
  /// move to another cell.
  /// </summary>
  private Hashtable p_pKeys;
  /// <summary>
  /// Titles by row index, created on demand by Titles.
  /// </summary>
  private Hashtable p_pTitles;
  /// <summary>
  /// Keys and titles placed by the last ReDraw; each ReDraw replaces both tables as a whole at its
  /// end.
  /// </summary>
  private Hashtable p_pVisibleKeys;
  private Hashtable p_pVisibleTitles;
  /// <summary>
  /// Column index to pixel width, rebuilt by each ReDraw.
  /// </summary>
  private Hashtable p_pWidths;

  /// <summary>
  /// Row weight used by Hash; cells stay distinct only while column indexes are below this value,
  /// and changing it once keys exist leaves old entries under hashes no lookup produces.
  /// </summary>
  public static int ROWS_MULTIPLIER = 100000;

  /// <summary>
  /// Results of the last ReDraw: base key size, grid width before spare pixels, and the spare
  /// pixels handed to the first columns.
  /// </summary>
  private int p_iKeyHeight;
  private int p_iKeyWidth;
  private int p_iTotalWidth;
  private int p_iMissingWidth;
  /// <summary>
  /// Loop counters shared by AllocateKeys and ReDraw; a method looping over them must not call
  /// another method that also loops over them.
  /// </summary>
  private int p_iColumn;
  private int p_iCurrentHorizontalPosition;
  /// <summary>
  /// Last key and hash looked up by Keys; Clear also reuses p_pKey and p_pTitle while iterating.
  /// </summary>
  private CKey p_pKey;
  private int p_iRow;
  private CTouchScreen.CTitle p_pTitle;
  private int p_iHash;

  ///////////////////////////////////////////////////////////////////////////////
  //
  // CTor
  //

  public CTouchScreen(int iInitialRows, int iInitialColumns, Type pKeyType)
  {
    try
    {
      Dock = DockStyle.Fill;
      BackColor = ColorTranslator.FromHtml("#808080");
      m_pKeyType = pKeyType;
      p_pKeys = new Hashtable();
      p_pTitles = new Hashtable();
      p_pWidths = new Hashtable();
      p_pVisibleKeys = new Hashtable();
      p_pVisibleTitles = new Hashtable();

      // Every later size change lays the grid out again through ReDraw.
      this.Resize += new EventHandler(OnResize);

      // Creates the initial keys and titles hidden; they stay hidden because p_iRows and
      // p_iColumns are still zero, so the caller must set m_iRows and m_iColumns to show them.
      AllocateKeys(iInitialRows, iInitialColumns);

      // Gives every key and title its default look and empty text.
      Clear();
    }
    catch (Exception pError)
    {
      // The report is the exception message with its own stack trace in parentheses, followed by
      // the current call stack; each catch in this class builds the same report and hands it to
      // the four CDebug calls.
      string error = String.Concat(String.Concat(String.Concat(pError.Message + "(", pError.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace);

      CDebug.Debug(error);
      CDebug.Write(error);
      CDebug.SendMail("Debug report", error);
      CDebug.Show(error, CDebug.Error);
    }
  }
  /// <summary>
  /// Returns the key for a cell, creating it on first request hidden, undocked, cleared, with
  /// m_bSelectable false, added to Controls and wired so its events reach the relay handlers below.
  /// Any row and column can be asked for, inside the grid or not; ReDraw later shows or hides it.
  /// </summary>
  public CKey Keys(int iRow, int iColumn)
  {
    p_iHash = Hash(iRow, iColumn);
    p_pKey = p_pKeys[p_iHash] as CKey;

    if (p_pKey == null)
    {
      p_pKey = Activator.CreateInstance(m_pKeyType) as CKey;

      p_pKey.m_bSelectable = false;
      p_pKey.MouseDown += new MouseEventHandler(OnMouseDown);
      p_pKey.MouseUp += new MouseEventHandler(OnMouseUp);
      p_pKey.LongClick += new EventHandler(OnLongClick);
      p_pKey.Submit += new EventHandler(OnSubmit);
      p_pKey.Dock = DockStyle.None;
      p_pKey.Hide();
      p_pKey.Clear();

      Controls.Add(p_pKey);
      p_pKeys[p_iHash] = p_pKey;
    }

    return p_pKey;
  }
  /// <summary>
  /// Returns the title strip for a row, creating it hidden with m_bVisible false; to show it, set
  /// m_bVisible and call ReDraw, which then reserves TITLE_HEIGHT pixels above that row.
  /// </summary>
  public CTitle Titles(int iRow)
  {
    p_pTitle = p_pTitles[iRow] as CTitle;

    if (p_pTitle == null)
    {
      p_pTitle = new CTitle();
      p_pTitle.Visible = false;
      p_pTitle.m_bVisible = false;
      p_pTitle.TextAlign = ContentAlignment.MiddleLeft;
      p_pTitle.Font = new Font("Arial", 12, FontStyle.Bold, GraphicsUnit.Pixel);

      p_pTitles[iRow] = p_pTitle;
      p_pTitle.Dock = DockStyle.None;
      Controls.Add(p_pTitle);
    }

    return p_pTitle;
  }
  /// <summary>
  /// Setting the row count lays the grid out at once; keys outside the new size are hidden, not
  /// discarded, and reappear if the size grows back.
  /// </summary>
  public int m_iRows
  {
    get
    {
      try
      {
      }
      catch (Exception pError)
      {
        string error = String.Concat(String.Concat(String.Concat(pError.Message + "(", pError.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace);

        CDebug.Debug(error);
        CDebug.Write(error);
        CDebug.SendMail("Debug report", error);
        CDebug.Show(error, CDebug.Error);
      }

      return p_iRows;
    }
    set
    {
      try
      {
        p_iRows = value;
        ReDraw();
      }
      catch (Exception pError)
      {
        string error = String.Concat(String.Concat(String.Concat(pError.Message + "(", pError.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace);

        CDebug.Debug(error);
        CDebug.Write(error);
        CDebug.SendMail("Debug report", error);
        CDebug.Show(error, CDebug.Error);
      }
    }
  }
  /// <summary>
  /// Works like m_iRows for the column count; when both change, each assignment runs its own
  /// ReDraw.
  /// </summary>
  public int m_iColumns
  {
    get
    {
      try
      {
      }
      catch (Exception pError)
      {
        string error = String.Concat(String.Concat(String.Concat(pError.Message + "(", pError.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace);

        CDebug.Debug(error);
        CDebug.Write(error);
        CDebug.SendMail("Debug report", error);
        CDebug.Show(error, CDebug.Error);
      }

      return p_iColumns;
    }
    set
    {
      try
      {
        p_iColumns = value;
        ReDraw();
      }
      catch (Exception pError)
      {
        string error = String.Concat(String.Concat(String.Concat(pError.Message + "(", pError.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace);

        CDebug.Debug(error);
        CDebug.Write(error);
        CDebug.SendMail("Debug report", error);
        CDebug.Show(error, CDebug.Error);
      }
    }
  }
  /// <summary>
  /// Resets every key and title ever created, including hidden ones outside the grid; titles lose
  /// their text but keep m_bVisible, so they keep their layout slot.
  /// </summary>
  public void Clear()
  {
    try
    {
      foreach (DictionaryEntry pEntry in p_pTitles)
      {
        p_pTitle = pEntry.Value as CTitle;
        p_pTitle.Clear();
      }
      foreach (DictionaryEntry pEntry in p_pKeys)
      {
        p_pKey = pEntry.Value as CKey;
        p_pKey.Clear();
      }
    }
    catch (Exception pError)
    {
      string error = String.Concat(String.Concat(String.Concat(pError.Message + "(", pError.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace);

      CDebug.Debug(error);
      CDebug.Write(error);
      CDebug.SendMail("Debug report", error);
      CDebug.Show(error, CDebug.Error);
    }
  }
  /// <summary>
  /// Pre-creates a title for each row below iRows and a key for each cell, without changing p_iRows
  /// or p_iColumns; cells that already exist are left as they are.
  /// </summary>
  public void AllocateKeys(int iRows, int iColumns)
  {
    try
    {
      for (p_iRow = 0; p_iRow < iRows; p_iRow++)
      {
        Titles(p_iRow);

        for (p_iColumn = 0; p_iColumn < iColumns; p_iColumn++)
        {
          Keys(p_iRow, p_iColumn);
        }
      }
    }
    catch (Exception pError)
    {
      string error = String.Concat(String.Concat(String.Concat(pError.Message + "(", pError.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace);

      CDebug.Debug(error);
      CDebug.Write(error);
      CDebug.SendMail("Debug report", error);
      CDebug.Show(error, CDebug.Error);
    }
  }
  /// <summary>
  /// Order in which Sort fills cells: Horizontal goes row by row, Vertical column by column.
  /// </summary>
  public enum SortType
  {
    Vertical = 2,
    Horizontal = 1
  }
  /// <summary>
  /// Rearranges the keys of the current grid by their Text: keys with text are placed first in the
  /// chosen fill order, then leftover keys with null or empty text fill the remaining cells. With 2
  /// rows and 2 columns, keys the comparer orders A, B, C plus one empty key, Vertical gives A at
  /// (0,0), B at (1,0), C at (0,1) and the empty key at (1,1); Horizontal swaps B and C. Keys keep
  /// their content; only their cells change.
  /// </summary>
  public void Sort(SortType pSortType)
  {
    try
    {
      ArrayList aValues = new ArrayList();
      Hashtable pValues;

      for (int iRow = 0; iRow < m_iRows; iRow++)
      {
        for (int iColumn = 0; iColumn < m_iColumns; iColumn++)
        {
          // Keys creates any missing cell, so every grid cell takes part in the sort.
          CKey pKey = Keys(iRow, iColumn);

          pValues = new Hashtable();
          pValues["sTitle"] = pKey.Text;
          pValues["pKey"] = pKey;

          aValues.Add(pValues);
        }
      }

      CHashtableComparer pComparer = new CHashtableComparer();

      // Entries are ordered by the sTitle value, which holds the key's Text.
      pComparer.m_aColumns.Add(new CComparer.Column("sTitle", CComparer.Default));

      aValues.Sort(pComparer);

      // Frees the grid cells so the loops below can refill them; keys outside the grid keep their
      // entries.
      for (int iRow = 0; iRow < m_iRows; iRow++)
        for (int iColumn = 0; iColumn < m_iColumns; iColumn++)
          p_pKeys.Remove(Hash(iRow, iColumn));

      if (pSortType == SortType.Horizontal)
      {
        for (int iRow = 0; iRow < m_iRows; iRow++)
        {
          for (int iColumn = 0; iColumn < m_iColumns; iColumn++)
          {
            // Takes the first remaining key that has text; if none is left, the cell stays empty
            // for the final pass.
            for (int i = 0; i < aValues.Count; i++)
            {
              Hashtable pTmpValues = aValues[i] as Hashtable;
              CKey pTmpKey = pTmpValues["pKey"] as CKey;

              if (pTmpKey.Text == null || pTmpKey.Text.Equals(""))
                continue;

              p_pKeys[Hash(iRow, iColumn)] = pTmpKey;

              aValues.RemoveAt(i);
              break;
            }
          }
        }
      }
      else if (pSortType == SortType.Vertical)
      {
        for (int iColumn = 0; iColumn < m_iColumns; iColumn++)
        {
          for (int iRow = 0; iRow < m_iRows; iRow++)
          {
            for (int i = 0; i < aValues.Count; i++)
            {
              pValues = aValues[i] as Hashtable;
              CKey pKey = pValues["pKey"] as CKey;

              if (pKey.Text == null || pKey.Text.Equals(""))
                continue;

              p_pKeys[Hash(iRow, iColumn)] = pKey;

              aValues.RemoveAt(i);
              break;
            }
          }
        }
      }

      // Final pass: each still-empty cell gets the next leftover key in sorted order; all of these
      // have null or empty Text.
      for (int iRow = 0; iRow < m_iRows; iRow++)
      {
        for (int iColumn = 0; iColumn < m_iColumns; iColumn++)
        {
          if (p_pKeys[Hash(iRow, iColumn)] != null)
            continue;

          // This break only leaves the column loop; later rows find the list empty as well.
          if (aValues.Count == 0)
            break;

          pValues = aValues[0] as Hashtable;

          CKey pKey = pValues["pKey"] as CKey;

          p_pKeys[Hash(iRow, iColumn)] = pKey;

          aValues.RemoveAt(0);
        }
      }

      // Moves each key control to the bounds of its new cell.
      ReDraw();
    }
    catch (Exception pError)
    {
      string error = String.Concat(String.Concat(String.Concat(pError.Message + "(", pError.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace);

      CDebug.Debug(error);
      CDebug.Write(error);
      CDebug.SendMail("Debug report", error);
      CDebug.Show(error, CDebug.Error);
    }
  }
  private int Hash(int iRow, int iColumn)
  {
    // Row 2, column 3 gives 200003 with the default multiplier.
    return iRow * ROWS_MULTIPLIER + iColumn;
  }
  /// <summary>
  /// Lays the keys out in m_iRows by m_iColumns cells over the client area, one pixel apart so the
  /// background shows as grid lines. A row whose title has m_bVisible set gets the title above its
  /// keys. The pixels that do not divide evenly go one each to the first columns (p_pWidths).
  /// Keys and titles outside the grid are hidden, not removed.
  /// </summary>
  public void ReDraw()
  {
    try
    {
      // Setters and Resize can call this before the constructor has made the tables.
      if (p_pKeys == null || p_pTitles == null)
        return;

      const int SPACING = 1;
      const int TITLE_HEIGHT = 20;

      // Layout is suspended while every child is moved and resumed once at the end.
      SuspendLayout();

      int iTitlesHeight = 0;
      for (int iRow = 0; iRow < p_iRows; iRow++)
      {
        CTitle pTitle = p_pTitles[iRow] as CTitle;
        if (pTitle != null && pTitle.m_bVisible)
          iTitlesHeight += TITLE_HEIGHT + SPACING;
      }

      p_iKeyWidth = 0;
      p_iKeyHeight = 0;
      // Per-key width after the SPACING gaps at both sides of each column: with width 102 and 3
      // columns, (102 - 4) / 3 = 32.
      if (p_iColumns > 0)
        p_iKeyWidth = Math.Max(0, (ClientSize.Width - (p_iColumns + 1) * SPACING) / p_iColumns);
      if (p_iRows > 0)
        p_iKeyHeight = Math.Max(0, (ClientSize.Height - iTitlesHeight - (p_iRows + 1) * SPACING) / p_iRows);

      // In the example, 32 * 3 + 4 = 100, leaving 2 spare pixels.
      p_iTotalWidth = p_iKeyWidth * p_iColumns + (p_iColumns + 1) * SPACING;
      p_iMissingWidth = Math.Max(0, ClientSize.Width - p_iTotalWidth);

      p_pWidths.Clear();
      // The first p_iMissingWidth columns get one extra pixel each: widths 33, 33 and 32 fill 102
      // exactly. The spare count is always below the column count.
      for (p_iColumn = 0; p_iColumn < p_iColumns; p_iColumn++)
        p_pWidths[p_iColumn] = p_iKeyWidth + (p_iColumn < p_iMissingWidth ? 1 : 0);

      Hashtable pVisibleKeys = new Hashtable();
      Hashtable pVisibleTitles = new Hashtable();

      int iTop = SPACING;
      for (p_iRow = 0; p_iRow < p_iRows; p_iRow++)
      {
        CTitle pTitle = p_pTitles[p_iRow] as CTitle;
        if (pTitle != null && pTitle.m_bVisible)
        {
          // A shown title spans the full width and pushes this row's keys down by TITLE_HEIGHT +
          // SPACING.
          pTitle.SetBounds(SPACING, iTop, Math.Max(0, ClientSize.Width - 2 * SPACING), TITLE_HEIGHT);
          pTitle.Visible = true;
          pVisibleTitles[p_iRow] = pTitle;
          iTop += TITLE_HEIGHT + SPACING;
        }

        p_iCurrentHorizontalPosition = SPACING;
        for (p_iColumn = 0; p_iColumn < p_iColumns; p_iColumn++)
        {
          int iWidth = (int)p_pWidths[p_iColumn];
          int iColumn = p_iColumn;

          // Keys creates the key if this cell is new, for example after m_iColumns grows.
          CKey pKey = Keys(p_iRow, iColumn);
          pKey.SetBounds(p_iCurrentHorizontalPosition, iTop, iWidth, p_iKeyHeight);
          pKey.Visible = true;
          pVisibleKeys[Hash(p_iRow, iColumn)] = pKey;

          p_iCurrentHorizontalPosition += iWidth + SPACING;
        }

        iTop += p_iKeyHeight + SPACING;
      }

      // Anything placed earlier but outside the grid now, such as cells left behind by a shrink,
      // is hidden.
      foreach (DictionaryEntry pEntry in p_pKeys)
      {
        if (!pVisibleKeys.ContainsKey(pEntry.Key))
          (pEntry.Value as CKey).Visible = false;
      }
      foreach (DictionaryEntry pEntry in p_pTitles)
      {
        if (!pVisibleTitles.ContainsKey(pEntry.Key))
          (pEntry.Value as CTitle).Visible = false;
      }

      p_pVisibleKeys = pVisibleKeys;
      p_pVisibleTitles = pVisibleTitles;

      ResumeLayout();
      // Invalidate(true) repaints the children too, so keys redraw at their new sizes.
      Invalidate(true);
    }
    catch (Exception pError)
    {
      string error = String.Concat(String.Concat(String.Concat(pError.Message + "(", pError.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace);

      CDebug.Debug(error);
      CDebug.Write(error);
      CDebug.SendMail("Debug report", error);
      CDebug.Show(error, CDebug.Error);
    }
  }
  /// <summary>
  /// Handler type for the four relayed key events; sender is this CTouchScreen, not the key.
  /// </summary>
  public delegate void TouchEventHandler(object sender, TouchEventArgs e);
  /// <summary>
  /// m_pKey is the key that raised the event; a Handled value set by any handler is passed back to
  /// that key through SetMouseEventsHandled.
  /// </summary>
  public class TouchEventArgs : EventArgs
  {
    public CKey m_pKey;
    public bool Handled;
  }

  /// <summary>
  /// Relays a key's Submit as this control's Submit, with the key in m_pKey.
  /// </summary>
  private void OnSubmit(object pSender, EventArgs e)
  {
    try
    {
      TouchEventArgs ev = new TouchEventArgs();

      ev.m_pKey = pSender as CKey;

      if (Submit != null)
        Submit(this, ev);

      if (ev.Handled)
        ev.m_pKey.SetMouseEventsHandled(true);
    }
    catch (Exception pError)
    {
      string error = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

      CDebug.Debug(error);
      CDebug.Write(error);
      CDebug.SendMail("Debug report", error);
      CDebug.Show(error, CDebug.Error);
    }
  }
  /// <summary>
  /// Same relay for a key's mouse press; the mouse position and buttons are not passed on.
  /// </summary>
  private void OnMouseDown(object pSender, MouseEventArgs e)
  {
    try
    {
      TouchEventArgs ev = new TouchEventArgs();

      ev.m_pKey = pSender as CKey;

      if (this.MouseDown != null)
        this.MouseDown(this, ev);

      if (ev.Handled)
        ev.m_pKey.SetMouseEventsHandled(true);
    }
    catch (Exception pError)
    {
      string error = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

      CDebug.Debug(error);
      CDebug.Write(error);
      CDebug.SendMail("Debug report", error);
      CDebug.Show(error, CDebug.Error);
    }
  }
  /// <summary>
  /// Relay for a key's mouse release, built like OnMouseDown.
  /// </summary>
  private void OnMouseUp(object pSender, MouseEventArgs e)
  {
    try
    {
      TouchEventArgs ev = new TouchEventArgs();

      ev.m_pKey = pSender as CKey;

      if (this.MouseUp != null)
        this.MouseUp(this, ev);

      if (ev.Handled)
        ev.m_pKey.SetMouseEventsHandled(true);
    }
    catch (Exception pError)
    {
      string error = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

      CDebug.Debug(error);
      CDebug.Write(error);
      CDebug.SendMail("Debug report", error);
      CDebug.Show(error, CDebug.Error);
    }
  }
  /// <summary>
  /// Lays the grid out again on each size change of the control.
  /// </summary>
  private void OnResize(object pSender, EventArgs e)
  {
    try
    {
      ReDraw();
    }
    catch (Exception pError)
    {
      string error = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

      CDebug.Debug(error);
      CDebug.Write(error);
      CDebug.SendMail("Debug report", error);
      CDebug.Show(error, CDebug.Error);
    }
  }

  /// <summary>
  /// Relay for a key's LongClick.
  /// </summary>
  private void OnLongClick(object pSender, EventArgs e)
  {
    try
    {
      TouchEventArgs ev = new TouchEventArgs();

      ev.m_pKey = pSender as CKey;

      if (LongClick != null)
        LongClick(this, ev);

      if (ev.Handled)
        ev.m_pKey.SetMouseEventsHandled(true);
    }
    catch (Exception pError)
    {
      string error = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

      CDebug.Debug(error);
      CDebug.Write(error);
      CDebug.SendMail("Debug report", error);
      CDebug.Show(error, CDebug.Error);
    }
  }
  /// <summary>
  /// Button used for grid cells; a subclass given as the key type can override Clear to reset its
  /// own state as well.
  /// </summary>
  public class CKey : CButton
  {
    /// <summary>
    /// The font and back colour are made on the first Clear and reused by later ones; p_pBackColor
    /// is a ValueType so that it can be null until then.
    /// </summary>
    private Font p_pFont;
    private ValueType p_pBackColor;

    public virtual void Clear()
    {
      try
      {
        // Each Clear restores the border, font, colours and centred alignment and drops text,
        // shortcut, data and image, so a cleared key looks like a new one.
        m_pBorderColor = ColorTranslator.FromHtml("#565656");

        if (p_pFont == null)
          p_pFont = new Font("Arial", 12, FontStyle.Regular, GraphicsUnit.Pixel);

        this.Font = p_pFont;

        this.ForeColor = Color.Black;

        if (p_pBackColor == null)
        {
          Color CardColor = ColorTranslator.FromHtml("#B4D1F2");
          p_pBackColor = CardColor;
        }

        this.BackColor = (Color)p_pBackColor;

        this.Text = null;
        this.m_sShortcut = null;
        this.m_pData = null;
        this.BackgroundImage = null;
        this.m_pHorizontalAlignment = StringAlignment.Center;
        this.m_pVerticalAlignment = StringAlignment.Center;
      }
      catch (Exception pError)
      {
        string error = String.Concat(String.Concat(String.Concat(pError.Message + "(", pError.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace);

        CDebug.Debug(error);
        CDebug.Write(error);
        CDebug.SendMail("Debug report", error);
        CDebug.Show(error, CDebug.Error);
      }
    }

  }

  /// <summary>
  /// Row heading label; m_bVisible, not Visible, decides whether ReDraw gives it space, and ReDraw
  /// then sets Visible to match.
  /// </summary>
  public class CTitle : CLabel
  {
    public bool m_bVisible;

    public virtual void Clear()
    {
      try
      {
        Text = null;
      }
      catch (Exception pError)
      {
        string error = String.Concat(String.Concat(String.Concat(pError.Message + "(", pError.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace);

        CDebug.Debug(error);
        CDebug.Write(error);
        CDebug.SendMail("Debug report", error);
        CDebug.Show(error, CDebug.Error);
      }
    }

  }
}
