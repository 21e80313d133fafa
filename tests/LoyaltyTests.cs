/*
 * Exercises the cash register's loyalty-card handling against a stub server, run as a separate
 * mono process on a free port, which reads and writes back a card data file. WithLoyaltE wraps
 * each fact. It writes the card file, starts the stub (or none, leaving an address nobody
 * answers), attaches the simulated reader, switches the scheme on in the options, opens the
 * cashier with Page and runs the test. It undoes all of this in finally. Insert puts a card into
 * the reader, Sell drives the payment through F12 keys, and Card reloads the data file to see what
 * the stub stored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Loyalt.e loyalty cards: the settings page (Nastavitve → Loyalt.e) is saved in WellaRix.xml; a card
// put in the smart-card reader (the CSmartCard stand-in, played by the test) is read at the cash
// register from the Loyalt.e server (stubs/LoyaltE, its address Options/LoyaltESystem sAddress), its
// balance shown on the payment window, and the sale's transaction reaches the server at the end of
// the sale; an unreachable server and a card in the blacklist are reported.
[Collection("Main")]
public class LoyaltyTests : MainTests
{
    public LoyaltyTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// This one name ties CSmartCard.Attach, Insert and Remove to the sReaderName that Options
    /// writes.
    /// </summary>
    const string READER = "Čitalec Loyalt.e";
    /// <summary>
    /// Static, so the records Page adds are created once and reused by the class's later facts,
    /// which share one database.
    /// </summary>
    static string m_sCashier;

    /// <summary>
    /// Returns the new row's id, read from the attribute named "i" plus the row name, e.g. iRegion
    /// of the Region element.
    /// </summary>
    string Add(string sCommand, string sRow)
    {
        return m_pMain.Send(sCommand)[sRow].GetAttribute("i" + sRow);
    }

    // A cashier of a euro region with cash and one item in the basket.
    CPageCashier Page()
    {
        // Runs only on the first call; later facts reopen the same cashier.
        if (m_sCashier == null)
        {
            string sRegion = Add("<AddRegion sTitle=\"Regija Loyalt.e\" sCurrency=\"EUR\"/>", "Region");
            string sCompany = Add("<AddCompany sTitle=\"Zvestoba d.o.o.\" sCountry=\"SI\"/>", "Company");
            string sOffice = Add("<AddOffice sTitle=\"Poslovalnica Loyalt.e\" iCompany=\"" + sCompany + "\" iRegion=\"" + sRegion + "\"/>", "Office");
            string sStorage = Add("<AddStorage sTitle=\"Skladišče Loyalt.e\" iOffice=\"" + sOffice + "\"/>", "Storage");
            m_sCashier = Add("<AddCashier sTitle=\"Blagajna Loyalt.e\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\"><Storage iStorage=\"" + sStorage + "\"/></AddCashier>", "Cashier");
            Add("<AddPayment sTitle=\"Gotovina Loyalt.e\" iType=\"0\" iRegion=\"" + sRegion + "\" bDefault=\"true\" bCashierVisible=\"true\"/>", "Payment");
            // The 2.40 price is what makes the 0.24 reward checked in the first fact.
            Add("<AddItem sCipher=\"LOY1\" sTitle=\"Sok\" sUnit=\"kos\" iValue=\"2.40\" iOutputTaxPercent=\"22\"/>", "Item");
        }
        CPageCashier pPage = Assert.IsType<CPageCashier>(m_pMain.OpenMenu("Cashier", "Blagajna"));
        // Waits for the cashier XML and at least one grid row, so that the last row exists to be
        // edited.
        MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pXmlCashier != null && pPage.m_pDataGrid.Rows.Count > 0), "cash register loaded");
        m_pMain.On(() => pPage.OpenDocument(int.Parse(m_sCashier), 1, true, false));
        m_pMain.On(() =>
        {
            // The last row is the empty entry row. Typing the cipher into its sCipher cell and
            // ending the edit puts the item into the basket, and EndEdit's result is what On
            // returns.
            DataGridViewRow pRow = pPage.m_pDataGrid.Rows[pPage.m_pDataGrid.Rows.Count - 1];
            pPage.m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
            pPage.m_pDataGrid.BeginEdit(true);
            pPage.m_pDataGrid.EditingControl.Text = "LOY1";
            return pPage.m_pDataGrid.EndEdit();
        });
        return pPage;
    }

    // The Loyalt.e stand-in with two cards (4712 in the blacklist), the smart-card reader attached
    // and the scheme switched on with the reader; sAddress null: a port nobody listens on.
    void WithLoyaltE(bool bServer, Action<string, CPageCashier> pTest)
    {
        string sFolder = StandIns.TempFolder("wrxloyalte");
        string sData = Path.Combine(sFolder, "loyalte.xml");
        // Balances are kept in hundredths, so 1250 is read as 12.50. iReward 10 is the percentage
        // the first fact expects; card 4712 carries bBlacklist.
        File.WriteAllText(sData, "<LoyaltE sProjectCode=\"123456\" sPassword=\"geslo\" sActivationCode=\"AKT-1\" sTerminal=\"T1\" iReward=\"10\">" +
            "<Card iCardNumber=\"4711\" iCardType=\"1\" iBalance=\"1250\" iCustomer=\"7\" sLastName=\"Kovač\" sFirstName=\"Ana Marija\" iGender=\"2\" sBirth=\"03-04-1980\" sCity=\"Ljubljana\"/>" +
            "<Card iCardNumber=\"4712\" iCardType=\"1\" iBalance=\"300\" bBlacklist=\"true\" iCustomer=\"8\" sLastName=\"Zupan\" sFirstName=\"Jure\"/></LoyaltE>");
        int iPort = StandIns.FreePort();
        Process pServer = null;
        try
        {
            if (bServer)
            {
                // The name of the folder above StandIns.Bin picks the matching folder under the
                // stub's bin, so the stub comes from the same build as the tests.
                ProcessStartInfo pInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(StandIns.Root, "stubs/LoyaltE/bin", Path.GetFileName(Path.GetDirectoryName(StandIns.Bin.TrimEnd('/'))), "net48/LoyaltE.exe") +
                    "\" --port=" + iPort + " --data=\"" + sData + "\"");
                pInfo.UseShellExecute = false;
                pInfo.RedirectStandardOutput = true;
                pServer = Process.Start(pInfo);
                // The first output line announces that the stub is listening. Reading it blocks
                // until startup ends, and null means the process exited.
                string sLine = pServer.StandardOutput.ReadLine();
                Assert.True(sLine != null && sLine.Contains("listening on"), "Loyalt.e stand-in: " + sLine);
            }
            // The reader is attached and the options are set before Page, so the cashier opens
            // with the scheme on and the reader present.
            CSmartCard.Attach(READER);
            Options(true, "http://127.0.0.1:" + iPort);
            CPageCashier pPage = Page();
            pTest(sData, pPage);
        }
        finally
        {
            // Reader, options, stub and folder are undone even when the test fails, so the next
            // fact starts clean.
            CSmartCard.Remove(READER);
            Options(false, "");
            StandIns.Stop(pServer);
            StandIns.Delete(sFolder);
        }
    }

    void Options(bool bEnabled, string sAddress)
    {
        m_pMain.On(() =>
        {
            // Written straight into the in-memory options. The project code, password, activation
            // code and terminal match the stub's data file.
            XmlElement pOptions = COptions.m_pOptions["Options"]["LoyaltESystem"];
            pOptions.SetAttribute("bEnabled", bEnabled ? "true" : "false");
            pOptions.SetAttribute("sAddress", sAddress);
            pOptions.SetAttribute("sProjectCode", "123456");
            pOptions.SetAttribute("sProjectPassword", "geslo");
            pOptions.SetAttribute("sActivationCode", "AKT-1");
            pOptions.SetAttribute("sTerminal", "T1");
            pOptions.SetAttribute("bSmartCard", "true");
            pOptions.SetAttribute("sReaderName", READER);
            pOptions.SetAttribute("bCardNumber", "true");
            // When the scheme is disabled, an open cashier page is re-initialised so that it drops
            // the scheme; enabling relies on Page opening the cashier afterwards.
            if (!bEnabled && CWndManager.Instance.m_pPageCashier != null)
                CWndManager.Instance.m_pPageCashier.InitializeLoyaltESystem();
            return true;
        });
    }

    // The card's memory as the reader reads it (61 bytes): its number at byte 41, the project at 50.
    static void Insert(string sCardNumber)
    {
        // For 4711 the memory holds 82 zeros, then 004711, 12 zeros, the project 123456 and 16
        // zeros: 122 hex digits. 82/2 gives byte 41, and (82+6+12)/2 gives byte 50.
        string sMemory = new string('0', 82) + sCardNumber.PadLeft(6, '0') + new string('0', 12) + "123456" + new string('0', 16);
        CSmartCard.Insert(READER, sMemory);
    }

    string MessageBox()
    {
        Form pBox = null;
        // Polls on the UI thread for a visible form of the runtime's message-box type, then reads
        // its private text and closes it with OK.
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form p in Application.OpenForms)
                if (p.GetType().Name == "MessageBoxForm" && p.Visible)
                    return p;
            return (Form)null;
        })) != null, "message box");
        return m_pMain.On(() =>
        {
            string sText = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pBox) as string;
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    // F12 on the basket, the payment window's F12 (the total in cash), the receipt's preview closed.
    void Sell(CPageCashier pPage, string sTitle, Action pAfterPayment)
    {
        // The key is posted because F12 opens the payment window modally; ForceOnKeyUp calls the
        // key handler directly.
        m_pMain.Window.BeginInvoke((Action)(() => m_pMain.Window.ForceOnKeyUp(new KeyEventArgs(Keys.F12))));
        MainSession.WaitFor(() => MainSession.Shown(CWndPayment.m_pInstance), "payment window");
        CWndPayment pPayment = CWndPayment.m_pInstance;
        // The payment window's title carries the card, e.g. "4711: 12" for card 4711 holding
        // 12.50.
        Assert.Contains(sTitle, m_pMain.On(() => pPayment.Text));
        pPayment.BeginInvoke((Action)(() => pPayment.ForceOnKeyUp(new KeyEventArgs(Keys.F12))));
        // pAfterPayment runs once the payment's F12 is posted and before the receipt preview is
        // awaited, so a message box raised during the sale can be answered.
        pAfterPayment();
        CWndPrintPreview pPreview = null;
        MainSession.WaitFor(() => MainSession.Shown(pPreview = CWndPrintPreview.m_pInstance), "receipt preview");
        pPreview.BeginInvoke((Action)(() => pPreview.ForceOnKeyDown(new KeyEventArgs(Keys.Escape))));
        MainSession.WaitFor(() => !MainSession.Shown(pPreview), "receipt preview closed");
    }

    static XmlElement Card(string sData, string sCardNumber)
    {
        XmlDocument pData = new XmlDocument();
        pData.Load(sData);
        // Reloaded on each call, so it reflects what the stub has written since; returns null when
        // no card has this number.
        return (XmlElement)pData.SelectSingleNode("LoyaltE/Card[@iCardNumber='" + sCardNumber + "']");
    }

    [Fact]
    public void CardReadAtTheCashRegisterGetsTheSalesReward()
    {
        WithLoyaltE(true, (sData, pPage) =>
        {
            Insert("4711");
            // The read is asynchronous: the page's answer becomes a TCardData only once the server
            // has replied.
            MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pLoyaltESystemAnswer is CLoyaltESystem.TCardData), "card read");
            CLoyaltESystem.TCardData pCard = m_pMain.On(() => (CLoyaltESystem.TCardData)pPage.m_pLoyaltESystemAnswer);
            // The server's 1250 arrives as 12.50m, together with the customer's names as stored.
            Assert.Equal(new object[] { 4711, 12.50m, "Ana Marija", "Kovač" }, new object[] { pCard.m_iCardNumber, pCard.m_iBalance, pCard.m_sFirstName, pCard.m_sLastName });

            // 2.40 sold: 10 % of it (0.24) added to the card on the server
            Sell(pPage, "4711: 12", () => { });
            // 1250 plus 10 % of 2.40, which is 24 hundredths, gives 1274 on the server and 12.74
            // on the page.
            Assert.Equal("1274", Card(sData, "4711").GetAttribute("iBalance"));
            Assert.Equal(12.74m, m_pMain.On(() => ((CLoyaltESystem.TCardData)pPage.m_pLoyaltESystemAnswer).m_iBalance));

            // Pulling the card out clears the page's answer back to null.
            CSmartCard.Remove(READER);
            MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pLoyaltESystemAnswer == null), "card removed");
        });
    }

    [Fact]
    public void CardGivenByNumberAtTheLoginButton()
    {
        WithLoyaltE(true, (sData, pPage) =>
        {
            // The login button shows while the scheme is on; CashierTests.Inside checks that it
            // lies within the main window.
            MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pLoyaltESystemLogin != null && pPage.m_pLoyaltESystemLogin.Visible), "Loyalt.e login button");
            Assert.True(CashierTests.Inside(m_pMain.Window, pPage.m_pLoyaltESystemLogin), "Loyalt.e login button in the window");
            pPage.BeginInvoke((Action)(() => pPage.m_pLoyaltESystemLogin.RaiseSubmit()));
            MainSession.WaitFor(() => MainSession.Shown(CWndInput.m_pInstance), "card number");
            CWndInput pInput = CWndInput.m_pInstance;
            // The number is set and submitted on the input window's thread, entering the card by
            // hand instead of through the reader.
            MainSession.On(pInput, () => { pInput.m_pInput.m_pValue = "4711"; pInput.Submit(); return true; });
            MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pLoyaltESystemAnswer is CLoyaltESystem.TCardData && pPage.m_pLoyaltESystemLogout.Visible), "card read");
            Assert.Equal(12.50m, m_pMain.On(() => ((CLoyaltESystem.TCardData)pPage.m_pLoyaltESystemAnswer).m_iBalance));
            // Logout is raised synchronously, so right afterwards the answer is cleared and the
            // login button shows again.
            m_pMain.On(() => { pPage.m_pLoyaltESystemLogout.RaiseSubmit(); return true; });
            Assert.True(m_pMain.On(() => pPage.m_pLoyaltESystemAnswer == null && pPage.m_pLoyaltESystemLogin.Visible));
        });
    }

    [Fact]
    public void SettingsPageSavesAndUserDialogSavesAUser()
    {
        CPageLoyaltESystem pPage = Assert.IsType<CPageLoyaltESystem>(m_pMain.OpenMenu("Settings", "Loyalt.e"));
        m_pMain.On(() =>
        {
            // Changing the controls writes the options directly; the attributes are read back
            // without any save step.
            pPage.m_pProjectCode.m_pValue = "654321";
            pPage.m_pTerminal.m_pValue = "T9";
            pPage.m_pBarcode.Checked = true;
            return true;
        });
        XmlElement pOptions = m_pMain.On(() => COptions.m_pOptions["Options"]["LoyaltESystem"]);
        Assert.Equal(new[] { "654321", "T9", "true" }, m_pMain.On(() => new[] { pOptions.GetAttribute("sProjectCode"), pOptions.GetAttribute("sTerminal"), pOptions.GetAttribute("bBarcode") }));

        CWndAddLoyaltESystemUser pUser = CWndAddLoyaltESystemUser.Instance;
        DialogResult iResult = DialogResult.None;
        // ShowDialog is posted on the main window so the test thread keeps running, and iResult
        // receives the result when the dialog closes. Null card data starts a new user for number
        // 4713.
        m_pMain.Window.BeginInvoke((Action)(() => { pUser.m_iCardNumber = 4713; pUser.m_pCardData = null; iResult = pUser.ShowDialog(); }));
        MainSession.WaitFor(() => MainSession.Shown(pUser), "user dialog");
        m_pMain.On(() => { pUser.m_pLastName.m_pValue = "Horvat"; return true; });
        pUser.BeginInvoke((Action)(() => pUser.ForceOnKeyUp(new KeyEventArgs(Keys.F12))));
        // With only the last name filled, F12 is refused with a message box and the dialog stays
        // open.
        Assert.Equal("Ime in priimek morata biti podana.", MessageBox());
        m_pMain.On(() => { pUser.m_pFirstName.m_pValue = "Eva"; pUser.m_pCity.m_pValue = "Maribor"; return true; });
        pUser.BeginInvoke((Action)(() => pUser.ForceOnKeyUp(new KeyEventArgs(Keys.F12))));
        // Once the first name and city are added, F12 closes the dialog with OK and fills
        // m_pCardData.
        MainSession.WaitFor(() => !MainSession.Shown(pUser) && iResult == DialogResult.OK, "user saved");
        CLoyaltESystem.TCardData pCard = (CLoyaltESystem.TCardData)pUser.m_pCardData;
        Assert.Equal(new object[] { 4713, "Eva", "Horvat", "Maribor" }, new object[] { pCard.m_iCardNumber, pCard.m_sFirstName, pCard.m_sLastName, pCard.m_sCity });
    }

    [Fact]
    public void UnreachableServerAndBlacklistedCardAreReported()
    {
        // With no stub running, the address points at a free port, so reading the card ends in a
        // communication message and no answer.
        WithLoyaltE(false, (sData, pPage) =>
        {
            Insert("4711");
            Assert.Equal("Napaka v komunikaciji s strežnikom.", MessageBox());
            Assert.Null(m_pMain.On(() => pPage.m_pLoyaltESystemAnswer));
        });
        WithLoyaltE(true, (sData, pPage) =>
        {
            Insert("4712");
            MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pLoyaltESystemAnswer is CLoyaltESystem.TCardData), "card read");
            // the sale is stored, the blacklisted card gets no transaction
            Sell(pPage, "4712: 3", () => Assert.Equal("Kartica je blokirana.", MessageBox()));
            // The blacklisted card is still read, but the sale reports it in a message box. The
            // stub's file keeps 300 and gains no Transaction element.
            Assert.Equal("300", Card(sData, "4712").GetAttribute("iBalance"));
            Assert.Null(Card(sData, "4712").OwnerDocument.SelectSingleNode("LoyaltE/Transaction"));
        });
    }
}
