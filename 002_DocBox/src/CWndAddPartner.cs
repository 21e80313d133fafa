using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using Microsoft.JScript;

internal partial class CWndAddPartner : CWindow
{
    /// <summary>
    /// Backing field of Instance. It stays null until the first successful construction.
    /// </summary>
    public static CWndAddPartner m_pInstance = null;

    #region VARIABLES

    /// <summary>
    /// The values select the search passed to SearchRegister: 1 by registry id, 2 by title.
    /// </summary>
    public enum SearchRegisterType
    {
        Id = 1,
        Title = 2
    };

    /// <summary>
    /// These are declared as ValueType so they can hold a boxed number or null. OnClosing relies on
    /// that when it sets them to null.
    /// </summary>
    public ValueType m_iPartner = CPartner.UNKNOWN;
    public ValueType m_iType = (int) CDocumentInvoiceNotice.TYPE_NORMAL;
    public string m_sDefaultCountry = null;
    public string m_sInput = "";
    public ValueType m_iOffice = CDatabase.COffices.UNKNOWN;
    public ValueType m_iStatus = CDatabase.CStatus.UNKNOWN;

    public CPanel                                                                                                                                                      m_pLayout = null;
    public CCheckBox                                                                                                                                                   m_pSupplier = null;
    public CCheckBox                                                                                                                                                   m_pPurchaser = null;
    public CTextBox                                                                                                                                                    m_pCipher = null;
    public CTextBox                                                                                                                                                    m_pTitle = null;
    public CTextBox                                                                                                                                                    m_pAddress = null;
    public CTextBox                                                                                                                                                    m_pPost = null;
    public CTextBox                                                                                                                                                    m_pCity = null;
    public CComboBox                                                                                                                                                   m_pStatus = null;
    public CCheckBox                                                                                                                                                   m_pAutoCipher = null;
    public CTextBox                                                                                                                                                    m_pId = null;
    public CTextBox                                                                                                                                                    m_pDiscount = null;
    public CComboBox                                                                                                                                                   m_pCountry = null;
    public CTextBox                                                                                                                                                    m_pGroup = null;
    public CTextBox                                                                                                                                                    m_pEmail = null;
    public CTextBox                                                                                                                                                    m_pInternalNotice = null;
    public CTextBox                                                                                                                                                    m_pNotice = null;
    public CTextBox                                                                                                                                                    m_pMaxDeferred = null;
    public CTextBox m_pFlatRateTaxPercent = null, m_pFlatRateNumber = null, m_pFlatRateIssuer = null;
    public CDateTimePicker m_pFlatRateFromDate = null, m_pFlatRateToDate = null;
    public CTextBox                                                                                                                                                    m_pPhone = null;
    public CPaymentTerm                                                                                                                                                m_pPaymentTerm = null;
    public CComboBox                                                                                                                                                   m_pNumCopies = null;
    public CTextBox                                                                                                                                                    m_pIdentityDocumentNumber = null;
    public CTextBox                                                                                                                                                    m_pIdentityDocumentCity = null;
    public CTouchKeyboard                                                                                                                                              m_pTouchKeyboard = null;
    public ArrayList                                                                                                                                                   m_aShortcuts = new ArrayList();
    public CButton                                                                                                                                                     m_pSearchRegister = null;
    public CButton                                                                                                                                                     m_pSearchRegisterByTitle = null;
    public CComboBox m_pTaxClause = null;
    public ContextMenuStrip                                                                                                                                            m_pMenu = null;
    public CDataGridView                                                                                                                                               m_pOffices = null;
    public ToolTip                                                                                                                                                     m_pToolTip = null;
    public CPictureBox                                                                                                                                                 m_pAddCountry = null;
    public CCommunicationDocument                                                                                                                                      m_pRCompanies = null;
    public XmlElement                                                                                                                                                  m_pXmlComputer = null;
    public CCommunicationDocument                                                                                                                                      m_pROffices = null;
    public CCheckBox                                                                                                                                                   m_pActive = null;
    public CTextBox                                                                                                                                                    m_pBankAccount = null;
    public CTextBox                                                                                                                                                    m_pBankBic = null;
    public CTextBox                                                                                                                                                    m_pRegisterNumber = null;
    public CComboBox m_pSendEInvoice = null, m_pPriceList = null;
    
    
    public CTabControl                                                                                                                                                 m_pPages = null;
    
