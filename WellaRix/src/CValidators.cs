using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Checks of numbers, bank codes (IBAN, BIC) and VAT ids used by the e-document code (DocBox,
/// ESlog) and the device drivers.
/// </summary>
internal class CValidators
{
	#region IsInteger

	/// <summary>
	/// True when sValue is a non-empty run of the digits 0-9 (of any length, so long codes such
	/// as barcodes pass). With bSigned a leading '+' or '-' is allowed before the digits.
	/// </summary>
	public static bool IsInteger(string sValue, bool bSigned)
	{
		if (sValue == null || sValue.Equals(""))
			return false;

		int iStart = 0;

		if (bSigned && (sValue[0] == '-' || sValue[0] == '+'))
			iStart = 1;

		if (iStart >= sValue.Length)
			return false;

		for (int i = iStart; i < sValue.Length; i++)
		{
			if (sValue[i] < '0' || sValue[i] > '9')
				return false;
		}

		return true;
	}

	#endregion

	#region IBAN

	// IBAN lengths by country (ISO 13616 registry).
	private static readonly Dictionary<string, int> m_pIbanLengths = new Dictionary<string, int>()
	{
		{ "AD", 24 }, { "AE", 23 }, { "AL", 28 }, { "AT", 20 }, { "AZ", 28 }, { "BA", 20 }, { "BE", 16 },
		{ "BG", 22 }, { "BH", 22 }, { "BR", 29 }, { "BY", 28 }, { "CH", 21 }, { "CR", 22 }, { "CY", 28 },
		{ "CZ", 24 }, { "DE", 22 }, { "DK", 18 }, { "DO", 28 }, { "EE", 20 }, { "EG", 29 }, { "ES", 24 },
		{ "FI", 18 }, { "FO", 18 }, { "FR", 27 }, { "GB", 22 }, { "GE", 22 }, { "GI", 23 }, { "GL", 18 },
		{ "GR", 27 }, { "GT", 28 }, { "HR", 21 }, { "HU", 28 }, { "IE", 22 }, { "IL", 23 }, { "IQ", 23 },
		{ "IS", 26 }, { "IT", 27 }, { "JO", 30 }, { "KW", 30 }, { "KZ", 20 }, { "LB", 28 }, { "LC", 32 },
		{ "LI", 21 }, { "LT", 20 }, { "LU", 20 }, { "LV", 21 }, { "MC", 27 }, { "MD", 24 }, { "ME", 22 },
		{ "MK", 19 }, { "MR", 27 }, { "MT", 31 }, { "MU", 30 }, { "NL", 18 }, { "NO", 15 }, { "PK", 24 },
		{ "PL", 28 }, { "PS", 29 }, { "PT", 25 }, { "QA", 29 }, { "RO", 24 }, { "RS", 22 }, { "SA", 24 },
		{ "SC", 31 }, { "SE", 24 }, { "SI", 19 }, { "SK", 24 }, { "SM", 27 }, { "ST", 25 }, { "SV", 28 },
		{ "TL", 23 }, { "TN", 24 }, { "TR", 26 }, { "UA", 29 }, { "VA", 22 }, { "VG", 24 }, { "XK", 20 }
	};

	/// <summary>
	/// True when sIban is a valid IBAN: two letters, two check digits and up to 30 letters or
	/// digits, of the length of its country when the country is known, with the ISO 7064
	/// mod 97 check equal to 1. Letters may be lower case. Spaces are invalid unless bSpaces is
	/// set, when they are ignored.
	/// </summary>
	public static bool ValidIban(string sIban, bool bSpaces)
	{
		try
		{
			if (sIban == null)
				return false;

			if (bSpaces)
				sIban = sIban.Replace(" ", "");

			sIban = sIban.ToUpperInvariant();

			if (!Regex.IsMatch(sIban, "^[A-Z]{2}[0-9]{2}[A-Z0-9]{1,30}$"))
				return false;

			int iLength;

			if (m_pIbanLengths.TryGetValue(sIban.Substring(0, 2), out iLength) && sIban.Length != iLength)
				return false;

			// The first four characters go to the end; letters count as 10..35.
			string sRearranged = sIban.Substring(4) + sIban.Substring(0, 4);
			int iRemainder = 0;

			foreach (char c in sRearranged)
			{
				int iValue = (c >= 'A' && c <= 'Z') ? c - 'A' + 10 : c - '0';

				if (iValue >= 10)
					iRemainder = (iRemainder * 100 + iValue) % 97;
				else
					iRemainder = (iRemainder * 10 + iValue) % 97;
			}

			return iRemainder == 1;
		}
		catch (Exception e)
		{
			string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
		}
		return false;
	}

	#endregion

	#region BIC

	/// <summary>
	/// True when sBic is a BIC (ISO 9362): 4 letters of the bank, 2 letters of the country,
	/// 2 letters or digits of the location and optionally 3 letters or digits of the branch
	/// (8 or 11 characters, upper case).
	/// </summary>
	public static bool ValidBic(string sBic)
	{
		if (sBic == null)
			return false;

		return Regex.IsMatch(sBic, "^[A-Z]{4}[A-Z]{2}[A-Z0-9]{2}([A-Z0-9]{3})?$");
	}

	#endregion

	#region VAT id

	// VAT id formats of the EU member states, without the country prefix.
	private static readonly Dictionary<string, string> m_pVatFormats = new Dictionary<string, string>()
	{
		{ "AT", "^U[0-9]{8}$" },
		{ "BE", "^[01][0-9]{9}$" },
		{ "BG", "^[0-9]{9,10}$" },
		{ "CY", "^[0-9]{8}[A-Z]$" },
		{ "CZ", "^[0-9]{8,10}$" },
		{ "DE", "^[0-9]{9}$" },
		{ "DK", "^[0-9]{8}$" },
		{ "EE", "^[0-9]{9}$" },
		{ "EL", "^[0-9]{9}$" },
		{ "GR", "^[0-9]{9}$" },
		{ "ES", "^[0-9A-Z][0-9]{7}[0-9A-Z]$" },
		{ "FI", "^[0-9]{8}$" },
		{ "FR", "^[0-9A-Z]{2}[0-9]{9}$" },
		{ "HR", "^[0-9]{11}$" },
		{ "HU", "^[0-9]{8}$" },
		{ "IE", "^[0-9][0-9A-Z+*][0-9]{5}[A-Z]{1,2}$" },
		{ "IT", "^[0-9]{11}$" },
		{ "LT", "^([0-9]{9}|[0-9]{12})$" },
		{ "LU", "^[0-9]{8}$" },
		{ "LV", "^[0-9]{11}$" },
		{ "MT", "^[0-9]{8}$" },
		{ "NL", "^[0-9]{9}B[0-9]{2}$" },
		{ "PL", "^[0-9]{10}$" },
		{ "PT", "^[0-9]{9}$" },
		{ "RO", "^[0-9]{2,10}$" },
		{ "SE", "^[0-9]{12}$" },
		{ "SI", "^[0-9]{8}$" },
		{ "SK", "^[0-9]{10}$" },
		{ "XI", "^([0-9]{9}|[0-9]{12}|GD[0-9]{3}|HA[0-9]{3})$" },
		{ "GB", "^([0-9]{9}|[0-9]{12}|GD[0-9]{3}|HA[0-9]{3})$" }
	};

	/// <summary>
	/// True when sId is a VAT id of the country sCountry (ISO code; "GR" and "EL" are the same).
	/// The id may carry the two-letter country prefix ("SI12345678"); it must carry it unless
	/// bOptionalPrefix is set. A Slovenian id (8 digits) must pass its mod 11 check digit, a
	/// Croatian OIB (11 digits) its ISO 7064 mod 11,10 check digit; ids of other EU countries
	/// must match their format, ids of other countries must be 2 to 20 letters or digits.
	/// With no country the prefix of the id gives the country.
	/// </summary>
	public static bool ValidateVatId(string sId, string sCountry, bool bOptionalPrefix)
	{
		try
		{
			if (sId == null)
				return false;

			sId = sId.Replace(" ", "").Replace("-", "").Replace(".", "").ToUpperInvariant();

			if (sId.Equals(""))
				return false;

			string sPrefix = null;

			if (sId.Length > 2 && char.IsLetter(sId[0]) && char.IsLetter(sId[1]))
			{
				string sCandidate = sId.Substring(0, 2);

				if (sCountry == null || sCountry.Equals("") || SameCountry(sCandidate, sCountry) || m_pVatFormats.ContainsKey(sCandidate))
				{
					sPrefix = sCandidate;
					sId = sId.Substring(2);
				}
			}

			if (sCountry == null || sCountry.Equals(""))
			{
				if (sPrefix == null)
					return false;
				sCountry = sPrefix;
			}

			sCountry = sCountry.Trim().ToUpperInvariant();

			if (sPrefix == null)
			{
				if (!bOptionalPrefix)
					return false;
			}
			else if (!SameCountry(sPrefix, sCountry))
			{
				return false;
			}

			if (sCountry == "SI")
				return ValidSlovenianTaxNumber(sId);

			if (sCountry == "HR")
				return ValidCroatianOib(sId);

			string sFormat;

			if (m_pVatFormats.TryGetValue(sCountry, out sFormat))
				return Regex.IsMatch(sId, sFormat);

			return Regex.IsMatch(sId, "^[0-9A-Z]{2,20}$");
		}
		catch (Exception e)
		{
			string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
		}
		return false;
	}

	private static bool SameCountry(string sPrefix, string sCountry)
	{
		sPrefix = sPrefix.ToUpperInvariant();
		sCountry = sCountry.Trim().ToUpperInvariant();

		if (sPrefix == "EL")
			sPrefix = "GR";
		if (sCountry == "EL")
			sCountry = "GR";

		return sPrefix == sCountry;
	}

	/// <summary>
	/// Slovenian tax number: 8 digits, the first not 0; weights 8..2 over the first seven digits,
	/// check digit = 11 - (sum mod 11), where 10 gives 0 and 11 is invalid.
	/// </summary>
	private static bool ValidSlovenianTaxNumber(string sId)
	{
		if (!Regex.IsMatch(sId, "^[1-9][0-9]{7}$"))
			return false;

		int iSum = 0;

		for (int i = 0; i < 7; i++)
			iSum += (sId[i] - '0') * (8 - i);

		int iCheck = 11 - (iSum % 11);

		if (iCheck == 11)
			return false;
		if (iCheck == 10)
			iCheck = 0;

		return iCheck == sId[7] - '0';
	}

	/// <summary>
	/// Croatian OIB: 11 digits, ISO 7064 MOD 11,10 check digit.
	/// </summary>
	private static bool ValidCroatianOib(string sId)
	{
		if (!Regex.IsMatch(sId, "^[0-9]{11}$"))
			return false;

		int iProduct = 10;

		for (int i = 0; i < 10; i++)
		{
			int iSum = (sId[i] - '0' + iProduct) % 10;

			if (iSum == 0)
				iSum = 10;

			iProduct = (iSum * 2) % 11;
		}

		int iCheck = 11 - iProduct;

		if (iCheck == 10)
			iCheck = 0;

		return iCheck == sId[10] - '0';
	}

	#endregion
}
