/*
 * Drives the buyer statistics and subscription items pages the way a user would. Actions are
 * posted or run on the window's thread, MainSession.WaitFor polls until the tree or grid shows
 * their effect, and the stored state is checked with XML requests through m_pMain.Send. When a
 * menu item opens a modal window, Menu must come before Input or MessageBox: the click is posted
 * without waiting, so the test thread stays free to find and answer that window. Node and Rows
 * read controls only on the UI thread, and AddDocument stores documents straight on the service.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The buyer statistics page (Šifranti → Statistika kupcev): a statistic and a preset value added,
// changed and deleted through the tree's context menu; the subscription items page (Nastavitve →
// Naročniški artikli): the subscription items of the stored documents, filtered by partner.
[Collection("Main")]
public class BuyerStatsTests : MainTests
{
    /// <summary>
    /// The session comes from the Main collection and is passed on to MainTests unchanged.
    /// </summary>
    public BuyerStatsTests(MainSession pMain) : base(pMain)
    {
    }

    // Clicks the context menu item sName (sParent: the submenu holding it) on the window's thread.
    static void Menu(CPageBuyerStats pPage, string sName, string sParent = null)
    {
        // BeginInvoke rather than a blocking call, because PerformClick may open a modal input
        // window or message box, and waiting on it here would hold the test until that window
        // closed.
        pPage.BeginInvoke((Action)(() =>
        {
            // Items inside a submenu are looked up through the parent's DropDownItems, because
            // m_pMenu.Items holds only the top level; a name not found gives null, and
            // PerformClick then throws on the UI thread.
            ToolStripItem pItem = sParent == null ? pPage.m_pMenu.Items[sName] : ((ToolStripMenuItem)pPage.m_pMenu.Items[sParent]).DropDownItems[sName];
            pItem.PerformClick();
        }));
    }

    // Waits for the shared input window, types sValue and confirms it.
    static void Input(string sValue)
    {
        // CWndInput has one shared instance, so the wait checks that it is shown before its value
        // is set.
        MainSession.WaitFor(() => MainSession.Shown(CWndInput.m_pInstance), "input window");
        CWndInput pInput = CWndInput.m_pInstance;
        // Setting the value and calling Submit in one UI-thread call has the window take the text
        // as if the user had confirmed it.
        MainSession.On(pInput, () => { pInput.m_pInput.m_pValue = sValue; pInput.Submit(); return true; });
        // Waiting until it closes means a later Input call cannot pick up this same window while
        // it is still shown.
        MainSession.WaitFor(() => !MainSession.Shown(pInput), "input window closed");
    }

    // Waits for the message box, answers it with eResult and returns its text.
    string MessageBox(DialogResult eResult)
    {
        Form pBox = null;
        // The box is found as the visible open form whose type is named MessageBoxForm. The lambda
        // assigns pBox, so the form that ended the wait is the one answered below.
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name == "MessageBoxForm" && pForm.Visible)
                    return pForm;
            return null;
        })) != null, "message box");
        return m_pMain.On(() =>
        {
            // The text is read by reflection from the form's private msgbox_text field; setting
            // DialogResult afterwards closes the modal box with eResult.
            string sText = pBox.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pBox) as string;
            pBox.DialogResult = eResult;
            return sText;
        });
    }

    // The tree node titled sTitle (selected when bSelect), as "Name|parent's text"; null when there is none.
    static string Node(CPageBuyerStats pPage, string sTitle, bool bSelect = false)
    {
        // Searches each statistic and then its values, stopping at the first title that matches,
        // so with two nodes of the same title the earlier one is returned and selected.
        return MainSession.On(pPage, () =>
        {
            foreach (TreeNode pStat in pPage.m_pBuyerStats.Nodes)
                foreach (TreeNode pNode in Flatten(pStat))
                    if (pNode.Text == sTitle)
                    {
                        if (bSelect)
                            pPage.m_pBuyerStats.SelectedNode = pNode;
                        // Example: a value node named BuyerStatValue[7] under the statistic shown
                        // as Starost gives "BuyerStatValue[7]|Starost"; a top-level statistic
                        // gives its name followed by a bare bar.
                        return pNode.Name + "|" + (pNode.Parent == null ? "" : pNode.Parent.Text);
                    }
            return null;
        });
    }

    /// <summary>
    /// Returns the statistic node followed only by its direct children; deeper levels are not
    /// searched.
    /// </summary>
    static TreeNode[] Flatten(TreeNode pStat)
    {
        System.Collections.Generic.List<TreeNode> aNodes = new System.Collections.Generic.List<TreeNode>();
        aNodes.Add(pStat);
        foreach (TreeNode pValue in pStat.Nodes)
            aNodes.Add(pValue);
        return aNodes.ToArray();
    }

    /// <summary>
    /// Returns the first BuyerStat child of the reply whose sTitle matches exactly, or null when
    /// none does.
    /// </summary>
    static XmlElement Stat(XmlElement pPacket, string sTitle)
    {
        foreach (XmlElement pStat in pPacket.SelectNodes("BuyerStat"))
            if (pStat.GetAttribute("sTitle") == sTitle)
                return pStat;
        return null;
    }

    [Fact]
    public void BuyerStatIsAddedUpdatedAndDeleted()
    {
        CPageBuyerStats pPage = Assert.IsType<CPageBuyerStats>(m_pMain.OpenMenu("Registries", "Statistika kupcev"));

        Menu(pPage, "AddBuyerStat");
        Input("Starost");
        MainSession.WaitFor(() => Node(pPage, "Starost") != null, "statistic in the tree");
        // The new statistic's id is found in the full list by its title, and every later request
        // filters by this id.
        XmlElement pStat = Stat(m_pMain.Send("<GetBuyerStats/>"), "Starost");
        string sStat = pStat.GetAttribute("iBuyerStat");
        // A statistic added from the menu is stored with value type 1 and is not obligatory.
        Assert.Equal("1", pStat.GetAttribute("iValueType"));
        Assert.Equal("false", pStat.GetAttribute("bNecessary"));

        // the new statistic is selected: a preset value goes under it
        Menu(pPage, "AddValue");
        Input("18-30");
        // The expected node name is built from the id the service gave the stored value, and the
        // request is repeated on each poll, so the wait passes only once the tree shows that value
        // under Starost.
        MainSession.WaitFor(() => Node(pPage, "18-30") == "BuyerStatValue[" + m_pMain.Send("<GetBuyerStatsValues iBuyerStat=\"" + sStat + "\"/>")["BuyerStatValue"].GetAttribute("iBuyerStatValue") + "]|Starost", "value in the tree");

        // The context menu acts on the selected node, so the statistic is selected again before
        // its order and obligation are changed.
        Node(pPage, "Starost", true);
        // UpdateSort[2] is an item inside the UpdateSort submenu; the polled reply must then
        // report iSort 2.
        Menu(pPage, "UpdateSort[2]", "UpdateSort");
        MainSession.WaitFor(() => Stat(m_pMain.Send("<GetBuyerStats iBuyerStat=\"" + sStat + "\"/>"), "Starost").GetAttribute("iSort") == "2", "display order stored");
        Menu(pPage, "UpdateNecessaryTrue", "UpdateNecessary");
        MainSession.WaitFor(() => Stat(m_pMain.Send("<GetBuyerStats iBuyerStat=\"" + sStat + "\"/>"), "Starost").GetAttribute("bNecessary") == "true", "obligation stored");
        Menu(pPage, "UpdateBuyerStat");
        Input("Starostna skupina");
        MainSession.WaitFor(() => Node(pPage, "Starostna skupina") != null, "renamed statistic in the tree");
        // The XmlElement indexer returns the first BuyerStat child, and the id filter limits the
        // reply to this statistic.
        pStat = m_pMain.Send("<GetBuyerStats iBuyerStat=\"" + sStat + "\"/>")["BuyerStat"];
        Assert.Equal("Starostna skupina", pStat.GetAttribute("sTitle"));
        // Renaming keeps the display order set earlier.
        Assert.Equal("2", pStat.GetAttribute("iSort"));

        Menu(pPage, "DeleteBuyerStat");
        // Answering Yes confirms the deletion; the asserted text pins the wording of the
        // confirmation prompt.
        Assert.Equal("Ali ste prepričani, da želite izbrisati statistiko?", MessageBox(DialogResult.Yes));
        MainSession.WaitFor(() => Node(pPage, "Starostna skupina") == null, "statistic gone from the tree");
        Assert.Null(m_pMain.Send("<GetBuyerStats iBuyerStat=\"" + sStat + "\"/>")["BuyerStat"]);
        // Deleting the statistic also removes its preset values on the service.
        Assert.Null(m_pMain.Send("<GetBuyerStatsValues iBuyerStat=\"" + sStat + "\"/>")["BuyerStatValue"]);
    }

    [Fact]
    public void BuyerStatRefusesEmptyTitleAndValueWithoutRegistry()
    {
        // A statistic of value type 4 is stored straight through the service, so InitializePage
        // reloads the tree before the statistic is looked up.
        m_pMain.Send("<AddBuyerStat sTitle=\"Opomba kupca\" iValueType=\"4\" bNecessary=\"false\"/>");
        CPageBuyerStats pPage = Assert.IsType<CPageBuyerStats>(m_pMain.OpenMenu("Registries", "Statistika kupcev"));
        MainSession.On(pPage, () => { pPage.InitializePage(); return true; });

        Menu(pPage, "AddBuyerStat");
        // A title of spaces only is refused with a message instead of being stored; the loop at
        // the end checks that no blank title reached the service.
        Input("  ");
        Assert.Equal("Naziv statistike ni vnesen.", MessageBox(DialogResult.OK));

        // Selecting it makes AddValue act on this statistic.
        Assert.NotNull(Node(pPage, "Opomba kupca", true));
        Menu(pPage, "AddValue");
        Assert.Equal("Statistika nima šifranta prednastavljenih vrednosti.", MessageBox(DialogResult.OK));
        foreach (XmlElement pStat in m_pMain.Send("<GetBuyerStats/>").SelectNodes("BuyerStat"))
            Assert.NotEqual("", pStat.GetAttribute("sTitle").Trim());
    }

    // Stores a closed document of partner iPartner with one item sItem (subscription from pBegin,
    // with sSubscription the item's end or period) and one item without a subscription.
    void AddDocument(string sDocument, int iPartner, string sPartner, DateTime pBegin, string sSubscription)
    {
        // The partner is stored before the document that refers to it by iPartner.
        m_pMain.Send("<AddPartner iPartner=\"" + iPartner + "\" sTitle=\"" + sPartner + "\"/>");
        // sSubscription is inserted right after the pSubscriptionBegin attribute and must itself
        // close the Item start tag. It is either "><Subscription .../>" for a period or "
        // pSubscriptionEnd=\"...\">" for an end date, so the markup stays well formed.
        m_pMain.Send(
            "<AddDocument iComputer=\"1\" iOffice=\"1\" iType=\"1\" iStatus=\"3\" sDocument=\"" + sDocument + "\" pCreated=\"" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\" sInternalNotice=\"obvesti\">" +
            "<Partner iPartner=\"" + iPartner + "\" sTitle=\"" + sPartner + "\"/>" +
            "<Item iDocumentItem=\"1\" sItemCipher=\"NAR\" sItemTitle=\"Naročnina " + sDocument + "\" iTotal=\"120\" pSubscriptionBegin=\"" + pBegin.ToString("yyyy-MM-ddT00:00:00") + "\"" + sSubscription + "</Item>" +
            "<Item iDocumentItem=\"2\" sItemCipher=\"K1\" sItemTitle=\"Kava\" iTotal=\"3\"/>" +
            "</AddDocument>");
    }

    /// <summary>
    /// Only rows whose document starts with SUB- are kept, so other documents on the service do not
    /// change the result. Each row becomes one space-joined string, and the list is sorted so the
    /// grid's order does not matter.
    /// </summary>
    static string[] Rows(CPageSubscriptionItems pPage)
    {
        return MainSession.On(pPage, () =>
        {
            System.Collections.Generic.List<string> aRows = new System.Collections.Generic.List<string>();
            foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["sDocument"].Value).StartsWith("SUB-"))
                    aRows.Add(pRow.Cells["sDocument"].Value + " " + pRow.Cells["sPartnerTitle"].Value + " " + pRow.Cells["sItemTitle"].Value + " " + ((DateTime)pRow.Cells["pSubscriptionEnd"].Value).ToString("yyyy-MM-dd") + " " + pRow.Cells["iSubscriptionDifference"].Value + " " + pRow.Cells["sInternalNotice"].Value);
            aRows.Sort();
            return aRows.ToArray();
        });
    }

    [Fact]
    public void SubscriptionItemsAreListedByPartner()
    {
        DateTime pToday = DateTime.Today;
        // SUB-1 began a year and five days ago with a one-year period, so it ends five days before
        // today and its difference is -5. SUB-2 ends in 30 days, which gives 30.
        AddDocument("SUB-1", 9101, "Naročnik Alfa", pToday.AddYears(-1).AddDays(-5), "><Subscription iYears=\"1\"/>");
        AddDocument("SUB-2", 9102, "Naročnik Beta", pToday, " pSubscriptionEnd=\"" + pToday.AddDays(30).ToString("yyyy-MM-ddT00:00:00") + "\">");

        CPageSubscriptionItems pPage = Assert.IsType<CPageSubscriptionItems>(m_pMain.OpenMenu("Settings", "Naročniški artikli"));
        // InitializePage reloads the grid, which then includes the documents just stored.
        MainSession.On(pPage, () => { pPage.InitializePage(); return true; });
        Assert.Equal(new string[] {
            "SUB-1 Naročnik Alfa Naročnina SUB-1 " + pToday.AddDays(-5).ToString("yyyy-MM-dd") + " -5 obvesti",
            "SUB-2 Naročnik Beta Naročnina SUB-2 " + pToday.AddDays(30).ToString("yyyy-MM-dd") + " 30 obvesti" }, Rows(pPage));

        // Enter in the partner box chooses the partner and lists only its items, as the service does
        MainSession.On(pPage, () => { pPage.m_pPartnerSearch.m_pValue = "beta"; pPage.OnKeyDown(pPage.m_pPartnerSearch, new KeyEventArgs(Keys.Return)); return true; });
        // Typing "beta" and pressing Return finds partner 9102 even though the case differs, and
        // the box then shows the partner's full title.
        Assert.Equal(9102, MainSession.On(pPage, () => (int)pPage.m_iPartner));
        Assert.Equal("Naročnik Beta", MainSession.On(pPage, () => pPage.m_pPartnerSearch.m_pValue));
        Assert.Equal(new string[] { "SUB-2 Naročnik Beta Naročnina SUB-2 " + pToday.AddDays(30).ToString("yyyy-MM-dd") + " 30 obvesti" }, Rows(pPage));
        // The service, asked for closed documents of partner 9102, returns SUB-2 as the first one,
        // matching the filtered grid.
        Assert.Equal("SUB-2", m_pMain.Send("<GetDocuments iPartner=\"9102\" iStatus=\"3\"/>")["Document"].GetAttribute("sDocument"));
    }

    [Fact]
    public void SubscriptionItemsReportUnknownPartnerAndMissingExportType()
    {
        CPageSubscriptionItems pPage = Assert.IsType<CPageSubscriptionItems>(m_pMain.OpenMenu("Settings", "Naročniški artikli"));
        // Posted rather than run with On, because the refusal shows a modal box that would block
        // the call until it is answered.
        pPage.BeginInvoke((Action)(() => { pPage.m_pPartnerSearch.m_pValue = "ni takega partnerja"; pPage.OnKeyDown(pPage.m_pPartnerSearch, new KeyEventArgs(Keys.Return)); }));
        Assert.Equal("Partner ni najden.", MessageBox(DialogResult.OK));

        // With index 0 chosen in the export type list, the export is refused as having no type
        // selected.
        pPage.BeginInvoke((Action)(() => { pPage.m_pExportType.SelectedIndex = 0; pPage.m_pExport.RaiseSubmit(); }));
        Assert.Equal("Tip izvoza ni izbran.", MessageBox(DialogResult.OK));
    }
}
