using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Xml;
using System.Windows.Forms;

/// <summary>
/// Start-up and shut-down of the client: options, message processor, translator, splash and
/// progress windows, transaction ids, devices and events.
/// </summary>
internal partial class CManager
{
  /// <summary>
  /// Set by Initialize; Die releases only what was started.
  /// </summary>
  public static bool m_bProgressInitialized = false;
  public static bool m_bDying = false;
  public static Thread m_pLoaderThread;
  /// <summary>
  /// True while Main runs its message loop (Application.Run).
  /// </summary>
  public static bool m_bMessageLoop = false;

  /// <summary>
  /// Transaction ids older than this are dropped from m_pTransactionIds by m_pTransactionIdsTimer.
  /// </summary>
  public static int m_iTransactionIdLifetime = 60 * 60 * 1000;

  public void Initialize(String sAppFolder, bool bLoader, String sTitle, String sLanguage)
  {
    string sMessage = null;
    try
    {
      m_iStatus = Status.StartPending;
      CSystem.Target = Type.GetType("Mono.Runtime") != null ? CSystem.OS.Mono : CSystem.OS.Windows;

      // Message processor (debug file, dialogs on this thread) //
      CDebug.Initialize(sAppFolder + "/debug.txt");
      CMessageProcessor.m_pInvokeControl = new Control();
      IntPtr pHandle = CMessageProcessor.m_pInvokeControl.Handle;
      CDebug.m_pMessageProcessor = new CMessageProcessor();

      // Splash //
      if (bLoader)
      {
        m_pLoaderThread = new Thread(new ThreadStart(CWndLoader.CreateInstance));
        m_pLoaderThread.Name = "CWndLoader";
        m_pLoaderThread.SetApartmentState(ApartmentState.STA);
        m_pLoaderThread.IsBackground = true;
        m_pLoaderThread.Start();
        // Wait for the handle; the static wrappers drop calls made before it exists //
        for (int i = 0; i < 200; i++)
        {
          if (CWndLoader.m_pInstance != null && CWndLoader.m_pInstance.m_bHandle)
            break;
          Thread.Sleep(50);
        }
        CWndLoader.Show();
        CWndLoader.SetTitle(sTitle != null && !sTitle.Equals("") ? sTitle : "TS Manager " + Version());
        CWndLoader.SetDescription("Nalaganje nastavitev");
      }

      // Options //
      COptions.m_sOptionsFile = sAppFolder + "/WellaRix.xml";
      string sOptionsError = null;
      try
      {
        COptions.LoadOptions();
      }
      catch (Exception pException)
      {
        // A corrupt file is reported and left on disk; the program runs on defaults //
        sOptionsError = pException.Message;
      }
      if (COptions.m_pOptions == null || COptions.m_pOptions["Options"] == null)
      {
        COptions.m_pOptions = new XmlDocument();
        COptions.m_pOptions.AppendChild(COptions.m_pOptions.CreateXmlDeclaration("1.0", "utf-8", null));
        COptions.m_pOptions.AppendChild(COptions.m_pOptions.CreateElement("Options"));
      }
      if (sOptionsError == null)
        AddOptions();
      else
        AddOptionElements();

      // Translator //
      if (bLoader)
        CWndLoader.SetDescription("Nalaganje prevodov");
      string sApplicationLanguage = sLanguage;
      if (sApplicationLanguage == null || sApplicationLanguage.Equals(""))
        sApplicationLanguage = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sLanguage")) as string;
      CTranslator.Initialize(sAppFolder + "/packets/Translations.xml", sApplicationLanguage);
      if (bLoader)
        CWndLoader.SetDescription(CTranslator.Translate("Manager_LOADERSTART", "Zagon programa"));

      // Progress window //
      CWndProgress.Initialize();
      m_bProgressInitialized = true;

      // Transaction ids //
      m_pTransactionIdMutex = new Mutex();
      m_pTransactionIds = new Hashtable();
      m_pTransactionIdsTimer = new System.Windows.Forms.Timer();
      m_pTransactionIdsTimer.Interval = 60 * 1000;
      m_pTransactionIdsTimer.Tick += new EventHandler(OnTransactionIdsTimer);
      m_pTransactionIdsTimer.Enabled = true;

      // Devices //
      if (bLoader)
        CWndLoader.SetDescription(CTranslator.Translate("Manager_LOADERDEVICES", "Priklop naprav"));
      m_aScanners = new ArrayList();
      m_aDisplays = new ArrayList();
      InitializeDisplays();

      // Events //
      Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(OnSessionEnding);
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
      CLicense.LoadLicense += new CLicense.LicenseEventHandler(OnLoadLicense);
      CLicense.LicenseError += new EventHandler(OnLicenseError);
      CLicense.LicenseLoaded += new EventHandler(OnLicenseLoaded);
      CLicense.BeforeAutoUpdateLicense += new CancelEventHandler(OnBeforeAutoUpdateLicense);

      m_iStatus = Status.Running;

      if (bLoader)
      {
        CWndLoader.Die();
        // Under Mono the loader thread's quit message reaches this thread's queue: take it here,
        // before it can end the main message loop.
        Application.DoEvents();
      }

      if (sOptionsError != null)
        CDebug.Show(sOptionsError, CDebug.Error);
    }
    catch (Exception pException)
    {
      if (bLoader)
        CWndLoader.Die();
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Closes the open customer displays and opens every enabled Options/Displays/Display again
  /// into m_aDisplays. A display that cannot be opened is reported and left out.
  /// </summary>
  public void InitializeDisplays()
  {
    string sMessage = null;
    try
    {
      if (m_aDisplays == null)
        m_aDisplays = new ArrayList();
      for (int i = 0; i < m_aDisplays.Count; i++)
        (m_aDisplays[i] as CDisplay).Die();
      m_aDisplays.Clear();

      for (XmlElement pDisplayElement = COptions.m_pOptions["Options"]["Displays"].FirstChild as XmlElement; pDisplayElement != null; pDisplayElement = pDisplayElement.NextSibling as XmlElement)
      {
        if (pDisplayElement.Name != "Display")
          continue;
        if (!(CXml.XmlToObj(typeof(bool), pDisplayElement.GetAttribute("bEnabled")) is bool) || !(bool)CXml.XmlToObj(typeof(bool), pDisplayElement.GetAttribute("bEnabled")))
          continue;

        CDisplay pDisplay = new CDisplay();
        if (pDisplay.Initialize(pDisplayElement))
          m_aDisplays.Add(pDisplay);
        else
        {
          CDebug.Write("CManager::InitializeDisplays: " + pDisplay.m_sLastError);
          CDebug.Show(CTranslator.Translate("Manager_DISPLAYERROR", "Napaka pri priklopu prikazovalnika.") + " [" + pDisplay.m_sLastError + "]", CDebug.Error);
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
  /// Drops transaction ids older than m_iTransactionIdLifetime.
  /// </summary>
  public void OnTransactionIdsTimer(object pSender, EventArgs pEventArgs)
  {
    string sMessage = null;
    bool bLocked = false;
    try
    {
      m_pTransactionIdMutex.WaitOne();
      bLocked = true;
      DateTime pLimit = DateTime.Now.AddMilliseconds(-m_iTransactionIdLifetime);
      ArrayList aOld = new ArrayList();
      foreach (DictionaryEntry pEntry in m_pTransactionIds)
      {
        if ((DateTime)pEntry.Value < pLimit)
          aOld.Add(pEntry.Key);
      }
      for (int i = 0; i < aOld.Count; i++)
        m_pTransactionIds.Remove(aOld[i]);
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
    }
    finally
    {
      if (bLocked)
        m_pTransactionIdMutex.ReleaseMutex();
    }
  }

  /// <summary>
  /// Creates every Options element that the program reads without a null check, and the
  /// defaults of Options/Manager; saves the file when anything was added.
  /// </summary>
  public static void AddOptions()
  {
    string sMessage = null;
    try
    {
      if (COptions.m_pOptions == null)
      {
        COptions.m_pOptions = new XmlDocument();
        COptions.m_pOptions.AppendChild(COptions.m_pOptions.CreateXmlDeclaration("1.0", "utf-8", null));
      }
      if (COptions.m_pOptions["Options"] == null)
        COptions.m_pOptions.AppendChild(COptions.m_pOptions.CreateElement("Options"));

      if (AddOptionElements())
        COptions.SaveOptions();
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

  private static readonly string[] m_aOptionElements = new string[]
  {
    "Manager",
    "Displays",
    "Printers",
    "CashDrawer",
    "Cashier/Languages",
    "Documents/BookReceipts",
    "Documents/BookTSt",
    "DocBox/Ujp",
    "DocBox/HalcomFile",
    "DocBox/PanteonFile",
    "DocBox/PanteonRacFile",
    "DocForward",
    "CarpeDiem/Storages",
    "AccessControl/Gantner",
    "AccessControl/Metra",
    "ExportBalances",
    "ExportCashiers",
    "GisPrestige/Offices",
    "KSPrestige",
    "LoyaltESystem",
    "Moneta",
    "RelaxPrestige",
    "MailTemplates",
    "SendMail",
    "PriceLists/PriceListsTitles",
    "PriceLists/ValuesTitles",
    "Reception/HisUnikum",
    "Reception/Ros",
    "PageAcceptance",
    "PageDeferred",
    "PageDocuments",
    "PageOrders",
    "PagePartners/Print",
    "PageTouchMenus",
    "WndAddAcceptance",
    "WndAddCashBalance/Titles",
    "WndAddFlatRateRedemption",
    "WndAddInventory",
    "WndAddItem/DeclarationTemplates",
    "WndAddPacket",
    "WndAddPackingList",
    "WndAddPartner",
    "WndAddPriceAction",
    "WndDocuments",
    "WndItems",
    "WndMultiInput",
    "WndNormatives/Positions/Normal",
    "WndNormatives/Positions/FullScreen",
    "WndPartners",
    "WndPayment",
    "WndPaymentTerm",
    "WndPrintPreview",
    "WndRpsPartners",
    "WndSendMail",
    "WndUpdateDocument",
  };

  /// <summary>
  /// Adds the missing elements and Manager defaults in memory; true when anything was added.
  /// </summary>
  private static bool AddOptionElements()
  {
    bool bChanged = false;
    XmlElement pOptions = COptions.m_pOptions["Options"];
    for (int i = 0; i < m_aOptionElements.Length; i++)
    {
      XmlElement pParent = pOptions;
      string[] aPath = m_aOptionElements[i].Split('/');
      for (int j = 0; j < aPath.Length; j++)
      {
        XmlElement pChild = pParent[aPath[j]];
        if (pChild == null)
        {
          pChild = COptions.m_pOptions.CreateElement(aPath[j]);
          pParent.AppendChild(pChild);
          bChanged = true;
        }
        pParent = pChild;
      }
    }

    // Manager defaults, only where the attribute is absent //
    XmlElement pManager = pOptions["Manager"];
    string[,] aDefaults = new string[,]
    {
      { "sServiceAddress", "http://127.0.0.1:20000" },
      { "sAlternateServiceAddress", "" },
      { "sProxyAppKey", "" },
      { "sUsername", "" },
      { "sPassword", "" },
      { "sLanguage", "SL" },
      { "sRegistryLanguage", "" },
      { "bRememberLogin", CXml.ObjToXml(false) },
      { "sRememberedUsername", "" },
      { "sRememberedPassword", "" },
    };
    for (int i = 0; i < aDefaults.GetLength(0); i++)
    {
      if (!pManager.HasAttribute(aDefaults[i, 0]))
      {
        pManager.SetAttribute(aDefaults[i, 0], aDefaults[i, 1]);
        bChanged = true;
      }
    }
    return bChanged;
  }

  /// <summary>
  /// Shuts the client down. bExit: also ends the application (message loops and process);
  /// otherwise only devices, timers and the helper windows' threads are released.
  /// </summary>
  public static void Die(bool bExit)
  {
    string sMessage = null;
    try
    {
      if (m_bDying)
        return;
      m_bDying = bExit;
      m_iStatus = Status.StopPending;
      // Mono keeps one MessageLoop flag for all threads, cleared when any loop (a dialog's, a helper
      // window's) ends, so Main's own loop is known from m_bMessageLoop.
      bool bMessageLoop = Application.MessageLoop || m_bMessageLoop;

      try
      {
        Microsoft.Win32.SystemEvents.SessionEnding -= new Microsoft.Win32.SessionEndingEventHandler(Instance.OnSessionEnding);
      }
      catch (Exception)
      {
      }

      if (m_pTransactionIdsTimer != null)
        m_pTransactionIdsTimer.Enabled = false;

      // Devices //
      if (m_pInstance != null && m_pInstance.m_aDisplays != null)
      {
        for (int i = 0; i < m_pInstance.m_aDisplays.Count; i++)
        {
          try
          {
            (m_pInstance.m_aDisplays[i] as CDisplay).Die();
          }
          catch (Exception pException)
          {
            CDebug.Debug(pException.Message);
          }
        }
        m_pInstance.m_aDisplays.Clear();
      }

      // Helper windows run their own message loops //
      if (CWndLoader.m_pInstance != null)
        CWndLoader.Die();
      if (m_bProgressInitialized)
      {
        CWndProgress.Die();
        m_bProgressInitialized = false;
      }

      if (m_pInstance != null)
        m_pInstance.Dispose();

      m_iStatus = Status.Stopped;

      if (bExit)
      {
        if (bMessageLoop)
          Application.Exit();
        else
        {
          Application.Exit();
          Environment.Exit(0);
        }
      }
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
    }
  }

  public partial class CMessageProcessor
  {
    /// <summary>
    /// Created on the UI thread by Initialize; dialogs asked for from other threads are shown
    /// through it on the UI thread.
    /// </summary>
    public static Control m_pInvokeControl;

    public delegate void ShowInterfaceDelegate(object[] aArguments);
    public delegate bool QuestionInterfaceDelegate(object[] aArguments);

    private static string Caption(int iType)
    {
      if (iType == CDebug.Error)
        return "TS Manager - " + CTranslator.Translate("Manager_CAPTIONERROR", "Napaka");
      if (iType == CDebug.Warning)
        return "TS Manager - " + CTranslator.Translate("Manager_CAPTIONWARNING", "Opozorilo");
      return "TS Manager";
    }

    private static MessageBoxIcon Icon(int iType, bool bQuestion)
    {
      if (iType == CDebug.Error)
        return MessageBoxIcon.Error;
      if (iType == CDebug.Warning)
        return MessageBoxIcon.Warning;
      return bQuestion ? MessageBoxIcon.Question : MessageBoxIcon.Information;
    }

    /// <summary>
    /// The active form of the UI thread, as the owner of the dialog (null when none).
    /// </summary>
    private static IWin32Window Owner()
    {
      try
      {
        Form pForm = Form.ActiveForm;
        if (pForm != null && !pForm.InvokeRequired && pForm.Visible)
          return pForm;
      }
      catch (Exception)
      {
      }
      return null;
    }

    /// <summary>
    /// The control that has the keyboard, the innermost active control of the form of the UI
    /// thread that holds the focus (null when none).
    /// </summary>
    private static Control Focused()
    {
      foreach (Form pForm in Application.OpenForms)
      {
        if (pForm.InvokeRequired || !pForm.ContainsFocus)
          continue;
        Control pActive = pForm;
        while (pActive is ContainerControl && ((ContainerControl)pActive).ActiveControl != null)
          pActive = ((ContainerControl)pActive).ActiveControl;
        return pActive;
      }
      return null;
    }

    /// <summary>
    /// Mono gives the keyboard to no window when a box closes: the control that had it before the
    /// box gets it back, with its form.
    /// </summary>
    private static void Refocus(Control pFocused)
    {
      if (pFocused == null || pFocused.IsDisposed || !pFocused.CanFocus)
        return;
      pFocused.FindForm().Activate();
      pFocused.Focus();
    }

    /// <summary>
    /// aArguments: message, type (CDebug.Error/Warning/Notice), CDebug.CallBack run after the
    /// dialog is closed (or null).
    /// </summary>
    public void ShowInterface(object[] aArguments)
    {
      if (m_pInvokeControl != null && m_pInvokeControl.IsHandleCreated && m_pInvokeControl.InvokeRequired)
      {
        m_pInvokeControl.Invoke(new ShowInterfaceDelegate(ShowInterface), new object[] { aArguments });
        return;
      }
      string sMessage = aArguments[0] as string;
      int iType = aArguments[1] is int ? (int)aArguments[1] : CDebug.Notice;
      CDebug.CallBack pCallBack = aArguments.Length > 2 ? aArguments[2] as CDebug.CallBack : null;

      IWin32Window pOwner = Owner();
      Control pFocused = Focused();
      if (pOwner != null)
        MessageBox.Show(pOwner, sMessage, Caption(iType), MessageBoxButtons.OK, Icon(iType, false));
      else
        MessageBox.Show(sMessage, Caption(iType), MessageBoxButtons.OK, Icon(iType, false));
      Refocus(pFocused);

      if (pCallBack != null)
        pCallBack();
    }

    /// <summary>
    /// aArguments: message, type, default answer, negative and positive callbacks
    /// (CDebug.CallBack, or CDebug.ParameterizedCallBack with a sixth slot holding their
    /// arguments). Returns true for "yes".
    /// </summary>
    public bool QuestionInterface(object[] aArguments)
    {
      if (m_pInvokeControl != null && m_pInvokeControl.IsHandleCreated && m_pInvokeControl.InvokeRequired)
        return (bool)m_pInvokeControl.Invoke(new QuestionInterfaceDelegate(QuestionInterface), new object[] { aArguments });

      string sMessage = aArguments[0] as string;
      int iType = aArguments[1] is int ? (int)aArguments[1] : CDebug.Notice;
      bool bDefault = aArguments[2] is bool ? (bool)aArguments[2] : true;
      MessageBoxDefaultButton iDefaultButton = bDefault ? MessageBoxDefaultButton.Button1 : MessageBoxDefaultButton.Button2;

      DialogResult iResult;
      IWin32Window pOwner = Owner();
      Control pFocused = Focused();
      if (pOwner != null)
        iResult = MessageBox.Show(pOwner, sMessage, Caption(iType), MessageBoxButtons.YesNo, Icon(iType, true), iDefaultButton);
      else
        iResult = MessageBox.Show(sMessage, Caption(iType), MessageBoxButtons.YesNo, Icon(iType, true), iDefaultButton);
      Refocus(pFocused);
      bool bYes = iResult == DialogResult.Yes;

      if (aArguments.Length >= 6)
      {
        object[] aCallBackArguments = aArguments[5] as object[];
        CDebug.ParameterizedCallBack pCallBack = (bYes ? aArguments[4] : aArguments[3]) as CDebug.ParameterizedCallBack;
        if (pCallBack != null)
          pCallBack(aCallBackArguments);
      }
      else if (aArguments.Length >= 5)
      {
        CDebug.CallBack pCallBack = (bYes ? aArguments[4] : aArguments[3]) as CDebug.CallBack;
        if (pCallBack != null)
          pCallBack();
      }
      return bYes;
    }
  }
}
