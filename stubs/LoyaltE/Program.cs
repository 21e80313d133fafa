// Stands in for the Loyalt.e loyalty-card server (www.loyaltymanager.nl web services) that
// WellaRix.exe (CLoyaltESystem) posts its <LGRequest> XML to: Webservices/Account/Account.dll (card
// information), Webservices/Transact/Transact.dll (add to / subtract from a card's balance) and
// Webservices/CancelTransaction/CancelTransaction.dll. The real server is not in the tree. This one
// answers on 127.0.0.1 only from the cards given to it (a file), in the <LGResponse> elements the
// client reads; transactions change the balance in the file.
//
// Usage: mono LoyaltE.exe --port=20300 --data=<file>
//
// Data file (read and written on every request):
//   <LoyaltE sProjectCode="123456" sPassword=".." sActivationCode=".." sTerminal=".." iReward="10">
//     <Card iCardNumber="1001" sCardCode="(barcode)" iCardType="1" iBalance="1250" bBlacklist="false"
//       iCustomer="7" sLastName=".." sFirstName=".." iGender="1" sBirth="dd-MM-yyyy" sStreet=".."
//       iStreetNumber=".." sPostCode=".." sCity=".." sCountry=".." sPhone=".." sMobile=".." sEmail=".."
//       sFirstVisit="dd-MM-yyyy_HH:mm:ss" sLastVisit=".." iTransactions="0"/>
//     <Transaction iTransaction="1" iCardNumber="1001" iValue="-500" bCancelled="false"/>  (written)
//   </LoyaltE>
// Balances and values are in hundredths (the client divides by 100). The reward of an added sale
// is iReward percent of its value (no iReward: error 121, no reward: 123).
// Point Options/LoyaltESystem sAddress of WellaRix.xml at it (e.g. http://127.0.0.1:20300).
// Every request is logged to stdout as "<service> <card> -> <result>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

internal static class CLoyaltE
{
	private static string m_sData;
	private static readonly object m_pLock = new object();

	public static int Main(string[] aArguments)
	{
		int iPort = 20300;
		foreach (string sArgument in aArguments)
		{
			if (sArgument.StartsWith("--port="))
				iPort = int.Parse(sArgument.Substring(7), CultureInfo.InvariantCulture);
			else if (sArgument.StartsWith("--data="))
				m_sData = sArgument.Substring(7);
			else
				m_sData = null;
		}
		if (m_sData == null)
		{
			Console.Error.WriteLine("usage: LoyaltE.exe --port=<port> --data=<file>");
			return 2;
		}

		TcpListener pListener = new TcpListener(IPAddress.Loopback, iPort);
		pListener.Start();
		Console.Out.WriteLine("LoyaltE stand-in listening on http://127.0.0.1:" + iPort.ToString(CultureInfo.InvariantCulture) + "/");
		Console.Out.Flush();

		while (true)
		{
			TcpClient pClient = pListener.AcceptTcpClient();
			Thread pThread = new Thread(Serve);
			pThread.IsBackground = true;
			pThread.Start(pClient);
		}
	}

	private static string ReadLine(Stream pStream)
	{
		StringBuilder pLine = new StringBuilder();
		while (true)
		{
			int iByte = pStream.ReadByte();
			if (iByte < 0)
				throw new IOException("Connection closed inside the request.");
			if (iByte == '\n')
				return pLine.ToString().TrimEnd('\r');
			pLine.Append((char)iByte);
		}
	}

	private static void Serve(object pState)
	{
		TcpClient pClient = pState as TcpClient;
		try
		{
			using (pClient)
			using (NetworkStream pStream = pClient.GetStream())
			{
				pClient.ReceiveTimeout = 60000;
				string[] aRequestLine = ReadLine(pStream).Split(' ');
				string sPath = aRequestLine.Length > 1 ? aRequestLine[1] : "";
				int iLength = 0;
				for (string sLine = ReadLine(pStream); sLine != ""; sLine = ReadLine(pStream))
				{
					int iColon = sLine.IndexOf(':');
					if (iColon > 0 && sLine.Substring(0, iColon).Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
						iLength = int.Parse(sLine.Substring(iColon + 1).Trim(), CultureInfo.InvariantCulture);
				}
				byte[] aBody = new byte[iLength];
				for (int iRead = 0; iRead < iLength; )
				{
					int iCount = pStream.Read(aBody, iRead, iLength - iRead);
					if (iCount <= 0)
						throw new IOException("Connection closed inside the request body.");
					iRead += iCount;
				}

				string sLog;
				string sReply;
				lock (m_pLock)
					sReply = Answer(sPath, Encoding.UTF8.GetString(aBody), out sLog);

				byte[] aReply = Encoding.UTF8.GetBytes(sReply);
				byte[] aHead = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " +
					aReply.Length.ToString(CultureInfo.InvariantCulture) + "\r\nConnection: close\r\n\r\n");
				pStream.Write(aHead, 0, aHead.Length);
				pStream.Write(aReply, 0, aReply.Length);
				pStream.Flush();
				Console.Out.WriteLine(sLog);
				Console.Out.Flush();
			}
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("LoyaltE: " + e.Message);
		}
	}

