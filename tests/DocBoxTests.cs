/*
 * Tests the e-document settings page and the e-SLOG export from the receipt book, all through the
 * shared MainSession. Invoice creates a company, office, cashier, partner and one booked invoice
 * with m_pMain.Send. Export sets the book page's company, day and export type, then posts the
 * export. The export ends in a modal box, so ErrorBox finds that box among Application.OpenForms,
 * reads its text by reflection and closes it. The test switches m_pEnabled on before checking the
 * folder containers and switches it off again at the end, so later tests in the collection see it
 * off.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// e-Documents (Nastavitve → e-Dokumenti, Blagajna → Knjiga I-RAČ export e-SLOG): the export folders
// (UJP, Halcom, Panteon, Panteon RAC) are the licence modules TS_DocBox_*, which the licence
// stand-in refuses, so they stay hidden and the e-SLOG export of an invoice is refused without a
// folder.
[Collection("Main")]
public class DocBoxTests : MainTests
{
    /// <summary>
    /// Tests in the "Main" collection never run in parallel with each other, which matters because
    /// they all drive one program window.
    /// </summary>
    public DocBoxTests(MainSession pMain) : base(pMain)
    {
    }

    // A company (issuer) with bank data, a buyer and a booked invoice of one line: 2 x 6.10 at 22 %.
    string Invoice(string sDocument)
    {
        // The country is added first because the company and the partner both name sCountry SI.
        m_pMain.Send("<AddCountry sCountry=\"SI\" sTitle=\"Slovenija\"/>");
        // Each Send answers with an element whose child, here Region, carries the new row's id as
        // an attribute.
        string sRegion = m_pMain.Send("<AddRegion sTitle=\"Regija e\" sCurrency=\"EUR\"/>")["Region"].GetAttribute("iRegion");
        // The company id is both what Invoice returns and what Export puts into the book page's
        // company field.
        string sCompany = m_pMain.Send("<AddCompany sTitle=\"Izdajatelj d.o.o.\" sAddress=\"Glavna 1\" sPost=\"1000\" sCity=\"Ljubljana\" sCountry=\"SI\" sId=\"SI12345679\" iStatus=\"1\" sRegisterNumber=\"1234567000\" sBankAccount=\"SI74029000000001234\" sBankBic=\"LJBASI2X\"/>")["Company"].GetAttribute("iCompany");
        string sOffice = m_pMain.Send("<AddOffice sTitle=\"Izdajatelj PE\" iCompany=\"" + sCompany + "\" iRegion=\"" + sRegion + "\"/>")["Office"].GetAttribute("iOffice");
        string sCashier = m_pMain.Send("<AddCashier sTitle=\"Izdajatelj BL\" sId=\"BL8\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\"/>")["Cashier"].GetAttribute("iCashier");
        string sPartner = m_pMain.Send("<AddPartner sCipher=\"K1\" sTitle=\"Kupec d.d.\" sAddress=\"Stranska 2\" sPost=\"2000\" sCity=\"Maribor\" sCountry=\"SI\" sId=\"SI76543218\" iStatus=\"1\" sBankAccount=\"SI40061000000005678\" sBankBic=\"BAKOSI2X\"/>")["Partner"].GetAttribute("iPartner");
        // The totals agree with each other: 2 x 6.10 gives 12.20 gross, and 10 nett plus 22 % tax
        // (2.20) gives the same 12.20. The creation day is the one Export uses for both bounds, so
        // this invoice lies inside the exported range.
        m_pMain.Send("<AddDocument iType=\"1\" iStatus=\"3\" bBooked=\"true\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\" iCashier=\"" + sCashier +
            "\" sDocument=\"" + sDocument + "\" pCreated=\"2026-04-07T09:30:00\" iTotal=\"12.20\" iTotalNett=\"10\" iPartner=\"" + sPartner + "\">" +
            "<Partner iPartner=\"" + sPartner + "\" sCipher=\"K1\" sTitle=\"Kupec d.d.\" sId=\"SI76543218\" iStatus=\"1\"/>" +
            "<Item iItem=\"1\" sCipher=\"ES1\" sTitle=\"Storitev ES\" sUnit=\"kos\" iAmount=\"2\" iValue=\"6.10\" iOriginalValue=\"6.10\" iOutputTaxPercent=\"22\" iOutputTaxTotal=\"2.20\" iTotalNett=\"10\" iTotal=\"12.20\" iDiscountTotal=\"0\"/>" +
            "<Payment iPayment=\"1\" iType=\"0\" sTitle=\"Gotovina\" iValue=\"12.20\"/></AddDocument>");
        return sCompany;
    }

    // Chooses the company and April 7, 2026 on Knjiga I-RAČ and starts the e-SLOG export.
    void Export(string sCompany)
    {
        // IsType fails the test if the menu opens any page other than the receipt book, and
        // otherwise returns it typed.
        CPageBookReceipts pPage = Assert.IsType<CPageBookReceipts>(m_pMain.OpenMenu("Cashier", "Knjiga I-RAČ"));
        MainSession.On(pPage, () =>
        {
            pPage.m_pCompany.m_pValue = int.Parse(sCompany);
            // Both bounds get the same day, so only the invoice's day is exported.
            pPage.m_pFromDate.Value = pPage.m_pToDate.Value = new DateTime(2026, 4, 7);
            pPage.m_pExportType.m_pValue = CPageBookReceipts.PrintType.ExportESlog;
            return true;
        });
        // The export is posted with BeginInvoke instead of being run in a blocking call, because
        // it ends in a modal box that would hold the call until closed; ErrorBox waits for that
        // box instead.
        m_pMain.Window.BeginInvoke((Action)(() => pPage.m_pExport.RaiseSubmit()));
        // The book page is shared with the other tests: no export type is chosen afterwards.
        m_pMain.Window.BeginInvoke((Action)(() => pPage.m_pExportType.m_pValue = null));
    }

    /// <summary>
    /// Waits for a visible form whose type name contains MessageBox and returns its message,
    /// closing it. Its private msgbox_text field holds the message; if that field does not exist,
    /// the form's Text is used instead.
    /// </summary>
    string ErrorBox()
    {
        Form pBox = null;
        // WaitFor repeats the lookup until it returns a form; the assignment inside keeps the form
        // that was found.
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form p in Application.OpenForms)
                if (p.GetType().Name.Contains("MessageBox") && p.Visible)
                    return p;
            return (Form)null;
        })) != null, "error box");
        return m_pMain.On(() =>
        {
            FieldInfo pField = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            string s = pField == null ? pBox.Text : pField.GetValue(pBox) as string;
            // Closing the box releases the export's handler that is waiting on it.
            pBox.Close();
            return s;
        });
    }

    [Fact]
    public void LicensedFoldersStayHiddenAndExportNeedsAFolder()
    {
        CPageDocBoxSettings pSettings = Assert.IsType<CPageDocBoxSettings>(m_pMain.OpenMenu("Settings", "e-Dokumenti"));
        MainSession.On(pSettings, () => { pSettings.m_pEnabled.Checked = true; return true; });
        // The four flags follow the order of the containers listed below; all must be false even
        // with the feature enabled.
        Assert.Equal(new[] { false, false, false, false }, MainSession.On(pSettings, () => new[] {
            pSettings.m_pLayout["pUjpContainer"].m_bVisible, pSettings.m_pLayout["pHalcomFileContainer"].m_bVisible,
            pSettings.m_pLayout["pPanteonFileContainer"].m_bVisible, pSettings.m_pLayout["pPanteonRacFileContainer"].m_bVisible }));

        Export(Invoice("ES-2026-1"));
        // The invoice itself is complete, yet the export stops at the missing folder with this
        // exact text.
        Assert.Equal("Mapa za shranjevanje datotek ni nastavljena.", ErrorBox());
        // Turned off again because the options are shared with the rest of the collection.
        MainSession.On(pSettings, () => { pSettings.m_pEnabled.Checked = false; return true; });
    }
}
