/*
 * Runs TSDisplay.exe under mono and checks its exit code and output. The display test links two
 * pseudo terminals with socat, lets the program write to one end and reads the other; commands
 * reach the program as a file dropped beside it. The other tests give it incomplete or wrong
 * arguments and expect exit code 1 with a message, one of them from the copy in the client's build
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class TSDisplayTests
{
    static string Bin { get { return AppDomain.CurrentDomain.BaseDirectory; } }

    static string Root
    {
        get
        {
            string sDir = Bin;
            while (!File.Exists(Path.Combine(sDir, "WellaRix.sln")))
                sDir = Path.GetDirectoryName(sDir.TrimEnd('/'));
            return sDir;
        }
    }

    static Process Start(string sFile, string sArguments, bool bPreload = false)
    {
        ProcessStartInfo pInfo = new ProcessStartInfo(sFile, sArguments);
        pInfo.UseShellExecute = false;
        pInfo.RedirectStandardOutput = true;
        if (bPreload)
            pInfo.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Root, "stubs/serial/libioctlpty.so");
        return Process.Start(pInfo);
    }

    static int Run(string sArguments, out string sOutput, string sFolder = null)
    {
        Process pProcess = Start("mono", Path.Combine(sFolder ?? Bin, "TSDisplay.exe") + " " + sArguments);
        // Output is read to its end before WaitForExit, so a full pipe cannot leave the program
        // blocked while the test waits for it.
        sOutput = pProcess.StandardOutput.ReadToEnd();
        pProcess.WaitForExit();
        return pProcess.ExitCode;
    }

    static void Send(params byte[] aContent)
    {
        string sTemp = Path.Combine(Bin, "TSDisplay.send.tmp");
        // Written under a temporary name and then moved, so TSDisplay.send appears with all its
        // bytes at once; the loop then waits up to 500 × 10 ms for the program to take the file
        // away.
        File.WriteAllBytes(sTemp, aContent);
        File.Move(sTemp, Path.Combine(Bin, "TSDisplay.send"));
        for (int i = 0; i < 500 && File.Exists(Path.Combine(Bin, "TSDisplay.send")); i++)
            Thread.Sleep(10);
    }

    [Fact]
    public void PartnerDisplayShowsEachItemAndStops()
    {
        string sDir = Path.Combine(Path.GetTempPath(), "tsd" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(sDir);
        string sA = Path.Combine(sDir, "A"), sB = Path.Combine(sDir, "B");
        Process pSocat = Start("socat", "pty,raw,echo=0,link=" + sA + " pty,raw,echo=0,link=" + sB);
        Process pDisplay = null;
        try
        {
            // socat makes the two links only after it starts, so the test waits up to 200 × 10 ms
            // for both.
            for (int i = 0; i < 200 && !(File.Exists(sA) && File.Exists(sB)); i++)
                Thread.Sleep(10);
            using (FileStream pDevice = new FileStream(sB, FileMode.Open, FileAccess.Read))
            {
                pDisplay = Start("mono", Path.Combine(Bin, "TSDisplay.exe") + " --portname=" + sA + " --type=PartnerCD7220", true);
                // A leading 0 carries text to show; the two items come back to back as the 9 bytes
                // ApplePear.
                Send(0, (byte)'A', (byte)'p', (byte)'p', (byte)'l', (byte)'e');
                Send(0, (byte)'P', (byte)'e', (byte)'a', (byte)'r');
                byte[] aBuffer = new byte[9];
                int iRead = 0;
                while (iRead < aBuffer.Length)
                {
                    // A read may return fewer bytes than asked, so the loop collects until all 9
                    // are in, each read bounded to 10 seconds.
                    System.Threading.Tasks.Task<int> pRead = pDevice.ReadAsync(aBuffer, iRead, aBuffer.Length - iRead);
                    Assert.True(pRead.Wait(10000));
                    iRead += pRead.Result;
                }
                Assert.Equal("ApplePear", System.Text.Encoding.ASCII.GetString(aBuffer));

                // A single 1 makes the program exit with 0 after taking the command file.
                Send(1);
                Assert.True(pDisplay.WaitForExit(10000));
                Assert.Equal(0, pDisplay.ExitCode);
                Assert.False(File.Exists(Path.Combine(Bin, "TSDisplay.send")));
            }
        }
        finally
        {
            if (pDisplay != null && !pDisplay.HasExited)
                pDisplay.Kill();
            pSocat.Kill();
            Directory.Delete(sDir, true);
        }
    }

    [Theory]
    [InlineData("--type=PartnerCD7220")]
    [InlineData("--portname=/dev/null")]
    [InlineData("--portname=USB --type=PosiflexPD")]
    public void MissingArgumentsPrintUsage(string sArguments)
    {
        string sOutput;
        Assert.Equal(1, Run(sArguments, out sOutput));
        Assert.StartsWith("Usage: display.exe", sOutput);
    }

    // The build puts TSDisplay.exe beside WellaRix.exe, where CDisplay starts it for a USB display.
    [Fact]
    public void BuildPutsTSDisplayBesideWellaRix()
    {
        string sOutput;
        // Bin's parent folder is named after the build configuration, e.g. tests/bin/Debug/net48
        // gives Debug, so WellaRix/bin/Debug/net48 is used.
        Assert.Equal(1, Run("--type=PartnerCD7220", out sOutput, Path.Combine(Root, "WellaRix/bin", Path.GetFileName(Path.GetDirectoryName(Bin.TrimEnd('/'))), "net48")));
        Assert.StartsWith("Usage: display.exe", sOutput);
    }

    [Fact]
    public void UnknownTypeFails()
    {
        string sOutput;
        // The type is matched with case, so the lower-case name is unknown.
        Assert.Equal(1, Run("--portname=/dev/null --type=partnercd7220", out sOutput));
        Assert.Contains("Unknown display type.", sOutput);
    }

    [Fact]
    public void PosiflexWithoutItsDriverLibraryFails()
    {
        string sOutput;
        Assert.Equal(1, Run("--portname=USB --type=PosiflexPD --driver=usbpd.dll", out sOutput));
        Assert.Contains("CDisplay::Initialize", sOutput);
    }
}
