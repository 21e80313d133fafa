using System;
using System.Runtime.InteropServices;

/// <summary>
/// Simple MAPI mail structures for Module1.MAPISendMail.
/// </summary>
class CSendMail
{
	/// <summary>
	/// Native MapiMessage; field order must match the native structure.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public class MapiMessage
	{
		public int reserved;
		public string subject;
		public string noteText;
		public string messageType;
		public string dateReceived;
		public string conversationID;
		public int flags;
		public IntPtr originator;
		public int recipCount;
		public IntPtr recips;
		public int fileCount;
		public IntPtr files;
	}

	/// <summary>
	/// Native MapiRecipDesc; recips of MapiMessage points to an array of these.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public class MapiRecipDesc
	{
		public int reserved;
		public int recipClass;
		public string name;
		public string address;
		public int eIDSize;
		public IntPtr entryID;
	}

	/// <summary>
	/// Native MapiFileDesc; files of MapiMessage points to an array of these.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public class MapiFileDesc
	{
		public int reserved;
		public int flags;
		public int position;
		public string path;
		public string name;
		public IntPtr type;
	}
}
