using System;
using System.Collections;
using System.Windows.Forms;

/// <summary>
/// The fields are ValueType so each one can hold a boxed number or date, or null when unset.
/// </summary>
class TBookTDrPeriodRow
{
	public ValueType m_iComputer;
	public ValueType m_iSequence;
	public ValueType m_iDocument;

	public ValueType m_iOffice;

	public ValueType m_iType;
	public ValueType m_iStatus;

	public string m_sDocument;
	public ValueType m_pCreated;

	public string m_sDescription;
	public ValueType m_iTaxPercent;

	public ValueType m_iIInputTotalNett;
	public ValueType m_iInputTotal;

	public ValueType m_iIOriginalTotalNett;
	public ValueType m_iOriginalTotal;
	public ValueType m_iDiscountTotal;
	public ValueType m_iTotal;

	public ValueType m_iStock;

	public Hashtable m_pTaxes;
}

/// <summary>
/// Adds stock net and total values to the period row fields.
/// </summary>
class TBookTDrRow : TBookTDrPeriodRow
{
	public ValueType m_iIStockTotalNett;
	public ValueType m_iStockTotal;
}
