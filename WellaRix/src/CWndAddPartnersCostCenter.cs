/*
 * Runs a modal form for entering a partner's cost center: cipher, title, address, postcode, city,
 * country and a notice for documents. A caller fills the public m_s fields (or clears them with
 * Reset), shows the one shared instance, and after an OK result reads the same fields back. OnLoad
 * fills the country list from the server, picks a starting country and copies the fields into the
 * controls. Changes to the postcode or country look up the city through RefreshCity. F12 checks
 * the title and copies the controls back into the fields before closing with OK, and Escape closes
 * with Abort.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using System.Management;
using System.ServiceProcess;
using System.Security;
using System.Runtime.InteropServices;
using System.Web.Services;
using System.Data.SqlClient;
using Microsoft.JScript;
class CWndAddPartnersCostCenter : CWindow {

//Fields:

    //Static:
    public static CWndAddPartnersCostCenter m_pInstance;

    //Instance:
    public string m_sDefaultCountry;
    /// <summary>
    /// Values exchanged with the caller. OnLoad copies them into the controls, and the F12 branch
    /// of OnKeyUp overwrites them from the controls. Because the instance is reused, they keep
    /// their values between showings until Reset clears them. A non-empty m_sCountry wins over
    /// every default country that OnLoad would pick.
    /// </summary>
    public string m_sCipher;
    public string m_sTitle;
    public string m_sAddress;
    public string m_sPost;
    public string m_sCity;
    public string m_sCountry;
    public string m_sNotice;
    /// <summary>
    /// Table layout whose cells are found by id, as in m_pLayout["sCipher"]. Each id in the markup
    /// below must match a lookup in the constructor.
    /// </summary>
    CPanel m_pLayout;
    /// <summary>
    /// Answer to the GetCompanies request sent in OnLoad. Only the sCountry attributes of its
    /// Company elements are read, to pick a default country.
    /// </summary>
    CCommunicationDocument m_pRCompanies;
    CTextBox m_pCipher;
    CTextBox m_pTitle;
    CTextBox m_pAddress;
    CTextBox m_pPost;
    CTextBox m_pCity;
    /// <summary>
    /// Each item pairs a country code with a title. Index 0 is a placeholder whose value is null,
    /// so an unselected country reads back as null.
    /// </summary>
    CComboBox m_pCountry;
    CTextBox m_pNotice;

//Constructor:
    public CWndAddPartnersCostCenter() : base() {
        // Stays false only when an exception escapes the catch block itself; the finally then
        // disposes the half-built form.
        bool bInitialized=false;
        try {
            // A second construction while an instance exists returns here at once. The new object
            // gets no controls or handlers, and Instance keeps handing out the first one.
            if (m_pInstance!=null) {
                bInitialized=true;
                return;
            }
            // Registered before any control is built, so if a later step throws, Instance still
            // returns this object.
            m_pInstance=this;
            Size=new Size(400,300);
            Text=CTranslator.Translate("WndAddPartnersCostCenter"+"_"+"54B7E687","Stroškovno mesto partnerja");
            Load+=new EventHandler(OnLoad);
            base.Shown+=new EventHandler(OnShown);
            base.KeyDown+=new KeyEventHandler(OnKeyDown);
            base.KeyUp+=new KeyEventHandler(OnKeyUp);
            base.Closing+=new CancelEventHandler(OnClosing);
            m_pLayout=new CPanel();
            // The cell ids in this markup (sCipher, sTitle, sAddress, sPost, sCity, sCountry,
            // sNotice and pShortcuts) are the names used below to place each control. Renaming one
            // on either side leaves its lookup without a cell. Labels go through CXml.Escape
            // because they are placed inside the markup text.
            m_pLayout.Initialize(
                "<table cellpadding=\"0\" cellspacing=\"0\">"+
                "<tr height=\"*\">"+
                "<td width=\"*\" style=\"padding: 1px\">"+
                "<table cellpadding=\"0\" cellspacing=\"1px\">"+
                "<tr height=\"21px\"><td width=\"150px\">"+CXml.Escape(CTranslator.Translate("WndAddPartnersCostCenter"+"_"+"54BCEDC8","Šifra"))+"</td><td width=\"80px\" id=\"sCipher\"></td></tr>"+
                "<tr height=\"21px\"><td width=\"150px\">"+CXml.Escape(CTranslator.Translate("WndAddPartnersCostCenter"+"_"+"4BD0CED8","Naziv"))+"</td><td width=\"220px\" id=\"sTitle\"></td></tr>"+
                "<tr height=\"21px\"><td width=\"150px\">"+CXml.Escape(CTranslator.Translate("WndAddPartnersCostCenter"+"_"+"4BD0CEDB","Naslov"))+"</td><td width=\"220px\" id=\"sAddress\"></td></tr>"+
                "<tr height=\"21px\"><td width=\"150px\">"+CXml.Escape(CTranslator.Translate("WndAddPartnersCostCenter"+"_"+"4BD0CEDE","Poštna št."))+"</td><td width=\"100px\" id=\"sPost\"></td></tr>"+
                "<tr height=\"21px\"><td width=\"150px\">"+CXml.Escape(CTranslator.Translate("WndAddPartnersCostCenter"+"_"+"4BD0CEE0","Kraj"))+"</td><td width=\"220px\" id=\"sCity\"></td></tr>"+
                "<tr height=\"22px\"><td width=\"150px\">"+CXml.Escape(CTranslator.Translate("WndAddPartnersCostCenter"+"_"+"COUNTRY","Država"))+"</td><td width=\"220px\" id=\"sCountry\"></td><td width=\"20px\" id=\"pAddCountry\"></td></tr>"+
                "<tr height=\"20px\"><td width=\"150px\">"+CXml.Escape(CTranslator.Translate("WndAddPartnersCostCenter"+"_"+"4F0311A3","Opombe na dokumentu"))+"</td><td width=\"220px\" id=\"sNotice\"></td></tr>"+
                "</table>"+
                "</td>"+
                "</tr>"+
                "<tr height=\"30px\" id=\"pStatus\">"+
                "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">"+
                "<table bgcolor=\"#808080\">"+
                "<tr height=\"*\">"+
                "<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\">"+"</td>"+
                "</tr>"+
                "</table>"+
                "</td>"+
                "</tr>"+
                "</table>"
            );
            Controls.Add(m_pLayout);
            // A nested table splits the grey status row into a left area for the cancel button and
            // a right area, 200 pixels wide, for the submit button.
            CPanel pShortcuts=new CPanel();
            pShortcuts.Initialize(
                "<table bgcolor=\"#808080\">"+
                "<tr height=\"*\">"+
                "<td width=\"*\" id=\"pShortcutsLeft\"></td>"+
                "<td width=\"200px\" id=\"pShortcutsRight\"></td>"+
                "</tr>"+
                "</table>"
            );
            m_pLayout["pShortcuts"].Controls.Add(pShortcuts);
            FlowLayoutPanel pShortcutsLeft=new FlowLayoutPanel();
            pShortcutsLeft.Dock=DockStyle.Fill;
            pShortcuts["pShortcutsLeft"].Controls.Add(pShortcutsLeft);
            FlowLayoutPanel pShortcutsRight=new FlowLayoutPanel();
            pShortcutsRight.Dock=DockStyle.Fill;
            // Right-to-left flow keeps the submit button against the right edge.
            pShortcutsRight.FlowDirection=FlowDirection.RightToLeft;
            pShortcuts["pShortcutsRight"].Controls.Add(pShortcutsRight);
            AddShortcutButton(pShortcutsLeft,Keys.Escape,CTranslator.Translate("WndAddPartnersCostCenter"+"_"+"CANCELLOWER","prekliči"));
            // These extra arguments name OnClick and KeyUp. F12 is acted on in OnKeyUp, while
            // Escape is handled in OnKeyDown.
            AddShortcutButton(pShortcutsRight,Keys.F12,CTranslator.Translate("WndAddPartnersCostCenter"+"_"+"SUBMITLOWER","potrdi"),CWindow.HandleType.OnClick,CWindow.SendType.KeyUp);
//Components:
            m_pCipher=new CTextBox(typeof(string));
            m_pLayout["sCipher"].Controls.Add(m_pCipher);
            m_pTitle=new CTextBox(typeof(string));
            m_pLayout["sTitle"].Controls.Add(m_pTitle);
            m_pAddress=new CTextBox(typeof(string));
            m_pLayout["sAddress"].Controls.Add(m_pAddress);
            m_pPost=new CTextBox(typeof(string));
            m_pLayout["sPost"].Controls.Add(m_pPost);
            // The postcode and the country both raise ValueChanged into OnValueChanged, which
            // calls RefreshCity. The city box has no such handler, so a city typed or set directly
            // starts no lookup.
            m_pPost.ValueChanged+=new EventHandler(OnValueChanged);
            m_pCity=new CTextBox(typeof(string));
            m_pLayout["sCity"].Controls.Add(m_pCity);
            m_pCountry=new CComboBox();
            m_pLayout["sCountry"].Controls.Add(m_pCountry);
            m_pCountry.ValueChanged+=new EventHandler(OnValueChanged);
            m_pNotice=new CTextBox(typeof(string));
            m_pNotice.Multiline=true;
            m_pLayout["sNotice"].Controls.Add(m_pNotice);
            bInitialized=true;
            return;
        } catch (Exception ex) {
            // Every handler in this class reports a failure the same way. The message with its
            // stack trace, plus the current stack, is written to the debug log, mailed as a debug
            // report and shown as an error, and the exception is not rethrown.
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
            // Marking the form initialized here keeps the finally from disposing it after a
            // reported failure.
            bInitialized=true;
        } finally {
            if (!bInitialized) {
                base.Dispose(true);
            }
        }
    }

//Static:
    public static CWndAddPartnersCostCenter Instance {
        get {
            try {
                // Creates the shared form on first use; the constructor registers itself in
                // m_pInstance.
                if (m_pInstance == null) m_pInstance = new CWndAddPartnersCostCenter();
                return m_pInstance;
            } catch(Exception ex) {
                string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sTrace);
                CDebug.Write(sTrace);
                CDebug.SendMail("Debug report", sTrace);
                CDebug.Show(sTrace,CDebug.Error);
            }
            // Reached only after a reported failure, and returns m_pInstance as it stands, which
            // may be null.
            return m_pInstance;
        }
    }
    /// <summary>
    /// Clears every exchanged field, m_sDefaultCountry included, so the next showing starts from
    /// the option and company defaults in OnLoad. Without it, the previous entry's values reappear
    /// because the instance is reused.
    /// </summary>
    public void Reset() {
        try {
            m_sDefaultCountry=null;
            m_sCipher=null;
            m_sTitle=null;
            m_sAddress=null;
            m_sPost=null;
            m_sCity=null;
            m_sCountry=null;
            m_sNotice=null;
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    /// <summary>
    /// Rebuilds the country list from the server's GetCountries answer on each load. Every Country
    /// element adds an item with code sCountry and text sTitle, and elements with other names are
    /// skipped.
    /// </summary>
    void InitializeCountries() {
        try {
            m_pCountry.Items.Clear();
            CCommunicationDocument pRequest=new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCountries"));
            CCommunicationDocument pResponse=CManager.Send(CManager.m_pSession,pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
            for (XmlElement pItem=pResponse["Packet"].FirstChild as XmlElement; pItem!=null; pItem=pItem.NextSibling as XmlElement) {
                if (pItem.Name!="Country") continue;
                XmlElement pRCountry=(XmlElement)pItem;
                string sCountry;
                // The attribute values are read directly. A Country element without sCountry or
                // sTitle throws, and the catch then leaves the list unsorted and without the
                // placeholder.
                sCountry=CXml.XmlToObj(typeof(string),pRCountry.Attributes["sCountry"].Value) as string;
                string sTitle;
                sTitle=CXml.XmlToObj(typeof(string),pRCountry.Attributes["sTitle"].Value) as string;
                m_pCountry.Items.Add(new CComboBoxItem(sCountry,sTitle));
            }
            // Turning sorting on orders the loaded entries once. Turning it off again lets the
            // placeholder inserted next stay at index 0 instead of being sorted in.
            m_pCountry.Sorted=true;
            m_pCountry.Sorted=false;
            m_pCountry.Items.Insert(0,new CComboBoxItem(null,CTranslator.Translate("WndAddPartnersCostCenter"+"_"+"4BD0D59E","Izberite državo")));
            // Selecting the placeholder keeps the country null until OnLoad sets one.
            m_pCountry.SelectedIndex=0;
        } catch (Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    /// <summary>
    /// Looks up the city only when both the country and the postcode are non-empty. Otherwise the
    /// city box is left as it is.
    /// </summary>
    void RefreshCity() {
        try {
            string sCountry=m_pCountry.m_pValue as string;
            if (sCountry==null || sCountry.Equals("")) return;

            string sPost=m_pPost.m_pValue as string;
            if (sPost==null || sPost.Equals("")) return;

            // A null result leaves the city untouched.
            string sCity=CManager.PostNumberToCity(sCountry,sPost);
            if (sCity==null) return;
            // An empty result is written only for country "SI", where it clears the city box. For
            // any other country, an empty lookup result keeps the city already entered.
            if (sCity=="" && sCountry!="SI") return;

            string sMyValue=m_pCity.m_pValue as string;
            // Skips the write when the box already holds that city.
            if (sMyValue==sCity) return;
            m_pCity.m_pValue=sCity;
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    /// <summary>
    /// Escape closes the dialog with Abort and leaves the m_s fields as they were, so the caller
    /// can recognise a cancel by the result.
    /// </summary>
    void OnKeyDown(object pSender, KeyEventArgs pArgs) {
        try {
            Keys iKey=pArgs.KeyCode;
            switch (iKey) {
            case Keys.Escape:
                DialogResult=DialogResult.Abort;
                pArgs.Handled=true;
                break;
            }
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    void OnKeyUp(object pSender, KeyEventArgs pArgs) {
        try {
            Keys iKey=pArgs.KeyCode;
            switch (iKey) {
            case Keys.F12:
                {
                // A missing or empty title blocks confirmation. The error is shown, DialogResult
                // stays unset, and the form remains open with the entries intact.
                string sTitle=m_pTitle.m_pValue as string;
                if (sTitle==null || sTitle.Equals("")) {
                    CDebug.Show(CTranslator.Translate("WndAddPartnersCostCenter"+"_"+"54B7EA9F","Naziv stroškovnega mesta ni podan."),CDebug.Error);
                    return;
                }
                // Fields are copied only after the check passes, so a rejected F12 leaves the
                // caller's values unchanged. The country reads back null while the placeholder is
                // selected.
                m_sCipher=m_pCipher.m_pValue as string;
                m_sTitle=sTitle;
                m_sAddress=m_pAddress.m_pValue as string;
                m_sPost=m_pPost.m_pValue as string;
                m_sCity=m_pCity.m_pValue as string;
                m_sCountry=m_pCountry.m_pValue as string;
                m_sNotice=m_pNotice.m_pValue as string;
                // Setting DialogResult on a modally shown form closes it and returns OK to the
                // caller.
                DialogResult=DialogResult.OK;
                pArgs.Handled=true;
                break;
                }
            }
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    /// <summary>
    /// Runs on every load. Countries are requested first so the country box has items before any
    /// default is applied to it.
    /// </summary>
    void OnLoad(object pSender, EventArgs pArgs) {
        try {
            InitializeCountries();
//Load registers:
            CCommunicationDocument pRequest=new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
            pRequest["Packet"]["GetCompanies"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
            m_pRCompanies=CManager.Send(CManager.m_pSession,pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
            // Country choice order: a non-empty Options/WndAddPartner sDefaultCountry, else a
            // non-empty m_sDefaultCountry, else the one country shared by all companies. Example:
            // companies in "SI" and "SI" give one key and select "SI"; companies in "SI" and "AT"
            // give two keys and leave the placeholder.
            if (CXml.XmlToObj(typeof(string),COptions.m_pOptions["Options"]["WndAddPartner"].GetAttribute("sDefaultCountry")) as string!=null && !(CXml.XmlToObj(typeof(string),COptions.m_pOptions["Options"]["WndAddPartner"].GetAttribute("sDefaultCountry")) as string).Equals("")) {
                m_pCountry.m_pValue=CXml.XmlToObj(typeof(string),COptions.m_pOptions["Options"]["WndAddPartner"].GetAttribute("sDefaultCountry")) as string;
            } else if (m_sDefaultCountry!=null && !m_sDefaultCountry.Equals("")) {
                m_pCountry.m_pValue=m_sDefaultCountry;
            } else if (m_pRCompanies!=null) {
                // The hashtable serves as a set, so a country repeated across companies counts
                // once.
                Hashtable pCountries=new Hashtable();
                for (XmlElement pItem=m_pRCompanies["Packet"].FirstChild as XmlElement; pItem!=null; pItem=pItem.NextSibling as XmlElement) {
                    if (pItem.Name!="Company") continue;
                    XmlElement pRCompany=(XmlElement)pItem;
                    string sRCountry;
                    sRCountry=CXml.XmlToObj(typeof(string),pRCompany.Attributes["sCountry"].Value) as string;
                    pCountries[sRCountry]=true;
                }
                if (pCountries.Count==1) {
                    foreach (DictionaryEntry pNode in pCountries) {
                        string sCountry=pNode.Key as string;
                        m_pCountry.m_pValue=sCountry;
                    }
                }
            }
            // A stored country from the caller overrides any default chosen above.
            if (m_sCountry!=null && !m_sCountry.Equals("")) m_pCountry.m_pValue=m_sCountry;
            m_pCipher.m_pValue=m_sCipher;
            m_pTitle.m_pValue=m_sTitle;
            m_pAddress.m_pValue=m_sAddress;
            // Setting the postcode after the country lets its ValueChanged run RefreshCity with
            // both values present.
            m_pPost.m_pValue=m_sPost;
            // Set after the country and the postcode so that any city filled in by a postcode
            // lookup is replaced with the stored value.
            m_pCity.m_pValue=m_sCity;
            m_pNotice.m_pValue=m_sNotice;
        } catch (Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    /// <summary>
    /// Focus goes to the title, the one field that F12 requires.
    /// </summary>
    void OnShown(object pSender, EventArgs pArgs) {
        try {
            m_pTitle.Focus();
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    /// <summary>
    /// Both senders trigger the same lookup; any other sender is ignored.
    /// </summary>
    void OnValueChanged(object pSender, EventArgs pArgs) {
        try {
            if (pSender==m_pCountry) {
                RefreshCity();
            } else if (pSender==m_pPost) {
                RefreshCity();
            }
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    void OnClosing(object pSender, CancelEventArgs pArgs) {
        try {
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    /// <summary>
    /// ReleaseResources runs first, and the finally makes sure the base dispose still happens if it
    /// throws.
    /// </summary>
    protected override void Dispose(bool bDisposing) {
        if (bDisposing) {
            try {
                ReleaseResources();
            } finally {
            base.Dispose(true);
            }
        } else {
        base.Dispose(false);
        }
    }
    void ReleaseResources()
    {
        try
        {
        } catch (Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
}//End of class CWndAddPartnersCostCenter
