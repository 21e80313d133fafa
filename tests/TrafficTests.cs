/*
 * Stores finished documents through the service and checks two report pages against them: the
 * sales-by-item grid with its print preview, and the errors grid. AddDocument and Item build the
 * XML request by joining strings. RefreshTraffic and RefreshErrors open a page, set the period and
 * run its refresh, and each test then reads the grid inside MainSession.On. The stored documents
 * fall in May and June, while the empty-period tests ask for February and January.
 */
using System;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Reports of the stored documents: sales by item (Blagajna → Po artiklih) sums the receipts' items of
// the period, the errors page (Zaloga → Napake) lists the document items the service marked faulty.
[Collection("Main")]
public class TrafficTests : MainTests
{
    public TrafficTests(MainSession pMain) : base(pMain)
    {
    }

    void AddDocument(string sType, string sDate, string sItems)
    {
        // sDocument is T16- followed by the date, the same text the errors grid is later checked
        // to show. Computer 1 and status 3 are fixed for every document.
        m_pMain.Send("<AddDocument iComputer=\"1\" iType=\"" + sType + "\" iStatus=\"3\" sDocument=\"T16-" + sDate + "\" pCreated=\"" + sDate + "\">" + sItems + "</AddDocument>");
    }

    static string Item(string sItem, string sCipher, string sTitle, string sAmount, string sTotal, string sExtra)
    {
        // sExtra is inserted raw inside the tag, so it must begin with a space, as the
        // sErrorMessage attribute does. iTotalNett and iTotal get the same value.
        return "<Item iItem=\"" + sItem + "\" sCipher=\"" + sCipher + "\" sTitle=\"" + sTitle + "\" sUnit=\"kos\" iAmount=\"" + sAmount + "\" iTotalNett=\"" + sTotal + "\" iTotal=\"" + sTotal + "\"" + sExtra + "/>";
    }

    CPageItemsTraffic RefreshTraffic(DateTime pFrom, DateTime pTo)
    {
        CPageItemsTraffic pPage = Assert.IsType<CPageItemsTraffic>(m_pMain.OpenMenu("Cashier", "Po artiklih"));
        MainSession.On(pPage, () =>
        {
            // The period and the bItems option are set before the refresh is raised.
            pPage.m_pFromDate.Value = pFrom;
            pPage.m_pToDate.Value = pTo;
            ((CCheckBox)pPage.m_pItemsTrafficOptions["bItems"]).Checked = true;
            // The DataSource is cleared first, so the wait below can only end once this refresh
            // has put a new DataTable into the grid.
            pPage.m_pDataGrid.DataSource = null;
            pPage.m_pRefresh.RaiseSubmit();
            return true;
        });
        MainSession.WaitFor(() => MainSession.On(pPage, () => pPage.m_pDataGrid.DataSource is DataTable), "report in the grid");
        return pPage;
    }

