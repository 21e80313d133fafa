/*
 * Tests card payment over a serial EFT terminal, with the test itself playing the terminal on one
 * side of a pty pair. WithPty starts the pty pair, resolves side A to the device path the program
 * opens, and gives the test a read stream and a write stream on side B. Request reads one STX…ETX
 * frame plus its LRC, checks the LRC, answers ACK and splits the body at FS. Result writes a
 * result frame and checks the program's ACK or NAK. Page builds the cashier data once, in static
 * fields shared by all tests, and starts a sale of one item. Terminal binds terminal settings to
 * the card payment, and PayByCard posts its fast-payment click.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Card payment on an EFT terminal: a payment method "Bančni terminal (EFT)" bound to a Hypercom
// terminal (Nastavitve → EFT terminali) pays in the EFT window before the payment ends. The
// terminal is a socat pty pair (the test host runs with stubs/serial/libioctlpty.so preloaded);
// the test plays the terminal: it acknowledges the request (ACK) and answers with a result frame.
[Collection("Main")]
public class EftTests : MainTests
{
    public EftTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Static because xUnit makes a new instance for every test; the ids survive, so the cashier,
    /// payments and item are created only once per run.
    /// </summary>
    static string m_sCashier, m_sEftPayment;

    /// <summary>
    /// Sends a command and reads back the new id: Add(..., "Region") returns the iRegion attribute
    /// of the Region child.
    /// </summary>
    string Add(string sCommand, string sRow)
    {
        return m_pMain.Send(sCommand)[sRow].GetAttribute("i" + sRow);
    }

    // A cashier in a euro region with cash and an EFT payment method and one item.
    CPageCashier Page()
    {
        if (m_sCashier == null)
        {
            string sRegion = Add("<AddRegion sTitle=\"Regija EFT\" sCurrency=\"EUR\"/>", "Region");
            string sCompany = Add("<AddCompany sTitle=\"Kartice d.o.o.\"/>", "Company");
            string sOffice = Add("<AddOffice sTitle=\"Poslovalnica EFT\" iCompany=\"" + sCompany + "\" iRegion=\"" + sRegion + "\"/>", "Office");
            string sStorage = Add("<AddStorage sTitle=\"Skladišče EFT\" iOffice=\"" + sOffice + "\"/>", "Storage");
            // The cashier is given the storage as a child element.
            m_sCashier = Add("<AddCashier sTitle=\"Blagajna EFT\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\"><Storage iStorage=\"" + sStorage + "\"/></AddCashier>", "Cashier");
            // Cash (type 0) is the default payment; the card payment (type 1) below is kept in
            // m_sEftPayment for Terminal and PayByCard.
            Add("<AddPayment sTitle=\"Gotovina EFT\" iType=\"0\" iRegion=\"" + sRegion + "\" bDefault=\"true\" bCashierVisible=\"true\"/>", "Payment");
            m_sEftPayment = Add("<AddPayment sTitle=\"Kartica\" iType=\"1\" iRegion=\"" + sRegion + "\" bCashierVisible=\"true\"/>", "Payment");
            // Priced 2.40, which is why the sale request below carries the amount 240.
            Add("<AddItem sCipher=\"EFT1\" sTitle=\"Čaj\" sUnit=\"kos\" iValue=\"2.40\" iOutputTaxPercent=\"22\"/>", "Item");
        }
        CPageCashier pPage = Assert.IsType<CPageCashier>(m_pMain.OpenMenu("Cashier", "Blagajna"));
        // Waits until the cashier data and the grid rows are there before a document is opened.
        MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pXmlCashier != null && pPage.m_pDataGrid.Rows.Count > 0), "cash register loaded");
        m_pMain.On(() => pPage.OpenDocument(int.Parse(m_sCashier), 1, true, false));
        m_pMain.On(() =>
        {
            // The cipher is typed into the last row's sCipher cell; On returns whatever EndEdit
            // returns.
            DataGridViewRow pRow = pPage.m_pDataGrid.Rows[pPage.m_pDataGrid.Rows.Count - 1];
            pPage.m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
            pPage.m_pDataGrid.BeginEdit(true);
            pPage.m_pDataGrid.EditingControl.Text = "EFT1";
            return pPage.m_pDataGrid.EndEdit();
        });
        return pPage;
    }

    // Terminal 1 on the pty, bound to the EFT payment method.
    void Terminal(string sPort)
    {
        m_pMain.On(() =>
        {
            // Every serial setting matches the pty: 9600 baud, 8 data bits, parity 0, handshake 0,
            // 1 stop bit. iPayment binds this terminal to the card payment method.
            XmlElement pEft = CPageEfts.GetEft(0, true);
            pEft.SetAttribute("bEnabled", "true");
            pEft.SetAttribute("iType", "1");
            pEft.SetAttribute("sPortName", sPort);
            pEft.SetAttribute("iBaudRate", "9600");
            pEft.SetAttribute("iDataBits", "8");
            pEft.SetAttribute("iParity", "0");
            pEft.SetAttribute("iHandshake", "0");
            pEft.SetAttribute("iStopBits", "1");
            pEft.SetAttribute("iPayment", m_sEftPayment);
            return true;
        });
    }

    // The cashier pays the whole total with the fast payment "Kartica".
    void PayByCard(CPageCashier pPage)
    {
        // The fast-payment buttons are built first, so the card payment's button exists and can be
        // looked up by its id.
        m_pMain.On(() => { pPage.InitializeMenuFastPayments(); return true; });
        ToolStripItem pItem = (ToolStripItem)pPage.m_pFastPaymentsButtons[int.Parse(m_sEftPayment)];
        // Posted because paying opens the payment and EFT windows, and the test thread must stay
        // free to play the terminal.
        m_pMain.Window.BeginInvoke((Action)(() => pItem.PerformClick()));
    }

    static void WithPty(string sName, Action<string, FileStream, FileStream> pTest)
    {
        // Each test gets its own folder, so the links A and B of two runs never clash.
        string sDir = StandIns.TempFolder("EftTests_" + sName);
        string sA = Path.Combine(sDir, "A"), sB = Path.Combine(sDir, "B");
        // Joins two raw ptys without echo, linked as A and B; whatever the program writes to A can
        // be read from B, and the reverse.
        ProcessStartInfo pInfo = new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + sA + " pty,raw,echo=0,link=" + sB);
        pInfo.UseShellExecute = false;
        Process pSocat = Process.Start(pInfo);
        try
        {
            // The links appear only once the pty pair process has set them up.
            MainSession.WaitFor(() => File.Exists(sA) && File.Exists(sB), "pty pair");
            ProcessStartInfo pReadLink = new ProcessStartInfo("readlink", sA);
            pReadLink.UseShellExecute = false;
            pReadLink.RedirectStandardOutput = true;
            // readlink resolves link A to the pty device itself, and that device path is what the
            // program is told to open.
            string sPort = Process.Start(pReadLink).StandardOutput.ReadToEnd().Trim();
            // Side B is opened twice, once for reading and once for writing; FileShare.ReadWrite
            // lets the second open succeed.
            using (FileStream pIn = new FileStream(sB, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (FileStream pOut = new FileStream(sB, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                pTest(sPort, pIn, pOut);
        }
        finally
        {
            // The pty pair is always killed and awaited before its folder is deleted, even after a
            // failed assertion.
            pSocat.Kill();
            pSocat.WaitForExit();
            StandIns.Delete(sDir);
        }
    }

    static byte Read(FileStream pIn)
    {
        byte[] aByte = new byte[1];
        Task<int> pRead = pIn.ReadAsync(aByte, 0, 1);
        // Waits at most 15 seconds, so a program that never sends fails the test instead of
        // hanging it.
        Assert.True(pRead.Wait(15000), "byte from the program");
        return aByte[0];
    }

    // A frame's LRC: the XOR of its body's characters, ETX included.
    static byte Lrc(string sBody)
    {
        // For example, the body "A" followed by ETX gives 0x41 XOR 0x03 = 0x42.
        byte iXor = 0;
        foreach (char c in sBody)
            iXor ^= (byte)c;
        return iXor;
    }

    // The program's request <STX><STX>body<ETX><LRC>, acknowledged; its fields split at FS.
    static string[] Request(FileStream pIn, FileStream pOut)
    {
        StringBuilder sFrame = new StringBuilder();
        // Reads byte by byte until the frame ends with ETX; the byte after ETX is the LRC.
        while (sFrame.Length == 0 || sFrame[sFrame.Length - 1] != '\x03')
            sFrame.Append((char)Read(pIn));
        byte iLrc = Read(pIn);
        // TrimStart drops every leading STX, so the LRC is checked over the body and ETX only.
        string sBody = sFrame.ToString().TrimStart('\x02');
        Assert.Equal(Lrc(sBody), iLrc);
        // The ACK is sent only after the LRC has matched.
        pOut.WriteByte(0x06);
        pOut.Flush();
        return sBody.Split('\x1C');
    }

    // A result frame (10) with the flag (02 accepted, 04 refused), the transaction number and the
    // terminal's message; the program acknowledges it, or answers NAK when its LRC is off by bLrcOff.
    static void Result(FileStream pIn, FileStream pOut, string sFlag, string sNumber, string sAmount, string sMessage, bool bLrcOff = false)
    {
        // The body ends with ETX, so Lrc covers it; the STX added below stays outside the LRC.
        // sFlag and sNumber are written at fixed places in the first field, and sAmount is the
        // second field.
        string sBody = "10" + "00" + "00" + "0001" + "01" + sFlag + sNumber + "0003" + "141226" + "101500" +
            "\u001C" + sAmount + "\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C777074\u001C00008611\u001C005000000086035\u001CVISA\u001C NAKUP\u001C\u001C" +
            "TRGOVINA\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001C" + sMessage + "\u001C\u001C" + "\x03";
        byte iXor = Lrc(sBody);
        // With bLrcOff the lowest bit of the LRC is flipped, so the frame is wrong by exactly one
        // bit and the program must refuse it.
        byte[] aFrame = Encoding.ASCII.GetBytes("\x02" + sBody + (char)(bLrcOff ? iXor ^ 1 : iXor));
        pOut.Write(aFrame, 0, aFrame.Length);
        pOut.Flush();
        // The program's answer is 0x15 (NAK) for a bad LRC and 0x06 (ACK) otherwise.
        Assert.Equal(bLrcOff ? 0x15 : 0x06, Read(pIn));
    }

    string MessageBox()
    {
        Form pBox = null;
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

    int Documents()
    {
        // Counts the stored sales of this test's cashier; tests compare the count before and after
        // a payment.
        return m_pMain.Send("<GetDocuments iType=\"1\" iCashier=\"" + m_sCashier + "\"/>").SelectNodes("Document").Count;
    }

    [Fact]
    public void SalePaidOnTheTerminalIsStoredWithTheCardPayment()
    {
        CPageCashier pPage = Page();
        WithPty("Sale", (sPort, pIn, pOut) =>
        {
            Terminal(sPort);
            PayByCard(pPage);
            string[] aRequest = Request(pIn, pOut);
            // The request's first field carries "01" for a sale at offset 10; the amount 240 comes
            // from the one line of 2.40.
            Assert.Equal("01", aRequest[0].Substring(10, 2));
            Assert.Equal("240", aRequest[1]);
            Assert.Equal("978", aRequest[4]);
            MainSession.WaitFor(() => MainSession.Shown(CWndEft.m_pInstance), "EFT window");
            // A result with a bad LRC is refused with NAK, so the same result is sent again
            // correctly and this time is acknowledged.
            Result(pIn, pOut, "02", "105037", "240", "AVTORIZACIJA ZAKLJUCENA", true);
            Result(pIn, pOut, "02", "105037", "240", "AVTORIZACIJA ZAKLJUCENA");
            MainSession.WaitFor(() => !MainSession.Shown(CWndEft.m_pInstance), "EFT window closed");
        });
        CWndPrintPreview pPreview = null;
        MainSession.WaitFor(() => MainSession.Shown(pPreview = CWndPrintPreview.m_pInstance), "receipt preview");
        // The receipt preview shown after the payment is closed with Escape through
        // ForceOnKeyDown.
        pPreview.BeginInvoke((Action)(() => pPreview.ForceOnKeyDown(new KeyEventArgs(Keys.Escape))));
        MainSession.WaitFor(() => !MainSession.Shown(pPreview), "receipt preview closed");

        XmlElement pPayment = (XmlElement)m_pMain.Send("<GetDocuments iType=\"1\" iCashier=\"" + m_sCashier + "\"/>").SelectSingleNode("Document/Payment");
        Assert.Equal("Kartica", pPayment.GetAttribute("sTitle"));
        Assert.Equal("1", pPayment.GetAttribute("iType"));
        // TrimEnd('0') makes "2.40" and "2.4000" both compare as "2.4".
        Assert.Equal("2.4", pPayment.GetAttribute("iValue").TrimEnd('0'));
    }

    [Fact]
    public void RefusedCardPaymentIsReportedAndNothingStored()
    {
        CPageCashier pPage = Page();
        // The count is taken before paying, so the refusal can be shown to store nothing.
        int iDocuments = Documents();
        WithPty("Refuse", (sPort, pIn, pOut) =>
        {
            Terminal(sPort);
            PayByCard(pPage);
            Request(pIn, pOut);
            MainSession.WaitFor(() => MainSession.Shown(CWndEft.m_pInstance), "EFT window");
            Result(pIn, pOut, "04", "000000", "240", "ZAVRNJENO");
            CWndEft pEft = CWndEft.m_pInstance;
            MainSession.WaitFor(() => m_pMain.On(() => pEft.m_pMessages.Text.Contains("Transakcija je bila zavrnjena. [ZAVRNJENO]")), "refusal shown");
            // the cashier closes the EFT window with Escape; while the program still ends the
            // exchange with the terminal, Escape only says so and the cashier presses it again
            // (pressed only while the window is still open, on its own thread)
            MainSession.WaitFor(() => !pEft.IsHandleCreated || !MainSession.On(pEft, () =>
            {
                if (!pEft.Visible)
                    return false;
                foreach (CButton pButton in pEft.m_aShortcutsButtons)
                    if (pButton.m_pData is Keys && (Keys)pButton.m_pData == Keys.Escape)
                        pButton.RaiseSubmit();
                return pEft.Visible;
            }), "EFT window closed");
        });
        // The refusal box appears after the EFT window has closed, with the terminal's own message
        // in brackets.
        Assert.Equal("Plačilo z bančnim terminalom ni bilo izvedeno. Transakcija je bila zavrnjena. [ZAVRNJENO]", MessageBox());
        CWndPayment pPayment = CWndPayment.m_pInstance;
        Assert.True(MainSession.Shown(pPayment));
        // The payment window stays open after the refusal; it is cancelled, and the sale must then
        // be unstored with its line still in the table.
        pPayment.BeginInvoke((Action)(() => pPayment.DialogResult = DialogResult.Cancel));
        MainSession.WaitFor(() => !MainSession.Shown(pPayment), "payment window closed");
        Assert.Equal(iDocuments, Documents());
        Assert.False(m_pMain.On(() => pPage.TableIsEmpty()));
    }

    [Fact]
    public void TerminalPageSavesTheTerminalAndItsTestSellsAndVoids()
    {
        CPageEfts pPage = Assert.IsType<CPageEfts>(m_pMain.OpenMenu("Settings", "EFT terminali"));
        WithPty("Test", (sPort, pIn, pOut) =>
        {
            m_pMain.On(() =>
            {
                // The row at index 1 is edited, and GetEft(1, false) below reads that same
                // terminal back.
                pPage.m_pDataGrid.CurrentCell = pPage.m_pDataGrid.Rows[1].Cells["sTitle"];
                pPage.m_pEnabled.m_pValue = true;
                pPage.m_pType.m_pValue = 1;
                // The pty path is added as an item so the port field can take it as its value.
                pPage.m_pPortName.Items.Add(new CComboBoxItem(sPort, sPort));
                pPage.m_pPortName.m_pValue = sPort;
                pPage.m_pBaudRate.m_pValue = 9600;
                pPage.m_pDataBits.m_pValue = 8;
                return true;
            });
            XmlElement pEft = m_pMain.On(() => CPageEfts.GetEft(1, false));
            Assert.Equal(new[] { "true", "1", sPort, "9600", "8" }, new[] { pEft.GetAttribute("bEnabled"), pEft.GetAttribute("iType"), pEft.GetAttribute("sPortName"), pEft.GetAttribute("iBaudRate"), pEft.GetAttribute("iDataBits") });
            // For this terminal type the test button is shown and the address field hidden.
            Assert.True(m_pMain.On(() => pPage.m_pLayout["pTestContainer"].m_bVisible && !pPage.m_pLayout["pAddressContainer"].m_bVisible));

            // Posted because the test waits on the terminal, which this thread plays below.
            m_pMain.Window.BeginInvoke((Action)(() => pPage.m_pTest.RaiseSubmit()));
            string[] aSale = Request(pIn, pOut);
            Assert.Equal("01", aSale[0].Substring(10, 2));
            // The test sale asks for 100, in the same units as the cashier's 240.
            Assert.Equal("100", aSale[1]);
            Result(pIn, pOut, "02", "123456", "100", "AVTORIZACIJA ZAKLJUCENA");
            // the void names the sale's transaction number
            string[] aVoid = Request(pIn, pOut);
            Assert.Equal("03", aVoid[0].Substring(10, 2));
            // Offset 15 of the void request carries the six-digit number that the sale's result
            // returned.
            Assert.Equal("123456", aVoid[0].Substring(15, 6));
            Result(pIn, pOut, "02", "123457", "0", "STORNO ZAKLJUCEN");
            Assert.Equal("Test terminala je uspel.", MessageBox());
            // Disabled again after the test, since the options are shared with the rest of the
            // collection.
            m_pMain.On(() => { pPage.m_pEnabled.m_pValue = false; return true; });
        });
    }
}
