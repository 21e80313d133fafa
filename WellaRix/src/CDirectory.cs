/*
 * Wraps System.IO.Directory calls so they run both on Windows and under Mono, as chosen by
 * CSystem.Target. ReplaceSlashes rewrites a path for the target platform and strips trailing
 * separators. Exists, CreateDirectory, GetDirectories and both Delete overloads send their path
 * through it; both GetFiles overloads and Move pass paths as given. Every call holds one static
 * mutex, so these operations never overlap within the process, and the mutex is released both on
 * return and before rethrowing.
 */
using System;
using System.IO;
using System.Threading;

class CDirectory
{
    /// <summary>
    /// Unnamed, so only this process sees it. A Mutex belongs to the thread that waited on it, so
    /// each method releases it on that same thread, in both the normal and the catch path.
    /// </summary>
    private static Mutex m_pMutex = new Mutex();

    /// <summary>
    /// Replaces slashes ('/') with windows backslashes ('\')
    /// </summary>
    public static string ReplaceSlashes(string sDirectory, bool bRemoveEndingSlash)
    {
        if(sDirectory == null) return null;

        bool bNetworkDrive;
        string sDirectoryPrevious;

        bNetworkDrive = false;
        // A leading pair of backslashes marks a UNC path. The collapsing below would shrink it to
        // one backslash, so the flag is kept and one backslash is added back at the end.
        if (sDirectory.StartsWith(@"\\"))
        {
            bNetworkDrive = true;
        }
        
        switch (CSystem.Target)
        {
            case CSystem.OS.Mono:
            {
                sDirectory = sDirectory.Replace(@"//", @"/");
                break;
            }

            default:
            {
                sDirectory = sDirectory.Replace(@"/", @"\");

                sDirectoryPrevious = sDirectory;

                // Replace works on pairs that do not overlap, so a run of three backslashes only
                // shrinks to two. Repeating until nothing changes brings any run down to one, e.g.
                // "C:\a\\\b" becomes "C:\a\\b" and then "C:\a\b".
                while (true)
                {
                    // Replace occurances of double backslashes
                    sDirectory = sDirectory.Replace(@"\\", @"\");

                    if(sDirectory == sDirectoryPrevious) break;

                    sDirectoryPrevious = sDirectory;
                }

                break;
            }
        }

        // The length test keeps a drive root such as "C:\" (three characters) whole, while longer
        // paths lose every trailing backslash, e.g. "D:\data\" becomes "D:\data". Only backslashes
        // are stripped, so under Mono a trailing '/' stays.
        if (bRemoveEndingSlash && sDirectory.Length > 3)
        {
            while(sDirectory.EndsWith(@"\"))
            {
                sDirectory = sDirectory.Remove(sDirectory.Length - 1, 1);
            }
        }

        // Example on Windows: "\\server//share/" turns into "\server\share\" after collapsing,
        // "\server\share" after trimming, and "\\server\share" here.
        if(bNetworkDrive)
        {
            sDirectory = sDirectory.Insert(0, @"\");
        }

        return sDirectory;
    }

    public static bool Exists(string sDirectory)
    {
        // Waits with no timeout, so a call blocks while another thread is inside any method of
        // this class.
        m_pMutex.WaitOne();

        try
        {
            bool bExists = Directory.Exists(
                ReplaceSlashes(sDirectory, true));

            m_pMutex.ReleaseMutex();

            return bExists;
        }
        catch(Exception pException)
        {
            m_pMutex.ReleaseMutex();
            throw pException;
        }
    }

    public static DirectoryInfo CreateDirectory(string sDirectory)
    {
        m_pMutex.WaitOne();

        try
        {
            DirectoryInfo D = Directory.CreateDirectory(
                ReplaceSlashes(sDirectory, true));

            m_pMutex.ReleaseMutex();

            return D;
        }
        catch(Exception pException)
        {
            m_pMutex.ReleaseMutex();
            throw pException;
        }
    }

    public static string[] GetDirectories(string sDirectory)
    {
        m_pMutex.WaitOne();

        try
        {
            string[] sDirectories = Directory.GetDirectories(
                ReplaceSlashes(sDirectory, true));

            m_pMutex.ReleaseMutex();

            return sDirectories;
        }
        catch(Exception pException)
        {
            m_pMutex.ReleaseMutex();
            throw pException;
        }
    }
    
    public static string[] GetFiles(string sDirectory, string sSearchPattern)
    {
        m_pMutex.WaitOne();

        try
        {
            // The path and pattern reach Directory.GetFiles exactly as given, without going
            // through ReplaceSlashes.
            string[] sFiles = Directory.GetFiles(sDirectory, sSearchPattern);

            m_pMutex.ReleaseMutex();

            return sFiles;
        }
        catch(Exception pException)
        {
            m_pMutex.ReleaseMutex();
            throw pException;
        }
    }

    public static string[] GetFiles(string sDirectory)
    {
        m_pMutex.WaitOne();

        try
        {
            string[] sFiles = Directory.GetFiles(sDirectory);

            m_pMutex.ReleaseMutex();

            return sFiles;
        }
        catch(Exception pException)
        {
            m_pMutex.ReleaseMutex();
            throw pException;
        }
    }

    public static void Delete(string sDirectory, bool bRecursive)
    {
        m_pMutex.WaitOne();

        try
        {
            // With bRecursive false, Directory.Delete fails on a directory that is not empty; that
            // exception is rethrown after the mutex is released.
            Directory.Delete(
                ReplaceSlashes(sDirectory, true),
                bRecursive);

            m_pMutex.ReleaseMutex();
        }
        catch(Exception pException)
        {
            m_pMutex.ReleaseMutex();
            throw pException;
        }
    }

    public static void Delete(string sDirectory)
    {
        m_pMutex.WaitOne();

        try
        {
            Directory.Delete(
                ReplaceSlashes(sDirectory, true));

            m_pMutex.ReleaseMutex();
        }
        catch(Exception pException)
        {
            m_pMutex.ReleaseMutex();
            throw pException;
        }
    }

    public static void Move(string sSource, string sDestination)
    {
        m_pMutex.WaitOne();

        try
        {
            // Both paths are passed on without going through ReplaceSlashes.
            Directory.Move(sSource, sDestination);

            m_pMutex.ReleaseMutex();
        }
        catch(Exception pException)
        {
            m_pMutex.ReleaseMutex();
            throw pException;
        }
    }
}
