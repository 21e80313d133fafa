using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime;
using System.Media;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;

partial class CWndAddStorage : CWindow
{
    /// <summary>
    /// Set by the first constructor call before the window is built. Later constructions return at
    /// once without building any controls.
    /// </summary>
    public static CWndAddStorage m_pInstance;

    /// <summary>
    /// Declared as ValueType, so it can hold null as well as a boxed value.
    /// </summary>
    public ValueType m_iStorage;
    public CPanel m_pLayout;
    public CComboBox m_pCompany;
    public CComboBox m_pOffice;
    public CTextBox m_pTitle;
    public CTextBox m_pId;
    public CWndAddStorage()
    {
        // Set on every finished path, including the catch, so Dispose in the finally runs only if
        // the error reporting throws.
        bool init = false;
        try {
            if(m_pInstance != null) {
                init = true;
                return;
            }
            else m_pInstance = this;

            Size = new Size(600, 400);
            Text = CTranslator.Translate("WndAddStorage_4BBF1E43", "Urejanje podatkov o skladišču");
            Load += new EventHandler(OnLoad);
            Shown += new EventHandler(OnShown);
            KeyDown += new KeyEventHandler(OnKeyDown);

            m_pLayout = new CPanel();
            // The ids in this markup (iCompany, iOffice, sTitle, sId, pShortcuts) are the keys
            // used below to place controls, so they must match those lookups.
            m_pLayout.Initialize(
                "<table>"
                    + "<tr height=\"*\">"
                    + "<td width=\"*\">"
                    + "<table>"

                    + "<tr height=\"22px\">"
                    + "<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddStorage_COMPANY", "Podjetje")) + "</td>"
                    + "<td width=\"160px\" id=\"iCompany\"></td>"
                    + "</tr>"

                    + "<tr height=\"22px\">"
                    + "<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddStorage_OFFICE", "Poslovalnica")) + "</td>"
                    + "<td width=\"160px\" id=\"iOffice\"></td>"
                    + "</tr>"

                    + "<tr height=\"22px\">"
                    + "<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddStorage_4BD0CE0B", "Naziv skladišča")) + "</td>"
                    + "<td width=\"160px\" id=\"sTitle\"></td>"
                    + "</tr>"

                    + "<tr height=\"22px\">"
                    + "<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddStorage_4BD0CE0E", "ID skladišča")) + "</td>"
                    + "<td width=\"160px\" id=\"sId\"></td>"
                    + "</tr>"
                    
                    + "</table>"
                    + "</td>"
                    + "</tr>"

                    + "<tr height=\"30px\" id=\"pStatus\">"
                    + "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">"
                    + "<table bgcolor=\"#808080\">"
                    + "<tr height=\"*\">"
                    + "<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>"
                    + "</tr>"
                    + "</table>"
                    + "</td>"
                    + "</tr>"
                + "</table>"
            );
            Controls.Add(m_pLayout);

            // The shortcut strip splits into a stretching left cell and a fixed 200px right cell.
            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize(
                "<table bgcolor=\"#808080\">"
                + "<tr height=\"*\">"
                + "<td width=\"*\" id=\"pShortcutsLeft\"></td>"
                + "<td width=\"200px\" id=\"pShortcutsRight\"></td>"
                + "</tr>"
                + "</table>"
            );
            m_pLayout["pShortcuts"].Controls.Add(pShortcutsContainer);

            FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
            pShortcutsLeft.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

            FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
            pShortcutsRight.Dock = DockStyle.Fill;
            // Right-to-left flow keeps the submit button against the right edge of its cell.
            pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            pShortcutsContainer["pShortcutsRight"].Controls.Add(pShortcutsRight);

            AddShortcutButton(
                pShortcutsRight,
                Keys.F12,
                CTranslator.Translate("WndAddStorage_SUBMITLOWER", "potrdi")
            );

            m_pCompany = new CComboBox();
            m_pLayout["iCompany"].Controls.Add(m_pCompany);
            // The office choice depends on the company. Any change of company calls
            // InitializeOffices through OnValueChanged.
            m_pCompany.ValueChanged += new EventHandler(OnValueChanged);

            m_pOffice = new CComboBox();
            m_pLayout["iOffice"].Controls.Add(m_pOffice);

            m_pTitle = new CTextBox(typeof(string));
            m_pLayout["sTitle"].Controls.Add(m_pTitle);

            m_pId = new CTextBox(typeof(string));
            m_pLayout["sId"].Controls.Add(m_pId);
            
            init = true;
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
            // An error leaves this window as the instance with only the controls built before the
            // failure.
            init = true;
        } finally {
            if(!init) Dispose();
        }
    }

    // destructor
    private void Destroy()
    {
        try {

        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    // singleton
    public static CWndAddStorage Instance
    {
        get {
            try {
                // The constructor reports its own errors, so the returned window may be only
                // partly built.
                if(m_pInstance == null) m_pInstance = new CWndAddStorage();
            } catch(Exception ex) {
                string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sDesc);
                CDebug.Write(sDesc);
                CDebug.SendMail("Debug report", sDesc);
                CDebug.Show(sDesc, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    public void OnShown(object sender, EventArgs e)
    {
        try {
                // Focus starts on the company because the office list depends on it.
                m_pCompany.Focus();
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    public void OnValueChanged(object sender, EventArgs e)
    {
        try {
            // Only the company box is subscribed, but the sender is still checked before offices
            // are reloaded.
            if(sender == m_pCompany) InitializeOffices();
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Destroy runs only on an explicit dispose. The finally makes base.Dispose(true) run even
        // if Destroy throws.
        if(disposing) {
            try {
                Destroy();
            } finally {
                base.Dispose(true);
            }
        }
        else base.Dispose(false);
    }
}
