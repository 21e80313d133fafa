/*
 * A modal editing window for one loyalty-card customer: it collects name, gender, birth date,
 * address and contact fields and writes them into a card-data record. The window is kept in the
 * static m_pInstance, created on first use of Instance. On Load, every input is cleared and the
 * country list is filled from a GetCountries request to the server. On F12, once first and last
 * name are both given, the inputs are copied into the card record held in m_pCardData and
 * DialogResult is set to OK, so the caller can read m_pCardData after the dialog returns.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;

//
// Window that can add or edit one Loyalty ESystem user.
//
class CWndAddLoyaltESystemUser : CWindow
{
    /// <summary>
    /// The single shared window; the constructor stores itself here, and Instance creates a window
    /// only while this is null.
    /// </summary>
    public static CWndAddLoyaltESystemUser m_pInstance;
    public CPanel m_pLayout;
    public CTextBox m_pFirstName;
    public CTextBox m_pLastName;
    public CComboBox m_pGender;
    public CDateTimePicker m_pDateOfBirth;
    public CTextBox m_pStreet;
    public CTextBox m_pHouseNumber;
    public CTextBox m_pHouseNumberAddition;
    public CTextBox m_pPostalCode;
    public CTextBox m_pCity;
    public CComboBox m_pCountry;
    public CTextBox m_pPhone;
    public CTextBox m_pMobile;
    public CTextBox m_pEmailAddress;
    /// <summary>
    /// Card number copied into the record on F12; nothing in this class assigns it.
    /// </summary>
    public int m_iCardNumber;
    /// <summary>
    /// Boxed card record. OnKeyUp reuses it if it holds a TCardData, otherwise starts from a new
    /// one, and always stores the filled record back here.
    /// </summary>
    public ValueType m_pCardData;

    /* ********************************************************************** */
    /* INITIALIZE METHODS                                                     */
    /* ********************************************************************** */

    public CWndAddLoyaltESystemUser()
    {
        try
        {
            // Keeps m_pInstance pointing at the first window built.
            if (m_pInstance != null)
                return;
            m_pInstance = this;

            Size = new Size(600, 400);
            Text = CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBF9DBA", "Urejanje uporabnika Loyalty kartice");

            // Load clears and refills the inputs, Shown moves focus, and KeyUp handles the F12
            // save.
            Load += OnLoad;
            Shown += OnShown;
            KeyUp += OnKeyUp;

            m_pLayout = new CPanel();
            // The layout is table markup. Every empty cell carries an id, and the input created
            // later is placed in that cell through m_pLayout["id"]. The bottom row, pStatus, holds
            // the shortcut bar, which is split again below into left and right parts.
            m_pLayout.Initialize("<table cellpadding=\"0\" cellspacing=\"0\">" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\" style=\"padding: 1px\">" +
                            "<table cellpadding=\"0\" cellspacing=\"1px\">" +
                                "<tr height=\"22px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBC9636", "Priimek")) + "</td><td id=\"sLastName\" width=\"150px\"></td></tr>" +
                                "<tr height=\"22px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBC9638", "Ime")) + "</td><td id=\"sFirstName\" width=\"150px\"></td></tr>" +
                                "<tr height=\"22px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBF9EE9", "Spol")) + "</td><td id=\"iGender\" width=\"100px\"></td></tr>" +
                                "<tr height=\"22px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBF9EEC", "Datum rojstva")) + "</td><td id=\"pDateOfBirth\" width=\"150px\"></td></tr>" +
                                "<tr height=\"22px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBF9EEE", "Ulica")) + "</td><td id=\"sStreet\" width=\"150px\"></td></tr>" +
                                "<tr height=\"22px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBF9EF1", "Hišna št.")) + "</td><td id=\"iHouseNumber\" width=\"50px\"></td></tr>" +
                                "<tr height=\"22px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBF9EF4", "Dodatek hišne št.")) + "</td><td id=\"sHouseNumberAddition\" width=\"50px\"></td></tr>" +
                                "<tr height=\"22px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBF9EF7", "Poštna št.")) + "</td><td id=\"sPostalCode\" width=\"50px\"></td></tr>" +
                                "<tr height=\"22px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBF9EFA", "Kraj")) + "</td><td id=\"sCity\" width=\"150px\"></td></tr>" +
                                "<tr height=\"22px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBF9EFD", "Država")) + "</td><td id=\"sCountry\" width=\"150px\"></td></tr>" +
                                "<tr height=\"22px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBF9EFF", "Telefon")) + "</td><td id=\"sPhone\" width=\"150px\"></td></tr>" +
                                "<tr height=\"22px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBF9F02", "GSM")) + "</td><td id=\"sMobile\" width=\"150px\"></td></tr>" +
                                "<tr height=\"22px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBF9F04", "E-mail")) + "</td><td id=\"sEmailAddress\" width=\"150px\"></td></tr>" +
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
                "</table>");
            Controls.Add(m_pLayout);

            CPanel pShortcuts = new CPanel();
            pShortcuts.Initialize("<table bgcolor=\"#808080\">" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
                        "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
                    "</tr>" +
                "</table>");
            // The shortcut bar is nested in the pShortcuts cell so it can have a fill-width left
            // column and a fixed 200px right column.
            m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

            FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
            pShortcutsLeft.Dock = DockStyle.Fill;
            pShortcuts["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

            FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
            pShortcutsRight.Dock = DockStyle.Fill;
            // Right-to-left flow packs the submit button against the right edge.
            pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            pShortcuts["pShortcutsRight"].Controls.Add(pShortcutsRight);

            // Escape (cancel) sits on the left, F12 (submit) on the right. Only F12 is handled in
            // OnKeyUp.
            AddShortcutButton(pShortcutsLeft, Keys.Escape, CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "CANCELLOWER", "prekliči"));
            AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "SUBMITLOWER", "potrdi"));

            m_pFirstName = new CTextBox(typeof(string));
            // First and last name are the only inputs marked necessary, matching the F12 check in
            // OnKeyUp.
            m_pFirstName.m_bNecessary = true;
            m_pFirstName.m_bCapsLock = false;
            m_pLayout["sFirstName"].Controls.Add(m_pFirstName);

            m_pLastName = new CTextBox(typeof(string));
            m_pLastName.m_bNecessary = true;
            m_pLastName.m_bCapsLock = false;
            m_pLayout["sLastName"].Controls.Add(m_pLastName);

            m_pGender = new CComboBox();
            m_pLayout["iGender"].Controls.Add(m_pGender);
            // The Unknown item doubles as the "choose gender" placeholder. Index 0 selects it, so
            // an untouched combo still yields a Gender value.
            m_pGender.Items.Add(new CComboBoxItem(CLoyaltESystem.Gender.Unknown, CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBFA502", "Izberite spol")));
            m_pGender.Items.Add(new CComboBoxItem(CLoyaltESystem.Gender.Male, CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBFA506", "Moški")));
            m_pGender.Items.Add(new CComboBoxItem(CLoyaltESystem.Gender.Female, CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4DBFA508", "Ženski")));
            m_pGender.SelectedIndex = 0;

            m_pDateOfBirth = new CDateTimePicker();
            m_pLayout["pDateOfBirth"].Controls.Add(m_pDateOfBirth);

            m_pStreet = new CTextBox(typeof(string));
            m_pStreet.m_bCapsLock = false;
            m_pLayout["sStreet"].Controls.Add(m_pStreet);

            // Typed as int, so its value reaches the card record as a boxed number (or null)
            // rather than text.
            m_pHouseNumber = new CTextBox(typeof(int));
            m_pHouseNumber.m_bCapsLock = false;
            m_pLayout["iHouseNumber"].Controls.Add(m_pHouseNumber);

            m_pHouseNumberAddition = new CTextBox(typeof(string));
            m_pHouseNumberAddition.m_bCapsLock = false;
            m_pLayout["sHouseNumberAddition"].Controls.Add(m_pHouseNumberAddition);

            m_pPostalCode = new CTextBox(typeof(string));
            m_pPostalCode.m_bCapsLock = false;
            m_pLayout["sPostalCode"].Controls.Add(m_pPostalCode);

            m_pCity = new CTextBox(typeof(string));
            m_pCity.m_bCapsLock = false;
            m_pLayout["sCity"].Controls.Add(m_pCity);

            // Country items are not added here; OnLoad rebuilds them from the server response.
            m_pCountry = new CComboBox();
            m_pLayout["sCountry"].Controls.Add(m_pCountry);

            m_pPhone = new CTextBox(typeof(string));
            m_pPhone.m_bCapsLock = false;
            m_pLayout["sPhone"].Controls.Add(m_pPhone);

            m_pMobile = new CTextBox(typeof(string));
            m_pMobile.m_bCapsLock = false;
            m_pLayout["sMobile"].Controls.Add(m_pMobile);

            m_pEmailAddress = new CTextBox(typeof(string));
            m_pEmailAddress.m_bCapsLock = false;
            m_pLayout["sEmailAddress"].Controls.Add(m_pEmailAddress);
        }
        catch (Exception pException)
        {
            // The report combines the exception's own trace with the current call stack. It is
            // logged twice, mailed, and shown to the user, and the window is left as far as
            // construction got.
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /* ********************************************************************** */
    /* PUBLIC METHODS                                                         */
    /* ********************************************************************** */

    public static CWndAddLoyaltESystemUser Instance
    {
        get
        {
            try
            {
                // Lazy creation: the first access builds the window, and later accesses return the
                // same object.
                if (m_pInstance == null)
                    m_pInstance = new CWndAddLoyaltESystemUser();
            }
            catch (Exception pException)
            {
                string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }

            return m_pInstance;
        }
    }
    
    /* ********************************************************************** */
    /* INTERNAL METHODS                                                       */
    /* ********************************************************************** */

    // This method gets called when the window opens.
    //
    public void OnLoad(object pSender, EventArgs pArgs)
    {
        try
        {
            // Clears every input so values from an earlier customer do not carry over. The birth
            // date is set to today because a date picker cannot be empty.
            m_pFirstName.m_pValue = null;
            m_pLastName.m_pValue = null;
            m_pGender.m_pValue = null;
            m_pDateOfBirth.Value = DateTime.Now;
            m_pStreet.m_pValue = null;
            m_pHouseNumber.m_pValue = null;
            m_pHouseNumberAddition.m_pValue = null;
            m_pPostalCode.m_pValue = null;
            m_pCity.m_pValue = null;
            m_pCountry.m_pValue = null;
            m_pPhone.m_pValue = null;
            m_pMobile.m_pValue = null;
            m_pEmailAddress.m_pValue = null;
            // Clears the old country items before the new request so the list is not duplicated.
            m_pCountry.Items.Clear();

            CCommunicationDocument pDocument = new CCommunicationDocument();
            // The request is a Packet element holding a single empty GetCountries element. The
            // reply's Packet children are read below.
            pDocument["Packet"].AppendChild(pDocument.CreateElement("GetCountries"));

            // The call blocks until the reply arrives. The cast with as turns a reply of another
            // type into null, which then fails at pResponse["Packet"] and lands in the catch.
            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

            // Walks the Packet's children in order and skips any element not named Country. The
            // loop ends when the next sibling is not an XmlElement.
            for (XmlElement pCountry = pResponse["Packet"].FirstChild as XmlElement; pCountry != null;)
            {
                if (pCountry.Name == "Country")
                {
                    XmlElement pXmlCurrentElement = pCountry;
                    // sCountry becomes the item's value (the string stored as m_sCountry) and
                    // sTitle its displayed text. A Country element missing either attribute throws
                    // here and ends in the catch, leaving the list only partly filled.
                    string sCountryEnglish = CXml.XmlToObj(typeof(string), pXmlCurrentElement.Attributes["sCountry"].Value) as string;
                    string sTitle = CXml.XmlToObj(typeof(string), pXmlCurrentElement.Attributes["sTitle"].Value) as string;
                    m_pCountry.Items.Add(new CComboBoxItem(sCountryEnglish, sTitle));
                }

                pCountry = pCountry.NextSibling as XmlElement;
            }
            // Switching Sorted on sorts the items already added; switching it off again keeps that
            // order while letting the placeholder inserted next stay at index 0.
            m_pCountry.Sorted = true;
            m_pCountry.Sorted = false;
            m_pCountry.Items.Insert(0, new CComboBoxItem(null, CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "4BD0D59E", "Izberite državo")));
            // The placeholder is selected first, so it is what shows unless the next assignment
            // picks another item.
            m_pCountry.SelectedIndex = 0;
            // Preselects the country whose value equals the Manager sLanguage option, read from
            // the options XML.
            m_pCountry.m_pValue = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sLanguage")) as string;
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // This method gets called when the window got displayed.
    //
    public void OnShown(object pSender, EventArgs pArgs)
    {
        try
        {
            // Focus starts on the last name, the first row of the layout.
            m_pLastName.Focus();
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // F12 saves the user: with the first and last name given, the card's data (m_pCardData, the
    // card m_iCardNumber) gets the entered customer and the window closes with OK for its caller.
    //
    public void OnKeyUp(object pSender, KeyEventArgs pArgs)
    {
        try
        {
            switch (pArgs.KeyCode)
            {
                case Keys.F12:
                {
                    // The text boxes hold their values as object, so as string yields null for an
                    // empty or non-string value.
                    string sLastName = m_pLastName.m_pValue as string;
                    string sFirstName = m_pFirstName.m_pValue as string;
                    // Example: last name "Novak" with an empty first name shows the error, and the
                    // window stays open with all inputs untouched.
                    if (sLastName == null || sLastName.Equals("") || sFirstName == null || sFirstName.Equals(""))
                    {
                        CDebug.Show(CTranslator.Translate("WndAddLoyaltESystemUser" + "_" + "NONAME", "Ime in priimek morata biti podana."), CDebug.Error);
                        return;
                    }

                    // TCardData is read out of a ValueType field, so it is a value type. The unbox
                    // gives a copy, and the edits below reach the caller only through the
                    // write-back to m_pCardData.
                    CLoyaltESystem.TCardData pCardData = (m_pCardData is CLoyaltESystem.TCardData) ? (CLoyaltESystem.TCardData)m_pCardData : new CLoyaltESystem.TCardData();
                    pCardData.m_iCardNumber = m_iCardNumber;
                    // Marks the card as carrying customer data now that a name is present.
                    pCardData.m_bCustomerEmpty = false;
                    pCardData.m_sLastName = sLastName;
                    pCardData.m_sFirstName = sFirstName;
                    // A value that is not a Gender, such as null, is stored as Unknown.
                    pCardData.m_iGender = (m_pGender.m_pValue is CLoyaltESystem.Gender) ? (CLoyaltESystem.Gender)m_pGender.m_pValue : CLoyaltESystem.Gender.Unknown;
                    // Date drops the time of day. A birth date left as loaded is today's date at
                    // midnight.
                    pCardData.m_pDateOfBirth = m_pDateOfBirth.Value.Date;
                    pCardData.m_sStreet = m_pStreet.m_pValue as string;
                    // Stays a boxed int, or null when no number was entered.
                    pCardData.m_iHouseNumber = m_pHouseNumber.m_pValue as ValueType;
                    pCardData.m_sHouseNumberAddition = m_pHouseNumberAddition.m_pValue as string;
                    pCardData.m_sPostalCode = m_pPostalCode.m_pValue as string;
                    pCardData.m_sCity = m_pCity.m_pValue as string;
                    // The placeholder's null value gives a null country.
                    pCardData.m_sCountry = m_pCountry.m_pValue as string;
                    pCardData.m_sPhone = m_pPhone.m_pValue as string;
                    pCardData.m_sMobile = m_pMobile.m_pValue as string;
                    pCardData.m_sEmailAddress = m_pEmailAddress.m_pValue as string;
                    m_pCardData = pCardData;

                    // Setting DialogResult on a form shown modally closes it and returns OK to the
                    // caller, which reads m_pCardData afterwards.
                    DialogResult = DialogResult.OK;
                    // Marks F12 as consumed. Other keys fall through the switch unhandled.
                    pArgs.Handled = true;
                    break;
                }
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /* ********************************************************************** */
    /* DISPOSE METHODS                                                        */
    /* ********************************************************************** */

    void Dispose()
    {
    }

    /// <summary>
    /// The parameterless Dispose runs first for managed cleanup. The try/finally makes sure
    /// base.Dispose still runs if it throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        else
        {
            // When called from the finalizer, only the base cleanup runs.
            base.Dispose(disposing);
        }
    }
}
