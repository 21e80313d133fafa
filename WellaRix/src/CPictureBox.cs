/*
 * A PictureBox that turns its own Click into a Submit event and carries a caller-chosen object in
 * m_pData. Disposing it runs a private Finalize hook before the base disposal. Errors in the
 * constructor and click handling are caught and reported through CDebug.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System;

// Just clickable image with additional callback events and special properties
class CPictureBox : PictureBox
{ 
    public CPictureBox()
    {
        bool bDone = false;

        try
        {
            // Subscribes to its own Click, so any click on the image ends in Submit.
            Click += new System.EventHandler(OnClick);

            bDone = true;
        }
        catch (Exception ex)
        {
            string err;

            err = ex.Message + "(" + ex.StackTrace + ")" +
                "\n\nSTACK TRACE: \n" + 
                Environment.StackTrace;
            CDebug.Debug(err);
            CDebug.Write(err);              // write it always to file
            CDebug.SendMail("Debug report", err);
            CDebug.Show(err, CDebug.Error);
            bDone = true;
        }
        finally
        {
            if (!bDone)
                Dispose();
        }
    }

    private void Finalize()
    {
        string err;

        try
        {
        }
        catch (Exception ex)
        {
            err = ex.Message + "(" + ex.StackTrace + ")" +
                "\n\nSTACK TRACE: \n" + 
                Environment.StackTrace;
            CDebug.Debug(err);
            CDebug.Write(err);              // write it always to file
            CDebug.SendMail("Debug report", err);
            CDebug.Show(err, CDebug.Error);
        }
    }

    /// <summary>
    /// Public, so a caller may also invoke it directly to raise Submit as if clicked.
    /// </summary>
    public void OnClick(object Sender, System.EventArgs e)
    {        
        string err;

        try
        {
            raise_Submit(this, new System.EventArgs());
        }
        catch (Exception ex)
        {
            err = ex.Message + "(" + ex.StackTrace + ")" +
                "\n\nSTACK TRACE: \n" + 
                Environment.StackTrace;
            CDebug.Debug(err);
            CDebug.Write(err);              // write it always to file
            CDebug.SendMail("Debug report", err);
            CDebug.Show(err, CDebug.Error);
        }
    }

    public event EventHandler Submit;           // so we can raise our own event
    /// <summary>
    /// The handler is copied to a local so a concurrent unsubscribe cannot make it null between
    /// check and call.
    /// </summary>
    protected void raise_Submit(object value0,System.EventArgs value1)
    {
        EventHandler handler;
        handler = Submit;
        if (handler != null)
            handler(value0,value1);
    }           
    
    /// <summary>
    /// Not read or written in this class; whatever object the caller stores stays here for handlers
    /// to use via the sender.
    /// </summary>
    public object m_pData;
    
    /// <summary>
    /// The parameter named Finalize is the disposing flag. The try/finally makes base.Dispose(true)
    /// run even if the hook throws; the finalizer path skips the hook.
    /// </summary>
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool Finalize)
    {
        if (Finalize)
        {
            try
            {
                this.Finalize();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
            base.Dispose(false);
    }    
}
