using System;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The cash register driven from another program (CWndCashier): log in, open a receipt, put items,
// a partner and a notice on it, show the cash register as a dialog that ends with the stored
// receipt, and storno the receipt; calls while the program isn't running and a wrong login fail.
[Collection("Main")]
public class WndCashierTests : MainTests
{
    public WndCashierTests(MainSession pMain) : base(pMain)
    {
    }

    static string m_sCashier, m_sItem1, m_sItem2, m_sPartner;

    string Add(string sCommand, string sRow)
    {
        return m_pMain.Send(sCommand)[sRow].GetAttribute("i" + sRow);
    }

    // A cashier in an office of a euro region with cash as its default payment, two items, a
    // partner and a cashier user; this workstation books on the cashier (as CashierTests sets it up).
    CWndCashier Cashier()
    {
        if (m_sCashier == null)
        {
            string sRegion = Add("<AddRegion sTitle=\"Regija zunanje blagajne\" sCurrency=\"EUR\"/>", "Region");
            string sCompany = Add("<AddCompany sTitle=\"Zunanja d.o.o.\" sId=\"87654321\" sCountry=\"SI\"/>", "Company");
            string sOffice = Add("<AddOffice sTitle=\"Zunanja 1\" iCompany=\"" + sCompany + "\" iRegion=\"" + sRegion + "\"/>", "Office");
            string sStorage = Add("<AddStorage sTitle=\"Skladišče zunanje\" iOffice=\"" + sOffice + "\"/>", "Storage");
            m_sCashier = Add("<AddCashier sTitle=\"Zunanja blagajna\" iCompany=\"" + sCompany + "\" iOffice=\"" + sOffice + "\"><Storage iStorage=\"" + sStorage + "\"/></AddCashier>", "Cashier");
            Add("<AddPayment sTitle=\"Gotovina\" iType=\"0\" iRegion=\"" + sRegion + "\" bDefault=\"true\" bCashierVisible=\"true\"/>", "Payment");
            m_sItem1 = Add("<AddItem sCipher=\"ZK1\" sTitle=\"Čaj\" sUnit=\"kos\" iValue=\"1.50\" iOutputTaxPercent=\"22\"/>", "Item");
            m_sItem2 = Add("<AddItem sCipher=\"ZS1\" sTitle=\"Piškoti\" sUnit=\"kos\" iValue=\"4.20\" iOutputTaxPercent=\"9.5\"/>", "Item");
            m_sPartner = Add("<AddPartner sTitle=\"Kupec zunanje blagajne\"/>", "Partner");
            m_pMain.Send("<AddUser sUsername=\"zunanji\" sPassword=\"z1\" sTitle=\"Zunanji blagajnik\"/>");
            XmlElement pComputer = m_pMain.Send("<GetComputers iComputer=\"" + CManager.Computer + "\"/>")["Computer"];
            XmlDocument pDocument = new XmlDocument();
            XmlElement pUpdate = pDocument.CreateElement("UpdateComputer");
            foreach (XmlAttribute pAttribute in pComputer.Attributes)
                pUpdate.SetAttribute(pAttribute.Name, pAttribute.Value);
            pUpdate.AppendChild(pDocument.CreateElement("BookingCashier")).Attributes.Append(pDocument.CreateAttribute("iCashier")).Value = m_sCashier;
            m_pMain.Send(pUpdate.OuterXml);
        }
        return m_pMain.On(() => new CWndCashier());
    }

