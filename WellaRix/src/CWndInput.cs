/*
 * A single shared dialog that asks the user for one value of a chosen type and returns it in
 * m_pValue along with a DialogResult. The caller describes the request in the public fields: type,
 * description, starting value and flags. When the window is shown, OnLoad and then
 * OnVisibleChanged run InitializeScreen, which picks the text box or the date picker, the touch
 * keypad or the keyboard, and sizes the window. The submit button and Enter go through Submit,
 * which validates the entry and sets OK. The cancel button and Escape close the window without
 * storing a value. p_pValue and p_pType record the request the screen was last laid out for.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Management;
using System.Windows.Forms;
using System.Drawing;

    /// <summary>
    /// The constructor stores the first instance in m_pInstance before building any controls, and a
    /// later construction returns at once with no controls at all.
    /// </summary>
    class CWndInput : CWindow {

        #region Members

        /// <summary>
        /// Shared window, created lazily by Instance or set by the first constructor run.
        /// </summary>
        public static CWndInput m_pInstance;

        /// <summary>
        /// When true, Enter submits and the Enter shortcut button shows; when false, the separate
        /// submit button shows and a multiline box accepts Return.
        /// </summary>
        public bool m_bEnterSubmit;
        /// <summary>
        /// Gives a 200-pixel text row with a vertical scrollbar and, without the keyboard, a
        /// 600-pixel-wide window.
        /// </summary>
        public bool m_bMultiLine;
        /// <summary>
        /// When set, InitializeScreen leaves ClientSize and position to the caller.
        /// </summary>
        public bool m_bCustomSize;
        /// <summary>
        /// Shown in the top row; null shows an empty label.
        /// </summary>
        public string m_sDescription;
        /// <summary>
        /// Both input and output: InitializeScreen loads it into the editor as the starting value,
        /// and Submit overwrites it with the result.
        /// </summary>
        public object m_pValue;
        /// <summary>
        /// DateTime selects the date picker; int, decimal, short, double and byte count as numbers
        /// and get the keypad; any other type uses the text box with the keyboard.
        /// </summary>
        public Type m_pType;
        /// <summary>
        /// Shows the keypad for non-number types too, though never for DateTime.
        /// </summary>
        public bool m_bForceKeypad;
        public bool m_bCapsLock;
        /// <summary>
        /// Switches the date picker to time format with up-down arrows instead of a short date.
        /// </summary>
        public bool m_bTime;
        /// <summary>
        /// Lets an empty entry return null instead of being refused.
        /// </summary>
        public bool m_bAllowNull;

        /// <summary>
        /// Built from table markup; rows and cells are looked up by their id attributes.
        /// </summary>
        public CPanel m_pLayout;
        public CButton m_pEnter, m_pSubmit;
        public CTextBox m_pInput;

        List<CButton> m_aShortcuts;
        CButton m_pCancel;
        CDateTimePicker m_pDateTimePicker;
        CTouchKeyboard m_pTouchKeypad, m_pTouchKeyboard;

        /// <summary>
        /// p_pValue and p_pType hold the request last laid out. The values are compared by
        /// reference, so a newly boxed number counts as a change even if it is equal.
        /// </summary>
        object p_pValue;
        Type p_pType;

        #endregion

        #region Constructor/Destructor

        public CWndInput() {
            bool sys_init_ok = false;
            try {
                // Guard for a second construction: it returns without layout and without being
                // disposed.
                if (m_pInstance != null) {
                    sys_init_ok = true;
                    return;
                }
                m_pInstance = this;

                Size = new Size(300, 100);
                Text = CTranslator.Translate("WndInput" + "_" + "4BBF1B9F", "Vnos");

                Shown += OnShown;
                Load += OnLoad;
                KeyDown += OnKeyDown;

                m_pLayout = new CPanel();
                // Row heights are 40px for the description, 230px for the keypad, 55% for the
                // keyboard and 30px for the status bar; InitializeScreen's sizing repeats these
                // numbers. All editor rows start hidden.
                m_pLayout.Initialize(
                    "<table>" +
                    "<tr height=\"40px\">" +
                    "<td width=\"*\" id=\"pDescription\"></td>" +
                    "</tr>" +
                    "<tr height=\"*\" id=\"pInputContainer\" style=\"display: none\">" +
                    "<td width=\"*\" id=\"pInput\"></td>" +
                    "</tr>" +
                    "<tr height=\"*\" id=\"pDateTimeContainer\" style=\"display: none\">" +
                    "<td width=\"*\" id=\"pDateTime\"></td>" +
                    "</tr>" +
                    "<tr height=\"230px\" id=\"pTouchKeypadContainer\" style=\"display: none\">" +
                    "<td width=\"*\" id=\"pTouchKeypad\"></td>" +
                    "</tr>" +
                    "<tr height=\"55%\" id=\"pTouchKeyboardContainer\" style=\"display: none\">" +
                    "<td width=\"*\" id=\"pTouchKeyboard\"></td>" +
                    "</tr>" +
                    "<tr height=\"30px\" id=\"pStatus\">" +
                    "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
                    "<table bgcolor=\"#808080\">" +
                    "<tr height=\"*\">" +
                    "<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>" +
                    "</tr>" +
                    "</table>" +
                    "</td>" +
                    "</tr>" +
                    "</table>");
                Controls.Add(m_pLayout);

                // Splits the status bar so cancel sits at the left and Enter/submit flow
                // right-to-left at the right.
                var pShortcuts = new CPanel();
                pShortcuts.Initialize(
                    "<table bgcolor=\"#808080\">" +
                    "<tr height=\"*\">" +
                    "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
                    "<td width=\"100px\" id=\"pShortcutsRight\"></td>" +
                    "</tr>" +
                    "</table>");
                m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

                var pShortcutsLeft = new FlowLayoutPanel();
                pShortcutsLeft.Dock = DockStyle.Fill;
                pShortcuts["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

                var pShortcutsRight = new FlowLayoutPanel();
                pShortcutsRight.Dock = DockStyle.Fill;
                pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
                pShortcuts["pShortcutsRight"].Controls.Add(pShortcutsRight);

                m_aShortcuts = new List<CButton>();
                m_pCancel = AddShortcutButton(pShortcutsLeft, Keys.Escape, null);
                m_aShortcuts.Add(m_pCancel);

                m_pEnter = AddShortcutButton(pShortcutsRight, Keys.Return, null);
                m_aShortcuts.Add(m_pEnter);

                // Has no key bound; it only shows when Enter does not submit.
                m_pSubmit = AddShortcutButton(pShortcutsRight, null, null);
                m_aShortcuts.Add(m_pSubmit);

                // Created as a string box; InitializeScreen sets its real type on each layout.
                m_pInput = new CTextBox(typeof(string));
                m_pInput.Font = new Font("Arial", 18f, FontStyle.Regular, GraphicsUnit.Pixel);
                m_pLayout["pInput"].Controls.Add(m_pInput);

                // The keypad and keyboard exist only when CManager has a layout for them, so both
                // may stay null and InitializeScreen checks for that.
                if (CManager.Instance.m_pTouchKeypad != null) {
                    m_pTouchKeypad = new CTouchKeyboard(CManager.Instance.m_pTouchKeypad["TouchKeypad"]);
                    m_pLayout["pTouchKeypad"].Controls.Add(m_pTouchKeypad);
                }

                if (CManager.Instance.m_pTouchKeyboard != null) {
                    m_pTouchKeyboard = new CTouchKeyboard(CManager.Instance.m_pTouchKeyboard["TouchKeyboard"]);
                    m_pLayout["pTouchKeyboard"].Controls.Add(m_pTouchKeyboard);
                }

                m_pDateTimePicker = new CDateTimePicker();
                m_pLayout["pDateTime"].Controls.Add(m_pDateTimePicker);

                // Fills the button labels and puts every request field at its default before the
                // first showing.
                SetDefaults();
                sys_init_ok = true;
            }
            catch (Exception e) {
                string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
                sys_init_ok = true;
            }
            finally {
                // The flag is only still false here if the catch block itself threw.
                if (!sys_init_ok) {
                    Dispose(true);
                }

            }
        }
        /// <summary>
        /// Called from Dispose(true) before the base disposal runs.
        /// </summary>
        private void sys_dispose() {
            try {
            }
            catch (Exception e) {
                string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }

        #endregion
        #region Properties

        /// <summary>
        /// Because the constructor sets m_pInstance before building controls and catches its own
        /// errors, a construction that failed part-way still returns that partial window here.
        /// </summary>
        public static CWndInput Instance {
            get {
                try {
                    if (m_pInstance == null) {
                        m_pInstance = new CWndInput();
                    }
                }
                catch (Exception e) {
                    string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }
                return m_pInstance;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Resets the labels, submit wiring, colours and all request fields, so values left from an
        /// earlier request do not carry over.
        /// </summary>
        public void SetDefaults() {
            try {
                m_pCancel.Text = CTranslator.Translate("WndInput" + "_" + "CANCELLOWER", "prekliči");
                m_pEnter.Text = CTranslator.Translate("WndInput" + "_" + "SUBMITLOWER", "potrdi");
                m_pEnter.BackColor = ColorTranslator.FromHtml("#16D535");
                m_pEnter.m_pBorderColor = ColorTranslator.FromHtml("#565656");

                m_pSubmit.Text = CTranslator.Translate("WndInput" + "_" + "SUBMITLOWER", "potrdi");
                m_pSubmit.Submit -= OnSubmit; // AddShortcutButton already wired it; keep one handler
                m_pSubmit.Submit += OnSubmit;
                m_pSubmit.BackColor = ColorTranslator.FromHtml("#16D535");
                m_pSubmit.m_pBorderColor = ColorTranslator.FromHtml("#565656");

                // Defaults are a single-line string entry with no description or starting value;
                // Enter submits, caps lock is on and empty numbers are refused.
                m_bEnterSubmit = true;
                m_bMultiLine = false;
                m_bCustomSize = false;
                m_sDescription = null;
                m_pValue = null;
                m_pType = typeof(string);
                m_bForceKeypad = false;
                m_bCapsLock = true;
                m_bTime = false;
                m_bAllowNull = false;
            }
            catch (Exception e) {
                string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }
        /// <summary>
        /// Cancel gives DialogResult.Cancel. Submit may leave DialogResult unchanged when
        /// validation fails, which keeps the window open. The base handler runs in every case.
        /// </summary>
        public override void OnSubmit(object sender, EventArgs e) {
            try {
                if (sender == m_pCancel) DialogResult = DialogResult.Cancel;
                if (sender == m_pSubmit) Submit();

                base.OnSubmit(sender, e);
            }
            catch (Exception err) {
                string sMessage = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }
        /// <summary>
        /// Checks the entry and closes the window with OK. Dates come from the date picker, every
        /// other type from the text box, parsed as m_pType. An empty or unparsable number is
        /// refused unless m_bAllowNull is set, in which case an empty box gives null.
        /// </summary>
        public void Submit() {
            try {
                // The picker always holds a date, so there is nothing to validate.
                if (m_pType == typeof(DateTime)) {
                    m_pValue = m_pDateTimePicker.Value;
                    DialogResult = DialogResult.OK;
                    return;
                }

                string sText = m_pInput.Text;
                // The text box's own parsed value; null for a non-string type means nothing was
                // parsed.
                object pValue = m_pInput.m_pValue;

                // For example, with type int, "12a" or "" gives a null value: the empty box
                // returns null only with m_bAllowNull, and anything else shows the error.
                if (m_pType != typeof(string) && pValue == null) {
                    // Whitespace-only text counts as empty here because it is trimmed.
                    if (m_bAllowNull && sText.Trim().Equals("")) {
                        m_pValue = null;
                        DialogResult = DialogResult.OK;
                        return;
                    }
                    CDebug.Show(CTranslator.Translate("WndInput" + "_" + "INVALIDVALUE", "Vnesena vrednost ni pravilna."), CDebug.Error);
                    // Focuses and selects the entry so the user can retype; DialogResult stays
                    // unset and the window stays open.
                    m_pInput.Focus();
                    m_pInput.SelectAll();
                    return;
                }

                // String entries are not trimmed: "" becomes null with m_bAllowNull, but "  " is
                // returned as it is.
                if (m_pType == typeof(string) && m_bAllowNull && sText.Equals("")) {
                    pValue = null;
                }

                m_pValue = pValue;
                DialogResult = DialogResult.OK;
            }
            catch (Exception err) {
                string sMessage = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }
        /// <summary>
        /// Lays the window out for the current request each time it is shown: the description, the
        /// text box (or the date picker for DateTime), the keypad for numbers or when
        /// m_bForceKeypad is set, otherwise the keyboard, and Enter or submit depending on
        /// m_bEnterSubmit. The size follows the rows shown unless m_bCustomSize is set.
        /// </summary>
        public void OnLoad(object sender, EventArgs e) {
            try {
                if (!m_bVisibleChangedAttached) {
                    // Load may come only with the first showing, so later showings of the shared
                    // window are laid out from VisibleChanged.
                    VisibleChanged += OnVisibleChanged;
                    m_bVisibleChangedAttached = true;
                }
                InitializeScreen();
            }
            catch (Exception err) {
                string sMessage = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }
        /// <summary>
        /// Makes sure OnVisibleChanged is attached only once across showings.
        /// </summary>
        bool m_bVisibleChangedAttached;
        void OnVisibleChanged(object sender, EventArgs e) {
            try {
                // Hiding the window also raises this event, which the Visible test skips. Showing
                // it again with the same value reference and type keeps the old layout, including
                // whatever text the user left.
                if (Visible && (p_pValue != m_pValue || p_pType != m_pType)) InitializeScreen();
            }
            catch (Exception err) {
                string sMessage = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }
        /// <summary>
        /// Must record the request first so OnVisibleChanged can tell whether a later showing needs
        /// a new layout.
        /// </summary>
        void InitializeScreen() {
            // The request the screen was laid out for.
            p_pValue = m_pValue;
            p_pType = m_pType;

            bool bDate = m_pType == typeof(DateTime);
            // Types not in this list, such as long, are edited as text with the keyboard.
            bool bNumber = m_pType == typeof(int) || m_pType == typeof(decimal) || m_pType == typeof(short) || m_pType == typeof(double) || m_pType == typeof(byte);
            bool bKeypad = m_pTouchKeypad != null && !bDate && (bNumber || m_bForceKeypad);
            // Keypad and keyboard exclude each other, and neither shows for dates.
            bool bKeyboard = m_pTouchKeyboard != null && !bDate && !bKeypad;

            m_pLayout["pDescription"].Label.Text = m_sDescription ?? "";

            m_pLayout["pInputContainer"].m_bVisible = !bDate;
            m_pLayout["pDateTimeContainer"].m_bVisible = bDate;
            m_pLayout["pTouchKeypadContainer"].m_bVisible = bKeypad;
            m_pLayout["pTouchKeyboardContainer"].m_bVisible = bKeyboard;

            if (bDate) {
                // The picker's m_bEventsDisabled is held on while its format and value are set and
                // cleared afterwards; the text box gets the same treatment below.
                m_pDateTimePicker.m_bEventsDisabled = true;
                m_pDateTimePicker.Format = m_bTime ? DateTimePickerFormat.Time : DateTimePickerFormat.Short;
                m_pDateTimePicker.ShowUpDown = m_bTime;
                // A starting value that is not a DateTime, including null, opens the picker at the
                // current time.
                m_pDateTimePicker.Value = m_pValue is DateTime ? (DateTime)m_pValue : DateTime.Now;
                m_pDateTimePicker.m_bEventsDisabled = false;
            }
            else {
                m_pInput.m_bEventsDisabled = true;
                m_pInput.Multiline = m_bMultiLine;
                m_pInput.ScrollBars = m_bMultiLine ? ScrollBars.Vertical : ScrollBars.None;
                // Return inserts a new line only in a multiline box when Enter does not submit.
                m_pInput.AcceptsReturn = m_bMultiLine && !m_bEnterSubmit;
                m_pInput.m_pType = m_pType;
                m_pInput.m_bCapsLock = m_bCapsLock;
                m_pInput.m_pValue = m_pValue;
                m_pInput.m_bEventsDisabled = false;
                // Selects the starting text so typing replaces it.
                m_pInput.SelectAll();
            }

            // Enter closes the window only while m_bEnterSubmit is set; otherwise the separate
            // submit button confirms.
            m_pEnter.Visible = m_bEnterSubmit;
            m_pSubmit.Visible = !m_bEnterSubmit;

            // Starts from 40 (description) plus 30 (status bar). For example, a number with the
            // keypad gives 40+30+50+230 = 350 by 400, and a multiline entry with no keyboard gives
            // 270 by 600.
            if (!m_bCustomSize) {
                int iHeight = 40 + 30;
                if (bDate) iHeight += 50;
                else iHeight += m_bMultiLine ? 200 : 50;
                if (bKeypad) iHeight += 230;
                int iWidth = 400;
                if (bKeyboard) {
                    // The keyboard row is 55% of the whole height.
                    iHeight = (int)(iHeight / 0.45m);
                    iWidth = 800;
                }
                else if (m_bMultiLine) {
                    iWidth = 600;
                }
                ClientSize = new Size(iWidth, iHeight);
                // Re-centres the window after each automatic resize.
                CenterToScreen();
            }
        }
        void OnShown(object sender, EventArgs e) {
            try {
                // Only int, decimal and string get focus here; short, double, byte and date
                // requests do not.
                if (m_pType == typeof(int) || m_pType == typeof(decimal) || m_pType == typeof(string)) {
                    m_pInput.Focus();
                }
            }
            catch (Exception err) {
                string sMessage = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }
        void OnKeyDown(object sender, KeyEventArgs e) {
            try {
                switch (e.KeyCode) {
                    case Keys.Return:
                        // When m_bEnterSubmit is false, Return is left unhandled, so a multiline
                        // box can use it for new lines.
                        if (m_bEnterSubmit) {
                            Submit();
                            e.Handled = true;
                        }
                        break;
                    case Keys.Escape:
                        // Escape gives Abort, unlike the cancel button, which gives Cancel; a
                        // caller testing for a closed-without-value result sees either one.
                        DialogResult = DialogResult.Abort;
                        e.Handled = true;
                        break;
                }
            }
            catch (Exception err) {
                string sMessage = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                try {
                    sys_dispose();
                }
                finally {
                    // In finally, so the base disposal still runs if sys_dispose throws.
                    base.Dispose(true);
                }
            }
            else {
                base.Dispose(false);
            }
        }

        #endregion

    }

