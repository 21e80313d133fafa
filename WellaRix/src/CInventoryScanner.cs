/*
 * Runs an inventory transfer from a scanner over a serial port on a background thread and reports
 * each step through the Response event. Set m_bSimulator and subscribe to Response before calling
 * Transaction, which builds the port and starts MainLoop. MainLoop opens the port and throws away
 * stale input. Unless the type is InterTechnology, it then waits for ENQ. After that it sends ACK
 * and collects an opening block, a data block or EOT, each within 5 seconds. Data blocks are split
 * into sequence, barcode and amount and raised as events. EOT, an error or a timeout closes the
 * port and clears m_bRun, which Die also clears from the caller's side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO.Ports;

    /// <summary>
    /// Owns one serial port and one worker thread per Transaction call; all results leave the class
    /// only as Response events.
    /// </summary>
    class CInventoryScanner : IDisposable
    {
        /// <summary>
        /// When true, no SerialPort is created or touched: the ENQ is faked and replies come from a
        /// fixed in-memory queue. Transaction and MainLoop both read it, so it must be set before
        /// Transaction is called.
        /// </summary>
        public bool m_bSimulator;
        private string m_sRequest;
        /// <summary>
        /// Created in Transaction on the caller's thread, then opened, read, written and closed
        /// only by the worker thread.
        /// </summary>
        private SerialPort m_pSerialPort;
        /// <summary>
        /// Set to true by the worker when it starts and cleared by Die or by the worker's exit
        /// path; the outer listen loop runs only while it holds.
        /// </summary>
        private bool m_bRun;
        /// <summary>
        /// Decides whether the ENQ handshake is required and is copied into most events so handlers
        /// can tell the scanner kind.
        /// </summary>
        InventoryScannerType m_iType;
        /// <summary>
        /// When set, each diagnostic goes to CDebug.Write in addition to CDebug.Debug.
        /// </summary>
        bool m_bLog;

        #region ..:: Event delegates ::..

        /// <summary>
        /// Handlers run on the thread that raises the event: the caller's thread for Transaction's
        /// port error and for Die, and the worker thread for everything raised inside MainLoop.
        /// </summary>
        public event InventoryScannerEventHandler Response;
        public CInventoryScanner()
        {
            // Off by default, so a real port is used unless the caller switches the flag before
            // Transaction.
            m_bSimulator = false;
        }

        protected void OnResponse(object sender, InventoryScannerEventArgs e)
        {
            // Copying the delegate into a local means an unsubscribe between the null check and
            // the call cannot leave a null to invoke.
            InventoryScannerEventHandler handler = Response;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
        #endregion
        private Thread m_pThread;

        /// <summary>
        /// Only the port is constructed here; opening it happens on the worker thread, so open
        /// errors arrive later as events rather than as exceptions from this call.
        /// </summary>
        public void Transaction(InventoryScannerType iType, string sPortName, int iBaudRate, int iDataBits, Parity pParity, Handshake pHandshake, StopBits pStopBits, bool bLog)
        {
            m_iType = iType;
            // The worker sets this to true when it starts. If Die runs before the worker reaches
            // that point, it still sees false and reports Aborted.
            m_bRun = false;
            m_bLog = bLog;
           
            try
            {
                if (!m_bSimulator)
                {
                    m_pSerialPort = new SerialPort(sPortName, iBaudRate, pParity, iDataBits, pStopBits);
                    m_pSerialPort.Handshake = pHandshake;
                    // With 200 ms timeouts, a stalled read or write throws a TimeoutException,
                    // which the worker's catch blocks turn into an Error event.
                    m_pSerialPort.ReadTimeout = 200;
                    m_pSerialPort.WriteTimeout = 200;
                }
            }
            catch (Exception e)
            {
                // A failure while building the port, such as an invalid setting, is reported as an
                // Error event and no thread is started.
                InventoryScannerEventArgs ea = new InventoryScannerEventArgs();
                ea.m_iType = m_iType;
                ea.m_sMessage = "Napaka pri odpiranju serijskega porta. [" + e.Message + "]";
                ea.m_iStatus = InventoryScannerStatus.Error;
                CDebug.Debug("CInventoryScanner: Error while opening serial port. [" + ea.m_sMessage + "]");
                if (m_bLog)
                {
                    CDebug.Write("CInventoryScanner: Error while opening serial port. [" + ea.m_sMessage + "]");
                }
                OnResponse(this, ea);
                return;
            }
            // A thread created this way is a foreground thread, so it keeps the process alive
            // until MainLoop returns.
            m_pThread = new Thread(new ThreadStart(this.MainLoop));
            m_pThread.Name = "InventoryScanner";
            m_pThread.Start();
        }

        /// <summary>
        /// Clearing m_bRun stops the worker only when it next returns to the top of its listen
        /// loop; the ENQ wait and the inner answer wait do not check the flag.
        /// </summary>
        public void Die()
        {
            if (m_bRun)
            {
                // Status Ok here means a running transfer was asked to stop, while Aborted in the
                // else branch means no transfer was running at the time.
                m_bRun = false;

                InventoryScannerEventArgs ea = new InventoryScannerEventArgs();
                ea.m_iType = m_iType;
                ea.m_sMessage = "Prekinjam proces ...";
                CDebug.Debug("CInventoryScanner: Transaction aborted successfully.");
                if (m_bLog)
                {
                    CDebug.Write("CInventoryScanner: Transaction aborted successfully..");
                }
                ea.m_iStatus = InventoryScannerStatus.Ok;
                OnResponse(this, ea);
            }
            else
            {
                InventoryScannerEventArgs ea = new InventoryScannerEventArgs();
                ea.m_iType = m_iType;
                ea.m_sMessage = "Proces je bil zaključen.";
                CDebug.Debug("CInventoryScanner: Transaction aborted successfully.");
                if (m_bLog)
                {
                    CDebug.Write("CInventoryScanner: Transaction aborted successfully..");
                }
                ea.m_iStatus = InventoryScannerStatus.Aborted;
                OnResponse(this, ea);
            }
        }

        /// <summary>
        /// Every path, whether successful, failed or timed out, ends at the OUT label, which closes
        /// the port and clears m_bRun.
        /// </summary>
        private void MainLoop()
        {
            CDebug.Debug("CInventoryScanner: Started new thread.");
            if (m_bLog)
            {
                CDebug.Write("CInventoryScanner: Started new thread.");
            }
            m_bRun = true;
            InventoryScannerEventArgs ea;

            // This same object is raised again when the opening block arrives, with its message
            // changed, so a handler that keeps the reference will see its text change.
            InventoryScannerEventArgs startMessage = new InventoryScannerEventArgs();
            startMessage.m_iType = m_iType;
            startMessage.m_sMessage = "Vzpostavljanje komunikacije.";
            startMessage.m_iStatus = InventoryScannerStatus.Ok;
            OnResponse(this, startMessage);
            try
            {
                if (!m_bSimulator)
                {
                    // Opening happens here rather than in Transaction; the 200 ms sleep passes
                    // before any input is drained.
                    m_pSerialPort.Open();
                    Thread.Sleep(200);
                }
            }
            catch (Exception ex)
            {
                ea = new InventoryScannerEventArgs();
                ea.m_iType = m_iType;
                ea.m_sMessage = "Napaka pri inicializaciji čitalca. [" + ex.Message + "]";
                ea.m_iStatus = InventoryScannerStatus.Error;
                CDebug.Debug("CInventoryScanner: Error while initialising scanner. [" + ea.m_sMessage + "]");
                if (m_bLog)
                {
                    CDebug.Write("CInventoryScanner: Error while initialising scanner. [" + ea.m_sMessage + "]");
                }
                OnResponse(this, ea);
                goto OUT;
            }
            // Read everything that may be still in the buffer
            if (!m_bSimulator)
            {
                try
                {
                    // Characters already waiting are read in one call and only logged, never
                    // parsed; bytes arriving after this check remain for the ENQ wait.
                    Int32 bytesIn = m_pSerialPort.BytesToRead;
                    if (bytesIn > 0)
                    {
                        Char[] inChars = new Char[bytesIn];
                        try
                        {
                            m_pSerialPort.Read(inChars, 0, bytesIn);
                        }
                        catch (Exception ex)
                        {
                            ea = new InventoryScannerEventArgs();
                            ea.m_iType = m_iType;
                            ea.m_sMessage = "Napaka pri prejemanju zahtevke iz terminala. [" + ex.Message + "]";
                            ea.m_iStatus = InventoryScannerStatus.Error;
                            CDebug.Debug("CInventoryScanner: Error reading from serial port. [" + ea.m_sMessage + "]");
                            if (m_bLog)
                            {
                                CDebug.Write("CInventoryScanner: Error reading from serial port. [" + ea.m_sMessage + "]");
                            }
                            OnResponse(this, ea);
                            goto OUT;
                        }
                        string sl = new String(inChars, 0, bytesIn);
                        CDebug.Debug("CInventoryScanner: Clearing buffer. [" + sl + "]");
                        if (m_bLog)
                        {
                            CDebug.Write("CInventoryScanner: Clearing buffer. [" + sl + "]");
                        }
                    }
                }
                catch (Exception e)
                {
                    ea = new InventoryScannerEventArgs();
                    ea.m_iType = m_iType;
                    ea.m_sMessage = "Napaka pri prejemanju zahtevke iz čitalca. [" + e.Message + "]";
                    ea.m_iStatus = InventoryScannerStatus.Error;
                    CDebug.Debug("CInventoryScanner: Error reading from serial port. [" + ea.m_sMessage + "]");
                    if (m_bLog)
                    {
                        CDebug.Write("CInventoryScanner: Error reading from serial port. [" + ea.m_sMessage + "]");
                    }
                    OnResponse(this, ea);
                    goto OUT;
                }
            }
            // InterTechnology scanners skip straight to sending ACK. Every other type must first
            // send ENQ (char 5) within 5 seconds of this point.
            if (m_iType != InventoryScannerType.InterTechnology)
            {
                #region NipponDenso ali Intermec
                // Wait for ENQ from the scanner
                DateTime start = DateTime.Now;
                while (true)
                {
                    // Starting at 1 makes the simulator always take the read branch, where ENQ is
                    // supplied without a port.
                    Int32 bytesIn = 1;
                    if (!m_bSimulator)
                    {
                        try
                        {
                            bytesIn = m_pSerialPort.BytesToRead;
                        }
                        catch (Exception e)
                        {
                            ea = new InventoryScannerEventArgs();
                            ea.m_iType = m_iType;
                            ea.m_sMessage = "Napaka pri prejemanju zahtevke iz čitalca. Postopek prekinjen. [" + e.Message + "]";
                            ea.m_iStatus = InventoryScannerStatus.Error;
                            CDebug.Debug("CInventoryScanner: Error reading from serial port. [" + ea.m_sMessage + "]");
                            if (m_bLog)
                            {
                                CDebug.Write("CInventoryScanner: Error reading from serial port. [" + ea.m_sMessage + "]");
                            }
                            OnResponse(this, ea);
                            goto OUT;
                        }
                    }
                    if (bytesIn > 0)
                    {
                        // Exactly one character is read. If it is anything other than ENQ, the
                        // transfer ends with an error rather than skipping ahead.
                        Char[] inChars = new Char[1];
                        String s = null;
                        try
                        {
                            if (m_bSimulator) inChars[0] = (char)5; // ENQ
                            else m_pSerialPort.Read(inChars, 0, 1);
                        }
                        catch (Exception e)
                        {
                            ea = new InventoryScannerEventArgs();
                            ea.m_iType = m_iType;
                            ea.m_sMessage = "Napaka pri prejemanju zahtevke iz terminala. Postopek prekinjen. [" + e.Message + "]";
                            ea.m_iStatus = InventoryScannerStatus.Error;
                            CDebug.Debug("CInventoryScanner: Error reading from serial port. [" + ea.m_sMessage + "]");
                            if (m_bLog)
                            {
                                CDebug.Write("CInventoryScanner: Error reading from serial port. [" + ea.m_sMessage + "]");
                            }
                            OnResponse(this, ea);
                            goto OUT;
                        }
                        s = new String(inChars, 0, 1);
                        if (!s.StartsWith("" + (char)5))
                        {
                            ea = new InventoryScannerEventArgs();
                            ea.m_iType = m_iType;
                            ea.m_sMessage = "Čitalec je vrnil neznano zahtevko.";
                            ea.m_iStatus = InventoryScannerStatus.Error;
                            CDebug.Debug("CInventoryScanner: Got unknown request from terminal. Expected ENQ but received [" + s[0] + "].");
                            if (m_bLog)
                            {
                                CDebug.Write("CInventoryScanner: Got unknown request from terminal. Expected ENQ but received [" + s[0] + "].");
                            }
                            OnResponse(this, ea);
                            goto OUT;
                        }
                        else break;
                    }
                    else // Nothing to read, wait
                    {
                        // The start time is taken once before the loop, so the 5-second limit
                        // covers the whole wait. Polls are spaced about 30 ms apart.
                        if ((DateTime.Now - start).TotalSeconds > 5)
                        {
                            ea = new InventoryScannerEventArgs();
                            ea.m_iType = m_iType;
                            ea.m_sMessage = "Čas čakanja na odgovor čitalca je potekel.";
                            ea.m_iStatus = InventoryScannerStatus.Error;
                            CDebug.Debug("CInventoryScanner: Time out waiting for ENQ.");
                            if (m_bLog)
                            {
                                CDebug.Write("CInventoryScanner: Time out waiting for ENQ.");
                            }
                            OnResponse(this, ea);
                            goto OUT;
                        }
                        Thread.Sleep(30);
                    }
                } // End of endless loop
                #endregion
            }
            // The simulator feeds one opening block, then five data blocks, then EOT. Each data
            // block is 31 characters: STX, a 5-digit sequence, a 13-character barcode, a 10-digit
            // amount, ETX and one trailing character.
            Queue simulatorQueue = null;
            if (m_bSimulator)
            {
                simulatorQueue = new Queue();
                simulatorQueue.Enqueue((char)1 + "First line" + (char)3 + "X");
                simulatorQueue.Enqueue((char)2 + "00001" + "1000000000016" + "0000000010" + (char)3 + "X");
                simulatorQueue.Enqueue((char)2 + "00002" + "2000000000046" + "0000000020" + (char)3 + "X");
                simulatorQueue.Enqueue((char)2 + "00003" + "3838902408214" + "0000000030" + (char)3 + "X");
                simulatorQueue.Enqueue((char)2 + "00004" + "4032668147861" + "0000000040" + (char)3 + "X");
                simulatorQueue.Enqueue((char)2 + "00005" + "5000000000012" + "0000000050" + (char)3 + "X");
                simulatorQueue.Enqueue((char)4 + "");
            }
            // Main listen loop
            while (m_bRun)
            {
                try
                {
                    if (!m_bSimulator)
                    {
                        m_pSerialPort.Write("" + (char)6);
                    }
                }
                catch (Exception e)
                {
                    ea = new InventoryScannerEventArgs();
                    ea.m_iType = m_iType;
                    ea.m_sMessage = "Napaka pri pošiljanju zahtevke na čitalec. Postopek prekinjen. [" + e.Message + "]";
                    ea.m_iStatus = InventoryScannerStatus.Error;
                    CDebug.Debug("CInventoryScanner: Error while sending request to terminal. [" + ea.m_sMessage + "]");
                    if (m_bLog)
                    {
                        CDebug.Write("CInventoryScanner: Error while sending request to terminal. [" + ea.m_sMessage + "]");
                    }
                    OnResponse(this, ea);
                    break;
                }
                // The buffer is reset once per pass. Inside the wait loop below it only grows, so
                // a block arriving in several pieces is joined before it is matched.
                String s = "";
                // Wait for an answer
                int maxSeconds = 5;
                DateTime start = DateTime.Now;
                while (true)
                {
                    if (m_bSimulator)
                    {
                        // In the simulator each poll replaces the buffer with one queued string.
                        // An empty queue leaves the buffer as it was.
                        if (simulatorQueue.Count > 0)
                        {
                            s = simulatorQueue.Dequeue() as String;
                        }
                    }
                    else
                    {
                        Int32 bytesIn;
                        // The loop reads one character at a time until BytesToRead reports zero,
                        // so bytes that arrive during the loop extend it.
                        do
                        {
                            try
                            {
                                bytesIn = m_pSerialPort.BytesToRead;
                            }
                            catch (Exception e)
                            {
                                ea = new InventoryScannerEventArgs();
                                ea.m_iType = m_iType;
                                ea.m_sMessage = "Napaka pri prejemanju zahtevke iz terminala. [" + e.Message + "]";
                                ea.m_iStatus = InventoryScannerStatus.Error;
                                CDebug.Debug("CInventoryScanner: Error reading from serial port. [" + ea.m_sMessage + "]");
                                if (m_bLog)
                                {
                                    CDebug.Write("CInventoryScanner: Error reading from serial port. [" + ea.m_sMessage + "]");
                                }
                                OnResponse(this, ea);
                                goto OUT;
                            }
                            if (bytesIn > 0)
                            {
                                Char[] inChars = new Char[1];
                                try
                                {
                                    m_pSerialPort.Read(inChars, 0, 1);
                                }
                                catch (Exception e)
                                {
                                    ea = new InventoryScannerEventArgs();
                                    ea.m_iType = m_iType;
                                    ea.m_sMessage = "Napaka pri prejemanju zahtevke iz čitalca. [" + e.Message + "]";
                                    ea.m_iStatus = InventoryScannerStatus.Error;
                                    CDebug.Debug("CInventoryScanner: Error reading from serial port. [" + ea.m_sMessage + "]");
                                    if (m_bLog)
                                    {
                                        CDebug.Write("CInventoryScanner: Error reading from serial port. [" + ea.m_sMessage + "]");
                                    }
                                    OnResponse(this, ea);
                                    goto OUT;
                                }
                                s += new String(inChars, 0, 1);
                            }
                        }
                        while (bytesIn > 0);
                    }
                    // EOT is checked first and only as the first character. It is answered with a
                    // final ACK and reported as Successful, after which the worker exits.
                    if (s.Length > 0 && s[0] == (char)4)
                    {
                        try
                        {
                            if (!m_bSimulator)
                            {
                                m_pSerialPort.Write("" + (char)6);
                            }
                        }
                        catch (Exception e)
                        {
                            ea = new InventoryScannerEventArgs();
                            ea.m_iType = m_iType;
                            ea.m_sMessage = "Napaka pri pošiljanju zahtevke na čitalec. Postopek prekinjen. [" + e.Message + "]";
                            ea.m_iStatus = InventoryScannerStatus.Error;
                            CDebug.Debug("CInventoryScanner: Error while sending request to terminal. [" + ea.m_sMessage + "]");
                            if (m_bLog)
                            {
                                CDebug.Write("CInventoryScanner: Error while sending request to terminal. [" + ea.m_sMessage + "]");
                            }
                            OnResponse(this, ea);
                            goto OUT;
                        }
                        ea = new InventoryScannerEventArgs();
                        ea.m_iType = m_iType;
                        ea.m_sMessage = "Prenos je uspešno zaključen.";
                        ea.m_iStatus = InventoryScannerStatus.Successful;
                        CDebug.Debug("CInventoryScanner: Successful.");
                        if (m_bLog)
                        {
                            CDebug.Write("CInventoryScanner: Successful.");
                        }
                        OnResponse(this, ea);
                        goto OUT;
                    }
                    // Check for Opening bocks
                    if (s.Length > 2 && s[0] == (char)1 && s[s.Length - 2] == (char)3)
                    {
                        // Reusing startMessage turns the earlier connecting notice into an
                        // established notice. Breaking out lets the next pass send ACK.
                        startMessage.m_sMessage = "Komunikacija je vzpostavljena.";
                        startMessage.m_iStatus = InventoryScannerStatus.Ok;
                        CDebug.Debug("CInventoryScanner: Successful connection.");
                        if (m_bLog)
                        {
                            CDebug.Write("CInventoryScanner: New message.");
                        }
                        OnResponse(this, startMessage);
                        break;
                    }
                    // Check for data blocks; one shorter than its three fields is not taken, and
                    // the wait for a whole block times out.
                    if (s.Length >= 29 && s[0] == (char)2 && s[s.Length - 2] == (char)3)
                    {
                        string xsl = s.Substring(1, 5).Trim();
                        string sl = s.Substring(6, 13).Trim();
                        string bk = s.Substring(19, 10).Trim();
                        int iN;
                        try
                        {
                            // A non-numeric sequence field does not stop the transfer; it is
                            // reported as sequence 0.
                            iN = Int32.Parse(xsl);
                        }
                        catch (Exception)
                        {
                            iN = 0;
                        }
                        decimal mb = 0;
                        try
                        {
                            string testVal = bk;
                            // Check trailing .; In Slovenia 0,50- 
                            if (testVal.StartsWith(".")) // [.   50]
                            {
                                // For example, the trimmed field ".  0,50" becomes "  0,50" and
                                // then "  0.50". It parses to 0.50 because leading spaces are
                                // allowed, and negation gives -0.50.
                                testVal = testVal.Remove(0, 1);
                                testVal = testVal.Replace(",", ".");
                                // Because of the fixed en-US culture, "." is always the decimal
                                // separator here, whatever culture the thread uses.
                                mb = -decimal.Parse(testVal, new System.Globalization.CultureInfo("en-US")); // Critical; need to parse in same format english
                            }
                            else
                            {
                                // Without the leading dot the value stays positive: "0000000010"
                                // parses to 10 and "12,5" becomes "12.5", which parses to 12.5.
                                testVal = testVal.Replace(",", ".");
                                mb = decimal.Parse(testVal, new System.Globalization.CultureInfo("en-US")); // Critical; need to parse in same format english
                            }
                        }
                        catch (Exception)
                        {
                            // An unreadable amount is reported with amount 0 and the raw text in
                            // m_sAmount. Breaking out still leads to an ACK on the next pass, so
                            // the transfer goes on to the next block.
                            ea = new InventoryScannerEventArgs();
                            ea.m_sBarcode = sl;
                            ea.m_iAmount = 0m;
                            ea.m_iType = m_iType;
                            ea.m_sAmount = bk;
                            ea.m_iSequence = iN;
                            ea.m_sMessage = "Napaka pri branju količine za [" + sl + "]. Upoštevana bo količina 0.";
                            ea.m_iStatus = InventoryScannerStatus.BarcodeReadError;
                            CDebug.Debug("CInventoryScanner: Waiting for reply timed out.");
                            if (m_bLog)
                            {
                                CDebug.Write("CInventoryScanner: Waiting for reply timed out.");
                            }
                            OnResponse(this, ea);
                            break;
                        }
                        // Both the raw amount text and the parsed decimal are passed on. The
                        // message formats the decimal with four places in Slovenian style, so 10
                        // shows as "10,0000".
                        ea = new InventoryScannerEventArgs();
                        ea.m_sBarcode = sl;
                        ea.m_sAmount = bk;
                        ea.m_iAmount = mb;
                        ea.m_iSequence = iN;
                        ea.m_sMessage = "Barkoda [" + sl + "] Količina [" + mb.ToString("N4", new System.Globalization.CultureInfo("sl-SI")) + "]";
                        ea.m_iStatus = InventoryScannerStatus.BarcodeReadSuccessful;
                        CDebug.Debug("CInventoryScanner: Successful read. Barcode [" + sl + "] Amount [" + mb.ToString("N4", new System.Globalization.CultureInfo("sl-SI")) + "]");
                        if (m_bLog)
                        {
                            CDebug.Write("CInventoryScanner: New message.");
                        }
                        OnResponse(this, ea);
                        break;
                    }
                    // The limit is counted from just after this pass's ACK, so each message has
                    // its own 5 seconds. Unmatched partial data does not reset it.
                    TimeSpan elapsed = DateTime.Now - start;
                    if (elapsed.TotalSeconds > maxSeconds)
                    {
                        ea = new InventoryScannerEventArgs();
                        ea.m_iType = m_iType;
                        ea.m_sMessage = "Čas čakanja na odgovor čitalca je potekel. Postopek prekinjen.";
                        ea.m_iStatus = InventoryScannerStatus.Error;
                        CDebug.Debug("CInventoryScanner: Waiting for reply timed out.");
                        if (m_bLog)
                        {
                            CDebug.Write("CInventoryScanner: Waiting for reply timed out.");
                        }
                        OnResponse(this, ea);
                        goto OUT;
                    }
                    // Polls are about 30 ms apart, which gives roughly 160 checks before the
                    // 5-second limit.
                    Thread.Sleep(30);
                }
            }
        // The normal end of the outer loop also lands here, whether Die cleared m_bRun or the ACK
        // write failed.
        OUT:;
            if (!m_bSimulator)
            {
                try
                {
                    // The port may never have opened if Open threw, so it is closed only when
                    // open. A failure while closing is logged but not raised as an event.
                    if (m_pSerialPort.IsOpen)
                    {
                        m_pSerialPort.Close();
                        Thread.Sleep(200);
                    }
                }
                catch (Exception ex)
                {
                    CDebug.Debug("CInventoryScanner: Error closing serial port. [" + ex.Message + "]");
                    if (m_bLog)
                    {
                        CDebug.Write("CInventoryScanner: Error closing serial port. [" + ex.Message + "]");
                    }
                }
            }
            // Clearing the flag here means a later Die call reports Aborted instead of Ok.
            m_bRun = false;
            CDebug.Debug("CInventoryScanner: Closing thread.");
            if (m_bLog)
            {
                CDebug.Write("CInventoryScanner: Closing thread.");
            }
        }

        #region IDisposable Members
        private void ReleaseResources()
        {
        }

        /// <summary>
        /// With disposing true, cleanup goes through ReleaseResources. Subclasses can override this
        /// to add their own cleanup under the same flag.
        /// </summary>
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        } // Dispose()

        public void Dispose()
        {
            this.Dispose(true);
            // Cleanup has already run through Dispose(true), so the runtime is told not to
            // finalize this instance.
            GC.SuppressFinalize(this);
        }
        #endregion
    } // class 
