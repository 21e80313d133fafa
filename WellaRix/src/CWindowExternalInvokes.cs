using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// User32 entry points used by CWindow. Where user32 is missing (Mono on Linux), LockWindowUpdate
/// falls back to suspending the layout of the locked control, with the same rule that only one
/// window is locked at a time.
/// </summary>
internal class CWindowExternalInvokes
{
    [DllImport("user32.dll", EntryPoint = "LockWindowUpdate")]
    private static extern bool NativeLockWindowUpdate(IntPtr hWndLock);

    // Set once the native call has failed to load, so later calls go straight to the fallback.
    private static bool m_bNativeUnavailable = false;
    private static Control m_pLockedControl = null;
    private static readonly object m_pLock = new object();

    /// <summary>
    /// Locks drawing in hWndLock, or releases the locked window when hWndLock is zero. Returns
    /// false when another window is already locked or the handle is unknown.
    /// </summary>
    public static bool LockWindowUpdate(IntPtr hWndLock)
    {
        try
        {
            if (!m_bNativeUnavailable)
            {
                try
                {
                    return NativeLockWindowUpdate(hWndLock);
                }
                catch (DllNotFoundException)
                {
                    m_bNativeUnavailable = true;
                }
                catch (EntryPointNotFoundException)
                {
                    m_bNativeUnavailable = true;
                }
            }

            lock (m_pLock)
            {
                if (hWndLock == IntPtr.Zero)
                {
                    // Release: the locked control lays out again and repaints with its children.
                    Control pLocked = m_pLockedControl;
                    m_pLockedControl = null;
                    if (pLocked == null || pLocked.IsDisposed)
                        return false;

                    pLocked.ResumeLayout(true);
                    pLocked.Invalidate(true);
                    pLocked.Update();
                    return true;
                }

                if (m_pLockedControl != null && !m_pLockedControl.IsDisposed)
                    return false;

                Control pControl = Control.FromHandle(hWndLock);
                if (pControl == null)
                    return false;

                pControl.SuspendLayout();
                m_pLockedControl = pControl;
                return true;
            }
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
        return false;
    }
}
