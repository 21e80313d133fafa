using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The translations page (Šifranti → Prevodi) and the general options page (Nastavitve → Splošne
// nastavitve), each opened from the menu.
[Collection("Main")]
public class TranslationsTests : MainTests
{

    public TranslationsTests(MainSession pMain) : base(pMain)
    {
    }

    // Registry languages SL and EN exist before the page first asks for them; a new unit to translate.
    string NewUnit(string sTitle)
    {
        foreach (string sLanguage in new[] { "SL", "EN" })
            if (m_pMain.Send("<GetLanguages sLanguage=\"" + sLanguage + "\"/>")["Language"] == null)
                m_pMain.Send("<AddLanguage sLanguage=\"" + sLanguage + "\"/>");
        return m_pMain.Send("<AddUnit sTitle=\"" + sTitle + "\" bWeight=\"false\"/>")["Unit"].GetAttribute("iUnit");
    }

    // Chooses the languages and the units' titles on the page and presses Osveži (posted: it may
    // show a message box).
    static void Load(CPageTranslations pPage, string sSource, string sTarget)
    {
        MainSession.On(pPage, () =>
        {
            pPage.m_pSourceLanguage.m_pValue = sSource;
            pPage.m_pTargetLanguage.m_pValue = sTarget;
            foreach (CRadioButton pButton in pPage.m_aFilters)
                if ((string)((object[])pButton.m_pData)[1] == "TUnits.sTitle.")
                    pButton.Checked = true;
            return true;
        });
        pPage.BeginInvoke((Action)(() => pPage.m_pRefresh.RaiseSubmit()));
    }

    // The cell sColumn of the row of key sKey; null while there is no such row.
    static string Cell(CPageTranslations pPage, string sKey, string sColumn)
    {
        return MainSession.On(pPage, () =>
        {
            foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                if ((string)pRow.Cells["sKey"].Value == sKey)
                    return Convert.ToString(pRow.Cells[sColumn].Value);
            return null;
        });
    }

    // Waits for the message box whose caption ends with sCaption, closes it and returns its text.
    string CloseMessageBox(string sCaption)
    {
        Form pBox = null;
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm != m_pMain.Window && pForm.Text.EndsWith(sCaption))
                    return pForm;
            return null;
        })) != null && MainSession.Shown(pBox), "message box " + sCaption);
        System.Reflection.FieldInfo pText = pBox.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        string sText = MainSession.On(pBox, () => { string s = pText == null ? "" : (string)pText.GetValue(pBox); pBox.Close(); return s; });
        return sText;
    }

    string StoredTranslation(string sKey)
    {
        XmlElement pTranslation = m_pMain.Send("<GetTranslations sKey=\"" + sKey + "\" sLanguage=\"EN\"/>")["Translation"];
        return pTranslation == null ? null : pTranslation.GetAttribute("sValue");
    }

    [Fact]
    public void TranslationsPageStoresTargetValue()
    {
        string sKey = "TUnits.sTitle." + NewUnit("Liter");
        CPageTranslations pPage = Assert.IsType<CPageTranslations>(m_pMain.OpenMenu("Registries", "Prevodi"));
        Load(pPage, "SL", "EN");
        MainSession.WaitFor(() => Cell(pPage, sKey, "sSourceValue") == "Liter", "unit in the list");
        Assert.Equal("", Cell(pPage, sKey, "sTargetValue"));

        // the edited target cell goes to the service
        MainSession.On(pPage, () =>
        {
            foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                if ((string)pRow.Cells["sKey"].Value == sKey)
                    pRow.Cells["sTargetValue"].Value = "Litre";
            return true;
        });
        MainSession.WaitFor(() => StoredTranslation(sKey) == "Litre", "translation on the service");

        // and is shown again after a refresh
        MainSession.On(pPage, () => { pPage.m_pDataGrid.Rows.Clear(); return true; });
        pPage.BeginInvoke((Action)(() => pPage.m_pRefresh.RaiseSubmit()));
        MainSession.WaitFor(() => Cell(pPage, sKey, "sTargetValue") == "Litre", "translation after refresh");
        Assert.Equal("Liter", Cell(pPage, sKey, "sSourceValue"));
    }

    [Fact]
    public void TranslationsPageRefusedWriteAndMissingLanguage()
    {
        string sUnit = NewUnit("Meter");
        string sKey = "TUnits.sTitle." + sUnit;
        CPageTranslations pPage = Assert.IsType<CPageTranslations>(m_pMain.OpenMenu("Registries", "Prevodi"));

        // no target language: nothing is asked
        Load(pPage, "SL", null);
        Assert.Contains("jezik", CloseMessageBox("Opozorilo"));
        Assert.Equal(0, MainSession.On(pPage, () => pPage.m_pDataGrid.Rows.Count));

        // the unit is deleted on the service after the list was loaded: its translation is refused
        Load(pPage, "SL", "EN");
        MainSession.WaitFor(() => Cell(pPage, sKey, "sSourceValue") == "Meter", "unit in the list");
        m_pMain.Send("<DeleteUnit iUnit=\"" + sUnit + "\"/>");
        MainSession.On(pPage, () =>
        {
            foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                if ((string)pRow.Cells["sKey"].Value == sKey)
                    pRow.Cells["sTargetValue"].Value = "Metre";
            return true;
        });
        Assert.Contains("does not exist", CloseMessageBox("Napaka"));
        Assert.Null(StoredTranslation(sKey));
    }

    [Fact]
    public void GeneralOptionsWritesOptionsFile()
    {
        foreach (string sLanguage in new[] { "SL", "EN" })
            if (m_pMain.Send("<GetLanguages sLanguage=\"" + sLanguage + "\"/>")["Language"] == null)
                m_pMain.Send("<AddLanguage sLanguage=\"" + sLanguage + "\"/>");
        CPageGeneralOptions pPage = Assert.IsType<CPageGeneralOptions>(m_pMain.OpenMenu("Settings", "Splošne nastavitve"));
        string sOld = MainSession.On(pPage, () => COptions.m_pOptions["Options"]["Manager"].GetAttribute("sRegistryLanguage"));
        try
        {
            MainSession.On(pPage, () =>
            {
                Assert.True(pPage.m_pRegistryLanguage.Items.Count >= 2);
                pPage.m_pRegistryLanguage.m_pValue = "EN";
                pPage.m_pBackgroundColor.BackColor = Color.FromArgb(255, 0, 0);
                return true;
            });
            XmlDocument pOptions = new XmlDocument();
            pOptions.Load(Path.Combine(StandIns.Bin, "WellaRix.xml"));
            Assert.Equal("EN", pOptions["Options"]["Manager"].GetAttribute("sRegistryLanguage"));
            Assert.Equal("#FF0000", pOptions["Options"]["Documents"].GetAttribute("sBackgroundColor"));
        }
        finally
        {
            // the other tests run with the registry language they had
            MainSession.On(pPage, () => { COptions.m_pOptions["Options"]["Manager"].SetAttribute("sRegistryLanguage", sOld); return COptions.SaveOptions(); });
        }
    }
}
