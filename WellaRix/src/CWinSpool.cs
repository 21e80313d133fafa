/*
 * Declares the Windows print spooler calls used to send raw bytes to a printer, plus TDocInfo to
 * describe the print job. A caller opens a handle with OpenPrinter, wraps its WritePrinter calls
 * in StartDocPrinter/StartPagePrinter and EndPagePrinter/EndDocPrinter, then calls ClosePrinter.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Print spooler functions for sending raw data to printers.
/// </summary>
class CWinSpool
{
    #region functions

    /// <summary>
    /// ANSI entry point with LPStr strings. SetLastError lets callers read the failure code through
    /// Marshal.GetLastWin32Error after a false return.
    /// </summary>
    [DllImport("winspool.drv", EntryPoint = "OpenPrinterA", SetLastError = true)]
    public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string sPrinter, ref IntPtr pPrinter, int iDefault);
    [DllImport("winspool.drv", SetLastError = true)]
    public static extern bool ClosePrinter(IntPtr hPrinter);
    /// <summary>
    /// TDocInfo is passed as a pointer to its fields. Its three strings match the level 1 document
    /// info layout, so iLevel is expected to be 1.
    /// </summary>
    [DllImport("winspool.drv", EntryPoint = "StartDocPrinterA", SetLastError = true)]
    public static extern bool StartDocPrinter(IntPtr pPrinter, Int32 iLevel, [In, MarshalAs(UnmanagedType.LPStruct)] TDocInfo pDocInfo);
    [DllImport("winspool.drv", SetLastError = true)]
    public static extern bool EndDocPrinter(IntPtr pPrinter);
    [DllImport("winspool.drv", SetLastError = true)]
    public static extern bool StartPagePrinter(IntPtr pPrinter);
    [DllImport("winspool.drv", SetLastError = true)]
    public static extern bool EndPagePrinter(IntPtr pPrinter);
    /// <summary>
    /// Sends iCount bytes from unmanaged memory at pData; iWritten receives how many the spooler
    /// accepted, which can be fewer.
    /// </summary>
    [DllImport("winspool.drv", SetLastError = true)]
    public static extern bool WritePrinter(IntPtr pPrinter, IntPtr pData, Int32 iCount, ref Int32 iWritten);
    [DllImport("winspool.drv", SetLastError = true)]
    public static extern int SetDefaultPrinter(string sPrinter);

    #endregion
}
/// <summary>
/// Sequential layout keeps the declared field order, which native code reads as document name,
/// output file, then data type.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public class TDocInfo
{
    [MarshalAs(UnmanagedType.LPStr)]
    public string m_pDocName;
    [MarshalAs(UnmanagedType.LPStr)]
    public string m_pOutputFile;
    [MarshalAs(UnmanagedType.LPStr)]
    public string m_pDataType;
}