    // Waits for a message box on the window's thread, closes it and returns its text.
    string MessageBox()
    {
        Form pBox = null;
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            foreach (Form p in Application.OpenForms)
                if (p.GetType().Name == "MessageBoxForm" && p.Visible)
                    return p;
            return (Form)null;
        })) != null, "message box");
        return m_pMain.On(() =>
        {
            string sText = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pBox) as string;
            pBox.DialogResult = DialogResult.OK;
            return sText;
        });
    }

    [Fact]
    public void OtherProgramSellsThroughDialogAndStornoesReceipt()
    {
        CWndCashier pCashier = Cashier();
        CWndManager pWindow = m_pMain.Window;
        Assert.True(m_pMain.On(() => pCashier.Login("zunanji", "z1", false)));
        Assert.True(m_pMain.On(() => pCashier.OpenDocument(int.Parse(m_sCashier), 1)));
        Assert.True(m_pMain.On(() => pCashier.AddItem(int.Parse(m_sItem1), 2m, false)));
        // the price with the discount given: 4.20 sold at 3.15, a read-only row
        Assert.True(m_pMain.On(() => pCashier.AddItem(int.Parse(m_sItem2), 1m, true, null, null, 3.15m)));
        Assert.True(m_pMain.On(() => pCashier.SelectPartner(false, int.Parse(m_sPartner))));
        Assert.True(m_pMain.On(() => pCashier.SetNotice("Naročilo spletne trgovine")));
        CPageCashier pPage = pWindow.m_pPageCashier;
        Assert.Equal(6.15m, m_pMain.On(() => (decimal)pPage.m_pTotal.m_pValue));

        // The calling program shows the cash register as its dialog; the user's keys (F12, F12 in
        // the payment window, Escape in the receipt's preview) end it with the receipt's key.
        string sText = m_pMain.On(() => pWindow.Text);
        int[] aKey = null;
        bool bReturned = false;
        pWindow.BeginInvoke((Action)(() =>
        {
            aKey = pCashier.ShowDialog(900, 650, "Blagajna spletne trgovine");
            bReturned = true;
            pWindow.Text = sText;
            pWindow.WindowState = FormWindowState.Maximized;
            pWindow.Show();
        }));
        try
        {
            MainSession.WaitFor(() => m_pMain.On(() => pWindow.Modal && pWindow.Visible && pWindow.Text == "Blagajna spletne trgovine"), "cash register dialog");
            System.Drawing.Rectangle pBounds = m_pMain.On(() => pWindow.Bounds);
            ModeTests.Keyboard.Press(0xffc9, new System.Drawing.Point(pBounds.X + pBounds.Width / 2, pBounds.Y + pBounds.Height / 2));
            MainSession.WaitFor(() => MainSession.Shown(CWndPayment.m_pInstance), "payment window");
            ModeTests.Keyboard.Press(0xffc9, null);
            CWndPrintPreview pPreview = null;
            MainSession.WaitFor(() => MainSession.Shown(pPreview = CWndPrintPreview.m_pInstance), "receipt preview");
            ModeTests.Keyboard.Press(0xff1b, null);
            MainSession.WaitFor(() => bReturned, "dialog ended");
        }
        finally
        {
            // a dialog the keys did not end is ended here, so the following tests run
            m_pMain.CloseDialogs();
            m_pMain.On(() => { if (!bReturned) pWindow.DialogResult = DialogResult.Cancel; return true; });
        }
        MainSession.WaitFor(() => MainSession.Shown(pWindow), "main window back");

        Assert.NotNull(aKey);
        XmlElement pReceipt = m_pMain.Send("<GetDocuments iComputer=\"" + aKey[0] + "\" iSequence=\"" + aKey[1] + "\"/>")["Document"];
        Assert.Equal("6.15", pReceipt.GetAttribute("iTotal").TrimEnd('0'));
        Assert.Equal(m_sPartner, pReceipt.GetAttribute("iPartner"));
        Assert.Equal("Naročilo spletne trgovine", pReceipt.GetAttribute("sNotice"));
        Assert.Equal("3.15", ((XmlElement)pReceipt.SelectSingleNode("Item[@iItem='" + m_sItem2 + "']")).GetAttribute("iValue").TrimEnd('0'));
        // the receipt is booked: its goods left the cashier's storage
        Assert.Equal("-2", m_pMain.Send("<GetStock iItem=\"" + m_sItem1 + "\"/>")["Stock"].GetAttribute("iAmount"));

        // The storno: the same receipt with negative amounts, referring to it.
        int[] aStorno = m_pMain.On(() => pCashier.Storno(aKey[0], aKey[1]));
        Assert.NotNull(aStorno);
        XmlElement pStorno = m_pMain.Send("<GetDocuments iComputer=\"" + aStorno[0] + "\" iSequence=\"" + aStorno[1] + "\"/>")["Document"];
        Assert.NotEqual(aKey[1].ToString(), aStorno[1].ToString());
        Assert.Equal("-6.15", pStorno.GetAttribute("iTotal").TrimEnd('0'));
        Assert.Equal("1", pStorno.GetAttribute("iType"));
        Assert.Equal(aKey[1].ToString(), pStorno.GetAttribute("iSourceSequence"));
        Assert.Equal(m_sPartner, pStorno.GetAttribute("iPartner"));
        Assert.Equal("-2", ((XmlElement)pStorno.SelectSingleNode("Item[@iItem='" + m_sItem1 + "']")).GetAttribute("iAmount").TrimEnd('0').TrimEnd('.'));
        Assert.Equal("-6.15", ((XmlElement)pStorno.SelectSingleNode("Payment")).GetAttribute("iValue").TrimEnd('0'));
        // booked too, it brings the goods back
        Assert.Equal("0", m_pMain.Send("<GetStock iItem=\"" + m_sItem1 + "\"/>")["Stock"].GetAttribute("iAmount"));

        Assert.True(m_pMain.On(() => pCashier.Logout("zunanji")));
        Assert.False(CManager.m_pSessions.ContainsKey("zunanji"));
    }

    [Fact]
    public void CallsFailWhileNotRunningAndOnWrongLogin()
    {
        CWndCashier pCashier = Cashier();
        CManager.Status iStatus = CManager.m_iStatus;
        CManager.m_iStatus = CManager.Status.StopPending;
        try
        {
            Assert.False(m_pMain.On(() => pCashier.OpenDocument(int.Parse(m_sCashier), 1)));
            Assert.False(m_pMain.On(() => pCashier.AddItem(int.Parse(m_sItem1), 1m, false)));
            Assert.False(m_pMain.On(() => pCashier.SetNotice("x")));
            Assert.Null(m_pMain.On(() => pCashier.ShowDialog(900, 650, "x")));
        }
        finally
        {
            CManager.m_iStatus = iStatus;
        }
        // Relax Prestige is off here: there is no customer's credit to show.
        Assert.True(m_pMain.On(() => pCashier.SetRelaxPrestigeCustomer(17, null, "RP17", "Stranka", null, null, null, null, null)));
        Assert.False(m_pMain.On(() => pCashier.DisplayRelaxPrestigeCustomersCredit()));
        Assert.True(m_pMain.On(() => pCashier.SetRelaxPrestigeCustomer(null, null, null, null, null, null, null, null, null)));

        bool? bLogin = null;
        m_pMain.Window.BeginInvoke((Action)(() => bLogin = pCashier.Login("zunanji", "narobe", false)));
        Assert.Equal("Napačno uporabniško ime ali geslo.", MessageBox());
        MainSession.WaitFor(() => bLogin != null, "login refused");
        Assert.False(bLogin.Value);
        Assert.False(CManager.m_pSessions.ContainsKey("zunanji"));
    }
}
