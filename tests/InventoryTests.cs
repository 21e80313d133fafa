/*
 * Drives the stock-taking dialog end to end through the running program. Each test first adds an
 * item with a stock of 20 in its own storage through server requests, then opens the add dialog on
 * that storage. Lines are filled either through the item selector or by playing a scanner at the
 * far end of a socat pty pair. Key presses and submits are posted to the forms' threads and return
 * at once, so every outcome is polled with MainSession.WaitFor. Results are then checked through
 * GetDocuments and GetStock, and error texts are read from the open message box by reflection.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Zaloga → Inventura (stock taking, type 14): counted items are entered through the item selector or
// read from a stock-counting scanner on a serial port (a socat pty pair; the test plays the scanner
// at the other end), the stock taking is stored, booked (the counted amounts become the stock) and
// printed; a scanner that is missing or does not answer is reported.
[Collection("Main")]
public class InventoryTests : MainTests
{
    public InventoryTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// The getter reads the static instance on each use, so every call sees whichever add dialog is
    /// current at that moment.
    /// </summary>
    static CWndAddInventory Dialog { get { return CWndAddInventory.m_pInstance; } }

    /// <summary>
    /// Runs on the grid's thread and returns the cell texts of aColumns, in order, from the first
    /// row whose sColumn text equals sValue. It returns null when no row matches, which callers use
    /// as a WaitFor condition. With no aColumns a match gives an empty array, not null, so the call
    /// also works as a plain existence test.
    /// </summary>
    static string[] Row(DataGridView pGrid, string sColumn, string sValue, params string[] aColumns)
    {
        return MainSession.On(pGrid, () =>
        {
            foreach (DataGridViewRow pRow in pGrid.Rows)
                if (Convert.ToString(pRow.Cells[sColumn].Value) == sValue)
                    return Array.ConvertAll(aColumns, s => Convert.ToString(pRow.Cells[s].Value));
            return null;
        });
    }

    /// <summary>
    /// The key is posted to the form's thread and the call returns at once, so a key that opens
    /// another window, such as the item selector or a message box, does not hold the test; the
    /// caller then waits for the outcome.
    /// </summary>
    static void Press(CWindow pForm, Keys eKey)
    {
        pForm.BeginInvoke((Action)(() => pForm.ForceOnKeyDown(new KeyEventArgs(eKey))));
    }

    /// <summary>
    /// Reply attributes are parsed with the invariant culture, so a value with a decimal point
    /// reads the same whatever the current culture is.
    /// </summary>
    static decimal Number(XmlElement pElement, string sAttribute)
    {
        return decimal.Parse(pElement.GetAttribute(sAttribute), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Waits for a visible form whose type is named MessageBoxForm. On the UI thread it reads the
    /// private msgbox_text field, then closes the box by setting DialogResult to OK, and returns
    /// that text.
    /// </summary>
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
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    // An item (with barcode sBarcode) with 20 in stock in a new storage of office 1: { iItem, iStorage }.
    string[] ItemInStorage(string sName, string sBarcode)
    {
        // The barcode is what a scanner block sends to find this item. The stock of 20 is what the
        // dialog shows in iStock beside the counted amount.
        string sItem = m_pMain.Send("<AddItem sCipher=\"" + sName + "\" sTitle=\"Blago " + sName + "\" sUnit=\"kos\" iValue=\"2\"/>")["Item"].GetAttribute("iItem");
        m_pMain.Send("<AddBarcode sBarcode=\"" + sBarcode + "\" iItem=\"" + sItem + "\"/>");
        string sStorage = m_pMain.Send("<AddStorage sTitle=\"Skladišče " + sName + "\" iCompany=\"1\" iOffice=\"1\"/>")["Storage"].GetAttribute("iStorage");
        m_pMain.Send("<AddStock iItem=\"" + sItem + "\" iStorage=\"" + sStorage + "\" iAmount=\"20\"/>");
        return new[] { sItem, sStorage };
    }

    // Zaloga → Inventura → Add: the dialog with company, office and storage chosen.
    CWndAddInventory OpenDialog(string sStorage)
    {
        m_pMain.OpenMenu("Stock", "Inventura");
        m_pMain.Toolbar("Add");
        // The dialog appears after the Add command, so its static instance is polled until shown
        // before its selectors are set.
        MainSession.WaitFor(() => MainSession.Shown(Dialog), "stock taking dialog");
        CWndAddInventory pForm = Dialog;
        m_pMain.On(() =>
        {
            // Company and office 1 are the ones the storage was added under in ItemInStorage; the
            // storage id comes as text from the server reply.
            pForm.m_pCompany.m_pValue = 1;
            pForm.m_pOffice.m_pValue = 1;
            pForm.m_pStorage.m_pValue = int.Parse(sStorage);
            return true;
        });
        return pForm;
    }

    // F12 stores the stock taking; it is the current row of the list: its iSequence.
    string Submit(CWndAddInventory pForm)
    {
        // After F12 the dialog closes and the list page makes the stored stock taking its current
        // row. Its iSequence, polled until a current row exists, is what GetDocuments and the
        // booking step find it by.
        Press(pForm, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "dialog closed");
        DataGridView pGrid = CPageInventory.m_pInstance.m_pDataGrid;
        string sSequence = null;
        MainSession.WaitFor(() => (sSequence = MainSession.On(pGrid, () => pGrid.CurrentRow == null ? null : Convert.ToString(pGrid.CurrentRow.Cells["iSequence"].Value))) != null, "stock taking in the list");
        return sSequence;
    }

    // A socat pty pair under /tmp; pTest gets the program's end (its device path) and the test's end.
    static void WithPty(string sName, Action<string, string> pTest)
    {
        // socat creates each pty and places a link to it under the two names in this folder, so
        // both links are awaited before use.
        string sDir = StandIns.TempFolder("InventoryTests_" + sName);
        string sA = Path.Combine(sDir, "A"), sB = Path.Combine(sDir, "B");
        ProcessStartInfo pInfo = new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + sA + " pty,raw,echo=0,link=" + sB);
        pInfo.UseShellExecute = false;
        Process pSocat = Process.Start(pInfo);
        try
        {
            MainSession.WaitFor(() => File.Exists(sA) && File.Exists(sB), "pty pair");
            // readlink gives the real pty device behind link A; that device name is passed as the
            // program's port, while link B stays the test's end.
            ProcessStartInfo pReadLink = new ProcessStartInfo("readlink", sA);
            pReadLink.UseShellExecute = false;
            pReadLink.RedirectStandardOutput = true;
            pTest(Process.Start(pReadLink).StandardOutput.ReadToEnd().Trim(), sB);
        }
        finally
        {
            // socat is killed in finally so the pair ends even when pTest throws, and each WithPty
            // call starts with its own folder and links.
            pSocat.Kill();
            pSocat.WaitForExit();
            StandIns.Delete(sDir);
        }
    }

    void ScannerPort(string sPort)
    {
        // The port is written on the UI thread into the WndAddInventory options node. Each test
        // sets it before calling Import, so the import uses the port that was set last.
        m_pMain.On(() => { COptions.m_pOptions["Options"]["WndAddInventory"].SetAttribute("sPortName", sPort); return true; });
    }

    // Import with the scanner type iType: the import window, once its Load has run.
    CWndImportInventory Import(CWndAddInventory pForm, InventoryScannerType iType)
    {
        // The scanner type is stored as its enum number. The import button's submit is posted, not
        // called, so the test thread is not held while the import window is open.
        m_pMain.On(() => { pForm.m_pImportType.m_pValue = (int)iType; return true; });
        pForm.BeginInvoke((Action)(() => pForm.OnSubmit(pForm.m_pImport, EventArgs.Empty)));
        MainSession.WaitFor(() => MainSession.Shown(CWndImportInventory.m_pInstance), "import window");
        return CWndImportInventory.m_pInstance;
    }

    // Once the scanner has stopped after its error, "prekliči" (Escape) closes the window.
    static void Escape(CWndImportInventory pWnd)
    {
        // The private m_bRun flag is polled by reflection until it turns false, and only then is
        // Escape sent through the shortcut path.
        System.Reflection.FieldInfo pRun = typeof(CInventoryScanner).GetField("m_bRun", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        MainSession.WaitFor(() => !(bool)pRun.GetValue(pWnd.m_pInventoryScanner), "scanner stopped");
        MainSession.SubmitShortcut(pWnd, Keys.Escape);
    }

    static string Messages(CWndImportInventory pWnd)
    {
        // The messages box gathers the transfer's lines one after another, so callers match with
        // Contains or EndsWith rather than equality.
        return MainSession.On(pWnd, () => pWnd.m_pMessages.Text);
    }

    [Fact]
    public void StockTakingIsAddedBookedAndPrinted()
    {
        string[] aItem = ItemInStorage("INV1", "3830000000451");
        CWndAddInventory pForm = OpenDialog(aItem[1]);

        // F5: the item is chosen in the item selector; 7 are counted
        Press(pForm, Keys.F5);
        MainSession.WaitFor(() => MainSession.Shown(CWndItems.m_pInstance), "item selector");
        DataGridView pItems = CWndItems.m_pInstance.m_pDataGrid;
        // The selector's rows fill in after it shows, so the item's row is awaited before it is
        // made current; Return then picks the current row.
        MainSession.WaitFor(() => Row(pItems, "sTitle", "Blago INV1") != null, "item in the selector");
        MainSession.On(pItems, () =>
        {
            foreach (DataGridViewRow pRow in pItems.Rows)
                if (Convert.ToString(pRow.Cells["sTitle"].Value) == "Blago INV1")
                    pItems.CurrentCell = pRow.Cells["sTitle"];
            return true;
        });
        Press(CWndItems.m_pInstance, Keys.Return);
        MainSession.WaitFor(() => MainSession.Shown(CWndInput.m_pInstance), "input window");
        CWndInput pInput = CWndInput.m_pInstance;
        // The amount is given as the decimal 7 and submitted on the input window's thread. The new
        // line then shows iStock 20 and iAmount 7.
        MainSession.On(pInput, () => { pInput.m_pInput.m_pValue = 7m; pInput.Submit(); return true; });
        MainSession.WaitFor(() => Row(pForm.m_pDataGrid, "sCipher", "INV1") != null, "line of the item");
        Assert.Equal(new[] { 20m, 7m }, Array.ConvertAll(Row(pForm.m_pDataGrid, "sCipher", "INV1", "iStock", "iAmount"), s => decimal.Parse(s)));
        string sSequence = Submit(pForm);

        // The document is read back by its sequence: type 14 is stock taking, and its Item element
        // names the item and the counted 7.
        XmlElement pStored = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
        Assert.Equal("14", pStored.GetAttribute("iType"));
        Assert.Equal(aItem[1], pStored.GetAttribute("iStorage"));
        Assert.Equal(aItem[0], pStored["Item"].GetAttribute("iItem"));
        Assert.Equal(7m, Number(pStored["Item"], "iAmount"));

        // F12 books it: the counted 7 become the stock (not 20 + 7)
        m_pMain.Key(Keys.F12);
        // F12 on the main window returns before the list shows the booking, so the row's bBooked
        // text is polled until it reads True; only then is the stock read.
        MainSession.WaitFor(() => Row(CPageInventory.m_pInstance.m_pDataGrid, "iSequence", sSequence, "bBooked")[0] == "True", "booked in the list");
        Assert.Equal(7m, Number(m_pMain.Send("<GetStock iItem=\"" + aItem[0] + "\" iStorage=\"" + aItem[1] + "\"/>")["Stock"], "iAmount"));

        // print preview of the stock taking
        m_pMain.Toolbar("Print");
        CWndPrintPreview pPreview = null;
        MainSession.WaitFor(() => MainSession.Shown(pPreview = CWndPrintPreview.m_pInstance), "print preview");
        string sHtml = MainSession.On(pPreview, () =>
        {
            System.Reflection.BindingFlags eFlags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // The preview's HTML is rebuilt by calling its private callback with its private
            // callback data, so the printed content is checked without any rendering.
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pPreview);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pPreview)).ToString();
        });
        Assert.Contains("<td>Blago INV1</td>", sHtml);
        // Escape closes the preview, and the wait ensures the test ends with no preview shown.
        MainSession.SubmitShortcut(pPreview, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pPreview), "preview closed");
    }

    [Fact]
    public void CountsAreImportedFromTheScanner()
    {
        string[] aItem = ItemInStorage("INV2", "3830000000468");
        WithPty("Import", (sPort, sDevice) =>
        {
            ScannerPort(sPort);
            // Two streams are opened on the test's end of the pair: one reads the program's ACK
            // bytes and the other writes blocks. FileShare.ReadWrite lets both be open on the same
            // device at once.
            using (FileStream pIn = new FileStream(sDevice, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (FileStream pOut = new FileStream(sDevice, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                // Reads one byte and requires ACK (6) within ten seconds. Each block the test
                // sends is followed by such a read, so the test keeps in step with the program.
                Action pAck = () =>
                {
                    byte[] aByte = new byte[1];
                    System.Threading.Tasks.Task<int> pRead = pIn.ReadAsync(aByte, 0, 1);
                    Assert.True(pRead.Wait(10000), "ACK from the program");
                    Assert.Equal(6, aByte[0]);
                };
                // Each block is flushed at once so that the program receives it whole.
                Action<string> pBlock = s => { byte[] a = Encoding.ASCII.GetBytes(s); pOut.Write(a, 0, a.Length); pOut.Flush(); };

                CWndAddInventory pForm = OpenDialog(aItem[1]);
                CWndImportInventory pWnd = Import(pForm, InventoryScannerType.InterTechnology);
                // InterTechnology: the program asks with ACK; an opening block, two counts of the
                // barcode (the window closes for each and opens again), then EOT
                pAck();
                pBlock("\u0001INVENTURA\u0003X");
                pAck();
                // Both count blocks carry the item's barcode, with counts of 12 and 3. These add
                // up on one line, 12 + 3 = 15, which the stored document then repeats.
                pBlock("\u000200001" + "3830000000468" + "0000000012" + "\u0003X");
                pAck();
                // The ?[0] keeps the condition false while there is no INV2 line yet. The window
                // must also be shown again before the next block is sent.
                MainSession.WaitFor(() => Row(pForm.m_pDataGrid, "sCipher", "INV2", "iAmount")?[0] == "12" && MainSession.Shown(pWnd), "first count");
                pBlock("\u000200002" + "3830000000468" + "0000000003" + "\u0003X");
                pAck();
                MainSession.WaitFor(() => Row(pForm.m_pDataGrid, "sCipher", "INV2", "iAmount")?[0] == "15" && MainSession.Shown(pWnd), "second count");
                pBlock("\u0004");
                pAck();
                // the finished transfer closes the window
                MainSession.WaitFor(() => !MainSession.Shown(pWnd), "import window closed");
                Assert.EndsWith("Prenos je uspešno zaključen.\r\n", Messages(pWnd));

                string sSequence = Submit(pForm);
                XmlElement pStored = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
                Assert.Equal(aItem[0], pStored["Item"].GetAttribute("iItem"));
                Assert.Equal(15m, Number(pStored["Item"], "iAmount"));
            }
        });
    }

    [Fact]
    public void ScannerErrorsAndMissingItemsAreReported()
    {
        string[] aItem = ItemInStorage("INV3", "3830000000475");
        CWndAddInventory pForm = OpenDialog(aItem[1]);
        // F12 on an empty dialog stores nothing. The message box reports that there are no items,
        // and the dialog stays open for the failed imports below.
        Press(pForm, Keys.F12);
        Assert.Equal("Ni artiklov.", MessageBox());

        // the port does not exist
        ScannerPort(Path.Combine(Path.GetTempPath(), "InventoryTests_NoPort_" + Guid.NewGuid().ToString("N")));
        CWndImportInventory pWnd = Import(pForm, InventoryScannerType.InterTechnology);
        // The error appears first in the window's messages and then again in a message box after
        // Escape.
        MainSession.WaitFor(() => Messages(pWnd).Contains("Napaka pri inicializaciji čitalca."), "port error shown");
        Escape(pWnd);
        Assert.StartsWith("Napaka pri inicializaciji čitalca.", MessageBox());

        // the Denso scanner never sends its ENQ
        WithPty("Silent", (sPort, sDevice) =>
        {
            ScannerPort(sPort);
            // Nothing is ever written to this pty, so the import can only end through its
            // time-out.
            pWnd = Import(pForm, InventoryScannerType.NipponDenso);
            MainSession.WaitFor(() => Messages(pWnd).Contains("Čas čakanja na odgovor čitalca je potekel."), "time out shown");
            Escape(pWnd);
            Assert.Equal("Čas čakanja na odgovor čitalca je potekel.", MessageBox());
        });
        // a data block shorter than its fields is not read: the wait for a whole block times out
        WithPty("Short", (sPort, sDevice) =>
        {
            ScannerPort(sPort);
            using (FileStream pIn = new FileStream(sDevice, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (FileStream pOut = new FileStream(sDevice, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                pWnd = Import(pForm, InventoryScannerType.InterTechnology);
                // The first ACK is awaited before the short block is written, so the block arrives
                // while the program is waiting for data.
                Assert.True(pIn.ReadAsync(new byte[1], 0, 1).Wait(10000), "ACK from the program");
                byte[] aBlock = Encoding.ASCII.GetBytes("\u000200001383\u0003X");
                pOut.Write(aBlock, 0, aBlock.Length);
                pOut.Flush();
                // This time-out text adds that the procedure was stopped, and the whole text must
                // match the message box exactly.
                MainSession.WaitFor(() => Messages(pWnd).Contains("Čas čakanja na odgovor čitalca je potekel. Postopek prekinjen."), "time out shown");
                Escape(pWnd);
                Assert.Equal("Čas čakanja na odgovor čitalca je potekel. Postopek prekinjen.", MessageBox());
            }
        });
        // None of the failed imports, nor the rejected F12, added a line, and the dialog is then
        // closed on its own thread.
        Assert.Equal(0, m_pMain.On(() => pForm.m_pDataGrid.Rows.Count));
        m_pMain.On(() => { pForm.Close(); return true; });
        MainSession.WaitFor(() => !MainSession.Shown(pForm), "dialog closed");
    }
}
