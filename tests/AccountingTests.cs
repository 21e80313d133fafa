/*
 * Fills the accounting rows through the service, then drives the export page: Refresh reads the
 * period and account and returns the grid as text lines, so each test compares plain strings.
 * Postings of type 1 show under debit and those of type 2 under credit, and an empty cell joins as
 * nothing. The second test checks an empty period and that exporting with the first entry of the
 * type list chosen is refused with a message.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The export to accounting page (Nastavitve → Izvoz v rač.): the service's Accounting rows of the
// chosen period and account in the grid (debit/credit by iAccountType), an empty period, and the
// export without a type chosen. The SAOP export writes nothing: the tree defines no layout for it.
[Collection("Main")]
public class AccountingTests : MainTests
{
    public AccountingTests(MainSession pMain) : base(pMain)
    {
    }

    void AddPosting(string sDocument, string pCreated, string sAccount, int iAccountType, string iValue)
    {
        // Every posting gets the same cost centre, partner and a description made from its
        // document number.
        m_pMain.Send("<AddAccounting sDocument=\"" + sDocument + "\" pCreated=\"" + pCreated + "\" sCostCenter=\"MP1\" sAccount=\"" + sAccount + "\" iAccountType=\"" + iAccountType + "\" iValue=\"" + iValue + "\" sDescription=\"Račun " + sDocument + "\" sPartnerCipher=\"K7\" sPartnerTitle=\"Kupec d.o.o.\"/>");
    }

    // Opens the page, sets the period and account, presses Refresh and returns the grid's rows as
    // "document|account|debit|credit".
    List<string> Refresh(CPageAccounting pPage, DateTime pFrom, DateTime pTo, string sAccount)
    {
        // The fields are set, Refresh is raised and the grid is read in one call, so the rows must
        // be there when the submit returns.
        return MainSession.On(pPage, () =>
        {
            pPage.m_pFromDate.Value = pFrom;
            pPage.m_pToDate.Value = pTo;
            pPage.m_pAccount.Text = sAccount;
            pPage.m_pRefresh.RaiseSubmit();
            List<string> aRows = new List<string>();
            foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                aRows.Add(pRow.Cells["sDocument"].Value + "|" + pRow.Cells["sAccount"].Value + "|" + pRow.Cells["iDebit"].Value + "|" + pRow.Cells["iCredit"].Value);
            return aRows;
        });
    }

    [Fact]
    public void PostingsOfThePeriodAndAccountAreShown()
    {
        AddPosting("RAC-7201", "2031-03-05T10:00:00", "1200", 1, "122.00");
        AddPosting("RAC-7201", "2031-03-05T10:00:00", "7600", 2, "100.00");
        AddPosting("RAC-7201", "2031-03-05T10:00:00", "2600", 2, "22.00");
        AddPosting("RAC-7202", "2031-04-01T09:00:00", "1200", 1, "50.00");
        CPageAccounting pPage = Assert.IsType<CPageAccounting>(m_pMain.OpenMenu("Settings", "Izvoz v rač."));

        List<string> aRows = Refresh(pPage, new DateTime(2031, 3, 1), new DateTime(2031, 3, 31), "");
        // The rows are sorted because their order in the grid is not part of the check.
        aRows.Sort();
        // The fourth posting falls in the following month and stays out; each row fills only its
        // debit or its credit.
        Assert.Equal(new[] { "RAC-7201|1200|122.00|", "RAC-7201|2600||22.00", "RAC-7201|7600||100.00" }, aRows);

        // With the account 7600 entered only its credit row is left.
        Assert.Equal(new[] { "RAC-7201|7600||100.00" }, Refresh(pPage, new DateTime(2031, 3, 1), new DateTime(2031, 3, 31), "7600"));
    }

    [Fact]
    public void EmptyPeriodAndExportWithoutType()
    {
        CPageAccounting pPage = Assert.IsType<CPageAccounting>(m_pMain.OpenMenu("Settings", "Izvoz v rač."));
        Assert.Empty(Refresh(pPage, new DateTime(2031, 2, 1), new DateTime(2031, 2, 28), ""));

        // Queued so the test thread is free to find the message box the export opens.
        pPage.BeginInvoke((Action)(() => { pPage.m_pExportType.SelectedIndex = 0; pPage.m_pExport.RaiseSubmit(); }));
        Form pBox = null;
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form p in Application.OpenForms)
                if (p.GetType().Name.Contains("MessageBox") && p.Visible)
                    return p;
            return (Form)null;
        })) != null, "error box");
        string sText = m_pMain.On(() =>
        {
            FieldInfo pField = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            // A box without the private text field falls back to its window title.
            string s = pField == null ? pBox.Text : pField.GetValue(pBox) as string;
            pBox.Close();
            return s;
        });
        Assert.Equal("Tip izvoza ni izbran.", sText);
    }
}
