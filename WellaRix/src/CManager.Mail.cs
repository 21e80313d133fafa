using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

/// <summary>
/// E-mail from the program, as set on Nastavitve/E-mail (Options/SendMail@iClientType): 1 = the
/// computer's default mail client (Simple MAPI, Module1.MAPISendMail), 2 = the internal client
/// (CWndSendMail, through the SMTP server of Options/SendMail).
/// </summary>
internal partial class CManager
{
  public const int MAIL_CLIENT_EXTERNAL = 1;
  public const int MAIL_CLIENT_INTERNAL = 2;

  // Simple MAPI: flags of MAPISendMail, the recipient class and the results used here.
  private const int MAPI_LOGON_UI = 0x00000001;
  private const int MAPI_DIALOG = 0x00000008;
  private const int MAPI_TO = 1;
  private const int SUCCESS_SUCCESS = 0;
  private const int MAPI_USER_ABORT = 1;

  /// <summary>
  /// Opens a new message to sTo (null: the user fills in the recipients) with sSubject and sBody;
  /// pData, when given, goes with it as the file sDocumentName.html. True when the message was
  /// sent (or handed to the default mail client).
  /// </summary>
  public static bool SendMail(string sTo, string sSubject, string sBody, StringBuilder pData, string sDocumentName)
  {
    string sMessage = null;
    try
    {
      XmlElement pOptions = COptions.m_pOptions["Options"]["SendMail"];
      object iClientType = CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iClientType"));

      string sAttachment = null;
      if (pData != null)
      {
        string sName = sDocumentName == null || sDocumentName.Trim().Equals("") ? "Dokument" : sDocumentName.Trim();
        foreach (char cChar in Path.GetInvalidFileNameChars())
          sName = sName.Replace(cChar, '_');
        // A folder of its own per message, so the file keeps the document's name.
        string sFolder = Path.Combine(Path.GetTempPath(), "WellaRix-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(sFolder);
        sAttachment = Path.Combine(sFolder, sName + ".html");
        File.WriteAllText(sAttachment, pData.ToString(), Encoding.UTF8);
      }

      if (MAIL_CLIENT_INTERNAL.Equals(iClientType))
      {
        CWndSendMail.TSmtpSettings pSettings = new CWndSendMail.TSmtpSettings();
        pSettings.m_sFrom = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sMailFrom")) as string;
        pSettings.m_sSender = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sMailSender")) as string;
        pSettings.m_sAddress = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sMailServer")) as string;
        pSettings.m_sDomain = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sMailDomain")) as string;
        pSettings.m_iPort = CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iMailPort")) as ValueType;
        pSettings.m_bSsl = true.Equals(CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bMailSsl")));
        pSettings.m_sUsername = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sMailUsername")) as string;
        pSettings.m_sPassword = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sMailPassword")) as string;

        CWndSendMail pWindow = CWndSendMail.Instance;
        // Nothing left from a message that was not shown (missing settings).
        pWindow.Reset();
        if (sTo != null && !sTo.Trim().Equals(""))
          pWindow.AddRecipientTo(sTo.Trim());
        if (sAttachment != null)
          pWindow.AddAttachment(sAttachment);
        return pWindow.SendMailPopup(pSettings, sSubject, sBody);
      }

      // The default mail client shows the message; the user sends it from there.
      int iResult = SendMailMapi(sTo, sSubject, sBody, sAttachment);
      if (iResult == SUCCESS_SUCCESS)
        return true;
      if (iResult != MAPI_USER_ABORT)
        CDebug.Show(CTranslator.Translate("Manager_MAILCLIENTERROR", "Napaka pri odpiranju privzetega e-mail odjemalca.") + " [MAPI " + iResult + "]", CDebug.Error);
      return false;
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
  /// Hands the message (recipient sTo and the file sAttachment when given) to the default mail
  /// client through Simple MAPI, which shows it to be sent; MAPISendMail's result.
  /// </summary>
  private static int SendMailMapi(string sTo, string sSubject, string sBody, string sAttachment)
  {
    CSendMail.MapiMessage pMessage = new CSendMail.MapiMessage();
    pMessage.subject = sSubject;
    pMessage.noteText = sBody;
    try
    {
      if (sTo != null && !sTo.Trim().Equals(""))
      {
        CSendMail.MapiRecipDesc pRecipient = new CSendMail.MapiRecipDesc();
        pRecipient.recipClass = MAPI_TO;
        pRecipient.name = sTo.Trim();
        pRecipient.address = "SMTP:" + sTo.Trim();
        pMessage.recips = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CSendMail.MapiRecipDesc)));
        Marshal.StructureToPtr(pRecipient, pMessage.recips, false);
        pMessage.recipCount = 1;
      }
      if (sAttachment != null)
      {
        CSendMail.MapiFileDesc pFile = new CSendMail.MapiFileDesc();
        pFile.position = -1;
        pFile.path = sAttachment;
        pFile.name = Path.GetFileName(sAttachment);
        pMessage.files = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CSendMail.MapiFileDesc)));
        Marshal.StructureToPtr(pFile, pMessage.files, false);
        pMessage.fileCount = 1;
      }

      return Module1.MAPISendMail(IntPtr.Zero, IntPtr.Zero, pMessage, MAPI_LOGON_UI | MAPI_DIALOG, 0);
    }
    finally
    {
      if (pMessage.recips != IntPtr.Zero)
      {
        Marshal.DestroyStructure(pMessage.recips, typeof(CSendMail.MapiRecipDesc));
        Marshal.FreeHGlobal(pMessage.recips);
      }
      if (pMessage.files != IntPtr.Zero)
      {
        Marshal.DestroyStructure(pMessage.files, typeof(CSendMail.MapiFileDesc));
        Marshal.FreeHGlobal(pMessage.files);
      }
    }
  }
}
