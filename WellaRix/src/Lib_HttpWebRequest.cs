using System;
using System.Net;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;

/// <summary>
/// Sliding stream.
/// </summary>
class CSlidingStream : System.IO.Stream
{
	/// <summary>
	/// Debug prefix to prepend to debug messages. Used to identify what CHttpWebRequest thread instance is sending the messages.
	/// </summary>
	public string m_sDebugPrefix;
	private object m_pWriteSyncRoot;
	private object m_pReadSyncRoot;
	private Queue<byte> m_pPendingSegments;
	private ManualResetEvent m_pDataAvailableResetEvent;
	private bool m_bEndOfStream;
	private CHttpWebRequest m_pHttpWebRequest;
	public System.Exception m_pException;
	private int p_iReadTimeout;

	/// <summary>
	/// Initiaties a new instance of a CSlidingStream class.
	/// </summary>
	/// <param name="pHttpWebRequest">HttpWebRequest instance.</param>
	public CSlidingStream(CHttpWebRequest pHttpWebRequest)
	{
		bool bOk = false;
		try
		{
			// Zero means Read waits for data without any time limit; any other value is a wait
			// limit in milliseconds.
			this.ReadTimeout = 0;
			this.m_pHttpWebRequest = pHttpWebRequest;
			this.m_pWriteSyncRoot = new object();
			this.m_pReadSyncRoot = new object();
			// Both names now refer to one lock object, so Write and Read exclude each other; the
			// separate object created for writing is dropped.
			this.m_pWriteSyncRoot = this.m_pReadSyncRoot;
			this.m_pPendingSegments = new Queue<byte>();
			this.m_pDataAvailableResetEvent = new ManualResetEvent(false);
			bOk = true;
		}
		finally
		{
			if (!bOk)
			{
				base.Dispose(true);
			}
		}
	}

	/// <summary>
	/// Gets a value indicating whether the current stream supports reading.
	/// </summary>
	public override bool CanRead
	{
		get
		{
			bool bRet = true;
			return bRet;
		}
	}

	/// <summary>
	/// Gets a value indicating whether the current stream supports seeking.
	/// </summary>
	public override bool CanSeek
	{
		get
		{
			bool bRet = false;
			return bRet;
		}
	}

	/// <summary>
	/// Gets a value indicating whether the current stream supports writing.
	/// </summary>
	public override bool CanWrite
	{
		get
		{
			bool bRet = true;
			return bRet;
		}
	}

	/// <summary>
	/// Gets the length in bytes of the stream.
	/// </summary>
	public override long Length
	{
		get
		{
			throw new Exception("Length not available.");
		}
	}

	/// <summary>
	/// Gets or sets the position within the current stream. Not supported.
	/// </summary>
	public override long Position
	{
		get
		{
			throw new Exception("Position not available.");
		}
		set
		{
			throw new Exception("Position not available.");
		}
	}

	/// <summary>
	/// Flush not available.
	/// </summary>
	public override void Flush()
	{
		throw new Exception("Flush not available.");
	}

	public override long Seek(long iOffset, System.IO.SeekOrigin iOrigin)
	{
		throw new Exception("Seek not available.");
	}

	public override void SetLength(long iValue)
	{
		throw new Exception("SetLength not available.");
	}

