using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

[CollectionDefinition("Main")]
public class MainCollection : ICollectionFixture<MainSession> { }

// The client as its users start it, once for the tests of the "Main" collection:
// CManager.Main(--username=admin --password=admin) on an STA thread against the service stand-in.
// Closing the main window at the end must end Main with 0. (Main runs once per process, so every
// test that needs the running program joins this collection; copy ClientTests.cs and StandIns.cs with it.)
// No test outside it uses Windows Forms: the thread that first does owns Mono's X11 driver, and Main's
// Application.Exit posts its quit to that thread.
public class MainSession : IDisposable
{
    public readonly string m_sData = StandIns.TempFolder("wrxdata");
    public readonly int m_iPort = StandIns.FreePort();
    readonly Process m_pService;
    readonly Thread m_pThread;
    int m_iExitCode = -1;

    internal CWndManager Window { get { return CWndManager.m_pInstance; } }

    public MainSession()
    {
        m_pService = StandIns.StartService(m_sData, m_iPort);
        File.WriteAllText(Path.Combine(StandIns.Bin, "WellaRix.xml"), Options(m_iPort));
        m_pThread = new Thread(() => m_iExitCode = CManager.Main(new[] { "--username=admin", "--password=admin" }));
        m_pThread.SetApartmentState(ApartmentState.STA);
        m_pThread.IsBackground = true;
        m_pThread.Start();
        WaitFor(() => !m_pThread.IsAlive || Shown(Window), "main window");
        if (!m_pThread.IsAlive)
            throw new Exception("Main ended with " + m_iExitCode);
    }

    public void Dispose()
    {
        try
        {
            CloseDialogs();
            if (m_pThread.IsAlive && Window != null && Window.IsHandleCreated)
                Window.BeginInvoke((Action)(() => Window.Close()));
            if (!m_pThread.Join(30000))
                throw new Exception("Main did not end when its window closed");
            if (m_iExitCode != 0)
                throw new Exception("Main ended with " + m_iExitCode);
        }
        finally
        {
            StandIns.Stop(m_pService);
            StandIns.Delete(m_sData);
            File.Delete(Path.Combine(StandIns.Bin, "WellaRix.xml"));
            File.Delete(Path.Combine(StandIns.Bin, "debug.txt"));
        }
    }

    public static string Options(int iPort)
    {
        return "<?xml version=\"1.0\" encoding=\"utf-8\"?><Options><Manager sServiceAddress=\"http://127.0.0.1:" + iPort +
            "\" sUsername=\"pos1\" sPassword=\"pos1pass\" sLanguage=\"SL\" /></Options>";
    }

    public static void WaitFor(Func<bool> pCondition, string sWhat)
    {
        for (int i = 0; i < 600; i++)
        {
            try
            {
                if (pCondition())
                    return;
            }
            catch (InvalidOperationException) { }
            Thread.Sleep(100);
        }
        string sDebug = Path.Combine(StandIns.Bin, "debug.txt");
        throw new TimeoutException(sWhat + (File.Exists(sDebug) ? "\n" + File.ReadAllText(sDebug) : ""));
    }

    // Runs pFunction on pControl's thread, the window's thread: through the main window, which lives
    // as long as the session. Under Mono a call sent to a dialog that closes meanwhile is dropped
    // with its window, and Invoke would wait for ever.
    public static T On<T>(Control pControl, Func<T> pFunction)
    {
        CWndManager pWindow = CWndManager.m_pInstance;
        Control pTarget = pWindow != null && pWindow.IsHandleCreated && !pWindow.IsDisposed ? pWindow : pControl;
        return (T)pTarget.Invoke(pFunction);
    }

    public T On<T>(Func<T> pFunction)
    {
        return On(Window, pFunction);
    }

    // Mono's own flag that a form's Load has run: a form is Visible before (and while) its Load
    // handlers fill it, and a Load that asks the service pumps messages meanwhile.
    static readonly System.Reflection.FieldInfo s_pLoaded = typeof(Form).GetField("is_loaded",
        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

    // The form is on the screen and its Load has run.
    public static bool Shown(Form pForm)
    {
        return pForm != null && pForm.IsHandleCreated && On(pForm, () => pForm.Visible && (s_pLoaded == null || (bool)s_pLoaded.GetValue(pForm)));
    }

    // Closes every modal form of the window's thread (a dialog or message box that a failed test left open),
    // so that the following tests still run.
    public void CloseDialogs()
    {
        if (Window == null || !Window.IsHandleCreated)
            return;
        On(() =>
        {
            // the innermost first: a dialog ends only after the message box it opened
            System.Collections.ArrayList aForms = new System.Collections.ArrayList(Application.OpenForms);
            aForms.Reverse();
            foreach (Form pForm in aForms)
                if (pForm != Window && pForm.Modal && !pForm.InvokeRequired)
                    pForm.Close();
            return true;
        });
    }

    // Clicks the menu item with the text sItem in the group named sGroup (Program, Registries,
    // Settings) and returns the page it selected.
    internal CPage OpenMenu(string sGroup, string sItem)
    {
        return On(() =>
        {
            ToolStripMenuItem pGroup = (ToolStripMenuItem)Window.m_pMenu.Items[sGroup];
            foreach (ToolStripItem pItem in pGroup.DropDownItems)
                if (pItem.Text == sItem)
                {
                    pItem.PerformClick();
                    return Window.m_pTabControl.SelectedPage as CPage;
                }
            throw new Exception("no menu item " + sGroup + "/" + sItem);
        });
    }

    // A toolbar button (Add, Update, Delete, Print, Book) or a key reaches the selected page; a
    // dialog it opens is modal, so both are posted to the window's thread.
    public void Toolbar(string sButton)
    {
        Window.BeginInvoke((Action)(() => Window.OnSubmit(Window.m_pToolbarButtons.Controls[sButton], EventArgs.Empty)));
    }

    public void Key(Keys eKey)
    {
        Window.BeginInvoke((Action)(() => Window.ForceOnKeyDown(new KeyEventArgs(eKey))));
    }

    // Presses the shortcut button of pForm that stands for eKey (e.g. F12 "potrdi").
    internal static void SubmitShortcut(CWindow pForm, Keys eKey)
    {
        On(pForm, () =>
        {
            foreach (CButton pButton in pForm.m_aShortcutsButtons)
                if (pButton.m_pData is Keys && (Keys)pButton.m_pData == eKey)
                {
                    pButton.RaiseSubmit();
                    return true;
                }
            throw new Exception("no shortcut " + eKey);
        });
    }

    // Sends one command (e.g. "<GetUnits sUnit=\"KG\"/>") with the logged-in session; the reply's Packet.
    public XmlElement Send(string sCommandXml)
    {
        CCommunicationDocument pPacket = new CCommunicationDocument();
        XmlDocumentFragment pCommand = pPacket.CreateDocumentFragment();
        pCommand.InnerXml = sCommandXml;
        pPacket["Packet"].AppendChild(pCommand);
        CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pPacket, 5000, 5000, 5000, false, false, false, false) as CCommunicationDocument;
        Assert.NotNull(pResult);
        return pResult["Packet"];
    }
}

// Base of the tests that run in the program of MainSession: after each test, a dialog or message box
// that a failed test left open is closed.
public abstract class MainTests : IDisposable
{
    protected readonly MainSession m_pMain;

    protected MainTests(MainSession pMain)
    {
        m_pMain = pMain;
    }

    public void Dispose()
    {
        m_pMain.CloseDialogs();
    }
}
