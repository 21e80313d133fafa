/*
 * Wraps a WinForms DateTimePicker that fills this control and passes its Value, CustomFormat,
 * Format and ShowUpDown through unchanged. Changes reach callers as a single ValueChanged event
 * raised by the wrapper with itself as sender. The picker's own ValueChanged is passed on only
 * while the calendar drop-down is closed. Changes made while it is open are reported once, when
 * CloseUp fires. m_bEventsDisabled blocks both paths. Exceptions in the constructor and handlers
 * are caught and reported through CDebug rather than thrown.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;

// DateTimePicker with unified workflow with the rest of the application. Whenever values 
// are changed by user or programmer then an event is raised. In original DateTimePicker the
// event was not raised when value was changed by user.
class CDateTimePicker : Control
{ 

    /// <summary>
    /// Checked in OnValueChanged and OnCloseUp; it does not stop the inner picker from changing, so
    /// a Value set while this is true changes the date silently.
    /// </summary>
    public bool m_bEventsDisabled;                        // Once this bool is set no events shoudl be raised

    public CDateTimePicker()
    {
        bool bDone = false;

        try
        {
            string err;

            // These sizes apply until a parent lays the control out, since Dock Fill then takes
            // over.
            Width = 140;
            Height = 20;
            Dock = DockStyle.Fill;

            m_pDateTimePicker = new DateTimePicker();

            m_pDateTimePicker.Dock = DockStyle.Fill;

            Controls.Add(m_pDateTimePicker);

            m_pDateTimePicker.Format = DateTimePickerFormat.Custom;
            // Shows the day without padding, the full month name and a four-digit year, in the
            // current culture's month names.
            m_pDateTimePicker.CustomFormat = 
                "d. MMMM yyyy";
            // The three handlers work together: DropDown sets the open flag, ValueChanged is muted
            // while it is set, and CloseUp clears it and raises the event.
            m_pDateTimePicker.ValueChanged += new 
                EventHandler(OnValueChanged);
            m_pDateTimePicker.CloseUp += new 
                EventHandler(OnCloseUp);
            m_pDateTimePicker.DropDown += new 
                EventHandler(OnDropDown);                  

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

    public event EventHandler ValueChanged;             // so we can raise our own event
    /// <summary>
    /// The handler is copied to a local first, so a subscriber removed between the null check and
    /// the call cannot cause a null call.
    /// </summary>
    protected void raise_ValueChanged(object value0,System.EventArgs value1)
    {
        EventHandler handler;
        handler = ValueChanged;
        if (handler != null)
            handler(value0,value1);
    }

    public DateTime Value
    {
        get
        {
            DateTime iReturnValue;

            iReturnValue = m_pDateTimePicker.Value;
            return iReturnValue;
        }

        set
        {
            // Setting Value fires the inner ValueChanged, which reaches subscribers through
            // OnValueChanged unless events are disabled or the drop-down is open. The inner picker
            // rejects dates outside its MinDate and MaxDate with an exception.
            m_pDateTimePicker.Value = value;
        }
    }
    
    public string CustomFormat
    {
        get
        {
            string iReturnValue;

            iReturnValue = m_pDateTimePicker.CustomFormat;
            return iReturnValue;
        }

        set
        {
            m_pDateTimePicker.CustomFormat = value;
        }
    }

    public DateTimePickerFormat Format
    {
        get
        {
            DateTimePickerFormat iReturnValue;

            iReturnValue = m_pDateTimePicker.Format;
            return iReturnValue;
        }

        set
        {
            m_pDateTimePicker.Format = value;
        }
    }
    
    public bool ShowUpDown 
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            bool iReturnValue;

            iReturnValue = m_pDateTimePicker.ShowUpDown;
            return iReturnValue;
        }

        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            m_pDateTimePicker.ShowUpDown = value;
        }
    }

    /*** PRIVATE METHODS ***/

    private void OnCloseUp(object sender, 
        System.EventArgs e)
    { 
        string err;

        try
        {
            // Cleared before the disabled check, so the flag resets even when events are off;
            // otherwise later changes would stay muted.
            m_bIsDropDownOpened = false;

            if (m_bEventsDisabled) 
                return;

            // Raised on every close, even when the user picked nothing new.
            raise_ValueChanged(this, new System.EventArgs()); 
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

    private void OnDropDown(object sender, 
        System.EventArgs e)
    {         
        string err;

        try
        {
            m_bIsDropDownOpened = true;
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

    private void OnValueChanged(object sender, 
        System.EventArgs e)
    { 
        string err;

        try
        {
            if (m_bEventsDisabled) 
                return;

            // While the calendar is open, each click or month step there changes Value, and these
            // would otherwise each raise an event.
            if (m_bIsDropDownOpened)
                return;            

            raise_ValueChanged(this, new System.EventArgs());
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
    
    private System.Windows.Forms.DateTimePicker m_pDateTimePicker;

    /// <summary>
    /// Set by OnDropDown and cleared by OnCloseUp.
    /// </summary>
    private bool m_bIsDropDownOpened;
}
