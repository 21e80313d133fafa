using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The books of the cash register's documents (Blagajna → Kontrolni trak, Knjiga I-RAČ, Arhiv
// računov): receipts stored on the service show in the grid, in the printed book and in the
// archive export; an empty period gives an empty book, an export without a type is refused.
[Collection("Main")]
public class BooksTests : MainTests
{
    public BooksTests(MainSession pMain) : base(pMain)
    {
    }

    string Add(string sCommand, string sRow)
    {
        return m_pMain.Send(sCommand)[sRow].GetAttribute("i" + sRow);
    }

    // A company with an office and a cash register; returns the company, sets the cash register.
    string Company(string sName, out string sOffice, out string sCashier)
    {
        string sCompany = Add("<AddCompany sTitle=\"" + sName + "\" sCountry=\"SI\" sId=\"12345678\"/>", "Company");
        sOffice = Add("<AddOffice sTitle=\"" + sName + " PE\" iCompany=\"" + sCompany + "\"/>", "Office");
        sCashier = Add("<AddCashier sTitle=\"" + sName + " BL\" sId=\"BL7\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\"/>", "Cashier");
        return sCompany;
    }

    // A booked receipt of one line: 2 x sCipher at the price with the VAT rate, paid in cash.
    void Receipt(string sCompany, string sOffice, string sCashier, string sDocument, string sCipher, decimal iPrice, decimal iTax, string sPartner)
    {
        decimal iTotal = 2 * iPrice;
        decimal iNett = Math.Round(iTotal / (1 + iTax / 100), 2);
        string s = (iTotal).ToString(System.Globalization.CultureInfo.InvariantCulture);
        m_pMain.Send("<AddDocument iType=\"1\" iStatus=\"3\" bBooked=\"true\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\" iCashier=\"" + sCashier +
            "\" sDocument=\"" + sDocument + "\" pCreated=\"2026-03-02T10:15:00\" iTotal=\"" + s + "\" iTotalNett=\"" + Inv(iNett) + "\">" + (sPartner ?? "") +
            "<Item iItem=\"1\" sCipher=\"" + sCipher + "\" sTitle=\"Artikel " + sCipher + "\" sUnit=\"kos\" iAmount=\"2\" iValue=\"" + Inv(iPrice) + "\" iOriginalValue=\"" + Inv(iPrice) +
            "\" iOutputTaxPercent=\"" + Inv(iTax) + "\" iOutputTaxTotal=\"" + Inv(iTotal - iNett) + "\" iTotalNett=\"" + Inv(iNett) + "\" iTotal=\"" + s + "\" iDiscountTotal=\"0\"/>" +
            "<Payment iPayment=\"1\" iType=\"0\" sTitle=\"Gotovina\" iValue=\"" + s + "\"/></AddDocument>");
    }

