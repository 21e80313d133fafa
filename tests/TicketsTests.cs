/*
 * Drives three screens of the client through MainSession and checks the results in the service's
 * replies. Actions that may raise a modal message box are posted with BeginInvoke, through
 * PressLater or the page's own window, and CloseMessageBox then waits for that box and closes it,
 * so the test thread never blocks on a dialog. FindRow and Type work on grids by cell text, the
 * way a user finds and edits a row.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Entry tickets (a template assigned to a place on the tickets page), the country selector and the
// end of training window opened from the cash registers page.
[Collection("Main")]
public class TicketsTests : MainTests
{

    public TicketsTests(MainSession pMain) : base(pMain)
    {
    }

    // Presses the shortcut button of pForm for eKey without waiting: it may open a message box.
    static void PressLater(CWindow pForm, Keys eKey)
    {
        // BeginInvoke returns before the button is pressed, so a message box it opens does not
        // hold up the caller; the button is matched by the Keys value kept in its m_pData.
        pForm.BeginInvoke((Action)(() =>
        {
            foreach (CButton pButton in pForm.m_aShortcutsButtons)
                if (pButton.m_pData is Keys && (Keys)pButton.m_pData == eKey)
                    pButton.RaiseSubmit();
        }));
    }

    // Waits for the message box the window's thread shows and closes it.
    void CloseMessageBox(string sWhat)
    {
        Form pBox = null;
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name.Contains("MessageBox") && pForm.Visible)
                    return pForm;
            return (Form)null;
        })) != null, sWhat);
        m_pMain.On(() => { pBox.Close(); return true; });
        MainSession.WaitFor(() => m_pMain.On(() => !pBox.Visible), sWhat + " closed");
    }

    static DataGridViewRow FindRow(DataGridView pGrid, string sColumn, string sValue)
    {
        foreach (DataGridViewRow pRow in pGrid.Rows)
            if (Convert.ToString(pRow.Cells[sColumn].Value) == sValue)
                return pRow;
        return null;
    }

    // Types sText into the template cell of the place as the user does.
    static bool Type(CPageTickets pPage, string sPlace, string sText)
    {
        pPage.m_pPlaces.CurrentCell = FindRow(pPage.m_pPlaces, "iPlace", sPlace).Cells["iTemplate"];
        // BeginEdit(true) selects the cell's text so the new text replaces it; EndEdit returns
        // false when the grid refuses to commit the value.
        pPage.m_pPlaces.BeginEdit(true);
        pPage.m_pPlaces.EditingControl.Text = sText;
        return pPage.m_pPlaces.EndEdit();
    }

    [Fact]
    public void TicketsPageAssignsTemplateToPlace()
    {
        string sTemplate = m_pMain.Send("<AddTemplate sTitle=\"Odrasli\" sTemplate=\"VSTOPNICA ODRASLI\"/>")["Template"].GetAttribute("iTemplate");
        string sPlace = m_pMain.Send("<AddPlace sTitle=\"Bazen vstopnice\" sCipher=\"BZV\"/>")["Place"].GetAttribute("iPlace");

        CPageTickets pPage = Assert.IsType<CPageTickets>(m_pMain.OpenMenu("Registries", "Vstopnice"));
        MainSession.WaitFor(() => MainSession.On(pPage, () => FindRow(pPage.m_pPlaces, "iPlace", sPlace) != null && FindRow(pPage.m_pTemplates, "iTemplate", sTemplate) != null), "place and template on the page");

        // the template number typed at the place is stored with it
        MainSession.On(pPage, () => Type(pPage, sPlace, sTemplate));
        // The stored value is polled until the service returns the typed template id for the
        // place.
        MainSession.WaitFor(() => m_pMain.Send("<GetPlaces iPlace=\"" + sPlace + "\"/>")["Place"].GetAttribute("iTemplate") == sTemplate, "template stored with the place");
        XmlElement pPlace = m_pMain.Send("<GetPlaces iPlace=\"" + sPlace + "\"/>")["Place"];
        Assert.Equal("Bazen vstopnice", pPlace.GetAttribute("sTitle"));
        Assert.Equal("BZV", pPlace.GetAttribute("sCipher"));

        // a number that is no template, typed and entered in the first and in the last row, is refused;
        // the places keep their templates and the grid takes the next number
        m_pMain.Send("<AddPlace sTitle=\"Savna vstopnice\" sCipher=\"SVV\"/>");
        // InitializePage reloads the page so the second place shows as a row.
        m_pMain.On(() => { pPage.InitializePage(); return true; });
        // the places show while tickets are switched on
        ModeTests.Keyboard.Click(pPage.m_pEnabled);
        MainSession.WaitFor(() => MainSession.On(pPage, () => pPage.m_pPlaces.Visible), "places shown");
        try
        {
            foreach (bool bLast in new[] { false, true })
            {
                // Row 0 is tried first, then the last row.
                DataGridViewRow pRow = MainSession.On(pPage, () => pPage.m_pPlaces.Rows[bLast ? pPage.m_pPlaces.Rows.Count - 1 : 0]);
                string sRowPlace = MainSession.On(pPage, () => Convert.ToString(pRow.Cells["iPlace"].Value));
                string sStored = m_pMain.Send("<GetPlaces iPlace=\"" + sRowPlace + "\"/>")["Place"].GetAttribute("iTemplate");
                ModeTests.Keyboard.Click(pPage.m_pPlaces, MainSession.On(pPage, () => pPage.m_pPlaces.GetCellDisplayRectangle(pPage.m_pPlaces.Columns["iTemplate"].Index, pRow.Index, false)));
                // The chars convert to their codes, which Press takes as keysyms, typing 987 into
                // the cell before Return enters it.
                foreach (int iKeysym in new[] { '9', '8', '7' })
                    ModeTests.Keyboard.Press(iKeysym, null);
                ModeTests.Keyboard.PressReturn();
                CloseMessageBox("unknown template refused");
                // sStored is what the service held before the edit, so both the grid and the
                // service must be back to it.
                MainSession.WaitFor(() => MainSession.On(pPage, () => Convert.ToString(FindRow(pPage.m_pPlaces, "iPlace", sRowPlace).Cells["iTemplate"].Value) == sStored), "place shows its stored template again");
                Assert.Equal(sStored, m_pMain.Send("<GetPlaces iPlace=\"" + sRowPlace + "\"/>")["Place"].GetAttribute("iTemplate"));
            }
            Assert.True(MainSession.Shown(m_pMain.Window));
            MainSession.On(pPage, () => Type(pPage, sPlace, sTemplate));
        }
        finally
        {
            // Runs even when an assertion fails, so tickets are switched off again for the other
            // tests that share the Main collection's session.
            m_pMain.On(() => pPage.m_pEnabled.Checked = false);
        }
    }

    [Fact]
    public void CountrySelectorReturnsChosenCountry()
    {
        CWndCountries pWnd = m_pMain.On(() => CWndCountries.get_Instance(typeof(TicketsTests)));
        DialogResult? eResult = null;
        string sCountry = null;
        m_pMain.Window.BeginInvoke((Action)(() =>
        {
            // ShowDialog runs modally through BeginInvoke, so the test goes on while the selector
            // is open; eResult turns non-null only once it closes.
            eResult = pWnd.ShowDialog();
            sCountry = eResult == DialogResult.OK ? pWnd.m_pDataGrid.CurrentRow.Cells["sCountry"].Value as string : null;
        }));
        MainSession.WaitFor(() => MainSession.Shown(pWnd), "country selector");
        // More than 100 rows shows that the full country list was loaded.
        Assert.True(MainSession.On(pWnd, () => pWnd.m_pDataGrid.Rows.Count) > 100);

        // no country matches: Enter is refused and the selector stays open
        MainSession.On(pWnd, () => { pWnd.m_pInput.m_pValue = "qqqxxx"; return true; });
        PressLater(pWnd, Keys.Enter);
        CloseMessageBox("no country chosen");
        Assert.True(MainSession.Shown(pWnd));

        // With this text, Enter closes the selector with OK and the current row's sCountry is SI.
        MainSession.On(pWnd, () => { pWnd.m_pInput.m_pValue = "slovenij"; return true; });
        PressLater(pWnd, Keys.Enter);
        MainSession.WaitFor(() => eResult != null, "selector closed");
        Assert.Equal(DialogResult.OK, eResult);
        Assert.Equal("SI", sCountry);
    }

    [Fact]
    public void EndOfStudyDeletesTrainingDocuments()
    {
        string sCashier = m_pMain.Send("<AddCashier iCompany=\"1\" iOffice=\"1\" sTitle=\"Blagajna za učenje\" sId=\"U1\"/>")["Cashier"].GetAttribute("iCashier");
        // Two documents of type 1 and one of type 3 go to the new cashier, to be told apart by
        // type later.
        m_pMain.Send("<AddDocument iComputer=\"1\" iCashier=\"" + sCashier + "\" iOffice=\"1\" iType=\"1\"/>");
        m_pMain.Send("<AddDocument iComputer=\"1\" iCashier=\"" + sCashier + "\" iOffice=\"1\" iType=\"1\"/>");
        m_pMain.Send("<AddDocument iComputer=\"1\" iCashier=\"" + sCashier + "\" iOffice=\"1\" iType=\"3\"/>");

        CPageCashiers pPage = Assert.IsType<CPageCashiers>(m_pMain.OpenMenu("Registries", "Blagajne"));
        MainSession.WaitFor(() => MainSession.On(pPage, () => FindRow(pPage.m_pDataGrid, "iCashier", sCashier) != null), "cash register on the page");
        MainSession.On(pPage, () => { pPage.m_pDataGrid.CurrentCell = FindRow(pPage.m_pDataGrid, "iCashier", sCashier).Cells["sTitle"]; return true; });
        pPage.BeginInvoke((Action)(() => pPage.OnSubmit(pPage.m_pMenu.Items["EndOfStudy"], EventArgs.Empty)));
        MainSession.WaitFor(() => MainSession.Shown(CWndEndOfStudy.m_pInstance), "end of training window");
        CWndEndOfStudy pWnd = CWndEndOfStudy.m_pInstance;

        // nothing chosen to delete: F12 is refused
        PressLater(pWnd, Keys.F12);
        CloseMessageBox("no document type chosen");

        // the invoices of the chosen cash register go, its delivery note stays
        MainSession.On(pWnd, () =>
        {
            Assert.Equal(2, pWnd.m_pDocumentTypesDelete.Nodes.Count);
            foreach (TreeNode pNode in pWnd.m_pDocumentTypesDelete.Nodes)
                pNode.Checked = (int)pNode.Tag == 1;
            return true;
        });
        PressLater(pWnd, Keys.F12);
        CloseMessageBox("end of training done");
        // Worked counts: of 3 documents the 2 of type 1 are deleted, leaving 1 of type 3; both
        // deleted ones are listed, and the undelete tree then has 1 node.
        XmlElement pLeft = m_pMain.Send("<GetDocuments iCashier=\"" + sCashier + "\"/>");
        Assert.Single(pLeft.SelectNodes("Document"));
        Assert.Equal("3", pLeft["Document"].GetAttribute("iType"));
        Assert.Equal(2, m_pMain.Send("<GetDeletedDocuments iCashier=\"" + sCashier + "\"/>").SelectNodes("DeletedDocument").Count);
        Assert.Equal(1, MainSession.On(pWnd, () => pWnd.m_pDocumentTypesUndelete.Nodes.Count));

        PressLater(pWnd, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pWnd), "end of training window closed");
    }
}
