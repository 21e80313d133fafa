/*
 * Covers its parent with a darkened copy of the sibling controls that lie beneath it. Each paint
 * renders every other child of the parent that overlaps the panel into a parent-sized bitmap,
 * draws it shifted into the panel's own coordinates, then fills the panel with black at an alpha
 * taken from the shade percentage. Becoming visible brings the panel to the front and repaints it,
 * and changing the percentage also repaints. Every member passes any exception to CDebug and does
 * not rethrow it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

class COverlayPanel : Panel
{
    /// <summary>
    /// Backing field for m_iShadePercent, the opacity of the black layer in percent. Nothing clamps
    /// it: a value over 100 gives OnPaint an alpha above 255, Color.FromArgb then throws, and the
    /// catch reports it.
    /// </summary>
    private int p_iShadePercent;

    public COverlayPanel()
    {
        try
        {
            Dock = DockStyle.Fill;
            // Assigned through the property, so it also invalidates. At 60 the paint alpha is 60 *
            // 255 / 100 = 153.
            this.m_iShadePercent = 60;
            this.VisibleChanged += new System.EventHandler(OnVisibleChanged);
        }
        catch (Exception e)
        {
            String s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }

    /// <summary>
    /// The getter's try block is empty, so it only returns the field. The setter stores the value
    /// and invalidates so the next paint uses it.
    /// </summary>
    public int m_iShadePercent
    {
        get
        {
            try
            {
            }
            catch (Exception e)
            {
                String s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
            return p_iShadePercent;
        }
        set
        {
            try
            {
                p_iShadePercent = value;
                Invalidate();
            }
            catch (Exception e)
            {
                String s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
        }
    }

    private void OnVisibleChanged(object sender, System.EventArgs args)
    {
        try
        {
            if (Visible)
            {
                // Moving to the top of the z-order lets the panel draw over its siblings instead
                // of behind them.
                BringToFront();
                Invalidate();
            }
        }
        catch (Exception e)
        {
            String s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        try
        {
            // With no parent there is nothing to copy or size the bitmap from, so the paint ends
            // without drawing.
            if (Parent == null)
            {
                return;
            }
            // Integer arithmetic truncates: 0 leaves the backdrop unshaded, 50 gives 127, and 100
            // gives 255, solid black.
            int iAlpha = m_iShadePercent * 255 / 100;
            // A new bitmap the size of the parent is built on every paint and disposed once drawn.
            Bitmap pImage = new Bitmap(Parent.Width, Parent.Height);
            foreach (System.Windows.Forms.Control pControl in Parent.Controls)
            {
                // The overlay leaves itself out of its own backdrop.
                if (pControl != this)
                {
                    // Both rectangles are in the parent's coordinates, so only siblings that
                    // actually sit under the overlay get drawn.
                    if (pControl.Bounds.IntersectsWith(Bounds))
                    {
                        Rectangle pRectangle = pControl.Bounds;
                        // Each sibling is drawn at its own position in the parent, so the bitmap
                        // matches the parent's layout.
                        pControl.DrawToBitmap(pImage, pRectangle);
                    }
                }
            }
            // Shifting by -Left, -Top maps parent coordinates to client coordinates. With the
            // overlay at (10, 20), parent point (10, 20) lands at (0, 0).
            e.Graphics.DrawImage(pImage, -Left, -Top);
            pImage.Dispose();
            Rectangle pClientRectangle = ClientRectangle;
            Color pBackColor = System.Drawing.Color.Black;
            Color pShadingColor = Color.FromArgb(iAlpha, pBackColor);
            using (SolidBrush pShadingBrush = new SolidBrush(pShadingColor))
            {
                // The translucent black goes over the copied backdrop across the whole client
                // area.
                e.Graphics.FillRectangle(pShadingBrush, pClientRectangle);
            }
        }
        catch (Exception ex)
        {
            String s = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
}
