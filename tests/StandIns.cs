// Helpers for the tests: the service stand-in (stubs/Service) on a free loopback port and copies of
// the client's output folder (WellaRix.exe) run as a process under mono.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Shared static state lives here: the set of handed-out ports and the list of started service
/// processes.
/// </summary>
internal static class StandIns
{
    public static string Bin { get { return AppDomain.CurrentDomain.BaseDirectory; } }

    public static string Root
    {
        get
        {
            string sDir = Path.GetFullPath(Bin);
            // Walks up from Bin one folder at a time until a folder holds WellaRix.sln; the
            // trailing separator is trimmed so GetDirectoryName moves to the parent instead of
            // returning the same folder.
            while (!File.Exists(Path.Combine(sDir, "WellaRix.sln")))
                sDir = Path.GetDirectoryName(sDir.TrimEnd('/', '\\'));
            return sDir;
        }
    }

    // tests/bin/<Configuration>/net48/ -> <Configuration>
    static string Configuration
    {
        // Example: Bin "/r/tests/bin/Debug/net48/" is trimmed to "/r/tests/bin/Debug/net48", its
        // directory is "/r/tests/bin/Debug", and its file name gives "Debug".
        get { return Path.GetFileName(Path.GetDirectoryName(Path.GetFullPath(Bin).TrimEnd('/', '\\'))); }
    }

    // A port is handed out once a run: the system may give a just-released port again (a test's
    // second stand-in would then find its port taken by the first).
    static readonly System.Collections.Generic.HashSet<int> m_aPorts = new System.Collections.Generic.HashSet<int>();

    public static int FreePort()
    {
        while (true)
        {
            TcpListener pListener = new TcpListener(IPAddress.Loopback, 0);
            pListener.Start();
            int iPort = ((IPEndPoint)pListener.LocalEndpoint).Port;
            pListener.Stop();
            lock (m_aPorts)
                if (m_aPorts.Add(iPort))
                    return iPort;
        }
    }

    // Stand-ins still running when the test process ends (a test that crashed it) are stopped then.
    static readonly System.Collections.Generic.List<Process> m_aStarted = new System.Collections.Generic.List<Process>();

    static StandIns()
    {
        AppDomain.CurrentDomain.ProcessExit += delegate
        {
            lock (m_aStarted)
                foreach (Process pProcess in m_aStarted.ToArray())
                    Stop(pProcess);
        };
    }

    public static Process StartService(string sDataFolder, int iPort)
    {
        // The service build is found under the same configuration name as the tests' own build.
        string sExe = Path.Combine(Root, "stubs/Service/bin", Configuration, "net48/Service.exe");
        ProcessStartInfo pInfo = new ProcessStartInfo("mono", "\"" + sExe + "\" --port=" + iPort + " --data=\"" + sDataFolder + "\"");
        pInfo.UseShellExecute = false;
        pInfo.RedirectStandardOutput = true;
        pInfo.RedirectStandardError = true;
        Process pProcess = Process.Start(pInfo);
        StringBuilder pError = new StringBuilder();
        // Standard error is collected only to go into the exception message if start-up fails.
        pProcess.ErrorDataReceived += delegate (object pSender, DataReceivedEventArgs pArguments) { lock (pError) pError.AppendLine(pArguments.Data); };
        pProcess.BeginErrorReadLine();
        ManualResetEvent pListening = new ManualResetEvent(false);
        bool bListening = false;
        pProcess.OutputDataReceived += delegate (object pSender, DataReceivedEventArgs pArguments)
        {
            // null: its output ended, i.e. it stopped
            if (pArguments.Data != null && pArguments.Data.Contains("listening on"))
                bListening = true;
            // The event is set on the "listening on" line or when output ends; bListening tells
            // which of the two woke the waiting thread.
            if (bListening || pArguments.Data == null)
                pListening.Set();
        };
        pProcess.BeginOutputReadLine();
        // The process is listed before waiting, so the exit handler also stops it if the wait or
        // the throw never completes.
        lock (m_aStarted)
            m_aStarted.Add(pProcess);
        // Start-up fails after 30 seconds, or at once if output ended without the listening line;
        // the process is then stopped and its error text reported.
        if (!pListening.WaitOne(30000) || !bListening)
        {
            Stop(pProcess);
            lock (pError)
                throw new Exception("service stand-in did not start: " + pError);
        }
        return pProcess;
    }

