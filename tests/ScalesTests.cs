using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Scales (Nastavitve → Tehtnice): the scale of a port is set up and stored in the options, its
// "Izvedi test" reads a weight; at the cash register F3 ("tehtnica") reads the weight from the scale
// into the current row's amount. The scale is a socat pty pair (the test plays a Mettler Toledo
// MT-SICS scale at the other end); a scale answering an error is reported and the amount stays.
[Collection("Main")]
public class ScalesTests : MainTests
{
    public ScalesTests(MainSession pMain) : base(pMain)
    {
    }

    static string m_sCashier;

    string Add(string sCommand, string sRow)
    {
        return m_pMain.Send(sCommand)[sRow].GetAttribute("i" + sRow);
    }

    // A socat pty pair under /tmp; pTest gets the program's end (its device path) and the test's
    // ends to read the program's requests and write the scale's answers.
    static void WithScale(string sName, Action<string, FileStream, FileStream> pTest)
    {
        string sDir = StandIns.TempFolder("ScalesTests_" + sName);
        string sA = Path.Combine(sDir, "A"), sB = Path.Combine(sDir, "B");
        ProcessStartInfo pInfo = new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + sA + " pty,raw,echo=0,link=" + sB);
        pInfo.UseShellExecute = false;
        Process pSocat = Process.Start(pInfo);
        try
        {
            MainSession.WaitFor(() => File.Exists(sA) && File.Exists(sB), "pty pair");
            ProcessStartInfo pReadLink = new ProcessStartInfo("readlink", sA);
            pReadLink.UseShellExecute = false;
            pReadLink.RedirectStandardOutput = true;
            string sPort = Process.Start(pReadLink).StandardOutput.ReadToEnd().Trim();
            using (FileStream pIn = new FileStream(sB, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (FileStream pOut = new FileStream(sB, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                pTest(sPort, pIn, pOut);
        }
        finally
        {
            pSocat.Kill();
            pSocat.WaitForExit();
            StandIns.Delete(sDir);
        }
    }

    // The scale's side: waits for the program's MT-SICS request "S" and sends sAnswer.
    static void Answer(FileStream pIn, FileStream pOut, string sAnswer)
    {
        string sRequest = "";
        byte[] aByte = new byte[1];
        while (!sRequest.EndsWith("\n"))
        {
            System.Threading.Tasks.Task<int> pRead = pIn.ReadAsync(aByte, 0, 1);
            Assert.True(pRead.Wait(10000), "request from the program");
            sRequest += (char)aByte[0];
        }
        Assert.Equal("S\r\n", sRequest);
        byte[] aAnswer = Encoding.ASCII.GetBytes(sAnswer + "\r\n");
        pOut.Write(aAnswer, 0, aAnswer.Length);
        pOut.Flush();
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

    // Nastavitve → Tehtnice: the pty (standing in for a port of the machine's list) gets an enabled
    // Mettler Toledo scale at 9600 baud, 8 data bits.
    CPageBalances Settings(string sPort)
    {
        CPageBalances pPage = Assert.IsType<CPageBalances>(m_pMain.OpenMenu("Settings", "Tehtnice"));
        m_pMain.On(() =>
        {
            pPage.m_pDataGrid.Rows.Add(sPort);
            pPage.m_pDataGrid.CurrentCell = pPage.m_pDataGrid["sPortName", pPage.m_pDataGrid.Rows.Count - 1];
            pPage.m_pEnabled.Checked = true;
            pPage.m_pType.m_pValue = (int)BalanceType.MettlerToledo;
            pPage.m_pBaudRate.m_pValue = 9600;
            pPage.m_pDataBits.m_pValue = 8;
            return true;
        });
        return pPage;
    }

    // A cashier with its storage and cash, and an item sold by the kilo; a new receipt with that item.
    CPageCashier Sale()
    {
        if (m_sCashier == null)
        {
            string sRegion = Add("<AddRegion sTitle=\"Regija tehtnice\" sCurrency=\"EUR\"/>", "Region");
            string sCompany = Add("<AddCompany sTitle=\"Sadje d.o.o.\" sCountry=\"SI\"/>", "Company");
            string sOffice = Add("<AddOffice sTitle=\"Tržnica\" iCompany=\"" + sCompany + "\" iRegion=\"" + sRegion + "\"/>", "Office");
            string sStorage = Add("<AddStorage sTitle=\"Skladišče tržnice\" iOffice=\"" + sOffice + "\"/>", "Storage");
            m_sCashier = Add("<AddCashier sTitle=\"Tehtalna blagajna\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\"><Storage iStorage=\"" + sStorage + "\"/></AddCashier>", "Cashier");
            Add("<AddPayment sTitle=\"Gotovina tržnice\" iType=\"0\" iRegion=\"" + sRegion + "\" bDefault=\"true\" bCashierVisible=\"true\"/>", "Payment");
            Add("<AddItem sCipher=\"JAB1\" sTitle=\"Jabolka\" sUnit=\"kg\" iValue=\"2.00\" iOutputTaxPercent=\"9.5\"/>", "Item");
            XmlElement pComputer = m_pMain.Send("<GetComputers iComputer=\"" + CManager.Computer + "\"/>")["Computer"];
            XmlDocument pDocument = new XmlDocument();
            XmlElement pUpdate = pDocument.CreateElement("UpdateComputer");
            foreach (XmlAttribute pAttribute in pComputer.Attributes)
                pUpdate.SetAttribute(pAttribute.Name, pAttribute.Value);
            pUpdate.AppendChild(pDocument.CreateElement("BookingCashier")).Attributes.Append(pDocument.CreateAttribute("iCashier")).Value = m_sCashier;
            m_pMain.Send(pUpdate.OuterXml);
        }
        CPageCashier pPage = Assert.IsType<CPageCashier>(m_pMain.OpenMenu("Cashier", "Blagajna"));
        MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pXmlCashier != null && pPage.m_pDataGrid.Rows.Count > 0), "cash register loaded");
        m_pMain.On(() => pPage.OpenDocument(int.Parse(m_sCashier), 1, true, false));
        m_pMain.On(() =>
        {
            DataGridViewRow pRow = pPage.m_pDataGrid.Rows[pPage.m_pDataGrid.Rows.Count - 1];
            pPage.m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
            pPage.m_pDataGrid.BeginEdit(true);
            pPage.m_pDataGrid.EditingControl.Text = "JAB1";
            return pPage.m_pDataGrid.EndEdit();
        });
        MainSession.WaitFor(() => Amount(pPage) == "1", "item in the basket");
        Assert.Equal("tehtnica", m_pMain.On(() => pPage.m_pAmount.Text));
        // the item's row is the current one when F3 is pressed
        m_pMain.On(() => { pPage.m_pDataGrid.CurrentCell = pPage.m_pDataGrid.Rows[0].Cells["sTitle"]; return true; });
        return pPage;
    }

    string Amount(CPageCashier pPage)
    {
        return m_pMain.On(() => Convert.ToDecimal(pPage.m_pDataGrid.Rows[0].Cells["iAmount"].Value).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
    }

    CWndBalance ScaleWindow()
    {
        MainSession.WaitFor(() => MainSession.Shown(CWndBalance.m_pInstance), "scale window");
        return CWndBalance.m_pInstance;
    }

    // The scale is switched off again, so that other tests see the amount shortcut.
    void Off()
    {
        m_pMain.On(() =>
        {
            XmlNode pBalances = COptions.m_pOptions["Options"]["Balances"];
            if (pBalances != null)
                pBalances.ParentNode.RemoveChild(pBalances);
            CWndManager.Instance.m_pPageCashier.InitializeWeight();
            return true;
        });
    }

    [Fact]
    public void WeightFromTheScaleIsTheAmountOfTheSale()
    {
        try
        {
            WithScale("Sale", (sPort, pIn, pOut) =>
            {
                CPageBalances pPage = Settings(sPort);
                XmlElement pStored = m_pMain.On(() => COptions.m_pOptions.SelectSingleNode("Options/Balances/Balance[@sPortName='" + sPort + "']") as XmlElement);
                Assert.Equal("true", pStored.GetAttribute("bEnabled"));
                Assert.Equal("9600", pStored.GetAttribute("iBaudRate"));
                Assert.Equal("8", pStored.GetAttribute("iDataBits"));

                // Test tehtnice
                m_pMain.Window.BeginInvoke((Action)(() => pPage.m_pTest.RaiseSubmit()));
                ScaleWindow();
                Answer(pIn, pOut, "S S     0.250 kg");
                Assert.Equal("Teža je uspešno prejeta (0,250 KG).", MessageBox());

                CPageCashier pCashier = Sale();
                m_pMain.Key(Keys.F3);
                ScaleWindow();
                Answer(pIn, pOut, "S S   1.234 kg");
                MainSession.WaitFor(() => Amount(pCashier) == "1.234", "weight as the amount");
                Assert.Equal(2.47m, m_pMain.On(() => (decimal)pCashier.m_pTotal.m_pValue));
            });
        }
        finally
        {
            Off();
        }
    }

    [Fact]
    public void ScaleErrorIsReportedAndTheAmountStays()
    {
        try
        {
            WithScale("Error", (sPort, pIn, pOut) =>
            {
                Settings(sPort);
                CPageCashier pCashier = Sale();
                m_pMain.Key(Keys.F3);
                CWndBalance pWnd = ScaleWindow();
                // the scale is overloaded
                Answer(pIn, pOut, "S +");
                MainSession.WaitFor(() => MainSession.On(pWnd, () => pWnd.m_pMessages.Text).Contains("Teža na tehtnici je prevelika."), "error shown");
                MainSession.SubmitShortcut(pWnd, Keys.Escape);
                MainSession.WaitFor(() => !MainSession.Shown(pWnd), "scale window closed");
                Assert.Equal("1", Amount(pCashier));
            });
        }
        finally
        {
            Off();
        }
    }
}
