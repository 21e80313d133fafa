// Stand-in for the Internet Explorer COM interop assembly Interop.SHDocVw.dll ("Microsoft Internet
// Controls", shdocvw.dll), which does not exist outside Windows. It declares only what
// WellaRix/src/CWebBrowser.cs uses: the WebBrowser interface that WebBrowser.ActiveXInstance is
// cast to, and its PrintTemplateTeardown event with the event's delegate. Nothing implements the
// interface here: under Mono WebBrowser.ActiveXInstance is not available (NotSupportedException), so
// the cast never yields an object and no print template teardown is ever raised.
namespace SHDocVw
{
    /// <summary>
    /// DWebBrowserEvents2::PrintTemplateTeardown: the browser removed its print template, that is a
    /// print job it started has been handed to the spooler. pDisp is the browser object.
    /// </summary>
    public delegate void DWebBrowserEvents2_PrintTemplateTeardownEventHandler(object pDisp);

    /// <summary>
    /// The browser's automation interface, with the one event CWebBrowser subscribes to.
    /// </summary>
    public interface WebBrowser
    {
        event DWebBrowserEvents2_PrintTemplateTeardownEventHandler PrintTemplateTeardown;
    }
}
