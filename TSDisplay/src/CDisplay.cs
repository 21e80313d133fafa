/*
 * Sends raw bytes to a customer display over one of two transports chosen at Initialize: a serial
 * port opened at 9600 baud, 8 data bits, no parity and one stop bit, or a native driver library
 * whose three exports are bound as stdcall delegates. Initialize must run first, because Display
 * branches on the stored type and uses the port or delegates it created. Each failure is recorded
 * in m_sLastError, and a method returns false rather than throwing. Die undoes whatever Initialize
 * managed to acquire and may be called at any point.
 */
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;

//================================================================================================================================
//===                                                               *** Customer display class wrapper.
//================================================================================================================================
internal partial class CDisplay
{
    //==========================  EXPORTED GLOBAL ENUMS
    public enum Type
    {
        /// <summary>
        /// Zero is the default of m_eType, so a display that was never initialized falls through
        /// both branches of Display and reports that it is not initialized.
        /// </summary>
        Unknown = 0,
        PosiflexPD = 1,
        PartnerCD7220 = 2
    };

    //========================  DRIVER (PosiflexPD driver library exports)
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int OpenUSBpd();
    /// <summary>
    /// Display treats a nonzero return from this export as accepted content and zero as refused.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int WritePD(byte[] aData, int iLength);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int CloseUSBpd();

    //======================== ATTRIBUTES /* public attributes */
    public string m_sLastError = null;

    //=========================  ATTRIBUTES /* private attributes */
    private Type m_eType = Type.Unknown;
    private SerialPort m_pSerialPort = null; // PartnerCD7220
    /// <summary>
    /// A value of 0 means no library is loaded; Die uses this to decide whether to close and free
    /// it.
    /// </summary>
    private int m_iDriver = 0; // PosiflexPD driver library handle
    private WritePD m_pWritePD = null;
    /// <summary>
    /// Die calls this stored delegate before freeing the library; the open delegate is kept only as
    /// a local because it is needed just once.
    /// </summary>
    private CloseUSBpd m_pCloseUSBpd = null;

    /// <summary>
    /// The type is stored before anything can fail, and the driver path uses only sDriver. The
    /// serial path needs only sPortName, which the driver path puts into its error text.
    /// </summary>
    public bool Initialize(string sPortName, Type eType, string sDriver, int iColumns, int iRows)
    {
        m_eType = eType;
        try
        {
            if (eType == Type.PartnerCD7220)
            {
                m_pSerialPort = new SerialPort(sPortName, 9600, Parity.None, 8, StopBits.One);
                // With a one-second write timeout, a stalled port makes Display throw after about
                // a second instead of blocking; Display catches that and returns false.
                m_pSerialPort.WriteTimeout = 1000;
                m_pSerialPort.Open();
                return true;
            }
            if (eType == Type.PosiflexPD)
            {
                m_iDriver = Module.LoadLibrary(sDriver);
                if (m_iDriver == 0)
                {
                    m_sLastError = "CDisplay::Initialize: Unable to load driver " + sDriver + ".";
                    return false;
                }
                // GetFunction throws when an export is absent, which reaches the catch below;
                // there Die frees the library that was just loaded.
                OpenUSBpd pOpen = (OpenUSBpd)GetFunction("OpenUSBpd", typeof(OpenUSBpd));
                m_pWritePD = (WritePD)GetFunction("WritePD", typeof(WritePD));
                m_pCloseUSBpd = (CloseUSBpd)GetFunction("CloseUSBpd", typeof(CloseUSBpd));
                // A zero result from the open export is failure; Die then calls the close export
                // and frees the library before false is returned.
                if (pOpen() == 0)
                {
                    m_sLastError = "CDisplay::Initialize: Unable to open display on " + sPortName + ".";
                    Die();
                    return false;
                }
                return true;
            }
            // Any other type, including Unknown, drops through to the final return false with this
            // message.
            m_sLastError = "CDisplay::Initialize: Unknown display type.";
        }
        catch (Exception e)
        {
            m_sLastError = "CDisplay::Initialize: Unable to open display on " + sPortName + ". [" + e.Message + "]";
            CDebug.Debug(m_sLastError);
            Die();
        }
        return false;
    }

    /// <summary>
    /// Resolves an export of the loaded library, so m_iDriver must already hold a handle. It throws
    /// rather than returning null, which lets Initialize handle every missing export in its one
    /// catch block.
    /// </summary>
    private Delegate GetFunction(string sName, System.Type pType)
    {
        IntPtr pFunction = Module.GetProcAddress(m_iDriver, sName);
        if (pFunction == IntPtr.Zero)
            throw new Exception("Function " + sName + " not found in driver.");
        return Marshal.GetDelegateForFunctionPointer(pFunction, pType);
    }

    /// <summary>
    /// Writes aContent unchanged, so any control sequences the display understands must already be
    /// in the bytes. A timeout or a null array ends in the catch, which sets m_sLastError and
    /// returns false.
    /// </summary>
    public bool Display(byte[] aContent)
    {
        try
        {
            if (m_eType == Type.PartnerCD7220)
            {
                m_pSerialPort.Write(aContent, 0, aContent.Length);
                return true;
            }
            if (m_eType == Type.PosiflexPD)
            {
                if (m_pWritePD(aContent, aContent.Length) != 0)
                    return true;
                m_sLastError = "CDisplay::Display: Driver refused the content.";
                return false;
            }
            m_sLastError = "CDisplay::Display: Display is not initialized.";
        }
        catch (Exception e)
        {
            m_sLastError = "CDisplay::Display: Unable to write to display. [" + e.Message + "]";
            CDebug.Debug(m_sLastError);
        }
        return false;
    }

    /// <summary>
    /// Runs first in Die. If no part of the class gives this partial method a body, the language
    /// drops the call.
    /// </summary>
    partial void OnDie(); // the client's own release (CDisplay.Client.cs)

    /// <summary>
    /// Every resource is checked before it is released and its field is then reset, so a second
    /// call releases nothing new.
    /// </summary>
    public void Die()
    {
        try
        {
            OnDie();
            if (m_pSerialPort != null)
            {
                if (m_pSerialPort.IsOpen)
                    m_pSerialPort.Close();
                m_pSerialPort = null;
            }
            if (m_iDriver != 0)
            {
                // The close export is called before FreeLibrary because the delegate points into
                // the library's code, which is unloaded afterwards.
                if (m_pCloseUSBpd != null)
                    m_pCloseUSBpd();
                Module.FreeLibrary(m_iDriver);
                m_iDriver = 0;
            }
        }
        catch (Exception e)
        {
            CDebug.Debug("CDisplay::Die: " + e.Message);
        }
        // These are cleared outside the try, so stale delegates into a freed library are dropped
        // even when closing threw.
        m_pWritePD = null;
        m_pCloseUSBpd = null;
    }
}
