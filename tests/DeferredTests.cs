/*
 * Tests deferred payments and reminders by storing documents directly through the service and then
 * driving the Cashier pages of the main window. StoreInvoice makes a partner and an unpaid invoice
 * of 100. The deferred page is refreshed with F5 to list it, payments are entered in
 * CWndDeferredPayments, and reminders are made, updated, booked and deleted on CPageReminders.
 * Actions that may raise a modal message box are posted to the main window's thread, and Box or
 * WaitBox then read and close that box, so the test thread never waits inside a modal loop.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// Deferred payments (Blagajna / Odložena plačila): a stored unpaid invoice in the list, partial
// payments through CWndDeferredPayments; reminders (Blagajna / Opomini) added, updated, deleted.
[Collection("Main")]
public class DeferredTests : MainTests
{
    public DeferredTests(MainSession pMain) : base(pMain)
    {
    }

    /// <summary>
    /// Queues pAction on the main window's thread and returns without waiting for it to run.
    /// </summary>
    static void Post(Action pAction)
    {
        CWndManager.m_pInstance.BeginInvoke(pAction);
    }

    // The cell sCell of the row of pGrid whose sColumn shows sValue (selected when bSelect); null when there is none.
    static string Cell(DataGridView pGrid, string sColumn, string sValue, string sCell, bool bSelect = false)
    {
        return MainSession.On(pGrid, () =>
        {
            foreach (DataGridViewRow pRow in pGrid.Rows)
                if (Convert.ToString(pRow.Cells[sColumn].Value) == sValue)
                {
                    // Selecting makes the row current for the F2, F12 or toolbar action that
                    // follows.
                    if (bSelect)
                        pGrid.CurrentCell = pRow.Cells[sColumn];
                    return Convert.ToString(pRow.Cells[sCell].Value);
                }
            return null;
        });
    }

    // The text of the open message box, which is closed; null when none is open.
    string Box()
    {
        return m_pMain.On(() =>
        {
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name == "MessageBoxForm" && pForm.Visible)
                {
                    // Setting DialogResult closes the modal box; its text is read from the
                    // non-public msgbox_text field.
                    pForm.DialogResult = DialogResult.OK;
                    return pForm.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pForm) as string;
                }
            return null;
        });
    }

    /// <summary>
    /// Polls Box until a box appears and returns its text.
    /// </summary>
    string WaitBox(string sWhat)
    {
        string sText = null;
        MainSession.WaitFor(() => (sText = Box()) != null, sWhat);
        return sText;
    }

    // A partner and his unpaid invoice of 100, due today; { iPartner, iSequence }.
    string[] StoreInvoice(string sDocument, string sPartner)
    {
        string sPartnerId = m_pMain.Send("<AddPartner sTitle=\"" + sPartner + "\"/>")["Partner"].GetAttribute("iPartner");
        // AddMinutes(-1) keeps the creation time just before now; the format carries no time zone.
        string sCreated = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-ddTHH:mm:ss");
        // Type, status and payment term are sent as given, with the partner as a child element;
        // the reply's Document carries the sequence the service assigned.
        XmlElement pDocument = m_pMain.Send("<AddDocument iComputer=\"1\" iType=\"1\" iStatus=\"3\" sDocument=\"" + sDocument + "\" pCreated=\"" + sCreated +
            "\" iCompany=\"1\" iOffice=\"1\" iTotal=\"100\" iPaymentTerm=\"0\"><Partner iPartner=\"" + sPartnerId + "\" sTitle=\"" + sPartner + "\"/></AddDocument>")["Document"];
        return new[] { sPartnerId, pDocument.GetAttribute("iSequence") };
    }

    CPageDeferred OpenDeferred()
    {
        CPageDeferred pPage = Assert.IsType<CPageDeferred>(m_pMain.OpenMenu("Cashier", "Odložena plačila"));
        // F5 reloads the list so an invoice stored through the service shows up.
        m_pMain.Key(Keys.F5);
        return pPage;
    }

    [Fact]
    public void DeferredListShowsUnpaidInvoice()
    {
        StoreInvoice("D55-1", "Kupec D1");
        CPageDeferred pPage = OpenDeferred();
        MainSession.WaitFor(() => Cell(pPage.m_pDataGrid, "sDocument", "D55-1", "sPartnerTitle") == "Kupec D1", "invoice in the list");
        // Nothing has been paid yet, so the unpaid total equals the invoice's 100.
        Assert.Equal(100m, decimal.Parse(Cell(pPage.m_pDataGrid, "sDocument", "D55-1", "iNonPayedTotal")));
        Assert.Equal("False", Cell(pPage.m_pDataGrid, "sDocument", "D55-1", "bPaid"));
    }

    [Fact]
    public void PartialPaymentIsStored()
    {
        string[] aInvoice = StoreInvoice("D55-2", "Kupec D2");
        CPageDeferred pPage = OpenDeferred();
        // Passing bSelect makes the invoice the current row, for the payments dialog opened next.
        MainSession.WaitFor(() => Cell(pPage.m_pDataGrid, "sDocument", "D55-2", "sDocument", true) != null, "invoice in the list");

        // The page's DeferredPayments menu item is submitted on the window's thread, without
        // waiting.
        Post(() => pPage.OnSubmit(pPage.m_pMenu.Items["DeferredPayments"], EventArgs.Empty));
        MainSession.WaitFor(() => MainSession.Shown(CWndDeferredPayments.m_pInstance), "payments dialog");
        CWndDeferredPayments pWindow = CWndDeferredPayments.m_pInstance;

        // more than the total is refused
        MainSession.On(pWindow, () => (pWindow.m_pPaidTotal[0] as CTextBox).m_pValue = 150m);
        // A payment of 150 exceeds the total of 100, so F12 is refused and the dialog stays open.
        Post(() => pWindow.ForceOnKeyDown(new KeyEventArgs(Keys.F12)));
        Assert.Equal("Vsota plačil presega znesek dokumenta.", WaitBox("overpaid error"));
        Assert.True(MainSession.Shown(pWindow));

        // A payment of 40 out of 100 is accepted: the dialog closes and the list shows 60 still
        // unpaid.
        MainSession.On(pWindow, () => (pWindow.m_pPaidTotal[0] as CTextBox).m_pValue = 40m);
        Post(() => pWindow.ForceOnKeyDown(new KeyEventArgs(Keys.F12)));
        MainSession.WaitFor(() => !MainSession.Shown(pWindow), "payments dialog closed");
        MainSession.WaitFor(() => decimal.Parse(Cell(pPage.m_pDataGrid, "sDocument", "D55-2", "iNonPayedTotal")) == 60m, "unpaid rest in the list");

        XmlElement pDocument = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + aInvoice[1] + "\"/>")["Document"];
        // The payment is stored as a DeferredPayment child with iPaidTotal 40, and the document
        // stays unpaid, with bPaid written as lowercase false.
        Assert.Equal(40m, decimal.Parse(pDocument["DeferredPayment"].GetAttribute("iPaidTotal"), System.Globalization.CultureInfo.InvariantCulture));
        Assert.Equal("false", pDocument.GetAttribute("bPaid"));
    }

    [Fact]
    public void ReminderIsAddedUpdatedAndDeleted()
    {
        string[] aInvoice = StoreInvoice("D55-3", "Kupec D3");
        CPageReminders pPage = Assert.IsType<CPageReminders>(m_pMain.OpenMenu("Cashier", "Opomini"));

        // without a partner there is nobody to remind
        MainSession.On(pPage, () => { pPage.m_iPartner = null; pPage.InitializePartner(); return true; });
        m_pMain.Key(Keys.F1);
        Assert.Equal("Partner ni izbran.", WaitBox("partner error"));

        // The partner is set on the page's thread and InitializePartner follows it, as in the null
        // case above.
        MainSession.On(pPage, () => { pPage.m_iPartner = int.Parse(aInvoice[0]); pPage.InitializePartner(); return true; });
        m_pMain.Key(Keys.F1);
        MainSession.WaitFor(() => Cell(pPage.m_pDataGrid, "sPartner", "Kupec D3", "iTotal") != null, "reminder in the list");
        // The reminder found by type 38 and partner refers to the invoice through its
        // ReminderDocument child and carries the invoice's 100.
        XmlElement pReminder = m_pMain.Send("<GetDocuments iType=\"38\" iPartner=\"" + aInvoice[0] + "\"/>")["Document"];
        Assert.Equal(aInvoice[1], pReminder["ReminderDocument"].GetAttribute("iSequence"));
        Assert.Equal(100m, decimal.Parse(pReminder.GetAttribute("iTotal"), System.Globalization.CultureInfo.InvariantCulture));

        // a payment of 30 comes in; F2 brings the reminder up to date
        XmlElement pInvoice = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + aInvoice[1] + "\"/>")["Document"];
        // Adds a DeferredPayment element with iPaidTotal 30 to the fetched invoice, then sends the
        // invoice back by renaming its root Document to UpdateDocument in the XML text.
        pInvoice.AppendChild(pInvoice.OwnerDocument.CreateElement("DeferredPayment")).Attributes.Append(pInvoice.OwnerDocument.CreateAttribute("iPaidTotal")).Value = "30";
        m_pMain.Send(pInvoice.OuterXml.Replace("<Document ", "<UpdateDocument ").Replace("</Document>", "</UpdateDocument>"));
        // Selects the reminder row so that F2 works on it.
        Cell(pPage.m_pDataGrid, "sPartner", "Kupec D3", "iTotal", true);
        m_pMain.Key(Keys.F2);
        // 100 less the 30 paid leaves 70, both in the list and in the stored reminder.
        MainSession.WaitFor(() => decimal.Parse(Cell(pPage.m_pDataGrid, "sPartner", "Kupec D3", "iTotal")) == 70m, "updated reminder in the list");
        pReminder = m_pMain.Send("<GetDocuments iType=\"38\" iPartner=\"" + aInvoice[0] + "\"/>")["Document"];
        Assert.Equal(70m, decimal.Parse(pReminder.GetAttribute("iTotal"), System.Globalization.CultureInfo.InvariantCulture));

        // Selects the row again before Delete.
        Cell(pPage.m_pDataGrid, "sPartner", "Kupec D3", "iTotal", true);
        m_pMain.Toolbar("Delete");
        MainSession.WaitFor(() => Cell(pPage.m_pDataGrid, "sPartner", "Kupec D3", "iTotal") == null, "reminder gone from the list");
        // After Delete the service no longer returns a reminder for this partner.
        Assert.Null(m_pMain.Send("<GetDocuments iType=\"38\" iPartner=\"" + aInvoice[0] + "\"/>")["Document"]);
    }

    [Fact]
    public void BookedReminderIsNotDeleted()
    {
        string[] aInvoice = StoreInvoice("D55-4", "Kupec D4");
        CPageReminders pPage = Assert.IsType<CPageReminders>(m_pMain.OpenMenu("Cashier", "Opomini"));
        MainSession.On(pPage, () => { pPage.m_iPartner = int.Parse(aInvoice[0]); pPage.InitializePartner(); return true; });
        m_pMain.Key(Keys.F1);
        MainSession.WaitFor(() => Cell(pPage.m_pDataGrid, "sPartner", "Kupec D4", "iTotal", true) != null, "reminder in the list");

        // F12 books the selected reminder, and the row is selected again before Delete.
        m_pMain.Key(Keys.F12);
        MainSession.WaitFor(() => Cell(pPage.m_pDataGrid, "sPartner", "Kupec D4", "bBooked", true) == "True", "booked reminder");
        m_pMain.Toolbar("Delete");
        Assert.Equal("Opomin je že knjižen in ga ni mogoče brisati.", WaitBox("booked error"));
        // The refused delete leaves the reminder stored.
        Assert.NotNull(m_pMain.Send("<GetDocuments iType=\"38\" iPartner=\"" + aInvoice[0] + "\"/>")["Document"]);
    }
}
