/*
 * Performs one HTTP/1.1 exchange per instance over a single connection that the request asks the
 * server to close. Create checks the scheme, callers write the body into the buffered stream, and
 * GetResponse does the rest in order: it compresses the body, picks a proxy, connects, tunnels and
 * authenticates for https, then sends headers and content and reads the head. After that the body
 * is copied into the response stream, either inline or on a background thread. Header parsing and
 * body reading share the read-ahead buffer m_aPending, so bytes received past the headers are
 * never lost.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net.Security;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;

/// <summary>
/// Http web request over a plain socket (CSocket), or an SslStream for https. The request body is
/// collected in memory by GetRequestStream and sent by GetResponse, optionally gzip-compressed and
/// chunked. GetResponse reads the status line and the headers, then a reader thread de-chunks the
/// body into the CSlidingStream of the returned CHttpWebResponse.
/// </summary>
class CHttpWebRequest
{
	/// <summary>
	/// Logs socket and stream traffic through CDebug.Write (--verbose).
	/// </summary>
	public static bool m_bDebug = false;

	/// <summary>
	/// Shared by all instances and incremented with Interlocked, so concurrent requests get
	/// distinct debug prefixes.
	/// </summary>
	private static int m_iRequestCounter = 0;

	/// <summary>
	/// Timeouts in milliseconds. 0 means no limit.
	/// </summary>
	public int m_iTimeoutConnection = 10000;
	/// <summary>
	/// Measured against one stopwatch over the whole send, not per write.
	/// </summary>
	public int m_iTimeoutSendHeaderAndContent = 300000;
	/// <summary>
	/// Applied to each individual receive, so a slow but steady reply never hits it.
	/// </summary>
	public int m_iTimeoutReceiveOneBuffer = 300000;

	public string Method = "GET";
	public string ContentType = null;
	public string AcceptLanguage = null;
	public IWebProxy Proxy = null;
	public bool SendChunked = false;
	public bool SendGZipEncoded = false;
	public bool AcceptGZipEncoding = false;
	public bool AcceptDeflateEncoding = false;
	/// <summary>
	/// When true, GetResponse returns only after the whole response body has arrived and its
	/// length was verified (Content-Length or the last chunk), so a reply cut off in transit is an
	/// exception instead of a truncated stream.
	/// </summary>
	public bool TransmissionWarranty = false;

	private Uri m_pUri;
	private MemoryStream m_pRequestStream;
	private string m_sDebugPrefix;
	private CSocket m_pSocket;
	private SslStream m_pSslStream;
	/// <summary>
	/// ReceiveSome drains these bytes before touching the socket.
	/// </summary>
	private byte[] m_aPending; // bytes received after the headers, not yet handed to the body
	private int m_iPendingOffset;
	private int m_iPendingCount;

	private CHttpWebRequest(Uri pUri)
	{
		m_pUri = pUri;
		// Gives prefixes such as "CHttpWebRequest[3] " for log lines and the reader thread's name.
		m_sDebugPrefix = "CHttpWebRequest[" + Interlocked.Increment(ref m_iRequestCounter) + "] ";
	}

	public static CHttpWebRequest Create(string sUrl)
	{
		Uri pUri = new Uri(sUrl);
		// Only http and https are accepted; for example, ftp URLs throw here.
		if (pUri.Scheme != Uri.UriSchemeHttp && pUri.Scheme != Uri.UriSchemeHttps)
			throw new Exception("CHttpWebRequest: Unsupported scheme " + pUri.Scheme + ".");
		return new CHttpWebRequest(pUri);
	}

	/// <summary>
	/// The body is buffered; closing the returned stream (as XmlTextWriter.Close does) keeps the
	/// bytes for GetResponse.
	/// </summary>
	public Stream GetRequestStream()
	{
		// Created on first call; later calls return the same stream, so writes accumulate.
		if (m_pRequestStream == null)
			m_pRequestStream = new MemoryStream();
		return m_pRequestStream;
	}

	public CHttpWebResponse GetResponse()
	{
		Stopwatch pSendWatch = new Stopwatch();
		try
		{
			// Without a request stream the body is empty.
			byte[] aBody = m_pRequestStream == null ? new byte[0] : m_pRequestStream.ToArray();
			if (SendGZipEncoded && aBody.Length > 0)
			{
				MemoryStream pCompressed = new MemoryStream();
				// leaveOpen is true so pCompressed stays usable after disposing the GZipStream,
				// which writes the gzip trailer.
				using (GZipStream pZip = new GZipStream(pCompressed, CompressionMode.Compress, true))
					pZip.Write(aBody, 0, aBody.Length);
				aBody = pCompressed.ToArray();
			}

			// Proxy //
			Uri pProxyUri = null;
			if (Proxy != null)
			{
				try
				{
					// A lookup failure is treated as no proxy, so the request goes direct.
					if (!Proxy.IsBypassed(m_pUri))
						pProxyUri = Proxy.GetProxy(m_pUri);
				}
				catch (Exception)
				{
					pProxyUri = null;
				}
				// A proxy that resolves to the target's own host and port is ignored.
				if (pProxyUri != null && pProxyUri.Host == m_pUri.Host && pProxyUri.Port == m_pUri.Port)
					pProxyUri = null;
			}

			string sConnectHost = pProxyUri != null ? pProxyUri.Host : m_pUri.Host;
			int iConnectPort = pProxyUri != null ? pProxyUri.Port : m_pUri.Port;

			Connect(sConnectHost, iConnectPort);

			// Started after connecting, so connect time is excluded, but the tunnel and TLS
			// handshake count toward the send timeout.
			pSendWatch.Start();
			bool bHttps = m_pUri.Scheme == Uri.UriSchemeHttps;
			if (bHttps)
			{
				if (pProxyUri != null)
				{
					// Tunnel //
					string sConnect = "CONNECT " + m_pUri.Host + ":" + m_pUri.Port + " HTTP/1.1\r\nHost: " + m_pUri.Host + ":" + m_pUri.Port + "\r\n\r\n";
					SendAll(Encoding.ASCII.GetBytes(sConnect), pSendWatch);
					int iTunnelStatus;
					Dictionary<string, string> pTunnelHeaders;
					ReadHead(out iTunnelStatus, out pTunnelHeaders);
					if (iTunnelStatus != 200)
						throw new WebException("CHttpWebRequest: Proxy refused the tunnel (" + iTunnelStatus + ").");
					// Drops anything buffered past the proxy's reply, so the TLS handshake reads
					// only fresh socket data.
					m_iPendingCount = 0;
				}
				// The NetworkStream does not own the socket; Close shuts the socket separately.
				// The certificate is checked against the target host, not the proxy.
				m_pSslStream = new SslStream(new NetworkStream(m_pSocket.m_pSocket, false), false);
				m_pSslStream.ReadTimeout = m_iTimeoutReceiveOneBuffer > 0 ? m_iTimeoutReceiveOneBuffer : Timeout.Infinite;
				m_pSslStream.WriteTimeout = m_iTimeoutSendHeaderAndContent > 0 ? m_iTimeoutSendHeaderAndContent : Timeout.Infinite;
				m_pSslStream.AuthenticateAsClient(m_pUri.Host);
			}

			// Headers //
			StringBuilder pHeader = new StringBuilder();
			string sTarget = (pProxyUri != null && !bHttps) ? m_pUri.AbsoluteUri : m_pUri.PathAndQuery;
			pHeader.Append(Method + " " + sTarget + " HTTP/1.1\r\n");
			// The port is added only when non-default, for example "Host: h:8443".
			pHeader.Append("Host: " + m_pUri.Host + (m_pUri.IsDefaultPort ? "" : ":" + m_pUri.Port) + "\r\n");
			if (ContentType != null && ContentType != "")
				pHeader.Append("Content-Type: " + ContentType + "\r\n");
			if (AcceptLanguage != null && AcceptLanguage != "")
				pHeader.Append("Accept-Language: " + AcceptLanguage + "\r\n");
			if (AcceptGZipEncoding || AcceptDeflateEncoding)
			{
				// When both flags are set the header reads "gzip, deflate".
				string sAccept = AcceptGZipEncoding ? "gzip" : "";
				if (AcceptDeflateEncoding)
					sAccept += (sAccept == "" ? "" : ", ") + "deflate";
				pHeader.Append("Accept-Encoding: " + sAccept + "\r\n");
			}
			if (SendGZipEncoded && aBody.Length > 0)
				pHeader.Append("Content-Encoding: gzip\r\n");
			// An empty POST still gets body framing, i.e. "Content-Length: 0" or a lone
			// terminating chunk.
			bool bHasBody = m_pRequestStream != null || Method == "POST" || Method == "PUT";
			if (bHasBody)
			{
				if (SendChunked)
					pHeader.Append("Transfer-Encoding: chunked\r\n");
				else
					pHeader.Append("Content-Length: " + aBody.Length + "\r\n");
			}
			// Because the server closes the connection, a body without length or chunking can be
			// read until end of stream.
			pHeader.Append("Connection: close\r\n");
			pHeader.Append("\r\n");
			SendAll(Encoding.ASCII.GetBytes(pHeader.ToString()), pSendWatch);

			// Content //
			if (bHasBody)
			{
				if (SendChunked)
				{
					// Example: a 40000-byte body goes out as chunks of sizes 4000, 4000 and 1C40
					// hex (16384, 16384, 7232), followed by "0\r\n\r\n".
					int iChunk = 16384;
					for (int iPos = 0; iPos < aBody.Length; iPos += iChunk)
					{
						int iSize = Math.Min(iChunk, aBody.Length - iPos);
						SendAll(Encoding.ASCII.GetBytes(iSize.ToString("X") + "\r\n"), pSendWatch);
						SendAll(aBody, iPos, iSize, pSendWatch);
						SendAll(Encoding.ASCII.GetBytes("\r\n"), pSendWatch);
					}
					SendAll(Encoding.ASCII.GetBytes("0\r\n\r\n"), pSendWatch);
				}
				else
					SendAll(aBody, 0, aBody.Length, pSendWatch);
			}
			pSendWatch.Stop();

			// Status line and headers, skipping interim 1xx answers //
			int iStatus;
			Dictionary<string, string> pHeaders;
			// Interim replies such as 100 Continue are skipped until a final status arrives.
			while (true)
			{
				ReadHead(out iStatus, out pHeaders);
				if (iStatus >= 100 && iStatus < 200)
					continue;
				break;
			}
			// Non-2xx statuses throw, and the catch below closes the connection, so error bodies
			// are never returned.
			if (iStatus < 200 || iStatus > 299)
				throw new WebException("CHttpWebRequest: The remote server returned an error (" + iStatus + ").");

			CHttpWebResponse pResponse = new CHttpWebResponse();
			string sValue;
			if (pHeaders.TryGetValue("content-type", out sValue))
				pResponse.m_sContentType = sValue;
			if (pHeaders.TryGetValue("content-encoding", out sValue))
			{
				pResponse.m_sContentEncoding = sValue;
				// If both gzip and deflate are named, gzip wins.
				pResponse.m_bGZipEncoding = sValue.ToLower().Contains("gzip");
				pResponse.m_bDeflateEncoding = !pResponse.m_bGZipEncoding && sValue.ToLower().Contains("deflate");
			}
			if (pHeaders.TryGetValue("transfer-encoding", out sValue) && sValue.ToLower().Contains("chunked"))
				pResponse.m_bChunked = true;
			// Content-Length is ignored for chunked bodies. An unparsable or negative value leaves
			// the length unset, so the body is read until the connection closes.
			if (!pResponse.m_bChunked && pHeaders.TryGetValue("content-length", out sValue))
			{
				long iLength;
				if (long.TryParse(sValue.Trim(), out iLength) && iLength >= 0)
					pResponse.m_iContentLength = iLength;
			}
			// These responses carry no body, whatever their headers say.
			bool bNoBody = Method == "HEAD" || iStatus == 204 || iStatus == 304;

			pResponse.m_pResponseStream = new CSlidingStream(this);
			pResponse.m_pResponseStream.m_sDebugPrefix = m_sDebugPrefix;
			pResponse.m_pResponseStream.ReadTimeout = m_iTimeoutReceiveOneBuffer;

			if (bNoBody)
			{
				// The zero-length write marks end of stream, so readers see an empty body at once.
				pResponse.m_pResponseStream.Write(new byte[0], 0, 0);
				Close();
				return pResponse;
			}

			// Synchronous path: the body is complete, or an exception has been thrown, before the
			// caller gets the response.
			if (TransmissionWarranty)
			{
				// Whole body first; ReadBody throws when it is incomplete //
				ReadBody(pResponse, true);
				return pResponse;
			}

			// A background thread does not keep the process alive. Its name is the prefix, for
			// example "CHttpWebRequest[3]".
			Thread pThread = new Thread(delegate() { ReadBody(pResponse, false); });
			pThread.IsBackground = true;
			pThread.Name = m_sDebugPrefix.Trim();
			pThread.Start();
			return pResponse;
		}
		catch (Exception e)
		{
			if (m_bDebug)
				CDebug.Write(m_sDebugPrefix + "GetResponse: " + e.Message);
			// The connection is closed before the original exception propagates unchanged.
			Close();
			throw;
		}
	}

	/// <summary>
	/// Tries each resolved address in order, skipping anything that is not IPv4 or IPv6. The first
	/// success becomes m_pSocket. If all fail, the last failure is rethrown; if none was usable, a
	/// "No address" exception is thrown.
	/// </summary>
	private void Connect(string sHost, int iPort)
	{
		IPAddress[] aAddresses;
		IPAddress pAddress;
		if (IPAddress.TryParse(sHost, out pAddress))
			aAddresses = new IPAddress[] { pAddress };
		else
			aAddresses = Dns.GetHostAddresses(sHost);
		Exception pLastException = null;
		for (int i = 0; i < aAddresses.Length; i++)
		{
			if (aAddresses[i].AddressFamily != AddressFamily.InterNetwork && aAddresses[i].AddressFamily != AddressFamily.InterNetworkV6)
				continue;
			CSocket pSocket = new CSocket(aAddresses[i].AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				if (m_bDebug)
					CDebug.Write(m_sDebugPrefix + "Connecting to " + aAddresses[i] + ":" + iPort + ".");
				IAsyncResult pResult = pSocket.m_pSocket.BeginConnect(new IPEndPoint(aAddresses[i], iPort), null, null);
				// A timeout of 0 waits without limit.
				bool bDone = m_iTimeoutConnection > 0 ? pResult.AsyncWaitHandle.WaitOne(m_iTimeoutConnection) : pResult.AsyncWaitHandle.WaitOne();
				if (!bDone)
					throw new WebException("CHttpWebRequest: Timeout connecting to " + sHost + ":" + iPort + ".", WebExceptionStatus.Timeout);
				// Throws the actual connect error, such as a refusal; the catch records it and
				// moves on to the next address.
				pSocket.m_pSocket.EndConnect(pResult);
				pSocket.m_pSocket.NoDelay = true;
				// For socket timeouts 0 means no limit, matching this class's convention.
				pSocket.m_pSocket.SendTimeout = m_iTimeoutSendHeaderAndContent > 0 ? m_iTimeoutSendHeaderAndContent : 0;
				pSocket.m_pSocket.ReceiveTimeout = m_iTimeoutReceiveOneBuffer > 0 ? m_iTimeoutReceiveOneBuffer : 0;
				m_pSocket = pSocket;
				return;
			}
			catch (Exception e)
			{
				pLastException = e;
				try
				{
					pSocket.m_pSocket.Close();
				}
				catch (Exception)
				{
				}
			}
		}
		if (pLastException != null)
			throw pLastException;
		throw new WebException("CHttpWebRequest: No address for " + sHost + ".");
	}

	private void SendAll(byte[] aBuffer, Stopwatch pWatch)
	{
		SendAll(aBuffer, 0, aBuffer.Length, pWatch);
	}

	/// <summary>
	/// The overall stopwatch is checked before and between partial socket sends. With 300000 ms
	/// configured, a send starting at 300001 ms throws. SslStream.Write takes the whole range in
	/// one call, so only plain sockets loop.
	/// </summary>
	private void SendAll(byte[] aBuffer, int iOffset, int iCount, Stopwatch pWatch)
	{
		if (m_iTimeoutSendHeaderAndContent > 0 && pWatch.ElapsedMilliseconds > m_iTimeoutSendHeaderAndContent)
			throw new WebException("CHttpWebRequest: Timeout sending the request.", WebExceptionStatus.Timeout);
		if (m_pSslStream != null)
		{
			m_pSslStream.Write(aBuffer, iOffset, iCount);
			return;
		}
		while (iCount > 0)
		{
			int iSent = m_pSocket.Send(aBuffer, iOffset, iCount, SocketFlags.None);
			if (iSent <= 0)
				throw new WebException("CHttpWebRequest: Connection closed while sending.");
			iOffset += iSent;
			iCount -= iSent;
			if (m_iTimeoutSendHeaderAndContent > 0 && iCount > 0 && pWatch.ElapsedMilliseconds > m_iTimeoutSendHeaderAndContent)
				throw new WebException("CHttpWebRequest: Timeout sending the request.", WebExceptionStatus.Timeout);
		}
	}

	/// <summary>
	/// Receives into aBuffer from index 0; 0 means the connection was closed.
	/// </summary>
	private int ReceiveSome(byte[] aBuffer)
	{
		// Read-ahead bytes come first, so body data received together with the headers precedes
		// newer socket data.
		if (m_iPendingCount > 0)
		{
			int iCount = Math.Min(m_iPendingCount, aBuffer.Length);
			Buffer.BlockCopy(m_aPending, m_iPendingOffset, aBuffer, 0, iCount);
			m_iPendingOffset += iCount;
			m_iPendingCount -= iCount;
			return iCount;
		}
		if (m_pSslStream != null)
			return m_pSslStream.Read(aBuffer, 0, aBuffer.Length);
		return m_pSocket.Receive(aBuffer, aBuffer.Length, SocketFlags.None);
	}

	/// <summary>
	/// Returns the next byte or -1 on close. When the read-ahead is empty it refills it with up to
	/// 8192 freshly received bytes.
	/// </summary>
	private int ReceiveByte()
	{
		if (m_iPendingCount == 0)
		{
			byte[] aBuffer = new byte[8192];
			int iReceived = ReceiveSome(aBuffer);
			if (iReceived <= 0)
				return -1;
			m_aPending = aBuffer;
			m_iPendingOffset = 0;
			m_iPendingCount = iReceived;
		}
		int iChar = m_aPending[m_iPendingOffset];
		m_iPendingOffset++;
		m_iPendingCount--;
		return iChar;
	}

	/// <summary>
	/// Lines end at LF and CR is dropped wherever it appears. Null means the connection closed
	/// before any byte; a partial final line is still returned.
	/// </summary>
	private string ReadLine()
	{
		StringBuilder pLine = new StringBuilder();
		while (true)
		{
			int iChar = ReceiveByte();
			if (iChar < 0)
			{
				if (pLine.Length == 0)
					return null;
				break;
			}
			if (iChar == '\n')
				break;
			if (iChar != '\r')
				pLine.Append((char)iChar);
			if (pLine.Length > 65536)
				throw new WebException("CHttpWebRequest: Header line too long.");
		}
		return pLine.ToString();
	}

	private void ReadHead(out int iStatus, out Dictionary<string, string> pHeaders)
	{
		string sStatusLine = ReadLine();
		if (sStatusLine == null)
			throw new WebException("CHttpWebRequest: Connection closed before a response was received.");
		// At most three parts, so the reason phrase keeps its spaces: "HTTP/1.1 404 Not Found"
		// gives "HTTP/1.1", "404", "Not Found".
		string[] aParts = sStatusLine.Split(new char[] { ' ' }, 3);
		if (aParts.Length < 2 || !aParts[0].StartsWith("HTTP/") || !int.TryParse(aParts[1], out iStatus))
			throw new WebException("CHttpWebRequest: Invalid status line [" + sStatusLine + "].");
		pHeaders = new Dictionary<string, string>();
		while (true)
		{
			string sLine = ReadLine();
			if (sLine == null)
				throw new WebException("CHttpWebRequest: Connection closed inside the response headers.");
			if (sLine == "")
				break;
			int iColon = sLine.IndexOf(':');
			// Lines with no colon or a leading colon are skipped.
			if (iColon <= 0)
				continue;
			// Names are lowercased so the lookups in GetResponse match any case.
			string sName = sLine.Substring(0, iColon).Trim().ToLower();
			string sValue = sLine.Substring(iColon + 1).Trim();
			// Repeated headers are joined, for example two Transfer-Encoding lines become "gzip,
			// chunked".
			if (pHeaders.ContainsKey(sName))
				pHeaders[sName] = pHeaders[sName] + ", " + sValue;
			else
				pHeaders[sName] = sValue;
		}
		if (m_bDebug)
			CDebug.Write(m_sDebugPrefix + "Response " + sStatusLine + " (" + pHeaders.Count + " headers).");
	}

	/// <summary>
	/// Copies the body into the response stream: de-chunked, up to Content-Length, or to the end
	/// of the connection. Ends with the zero-length end-of-stream write; a failure is stored in the
	/// stream and rethrown to its reader (and here too, when bThrow).
	/// </summary>
	private void ReadBody(CHttpWebResponse pResponse, bool bThrow)
	{
		CSlidingStream pStream = pResponse.m_pResponseStream;
		try
		{
			byte[] aBuffer = new byte[16384];
			if (pResponse.m_bChunked)
			{
				while (true)
				{
					string sSize = ReadLine();
					if (sSize == null)
						throw new WebException("CHttpWebRequest: Connection closed inside a chunked body.");
					// Chunk extensions are cut off, so "1A;x=y" gives 26 bytes.
					int iSemicolon = sSize.IndexOf(';');
					if (iSemicolon >= 0)
						sSize = sSize.Substring(0, iSemicolon);
					sSize = sSize.Trim();
					if (sSize == "")
						continue;
					// A non-hex size throws and lands in the catch like any other body failure.
					long iSize = Convert.ToInt64(sSize, 16);
					if (iSize == 0)
					{
						// Trailers up to the empty line //
						while (true)
						{
							string sTrailer = ReadLine();
							if (sTrailer == null || sTrailer == "")
								break;
						}
						break;
					}
					CopyBody(pStream, aBuffer, iSize);
					// The remaining part of the line after the chunk data is read and discarded,
					// so the next size line starts cleanly.
					ReadLine(); // CRLF after the chunk data
				}
			}
			else if (pResponse.m_iContentLength != null)
			{
				CopyBody(pStream, aBuffer, (long)pResponse.m_iContentLength);
			}
			else
			{
				// No length and no chunking: everything until the connection closes is the body.
				while (true)
				{
					int iReceived = ReceiveSome(aBuffer);
					if (iReceived <= 0)
						break;
					pStream.Write(aBuffer, 0, iReceived);
				}
			}
			pStream.Write(aBuffer, 0, 0);
		}
		catch (Exception e)
		{
			if (m_bDebug)
				CDebug.Write(m_sDebugPrefix + "ReadBody: " + e.Message);
			// Stored before the end-of-stream write, so a reader woken by that write finds the
			// failure.
			pStream.m_pException = e;
			try
			{
				pStream.Write(new byte[0], 0, 0);
			}
			catch (Exception)
			{
			}
			if (bThrow)
			{
				// On the synchronous path the connection is closed before rethrowing; otherwise
				// the Close below runs.
				Close();
				throw;
			}
		}
		Close();
	}

	/// <summary>
	/// Reads exactly iSize bytes. The last part uses a smaller array so ReceiveSome cannot take
	/// bytes beyond this body, such as the next chunk's framing. For example, 20000 bytes with a
	/// 16384-byte buffer reads up to 16384, then into an array of 3616.
	/// </summary>
	private void CopyBody(CSlidingStream pStream, byte[] aBuffer, long iSize)
	{
		while (iSize > 0)
		{
			byte[] aPart = iSize < aBuffer.Length ? new byte[iSize] : aBuffer;
			int iReceived = ReceiveSome(aPart);
			if (iReceived <= 0)
				throw new WebException("CHttpWebRequest: Connection closed before the whole response was received.");
			pStream.Write(aPart, 0, iReceived);
			iSize -= iReceived;
		}
	}

	/// <summary>
	/// Called from several paths, possibly more than once; each close ignores its own errors, and
	/// the SSL stream is closed before the socket.
	/// </summary>
	private void Close()
	{
		try
		{
			if (m_pSslStream != null)
				m_pSslStream.Close();
		}
		catch (Exception)
		{
		}
		try
		{
			if (m_pSocket != null)
				m_pSocket.m_pSocket.Close();
		}
		catch (Exception)
		{
		}
	}
}
