/*
 * Base form for the program's windows: it builds a row of toolbar picture buttons and panels of
 * shortcut buttons. Each shortcut button holds a key code, and pressing it feeds that key back
 * into the form's own key handling. AddShortcutButton records each button's send type in
 * m_pSendSettings. OnSubmit reads that type together with the button's m_pData and raises the key
 * through ForceOnKeyDown or ForceOnKeyUp. InitializeShortcuts switches which shortcut container is
 * visible inside m_pShortcuts, and EnableOverlay and DisableOverlay show and hide a shading panel.
 * Most methods catch their own exceptions and report them through CDebug instead of passing them
 * on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;


partial class CWindow : Form
{
    /// <summary>
    /// Send type of each shortcut button, keyed by the button. AddShortcutButton writes it and
    /// OnSubmit reads it; a button missing from it is treated as KeyDown.
    /// </summary>
    public readonly Dictionary<CButton, SendType> m_pSendSettings = new Dictionary<CButton, SendType>();

    /// <summary>
    /// Parent of the shortcut containers. InitializeShortcuts does nothing while this is null, so
    /// it has to be set before that call.
    /// </summary>
    public CPanel.Element m_pShortcuts;
    /// <summary>
    /// Every shortcut button and custom control added through AddShortcutButton or
    /// AddShortcutCustomControl, in the order added, whatever container each was put in.
    /// </summary>
    public ArrayList m_aShortcutsButtons;
    /// <summary>
    /// Receives the buttons from AddToolbarButton. The constructor creates it empty, but this class
    /// does not place it on the form itself.
    /// </summary>
    public FlowLayoutPanel m_pToolbarButtons;

    /// <summary>
    /// Shade panel, null until the first EnableOverlay, then kept and reused.
    /// </summary>
    public COverlayPanel m_pOverlayPanel;

    public CWindow()
    {
        try
        {
            this.KeyPreview = true;
            this.BackColor = Color.White;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MinimizeBox = false;

            // If the icon cannot be loaded the exception is ignored and the form keeps its default
            // icon.
            try { this.Icon = new Icon(CResources.GetBase64Resource("app.ico.b64", "RCDATA")); }
            catch (Exception a_pException) { }

            if (this.m_aShortcutsButtons == null) this.m_aShortcutsButtons = new ArrayList();
            if (this.m_pToolbarButtons == null) this.m_pToolbarButtons = new FlowLayoutPanel();
        }
        catch (Exception a_pException)
        {
            // The report joins the exception's own stack trace with the current one. It is then
            // logged, written, mailed and shown; the other catch blocks of this class build the
            // same report.
            var a_sError = a_pException.Message + "(" + a_pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(a_sError);
            CDebug.Write(a_sError);
            CDebug.SendMail("Debug report", a_sError);
            CDebug.Show(a_sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Selects which event of a shortcut button reaches OnSubmit. None, or any value not listed,
    /// attaches no handler, so that button raises nothing into the window.
    /// </summary>
    public enum HandleType
    {
        MouseDown = 1,

        MouseUp = 3,

        OnClick = 2,

        None = 4,
    }

    /// <summary>
    /// Tells OnSubmit how to pass a shortcut button's key on: KeyDown calls ForceOnKeyDown, KeyUp
    /// calls ForceOnKeyUp, and None calls neither.
    /// </summary>
    public enum SendType
    {
        KeyDown = 1,

        KeyUp = 2,

        None = 3,
    }

    /// <summary>
    /// Creates a CToolbarButton, wires its Submit event to OnSubmit and appends it to
    /// m_pToolbarButtons. a_sId becomes the control's Name. Returns null if any step throws.
    /// </summary>
    public CPictureBox AddToolbarButton(string a_sId, Image a_pImage, Size a_pSize, string a_sToolTip)
    {
        CPictureBox a_pResult = null;

        try
        {
            a_pResult = new CToolbarButton();
            a_pResult.Margin = new Padding(0, 0, 1, 0);
            a_pResult.Size = a_pSize;
            a_pResult.Image = a_pImage;
            a_pResult.Name = a_sId;
            a_pResult.BackColor = Color.Transparent;
            // The button is added hidden and appears only once the caller shows the returned
            // control.
            a_pResult.Hide();

            a_pResult.Submit += this.OnSubmit;

            // Each toolbar button gets its own ToolTip instance carrying a_sToolTip.
            var a_pToolTip = new ToolTip();
            a_pToolTip.SetToolTip(a_pResult, a_sToolTip);

            this.m_pToolbarButtons.Controls.Add(a_pResult);
        }
        catch (Exception a_pException)
        {
            var a_sError = a_pException.Message + "(" + a_pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(a_sError);
            CDebug.Write(a_sError);
            CDebug.SendMail("Debug report", a_sError);
            CDebug.Show(a_sError, CDebug.Error);
        }

        return a_pResult;
    }

    /// <summary>
    /// Builds an 80 by 26 shortcut button labelled with a_sDescription and stores the key in
    /// m_pData and the send type in m_pSendSettings. It wires the chosen event to OnSubmit, then
    /// adds the button both to a_pTarget and to m_aShortcutsButtons. Returns null if a step throws.
    /// </summary>
    public CButton AddShortcutButton(Control a_pTarget, Enum a_iKeyCode, string a_sDescription, HandleType a_iHandleType, SendType a_iSendType)
    {
        CButton a_pResult = null;

        try
        {
            string a_sShortcut = null;

            // Only F1 to F12, Escape and Enter get a key caption; any other key, or a null one,
            // leaves m_sShortcut null while m_pData still holds the key. The cast unboxes to Keys,
            // so an Enum of another type throws here and the method returns null after reporting.
            if (a_iKeyCode != null)
                if ((Keys)a_iKeyCode == Keys.F1) a_sShortcut = "F1";
                else if ((Keys)a_iKeyCode == Keys.F2) a_sShortcut = "F2";
                else if ((Keys)a_iKeyCode == Keys.F3) a_sShortcut = "F3";
                else if ((Keys)a_iKeyCode == Keys.F4) a_sShortcut = "F4";
                else if ((Keys)a_iKeyCode == Keys.F5) a_sShortcut = "F5";
                else if ((Keys)a_iKeyCode == Keys.F6) a_sShortcut = "F6";
                else if ((Keys)a_iKeyCode == Keys.F7) a_sShortcut = "F7";
                else if ((Keys)a_iKeyCode == Keys.F8) a_sShortcut = "F8";
                else if ((Keys)a_iKeyCode == Keys.F9) a_sShortcut = "F9";
                else if ((Keys)a_iKeyCode == Keys.F10) a_sShortcut = "F10";
                else if ((Keys)a_iKeyCode == Keys.F11) a_sShortcut = "F11";
                else if ((Keys)a_iKeyCode == Keys.F12) a_sShortcut = "F12";
                else if ((Keys)a_iKeyCode == Keys.Escape) a_sShortcut = "ESC";
                else if ((Keys)a_iKeyCode == Keys.Enter) a_sShortcut = "ENTER";

            a_pResult = new CButton();
            a_pResult.Dock = DockStyle.None;
            // A button made with HandleType.None gets no handler here, so pressing it does not
            // reach OnSubmit.
            if (a_iHandleType == HandleType.MouseDown)
            {
                a_pResult.MouseDown += this.OnMouseDown;
            }
            else if (a_iHandleType == HandleType.MouseUp)
            {
                a_pResult.MouseUp += this.OnMouseUp;
            }
            else if (a_iHandleType == HandleType.OnClick)
            {
                a_pResult.Submit += this.OnSubmit;
            }
            a_pResult.Size = new Size(80, 26);
            a_pResult.m_sShortcut = a_sShortcut;
            a_pResult.Text = a_sDescription;
            a_pResult.BackColor = ColorTranslator.FromHtml("#FFE589");
            a_pResult.Font = new Font("Arial", 11, FontStyle.Regular, GraphicsUnit.Pixel);
            a_pResult.m_pBorderColor = ColorTranslator.FromHtml("#565656");
            a_pResult.Margin = new Padding(0, 0, 1, 1);
            // OnSubmit raises a key event only when this holds a Keys value.
            a_pResult.m_pData = a_iKeyCode;
            a_pResult.m_pHorizontalAlignment = StringAlignment.Far;
            a_pResult.m_pVerticalAlignment = StringAlignment.Center;
            this.m_pSendSettings[a_pResult] = a_iSendType;
            a_pResult.m_bSelectable = false;
            a_pTarget.Controls.Add(a_pResult);
            this.m_aShortcutsButtons.Add(a_pResult);
        }
        catch (Exception a_pException)
        {
            var a_sError = a_pException.Message + "(" + a_pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(a_sError);
            CDebug.Write(a_sError);
            CDebug.SendMail("Debug report", a_sError);
            CDebug.Show(a_sError, CDebug.Error);
        }

        return a_pResult;
    }

    /// <summary>
    /// Shortcut button that fires on click and sends its key as KeyDown.
    /// </summary>
    public CButton AddShortcutButton(Control a_pTarget, Enum a_iKeyCode, string a_sDescription)
    {
        var a_pResult = this.AddShortcutButton(a_pTarget, a_iKeyCode, a_sDescription, CWindow.HandleType.OnClick, SendType.KeyDown);
        return a_pResult;
    }

    /// <summary>
    /// Puts any control into a shortcut row beside the buttons. It keeps the control's width, sets
    /// its height to 25, gives it the buttons' margin and records it in m_aShortcutsButtons. Unlike
    /// AddShortcutButton, it wires nothing to OnSubmit and stores no send type.
    /// </summary>
    public void AddShortcutCustomControl(Control a_pTarget, Control a_pControl)
    {
        try
        {
            a_pControl.Dock = DockStyle.None;
            a_pControl.Size = new Size(a_pControl.Width, 25);
            a_pControl.Margin = new Padding(0, 0, 1, 1);
            a_pTarget.Controls.Add(a_pControl);
            this.m_aShortcutsButtons.Add(a_pControl);
        }
        catch (Exception a_pException)
        {
            var a_sError = a_pException.Message + "(" + a_pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(a_sError);
            CDebug.Write(a_sError);
            CDebug.SendMail("Debug report", a_sError);
            CDebug.Show(a_sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Makes a_pShortcutsContainer the only shown child of m_pShortcuts: every other child is
    /// hidden, and the container is shown if it is already a child or added if it is not. Example:
    /// with children A and B shown, passing a new C hides A and B and adds C; passing A later shows
    /// A and hides B and C.
    /// </summary>
    public void InitializeShortcuts(Control a_pShortcutsContainer)
    {
        try
        {
            if (this.m_pShortcuts == null) return;

            var a_bMatch = false;

            for (var a_iIndex = 0; a_iIndex < this.m_pShortcuts.Controls.Count; a_iIndex++)
                if (this.m_pShortcuts.Controls[a_iIndex] == a_pShortcutsContainer)
                {
                    a_bMatch = true;
                    this.m_pShortcuts.Controls[a_iIndex].Show();
                }
                else
                {
                    this.m_pShortcuts.Controls[a_iIndex].Hide();
                }

            if (!a_bMatch)
            {
                // A newly added container gets no Show call, so it keeps the visibility it already
                // had.
                this.m_pShortcuts.Controls.Add(a_pShortcutsContainer);
            }
        }
        catch (Exception a_pException)
        {
            var a_sError = a_pException.Message + "(" + a_pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(a_sError);
            CDebug.Write(a_sError);
            CDebug.SendMail("Debug report", a_sError);
            CDebug.Show(a_sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Shows the shade panel over the form at a_iShadePercent. The panel is created and added to
    /// Controls on the first call only; later calls just update the percentage and show it again.
    /// </summary>
    public void EnableOverlay(int a_iShadePercent)
    {
        try
        {
            if (this.m_pOverlayPanel == null)
            {
                this.m_pOverlayPanel = new COverlayPanel();
                this.m_pOverlayPanel.Visible = false;

                this.Controls.Add(this.m_pOverlayPanel);
            }

            this.m_pOverlayPanel.m_iShadePercent = a_iShadePercent;
            this.m_pOverlayPanel.Visible = true;

            // Processes pending window messages 50 times with a 1 ms sleep between rounds, so this
            // takes at least about 50 ms. Queued messages, including the overlay's painting and
            // any clicks or keys, run inside this call.
            for (int i = 0; i < 50; i++)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(1);
            }
        }
        catch (Exception a_pException)
        {
            var a_sError = a_pException.Message + "(" + a_pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(a_sError);
            CDebug.Write(a_sError);
            CDebug.SendMail("Debug report", a_sError);
            CDebug.Show(a_sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Only hides the panel: it stays in Controls and keeps its shade percent for the next
    /// EnableOverlay. Does nothing before the first EnableOverlay or after the panel has lost its
    /// parent.
    /// </summary>
    public void DisableOverlay()
    {
        try
        {
            if (m_pOverlayPanel != null && m_pOverlayPanel.Parent != null)
            {
                m_pOverlayPanel.Visible = false;
            }
        }
        catch (Exception a_pException)
        {
            var a_sError = a_pException.Message + "(" + a_pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(a_sError);
            CDebug.Write(a_sError);
            CDebug.SendMail("Debug report", a_sError);
            CDebug.Show(a_sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Lets code outside the form run the protected OnKeyUp, which raises the form's KeyUp event
    /// along with any override a derived window has.
    /// </summary>
    public void ForceOnKeyUp(KeyEventArgs a_pEvent)
    {
        try
        {
            this.OnKeyUp(a_pEvent);
        }
        catch (Exception a_pException)
        {
            var a_sError = a_pException.Message + "(" + a_pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(a_sError);
            CDebug.Write(a_sError);
            CDebug.SendMail("Debug report", a_sError);
            CDebug.Show(a_sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Outside entry to the protected OnKeyDown; OnSubmit uses it for KeyDown buttons.
    /// </summary>
    public void ForceOnKeyDown(KeyEventArgs a_pEvent)
    {
        try
        {
            this.OnKeyDown(a_pEvent);
        }
        catch (Exception a_pException)
        {
            var a_sError = a_pException.Message + "(" + a_pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(a_sError);
            CDebug.Write(a_sError);
            CDebug.SendMail("Debug report", a_sError);
            CDebug.Show(a_sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Reading Handle creates the window handle if the form does not have one yet.
    /// </summary>
    public void LockWindowUpdate()
    {
        try
        {
            CWindowExternalInvokes.LockWindowUpdate(this.Handle);
        }
        catch (Exception a_pException)
        {
            var a_sError = a_pException.Message + "(" + a_pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(a_sError);
            CDebug.Write(a_sError);
            CDebug.SendMail("Debug report", a_sError);
            CDebug.Show(a_sError, CDebug.Error);
        }
    }

    public void UnLockWindowUpdate()
    {
        try
        {
            // Same native call as LockWindowUpdate, but with a zero handle instead of this form's
            // handle.
            CWindowExternalInvokes.LockWindowUpdate(new IntPtr(0));
        }
        catch (Exception a_pException)
        {
            var a_sError = a_pException.Message + "(" + a_pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(a_sError);
            CDebug.Write(a_sError);
            CDebug.SendMail("Debug report", a_sError);
            CDebug.Show(a_sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Attached by AddShortcutButton for HandleType.MouseDown; a press of any mouse button forwards
    /// straight to OnSubmit.
    /// </summary>
    private void OnMouseDown(object a_pSource, MouseEventArgs a_pEvent)
    {
        try
        {
            this.OnSubmit(a_pSource, a_pEvent);
        }
        catch (Exception a_pException)
        {
            var a_sError = a_pException.Message + "(" + a_pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(a_sError);
            CDebug.Write(a_sError);
            CDebug.SendMail("Debug report", a_sError);
            CDebug.Show(a_sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Attached for HandleType.MouseUp; the release of any mouse button forwards to OnSubmit.
    /// </summary>
    private void OnMouseUp(object a_pSource, MouseEventArgs a_pEvent)
    {
        try
        {
            this.OnSubmit(a_pSource, a_pEvent);
        }
        catch (Exception a_pException)
        {
            var a_sError = a_pException.Message + "(" + a_pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(a_sError);
            CDebug.Write(a_sError);
            CDebug.SendMail("Debug report", a_sError);
            CDebug.Show(a_sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Default handling of the window's buttons. A shortcut button carries its key in m_pData, and
    /// the key is passed to the window's own key handling as KeyDown or KeyUp, as recorded in
    /// m_pSendSettings when the button was made (SendType.None sends nothing). Derived windows
    /// handle their other buttons first and then call this.
    /// </summary>
    public virtual void OnSubmit(object a_pSource, EventArgs a_pEvent)
    {
        try
        {
            var a_pButton = a_pSource as CButton;
            // A source that is not a CButton, or whose m_pData is null or not a Keys value, is
            // ignored here.
            if (a_pButton == null || !(a_pButton.m_pData is Keys)) return;

            var a_iSendType = SendType.KeyDown;
            if (this.m_pSendSettings.ContainsKey(a_pButton))
                a_iSendType = this.m_pSendSettings[a_pButton];

            // Example: a button made with Keys.F5 and SendType.KeyUp runs ForceOnKeyUp with
            // KeyCode F5 and no modifier keys set, as if F5 had been released.
            var a_pKeyEvent = new KeyEventArgs((Keys)a_pButton.m_pData);
            if (a_iSendType == SendType.KeyDown)
                this.ForceOnKeyDown(a_pKeyEvent);
            else if (a_iSendType == SendType.KeyUp)
                this.ForceOnKeyUp(a_pKeyEvent);
        }
        catch (Exception a_pException)
        {
            var a_sError = a_pException.Message + "(" + a_pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(a_sError);
            CDebug.Write(a_sError);
            CDebug.SendMail("Debug report", a_sError);
            CDebug.Show(a_sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Shows a_sMessage to the user as an error.
    /// </summary>
    public static void ErrorBox(string a_sMessage)
    {
        try
        {
            CDebug.Show(a_sMessage, CDebug.Error);
        }
        catch (Exception a_pException)
        {
            // If showing the message fails, the report is only logged and mailed, because showing
            // is the step that failed.
            var a_sError = a_pException.Message + "(" + a_pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(a_sError);
            CDebug.Write(a_sError);
            CDebug.SendMail("Debug report", a_sError);
        }
    }

    protected override void Dispose(bool a_bDisposing)
    {
        if (a_bDisposing)
        {
            try
            {
            }
            finally
            {
                // Base disposal runs in the finally block, so it happens even if cleanup in the
                // try block throws.
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
