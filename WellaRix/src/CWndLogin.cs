/*
 * Shows the single login dialog, whose layout is built from table markup in a CPanel; the
 * username, password, remember-login and optional touch keyboard controls are placed into the
 * markup cells by id. Enter runs Submit, which passes the service credentials stored in COptions
 * and the typed local credentials to CManager.CreateSession. If a session comes back, Submit saves
 * or clears the remembered login and closes the dialog with OK. Typing the service user's name
 * requests an activation code from the service and shows it in a hidden row. The options and PIN
 * shortcuts are handled in OnSubmit, and the PIN path calls CManager.Die after a successful
 * activation.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml;

internal partial class CWndLogin : CWindow
{
  /// <summary>
  /// Prefix of every translation key used by this window.
  /// </summary>
  private const string __WINDOW__ = "WndLogin";

  /// <summary>
  /// Single shared instance: the constructor sets it, and Instance creates one only while it is
  /// still null.
  /// </summary>
  public static CWndLogin m_pInstance;

  /// <summary>
  /// Result of the last Submit; null when CreateSession returned null.
  /// </summary>
  public TSession m_pSession;

  public CPanel m_pLayout;

  public CTextBox m_pUsername;

  public CTextBox m_pActivationCode;

  public CTextBox m_pPassword;

  public CTouchKeyboard m_pTouchKeyboard;

  /// <summary>
  /// Holds the three shortcut buttons in creation order: options, PIN, then login.
  /// </summary>
  public ArrayList m_aShortcuts;

  public CCheckBox m_pRememberLogin;

  public CButton m_pOptions;

  public CButton m_pPin;


  public CWndLogin()
    : base()
	{
    bool bDispose = false;

    try
    {
      // A second construction while an instance exists returns before any control is built,
      // leaving that object empty and not registered.
      if(m_pInstance != null)
      {
        bDispose = true;
        return;
      }
      m_pInstance = this;

      // Initialize form //
      Size								= new Size(300, 220);
      Text								= "TS Manager" + " " + CManager.Version() + " - " + CTranslator.Translate(__WINDOW__ + "_" + "4A2F6184", "Prijava");
      Closed							+= new EventHandler(OnClosed);
      // KeyPreview lets OnKeyDown see Enter and Escape even while a text box has focus.
      KeyPreview          = true;
      BackColor			    = Color.White;
      StartPosition				= FormStartPosition.CenterScreen;
      MinimizeBox					= false;
      MaximizeBox					= false;
      this.KeyDown				+= new KeyEventHandler(OnKeyDown);
      Load								+= new EventHandler(OnLoad);
      Shown							  += new EventHandler(OnShown);

      // Layout //
      m_pLayout						= new CPanel();
		  // Each td with an id is a slot that is later filled through m_pLayout[id]. The
		  // activation code row starts hidden by display: none and is toggled in OnValueChanged,
		  // and the grey bottom row hosts the shortcut bar.
		  m_pLayout.Initialize("<table><tr height=\"*\"><td width=\"*\"><table cellspacing=\"2px\"><tr height=\"20px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate(__WINDOW__ + "_" + "USERNAME", "Uporabniško ime")) +
        "</td><td id=\"sUsername\" width=\"150px\"></td></tr><tr height=\"20px\" id=\"pActivationCodeContainer\" style=\"display: none\"><td width=\"150px\">" + CTranslator.Translate(__WINDOW__ + "_" + "50FEC5B7", "Aktivacijska koda") +
        "</td><td id=\"sActivationCode\" width=\"150px\"></td></tr><tr height=\"26px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate(__WINDOW__ + "_" + "PASSWORD", "Geslo")) +
        "</td><td id=\"sPassword\" width=\"150px\"></td></tr><tr height=\"20px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate(__WINDOW__ + "_" + "4D948E08", "Zapomni si geslo")) +
        "</td><td width=\"150px\" id=\"pRememberLogin\"></td></tr><tr height=\"*\"><td width=\"*\" id=\"pTouchKeyboard\"></td></tr></table></td></tr>" +
        "<tr height=\"30px\" id=\"pStatus\"><td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\"><table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td></tr></table></td></tr></table>");
      Controls.Add(m_pLayout);

      CPanel pShortcuts = new CPanel();
      // The shortcut bar splits into a stretching left cell and a fixed 100px right cell.
      pShortcuts.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcutsLeft\"></td><td width=\"100px\" id=\"pShortcutsRight\"></td></tr></table>");
      m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

      m_aShortcuts = new ArrayList();
      FlowLayoutPanel pFlowPanelLeft = new FlowLayoutPanel();
      pFlowPanelLeft.Dock = DockStyle.Fill;
      pShortcuts["pShortcutsLeft"].Controls.Add(pFlowPanelLeft);
      FlowLayoutPanel pFlowPanelRight = new FlowLayoutPanel();
      pFlowPanelRight.Dock = DockStyle.Fill;
      // Right-to-left flow keeps the login button against the right edge.
      pFlowPanelRight.FlowDirection = FlowDirection.RightToLeft;
      pShortcuts["pShortcutsRight"].Controls.Add(pFlowPanelRight);

      m_pOptions = AddShortcutButton(pFlowPanelLeft, null, CTranslator.Translate(__WINDOW__ + "_" + "4C770462", "nastavitve"));
      m_aShortcuts.Add(m_pOptions);
      m_pPin = AddShortcutButton(pFlowPanelLeft, null, CTranslator.Translate(__WINDOW__ + "_" + "5665E2DC", "vnesi PIN"));
      m_aShortcuts.Add(m_pPin);

      // The login button is the only shortcut given a key, and it is kept only in m_aShortcuts,
      // not in a field of its own.
      m_aShortcuts.Add(AddShortcutButton(pFlowPanelRight, Keys.Return, CTranslator.Translate(__WINDOW__ + "_" + "4BBF21A4", "prijava")));

      // Username //
      m_pUsername						= new CTextBox(typeof(String));
      // Typed names arrive lower-cased in OnValueChanged and Submit; ValueChanged here drives the
      // activation code lookup.
      m_pUsername.CharacterCasing     = CharacterCasing.Lower;
      m_pUsername.ValueChanged			+= new EventHandler(OnValueChanged);
      m_pLayout["sUsername"].Controls.Add(m_pUsername);

      // Activation code //
      m_pActivationCode						= new CTextBox(typeof(String));
      // The activation code is shown for reading only and is skipped by Tab.
      m_pActivationCode.TabStop				= false;
      m_pActivationCode.ReadOnly				= true;
      m_pLayout["sActivationCode"].Controls.Add(m_pActivationCode);

      // Password //
      m_pPassword						= new CTextBox(typeof(String));
      m_pPassword.PasswordChar				= '•';
      // The password is lower-cased as it is typed, so mixed-case passwords are entered in lower
      // case.
      m_pPassword.CharacterCasing		= CharacterCasing.Lower;
      m_pPassword.Font				    = new Font("Arial", 16, FontStyle.Bold, GraphicsUnit.Pixel);
      m_pLayout["sPassword"].Controls.Add(m_pPassword);

      // Remember login //
      m_pRememberLogin					= new CCheckBox();
      m_pRememberLogin.ValueChanged		+= new EventHandler(OnValueChanged);
      m_pLayout["pRememberLogin"].Controls.Add(m_pRememberLogin);

      // Touch Keyboard //
      if(CManager.Instance.m_pTouchKeyboard != null)
      {
        m_pTouchKeyboard					= new CTouchKeyboard(CManager.Instance.m_pTouchKeyboard["TouchKeyboard"]);
        m_pLayout["pTouchKeyboard"].Controls.Add(m_pTouchKeyboard);
      }
      bDispose = true;
    }
    catch(Exception eException)
    {
      string sException = eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
      bDispose = true;
    }
    finally
    {
      if(!bDispose)
        base.Dispose(true);
    }
  }


  void fn()
  {
    try
    {
    }
    catch(Exception eException)
    {
      string sException = eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }


  public static CWndLogin Instance
  {
    get
    {
      try
      {
        // Created on first access; later calls return the same form.
        if(m_pInstance == null)
          m_pInstance	= new CWndLogin();
      }
      catch(Exception eException)
      {
        string sException = eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sException);
        CDebug.Write(sException);
        CDebug.SendMail("Debug report", sException);
        CDebug.Show(sException, CDebug.Error);
      }

      return m_pInstance;
    }
  }


  public void Submit()
  {
    try
    {
      // Login uses two credential pairs: the service address, username and password stored under
      // Options/Manager, and the local username and password typed here.
      string sServiceAddress			= CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sServiceAddress")) as String;
      string sUsername					= CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sUsername")) as String;
      string sPassword					= CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sPassword")) as String;

      string sLocalUsername			  = m_pUsername.m_pValue as String;
      string sLocalPassword			  = m_pPassword.m_pValue as String;

      // Show progress //
      CWndProgress.Show(1000);
      CWndProgress.SetDescription(CTranslator.Translate(__WINDOW__ + "_" + "5489D2CF", "Poteka prijava v program."));

      // Create session //
      m_pSession						= CManager.CreateSession(sServiceAddress, sUsername, sPassword, sLocalUsername, sLocalPassword, true);

      // Hide progress //
      CWndProgress.Hide();

      // A null session leaves DialogResult unset, so the dialog stays open for another try.
      if(m_pSession == null)
        return;

      // When checked, the flag and the typed credentials are stored, except for the service user:
      // if the service user logs in with the box checked, nothing is written and earlier stored
      // values remain. When unchecked, all three are cleared and saved.
      if(m_pRememberLogin.Checked)
      {
        // Do not remember service login //
        if(sLocalUsername != CCommon.SERVICEUSER_USERNAME)
        {
          // Options //
          COptions.m_pOptions["Options"]["Manager"].SetAttribute("bRememberLogin", CXml.ObjToXml(true));
          COptions.m_pOptions["Options"]["Manager"].SetAttribute("sRememberedUsername", CXml.ObjToXml(sLocalUsername));
          COptions.m_pOptions["Options"]["Manager"].SetAttribute("sRememberedPassword", CXml.ObjToXml(sLocalPassword));
          COptions.SaveOptions();
        }
      }
      else
      {
        // Options //
        COptions.m_pOptions["Options"]["Manager"].SetAttribute("bRememberLogin", CXml.ObjToXml(false));
        COptions.m_pOptions["Options"]["Manager"].SetAttribute("sRememberedUsername", CXml.ObjToXml(null));
        COptions.m_pOptions["Options"]["Manager"].SetAttribute("sRememberedPassword", CXml.ObjToXml(null));
        COptions.SaveOptions();
      }

      // Setting DialogResult on a modal form closes it with OK once this handler returns.
      DialogResult					= DialogResult.OK;

      // Flush temporary service login only //
      if(sLocalUsername == CCommon.SERVICEUSER_USERNAME)
      {
        m_pUsername.m_pValue			= null;
        m_pActivationCode.m_pValue		= null;
        m_pPassword.m_pValue			= null;
      }
    }
    catch(Exception eException)
    {
      string sException = eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }


  public void InitializeScreen()
  {
    try
    {
      // The PIN shortcut is visible only while the stored service username or service password is
      // missing or empty; once both are set, it is hidden.
      if(CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sUsername")) as String == null || (CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sUsername")) as String).Equals("") ||
        CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sPassword")) as String == null || (CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sPassword")) as String).Equals(""))
      {
        m_pPin.Visible = true;
      }
      else
      {
        m_pPin.Visible = false;
      }
    }
    catch(Exception eException)
    {
      string sException = eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }


  public void OnKeyDown(System.Object oSender, KeyEventArgs eEvent)
  {
    string sException;

    try
    {
      // Enter runs Submit and Escape closes with Cancel; Handled keeps the key from also reaching
      // the focused control.
      switch(eEvent.KeyCode)
      {
        case Keys.Enter:
          Submit();
          eEvent.Handled = true;
          break;
        case Keys.Escape:
          DialogResult	= DialogResult.Cancel;
          eEvent.Handled = true;
          break;
      }
    }
    catch(Exception eException)
    {
      sException = eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }


  public void OnClosed(object oSender, EventArgs eEvent)
  {
    string sException;

    try
    {
    }
    catch(Exception eException)
    {
      sException = eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }


  public void OnShown(object oSender, EventArgs eEvent)
  {
    string sException;

    try
    {
      // Switching TopMost on and off pulls the window to the front without leaving it permanently
      // on top; focus then goes to the username box.
      TopMost						= true;
      TopMost						= false;
      Activate();

      m_pUsername.Focus();
    }
    catch(Exception eException)
    {
      sException					= eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }


  public void OnValueChanged(object oSender, EventArgs eEvent)
  {
    string sException;
    TSession pSession;
    CCommunicationDocument pCommunicationDocument;
    CCommunicationDocument pRequestDocument;

    try
    {
      if(oSender == m_pRememberLogin)
      {
        // Unticking clears and saves the stored login at once, while ticking stores nothing until
        // a Submit succeeds.
        if(!m_pRememberLogin.Checked)
        {
          COptions.m_pOptions["Options"]["Manager"].SetAttribute("bRememberLogin", CXml.ObjToXml(false));
          COptions.m_pOptions["Options"]["Manager"].SetAttribute("sRememberedUsername", CXml.ObjToXml(null));
          COptions.m_pOptions["Options"]["Manager"].SetAttribute("sRememberedPassword", CXml.ObjToXml(null));
          COptions.SaveOptions();
        }
      }
      else if(oSender == m_pUsername)
      {
        string sLocalUserame			= m_pUsername.m_pValue as String;

        // Activation code //
        if(sLocalUserame == CCommon.SERVICEUSER_USERNAME)
        {
          // This temporary session carries only the service address and proxy app key, and is used
          // for this single GetActivationCode request.
          pSession				        = new TSession();
          pSession.m_sAddress		  = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sServiceAddress")) as String;
          pSession.m_sProxyAppKey	= CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sProxyAppKey")) as String;

          pRequestDocument						      = new CCommunicationDocument();
          pRequestDocument["Packet"].AppendChild(pRequestDocument.CreateElement("GetActivationCode"));

		      pCommunicationDocument						  = CManager.Send(pSession, pRequestDocument, 5000, 10000, 10000, false, false, false, false) as CCommunicationDocument;
		      // If the primary address returns no document, one retry goes to the alternate
		      // address when it is configured and non-empty. Otherwise, or if the retry also
		      // fails, CManager.m_sLastError is shown and the row stays as it was.
		      if(pCommunicationDocument == null)
		      {
            String sAlternateServiceAddress = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sAlternateServiceAddress")) as String;
            if(sAlternateServiceAddress != null && !sAlternateServiceAddress.Equals(""))
            {
              pSession.m_sAddress = sAlternateServiceAddress;
              pCommunicationDocument = CManager.Send(pSession, pRequestDocument, 5000, 10000, 10000, false, false, false, false) as CCommunicationDocument;
              if(pCommunicationDocument == null)
              {
                CDebug.Show(CManager.m_sLastError, CDebug.Error);
                return;
              }
            }
            else
            {
			        CDebug.Show(CManager.m_sLastError, CDebug.Error);
              return;
            }
		      }

		      // A reply without Packet or ActivationCode is ignored without any message.
		      if(pCommunicationDocument == null || pCommunicationDocument["Packet"] == null || pCommunicationDocument["Packet"]["ActivationCode"] == null)
			      return;

		      XmlElement pActivationCode		= pCommunicationDocument["Packet"]["ActivationCode"];
          // If the sActivationCode attribute is missing, the attribute indexer yields null and
          // reading Value throws, which the catch below reports.
          String sActivationCode = CXml.XmlToObj(typeof(String), pActivationCode.Attributes["sActivationCode"].Value) as String;

          m_pActivationCode.m_pValue = sActivationCode;

          LockWindowUpdate();
          m_pLayout["pActivationCodeContainer"].m_bVisible = true;
          UnLockWindowUpdate();
        }
        else
        {
          m_pActivationCode.m_pValue = null;

          LockWindowUpdate();
          m_pLayout["pActivationCodeContainer"].m_bVisible = false;
          UnLockWindowUpdate();
        }
      }
    }
    catch(Exception eException)
    {
      sException = eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }


  public override void OnSubmit(object oSender, EventArgs eEvent)
  {
    string sException;

    try
    {
      // Handles the options and PIN shortcuts. Every other sender, and these two once they finish,
      // fall through to base.OnSubmit; the exceptions are a refused service password and a
      // successful PIN activation, which return first.
      if(oSender == m_pOptions)
      {
        // Options open only when CManager.ServicePassword returns true; otherwise nothing else
        // runs, not even base.OnSubmit.
        if(!CManager.ServicePassword())
          return;

        CWndLoginOptions.Instance.ShowDialog();
      }
      else if(oSender == m_pPin)
      {
        // CWndInput is shared, so SetDefaults runs first and each needed setting is assigned after
        // it; the value is cleared so an earlier entry is not offered again.
        CWndInput.Instance.SetDefaults();
        CWndInput.Instance.m_bEnterSubmit				= true;
        CWndInput.Instance.m_pType						= typeof(string);
        CWndInput.Instance.m_bMultiLine					= false;
        CWndInput.Instance.m_pValue						= null;
        CWndInput.Instance.m_sDescription				= CTranslator.Translate(__WINDOW__ + "_" + "5665E4D1", "Vnesite PIN.");
        CWndInput.Instance.m_bCapsLock					= false;

        if(CWndInput.Instance.ShowDialog() != DialogResult.OK)
          return;

        string sPin = CWndInput.Instance.m_pValue as string;
        // A null or empty PIN is rejected before any activation attempt.
        if(sPin == null || sPin.Equals(""))
        {
          CDebug.Show(CTranslator.Translate(__WINDOW__ + "_" + "5665E57E", "Pin ni vnešen."), CDebug.Error);
          return;
        }

        CWndProgress.Show(0);
        CWndProgress.SetDescription(CTranslator.Translate(__WINDOW__ + "_" + "5665FC6F", "Poteka aktivacija naprave."));
        // On success the PIN shortcut's visibility is refreshed, a notice is shown and
        // CManager.Die(true) is called, returning before base.OnSubmit. On failure the progress is
        // hidden and handling continues to base.OnSubmit.
        if(CManager.Instance.ActivatePin(sPin))
        {
          InitializeScreen();
          CDebug.Show(CTranslator.Translate(__WINDOW__ + "_" + "566708A5", "Naprava je uspešno aktivirana. Potreben je ponoven zagon programa."), CDebug.Notice);
          CManager.Die(true);
          return;
        }
        else
        {
          CWndProgress.Hide();
        }
      }

      base.OnSubmit(oSender, eEvent);
    }
    catch(Exception eException)
    {
      sException = eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }


  protected override void Dispose(bool bDisposing)
  {
    // With bDisposing true, fn runs first and base.Dispose(true) follows in finally, so it runs
    // even if fn throws; the finalizer path passes false straight to the base.
    if(bDisposing)
    {
      try
      {
        fn();
      }
      finally
      {
        base.Dispose(true);
      }
    }
    else
    {
      base.Dispose(false);
    }
  }
}
