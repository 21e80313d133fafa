using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Object helpers. GuidFromString gives a string its fixed GUID: the MD5 hash of its UTF-8 bytes
/// read as a GUID, so the same string always gives the same GUID ("PageControllingTrack_REFRESH"
/// is the key of the refresh button text on every run and every workstation).
/// </summary>
internal class CObject
{
	public static string GuidFromString(string sValue)
	{
		try
		{
			using (MD5 pHash = MD5.Create())
			{
				return new Guid(pHash.ComputeHash(Encoding.UTF8.GetBytes(sValue ?? ""))).ToString("D").ToUpperInvariant();
			}
		}
		catch (Exception e)
		{
			string sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}

		return null;
	}
}
