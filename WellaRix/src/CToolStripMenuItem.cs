/*
 * Menu item that turns each Click into a Submit event whose MenuEventArgs carries the item itself.
 * One handler shared by many items can then tell which item was chosen and read its m_pData or
 * m_pMenu. Items can be created with or without their text.
 */
using System;
using System.Windows.Forms;

/// <summary>
/// Arguments for Submit. m_pItem is the item that was clicked, already typed as CToolStripMenuItem.
/// </summary>
class MenuEventArgs : System.EventArgs {
    public CToolStripMenuItem m_pItem;
}
class CToolStripMenuItem : ToolStripMenuItem
{
    /// <summary>
    /// Caller-owned payload for Submit handlers; this class never reads it.
    /// </summary>
    public object m_pData;
    /// <summary>
    /// The menu this item was put in, for handlers that need to reach it from the item.
    /// </summary>
    public ContextMenuStrip m_pMenu;

    public CToolStripMenuItem()
    {
        try
        {
            // Wired in the parameterless constructor. The text constructor chains to it, so every
            // item raises Submit.
            Click += new System.EventHandler(OnClick);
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
    /// Item with its text already set; otherwise the same as the parameterless constructor.
    /// </summary>
    public CToolStripMenuItem(string sText) : this()
    {
        try
        {
            // this() has already run, so the Click handler is attached before the text is set.
            Text = sText;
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
    /// Raised once per Click with a new MenuEventArgs.
    /// </summary>
    public event MenuEventHandler Submit;
    protected void raise_Submit(object o, MenuEventArgs e)
    {
        // The local copy keeps a handler removed mid-call from turning the delegate null between
        // the test and the call.
        MenuEventHandler ev = Submit;
        if (ev != null)
        {
            ev(o, e);
        }
    }

    public void OnClick(object sender, System.EventArgs args)
    {
        try
        {
            // New arguments are built for each click, so handlers never share state between
            // clicks.
            MenuEventArgs e = new MenuEventArgs();
            e.m_pItem = this;
            // The Click sender is passed through unchanged; e.m_pItem gives the typed item.
            raise_Submit(sender, e);
        }
        catch (Exception e)
        {
            string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }

    /// <summary>
    /// Disposing runs the empty hook first, and the finally makes sure the base still disposes.
    /// </summary>
    protected override void Dispose(bool bItemDisposing)
    {
        if (bItemDisposing)
        {
            try
            {
                OnDispose();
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
    private void OnDispose()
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
    }
}