    [Fact]
    public void ItemsTrafficSumsReceiptsPerItem()
    {
        // Two receipts in May: T16A sells 2 for 4 and then 3 for 6, and T16B sells 1 for 3.
        AddDocument("1", "2019-05-10T10:00:00", Item("916001", "T16A", "Traffic jabolko", "2", "4", "") + Item("916002", "T16B", "Traffic hruška", "1", "3", ""));
        AddDocument("1", "2019-05-20T11:00:00", Item("916001", "T16A", "Traffic jabolko", "3", "6", ""));

        CPageItemsTraffic pPage = RefreshTraffic(new DateTime(2019, 5, 1), new DateTime(2019, 5, 31, 23, 59, 59));
        MainSession.On(pPage, () =>
        {
            DataTable pTable = (DataTable)pPage.m_pDataGrid.DataSource;
            // There is one row per item. T16A sums to amount 2 + 3 = 5 and total 4 + 6 = 10, and
            // T16B to amount 1.
            Assert.Equal(2, pTable.Rows.Count);
            DataRow pApple = pTable.Select("sCipher = 'T16A'")[0];
            Assert.Equal(5m, pApple["iAmount"]);
            Assert.Equal(10m, pApple["iTotal"]);
            Assert.Equal(1m, pTable.Select("sCipher = 'T16B'")[0]["iAmount"]);
            return true;
        });

        // the print preview shows the same sums
        m_pMain.Toolbar("Print");
        CWndPrintPreview pWnd = null;
        // pWnd is assigned inside the condition, so it holds the preview instance once it is
        // shown.
        MainSession.WaitFor(() => MainSession.Shown(pWnd = CWndPrintPreview.m_pInstance), "print preview");
        string sHtml = MainSession.On(pWnd, () =>
        {
            BindingFlags eFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            // The preview's HTML is produced by calling its private callback on its private data,
            // both read by reflection, so the text is checked without printing.
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pWnd);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pWnd)).ToString();
        });
        // The amount is formatted N4 and the grand total N2 in the current culture, built the same
        // way as the report. 13 is the sum of totals 4 + 6 + 3.
        Assert.Contains("<td>T16A</td><td>Traffic jabolko</td><td>kos</td><td align=\"right\">" + 5m.ToString("N4") + "</td>", sHtml);
        Assert.Contains("<b>" + 13m.ToString("N2") + "</b>", sHtml);
        MainSession.SubmitShortcut(pWnd, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pWnd), "preview closed");
    }

    [Fact]
    public void ItemsTrafficEmptyPeriodHasNoRows()
    {
        CPageItemsTraffic pPage = RefreshTraffic(new DateTime(2019, 2, 1), new DateTime(2019, 2, 28, 23, 59, 59));
        // No document of these tests falls in February, so the DataTable that RefreshTraffic
        // waited for has no rows.
        Assert.Equal(0, MainSession.On(pPage, () => ((DataTable)pPage.m_pDataGrid.DataSource).Rows.Count));
    }

    CPageErrors RefreshErrors(DateTime pFrom, DateTime pTo)
    {
        CPageErrors pPage = Assert.IsType<CPageErrors>(m_pMain.OpenMenu("Stock", "Napake"));
        MainSession.On(pPage, () =>
        {
            pPage.m_pFromDate.Value = pFrom;
            pPage.m_pToDate.Value = pTo;
            // Unlike RefreshTraffic, this returns without waiting for the grid to fill.
            pPage.m_pRefresh.RaiseSubmit();
            return true;
        });
        return pPage;
    }

    [Fact]
    public void ErrorsListFaultyDocumentItem()
    {
        // A type 2 document with two items, of which only T16E carries sErrorMessage.
        AddDocument("2", "2019-06-12T09:00:00", Item("916003", "T16E", "Traffic napaka", "4", "8", " sErrorMessage=\"Negativna zaloga\"") + Item("916004", "T16F", "Traffic brez napake", "1", "2", ""));

        CPageErrors pPage = RefreshErrors(new DateTime(2019, 6, 1), new DateTime(2019, 6, 30, 23, 59, 59));
        MainSession.WaitFor(() => MainSession.On(pPage, () => pPage.m_pDataGrid.Rows.Count > 0), "error in the grid");
        MainSession.On(pPage, () =>
        {
            // Exactly one row: the item without an error message is not listed.
            Assert.Equal(1, pPage.m_pDataGrid.Rows.Count);
            DataGridViewRow pRow = pPage.m_pDataGrid.Rows[0];
            Assert.Equal("T16-2019-06-12T09:00:00", pRow.Cells["sDocument"].Value);
            Assert.Equal("T16E", pRow.Cells["sItemCipher"].Value);
            Assert.Equal(4m, pRow.Cells["iAmount"].Value);
            Assert.Equal("Negativna zaloga", pRow.Cells["sErrorMessage"].Value);
            return true;
        });
    }

    [Fact]
    public void ErrorsEmptyPeriodHasNoRows()
    {
        CPageErrors pPage = RefreshErrors(new DateTime(2019, 1, 1), new DateTime(2019, 1, 31, 23, 59, 59));
        Assert.Equal(0, MainSession.On(pPage, () => pPage.m_pDataGrid.Rows.Count));
    }
}
