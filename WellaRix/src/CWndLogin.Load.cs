/*
 * Restores the remembered username and password into the login fields when the saved options ask
 * for it, then runs InitializeScreen.
 */
using System;
using System.Xml;

internal partial class CWndLogin
{
  /// <summary>
  /// Fills in the remembered login (Options/Manager@bRememberLogin, @sRememberedUsername,
  /// @sRememberedPassword, written by Submit) and shows or hides the PIN button.
  /// </summary>
  public void OnLoad(object oSender, EventArgs eEvent)
  {
    string sException;

    try
    {
      XmlElement pManager = COptions.m_pOptions["Options"]["Manager"];
      // The result is false when the attribute is missing or does not convert to a bool, because
      // the is-check fails before the cast runs.
      bool bRememberLogin = CXml.XmlToObj(typeof(bool), pManager.GetAttribute("bRememberLogin")) is bool && (bool)CXml.XmlToObj(typeof(bool), pManager.GetAttribute("bRememberLogin"));

      m_pRememberLogin.Checked = bRememberLogin;
      if(bRememberLogin)
      {
        m_pUsername.m_pValue = CXml.XmlToObj(typeof(String), pManager.GetAttribute("sRememberedUsername")) as String;
        m_pPassword.m_pValue = CXml.XmlToObj(typeof(String), pManager.GetAttribute("sRememberedPassword")) as String;
      }

      InitializeScreen();
    }
    catch(Exception eException)
    {
      // Any failure, including a missing Options/Manager element, is reported through CDebug and
      // not rethrown.
      sException = eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }
}
