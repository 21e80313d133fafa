// Stands in for the two customer-credit servers the cash register talks to over HTTP XML (the real
// servers are not in the tree): KS Prestige (CKSPrestige, root <KS_Prestige>, Options/KSPrestige
// sAddress, none: http://127.0.0.1:25000) and Relax Prestige (CRelaxPrestige, root <Relax_Prestige>,
// Options/RelaxPrestige sAddress, none: http://127.0.0.1:23000). It answers only from the data file it
// is given, on 127.0.0.1, and writes the credit used back into that file.
//
// Usage: mono Prestige.exe --port=25000 --data=<file>
//
// Data file (read again on every request):
//   <Prestige>
//     <ItemGroup sItemGroup=".." sTitle=".." iRegime="1"/>            KS Prestige item groups
//     <Card sCardNumber=".." sTitle=".." sRegisterNumber=".." iRegime="1" iLimit=".." iAvailable=".."/>
//     <Customer iCustomer1=".." iCustomer2=".." iPartner=".." sCustomerCipher=".." sCustomerTitle="..">
//       <CreditItem iCreditId=".." iItem=".." iAmount=".." iValue=".." pExpirity="2030-01-31"
//                   bPayed="true" sTitle=".."><AllowedItem iItem=".."/></CreditItem>
//     </Customer>
//   </Prestige>
// Requests (POST, one element under the root):
//   KS_Prestige/VrsteArtiklov{Aplikacija, BlagUpo, BlagGeslo, StBlagajna}
//       -> <KS_Prestige><VrsteArtiklov><VrsteArtiklov> each ItemGroup </VrsteArtiklov></VrsteArtiklov></KS_Prestige>
//   KS_Prestige/Kartica{.., sCardNumber}  -> <KS_Prestige><Kartica iErrorCode ..the Card's attributes..>
//       <ItemGroup sItemGroup iRegime/>...</Kartica>; an unknown card: iErrorCode="1" sErrorMessage
//   KS_Prestige/Racun{.., sCardNumber, iDocumentType, iStorno, iOffline} with <Item sItemGroup iTotal/>
//       -> the total is taken from the card's iAvailable (given back for iStorno="1") and the Racun is
//       kept under the Card; more than iAvailable: iErrorCode="1". Reply <KS_Prestige><Racun iErrorCode
//       ..the Card's attributes after it../></KS_Prestige>
//   Relax_Prestige/CustomersCredit{.., iCustomer1, iCustomer2} -> <Relax_Prestige><CustomersCredit
//       iErrorCode ..the Customer's attributes..> its CreditItem copies </CustomersCredit></Relax_Prestige>;
//       an unknown customer: iErrorCode="1" sErrorMessage
//   the root alone (a connection check) -> the root with iErrorCode="0"
//   any other request -> <name iErrorCode="1" sErrorMessage/> under the root
// Every request is logged to stdout as "<request name> -> <iErrorCode>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

internal static class CPrestige
{
	private static string m_sData;
	private static readonly object m_pLock = new object();

	public static int Main(string[] aArguments)
	{
		int iPort = 25000;
		foreach (string sArgument in aArguments)
		{
			if (sArgument.StartsWith("--port="))
				iPort = int.Parse(sArgument.Substring(7), CultureInfo.InvariantCulture);
			else if (sArgument.StartsWith("--data="))
				m_sData = sArgument.Substring(7);
			else
			{
				Console.Error.WriteLine("usage: Prestige.exe --port=<port> --data=<file>");
				return 2;
			}
		}
		if (m_sData == null)
		{
			Console.Error.WriteLine("usage: Prestige.exe --port=<port> --data=<file>");
			return 2;
		}

		TcpListener pListener = new TcpListener(IPAddress.Loopback, iPort);
		pListener.Start();
		Console.Out.WriteLine("Prestige stand-in listening on http://127.0.0.1:" + iPort.ToString(CultureInfo.InvariantCulture) + "/");
		Console.Out.Flush();

		while (true)
		{
			TcpClient pClient = pListener.AcceptTcpClient();
			Thread pThread = new Thread(Serve);
			pThread.IsBackground = true;
			pThread.Start(pClient);
		}
	}

	// One line of the request head, without its CRLF.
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

