/*
 * Turns stored stock documents into a running book: Get fetches rows for the company, office and
 * storage filters, DocumentRow turns each document into a row with per-VAT-rate buckets, and Print
 * orders the rows by time, carries the stock values forward and writes the result to the grid, a
 * CSV or TXT file, or preview HTML. The filters have to be filled in order, company then office
 * then storage, because each filler reads the value of the one above it. Print keeps its last
 * reply in m_pRDocuments, so a call without fetching rebuilds the book from the documents it
 * already has.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// The fields are ValueType so each one can hold a boxed number or date, or null when unset.
/// </summary>
class TBookTDrPeriodRow
{
	/// <summary>
	/// m_iComputer and m_iSequence stay null on the opening row and on total rows, and
	/// OnDoubleClick uses that to skip them.
	/// </summary>
	public ValueType m_iComputer;
	public ValueType m_iSequence;
	public ValueType m_iDocument;

	public ValueType m_iOffice;

	public ValueType m_iType;
	public ValueType m_iStatus;

	/// <summary>
	/// DocumentRow falls back to the sequence number here when the document has no number of its
	/// own.
	/// </summary>
	public string m_sDocument;
	public ValueType m_pCreated;

	public string m_sDescription;
	/// <summary>
	/// This is set only on the per-rate buckets. The value is a boxed decimal, so Number can read
	/// it back.
	/// </summary>
	public ValueType m_iTaxPercent;

	/// <summary>
	/// The nett stock column is the running sum of this field minus m_iIOriginalTotalNett.
	/// </summary>
	public ValueType m_iIInputTotalNett;
	public ValueType m_iInputTotal;

	/// <summary>
	/// m_iIOriginalTotalNett is the nett value of what went out. m_iOriginalTotal is the retail
	/// value before discount, and it is what leaves the retail stock.
	/// </summary>
	public ValueType m_iIOriginalTotalNett;
	public ValueType m_iOriginalTotal;
	public ValueType m_iDiscountTotal;
	/// <summary>
	/// m_iTotal is the value after discount, so m_iOriginalTotal equals m_iTotal plus
	/// m_iDiscountTotal for every issue line.
	/// </summary>
	public ValueType m_iTotal;

	/// <summary>
	/// Only Print's period row sets this, to the retail stock after the last document.
	/// </summary>
	public ValueType m_iStock;

	/// <summary>
	/// The key is the decimal VAT rate and the value is a TBookTDrPeriodRow bucket holding that
	/// rate's sums.
	/// </summary>
	public Hashtable m_pTaxes;
}

/// <summary>
/// Adds stock net and total values to the period row fields.
/// </summary>
class TBookTDrRow : TBookTDrPeriodRow
{
	/// <summary>
	/// These hold the running stock after this document, or the carried-in stock on the opening
	/// row. CellText shows them only for rows of this type.
	/// </summary>
	public ValueType m_iIStockTotalNett;
	public ValueType m_iStockTotal;
}

/// <summary>
/// The loaders and renderers of the TDr book; the page itself is built in CPageBookTDr.Screen.cs.
/// </summary>
internal partial class CPageBookTDr : CPage
{
	/// <summary>
	/// Fills the company filter (GetCompanies); a company chosen before stays chosen, and the only
	/// company is chosen at once.
	/// </summary>
	public void InitializeCompanies()
	{
		try
		{
			object pPrevious = this.m_pCompany.m_pValue;
			this.m_pCompany.Items.Clear();
			this.m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageBookTDr_CHOOSECOMPANY", "Izberite podjetje")));
			foreach (System.Xml.XmlElement pCompany in this.Get("GetCompanies", "Company", null, null))
			{
				this.m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string));
			}
			// Two items means the placeholder plus exactly one company, so that company is chosen.
			// Events are not turned off here, unlike in the office and storage fillers.
			this.m_pCompany.SelectedIndex = (this.m_pCompany.Items.Count == 2) ? 1 : 0;
			if (pPrevious != null)
			{
				// The earlier choice is put back after the automatic pick, so it wins over it.
				this.m_pCompany.m_pValue = pPrevious;
			}
		}
		catch (System.Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills the office filter with the offices of the chosen company (GetOffices{iCompany}); the
	/// empty entry stands for every office.
	/// </summary>
	public void InitializeOffices()
	{
		// The caller's event flag is kept and restored in finally, so a caller that already
		// disabled events keeps them off, even after an exception.
		bool bEventsDisabled = this.m_pOffice.m_bEventsDisabled;
		try
		{
			object pPrevious = this.m_pOffice.m_pValue;
			this.m_pOffice.m_bEventsDisabled = true;
			this.m_pOffice.Items.Clear();
			this.m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageBookTDr_ALLOFFICES", "Vse poslovalnice")));
			// Without a chosen company no request is sent, and the list keeps only the "every
			// office" entry.
			if (this.m_pCompany.m_pValue != null)
			{
				foreach (System.Xml.XmlElement pOffice in this.Get("GetOffices", "Office", "iCompany", this.m_pCompany.m_pValue))
				{
					this.m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice")), CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string));
				}
			}
			// The selection is reset to the empty entry before the earlier office is tried again.
			// An office that the new company lacks therefore falls back to "every office" only as
			// far as the combo's value setter allows.
			this.m_pOffice.SelectedIndex = 0;
			if (pPrevious != null)
			{
				this.m_pOffice.m_pValue = pPrevious;
			}
		}
		catch (System.Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
		finally
		{
			this.m_pOffice.m_bEventsDisabled = bEventsDisabled;
		}
	}

	/// <summary>
	/// Fills the storage filter with the storages of the chosen office (GetStorages{iOffice}); the
	/// empty entry stands for every storage.
	/// </summary>
	public void InitializeStorages()
	{
		bool bEventsDisabled = this.m_pStorage.m_bEventsDisabled;
		try
		{
			object pPrevious = this.m_pStorage.m_pValue;
			this.m_pStorage.m_bEventsDisabled = true;
			this.m_pStorage.Items.Clear();
			this.m_pStorage.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageBookTDr_ALLSTORAGES", "Vsa skladišča")));
			// This works like the office filler, one level down: no office chosen means no
			// request, and only the "every storage" entry.
			if (this.m_pOffice.m_pValue != null)
			{
				foreach (System.Xml.XmlElement pStorage in this.Get("GetStorages", "Storage", "iOffice", this.m_pOffice.m_pValue))
				{
					this.m_pStorage.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iStorage")), CXml.XmlToObj(typeof(string), pStorage.GetAttribute("sTitle")) as string));
				}
			}
			this.m_pStorage.SelectedIndex = 0;
			if (pPrevious != null)
			{
				this.m_pStorage.m_pValue = pPrevious;
			}
		}
		catch (System.Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
		finally
		{
			this.m_pStorage.m_bEventsDisabled = bEventsDisabled;
		}
	}

	/// <summary>
	/// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given; none
	/// when the request failed (Send has reported it).
	/// </summary>
	private System.Collections.Generic.List<System.Xml.XmlElement> Get(string sCommand, string sElement, string sAttribute, object pValue)
	{
		// The caller always gets a list, never null, so the foreach loops in the fillers need no
		// null check.
		System.Collections.Generic.List<System.Xml.XmlElement> aRows = new System.Collections.Generic.List<System.Xml.XmlElement>();
		CCommunicationDocument pRequest = new CCommunicationDocument();
		pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
		if (sAttribute != null)
		{
			pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
		}
		CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
		if (pReply == null)
		{
			return aRows;
		}
		// Only direct children of Packet with the exact element name are returned. Any other nodes
		// in the reply are skipped.
		foreach (System.Xml.XmlNode pNode in pReply["Packet"].ChildNodes)
		{
			if (pNode is System.Xml.XmlElement && pNode.Name == sElement)
			{
				aRows.Add((System.Xml.XmlElement)pNode);
			}
		}
		return aRows;
	}

	/// <summary>
	/// The preview's content callback of Print: pData is { bFetchData }.
	/// </summary>
	public StringBuilder PrintCallBack(object pData)
	{
		try
		{
			// pData must be an object[] whose first item is a boxed bool. Anything else throws, is
			// reported below, and the preview gets null.
			bool bFetchData = (bool)((object[])pData)[0];
			StringBuilder stringBuilder = null;
			this.Print(CPageBookTDr.PrintType.Printer, bFetchData, ref stringBuilder);
			return stringBuilder;
		}
		catch (System.Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
		return null;
	}

	private static decimal Number(System.Xml.XmlElement pElement, string sAttribute)
	{
		// A missing or unparseable attribute reads as 0, so an absent amount adds nothing to the
		// sums.
		object pValue = CXml.XmlToObj(typeof(decimal), pElement.GetAttribute(sAttribute));
		return (pValue is decimal) ? (decimal)pValue : 0;
	}

	private static decimal Number(ValueType pValue)
	{
		// Only a boxed decimal counts. Null, and any other boxed type such as int, read as 0.
		return (pValue is decimal) ? (decimal)pValue : 0;
	}

	/// <summary>
	/// Adds pFrom's values to pTo's (both null-free once added to).
	/// </summary>
	private static void AddValues(TBookTDrPeriodRow pTo, TBookTDrPeriodRow pFrom)
	{
		// The six value fields are rewritten as decimals, so a target that held null becomes
		// non-null. Stock, rate and the other fields are left alone.
		pTo.m_iIInputTotalNett = Number(pTo.m_iIInputTotalNett) + Number(pFrom.m_iIInputTotalNett);
		pTo.m_iInputTotal = Number(pTo.m_iInputTotal) + Number(pFrom.m_iInputTotal);
		pTo.m_iIOriginalTotalNett = Number(pTo.m_iIOriginalTotalNett) + Number(pFrom.m_iIOriginalTotalNett);
		pTo.m_iOriginalTotal = Number(pTo.m_iOriginalTotal) + Number(pFrom.m_iOriginalTotal);
		pTo.m_iDiscountTotal = Number(pTo.m_iDiscountTotal) + Number(pFrom.m_iDiscountTotal);
		pTo.m_iTotal = Number(pTo.m_iTotal) + Number(pFrom.m_iTotal);
	}

	/// <summary>
	/// The book row of one stored document: what its lines brought into the storage (purchase and
	/// retail value of goods received; a change of prices or VAT and an inventory by the change of
	/// the stock's retail value; a manual entry by the values entered) and what they took out
	/// (retail value with and without the discount, purchase value of sales and other issues). A
	/// stock document counts once it is booked, a sale (receipt, packing list, closing) always.
	/// Null when the document does not count.
	/// </summary>
	private TBookTDrRow DocumentRow(System.Xml.XmlElement pDocument)
	{
		// A missing or unparseable type turns into 0 through the int? cast.
		int iType = (CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iType")) as int?) ?? 0;
		bool bSale = iType == CCommon.DOCUMENT_RECEIPT || iType == CCommon.DOCUMENT_PACKINGLIST || iType == CCommon.DOCUMENT_FINALIZE || iType == CCommon.DOCUMENT_RECEPTIONPACKINGLIST || iType == CCommon.DOCUMENT_COMISSIONPACKINGLIST;
		// Any other document counts only when bBooked parses to true. A missing attribute gives
		// null and drops the document.
		if (!bSale && !true.Equals(CXml.XmlToObj(typeof(bool), pDocument.GetAttribute("bBooked"))))
		{
			return null;
		}
		TBookTDrRow pRow = new TBookTDrRow();
		pRow.m_iComputer = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer")) as ValueType;
		pRow.m_iSequence = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence")) as ValueType;
		pRow.m_iDocument = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iDocument")) as ValueType;
		pRow.m_iOffice = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iOffice")) as ValueType;
		pRow.m_iType = iType;
		pRow.m_iStatus = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iStatus")) as ValueType;
		pRow.m_sDocument = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sDocument")) as string;
		if (string.IsNullOrEmpty(pRow.m_sDocument) && pRow.m_iSequence != null)
		{
			pRow.m_sDocument = pRow.m_iSequence.ToString();
		}
		pRow.m_pCreated = CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")) as ValueType;
		// The title comes from the iType column's translation table when it has an entry, and from
		// DocumentTypeTitle otherwise. The partner and notice are then appended, comma-separated.
		string sTypeTitle = this.m_pDataGrid.Columns["iType"] is CDataGridViewTextBoxColumn ? ((CDataGridViewTextBoxColumn)this.m_pDataGrid.Columns["iType"]).m_pTranslates[iType] as string : null;
		pRow.m_sDescription = sTypeTitle ?? CDocument.DocumentTypeTitle(iType);
		string sPartner = (pDocument["Partner"] == null) ? null : CXml.XmlToObj(typeof(string), pDocument["Partner"].GetAttribute("sTitle")) as string;
		string sNotice = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sNotice")) as string;
		if (sPartner != null && sPartner != "")
		{
			pRow.m_sDescription += ", " + sPartner;
		}
		if (sNotice != null && sNotice != "")
		{
			pRow.m_sDescription += ", " + sNotice;
		}
		pRow.m_pTaxes = new Hashtable();

		foreach (System.Xml.XmlNode pNode in pDocument.ChildNodes)
		{
			System.Xml.XmlElement pItem = pNode as System.Xml.XmlElement;
			if (pItem == null || pItem.Name != "Item")
			{
				continue;
			}
			// Each line fills only the fields of its own kind, and the rest stay null. AddValues
			// then folds the nulls in as 0.
			TBookTDrPeriodRow pLine = new TBookTDrPeriodRow();
			// For this type the line's own entered values are copied as they stand.
			if (iType == CCommon.DOCUMENT_BOOKTDR)
			{
				pLine.m_iIInputTotalNett = Number(pItem, "iIInputTotalNett");
				pLine.m_iIOriginalTotalNett = Number(pItem, "iIOriginalTotalNett");
				pLine.m_iInputTotal = Number(pItem, "iInputTotal");
			}
			else if (iType == CCommon.DOCUMENT_VALUECHANGE || iType == CCommon.DOCUMENT_TAXCHANGE || iType == CCommon.DOCUMENT_INVENTORY)
			{
				// Only the change in retail stock value counts as input. For example, 1200 after
				// and 1000 before adds 200, and a fall gives a negative input.
				pLine.m_iInputTotal = Number(pItem, "iStockTotal") - Number(pItem, "iOriginalStockTotal");
			}
			else if (iType == CCommon.DOCUMENT_ACCEPTANCE || iType == CCommon.DOCUMENT_REDEMPTION || iType == CCommon.DOCUMENT_PACKINGLISTS || (iType == CCommon.DOCUMENT_ALTERNATE && pItem.GetAttribute("iType") != "28"))
			{
				// Goods received add their nett value and their retail value. Lines of an
				// alternate document whose item type is "28" go to the issue branch below instead.
				pLine.m_iIInputTotalNett = Number(pItem, "iInputTotalNett");
				pLine.m_iInputTotal = Number(pItem, "iTotal");
			}
			else
			{
				// Sales and the other issues (shift, write-off, own and material consumption,
				// return to supplier, the removed items of an exchange).
				pLine.m_iIOriginalTotalNett = Number(pItem, "iInputTotalNett");
				pLine.m_iTotal = Number(pItem, "iTotal");
				pLine.m_iDiscountTotal = Number(pItem, "iDiscountTotal");
				// The value before discount is rebuilt from the line. For example, 90 after a 10
				// discount gives 100.
				pLine.m_iOriginalTotal = Number(pItem, "iTotal") + Number(pItem, "iDiscountTotal");
			}
			// A line without a rate falls into the 0 bucket.
			decimal iPercent = Number(pItem, "iOutputTaxPercent");
			TBookTDrPeriodRow pTax = pRow.m_pTaxes[iPercent] as TBookTDrPeriodRow;
			if (pTax == null)
			{
				pTax = new TBookTDrPeriodRow();
				pTax.m_iTaxPercent = iPercent;
				pRow.m_pTaxes[iPercent] = pTax;
			}
			// The line is added to its rate's bucket and to the document row. So after at least
			// one item all six row fields are non-null, while a document with no items keeps empty
			// cells.
			AddValues(pTax, pLine);
			AddValues(pRow, pLine);
		}
		return pRow;
	}

	/// <summary>
	/// The book of the loaded documents (bFetchData loads them first into m_pRDocuments: the
	/// finished documents of the listed types of the chosen company, office and storage up to the
	/// to-date). The documents before the from-date give the opening stock; each document of the
	/// period has a row with its values and the stock's purchase and retail value after it.
	/// DataGrid fills the grid, Printer writes the book as HTML into pOutput (the rows, the sums per
	/// VAT rate and the total), ExportTXT/ExportCSV write the rows to a file.
	/// </summary>
	public void Print(CPageBookTDr.PrintType pPrintType, bool bFetchData, ref StringBuilder pOutput)
	{
		try
		{
			// Without fetching, the book is rebuilt from m_pRDocuments. The from-date split is
			// done below, so a new from-date takes effect without a request, but the to-date only
			// bounds what a fetch returns.
			if (bFetchData)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
				System.Xml.XmlElement pGet = pRequest["Packet"]["GetDocuments"];
				pGet.SetAttribute("iCompany", CXml.ObjToXml(this.m_pCompany.m_pValue));
				pGet.SetAttribute("iOffice", CXml.ObjToXml(this.m_pOffice.m_pValue));
				pGet.SetAttribute("iStorage", CXml.ObjToXml(this.m_pStorage.m_pValue));
				// No from-date is sent, because every earlier document is needed to work out the
				// opening stock.
				pGet.SetAttribute("pToDate", CXml.ObjToXml(new DateTime(this.m_pToDate.Value.Year, this.m_pToDate.Value.Month, this.m_pToDate.Value.Day, 23, 59, 59)));
				pGet.SetAttribute("iStatus", CXml.ObjToXml(CManager.Document.Status.Closed));
				// The requested types are the keys of the iType column's translation table, so one
				// table both selects the document types and gives their titles.
				foreach (object iType in ((CDataGridViewTextBoxColumn)this.m_pDataGrid.Columns["iType"]).m_pTranslates.Keys)
				{
					System.Xml.XmlElement pType = pRequest.CreateElement("Type");
					pType.SetAttribute("iType", CXml.ObjToXml(iType));
					pGet.AppendChild(pType);
				}
				CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// A failed send stores an empty document, so the book that follows is empty and
				// not stale.
				this.m_pRDocuments = (pReply != null) ? pReply : new CCommunicationDocument();
			}

			System.Collections.Generic.List<TBookTDrRow> aDocuments = new System.Collections.Generic.List<TBookTDrRow>();
			foreach (System.Xml.XmlNode pNode in this.m_pRDocuments["Packet"].ChildNodes)
			{
				System.Xml.XmlElement pDocument = pNode as System.Xml.XmlElement;
				if (pDocument == null || pDocument.Name != "Document")
				{
					continue;
				}
				TBookTDrRow pRow = this.DocumentRow(pDocument);
				if (pRow != null)
				{
					aDocuments.Add(pRow);
				}
			}
			// The order is by creation time, then computer, then sequence. The running stock
			// depends on it. A row with no date sorts as MinValue and so comes first.
			aDocuments.Sort(delegate (TBookTDrRow pA, TBookTDrRow pB)
			{
				int iCompare = ((DateTime)(pA.m_pCreated ?? DateTime.MinValue)).CompareTo((DateTime)(pB.m_pCreated ?? DateTime.MinValue));
				if (iCompare == 0)
				{
					iCompare = ((int)(pA.m_iComputer ?? 0)).CompareTo((int)(pB.m_iComputer ?? 0));
				}
				if (iCompare == 0)
				{
					iCompare = ((int)(pA.m_iSequence ?? 0)).CompareTo((int)(pB.m_iSequence ?? 0));
				}
				return iCompare;
			});

			// The stock goes up by what came in at retail value and down by what went out at its
			// retail value before the discount; the purchase value likewise.
			decimal iStockTotalNett = 0;
			decimal iStockTotal = 0;
			// pOpening stays null when no document lies before the from-date, and then no opening
			// row is shown.
			TBookTDrRow pOpening = null;
			System.Collections.Generic.List<TBookTDrRow> aRows = new System.Collections.Generic.List<TBookTDrRow>();
			TBookTDrPeriodRow pPeriod = new TBookTDrPeriodRow();
			// The SortedDictionary keeps the rates in ascending order for the printed rate table.
			System.Collections.Generic.SortedDictionary<decimal, TBookTDrPeriodRow> aTaxes = new System.Collections.Generic.SortedDictionary<decimal, TBookTDrPeriodRow>();
			foreach (TBookTDrRow pRow in aDocuments)
			{
				// Example: receiving goods worth 1000 at retail and then selling 90 after a 10
				// discount gives a retail stock of 1000 - 100 = 900.
				iStockTotalNett += Number(pRow.m_iIInputTotalNett) - Number(pRow.m_iIOriginalTotalNett);
				iStockTotal += Number(pRow.m_iInputTotal) - Number(pRow.m_iOriginalTotal);
				pRow.m_iIStockTotalNett = iStockTotalNett;
				pRow.m_iStockTotal = iStockTotal;
				// Documents dated before the from-date only move the stock. The opening row takes
				// their last running values and is dated on the from-date. A document without a
				// date is treated as part of the period.
				if (pRow.m_pCreated != null && ((DateTime)pRow.m_pCreated).Date < this.m_pFromDate.Value.Date)
				{
					if (pOpening == null)
					{
						pOpening = new TBookTDrRow();
						pOpening.m_sDescription = CTranslator.Translate("PageBookTDr_OPENING", "Začetno stanje");
						pOpening.m_pCreated = this.m_pFromDate.Value.Date;
					}
					pOpening.m_iIStockTotalNett = iStockTotalNett;
					pOpening.m_iStockTotal = iStockTotal;
					continue;
				}
				// Only period rows are summed into pPeriod and the rate buckets, so the opening
				// stock is not counted as movement.
				aRows.Add(pRow);
				AddValues(pPeriod, pRow);
				foreach (DictionaryEntry pEntry in pRow.m_pTaxes)
				{
					TBookTDrPeriodRow pTax;
					if (!aTaxes.TryGetValue((decimal)pEntry.Key, out pTax))
					{
						pTax = new TBookTDrPeriodRow();
						pTax.m_iTaxPercent = pEntry.Key as ValueType;
						aTaxes[(decimal)pEntry.Key] = pTax;
					}
					AddValues(pTax, (TBookTDrPeriodRow)pEntry.Value);
				}
			}
			// This is the retail stock after the last document in aRows. With no documents it is
			// 0.
			pPeriod.m_iStock = iStockTotal;
			if (pOpening != null)
			{
				// The opening row goes first, above the period's documents.
				aRows.Insert(0, pOpening);
			}

			if (pPrintType == CPageBookTDr.PrintType.DataGrid)
			{
				// The grid is cleared first, so a refresh replaces the rows and does not append to
				// them.
				this.m_pDataGrid.Rows.Clear();
				foreach (TBookTDrRow pRow in aRows)
				{
					int iIndex = this.m_pDataGrid.Rows.Add();
					DataGridViewRow pGridRow = this.m_pDataGrid.Rows[iIndex];
					pGridRow.Cells["iComputer"].Value = pRow.m_iComputer;
					pGridRow.Cells["iSequence"].Value = pRow.m_iSequence;
					pGridRow.Cells["iDocument"].Value = pRow.m_iDocument;
					pGridRow.Cells["iStatus"].Value = pRow.m_iStatus;
					pGridRow.Cells["iOffice"].Value = pRow.m_iOffice;
					pGridRow.Cells["sDocument"].Value = pRow.m_sDocument;
					pGridRow.Cells["pCreated"].Value = pRow.m_pCreated;
					pGridRow.Cells["iType"].Value = pRow.m_iType;
					pGridRow.Cells["sDescription"].Value = pRow.m_sDescription;
					pGridRow.Cells["iIInputTotalNett"].Value = pRow.m_iIInputTotalNett;
					pGridRow.Cells["iIOriginalTotalNett"].Value = pRow.m_iIOriginalTotalNett;
					pGridRow.Cells["iIStockTotalNett"].Value = pRow.m_iIStockTotalNett;
					pGridRow.Cells["iInputTotal"].Value = pRow.m_iInputTotal;
					pGridRow.Cells["iTotal"].Value = pRow.m_iTotal;
					pGridRow.Cells["iDiscountTotal"].Value = pRow.m_iDiscountTotal;
					pGridRow.Cells["iOriginalTotal"].Value = pRow.m_iOriginalTotal;
					pGridRow.Cells["iStockTotal"].Value = pRow.m_iStockTotal;
				}
				return;
			}

			string[] aColumns = new string[] { "sDocument", "pCreated", "iType", "sDescription", "iIInputTotalNett", "iIOriginalTotalNett", "iIStockTotalNett", "iInputTotal", "iTotal", "iDiscountTotal", "iOriginalTotal", "iStockTotal" };

			// Both exports write the same columns as the printed table, through CellText.
			if (pPrintType == CPageBookTDr.PrintType.ExportCSV || pPrintType == CPageBookTDr.PrintType.ExportTXT)
			{
				string sSeparator = (pPrintType == CPageBookTDr.PrintType.ExportCSV) ? ";" : "\t";
				SaveFileDialog pDialog = new SaveFileDialog();
				pDialog.FileName = "booktdr";
				pDialog.DefaultExt = (pPrintType == CPageBookTDr.PrintType.ExportCSV) ? "csv" : "txt";
				pDialog.Filter = pDialog.DefaultExt.ToUpper() + " (*." + pDialog.DefaultExt + ")|*." + pDialog.DefaultExt;
				// A cancelled dialog returns before anything is built or written.
				if (pDialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				StringBuilder pFile = new StringBuilder();
				System.Collections.Generic.List<string> aCells = new System.Collections.Generic.List<string>();
				foreach (string sColumn in aColumns)
				{
					aCells.Add(this.m_pDataGrid.Columns[sColumn].HeaderText);
				}
				pFile.AppendLine(string.Join(sSeparator, aCells.ToArray()));
				foreach (TBookTDrRow pRow in aRows)
				{
					aCells.Clear();
					foreach (string sColumn in aColumns)
					{
						// The separator and line breaks inside a cell become spaces, so every row
						// keeps the same number of fields.
						aCells.Add(this.CellText(pRow, sColumn).Replace(sSeparator, " ").Replace("\r", " ").Replace("\n", " "));
					}
					pFile.AppendLine(string.Join(sSeparator, aCells.ToArray()));
				}
				try
				{
					// A write failure is shown to the user with the exception message and goes no
					// further. pOutput stays unchanged on every export path.
					System.IO.File.WriteAllText(pDialog.FileName, pFile.ToString(), System.Text.Encoding.UTF8);
				}
				catch (System.Exception pException)
				{
					CDebug.Show(CTranslator.Translate("PageBookTDr_4BBF2C0C", "Napaka pri zapisovanju datoteke na izbrano lokacijo.") + " [" + pException.Message + "]", CDebug.Error);
				}
				return;
			}

			// Printer
			pOutput = new StringBuilder();
			// Any print type other than DataGrid and the two exports ends up here and writes HTML.
			pOutput.Append("<h1>" + CXml.Escape(this.Text) + "</h1>");
			pOutput.Append("<p>" + CXml.Escape(CTranslator.Translate("PageBookTDr_COMPANY", "Podjetje")) + ": " + CXml.Escape(this.m_pCompany.Text) + "<br/>" +
				CXml.Escape(CTranslator.Translate("PageBookTDr_OFFICE", "Poslovalnica")) + ": " + CXml.Escape(this.m_pOffice.Text) + "<br/>" +
				CXml.Escape(CTranslator.Translate("PageBookTDr_STORAGE", "Skladišče")) + ": " + CXml.Escape(this.m_pStorage.Text) + "<br/>" +
				CXml.Escape(this.m_pFromDate.Value.ToString("dd.MM.yyyy") + " - " + this.m_pToDate.Value.ToString("dd.MM.yyyy")) + "</p>");
			pOutput.Append("<table width=\"100%\"><tr>");
			foreach (string sColumn in aColumns)
			{
				pOutput.Append("<th>" + CXml.Escape(this.m_pDataGrid.Columns[sColumn].HeaderText) + "</th>");
			}
			pOutput.Append("</tr>");
			foreach (TBookTDrRow pRow in aRows)
			{
				pOutput.Append("<tr>");
				foreach (string sColumn in aColumns)
				{
					// Amount columns, those starting with "i" except iType, are right-aligned.
					pOutput.Append((sColumn.StartsWith("i") && sColumn != "iType" ? "<td align=\"right\">" : "<td>") + CXml.Escape(this.CellText(pRow, sColumn)) + "</td>");
				}
				pOutput.Append("</tr>");
			}
			pOutput.Append("</table>");

			// The stock columns are left out, because the rate buckets and the period row have no
			// running stock.
			string[] aSums = new string[] { "iIInputTotalNett", "iIOriginalTotalNett", "iInputTotal", "iTotal", "iDiscountTotal", "iOriginalTotal" };
			pOutput.Append("<table width=\"100%\"><tr><th>" + CXml.Escape(CTranslator.Translate("PageBookTDr_TAXPERCENT", "DDV %")) + "</th>");
			foreach (string sColumn in aSums)
			{
				pOutput.Append("<th>" + CXml.Escape(this.m_pDataGrid.Columns[sColumn].HeaderText) + "</th>");
			}
			pOutput.Append("</tr>");
			// There is one row per rate, lowest first. The Skupaj row below comes from pPeriod, so
			// it equals the sum of these rows.
			foreach (TBookTDrPeriodRow pTax in aTaxes.Values)
			{
				pOutput.Append("<tr><td>" + Number(pTax.m_iTaxPercent).ToString("N2") + " %</td>");
				foreach (string sColumn in aSums)
				{
					pOutput.Append("<td align=\"right\">" + CXml.Escape(this.CellText(pTax, sColumn)) + "</td>");
				}
				pOutput.Append("</tr>");
			}
			pOutput.Append("<tr><td><b>" + CXml.Escape(CTranslator.Translate("PageBookTDr_TOTAL", "Skupaj")) + "</b></td>");
			foreach (string sColumn in aSums)
			{
				pOutput.Append("<td align=\"right\"><b>" + CXml.Escape(this.CellText(pPeriod, sColumn)) + "</b></td>");
			}
			pOutput.Append("</tr></table>");
			// This is the closing retail stock, taken from pPeriod.m_iStock.
			pOutput.Append("<p>" + CXml.Escape(this.m_pDataGrid.Columns["iStockTotal"].HeaderText) + ": " + Number(pPeriod.m_iStock).ToString("N2") + "</p>");
		}
		catch (System.Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}

	/// <summary>
	/// The text of a book row's column as the grid formats it.
	/// </summary>
	private string CellText(TBookTDrPeriodRow pRow, string sColumn)
	{
		// The cast yields null for period and rate rows, so their stock cells come out empty.
		TBookTDrRow pDocumentRow = pRow as TBookTDrRow;
		switch (sColumn)
		{
			// Each value comes out as "" when null, so an unset value stays blank instead of
			// showing 0.00.
			case "sDocument": return pRow.m_sDocument ?? "";
			case "pCreated": return pRow.m_pCreated == null ? "" : ((DateTime)pRow.m_pCreated).ToString("dd.MM.yyyy");
			// The title comes from the iType column's table when it has an entry, and the raw
			// number otherwise.
			case "iType": return pRow.m_iType == null ? "" : (((CDataGridViewTextBoxColumn)this.m_pDataGrid.Columns["iType"]).m_pTranslates[pRow.m_iType] as string ?? pRow.m_iType.ToString());
			case "sDescription": return pRow.m_sDescription ?? "";
			case "iIInputTotalNett": return pRow.m_iIInputTotalNett == null ? "" : Number(pRow.m_iIInputTotalNett).ToString("N2");
			case "iIOriginalTotalNett": return pRow.m_iIOriginalTotalNett == null ? "" : Number(pRow.m_iIOriginalTotalNett).ToString("N2");
			case "iInputTotal": return pRow.m_iInputTotal == null ? "" : Number(pRow.m_iInputTotal).ToString("N2");
			case "iTotal": return pRow.m_iTotal == null ? "" : Number(pRow.m_iTotal).ToString("N2");
			case "iDiscountTotal": return pRow.m_iDiscountTotal == null ? "" : Number(pRow.m_iDiscountTotal).ToString("N2");
			case "iOriginalTotal": return pRow.m_iOriginalTotal == null ? "" : Number(pRow.m_iOriginalTotal).ToString("N2");
			case "iIStockTotalNett": return (pDocumentRow == null || pDocumentRow.m_iIStockTotalNett == null) ? "" : Number(pDocumentRow.m_iIStockTotalNett).ToString("N2");
			case "iStockTotal": return (pDocumentRow == null || pDocumentRow.m_iStockTotal == null) ? "" : Number(pDocumentRow.m_iStockTotal).ToString("N2");
		}
		return "";
	}

	/// <summary>
	/// A double-click on a document's row shows the document in the print preview
	/// (CDocument.PrintDocument); the opening row has none.
	/// </summary>
	public void OnDoubleClick(object sender, System.EventArgs e)
	{
		try
		{
			// The opening row has no computer or sequence, so the is-int checks leave a
			// double-click on it without effect.
			if (object.ReferenceEquals(sender, this.m_pDataGrid) && this.m_pDataGrid.CurrentRow != null && this.m_pDataGrid.CurrentRow.Cells["iComputer"].Value is int && this.m_pDataGrid.CurrentRow.Cells["iSequence"].Value is int)
			{
				CDocument.PrintDocument((int)this.m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)this.m_pDataGrid.CurrentRow.Cells["iSequence"].Value, null);
			}
		}
		catch (System.Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
}
