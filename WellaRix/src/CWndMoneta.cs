/*
 * Takes a token payment of the cash register's total through CMoneta in a modal window. OnLoad
 * creates the CMoneta client from the Moneta options, asks the gateway for a token, shows it and
 * starts a two-second timer. Each OnTick polls the transaction status: it updates the label while
 * the buyer has not finished, and closes the window with OK on WaitingForApproval or with Abort on
 * any error or final status. Escape, and any other close that is not already OK or Abort, cancels
 * the transaction at the gateway; OnClosing then disposes the client. The caller sets
 * m_pPageCashier before showing the window, and after OK the final status is in
 * m_pTransactionStatus.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Security.Cryptography;

//----------------------------------------------------------------------------//
//                                                                            //
//                                 CWndMoneta                                 //
//                                                                            //
//----------------------------------------------------------------------------//

partial class CWndMoneta : CWindow
{
  // Statične spremenljivke //

  public static CWndMoneta m_pInstance;

  // Spremenljivke //

  public string m_sToken;
  /// <summary>
  /// Id of the transaction behind the token. It stays null until a token arrives, which keeps
  /// OnClosing from cancelling anything after a failed load.
  /// </summary>
  public string m_sTransactionId;
  /// <summary>
  /// The token's validity as returned by the gateway, boxed; null while no token is held.
  /// </summary>
  public ValueType m_pValidUntil;
  /// <summary>
  /// Gateway client for one payment: created in OnLoad, then disposed and set to null in OnClosing.
  /// </summary>
  public CMoneta m_pMoneta;
  /// <summary>
  /// Source of the amount: OnLoad reads m_pTotal.m_pValue from it, and that value must be a boxed
  /// decimal.
  /// </summary>
  public CPageCashier m_pPageCashier;
  /// <summary>
  /// Set only when polling reaches WaitingForApproval, just before the window closes with OK; null
  /// otherwise.
  /// </summary>
  public CMoneta.TTransactionStatus m_pTransactionStatus;
  /// <summary>
  /// A Windows Forms timer ticks on the UI thread, so OnTick can change the label and DialogResult
  /// directly.
  /// </summary>
  public System.Windows.Forms.Timer m_pTimer;
  public CPanel m_pLayout;

  public CWndMoneta()
  {
    try
    {
      Size = new System.Drawing.Size(335, 280);
      Text = CTranslator.Translate(CT.T("WndMoneta") + "_" + "4BBF1E7B", "Moneta");
      Load += new EventHandler(OnLoad);
      Shown += new EventHandler(OnShown);
      KeyDown += new KeyEventHandler(OnKeyDown);
      Closing += new System.ComponentModel.CancelEventHandler(OnClosing);

      m_pLayout = new CPanel();
      // The token row fills the window above a 30-pixel grey status row, whose pShortcuts cell
      // holds the shortcut strip.
      m_pLayout.Initialize(CT.T("<table>") +
        CT.T("<tr height=\"*\">") +
        CT.T("<td width=\"*\" id=\"sToken\">") +
        CT.T("</td>") +
        CT.T("</tr>") +

        CT.T("<tr height=\"30px\" id=\"pStatus\">") +
        CT.T("<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">") +

        CT.T("<table bgcolor=\"#808080\">") +
        CT.T("<tr height=\"*\">") +

        CT.T("<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; ") +
        CT.T("font-size: 15px;\" id=\"pShortcuts\">") +
        CT.T("</td>") +

        CT.T("</tr>") +
        CT.T("</table>") +

        CT.T("</td>") +
        CT.T("</tr>") +

        CT.T("</table>"));
      Controls.Add(m_pLayout);

      CPanel pPanel = new CPanel();
      pPanel.Initialize(CT.T("<table bgcolor=\"#808080\">") +
                        CT.T("<tr height=\"*\">") +
                        CT.T("<td width=\"*\" id=\"pShortcuts\">") +
                        CT.T("</td>") +
                        CT.T("</tr>") +
                        CT.T("</table>"));
      m_pLayout["pShortcuts"].Controls.Add(pPanel);

      FlowLayoutPanel pShortcutsLayout = new FlowLayoutPanel();
      pShortcutsLayout.Dock = DockStyle.Fill;
      pPanel["pShortcuts"].Controls.Add(pShortcutsLayout);

      // Escape is the only shortcut, and OnKeyDown acts on it.
      AddShortcutButton(pShortcutsLayout, Keys.Escape, CTranslator.Translate(CT.T("WndMoneta") + "_" + "CANCELLOWER", "prekliči"));

      m_pTimer = new Timer();
      // Polls every 2000 ms. The timer is started in OnLoad, and only once a token has been
      // obtained.
      m_pTimer.Interval = 2000;
      m_pTimer.Tick += new EventHandler(OnTick);
    }
    catch(Exception e)
    {
      string s;

      // Same report as in every catch of this class: the message and exception stack plus the
      // current call stack, logged, mailed and shown. The exception is not rethrown.
      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }

  private void Destroy()
  {
    try
    {

    }
    catch(Exception e)
    {
      string s;

      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }

  // Lastnosti //

  public static CWndMoneta Instance
  {
    get
    {
      try
      {
        if(m_pInstance == null)
        {
          // Created on first read; every later read returns the same window.
          m_pInstance = new CWndMoneta();
        }
      }
      catch(Exception e)
      {
        string s;

        s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(s);
        CDebug.Write(s);
        CDebug.SendMail("Debug report", s);
        CDebug.Show(s, CDebug.Error);
      }

      return m_pInstance;
    }
  }

  // Dogodki //

  /// <summary>
  /// Asks the gateway for a token for the cash register's total (m_pPageCashier) with the
  /// terminal's certificate and PIN (Options/Moneta sCertificate, sPin, bTesting), shows the token
  /// the buyer enters in the phone and starts polling its transaction. A token that can't be had
  /// is reported and the window closes with Abort.
  /// </summary>
  public void OnLoad(object a, EventArgs b)
  {
    try
    {
      // Clears any state a previous use of this window left, so a failed load here cannot cancel
      // or return an old transaction.
      m_sToken = null;
      m_sTransactionId = null;
      m_pValidUntil = null;
      m_pTransactionStatus = null;
      (m_pLayout["sToken"].Label as Label).Text = "";

      // A missing Moneta element makes pOptions null. The GetAttribute calls inside the inner try
      // then throw, and the failure is reported as a token error.
      System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["Moneta"];
      CMoneta.TToken pToken = null;

      try
      {
        // Anything other than a boxed true for bTesting passes false.
        m_pMoneta = new CMoneta(CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sCertificate")) as string,
                                CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sPin")) as string,
                                CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bTesting")) as bool? == true);
        // The cast unboxes, so m_pValue must hold a decimal; any other type throws into the catch
        // below.
        pToken = m_pMoneta.GetToken((decimal)m_pPageCashier.m_pTotal.m_pValue);
      }
      catch(Exception e)
      {
        CDebug.Show(CTranslator.Translate(CT.T("WndMoneta") + "_" + "TOKENERROR", "Napaka pri pridobivanju žetona.") + " [" + e.Message + "]", CDebug.Error);
        // Setting DialogResult closes the modal window with Abort. m_sTransactionId is still null,
        // so OnClosing cancels nothing and only disposes the client.
        DialogResult = System.Windows.Forms.DialogResult.Abort;
        return;
      }

      // A token reply with a nonzero error code is a refusal and takes the same Abort path.
      if(pToken.m_iErrorCode != 0)
      {
        CDebug.Show(CTranslator.Translate(CT.T("WndMoneta") + "_" + "TOKENERROR", "Napaka pri pridobivanju žetona.") + " [" + pToken.m_sErrorDescription + "]", CDebug.Error);
        DialogResult = System.Windows.Forms.DialogResult.Abort;
        return;
      }

      // Only a good token sets these fields. From here on, OnClosing and Escape have a transaction
      // to cancel.
      m_sToken = pToken.m_sToken;
      m_sTransactionId = pToken.m_sTransactionId;
      m_pValidUntil = pToken.m_pValidUntil;
      (m_pLayout["sToken"].Label as Label).Text = 
        CTranslator.Translate(CT.T("WndMoneta") + "_" + "5017C158", "Žeton") + ": " +
        m_sToken + " (" +
        CTranslator.Translate(CT.T("WndMoneta") + "_" + "5017C167", "čakam na vnos žetona") + ")";
      m_pTimer.Start();
    }
    catch(Exception e)
    {
      string s;

      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }
  /// <summary>
  /// Polling ends with the window. A window closed while its transaction is still open (neither
  /// paid nor aborted) cancels it at the gateway as Escape does, and stays open when the gateway
  /// refuses the cancellation.
  /// </summary>
  public void OnClosing(object a, System.ComponentModel.CancelEventArgs b)
  {
    try
    {
      // Stopped first so no status poll runs while the cancellation or its message box is in
      // progress.
      m_pTimer.Stop();

      // OK means paid, and Abort means the transaction has already been cancelled or has ended, so
      // only other results, such as closing from the title bar, need a cancellation here. Without
      // a client or a transaction id there is nothing to cancel.
      if(DialogResult != System.Windows.Forms.DialogResult.OK && DialogResult != System.Windows.Forms.DialogResult.Abort && m_pMoneta != null && m_sTransactionId != null)
      {
        CMoneta.TTransactionCancellation pCancellation = null;
        string sError = null;

        try
        {
          pCancellation = m_pMoneta.CancelTransaction(m_sTransactionId);
          // A reply with a nonzero error code counts as a failure, just like an exception.
          if(pCancellation.m_iErrorCode != 0)
            sError = pCancellation.m_sErrorDescription;
        }
        catch(Exception e)
        {
          sError = e.Message;
        }

        if(sError != null)
        {
          CDebug.Show(CTranslator.Translate(CT.T("WndMoneta") + "_" + "4BBF2F5B", "Napaka poskusu prekinitve transakcije.") + " [" + sError + "]", CDebug.Error);
          // Polling resumes and the close is called off, so the window keeps watching the
          // still-open transaction.
          m_pTimer.Start();
          b.Cancel = true;
          return;
        }
      }

      // Reached on every close that goes ahead. The client is disposed and cleared, so the next
      // payment creates a new one.
      if(m_pMoneta != null)
      {
        m_pMoneta.Dispose();
        m_pMoneta = null;
      }
    }
    catch(Exception e)
    {
      string s;

      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }
  public void OnKeyDown(object a, KeyEventArgs b)
  {
    try
    {
      switch(b.KeyCode)
      {
      case Keys.Escape:
      {
        CMoneta.TTransactionCancellation pCancellation = null;
        
        try
        {
          // A thrown error or a refusal shows an error and leaves the window open with polling
          // still running.
          pCancellation = m_pMoneta.CancelTransaction(m_sTransactionId);
        }
        catch(Exception e)
        {
          CDebug.Show(CTranslator.Translate(CT.T("WndMoneta") + "_" + "4BBF2F5B", "Napaka poskusu prekinitve transakcije.") + " [" + e.Message + "]", CDebug.Error);
          b.Handled = true;
          break;
        }

        if(pCancellation.m_iErrorCode != 0)
        {
          CDebug.Show(CTranslator.Translate(CT.T("WndMoneta") + "_" + "4BBF2F60", "Napaka poskusu prekinitve transakcije.") + " [" + pCancellation.m_sErrorDescription + "]", CDebug.Error);
          b.Handled = true;
          break;
        }

        // On success, polling stops and Abort closes the window; OnClosing sees Abort and does not
        // cancel a second time.
        m_pTimer.Stop();
        DialogResult = System.Windows.Forms.DialogResult.Abort;
        
        b.Handled = true;
        break;
      }
      }
    }
    catch(Exception e)
    {
      string s;

      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }
  public void OnShown(object a, EventArgs b)
  {
    try
    {
      
    }
    catch(Exception e)
    {
      string s;

      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }
  public void OnTick(object a, EventArgs b)
  {
    try
    {

      CMoneta.TTransactionStatus pStatus = null;
      
      try
      {
        // Each tick asks the gateway once. A thrown error or a nonzero error code stops polling
        // and closes with Abort, which OnClosing does not cancel.
        pStatus = m_pMoneta.GetTransactionStatus(m_sTransactionId);
      }
      catch(Exception e)
      {
        // Stopped before the message box, because a modal message box keeps processing messages
        // and would otherwise let further ticks poll while it is open.
        m_pTimer.Stop();
        CDebug.Show(CTranslator.Translate(CT.T("WndMoneta") + "_" + "4BBF2F68", "Napaka pri pridobivanju statusa žetona.") + " [" + e.Message + "]", CDebug.Error);
        
        DialogResult = System.Windows.Forms.DialogResult.Abort;
        return;
      }

      if(pStatus.m_iErrorCode != 0)
      {
        m_pTimer.Stop();
        CDebug.Show(CTranslator.Translate(CT.T("WndMoneta") + "_" + "4BBF2F6D", "Napaka pri pridobivanju statusa žetona.") + " [" + pStatus.m_sErrorDescription + "]", CDebug.Error);
        
        DialogResult = System.Windows.Forms.DialogResult.Abort;
        return;
      }
      
      // WaitForApproval, Prepared and InProgress keep the window open and polling, and
      // WaitingForApproval ends it with OK. Every other listed status, and any unknown one, stops
      // polling, shows a message and closes with Abort.
      switch(pStatus.m_iStatus)
      {
      case CMoneta.Status.WaitForApproval:
      case CMoneta.Status.Prepared:
      {
        (m_pLayout["sToken"].Label as Label).Text = 
          CTranslator.Translate(CT.T("WndMoneta") + "_" + "5017C158", "Žeton") + ": " +
          m_sToken + " (" +
          CTranslator.Translate(CT.T("WndMoneta") + "_" + "5017C167", "čakam na vnos žetona") + ")";
        break;
      }
      case CMoneta.Status.InProgress:
      {
        (m_pLayout["sToken"].Label as Label).Text = 
          CTranslator.Translate(CT.T("WndMoneta") + "_" + "5017C16D", "Žeton") + ": " +
          m_sToken + " (" +
          CTranslator.Translate(CT.T("WndMoneta") + "_" + "5017C174", "čakam na potrditev žetona") + ")";
        break;
      }
      case CMoneta.Status.WaitingForApproval:
      {
        m_pTimer.Stop();

        // Kept for the caller before OK closes the window; OnClosing does not cancel an OK result.
        m_pTransactionStatus = pStatus;
        DialogResult = System.Windows.Forms.DialogResult.OK;
        break;
      }
      case CMoneta.Status.Problematic:
      {
        m_pTimer.Stop();
        CDebug.Show(CTranslator.Translate(CT.T("WndMoneta") + "_" + "4BBF2F75", "Napaka pri pridobivanju statusa žetona.")  + " [Status: Problematic]", CDebug.Error);
        DialogResult = System.Windows.Forms.DialogResult.Abort;
        break;
      }
      case CMoneta.Status.Failed:
      {
        m_pTimer.Stop();
        CDebug.Show(CTranslator.Translate(CT.T("WndMoneta") + "_" + "4BBF2F7A", "Plačilo je bilo prekinjeno."), CDebug.Error);
        DialogResult = System.Windows.Forms.DialogResult.Abort;
        break;
      }
      case CMoneta.Status.Canceled:
      {
        m_pTimer.Stop();
        CDebug.Show(CTranslator.Translate(CT.T("WndMoneta") + "_" + "4BBF2F80", "Žeton je potekel."), CDebug.Error);
        DialogResult = System.Windows.Forms.DialogResult.Abort;
        break;
      }
      case CMoneta.Status.Expired:
      {
        m_pTimer.Stop();
        CDebug.Show(CTranslator.Translate(CT.T("WndMoneta") + "_" + "4BBF2F83", "Žeton je potekel. Napaka pri preklicevanju žetona."), CDebug.Error);
        DialogResult = System.Windows.Forms.DialogResult.Abort;
        break;
      }
      case CMoneta.Status.NotConfirmed:
      {    
        m_pTimer.Stop();
        CDebug.Show(CTranslator.Translate(CT.T("WndMoneta") + "_" + "4BBF2F87", "Neuspešno plačilo."), CDebug.Error);
        DialogResult = System.Windows.Forms.DialogResult.Abort;
        break;
      }
      case CMoneta.Status.Failure:
      {    
        m_pTimer.Stop();
        CDebug.Show(CTranslator.Translate(CT.T("WndMoneta") + "_" + "4BBF2F8A", "Transakcija je bila stornirana."), CDebug.Error);
        DialogResult = System.Windows.Forms.DialogResult.Abort;
        break;
      }
      default:
      {
        m_pTimer.Stop();
        CDebug.Show(CTranslator.Translate(CT.T("WndMoneta") + "_" + "50100F23", "Neznan status transakcije."), CDebug.Error);
        DialogResult = System.Windows.Forms.DialogResult.Abort;
        break;
      }
      }
    }
    catch(Exception e)
    {
      string s;

      s = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(s);
      CDebug.Write(s);
      CDebug.SendMail("Debug report", s);
      CDebug.Show(s, CDebug.Error);
    }
  }

  // Metode //

  protected override void Dispose(bool b)
  {
    // From the finalizer (b false) only the base disposes. From Dispose(), Destroy runs first, and
    // the finally still disposes the base if Destroy throws.
    if(!b)
    {
      base.Dispose(false);
    }
    else
    {
      try
      {
        Destroy();
      }
      finally
      {
        base.Dispose(true);
      }
    }
  }
}
