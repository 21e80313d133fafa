/*
 * Tests the cash register's books by making real sales. Company sets up a company, an office, a
 * storage, a cash register and a cash payment on the service and ties this workstation to a
 * register. Sale rings up two pieces of a new item on the cash register page and pays for them.
 * Each test then opens a book page, filters it to the receipt's company and day, and checks grid
 * cells, printed HTML, a print job or exported files. Modal windows such as the payment window,
 * previews, the save dialog and message boxes are reached by posting keys or submits with
 * BeginInvoke and then polling static instances or Application.OpenForms. Amounts sent in XML use
 * the invariant culture, while expected printed amounts use the current culture's N2 format.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The books of the cash register's documents (Blagajna → Kontrolni trak, Knjiga I-RAČ, Knjiga TST,
// Arhiv računov): receipts of sales at the cash register show in the grid, in the printed book and
// in the archive export, a service sold in the services book; an empty period gives an empty book,
// an export without a type is refused.
[Collection("Main")]
public class BooksTests : MainTests
{
    public BooksTests(MainSession pMain) : base(pMain)
    {
    }

    string Add(string sCommand, string sRow)
    {
        // The reply element named sRow carries the new id in the attribute formed from i plus that
        // name; Region gives iRegion, for example.
        return m_pMain.Send(sCommand)[sRow].GetAttribute("i" + sRow);
    }

    // A company with an office of a euro region and a cash register selling from the office's storage,
    // paid in cash; returns the company, sets the office and the cash register.
    string Company(string sName, out string sOffice, out string sCashier)
    {
        string sRegion = Add("<AddRegion sTitle=\"" + sName + "\" sCurrency=\"EUR\"/>", "Region");
        string sCompany = Add("<AddCompany sTitle=\"" + sName + "\" sCountry=\"SI\" sId=\"12345678\"/>", "Company");
        sOffice = Add("<AddOffice sTitle=\"" + sName + " PE\" iCompany=\"" + sCompany + "\" iRegion=\"" + sRegion + "\"/>", "Office");
        string sStorage = Add("<AddStorage sTitle=\"" + sName + " SK\" iOffice=\"" + sOffice + "\"/>", "Storage");
        sCashier = Add("<AddCashier sTitle=\"" + sName + " BL\" sId=\"BL7\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\"><Storage iStorage=\"" + sStorage + "\"/></AddCashier>", "Cashier");
        Add("<AddPayment sTitle=\"Gotovina\" iType=\"0\" iRegion=\"" + sRegion + "\" bDefault=\"true\" bCashierVisible=\"true\"/>", "Payment");
        // the workstation sells on a cash register of its own (when no other test gave it one)
        XmlElement pComputer = m_pMain.Send("<GetComputers iComputer=\"" + CManager.Computer + "\"/>")["Computer"];
        // Every attribute is copied, so the resent update keeps the workstation's other settings.
        XmlElement pUpdate = pComputer.OwnerDocument.CreateElement("UpdateComputer");
        foreach (XmlAttribute pAttribute in pComputer.Attributes)
            pUpdate.SetAttribute(pAttribute.Name, pAttribute.Value);
        pUpdate.InnerXml = "<BookingCashier iCashier=\"" + sCashier + "\"/>";
        // Sent only when the record has no booking cash register yet. Sale names its cash register
        // explicitly when it opens a receipt.
        if (pComputer["BookingCashier"] == null)
            m_pMain.Send(pUpdate.OuterXml);
        return sCompany;
    }

    // A sale at the cash register: 2 x a new item sCipher at the price with the VAT rate (a service
    // with bService) to the partner (none for null), paid in cash; the stored receipt, booked.
    XmlElement Sale(string sCashier, string sCipher, decimal iPrice, decimal iTax, string sPartner, bool bService = false)
    {
        // Prices and rates are written as invariant text, so 6.10 stays 6.10 whatever the current
        // culture is.
        Add("<AddItem sCipher=\"" + sCipher + "\" sTitle=\"Artikel " + sCipher + "\" sUnit=\"kos\" iValue=\"" + Inv(iPrice) + "\" iOutputTaxPercent=\"" + Inv(iTax) + "\" bService=\"" + (bService ? "true" : "false") + "\"/>", "Item");
        CPageCashier pPage = Assert.IsType<CPageCashier>(m_pMain.OpenMenu("Cashier", "Blagajna"));
        // Waits until the page has loaded its cash register XML and the grid has at least one row
        // to type into.
        MainSession.WaitFor(() => m_pMain.On(() => pPage.m_pXmlCashier != null && pPage.m_pDataGrid.Rows.Count > 0), "cash register loaded");
        // Opens a new receipt on this test's cash register before any line is entered.
        m_pMain.On(() => pPage.OpenDocument(int.Parse(sCashier), 1, true, false));
        if (sPartner != null)
            m_pMain.On(() => { pPage.SelectPartner(false, int.Parse(sPartner), null); return true; });
        // the cipher into the last row, the amount into the row it filled
        foreach (string[] aCell in new[] { new[] { "sCipher", sCipher, "1" }, new[] { "iAmount", "2", "2" } })
            m_pMain.On(() =>
            {
                // The third value counts rows from the end. For the cipher, 1 is the last row.
                // Filling that row adds a new last row, so for the amount 2 points back to the row
                // that was just filled.
                pPage.m_pDataGrid.CurrentCell = pPage.m_pDataGrid.Rows[pPage.m_pDataGrid.Rows.Count - int.Parse(aCell[2])].Cells[aCell[0]];
                pPage.m_pDataGrid.BeginEdit(true);
                pPage.m_pDataGrid.EditingControl.Text = aCell[1];
                // EndEdit commits the typed text into the cell; its result also serves as the
                // value returned from the UI thread.
                return pPage.m_pDataGrid.EndEdit();
            });
        // F12 on the main window closes the receipt. It is posted because it opens the modal
        // payment window.
        m_pMain.Window.BeginInvoke((Action)(() => m_pMain.Window.ForceOnKeyUp(new KeyEventArgs(Keys.F12))));
        // buyer statistics in the registry (another test's) are asked for first: none is given
        MainSession.WaitFor(() => MainSession.Shown(CWndPayment.m_pInstance) || MainSession.Shown(CWndBuyerStats.m_pInstance), "payment window");
        if (MainSession.Shown(CWndBuyerStats.m_pInstance))
            MainSession.SubmitShortcut(CWndBuyerStats.m_pInstance, Keys.F12);
        MainSession.WaitFor(() => MainSession.Shown(CWndPayment.m_pInstance), "payment window");
        CWndPayment pPayment = CWndPayment.m_pInstance;
        // F12 in the payment window pays with the default cash payment, and the receipt is printed
        // to a preview, which Escape then closes.
        pPayment.BeginInvoke((Action)(() => pPayment.ForceOnKeyUp(new KeyEventArgs(Keys.F12))));
        MainSession.WaitFor(() => MainSession.Shown(CWndPrintPreview.m_pInstance), "receipt preview");
        MainSession.SubmitShortcut(CWndPrintPreview.m_pInstance, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(CWndPrintPreview.m_pInstance), "receipt preview closed");
        XmlNodeList aReceipts = m_pMain.Send("<GetDocuments iType=\"1\" iCashier=\"" + sCashier + "\"/>").SelectNodes("Document");
        // The last receipt returned for this cash register is taken as the one just made.
        XmlElement pReceipt = (XmlElement)aReceipts[aReceipts.Count - 1];
        // The sale must already be booked when the payment is done.
        Assert.Equal("true", pReceipt.GetAttribute("bBooked"));
        return pReceipt;
    }

    // The cells of the grid's row of the receipt sNumber (rows of one second are in the order of their numbers as text).
    static object[] Cells(DataGridView pGrid, string sNumber, params string[] aColumns)
    {
        return MainSession.On(pGrid, () =>
        {
            // Returns null when no row has that number, so an Equal against expected cells fails
            // rather than throwing.
            foreach (DataGridViewRow pRow in pGrid.Rows)
                if (sNumber.Equals(pRow.Cells["sDocument"].Value))
                    return Array.ConvertAll(aColumns, s => pRow.Cells[s].Value);
            return null;
        });
    }

    static string Inv(decimal i)
    {
        return i.ToString(CultureInfo.InvariantCulture);
    }

    // Chooses the company and the period from the day of the receipt (to today: a test may pass midnight) on a book page.
    void Filter(Control pPage, CComboBox pCompany, CDateTimePicker pFrom, CDateTimePicker pTo, string sCompany, XmlElement pReceipt, int iDays = 0)
    {
        // pCreated is parsed in the invariant culture and cut to its day, then shifted by iDays.
        // With -1, both From and To become the day before the receipt, so the receipt falls
        // outside the period.
        DateTime pDay = DateTime.Parse(pReceipt.GetAttribute("pCreated"), CultureInfo.InvariantCulture).Date.AddDays(iDays);
        MainSession.On(pPage, () => { pCompany.m_pValue = int.Parse(sCompany); pFrom.Value = pDay; pTo.Value = iDays == 0 ? DateTime.Today : pDay; return true; });
    }

    string Preview()
    {
        m_pMain.Toolbar("Print");
        CWndPrintPreview pWnd = null;
        // Same approach as the preview helper elsewhere: the HTML is taken from the preview's
        // private callback, then Escape closes the preview and the test waits for it to go.
        MainSession.WaitFor(() => MainSession.Shown(pWnd = CWndPrintPreview.m_pInstance), "print preview");
        string sHtml = MainSession.On(pWnd, () =>
        {
            BindingFlags eFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pWnd);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pWnd)).ToString();
        });
        MainSession.SubmitShortcut(pWnd, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pWnd), "preview closed");
        return sHtml;
    }

    Form OpenForm(string sTypeName, string sWhat)
    {
        Form pForm = null;
        // Matches the first visible form whose type name contains sTypeName, polling until one
        // opens.
        MainSession.WaitFor(() => (pForm = m_pMain.On(() =>
        {
            foreach (Form p in Application.OpenForms)
                if (p.GetType().Name.Contains(sTypeName) && p.Visible)
                    return p;
            return (Form)null;
        })) != null, sWhat);
        return pForm;
    }

    [Fact]
    public void ControllingTrackListsAndPrintsReceipts()
    {
        string sOffice, sCashier;
        string sCompany = Company("Trak d.o.o.", out sOffice, out sCashier);
        string sPartner = Add("<AddPartner sCipher=\"P9\" sTitle=\"Kupec Trak\" sId=\"SI99999999\" iStatus=\"1\"/>", "Partner");
        // Two pieces at 6.10 with 22 % give a total of 12.20 and a net of 10, as checked in the
        // grid below.
        XmlElement pFirst = Sale(sCashier, "KT1", 6.10m, 22m, sPartner);
        string sFirst = pFirst.GetAttribute("sDocument");
        // Two pieces at 1.80 give 3.60. This receipt has no partner.
        string sSecond = Sale(sCashier, "KT2", 1.80m, 22m, null).GetAttribute("sDocument");
        // An empty number would make every row lookup below match nothing.
        Assert.NotEqual("", sFirst);

        CPageControllingTrack pPage = Assert.IsType<CPageControllingTrack>(m_pMain.OpenMenu("Cashier", "Kontrolni trak"));
        Filter(pPage, pPage.m_pCompany, pPage.m_pFromDate, pPage.m_pToDate, sCompany, pFirst);
        // Submitted through the main window's queue, so the call returns before the reload starts.
        m_pMain.Window.BeginInvoke((Action)(() => pPage.m_pRefresh.RaiseSubmit()));
        MainSession.WaitFor(() => MainSession.On(pPage, () => pPage.m_pDataGrid.Rows.Count > 0), "receipts on the tape");
        // Exactly the two receipts of this test's company and day are listed.
        Assert.Equal(2, MainSession.On(pPage, () => pPage.m_pDataGrid.Rows.Count));
        Assert.Equal(new object[] { "Kupec Trak", 12.20m, 10m }, Cells(pPage.m_pDataGrid, sFirst, "sPartnerTitle", "iTotal", "iTotalNett"));
        Assert.Equal(new object[] { 3.60m }, Cells(pPage.m_pDataGrid, sSecond, "iTotal"));

        string sHtml = Preview();
        // The printed row holds the number, the receipt's day in dd.MM.yyyy, the document kind,
        // then the partner's cipher, title and tax id as given to AddPartner.
        Assert.Contains("<td>" + sFirst + "</td><td>" + DateTime.Parse(pFirst.GetAttribute("pCreated"), CultureInfo.InvariantCulture).ToString("dd.MM.yyyy") + "</td><td>Račun</td><td>P9</td><td>Kupec Trak</td><td>SI99999999</td>", sHtml);
        Assert.Contains(12.20m.ToString("N2"), sHtml);

        // printed on a page printer (stubs/Cups): every column on the paper, the sums under their headings
        string sCups = StandIns.TempFolder("wrxcups");
        // Starts the print stub with a temporary folder and a printer name. Jobs are later looked
        // for as .ps files in the folder's out subfolder.
        PrintingTests.RunScript("stubs/Cups/start.sh", sCups + " WellaRixBooks");
        try
        {
            m_pMain.On(() =>
            {
                // Adds an enabled Html printer with that name to the options and reloads the
                // printer list, so the preview can select it.
                System.Xml.XmlElement pPrinter = COptions.m_pOptions.CreateElement("Printer");
                pPrinter.SetAttribute("sTitle", "WellaRixBooks");
                pPrinter.SetAttribute("sType", "Html");
                pPrinter.SetAttribute("bEnabled", "true");
                COptions.m_pOptions["Options"]["Printers"].AppendChild(pPrinter);
                CHtmlPrinters.Instance.InitializePrinters();
                return true;
            });
            m_pMain.Toolbar("Print");
            CWndPrintPreview pWnd = null;
            MainSession.WaitFor(() => MainSession.Shown(pWnd = CWndPrintPreview.m_pInstance), "print preview");
            MainSession.On(pWnd, () => { pWnd.m_pPrinter.m_pValue = CHtmlPrinters.Instance.m_pPrinters["WellaRixBooks"]; return true; });
            // Enter in the preview prints to the selected printer. It is posted so the test thread
            // can poll for the job file.
            pWnd.BeginInvoke((Action)(() => pWnd.ForceOnKeyDown(new KeyEventArgs(Keys.Enter))));
            string sJob = null;
            // A .ps file counts as complete only once it contains %%EOF, the PostScript end
            // marker; before that it may still be partly written.
            MainSession.WaitFor(() => (sJob = Array.Find(Directory.GetFiles(Path.Combine(sCups, "out")), s => s.EndsWith(".ps"))) != null && File.ReadAllText(sJob).Contains("%%EOF"), "printed job");
            System.Collections.Generic.List<Tuple<string, int[]>> aPrinted = PrintingTests.PrintedLines(sJob);
            // Each printed line comes with a position for every character. The header line is the
            // one containing Osnova, and the totals line is the one starting with Skupaj; the
            // assert message lists every line if either is missing.
            Tuple<string, int[]> pHeader = aPrinted.Find(p => p.Item1.Contains("Osnova")), pTotal = aPrinted.Find(p => p.Item1.StartsWith("Skupaj"));
            Assert.True(pHeader != null && pTotal != null, string.Join("\n", aPrinted.ConvertAll(p => p.Item1)));
            foreach (string sColumn in new[] { "Osnova", "DDV", "Vrednost", "Popust" })
                Assert.Contains(sColumn, pHeader.Item1);
            // The header ends with the last heading's final word, so the rightmost column fits on
            // the paper.
            Assert.EndsWith("popust", pHeader.Item1);
            // the sum of each column starts where its heading does
            int iBase = pHeader.Item1.IndexOf("Osnova");
            foreach (int iHeading in new[] { iBase, pHeader.Item1.IndexOf("DDV", iBase), pHeader.Item1.IndexOf("Vrednost", iBase) })
            {
                // Finds the character in the totals line whose position lies within 3 of the
                // heading's first character. It must be a digit, and it must not be at index 0.
                int iSum = Array.FindIndex(pTotal.Item2, x => Math.Abs(x - pHeader.Item2[iHeading]) <= 3);
                Assert.True(iSum > 0 && char.IsDigit(pTotal.Item1[iSum]), pTotal.Item1 + " under " + pHeader.Item1);
            }
            // 15.80 is 12.20 plus 3.60 from the two receipts. It is formatted on the UI thread so
            // that thread's culture is used.
            Assert.Contains(m_pMain.On(() => 15.80m.ToString("N2")), pTotal.Item1);
        }
        finally
        {
            // Runs even when an assert fails. It resets the default printer option, stops the stub
            // and removes its folder.
            m_pMain.On(() => { COptions.m_pOptions["Options"]["Documents"].SetAttribute("sDefaultPrinter", ""); return true; });
            PrintingTests.RunScript("stubs/Cups/stop.sh", sCups);
            StandIns.Delete(sCups);
        }
    }

    [Fact]
    public void BookReceiptsSeparatesNonTaxableBuyers()
    {
        string sOffice, sCashier;
        string sCompany = Company("Knjiga d.o.o.", out sOffice, out sCashier);
        string sPartner = Add("<AddPartner sCipher=\"P8\" sTitle=\"Zavezanec d.o.o.\" sId=\"SI88888888\" iStatus=\"1\"/>", "Partner");
        XmlElement pFirst = Sale(sCashier, "IR1", 6.10m, 22m, sPartner);
        string sFirst = pFirst.GetAttribute("sDocument");
        string sSecond = Sale(sCashier, "IR2", 5.00m, 9.5m, null).GetAttribute("sDocument");

        CPageBookReceipts pPage = Assert.IsType<CPageBookReceipts>(m_pMain.OpenMenu("Cashier", "Knjiga I-RAČ"));
        Filter(pPage, pPage.m_pCompany, pPage.m_pFromDate, pPage.m_pToDate, sCompany, pFirst);
        CCheckBox pSeparate = pPage.m_pBookReceiptsOptions["bSeperateNonTaxable"] as CCheckBox;
        // Checked before the refresh, so the book groups the receipts by the buyer's tax status.
        MainSession.On(pPage, () => { pSeparate.Checked = true; return true; });
        m_pMain.Window.BeginInvoke((Action)(() => pPage.m_pRefresh.RaiseSubmit()));
        MainSession.WaitFor(() => MainSession.On(pPage, () => pPage.m_pDataGrid.Rows.Count == 2), "two receipts in the book");
        // The partner's receipt is 6.10 x 2 = 12.20, and the receipt without a partner is 5.00 x 2
        // = 10.
        Assert.Equal(new object[] { 12.20m }, Cells(pPage.m_pDataGrid, sFirst, "iTotal"));
        Assert.Equal(new object[] { 10m }, Cells(pPage.m_pDataGrid, sSecond, "iTotal"));

        string sHtml = Preview();
        // Unchecked again once the preview is taken, so the option is off for whatever uses the
        // page next.
        MainSession.On(pPage, () => { pSeparate.Checked = false; return true; });
        int iTaxable = sHtml.IndexOf("<b>DDV zavezanci</b>"), iNonTaxable = sHtml.IndexOf("<b>Ne DDV zavezanci</b>");
        // The two sections are bold headings in the HTML. The partner's receipt must lie between
        // them, and the receipt without a partner must come after the second heading.
        Assert.True(iTaxable >= 0 && iNonTaxable > iTaxable);
        Assert.InRange(sHtml.IndexOf("<td>" + sFirst + "</td>"), iTaxable, iNonTaxable);
        Assert.True(sHtml.IndexOf("<td>" + sSecond + "</td>") > iNonTaxable);
        // The VAT summary row for 22 % shows the base 10 and the VAT 2.20 of the 12.20 receipt.
        Assert.Contains("<tr><td>22 %</td><td align=\"right\">" + 10m.ToString("N2") + "</td><td align=\"right\">" + 2.20m.ToString("N2") + "</td>", sHtml);
    }

    [Fact]
    public void ServiceSoldIsInTStBook()
    {
        string sOffice, sCashier;
        string sCompany = Company("Storitve d.o.o.", out sOffice, out sCashier);
        // A service at 12.20, two pieces, gives 24.40 in the services book.
        string sNumber = Sale(sCashier, "ST1", 12.20m, 22m, null, true).GetAttribute("sDocument");

        CPageBookTSt pBook = Assert.IsType<CPageBookTSt>(m_pMain.OpenMenu("Cashier", "Knjiga TST"));
        MainSession.On(pBook, () => { pBook.m_pCompany.m_pValue = int.Parse(sCompany); pBook.m_pOffice.m_pValue = int.Parse(sOffice); pBook.m_pRefresh.RaiseSubmit(); return true; });
        MainSession.WaitFor(() => MainSession.On(pBook, () => pBook.m_pDataGrid.Rows.Count == 1), "service in the book");
        Assert.Equal(new object[] { 24.40m }, Cells(pBook.m_pDataGrid, sNumber, "iTotal"));

        // Zaloga art.: the goods sold leave the cash register's storage, the service moves no stock
        Sale(sCashier, "ST2", 1.00m, 22m, null);
        // The cash register's storage id is read with XPath from the Storage child of the
        // register's record.
        string sStorage = m_pMain.Send("<GetCashiers iCashier=\"" + sCashier + "\"/>").SelectSingleNode("Cashier/Storage/@iStorage").Value;
        CPageStock pStock = Assert.IsType<CPageStock>(m_pMain.OpenMenu("Stock", "Zaloga art."));
        // Clears the item filters so the whole storage is listed, then submits the refresh
        // directly on the UI thread.
        MainSession.On(pStock, () => { pStock.m_iItem = null; pStock.m_pItemSearch.m_pValue = null; pStock.m_pStorage.m_pValue = int.Parse(sStorage); pStock.OnSubmit(pStock.m_pRefresh, EventArgs.Empty); return true; });
        Func<string, object> pAmount = sCipher => MainSession.On(pStock, () =>
        {
            foreach (DataGridViewRow pRow in pStock.m_pDataGrid.Rows)
                if (sCipher.Equals(pRow.Cells["sCipher"].Value))
                    return pRow.Cells["iAmount"].Value;
            return null;
        });
        MainSession.WaitFor(() => pAmount("ST2") != null, "goods in the stock list");
        // Two pieces sold from a storage with no receipts of goods leave -2.
        Assert.Equal(-2m, pAmount("ST2"));
        // The service has no row in the stock list at all.
        Assert.Null(pAmount("ST1"));
    }

    [Fact]
    public void ArchiveReceiptsExportedForDurs()
    {
        string sOffice, sCashier;
        string sCompany = Company("Arhiv d.o.o.", out sOffice, out sCashier);
        // Two pieces at 5.00 with 9.5 % give a total of 10.00, of which the VAT is 10 - 10 / 1.095
        // ≈ 0.87.
        XmlElement pReceipt = Sale(sCashier, "AR1", 5.00m, 9.5m, null);
        string sNumber = pReceipt.GetAttribute("sDocument");
        DateTime pCreated = DateTime.Parse(pReceipt.GetAttribute("pCreated"), CultureInfo.InvariantCulture);

        CPageBookArchiveReceipts pPage = Assert.IsType<CPageBookArchiveReceipts>(m_pMain.OpenMenu("Cashier", "Arhiv računov"));
        Filter(pPage, pPage.m_pCompany, pPage.m_pFromDate, pPage.m_pToDate, sCompany, pReceipt);
        MainSession.On(pPage, () => { pPage.m_pExportType.m_pValue = CPageBookArchiveReceipts.PrintType.ExportDurs; return true; });

        string sFolder = StandIns.TempFolder("wrxdurs");
        // The export opens a modal save dialog, so the submit is posted and the dialog is then
        // found by its form's type name.
        m_pMain.Window.BeginInvoke((Action)(() => pPage.m_pExport.RaiseSubmit()));
        Form pForm = OpenForm("DialogForm", "save dialog");
        m_pMain.On(() =>
        {
            BindingFlags eFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            // The dialog form's private owner field holds the FileDialog. The file name is typed
            // into its private combo box, and Save is pressed by invoking its private handler.
            FileDialog pDialog = (FileDialog)pForm.GetType().GetField("owner", eFlags).GetValue(pForm);
            ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", eFlags).GetValue(pDialog)).Text = Path.Combine(sFolder, "glave.txt");
            typeof(FileDialog).GetMethod("OnClickOpenSaveButton", eFlags).Invoke(pDialog, new object[] { null, EventArgs.Empty });
            return true;
        });
        string sItems = Path.Combine(sFolder, "postavke.txt");
        // The export also writes postavke.txt beside the chosen file. It is awaited until it is
        // not empty before either file is read.
        MainSession.WaitFor(() => File.Exists(sItems) && new FileInfo(sItems).Length > 0, "exported archive");

        string[] aHeaders = File.ReadAllLines(Path.Combine(sFolder, "glave.txt"));
        Assert.Equal("DavSt;RacSt;RacDat;RacUra;PEId;BlagId;Kupec;ISZaDDV;RacZnesek;Rac95DDV;Rac22DDV;PlacGot;PlacKart;PlacOstalo;SpremDat;SpremUra;SpremSt;SpremId;SpremRazlog;SpremUpor;SpremOseba;RacOpombe;TipDokumenta", aHeaders[0]);
        // The receipt's line of values: the company's sId, the number, date and time, the office
        // id and the register's sId BL7 from Company, followed by the 10.00 total and 0.87 VAT
        // traced above.
        Assert.Equal("12345678;" + sNumber + ";" + pCreated.ToString("dd.MM.yyyy;HH:mm:ss") + ";" + sOffice + ";BL7;;;10.00;0.87;0.00;10.00;0.00;0.00;;;;;;;;;0", aHeaders[1]);
        string[] aItems = File.ReadAllLines(sItems);
        // The item file holds its header line and one line for the single receipt line.
        Assert.Equal(2, aItems.Length);
        Assert.Equal("12345678;" + sNumber + ";" + pCreated.ToString("dd.MM.yyyy") + ";" + sOffice + ";BL7;1;AR1;Artikel AR1;2.00;kos;5.00;0.87;0.00;;;0", aItems[1]);
    }

    [Fact]
    public void EmptyPeriodGivesEmptyBookAndExportNeedsType()
    {
        string sOffice, sCashier;
        string sCompany = Company("Prazno d.o.o.", out sOffice, out sCashier);
        XmlElement pReceipt = Sale(sCashier, "PR1", 3.00m, 22m, null);
        string sNumber = pReceipt.GetAttribute("sDocument");

        CPageBookReceipts pPage = Assert.IsType<CPageBookReceipts>(m_pMain.OpenMenu("Cashier", "Knjiga I-RAČ"));
        // With -1 the period is only the day before the receipt, so the book has nothing to show.
        Filter(pPage, pPage.m_pCompany, pPage.m_pFromDate, pPage.m_pToDate, sCompany, pReceipt, -1);
        string sHtml = Preview();
        Assert.DoesNotContain("<td>" + sNumber + "</td>", sHtml);
        // The totals row is printed even for an empty period, with a sum of zero.
        Assert.Contains("<tr><td colspan=\"6\"><b>Skupaj</b></td><td align=\"right\"><b>" + 0m.ToString("N2") + "</b></td>", sHtml);
        Assert.Equal(0, MainSession.On(pPage, () => pPage.m_pDataGrid.Rows.Count));

        // No export type was chosen on this page, so the export must refuse with a message box.
        m_pMain.Window.BeginInvoke((Action)(() => pPage.m_pExport.RaiseSubmit()));
        Form pBox = OpenForm("MessageBox", "error box");
        string sText = m_pMain.On(() =>
        {
            FieldInfo pField = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            // Falls back to the form's Text when the box has no private msgbox_text field.
            string s = pField == null ? pBox.Text : pField.GetValue(pBox) as string;
            pBox.Close();
            return s;
        });
        Assert.Equal("Tip izvoza ni izbran.", sText);
    }
}
