/*
 * Drives a card payment terminal over one of two links and reports every stage through the
 * Response event. The serial overload of Transaction builds a checksummed request frame on the
 * caller's thread and starts HypercomMainLoop on a worker thread. That loop sends the frame, waits
 * for an ACK byte, then reads framed replies until a final result, answering each with ACK or NAK.
 * The network overload stores its parameters in fields and starts XentaMainLoop instead. That loop
 * exchanges length-prefixed XML messages over a TCP stream kept in m_pNetworkStream across calls.
 * Both loops set m_bRun while they run, and Die reads that flag.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Each Transaction call overwrites the shared fields and m_pThread, and the worker keeps reading
/// those fields while it runs. A second call made while m_bRun is still true therefore changes what
/// the running worker sees. Each call also takes a new thread; nothing waits for the previous one.
/// </summary>
class CEft : IDisposable
{
    //****************************************
    //VARIABLES
    //****************************************
    //PUBLIC
    public bool m_bSimulator;

    //PRIVATE
    private System.Threading.Thread m_pThread;
    /// <summary>
    /// Transaction clears this before starting the worker. The worker sets it true as one of its
    /// first steps and clears it again at its exit label, and Die chooses its reply status from it.
    /// Between Thread.Start and the worker's first statements it is still false.
    /// </summary>
    private bool m_bRun;
    /// <summary>
    /// Copied into m_pResponse.m_iType of every event raised, which lets handlers tell which kind
    /// of terminal the message came from.
    /// </summary>
    private EftType m_iType;

    /// <summary>
    /// CDebug.Debug receives every log message regardless of this flag; when it is true the same
    /// text also goes to CDebug.Write.
    /// </summary>
    private bool m_bLog;

    /// <summary>
    /// Amount for the network path only, in whole currency units with decimals. XentaMainLoop
    /// multiplies it by 100 and truncates to int; the serial path takes its amount as a parameter
    /// instead and never sets this field.
    /// </summary>
    private decimal m_iAmount;

    /// <summary>
    /// Set only by the network Transaction overload. XentaMainLoop reads it to choose between the
    /// balance sequence and a transaction-start, and to pick the final success message.
    /// </summary>
    private EftTransactionType m_iTransactionType;

    /// <summary>
    /// Created but not opened by the serial Transaction overload; HypercomMainLoop opens, uses and
    /// closes it. It is never created in simulator mode, which is why every use sits behind a
    /// !m_bSimulator check.
    /// </summary>
    private System.IO.Ports.SerialPort m_pSerialPort;
    /// <summary>
    /// Complete serial frame built by the serial Transaction overload; HypercomMainLoop writes it
    /// unchanged on each of its send attempts.
    /// </summary>
    private string m_sRequest;

    //XENTA
    private bool m_bOpened;
    /// <summary>
    /// True between an open-response and a close-response from the terminal service. It survives
    /// across Transaction calls together with m_pNetworkStream, so a later call on the same
    /// connection skips the open-request. It is reset to false whenever a fresh TCP connection is
    /// made.
    /// </summary>
    private string m_sAddress;
    /// <summary>
    /// Network path only. When a transaction-start is built it is mapped to a three-letter code;
    /// any value other than the four handled there yields an empty currency attribute.
    /// </summary>
    private EftCurrency m_iCurrency;
    /// <summary>
    /// Stream of the TCP connection to the terminal service. XentaMainLoop connects only while it
    /// is null and leaves it open at exit, so the next call reuses it. Every error path that closes
    /// it also sets it to null, which forces the next call to reconnect.
    /// </summary>
    private System.Net.Sockets.NetworkStream m_pNetworkStream;
    /// <summary>
    /// Printer width sent in the open-request; XentaMainLoop uses 40 when this is zero or negative.
    /// </summary>
    private int m_iPaperWidth;
    /// <summary>
    /// Sent as the ecrid attribute of the open-request, close-request, balance-request, abort and
    /// query-status messages.
    /// </summary>
    private int m_iTerminalId;
    /// <summary>
    /// Sent as ref-number in the reversal transaction-start used for Refund and Void; the Sale
    /// transaction-start sends ref-number empty.
    /// </summary>
    private int m_iTransactionNumber;
    /// <summary>
    /// Language attribute for the open-request and transaction-start; XentaMainLoop falls back to
    /// "en" when this is null or empty.
    /// </summary>
    private string m_sLanguage;

    //****************************************
    //CONSTRUCTOR
    //****************************************
    public CEft()
    {
        // Simulator mode stays off unless a caller sets the public field after construction and
        // before calling Transaction.
        m_bSimulator = false;
    }

    //*******************************************
    // TERMINATE
    //*******************************************
    private void Class_Terminate()
    {

    }

    //*******************************************
    // SMARTCARDS
    //*******************************************
    public void Transaction(EftType iType,
                            string sAddress,
                            EftTransactionType iTransactionType,
                            int iTransactionNumber,
                            decimal iAmount,
                            EftCurrency iCurrency,
                            bool bLog,
                            int iTerminalId,
                            int iPaperWidth,
                            string sLanguage)
    {
        //VARIABLES
        m_iType = iType;
        // Cleared before the worker starts, so a Die call in that short window reports the
        // not-running status until XentaMainLoop sets the flag true.
        m_bRun = false;

        // These fields are the only input XentaMainLoop has. It reads them on the worker thread,
        // so they must all be assigned before Start below.
        m_bLog = bLog;
        // Expected as "host" or "host:port". Parsing happens on the worker thread, so a bad value
        // is reported through Response rather than thrown from this method.
        m_sAddress = sAddress;
        m_iAmount = iAmount;
        m_iTransactionType = iTransactionType;
        m_iPaperWidth = iPaperWidth;
        m_iTerminalId = iTerminalId;
        m_iTransactionNumber = iTransactionNumber;
        m_sLanguage = sLanguage;
        m_iCurrency = iCurrency;

        //START NEW THREAD
        m_pThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.XentaMainLoop));
        // Both overloads name their worker "Eft", so debugger and log output cannot tell the two
        // paths apart by thread name.
        m_pThread.Name = "Eft";
        // Returns as soon as the worker starts. Every outcome, including connection and protocol
        // errors, arrives later through Response on the worker thread.
        m_pThread.Start();
    }

    //*******************************************
    //TRANSACTION
    //*******************************************
    public void Transaction(EftType iType, string sPortName, int iBaudRate, int iDataBits, System.IO.Ports.Parity pParity,
                            System.IO.Ports.Handshake pHandshake, System.IO.Ports.StopBits pStopBits, int iSequentialNumber, EftTransactionType iTransactionType, int iTransactionNumber, decimal iAmount, EftCurrency iCurrency, EftPrinterFlag iPrinterFlag, bool bLog)
    {
        // Forwards to the full overload with terminal, source and cashier ids of 0, so those
        // header fields are built from 0.
        Transaction(iType, sPortName, iBaudRate, iDataBits, pParity, pHandshake, pStopBits, iSequentialNumber, iTransactionType, iTransactionNumber, iAmount, iCurrency, iPrinterFlag, bLog, 0, 0, 0);
    }

    //*******************************************
    //TRANSACTION
    //*******************************************
    public void Transaction(EftType iType,
        string sPortName,
        int iBaudRate,
        int iDataBits,
        System.IO.Ports.Parity pParity,
        System.IO.Ports.Handshake pHandshake,
        System.IO.Ports.StopBits pStopBits,
        int iSequentialNumber,
        EftTransactionType iTransactionType,
        int iTransactionNumber,
        decimal iAmount,
        EftCurrency iCurrency,
        EftPrinterFlag iPrinterFlag,
        bool bLog,
        int iTerminalId,
        int iSourceId,
        int iCashierId)
    {
        int i;

        // Amounts go to the terminal in hundredths; 12.34 becomes 1234.
        int iMultiplicator = 100;
        byte b;
        int iAmountForTransaction;
        string sMsg;

        // The modulo keeps the value between -9998 and 9998 and Abs drops the sign, so it always
        // fits the four-digit field below. For example, 12345 gives 2346 and -5 gives 5.
        iSequentialNumber = System.Math.Abs(iSequentialNumber % 9999);

        System.Text.StringBuilder sBuffer;

        // Neither variable is changed below, so the signed field is always "+0" and the optional
        // text field always stays empty.
        int iDummyInt32 = 0;
        string sDummyStr = null;
        // Holds the log text for the port-creation error only; the worker logs through its own
        // variables.
        string sLog;

        EftEventArgs pArgs;

        //VARIABLES
        m_iType = iType;
        // Cleared before the worker starts so Die answers with the not-running status until
        // HypercomMainLoop sets it.
        m_bRun = false;

        // Only the type and log flag go into fields. Every other parameter is encoded into
        // m_sRequest below, so m_iAmount, m_iTransactionType and the network fields keep whatever
        // an earlier network call left there.
        m_bLog = bLog;

        //Init Serial Port
        try
        {
            // In simulator mode no port object exists; the worker then never touches
            // m_pSerialPort.
            if (!m_bSimulator)
            {
                // The port is only constructed and configured here. HypercomMainLoop opens it on
                // the worker thread, where an open failure is reported through Response.
                m_pSerialPort = new System.IO.Ports.SerialPort(sPortName, iBaudRate, pParity, iDataBits, pStopBits);
                {
                    m_pSerialPort.Handshake = pHandshake;
                    // The 200 ms timeouts bound each single Read and Write. The loops below check
                    // BytesToRead before most reads, but the checksum read after ETX depends on
                    // this timeout: if that byte has not arrived within 200 ms the read throws and
                    // the transaction ends with an error.
                    m_pSerialPort.ReadTimeout = 200;
                    m_pSerialPort.WriteTimeout = 200;
                }
            }
        }
        catch (Exception ex)
        {
            // A failure while constructing or configuring the port is reported synchronously, on
            // the caller's thread and from inside this call, and no worker thread is started.
            pArgs = new EftEventArgs();
            pArgs.m_pResponse.m_iType = m_iType;
            pArgs.m_pResponse.m_sMessage = "Napaka pri odpiranju serijskega porta. [" + ex.Message + "]";
            pArgs.m_pResponse.m_iStatus = EftStatus.Error;

            sLog = "CEft: Error while opening serial port. [" + pArgs.m_pResponse.m_sMessage + "]";
            CDebug.Debug(sLog);
            if (m_bLog)
            {
                CDebug.Write(sLog);
            }

            // The error event goes out before the return, so the caller sees it from inside this
            // Transaction call.
            raise_Response(this, pArgs);
            return;
        }

        //Create request packet
        sBuffer = new System.Text.StringBuilder();

        // Body starts with a fixed "00" field. The fields that follow up to the first FS have
        // fixed widths and no separators, so their order and widths must match what the terminal
        // parses.
        sBuffer.Append(String.Format("{0:00}", 0));
        // Abs drops any sign before the id is formatted into its two-character field; the source
        // and cashier ids below are treated the same way.
        int iValidTerminalId = Math.Abs(iTerminalId);
        sBuffer.Append(CFormat.Format(iValidTerminalId.ToString(), CFormat.Right, "0", 2));
        int iValidSourceId = Math.Abs(iSourceId);
        sBuffer.Append(CFormat.Format(iValidSourceId.ToString(), CFormat.Right, "0", 2));
        // The {0:0000} format pads with zeros to four digits, so 42 is sent as "0042"; the clamp
        // above guarantees no more than four digits.
        sBuffer.Append(String.Format("{0:0000}", iSequentialNumber));
        // The enum's numeric value is written with at least two digits. The {0:0} on the next line
        // writes the printer flag as a single digit for values 0 to 9 and wider for larger values.
        sBuffer.Append(String.Format("{0:00}", (int)iTransactionType));
        sBuffer.Append(String.Format("{0:0}", (int)iPrinterFlag));
        int iValidCashierId = Math.Abs(iCashierId);
        sBuffer.Append(CFormat.Format(iValidCashierId.ToString(), CFormat.Right, "0", 2));

        // Only void and ticket-duplicate requests carry an earlier transaction's number, in six
        // characters. Other types omit the field entirely, so everything after it shifts left by
        // six characters.
        if (iTransactionType == EftTransactionType.Void ||
            iTransactionType == EftTransactionType.TicketDuplicate)
        {
            int iValidTransactionNumber = Math.Abs(iTransactionNumber);
            sBuffer.Append(CFormat.Format(iValidTransactionNumber.ToString(), CFormat.Right, "0", 6));
        }

        // From here on fields are separated by FS (0x1C), and an empty field is just two FS
        // characters in a row.
        sBuffer.Append("\x1C"); //FS
        {
            // The decimal-to-int cast truncates toward zero: 9.999 becomes 999 hundredths. An
            // amount whose hundredths fall outside the int range makes the cast throw
            // OverflowException out of Transaction, before any worker starts.
            iAmountForTransaction = (int)(iAmount * iMultiplicator);
            sBuffer.Append(iAmountForTransaction.ToString());
            sBuffer.Append("\x1C"); //FS
        }

        sBuffer.Append("\x1C"); //FS
        {
            // Signed field written as "+" plus iDummyInt32, which is always 0 here, giving "+0".
            sBuffer.Append(String.Format("+{0:0}", iDummyInt32));
            sBuffer.Append("\x1C"); //FS
        }

        // Currency enum value written as at least three digits, padded with zeros.
        sBuffer.Append(String.Format("{0:000}", (int)iCurrency));
        sBuffer.Append("\x1C"); //FS

        // Empty fields; the optional text between the two runs of FS is never appended because
        // sDummyStr stays null.
        sBuffer.Append("\x1C"); //FS
        sBuffer.Append("\x1C"); //FS
        sBuffer.Append("\x1C"); //FS
        if (sDummyStr != null)
        {
            sBuffer.Append(sDummyStr);
        }
        sBuffer.Append("\x1C"); //FS
        sBuffer.Append("\x1C"); //FS
        sBuffer.Append("\x1C"); //FS
        // ETX closes the body. It is inside sBuffer, so it is included in the checksum computed
        // next.
        sBuffer.Append("\x03"); //ETX

        // Checksum is the XOR of every character of the body, ETX included, each cast to its low
        // byte. For a body "AB" plus ETX: 0x41 ^ 0x42 = 0x03, and 0x03 ^ 0x03 = 0x00.
        b = 0;
        for (i = 0; i < sBuffer.Length; i++)
            b ^= (byte)sBuffer[i];

        // Frame is the leading \x02 characters, then the body, then the checksum as one char. The
        // checksum does not cover the leading \x02 characters, matching the check HypercomMainLoop
        // applies to replies.
        m_sRequest = "\x02" + "\x02" + sBuffer.ToString() + (char)b;

        //Thread
        sMsg = "CEft: Preparing transaction with message [" + m_sRequest + "]. Have not sent transaction message yet.";
        // The logged frame contains raw control characters, including the checksum char, which may
        // not print legibly.
        CDebug.Debug(sMsg);
        if (m_bLog)
        {
            CDebug.Write(sMsg);
        }
        // The worker only uses m_sRequest, m_bSimulator, m_bLog, m_iType and m_pSerialPort, all of
        // which are set above.
        m_pThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.HypercomMainLoop));
        m_pThread.Name = "Eft";
        m_pThread.Start();
    }

    //*******************************************
    //DIE
    //*******************************************
    public void Die()
    {
        //VARIABLES
        EftEventArgs pArgs;
        string sMsg;

        // Die only reports and never stops m_pThread or closes a port or stream. While a worker
        // runs it answers with status Ok and an operator message; otherwise it answers with status
        // Aborted. Both branches log the same text.
        if (m_bRun == true)
        {
            pArgs = new EftEventArgs();
            pArgs.m_pResponse.m_iType = m_iType;
            pArgs.m_pResponse.m_sMessage = "Proces plačevanja s terminalom je v procesu. Prekinete ga lahko le na terminalu.";

            sMsg = "CEft: Transaction aborted successfully.";
            CDebug.Debug(sMsg);
            if (m_bLog)
            {
                CDebug.Write(sMsg);
            }

            pArgs.m_pResponse.m_iStatus = EftStatus.Ok;

            raise_Response(this, pArgs);
        }
        else
        {
            pArgs = new EftEventArgs();
            pArgs.m_pResponse.m_iType = m_iType;
            pArgs.m_pResponse.m_sMessage = "Proces plačevanja s terminalom je bil zaključen.";

            sMsg = "CEft: Transaction aborted successfully.";
            CDebug.Debug(sMsg);
            if (m_bLog)
            {
                CDebug.Write(sMsg);
            }

            pArgs.m_pResponse.m_iStatus = EftStatus.Aborted;

            raise_Response(this, pArgs);
        }
    }

    //*******************************************
    //RESPONSE EVENT
    //*******************************************
    public event EftEventHandler Response = delegate { };

    //*******************************************
    //RAISE RESPONSE EVENT
    //*******************************************
    protected void raise_Response(object value0, EftEventArgs value1)
    {
        // Handlers run synchronously on the raising thread. That is the caller's thread for the
        // port-creation error and for Die, and the "Eft" worker for everything else, so a slow
        // handler stalls the worker. An exception from a handler is not caught in raise_Response.
        if (Response != null)
        {
            Response(value0, value1);
        }
    }

    //*******************************************
    //THREAD: HYPERCOM
    //*******************************************
    private void HypercomMainLoop()
    {
        // Replies carry amounts in hundredths; a field "1234" becomes 12.34 after the division
        // below.
        int XenitDivisor = 100;
        string s;
        int iIndex;
        string sMsg;

        EftEventArgs pArgs;

        string sData;
        int iTemp;
        int iData;
        string sText;

        string sDate;
        string sTime;
        string sError;

        EftEventArgs pArgsError;
        EftEventArgs pArgsSuccessful;

        char[] cBuffer;

        int iBytesToRead;

        int iTimeOut;

        // Counts ACK timeouts. The third timeout ends the transaction, so the request is written
        // at most three times.
        int iRetries;
        bool bAck;

        System.Random pRandom;

        DateTime pTime = new DateTime();

        //DEBUG
        sMsg = "CEft: Started new thread.";
        CDebug.Debug(sMsg);
        if (m_bLog)
        {
            CDebug.Write(sMsg);
        }

        //RUN
        m_bRun = true;

        //INFORM USER
        pArgs = new EftEventArgs();
        // Every status event carries the terminal kind; this first one tells the user the request
        // is about to be sent.
        pArgs.m_pResponse.m_iType = m_iType;
        pArgs.m_pResponse.m_sMessage = "Pošiljam zahtevko na terminal.";
        pArgs.m_pResponse.m_iStatus = EftStatus.Ok;
        raise_Response(this, pArgs);

        //SIMULATOR
        pRandom = null;
        // A Random instance is created only in simulator mode. pRandom stays null otherwise, and
        // only the simulator branch of the reply loop uses it.
        if (m_bSimulator)
        {
            pRandom = new System.Random();
        }

        //Init Serial Port
        sMsg = "CEft: Opening serial port.";
        CDebug.Debug(sMsg);
        if (m_bLog)
        {
            CDebug.Write(sMsg);
        }
        try
        {
            if (!m_bSimulator)
            {
                // After opening, a 500 ms pause comes before the buffer is inspected.
                m_pSerialPort.Open();
                System.Threading.Thread.Sleep(500);
            }
        }
        catch (Exception ex)
        {
            // If Open fails the port is not open, so the cleanup at the exit label skips Close.
            pArgs = new EftEventArgs();
            pArgs.m_pResponse.m_iType = m_iType;
            pArgs.m_pResponse.m_sMessage = "Napaka pri inicializaciji terminala. [" + ex.Message + "]";
            pArgs.m_pResponse.m_iStatus = EftStatus.Error;

            sMsg = "CEft: Error while initialising terminal. [" + pArgs.m_pResponse.m_sMessage + "]";
            CDebug.Debug(sMsg);
            if (m_bLog)
            {
                CDebug.Write(sMsg);
            }

            raise_Response(this, pArgs);
            goto exit;
        }

        //CLEAR BUFFER
        sMsg = "CEft: Clearing buffer.";
        CDebug.Debug(sMsg);
        if (m_bLog)
        {
            CDebug.Write(sMsg);
        }
        // Bytes already waiting from an earlier exchange are read and discarded here. Otherwise
        // they would be read as the answer to the request sent next.
        if (!m_bSimulator)
        {
            //CHECK IF THERE IS ANYTHING IN BUFFER
            try
            {
                // BytesToRead is a snapshot; bytes arriving after this point stay in the buffer
                // and reach the ACK wait below.
                iBytesToRead = m_pSerialPort.BytesToRead;
            }
            catch (Exception ex)
            {
                pArgs = new EftEventArgs();
                pArgs.m_pResponse.m_iType = m_iType;
                pArgs.m_pResponse.m_sMessage = "Napaka pri prejemanju zahtevka iz terminala. [" + ex.Message + "]";
                pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                sMsg = "CEft: Error reading from serial port. [" + pArgs.m_pResponse.m_sMessage + "]";
                CDebug.Debug(sMsg);
                if (m_bLog)
                {
                    CDebug.Write(sMsg);
                }

                raise_Response(this, pArgs);
                goto exit;
            }

            // When nothing is pending, only a log line is written and sending starts at once.
            if (iBytesToRead > 0)
            {
                cBuffer = new char[iBytesToRead];
                //CLEAR BUFFER
                try
                {
                    m_pSerialPort.Read(cBuffer, 0, iBytesToRead);
                }
                catch (Exception ex)
                {
                    pArgs = new EftEventArgs();
                    pArgs.m_pResponse.m_iType = m_iType;
                    pArgs.m_pResponse.m_sMessage = "Napaka pri prejemanju zahtevka iz terminala. [" + ex.Message + "]";
                    pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                    sMsg = "CEft: Error reading from serial port. [" + pArgs.m_pResponse.m_sMessage + "]";
                    CDebug.Debug(sMsg);
                    if (m_bLog)
                    {
                        CDebug.Write(sMsg);
                    }

                    raise_Response(this, pArgs);
                    goto exit;
                }
                //DEBUG
                sData = new string(cBuffer, 0, iBytesToRead);
                // The log shows the discarded bytes both as text and as decimal byte values; a
                // buffer holding "AB" logs "Ascii[65,66]".
                sMsg = "CEft: Cleared buffer [" + sData + "] " +
                       "Ascii[";
                s = null;
                for (iIndex = 0; iIndex < iBytesToRead; iIndex++)
                {
                    if (s != null)
                    {
                        s += ",";
                    }
                    s += (byte)cBuffer[iIndex];
                }
                sMsg += s + "].";
                CDebug.Debug(sMsg);
                if (m_bLog)
                {
                    CDebug.Write(sMsg);
                }
            }
            else
            {
                //DEBUG
                sMsg = "CEft: Nothing to be cleared. Buffer is already empty.";
                CDebug.Debug(sMsg);
                if (m_bLog)
                {
                    CDebug.Write(sMsg);
                }
            }
        }

        // Outer loop sends the request and repeats until an ACK arrives or the retry limit is
        // reached. The inner loop below polls for that ACK.
        iRetries = 0;
        bAck = false;
        while (!bAck)
        {
            //SEND REQUEST
            sMsg = "CEft: Sending transaction message to terminal.";
            CDebug.Debug(sMsg);
            if (m_bLog)
            {
                CDebug.Write(sMsg);
            }
            try
            {
                if (!m_bSimulator)
                {
                    // The whole frame is written again on every attempt; the terminal receives
                    // identical copies.
                    m_pSerialPort.Write(m_sRequest);
                }
            }
            catch (Exception ex)
            {
                pArgs = new EftEventArgs();
                pArgs.m_pResponse.m_iType = m_iType;
                //Error occured
                pArgs.m_pResponse.m_sMessage = "Napaka pri pošiljanju zahtevka na terminal. Postopek prekinjen. [" + ex.Message + "]";
                //Abort!
                pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                sMsg = "CEft: Error while sending request to terminal. [" + pArgs.m_pResponse.m_sMessage + "]";
                CDebug.Debug(sMsg);
                if (m_bLog)
                {
                    CDebug.Write(sMsg);
                }

                raise_Response(this, pArgs);
                goto exit;
            }

            //WAIT ACK
            sMsg = "CEft: Waiting for ACK for " + 3 + " seconds.";
            CDebug.Debug(sMsg);
            if (m_bLog)
            {
                CDebug.Write(sMsg);
            }
            // Start of this attempt's three-second ACK window; it is taken after the write so it
            // measures only waiting time.
            pTime = DateTime.Now;
            while (true)
            {
                if (!m_bSimulator)
                {
                    //CHECK IF THERE IS ACK IN BUFFER
                    try
                    {
                        iBytesToRead = m_pSerialPort.BytesToRead;
                    }
                    catch (Exception ex)
                    {
                        pArgs = new EftEventArgs();
                        pArgs.m_pResponse.m_iType = m_iType;
                        pArgs.m_pResponse.m_sMessage = "Napaka pri prejemanju zahtevka iz terminala. Postopek prekinjen. [" + ex.Message + "]";
                        pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                        sMsg = "CEft: Error reading from serial port. [" + pArgs.m_pResponse.m_sMessage + "]";
                        CDebug.Debug(sMsg);
                        if (m_bLog)
                        {
                            CDebug.Write(sMsg);
                        }

                        raise_Response(this, pArgs);
                        goto exit;
                    }
                }
                else
                {
                    // In simulator mode a byte is always "available" and is set to ACK below, so
                    // the first pass succeeds.
                    iBytesToRead = 1;
                }
                if (iBytesToRead > 0)
                {
                    //GET ACK
                    cBuffer = new char[1];
                    sData = null;
                    if (!m_bSimulator)
                    {
                        try
                        {
                            m_pSerialPort.Read(cBuffer, 0, 1);
                        }
                        catch (Exception ex)
                        {
                            pArgs = new EftEventArgs();
                            pArgs.m_pResponse.m_iType = m_iType;
                            pArgs.m_pResponse.m_sMessage = "Napaka pri prejemanju zahtevka iz terminala. Postopek prekinjen. [" + ex.Message + "]";
                            pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                            sMsg = "CEft: Error reading from serial port. [" + pArgs.m_pResponse.m_sMessage + "]";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            raise_Response(this, pArgs);
                            goto exit;
                        }
                        sData = new string(cBuffer, 0, 1);
                    }
                    else
                    {
                        sData = "\x06";
                    }
                    //CHECK IF IS ACK
                    if (!sData.StartsWith("\x06"))
                    {
                        //INVALID RESPONSE
                        sMsg = "CEft: Got unknown response from terminal. Expected ACK but received [" + sData[0] + "] " +
                               "Ascii[" + (byte)cBuffer[0] + "]. Ignoring and still waiting.";
                        // A byte other than ACK is logged and dropped without sending NAK; waiting
                        // continues within the same three-second window.
                        CDebug.Debug(sMsg);
                        if (m_bLog)
                        {
                            CDebug.Write(sMsg);
                        }
                    }
                    else
                    {
                        //TERMINAL HAS RECEIVED THE MESSAGE
                        sMsg = "CEft: Received ACK.";
                        CDebug.Debug(sMsg);
                        if (m_bLog)
                        {
                            CDebug.Write(sMsg);
                        }
                        // bAck ends the outer send loop, and the break leaves the polling loop at
                        // the same time.
                        bAck = true;
                        break;
                    }
                }

                // The timeout is checked after each poll. The first and second timeouts log and
                // leave the polling loop so the outer loop resends; the third raises an error.
                // Three attempts take about nine seconds plus polling overhead.
                if ((System.DateTime.Now - pTime).TotalSeconds > 3)
                {
                    //TIMEOUT
                    iRetries++;
                    // Equality with 3 is reached exactly on the third timeout, because iRetries
                    // starts at 0 and grows by one per timeout.
                    if (iRetries == 3)
                    {
                        pArgs = new EftEventArgs();
                        pArgs.m_pResponse.m_iType = m_iType;
                        pArgs.m_pResponse.m_sMessage = "Čas čakanja na odgovor terminala je potekel.";
                        pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                        sMsg = "CEft: Time out waiting for ACK.";
                        CDebug.Debug(sMsg);
                        if (m_bLog)
                        {
                            CDebug.Write(sMsg);
                        }

                        raise_Response(this, pArgs);
                        goto exit;
                    }
                    else
                    {
                        sMsg = "CEft: Time out waiting for ACK. Retry send message.";
                        CDebug.Debug(sMsg);
                        if (m_bLog)
                        {
                            CDebug.Write(sMsg);
                        }
                    }
                    // Leaves only the polling loop; bAck is still false, so the outer loop writes
                    // the request again.
                    break;
                }
                // Poll interval between BytesToRead checks.
                System.Threading.Thread.Sleep(50);
            }
        }

        //WAIT FOR RESPONSE
        //<STX>...<ETX><CRC>
        iTimeOut = 40;
        // Each pass of this loop waits for one framed reply and handles it. iTimeOut starts at 40
        // seconds; the first progress message raises it to 125, and it stays there for every later
        // wait in this run.
        while (true)
        {
            //VARIABLES
            s = "";
            // s and the timer restart on every pass. Every continue below (bad frame, bad
            // checksum, parse failure, progress message) therefore starts a fresh frame and a full
            // new timeout window.
            pTime = DateTime.Now;
            //DEBUG
            sMsg = "CEft: Waiting for message for " + iTimeOut + " seconds.";
            CDebug.Debug(sMsg);
            if (m_bLog)
            {
                CDebug.Write(sMsg);
            }
            while (true)
            {
                if (!m_bSimulator)
                {
                    // Reads one char at a time until the buffer is empty or an ETX has been
                    // appended. Partial frames stay in s across polls, because s is only cleared
                    // at the top of the outer loop.
                    do
                    {
                        //CHECK IF THERE ARE ANY BYTES IN BUFFER
                        try
                        {
                            iBytesToRead = m_pSerialPort.BytesToRead;
                        }
                        catch (Exception ex)
                        {
                            pArgs = new EftEventArgs();
                            pArgs.m_pResponse.m_iType = m_iType;
                            pArgs.m_pResponse.m_sMessage = "Napaka pri prejemanju zahtevka iz terminala. [" + ex.Message + "]";
                            pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                            sMsg = "CEft: Error reading from serial port. [" + pArgs.m_pResponse.m_sMessage + "]";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            raise_Response(this, pArgs);
                            goto exit;
                        }
                        if (iBytesToRead > 0)
                        {
                            cBuffer = new char[1];
                            //READ CHARACTER
                            try
                            {
                                m_pSerialPort.Read(cBuffer, 0, 1);
                            }
                            catch (Exception ex)
                            {
                                pArgs = new EftEventArgs();
                                pArgs.m_pResponse.m_iType = m_iType;
                                pArgs.m_pResponse.m_sMessage = "Napaka pri prejemanju zahtevka iz terminala. [" + ex.Message + "]";
                                pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                                sMsg = "CEft: Error reading from serial port. [" + pArgs.m_pResponse.m_sMessage + "]";
                                CDebug.Debug(sMsg);
                                if (m_bLog)
                                {
                                    CDebug.Write(sMsg);
                                }

                                raise_Response(this, pArgs);
                                goto exit;
                            }
                            // Each char is appended before the ETX test, so s accumulates
                            // everything from the first byte of the frame.
                            s += new string(cBuffer, 0, 1);
                            //CHECK IF THERE IS ETX BYTE
                            if (s.EndsWith("\x03"))
                            {
                                //THERE IS SUPPOSED TO BE A CRC CHAR STILL IN BUFFER
                                try
                                {
                                    // The checksum char must follow ETX within ReadTimeout (200
                                    // ms); if it has not arrived, Read throws and the run ends
                                    // with an error instead of waiting.
                                    m_pSerialPort.Read(cBuffer, 0, 1);
                                }
                                catch (Exception ex)
                                {
                                    pArgs = new EftEventArgs();
                                    pArgs.m_pResponse.m_iType = m_iType;
                                    pArgs.m_pResponse.m_sMessage = "Napaka pri prejemanju zahtevka iz terminala. [" + ex.Message + "]";
                                    pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                                    sMsg = "CEft: Error reading from serial port. [" + pArgs.m_pResponse.m_sMessage + "]";
                                    CDebug.Debug(sMsg);
                                    if (m_bLog)
                                    {
                                        CDebug.Write(sMsg);
                                    }

                                    raise_Response(this, pArgs);
                                    goto exit;
                                }
                                s += new string(cBuffer, 0, 1);
                                // Leaves only the do loop. The completeness check after the
                                // simulator branch then sees the ETX and the checksum char.
                                break;
                            }
                        }
                    } while (iBytesToRead > 0);
                }
                else
                {
                    // Next(0, 100) returns 0 to 99. Values 1 to 23 load a canned reply, each named
                    // by its log text; any other value leaves s unchanged, so a reply appears on
                    // roughly 23 polls in 100.
                    iTemp = pRandom.Next(0, 100);
                    switch (iTemp)
                    {
                        case 1:
                            sMsg = "CEft: Sent OK Mastercard.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "100000123401021050370003170707082021\u001C001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C777074\u001C00008611\u001C005000000086035\u001CMASTERCARD\u001C     NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C\u001C" +
                                "\x03" + //ETX
                                "}";
                            break;

                        case 2:
                            sMsg = "CEft: Sent OK HOLD.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "20000000HOLD" +
                                "\x1C" +
                                "\x03" + //ETX
                                "\x12";
                            break;

                        case 3:
                            sMsg = "CEft: Sent CRC Error Mastercard.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "100000123401021050370003170707082021\u001C001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C777074\u001C00008611\u001C005000000086035\u001CMASTERCARD\u001C     NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C\u001C" +
                                "\x03" + //ETX
                                "{";
                            break;

                        case 4:
                            sMsg = "CEft: Sent CRC Error HOLD.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "20000000HOLD" +
                                "\x1C" +
                                "\x03" + //ETX
                                "\x13";
                            break;

                        case 5:
                            sMsg = "CEft: Sent OK Diners Club.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "100000123401021050370003170707082021\u001C001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C777074\u001C00008611\u001C005000000086035\u001CDINERS\u001CNAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C\u001C" +
                                "\x03" + //ETX
                                "R";
                            break;

                        case 6:
                            sMsg = "CEft: Sent OK VISA.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "100000123401021050370003170707082021\u001C001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C777074\u001C00008611\u001C005000000086035\u001CVISA\u001C           NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C\u001C" +
                                "\x03" + //ETX
                                "x";
                            break;

                        // Cases 7 and 8 share one canned reply.
                        case 7:
                        case 8:
                            sMsg = "CEft: Sent regression test [" + iTemp + "].";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "100000123401021050370003170707082021\u001C001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C777074\u001C00008611\u001C005000000086035\u001CVISA\u001C           NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C" +
                                "\x03" + //ETX
                                "x";
                            break;

                        case 9:
                            sMsg = "CEft: Sent regression test [" + iTemp + "].";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "100000123401021050370003170707082021001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C77707400008611\u001C005000000086035VISA\u001C           NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C" +
                                "\x03" + //ETX
                                "x";
                            break;

                        case 10:
                            sMsg = "CEft: Sent regression test [" + iTemp + "].";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "100000123401021050370003170707082021001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C77707400008611\u001C005000000086035VISA\u001C           NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C" +
                                "\x03" + //ETX
                                "x";
                            break;

                        case 11:
                            sMsg = "CEft: Sent regression test [" + iTemp + "].";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "100000123401021050370003170707082021001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C77707400008611\u001C005000000086035VISA\u001C           NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C" +
                                "\x03"; //ETX
                            break;

                        case 12:
                            sMsg = "CEft: Sent regression test [" + iTemp + "].";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "990000123401021050370003170707082021\u001C001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C777074\u001C00008611\u001C005000000086035\u001CDINERS CLUB\u001C    NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C\u001C" +
                                "\x03" + //ETX
                                "j";
                            break;

                        case 13:
                            sMsg = "CEft: Sent regression test [" + iTemp + "].";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "100000123401021050370003170707082021\u001C001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C777074\u001C00008611\u001C005000000086035\u001CVHSB           NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C\u001C" +
                                "\x03" + //ETX
                                "f";
                            break;

                        case 14:
                            sMsg = "CEft: Sent regression test [" + iTemp + "].";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "100000123401021050370003170707082021\u001C001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C777074\u001C00008611\u001C005000000086035\u001CVHSB\u001C           NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C\u001C" +
                                "\x03" + //ETX
                                "z";
                            break;

                        case 15:
                            sMsg = "CEft: Sent OK BA.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "100000123401021951630032111007140831\u001C2696\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C787475\u001C12751011\u001C003101000342709\u001CBA\u001C     NAKUP\u001C\u001CBLAGAJNA MARKET\u001CGLAVNA CESTA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA KONCANA\u001C\u001C" +
                                "\x03" + //ETX
                                "C";
                            break;

                        case 16:
                            sMsg = "CEft: Sent VISA with error in format of requested message.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "100000123401001050370003170707082021\u001C001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C777074\u001C00008611\u001C005000000086035\u001CVISA\u001C           NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C\u001C" +
                                "\x03" + //ETX
                                "z";
                            break;

                        case 17:
                            sMsg = "CEft: Sent VISA with transaction accepted without authorization code.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "100000123401011050370003170707082021\u001C001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C777074\u001C00008611\u001C005000000086035\u001CVISA\u001C           NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C\u001C" +
                                "\x03" + //ETX
                                "{";
                            break;

                        case 18:
                            sMsg = "CEft: Sent VISA with transaction accepted with authorization code.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "100000123401021050370003170707082021\u001C001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C777074\u001C00008611\u001C005000000086035\u001CVISA\u001C           NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C\u001C" +
                                "\x03" + //ETX
                                "x";
                            break;

                        case 19:
                            sMsg = "CEft: Sent VISA with needs of voice referral.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "100000123401031050370003170707082021\u001C001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C777074\u001C00008611\u001C005000000086035\u001CVISA\u001C           NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C\u001C" +
                                "\x03" + //ETX
                                "y";
                            break;

                        case 20:
                            sMsg = "CEft: Sent VISA with transaction refused.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "100000123401041050370003170707082021\u001C001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C777074\u001C00008611\u001C005000000086035\u001CVISA\u001C           NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C\u001C" +
                                "\x03" + //ETX
                                "~";
                            break;

                        case 21:
                            sMsg = "CEft: Sent VISA with needs of manual card data entry.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "100000123401051050370003170707082021\u001C001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C777074\u001C00008611\u001C005000000086035\u001CVISA\u001C           NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C\u001C" +
                                "\x03" + //ETX
                                "\x7F";
                            break;

                        case 22:
                            sMsg = "CEft: Sent VISA with authorization call failure.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "100000123401061050370003170707082021\u001C001\u001C\u001C+0\u001C978\u001CM\u001C\u001C\u001C\u001C\u001C777074\u001C00008611\u001C005000000086035\u001CVISA\u001C           NAKUP\u001C\u001CTESTNI TERME ,ATE&\u001CBLAGAJNA 1\u001CNAKUP\u001C\u001CAVTORIZACIJA ZAKLJUCENA\u001C\u001C" +
                                "\x03" + //ETX
                                "|";
                            break;

                        case 23:
                            sMsg = "CEft: Sent error message.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            s = "\x02" +
                                "22000000NEUSPESNO" +
                                "\x03" + //ETX
                                "I";
                            break;
                    }
                }

                // A frame is complete when an ETX sits past index 0 and at least one char follows
                // it. For s = "\x02AB\x03c", iIndex is 3 and the length 5 meets 3 + 2.
                iIndex = s.IndexOf("\x03");
                if (iIndex > 0 && s.Length >= iIndex + 2)
                {
                    break;
                }
                else
                {
                    System.TimeSpan span = (System.DateTime.Now - pTime);
                    // Timeout measured from the start of this outer pass, which resets on every
                    // continue. Reaching it ends the run with an error.
                    if (span.TotalSeconds > iTimeOut)
                    {
                        //SEND ERROR
                        //BREAK FROM LOOP
                        pArgs = new EftEventArgs();
                        pArgs.m_pResponse.m_iType = m_iType;
                        pArgs.m_pResponse.m_sMessage = "Čas čakanja na odgovor terminala je potekel. Postopek prekinjen.";
                        pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                        sMsg = "CEft: Waiting for reply timed out.";
                        CDebug.Debug(sMsg);
                        if (m_bLog)
                        {
                            CDebug.Write(sMsg);
                        }

                        raise_Response(this, pArgs);
                        goto exit;
                    }
                    else
                    {
                        // An incomplete frame keeps its partial text in s while the loop sleeps
                        // and polls again.
                        System.Threading.Thread.Sleep(50);
                    }
                }
            }
            // A frame that does not start with STX is only logged: no NAK is sent, and the outer
            // loop restarts with s cleared and the timer reset.
            if (!s.StartsWith("\x02"))
            {
                //INVALID MESSAGE
                sMsg = "CEft: Got invalid message. [" + s + "]. Still waiting.";
                CDebug.Debug(sMsg);
                if (m_bLog)
                {
                    CDebug.Write(sMsg);
                }
            }
            else
            {
                // At this point s holds exactly one complete frame: STX, content, ETX at iIndex
                // and the checksum at iIndex + 1.
                sMsg = "CEft: Got valid message. [" + s + "]";
                CDebug.Debug(sMsg);
                if (m_bLog)
                {
                    CDebug.Write(sMsg);
                }
                //CUT OFF STX, ETX AND CRC
                byte bCrc = 0;
                // Same XOR rule as the request: every char after STX up to and including the ETX.
                // For "\x02AB\x03" the result is 0x00, so the char after ETX must be \x00.
                for (int iCrc = 1; iCrc <= iIndex; iCrc++)
                    bCrc ^= (byte)s[iCrc];
                // On a checksum mismatch the code sends NAK and goes back to waiting for another
                // frame; nothing from the bad frame is used.
                if (bCrc != (byte)s[iIndex + 1])
                {
                    sMsg = "CEft: Got message with invalid checksum. Sending NAK.";
                    CDebug.Debug(sMsg);
                    if (m_bLog)
                    {
                        CDebug.Write(sMsg);
                    }
                    if (!m_bSimulator)
                    {
                        try
                        {
                            m_pSerialPort.Write("\x15");
                        }
                        catch (System.Exception exX)
                        {
                            pArgs = new EftEventArgs();
                            pArgs.m_pResponse.m_iType = m_iType;
                            pArgs.m_pResponse.m_sMessage = "Napaka pri pošiljanju zahtevka na terminal. [" + exX.Message + "]";
                            pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                            sMsg = "CEft: Error writing to serial port. [" + pArgs.m_pResponse.m_sMessage + "]";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            raise_Response(this, pArgs);
                            goto exit;
                        }
                    }
                    // Restarts the outer loop with an empty s and a fresh timeout window.
                    continue;
                }
                // Keeps only the content between STX and ETX. For "\x02AB\x03c", Substring(1, 2)
                // leaves "AB".
                s = s.Substring(1, iIndex - 1);

                //PROCESS COMMAND
                if (s.StartsWith("20"))
                {
                    //INFORM(20)

                    //VARIABLES
                    iData = -1;
                    // The content is consumed front to back: a two-digit code, three more
                    // two-digit numeric fields whose values are dropped, then the remainder as
                    // text with every FS removed.
                    sText = "";

                    try
                    {
                        // iData comes from the first two chars, the same "20" that selected this
                        // branch. A non-numeric field among the next three makes int.Parse throw
                        // into the NAK path below.
                        iData = int.Parse(HypercomGetPacketPart(ref s, 2));
                        int.Parse(HypercomGetPacketPart(ref s, 2));
                        int.Parse(HypercomGetPacketPart(ref s, 2));
                        int.Parse(HypercomGetPacketPart(ref s, 2));
                        // Passing s.Length takes everything that is left as the message text.
                        sText = HypercomGetPacketPart(ref s, s.Length);
                        sText = sText.Replace("\x1C", "");
                    }
                    catch (Exception)
                    {
                        // Any parse failure answers with NAK and waits for another frame, without
                        // raising an event.
                        if (!m_bSimulator)
                        {
                            try
                            {
                                m_pSerialPort.Write("\x15");
                            }
                            catch (System.Exception exX)
                            {
                                pArgs = new EftEventArgs();
                                pArgs.m_pResponse.m_iType = m_iType;
                                pArgs.m_pResponse.m_sMessage = "Napaka pri pošiljanju zahtevk na terminal. [" + exX.Message + "]";
                                pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                                sMsg = "CEft: Error writing to serial port. [" + pArgs.m_pResponse.m_sMessage + "]";
                                CDebug.Debug(sMsg);
                                if (m_bLog)
                                {
                                    CDebug.Write(sMsg);
                                }

                                raise_Response(this, pArgs);
                                goto exit;
                            }
                        }
                        continue;
                    }

                    if (iData == 20)
                    {
                        //TERMINAL IS WORKING, EXTEND WAITING TIME
                        iTimeOut = 125;
                        // Progress message: later waits use the 125-second limit. The timer itself
                        // restarts when continue reaches the top of the outer loop.
                        pTime = DateTime.Now;

                        //SEND ACK
                        if (!m_bSimulator)
                        {
                            try
                            {
                                m_pSerialPort.Write("\x06");
                            }
                            catch (System.Exception ex)
                            {
                                pArgs = new EftEventArgs();
                                pArgs.m_pResponse.m_iType = m_iType;
                                pArgs.m_pResponse.m_sMessage = "Napaka pri pošiljanju zahtevka na terminal. [" + ex.Message + "]";
                                pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                                sMsg = "CEft: Error writing to serial port. [" + pArgs.m_pResponse.m_sMessage + "]";
                                CDebug.Debug(sMsg);
                                if (m_bLog)
                                {
                                    CDebug.Write(sMsg);
                                }

                                raise_Response(this, pArgs);
                                goto exit;
                            }
                        }

                        // The terminal's text is forwarded with status Ok after the ACK has been
                        // written, so the user sees each progress message while the transaction
                        // keeps running.
                        pArgs = new EftEventArgs();
                        pArgs.m_pResponse.m_iType = m_iType;
                        pArgs.m_pResponse.m_sMessage = "Sporočilo terminala [" + sText + "]";
                        pArgs.m_pResponse.m_iStatus = EftStatus.Ok;

                        sMsg = "CEft: Got OK message from terminal. [" + pArgs.m_pResponse.m_sMessage + "]";
                        CDebug.Debug(sMsg);
                        if (m_bLog)
                        {
                            CDebug.Write(sMsg);
                        }

                        raise_Response(this, pArgs);
                        continue;
                    }
                    // Leaves the outer loop and ends the run without a result event.
                    break;
                }
                else if (s.StartsWith("22"))
                {
                    //ERROR(22)

                    //VARIABLES
                    iData = -1;
                    // Same field layout as the progress message: a two-digit code, three two-digit
                    // numeric fields, then free text.
                    sText = "";

                    try
                    {
                        // iData is read from the first two chars, which are "22" whenever this
                        // branch is taken.
                        iData = int.Parse(HypercomGetPacketPart(ref s, 2));
                        int.Parse(HypercomGetPacketPart(ref s, 2));
                        int.Parse(HypercomGetPacketPart(ref s, 2));
                        int.Parse(HypercomGetPacketPart(ref s, 2));
                        sText = HypercomGetPacketPart(ref s, s.Length);
                        sText = sText.Replace("\x1C", "");
                    }
                    catch (System.Exception)
                    {
                        if (!m_bSimulator)
                        {
                            try
                            {
                                m_pSerialPort.Write("\x15");
                            }
                            catch (System.Exception exX)
                            {
                                pArgs = new EftEventArgs();
                                pArgs.m_pResponse.m_iType = m_iType;
                                pArgs.m_pResponse.m_sMessage = "Napaka pri pošiljanju zahtevka na terminal. [" + exX.Message + "]";
                                pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                                sMsg = "CEft: Error writing to serial port. [" + pArgs.m_pResponse.m_sMessage + "]";
                                CDebug.Debug(sMsg);
                                if (m_bLog)
                                {
                                    CDebug.Write(sMsg);
                                }

                                raise_Response(this, pArgs);
                                goto exit;
                            }
                        }
                        continue;
                    }

                    // The error frame is acknowledged first and only then reported with status
                    // Error; the break after this block ends the run.
                    if (iData == 22)
                    {
                        pArgsError = new EftEventArgs();
                        pArgsError.m_pResponse.m_iType = m_iType;
                        pArgsError.m_pResponse.m_sMessage = "Terminal je vrnil napako [" + sText + "]";
                        pArgsError.m_pResponse.m_iStatus = EftStatus.Error;

                        sMsg = "CEft: Got Error message from terminal. [" + pArgsError.m_pResponse.m_sMessage + "]";
                        CDebug.Debug(sMsg);
                        if (m_bLog)
                        {
                            CDebug.Write(sMsg);
                        }

                        //SEND ACK
                        if (!m_bSimulator)
                        {
                            try
                            {
                                m_pSerialPort.Write("\x06");
                            }
                            catch (System.Exception ex)
                            {
                                pArgs = new EftEventArgs();
                                pArgs.m_pResponse.m_iType = m_iType;
                                pArgs.m_pResponse.m_sMessage = "Napaka pri pošiljanju zahtevka na terminal. [" + ex.Message + "]";
                                pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                                sMsg = "CEft: Error writing to serial port. [" + pArgs.m_pResponse.m_sMessage + "]";
                                CDebug.Debug(sMsg);
                                if (m_bLog)
                                {
                                    CDebug.Write(sMsg);
                                }

                                raise_Response(this, pArgs);
                                goto exit;
                            }
                        }

                        // The error event is raised only after the ACK write succeeded. If that
                        // write fails, the write error is reported instead and the terminal's
                        // error text is not.
                        raise_Response(this, pArgsError);
                    }
                    break;
                }
                else if (s.StartsWith("10"))
                {
                    //TRANSACTION RESULT(10)
                    pArgsSuccessful = new EftEventArgs();
                    // A new result object is built for each result frame, so a frame rejected by
                    // parsing leaves nothing behind for the next attempt.
                    pArgsSuccessful.m_pResponse.m_iType = m_iType;
                    sError = "";

                    try
                    {
                        // Leading fixed-width numeric fields of 2, 2, 2, 4 and 2 chars are checked
                        // by int.Parse and dropped. A non-digit anywhere in them sends the frame
                        // to the NAK path.
                        int.Parse(HypercomGetPacketPart(ref s, 2));
                        int.Parse(HypercomGetPacketPart(ref s, 2));
                        int.Parse(HypercomGetPacketPart(ref s, 2));
                        int.Parse(HypercomGetPacketPart(ref s, 4));
                        int.Parse(HypercomGetPacketPart(ref s, 2));
                        // The two-digit flag is cast without checking. A value with no matching
                        // enum member reaches the default branch of the switch below and is
                        // reported as an unknown error.
                        pArgsSuccessful.m_pResponse.m_iTransactionFlag = (EftTransactionFlag)int.Parse(HypercomGetPacketPart(ref s, 2));
                        // Six-digit transaction number, parsed as int.
                        pArgsSuccessful.m_pResponse.m_iTransactionNumber = int.Parse(HypercomGetPacketPart(ref s, 6));
                        int.Parse(HypercomGetPacketPart(ref s, 4));

                        //Transaction date (ddMMyy) and time (HHmmss)
                        sDate = HypercomGetPacketPart(ref s, 6);
                        // When fewer than six chars remain, HypercomGetPacketPart returns the
                        // whole remainder without consuming it, so sDate and sTime can overlap on
                        // a short record.
                        sTime = HypercomGetPacketPart(ref s, 6);
                        if (sDate != null && !sDate.Equals("") &&
                            sTime != null && !sTime.Equals(""))
                        {
                            // The timestamp is built only for the two accepted flags; for refused
                            // or failed results m_pTransactionDate keeps its default.
                            if (pArgsSuccessful.m_pResponse.m_iTransactionFlag == EftTransactionFlag.AcceptedWithAuth ||
                                pArgsSuccessful.m_pResponse.m_iTransactionFlag == EftTransactionFlag.AcceptedWithoutAuth)
                            {
                                // Year is the two-digit year plus 2000, month and day come from
                                // positions 2 and 0, and time from HHmmss. An impossible date or
                                // time makes the DateTime constructor throw into the NAK path.
                                System.DateTime pTransactionDate = new DateTime(int.Parse(sDate.Substring(4, 2)) + 2000, int.Parse(sDate.Substring(2, 2)), int.Parse(sDate.Substring(0, 2)), int.Parse(sTime.Substring(0, 2)), int.Parse(sTime.Substring(2, 2)), int.Parse(sTime.Substring(4, 2)));
                                pArgsSuccessful.m_pResponse.m_pTransactionDate = pTransactionDate;
                            }
                        }

                        //Amount
                        HypercomGetPacketPart(ref s, 1); //Separator
                        // The amount field runs up to the next FS and is divided by 100; "1234"
                        // gives 12.34. If no FS remains, IndexOf returns -1 and the read throws
                        // into the NAK path.
                        decimal iDummy = (decimal)XenitDivisor;
                        pArgsSuccessful.m_pResponse.m_iAmount = decimal.Parse(HypercomGetPacketPart(ref s, s.IndexOf("\x1C"))) / iDummy;

                        // From here the record is walked as pairs: one separator char, then the
                        // text up to the next FS. Skipped pairs only advance s, so adding or
                        // removing a pair moves every field read after it.
                        HypercomGetPacketPart(ref s, 1); //Separator
                        HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));
                        HypercomGetPacketPart(ref s, 1); //Separator
                        HypercomGetPacketPart(ref s, 2);
                        HypercomGetPacketPart(ref s, 1); //Separator
                        HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));
                        HypercomGetPacketPart(ref s, 1); //Separator
                        HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));

                        //Card number
                        HypercomGetPacketPart(ref s, 1); //Separator
                        // Card number is kept exactly as the terminal sent it, as text.
                        pArgsSuccessful.m_pResponse.m_sCardNumber = HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));

                        //Card expiration (YYMM)
                        HypercomGetPacketPart(ref s, 1); //Separator
                        // Expiry arrives as YYMM: the first two digits plus 2000 give the year and
                        // the next two the month. The day is always 1.
                        sData = HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));
                        if (sData != null && !sData.Equals(""))
                        {
                            try
                            {
                                // A malformed expiry is swallowed here, leaving m_pCardExpiration
                                // at its default while the rest of the record is still accepted.
                                System.DateTime pExpiration = new DateTime(int.Parse(sData.Substring(0, 2)) + 2000, int.Parse(sData.Substring(2, 2)), 1);
                                pArgsSuccessful.m_pResponse.m_pCardExpiration = pExpiration;
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Two more pairs are skipped to reach the authorization code.
                        HypercomGetPacketPart(ref s, 1); //Separator
                        HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));
                        HypercomGetPacketPart(ref s, 1); //Separator
                        HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));

                        //Authorization code
                        HypercomGetPacketPart(ref s, 1); //Separator
                        // Authorization code is taken as text up to the next FS.
                        pArgsSuccessful.m_pResponse.m_sAuthorizationCode = HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));

                        HypercomGetPacketPart(ref s, 1); //Separator
                        HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));
                        HypercomGetPacketPart(ref s, 1); //Separator
                        HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));

                        //Company
                        HypercomGetPacketPart(ref s, 1); //Separator
                        pArgsSuccessful.m_pResponse.m_sCompany = HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));

                        HypercomGetPacketPart(ref s, 1); //Separator
                        HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));
                        HypercomGetPacketPart(ref s, 1); //Separator
                        HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));

                        //Merchant name
                        HypercomGetPacketPart(ref s, 1); //Separator
                        pArgsSuccessful.m_pResponse.m_sMerchantName = HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));

                        //Merchant address
                        HypercomGetPacketPart(ref s, 1); //Separator
                        pArgsSuccessful.m_pResponse.m_sMerchantAddress = HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));

                        HypercomGetPacketPart(ref s, 1); //Separator
                        HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));
                        HypercomGetPacketPart(ref s, 1); //Separator
                        HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));

                        //Terminal message
                        HypercomGetPacketPart(ref s, 1); //Separator
                        // The terminal's own text for this result is kept in sError and appended
                        // to the message of every non-accepted flag below.
                        sError = HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));

                        HypercomGetPacketPart(ref s, 1); //Separator
                        HypercomGetPacketPart(ref s, s.IndexOf("\x1C"));
                        HypercomGetPacketPart(ref s, 1); //Separator
                    }
                    catch (Exception)
                    {
                        // Any exception in the field walk, including a missing FS, answers with
                        // NAK and waits for another frame. The partly filled result is dropped.
                        if (!m_bSimulator)
                        {
                            try
                            {
                                m_pSerialPort.Write("\x15");
                            }
                            catch (System.Exception exX)
                            {
                                pArgs = new EftEventArgs();
                                pArgs.m_pResponse.m_iType = m_iType;
                                pArgs.m_pResponse.m_sMessage = "Napaka pri pošiljanju zahtevka na terminal. [" + exX.Message + "]";
                                pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                                sMsg = "CEft: Error writing to serial port. [" + pArgs.m_pResponse.m_sMessage + "]";
                                CDebug.Debug(sMsg);
                                if (m_bLog)
                                {
                                    CDebug.Write(sMsg);
                                }

                                raise_Response(this, pArgs);
                                goto exit;
                            }
                        }
                        // Waiting restarts with the current timeout, which is 125 seconds if a
                        // progress message came earlier.
                        continue;
                    }

                    //SEND ACK
                    if (!m_bSimulator)
                    {
                        // The ACK is written only after the whole record parsed, and before the
                        // result is judged, so refused results are acknowledged as well.
                        try
                        {
                            m_pSerialPort.Write("\x06");
                        }
                        catch (System.Exception ex)
                        {
                            pArgs = new EftEventArgs();
                            pArgs.m_pResponse.m_iType = m_iType;
                            pArgs.m_pResponse.m_sMessage = "Napaka pri pošiljanju zahtevka na terminal. [" + ex.Message + "]";
                            pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                            sMsg = "CEft: Error writing to serial port. [" + pArgs.m_pResponse.m_sMessage + "]";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            raise_Response(this, pArgs);
                            goto exit;
                        }
                    }

                    //CHECK TRANSACTION FLAG
                    switch (pArgsSuccessful.m_pResponse.m_iTransactionFlag)
                    {
                        // Each non-accepted flag sets status Error with its own message plus the
                        // terminal text, raises it and ends the run.
                        case EftTransactionFlag.MessageFormatError:
                            pArgsSuccessful.m_pResponse.m_sMessage = "Napaka v poslanem zahtevku za transakcijo. [" + sError + "]";
                            pArgsSuccessful.m_pResponse.m_iStatus = EftStatus.Error;

                            sMsg = "CEft: Error in request sent to terminal.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            raise_Response(this, pArgsSuccessful);
                            goto exit;

                        case EftTransactionFlag.Refused:
                            pArgsSuccessful.m_pResponse.m_sMessage = "Transakcija je bila zavrnjena. [" + sError + "]";
                            pArgsSuccessful.m_pResponse.m_iStatus = EftStatus.Error;

                            sMsg = "CEft: Transaction has been refused.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            raise_Response(this, pArgsSuccessful);
                            goto exit;

                        case EftTransactionFlag.AuthCallFailure:
                            pArgsSuccessful.m_pResponse.m_sMessage = "Napaka pri avtorizacijskem klicu. [" + sError + "]";
                            pArgsSuccessful.m_pResponse.m_iStatus = EftStatus.Error;

                            sMsg = "CEft: Authentication call failure.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            raise_Response(this, pArgsSuccessful);
                            goto exit;

                        case EftTransactionFlag.NeedsVoiceReferral:
                            pArgsSuccessful.m_pResponse.m_sMessage = "Potrebna je glasovna avtorizacija. [" + sError + "]";
                            pArgsSuccessful.m_pResponse.m_iStatus = EftStatus.Error;

                            sMsg = "CEft: Voice authorisation requested.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            raise_Response(this, pArgsSuccessful);
                            goto exit;

                        case EftTransactionFlag.NeedsManualEntry:
                            pArgsSuccessful.m_pResponse.m_sMessage = "Potreben je ročni vnos podatkov. [" + sError + "]";
                            pArgsSuccessful.m_pResponse.m_iStatus = EftStatus.Error;

                            sMsg = "CEft: User input requested.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            raise_Response(this, pArgsSuccessful);
                            goto exit;

                        // Both accepted flags fall through to the company mapping and the success
                        // event.
                        case EftTransactionFlag.AcceptedWithoutAuth:
                        case EftTransactionFlag.AcceptedWithAuth:
                            break;

                        // Any flag without its own case, including values outside the enum, is
                        // reported as an unknown error.
                        default:
                            pArgsSuccessful.m_pResponse.m_sMessage = "Neznana napaka.";
                            pArgsSuccessful.m_pResponse.m_iStatus = EftStatus.Error;

                            sMsg = "CEft: Unknown error.";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            raise_Response(this, pArgsSuccessful);
                            goto exit;
                    }

                    //TRANSLATE COMPANY
                    if (pArgsSuccessful.m_pResponse.m_sCompany.Contains("DINERS"))
                    {
                        // The name checks run top to bottom and the first substring found decides
                        // the company. Moving a check therefore changes the result for names
                        // containing more than one of the tested words; a name matching none gives
                        // Unknown.
                        pArgsSuccessful.m_pResponse.m_iCompany = EftCompany.Diners;
                    }
                    else if (pArgsSuccessful.m_pResponse.m_sCompany.Contains("KARANTA"))
                    {
                        pArgsSuccessful.m_pResponse.m_iCompany = EftCompany.Karanta;
                    }
                    else if (pArgsSuccessful.m_pResponse.m_sCompany.Contains("ACTIVA") ||
                             pArgsSuccessful.m_pResponse.m_sCompany.Contains("AKTIVA"))
                    {
                        pArgsSuccessful.m_pResponse.m_iCompany = EftCompany.Activa;
                    }
                    else if (pArgsSuccessful.m_pResponse.m_sCompany.Contains("VISA"))
                    {
                        pArgsSuccessful.m_pResponse.m_iCompany = EftCompany.Visa;
                    }
                    else if (pArgsSuccessful.m_pResponse.m_sCompany.Contains("MASTERCARD"))
                    {
                        pArgsSuccessful.m_pResponse.m_iCompany = EftCompany.MasterCard;
                    }
                    else if (pArgsSuccessful.m_pResponse.m_sCompany.Contains("AMEX"))
                    {
                        pArgsSuccessful.m_pResponse.m_iCompany = EftCompany.AmericanExpress;
                    }
                    else if (pArgsSuccessful.m_pResponse.m_sCompany.Contains("MAESTRO"))
                    {
                        pArgsSuccessful.m_pResponse.m_iCompany = EftCompany.Maestro;
                    }
                    else if (pArgsSuccessful.m_pResponse.m_sCompany.Contains("BA"))
                    {
                        // The two-letter "BA" check matches any name containing those letters that
                        // no earlier check caught, so it must stay after the longer names.
                        pArgsSuccessful.m_pResponse.m_iCompany = EftCompany.BA;
                    }
                    else if (pArgsSuccessful.m_pResponse.m_sCompany.Contains("CENTURION"))
                    {
                        pArgsSuccessful.m_pResponse.m_iCompany = EftCompany.Centurion;
                    }
                    else
                    {
                        pArgsSuccessful.m_pResponse.m_iCompany = EftCompany.Unknown;
                    }

                    // Status Successful is set only here on the serial path; every other event on
                    // this path carries Ok, Error or, from Die, Aborted.
                    pArgsSuccessful.m_pResponse.m_sMessage = "Plačilo uspešno.";
                    pArgsSuccessful.m_pResponse.m_iStatus = EftStatus.Successful;

                    sMsg = "CEft: Successful payment. Translated company: [" + pArgsSuccessful.m_pResponse.m_iCompany.ToString() + "] Transaction number: [" + pArgsSuccessful.m_pResponse.m_iTransactionNumber + "]";
                    CDebug.Debug(sMsg);
                    if (m_bLog)
                    {
                        CDebug.Write(sMsg);
                    }

                    raise_Response(this, pArgsSuccessful);
                    // Leaves the outer loop after the single success event.
                    break;
                }
                else
                {
                    //UNKNOWN COMMAND
                    //SEND NAK
                    if (!m_bSimulator)
                    {
                        try
                        {
                            // An unrecognised command code gets NAK, and the outer loop then waits
                            // for another frame.
                            m_pSerialPort.Write("\x15");
                        }
                        catch (System.Exception ex)
                        {
                            pArgs = new EftEventArgs();
                            pArgs.m_pResponse.m_iType = m_iType;
                            pArgs.m_pResponse.m_sMessage = "Napaka pri pošiljanju zahtevka na terminal. [" + ex.Message + "]";
                            pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                            sMsg = "CEft: Error writing to serial port. [" + pArgs.m_pResponse.m_sMessage + "]";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }

                            raise_Response(this, pArgs);
                            goto exit;
                        }
                    }
                }
            }
        }

        //CLOSE SERIAL PORT
    exit:;
        // Reached by every ending of the run, including errors. The port is closed only if it is
        // actually open, and a 200 ms pause follows the close; close errors are only logged.
        if (!m_bSimulator)
        {
            try
            {
                if (m_pSerialPort.IsOpen)
                {
                    m_pSerialPort.Close();
                    System.Threading.Thread.Sleep(200);
                }
            }
            catch (Exception ex)
            {
                sMsg = "CEft: Error closing serial port. [" + ex.Message + "]";
                CDebug.Debug(sMsg);
                if (m_bLog)
                {
                    CDebug.Write(sMsg);
                }
            }
        }

        //NO RUN
        m_bRun = false;

        //DEBUG
        sMsg = "CEft: Closing thread.";
        CDebug.Debug(sMsg);
        if (m_bLog)
        {
            CDebug.Write(sMsg);
        }
    }

    //*******************************************
    //HYPERCOM: GET PART OF PACKET
    //*******************************************
    private static string HypercomGetPacketPart(ref string sPacket, int iLength)
    {
        string s2;
        string s = "";

        // Takes iLength chars off the front of sPacket and returns them. If sPacket is shorter, it
        // returns all of it and leaves sPacket unchanged, so a short read never consumes anything.
        // A negative iLength, such as -1 from a failed IndexOf, fails the length test and makes
        // Substring throw. For "12AB", a length of 2 returns "12" and leaves "AB", while a length
        // of 5 returns "12AB" and leaves "12AB".
        if (sPacket.Length < iLength)
        {
            s2 = sPacket;
        }
        else
        {
            s = sPacket.Substring(0, iLength);
            sPacket = sPacket.Remove(0, iLength);
            s2 = s;
        }

        return s2;
    }

    //*******************************************
    //THREAD: XENTA
    //*******************************************
    private void XentaMainLoop()
    {
        // The service exchanges amounts in hundredths in both directions: outgoing amounts are
        // multiplied by this value and incoming ones divided by it.
        int iDivisor = 100;
        EftEventArgs pArgs;

        //DEBUG
        string sMsg = "CEft: Started new thread.";
        CDebug.Debug(sMsg);
        if (m_bLog)
        {
            CDebug.Write(sMsg);
        }

        //RUN
        m_bRun = true;

        // language and iPaperWidth are resolved once per run and used in the open-request and the
        // Sale and Refund messages.
        string language = "en";
        if (!(m_sLanguage == null) &&
            !m_sLanguage.Equals(""))
        {
            language = m_sLanguage;
        }

        // Non-positive widths fall back to 40.
        int iPaperWidth = 40;
        if (m_iPaperWidth > 0)
        {
            iPaperWidth = m_iPaperWidth;
        }

        //INFORM USER
        pArgs = new EftEventArgs();
        // First event of every network run, raised before any connection attempt.
        pArgs.m_pResponse.m_iType = m_iType;
        pArgs.m_pResponse.m_sMessage = "Pošiljam zahtevko na terminal.";
        pArgs.m_pResponse.m_iStatus = EftStatus.Ok;
        raise_Response(this, pArgs);

        string sHost = null;
        // Port used when m_sAddress contains no colon.
        int iPort = 8137;
        try
        {
            char[] delimiter = new char[] { ':' };
            // Splitting on ':' gives the host first and the port second; any further parts are
            // ignored, so "name:9000" connects to name on port 9000. A null address or a
            // non-numeric port throws into the catch below and ends the run.
            string[] address = m_sAddress.Split(delimiter);
            sHost = address[0];
            if (address.Length >= 2)
            {
                iPort = int.Parse(address[1]);
            }
        }
        catch (Exception ex)
        {
            pArgs = new EftEventArgs();
            pArgs.m_pResponse.m_iType = m_iType;
            pArgs.m_pResponse.m_sMessage = "Nepravilen naslov servisa terminala. [" + ex.Message + "]";
            pArgs.m_pResponse.m_iStatus = EftStatus.Error;

            sMsg = "CEft: Invalid hostname for terminal service. [" + pArgs.m_pResponse.m_sMessage + "]";
            CDebug.Debug(sMsg);
            if (m_bLog)
            {
                CDebug.Write(sMsg);
            }

            raise_Response(this, pArgs);
            goto exit;
        }

        // A connection left open by an earlier run is reused as is. Only a null stream causes a
        // new connect, together with an "opening connection" event.
        if (m_pNetworkStream == null)
        {
            // A fresh connection has not been opened at protocol level, so the open-request below
            // is always sent after a reconnect.
            m_bOpened = false;

            //INFORM USER
            EftEventArgs pArgsOpenConnection = new EftEventArgs();
            pArgsOpenConnection.m_pResponse.m_iType = m_iType;
            pArgsOpenConnection.m_pResponse.m_sMessage = "Odpiranje povezave.";
            pArgsOpenConnection.m_pResponse.m_iStatus = EftStatus.Ok;

            sMsg = "CEft: Opening connection.";
            CDebug.Debug(sMsg);
            if (m_bLog)
            {
                CDebug.Write(sMsg);
            }

            raise_Response(this, pArgsOpenConnection);

            //CONNECT TO SOCKET
            try
            {
                // Connect blocks until it succeeds or fails. Only the stream is kept, and its
                // reads and writes time out after ten seconds.
                System.Net.Sockets.TcpClient pTcpClient = new System.Net.Sockets.TcpClient();
                pTcpClient.Connect(sHost, iPort);
                pTcpClient.ReceiveTimeout = 10000;
                pTcpClient.SendTimeout = 10000;
                m_pNetworkStream = pTcpClient.GetStream();
                m_pNetworkStream.WriteTimeout = 10000;
                m_pNetworkStream.ReadTimeout = 10000;
            }
            catch (Exception ex)
            {
                try
                {
                    // The empty catch also absorbs the NullReferenceException raised when no
                    // stream was obtained before the failure.
                    m_pNetworkStream.Close();
                }
                catch (System.Exception) { }
                m_pNetworkStream = null;

                EftEventArgs pArgsConnectionError = new EftEventArgs();
                pArgsConnectionError.m_pResponse.m_iType = m_iType;
                pArgsConnectionError.m_pResponse.m_sMessage = "Napaka pri povezovanju na servis terminala. [" + ex.Message + "]";
                pArgsConnectionError.m_pResponse.m_iStatus = EftStatus.Error;

                sMsg = "CEft: Error connecting to terminal service. [" + ex.Message + "]";
                CDebug.Debug(sMsg);
                if (m_bLog)
                {
                    CDebug.Write(sMsg);
                }

                raise_Response(this, pArgsConnectionError);
                goto exit;
            }
        }

        // True while an open-request sent in this run still awaits its open-response; it holds
        // back the balance-request below until then.
        bool bRequestOpenConnection = false;
        if (!m_bOpened)
        {
            bRequestOpenConnection = true;
            try
            {
                //XENIT START OPERATION
                //<?xml version="1.0"?>
                //<open-request id="" operation-mode="interactive" ecrid="15" printer-width="42" language="sl" device-id="1" receipt-options="0" auto-mode="1" />
                string sXml = "<open-request id=\"\" operation-mode=\"interactive\" ecrid=\"" + m_iTerminalId +
                                "\" printer-width=\"" + iPaperWidth +
                                "\" language=\"" + language +
                                "\" device-id=\"1\" receipt-options=\"0\" auto-mode=\"1\" />";
                // Every outgoing message is logged in full before it is written.
                sMsg = "CEft: Sending [" + sXml + "]";
                CDebug.Debug(sMsg);
                if (m_bLog)
                {
                    CDebug.Write(sMsg);
                }
                // Outgoing messages are encoded as ASCII, so any non-ASCII character, for example
                // in the language value, is sent as '?'.
                byte[] byBufferTemp = System.Text.Encoding.ASCII.GetBytes(sXml);
                byte[] byBuffer = new byte[5];
                byBuffer[0] = 0x00;
                byBuffer[1] = 0x00;
                byBuffer[2] = 0x00;
                // Every message is prefixed by five bytes: three zero bytes, then the payload
                // length big-endian in the last two. A 300-byte payload gives 00 00 00 01 2C,
                // since 1 * 256 + 44 = 300; only lengths up to 65535 fit.
                byBuffer[3] = (byte)(byBufferTemp.Length / 256);
                byBuffer[4] = (byte)(byBufferTemp.Length % 256);
                // Header and payload go out as two separate writes on the same stream, the header
                // first.
                m_pNetworkStream.Write(byBuffer, 0, byBuffer.Length);
                m_pNetworkStream.Write(byBufferTemp, 0, byBufferTemp.Length);
            }
            catch (Exception ex)
            {
                try
                {
                    m_pNetworkStream.Close();
                }
                catch (System.Exception) { }
                m_pNetworkStream = null;

                pArgs = new EftEventArgs();
                pArgs.m_pResponse.m_iType = m_iType;
                pArgs.m_pResponse.m_sMessage = "Napaka pri odpiranju povezave na servis terminala. [" + ex.Message + "]";
                pArgs.m_pResponse.m_iStatus = EftStatus.Error;

                sMsg = "CEft: Error sending open-request to terminal service. [" + ex.Message + "]";
                CDebug.Debug(sMsg);
                if (m_bLog)
                {
                    CDebug.Write(sMsg);
                }

                raise_Response(this, pArgs);
                goto exit;
            }
        }

        // Raw received bytes accumulate here across reads, because one read can hold part of a
        // message or several messages.
        List<byte> pData = new List<byte>();
        // Read buffer of 4096 bytes; a longer message simply arrives over several passes.
        byte[] byBufferResponse = new byte[4096];
        // Times the keep-alive; it restarts after every query-status that was sent successfully.
        System.Diagnostics.Stopwatch pStopWatch = new System.Diagnostics.Stopwatch();
        pStopWatch.Start();

        // Set once a balance-request or transaction-start has been written successfully, so
        // neither is sent twice in one run.
        bool bSentTransactionMessage = false;

        // pArgs is reused from here on: transaction-auth fills it and the final success event
        // raises it, so for a balance it carries no transaction data.
        pArgs = new EftEventArgs();

        // True while a close-request sent by the balance sequence awaits its close-response.
        bool bRequestCloseConnection = false;
        // Receipt texts from close-response and transaction-auth messages, joined into one text at
        // the end of a successful run.
        List<string> pReceipts = new List<string>();

        //WAIT FOR RESPONSE
        while (true)
        {
            int iSleepTime = 100;
            // At most one message is parsed per pass; any further complete messages wait in pData
            // for later passes.
            System.Xml.XmlDocument pProtocol = null;
            try
            {
                //RECEIVE DATA
                if (m_pNetworkStream.DataAvailable)
                {
                    // DataAvailable keeps the loop from blocking. Read then returns whatever is
                    // buffered, up to 4096 bytes, and a read error closes the stream and ends the
                    // run.
                    int iLength = m_pNetworkStream.Read(byBufferResponse, 0, byBufferResponse.Length);
                    for (int i = 0; i < iLength; ++i)
                    {
                        pData.Add(byBufferResponse[i]);
                    }
                    iSleepTime = 10;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    m_pNetworkStream.Close();
                }
                catch (System.Exception) { }
                m_pNetworkStream = null;

                EftEventArgs pArgsErrorText = new EftEventArgs();
                pArgsErrorText.m_pResponse.m_iType = m_iType;
                pArgsErrorText.m_pResponse.m_sMessage = "Napaka pri prejemanju podatkov iz servisa terminala. [" + ex.Message + "]";
                pArgsErrorText.m_pResponse.m_iStatus = EftStatus.Error;

                sMsg = "CEft: Error receiving data from terminal service. [" + ex.Message + "]";
                CDebug.Debug(sMsg);
                if (m_bLog)
                {
                    CDebug.Write(sMsg);
                }

                raise_Response(this, pArgsErrorText);
                goto exit;
            }

            if (pData.Count > 5)
            {
                // The payload length is read from header bytes 3 and 4; bytes 0 to 2 are not
                // checked on receipt. Bytes 0x01 and 0x2C give 300.
                int iCount = pData[3] * 256 + pData[4];

                // Only when the whole payload has arrived is the message cut out; otherwise the
                // bytes stay for the next pass.
                if (pData.Count >= iCount + 5)
                {
                    byte[] byCurrentData = pData.ToArray();
                    // Incoming payloads are decoded as UTF-8, although outgoing ones are encoded
                    // as ASCII.
                    string s = System.Text.Encoding.UTF8.GetString(byCurrentData, 5, iCount);
                    // Header and payload are removed together, so pData then starts at the next
                    // message's header.
                    pData.RemoveRange(0, iCount + 5);

                    sMsg = "CEft: Received [" + s + "]";
                    CDebug.Debug(sMsg);
                    if (m_bLog)
                    {
                        CDebug.Write(sMsg);
                    }

                    // That character reference is replaced with the literal character before
                    // parsing, so the parsed text carries the literal character instead.
                    s = s.Replace("&#232;", "č");

                    pProtocol = new System.Xml.XmlDocument();
                    try
                    {
                        // Text that is not well-formed XML closes the stream, so the next
                        // Transaction call reconnects and sends a fresh open-request.
                        pProtocol.LoadXml(s);
                    }
                    catch (System.Xml.XmlException ex)
                    {
                        try
                        {
                            m_pNetworkStream.Close();
                        }
                        catch (System.Exception) { }
                        m_pNetworkStream = null;

                        EftEventArgs pArgsInvalidXml = new EftEventArgs();
                        pArgsInvalidXml.m_pResponse.m_iType = m_iType;
                        pArgsInvalidXml.m_pResponse.m_sMessage = "Napaka v paketu iz servisa terminala. [" + ex.Message + "]";
                        pArgsInvalidXml.m_pResponse.m_iStatus = EftStatus.Error;

                        sMsg = "CEft: Error parsing packet from terminal service. [" + ex.Message + "]";
                        CDebug.Debug(sMsg);
                        if (m_bLog)
                        {
                            CDebug.Write(sMsg);
                        }

                        raise_Response(this, pArgsInvalidXml);
                        goto exit;
                    }
                }
            }

            // The XmlDocument indexer returns the child element with that name, which on a
            // document is the root. The message kind is therefore decided by the root element
            // name, checked in the order of the chain below.
            if (pProtocol != null)
            {
                if (pProtocol["exception"] != null)
                {
                    //HANDLE EXCEPTION
                    string sExceptionCode = CXml.XmlToObj(typeof(String), pProtocol["exception"].GetAttribute("exception-code")) as string;
                    string sExceptionMessage = CXml.XmlToObj(typeof(String), pProtocol["exception"].GetAttribute("exception-message")) as string;
                    string sNativeMessage = CXml.XmlToObj(typeof(String), pProtocol["exception"].GetAttribute("native-message")) as string;

                    EftEventArgs pArgsErrorText = new EftEventArgs();
                    pArgsErrorText.m_pResponse.m_iType = m_iType;
                    // The native message is preferred when present. XmlElement.GetAttribute
                    // returns an empty string for an absent attribute, and the code-plus-message
                    // form is used then.
                    if (!(sNativeMessage == null) &&
                        !sNativeMessage.Equals(""))
                    {
                        pArgsErrorText.m_pResponse.m_sMessage = "Terminal vrača napako" + " [" + sNativeMessage + "]";
                    }
                    else
                    {
                        pArgsErrorText.m_pResponse.m_sMessage = "Terminal vrača napako" + " [" + sExceptionCode + ": " + sExceptionMessage + "]";
                    }
                    pArgsErrorText.m_pResponse.m_iStatus = EftStatus.Error;

                    sMsg = "CEft: Received exception ExceptionCode[" + sExceptionCode + "] ExceptionMessage[" + sExceptionMessage + "] NativeMessage[" + sNativeMessage + "].";
                    CDebug.Debug(sMsg);
                    if (m_bLog)
                    {
                        CDebug.Write(sMsg);
                    }

                    // The error event goes out before the connection decision, for every exception
                    // code.
                    raise_Response(this, pArgsErrorText);
                    
                    //To je so napake kjer je tcp povezava cala, a terminal ni v stanju se odzvati, zato je posreduje s strani bolje zapreti.
                    if (sExceptionCode == "101" ||
                        sExceptionCode == "102" ||
                        sExceptionCode == "201" ||
                        sExceptionCode == "202" ||
                        sExceptionCode == "301" ||
                        sExceptionCode == "302" ||
                        sExceptionCode == "303" ||
                        sExceptionCode == "305" ||
                        sExceptionCode == "307" ||
                        sExceptionCode == "308" ||
                        sExceptionCode == "401" ||
                        sExceptionCode == "405" ||
                        sExceptionCode == "406" ||
                        sExceptionCode == "407" ||
                        sExceptionCode == "408" ||
                        sExceptionCode == "409" ||
                        sExceptionCode == "410" ||
                        sExceptionCode == "411")
                    {
                        // Only the listed codes close and drop the stream, forcing a reconnect
                        // next time. For any other code the connection and m_bOpened stay as they
                        // were for the next call.
                        try
                        {
                            m_pNetworkStream.Close();
                        }
                        catch (System.Exception) { }
                        m_pNetworkStream = null;
                    }

                    // Every exception message ends the run through the exit label, never through
                    // the success path.
                    goto exit;
                }
                else if (pProtocol["open-response"] != null)
                {
                    // An open-response marks the session open, which enables the transaction-start
                    // block and the first balance step on the same pass.
                    m_bOpened = true;
                    bRequestOpenConnection = false;
                }
                else if (pProtocol["close-response"] != null)
                {
                    // A close-response ends the session. Its receipt, if non-empty, is kept, and
                    // m_bOpened becomes false, which lets the second balance step send its
                    // request.
                    System.Xml.XmlElement pResult = pProtocol["close-response"];

                    //HANDLE RECEIPTS
                    if (pResult["receipt"] != null)
                    {
                        string sText = pResult["receipt"].InnerText;
                        if (!(sText == null) &&
                            !sText.Equals(""))
                        {
                            pReceipts.Add(sText);
                        }
                    }

                    //HANDLE CLOSE RESPONSE
                    m_bOpened = false;
                    // Clearing this lets a later open session be closed again; the balance
                    // sequence itself sends only one close-request per run.
                    bRequestCloseConnection = false;
                }
                else if (pProtocol["balance-response"] != null)
                {
                    //HANDLE BALANCE RESPONSE
                    break;
                }
                else if (pProtocol["transaction-auth"] != null)
                {
                    //HANDLE TRANSACTION RESPONSE
                    System.Xml.XmlElement pResult = pProtocol["transaction-auth"];

                    try
                    {
                        //AMOUNT
                        decimal iDummy = (decimal)iDivisor;
                        // Amount in hundredths: "1234" gives 12.34. An absent amount,
                        // application-name, brand-id, time or ref-number attribute makes
                        // Attributes[...] return null, so .Value throws into the catch below.
                        decimal iAmount = decimal.Parse(pResult.Attributes["amount"].Value) / iDummy;
                        pArgs.m_pResponse.m_iAmount = iAmount;
                        //APPLICATION NAME
                        pArgs.m_pResponse.m_sCompany = CXml.XmlToObj(typeof(String), pResult.Attributes["application-name"].Value) as string;
                        //CARD EXPIRATION
                        string sData = CXml.XmlToObj(typeof(String), pResult.GetAttribute("card-expiration")) as string;
                        // Expiry arrives here as MMYY, the reverse of the serial path: month from
                        // the first two digits, year from the last two plus 2000, day 1.
                        if (!(sData == null) &&
                            !sData.Equals(""))
                        {
                            //Format: MMYY
                            System.DateTime pDateTime = new DateTime(int.Parse(sData.Substring(2, 2)) + 2000, int.Parse(sData.Substring(0, 2)), 1);
                            // A malformed expiry is not swallowed on this path; it throws into the
                            // catch below and aborts the transaction.
                            pArgs.m_pResponse.m_pCardExpiration = pDateTime;
                        }
                        //CARD NUMBER
                        pArgs.m_pResponse.m_sCardNumber = CXml.XmlToObj(typeof(String), pResult.GetAttribute("printable-card-number")) as string;
                        //COMPANY
                        pArgs.m_pResponse.m_iCompany = EftCompany.Unknown;
                        // Independent equality tests on brand-id, so at most one can match; ids
                        // not listed keep Unknown.
                        string sBrandId = CXml.XmlToObj(typeof(String), pResult.Attributes["brand-id"].Value) as string;
                        if (sBrandId == "1")
                        {
                            pArgs.m_pResponse.m_iCompany = EftCompany.Maestro;
                        }
                        if (sBrandId == "2")
                        {
                            pArgs.m_pResponse.m_iCompany = EftCompany.MasterCard;
                        }
                        if (sBrandId == "5")
                        {
                            pArgs.m_pResponse.m_iCompany = EftCompany.Visa;
                        }
                        if (sBrandId == "6")
                        {
                            pArgs.m_pResponse.m_iCompany = EftCompany.JCB;
                        }
                        if (sBrandId == "7")
                        {
                            pArgs.m_pResponse.m_iCompany = EftCompany.Maestro;
                        }
                        if (sBrandId == "40")
                        {
                            pArgs.m_pResponse.m_iCompany = EftCompany.AmericanExpress;
                        }
                        if (sBrandId == "43")
                        {
                            pArgs.m_pResponse.m_iCompany = EftCompany.Diners;
                        }
                        //TRANSACTION DATE
                        sData = CXml.XmlToObj(typeof(String), pResult.Attributes["time"].Value) as string;
                        // Timestamp fields are read by position: year 0 to 3, month 4 and 5, day 6
                        // and 7, hour 9 and 10, minute 12 and 13, second 15 and 16. The chars at
                        // 8, 11 and 14 are skipped, and a shorter string throws into the catch
                        // below.
                        System.DateTime pTime = new DateTime(int.Parse(sData.Substring(0, 4)), int.Parse(sData.Substring(4, 2)), int.Parse(sData.Substring(6, 2)), int.Parse(sData.Substring(9, 2)), int.Parse(sData.Substring(12, 2)), int.Parse(sData.Substring(15, 2)));
                        pArgs.m_pResponse.m_pTransactionDate = pTime;
                        //MISCELANEOUS
                        pArgs.m_pResponse.m_iTransactionFlag = EftTransactionFlag.Unknown;
                        // ref-number must parse as int; it is stored as the transaction number and
                        // is what a later Refund or Void would send back.
                        pArgs.m_pResponse.m_iTransactionNumber = int.Parse(pResult.Attributes["ref-number"].Value);
                        // The network path fills no authorization code, merchant name or merchant
                        // address.
                        pArgs.m_pResponse.m_sAuthorizationCode = null;
                        pArgs.m_pResponse.m_sMerchantName = null;
                        pArgs.m_pResponse.m_sMerchantAddress = null;
                        //HANDLE RECEIPTS
                        if (pResult["receipt"] != null)
                        {
                            string sText = pResult["receipt"].InnerText;
                            if (!(sText == null) &&
                                !sText.Equals(""))
                            {
                                pReceipts.Add(sText);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        //ERROR PARSING PACKET
                        EftEventArgs pArgsInvalidPacket = new EftEventArgs();
                        // Any failure while reading the authorization reports an error, then tries
                        // to send an abort to the service, and ends the run whether or not the
                        // abort could be written.
                        pArgsInvalidPacket.m_pResponse.m_iType = m_iType;
                        pArgsInvalidPacket.m_pResponse.m_sMessage = "Napaka v paketu iz servisa terminala. [" + ex.Message + "]";
                        pArgsInvalidPacket.m_pResponse.m_iStatus = EftStatus.Error;

                        sMsg = "CEft: Error parsing packet from terminal service. [" + ex.Message + "] [" + ex.StackTrace + "]";
                        CDebug.Debug(sMsg);
                        if (m_bLog)
                        {
                            CDebug.Write(sMsg);
                        }

                        // The error event goes out before the abort is attempted.
                        raise_Response(this, pArgsInvalidPacket);

                        try
                        {
                            // The abort carries only the terminal id. If its write fails, the
                            // stream is closed and dropped instead.
                            string sXml = "<abort id=\"\" ecrid=\"" + m_iTerminalId + "\" />";
                            sMsg = "CEft: Sending [" + sXml + "]";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }
                            byte[] byBufferTemp = System.Text.Encoding.ASCII.GetBytes(sXml);
                            byte[] byBuffer = new byte[5];
                            byBuffer[0] = 0x00;
                            byBuffer[1] = 0x00;
                            byBuffer[2] = 0x00;
                            byBuffer[3] = (byte)(byBufferTemp.Length / 256);
                            byBuffer[4] = (byte)(byBufferTemp.Length % 256);
                            m_pNetworkStream.Write(byBuffer, 0, byBuffer.Length);
                            m_pNetworkStream.Write(byBufferTemp, 0, byBufferTemp.Length);
                        }
                        catch (Exception x)
                        {
                            try
                            {
                                m_pNetworkStream.Close();
                            }
                            catch (System.Exception) { }
                            m_pNetworkStream = null;

                            sMsg = "CEft: Error sending abort to terminal service. [" + x.Message + "]";
                            CDebug.Debug(sMsg);
                            if (m_bLog)
                            {
                                CDebug.Write(sMsg);
                            }
                        }

                        // The stream stays open after a successfully sent abort, so the next call
                        // reuses the connection.
                        goto exit;
                    }

                    try
                    {
                        //XENIT FINISH TRANSACTION
                        //<?xml version="1.0"?>
                        //<transaction-finish id="" outcome="1" />
                        string sXml = "<transaction-finish id=\"\" outcome=\"1\" />";
                        // transaction-finish with outcome 1 answers every authorization that
                        // parsed; the loop then keeps waiting for transaction-end to report
                        // success.
                        sMsg = "CEft: Sending [" + sXml + "]";
                        CDebug.Debug(sMsg);
                        if (m_bLog)
                        {
                            CDebug.Write(sMsg);
                        }
                        // Framed with the same five-byte header as every other outgoing message.
                        byte[] byBufferTemp = System.Text.Encoding.ASCII.GetBytes(sXml);
                        byte[] byBuffer = new byte[5];
                        byBuffer[0] = 0x00;
                        byBuffer[1] = 0x00;
                        byBuffer[2] = 0x00;
                        byBuffer[3] = (byte)(byBufferTemp.Length / 256);
                        byBuffer[4] = (byte)(byBufferTemp.Length % 256);
                        m_pNetworkStream.Write(byBuffer, 0, byBuffer.Length);
                        m_pNetworkStream.Write(byBufferTemp, 0, byBufferTemp.Length);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            m_pNetworkStream.Close();
                        }
                        catch (System.Exception) { }
                        m_pNetworkStream = null;

                        EftEventArgs pArgsReceive = new EftEventArgs();
                        pArgsReceive.m_pResponse.m_iType = m_iType;
                        pArgsReceive.m_pResponse.m_sMessage = "Napaka pri pošiljanju zahtevka servis terminala. [" + ex.Message + "]";
                        pArgsReceive.m_pResponse.m_iStatus = EftStatus.Error;

                        sMsg = "CEft: Error sending transaction-finish to terminal service. [" + ex.Message + "]";
                        CDebug.Debug(sMsg);
                        if (m_bLog)
                        {
                            CDebug.Write(sMsg);
                        }

                        raise_Response(this, pArgsReceive);
                        goto exit;
                    }
                }
                else if (pProtocol["transaction-end"] != null)
                {
                    //HANDLE TRANSACTION END
                    //<?xml version="1.0"?>
                    //<transaction-end id="" />
                    break;
                }
                // Clearing the parsed document makes the next pass start empty. Messages whose
                // root matches none of the handled names are dropped without effect.
                pProtocol = null;
            }

            // First balance step: an open session is closed before the balance is requested, and
            // bRequestCloseConnection makes this happen at most once per run.
            if (//The connection is opened
                m_bOpened &&
                //no balance request has been sent yet
                !bSentTransactionMessage &&
                //close has not been requested yet
                !bRequestCloseConnection &&
                //and a balance is requested
                m_iTransactionType == EftTransactionType.Balance)
            {
                // Set before the write, so a failed write still blocks a retry; the catch ends the
                // run anyway.
                bRequestCloseConnection = true;
                try
                {
                    //<?xml version="1.0"?>
                    //<close-request id="" ecrid="15" ecrseq="" receipt-copy-count="" />
                    string sXml = "<close-request id=\"\" ecrid=\"" + m_iTerminalId + "\" ecrseq=\"40\"" + " receipt-copy-count=\"1\" />";
                    // ecrseq and receipt-copy-count are fixed at 40 and 1.
                    sMsg = "CEft: Sending [" + sXml + "]";
                    CDebug.Debug(sMsg);
                    if (m_bLog)
                    {
                        CDebug.Write(sMsg);
                    }
                    byte[] byBufferTemp = System.Text.Encoding.ASCII.GetBytes(sXml);
                    byte[] byBuffer = new byte[5];
                    byBuffer[0] = 0x00;
                    byBuffer[1] = 0x00;
                    byBuffer[2] = 0x00;
                    byBuffer[3] = (byte)(byBufferTemp.Length / 256);
                    byBuffer[4] = (byte)(byBufferTemp.Length % 256);
                    m_pNetworkStream.Write(byBuffer, 0, byBuffer.Length);
                    m_pNetworkStream.Write(byBufferTemp, 0, byBufferTemp.Length);
                }
                catch (Exception ex)
                {
                    try
                    {
                        m_pNetworkStream.Close();
                    }
                    catch (System.Exception) { }
                    m_pNetworkStream = null;

                    EftEventArgs pArgsReceive = new EftEventArgs();
                    pArgsReceive.m_pResponse.m_iType = m_iType;
                    pArgsReceive.m_pResponse.m_sMessage = "Napaka pri zapiranju povezave na servis terminala. [" + ex.Message + "]";
                    pArgsReceive.m_pResponse.m_iStatus = EftStatus.Error;

                    sMsg = "CEft: Error sending close-request to terminal service. [" + ex.Message + "]";
                    CDebug.Debug(sMsg);
                    if (m_bLog)
                    {
                        CDebug.Write(sMsg);
                    }

                    raise_Response(this, pArgsReceive);
                    goto exit;
                }
            }

            // Second balance step: with the session closed, no open-request pending and nothing
            // sent yet, the balance-request goes out. An already-closed session at the start of
            // the run therefore skips the close step.
            if (//The connection is closed
                !m_bOpened &&
                //no open-response is awaited
                !bRequestOpenConnection &&
                //the request has not been sent yet
                !bSentTransactionMessage &&
                //and a balance is requested
                m_iTransactionType == EftTransactionType.Balance)
            {
                //INFORM USER
                EftEventArgs pArgsInform = new EftEventArgs();
                // Informs the user before the balance-request is written.
                pArgsInform.m_pResponse.m_iType = m_iType;
                pArgsInform.m_pResponse.m_sMessage = "Zahtevek za promet je v teku.";
                pArgsInform.m_pResponse.m_iStatus = EftStatus.Ok;

                sMsg = "CEft: Sending transaction.";
                CDebug.Debug(sMsg);
                if (m_bLog)
                {
                    CDebug.Write(sMsg);
                }

                raise_Response(this, pArgsInform);

                string sRequest = null;
                if (m_iTransactionType == EftTransactionType.Balance)
                {
                    //XENIT START OPERATION
                    //<?xml version="1.0"?>
                    //<balance-request id="" operation-mode="interactive" ecrid="15" device-id="1" />
                    sRequest = "<balance-request id=\"\" operation-mode=\"interactive\" ecrid=\"" + m_iTerminalId + "\" device-id=\"1\" />";
                }

                // sRequest is always set here, because this block runs only for Balance.
                sMsg = "CEft: Sending [" + sRequest + "]";
                CDebug.Debug(sMsg);
                if (m_bLog)
                {
                    CDebug.Write(sMsg);
                }
                try
                {
                    byte[] byBufferTemp = System.Text.Encoding.ASCII.GetBytes(sRequest);
                    byte[] byBuffer = new byte[5];
                    byBuffer[0] = 0x00;
                    byBuffer[1] = 0x00;
                    byBuffer[2] = 0x00;
                    byBuffer[3] = (byte)(byBufferTemp.Length / 256);
                    byBuffer[4] = (byte)(byBufferTemp.Length % 256);
                    m_pNetworkStream.Write(byBuffer, 0, byBuffer.Length);
                    m_pNetworkStream.Write(byBufferTemp, 0, byBufferTemp.Length);

                    // Set only after both writes succeed; from here the loop waits for
                    // balance-response.
                    bSentTransactionMessage = true;
                }
                catch (Exception ex)
                {
                    try
                    {
                        m_pNetworkStream.Close();
                    }
                    catch (System.Exception) { }
                    m_pNetworkStream = null;

                    EftEventArgs pArgsReceive = new EftEventArgs();
                    pArgsReceive.m_pResponse.m_iType = m_iType;
                    pArgsReceive.m_pResponse.m_sMessage = "Napaka pri pošiljanju zahtevka na servis terminala. [" + ex.Message + "]";
                    pArgsReceive.m_pResponse.m_iStatus = EftStatus.Error;

                    sMsg = "CEft: Error sending balance-request to terminal service. [" + ex.Message + "]";
                    CDebug.Debug(sMsg);
                    if (m_bLog)
                    {
                        CDebug.Write(sMsg);
                    }

                    raise_Response(this, pArgsReceive);
                    goto exit;
                }
            }
            // Third step: once the session is open and nothing has been sent, a transaction-start
            // is built. For Balance this block does nothing, because the two steps above handle
            // it.
            if (//We opened the connection since the last loop.
                m_bOpened &&
                //We did not sent the message yet.
                !bSentTransactionMessage)
            {
                //IF WE'RE ACTUALLY DOING A TRANSACTION
                if (m_iTransactionType == EftTransactionType.Sale || 
                    m_iTransactionType == EftTransactionType.Refund || 
                    m_iTransactionType == EftTransactionType.Void)
                {
                    //INFORM USER
                    EftEventArgs pArgsInform = new EftEventArgs();
                    // Only Sale, Refund and Void send anything here; any other type leaves the
                    // loop sending only keep-alives.
                    pArgsInform.m_pResponse.m_iType = m_iType;
                    pArgsInform.m_pResponse.m_sMessage = "Transakcija je v teku.";
                    pArgsInform.m_pResponse.m_iStatus = EftStatus.Ok;

                    sMsg = "CEft: Sending transaction.";
                    CDebug.Debug(sMsg);
                    if (m_bLog)
                    {
                        CDebug.Write(sMsg);
                    }

                    raise_Response(this, pArgsInform);

                    // Stays null only if none of the branches below applies, which cannot happen
                    // for the three types admitted above.
                    string sRequest = null;
                    if (m_iTransactionType == EftTransactionType.Sale)
                    {
                        // Four enum values map to their codes. Any other currency leaves sCurrency
                        // null, and concatenating null gives an empty currency attribute.
                        string sCurrency = null; 
                        if (m_iCurrency == EftCurrency.CHF) 
                        { 
                            sCurrency = "CHF"; 
                        } 
                        if (m_iCurrency == EftCurrency.EUR) 
                        { 
                            sCurrency = "EUR"; 
                        } 
                        if (m_iCurrency == EftCurrency.HRK) 
                        { 
                            sCurrency = "HRK"; 
                        } 
                        if (m_iCurrency == EftCurrency.USD) 
                        { 
                            sCurrency = "USD"; 
                        } 

                        //XENIT START OPERATION
                        //<?xml version="1.0"?>
                        //<transaction-start id="" amount="187870" amount-orig="0" function="debit" options="0" language="en" currency="EUR" ref-number="" trx-ref-num="" auth-code="" entry-mode="A" track2="" track3="" device-id="1" trx-timeout="60" card-remove-indicator="0" dcc-mode="0" dcc-original-date="" />
                        decimal iMultiplicator = (decimal)iDivisor;
                        // The cast truncates toward zero, so 12.345 becomes 1234 hundredths.
                        int iAmountForTransaction = (int)(m_iAmount * iMultiplicator);
                        // Sale sends function "debit" with an empty ref-number, so the service
                        // does not link it to any earlier transaction.
                        sRequest = "<transaction-start id=\"\"" +
                                                    " amount=\"" + iAmountForTransaction +
                                                    "\" amount-orig=\"0\"" +
                                                    " function=\"debit\"" +
                                                    " options=\"0\"" +
                                                    " language=\"" + language +
                                                    "\" currency=\"" + sCurrency +
                                                    "\" ref-number=\"\"" +
                                                    " trx-ref-num=\"\"" +
                                                    " auth-code=\"\"" +
                                                    " entry-mode=\"A\"" +
                                                    " track2=\"\"" +
                                                    " track3=\"\"" +
                                                    " device-id=\"1\"" +
                                                    " trx-timeout=\"60\"" +
                                                    " card-remove-indicator=\"0\"" +
                                                    " dcc-mode=\"0\"" +
                                                    " dcc-original-date=\"\"" +
                                        " />";
                    }
                    else
                    {
                        if (m_iTransactionType == EftTransactionType.Refund ||
                            m_iTransactionType == EftTransactionType.Void)
                        {
                            string sCurrency = null;
                            if (m_iCurrency == EftCurrency.CHF)
                            {
                                sCurrency = "CHF";
                            }
                            if (m_iCurrency == EftCurrency.EUR)
                            {
                                sCurrency = "EUR";
                            }
                            if (m_iCurrency == EftCurrency.HRK)
                            {
                                sCurrency = "HRK";
                            }
                            if (m_iCurrency == EftCurrency.USD)
                            {
                                sCurrency = "USD";
                            }

                            //XENIT START OPERATION
                            //<?xml version="1.0"?>
                            //<transaction-start id="" amount="187870" amount-orig="0" function="reversal" options="0" language="en" currency="EUR" ref-number="xx" trx-ref-num="" auth-code="" entry-mode="A" track2="" track3="" device-id="1" trx-timeout="60" card-remove-indicator="0" dcc-mode="0" dcc-original-date="" />
                            decimal iMultiplicator = (decimal)iDivisor;
                            int iAmountForTransaction = (int)(m_iAmount * iMultiplicator);
                            // Refund and Void both send function "reversal" with
                            // m_iTransactionNumber as ref-number and the same amount conversion as
                            // a sale.
                            sRequest = "<transaction-start id=\"\"" +
                                                        " amount=\"" + iAmountForTransaction +
                                                        "\" amount-orig=\"0\"" +
                                                        " function=\"reversal\"" +
                                                        " options=\"0\"" +
                                                        " language=\"" + language +
                                                        "\" currency=\"" + sCurrency +
                                                        "\" ref-number=\"" + m_iTransactionNumber +
                                                        "\" trx-ref-num=\"\"" +
                                                        " auth-code=\"\"" +
                                                        " entry-mode=\"A\"" +
                                                        " track2=\"\"" +
                                                        " track3=\"\"" +
                                                        " device-id=\"1\"" +
                                                        " trx-timeout=\"60\"" +
                                                        " card-remove-indicator=\"0\"" +
                                                        " dcc-mode=\"0\"" +
                                                        " dcc-original-date=\"\"" +
                                            " />";
                        }
                    }

                    sMsg = "CEft: Sending [" + sRequest + "]";
                    CDebug.Debug(sMsg);
                    if (m_bLog)
                    {
                        CDebug.Write(sMsg);
                    }
                    try
                    {
                        byte[] byBufferTemp = System.Text.Encoding.ASCII.GetBytes(sRequest);
                        byte[] byBuffer = new byte[5];
                        byBuffer[0] = 0x00;
                        byBuffer[1] = 0x00;
                        byBuffer[2] = 0x00;
                        byBuffer[3] = (byte)(byBufferTemp.Length / 256);
                        byBuffer[4] = (byte)(byBufferTemp.Length % 256);
                        m_pNetworkStream.Write(byBuffer, 0, byBuffer.Length);
                        m_pNetworkStream.Write(byBufferTemp, 0, byBufferTemp.Length);

                        // Marks the request as sent only after both writes succeed, so a failed
                        // write never counts as sent.
                        bSentTransactionMessage = true;
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            m_pNetworkStream.Close();
                        }
                        catch (System.Exception) { }
                        // A failed send drops the stream and m_bOpened stays true; the next call
                        // reconnects and m_bOpened is reset there.
                        m_pNetworkStream = null;

                        EftEventArgs pArgsReceive = new EftEventArgs();
                        pArgsReceive.m_pResponse.m_iType = m_iType;
                        pArgsReceive.m_pResponse.m_sMessage = "Napaka pri pošiljanju zahtevka na servis terminala. [" + ex.Message + "]";
                        pArgsReceive.m_pResponse.m_iStatus = EftStatus.Error;

                        sMsg = "CEft: Error sending transaction-start to terminal service. [" + ex.Message + "]";
                        CDebug.Debug(sMsg);
                        if (m_bLog)
                        {
                            CDebug.Write(sMsg);
                        }

                        raise_Response(this, pArgsReceive);
                        goto exit;
                    }
                }
            }

            //HANDLE KEEP ALIVE
            if (pStopWatch.ElapsedMilliseconds >= 5000)
            {
                // Every 5000 ms a query-status is sent, whatever the protocol state, while the run
                // waits; this keeps the service exchanging messages during long waits.
                try
                {
                    //XENIT KEEP ALIVE
                    //<?xml version="1.0"?>
                    //<query-status id="" ecrid="15" device-id="1" auto-mode="1" />
                    string sRequest = "<query-status id=\"\" ecrid=\"" + m_iTerminalId + "\" device-id=\"1\" auto-mode=\"1\" />";

                    sMsg = "CEft: Sending [" + sRequest + "]";
                    CDebug.Debug(sMsg);
                    if (m_bLog)
                    {
                        CDebug.Write(sMsg);
                    }

                    byte[] byBufferTemp = System.Text.Encoding.ASCII.GetBytes(sRequest);
                    byte[] byBuffer = new byte[5];
                    byBuffer[0] = 0x00;
                    byBuffer[1] = 0x00;
                    byBuffer[2] = 0x00;
                    byBuffer[3] = (byte)(byBufferTemp.Length / 256);
                    byBuffer[4] = (byte)(byBufferTemp.Length % 256);
                    m_pNetworkStream.Write(byBuffer, 0, byBuffer.Length);
                    m_pNetworkStream.Write(byBufferTemp, 0, byBufferTemp.Length);

                    // The stopwatch restarts only after a successful send; a failed send closes
                    // the stream and ends the run.
                    pStopWatch.Reset();
                    pStopWatch.Start();
                }
                catch (Exception ex)
                {
                    try
                    {
                        m_pNetworkStream.Close();
                    }
                    catch (System.Exception) { }
                    m_pNetworkStream = null;
                    
                    EftEventArgs pArgsReceive = new EftEventArgs();
                    pArgsReceive.m_pResponse.m_iType = m_iType;
                    pArgsReceive.m_pResponse.m_sMessage = "Napaka pri pošiljanju zahtevka servis terminala. [" + ex.Message + "]";
                    pArgsReceive.m_pResponse.m_iStatus = EftStatus.Error;

                    sMsg = "CEft: Error sending query-status to terminal service. [" + ex.Message + "]";
                    CDebug.Debug(sMsg);
                    if (m_bLog)
                    {
                        CDebug.Write(sMsg);
                    }

                    raise_Response(this, pArgsReceive);
                    goto exit;
                }
            }
            // Each pass sleeps 1 ms regardless of whether data arrived.
            iSleepTime = 1;
            System.Threading.Thread.Sleep(iSleepTime);
        }

        // Non-empty receipts are joined with a blank line between them: "A" and "B" give
        // "A\r\n\r\nB". With no receipts the result stays null.
        string sReceiptExt = null;
        for (int i = 0; i < pReceipts.Count; i++)
        {
            if (!(sReceiptExt == null) &&
                !sReceiptExt.Equals(""))
            {
                sReceiptExt += "\r\n\r\n";
            }
            sReceiptExt += pReceipts[i];
        }
        // The result object may already carry authorization data from transaction-auth; the
        // receipt, type and status are added to it here.
        pArgs.m_pResponse.m_sReceipt = sReceiptExt;
        pArgs.m_pResponse.m_iType = m_iType;
        // Status Successful is set only here on the network path.
        pArgs.m_pResponse.m_iStatus = EftStatus.Successful;

        sMsg = null;
        // The message and log text follow the requested type. A type other than these four leaves
        // sMsg null and the message unset.
        if (m_iTransactionType == EftTransactionType.Sale)
        {
            pArgs.m_pResponse.m_sMessage = "Plačilo uspešno.";
            sMsg = "CEft: Successful payment.";
        }
        else if (m_iTransactionType == EftTransactionType.Refund ||
                m_iTransactionType == EftTransactionType.Void)
        {
            pArgs.m_pResponse.m_sMessage = "Stornacija uspešna.";
            sMsg = "CEft: Successful void.";
        }
        else if (m_iTransactionType == EftTransactionType.Balance)
        {
            pArgs.m_pResponse.m_sMessage = "Promet terminala uspešno pridobljen.";
            sMsg = "CEft: Balance received successfuly.";
        }
        // Logs whatever the branch above chose, which may be null.
        CDebug.Debug(sMsg);
        if (m_bLog)
        {
            CDebug.Write(sMsg);
        }

        // Raised once per successful run, after the loop ended on transaction-end or
        // balance-response.
        raise_Response(this, pArgs);

    exit:;

        //NO RUN
        m_bRun = false;

        //DEBUG
        sMsg = "CEft: Closing thread.";
        CDebug.Debug(sMsg);
        if (m_bLog)
        {
            CDebug.Write(sMsg);
        }
    }

    //Class_Close
    protected virtual void Dispose(bool bDisposing)
    {
        // Disposal with bDisposing true runs Class_Terminate, whose body is empty; neither the
        // serial port nor the network stream is touched here.
        if (bDisposing)
        {
            this.Class_Terminate();
        }
    }

    public void Dispose()
    {
        // Calls Dispose(true) and then GC.SuppressFinalize, which follows the standard disposable
        // pattern.
        this.Dispose(true);
        System.GC.SuppressFinalize(this);
    }
}
