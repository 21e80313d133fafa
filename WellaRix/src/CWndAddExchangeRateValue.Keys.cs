using System;
using System.Windows.Forms;
using System.Xml;

internal partial class CWndAddExchangeRateValue
{
  /////////////////////////////////////////
  /// <summary>
  /// Loads the value that the list m_iExchangeRate has on the day m_pDate
  /// (GetExchangeRateValues{iExchangeRate, pDate}); the fields stay empty when there is none.
  /// </summary>
  public void OnLoad(object a_pSource, System.EventArgs a_pEventArgs)
  {
    try
    {
      // The instance is reused, so the previous values are cleared first.
      m_pBid.m_pValue = null;
      m_pValue.m_pValue = null;
      m_pAsk.m_pValue = null;

      if (m_iExchangeRate == null || m_pDate == null)
        return;

      CCommunicationDocument pRequestSend = new CCommunicationDocument();
      XmlElement pGet = pRequestSend.CreateElement("GetExchangeRateValues");
      pRequestSend["Packet"].AppendChild(pGet);
      pGet.SetAttribute("iExchangeRate", CXml.ObjToXml(m_iExchangeRate));
      pGet.SetAttribute("pDate", CXml.ObjToXml(((DateTime)m_pDate).Date));

      CCommunicationDocument pResponseReceive = CManager.Send(CManager.m_pSession, pRequestSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
      if (pResponseReceive == null)
        return;

      XmlElement pValueNode = pResponseReceive["Packet"]["ExchangeRateValue"];
      if (pValueNode == null)
        return;

      m_pBid.m_pValue = CXml.XmlToObj(typeof(decimal), pValueNode.GetAttribute("iBid"));
      m_pValue.m_pValue = CXml.XmlToObj(typeof(decimal), pValueNode.GetAttribute("iValue"));
      m_pAsk.m_pValue = CXml.XmlToObj(typeof(decimal), pValueNode.GetAttribute("iAsk"));
    }
    catch (Exception exception)
    {
      // Devo uscire!
      string sException = exception.Message + "(" + exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }

  /////////////////////////////////////////
  /// <summary>
  /// Escape closes with Abort. F12 requires the value and stores bid, value and ask of the list
  /// on that day (CPageExchangeRates.StoreValue: update of the day's value or a new one).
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
          a_pKeyEventArgs.Handled = true;

          if (m_pValue.m_pValue == null)
          {
            CDebug.Show(CTranslator.Translate("WndAddExchangeRateValue" + "_" + "VALUEMISSING", "Vrednost tečaja ni podana."), CDebug.Error);
            m_pValue.Focus();
            return;
          }

          if (!CPageExchangeRates.StoreValue(CManager.m_pSession, Convert.ToInt32(m_iExchangeRate), ((DateTime)m_pDate).Date, m_pBid.m_pValue as System.ValueType, m_pValue.m_pValue as System.ValueType, m_pAsk.m_pValue as System.ValueType))
          {
            CDebug.Show(CPageExchangeRates.m_sLastError, CDebug.Error);
            return;
          }

          DialogResult = DialogResult.OK;
          break;
        }
      }
    }
    catch (Exception exception)
    {
      // Devo uscire!
      string sException = exception.Message + "(" + exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }
}
