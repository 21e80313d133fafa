// Stands in for the application server of WellaRix.exe (WellaRix/); the original server is not in
// the tree. This file is the console program and its HTTP side (README.md, "Service protocol"): it listens
// on 127.0.0.1 only, takes one POST per request (plain, chunked and/or gzip/deflate body holding one
// Packet) and answers 200 with the reply Packet (gzipped when the request accepts gzip).
//
// Start: mono Service.exe --port=20000 --data=<folder>
//
// The HTTP/1.1 side is a small parser of its own on a TcpListener: Mono's HttpListener answers a
// chunked request too early when its chunks arrive in separate packets.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

/// <summary>
/// Accepts HTTP POSTs on the loopback address, one request per connection, each on its own
/// background thread, and passes the body's XML Packet to the CServiceHandler that Main builds over
/// a CServiceStore for the data folder. Serve parses the request head itself, answers any other
/// method with 405, removes the chunked framing first and the gzip or deflate coding second, and
/// replies with the handler's Packet, or with an error Packet when the body is not XML, gzipped
/// when Accept-Encoding names gzip. Each request is logged to stderr with the handler's command
/// text and a count of the reply's elements, and Ctrl+C stops the listener and exits.
/// </summary>
internal static class CService
{
	private static CServiceHandler m_pHandler;
	private static TcpListener m_pListener;

	public static int Main(string[] aArguments)
	{
		int iPort = 20000;
		string sData = "ServiceData";
		foreach (string sArgument in aArguments)
		{
			if (sArgument.StartsWith("--port="))
			{
				if (!int.TryParse(sArgument.Substring(7), NumberStyles.Integer, CultureInfo.InvariantCulture, out iPort) || iPort <= 0 || iPort > 65535)
				{
					Console.Error.WriteLine("Service: bad port " + sArgument.Substring(7));
					return 2;
				}
			}
			else if (sArgument.StartsWith("--data="))
				sData = sArgument.Substring(7);
			else
			{
				Console.Error.WriteLine("usage: Service.exe --port=<port> --data=<folder>");
				return 2;
			}
		}

		try
		{
			CServiceStore pStore = new CServiceStore(Path.GetFullPath(sData));
			m_pHandler = new CServiceHandler(pStore);
			Console.Error.WriteLine("Service: data in " + pStore.FileName);

			m_pListener = new TcpListener(IPAddress.Loopback, iPort);
			m_pListener.Start();
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("Service: " + e.Message);
			return 1;
		}

		Console.CancelKeyPress += delegate (object pSender, ConsoleCancelEventArgs pArguments)
		{
			try { m_pListener.Stop(); } catch (Exception) { }
			Environment.Exit(0);
		};

		Console.Out.WriteLine("listening on http://127.0.0.1:" + iPort.ToString(CultureInfo.InvariantCulture) + "/");
		Console.Out.Flush();

		while (true)
		{
			TcpClient pClient;
			try
			{
				pClient = m_pListener.AcceptTcpClient();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Service: " + e.Message);
				break;
			}
			Thread pThread = new Thread(Serve);
			pThread.IsBackground = true;
			pThread.Start(pClient);
		}
		return 0;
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

	private static void Answer(Stream pStream, int iStatus, string sReason, string sHeaders, byte[] aContent)
	{
		string sHead = "HTTP/1.1 " + iStatus.ToString(CultureInfo.InvariantCulture) + " " + sReason + "\r\n" + sHeaders +
			"Content-Length: " + aContent.Length.ToString(CultureInfo.InvariantCulture) + "\r\nConnection: close\r\n\r\n";
		byte[] aHead = Encoding.ASCII.GetBytes(sHead);
		pStream.Write(aHead, 0, aHead.Length);
		pStream.Write(aContent, 0, aContent.Length);
		pStream.Flush();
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
				Dictionary<string, string> pHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				for (string sLine = ReadLine(pStream); sLine != ""; sLine = ReadLine(pStream))
				{
					int iColon = sLine.IndexOf(':');
					if (iColon > 0)
						pHeaders[sLine.Substring(0, iColon).Trim()] = sLine.Substring(iColon + 1).Trim();
				}
				string sValue;
				if (aRequestLine[0] != "POST")
				{
					Answer(pStream, 405, "Method Not Allowed", "Allow: POST\r\n", new byte[0]);
					return;
				}

				// The chunked framing, then the content coding, are undone here.
				byte[] aBody;
				using (MemoryStream pBody = new MemoryStream())
				{
					if (pHeaders.TryGetValue("Transfer-Encoding", out sValue) && sValue.ToLowerInvariant().Contains("chunked"))
					{
						while (true)
						{
							string sSize = ReadLine(pStream).Split(';')[0].Trim();
							int iSize = int.Parse(sSize, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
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
					aBody = Inflate(new GZipStream(new MemoryStream(aBody), CompressionMode.Decompress));
				else if (sEncoding == "deflate")
					aBody = Inflate(new DeflateStream(new MemoryStream(aBody), CompressionMode.Decompress));

				XmlDocument pReply;
				string sCommands = "";
				XmlDocument pPacket = new XmlDocument();
				try
				{
					pPacket.Load(new MemoryStream(aBody));
				}
				catch (Exception e)
				{
					pPacket = null;
					sCommands = "(bad XML: " + e.Message + ")";
				}
				if (pPacket == null)
					pReply = CServiceHandler.ErrorPacket("Zahteva ni veljaven XML.");
				else
					pReply = m_pHandler.Handle(pPacket, ((IPEndPoint)pClient.Client.RemoteEndPoint).Address.ToString(), out sCommands);

				byte[] aReply = ToBytes(pReply);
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
				Answer(pStream, 200, "OK", sHeaders, aReply);

				Console.Error.WriteLine("Service: " + DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + " " + sCommands + " -> " + Summary(pReply));
			}
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("Service: " + e.Message);
		}
	}

	private static byte[] Inflate(Stream pStream)
	{
		using (pStream)
		using (MemoryStream pResult = new MemoryStream())
		{
			pStream.CopyTo(pResult);
			return pResult.ToArray();
		}
	}

	private static byte[] ToBytes(XmlDocument pDocument)
	{
		XmlWriterSettings pSettings = new XmlWriterSettings();
		pSettings.Encoding = new UTF8Encoding(false);
		pSettings.Indent = false;
		using (MemoryStream pStream = new MemoryStream())
		{
			using (XmlWriter pWriter = XmlWriter.Create(pStream, pSettings))
				pDocument.Save(pWriter);
			return pStream.ToArray();
		}
	}

	private static string Summary(XmlDocument pReply)
	{
		int iCount = 0;
		string sError = null;
		foreach (XmlNode pNode in pReply.DocumentElement.ChildNodes)
		{
			XmlElement pElement = pNode as XmlElement;
			if (pElement == null)
				continue;
			iCount++;
			if (pElement.Name == "Error" && sError == null)
				sError = pElement.GetAttribute("sMessage");
		}
		return iCount + " element(s)" + (sError == null ? "" : ", Error: " + sError);
	}
}
