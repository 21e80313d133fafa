// Stand-in for the PC/SC smart-card reader wrapper (class CSmartCard) that CLoyaltESystem reads
// Loyalt.e cards with. The real class talks to a card reader through winscard (the SCard* imports
// in Module1); the reader is a device, and this machine has none. This stand-in has only the
// members CLoyaltESystem calls, and it answers as a workstation with no reader: ListReaders lists
// none, so a CSmartCard for any reader name is refused with "no reader" (InitializeSmartCard then
// returns false and keeps that text as m_sLastError), and a card is never inserted.
using System;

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

	public static string[] ListReaders()
	{
		// No PC/SC reader is attached.
		return new string[0];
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
	}

	// With no reader there is no card to connect to, to send a command (APDU) to or to release.
	public bool Connect()
	{
		m_sLastError = NoReader(m_sReader);
		return false;
	}

	public Response Transmit(int iClass, int iInstruction, int iParameter1, int iParameter2, byte[] aData, int iLength)
	{
		Response pResponse = new Response();
		m_sLastError = NoReader(m_sReader);
		pResponse.m_iStatus = Response.Error;
		return pResponse;
	}

	public bool Disconnect(DisconnectType iDisconnectType)
	{
		m_sLastError = NoReader(m_sReader);
		return false;
	}

	public void Die()
	{
		m_iStatus = Status.Stopped;
		CardInserted = null;
		CardRemoved = null;
	}
}
