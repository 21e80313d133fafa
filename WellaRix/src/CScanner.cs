using System;
using System.Collections;
using System.IO.Ports;
using System.Windows.Forms;

//================================================================================================================================
//===                                                               *** Scanner class wrapper.
//================================================================================================================================
internal partial class CScanner : IMessageFilter
{
    //=======================  CONSTANTS

    public const int WM_KEYDOWN = 0x0100;
    public const int WM_KEYUP = 0x0101;
    public const int WM_CHAR = 0x0102;
    public const int VK_ENTER = 0x0D;


    /// <summary>
    /// Timeouts are in milliseconds and are read only when a serial port is set up, so changing
    /// them affects only scanners initialized afterwards.
    /// </summary>
    public static int
        ReadTimeout = 1000; // read from serial timeout (millisecond).
    public static int
        WriteTimeout = 1000; // write to serial timeout (millisecond).
    /// <summary>
    /// Stored in m_iWaitTime when Initialize is given a null wait time; 200 means 200 ms.
    /// </summary>
    public static int
        DefaultWaitTime = 200; // After scanning, wait this time before another scan, 0 to disable (millisecond).
    public static int
        DefaultBaudRate = 9600; // default bit rate.
    public static int
        DefaultDataBits = 8; // default data bits length.
    /// <summary>
    /// Prefix and suffix are single bytes that frame a packet; Initialize takes them as boxed
    /// values where null means no framing.
    /// </summary>
    public static int
        DefaultPrefix = 2; // default prefix to wait for scanner packet. maybe nothing.
    public static int
        DefaultSuffix = 3; // default suffix to wait for the scanner packet. maybe nothing.

    public static Parity
        DefaultParity = Parity.None;

    public static Handshake
        DefaultHandshake = Handshake.None;

    public static StopBits
        DefaultStopBits = StopBits.One;

    //=======================  SDK
    public interface BarcodeTranslator
    {
        string Translate(string sBarcode);
    }

    //========================  CALLBACKS
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public delegate bool ScannerDelegate(CScanner pScanner, string sBarcode, string sOriginalBuffer);

    //==========================  EXPORTED GLOBAL ENUMS
    public enum ScannerType// everything needed to identify the scanning device type
    {
        Serial = 1,
        Keyboard = 2,
    };


    //======================== ATTRIBUTES /* public attributes */
    public bool m_bDebug;


    //=========================  ATTRIBUTES /* private attributes */
    private bool m_bEventsDisabled; // disable the firing event, useful when scanner is asking for something and then we want to release it when we are done...
    private ScannerType m_iType; // scanner type.
    private SerialPort m_pSerialPort; // serial port object.
    private string p_sPortName; // serial port to can write and read from. i.e. COM3, COM4 .. etc..
    private string m_sBuffer; // incomming data from the serial.

    private string m_sOriginalBuffer; // last input buffer, before any translation (so e.g. we can use its original barcode anywhere, see CRfidDevice OnCardScanned event).

    /// <summary>
    /// Holds a boxed DateTime, set on initialization and on each simulated scan.
    /// </summary>
    private ValueType m_pLastRead; // last barcode/rfid arrival time.

    private ValueType m_iPrefix;
    private ValueType m_iSuffix; // staffix and suffix of packet.
    private int p_iDestination; // any special value to use it with the ScannerEvent method?

    private int m_iWaitTime; // wait time before another scan.

    /// <summary>
    /// Keys are the handler delegates and values are unused; a Hashtable keeps each handler once,
    /// but its iteration order is not registration order.
    /// </summary>
    private Hashtable m_pDelegates;
    // the application that will handle events, a simple delegate for each barcode, application of cs usage of delegate, e.g. first program the recall of barcode1 app to take actions,
    // then barcode2 then all three.

