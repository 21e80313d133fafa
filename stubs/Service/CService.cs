// Stands in for the application server of WellaRix.exe (002_DocBox); the original server is not in
// the tree. This file is the console program and its HTTP side (/tmp/ana/PROTOCOL.md): it listens
// on 127.0.0.1 only, takes one POST per request (plain, chunked and/or gzip/deflate body holding one
// Packet) and answers 200 with the reply Packet (gzipped when the request accepts gzip).
//
// Start: mono Service.exe --port=20000 --data=<folder>
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

internal static class CService
{
	private static CServiceHandler m_pHandler;
	private static HttpListener m_pListener;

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

			m_pListener = new HttpListener();
			m_pListener.Prefixes.Add("http://127.0.0.1:" + iPort.ToString(CultureInfo.InvariantCulture) + "/");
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

		while (m_pListener.IsListening)
		{
			HttpListenerContext pContext;
			try
			{
				pContext = m_pListener.GetContext();
			}
			catch (Exception e)
			{
				if (!m_pListener.IsListening)
					break;
				Console.Error.WriteLine("Service: " + e.Message);
				continue;
			}
			ThreadPool.QueueUserWorkItem(Serve, pContext);
		}
		return 0;
	}

	private static void Serve(object pState)
	{
		HttpListenerContext pContext = pState as HttpListenerContext;
		HttpListenerResponse pResponse = pContext.Response;
		try
		{
			HttpListenerRequest pRequest = pContext.Request;
			if (pRequest.HttpMethod != "POST")
			{
				pResponse.StatusCode = 405;
				pResponse.AddHeader("Allow", "POST");
				pResponse.ContentLength64 = 0;
				pResponse.Close();
				return;
			}

			// The listener removes the chunked framing; the content coding is undone here.
			byte[] aBody;
			using (MemoryStream pBody = new MemoryStream())
			{
				pRequest.InputStream.CopyTo(pBody);
				aBody = pBody.ToArray();
			}
			string sEncoding = (pRequest.Headers["Content-Encoding"] ?? "").Trim().ToLowerInvariant();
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
				pReply = m_pHandler.Handle(pPacket, pRequest.RemoteEndPoint == null ? "" : pRequest.RemoteEndPoint.Address.ToString(), out sCommands);

			byte[] aReply = ToBytes(pReply);
			string sAccept = (pRequest.Headers["Accept-Encoding"] ?? "").ToLowerInvariant();
			if (sAccept.Contains("gzip"))
			{
				using (MemoryStream pCompressed = new MemoryStream())
				{
					using (GZipStream pZip = new GZipStream(pCompressed, CompressionMode.Compress, true))
						pZip.Write(aReply, 0, aReply.Length);
					aReply = pCompressed.ToArray();
				}
				pResponse.AddHeader("Content-Encoding", "gzip");
			}

			pResponse.StatusCode = 200;
			pResponse.SendChunked = false;
			pResponse.ContentType = "text/xml; charset=utf-8";
			pResponse.ContentLength64 = aReply.Length;
			pResponse.OutputStream.Write(aReply, 0, aReply.Length);
			pResponse.Close();

			Console.Error.WriteLine("Service: " + DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + " " + sCommands + " -> " + Summary(pReply));
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("Service: " + e.Message);
			try
			{
				pResponse.StatusCode = 500;
				pResponse.Close();
			}
			catch (Exception)
			{
			}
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
