/// <summary>
/// Sales document types and states as the books ask the service for them (CPageBookReceipts).
/// </summary>
internal partial class CManager
{
	/// <summary>
	/// Cash sales documents. Each is stored as a receipt (CCommon.DOCUMENT_RECEIPT, type 1, "Račun"):
	/// an invoice paid at the cash register, and a return, which the cash register stores as a
	/// storno of the receipt, a receipt with negative amounts and quantities referring to its source
	/// (CPageDocuments.Storno), whether the goods went back to the storage or not.
	/// </summary>
	public enum TDocumentType
	{
		INVOICE_CASH = CCommon.DOCUMENT_RECEIPT,
		RETURN_CASH = CCommon.DOCUMENT_RECEIPT,
		RETURN_WITHOUT_DEPARTURE_CASH = CCommon.DOCUMENT_RECEIPT
	}

	/// <summary>
	/// Document states; NORMAL (3) is an issued document, as the cash register stores its receipts
	/// (CPageCashier.CreateDocument) and CDocument.PrintDocument asks for them.
	/// </summary>
	public enum TDocumentStatus
	{
		NORMAL = 3
	}
}
