using System;

/// <summary>
/// Document codes by name, as the service stores them in a Document's iStatus and iType (the
/// numbers of CCommon's DOCUMENT_* constants and CDocument.DocumentTypeTitle).
/// </summary>
internal partial class CManager
{
  public static class Document
  {
    /// <summary>
    /// iStatus of a document: Closed (3) is a finished one, as CDocument.GetDocument asks for.
    /// </summary>
    public enum Status
    {
      Closed = 3
    }

    /// <summary>
    /// iType of a sales document: Račun (1), Predračun (5), Zaključek (7), Naročilo (27).
    /// </summary>
    public enum Type
    {
      Invoice = CCommon.DOCUMENT_RECEIPT,
      Proforma = CCommon.DOCUMENT_PROFORMA,
      BalanceSheet = CCommon.DOCUMENT_FINALIZE,
      Order = CCommon.DOCUMENT_ORDER
    }
  }
}
