/*
 * Runs the room-charge flow end to end against a throwaway PostgreSQL database. WithDatabase
 * starts the server script on a free port, seeds the guest table, and always stops it and deletes
 * its folder afterwards. Setup creates the company structure, payments and item through the
 * service, once per class run. Settings fills and saves the reception page and checks what was
 * stored. Each test then drives the windows with posted keys and clicks, polling with
 * MainSession.WaitFor. It reads the results back from both the service and the reception database
 * through psql.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Hotel reception (His Unikum): Nastavitve → Recepcija saves the connection, a sale paid
// "Plačilo na recepcijo" lists the guests of the room from the reception database in CWndReception
// and writes the charge there. The reception database is a private PostgreSQL reached over ODBC
// (stubs/Reception/start.sh), filled by the test.
[Collection("Main")]
public class ReceptionTests : MainTests
{
    public ReceptionTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Ids created by Setup. They are static so they outlive the per-test instance xUnit creates,
    /// and a non-null m_sCashier marks Setup as done.
    /// </summary>
    static string m_sCashier, m_sPayment;

    /// <summary>
    /// Sends one command and returns the new row's id, which the reply's child element sRow carries
    /// in the attribute "i" + sRow; for example "Cashier" is read from iCashier.
    /// </summary>
    string Add(string sCommand, string sRow)
    {
        return m_pMain.Send(sCommand)[sRow].GetAttribute("i" + sRow);
    }

    /// <summary>
    /// Runs a program directly, without a shell, and returns its trimmed standard output. Any
    /// timeout or non-zero exit fails the test with the program's output and error text.
    /// </summary>
    static string Run(string sFile, string sArguments)
    {
        ProcessStartInfo pInfo = new ProcessStartInfo(sFile, sArguments);
        pInfo.UseShellExecute = false;
        pInfo.RedirectStandardOutput = true;
        pInfo.RedirectStandardError = true;
        // The database password goes in through the environment, so psql never stops to prompt for
        // it.
        pInfo.EnvironmentVariables["PGPASSWORD"] = "receptionpass";
        using (Process pProcess = Process.Start(pInfo))
        {
            // Standard error is drained asynchronously while standard output is read to the end.
            // Reading one pipe fully before the other can stall if the unread pipe fills.
            System.Threading.Tasks.Task<string> pError = pProcess.StandardError.ReadToEndAsync();
            string sOutput = pProcess.StandardOutput.ReadToEnd();
            // Waits up to 120000 ms, that is two minutes, for the process to exit.
            Assert.True(pProcess.WaitForExit(120000), sFile + ": timeout");
            Assert.True(pProcess.ExitCode == 0, sFile + ": " + sOutput + pError.Result);
            // Trim drops psql's trailing newline, so a single returned value compares directly
            // with a string.
            return sOutput.Trim();
        }
    }

    static string Psql(int iPort, string sSql)
    {
        // -qtA prints only the bare result rows, and ON_ERROR_STOP=1 turns a failing statement
        // into a non-zero exit that Run reports. Double quotes are backslash-escaped so the quoted
        // table and column names survive as one command-line argument.
        return Run("psql", "-h 127.0.0.1 -p " + iPort + " -U reception -d reception -v ON_ERROR_STOP=1 -qtA -c \"" + sSql.Replace("\"", "\\\"") + "\"");
    }

    // The reception database with a guest in room 101, for the test's duration.
    static void WithDatabase(Action<int> pTest)
    {
        // A fresh port and temp folder on every call keep each test on its own server and data
        // directory.
        int iPort = StandIns.FreePort();
        string sFolder = StandIns.TempFolder("wrxreception");
        // start.sh gets the data directory and port. Run fails here if the script fails, so pTest
        // never runs without a server.
        Run("bash", Path.Combine(StandIns.Root, "stubs/Reception/start.sh") + " " + sFolder + "/pg " + iPort);
        try
        {
            // Two guests in different rooms, so the room lookup must filter by room: only G7 is in
            // room 101.
            Psql(iPort, "INSERT INTO \"Gostje\" VALUES ('G7', 'Janez Novak', '101'), ('G8', 'Ana Kos', '102')");
            pTest(iPort);
        }
        finally
        {
            // Inside finally, so the server is stopped and its folder removed even when an
            // assertion in pTest fails.
            Run("bash", Path.Combine(StandIns.Root, "stubs/Reception/stop.sh") + " " + sFolder + "/pg");
            StandIns.Delete(sFolder);
        }
    }

    // Nastavitve → Recepcija: His Unikum on this machine's database, bound to the payment method.
    CPageReceptions Settings(int iPort, string sPassword)
    {
        // The page opened from the Settings menu must be a CPageReceptions; the fields are then
        // set through m_pMain.On.
        CPageReceptions pPage = Assert.IsType<CPageReceptions>(m_pMain.OpenMenu("Settings", "Recepcija"));
        m_pMain.On(() =>
        {
            pPage.m_pHisUnikum.m_pValue = true;
            pPage.m_pHisUnikumCostCenter.m_pValue = "BAR1";
            pPage.m_pHisUnikumDriver.m_pValue = "PostgreSQL Unicode";
            // The address is host:port with the port WithDatabase chose, and the payment is the
            // one Setup created. A sale paid with that payment is what later opens the room input.
            pPage.m_pHisUnikumAddress.m_pValue = "127.0.0.1:" + iPort;
            pPage.m_pHisUnikumUsername.m_pValue = "reception";
            pPage.m_pHisUnikumPassword.m_pValue = sPassword;
            pPage.m_pHisUnikumDatabase.m_pValue = "reception";
            pPage.m_pHisUnikumPayment.m_pValue = int.Parse(m_sPayment);
            return true;
        });
        // The saved element is read straight from COptions to prove the values were stored, not
        // merely shown. The expected array follows the order of the attributes read below.
        XmlElement pSaved = m_pMain.On(() => COptions.m_pOptions["Options"]["Reception"]["HisUnikum"]);
        Assert.Equal(new[] { "true", "BAR1", "PostgreSQL Unicode", "127.0.0.1:" + iPort, sPassword, m_sPayment },
            new[] { pSaved.GetAttribute("bEnabled"), pSaved.GetAttribute("sCostCenter"), pSaved.GetAttribute("sDbDriver"), pSaved.GetAttribute("sDbAddress"), pSaved.GetAttribute("sDbPassword"), pSaved.GetAttribute("iPayment") });
        // The settings group must be visible once enabled is set.
        Assert.True(m_pMain.On(() => pPage.m_pLayout["pHisUnikumSettings"].m_bVisible));
        return pPage;
    }

    void Room(string sRoom)
    {
        // Waits for the room input window, then types the room and submits it on that window.
        MainSession.WaitFor(() => MainSession.Shown(CWndInput.m_pInstance), "room input");
        CWndInput pInput = CWndInput.m_pInstance;
        MainSession.On(pInput, () => { pInput.m_pInput.m_pValue = sRoom; pInput.Submit(); return true; });
    }

    void Setup()
    {
        // Runs only once; later tests reuse the stored ids.
        if (m_sCashier != null)
            return;
        string sRegion = Add("<AddRegion sTitle=\"Regija hotel\" sCurrency=\"EUR\"/>", "Region");
        string sCompany = Add("<AddCompany sTitle=\"Hotel d.o.o.\" sCountry=\"SI\"/>", "Company");
        string sOffice = Add("<AddOffice sTitle=\"Hotelski bar\" iCompany=\"" + sCompany + "\" iRegion=\"" + sRegion + "\"/>", "Office");
        string sStorage = Add("<AddStorage sTitle=\"Skladišče bar\" iOffice=\"" + sOffice + "\"/>", "Storage");
        m_sCashier = Add("<AddCashier sTitle=\"Blagajna bar\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\"><Storage iStorage=\"" + sStorage + "\"/></AddCashier>", "Cashier");
        // A default payment is added first, so the room payment is not the default. Both are
        // cashier-visible, which is needed for fast payment buttons.
        Add("<AddPayment sTitle=\"Gotovina bar\" iType=\"0\" iRegion=\"" + sRegion + "\" bDefault=\"true\" bCashierVisible=\"true\"/>", "Payment");
        m_sPayment = Add("<AddPayment sTitle=\"Na sobo\" iType=\"12\" iRegion=\"" + sRegion + "\" bCashierVisible=\"true\"/>", "Payment");
        // HOT1 at 2.40 is the amount expected later in the reception charge row.
        Add("<AddItem sCipher=\"HOT1\" sTitle=\"Kava\" sUnit=\"kos\" iValue=\"2.40\" iOutputTaxPercent=\"22\"/>", "Item");
    }

    /// <summary>
    /// Polls the open forms for a visible MessageBoxForm and reads its private msgbox_text field
    /// through reflection. Setting DialogResult to OK then closes it, and the text is returned.
    /// </summary>
    string MessageBox()
    {
        Form pBox = null;
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form p in Application.OpenForms)
                if (p.GetType().Name == "MessageBoxForm" && p.Visible)
                    return p;
            // The cast gives the lambda the return type Form, which a bare null could not give.
            return (Form)null;
        })) != null, "message box");
        return m_pMain.On(() =>
        {
            string sText = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pBox) as string;
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    [Fact]
    public void SaleChargedToTheRoomIsWrittenToTheReception()
    {
        Setup();
        WithDatabase(iPort =>
        {
            Settings(iPort, "receptionpass");
            CPageCashier pPage = Assert.IsType<CPageCashier>(m_pMain.OpenMenu("Cashier", "Blagajna"));
            // The cashier data and grid rows must be loaded before a document can be opened on
            // them.
            MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pXmlCashier != null && pPage.m_pDataGrid.Rows.Count > 0), "cash register loaded");
            m_pMain.On(() => pPage.OpenDocument(int.Parse(m_sCashier), 1, true, false));
            m_pMain.On(() =>
            {
                // The last grid row is the empty new row. Typing the cipher there and ending the
                // edit adds a line of one Kava.
                DataGridViewRow pRow = pPage.m_pDataGrid.Rows[pPage.m_pDataGrid.Rows.Count - 1];
                pPage.m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
                pPage.m_pDataGrid.BeginEdit(true);
                pPage.m_pDataGrid.EditingControl.Text = "HOT1";
                return pPage.m_pDataGrid.EndEdit();
            });
            // The fast payment buttons are rebuilt and then looked up by the payment id from
            // Setup.
            m_pMain.On(() => { pPage.InitializeMenuFastPayments(); return true; });
            ToolStripItem pItem = (ToolStripItem)pPage.m_pFastPaymentsButtons[int.Parse(m_sPayment)];
            // BeginInvoke posts the click and returns at once, because the click opens the modal
            // room input that Room must answer.
            m_pMain.Window.BeginInvoke((Action)(() => pItem.PerformClick()));

            Room("101");
            CWndReception pWnd = null;
            // The window is shown before its guest list arrives, so the wait also requires at
            // least one row.
            MainSession.WaitFor(() => MainSession.Shown(pWnd = CWndReception.m_pInstance) && MainSession.On(pWnd, () => pWnd.m_pDataGrid.Rows.Count > 0), "guests of the room");
            // Exactly one row, G7, proves the room filter excluded the guest of room 102.
            Assert.Equal(new[] { "G7", "Janez Novak", "1" }, MainSession.On(pWnd, () => new[] { (string)pWnd.m_pDataGrid.Rows[0].Cells["sId"].Value, (string)pWnd.m_pDataGrid.Rows[0].Cells["sTitle"].Value, pWnd.m_pDataGrid.Rows.Count.ToString() }));
            // Return confirms the selected guest, which finishes the sale and opens the receipt
            // preview.
            pWnd.BeginInvoke((Action)(() => pWnd.ForceOnKeyDown(new KeyEventArgs(Keys.Return))));

            CWndPrintPreview pPreview = null;
            MainSession.WaitFor(() => MainSession.Shown(pPreview = CWndPrintPreview.m_pInstance), "receipt preview");
            pPreview.BeginInvoke((Action)(() => pPreview.ForceOnKeyDown(new KeyEventArgs(Keys.Escape))));
            MainSession.WaitFor(() => !MainSession.Shown(pPreview), "receipt preview closed");

            // The saved document's payment, read through the service.
            XmlElement pPayment = (XmlElement)m_pMain.Send("<GetDocuments iType=\"1\" iCashier=\"" + m_sCashier + "\"/>").SelectSingleNode("Document/Payment");
            // sNotice is the room followed by the guest's title.
            Assert.Equal(new[] { "Na sobo", "12", "101 Janez Novak" }, new[] { pPayment.GetAttribute("sTitle"), pPayment.GetAttribute("iType"), pPayment.GetAttribute("sNotice") });
            // The charge holds the guest id, the room, the cost center BAR1 from the settings and
            // 2.40, the price of the one line.
            Assert.Equal("G7|101|BAR1|2.40", Psql(iPort, "SELECT \"Gost\" || '|' || \"Soba\" || '|' || \"StroskovnoMesto\" || '|' || \"Znesek\" FROM \"Bremenitve\""));
        });
    }

    [Fact]
    public void WrongDatabasePasswordIsReported()
    {
        Setup();
        WithDatabase(iPort =>
        {
            CPageReceptions pPage = Settings(iPort, "wrong");
            // The test button is posted rather than called, since it opens the modal room input
            // answered next.
            m_pMain.Window.BeginInvoke((Action)(() => pPage.m_pHisUnikumTest.RaiseSubmit()));
            Room("101");
            // The failed login surfaces as a connection error message first.
            Assert.StartsWith("Napaka pri povezavi na bazo podatkov.", MessageBox());
            // under Mono the window still reaches Shown after Load aborted it: its empty list
            Assert.Equal("V sobi ni gostov.", MessageBox());
            // After both messages are closed, the reception window must end up closed.
            MainSession.WaitFor(() => !MainSession.Shown(CWndReception.m_pInstance), "reception window closed");
            m_pMain.On(() => { pPage.m_pHisUnikum.m_pValue = false; return true; });
        });
    }
}
