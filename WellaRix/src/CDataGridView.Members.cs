using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

/// <summary>
/// How rows of a CDataGridView may be deleted: DeleteOnKey keeps the grid's normal handling
/// (AllowUserToDeleteRows decides), DeleteOnMenuOrButton lets only code (a menu item or a button)
/// delete rows, so the Delete key does not.
/// </summary>
enum DataGridViewDeleteMode
{
    DeleteOnKey = 0,
    DeleteOnMenuOrButton = 1,
}

partial class CDataGridView
{
    private DataGridViewDeleteMode p_iDeleteMode = DataGridViewDeleteMode.DeleteOnKey;
    private CPanel.Element p_pBackgroundColorControl;

    /// <summary>
    /// A positive delay only restarts the values timer, so bursts of selection and value changes
    /// give one pass when OnTick calls back with 0. With 0 or less the sums are computed at once:
    /// every column in m_aSummaryColumns is summed over the selected rows when more than one row
    /// is selected and m_bSummarySelectedRowsOnly is set, otherwise over all rows. New and hidden
    /// rows, and cells m_pSummarySkipCells rejects, are left out. SummaryColumnsBeforeDisplayValues
    /// may change the values (or put text in any column) before they are shown.
    /// </summary>
    public void InitializeSummaryValues(int iDelay)
    {
        try
        {
            m_pSummaryValuesTimer.Stop();

            if (iDelay > 0)
            {
                m_pSummaryValuesTimer.Interval = iDelay;
                m_pSummaryValuesTimer.Start();
                return;
            }

            if (!m_bSummary)
                return;

            List<DataGridViewRow> aRows = new List<DataGridViewRow>();
            if (m_bSummarySelectedRowsOnly && SelectedRows.Count > 1)
            {
                foreach (DataGridViewRow pRow in SelectedRows)
                    aRows.Add(pRow);
            }
            else
            {
                foreach (DataGridViewRow pRow in Rows)
                    aRows.Add(pRow);
            }

            Dictionary<string, object> pValues = new Dictionary<string, object>();
            foreach (string sColumn in m_aSummaryColumns)
            {
                if (pValues.ContainsKey(sColumn) || !Columns.Contains(sColumn))
                    continue;

                decimal iSum = 0;
                foreach (DataGridViewRow pRow in aRows)
                {
                    if (pRow.IsNewRow || !pRow.Visible)
                        continue;
                    if (m_pSummarySkipCells != null && m_pSummarySkipCells(pRow, sColumn))
                        continue;

                    object pValue = pRow.Cells[sColumn].Value;
                    if (pValue == null || pValue is DBNull)
                        continue;
                    if (pValue is decimal || pValue is int || pValue is long || pValue is short || pValue is double || pValue is float || pValue is byte || pValue is uint || pValue is ulong || pValue is ushort)
                        iSum += Convert.ToDecimal(pValue);
                }
                pValues[sColumn] = iSum;
            }

            SummaryColumnsEventArgs pArgs = new SummaryColumnsEventArgs();
            pArgs.m_pSummary = pValues;
            raise_SummaryColumnsBeforeDisplayValues(this, pArgs);

            foreach (KeyValuePair<string, CLabel> pEntry in m_pSummary)
            {
                object pValue = null;
                if (pArgs.m_pSummary != null)
                    pArgs.m_pSummary.TryGetValue(pEntry.Key, out pValue);

                string sText = "";
                if (pValue is string)
                {
                    sText = (string)pValue;
                }
                else if (pValue is IFormattable)
                {
                    string sFormat = null;
                    IFormatProvider pProvider = new CultureInfo("sl-SI");
                    if (Columns.Contains(pEntry.Key))
                    {
                        DataGridViewCellStyle pStyle = Columns[pEntry.Key].DefaultCellStyle;
                        if (pStyle.Format != null && !pStyle.Format.Equals(""))
                            sFormat = pStyle.Format;
                        if (pStyle.FormatProvider != null)
                            pProvider = pStyle.FormatProvider;
                    }
                    sText = ((IFormattable)pValue).ToString(sFormat, pProvider);
                }
                else if (pValue != null)
                {
                    sText = pValue.ToString();
                }

                if (pEntry.Value.Text != sText)
                    pEntry.Value.Text = sText;
            }
        }
        catch (Exception e)
        {
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Adds a row with the given cell values, in column order.
    /// </summary>
    public void AddRow(object[] aValues)
    {
        try
        {
            Rows.Add(aValues);
        }
        catch (Exception e)
        {
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// See DataGridViewDeleteMode. DeleteOnMenuOrButton switches AllowUserToDeleteRows off.
    /// </summary>
    public DataGridViewDeleteMode DeleteMode
    {
        get
        {
            return p_iDeleteMode;
        }
        set
        {
            try
            {
                p_iDeleteMode = value;
                if (value == DataGridViewDeleteMode.DeleteOnMenuOrButton)
                    AllowUserToDeleteRows = false;
            }
            catch (Exception e)
            {
                string sMessage;
                sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }
    }

    /// <summary>
    /// The layout cell the grid sits on. The empty area of the grid takes the cell's colour and
    /// follows it when it changes.
    /// </summary>
    public CPanel.Element m_pBackgroundColorControl
    {
        get
        {
            return p_pBackgroundColorControl;
        }
        set
        {
            try
            {
                if (p_pBackgroundColorControl != null && p_pBackgroundColorControl.m_pPanel != null)
                    p_pBackgroundColorControl.m_pPanel.BackColorChanged -= new EventHandler(OnBackgroundColorControlChanged);

                p_pBackgroundColorControl = value;

                if (value != null && value.m_pPanel != null)
                {
                    value.m_pPanel.BackColorChanged += new EventHandler(OnBackgroundColorControlChanged);
                    BackgroundColor = value.m_pPanel.BackColor;
                }
            }
            catch (Exception e)
            {
                string sMessage;
                sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }
    }

    private void OnBackgroundColorControlChanged(object pSender, EventArgs pArgs)
    {
        try
        {
            Control pControl = pSender as Control;
            if (pControl != null)
                BackgroundColor = pControl.BackColor;
        }
        catch (Exception e)
        {
            string sMessage;
            sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
}
