/*
 * Runs two printing checks against the running window and a private print queue. The preview check
 * stores a two-item document through the service and opens its preview on a posted call. It reads
 * the preview's HTML by calling its private content callback, then checks titles, lines, per-rate
 * tax and totals, and that printing with no printer is refused. The printers check starts a queue
 * with a bash script, enables that printer on the page and reads the options file. It then reads
 * back the text of the printed test page and the error given for raw printing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Printing: the print preview of a document stored on the service, and the printers page (Nastavitve
// → Tiskalniki) whose test page goes to the page printer stand-in (stubs/Cups, a private CUPS queue
// that keeps each job as a PostScript file) or, for a receipt printer, to the Windows spooler, which
// Mono does not have.
[Collection("Main")]
public class PrintingTests : MainTests
{
    public PrintingTests(MainSession pMain) : base(pMain)
    {
    }

    // Waits for the message box the window's thread shows, closes it and returns its text.
    string CloseMessageBox(string sWhat)
    {
        Form pBox = null;
        // Polls on the window's thread, because the open forms and their visibility are read
        // there; the assignment inside the lambda keeps the found box for the steps below.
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
            // When the box's type has no such private field, GetField returns null and the box's
            // caption text is returned instead.
            string sMessage = pField == null ? pBox.Text : pField.GetValue(pBox) as string;
            pBox.Close();
            return sMessage;
        });
        // Waiting until the box is hidden keeps a later search of the open forms from finding this
        // same box again.
        MainSession.WaitFor(() => m_pMain.On(() => !pBox.Visible), sWhat + " closed");
        return sText;
    }

    // The text a PostScript job draws (the strings of its TJ/Tj operators).
    static string PrintedText(string sFile)
    {
        // ISO-8859-1 maps each byte to one character, so the bytes inside PostScript strings reach
        // the regexes unchanged.
        string sPostScript = File.ReadAllText(sFile, Encoding.GetEncoding(28591));
        StringBuilder pText = new StringBuilder();
        // Matches either a bracketed array shown with TJ or a single string shown with Tj, where
        // strings may hold backslash escapes; each match gives one output line. Example: "[(Te)
        // -20 (st)] TJ" yields the strings "Te" and "st", so the line is "Test".
        foreach (Match pShow in Regex.Matches(sPostScript, @"\[(.*?)\]\s*TJ|(\((?:\\.|[^\\)])*\))\s*Tj", RegexOptions.Singleline))
        {
            foreach (Match pString in Regex.Matches(pShow.Value, @"\(((?:\\.|[^\\)])*)\)"))
                pText.Append(Regex.Replace(pString.Groups[1].Value, @"\\(.)", "$1"));
            pText.Append('\n');
        }
        return pText.ToString();
    }

    [Fact]
    public void DocumentPrintPreviewShowsLinesAndSums()
    {
        // Two lines whose sums the preview must show: base 2.46 + 2.1 = 4.56 and total 3 + 2.3 =
        // 5.3.
        XmlElement pDocument = m_pMain.Send(
            "<AddDocument iComputer=\"1\" iOffice=\"1\" iType=\"1\" iStatus=\"3\" sDocument=\"PRN-0042\" pCreated=\"2026-03-01T10:15:00\">" +
            "<Partner iPartner=\"7\" sTitle=\"Kupec d.o.o.\"/>" +
            "<Item iItem=\"1\" sItemCipher=\"K1\" sItemTitle=\"Kava\" iAmount=\"2\" iValue=\"1.5\" iOutputTaxPercent=\"22\" iOutputTaxTotal=\"0.54\" iTotalNett=\"2.46\" iTotal=\"3\"/>" +
            "<Item iItem=\"2\" sItemCipher=\"C1\" sItemTitle=\"Čaj z limono\" iAmount=\"1\" iValue=\"2.3\" iOutputTaxPercent=\"9.5\" iOutputTaxTotal=\"0.2\" iTotalNett=\"2.1\" iTotal=\"2.3\"/>" +
            "</AddDocument>")["Document"];
        int iSequence = int.Parse(pDocument.GetAttribute("iSequence"));

        bool bClosed = false;
        // Posted to the window's thread; bClosed turns true only after PrintDocument returns,
        // which the test waits for once Escape has closed the preview.
        m_pMain.Window.BeginInvoke((Action)(() => { CDocument.PrintDocument(1, iSequence, null); bClosed = true; }));
        CWndPrintPreview pWnd = null;
        MainSession.WaitFor(() => MainSession.Shown(pWnd = CWndPrintPreview.m_pInstance), "print preview");

        // what the preview shows: its content callback, for the printer chosen there (none: a page)
        string sHtml = MainSession.On(pWnd, () =>
        {
            Type pType = typeof(CWndPrintPreview);
            System.Reflection.BindingFlags eFlags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // The private callback and its data are what the preview renders, so calling them
            // gives the same HTML the preview shows.
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)pType.GetField("m_pCallBack", eFlags).GetValue(pWnd);
            return pCallBack(pType.GetField("m_pCallBackData", eFlags).GetValue(pWnd)).ToString();
        });
        Assert.Equal("Račun PRN-0042", CWndPrintPreview.m_sDocumentName);
        Assert.Contains("<h1>Račun PRN-0042</h1>", sHtml);
        Assert.Contains("Podjetje d.o.o.", sHtml);
        Assert.Contains("Kupec d.o.o.", sHtml);
        Assert.Contains("<td>Kava</td>", sHtml);
        Assert.Contains("<td>Čaj z limono</td>", sHtml);
        // Numbers are formatted with the current culture, so the assertions hold whatever decimal
        // separator it uses.
        Assert.Contains("<td class=\"number\">" + 1.5m.ToString("N2") + "</td>", sHtml);
        Assert.Contains(4.56m.ToString("N2"), sHtml);                               // base
        Assert.Contains("DDV 22 % od " + 2.46m.ToString("N2"), sHtml);               // tax per rate
        // "0.##" prints 9.5 as "9.5" (in the current culture), with no trailing zero.
        Assert.Contains("DDV " + 9.5m.ToString("0.##") + " % od " + 2.1m.ToString("N2"), sHtml);
        Assert.Contains("<td class=\"number total\">" + 5.3m.ToString("N2") + "</td>", sHtml);   // total

        // printing without a printer chosen is refused and the preview stays open
        Assert.Null(MainSession.On(pWnd, () => pWnd.GetPrinter()));
        // Posted rather than run through On, since Submit shows a message box that blocks its
        // thread until CloseMessageBox closes it.
        pWnd.BeginInvoke((Action)(() => pWnd.Submit()));
        Assert.Equal("Tiskalnik ni izbran.", CloseMessageBox("no printer chosen"));
        Assert.True(MainSession.Shown(pWnd));
        MainSession.SubmitShortcut(pWnd, Keys.Escape);
        MainSession.WaitFor(() => bClosed, "preview closed");
    }

    [Fact]
    public void PrintersPageStoresPrinterAndPrintsTestPage()
    {
        string sCups = StandIns.TempFolder("wrxcups");
        // Starts the queue in the temporary folder under the printer name the page must list; the
        // finally block stops it and deletes the folder even when an assertion fails.
        RunScript("stubs/Cups/start.sh", sCups + " WellaRixTest");
        try
        {
            CPagePrinters pPage = Assert.IsType<CPagePrinters>(m_pMain.OpenMenu("Settings", "Tiskalniki"));
            DataGridViewRow pRow = null;
            MainSession.WaitFor(() => (pRow = MainSession.On(pPage, () => pPage.m_pDataGrid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => (string)r.Cells["sTitle"].Value == "WellaRixTest"))) != null, "the stand-in printer on the page");

            // choose the printer, enable it as a page printer: stored in the options at once
            MainSession.On(pPage, () =>
            {
                // Runs on the page's thread; making the row current selects the printer whose
                // settings the next two assignments change.
                pPage.m_pDataGrid.CurrentCell = pRow.Cells["sTitle"];
                pPage.m_pEnabled.m_pValue = true;
                pPage.m_pType.m_pValue = HtmlPrinterType.Html;
                return true;
            });
            XmlDocument pOptions = new XmlDocument();
            // The file is read with no wait, so the page must have written it by the time the
            // assignments above returned.
            pOptions.Load(Path.Combine(StandIns.Bin, "WellaRix.xml"));
            XmlElement pPrinter = pOptions.SelectSingleNode("/Options/Printers/Printer[@sTitle='WellaRixTest']") as XmlElement;
            Assert.NotNull(pPrinter);
            Assert.Equal("true", pPrinter.GetAttribute("bEnabled"));
            Assert.Equal("Html", pPrinter.GetAttribute("sType"));
            Assert.True(CHtmlPrinters.Instance.m_pPrinters.ContainsKey("WellaRixTest"));

            // Test prints the test page on it; the job the printer gets is read back
            pPage.BeginInvoke((Action)(() => pPage.m_pTest.RaiseSubmit()));
            string sJob = null;
            // Polls the queue's out folder until the first job file appears.
            MainSession.WaitFor(() => (sJob = Directory.GetFiles(Path.Combine(sCups, "out"), "job-*.ps").FirstOrDefault()) != null, "printed job");
            string sPrinted = PrintedText(sJob);
            Assert.Contains("TS Prestige", sPrinted);
            Assert.Contains("Test tiskalnika", sPrinted);
            Assert.Contains("WellaRixTest", sPrinted);

            // as a receipt printer it prints raw through the Windows spooler, which Mono lacks
            MainSession.On(pPage, () => { pPage.m_pType.m_pValue = HtmlPrinterType.Raw; return true; });
            pPage.BeginInvoke((Action)(() => pPage.m_pTest.RaiseSubmit()));
            string sError = CloseMessageBox("raw printing refused");
            Assert.StartsWith("Tiskalnika ni mogoče odpreti (WellaRixTest): ", sError);
            Assert.Contains("winspool.drv", sError);
        }
        finally
        {
            RunScript("stubs/Cups/stop.sh", sCups);
            StandIns.Delete(sCups);
        }
    }

    // The lines of text a PostScript job prints, as Ghostscript reads them: each line's text and the
    // left edge (in points) of each of its characters.
    internal static System.Collections.Generic.List<Tuple<string, int[]>> PrintedLines(string sFile)
    {
        // Ghostscript's txtwrite device with TextFormat=0 writes each character as a char element
        // with its bounding box, to standard output.
        ProcessStartInfo pStart = new ProcessStartInfo("gs", "-q -dNOPAUSE -dBATCH -sDEVICE=txtwrite -dTextFormat=0 -sOutputFile=- \"" + sFile + "\"");
        pStart.UseShellExecute = false;
        pStart.RedirectStandardOutput = true;
        pStart.StandardOutputEncoding = Encoding.UTF8;
        string sChars;
        using (Process pProcess = Process.Start(pStart))
        {
            // Reading all output before WaitForExit keeps the child from blocking on a full pipe.
            sChars = pProcess.StandardOutput.ReadToEnd();
            pProcess.WaitForExit();
        }
        System.Collections.Generic.List<Tuple<string, int[]>> aLines = new System.Collections.Generic.List<Tuple<string, int[]>>();
        string sY = null;
        StringBuilder pLine = new StringBuilder();
        System.Collections.Generic.List<int> aX = new System.Collections.Generic.List<int>();
        // The appended sentinel has y -1, which differs from the last real line's y, so that line
        // is flushed too; the sentinel's own text never reaches aLines. Example: characters at y
        // 700, 700 and 680 give two lines.
        foreach (Match pChar in Regex.Matches(sChars + "<char bbox=\"0 -1 0 0\" c=\"\"/>", "<char bbox=\"(-?\\d+) (-?\\d+) [^\"]*\" c=\"([^\"]*)\"/>"))
        {
            // A change in the second bbox number, the character's y, starts a new line.
            if (pChar.Groups[2].Value != sY && sY != null)
            {
                aLines.Add(Tuple.Create(pLine.ToString(), aX.ToArray()));
                pLine.Clear();
                aX.Clear();
            }
            sY = pChar.Groups[2].Value;
            // HtmlDecode turns entities in the c attribute, such as "&amp;", back into their
            // characters.
            pLine.Append(System.Net.WebUtility.HtmlDecode(pChar.Groups[3].Value));
            aX.Add(int.Parse(pChar.Groups[1].Value));
        }
        return aLines;
    }

    internal static void RunScript(string sScript, string sArguments)
    {
        ProcessStartInfo pStart = new ProcessStartInfo("bash", Path.Combine(StandIns.Root, sScript) + " " + sArguments);
        pStart.UseShellExecute = false;
        pStart.RedirectStandardError = true;
        using (Process pProcess = Process.Start(pStart))
        {
            // Standard error is read to its end before waiting, and a non-zero exit code fails the
            // test with that text.
            string sError = pProcess.StandardError.ReadToEnd();
            pProcess.WaitForExit();
            Assert.True(pProcess.ExitCode == 0, sScript + ": " + sError);
        }
    }
}
