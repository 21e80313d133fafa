/*
 * Fetches exchange rates from a source picked by Type and returns them as TExchangeRate records.
 * On failure it returns null and keeps the exception message in the static m_sLastError. Refresh
 * only dispatches to a per-source method. For the Bosnian central bank, the code downloads a page,
 * locates a CSV file path in it, downloads that file and parses one rate per line, optionally
 * filtered by pRates.
 */
using System;
using System.Collections.Generic;

partial class CExchangeRates
{
	public static string m_sLastError=null;
	public static string m_sTempFolder=null;
	public static string m_sXigniteMetalsUsername=null;



    #region Types
    public enum Type { CentralBankSlovenia=1, CentralBankBosnia=2, XigniteMetals=3, CentralBankEurope=4 };

    /// <summary>
    /// Bid, middle value, ask and date are boxed as ValueType; the Bosnian parser stores decimals
    /// and a DateTime in them.
    /// </summary>
    public struct TExchangeRate
    {
        public bool m_bError;
        public string m_sErrorMessage;

        public string m_sRate;

        public System.ValueType m_iBid;
        public System.ValueType m_iValue;
        public System.ValueType m_iAsk;

        public System.ValueType m_pDate;
    }
    #endregion


    #region Main method
    /// <summary>
    /// A Type value not matched below yields null.
    /// </summary>
    public static List<TExchangeRate> Refresh(Type pType, Dictionary<string, bool> pRates, DateTime pDate)
    {
		try
		{
			System.Xml.XmlDocument pXmlDocument=new System.Xml.XmlDocument();
			pXmlDocument.AppendChild(pXmlDocument.CreateElement("ExchangeRates"));
			
			List<TExchangeRate> pExchangeRates=null;
			if(pType==Type.CentralBankSlovenia)
			{
				pExchangeRates=RefreshCentralBankSlovenia(pRates, pDate);
			}
			else if(pType==Type.CentralBankBosnia)
			{
				pExchangeRates=RefreshCentralBankBosnia(pRates, pDate);
			}
			else if(pType==Type.XigniteMetals)
			{
				pExchangeRates=RefreshXigniteMetals(pRates, pDate);
			}
			else if(pType == Type.CentralBankEurope)
			{
				pExchangeRates = RefreshCentralBankEurope(pRates, pDate);
			}
			else
			{
				pExchangeRates=null;
			}

			if(pExchangeRates==null)
			{
				return null;
			}
			else
			{
				return pExchangeRates;
			}
		}
		catch(Exception e)
		{
			m_sLastError=e.Message;
			CDebug.Debug(e.Message);
			return null;
		}
    }
    #endregion

    #region Central bank Bosnia methods
    public static List<TExchangeRate> RefreshCentralBankBosnia(Dictionary<string, bool> pRates, DateTime pDate)
    {
		try
		{
			List<TExchangeRate> pRates_=new List<TExchangeRate>();
			
			System.Net.WebClient pWebClient=new System.Net.WebClient();
			
			string sContent;

			sContent=pWebClient.DownloadString(m_sCentralBankBosniaAddress + "/index.php?id=4");
			// The path is taken as exactly 28 characters starting at the marker, the length of the
			// template string, and ".csv" is appended to form the download address.
			int iIndex = sContent.IndexOf("/files/kursna/");
			if (iIndex < 0)
			{
				// If the marker is missing, a translated message replaces m_sLastError and null is
				// returned.
				m_sLastError = CTranslator.Translate("AOExchangeRates" + "_" + "4EB41533", "Napaka pri pridobivanju podatkov.");
				return null;
			}
			string sFileName = sContent.Substring(iIndex, ("/files/kursna/0000/kursna000").Length);
			sContent = pWebClient.DownloadString(string.Format("{0}{1}.csv", m_sCentralBankBosniaAddress, sFileName));
			
			// Turning \r into \n makes CRLF files split into extra empty lines, which the loop
			// skips.
			sContent=sContent.Replace("\r", "\n");
			// Every entry gets this local download time; pDate is not used by this method.
			DateTime pDateTime=DateTime.Now;
			string [] sLines=sContent.Split(new char[]{'\n'});
			for(int iIndex0=0; iIndex0<sLines.Length; iIndex0++)
			{
				string sLine=sLines[iIndex0];
				if(sLine.Length==0) continue;
			
				try
				{
					// Only lines with exactly seven comma-separated fields count. Field 2 is the
					// currency, and fields 4 to 6 are bid, middle and ask in en-US format with a
					// dot decimal. A header or unparsable line throws and is swallowed by the
					// catch below.
					string [] sFields=sLine.Split(new char[]{','});
					if(sFields.Length!=7) continue;
					
					string sCode="BAM";
					string sCurrency=sFields[2];
					decimal iBid=decimal.Parse(sFields[4], new System.Globalization.CultureInfo("en-US"));
					decimal iValue=decimal.Parse(sFields[5], new System.Globalization.CultureInfo("en-US"));
					decimal iAsk=decimal.Parse(sFields[6], new System.Globalization.CultureInfo("en-US"));
					
					string sRate=sCode+":"+sCurrency;
					if(pRates!=null)
					{
						// With a filter, a rate is kept only when its key, such as "BAM:EUR", is
						// present and true; a null filter keeps all rates.
						if(pRates.ContainsKey(sRate)==false || pRates[sRate]==false) continue;
					}
					
					TExchangeRate pExchangeRate=new TExchangeRate();
					pExchangeRate.m_bError=false;
					pExchangeRate.m_sErrorMessage=null;
					pExchangeRate.m_sRate=sRate;
					pExchangeRate.m_iBid=iBid;
					pExchangeRate.m_iValue=iValue;
					pExchangeRate.m_iAsk=iAsk;
					pExchangeRate.m_pDate=pDateTime;

					pRates_.Add(pExchangeRate);
				}
				catch(Exception)
				{
				}
			}
			
			return pRates_;
		}
		catch(Exception e)
		{
			m_sLastError=e.Message;
			CDebug.Debug(e.Message);
			return null;
		}
    }

	#endregion
}