    //======================= SIMULATION VARIABLES
    private bool m_bSimulator; // pretend the scanner is on and manually calling OnDataReceived.
    private BarcodeTranslator
        m_pBarcodeTranslator; // change the scanned barcode number i.e. for use it in mifare class exaample only at the moment... it should works with all other kind of barcodes, needs some check first...


    //==========================================================================
    //=== Constructor
    //==========================================================================
    public CScanner()
    {
        // Initialize hashtable.
        m_pDelegates = new Hashtable();
        m_bSimulator = false;
    }

    //==========================================================================
    //=== Public properties
    //==========================================================================
    public int m_iDestination
    {
        get
        {
            int iValue = p_iDestination;
            return iValue;
        }
    }

    public string m_sPortName
    {
        get
        {
            string iValue = p_sPortName;
            return iValue;
        }
    }

    //==========================================================================
    //=== Public functions
    //==========================================================================
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public bool Initialize(int iDestination, BarcodeTranslator pBarcodeTranslator, ValueType iPrefix, ValueType iSuffix,
                           ValueType iWaitTime,
                           [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
                           bool bSimulator)
    {
        m_bSimulator = bSimulator;
        // Stored as boxed bytes, whatever integer type the caller boxed, for the (byte) unboxing
        // where they are read.
        m_iPrefix = (iPrefix == null) ? null : (ValueType)Convert.ToByte(iPrefix);
        m_iSuffix = (iSuffix == null) ? null : (ValueType)Convert.ToByte(iSuffix);
        m_iType = ScannerType.Keyboard;
        // A non-null wait time must box an int, or the unboxing cast throws InvalidCastException.
        m_iWaitTime = (iWaitTime == null) ? DefaultWaitTime : (int)iWaitTime;
        m_pLastRead = DateTime.Now;
        p_iDestination = iDestination;
        m_pBarcodeTranslator = pBarcodeTranslator;
        // Keyboard mode has no port, so m_sPortName reads null.
        p_sPortName = null;

        // Initialize debug.
        if (m_bDebug && !(CDebug.m_bInitialized))
            CDebug.Initialize(AppDomain.CurrentDomain.BaseDirectory + "/debug.txt");

        // Initialize keyboard scanner.
        // Windows hook for keyboard events (scanner is keyboard in case of no-serial-communication scenario):
        Application.AddMessageFilter(this);

        return true;
    }

    //======================================
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public bool Initialize(int iDestination, BarcodeTranslator pBarcodeTranslator, string sPortName, int iBaudRate,
                           int iDataBits, Parity pParity, Handshake pHandshake, StopBits pStopBits, ValueType iWaitTime,
                           ValueType iPrefix, ValueType iSuffix,
                           [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
                           bool bSimulator)
    {
        // Serial mode returns false if setting up or opening the port fails. No event handlers are
        // attached in that case, and the port object stays unopened.
        p_sPortName = sPortName;
        m_bSimulator = bSimulator;
        // Stored as boxed bytes, whatever integer type the caller boxed, for the (byte) unboxing
        // where they are read.
        m_iPrefix = (iPrefix == null) ? null : (ValueType)Convert.ToByte(iPrefix);
        m_iSuffix = (iSuffix == null) ? null : (ValueType)Convert.ToByte(iSuffix);
        m_sBuffer = null;
        m_iType = ScannerType.Serial;
        m_iWaitTime = (iWaitTime == null) ? DefaultWaitTime : (int)iWaitTime;
        m_pLastRead = DateTime.Now;
        p_iDestination = iDestination;
        m_pBarcodeTranslator = pBarcodeTranslator;

        // Initialize serial communications.
        if (!m_bSimulator)
            m_pSerialPort = new SerialPort();

        // Initialize debug.
        if (m_bDebug && !(CDebug.m_bInitialized))
            CDebug.Initialize(AppDomain.CurrentDomain.BaseDirectory + "/debug.txt");

        try
        {
            if (!m_bSimulator)
            {
                m_pSerialPort.PortName = sPortName;
                m_pSerialPort.BaudRate = iBaudRate;
                m_pSerialPort.ReadTimeout = ReadTimeout;
                m_pSerialPort.WriteTimeout = WriteTimeout;
                m_pSerialPort.DataBits = iDataBits;
                m_pSerialPort.Parity = pParity;
                m_pSerialPort.Handshake = pHandshake;
                m_pSerialPort.StopBits = pStopBits;
                m_pSerialPort.DtrEnable = false;

                // Marlin.V5670 5D9E01 dependent, important: without RTS the board does not allow
                // any bidirectional messaging through serial.
                m_pSerialPort.RtsEnable = true;
            }
        }
        catch (Exception)
        {
            return false;
        }

        // Open runs only after every setting is applied, because some settings cannot change what
        // an already opened port is doing.
        try
        {
            if (!m_bSimulator)
                m_pSerialPort.Open();
        }
        catch (Exception)
        {
            return false;
        }

        // Windows serial port events:
        if (!m_bSimulator)
        {
            // Handlers are attached only after Open succeeds, so a failed initialization never
            // raises events.
            m_pSerialPort.DataReceived += OnDataReceived;
            m_pSerialPort.ErrorReceived += OnErrorReceived;
        }

        return true;
    }

    //======================================
    public void Die()
    {
        // Handlers are cleared first, so no barcode is dispatched while the scanner is being torn
        // down.
        m_pDelegates.Clear();
        switch (m_iType)
        {
            case ScannerType.Serial:
                try
                {
                    if (!m_bSimulator)
                        m_pSerialPort.Close();
                }
                catch (Exception) { }

                break;

            case ScannerType.Keyboard:
                Application.RemoveMessageFilter(this);
                break;
        }
    }

    //======================================
    public void AddDelegate(ScannerDelegate pDelegate)
    {
        // Adding the same delegate twice has no effect, because delegates with the same target and
        // method compare equal as keys.
        if (m_pDelegates[pDelegate] == null)
            m_pDelegates[pDelegate] = (true);
    }

    //======================================
    public void RemoveDelegate(ScannerDelegate pDelegate)
    {
        if (m_pDelegates.ContainsKey(pDelegate))
            m_pDelegates.Remove(pDelegate);
    }

    //======================================
    public void Simulate(string sBarcode)
    {
        m_pLastRead = DateTime.Now;

        // Add prefix and suffix.
        if (m_iPrefix != null)
            sBarcode = (char)(byte)m_iPrefix + sBarcode;

        if (m_iSuffix != null)
            sBarcode = sBarcode + (char)(byte)m_iSuffix;

        // Send barcode.
        switch (m_iType)
        {
            case ScannerType.Keyboard:
                SendKeys.SendWait(sBarcode);
                break;

            case ScannerType.Serial:
                m_sBuffer = sBarcode;
                // In serial mode both arguments are null, so OnDataReceived must cope with a null
                // sender and null event data.
                OnDataReceived(null, null);
                break;
        }
    }

    //======================================
    // Keyboard scanner: the scanner types its packet like a keyboard. A packet starts with the
    // prefix character, so without a prefix nothing is taken and the scanner simply types into the
    // focused field. From the prefix on, characters go to the buffer instead of the window, up to
    // the suffix (or Enter when there is no suffix), and the buffer is then read as a barcode.
    // Only WM_CHAR is taken: WM_KEYDOWN has to pass, because the character is made from it.
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public bool PreFilterMessage(ref Message m)
    {
        if (m.Msg != WM_CHAR)
            return false;

        char c = (char)m.WParam.ToInt32();
        DateTime pNow = DateTime.Now;

        // A packet not finished within the wait time is dropped: the scanner sends it at once,
        // so a late character is someone typing.
        if (m_sBuffer != null && m_iWaitTime > 0 && (pNow - (DateTime)m_pLastRead).TotalMilliseconds > m_iWaitTime)
        {
            string sReport = "CScanner: Packet not finished in time, dropping [" + m_sBuffer + "].";
            CDebug.Debug(sReport);

            if (m_bDebug)
                CDebug.Write(sReport);

            m_sBuffer = null;
        }

        if (m_sBuffer == null)
        {
            if (m_iPrefix == null || c != (char)(byte)m_iPrefix)
                return false;
            m_sBuffer = "";
        }

        m_pLastRead = pNow;
        m_sBuffer += c;

        if ((m_iSuffix != null && c == (char)(byte)m_iSuffix) || (m_iSuffix == null && c == VK_ENTER))
            OnDataReceived(this, null);

        return true;
    }

    //======================================
    //=== Private methods
    //======================================
    private string BufferToBarcode(string sBuffer)
    {
        int i;
        string sReport;
        string sReportPrefix;
        string sReportSuffix;
        string sReportChr10;
        string sReportChr13;
        if (sBuffer == null)
            return null;
        sReport = "CScanner: Got buffer [" + sBuffer + "].";
        CDebug.Debug(sReport);

        if (m_bDebug)
            CDebug.Write(sReport);

        // Check prefix.
        if (m_iPrefix != null)
        {
            sReportPrefix = "CScanner: Using prefix.";
            CDebug.Debug(sReportPrefix);

            if (m_bDebug)
                CDebug.Write(sReportPrefix);

            if (sBuffer.Length < 1)
            {
                sReport = "CScanner: We havent got the whole packet yet. Still waiting.";
                CDebug.Debug(sReport);

                if (m_bDebug)
                    CDebug.Write(sReport);

                return null;
            }
            // Only the first character is checked. Data in front of the prefix makes the whole
            // buffer rejected, not skipped.
            if (sBuffer[0] != (byte)m_iPrefix)
            {
                sReport = "CScanner: Wrong prefix.";
                CDebug.Debug(sReport);

                if (m_bDebug)
                    CDebug.Write(sReport);

                return null;
            }
            sBuffer = sBuffer.Substring(1);
        }

        // Check suffix.
        if (m_iSuffix != null)
        {
            sReportSuffix = "CScanner: Using suffix.";
            CDebug.Debug(sReportSuffix);

            if (m_bDebug)
                CDebug.Write(sReportSuffix);

            if (sBuffer.Length < 1)
            {
                sReport = "CScanner: We have not received the whole package yet. Still waiting.";
                CDebug.Debug(sReport);

                if (m_bDebug)
                    CDebug.Write(sReport);

                return null;
            }
            int iIndex = sBuffer.IndexOf((char)(byte)m_iSuffix);
            if (iIndex < 0)
            {
                sReport = "CScanner: Cannot find suffix. Still waiting.";
                CDebug.Debug(sReport);

                if (m_bDebug)
                    CDebug.Write(sReport);

                return null;
            }
            // Everything after the first suffix is dropped. For example, with prefix 2 and suffix
            // 3, "\x02" + "1234" + "\x03" + "56" gives "1234".
            sBuffer = sBuffer.Substring(0, iIndex);
        }

        // Remove all backslash-n chars left behind the number! (get only the barcode-number in nt case): 
        for (i = 0; i >= 0; )
        {
            i = sBuffer.IndexOf('\n');
            if (i >= 0)
            {
                sBuffer = sBuffer.Substring(0, i);
                sReportChr10 = "CScanner: Got some non-expected characters as suffix (CHR10). Removing them.";
                CDebug.Debug(sReportChr10);

                if (m_bDebug)
                    CDebug.Write(sReportChr10);
            }
        }

        // Remove all carriage char left behind the number! (get only the barcode-number in nt case): 
        for (i = 0; i >= 0; )
        {
            i = sBuffer.IndexOf('\r');
            if (i >= 0)
            {
                sBuffer = sBuffer.Substring(0, i);

                sReportChr13 = "CScanner: Got some non-expected characters as suffix (CHR13). Removing them.";
                CDebug.Debug(sReportChr13);

                if (m_bDebug)
                    CDebug.Write(sReportChr13);
            }
        }

        // Done.
        return sBuffer;
    }

    //======================================
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    private bool ProcessBarcode(string sBarcode, string sOriginalBuffer)
    {
        string sReport = "CScanner: Sending barcode as invokes.";
        CDebug.Debug(sReport);

        if (m_bDebug)
            CDebug.Write(sReport);

        if (m_pBarcodeTranslator != null)
        {
            // The translation runs once, so every handler gets the same translated barcode.
            // A translator may return null, and the handlers then receive null.
            sBarcode = m_pBarcodeTranslator.Translate(sBarcode);

            CDebug.Debug("CScanner: Translated barcode to [" + sBarcode + "].");

            if (m_bDebug)
                CDebug.Write("CScanner: Translated barcode to [" + sBarcode + "].");
        }

        // Call all delegates.
        foreach (DictionaryEntry pEntry in m_pDelegates)
        {
            var pDelegate = (pEntry.Key as ScannerDelegate);

            if (pDelegate(this, sBarcode, sOriginalBuffer))
            {
                sReport = "CScanner: Barcode has been handled successfully.";
                CDebug.Debug(sReport);

                if (m_bDebug)
                    CDebug.Write(sReport);

                return true;
            }
            else
            {
                sReport = "CScanner: Barcode has not been handled.";
                CDebug.Debug(sReport);

                if (m_bDebug)
                    CDebug.Write(sReport);
            }
        }
        return false;
    }

    //======================================
    // A serial port raises this for data that has arrived, on a thread of its own; Simulate (serial)
    // and PreFilterMessage (keyboard) call it with the buffer already filled. When the buffer holds a
    // whole packet its barcode goes to the delegates, untranslated as the original buffer.
    private void OnDataReceived(object sender,
                                SerialDataReceivedEventArgs e)
    {
        string sReport;
        try
        {
            if (m_iType == ScannerType.Serial && !m_bSimulator && sender == m_pSerialPort)
            {
                string sData = m_pSerialPort.ReadExisting();
                DateTime pNow = DateTime.Now;

                // What is left of a packet that did not end within the wait time is dropped.
                if (m_sBuffer != null && m_iWaitTime > 0 && (pNow - (DateTime)m_pLastRead).TotalMilliseconds > m_iWaitTime)
                {
                    sReport = "CScanner: Packet not finished in time, dropping [" + m_sBuffer + "].";
                    CDebug.Debug(sReport);

                    if (m_bDebug)
                        CDebug.Write(sReport);

                    m_sBuffer = null;
                }
                m_pLastRead = pNow;
                m_sBuffer += sData;
            }

            string sBarcode = BufferToBarcode(m_sBuffer);
            if (sBarcode == null)
            {
                // A buffer that does not start with the prefix is rejected whole.
                if (m_sBuffer != null && m_iPrefix != null && m_sBuffer.Length > 0 && m_sBuffer[0] != (char)(byte)m_iPrefix)
                    m_sBuffer = null;
                return;
            }
            m_sBuffer = null;
            m_sOriginalBuffer = sBarcode;

            if (sBarcode.Length == 0)
                return;

            if (m_bEventsDisabled)
            {
                sReport = "CScanner: Events disabled, barcode [" + sBarcode + "] ignored.";
                CDebug.Debug(sReport);

                if (m_bDebug)
                    CDebug.Write(sReport);

                return;
            }

            ProcessBarcode(sBarcode, m_sOriginalBuffer);
        }
        catch (Exception pException)
        {
            sReport = "CScanner: Error receiving data. [" + pException.Message + "]";
            CDebug.Debug(sReport);

            if (m_bDebug)
                CDebug.Write(sReport);

            m_sBuffer = null;
        }
    }

    //======================================
    private void OnErrorReceived(object sender,
                                 SerialErrorReceivedEventArgs e) {}
}
