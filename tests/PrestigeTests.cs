/*
 * Tests customer credit through two Prestige settings pages against a server started from
 * stubs/Prestige on a free port, which serves and updates a data file. WithPrestige starts the
 * server, points the options at it, and switches both integrations off again afterwards. Settings
 * fills the page behind Options/KSPrestige and starts its connection test. Cashier creates the
 * register data once and opens a document on the cash register. One test logs a card in and pays a
 * sale from its credit, one lists a customer's credit items and chooses some, and one checks the
 * errors when no server is listening.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Customer credits: KS Prestige (Nastavitve → KS Prestige, its card login on the cash register and
// the KS Prestige payment) and Relax Prestige (Nastavitve → Relax Prestige, the customer's credit in
// CWndRelaxPrestigeCustomersCredit), both against the stand-in stubs/Prestige.
[Collection("Main")]
public class PrestigeTests : MainTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so the static fields below carry the register data
    /// from one test to the next.
    /// </summary>
    public PrestigeTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Ids of the cashier and of the iType 8 payment made by Cashier; they are set once per run
    /// because the service keeps that data for later tests.
    /// </summary>
    static string m_sCashier, m_sKSPayment;

    string Add(string sCommand, string sRow)
    {
        // Takes the reply child named sRow and its "i" + sRow id; for example, "Region" gives the
        // iRegion attribute. A reply without that child makes the indexer null, and GetAttribute
        // then throws.
        return m_pMain.Send(sCommand)[sRow].GetAttribute("i" + sRow);
    }

    // The stand-in serving the data file sData; Options/KSPrestige and Options/RelaxPrestige point at it.
    void WithPrestige(string sData, Action<string, string> pTest)
    {
        string sFolder = StandIns.TempFolder("wrxprestige");
        string sFile = Path.Combine(sFolder, "prestige.xml");
        File.WriteAllText(sFile, sData);
        int iPort = StandIns.FreePort();
        // The path is built as in the partners tests: the name of the folder holding StandIns.Bin
        // picks the matching stubs/Prestige build.
        ProcessStartInfo pInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(StandIns.Root, "stubs/Prestige/bin", Path.GetFileName(Path.GetDirectoryName(StandIns.Bin.TrimEnd('/'))), "net48/Prestige.exe") +
            "\" --port=" + iPort + " --data=\"" + sFile + "\"");
        pInfo.UseShellExecute = false;
        pInfo.RedirectStandardOutput = true;
        Process pPrestige = null;
        try
        {
            pPrestige = Process.Start(pInfo);
            // The first output line shows that the server is listening before any address is set.
            string sLine = pPrestige.StandardOutput.ReadLine();
            Assert.True(sLine != null && sLine.Contains("listening on"), "Prestige stand-in: " + sLine);
            // Only the RelaxPrestige address is set here; the other address is typed on its page
            // by Settings.
            SetOption("RelaxPrestige", "sAddress", "http://127.0.0.1:" + iPort);
            pTest("http://127.0.0.1:" + iPort, sFile);
        }
        finally
        {
            // Both integrations are switched off even when the test fails, since the session's
            // options are shared with later tests.
            SetOption("KSPrestige", "bEnabled", "false");
            SetOption("RelaxPrestige", "bEnabled", "false");
            StandIns.Stop(pPrestige);
            StandIns.Delete(sFolder);
        }
    }

    void SetOption(string sElement, string sName, string sValue)
    {
        m_pMain.On(() => { COptions.m_pOptions["Options"][sElement].SetAttribute(sName, sValue); return true; });
    }

    /// <summary>
    /// Polls the open forms on the window's thread until pWhich accepts a visible one; the
    /// assignment in the poll keeps the form it found.
    /// </summary>
    Form OpenForm(Func<Form, bool> pWhich, string sWhat)
    {
        Form pForm = null;
        MainSession.WaitFor(() => (pForm = m_pMain.On(() =>
        {
            foreach (Form p in Application.OpenForms)
                if (p.Visible && pWhich(p))
                    return p;
            return (Form)null;
        })) != null, sWhat);
        return pForm;
    }

    // Waits for the message box, closes it and returns its text.
    string MessageBox()
    {
        Form pBox = OpenForm(p => p.GetType().Name == "MessageBoxForm", "message box");
        return m_pMain.On(() =>
        {
            // The text is taken before DialogResult is set, because setting it closes the box.
            string sText = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pBox) as string;
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    // Fills the KS Prestige page as the user types it and presses "Test povezave".
    CPageKSPrestige Settings(string sAddress)
    {
        CPageKSPrestige pPage = Assert.IsType<CPageKSPrestige>(m_pMain.OpenMenu("Settings", "KS Prestige"));
        m_pMain.On(() =>
        {
            // The controls are set as a user would set them, and the page writes them to
            // Options/KSPrestige, which the caller checks after the message box.
            pPage.m_pEnabled.Checked = true;
            pPage.m_pAddress.Text = sAddress;
            pPage.m_pCashierNumber.Text = "3";
            return true;
        });
        // Posted because the connection test ends in a modal message box that the caller answers
        // with MessageBox.
        pPage.BeginInvoke((Action)(() => pPage.OnSubmit(pPage.m_pTestConnection, EventArgs.Empty)));
        return pPage;
    }

    // A cashier with cash and a KS Prestige payment method and an item of the KS Prestige group HR.
    CPageCashier Cashier()
    {
        // The data is created only on the first call in a run; later calls just open the page.
        if (m_sCashier == null)
        {
            string sRegion = Add("<AddRegion sTitle=\"Regija KS\" sCurrency=\"EUR\"/>", "Region");
            string sCompany = Add("<AddCompany sTitle=\"Prestige d.o.o.\" sCountry=\"SI\"/>", "Company");
            string sOffice = Add("<AddOffice sTitle=\"Poslovalnica KS\" iCompany=\"" + sCompany + "\" iRegion=\"" + sRegion + "\"/>", "Office");
            string sStorage = Add("<AddStorage sTitle=\"Skladišče KS\" iOffice=\"" + sOffice + "\"/>", "Storage");
            // The cashier gets its storage as a child element.
            m_sCashier = Add("<AddCashier sTitle=\"Blagajna KS\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\"><Storage iStorage=\"" + sStorage + "\"/></AddCashier>", "Cashier");
            // Two payments in the region: the default cash one with iType 0, and the iType 8 one
            // kept for paying from a card.
            Add("<AddPayment sTitle=\"Gotovina KS\" iType=\"0\" iRegion=\"" + sRegion + "\" bDefault=\"true\" bCashierVisible=\"true\"/>", "Payment");
            m_sKSPayment = Add("<AddPayment sTitle=\"KS Prestige\" iType=\"8\" iRegion=\"" + sRegion + "\" bCashierVisible=\"true\"/>", "Payment");
            // The item's group HR is one of the groups in KSData, and its value 6.80 is what the
            // card is charged.
            Add("<AddItem sCipher=\"KS1\" sTitle=\"Kosilo\" sUnit=\"kos\" iValue=\"6.80\" iOutputTaxPercent=\"9.5\" sKSPrestigeGroup=\"HR\"/>", "Item");
        }
        CPageCashier pPage = Assert.IsType<CPageCashier>(m_pMain.OpenMenu("Cashier", "Blagajna"));
        // The document is opened only after the page has loaded its cashier data and its grid.
        MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pXmlCashier != null && pPage.m_pDataGrid.Rows.Count > 0), "cash register loaded");
        m_pMain.On(() => pPage.OpenDocument(int.Parse(m_sCashier), 1, true, false));
        return pPage;
    }

    /// <summary>
    /// Two item groups and one card, 9001, with iAvailable 50 out of iLimit 100.
    /// </summary>
    const string KSData = "<Prestige><ItemGroup sItemGroup=\"HR\" sTitle=\"Hrana\" iRegime=\"1\"/><ItemGroup sItemGroup=\"PI\" sTitle=\"Pijača\" iRegime=\"3\"/>" +
        "<Card sCardNumber=\"9001\" sTitle=\"Janez Novak\" sRegisterNumber=\"R-15\" iRegime=\"1\" iLimit=\"100\" iAvailable=\"50\" iState=\"0\"/></Prestige>";

    [Fact]
    public void KSPrestigeSettingsItemGroupsAndSalePaidWithCredit()
    {
        WithPrestige(KSData, (sAddress, sFile) =>
        {
            Settings(sAddress);
            // The connection test's message lists each of the server's item groups by cipher and
            // title.
            string sText = MessageBox();
            Assert.Contains("Test povezave je uspel.", sText);
            Assert.Contains("HR Hrana", sText);
            Assert.Contains("PI Pijača", sText);
            Assert.Equal(sAddress, m_pMain.On(() => COptions.m_pOptions["Options"]["KSPrestige"].GetAttribute("sAddress")));
            Assert.Equal("3", m_pMain.On(() => COptions.m_pOptions["Options"]["KSPrestige"].GetAttribute("iCashierNumber")));

            // The card is logged in on the cash register, then the lunch is paid with its credit.
            CPageCashier pPage = Cashier();
            MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pKSPrestigeLogin != null && pPage.m_pKSPrestigeLogin.Visible), "KS Prestige login button");
            // The button has to lie inside the main window, not only be visible.
            Assert.True(CashierTests.Inside(m_pMain.Window, pPage.m_pKSPrestigeLogin), "KS Prestige login button in the window");
            pPage.BeginInvoke((Action)(() => pPage.m_pKSPrestigeLogin.RaiseSubmit()));
            Form pCard = OpenForm(p => p.Text == "KS Prestige", "card number");
            // The card number form is modal, so its number box is filled and its accept button
            // pressed on the window's thread.
            m_pMain.On(() => { pCard.Controls["sCardNumber"].Text = "9001"; ((Button)pCard.AcceptButton).PerformClick(); return true; });
            MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pKSPrestigeAnswer != null && pPage.m_pKSPrestigeLogout.Visible), "card logged in");
            Assert.Equal("Janez Novak", pPage.m_pKSPrestigeAnswer.m_sTitle);

            m_pMain.On(() =>
            {
                // The last grid row takes the new item, and EndEdit commits the cipher so the row
                // is filled from KS1.
                DataGridViewRow pRow = pPage.m_pDataGrid.Rows[pPage.m_pDataGrid.Rows.Count - 1];
                pPage.m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
                pPage.m_pDataGrid.BeginEdit(true);
                pPage.m_pDataGrid.EditingControl.Text = "KS1";
                return pPage.m_pDataGrid.EndEdit();
            });
            // The payment buttons are rebuilt so that one exists for the iType 8 payment; they are
            // keyed by payment id.
            m_pMain.On(() => { pPage.InitializeMenuFastPayments(); return true; });
            ToolStripItem pItem = (ToolStripItem)pPage.m_pFastPaymentsButtons[int.Parse(m_sKSPayment)];
            // Posted because paying opens the modal receipt preview.
            m_pMain.Window.BeginInvoke((Action)(() => pItem.PerformClick()));
            CWndPrintPreview pPreview = null;
            MainSession.WaitFor(() => MainSession.Shown(pPreview = CWndPrintPreview.m_pInstance), "receipt preview");
            // Escape closes the preview through the preview's own key handling.
            pPreview.BeginInvoke((Action)(() => pPreview.ForceOnKeyDown(new KeyEventArgs(Keys.Escape))));
            MainSession.WaitFor(() => !MainSession.Shown(pPreview), "receipt preview closed");
            // The card is logged out before the server's data file is read.
            m_pMain.On(() => { pPage.OnKSPrestigeSubmit(pPage.m_pKSPrestigeLogout, EventArgs.Empty); return true; });

            // The stand-in took the total from the card under the item's group.
            XmlDocument pData = new XmlDocument();
            pData.Load(sFile);
            XmlElement pCardData = (XmlElement)pData.SelectSingleNode("Prestige/Card");
            // 50 less 6.80 leaves 43.20, and TrimEnd('0') lets "43.2", "43.20" and "43.2000" all
            // match.
            Assert.Equal("43.2", pCardData.GetAttribute("iAvailable").TrimEnd('0'));
            // The server records the receipt as a Racun child of the card, not cancelled, carrying
            // the item's group and total.
            XmlElement pReceipt = (XmlElement)pCardData.SelectSingleNode("Racun");
            Assert.Equal("0", pReceipt.GetAttribute("iStorno"));
            Assert.Equal("HR", ((XmlElement)pReceipt.SelectSingleNode("Item")).GetAttribute("sItemGroup"));
            Assert.Equal("6.8", ((XmlElement)pReceipt.SelectSingleNode("Item")).GetAttribute("iTotal").TrimEnd('0'));
            // The stored cash register document carries the payment's type 8.
            XmlElement pPayment = (XmlElement)m_pMain.Send("<GetDocuments iType=\"1\" iCashier=\"" + m_sCashier + "\"/>").SelectSingleNode("Document/Payment");
            Assert.Equal("8", pPayment.GetAttribute("iType"));
        });
    }

    [Fact]
    public void RelaxPrestigeCustomersCreditIsShown()
    {
        // One customer with two credit items: the first is paid, with amount 3 and an expiry, and
        // the second has neither flag nor expiry.
        WithPrestige("<Prestige><Customer iCustomer1=\"41\" iCustomer2=\"\" sCustomerCipher=\"RP41\" sCustomerTitle=\"Ana Kos\">" +
            "<CreditItem iCreditId=\"7\" iItem=\"5\" iAmount=\"3\" iValue=\"45\" pExpirity=\"2030-06-30\" bPayed=\"true\" sTitle=\"Masaža 30 min\"/>" +
            "<CreditItem iCreditId=\"8\" iItem=\"6\" iAmount=\"1\" iValue=\"20\" sTitle=\"Savna\"/></Customer></Prestige>", (sAddress, sFile) =>
        {
            CPageRelaxPrestige pPage = Assert.IsType<CPageRelaxPrestige>(m_pMain.OpenMenu("Settings", "Relax Prestige"));
            m_pMain.On(() => { pPage.m_pEnabled.Checked = true; pPage.m_pAddress.Text = sAddress; return true; });
            // Ticking the box writes bEnabled into the options at once.
            Assert.Equal("true", m_pMain.On(() => COptions.m_pOptions["Options"]["RelaxPrestige"].GetAttribute("bEnabled")));
            // "Test povezave" succeeds against the running server
            pPage.BeginInvoke((Action)(() => pPage.m_pTestConnection.RaiseSubmit()));
            Assert.Equal("Test povezave je uspel.", MessageBox());

            CPageCashier pCashier = Cashier();
            // The window is created on the window's thread, and SetRelaxPrestigeCustomer returns
            // true for customer 41.
            CWndCashier pWndCashier = m_pMain.On(() => new CWndCashier());
            Assert.True(m_pMain.On(() => pWndCashier.SetRelaxPrestigeCustomer(41, null, "RP41", "Ana Kos", null, null, null, null, null)));
            // Posted because the credit window is modal.
            m_pMain.Window.BeginInvoke((Action)(() => pWndCashier.DisplayRelaxPrestigeCustomersCredit()));
            MainSession.WaitFor(() => MainSession.Shown(CWndRelaxPrestigeCustomersCredit.m_pInstance), "customer's credit");
            CWndRelaxPrestigeCustomersCredit pWnd = CWndRelaxPrestigeCustomersCredit.m_pInstance;
            // Both credit items must be listed before the first row is read.
            MainSession.WaitFor(() => MainSession.On(pWnd, () => pWnd.m_pDataGrid.Rows.Count == 2), "credit items listed");
            Assert.Equal("Masaža 30 min", MainSession.On(pWnd, () => pWnd.m_pDataGrid.Rows[0].Cells["sTitle"].Value as string));
            // The item's iAmount of 3 shows as a decimal 3 available.
            Assert.Equal(3m, MainSession.On(pWnd, () => (decimal)pWnd.m_pDataGrid.Rows[0].Cells["iAmountAvailable"].Value));
            Assert.Equal(new DateTime(2030, 6, 30), MainSession.On(pWnd, () => (DateTime)pWnd.m_pDataGrid.Rows[0].Cells["pExpirity"].Value));

            // Two massages are chosen and confirmed.
            MainSession.On(pWnd, () =>
            {
                // The amount is typed into the editing control, and EndEdit commits it as typing
                // in the cell would.
                pWnd.m_pDataGrid.CurrentCell = pWnd.m_pDataGrid.Rows[0].Cells["iAmount"];
                pWnd.m_pDataGrid.BeginEdit(true);
                pWnd.m_pDataGrid.EditingControl.Text = "2";
                return pWnd.m_pDataGrid.EndEdit();
            });
            // Submit is posted so the window closes on its own thread while the test waits.
            pWnd.BeginInvoke((Action)(() => pWnd.Submit()));
            MainSession.WaitFor(() => !MainSession.Shown(pWnd), "credit window closed");
            // The chosen amount 2 is kept in m_pCreditItems under the first credit item of the
            // cashier page's m_pRelaxPrestigeAnswer.
            Assert.Equal(2m, pWnd.m_pCreditItems[pCashier.m_pRelaxPrestigeAnswer.m_aCreditItems[0]]);
            // Passing only nulls clears the customer again.
            Assert.True(m_pMain.On(() => pWndCashier.SetRelaxPrestigeCustomer(null, null, null, null, null, null, null, null, null)));
        });
    }

    [Fact]
    public void UnreachableServerIsReported()
    {
        // Nothing is started on this port, so both connection tests fail.
        int iPort = StandIns.FreePort();
        try
        {
            Settings("http://127.0.0.1:" + iPort);
            // Settings also enabled the first integration, which the finally switches off again.
            Assert.Contains("Napaka pri povezavi na KS Prestige servis.", MessageBox());
            CPageRelaxPrestige pPage = Assert.IsType<CPageRelaxPrestige>(m_pMain.OpenMenu("Settings", "Relax Prestige"));
            // The second page is not enabled; only its address is changed before its connection
            // test.
            m_pMain.On(() => pPage.m_pAddress.Text = "http://127.0.0.1:" + iPort);
            pPage.BeginInvoke((Action)(() => pPage.m_pTestConnection.RaiseSubmit()));
            Assert.Equal("Napaka pri povezavi na Relax Prestige servis.", MessageBox());
        }
        finally
        {
            SetOption("KSPrestige", "bEnabled", "false");
        }
    }
}