	// The check number of the request as the client forms it: the XOR of its characters, 3 digits.
	private static string CheckNumber(string sInput)
	{
		if (sInput.Length == 0)
			return "";
		byte iCheck = (byte)sInput[0];
		foreach (char c in sInput)
			iCheck ^= (byte)c;
		return iCheck.ToString(CultureInfo.InvariantCulture).PadLeft(3, '0');
	}

	// Text as the server stores it: blanks as '_', Slovenian letters in its single-byte code page
	// read as Latin-1 (the client's CharsServerToClient undoes it).
	private static string ServerChars(string sValue)
	{
		string[,] aChars = { { " ", "_" }, { "š", "\u00B9" }, { "đ", "\u00F0" }, { "č", "\u00E8" }, { "ć", "\u00E6" }, { "ž", "\u00BE" },
			{ "Š", "\u00A9" }, { "Đ", "\u00D0" }, { "Č", "\u00C8" }, { "Ć", "\u00C6" }, { "Ž", "\u00AE" } };
		for (int i = 0; i < aChars.GetLength(0); i++)
			sValue = sValue.Replace(aChars[i, 0], aChars[i, 1]);
		return sValue;
	}

	private static string Text(XmlElement pRequest, string sName)
	{
		return pRequest[sName] == null ? "" : pRequest[sName].InnerText.Trim();
	}

	private static string Error(int iError)
	{
		return "<LGResponse><Error>" + iError.ToString(CultureInfo.InvariantCulture) + "</Error></LGResponse>";
	}

	private static string Answer(string sPath, string sBody, out string sLog)
	{
		string sService = sPath.Contains("CancelTransaction") ? "CancelTransaction" : sPath.Contains("Transact") ? "Transact" : sPath.Contains("Account") ? "Account" : sPath;
		XmlDocument pData = new XmlDocument();
		pData.Load(m_sData);
		XmlElement pRoot = pData.DocumentElement;
		XmlElement pRequest;
		try
		{
			XmlDocument pDocument = new XmlDocument();
			pDocument.LoadXml(sBody);
			pRequest = pDocument.DocumentElement;
		}
		catch (Exception)
		{
			pRequest = null;
		}
		string sCard = pRequest == null ? "" : Text(pRequest, "CardNbr");
		sLog = sService + " " + sCard + " -> ";
		if (pRequest == null || pRequest.Name != "LGRequest")
		{
			sLog += "101";
			return Error(101);
		}

		string sType = Text(pRequest, "_RequestType");
		string sCheck = Text(pRequest, "_RequestSource") + sType + Text(pRequest, "_Projectcode") + Text(pRequest, "_Password") + Text(pRequest, "_Date").Replace("-", "") + Text(pRequest, "_Time").Replace(":", "");
		int iError = 0;
		if (CheckNumber(sCheck) != Text(pRequest, "_CheckSum"))
			iError = 103;
		else if (Text(pRequest, "_Projectcode") != pRoot.GetAttribute("sProjectCode"))
			iError = 105;
		else if (Text(pRequest, "_Password") != pRoot.GetAttribute("sPassword"))
			iError = 107;
		else if ((sService == "Account" || sService == "CancelTransaction") && sType != "1")
			iError = 104;
		else if (sService == "Transact" && sType != "4" && sType != "5")
			iError = 104;
		else if (sService != "Account" && sService != "Transact" && sService != "CancelTransaction")
			iError = 150;
		if (iError != 0)
		{
			sLog += iError;
			return Error(iError);
		}

		// The card by its number, else (Account) by its code.
		XmlElement pCard = null;
		string sCardCode = Text(pRequest, "CardCode");
		foreach (XmlElement p in pRoot.SelectNodes("Card"))
			if ((sCard != "" && p.GetAttribute("iCardNumber") == sCard) || (sCard == "" && sCardCode != "" && p.GetAttribute("sCardCode") == sCardCode))
				pCard = p;

		string sReply;
		if (sService == "Account")
			sReply = Account(pCard, sCard, out iError);
		else if (sService == "Transact")
			sReply = Transact(pRoot, pCard, pRequest, sType, out iError);
		else
			sReply = Cancel(pRoot, pCard, pRequest, out iError);
		if (iError != 0)
		{
			sLog += iError;
			return Error(iError);
		}
		pData.Save(m_sData);
		sLog += "balance " + pCard.GetAttribute("iBalance");
		return sReply;
	}

