/*
 * Checks that the access control settings page stores its switches and addresses in the options,
 * and that cancelling a ticket from the cash register reaches the system switched on. A loopback
 * listener plays the access system: it records the request package and answers with no error, so
 * the test compares the exact bytes sent. StornoTicket makes this workstation book on a cash
 * register, created once per run, then enters the barcode through the input window; with an
 * address nobody listens on, an error box is expected.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Access control (Nastavitve → Kontrola pristopa): the Gantner / Metra switches and addresses are
// saved in the options; the cash register's "Storno vstopnice" cancels a ticket barcode in the
// system switched on, here a loopback listener playing the Metra; an unreachable system is reported.
[Collection("Main")]
public class AccessControlTests : MainTests
{
    public AccessControlTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Static, so the region, company, office, storage, cashier and payment are created only for
    /// the first test that needs them and reused after.
    /// </summary>
    static string m_sCashier;

    string Add(string sCommand, string sRow)
    {
        return m_pMain.Send(sCommand)[sRow].GetAttribute("i" + sRow);
    }

    // The settings page with the Gantner and Metra switched on or off at the given addresses.
    void Settings(bool bGantner, string sGantner, bool bMetra, string sMetra)
    {
        CPageAccessControl pPage = Assert.IsType<CPageAccessControl>(m_pMain.OpenMenu("Settings", "Kontrola pristopa"));
        // The log switch is always on; the first switch and address are the first system's, the
        // second pair the second's.
        m_pMain.On(() =>
        {
            pPage.m_pGantner.Checked = bGantner;
            pPage.m_pGantnerAddress.m_pValue = sGantner;
            pPage.m_pMetra.Checked = bMetra;
            pPage.m_pMetraAddress.m_pValue = sMetra;
            pPage.m_pMetraLog.Checked = true;
            return true;
        });
    }

    // A cashier this workstation books on, and "Storno vstopnice" of its context menu with sBarcode typed in.
    void StornoTicket(string sBarcode)
    {
        if (m_sCashier == null)
        {
            string sRegion = Add("<AddRegion sTitle=\"Regija kopališča\" sCurrency=\"EUR\"/>", "Region");
            string sCompany = Add("<AddCompany sTitle=\"Kopališče d.o.o.\" sCountry=\"SI\"/>", "Company");
            string sOffice = Add("<AddOffice sTitle=\"Kopališče\" iCompany=\"" + sCompany + "\" iRegion=\"" + sRegion + "\"/>", "Office");
            string sStorage = Add("<AddStorage sTitle=\"Skladišče kopališča\" iOffice=\"" + sOffice + "\"/>", "Storage");
            m_sCashier = Add("<AddCashier sTitle=\"Blagajna kopališča\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\"><Storage iStorage=\"" + sStorage + "\"/></AddCashier>", "Cashier");
            Add("<AddPayment sTitle=\"Gotovina kopališče\" iType=\"0\" iRegion=\"" + sRegion + "\" bDefault=\"true\"/>", "Payment");
        }
        // The computer's current attributes are copied into the update so that only the booking
        // cashier is added, and the rest of the record is sent back as read.
        XmlElement pComputer = m_pMain.Send("<GetComputers iComputer=\"" + CManager.Computer + "\"/>")["Computer"];
        XmlDocument pDocument = new XmlDocument();
        XmlElement pUpdate = pDocument.CreateElement("UpdateComputer");
        foreach (XmlAttribute pAttribute in pComputer.Attributes)
            pUpdate.SetAttribute(pAttribute.Name, pAttribute.Value);
        pUpdate.AppendChild(pDocument.CreateElement("BookingCashier")).Attributes.Append(pDocument.CreateAttribute("iCashier")).Value = m_sCashier;
        m_pMain.Send(pUpdate.OuterXml);

        CPageCashier pPage = Assert.IsType<CPageCashier>(m_pMain.OpenMenu("Cashier", "Blagajna"));
        // The context menu is only used once the cash register has loaded its data.
        MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pXmlCashier != null), "cash register loaded");
        pPage.BeginInvoke((Action)(() => pPage.m_pMenu.Items["StornoTicket"].PerformClick()));
        MainSession.WaitFor(() => MainSession.Shown(CWndInput.m_pInstance), "input window");
        CWndInput pInput = CWndInput.m_pInstance;
        // Submitting the input window starts the cancel with this barcode.
        MainSession.On(pInput, () => { pInput.m_pInput.m_pValue = sBarcode; pInput.Submit(); return true; });
    }

    // The text of the message box the window shows, which is then closed.
    string MessageBox()
    {
        Form pBox = null;
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name == "MessageBoxForm" && pForm.Visible)
                    return pForm;
            return null;
        })) != null, "message box");
        return m_pMain.On(() =>
        {
            string sText = pBox.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pBox) as string;
            // Close is used here; the text is read before the form goes away.
            pBox.Close();
            return sText;
        });
    }

    [Fact]
    public void StornoTicketReachesMetra()
    {
        // Port 0 lets the system choose a free port, read back from the listener to build the
        // address.
        TcpListener pListener = new TcpListener(IPAddress.Loopback, 0);
        pListener.Start();
        int iPort = ((IPEndPoint)pListener.LocalEndpoint).Port;
        // The Metra's side: reads the request package and answers that it is done.
        Task<string> pMetra = Task.Run(() =>
        {
            // Accepts one connection and reads byte by byte, as single characters, until the text
            // ends with the closing package tag; the reply reports error code 0.
            using (TcpClient pClient = pListener.AcceptTcpClient())
            {
                NetworkStream pStream = pClient.GetStream();
                StringBuilder pRequest = new StringBuilder();
                while (!pRequest.ToString().EndsWith("</package>"))
                    pRequest.Append((char)pStream.ReadByte());
                byte[] aReply = Encoding.ASCII.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><package><header><name>TicketsErase</name><version>1.0</version></header><result><errorcode>0</errorcode><errormessage></errormessage></result><userdata>xyz</userdata></package>");
                pStream.Write(aReply, 0, aReply.Length);
                return pRequest.ToString();
            }
        });
        try
        {
            Settings(false, "", true, "127.0.0.1:" + iPort);
            XmlElement pOptions = COptions.m_pOptions["Options"]["AccessControl"]["Metra"];
            // The assertion expects the page to have written the enabled flag, address and log
            // flag into the options by the time its controls are set.
            Assert.Equal(new[] { "true", "127.0.0.1:" + iPort, "true" }, new[] { pOptions.GetAttribute("bEnabled"), pOptions.GetAttribute("sAddress"), pOptions.GetAttribute("bLog") });

            StornoTicket("4711");
            Assert.True(pMetra.Wait(30000), "request at the Metra");
            // The card is a fixed prefix followed by the barcode padded with zeros to 28
            // characters, here 24 zeros then 4711.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><package><header><name>TicketsErase</name><version>1.0</version></header><parameters><card>00090011" + "4711".PadLeft(28, '0') + "</card></parameters><userdata>xyz</userdata></package>", pMetra.Result);
        }
        finally
        {
            // Stopping the listener also ends an accept that never received a connection.
            pListener.Stop();
        }
    }

    [Fact]
    public void StornoTicketUnreachableGantnerIsReported()
    {
        // The port is free, so no one answers at that address and the cancel must report its
        // failure.
        Settings(true, "127.0.0.1:" + StandIns.FreePort(), false, "");
        StornoTicket("4712");
        Assert.Contains("Storno vstopnice ni uspel.", MessageBox());
    }
}
