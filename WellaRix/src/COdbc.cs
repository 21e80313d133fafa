/*
 * Lists the ODBC drivers registered on the machine by reading the value names under
 * HKEY_LOCAL_MACHINE\Software\ODBC\ODBCINST.INI\ODBC Drivers. Each key is opened in turn, and a
 * missing one ends the walk, so the caller gets an empty array rather than null. Errors are logged
 * through CDebug.Debug, and whatever names were collected are still returned.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

/// <summary>
/// Odbc helper class
/// </summary>
class COdbc
{
    /// <summary>
    /// Return set of odbc drivers installed
    /// </summary>
    /// <returns>array of names of odbc drivers installed</returns>
    public static string[] GetSystemOdbcDrivers()
    {
        List<string> l = new List<string>();

        try
        {
            RegistryKey pKey;

            // get odbc drivers installed
            pKey = Registry.LocalMachine.OpenSubKey("Software");
            if (pKey != null)
            {
                pKey = pKey.OpenSubKey("ODBC");
                if (pKey != null)
                {
                    pKey = pKey.OpenSubKey("ODBCINST.INI");
                    if (pKey != null)
                    {
                        pKey = pKey.OpenSubKey("ODBC Drivers");
                        if (pKey != null)
                        {
                            // Each value name under this key is one driver name; the values
                            // themselves are not read.
                            string[] p = pKey.GetValueNames();
                            for (int i = 0; i < p.Length; i++)
                            {
                                string s = p[i];
                                l.Add(s);
                            }
                        }
                        // clean up
                        try
                        {
                            // A failure while closing is only logged, so the names already
                            // gathered still reach the caller.
                            pKey.Close();
                        }
                        catch (Exception e)
                        {
                            CDebug.Debug(e.Message);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            CDebug.Debug(e.Message);
        }
        string[] ret = l.ToArray();
        return ret;
    }
}
