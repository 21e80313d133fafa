// Stand-in for the classes of the other POS code base that CWndPayment (WellaRix/src) was written
// against (its Pos, CCashier, CProforms, LoyaltESystem, PaymentTerms, CEditPayment, CNumericKeypad,
// CBase, CGraphics, CEventHandler and CToolStripDropDownMenu). That code is not in this tree; these
// replacements carry only the members CWndPayment calls and compute them from this program's own
// data: the cash register page (CWndManager.m_pPageCashier), its cashier, partner and price list,
// the payment methods of the service (GetPayments) and the loyalty card the page has read.
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

internal static class Pos
{
    /// <summary>
    /// Gives the button the skin's images (enabled, disabled, focused, pressed) that pPictures
    /// holds under those names; names it lacks leave the button as it is.
    /// </summary>
    public static void SetPictureIfExists(Hashtable pPictures, CButton pButton, string sEnabled, string sDisabled, string sFocus, string sDown)
    {
        if (pPictures != null && pPictures[sEnabled] is Image)
            pButton.BackgroundImage = pPictures[sEnabled] as Image;
    }
}

/// <summary>
/// The program's skin and company data as the payment window asks for them.
/// </summary>
internal static class CProforms
{
    public class TSkin
    {
        /// <summary>Images of the skin by name; this program has no skins.</summary>
        public Hashtable m_pPictures = new Hashtable();
    }

    public static TSkin m_pSkin = new TSkin();

    /// <summary>
    /// The company of the cash register page's cashier (GetCompanies), or an empty Company.
    /// </summary>
    public static XmlElement m_pCompany
    {
        get
        {
            CPageCashier pPage = CWndManager.Instance.m_pPageCashier;
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
            pRequest["Packet"]["GetCompanies"].SetAttribute("iCompany", pPage == null || pPage.m_pXmlCashier == null ? "" : pPage.m_pXmlCashier.GetAttribute("iCompany"));
            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            if (pResponse != null && pResponse["Packet"]["Company"] != null)
                return pResponse["Packet"]["Company"];
            return new XmlDocument().CreateElement("Company");
        }
    }
}

/// <summary>
/// The cash register as the payment window sees it: its currency, customer and price list, all
/// taken from the cash register page.
/// </summary>
internal class CCashier
{
    /// <summary>A value the payment window reads through its XML.</summary>
    public class TValueItem
    {
        public XmlElement m_pValueXml;
        public TValueItem(XmlElement pValueXml) { m_pValueXml = pValueXml; }
    }

    public static CCashier m_pCashier = new CCashier();

    static CPageCashier Page { get { return CWndManager.Instance.m_pPageCashier; } }

    /// <summary>
    /// The currency of the cashier's region: Currency{sCode = Region@sCurrency}.
    /// </summary>
    public TValueItem m_pCurrency
    {
        get
        {
            XmlElement pCurrency = new XmlDocument().CreateElement("Currency");
            XmlElement pCashier = Page.m_pXmlCashier;
            if (pCashier != null && pCashier["Office"] != null && pCashier["Office"]["Region"] != null)
                pCurrency.SetAttribute("sCode", pCashier["Office"]["Region"].GetAttribute("sCurrency"));
            return new TValueItem(pCurrency);
        }
    }

    /// <summary>The document's partner, or null without one.</summary>
    public TValueItem GetCustomer()
    {
        return Page.m_pXmlPartner == null ? null : new TValueItem(Page.m_pXmlPartner);
    }