	/// <summary>
	/// Blocks until Write signals, or until ReadTimeout runs out, in which case it throws. It
	/// returns the bytes available up to iCount, which can be fewer than requested.
	/// </summary>
	public override int Read(byte[] aBuffer, int iOffset, int iCount)
	{
		if (CHttpWebRequest.m_bDebug)
		{
			CDebug.Write(this.m_sDebugPrefix + "CSlidingStream::Read: Requested " + iCount + " bytes. Waiting for signal.");
		}
		
		// First we wait for available data. Wait data is signaled by CSlidingStream::Write method.
		if (this.ReadTimeout == 0)
		{
			// Wait without timeout.
			this.m_pDataAvailableResetEvent.WaitOne();
		}
		else
		{
			// With timeout.
			if (!this.m_pDataAvailableResetEvent.WaitOne(this.ReadTimeout))
			{
				if (CHttpWebRequest.m_bDebug)
				{
					CDebug.Write(this.m_sDebugPrefix + "CSlidingStream::Read: Timeout waiting for data in " + this.ReadTimeout + " ms.");
				}
				// Timeout.
				throw new Exception("Timeout waiting for data.");
			}
		}

		if (CHttpWebRequest.m_bDebug)
		{
			CDebug.Write(this.m_sDebugPrefix + "CSlidingStream::Read: Received signal. Trying to get " + iCount + " bytes.");
		}

		int iRead;
		try
		{
			// We lock the read code zone because CSlidingStream::Write may be writing simultaneously. Nobody should write at the same time as somebody reads.
			Monitor.Enter(this.m_pReadSyncRoot);
			iRead = 0;
			int iToSkip = 0;
			while (true)
			{
				if (iRead == iCount) // CHttpWebResponse::GetResponseStream stream read has finished, all requested bytes has been copied into the specified buffer.
				{
					// Everything ok.
					break;
				}
				if (this.m_pPendingSegments.Count == 0) // No more bytes available to read. We will have to wait for CSlidingStream::Write to exit, and new bytes added to m_pPendingSegments queue.
				{
					// Nothing available.
					break;
				}
				// Retrieve next byte from cache queue that contains data to be send back to CHttpWebResponse::GetResponseStream stream.
				byte iChar = this.m_pPendingSegments.Dequeue();
				// Copy into output buffer, from iOffset on (XmlTextReader reads with an offset).
				aBuffer[iOffset + iRead] = iChar;
				iRead++;
			}

			if (this.m_pPendingSegments.Count == 0) // No more bytes availble. We will end up waiting in CSlidingStream::Read > m_pDataAvailableResetEvent.WaitOne() until new bytes are added to m_pPendingSegments queue.
			{
				if (iRead == 0)
				{
					// A stored exception is rethrown only after every queued byte has been handed
					// out, so data that arrived before the failure is still delivered.
					if (this.m_pException != null)
					{
						if (CHttpWebRequest.m_bDebug)
						{
							CDebug.Write(this.m_sDebugPrefix + "CSlidingStream::Read: Throwing exception.");
						}
						throw this.m_pException;
					}
					if (this.m_bEndOfStream) // Received end of stream signaled by CSlidingStream::Write when its iCount = 0.
					{
						if (CHttpWebRequest.m_bDebug)
						{
							CDebug.Write(this.m_sDebugPrefix + "CSlidingStream::Read: End of stream reached.");
						}
						// CSlidingStream::Write has signaled its end of stream.
						// Return 0 bytes read telling GZipStream that the end of stream has been reached and not to request more bytes back. This will
						// end the call to GZipStream_Decompress.  Previous bytes have had its chance to be processed before reaching here.
						Monitor.Exit(this.m_pReadSyncRoot);
						// Returning 0 is the end-of-stream answer a decompressing reader expects,
						// so it stops asking for more bytes.
						return 0;
					}
				}
				else
				{
					// At end of stream the remaining bytes are returned without clearing the
					// event, so the following call drops straight through to the zero-byte return.
					if (this.m_bEndOfStream)
					{
						if (CHttpWebRequest.m_bDebug)
						{
							if (this.m_pHttpWebRequest.AcceptGZipEncoding || this.m_pHttpWebRequest.AcceptDeflateEncoding)
							{
								CDebug.Write(this.m_sDebugPrefix + "CSlidingStream::Read: Read " + iRead + " bytes. [Compressed value]");
							}
							else
							{
								CDebug.Write(this.m_sDebugPrefix + "CSlidingStream::Read: Read " + iRead + " bytes. [" + Encoding.UTF8.GetString(aBuffer, iOffset, iRead) + "]");
							}
						}
						Monitor.Exit(this.m_pReadSyncRoot);
						return iRead;
					}

					// We have received bytes, reset signal to wait until new bytes arrive while waiting for this.m_pHttpWebRequest.ReadTimeout, if property ReadTimeout is not 0.
					this.m_pDataAvailableResetEvent.Reset(); // Request a ManualResetEvent reset, m_pDataAvailableResetEvent.WaitOne should wait for new bytes to arrive in next call.

					if (CHttpWebRequest.m_bDebug)
					{
						if (this.m_pHttpWebRequest.AcceptGZipEncoding || this.m_pHttpWebRequest.AcceptDeflateEncoding)
						{
							CDebug.Write(this.m_sDebugPrefix + "CSlidingStream::Read: Read " + iRead + " bytes. Still waiting some bytes, end of stream not reached yet. Calling Reset signal. [Compressed value]");
						}
						else
						{
							CDebug.Write(this.m_sDebugPrefix + "CSlidingStream::Read: Read " + iRead + " bytes. Still waiting some bytes, end of stream not reached yet. Calling Reset signal. [" + Encoding.UTF8.GetString(aBuffer, iOffset, iRead) + "]");
						}
					}
					// CSlidingStream::Read exits with some read bytes, and told the caller that some bytes remain to be read back from the stream.
					// So the caller (GZipStream) will call again CSlidingStream::Read with the rest of the pending bytes.
					Monitor.Exit(this.m_pReadSyncRoot);
					return iRead;
				}
			}

			Monitor.Exit(this.m_pReadSyncRoot);
		}
		catch (Exception e)
		{
			Monitor.Exit(this.m_pReadSyncRoot);
			CDebug.Debug("CSlidingStream::Read: " + e.Message + " " + e.StackTrace);
			// The original exception is kept as the inner exception so its type and stack stay
			// available to the caller.
			throw new Exception(e.Message, e);
		}
		// Reached when the request was filled but bytes remain queued; the event is left set, so
		// the next Read takes them without waiting.
		return iRead;
	}

