/*
 * Imports e-invoices as goods receipts from a separate HTTP service process, and checks that the
 * Carpe Diem page saves per-storage options. WithDocForward writes the service's documents into a
 * new temp folder, starts the service under mono on a free port, and waits for its first output
 * line. It then points Options/DocForward at it and runs the test; its finally block clears the
 * address, stops the process and deletes the folder even when an assertion fails. Open posts the
 * menu click that shows CWndDocForward. Choose selects a storage row and submits it with Enter.
 * The import is then checked by querying type 2 documents over m_pMain.Send. Message boxes are
 * found by type name, read by reflection and dismissed by setting DialogResult.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The goods-receipt links: DocForward e-invoices (CWndDocForward, as CPageAcceptance's Import →
// DocForward opens it, against the stand-in stubs/DocForward) imported as goods receipts, and the
// Carpe Diem settings page (Nastavitve → Carpe Diem) saving its storage settings.
[Collection("Main")]
public class DocForwardTests : MainTests
{
    public DocForwardTests(MainSession pMain) : base(pMain)
    {
    }

    // The DocForward stand-in serving the *.xml files of a new folder (pFill writes them); its address
    // is Options/DocForward sAddress.
    void WithDocForward(Action<string> pFill, Action pTest)
    {
        // A new folder per call, so documents from one test cannot be served to another.
        string sFolder = StandIns.TempFolder("wrxdocforward");
        pFill(sFolder);
        int iPort = StandIns.FreePort();
        // The executable path is built from the tests' own build folder: a Bin of
        // "/x/bin/Debug/net48/" trims to "/x/bin/Debug/net48", its directory is "/x/bin/Debug" and
        // its file name "Debug", so the service is taken from stubs/DocForward/bin/Debug/net48.
        // TrimEnd is needed because without it GetDirectoryName would stop at the net48 folder.
        ProcessStartInfo pInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(StandIns.Root, "stubs/DocForward/bin", Path.GetFileName(Path.GetDirectoryName(StandIns.Bin.TrimEnd('/'))), "net48/DocForward.exe") +
            "\" --port=" + iPort + " --data=\"" + sFolder + "\"");
        pInfo.UseShellExecute = false;
        // Standard output is redirected so that its first line can be read below.
        pInfo.RedirectStandardOutput = true;
        Process pDocForward = null;
        try
        {
            pDocForward = Process.Start(pInfo);
            // ReadLine blocks until the service prints its first line. The line is null if the
            // process exited first, and the assertion then fails with that null in its message.
            string sLine = pDocForward.StandardOutput.ReadLine();
            Assert.True(sLine != null && sLine.Contains("listening on"), "DocForward stand-in: " + sLine);
            // The address is set only after the service is listening, so the dialog never connects
            // too early.
            SetAddress("http://127.0.0.1:" + iPort);
            pTest();
        }
        finally
        {
            // Runs even after a failed assertion, so later tests never reach a service that has
            // been stopped.
            SetAddress("");
            StandIns.Stop(pDocForward);
            StandIns.Delete(sFolder);
        }
    }

    void SetAddress(string sAddress)
    {
        // Changes the in-memory options, which the dialog reads its address from when it opens.
        m_pMain.On(() => { COptions.m_pOptions["Options"]["DocForward"].SetAttribute("sAddress", sAddress); return true; });
    }

    // Opens CWndDocForward from the goods-receipt page's context menu (Uvoz → DocForward): the
    // storage is chosen, then the documents are imported.
    CWndDocForward Open()
    {
        CPageAcceptance pPage = Assert.IsType<CPageAcceptance>(m_pMain.OpenMenu("Stock", "Prevzem"));
        // The click is posted rather than run directly because it opens the modal dialog; WaitFor
        // below then polls the static m_pInstance until it is shown.
        pPage.BeginInvoke((Action)(() => ((ToolStripMenuItem)pPage.m_pMenu.Items["Import"]).DropDownItems["DocForward"].PerformClick()));
        MainSession.WaitFor(() => MainSession.Shown(CWndDocForward.m_pInstance), "DocForward dialog");
        return CWndDocForward.m_pInstance;
    }

    // Chooses the storage titled sStorage and confirms with Enter.
    static void Choose(CWndDocForward pWnd, string sStorage)
    {
        // WaitFor retries until a row's sStorage cell equals the title exactly, and only then
        // makes that cell current.
        MainSession.WaitFor(() => MainSession.On(pWnd, () =>
        {
            foreach (DataGridViewRow pRow in pWnd.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["sStorage"].Value) == sStorage)
                {
                    pWnd.m_pDataGrid.CurrentCell = pRow.Cells["sStorage"];
                    return true;
                }
            return false;
        }), "storage " + sStorage + " listed");
        // Enter is posted so the test thread goes on while the import runs.
        pWnd.BeginInvoke((Action)(() => MainSession.SubmitShortcut(pWnd, Keys.Enter)));
    }

    /// <summary>
    /// Polls Application.OpenForms until a visible form whose type name contains sTypeName appears;
    /// if several match, the first one in the list wins.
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

    // Waits for the message box, closes it and returns its text.
    string MessageBox()
    {
        Form pBox = OpenForm("MessageBoxForm", "message box");
        return m_pMain.On(() =>
        {
            string sText = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pBox) as string;
            // Setting DialogResult closes the modal box and lets the code waiting on it continue.
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    [Fact]
    public void DocForwardImportsInvoiceAsGoodsReceipt()
    {
        m_pMain.Send("<AddStorage sTitle=\"Prevzem DF\" iOffice=\"1\" sId=\"DF1\"/>");
        // A second storage makes the list long enough that End and Home expect different rows.
        m_pMain.Send("<AddStorage sTitle=\"Prevzem DF konec\" iOffice=\"1\"/>");
        string sStorage = m_pMain.Send("<GetStorages sTitle=\"Prevzem DF\"/>")["Storage"].GetAttribute("iStorage");
        m_pMain.Send("<AddItem sCipher=\"DF100\" sTitle=\"Moka T-500\" sUnit=\"KG\"/>");
        string sItem = m_pMain.Send("<GetItems sCipher=\"DF100\"/>")["Item"].GetAttribute("iItem");

        // The single document has receipt number DF-2024-17 and one line: 25 of the item with
        // cipher DF100 at an input price of 0.8.
        WithDocForward(sFolder => File.WriteAllText(Path.Combine(sFolder, "1.xml"),
            "<Document sReceiptNumber=\"DF-2024-17\" pCreated=\"2024-05-06T00:00:00\"><Item sCipher=\"DF100\" iAmount=\"25\" iInputPrice=\"0.8\"/></Document>"), () =>
        {
            // End and Home move to the last and the first listed storage
            CWndDocForward pWnd = Open();
            foreach (Keys eKey in new[] { Keys.End, Keys.Home })
            {
                // OnKeyDown is called directly, posted to the dialog's thread.
                pWnd.BeginInvoke((Action)(() => pWnd.OnKeyDown(pWnd, new KeyEventArgs(eKey))));
                // Home expects row 0 and End expects the last row; with three storages listed, End
                // expects index 2.
                MainSession.WaitFor(() => MainSession.On(pWnd, () => pWnd.m_pDataGrid.CurrentCell != null &&
                    pWnd.m_pDataGrid.CurrentCell.RowIndex == (eKey == Keys.Home ? 0 : pWnd.m_pDataGrid.Rows.Count - 1)), eKey + " in the storages");
            }
            Choose(pWnd, "Prevzem DF");
            // Success is checked on the service side: the loop ends once a type 2 document with
            // the imported receipt number exists.
            MainSession.WaitFor(() => m_pMain.Send("<GetDocuments iType=\"2\" sReceiptNumber=\"DF-2024-17\"/>")["Document"] != null, "import");
        });

        XmlElement pDocument = m_pMain.Send("<GetDocuments iType=\"2\" sReceiptNumber=\"DF-2024-17\"/>")["Document"];
        Assert.Equal(sStorage, pDocument.GetAttribute("iStorage"));
        Assert.Equal("3", pDocument.GetAttribute("iStatus"));
        Assert.Equal("1", pDocument.GetAttribute("iComputer"));
        // The cipher DF100 from the file has been matched to the item added above, so the line
        // carries that item's id and title together with the file's amount.
        Assert.Equal(new[] { sItem, "Moka T-500", "25" }, new[] { pDocument["Item"].GetAttribute("iItem"), pDocument["Item"].GetAttribute("sTitle"), pDocument["Item"].GetAttribute("iAmount") });
    }

    [Fact]
    public void DocForwardHasNothingToImportOrIsUnreachable()
    {
        m_pMain.Send("<AddStorage sTitle=\"Prevzem DF2\" iOffice=\"1\"/>");
        // The folder stays empty, so the service has nothing to list and the storage choice ends
        // in the "nothing to import" box.
        WithDocForward(sFolder => { }, () =>
        {
            Choose(Open(), "Prevzem DF2");
            Assert.Equal("Ni dokumentov za uvoz.", MessageBox());

            // nothing listens there: the login on opening fails with the service's error
            SetAddress("http://127.0.0.1:" + StandIns.FreePort());
            CWndDocForward pWnd = Open();
            Assert.StartsWith("Napaka pri pošiljanju zahtevka na servis.", MessageBox());
            // Escape is sent through OnKeyDown, which closes the dialog left open after the failed
            // login.
            pWnd.BeginInvoke((Action)(() => pWnd.OnKeyDown(pWnd, new KeyEventArgs(Keys.Escape))));
            MainSession.WaitFor(() => !MainSession.Shown(pWnd), "DocForward dialog closed");
        });
    }

    [Fact]
    public void CarpeDiemSavesStorageSettings()
    {
        m_pMain.Send("<AddStorage sTitle=\"Skladišče CD\" iOffice=\"1\"/>");
        string sStorage = m_pMain.Send("<GetStorages sTitle=\"Skladišče CD\"/>")["Storage"].GetAttribute("iStorage");
        CPageCarpeDiem pPage = Assert.IsType<CPageCarpeDiem>(m_pMain.OpenMenu("Settings", "Carpe Diem"));
        // Everything is set inside one On call; no save is triggered afterwards, so the values
        // must already be in the options file when it is loaded below.
        m_pMain.On(() =>
        {
            pPage.m_pEnabled.Checked = true;
            // There is no break, so if several rows carried this title the last one would be
            // current.
            foreach (DataGridViewRow pRow in pPage.m_pStorages.Rows)
                if (Convert.ToString(pRow.Cells["sStorageTitle"].Value) == "Skladišče CD")
                    pPage.m_pStorages.CurrentCell = pRow.Cells["sStorageTitle"];
            // These two fields edit the storage of the current row, so the row must be chosen
            // first.
            pPage.m_pStorageEnabled.Checked = true;
            pPage.m_pStorageCipher.m_pValue = "CD07";
            return true;
        });

        XmlDocument pSaved = new XmlDocument();
        // Loads the file from disk instead of COptions.m_pOptions, so the test proves the values
        // were written out.
        pSaved.Load(COptions.m_sOptionsFile);
        XmlElement pCarpeDiem = pSaved["Options"]["CarpeDiem"];
        Assert.Equal("true", pCarpeDiem.GetAttribute("bEnabled"));
        // Looks up the storage's own element by its id under Storages.
        XmlElement pSetting = pCarpeDiem.SelectSingleNode("Storages/Storage[@iStorage='" + sStorage + "']") as XmlElement;
        Assert.NotNull(pSetting);
        Assert.Equal(new[] { "true", "CD07" }, new[] { pSetting.GetAttribute("bEnabled"), pSetting.GetAttribute("sCipher") });
        // The cipher field's container is visible once the storage is enabled.
        Assert.True(m_pMain.On(() => pPage.m_pLayout["pStorageCipherContainer"].m_bVisible));
    }
}
