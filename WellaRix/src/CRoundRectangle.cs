using System;
using System.Drawing;
using System.Drawing.Drawing2D;

/// <summary>
/// Drawing helper for rectangles with rounded corners. RectangleEdgeFilter picks which corners
/// are rounded; the corners left out stay square.
/// </summary>
internal class CRoundRectangle
{
    [Flags]
    public enum RectangleEdgeFilter
    {
        None = 0,
        TopLeft = 1,
        TopRight = 2,
        BottomLeft = 4,
        BottomRight = 8,
        All = TopLeft | TopRight | BottomLeft | BottomRight
    }

    /// <summary>
    /// Builds the outline of the rectangle (x, y, width, height). The radius is cut down to half of
    /// the shorter side, and a radius of 0 or less gives a plain rectangle.
    /// </summary>
    private static GraphicsPath GetRoundedRect(int x, int y, int width, int height, int radius, RectangleEdgeFilter filter)
    {
        GraphicsPath pPath = new GraphicsPath();
        try
        {
            if (width <= 0 || height <= 0)
                return pPath;

            if (radius > width / 2) radius = width / 2;
            if (radius > height / 2) radius = height / 2;

            if (radius <= 0 || filter == RectangleEdgeFilter.None)
            {
                pPath.AddRectangle(new Rectangle(x, y, width, height));
                return pPath;
            }

            int iDiameter = radius * 2;
            int iRight = x + width;
            int iBottom = y + height;

            // top left
            if ((filter & RectangleEdgeFilter.TopLeft) != 0)
                pPath.AddArc(x, y, iDiameter, iDiameter, 180, 90);
            else
                pPath.AddLine(x, y, x, y);

            // top right
            if ((filter & RectangleEdgeFilter.TopRight) != 0)
                pPath.AddArc(iRight - iDiameter, y, iDiameter, iDiameter, 270, 90);
            else
                pPath.AddLine(iRight, y, iRight, y);

            // bottom right
            if ((filter & RectangleEdgeFilter.BottomRight) != 0)
                pPath.AddArc(iRight - iDiameter, iBottom - iDiameter, iDiameter, iDiameter, 0, 90);
            else
                pPath.AddLine(iRight, iBottom, iRight, iBottom);

            // bottom left
            if ((filter & RectangleEdgeFilter.BottomLeft) != 0)
                pPath.AddArc(x, iBottom - iDiameter, iDiameter, iDiameter, 90, 90);
            else
                pPath.AddLine(x, iBottom, x, iBottom);

            pPath.CloseFigure();
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
        return pPath;
    }

    /// <summary>
    /// Fills the rounded rectangle with pBrush. Smoothing is switched on for the fill and the
    /// caller's setting is restored afterwards.
    /// </summary>
    public static void FillRoundedRectangle(Graphics pGraphics, Brush pBrush, int x, int y, int width, int height, int radius, RectangleEdgeFilter filter)
    {
        try
        {
            SmoothingMode iSmoothingMode = pGraphics.SmoothingMode;
            pGraphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (GraphicsPath pPath = GetRoundedRect(x, y, width, height, radius, filter))
            {
                pGraphics.FillPath(pBrush, pPath);
            }
            pGraphics.SmoothingMode = iSmoothingMode;
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
}
