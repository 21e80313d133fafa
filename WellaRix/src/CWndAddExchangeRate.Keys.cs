/*
 * Handles the keys of the exchange-rate dialog. Escape aborts it. F12 checks the two currency
 * codes, normalises them, sends an add or update request through CManager.Send and keeps the id
 * from the reply. Any exception is reported through CDebug and leaves the dialog open.
 */
using System;
using System.Windows.Forms;
using System.Xml;

internal partial class CWndAddExchangeRate
{
  /////////////////////////////////////////
  /// <summary>
  /// Escape closes with Abort. F12 checks both currency codes (three letters each, kept in upper
  /// case) and stores the list as ExchangeRate{sRate "SOURCE:TARGET"}: AddExchangeRate for a new
  /// list, UpdateExchangeRate{iExchangeRate} for an edited one. The id of the stored list is left
  /// in m_iExchangeRate.
  /// </summary>
  public void OnKeyDown(object a_pSource, KeyEventArgs a_pKeyEventArgs)
  {
    try
    {
      switch (a_pKeyEventArgs.KeyCode)
      {
        case Keys.Escape:
          DialogResult = DialogResult.Abort;
          a_pKeyEventArgs.Handled = true;
          break;

        case Keys.F12:
        {
          // Handled is set before any check, so F12 is consumed even when a check fails and the
          // method returns early.
          a_pKeyEventArgs.Handled = true;

          string sSource = m_pSource.m_pValue as string;
          string sTarget = m_pTarget.m_pValue as string;
          // Trimming and upper-casing happen before the length test, so " eur " is accepted and
          // stored as "EUR".
          if (sSource != null) sSource = sSource.Trim().ToUpperInvariant();
          if (sTarget != null) sTarget = sTarget.Trim().ToUpperInvariant();

          if (sSource == null || sSource.Length != 3)
          {
            // The return leaves DialogResult untouched, so the dialog stays open with the cursor
            // in the box that failed.
            CDebug.Show(CTranslator.Translate("WndAddExchangeRate" + "_" + "SOURCEMISSING", "Izvorna valuta mora imeti tri črke."), CDebug.Error);
            m_pSource.Focus();
            return;
          }
          if (sTarget == null || sTarget.Length != 3)
          {
            CDebug.Show(CTranslator.Translate("WndAddExchangeRate" + "_" + "TARGETMISSING", "Ciljna valuta mora imeti tri črke."), CDebug.Error);
            m_pTarget.Focus();
            return;
          }

          // Zapis
          CCommunicationDocument pRequestSend = new CCommunicationDocument();
          // A null m_iExchangeRate means a new list is being entered; any other value is the id of
          // the one being edited.
          XmlElement pWrite = pRequestSend.CreateElement(m_iExchangeRate == null ? "AddExchangeRate" : "UpdateExchangeRate");
          pRequestSend["Packet"].AppendChild(pWrite);
          if (m_iExchangeRate != null)
            pWrite.SetAttribute("iExchangeRate", CXml.ObjToXml(m_iExchangeRate));
          // For example, EUR and USD are sent as "EUR:USD".
          pWrite.SetAttribute("sRate", CXml.ObjToXml(sSource + ":" + sTarget));

          CCommunicationDocument pResponseReceive = CManager.Send(CManager.m_pSession, pRequestSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
          // With no reply the dialog stays open and nothing is stored.
          if (pResponseReceive == null)
            return;

          XmlElement pExchangeRateNode = pResponseReceive["Packet"]["ExchangeRate"];
          // If the reply has no ExchangeRate element, m_iExchangeRate keeps its earlier value and
          // the dialog still closes with OK.
          if (pExchangeRateNode != null)
            m_iExchangeRate = CXml.XmlToObj(typeof(int), pExchangeRateNode.GetAttribute("iExchangeRate")) as System.ValueType;

          DialogResult = DialogResult.OK;
          break;
        }
      }
    }
    catch (Exception exception)
    {
      // Devo uscire!
      string sException = exception.Message + "(" + exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      // The same text goes to the debug output, the log, a mailed report and a message box, in
      // that order. The dialog stays open.
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }
}
