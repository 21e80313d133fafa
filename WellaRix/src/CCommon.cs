/*
 * Shared constants and static helpers for prices, version checks, activation codes and module
 * lookups. CalculateValues and CalculateValuesNett take an amount, a unit price, a tax percent and
 * two discount percents and return a TValues record. Each step is rounded to the decimal places
 * held in a TRoundSettings, and the total can be snapped to one decimal place through the Round
 * enum. ItemsTree groups a list of Hashtable rows into nested TItemsTree nodes by a
 * slash-separated key path. HaveModule and HavePacket scan the children of a Packet element. Most
 * helpers catch any exception, hand a report to CDebug and then return a fallback value instead of
 * throwing.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Globalization;

using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Xml;

partial class CCommon
{
    public static string		SERVICEUSER_USERNAME			=	"servis";
    public static string        SERVICEUSER_TITLE				=	"SERVIS";
    public const int			SERVICEUSER_USER				=	-1;

    /// <summary>
    /// NORMATIVESTYPE_NOBOOKING is null, so a setting that holds no value compares equal to it with
    /// ==.
    /// </summary>
    public static string		NORMATIVESTYPE_NOBOOKING		=	null;
    public static string		NORMATIVESTYPE_UPONSALE			=	"UponSale";
    public static string		NORMATIVESTYPE_NORMATIVESASITEMS	=	"NormativesAsItems";
    public static string		NORMATIVESTYPE_DYNAMICNORMATIVES	=	"DynamicNormatives";

    public const int			BARCODETRANSLATOR_NOTRANSLATION	=	0;
    public const int			BARCODETRANSLATOR_ELEKTRINA		=	1;
    public const int			BARCODETRANSLATOR_MIFARE		=	2;

    public const int			PARTNER_SUPPLIER				=	1;
    public const int			PARTNER_PURCHASER				=	2; 
    public const int			CASHIER_NORMAL					=	1;
    public const int			CASHIER_MOBILE					=	2;
    public const int			CASHIER_EXTERNAL				=	3;
    public const int			PAYMENT_PAYBACK					=	-1;
    public const int			PAYMENT_NORMAL					=	0;
    public const int			PAYMENT_EFT						=	1;
    public const int			PAYMENT_VOUCHER					=	2;
    public const int			PAYMENT_MONETA					=	5;
    public const int			PAYMENT_DEFERRED				=	6;
    public const int			PAYMENT_BANKCARD				=	7;
    public	const int			PAYMENT_KSPRESTIGE				=	8;
    public const int			PAYMENT_LOYALTESYSTEM			=	9;
    public const int			PAYMENT_UNDEFINED				=	10;
    public const int			PAYMENT_RELAXPRESTIGE			=	11;
    public const int			PAYMENT_RECEPTION				=	12;
    public const int			PAYMENT_PACKINGLIST				=	14;
    public const int			TAX_INPUT						=	1;
    public const int			TAX_OUTPUT						=	2;
    public const int			IMAGE_ITEM						=	1;
    public const int			IMAGE_LOGO						=	2;
    public const int			PACKETITEM_MULTIPLIER			=	10000;
    public const int			ALTERNATEITEM_MULTIPLIER		=	10000;
    public const int			CONSUMPTION_MULTIPLIER			=	10000;
    public const int			DOCUMENT_RECEIPT				=	1;
    public const int			DOCUMENT_ACCEPTANCE				=	2;
    public const int			DOCUMENT_PACKINGLIST			=	3;
    public const int			DOCUMENT_PROFORMA				=	5;
    public const int			DOCUMENT_PREPAYMENT				=	6;
    public const int			DOCUMENT_FINALIZE				=	7;
    public const int			DOCUMENT_VALUECHANGE			=	8;
    public const int			DOCUMENT_REEVALUATION			=	9;
    public const int			DOCUMENT_SHIFT					=	10;
    public const int			DOCUMENT_PACKETITEM				=	11;
    public const int			DOCUMENT_PACKET					=	12;
    public const int			DOCUMENT_PACKINGLISTS			=	13;
    public const int			DOCUMENT_INVENTORY				=	14;
    public const int			DOCUMENT_DISCARD				=	15;
    public const int			DOCUMENT_CASHBALANCE			=	16;
    public const int			DOCUMENT_BOOKTDR				=	17;
    public const int			DOCUMENT_BOOKTST				=	18;
    public const int			DOCUMENT_COMISSIONPACKINGLIST	=	19;
    public const int			DOCUMENT_OWNCONSUMPTION			=	20;
    public const int			DOCUMENT_GIVEBACK				=	21;
    public const int			DOCUMENT_REDEMPTION				=	22;
    public const int			DOCUMENT_REVERSEACCEPTANCE		=	23;
    public const int			DOCUMENT_REVERSEGIVEBACK		=	24;
    public const int			DOCUMENT_REVERSEGIVE			=	25;
    public const int			DOCUMENT_REVERSEGETBACK			=	26;
    public const int			DOCUMENT_ORDER					=	27;
    public const int			DOCUMENT_ALTERNATEITEM			=	28;
    public const int			DOCUMENT_ALTERNATE				=	29;
    public const int			DOCUMENT_PAYIN					=	30;
    public const int			DOCUMENT_RECEPTIONPACKINGLIST	=	31;
    public const int			DOCUMENT_USAGECONFIRMATION		=	32;
    public const int			DOCUMENT_IGNOREDUSAGE			=	33;
    public const int			DOCUMENT_FLATRATEREDEMPTION		=	34;
    public const int			DOCUMENT_MATERIALCONSUMPTION	=	35;
    public const int			DOCUMENT_TAXCHANGE				=	36;
    public const int			DOCUMENT_CONSUMPTION			=	37;
    public const int			DOCUMENT_REMINDER				=	38;

    public const int			DOCUMENT_STOCK					=	100;
    public const int			DOCUMENT_RECEIPTFROMPROFORMA	=	101;
    public const int			DOCUMENT_RECEIPTFROMORDER		=	102;    
    public const int			INVENTORYTYPE_ENDOFDAY			=	1;
    public const int			INVENTORYTYPE_CREATEDTIME		=	2;
    public const int			PACKETTYPE_BEGINNINGOFDAY		=	1;
    public const int			PACKETTYPE_CREATEDTIME			=	2;
    public const int			PERSON_NONTAXABLE				=	0;
    public const int			PERSON_TAXABLE					=	1;
    public const int			PERSON_FLATRATE					=	2;
    public const int			PERSON_SMALLTAXABLE				=	4;
    public const int			PERSON_NATURAL					=	5;
    public const int			DOCUMENTSTATUS_NORMAL			=	1;
    public const int			DOCUMENTSTATUS_STORNO			=	2;
    public const int			WEIGHTTYPE_NORMAL				=	1;
    public const int			WEIGHTTYPE_WEIGHT				=	2;
    public const int			WEIGHTTYPE_BALANCE				=	4;
    public const int			SENDMAILCLIENT_EXTERNAL			=	1;
    public const int			SENDMAILCLIENT_INTERNAL			=	2;
    public const int			PRICE_FORMATPROVIDER			=	1060;

    public const int			DEFAULT_PAYMENTTERM_HOURS		=	0;
    public const int			DEFAULT_PAYMENTTERM_DAYS		=	8;
    /// <summary>
    /// Measured in seconds: with 8 days and 0 hours this is 8 * 86400 = 691200.
    /// </summary>
    public const int			DEFAULT_PAYMENTTERM				=	(DEFAULT_PAYMENTTERM_DAYS * 24 * 60 * 60 + DEFAULT_PAYMENTTERM_HOURS * 60 * 60);
    public const int			DEFAULT_NUMCOPIES				=	1;
    public const int			DOCUMENTPARTNER_PAYER			=	1;
    public const int			TOUCHMENU_DISPLAYTOUCH			=	1;
    public const int			TOUCHMENU_DISPLAYLIST			=	2;
    public const int			PRICEACTION_AMOUNTEVERYX		=	1;
    public const int			PRICEACTION_AMOUNTXORMORE		=	2;
    public const int			PRICEACTION_AMOUNTGROUP			=	3;
    public const int			MAX_GROUPSPROPERTIES			=	20;
    public const int			ROUNDPRICE_NOROUND				=	1;
    public const int			ROUNDPRICE_10CENTUP				=	2;
    public const int			ROUNDPRICE_10CENTDOWN			=	3;
    public const int			ROUNDPRICE_10CENTMATH			=	4;

    public const int			RECEPTION_HISUNIKUM				=	1;
    public const int			RECEPTION_ROS					=	2;

    public const int			CASHDRAWER_DISABLED						=	0;
    public const int			CASHDRAWER_CASHIERPRINTER				=	1;
    public const int			CASHDRAWER_SPECIFICPRINTER				=	2;
    public const int			CASHDRAWER_EXTERNALAPPLICATION			=	3;

    public const int			BUYERSTATS_REGISTRY				=	1;
    public const int			BUYERSTATS_INTEGER				=	2;
    public const int			BUYERSTATS_DECIMAL				=	3;
    public const int			BUYERSTATS_STRING				=	4;
    public const int			BUYERSTATS_COUNTRIES			=	5;

    /// <summary>
    /// Single-bit values (4096 and 8192), so the two flags stay distinct and can be combined with |
    /// and tested with &amp;.
    /// </summary>
    public const int			SORTITEMSTREE_SUMITEMS			=	(1 << 12);
    public const int			SORTITEMSTREE_AVERAGE			=	(1 << 13);

    public const int			ITEMS_MAXPRICELISTS				=	5;
    public const int			AUTOLOGIN_ALLUSERS				=	1;
    public const int			AUTOLOGIN_NONADMINS				=	2;

    static public  string[]		m_aTables						=	new string[]{ "TSettings", "TComputers", "TCompanies", "TRegions", "TOffices", "TCashiers", "TFursOffices", "TStorages", "TGroups", "TGroupsProperties", "TGroupsPropertiesValues", "TTaxes", "TPayments", "TPaymentsRegions", "TUnits", "TExchangeRates", "TExchangeRatesValues", "TSalesFees", "TCountries", "TUsers", "TItems", "TItemsData", "TItemsRegions","TTranslations", "TBarcodes", "TPartners","TPartnersData" ,"TPartnersCostCenters","TPartnersCiphers","TTouchKeyboards","TPriceActions","TData", "TPlaces","TBuyerStats","TBuyerStatsValues","TAccounting","TLanguages","TFixes", "TArchive", "TLog","TDocuments","TDocumentsItems" };
    public const int			FIX_LICENSE_MODULES_DATE		=	1411344000;
    public const int			FIX_LICENSE_MODULES_DATE2		=	1423785600;


	/// <summary>
	/// Formats with the sl-SI culture, whose decimal separator is a comma: 1234.5 with "0.00" gives
	/// "1234,50". A new CultureInfo is built on every call.
	/// </summary>
	public static string PRICE_ROUNDSTR(decimal iValue, string sFormat)
	{
        string sStr = iValue.ToString(sFormat, new CultureInfo("sl-SI"));
        return sStr;
    }


    /// <summary>
    /// Same formatting with en-US, which gives "1234.50", so the text uses the dot separator that
    /// SQL numeric literals need.
    /// </summary>
    public static string PRICE_ROUNDSTRSQL(decimal iValue, string sFormat)
    {
        string sStr = iValue.ToString(sFormat, new CultureInfo("en-US"));
        return sStr;
    }

	/// <summary>
	/// Result record filled by CalculateValues and CalculateValuesNett. Fields ending in Nett
	/// exclude output tax and the others include it. Value fields are per unit, and Total fields
	/// cover the whole amount. Both calculators set m_sDiscountType to null.
	/// </summary>
	public class TValues
	{
        public string m_sDiscountType;
        public decimal m_iAmount;
        public decimal m_iDiscount;
        public decimal m_iExtraDiscount;
        public decimal m_iOutputTaxPercent;
        public decimal m_iOriginalValueNett;
        public decimal m_iOriginalValue;
        public decimal m_iOriginalTotalNett;
        public decimal m_iOriginalTotal;
        public decimal m_iValueNett;
        public decimal m_iValue;
        public decimal m_iFinalValueNett;
        public decimal m_iFinalValue;
        public decimal m_iTotalNett;
        public decimal m_iTotal;
        public decimal m_iOutputTaxTotal;
        public decimal m_iDiscountTotal;
        public decimal m_iExtraDiscountTotal;
        public decimal m_iRoundDiscountTotal;
	}	
		
	/// <summary>
	/// Number of decimal places that System.Math.Round uses for each matching TValues field. Each
	/// must lie between 0 and 28, or Math.Round throws and the calculators return null.
	/// m_iOriginalValue and m_iValue are read only by CalculateValuesNett, where those gross values
	/// are derived rather than given.
	/// </summary>
	public class TRoundSettings
	{
        public int m_iOriginalValueNett;
        public int m_iOriginalValue;
        public int m_iDiscountValue;
        public int m_iValueNett;
        public int m_iValue;
        public int m_iExtraDiscountValue;
        public int m_iFinalValueNett;
        public int m_iFinalValue;
        public int m_iExtraDiscountTotal;
        public int m_iOriginalTotalNett;
        public int m_iOriginalTotal;
        public int m_iTotalNett;
        public int m_iTotal;
	}
    
    /// <summary>
    /// Members carry the ROUNDPRICE_ values, so a stored integer setting can be cast straight to
    /// Round. The calculators apply no adjustment for NoRound or for any value not listed here.
    /// </summary>
    public enum Round
	{
		Round10CentMath = ROUNDPRICE_10CENTMATH,
		Round10CentDown = ROUNDPRICE_10CENTDOWN,
		Round10CentUp   = ROUNDPRICE_10CENTUP,
		NoRound			= ROUNDPRICE_NOROUND
	}

    //CCommon::HtmlSpecialChars
    public static string HtmlSpecialChars(string sHtml)
    {
        // A null input makes Replace throw. The exception is reported and null is returned.
        string sResult = sHtml;
        try
        {
            // & must be replaced first; replacing it later would turn the & of &lt; and &gt; into
            // &amp;lt;. Example: "a<b&c" becomes "a&lt;b&amp;c". Quotes are left unchanged.
            sResult = sResult.Replace("&", "&amp;");
            sResult = sResult.Replace("<", "&lt;");
            sResult = sResult.Replace(">", "&gt;");
        }
        catch (Exception pException)
        {
            // The report joins the exception's own stack trace with the current one and is passed
            // to CDebug.Debug, Write, SendMail and Show with CDebug.Error, in that order. The same
            // pattern recurs in the methods below.
            string Report = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(Report);
            CDebug.Write(Report);
            CDebug.SendMail("Debug report", Report);
            CDebug.Show(Report, CDebug.Error);
        }
        return sResult;
    }
	        
	//CCommon::GenerateActivationCode
	///////////////////////////////////////////////////////////////////////////
	//
	// Name: GenerateActivationCode
	// Prototype: string GenerateActivationCode()
	//
	// Description:
	// Create random activation code
	// 
	// Returns:
	// activation code
	//
	///////////////////////////////////////////////////////////////////////////
	public static string GenerateActivationCode()
	{
		String sCode;
		byte[] aRandom = new byte[4];

		// RNGCryptoServiceProvider fills the four bytes from a cryptographic generator and is
		// disposed straight after.
		using (RNGCryptoServiceProvider rCode = new RNGCryptoServiceProvider())
			rCode.GetBytes(aRandom);
		// The four bytes give a value from 0 to 4294967295. Modulo 8999 leaves 0 to 8998, so the
		// code always has four digits, from 1000 to 9998.
		int iNextKey = 1000 + (int)(BitConverter.ToUInt32(aRandom, 0) % 8999);
		sCode = iNextKey.ToString();
		
		return sCode;
	}

	/// <summary>
	/// Accepts a service code only if its last four characters equal a checksum built from the rest
	/// of the code, the activation code, today's local date and sId. The U1 attribute marshals the
	/// bool as a single byte for native callers.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool VerifyServiceCode(string sActivationCode, string sServiceCode, string sId)
	{
		// Activation codes under 4 characters and service codes under 6 are rejected before any
		// work. The last four service-code characters are the checksum, so at least two characters
		// remain for the prefix.
		if (sActivationCode == null || sActivationCode.Length < 4)
			return false;

		if (sServiceCode == null || sServiceCode.Length < 6)
			return false;

		// Lower-casing happens before both the prefix and the checksum part are taken, so letters
		// in either part match regardless of case.
		sServiceCode = sServiceCode.ToLower();

		// CBC with zero padding. The same settings, key, IV and input always produce the same
		// bytes, which is what lets the checksum be recomputed here.
		TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
		tdes.Mode = CipherMode.CBC;
		tdes.Padding = PaddingMode.Zeros;

        // The date part is the year, a two-digit month and a two-digit day from DateTime.Now, so a
        // service code verifies only on the local calendar day it was made for. A null sId formats
        // as nothing.
        string code = String.Format("{0}FORMAT_SALT{1}{2}{3:00}{4:00}{5}", sServiceCode.Substring(0, sServiceCode.Length - 4),
            sActivationCode, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, sId);

		// convert data and key to byte array
		System.Text.ASCIIEncoding textConverter = new System.Text.ASCIIEncoding();
		byte[] toEncrypt = textConverter.GetBytes(code);
		// Key and IV are 24 and 8 ASCII bytes, which match the TripleDES key size and block size.
		byte[] key = textConverter.GetBytes("YOUR_24_CHAR_3DES_KEY___");
		byte[] IV = textConverter.GetBytes("YOUR_IV_");

		MemoryStream ms = new MemoryStream();
		ICryptoTransform encryptor = tdes.CreateEncryptor(key, IV);
		CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);
		// FlushFinalBlock pads the last block with zero bytes, so the output length is the input
		// length rounded up to a multiple of 8. ToArray then returns every written byte whatever
		// the Position.
		cs.Write(toEncrypt, 0, toEncrypt.Length);
		cs.FlushFinalBlock();
		ms.Position = 0;
		byte[] encrypted = ms.ToArray();
		
		ms.Close();
		cs.Close();

		// compute checksum
		int sum = 0;
		// Each byte adds 0 to 255, so for inputs of this size the sum stays well inside an int.
		for(int i = 0; i < encrypted.Length; i++)
			sum += encrypted[i];
    
		// The byte sum is divided by 7, 3, 19 and 27, and each quotient's last digit is kept; the
		// digits are joined as y, l, j, k. Example: a sum of 1000 gives k = 142 % 10 = 2, j = 333
		// % 10 = 3, l = 52 % 10 = 2 and y = 37 % 10 = 7, so the expected ending is "7232".
		int k = (sum / 7) % 10;
		int j = (sum / 3) % 10;
		int l = (sum / 19) % 10;
		int y = (sum / 27) % 10;
		string sums = String.Format("{0}{1}{2}{3}", y, l, j, k);

		// generate checksum with service code and test with calculated sum
		if (sServiceCode.Substring(sServiceCode.Length - 4) == sums)
			return true;
		else
			return false;
	}
		
	//CCommon::IsNewerVersion
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool IsNewerVersion(string sNewVersion, string sOldVersion)
    {
        // An empty new version is never newer. An empty old version makes any non-empty new
        // version newer.
        if (sNewVersion == null || sNewVersion.Equals(""))
            return false;
        if (sOldVersion == null || sOldVersion.Equals(""))
            return true;
        try
        {
            // Only the first three dot-separated parts are compared, major first, and a later part
            // decides only when the earlier ones are equal. Parts are compared as integers, not
            // text: "2.10.0" against "2.9.5" returns true at the second part.
            string[] arr1 = sNewVersion.Split('.');
            string[] arr2 = sOldVersion.Split('.');
            if (int.Parse(arr1[0].Trim()) > int.Parse(arr2[0].Trim()))
                return true;
            else if (int.Parse(arr1[0].Trim()) < int.Parse(arr2[0].Trim()))
                return false;
            if (int.Parse(arr1[1].Trim()) > int.Parse(arr2[1].Trim()))
                return true;
            else if (int.Parse(arr1[1].Trim()) < int.Parse(arr2[1].Trim()))
                return false;
            if (int.Parse(arr1[2].Trim()) > int.Parse(arr2[2].Trim()))
                return true;
            else if (int.Parse(arr1[2].Trim()) < int.Parse(arr2[2].Trim()))
                return false;
        }
        catch(Exception)
        {
            // A part that is missing when it is reached, or that is not an integer, throws here
            // and the method answers true, so such a version counts as newer.
            return true;
        }
        // Reached when all three parts are equal, so equal versions are not newer. A fourth part
        // or later is ignored.
        return false;
    }

    //CCommon::ItemsTree
    public static TItemsTree ItemsTree(ArrayList aItems, string sHash, [MarshalAs(UnmanagedType.U1)] bool bItemsHashNeverNull)
    {
        // Builds a grouping tree. The root lists every item, and each name in sHash adds one level
        // whose children are keyed by the item's value for that name. Each child lists the items
        // that reached it. Example: with sHash "group/tax", an item whose group is "A" and tax is
        // 22 goes into the root, into root.m_pItemsHash["A"] and into that node's
        // m_pItemsHash[22].
        TItemsTree pRItemsTree = null;
        try
        {
            pRItemsTree = new TItemsTree();
            pRItemsTree.m_aItems = new ArrayList();
            pRItemsTree.m_sHash = null;
            // When requested, the root gets an empty hashtable and key list even if sHash yields
            // no levels, so callers can enumerate them without a null check. Deeper nodes still
            // create theirs lazily below.
            if (bItemsHashNeverNull)
            {
                pRItemsTree.m_pItemsHash = new Hashtable();
                pRItemsTree.m_aKeys = new ArrayList();
            }
            // A null sHash leaves this array empty, so each item only goes into the root list.
            string[] aItemsHash = new string[] { };
            if (sHash != null)
                aItemsHash = sHash.Split('/');
            for (int i = 0; i < aItems.Count; i++)
            {
                // An element that is not a Hashtable becomes null and is still added to the root
                // list. If any level follows, the indexer then throws, which ends the build.
                Hashtable pItem = aItems[i] as Hashtable;
                pRItemsTree.m_aItems.Add(pItem);
                TItemsTree pSRItemsTree = pRItemsTree;
                for (int j = 0; j < aItemsHash.Length; j++)
                {
                    string sIn = aItemsHash[j];
                    // Empty segments, as from "a//b" or a leading slash, are skipped and add no
                    // level.
                    if (sIn == "")
                        continue;
                    object oItemValue = pItem[sIn];
                    // A missing or null value is grouped under the string key "NULL", because a
                    // Hashtable cannot take a null key.
                    if (oItemValue == null)
                        oItemValue = "NULL";
                    if (pSRItemsTree.m_pItemsHash == null)
                        pSRItemsTree.m_pItemsHash = new Hashtable();
                    if (pSRItemsTree.m_aKeys == null)
                        pSRItemsTree.m_aKeys = new ArrayList();
                    // m_aKeys records each child key once, in first-seen order, which gives
                    // callers a stable order that Hashtable enumeration lacks.
                    if (pSRItemsTree.m_pItemsHash[oItemValue] == null)
                    {
                        pSRItemsTree.m_pItemsHash[oItemValue] = new TItemsTree();
                        pSRItemsTree.m_aKeys.Add(oItemValue);
                    }
                    // The parent records which field its children are keyed by, and each child
                    // stores the same field name in m_sHash. The root's m_sHash stays null.
                    pSRItemsTree.m_sInsideHash = sIn;
                    pSRItemsTree = pSRItemsTree.m_pItemsHash[oItemValue] as TItemsTree;
                    pSRItemsTree.m_sHash = sIn;
                    if (pSRItemsTree.m_aItems == null)
                        pSRItemsTree.m_aItems = new ArrayList();
                    pSRItemsTree.m_aItems.Add(pItem);
                }
            }
        }
        catch (Exception pException)
        {
            // After the report, the partly built tree is still returned. It is null only if the
            // root itself could not be created.
            string Report = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(Report);
            CDebug.Write(Report);
            CDebug.SendMail("Debug report", Report);
            CDebug.Show(Report, CDebug.Error);
        }
        TItemsTree pRRItemsTree = pRItemsTree;
        return pRRItemsTree;
    }

    /// <summary>
    /// Same as the three-argument overload with bItemsHashNeverNull false, so the root's hashtable
    /// stays null when sHash adds no level.
    /// </summary>
    public static TItemsTree ItemsTree(ArrayList aItems, string sHash)
    {
        TItemsTree pRItemsTree = ItemsTree(aItems, sHash, false);
        return pRItemsTree;
    }

    /// <summary>
    /// Works from a gross unit price (tax included). It applies the discount percent, then the
    /// extra discount percent on what remains, then computes the total and optionally rounds it to
    /// one decimal place. Net and tax totals are derived last, from the rounded gross total. A net
    /// value is value / (100 + tax) * 100. Returns null after a report if any step throws.
    /// </summary>
    public static TValues CalculateValues(decimal iAmount, decimal iOriginalValue, decimal iDiscount, decimal iOutputTaxPercent, decimal iExtraDiscount, Round iRoundPrice, TRoundSettings pRoundSettings)
    {
        int PRICE_ZERO = 0;
        int PRICE_MATH = 100;
        try
        {
            // Without settings, the decimal places come from CreateRoundSettings(null).
            if (pRoundSettings == null)
                pRoundSettings = CreateRoundSettings(null);
            TValues pRValues = new TValues();
            decimal iTotalNett, iTotal, iRoundDiscountTotal,
                    iDiscountValue, iValue, iValueNett, iFinalValue, iFinalValueNett, iExtraDiscountValue,
                    iOutputTaxTotal, iDiscountTotal, iExtraDiscountTotal,
                    iOriginalValueNett, iOriginalTotal, iOriginalTotalNett;

            // Example used below: amount 3, original value 12.20, discount 10, extra discount 0,
            // tax 22, two decimals throughout. The net unit price is 12.20 / 122 * 100 = 10.00 and
            // the original total is 36.60. Math.Round with a decimal count rounds midpoints to
            // even, so 2.345 becomes 2.34.
            iOriginalValueNett = System.Math.Round(iOriginalValue / ((decimal)PRICE_MATH + iOutputTaxPercent) * (decimal)PRICE_MATH, pRoundSettings.m_iOriginalValueNett);
            iOriginalTotal = System.Math.Round(iOriginalValue * iAmount, pRoundSettings.m_iOriginalTotal);
            iOriginalTotalNett = System.Math.Round(iOriginalTotal / ((decimal)PRICE_MATH + iOutputTaxPercent) * (decimal)PRICE_MATH, pRoundSettings.m_iOriginalTotalNett);
            // Discounts are percentages: 12.20 / 100 * 10 = 1.22, which leaves iValue at 10.98.
            // The extra discount is taken from this discounted value, not from the original, so 10
            // and 5 percent together remove about 14.5 percent.
            iDiscountValue = System.Math.Round(iOriginalValue / (decimal)PRICE_MATH * iDiscount, pRoundSettings.m_iDiscountValue);
            iValue = iOriginalValue - iDiscountValue;
            iValueNett = System.Math.Round(iValue / ((decimal)PRICE_MATH + iOutputTaxPercent) * (decimal)PRICE_MATH, pRoundSettings.m_iValueNett);            
            iExtraDiscountValue = System.Math.Round(iValue / (decimal)PRICE_MATH * iExtraDiscount, pRoundSettings.m_iExtraDiscountValue);
            iFinalValue = iValue - iExtraDiscountValue;

            // The final unit price times the amount, rounded once: 10.98 * 3 = 32.94.
            iTotal = System.Math.Round(iFinalValue * iAmount, pRoundSettings.m_iTotal);
            iRoundDiscountTotal = (decimal)PRICE_ZERO;
            // Each branch sets iRoundDiscountTotal to the total minus CMath.Round of it to one
            // decimal place. Subtracting that difference below leaves iTotal equal to the rounded
            // value, and a negative difference means the total was raised.
            if (iRoundPrice == Round.Round10CentUp)
            {
                decimal iTemp = CMath.Round(iTotal, 1, CMath.RoundType.Up);
                iRoundDiscountTotal = iTotal - iTemp;
            }
            else if (iRoundPrice == Round.Round10CentDown)
            {
                decimal iTemp = CMath.Round(iTotal, 1, CMath.RoundType.Down);
                iRoundDiscountTotal = iTotal - iTemp;
            }
            else if (iRoundPrice == Round.Round10CentMath)
            {
                decimal iTemp = CMath.Round(iTotal, 1, CMath.RoundType.Math);
                iRoundDiscountTotal = iTotal - iTemp;
            }

            iTotal -= iRoundDiscountTotal;

            //one piece can have no penny
            if (iAmount != (decimal)PRICE_ZERO)
            {
                decimal iRoundDiscountValue = System.Math.Round(iRoundDiscountTotal / iAmount, pRoundSettings.m_iFinalValue);
                iFinalValue -= iRoundDiscountValue;
            }

            iFinalValueNett = System.Math.Round(iFinalValue / ((decimal)PRICE_MATH + iOutputTaxPercent) * (decimal)PRICE_MATH, pRoundSettings.m_iFinalValueNett);

            // iDiscountTotal is measured against the rounded total, so it covers the discount, the
            // extra discount and the rounding difference together. With no rounding, the example
            // gives 36.60 - 32.94 = 3.66.
            iDiscountTotal = iOriginalTotal - iTotal;
            iExtraDiscountTotal = System.Math.Round(iExtraDiscountValue * iAmount, pRoundSettings.m_iExtraDiscountTotal);

            // The tax is a difference rather than a separately rounded figure, so net plus tax
            // always equals iTotal. Example: 32.94 / 122 * 100 = 27.00, so the tax is 5.94.
            iTotalNett = System.Math.Round(iTotal / ((decimal)PRICE_MATH + iOutputTaxPercent) * (decimal)PRICE_MATH, pRoundSettings.m_iTotalNett);
            iOutputTaxTotal = iTotal - iTotalNett;

            pRValues.m_sDiscountType = null;

            pRValues.m_iOutputTaxPercent = iOutputTaxPercent;
            pRValues.m_iAmount = iAmount;
            pRValues.m_iDiscount = iDiscount;
            pRValues.m_iExtraDiscount = iExtraDiscount;
            pRValues.m_iOriginalValueNett = iOriginalValueNett;
            pRValues.m_iOriginalValue = iOriginalValue;
            pRValues.m_iOriginalTotalNett = iOriginalTotalNett;
            pRValues.m_iOriginalTotal = iOriginalTotal;

            pRValues.m_iValueNett = iValueNett;
            pRValues.m_iValue = iValue;

            pRValues.m_iFinalValue = iFinalValue;
            pRValues.m_iFinalValueNett = iFinalValueNett;
            pRValues.m_iTotalNett = iTotalNett;
            pRValues.m_iTotal = iTotal;

            pRValues.m_iOutputTaxTotal = iOutputTaxTotal;
            pRValues.m_iDiscountTotal = iDiscountTotal;
            pRValues.m_iExtraDiscountTotal = iExtraDiscountTotal;
            pRValues.m_iRoundDiscountTotal = iRoundDiscountTotal;

            return pRValues;
        }
        catch (Exception pException)
        {
            {
                string Report = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(Report);
                CDebug.Write(Report);
                CDebug.SendMail("Debug report", Report);
                CDebug.Show(Report, CDebug.Error);
            }
        }
        return null;
    }


    /// <summary>
    /// Counterpart of CalculateValues for a net unit price. Gross figures are derived as net / 100
    /// * (100 + tax), discounts are taken from the net values, and the total is the amount times
    /// the gross form of the final net price. The net and tax totals are still derived back from
    /// the rounded gross total.
    /// </summary>
    public static TValues CalculateValuesNett(decimal iAmount, decimal iOriginalValueNett, decimal iDiscount, decimal iOutputTaxPercent, decimal iExtraDiscount, Round iRoundPrice, TRoundSettings pRoundSettings)
    {
        int PRICE_ZERO = 0;
        int PRICE_MATH = 100;
        try
        {
            if (pRoundSettings == null)
                pRoundSettings = CreateRoundSettings(null);
            TValues pRValues = new TValues();
            decimal iTotalNett, iTotal, iRoundDiscountTotal,
                    iDiscountValue, iValue, iValueNett, iFinalValue, iFinalValueNett, iExtraDiscountValue,
                    iOutputTaxTotal, iDiscountTotal, iExtraDiscountTotal,
                    iOriginalValue, iOriginalTotal, iOriginalTotalNett;

            // Example: amount 3, net 10.00, discount 10, extra 0, tax 22. This gives original
            // gross 12.20, original net total 30.00, original gross total 36.60, discount 1.00,
            // net value 9.00 and gross value 10.98.
            iOriginalValue = System.Math.Round(iOriginalValueNett / (decimal)PRICE_MATH * ((decimal)PRICE_MATH + iOutputTaxPercent), pRoundSettings.m_iOriginalValue);
            iOriginalTotalNett = System.Math.Round(iOriginalValueNett * iAmount, pRoundSettings.m_iOriginalTotalNett);
            iOriginalTotal = System.Math.Round(iOriginalTotalNett / (decimal)PRICE_MATH * ((decimal)PRICE_MATH + iOutputTaxPercent), pRoundSettings.m_iOriginalTotal);
            iDiscountValue = System.Math.Round(iOriginalValueNett / (decimal)PRICE_MATH * iDiscount, pRoundSettings.m_iDiscountValue);
            iValueNett = System.Math.Round(iOriginalValueNett - iDiscountValue, pRoundSettings.m_iValueNett);
            iValue = System.Math.Round(iValueNett / (decimal)PRICE_MATH * ((decimal)PRICE_MATH + iOutputTaxPercent), pRoundSettings.m_iValue);
            
            iExtraDiscountValue = System.Math.Round(iValueNett / (decimal)PRICE_MATH * iExtraDiscount, pRoundSettings.m_iExtraDiscountValue);
            
            iFinalValueNett = System.Math.Round(iValueNett - iExtraDiscountValue, pRoundSettings.m_iFinalValueNett);

            // The gross unit price is not rounded before multiplying, so the total is rounded only
            // once: 3 * (9.00 / 100 * 122) = 32.94.
            iTotal = System.Math.Round(iAmount * (iFinalValueNett / (decimal)PRICE_MATH * ((decimal)PRICE_MATH + iOutputTaxPercent)), pRoundSettings.m_iTotal);

            iRoundDiscountTotal = (decimal)PRICE_ZERO;
            if (iRoundPrice == Round.Round10CentUp)
            {
                decimal iTemp = CMath.Round(iTotal, 1, CMath.RoundType.Up);
                iRoundDiscountTotal = iTotal - iTemp;            
            }
            else if (iRoundPrice == Round.Round10CentDown)
            {
                decimal iTemp = CMath.Round(iTotal, 1, CMath.RoundType.Down);
                iRoundDiscountTotal = iTotal - iTemp;             
            }
            else if (iRoundPrice == Round.Round10CentMath)
            {
                decimal iTemp = CMath.Round(iTotal, 1, CMath.RoundType.Math);
                iRoundDiscountTotal = iTotal - iTemp;
            }

            iTotal -= iRoundDiscountTotal;

            //one piece can have no penny
            if (iAmount != (decimal)PRICE_ZERO)
            {
                // The per-unit share of the gross rounding difference is subtracted from the net
                // final value, which is then grossed up below. CalculateValues takes the share
                // from the gross final value instead.
                decimal iRoundDiscountValue = System.Math.Round(iRoundDiscountTotal / iAmount, pRoundSettings.m_iFinalValueNett);
                iFinalValueNett -= iRoundDiscountValue;
            }

            iFinalValue = System.Math.Round(iFinalValueNett / (decimal)PRICE_MATH * ((decimal)PRICE_MATH + iOutputTaxPercent), pRoundSettings.m_iFinalValue);

            // As in CalculateValues, iDiscountTotal is measured against the rounded total, giving
            // 36.60 - 32.94 = 3.66 in the example. iExtraDiscountTotal here is the net extra
            // discount per unit times the amount, so it is a net figure.
            iDiscountTotal = iOriginalTotal - iTotal;
            iExtraDiscountTotal = System.Math.Round(iExtraDiscountValue * iAmount, pRoundSettings.m_iExtraDiscountTotal);

            iTotalNett = System.Math.Round(iTotal / ((decimal)PRICE_MATH + iOutputTaxPercent) * (decimal)PRICE_MATH, pRoundSettings.m_iTotalNett);
            iOutputTaxTotal = iTotal - iTotalNett;

            pRValues.m_sDiscountType = null;

            pRValues.m_iOutputTaxPercent = iOutputTaxPercent;
            pRValues.m_iAmount = iAmount;
            pRValues.m_iDiscount = iDiscount;
            pRValues.m_iExtraDiscount = iExtraDiscount;

            pRValues.m_iOriginalValueNett = iOriginalValueNett;
            pRValues.m_iOriginalValue = iOriginalValue;
            pRValues.m_iOriginalTotalNett = iOriginalTotalNett;
            pRValues.m_iOriginalTotal = iOriginalTotal;
            
            pRValues.m_iValueNett = iValueNett;
            pRValues.m_iValue = iValue;

            pRValues.m_iFinalValue = iFinalValue;
            pRValues.m_iFinalValueNett = iFinalValueNett;
            pRValues.m_iTotalNett = iTotalNett;
            pRValues.m_iTotal = iTotal;

            pRValues.m_iOutputTaxTotal = iOutputTaxTotal;
            pRValues.m_iDiscountTotal = iDiscountTotal;
            pRValues.m_iExtraDiscountTotal = iExtraDiscountTotal;
            pRValues.m_iRoundDiscountTotal = iRoundDiscountTotal;

            return pRValues;
        }
        catch (Exception pException)
        {
            {
                string Report = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(Report);
                CDebug.Write(Report);
                CDebug.SendMail("Debug report", Report);
                CDebug.Show(Report, CDebug.Error);
            }
        }
        return null;
    }

    //CCommon::HaveModule
    //////////////////////////////////////////////////////////////////////////
    //
    // Name: HaveModule
    // Prototype: BOOL HaveModule(const _TCHAR* sModule, Hashtable^ pElements)
    //
    // Description:
    // Test Hashtable if have module
    //
    // Parameters:
    //		LPCTSTR sModule		Module to compare
    //		Hashtable^ pElements	Hashtable to test
    //
    // Returns:
    //		TRUE if have module
    //
    ///////////////////////////////////////////////////////////////////////////
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool HaveModule(string sModule, Hashtable pElements)
    {
        try
        {
            if (pElements == null)
                return false;
            // Only the values are examined. Each is passed to HasModule as an XmlElement, or as
            // null when it is another type. The first match ends the search, so enumeration order
            // does not change the answer.
            IDictionaryEnumerator pEnum = pElements.GetEnumerator();
            while (pEnum.MoveNext())
            {
                XmlElement pEntry = ((DictionaryEntry)pEnum.Current).Value as XmlElement;
                if (HasModule(sModule, pEntry) == true)
                    return true;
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
        // Reached when no entry matches, when the table is empty, or after an exception has been
        // reported.
        return false;
    }


    //CCommon::HaveModule
    //////////////////////////////////////////////////////////////////////////
    //
    // Name: HaveModule
    // Prototype: BOOL HaveModule(const _TCHAR* sModule, CXMLDocument* pRElements)
    //
    // Description:
    // Test XMLDocument if have module
    //
    // Parameters:
    //		LPCTSTR sModule				Module to compare
    //		XMLDocument* pRElements		XMLDocument to test
    //
    // Returns:
    //		TRUE if have module
    //
    ///////////////////////////////////////////////////////////////////////////
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool HaveModule(string sModule, System.Xml.XmlDocument pRElements)
    {
        try
        {
            if (pRElements == null)
                return false;

            // Only direct children of the document's Packet element are checked. A missing Packet
            // element makes the indexer return null and the loop throw, which is reported and
            // yields false. The walk also ends at the first sibling that is not an element, such
            // as a comment or whitespace node.
            for (XmlElement pChild = pRElements["Packet"].FirstChild as XmlElement;
                pChild != null;
                pChild = pChild.NextSibling as XmlElement)
            {
                XmlElement pElement = pChild;

                if (HasModule(sModule, pElement) == true)
                    return true;
            }
        }
        catch(Exception pException)
        {
            string Report = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(Report);
            CDebug.Write(Report);
            CDebug.SendMail("Debug report", Report);
            CDebug.Show(Report, CDebug.Error);
        }
        return false;
    }

    /// <summary>
    /// Same walk as the XmlDocument overload, applied to a CCommunicationDocument through its
    /// Packet indexer.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool HaveModule(string sModule, CCommunicationDocument pRElements)
    {
        try
        {
            if (pRElements == null)
                return false;

            for (XmlElement pChild = pRElements["Packet"].FirstChild as XmlElement;
                pChild != null;
                pChild = pChild.NextSibling as XmlElement)
            {
                XmlElement pElement = pChild;

                if (HasModule(sModule, pElement) == true)
                    return true;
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
        return false;
    }

    /// <summary>
    /// True if any Office child of the Packet element has an sModulesPacket attribute whose string
    /// form from CXml.XmlToObj equals sPacket exactly, case included. Children with other names are
    /// skipped.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool HavePacket(string sPacket, System.Xml.XmlDocument pRElements)
    {
        try
        {
            if (pRElements == null)
                return false;

            for (XmlElement pChild = pRElements["Packet"].FirstChild as XmlElement;
                pChild != null;
                pChild = pChild.NextSibling as XmlElement)
            {
                if (pChild.Name != "Office")
                    continue;

                XmlElement pElement = pChild;

                // An Office element without sModulesPacket makes the attribute lookup null and
                // .Value throw. That ends the search with a report and false, so later Office
                // elements are not checked.
                if (CXml.XmlToObj(typeof(string), pElement.Attributes["sModulesPacket"].Value) as String == sPacket)
                       return true;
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
        return false;
    }

    /// <summary>
    /// Same check as the XmlDocument overload, for a CCommunicationDocument.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool HavePacket(string sPacket, CCommunicationDocument pRElements)
    {
        try
        {
            if (pRElements == null)
                return false;

            for (XmlElement pChild = pRElements["Packet"].FirstChild as XmlElement;
                pChild != null;
                pChild = pChild.NextSibling as XmlElement)
            {
                if (pChild.Name != "Office")
                    continue;

                XmlElement pElement = pChild;

                if (CXml.XmlToObj(typeof(string), pElement.Attributes["sModulesPacket"].Value) as String == sPacket)
                    return true;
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
        return false;
    }
}
