/*
 * A DataGridView subclass that sets a fixed look and keyboard behaviour, can wrap itself in a
 * two-row CPanel layout so a strip of CLabel summary labels sits under the grid aligned with its
 * columns, and adds clipboard export, long-press context menus and scroll-position saving. Parent,
 * column, width and scroll changes all go to InitializeSummaryColumns with a delay. A WinForms
 * timer collects a burst of such calls, and OnTick then runs the method again with zero delay to
 * do the re-parenting and label placement. Selection and cell-value changes reach
 * InitializeSummaryValues through a second timer in the same way. Command keys go through
 * ProcessCmdKey, which offers each key to OnProcessCmdKey subscribers, then to one-shot keys
 * registered with SetArrowDefaultMoves, and only then applies its own Tab/Right/Left cell
 * navigation. Most methods catch their exceptions locally and report them through CDebug instead
 * of letting them propagate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

partial class CDataGridView : System.Windows.Forms.DataGridView
{
    /// <summary>
    /// Delay in milliseconds that the layout handlers pass to InitializeSummaryColumns. It is
    /// static, so a change applies to every instance, and it is read each time a handler schedules
    /// a pass.
    /// </summary>
    public static int DATAGRID_SUMMARYCOLUMNSDELAY = 100;
    /// <summary>
    /// Delay in milliseconds that OnSelectionChanged and OnCellValueChanged pass to
    /// InitializeSummaryValues. Like its sibling it is static and shared by all grids.
    /// </summary>
    public static int DATAGRID_SUMMARYVALUESDELAY = 100;
    /// <summary>
    /// How long, in milliseconds, a touch press must be held on a cell before OnTick opens the
    /// context menu. OnCellMouseDown copies it into m_pMouseTimer.Interval on each press, so a
    /// change takes effect on the next press.
    /// </summary>
    public static int DATAGRID_MOUSETIMER = 1500;
    public bool m_bEventsDisabled;
    /// <summary>
    /// When true, a mouse-down on a data cell starts m_pMouseTimer, so a press held for
    /// DATAGRID_MOUSETIMER milliseconds becomes a context-menu request.
    /// </summary>
    public bool m_bTouchEnabled;
    /// <summary>
    /// Controls Tab/Right/Left navigation in ProcessCmdKey. When false the cursor skips read-only
    /// cells and stops only on editable ones. When true it stops on the first visible cell, whether
    /// or not that cell is read-only.
    /// </summary>
    public bool m_bArrowMovesEverywhere;
    /// <summary>
    /// When true, ProcessCmdKey hands every key straight to the base grid and skips the
    /// OnProcessCmdKey event, the one-shot keys and the custom navigation.
    /// </summary>
    public bool m_bArrowDefaultMoves;
    /// <summary>
    /// Decides whether InitializeSummaryColumns wraps the grid in m_pLayout (true) or takes it back
    /// out (false). It is acted on only during a zero-delay pass.
    /// </summary>
    public bool m_bSummary;
    public bool m_bSummarySelectedRowsOnly;
    /// <summary>
    /// Names of summary-flagged columns. OnColumnAdded appends the name of each
    /// CDataGridViewTextBoxColumn whose m_bSummary is set.
    /// </summary>
    public readonly List<string> m_aSummaryColumns;
    public SummarySkipCellsDelegate m_pSummarySkipCells;
    /// <summary>
    /// Two-row host built in the constructor. The grid goes into cell pDataGrid and the summary
    /// labels into cell pSummary below it.
    /// </summary>
    private CPanel m_pLayout;
    /// <summary>
    /// Long-press timer. A touch mouse-down starts it, and mouse-up, leaving the cell or a double
    /// click stops it, so only an uninterrupted hold reaches OnTick.
    /// </summary>
    private System.Windows.Forms.Timer m_pMouseTimer;
    /// <summary>
    /// Row index captured by SaveScrollBarPosition. It starts at 0, so calling
    /// LoadScrollBarPosition before any save scrolls to the first row when rows exist.
    /// </summary>
    private int m_iSavedScrollBarPosition;
    /// <summary>
    /// One summary label per column name. InitializeSummaryColumns creates each label on first need
    /// and reuses it on later passes.
    /// </summary>
    private readonly Dictionary<string, CLabel> m_pSummary;
    /// <summary>
    /// Timer behind InitializeSummaryColumns. Each delayed call stops and restarts it.
    /// </summary>
    private System.Windows.Forms.Timer m_pSummaryColumnsTimer;
    /// <summary>
    /// Timer for summary values. OnTick stops it before calling InitializeSummaryValues(0).
    /// </summary>
    private System.Windows.Forms.Timer m_pSummaryValuesTimer;
    /// <summary>
    /// Key combinations registered by SetArrowDefaultMoves for one round of default handling. The
    /// dictionary uses KeyEventArgsComparer, so lookups match on KeyData rather than on object
    /// identity.
    /// </summary>
    private readonly Dictionary<KeyEventArgs, bool> m_pArrowDefaultMoves;
    private int p_iSummaryHeight;

    /// <summary>
    /// Treats two KeyEventArgs as equal when their KeyData (key plus modifiers) match.
    /// ProcessCmdKey builds a new KeyEventArgs for every key, so with plain reference equality an
    /// entry registered earlier would never be found. Example: a registered Ctrl+Right and a later
    /// Ctrl+Right press both carry KeyData Right|Control, so they hash and compare alike.
    /// </summary>
    private class KeyEventArgsComparer : IEqualityComparer<KeyEventArgs>
    {
        public bool Equals(KeyEventArgs pA, KeyEventArgs pB)
        {
            return pA.KeyData == pB.KeyData;
        }

        public int GetHashCode(KeyEventArgs pEventArgs)
        {
            return pEventArgs.KeyData.GetHashCode();
        }
    }

    /// <summary>
    /// Signature of SelectCellInterface, needed to pass that method to BeginInvoke in SelectCell.
    /// </summary>
    public delegate void SelectCellDelegate(
        int iColumnIndex, 
        int iRrowIndex
    );

    /// <summary>
    /// Payload for SummaryColumnsBeforeDisplayValues: a string-keyed dictionary of objects, held in
    /// a public field that handlers can read or replace.
    /// </summary>
    public class SummaryColumnsEventArgs : EventArgs
    {
        public Dictionary<string, object> m_pSummary;

        public SummaryColumnsEventArgs()
        {
        }
    }

    //
    // Delegates
    //
    public delegate bool SummarySkipCellsDelegate(
        DataGridViewRow pRow, 
        string sColumn
    );

    //
    // Events
    //
    public event SummaryColumnsEventHandler SummaryColumnsBeforeDisplayValues;
    public delegate void SummaryColumnsEventHandler(
        object pSender, 
        SummaryColumnsEventArgs pEventArgs
    );

    /// <summary>
    /// Copies the event to a local before the null check, so a handler removed between the check
    /// and the call cannot cause a null invocation.
    /// </summary>
    protected void raise_SummaryColumnsBeforeDisplayValues(object pSender, SummaryColumnsEventArgs pEventArgs)
    {
        SummaryColumnsEventHandler pHandler = SummaryColumnsBeforeDisplayValues;
        if (pHandler != null)
        {
            pHandler(pSender, pEventArgs);
        }
    }

    /// <summary>
    /// Creates the collections first, then the layout, then applies the look and behaviour settings
    /// and subscribes the grid's own handlers to its events. The layout markup has one row that
    /// fills the height, holding cell pDataGrid, and a 20px row pSummaryContainer holding cell
    /// pSummary. The grid is not placed into the layout here; that happens in
    /// InitializeSummaryColumns once a parent exists.
    /// </summary>
    public CDataGridView()
    {
        bool bOk = false;

        try
        {
            m_aSummaryColumns = new List<string>();
            m_pSummary = new Dictionary<string, CLabel>();
            // This comparer is what makes the KeyData-based lookup in ProcessCmdKey work.
            m_pArrowDefaultMoves = new Dictionary<KeyEventArgs, bool>(new KeyEventArgsComparer());

            m_pLayout = new CPanel();
            m_pLayout.Initialize("<table>"+
            "<tr height=\"*\">"+
            "<td width=\"*\" id=\"pDataGrid\"></td>"+
            "</tr>" +
            "<tr height=\"20px\" id=\"pSummaryContainer\">" +
            "<td width=\"*\" id=\"pSummary\" bgcolor=\"#D6D6DB\" style=\"border-top: 1px solid black\"></td>" +
            "</tr>" +
            "</table>"
            );

            // DataGridView
            Dock = DockStyle.Fill;
            MultiSelect = false;
            RowHeadersVisible = false;
            GridColor = Color.FromArgb(234, 233, 225);
            // GetClipboardContent works from SelectedRows, which full-row selection fills.
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            RowsDefaultCellStyle.SelectionForeColor = Color.Black;
            RowsDefaultCellStyle.SelectionBackColor = ColorTranslator.FromHtml("#B4D1F2");
            CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            // Editing starts when a key is typed. OnCellEnter also begins editing as soon as an
            // editable cell is entered.
            EditMode = DataGridViewEditMode.EditOnKeystroke;
            CellFormatting += new DataGridViewCellFormattingEventHandler(this.OnCellFormatting);
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            BackgroundColor = Color.White;
            DataError += new DataGridViewDataErrorEventHandler(this.OnDataError);
            BorderStyle = BorderStyle.None;
            SelectionChanged += new EventHandler(this.OnSelectionChanged);
            m_bSummarySelectedRowsOnly = true;
            // Matches the 20px summary row in the markup. Setting it through the property also
            // pushes the height to the layout row.
            m_iSummaryHeight = 20;
            EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(this.OnEditingControlShowing);
            DoubleClick += new EventHandler(this.OnDoubleClick);
            CellEnter += new DataGridViewCellEventHandler  (this.OnCellEnter);
            CellMouseDown += new DataGridViewCellMouseEventHandler(this.OnCellMouseDown);
            CellMouseLeave += new DataGridViewCellEventHandler(this.OnCellMouseLeave);
            CellMouseUp += new DataGridViewCellMouseEventHandler(this.OnCellMouseUp);
            CellDoubleClick += new DataGridViewCellEventHandler(this.OnCellDoubleClick);
            ParentChanged += new EventHandler(this.OnParentChanged);
            ColumnAdded += new DataGridViewColumnEventHandler(this.OnColumnAdded);
            ColumnWidthChanged += new DataGridViewColumnEventHandler(this.OnColumnWidthChanged);
            Scroll += new ScrollEventHandler(this.OnScroll);
            CellValueChanged += new DataGridViewCellEventHandler(this.OnCellValueChanged);
            CellContentClick += new DataGridViewCellEventHandler(this.OnCellContentClick);
            CellContentDoubleClick += new DataGridViewCellEventHandler(this.OnCellContentDoubleClick);

            // All three timers are created stopped and share OnTick, which tells them apart by
            // comparing the sender with each field.
            m_pSummaryColumnsTimer = new System.Windows.Forms.Timer();
            m_pSummaryColumnsTimer.Tick += new EventHandler(OnTick);

            m_pSummaryValuesTimer = new System.Windows.Forms.Timer();
            m_pSummaryValuesTimer.Tick += new EventHandler(OnTick);

            m_pMouseTimer = new System.Windows.Forms.Timer();
            m_pMouseTimer.Tick += new EventHandler(OnTick);


            bOk = true;

        }
        catch (Exception e)
        {
            // Reports the exception text, the exception's stack trace and the current call stack
            // through CDebug. The same block recurs in most handlers below.
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);

            bOk = true;
        }
        finally
        {
            if (!bOk)
            {
                base.Dispose(true);
            }
        }

    }




    //
    // Destructors
    //
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            base.Dispose(true);
        }
        else base.Dispose(false);
    }


    /// <summary>
    /// Height of the summary strip in pixels. The setter stores the value and then resizes layout
    /// row pSummaryContainer, which holds the labels. If the layout update throws, the new value
    /// stays stored and the error is reported.
    /// </summary>
    public int m_iSummaryHeight
    {
        get
        {
            try
            {
                return p_iSummaryHeight;
            }
            catch (Exception e)
            {
                string sMessage;
                sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);

                return p_iSummaryHeight;
            }
        }
        set
        {
            try
            {
                p_iSummaryHeight = value;
                m_pLayout["pSummaryContainer"].m_iHeight = m_iSummaryHeight;
            }
            catch (Exception e)
            {
                string sMessage;
                sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }
    }


    /// <summary>
    /// Registers a key combination for default handling on its next press. When ProcessCmdKey next
    /// sees these keys and no OnProcessCmdKey handler has marked them handled, the base grid
    /// processes them and the entry is removed, so each registration covers one press. Registering
    /// the same keys twice before a press leaves a single entry, because the dictionary compares
    /// keys by KeyData.
    /// </summary>
    public void SetArrowDefaultMoves(KeyEventArgs pEventArgs)
    {
        try
        {
    
            m_pArrowDefaultMoves[pEventArgs] = true;


        }
        catch (Exception e)
        {
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

    }


    /// <summary>
    /// Runs the grid's OnKeyDown with the given args as if a key had been pressed. This path never
    /// goes through ProcessCmdKey or ProcessDialogKey, so the OnProcessCmdKey event, the one-shot
    /// keys and the custom Tab/Right/Left navigation do not apply.
    /// </summary>
    public void ForceOnKeyDown(KeyEventArgs pEventArgs)
    {
        try
        {

            OnKeyDown(pEventArgs);


        }
        catch (Exception e)
        {
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

    }


    //
    // Events
    //
    public event KeyEventHandler OnProcessCmdKey;
    public event KeyEventHandler OnProcessDialogKey;

    /// <summary>
    /// Same copy-then-invoke pattern as above. With no subscribers, Handled stays false and
    /// ProcessCmdKey continues with its own handling.
    /// </summary>
    protected void raise_OnProcessCmdKey(object pSender, KeyEventArgs pEventArgs)
    {
        KeyEventHandler pHandler = OnProcessCmdKey;
        if (pHandler != null)
        {
            pHandler(pSender, pEventArgs);
        }
    }

    protected void raise_OnProcessDialogKey(object pSender, KeyEventArgs pEventArgs)
    {
        KeyEventHandler pHandler = OnProcessDialogKey;
        if (pHandler != null)
        {
            pHandler(pSender, pEventArgs);
        }
    }


    /// <summary>
    /// Lets OnProcessDialogKey subscribers claim a key by setting Handled. A claimed key returns
    /// true and never reaches the base grid. Unclaimed keys, and keys whose handler throws, go to
    /// the base implementation.
    /// </summary>
    protected override bool ProcessDialogKey(Keys pKeyData)
    {
      
        try
        {


            KeyEventArgs pEventArgs = new KeyEventArgs(pKeyData);

            raise_OnProcessDialogKey(this, pEventArgs);

            if (pEventArgs.Handled)
            {
                return true;
            }
           

        }
        catch (Exception e)
        {
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

        return base.ProcessDialogKey(pKeyData);
    }

    /// <summary>
    /// Command-key pipeline, tried in this order: the global bypass m_bArrowDefaultMoves, the
    /// OnProcessCmdKey event, one-shot default keys, then custom navigation for Tab/Right and for
    /// Left. Returning true marks a key as consumed, so the base grid does not move the cell
    /// itself. Keys that match none of these, and Tab/Right/Left when there is no current cell, go
    /// to the base grid at the end.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message pMessage, Keys pKeyData)
    {
  

        try
        {
            if (m_bArrowDefaultMoves)
            {
                return base.ProcessCmdKey(ref pMessage, pKeyData);
            }

            KeyEventArgs pEventArgs = new KeyEventArgs(pKeyData);
            raise_OnProcessCmdKey(this, pEventArgs);

            if (pEventArgs.Handled)
            {
                return true;
            }
            else if (m_pArrowDefaultMoves.ContainsKey(pEventArgs))
            {
                // Removing the entry makes the registration one-shot; the next press of the same
                // keys goes through the custom handling again.
                m_pArrowDefaultMoves.Remove(pEventArgs);
                return base.ProcessCmdKey(ref pMessage, pKeyData);
            }
            else if
                (
                    pKeyData == Keys.Tab 
                    ||
                    pKeyData == Keys.Right 
                )
            {
                // The comparison is on the full KeyData, so Shift+Tab or Ctrl+Right carry modifier
                // bits and do not match; they fall through to the base grid.
                if (CurrentCell != null)
                {
                    // Scans rightwards from the next column and stops at the first visible cell
                    // that qualifies. Hidden cells are always skipped; read-only cells are skipped
                    // unless m_bArrowMovesEverywhere is set. Example: current column 1, column 2
                    // hidden, column 3 read-only, column 4 editable. With the flag false the
                    // cursor lands on 4; with it true, on 3. If no cell qualifies, the cursor
                    // stays where it is.
                    for (int i = CurrentCell.ColumnIndex + 1; i <= Columns.Count - 1; i++)
                    {
                        if (CurrentRow.Cells[i].Visible)
                        {
                            if (!CurrentRow.Cells[i].ReadOnly)
                            {
                                // If the pending edit cannot be committed, the cursor stays put
                                // and the key is still consumed. The read-only branch below moves
                                // without calling EndEdit.
                                if (!EndEdit())
                                {
                                    return true;
                                }
                                CurrentCell = this[i, CurrentRow.Index];
                                break;
                            }
                            else if (m_bArrowMovesEverywhere)
                            {
                                CurrentCell = this[i, CurrentRow.Index];
                                break;
                            }
                        }
                    }
                    // The key is consumed even when no target was found, so the base grid's own
                    // handling never runs for Tab or Right while a cell is current.
                    return true;
                }

            }
            else if (pKeyData == Keys.Left)
            {
                if (CurrentCell != null)
                {
                    // Mirror of the rightward scan. It walks from the previous column down to
                    // column 0 with the same visibility, read-only and EndEdit rules, and consumes
                    // the key whether or not a cell was found.
                    for (int i = CurrentCell.ColumnIndex - 1; i >= 0; i--)
                    {
                        if (CurrentRow.Cells[i].Visible)
                        {
                            if (!CurrentRow.Cells[i].ReadOnly)
                            {
                                if (!EndEdit())
                                {
                                    return true;
                                }
                                CurrentCell = this[i, CurrentRow.Index];
                                break;
                            }
                            else if (m_bArrowMovesEverywhere)
                            {
                                CurrentCell = this[i, CurrentRow.Index];
                                break;
                            }
                        }
                    }
                    return true;
                }
            }
        }
        catch (Exception e)
        {
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

        // Reached for keys that no branch consumed, and after an exception in the handling above.
        return base.ProcessCmdKey(ref pMessage, pKeyData);
    }


    /// <summary>
    /// Rebuilds the summary strip. With a positive delay it only restarts m_pSummaryColumnsTimer,
    /// and because the timer is stopped first, a burst of calls collapses into one pass. Example:
    /// three width changes 40ms apart with a 100ms delay give a single pass 100ms after the last
    /// one, run by OnTick with delay 0. With a zero or negative delay it re-parents the grid
    /// according to m_bSummary, then positions one label under each column.
    /// </summary>
    public void InitializeSummaryColumns(int iDelay)
    {
        try
        {

            m_pSummaryColumnsTimer.Stop();

            if (iDelay > 0)
            {
                m_pSummaryColumnsTimer.Interval = iDelay;
                m_pSummaryColumnsTimer.Start();
            }
            else
            {


                // Re-parenting happens only once the grid has a parent; the grid and the layout
                // then swap places in the parent's Controls. Adding the grid to a different
                // container raises ParentChanged, whose handler schedules another delayed pass.
                if (Parent != null)
                {
                    if (m_bSummary)
                    {
                        // The grid is moved into the layout only when it is not already there, so
                        // repeated passes do not add it again.
                        if (Parent != m_pLayout["pDataGrid"].m_pPanel)
                        {
                            Parent.Controls.Add(m_pLayout);
                            m_pLayout["pDataGrid"].Controls.Add(this);
                        }
                    }
                    else if (Parent == m_pLayout["pDataGrid"].m_pPanel)
                    {
                        // Summary has been turned off while the grid is still inside the layout.
                        // The grid goes back to the layout's parent and the layout is removed,
                        // reversing the wrap above.
                        m_pLayout.Parent.Controls.Add(this);
                        m_pLayout.Parent.Controls.Remove(m_pLayout);
                    }
                }


                CPanel.Element pPanel = m_pLayout["pSummary"];

                // Labels start at the negative horizontal scroll offset, so they stay aligned with
                // columns that have scrolled left. Example: scroll value 30, with a visible
                // 80-wide column, a hidden 50-wide column and a visible 120-wide column. The first
                // label sits at x=-30 with width 80; the hidden column's label is hidden; the
                // third sits at x=50 with width 120.
                int iLeft = -HorizontalScrollBar.Value;
                int iColumn;
                CLabel pLabel;
                for (iColumn = 0; iColumn < Columns.Count; iColumn++)
                {
                    var pColumn = Columns[iColumn];
                    pLabel = null;
                    // Labels are keyed by column name, created once and added to the pSummary
                    // cell, then reused on every later pass.
                    if (!m_pSummary.ContainsKey(pColumn.Name))
                    {
                        pLabel = new CLabel();
                        pLabel.Dock = DockStyle.None;
                        m_pSummary[pColumn.Name] = pLabel;
                        pPanel.Controls.Add(pLabel);
                    }
                    else
                    {
                        pLabel = m_pSummary[pColumn.Name];
                    }
                    if (pColumn.Visible)
                    {
                        Point pLocation = new Point(iLeft, 0);
                        pLabel.Location = pLocation;
                        pLabel.Width = pColumn.Width;
                        pLabel.Visible = true;
                        // Only TopRight alignment is copied; any other alignment leaves the
                        // label's TextAlign as it was.
                        if (pColumn.DefaultCellStyle.Alignment == DataGridViewContentAlignment.TopRight)
                        {
                            pLabel.TextAlign = ContentAlignment.TopRight;
                        }
                        iLeft += pColumn.Width;
                        // This is an exact type check, so subclasses of CDataGridViewTextBoxColumn
                        // do not get their summary font applied here. The font is assigned only
                        // when it differs from the label's current one.
                        if (pColumn.GetType() == typeof(CDataGridViewTextBoxColumn))
                        {
                            CDataGridViewTextBoxColumn pCustomColumn = pColumn as CDataGridViewTextBoxColumn;
                            if (pCustomColumn.m_pSummaryFont != null)
                            {
                                if (pLabel.Font != pCustomColumn.m_pSummaryFont)
                                {
                                    pLabel.Font = pCustomColumn.m_pSummaryFont;
                                }
                            }
                        }

                    }
                    else
                    {
                        // A hidden column keeps its label but hides it, and iLeft does not
                        // advance, so the labels after it close the gap.
                        pLabel.Visible = false;
                    }
                }


            }
        }
        catch (Exception e)
        {
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Overload with no delay, so the rebuild runs immediately without the timer.
    /// </summary>
    public void InitializeSummaryColumns()
    {
        try
        {
            InitializeSummaryColumns(0);
        }
        catch (Exception e)
        {
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Overload that passes a delay of zero.
    /// </summary>
    public void InitializeSummaryValues()
    {
        try
        {
            InitializeSummaryValues(0);

        }
        catch (Exception e)
        {
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Clears the grid's current sort by switching the sorted column to NotSortable, which drops
    /// its sorted state, and then restoring its previous SortMode so the user can still sort it.
    /// Does nothing when no column is sorted.
    /// </summary>
    public void RemoveSort()
    {
        try
        {

            if (SortedColumn != null)
            {
                var pColumn = SortedColumn;
                DataGridViewColumnSortMode iMode = pColumn.SortMode;
                pColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
                pColumn.SortMode = iMode;
            }


        }
        catch (Exception e)
        {
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void SaveScrollBarPosition()
    {
        try
        {


            // With no displayed rows this index is -1, which LoadScrollBarPosition's range check
            // rejects.
            m_iSavedScrollBarPosition = FirstDisplayedScrollingRowIndex;


        }
        catch (Exception e)
        {
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void LoadScrollBarPosition()
    {
        try
        {


            // Restores only when the saved index is still a valid row. Example: a saved 40 after a
            // reload to 25 rows is ignored, and the grid keeps its current position.
            if (
                    m_iSavedScrollBarPosition >= 0 
                    &&
                    m_iSavedScrollBarPosition <= Rows.Count - 1
                )
            {
                FirstDisplayedScrollingRowIndex = m_iSavedScrollBarPosition;
            }


        }
        catch (Exception e)
        {
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Posts the selection to the control's message queue with BeginInvoke, so CurrentCell changes
    /// after the current event handling returns rather than inside it. BeginInvoke needs the window
    /// handle to exist; without one the call fails and lands in the catch block.
    /// </summary>
    public void SelectCell(int iColumnIndex, int iRowIndex)
    {
        try
        {


            var oParameters = new object[] { iColumnIndex, iRowIndex };
            BeginInvoke(new SelectCellDelegate(SelectCellInterface), oParameters);

        }
        catch (Exception e)
        {
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Resolves the column by name and calls the index overload. An unknown name ends in the catch
    /// block.
    /// </summary>
    public void SelectCell(string sColumn, int iRowIndex)
    {
        try
        {
            SelectCell(Columns[sColumn].Index, iRowIndex);
        }
        catch (Exception e)
        {
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Target of the posted call. It assigns CurrentCell only when the requested cell is not
    /// already current, so re-selecting the current cell changes nothing. Failures are logged with
    /// the message alone, through CDebug.Debug.
    /// </summary>
    public void SelectCellInterface(int iColumnIndex, int iRowIndex)
    {
        try
        {
            if (
                    CurrentCell == null 
                    || 
                    CurrentCell.ColumnIndex != iColumnIndex 
                    || 
                    CurrentCell.RowIndex != iRowIndex
                )
            {
                CurrentCell = this[iColumnIndex, iRowIndex];
            }
            

        }
        catch (Exception e) {
            CDebug.Debug(e.Message);
                   
        }
    }

    /// <summary>
    /// Builds the clipboard text for a copy. If exactly one row is selected and it is the current
    /// row: while a text-box editor is active, only its selected text is copied (an empty
    /// DataObject if nothing is selected); other editors log their type and fall back to the base;
    /// outside edit mode, the current cell's value is copied. If several rows are selected, a
    /// tab-separated table with a header line is built. Every other case, and any error, uses the
    /// base grid's content.
    /// </summary>
    public override DataObject GetClipboardContent() {

        
        try
        {
            if (SelectedRows.Count == 1 && CurrentRow != null && CurrentCell != null && SelectedRows[0] == CurrentRow)
            {
                // odberemo selektirane celice
                if (CurrentCell.IsInEditMode)
                {
                    // These are exact type comparisons, so the stock editor and
                    // CDataGridViewTextBoxEditingControl each need their own branch.
                    if (EditingControl.GetType() == typeof(DataGridViewTextBoxEditingControl))
                    {
                        string sSelectedText = (EditingControl as DataGridViewTextBoxEditingControl).SelectedText;
                        DataObject pDataObject = new DataObject();

                        if (sSelectedText != null && ! sSelectedText.Equals(""))
                        {
                            pDataObject.SetText(sSelectedText);
                        }

                        return pDataObject;
                    }
                    else if (EditingControl.GetType() == typeof(CDataGridViewTextBoxEditingControl))
                    {
                        string sSelectedText = (EditingControl as CDataGridViewTextBoxEditingControl).SelectedText;
                        DataObject pDataObject = new DataObject();

                        if (sSelectedText != null && !sSelectedText.Equals(""))
                        {
                            pDataObject.SetText(sSelectedText);
                        }

                        return pDataObject;
                    }
                    else
                    {
                        
                        CDebug.Debug(EditingControl.GetType().ToString());
                    }
                }
                else
                {
                    DataObject pDataObject = new DataObject();
                    // This case uses the raw Value, so translations and custom formats applied in
                    // OnCellFormatting are not reflected here, unlike the multi-row case below.
                    pDataObject.SetText(CurrentCell.Value.ToString());
                    return pDataObject;
                }
            }
            else if (SelectedRows.Count > 1)
            {
                // Example for visible columns Item and Qty with two selected rows:
                // "Item\tQty\r\nApple\t3\r\nPear\t5\r\n". There is one header line, a tab between
                // cells, and a CRLF after every line, including the last.
                StringBuilder sData = new StringBuilder();
                bool bFirstColumn = true;
   

                // Hidden columns are skipped in both the header and the body, so the table has
                // only the visible columns.
                for (int iColumnIndex = 0; iColumnIndex < Columns.Count; iColumnIndex++)
                {

                    DataGridViewColumn pColumn = Columns[iColumnIndex];

                    if (!pColumn.Visible)
                    {
                        continue;

                    }

                    if (!bFirstColumn)
                    {
                        sData.Append("\t");

                    }
                    string sHeaderText = pColumn.HeaderText;

                    // Text containing a newline is wrapped in double quotes. Double quotes inside
                    // the text are replaced by a typographic quote, so none of them closes the
                    // wrapper early.
                    if (sHeaderText.Contains("\n"))
                    {
                        sData.Append("\"");
                        sData.Append(sHeaderText.Replace("\"", "“"));
                        sData.Append("\"");
                    }
                    else {
                        sData.Append(sHeaderText);
                    }

                    if (bFirstColumn)
                    {
                        bFirstColumn = false;

                    }
                }

                sData.Append("\r\n");

                // Rows come out in grid order, not in the order they were selected, and only rows
                // whose Selected flag is set are written.
                for (int iRowIndex = 0; iRowIndex < Rows.Count; iRowIndex++)
                {

                    DataGridViewRow pRow = Rows[iRowIndex];

                    if (!pRow.Selected)
                    {
                        continue;

                    }

          
                    // Suppresses the tab before the first visible cell of each row, as
                    // bFirstColumn does for the header.
                    bool bSkipFirstColumn = true;

                    for (int iColumnIndex = 0; iColumnIndex < Columns.Count; iColumnIndex++)
                    {

                        DataGridViewColumn pColumn = Columns[iColumnIndex];

                        if (!pColumn.Visible)
                        {
                            continue;

                        }

                        DataGridViewCell pCell = pRow.Cells[iColumnIndex];

                        if (!bSkipFirstColumn)
                        {
                            sData.Append("\t");

                        }



                        string sValue = null;

                        // Uses FormattedValue, so translated or custom-formatted values are copied
                        // as displayed. A null formatted value leaves the cell empty between its
                        // tabs.
                        object iValue = pCell.FormattedValue;

                        if (iValue != null)
                        {
                            sValue = iValue.ToString();

                            if (sValue.Contains("\n"))
                            {
                                sData.Append("\"");
                                sData.Append(sValue.Replace("\"", "“"));
                                sData.Append("\"");
                            }
                            else
                            {
                                sData.Append(sValue);
                            }
                        }

                        if (bSkipFirstColumn)
                        {
                            bSkipFirstColumn = false;

                        }
                    }

                    sData.Append("\r\n");

                }
                DataObject pDataObject = new DataObject();
                pDataObject.SetText(sData.ToString());
                return pDataObject;



            }
        }
        catch (Exception e)
        {
            CDebug.Debug(e.Message);
                   
        }


        // Reached when neither case applied, when the editor was of another type, or after an
        // exception was logged.
        return base.GetClipboardContent();
    }

 



    /// <summary>
    /// Ignores header clicks (negative row or column index). A right click moves the current cell
    /// to the cell under the mouse only when fewer than two rows are selected and the pending edit
    /// commits, so a multi-row selection survives a right click. With touch enabled, the press also
    /// starts the long-press timer.
    /// </summary>
    public void OnCellMouseDown(object pSender, DataGridViewCellMouseEventArgs pEventArgs)
    {
        try
        {

   
            // Header click
            if (pEventArgs.RowIndex < 0)
            {
                return;
            }


            // Header click
            if (pEventArgs.ColumnIndex < 0)
            {
                return;
            }



            if (pEventArgs.Button == MouseButtons.Right && SelectedRows.Count < 2)
            {
                if(EndEdit()) { 
                    CurrentCell = this[pEventArgs.ColumnIndex, pEventArgs.RowIndex];
                }

            }

            // OnCellMouseUp, OnCellMouseLeave, OnCellDoubleClick and OnDoubleClick stop the timer.
            // If none of them does so in time, OnTick opens the context menu.
            if (m_bTouchEnabled)
            {
                m_pMouseTimer.Interval = DATAGRID_MOUSETIMER;
                m_pMouseTimer.Start();
            }


        }
        catch (Exception e) {

            string sMessage;
            sMessage = e.Message + "("+e.StackTrace+")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }


    /// <summary>
    /// Releasing the button over a data cell cancels a pending long press. A release reported for a
    /// header cell returns before reaching the stop.
    /// </summary>
    public void OnCellMouseUp(object pSender, DataGridViewCellMouseEventArgs pEventArgs)
    {
        try
        {
            // Header click
            if (pEventArgs.RowIndex < 0)
            {
                return;
            }


            // Header click
            if (pEventArgs.ColumnIndex < 0)
            {
                return;
            }

            if (m_pMouseTimer.Enabled)
            {
                m_pMouseTimer.Stop();
            }

        }
        catch (Exception e)
        {

            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }


    }

    /// <summary>
    /// Moving off the cell cancels a pending long press, so a press that drags away does not open
    /// the menu.
    /// </summary>
    public void OnCellMouseLeave(object pSender, DataGridViewCellEventArgs pEventArgs)
    {
        try
        {


            if (m_pMouseTimer.Enabled)
            {
                m_pMouseTimer.Stop();
            }

        }
        catch (Exception e)
        {

            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }


    }


    /// <summary>
    /// Applies only to the exact CDataGridViewTextBoxEditingControl type. It gives the editor a
    /// border and multiline mode, docks it to fill the cell, and sets a white background in the
    /// editing cell style.
    /// </summary>
    public void OnEditingControlShowing(object pSender, DataGridViewEditingControlShowingEventArgs pEventArgs)
    {
        try
        {
            if (pEventArgs.Control.GetType() == typeof(CDataGridViewTextBoxEditingControl))
            {
                CDataGridViewTextBoxEditingControl pTextBox = pEventArgs.Control as CDataGridViewTextBoxEditingControl;
                pTextBox.BorderStyle = BorderStyle.FixedSingle;
                pTextBox.Multiline = true;
                pTextBox.Dock = DockStyle.Fill;
                pEventArgs.CellStyle.BackColor = Color.White;
            }

        }
        catch (Exception e)
        {

            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }


    /// <summary>
    /// Puts editable cells straight into edit mode on entry; BeginEdit(true) selects all existing
    /// text. Only the column's ReadOnly flag is checked here. The inner catch handles BeginEdit
    /// failures and passes the report only to CDebug.Write and CDebug.SendMail, so these failures
    /// never reach the outer handler or its CDebug.Show call.
    /// </summary>
    public void OnCellEnter(object pSender, DataGridViewCellEventArgs pEventArgs)
    {
        try
        {
            if (pEventArgs.ColumnIndex < 0 || pEventArgs.RowIndex < 0) { return; }
            DataGridViewColumn pColumn = Columns[pEventArgs.ColumnIndex];
            if (!pColumn.ReadOnly)
            {
                try
                {
                    BeginEdit(true);
                }
                catch (Exception e1) {
                    string sMessage;
                    sMessage = e1.Message + "(" + e1.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                }
            }
        }
        catch (Exception e)
        {

            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Display formatting for the exact CDataGridViewTextBoxColumn type. A non-null value is first
    /// looked up in m_pTranslates. When that table exists, the format provider is never consulted,
    /// and if the lookup returns null the value is left as it is. Without a table,
    /// m_pFormatProvider.Format receives the column's m_sFormat and the cell style's
    /// FormatProvider. Setting FormattingApplied tells the grid not to format the value again.
    /// </summary>
    public void OnCellFormatting(object pSender, DataGridViewCellFormattingEventArgs pEventArgs)
    {

        try
        {
            if (Columns[pEventArgs.ColumnIndex].GetType() == typeof(CDataGridViewTextBoxColumn))
            {
                CDataGridViewTextBoxColumn pColumn = Columns[pEventArgs.ColumnIndex] as CDataGridViewTextBoxColumn;
                if (pEventArgs.Value != null)
                {
                    if (pColumn.m_pTranslates != null)
                    {
                        if (pColumn.m_pTranslates[pEventArgs.Value] != null)
                        {
                            pEventArgs.Value = pColumn.m_pTranslates[pEventArgs.Value];
                            pEventArgs.FormattingApplied = true;
                        }
                    }
                    else if (pColumn.m_pFormatProvider != null)
                    {
                        pEventArgs.Value = pColumn.m_pFormatProvider.Format(pColumn.m_sFormat, pEventArgs.Value, pColumn.DefaultCellStyle.FormatProvider);
                        pEventArgs.FormattingApplied = true;
                    }
                }
            }
        }
        catch (Exception e)
        {

            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }


    }

    /// <summary>
    /// Shows an error message through CDebug.Show, reverts the cell with CancelEdit, and sets
    /// ThrowException to false so the grid neither throws the exception nor shows its default error
    /// dialog.
    /// </summary>
    public void OnDataError(object pSender, DataGridViewDataErrorEventArgs pEventArgs)
    {
        try
        {


            CDebug.Show("Napačen vnos.", CDebug.Error);

            CancelEdit();

            pEventArgs.ThrowException = false;
 


        }
        catch (Exception e)
        {

            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Schedules a delayed summary pass whenever the grid gets a new parent, including the moves
    /// InitializeSummaryColumns itself makes into and out of m_pLayout.
    /// </summary>
    public void OnParentChanged(object pSender, EventArgs pEventArgs)
    {
        try
        {


            InitializeSummaryColumns(DATAGRID_SUMMARYCOLUMNSDELAY);


        }
        catch (Exception e)
        {

            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Records summary-flagged columns by name before scheduling the layout pass. Columns of any
    /// other type are not recorded.
    /// </summary>
    public void OnColumnAdded(object pSender, DataGridViewColumnEventArgs pEventArgs)
    {
        try
        {

            if (pEventArgs.Column.GetType() == typeof(CDataGridViewTextBoxColumn))
            {
                CDataGridViewTextBoxColumn pColumn = pEventArgs.Column as CDataGridViewTextBoxColumn;
                if (pColumn.m_bSummary)
                {
                    string sColumn = pColumn.Name;
                    m_aSummaryColumns.Add(sColumn);
                }
            }

            InitializeSummaryColumns(DATAGRID_SUMMARYCOLUMNSDELAY);



        }
        catch (Exception e)
        {


            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// A width change shifts every label to its right, so a delayed pass repositions them.
    /// </summary>
    public void OnColumnWidthChanged(object pSender, DataGridViewColumnEventArgs pEventArgs)
    {
        try
        {

            InitializeSummaryColumns(DATAGRID_SUMMARYCOLUMNSDELAY);


        }
        catch (Exception e)
        {
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }


    /// <summary>
    /// Fires for vertical and horizontal scrolling alike. The delayed pass re-reads
    /// HorizontalScrollBar.Value, the starting offset for the labels.
    /// </summary>
    public void OnScroll(object pSender, ScrollEventArgs pEventArgs)
    {
        try
        {

            InitializeSummaryColumns(DATAGRID_SUMMARYCOLUMNSDELAY);
              


        }
        catch (Exception e)
        {

            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Refreshes the summary values after DATAGRID_SUMMARYVALUESDELAY. The method is virtual, and
    /// the handler was subscribed through this instance, so an override in a derived grid is what
    /// runs.
    /// </summary>
    public virtual void OnSelectionChanged(object pSender, EventArgs pEventArgs)
    {
        try
        {



                InitializeSummaryValues(DATAGRID_SUMMARYVALUESDELAY);
             


        }
        catch (Exception e)
        {

            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Shared tick handler for all three timers, dispatched by comparing the sender with each
    /// field. Each branch stops its timer first, so each timer fires once per start. The mouse
    /// branch shows ContextMenuStrip at the current cursor position, if one is assigned; the other
    /// two branches run the zero-delay summary passes.
    /// </summary>
    public void OnTick(object pSender, EventArgs pEventArgs)
    {
        try
        {


            if (pSender == m_pMouseTimer)
            {
                m_pMouseTimer.Stop();
                

                if (ContextMenuStrip != null)
                {
                    Point pMouse = System.Windows.Forms.Cursor.Position;
                    ContextMenuStrip.Show(pMouse);
                }

                return;
            }
            else if (pSender == m_pSummaryColumnsTimer)
            {
                m_pSummaryColumnsTimer.Stop();
                InitializeSummaryColumns(0);
                return;
            }
            else if (pSender == m_pSummaryValuesTimer)
            {
                m_pSummaryValuesTimer.Stop();
                InitializeSummaryValues(0);
                return;
            }




         
        }
        catch (Exception e)
        {

            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// A double click on a cell cancels a pending long press, so the menu does not open after the
    /// click.
    /// </summary>
    public void OnCellDoubleClick(object pSender, DataGridViewCellEventArgs pEventArgs)
    {

        try
        {
            if (m_pMouseTimer.Enabled)
            {
                m_pMouseTimer.Stop();
            }
        }
        catch (Exception e)
        {

            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Control-level double click cancels a pending long press in the same way.
    /// </summary>
    public void OnDoubleClick(object pSender, EventArgs pEventArgs)
    {
        try {
            if (m_pMouseTimer.Enabled)
            {
                m_pMouseTimer.Stop();
            }
        }
        catch (Exception e)
        {

            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// A check box cell's new value is not committed by the click itself. Committing it here makes
    /// the value change at once, which raises CellValueChanged and so schedules a summary-values
    /// refresh. Only the two exact check box column types are handled.
    /// </summary>
    public void OnCellContentClick(object pSender, DataGridViewCellEventArgs pEventArgs)
    {
        try
        {
            if (pEventArgs.RowIndex < 0)
            {
                return;
            }


            if (pEventArgs.ColumnIndex < 0)
            {
                return;
            }

            DataGridViewColumn pColumn = Columns[pEventArgs.ColumnIndex];
            if (
                pColumn.GetType() == typeof(DataGridViewCheckBoxColumn) ||
                pColumn.GetType() == typeof(CDataGridViewCheckBoxColumn)
               )
            {
                CommitEdit(DataGridViewDataErrorContexts.Commit);
            }

     

        }
        catch (Exception e)
        {

            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Applies the same immediate commit to content double clicks on check box columns.
    /// </summary>
    public void OnCellContentDoubleClick(object pSender, DataGridViewCellEventArgs pEventArgs)
    {
        try
        {
            if (pEventArgs.RowIndex < 0)
            {
                return;
            }


            if (pEventArgs.ColumnIndex < 0)
            {
                return;
            }

            DataGridViewColumn pColumn = Columns[pEventArgs.ColumnIndex];
            if (
                pColumn.GetType() == typeof(DataGridViewCheckBoxColumn) ||
                pColumn.GetType() == typeof(CDataGridViewCheckBoxColumn)
               )
            {
                CommitEdit(DataGridViewDataErrorContexts.Commit);
            }



        }
        catch (Exception e)
        {

            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Every committed cell value change schedules a summary-values refresh after
    /// DATAGRID_SUMMARYVALUESDELAY.
    /// </summary>
    public void OnCellValueChanged(object pSender, DataGridViewCellEventArgs pEventArgs)
    {
        try
        {
       
            InitializeSummaryValues(DATAGRID_SUMMARYVALUESDELAY);
            


        }
        catch (Exception e)
        {

            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
}
