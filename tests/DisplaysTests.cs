using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Customer displays (Nastavitve → Prikazovalniki): a display configured on the page (saved in
// WellaRix.xml, Options/Displays) shows what the cash register sends while an item is entered.
// A serial display's stand-in is a socat pty pair (the test host runs with stubs/serial/libioctlpty.so
// preloaded, see Tests.csproj); a USB display goes through TSDisplay.exe, whose port "USB" is a pty
// linked under that name beside it.
[Collection("Main")]
public class DisplaysTests : MainTests
{
    public DisplaysTests(MainSession pMain) : base(pMain)
    {
    }

    static string m_sCashier;

    string Add(string sCommand, string sRow)
    {
        return m_pMain.Send(sCommand)[sRow].GetAttribute("i" + sRow);
    }

    // A cashier in an office of a euro region, with cash as its default payment and an item; this
    // workstation books on it. The cash register opens with a new receipt.
    CPageCashier Cashier()
    {
        if (m_sCashier == null)
        {
            string sRegion = Add("<AddRegion sTitle=\"Regija prikazovalnika\" sCurrency=\"EUR\"/>", "Region");
            string sCompany = Add("<AddCompany sTitle=\"Prikaz d.o.o.\"/>", "Company");
            string sOffice = Add("<AddOffice sTitle=\"Prikaz 1\" iCompany=\"" + sCompany + "\" iRegion=\"" + sRegion + "\"/>", "Office");
            string sStorage = Add("<AddStorage sTitle=\"Skladišče prikaza\" iOffice=\"" + sOffice + "\"/>", "Storage");
            m_sCashier = Add("<AddCashier sTitle=\"Blagajna prikaz\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\"><Storage iStorage=\"" + sStorage + "\"/></AddCashier>", "Cashier");
            Add("<AddPayment sTitle=\"Gotovina\" iType=\"0\" iRegion=\"" + sRegion + "\" bDefault=\"true\" bCashierVisible=\"true\"/>", "Payment");
            Add("<AddItem sCipher=\"PD1\" sTitle=\"Voda\" sUnit=\"kos\" iValue=\"1.20\" iOutputTaxPercent=\"22\"/>", "Item");
        }
        XmlElement pComputer = m_pMain.Send("<GetComputers iComputer=\"" + CManager.Computer + "\"/>")["Computer"];
        XmlDocument pDocument = new XmlDocument();
        XmlElement pUpdate = pDocument.CreateElement("UpdateComputer");
        foreach (XmlAttribute pAttribute in pComputer.Attributes)
            pUpdate.SetAttribute(pAttribute.Name, pAttribute.Value);
        pUpdate.AppendChild(pDocument.CreateElement("BookingCashier")).Attributes.Append(pDocument.CreateAttribute("iCashier")).Value = m_sCashier;
        m_pMain.Send(pUpdate.OuterXml);
        CPageCashier pPage = Assert.IsType<CPageCashier>(m_pMain.OpenMenu("Cashier", "Blagajna"));
        MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pXmlCashier != null && pPage.m_pDataGrid.Rows.Count > 0), "cash register loaded");
        m_pMain.On(() => pPage.OpenDocument(int.Parse(m_sCashier), 1, true, false));
        return pPage;
    }

    // Types the item's cipher into the basket's last row as the cashier does.
    void Sell(CPageCashier pPage)
    {
        m_pMain.On(() =>
        {
            pPage.m_pDataGrid.CurrentCell = pPage.m_pDataGrid.Rows[pPage.m_pDataGrid.Rows.Count - 1].Cells["sCipher"];
            pPage.m_pDataGrid.BeginEdit(true);
            pPage.m_pDataGrid.EditingControl.Text = "PD1";
            return pPage.m_pDataGrid.EndEdit();
        });
    }

    // The displays page with the row of sPort current; a port the system does not list (a pty, a
    // missing device) is added to the grid as the port list would show it.
    CPageDisplays Page(string sPort)
    {
        CPageDisplays pPage = Assert.IsType<CPageDisplays>(m_pMain.OpenMenu("Settings", "Prikazovalniki"));
        m_pMain.On(() =>
        {
            int iRow = -1;
            foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                if (pRow.Cells["sPortName"].Value as string == sPort)
                    iRow = pRow.Index;
            if (iRow < 0)
                iRow = pPage.m_pDataGrid.Rows.Add(sPort);
            pPage.m_pDataGrid.CurrentCell = pPage.m_pDataGrid["sPortName", iRow];
            return true;
        });
        return pPage;
    }

    // 20 characters on 2 lines, as the user chooses them on the page (each choice is saved at once).
    void Size(CPageDisplays pPage)
    {
        m_pMain.On(() => { pPage.m_pWidth.m_pValue = 20; pPage.m_pHeight.m_pValue = 2; return true; });
    }

    void Enable(CPageDisplays pPage, bool bEnabled)
    {
        m_pMain.On(() => { pPage.m_pEnabled.Checked = bEnabled; return true; });
    }

    // The next frames the display receives: clear (0x0C) and 2 lines of 20 characters each.
    static string Read(FileStream pDevice, int iFrames)
    {
        byte[] aBuffer = new byte[41 * iFrames];
        int iRead = 0;
        while (iRead < aBuffer.Length)
        {
            Task<int> pRead = pDevice.ReadAsync(aBuffer, iRead, aBuffer.Length - iRead);
            Assert.True(pRead.Wait(20000), "display received " + Encoding.ASCII.GetString(aBuffer, 0, iRead));
            iRead += pRead.Result;
        }
        return Encoding.ASCII.GetString(aBuffer);
    }

    // The pty device a socat link points at, as the port list would name it.
    static string Device(string sLink)
    {
        ProcessStartInfo pReadLink = new ProcessStartInfo("readlink", sLink);
        pReadLink.UseShellExecute = false;
        pReadLink.RedirectStandardOutput = true;
        return Process.Start(pReadLink).StandardOutput.ReadToEnd().Trim();
    }

    static Process Socat(string sA, string sB)
    {
        ProcessStartInfo pInfo = new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + sA + " pty,raw,echo=0,link=" + sB);
        pInfo.UseShellExecute = false;
        Process pSocat = Process.Start(pInfo);
        MainSession.WaitFor(() => File.Exists(sA) && File.Exists(sB), "pty pair");
        return pSocat;
    }

    [Fact]
    public void PartnerDisplayOnSerialPortShowsItemAndTotal()
    {
        string sDir = StandIns.TempFolder("displays");
        string sA = Path.Combine(sDir, "A"), sB = Path.Combine(sDir, "B");
        Process pSocat = Socat(sA, sB);
        try
        {
            string sPort = Device(sA);
            using (FileStream pDevice = new FileStream(sB, FileMode.Open, FileAccess.Read))
            {
                CPageDisplays pPage = Page(sPort);
                Size(pPage);
                Enable(pPage, true);
                XmlElement pNode = m_pMain.On(() => (XmlElement)COptions.m_pOptions.SelectSingleNode("Options/Displays/Display[@sPortName='" + sPort + "']"));
                Assert.Equal("true", pNode.GetAttribute("bEnabled"));
                Assert.Equal("20", pNode.GetAttribute("iWidth"));

                Sell(Cashier());
                string sShown = Read(pDevice, 2);
                Assert.Equal("\f" + "Voda".PadRight(13) + " <1,20>" + new string(' ', 20), sShown.Substring(0, 41));
                Assert.Equal("\f" + new string(' ', 20) + "Skupaj: 1,20 EUR".PadLeft(20), sShown.Substring(41));

                Enable(Page(sPort), false);
                Assert.Equal(0, m_pMain.On(() => CManager.Instance.m_aDisplays.Count));
            }
        }
        finally
        {
            pSocat.Kill();
            pSocat.WaitForExit();
            StandIns.Delete(sDir);
        }
    }

    // "Izvedi test" on the page shows the test text on the display switched on at the port.
    [Fact]
    public void TestButtonShowsTestTextOnDisplay()
    {
        string sDir = StandIns.TempFolder("displays");
        string sA = Path.Combine(sDir, "A"), sB = Path.Combine(sDir, "B");
        Process pSocat = Socat(sA, sB);
        try
        {
            using (FileStream pDevice = new FileStream(sB, FileMode.Open, FileAccess.Read))
            {
                string sPort = Device(sA);
                CPageDisplays pPage = Page(sPort);
                Size(pPage);
                Enable(pPage, true);
                pPage.BeginInvoke((Action)(() => pPage.m_pTest.RaiseSubmit()));
                Assert.Equal("\f" + "Test prikazovalnika".PadRight(20) + sPort.PadRight(20), Read(pDevice, 1));
                Enable(pPage, false);
            }
        }
        finally
        {
            pSocat.Kill();
            pSocat.WaitForExit();
            StandIns.Delete(sDir);
        }
    }

    [Fact]
    public void UsbDisplayThroughTSDisplayShowsTotal()
    {
        string sDir = StandIns.TempFolder("displays");
        string sUsb = Path.Combine(StandIns.Bin, "USB"), sB = Path.Combine(sDir, "B");
        Process pSocat = Socat(sUsb, sB);
        try
        {
            using (FileStream pDevice = new FileStream(sB, FileMode.Open, FileAccess.Read))
            {
                CPageDisplays pPage = Page("USB");
                m_pMain.On(() => { pPage.m_pType.m_pValue = 2; pPage.m_pTSDisplay.Checked = true; return true; });
                Size(pPage);
                Enable(pPage, true);
                Process pTSDisplay = m_pMain.On(() => (Process)typeof(CDisplay).GetField("m_pProcess", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CManager.Instance.m_aDisplays[0]));
                Assert.Contains("--portname=USB --type=PartnerCD7220", pTSDisplay.StartInfo.Arguments);

                Sell(Cashier());
                // the item and then the total go into TSDisplay.send; the total is the last content
                string sShown = "";
                while (!sShown.Contains("Skupaj"))
                    sShown = Read(pDevice, 1);
                Assert.Equal("\f" + new string(' ', 20) + "Skupaj: 1,20 EUR".PadLeft(20), sShown);

                Enable(Page("USB"), false);
                Assert.True(pTSDisplay.HasExited);
                Assert.Equal(0, pTSDisplay.ExitCode);
            }
        }
        finally
        {
            pSocat.Kill();
            pSocat.WaitForExit();
            File.Delete(sUsb);
            StandIns.Delete(sDir);
        }
    }

    [Fact]
    public void PortThatCannotBeOpenedIsReportedAndLeftOut()
    {
        string sPort = Path.Combine(Path.GetTempPath(), "DisplaysTests_NoPort_" + Guid.NewGuid().ToString("N"));
        CPageDisplays pPage = Page(sPort);
        pPage.BeginInvoke((Action)(() => pPage.m_pEnabled.Checked = true));
        Form pBox = null;
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form p in Application.OpenForms)
                if (p.GetType().Name == "MessageBoxForm" && p.Visible)
                    return p;
            return (Form)null;
        })) != null, "message box");
        string sText = m_pMain.On(() =>
        {
            string s = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pBox) as string;
            pBox.DialogResult = DialogResult.OK;
            return s;
        });
        Assert.StartsWith("Napaka pri priklopu prikazovalnika. [CDisplay::Initialize: Unable to open display on " + sPort, sText);
        MainSession.WaitFor(() => m_pMain.On(() => !pBox.Visible), "message box closed");
        Assert.Equal(0, m_pMain.On(() => CManager.Instance.m_aDisplays.Count));
        Enable(pPage, false);
    }
}
