/*
 * Program entry point plus Win32 interop declarations and small string and number helpers. Main
 * forwards to CManager.Main. If an exception escapes it, Main logs, mails and shows the report
 * through CDebug, then returns 0. The helpers check or extract runs of digits in a string, build
 * tab indentation, take the remainder of a long digit string, and map a matched letter to a
 * number.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System;
using System.ServiceProcess;
using System.Xml.XPath;
using System.Text;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Management;
internal class Module1
{
    // Win32 constants for GetScrollPos/SetScrollPos (vertical bar) and the left-button double
    // click message.
    public const int SB_VERT = 1;
    public const int WM_LBUTTONDBLCLK = 0x0203;

    /// <summary>
    /// LoadLibrary returns the module handle as an int here, and GetProcAddress and FreeLibrary
    /// take it back as an int.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", SetLastError = true)]
    public static extern int LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpLibFileName);

    [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", SetLastError = true)]
    public static extern IntPtr GetProcAddress(int hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);

    [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true)]
    public static extern bool FreeLibrary(int hModule);

    [DllImport("MAPI32.DLL", EntryPoint = "MAPISendMail")]
    public static extern int MAPISendMail(IntPtr sess, IntPtr hwnd, CSendMail.MapiMessage message, int flg, int rsv);

    [DllImport("winscard.dll", EntryPoint = "SCardListReaders", SetLastError = true)]
    public static extern int SCardListReaders(uint hContext, [MarshalAs(UnmanagedType.LPTStr)] string mszGroups, IntPtr mszReaders, ref uint pcchReaders);

    [DllImport("winscard.dll", EntryPoint = "SCardReleaseContext", SetLastError = true)]
    public static extern int SCardReleaseContext(uint hContext);

    [DllImport("winscard.dll", EntryPoint = "SCardDisconnect", SetLastError = true)]
    public static extern int SCardDisconnect(uint hCard, uint dwDisposition);

    /// <summary>
    /// SCardConnect and SCardEstablishContext take IntPtr for their output values, so callers must
    /// pass unmanaged memory and read the result from it.
    /// </summary>
    [DllImport("winscard.dll", EntryPoint = "SCardConnect", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern int SCardConnect(uint hContext, [MarshalAs(UnmanagedType.LPTStr)] string szReader, uint dwShareMode, uint dwPreferredProtocols, IntPtr phCard, IntPtr pdwActiveProtocol);

    [DllImport("winscard.dll", EntryPoint = "SCardTransmit", SetLastError = true)]
    public static extern int SCardTransmit(uint hCard, [In] SCardIORequest pioSendPci, byte[] pbSendBuffer, uint cbSendLength, IntPtr pioRecvPci, [Out] byte[] pbRecvBuffer, ref uint pcbRecvLength);

    [DllImport("winscard.dll", EntryPoint = "SCardGetStatusChange", SetLastError = true)]
    public static extern int SCardGetStatusChange(uint hContext, uint dwTimeout, [In, Out] SCard_ReaderState[] rgReaderStates, uint cReaders);

    [DllImport("winscard.dll", EntryPoint = "SCardEstablishContext", SetLastError = true)]
    public static extern int SCardEstablishContext(uint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, IntPtr phContext);

    [DllImport("user32.dll", EntryPoint = "SendInput")]
    public static extern int SendInput(uint nInputs, IntPtr pInputs, int cbSize);

    [DllImport("user32.dll", EntryPoint = "GetKeyState", ExactSpelling = true, CharSet = CharSet.Auto)]
    public static extern short GetKeyState(int keyCode);

    [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
    public static extern int FindWindow(string className, string windowText);

    [DllImport("user32.dll", EntryPoint = "ShowWindow", SetLastError = true)]
    public static extern int ShowWindow(int hwnd, int command);

    [DllImport("user32.dll", EntryPoint = "SetScrollPos")]
    public static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);

    [DllImport("user32.dll", EntryPoint = "GetScrollPos", CharSet = CharSet.Auto)]
    public static extern int GetScrollPos(int hWnd, int nBar);

    [DllImport("kernel32.dll", EntryPoint = "GetConsoleWindow")]
    public static extern IntPtr GetConsoleWindow();

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("kernel32.dll", EntryPoint = "AllocConsole", SetLastError = true)]
    public static extern bool AllocConsole();

    [DllImport("user32.dll", EntryPoint = "SetActiveWindow", SetLastError = true)]
    public static extern int SetActiveWindow(IntPtr hwnd);

    /// <summary>
    /// ShowWindow has three overloads that differ in parameter types; all map to the same user32
    /// entry point.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "ShowWindow", SetLastError = true)]
    public static extern bool ShowWindow(IntPtr hWnd, ShowWindowEnum flags);

    [DllImport("user32.dll", EntryPoint = "SwitchToThisWindow", SetLastError = true)]
    public static extern int SwitchToThisWindow(IntPtr hwnd, bool byAltTab);

    [DllImport("shell32.dll", EntryPoint = "SHGetFileInfo", CharSet = CharSet.Auto)]
    public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, [Out] SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

    /// <summary>
    /// Checks whether the mini characters starting at 1-based position i of chaine are all digits,
    /// scanning from the last one back. It returns -1 when they are. Otherwise it returns 0 or
    /// more: the offset from i of the non-digit found, or mini-1 when the run would pass the end.
    /// With chaine "AB1234", i 3 and mini 4, the scan reads '4', '3', '2', '1' and returns -1.
    /// </summary>
    internal static int Code128ToTTF_Testnum(int mini, string chaine, int i)
    {
        mini--;
        bool bNonDigit;
        if (i + mini <= chaine.Length)
        {
            bNonDigit = false;
            while (mini >= 0 && !bNonDigit)
            {
                if (chaine[i + mini - 1] < '0' || chaine[i + mini - 1] > '9')
                {
                    bNonDigit = true;
                    mini++;
                }

                mini--;
            }
        }

        int iResult = mini;
        return iResult;
    }

    /// <summary>
    /// Parses the leading run of characters accepted by CValidators.IsInteger, so "12AB" gives 12.
    /// int.Parse throws FormatException when no leading character is accepted, and
    /// OverflowException past the int range.
    /// </summary>
    internal static int Code128ToTTF_Myval(string chaine)
    {
        int iPosition = 1;
        string sDigits = "";
        while (iPosition <= chaine.Length && CValidators.IsInteger(chaine.Substring(iPosition - 1, 1), false))
        {
            sDigits += chaine.Substring(iPosition - 1, 1);
            iPosition++;
        }

        int iValue = int.Parse(sDigits);
        return iValue;
    }

    /// <summary>
    /// Zero or a negative count gives an empty string.
    /// </summary>
    internal static string Tabs(int iTabs)
    {
        StringBuilder stringBuilder = new StringBuilder();
        int iIndex = 0;
        while (iIndex < iTabs)
        {
            stringBuilder.Append("\t");
            iIndex++;
        }

        string sTabs = stringBuilder.ToString();
        return sTabs;
    }

    /// <summary>
    /// Remainder of a decimal digit string divided by iModBy, taken digit by digit so numbers
    /// longer than an int still work. With "1234" and 97 the running value goes 1, 12, 123 (reduced
    /// to 26), 264 (reduced to 70), and 70 is returned. An empty string gives 0, a non-digit makes
    /// int.Parse throw, and iModBy*10+9 must fit in an int.
    /// </summary>
    internal static int LargeIntegerMod(string sNumberString, int iModBy)
    {
        int iRemainder = 0;
        int iIndex = -1;
        while (iIndex < sNumberString.Length - 1)
        {
            iIndex++;
            iRemainder = iRemainder * 10 + int.Parse(sNumberString.Substring(iIndex, 1));
            if (iRemainder / iModBy < 1 && iIndex == sNumberString.Length - 1)
            {
                int iLastRemainder = iRemainder;
                return iLastRemainder;
            }

            if (iRemainder / iModBy < 1)
            {
                continue;
            }

            iRemainder %= iModBy;
        }

        int iResult = iRemainder;
        return iResult;
    }

    internal static string ValidIbanMatchEvaluator(Match pMatch)
    {
        // Subtracts '7' from the first character of the match, so 'A' becomes 10 and 'Z' 35,
        // returned as text.
        string sValue = (pMatch.Value[0] - '7').ToString();
        return sValue;
    }

    /// <summary>
    /// STAThread runs the main thread in a single-threaded COM apartment.
    /// </summary>
    [STAThread]
    internal static int Main(string[] aArgs)
    {
        string sMessage;
        try
        {
            return CManager.Main(aArgs);
        }
        catch (Exception ex)
        {
            // Exceptions escaping CManager.Main are logged, written to the debug file, mailed and
            // shown as an error, after which the method returns 0.
            sMessage = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

        return 0;
    }
}
