/*
 * Edits one storage's company, office, title and ID in a modal dialog shared by add and edit. A
 * caller sets m_iStorage, null for a new storage, and calls ShowDialog. OnLoad resets the fields,
 * loads the storage when a key is given, then fills the company box and the office box of the
 * chosen company, and OnShown focuses the company box. Changing the company reloads the offices
 * through OnValueChanged. F12 runs Submit, which checks the input, sends AddStorage or
 * UpdateStorage and closes with OK, while Escape closes with Cancel.
 */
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
    /// Set by the first constructor run; Instance returns it, so every caller shares this one
    /// window and its field values.
    /// </summary>
    public static CWndAddStorage m_pInstance;

    /// <summary>
    /// Key of the storage being edited; null means a new storage. Callers set it before ShowDialog
    /// and read it after OK, when Submit has stored the saved key.
    /// </summary>
    public ValueType m_iStorage;
    public CPanel m_pLayout;
    /// <summary>
    /// Company box; its value decides which offices InitializeOffices requests.
    /// </summary>
    public CComboBox m_pCompany;
    /// <summary>
    /// Office box, refilled by OnLoad and whenever the company changes.
    /// </summary>
    public CComboBox m_pOffice;
    public CTextBox m_pTitle;
    public CTextBox m_pId;
    public CWndAddStorage()
    {
        // As in the page class, every path through try and catch sets init, so Dispose runs only
        // if the catch block itself throws.
        bool init = false;
        try {
            // A second construction returns at once with no controls, and the first object stays
            // the instance.
            if(m_pInstance != null) {
                init = true;
                return;
            }
            else m_pInstance = this;

            Size = new Size(600, 400);
            Text = CTranslator.Translate("WndAddStorage_4BBF1E43", "Urejanje podatkov o skladišču");
            // Load refills the fields, Shown sets focus, and KeyDown handles F12 and Escape.
            Load += new EventHandler(OnLoad);
            Shown += new EventHandler(OnShown);
            KeyDown += new KeyEventHandler(OnKeyDown);

            m_pLayout = new CPanel();
            // Cells are found later by id through the panel indexer: iCompany, iOffice, sTitle and
            // sId take the input controls, and pShortcuts takes the button bar in the grey status
            // row.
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

            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize(
                "<table bgcolor=\"#808080\">"
                + "<tr height=\"*\">"
                + "<td width=\"*\" id=\"pShortcutsLeft\"></td>"
                + "<td width=\"200px\" id=\"pShortcutsRight\"></td>"
                + "</tr>"
                + "</table>"
            );
            // The nested panel splits the bar into an empty left part and a 200 px right part
            // whose buttons flow from the right edge.
            m_pLayout["pShortcuts"].Controls.Add(pShortcutsContainer);

            FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
            pShortcutsLeft.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

            FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
            pShortcutsRight.Dock = DockStyle.Fill;
            pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            pShortcutsContainer["pShortcutsRight"].Controls.Add(pShortcutsRight);

            // The window's own AddShortcutButton puts the F12 submit button in the right part.
            AddShortcutButton(
                pShortcutsRight,
                Keys.F12,
                CTranslator.Translate("WndAddStorage_SUBMITLOWER", "potrdi")
            );

            m_pCompany = new CComboBox();
            m_pLayout["iCompany"].Controls.Add(m_pCompany);
            // Only the company box gets a handler; choosing a company refills the office box.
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
            init = true;
        } finally {
            if(!init) Dispose();
        }
    }

    // destructor
    private void Destroy()
    {
        // Empty cleanup hook, called from Dispose before base disposal.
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
                // The constructor registers itself in m_pInstance before building controls and
                // catches its own errors, so a failed build still returns that partial window and
                // is not retried.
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
                // Focus is set on Shown rather than Load because a control only takes focus once
                // the window is visible.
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
            // Only the company box reloads offices, and InitializeOffices keeps the previously
            // chosen office when the new company lists it too.
            if(sender == m_pCompany) InitializeOffices();
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    public void OnLoad(object sender, EventArgs e)
    {
        try {
            // The one shared window serves add and edit, so every field is reset first.
            m_pTitle.m_pValue = null;
            m_pId.m_pValue = null;
            m_pOffice.Items.Clear();

            // Both stay null for a new storage; for an edit they receive the stored keys.
            ValueType iCompany = null;
            ValueType iOffice = null;

            if(m_iStorage != null) {
                CCommunicationDocument pRequest = new CCommunicationDocument();
                pRequest["Packet"].AppendChild(pRequest.CreateElement("GetStorages"));
                // The request asks for one storage by key, and the first Storage element of the
                // reply is used.
                pRequest["Packet"]["GetStorages"].SetAttribute("iStorage", CXml.ObjToXml(m_iStorage));
                CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
                    CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                    true, false, true, false) as CCommunicationDocument;
                // A failed request or a missing storage throws into the catch with empty fields.
                System.Xml.XmlElement pStorage = pReply["Packet"]["Storage"];

                // Keys are converted with XmlToObj and typeof(int), the same conversion
                // CPageStorages uses for its hidden columns.
                iCompany = CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iCompany")) as ValueType;
                iOffice = CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iOffice")) as ValueType;
                m_pTitle.m_pValue = CXml.XmlToObj(typeof(string), pStorage.GetAttribute("sTitle")) as string;
                m_pId.m_pValue = CXml.XmlToObj(typeof(string), pStorage.GetAttribute("sId")) as string;
            }

            // Companies are loaded after the storage so the stored company can be chosen among
            // them; InitializeCompanies may already pick a sole company.
            InitializeCompanies();
            if(iCompany != null) {
                // The flag is raised around this assignment, and the offices are then loaded once
                // by the explicit call below rather than from OnValueChanged.
                m_pCompany.m_bEventsDisabled = true;
                m_pCompany.m_pValue = iCompany;
                m_pCompany.m_bEventsDisabled = false;
            }

            // A storage stored without its company gets the company of its office.
            InitializeOffices();
            // Example: a storage with iOffice 7 and no iCompany. Office 7 is requested by key, its
            // iCompany becomes the company value, and the offices of that company are loaded again
            // so office 7 is among them.
            if(iCompany == null && iOffice != null) {
                CCommunicationDocument pRequest = new CCommunicationDocument();
                pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
                pRequest["Packet"]["GetOffices"].SetAttribute("iOffice", CXml.ObjToXml(iOffice));
                CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
                    CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                    true, false, true, false) as CCommunicationDocument;
                // With no reply or no Office element, the company stays unchosen and the office
                // list keeps only the choose item.
                if(pReply != null && pReply["Packet"]["Office"] != null) {
                    m_pCompany.m_bEventsDisabled = true;
                    m_pCompany.m_pValue = CXml.XmlToObj(typeof(int), pReply["Packet"]["Office"].GetAttribute("iCompany")) as ValueType;
                    m_pCompany.m_bEventsDisabled = false;
                    InitializeOffices();
                }
            }
            // The stored office is set last, once the office list for its company exists.
            if(iOffice != null) m_pOffice.m_pValue = iOffice;
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    /// <summary>
    /// Fills the company box with every company behind a "choose" item of null value. A company
    /// that is the only one is chosen at once.
    /// </summary>
    public void InitializeCompanies()
    {
        try {
            // The flag is raised for the whole refill and cleared in finally even on failure, so
            // clearing and refilling the box does not set off office reloads. Callers call
            // InitializeOffices themselves afterward.
            m_pCompany.m_bEventsDisabled = true;
            m_pCompany.Items.Clear();
            // The leading item has a null value, so choosing it leaves m_pValue null and Submit
            // rejects it.
            m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddStorage_CHOOSECOMPANY", "Izberite podjetje")));

            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
                CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                true, false, true, false) as CCommunicationDocument;
            // A failed request leaves only the choose item.
            if(pReply != null) {
                for(System.Xml.XmlElement pElement = pReply["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement) {
                    if(pElement.Name != "Company") continue;
                    m_pCompany.Items.Add(new CComboBoxItem(
                        CXml.XmlToObj(typeof(int), pElement.GetAttribute("iCompany")),
                        CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string));
                }
            }
            // Example: one company gives two items, so index 1 picks it; with none or several,
            // index 0 leaves the choose item.
            m_pCompany.SelectedIndex = (m_pCompany.Items.Count == 2) ? 1 : 0;
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        } finally {
            m_pCompany.m_bEventsDisabled = false;
        }
    }

    /// <summary>
    /// Fills the office box with the offices of the chosen company behind a "choose" item of null
    /// value; with no company chosen only that item is listed. The office chosen before stays
    /// chosen when the new list has it, and an office that is the only one is chosen at once.
    /// </summary>
    public void InitializeOffices()
    {
        try {
            // Captured before the items are cleared so it can be restored after the refill.
            object pPrevious = m_pOffice.m_pValue;
            m_pOffice.m_bEventsDisabled = true;
            m_pOffice.Items.Clear();
            m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddStorage_CHOOSEOFFICE", "Izberite poslovalnico")));

            // With no company there is no request, and the list holds only the choose item.
            if(m_pCompany.m_pValue != null) {
                CCommunicationDocument pRequest = new CCommunicationDocument();
                pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
                pRequest["Packet"]["GetOffices"].SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
                CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
                    CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                    true, false, true, false) as CCommunicationDocument;
                if(pReply != null) {
                    for(System.Xml.XmlElement pElement = pReply["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement) {
                        if(pElement.Name != "Office") continue;
                        m_pOffice.Items.Add(new CComboBoxItem(
                            CXml.XmlToObj(typeof(int), pElement.GetAttribute("iOffice")),
                            CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string));
                    }
                }
            }

            // Index 0 puts the choose item in place before the earlier office is tried.
            m_pOffice.SelectedIndex = 0;
            if(pPrevious != null) m_pOffice.m_pValue = pPrevious;
            // Example: a company with only office 7 gives two items, and when no earlier office
            // was restored, index 1 selects office 7.
            if(m_pOffice.m_pValue == null && m_pOffice.Items.Count == 2) m_pOffice.SelectedIndex = 1;
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        } finally {
            m_pOffice.m_bEventsDisabled = false;
        }
    }

    public void OnKeyDown(object sender, KeyEventArgs e)
    {
        try {
            // The "potrdi" shortcut button reaches this handler as F12 through CWindow.OnSubmit.
            switch(e.KeyCode) {
                case Keys.F12:
                    Submit();
                    e.Handled = true;
                    break;
                // Escape sets DialogResult to Cancel, which closes a modal window, and nothing is
                // sent.
                case Keys.Escape:
                    DialogResult = DialogResult.Cancel;
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    /// <summary>
    /// Saves the storage: AddStorage when m_iStorage is null, otherwise UpdateStorage with that
    /// key, both with iCompany, iOffice, sTitle and sId. On success m_iStorage holds the saved key
    /// and the window closes with OK; on any failure it stays open with the entered values.
    /// </summary>
    public void Submit()
    {
        try {
            // Values are read as the controls hold them; the choose items give null keys.
            ValueType iCompany = m_pCompany.m_pValue as ValueType;
            ValueType iOffice = m_pOffice.m_pValue as ValueType;
            string sTitle = m_pTitle.m_pValue as string;
            string sId = m_pId.m_pValue as string;

            // Checks run in the order company, office, title. The first failure shows its message,
            // focuses that field and returns with the window still open.
            if(iCompany == null) {
                CDebug.Show(CTranslator.Translate("WndAddStorage_COMPANYEMPTY", "Podjetje ni izbrano."), CDebug.Error);
                m_pCompany.Focus();
                return;
            }
            if(iOffice == null) {
                CDebug.Show(CTranslator.Translate("WndAddStorage_OFFICEEMPTY", "Poslovalnica ni izbrana."), CDebug.Error);
                m_pOffice.Focus();
                return;
            }
            // Example: "  North  " becomes "North", while a title of spaces only trims to empty
            // and is rejected.
            if(sTitle != null) sTitle = sTitle.Trim();
            if(sTitle == null || sTitle.Equals("")) {
                CDebug.Show(CTranslator.Translate("WndAddStorage_TITLEEMPTY", "Naziv skladišča ni vnešen."), CDebug.Error);
                m_pTitle.Focus();
                return;
            }
            // The ID is optional: it is trimmed when present and passed to ObjToXml as it is when
            // null.
            if(sId != null) sId = sId.Trim();

            string sCommand = (m_iStorage == null) ? "AddStorage" : "UpdateStorage";

            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
            // Only UpdateStorage carries the key; AddStorage leaves the key to the service.
            if(m_iStorage != null) pRequest["Packet"][sCommand].SetAttribute("iStorage", CXml.ObjToXml(m_iStorage));
            pRequest["Packet"][sCommand].SetAttribute("iCompany", CXml.ObjToXml(iCompany));
            pRequest["Packet"][sCommand].SetAttribute("iOffice", CXml.ObjToXml(iOffice));
            pRequest["Packet"][sCommand].SetAttribute("sTitle", CXml.ObjToXml(sTitle));
            pRequest["Packet"][sCommand].SetAttribute("sId", CXml.ObjToXml(sId));
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
                CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                true, false, true, false) as CCommunicationDocument;
            // Send has already reported the failure.
            if(pReply == null) return;

            // The reply is the stored storage; a new one carries the key the service gave it.
            System.Xml.XmlElement pStorage = pReply["Packet"]["Storage"];
            // When the reply carries no key, the old m_iStorage stays, which is null for an add,
            // and CPageStorages.SelectStorage then selects nothing.
            if(pStorage != null && pStorage.GetAttribute("iStorage") != "")
                m_iStorage = CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iStorage")) as ValueType;

            // Setting DialogResult on a modal window closes it, and ShowDialog returns OK to the
            // page.
            DialogResult = DialogResult.OK;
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
        // Destroy runs first and base disposal follows in finally even if it throws; without
        // disposing, only the base runs.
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
