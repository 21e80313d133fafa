/*
 * A TextBox that holds a typed value: m_pType chooses how the m_pValue getter parses Text, and the
 * setter writes a value back as text using p_sFormat and the sl-SI culture. Typing raises
 * ValueChanged through OnTextChanged unless m_bEventsDisabled is set. On losing focus, the value
 * is read and written back with that flag set, so the text is reformatted without firing
 * ValueChanged. When m_bSelectAll is set, gaining focus selects all text and the next click
 * selects it again. Most members catch their exceptions and send a message built from both stack
 * traces to CDebug.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

class CTextBox : TextBox {
    public bool m_bEventsDisabled;  // set this to true to temporarily disable OnTextChanged and OnLostFocus events
    /// <summary>
    /// Target type for parsing in m_pValue; only the types tested in the getter produce a value,
    /// any other type gives null.
    /// </summary>
    public Type m_pType;
    public bool m_bSelectAll;
    public object m_pData;
    /// <summary>
    /// Format string handed to IFormattable.ToString in the m_pValue setter; empty means the type's
    /// default format.
    /// </summary>
    public string p_sFormat;
    /// <summary>
    /// Backing field for m_bNecessary.
    /// </summary>
    public bool p_bNecessary;

    //--------------------------------------------------------------------------

    public CTextBox(Type pType) : base() {
        try
        {
            Dock = DockStyle.Fill;
            GotFocus += new EventHandler(OnGotFocus);
            TextChanged += new EventHandler(OnTextChanged);
            LostFocus += new EventHandler(OnLostFocus);
            KeyPress += new KeyPressEventHandler(OnKeyPress);
            m_pType = pType;
            p_sFormat = "";
            // Sets CharacterCasing to Upper, so new boxes convert typed letters to upper case
            // until m_bCapsLock is cleared.
            m_bCapsLock = true;
            m_bSelectAll = false;
        }
        catch (Exception e) {
            // The report joins the exception's message and stack trace with the current call stack
            // from Environment, so it shows both where the error happened and how this code was
            // reached.
            String sMsg = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg);
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            CDebug.Show(sMsg, CDebug.Error);
        }
    }

    //--------------------------------------------------------------------------

    protected override void Dispose(bool disposing) {
        // Only the base class releases anything; this class holds no disposable resources of its
        // own.
        if (disposing) {
            try
            {
            }
            finally {
                // Call parent class implementation.
                base.Dispose(true);
            }
        }
        else {
            base.Dispose(false);
        }
    }

    //--------------------------------------------------------------------------

    public object m_pValue {
        get {
            object pValue = null;
            try
            {
                String sValue = Text;
                // The inner catch turns any parse failure into a null result, so bad input never
                // reaches the reporting catch below.
                try
                {
                    // For a string target the text is returned unchanged, including an empty box
                    // as an empty string.
                    if (m_pType == typeof(String)) {
                        pValue = (sValue);
                    }
                    else
                    if (m_pType == typeof(Int16)) {
                        pValue = (Int16.Parse(sValue));
                    }
                    else
                    if (m_pType == typeof(int)) {
                        pValue = (Int32.Parse(sValue));
                    }
                    else
                    if (m_pType == typeof(Int32)) {
                        pValue = (Int32.Parse(sValue));
                    }
                    else
                    if (m_pType == typeof(Decimal)) {
                        // sl-SI uses a comma as the decimal separator, so "3,5" parses to 3.5; the
                        // same culture is used when writing the value back.
                        pValue = (Decimal.Parse(sValue, new CultureInfo("sl-SI")));
                    }
                    else
                    if (m_pType == typeof(Double)) {
                        pValue = (Double.Parse(sValue, new CultureInfo("sl-SI")));
                    }
                    else
                    if (m_pType == typeof(byte)) {
                        pValue = byte.Parse(sValue);
                    }
                }
                catch (Exception) {
                }
            }
            catch (Exception e) {
                String sMsg = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMsg);
                CDebug.Write(sMsg);
                CDebug.SendMail("Debug report", sMsg);
                CDebug.Show(sMsg, CDebug.Error);
            }
            // Null here means an empty or unparseable box for numeric types; for example, "12a"
            // with Int32 fails Int32.Parse and yields null.
            return pValue;
        }
        set {
            try
            {
                // The value is written as text in the form the getter reads back: null gives an
                // empty box, a string is shown as given, and numbers use p_sFormat (when set) and
                // the sl-SI culture, so decimals come out with a comma.
                String sText;
                if (value == null) {
                    sText = "";
                }
                else
                if (value is String) {
                    sText = (String)value;
                }
                else
                if (value is IFormattable) {
                    // A null format gives the type's default text, so 3.5 becomes "3,5"; with
                    // p_sFormat "0.00" it becomes "3,50".
                    sText = ((IFormattable)value).ToString(String.IsNullOrEmpty(p_sFormat) ? null : p_sFormat, new CultureInfo("sl-SI"));
                }
                else {
                    sText = value.ToString();
                }
                // Text is assigned only when it differs, so rewriting an equal value raises no
                // TextChanged and so no ValueChanged.
                if (Text != sText) {
                    Text = sText;
                }
            }
            catch (Exception e) {
                String sMsg = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMsg);
                CDebug.Write(sMsg);
                CDebug.SendMail("Debug report", sMsg);
                CDebug.Show(sMsg, CDebug.Error);
            }
        }
    }

    //--------------------------------------------------------------------------

    public String m_sFormat {
        set {
            try
            {
                // Same field that the m_pValue setter reads; a new format takes effect the next
                // time a value is written, such as on losing focus.
                p_sFormat = value;
            }
            catch (Exception e) {
                String sMsg = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMsg);
                CDebug.Write(sMsg);
                CDebug.SendMail("Debug report", sMsg);
                CDebug.Show(sMsg, CDebug.Error);
            }
        }
    }

    //--------------------------------------------------------------------------

    public bool m_bCapsLock {
        get {
            try
            {
                // Only Upper counts as on, so a Lower casing also reads as false.
                return CharacterCasing == CharacterCasing.Upper ? true : false;
            }
            catch (Exception e) {
                String sMsg = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMsg);
                CDebug.Write(sMsg);
                CDebug.SendMail("Debug report", sMsg);
                CDebug.Show(sMsg, CDebug.Error);
            }
            return false;
        }
        set {
            try
            {
                // Clearing the flag sets Normal, which replaces any Lower casing set directly on
                // the control.
                CharacterCasing = value ? CharacterCasing.Upper : CharacterCasing.Normal;
            }
            catch (Exception e) {
                String sMsg = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMsg);
                CDebug.Write(sMsg);
                CDebug.SendMail("Debug report", sMsg);
                CDebug.Show(sMsg, CDebug.Error);
            }
        }
    }

    //--------------------------------------------------------------------------

    public bool m_bNecessary {
        get {
            try
            {
                return p_bNecessary;
            }
            catch (Exception e) {
                String sMsg = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMsg);
                CDebug.Write(sMsg);
                CDebug.SendMail("Debug report", sMsg);
                CDebug.Show(sMsg, CDebug.Error);
            }
            return false;
        }
        set
        {
            try
            {
                p_bNecessary = value;
                // The back color is refreshed as soon as the flag changes, not only on focus
                // events.
                SetBackColor();
            }
            catch (Exception e) {
                String sMsg = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMsg);
                CDebug.Write(sMsg);
                CDebug.SendMail("Debug report", sMsg);
                CDebug.Show(sMsg, CDebug.Error);
            }
        }
    }

    //--------------------------------------------------------------------------

    public void SetBackColor() {
        try
        {
        }
        catch (Exception e) {
            String sMsg = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg);
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            CDebug.Show(sMsg, CDebug.Error);
        }
    }

    //--------------------------------------------------------------------------

    public void OnGotFocus(Object o, EventArgs e) {
        try
        {
            // With m_bSelectAll on, the text is selected on focus, and a Click handler is attached
            // so the click that brought focus selects it again.
            if (m_bSelectAll) {
                SelectAll();
                Click += new EventHandler(OnClick);
            }
            SetBackColor();
        }
        catch (Exception ex) {
            String sMsg = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg);
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            CDebug.Show(sMsg, CDebug.Error);
        }
    }

    //--------------------------------------------------------------------------
    
    public void OnLostFocus(Object o, EventArgs e) {
        try
        {
            // The previous flag is saved and restored, so a caller that had already disabled
            // events keeps them disabled after this handler.
            bool bEventsDisabled = m_bEventsDisabled;
            m_bEventsDisabled = true;
            // If the text does not parse, the getter returns null and the setter clears the box;
            // "12a" in an Int32 box becomes empty.
            m_pValue = m_pValue;   // reformat the value (text)
            m_bEventsDisabled = bEventsDisabled;
            SetBackColor();
        }
        catch (Exception ex) {
            String sMsg = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg);
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            CDebug.Show(sMsg, CDebug.Error);
        }
    }

    //--------------------------------------------------------------------------

    public void OnTextChanged(Object o, EventArgs e) {
        try
        {
            // While the flag is set, text changes made by code, such as the reformat on losing
            // focus, do not reach ValueChanged subscribers.
            if (m_bEventsDisabled) return;
            // The sender passed on is this box, whichever object raised TextChanged.
            raise_ValueChanged(this, new System.EventArgs());
        }
        catch (Exception ex) {
            String sMsg = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg);
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            CDebug.Show(sMsg, CDebug.Error);
        }
    }

    //--------------------------------------------------------------------------

    public event EventHandler ValueChanged;

    protected void raise_ValueChanged(Object o, EventArgs e) {
        // Copying the delegate first means a handler removed between the null check and the call
        // cannot make the call fail.
        EventHandler pHandler = ValueChanged;
        if (pHandler != null) {
            pHandler(o, e);
        }
    }

    //--------------------------------------------------------------------------

    public void OnClick(Object o, EventArgs e) {  // executes only once, when sel_all checked
        try
        {
            if (m_bSelectAll) {  // remove code from OnClick
                SelectAll();
                // A new delegate for the same method on this instance equals the one attached in
                // OnGotFocus, so this removes it.
                Click -= new EventHandler(OnClick);
            }
        }
        catch (Exception ex) {
            String sMsg = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg);
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            CDebug.Show(sMsg, CDebug.Error);
        }
    }

    //--------------------------------------------------------------------------

    public void OnKeyPress(Object o, KeyPressEventArgs e) {
        try
        {
            // Enter arrives as '\r'; in a single-line box it is marked handled, and a multiline
            // box still receives it to start a new line.
            if (e.KeyChar == '\r' && !Multiline) {
                e.Handled = true;  // returns the event as handled, so it won't go through the internal loop that processes the event
            }
        }
        catch (Exception ex) {
            String sMsg = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg);
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            CDebug.Show(sMsg, CDebug.Error);
        }
    }
}
