/*
 * Exercises the Program menu and the services page of the running program from the test thread.
 * Menu clicks and submits are posted with BeginInvoke because they open modal dialogs. The test
 * polls with MainSession.WaitFor until a dialog shows or closes, and reads or sets controls on the
 * window's thread through On. The switch user tests log a second user in, which adds a key to the
 * touch grid, and then choose a key. Each test restores the session in finally by closing dialogs
 * and switching back to admin, and the language test goes back to SL, so later tests in the shared
 * session start from the same state.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The Program menu's switch user, switch language and licence, and the services page's context menu
// (sync, upgrade, delete queue), in the running program (MainSession). What a test switches it
// switches back, so the other tests still run as admin in Slovenian.
[Collection("Main")]
public class ProgramTests : MainTests
{
    /// <summary>
    /// The session is passed on to the base class, whose m_pMain the helpers below use.
    /// </summary>
    public ProgramTests(MainSession pMain) : base(pMain)
    {
    }

    // Clicks a Program menu entry; the dialog it opens is modal, so the click is posted.
    void Program(string sItem)
    {
        // The entry is matched by its displayed text, so sItem must be given in the current menu
        // language; with no match nothing is clicked.
        m_pMain.Window.BeginInvoke((Action)(() =>
        {
            foreach (ToolStripItem pItem in ((ToolStripMenuItem)m_pMain.Window.m_pMenu.Items["Program"]).DropDownItems)
                if (pItem.Text == sItem)
                    pItem.PerformClick();
        }));
    }

    string StatusUser()
    {
        // The status bar's pUsername label shows the current user's title, such as Administrator,
        // not the username admin.
        return m_pMain.On(() => m_pMain.Window.m_pLayout["pUsername"].Label.Text);
    }

    // Waits for the message box the window's thread shows and closes it.
    void CloseMessageBox()
    {
        // Matches any modal open form whose type name contains MessageBox, and closes it instead
        // of answering it with a result.
        Form pBox = null;
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.Modal && pForm.GetType().Name.Contains("MessageBox"))
                    return pForm;
            return null;
        })) != null, "message box");
        m_pMain.On(() => { pBox.Close(); return true; });
    }

    // Chooses the key of a touch grid whose session or language matches, with Return.
    static void ChooseKey(CWindow pForm, CTouchScreen pScreen, Func<CTouchScreen.CKey, bool> pMatch, Action<int, int> pSelect)
    {
        // Scans the grid row by row and left to right, selects the first key pMatch accepts
        // through pSelect and stops; with no match it throws.
        MainSession.On(pForm, () =>
        {
            for (int y = 0; y < pScreen.m_iRows; y++)
                for (int x = 0; x < pScreen.m_iColumns; x++)
                    if (pMatch(pScreen.Keys(y, x)))
                    {
                        pSelect(y, x);
                        return true;
                    }
            throw new Exception("no such key");
        });
        // Return is posted after the selection because confirming closes the modal form; the wait
        // then requires the form to be gone.
        pForm.BeginInvoke((Action)(() => pForm.ForceOnKeyDown(new KeyEventArgs(Keys.Return))));
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "choice closed");
    }

    /// <summary>
    /// Chooses the session of sUsername, which must already be logged in; keys with no session are
    /// skipped by the null check before the username is compared.
    /// </summary>
    void SwitchTo(string sUsername)
    {
        Program("Zamenjava uporabnika");
        MainSession.WaitFor(() => MainSession.Shown(CWndSwitchUser.m_pInstance), "switch user dialog");
        CWndSwitchUser pDialog = CWndSwitchUser.m_pInstance;
        ChooseKey(pDialog, pDialog.m_pSessions, k => (k as CWndSwitchUser.CSessionKey).m_pSession != null &&
            (k as CWndSwitchUser.CSessionKey).m_pSession.m_sUsername == sUsername, pDialog.SelectKey);
    }

    // Prijava in the switch user dialog: the login dialog, filled and submitted.
    CWndLogin LogInAnother(CWndSwitchUser pDialog, string sUsername, string sPassword)
    {
        // Clicks Prijava in the switch user dialog and waits for the login dialog.
        pDialog.BeginInvoke((Action)(() => pDialog.m_pLogin.RaiseSubmit()));
        MainSession.WaitFor(() => MainSession.Shown(CWndLogin.m_pInstance), "login dialog");
        CWndLogin pLogin = CWndLogin.m_pInstance;
        MainSession.On(pLogin, () => { pLogin.m_pUsername.m_pValue = sUsername; pLogin.m_pPassword.m_pValue = sPassword; return true; });
        // The submit is posted and not waited for, so callers choose whether to wait for the login
        // dialog to close or for a message box.
        pLogin.BeginInvoke((Action)(() => pLogin.Submit()));
        return pLogin;
    }

    [Fact]
    public void SwitchUserMakesTheChosenUserCurrent()
    {
        // The test needs admin to be current at the start.
        Assert.Equal("Administrator", StatusUser());
        Program("Zamenjava uporabnika");
        MainSession.WaitFor(() => MainSession.Shown(CWndSwitchUser.m_pInstance), "switch user dialog");
        CWndSwitchUser pDialog = CWndSwitchUser.m_pInstance;
        try
        {
            CWndLogin pLogin = LogInAnother(pDialog, "service", "service");
            MainSession.WaitFor(() => !MainSession.Shown(pLogin), "login dialog closed");
            // both logged-in users are offered, by title
            MainSession.WaitFor(() => MainSession.On(pDialog, () => pDialog.m_pSessions.Keys(0, 1).Text) == "Service", "new user in the dialog");
            Assert.Equal("Administrator", MainSession.On(pDialog, () => pDialog.m_pSessions.Keys(0, 0).Text));
            ChooseKey(pDialog, pDialog.m_pSessions, k => k.Text == "Service", pDialog.SelectKey);

            // Both the status label and CManager.m_pSession follow the choice.
            Assert.Equal("Service", StatusUser());
            Assert.Equal("service", CManager.m_pSession.m_sUsername);
        }
        finally
        {
            // Any open dialog is closed first, so SwitchTo can open the switch user dialog again.
            m_pMain.CloseDialogs();
            SwitchTo("admin");
        }
        Assert.Equal("Administrator", StatusUser());
        Assert.Equal("admin", CManager.m_pSession.m_sUsername);
    }

    // Gives the user sUsername the code sCipher (User@sCipher), as the users page stores it.
    void SetCode(string sUsername, string sCipher)
    {
        // Reads the user back, changes only sCipher and sends the same element renamed to
        // UpdateUser, so the other attributes are written back as read.
        XmlElement pUser = m_pMain.Send("<GetUsers sUsername=\"" + sUsername + "\"/>")["User"];
        pUser.SetAttribute("sCipher", sCipher);
        m_pMain.Send(pUser.OuterXml.Replace("<User ", "<UpdateUser "));
    }

    [Fact]
    public void TypedUserCodeMakesThatUserCurrent()
    {
        SetCode("service", "srv7");
        try
        {
            Program("Zamenjava uporabnika");
            MainSession.WaitFor(() => MainSession.Shown(CWndSwitchUser.m_pInstance), "switch user dialog");
            CWndSwitchUser pDialog = CWndSwitchUser.m_pInstance;
            CWndLogin pLogin = LogInAnother(pDialog, "service", "service");
            MainSession.WaitFor(() => !MainSession.Shown(pLogin), "login dialog closed");
            // Admin is made current again first, so the typed code below has to switch to service.
            ChooseKey(pDialog, pDialog.m_pSessions, k => k.Text == "Administrator", pDialog.SelectKey);
            Assert.Equal("Administrator", StatusUser());

            Program("Zamenjava uporabnika");
            MainSession.WaitFor(() => MainSession.Shown(CWndSwitchUser.m_pInstance), "switch user dialog");
            // an unknown code chooses nobody
            MainSession.On(pDialog, () => pDialog.m_pCipher.Text = "xyz");
            Assert.True(MainSession.Shown(pDialog));
            // The matching code switches at once, with no Return, and the dialog closes by itself.
            MainSession.On(pDialog, () => pDialog.m_pCipher.Text = "srv7");
            MainSession.WaitFor(() => !MainSession.Shown(pDialog), "switch user dialog closed");
            Assert.Equal("Service", StatusUser());
            Assert.Equal("service", CManager.m_pSession.m_sUsername);
        }
        finally
        {
            m_pMain.CloseDialogs();
            SwitchTo("admin");
            // The code is cleared again after switching back, so service has no code for the other
            // tests.
            SetCode("service", "");
        }
    }

    [Fact]
    public void SwitchUserRefusesAWrongPassword()
    {
        Program("Zamenjava uporabnika");
        MainSession.WaitFor(() => MainSession.Shown(CWndSwitchUser.m_pInstance), "switch user dialog");
        CWndSwitchUser pDialog = CWndSwitchUser.m_pInstance;
        // A wrong password shows a message box, which is closed here.
        CWndLogin pLogin = LogInAnother(pDialog, "service", "napacno");
        CloseMessageBox();
        // the login dialog stays for another try; Escape gives up
        Assert.True(MainSession.Shown(pLogin));
        pLogin.BeginInvoke((Action)(() => pLogin.ForceOnKeyDown(new KeyEventArgs(Keys.Escape))));
        MainSession.WaitFor(() => !MainSession.Shown(pLogin), "login dialog closed");
        // Escape on the switch user dialog gives up as well, leaving admin current.
        pDialog.BeginInvoke((Action)(() => pDialog.ForceOnKeyDown(new KeyEventArgs(Keys.Escape))));
        MainSession.WaitFor(() => !MainSession.Shown(pDialog), "switch user dialog closed");

        Assert.Equal("Administrator", StatusUser());
        Assert.Equal("admin", CManager.m_pSession.m_sUsername);
    }

    // The menu groups shown, by name.
    string Groups()
    {
        // Joins the Name of each available top-level menu item with commas, in menu order. Hidden
        // groups are skipped, so the string lists exactly what the current user is offered.
        return m_pMain.On(() =>
        {
            string sGroups = "";
            foreach (ToolStripItem pGroup in m_pMain.Window.m_pMenu.Items)
                if (pGroup.Available)
                    sGroups += (sGroups == "" ? "" : ",") + pGroup.Name;
            return sGroups;
        });
    }

    [Fact]
    public void MenuFollowsTheUsersMenuAccess()
    {
        // no administrator, with menu access to Šifranti only, as Nastavitve → Uporabniki stores it
        string sUser = m_pMain.Send("<AddUser sUsername=\"vodja\" sPassword=\"vodja\" sTitle=\"Vodja\" bAdmin=\"false\" bMenu=\"true\"><Menu sMenu=\"Registries\"/></AddUser>")["User"].GetAttribute("iUser");
        // the administrator's pages: one of Šifranti stays for vodja, the users' page is closed
        CPage pUnits = m_pMain.OpenMenu("Registries", "Enote"), pUsers = m_pMain.OpenMenu("Settings", "Uporabniki");
        // and Kartice art., opened (as in a program that has not opened it from the menu) by Zaloga
        // art.'s context menu from a row of its list, is closed too
        string sItem = m_pMain.Send("<AddItem sCipher=\"ZU1\" sTitle=\"Artikel ZU1\" sUnit=\"kos\"/>")["Item"].GetAttribute("iItem");
        // A storage holding stock of the new item makes the stock page list exactly one row once
        // it is filtered on that storage.
        string sStorage = m_pMain.Send("<AddStorage iCompany=\"1\" iOffice=\"1\" sTitle=\"Skladišče ZU1\"/>")["Storage"].GetAttribute("iStorage");
        m_pMain.Send("<AddStock iItem=\"" + sItem + "\" iStorage=\"" + sStorage + "\" iAmount=\"2\"/>");
        CPageStock pStock = Assert.IsType<CPageStock>(m_pMain.OpenMenu("Stock", "Zaloga art."));
        m_pMain.On(() =>
        {
            // The card page is taken out of the page entries and the tabs, so it is next opened
            // only from the stock page's context menu.
            m_pMain.Window.m_pPageEntries.Remove(CPageItemsCards.Instance);
            if (m_pMain.Window.m_pTabControl.ContainsPage(CPageItemsCards.Instance))
                m_pMain.Window.m_pTabControl.RemovePage(CPageItemsCards.Instance);
            // The item filter is cleared and the storage set, then OnSubmit on the refresh button
            // reloads the list for that storage alone.
            pStock.m_iItem = null;
            pStock.m_pItemSearch.m_pValue = null;
            pStock.m_pStorage.m_pValue = int.Parse(sStorage);
            pStock.OnSubmit(pStock.m_pRefresh, EventArgs.Empty);
            return true;
        });
        MainSession.WaitFor(() => m_pMain.On(() => pStock.m_pDataGrid.Rows.Count == 1), "item in Zaloga art.");
        // The context menu's ItemsCard entry is posted to the window's thread, and the selected
        // tab is then polled until it is the card page.
        m_pMain.Window.BeginInvoke((Action)(() => pStock.OnSubmit(pStock.m_pMenu.Items["ItemsCard"], EventArgs.Empty)));
        MainSession.WaitFor(() => m_pMain.On(() => m_pMain.Window.m_pTabControl.SelectedPage == CPageItemsCards.Instance), "Kartice art. opened");
        Program("Zamenjava uporabnika");
        MainSession.WaitFor(() => MainSession.Shown(CWndSwitchUser.m_pInstance), "switch user dialog");
        CWndSwitchUser pDialog = CWndSwitchUser.m_pInstance;
        try
        {
            CWndLogin pLogin = LogInAnother(pDialog, "vodja", "vodja");
            MainSession.WaitFor(() => !MainSession.Shown(pLogin), "login dialog closed");
            ChooseKey(pDialog, pDialog.m_pSessions, k => k.Text == "Vodja", pDialog.SelectKey);
            // Vodja's menu access holds only Registries, and Program is still shown.
            Assert.Equal("Program,Registries", Groups());
            // In array order: Enote, a Registries page, stays open, while the users page, the
            // stock page and the card page opened from it are closed.
            Assert.Equal(new[] { true, false, false, false }, m_pMain.On(() => Array.ConvertAll(new CPage[] { pUnits, pUsers, pStock, CPageItemsCards.Instance }, p => m_pMain.Window.m_pTabControl.ContainsPage(p))));
        }
        finally
        {
            m_pMain.CloseDialogs();
            SwitchTo("admin");
            // The vodja session is logged out before the user is deleted; null is passed when
            // CManager.m_pSessions no longer holds it.
            m_pMain.On(() => { CManager.Instance.Logout(CManager.m_pSessions.ContainsKey("vodja") ? CManager.m_pSessions["vodja"] : null); return true; });
            m_pMain.Send("<DeleteUser iUser=\"" + sUser + "\"/>");
        }
        // Back as admin, all five groups are offered again.
        Assert.Equal("Program,Cashier,Registries,Stock,Settings", Groups());
    }

    // The languages of packets/Translations.xml are offered; the chosen one is stored and translates the menu.
    [Fact]
    public void SwitchLanguageTranslatesTheMenu()
    {
        try
        {
            // Each step gives the menu text to click in the current language, the language key to
            // choose and the entry text expected afterwards; the second step switches back to SL.
            foreach (string[] aStep in new[] { new[] { "Zamenjava jezika", "EN", "Switch language" }, new[] { "Switch language", "SL", "Zamenjava jezika" } })
            {
                Program(aStep[0]);
                MainSession.WaitFor(() => MainSession.Shown(CWndSwitchLanguage.m_pInstance), "switch language dialog");
                CWndSwitchLanguage pDialog = CWndSwitchLanguage.m_pInstance;
                ChooseKey(pDialog, pDialog.m_pLanguagesDisplay, k => k.m_pData as string == aStep[1], pDialog.SelectKey);

                // The SwitchLanguage entry's text shows that the menu was rebuilt in the chosen
                // language.
                Assert.Equal(aStep[2], m_pMain.On(() => ((ToolStripMenuItem)m_pMain.Window.m_pMenu.Items["Program"]).DropDownItems["SwitchLanguage"].Text));
                XmlDocument pOptions = new XmlDocument();
                // The choice is also stored in the sLanguage attribute of Options/Manager in the
                // options file of the program's folder.
                pOptions.Load(Path.Combine(StandIns.Bin, "WellaRix.xml"));
                Assert.Equal(aStep[1], (pOptions.SelectSingleNode("Options/Manager") as XmlElement).GetAttribute("sLanguage"));
            }
        }
        finally
        {
            m_pMain.CloseDialogs();
            m_pMain.On(() =>
            {
                // Reset even when a step fails: the language is set back to SL and the menu
                // rebuilt.
                CTranslator.SetLanguage("SL");
                m_pMain.Window.InitializeMenu(false);
                return true;
            });
        }
    }

    [Fact]
    public void LicenseWindowShowsThatThereIsNoLicence()
    {
        Program("Licenca");
        MainSession.WaitFor(() => MainSession.Shown(CWndLicense.m_pInstance), "licence window");
        CWndLicense pWindow = CWndLicense.m_pInstance;
        Assert.Equal("Licenca", MainSession.On(pWindow, () => pWindow.Text));
        // With no licence, the requests grid starts empty.
        Assert.Equal(0, MainSession.On(pWindow, () => pWindow.m_pRequests.Rows.Count));

        // credentials entered are not taken: the licence library refuses to store them
        MainSession.On(pWindow, () => { pWindow.m_pUsername.m_pValue = "UPORABNIK"; pWindow.m_pPassword.m_pValue = "GESLO"; return true; });
        // Update is posted because its message box is modal; the box is then closed.
        pWindow.BeginInvoke((Action)(() => pWindow.m_pUpdate.RaiseSubmit()));
        CloseMessageBox();
        // Afterwards there is still no licence title, no modules and no request rows.
        Assert.Null(CLicense.Title);
        Assert.Empty(CLicense.Modules());
        Assert.Equal(0, MainSession.On(pWindow, () => pWindow.m_pRequests.Rows.Count));

        // Setting DialogResult on the modal window closes it.
        pWindow.BeginInvoke((Action)(() => pWindow.DialogResult = DialogResult.Abort));
        MainSession.WaitFor(() => !MainSession.Shown(pWindow), "licence window closed");
    }

    [Fact]
    public void ServicesUpgradeSyncAndDeleteQueue()
    {
        // a service of its own, removed at the end (the services page test counts them)
        string sService = m_pMain.Send("<AddService sTitle=\"Servis Koper\" sUsername=\"kp\" sPassword=\"kp\"/>")["Service"].GetAttribute("iService");
        try
        {
            CPageServices pPage = Assert.IsType<CPageServices>(m_pMain.OpenMenu("Settings", "Servisi"));
            // Auto refresh is turned off before the rows are read and made current.
            m_pMain.On(() => pPage.m_pAutoRefresh.Checked = false);
            // Reads a cell of the Servis Koper row on the window's thread, or null while that row
            // is not listed.
            Func<string, object> Cell = sColumn => m_pMain.On(() =>
            {
                foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                    if (pRow.Cells["sTitle"].Value as string == "Servis Koper")
                        return pRow.Cells[sColumn].Value;
                return null;
            });
            // Makes the service row current, then clicks the named context menu item, looking in
            // the Upgrade submenu when the name is not at the top level. It is posted because Sync
            // opens a modal dialog.
            Action<string> Menu = sItem => m_pMain.Window.BeginInvoke((Action)(() =>
            {
                foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                    if (pRow.Cells["sTitle"].Value as string == "Servis Koper")
                        pPage.m_pDataGrid.CurrentCell = pRow.Cells["sTitle"];
                ToolStripItem pItem = pPage.m_pMenu.Items[sItem] ?? ((ToolStripMenuItem)pPage.m_pMenu.Items["Upgrade"]).DropDownItems[sItem];
                pItem.PerformClick();
            }));
            MainSession.WaitFor(() => Cell("iService") != null, "service in the list");
            // A new service starts with bUpgrade false.
            Assert.Equal(false, Cell("bUpgrade"));

            Menu("AllowUpgrade");
            MainSession.WaitFor(() => true.Equals(Cell("bUpgrade")), "upgrade allowed in the list");
            // The change is checked both in the grid and in the stored service's bUpgrade
            // attribute.
            Assert.Equal("true", m_pMain.Send("<GetServices iService=\"" + sService + "\"/>").SelectSingleNode("Services/Service/@bUpgrade").Value);

            // two tables to the service: one to the data queue, one to the documents queue
            Menu("Sync");
            MainSession.WaitFor(() => MainSession.Shown(CWndSync.m_pInstance), "sync dialog");
            CWndSync pSync = CWndSync.m_pInstance;
            // Only the bSync cells of the TUnits and TDocuments rows are set.
            MainSession.On(pSync, () =>
            {
                foreach (DataGridViewRow pRow in pSync.m_pDataGrid.Rows)
                    if (pRow.Cells["sTable"].Value as string == "TUnits" || pRow.Cells["sTable"].Value as string == "TDocuments")
                        pRow.Cells["bSync"].Value = true;
                return true;
            });
            MainSession.SubmitShortcut(pSync, Keys.F12);
            MainSession.WaitFor(() => !MainSession.Shown(pSync), "sync dialog closed");
            // Each queue column then shows 1, compared as a string.
            MainSession.WaitFor(() => "1".Equals(Cell("sTopPrioritySyncQueue")) && "1".Equals(Cell("sLowPrioritySyncQueue")), "queues in the list");
            XmlNodeList aQueue = m_pMain.Send("<GetServices iService=\"" + sService + "\"/>").SelectNodes("Services/Service/SyncQueue");
            Assert.Equal(2, aQueue.Count);
            // The first queued entry is stored with bSyncFrom false.
            Assert.Equal("false", (aQueue[0] as XmlElement).GetAttribute("bSyncFrom"));

            Menu("DeleteSync");
            // DeleteSync brings both counts to 0 and removes the stored SyncQueue entries.
            MainSession.WaitFor(() => "0".Equals(Cell("sTopPrioritySyncQueue")) && "0".Equals(Cell("sLowPrioritySyncQueue")), "queues emptied");
            Assert.Empty(m_pMain.Send("<GetServices iService=\"" + sService + "\"/>").SelectNodes("Services/Service/SyncQueue"));

            Menu("DisallowUpgrade");
            MainSession.WaitFor(() => false.Equals(Cell("bUpgrade")), "upgrade disallowed in the list");
        }
        finally
        {
            m_pMain.CloseDialogs();
            // The service is deleted even when an assertion fails.
            m_pMain.Send("<DeleteService iService=\"" + sService + "\"/>");
        }
    }
}
