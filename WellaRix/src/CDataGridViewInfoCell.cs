/*
 * A text-box grid cell that keeps the CPageCashier handed to its constructor and a Type value from
 * its enum; the constructor disposes the cell when storing the reference fails.
 */
using System;
using System.Windows.Forms;



internal class CDataGridViewInfoCell : CDataGridViewTextBoxCell
{
  public enum Type
  {
    Discount = 1,
    ValueNett,
    Value,
    TotalNett,
    Total,
    OutputTaxPercent,
    OriginalValueNett,
    OriginalValue
  }

  public CPageCashier m_pPageCashier;

  public Type m_iType;

  public CDataGridViewInfoCell(CPageCashier pPageCashier)
  {
    bool flag = false;
    try
    {
      m_pPageCashier = pPageCashier;
      flag = true;
    }
    finally
    {
      if (!flag)
      {
        base.Dispose(true);
      }
    }
  }
}
