/*
 * A Panel that, once unlocked, lets the user drag its edges to resize it and grab the midpoint of
 * any edge to move it inside its parent, while a locked panel ignores all of this. OnMouseDown
 * picks a MoveType from where the press lands and records the starting mouse position, location
 * and size. OnMouseMove shows the matching cursor and, while the button is held, recomputes the
 * bounds from those starting values. OnMouseUp ends the drag. Children added later forward their
 * presses, so clicking one brings the panel to front, and Place sets the starting bounds from
 * saved XML attributes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;

class CMovableControl : Panel
{
    // flags
    public bool p_bLocked;
    /// <summary>
    /// True only between a press on the unlocked panel itself and the next MouseUp; OnMouseMove
    /// changes geometry only while it is set.
    /// </summary>
    public bool m_bMouseDown;

    // control geometry
    public Point m_pInitialMousePosition;
    /// <summary>
    /// Size, location and screen mouse position captured at press time, so each drag step is
    /// computed as start value plus total mouse travel rather than added to the bounds left by the
    /// previous step.
    /// </summary>
    public Size m_pInitialSize;
    public Point m_pInitialLocation;

    // control cursor and movement type enum
    public enum MoveType
    {
        /// <summary>
        /// Values are Left 1, Right 2, Top 4, Bottom 8 and All 16. A corner combines two edge
        /// flags, e.g. Top|Left = 5, and OnMouseMove tests each flag on its own, so a corner
        /// resizes in both directions. All means move, not resize, and is only ever assigned alone.
        /// </summary>
        None = 0, All = 16, Top = (1 << 2), Right = (1 << 1), Left = (1 << 0), Bottom = (1 << 3)
    }
    /// <summary>
    /// Set in OnMouseDown and reset to None in OnMouseUp; None matches no flag, so a held button
    /// then does nothing.
    /// </summary>
    public MoveType m_iMoveType;
    /// <summary>
    /// Puts pControl where pPosition (iLeft, iTop, iWidth, iHeight, as a page saved it) says, or at
    /// pDefault when nothing whole is saved.
    /// </summary>
    public static void Place(Control pControl, XmlElement pPosition, Rectangle pDefault)
    {
        // All four attributes must be non-empty (GetAttribute returns an empty string for a
        // missing one); if even one is absent the whole default rectangle is used, not just that
        // coordinate.
        if (pPosition != null && pPosition.GetAttribute("iLeft") != "" && pPosition.GetAttribute("iTop") != "" && pPosition.GetAttribute("iWidth") != "" && pPosition.GetAttribute("iHeight") != "")
        {
            // Each attribute is converted with CXml.XmlToObj and cast to int, and all four are
            // applied together through Bounds.
            pControl.Bounds = new Rectangle((int)CXml.XmlToObj(typeof(int), pPosition.GetAttribute("iLeft")), (int)CXml.XmlToObj(typeof(int), pPosition.GetAttribute("iTop")), (int)CXml.XmlToObj(typeof(int), pPosition.GetAttribute("iWidth")), (int)CXml.XmlToObj(typeof(int), pPosition.GetAttribute("iHeight")));
        }
        else
        {
            pControl.Bounds = pDefault;
        }
    }
    public CMovableControl()
    {
        try
        {
            // Assigned through the property rather than p_bLocked so the locked look is applied at
            // construction; new panels start locked.
            m_bLocked = true;
            // Press, move and release drive the drag, while MouseLeave only restores the cursor.
            MouseDown += new System.Windows.Forms.MouseEventHandler(OnMouseDown);
            MouseMove += new System.Windows.Forms.MouseEventHandler(OnMouseMove);
            MouseUp += new System.Windows.Forms.MouseEventHandler(OnMouseUp);
            MouseLeave += new System.EventHandler(OnMouseLeave);
            // Hooks each child as it is added so a press on a child also reaches OnMouseDown.
            ControlAdded += new ControlEventHandler(OnControlAdded);
        }
        catch (Exception e)
        {
            // Builds a report from the exception's message and stack plus the current call stack
            // and hands it to each CDebug channel. The same block ends every handler here, so
            // errors are reported and swallowed instead of leaving a UI event.
            string m = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(m);
            CDebug.Write(m);
            CDebug.SendMail("Debug report", m);
            CDebug.Show(m, CDebug.Error);
        }
    }
    /// <summary>
    /// Its try block holds no statements; Dispose(true) calls it before disposing the base Panel.
    /// </summary>
    private void FinalRelease()
    {
        try
        {
        }
        catch (Exception e)
        {
            string m = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(m);
            CDebug.Write(m);
            CDebug.SendMail("Debug report", m);
            CDebug.Show(m, CDebug.Error);
        }
    }

    // flags
    public bool m_bLocked
    {
        get
        {
            try
            {
            }
            catch (Exception e)
            {
                string m = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

                CDebug.Debug(m);
                CDebug.Write(m);
                CDebug.SendMail("Debug report", m);
                CDebug.Show(m, CDebug.Error);
            }
            return p_bLocked;
        }
        set
        {
            try
            {
                // The flag is stored before restyling. Code that writes p_bLocked directly changes
                // the behaviour without changing the look.
                p_bLocked = value;
                if (value == true)
                {
                    BorderStyle = BorderStyle.None;
                    Padding = new Padding(0);
                    BackColor = Color.White;
                }
                else
                {
                    // Unlocked look: single border, 5 px padding and light grey background mark
                    // the panel as editable.
                    BorderStyle = BorderStyle.FixedSingle;
                    Padding = new Padding(5);
                    BackColor = Color.LightGray;
                }
            }
            catch (Exception e)
            {
                string m = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

                CDebug.Debug(m);
                CDebug.Write(m);
                CDebug.SendMail("Debug report", m);
                CDebug.Show(m, CDebug.Error);
            }
        }
    }

    // mouse events handlers
    public void OnMouseDown(object pSender, MouseEventArgs MouseEvent)
    {
        try
        {
            // Runs for presses on the panel and on any child hooked in OnControlAdded, so either
            // one raises the panel above its siblings.
            BringToFront();

            // Only a press on the panel itself can start a drag; a press on a child stops after
            // BringToFront.
            if (pSender == (object)this)
            {
                if (m_bLocked == true)
                {
                    return;
                }

                // Screen coordinates are used, not MouseEvent.Location, because the panel moves
                // during the drag and client coordinates would shift with it.
                m_pInitialMousePosition = Control.MousePosition;
                m_pInitialLocation = Location;
                m_pInitialSize = Size;
                m_bMouseDown = true;

                // Zones are tested in order: left band (x ≤ 10), then right band, then top and
                // bottom bands, so on a panel 20 px wide or less the left band wins. Corners are
                // the 10 px squares, and the middle ±10 px of an edge is the move handle. Example
                // on a 200×100 panel: (5,50) lies in 40–60 around Height/2 = 50, giving All;
                // (5,20) gives Left; (195,95) gives Bottom|Right.
                if (MouseEvent.Location.X <= 10)
                {
                    if (MouseEvent.Location.Y <= 10)
                    {
                        m_iMoveType = MoveType.Top | MoveType.Left;
                    }
                    else
                    {
                        if (Height - MouseEvent.Location.Y <= 10)
                        {
                            m_iMoveType = MoveType.Bottom | MoveType.Left;
                        }
                        else
                        {
                            if (MouseEvent.Location.Y >= Height / 2 - 10 && MouseEvent.Location.Y <= Height / 2 + 10)
                            {
                                m_iMoveType = MoveType.All;
                            }
                            else
                            {
                                m_iMoveType = MoveType.Left;
                            }
                        }
                    }
                }
                else
                {
                    if (Width - MouseEvent.Location.X <= 10)
                    {
                        if (MouseEvent.Location.Y <= 10)
                        {
                            m_iMoveType = MoveType.Top | MoveType.Right;
                        }
                        else
                        {
                            if (Height - MouseEvent.Location.Y <= 10)
                            {
                                m_iMoveType = MoveType.Bottom | MoveType.Right;
                            }
                            else
                            {
                                if (MouseEvent.Location.Y >= Height / 2 - 10 && MouseEvent.Location.Y <= Height / 2 + 10)
                                {
                                    m_iMoveType = MoveType.All;
                                }
                                else
                                {
                                    m_iMoveType = MoveType.Right;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (MouseEvent.Location.Y <= 10)
                        {
                            if (MouseEvent.Location.X >= Width / 2 - 10 && MouseEvent.Location.X <= Width / 2 + 10)
                            {
                                m_iMoveType = MoveType.All;
                            }
                            else
                            {
                                m_iMoveType = MoveType.Top;
                            }
                        }
                        else
                        {
                            if (Height - MouseEvent.Location.Y <= 10)
                            {
                                if (MouseEvent.Location.X >= Width / 2 - 10 && MouseEvent.Location.X <= Width / 2 + 10)
                                {
                                    m_iMoveType = MoveType.All;
                                }
                                else
                                {
                                    m_iMoveType = MoveType.Bottom;
                                }
                            }
                            else
                            {
                                // Interior press: m_bMouseDown is still set, but None matches no
                                // flag, so moving does nothing until release.
                                m_iMoveType = MoveType.None;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            string m = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(m);
            CDebug.Write(m);
            CDebug.SendMail("Debug report", m);
            CDebug.Show(m, CDebug.Error);
        }
    }
    public void OnMouseMove(object pSender, MouseEventArgs MouseEvent)
    {
        try
        {
            // A locked panel neither changes the cursor nor moves.
            if (m_bLocked == true)
            {
                return;
            }

            // mouse cursor
            if (MouseEvent.Location.X <= 10)
            {
                // Uses the same zone tests as OnMouseDown, so the cursor previews what a press
                // here would do. Change thresholds in both trees together.
                if (MouseEvent.Location.Y <= 10)
                {
                    Cursor = Cursors.SizeNWSE;
                }
                else
                {
                    if (Height - MouseEvent.Location.Y <= 10)
                    {
                        // The bottom-left corner gets the diagonal running from lower left to
                        // upper right, as does the top-right corner.
                        Cursor = Cursors.SizeNESW;
                    }
                    else
                    {
                        if (MouseEvent.Location.Y >= Height / 2 - 10 && MouseEvent.Location.Y <= Height / 2 + 10)
                        {
                            Cursor = Cursors.SizeAll;
                        }
                        else
                        {
                            Cursor = Cursors.SizeWE;
                        }
                    }
                }
            }
            else
            {
                if (Width - MouseEvent.Location.X <= 10)
                {
                    if (MouseEvent.Location.Y <= 10)
                    {
                        Cursor = Cursors.SizeNESW;
                    }
                    else
                    {
                        if (Height - MouseEvent.Location.Y <= 10)
                        {
                            Cursor = Cursors.SizeNWSE;
                        }
                        else
                        {
                            if (MouseEvent.Location.Y >= Height / 2 - 10 && MouseEvent.Location.Y <= Height / 2 + 10)
                            {
                                Cursor = Cursors.SizeAll;
                            }
                            else
                            {
                                Cursor = Cursors.SizeWE;
                            }
                        }
                    }
                }
                else
                {
                    if (MouseEvent.Location.Y <= 10)
                    {
                        if (MouseEvent.Location.X >= Width / 2 - 10 && MouseEvent.Location.X <= Width / 2 + 10)
                        {
                            Cursor = Cursors.SizeAll;
                        }
                        else
                        {
                            Cursor = Cursors.SizeNS;
                        }
                    }
                    else
                    {
                        if (Height - MouseEvent.Location.Y <= 10)
                        {
                            if (MouseEvent.Location.X >= Width / 2 - 10 && MouseEvent.Location.X <= Width / 2 + 10)
                            {
                                Cursor = Cursors.SizeAll;
                            }
                            else
                            {
                                Cursor = Cursors.SizeNS;
                            }
                        }
                        else
                        {
                            Cursor = Cursors.Default;
                        }
                    }
                }
            }

            // Geometry changes only while the button is held, but the cursor above updates on
            // every move.
            if (m_bMouseDown == true)
            {
                // Move: the new position is start position plus total travel, first raised to 0
                // and then pulled back so the right edge fits the parent's width. Example: start
                // Left 100, Width 200, Parent.Width 500, travel +250 gives 350; 350+200 > 500, so
                // Left becomes 300.
                if ((m_iMoveType & MoveType.All) == MoveType.All)
                {
                    int iOffsetX = Control.MousePosition.X - m_pInitialMousePosition.X;
                    int iLeft = m_pInitialLocation.X + iOffsetX;
                    if (iLeft < 0)
                    {
                        iLeft = 0;
                    }
                    if (iLeft + Width > Parent.Width)
                    {
                        iLeft = Parent.Width - Width;
                    }
                    Left = iLeft;

                    int iOffsetY = Control.MousePosition.Y - m_pInitialMousePosition.Y;
                    int iTop = m_pInitialLocation.Y + iOffsetY;
                    if (iTop < 0)
                    {
                        iTop = 0;
                    }
                    if (iTop + Height > Parent.Height)
                    {
                        iTop = Parent.Height - Height;
                    }
                    Top = iTop;
                }
                // Right edge: width grows with travel and is capped at the parent's width measured
                // from the current Left, then raised to at least 50. The minimum is applied last
                // and wins over the cap. Example: Left 100, start width 200, travel +300 gives
                // 500, capped to 400 in a 500-wide parent.
                if ((m_iMoveType & MoveType.Right) == MoveType.Right)
                {
                    int iOffset = Control.MousePosition.X - m_pInitialMousePosition.X;
                    int iWidth = m_pInitialSize.Width + iOffset;
                    if (Left + iWidth > Parent.Width)
                    {
                        iWidth = Parent.Width - Left;
                    }
                    if (iWidth < 50)
                    {
                        iWidth = 50;
                    }
                    Width = iWidth;                       
                }
                // Left edge: left and width move in opposite directions so the right edge stays at
                // its start position. Overshoot past 0 is taken back out of the width, and below
                // 50 px the left edge is pushed back instead. Example: start Left 100, Width 200,
                // travel +180 gives Left 280, Width 20, then Left 250, Width 50, with the right
                // edge still at 300.
                if ((m_iMoveType & MoveType.Left) == MoveType.Left)
                {
                    int iOffset = Control.MousePosition.X - m_pInitialMousePosition.X;

                    int iLeft = m_pInitialLocation.X + iOffset;
                    int iWidth = m_pInitialSize.Width - iOffset;
                    if (iLeft < 0)
                    {
                        iWidth += iLeft;
                        iLeft = 0;
                    }
                    if (iWidth < 50)
                    {
                        iLeft += iWidth - 50;
                        iWidth = 50;
                    }

                    Left = iLeft;
                    Width = iWidth;
                }
                // The bottom edge mirrors the right edge: capped at the parent's height from the
                // current Top, then at least 50.
                if ((m_iMoveType & MoveType.Bottom) == MoveType.Bottom)
                {
                    int iOffset = Control.MousePosition.Y - m_pInitialMousePosition.Y;
                    int iHeight = m_pInitialSize.Height + iOffset;
                    if (Top + iHeight > Parent.Height)
                    {
                        iHeight = Parent.Height - Top;
                    }
                    if (iHeight < 50)
                    {
                        iHeight = 50;
                    }
                    Height = iHeight;
                }
                // The top edge mirrors the left edge and keeps the bottom fixed. Overshoot above 0
                // shortens the height, and a height under 50 moves Top up so the bottom edge stays
                // put.
                if ((m_iMoveType & MoveType.Top) == MoveType.Top)
                {
                    int iOffset = Control.MousePosition.Y - m_pInitialMousePosition.Y;

                    int iTop = m_pInitialLocation.Y + iOffset;
                    int iHeight = m_pInitialSize.Height - iOffset;
                    if (iTop < 0)
                    {
                        iHeight += iTop;
                        iTop = 0;
                    }
                    if (iHeight < 50)
                    {
                        iTop += iHeight - 50;
                        iHeight = 50;
                    }
                    Top = iTop;
                    Height = iHeight;
                }
            }
        }
        catch (Exception e)
        {
            string m = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(m);
            CDebug.Write(m);
            CDebug.SendMail("Debug report", m);
            CDebug.Show(m, CDebug.Error);
        }
    }
    public void OnMouseUp(object pSender, MouseEventArgs MouseEvent)
    {
        try
        {
            // Ends the drag on any release over the panel, even when no drag started.
            m_bMouseDown = false;
            m_iMoveType = MoveType.None;
        }
        catch (Exception e)
        {
            string m = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(m);
            CDebug.Write(m);
            CDebug.SendMail("Debug report", m);
            CDebug.Show(m, CDebug.Error);
        }
    }
    public void OnMouseLeave(object pSender, EventArgs Event)
    {
        try
        {
            // Restores the cursor OnMouseMove may have changed; the drag state is not touched
            // here.
            Cursor = Cursors.Default;
        }
        catch (Exception e)
        {
            string m = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(m);
            CDebug.Write(m);
            CDebug.SendMail("Debug report", m);
            CDebug.Show(m, CDebug.Error);
        }
    }
    public void OnControlAdded(object pSender, ControlEventArgs Event)
    {
        try
        {
            // Only MouseDown is forwarded. The sender is then the child, not the panel, so such
            // presses bring the panel to front but start no drag.
            Event.Control.MouseDown += new System.Windows.Forms.MouseEventHandler(OnMouseDown);
        }
        catch (Exception e)
        {
            string m = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(m);
            CDebug.Write(m);
            CDebug.SendMail("Debug report", m);
            CDebug.Show(m, CDebug.Error);
        }
    }

    // disposal
    protected override void Dispose(bool bDispose)
    {
        // On an explicit dispose FinalRelease runs first, and the finally ensures the base Panel
        // is disposed even if it throws; from a finalizer only the base is released.
        if (bDispose)
        {
            try
            {
                FinalRelease();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
