/*
 * Radio button that re-raises its CheckedChanged as ValueChanged unless m_bEventsDisabled is set,
 * so code can change Checked without running the ValueChanged handlers. m_pData holds any object a
 * caller attaches. On disposal an empty hook runs before the base class disposes.
 */
using System;
using System.Windows.Forms;

class CRadioButton : RadioButton
{
    /// <summary>
    /// Set it around changes made in code. While it is true, OnCheckedChanged returns before
    /// ValueChanged is raised.
    /// </summary>
    public bool m_bEventsDisabled;
    /// <summary>
    /// Caller-owned payload; nothing in this class reads it.
    /// </summary>
    public object m_pData;

    public CRadioButton()
    {
        try
        {
            CheckedChanged += new System.EventHandler(OnCheckedChanged);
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

    public event System.EventHandler ValueChanged;
    protected void raise_ValueChanged(object o, System.EventArgs e)
    {
        // Copying the delegate first means a handler removed between the null test and the call
        // cannot leave it null.
        System.EventHandler ev = ValueChanged;
        if (ev != null)
        {
            ev(o, e);
        }
    }

    public void OnCheckedChanged(object sender, System.EventArgs e)
    {
        try
        {
            if (m_bEventsDisabled)
            {
                return;
            }
            // The sender is always this button and the arguments are a fresh, empty EventArgs.
            raise_ValueChanged(this, new System.EventArgs());
        }
        catch (Exception ex)
        {
            string s = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }

    /// <summary>
    /// When disposing, OnDispose runs first, and the finally makes sure base.Dispose(true) still
    /// runs if it throws. The finalizer path skips the hook.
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
    /// <summary>
    /// The try block is empty, so there is nothing to release yet.
    /// </summary>
    private void OnDispose()
    {
        try
        {
            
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
}
