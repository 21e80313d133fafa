/*
 * Drives the scale-export settings page through the running application. AddScale creates a scale
 * row and makes it current, each test fills that row's fields on the UI thread, and Export presses
 * F12 and collects the message box the export ends with. The first test checks three things in
 * turn: that only the folder field of the chosen type is shown, what the transfer script received
 * (read back from the copy it made), and the attributes saved to the options file. Each test turns
 * its scale off again in finally, so an enabled scale left behind does not join later exports in
 * the shared session.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Nastavitve → Izvoz na tehtnice: a label scale is added (F1), its settings are kept in WellaRix.xml,
// and F12 writes the service's items into the data file of the scale's transfer program and runs the
// program. The program is not rebuilt: a shell script of that name plays it and keeps what it got.
[Collection("Main")]
public class ExportBalancesTests : MainTests
{

    public ExportBalancesTests(MainSession pMain) : base(pMain)
    {
    }

    // Opens the page, adds the scale sTitle through F1 and the input window and makes its row current.
    CPageExportBalances AddScale(string sTitle)
    {
        // IsType fails the test at once if the menu opens a different page, and gives a typed
        // reference for the field access below.
        CPageExportBalances pPage = Assert.IsType<CPageExportBalances>(m_pMain.OpenMenu("Settings", "Izvoz na tehtnice"));
        m_pMain.Key(Keys.F1);
        MainSession.WaitFor(() => MainSession.Shown(CWndInput.m_pInstance), "input window");
        CWndInput pInput = CWndInput.m_pInstance;
        // The title is written into the input's value and Submit is called, which closes the
        // window and adds the row; the lambda returns true only because On needs a result.
        MainSession.On(pInput, () => { pInput.m_pInput.m_pValue = sTitle; pInput.Submit(); return true; });
        // The new row shows up asynchronously, so the grid is polled on the page's thread until a
        // row with exactly this title exists. Making it current is what makes the later field
        // edits apply to this scale and not another one.
        MainSession.WaitFor(() => MainSession.On(pPage, () =>
        {
            foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                if ((string)pRow.Cells["sTitle"].Value == sTitle)
                {
                    pPage.m_pDataGrid.CurrentCell = pRow.Cells["sTitle"];
                    return true;
                }
            return false;
        }), "scale in the list");
        return pPage;
    }

    // Presses F12 "izvozi" and returns the text of the message box the export ends with.
    string Export()
    {
        m_pMain.Key(Keys.F12);
        Form pBox = null;
        // Open message boxes are found by scanning every open form on the UI thread for a visible
        // one whose type name contains MessageBox; the scan repeats until one appears.
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name.Contains("MessageBox") && pForm.Visible)
                    return pForm;
            return (Form)null;
        })) != null, "export message");
        // The text is taken from the private msgbox_text field when the box type has one, and from
        // the form's Text otherwise, so the helper works with either kind of box.
        System.Reflection.FieldInfo pField = pBox.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        string sText = m_pMain.On(() => pField == null ? pBox.Text : pField.GetValue(pBox) as string);
        // The box is closed and waited away before returning, so that a later Export does not find
        // this old box again.
        m_pMain.On(() => { pBox.Close(); return true; });
        MainSession.WaitFor(() => m_pMain.On(() => !pBox.Visible), "export message closed");
        return sText;
    }

    [Fact]
    public void ExportWritesItemsForBizerbaScale()
    {
        m_pMain.Send("<AddItem sCipher=\"TH71\" sTitle=\"Šunka kuhana\" sUnit=\"kg\" iValue=\"12.9\" iOutputTaxPercent=\"9.5\"/>");
        m_pMain.Send("<AddItem sCipher=\"TH72\" sTitle=\"Sir edamec\" sUnit=\"kg\" iValue=\"8.45\" iOutputTaxPercent=\"9.5\"/>");
        string sFolder = StandIns.TempFolder("wrxbizerba");
        // the transfer program keeps the list it was to send
        File.WriteAllText(Path.Combine(sFolder, "pisi.bat"), "#!/bin/sh\ncp plst.txt poslano.txt\n");
        // The script is started as a program, so it needs the execute bit; this line relies on a
        // Unix-like system with chmod on the path.
        Process.Start("chmod", "+x \"" + Path.Combine(sFolder, "pisi.bat") + "\"").WaitForExit();
        CPageExportBalances pPage = AddScale("Mesnica Bizerba");
        try
        {
            MainSession.On(pPage, () =>
            {
                pPage.m_pEnabled.Checked = true;
                pPage.m_pType.m_pValue = "Bizerba";
                pPage.m_pDepartment.m_pValue = 2;
                pPage.m_pBizerbaNumber.m_pValue = 3;
                pPage.m_pBizerbaFolder.m_pValue = sFolder;
                return true;
            });
            // The chosen type decides the layout: pBizerbaFolder must be visible and pDigiFolder
            // hidden.
            Assert.True(MainSession.On(pPage, () => pPage.m_pLayout["pBizerbaFolder"].m_bVisible && !pPage.m_pLayout["pDigiFolder"].m_bVisible));

            Assert.StartsWith("Na tehtnice je izvoženih", Export());
            string[] aLines = File.ReadAllLines(Path.Combine(sFolder, "poslano.txt"));
            // Each line is number;department;cipher;title;price: scale number 3, department 2, and
            // the price 12.9 written with two decimals as 12.90.
            Assert.Contains("3;2;TH71;Šunka kuhana;12.90", aLines);
            Assert.Contains("3;2;TH72;Sir edamec;8.45", aLines);

            XmlDocument pOptions = new XmlDocument();
            // The application writes the options file itself, and a read that catches it half
            // written throws XmlException, which here only means try again.
            MainSession.WaitFor(() => { try { pOptions.Load(Path.Combine(StandIns.Bin, "WellaRix.xml")); return true; } catch (XmlException) { return false; } }, "options file");
            XmlElement pScale = (XmlElement)pOptions.SelectSingleNode("/Options/ExportBalances/ExportBalance[@sTitle='Mesnica Bizerba']");
            // All six attributes are compared as one array, so a single failure shows every value.
            // The flag is stored in lowercase, and the plst file name is filled in even though the
            // test never set it.
            Assert.Equal(new[] { "true", "Bizerba", "2", "3", sFolder, "plst.txt" }, new[] { pScale.GetAttribute("bEnabled"), pScale.GetAttribute("sType"),
                pScale.GetAttribute("iDepartment"), pScale.GetAttribute("iNumber"), pScale.GetAttribute("sFolder"), pScale.GetAttribute("sPlstFilename") });
        }
        finally
        {
            MainSession.On(pPage, () => { pPage.m_pEnabled.Checked = false; return true; });
            StandIns.Delete(sFolder);
        }
    }

    [Fact]
    public void ExportRefusesScaleWithoutFolder()
    {
        m_pMain.Send("<AddItem sCipher=\"TH73\" sTitle=\"Salama\" sUnit=\"kg\" iValue=\"15\" iOutputTaxPercent=\"9.5\"/>");
        CPageExportBalances pPage = AddScale("Digi brez mape");
        try
        {
            MainSession.On(pPage, () =>
            {
                pPage.m_pEnabled.Checked = true;
                pPage.m_pType.m_pValue = "DigiSM25";
                // The folder does not exist, so the export refuses this scale. The message begins
                // with the scale's title, which is why Contains is used and not an exact match.
                pPage.m_pDigiFolder.m_pValue = "/nonexistent/wrxdigi";
                return true;
            });
            Assert.Contains("Digi brez mape: mapa programa za prenos ne obstaja", Export());
        }
        finally
        {
            MainSession.On(pPage, () => { pPage.m_pEnabled.Checked = false; return true; });
        }
    }
}