	private static void ReadExactly(Stream pStream, MemoryStream pBody, int iLength)
	{
		byte[] aBuffer = new byte[8192];
		while (iLength > 0)
		{
			int iRead = pStream.Read(aBuffer, 0, Math.Min(aBuffer.Length, iLength));
			if (iRead <= 0)
				throw new IOException("Connection closed inside the request body.");
			pBody.Write(aBuffer, 0, iRead);
			iLength -= iRead;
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
				ReadLine(pStream);
				Dictionary<string, string> pHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				for (string sLine = ReadLine(pStream); sLine != ""; sLine = ReadLine(pStream))
				{
					int iColon = sLine.IndexOf(':');
					if (iColon > 0)
						pHeaders[sLine.Substring(0, iColon).Trim()] = sLine.Substring(iColon + 1).Trim();
				}

				string sValue;
				byte[] aBody;
				using (MemoryStream pBody = new MemoryStream())
				{
					if (pHeaders.TryGetValue("Transfer-Encoding", out sValue) && sValue.ToLowerInvariant().Contains("chunked"))
					{
						while (true)
						{
							int iSize = int.Parse(ReadLine(pStream).Split(';')[0].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
							if (iSize == 0)
								break;
							ReadExactly(pStream, pBody, iSize);
							ReadLine(pStream);
						}
						while (ReadLine(pStream) != "")
						{
						}
					}
					else if (pHeaders.TryGetValue("Content-Length", out sValue))
						ReadExactly(pStream, pBody, int.Parse(sValue, CultureInfo.InvariantCulture));
					aBody = pBody.ToArray();
				}
				string sEncoding = (pHeaders.TryGetValue("Content-Encoding", out sValue) ? sValue : "").Trim().ToLowerInvariant();
				if (sEncoding == "gzip" || sEncoding == "x-gzip")
				{
					using (GZipStream pZip = new GZipStream(new MemoryStream(aBody), CompressionMode.Decompress))
					using (MemoryStream pPlain = new MemoryStream())
					{
						pZip.CopyTo(pPlain);
						aBody = pPlain.ToArray();
					}
				}

				XmlDocument pRequest = new XmlDocument();
				pRequest.Load(new MemoryStream(aBody));
				string sRequest;
				XmlDocument pReply;
				lock (m_pLock)
					pReply = Answer(pRequest, out sRequest);

				byte[] aReply;
				XmlWriterSettings pSettings = new XmlWriterSettings();
				pSettings.Encoding = new UTF8Encoding(false);
				using (MemoryStream pOut = new MemoryStream())
				{
					using (XmlWriter pWriter = XmlWriter.Create(pOut, pSettings))
						pReply.Save(pWriter);
					aReply = pOut.ToArray();
				}
				string sHeaders = "Content-Type: text/xml; charset=utf-8\r\n";
				if ((pHeaders.TryGetValue("Accept-Encoding", out sValue) ? sValue : "").ToLowerInvariant().Contains("gzip"))
				{
					using (MemoryStream pCompressed = new MemoryStream())
					{
						using (GZipStream pZip = new GZipStream(pCompressed, CompressionMode.Compress, true))
							pZip.Write(aReply, 0, aReply.Length);
						aReply = pCompressed.ToArray();
					}
					sHeaders += "Content-Encoding: gzip\r\n";
				}
				byte[] aHead = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n" + sHeaders + "Content-Length: " + aReply.Length.ToString(CultureInfo.InvariantCulture) + "\r\nConnection: close\r\n\r\n");
				pStream.Write(aHead, 0, aHead.Length);
				pStream.Write(aReply, 0, aReply.Length);
				pStream.Flush();
				XmlElement pAnswered = pReply.DocumentElement.FirstChild as XmlElement;
				Console.Out.WriteLine(sRequest + " -> " + (pAnswered != null ? pAnswered : pReply.DocumentElement).GetAttribute("iErrorCode"));
				Console.Out.Flush();
			}
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("Prestige: " + e.Message);
		}
	}

	private static decimal Number(XmlElement pElement, string sName)
	{
		string sValue = pElement.GetAttribute(sName);
		return sValue == "" ? 0m : decimal.Parse(sValue, CultureInfo.InvariantCulture);
	}

	private static XmlElement Find(XmlDocument pData, string sName, string sAttribute, string sValue)
	{
		foreach (XmlNode pNode in pData.DocumentElement.ChildNodes)
			if (pNode is XmlElement && pNode.Name == sName && ((XmlElement)pNode).GetAttribute(sAttribute) == sValue && sValue != "")
				return (XmlElement)pNode;
		return null;
	}

	private static void CopyAttributes(XmlElement pFrom, XmlElement pTo)
	{
		foreach (XmlAttribute pAttribute in pFrom.Attributes)
			pTo.SetAttribute(pAttribute.Name, pAttribute.Value);
	}

