/*
 * Dialog for picking a payment term, kept as one shared window. The caller sets the term in
 * seconds (m_iPaymentTerm), the date it counts from (m_pCreated) and whether an empty term is
 * allowed, then shows the window and reads m_iPaymentTerm after an OK result. A term can be set in
 * three ways: a preset key, the day, hour, minute and second fields, or the calendar. Each way
 * writes m_iPaymentTerm first and then redraws the other two views from it, and event-disable
 * flags stop those redraws from feeding back. Return runs Submit, which checks the term, resets
 * the per-use settings and closes with OK; Escape closes with Abort. Each method except Dispose
 * catches its own exceptions and reports them through the four CDebug calls.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Windows.Forms;

partial class CWndPaymentTerm : CWindow
{
    /// <summary>
    /// The single shared window. The constructor registers itself here and Instance creates it on
    /// first use; a later constructor call finds this set and returns early, leaving that new
    /// object unregistered and without a layout.
    /// </summary>
    public static CWndPaymentTerm m_pInstance;
    
    /// <summary>
    /// Term in seconds, boxed so it can be null for "no term". The preset keys, the fields and the
    /// calendar all write it, and the caller reads it back after OK. The presets run from 0 to 90
    /// days, which is 7776000 s.
    /// </summary>
    public ValueType m_iPaymentTerm;
    /// <summary>
    /// Boxed DateTime that the term counts from. Null means DateTime.Now, which PaymentTermToDate
    /// or DateToPaymentTerm fix here on first use; the value then stays until Submit or Escape
    /// clears it.
    /// </summary>
    public ValueType m_pCreated;

    /// <summary>
    /// Lets Submit accept an empty term and shows the "not set" key. The caller must set it before
    /// the window loads, because InitializeScreen reads it then, and each successful Submit sets it
    /// back to false.
    /// </summary>
    public bool m_bAllowNull = false;

    // ############################################################
    // # Components                                               #
    // ############################################################
    public CPanel m_pLayout;
    /// <summary>
    /// Only created when CManager has a touch keypad. InitializeScreen treats null here as the
    /// signal to hide the keypad row and use the smaller window height.
    /// </summary>
    public CTouchKeyboard m_pTouchKeypad;
    public ArrayList m_aShortcuts;
    public CTextBox m_pDays;
    public CTextBox m_pHours;
    public CTextBox m_pMinutes;
    public CTextBox m_pSeconds;
    public CDateTimePicker m_pDate;
    /// <summary>
    /// Preset buttons, in the order of the term table in InitializeKeys. The EventArgs overload of
    /// OnSubmit acts only on senders found in this list.
    /// </summary>
    public ArrayList m_aKeys;
    public CPanel m_pKeysLayout;

    /// <summary>
    /// Right-click menu whose "Display" submenu toggles the hours and minutes fields.
    /// InitializeScreen looks the items up by Name, so the names set below must match the ones it
    /// uses.
    /// </summary>
    public ContextMenuStrip m_pMenu = null;
    
    public CWndPaymentTerm()
        : base()
    {
        // Stays false only if neither the try nor the catch runs to its end, for example when the
        // error report itself throws; finally then disposes the half-built window.
        bool bCalled = false;
        
        try
        {
            // A second construction returns here before any layout is built, so the extra object
            // is an empty window. Instance returns the working one.
            if (CWndPaymentTerm.m_pInstance != null)
            {
                bCalled = true;

                return;
            }
            CWndPaymentTerm.m_pInstance = this;

            Text = CTranslator.Translate("WndPaymentTerm" + "_" + "4F10046D", "Rok plačila");

            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.Sizable;

            // Load fills the views from the caller's settings, Shown focuses the days field and
            // KeyDown handles Return and Escape.
            Load += new EventHandler(this.OnLoad);
            Shown += new EventHandler(this.OnShown);
            KeyDown += new KeyEventHandler(this.OnKeyDown);

            Resize += new EventHandler(this.OnResize);

            // With KeyPreview the form sees key presses before the focused control does, so Return
            // and Escape work from any field or key.
            KeyPreview = true;

            m_pLayout = new CPanel();
            // Table markup laid out by CPanel. Each id names a cell that later code fills or shows
            // through m_pLayout[id]. The hours, minutes and seconds cells start hidden with
            // display: none; InitializeScreen can reveal hours and minutes, and nothing shown here
            // reveals seconds.
            m_pLayout.Initialize
                (
                    "<table>" +
                        "<tr height=\"20px\">" +
                            "<td width=\"*\">" +
                                CXml.Escape(CTranslator.Translate("WndPaymentTerm" + "_" + "4F3130F6", "Izberite rok plačila")) +
                            "</td>" +
                        "</tr>" +
                        "<tr height=\"100px\">" +
                            "<td width=\"*\" id=\"pKeys\"></td>" +
                        "</tr>" +
                        "<tr height=\"20px\">" +
                            "<td width=\"*\">" +
                                CXml.Escape(CTranslator.Translate("WndPaymentTerm" + "_" + "4F101F84", "Ali ročno vnesite rok plačila")) +
                            "</td>" +
                        "</tr>" +
                        "<tr height=\"22px\">" +
                            "<td width=\"30px\" id=\"pDays\"></td>" +
                            "<td width=\"30px\">" +
                                CXml.Escape(CTranslator.Translate("WndPaymentTerm" + "_" + "4F7B7699", "dni")) +
                            "</td>" +
                            "<td width=\"30px\" id=\"pHours\" style=\"display: none\"></td>" +
                            "<td width=\"30px\" style=\"display: none\" id=\"pHoursTitle\">" +
                                CXml.Escape(CTranslator.Translate("WndPaymentTerm" + "_" + "4F7B769C", "ur")) +
                            "</td>" +
                            "<td width=\"30px\" id=\"pMinutes\" style=\"display: none\"></td>" +
                            "<td width=\"40px\" style=\"display: none\" id=\"pMinutesTitle\">" +
                                CXml.Escape(CTranslator.Translate("WndPaymentTerm" + "_" + "4F7B76A0", "minut")) +
                            "</td>" +
                            "<td width=\"30px\" id=\"pSeconds\" style=\"display: none\"></td>" +
                            "<td width=\"40px\" style=\"display: none\" id=\"pSecondsTitle\">" +
                                CXml.Escape(CTranslator.Translate("WndPaymentTerm" + "_" + "4F7B76A3", "sekund")) +
                            "</td>" +
                        "</tr>" +
                        "<tr height=\"20px\">" +
                            "<td width=\"*\">" +
                                CXml.Escape(CTranslator.Translate("WndPaymentTerm" + "_" + "4F104111", "Ali izberite datum roka plačila iz koledarja")) +
                            "</td>" +
                        "</tr>" +
                        "<tr height=\"22px\">" +
                            "<td width=\"120px\" id=\"pDate\"></td>" +
                        "</tr>" +
                        "<tr height=\"*\">" +
                            "<td width=\"*\"></td>" +
                        "</tr>" +
                        "<tr height=\"230px\" id=\"pTouchKeypadContainer\" style=\"display: none\">" +
                            "<td width=\"*\" id=\"pTouchKeypad\"></td>" +
                        "</tr>" +
                        "<tr height=\"30px\" id=\"pStatus\">" +
                            "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
                                "<table bgcolor=\"#808080\">" +
                                    "<tr height=\"*\">" +
                                        "<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\">" +
                                        "</td>" +
                                    "</tr>" +
                                "</table>" +
                            "</td>" +
                        "</tr>" +
                    "</table>"
                );

            Controls.Add(m_pLayout);

            // Inner bar with a flexible left part for cancel and a 200px right part for submit.
            CPanel pShortcutsLayout = new CPanel();
            pShortcutsLayout.Initialize
                (
                    "<table bgcolor=\"#808080\">" +
                        "<tr height=\"*\">" +
                            "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
                            "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
                        "</tr>" +
                    "</table>"
                );

            m_pLayout["pShortcuts"].Controls.Add(pShortcutsLayout);

            FlowLayoutPanel pShortcutsLayoutLeft = new FlowLayoutPanel();
            pShortcutsLayoutLeft.Dock = DockStyle.Fill;

            pShortcutsLayout["pShortcutsLeft"].Controls.Add(pShortcutsLayoutLeft);

            FlowLayoutPanel pShortcutsLayoutRight = new FlowLayoutPanel();
            pShortcutsLayoutRight.Dock = DockStyle.Fill;
            // Flowing right to left puts the submit button against the right edge.
            pShortcutsLayoutRight.FlowDirection = FlowDirection.RightToLeft;

            pShortcutsLayout["pShortcutsRight"].Controls.Add(pShortcutsLayoutRight);

            m_aShortcuts = new ArrayList();
            // Cancel goes on the left with Keys.Escape and submit on the right with Keys.Return,
            // the same two keys OnKeyDown acts on.
            m_aShortcuts.Add(this.AddShortcutButton(pShortcutsLayoutLeft, Keys.Escape, CTranslator.Translate("WndPaymentTerm" + "_" + "CANCELLOWER", "prekliči")));
            CButton pSubmitButton = this.AddShortcutButton(pShortcutsLayoutRight, Keys.Return, CTranslator.Translate("WndPaymentTerm" + "_" + "SUBMITLOWER", "potrdi"));
            pSubmitButton.BackColor = ColorTranslator.FromHtml("#16D535");
            pSubmitButton.m_pBorderColor = ColorTranslator.FromHtml("#565656");

            m_aShortcuts.Add(pSubmitButton);

            m_pMenu = new ContextMenuStrip();

            CToolStripMenuItem m_pItem = new CToolStripMenuItem();
            m_pItem.Name = "Display";
            m_pItem.Text = CTranslator.Translate("WndPaymentTerm" + "_" + "4E4CEBE8", "Prikazuj");
            m_pMenu.Items.Add(m_pItem);

            CToolStripMenuItem pDisplayHours = new CToolStripMenuItem();
            pDisplayHours.Name = "DisplayHours";
            pDisplayHours.Text = CTranslator.Translate("WndPaymentTerm" + "_" + "4F11FEA3", "Ure");
            // Menu Submit goes to the MenuEventArgs overload of OnSubmit, which flips the saved
            // option instead of ticking the item directly.
            pDisplayHours.Submit += new MenuEventHandler(this.OnSubmit);
            (m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems.Add(pDisplayHours);
            
            CToolStripMenuItem pDisplayMinutes = new CToolStripMenuItem();
            pDisplayMinutes.Name = "DisplayMinutes";
            pDisplayMinutes.Text = CTranslator.Translate("WndPaymentTerm" + "_" + "4F11FEB3", "Minute");
            pDisplayMinutes.Submit += new MenuEventHandler(this.OnSubmit);
            (m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems.Add(pDisplayMinutes);

            this.ContextMenuStrip = m_pMenu;
          
            m_pDate = new CDateTimePicker();
            
            m_pLayout["pDate"].Controls.Add(m_pDate);
            
            // Calendar edits reach the date branch of OnValueChanged, which turns the date back
            // into a term.
            m_pDate.ValueChanged += new EventHandler(this.OnValueChanged);

            // The keys are built after m_pLayout exists, because they go into its pKeys cell.
            this.InitializeKeys();

            // Integer fields. An edit in any of the four is taken by OnValueChanged as a new term,
            // and the calendar moves to match.
            m_pDays = new CTextBox(typeof(int));
            
            m_pLayout["pDays"].Controls.Add(m_pDays);
            
            m_pDays.m_bSelectAll = true;
            
            m_pDays.ValueChanged += new EventHandler(this.OnValueChanged);

            m_pHours = new CTextBox(typeof(int));
            
            m_pLayout["pHours"].Controls.Add(m_pHours);
            
            m_pHours.m_bSelectAll = true;
            
            m_pHours.ValueChanged += new EventHandler(this.OnValueChanged);
            
            m_pMinutes = new CTextBox(typeof(int));
            
            m_pLayout["pMinutes"].Controls.Add(m_pMinutes);
            
            m_pMinutes.m_bSelectAll = true;
            
            m_pMinutes.ValueChanged += new EventHandler(this.OnValueChanged);

            m_pSeconds = new CTextBox(typeof(int));
            
            m_pLayout["pSeconds"].Controls.Add(m_pSeconds);
            
            m_pSeconds.m_bSelectAll = true;
            
            m_pSeconds.ValueChanged += new EventHandler(this.OnValueChanged);
            
            // The keypad is built from the "TouchKeypad" entry of the shared keypad and sits in a
            // row that InitializeScreen shows only when this branch ran.
            if (CManager.Instance.m_pTouchKeypad != null)
            {
                m_pTouchKeypad = new CTouchKeyboard(CManager.Instance.m_pTouchKeypad["TouchKeypad"]);
                m_pLayout["pTouchKeypad"].Controls.Add(m_pTouchKeypad);
            }
            
            bCalled = true;
        }
        catch (Exception e)
        {
            // The report carries both the exception's own trace and the current call stack.
            String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
            bCalled = true;
        }
        finally
        {
            if (!bCalled)
                base.Dispose(true);
        }
    }

    /// <summary>
    /// Does no work. Dispose(true) calls it before the base cleanup, which runs whatever fo does.
    /// </summary>
    private void
    fo()
    {
        try
        {
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    
    /// <summary>
    /// Creates the window on first use and returns the same object afterwards. The constructor
    /// reports its own errors, so they are not thrown here.
    /// </summary>
    public static CWndPaymentTerm Instance
    {
        get
        {
            try
            {
                if (CWndPaymentTerm.m_pInstance == null)
                {
                    CWndPaymentTerm.m_pInstance = new CWndPaymentTerm();
                }
            }
            catch (Exception e)
            {
                String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
            
            return CWndPaymentTerm.m_pInstance;
        }
    }

    /// <summary>
    /// Confirms the term for a caller waiting on the dialog. The fields are read again first, so
    /// the saved term is the one the fields give, not a value left by a key or the calendar.
    /// </summary>
    public void
    Submit()
    {
        try
        {
            this.InputsToPaymentTerm();

            // An empty term passes only with m_bAllowNull set. The error box leaves the window
            // open so the entry can be corrected.
            if ((m_iPaymentTerm == null) && (m_bAllowNull == false))
            {
                CDebug.Show(CTranslator.Translate("WndPaymentTerm" + "_" + "4F121B83", "Napačen vnos roka plačila."), CDebug.Error);

                return;
            }

            // A negative term is refused with the same message. The (int) unbox needs the stored
            // term to be a boxed int; any other type throws into the catch.
            if ((m_iPaymentTerm != null) && ((int)m_iPaymentTerm < 0))
            {
                CDebug.Show(CTranslator.Translate("WndPaymentTerm" + "_" + "4F121B83", "Napačen vnos roka plačila."), CDebug.Error);

                return;
            }

            // Resets the settings for the next use of the shared window: null is refused again and
            // the base date falls back to now unless the caller sets them again.
            m_bAllowNull = false;
            m_pCreated = null;

            // Setting DialogResult closes a window shown with ShowDialog, which then returns OK.
            DialogResult = DialogResult.OK;
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    
    /// <summary>
    /// Splits m_iPaymentTerm through CPaymentTerm into day, hour, minute and second parts and
    /// writes each part into its field, including the hidden ones.
    /// </summary>
    public void
    PaymentTermToInputs()
    {
        try
        {
            CPaymentTerm.TPaymentTerm pPaymentTerm = CPaymentTerm.GetPaymentTerm(m_iPaymentTerm);

            // The flag is raised around each write so the write is not taken as an edit. If
            // ValueChanged fired here, OnValueChanged would rebuild the term from fields that are
            // only partly updated and move the calendar.
            m_pDays.m_bEventsDisabled = true;
            m_pDays.m_pValue = pPaymentTerm.m_iDays;
            m_pDays.m_bEventsDisabled = false;

            m_pHours.m_bEventsDisabled = true;
            m_pHours.m_pValue = pPaymentTerm.m_iHours;
            m_pHours.m_bEventsDisabled = false;

            m_pMinutes.m_bEventsDisabled = true;
            m_pMinutes.m_pValue = pPaymentTerm.m_iMinutes;
            m_pMinutes.m_bEventsDisabled = false;

            m_pSeconds.m_bEventsDisabled = true;
            m_pSeconds.m_pValue = pPaymentTerm.m_iSeconds;
            m_pSeconds.m_bEventsDisabled = false;
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    
    /// <summary>
    /// Shows the term as a due date: CDate.Date of the base date plus the term in seconds. For
    /// example, the 15-day key (1296000 s) puts the calendar fifteen days after the base day.
    /// </summary>
    public void
    PaymentTermToDate()
    {
        try
        {
            // Fixing the base once means DateToPaymentTerm later measures from the same point this
            // method used.
            if (m_pCreated == null)
            {
                m_pCreated = DateTime.Now;
            }

            // Raised before the write so the date branch of OnValueChanged returns, instead of
            // turning this date back into a term and rewriting the fields.
            m_pDate.m_bEventsDisabled = true;

            int iPaymentTerm;

            // A null term counts as 0, so "not set" and "paid" both show the base day itself.
            if (m_iPaymentTerm == null)
                iPaymentTerm = 0;
            else
                iPaymentTerm = (int)m_iPaymentTerm;

            // (DateTime)(object) unboxes the stored DateTime; anything else stored here throws and
            // lands in the catch.
            DateTime pPaidDate = CDate.Date((DateTime)(object)m_pCreated).AddSeconds(iPaymentTerm);

            m_pDate.Value = pPaidDate;

            m_pDate.m_bEventsDisabled = false;
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    
    /// <summary>
    /// Puts the caret in the days field once the window is visible, so typing a number starts a
    /// manual term.
    /// </summary>
    public void
    OnShown(Object pSender, EventArgs e)
    {
        try
        {
            m_pDays.Focus();
        }
        catch (Exception ex)
        {
            String sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    
    /// <summary>
    /// Keeps the three views in step, always through m_iPaymentTerm. A field edit rebuilds the term
    /// from all four fields and moves the calendar; a calendar edit derives the term from the date
    /// and rewrites the fields.
    /// </summary>
    public void
    OnValueChanged(Object pSender, EventArgs e)
    {
        try
        {
            // This branch has no flag check of its own. During PaymentTermToInputs it relies on
            // each field's m_bEventsDisabled.
            if ((pSender == m_pDays) || (pSender == m_pHours) || (pSender == m_pMinutes) || (pSender == m_pSeconds))
            {
                this.InputsToPaymentTerm();
                this.PaymentTermToDate();
            }

            if (pSender == m_pDate)
            {
                // True only while PaymentTermToDate writes the date, so that write does not loop
                // back into the fields.
                if (m_pDate.m_bEventsDisabled == true)
                    return;

                this.DateToPaymentTerm();
                this.PaymentTermToInputs();
            }
        }
        catch (Exception ex)
        {
            String sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    
    public void
    OnKeyDown(Object pSender, KeyEventArgs e)
    {
        try
        {
            switch (e.KeyCode)
            {
                // Handled stops the focused control from also acting on Return. Submit can still
                // leave the window open when the term is wrong.
                case Keys.Return:   this.Submit();

                                    e.Handled = true;

                                    break;

                // Abort, not OK, tells the caller that nothing was confirmed. The base date is
                // cleared so the next use starts from now, while m_iPaymentTerm keeps its last
                // value.
                case Keys.Escape:   m_pCreated = null;

                                    DialogResult = DialogResult.Abort;

                                    e.Handled = true;

                                    break;
            }
        }
        catch (Exception ex)
        {
            String sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    
    public void
    OnResize(Object pSender, EventArgs e)
    {
        try
        {
        }
        catch (Exception ex)
        {
            String sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    
    /// <summary>
    /// Toggles a display option. The new value is the opposite of the item's current tick; it is
    /// saved through COptions, and InitializeScreen then re-reads it to show or hide the cells and
    /// set the tick. Example: hours hidden and item unticked, a click saves bDisplayHours true, the
    /// hours field and its label appear and the item becomes ticked.
    /// </summary>
    public void
    OnSubmit(Object pSender, MenuEventArgs e)
    {
        try
        {
            CToolStripMenuItem pItem = e.m_pItem;

            if (pItem.Name == "DisplayHours")
            {
                bool bDisplayHours = (pItem.Checked == true ? false : true);
                
                COptions.m_pOptions["Options"]["WndPaymentTerm"].SetAttribute("bDisplayHours", CXml.ObjToXml(bDisplayHours));
                COptions.SaveOptions();

                this.InitializeScreen();
            }
            
            if (pItem.Name == "DisplayMinutes")
            {
                bool bDisplayMinutes = (pItem.Checked == true ? false : true);
                
                COptions.m_pOptions["Options"]["WndPaymentTerm"].SetAttribute("bDisplayMinutes", CXml.ObjToXml(bDisplayMinutes));
                COptions.SaveOptions();

                this.InitializeScreen();
            }
        }
        catch (Exception ex)
        {
            String sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    
    /// <summary>
    /// Builds the preset keys of "Izberite rok plačila": not set (null, shown only while a null term
    /// is allowed), paid (0) and the usual terms in days. Each key carries its term in seconds in
    /// m_pData and is labelled as CPaymentTerm writes that term.
    /// </summary>
    public void
    InitializeKeys()
    {
        try
        {
            // The terms are in seconds: 8 days is 8 × 86400 = 691200 s and 90 days is 7776000 s,
            // both well within int.
            ValueType[] aPaymentTerms = new ValueType[]
                {
                    null,
                    0,
                    8 * 24 * 60 * 60,
                    15 * 24 * 60 * 60,
                    30 * 24 * 60 * 60,
                    45 * 24 * 60 * 60,
                    60 * 24 * 60 * 60,
                    90 * 24 * 60 * 60
                };

            // Two rows of four keys fill the 100px cell pKeys.
            int iColumns = 4;
            String sHtml = "<table>";
            // A row opens at i = 0 and 4 and closes at i = 3 and 7. The last-key test also closes
            // a short final row, so a six-term table would close at i = 5. Each cell is named pKey
            // plus its index, which is how the second loop finds it.
            for (int i = 0; i < aPaymentTerms.Length; i++)
            {
                if (i % iColumns == 0)
                    sHtml += "<tr height=\"50px\">";
                sHtml += "<td width=\"100px\" style=\"padding: 2px\" id=\"pKey" + i + "\"></td>";
                if ((i % iColumns == iColumns - 1) || (i == aPaymentTerms.Length - 1))
                    sHtml += "</tr>";
            }
            sHtml += "</table>";

            m_pKeysLayout = new CPanel();
            m_pKeysLayout.Initialize(sHtml);
            m_pLayout["pKeys"].Controls.Add(m_pKeysLayout);

            m_aKeys = new ArrayList();
            for (int i = 0; i < aPaymentTerms.Length; i++)
            {
                CButton pKey = new CButton();
                // The "not set" entry stays null here; InitializeScreen hides exactly the keys
                // whose m_pData is null.
                pKey.m_pData = aPaymentTerms[i];
                pKey.Text = CPaymentTerm.GetPaymentTerm(aPaymentTerms[i]).m_sPaymentTerm;
                pKey.TabStop = false;
                // A key press goes to the EventArgs overload of OnSubmit, not to Submit, so a key
                // only fills the views and still needs confirming.
                pKey.Submit += new EventHandler(this.OnSubmit);
                m_pKeysLayout["pKey" + i].Controls.Add(pKey);

                m_aKeys.Add(pKey);
            }
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Shows the hours and minutes fields as the options (context menu "Prikazuj") say, the "not
    /// set" key only while a null term is allowed and the touch keypad when the workstation has one.
    /// </summary>
    public void
    InitializeScreen()
    {
        try
        {
            // Missing attributes read as false, so hours and minutes stay hidden until they are
            // switched on from the menu.
            System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["WndPaymentTerm"];

            bool bDisplayHours = CXml.GetAttribute(pOptions, "bDisplayHours", false);
            bool bDisplayMinutes = CXml.GetAttribute(pOptions, "bDisplayMinutes", false);

            m_pLayout["pHours"].m_bVisible = bDisplayHours;
            m_pLayout["pHoursTitle"].m_bVisible = bDisplayHours;
            m_pLayout["pMinutes"].m_bVisible = bDisplayMinutes;
            m_pLayout["pMinutesTitle"].m_bVisible = bDisplayMinutes;

            CToolStripMenuItem pDisplay = m_pMenu.Items["Display"] as CToolStripMenuItem;
            (pDisplay.DropDownItems["DisplayHours"] as CToolStripMenuItem).Checked = bDisplayHours;
            (pDisplay.DropDownItems["DisplayMinutes"] as CToolStripMenuItem).Checked = bDisplayMinutes;

            // Only the "not set" key depends on m_bAllowNull; every other key stays visible.
            foreach (CButton pKey in m_aKeys)
            {
                if (pKey.m_pData == null)
                    pKey.Visible = m_bAllowNull;
            }

            bool bTouchKeypad = (m_pTouchKeypad != null);
            m_pLayout["pTouchKeypadContainer"].m_bVisible = bTouchKeypad;

            // Fixed size. The keypad case is 230 px taller, 330 + 230 = 560, which matches the
            // height of the keypad row.
            Size = new Size(420, bTouchKeypad ? 560 : 330);
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The term of the days, hours, minutes and seconds fields; null when all of them are empty.
    /// </summary>
    public void
    InputsToPaymentTerm()
    {
        try
        {
            // "as ValueType" passes null for a field whose value is null or not a value type, so
            // CPaymentTerm receives null parts rather than zeros.
            m_iPaymentTerm = CPaymentTerm.GetPaymentTerm(m_pDays.m_pValue as ValueType, m_pHours.m_pValue as ValueType, m_pMinutes.m_pValue as ValueType, m_pSeconds.m_pValue as ValueType);
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The term of the chosen due date: the seconds from the start of the base day (m_pCreated) to
    /// it, the reverse of PaymentTermToDate. A date before the base day gives a negative term,
    /// which Submit refuses.
    /// </summary>
    public void
    DateToPaymentTerm()
    {
        try
        {
            if (m_pCreated == null)
            {
                m_pCreated = DateTime.Now;
            }

            // Example: a date 45 days after the base day gives 3888000 s. The int cast drops
            // fractional seconds toward zero, and an int holds terms up to about 24855 days.
            TimeSpan pTerm = m_pDate.Value - CDate.Date((DateTime)(object)m_pCreated);

            m_iPaymentTerm = (int)pTerm.TotalSeconds;
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Lays the screen out and shows the term the caller set (m_iPaymentTerm, from m_pCreated) in
    /// the fields and as a date.
    /// </summary>
    public void
    OnLoad(Object pSender, EventArgs e)
    {
        // The order matters. The screen is laid out first so visibility is set, then the fields,
        // then the calendar. Both of the last two read m_iPaymentTerm, and the guarded field
        // writes leave it unchanged.
        try
        {
            this.InitializeScreen();
            this.PaymentTermToInputs();
            this.PaymentTermToDate();
        }
        catch (Exception ex)
        {
            String sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// A preset key puts its term in the fields and the calendar; "potrdi" then confirms it.
    /// </summary>
    public void
    OnSubmit(Object pSender, EventArgs e)
    {
        try
        {
            CButton pKey = pSender as CButton;

            // Menu items arrive at the other overload; here only buttons registered in m_aKeys
            // change the term.
            if ((pKey != null) && m_aKeys.Contains(pKey))
            {
                // "as ValueType" keeps the null key as null, so "not set" clears the term and the
                // calendar shows the base day.
                m_iPaymentTerm = pKey.m_pData as ValueType;

                this.PaymentTermToInputs();
                this.PaymentTermToDate();
            }
        }
        catch (Exception ex)
        {
            String sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    
    /// <summary>
    /// Only the disposing path runs fo; the finalizer path goes straight to the base.
    /// </summary>
    protected override void
    Dispose(bool bDisposing)
    {
        if (bDisposing == true)
        {
            try
            {
                this.fo();
            }
            finally
            {
                // The base cleanup sits in finally so the window is still released when fo throws.
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
