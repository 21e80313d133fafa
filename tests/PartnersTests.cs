/*
 * Drives the partners page and its dialogs, and checks the results both in the grid and through
 * service queries. Open waits for a dialog and fills it on the dialog's thread; Confirm presses a
 * shortcut and waits for the dialog to close. Post and OpenForm are used where a click opens a
 * modal form that would block the test thread. Some dialog fields are private and are reached by
 * reflection through Field. WithRegister writes a one-partner data file, starts stubs/Register on
 * a free port and points WndRpsPartners/sAddress at it, then clears the address and stops the
 * process in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The partners page (Šifranti → Partnerji), opened from the menu: a partner is added, updated and
// deleted through CWndAddPartner, a cost centre is added through CWndAddPartnersCostCenter, the
// partner register stand-in (stubs/Register) fills the dialog through CWndRpsPartners, and partners
// are imported from a CSV file through CWndImport; the service stores them.
[Collection("Main")]
public class PartnersTests : MainTests
{

    public PartnersTests(MainSession pMain) : base(pMain)
    {
    }

    CPagePartners Page()
    {
        return Assert.IsType<CPagePartners>(m_pMain.OpenMenu("Registries", "Partnerji"));
    }

    // Makes the partner of sCipher the list's current row, as a click on it does.
    static void Select(CPagePartners pPage, string sCipher)
    {
        // If several rows match, the last one becomes current; if none matches, the current cell
        // stays as it was.
        MainSession.On(pPage, () =>
        {
            foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["sCipher"].Value) == sCipher)
                    pPage.m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
            return true;
        });
    }

    // The row of the page's grid with the cipher sCipher, as the values of aColumns; null when there is none.
    static string[] Row(CPagePartners pPage, string sCipher, params string[] aColumns)
    {
        // Convert.ToString turns a null cell into "" and a bool into "True" or "False", which is
        // why asserts compare with "True".
        return MainSession.On(pPage, () =>
        {
            foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["sCipher"].Value) == sCipher)
                    return Array.ConvertAll(aColumns, s => Convert.ToString(pRow.Cells[s].Value));
            return null;
        });
    }

    static T Open<T>(Func<T> pDialog, string sWhat, Action<T> pFill) where T : CWindow
    {
        MainSession.WaitFor(() => MainSession.Shown(pDialog()), sWhat);
        T pForm = pDialog();
        MainSession.On(pForm, () => { pFill(pForm); return true; });
        return pForm;
    }

    /// <summary>
    /// eKey decides the outcome: F12 submits, Escape cancels, Return takes the chosen row.
    /// </summary>
    static void Confirm(CWindow pForm, Keys eKey, string sWhat)
    {
        MainSession.SubmitShortcut(pForm, eKey);
        MainSession.WaitFor(() => !MainSession.Shown(pForm), sWhat + " closed");
    }

    // Posts an action to the window's thread without waiting for it (it may open a modal form).
    void Post(Action pAction)
    {
        m_pMain.Window.BeginInvoke(pAction);
    }

    /// <summary>
    /// Returns the first visible open form whose type name contains sTypeName, and waits until
    /// there is one.
    /// </summary>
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

    // Waits for the message box, answers it with eResult and returns its text.
    string MessageBox(DialogResult eResult)
    {
        Form pBox = OpenForm("MessageBoxForm", "message box");
        return m_pMain.On(() =>
        {
            string sText = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pBox) as string;
            pBox.DialogResult = eResult;
            return sText;
        });
    }

    static object Field(object pObject, string sName)
    {
        // Reads public and non-public instance fields; a wrong name makes GetField return null,
        // and the call then throws.
        return pObject.GetType().GetField(sName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(pObject);
    }

    // The register stand-in with one partner; its address is the register setting of the options.
    void WithRegister(Action pTest)
    {
        string sFolder = StandIns.TempFolder("wrxregister");
        string sData = Path.Combine(sFolder, "register.xml");
        // The one partner the register returns; its values are checked in
        // RegisterSearchFillsPartnerDialog.
        File.WriteAllText(sData, "<Register><Partner sCipher=\"5012345\" sId=\"SI87654321\" sTitle=\"Kovač d.o.o.\" sFullTitle=\"Kovaštvo Kovač, d.o.o.\" " +
            "sAddress=\"Kovaška 1\" sPost=\"1000\" sCity=\"Ljubljana\" sCountry=\"SI\" iStatus=\"1\" sRegisterNumber=\"5012345000\"/></Register>");
        int iPort = StandIns.FreePort();
        ProcessStartInfo pInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(StandIns.Root, "stubs/Register/bin", Path.GetFileName(Path.GetDirectoryName(StandIns.Bin.TrimEnd('/'))), "net48/Register.exe") +
            "\" --port=" + iPort + " --data=\"" + sData + "\"");
        pInfo.UseShellExecute = false;
        pInfo.RedirectStandardOutput = true;
        Process pRegister = null;
        try
        {
            pRegister = Process.Start(pInfo);
            string sLine = pRegister.StandardOutput.ReadLine();
            Assert.True(sLine != null && sLine.Contains("listening on"), "register stand-in: " + sLine);
            SetRegisterAddress("http://127.0.0.1:" + iPort);
            pTest();
        }
        finally
        {
            // Clears the address even if the test failed, so other tests do not reach a stopped
            // process.
            SetRegisterAddress("");
            StandIns.Stop(pRegister);
            StandIns.Delete(sFolder);
        }
    }

    void SetRegisterAddress(string sAddress)
    {
        m_pMain.On(() => { COptions.m_pOptions["Options"]["WndRpsPartners"].SetAttribute("sAddress", sAddress); return true; });
    }

    [Fact]
    public void PartnerIsAddedAndUpdated()
    {
        CPagePartners pPage = Page();
        m_pMain.Toolbar("Add");
        Confirm(Open(() => CWndAddPartner.m_pInstance, "partner dialog", d =>
        {
            d.m_pCipher.m_pValue = "P100";
            d.m_pTitle.m_pValue = "Mizarstvo Novak";
            d.m_pId.m_pValue = "SI11111111";
            d.m_pAddress.m_pValue = "Lesna 3";
            d.m_pSupplier.Checked = true;
        }), Keys.F12, "partner dialog");
        MainSession.WaitFor(() => Row(pPage, "P100") != null, "new partner in the list");
        // bSupplier reads "True" because the supplier box was checked.
        Assert.Equal(new[] { "Mizarstvo Novak", "Lesna 3", "True" }, Row(pPage, "P100", "sTitle", "sAddress", "bSupplier"));
        // The id is taken from the grid and used below to query the service.
        string sPartner = Row(pPage, "P100", "iPartner")[0];

        // F2 edits the current row, which the page put on the new partner
        m_pMain.Key(Keys.F2);
        Confirm(Open(() => CWndAddPartner.m_pInstance, "partner dialog (edit)", d =>
        {
            Assert.Equal("Mizarstvo Novak", d.m_pTitle.m_pValue);
            d.m_pTitle.m_pValue = "Mizarstvo Novak s.p.";
        }), Keys.F12, "partner dialog (edit)");
        MainSession.WaitFor(() => Row(pPage, "P100", "sTitle")[0] == "Mizarstvo Novak s.p.", "updated partner in the list");

        XmlElement pPartner = m_pMain.Send("<GetPartners iPartner=\"" + sPartner + "\"/>")["Partner"];
        Assert.Equal("Mizarstvo Novak s.p.", pPartner.GetAttribute("sTitle"));
        Assert.Equal("SI11111111", pPartner.GetAttribute("sId"));
        // The dialog never sets bActive, yet the partner is stored as active.
        Assert.Equal("true", pPartner.GetAttribute("bActive"));
    }

    [Fact]
    public void PartnerIsDeleted()
    {
        // Added through the service before the page opens, so the list loads it.
        string sPartner = m_pMain.Send("<AddPartner sCipher=\"P200\" sTitle=\"Za brisanje\" bActive=\"true\"/>")["Partner"].GetAttribute("iPartner");
        CPagePartners pPage = Page();
        MainSession.WaitFor(() => Row(pPage, "P200") != null, "partner in the list");
        Select(pPage, "P200");
        m_pMain.Toolbar("Delete");
        // Yes answers the delete question.
        MessageBox(DialogResult.Yes);
        MainSession.WaitFor(() => Row(pPage, "P200") == null, "partner gone from the list");
        Assert.Null(m_pMain.Send("<GetPartners iPartner=\"" + sPartner + "\"/>")["Partner"]);
    }

    [Fact]
    public void CostCenterIsAddedThroughPartnerDialog()
    {
        string sPartner = m_pMain.Send("<AddPartner sCipher=\"P300\" sTitle=\"Trgovina Hrast\" bActive=\"true\"/>")["Partner"].GetAttribute("iPartner");
        CPagePartners pPage = Page();
        MainSession.WaitFor(() => Row(pPage, "P300") != null, "partner in the list");
        Select(pPage, "P300");
        m_pMain.Toolbar("Update");
        CWndAddPartner pWnd = Open(() => CWndAddPartner.m_pInstance, "partner dialog", d => { });
        // Posted, because the add button opens the cost-centre dialog modally.
        Post(() => pWnd.m_pCostCenterAdd.RaiseSubmit());
        Confirm(Open(() => CWndAddPartnersCostCenter.m_pInstance, "cost centre dialog", c =>
        {
            ((CTextBox)Field(c, "m_pCipher")).m_pValue = "SM1";
            ((CTextBox)Field(c, "m_pTitle")).m_pValue = "Skladišče Maribor";
            ((CTextBox)Field(c, "m_pCity")).m_pValue = "Maribor";
        }), Keys.F12, "cost centre dialog");
        // The new cost centre shows in the partner dialog's grid; it is stored only when the
        // partner dialog is confirmed next.
        Assert.Equal("Skladišče Maribor", MainSession.On(pWnd, () => Convert.ToString(pWnd.m_pCostCenters.Rows[0].Cells["sTitle"].Value)));
        Confirm(pWnd, Keys.F12, "partner dialog");

        XmlElement pCostCenter = m_pMain.Send("<GetPartnersCostCenters iPartner=\"" + sPartner + "\"/>")["PartnersCostCenter"];
        Assert.Equal("SM1", pCostCenter.GetAttribute("sCipher"));
        Assert.Equal("Maribor", pCostCenter.GetAttribute("sCity"));
    }

    [Fact]
    public void CostCenterKeepsItsCityWhenUpdated()
    {
        // a postcode table in which 2000 is Maribor, and another country as the dialog's default
        foreach (string sCountry in new[] { "SI", "AT" })
            if (m_pMain.Send("<GetCountries sCountry=\"" + sCountry + "\"/>")["Country"] == null)
                m_pMain.Send("<AddCountry sCountry=\"" + sCountry + "\" sTitle=\"" + sCountry + "\"/>");
        // Overwrites the program's postcode file; finally deletes it and clears
        // CManager.m_pPostNumbers so that the program reads the postcode table again.
        string sPostNumbers = Path.Combine(CManager.m_sAppFolder, "packets", "PostNumbers.xml");
        File.WriteAllText(sPostNumbers, "<PostNumbers><PostNumber sCountry=\"SI\" sPostNumber=\"2000\" sCity=\"Maribor\"/></PostNumbers>");
        m_pMain.On(() => { COptions.m_pOptions["Options"]["WndAddPartner"].SetAttribute("sDefaultCountry", "AT"); return true; });
        try
        {
            string sPartner = m_pMain.Send("<AddPartner sCipher=\"P400\" sTitle=\"Trgovina Tezno\" bActive=\"true\"/>")["Partner"].GetAttribute("iPartner");
            // The city differs from the table's "Maribor" for 2000, and the country differs from
            // the default AT, so the dialog must show the stored values instead of looked-up or
            // default ones.
            m_pMain.Send("<AddPartnersCostCenter iPartner=\"" + sPartner + "\" sCipher=\"ST1\" sTitle=\"Skladišče Tezno\" sPost=\"2000\" sCity=\"Maribor - Tezno\" sCountry=\"SI\"/>");
            CPagePartners pPage = Page();
            MainSession.WaitFor(() => Row(pPage, "P400") != null, "partner in the list");
            Select(pPage, "P400");
            m_pMain.Toolbar("Update");
            CWndAddPartner pWnd = Open(() => CWndAddPartner.m_pInstance, "partner dialog", d =>
            {
                Assert.Equal(1, d.m_pCostCenters.Rows.Count);
                // Makes the only cost centre current, so the update button edits it.
                d.m_pCostCenters.CurrentCell = d.m_pCostCenters.Rows[0].Cells["sTitle"];
            });
            Post(() => pWnd.m_pCostCenterUpdate.RaiseSubmit());
            Confirm(Open(() => CWndAddPartnersCostCenter.m_pInstance, "cost centre dialog", c =>
                Assert.Equal(new[] { "SI", "2000", "Maribor - Tezno" }, new[] { ((CComboBox)Field(c, "m_pCountry")).m_pValue as string, ((CTextBox)Field(c, "m_pPost")).m_pValue as string, ((CTextBox)Field(c, "m_pCity")).m_pValue as string })),
                Keys.Escape, "cost centre dialog");
            Confirm(pWnd, Keys.Escape, "partner dialog");
        }
        finally
        {
            File.Delete(sPostNumbers);
            m_pMain.On(() => { CManager.m_pPostNumbers = null; COptions.m_pOptions["Options"]["WndAddPartner"].RemoveAttribute("sDefaultCountry"); return true; });
        }
    }

    [Fact]
    public void RegisterSearchFillsPartnerDialog()
    {
        WithRegister(() =>
        {
            Page();
            m_pMain.Toolbar("Add");
            CWndAddPartner pWnd = Open(() => CWndAddPartner.m_pInstance, "partner dialog", d => d.m_pId.m_pValue = "SI87654321");
            Post(() => pWnd.m_pSearchRegister.RaiseSubmit());
            // The search by sId returns exactly the one register partner.
            CWndRpsPartners pRps = Open(() => CWndRpsPartners.m_pInstance, "register dialog", r => Assert.Equal(1, r.m_pDataGrid.Rows.Count));
            // Return takes the chosen row and fills the partner dialog.
            Confirm(pRps, Keys.Return, "register dialog");
            // The status comes back as the integer 1, not as text.
            Assert.Equal(new object[] { "Kovač d.o.o.", "Kovaška 1", "Ljubljana", "5012345000", 1 },
                MainSession.On(pWnd, () => new object[] { pWnd.m_pTitle.m_pValue, pWnd.m_pAddress.m_pValue, pWnd.m_pCity.m_pValue, pWnd.m_pRegisterNumber.m_pValue, pWnd.m_pStatus.m_pValue }));
            Confirm(pWnd, Keys.Escape, "partner dialog");
        });
    }

    [Fact]
    public void RegisterFindsNothingOrIsUnreachable()
    {
        WithRegister(() =>
        {
            Page();
            m_pMain.Toolbar("Add");
            CWndAddPartner pWnd = Open(() => CWndAddPartner.m_pInstance, "partner dialog", d => d.m_pTitle.m_pValue = "Nobenega takega");
            Post(() => pWnd.m_pSearchRegisterByTitle.RaiseSubmit());
            Assert.Equal("V registru ni najden noben partner.", MessageBox(DialogResult.OK));

            // Nothing listens on a fresh free port, so the next search cannot reach the register.
            SetRegisterAddress("http://127.0.0.1:" + StandIns.FreePort());
            Post(() => pWnd.m_pSearchRegisterByTitle.RaiseSubmit());
            Assert.Equal("Register partnerjev ni dosegljiv.", MessageBox(DialogResult.OK));
            Confirm(pWnd, Keys.Escape, "partner dialog");
        });
    }

    [Fact]
    public void PartnersAreImportedFromFile()
    {
        string sFolder = StandIns.TempFolder("wrximport");
        string sFile = Path.Combine(sFolder, "partnerji.csv");
        // Two semicolon-separated lines with no header: cipher, title and id.
        File.WriteAllText(sFile, "P401;Uvoz prvi d.o.o.;SI40140140\nP402;Uvoz drugi s.p.;SI40240240\n");
        try
        {
            CPagePartners pPage = Page();
            // Clicks Import, then ImportPartners, then ImportPartnersCsv; the click is posted
            // because it opens a modal dialog.
            Post(() => ((ToolStripMenuItem)((ToolStripMenuItem)((ToolStripMenuItem)pPage.m_pMenu.Items["Import"]).DropDownItems["ImportPartners"]).DropDownItems["ImportPartnersCsv"]).PerformClick());
            CWndImport pImport = Open(() => CWndImport.m_pInstance, "import dialog", w => { });
            Post(() => pImport.m_pSelectFile.RaiseSubmit());
            // The open-file dialog shows as a form whose type name contains DialogForm.
            Form pForm = OpenForm("DialogForm", "open dialog");
            m_pMain.On(() =>
            {
                BindingFlags eFlags = BindingFlags.NonPublic | BindingFlags.Instance;
                // Gets the FileDialog from the form's private owner field, types the path into its
                // private file-name box and invokes its private OnClickOpenSaveButton, as pressing
                // Open would.
                FileDialog pDialog = (FileDialog)pForm.GetType().GetField("owner", eFlags).GetValue(pForm);
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", eFlags).GetValue(pDialog)).Text = sFile;
                typeof(FileDialog).GetMethod("OnClickOpenSaveButton", eFlags).Invoke(pDialog, new object[] { null, EventArgs.Empty });
                return true;
            });
            // Waits for three grid rows, with two lines in the file.
            MainSession.WaitFor(() => MainSession.On(pImport, () => pImport.m_pDataGrid.Rows.Count == 3), "file rows in the import grid");
            Confirm(pImport, Keys.F12, "import dialog");
            // P402 is the last line of the file, so once it is listed the import has finished.
            MainSession.WaitFor(() => Row(pPage, "P402") != null, "imported partners in the list");
            Assert.Equal("Uvoz prvi d.o.o.", Row(pPage, "P401", "sTitle")[0]);
            Assert.Equal("SI40240240", m_pMain.Send("<GetPartners sCipher=\"P402\"/>")["Partner"].GetAttribute("sId"));
        }
        finally
        {
            StandIns.Delete(sFolder);
        }
    }

    [Fact]
    public void PartnerWithoutTitleIsRefused()
    {
        Page();
        m_pMain.Toolbar("Add");
        CWndAddPartner pWnd = Open(() => CWndAddPartner.m_pInstance, "partner dialog", d => d.m_pCipher.m_pValue = "P500");
        // F12 is sent on the dialog's thread without waiting, so the test thread is free to answer
        // the message box that refuses the input.
        pWnd.BeginInvoke((Action)(() => MainSession.SubmitShortcut(pWnd, Keys.F12)));
        Assert.Equal("Naziv partnerja ni podan.", MessageBox(DialogResult.OK));
        // After the refusal the dialog stays open, and the service has stored no partner P500.
        Assert.True(MainSession.Shown(pWnd));
        Assert.Null(m_pMain.Send("<GetPartners sCipher=\"P500\"/>")["Partner"]);
    }
}
