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
    public ValueType m_iSequence;
    public CPanel m_pLayout;

    public CComboBox m_pType;
    public CPaymentTerm m_pPaymentTerm;
    public ValueType m_iPartner;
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

    public XmlElement m_pXmlDocument;

    public ValueType m_iPartnersCostCenter;

    public ContextMenuStrip m_pMenu;

    public bool m_bPartnerNecessary;

    /* Destructors */
    private void Destroy()
    {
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
