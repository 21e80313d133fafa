/*
 * Runs a borderless, always-on-top startup window, centred on screen, with a background image from
 * the resources, a bold title and a smaller description. One instance is kept in m_pInstance and
 * reached through Instance, which builds it on first use. CreateInstance must run on the thread
 * that is to own the window: it creates the handle there and pumps messages until DieInterface
 * exits the context. Other threads call the static Show, Hide, SetTitle, SetDescription and Die,
 * which Invoke the matching instance methods on that thread and do nothing while no handle exists.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.Management;

class CWndLoader : CWindow
{
    // Delegates
    public delegate void ShowDelegate();
    public delegate void HideDelegate();
    public delegate void TitleDelegate(string sTitle);
    public delegate void DescriptionDelegate(string sDescription);
    public delegate void DieDelegate();

    // Instance of the message interface
    public static CWndLoader m_pInstance;

    public ApplicationContext m_pApplicationContext;

    public CPictureBox m_pProgressImage;
    public Label m_pTitle;
    public Label m_pDescription;
    /// <summary>
    /// True between HandleCreated and HandleDestroyed. The static wrappers test it before calling
    /// Invoke, which needs a handle.
    /// </summary>
    public bool m_bHandle;

    // Create this class
    public CWndLoader()
    {
        // Fail until we get to the point at which we know we succeeded
        bool bFailed = true;
        
        try
        {
            // If an instance already exists
            if(m_pInstance != null)
            {
                bFailed = false;
                return;
            }
            else
            {
                m_pInstance = this;
            }

            try
            {
                Width = 560;
                Height = 280;
                this.FormBorderStyle = FormBorderStyle.None;
                StartPosition = FormStartPosition.CenterScreen;

                BackColor = Color.White;

                this.BackgroundImage =
                    CImage.FromStream(CResources.GetBase64Resource("startup.jpg.b64", "RCDATA"));

                TopMost = true;

                this.HandleCreated += new EventHandler(OnHandleCreated);
                this.HandleDestroyed += new EventHandler(OnHandleDestroyed);

                this.ShowInTaskbar = false;

                // Positions and font sizes are in pixels on the fixed 560 by 280 window: the title
                // sits near the top at (170, 20), the description near the bottom at (190, 260).
                m_pTitle = new Label();
                m_pTitle.BackColor = Color.Transparent;
                m_pTitle.AutoSize = true;
                
                m_pTitle.Font = new Font(
                    "Arial",
                    27,
                    FontStyle.Bold,
                    GraphicsUnit.Pixel);

                m_pTitle.Location = new Point(
                    170,
                    20);

                m_pTitle.ForeColor = Color.FromArgb(60, 60, 60);
                
                Controls.Add(m_pTitle);

                m_pDescription = new Label();
                m_pDescription.BackColor = Color.Transparent;
                m_pDescription.Text = CTranslator.Translate("WndLoader" + "_" + "4BBF1BB4", "Zagon programa");
                
                m_pDescription.Font = new Font(
                    "Arial",
                    15,
                    GraphicsUnit.Pixel);

                m_pDescription.Location = new Point(
                    190,
                    260);

                m_pDescription.ForeColor = Color.FromArgb(60, 60, 60);
                m_pDescription.Width = 300;
                Controls.Add(m_pDescription);

                Load += new System.EventHandler(OnLoad);
                Shown += new System.EventHandler(OnShown);

                bFailed = false;
                return;
            }
            catch(Exception pException)
            {
                CDebug.Debug(pException.Message);
                bFailed = false;
                return;
            }
        }
        finally
        {
            // Both returns and the inner catch clear bFailed, so disposal happens only when it was
            // never cleared.
            if(bFailed)
            {
                base.Dispose(true);
            }
        }
    }

    private void ReleaseResources()
    {
    }

    public static CWndLoader Instance
    {
        get
        {
            if(m_pInstance == null)
                m_pInstance = new CWndLoader();

            return m_pInstance;
        }
    }

    public static void CreateInstance()
    {
        try
        {
            // Creating the handle here binds the window to the calling thread, so later Invoke
            // calls run on it. It also raises HandleCreated, which sets m_bHandle.
            Instance.CreateHandle();
            // The window is the context's main form: under Mono the quit of ExitThread then goes to
            // this thread's own queue (without a main form it goes to the first UI thread), so the
            // thread ends after DieInterface instead of reading the display's events for ever.
            Instance.m_pApplicationContext = new ApplicationContext(Instance);
            // Mono's X11 driver, shared with the other UI threads, can throw out of the loop; it
            // goes on until DieInterface ends it, so that an Invoke still finds it pumping.
            while (true)
            {
                try
                {
                    Application.Run(Instance.m_pApplicationContext);
                    // Application.Run returns normally only after ExitThread, which ends the loop.
                    // After an exception the loop enters Run again.
                    break;
                }
                catch(Exception pException)
                {
                    CDebug.Debug(pException.Message);
                }
            }
        }
        catch(Exception pException)
        {
            CDebug.Debug(pException.Message);
        }
    }

    #region Window
    // Show the window (thread safe)
    public static void Show()
    {
        try
        {
            // The call is dropped before CreateInstance, or after Die has cleared m_pInstance,
            // since Instance then builds a new window with no handle. Invoke is synchronous, so
            // the caller waits until the window thread has shown the form.
            if(!Instance.m_bHandle) return;
            Instance.Invoke(new ShowDelegate(Instance.ShowInterface));
        }
        catch(Exception pException)
        {
            CDebug.Debug(pException.Message);
        }
    }

    public void ShowInterface()
    {
        try
        {
            // base.Show is the inherited instance method, which this class's static Show hides.
            // Skipping an already visible window avoids taking focus again with Activate.
            if(!Visible)
            {
                base.Show();
                Activate();
            }
        }
        catch(Exception pException)
        {
            CDebug.Debug(pException.Message);
        }
    }

    // Hide the window
    public static void Hide()
    {
        try
        {
            if(!Instance.m_bHandle) return;
            Instance.Invoke(new HideDelegate(Instance.HideInterface));
        }
        catch(Exception pException)
        {
            CDebug.Debug(pException.Message);
        }
    }

    public void HideInterface()
    {
        try
        {
            base.Hide();
        }
        catch(Exception pException)
        {
            CDebug.Debug(pException.Message);
        }
    }

    // Set the title
    public static void SetTitle(string sTitle)
    {
        try
        {
            if(!Instance.m_bHandle) return;
            // The argument travels in the object array and must match TitleDelegate's single
            // string parameter.
            Instance.Invoke(new TitleDelegate(Instance.TitleInterface), new object[]{sTitle});
        }
        catch(Exception pException)
        {
            CDebug.Debug(pException.Message);
        }
    }

    public void TitleInterface(string sTitle)
    {
        try
        {
            // Uses the singleton rather than this; they are the same object while m_pInstance is
            // unchanged.
            Instance.m_pTitle.Text = sTitle;
        }
        catch(Exception pException)
        {
            CDebug.Debug(pException.Message);
        }
    }

    // Set the description
    public static void SetDescription(string sDescription)
    {
        try
        {
            if(!Instance.m_bHandle) return;
            Instance.Invoke(new DescriptionDelegate(Instance.DescriptionInterface), new object[]{sDescription});
        }
        catch(Exception pException)
        {
            CDebug.Debug(pException.Message);
        }
    }

    public void DescriptionInterface(string sDescription)
    {
        try
        {
            Instance.m_pDescription.Text = sDescription;
        }
        catch(Exception pException)
        {
            CDebug.Debug(pException.Message);
        }
    }

    public static void Die()
    {
        try
        {
            if(!Instance.m_bHandle) return;
            // Invoke waits for DieInterface to finish on the window thread before m_pInstance is
            // cleared below.
            Instance.Invoke(new DieDelegate(Instance.DieInterface));
        }
        catch(Exception pException)
        {
            CDebug.Debug(pException.Message);
        }

        // The instance is cleared even when the Invoke failed, so the next Instance access builds
        // a new window.
        try
        {
            // Destroy interface instance
            m_pInstance = null;
        }
        catch(Exception)
        {
        }
    }

    public void DieInterface()
    {
        try
        {
            // Close runs first so the form goes away. ExitThread then makes Application.Run in
            // CreateInstance return, and that thread can finish.
            Instance.Close();
        }
        catch(Exception pException)
        {
            CDebug.Debug(pException.Message);
        }

        try
        {
            Instance.m_pApplicationContext.ExitThread();
        }
        catch(Exception pException)
        {
            CDebug.Debug(pException.Message);
        }
    }

    public void OnLoad(object sender, EventArgs e)
    {
        try
        {
            CenterToScreen();
        }
        catch(Exception pException)
        {
            CDebug.Debug(pException.Message);
        }
    }

    public void OnShown(object sender, EventArgs e)
    {
    }

    public void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        try
        {
            // Cancelling turns a close request into a hide, which keeps the window and its handle
            // for a later Show.
            e.Cancel = true;
            base.Hide();
        }
        catch(Exception pException)
        {
            CDebug.Debug(pException.Message);
        }
    }

    // Thread safe
    public void OnHandleCreated(object sender, EventArgs e)
    {
        try
        {
            m_bHandle = true;
        }
        catch(Exception pException)
        {
            CDebug.Debug(pException.Message);
        }
    }

    // Thread safe
    public void OnHandleDestroyed(object sender, EventArgs e)
    {
        try
        {
            m_bHandle = false;
        }
        catch(Exception pException)
        {
            CDebug.Debug(pException.Message);
        }
    }
    #endregion

    // Destroy this class
    protected override void Dispose(bool bDispose)
    {
        // ReleaseResources has no body, and the finally still passes disposal on to the base
        // class. With bDispose false, only the base class runs.
        if (bDispose)
        {
            try
            {
                ReleaseResources();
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
}
