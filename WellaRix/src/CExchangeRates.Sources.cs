using System;
using System.Collections.Generic;

partial class CExchangeRates
{
	/// <summary>
	/// Addresses of the rate sources. The defaults are the published addresses; the refresh
	/// (CPageExchangeRates.StaticRefresh) replaces them with the non-empty attributes
	/// sCentralBankSloveniaAddress, sCentralBankBosniaAddress, sCentralBankEuropeAddress and
	/// sXigniteMetalsAddress of Options/ExchangeRates, so a test machine can point them at a
	/// loopback stand-in.
	/// </summary>
	public static string m_sCentralBankSloveniaAddress="http://www.bsi.si/_data/tecajnice/dtecbs.xml";
	public static string m_sCentralBankBosniaAddress="http://www.cbbh.ba";
	public static string m_sCentralBankEuropeAddress="http://www.ecb.europa.eu/stats/eurofxref/eurofxref-daily.xml";
	public static string m_sXigniteMetalsAddress="http://www.xignite.com/xMetals.asmx/GetRealTimeMetalQuote";

	/// <summary>
	/// Metals read from Xignite, one request per metal, each quoted in euros.
	/// </summary>
	public static string[] m_aXigniteMetals=new string[] { "XAU", "XAG", "XPT", "XPD" };

