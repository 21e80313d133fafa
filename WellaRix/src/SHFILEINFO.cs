/*
 * Mirrors the Win32 SHFILEINFO layout field by field, so the shell can fill in an icon, attributes
 * and names.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
class SHFILEINFO
{
	public IntPtr hIcon;
	public Int32 iIcon;
	public uint dwAttributes;

	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
	public String szDisplayName;

	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
	public String szTypeName;
};
