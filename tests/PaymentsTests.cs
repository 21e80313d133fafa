using System;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The payment types page (Šifranti → Plačila), opened from the menu: a payment type of the chosen
// region is added through CWndAddPayment (with its default payment term chosen in CWndPaymentTerm),
// listed, updated and deleted, and the service stores it.
[Collection("Main")]
public class PaymentsTests : MainTests
{

    public PaymentsTests(MainSession pMain) : base(pMain)
    {
    }

    // The row of the page's grid whose sTitle is sTitle, as the values of aColumns; null when there is none.
    static string[] Row(CPagePayments pPage, string sTitle, params string[] aColumns)
    {
        return MainSession.On(pPage, () =>
        {
            foreach (DataGridViewRow pRow in pPage.m_pDataGrid.Rows)
                if (Convert.ToString(pRow.Cells["sTitle"].Value) == sTitle)
                    return Array.ConvertAll(aColumns, s => Convert.ToString(pRow.Cells[s].Value));
            return null;
        });
    }

    // Waits for the dialog the page opened and fills it on its thread.
    static T Open<T>(Func<T> pDialog, string sWhat, Action<T> pFill) where T : CWindow
    {
        MainSession.WaitFor(() => MainSession.Shown(pDialog()), sWhat);
        T pForm = pDialog();
        MainSession.On(pForm, () => { pFill(pForm); return true; });
        return pForm;
    }

    // Presses the shortcut eKey of pForm and waits until it has closed.
    static void Confirm(CWindow pForm, Keys eKey, string sWhat)
    {
        MainSession.SubmitShortcut(pForm, eKey);
        MainSession.WaitFor(() => !MainSession.Shown(pForm), sWhat + " closed");
    }

    // Presses the shortcut eKey of pForm without waiting for it (it may open a message box).
    static void Press(CWindow pForm, Keys eKey)
    {
        pForm.BeginInvoke((Action)(() =>
        {
            foreach (object pButton in pForm.m_aShortcutsButtons)
                if (pButton is CButton && ((CButton)pButton).m_pData is Keys && (Keys)((CButton)pButton).m_pData == eKey)
                    ((CButton)pButton).RaiseSubmit();
        }));
    }

