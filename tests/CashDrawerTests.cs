using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The cash drawer page (Nastavitve → Predalnik): the chosen way is saved in WellaRix.xml, and its
// test opens the drawer through a receipt printer on a serial port (a socat pty pair stands in for
// the port; the test host runs with stubs/serial/libioctlpty.so preloaded, see Tests.csproj).
[Collection("Main")]
public class CashDrawerTests : MainTests
{
    public CashDrawerTests(MainSession pMain) : base(pMain)
    {
    }

    // Waits for the message box the window's thread shows, closes it and returns its text.
    string CloseMessageBox(string sWhat)
    {
        Form pBox = null;
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name.Contains("MessageBox") && pForm.Visible)
                    return pForm;
            return (Form)null;
        })) != null, sWhat);
        string sText = m_pMain.On(() =>
        {
            System.Reflection.FieldInfo pField = pBox.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            string sMessage = pField == null ? pBox.Text : pField.GetValue(pBox) as string;
            pBox.Close();
            return sMessage;
        });
        MainSession.WaitFor(() => m_pMain.On(() => !pBox.Visible), sWhat + " closed");
        return sText;
    }

    [Fact]
    public void DrawerOpensThroughReceiptPrinterOnSerialPort()
    {
        string sDir = StandIns.TempFolder("drawer");
        string sA = Path.Combine(sDir, "A"), sB = Path.Combine(sDir, "B");
        ProcessStartInfo pInfo = new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + sA + " pty,raw,echo=0,link=" + sB);
        pInfo.UseShellExecute = false;
        Process pSocat = Process.Start(pInfo);
        try
        {
            MainSession.WaitFor(() => File.Exists(sA) && File.Exists(sB), "pty pair");
            // the receipt printer is named by its port; its printer file gives the drawer's bytes
            ProcessStartInfo pReadLink = new ProcessStartInfo("readlink", sA);
            pReadLink.UseShellExecute = false;
            pReadLink.RedirectStandardOutput = true;
            string sPort = Process.Start(pReadLink).StandardOutput.ReadToEnd().Trim();
            byte[] aKick = { 0x1B, 0x70, 0x00, 0x19, 0xFA };
            m_pMain.On(() =>
            {
                XmlElement pPrinters = COptions.m_pOptions["Options"]["Printers"];
                XmlElement pPrinter = COptions.m_pOptions.CreateElement("Printer");
                pPrinter.SetAttribute("sTitle", sPort);
                pPrinter.SetAttribute("sType", "Raw");
                pPrinter.SetAttribute("bEnabled", "true");
                XmlElement pTranslation = COptions.m_pOptions.CreateElement("Translation");
                pTranslation.SetAttribute("sFrom", "<cashdrawer>");
                pTranslation.SetAttribute("aTo", Convert.ToBase64String(aKick));
                pPrinter.AppendChild(pTranslation);
                pPrinters.AppendChild(pPrinter);
                CHtmlPrinters.Instance.InitializePrinters();
                return true;
            });

            CPageCashDrawer pPage = Assert.IsType<CPageCashDrawer>(m_pMain.OpenMenu("Settings", "Predalnik"));
            m_pMain.On(() =>
            {
                pPage.m_pSpecificPrinter.Checked = true;
                pPage.m_pSpecificPrinterName.m_pValue = sPort;
                return true;
            });
            XmlDocument pOptions = new XmlDocument();
            pOptions.Load(Path.Combine(StandIns.Bin, "WellaRix.xml"));
            XmlElement pCashDrawer = pOptions.SelectSingleNode("/Options/CashDrawer") as XmlElement;
            Assert.Equal(((int)COptions.CashDrawerType.Specific).ToString(), pCashDrawer.GetAttribute("iType"));
            Assert.Equal(sPort, pCashDrawer.GetAttribute("sSpecificPrinterName"));

            // the test button opens the drawer: its bytes arrive at the other end of the pty
            Action pTest = () =>
            {
                using (FileStream pDevice = new FileStream(sB, FileMode.Open, FileAccess.Read))
                {
                    pPage.BeginInvoke((Action)(() => pPage.m_pTest.RaiseSubmit()));
                    byte[] aBuffer = new byte[aKick.Length];
                    int iRead = 0;
                    while (iRead < aBuffer.Length)
                    {
                        System.Threading.Tasks.Task<int> pRead = pDevice.ReadAsync(aBuffer, iRead, aBuffer.Length - iRead);
                        Assert.True(pRead.Wait(10000), "drawer bytes");
                        iRead += pRead.Result;
                    }
                    Assert.Equal(aKick, aBuffer);
                }
            };
            pTest();

            // "Trenutni tiskalnik v blagajni": the receipt printer chosen at the cash register
            m_pMain.On(() =>
            {
                CPageCashier pCashier = m_pMain.Window.m_pPageCashier;
                pCashier.InitializePrinters();
                pCashier.m_pPrinter.m_pValue = CHtmlPrinters.Instance.m_pPrinters[sPort];
                pPage.m_pCashierPrinter.Checked = true;
                return true;
            });
            pTest();
            m_pMain.On(() => { pPage.m_pSpecificPrinter.Checked = true; return true; });

            // the port is gone: the drawer can't be opened and the reason is shown
            pSocat.Kill();
            pSocat.WaitForExit();
            pPage.BeginInvoke((Action)(() => pPage.m_pTest.RaiseSubmit()));
            Assert.StartsWith("Predalnika ni mogoče odpreti.\n\nTiskalnika ni mogoče odpreti (" + sPort + "): ", CloseMessageBox("port refused"));

            // no printer chosen
            m_pMain.On(() => { pPage.m_pSpecificPrinterName.m_pValue = null; return true; });
            pPage.BeginInvoke((Action)(() => pPage.m_pTest.RaiseSubmit()));
            Assert.Equal("Predalnika ni mogoče odpreti.\n\nTiskalnik, ki krmili predalnik, ni nastavljen.", CloseMessageBox("no printer"));
        }
        finally
        {
            m_pMain.On(() => m_pMain.Window.m_pPageCashier.m_pPrinter.m_pValue = null);
            if (!pSocat.HasExited)
                pSocat.Kill();
            StandIns.Delete(sDir);
        }
    }
}
