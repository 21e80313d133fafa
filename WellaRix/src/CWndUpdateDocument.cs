/*
 * Edits the header of one existing document: its type, notice, order number and partner, with its
 * payments shown read-only. The caller sets m_iComputer and m_iSequence, then shows the reused
 * window from Instance. OnLoad fetches the document, fills the fields and resolves the partner
 * through InitializePartner. Submit sends an UpdateDocument built from the document as read, with
 * the edited values laid over it. m_pXmlDocument, m_iPartner and m_bPartnerNecessary carry state
 * from loading to submitting, so OnLoad resets them first. Every handler reports its errors
 * through CDebug and does not rethrow them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml;
using System.Windows.Forms;

partial class CWndUpdateDocument : CWindow
{
    /* Private constants */
    private const string m_sLocalHeader = "WndUpdateDocument_";

    /* Public static fields */
    public static CWndUpdateDocument m_pInstance;

    /* Public fields */
    public ValueType m_iComputer;
    /// <summary>
    /// Together with m_iComputer, identifies the document to load. Both must be boxed ints, because
    /// OnLoad unboxes them with an int cast.
    /// </summary>
    public ValueType m_iSequence;
    public CPanel m_pLayout;

    /// <summary>
    /// Offers the fixed list of document type codes built in the constructor. Its value becomes the
    /// document's iType.
    /// </summary>
    public CComboBox m_pType;
    public CPaymentTerm m_pPaymentTerm;
    /// <summary>
    /// Boxed id of the partner shown. Null means no partner, and Submit then leaves the document's
    /// Partner element out.
    /// </summary>
    public ValueType m_iPartner;
    /// <summary>
    /// Shows the partner title. InitializePartner writes it with events off, and Submit gives it
    /// focus when a partner is required.
    /// </summary>
    public CTextBox m_pPartnerSearch;
    public CPictureBox m_pPartner;
    public CPictureBox m_pPartnerUpdate;
    public CPictureBox m_pPartnerRemove;
    public CDataGridView m_pPayments;
    public CDataGridView m_pItems;
    public CTextBox m_pTotal;
    public CTextBox m_pDifference;

    public ArrayList m_aShortcuts;
    public CTouchKeyboard m_pTouchKeypad;
    public ToolTip m_pToolTip;

    public CTextBox m_pNotice;
    public CTextBox m_pOrderNumber;

    public bool m_bDeferred;

    /// <summary>
    /// The Document element as read in OnLoad. Submit copies it as the base of the update, and when
    /// it is null Submit does nothing.
    /// </summary>
    public XmlElement m_pXmlDocument;

    public ValueType m_iPartnersCostCenter;

    public ContextMenuStrip m_pMenu;

    /// <summary>
    /// Set when the document's partner is missing on the server. Submit then requires a new partner
    /// before it sends anything.
    /// </summary>
    public bool m_bPartnerNecessary;

    /* Constructors */
    public CWndUpdateDocument()
    {
        try
        {
            // Only the first construction builds the window; later ones go through Instance.
            if (m_pInstance != null) return;
            m_pInstance = this;

            Size = new System.Drawing.Size(640, 480);
            Text = CTranslator.Translate(CWndUpdateDocument.m_sLocalHeader + "TITLE", "Popravek glave dokumenta");
            Load += new EventHandler(OnLoad);
            Shown += new EventHandler(OnShown);
            // OnClosing takes CancelEventArgs. It can still be bound to FormClosing because
            // FormClosingEventArgs derives from CancelEventArgs.
            FormClosing += new FormClosingEventHandler(OnClosing);
            KeyDown += new KeyEventHandler(OnKeyDown);

            m_pLayout = new CPanel();
            // The cells in this markup are reached later by id, for example m_pLayout["iType"] for
            // the type box. The labels are escaped because they are inserted into the markup text.
            m_pLayout.Initialize("<table cellpadding=\"0\" cellspacing=\"0\">" +
                                 "<tr height=\"*\">" +
                                 "<td width=\"*\" style=\"padding: 1px\">" +
                                 "<table cellpadding=\"0\" cellspacing=\"1px\">" +
                                 "<tr height=\"21px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate(CWndUpdateDocument.m_sLocalHeader + "TYPE", "Tip dokumenta")) + "</td><td id=\"iType\" width=\"200px\"></td></tr>" +
                                 "<tr height=\"21px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate(CWndUpdateDocument.m_sLocalHeader + "PARTNER", "Partner")) + "</td><td id=\"sPartnerSearch\" width=\"250px\"></td><td id=\"pPartnerUpdate\" width=\"20px\"></td><td id=\"pPartnerRemove\" width=\"20px\"></td></tr>" +
                                 "<tr height=\"21px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate(CWndUpdateDocument.m_sLocalHeader + "ORDERNUMBER", "Številka naročila")) + "</td><td id=\"sOrderNumber\" width=\"200px\"></td></tr>" +
                                 "<tr height=\"21px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate(CWndUpdateDocument.m_sLocalHeader + "NOTICE", "Opomba")) + "</td><td id=\"sNotice\" width=\"400px\"></td></tr>" +
                                 "<tr height=\"*\"><td width=\"*\" id=\"pPayments\"></td></tr>" +
                                 "</table>" +
                                 "</td>" +
                                 "</tr>" +
                                 "<tr height=\"30px\">" +
                                 "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
                                 "<table bgcolor=\"#808080\">" +
                                 "<tr height=\"*\"><td width=\"*\" id=\"pShortcutsLeft\"></td><td width=\"200px\" id=\"pShortcutsRight\"></td></tr>" +
                                 "</table>" +
                                 "</td>" +
                                 "</tr>" +
                                 "</table>");
            Controls.Add(m_pLayout);

            FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
            pShortcutsLeft.Dock = DockStyle.Fill;
            m_pLayout["pShortcutsLeft"].Controls.Add(pShortcutsLeft);
            FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
            pShortcutsRight.Dock = DockStyle.Fill;
            pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            m_pLayout["pShortcutsRight"].Controls.Add(pShortcutsRight);
            // Escape cancels and F12 confirms, matching OnKeyDown. Enter is not a shortcut in this
            // window.
            AddShortcutButton(pShortcutsLeft, Keys.Escape, CTranslator.Translate(CWndUpdateDocument.m_sLocalHeader + "CANCELLOWER", "prekliči"));
            AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate(CWndUpdateDocument.m_sLocalHeader + "SUBMITLOWER", "potrdi"));

            m_pType = new CComboBox();
            // Only these type codes can be picked. Each is shown with the title that
            // CDocument.DocumentTypeTitle gives it.
            foreach (int iType in new int[] { 1, 2, 3, 5, 6, 7, 10, 14, 15, 20, 27 })
            {
                m_pType.Items.Add(new CComboBoxItem(iType, CDocument.DocumentTypeTitle(iType)));
            }
            m_pLayout["iType"].Controls.Add(m_pType);

            m_pPartnerSearch = new CTextBox(typeof(string));
            m_pLayout["sPartnerSearch"].Controls.Add(m_pPartnerSearch);

            m_pOrderNumber = new CTextBox(typeof(string));
            m_pLayout["sOrderNumber"].Controls.Add(m_pOrderNumber);

            m_pNotice = new CTextBox(typeof(string));
            m_pLayout["sNotice"].Controls.Add(m_pNotice);

            // The document's payments, as the reply lists them; shown for reference.
            m_pPayments = new CDataGridView();
            m_pPayments.AllowUserToAddRows = false;
            m_pPayments.AllowUserToDeleteRows = false;
            m_pPayments.ReadOnly = true;
            m_pPayments.Columns.Add(new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate(CWndUpdateDocument.m_sLocalHeader + "PAYMENT", "Plačilo"), typeof(string), null));
            // Amounts are typed as decimal, matching the decimal values that OnLoad reads.
            m_pPayments.Columns.Add(new CDataGridViewTextBoxColumn("iValue", CTranslator.Translate(CWndUpdateDocument.m_sLocalHeader + "VALUE", "Znesek"), typeof(decimal), null));
            m_pLayout["pPayments"].Controls.Add(m_pPayments);
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Reads the document m_iComputer/m_iSequence from the server and fills the header fields.
    /// </summary>
    public void OnLoad(object pSource, EventArgs pArguments)
    {
        try
        {
            // The window is reused across showings, so the previous document's state is cleared
            // before the new one is fetched.
            m_pXmlDocument = null;
            m_iPartner = null;
            m_bPartnerNecessary = false;
            m_pPayments.Rows.Clear();

            // Both ids must be set before the window loads. A null makes the cast throw, and the
            // handler below reports it.
            CCommunicationDocument pDocument = CDocument.GetDocument((int)m_iComputer, (int)m_iSequence);
            // When the reply or its Document element is missing, a message is shown and
            // DialogResult is set to Cancel, so the caller sees that nothing was loaded.
            if (pDocument == null || pDocument["Packet"]["Document"] == null)
            {
                CDebug.Show(CTranslator.Translate(CWndUpdateDocument.m_sLocalHeader + "NOTFOUND", "Dokument ne obstaja."), CDebug.Error);
                DialogResult = DialogResult.Cancel;
                return;
            }
            m_pXmlDocument = pDocument["Packet"]["Document"];

            m_pType.m_pValue = CXml.XmlToObj(typeof(int), m_pXmlDocument.GetAttribute("iType"));
            m_pNotice.m_pValue = CXml.XmlToObj(typeof(string), m_pXmlDocument.GetAttribute("sNotice"));
            m_pOrderNumber.m_pValue = CXml.XmlToObj(typeof(string), m_pXmlDocument.GetAttribute("sOrderNumber"));
            // Only a Partner child element supplies a partner. Without it, m_iPartner stays null
            // and InitializePartner hides the partner buttons.
            if (m_pXmlDocument["Partner"] != null)
            {
                m_iPartner = CXml.XmlToObj(typeof(int), m_pXmlDocument["Partner"].GetAttribute("iPartner")) as ValueType;
            }
            InitializePartner();

            // Payments are read from the Document's direct children. Each row gets the payment's
            // sTitle and its iValue as a decimal.
            foreach (XmlNode pNode in m_pXmlDocument.ChildNodes)
            {
                if (pNode.Name == "Payment")
                {
                    XmlElement pPayment = pNode as XmlElement;
                    m_pPayments.Rows.Add(CXml.XmlToObj(typeof(string), pPayment.GetAttribute("sTitle")), CXml.XmlToObj(typeof(decimal), pPayment.GetAttribute("iValue")));
                }
            }
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    public void OnKeyDown(object pSource, KeyEventArgs pArguments)
    {
        try
        {
            // F12 goes through Submit's checks. Escape closes with Cancel without sending
            // anything.
            switch (pArguments.KeyCode)
            {
                case Keys.F12: // potrdi
                    Submit();
                    pArguments.Handled = true;
                    break;
                case Keys.Escape: // prekliči
                    DialogResult = DialogResult.Cancel;
                    pArguments.Handled = true;
                    break;
            }
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Writes the edited header back: the whole document as read, with the new type, notice and
    /// order number, through UpdateDocument. A partner that InitializePartner found missing must
    /// be chosen again first.
    /// </summary>
    public void Submit()
    {
        try
        {
            // Nothing was loaded, for example after OnLoad reported a missing document, so there
            // is nothing to send.
            if (m_pXmlDocument == null) return;

            if (m_bPartnerNecessary && m_iPartner == null)
            {
                CDebug.Show(CTranslator.Translate(CWndUpdateDocument.m_sLocalHeader + "PARTNERNECESSARY", "Partner ni izbran."), CDebug.Error);
                m_pPartnerSearch.Focus();
                return;
            }
            // The document must have a type before the update is sent.
            if (m_pType.m_pValue == null)
            {
                CDebug.Show(CTranslator.Translate(CWndUpdateDocument.m_sLocalHeader + "TYPEEMPTY", "Tip dokumenta ni izbran."), CDebug.Error);
                return;
            }

            CCommunicationDocument pRequest = new CCommunicationDocument();
            XmlElement pCommand = pRequest.CreateElement("UpdateDocument");
            // Every attribute of the document as read is copied first, so the fields this window
            // does not edit are sent back unchanged.
            foreach (XmlAttribute pAttribute in m_pXmlDocument.Attributes)
            {
                pCommand.SetAttribute(pAttribute.Name, pAttribute.Value);
            }
            foreach (XmlNode pChild in m_pXmlDocument.ChildNodes)
            {
                // The extended office/company/cashier elements come from the registries, not the document.
                if (pChild.Name == "Office" || pChild.Name == "Company" || pChild.Name == "Cashier") continue;
                if (pChild.Name == "Partner" && m_iPartner == null) continue;
                // ImportNode with deep set to true copies the child and its whole subtree into the
                // request's document. A node that belongs to another XmlDocument cannot be
                // appended directly.
                pCommand.AppendChild(pRequest.ImportNode(pChild, true));
            }
            // The edited values are set last and overwrite the copies taken from the read
            // document. For example, if iType 1 was read and 3 was chosen, 3 is sent.
            pCommand.SetAttribute("iType", CXml.ObjToXml(m_pType.m_pValue));
            pCommand.SetAttribute("sNotice", CXml.ObjToXml(m_pNotice.m_pValue));
            pCommand.SetAttribute("sOrderNumber", CXml.ObjToXml(m_pOrderNumber.m_pValue));
            pRequest["Packet"].AppendChild(pCommand);

            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Without a reply the window stays open.
            if (pResponse == null) return;

            // OK tells the caller that the update was sent.
            DialogResult = DialogResult.OK;
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    /* Destructors */
    private void Destroy()
    {
        // Dispose calls this before the base form is disposed. It has nothing to release.
        try
        {
        }
        catch (Exception pException)
        {
            // The error is reported through CDebug and not rethrown.
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    /* Public static properties */
    public static CWndUpdateDocument Instance
    {
        get
        {
            try
            {
                // The window is built on first read. If the constructor throws, the error is
                // reported, null is returned, and the next read tries again.
                if (m_pInstance == null) m_pInstance = new CWndUpdateDocument();
            }
            catch (Exception pException)
            {
                string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

                CDebug.Debug(sStackTrace);
                CDebug.Write(sStackTrace);
                CDebug.SendMail("Debug report", sStackTrace);
                CDebug.Show(sStackTrace, CDebug.Error);
            }

            return m_pInstance;
        }
    }

    /// <summary>
    /// Shows the partner named by m_iPartner in the search box, together with the edit and remove
    /// buttons, after asking the server for its title. A partner the server no longer returns is
    /// cleared and marked as required.
    /// </summary>
    public void InitializePartner()
    {
        try
        {
            // The search box is cleared with events off, so clearing it does not run its change
            // handlers.
            m_pPartnerSearch.m_bEventsDisabled = true;
            m_pPartnerSearch.m_pValue = null;
            m_pPartnerSearch.m_bEventsDisabled = false;

            // A null m_iPartner means no partner is set, so the edit and remove buttons are
            // hidden.
            if (m_iPartner == null)
            {
                m_pLayout["pPartnerUpdate"].m_bVisible = false;
                m_pLayout["pPartnerRemove"].m_bVisible = false;
            }
            else
            {
                CCommunicationDocument pDocument = new CCommunicationDocument();
                // The server is asked for the partner by iPartner, and the reply is expected to
                // carry a Packet/Partner element.
                pDocument["Packet"].AppendChild(pDocument.CreateElement("GetPartners"));
                pDocument["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
                CCommunicationDocument pRDocument = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

                XmlElement pXmlPartner = pRDocument["Packet"]["Partner"];

                // The partner was not found on the server. The buttons are hidden, the error is
                // shown and the partner is cleared.
                if (pXmlPartner == null)
                {
                    m_pLayout["pPartnerUpdate"].m_bVisible = false;
                    m_pLayout["pPartnerRemove"].m_bVisible = false;

                    CDebug.Show(CTranslator.Translate(CWndUpdateDocument.m_sLocalHeader + "55952D2C", "Pozor ! Partner v šifrantu ne obstaja. Verjetno je bil deaktiviran. Če želite narediti popravek dokumenta, je potrebno ponovno aktivirati partnerja ali pa izbrati drugega aktivnega partnerja."), CDebug.Error);
                    m_bPartnerNecessary = true;
                    // m_iPartner is cleared before the recursive call, so that call takes the null
                    // branch and stops after one level.
                    m_iPartner = null;
                    InitializePartner();

                    return;
                }

                // The reply must carry sTitle. Without it, .Value throws and the handler below
                // reports the error.
                string sTitle = CXml.XmlToObj(typeof(string), pXmlPartner.Attributes["sTitle"].Value) as string;

                // The title is set with events off, so showing it does not start a partner search.
                m_pPartnerSearch.m_bEventsDisabled = true;
                m_pPartnerSearch.m_pValue = sTitle;
                m_pPartnerSearch.m_bEventsDisabled = false;

                // Both buttons are shown only after a title was found.
                m_pLayout["pPartnerUpdate"].m_bVisible = true;
                m_pLayout["pPartnerRemove"].m_bVisible = true;
            }
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    public void OnShown(object pSource, EventArgs pArguments)
    {
        try
        {
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    public void OnClosing(object pSource, CancelEventArgs pArguments)
    {
        try
        {
            // EndEdit returns false when the pending cell value cannot be committed. Closing is
            // then cancelled, so the edit is not lost.
            if (m_pPayments.EndEdit() == false)
            {
                pArguments.Cancel = true;

                return;
            }
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Stores the window's maximized state and normal size under Options/WndUpdateDocument and
    /// saves the options. For example, a window resized to 800 by 600 and not maximized stores
    /// bMaximized false, iWidth 800 and iHeight 600.
    /// </summary>
    public void OnResize(object pSource, EventArgs pArguments)
    {
        try
        {
            bool bMaximized = this.WindowState == FormWindowState.Maximized;

            // The Options/WndUpdateDocument element must already exist. If it does not, the
            // indexer returns null and this line throws.
            COptions.m_pOptions["Options"]["WndUpdateDocument"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));

            // The size is stored only when the window is not maximized, so the maximized bounds
            // never overwrite the normal size.
            if (bMaximized == false)
            {
                COptions.m_pOptions["Options"]["WndUpdateDocument"].SetAttribute("iWidth", CXml.ObjToXml(this.Width));
                COptions.m_pOptions["Options"]["WndUpdateDocument"].SetAttribute("iHeight", CXml.ObjToXml(this.Height));
            }

            // Options are saved on every Resize event, and that includes each step of a drag.
            COptions.SaveOptions();
        }
        catch (Exception pException)
        {
            string sStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sStackTrace);
            CDebug.Write(sStackTrace);
            CDebug.SendMail("Debug report", sStackTrace);
            CDebug.Show(sStackTrace, CDebug.Error);
        }
    }

    /// <summary>
    /// Destroy runs only for explicit disposal. Disposal from the finalizer goes straight to the
    /// base.
    /// </summary>
    protected override void Dispose(bool bDisposing)
    {
        if (bDisposing)
        {
            try
            {
                // Destroy runs first. The finally block still disposes the base if Destroy throws.
                Destroy();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else base.Dispose(false);
    }
}
