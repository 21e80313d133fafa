/*
 * Drives the cashier page of the running program through a Moneta payment and checks what the
 * service stores. Page creates the registry rows once, then opens a document and enters item MON1.
 * WithGateway starts the gateway process on a free port and nests WithMoneta. WithMoneta makes and
 * installs a client certificate and writes the Moneta options, and undoes both in finally.
 * PayByMoneta posts a click on the fast-payment button without waiting, because the payment opens
 * modal windows; Token, MessageBox and Refused then poll the windows' state from the test thread.
 * The tests cover a paid sale, a cancel by the cashier, and a gateway that cannot be reached or
 * goes away.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Mobile payment by Moneta: a payment method of type Moneta (5) pays the whole total in the Moneta
// window (CWndMoneta), which asks the gateway for a token and polls its transaction until the buyer
// has paid it. The gateway is the stand-in stubs/Moneta (Options/Moneta sAddress); the terminal's
// client certificate (Options/Moneta sCertificate) is one the test makes with openssl and puts in
// the user's "My" store. The test plays the buyer: it pays the transaction at the stand-in.
[Collection("Main")]
public class MonetaTests : MainTests
{
    public MonetaTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Static, so Page adds the region, company, cashier, payments and item only once, even though
    /// xUnit makes a new instance for each test. m_sMonetaPayment is also the key of the
    /// fast-payment button in PayByMoneta.
    /// </summary>
    static string m_sCashier, m_sMonetaPayment;
    /// <summary>
    /// Set by WithGateway so that a test can stop the gateway in the middle of a payment; it holds
    /// only the most recently started process.
    /// </summary>
    Process m_pGateway;

    /// <summary>
    /// Returns the id of the added row: the reply's child element named sRow and its attribute "i"
    /// + sRow, e.g. "Region" gives iRegion. A reply without that element throws a
    /// NullReferenceException.
    /// </summary>
    string Add(string sCommand, string sRow)
    {
        return m_pMain.Send(sCommand)[sRow].GetAttribute("i" + sRow);
    }

    // A cashier in a euro region with cash and a Moneta payment method and one item in the basket.
    CPageCashier Page()
    {
        // Later calls reuse the ids, so all tests of this class share one cashier and see each
        // other's documents; the tests therefore count documents before paying instead of
        // expecting a fixed number.
        if (m_sCashier == null)
        {
            string sRegion = Add("<AddRegion sTitle=\"Regija Moneta\" sCurrency=\"EUR\"/>", "Region");
            string sCompany = Add("<AddCompany sTitle=\"Mobilno d.o.o.\"/>", "Company");
            string sOffice = Add("<AddOffice sTitle=\"Poslovalnica Moneta\" iCompany=\"" + sCompany + "\" iRegion=\"" + sRegion + "\"/>", "Office");
            string sStorage = Add("<AddStorage sTitle=\"Skladišče Moneta\" iOffice=\"" + sOffice + "\"/>", "Storage");
            m_sCashier = Add("<AddCashier sTitle=\"Blagajna Moneta\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\"><Storage iStorage=\"" + sStorage + "\"/></AddCashier>", "Cashier");
            // Cash is the default payment, so the Moneta payment is used only when its
            // fast-payment button is chosen.
            Add("<AddPayment sTitle=\"Gotovina Moneta\" iType=\"0\" iRegion=\"" + sRegion + "\" bDefault=\"true\" bCashierVisible=\"true\"/>", "Payment");
            m_sMonetaPayment = Add("<AddPayment sTitle=\"Moneta\" iType=\"5\" iRegion=\"" + sRegion + "\" bCashierVisible=\"true\"/>", "Payment");
            Add("<AddItem sCipher=\"MON1\" sTitle=\"Vstopnica\" sUnit=\"kos\" iValue=\"12.50\" iOutputTaxPercent=\"9.5\"/>", "Item");
        }
        CPageCashier pPage = Assert.IsType<CPageCashier>(m_pMain.OpenMenu("Cashier", "Blagajna"));
        // Waits until the cashier XML is loaded and the grid has at least one row, because the
        // next steps use the last row.
        MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pXmlCashier != null && pPage.m_pDataGrid.Rows.Count > 0), "cash register loaded");
        m_pMain.On(() => pPage.OpenDocument(int.Parse(m_sCashier), 1, true, false));
        m_pMain.On(() =>
        {
            // The last row is the entry row; typing cipher MON1 into its sCipher cell and ending
            // the edit puts the 12.50 item in the basket.
            DataGridViewRow pRow = pPage.m_pDataGrid.Rows[pPage.m_pDataGrid.Rows.Count - 1];
            pPage.m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
            pPage.m_pDataGrid.BeginEdit(true);
            pPage.m_pDataGrid.EditingControl.Text = "MON1";
            // EndEdit's result only gives On a value to return; it is not checked.
            return pPage.m_pDataGrid.EndEdit();
        });
        return pPage;
    }

    // The gateway at sAddress, the terminal's PIN 1234 and a test certificate (openssl, in the
    // user's "My" store while pTest runs).
    void WithMoneta(string sAddress, Action pTest)
    {
        // Holds key.pem, cert.pem and terminal.pfx; it is deleted in finally.
        string sFolder = StandIns.TempFolder("wrxmoneta");
        X509Store pStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        X509Certificate2 pCertificate = null;
        try
        {
            // Runs openssl through sh in sFolder. It makes a self-signed RSA 2048 certificate
            // valid for one day and then packs key and certificate into terminal.pfx with the
            // password "moneta", using SHA1/3DES for both encryption and MAC.
            ProcessStartInfo pInfo = new ProcessStartInfo("sh", "-c \"openssl req -x509 -newkey rsa:2048 -nodes -days 1 -subj '/CN=WellaRix Moneta Test' -keyout key.pem -out cert.pem 2>/dev/null" +
                " && openssl pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -inkey key.pem -in cert.pem -passout pass:moneta -out terminal.pfx\"");
            pInfo.UseShellExecute = false;
            pInfo.WorkingDirectory = sFolder;
            Process pOpenssl = Process.Start(pInfo);
            pOpenssl.WaitForExit();
            // A nonzero exit fails the test before the store is changed.
            Assert.Equal(0, pOpenssl.ExitCode);
            // PersistKeySet keeps the private key with the certificate that is added to the store,
            // so the key can be used once the certificate is found there.
            pCertificate = new X509Certificate2(Path.Combine(sFolder, "terminal.pfx"), "moneta", X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
            pStore.Open(OpenFlags.ReadWrite);
            pStore.Add(pCertificate);
            // The subject string is what goes into sCertificate.
            string sSubject = pCertificate.Subject;
            m_pMain.On(() =>
            {
                // Options are changed on the window's thread. The Options/Moneta element must
                // already exist, or the call throws.
                XmlElement pOptions = COptions.m_pOptions["Options"]["Moneta"];
                pOptions.SetAttribute("sAddress", sAddress);
                pOptions.SetAttribute("sCertificate", sSubject);
                pOptions.SetAttribute("sPin", "1234");
                return true;
            });
            pTest();
        }
        finally
        {
            // Removes every attribute of Options/Moneta, not only the three set above.
            m_pMain.On(() => { COptions.m_pOptions["Options"]["Moneta"].RemoveAllAttributes(); return true; });
            // pCertificate is null when openssl or loading the pfx failed; the store is closed in
            // either case.
            if (pCertificate != null)
                pStore.Remove(pCertificate);
            pStore.Close();
            StandIns.Delete(sFolder);
        }
    }

    // The stand-in gateway on a free port.
    void WithGateway(Action<string> pTest)
    {
        int iPort = StandIns.FreePort();
        // Builds the gateway path from the configuration folder of StandIns.Bin: for a Bin of
        // "/x/bin/Debug/net48/", trimming gives "/x/bin/Debug/net48", its directory is
        // "/x/bin/Debug" and its name "Debug", so the file is
        // stubs/Moneta/bin/Debug/net48/Moneta.exe. The --pin matches the sPin that WithMoneta
        // sets.
        ProcessStartInfo pInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(StandIns.Root, "stubs/Moneta/bin", Path.GetFileName(Path.GetDirectoryName(StandIns.Bin.TrimEnd('/'))), "net48/Moneta.exe") + "\" --port=" + iPort + " --pin=1234");
        pInfo.UseShellExecute = false;
        pInfo.RedirectStandardOutput = true;
        Process pMoneta = null;
        try
        {
            m_pGateway = pMoneta = Process.Start(pInfo);
            // Blocks until the process writes its first line, or returns null if it exits first;
            // the assert needs "listening on" before any request is sent.
            string sLine = pMoneta.StandardOutput.ReadLine();
            Assert.True(sLine != null && sLine.Contains("listening on"), "Moneta stand-in: " + sLine);
            string sGateway = "http://127.0.0.1:" + iPort;
            // The program gets the full public.asmx address, while pTest gets the base address for
            // the /pay call.
            WithMoneta(sGateway + "/mpay.mgw.public/public.asmx", () => pTest(sGateway));
        }
        finally
        {
            // Runs after WithMoneta's finally, so the options and certificate are removed before
            // the gateway stops.
            StandIns.Stop(pMoneta);
        }
    }

    // The cashier pays the whole total with the fast payment "Moneta".
    void PayByMoneta(CPageCashier pPage)
    {
        // Rebuilds the fast-payment buttons, so the button dictionary holds an entry for the
        // Moneta payment.
        m_pMain.On(() => { pPage.InitializeMenuFastPayments(); return true; });
        ToolStripItem pItem = (ToolStripItem)pPage.m_pFastPaymentsButtons[int.Parse(m_sMonetaPayment)];
        // BeginInvoke rather than a waiting call, because the click opens modal windows that would
        // block until closed.
        m_pMain.Window.BeginInvoke((Action)(() => pItem.PerformClick()));
    }

    // The Moneta window once it shows its token; the transaction's id.
    string Token()
    {
        // The window counts as ready only when it is shown and its poll timer runs, which is after
        // the token has been obtained.
        MainSession.WaitFor(() => MainSession.Shown(CWndMoneta.m_pInstance) && MainSession.On(CWndMoneta.m_pInstance, () => CWndMoneta.m_pInstance.m_pTimer.Enabled), "Moneta token");
        CWndMoneta pWnd = CWndMoneta.m_pInstance;
        Assert.Contains("Žeton: " + pWnd.m_sToken + " (čakam na vnos žetona)", MainSession.On(pWnd, () => pWnd.m_pLayout["sToken"].Label.Text));
        // This id is what the buyer pays through /pay.
        return pWnd.m_sTransactionId;
    }

    // The text of the message box shown; pWhileShown runs before it is closed.
    string MessageBox(Action pWhileShown = null)
    {
        Form pBox = null;
        // Polls the open forms for a visible one of type MessageBoxForm; its private msgbox_text
        // field is read by reflection below.
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form p in Application.OpenForms)
                if (p.GetType().Name == "MessageBoxForm" && p.Visible)
                    return p;
            return (Form)null;
        })) != null, "message box");
        // Runs while the box is still open, so a test can check the state the program is in while
        // the error is shown.
        if (pWhileShown != null)
            pWhileShown();
        return m_pMain.On(() =>
        {
            string sText = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pBox) as string;
            // Setting DialogResult closes the modal box.
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    int Documents()
    {
        // Counts documents of type 1 of the shared cashier.
        return m_pMain.Send("<GetDocuments iType=\"1\" iCashier=\"" + m_sCashier + "\"/>").SelectNodes("Document").Count;
    }

    // The payment was refused: the payment window stays open (closed here) and nothing is stored.
    void Refused(CPageCashier pPage, int iDocuments)
    {
        // When the payment is refused, the payment window stays open; the test cancels it from its
        // own thread.
        CWndPayment pPayment = CWndPayment.m_pInstance;
        Assert.True(MainSession.Shown(pPayment));
        pPayment.BeginInvoke((Action)(() => pPayment.DialogResult = DialogResult.Cancel));
        MainSession.WaitFor(() => !MainSession.Shown(pPayment), "payment window closed");
        Assert.Equal(iDocuments, Documents());
        // The basket still holds the item.
        Assert.False(m_pMain.On(() => pPage.TableIsEmpty()));
    }

    [Fact]
    public void SalePaidByMonetaIsStoredWithTheMonetaPayment()
    {
        CPageCashier pPage = Page();
        WithGateway(sGateway =>
        {
            PayByMoneta(pPage);
            string sTransactionId = Token();
            using (WebClient pBuyer = new WebClient())
                pBuyer.UploadString(sGateway + "/pay?TransactionId=" + sTransactionId, "");
            MainSession.WaitFor(() => !MainSession.Shown(CWndMoneta.m_pInstance), "Moneta window closed");
            // The status remains on the static instance after the window has closed, and its
            // amount equals the 12.50 basket total.
            Assert.Equal(12.50m, CWndMoneta.m_pInstance.m_pTransactionStatus.m_iAmount);
        });
        CWndPrintPreview pPreview = null;
        // The stored sale opens a receipt preview; Escape closes it.
        MainSession.WaitFor(() => MainSession.Shown(pPreview = CWndPrintPreview.m_pInstance), "receipt preview");
        pPreview.BeginInvoke((Action)(() => pPreview.ForceOnKeyDown(new KeyEventArgs(Keys.Escape))));
        MainSession.WaitFor(() => !MainSession.Shown(pPreview), "receipt preview closed");

        XmlNodeList aPayments = m_pMain.Send("<GetDocuments iType=\"1\" iCashier=\"" + m_sCashier + "\"/>").SelectNodes("Document/Payment");
        // The last payment belongs to the newest document, because earlier tests may have stored
        // sales on the same cashier.
        XmlElement pPayment = (XmlElement)aPayments[aPayments.Count - 1];
        // TrimEnd('0') makes the stored value comparable whether it is written as "12.5", "12.50"
        // or "12.500".
        Assert.Equal(new[] { "Moneta", "5", "12.5" }, new[] { pPayment.GetAttribute("sTitle"), pPayment.GetAttribute("iType"), pPayment.GetAttribute("iValue").TrimEnd('0') });
    }

    [Fact]
    public void UnpaidMonetaPaymentCancelledByTheCashierIsRefused()
    {
        CPageCashier pPage = Page();
        int iDocuments = Documents();
        WithGateway(sGateway =>
        {
            PayByMoneta(pPage);
            Token();
            CWndMoneta pWnd = CWndMoneta.m_pInstance;
            // nobody pays: the cashier cancels the transaction with Escape
            pWnd.BeginInvoke((Action)(() => pWnd.ForceOnKeyDown(new KeyEventArgs(Keys.Escape))));
            MainSession.WaitFor(() => !MainSession.Shown(pWnd), "Moneta window closed");
            // A cancelled transaction leaves no status.
            Assert.Null(pWnd.m_pTransactionStatus);
        });
        Refused(pPage, iDocuments);
    }

    [Fact]
    public void UnreachableGatewayIsReported()
    {
        CPageCashier pPage = Page();
        int iDocuments = Documents();
        // Nothing listens on a fresh free port, so the token request fails with a connection
        // failure, which the message text reports as ConnectFailure.
        WithMoneta("http://127.0.0.1:" + StandIns.FreePort() + "/mpay.mgw.public/public.asmx", () =>
        {
            PayByMoneta(pPage);
            string sMessage = MessageBox();
            Assert.StartsWith("Napaka pri pridobivanju žetona. [", sMessage);
            Assert.Contains("ConnectFailure", sMessage);
            MainSession.WaitFor(() => !MainSession.Shown(CWndMoneta.m_pInstance), "Moneta window closed");
        });
        Refused(pPage, iDocuments);

        // the gateway goes away while the window waits for the payment: the status poll fails,
        // and the polling stops before the error is shown, so it is shown once
        WithGateway(sGateway =>
        {
            PayByMoneta(pPage);
            Token();
            CWndMoneta pWnd = CWndMoneta.m_pInstance;
            // Stops the gateway after the token is shown, so the next status poll fails.
            StandIns.Stop(m_pGateway);
            string sMessage = MessageBox(() => Assert.False(MainSession.On(pWnd, () => pWnd.m_pTimer.Enabled), "polling stopped while the error is shown"));
            Assert.StartsWith("Napaka pri pridobivanju statusa žetona. [", sMessage);
            MainSession.WaitFor(() => !MainSession.Shown(pWnd), "Moneta window closed");
        });
        Refused(pPage, iDocuments);
    }
}