    /// <summary>
    /// The page's price list (GetPriceLists), or PriceList{iVdId = the cashier, sNumber = its
    /// title} for the regular prices; its sCurrencyCode is the region's currency.
    /// </summary>
    public static TValueItem GetPriceList()
    {
        XmlElement pPriceList = null;
        if (Page.m_iPriceList != 0)
        {
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPriceLists"));
            pRequest["Packet"]["GetPriceLists"].SetAttribute("iPriceList", CXml.ObjToXml(Page.m_iPriceList));
            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            if (pResponse != null && pResponse["Packet"]["PriceList"] != null)
                pPriceList = pResponse["Packet"]["PriceList"].Clone() as XmlElement;
        }
        if (pPriceList == null)
        {
            pPriceList = new XmlDocument().CreateElement("PriceList");
            pPriceList.SetAttribute("iVdId", Page.m_pXmlCashier.GetAttribute("iCashier"));
            pPriceList.SetAttribute("sNumber", Page.m_pXmlCashier.GetAttribute("sTitle"));
        }
        pPriceList.SetAttribute("sCurrencyCode", m_pCashier.m_pCurrency.m_pValueXml.GetAttribute("sCode"));
        return new TValueItem(pPriceList);
    }

    /// <summary>A date written "d. M. yyyy", or null when it isn't one.</summary>
    public ValueType _StringToDate(string sDate)
    {
        DateTime pDate;
        if (DateTime.TryParseExact(sDate, "d'. 'M'. 'yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out pDate))
            return pDate;
        return null;
    }
}

/// <summary>
/// The payment methods of the cashier's region (GetPayments): the payment window's rows show
/// them by title and keep the Payment element in the cell's Tag.
/// </summary>
internal static class PaymentTerms
{
    /// <summary>The payment a receipt is paid with (m_pValue, a Payment element).</summary>
    public class TReceiptPaymentTerm
    {
        public XmlElement m_pValue;
    }

    static XmlElement[] Payments()
    {
        CPageCashier pPage = CWndManager.Instance.m_pPageCashier;
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPayments"));
        if (pPage != null && pPage.m_pXmlCashier != null && pPage.m_pXmlCashier["Office"] != null)
            pRequest["Packet"]["GetPayments"].SetAttribute("iRegion", pPage.m_pXmlCashier["Office"].GetAttribute("iRegion"));
        CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        ArrayList aPayments = new ArrayList();
        if (pResponse != null)
            foreach (XmlNode pNode in pResponse["Packet"].ChildNodes)
                if (pNode is XmlElement && pNode.Name == "Payment")
                    aPayments.Add(pNode);
        return (XmlElement[])aPayments.ToArray(typeof(XmlElement));
    }

    /// <summary>All payment methods of the cashier's region.</summary>
    public static XmlElement[] m_aPayments { get { return Payments(); } }

    /// <summary>The cash payment (iType 0): the default one, else the first.</summary>
    public static XmlElement m_pCash
    {
        get
        {
            XmlElement pFirst = null;
            foreach (XmlElement pPayment in Payments())
            {
                if (pPayment.GetAttribute("iType") != "0")
                    continue;
                if (pPayment.GetAttribute("bDefault") == "true")
                    return pPayment;
                if (pFirst == null)
                    pFirst = pPayment;
            }
            return pFirst;
        }
    }

    /// <summary>
    /// Puts a payment into the row: for a payment term with a term set, the deferred payment
    /// (iType 6) of that term; else the default cash payment.
    /// </summary>
    public static void SetOrDefault(CPaymentTerm pPaymentTerm, DataGridViewRow pRow, bool bReadOnly)
    {
        XmlElement pPayment = null;
        if (pPaymentTerm != null && pPaymentTerm.m_iPaymentTerm != null)
            foreach (XmlElement pCandidate in Payments())
                if (pCandidate.GetAttribute("iType") == "6" && pCandidate.GetAttribute("iPaymentTerm") == CXml.ObjToXml(pPaymentTerm.m_iPaymentTerm))
                    pPayment = pCandidate;
        Set(pPayment ?? m_pCash, pRow);
        pRow.Cells["iPaymentTerm"].ReadOnly = bReadOnly || pRow.Cells["iPaymentTerm"].ReadOnly;
    }

    /// <summary>The row's payment: its title shown, its Payment element in the cell's Tag.</summary>
    public static void Set(XmlElement pPayment, DataGridViewRow pRow)
    {
        pRow.Cells["iPaymentTerm"].Tag = pPayment;
        pRow.Cells["iPaymentTerm"].Value = pPayment == null ? null : pPayment.GetAttribute("sTitle");
    }
}

/// <summary>
/// The loyalty scheme as the payment window uses it, over this program's Loyalt.e card reader
/// (CLoyaltESystem): shown while the scheme is on and the page has read the customer's card; the
/// transaction asked for is kept for the end of the sale.
/// </summary>
internal static class LoyaltESystem
{
    public static string m_sError;

    /// <summary>The texts to show per partner (cipher).</summary>
    static Hashtable m_pShow = new Hashtable();

    /// <summary>The transaction asked for: cashier, price list, currency, sums.</summary>
    public static object[] m_aTransaction;

    static XmlElement Options { get { return COptions.m_pOptions["Options"]["LoyaltESystem"]; } }

    static CPageCashier Page { get { return CWndManager.Instance.m_pPageCashier; } }

    public static bool ShouldShow(XmlElement pPartner)
    {
        return Options != null && Options.GetAttribute("bEnabled") == "true" && Page.m_pLoyaltESystemAnswer is CLoyaltESystem.TCardData;
    }

    public static void StartTransaction(object iPage, string sPriceList, string sNumber, string sCurrency, string sCurrency2, double iRate, object p7, decimal iSumWithout, decimal iSum, object p10)
    {
        CLoyaltESystem.TCardData pCard = (CLoyaltESystem.TCardData)Page.m_pLoyaltESystemAnswer;
        if (pCard.m_bInBlacklist)
            m_sError = CTranslator.Translate("AOLoyaltESystem" + "_" + "50213155", "Kartica je blokirana.");
        m_aTransaction = new object[] { iPage, sPriceList, sNumber, sCurrency, iRate, iSumWithout, iSum, pCard.m_iCardNumber };
    }

    /// <summary>
    /// At the end of the sale the card the page has read gets its transactions (CLoyaltESystem.
    /// Transaction, with the project, activation code and terminal of Options/LoyaltESystem): the
    /// sale's payments by the card (payment type Loyalt.e system) are subtracted from its balance,
    /// and the sale's sum (without the discounted rows with bDisableSendDiscountItems) is added for
    /// its reward. The card's new balance is kept; a card in the blacklist gets none, and a refused
    /// or unanswered transaction is reported.
    /// </summary>
    public static void EndTransaction(CPageCashier pPage, CWndPayment pPayment)
    {
        m_aTransaction = null;
        if (Options == null || Options.GetAttribute("bEnabled") != "true" || !(pPage.m_pLoyaltESystemAnswer is CLoyaltESystem.TCardData))
            return;
        CLoyaltESystem.TCardData pCard = (CLoyaltESystem.TCardData)pPage.m_pLoyaltESystemAnswer;
        if (pCard.m_bInBlacklist)
        {
            CWindow.ErrorBox(CTranslator.Translate("AOLoyaltESystem" + "_" + "50213155", "Kartica je blokirana."));
            return;
        }
        decimal iPaid = 0;
        foreach (DataGridViewRow pRow in pPayment.m_pDataGrid.Rows)
        {
            XmlElement pPaymentTerm = pRow.IsNewRow ? null : pRow.Cells["iPaymentTerm"].Tag as XmlElement;
            if (pPaymentTerm != null && pPaymentTerm.GetAttribute("iType") == CXml.ObjToXml(CCommon.PAYMENT_LOYALTESYSTEM) && pRow.Cells["iAmount"].Value is decimal)
                iPaid += (decimal)pRow.Cells["iAmount"].Value;
        }
        decimal iSum = Options.GetAttribute("bDisableSendDiscountItems") == "true" ? CPageCashier.SumGrossWithout(pPage.m_pDataGrid, false, true, true) : CPageCashier.SumGross(pPage.m_pDataGrid, true, true, true);
        string sProjectCode = Options.GetAttribute("sProjectCode"), sProjectPassword = Options.GetAttribute("sProjectPassword");
        string sActivationCode = Options.GetAttribute("sActivationCode"), sTerminal = Options.GetAttribute("sTerminal");
        foreach (object[] aStep in new object[][] { new object[] { iPaid, CLoyaltESystem.TransactionType.Subtract }, new object[] { iSum, CLoyaltESystem.TransactionType.Add } })
        {
            if ((decimal)aStep[0] <= 0)
                continue;
            CLoyaltESystem.TTransaction pTransaction = CLoyaltESystem.Transaction(sProjectCode, sProjectPassword, sActivationCode, sTerminal, pCard.m_iCardNumber, (decimal)aStep[0], (CLoyaltESystem.TransactionType)aStep[1]);
            pPage.m_pLoyaltESystemTransaction = pTransaction;
            if (pTransaction.m_bError)
            {
                CWindow.ErrorBox(CTranslator.Translate("WndPayment_4EF4597E", "Napaka: Sistem za zvestobo kupcev je vrnil napako") + ":\n" + pTransaction.m_sErrorMessage);
                return;
            }
            pCard.m_iBalance = pTransaction.m_iNewBalance;
            pPage.m_pLoyaltESystemAnswer = pCard;
        }
    }

    public static void AddDataToShow(XmlElement pPartner)
    {
        CLoyaltESystem.TCardData pCard = (CLoyaltESystem.TCardData)Page.m_pLoyaltESystemAnswer;
        SetDataForShow(pPartner, pCard.m_iCardNumber + ": " + pCard.m_iBalance.ToString("N2"));
    }

    public static void SetDataForShow(XmlElement pPartner, string sText)
    {
        string sKey = pPartner.GetAttribute("sCipher");
        m_pShow[sKey] = (m_pShow[sKey] == null ? "" : m_pShow[sKey] + Environment.NewLine) + sText;
    }

    /// <summary>True when the card's company isn't online (its card data came with an error).</summary>
    public static bool m_bCheckQueryCompanyStatusOnline(XmlElement pPartner)
    {
        return ((CLoyaltESystem.TCardData)Page.m_pLoyaltESystemAnswer).m_bError;
    }

    /// <summary>True when the last transaction of the card got no answer.</summary>
    public static bool m_bCheckQueryTransactionFailure(XmlElement pPartner)
    {
        return CLoyaltESystem.m_sLastError != null && CLoyaltESystem.m_sLastError != "";
    }

    public static void CheckLoyaltECardMessages(XmlElement pPartner)
    {
        CLoyaltESystem.TCardData pCard = (CLoyaltESystem.TCardData)Page.m_pLoyaltESystemAnswer;
        if (pCard.m_sErrorMessage != null && pCard.m_sErrorMessage != "")
            SetDataForShow(pPartner, pCard.m_sErrorMessage);
    }
}

/// <summary>
/// The payment window's cells: the other cells of their row by name.
/// </summary>
internal interface CBase
{
    CBaseValue this[string sName] { get; }
}

/// <summary>A cell's value as CBase's indexer gives it.</summary>
internal class CBaseValue
{
    public object m_pValue;
    public CBaseValue(object pValue) { m_pValue = pValue; }
}

/// <summary>
/// The payment window's amount cell: the receipt payment term handed to the first row, and its
/// row's other cells by name.
/// </summary>
internal class CEditPayment : DataGridViewTextBoxCell, CBase
{
    public PaymentTerms.TReceiptPaymentTerm m_pReceiptPaymentTerm;

    /// <summary>
    /// The amount is a decimal in every row: under Mono the new row's cells take their type from
    /// the cell, not from the column.
    /// </summary>
    public CEditPayment()
    {
        ValueType = typeof(decimal);
    }

    /// <summary>An emptied amount is none, as the framework reads an empty text.</summary>
    public override object ParseFormattedValue(object pFormattedValue, DataGridViewCellStyle pCellStyle, System.ComponentModel.TypeConverter pFormattedValueTypeConverter, System.ComponentModel.TypeConverter pValueTypeConverter)
    {
        if (pFormattedValue is string && ((string)pFormattedValue).Trim() == "")
            return null;
        return base.ParseFormattedValue(pFormattedValue, pCellStyle, pFormattedValueTypeConverter, pValueTypeConverter);
    }

    public static float DefaultFontSizeS()
    {
        return CTranslator.DefaultFontSize() * 1.2f;
    }

    public CBaseValue this[string sName]
    {
        get { return new CBaseValue(OwningRow == null ? null : OwningRow.Cells[sName].Value); }
    }

    public override object Clone()
    {
        CEditPayment pCell = base.Clone() as CEditPayment;
        pCell.m_pReceiptPaymentTerm = m_pReceiptPaymentTerm;
        return pCell;
    }
}

internal static class CGraphics
{
    public static Size MeasureString(string sText, Font pFont)
    {
        return TextRenderer.MeasureText(sText, pFont);
    }
}

internal static class CEventHandler
{
    /// <summary>Turns the control's (protected) double buffering on or off.</summary>
    public static void DoubleBuffered(Control pControl, bool bValue)
    {
        typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pControl, bValue, null);
    }
}

/// <summary>The payment window's drop-down menu.</summary>
internal class CToolStripDropDownMenu : ContextMenuStrip
{
}

/// <summary>
/// Touch keypad: digits, the decimal comma, backspace and Enter; each key raises OnKeyDown with
/// its key, as the keyboard would.
/// </summary>
internal class CNumericKeypad : TableLayoutPanel
{
    public event KeyEventHandler OnKeyDown;