    // Waits for the message box over the window's forms, answers it with eResult and returns its text.
    string MessageBox(DialogResult eResult)
    {
        Form pBox = null;
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name == "MessageBoxForm" && pForm.Visible)
                    return pForm;
            return null;
        })) != null, "message box");
        return m_pMain.On(() =>
        {
            string sText = pBox.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pBox) as string;
            pBox.DialogResult = eResult;
            return sText;
        });
    }

    [Fact]
    public void PaymentsPageAddsUpdatesAndDeletesPaymentType()
    {
        // two regions, so that the page offers the region filter
        string sRegion = m_pMain.Send("<AddRegion sTitle=\"Regija plačil\" sCurrency=\"EUR\"/>")["Region"].GetAttribute("iRegion");
        m_pMain.Send("<AddRegion sTitle=\"Druga regija plačil\" sCurrency=\"EUR\"/>");

        CPagePayments pPage = Assert.IsType<CPagePayments>(m_pMain.OpenMenu("Registries", "Plačila"));
        m_pMain.On(() => { pPage.m_pRegion.m_pValue = int.Parse(sRegion); return true; });
        Assert.Null(Row(pPage, "VIRMAN"));

        m_pMain.Toolbar("Add");
        CWndAddPayment pDialog = Open(() => CWndAddPayment.m_pInstance, "payment dialog", d =>
        {
            Assert.Null(d.m_iPayment);
            d.m_pType.m_pValue = 6;
            d.m_pTitle.m_pValue = "VIRMAN";
            d.m_pCipher.m_pValue = "VIR";
            d.m_pSort.m_pValue = 3;
            // the default term row is shown for deferred payments only
            Assert.True(d.m_pPaymentTerm.Visible);
            Assert.Equal(691200, d.m_pPaymentTerm.m_iPaymentTerm);
            // the payment term button opens the term dialog (modal, so posted)
            d.BeginInvoke((Action)(() => d.m_pPaymentTerm.RaiseSubmit()));
        });
        CWndPaymentTerm pTerm = Open(() => CWndPaymentTerm.m_pInstance, "payment term dialog", t =>
        {
            Assert.Equal(8, t.m_pDays.m_pValue);
            t.m_pDays.m_pValue = 30;
        });
        Confirm(pTerm, Keys.Return, "payment term dialog");
        Assert.Equal("30 dni", m_pMain.On(() => pDialog.m_pPaymentTerm.Text));
        Confirm(pDialog, Keys.F12, "payment dialog");

        MainSession.WaitFor(() => Row(pPage, "VIRMAN") != null, "new payment type in the list");
        string[] aRow = Row(pPage, "VIRMAN", "iPayment", "sCipher", "iType", "iSort");
        Assert.Equal(new[] { "VIR", "6", "3" }, new[] { aRow[1], aRow[2], aRow[3] });
        string sPayment = aRow[0];

        // F2 edits the current row, which the page put on the new payment type
        m_pMain.Key(Keys.F2);
        pDialog = Open(() => CWndAddPayment.m_pInstance, "payment dialog (edit)", d =>
        {
            Assert.Equal("VIRMAN", d.m_pTitle.m_pValue);
            Assert.Equal(30 * 86400, d.m_pPaymentTerm.m_iPaymentTerm);
            d.m_pTitle.m_pValue = "VIRMAN 30";
            d.m_pCashDrawer.Checked = true;
        });
        Confirm(pDialog, Keys.F12, "payment dialog (edit)");
        MainSession.WaitFor(() => Row(pPage, "VIRMAN 30") != null, "updated payment type in the list");

        XmlElement pPayment = m_pMain.Send("<GetPayments iPayment=\"" + sPayment + "\"/>")["Payment"];
        Assert.Equal("VIRMAN 30", pPayment.GetAttribute("sTitle"));
        Assert.Equal(sRegion, pPayment.GetAttribute("iRegion"));
        Assert.Equal("2592000", pPayment.GetAttribute("iPaymentTerm"));
        Assert.Equal("true", pPayment.GetAttribute("bCashDrawer"));

        // the other region does not list it
        m_pMain.On(() => { pPage.m_pRegion.SelectedIndex = pPage.m_pRegion.SelectedIndex == 0 ? 1 : 0; return true; });
        MainSession.WaitFor(() => Row(pPage, "VIRMAN 30") == null, "payment type of another region hidden");
        m_pMain.On(() => { pPage.m_pRegion.m_pValue = int.Parse(sRegion); return true; });
        MainSession.WaitFor(() => Row(pPage, "VIRMAN 30") != null, "payment type of the region listed");

        // toolbar Delete asks first
        m_pMain.On(() => { pPage.SelectPayment(int.Parse(sPayment)); return true; });
        m_pMain.Toolbar("Delete");
        MessageBox(DialogResult.Yes);
        MainSession.WaitFor(() => Row(pPage, "VIRMAN 30") == null, "deleted payment type gone from the list");
        Assert.Null(m_pMain.Send("<GetPayments iPayment=\"" + sPayment + "\"/>")["Payment"]);
    }

    [Fact]
    public void PaymentDialogRefusesEmptyTitleAndPastTerm()
    {
        m_pMain.OpenMenu("Registries", "Plačila");
        m_pMain.Key(Keys.F1);
        CWndAddPayment pDialog = Open(() => CWndAddPayment.m_pInstance, "payment dialog", d =>
        {
            d.m_pType.m_pValue = 6;
            d.m_pCipher.m_pValue = "X";
            d.BeginInvoke((Action)(() => d.m_pPaymentTerm.RaiseSubmit()));
        });

        // a due date before today (a negative term) is refused and the term dialog stays open
        CWndPaymentTerm pTerm = Open(() => CWndPaymentTerm.m_pInstance, "payment term dialog", t =>
        {
            t.m_pDate.Value = DateTime.Today.AddDays(-3);
            Assert.Equal(-3, t.m_pDays.m_pValue);
        });
        Press(pTerm, Keys.Return);
        Assert.Equal("Napačen vnos roka plačila.", MessageBox(DialogResult.OK));
        Assert.True(MainSession.Shown(pTerm));
        Confirm(pTerm, Keys.Escape, "payment term dialog");
        Assert.Equal(691200, m_pMain.On(() => pDialog.m_pPaymentTerm.m_iPaymentTerm));

        // an empty title is refused and the payment dialog stays open, nothing is stored
        int iCount = m_pMain.Send("<GetPayments/>").SelectNodes("Payment").Count;
        Press(pDialog, Keys.F12);
        Assert.Equal("Naziv ni vnešen.", MessageBox(DialogResult.OK));
        Assert.True(MainSession.Shown(pDialog));
        Confirm(pDialog, Keys.Escape, "payment dialog");
        Assert.Equal(iCount, m_pMain.Send("<GetPayments/>").SelectNodes("Payment").Count);
    }
}
