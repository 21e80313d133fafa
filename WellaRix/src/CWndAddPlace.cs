/*
 * Dialog for adding a place or editing an existing one, with a title, a cipher and a free-text
 * field. Only one instance exists at a time, kept in m_pInstance and handed out by Instance. If
 * m_iPlace holds a key when the form loads, OnLoad asks the service for that place with a
 * GetPlaces packet and fills the fields from the reply. F12 or the shortcut button calls Submit,
 * which sends AddPlace or UpdatePlace and closes with OK on success. Escape closes with Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

partial class CWndAddPlace : CWindow
{
    /// <summary>
    /// The one live dialog. The constructor registers itself here, and Instance reads it.
    /// </summary>
    public static CWndAddPlace m_pInstance = null;

    /// <summary>
    /// Key of the place being edited, held as a boxed value so that null can mean a new place. Set
    /// it before the form loads to edit a place; Submit overwrites it with the key the service
    /// returns.
    /// </summary>
    public ValueType m_iPlace = null;

    public CPanel m_pLayout = null;
    public CTextBox m_pTitle = null;
    public CTextBox m_pCipher = null;
    public CTextBox m_pCustomText = null;

    public CWndAddPlace()
    {
        // The finally block disposes the base form only if this flag is still false when the
        // constructor exits. Both the normal path and the catch path set it to true.
        bool bDisposed = false;

        try
        {
            // A second construction while an instance is registered returns before building any
            // controls, and it leaves the registered instance unchanged.
            if (CWndAddPlace.m_pInstance != null)
            {
                bDisposed = true;

                return;
            }

            CWndAddPlace.m_pInstance = this;

            Size = new Size(600, 400);

            // Each translation key joins the window name and a code with an underscore; the second
            // argument is the fallback text.
            Text = CTranslator.Translate("WndAddPlace" + "_" + "506BF8A4", "Urejanje podatkov prostora");

            Load += new EventHandler(OnLoad);
            Shown += new EventHandler(OnShown);

            KeyDown += new KeyEventHandler(OnKeyDown);


            ////


            m_pLayout = new CPanel();
            // Cells with an id attribute are the keys later used through the panel's indexer to
            // put controls into them. The ids are sTitle, sCipher, sCustomText and pShortcuts.
            m_pLayout.Initialize
            (
                "<table>" +

                "<tr height=\"*\">" +
                "<td width=\"*\">" +
                    "<table>" +
                    "<tr height=\"22px\">" +
                    "<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddPlace" + "_" + "4D4745C9", "Naziv")) + "</td>" +
                    "<td width=\"160px\" id=\"sTitle\"></td>" +
                    "</tr>" +

                    "<tr height=\"22px\">" +
                    "<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddPlace" + "_" + "506BF8C3", "Šifra")) + "</td>" +
                    "<td width=\"70px\" id=\"sCipher\"></td>" +
                    "</tr>" +

                    "<tr height=\"100px\">" +
                    "<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddPlace" + "_" + "506BF8C6", "Poljubno besedilo")) + "</td>" +
                    "<td width=\"260px\" id=\"sCustomText\"></td>" +
                    "</tr>" +
                    "</table>" +
                "</td>" +
                "</tr>" +

                "<tr height=\"30px\" id=\"pStatus\">" +
                "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
                    "<table bgcolor=\"#808080\">" +
                    "<tr height=\"*\">" +
                    "<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>" +
                    "</tr>" +
                    "</table>" +
                "</td>" +
                "</tr>" +

                "</table>"
            );

            Controls.Add(m_pLayout);


            // A two-cell bar is nested in the pShortcuts cell, with a left flow area and a 200px
            // right flow area for shortcut buttons.
            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize
            (
                "<table bgcolor=\"#808080\">" +
                "<tr height=\"*\">" +
                "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
                "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
                "</tr>" +
                "</table>"
            );
            m_pLayout["pShortcuts"].Controls.Add(pShortcutsContainer);

            FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
            pShortcutsLeft.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

            FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
            pShortcutsRight.Dock = DockStyle.Fill;
            // The right area flows right to left, so its buttons line up from the right edge.
            pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            pShortcutsContainer["pShortcutsRight"].Controls.Add(pShortcutsRight);

            // The confirm button is bound to F12, the same key OnKeyDown turns into Submit.
            AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddPlace" + "_" + "SUBMITLOWER", "potrdi"));


            ////


            m_pTitle = new CTextBox(typeof(string));
            m_pTitle.m_bSelectAll = false;
            m_pLayout["sTitle"].Controls.Add(m_pTitle);
            
            m_pCipher = new CTextBox(typeof(string));
            m_pCipher.m_bSelectAll = false;
            m_pLayout["sCipher"].Controls.Add(m_pCipher);

            m_pCustomText = new CTextBox(typeof(string));
            m_pCustomText.m_bSelectAll = false;
            // The custom text box spans several lines and fills the 100px-high row built for it.
            m_pCustomText.Multiline = true;
            m_pCustomText.m_bCapsLock = false;
            m_pLayout["sCustomText"].Controls.Add(m_pCustomText);


            bDisposed = true;
        }
        catch (Exception oException)
        {
            // Every catch block here builds the same report from the exception message, its stack
            // trace and the current call stack. It then logs the report, writes it, mails it and
            // shows it as an error, without rethrowing.
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);

            bDisposed = true;
        }
        finally { if (!bDisposed) base.Dispose(true); }
    }

    /// <summary>
    /// Cleanup hook that Dispose calls before the base form is disposed; its try block is currently
    /// empty.
    /// </summary>
    private void InternalDispose()
    {
        try
        {
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public static CWndAddPlace Instance
    {
        get
        {
            try
            {
                // Creating the window also stores it in m_pInstance, so the next call returns the
                // same object until that field is cleared.
                if (m_pInstance == null) CWndAddPlace.m_pInstance = new CWndAddPlace();
            }
            catch (Exception oException)
            {
                string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }

            return CWndAddPlace.m_pInstance;
        }
    }


    //
    // Events
    //
    public void OnLoad(Object oSender, EventArgs e)
    {
        try
        {
            // Fields are cleared on every load, so a reused instance never shows values from an
            // earlier edit.
            m_pTitle.m_pValue = null;
            m_pCipher.m_pValue = null;
            m_pCustomText.m_pValue = null;

            // Without a key the dialog is adding a new place, so the fields stay empty and no
            // request is sent.
            if (m_iPlace == null) return;

            ////


            XmlDocument pPacket = new CCommunicationDocument();
            pPacket["Packet"].AppendChild(pPacket.CreateElement("GetPlaces"));
            // The key is serialised with CXml.ObjToXml so the service gets it in the same form
            // Submit uses for UpdatePlace.
            pPacket["Packet"]["GetPlaces"].SetAttribute("iPlace", CXml.ObjToXml(m_iPlace));

            pPacket = CManager.Send(CManager.m_pSession, pPacket, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

            // Each attribute read from the reply is converted back to a string. If the reply or
            // its Place element is missing, the exception falls to the catch below.
            XmlElement pPlace = pPacket["Packet"]["Place"];

            m_pTitle.m_pValue = CXml.XmlToObj(typeof(string), pPlace.GetAttribute("sTitle")) as string;
            m_pCipher.m_pValue = CXml.XmlToObj(typeof(string), pPlace.GetAttribute("sCipher")) as string;
            m_pCustomText.m_pValue = CXml.XmlToObj(typeof(string), pPlace.GetAttribute("sCustomText")) as string;
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnShown(Object oSender, EventArgs e)
    {
        try
        {
            // Focus goes to the title on display because it is the only field Submit requires.
            m_pTitle.Focus();
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }


    public void OnKeyDown(Object oSender, KeyEventArgs e)
    {
        try
        {
            // The "potrdi" shortcut button reaches this handler as F12 through CWindow.OnSubmit.
            switch (e.KeyCode)
            {
                case Keys.F12: Submit(); e.Handled = true; break;
                // Cancel closes the dialog without sending anything and leaves m_iPlace as it was.
                case Keys.Escape: DialogResult = DialogResult.Cancel; e.Handled = true; break;
            }
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Saves the place: AddPlace when m_iPlace is null, otherwise UpdatePlace with that key, both
    /// with sTitle, sCipher and sCustomText. On success m_iPlace holds the saved key and the dialog
    /// closes with OK; on any failure it stays open with the entered values.
    /// </summary>
    public void Submit()
    {
        try
        {
            string sTitle = m_pTitle.m_pValue as string;
            string sCipher = m_pCipher.m_pValue as string;
            string sCustomText = m_pCustomText.m_pValue as string;

            // The title is trimmed before the check, so input of only spaces, such as "   ",
            // becomes "" and is rejected like a missing title.
            if (sTitle != null)
                sTitle = sTitle.Trim();
            if (sTitle == null || sTitle.Equals(""))
            {
                CDebug.Show(CTranslator.Translate("WndAddPlace" + "_" + "TITLEEMPTY", "Naziv ni vnešen."), CDebug.Error);
                m_pTitle.Focus();
                return;
            }
            // The cipher is trimmed but may stay null or empty. The custom text is sent exactly as
            // typed, including its line breaks.
            if (sCipher != null)
                sCipher = sCipher.Trim();

            // The choice rests only on m_iPlace: null gives AddPlace; a key such as 42 gives
            // UpdatePlace with iPlace set to that key.
            string sCommand = (m_iPlace == null) ? "AddPlace" : "UpdatePlace";

            XmlDocument pPacket = new CCommunicationDocument();
            pPacket["Packet"].AppendChild(pPacket.CreateElement(sCommand));
            if (m_iPlace != null)
                pPacket["Packet"][sCommand].SetAttribute("iPlace", CXml.ObjToXml(m_iPlace));
            pPacket["Packet"][sCommand].SetAttribute("sTitle", CXml.ObjToXml(sTitle));
            pPacket["Packet"][sCommand].SetAttribute("sCipher", CXml.ObjToXml(sCipher));
            pPacket["Packet"][sCommand].SetAttribute("sCustomText", CXml.ObjToXml(sCustomText));

            pPacket = CManager.Send(CManager.m_pSession, pPacket, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has already reported the failure.
            if (pPacket == null)
                return;

            // The reply is the stored place; a new one carries the key the service gave it.
            XmlElement pPlace = pPacket["Packet"]["Place"];
            // The key is replaced only when the reply has a non-empty iPlace attribute. For
            // example, iPlace="42" becomes an int 42, boxed into m_iPlace. A reply without it
            // keeps the earlier key.
            if (pPlace != null && pPlace.GetAttribute("iPlace") != "")
                m_iPlace = CXml.XmlToObj(typeof(int), pPlace.GetAttribute("iPlace")) as ValueType;

            // Setting DialogResult closes the form when it was opened with ShowDialog. Callers
            // then read m_iPlace for the saved key.
            DialogResult = DialogResult.OK;
        }
        catch (Exception oException)
        {
            string sMessage = oException.Message + "(" + oException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }


    ////


    protected override void Dispose(bool disposing)
    {
        // When disposing is true, InternalDispose runs first and base.Dispose follows in finally,
        // so the base form is disposed even if InternalDispose throws.
        if (disposing)
        {
            try
            {
                InternalDispose();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            // When called from a finaliser, only the base class's unmanaged cleanup runs, and
            // InternalDispose is skipped.
            base.Dispose(false);
        }
    }
}
