/*
 * Wraps a System.Diagnostics.Stopwatch so that callers can start, stop, reset, restart and read
 * the elapsed milliseconds. Each member catches exceptions from the wrapped stopwatch instead of
 * throwing them. It builds a report and hands it to CDebug's Debug, Write, SendMail and Show.
 * After such a failure the elapsed-time getter returns 0. Restart goes through the class's own
 * Stop, Reset and Start, in that order.
 */
using System;
using System.Diagnostics;

internal class CStopwatch
{
    //==================================================================================================
    //=== Attributes ===================================================================================
    //==================================================================================================
    private readonly Stopwatch m_pStopwatch = new Stopwatch();
    //======================================
    public CStopwatch()
    {
        string sReport;
        try
        {
        }
        catch (Exception theException)
        {
            sReport = theException.Message + "(" + theException.StackTrace + ")\n\n" + "STACK TRACE: \n" +
                      Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }
    //==================================================================================================
    //=== Properties ===================================================================================
    //==================================================================================================
    public long ElapsedMilliseconds
    {
        get
        {
            string sReport;
            try
            {
                // Counts only the time between Start and Stop calls since the last Reset.
                return m_pStopwatch.ElapsedMilliseconds;
            }
            catch (Exception theException)
            {
                // The report joins the exception message, the stack where it was thrown and
                // Environment.StackTrace, so it shows both where the failure started and where it
                // was caught.
                sReport = theException.Message + "(" + theException.StackTrace + ")\n\n" + "STACK TRACE: \n" +
                          Environment.StackTrace;
                CDebug.Debug(sReport);
                CDebug.Write(sReport);
                CDebug.SendMail("Debug report", sReport);
                CDebug.Show(sReport, CDebug.Error);
            }
            // Reached only after the read threw, so the caller gets 0 instead of an exception; an
            // unstarted stopwatch also reads 0, so the two cannot be told apart.
            return 0;
        }
    }
    //==================================================================================================
    //=== Methods ======================================================================================
    //==================================================================================================
    public void Start()
    {
        string sReport;
        try
        {
            // Calling Start on a stopwatch that is already running has no effect, and time keeps
            // adding to any earlier total.
            m_pStopwatch.Start();
        }
        catch (Exception theException)
        {
            sReport = theException.Message + "(" + theException.StackTrace + ")\n\n" + "STACK TRACE: \n" +
                      Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    //===============
    public void Stop()
    {
        string sReport;
        try
        {
            // Stop pauses the stopwatch but keeps the time gathered so far, so a later Start goes
            // on from that total.
            m_pStopwatch.Stop();
        }
        catch (Exception theException)
        {
            sReport = theException.Message + "(" + theException.StackTrace + ")\n\n" + "STACK TRACE: \n" +
                      Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    //===============
    public void Restart()
    {
        string sReport;
        try
        {
            // Together these leave the stopwatch running from zero. Each of the three catches its
            // own exceptions, so if one fails the next still runs, and this outer handler sees
            // only exceptions that escape from the reporting.
            Stop();
            Reset();
            Start();
        }
        catch (Exception theException)
        {
            sReport = theException.Message + "(" + theException.StackTrace + ")\n\n" + "STACK TRACE: \n" +
                      Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    //===============
    public void Reset()
    {
        string sReport;
        try
        {
            // Sets the elapsed time back to zero and stops the stopwatch.
            m_pStopwatch.Reset();
        }
        catch (Exception theException)
        {
            sReport = theException.Message + "(" + theException.StackTrace + ")\n\n" + "STACK TRACE: \n" +
                      Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }
}
