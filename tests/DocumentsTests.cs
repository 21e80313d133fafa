/*
 * Tests the documents page: listing, reprint preview, header update and XML export of a stored
 * document. AddDocument stores a document created now and returns its iSequence. OpenAndSelect
 * refreshes the page, waits for that document's row and makes it current, and MenuItem then posts
 * a context-menu click. Dialogs that the click opens are found among Application.OpenForms.
 * Private fields and methods are then reached by reflection, to read the preview's HTML or to fill
 * in and confirm the save dialog without user input.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The documents page (Nastavitve → Dokumenti): a stored document in the list, its print preview, its
// header edited through CWndUpdateDocument, its XML export, and the export without a type chosen.
[Collection("Main")]
public class DocumentsTests : MainTests
{
    /// <summary>
    /// All tests share the "Main" collection, so they never run in parallel against the one program
    /// window.
    /// </summary>
    public DocumentsTests(MainSession pMain) : base(pMain)
    {
    }

    // Stores a document created now and returns its iSequence.
    int AddDocument(string sDocument, string iPartner = "7")
    {
        // The line is consistent: 2 x 1.5 gives 3 gross, and 22 % of 2.46 nett is 0.5412, stored
        // as 0.54, which with the nett also makes 3. iPartner defaults to "7" unless the test
        // passes a partner it has created.
        XmlElement pDocument = m_pMain.Send(
            "<AddDocument iComputer=\"1\" iOffice=\"1\" iType=\"1\" iStatus=\"3\" sDocument=\"" + sDocument + "\" pCreated=\"" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\" iTotal=\"3\">" +
            "<Partner iPartner=\"" + iPartner + "\" sTitle=\"Kupec d.o.o.\"/>" +
            "<Item iItem=\"1\" sItemCipher=\"K1\" sItemTitle=\"Kava\" iAmount=\"2\" iValue=\"1.5\" iOutputTaxPercent=\"22\" iOutputTaxTotal=\"0.54\" iTotalNett=\"2.46\" iTotal=\"3\"/>" +
            "</AddDocument>")["Document"];
        // The iSequence, together with iComputer 1, is what DocumentHeaderIsUpdated uses to fetch
        // the document back.
        return int.Parse(pDocument.GetAttribute("iSequence"));
    }

    // Opens the page, refreshes it and selects the row of sDocument.
    CPageDocuments OpenAndSelect(string sDocument)
    {
        CPageDocuments pPage = Assert.IsType<CPageDocuments>(m_pMain.OpenMenu("Settings", "Dokumenti"));
        // The refresh is raised inside On, since it opens no modal window; the rows may still come
        // later, which is why they are polled below.
        MainSession.On(pPage, () => { pPage.m_pRefresh.RaiseSubmit(); return true; });
        DataGridViewRow pRow = null;
        MainSession.WaitFor(() => (pRow = MainSession.On(pPage, () =>
        {
            foreach (DataGridViewRow p in pPage.m_pDataGrid.Rows)
                if ((string)p.Cells["sDocument"].Value == sDocument)
                    return p;
            return null;
        })) != null, "document in the list");
        MainSession.On(pPage, () => { pPage.m_pDataGrid.CurrentCell = pRow.Cells["sDocument"]; return true; });
        return pPage;
    }

    void MenuItem(CPageDocuments pPage, string sName)
    {
        // The click is posted because every item used here opens a dialog or window that would
        // otherwise hold the test thread.
        pPage.BeginInvoke((Action)(() => pPage.m_pMenu.Items[sName].PerformClick()));
    }

    /// <summary>
    /// Polls until a visible form whose type name contains sTypeName is open and returns the first
    /// such form.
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

    [Fact]
    public void DocumentIsListedAndReprinted()
    {
        AddDocument("DOC-0101");
        CPageDocuments pPage = OpenAndSelect("DOC-0101");
        MenuItem(pPage, "PrintDocument");
        CWndPrintPreview pWnd = null;
        MainSession.WaitFor(() => MainSession.Shown(pWnd = CWndPrintPreview.m_pInstance), "print preview");
        string sHtml = MainSession.On(pWnd, () =>
        {
            BindingFlags eFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            // Reads the preview's private callback and its data, then calls the callback itself to
            // get the same HTML the preview renders; ToString turns the result into text for the
            // assertions.
            CWndPrintPreview.CallBack pCallBack = (CWndPrintPreview.CallBack)typeof(CWndPrintPreview).GetField("m_pCallBack", eFlags).GetValue(pWnd);
            return pCallBack(typeof(CWndPrintPreview).GetField("m_pCallBackData", eFlags).GetValue(pWnd)).ToString();
        });
        Assert.Contains("DOC-0101", sHtml);
        Assert.Contains("<td>Kava</td>", sHtml);
        // Escape closes the preview, and the wait confirms it is gone before the next test starts.
        MainSession.SubmitShortcut(pWnd, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pWnd), "preview closed");
    }

    [Fact]
    public void DocumentHeaderIsUpdated()
    {
        // the partner of the document is on the service (a missing one is reported by the dialog)
        string iPartner = m_pMain.Send("<AddPartner sTitle=\"Kupec d.o.o.\"/>")["Partner"].GetAttribute("iPartner");
        int iSequence = AddDocument("DOC-0102", iPartner);
        CPageDocuments pPage = OpenAndSelect("DOC-0102");
        MenuItem(pPage, "UpdateDocument");
        MainSession.WaitFor(() => MainSession.Shown(CWndUpdateDocument.m_pInstance), "update dialog");
        CWndUpdateDocument pWnd = CWndUpdateDocument.m_pInstance;
        // The dialog opens with the document's partner title already in the search field.
        Assert.Equal("Kupec d.o.o.", MainSession.On(pWnd, () => pWnd.m_pPartnerSearch.m_pValue as string));
        MainSession.On(pWnd, () => { pWnd.m_pNotice.m_pValue = "Popravljeno"; pWnd.m_pOrderNumber.m_pValue = "NAR-7"; return true; });
        // F12 confirms the dialog and stores the header.
        MainSession.SubmitShortcut(pWnd, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pWnd), "update dialog closed");

        XmlElement pDocument = m_pMain.Send("<GetDocuments iComputer=\"1\" iSequence=\"" + iSequence + "\"/>")["Document"];
        Assert.Equal("Popravljeno", pDocument.GetAttribute("sNotice"));
        Assert.Equal("NAR-7", pDocument.GetAttribute("sOrderNumber"));
        // Only the header fields changed; the number and the item line must still be there.
        Assert.Equal("DOC-0102", pDocument.GetAttribute("sDocument"));
        Assert.NotNull(pDocument["Item"]);
    }

    [Fact]
    public void DocumentIsExportedToXml()
    {
        AddDocument("DOC-0103");
        CPageDocuments pPage = OpenAndSelect("DOC-0103");
        string sFile = Path.Combine(StandIns.TempFolder("wrxdocs"), "document.xml");
        MenuItem(pPage, "ExportXml");
        Form pForm = OpenForm("DialogForm", "save dialog");
        m_pMain.On(() =>
        {
            BindingFlags eFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            // The dialog form keeps its FileDialog in the private field "owner". The path is typed
            // into the FileDialog's private file-name combo box, and its private save-button
            // handler is invoked, as if the user had clicked Save.
            FileDialog pDialog = (FileDialog)pForm.GetType().GetField("owner", eFlags).GetValue(pForm);
            ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", eFlags).GetValue(pDialog)).Text = sFile;
            typeof(FileDialog).GetMethod("OnClickOpenSaveButton", eFlags).Invoke(pDialog, new object[] { null, EventArgs.Empty });
            return true;
        });
        // Waits first for the file to exist with some content.
        MainSession.WaitFor(() => File.Exists(sFile) && new FileInfo(sFile).Length > 0, "exported file");
        XmlDocument pXml = new XmlDocument();
        // The file may still be being written, so loading is retried until the XML parses
        // completely.
        MainSession.WaitFor(() => { try { pXml.Load(sFile); return true; } catch (Exception) { return false; } }, "exported XML complete");
        // The exported document is the Document child of the file's root element.
        Assert.Equal("DOC-0103", pXml.DocumentElement["Document"].GetAttribute("sDocument"));
    }

    [Fact]
    public void ExportWithoutTypeIsRefused()
    {
        AddDocument("DOC-0104");
        CPageDocuments pPage = OpenAndSelect("DOC-0104");
        // Posted because the refusal opens a modal box.
        pPage.BeginInvoke((Action)(() => pPage.m_pExport.RaiseSubmit()));
        Form pBox = OpenForm("MessageBox", "error box");
        string sText = m_pMain.On(() =>
        {
            FieldInfo pField = pBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            // Falls back to the form's Text when the private message field does not exist.
            string s = pField == null ? pBox.Text : pField.GetValue(pBox) as string;
            pBox.Close();
            return s;
        });
        Assert.Equal("Tip izvoza ni izbran.", sText);
    }
}
