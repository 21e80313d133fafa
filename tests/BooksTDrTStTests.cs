/*
 * Exercises the TDr and TST book pages and their add dialogs end to end. Each test creates its own
 * place on the service with XML commands, fills a dialog on the UI thread, drives it with key
 * presses and reads the stored document back with GetDocuments. Keys are posted with BeginInvoke
 * so that a press which opens a modal message box leaves the test thread free; MessageBox then
 * finds that box, reads its text and closes it. Printed gets the preview's HTML through its
 * private callback before closing the preview, so printed content is checked without a printer.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The books: Zaloga → Ročni vnos v TDR (manual TDr entries, type 17, booked with F12) and
// Zaloga → Knjiga TDr (the TDr book of the storage), Blagajna → Knjiga TST (the services book:
// the service lines of the closed sales documents, with manual entries from its dialog, type 7).
// An entry added through its dialog is stored, shows in its book and in the printed book; the
// dialogs refuse entries without their VAT rate or lines; a period without entries shows none and
// the TST book refuses a period across two years.
[Collection("Main")]
public class BooksTDrTStTests : MainTests
{
    public BooksTDrTStTests(MainSession pMain) : base(pMain)
    {
    }

    // A company with two offices (so none is chosen by itself) in a region with a 22 % VAT rate and
    // a storage of the first office: { company, office, storage }.
    string[] Place(string sName)
    {
        // Each Send returns the reply element, and the new row's id is read from its attribute and
        // used in the next command. This makes the order region, tax, company, office, storage
        // necessary.
        string sRegion = m_pMain.Send("<AddRegion sTitle=\"Regija " + sName + "\" sCurrency=\"EUR\"/>")["Region"].GetAttribute("iRegion");
        m_pMain.Send("<AddTax sTitle=\"DDV " + sName + "\" iRegion=\"" + sRegion + "\" iPercent=\"22\"/>");
        string sCompany = m_pMain.Send("<AddCompany sTitle=\"Podjetje " + sName + "\" sCountry=\"SI\"/>")["Company"].GetAttribute("iCompany");
        string sOffice = m_pMain.Send("<AddOffice sTitle=\"Poslovalnica " + sName + "\" iCompany=\"" + sCompany + "\" iRegion=\"" + sRegion + "\"/>")["Office"].GetAttribute("iOffice");
        m_pMain.Send("<AddOffice sTitle=\"Druga " + sName + "\" iCompany=\"" + sCompany + "\" iRegion=\"" + sRegion + "\"/>");
        // The storage is tied to the first office, the one returned, not to the second one.
        string sStorage = m_pMain.Send("<AddStorage sTitle=\"Skladišče " + sName + "\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\"/>")["Storage"].GetAttribute("iStorage");
        return new[] { sCompany, sOffice, sStorage };
    }

    static void Press(CWindow pForm, Keys eKey)
    {
        // BeginInvoke returns at once, so the test thread stays free to wait for whatever the key
        // opens, such as a modal message box that would block a synchronous call.
        pForm.BeginInvoke((Action)(() => pForm.ForceOnKeyDown(new KeyEventArgs(eKey))));
    }

    // Waits for the message box, closes it and returns its text.
    string MessageBox()
    {
        Form pBox = null;
        // Polls the open forms on the UI thread for a visible form whose type is named
        // MessageBoxForm. The assignment inside the condition keeps the form that was found for
        // the next step.
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name == "MessageBoxForm" && pForm.Visible)
                    return pForm;
            return null;
        })) != null, "message box");
        return m_pMain.On(() =>
        {
            // The text comes from the private msgbox_text field through reflection. Setting
            // DialogResult closes the modal box, which lets the posted key handler behind it go
            // on.
            string sText = pBox.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pBox) as string;
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    // Print on the toolbar: the preview's content, then the preview is closed.
    string Printed()
    {
        m_pMain.Toolbar("Print");
        CWndPrintPreview pPreview = null;
        // The instance is captured inside the condition, so the same preview is later read and
        // waited on to close.
        MainSession.WaitFor(() => MainSession.Shown(pPreview = CWndPrintPreview.m_pInstance), "print preview");
        string sHtml = MainSession.On(pPreview, () =>
        {
            System.Reflection.BindingFlags eFlags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // The preview builds its content from a private callback and callback data. Invoking
            // them directly returns the HTML the callback produces, without sending anything to a
            // printer.
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pPreview);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pPreview)).ToString();
        });
        // Escape closes the preview. Waiting for it keeps the next step from meeting a preview
        // that is still open.
        MainSession.SubmitShortcut(pPreview, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pPreview), "preview closed");
        return sHtml;
    }

    static string Money(decimal iValue)
    {
        // N2 follows the current culture: 122m gives 122.00 with a decimal point or 122,00 with a
        // decimal comma, so the check uses the same separators as the page's own text.
        return iValue.ToString("N2");
    }

    [Fact]
    public void TDrEntryIsStoredBookedAndInTheBook()
    {
        string[] aPlace = Place("TDr");
        m_pMain.OpenMenu("Stock", "Ročni vnos v TDR");
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddBookTDr.m_pInstance), "dialog");
        CWndAddBookTDr pWnd = CWndAddBookTDr.m_pInstance;
        m_pMain.On(() =>
        {
            // The combo values are integer ids, so the strings returned by Place are parsed before
            // they are set.
            pWnd.m_pCompany.m_pValue = int.Parse(aPlace[0]);
            pWnd.m_pOffice.m_pValue = int.Parse(aPlace[1]);
            pWnd.m_pStorage.m_pValue = int.Parse(aPlace[2]);
            pWnd.m_pNotice.m_pValue = "Popravek TDr";
            // The entry has a 22 % rate, a net input of 80 and an input total of 122. These are
            // the values checked later in the book.
            pWnd.m_pOutputTaxPercent.m_pValue = 22m;
            pWnd.m_pIInputTotalNett.m_pValue = 80m;
            pWnd.m_pInputTotal.m_pValue = 122m;
            return true;
        });
        // F3 adds the filled values as a line in the dialog's grid; the wait confirms exactly one
        // line before F12 stores the entry.
        Press(pWnd, Keys.F3);
        MainSession.WaitFor(() => MainSession.On(pWnd, () => pWnd.m_pDataGrid.Rows.Count == 1), "line in the dialog");
        Press(pWnd, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pWnd), "dialog closed");

        // After F12 the manual TDr list page is reached through its static instance. Its current
        // row is polled until it holds the new entry's iSequence.
        CPageBookTDrs pPage = CPageBookTDrs.m_pInstance;
        string sSequence = null;
        MainSession.WaitFor(() => (sSequence = MainSession.On(pPage, () => pPage.m_pDataGrid.CurrentRow == null ? null : Convert.ToString(pPage.m_pDataGrid.CurrentRow.Cells["iSequence"].Value))) != null, "entry in the list");
        // Computer 1 and that sequence identify the stored document. It must be type 17 in the
        // chosen storage, and its line total is parsed in the invariant culture in which the
        // service writes it.
        XmlElement pStored = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"];
        Assert.Equal("17", pStored.GetAttribute("iType"));
        Assert.Equal(aPlace[2], pStored.GetAttribute("iStorage"));
        Assert.Equal(122m, decimal.Parse(pStored["Item"].GetAttribute("iInputTotal"), CultureInfo.InvariantCulture));

        // F12 books it
        m_pMain.Key(Keys.F12);
        // Booking is done on the service after the key, so bBooked is polled instead of read once.
        MainSession.WaitFor(() => "true" == m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + sSequence + "\"/>")["Document"].GetAttribute("bBooked"), "booked");

        // the TDr book of the storage shows it, and the stock's retail value after it
        CPageBookTDr pBook = Assert.IsType<CPageBookTDr>(m_pMain.OpenMenu("Stock", "Knjiga TDr"));
        m_pMain.On(() =>
        {
            pBook.m_pCompany.m_pValue = int.Parse(aPlace[0]);
            pBook.m_pOffice.m_pValue = int.Parse(aPlace[1]);
            pBook.m_pStorage.m_pValue = int.Parse(aPlace[2]);
            // The filters are set first, so the submit reloads the book for this company, office
            // and storage.
            pBook.m_pRefresh.RaiseSubmit();
            return true;
        });
        MainSession.WaitFor(() => MainSession.On(pBook, () => pBook.m_pDataGrid.Rows.Count == 1), "entry in the book");
        MainSession.On(pBook, () =>
        {
            DataGridViewRow pRow = pBook.m_pDataGrid.Rows[0];
            Assert.Equal(17, pRow.Cells["iType"].Value);
            Assert.Contains("Popravek TDr", (string)pRow.Cells["sDescription"].Value);
            Assert.Equal(80m, pRow.Cells["iIInputTotalNett"].Value);
            Assert.Equal(122m, pRow.Cells["iInputTotal"].Value);
            // With only this entry in the storage, the stock value after it equals its own total,
            // 122.
            Assert.Equal(122m, pRow.Cells["iStockTotal"].Value);
            return true;
        });
        string sHtml = Printed();
        Assert.Contains("Popravek TDr", sHtml);
        // Wrapping the amount in > and </td> requires it to be a whole table cell, not part of a
        // longer number.
        Assert.Contains(">" + Money(122m) + "</td>", sHtml);

        // a period without entries: the book is empty
        m_pMain.On(() =>
        {
            // A month in 2001, before any entry this test stores.
            pBook.m_pFromDate.Value = new DateTime(2001, 1, 1);
            pBook.m_pToDate.Value = new DateTime(2001, 1, 31, 23, 59, 59);
            pBook.m_pRefresh.RaiseSubmit();
            return true;
        });
        MainSession.WaitFor(() => MainSession.On(pBook, () => pBook.m_pDataGrid.Rows.Count == 0), "empty book");
    }

    [Fact]
    public void TDrEntryWithoutVatOrLinesIsRefused()
    {
        string[] aPlace = Place("TDrErr");
        m_pMain.OpenMenu("Stock", "Ročni vnos v TDR");
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddBookTDr.m_pInstance), "dialog");
        CWndAddBookTDr pWnd = CWndAddBookTDr.m_pInstance;
        m_pMain.On(() =>
        {
            pWnd.m_pCompany.m_pValue = int.Parse(aPlace[0]);
            pWnd.m_pOffice.m_pValue = int.Parse(aPlace[1]);
            pWnd.m_pStorage.m_pValue = int.Parse(aPlace[2]);
            // Only a total is set and no VAT rate. F3 must refuse the line, and with no line in
            // the grid F12 must refuse to store anything.
            pWnd.m_pInputTotal.m_pValue = 10m;
            return true;
        });
        Press(pWnd, Keys.F3);
        // MessageBox waits for the box and closes it, so the next key reaches the dialog again.
        Assert.Equal("DDV ni izbran.", MessageBox());
        Press(pWnd, Keys.F12);
        Assert.Equal("Ni vnosov.", MessageBox());
        // The refusals leave the dialog open; only Escape closes it.
        Assert.True(MainSession.Shown(pWnd));
        Press(pWnd, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pWnd), "dialog closed");
        // No type-17 document exists for this storage, which shows that nothing was stored.
        Assert.Null(m_pMain.Send("<GetDocuments iType=\"17\" iStorage=\"" + aPlace[2] + "\"/>")["Document"]);
    }

    [Fact]
    public void TStEntryIsStoredAndInTheBook()
    {
        string[] aPlace = Place("TSt");
        // a receipt of the office with a service line and a goods line
        m_pMain.Send("<AddDocument iType=\"1\" iStatus=\"3\" iCompany=\"" + aPlace[0] + "\" iOffice=\"" + aPlace[1] + "\" pCreated=\"" + DateTime.Today.ToString("yyyy-MM-ddT00:00:00") + "\" sDocument=\"R-TST\">" +
            "<Item iDocumentItem=\"1\" bService=\"true\" iOutputTaxPercent=\"22\" iTotalNett=\"10\" iOutputTaxTotal=\"2.2\" iTotal=\"12.2\"/>" +
            "<Item iDocumentItem=\"2\" bService=\"false\" iOutputTaxPercent=\"22\" iTotalNett=\"100\" iOutputTaxTotal=\"22\" iTotal=\"122\"/></AddDocument>");

        CPageBookTSt pBook = Assert.IsType<CPageBookTSt>(m_pMain.OpenMenu("Cashier", "Knjiga TST"));
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddBookTSt.m_pInstance), "dialog");
        CWndAddBookTSt pWnd = CWndAddBookTSt.m_pInstance;
        m_pMain.On(() =>
        {
            pWnd.m_pCompany.m_pValue = int.Parse(aPlace[0]);
            pWnd.m_pOffice.m_pValue = int.Parse(aPlace[1]);
            pWnd.m_pNotice.m_pValue = "Storitve TSt";
            pWnd.m_pOutputTaxPercent.m_pValue = 22m;
            pWnd.m_pTotal.m_pValue = 24.4m;
            return true;
        });
        Press(pWnd, Keys.F3);
        MainSession.WaitFor(() => MainSession.On(pWnd, () => pWnd.m_pDataGrid.Rows.Count == 1), "line in the dialog");
        Press(pWnd, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pWnd), "dialog closed");
        // The dialog keeps the computer and sequence of the document it stored, so the document is
        // looked up by them after the dialog closed.
        XmlElement pStored = m_pMain.Send("<GetDocuments iComputer=\"" + pWnd.m_iComputer + "\" iSequence=\"" + pWnd.m_iSequence + "\"/>")["Document"];
        Assert.Equal("7", pStored.GetAttribute("iType"));
        Assert.Equal("Storitve TSt", pStored.GetAttribute("sNotice"));

        // the book of the office: the receipt's service line, then the entry with the running total
        m_pMain.On(() =>
        {
            pBook.m_pCompany.m_pValue = int.Parse(aPlace[0]);
            pBook.m_pOffice.m_pValue = int.Parse(aPlace[1]);
            pBook.m_pRefresh.RaiseSubmit();
            return true;
        });
        // Two rows are expected: the receipt's service line and the manual entry.
        MainSession.WaitFor(() => MainSession.On(pBook, () => pBook.m_pDataGrid.Rows.Count == 2), "entries in the book");
        MainSession.On(pBook, () =>
        {
            Assert.Equal("R-TST", pBook.m_pDataGrid.Rows[0].Cells["sDocument"].Value);
            Assert.Equal(12.2m, pBook.m_pDataGrid.Rows[0].Cells["iTotal"].Value);
            Assert.Contains("Storitve TSt", (string)pBook.m_pDataGrid.Rows[1].Cells["sDescription"].Value);
            Assert.Equal(24.4m, pBook.m_pDataGrid.Rows[1].Cells["iTotal"].Value);
            // The running services total is 12.2 from the receipt plus 24.4 from the entry, which
            // gives 36.6.
            Assert.Equal(36.6m, pBook.m_pDataGrid.Rows[1].Cells["iServicesTotal"].Value);
            return true;
        });
        string sHtml = Printed();
        Assert.Contains("Storitve TSt", sHtml);
        Assert.Contains(">" + Money(36.6m) + "</td>", sHtml);
        // The goods line's 122 must appear nowhere in the printout.
        Assert.DoesNotContain(Money(122m), sHtml);

        // a period across two years is refused, and the book stays empty
        m_pMain.On(() => { pBook.m_pFromDate.Value = new DateTime(DateTime.Today.Year - 1, 12, 1); return true; });
        // Posted through BeginInvoke, because the refusal opens a modal message box that would
        // block a direct call on the UI thread.
        m_pMain.On(() => { pBook.BeginInvoke((Action)(() => pBook.m_pRefresh.RaiseSubmit())); return true; });
        Assert.Equal("Izpis knjige je mogoč le znotraj istega leta.", MessageBox());
        // After the refusal the grid holds no rows.
        MainSession.WaitFor(() => MainSession.On(pBook, () => pBook.m_pDataGrid.Rows.Count == 0), "empty book");
    }

    [Fact]
    public void TStEntryWithoutLinesIsRefused()
    {
        string[] aPlace = Place("TStErr");
        m_pMain.OpenMenu("Cashier", "Knjiga TST");
        m_pMain.Toolbar("Add");
        MainSession.WaitFor(() => MainSession.Shown(CWndAddBookTSt.m_pInstance), "dialog");
        CWndAddBookTSt pWnd = CWndAddBookTSt.m_pInstance;
        m_pMain.On(() =>
        {
            pWnd.m_pCompany.m_pValue = int.Parse(aPlace[0]);
            pWnd.m_pOffice.m_pValue = int.Parse(aPlace[1]);
            // Only the VAT rate is set, with no value for the services, so F3 refuses the line.
            pWnd.m_pOutputTaxPercent.m_pValue = 22m;
            return true;
        });
        Press(pWnd, Keys.F3);
        Assert.Equal("Vrednost storitev ni vnesena.", MessageBox());
        Press(pWnd, Keys.F12);
        Assert.Equal("Ni vnosov.", MessageBox());
        Press(pWnd, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pWnd), "dialog closed");
        // No type-7 document exists for this office, so the refusals stored nothing.
        Assert.Null(m_pMain.Send("<GetDocuments iType=\"7\" iOffice=\"" + aPlace[1] + "\"/>")["Document"]);
    }
}
