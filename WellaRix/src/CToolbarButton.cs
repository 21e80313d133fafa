using System;
using System.Windows.Forms;

/// <summary>
/// A button of a window's toolbar (CWindow.m_pToolbarButtons): a clickable image that raises
/// Submit like CPictureBox, so pages can find it by name in the toolbar and cast it back.
/// </summary>
class CToolbarButton : CPictureBox
{
    public CToolbarButton() : base()
    {
        try
        {
            Cursor = Cursors.Hand;
        }
        catch (Exception ex)
        {
            string err = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(err);
            CDebug.Write(err);
            CDebug.SendMail("Debug report", err);
            CDebug.Show(err, CDebug.Error);
        }
    }
}