	/// <summary>
	/// Writes a sequence of bytes to the current stream.
	/// </summary>
	/// <param name="aBuffer">Buffer that contains the byte to write.</param>
	/// <param name="iOffset">Offset.</param>
	/// <param name="iCount">Count.</param>
	public override void Write(byte[] aBuffer, int iOffset, int iCount)
	{
		try
		{
			// We lock the write code zone because CSlidingStream::Read may be reading bytes from here simultaneously. Nobody should read bytes from here at the same
			// time as somebody writes, because when somebody writes (it is called by incoming socket data), we need to signal that we have more bytes available here to
			// read them.
			Monitor.Enter(this.m_pWriteSyncRoot);
			// A zero-length write is the end-of-stream marker rather than an empty append; the
			// event is set so a waiting Read wakes up and sees the flag.
			if (iCount == 0)
			{
				// Signal end of stream in CSlidingStream::Read.
				this.m_bEndOfStream = true;
				if (CHttpWebRequest.m_bDebug)
				{
					CDebug.Write(this.m_sDebugPrefix + "CSlidingStream::Write: End of stream.");
				}
				// The lock is released on this early-return path as well, because the catch block
				// only runs when an exception is thrown.
				this.m_pDataAvailableResetEvent.Set();
				Monitor.Exit(this.m_pWriteSyncRoot);
				return;
			}
			// Bytes are queued one at a time inside the lock, so Read never sees a partly added
			// block.
			for (int iPos = iOffset; iPos < iOffset + iCount; iPos++)
			{
				byte iChar = aBuffer[iPos];
				// Add to reading queue. All bytes in this queue will be processed by CSlidingStream::Read method when CHttpWebResponse::GetResponseStream stream needs them.
				this.m_pPendingSegments.Enqueue(iChar);
			}

			// Signal bytes available in cache queue to be readed by CSlidingStream::Read. CSlidingStream::Read was waiting until we signal if using a timeout or blocked waiting otherwise.
			this.m_pDataAvailableResetEvent.Set(); // CSlidingStream::Read going to wake up and wait until we exit because its in a lock zone using same m_pReadSyncRoot object.
			Monitor.Exit(this.m_pWriteSyncRoot); // After this CSlidingStream::Read can start reading new bytes.
			return;
		}
		catch (Exception e)
		{
			Monitor.Exit(this.m_pWriteSyncRoot);
			throw e;
		}
	}

