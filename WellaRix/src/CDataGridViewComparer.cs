/*
 * Supplies CComparer with the value of a row's cell in the column being compared.
 */
using System.Windows.Forms;

class CDataGridViewComparer : CComparer
{
  public override object GetValue(object pObject, CComparer.Column pColumn)
  {
    object pValue = (pObject as DataGridViewRow).Cells[pColumn.m_sColumn].Value;

    return pValue;
  }
}
