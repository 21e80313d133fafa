/*
 * Drives the event archive page through the shared session. Events are stored on the service with
 * AddArchive, the page is opened from the Settings menu, and the grid's sEvent column is read on
 * the UI thread to see which events it shows. Each stored event gets a unique name, so tests
 * sharing the service only look for their own rows. The page reloads in the background after a
 * filter change or a refresh, so checks poll with WaitFor until the grid settles.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

// The event archive page (Nastavitve → Arhiv dogodkov): the archived events stored on the service for
// the chosen period and table.
[Collection("Main")]
public class ArchiveTests : MainTests
{
    public ArchiveTests(MainSession pMain) : base(pMain)
    {
    }

    // The sEvent values the page's grid shows.
    static List<string> Events(CPageArchive pPage)
    {
        return MainSession.On(pPage, () =>
        {
            List<string> aEvents = new List<string>();
            // While the grid has no sEvent column the list stays empty, because the cell lookup
            // would otherwise throw; WaitFor can then keep polling.
            if (pPage.m_pDataGrid.Columns.Contains("sEvent"))
                foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                    aEvents.Add(pRow.Cells["sEvent"].Value as string);
            return aEvents;
        });
    }

    string Store(string sTable, DateTime pCreated)
    {
        // The table name followed by a GUID in N format (32 hex digits, no dashes) makes every
        // event distinct across tests and runs.
        string sEvent = sTable + "-" + Guid.NewGuid().ToString("N");
        m_pMain.Send("<AddArchive sTable=\"" + sTable + "\" sEvent=\"" + sEvent + "\" pCreated=\"" + pCreated.ToString("yyyy-MM-ddTHH:mm:ss") + "\"/>");
        return sEvent;
    }

    [Fact]
    public void ArchiveShowsEventsOfPeriodAndTable()
    {
        DateTime pNow = DateTime.Now;
        string sUnits = Store("TUnits", new DateTime(pNow.Year, pNow.Month, 1, 8, 0, 0));
        string sItems = Store("TItems", new DateTime(pNow.Year, pNow.Month, 1, 9, 0, 0));
        // Dated in January of last year, so the page, which shows this month's events, must leave
        // it out.
        string sOld = Store("TUnits", new DateTime(pNow.Year - 1, 1, 5, 9, 0, 0));

        CPageArchive pPage = Assert.IsType<CPageArchive>(m_pMain.OpenMenu("Settings", "Arhiv dogodkov"));
        // Polls for the TItems event first, because the grid fills only after the page's load
        // completes.
        MainSession.WaitFor(() => Events(pPage).Contains(sItems), "events of this month");
        Assert.Contains(sUnits, Events(pPage));
        Assert.DoesNotContain(sOld, Events(pPage));

        // choosing a table shows only its events
        MainSession.On(pPage, () =>
        {
            // The combo items are matched by their value, not their text. If several items match,
            // the last one is selected; if none matches, the selection stays as it was.
            for (int i = 0; i < pPage.m_pTable.Items.Count; i++)
                if ((pPage.m_pTable.Items[i] as CComboBoxItem).m_pValue as string == "TUnits")
                    pPage.m_pTable.SelectedIndex = i;
            return true;
        });
        // The grid reloads after the selection changes, so the check waits until the other table's
        // event is gone.
        MainSession.WaitFor(() => !Events(pPage).Contains(sItems), "events of TUnits");
        Assert.Contains(sUnits, Events(pPage));
    }

    [Fact]
    public void RefreshIsIgnoredWhileAnotherPageIsShown()
    {
        CPageArchive pPage = Assert.IsType<CPageArchive>(m_pMain.OpenMenu("Settings", "Arhiv dogodkov"));
        // the events of the table chosen there (the page keeps its filter)
        string sTable = MainSession.On(pPage, () => pPage.m_pTable.m_pValue as string) ?? "TItems";
        // The event is stored after the page opened, so only a refresh can bring it into the grid.
        string sFirst = Store(sTable, DateTime.Now);
        MainSession.On(pPage, () => { pPage.OnSubmit(pPage.m_pRefresh, EventArgs.Empty); return true; });
        MainSession.WaitFor(() => Events(pPage).Contains(sFirst), "refreshed archive");

        string sSecond = Store(sTable, DateTime.Now);
        m_pMain.OpenMenu("Settings", "Uporabniki");
        // The Uporabniki page is now in front. The refresh submitted directly to the archive page
        // must not reload it, so the event stored after the last reload stays absent.
        MainSession.On(pPage, () => { pPage.OnSubmit(pPage.m_pRefresh, EventArgs.Empty); return true; });
        Assert.DoesNotContain(sSecond, Events(pPage));
    }
}