	private static string Element(string sName, string sValue)
	{
		return "<" + sName + ">" + SecurityElement(sValue) + "</" + sName + ">";
	}

	private static string SecurityElement(string sValue)
	{
		return sValue.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
	}

	private static string Account(XmlElement pCard, string sCard, out int iError)
	{
		iError = 0;
		if (pCard == null)
		{
			iError = sCard != "" ? 109 : 108;
			return null;
		}
		StringBuilder pReply = new StringBuilder("<LGResponse>");
		pReply.Append(Element("CARDID", pCard.GetAttribute("iCardNumber")));
		pReply.Append(Element("CARDNBR", pCard.GetAttribute("iCardNumber")));
		pReply.Append(Element("CARDTYPE", pCard.HasAttribute("iCardType") ? pCard.GetAttribute("iCardType") : "1"));
		pReply.Append(Element("INBLACKLIST", pCard.GetAttribute("bBlacklist") == "true" ? "1" : "0"));
		pReply.Append(Element("BALANCE", pCard.HasAttribute("iBalance") ? pCard.GetAttribute("iBalance") : "0"));
		pReply.Append(Element("FIRSTVISIT", pCard.GetAttribute("sFirstVisit")));
		pReply.Append(Element("LASTVISIT", pCard.GetAttribute("sLastVisit")));
		pReply.Append(Element("NBRTRANSACTIONS", pCard.HasAttribute("iTransactions") ? pCard.GetAttribute("iTransactions") : "0"));
		pReply.Append(Element("CUSTOMERID", pCard.GetAttribute("iCustomer")));
		string sFirstName = pCard.GetAttribute("sFirstName");
		pReply.Append(Element("NAME", ServerChars(pCard.GetAttribute("sLastName"))));
		pReply.Append(Element("FIRSTNAME", ServerChars(sFirstName)));
		pReply.Append(Element("FIRSTLETTERS", ServerChars(sFirstName.Length > 0 ? sFirstName.Substring(0, 1) + "." : "")));
		pReply.Append(Element("NAMEADD", ""));
		pReply.Append(Element("ID__GENDER", pCard.HasAttribute("iGender") ? pCard.GetAttribute("iGender") : "0"));
		pReply.Append(Element("DATE_BIRTH", pCard.GetAttribute("sBirth")));
		pReply.Append(Element("STREET", ServerChars(pCard.GetAttribute("sStreet"))));
		pReply.Append(Element("STREETNBR", pCard.GetAttribute("iStreetNumber")));
		pReply.Append(Element("STREETNBRADD", ""));
		pReply.Append(Element("POSTCODE", ServerChars(pCard.GetAttribute("sPostCode"))));
		pReply.Append(Element("CITY", ServerChars(pCard.GetAttribute("sCity"))));
		pReply.Append(Element("COUNTRY", ServerChars(pCard.GetAttribute("sCountry"))));
		pReply.Append(Element("PHONE", ServerChars(pCard.GetAttribute("sPhone"))));
		pReply.Append(Element("MOBILE", ServerChars(pCard.GetAttribute("sMobile"))));
		pReply.Append(Element("EMAILADDRESS", ServerChars(pCard.GetAttribute("sEmail"))));
		pReply.Append(Element("CH_MAILING", pCard.GetAttribute("bMailing") == "true" ? "1" : "0"));
		pReply.Append(Element("REFERENCE", ServerChars(pCard.GetAttribute("sReference"))));
		pReply.Append("</LGResponse>");
		return pReply.ToString();
	}

