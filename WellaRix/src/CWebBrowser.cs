using System;
using System.Windows.Forms;

/// <summary>
/// Extends Webbroser control from Windows Forms
/// </summary>
class CWebBrowser : WebBrowser
{
    #region members

    // logging of prints
    public bool m_bLog;

    // constants for indicating status of our asynchronous print process
    // Print is in progress, application must wait.
    public static int PrintExecWBInProgress = 0;

    // Print has completed.
    public static int PrintExecWBCompleted = 1;

    // Status of print processing. Starts as in progress, transitions to complete when done.
    public int m_iPrintExecWBStatus;

    // event handler for template teardown
    public SHDocVw.DWebBrowserEvents2_PrintTemplateTeardownEventHandler m_pPrintTemplateTeardownEventHandler;

    #endregion

    #region initialization

    /// <summary>
    /// default constructor
    /// </summary>
    public CWebBrowser()
    {
        try
        {
            // draw control to fill all its parent
            Dock = DockStyle.Fill;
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
    /// <summary>
    /// for use from finalizer and/or dispose methods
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

    #endregion

    #region message pump

    /// <summary>
    /// Message arguments for message pump
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// Holds a boxed copy of the message, so handlers that change it do not change the message
        /// passed on to the base class.
        /// </summary>
        public ValueType Message;
        public bool Handled;
    }
    public delegate void MessageEventHandler(object pSender, MessageEventArgs Event);

    /// <summary>
    /// Process dialog keys
    /// </summary>
    /// <param name="pKeyData"></param>
    /// <returns></returns>
    protected override bool ProcessDialogKey(Keys pKeyData)
    {
        try
        {
            // create and fire events
            KeyEventArgs PreEvent = new KeyEventArgs(pKeyData);
            // A subscriber that sets Handled consumes the key and the base handling is skipped.
            raise_OnProcessDialogKey(this, PreEvent);

            if (PreEvent.Handled)
            {
                return true;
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

        return base.ProcessDialogKey(pKeyData);
    }
    public event KeyEventHandler OnProcessDialogKey;
    protected void raise_OnProcessDialogKey(object value0, KeyEventArgs value1)
    {
        if (OnProcessDialogKey != null)
        {
            OnProcessDialogKey(value0, value1);
        }
    }

    /// <summary>
    /// Process commands keys
    /// </summary>
    /// <param name="pMessage"></param>
    /// <param name="pKeyData"></param>
    /// <returns></returns>
    protected override bool ProcessCmdKey(ref System.Windows.Forms.Message pMessage, Keys pKeyData)
    {
        try
        {
            // create and fire events
            KeyEventArgs PreEvent = new KeyEventArgs(pKeyData);
            raise_OnProcessCmdKey(this, PreEvent);

            if (PreEvent.Handled)
            {
                return true;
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

        return base.ProcessCmdKey(ref pMessage, pKeyData);
    }
    public event KeyEventHandler OnProcessCmdKey;
    protected void raise_OnProcessCmdKey(object value0, KeyEventArgs value1)
    {
        if (OnProcessCmdKey != null)
        {
            OnProcessCmdKey(value0, value1);
        }
    }

    /// <summary>
    /// Pre process Windows messages
    /// </summary>
    /// <param name="pMessage"></param>
    /// <returns></returns>
    public override bool PreProcessMessage(ref System.Windows.Forms.Message pMessage)
    {
        try
        {
            // create and fire events
            MessageEventArgs PreEvent = new MessageEventArgs();
            // Hook subscribers see the message first; if one marks it handled, the built-in
            // select-all and copy handling never runs.
            PreEvent.Message = (ValueType)pMessage;
            raise_OnPreProcessMessage(this, PreEvent);
            if (PreEvent.Handled == true)
            {
                return true;
            }

            // enable ctrl+a when allowed
            if (pMessage.Msg == 256)
            {
                if (pMessage.WParam.ToInt32() == 65 && ModifierKeys == Keys.Control && m_bAllowSelectAll == true)
                {
                    Document.ExecCommand("SelectAll", true, null);
                    return true;
                }
            }
            // 0x100 is also WM_KEYDOWN; 67 is the virtual key for C.
            if (pMessage.Msg == (int)(0x100))
            {
                System.IntPtr lCode = (System.IntPtr)pMessage.WParam;
                if (lCode.ToInt32() == 67 && ModifierKeys == Keys.Control && m_bAllowCopy == true)
                {
                    Document.ExecCommand("Copy", true, null);
                    return true;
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
        // Also reached after an exception, so the message always goes on to the base handling.
        return base.PreProcessMessage(ref pMessage);
    }
    public event MessageEventHandler OnPreProcessMessage;
    protected void raise_OnPreProcessMessage(object value0, MessageEventArgs value1)
    {
        if (OnPreProcessMessage != null)
        {
            OnPreProcessMessage(value0, value1);
        }
    }

    #endregion

    #region event handling

    /// <summary>
    /// Handle event raised when print template is removed
    /// </summary>
    public void OnPrintTemplateTeardown(object pSender)
    {
        // only handle teardown while a print job is waiting for it
        if (m_pPrintTemplateTeardownEventHandler != null)
        {
            CDebug.Debug("CWebBrowser::PrintExecWB: Received print template destroyed event, print job completed.");
            if (m_bLog == true)
            {
                CDebug.Write("CWebBrowser::PrintExecWB: Received print template destroyed event, print job completed.");
            }

            // remove template teardown event handler
            SHDocVw.WebBrowser axi;
            axi = this.ActiveXInstance as SHDocVw.WebBrowser;
            // The handler is removed before the status changes, so a code path waiting on the
            // status never sees a handler still attached.
            axi.PrintTemplateTeardown -= m_pPrintTemplateTeardownEventHandler;
            m_pPrintTemplateTeardownEventHandler = null;

            // mark printing to be complete
            m_iPrintExecWBStatus = PrintExecWBCompleted;
        }
    }
    #endregion

    #region print

    /// <summary>
    /// last exception as message
    /// </summary>
    public string m_sLastError;

    /// <summary>
    /// allow ctrl+a select all
    /// </summary>
    public bool m_bAllowSelectAll;

    /// <summary>
    /// allow copy
    /// </summary>
    public bool m_bAllowCopy;

    #endregion

    #region disposal

    protected override void Dispose(bool bDispose)
    {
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
    #endregion
}