	// The reply to the one request element under the root, from the data file.
	private static XmlDocument Answer(XmlDocument pRequest, out string sRequest)
	{
		XmlDocument pData = new XmlDocument();
		pData.Load(m_sData);
		string sRoot = pRequest.DocumentElement == null ? "" : pRequest.DocumentElement.Name;
		XmlElement pAsk = pRequest.DocumentElement == null ? null : pRequest.DocumentElement.FirstChild as XmlElement;
		sRequest = sRoot + "/" + (pAsk == null ? "" : pAsk.Name);

		XmlDocument pReply = new XmlDocument();
		pReply.AppendChild(pReply.CreateXmlDeclaration("1.0", "utf-8", null));
		XmlElement pRoot = pReply.CreateElement(sRoot == "Relax_Prestige" ? "Relax_Prestige" : "KS_Prestige");
		pReply.AppendChild(pRoot);
		if (pAsk == null)
		{
			// a root with no request checks the connection (CPageRelaxPrestige's "Test povezave")
			pRoot.SetAttribute("iErrorCode", "0");
			return pReply;
		}
		XmlElement pAnswer = pReply.CreateElement(pAsk.Name);
		if (sRequest == "KS_Prestige/VrsteArtiklov")
		{
			XmlElement pGroups = pReply.CreateElement("VrsteArtiklov");
			foreach (XmlNode pNode in pData.DocumentElement.SelectNodes("ItemGroup"))
				pGroups.AppendChild(pReply.ImportNode(pNode, true));
			pAnswer.AppendChild(pGroups);
		}
		else if (sRequest == "KS_Prestige/Kartica" || sRequest == "KS_Prestige/Racun")
		{
			XmlElement pCard = Find(pData, "Card", "sCardNumber", pAsk.GetAttribute("sCardNumber"));
			if (pCard == null)
			{
				pAnswer.SetAttribute("iErrorCode", "1");
				pAnswer.SetAttribute("sErrorMessage", "Kartica " + pAsk.GetAttribute("sCardNumber") + " ne obstaja.");
			}
			else
			{
				string sError = null;
				if (pAsk.Name == "Racun")
				{
					decimal iTotal = 0;
					foreach (XmlNode pItem in pAsk.SelectNodes("Item"))
						iTotal += Number((XmlElement)pItem, "iTotal");
					if (pAsk.GetAttribute("iStorno") == "1")
						iTotal = -iTotal;
					if (iTotal > Number(pCard, "iAvailable"))
						sError = "Na kartici ni dovolj dobroimetja.";
					else
					{
						pCard.SetAttribute("iAvailable", (Number(pCard, "iAvailable") - iTotal).ToString(CultureInfo.InvariantCulture));
						pCard.SetAttribute("iState", (Number(pCard, "iState") + iTotal).ToString(CultureInfo.InvariantCulture));
						pCard.AppendChild(pData.ImportNode(pAsk, true));
						pData.Save(m_sData);
					}
				}
				CopyAttributes(pCard, pAnswer);
				if (pAsk.Name == "Kartica")
					foreach (XmlNode pNode in pData.DocumentElement.SelectNodes("ItemGroup"))
					{
						XmlElement pGroup = pReply.CreateElement("ItemGroup");
						pGroup.SetAttribute("sItemGroup", ((XmlElement)pNode).GetAttribute("sItemGroup"));
						pGroup.SetAttribute("iRegime", ((XmlElement)pNode).GetAttribute("iRegime"));
						pAnswer.AppendChild(pGroup);
					}
				pAnswer.SetAttribute("iErrorCode", sError == null ? "0" : "1");
				if (sError != null)
					pAnswer.SetAttribute("sErrorMessage", sError);
			}
		}
		else if (sRequest == "Relax_Prestige/CustomersCredit")
		{
			XmlElement pCustomer = null;
			foreach (XmlNode pNode in pData.DocumentElement.SelectNodes("Customer"))
				if (((XmlElement)pNode).GetAttribute("iCustomer1") == pAsk.GetAttribute("iCustomer1") && ((XmlElement)pNode).GetAttribute("iCustomer2") == pAsk.GetAttribute("iCustomer2"))
					pCustomer = (XmlElement)pNode;
			if (pCustomer == null)
			{
				pAnswer.SetAttribute("iErrorCode", "1");
				pAnswer.SetAttribute("sErrorMessage", "Stranka ne obstaja.");
			}
			else
			{
				CopyAttributes(pCustomer, pAnswer);
				pAnswer.SetAttribute("iErrorCode", "0");
				foreach (XmlNode pNode in pCustomer.SelectNodes("CreditItem"))
					pAnswer.AppendChild(pReply.ImportNode(pNode, true));
			}
		}
		else
		{
			pAnswer.SetAttribute("iErrorCode", "1");
			pAnswer.SetAttribute("sErrorMessage", "Neznana zahteva " + sRequest + ".");
		}
		pRoot.AppendChild(pAnswer);
		return pReply;
	}
}
