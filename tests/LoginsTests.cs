/*
 * Checks the user activity log page against two log entries added for the admin user on two
 * different days. The user is chosen through the users list opened by Enter, and the range is
 * narrowed to the first day. A refresh must then show only that day, with its login and logout
 * times. The test also checks that the progress window's delay timer is stopped afterwards, and
 * that the print preview's HTML, rebuilt through its private callback, holds the first day's row
 * and not the second's.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The user activity log page, opened from the menu: the chosen user's log entries of the chosen days
// show in the grid and in the print preview.
[Collection("Main")]
public class LoginsTests : MainTests
{

    public LoginsTests(MainSession pMain) : base(pMain)
    {
    }

    [Fact]
    public void LoginsPageShowsAndPrintsUsersLog()
    {
        // Both entries belong to the admin user; the second lies on a later day, outside the range
        // chosen below.
        string sUser = m_pMain.Send("<GetUsers sUsername=\"admin\"/>")["User"].GetAttribute("iUser");
        m_pMain.Send("<AddLog iUser=\"" + sUser + "\" pLogin=\"2026-03-02T08:00:00\" pLogout=\"2026-03-02T12:30:00\" iStatus=\"0\"/>");
        m_pMain.Send("<AddLog iUser=\"" + sUser + "\" pLogin=\"2026-03-05T09:00:00\" pLogout=\"2026-03-05T10:00:00\" iStatus=\"0\"/>");

        CPageLogins pPage = Assert.IsType<CPageLogins>(m_pMain.OpenMenu("Settings", "Prijave"));

        // Enter in the user field chooses the user in the users list
        m_pMain.Window.BeginInvoke((Action)(() => pPage.OnKeyDown(pPage.m_pUserSearch, new KeyEventArgs(Keys.Enter))));
        MainSession.WaitFor(() => MainSession.Shown(CWndUsers.m_pInstance), "users list");
        CWndUsers pUsers = CWndUsers.m_pInstance;
        MainSession.On(pUsers, () => { pUsers.SelectUser(int.Parse(sUser)); pUsers.Submit(); return true; });
        // A non-null m_sUserTitle shows that the page has taken the chosen user.
        MainSession.WaitFor(() => MainSession.On(pPage, () => pPage.m_sUserTitle != null), "user chosen");

        // the chosen day only
        MainSession.On(pPage, () => { pPage.m_pFromDate.Value = new DateTime(2026, 3, 2); pPage.m_pToDate.Value = new DateTime(2026, 3, 2); return true; });
        m_pMain.Window.BeginInvoke((Action)(() => pPage.m_pRefresh.RaiseSubmit()));
        MainSession.WaitFor(() => MainSession.On(pPage, () => pPage.m_pDataGrid.Rows.Count > 0), "day in the grid");
        MainSession.On(pPage, () =>
        {
            Assert.Equal(1, pPage.m_pDataGrid.Rows.Count);
            Assert.Equal(new DateTime(2026, 3, 2), pPage.m_pDataGrid.Rows[0].Cells["pDate"].Value);
            // The day's cell holds that day's entries in m_aLogs; exactly one is expected, with
            // the times given to AddLog.
            CPageLogins.TLog pLog = Assert.Single((pPage.m_pDataGrid.Rows[0].Cells["pLogins"] as CDataGridViewLoginsCell).m_aLogs);
            Assert.Equal(new DateTime(2026, 3, 2, 8, 0, 0), pLog.m_pLogin);
            Assert.Equal(new DateTime(2026, 3, 2, 12, 30, 0), pLog.m_pLogout);
            return true;
        });
        // the waiting window of the refresh is put away: neither shown nor about to show
        CWndProgress pProgress = CWndProgress.Instance;
        Assert.False(MainSession.On(pProgress, () => pProgress.Visible ||
            ((Timer)typeof(CWndProgress).GetField("m_pDelayTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pProgress)).Enabled));

        // Print fetches the log again and the preview shows it
        m_pMain.Toolbar("Print");
        CWndPrintPreview pWnd = null;
        MainSession.WaitFor(() => MainSession.Shown(pWnd = CWndPrintPreview.m_pInstance), "print preview");
        string sHtml = MainSession.On(pWnd, () =>
        {
            Type pType = typeof(CWndPrintPreview);
            System.Reflection.BindingFlags eFlags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)pType.GetField("m_pCallBack", eFlags).GetValue(pWnd);
            return pCallBack(pType.GetField("m_pCallBackData", eFlags).GetValue(pWnd)).ToString();
        });
        // Dates print as day.month.year and times as hours:minutes:seconds; the later day must not
        // appear in the HTML at all.
        Assert.Contains("<tr><td>02.03.2026</td><td>08:00:00</td><td>12:30:00</td>", sHtml);
        Assert.DoesNotContain("05.03.2026", sHtml);
        MainSession.SubmitShortcut(pWnd, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pWnd), "preview closed");
    }
}
