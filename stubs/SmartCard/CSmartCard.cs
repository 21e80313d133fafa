// Stand-in for the PC/SC smart-card reader wrapper (class CSmartCard) that CLoyaltESystem reads
// Loyalt.e cards with. The real class talks to a card reader through winscard (the SCard* imports
// in Module1); the reader is a device, and this machine has none. This stand-in has only the
// members CLoyaltESystem calls. With nothing attached it answers as a workstation with no reader:
// ListReaders lists none, so a CSmartCard for any reader name is refused with "no reader"
// (InitializeSmartCard then returns false and keeps that text as m_sLastError), and a card is
// never inserted. A test plays the device: Attach(reader) plugs a reader in, Insert(reader, memory)
// puts a memory card in it (memory: the card's bytes in hex, as READ BINARY gives them) and raises
// CardInserted on the reader's watcher thread, Remove(reader) takes it out and raises CardRemoved.
// Transmit answers READ BINARY (class FF, instruction B0, offset P1 P2, length) from the card's
// memory with the status word 9000 (6B00 past its end, 6D00 for any other instruction).
using System;
using System.Collections.Generic;
using System.Threading;

internal class CSmartCard
{
	// SCARD_SHARE_* values
	public enum ShareMode
	{
		Exclusive = 1,
		Shared = 2,
		Direct = 3
	}

	// SCARD_PROTOCOL_* values
	public enum Protocol
	{
		T0 = 1,
		T1 = 2
	}

	// SCARD_LEAVE_CARD, SCARD_RESET_CARD, SCARD_UNPOWER_CARD, SCARD_EJECT_CARD
	public enum DisconnectType
	{
		Leave = 0,
		Reset = 1,
		Unpower = 2,
		Eject = 3
	}

	// Running while the reader is watched for card insertion and removal.
	public enum Status
	{
		Stopped = 0,
		Running = 1
	}

	// Reply of Transmit: m_sData is the card's answer in hex, status word included.
	public class Response
	{
		public const int Error = -1;
		public int m_iStatus;
		public string m_sData;
	}

	public event EventHandler CardInserted;
	public event EventHandler CardRemoved;

	public string m_sReader;
	public string m_sLastError;
	public Status m_iStatus;
	public bool m_bCardInserted;

	// The readers attached (a test's Attach) with the memory of the card in each (null: empty),
	// and the CSmartCard objects watching them.
	private static readonly Dictionary<string, string> m_pReaders = new Dictionary<string, string>();
	private static readonly List<CSmartCard> m_aWatchers = new List<CSmartCard>();

	public static string[] ListReaders()
	{
		lock (m_pReaders)
			return new List<string>(m_pReaders.Keys).ToArray();
	}

	public static void Attach(string sReader)
	{
		lock (m_pReaders)
			if (!m_pReaders.ContainsKey(sReader))
				m_pReaders[sReader] = null;
	}

	public static void Insert(string sReader, string sMemory)
	{
		lock (m_pReaders)
			m_pReaders[sReader] = sMemory;
		Raise(sReader, true);
	}

	public static void Remove(string sReader)
	{
		lock (m_pReaders)
			m_pReaders[sReader] = null;
		Raise(sReader, false);
	}

	// The watchers of the reader learn of the change on their own thread, as PC/SC's status
	// change wait gives it.
	private static void Raise(string sReader, bool bInserted)
	{
		List<CSmartCard> aWatchers;
		lock (m_pReaders)
			aWatchers = m_aWatchers.FindAll(p => p.m_sReader == sReader && p.m_iStatus == Status.Running);
		foreach (CSmartCard pWatcher in aWatchers)
		{
			CSmartCard pCard = pWatcher;
			Thread pThread = new Thread(() =>
			{
				pCard.m_bCardInserted = bInserted;
				EventHandler pHandler = bInserted ? pCard.CardInserted : pCard.CardRemoved;
				if (pHandler != null)
					pHandler(pCard, EventArgs.Empty);
			});
			pThread.IsBackground = true;
			pThread.Start();
		}
	}

	private string Memory()
	{
		lock (m_pReaders)
		{
			string sMemory;
			return m_pReaders.TryGetValue(m_sReader, out sMemory) ? sMemory : null;
		}
	}

	private static string NoReader(string sReader)
	{
		return "Čitalec kartic [" + sReader + "] ni priključen.";
	}

	public CSmartCard(string sReader, ShareMode iShareMode, Protocol iProtocol, bool bStart)
	{
		if (Array.IndexOf(ListReaders(), sReader) < 0)
			throw new Exception(NoReader(sReader));
		m_sReader = sReader;
		m_iStatus = bStart ? Status.Running : Status.Stopped;
		m_bCardInserted = Memory() != null;
		lock (m_pReaders)
			m_aWatchers.Add(this);
	}

	private static string NoCard(string sReader)
	{
		return "V čitalcu kartic [" + sReader + "] ni kartice.";
	}

	// A card must be in the reader to connect to it, to send it a command (APDU) or to release it.
	public bool Connect()
	{
		if (Memory() != null)
			return true;
		m_sLastError = NoCard(m_sReader);
		return false;
	}

	public Response Transmit(int iClass, int iInstruction, int iParameter1, int iParameter2, byte[] aData, int iLength)
	{
		Response pResponse = new Response();
		string sMemory = Memory();
		if (sMemory == null)
		{
			m_sLastError = NoCard(m_sReader);
			pResponse.m_iStatus = Response.Error;
			return pResponse;
		}
		int iOffset = (iParameter1 << 8) | iParameter2;
		if (iClass != 0xFF || iInstruction != 0xB0)
			pResponse.m_sData = "6D00";
		else if ((iOffset + iLength) * 2 > sMemory.Length)
			pResponse.m_sData = "6B00";
		else
			pResponse.m_sData = sMemory.Substring(iOffset * 2, iLength * 2) + "9000";
		pResponse.m_iStatus = 0;
		return pResponse;
	}

	public bool Disconnect(DisconnectType iDisconnectType)
	{
		if (Memory() != null)
			return true;
		m_sLastError = NoCard(m_sReader);
		return false;
	}

	public void Die()
	{
		m_iStatus = Status.Stopped;
		CardInserted = null;
		CardRemoved = null;
		lock (m_pReaders)
			m_aWatchers.Remove(this);
	}
}
