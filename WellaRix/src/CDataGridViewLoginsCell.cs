/*
 * Draws a day's login timeline inside a grid cell. After the base text cell paints, each entry in
 * m_aLogs becomes a filled bar spanning its login-to-logout time of day, scaled to the cell width.
 * Dotted grey lines then mark every hour from 0 to 24. When no log list has been assigned, only
 * the hour lines are drawn.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/**
 * @brief prilagojena celica
 */
class CDataGridViewLoginsCell : CDataGridViewTextBoxCell
{
    /**
	 * @brief dnevnik vnosov po vrstici
	 */
    public List<CPageLogins.TLog> m_aLogs = null;

    /**
	 * @brief konstruktor
	 */
    public CDataGridViewLoginsCell()
    {
    }

    /**
     * @brief risanje celice
     */
    protected override void Paint(Graphics pGraphics, Rectangle pClipBounds, Rectangle pCellBounds,
            int iRowIndex, DataGridViewElementStates pElementState, object pValue, object pFormattedValue,
            string pErrorText, DataGridViewCellStyle pCellStyle, DataGridViewAdvancedBorderStyle pAdvancedBorderStyle,
            DataGridViewPaintParts pPaintParts)
    {
        base.Paint(pGraphics, pClipBounds, pCellBounds, iRowIndex, pElementState, pValue, pFormattedValue,
            pErrorText, pCellStyle, pAdvancedBorderStyle, pPaintParts);

        // Bounds
        Rectangle pPaintBounds = pCellBounds;

        // Paint logins
        Color pLogColor;
        if (m_aLogs != null)
        {
            foreach (CPageLogins.TLog pLog in m_aLogs)
            {
                // Seconds since midnight are scaled to pixels, multiplying before dividing to keep
                // integer precision; e.g. width 480 and login 06:00 gives 480*21600/86400 = 120.
                // The date part is ignored.
                int iLeft = pPaintBounds.Width * ((pLog.m_pLogin.Hour * 60 * 60) + (pLog.m_pLogin.Minute * 60) + pLog.m_pLogin.Second)
                    / (24 * 60 * 60);
                int iRight = pPaintBounds.Width * ((pLog.m_pLogout.Hour * 60 * 60) + (pLog.m_pLogout.Minute * 60) + pLog.m_pLogout.Second)
                    / (24 * 60 * 60);

                // Width counts both edge pixels, so an entry whose logout equals its login still
                // gets a one-pixel bar.
                int iWidth = iRight - iLeft + 1;
                if (iWidth == 0) iWidth = 1;

                pLogColor = new Color();
                // LoggedIn and AllowedLogoutTime share the same blue; LoggedOut and any other
                // status value are drawn red.
                if (pLog.m_iStatus == CPageLogins.LogStatus.LoggedIn)
                {
                    pLogColor = ColorTranslator.FromHtml("#4C67FF");
                }
                else if (pLog.m_iStatus == CPageLogins.LogStatus.AllowedLogoutTime)
                {
                    pLogColor = ColorTranslator.FromHtml("#4C67FF");
                }
                else 
                {
                    pLogColor = Color.Red;
                }

                // The bar keeps a one-pixel margin at the top and bottom of the cell.
                Rectangle pLogRect = new Rectangle(pPaintBounds.Left + iLeft, pPaintBounds.Top + 1, 
                    iWidth, pPaintBounds.Height - 2);
                pGraphics.FillRectangle(new SolidBrush(pLogColor), pLogRect);
            }
        }

        // Hour tics 00h
        for (int i = 0; i <= 24; ++i)
        {
            // Vertical
            int iLeft = pPaintBounds.Width * (i * 60*60) / (24 * 60 * 60);
            // At hour 24 the offset equals Width, one past the last pixel column, so it steps back
            // to stay inside the cell; e.g. width 480 becomes 479.
            if (i == 24) --iLeft;

            // Pen and color
            Pen pPen = new Pen(ColorTranslator.FromHtml("#808080"));
            pPen.DashStyle = DashStyle.Dot;

            Point pPoint2 = new Point(pPaintBounds.Left + iLeft, pPaintBounds.Top + pPaintBounds.Height - 1);
            Point pPoint1 = new Point(pPaintBounds.Left + iLeft, pPaintBounds.Top);

            pGraphics.DrawLine(pPen, pPoint1, pPoint2);
        }

    } // protected override void Paint()

} // class CDataGridViewLoginsCell
