/*
 * Formats a version as major.minor.build, taken either from the assembly holding this code or from
 * a file's product version; it returns null when the file is absent or reading fails.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;

class CVersion
{
  public static string GetProductVersion(string sFile)
  {
    try
    {
      int iMjr, iMnr, iRev;
      iMjr = iMnr = iRev = 0;

      if (sFile == null || sFile.Equals(""))
      {
        Version pVersion = Assembly.GetExecutingAssembly().GetName().Version;

        iMjr = pVersion.Major;
        iMnr = pVersion.Minor;
        iRev = pVersion.Build;
      }
      else if (File.Exists(sFile))
      {
        // Reads the product version fields, which can differ from the file version.
        FileVersionInfo pInfo = FileVersionInfo.GetVersionInfo(sFile);

        iMjr = pInfo.ProductMajorPart;
        iMnr = pInfo.ProductMinorPart;
        iRev = pInfo.ProductBuildPart;
      }
      else
      {
        return null;
      }

      return string.Format("{0}.{1}.{2}", iMjr, iMnr, iRev);
    }
    catch (Exception)
    {
    }

    return null;
  }

  public static string GetProductVersion()
  {
    return GetProductVersion(null);
  }
}
