/*
 * Edits one partner record in a two-page dialog: main data and cost centres. The constructor
 * builds both pages from table markup and places each control in its named cell. OnLoad clears the
 * fields, reloads the countries and tax clauses, and, when m_iPartner is set, fetches the partner
 * and its cost centres in one request. While the user edits, post-code, country and bank-account
 * changes trigger city and BIC lookups, and cost centres are edited through a shared sub-window
 * into the grid. Submit checks the title and cipher, sends AddPartner or UpdatePartner, rewrites
 * the cost centres if the grid changed, and closes with OK.
 */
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
    /// <summary>
    /// Sent unchanged as the iType attribute of every AddPartner or UpdatePartner request, and
    /// nothing in this class assigns it after initialisation.
    /// </summary>
    public ValueType m_iType = (int) CDocumentInvoiceNotice.TYPE_NORMAL;
    /// <summary>
    /// OnLoad preselects this country, and CostCenterUpdate hands it to the cost-centre window.
    /// When it is null or empty, OnLoad falls back to the sDefaultCountry option. OnClosing sets it
    /// back to null.
    /// </summary>
    public string m_sDefaultCountry = null;
    /// <summary>
    /// Becomes the title of a new partner in OnLoad, where null or empty leaves the title blank. It
    /// is not read when an existing partner is loaded.
    /// </summary>
    public string m_sInput = "";
    /// <summary>
    /// Read only by Submit, and only for AddPartner. Updates never carry an office.
    /// </summary>
    public ValueType m_iOffice = CDatabase.COffices.UNKNOWN;
    /// <summary>
    /// Initial tax status for the status combo in OnLoad. When an existing partner is loaded,
    /// FillPartner overwrites the selection with the stored iStatus if one is present.
    /// </summary>
    public ValueType m_iStatus = CDatabase.CStatus.UNKNOWN;

    /// <summary>
    /// Outer layout of two rows: the tab control on top and a grey status row holding the two
    /// shortcut-button panels.
    /// </summary>
    public CPanel                                                                                                                                                      m_pLayout = null;
    public CCheckBox                                                                                                                                                   m_pSupplier = null;
    public CCheckBox                                                                                                                                                   m_pPurchaser = null;
    /// <summary>
    /// Disabled while m_pAutoCipher is checked. Submit reads it only when automatic numbering is
    /// off.
    /// </summary>
    public CTextBox                                                                                                                                                    m_pCipher = null;
    public CTextBox                                                                                                                                                    m_pTitle = null;
    public CTextBox                                                                                                                                                    m_pAddress = null;
    public CTextBox                                                                                                                                                    m_pPost = null;
    public CTextBox                                                                                                                                                    m_pCity = null;
    public CComboBox                                                                                                                                                   m_pStatus = null;
    /// <summary>
    /// When checked, Submit ignores the typed cipher and asks NextCipher for one. OnLoad unchecks
    /// it on every opening.
    /// </summary>
    public CCheckBox                                                                                                                                                   m_pAutoCipher = null;
    public CTextBox                                                                                                                                                    m_pId = null;
    public CTextBox                                                                                                                                                    m_pDiscount = null;
    public CComboBox                                                                                                                                                   m_pCountry = null;
    public CTextBox                                                                                                                                                    m_pGroup = null;
    public CTextBox                                                                                                                                                    m_pEmail = null;
    public CTextBox                                                                                                                                                    m_pInternalNotice = null;
    public CTextBox                                                                                                                                                    m_pNotice = null;
    public CTextBox                                                                                                                                                    m_pMaxDeferred = null;
    /// <summary>
    /// Built from entries 14 to 16 of m_aTextFields. The percent box holds a decimal because its id
    /// starts with "i", and the other two hold strings.
    /// </summary>
    public CTextBox m_pFlatRateTaxPercent = null, m_pFlatRateNumber = null, m_pFlatRateIssuer = null;
    /// <summary>
    /// OnLoad sets both to today and replaces them only with non-empty stored dates. Submit sends
    /// just their date part.
    /// </summary>
    public CDateTimePicker m_pFlatRateFromDate = null, m_pFlatRateToDate = null;
    public CTextBox                                                                                                                                                    m_pPhone = null;
    /// <summary>
    /// Submit sends both its id (m_iPaymentTerm) and the text found for that id by
    /// CPaymentTerm.GetPaymentTerm.
    /// </summary>
    public CPaymentTerm                                                                                                                                                m_pPaymentTerm = null;
    /// <summary>
    /// Items 0 to 5, each with a value equal to the number shown. OnLoad selects 0 unless the
    /// partner has a stored iNumCopies.
    /// </summary>
    public CComboBox                                                                                                                                                   m_pNumCopies = null;
    public CTextBox                                                                                                                                                    m_pIdentityDocumentNumber = null;
    public CTextBox                                                                                                                                                    m_pIdentityDocumentCity = null;
    public CTouchKeyboard                                                                                                                                              m_pTouchKeyboard = null;
    /// <summary>
    /// Holds the two shortcut buttons made in the constructor: Escape on the left panel and F12 on
    /// the right.
    /// </summary>
    public ArrayList                                                                                                                                                   m_aShortcuts = new ArrayList();
    /// <summary>
    /// Searches the outside register by tax number (SearchRegisterType.Id). Its Submit event is
    /// routed through OnSubmit.
    /// </summary>
    public CButton                                                                                                                                                     m_pSearchRegister = null;
    /// <summary>
    /// Searches the outside register by title (SearchRegisterType.Title), also through OnSubmit.
    /// </summary>
    public CButton                                                                                                                                                     m_pSearchRegisterByTitle = null;
    /// <summary>
    /// Refilled by InitializeTaxClauses on every load. Its first item has a null value and empty
    /// text.
    /// </summary>
    public CComboBox m_pTaxClause = null;
    public ContextMenuStrip                                                                                                                                            m_pMenu = null;
    public CDataGridView                                                                                                                                               m_pOffices = null;
    public ToolTip                                                                                                                                                     m_pToolTip = null;
    /// <summary>
    /// The add-country icon beside the country combo. Its Submit event opens CWndAddCountry through
    /// OnSubmit.
    /// </summary>
    public CPictureBox                                                                                                                                                 m_pAddCountry = null;
    public CCommunicationDocument                                                                                                                                      m_pRCompanies = null;
    public XmlElement                                                                                                                                                  m_pXmlComputer = null;
    public CCommunicationDocument                                                                                                                                      m_pROffices = null;
    /// <summary>
    /// OnLoad checks it for a new partner and reads bActive for a stored one, where a missing or
    /// unreadable value gives false.
    /// </summary>
    public CCheckBox                                                                                                                                                   m_pActive = null;
    public CTextBox                                                                                                                                                    m_pBankAccount = null;
    public CTextBox                                                                                                                                                    m_pBankBic = null;
    public CTextBox                                                                                                                                                    m_pRegisterNumber = null;
    /// <summary>
    /// The e-invoice combo offers values 0 and 1. The price-list combo offers 0 (empty text) and 1
    /// to 5, titled from the options.
    /// </summary>
    public CComboBox m_pSendEInvoice = null, m_pPriceList = null;
    
    
    /// <summary>
    /// Two pages, main data and cost centres. OnLoad always switches back to the main page.
    /// </summary>
    public CTabControl                                                                                                                                                 m_pPages = null;
    
    public CTabPage                                                                                                                                                    m_pPageMainData = null;
    public CPanel                                                                                                                                                      m_pLayoutMainData = null;
    public CTabPage                                                                                                                                                    m_pPageCostCenters = null;
    public CPanel                                                                                                                                                      m_pLayoutCostCenters = null;
    /// <summary>
    /// One hidden integer key column followed by seven text columns. Deleted rows are only hidden,
    /// so every reader of Rows has to check Visible, as Submit does.
    /// </summary>
    public CDataGridView                                                                                                                                               m_pCostCenters = null;
    /// <summary>
    /// Appends a row through CostCenterUpdate(false). The update and delete buttons below call
    /// CostCenterUpdate(true) and CostCenterDelete, and all three are routed by sender in OnSubmit.
    /// </summary>
    public CButton                                                                                                                                                     m_pCostCenterAdd = null;
    public CButton                                                                                                                                                     m_pCostCenterUpdate = null;
    public CButton                                                                                                                                                     m_pCostCenterDelete = null;
    /// <summary>
    /// Set by any add, edit or delete on the cost-centre grid, and never cleared in this class.
    /// </summary>
    public bool                                                                                                                                                        m_bCostCentersChanges = false;
    #endregion
    #region METHODS

    /// <summary>
    /// Called only from Dispose(true), before the base class releases the form.
    /// </summary>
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

            // On the finalizer path only the base class runs, and ReleaseResources is skipped.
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
                // The constructor itself stores this object into m_pInstance before it builds any
                // control, so this assignment writes the same reference.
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
            // Copied on every call, so the sub-window gets this window's default country. After a
            // close it is null here until the caller sets it again.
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
            // Only OK copies the sub-window's values into the grid. Any other result leaves the
            // rows as they were.
            if (CWndAddPartnersCostCenter.Instance.ShowDialog() == DialogResult.OK)
            {
                DataGridViewRow pRow = null;
                // An edit overwrites the current row in place, so its hidden iCostCenter key is
                // kept and Submit sends the row back under the same id.
                if (bUpdate)
                    pRow = m_pCostCenters.CurrentRow;
                else
                {
                    // Rows.Add() with no arguments appends an empty row and returns its index. The
                    // new row's iCostCenter stays null, so Submit sends it without
                    // iPartnersCostCenter.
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
            // Same message key and text as the edit check in CostCenterUpdate, because both act on
            // the current row.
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
            // The request holds a single GetCountries element, and the answer is read from the
            // children of its Packet element.
            CCommunicationDocument df = new CCommunicationDocument();
df["Packet"].AppendChild(df.CreateElement("GetCountries"));
 // Blocks until the server answers, using the session and timeout settings shared by every request
 // in this class.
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
                // Each item pairs the country code with its title, in the same order as the
                // null-coded placeholder below. Setting m_pCountry.m_pValue to a code, as OnLoad
                // and OnSubmit do, selects the item by that code.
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
            // Index 0 is the placeholder, so a fresh list shows no country. If this raises
            // ValueChanged, RefreshCity sees the null code and returns at once.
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
            // Example: an account starting "SI56" that gives an empty BIC passes the next check.
            // If the field held any other value, the field is then cleared.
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
            // The BIC box has no ValueChanged handler attached in this class, so writing here
            // starts no further lookup.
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
            // CManager.PostNumberToCity works from the code held in the country combo, not its
            // title, together with the raw post code.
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
            // m_pCity has no ValueChanged handler attached here, so this write does not lead back
            // into RefreshCity.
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
                    // Enter is not marked Handled, so the key goes on to the focused control after
                    // focus has moved.
                    break;
                case Keys.Escape:
                    // Escape closes the dialog with Abort, which callers can tell apart from OK
                    // and Cancel. Handled keeps the key from being processed further.
                    DialogResult = DialogResult.Abort;
                    // Setting DialogResult on a modal form closes it, and OnClosing then clears
                    // the caller's inputs.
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


    /// <summary>
    /// Shown fires after Load, and OnLoad always unchecks m_pAutoCipher, so on a normal opening
    /// focus lands on m_pCipher.
    /// </summary>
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
                // Any result other than OK leaves the country list and the selection unchanged.
                if (CWndAddCountry.Instance.ShowDialog() == DialogResult.OK)
                {
                    // The list is reloaded before selecting the new code, because the new country
                    // must be among the items to be selected.
                    InitializeCountries();
                    // If setting the value raises ValueChanged, OnValueChanged runs RefreshCity
                    // for the new country and the current post code.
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
            // Example: maximizing a 640 by 720 window stores bMaximized true and keeps the iWidth
            // 640 and iHeight 720 saved while the window was last in the normal state. The
            // constructor reads back only the width and height.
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
        // m_iPartner, m_sInput and m_iType are left as they are. After a new partner is added,
        // m_iPartner holds its id from Submit, so callers set these fields before each ShowDialog.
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

    /// <summary>
    /// Wired to m_pPages.PageSelected in the constructor. Switching pages runs only this empty
    /// handler.
    /// </summary>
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
            // Only the cost-centre grid is wired to this handler, in the constructor.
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

    #region CONSTRUCTION

    /// <summary>
    /// The text fields of the main data page in layout order: cell id (also the attribute the
    /// partner is stored with), Slovenian label.
    /// </summary>
    private static readonly string[,] m_aTextFields = new string[,]
    {
        { "sCipher", "Šifra" }, { "sId", "Davčna št." }, { "sTitle", "Naziv" }, { "sAddress", "Naslov" }, { "sPost", "Poštna št." },
        { "sCity", "Kraj" }, { "sRegisterNumber", "Matična št." }, { "sGroup", "Skupina" }, { "sEmail", "E-mail" }, { "sPhone", "Telefon" },
        { "sBankAccount", "Transakcijski račun" }, { "sBankBic", "BIC banke" }, { "iDiscount", "Popust (%)" }, { "iMaxDeferred", "Limit odloženih plačil" },
        { "iFlatRateTaxPercent", "Pavšalni odstotek" }, { "sFlatRateNumber", "Št. pavšalne odločbe" }, { "sFlatRateIssuer", "Izdajatelj odločbe" },
        { "sIdentityDocumentNumber", "Št. osebnega dokumenta" }, { "sIdentityDocumentCity", "Izdan v kraju" }, { "sNotice", "Opombe na dokumentu" },
        { "sInternalNotice", "Interne opombe" }
    };

    public CWndAddPartner()
    {
        // Every path that leaves the try sets this to true, including the reported-exception path,
        // and the finally block disposes the form only while it is still false.
        bool bInitialized = false;
        try
        {
            // Singleton: a second construction leaves an empty window (use Instance).
            if (m_pInstance != null)
            {
                bInitialized = true;
                return;
            }
            // Stored before any control is built, so Instance returns this object even if building
            // fails partway.
            m_pInstance = this;

            // Default size, replaced at the end of the constructor only when both iWidth and
            // iHeight are stored in the options.
            Size = new System.Drawing.Size(640, 720);
            Text = CTranslator.Translate("WndAddPartner" + "_" + "TITLE", "Urejanje partnerja");
            // Load fills the form, Shown sets focus and centres it, KeyDown handles Enter and
            // Escape, KeyUp handles F12, Closing clears the caller's inputs, and Resize saves the
            // size.
            Load += new EventHandler(OnLoad);
            Shown += new EventHandler(OnShown);
            KeyDown += new KeyEventHandler(OnKeyDown);
            KeyUp += new KeyEventHandler(OnKeyUp);
            Closing += new CancelEventHandler(OnClosing);
            Resize += new EventHandler(OnResize);

            m_pLayout = new CPanel();
            // Cells with an id become containers reached as m_pLayout[id], as the following lines
            // use pPages, pShortcutsLeft and pShortcutsRight.
            m_pLayout.Initialize(
                "<table cellpadding=\"0\" cellspacing=\"0\">" +
                "<tr height=\"*\"><td width=\"*\" id=\"pPages\"></td></tr>" +
                "<tr height=\"30px\" id=\"pStatus\">" +
                "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
                "<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcutsLeft\"></td><td width=\"200px\" id=\"pShortcutsRight\"></td></tr></table>" +
                "</td></tr>" +
                "</table>");
            Controls.Add(m_pLayout);

            FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
            pShortcutsLeft.Dock = DockStyle.Fill;
            m_pLayout["pShortcutsLeft"].Controls.Add(pShortcutsLeft);
            FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
            pShortcutsRight.Dock = DockStyle.Fill;
            pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            m_pLayout["pShortcutsRight"].Controls.Add(pShortcutsRight);
            m_aShortcuts.Add(AddShortcutButton(pShortcutsLeft, Keys.Escape, CTranslator.Translate("WndAddPartner" + "_" + "CANCELLOWER", "prekliči")));
            // Only the F12 button gets the extra CWindow.HandleType and SendType arguments.
            // Pressing F12 itself is handled in OnKeyUp, which calls Submit.
            m_aShortcuts.Add(AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddPartner" + "_" + "SUBMITLOWER", "potrdi"), CWindow.HandleType.OnClick, CWindow.SendType.KeyUp));

            // Pages: main data, cost centres

            m_pPages = new CTabControl();
            m_pPages.Dock = DockStyle.Fill;
            m_pPages.PageSelected += new EventHandler(OnPageSelected);
            m_pLayout["pPages"].Controls.Add(m_pPages);

            // The main page is one table: a row of three checkboxes, then one row per
            // m_aTextFields entry, with extra cells or rows added after certain ids.
            System.Text.StringBuilder pMarkup = new System.Text.StringBuilder();
            pMarkup.Append("<table cellpadding=\"0\" cellspacing=\"1px\">");
            pMarkup.Append("<tr height=\"21px\"><td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPartner" + "_" + "ACTIVE", "Aktiven")) + "</td><td width=\"30px\" id=\"bActive\"></td>"
                + "<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("WndAddPartner" + "_" + "SUPPLIER", "Dobavitelj")) + "</td><td width=\"30px\" id=\"bSupplier\"></td>"
                + "<td width=\"60px\">" + CXml.Escape(CTranslator.Translate("WndAddPartner" + "_" + "PURCHASER", "Kupec")) + "</td><td width=\"30px\" id=\"bPurchaser\"></td></tr>");
            for (int i = 0; i < m_aTextFields.GetLength(0); i++)
            {
                string sId = m_aTextFields[i, 0];
                // Example: for sCipher the label key is "WndAddPartner_SCIPHER" with fallback
                // "Šifra". The value cell's id is "sCipher" itself, and later code finds the text
                // box through that id.
                pMarkup.Append("<tr height=\"21px\"><td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPartner" + "_" + sId.ToUpper(), m_aTextFields[i, 1])) + "</td><td width=\"250px\" id=\"" + sId + "\"></td>");
                // The auto-cipher checkbox sits on the cipher row, and the two register-search
                // buttons sit on the tax-number and title rows.
                if (sId == "sCipher")
                    pMarkup.Append("<td width=\"120px\">" + CXml.Escape(CTranslator.Translate("WndAddPartner" + "_" + "AUTOCIPHER", "Samodejna šifra")) + "</td><td width=\"30px\" id=\"bAutoCipher\"></td>");
                if (sId == "sId")
                    pMarkup.Append("<td width=\"150px\" id=\"pSearchRegister\"></td>");
                if (sId == "sTitle")
                    pMarkup.Append("<td width=\"150px\" id=\"pSearchRegisterByTitle\"></td>");
                pMarkup.Append("</tr>");
                // Country and status rows are inserted right after the city row, so the form reads
                // post code, city, country, status.
                if (sId == "sCity")
                {
                    pMarkup.Append("<tr height=\"22px\"><td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPartner" + "_" + "COUNTRY", "Država")) + "</td><td width=\"250px\" id=\"sCountry\"></td><td width=\"20px\" id=\"pAddCountry\"></td></tr>");
                    pMarkup.Append("<tr height=\"22px\"><td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPartner" + "_" + "STATUS", "Status")) + "</td><td width=\"250px\" id=\"iStatus\"></td></tr>");
                }
                // The payment-term, price-list, copies, e-invoice and tax-clause rows follow the
                // deferred-payments limit.
                if (sId == "iMaxDeferred")
                {
                    pMarkup.Append("<tr height=\"22px\"><td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPartner" + "_" + "PAYMENTTERM", "Privzeti rok plačila")) + "</td><td width=\"250px\" id=\"iPaymentTerm\"></td></tr>");
                    pMarkup.Append("<tr height=\"22px\"><td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPartner" + "_" + "PRICELIST", "Privzeti posebni cenik")) + "</td><td width=\"250px\" id=\"iPriceList\"></td></tr>");
                    pMarkup.Append("<tr height=\"22px\"><td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPartner" + "_" + "NUMCOPIES", "Št. kopij računa")) + "</td><td width=\"250px\" id=\"iNumCopies\"></td></tr>");
                    pMarkup.Append("<tr height=\"22px\"><td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPartner" + "_" + "SENDEINVOICE", "Pošiljanje e-računa")) + "</td><td width=\"250px\" id=\"iSendEInvoice\"></td></tr>");
                    pMarkup.Append("<tr height=\"22px\"><td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPartner" + "_" + "TAXCLAUSE", "Davčna klavzula")) + "</td><td width=\"250px\" id=\"iTaxClause\"></td></tr>");
                }
                // The two validity dates follow the flat-rate issuer row.
                if (sId == "sFlatRateIssuer")
                {
                    pMarkup.Append("<tr height=\"22px\"><td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPartner" + "_" + "FLATRATEFROM", "Odločba velja od")) + "</td><td width=\"130px\" id=\"pFlatRateFromDate\"></td></tr>");
                    pMarkup.Append("<tr height=\"22px\"><td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPartner" + "_" + "FLATRATETO", "Odločba velja do")) + "</td><td width=\"130px\" id=\"pFlatRateToDate\"></td></tr>");
                }
            }
            pMarkup.Append("</table>");

            m_pPageMainData = new CTabPage();
            m_pPageMainData.Text = CTranslator.Translate("WndAddPartner" + "_" + "MAINDATA", "Osnovni podatki");
            m_pLayoutMainData = new CPanel();
            m_pLayoutMainData.Initialize(pMarkup.ToString());
            m_pPageMainData.Controls.Add(m_pLayoutMainData);
            m_pPages.AddPage(m_pPageMainData, true);

            m_pActive = new CCheckBox();
            m_pLayoutMainData["bActive"].Controls.Add(m_pActive);
            m_pSupplier = new CCheckBox();
            m_pLayoutMainData["bSupplier"].Controls.Add(m_pSupplier);
            m_pPurchaser = new CCheckBox();
            m_pLayoutMainData["bPurchaser"].Controls.Add(m_pPurchaser);
            m_pAutoCipher = new CCheckBox();
            m_pLayoutMainData["bAutoCipher"].Controls.Add(m_pAutoCipher);
            // Of the four checkboxes, only the auto-cipher box reports changes. Toggling it
            // enables or disables m_pCipher in OnValueChanged.
            m_pAutoCipher.ValueChanged += new EventHandler(OnValueChanged);

            CTextBox[] aText = new CTextBox[m_aTextFields.GetLength(0)];
            for (int i = 0; i < aText.Length; i++)
            {
                string sId = m_aTextFields[i, 0];
                // Ids starting with "i" get decimal boxes (iDiscount, iMaxDeferred and
                // iFlatRateTaxPercent), and every other id gets a string box.
                aText[i] = new CTextBox(sId.StartsWith("i") ? typeof(decimal) : typeof(string));
                if (sId == "sNotice" || sId == "sInternalNotice")
                    aText[i].Multiline = true;
                m_pLayoutMainData[sId].Controls.Add(aText[i]);
            }
            // These indexes must follow the order of m_aTextFields. For example, index 12 is
            // iDiscount and so m_pDiscount, so reordering the array without changing these lines
            // would bind the fields to the wrong cells.
            m_pCipher = aText[0]; m_pId = aText[1]; m_pTitle = aText[2]; m_pAddress = aText[3]; m_pPost = aText[4];
            m_pCity = aText[5]; m_pRegisterNumber = aText[6]; m_pGroup = aText[7]; m_pEmail = aText[8]; m_pPhone = aText[9];
            m_pBankAccount = aText[10]; m_pBankBic = aText[11]; m_pDiscount = aText[12]; m_pMaxDeferred = aText[13];
            m_pFlatRateTaxPercent = aText[14]; m_pFlatRateNumber = aText[15]; m_pFlatRateIssuer = aText[16];
            m_pIdentityDocumentNumber = aText[17]; m_pIdentityDocumentCity = aText[18]; m_pNotice = aText[19]; m_pInternalNotice = aText[20];
            // Post-code and bank-account changes reach OnValueChanged, which runs RefreshCity and
            // RefreshBankBic.
            m_pPost.ValueChanged += new EventHandler(OnValueChanged);
            m_pBankAccount.ValueChanged += new EventHandler(OnValueChanged);

            m_pSearchRegister = new CButton();
            m_pSearchRegister.Text = CTranslator.Translate("WndAddPartner" + "_" + "SEARCHREGISTER", "Išči v registru");
            // Both search buttons raise Submit into OnSubmit, which tells them apart by sender.
            m_pSearchRegister.Submit += new EventHandler(OnSubmit);
            m_pLayoutMainData["pSearchRegister"].Controls.Add(m_pSearchRegister);
            m_pSearchRegisterByTitle = new CButton();
            m_pSearchRegisterByTitle.Text = CTranslator.Translate("WndAddPartner" + "_" + "SEARCHREGISTERBYTITLE", "Išči po nazivu");
            m_pSearchRegisterByTitle.Submit += new EventHandler(OnSubmit);
            m_pLayoutMainData["pSearchRegisterByTitle"].Controls.Add(m_pSearchRegisterByTitle);

            m_pCountry = new CComboBox();
            m_pCountry.ValueChanged += new EventHandler(OnValueChanged);
            m_pLayoutMainData["sCountry"].Controls.Add(m_pCountry);
            m_pToolTip = new ToolTip();
            m_pAddCountry = new CPictureBox();
            m_pAddCountry.Submit += new EventHandler(OnSubmit);
            // The icon is loaded from an embedded base64 resource.
            m_pAddCountry.Image = CImage.FromStream(CResources.GetBase64Resource("add.png.b64", "RCDATA"));
            m_pLayoutMainData["pAddCountry"].Controls.Add(m_pAddCountry);
            m_pToolTip.SetToolTip(m_pAddCountry, CTranslator.Translate("WndAddPartner" + "_" + "ADDCOUNTRY", "Dodaj državo"));

            // Tax status codes as the partners page shows them.
            m_pStatus = new CComboBox();
            // The status values are 0, 1, 2, 4 and 5, with no item for 3. OnLoad selects 0 when no
            // status was given.
            m_pStatus.Items.Add(new CComboBoxItem(0, CTranslator.Translate("WndAddPartner" + "_" + "50339375", "Ni DDV zavezanec")));
            m_pStatus.Items.Add(new CComboBoxItem(1, CTranslator.Translate("WndAddPartner" + "_" + "50339379", "DDV zavezanec")));
            m_pStatus.Items.Add(new CComboBoxItem(2, CTranslator.Translate("WndAddPartner" + "_" + "5033937C", "Pavšalist")));
            m_pStatus.Items.Add(new CComboBoxItem(4, CTranslator.Translate("WndAddPartner" + "_" + "5033937F", "Mali DDV zavezanec")));
            m_pStatus.Items.Add(new CComboBoxItem(5, CTranslator.Translate("WndAddPartner" + "_" + "50339383", "Fizična oseba")));
            m_pLayoutMainData["iStatus"].Controls.Add(m_pStatus);

            m_pPaymentTerm = new CPaymentTerm();
            m_pLayoutMainData["iPaymentTerm"].Controls.Add(m_pPaymentTerm);

            // Price lists 1 to 5 with the titles of Options/PriceLists (as on the partners page).
            m_pPriceList = new CComboBox();
            // Item 0 with empty text means no special price list. OnLoad selects it for a new
            // partner and when the stored value is missing.
            m_pPriceList.Items.Add(new CComboBoxItem(0, ""));
            for (int i = 1; i <= 5; i++)
            {
                // Example: if the sPriceListTitle3 attribute is missing or empty, item 3 reads
                // "Cenik 3" through the translator fallback.
                string sPriceList = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["PriceLists"]["PriceListsTitles"].GetAttribute("sPriceListTitle" + i)) as string;
                if (sPriceList == null || sPriceList.Equals(""))
                    sPriceList = CTranslator.Translate("WndAddPartner" + "_" + "5374D9BF", "Cenik") + " " + i;
                m_pPriceList.Items.Add(new CComboBoxItem(i, sPriceList));
            }
            m_pLayoutMainData["iPriceList"].Controls.Add(m_pPriceList);

            m_pNumCopies = new CComboBox();
            for (int i = 0; i <= 5; i++)
                m_pNumCopies.Items.Add(new CComboBoxItem(i, i.ToString()));
            m_pLayoutMainData["iNumCopies"].Controls.Add(m_pNumCopies);

            m_pSendEInvoice = new CComboBox();
            m_pSendEInvoice.Items.Add(new CComboBoxItem(0, CTranslator.Translate("WndAddPartner" + "_" + "EINVOICENO", "Ne")));
            m_pSendEInvoice.Items.Add(new CComboBoxItem(1, CTranslator.Translate("WndAddPartner" + "_" + "EINVOICEYES", "Da")));
            m_pLayoutMainData["iSendEInvoice"].Controls.Add(m_pSendEInvoice);

            // Left empty here, because InitializeTaxClauses fills it from the server on every
            // load.
            m_pTaxClause = new CComboBox();
            m_pLayoutMainData["iTaxClause"].Controls.Add(m_pTaxClause);

            m_pFlatRateFromDate = new CDateTimePicker();
            m_pLayoutMainData["pFlatRateFromDate"].Controls.Add(m_pFlatRateFromDate);
            m_pFlatRateToDate = new CDateTimePicker();
            m_pLayoutMainData["pFlatRateToDate"].Controls.Add(m_pFlatRateToDate);

            // Cost centres page: the grid CostCenterUpdate/CostCenterDelete work on, and its buttons.

            m_pPageCostCenters = new CTabPage();
            // The cost-centre page is added after the main page and is not the one opened.
            m_pPageCostCenters.Text = CTranslator.Translate("WndAddPartner" + "_" + "COSTCENTERS", "Stroškovna mesta");
            m_pLayoutCostCenters = new CPanel();
            m_pLayoutCostCenters.Initialize(
                "<table cellpadding=\"0\" cellspacing=\"1px\">" +
                "<tr height=\"24px\"><td width=\"100px\" id=\"pCostCenterAdd\"></td><td width=\"100px\" id=\"pCostCenterUpdate\"></td><td width=\"100px\" id=\"pCostCenterDelete\"></td><td width=\"*\"></td></tr>" +
                "<tr height=\"*\"><td width=\"*\" id=\"pCostCenters\"></td></tr>" +
                "</table>");
            m_pPageCostCenters.Controls.Add(m_pLayoutCostCenters);
            m_pPages.AddPage(m_pPageCostCenters, false);

            m_pCostCenterAdd = new CButton();
            m_pCostCenterAdd.Text = CTranslator.Translate("WndAddPartner" + "_" + "ADD", "Dodaj");
            m_pCostCenterAdd.Submit += new EventHandler(OnSubmit);
            m_pLayoutCostCenters["pCostCenterAdd"].Controls.Add(m_pCostCenterAdd);
            m_pCostCenterUpdate = new CButton();
            m_pCostCenterUpdate.Text = CTranslator.Translate("WndAddPartner" + "_" + "UPDATE", "Popravi");
            m_pCostCenterUpdate.Submit += new EventHandler(OnSubmit);
            m_pLayoutCostCenters["pCostCenterUpdate"].Controls.Add(m_pCostCenterUpdate);
            m_pCostCenterDelete = new CButton();
            m_pCostCenterDelete.Text = CTranslator.Translate("WndAddPartner" + "_" + "DELETE", "Izbriši");
            m_pCostCenterDelete.Submit += new EventHandler(OnSubmit);
            m_pLayoutCostCenters["pCostCenterDelete"].Controls.Add(m_pCostCenterDelete);

            m_pCostCenters = new CDataGridView();
            // The grid is read-only and users cannot add or delete rows directly. Every change
            // goes through the three buttons or a double-click, so m_bCostCentersChanges sees each
            // edit.
            m_pCostCenters.AllowUserToAddRows = false;
            m_pCostCenters.AllowUserToDeleteRows = false;
            m_pCostCenters.ReadOnly = true;
            m_pCostCenters.MultiSelect = false;
            m_pCostCenters.DoubleClick += new EventHandler(OnDoubleClick);
            m_pLayoutCostCenters["pCostCenters"].Controls.Add(m_pCostCenters);
            // Hidden key column. It holds the server id of a loaded cost centre and stays null for
            // rows added in this window.
            CDataGridViewTextBoxColumn pKey = new CDataGridViewTextBoxColumn("iCostCenter", "iCostCenter", typeof(int), null);
            pKey.Visible = false;
            m_pCostCenters.Columns.Add(pKey);
            string[,] aCostCenterColumns = new string[,] { { "sCipher", "Šifra", "70" }, { "sTitle", "Naziv", "150" }, { "sAddress", "Naslov", "130" }, { "sPost", "Poštna št.", "70" }, { "sCity", "Kraj", "100" }, { "sCountry", "Država", "100" }, { "sNotice", "Opombe na dokumentu", "140" } };
            for (int i = 0; i < aCostCenterColumns.GetLength(0); i++)
            {
                // Example: the first column gets the header key "WndAddPartner_CCSCIPHER" with
                // fallback "Šifra" and a width of 70, parsed from the third string.
                CDataGridViewTextBoxColumn pColumn = new CDataGridViewTextBoxColumn(aCostCenterColumns[i, 0], CTranslator.Translate("WndAddPartner" + "_" + "CC" + aCostCenterColumns[i, 0].ToUpper(), aCostCenterColumns[i, 1]), typeof(string), null);
                pColumn.Width = int.Parse(aCostCenterColumns[i, 2]);
                m_pCostCenters.Columns.Add(pColumn);
            }

            // Size restored from the options (OnResize stores it).
            int? iWidth = CXml.XmlToObj(typeof(int), COptions.m_pOptions["Options"]["WndAddPartner"].GetAttribute("iWidth")) as int?;
            int? iHeight = CXml.XmlToObj(typeof(int), COptions.m_pOptions["Options"]["WndAddPartner"].GetAttribute("iHeight")) as int?;
            if (iWidth != null && iHeight != null)
                Size = new System.Drawing.Size((int)iWidth, (int)iHeight);

            bInitialized = true;
        }
        catch (Exception ePe)
        {
            String sMessage = ePe.Message + "(" + ePe.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
            // Set even after an error, so the finally block keeps the partly built window instead
            // of disposing it.
            bInitialized = true;
        }
        finally
        {
            if (!bInitialized)
                base.Dispose(true);
        }
    }

    /// <summary>
    /// Fills the dialog: a new partner (m_iPartner null) starts empty, active and a buyer, titled
    /// with m_sInput; an existing one is read with its cost centres.
    /// </summary>
    public void OnLoad(object pSender, EventArgs pArgs)
    {
        try
        {
            // Both lists are reloaded before any value is set, because selecting a country or a
            // tax clause needs its item to be present.
            InitializeCountries();
            InitializeTaxClauses();
            m_pPages.SelectPage(m_pPageMainData);
            // The grid and the change flag are reset, so cost centres from the previously shown
            // partner do not carry over.
            m_pCostCenters.Rows.Clear();
            m_bCostCentersChanges = false;

            // Every text box is cleared, since the shared window may still hold the previous
            // partner's values.
            foreach (Control pControl in new Control[] { m_pCipher, m_pId, m_pTitle, m_pAddress, m_pPost, m_pCity, m_pRegisterNumber, m_pGroup, m_pEmail, m_pPhone, m_pBankAccount, m_pBankBic, m_pDiscount, m_pMaxDeferred, m_pFlatRateTaxPercent, m_pFlatRateNumber, m_pFlatRateIssuer, m_pIdentityDocumentNumber, m_pIdentityDocumentCity, m_pNotice, m_pInternalNotice })
                (pControl as CTextBox).m_pValue = null;
            m_pActive.Checked = true;
            m_pSupplier.Checked = false;
            m_pPurchaser.Checked = true;
            m_pAutoCipher.Checked = false;
            m_pCipher.Enabled = true;
            // Example: m_iStatus null or boxed CStatus.UNKNOWN selects value 0, and a boxed 2
            // selects the item with value 2.
            m_pStatus.m_pValue = (m_iStatus == null || (m_iStatus is int && (int)m_iStatus == CDatabase.CStatus.UNKNOWN)) ? 0 : m_iStatus;
            m_pPaymentTerm.Reset();
            m_pPriceList.m_pValue = 0;
            m_pNumCopies.m_pValue = 0;
            m_pSendEInvoice.m_pValue = 0;
            m_pFlatRateFromDate.Value = DateTime.Today;
            m_pFlatRateToDate.Value = DateTime.Today;
            // The caller's country wins over the saved option. If both are empty, the placeholder
            // selected by InitializeCountries stays.
            if (m_sDefaultCountry != null && !m_sDefaultCountry.Equals(""))
                m_pCountry.m_pValue = m_sDefaultCountry;
            else if (!COptions.m_pOptions["Options"]["WndAddPartner"].GetAttribute("sDefaultCountry").Equals(""))
                m_pCountry.m_pValue = COptions.m_pOptions["Options"]["WndAddPartner"].GetAttribute("sDefaultCountry");

            // This return also skips the cost-centre request, so a new partner starts with an
            // empty grid.
            if (m_iPartner == null)
            {
                m_pTitle.m_pValue = (m_sInput == null || m_sInput.Equals("")) ? null : m_sInput;
                return;
            }

            // One request asks for both the partner and its cost centres. The answer mixes Partner
            // and PartnersCostCenter elements, and the code below reads each kind.
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPartners"));
            pRequest["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPartnersCostCenters"));
            pRequest["Packet"]["GetPartnersCostCenters"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // With no answer, the defaults set above stay and m_iPartner is still set, so a later
            // Submit sends UpdatePartner for that id.
            if (pResponse == null || pResponse["Packet"]["Partner"] == null)
                return;
            XmlElement pPartner = pResponse["Packet"]["Partner"];
            // FillPartner sets the base fields, country and status first. The rest of the stored
            // attributes are read below.
            FillPartner(pPartner);
            // A value that does not convert to bool turns the box off through "?? false".
            m_pActive.Checked = CXml.XmlToObj(typeof(bool), pPartner.GetAttribute("bActive")) as bool? ?? false;
            m_pSupplier.Checked = CXml.XmlToObj(typeof(bool), pPartner.GetAttribute("bSupplier")) as bool? ?? false;
            m_pPurchaser.Checked = CXml.XmlToObj(typeof(bool), pPartner.GetAttribute("bPurchaser")) as bool? ?? false;
            foreach (string sId in new string[] { "sGroup", "sEmail", "sPhone", "sBankAccount", "sBankBic", "iDiscount", "iMaxDeferred", "iFlatRateTaxPercent", "sFlatRateNumber", "sFlatRateIssuer", "sIdentityDocumentNumber", "sIdentityDocumentCity", "sNotice", "sInternalNotice" })
            {
                // Each box is found by its layout cell id, which equals the attribute name, and
                // Controls[0] is the box the constructor added to that cell.
                CTextBox pText = m_pLayoutMainData[sId].Controls[0] as CTextBox;
                pText.m_pValue = CXml.XmlToObj(sId.StartsWith("i") ? typeof(decimal) : typeof(string), pPartner.GetAttribute(sId));
            }
            // An empty iPaymentTerm keeps the term set by m_pPaymentTerm.Reset above.
            if (pPartner.GetAttribute("iPaymentTerm") != "")
                m_pPaymentTerm.m_iPaymentTerm = CXml.XmlToObj(typeof(int), pPartner.GetAttribute("iPaymentTerm")) as ValueType;
            // Missing values fall back to 0, the first item of each combo. The tax clause gets the
            // converted value as it is, null included.
            m_pPriceList.m_pValue = CXml.XmlToObj(typeof(int), pPartner.GetAttribute("iPriceList")) ?? 0;
            m_pNumCopies.m_pValue = CXml.XmlToObj(typeof(int), pPartner.GetAttribute("iNumCopies")) ?? 0;
            m_pSendEInvoice.m_pValue = CXml.XmlToObj(typeof(int), pPartner.GetAttribute("iSendEInvoice")) ?? 0;
            m_pTaxClause.m_pValue = CXml.XmlToObj(typeof(int), pPartner.GetAttribute("iTaxClause"));
            // A date is replaced only when stored, otherwise it keeps today from above.
            if (pPartner.GetAttribute("pFlatRateFromDate") != "")
                m_pFlatRateFromDate.Value = (DateTime)CXml.XmlToObj(typeof(DateTime), pPartner.GetAttribute("pFlatRateFromDate"));
            if (pPartner.GetAttribute("pFlatRateToDate") != "")
                m_pFlatRateToDate.Value = (DateTime)CXml.XmlToObj(typeof(DateTime), pPartner.GetAttribute("pFlatRateToDate"));

            // The same packet is scanned again for cost centres, and rows appear in the order the
            // server sent them.
            for (XmlElement pCostCenter = pResponse["Packet"].FirstChild as XmlElement; pCostCenter != null; pCostCenter = pCostCenter.NextSibling as XmlElement)
            {
                if (pCostCenter.Name != "PartnersCostCenter")
                    continue;
                DataGridViewRow pRow = m_pCostCenters.Rows[m_pCostCenters.Rows.Add()];
                // The server's iPartnersCostCenter goes into the hidden key column, and Submit
                // sends it back as iPartnersCostCenter.
                pRow.Cells["iCostCenter"].Value = CXml.XmlToObj(typeof(int), pCostCenter.GetAttribute("iPartnersCostCenter"));
                foreach (string sColumn in new string[] { "sCipher", "sTitle", "sAddress", "sPost", "sCity", "sCountry", "sNotice" })
                    pRow.Cells[sColumn].Value = CXml.XmlToObj(typeof(string), pCostCenter.GetAttribute(sColumn));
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

    /// <summary>
    /// The register and master data a partner element carries (a stored partner, or one found in
    /// the register by SearchRegister): cipher, tax number, title, address, post, city, country,
    /// tax status and registry number. Attributes the element lacks leave their fields as they are.
    /// </summary>
    public void FillPartner(XmlElement pPartner)
    {
        try
        {
            // The two arrays are parallel: aText[i] receives the attribute named aNames[i], so
            // they must change together.
            CTextBox[] aText = new CTextBox[] { m_pCipher, m_pId, m_pTitle, m_pAddress, m_pPost, m_pCity, m_pRegisterNumber };
            string[] aNames = new string[] { "sCipher", "sId", "sTitle", "sAddress", "sPost", "sCity", "sRegisterNumber" };
            // HasAttribute separates a missing attribute from an empty one. An attribute that is
            // present but empty is still converted and written into its field.
            for (int i = 0; i < aText.Length; i++)
                if (pPartner.HasAttribute(aNames[i]))
                    aText[i].m_pValue = CXml.XmlToObj(typeof(string), pPartner.GetAttribute(aNames[i]));
            if (pPartner.HasAttribute("sCountry"))
                m_pCountry.m_pValue = CXml.XmlToObj(typeof(string), pPartner.GetAttribute("sCountry"));
            // Unlike the text attributes, an empty iStatus is skipped, so the status combo keeps
            // its current value.
            if (pPartner.HasAttribute("iStatus") && pPartner.GetAttribute("iStatus") != "")
                m_pStatus.m_pValue = CXml.XmlToObj(typeof(int), pPartner.GetAttribute("iStatus"));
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
    /// The tax clauses a partner's documents can carry (GetTaxClauses), with an empty first item.
    /// </summary>
    public void InitializeTaxClauses()
    {
        try
        {
            m_pTaxClause.Items.Clear();
            // The empty item is added before the request, so it is there even when the server does
            // not answer.
            m_pTaxClause.Items.Add(new CComboBoxItem(null, ""));
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetTaxClauses"));
            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Without an answer the list holds only the empty item, and no index is selected by
            // this method.
            if (pResponse == null)
                return;
            for (XmlElement pClause = pResponse["Packet"].FirstChild as XmlElement; pClause != null; pClause = pClause.NextSibling as XmlElement)
                if (pClause.Name == "TaxClause")
                    m_pTaxClause.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pClause.GetAttribute("iTaxClause")), CXml.XmlToObj(typeof(string), pClause.GetAttribute("sTitle")) as string));
            m_pTaxClause.SelectedIndex = 0;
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

    public void OnValueChanged(object pSender, EventArgs pArgs)
    {
        try
        {
            // A country change also re-runs the city lookup for the post code already typed.
            if (pSender == m_pPost || pSender == m_pCountry)
                RefreshCity();
            if (pSender == m_pBankAccount)
                RefreshBankBic();
            // An automatic cipher is given on saving, so the field is not typed in.
            if (pSender == m_pAutoCipher)
                m_pCipher.Enabled = !m_pAutoCipher.Checked;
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

    public void OnKeyUp(object pSender, KeyEventArgs pArgs)
    {
        try
        {
            // F12 is acted on when the key is released, and Handled stops the key from being
            // processed further.
            if (pArgs.KeyCode == Keys.F12)
            {
                pArgs.Handled = true;
                Submit();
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

    /// <summary>
    /// F12 "potrdi": checks the title and the cipher, stores the partner (AddPartner for a new one,
    /// which gives m_iPartner, UpdatePartner otherwise) and, when the cost-centre grid changed, its
    /// cost centres (all replaced by the visible rows), then closes with OK.
    /// </summary>
    public void Submit()
    {
        try
        {
            string sTitle = m_pTitle.m_pValue as string;
            // The title is checked before the cipher, and text of only spaces counts as missing.
            // Focus moves to the field at fault so the user can correct it.
            if (sTitle == null || sTitle.Trim().Equals(""))
            {
                CDebug.Show(CTranslator.Translate("WndAddPartner" + "_" + "TITLEMISSING", "Naziv partnerja ni podan."), CDebug.Error);
                m_pTitle.Focus();
                return;
            }
            string sCipher = m_pCipher.m_pValue as string;
            // With automatic numbering the typed cipher is dropped and the server is asked for the
            // next free number. A null result, with no answer, fails the check below.
            if (m_pAutoCipher.Checked)
                sCipher = NextCipher();
            if (sCipher == null || sCipher.Trim().Equals(""))
            {
                CDebug.Show(CTranslator.Translate("WndAddPartner" + "_" + "CIPHERMISSING", "Šifra partnerja ni podana."), CDebug.Error);
                m_pCipher.Focus();
                return;
            }

            CCommunicationDocument pRequest = new CCommunicationDocument();
            // The element name follows m_iPartner, and only UpdatePartner carries the iPartner
            // attribute.
            XmlElement pPartner = pRequest.CreateElement(m_iPartner == null ? "AddPartner" : "UpdatePartner");
            pRequest["Packet"].AppendChild(pPartner);
            if (m_iPartner != null)
                pPartner.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
            // The cipher and title are trimmed before sending. The other boxes below go out as
            // typed.
            pPartner.SetAttribute("sCipher", CXml.ObjToXml(sCipher.Trim()));
            pPartner.SetAttribute("sTitle", CXml.ObjToXml(sTitle.Trim()));
            pPartner.SetAttribute("bActive", CXml.ObjToXml(m_pActive.Checked));
            pPartner.SetAttribute("bSupplier", CXml.ObjToXml(m_pSupplier.Checked));
            pPartner.SetAttribute("bPurchaser", CXml.ObjToXml(m_pPurchaser.Checked));
            // Each box is read through its layout cell, as in OnLoad, so every id here must match
            // a cell id made from m_aTextFields.
            foreach (string sId in new string[] { "sId", "sAddress", "sPost", "sCity", "sRegisterNumber", "sGroup", "sEmail", "sPhone", "sBankAccount", "sBankBic", "iDiscount", "iMaxDeferred", "iFlatRateTaxPercent", "sFlatRateNumber", "sFlatRateIssuer", "sIdentityDocumentNumber", "sIdentityDocumentCity", "sNotice", "sInternalNotice" })
                pPartner.SetAttribute(sId, CXml.ObjToXml((m_pLayoutMainData[sId].Controls[0] as CTextBox).m_pValue));
            pPartner.SetAttribute("sCountry", CXml.ObjToXml(m_pCountry.m_pValue));
            pPartner.SetAttribute("iStatus", CXml.ObjToXml(m_pStatus.m_pValue));
            pPartner.SetAttribute("iPaymentTerm", CXml.ObjToXml(m_pPaymentTerm.m_iPaymentTerm));
            // The payment-term text is sent with its id, and it is null when GetPaymentTerm finds
            // no term.
            CPaymentTerm.TPaymentTerm pTerm = CPaymentTerm.GetPaymentTerm(m_pPaymentTerm.m_iPaymentTerm);
            pPartner.SetAttribute("sPaymentTerm", CXml.ObjToXml(pTerm == null ? null : pTerm.m_sPaymentTerm));
            pPartner.SetAttribute("iPriceList", CXml.ObjToXml(m_pPriceList.m_pValue));
            pPartner.SetAttribute("iNumCopies", CXml.ObjToXml(m_pNumCopies.m_pValue));
            pPartner.SetAttribute("iSendEInvoice", CXml.ObjToXml(m_pSendEInvoice.m_pValue));
            pPartner.SetAttribute("iTaxClause", CXml.ObjToXml(m_pTaxClause.m_pValue));
            // .Date drops the time of day, so only the calendar date is stored.
            pPartner.SetAttribute("pFlatRateFromDate", CXml.ObjToXml(m_pFlatRateFromDate.Value.Date));
            pPartner.SetAttribute("pFlatRateToDate", CXml.ObjToXml(m_pFlatRateToDate.Value.Date));
            pPartner.SetAttribute("iType", CXml.ObjToXml(m_iType));
            // Example: m_iOffice null or boxed COffices.UNKNOWN sends no iOffice. Any other office
            // is sent only with AddPartner.
            if (m_iPartner == null && m_iOffice != null && !(m_iOffice is int && (int)m_iOffice == CDatabase.COffices.UNKNOWN))
                pPartner.SetAttribute("iOffice", CXml.ObjToXml(m_iOffice));
            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has reported a refused write; the dialog stays open.
            if (pResponse == null || pResponse["Packet"]["Partner"] == null)
                return;
            // The new id is kept, so the cost centres below attach to it and a second Submit from
            // the same window sends UpdatePartner.
            m_iPartner = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Partner"].GetAttribute("iPartner")) as ValueType;

            // Example: editing only the title leaves the flag false and sends no cost-centre
            // request. Opening the cost-centre window even once sets the flag and rewrites the
            // whole list.
            if (m_bCostCentersChanges)
            {
                pRequest = new CCommunicationDocument();
                // The delete element comes first in the packet, followed by one
                // AddPartnersCostCenter per visible row in grid order, all sent in a single
                // request.
                pRequest["Packet"].AppendChild(pRequest.CreateElement("DeletePartnersCostCenter"));
                pRequest["Packet"]["DeletePartnersCostCenter"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
                foreach (DataGridViewRow pRow in m_pCostCenters.Rows)
                {
                    // CostCenterDelete only hides a row.
                    if (!pRow.Visible)
                        continue;
                    XmlElement pCostCenter = pRequest.CreateElement("AddPartnersCostCenter");
                    pCostCenter.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
                    // Loaded rows keep their server key. Rows added in this window have a null key
                    // and are sent without it.
                    if (pRow.Cells["iCostCenter"].Value != null)
                        pCostCenter.SetAttribute("iPartnersCostCenter", CXml.ObjToXml(pRow.Cells["iCostCenter"].Value));
                    foreach (string sColumn in new string[] { "sCipher", "sTitle", "sAddress", "sPost", "sCity", "sCountry", "sNotice" })
                        pCostCenter.SetAttribute(sColumn, CXml.ObjToXml(pRow.Cells[sColumn].Value));
                    pRequest["Packet"].AppendChild(pCostCenter);
                }
                // On a null answer the flag stays set and the dialog stays open, so pressing F12
                // again resends the partner as UpdatePartner and then the cost centres.
                if (CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
                    return;
                m_bCostCentersChanges = false;
            }
            // Setting DialogResult closes the modal form, and OnClosing runs next.
            DialogResult = DialogResult.OK;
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
    /// The automatic cipher: one above the largest numeric cipher of the stored partners.
    /// </summary>
    public string NextCipher()
    {
        // Asks for all partners, with no filter attributes. The method has no try/catch, so a
        // failure goes on to the handler in Submit.
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPartners"));
        CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        if (pResponse == null)
            return null;
        // Starting at 0 means that when no cipher is numeric, the result is "1".
        long iMax = 0;
        for (XmlElement pPartner = pResponse["Packet"].FirstChild as XmlElement; pPartner != null; pPartner = pPartner.NextSibling as XmlElement)
        {
            long iCipher;
            // Example: ciphers "7", "A12" and "0042" give 7 and 42 (the non-numeric one is
            // skipped), so the result is "43".
            if (pPartner.Name == "Partner" && long.TryParse(pPartner.GetAttribute("sCipher"), out iCipher) && iCipher > iMax)
                iMax = iCipher;
        }
        return (iMax + 1).ToString();
    }

    /// <summary>
    /// Searches the outside partner register (Options/WndRpsPartners sAddress; none = the address
    /// CWndRpsPartners.Send names) by the tax number or by the title typed in, lets the user pick
    /// one of the partners found and fills the dialog with it.
    /// </summary>
    public void SearchRegister(SearchRegisterType iType)
    {
        try
        {
            // An Id search reads the tax-number box and a Title search reads the title box, and
            // both are trimmed before use.
            string sSearch = (iType == SearchRegisterType.Id ? m_pId.m_pValue : m_pTitle.m_pValue) as string;
            if (sSearch == null || sSearch.Trim().Equals(""))
            {
                CDebug.Show(iType == SearchRegisterType.Id
                    ? CTranslator.Translate("WndAddPartner" + "_" + "IDMISSING", "Davčna številka ni podana.")
                    : CTranslator.Translate("WndAddPartner" + "_" + "TITLEMISSING", "Naziv partnerja ni podan."), CDebug.Error);
                return;
            }
            // Only one criterion is set and the other is nulled, so a term left from an earlier
            // search is not combined with this one.
            CWndRpsPartners.Instance.m_sId = iType == SearchRegisterType.Id ? sSearch.Trim() : null;
            CWndRpsPartners.Instance.m_sSearchTitle = iType == SearchRegisterType.Title ? sSearch.Trim() : null;
            // The progress window stays up while InitializeDataGrid fills the register grid, and
            // it is hidden before any message is shown.
            CWndProgress.Show(1000);
            bool bReached = CWndRpsPartners.Instance.InitializeDataGrid();
            CWndProgress.Hide();
            // A false result shows the unreachable-register message and ends the search.
            if (!bReached)
            {
                CDebug.Show(CTranslator.Translate("WndAddPartner" + "_" + "REGISTERUNREACHABLE", "Register partnerjev ni dosegljiv."), CDebug.Error);
                return;
            }
            // An empty result shows a message instead of opening a list with nothing to choose.
            if (CWndRpsPartners.Instance.m_pDataGrid.Rows.Count == 0)
            {
                CDebug.Show(CTranslator.Translate("WndAddPartner" + "_" + "REGISTERNOTFOUND", "V registru ni najden noben partner."), CDebug.Error);
                return;
            }
            if (CWndRpsPartners.Instance.ShowDialog() != DialogResult.OK)
                return;
            // The chosen row's Tag holds the partner element. A row without one is ignored, and
            // FillPartner writes only the attributes that element carries.
            XmlElement pPartner = CWndRpsPartners.Instance.m_pDataGrid.CurrentRow.Tag as XmlElement;
            if (pPartner != null)
                FillPartner(pPartner);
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
