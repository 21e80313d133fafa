using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The sales commissions page (Šifranti/Provizije): a formula edited in the grid is stored as the item's
// sales fee, and "test formul" evaluates the formulas (CJScript on the JScript stand-in).
[Collection("Main")]
public class SalesFeesTests : MainTests
{

    public SalesFeesTests(MainSession pMain) : base(pMain)
    {
    }

    // A new item (its iItem), the page opened from the menu and the item's row in its grid.
    string OpenWithItem(string sCipher, out CPageSalesFees pPage, out DataGridViewRow pRow)
    {
        string sItem = m_pMain.Send("<AddItem sCipher=\"" + sCipher + "\" sTitle=\"Artikel " + sCipher + "\"/>")["Item"].GetAttribute("iItem");
        CPageSalesFees pOpened = Assert.IsType<CPageSalesFees>(m_pMain.OpenMenu("Registries", "Provizije"));
        DataGridViewRow pFound = null;
        MainSession.WaitFor(() => (pFound = m_pMain.On(() =>
        {
            foreach (DataGridViewRow pCandidate in pOpened.m_pDataGrid.Rows)
                if ((string)pCandidate.Cells["sCipher"].Value == sCipher)
                    return pCandidate;
            return (DataGridViewRow)null;
        })) != null, "item " + sCipher + " in the grid");
        pPage = pOpened;
        pRow = pFound;
        return sItem;
    }

    // Types the formula into the cell as an edit ends, and waits until the service has it.
    void Edit(DataGridViewRow pRow, string sColumn, string sFormula, string sItem)
    {
        m_pMain.On(() => { pRow.Cells[sColumn].Value = sFormula; return true; });
        MainSession.WaitFor(() =>
        {
            XmlElement pFee = m_pMain.Send("<GetSalesFees iItem=\"" + sItem + "\"/>")["SalesFee"];
            return pFee != null && pFee.GetAttribute(sColumn) == sFormula;
        }, sColumn + " saved");
    }

    // Presses "test formul" and returns the text of the message box it shows (closed).
    string RunTest(CPageSalesFees pPage)
    {
        pPage.BeginInvoke((Action)(() => pPage.m_pTest.RaiseSubmit()));
        Form pBox = null;
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name.Contains("MessageBox") && pForm.Visible)
                    return pForm;
            return (Form)null;
        })) != null, "test message");
        return m_pMain.On(() =>
        {
            System.Reflection.FieldInfo pField = pBox.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            string sText = pField == null ? pBox.Text : pField.GetValue(pBox) as string;
            pBox.Close();
            return sText;
        });
    }

    Color ColorOf(DataGridViewRow pRow, string sColumn)
    {
        return m_pMain.On(() => pRow.Cells[sColumn].Style.ForeColor);
    }

    [Fact]
    public void FormulaEditedInGridIsSavedAndEvaluated()
    {
        CPageSalesFees pPage;
        DataGridViewRow pRow;
        string sItem = OpenWithItem("SF1", out pPage, out pRow);

        // the first edit adds the item's sales fee, the second updates the same one
        Edit(pRow, "sReceiptExpression", "Round($VALUE * 3.14159, 2)", sItem);
        Edit(pRow, "sRedemptionExpression", "$VALUE * 0.05", sItem);
        XmlElement pPacket = m_pMain.Send("<GetSalesFees iItem=\"" + sItem + "\"/>");
        Assert.Single(pPacket.SelectNodes("SalesFee"));
        Assert.Equal("Round($VALUE * 3.14159, 2)", pPacket["SalesFee"].GetAttribute("sReceiptExpression"));

        // opened again, the page reads the formulas back
        OpenWithItem("SF1B", out pPage, out pRow);
        Assert.Equal(new[] { "$VALUE * 0.05", "Round($VALUE * 3.14159, 2)" }, m_pMain.On(() =>
        {
            foreach (DataGridViewRow pOther in pPage.m_pDataGrid.Rows)
                if ((string)pOther.Cells["sCipher"].Value == "SF1")
                    return new[] { pOther.Cells["sRedemptionExpression"].Value as string, pOther.Cells["sReceiptExpression"].Value as string };
            return null;
        }));

        Assert.Equal("Test je uspešen. Ni najdenih napak v formulah.", RunTest(pPage));
        // the value the test got for the sale formula with $VALUE = 1
        Assert.Equal("3.14", CJScript.Evaluate("Round(1 * 3.14159, 2)"));
    }

    [Fact]
    public void FormulaThatDoesNotEvaluateIsMarkedRed()
    {
        CPageSalesFees pPage;
        DataGridViewRow pRow;
        string sItem = OpenWithItem("SF2", out pPage, out pRow);
        try
        {
            Edit(pRow, "sRedemptionExpression", "$VALUE * 0.05", sItem);
            Edit(pRow, "sReceiptExpression", "$VALUE +* 2", sItem);

            Assert.Equal("Test ni uspešen. Najdene so napake v formulah. Označene so z rdečo.", RunTest(pPage));
            Assert.Equal(Color.Red, ColorOf(pRow, "sReceiptExpression"));
            Assert.Equal(Color.Black, ColorOf(pRow, "sRedemptionExpression"));
        }
        finally
        {
            // the bad formula goes, so that a later test of the formulas passes
            m_pMain.Send("<DeleteSalesFee iItem=\"" + sItem + "\"/>");
        }
    }
}