	private static int Number(string sValue)
	{
		int iValue;
		return int.TryParse(sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue) ? iValue : 0;
	}

	// A transaction on the card: 4 adds the reward of the sale's value, 5 subtracts the value.
	private static string Transact(XmlElement pRoot, XmlElement pCard, XmlElement pRequest, string sType, out int iError)
	{
		int iValue, iBalance;
		iError = 0;
		if (Text(pRequest, "ActivationCode") != pRoot.GetAttribute("sActivationCode"))
			iError = 108;
		else if (Text(pRequest, "Terminal") != pRoot.GetAttribute("sTerminal"))
			iError = 109;
		else if (pCard == null)
			iError = 111;
		else if (pCard.GetAttribute("bBlacklist") == "true")
			iError = 112;
		else if (Text(pRequest, "Id__Customer") != pCard.GetAttribute("iCustomer"))
			iError = pCard.GetAttribute("iCustomer") == "" ? 114 : 113;
		else if (!int.TryParse(Text(pRequest, "Balance"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iBalance) || iBalance != Number(pCard.GetAttribute("iBalance")))
			iError = 115;
		else if (!int.TryParse(Text(pRequest, "Value"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue) || iValue < 1)
			iError = 117;
		else
		{
			int iChange;
			if (sType == "5")
			{
				if (iValue > iBalance)
				{
					iError = 118;
					return null;
				}
				iChange = -iValue;
			}
			else
			{
				if (!pRoot.HasAttribute("iReward"))
				{
					iError = 121;
					return null;
				}
				iChange = iValue * Number(pRoot.GetAttribute("iReward")) / 100;
				if (iChange < 1)
				{
					iError = 123;
					return null;
				}
			}
			int iTransaction = Number(pRoot.GetAttribute("iLastTransaction")) + 1;
			pRoot.SetAttribute("iLastTransaction", iTransaction.ToString(CultureInfo.InvariantCulture));
			pCard.SetAttribute("iBalance", (iBalance + iChange).ToString(CultureInfo.InvariantCulture));
			string sNow = DateTime.Now.ToString("dd-MM-yyyy_HH:mm:ss", CultureInfo.InvariantCulture);
			if (pCard.GetAttribute("sFirstVisit") == "")
				pCard.SetAttribute("sFirstVisit", sNow);
			pCard.SetAttribute("sLastVisit", sNow);
			pCard.SetAttribute("iTransactions", (Number(pCard.GetAttribute("iTransactions")) + 1).ToString(CultureInfo.InvariantCulture));
			XmlElement pTransaction = pRoot.OwnerDocument.CreateElement("Transaction");
			pTransaction.SetAttribute("iTransaction", iTransaction.ToString(CultureInfo.InvariantCulture));
			pTransaction.SetAttribute("iCardNumber", pCard.GetAttribute("iCardNumber"));
			pTransaction.SetAttribute("iValue", iChange.ToString(CultureInfo.InvariantCulture));
			pTransaction.SetAttribute("bCancelled", "false");
			pRoot.AppendChild(pTransaction);
			return "<LGResponse>" + Element("TRANSACTIONID", iTransaction.ToString(CultureInfo.InvariantCulture)) + Element("BALANCE", pCard.GetAttribute("iBalance")) + "</LGResponse>";
		}
		return null;
	}

	// A transaction of the card taken back: its change of the balance is undone.
	private static string Cancel(XmlElement pRoot, XmlElement pCard, XmlElement pRequest, out int iError)
	{
		iError = 0;
		XmlElement pTransaction = pCard == null ? null : pRoot.SelectSingleNode("Transaction[@iTransaction='" + Number(Text(pRequest, "TransactionId")) + "' and @iCardNumber='" + pCard.GetAttribute("iCardNumber") + "']") as XmlElement;
		if (pTransaction == null)
			iError = 109;
		else if (pTransaction.GetAttribute("bCancelled") == "true")
			iError = 110;
		else
		{
			pTransaction.SetAttribute("bCancelled", "true");
			pCard.SetAttribute("iBalance", (Number(pCard.GetAttribute("iBalance")) - Number(pTransaction.GetAttribute("iValue"))).ToString(CultureInfo.InvariantCulture));
			return "<LGResponse>" + Element("TRANSACTIONID", pTransaction.GetAttribute("iTransaction")) + "</LGResponse>";
		}
		return null;
	}
}