	/// <summary>
	/// Kept in a field because the base Stream does not store this value.
	/// </summary>
	public override int ReadTimeout
	{
		get
		{
			int iTimeout = this.p_iReadTimeout;
			return iTimeout;
		}
		set
		{
			this.p_iReadTimeout = value;
		}
	}
}

/// <summary>
/// Thin wrapper over Socket that adds timing and traffic logging when CHttpWebRequest.m_bDebug is
/// on.
/// </summary>
class CSocket
{
	public Socket m_pSocket;
	public CSocket(System.Net.Sockets.AddressFamily iAddressFamily, System.Net.Sockets.SocketType iSocketType, System.Net.Sockets.ProtocolType iProtocolType)
	{
		this.m_pSocket = new Socket(iAddressFamily, iSocketType, iProtocolType);
	}

	public void Connect(System.Net.EndPoint pEndPoint)
	{
		this.m_pSocket.Connect(pEndPoint);
	}
	
	public int Send(byte[] aBuffer, int iOffset, int iSize, System.Net.Sockets.SocketFlags iSocketFlags)
	{
		Stopwatch pWatch = null;
		// The stopwatch exists only in debug mode, which is why every use of it sits behind the
		// same flag.
		if (CHttpWebRequest.m_bDebug)
		{
			pWatch = new Stopwatch();
			pWatch.Start();
		}
		try
		{
			int iSent = this.m_pSocket.Send(aBuffer, iOffset, iSize, iSocketFlags);
			if (CHttpWebRequest.m_bDebug)
			{
				bool bNonPrintableFound = false;
				for (int iPos = 0; iPos < iSize; iPos++)
				{
					// Text is logged only when every byte is printable ASCII (32 to 126);
					// otherwise only the byte count and timing are written.
					if (aBuffer[iPos] < 32 || aBuffer[iPos] > 126)
					{
						bNonPrintableFound = true;
						break;
					}
				}
				string sBufferText = null;
				if (!bNonPrintableFound)
				{
					sBufferText = " Buffer [" + Encoding.UTF8.GetString(aBuffer, iOffset, iSize) + "]";
				}
				CDebug.Write("CSocket::Send: Sent " + iSent + " bytes in " + pWatch.ElapsedMilliseconds + "ms." + sBufferText);
				// A short send is only logged here; the count is still returned, and the caller
				// must send the rest.
				if (iSent != iSize)
				{
					CDebug.Write("CHttpWebRequest: Error, requested to send " + iSize + " bytes, but sent only " + iSent + " bytes.");
				}
			}
			return iSent;
		}
		catch (Exception e)
		{
			if (CHttpWebRequest.m_bDebug)
			{
				pWatch.Stop();
				CDebug.Write("CSocket::Send: Error sending " + iSize + " in " + pWatch.ElapsedMilliseconds + "ms.");
			}
			throw e;
		}

	}
	
