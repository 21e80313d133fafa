// Stands in for the DocForward e-invoice service (SOAP engine.asmx, namespace http://docforward.com)
// that WellaRix.exe logs in to and imports e-invoices from as goods receipts (CWndDocForward.Send,
// Login, ImportDocuments); the real service is not in the tree. It answers on 127.0.0.1 only, from
// the documents given to it at start (a folder).
//
// Usage: mono DocForward.exe --port=20300 --data=<folder>
//
// Data folder: each *.xml file is one e-invoice, <Document sReceiptNumber=".." pCreated=".." ..>
// <Item sCipher=".." sTitle=".." sUnit=".." iAmount=".." iInputPrice=".."/>...</Document> (the
// attributes are copied to the goods receipt as they are), read again on every request.
//
// Request (POST /engine.asmx, a SOAP 1.1 envelope, plain, chunked and/or gzip as the client sends it):
//   <soap:Body><LogIn xmlns="http://docforward.com"><taxID/><password/></LogIn></soap:Body>
//        -> <LogInResponse><LogInResult>true</LogInResult></LogInResponse> (any login is taken)
//   <soap:Body><GetDocuments xmlns="http://docforward.com"/></soap:Body>
//        -> <GetDocumentsResponse><GetDocumentsResult> a copy of each Document file
//           </GetDocumentsResult></GetDocumentsResponse>
// Reply: 200 text/xml, a SOAP envelope. Point Options/DocForward sAddress of WellaRix.xml at it
// (e.g. http://127.0.0.1:20300). Every request is logged to stdout as "<method> -> <n> document(s)".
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

internal static class CDocForward
{
	private static string m_sData;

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
			{
				Console.Error.WriteLine("usage: DocForward.exe --port=<port> --data=<folder>");
				return 2;
			}
		}
		if (m_sData == null)
		{
			Console.Error.WriteLine("usage: DocForward.exe --port=<port> --data=<folder>");
			return 2;
		}

		TcpListener pListener = new TcpListener(IPAddress.Loopback, iPort);
		pListener.Start();
		Console.Out.WriteLine("DocForward stand-in listening on http://127.0.0.1:" + iPort.ToString(CultureInfo.InvariantCulture) + "/");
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
				int iCount;
				XmlDocument pReply = Answer(pRequest, out sSearch, out iCount);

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
				Console.Out.WriteLine(sSearch + " -> " + iCount + " document(s)");
				Console.Out.Flush();
			}
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("DocForward: " + e.Message);
		}
	}

	// The SOAP reply to LogIn or GetDocuments (an empty Body to anything else).
	private static XmlDocument Answer(XmlDocument pRequest, out string sMethod, out int iCount)
	{
		const string sSoap = "http://schemas.xmlsoap.org/soap/envelope/";
		const string sDocForward = "http://docforward.com";
		XmlDocument pReply = new XmlDocument();
		pReply.AppendChild(pReply.CreateXmlDeclaration("1.0", "utf-8", null));
		XmlElement pEnvelope = pReply.CreateElement("soap", "Envelope", sSoap);
		pReply.AppendChild(pEnvelope);
		XmlElement pBody = pReply.CreateElement("soap", "Body", sSoap);
		pEnvelope.AppendChild(pBody);
		iCount = 0;

		XmlElement pRequestBody = pRequest.DocumentElement == null ? null : pRequest.DocumentElement["Body", sSoap];
		XmlElement pCall = pRequestBody == null ? null : pRequestBody.FirstChild as XmlElement;
		sMethod = pCall == null ? "(no call)" : pCall.LocalName;
		if (sMethod == "LogIn")
		{
			XmlElement pResponse = pReply.CreateElement("LogInResponse", sDocForward);
			pBody.AppendChild(pResponse);
			pResponse.AppendChild(pReply.CreateElement("LogInResult", sDocForward)).InnerText = "true";
		}
		else if (sMethod == "GetDocuments")
		{
			XmlElement pResponse = pReply.CreateElement("GetDocumentsResponse", sDocForward);
			pBody.AppendChild(pResponse);
			XmlElement pResult = pReply.CreateElement("GetDocumentsResult", sDocForward);
			pResponse.AppendChild(pResult);
			string[] aFiles = Directory.GetFiles(m_sData, "*.xml");
			Array.Sort(aFiles, StringComparer.Ordinal);
			foreach (string sFile in aFiles)
			{
				XmlDocument pData = new XmlDocument();
				pData.Load(sFile);
				pResult.AppendChild(pReply.ImportNode(pData.DocumentElement, true));
				iCount++;
			}
		}
		return pReply;
	}
}
