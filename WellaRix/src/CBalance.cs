/*
 * Reads one weight from a serial-port scale on a background thread and reports progress, errors
 * and the result through the Response event. GetWeight stores the port and check settings and
 * starts MainLoop. MainLoop opens the port, then repeats a cycle of pause, buffer clear, request
 * and reply parse in the protocol chosen by the scale type, until a reading passes the minimum,
 * maximum and zero checks, a stop is requested or a port call fails. An accepted weight is
 * rounded, its unit text is mapped to a BalanceUnit, and a Successful event ends the run. Die and
 * the worker coordinate only through the static status field: Die asks for a stop, and the worker
 * answers with an Aborted event at its next check. Every error path closes the port and then waits
 * for that stop request before the thread ends.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Globalization;
using System.Diagnostics;
using System.Text;

/// <summary>
/// The worker thread reads the instance fields set by GetWeight without any lock, so they must stay
/// unchanged while a weighing runs. Only the event accessors take a lock, and they guard nothing
/// but the handler list.
/// </summary>
internal class CBalance
{
    /// <summary>
    /// In simulator mode no serial port is created or opened. Each protocol then builds a canned
    /// reply instead of reading one.
    /// </summary>
    public bool m_bSimulator;
    /// <summary>
    /// This holds the text of the last raised message. Most status events are raised only when
    /// their text differs from this, so repeated polls do not flood the caller with the same
    /// notice.
    /// </summary>
    public string m_sLastMessage;
    public string m_sLastError;
    /// <summary>
    /// Backing delegate for the Response event. Only the synchronized add and remove accessors
    /// change it, and raise_Response reads a copy of it before invoking, so a handler change during
    /// a raise never interrupts that raise.
    /// </summary>
    private BalanceEventHandler bu;
    /// <summary>
    /// Stopped has the value 0, so the static field below starts as Stopped before any weighing,
    /// and Die does nothing on a fresh instance. A run moves through StartPending (set by
    /// GetWeight), Running (set by MainLoop), then StopPending (set by Die) and finally Stopped, or
    /// from Running straight to Stopped on success.
    /// </summary>
    private enum Status
    {
        StartPending = 1,
        Running = 2,
        StopPending = 3,
        Stopped = 0
    }
    /// <summary>
    /// The status is static, so every CBalance instance shares one state. Starting a second
    /// weighing while one runs changes the state the first thread sees.
    /// </summary>
    private static Status m_iStatus;
    /// <summary>
    /// Worker created by each GetWeight call. It is never joined here; callers learn that it
    /// finished only from the Successful or Aborted event it raises last.
    /// </summary>
    private Thread m_pThread;
    /// <summary>
    /// Created and opened by MainLoop only outside simulator mode, and closed at the Done label
    /// whether the run ended in success or in error.
    /// </summary>
    private SerialPort m_pSerialPort;
    /// <summary>
    /// Selects which protocol branch MainLoop runs on every cycle and, for AgrAm, which instruction
    /// text is shown before polling starts.
    /// </summary>
    private BalanceType m_iType;
    private BalanceFormat m_iFormat;
    /// <summary>
    /// The minimum, maximum and rounding settings are boxed so that null turns each one off.
    /// MainLoop unboxes them as decimal, decimal and int, and unboxing needs the exact type, so a
    /// boxed double or int limit throws InvalidCastException at that cast instead of being
    /// converted.
    /// </summary>
    private ValueType m_iMinWeight;
    private ValueType m_iMaxWeight;
    private ValueType m_iRound;
    /// <summary>
    /// When true, every log line also goes to CDebug.Write; CDebug.Debug receives each line
    /// whatever this flag says.
    /// </summary>
    private bool m_bLog;
    /// <summary>
    /// Port settings copied from GetWeight and passed to the SerialPort constructor in MainLoop;
    /// the handshake is the one setting applied to the port after it is built.
    /// </summary>
    private string m_sPortName;
    private int m_iBaudRate;
    private int m_iDataBits;
    private Parity m_pParity;
    private Handshake m_pHandshake;
    private StopBits m_pStopBits;
    /// <summary>
    /// These timing values are static and shared, all in milliseconds. With MessageTimeout = 2000
    /// and LoopSleep = 500, a reply is polled about four times before the cycle restarts.
    /// </summary>
    public static int InitializeWait = 500;
    /// <summary>
    /// Pause before each look at the port inside the reply loops. The AgrAm wait for the sign
    /// character uses a fixed 50 ms instead, and the final wait for a stop request uses a fixed 500
    /// ms.
    /// </summary>
    public static int LoopSleep = 500;
    /// <summary>
    /// Compared with a strict greater-than against a Stopwatch started just before each reply loop,
    /// so a cycle restarts only once more than this many milliseconds have passed. Because these
    /// fields are static and read on each use, changing them also affects a weighing already in
    /// progress.
    /// </summary>
    public static int MessageTimeout = 2000;
    /// <summary>
    /// Applied to the port only when MainLoop creates it, so a change made after that takes effect
    /// from the next weighing on.
    /// </summary>
    public static int ReadTimeout = 200;
    public static int WriteTimeout = 200;
    /// <summary>
    /// Nothing is prepared here. Port settings arrive with GetWeight, and m_bSimulator is read by
    /// the worker from its first steps, so set it before calling GetWeight.
    /// </summary>
    public CBalance()
    {
    }
    /// <summary>
    /// This stores the settings and starts the background thread, then returns at once. Results
    /// arrive only through the Response event, raised on that thread, so Windows Forms handlers
    /// must marshal to the UI thread themselves.
    /// </summary>
    public void GetWeight(BalanceType iType, string sPortName, int iBaudRate, int iDataBits, Parity pParity, Handshake pHandshake, StopBits pStopBits, BalanceFormat iFormat, ValueType iMinWeight, ValueType iMaxWeight, ValueType iRound, bool bLog)
    {
        // A second call on the same instance while a worker still runs overwrites these fields,
        // which that worker keeps reading, and resets the shared status to StartPending, so both
        // threads then act on the newer settings and state.
        m_iType = iType;
        m_sPortName = sPortName;
        m_iFormat = iFormat;
        m_iMinWeight = iMinWeight;
        m_iMaxWeight = iMaxWeight;
        m_iRound = iRound;
        m_bLog = bLog;
        // The status is set before the thread starts, so Die called right away sees StartPending.
        // Die then does nothing until MainLoop has set Running.
        m_iStatus = Status.StartPending;
        m_pStopBits = pStopBits;
        m_pHandshake = pHandshake;
        m_pParity = pParity;
        m_iDataBits = iDataBits;
        m_iBaudRate = iBaudRate;
        // The thread is a foreground thread by default, so while the worker waits at the end of
        // MainLoop for a stop request it keeps the process from exiting.
        m_pThread = new Thread(MainLoop);
        m_pThread.Name = "Balance";
        m_pThread.Start();
    } // GetWeight
    /// <summary>
    /// Die only requests a stop. It acts only while the status is Running, and the worker notices
    /// the request at its next check of the status, not at once.
    /// </summary>
    public void Die()
    {
        // The shared status is read and written here without a lock. If the worker has already set
        // Stopped after a success, or has not yet set Running, the call raises nothing and changes
        // nothing.
        if (m_iStatus == Status.Running)
        {
            m_iStatus = Status.StopPending;
            // This cancelling notice is raised on the caller's thread, so Response handlers can
            // run on the caller's thread here and on the worker thread everywhere else.
            BalanceEventArgs pEventArgs = new BalanceEventArgs();
            pEventArgs.m_sMessage = "Prekinjam tehtanje ...";
            string sLog = "CBalance: Cancelling balance.";
            CDebug.Debug(sLog);
            if (m_bLog) CDebug.Write(sLog);
            // The cancelling notice carries the Error status. The final Aborted event comes later,
            // from the worker thread.
            pEventArgs.m_iStatus = BalanceStatus.Error;
            raise_Response(this, pEventArgs);
        }
    } // Die

    public event BalanceEventHandler Response
    {
        // Synchronized accessors lock on the instance, so handlers can be added and removed safely
        // from the UI thread while the worker raises events.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        add
        {
            bu += value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        remove
        {
            bu -= value;
        }
    }
    /// <summary>
    /// Handlers run synchronously on the thread that raises the event, so MainLoop does not go on
    /// to its next step until every handler has returned.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_Response(object value0, BalanceEventArgs value1)
    {
        // Copying the delegate first means a handler removed on another thread between the null
        // test and the call cannot cause a null reference.
        BalanceEventHandler ev = bu;
        if (ev != null) ev(value0, value1);
    }
    /// <summary>
    /// Runs the whole weighing on the worker thread. Control moves by jumps: a reply timeout goes
    /// to Start, an unusable reply uses continue, both of which re-enter the polling loop at its
    /// top, and any port failure or stop request goes to Done. A successful run reaches Done by
    /// falling through after the result event, so every run ends through the same close-and-wait
    /// code.
    /// </summary>
    private void MainLoop()
    {
        string sLog = "CBalance: Started new thread.";
        CDebug.Debug(sLog);
        if (m_bLog) CDebug.Write(sLog);
        // With no reading, the weight starts at -1. The same zero variable serves as the "empty
        // pan" threshold in the checks and as the value sent in the Dibal request.
        int iSimulatorWeight = -1;
        int iSimulatorUnderWeight = 0;
        // Only multiplies the zero value when the Dibal digit field is built, so the product is 0
        // * 100 = 0 and the field is made from the text "0".
        int iSimulatorScaler = 100;
        // The -1 start value is replaced in every cycle that reaches the weight checks, because
        // each branch either parses a number into dWeight or leaves the cycle with continue before
        // the checks.
        decimal dWeight = iSimulatorWeight;
        // Stays null until a branch sets it. Dibal and Digi assign fixed texts, and the other
        // branches take the text from the reply and upper-case it.
        string sUnit = null;
        m_iStatus = Status.Running;
        int i;

        // Connecting ...
        BalanceEventArgs pEventArgs = new BalanceEventArgs();
        // The Slovenian texts are what the caller receives in m_sMessage, while the English sLog
        // texts go only to the log.
        pEventArgs.m_sMessage = "Poteka povezovanje na tehtnico.";
        pEventArgs.m_iStatus = BalanceStatus.Error;
        // The connecting notice is marked Error, so the caller treats the scale as not yet ready.
        if (m_sLastMessage != pEventArgs.m_sMessage)
            raise_Response(this, pEventArgs);
        // The text is recorded even when the event was suppressed, so the next notice with the
        // same text is suppressed too. The port error events further down are raised without this
        // test and leave the recorded text unchanged.
        m_sLastMessage = pEventArgs.m_sMessage;
        sLog = "CBalance: Connecting to balance.";
        CDebug.Debug(sLog);
        if (m_bLog) CDebug.Write(sLog);
        try
        {
            // Skip in simulator mode
            if (m_bSimulator == false)
            {
                // The port is only configured here; it is opened separately so that creation
                // errors and open errors get different messages.
                m_pSerialPort = new SerialPort(
                    m_sPortName, // COM port
                    m_iBaudRate, // Speed
                    m_pParity, // Parity
                    m_iDataBits, // Data bits
                    m_pStopBits // Stop bits
                    );
                m_pSerialPort.Handshake = m_pHandshake;
                // Reads and writes fail after these short timeouts instead of blocking the worker.
                // A failure is reported as an error and ends the run.
                m_pSerialPort.ReadTimeout = ReadTimeout;
                m_pSerialPort.WriteTimeout = WriteTimeout;
            }
        }
        catch (Exception pException)
        {
            // Error
            BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
            // The exception message is put in square brackets after the Slovenian text, and the
            // log line below wraps that whole message in brackets once more.
            pEventArgs2.m_sMessage = "Napaka pri odpiranju serijskega porta. [" + pException.Message + "]";
            pEventArgs2.m_iStatus = BalanceStatus.Error;
            raise_Response(this, pEventArgs2);
            sLog = "CBalance: Error creating serial port. [" + pEventArgs2.m_sMessage + "]";
            CDebug.Debug(sLog);
            if (m_bLog) CDebug.Write(sLog);
            // The jump leaves the status at Running, so the worker closes the port at Done and
            // then sleeps there until Die asks for a stop; the caller sees the error event first
            // and the Aborted event only after calling Die.
            goto Done;
        }
        try
        {
            if (m_bSimulator == false)
            {
                // Open throws when the port is missing or held by another program; that case gets
                // its own message and ends the run through Done in the same way as a creation
                // failure.
                m_pSerialPort.Open();
            }
        }
        catch (Exception pException)
        {
            // Error
            BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
            pEventArgs2.m_sMessage = "Napaka pri povezavi na tehtnico. [" + pException.Message + "]";
            pEventArgs2.m_iStatus = BalanceStatus.Error;
            raise_Response(this, pEventArgs2);
            sLog = "CBalance: Error opening serial port. [" + pEventArgs2.m_sMessage + "]";
            CDebug.Debug(sLog);
            if (m_bLog) CDebug.Write(sLog);
            goto Done;
        }

        // AgrAm scales send a reading only when the PRT key is pressed, so the user is told to
        // press it. The other types are polled.
        if (m_iType == BalanceType.AgrAm)
        {
            // Info: Put weight on balance and press PRN
            pEventArgs = new BalanceEventArgs();
            pEventArgs.m_sMessage = "Postavite artikel na tehtnico in pritisnite PRT.";
            // The Ok status marks this as an instruction to the user rather than a failure, unlike
            // the connecting notice raised earlier.
            pEventArgs.m_iStatus = BalanceStatus.Ok;
            if (m_sLastMessage != pEventArgs.m_sMessage)
                raise_Response(this, pEventArgs);
            m_sLastMessage = pEventArgs.m_sMessage;
        }
        else
        {
            // Info: Put weight on balance
            pEventArgs = new BalanceEventArgs();
            pEventArgs.m_sMessage = "Postavite artikel na tehtnico.";
            pEventArgs.m_iStatus = BalanceStatus.Ok;
            if (m_sLastMessage != pEventArgs.m_sMessage)
                raise_Response(this, pEventArgs);
            m_sLastMessage = pEventArgs.m_sMessage;
        }

        // Each timeout jumps back here, which repeats the wait and the buffer clear before a new
        // request.
        Start:
        while (true)
        {
            // A stop request is honoured here only between cycles. During the AgrAm wait for the
            // start character it is also checked inside that loop.
            if (m_iStatus == Status.StopPending) goto Done;

            // Sleep a while
            Thread.Sleep(InitializeWait);

            // Clear buffer
            sLog = "CBalance: Clearing buffer.";
            CDebug.Debug(sLog);
            if (m_bLog) CDebug.Write(sLog);
            // The clear is skipped in simulator mode because no port is created there.
            if (m_bSimulator == false)
            {
                try
                {
                    // BytesToRead is a snapshot taken once; bytes that arrive after it stay in the
                    // port and are seen by the reply loop that follows.
                    i = m_pSerialPort.BytesToRead;
                }
                catch (Exception pException)
                {
                    // Error
                    BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                    // The user text is the same for every receive failure in this method; the
                    // English log text differs only for this first byte count.
                    pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                    pEventArgs2.m_iStatus = BalanceStatus.Error;
                    raise_Response(this, pEventArgs2);
                    sLog = "CBalance: Error getting number of bytes to read from serial port. [" + pEventArgs2.m_sMessage + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    goto Done;
                }
                // Bytes left from an earlier reply or a timed-out cycle are read and thrown away,
                // so the next reply is not mixed with old data.
                if (i > 0)
                {
                    char[] pBuffer = new char[i];
                    try
                    {
                        m_pSerialPort.Read(pBuffer, 0, i);
                    }
                    catch (Exception pException)
                    {
                        // Error
                        BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                        pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                        pEventArgs2.m_iStatus = BalanceStatus.Error;
                        raise_Response(this, pEventArgs2);
                        sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                        CDebug.Debug(sLog);
                        if (m_bLog) CDebug.Write(sLog);
                        goto Done;
                    }
                    // The discarded characters are written into the log line below, so stale
                    // replies can be seen there when logging is on.
                    string sBuffer = new string(pBuffer);
                    sLog = "CBalance: Buffer cleared. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                }
            }
            DateTime pDateTime;
            // Exactly one branch runs per cycle, chosen by m_iType. Each branch either sets
            // dWeight and sUnit and falls through to the weight checks, uses continue to start a
            // new cycle, jumps to Start after a reply timeout, or jumps to Done after a port
            // failure.
            if (m_iType == BalanceType.MettlerToledo)
            {
                // Send message
                sLog = "CBalance: Sending request to balance.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                try
                {
                    if (m_bSimulator == false)
                    {
                        // Mettler Toledo is asked for a reading with "S" followed by CR LF. The
                        // reply is a single line.
                        m_pSerialPort.Write("S\r\n");
                    }
                }
                catch (Exception pException)
                {
                    // Error
                    BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                    // Send failures share this user text in every protocol and end the run through
                    // Done, without any retry.
                    pEventArgs2.m_sMessage = "Napaka pri pošiljanju zahtevke na tehtnico. [" + pException.Message + "]";
                    pEventArgs2.m_iStatus = BalanceStatus.Error;
                    raise_Response(this, pEventArgs2);
                    sLog = "CBalance: Error while sending request to terminal. [" + pEventArgs2.m_sMessage + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    goto Done;
                }

                // Receive answer
                string sBuffer = "";
                // Filled by the split below; for a stable reading the fields are the command, the
                // state, the number and the unit.
                string[] pValues = null;
                sLog = "CBalance: Waiting for answer from balance.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                pDateTime = DateTime.Now;
                // The stopwatch starts after the request has been written, so the write time is
                // not counted against MessageTimeout.
                Stopwatch pStopWatch = new Stopwatch();
                pStopWatch.Start();
                bool bStop = false;
                char cChar;
                while (true)
                {
                    // Each pass sleeps first, so even an immediate reply is read only after
                    // LoopSleep milliseconds.
                    Thread.Sleep(LoopSleep);
                    if (m_bSimulator == false)
                    {
                        try
                        {
                            i = m_pSerialPort.BytesToRead;
                        }
                        catch (Exception pException)
                        {
                            // Error
                            BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                            pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                            pEventArgs2.m_iStatus = BalanceStatus.Error;
                            raise_Response(this, pEventArgs2);
                            sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                            CDebug.Debug(sLog);
                            if (m_bLog) CDebug.Write(sLog);
                            goto Done;
                        }
                        while (i > 0)
                        {
                            try
                            {
                                // ReadChar decodes through the port's Encoding, which is ASCII for
                                // a new SerialPort, so a byte above 127 arrives as '?'; it waits
                                // up to ReadTimeout milliseconds for a character.
                                cChar = (char)m_pSerialPort.ReadChar();
                            }
                            catch (Exception pException)
                            {
                                // Error
                                BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                                pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                                pEventArgs2.m_iStatus = BalanceStatus.Error;
                                raise_Response(this, pEventArgs2);
                                sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                                CDebug.Debug(sLog);
                                if (m_bLog) CDebug.Write(sLog);
                                goto Done;
                            }
                            // The first CR or LF ends the reply. Anything after it stays in the
                            // port buffer until the next clear.
                            if ((cChar == '\n') || (cChar == '\r'))
                            {
                                bStop = true;
                                break;
                            }
                            // The line end itself is never stored, so the parse below works only
                            // on the reply text.
                            sBuffer += cChar;
                        }
                    }
                    else
                    {
                        // Simulator
                        DateTime pDateTime2 = DateTime.Now;
                        // The number text joins seconds and milliseconds without zero padding, so
                        // second 7 and millisecond 45 give "7.45". The simulated line keeps its
                        // newline, which is later removed from the unit by Trim.
                        DateTime pDateTime3 = DateTime.Now;
                        // The simulated reply uses the current seconds and milliseconds as the
                        // weight, so successive runs give different values.
                        sBuffer =
                                @"S S " +
                                CFormat.Format(
                                    pDateTime3.Second + "." + pDateTime2.Millisecond,
                                    CFormat.Right,
                                    " ",
                                    10
                                )
                                + " g" + "\n";
                        bStop = true;
                    }
                    if (bStop) break;
                    // The timeout is measured from the request, across all polls. Bytes already
                    // collected are dropped when the cycle restarts.
                    if (pStopWatch.ElapsedMilliseconds > MessageTimeout)
                    {
                        // Timeout waiting for answer
                        sLog = "CBalance: Timeout waiting for answer. Starting again.";
                        CDebug.Debug(sLog);
                        if (m_bLog) CDebug.Write(sLog);
                        goto Start;
                    }
                }
                // Process answer
                while (true)
                {
                    // Runs of spaces are squeezed to one so that the right-aligned number splits
                    // into a single field; for example "S S      12.345 g" becomes "S S 12.345 g"
                    // and splits into S, S, 12.345 and g. A leading space would still leave an
                    // empty first field, which then fails the S test below.
                    if (sBuffer.Contains("  ") == false) break;
                    sBuffer = sBuffer.Replace("  ", " ");
                }
                try
                {
                    pValues = sBuffer.Split(' ');
                }
                catch (Exception)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    // continue goes back to the top of the outer loop, like the timeout jump, so
                    // the stop check, the pause and the buffer clear run again before the next
                    // request.
                    continue;
                }
                if (pValues.Length == 0)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                sLog = "CBalance: Got message. [" + sBuffer + "]";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                sLog = "CBalance: Processing message.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                // These first fields mean the scale is still starting up. The user sees an Ok
                // notice and polling continues.
                if ((pValues[0] == "I4") ||
                    (pValues[0] == "ES") ||
                    (pValues[0] == "ET") ||
                    (pValues[0] == "EL"))
                {
                    BalanceEventArgs pEventArgs3 = new BalanceEventArgs();
                    pEventArgs3.m_sMessage = "Tehtnica se inicializira.";
                    pEventArgs3.m_iStatus = BalanceStatus.Ok;
                    if (m_sLastMessage != pEventArgs3.m_sMessage)
                        raise_Response(this, pEventArgs3);
                    m_sLastMessage = pEventArgs3.m_sMessage;
                    sLog = "CBalance: Balance is initializing.";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                // Only replies to the S command are parsed further; any other first field is
                // logged and the cycle repeats without any event to the caller.
                if (pValues[0] != "S")
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                if (pValues.Length < 2)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                // 1=STATUS
                // 2 TO pValues.Length-1 number
                // LAST (pValue.Length) unit
                if (pValues[1] == "I")
                {
                    // Info
                    BalanceEventArgs pEventArgs3 = new BalanceEventArgs();
                    pEventArgs3.m_sMessage = "Čakam na stabilno stanje tehtnice.";
                    pEventArgs3.m_iStatus = BalanceStatus.Ok;
                    if (m_sLastMessage != pEventArgs3.m_sMessage)
                        raise_Response(this, pEventArgs3);
                    m_sLastMessage = pEventArgs3.m_sMessage;
                    sLog = "CBalance: Waiting for stable weight.";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                // The + and - states are reported as Error events, yet polling continues after
                // them, so the run goes on and can still succeed once the load on the pan changes.
                if (pValues[1] == "+")
                {
                    // Weight overflow
                    BalanceEventArgs pEventArgs3 = new BalanceEventArgs();
                    pEventArgs3.m_sMessage = "Teža na tehtnici je prevelika.";
                    pEventArgs3.m_iStatus = BalanceStatus.Error;
                    if (m_sLastMessage != pEventArgs3.m_sMessage)
                        raise_Response(this, pEventArgs3);
                    m_sLastMessage = pEventArgs3.m_sMessage;
                    sLog = "CBalance: Overload.";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                if (pValues[1] == "-")
                {
                    // Weight underflow
                    BalanceEventArgs pEventArgs3 = new BalanceEventArgs();
                    pEventArgs3.m_sMessage = "Teža na tehtnici je premajhna.";
                    pEventArgs3.m_iStatus = BalanceStatus.Error;
                    if (m_sLastMessage != pEventArgs3.m_sMessage)
                        raise_Response(this, pEventArgs3);
                    m_sLastMessage = pEventArgs3.m_sMessage;
                    sLog = "CBalance: Underload.";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                // Only the stable state S leads on to the number; every other state text is logged
                // as unknown and the cycle repeats.
                if (pValues[1] == "S")
                {
                    // Normal mode
                    sLog = "CBalance: Got expected message from balance.";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                }
                else
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                // At least four fields are needed: the command, the state, the number and the
                // unit.
                if (pValues.Length < 4)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                try
                {
                    // Parsing uses en-US so that a decimal point is accepted whatever the
                    // machine's culture.
                    dWeight = decimal.Parse(pValues[2], new CultureInfo("en-US"));
                }
                catch (Exception)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                // An empty unit field after the split causes a poll again rather than a reading
                // with no unit.
                sUnit = pValues[3].ToUpper();
                // Trim strips a trailing newline or spaces, so the simulated unit "g\n" ends up as
                // "G". Fields after the fourth are never read.
                if ((sUnit != null) && (!sUnit.Equals(""))) sUnit = sUnit.Trim();
                if (sUnit.Length == 0)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
            }
            else if (m_iType == BalanceType.CAS)
            {
                // Send message
                sLog = "CBalance: Sending request to balance.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                try
                {
                    if (m_bSimulator == false)
                    {
                        sLog = "CBalance: Sending [ENQ].";
                        CDebug.Debug(sLog);
                        if (m_bLog) CDebug.Write(sLog);
                        byte[] pBuffer = new byte[1];
                        pBuffer[0] = 0x05;
                        // The single control byte is written with the byte-array overload, so no
                        // text encoding is applied to it.
                        m_pSerialPort.Write(pBuffer, 0, 1);
                    }
                }
                catch (Exception pException)
                {
                    // Error
                    BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                    pEventArgs2.m_sMessage = "Napaka pri pošiljanju zahtevke na tehtnico. [" + pException.Message + "]";
                    pEventArgs2.m_iStatus = BalanceStatus.Error;
                    raise_Response(this, pEventArgs2);
                    sLog = "CBalance: Error while sending request to terminal. [" + pEventArgs2.m_sMessage + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    goto Done;
                }

                // Receive answer
                sLog = "CBalance: Waiting for answer from balance. Expecting [ACK].";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                pDateTime = DateTime.Now;
                // The ACK wait has its own stopwatch, and the data wait below starts a fresh one,
                // so a full CAS cycle can take up to about twice MessageTimeout before it
                // restarts.
                Stopwatch pStopWatch = new Stopwatch();
                pStopWatch.Start();
                bool bStop = false;
                char cChar;
                while (true)
                {
                    Thread.Sleep(LoopSleep);
                    if (m_bSimulator == false)
                    {
                        try
                        {
                            i = m_pSerialPort.BytesToRead;
                        }
                        catch (Exception pException)
                        {
                            // Error
                            BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                            pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                            pEventArgs2.m_iStatus = BalanceStatus.Error;
                            raise_Response(this, pEventArgs2);
                            sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                            CDebug.Debug(sLog);
                            if (m_bLog) CDebug.Write(sLog);
                            goto Done;
                        }
                        // Only one byte is taken per poll here, so with LoopSleep at 500 and
                        // MessageTimeout at 2000 roughly four bytes can be examined before the
                        // cycle restarts.
                        if (i > 0)
                        {
                            try
                            {
                                cChar = (char)m_pSerialPort.ReadChar();
                            }
                            catch (Exception pException)
                            {
                                // Error
                                BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                                pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                                pEventArgs2.m_iStatus = BalanceStatus.Error;
                                raise_Response(this, pEventArgs2);
                                sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                                CDebug.Debug(sLog);
                                if (m_bLog) CDebug.Write(sLog);
                                goto Done;
                            }
                            // Any other byte is only logged, and waiting for ACK continues until
                            // the timeout.
                            if (cChar == 0x06)
                            {
                                bStop = true;
                            }
                            else
                            {
                                sLog = "CBalance: Unknown answer from balance. [" + cChar + "]";
                                CDebug.Debug(sLog);
                                if (m_bLog) CDebug.Write(sLog);
                            }
                        }
                    }
                    else
                    {
                        // In simulator mode the ACK step is treated as already received.
                        bStop = true;
                    }
                    if (bStop) break;
                    if (pStopWatch.ElapsedMilliseconds > MessageTimeout)
                    {
                        // Timeout waiting for answer
                        sLog = "CBalance: Timeout waiting for answer. Starting again.";
                        CDebug.Debug(sLog);
                        if (m_bLog) CDebug.Write(sLog);
                        goto Start;
                    }
                }
                sLog = "CBalance: Received [ACK].";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);

                // Send request to send data
                try
                {
                    sLog = "CBalance: Sending [DC1].";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    if (m_bSimulator == false)
                    {
                        byte[] pBuffer = new byte[1];
                        pBuffer[0] = 0x11; // DC1
                        m_pSerialPort.Write(pBuffer, 0, 1);
                    }
                }
                catch (Exception pException)
                {
                    // Error
                    BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                    pEventArgs2.m_sMessage = "Napaka pri pošiljanju zahtevke na tehtnico. [" + pException.Message + "]";
                    pEventArgs2.m_iStatus = BalanceStatus.Error;
                    raise_Response(this, pEventArgs2);
                    sLog = "CBalance: Error while sending request to terminal. [" + pEventArgs2.m_sMessage + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    goto Done;
                }

                // Receive answer
                string sBuffer = "";
                sLog = "CBalance: Waiting for answer from balance.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                DateTime pDateTime2 = DateTime.Now;
                pStopWatch = new Stopwatch();
                pStopWatch.Start();
                // Characters count only between STX and ETX; any bytes before STX, and an ETX that
                // comes before STX, are logged and dropped.
                bool bStxReceived = false;
                bStop = false;
                while (true)
                {
                    Thread.Sleep(LoopSleep);
                    if (m_bSimulator == false)
                    {
                        try
                        {
                            i = m_pSerialPort.BytesToRead;
                        }
                        catch (Exception pException)
                        {
                            // Error
                            BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                            pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                            pEventArgs2.m_iStatus = BalanceStatus.Error;
                            raise_Response(this, pEventArgs2);
                            sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                            CDebug.Debug(sLog);
                            if (m_bLog) CDebug.Write(sLog);
                            goto Done;
                        }
                        while (i > 0)
                        {
                            try
                            {
                                cChar = (char)m_pSerialPort.ReadChar();
                            }
                            catch (Exception pException)
                            {
                                // Error
                                BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                                pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                                pEventArgs2.m_iStatus = BalanceStatus.Error;
                                raise_Response(this, pEventArgs2);
                                sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                                CDebug.Debug(sLog);
                                if (m_bLog) CDebug.Write(sLog);
                                goto Done;
                            }
                            // A later STX sets the flag again but keeps the characters already
                            // gathered.
                            if (cChar == 0x02) // STX
                            {
                                sLog = "CBalance: Received STX. Waiting packet.";
                                CDebug.Debug(sLog);
                                if (m_bLog) CDebug.Write(sLog);
                                bStxReceived = true;
                            }
                            else if (cChar == 0x03) // ETX
                            {
                                if (bStxReceived == true)
                                {
                                    sLog = "CBalance: Received ETX.";
                                    CDebug.Debug(sLog);
                                    if (m_bLog) CDebug.Write(sLog);
                                    bStop = true;
                                    break;
                                }
                                else
                                {
                                    sLog = "CBalance: Received ETX, but did not received STX yet. Ignoring it and still waiting for STX.";
                                    CDebug.Debug(sLog);
                                    if (m_bLog) CDebug.Write(sLog);
                                }
                            }
                            else if (bStxReceived == true)
                            {
                                // The STX and ETX bytes themselves are not stored, so the buffer
                                // holds just the frame body that the checks below inspect.
                                sBuffer += cChar;
                            }
                            else
                            {
                                sLog = "CBalance: Received some buffer but did not received STX yet. Ignoring it. [" + cChar + "]";
                                CDebug.Debug(sLog);
                                if (m_bLog) CDebug.Write(sLog);
                            }
                        }
                    }
                    else
                    {
                        // Simulator
                        sBuffer = @"S 12.345kg" + "X";
                        bStop = true;
                    }
                    if (bStop) break;
                    if (pStopWatch.ElapsedMilliseconds > MessageTimeout)
                    {
                        // Timeout waiting for answer
                        sLog = "CBalance: Timeout waiting for answer. Received buffer [" + sBuffer + "]. Starting again.";
                        CDebug.Debug(sLog);
                        if (m_bLog) CDebug.Write(sLog);
                        goto Start;
                    }
                }
                // An empty body, produced when STX is followed directly by ETX, is logged as
                // unknown and the cycle repeats.
                if (sBuffer.Length == 0)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                // The frame body must be exactly 11 characters: [0] is U or S, [1] is '-' or a
                // space, [2..7] is the number, [8..9] is the unit, and [10] is one more character.
                // For example, "S 12.345kgX" gives 12.345 in "KG".
                if (sBuffer.Length != 11)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                sLog = "CBalance: Got message. [" + sBuffer + "]";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                if (sBuffer[0] == 'U') // Unstable
                {
                    // Info
                    BalanceEventArgs pEventArgs3 = new BalanceEventArgs();
                    pEventArgs3.m_sMessage = "Čakam na stabilno stanje tehtnice.";
                    pEventArgs3.m_iStatus = BalanceStatus.Ok;
                    if (m_sLastMessage != pEventArgs3.m_sMessage)
                        raise_Response(this, pEventArgs3);
                    m_sLastMessage = pEventArgs3.m_sMessage;
                    sLog = "CBalance: Waiting for stable weight.";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                if (sBuffer[0] != 'S') // Stable
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                // The second character set to '-' means the pan is below zero or empty, which is
                // reported as too light.
                if (sBuffer[1] == '-') // Empty
                {
                    // Weight underflow
                    BalanceEventArgs pEventArgs3 = new BalanceEventArgs();
                    pEventArgs3.m_sMessage = "Teža na tehtnici je premajhna.";
                    pEventArgs3.m_iStatus = BalanceStatus.Error;
                    if (m_sLastMessage != pEventArgs3.m_sMessage)
                        raise_Response(this, pEventArgs3);
                    m_sLastMessage = pEventArgs3.m_sMessage;
                    sLog = "CBalance: Underload.";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                if (sBuffer[1] != ' ') // Normal
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                try
                {
                    // The six-character number field may carry padding spaces; decimal.Parse with
                    // the default style accepts leading and trailing white space.
                    dWeight = decimal.Parse(sBuffer.Substring(2, 6), new CultureInfo("en-US"));
                }
                catch (Exception)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                try
                {
                    // The length check above guarantees that positions 8 and 9 exist; upper-casing
                    // turns a unit such as "kg" into "KG" for the unit mapping after the loop.
                    sUnit = sBuffer.Substring(8, 2).ToUpper();
                }
                catch (Exception)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                // Trimming lets a one-letter unit padded with a space, such as "g ", become "G".
                if ((sUnit != null) && (!sUnit.Equals(""))) sUnit = sUnit.Trim();
            }
            else if (m_iType == BalanceType.OHAUS)
            {
                // Send message
                sLog = "CBalance: Sending request to balance.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                try
                {
                    if (m_bSimulator == false)
                    {
                        // OHAUS is asked for a reading with "SP" followed by CR LF.
                        m_pSerialPort.Write("SP\r\n");
                    }
                }
                catch (Exception pException)
                {
                    // Error
                    BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                    pEventArgs2.m_sMessage = "Napaka pri pošiljanju zahtevke na tehtnico. [" + pException.Message + "]";
                    pEventArgs2.m_iStatus = BalanceStatus.Error;
                    raise_Response(this, pEventArgs2);
                    sLog = "CBalance: Error while sending request to terminal. [" + pEventArgs2.m_sMessage + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    goto Done;
                }

                // Receive answer
                string sBuffer = ""; // 20.25b g  /r/n
                sLog = "CBalance: Waiting for answer from balance.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                pDateTime = DateTime.Now;
                Stopwatch pStopWatch = new Stopwatch();
                pStopWatch.Start();
                bool bStop = false;
                char cChar;
                while (true)
                {
                    Thread.Sleep(LoopSleep);
                    if (m_bSimulator == false)
                    {
                        try
                        {
                            i = m_pSerialPort.BytesToRead;
                        }
                        catch (Exception pException)
                        {
                            // Error
                            BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                            pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                            pEventArgs2.m_iStatus = BalanceStatus.Error;
                            raise_Response(this, pEventArgs2);
                            sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                            CDebug.Debug(sLog);
                            if (m_bLog) CDebug.Write(sLog);
                            goto Done;
                        }
                        while (i > 0)
                        {
                            try
                            {
                                cChar = (char)m_pSerialPort.ReadChar();
                            }
                            catch (Exception pException)
                            {
                                // Error
                                BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                                pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                                pEventArgs2.m_iStatus = BalanceStatus.Error;
                                raise_Response(this, pEventArgs2);
                                sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                                CDebug.Debug(sLog);
                                if (m_bLog) CDebug.Write(sLog);
                                goto Done;
                            }
                            // The reply ends at the first CR or LF, as in the Mettler Toledo
                            // branch, and the line end is not stored.
                            if ((cChar == '\n') || (cChar == '\r'))
                            {
                                bStop = true;
                                break;
                            }
                            sBuffer += cChar;
                        }
                    }
                    else
                    {
                        // Simulator
                        DateTime pDateTime3 = DateTime.Now;
                        DateTime pDateTime2 = DateTime.Now;
                        sBuffer =
                                CFormat.Format(
                                    pDateTime2.Second + "." + pDateTime3.Millisecond,
                                    CFormat.Right,
                                    " ",
                                    10
                                )
                                + " g  \n";
                        bStop = true;
                    }
                    if (bStop) break;
                    if (pStopWatch.ElapsedMilliseconds > MessageTimeout)
                    {
                        // Timeout waiting for answer
                        sLog = "CBalance: Timeout waiting for answer. Starting again.";
                        CDebug.Debug(sLog);
                        if (m_bLog) CDebug.Write(sLog);
                        goto Start;
                    }
                }
                sLog = "CBalance: Got message. [" + sBuffer + "]";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                sLog = "CBalance: Processing message.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                // Twelve characters cover the 10-character number, one separator and at least one
                // unit character.
                if (sBuffer.Length < 12)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                // The number sits at fixed positions instead of being split on spaces, so a reply
                // whose number field is not exactly ten characters wide makes the parse fail or
                // picks up part of the unit, and the cycle repeats.
                try
                {
                    // The first ten characters hold the right-aligned number, and surrounding
                    // spaces are allowed by the parse.
                    dWeight = decimal.Parse(sBuffer.Substring(0, 10), new CultureInfo("en-US"));
                }
                catch (Exception)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                // sBuffer[10] is always empty
                sUnit = sBuffer.Substring(11).ToUpper();
                // The unit is cut to five characters before trimming, so longer unit names cannot
                // pass through.
                if (sUnit.Length > 5) sUnit = sUnit.Substring(0, 5);
                // With "     20.25 g  ", the first ten characters parse to 20.25, and the text
                // from index 11 is "g  ", which becomes "G" after upper-casing and trimming.
                if ((sUnit != null) && (!sUnit.Equals(""))) sUnit = sUnit.Trim();
                if (sUnit.Length == 0)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
            }
            else if (m_iType == BalanceType.Dibal)
            {
                // Send message
                sLog = "CBalance: Sending request to balance.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                try
                {
                    if (m_bSimulator == false)
                    {
                        // The request is ten bytes long: two fixed bytes, five digits, an XOR
                        // check byte over the first seven bytes, then CR LF.
                        byte[] pBuffer = new byte[10];
                        pBuffer[0] = 57;
                        pBuffer[1] = 56;
                        // Both variables here are zero, so the digit field carries a zero value.
                        // The loop below takes exactly five characters from it, so CFormat.Format
                        // must return at least five.
                        string sDecimal =
                            CFormat.Format(
                                ((int)(iSimulatorUnderWeight * iSimulatorScaler))
                                .ToString(),
                                CFormat.Left,
                                "0",
                                5
                                );
                        // Each character of the digit text is cast straight to a byte, so for
                        // digits the byte sent is their ASCII code.
                        for (int j = 0; j < 5; j++)
                            pBuffer[j + 2] = (byte)sDecimal[j];
                        // The check byte is the running XOR of the first seven bytes; for example,
                        // folding 0x30 and 0x31 gives 0x01, and each further byte is folded in the
                        // same way.
                        byte iCrc = 0;
                        for (int j = 0; j < 7; j++)
                            iCrc ^= pBuffer[j];
                        // The check byte sits between the digits and the line end, making the
                        // request 7 + 1 + 2 = 10 bytes, which fills the whole array.
                        pBuffer[7] = iCrc;
                        pBuffer[8] = 13; // \r
                        pBuffer[9] = 10; // \n
                        m_pSerialPort.Write(pBuffer, 0, pBuffer.Length);
                    }
                }
                catch (Exception pException)
                {
                    // Error
                    BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                    pEventArgs2.m_sMessage = "Napaka pri pošiljanju zahtevke na tehtnico. [" + pException.Message + "]";
                    pEventArgs2.m_iStatus = BalanceStatus.Error;
                    raise_Response(this, pEventArgs2);
                    sLog = "CBalance: Error while sending request to terminal. [" + pEventArgs2.m_sMessage + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    goto Done;
                }

                // Receive answer
                string sBuffer = ""; // 20.25b g  /r/n
                sLog = "CBalance: Waiting for answer from balance.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                pDateTime = DateTime.Now;
                Stopwatch pStopWatch = new Stopwatch();
                pStopWatch.Start();
                bool bStop = false;
                char cChar;
                while (true)
                {
                    Thread.Sleep(LoopSleep);
                    if (m_bSimulator == false)
                    {
                        try
                        {
                            i = m_pSerialPort.BytesToRead;
                        }
                        catch (Exception pException)
                        {
                            // Error
                            BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                            pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                            pEventArgs2.m_iStatus = BalanceStatus.Error;
                            raise_Response(this, pEventArgs2);
                            sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                            CDebug.Debug(sLog);
                            if (m_bLog) CDebug.Write(sLog);
                            goto Done;
                        }
                        while (i > 0)
                        {
                            try
                            {
                                cChar = (char)m_pSerialPort.ReadChar();
                            }
                            catch (Exception pException)
                            {
                                // Error
                                BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                                pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                                pEventArgs2.m_iStatus = BalanceStatus.Error;
                                raise_Response(this, pEventArgs2);
                                sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                                CDebug.Debug(sLog);
                                if (m_bLog) CDebug.Write(sLog);
                                goto Done;
                            }
                            // As in the OHAUS branch, reading stops at the first CR or LF, and
                            // neither character is kept in the buffer.
                            if ((cChar == '\n') || (cChar == '\r'))
                            {
                                bStop = true;
                                break;
                            }
                            sBuffer += cChar;
                        }
                    }
                    else
                    {
                        // Simulator
                        DateTime pDateTime3 = DateTime.Now;
                        DateTime pDateTime2 = DateTime.Now;
                        sBuffer =
                                CFormat.Format(
                                    pDateTime2.Second + "." + pDateTime3.Millisecond,
                                    CFormat.Right,
                                    " ",
                                    10
                                )
                                + " g  \n";
                        bStop = true;
                    }
                    if (bStop) break;
                    if (pStopWatch.ElapsedMilliseconds > MessageTimeout)
                    {
                        // Timeout waiting for answer
                        sLog = "CBalance: Timeout waiting for answer. Starting again.";
                        CDebug.Debug(sLog);
                        if (m_bLog) CDebug.Write(sLog);
                        goto Start;
                    }
                }
                // For example, a 16-character reply that starts "99012345" is stable because index
                // 2 is '0', and its characters 3 to 7 parse to 12345 grams; any status character
                // other than '0' only raises the waiting notice.
                sLog = "CBalance: Got message. [" + sBuffer + "]";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                sLog = "CBalance: Processing message.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                // A valid Dibal reply is exactly 16 characters after the line ending is removed,
                // and it starts with "99".
                if ((sBuffer.Length != 16) || (sBuffer.StartsWith("99") == false))
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                // Status
                if (sBuffer[2] != '0') // Unstable
                {
                    // Info
                    BalanceEventArgs pEventArgs3 = new BalanceEventArgs();
                    pEventArgs3.m_sMessage = "Čakam na stabilno stanje tehtnice.";
                    pEventArgs3.m_iStatus = BalanceStatus.Ok;
                    if (m_sLastMessage != pEventArgs3.m_sMessage)
                        raise_Response(this, pEventArgs3);
                    m_sLastMessage = pEventArgs3.m_sMessage;
                    sLog = "CBalance: Waiting for stable weight.";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                // Weight
                try
                {
                    // Positions 3 to 7 hold the weight as five characters.
                    dWeight = decimal.Parse(sBuffer.Substring(3, 5), new CultureInfo("en-US"));
                }
                catch (Exception)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                // Unit is always grams
                sUnit = "G";
            }
            else if (m_iType == BalanceType.Digi)
            {
                // Digi DS-150 balance

                // Receive answer

                // Start message:  2 (0x02)
                // End message:    3 (0x03)

                // Device -> Computer format:
                // 0x02 0x53 0x50 0x20 0x30 0x30 0x30 0x30 0x39 0x39 0x36 0x36 0x20 0x47 0x0d 0x0a - demo string

                // 0x02           start mesage (2)
                // 0x53           Status bit X - put weight on balance (4+2+1 means 4 and 2 and 1. see below)
                // 0x50           Status bit Y (always 0) (80)
                // 0x20           Shows number of <1.0 digits (32)
                // 0x30 0x30 0x30 0x30 0x39 0x39 0x36 0x36 result without point (48 48 48 48 57 57 54 54 means 9996) (in DS-183 there is no point: 65536g for example)
                // 0x20           (32)
                // 0x47           Unit (71)
                // 0x0d           \r (end of line) (13)
                // 0x0a           \n (end of message) (10)
                List<byte> pBuffer = new List<byte>();
                // Digi sends no request; this branch only listens for frames the scale sends on
                // its own, after the cycle's buffer clear has dropped anything received earlier.
                sLog = "CBalance: Waiting for answer from balance.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                pDateTime = DateTime.Now;
                Stopwatch pStopWatch = new Stopwatch();
                pStopWatch.Start();
                bool bStop = false;
                char cChar;
                while (true)
                {
                    Thread.Sleep(LoopSleep);
                    if (m_bSimulator == false)
                    {
                        try
                        {
                            i = m_pSerialPort.BytesToRead;
                        }
                        catch (Exception pException)
                        {
                            // Error
                            BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                            pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                            pEventArgs2.m_iStatus = BalanceStatus.Error;
                            raise_Response(this, pEventArgs2);
                            sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                            CDebug.Debug(sLog);
                            if (m_bLog) CDebug.Write(sLog);
                            goto Done;
                        }
                        while (i > 0)
                        {
                            try
                            {
                                cChar = (char)m_pSerialPort.ReadChar();
                            }
                            catch (Exception pException)
                            {
                                // Error
                                BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                                pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                                pEventArgs2.m_iStatus = BalanceStatus.Error;
                                raise_Response(this, pEventArgs2);
                                sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                                CDebug.Debug(sLog);
                                if (m_bLog) CDebug.Write(sLog);
                                goto Done;
                            }
                            // Every byte read is kept, the CR and the LF included, so the status
                            // byte and the digits are later found by fixed positions in this list.
                            pBuffer.Add((byte)cChar);
                            // Only a line of 37 or 38 bytes, counting the LF, is accepted as a
                            // frame. Shorter or longer lines are dropped and collection starts
                            // over.
                            if (cChar == '\n')
                            {
                                if (pBuffer.Count == 37 || pBuffer.Count == 38)
                                {
                                    bStop = true;
                                    break;
                                }
                                pBuffer.Clear();
                            }
                        }
                    }
                    else
                    {
                        // Simulator
                        pBuffer.AddRange(new byte[] { 0x02, 0x53, 0x50, 0x20, 0x30, 0x30, 0x30, 0x30, 0x39, 0x39, 0x36, 0x36, 0x20, 0x47, 0x0d, 0x0a });
                        // The simulated frame is 16 bytes long and is added in one step, without
                        // the 37 or 38 byte length test applied to frames read from the port.
                        bStop = true;
                    }
                    if (bStop == true) break;
                    if (pStopWatch.ElapsedMilliseconds > MessageTimeout)
                    {
                        // Timeout waiting for answer
                        sLog = "CBalance: Timeout waiting for answer. Starting again.";
                        CDebug.Debug(sLog);
                        if (m_bLog) CDebug.Write(sLog);
                        goto Start;
                    }
                }
                sLog = "CBalance: Got message.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                sLog = "CBalance: Processing message.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                // Status byte X:
                // Bit 0 (1): Balance was not zeroed after switching on
                // Bit 1 (2): Weight reading unstable - not sure that it is weight - there can be arguments like direction of wind etc
                // Bit 2 (4): Underload - weight is under zero - for example you have to set tere via -- menu but it is possible to has underload for example because of wind etc.
                // Bit 3 (8): Weight overflow - weight above max weight or scale
                // Bit 4 (16): scale underflow
                // Bit 5 (32): Digi value error - for example in case of weight overflow
                // Bit 6 (64): not used
                // Bit 7 (128): not used
                char cByteX = (char)pBuffer[1];
                // Six bytes from index 4, that is indexes 4 to 9, are read as ASCII text for the
                // weight, while the status byte comes from index 1.
                string sNumber = Encoding.ASCII.GetString(pBuffer.ToArray(), 4, 6);
                // A clear bit 1 is treated as not yet stable, so polling continues with an Ok
                // notice.
                if ((cByteX & (char)0x02) == 0x00) // weight is not stable yet
                {
                    BalanceEventArgs pEventArgs3 = new BalanceEventArgs();
                    pEventArgs3.m_sMessage = "Čakam na stabilno stanje tehtnice.";
                    pEventArgs3.m_iStatus = BalanceStatus.Ok;
                    if (m_sLastMessage != pEventArgs3.m_sMessage)
                        raise_Response(this, pEventArgs3);
                    m_sLastMessage = pEventArgs3.m_sMessage;
                    sLog = "CBalance: Waiting for stable weight.";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                // The bit tests run in order, and the first match wins; a status byte of 0x06, for
                // example, has bit 1 set (stable) and bit 2 set, so it raises the negative-weight
                // notice without the overload test being reached.
                if ((cByteX & (char)0x04) != 0x00) // underload
                {
                    BalanceEventArgs pEventArgs3 = new BalanceEventArgs();
                    pEventArgs3.m_sMessage = "Negativna teža.";
                    // Unlike the other protocols, every Digi status notice carries Ok rather than
                    // Error, and polling continues after each one.
                    pEventArgs3.m_iStatus = BalanceStatus.Ok;
                    if (m_sLastMessage != pEventArgs3.m_sMessage)
                        raise_Response(this, pEventArgs3);
                    m_sLastMessage = pEventArgs3.m_sMessage;
                    sLog = "CBalance: Negative weight.";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                if ((cByteX & (char)0x8) != 0x00) // overload
                {
                    BalanceEventArgs pEventArgs3 = new BalanceEventArgs();
                    pEventArgs3.m_sMessage = "Teža na tehtnici je prevelika.";
                    pEventArgs3.m_iStatus = BalanceStatus.Ok;
                    if (m_sLastMessage != pEventArgs3.m_sMessage)
                        raise_Response(this, pEventArgs3);
                    m_sLastMessage = pEventArgs3.m_sMessage;
                    sLog = "CBalance: Weight overflow.";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                if ((cByteX & (char)0x10) == (char)0x01) // underflow
                {
                    BalanceEventArgs pEventArgs3 = new BalanceEventArgs();
                    pEventArgs3.m_sMessage = "Teža na tehtnici je premajhna.";
                    pEventArgs3.m_iStatus = BalanceStatus.Ok;
                    if (m_sLastMessage != pEventArgs3.m_sMessage)
                        raise_Response(this, pEventArgs3);
                    m_sLastMessage = pEventArgs3.m_sMessage;
                    sLog = "CBalance: Weight underflow.";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                try
                {
                    // Digits without a decimal point parse as a whole number, so "012345" yields
                    // 12345, and the unit set below is KG for every Digi reading.
                    dWeight = decimal.Parse(sNumber, new CultureInfo("en-US"));
                }
                catch (Exception)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sNumber + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                // The unit is fixed to kilograms whatever the frame says.
                sUnit = "KG";
            }
            else if (m_iType == BalanceType.AgrAm)
            {
                // The buffer starts with '+' so that in simulator mode the sign is already
                // present.
                char cChar = '+';
                // The sign character that opens a reading is also kept as the first character of
                // the text parsed later.
                sLog = "CBalance: Waiting for begin message from balance. Expecting [+] or [-].";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                pDateTime = DateTime.Now;
                Stopwatch pStopWatch = new Stopwatch();
                pStopWatch.Start();
                bool bStop = false;
                // Wait for begin message
                while (true)
                {
                    // The shorter 50 ms sleep is used so the start character is caught soon after
                    // the key press.
                    Thread.Sleep(50);
                    // This loop checks no time limit; it ends only on '+' or '-', a port failure
                    // or a stop request, and each pass reads at most one character.
                    if (m_bSimulator == false)
                    {
                        try
                        {
                            i = m_pSerialPort.BytesToRead;
                        }
                        catch (Exception pException)
                        {
                            // Error
                            BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                            pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                            pEventArgs2.m_iStatus = BalanceStatus.Error;
                            raise_Response(this, pEventArgs2);
                            sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                            CDebug.Debug(sLog);
                            if (m_bLog) CDebug.Write(sLog);
                            goto Done;
                        }
                        if (i > 0)
                        {
                            try
                            {
                                cChar = (char)m_pSerialPort.ReadChar();
                            }
                            catch (Exception pException)
                            {
                                // Error
                                BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                                pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                                pEventArgs2.m_iStatus = BalanceStatus.Error;
                                raise_Response(this, pEventArgs2);
                                sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                                CDebug.Debug(sLog);
                                if (m_bLog) CDebug.Write(sLog);
                                goto Done;
                            }
                            if ((cChar == '-') || (cChar == '+'))
                            {
                                bStop = true;
                            }
                            else
                            {
                                sLog = "CBalance: Unknown answer from balance. [" + cChar + "]";
                                CDebug.Debug(sLog);
                                if (m_bLog) CDebug.Write(sLog);
                            }
                        }
                    }
                    else
                    {
                        bStop = true;
                    }
                    if (bStop) break;
                    // The stop check here lets Die end a wait that would otherwise last until PRT
                    // is pressed.
                    if (m_iStatus == Status.StopPending)
                        goto Done;
                }
                // Receive answer
                string sBuffer = cChar.ToString();
                sLog = "CBalance: Waiting for answer from balance.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                pDateTime = DateTime.Now;
                // The timeout for the rest of the message starts only after the sign has arrived,
                // so the time spent waiting for the key press is not counted.
                pStopWatch = new Stopwatch();
                pStopWatch.Start();
                bStop = false;
                while (true)
                {
                    Thread.Sleep(LoopSleep);
                    if (m_bSimulator == false)
                    {
                        try
                        {
                            i = m_pSerialPort.BytesToRead;
                        }
                        catch (Exception pException)
                        {
                            // Error
                            BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                            pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                            pEventArgs2.m_iStatus = BalanceStatus.Error;
                            raise_Response(this, pEventArgs2);
                            sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                            CDebug.Debug(sLog);
                            if (m_bLog) CDebug.Write(sLog);
                            goto Done;
                        }
                        while (i > 0)
                        {
                            try
                            {
                                cChar = (char)m_pSerialPort.ReadChar();
                            }
                            catch (Exception pException)
                            {
                                // Error
                                BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                                pEventArgs2.m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + pException.Message + "]";
                                pEventArgs2.m_iStatus = BalanceStatus.Error;
                                raise_Response(this, pEventArgs2);
                                sLog = "CBalance: Error reading from serial port. [" + pEventArgs2.m_sMessage + "]";
                                CDebug.Debug(sLog);
                                if (m_bLog) CDebug.Write(sLog);
                                goto Done;
                            }
                            if (cChar == '\n')
                            {
                                // Done
                                sLog = "CBalance: Received whole message.";
                                CDebug.Debug(sLog);
                                if (m_bLog) CDebug.Write(sLog);
                                bStop = true;
                                break;
                            }
                            else if (cChar != '\r')
                            {
                                // CR is dropped and LF ends the message, so both CR LF and a bare
                                // LF line ending are accepted.
                                sBuffer += cChar;
                            }
                        }
                    }
                    else
                    {
                        // Simulator
                        sBuffer = @"+0120.99 g";
                        bStop = true;
                    }
                    if (bStop) break;
                    if (pStopWatch.ElapsedMilliseconds > MessageTimeout)
                    {
                        // Timeout waiting for answer
                        sLog = "CBalance: Timeout waiting for answer. Received buffer [" + sBuffer + "]. Starting again.";
                        CDebug.Debug(sLog);
                        if (m_bLog) CDebug.Write(sLog);
                        goto Start;
                    }
                }
                if (sBuffer.Length == 0)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                sLog = "CBalance: Got message. [" + sBuffer + "]";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
                // The trimmed message must split into exactly two fields, the number and the unit,
                // with one space between them. For example, "+0120.99 g" gives 120.99 and "G".
                string[] pValues = sBuffer.Trim().Split(' ');
                // Extra spaces, as in "+0120.99  g", produce an empty middle field and three
                // fields in all, so such a reply is rejected and the cycle repeats.
                if ((pValues.Length != 2) || (pValues[0].Length == 0) || (pValues[1].Length == 0))
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                try
                {
                    dWeight = decimal.Parse(pValues[0], new CultureInfo("en-US"));
                }
                catch (Exception)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                try
                {
                    sUnit = pValues[1].ToUpper();
                }
                catch (Exception)
                {
                    sLog = "CBalance: Unknown answer from balance. [" + sBuffer + "]";
                    CDebug.Debug(sLog);
                    if (m_bLog) CDebug.Write(sLog);
                    continue;
                }
                if ((sUnit != null) && (!sUnit.Equals(""))) sUnit = sUnit.Trim();
            }
            // Check weight
            if (m_iMinWeight != null && dWeight < (decimal)m_iMinWeight)
            {
                // Weight underflow
                BalanceEventArgs pEventArgs3 = new BalanceEventArgs();
                // For example, with a boxed minimum of 0.5m, a reading of 0.3 raises this
                // too-light Error; the cycle then repeats, because only the final else leaves the
                // loop.
                pEventArgs3.m_sMessage = "Teža na tehtnici je premajhna.";
                pEventArgs3.m_iStatus = BalanceStatus.Error;
                if (m_sLastMessage != pEventArgs3.m_sMessage)
                    raise_Response(this, pEventArgs3);
                m_sLastMessage = pEventArgs3.m_sMessage;
                sLog = "CBalance: Read weight under minimal weight.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
            }
            else if (m_iMaxWeight != null && dWeight > (decimal)m_iMaxWeight)
            {
                // Weight overflow
                BalanceEventArgs pEventArgs3 = new BalanceEventArgs();
                // The maximum is tested only when the minimum passed; both limits compare the raw
                // parsed value, before any rounding is applied.
                pEventArgs3.m_sMessage = "Teža na tehtnici je prevelika.";
                pEventArgs3.m_iStatus = BalanceStatus.Error;
                if (m_sLastMessage != pEventArgs3.m_sMessage)
                    raise_Response(this, pEventArgs3);
                m_sLastMessage = pEventArgs3.m_sMessage;
                sLog = "CBalance: Read weight over maximal weight.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
            }
            else if (dWeight == (decimal)iSimulatorUnderWeight)
            {
                // Error
                BalanceEventArgs pEventArgs3 = new BalanceEventArgs();
                // A reading of exactly zero, such as "0.000", counts as an empty pan and is
                // reported as Error, while polling goes on.
                pEventArgs3.m_sMessage = "Tehtnica je prazna.";
                pEventArgs3.m_iStatus = BalanceStatus.Error;
                if (m_sLastMessage != pEventArgs3.m_sMessage)
                    raise_Response(this, pEventArgs3);
                m_sLastMessage = pEventArgs3.m_sMessage;
                sLog = "CBalance: Balance is empty.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
            }
            else if (dWeight < (decimal)iSimulatorUnderWeight)
            {
                // A negative reading that passed the minimum test is only logged; no event is
                // raised, and the cycle repeats.
                sLog = "CBalance: Weight under zero.";
                CDebug.Debug(sLog);
                if (m_bLog) CDebug.Write(sLog);
            }
            else
            {
                // The only normal way out of the polling loop is a weight that passed every check
                // above.
                break;
            }
        }

        // Round weight
        if (m_iRound != null)
            dWeight = Math.Round(dWeight, (int)m_iRound);

        // Convert unit
        BalanceUnit pBalanceUnit;
        // Units are compared in upper case because every protocol upper-cases or fixes them. Any
        // text not listed becomes Unknown, but the raw text still goes to the caller in m_sUnit.
        if (sUnit == "G")
            pBalanceUnit = BalanceUnit.G;
        else if (sUnit == "KG")
            pBalanceUnit = BalanceUnit.KG;
        else if (sUnit == "MG")
            pBalanceUnit = BalanceUnit.MG;
        else if (sUnit == "CT")
            pBalanceUnit = BalanceUnit.CT;
        else if (sUnit == "LB")
            pBalanceUnit = BalanceUnit.LB;
        else if (sUnit == "OZ")
            pBalanceUnit = BalanceUnit.OZ;
        else if (sUnit == "OZT")
            pBalanceUnit = BalanceUnit.OZT;
        else if (sUnit == "GN")
            pBalanceUnit = BalanceUnit.GN;
        else if (sUnit == "DWT")
            pBalanceUnit = BalanceUnit.DWT;
        else if (sUnit == "MOMME")
            pBalanceUnit = BalanceUnit.Momme;
        else if (sUnit == "MESGHAL")
            pBalanceUnit = BalanceUnit.Mesghal;
        else if (sUnit == "TAEL")
            pBalanceUnit = BalanceUnit.Tael;
        else if (sUnit == "TICAL")
            pBalanceUnit = BalanceUnit.Tical;
        else if (sUnit == "TOLA")
            pBalanceUnit = BalanceUnit.Tola;
        else if (sUnit == "BAHT")
            pBalanceUnit = BalanceUnit.Baht;
        else pBalanceUnit = BalanceUnit.Unknown;

        // The success event is raised only if Die has not switched the status to StopPending in
        // the meantime. In that case the loop at Done reports Aborted instead of a weight.
        if (m_iStatus == Status.Running)
        {
            // Setting Stopped first makes the loop after Done exit on its first pass and makes a
            // later Die call do nothing for this finished run.
            m_iStatus = Status.Stopped;
            BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
            // The weight was rounded above with Math.Round on a decimal, which rounds halves to
            // even, so 12.345 with two decimals becomes 12.34; the sl-SI culture then prints it
            // with a decimal comma as "12,34".
            pEventArgs2.m_sMessage = "Teža je uspešno prejeta (" +
                dWeight.ToString(new CultureInfo("sl-SI")) + " " + sUnit + ").";
            pEventArgs2.m_iStatus = BalanceStatus.Successful;
            // Only this Successful event fills the unit and weight fields; every other event
            // raised in this class carries just a message and a status.
            pEventArgs2.m_iUnit = pBalanceUnit;
            pEventArgs2.m_sUnit = sUnit;
            pEventArgs2.m_iWeight = dWeight;
            if (m_sLastMessage != pEventArgs2.m_sMessage)
                raise_Response(this, pEventArgs2);
            m_sLastMessage = pEventArgs2.m_sMessage;
            sLog = "CBalance: Successful. [" + dWeight + " " + sUnit + "]";
            CDebug.Debug(sLog);
            if (m_bLog) CDebug.Write(sLog);
        }

        // Every error path jumps here with the status still Running, and so does the normal path
        // after success.
        Done:
        // End connection
        try
        {
            // A failure to close is only logged, so the wait for the stop request below always
            // runs.
            if (m_bSimulator == false)
            {
                m_pSerialPort.Close();
            }
        }
        catch (Exception ex3)
        {
            string s = "CBalance: Error closing serial port. [" + ex3.Message + "]";
            CDebug.Debug(s);
            if (m_bLog) CDebug.Write(s);
        }
        // The thread leaves only once the status is Stopped. After an error it keeps sleeping
        // here, polling every 500 ms, until Die sets StopPending; it then raises Aborted and
        // exits.
        while (true)
        {
            if (m_iStatus == Status.StopPending)
            {
                // Stopped is set before the Aborted event is raised, so the test just below ends
                // the loop on this same pass.
                m_iStatus = Status.Stopped;
                BalanceEventArgs pEventArgs2 = new BalanceEventArgs();
                pEventArgs2.m_sMessage = "Tehtanje je prekinjeno.";
                string sLog2 = "CBalance: Transaction aborted successfully.";
                CDebug.Debug(sLog2);
                if (m_bLog) CDebug.Write(sLog2);
                pEventArgs2.m_iStatus = BalanceStatus.Aborted;
                raise_Response(this, pEventArgs2);
            }
            // After success the status is already Stopped, so the loop breaks on its first pass
            // without sleeping.
            if (m_iStatus == Status.Stopped)
                break;
            Thread.Sleep(500);
        }
        // The de-duplication memory is reset so that the next GetWeight shows its first messages
        // again, even if their text matches this run's last one.
        m_sLastMessage = null;
        string sLog3 = "CBalance: Closing thread.";
        if (m_bLog) CDebug.Write(sLog3);
        CDebug.Debug(sLog3);
    } // MainLoop
} // CBalance
