using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native SCARD_IO_REQUEST of winscard.dll: the protocol and the length of this header.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
class SCardIORequest
{
	public uint dwProtocol;
	public uint cbPciLength;
};

/// <summary>
/// Native SCARD_READERSTATE of winscard.dll; field order must match the native structure.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
struct SCard_ReaderState
{
	[MarshalAs(UnmanagedType.LPTStr)]
	public string m_sReader;
	public IntPtr m_pUserData;
	public uint m_iCurrentState;
	public uint m_iEventState;
	public uint m_iAtrLength;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
	public byte[] m_aAtr;
};