    public CNumericKeypad()
    {
        Dock = DockStyle.Fill;
        ColumnCount = 3;
        RowCount = 5;
        // The keys share the keypad's cell equally, however narrow the window's markup makes it.
        for (int i = 0; i < ColumnCount; i++)
            ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / ColumnCount));
        for (int i = 0; i < RowCount; i++)
            RowStyles.Add(new RowStyle(SizeType.Percent, 100f / RowCount));
        Keys[] aKeys = { Keys.D7, Keys.D8, Keys.D9, Keys.D4, Keys.D5, Keys.D6, Keys.D1, Keys.D2, Keys.D3, Keys.D0, Keys.Oemcomma, Keys.Back, Keys.Enter };
        string[] aTitles = { "7", "8", "9", "4", "5", "6", "1", "2", "3", "0", ",", "<", "OK" };
        for (int i = 0; i < aKeys.Length; i++)
        {
            Button pButton = new TKey();
            pButton.Text = aTitles[i];
            pButton.Tag = aKeys[i];
            pButton.Dock = DockStyle.Fill;
            pButton.Margin = new Padding(1);
            pButton.Click += delegate(object pSender, EventArgs pArgs)
            {
                KeyEventHandler pHandler = OnKeyDown;
                if (pHandler != null)
                    pHandler(this, new KeyEventArgs((Keys)((Button)pSender).Tag));
            };
            Controls.Add(pButton);
        }
    }

    /// <summary>A key takes no focus, as a touch keypad's: the amount being edited keeps it, with its caret.</summary>
    class TKey : Button
    {
        public TKey()
        {
            SetStyle(ControlStyles.Selectable, false);
        }
    }
}

internal static class CXmlNodeSelect
{
    /// <summary>The boolean at the XPath (false when missing).</summary>
    public static bool SelectBool(this XmlNode pNode, string sXPath)
    {
        XmlNode pValue = pNode.SelectSingleNode(sXPath);
        return pValue != null && CXml.XmlToObj(typeof(bool), pValue.Value) as bool? == true;
    }

    /// <summary>The integer at the XPath (0 when missing).</summary>
    public static int SelectInt(this XmlNode pNode, string sXPath)
    {
        XmlNode pValue = pNode.SelectSingleNode(sXPath);
        return pValue == null ? 0 : (CXml.XmlToObj(typeof(int), pValue.Value) as int? ?? 0);
    }
}