    public static void Stop(Process pProcess)
    {
        // A null process is ignored; for any other, the process is dropped from tracking, killed
        // unless already exited, given up to 10 seconds to exit, and disposed, with failures while
        // checking, killing or waiting ignored.
        if (pProcess == null)
            return;
        lock (m_aStarted)
            m_aStarted.Remove(pProcess);
        try
        {
            if (!pProcess.HasExited)
                pProcess.Kill();
            pProcess.WaitForExit(10000);
        }
        catch (Exception) { }
        pProcess.Dispose();
    }

    public static string TempFolder(string sPrefix)
    {
        // The GUID in "N" form adds 32 hex digits after the prefix, so each call gets its own
        // folder.
        string sDir = Path.Combine(Path.GetTempPath(), sPrefix + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(sDir);
        return sDir;
    }

    public static void Delete(string sFolder)
    {
        try
        {
            // Recursive delete; a null or absent folder and any failure are ignored.
            if (sFolder != null && Directory.Exists(sFolder))
                Directory.Delete(sFolder, true);
        }
        catch (Exception) { }
    }

    public static string ClientCopy(string sOptionsXml)
    {
        string sDir = TempFolder("wrx");
        // Only files present in Bin are copied; the packets folder's top-level files are copied
        // but not its subfolders.
        foreach (string sName in new[] { "WellaRix.exe", "WellaRix.exe.config", "WellaRix.pdb" })
            if (File.Exists(Path.Combine(Bin, sName)))
                File.Copy(Path.Combine(Bin, sName), Path.Combine(sDir, sName));
        string sPackets = Path.Combine(Bin, "packets");
        if (Directory.Exists(sPackets))
        {
            Directory.CreateDirectory(Path.Combine(sDir, "packets"));
            foreach (string sFile in Directory.GetFiles(sPackets))
                File.Copy(sFile, Path.Combine(sDir, "packets", Path.GetFileName(sFile)));
        }
        // The options are written as UTF-8 without a byte order mark.
        File.WriteAllText(Path.Combine(sDir, "WellaRix.xml"), sOptionsXml, new UTF8Encoding(false));
        return sDir;
    }

    /// <summary>
    /// Runs the copied client under mono in its folder, merging standard output and error into
    /// sOutput; returns the exit code, or -1 after killing a run that exceeded the timeout.
    /// </summary>
    public static int RunClient(string sFolder, string sArguments, int iTimeoutMs, out string sOutput)
    {
        ProcessStartInfo pInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(sFolder, "WellaRix.exe") + "\" " + sArguments);
        pInfo.UseShellExecute = false;
        pInfo.WorkingDirectory = sFolder;
        pInfo.RedirectStandardOutput = true;
        pInfo.RedirectStandardError = true;
        StringBuilder pOutput = new StringBuilder();
        using (Process pProcess = Process.Start(pInfo))
        {
            DataReceivedEventHandler pRead = delegate (object pSender, DataReceivedEventArgs pArguments)
            {
                if (pArguments.Data != null)
                    lock (pOutput) pOutput.AppendLine(pArguments.Data);
            };
            pProcess.OutputDataReceived += pRead;
            pProcess.ErrorDataReceived += pRead;
            pProcess.BeginOutputReadLine();
            pProcess.BeginErrorReadLine();
            int iExitCode;
            if (pProcess.WaitForExit(iTimeoutMs))
            {
                // After the timed wait succeeds, the parameterless wait also lets the asynchronous
                // output readers finish, so sOutput holds every line.
                pProcess.WaitForExit();
                iExitCode = pProcess.ExitCode;
            }
            else
            {
                try { pProcess.Kill(); } catch (Exception) { }
                pProcess.WaitForExit(10000);
                iExitCode = -1;
            }
            // Locked because the read handlers run on other threads.
            lock (pOutput) sOutput = pOutput.ToString();
            return iExitCode;
        }
    }
}