	#region Central bank Slovenia methods
	/// <summary>
	/// Reads the daily list of Banka Slovenije (DtecBS: tecajnica@datum, tecaj@oznaka with the
	/// value of one euro in that currency). The list gives one reference value, so bid and ask
	/// stay null. Every rate is stamped with the date of the list.
	/// </summary>
	public static List<TExchangeRate> RefreshCentralBankSlovenia(Dictionary<string, bool> pRates, DateTime pDate)
	{
		try
		{
			List<TExchangeRate> pRates_=new List<TExchangeRate>();

			System.Net.WebClient pWebClient=new System.Net.WebClient();
			pWebClient.Encoding=System.Text.Encoding.UTF8;

			string sContent=pWebClient.DownloadString(m_sCentralBankSloveniaAddress);

			System.Xml.XmlDocument pDocument=new System.Xml.XmlDocument();
			pDocument.LoadXml(sContent);

			System.Globalization.CultureInfo pCulture=System.Globalization.CultureInfo.InvariantCulture;

			// Elements are matched by local name, so the bsi.si namespace is not needed.
			System.Xml.XmlNodeList pLists=pDocument.GetElementsByTagName("tecajnica", "*");
			if(pLists.Count==0)
			{
				m_sLastError=CTranslator.Translate("AOExchangeRates" + "_" + "4EB41533", "Napaka pri pridobivanju podatkov.");
				return null;
			}

			for(int iList=0; iList<pLists.Count; iList++)
			{
				System.Xml.XmlElement pList=pLists[iList] as System.Xml.XmlElement;
				// A list without a readable date cannot be stored.
				DateTime pDateTime=DateTime.ParseExact(pList.GetAttribute("datum"), "yyyy-MM-dd", pCulture);

				for(System.Xml.XmlNode pNode=pList.FirstChild; pNode!=null; pNode=pNode.NextSibling)
				{
					System.Xml.XmlElement pRate=pNode as System.Xml.XmlElement;
					if(pRate==null || pRate.LocalName!="tecaj") continue;

					try
					{
						string sCode="EUR";
						string sCurrency=pRate.GetAttribute("oznaka");
						decimal iValue=decimal.Parse(pRate.InnerText.Trim(), System.Globalization.NumberStyles.Number, pCulture);

						string sRate=sCode+":"+sCurrency;
						if(pRates!=null)
						{
							if(pRates.ContainsKey(sRate)==false || pRates[sRate]==false) continue;
						}

						TExchangeRate pExchangeRate=new TExchangeRate();
						pExchangeRate.m_bError=false;
						pExchangeRate.m_sErrorMessage=null;
						pExchangeRate.m_sRate=sRate;
						pExchangeRate.m_iBid=null;
						pExchangeRate.m_iValue=iValue;
						pExchangeRate.m_iAsk=null;
						pExchangeRate.m_pDate=pDateTime;

						pRates_.Add(pExchangeRate);
					}
					catch(Exception)
					{
					}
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

	#region Central bank Europe methods
	/// <summary>
	/// Reads the ECB euro foreign exchange reference rates (eurofxref-daily.xml:
	/// Cube@time holding Cube@currency/@rate, the value of one euro). Only a reference value is
	/// published, so bid and ask stay null. Every rate is stamped with the date of the list.
	/// </summary>
	public static List<TExchangeRate> RefreshCentralBankEurope(Dictionary<string, bool> pRates, DateTime pDate)
	{
		try
		{
			List<TExchangeRate> pRates_=new List<TExchangeRate>();

			System.Net.WebClient pWebClient=new System.Net.WebClient();
			pWebClient.Encoding=System.Text.Encoding.UTF8;

			string sContent=pWebClient.DownloadString(m_sCentralBankEuropeAddress);

			System.Xml.XmlDocument pDocument=new System.Xml.XmlDocument();
			pDocument.LoadXml(sContent);

			System.Globalization.CultureInfo pCulture=System.Globalization.CultureInfo.InvariantCulture;

			bool bFound=false;
			System.Xml.XmlNodeList pCubes=pDocument.GetElementsByTagName("Cube", "*");
			for(int iCube=0; iCube<pCubes.Count; iCube++)
			{
				System.Xml.XmlElement pList=pCubes[iCube] as System.Xml.XmlElement;
				// Only the Cube that carries the date holds the rates.
				if(pList.HasAttribute("time")==false) continue;
				bFound=true;

				DateTime pDateTime=DateTime.ParseExact(pList.GetAttribute("time"), "yyyy-MM-dd", pCulture);

				for(System.Xml.XmlNode pNode=pList.FirstChild; pNode!=null; pNode=pNode.NextSibling)
				{
					System.Xml.XmlElement pRate=pNode as System.Xml.XmlElement;
					if(pRate==null || pRate.LocalName!="Cube" || pRate.HasAttribute("currency")==false) continue;

					try
					{
						string sCode="EUR";
						string sCurrency=pRate.GetAttribute("currency");
						decimal iValue=decimal.Parse(pRate.GetAttribute("rate"), System.Globalization.NumberStyles.Number, pCulture);

						string sRate=sCode+":"+sCurrency;
						if(pRates!=null)
						{
							if(pRates.ContainsKey(sRate)==false || pRates[sRate]==false) continue;
						}

						TExchangeRate pExchangeRate=new TExchangeRate();
						pExchangeRate.m_bError=false;
						pExchangeRate.m_sErrorMessage=null;
						pExchangeRate.m_sRate=sRate;
						pExchangeRate.m_iBid=null;
						pExchangeRate.m_iValue=iValue;
						pExchangeRate.m_iAsk=null;
						pExchangeRate.m_pDate=pDateTime;

						pRates_.Add(pExchangeRate);
					}
					catch(Exception)
					{
					}
				}
			}

			if(bFound==false)
			{
				m_sLastError=CTranslator.Translate("AOExchangeRates" + "_" + "4EB41533", "Napaka pri pridobivanju podatkov.");
				return null;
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

	#region Xignite metals methods
	/// <summary>
	/// Reads one real-time quote per metal in euros from the XigniteMetals service
	/// (GetRealTimeMetalQuote?Username=..&amp;Symbol=..&amp;Currency=EUR, answered with a
	/// MetalQuote: Outcome, Message, Symbol, Currency, Date (M/d/yyyy), Rate, Bid, Ask). The
	/// service needs the registered user name in m_sXigniteMetalsUsername. A quote whose Outcome is
	/// not Success fails the whole refresh with the service's message.
	/// </summary>
	public static List<TExchangeRate> RefreshXigniteMetals(Dictionary<string, bool> pRates, DateTime pDate)
	{
		try
		{
			List<TExchangeRate> pRates_=new List<TExchangeRate>();

			if(m_sXigniteMetalsUsername==null || m_sXigniteMetalsUsername.Length==0)
			{
				m_sLastError=CTranslator.Translate("AOExchangeRates" + "_" + "XIGNITEUSER", "Uporabniško ime za XigniteMetals ni podano.");
				return null;
			}

			System.Net.WebClient pWebClient=new System.Net.WebClient();
			pWebClient.Encoding=System.Text.Encoding.UTF8;

			System.Globalization.CultureInfo pCulture=new System.Globalization.CultureInfo("en-US");

			for(int iMetal=0; iMetal<m_aXigniteMetals.Length; iMetal++)
			{
				string sCode=m_aXigniteMetals[iMetal];
				string sCurrency="EUR";
				string sRate=sCode+":"+sCurrency;
				// Metals that are not wanted are not requested at all.
				if(pRates!=null)
				{
					if(pRates.ContainsKey(sRate)==false || pRates[sRate]==false) continue;
				}

				string sAddress=string.Format("{0}{1}Username={2}&Symbol={3}&Currency={4}", m_sXigniteMetalsAddress, m_sXigniteMetalsAddress.IndexOf('?')<0 ? "?" : "&", Uri.EscapeDataString(m_sXigniteMetalsUsername), sCode, sCurrency);
				string sContent=pWebClient.DownloadString(sAddress);

				System.Xml.XmlDocument pDocument=new System.Xml.XmlDocument();
				pDocument.LoadXml(sContent);
				System.Xml.XmlElement pQuote=pDocument.DocumentElement;

				string sOutcome=GetXigniteValue(pQuote, "Outcome");
				if(sOutcome!="Success")
				{
					string sMessage=GetXigniteValue(pQuote, "Message");
					m_sLastError=(sMessage!=null && sMessage.Length>0) ? sMessage : CTranslator.Translate("AOExchangeRates" + "_" + "4EB41533", "Napaka pri pridobivanju podatkov.");
					return null;
				}

				decimal iValue=decimal.Parse(GetXigniteValue(pQuote, "Rate"), System.Globalization.NumberStyles.Number, pCulture);
				string sBid=GetXigniteValue(pQuote, "Bid");
				string sAsk=GetXigniteValue(pQuote, "Ask");

				DateTime pDateTime=DateTime.Now;
				string sDate=GetXigniteValue(pQuote, "Date");
				if(sDate!=null && sDate.Length>0)
					pDateTime=DateTime.Parse(sDate, pCulture);

				TExchangeRate pExchangeRate=new TExchangeRate();
				pExchangeRate.m_bError=false;
				pExchangeRate.m_sErrorMessage=null;
				pExchangeRate.m_sRate=sRate;
				// A quote without bid or ask leaves them null.
				pExchangeRate.m_iBid=(sBid!=null && sBid.Length>0) ? (System.ValueType)decimal.Parse(sBid, System.Globalization.NumberStyles.Number, pCulture) : null;
				pExchangeRate.m_iValue=iValue;
				pExchangeRate.m_iAsk=(sAsk!=null && sAsk.Length>0) ? (System.ValueType)decimal.Parse(sAsk, System.Globalization.NumberStyles.Number, pCulture) : null;
				pExchangeRate.m_pDate=pDateTime;

				pRates_.Add(pExchangeRate);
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

	/// <summary>
	/// Text of the first child element of the quote with the given local name (any namespace), or
	/// null when it is missing.
	/// </summary>
	private static string GetXigniteValue(System.Xml.XmlElement pQuote, string sName)
	{
		for(System.Xml.XmlNode pNode=pQuote.FirstChild; pNode!=null; pNode=pNode.NextSibling)
		{
			if(pNode is System.Xml.XmlElement && pNode.LocalName==sName)
				return pNode.InnerText.Trim();
		}
		return null;
	}
	#endregion
}