    static string Inv(decimal i)
    {
        return i.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    // Chooses the company and the period of March 2, 2026 (or another day) on a book page.
    void Filter(Control pPage, CComboBox pCompany, CDateTimePicker pFrom, CDateTimePicker pTo, string sCompany, DateTime pDay)
    {
        MainSession.On(pPage, () => { pCompany.m_pValue = int.Parse(sCompany); pFrom.Value = pDay; pTo.Value = pDay; return true; });
    }

    string Preview()
    {
        m_pMain.Toolbar("Print");
        CWndPrintPreview pWnd = null;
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
        Receipt(sCompany, sOffice, sCashier, "KT-1", "KT1", 6.10m, 22m, "<Partner iPartner=\"9\" sCipher=\"P9\" sTitle=\"Kupec Trak\" sId=\"SI99999999\" iStatus=\"1\"/>");

        CPageControllingTrack pPage = Assert.IsType<CPageControllingTrack>(m_pMain.OpenMenu("Cashier", "Kontrolni trak"));
        Filter(pPage, pPage.m_pCompany, pPage.m_pFromDate, pPage.m_pToDate, sCompany, new DateTime(2026, 3, 2));
        m_pMain.Window.BeginInvoke((Action)(() => pPage.m_pRefresh.RaiseSubmit()));
        MainSession.WaitFor(() => MainSession.On(pPage, () => pPage.m_pDataGrid.Rows.Count > 0), "receipt on the tape");
        MainSession.On(pPage, () =>
        {
            Assert.Equal(1, pPage.m_pDataGrid.Rows.Count);
            DataGridViewRow pRow = pPage.m_pDataGrid.Rows[0];
            Assert.Equal("KT-1", pRow.Cells["sDocument"].Value);
            Assert.Equal("Kupec Trak", pRow.Cells["sPartnerTitle"].Value);
            Assert.Equal(12.20m, pRow.Cells["iTotal"].Value);
            Assert.Equal(10m, pRow.Cells["iTotalNett"].Value);
            return true;
        });

        string sHtml = Preview();
        Assert.Contains("<td>KT-1</td><td>02.03.2026</td><td>Račun</td><td>P9</td><td>Kupec Trak</td><td>SI99999999</td>", sHtml);
        Assert.Contains(12.20m.ToString("N2"), sHtml);
    }

    [Fact]
    public void BookReceiptsSeparatesNonTaxableBuyers()
    {
        string sOffice, sCashier;
        string sCompany = Company("Knjiga d.o.o.", out sOffice, out sCashier);
        Receipt(sCompany, sOffice, sCashier, "IR-1", "IR1", 6.10m, 22m, "<Partner iPartner=\"8\" sCipher=\"P8\" sTitle=\"Zavezanec d.o.o.\" sId=\"SI88888888\" iStatus=\"1\"/>");
        Receipt(sCompany, sOffice, sCashier, "IR-2", "IR2", 5.00m, 9.5m, null);

        CPageBookReceipts pPage = Assert.IsType<CPageBookReceipts>(m_pMain.OpenMenu("Cashier", "Knjiga I-RAČ"));
        Filter(pPage, pPage.m_pCompany, pPage.m_pFromDate, pPage.m_pToDate, sCompany, new DateTime(2026, 3, 2));
        CCheckBox pSeparate = pPage.m_pBookReceiptsOptions["bSeperateNonTaxable"] as CCheckBox;
        MainSession.On(pPage, () => { pSeparate.Checked = true; return true; });
        m_pMain.Window.BeginInvoke((Action)(() => pPage.m_pRefresh.RaiseSubmit()));
        MainSession.WaitFor(() => MainSession.On(pPage, () => pPage.m_pDataGrid.Rows.Count == 2), "two receipts in the book");
        Assert.Equal(new object[] { "IR-1", "IR-2" }, MainSession.On(pPage, () => new object[] { pPage.m_pDataGrid.Rows[0].Cells["sDocument"].Value, pPage.m_pDataGrid.Rows[1].Cells["sDocument"].Value }));

        string sHtml = Preview();
        MainSession.On(pPage, () => { pSeparate.Checked = false; return true; });
        int iTaxable = sHtml.IndexOf("<b>DDV zavezanci</b>"), iNonTaxable = sHtml.IndexOf("<b>Ne DDV zavezanci</b>");
        Assert.True(iTaxable >= 0 && iNonTaxable > iTaxable);
        Assert.InRange(sHtml.IndexOf("<td>IR-1</td>"), iTaxable, iNonTaxable);
        Assert.True(sHtml.IndexOf("<td>IR-2</td>") > iNonTaxable);
        Assert.Contains("<tr><td>22 %</td><td align=\"right\">" + 10m.ToString("N2") + "</td><td align=\"right\">" + 2.20m.ToString("N2") + "</td>", sHtml);
    }

    [Fact]
    public void ArchiveReceiptsExportedForDurs()
    {
        string sOffice, sCashier;
        string sCompany = Company("Arhiv d.o.o.", out sOffice, out sCashier);
        Receipt(sCompany, sOffice, sCashier, "AR-1", "AR1", 5.00m, 9.5m, null);

        CPageBookArchiveReceipts pPage = Assert.IsType<CPageBookArchiveReceipts>(m_pMain.OpenMenu("Cashier", "Arhiv računov"));
        Filter(pPage, pPage.m_pCompany, pPage.m_pFromDate, pPage.m_pToDate, sCompany, new DateTime(2026, 3, 2));
        MainSession.On(pPage, () => { pPage.m_pExportType.m_pValue = CPageBookArchiveReceipts.PrintType.ExportDurs; return true; });

        string sFolder = StandIns.TempFolder("wrxdurs");
        m_pMain.Window.BeginInvoke((Action)(() => pPage.m_pExport.RaiseSubmit()));
        Form pForm = OpenForm("DialogForm", "save dialog");
        m_pMain.On(() =>
        {
            BindingFlags eFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            FileDialog pDialog = (FileDialog)pForm.GetType().GetField("owner", eFlags).GetValue(pForm);
            ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", eFlags).GetValue(pDialog)).Text = Path.Combine(sFolder, "glave.txt");
            typeof(FileDialog).GetMethod("OnClickOpenSaveButton", eFlags).Invoke(pDialog, new object[] { null, EventArgs.Empty });
            return true;
        });
        string sItems = Path.Combine(sFolder, "postavke.txt");
        MainSession.WaitFor(() => File.Exists(sItems) && new FileInfo(sItems).Length > 0, "exported archive");

        string[] aHeaders = File.ReadAllLines(Path.Combine(sFolder, "glave.txt"));
        Assert.Equal("DavSt;RacSt;RacDat;RacUra;PEId;BlagId;Kupec;ISZaDDV;RacZnesek;Rac95DDV;Rac22DDV;PlacGot;PlacKart;PlacOstalo;SpremDat;SpremUra;SpremSt;SpremId;SpremRazlog;SpremUpor;SpremOseba;RacOpombe;TipDokumenta", aHeaders[0]);
        Assert.Equal("12345678;AR-1;02.03.2026;10:15:00;" + sOffice + ";BL7;;;10.00;0.87;0.00;10.00;0.00;0.00;;;;;;;;;0", aHeaders[1]);
        string[] aItems = File.ReadAllLines(sItems);
        Assert.Equal(2, aItems.Length);
        Assert.Equal("12345678;AR-1;02.03.2026;" + sOffice + ";BL7;1;AR1;Artikel AR1;2.00;kos;5.00;0.87;0.00;;;0", aItems[1]);
    }

    [Fact]
    public void EmptyPeriodGivesEmptyBookAndExportNeedsType()
    {
        string sOffice, sCashier;
        string sCompany = Company("Prazno d.o.o.", out sOffice, out sCashier);
        Receipt(sCompany, sOffice, sCashier, "PR-1", "PR1", 3.00m, 22m, null);

        CPageBookReceipts pPage = Assert.IsType<CPageBookReceipts>(m_pMain.OpenMenu("Cashier", "Knjiga I-RAČ"));
        Filter(pPage, pPage.m_pCompany, pPage.m_pFromDate, pPage.m_pToDate, sCompany, new DateTime(2026, 2, 2));
        string sHtml = Preview();
        Assert.DoesNotContain("PR-1", sHtml);
        Assert.Contains("<tr><td colspan=\"6\"><b>Skupaj</b></td><td align=\"right\"><b>" + 0m.ToString("N2") + "</b></td>", sHtml);
        Assert.Equal(0, MainSession.On(pPage, () => pPage.m_pDataGrid.Rows.Count));

        m_pMain.Window.BeginInvoke((Action)(() => pPage.m_pExport.RaiseSubmit()));
        Form pBox = OpenForm("MessageBox", "error box");
        string sText = m_pMain.On(() =>
        {
            FieldInfo pField = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            string s = pField == null ? pBox.Text : pField.GetValue(pBox) as string;
            pBox.Close();
            return s;
        });
        Assert.Equal("Tip izvoza ni izbran.", sText);
    }
}
