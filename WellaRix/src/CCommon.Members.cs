using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;

partial class CCommon
{
    //CCommon::HasModule
    //////////////////////////////////////////////////////////////////////////
    //
    // Name: HasModule
    //
    // Description:
    // Asks the licence whether module sModule is registered for the office, cashier or company
    // that pElement describes. The licence keys a module's entries by that id (the same way the
    // TS_Office_* packets are keyed by office, see CManager.OnLicenseLoaded). The id is taken from
    // the element's iOffice, iCashier or iCompany attribute, in that order. An entry counts when
    // the licence marks it registered (or running as a demo) and it has not expired.
    //
    // Returns:
    //		TRUE if the licence has the module for the element
    //
    ///////////////////////////////////////////////////////////////////////////
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool HasModule(string sModule, XmlElement pElement)
    {
        try
        {
            if (sModule == null || pElement == null)
                return false;

            string sKey = null;
            string[] aKeyAttributes = new string[] { "iOffice", "iCashier", "iCompany" };
            for (int i = 0; i < aKeyAttributes.Length; i++)
            {
                if (pElement.HasAttribute(aKeyAttributes[i]) && !pElement.GetAttribute(aKeyAttributes[i]).Equals(""))
                {
                    sKey = pElement.GetAttribute(aKeyAttributes[i]);
                    break;
                }
            }
            if (sKey == null)
                return false;

            CLicense.CModule pModule = CLicense.Modules(sModule, sKey);
            if (pModule == null)
                return false;
            if (!pModule.RealRegistered && !pModule.IsDemo)
                return false;
            if (pModule.RealValidTo != DateTime.MinValue && pModule.RealValidTo < DateTime.Now)
                return false;

            return true;
        }
        catch (Exception pException)
        {
            string Report = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(Report);
            CDebug.Write(Report);
            CDebug.SendMail("Debug report", Report);
            CDebug.Show(Report, CDebug.Error);
        }
        return false;
    }

    //CCommon::CreateRoundSettings
    //////////////////////////////////////////////////////////////////////////
    //
    // Name: CreateRoundSettings
    //
    // Description:
    // Number of decimals each value of CalculateValues/CalculateValuesNett is rounded to. Unit
    // prices with tax and all totals use 2 decimals; unit prices without tax and the unit discount
    // values keep 4, so totals computed from them stay exact. An element may override any of
    // them with an attribute named like the field without "m_" (e.g. iValueNett="2").
    //
    ///////////////////////////////////////////////////////////////////////////
    public static TRoundSettings CreateRoundSettings(XmlElement pSettings)
    {
        TRoundSettings pRoundSettings = new TRoundSettings();
        try
        {
            pRoundSettings.m_iOriginalValueNett = 4;
            pRoundSettings.m_iOriginalValue = 2;
            pRoundSettings.m_iDiscountValue = 4;
            pRoundSettings.m_iValueNett = 4;
            pRoundSettings.m_iValue = 2;
            pRoundSettings.m_iExtraDiscountValue = 4;
            pRoundSettings.m_iFinalValueNett = 4;
            pRoundSettings.m_iFinalValue = 2;
            pRoundSettings.m_iExtraDiscountTotal = 2;
            pRoundSettings.m_iOriginalTotalNett = 2;
            pRoundSettings.m_iOriginalTotal = 2;
            pRoundSettings.m_iTotalNett = 2;
            pRoundSettings.m_iTotal = 2;

            if (pSettings != null)
            {
                foreach (System.Reflection.FieldInfo pField in typeof(TRoundSettings).GetFields())
                {
                    string sAttribute = pField.Name.Substring(2);
                    int iDecimals;
                    if (pSettings.HasAttribute(sAttribute) && int.TryParse(pSettings.GetAttribute(sAttribute), NumberStyles.Integer, CultureInfo.InvariantCulture, out iDecimals) && iDecimals >= 0 && iDecimals <= 28)
                        pField.SetValue(pRoundSettings, iDecimals);
                }
            }
        }
        catch (Exception pException)
        {
            string Report = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(Report);
            CDebug.Write(Report);
            CDebug.SendMail("Debug report", Report);
            CDebug.Show(Report, CDebug.Error);
        }
        return pRoundSettings;
    }

    /// <summary>
    /// PRICE_ROUNDSTR for a value that may be missing: null (or a value that is not a number)
    /// gives an empty string.
    /// </summary>
    public static string PRICE_ROUNDPSTR(object pValue, string sFormat)
    {
        try
        {
            if (pValue == null || pValue is DBNull)
                return "";
            if (pValue is string)
            {
                decimal iParsed;
                if (!decimal.TryParse((string)pValue, NumberStyles.Number, new CultureInfo("sl-SI"), out iParsed))
                    return "";
                return PRICE_ROUNDSTR(iParsed, sFormat);
            }
            if (!(pValue is IConvertible))
                return "";
            return PRICE_ROUNDSTR(Convert.ToDecimal(pValue), sFormat);
        }
        catch (Exception pException)
        {
            string Report = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(Report);
            CDebug.Write(Report);
            CDebug.SendMail("Debug report", Report);
            CDebug.Show(Report, CDebug.Error);
        }
        return "";
    }
}