	public int Receive(byte[] aBuffer, int iSize, System.Net.Sockets.SocketFlags iSocketFlags)
	{
		Stopwatch pWatch = null;
		if (CHttpWebRequest.m_bDebug)
		{
			pWatch = new Stopwatch();
			pWatch.Start();
		}
		// A zero or negative size returns 0 without touching the socket.
		if (iSize > 0)
		{
			try
			{
				// Data is always written from index 0 of the buffer, since this method takes no
				// offset.
				int iReceived = this.m_pSocket.Receive(aBuffer, 0, iSize, iSocketFlags);
				if (CHttpWebRequest.m_bDebug)
				{
					pWatch.Stop();
					bool bNonPrintableFound = false;
					for (int iPos = 0; iPos < iReceived; iPos++)
					{
						// For received data only control bytes count as non-printable, with line
						// feed and carriage return allowed, so HTTP header lines still get logged;
						// bytes above 126 are allowed here, unlike in Send.
						if (aBuffer[iPos] < 32 && aBuffer[iPos] != 10 && aBuffer[iPos] != 13)
						{
							bNonPrintableFound = true;
							break;
						}
					}

					string sBufferText = null;
					if (!bNonPrintableFound)
					{
						sBufferText = " Buffer [" + Encoding.UTF8.GetString(aBuffer, 0, iReceived) + "]";
					}
				
					string sSingleText = null;
					if (iReceived == 1)
					{
						// With a single byte its numeric value is logged, which helps when that
						// byte is a control character.
						sSingleText = " Ascii [" + aBuffer[0].ToString() + "]";
					}
					CDebug.Write("CSocket::Receive: Received " + iReceived + " bytes in " + pWatch.ElapsedMilliseconds + "ms." + sSingleText + sBufferText);
				}
				return iReceived;
			}
			catch (Exception e)
			{
				if (CHttpWebRequest.m_bDebug)
				{
					pWatch.Stop();
					CDebug.Write("CSocket::Receive: Error receiving " + iSize + " bytes in " + pWatch.ElapsedMilliseconds + "ms.");
				}
				throw e;
			}
		}
		else
		{
			return 0;
		}
	
	}
}

/// <summary>
/// Http web response.
/// </summary>
class CHttpWebResponse : IDisposable
{
	public CSlidingStream m_pResponseStream;
	public string m_sContentType;
	public string m_sContentEncoding;
	public ValueType m_iContentLength;
	public bool m_bChunked;
	public bool m_bGZipEncoding;
	public bool m_bDeflateEncoding;

	/// <summary>
	/// Initiates a new instance of a CHttpWebResponse class.
	/// </summary>
	public CHttpWebResponse()
	{
		// Starts as an empty string so ContentEncoding.ToLower in GetResponseStream does not fail
		// when the server sends no encoding.
		this.m_sContentEncoding = "";
	}

	/// <summary>
	/// Gets the MIME cotent type of the response stream.
	/// </summary>
	public string ContentType
	{
		get
		{
			string sRet = this.m_sContentType;
			return sRet;
		}
	}

	/// <summary>
	/// Gets the method that is used to encode the body of the response.
	/// </summary>
	public string ContentEncoding
	{
		get
		{
			string sRet = this.m_sContentEncoding;
			return sRet;
		}
	}

	public Stream GetResponseStream()
	{
		// Null means no body stream was attached to this response, which is reported as an error
		// instead of returning null.
		if (this.m_pResponseStream == null)
		{
			string sError = "CHttpWebResponse::GetResponseStream: No data received from remote server.";
			if (CHttpWebRequest.m_bDebug)
			{
				CDebug.Write(sError);
			}
			throw new Exception(sError);
		}
		// The match ignores case and looks for a substring, and gzip is checked before deflate; a
		// header naming both is treated as gzip.
		if (this.ContentEncoding.ToLower().Contains("gzip"))
		{
			// leaveOpen is true, so disposing the decompressing stream leaves the sliding stream
			// open.
			System.IO.Stream pRetStream = new GZipStream(this.m_pResponseStream, CompressionMode.Decompress, true); // Create a new stream with incoming socket bytes to decompress.
			return pRetStream;
		}
		if (this.ContentEncoding.ToLower().Contains("deflate"))
		{
			System.IO.Stream pRetStream = new DeflateStream(this.m_pResponseStream, CompressionMode.Decompress, true); // Create a new stream with incoming socket bytes to decompress.
			return pRetStream;
		}
		// No recognised encoding, so the raw bytes are returned as received.
		return this.m_pResponseStream;
	}

	protected virtual void Dispose(bool isDisposing)
	{
	}

	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}
}
