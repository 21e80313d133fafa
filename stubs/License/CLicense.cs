// Stand-in for the licence library (class CLicense) that WellaRix.exe was linked against. That
// library is not in the tree. This stand-in has only the members CManager and CWndLicense call,
// and it always refuses: Load fails and sets LastError, there is no licence title, no packets or
// modules, no demo, and saving licence credentials fails. It holds no key and checks nothing, so
// nothing can pass it.
using System;
using System.Collections.Generic;
using System.ComponentModel;

internal static class CLicense
{
	public class LicenseEventArgs : EventArgs
	{
		public string Username;
		public string Password;
		public string License;
		public string Checksum;
	}

	public class AuthEventArgs : EventArgs
	{
		public bool CreateUser;
		public string Title;
		public bool Handled;
	}

	public class CModule
	{
		public string Module;
		public string Key;
		public string Description;
		public string Caption;
		public string CustomData;
		public DateTime RealValidTo;
		public bool RealRegistered;
		public bool Request;
		public CModule ParentModule;
		public bool DemoAvailable;
		public bool IsDemo;
		public int DemoDaysToExpire;
	}

	public delegate void LicenseEventHandler(object pSender, LicenseEventArgs pEventArgs);
	public delegate void AuthEventHandler(object pSender, AuthEventArgs pEventArgs);

	/// <summary>
	/// Asked for the stored licence credentials (CManager.OnLoadLicense).
	/// </summary>
	public static event LicenseEventHandler LoadLicense;
	/// <summary>
	/// Asked to store licence credentials. The stand-in never raises it: saving always fails.
	/// </summary>
	public static event LicenseEventHandler SaveLicense;
	public static event EventHandler LicenseError;
	public static event EventHandler LicenseLoaded;
	public static event CancelEventHandler BeforeAutoUpdateLicense;
	public static event AuthEventHandler AuthMissing;
	public static event EventHandler FillRequests;

	private const string NOT_AVAILABLE = "Licenčna knjižnica ni na voljo; licence ni mogoče naložiti.";

	/// <summary>
	/// Always null: no licence is loaded.
	/// </summary>
	public static string Title = null;
	public static string LastError = null;
	public static List<string> DisplaySequence = new List<string>();
	public static List<CModule> Requests = new List<CModule>();

	/// <summary>
	/// Fails: there is no licence library to verify a licence with. LicenseLoaded is never raised.
	/// </summary>
	public static void Load()
	{
		Title = null;
		LastError = NOT_AVAILABLE;
	}

	/// <summary>
	/// No packets.
	/// </summary>
	public static string[] Modules()
	{
		return new string[0];
	}

	/// <summary>
	/// No modules in any packet.
	/// </summary>
	public static List<CModule> Modules(string sPacket)
	{
		return new List<CModule>();
	}

	/// <summary>
	/// An unregistered module with no demo.
	/// </summary>
	public static CModule Modules(string sPacket, string sModule)
	{
		CModule pModule = new CModule();
		pModule.Module = sPacket;
		pModule.Key = sModule;
		pModule.RealRegistered = false;
		pModule.DemoAvailable = false;
		pModule.IsDemo = false;
		pModule.DemoDaysToExpire = 0;
		return pModule;
	}

	/// <summary>
	/// Returns the stored credentials as the LoadLicense handlers fill them (they are only read,
	/// never verified).
	/// </summary>
	public static LicenseEventArgs RaiseLoadLicense()
	{
		LicenseEventArgs pEventArgs = new LicenseEventArgs();
		LicenseEventHandler pHandler = LoadLicense;
		if (pHandler != null)
			pHandler(null, pEventArgs);
		return pEventArgs;
	}

	/// <summary>
	/// Always fails.
	/// </summary>
	public static bool RaiseSaveLicense(LicenseEventArgs pEventArgs)
	{
		LastError = NOT_AVAILABLE;
		return false;
	}

	/// <summary>
	/// Fails: there is no library to write licence requests (CWndLicense "Izvoz zahtevkov").
	/// </summary>
	public static bool ExportRequests(List<CModule> aRequests, string sFile)
	{
		LastError = NOT_AVAILABLE;
		return false;
	}

	/// <summary>
	/// Fails: there is no licence server to send requests to (CWndLicense "Pošlji zahtevke").
	/// </summary>
	public static bool SendRequests(List<CModule> aRequests)
	{
		LastError = NOT_AVAILABLE;
		return false;
	}

	/// <summary>
	/// Fails: no module has a demo (CWndLicense "Vklopi").
	/// </summary>
	public static bool ActivateDemo(string sModule, string sKey)
	{
		LastError = NOT_AVAILABLE;
		return false;
	}

	/// <summary>
	/// Nothing to request: Requests stays empty.
	/// </summary>
	public static void RaiseFillRequests()
	{
		Requests.Clear();
	}
}
