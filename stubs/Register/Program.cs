// Stands in for the outside partner register (business register) that WellaRix.exe searches from
// the partner dialog (CWndAddPartner.SearchRegister -> CWndRpsPartners.Send); the real register is
// not in the tree. It answers only from the partners given to it at start (a file), on 127.0.0.1.
//
// Usage: mono Register.exe --port=20200 --data=<file>
//
// Data file: <Register><Partner sCipher=".." sId=".." sTitle=".." sFullTitle=".." sAddress=".."
// sPost=".." sCity=".." sCountry=".." iStatus=".." sRegisterNumber=".."/>...</Register>, read again
// on every request.
//
// Request (POST, body plain, chunked and/or gzip as the client sends it):
//   <Packet><GetPartners sId="12345678"/></Packet>      the partners with that tax number
//   <Packet><GetPartners sTitle="kovač"/></Packet>      the partners whose sTitle or sFullTitle
//                                                       contains the text (case ignored)
// Reply: 200 text/xml <Packet> with a copy of each Partner found (none: an empty Packet).
// Point Options/WndRpsPartners sAddress of WellaRix.xml at it (e.g. http://127.0.0.1:20200).
// Every request is logged to stdout as "<search> -> <n> partner(s)".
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

internal static class CRegister
{
	private static string m_sData;

	public static int Main(string[] aArguments)
	{
		int iPort = 20200;
		foreach (string sArgument in aArguments)
		{
			if (sArgument.StartsWith("--port="))
				iPort = int.Parse(sArgument.Substring(7), CultureInfo.InvariantCulture);
			else if (sArgument.StartsWith("--data="))
				m_sData = sArgument.Substring(7);
			else
			{
				Console.Error.WriteLine("usage: Register.exe --port=<port> --data=<file>");
				return 2;
			}
		}
		if (m_sData == null)
		{
			Console.Error.WriteLine("usage: Register.exe --port=<port> --data=<file>");
			return 2;
		}

		TcpListener pListener = new TcpListener(IPAddress.Loopback, iPort);
		pListener.Start();
		Console.Out.WriteLine("Register stand-in listening on http://127.0.0.1:" + iPort.ToString(CultureInfo.InvariantCulture) + "/");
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
				string sSearch;
				XmlDocument pReply = Search(pRequest, out sSearch);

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
				Console.Out.WriteLine(sSearch + " -> " + pReply.DocumentElement.ChildNodes.Count + " partner(s)");
				Console.Out.Flush();
			}
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("Register: " + e.Message);
		}
	}

	// The Partner elements of the data file that GetPartners{sId|sTitle} asks for.
	private static XmlDocument Search(XmlDocument pRequest, out string sSearch)
	{
		XmlDocument pReply = new XmlDocument();
		pReply.AppendChild(pReply.CreateXmlDeclaration("1.0", "utf-8", null));
		pReply.AppendChild(pReply.CreateElement("Packet"));
		XmlElement pGet = pRequest.DocumentElement == null ? null : pRequest.DocumentElement["GetPartners"];
		sSearch = pGet == null ? "(no GetPartners)" : pGet.OuterXml;
		if (pGet == null)
			return pReply;
		string sId = pGet.GetAttribute("sId");
		string sTitle = pGet.GetAttribute("sTitle").ToLowerInvariant();

		XmlDocument pData = new XmlDocument();
		pData.Load(m_sData);
		foreach (XmlNode pNode in pData.DocumentElement.ChildNodes)
		{
			XmlElement pPartner = pNode as XmlElement;
			if (pPartner == null || pPartner.Name != "Partner")
				continue;
			bool bFound = sId != "" ? pPartner.GetAttribute("sId") == sId
				: sTitle != "" && (pPartner.GetAttribute("sTitle").ToLowerInvariant().Contains(sTitle) || pPartner.GetAttribute("sFullTitle").ToLowerInvariant().Contains(sTitle));
			if (bFound)
				pReply.DocumentElement.AppendChild(pReply.ImportNode(pPartner, true));
		}
		return pReply;
	}
}
