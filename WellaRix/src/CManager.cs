/*
 * Runs the point-of-sale client's start-up and holds its shared client state. Main parses the
 * command line and points CResources at the executable. It then runs one batch task (GIS document
 * import or exchange-rate refresh) and exits, or it initializes the CManager singleton, logs in
 * and runs the WinForms message loop. The static helpers follow one pattern: they build a
 * CCommunicationDocument packet, send it with the shared m_pSession and default timeouts, and read
 * elements from the reply. Countries, languages, BIC codes and post numbers are loaded once from
 * XML files under packets/ into static caches, and server data blobs and images are cached as
 * files in data/temp. Most members catch every exception, send a report through CDebug and return
 * a default, so failures usually show up as null or false rather than as thrown exceptions.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Xml;

using System.Diagnostics;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;
using System.Management;
using System.Windows;
using System.Windows.Forms;
using System.ComponentModel;


internal partial class CManager : IDisposable
{
  /// <summary>
  /// Registers the object as the singleton only when none exists yet; a second instance returns at
  /// once and keeps null sound players, so other code reaches the manager through Instance. Main
  /// sets CResources.m_sResourcesFile before it first touches Instance, and that must happen before
  /// this constructor runs because the sound players below are read from resources.
  /// </summary>
  public CManager()
  {
    string sMessage = null;
    try
    {
      if (m_pInstance != null)
        return;

      m_pInstance = this;

      // Each SoundPlayer is built from a base64 resource that CResources returns, and the same
      // player is reused for every PlayBeep or PlayError call.
      m_pBeepPlayer = new System.Media.SoundPlayer(CResources.GetBase64Resource("beep.wav.b64", "RCDATA"));
      m_pErrorPlayer = new System.Media.SoundPlayer(CResources.GetBase64Resource("error.wav.b64", "RCDATA"));
      
    }
    catch(Exception pException)
    {
      // The report joins the exception message, the exception's stack trace in parentheses and the
      // current Environment stack trace. It then goes to four CDebug sinks: debug output, Write, a
      // mailed "Debug report" and an error dialog. The same block repeats in most members of the
      // class.
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Creates the singleton on first access. The constructor itself stores the object in
  /// m_pInstance, so the assignment here stores the same reference again. If creation fails, the
  /// error is reported and whatever m_pInstance holds, possibly null, is returned.
  /// </summary>
  public static CManager Instance
  {
    get
    {
      string sMessage = null;
      try
      {
        if (m_pInstance == null)
          m_pInstance = new CManager();

      }
      catch (Exception pException)
      {
        sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }
      return m_pInstance;
    }
  }

  /// <summary>
  /// Returns the process exit code: 1 when a batch task, a session creation or an upgrade fails,
  /// and 0 in every other case, including the missing-executable and help paths and any exception
  /// caught at the bottom.
  /// </summary>
  public static int Main(string[] aArgs)
  {
    string sMessage = null;
    try
    {

      // Each argument has its dashes trimmed from both ends, is split at its first '=' only, and
      // has its key lower-cased while the value keeps its case. For example, "--Title=Shop=1"
      // becomes key "title" with value "Shop=1", and "--debug" becomes key "debug" with a null
      // value. Because Trim also strips trailing dashes, "--x=-5-" gives the value "-5". A
      // repeated key keeps the last value.
      Dictionary<string, string> pArguments = new Dictionary<string, string>();

      if (aArgs != null)
      {
        for (int i = 0; i < aArgs.Length; i++)
        {
          string sValue = aArgs[i];
          sValue = sValue.Trim(new char[] { '-' });
          string[] sKeyAndValue = sValue.Split(new char[] { '=' }, 2);
          pArguments[sKeyAndValue[0].ToLower()] = sKeyAndValue.Length == 2 ? sKeyAndValue[1] : null;
        }
      }

      // initialize:

      m_sAppFolder = AppDomain.CurrentDomain.BaseDirectory;
      // MainModule.FileName is the full path of the running process image.
      m_sAppExecutable = Process.GetCurrentProcess().MainModule.FileName;
      // When the process was started under another executable name, fall back to WellaRix.exe in
      // the application folder. An explicit --execfile overrides both.
      if (!m_sAppExecutable.Contains("WellaRix.") && !m_sAppExecutable.Contains("WellaRix-"))
        m_sAppExecutable = m_sAppFolder + "/WellaRix.exe";
      if (pArguments.ContainsKey("execfile"))
        m_sAppExecutable = pArguments["execfile"];
      // This check runs before any other option is looked at, so even --help needs the executable
      // to exist. A missing file ends the process with exit code 0 after the message box.
      if (!File.Exists(m_sAppExecutable))
      {
        MessageBox.Show("Unable to load resources. File " + m_sAppExecutable + " does not exist.", "Error");
        return 0;
      }
      // Resources such as the sound files are read from the resolved executable.
      CResources.m_sResourcesFile = m_sAppExecutable;

      // Installs a CMessageProcessor before showing the usage text, so CDebug.Show goes through it
      // even though the application was never initialized.
      if (pArguments.ContainsKey("help"))
      {
        CDebug.m_pMessageProcessor = new CManager.CMessageProcessor();
        CDebug.Show("Usage: WellaRix.exe\r\n\t[--username=<username>]\r\n\t[--password=<password>]\r\n\t[--debug]\r\n\t[--refreshexchangerates]\r\n\t[--title=<title>]\r\n", CDebug.Error);
        return 0;
      }
      
      // bDebug only decides whether the batch tasks show their result dialogs, and it is passed to
      // CreateSession and CreateServiceSession; "verbose" and "debugtofile" switch on separate
      // debug flags instead.
      bool bDebug = false;
      if (pArguments.ContainsKey("debug"))
        bDebug = true;
      if (pArguments.ContainsKey("verbose"))
        CHttpWebRequest.m_bDebug = true;
      if (pArguments.ContainsKey("debugtofile"))
        CDebug.m_bDebugToFile = true;

      // GetConsoleWindow returns zero when the process has no console. In that case AllocConsole
      // creates one; otherwise the existing window is shown with SW_SHOW. CMessageProcessor.Debug
      // writes to Console, so this gives that output a visible window.
      if (pArguments.ContainsKey("console"))
      {
        // http://support.microsoft.com/kb/556686
        IntPtr pWindow = GetConsoleWindow();
        if (pWindow == IntPtr.Zero)
          AllocConsole();
        else
          ShowWindow(pWindow, SW_SHOW);
      }
      
      // A user session is created only when both username and password are given. Each branch that
      // needs options loads WellaRix.xml and calls AddOptions itself, so a run with both user and
      // service credentials loads the options twice.
      if (pArguments.ContainsKey("username") && pArguments.ContainsKey("password"))
      {
        COptions.m_sOptionsFile = CManager.m_sAppFolder + "/WellaRix.xml";
        COptions.LoadOptions();
        AddOptions();

        // The service address always comes from the options, while the workstation credentials
        // come from --computerusername and --computerpassword when given and from the Manager
        // section of the options otherwise.
        string sAddress = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sServiceAddress")) as string;
        string sUsername = pArguments["username"];
        string sPassword = pArguments["password"];
        string sComputerUsername = null;
        if (pArguments.ContainsKey("computerusername"))
          sComputerUsername = pArguments["computerusername"];
        else
          sComputerUsername = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sUsername")) as string;
        string sComputerPassword = null;
        if (pArguments.ContainsKey("computerpassword"))
          sComputerPassword = pArguments["computerpassword"];
        else
          sComputerPassword = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sPassword")) as string;
        // The session is stored in m_pSession before any GUI exists; the exchange-rate refresh
        // below uses it. If CreateSession returns null, the process ends with 1.
        m_pSession = CreateSession(sAddress, sComputerUsername, sComputerPassword, sUsername, sPassword, bDebug);
        if (m_pSession == null)
          return 1;
      }
      
      // The service session is used only by the GIS import. If --importgisdocuments is given
      // without service credentials, null is passed to ImportDocuments.
      TSession pServiceSession = null;
      if (pArguments.ContainsKey("serviceusername") && pArguments.ContainsKey("servicepassword"))
      {
        COptions.m_sOptionsFile = CManager.m_sAppFolder + "/WellaRix.xml";
        COptions.LoadOptions();
        AddOptions();

        string sServiceUsername = pArguments["serviceusername"];
        string sServicePassword = pArguments["servicepassword"];

        pServiceSession = CreateServiceSession(sServiceUsername, sServicePassword, bDebug);
        if (pServiceSession == null)
          return 1;
      }

      if (pArguments.ContainsKey("importgisdocuments"))
      {

        COptions.m_sOptionsFile = CManager.m_sAppFolder + "/WellaRix.xml";
        COptions.LoadOptions();
        AddOptions();

        // Debug output for the import goes to debug.txt in the application folder, and a message
        // processor is installed so that dialogs can be shown without the main window.
        CDebug.Initialize(CManager.m_sAppFolder + "/debug.txt");
        CDebug.m_pMessageProcessor = new CManager.CMessageProcessor();
        // On failure the last error is always written through CDebug.Write, but it is shown only
        // with --debug; the process then exits with 1. Success exits with 0 and never reaches the
        // GUI start.
        if (!CPageGisPrestige.ImportDocuments(pServiceSession, true, 50, 60000))
        {
          if (bDebug)
            CDebug.Show(CPageGisPrestige.m_sLastError, CDebug.Error);
          CDebug.Write("CPageGisPrestige::ImportDocuments: " + CPageGisPrestige.m_sLastError);
          return 1;
        }
        if (bDebug)
          CDebug.Show(CTranslator.Translate("Manager_53CCF844", "Uvoz je uspešno končan."), CDebug.Notice);
        return 0;
      }

      // Refresh exchange rates.
      if (pArguments.ContainsKey("refreshexchangerates"))
      {
        COptions.m_sOptionsFile = CManager.m_sAppFolder + "/WellaRix.xml";
        COptions.LoadOptions();
        AddOptions();

        // The rate files are staged in the same data/temp folder that the image and data cache
        // uses.
        CExchangeRates.m_sTempFolder = CManager.m_sAppFolder + "/data/" + "/temp/";

        // iType starts at -1. When the value is missing (a bare --refreshexchangerates gives null,
        // and int.Parse throws on null) or is not numeric, the usage text is shown and execution
        // continues with -1 cast to CExchangeRates.Type. The usage text lists 1 to 4 as valid
        // types.
        int iType = -1;
        try
        {
          iType = int.Parse(pArguments["refreshexchangerates"]);
        }
        catch (Exception) 
        {
          CDebug.Show("Usage: WellaRix.exe\r\n\t[--refreshonlyrate=\"XXX:YYY\"]\r\n\t[--refreshexchangerates=1]\tCentralBankSlovenia\r\n\t[--refreshexchangerates=2]\tCentralBankBosnia\r\n\t[--refreshexchangerates=3]\tXigniteMetals\r\n\t[--refreshexchangerates=4]\tCentralBankEurope\r\n", CDebug.Error);
        }
        // Per the usage text, --refreshonlyrate takes a single pair written as "XXX:YYY"; when it
        // is absent, null is passed.
        string sOnlyRate = null;
        if (pArguments.ContainsKey("refreshonlyrate"))
          sOnlyRate = pArguments["refreshonlyrate"];

        try
        {
          // Rates are refreshed for the current local date with m_pSession, which is non-null only
          // when --username and --password were also given.
          DateTime pDate = DateTime.Now;
          // A false result or any exception ends the process with 1, and the error is shown only
          // with --debug.
          if (!CPageExchangeRates.StaticRefresh((CExchangeRates.Type)iType, m_pSession, pDate, sOnlyRate))
          {
            if (bDebug)
              CDebug.Show(CPageExchangeRates.m_sLastError, CDebug.Error);
            return 1;
          }
        }
        catch (Exception pException)
        {
          if (bDebug)
            CDebug.Show(pException.Message, CDebug.Error);
          return 1;
        }

        if (bDebug)
          CDebug.Show(CTranslator.Translate("Manager_4EDD5942", "Tečajnica je uspešno osvežena."), CDebug.Notice);
        return 0;
      }

      // start application:

      string sTitle = null;
      if (pArguments.ContainsKey("title"))
        sTitle = pArguments["title"];

      // Only this branch passes a language to the four-argument Initialize; the three-argument
      // overload passes null.
      if (pArguments.ContainsKey("language"))
      {
        string language = pArguments["language"];
        Instance.Initialize(m_sAppFolder, true, sTitle, language);
      } 
      else
        Instance.Initialize(m_sAppFolder, true, sTitle);

      // With --upgrade, a true result from CWndManager.Upgrade ends the process through Die(true)
      // with exit code 0. Otherwise the upgrade flag is passed on to the login window.
      bool bUpgrade = false;
      if (pArguments.ContainsKey("upgrade"))
      {
        bUpgrade = true;
        if (CWndManager.Upgrade(true))
        {
          bUpgrade = false;
          Die(true);
          return 0;
        }
      }

      // Application.Run has no main form here, so the loop lasts until something ends it.
      // m_bMessageLoop is true only while the loop is running.
      if (CWndManager.Instance.Login(bUpgrade, true))
      {
        m_bMessageLoop = true;
        Application.Run();
        m_bMessageLoop = false;
      }

      // In upgrade mode the exit code reports whether CWndManager.m_bUpgraded was set during the
      // session.
      if (bUpgrade)
      {
        if (CWndManager.m_bUpgraded)
          return 0;
        return 1;  //1 == error level for the packet installer
      }

    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    // This is reached after a normal GUI exit, a failed login or a caught exception.
    return 0;
  }

  /// <summary>
  /// Win32 ShowWindow command that activates the window and shows it at its current size and
  /// position.
  /// </summary>
  private const int SW_SHOW = 5;

  [DllImport("kernel32.dll")]
  private static extern IntPtr GetConsoleWindow();

  [DllImport("kernel32.dll")]
  [return: MarshalAs(UnmanagedType.Bool)]
  private static extern bool AllocConsole();

  [DllImport("user32.dll")]
  [return: MarshalAs(UnmanagedType.Bool)]
  private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

  /// <summary>
  /// Asks the operator for a service password and returns true when it matches. The activation code
  /// comes from the server through a session built only from the options, so this works before
  /// anyone logs in; if the server gives none, a code is generated locally. The entered code is
  /// checked first with no company and then against each company's sId from GetCompanies, sent over
  /// m_pSession. The method has no catch of its own, so exceptions from the packet reads reach the
  /// caller.
  /// </summary>
  public static bool ServicePassword()
  {
    CWndInput.Instance.SetDefaults();

    // get code

    TSession pSession = new TSession();
    pSession.m_sAddress = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sServiceAddress")) as string;
    pSession.m_sProxyAppKey = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sProxyAppKey")) as string;
    CCommunicationDocument pPacket = null;

    pPacket = new CCommunicationDocument();

    pPacket["Packet"].AppendChild(pPacket.CreateElement("GetActivationCode"));
    // This request uses much shorter timeouts (5000, 10000, 10000) than the class defaults (10000,
    // 300000, 300000), so an unreachable server soon falls back to a local code.
    CCommunicationDocument pResultPacket = CManager.Send(pSession, pPacket, 5000, 10000, 10000, false, false, false, false) as CCommunicationDocument;
    string sActivationCode = null;

    // A null reply, a missing Packet or a missing ActivationCode element all lead to the locally
    // generated code. An ActivationCode element without the sActivationCode attribute throws
    // instead.
    if (pResultPacket == null || pResultPacket["Packet"] == null || pResultPacket["Packet"]["ActivationCode"] == null)
      sActivationCode = CCommon.GenerateActivationCode();
    else
    {
      XmlElement pActivationCodeElement = pResultPacket["Packet"]["ActivationCode"];
      sActivationCode = CXml.XmlToObj(typeof(string), pActivationCodeElement.Attributes["sActivationCode"].Value) as string;
    }

    // pass code to user

    CWndInput.Instance.m_bEnterSubmit = true;
    CWndInput.Instance.m_pType = typeof(string);
    CWndInput.Instance.m_bMultiLine = false;
    CWndInput.Instance.m_pValue = null;
    CWndInput.Instance.m_sDescription = CTranslator.Translate("Manager_4C517BCA", "Vnesite servisno geslo") + "\r\n" + CTranslator.Translate("Manager_50FD3DA7", "Aktivacijska koda") + ": " + sActivationCode;
    CWndInput.Instance.m_bCapsLock = false;

    if (CWndInput.Instance.ShowDialog() != DialogResult.OK)
      return false;

    string sServiceCode = CWndInput.Instance.m_pValue as string;

    // A code that is valid without a company succeeds at once, and no second request is sent.
    if (CCommon.VerifyServiceCode(sActivationCode, sServiceCode, null))
      return true;

    // verify password

    pPacket = new CCommunicationDocument();

    pPacket["Packet"].AppendChild(pPacket.CreateElement("GetCompanies"));
    pPacket["Packet"]["GetCompanies"].SetAttribute("bEmptyLanguages", CXml.ObjToXml(true));

    // bEmptyLanguages is set to true in the request. A null reply skips the company loop and ends
    // in the wrong-password message.
    CCommunicationDocument pResult = Send(CManager.m_pSession, pPacket, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

    if (pResult != null)
    {
      // Only direct children named Company are checked. Each needs an sId attribute, and the first
      // company whose id validates the code returns true.
      for (XmlElement pCompanyElement = pResult["Packet"].FirstChild as XmlElement; pCompanyElement != null; pCompanyElement = pCompanyElement.NextSibling as XmlElement)
      {
        if (pCompanyElement.Name != "Company")
          continue;

        System.Xml.XmlElement pUserElement = pCompanyElement;
        string sCompanyId = CXml.XmlToObj(typeof(string), pUserElement.Attributes["sId"].Value) as string;

        if (CCommon.VerifyServiceCode(sActivationCode, sServiceCode, sCompanyId))
          return true;
      }
    }

    CDebug.Show(CTranslator.Translate("Manager_4C517BEF", "Vnešeno servisno geslo je napačno."), CDebug.Error);
    return false;
  }

  /// <summary>
  /// Forwards to the four-argument overload with a null language and reports any exception thrown
  /// there.
  /// </summary>
  public void Initialize(String sAppFolder, bool bLoader, String sTitle)
  {
    string sMessage = null;
    try
    {
      Initialize(sAppFolder, bLoader, sTitle, null);
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Sends the four corner texts to each CDisplay in m_aDisplays, in list order. The catch is
  /// outside the loop, so an exception from one display stops the displays after it; a null list is
  /// also reported through the catch.
  /// </summary>
  public static void Display(string sTopLeft, string sTopRight, string sBottomLeft, string sBottomRight)
  {
    string sMessage = null;
    try
    {
      for (int i = 0; i < Instance.m_aDisplays.Count; i++)
        (Instance.m_aDisplays[i] as CDisplay).Display(sTopLeft, sTopRight, sBottomLeft, sBottomRight);
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Opens the cash drawer as the cash drawer page set it (Options/CashDrawer@iType): a receipt
  /// printer (the cash register's current one or the named one) gets the &lt;cashdrawer&gt; tag,
  /// which its translations turn into the drawer's bytes (a printer named COMn or /dev/... gets
  /// them on its serial port); an external application is started with its arguments. A drawer
  /// that is not opened is reported with the reason; with bShowError the reason is also shown.
  /// Returns true when the drawer was opened.
  /// </summary>
  public static bool CashDrawer(bool bShowError)
  {
    string sMessage = null;
    string sError = null;
    try
    {
      XmlElement pCashDrawer = COptions.m_pOptions["Options"]["CashDrawer"];
      // A missing CashDrawer element, a missing iType attribute or a value that does not convert
      // to int all mean Disabled. Disabled and any unknown type return false with no error logged
      // or shown.
      int iType = (pCashDrawer == null ? null : CXml.XmlToObj(typeof(int), pCashDrawer.GetAttribute("iType")) as int?) ?? (int)COptions.CashDrawerType.Disabled;

      if (iType == (int)COptions.CashDrawerType.Cashier || iType == (int)COptions.CashDrawerType.Specific)
      {
        CHtmlPrinter pPrinter = null;
        if (iType == (int)COptions.CashDrawerType.Cashier)
        {
          CPageCashier pPageCashier = CWndManager.Instance.m_pPageCashier;
          // The Cashier type uses the printer currently chosen on the cashier page. Without that
          // page the printer is null and the not-configured error follows.
          pPrinter = pPageCashier == null ? null : pPageCashier.m_pPrinter.m_pValue as CHtmlPrinter;
        }
        else
        {
          // The Specific type looks the printer up by name; TryGetValue leaves pPrinter null for
          // an unknown name, which also gives the not-configured error.
          string sPrinter = CXml.XmlToObj(typeof(string), pCashDrawer.GetAttribute("sSpecificPrinterName")) as string;
          if (sPrinter != null)
            CHtmlPrinters.Instance.m_pPrinters.TryGetValue(sPrinter, out pPrinter);
        }

        if (pPrinter == null)
          sError = CTranslator.Translate("Manager_CASHDRAWERPRINTER", "Tiskalnik, ki krmili predalnik, ni nastavljen.");
        else if (pPrinter.m_iType != HtmlPrinterType.Raw)
          sError = CTranslator.Translate("Manager_CASHDRAWERTYPE", "Predalnik se odpira le prek tiskalnika računov.") + " (" + pPrinter.m_sTitle + ")";
        else if (!pPrinter.Print(new StringBuilder("<cashdrawer>"), null, "Cashdrawer", 1, 0, 0, 0, 0, null))
          sError = pPrinter.m_sLastError;
      }
      else if (iType == (int)COptions.CashDrawerType.External)
      {
        string sFile = CXml.XmlToObj(typeof(string), pCashDrawer.GetAttribute("sExternalApplicationFile")) as string;
        string sArguments = CXml.XmlToObj(typeof(string), pCashDrawer.GetAttribute("sExternalApplicationArguments")) as string;
        if (sFile == null || sFile.Equals(""))
          sError = CTranslator.Translate("Manager_CASHDRAWERFILE", "Zunanja aplikacija za krmiljenje predalnika ni določena.");
        else
        {
          try
          {
            // Process.Start returns once the application has started, without waiting for it, so
            // success here only means the launch worked. Null arguments become an empty string.
            Process.Start(sFile, sArguments ?? "");
          }
          catch (Exception pStartException)
          {
            // A failed start is caught here so that the reason names the file and is reported like
            // the other drawer errors, not through the generic exception report.
            sError = CTranslator.Translate("Manager_CASHDRAWERSTART", "Zunanje aplikacije ni mogoče zagnati") + " (" + sFile + "): " + pStartException.Message;
          }
        }
      }
      else
        return false;

      // Every failure reason is sent to CDebug.Debug. It is shown in a dialog only when bShowError
      // is set, and the method then falls through to return false.
      if (sError == null)
        return true;

      CDebug.Debug("CManager::CashDrawer: " + sError);
      if (bShowError)
        CDebug.Show(CTranslator.Translate("Manager_CASHDRAWER", "Predalnika ni mogoče odpreti.") + "\n\n" + sError, CDebug.Error);
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    return false;
  }

  /// <summary>
  /// Reads the product version of m_sAppExecutable once and caches it, so Main must have set the
  /// path first. If reading fails, the error is reported, null is returned and the next call tries
  /// again.
  /// </summary>
  public static string Version()
  {
    string sMessage = null;
    try
    {
      if (m_sVersion == null)
        m_sVersion = CVersion.GetProductVersion(m_sAppExecutable);
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    return m_sVersion;
  }

  /// <summary>
  /// Fills the license event arguments from four server settings requested in a single packet. Each
  /// Setting element in the reply is matched by its sKey, and keys that are missing from the reply
  /// leave the matching argument unchanged.
  /// </summary>
  public void OnLoadLicense(object that, CLicense.LicenseEventArgs pEventArgs)
  {
    string sMessage = null;
    try
    {

      CCommunicationDocument pPacket = new CCommunicationDocument();

      XmlElement pGetUsernameElement = pPacket.CreateElement("GetSettings");
      pPacket["Packet"].AppendChild(pGetUsernameElement);
      pGetUsernameElement.SetAttribute("sKey", CXml.ObjToXml("LicenseUsername"));

      XmlElement pGetPasswordElement = pPacket.CreateElement("GetSettings");
      pPacket["Packet"].AppendChild(pGetPasswordElement);
      pGetPasswordElement.SetAttribute("sKey", CXml.ObjToXml("LicensePassword"));

      XmlElement pGetLicenseElement = pPacket.CreateElement("GetSettings");
      pPacket["Packet"].AppendChild(pGetLicenseElement);
      pGetLicenseElement.SetAttribute("sKey", CXml.ObjToXml("License"));

      XmlElement pGetLicenseChecksumElement = pPacket.CreateElement("GetSettings");
      pPacket["Packet"].AppendChild(pGetLicenseChecksumElement);
      pGetLicenseChecksumElement.SetAttribute("sKey", CXml.ObjToXml("LicenseChecksum"));

      // A null reply makes the loop below throw; that exception is reported and leaves the event
      // arguments unfilled.
      CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pPacket, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

      for (XmlElement pSettingElement = pResult["Packet"].FirstChild as XmlElement; pSettingElement != null; pSettingElement = pSettingElement.NextSibling as XmlElement)
      {
        if (pSettingElement.Name != "Setting")
          continue;

        XmlElement pElement = pSettingElement;
        string sKey = CXml.XmlToObj(typeof(string), pElement.Attributes["sKey"].Value) as string;

        if (sKey == "LicenseUsername")
        {
          string sValue = CXml.XmlToObj(typeof(string), pElement.Attributes["sValue"].Value) as string;
          pEventArgs.Username = sValue;
          continue;
        }

        if (sKey == "LicensePassword")
        {
          string sValue = CXml.XmlToObj(typeof(string), pElement.Attributes["sValue"].Value) as string;
          pEventArgs.Password = sValue;
          continue;
        }

        if (sKey == "License")
        {
          // The License setting is stored as a byte array in aValue, not in sValue, and is turned
          // into a string with ASCII decoding; a null array gives a null license.
          byte[] aValue = CXml.XmlToObj(typeof(byte[]), pElement.Attributes["aValue"].Value) as byte[];
          string sValue = null;
          if (aValue != null)
            sValue = Encoding.ASCII.GetString(aValue);
          pEventArgs.License = sValue;
          continue;
        }

        if (sKey == "LicenseChecksum")
        {
          string sValue = CXml.XmlToObj(typeof(string), pElement.Attributes["sValue"].Value) as string;
          pEventArgs.Checksum = sValue;
          continue;
        }
      }
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Shows the translated license error with CLicense.LastError appended in brackets.
  /// </summary>
  public void OnLicenseError(object that, EventArgs pEventArgs)
  {
    string sMessage = null;
    try
    {
      CDebug.Show(CTranslator.Translate("Manager_534D5DDC", "Napaka v licenci.") + " [" + CLicense.LastError + "]", CDebug.Error);
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Rebuilds the office-to-packet map each time a license is loaded. For each module packet whose
  /// name starts with "TS_Office_", every module key is parsed as an office number and mapped to
  /// that packet name. For example, a packet "TS_Office_A" with module keys "1" and "2" maps
  /// offices 1 and 2 to "TS_Office_A". If two packets list the same office, the later one wins.
  /// </summary>
  public void OnLicenseLoaded(object that, EventArgs pEventArgs)
  {
    string sMessage = null;
    try
    {
      m_pModulesPackets = new Hashtable();

      for (int i = 0; i < CLicense.Modules().Length; i++)
      {
        string sPacketName = CLicense.Modules()[i];
        if (!sPacketName.StartsWith("TS_Office_"))
          continue;

        for (int j = 0; j < CLicense.Modules(sPacketName).Count; j++)
        {
          CLicense.CModule pModule = CLicense.Modules(sPacketName)[j];

          try
          {
            // A key that is not an integer is only written to debug output and skipped; the other
            // modules still load.
            int iOffice = int.Parse(pModule.Key);
            m_pModulesPackets[iOffice] = sPacketName;
          }
          catch(Exception pException)
          {
            CDebug.Debug(pException.Message);
            continue;
          }
        }
      }
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Cancels every automatic license update, because the handler sets Cancel unconditionally.
  /// </summary>
  public void OnBeforeAutoUpdateLicense(object that, CancelEventArgs pEventArgs)
  {
    string sMessage = null;
    try
    {
      pEventArgs.Cancel = true;
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Registers pSession under its username, replacing any earlier session with the same name. It
  /// becomes the current m_pSession when bSwitchUser is set or when there is no current session
  /// yet. The license is then loaded, and the mail sender for debug reports is built from the
  /// license title and the workstation username. The method returns true whenever pSession is
  /// non-null and nothing throws, even when the license has no title.
  /// </summary>
  public bool Login(TSession pSession, bool bSwitchUser)
  {
    string sMessage = null;
    try
    {
      if (pSession == null)
        return false;

      m_pSessions[pSession.m_sUsername] = pSession;
      if (bSwitchUser || m_pSession == null)
        m_pSession = pSession;

      CLicense.Load();
      if (CLicense.Title != null && !CLicense.Title.Equals(""))
      {
        string sTemp = CLicense.Title;

        StringBuilder pTitleBuilder = new StringBuilder();
        // Only ASCII letters and digits are kept, each space becomes '-', and everything else is
        // dropped. For example, the title "Shop Č 1" gives "Shop--1", and the workstation username
        // "pos 2" then extends it to "Shop--1-pos-2".
        for (int i = 0; i < sTemp.Length; i++)
        {
          char cChar = sTemp[i];
          if ((cChar >= 'a' && cChar <= 'z') || (cChar >= 'A' && cChar <= 'Z') || (cChar >= '0' && cChar <= '9'))
            pTitleBuilder.Append(cChar);
          else if (cChar == ' ')
            pTitleBuilder.Append("-");
        }

        string sUsername = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sUsername")) as string;
        if (sUsername != null && !sUsername.Equals(""))
        {
          if (pTitleBuilder.Length > 0)
            pTitleBuilder.Append("-");
          for (int i = 0; i < sUsername.Length; i++)
          {
            char cChar = sUsername[i];
            if ((cChar >= 'a' && cChar <= 'z') || (cChar >= 'A' && cChar <= 'Z') || (cChar >= '0' && cChar <= '9'))
              pTitleBuilder.Append(cChar);
            else if (cChar == ' ')
              pTitleBuilder.Append("-");
          }
        }

        // The sender is set only when the license title is non-empty and the cleaned text is not
        // empty; a workstation username alone never sets it.
        if (pTitleBuilder.Length > 0)
        {
          string sFrom = pTitleBuilder.ToString() + "@reports.example";
          CDebug.m_sMailFrom = sFrom;
        }
      }

      return true;
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    return false;
  }

  /// <summary>
  /// Removes the session from m_pSessions by its username and clears m_pSession only when it is
  /// this same object. Another session for the same username is removed from the map too, but does
  /// not stop being current.
  /// </summary>
  public void Logout(TSession pSession)
  {
    string sMessage = null;
    try
    {
      if (pSession != null)
      {
        if (m_pSessions.ContainsKey(pSession.m_sUsername))
          m_pSessions.Remove(pSession.m_sUsername);
      }
      if (m_pSession == pSession)
        m_pSession = null;
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// SoundPlayer.Play starts playing on another thread and returns at once, so calling it quickly
  /// again restarts the sound.
  /// </summary>
  public void PlayBeep()
  {
    string sMessage = null;
    try
    {
      m_pBeepPlayer.Play();
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  public void PlayError()
  {
    string sMessage = null;
    try
    {
      m_pErrorPlayer.Play();
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Switches one display option on or off everywhere after asking the operator; only "OrderNumber"
  /// and "InternalNotice" do anything. A "no" answer returns without changes. On "yes" the same
  /// flag is written to each listed options section and the options are saved. A missing section
  /// element throws before SaveOptions, and the error is reported.
  /// </summary>
  public static void SetDisplay(string sDisplayVariable, bool bValue)
  {
    string sMessage = null;
    try
    {
      if (sDisplayVariable == "OrderNumber")
      {
        if (bValue)
        {
          if (!CDebug.Question(CTranslator.Translate("Manager_5594FE7F", "Ali želite vklopiti prikaz št. naročil na vseh mestih v programu?"), CDebug.Notice, true))
            return;
        }
        else
        {
          if (!CDebug.Question(CTranslator.Translate("Manager_5594FE7A", "Ali želite izklopiti prikaz št. naročil na vseh mestih v programu?"), CDebug.Notice, true))
            return;
        }
        
        COptions.m_pOptions["Options"]["WndAddPackingList"].SetAttribute("bDisplayOrderNumber", CXml.ObjToXml(bValue));
        COptions.m_pOptions["Options"]["WndUpdateDocument"].SetAttribute("bDisplayOrderNumber", CXml.ObjToXml(bValue));
        COptions.m_pOptions["Options"]["PageAcceptance"].SetAttribute("bDisplayOrderNumber", CXml.ObjToXml(bValue));
        COptions.m_pOptions["Options"]["WndAddAcceptance"].SetAttribute("bDisplayOrderNumber", CXml.ObjToXml(bValue));
        COptions.SaveOptions();
      } 

      if (sDisplayVariable == "InternalNotice")
      {
        if (bValue)
        {
          if (!CDebug.Question(CTranslator.Translate("Manager_55950C0F", "Ali želite vklopiti prikaz internih opomb na vseh mestih v programu?"), CDebug.Notice, true))
            return;
        }
        else
        {
          if (!CDebug.Question(CTranslator.Translate("Manager_55950C17", "Ali želite izklopiti prikaz internih opomb na vseh mestih v programu?"), CDebug.Notice, true))
            return;
        }
        COptions.m_pOptions["Options"]["WndDocuments"].SetAttribute("bDisplayInternalNotice", CXml.ObjToXml(bValue));
        COptions.m_pOptions["Options"]["PageDocuments"].SetAttribute("bDisplayInternalNotice", CXml.ObjToXml(bValue));
        COptions.SaveOptions();
      }

      return;
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Loads Countries.xml once into a table keyed by sAlpha2, where a later duplicate replaces an
  /// earlier one. A missing file leaves an empty table cached, so later calls do not check the file
  /// again. A read or parse error shows a message, resets the cache to null so the next call
  /// retries, and returns null.
  /// </summary>
  public static Hashtable GetCountries()
  {
    string sMessage = null;
    try
    {
      if (m_pCountries == null)
      {
        m_pCountries = new Hashtable();
        try
        {
          if (File.Exists(CManager.m_sAppFolder + "/packets/Countries.xml"))
          {
            XmlDocument pCountriesDocument = new XmlDocument();
            pCountriesDocument.Load(CManager.m_sAppFolder + "/packets/Countries.xml");
            for (XmlElement pCountryElement = pCountriesDocument["Countries"].FirstChild as XmlElement; pCountryElement != null; pCountryElement = pCountryElement.NextSibling as XmlElement)
            {
              if (pCountryElement.Name != "Country")
                continue;

              XmlElement pElement = pCountryElement;
              string sAlpha2 = CXml.XmlToObj(typeof(string), pElement.Attributes["sAlpha2"].Value) as string;
              m_pCountries[sAlpha2] = pElement;
            }
          }
        }
        catch (Exception pException)
        {
          CDebug.Show(string.Format(CTranslator.Translate("Manager_52CC2910", "Napaka pri branju datoteke {0}."), CManager.m_sAppFolder + "/packets/Countries.xml") + " [" + pException.Message + "]", CDebug.Error);
          m_pCountries = null;
          return null;
        }
      }

      return m_pCountries;
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    return null;
  }

  /// <summary>
  /// Keys are compared case-sensitively. When GetCountries returns null, the indexer throws, the
  /// error is reported, and null is returned.
  /// </summary>
  public static XmlElement GetCountry(string sCountry)
  {
    string sMessage = null;
    try
    {
      Hashtable pCountries = GetCountries();

      XmlElement pCountryElement = (XmlElement)pCountries[sCountry];

      return pCountryElement;
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    return null;
  }

  /// <summary>
  /// Returns the country's name in the requested language. "EN" returns the element's own sTitle;
  /// any other language searches the Language children for a matching sAlpha2 and keeps the English
  /// title when none matches. For example, ("DE", "SL", true) returns the SL child's title, falls
  /// back to the English title, and returns "DE" only when both are empty. Unlike GetLanguageTitle,
  /// country codes are not mapped through CountryToLanguage here.
  /// </summary>
  public static string GetCountryTitle(string sCountry, string sLanguage, bool bReturnIsoIfNotFound)
  {
    string sMessage = null;
    try
    {
      XmlElement pCountryElement = GetCountry(sCountry);
      string sCountryTitle = null;
      if (pCountryElement != null)
      {
        sCountryTitle = CXml.XmlToObj(typeof(string), pCountryElement.GetAttribute("sTitle")) as string;

        if (sLanguage == "EN")
          return sCountryTitle;

        if (sLanguage != null)
        {
          for (XmlElement pLanguageElement = pCountryElement.FirstChild as XmlElement; pLanguageElement != null; pLanguageElement = pLanguageElement.NextSibling as XmlElement)
          {
            if (pLanguageElement.Name != "Language")
              continue;

            XmlElement pElement = pLanguageElement;
            // Every Language child must have an sAlpha2 attribute, because reading it through
            // Attributes throws when it is absent.
            if ((CXml.XmlToObj(typeof(string), pElement.Attributes["sAlpha2"].Value) as string) == sLanguage)
            {
              sCountryTitle = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string;
              break;
            }
          }
        }
      }
      if (sCountryTitle != null && !sCountryTitle.Equals(""))
        return sCountryTitle;

      if (bReturnIsoIfNotFound)
        return sCountry;
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    return null;
  }

  /// <summary>
  /// Works like GetCountries, but the table is keyed by each Language element's s2T attribute.
  /// </summary>
  public static Hashtable GetLanguages()
  {
    string sMessage = null;
    try
    {
      if (m_pLanguages == null)
      {
        m_pLanguages = new Hashtable();
        try
        {
          if (File.Exists(CManager.m_sAppFolder + "/packets/Languages.xml"))
          {
            XmlDocument pLanguagesDocument = new XmlDocument();
            pLanguagesDocument.Load(CManager.m_sAppFolder + "/packets/Languages.xml");
            for (XmlElement pLanguageElement = pLanguagesDocument["Languages"].FirstChild as XmlElement; pLanguageElement != null; pLanguageElement = pLanguageElement.NextSibling as XmlElement)
            {
              if (pLanguageElement.Name != "Language")
                continue;

              XmlElement pElement = pLanguageElement;
              string s2T = CXml.XmlToObj(typeof(string), pElement.Attributes["s2T"].Value) as string;
              m_pLanguages[s2T] = pElement;
            }
          }
        }
        catch (Exception pException)
        {
          CDebug.Show(string.Format(CTranslator.Translate("Manager_52CC2910", "Napaka pri branju datoteke {0}."), CManager.m_sAppFolder + "/packets/Languages.xml") + " [" + pException.Message + "]", CDebug.Error);
          m_pLanguages = null;
          return null;
        }
      }

      return m_pLanguages;
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    return null;
  }

  public static XmlElement GetLanguage(string sLanguage)
  {
    string sMessage = null;
    try
    {
      // Country codes are mapped first, so GetLanguage("SI") finds the "SL" entry.
      sLanguage = CountryToLanguage(sLanguage);

      Hashtable pLanguages = GetLanguages();

      XmlElement pLanguageElement = (XmlElement)pLanguages[sLanguage];

      return pLanguageElement;
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    return null;
  }

  /// <summary>
  /// Both codes pass through CountryToLanguage. For example, ("SI", "CN", true) looks up the "SL"
  /// language and then its Language child whose s2T is "ZH". GetAttribute returns an empty string
  /// for a missing attribute, so a child without s2T is skipped instead of throwing. If no title is
  /// found, the mapped code ("SL") is returned, not the one passed in.
  /// </summary>
  public static string GetLanguageTitle(string sLanguage, string sTargetLanguage, bool bReturnIsoIfNotFound)
  {
    string sMessage = null;
    try
    {
      sLanguage = CountryToLanguage(sLanguage);
      sTargetLanguage = CountryToLanguage(sTargetLanguage);

      XmlElement pLanguageElement = GetLanguage(sLanguage);
      string sLanguageTitle = null;
      if (pLanguageElement != null)
      {
        sLanguageTitle = CXml.XmlToObj(typeof(string), pLanguageElement.GetAttribute("sTitle")) as string;

        if (sTargetLanguage == "EN")
          return sLanguageTitle;

        if (sTargetLanguage != null)
        {
          for (XmlElement pTitleElement = pLanguageElement.FirstChild as XmlElement; pTitleElement != null; pTitleElement = pTitleElement.NextSibling as XmlElement)
          {
            if (pTitleElement.Name != "Language")
              continue;

            XmlElement pElement = pTitleElement;
            if ((CXml.XmlToObj(typeof(string), pElement.GetAttribute("s2T")) as string) == sTargetLanguage)
            {
              sLanguageTitle = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string;
              break;
            }
          }
        }
      }
      if (sLanguageTitle != null && !sLanguageTitle.Equals(""))
        return sLanguageTitle;

      if (bReturnIsoIfNotFound)
        return sLanguage;
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    return null;
  }

  /// <summary>
  /// Maps only three country codes (SI, CN and BA) to language codes; any other value, including
  /// null, is returned as it is.
  /// </summary>
  public static string CountryToLanguage(string sCountry)
  {
    string sMessage = null;
    try
    {
      if (sCountry == "SI")
        return "SL";
      if (sCountry == "CN")
        return "ZH";
      if (sCountry == "BA")
        return "BS";
      return sCountry;
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    return sCountry;
  }

  /// <summary>
  /// Asks the server for one setting and returns the first Setting element's sValue. When the reply
  /// has no Setting element, sDefaultValue is returned. A null reply or a missing sValue attribute
  /// throws, is reported, and also ends in sDefaultValue.
  /// </summary>
  public static string GetSettingString(string sKey, string sDefaultValue)
  {
    string sMessage = null;
    try
    {

      CCommunicationDocument pPacket = new CCommunicationDocument();
      XmlElement pSettingElement = pPacket.CreateElement("GetSettings");
      pPacket["Packet"].AppendChild(pSettingElement);
      pSettingElement.SetAttribute("sKey", CXml.ObjToXml(sKey));
      CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pPacket, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

      XmlElement pElement = pResult["Packet"]["Setting"];
      if (pElement != null)
      {
        string sValue = CXml.XmlToObj(typeof(string), pElement.Attributes["sValue"].Value) as string;
        return sValue;
      }
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    return sDefaultValue;
  }

  /// <summary>
  /// Keeps two cache files in data/temp: the original, named by the key, and a resized JPEG named
  /// from the key's first dot segment, the size and the quality. For example, key "photo.png" at
  /// 200, 150, 80 gives "photo.200x150.80.jpg", so keys that share a first segment share the
  /// resized file. The original is downloaded only when missing. Any exception is swallowed without
  /// a report and gives null.
  /// </summary>
  public static Image GetImageFromData(string sKey, int iMaxWidth, int iMaxHeight, int iQuality, bool bAllowStretch)
  {
    try
    {
      string sFile = String.Format("{0}/{1}", CManager.m_sAppFolder + "/data/" + "/temp/", sKey);

      // get image:

      string[] sKeyParts = sKey.Split(new char[] { '.' });
      string sResizedfile = String.Format("{0}/{1}.{2}x{3}.{4}.jpg", new object[] { CManager.m_sAppFolder + "/data/" + "/temp/", sKeyParts[0], (object)iMaxWidth, (object)iMaxHeight, (object)iQuality });

      if (!File.Exists(sFile))
      {
        CCommunicationDocument pPacket = new CCommunicationDocument();
        pPacket["Packet"].AppendChild(pPacket.CreateElement("GetData"));
        pPacket["Packet"]["GetData"].SetAttribute("sKey", CXml.ObjToXml(sKey));

        CCommunicationDocument pResultPacket = CManager.Send(CManager.m_pSession, pPacket, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

        XmlElement pData = pResultPacket["Packet"]["Data"];

        // A reply without a Data element means the server has no such key, and null is returned
        // with nothing cached.
        if (pData == null)
          return null;

        byte[] aData = CXml.XmlToObj(typeof(byte[]), pData.Attributes["aData"].Value) as byte[];

        File.WriteAllBytes(sFile, aData);
      }

      if (File.Exists(sResizedfile))
      {
        Image pImage1 = null;
        try
        {
          // Image.FromFile keeps the file locked until the returned image is disposed, so the
          // resized file cannot be overwritten while a caller holds it.
          pImage1 = Image.FromFile(sResizedfile);
          return pImage1;
        }
        catch (Exception pException)
        {
          // An unreadable resized file is deleted so that the next step can rebuild it from the
          // original.
          CDebug.Debug(pException.Message);
          try
          {
            File.Delete(sResizedfile);
          }
          catch (Exception)
          {
          }
        }
      }

      if (File.Exists(sFile))
      {
        Bitmap pBitmap = null;
        try
        {
          // The original is resized to fit within the maximum size, written as JPEG at iQuality to
          // the resized path, and the resized bitmap is returned.
          pBitmap = Bitmap.FromFile(sFile) as Bitmap;
          pBitmap = CImage.Resize(pBitmap, iMaxWidth, iMaxHeight, bAllowStretch);
          byte[] aData = CImage.ImageToByteArray(pBitmap, CImage.ImageType.Jpeg, iQuality);
          File.WriteAllBytes(sResizedfile, aData);
          return pBitmap;
        }
        catch (Exception pException)
        {
          // If the original cannot be decoded or resized, it is deleted so that the next call
          // downloads it again; this call returns null.
          CDebug.Debug(pException.Message);
          try
          {
            File.Delete(sFile);
          }
          catch (Exception)
          {
          }
        }
      }

    }
    catch (Exception)
    {
    }
    return null;
  }

  /// <summary>
  /// Returns the unresized image, downloading it into data/temp when the file is missing. A file
  /// that Image.FromFile cannot load is deleted so that the next call fetches it again, and null is
  /// returned.
  /// </summary>
  public static Image GetImageFromData(string sKey)
  {
    try
    {
      string sFile = String.Format("{0}/{1}", CManager.m_sAppFolder + "/data/" + "/temp/", sKey);
      if (!File.Exists(sFile))
      {
        CCommunicationDocument pPacket = new CCommunicationDocument();
        pPacket["Packet"].AppendChild(pPacket.CreateElement("GetData"));
        pPacket["Packet"]["GetData"].SetAttribute("sKey", CXml.ObjToXml(sKey));

        CCommunicationDocument pResultPacket = CManager.Send(CManager.m_pSession, pPacket, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

        XmlElement pData = pResultPacket["Packet"]["Data"];
        if (pData == null)
          return null;

        byte[] aData = CXml.XmlToObj(typeof(byte[]), pData.Attributes["aData"].Value) as byte[];

        File.WriteAllBytes(sFile, aData);
      }

      if (File.Exists(sFile))
      {
        try
        {
          return Image.FromFile(sFile);
        }
        catch (Exception pException)
        {
          CDebug.Debug(pException.Message);
          try
          {
            File.Delete(sFile);
          }
          catch (Exception)
          {
          }
        }
      }

    }
    catch (Exception)
    {
    }
    return null;
  }

  /// <summary>
  /// Returns the path of the resized JPEG, calling GetImageFromData first so that the file gets
  /// written. The path is built with the same naming rule as in GetImageFromData, and null is
  /// returned when no image was produced or the file is absent.
  /// </summary>
  public static string GetImageFileFromData(string sKey, int iMaxWidth, int iMaxHeight, int iQuality, bool bAllowStretch)
  {
    try
    {
      Image pImage = GetImageFromData(sKey, iMaxWidth, iMaxHeight, iQuality, bAllowStretch);

      if (pImage != null)
      {
        string[] sKeyParts = sKey.Split(new char[] { '.' });
        string sResizedfile = String.Format("{0}/{1}.{2}x{3}.{4}.jpg", new object[] { CManager.m_sAppFolder + "/data/" + "/temp/", sKeyParts[0], (object)iMaxWidth, (object)iMaxHeight, (object)iQuality });
        if (File.Exists(sResizedfile))
          return sResizedfile;
      }

    }
    catch (Exception)
    {
    }
    return null;
  }

  /// <summary>
  /// Returns the path of the cached original after GetImageFromData has made sure that it exists
  /// and loads.
  /// </summary>
  public static string GetImageFileFromData(string sKey)
  {
    try
    {
      Image pImage = GetImageFromData(sKey);

      if (pImage != null)
      {
        string sFile = String.Format("{0}/{1}", CManager.m_sAppFolder + "/data/" + "/temp/", sKey);
        if (File.Exists(sFile))
          return sFile;
      }
    }
    catch (Exception)
    {
    }
    return null;
  }

  /// <summary>
  /// Returns the raw bytes for a key, from the data/temp file when it can be read, otherwise from
  /// the server. A downloaded blob replaces any existing file. Errors are swallowed, and null is
  /// returned.
  /// </summary>
  public static byte[] GetData(string sKey)
  {
    try
    {
      string sFile = String.Format("{0}/{1}", CManager.m_sAppFolder + "/data/" + "/temp/", sKey);

      byte[] aData = null;

      if (File.Exists(sFile))
      {
        try
        {
          aData = File.ReadAllBytes(sFile);
        }
        catch (Exception)
        {
        }
      }

      if (aData == null)
      {
        CCommunicationDocument pPacket = new CCommunicationDocument();
        pPacket["Packet"].AppendChild(pPacket.CreateElement("GetData"));
        pPacket["Packet"]["GetData"].SetAttribute("sKey", CXml.ObjToXml(sKey));

        CCommunicationDocument pResultPacket = CManager.Send(CManager.m_pSession, pPacket, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

        XmlElement pData = pResultPacket["Packet"]["Data"];
        if (pData == null)
          return null;

        aData = CXml.XmlToObj(typeof(byte[]), pData.Attributes["aData"].Value) as byte[];

        if (File.Exists(sFile))
        {
          try
          {
            File.Delete(sFile);
          }
          catch (Exception)
          {
          }
        }

        File.WriteAllBytes(sFile, aData);
      }

      return aData;
    }
    catch (Exception)
    {
    }
    return null;
  }

  /// <summary>
  /// Finds the BIC code for a bank account by IBAN prefix. BicCodes.xml is loaded once and cached;
  /// a missing file leaves the cache null, so the file is checked again on each call. Spaces are
  /// removed first, so "AB12 345" is matched as "AB12345" against each sIbanBegin. The first
  /// BicCode element in file order whose prefix matches wins, and entries with an empty prefix are
  /// skipped. Null is returned when nothing matches.
  /// </summary>
  public static string BankAccountToBicCode(string sBankAccount)
  {
    string sMessage = null;
    try
    {
      if (m_pBicCodes == null)
      {
        try
        {
          if (File.Exists(CManager.m_sAppFolder + "/packets/BicCodes.xml"))
          {
            XmlDocument pBicCodesDocument = new XmlDocument();
            pBicCodesDocument.Load(CManager.m_sAppFolder + "/packets/BicCodes.xml");
            m_pBicCodes = pBicCodesDocument;
          }
        }
        catch (Exception pException)
        {
          CDebug.Show(string.Format(CTranslator.Translate("Manager_545A0B06", "Napaka pri branju datoteke {0}."), CManager.m_sAppFolder + "/packets/BicCodes.xml") + " [" + pException.Message + "]", CDebug.Error);
          m_pBicCodes = null;
          return null;
        }
      }

      if (m_pBicCodes == null)
        return null;

      sBankAccount = sBankAccount.Replace(" ", "");
      for (XmlElement pBicCodeElement = m_pBicCodes["BicCodes"].FirstChild as XmlElement; pBicCodeElement != null; pBicCodeElement = pBicCodeElement.NextSibling as XmlElement)
      {
        if (pBicCodeElement.Name != "BicCode")
          continue;

        XmlElement pElement = pBicCodeElement;
        string sIbanBegin = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sIbanBegin")) as string;

        if (sIbanBegin != null && !sIbanBegin.Equals("") && sBankAccount.StartsWith(sIbanBegin))
        {
          string sBicCode = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sBic")) as string;
          return sBicCode;
        }
      }
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    return null;
  }
  
  /// <summary>
  /// Looks up the city for a post number in a table keyed as country + "/" + number; for example,
  /// ("SI", "1000") looks up "SI/1000". The table is created only when PostNumbers.xml exists, so a
  /// missing file gives null on every call. An unknown number gives an empty string, which callers
  /// can tell apart from null, meaning that no data is available.
  /// </summary>
  public static string PostNumberToCity(string sCountry, string sPostNumber)
  {
    string sMessage = null;
    try
    {

      if (m_pPostNumbers == null)
      {
        try
        {
          if (File.Exists(CManager.m_sAppFolder + "/packets/PostNumbers.xml"))
          {
            XmlDocument pPostNumbersDocument = new XmlDocument();
            pPostNumbersDocument.Load(CManager.m_sAppFolder + "/packets/PostNumbers.xml");
            m_pPostNumbers = new Hashtable();
            for (XmlElement pPostNumberElement = pPostNumbersDocument["PostNumbers"].FirstChild as XmlElement; pPostNumberElement != null; pPostNumberElement = pPostNumberElement.NextSibling as XmlElement)
            {
              if (pPostNumberElement.Name != "PostNumber")
                continue;

              XmlElement pElement = pPostNumberElement;
              string sCountry1 = CXml.XmlToObj(typeof(string), pElement.Attributes["sCountry"].Value) as string;
              string sPostNumber1 = CXml.XmlToObj(typeof(string), pElement.Attributes["sPostNumber"].Value) as string;
              string sCity = CXml.XmlToObj(typeof(string), pElement.Attributes["sCity"].Value) as string;
              // Each PostNumber element must have sCountry, sPostNumber and sCity attributes, or
              // loading throws and the cache stays null.
              m_pPostNumbers[sCountry1 + "/" + sPostNumber1] = sCity;
            }
          }
        }
        catch (Exception pException)
        {
          CDebug.Show(string.Format(CTranslator.Translate("Manager_545A0DBE", "Napaka pri branju datoteke {0}."), CManager.m_sAppFolder + "/packets/PostNumbers.xml") + " [" + pException.Message + "]", CDebug.Error);
          m_pPostNumbers = null;
          return null;
        }
      }

      if (m_pPostNumbers == null)
        return null;

      string sCityTitle = m_pPostNumbers[sCountry + "/" + sPostNumber] as string;
      if (sCityTitle == null)
        sCityTitle = "";
      return sCityTitle;
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    return null;
  }

  /// <summary>
  /// Read from the options on every access; nothing is cached.
  /// </summary>
  public static string ApplicationLanguage
  {
    get
    {
      string sMessage = null;
      try
      {
        return CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sLanguage")) as string;
        
      }
      catch (Exception pException)
      {
        sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }
      return null;
    }
  }

  /// <summary>
  /// This workstation's iComputer (GetComputers by the session's workstation user, else the one in
  /// the options), which a new document gets; null when the service does not know it.
  /// </summary>
  public static ValueType Computer
  {
    get
    {
      try
      {
        // The session's workstation username is preferred and the options are the fallback.
        // Without either, null is returned without a request. Every access sends a GetComputers
        // request, because nothing is cached.
        string sUsername = m_pSession == null ? null : m_pSession.m_sComputerUsername;
        if ((sUsername == null || sUsername.Equals("")) && COptions.m_pOptions["Options"]["Manager"] != null)
          sUsername = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sUsername")) as string;
        if (sUsername == null || sUsername.Equals(""))
          return null;

        CCommunicationDocument pPacket = new CCommunicationDocument();
        pPacket["Packet"].AppendChild(pPacket.CreateElement("GetComputers"));
        pPacket["Packet"]["GetComputers"].SetAttribute("sUsername", CXml.ObjToXml(sUsername));
        CCommunicationDocument pResult = Send(CManager.m_pSession, pPacket, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        // Only the first Computer element in the reply is used.
        if (pResult == null || pResult["Packet"]["Computer"] == null)
          return null;
        return CXml.XmlToObj(typeof(int), pResult["Packet"]["Computer"].GetAttribute("iComputer")) as ValueType;
      }
      catch (Exception pException)
      {
        string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }
      return null;
    }
  }

  /// <summary>
  /// Region whose registry data (articles, prices) is asked for: Manager iRegion in the options,
  /// verified once per process as RegistryLanguage is; null when none is set, and then GetItems is
  /// not narrowed to a region.
  /// </summary>
  public static ValueType Region
  {
    get
    {
      try
      {
        if (!m_bRegionVerified)
        {
          // The stored iRegion is checked against the server once per process. For example, a
          // stored 7 with the server offering only 5 is first cleared (7 is not found) and then
          // replaced by 5 (the only region offered), and 5 is saved. If the server offers 3 and 5,
          // the 7 is cleared and nothing is chosen.
          ValueType iRegion = CXml.XmlToObj(typeof(int), COptions.m_pOptions["Options"]["Manager"].GetAttribute("iRegion")) as ValueType;
          CCommunicationDocument pPacket = new CCommunicationDocument();
          pPacket["Packet"].AppendChild(pPacket.CreateElement("GetRegions"));
          CCommunicationDocument pResult = Send(CManager.m_pSession, pPacket, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

          if (pResult != null)
          {
            int iCount = 0;
            XmlElement pFound = null;
            XmlElement pOnly = null;
            // GetElementsByTagName also finds Region elements nested below direct children.
            // Matching compares the serialized XML text of the two values, not parsed numbers.
            foreach (XmlElement pElement in pResult["Packet"].GetElementsByTagName("Region"))
            {
              iCount++;
              pOnly = pElement;
              if (iRegion != null && pElement.GetAttribute("iRegion") == CXml.ObjToXml(iRegion))
                pFound = pElement;
            }

            // A stored region the server lacks is cleared; with none stored, the only region the
            // server offers is chosen.
            if (iRegion != null && pFound == null)
              iRegion = null;
            if (iRegion == null && iCount == 1)
              iRegion = CXml.XmlToObj(typeof(int), pOnly.GetAttribute("iRegion")) as ValueType;
            // The options file is saved only when the stored text actually changes.
            if (CXml.ObjToXml(iRegion) != COptions.m_pOptions["Options"]["Manager"].GetAttribute("iRegion"))
            {
              COptions.m_pOptions["Options"]["Manager"].SetAttribute("iRegion", CXml.ObjToXml(iRegion));
              COptions.SaveOptions();
            }
          }

          // The flag is set even when the request returned null, so a failed request is not
          // retried until the process restarts.
          m_bRegionVerified = true;
        }

        return CXml.XmlToObj(typeof(int), COptions.m_pOptions["Options"]["Manager"].GetAttribute("iRegion")) as ValueType;
      }
      catch (Exception pException)
      {
        string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }
      return null;
    }
  }

  public static string RegistryLanguage
  {
    get
    {
      string sMessage = null;
      try
      {

        // Checks the stored registry language against the server once per process. First, a stored
        // language the server does not return in a filtered GetLanguages is cleared and saved; a
        // null reply leaves it in place. Then, if no language is stored, the full list is asked
        // for, and a server with exactly one language has it adopted and saved. The flag is set
        // even when requests fail.
        if (!m_bRegistryLanguageVerified)
        {
          // verify registry language:
          if (CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sRegistryLanguage")) as string != null && !(CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sRegistryLanguage")) as string).Equals(""))
          {
            string sLanguage = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sRegistryLanguage")) as string;
            CCommunicationDocument pPacket = new CCommunicationDocument();
            pPacket["Packet"].AppendChild(pPacket.CreateElement("GetLanguages"));
            pPacket["Packet"]["GetLanguages"].SetAttribute("sLanguage", CXml.ObjToXml(sLanguage));

            CCommunicationDocument pResult = Send(CManager.m_pSession, pPacket, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            
            if (pResult != null && pResult["Packet"]["Language"] == null)
            {
              COptions.m_pOptions["Options"]["Manager"].SetAttribute("sRegistryLanguage", CXml.ObjToXml(null));
              COptions.SaveOptions();
            }
          } 
          
          if (CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sRegistryLanguage")) as string == null || (CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sRegistryLanguage")) as string).Equals(""))
          {
            CCommunicationDocument pPacket = new CCommunicationDocument();
            pPacket["Packet"].AppendChild(pPacket.CreateElement("GetLanguages"));

            CCommunicationDocument pResult = Send(CManager.m_pSession, pPacket, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            
            int iCount = 0;
            if (pResult != null)
            {
              for (XmlElement pLanguageElement = pResult["Packet"].FirstChild as XmlElement; pLanguageElement != null; pLanguageElement = pLanguageElement.NextSibling as XmlElement)
              {
                if (pLanguageElement.Name != "Language")
                  continue;

                iCount++;
              }
            }

            if (iCount == 1)
            {
              XmlElement pElement = pResult["Packet"]["Language"];
              // The single Language element must have an sLanguage attribute, or this throws and
              // the error is reported.
              string sLanguage = CXml.XmlToObj(typeof(string), pElement.Attributes["sLanguage"].Value) as string;
              COptions.m_pOptions["Options"]["Manager"].SetAttribute("sRegistryLanguage", CXml.ObjToXml(sLanguage));
              COptions.SaveOptions();
            }
          }

          m_bRegistryLanguageVerified = true;
        }

        return CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sRegistryLanguage")) as string;
        
      }
      catch (Exception pException)
      {
        sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }
      return null;
    }
  }

  /// <summary>
  /// Returns the module packet name mapped to an office by OnLicenseLoaded. An office that is not
  /// mapped returns "TS_InvalidModule" silently. Before any license has loaded the map is null, so
  /// the lookup throws, is reported, and also returns "TS_InvalidModule".
  /// </summary>
  public static string ModulesPacket(int iOffice)
  {
    string sMessage = null;
    try
    {
      string sPacket = m_pModulesPackets[iOffice] as string;
      if(sPacket != null && !sPacket.Equals(""))
        return sPacket;
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    return "TS_InvalidModule";
  }

  /// <summary>
  /// Builds a transaction id that is unique within the process: the workstation username (empty
  /// without a session), then 20 characters from CRandom.BigChars plus CRandom.Numbers, then the
  /// current tick count. The loop repeats until the id is not in m_pTransactionIds, and then
  /// records the id with its creation time. The mutex and table must exist before the first call,
  /// and the mutex is released on both the normal and the exception path.
  /// </summary>
  public static string GetTransactionId()
  {
    try
    {
      string sTransactionId = null;

      m_pTransactionIdMutex.WaitOne();

      while (true)
      {
        DateTime pTime = DateTime.Now;
        sTransactionId = (m_pSession == null ? "" : m_pSession.m_sComputerUsername) + CRandom.GetString(CRandom.BigChars + CRandom.Numbers, 20) + pTime.Ticks;
        if (m_pTransactionIds[sTransactionId] == null)
        {
          DateTime pDate = DateTime.Now;
          m_pTransactionIds[sTransactionId] = pDate;
          break;
        }
      }

      m_pTransactionIdMutex.ReleaseMutex();

      return sTransactionId;
    }
    catch (Exception pException)
    {
      m_pTransactionIdMutex.ReleaseMutex();
      throw pException;
    }
  }

  /// <summary>
  /// Ends the application through Die(true) when Windows signals that the user session is ending.
  /// </summary>
  public void OnSessionEnding(object that, Microsoft.Win32.SessionEndingEventArgs pEventArgs)
  {
    string sMessage = null;
    try
    {
      Die(true);
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Writes the unhandled exception's ToString text to debug output, to the file and to mail,
  /// without a dialog. Any failure while reporting is swallowed by the inner catch.
  /// </summary>
  public void OnUnhandledException(object that, UnhandledExceptionEventArgs pEventArgs)
  {
    string sMessage = null;
    try
    {
      try
      {
        string sException = "Unhandled exception: " + pEventArgs.ExceptionObject.ToString() + "\n\n";
        CDebug.Debug(sException);
        CDebug.Write(sException);
        CDebug.SendMail("Debug report", sException);
      }
      catch (Exception)
      {
      }
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Standard dispose pattern: ReleaseResources runs only for explicit disposal, and Dispose
  /// suppresses finalization afterwards.
  /// </summary>
  protected virtual void Dispose(bool bBool)
  {
    if (bBool)
    {
      ReleaseResources();
    }
  }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  private void ReleaseResources()
  {
    string sMessage = null;
    try
    {
      
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// The values are set explicitly, so they do not follow the declaration order: Running is 2 and
  /// StopPending is 3.
  /// </summary>
  public enum Status
  {
    Stopped = 0,
    StartPending = 1,
    StopPending = 3,
    Running = 2,
    Unknown = 4
  }

  /// <summary>
  /// Receives whether a mail was sent.
  /// </summary>
  public delegate void SendMailCallBack(bool bSuccessful);

  public partial class CMessageProcessor : CDebug.MessageProcessor
  {
    public CMessageProcessor()
    {
      try
      {
      }
      catch (Exception)
      {
      }
    }
    /// <summary>
    /// Packs the message, its type and the callback into a three-slot array for ShowInterface.
    /// Exceptions are swallowed, so a failed dialog never reaches CDebug's caller.
    /// </summary>
    public virtual void Show(string sMessage, int iType, CDebug.CallBack pCallBackFunction)
    {
      try
      {
        object[] aType = new object[3];
        aType[0] = sMessage;
        aType[1] = iType;
        aType[2] = pCallBackFunction;

        ShowInterface(aType);
      }
      catch (Exception)
      {
      }
    }
    
    public virtual void Show(string sMessage, int iType)
    {
      try
      {
        object[] aType = new object[3];
        aType[0] = sMessage;
        aType[1] = iType;
        aType[2] = null;

        ShowInterface(aType);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// The parameterized overload adds a sixth slot carrying aArguments; slots 3 and 4 hold the
    /// negative and positive callbacks, in that order.
    /// </summary>
    public virtual void Question(string sMessage, int iType, bool bDefault, CDebug.ParameterizedCallBack pNegativeCallBackFunction, CDebug.ParameterizedCallBack pPositiveCallBackFunction, object[] aArguments)
    {
      try
      {
        object[] aType = new object[6];
        aType[0] = sMessage;
        aType[1] = iType;
        aType[2] = bDefault;
        aType[3] = pNegativeCallBackFunction;
        aType[4] = pPositiveCallBackFunction;
        aType[5] = aArguments;

        QuestionInterface(aType);
      }
      catch (Exception)
      {
      }
    }
    
    public virtual void Question(string sMessage, int iType, bool bDefault, CDebug.CallBack pNegativeCallBackFunction, CDebug.CallBack pPositiveCallBackFunction)
    {
      try
      {
        object[] aType = new object[5];
        aType[0] = sMessage;
        aType[1] = iType;
        aType[2] = bDefault;
        aType[3] = pNegativeCallBackFunction;
        aType[4] = pPositiveCallBackFunction;
        QuestionInterface(aType);
      }
      catch (Exception)
      {
      }
    }
    
    /// <summary>
    /// Uses the same five-slot layout as the callback overload with both callbacks null, and
    /// returns QuestionInterface's answer directly. An exception gives false, which is the "no"
    /// answer for callers such as SetDisplay.
    /// </summary>
    public virtual bool Question(string sMessage, int iType, bool bDefault)
    {
      try
      {
        object[] aType = new object[5];
        aType[0] = sMessage;
        aType[1] = iType;
        aType[2] = bDefault;
        aType[3] = null;
        aType[4] = null;
        return QuestionInterface(aType);
      }
      catch (Exception)
      {
      }
      return false;
    }

    /// <summary>
    /// Writes a timestamped line to the console, with milliseconds padded to four digits. For
    /// example, 9:05:03 and 45 ms give "[09:05:03.0045] text". The time parts come from separate
    /// reads of DateTime.Now.
    /// </summary>
    public virtual void Debug(string sMessage)
    {
      object[] argsArray = new object[5];
      argsArray[0] = DateTime.Now.Hour ;
      argsArray[1] = DateTime.Now.Minute ;
      argsArray[2] = DateTime.Now.Second;
      argsArray[3] = DateTime.Now.Millisecond;
      argsArray[4] = sMessage;
      Console.WriteLine(String.Format("[{0:00}:{1:00}:{2:00}.{3:0000}] {4}", argsArray));
    }
  }

  /// <summary>
  /// Maps an office number (int) to its module packet name. It is rebuilt by OnLicenseLoaded and
  /// stays null until a license has loaded.
  /// </summary>
  public static Hashtable m_pModulesPackets;

  /// <summary>
  /// Sessions keyed by username: Login adds them and Logout removes them.
  /// </summary>
  public static readonly Dictionary<string, TSession> m_pSessions = new Dictionary<string, TSession>();

  /// <summary>
  /// Lazily loaded lookup tables: null means not loaded yet, or reset after a read error so the
  /// next call retries.
  /// </summary>
  public static Hashtable m_pCountries;
  public static Hashtable m_pLanguages;

  /// <summary>
  /// Guards m_pTransactionIds in GetTransactionId; the table maps each issued id to its creation
  /// time.
  /// </summary>
  public static Mutex m_pTransactionIdMutex;
  public static Hashtable m_pTransactionIds;
  public static System.Windows.Forms.Timer m_pTransactionIdsTimer;

  /// <summary>
  /// The singleton, set by the constructor or created on demand by Instance.
  /// </summary>
  public static CManager m_pInstance;
  public static Status m_iStatus;
  /// <summary>
  /// The current session, used by nearly every server request in this class.
  /// </summary>
  public static TSession m_pSession;

  public static string m_sAppFolder;
  /// <summary>
  /// The resolved executable path; it is also the resource file and the source of Version.
  /// </summary>
  public static string m_sAppExecutable;

  public static string m_sVersion;

  public XmlDocument m_pTouchKeypad;
  public XmlDocument m_pTouchKeyboard;

  /// <summary>
  /// Created in the constructor from embedded resources and used by PlayBeep and PlayError.
  /// </summary>
  public System.Media.SoundPlayer m_pBeepPlayer;
  public System.Media.SoundPlayer m_pErrorPlayer;
  
  /// <summary>
  /// Holds CDisplay objects, and Display casts each element to CDisplay.
  /// </summary>
  public ArrayList m_aDisplays;
  public ArrayList m_aScanners;

  public static string m_sLastError;

  public static int m_iSession;

  /// <summary>
  /// Default timeouts passed to Send for requests over the logged-in session; ServicePassword uses
  /// its own shorter values.
  /// </summary>
  public static int m_iTimeoutConnection = 10000;
  public static int m_iTimeoutSendHeaderAndContent = 300000;
  public static int m_iTimeoutReceiveOneBuffer = 300000;

  /// <summary>
  /// Cached BIC document, which stays null while the file is missing so that the load is attempted
  /// again.
  /// </summary>
  public static XmlDocument m_pBicCodes;
  public static Hashtable m_pPostNumbers;
  
  /// <summary>
  /// Set once the stored region or registry language has been checked against the server, so each
  /// check runs at most once per process.
  /// </summary>
  public static bool m_bRegionVerified;
  public static bool m_bRegistryLanguageVerified;
}