    public CTabPage                                                                                                                                                    m_pPageMainData = null;
    public CPanel                                                                                                                                                      m_pLayoutMainData = null;
    public CTabPage                                                                                                                                                    m_pPageCostCenters = null;
    public CPanel                                                                                                                                                      m_pLayoutCostCenters = null;
    public CDataGridView                                                                                                                                               m_pCostCenters = null;
    public CButton                                                                                                                                                     m_pCostCenterAdd = null;
    public CButton                                                                                                                                                     m_pCostCenterUpdate = null;
    public CButton                                                                                                                                                     m_pCostCenterDelete = null;
    /// <summary>
    /// Set by any add, edit or delete on the cost-centre grid, and never cleared in this class.
    /// </summary>
    public bool                                                                                                                                                        m_bCostCentersChanges = false;
    #endregion
    #region METHODS

    private void ReleaseResources()
    {
        try
        {
        }
        catch (Exception ePe)
        {
            // The report joins the exception's own stack trace with the current call stack. It is
            // then logged, mailed and shown, and the same block repeats in every handler of this
            // class.
            String sMessage = ePe.Message + "(" + ePe.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }





    protected override void Dispose(bool bDisposing)
    {
        // ReleaseResources runs inside try/finally so base.Dispose still runs if it throws.
        if (bDisposing == true)
        {
            try
            {
                ReleaseResources();
            }
            finally
            {

                base.Dispose(true);
            }
        }
        else
        {

            base.Dispose(false);
        }
    }

/// <summary>
/// Creates the shared window on first access. If the constructor throws, the error is reported and
/// null is returned, and the next access tries again.
/// </summary>
public static new CWndAddPartner Instance
{
get
{
        try
        {
            if (m_pInstance == null)
            {
                m_pInstance = new CWndAddPartner();
               
            }
        }
        catch (Exception ePe)
        {
            String sMessage = ePe.Message + "(" + ePe.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
        CWndAddPartner mPe = m_pInstance;
        return mPe;
}
}
    /// <summary>
    /// bUpdate true edits the current cost-centre row; false appends a new row. Both go through the
    /// shared CWndAddPartnersCostCenter window.
    /// </summary>
    public void CostCenterUpdate(bool bUpdate)
    {
        try
        {
            // Editing needs a selected row. Adding does not, so this check applies only when
            // bUpdate is true.
            if (bUpdate && m_pCostCenters.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddPartner" + "_" + "54B682D0", "Stroškovno mesto ni izbrano."), CDebug.Error);
                return;
            }
            
            // The edit window is a shared instance. It is reset, and each field is set below in
            // both branches, so values from an earlier partner or row never carry over.
            CWndAddPartnersCostCenter.Instance.Reset();
            CWndAddPartnersCostCenter.Instance.m_sDefaultCountry = m_sDefaultCountry;
            if (bUpdate)
            {
                // Cells are read with "as string", so an empty or non-text cell gives null rather
                // than throwing.
                CWndAddPartnersCostCenter.Instance.m_sCipher = m_pCostCenters.CurrentRow.Cells["sCipher"].Value as string;
                CWndAddPartnersCostCenter.Instance.m_sTitle = m_pCostCenters.CurrentRow.Cells["sTitle"].Value as string;
                CWndAddPartnersCostCenter.Instance.m_sAddress = m_pCostCenters.CurrentRow.Cells["sAddress"].Value as string;
                CWndAddPartnersCostCenter.Instance.m_sPost = m_pCostCenters.CurrentRow.Cells["sPost"].Value as string;
                CWndAddPartnersCostCenter.Instance.m_sCity = m_pCostCenters.CurrentRow.Cells["sCity"].Value as string;
                CWndAddPartnersCostCenter.Instance.m_sCountry = m_pCostCenters.CurrentRow.Cells["sCountry"].Value as string;
                CWndAddPartnersCostCenter.Instance.m_sNotice = m_pCostCenters.CurrentRow.Cells["sNotice"].Value as string;
            }
            else
            {
                CWndAddPartnersCostCenter.Instance.m_sCipher = null;
                CWndAddPartnersCostCenter.Instance.m_sTitle = null;
                CWndAddPartnersCostCenter.Instance.m_sAddress = null;
                CWndAddPartnersCostCenter.Instance.m_sPost = null;
                CWndAddPartnersCostCenter.Instance.m_sCity = null;
                CWndAddPartnersCostCenter.Instance.m_sCountry = null;
                CWndAddPartnersCostCenter.Instance.m_sNotice = null;
            }
            if (CWndAddPartnersCostCenter.Instance.ShowDialog() == DialogResult.OK)
            {
                DataGridViewRow pRow = null;
                if (bUpdate)
                    pRow = m_pCostCenters.CurrentRow;
                else
                {
                    int iIndex = m_pCostCenters.Rows.Add();
                    pRow = m_pCostCenters.Rows[iIndex];
                }
                pRow.Cells["sCipher"].Value = CWndAddPartnersCostCenter.Instance.m_sCipher;
                pRow.Cells["sTitle"].Value = CWndAddPartnersCostCenter.Instance.m_sTitle;
                pRow.Cells["sAddress"].Value = CWndAddPartnersCostCenter.Instance.m_sAddress;
                pRow.Cells["sPost"].Value = CWndAddPartnersCostCenter.Instance.m_sPost;
                pRow.Cells["sCity"].Value = CWndAddPartnersCostCenter.Instance.m_sCity;
                pRow.Cells["sCountry"].Value = CWndAddPartnersCostCenter.Instance.m_sCountry;
                pRow.Cells["sNotice"].Value = CWndAddPartnersCostCenter.Instance.m_sNotice;
            }
            // Reached after either dialog result, so opening the window and cancelling also sets
            // the change flag.
            m_bCostCentersChanges = true;
        }
        catch (Exception ePe)
        {
            String sMessage = ePe.Message + "(" + ePe.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    public void CostCenterDelete()
    {
        try
        {
            if (m_pCostCenters.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddPartner" + "_" + "54B682D0", "Stroškovno mesto ni izbrano."), CDebug.Error);
                return;
            }
            // A false answer, or a closed question, leaves the row and the change flag untouched.
            if (!CDebug.Question(CTranslator.Translate("WndAddPartner" + "_" + "54B682D3", "Ali ste prepričani, da želite izbrisati stroškovno mesto?"), CDebug.Warning, false))
                return;
            // A deleted cost centre is only hidden and stays in the Rows collection. Code that
            // reads the grid has to skip rows that are not visible.
            m_pCostCenters.CurrentRow.Visible = false;
            m_bCostCentersChanges = true;
        }
        catch (Exception ePe)
        {
            String sMessage = ePe.Message + "(" + ePe.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }


    /// <summary>
    /// Rebuilds the country list from the server's GetCountries answer. It also fills the
    /// code-to-title table used by the cost-centre grid.
    /// </summary>
    public void InitializeCountries()
    {
        try
        {
            // The list is cleared first so a reload after adding a country does not duplicate
            // entries.
            m_pCountry.Items.Clear();
            CCommunicationDocument df = new CCommunicationDocument();
df["Packet"].AppendChild(df.CreateElement("GetCountries"));
 CCommunicationDocument cs = CManager.Send(CManager.m_pSession, df, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            CDataGridViewTextBoxColumn pColumn = m_pCostCenters.Columns["sCountry"] as CDataGridViewTextBoxColumn;
            // The grid's country column uses this table to show titles in place of country codes.
            // It is created once and never cleared, so a reload overwrites entries by code and
            // keeps codes the server no longer returns.
            if (pColumn.m_pTranslates == null)
                pColumn.m_pTranslates = new Hashtable();
            for (XmlElement aAnswer = cs["Packet"].FirstChild as XmlElement; aAnswer != null; aAnswer = aAnswer.NextSibling as XmlElement)
            {
                // The answer packet can hold other elements, and only Country elements become list
                // items.
                if (aAnswer.Name != "Country")
                    continue;
                XmlElement aCountry = (XmlElement)aAnswer;
                string sCountry = CXml.XmlToObj(typeof(String), aCountry.Attributes["sCountry"].Value) as String;
                string sTitle = CXml.XmlToObj(typeof(String), aCountry.Attributes["sTitle"].Value) as String;
                m_pCountry.Items.Add(new CComboBoxItem(sCountry, sTitle));
                pColumn.m_pTranslates[sCountry] = sTitle;
            }
            // Turning Sorted on sorts the loaded countries once. Turning it off again lets the
            // placeholder inserted next stay at index 0 instead of being sorted in among the
            // countries.
            m_pCountry.Sorted = true;
            m_pCountry.Sorted = false;
            // The placeholder carries a null value, so "no country chosen" reads as null from
            // m_pCountry.m_pValue. RefreshCity returns early on that value.
            m_pCountry.Items.Insert(0, new CComboBoxItem(null, CTranslator.Translate("WndAddPartner" + "_" + "4BD0D59E", "Izberite državo")));
            m_pCountry.SelectedIndex = 0;
        }
        catch (Exception ePe)
        {
            String sMessage = ePe.Message + "(" + ePe.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }





    public void RefreshBankBic()
    {
        try
        {
            string sBic;
            // An empty or missing account leaves the BIC untouched.
            string sAccount = m_pBankAccount.m_pValue as string;
            if(sAccount == null || sAccount.Equals(""))
                return;
            sBic = CManager.BankAccountToBicCode(sAccount);
            // When no BIC is found, the existing BIC is kept. An account starting with "SI56" is
            // the exception: an empty result there is written through and clears the field.
            if ((sBic == null || sBic.Equals("")) && !sAccount.StartsWith("SI56"))
                return;
            string sPrevBic = m_pBankBic.m_pValue as string;
            // Writing only on a real change avoids setting the field to the value it already
            // holds.
            if (sBic == sPrevBic)
                return;
            m_pBankBic.m_pValue = sBic;
        }
        catch (Exception ePe)
        {
            String sMessage = ePe.Message + "(" + ePe.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void RefreshCity()
    {
        try
        {
            // The lookup needs both a country and a post code. If either is empty, the city is
            // left as it is.
            string sCountry = m_pCountry.m_pValue as string;
            if (sCountry == null || sCountry.Equals(""))
                return;
            string sPost = m_pPost.m_pValue as string;
            if (sPost == null || sPost.Equals(""))
                return;
            string sCity = CManager.PostNumberToCity(sCountry, sPost);
            if (sCity == null)
                return;
            // An empty city only replaces the field for country "SI". For other countries it
            // leaves the existing city in place, and a null result never changes it.
            if (sCity == "" && sCountry != "SI")
                return;
            string sPrevCity = m_pCity.m_pValue as string;
            // Writing only on a real change avoids setting the field to the value it already
            // holds.
            if (sPrevCity == sCity)
                return;
            m_pCity.m_pValue = sCity;
        }
        catch (Exception ePe)
        {
            String sMessage = ePe.Message + "(" + ePe.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnKeyDown(object pSender, KeyEventArgs pArgs)
    {
        try
        {
            Keys i = pArgs.KeyCode;
            switch (i)
            {
                case Keys.Enter:
                    // Enter moves focus around a fixed ring of fields: cipher, id, title, address,
                    // post, city, and back to cipher.
                    if (m_pCipher.Focused)
                        m_pId.Focus();
                    else if (m_pId.Focused)
                        m_pTitle.Focus();
                    else if (m_pTitle.Focused)
                        m_pAddress.Focus();
                    else if (m_pAddress.Focused)
                        m_pPost.Focus();
                    else if (m_pPost.Focused)
                        m_pCity.Focus();
                    else if (m_pCity.Focused)
                        m_pCipher.Focus();

                    // This chain is checked after the first one has moved focus. The two chains
                    // name different fields, so a field reached by the first chain is never moved
                    // again by the second.
                    if (m_pGroup.Focused)
                        m_pEmail.Focus();
                    else if (m_pEmail.Focused)
                        m_pPhone.Focus();
                    else if (m_pPhone.Focused)
                        m_pInternalNotice.Focus();
                    else if (m_pInternalNotice.Focused)
                        m_pDiscount.Focus();
                    else if (m_pDiscount.Focused)
                        m_pIdentityDocumentNumber.Focus();
                    else if (m_pPaymentTerm.Focused)
                        m_pNumCopies.Focus();
                    else if (m_pNumCopies.Focused)
                        m_pTaxClause.Focus();
                    else if (m_pTaxClause.Focused)
                        m_pIdentityDocumentNumber.Focus();
                    else if (m_pIdentityDocumentNumber.Focused)
                        m_pIdentityDocumentCity.Focus();
                    else if (m_pIdentityDocumentCity.Focused)
                        m_pGroup.Focus();
                    break;
                case Keys.Escape:
                    // Escape closes the dialog with Abort, which callers can tell apart from OK
                    // and Cancel. Handled keeps the key from being processed further.
                    DialogResult = DialogResult.Abort;
                    pArgs.Handled = true;
                    break;
            }
        }
        catch (Exception ePe)
        {
            String sMessage = ePe.Message + "(" + ePe.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }


    public void OnShown(object pSender, EventArgs pArgs)
    {
        try
        {
            // When m_pAutoCipher is checked, focus skips the cipher field and starts at m_pId.
            if (!m_pAutoCipher.Checked)
                m_pCipher.Focus();
            else
                m_pId.Focus();
            // The window is centred each time it is shown, after any size restored from the
            // options.
            CenterToScreen();

        }
        catch (Exception ePe)
        {
            String sMessage = ePe.Message + "(" + ePe.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    public override void OnSubmit(object pSender, EventArgs pArgs)
    {
        try
        {
            if (pSender == m_pAddCountry)
            {
                // Cleared before showing so a country code from an earlier use of the shared
                // window is not taken as the new one.
                CWndAddCountry.Instance.m_sCountry = null;
                if (CWndAddCountry.Instance.ShowDialog() == DialogResult.OK)
                {
                    // The list is reloaded before selecting the new code, because the new country
                    // must be among the items to be selected.
                    InitializeCountries();
                    m_pCountry.m_pValue = CWndAddCountry.Instance.m_sCountry;
                }
            }

            // These checks are separate ifs, not else-ifs. Every sender falls through to
            // base.OnSubmit afterwards.
            if (pSender == m_pSearchRegister)
                SearchRegister(SearchRegisterType.Id);
            if (pSender == m_pSearchRegisterByTitle)
                SearchRegister(SearchRegisterType.Title);

            if(pSender == m_pCostCenterAdd)
                CostCenterUpdate(false);
            if (pSender == m_pCostCenterUpdate)
                CostCenterUpdate(true);
            if (pSender == m_pCostCenterDelete)
                CostCenterDelete();

            base.OnSubmit(pSender, pArgs);
        }
        catch (Exception ePe)
        {
            String sMessage = ePe.Message + "(" + ePe.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnResize(object pSender, EventArgs pArgs)
    {
        try
        {
            // The maximized flag is saved on every resize.
            Boolean bMaximized = (WindowState == FormWindowState.Maximized) ? true : false;
            COptions.m_pOptions["Options"]["WndAddPartner"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));
            // Width and height are saved only in the normal state, so maximizing does not
            // overwrite the size to restore.
            if (!bMaximized)
            {
                COptions.m_pOptions["Options"]["WndAddPartner"].SetAttribute("iWidth", CXml.ObjToXml(Width));
                COptions.m_pOptions["Options"]["WndAddPartner"].SetAttribute("iHeight", CXml.ObjToXml(Height));
            }
            // Options are written out on each resize event, so a drag saves them many times.
            COptions.SaveOptions();
        }
        catch (Exception ePe)
        {
            String sMessage = ePe.Message + "(" + ePe.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnClosing(object pSender, CancelEventArgs pArgs)
    {
        try
        {
            // The window is shared, so these caller-supplied values are cleared on close. The next
            // opening must set them again. Closing sets the office and status to null, not to the
            // UNKNOWN values they start with.
            m_sDefaultCountry = null;
            m_iOffice = null;
            m_iStatus = null;

        }
        catch (Exception ePe)
        {
            String sMessage = ePe.Message + "(" + ePe.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnPageSelected(object pSender, EventArgs pArgs)
    {
        try
        {
        }
        catch (Exception ePe)
        {
            String sMessage = ePe.Message + "(" + ePe.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    public void OnDoubleClick(object pSender, EventArgs pArgs)
    {
        try
        {
            if (pSender == m_pCostCenters)
            {
                // A double-click with no current row does nothing. This skips the "not selected"
                // error that CostCenterUpdate would show.
                if (m_pCostCenters.CurrentRow == null)
                    return;
                CostCenterUpdate(true);
            }
        }
        catch (Exception ePe)
        {
            String sMessage = ePe.Message + "(" + ePe.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    #endregion


}
