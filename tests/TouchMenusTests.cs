/*
 * Drives the touch keyboards page of the running program through its public fields and shortcut
 * keys. It checks the outcome both in the page's tree view and through XML requests sent to the
 * service with Send. Each test opens the page with OpenMenu and changes controls inside lambdas
 * handed to MainSession.On. It waits with WaitFor on a condition before reading state that changes
 * once a dialog closes. Node finds tree nodes by text, AnswerMessageBox reads and answers a
 * visible message box, and AddKeyboard fills and saves the F1 dialog. A dialog or box must be
 * shown before it is read.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The touch keyboards page (Šifranti/Touch tipk.): a keyboard with an article key is made through
// its dialog and stands in the tree and in the service; it is deleted; the article of a key is
// edited in the item editor; the dialogs refuse an empty name.
[Collection("Main")]
public class TouchMenusTests : MainTests
{
    /// <summary>
    /// The shared MainSession is handed to MainTests. Collection("Main") puts this class in one
    /// xUnit collection with the others marked the same way, so their tests do not run in parallel
    /// on the one session.
    /// </summary>
    public TouchMenusTests(MainSession pMain) : base(pMain)
    {
    }

    // The node of the tree with this text, or null.
    static TreeNode Node(CPageTouchMenus pPage, string sText)
    {
        // The search runs in a lambda given to MainSession.On with the page, and only the found
        // node or null comes back.
        return MainSession.On(pPage, () =>
        {
            // pFind is declared null first and assigned afterwards, because a lambda cannot name
            // itself in its own initializer. The recursive call inside reads the variable once it
            // already holds the lambda.
            Func<TreeNodeCollection, TreeNode> pFind = null;
            pFind = aNodes =>
            {
                // The search is depth first in tree order: a node is tested before its children,
                // and the first match wins. With two nodes of equal text, the earlier and higher
                // one is returned.
                foreach (TreeNode pNode in aNodes)
                {
                    if (pNode.Text == sText)
                        return pNode;
                    TreeNode pFound = pFind(pNode.Nodes);
                    if (pFound != null)
                        return pFound;
                }
                return null;
            };
            // The search starts at the root collection, so an empty tree gives null.
            return pFind(pPage.m_pTreeView.Nodes);
        });
    }

    // The message box of the window's thread; answers it with eResult and returns its text.
    string AnswerMessageBox(string sWhat, DialogResult eResult)
    {
        // pBox is assigned inside the wait condition, so when WaitFor ends it holds the box that
        // was found.
        Form pBox = null;
        MainSession.WaitFor(() => (pBox = m_pMain.On(() =>
        {
            // Any visible open form whose type name contains MessageBox counts, and the first one
            // in Application.OpenForms is taken.
            foreach (Form pForm in Application.OpenForms)
                if (pForm.GetType().Name.Contains("MessageBox") && pForm.Visible)
                    return pForm;
            // The cast gives the lambda a Form return type, which a bare null would not.
            return (Form)null;
        })) != null, sWhat);
        return m_pMain.On(() =>
        {
            // The text comes from the private field msgbox_text when the form's type has it.
            // Otherwise GetField gives null and the form's Text is used instead.
            System.Reflection.FieldInfo pField = pBox.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            string sMessage = pField == null ? pBox.Text : pField.GetValue(pBox) as string;
            // The result is set before Close, so the code that showed the box receives eResult.
            pBox.DialogResult = eResult;
            pBox.Close();
            return sMessage;
        });
    }

    // Makes the keyboard sTitle with one article key (the article of sCipher) through F1.
    void AddKeyboard(CPageTouchMenus pPage, string sTitle, string sCipher)
    {
        // F1 opens the new keyboard dialog. Its instance is read from the static m_pInstance only
        // after it is shown.
        m_pMain.Key(Keys.F1);
        MainSession.WaitFor(() => MainSession.Shown(CWndAddTouchMenu.m_pInstance), "touch menu dialog");
        CWndAddTouchMenu pDialog = CWndAddTouchMenu.m_pInstance;
        MainSession.On(pDialog, () =>
        {
            // A null m_iTouchMenu marks the dialog as making a new keyboard rather than editing
            // one.
            Assert.Null(pDialog.m_iTouchMenu);
            pDialog.m_pTitle.m_pValue = sTitle;
            // One row and two columns give two keys. Keys(0, 1) is row 0, column 1, which the
            // service later reports as iColumn 1.
            pDialog.m_pRows.m_pValue = 1;
            pDialog.m_pColumns.m_pValue = 2;
            CTouchScreen.TouchEventArgs pTouch = new CTouchScreen.TouchEventArgs();
            pTouch.m_pKey = pDialog.m_pTouchMenu.Keys(0, 1);
            // The NotNull check on m_pCurrentKey below relies on this OnSubmit having made the
            // touched key the current one before its type and article are set.
            pDialog.OnSubmit(pDialog.m_pTouchMenu, pTouch);
            pDialog.m_pKeyTypeItem.Checked = true;
            // The cipher typed into the article search must resolve to an article before saving,
            // which the assertion confirms.
            pDialog.m_pKeyItemSearch.m_pValue = sCipher;
            Assert.NotNull(pDialog.m_pCurrentKey.m_iItem);
            return true;
        });
        // F12 saves. The dialog closing and the title appearing in the tree both come after the
        // save, so each is waited for.
        MainSession.SubmitShortcut(pDialog, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pDialog), "touch menu dialog closed");
        MainSession.WaitFor(() => Node(pPage, sTitle) != null, "keyboard in the tree");
    }

    [Fact]
    public void KeyboardIsAddedAndDeleted()
    {
        // The article is made through the service first, so that AddKeyboard can find it by cipher
        // TM1. Its iItem is kept to compare with the stored key.
        string sItem = m_pMain.Send("<AddItem sCipher=\"TM1\" sTitle=\"Kava\" sTouchTitle=\"\"/>")["Item"].GetAttribute("iItem");
        CPageTouchMenus pPage = Assert.IsType<CPageTouchMenus>(m_pMain.OpenMenu("Registries", "Touch tipk."));
        AddKeyboard(pPage, "Pijače", "TM1");

        XmlElement pKeyboard = null;
        // GetTouchKeyboards lists all keyboards. The one titled Pijače is picked, and if there
        // were several, the last one wins.
        foreach (XmlElement p in m_pMain.Send("<GetTouchKeyboards/>").ChildNodes)
            if (p.GetAttribute("sTitle") == "Pijače")
                pKeyboard = p;
        Assert.NotNull(pKeyboard);
        // bRoot true and one row come from the dialog. The key's iColumn 1 matches Keys(0, 1), and
        // its sTitle is the article title Kava, given that sTouchTitle was sent empty.
        Assert.Equal("true", pKeyboard.GetAttribute("bRoot"));
        Assert.Equal("1", pKeyboard.GetAttribute("iRows"));
        Assert.Equal(sItem, pKeyboard["Key"].GetAttribute("iItem"));
        Assert.Equal("1", pKeyboard["Key"].GetAttribute("iColumn"));
        Assert.Equal("Kava", pKeyboard["Key"].GetAttribute("sTitle"));

        // Delete, confirmed
        MainSession.On(pPage, () => { pPage.m_pTreeView.SelectedNode = Node(pPage, "Pijače"); return true; });
        // The Delete tool asks first. The question must contain izbrisati and is answered Yes.
        m_pMain.Toolbar("Delete");
        Assert.Contains("izbrisati", AnswerMessageBox("delete question", DialogResult.Yes));
        MainSession.WaitFor(() => Node(pPage, "Pijače") == null, "keyboard gone from the tree");
        // Asking by the deleted iTouchKeyboard id returns no TouchKeyboard element.
        Assert.Null(m_pMain.Send("<GetTouchKeyboards iTouchKeyboard=\"" + pKeyboard.GetAttribute("iTouchKeyboard") + "\"/>")["TouchKeyboard"]);
    }

    [Fact]
    public void ArticleOfKeyIsEditedInItemEditor()
    {
        // A unit is made so that the item editor can be checked to show it. iPrice 2.5 is checked
        // later to survive the edit.
        string sUnit = m_pMain.Send("<AddUnit sTitle=\"kos\"/>")["Unit"].GetAttribute("iUnit");
        string sItem = m_pMain.Send("<AddItem sCipher=\"TM2\" sTitle=\"Čaj\" sTouchTitle=\"\" iUnit=\"" + sUnit + "\" iPrice=\"2.5\"/>")["Item"].GetAttribute("iItem");
        CPageTouchMenus pPage = Assert.IsType<CPageTouchMenus>(m_pMain.OpenMenu("Registries", "Touch tipk."));
        AddKeyboard(pPage, "Topli napitki", "TM2");

        // "Prikazuj artikle" shows the article keys under their keyboard
        MainSession.On(pPage, () => { pPage.m_pDisplayItems.Checked = true; return true; });
        MainSession.WaitFor(() => Node(pPage, "TM2 Čaj") != null, "article in the tree");
        MainSession.On(pPage, () => { pPage.m_pTreeView.SelectedNode = Node(pPage, "TM2 Čaj"); return true; });
        // F2 on the selected article node opens the item editor, not the keyboard dialog.
        m_pMain.Key(Keys.F2);
        MainSession.WaitFor(() => MainSession.Shown(CWndAddItem.m_pInstance), "item editor");
        CWndAddItem pDialog = CWndAddItem.m_pInstance;
        MainSession.On(pDialog, () =>
        {
            Assert.Equal("Čaj", pDialog.m_pTitle.m_pValue);
            Assert.Equal(int.Parse(sUnit), pDialog.m_pUnit.m_pValue);
            pDialog.m_pTitle.m_pValue = "Zeliščni čaj";
            pDialog.m_pBarcode.m_pValue = "3830001";
            // OnSubmit on m_pBarcodeAdd adds the typed barcode to the item; the Barcode check
            // against the service below expects it.
            pDialog.OnSubmit(pDialog.m_pBarcodeAdd, EventArgs.Empty);
            return true;
        });
        MainSession.SubmitShortcut(pDialog, Keys.F12);
        MainSession.WaitFor(() => !MainSession.Shown(pDialog), "item editor closed");
        // The node text follows the new title, which shows that the tree was refreshed after the
        // save.
        MainSession.WaitFor(() => Node(pPage, "TM2 Zeliščni čaj") != null, "edited article in the tree");

        XmlElement pItem = m_pMain.Send("<GetItems iItem=\"" + sItem + "\"/>")["Item"];
        Assert.Equal("Zeliščni čaj", pItem.GetAttribute("sTitle"));
        Assert.Equal("2.5", pItem.GetAttribute("iPrice"));
        Assert.Equal("3830001", pItem["Barcode"].GetAttribute("sBarcode"));
        // The article nodes are turned off again, leaving the page showing keyboards only.
        MainSession.On(pPage, () => { pPage.m_pDisplayItems.Checked = false; return true; });
    }

    // The tree of the keyboards is drawn: a click at a keyboard's node selects it, F2 edits it.
    [Fact]
    public void ClickedKeyboardIsSelectedAndEdited()
    {
        // The two keyboards are made directly through the service, so only the page's tree and
        // click handling are exercised.
        m_pMain.Send("<AddTouchKeyboard sTitle=\"Sladice\" bRoot=\"true\" iRows=\"1\" iColumns=\"1\"/>");
        m_pMain.Send("<AddTouchKeyboard sTitle=\"Solate\" bRoot=\"true\" iRows=\"1\" iColumns=\"1\"/>");
        CPageTouchMenus pPage = Assert.IsType<CPageTouchMenus>(m_pMain.OpenMenu("Registries", "Touch tipk."));
        MainSession.WaitFor(() => Node(pPage, "Solate") != null, "keyboards in the tree");
        MainSession.On(pPage, () =>
        {
            // The click point is the centre of the node's Bounds, in the tree's client
            // coordinates.
            System.Drawing.Rectangle pBounds = Node(pPage, "Solate").Bounds;
            MouseEventArgs pClick = new MouseEventArgs(MouseButtons.Left, 1, pBounds.X + pBounds.Width / 2, pBounds.Y + pBounds.Height / 2, 0);
            // OnMouseDown and OnMouseUp are protected members of Control, so they are called by
            // reflection on the tree, down before up as in a real click.
            foreach (string sEvent in new[] { "OnMouseDown", "OnMouseUp" })
                typeof(Control).GetMethod(sEvent, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(pPage.m_pTreeView, new object[] { pClick });
            return true;
        });
        // SelectedNode is read on the page, and null becomes a null text so that the compare fails
        // cleanly.
        Assert.Equal("Solate", MainSession.On(pPage, () => pPage.m_pTreeView.SelectedNode == null ? null : pPage.m_pTreeView.SelectedNode.Text));

        m_pMain.Key(Keys.F2);
        MainSession.WaitFor(() => MainSession.Shown(CWndAddTouchMenu.m_pInstance), "touch menu dialog");
        // The dialog opened by F2 shows the selected keyboard's title. Escape then closes it
        // without saving.
        Assert.Equal("Solate", MainSession.On(CWndAddTouchMenu.m_pInstance, () => CWndAddTouchMenu.m_pInstance.m_pTitle.m_pValue));
        MainSession.SubmitShortcut(CWndAddTouchMenu.m_pInstance, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(CWndAddTouchMenu.m_pInstance), "touch menu dialog closed");
    }

    [Fact]
    public void EmptyNamesAreRefused()
    {
        CPageTouchMenus pPage = Assert.IsType<CPageTouchMenus>(m_pMain.OpenMenu("Registries", "Touch tipk."));
        m_pMain.Key(Keys.F1);
        MainSession.WaitFor(() => MainSession.Shown(CWndAddTouchMenu.m_pInstance), "touch menu dialog");
        // posted: the error box is modal
        CWndAddTouchMenu pTouchDialog = CWndAddTouchMenu.m_pInstance;
        m_pMain.Window.BeginInvoke((Action)(() => pTouchDialog.OnKeyDown(pTouchDialog, new KeyEventArgs(Keys.F12))));
        // AnswerMessageBox answers the box while the posted F12 handler waits on it. OK closes the
        // box and the keyboard dialog stays open.
        Assert.Equal("Naziv ni vnešen.", AnswerMessageBox("empty keyboard name", DialogResult.OK));
        Assert.True(MainSession.Shown(CWndAddTouchMenu.m_pInstance));
        MainSession.SubmitShortcut(CWndAddTouchMenu.m_pInstance, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(CWndAddTouchMenu.m_pInstance), "touch menu dialog closed");

        string sItem = m_pMain.Send("<AddItem sCipher=\"TM3\" sTitle=\"Sok\"/>")["Item"].GetAttribute("iItem");
        // The editor is pointed at the new item inside On and then shown modally through
        // BeginInvoke, so the test thread is not held by ShowDialog.
        CWndAddItem pDialog = m_pMain.On(() => { CWndAddItem.Instance.m_iItem = int.Parse(sItem); return CWndAddItem.Instance; });
        m_pMain.Window.BeginInvoke((Action)(() => pDialog.ShowDialog()));
        MainSession.WaitFor(() => MainSession.Shown(pDialog), "item editor");
        // A title of a single space is expected to get the same refusal as an empty one.
        MainSession.On(pDialog, () => { pDialog.m_pTitle.m_pValue = " "; return true; });
        m_pMain.Window.BeginInvoke((Action)(() => pDialog.OnKeyDown(pDialog, new KeyEventArgs(Keys.F12))));
        Assert.Equal("Naziv ni vnešen.", AnswerMessageBox("empty item name", DialogResult.OK));
        MainSession.SubmitShortcut(pDialog, Keys.Escape);
        MainSession.WaitFor(() => !MainSession.Shown(pDialog), "item editor closed");
        // After Escape the stored title is still Sok, so the refused save wrote nothing.
        Assert.Equal("Sok", m_pMain.Send("<GetItems iItem=\"" + sItem + "\"/>")["Item"].GetAttribute("sTitle"));
    }
}
