/*
 * Sets up an external cash register on its settings page and tests its connection against a TCP
 * listener on loopback. Configure adds a register through the service and selects its row. It then
 * sets the type, the TCP connection and the address, reads the options file back to check what was
 * saved, and checks that the page shows the address field and not the port-name field. The two
 * tests differ only in whether anything listens on the port: one accepts the connection and
 * expects the success text, the other uses a port that was just freed and expects the failure
 * text.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// External (Quorion) cash registers (Nastavitve → Zunanja blagajna): each register's connection is
// saved in WellaRix.xml, and its test opens the connection the settings name (over TCP a loopback
// listener of the test stands in for the register).
[Collection("Main")]
public class ExportCashiersTests : MainTests
{
    public ExportCashiersTests(MainSession pMain) : base(pMain)
    {
    }

    // Waits for the message box the window's thread shows, closes it and returns its text.
    string CloseMessageBox(string sWhat)
    {
        Form pBox = null;
        // The box is shown on the window's thread after the connection test was started
        // asynchronously, so all open forms are polled until a visible message box appears.
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name.Contains("MessageBox") && pForm.Visible)
                    return pForm;
            return (Form)null;
        })) != null, sWhat);
        // Reading the text and closing the box happen in one UI-thread call, so the text is always
        // read while the box still exists.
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

    // A register on the service, chosen on the page, set to a TCP connection to sAddress.
    CPageExportCashiersSettings Configure(string sTitle, string sAddress)
    {
        // The iCashier returned by the service is the key that links the grid row with the Cashier
        // entry in the options file.
        string sCashier = m_pMain.Send("<AddCashier sTitle=\"" + sTitle + "\"/>")["Cashier"].GetAttribute("iCashier");
        CPageExportCashiersSettings pPage = Assert.IsType<CPageExportCashiersSettings>(m_pMain.OpenMenu("Settings", "Zunanja blagajna"));
        m_pMain.On(() =>
        {
            // The grid is reloaded first, so the register just added on the service is among the
            // rows searched.
            pPage.InitializePage();
            foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                if (pRow.Cells["iCashier"].Value.ToString() == sCashier)
                    pPage.m_pDataGrid.CurrentCell = pRow.Cells["sTitle"];
            pPage.m_pEnabled.Checked = true;
            pPage.m_pType.m_pValue = (int)CExportCashiers.Type.Quorion;
            pPage.m_pConnectionType.m_pValue = (int)CExportCashiers.ConnectionType.Tcp;
            pPage.m_pAddress.m_pValue = sAddress;
            return true;
        });
        // The options file is read right after the fields change, so these checks pass only if the
        // page has already saved the settings by then.
        XmlDocument pOptions = new XmlDocument();
        pOptions.Load(Path.Combine(StandIns.Bin, "WellaRix.xml"));
        XmlElement pSettings = pOptions.SelectSingleNode("/Options/ExportCashiers/Cashier[@iCashier='" + sCashier + "']") as XmlElement;
        Assert.Equal(sAddress, pSettings.GetAttribute("sAddress"));
        // The connection type is stored as a number, and the test expects "2" for Tcp.
        Assert.Equal("2", pSettings.GetAttribute("iConnectionType"));
        Assert.True(m_pMain.On(() => pPage.m_pLayout["pAddressContainer"].m_bVisible && !pPage.m_pLayout["pPortNameContainer"].m_bVisible));
        return pPage;
    }

    [Fact]
    public void ConnectionSavedAndTestReachesRegister()
    {
        // Port 0 lets the system choose a free port; the real port is read back from
        // LocalEndpoint.
        TcpListener pListener = new TcpListener(IPAddress.Loopback, 0);
        pListener.Start();
        try
        {
            CPageExportCashiersSettings pPage = Configure("Quorion 1", "127.0.0.1:" + ((IPEndPoint)pListener.LocalEndpoint).Port);
            // Accepting starts before the button is pressed, so a connection is waited for from
            // the moment the test begins.
            System.Threading.Tasks.Task<TcpClient> pAccept = pListener.AcceptTcpClientAsync();
            // BeginInvoke is used and not a synchronous call, because the modal message box the
            // test ends with would block the call until it closed.
            pPage.BeginInvoke((Action)(() => pPage.m_pTest.RaiseSubmit()));
            Assert.True(pAccept.Wait(10000), "register connected");
            pAccept.Result.Close();
            Assert.Equal("Povezava z blagajno deluje.", CloseMessageBox("test ok"));
        }
        finally
        {
            pListener.Stop();
        }
    }

    [Fact]
    public void UnreachableRegisterIsReported()
    {
        TcpListener pListener = new TcpListener(IPAddress.Loopback, 0);
        pListener.Start();
        int iPort = ((IPEndPoint)pListener.LocalEndpoint).Port;
        // Once stopped, the listener leaves a port on which nothing listens, so the connection
        // attempt is refused.
        pListener.Stop();
        CPageExportCashiersSettings pPage = Configure("Quorion 2", "127.0.0.1:" + iPort);
        pPage.BeginInvoke((Action)(() => pPage.m_pTest.RaiseSubmit()));
        // The fixed sentence and a newline come first, followed by the error detail, so only the
        // start is compared.
        Assert.StartsWith("Povezava z blagajno ni uspela.\n", CloseMessageBox("test refused"));
    }
}
