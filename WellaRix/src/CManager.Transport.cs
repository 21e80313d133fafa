/*
 * Sends XML request packets to the application service by HTTP POST, checks the replies, and
 * builds the login and PIN-activation exchanges on top of that. Send takes the target address and
 * workstation credentials from the session or, where the session leaves them empty, from
 * Options/Manager. It stamps them onto a copy of the packet, posts it, and checks the reply's
 * media type, Packet root and Error element. CreateSession and CreateServiceSession prepare a
 * TSession and a Login packet and pass both to OpenSession. OpenSession calls Send with every flag
 * off, so it can tell an unreachable service (null) from a refusal (an Error reply), and on the
 * former it tries the alternate address. All methods report failures through the shared static
 * m_sLastError, which callers read after a null or false result.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Windows.Forms;

/// <summary>
/// Transport to the application service (see the wire protocol): one XML packet POSTed per
/// request, the reply packet back. Sessions (Login), the service session, PIN activation.
/// </summary>
internal partial class CManager
{
  /// <summary>
  /// Sends one packet to the session's service (or to Options/Manager@sServiceAddress when the
  /// session is null) and returns the reply CCommunicationDocument, or null on failure with the
  /// reason in m_sLastError.
  /// bRetry: after a failed connection the user is asked whether to try again (only with bAlert).
  /// bReturnStream: returns the XmlTextReader of the reply instead of the loaded document.
  /// bAlert: failures are shown (CDebug.Show).
  /// bLog: the request and the reply are written to the debug log.
  /// A reply holding Packet/Error is a failure (m_sLastError = its sMessage), except when all four
  /// flags are false: then the reply is handed back to the caller as it is.
  /// </summary>
  public static object Send(TSession pSession, CCommunicationDocument pPacket, int iTimeoutConnection, int iTimeoutSendHeaderAndContent, int iTimeoutReceiveOneBuffer, bool bRetry, bool bReturnStream, bool bAlert, bool bLog)
  {
    // Casting to XmlDocument selects the other overload, so this call does not recurse into
    // itself.
    return Send(pSession, (XmlDocument)pPacket, iTimeoutConnection, iTimeoutSendHeaderAndContent, iTimeoutReceiveOneBuffer, bRetry, bReturnStream, bAlert, bLog);
  }

  /// <summary>
  /// The same for a packet held in a plain XmlDocument (root Packet).
  /// </summary>
  public static object Send(TSession pSession, XmlDocument pPacket, int iTimeoutConnection, int iTimeoutSendHeaderAndContent, int iTimeoutReceiveOneBuffer, bool bRetry, bool bReturnStream, bool bAlert, bool bLog)
  {
    string sMessage = null;
    try
    {
      // OpenSession passes false for all four flags, so bReturnErrors is true there and the Error
      // branch below returns the reply rather than null.
      bool bReturnErrors = !bRetry && !bReturnStream && !bAlert && !bLog;

      // Address and credentials //
      string sAddress = pSession == null ? null : pSession.m_sAddress;
      string sProxyAppKey = pSession == null ? null : pSession.m_sProxyAppKey;
      string sComputerUsername = pSession == null ? null : pSession.m_sComputerUsername;
      string sComputerPassword = pSession == null ? null : pSession.m_sComputerPassword;
      string sCipher = pSession == null ? null : pSession.m_sSession;
      // The result is null when no options are loaded or there is no Options element; the Manager
      // indexer also gives null when that child is absent, and the if below covers that case.
      XmlElement pManagerOptions = (COptions.m_pOptions == null || COptions.m_pOptions["Options"] == null) ? null : COptions.m_pOptions["Options"]["Manager"];
      if (pManagerOptions != null)
      {
        // Session values take priority; option values only fill in what the session leaves empty.
        if (sAddress == null || sAddress.Equals(""))
          sAddress = CXml.XmlToObj(typeof(string), pManagerOptions.GetAttribute("sServiceAddress")) as string;
        // The option proxy key is used only when there is no session at all, so a session whose
        // key is empty sends no key attribute.
        if (pSession == null)
          sProxyAppKey = CXml.XmlToObj(typeof(string), pManagerOptions.GetAttribute("sProxyAppKey")) as string;
        // Username and password are taken from the options as a pair, so an empty session username
        // also replaces any session password.
        if (sComputerUsername == null || sComputerUsername.Equals(""))
        {
          sComputerUsername = CXml.XmlToObj(typeof(string), pManagerOptions.GetAttribute("sUsername")) as string;
          sComputerPassword = CXml.XmlToObj(typeof(string), pManagerOptions.GetAttribute("sPassword")) as string;
        }
      }

      string sScheme;
      string sHost;
      int iPort;
      // A null or empty address fails here, and the message shows the address in brackets only
      // when there was one.
      if (!ParseAddress(sAddress, out sScheme, out sHost, out iPort))
      {
        m_sLastError = CTranslator.Translate("Manager_4CBC3473", "Napačen naslov servisa.") + (sAddress == null || sAddress.Equals("") ? "" : " [" + sAddress + "]");
        if (bAlert)
        {
          CWndProgress.Hide();
          CDebug.Show(m_sLastError, CDebug.Error);
        }
        return null;
      }

      // The caller's packet stays as it is; credentials go on a copy //
      XmlDocument pRequest = new XmlDocument();
      // Parsing OuterXml gives an independent document, so attributes set below never reach the
      // caller's packet; OpenSession relies on this when it sends the same packet again to the
      // alternate address.
      pRequest.LoadXml(pPacket.OuterXml);
      // The packet's root must be named Packet; otherwise pRoot is null, SetAttribute throws, and
      // the outer catch returns null.
      XmlElement pRoot = pRequest["Packet"];
      // The password is only written together with a non-empty username.
      if (sComputerUsername != null && !sComputerUsername.Equals(""))
      {
        pRoot.SetAttribute("sComputerUsername", CXml.ObjToXml(sComputerUsername));
        pRoot.SetAttribute("sComputerPassword", CXml.ObjToXml(sComputerPassword));
      }
      // The value sent as sCipher is the session's m_sSession token that OpenSession stores, not
      // its m_sCipher.
      if (sCipher != null && !sCipher.Equals(""))
        pRoot.SetAttribute("sCipher", CXml.ObjToXml(sCipher));
      if (sProxyAppKey != null && !sProxyAppKey.Equals(""))
        pRoot.SetAttribute("sProxyAppKey", CXml.ObjToXml(sProxyAppKey));

      if (bLog)
        CDebug.Write("CManager::Send: POST " + sScheme + "://" + sHost + ":" + iPort + "/\r\n" + CXml.Beauty(pRequest));

      // The loop repeats only when the user accepts the retry question in the catch below; every
      // other path returns.
      while (true)
      {
        try
        {
          // The URL always ends in a bare slash, because ParseAddress drops any path that was in
          // the configured address.
          CHttpWebRequest pWebRequest = CHttpWebRequest.Create(string.Format("{0}://{1}:{2}/", sScheme, sHost, iPort));
          pWebRequest.Method = "POST";
          pWebRequest.m_iTimeoutConnection = iTimeoutConnection;
          pWebRequest.m_iTimeoutSendHeaderAndContent = iTimeoutSendHeaderAndContent;
          pWebRequest.m_iTimeoutReceiveOneBuffer = iTimeoutReceiveOneBuffer;
          pWebRequest.ContentType = "text/xml; charset=utf-8";
          pWebRequest.Proxy = new WebProxy();
          pWebRequest.SendChunked = true;
          pWebRequest.SendGZipEncoded = true;
          pWebRequest.AcceptGZipEncoding = true;
          pWebRequest.AcceptDeflateEncoding = true;
          pWebRequest.TransmissionWarranty = false;
          pWebRequest.AcceptLanguage = CTranslator.m_aLanguages;

          // UTF8Encoding(false) writes no byte order mark, matching the charset declared in the
          // content type.
          XmlTextWriter pWriter = new XmlTextWriter(pWebRequest.GetRequestStream(), new UTF8Encoding(false));
          pRequest.Save(pWriter);
          // Closing the writer also closes the request stream under it, which ends the request
          // body before the response is requested.
          pWriter.Close();

          CHttpWebResponse pWebResponse = pWebRequest.GetResponse();
          Stream pStream = pWebResponse.GetResponseStream();
          // Only the media type before any ';' parameter counts, and it is lower-cased, so
          // "Text/XML; charset=utf-8" becomes "text/xml"; a missing content type gives null and is
          // rejected.
          string sMediaType = pWebResponse.ContentType == null ? null : pWebResponse.ContentType.Split(new char[] { ';' })[0].Trim().ToLower();
          if (sMediaType != "text/xml")
          {
            m_sLastError = string.Format("[{0}:{1}] CCommunication: Unknown reply. [{2}]", sHost, iPort, pWebResponse.ContentType);
            if (bAlert)
            {
              CWndProgress.Hide();
              CDebug.Show(m_sLastError, CDebug.Error);
            }
            return null;
          }

          // UTF-8 is the default, but detectEncodingFromByteOrderMarks lets a byte order mark in
          // the reply override it; the buffer holds 16384 characters.
          XmlTextReader pXmlReader = new XmlTextReader(new StreamReader(pStream, Encoding.UTF8, true, 16384));
          // With no resolver, the reader does not fetch external resources that the reply refers
          // to.
          pXmlReader.XmlResolver = null;
          // On this path the caller owns the reader and the response stream under it; no reply
          // check, logging or Error handling is done.
          if (bReturnStream)
            return pXmlReader;

          CCommunicationDocument pResult = new CCommunicationDocument();
          try
          {
            pResult.Load(pXmlReader);
          }
          catch (Exception e)
          {
            m_sLastError = string.Format("[{0}:{1}] CCommunication: Unknown reply. [{2}]", sHost, iPort, e.Message);
            if (bAlert)
            {
              CWndProgress.Hide();
              CDebug.Show(m_sLastError, CDebug.Error);
            }
            return null;
          }

          if (bLog)
            CDebug.Write("CManager::Send: REPLY\r\n" + CXml.Beauty(pResult));

          if (pResult["Packet"] == null)
          {
            m_sLastError = string.Format("[{0}:{1}] CCommunication: Unknown reply.", sHost, iPort);
            if (bAlert)
            {
              CWndProgress.Hide();
              CDebug.Show(m_sLastError, CDebug.Error);
            }
            return null;
          }

          // Only a direct Error child of Packet counts as a refusal.
          XmlElement pError = pResult["Packet"]["Error"];
          if (pError != null)
          {
            m_sLastError = CXml.XmlToObj(typeof(string), pError.GetAttribute("sMessage")) as string;
            if (bReturnErrors)
              return pResult;
            if (bAlert)
            {
              CWndProgress.Hide();
              CDebug.Show(m_sLastError, CDebug.Error);
            }
            return null;
          }

          return pResult;
        }
        catch (Exception e)
        {
          // Any exception while connecting, writing or reading ends up here, and it is always
          // written to the log even when nothing is shown.
          m_sLastError = CTranslator.Translate("Manager_4E8AF2B3", "Napaka pri pošiljanju zahtevka na servis.") + "\r\n\r\n" + "[" + sHost + ":" + iPort + "] " + e.Message;
          CDebug.Write("CManager::Send: " + m_sLastError);
          // Without bAlert there is no retry question, so bRetry on its own never repeats the
          // send.
          if (!bAlert)
            return null;
          CWndProgress.Hide();
          if (!bRetry)
          {
            CDebug.Show(m_sLastError, CDebug.Error);
            return null;
          }
          // Answering no returns null; answering yes leaves the catch, and the loop posts the same
          // copied request again.
          if (!CDebug.Question(m_sLastError + "\r\n\r\n" + CTranslator.Translate("Manager_RETRYSEND", "Ali želite poskusiti ponovno?"), CDebug.Error, true))
            return null;
        }
      }
    }
    catch (Exception pException)
    {
      // Only failures outside the send loop reach here, for example a packet whose XML cannot be
      // copied.
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      m_sLastError = pException.Message;
      if (bAlert)
        CDebug.Show(sMessage, CDebug.Error);
    }
    return null;
  }

  /// <summary>
  /// Splits "scheme://host:port[/...]" like the sibling Send implementations: http or https only,
  /// port 80 (443 for https) when none is given.
  /// </summary>
  private static bool ParseAddress(string sAddress, out string sScheme, out string sHost, out int iPort)
  {
    // These defaults apply when there is no scheme, so a bare host gives http on port 80.
    sScheme = "http";
    sHost = null;
    iPort = 80;
    if (sAddress == null)
      return false;
    sAddress = sAddress.Trim();
    if (sAddress.Equals(""))
      return false;
    int iSchemeEnd = sAddress.IndexOf("://");
    if (iSchemeEnd >= 0)
    {
      sScheme = sAddress.Substring(0, iSchemeEnd).ToLower();
      if (sScheme != "http" && sScheme != "https")
        return false;
      sAddress = sAddress.Substring(iSchemeEnd + "://".Length);
    }
    // The https default port is set after the scheme is known; an explicit port below overrides
    // it.
    if (sScheme == "https")
      iPort = 443;
    // Everything from the first slash on is ignored.
    int iSlash = sAddress.IndexOf('/');
    if (iSlash >= 0)
      sAddress = sAddress.Substring(0, iSlash);
    int iColon = sAddress.LastIndexOf(':');
    // The ']' test keeps bracketed IPv6 hosts whole: in "[::1]:8080" the last colon comes after
    // ']', so 8080 is the port, while in "[::1]" it comes before ']', so no port is read and the
    // brackets stay in the host.
    if (iColon >= 0 && sAddress.IndexOf(']') < iColon)
    {
      // A port that is not numeric, is zero or below, or is above 65535 fails the whole parse.
      if (!int.TryParse(sAddress.Substring(iColon + 1), out iPort) || iPort <= 0 || iPort > 65535)
        return false;
      sAddress = sAddress.Substring(0, iColon);
    }
    sHost = sAddress;
    return !sHost.Equals("");
  }

  /// <summary>
  /// Shows the Packet/Error of a reply that Send handed back (all flags false).
  /// </summary>
  public static void ThrowError(CCommunicationDocument pPacket)
  {
    string sMessage = null;
    try
    {
      string sError = null;
      // A missing or empty Error message falls back to the generic send-failure text, so the user
      // always sees something.
      if (pPacket != null && pPacket["Packet"] != null && pPacket["Packet"]["Error"] != null)
        sError = CXml.XmlToObj(typeof(string), pPacket["Packet"]["Error"].GetAttribute("sMessage")) as string;
      if (sError == null || sError.Equals(""))
        sError = CTranslator.Translate("Manager_4E8AF2B3", "Napaka pri pošiljanju zahtevka na servis.");
      // The message is also kept in m_sLastError, as Send would have done with alerts on.
      m_sLastError = sError;
      CWndProgress.Hide();
      CDebug.Show(sError, CDebug.Error);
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
  /// Logs a user in on a workstation. Tries Options/Manager@sAlternateServiceAddress when the
  /// service at sAddress cannot be reached. Null on failure (reason in m_sLastError, shown when
  /// bAlert).
  /// </summary>
  public static TSession CreateSession(string sAddress, string sComputerUsername, string sComputerPassword, string sUsername, string sPassword, bool bAlert)
  {
    string sMessage = null;
    try
    {
      TSession pSession = new TSession();
      pSession.m_sAddress = sAddress;
      // The proxy key always comes from the options, even though the address comes from the
      // caller.
      pSession.m_sProxyAppKey = GetManagerOption("sProxyAppKey");
      pSession.m_sComputerUsername = sComputerUsername;
      pSession.m_sComputerPassword = sComputerPassword;
      pSession.m_sUsername = sUsername;
      pSession.m_sPassword = sPassword;

      CCommunicationDocument pPacket = new CCommunicationDocument();
      XmlElement pLogin = pPacket.CreateElement("Login");
      pPacket["Packet"].AppendChild(pLogin);
      pLogin.SetAttribute("sUsername", CXml.ObjToXml(sUsername));
      pLogin.SetAttribute("sPassword", CXml.ObjToXml(sPassword));

      // On failure the half-filled session is dropped; m_sLastError says why, and OpenSession has
      // already shown it when bAlert is set.
      if (!OpenSession(pSession, pPacket, bAlert))
        return null;
      return pSession;
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      m_sLastError = pException.Message;
      if (bAlert)
        CDebug.Show(sMessage, CDebug.Error);
    }
    return null;
  }

  /// <summary>
  /// Logs a service user in (no workstation needed), at Options/Manager@sServiceAddress.
  /// </summary>
  public static TSession CreateServiceSession(string sServiceUsername, string sServicePassword, bool bAlert)
  {
    string sMessage = null;
    try
    {
      TSession pSession = new TSession();
      pSession.m_sAddress = GetManagerOption("sServiceAddress");
      pSession.m_sProxyAppKey = GetManagerOption("sProxyAppKey");
      // Unlike CreateSession, the workstation credentials come from the options rather than from
      // the caller.
      pSession.m_sComputerUsername = GetManagerOption("sUsername");
      pSession.m_sComputerPassword = GetManagerOption("sPassword");
      pSession.m_sUsername = sServiceUsername;
      pSession.m_sPassword = sServicePassword;

      CCommunicationDocument pPacket = new CCommunicationDocument();
      XmlElement pLogin = pPacket.CreateElement("Login");
      pPacket["Packet"].AppendChild(pLogin);
      pLogin.SetAttribute("sUsername", CXml.ObjToXml(sServiceUsername));
      pLogin.SetAttribute("sPassword", CXml.ObjToXml(sServicePassword));
      pLogin.SetAttribute("bService", CXml.ObjToXml(true));

      if (!OpenSession(pSession, pPacket, bAlert))
        return null;
      return pSession;
    }
    catch (Exception pException)
    {
      sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      m_sLastError = pException.Message;
      if (bAlert)
        CDebug.Show(sMessage, CDebug.Error);
    }
    return null;
  }

  /// <summary>
  /// Sends the Login packet (first to the session's address, then, if that service cannot be
  /// reached, to the alternate address) and fills the session from the reply's Session element.
  /// </summary>
  private static bool OpenSession(TSession pSession, CCommunicationDocument pPacket, bool bAlert)
  {
    // All flags false: an Error reply comes back, null means the service was not reached //
    CCommunicationDocument pResult = Send(pSession, pPacket, m_iTimeoutConnection, m_iTimeoutSendHeaderAndContent, m_iTimeoutReceiveOneBuffer, false, false, false, false) as CCommunicationDocument;
    // Because all flags are off, null here means no usable reply was received; a refusal arrives
    // as a document holding Error.
    if (pResult == null)
    {
      string sAlternateAddress = GetManagerOption("sAlternateServiceAddress");
      // The alternate address is skipped when it is empty or equal to the current one, so the same
      // service is never asked twice.
      if (sAlternateAddress != null && !sAlternateAddress.Equals("") && sAlternateAddress != pSession.m_sAddress)
      {
        string sFirstError = m_sLastError;
        string sAddress = pSession.m_sAddress;
        // Send reads the address from the session, so the alternate is written there first; after
        // a success it stays, and later sends of this session go to the alternate service.
        pSession.m_sAddress = sAlternateAddress;
        pResult = Send(pSession, pPacket, m_iTimeoutConnection, m_iTimeoutSendHeaderAndContent, m_iTimeoutReceiveOneBuffer, false, false, false, false) as CCommunicationDocument;
        if (pResult == null)
        {
          // After a second failure the original address is restored, and both errors are joined
          // with the first attempt's error first.
          pSession.m_sAddress = sAddress;
          m_sLastError = sFirstError + "\r\n\r\n" + m_sLastError;
        }
      }
    }
    if (pResult == null)
    {
      // Send ran with alerts off, so this is the only place the failure is shown.
      if (bAlert)
      {
        CWndProgress.Hide();
        CDebug.Show(m_sLastError, CDebug.Error);
      }
      return false;
    }

    XmlElement pError = pResult["Packet"]["Error"];
    if (pError != null)
    {
      m_sLastError = CXml.XmlToObj(typeof(string), pError.GetAttribute("sMessage")) as string;
      if (bAlert)
      {
        CWndProgress.Hide();
        CDebug.Show(m_sLastError, CDebug.Error);
      }
      return false;
    }

    XmlElement pSessionElement = pResult["Packet"]["Session"];
    // The session exists only if the reply carries a non-empty sCipher; an empty value is treated
    // as a failed login.
    string sCipher = pSessionElement == null ? null : CXml.XmlToObj(typeof(string), pSessionElement.GetAttribute("sCipher")) as string;
    if (sCipher == null || sCipher.Equals(""))
    {
      m_sLastError = CTranslator.Translate("Manager_LOGINNOSESSION", "Servis ni vrnil seje.");
      if (bAlert)
      {
        CWndProgress.Hide();
        CDebug.Show(m_sLastError, CDebug.Error);
      }
      return false;
    }

    // The sCipher token goes into m_sSession, which Send later posts as sCipher; sUserCipher goes
    // into m_sCipher.
    pSession.m_sSession = sCipher;
    pSession.m_sCipher = CXml.XmlToObj(typeof(string), pSessionElement.GetAttribute("sUserCipher")) as string;
    string sUsername = CXml.XmlToObj(typeof(string), pSessionElement.GetAttribute("sUsername")) as string;
    // The username from the reply replaces the typed one only when it is not empty.
    if (sUsername != null && !sUsername.Equals(""))
      pSession.m_sUsername = sUsername;
    pSession.m_sTitle = CXml.XmlToObj(typeof(string), pSessionElement.GetAttribute("sTitle")) as string;
    if (pSession.m_sTitle == null || pSession.m_sTitle.Equals(""))
      pSession.m_sTitle = pSession.m_sUsername;
    // Each flag is true only when the attribute equals the serialized form of true; a missing
    // attribute or any other text gives false.
    pSession.m_bAdmin = pSessionElement.GetAttribute("bAdmin") == CXml.ObjToXml(true);
    pSession.m_bServiceUser = pSessionElement.GetAttribute("bServiceUser") == CXml.ObjToXml(true);
    // The counter only grows after a login has fully succeeded.
    m_iSession++;
    return true;
  }

  private static string GetManagerOption(string sAttribute)
  {
    // The result is null when the options, the Options element or the Manager element is absent,
    // so callers get null rather than an exception.
    if (COptions.m_pOptions == null || COptions.m_pOptions["Options"] == null || COptions.m_pOptions["Options"]["Manager"] == null)
      return null;
    return CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute(sAttribute)) as string;
  }

  /// <summary>
  /// Activates this workstation with a PIN given out by the service: sends ActivatePin and stores
  /// the workstation credentials of the reply's Computer element in Options/Manager@sUsername and
  /// @sPassword. False (error shown) when the service refuses the PIN.
  /// </summary>
  public bool ActivatePin(string sPin)
  {
    string sMessage = null;
    try
    {
      // The session has no workstation credentials, so Send falls back to the sUsername and
      // sPassword options if they are already set.
      TSession pSession = new TSession();
      pSession.m_sAddress = GetManagerOption("sServiceAddress");
      pSession.m_sProxyAppKey = GetManagerOption("sProxyAppKey");

      CCommunicationDocument pPacket = new CCommunicationDocument();
      XmlElement pActivatePin = pPacket.CreateElement("ActivatePin");
      pPacket["Packet"].AppendChild(pActivatePin);
      pActivatePin.SetAttribute("sPin", CXml.ObjToXml(sPin));

      // Retry and alert are on, so Send has already shown any failure and this method returns
      // false without a second message.
      CCommunicationDocument pResult = Send(pSession, pPacket, m_iTimeoutConnection, m_iTimeoutSendHeaderAndContent, m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
      if (pResult == null)
        return false;

      XmlElement pComputer = pResult["Packet"]["Computer"];
      string sUsername = pComputer == null ? null : CXml.XmlToObj(typeof(string), pComputer.GetAttribute("sUsername")) as string;
      string sPassword = pComputer == null ? null : CXml.XmlToObj(typeof(string), pComputer.GetAttribute("sPassword")) as string;
      // Both values must be present; a reply missing either one is handled as a refused PIN.
      if (sUsername == null || sUsername.Equals("") || sPassword == null || sPassword.Equals(""))
      {
        m_sLastError = CTranslator.Translate("Manager_PINREFUSED", "Servis ni vrnil podatkov delovne postaje.");
        CWndProgress.Hide();
        CDebug.Show(m_sLastError, CDebug.Error);
        return false;
      }

      // Options/Manager must exist here; the stored credentials are then used by every Send whose
      // session carries no workstation username.
      COptions.m_pOptions["Options"]["Manager"].SetAttribute("sUsername", CXml.ObjToXml(sUsername));
      COptions.m_pOptions["Options"]["Manager"].SetAttribute("sPassword", CXml.ObjToXml(sPassword));
      COptions.SaveOptions();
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
}
