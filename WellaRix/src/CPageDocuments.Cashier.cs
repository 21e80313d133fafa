using System;
using System.Collections.Generic;

// "Open in the cash register" needs CPageCashier, which is out of the build; this part joins it with CPageCashier.
internal partial class CPageDocuments : CPage
{
public void OpenCashier(int iComputer, int iSequence)
{

  // A - Lokalne spremenljivke
  CCommunicationDocument pPacket;
  CPageCashier.TDocument pDocument;
  List<CPageCashier.TDocument> aDocuments;

  try
  {
    // B1 - Pridobimo dokument
    pPacket = CDocument.GetDocument(iComputer, iSequence);

    // Unlike the export methods, this check does not test the reply itself for null; a null reply
    // throws here and is reported by the general handler instead of the "does not exist" message.
    if(pPacket["Packet"]["Document"] == null)
    {
      CDebug.Show(CTranslator.Translate("PageDocuments" + "_" + "51DE5C84", "Dokument ne obstaja."), CDebug.Error);
      return;
    }

    // B1 - Izberemo stran z blagajno
    CWndManager.Instance.SelectPage(CWndManager.Instance.m_pPageCashier);

    // B1 - Polnimo razpredelnico z dokumeti
    aDocuments = new List<CPageCashier.TDocument>();
    pDocument = new CPageCashier.TDocument();
    pDocument.m_iComputer = iComputer;
    pDocument.m_iSequence = iSequence;
    aDocuments.Add(pDocument);
    CWndManager.Instance.m_pPageCashier.LoadDocuments(aDocuments, null, null);
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}
}
