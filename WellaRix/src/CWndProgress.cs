/*
 * Drives one shared "please wait" window through static methods. Each method checks that the
 * window has a handle, then uses Invoke to run a matching *Interface method on the window's own
 * thread. On .NET, Initialize starts a background thread that builds the window and runs its
 * message loop; under Mono the window lives on the calling thread. Show can be delayed by a timer,
 * and SetProgress shows a progress bar and, after ten seconds, an estimate of the time left. Hide
 * puts the window back into its initial state, closing it only hides it, and Die ends its loop or
 * disposes it and clears the shared instance.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;


class CWndProgress : CWindow
{
    /// <summary>
    /// One delegate type per marshalled call, each matching the signature of the *Interface method
    /// that Invoke runs.
    /// </summary>
    private delegate void DescriptionDelegate(string sDescription, ContentAlignment pTextAlign);

    private delegate void DieDelegate();

    private delegate void DisableTimerDelegate();

    private delegate void HideDelegate();

    private delegate void ProgressDelegate(int iPercent);

    private delegate void ResetProgressDelegate();

    private delegate void SetSizeDelegate(int iWidth, int iHeight);

    private delegate void ShowDelegate(int iDelay);

    /// <summary>
    /// Only the first instance registers itself as the shared window and builds the layout. Any
    /// later construction while one exists returns a form without layout or handlers. Setup
    /// exceptions are only logged.
    /// </summary>
    public CWndProgress()
    {
        try
        {
            if (m_pInstance != null)
                return;

            m_pInstance = this;

            try
            {
                this.Closing += this.OnClosing;
                this.Load += this.OnLoad;
                this.KeyPreview = true;
                this.BackColor = Color.White;
                this.ControlBox = false;
                this.TopMost = true;
                this.HandleCreated += this.OnHandleCreated;
                this.HandleDestroyed += this.OnHandleDestroyed;
                this.Shown += this.OnShown;
                // 300 by 140 is also the size HideInterface restores.
                this.Size = new Size(300, 140);
                this.Text = CTranslator.Translate("WndProgress" + "_" + "4BBF1BC9", "Prosim počakajte");
                this.StartPosition = FormStartPosition.CenterScreen;
                this.FormBorderStyle = FormBorderStyle.FixedSingle;

                // Delay timer for Show(iDelay); OnTick shows the window when it fires.
                this.m_pDelayTimer = new System.Windows.Forms.Timer();
                this.m_pDelayTimer.Tick += this.OnTick;
                this.m_pLayout = new CPanel();
                // Three rows: the image cell beside the fixed message, the description cell, and
                // the progress bar row. The bar row starts hidden (display: none) until
                // ProgressInterface shows it. Cells are found later by their id attributes.
                this.m_pLayout.Initialize(
                    "<table cellspacing=\"3px\">" +
                    "<tr height=\"40px\">" +
                    "<td width=\"40px\" id=\"pProgressImage\"></td>" +
                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("WndProgress" + "_" + "4BD0C819", "Prosim počakajte. Poteka priprava podatkov.")) + "</td>" +
                    "</tr>" +
                    "<tr height=\"*\">" +
                    "<td width=\"*\" id=\"pDescription\"></td>" +
                    "</tr>" +
                    "<tr height=\"22px\" id=\"pProgressBarContainer\" style=\"display: none;\">" +
                    "<td width=\"*\" id=\"pProgressBar\" style=\"padding: 1px\"></td>" +
                    "</tr>" +
                    "</table>" +
                    "");
                this.Controls.Add(this.m_pLayout);

                // Public and static; no image is assigned to it here.
                m_pProgressImage = new CPictureBox();
                this.m_pLayout["pProgressImage"].Controls.Add(m_pProgressImage);

                // The description cell's label, which DescriptionInterface updates.
                this.m_pDescription = this.m_pLayout["pDescription"].Label;

                this.m_pProgressBar = new ProgressBar();
                this.m_pProgressBar.Dock = DockStyle.Fill;
                this.m_pProgressBar.Minimum = 0;
                // Range 0 to 100, the same range ProgressInterface clamps percentages to.
                this.m_pProgressBar.Maximum = 100;
                this.m_pLayout["pProgressBar"].Controls.Add(this.m_pProgressBar);
            }
            catch (Exception a_pException)
            {
                CDebug.Debug("CWndProgress::CWndProgress:" + a_pException.Message);
            }
        }
        finally
        {
        }
    }

    /// <summary>
    /// Returns the shared window, constructing it on the calling thread if none exists. It does not
    /// create the handle, so a window made only through this property is skipped by every static
    /// method until CreateHandle runs.
    /// </summary>
    public static CWndProgress Instance
    {
        get
        {
            if (m_pInstance == null)
                m_pInstance = new CWndProgress();

            return m_pInstance;
        }
    }

    public static CPictureBox m_pProgressImage;

    /// <summary>
    /// Creates the shared window and its handle. On .NET it blocks until the background thread has
    /// done so.
    /// </summary>
    public static void Initialize()
    {
        try
        {
            // Under Mono the UI threads share the X11 driver's one display connection: the message
            // loop of a second thread takes events that a scrolling window on the main thread waits
            // for (ProcessGraphicsExpose), which hangs it for ever. There the window lives on the
            // calling thread, whose message loop serves it.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Here the handle belongs to the calling thread and m_pApplicationContext stays
                // null; DieInterface relies on that null to choose Dispose.
                CWndProgress.Instance.CreateHandle();
                return;
            }

            // The background thread both constructs the form and runs its message loop, so the
            // handle belongs to that thread and Invoke calls are served there.
            m_pThread = new System.Threading.Thread(CreateInstance);
            m_pThread.Name = "CWndProgress";
            // A background thread does not keep the process alive at exit.
            m_pThread.IsBackground = true;
            m_pThread.Start();

            // Polls every 50 ms, with no time limit, until the instance exists and OnHandleCreated
            // has set m_bHandle.
            while (true)
            {
                if (m_pInstance != null && m_pInstance.m_bHandle) break;

                Thread.Sleep(50);
            }
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::Initialize: " + a_pException.Message);
        }
    }

    /// <summary>
    /// Shows the window at once when iDelay is 0 or less, otherwise after iDelay milliseconds
    /// through the delay timer. Invoke blocks until the window's thread has run ShowInterface.
    /// </summary>
    public static void Show(int iDelay)
    {
        try
        {
            if (!Instance.m_bHandle) return;

            Instance.Invoke(new ShowDelegate(Instance.ShowInterface), iDelay);
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::Show: " + a_pException.Message);
        }
    }

    /// <summary>
    /// Declared with new, so CWndProgress.Show() takes this static path with no delay instead of
    /// Form.Show.
    /// </summary>
    public new static void Show()
    {
        CWndProgress.Show(0);
    }

    public new static void Hide()
    {
        try
        {
            if (!Instance.m_bHandle) return;

            Instance.Invoke(new HideDelegate(Instance.HideInterface));
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::Hide: " + a_pException.Message);
        }
    }

    /// <summary>
    /// Closes the window on its thread, then drops the shared reference even when there was no
    /// handle; the next Instance access builds a fresh window without a handle.
    /// </summary>
    public static void Die()
    {
        try
        {
            if (!Instance.m_bHandle) return;

            Instance.Invoke(new DieDelegate(Instance.DieInterface));
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::Die: " + a_pException.Message);
        }

        try
        {
            m_pInstance = null;
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::Die: " + a_pException.Message);
        }
    }

    public static void SetDescription(string sDescription, ContentAlignment pTextAlign)
    {
        try
        {
            if (!Instance.m_bHandle) return;

            Instance.Invoke(new DescriptionDelegate(Instance.DescriptionInterface), sDescription, pTextAlign);
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::SetDescription: " + a_pException.Message);
        }
    }

    /// <summary>
    /// Top-left is the default alignment, and ResetProgressInterface uses it too when it clears the
    /// text.
    /// </summary>
    public static void SetDescription(string sDescription)
    {
        CWndProgress.SetDescription(sDescription, ContentAlignment.TopLeft);
    }

    /// <summary>
    /// Resizes the window on its thread and centres it on the screen again.
    /// </summary>
    public static void SetSize(int iWidth, int iHeight)
    {
        try
        {
            if (!Instance.m_bHandle) return;

            Instance.Invoke(new SetSizeDelegate(Instance.SetSizeInterface), iWidth, iHeight);
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::SetSize: " + a_pException.Message);
        }
    }

    public static void SetProgress(int iPercent)
    {
        try
        {
            if (!Instance.m_bHandle) return;

            Instance.Invoke(new ProgressDelegate(Instance.ProgressInterface), iPercent);
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::SetProgress: " + a_pException.Message);
        }
    }
    /// <summary>
    /// Converts a count to a percent with integer division, which rounds down: 7 of 9 gives 700 / 9
    /// = 77. A total of 0 counts as 100. For iCurrentValue above 21,474,836 the product exceeds int
    /// and wraps around in an unchecked context.
    /// </summary>
    public static void SetProgress(int iCurrentValue, int iTotal)
    {
        int iPercent = iTotal == 0 ? 100 : (iCurrentValue * 100 / iTotal);
        CWndProgress.SetProgress(iPercent);
    }

    public static void ResetProgress()
    {
        try
        {
            if (!Instance.m_bHandle) return;

            Instance.Invoke(new ResetProgressDelegate(Instance.ResetProgressInterface));
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::ResetProgress: " + a_pException.Message);
        }
    }

    /// <summary>
    /// Cancels a pending delayed Show without hiding a window that is already visible.
    /// </summary>
    public static void DisableTimer()
    {
        try
        {
            if (!Instance.m_bHandle) return;

            Instance.Invoke(new DisableTimerDelegate(Instance.DisableTimerInterface));
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::DisableTimer: " + a_pException.Message);
        }
    }

    private void Destroy()
    {
    }

    /// <summary>
    /// Background thread body. Reading Instance constructs the form on this thread, and
    /// CreateHandle raises OnHandleCreated, which ends Initialize's wait. Application.Run then
    /// serves Invoke calls.
    /// </summary>
    private static void CreateInstance()
    {
        try
        {
            CWndProgress.Instance.CreateHandle();

            // Kept in a field so DieInterface can end this loop through ExitThread.
            CWndProgress.Instance.m_pApplicationContext = new ApplicationContext();
            // Mono's X11 driver, shared with the other UI threads, can throw out of the loop; it
            // goes on until DieInterface ends it, so that an Invoke still finds it pumping.
            while (true)
            {
                try
                {
                    System.Windows.Forms.Application.Run(CWndProgress.Instance.m_pApplicationContext);
                    break;
                }
                catch (Exception a_pException)
                {
                    CDebug.Debug("CWndProgress::CreateInstance: " + a_pException.Message);
                }
            }
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::CreateInstance: " + a_pException.Message);
        }
    }

    /// <summary>
    /// The start time is set only when none is recorded since the last reset. A positive delay
    /// restarts the timer, so Show(1000) called twice 600 ms apart shows the window 1000 ms after
    /// the second call. A zero delay stops any pending timer and shows and activates the window
    /// unless it is already visible.
    /// </summary>
    private void ShowInterface(int iDelay)
    {
        try
        {
            if (m_pProgressStartTime == null)
                m_pProgressStartTime = DateTime.Now;

            if (iDelay > 0)
            {
                this.m_pDelayTimer.Enabled = false;
                this.m_pDelayTimer.Interval = iDelay;
                this.m_pDelayTimer.Enabled = true;
            }
            else
            {
                this.m_pDelayTimer.Enabled = false;
                if (!this.Visible)
                {
                    base.Show();
                    this.Activate();
                }
            }
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::ShowInterface: " + a_pException.Message);
        }
    }

    private void DescriptionInterface(string sDescription, ContentAlignment pTextAlign)
    {
        try
        {
            if (this.m_pDescription.TextAlign != pTextAlign)
                this.m_pDescription.TextAlign = pTextAlign;

            // A null text clears the label, as ResetProgressInterface does.
            if (this.m_pDescription.Text != sDescription)
                this.m_pDescription.Text = sDescription;
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::DescriptionInterface: " + a_pException.Message);
        }
    }

    /// <summary>
    /// Returns the window to its initial state before hiding it: no pending timer, progress
    /// cleared, and the default 300 by 140 size centred on screen. SetSize is the static wrapper;
    /// it runs here on the window's own thread, where Invoke calls the method directly.
    /// </summary>
    private void HideInterface()
    {
        try
        {
            DisableTimerInterface();
            ResetProgressInterface();
            SetSize(300, 140);
            // Form's Hide; this class's static Hide would only Invoke back into this method.
            base.Hide();
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::HideInterface: " + a_pException.Message);
        }
    }

    private ApplicationContext m_pApplicationContext;

    private void DieInterface()
    {
        try
        {
            // OnClosing cancels this close, so the window is only hidden; the loop end or Dispose
            // below is what removes it.
            Instance.Close();
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::DieInterface: " + a_pException.Message);
        }

        try
        {
            // On its own thread the loop ends; on the caller's thread (Mono) the form goes, since it
            // cancels every close and would keep Application.Exit from ending the program.
            if (Instance.m_pApplicationContext != null) Instance.m_pApplicationContext.ExitThread();
            else Instance.Dispose();
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::DieInterface: " + a_pException.Message);
        }
    }

    private void SetSizeInterface(int iWidth, int iHeight)
    {
        try
        {
            this.Size = new Size(iWidth, iHeight);
            this.CenterToScreen();
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::SetSizeInterface: " + a_pException.Message);
        }
    }

    private readonly ProgressBar m_pProgressBar;

    /// <summary>
    /// Clears the start time and the last percent, so the next Show or SetProgress starts timing
    /// afresh and the next nonzero percent is drawn again. It also hides and zeroes the bar and
    /// empties the description.
    /// </summary>
    private void ResetProgressInterface()
    {
        try
        {
            m_pProgressStartTime = null;
            m_iProgress = null;
            this.m_pLayout["pProgressBarContainer"].m_bVisible = false;
            this.m_pProgressBar.Value = 0;
            DescriptionInterface(null, ContentAlignment.TopLeft);
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::ResetProgressInterface: " + a_pException.Message);
        }
    }

    private void DisableTimerInterface()
    {
        try
        {
            m_pDelayTimer.Enabled = false;
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::DisableTimerInterface: " + a_pException.Message);
        }
    }

    /// <summary>
    /// Time of the first Show or SetProgress since the last reset; the elapsed time for the
    /// remaining-time estimate is measured from it.
    /// </summary>
    private DateTime? m_pProgressStartTime;

    /// <summary>
    /// Last percent drawn; null after a reset, which forces the next percent to be drawn.
    /// </summary>
    private int? m_iProgress;
    /// <summary>
    /// Last remaining-time value shown, in milliseconds.
    /// </summary>
    private int? m_iProgressToEnd;

    /// <summary>
    /// Clamps the percent to 0..100. A 0 only starts the clock and leaves the bar row as it is. A
    /// new nonzero percent shows the bar row, sets its value and draws the percent text with
    /// CreateGraphics, outside the bar's own painting.
    /// </summary>
    private void ProgressInterface(int iPercent)
    {
        try
        {
            if (iPercent < 0) iPercent = 0;
            if (iPercent > 100) iPercent = 100;

            if (m_pProgressStartTime == null)
                m_pProgressStartTime = DateTime.Now;

            if (iPercent == 0) return;

            CWndProgress.Instance.m_pLayout["pProgressBarContainer"].m_bVisible = true;

            // After a reset the old estimate is dropped, so it does not hold back the first new
            // estimate.
            if (m_iProgress == null) m_iProgressToEnd = null;
            if (m_iProgress == null || m_iProgress != iPercent)
            {
                CWndProgress.Instance.m_pProgressBar.Value = iPercent;

                Graphics graphics = m_pProgressBar.CreateGraphics();

                // Text position is the bar's middle moved 10 px left and 7 px up.
                PointF drawPoint = new PointF(m_pProgressBar.Width / 2 - 10, m_pProgressBar.Height / 2 - 7);
                graphics.DrawString(iPercent + "%", new System.Drawing.Font("Arial", 8.25f, FontStyle.Regular), Brushes.Black, drawPoint);


                // After ten seconds an estimate is drawn: total = elapsed * 100 / percent, and
                // remaining = total - elapsed. Example: 20,000 ms at 25% gives a total of 80,000
                // ms and 60,000 ms left, shown as 01:00.
                var a_iMs = (int)(DateTime.Now - (DateTime)m_pProgressStartTime).TotalMilliseconds;
                if (a_iMs > 10000 && iPercent > 0)
                {
                    // Worked in long and capped at int.MaxValue, so a long run at a low percent
                    // stays within int.
                    var total = (int)Math.Min((long)a_iMs * 100 / iPercent, int.MaxValue);
                    var remaining = total - a_iMs;
                    if (m_iProgressToEnd == null) m_iProgressToEnd = remaining;
                    // A rise of less than 10 seconds over the last value shown is ignored and the
                    // old value kept; a larger rise, or any fall, is shown. Example: last value
                    // 60,000 and new value 65,000 shows 60,000; a new value of 75,000 shows
                    // 75,000.
                    if (remaining > m_iProgressToEnd && remaining - m_iProgressToEnd < 10000)
                        remaining = (int)m_iProgressToEnd;

                    var drawPoint1 = new PointF(3, m_pProgressBar.Height / 2 - 7);
                    // Whole minutes and seconds, truncated; minutes are not capped at 59, so
                    // 3,700,000 ms shows 61:40.
                    graphics.DrawString(string.Format("{0:00}:{1:00}", (remaining / 1000 / 60), (remaining / 1000 % 60)), new Font("Arial", 8.25f, FontStyle.Regular), Brushes.Black, drawPoint1);
                    m_iProgressToEnd = remaining;
                }


                // A later call with the same percent skips all drawing.
                m_iProgress = iPercent;
            }
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::ProgressInterface: " + a_pException.Message);
        }
    }

    private System.Windows.Forms.Timer m_pDelayTimer;
    private static Thread m_pThread;

    /// <summary>
    /// The shared window; set by the first constructor or by Instance, and cleared by Die.
    /// </summary>
    private static CWndProgress m_pInstance;

    private CPanel m_pLayout;

    private void OnLoad(object a_pSource, EventArgs a_pEvent)
    {
        try
        {
            this.CenterToScreen();
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::OnLoad:" + a_pException.Message);
        }
    }

    private void OnShown(object a_pSource, EventArgs e)
    {
    }

    /// <summary>
    /// Delay elapsed: ShowInterface(0) stops the timer, so it fires once, and then shows the
    /// window.
    /// </summary>
    private void OnTick(object a_pSource, EventArgs a_pEvent)
    {
        this.ShowInterface(0);
    }

    /// <summary>
    /// Every close request, including DieInterface's Close call, is cancelled and turned into a
    /// hide, so the shared form stays available.
    /// </summary>
    private void OnClosing(object a_pSource, System.ComponentModel.CancelEventArgs a_pEvent)
    {
        try
        {
            a_pEvent.Cancel = true;
            base.Hide();
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::OnClosing: " + a_pException.Message);
        }
    }

    /// <summary>
    /// Initialize waits for this flag, and each static method returns early while it is false.
    /// </summary>
    private void OnHandleCreated(object a_pSource, EventArgs a_pEvent)
    {
        try
        {
            this.m_bHandle = true;
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::OnHandleCreated: " + a_pException.Message);
        }
    }

    private void OnHandleDestroyed(object a_pSource, EventArgs a_pEvent)
    {
        try
        {
            // Once the handle is gone, the static methods skip their Invoke.
            this.m_bHandle = false;
        }
        catch (Exception a_pException)
        {
            CDebug.Debug("CWndProgress::OnHandleDestroyed: " + a_pException.Message);
        }
    }

    protected override void Dispose(bool a_bDisposing)
    {
        if (a_bDisposing)
        {
            try
            {
                Destroy();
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

    private System.Windows.Forms.Label m_pDescription;
    /// <summary>
    /// True while the window has a handle. It is set on the window's thread and polled by
    /// Initialize from another thread.
    /// </summary>
    private bool m_bHandle;
}
