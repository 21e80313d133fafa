/*
 * A modal dialog that offers the languages the server does not have yet and adds the one picked.
 * On Load, InitializeLanguages asks the server for its languages with GetLanguages. It fills the
 * combo box from CManager.GetLanguages, leaving out codes the server already holds and two fixed
 * codes, with a placeholder on top. F12 calls Submit, which sends AddLanguage and sets
 * DialogResult to OK so the caller of ShowDialog can reload; Escape sets Cancel.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

partial class CWndAddLanguage : CWindow
{
    /// <summary>
    /// Set by the first constructor call; Instance returns this one window for every use, so each
    /// ShowDialog reuses it.
    /// </summary>
    public static CWndAddLanguage m_pInstance;
    public CPanel m_pLayout;
    public CComboBox m_pLanguage;
    public CTextBox m_pTitle;

    /// <summary>
    /// The finally block disposes the window only when an exception stopped the constructor before
    /// m_pInstance was set.
    /// </summary>
    public CWndAddLanguage()
        : base()
    {
        try
        {
            if (m_pInstance != null)
                return;

            m_pInstance = this;

            Size = new Size(600, 400);

            Text = CTranslator.Translate("WndAddLanguage" + "_" + "50BCB2B4", "Urejanje jezikov");

            // The language list is built on Load, from the server's languages at that moment.
            Load += OnLoad;
            Shown += OnShown;
            KeyDown += OnKeyDown;

            m_pLayout = new CPanel();
            // The sLanguage cell holds the combo box, and the pShortcuts cell in the bottom
            // pStatus row holds the shortcut bar built below.
            m_pLayout.Initialize("<table><tr height=\"*\"><td width=\"*\"><table><tr height=\"22px\"><td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddLanguage" + "_" + "50BCAA8E", "Jezik")) + "</td><td width=\"220px\" id=\"sLanguage\"></td></tr></table></td></tr><tr height=\"30px\" id=\"pStatus\"><td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\"><table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td></tr></table></td></tr></table>");
            this.Controls.Add(m_pLayout);

            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcutsLeft\"></td><td width=\"200px\" id=\"pShortcutsRight\"></td></tr></table>");
            m_pLayout["pShortcuts"].Controls.Add(pShortcutsContainer);
            FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
            pShortcutsLeft.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcutsLeft"].Controls.Add(pShortcutsLeft);
            FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
            pShortcutsRight.Dock = DockStyle.Fill;
            // Right-to-left flow keeps the potrdi button at the right edge of its 200px cell.
            pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            pShortcutsContainer["pShortcutsRight"].Controls.Add(pShortcutsRight);
            AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddLanguage" + "_" + "SUBMITLOWER", "potrdi"));

            m_pLanguage = new CComboBox();
            m_pLayout["sLanguage"].Controls.Add(m_pLanguage);
            m_pLanguage.ValueChanged += OnValueChanged;
        }
        catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
        finally { if (m_pInstance == null) { Dispose(); } }
    }

    private void Cleanup()
    {
        try
        {
        }
        catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    /// <summary>
    /// Builds the dialog on first use and returns null if the constructor fails before registering
    /// itself.
    /// </summary>
    public static CWndAddLanguage Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null)
                {
                    CWndAddLanguage pInstance = new CWndAddLanguage();
                }
            }
            catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
            return m_pInstance;
        }
    }

    public void InitializeLanguages()
    {
        try
        {
            // Codes the server already has; only the presence of a key matters, since the
            // Hashtable indexer gives null for a key it does not hold.
            Hashtable pIgnore = new Hashtable();
            {
                CCommunicationDocument pDocumentSend = new CCommunicationDocument();
                pDocumentSend["Packet"].AppendChild(pDocumentSend.CreateElement("GetLanguages"));
                // A null reply makes the Packet lookup throw before Items.Clear below, so the
                // catch reports it and the combo box keeps its previous items.
                CCommunicationDocument pDocumentReceive = CManager.Send(CManager.m_pSession, pDocumentSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                foreach (XmlElement pLanguage in pDocumentReceive["Packet"].ChildNodes)
                {
                    if(pLanguage.Name != "Language")
                        continue;
                    string sLanguage = CXml.XmlToObj(typeof(string), pLanguage.Attributes["sLanguage"].Value) as string;
                    pIgnore[sLanguage] = true;
                }
            }
            m_pLanguage.Items.Clear();
            // The candidates are the keys of CManager.GetLanguages in whatever order the Hashtable
            // gives; the sort below sets the shown order.
            Hashtable pLanguages = CManager.GetLanguages();
            foreach (string sKey in pLanguages.Keys)
            {
                string sLanguage = sKey;
                // SL and BS are never offered, and ZH is offered under the code CN. The rename
                // comes before the ignore check, so a server that already has CN also hides ZH.
                if(sLanguage == "SL" || sLanguage == "BS")
                    continue;
                else if(sLanguage == "ZH")
                    sLanguage = "CN";
                if (pIgnore[sLanguage] != null)
                    continue;
                // Titles are built the same way as in CPageLanguages.InitializePage, so a language
                // reads the same in the dialog and in the grid.
                string sTranslationGUI = CManager.GetLanguageTitle(sLanguage, CManager.ApplicationLanguage, false);
                string sTranslationOrg = CManager.GetLanguageTitle(sLanguage, sLanguage, false);
                string sTranslationEN = CManager.GetLanguageTitle(sLanguage, "EN", false);
                string sTitle = sLanguage;
                if (sTranslationGUI != null && !sTranslationGUI.Equals(""))
                    sTitle = sTranslationGUI;
                else if (sTranslationEN != null && !sTranslationEN.Equals(""))
                    sTitle = sTranslationEN;
                if (sTranslationOrg != null && !sTranslationOrg.Equals("") && sLanguage != CManager.ApplicationLanguage)
                    sTitle += " (" + sTranslationOrg + ")";
                // The item carries the code as its value, which Submit reads through m_pValue, and
                // the title as its text.
                m_pLanguage.Items.Add(new CComboBoxItem(sLanguage, sTitle));
            }
            // Turning Sorted on sorts the items added so far. Turning it off again keeps that
            // order while letting the placeholder be inserted at index 0 and stay first.
            m_pLanguage.Sorted = true;
            m_pLanguage.Sorted = false;
            // The placeholder has a null value, which Submit refuses with an error.
            m_pLanguage.Items.Insert(0, new CComboBoxItem(null, CTranslator.Translate("WndAddLanguage" + "_" + "50BCACC4", "Izberite jezik")));
            // Selecting it means the dialog opens with no language picked.
            m_pLanguage.SelectedIndex = 0;
        }
        catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    public void OnLoad(object _sender, EventArgs _data)
    {
        try
        {
            InitializeLanguages();
        }
        catch(Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    public void OnShown(object _sender, EventArgs _data)
    {
        try
        {
        }
        catch(Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    public void OnValueChanged(object _sender, EventArgs _data)
    {
        try
        {
        }
        catch(Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    public void OnKeyDown(object _sender, KeyEventArgs _data)
    {
        try
        {
            // The "potrdi" shortcut button reaches this handler as F12 through CWindow.OnSubmit.
            switch (_data.KeyCode)
            {
                case Keys.F12: Submit(); _data.Handled = true; break;
                // Setting DialogResult on a form shown with ShowDialog closes it; Cancel makes
                // CPageLanguages.Add skip its reload.
                case Keys.Escape: DialogResult = DialogResult.Cancel; _data.Handled = true; break;
            }
        }
        catch(Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    /// <summary>
    /// Adds the picked language to the server (AddLanguage with sLanguage) and closes with OK. With
    /// the placeholder still selected, or when the request fails, the dialog stays open.
    /// </summary>
    public void Submit()
    {
        try
        {
            string sLanguage = m_pLanguage.m_pValue as string;
            // The placeholder's null value and an empty value are both refused before anything is
            // sent.
            if (sLanguage == null || sLanguage.Equals(""))
            {
                CDebug.Show(CTranslator.Translate("WndAddLanguage" + "_" + "LANGUAGEEMPTY", "Jezik ni izbran."), CDebug.Error);
                // Focus returns to the combo box so a language can be picked straight away.
                m_pLanguage.Focus();
                return;
            }

            CCommunicationDocument pDocumentSend = new CCommunicationDocument();
            pDocumentSend["Packet"].AppendChild(pDocumentSend.CreateElement("AddLanguage"));
            // The code goes in the sLanguage attribute, the same shape CPageLanguages.Delete uses
            // for DeleteLanguage.
            pDocumentSend["Packet"]["AddLanguage"].SetAttribute("sLanguage", CXml.ObjToXml(sLanguage));
            CCommunicationDocument pDocumentReceive = CManager.Send(CManager.m_pSession, pDocumentSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has already reported the failure; the choice stays for another try.
            if (pDocumentReceive == null)
                return;

            // Setting OK closes the modal dialog and makes ShowDialog in CPageLanguages.Add return
            // OK, which triggers its reload.
            DialogResult = DialogResult.OK;
        }
        catch(Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    /// <summary>
    /// Cleanup runs in the try so that base.Dispose(true) still runs in the finally if it throws.
    /// </summary>
    protected override void Dispose(bool _disposing)
    {
        if (_disposing)
        {
            try
            {
                Cleanup();
            }
            finally { base.Dispose(true); }
        }
        else
            base.Dispose(false);
    }
}
