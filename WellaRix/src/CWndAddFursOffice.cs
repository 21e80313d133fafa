/*
 * Edits one premise record on the server through CManager.Send. OnLoad fetches the companies, the
 * workstations and, when m_iFursOffice holds a key, that premise, all in one packet. It then fills
 * the inputs and checks the stored workstations in the list. Submit validates the inputs, asks the
 * server for premises of the same company with the same ID, then sends one add or update command
 * and closes the window with OK. One shared window is kept in m_pInstance and reached through
 * Instance, so callers set m_iFursOffice before showing it and read it back after an OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

/// <summary>
/// Editor of one FURS business premise (CPageFursOffices Add and Update): company, title, premise
/// ID, address, city, locked, and the workstations that issue invoices in the premise. The
/// workstations are stored as Computer children of the FursOffice element (with the key of the
/// stored Computer, iComputer or sComputer), which is how CPageFursOffices tells the workstations
/// bound to no premise.
/// </summary>
partial class CWndAddFursOffice : CWindow
{
    /// <summary>
    /// Shared window, created on first use by Instance; the constructor stores itself here before
    /// it builds any control.
    /// </summary>
    public static CWndAddFursOffice m_pInstance;

    /// <summary>
    /// Null opens the window empty (add), a boxed key opens that premise (edit). After a save it
    /// holds the saved premise's key.
    /// </summary>
    public ValueType m_iFursOffice;

    /// <summary>
    /// Grid of label and input cells; each control is placed by looking up a cell id given in the
    /// markup, such as "iCompany" or "pComputers".
    /// </summary>
    public CPanel m_pLayout;
    public CComboBox m_pCompany;
    public CTextBox m_pTitle;
    public CTextBox m_pBusinessPremiseID;
    public CTextBox m_pAddress;
    public CTextBox m_pCity;
    public CCheckBox m_pLocked;
    /// <summary>
    /// Each item is a CComboBoxItem whose value is the workstation key string from
    /// CPageFursOffices.ComputerKey; the checked items become the Computer children that Submit
    /// sends.
    /// </summary>
    public CheckedListBox m_pComputers;

    public CWndAddFursOffice()
    {
        // init records that construction either finished or reported its failure; the finally
        // disposes the half-built window only when neither happened.
        bool init = false;
        try {
            // If a shared window already exists, a second construction returns at once without
            // building controls, so the window to use is the one from Instance.
            if(m_pInstance != null) {
                init = true;
                return;
            }
            else m_pInstance = this;

            Size = new Size(600, 440);
            Text = CTranslator.Translate("WndAddFursOffice_TITLE", "Urejanje podatkov o FURS poslovnem prostoru");
            Load += new EventHandler(OnLoad);
            Shown += new EventHandler(OnShown);
            KeyDown += new KeyEventHandler(OnKeyDown);

            m_pLayout = new CPanel();
            m_pLayout.Initialize(
                "<table>"
                    + "<tr height=\"*\">"
                    + "<td width=\"*\">"
                    + "<table>"
                    + "<tr height=\"22px\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("WndAddFursOffice_COMPANY", "Podjetje")) + "</td><td width=\"220px\" id=\"iCompany\"></td></tr>"
                    + "<tr height=\"22px\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("WndAddFursOffice_OFFICETITLE", "Naziv poslovnega prostora")) + "</td><td width=\"220px\" id=\"sTitle\"></td></tr>"
                    + "<tr height=\"22px\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("WndAddFursOffice_PREMISEID", "Oznaka poslovnega prostora")) + "</td><td width=\"120px\" id=\"sBusinessPremiseID\"></td></tr>"
                    + "<tr height=\"22px\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("WndAddFursOffice_ADDRESS", "Naslov")) + "</td><td width=\"220px\" id=\"sAddress\"></td></tr>"
                    + "<tr height=\"22px\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("WndAddFursOffice_CITY", "Naselje")) + "</td><td width=\"220px\" id=\"sCity\"></td></tr>"
                    + "<tr height=\"22px\"><td width=\"180px\">" + CXml.Escape(CTranslator.Translate("WndAddFursOffice_LOCKED", "Zaklenjen")) + "</td><td width=\"30px\" id=\"bLocked\"></td></tr>"
                    + "<tr height=\"120px\"><td width=\"180px\" valign=\"top\">" + CXml.Escape(CTranslator.Translate("WndAddFursOffice_COMPUTERS", "Delovne postaje")) + "</td><td width=\"220px\" id=\"pComputers\"></td></tr>"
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
            m_pLayout["pShortcuts"].Controls.Add(pShortcutsContainer);

            FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
            pShortcutsLeft.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

            FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
            pShortcutsRight.Dock = DockStyle.Fill;
            pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            pShortcutsContainer["pShortcutsRight"].Controls.Add(pShortcutsRight);

            // The right-hand flow runs right to left, so the single submit button sits at the
            // right edge of the grey status bar.
            AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddFursOffice_SUBMITLOWER", "potrdi"));

            m_pCompany = new CComboBox();
            m_pLayout["iCompany"].Controls.Add(m_pCompany);

            m_pTitle = new CTextBox(typeof(string));
            m_pLayout["sTitle"].Controls.Add(m_pTitle);

            m_pBusinessPremiseID = new CTextBox(typeof(string));
            m_pLayout["sBusinessPremiseID"].Controls.Add(m_pBusinessPremiseID);

            m_pAddress = new CTextBox(typeof(string));
            m_pLayout["sAddress"].Controls.Add(m_pAddress);

            m_pCity = new CTextBox(typeof(string));
            m_pLayout["sCity"].Controls.Add(m_pCity);

            m_pLocked = new CCheckBox();
            m_pLayout["bLocked"].Controls.Add(m_pLocked);

            m_pComputers = new CheckedListBox();
            m_pComputers.Dock = DockStyle.Fill;
            // With CheckOnClick, one click toggles a workstation instead of first only selecting
            // it.
            m_pComputers.CheckOnClick = true;
            m_pLayout["pComputers"].Controls.Add(m_pComputers);

            init = true;
        } catch(Exception ex) {
            // The report joins the exception message, the exception's own stack trace and the
            // current call stack, then passes the text to every CDebug output; the same block ends
            // each handler below, and the window stays open.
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

    public static CWndAddFursOffice Instance
    {
        get {
            try {
                // The window is created only when no shared window exists; if the constructor
                // fails after storing itself, Instance still returns the partly built window.
                if(m_pInstance == null) m_pInstance = new CWndAddFursOffice();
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

    /// <summary>
    /// Fills the companies and the workstations, then, in edit mode, the stored premise.
    /// </summary>
    public void OnLoad(object sender, EventArgs e)
    {
        try {
            // Every input is cleared before the request, so add mode starts blank and an edit that
            // fails partway shows no leftover values.
            m_pTitle.m_pValue = null;
            m_pBusinessPremiseID.m_pValue = null;
            m_pAddress.m_pValue = null;
            m_pCity.m_pValue = null;
            m_pLocked.Checked = false;
            // The combo's events stay off while its items and selection are rebuilt; every exit
            // path below, including the null reply and the catch, turns them back on.
            m_pCompany.m_bEventsDisabled = true;
            m_pCompany.Items.Clear();
            // The placeholder at index 0 carries a null value, which Submit reads as no company
            // chosen.
            m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddFursOffice_CHOOSECOMPANY", "Izberite podjetje")));
            m_pCompany.SelectedIndex = 0;
            m_pComputers.Items.Clear();

            // One packet carries all the requests, so the companies, the workstations and the
            // edited premise arrive in one reply as siblings under Packet.
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetComputers"));
            if(m_iFursOffice != null) {
                pRequest["Packet"].AppendChild(pRequest.CreateElement("GetFursOffices"));
                pRequest["Packet"]["GetFursOffices"].SetAttribute("iFursOffice", CXml.ObjToXml(m_iFursOffice));
            }
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
                CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                true, false, true, false) as CCommunicationDocument;

            // A null reply leaves only the placeholder in the combo and an empty workstation list.
            if(pReply == null) {
                m_pCompany.m_bEventsDisabled = false;
                return;
            }

            // Reply children are told apart by name. Company adds an int key and a title to the
            // combo, Computer adds an item to the workstation list, and any other element is
            // skipped here.
            for(XmlElement pElement = pReply["Packet"].FirstChild as XmlElement; pElement != null; pElement = pElement.NextSibling as XmlElement) {
                if(pElement.Name == "Company")
                    m_pCompany.Items.Add(new CComboBoxItem(
                        CXml.XmlToObj(typeof(int), pElement.GetAttribute("iCompany")),
                        CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string));
                else if(pElement.Name == "Computer")
                    m_pComputers.Items.Add(new CComboBoxItem(CPageFursOffices.ComputerKey(pElement), CPageFursOffices.ComputerTitle(pElement)));
            }
            // A single company is chosen at once.
            m_pCompany.SelectedIndex = (m_pCompany.Items.Count == 2) ? 1 : 0;

            // In add mode no GetFursOffices was sent, so this element is used only when a key is
            // set.
            XmlElement pFursOffice = pReply["Packet"]["FursOffice"];
            if(m_iFursOffice != null) {
                // A premise that is not there any more throws into the catch.
                m_pCompany.m_pValue = CXml.XmlToObj(typeof(int), pFursOffice.GetAttribute("iCompany"));
                m_pTitle.m_pValue = CXml.XmlToObj(typeof(string), pFursOffice.GetAttribute("sTitle")) as string;
                m_pBusinessPremiseID.m_pValue = CXml.XmlToObj(typeof(string), pFursOffice.GetAttribute("sBusinessPremiseID")) as string;
                m_pAddress.m_pValue = CXml.XmlToObj(typeof(string), pFursOffice.GetAttribute("sAddress")) as string;
                m_pCity.m_pValue = CXml.XmlToObj(typeof(string), pFursOffice.GetAttribute("sCity")) as string;
                // Only a boxed true checks the box; a null result, for example from an empty or
                // unparsable attribute, leaves it unchecked.
                m_pLocked.Checked = true.Equals(CXml.XmlToObj(typeof(bool), pFursOffice.GetAttribute("bLocked")));

                // Only Computer children of the premise count. Each is matched by its key string
                // against every list item, and a stored workstation that is missing from the list
                // is ignored.
                for(XmlElement pComputer = pFursOffice.FirstChild as XmlElement; pComputer != null; pComputer = pComputer.NextSibling as XmlElement) {
                    if(pComputer.Name != "Computer") continue;
                    string sKey = CPageFursOffices.ComputerKey(pComputer);
                    // Example: a stored key "iComputer=5" checks the list item whose value is that
                    // same string; items with other keys stay unchecked, as the list was rebuilt
                    // above.
                    for(int i = 0; i < m_pComputers.Items.Count; i++)
                        if(sKey.Equals((m_pComputers.Items[i] as CComboBoxItem).m_pValue))
                            m_pComputers.SetItemChecked(i, true);
                }
            }
            // Turned back on only after the stored company has been set into the combo.
            m_pCompany.m_bEventsDisabled = false;
        } catch(Exception ex) {
            m_pCompany.m_bEventsDisabled = false;
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }

    public void OnShown(object sender, EventArgs e)
    {
        try {
            // Focus goes to the title rather than to the company combo, which is already chosen
            // when only one company exists.
            m_pTitle.Focus();
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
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
                // Setting DialogResult on a form shown with ShowDialog closes it, so Escape leaves
                // without saving and the caller sees Cancel.
                case Keys.Escape:
                    DialogResult = DialogResult.Cancel;
                    e.Handled = true;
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
    /// Saves the premise: AddFursOffice when m_iFursOffice is null, otherwise UpdateFursOffice
    /// with that key, with iCompany, sTitle, sBusinessPremiseID, sAddress, sCity, bLocked and one
    /// Computer child per checked workstation. The premise ID is what FURS knows the premise by:
    /// up to 20 letters and digits. On success the window closes with OK; on any failure it stays
    /// open with the entered values.
    /// </summary>
    public void Submit()
    {
        try {
            // No selection, or the placeholder, gives a null iCompany; the text boxes may also
            // hold null.
            ValueType iCompany = m_pCompany.m_pValue as ValueType;
            string sTitle = m_pTitle.m_pValue as string;
            string sBusinessPremiseID = m_pBusinessPremiseID.m_pValue as string;
            string sAddress = m_pAddress.m_pValue as string;
            string sCity = m_pCity.m_pValue as string;

            if(iCompany == null) {
                CDebug.Show(CTranslator.Translate("WndAddFursOffice_COMPANYEMPTY", "Podjetje ni izbrano."), CDebug.Error);
                m_pCompany.Focus();
                return;
            }
            // The title is trimmed first, so a title of only spaces becomes "" and is rejected;
            // the trimmed value is the one that gets saved.
            if(sTitle != null) sTitle = sTitle.Trim();
            if(sTitle == null || sTitle.Equals("")) {
                CDebug.Show(CTranslator.Translate("WndAddFursOffice_TITLEEMPTY", "Naziv poslovnega prostora ni vnešen."), CDebug.Error);
                m_pTitle.Focus();
                return;
            }
            if(sBusinessPremiseID != null) sBusinessPremiseID = sBusinessPremiseID.Trim();
            // The trimmed ID must be 1 to 20 ASCII letters or digits. For example, "PP1" passes,
            // while "PP-1", "PP 1" and any 21-character ID fail.
            if(sBusinessPremiseID == null || !System.Text.RegularExpressions.Regex.IsMatch(sBusinessPremiseID, "^[0-9a-zA-Z]{1,20}$")) {
                CDebug.Show(CTranslator.Translate("WndAddFursOffice_PREMISEIDWRONG", "Oznaka poslovnega prostora mora imeti od 1 do 20 črk in številk."), CDebug.Error);
                m_pBusinessPremiseID.Focus();
                return;
            }

            // Two premises of one company cannot share an ID.
            CCommunicationDocument pCheck = new CCommunicationDocument();
            // Filtered by company and ID, so only premises that would clash come back.
            pCheck["Packet"].AppendChild(pCheck.CreateElement("GetFursOffices"));
            pCheck["Packet"]["GetFursOffices"].SetAttribute("iCompany", CXml.ObjToXml(iCompany));
            pCheck["Packet"]["GetFursOffices"].SetAttribute("sBusinessPremiseID", CXml.ObjToXml(sBusinessPremiseID));
            CCommunicationDocument pChecked = CManager.Send(CManager.m_pSession, pCheck,
                CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                true, false, true, false) as CCommunicationDocument;
            // Without a reply nothing is saved and the window stays open with its values.
            if(pChecked == null) return;
            // A match clashes unless it is the premise being edited. When editing key 7, a
            // returned premise 7 is skipped and a returned premise 9 stops the save; in add mode
            // any match stops it.
            for(XmlElement pElement = pChecked["Packet"].FirstChild as XmlElement; pElement != null; pElement = pElement.NextSibling as XmlElement)
                if(pElement.Name == "FursOffice" && (m_iFursOffice == null || !m_iFursOffice.Equals(CXml.XmlToObj(typeof(int), pElement.GetAttribute("iFursOffice"))))) {
                    CDebug.Show(CTranslator.Translate("WndAddFursOffice_PREMISEIDEXISTS", "Poslovni prostor s to oznako že obstaja."), CDebug.Error);
                    m_pBusinessPremiseID.Focus();
                    return;
                }

            string sCommand = (m_iFursOffice == null) ? "AddFursOffice" : "UpdateFursOffice";

            CCommunicationDocument pRequest = new CCommunicationDocument();
            XmlElement pCommand = pRequest.CreateElement(sCommand);
            pRequest["Packet"].AppendChild(pCommand);
            // Only an update names the premise; the add command carries no key, and the new key is
            // read from the reply below.
            if(m_iFursOffice != null) pCommand.SetAttribute("iFursOffice", CXml.ObjToXml(m_iFursOffice));
            pCommand.SetAttribute("iCompany", CXml.ObjToXml(iCompany));
            pCommand.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
            pCommand.SetAttribute("sBusinessPremiseID", CXml.ObjToXml(sBusinessPremiseID));
            // Address and city are sent untrimmed and unchecked, so null or empty values go as
            // they are.
            pCommand.SetAttribute("sAddress", CXml.ObjToXml(sAddress));
            pCommand.SetAttribute("sCity", CXml.ObjToXml(sCity));
            pCommand.SetAttribute("bLocked", CXml.ObjToXml(m_pLocked.Checked));
            // An unchecked list sends no Computer children.
            foreach(object pItem in m_pComputers.CheckedItems) {
                // The key is "iComputer=.." or "sComputer=.." (CPageFursOffices.ComputerKey).
                string sKey = (pItem as CComboBoxItem).m_pValue as string;
                // The key is split at its first '=': "iComputer=5" gives the index 9 and an
                // attribute iComputer with the value "5". The Computer element so carries
                // iComputer or sComputer, matching the stored form.
                int iSeparator = sKey.IndexOf('=');
                XmlElement pComputer = pRequest.CreateElement("Computer");
                pComputer.SetAttribute(sKey.Substring(0, iSeparator), sKey.Substring(iSeparator + 1));
                pCommand.AppendChild(pComputer);
            }
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
                CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                true, false, true, false) as CCommunicationDocument;
            // A null reply leaves m_iFursOffice and the window unchanged.
            if(pReply == null) return;

            XmlElement pFursOffice = pReply["Packet"]["FursOffice"];
            // The key is taken only from a returned FursOffice with a non-empty iFursOffice.
            // Otherwise m_iFursOffice keeps its earlier value, which is null after an add whose
            // reply lacks the key.
            if(pFursOffice != null && pFursOffice.GetAttribute("iFursOffice") != "")
                m_iFursOffice = CXml.XmlToObj(typeof(int), pFursOffice.GetAttribute("iFursOffice")) as ValueType;

            // This closes the modal window with OK; the caller then reads m_iFursOffice for the
            // saved premise's key.
            DialogResult = DialogResult.OK;
        } catch(Exception ex) {
            string sDesc = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sDesc);
            CDebug.Write(sDesc);
            CDebug.SendMail("Debug report", sDesc);
            CDebug.Show(sDesc, CDebug.Error);
        }
    }
}
